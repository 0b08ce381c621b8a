/*
 * Tests login and logout through a running host. Licences are checked before passwords, the admin
 * account is bound to one client OID, user sessions are refused admin requests, and a session list
 * drops the sessions it does not name. Licence events stop and resume recording and trim the
 * devices over the channel count. Each test calls Start first. SendLogin builds an MGCS login with
 * an encrypted password and sends no licence event, so the test itself decides whether a licence
 * is valid.
 */
using System.IO;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using Host;
using Xunit;

namespace DllMstrSysMan.Tests
{
    /// <summary>Login and logout, licence events.</summary>
    public class LoginTests : HostTest
    {
        #region Login
        [Fact]
        public void AdminLogsInBehindTheLicenceAndOut()
        {
            Start();
            // Without a licence every login is refused with ERR_INVALID_LICENSE, even with the
            // right password. Only after ValidLicense does a wrong password reach the password
            // check.
            Assert.Equal(RES_CODE.ERR_INVALID_LICENSE, SendLogin("admin", DBManager.DEFAULT_ADMIN_PASSWORD, "CLIENT-1").m_nResCode);

            ValidLicense(64);
            Assert.Equal(RES_CODE.ERR_INVALID_PASSWORD, SendLogin("admin", "wrong", "CLIENT-1").m_nResCode);

            RequestObj resObj = Login();
            Assert.Equal(0, Client.m_nLastResult);
            Assert.Equal(RES_CODE.ERR_SUCCESS, resObj.m_nResCode);
            // The first data item is the logged-in user, whose camera limit is the licence's
            // channel count. The last is the master, which carries the client OID the login gave.
            User admin = Assert.IsType<User>(resObj.m_lstData[0]);
            Assert.Equal(64, admin.m_nMaxCamera);
            Assert.Equal("CLIENT-1", Assert.IsType<MasterServer>(resObj.m_lstData[resObj.m_lstData.Count - 1]).m_strClientOID);

            // Logout ends the session: the clients hear it once; a second logout finds no session.
            Client.ClearEvents();
            // Events are cleared first, so the single CLIENT_EVENT counted below can only come
            // from these logouts.
            Send(REQ_TYPE.LOGOUT, SUB_REQ_TYPE.DEFAULT_SUB_REQ);
            Assert.Equal(0, Client.m_nLastResult);
            Send(REQ_TYPE.LOGOUT, SUB_REQ_TYPE.DEFAULT_SUB_REQ);
            Assert.Equal(0, Client.m_nLastResult);
            Assert.Single(Client.GetEvents(), e => e.m_nCommand == EVENT_TYPE.CLIENT_EVENT);
        }

        [Fact]
        public void LogoutKeepsTheClientBindingAndForcedLogoutFreesIt()
        {
            Start();
            Login();

            // Another client (its own session and OID) is refused while the first one is bound.
            Client.m_nSessionID = 2;
            Assert.Equal(RES_CODE.ERR_ALREADY_LOGIN, SendLogin("admin", DBManager.DEFAULT_ADMIN_PASSWORD, "CLIENT-2").m_nResCode);

            Client.m_nSessionID = 1;
            Send(REQ_TYPE.LOGOUT, SUB_REQ_TYPE.DEFAULT_SUB_REQ);
            // An ordinary logout of session 1 does not free the admin's binding to CLIENT-1, so a
            // second session from CLIENT-2 is still refused.
            Client.m_nSessionID = 2;
            Assert.Equal(RES_CODE.ERR_ALREADY_LOGIN, SendLogin("admin", DBManager.DEFAULT_ADMIN_PASSWORD, "CLIENT-2").m_nResCode);

            Client.m_nSessionID = 1;
            Login();
            // LOGOUT_FORCE does free it. The client has EVT_STOP_LISTEN, looked for with a zero
            // timeout, and MediaGateway.ini is gone from the data directory. After that, CLIENT-2
            // logs in.
            Send(REQ_TYPE.LOGOUT, SUB_REQ_TYPE.LOGOUT_FORCE);
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.EVT_STOP_LISTEN, 0));
            Assert.False(File.Exists(Path.Combine(m_strDataPath, "MediaGateway.ini")));

            Client.m_nSessionID = 2;
            Assert.Equal(RES_CODE.ERR_SUCCESS, SendLogin("admin", DBManager.DEFAULT_ADMIN_PASSWORD, "CLIENT-2").m_nResCode);
        }

        [Fact]
        public void UserSessionIsRefusedAdminRequestsUntilItLogsOut()
        {
            Start();
            ValidLicense(64);
            // The user account logs in with the default user password. The admin-only GET_ME on
            // the master is then refused with NO_PERMISSION.
            Assert.Equal(RES_CODE.ERR_SUCCESS, SendLogin("user", DBManager.DEFAULT_USER_PASSWORD, "CLIENT-1").m_nResCode);

            Assert.Equal(RES_CODE.NO_PERMISSION, GetMaster().m_nResCode);

            Send(REQ_TYPE.LOGOUT, SUB_REQ_TYPE.DEFAULT_SUB_REQ);
            // After the logout the same request gives a last result of 0, so the refusal applied
            // to the user's session only.
            GetMaster();
            Assert.Equal(0, Client.m_nLastResult);
        }

        [Fact]
        public void LoginSessionDropsTheSessionsNotListed()
        {
            Start();
            ValidLicense(64);
            SendLogin("user", DBManager.DEFAULT_USER_PASSWORD, "CLIENT-1");

            // LOGIN_SESSION expects a SessionInfo; a plain User is refused as INVAL_FORMAT.
            Assert.Equal(RES_CODE.INVAL_FORMAT, Send(REQ_TYPE.LOGIN, SUB_REQ_TYPE.LOGIN_SESSION, new User()).m_nResCode);

            SessionInfo sessions = new SessionInfo();
            sessions.m_lstSessionID.Add(1);
            // Listing session 1 keeps the user's session, so the admin-only request is still
            // refused.
            Send(REQ_TYPE.LOGIN, SUB_REQ_TYPE.LOGIN_SESSION, sessions);
            Assert.Equal(RES_CODE.NO_PERMISSION, GetMaster().m_nResCode);

            sessions.m_lstSessionID[0] = 2;
            // Listing only session 2 drops session 1, after which the request is no longer
            // refused.
            Send(REQ_TYPE.LOGIN, SUB_REQ_TYPE.LOGIN_SESSION, sessions);
            GetMaster();
            Assert.Equal(0, Client.m_nLastResult);
        }
        #endregion

        #region Licence
        [Fact]
        public void InvalidLicenceStopsRecordingAndValidResumesIt()
        {
            // The marker file follows the invalid state. LICENSE_INVALID writes it, and a later
            // successful Login removes it.
            string strMarker = Path.Combine(m_strDataPath, "licencing_inactivated.log");
            Start();
            ValidLicense(64);
            // A valid licence sends RESUME_RECORDING for the local storage. The requests are then
            // cleared so that the STOP_RECORDING checked below is found on its own.
            Assert.NotNull(m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.RESUME_RECORDING && r.m_nStorageUID == DEF_NETWORK.LOCAL_STORAGE_UID, 0));

            m_Host.m_RemoteMan.ClearRequests();
            // LICENSE_INVALID writes the marker, passes the event on to the client and asks the
            // local storage to stop recording. After that, a SendLogin, which brings no licence,
            // is refused.
            SendLicense(EVENT_TYPE.LICENSE_INVALID, 64);
            Assert.True(File.Exists(strMarker));
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.LICENSE_INVALID, 0));
            Assert.NotNull(m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.STOP_RECORDING && r.m_nStorageUID == DEF_NETWORK.LOCAL_STORAGE_UID, 0));
            Assert.Equal(RES_CODE.ERR_INVALID_LICENSE, SendLogin("admin", DBManager.DEFAULT_ADMIN_PASSWORD, "CLIENT-1").m_nResCode);

            RequestObj resObj = Login();
            Assert.Equal(RES_CODE.ERR_SUCCESS, resObj.m_nResCode);
            Assert.False(File.Exists(strMarker));
            Assert.NotNull(m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.RESUME_RECORDING, 0));
        }

        [Fact]
        public void ValidLicenceDropsTheDevicesOverItsChannels()
        {
            StartWithDevices(3);
            m_Host.m_RemoteMan.ClearRequests();

            // Devices D0, D1 and D2 were stored. A two-channel licence keeps the first two and
            // sends exactly one REQUEST_COMMAND, a DELETE_UNIT for D2.
            ValidLicense(2);
            RequestObj reqObj = m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.REQUEST_COMMAND, 0);
            Assert.Equal(SUB_REQ_TYPE.DELETE_UNIT, reqObj.m_nSubCommand);
            Assert.Equal("D2", ((Device)reqObj.m_lstData[0]).m_strName);
            Assert.Single(m_Host.m_RemoteMan.GetRequests(), r => r.m_nCommand == REQ_TYPE.REQUEST_COMMAND);
        }

        [Fact]
        public void ZeroClientLicenceIsShownAsSixteenChannels()
        {
            Start();
            // ZERO_OPEN is passed as the channel count, and the login reports it as a camera limit
            // of 16.
            ValidLicense((int)LICENSE_TYPE.ZERO_OPEN);
            RequestObj resObj = SendLogin("admin", DBManager.DEFAULT_ADMIN_PASSWORD, "CLIENT-1");
            Assert.Equal(16, ((User)resObj.m_lstData[0]).m_nMaxCamera);
        }
        #endregion

        #region Helper
        /// <summary>An MGCS login as one of the default users, without a licence event.</summary>
        private RequestObj SendLogin(string strName, string strPassword, string strClientOID)
        {
            // m_nParam carries the major version. The user goes inside a ClientLoginInfo together
            // with the client OID, which the tests above show binding the admin account to that
            // client.
            User user = new User { m_strName = strName, m_strPassword = MSLib.Utility.Encrypt.EncryptString(strPassword), m_loginMode = LOGIN_MODE.LOGIN_MODE_MGCS_LOGIN, m_strIPAddress = "127.0.0.1", m_strClientIPAddress = "127.0.0.1" };
            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = REQ_TYPE.LOGIN;
            reqObj.m_nParam = NVRUtil.COM_MAJOR_VERSION;
            reqObj.m_lstData.Add(new ClientLoginInfo { m_User = user, m_strClientOID = strClientOID });
            // Returns the response so the caller can read m_nResCode; Client.Send waits up to
            // TIMEOUT_MS for it.
            return Client.Send(reqObj, TIMEOUT_MS);
        }

        /// <summary>Starts, stops, puts devices without cameras on the local storage in the database and starts again.</summary>
        private void StartWithDevices(int nCount)
        {
            Start();
            // The devices are written straight to the database while the host is stopped, so the
            // second Start loads them as existing units, and its result must be 0.
            m_Host.Stop();
            for (int i = 0; i < nCount; i++)
            {
                // Each device sits under the local storage at depth 2 in both the physical and the
                // logical tree. Names run D0 upward in creation order, which fixes which device
                // the licence test expects to be dropped.
                Device device = new Device { m_nType = UNIT_TYPE.ENCODER, m_strName = "D" + i, m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID, m_nParentLID = DEF_NETWORK.LOCAL_STORAGE_UID, m_nDepthL = 2, m_nDepthP = 2 };
                m_Host.m_DBMan.Request(new RequestDBObj { m_nQryMode = QUERY_MODE.CREATE_DEVICE, m_qryObj = device });
            }
            Assert.Equal(0, m_Host.Start());
        }

        private RequestObj GetMaster()
        {
            // GET_ME on the master type is the admin-only request these tests use to probe a
            // session's rights.
            return Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_ME, new Unit { m_nType = UNIT_TYPE.MASTERSERVER });
        }

        private void SendLicense(EVENT_TYPE nCommand, int nChannel)
        {
            EventObj eventObj = new EventObj();
            eventObj.m_nCommand = nCommand;
            // The licence carries the channel count and a fixed key ID. It reaches the host
            // through the remote manager's SendEvent.
            eventObj.m_lstData.Add(new License { m_nChannel = nChannel, m_strKeyID = "TEST" });
            m_Host.m_RemoteMan.SendEvent(eventObj);
        }
        #endregion
    }
}
