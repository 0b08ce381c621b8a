// Stand-in for the host server's remote (storage) manager: the storage servers' side of the link.
using System;
using System.Collections.Generic;
using System.Threading;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;

namespace Host
{
    /// <summary>
    /// Request returns 0 and logs the request; the reply comes later on a worker thread, as a copy
    /// of the request with SUCCESS, through the sink's OnResponse. Fire-and-forget commands get no reply
    /// (a holiday list excepted); Reply fills in what the storage adds.
    /// </summary>
    public class RemoteManager : IManInputSink
    {
        #region Member Variable
        private static readonly HashSet<REQ_TYPE> m_setNoReply = new HashSet<REQ_TYPE>
        {
            REQ_TYPE.CREATE_OBJECT, REQ_TYPE.UPDATE_OBJECT, REQ_TYPE.SET_SSL, REQ_TYPE.STOP_RECORDING,
            REQ_TYPE.RESUME_RECORDING, REQ_TYPE.SET_SEARCH, REQ_TYPE.SET_MONITORING, REQ_TYPE.EVENT_RESPONSE,
            REQ_TYPE.GET_OBJECT, REQ_TYPE.REQUEST_COMMAND, REQ_TYPE.REQUEST_RELOADPROFILE,
            REQ_TYPE.STOP_LAST_SERVICE, REQ_TYPE.START_LAST_SERVICE
        };

        private readonly List<RequestObj> m_lstRequest = new List<RequestObj>();

        // Replies queued and not yet handled.
        private int m_nReplyPending;

        // The local storage's own name (the product name an imported configuration must carry, CheckValidConfigFile).
        public const string DEFAULT_STORAGE_NAME = "Recording Server";

        // false: nothing is answered by itself; a test answers with Reply.
        public bool m_bAutoReply = true;

        // What Request gives back: 0 sent; any other value, the link to the storage failed and
        // nothing was sent.
        public int m_nRequestResult;

        // The disks a storage reports in its REGISTER_STORAGE and CONNECT_STORAGE replies.
        public readonly List<DiskInfo> m_lstDiskInfo = new List<DiskInfo>();
        #endregion

        public RemoteManager()
        {
            m_nManType = MAN_TYPE.MAN_REMOTE;
            m_nDestManType = MAN_TYPE.MAN_SYSTEM;
        }

        #region Public Operation
        public override int Request(RequestObj reqObj)
        {
            if (m_nRequestResult != 0)
            {
                return m_nRequestResult;
            }

            // Read first: a test that waits for this request may turn auto-reply on again.
            bool bAutoReply = m_bAutoReply;
            lock (m_lstRequest)
            {
                // Kept as sent: the caller may change its object afterwards (RestartService reuses one).
                m_lstRequest.Add(WireCopy(reqObj));
                Monitor.PulseAll(m_lstRequest);
            }

            if (bAutoReply && (!m_setNoReply.Contains(reqObj.m_nCommand) || reqObj.m_nSubCommand == SUB_REQ_TYPE.ADD_HOLIDAY))
            {
                // Copied now: the caller goes on with its own object.
                RequestObj resObj = WireCopy(reqObj);
                Interlocked.Increment(ref m_nReplyPending);
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        Reply(resObj, RES_CODE.SUCCESS);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref m_nReplyPending);
                    }
                });
            }
            return 0;
        }

        /// <summary>
        /// Answers a request: drops the system's own requestor entry, sets the result code and gives
        /// the reply the command the system handles it under.
        /// </summary>
        public int Reply(RequestObj resObj, RES_CODE nResCode)
        {
            MAN_TYPE type = MAN_TYPE.NONE;
            uint nSeqID = 0;
            if (resObj.PopRequestor(ref type, ref nSeqID) > -1 && type != MAN_TYPE.MAN_SYSTEM)
            {
                resObj.PushRequestor(type, nSeqID);
            }

            if ((resObj.m_nCommand == REQ_TYPE.CONNECT_STORAGE || (resObj.m_nCommand == REQ_TYPE.CREATE && resObj.m_nSubCommand == SUB_REQ_TYPE.REGISTER_STORAGE))
                && m_lstDiskInfo.Count > 0)
            {
                StorageServer storage = (StorageServer)resObj.m_lstData[0];
                storage.m_lstDiskInfo = (List<DiskInfo>)ObjectCopier.DeepCopy(m_lstDiskInfo);
                storage.m_lstDiskInfo.ForEach(d => d.m_nStorageUID = storage.m_nUID);
            }

            resObj.m_nResCode = nResCode;

            bool bCreated = resObj.m_nCommand == REQ_TYPE.CREATE && nResCode == RES_CODE.SUCCESS;
            if (resObj.m_nCommand == REQ_TYPE.CONNECT_STORAGE && resObj.m_lstData.Count > 0)
            {
                ((Unit)resObj.m_lstData[0]).AddUnitStatus(STATUS.CONNECTED);
            }
            else if (bCreated && resObj.m_nSubCommand == SUB_REQ_TYPE.ADD_STORAGE && resObj.m_lstData.Count > 0)
            {
                // The storage answers its registration as itself: connected, under its own name.
                Unit storage = (Unit)resObj.m_lstData[0];
                storage.SetUnitStatus(STATUS.CONNECTED);
                storage.m_strName = string.IsNullOrEmpty(storage.m_strName) ? DEFAULT_STORAGE_NAME : storage.m_strName;
            }
            else if (bCreated && resObj.m_nSubCommand == SUB_REQ_TYPE.ADD_DEVICE && resObj.m_lstData.Count == 1)
            {
                AddDeviceUnits(resObj);
            }
            else if (resObj.m_nCommand == REQ_TYPE.GET_OBJECT && resObj.m_nSubCommand == SUB_REQ_TYPE.ADD_HOLIDAY)
            {
                // The storage keeps the holidays it was given, "dummy" standing for none (CreateHoliday),
                // and answers with them as the master's new holiday list (OnCreateHoliday).
                resObj.m_nCommand = REQ_TYPE.CREATE;
                resObj.m_nSubCommand = SUB_REQ_TYPE.SET_HOLIDAY;
                resObj.m_lstData.RemoveAll(h => ((Unit)h).m_strName == "dummy");
            }
            else if (resObj.m_nCommand == REQ_TYPE.DIRECT_CTRL && resObj.m_nSubCommand == SUB_REQ_TYPE.SUB_CREATE)
            {
                // A device's new units are answered as the camera setting (OnResponse).
                resObj.m_nCommand = REQ_TYPE.UPDATE;
                resObj.m_nSubCommand = SUB_REQ_TYPE.CAMERA_SETTING;
            }
            else if (resObj.m_nCommand == REQ_TYPE.CFG_INIT)
            {
                resObj.m_nCommand = REQ_TYPE.INIT_CONFIG;
            }
            else if (resObj.m_nCommand == REQ_TYPE.SET && resObj.m_nSubCommand == SUB_REQ_TYPE.SUB_CONFIG_IMPORT)
            {
                resObj.m_nCommand = REQ_TYPE.IMPORT_CONFIG;
            }

            return OnResponse(resObj);
        }

        /// <summary>
        /// A registered device as the storage finds it: a plain device with, per channel, a camera
        /// and its two streams, then one alarm in and out. Every OID is the device's own: byte 0 the
        /// kind (1 device, 2 camera, 3 video, 4 alarm in, 5 alarm out), bytes 1-6 the device's MAC,
        /// byte 7 the channel, byte 8 the stream (alarms: index 1).
        /// </summary>
        private static void AddDeviceUnits(RequestObj resObj)
        {
            Device device = (Device)resObj.m_lstData[0];
            device.m_nType = UNIT_TYPE.PRIMARY_DEVICE;
            device.m_byteOID = OIDOf(device, 1, 0, 0);
            for (byte nChannel = 0; nChannel < 2; nChannel++)
            {
                resObj.m_lstData.Add(new Camera { m_strName = device.m_strName + "-" + (nChannel + 1), m_byteOID = OIDOf(device, 2, nChannel, 0) });
                foreach (byte nStream in new byte[] { 2, 0xa })
                {
                    resObj.m_lstData.Add(new Video { m_nStatus = 1, m_byteOID = OIDOf(device, 3, nChannel, nStream) });
                }
            }
            resObj.m_lstData.Add(new AlarmIn { m_byteOID = OIDOf(device, 4, 0, 1) });
            resObj.m_lstData.Add(new AlarmOut { m_byteOID = OIDOf(device, 5, 0, 1) });
        }

        private static byte[] OIDOf(Device device, int nKind, int nChannel, int nIndex)
        {
            byte[] byteOID = null;
            NVRUtil.ConvertstrOIDTbyteOID(ref byteOID, string.Format("{0:X2}{1}{2:X2}{3:X2}00", nKind, device.m_strMACAddress.Replace(":", "").ToUpper(), nChannel, nIndex));
            return byteOID;
        }

        /// <summary>A request as it arrives over the network: its data deep-copied.</summary>
        private static RequestObj WireCopy(RequestObj reqObj)
        {
            RequestObj copy = reqObj.Copy();
            copy.m_lstData = (List<BaseObj>)ObjectCopier.DeepCopy(reqObj.m_lstData);
            return copy;
        }

        /// <summary>Waits up to nTimeoutMs until every reply on its way has been handled.</summary>
        public bool WaitForReplies(int nTimeoutMs)
        {
            return SpinWait.SpinUntil(() => Volatile.Read(ref m_nReplyPending) == 0, nTimeoutMs);
        }

        public int SendEvent(EventObj eventObj)
        {
            return OnEvent(eventObj);
        }

        public List<RequestObj> GetRequests()
        {
            lock (m_lstRequest)
            {
                return new List<RequestObj>(m_lstRequest);
            }
        }

        public void ClearRequests()
        {
            lock (m_lstRequest)
            {
                m_lstRequest.Clear();
            }
        }

        /// <summary>The first logged request that matches, waiting for it up to nTimeoutMs; null if none.</summary>
        public RequestObj WaitForRequest(Predicate<RequestObj> match, int nTimeoutMs)
        {
            DateTime tEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
            lock (m_lstRequest)
            {
                while (true)
                {
                    RequestObj reqObj = m_lstRequest.Find(match);
                    int nLeft = (int)(tEnd - DateTime.Now).TotalMilliseconds;
                    if (reqObj != null || nLeft <= 0)
                    {
                        return reqObj;
                    }
                    Monitor.Wait(m_lstRequest, nLeft);
                }
            }
        }
        #endregion
    }
}
