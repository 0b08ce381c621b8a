using System;
using System.IO;
using System.Linq;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DllMstrSysMan.Tests
{
    /// <summary>
    /// Each test starts the plug-in through the host stand-in on a fresh data folder and a fresh
    /// database, and stops it at the end.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected const int TIMEOUT_MS = 5000;
        protected readonly string m_strDataPath;
        protected readonly HostRunner m_Host;

        protected HostTest()
        {
            m_strDataPath = Path.Combine(Path.GetTempPath(), "DllMstrSysMan.Tests", Guid.NewGuid().ToString("N"));
            HostRunner.SetDataPath(m_strDataPath);
            m_Host = new HostRunner();
        }

        protected ClientManager Client { get { return m_Host.m_ClientMan; } }

        /// <summary>Starts the service and waits until the local storage's answer has been handled.</summary>
        protected void Start()
        {
            Assert.Equal(0, m_Host.Start());
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.STORAGE_ADDED || e.m_nCommand == EVENT_TYPE.CONNECT_STORAGE, TIMEOUT_MS));
            // The answer is handled to its end (the local storage's timers start last).
            Assert.True(m_Host.m_RemoteMan.WaitForReplies(TIMEOUT_MS));
        }

        /// <summary>Restarts the service as a client asks (SERVICE_RESTART) and logs in again once the local storage is connected.</summary>
        protected void RestartService()
        {
            Client.Send(new RequestObj { m_nCommand = REQ_TYPE.SERVICE_RESTART }, 0);
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.CONNECT_STORAGE, TIMEOUT_MS));
            Assert.True(m_Host.m_RemoteMan.WaitForReplies(TIMEOUT_MS));
            Login();
        }

        /// <summary>The test's own licence event: the licence stand-in always refuses.</summary>
        protected void ValidLicense(int nChannel)
        {
            EventObj eventObj = new EventObj();
            eventObj.m_nCommand = EVENT_TYPE.LICENSE_VALID;
            eventObj.m_lstData.Add(new License { m_nChannel = nChannel, m_strKeyID = "TEST" });
            m_Host.m_RemoteMan.SendEvent(eventObj);
        }

        /// <summary>Logs in as the default admin (MGCS login) behind the test's own licence event.</summary>
        protected RequestObj Login(string strPassword = DBManager.DEFAULT_ADMIN_PASSWORD)
        {
            ValidLicense(64);
            User user = new User { m_strName = "admin", m_strPassword = MSLib.Utility.Encrypt.EncryptString(strPassword), m_loginMode = LOGIN_MODE.LOGIN_MODE_MGCS_LOGIN, m_strIPAddress = "127.0.0.1", m_strClientIPAddress = "127.0.0.1" };
            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = REQ_TYPE.LOGIN;
            reqObj.m_nParam = NVRUtil.COM_MAJOR_VERSION;
            reqObj.m_lstData.Add(new ClientLoginInfo { m_User = user, m_strClientOID = "CLIENT-1" });
            return Client.Send(reqObj, TIMEOUT_MS);
        }

        protected RequestObj Send(REQ_TYPE nCommand, SUB_REQ_TYPE nSubCommand, params BaseObj[] data)
        {
            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = nCommand;
            reqObj.m_nSubCommand = nSubCommand;
            reqObj.m_lstData.AddRange(data);
            RequestObj resObj = Client.Send(reqObj, TIMEOUT_MS);
            // What the answer set off at the storage is settled before the test looks.
            m_Host.m_RemoteMan.WaitForReplies(TIMEOUT_MS);
            return resObj;
        }

        /// <summary>The lines of this test's log\debug.log that hold the text.</summary>
        protected int CountDebugLogLines(string strText)
        {
            string strLog = Path.Combine(m_strDataPath, "log", "debug.log");
            if (!File.Exists(strLog))
            {
                return 0;
            }
            using (StreamReader reader = new StreamReader(new FileStream(strLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd().Split('\n').Count(l => l.Contains(strText));
            }
        }

        public void Dispose()
        {
            m_Host.Stop();
            try
            {
                Directory.Delete(m_strDataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
