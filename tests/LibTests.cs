/*
 * Tests the library layer the plug-in builds on, with no running host. It covers the requestor
 * stack and deep copy of RequestObj, and the input/sink pairing that carries requests one way and
 * responses and events back. It also covers the deep copy and status-bit arithmetic of units,
 * encryption round trips and INI reads and writes by section. Each test builds its own objects, so
 * the tests share no state and can run in any order.
 */
using System;
using System.IO;

using CommonLib;
using CommonLib.Units;
using MSLib.MSInfo;
using Xunit;

namespace DllMstrSysMan.Tests
{
    /// <summary>The framework and utilities the plug-in is built on (lib/).</summary>
    public class LibTests
    {
        #region Framework
        [Fact]
        public void RequestorStackIsLastInFirstOutAndACopyKeepsItsOwn()
        {
            RequestObj reqObj = new RequestObj();
            reqObj.PushRequestor(MAN_TYPE.CM, 1);
            reqObj.PushRequestor(MAN_TYPE.MAN_SYSTEM, 2);
            reqObj.m_lstData.Add(new Unit());

            // Two requestors were pushed, so the copy pops twice with 0 and a third pop on its
            // empty stack returns -1. Clearing the copy's data list must still leave the
            // original's single Unit, which shows Copy gives the copy its own list.
            RequestObj copy = reqObj.Copy();
            copy.m_lstData.Clear();
            MAN_TYPE type = MAN_TYPE.NONE;
            uint nSeqID = 0;
            Assert.Equal(0, copy.PopRequestor(ref type, ref nSeqID));
            Assert.Equal(0, copy.PopRequestor(ref type, ref nSeqID));
            Assert.Equal(-1, copy.PopRequestor(ref type, ref nSeqID));
            Assert.Single(reqObj.m_lstData);

            // The copy's pops left the original's stack whole, and it yields last-in first:
            // MAN_SYSTEM with 2, then CM with 1.
            Assert.Equal(0, reqObj.PopRequestor(ref type, ref nSeqID));
            Assert.Equal(MAN_TYPE.MAN_SYSTEM, type);
            Assert.Equal(2u, nSeqID);
            Assert.Equal(0, reqObj.PopRequestor(ref type, ref nSeqID));
            Assert.Equal(MAN_TYPE.CM, type);
            Assert.Equal(1u, nSeqID);
        }

        [Fact]
        public void InputReachesTheSinkThatAcceptedItAndHearsItsAnswers()
        {
            TestInput input = new TestInput();
            TestSink sink = new TestSink();
            RequestObj reqObj = new RequestObj();
            // Before pairing, neither side has a partner, so both a request from the input and an
            // event from the sink return -1.
            Assert.Equal(-1, input.Request(reqObj));
            Assert.Equal(-1, sink.OnEvent(new EventObj()));

            sink.AcceptInput(input);
            // After AcceptInput, the input's Request reaches TestSink.Request, which stores the
            // object and returns 7. The sink's OnResponse and OnEvent land on TestInput, whose
            // counter reaches 2.
            Assert.Equal(7, input.Request(reqObj));
            Assert.Same(reqObj, sink.m_Last);
            Assert.Equal(0, sink.OnResponse(reqObj));
            Assert.Equal(0, sink.OnEvent(new EventObj()));
            Assert.Equal(2, input.m_nCalls);
        }
        #endregion

        #region Units
        [Fact]
        public void UnitCopySharesNoListOrSettings()
        {
            User user = new User();
            user.m_lstMACAddress.Add("00:11:22:33:44:55");
            // Clearing the copy's MAC list must leave the original's single entry.
            User userCopy = user.Copy();
            userCopy.m_lstMACAddress.Clear();
            Assert.Single(user.m_lstMACAddress);

            StorageServer storage = new StorageServer();
            storage.m_RecordInfo.m_nMaxPreRec = 60;
            // The record settings and the activated-camera array are copied too, so changes to the
            // copy leave 60 and 0 in the original.
            StorageServer storageCopy = storage.Copy();
            storageCopy.m_RecordInfo.m_nMaxPreRec = 30;
            storageCopy.m_arrActivatedCamUID[0] = 10;
            Assert.Equal(60u, storage.m_RecordInfo.m_nMaxPreRec);
            Assert.Equal(0u, storage.m_arrActivatedCamUID[0]);
        }

        [Fact]
        public void StatusBitsAreAddedSubtractedAndSet()
        {
            Unit unit = new Unit();
            // Add sets a bit and Subtract clears it, through either the enum or the long overload,
            // which leaves only LOGIN_DENY_BY_MASTER. Set then replaces the whole status, so only
            // IS_CONN remains.
            unit.AddUnitStatus(UNIT_STATUS.IS_CONN);
            unit.AddUnitStatus((long)UNIT_STATUS.LOGIN_DENY_BY_MASTER);
            unit.SubtractUnitStatus((long)UNIT_STATUS.IS_CONN);
            Assert.Equal((int)UNIT_STATUS.LOGIN_DENY_BY_MASTER, unit.m_nStatus);

            unit.SetUnitStatus(UNIT_STATUS.IS_CONN);
            Assert.Equal((int)UNIT_STATUS.IS_CONN, unit.m_nStatus);
        }
        #endregion

        #region Utilities
        [Fact]
        public void EncryptedTextDecryptsToItself()
        {
            // The ciphertext must differ from the input and decrypt back to it exactly, non-ASCII
            // characters and the space included.
            string strCipher = MSLib.Utility.Encrypt.EncryptString("관리자 pass");
            Assert.NotEqual("관리자 pass", strCipher);
            Assert.Equal("관리자 pass", MSLib.Utility.Encrypt.DecryptString(strCipher));
        }

        [Fact]
        public void IniValuesAreWrittenAndReadBackBySection()
        {
            // A fresh directory named by a GUID under the temp path keeps repeated or parallel
            // runs apart. The finally block deletes it recursively even when an assertion fails.
            string strPath = Path.Combine(Path.GetTempPath(), "DllMstrSysMan.Tests", Guid.NewGuid().ToString("N"));
            MSInfoManager.Path = strPath;
            try
            {
                MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "SSLEnable", "Y");
                MSInfoManager.IniWriteValue(MSInfoManager.WatchDogSession, "SSLEnable", "W");
                MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "SSLMGOID", "OID-1");
                // Rewriting SSLEnable in the common section replaces Y with N and leaves the same
                // key in the watchdog section at W. A key never written reads back as an empty
                // string.
                MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "SSLEnable", "N");

                Assert.Equal("N", MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "SSLEnable"));
                Assert.Equal("OID-1", MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "SSLMGOID"));
                Assert.Equal("W", MSInfoManager.IniReadValue(MSInfoManager.WatchDogSession, "SSLEnable"));
                Assert.Equal("", MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "AutoScanReplyAddress"));
            }
            finally
            {
                Directory.Delete(strPath, true);
            }
        }
        #endregion

        #region Helper
        /// <summary>
        /// Counts every response and event the paired sink sends back; both handlers return 0.
        /// </summary>
        private class TestInput : IManInput
        {
            public int m_nCalls;

            public override int OnResponse(RequestObj resObj)
            {
                m_nCalls++;
                return 0;
            }

            public override int OnEvent(EventObj eventObj)
            {
                m_nCalls++;
                return 0;
            }
        }

        private class TestSink : IManInputSink
        {
            /// <summary>
            /// Holds the last request received, so the test can check it is the very object the
            /// input sent.
            /// </summary>
            public RequestObj m_Last;

            public override int Request(RequestObj reqObj)
            {
                m_Last = reqObj;
                return 7;
            }
        }
        #endregion
    }
}
