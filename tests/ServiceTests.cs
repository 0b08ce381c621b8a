/*
 * Tests the host's service lifecycle. It covers a first start on an empty database and a restart
 * over a stored one. It covers client requests to stop, restart or shut down the service, and what
 * a stop does to sessions and logins. It also covers the watchdog heartbeat and the listen-check
 * timer. Some tests listen on the WatchDog named pipe to read a heartbeat. Others time their waits
 * from the constants below, so those values must match the host's periods.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using Host;
using Xunit;

namespace DllMstrSysMan.Tests
{
    /// <summary>Start, stop, restart and stop of client sessions, timers.</summary>
    public class ServiceTests : HostTest
    {
        // SystemControl's HEARTBEAT_PERIOD, NiwPipe.Send's connect time, StartListenCheckTimer's
        // first run.
        private const int HEARTBEAT_PERIOD_MS = 5000;
        private const int SEND_CONNECT_MS = 1000;
        private const int LISTEN_CHECK_DUE_MS = 10000;

        [Fact]
        public void StartOnEmptyDatabaseCreatesMasterAndRegistersLocalStorage()
        {
            // The pipe server must exist before Start, because the heartbeat connects to it. The
            // using block closes the pipe before the database checks.
            using (NamedPipeServerStream pipe = new NamedPipeServerStream("WatchDog", PipeDirection.In))
            {
                Start();

                // On a fresh start the heartbeat text reports DoRestartAllService=False.
                Assert.Contains("DoRestartAllService=False", ReadHeartBeat(pipe, TIMEOUT_MS));
            }

            // A fresh database gets a master at UID 8 and an active local storage. The storage is
            // registered with a CREATE request of sub-type REGISTER_STORAGE.
            Assert.IsType<MasterServer>(m_Host.m_DBMan.GetUnit(8));
            StorageServer storage = Assert.IsType<StorageServer>(m_Host.m_DBMan.GetUnit(DEF_NETWORK.LOCAL_STORAGE_UID));
            Assert.Equal((int)UNIT_STATUS.ACTIVE, storage.m_nStatus & (int)UNIT_STATUS.ACTIVE);
            Assert.Contains(m_Host.m_RemoteMan.GetRequests(), r => r.m_nCommand == REQ_TYPE.CREATE && r.m_nSubCommand == SUB_REQ_TYPE.REGISTER_STORAGE);
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
        }

        [Fact]
        public void StartOnDatabaseWithMasterAndStorageConnectsTheStorage()
        {
            Start();
            // Stopping and clearing the recorded requests and events lets the second Start be
            // checked on its own.
            m_Host.Stop();
            m_Host.m_RemoteMan.ClearRequests();
            Client.ClearEvents();

            using (NamedPipeServerStream pipe = new NamedPipeServerStream("WatchDog", PipeDirection.In))
            {
                Start();

                Assert.NotNull(ReadHeartBeat(pipe, TIMEOUT_MS));
            }

            Assert.Single(m_Host.m_DBMan.GetUnits(), u => u is MasterServer);
            Assert.Single(m_Host.m_DBMan.GetUnits(), u => u is StorageServer);
            List<RequestObj> lstRequest = m_Host.m_RemoteMan.GetRequests();
            // On a stored database no second master or storage is created, and the storage is not
            // registered again. Instead it is connected with CONNECT_STORAGE and read back as
            // active.
            Assert.DoesNotContain(lstRequest, r => r.m_nSubCommand == SUB_REQ_TYPE.REGISTER_STORAGE);
            Assert.Contains(lstRequest, r => r.m_nCommand == REQ_TYPE.CONNECT_STORAGE && r.m_nStorageUID == DEF_NETWORK.LOCAL_STORAGE_UID);
            Unit storage = Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST, new Unit { m_nType = UNIT_TYPE.STORAGE_SERVER }).m_lstData[0] as Unit;
            Assert.Equal((int)UNIT_STATUS.ACTIVE, storage.m_nStatus & (int)UNIT_STATUS.ACTIVE);
        }

        [Fact]
        public void StopClearsTheListLogsSessionsOutAndRefusesLogin()
        {
            Start();
            ValidLicense(64);
            Assert.Equal(RES_CODE.SUCCESS, LoginAs("user", DBManager.DEFAULT_USER_PASSWORD).m_nResCode);
            // A non-admin session may not read units.
            Assert.Equal(RES_CODE.NO_PERMISSION, Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_ME, new Unit { m_nType = UNIT_TYPE.MASTERSERVER }).m_nResCode);

            // Stop must return 0. GET_ME then fails as an unknown object rather than for lack of
            // permission.
            Assert.Equal(0, m_Host.Stop());

            // The session is gone and so is the master from the list.
            Assert.Equal(RES_CODE.ERR_UNKNOWN_OBJECT, Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_ME, new Unit { m_nType = UNIT_TYPE.MASTERSERVER }).m_nResCode);
            // Even with a fresh valid licence, a login is refused with ERR_NOT_READY_SERVICE while
            // the service is stopped.
            ValidLicense(64);
            Assert.Equal(RES_CODE.ERR_NOT_READY_SERVICE, LoginAs("user", DBManager.DEFAULT_USER_PASSWORD).m_nResCode);
        }

        [Fact]
        public void ServiceRestartStopsAndStartsAgainBehindANewLicence()
        {
            Start();
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
            m_Host.m_RemoteMan.ClearRequests();

            // SERVICE_RESTART answers only with a result code. The events and remote requests it
            // leaves behind are then checked for order.
            SendNoWait(REQ_TYPE.SERVICE_RESTART);

            Assert.Equal(0, Client.m_nLastResult);
            List<EventObj> lstEvent = Client.GetEvents();
            int nStop = lstEvent.FindIndex(e => e.m_nCommand == EVENT_TYPE.STOP_SERVICE);
            // STOP_SERVICE must be present and come before START_SERVICE. If START_SERVICE were
            // absent, FindIndex would give -1 and the comparison would not hold.
            Assert.True(nStop > -1 && nStop < lstEvent.FindIndex(e => e.m_nCommand == EVENT_TYPE.START_SERVICE));
            List<RequestObj> lstRequest = m_Host.m_RemoteMan.GetRequests();
            int nStopLast = lstRequest.FindIndex(r => r.m_nCommand == REQ_TYPE.STOP_LAST_SERVICE);
            // The same order must hold for STOP_LAST_SERVICE and START_LAST_SERVICE as sent to the
            // remote manager.
            Assert.True(nStopLast > -1 && nStopLast < lstRequest.FindIndex(r => r.m_nCommand == REQ_TYPE.START_LAST_SERVICE));
            // The storage's reconnection comes later than the restart's answer, so it is waited
            // for.
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.CONNECT_STORAGE, TIMEOUT_MS));
            // The stop dropped the licence; the start's licence check is refused.
            Assert.Equal(RES_CODE.ERR_INVALID_LICENSE, LoginAs("admin", DBManager.DEFAULT_ADMIN_PASSWORD).m_nResCode);
        }

        [Fact]
        public void ServiceStopStopsClientSessionsAndShutdownNeedsAnAdmin()
        {
            Start();
            ValidLicense(64);
            Assert.Equal(RES_CODE.SUCCESS, LoginAs("user", DBManager.DEFAULT_USER_PASSWORD).m_nResCode);

            // A user session's SYSTEM_SHUTDOWN is refused with NO_PERMISSION and no STOP_SERVICE
            // follows. SERVICE_STOP from the same session is carried out.
            RequestObj resObj = SendNoWait(REQ_TYPE.SYSTEM_SHUTDOWN);
            Assert.Equal(RES_CODE.NO_PERMISSION, resObj.m_nResCode);
            Assert.DoesNotContain(Client.GetEvents(), e => e.m_nCommand == EVENT_TYPE.STOP_SERVICE);

            SendNoWait(REQ_TYPE.SERVICE_STOP);
            Assert.Equal(0, Client.m_nLastResult);
            Assert.Contains(Client.GetEvents(), e => e.m_nCommand == EVENT_TYPE.STOP_SERVICE);
        }

        [Fact]
        public void HeartBeatStopsWithTheService()
        {
            Start();
            // Nothing listens on the pipe here: each heartbeat fails after its connect time and is
            // logged. The pipe's name is one for the whole machine, so a listener there would also
            // hear other processes' heartbeats.
            Assert.True(SpinWait.SpinUntil(() => CountDebugLogLines("[HeartBeatTC]") > 0, TIMEOUT_MS));
            // nCount is taken after the stop, so any later [HeartBeatTC] line would come from a
            // heartbeat that outlived a stop.
            m_Host.Stop();
            int nCount = CountDebugLogLines("[HeartBeatTC]");

            // The first heartbeat of a new start is still sending when this stop comes.
            m_Host.m_RemoteMan.ClearRequests();
            Client.ClearEvents();
            Start();
            m_Host.Stop();

            // Waiting one heartbeat period plus the connect time gives any heartbeat still running
            // time to fail and log once more. That would raise the count above nCount.
            Thread.Sleep(HEARTBEAT_PERIOD_MS + SEND_CONNECT_MS);
            Assert.Equal(nCount, CountDebugLogLines("[HeartBeatTC]"));
        }

        [Fact]
        public void ListenCheckStartsTheClientManagerWhenNothingListens()
        {
            Start();

            // With nothing listening, the listen-check timer starts the client manager, which
            // shows as START_SERVICE. The wait covers the timer's first run plus the usual
            // timeout.
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.START_SERVICE, LISTEN_CHECK_DUE_MS + TIMEOUT_MS));
        }

        #region Helpers
        /// <summary>The text of the first heartbeat written to the pipe, or null when none came in time.</summary>
        private static string ReadHeartBeat(NamedPipeServerStream pipe, int nTimeoutMs)
        {
            // The connection is awaited asynchronously so the wait can end after nTimeoutMs.
            // ReadToEnd then reads until the writer closes its end of the pipe.
            System.IAsyncResult ar = pipe.BeginWaitForConnection(null, null);
            if (!ar.AsyncWaitHandle.WaitOne(nTimeoutMs))
            {
                return null;
            }
            pipe.EndWaitForConnection(ar);
            return new StreamReader(pipe).ReadToEnd();
        }

        /// <summary>Logs in by name without a licence event of its own.</summary>
        private RequestObj LoginAs(string strName, string strPassword)
        {
            // Same login shape as LoginTests.SendLogin, with the client OID fixed to CLIENT-1.
            User user = new User { m_strName = strName, m_strPassword = MSLib.Utility.Encrypt.EncryptString(strPassword), m_loginMode = LOGIN_MODE.LOGIN_MODE_MGCS_LOGIN, m_strIPAddress = "127.0.0.1", m_strClientIPAddress = "127.0.0.1" };
            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = REQ_TYPE.LOGIN;
            reqObj.m_nParam = NVRUtil.COM_MAJOR_VERSION;
            reqObj.m_lstData.Add(new ClientLoginInfo { m_User = user, m_strClientOID = "CLIENT-1" });
            return Client.Send(reqObj, TIMEOUT_MS);
        }

        /// <summary>Sends a request the system answers with its result only (Client.m_nLastResult).</summary>
        private RequestObj SendNoWait(REQ_TYPE nCommand)
        {
            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = nCommand;
            // A timeout of 0 does not wait for a response object. The request itself is returned,
            // and callers read its m_nResCode or Client.m_nLastResult.
            Client.Send(reqObj, 0);
            return reqObj;
        }
        #endregion
    }
}
