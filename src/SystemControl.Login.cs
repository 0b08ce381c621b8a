/*
 * Handles client login and logout: ClientLogin runs readiness checks, matches the client to the
 * admin or the default-permission user by name, compares decrypted passwords, applies per-mode
 * session rules and fills the request's data list with the reply. Successful logins are recorded
 * by session ID in m_dicLoginlist or m_dicToolLoginlist, and ClientLogout reads these to write a
 * logout log, drop the session and, on a forced admin logout, switch SSL off. Other handlers
 * forward auto-scan and IP-install requests to storage servers through remoting, decode auto-scan
 * packets, build log descriptions and drive the listen-check timer. Handlers report failures
 * through reqObj.m_nResCode together with a RET_TYPE result.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;

using CommonLib;
using CommonLib.Units;
using CommonLib.Control;
using CommonUtil;

using PipLibrary;


namespace DllMstrSysMan {
    partial class SystemControl
    {
        /// <summary>
        /// Validates a login request and, on success, replaces reqObj.m_lstData with the reply: the
        /// logged-in account, then whatever GetTimeZoneInfo appends, then m_ModelCap, then every
        /// master server unit. Each failure path sets a specific m_nResCode before returning
        /// APP_FAIL, so the first check that fails decides the code the client sees.
        /// </summary>
        CommonLib.RET_TYPE ClientLogin(ref RequestObj reqObj)
        {
            ClientLoginInfo loginInfo = null;
            User client = null;
            // True only when the client name matches the admin account; it gates the client-OID
            // checks and the UpdateClientInfo call for MGCS logins.
            bool bDirectLogin = false;

            // The gates run in a fixed order (service started, license, .NET check, object list,
            // protocol version). A client sees the code of the first gate that fails.
            if (bStartService == false) {
                reqObj.m_nResCode = RES_CODE.ERR_NOT_READY_SERVICE;
                return RET_TYPE.APP_FAIL;
            }
            if (m_bLicenseValid == false) {
                reqObj.m_nResCode = RES_CODE.ERR_INVALID_LICENSE;
                return RET_TYPE.APP_FAIL;
            }
            if (CheckDotNETFramework() != RET_TYPE.APP_SUCCESS) {
                reqObj.m_nResCode = RES_CODE.ERR_NOT_READY_SERVICE;
                return RET_TYPE.APP_FAIL;
            }
            if (CheckReadyToObjList() != RET_TYPE.APP_SUCCESS)	{
                reqObj.m_nResCode = RES_CODE.ERR_NOT_READY_SERVICE;
                return RET_TYPE.APP_FAIL;
            }
            // reqObj.m_nParam carries the client's protocol major version; only the major number
            // has to match.
            if (CheckComVersion(reqObj.m_nParam) != RET_TYPE.APP_SUCCESS) {
                reqObj.m_nResCode = RES_CODE.ERR_INVALID_CLIENT_VERSION;
                return RET_TYPE.APP_FAIL;
            }
            // The first data item may be a bare User or a ClientLoginInfo wrapping one. GetType()
            // requires the exact type, so a subclass of either is not picked up by these branches.
            if (reqObj.m_lstData[0] != null && reqObj.m_lstData[0].GetType() == typeof(User)) {
                client = reqObj.m_lstData[0] as User;
                if (client == null) {
                    reqObj.m_nResCode = RES_CODE.ERR_FAIL;
                    return RET_TYPE.APP_FAIL;
                }
            }
            else if (reqObj.m_lstData[0] != null && reqObj.m_lstData[0].GetType() == typeof(ClientLoginInfo)) {
                loginInfo = reqObj.m_lstData[0] as ClientLoginInfo;
                if (loginInfo == null) {
                    reqObj.m_nResCode = RES_CODE.ERR_FAIL;
                    return RET_TYPE.APP_FAIL;
                }
                // The OID from loginInfo is kept apart from the User; later steps use loginInfo !=
                // null to tell the two request forms apart.
                client = loginInfo.m_User;
            }

            if (loginInfo != null) {
                NVRUtil.OutputDebugString(LOG_LEVEL.LOG_DEBUG, this, 
                    string.Format("######## ClientLogin()  - ClientOID[{0}]", loginInfo.m_strClientOID));
            }
			
            // This check comes after the request is parsed, so the debug line above is still
            // written when the remote side is down.
            if (this.bIsRemoteConnected == false) 	{
                reqObj.m_nResCode = RES_CODE.ERR_NOT_CONNECTED_REMOTE;
                return RET_TYPE.APP_FAIL;
            }

            // Only two accounts can log in: the unit stored under DEFAULT_ADMIN_UID and the first
            // NVR_ROOT user whose permission equals the default permission.
            User admin = GetUnitFromObjlist(DEF_NETWORK.DEFAULT_ADMIN_UID) as User;
            User user = null;

            
            List<Unit> lstRoot = new List<Unit>();
            GetUnitListFromObjlist(ref lstRoot, UNIT_TYPE.NVR_ROOT);

            // Units that are not User, or that hold any other permission, are skipped; the loop
            // stops at the first match, so list order decides which user is used when several
            // qualify.
            foreach (Unit usr in lstRoot) {
                User usrS = usr as User;
                if (usrS != null) {
                    if (usrS.m_nFuncPermission == User.GetDefaultPermission()) {
                        user = usrS;
                        break;
                    }
                }
            }
			
            User target = null;
            if (admin == null || user == null) {
                reqObj.m_nResCode = RES_CODE.ERR_USER_NOT_FOUND;
                return RET_TYPE.APP_FAIL;
            }

            // Names are compared with case-sensitive ordinal Equals. Admin is tested first, so if
            // both accounts share a name the admin wins.
            if (client.m_strName.Equals(admin.m_strName)) {
                bDirectLogin = true;
                // Later steps change fields on target (MAC list, camera count, client IP) and
                // return it to the client.
                target = admin.Copy();
            }
            else if (client.m_strName.Equals(user.m_strName)) {
                bDirectLogin = false;
                target = user.Copy();
            }
            else {
                bDirectLogin = false;
                OutputDebugString(LOG_LEVEL.LOG_DEBUG, "ClientLogin", "UNKOWN ACCOUNT LOGIN ERROR!!! plz try login Admin or User");
                reqObj.m_nResCode = RES_CODE.ERR_UNKNOWN;
                return RET_TYPE.APP_FAIL;
            }

            // Both the stored and the supplied password go through the same DecryptString call,
            // and the plain texts are compared; CompareTo returning 0 counts as a match.
            string targetPass = MSLib.Utility.Encrypt.DecryptString(target.m_strPassword);
            string clientPass = MSLib.Utility.Encrypt.DecryptString(client.m_strPassword);
            
            if (targetPass.CompareTo(clientPass) == 0)	{
                // The local storage server provides the session limit used below; without it the
                // login fails even after the password matched.
                StorageServer sServer = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                if (sServer == null) {
                    reqObj.m_nResCode = RES_CODE.ERR_FAIL;
                    return RET_TYPE.APP_FAIL;
                }

                if(client.m_loginMode == LOGIN_MODE.LOGIN_MODE_MGCS_LOGIN) {
                    // Capacity is counted over MGCS sessions only. With m_nMaxUserCount 4 and four
                    // entries in m_dicLoginlist, a fifth login is refused. An admin whose OID
                    // passes CheckClientInfo gets ERR_UNKNOWN; everyone else gets
                    // ERR_OVER_MAX_USER_COUNT.
                    if (m_dicLoginlist.Count >= sServer.m_NetworkInfo.m_nMaxUserCount) {
                        if(loginInfo != null && CheckClientInfo(loginInfo.m_strClientOID) == RET_TYPE.APP_SUCCESS){
                            if(bDirectLogin) {
                                OutputDebugString(LOG_LEVEL.LOG_DEBUG, "ClientLogin", "already login with same MG OID, response ERR_UNKNOWN");
                                reqObj.m_nResCode = RES_CODE.ERR_UNKNOWN;
                                return RET_TYPE.APP_FAIL;
                            }
                        }
                        reqObj.m_nResCode = RES_CODE.ERR_OVER_MAX_USER_COUNT;
                        return RET_TYPE.APP_FAIL;
                    }

                    // When another OID is already stored, an admin is refused with
                    // ERR_ALREADY_LOGIN, while the default user passes through.
                    if(loginInfo != null && CheckClientInfo(loginInfo.m_strClientOID) != RET_TYPE.APP_SUCCESS){
                        if(bDirectLogin) {
                            reqObj.m_nResCode = RES_CODE.ERR_ALREADY_LOGIN;
                            return RET_TYPE.APP_FAIL;
                        }
                    }

                    // 업데이트 자신의 ClientInfo 이전에 해야 레지스트리에 씀
                    if (loginInfo != null) {
                        // Only an admin login records its OID through UpdateClientInfo; a
                        // default-user login leaves the stored OID as it is.
                        if(bDirectLogin) {
                            UpdateClientInfo(loginInfo.m_strClientOID, true);
                        }
                    }
                }

                // Only these five modes are accepted. Any other mode clears the client info and
                // fails with ERR_INVALID_UNAUTH in the else branch.
                if(client.m_loginMode == LOGIN_MODE.LOGIN_MODE_MGCS_LOGIN
                    || client.m_loginMode == LOGIN_MODE.LOGIN_MODE_MENU_PASSWORD
                    || client.m_loginMode == LOGIN_MODE.LOGIN_MODE_POPUP_PASSWORD_LOGIN
                    || client.m_loginMode == LOGIN_MODE.LOGIN_MODE_MGPLAYER_LOGIN
                    || client.m_loginMode == LOGIN_MODE.LOGIN_MODE_PLAYER_LOGIN)
                {
                    // Success is set first and replaced on the later failure path. A failure of
                    // SetPeerIPofDefaultStorageServer also clears the client info that may have
                    // just been written.
                    reqObj.m_nResCode = RES_CODE.ERR_SUCCESS;

                    if(SetPeerIPofDefaultStorageServer(client.m_strIPAddress) != RET_TYPE.APP_SUCCESS) {
                        UpdateClientInfo("", false);
                        reqObj.m_nResCode = RES_CODE.ERR_OCCURRED_OTHER;
                        return RET_TYPE.APP_FAIL;
                    }

                    // Sent back inside target so the client receives the MAC list built by
                    // SetUserMacList.
                    SetUserMacList(target);

                    MasterServer masterServer = GetMasterServerFromObjlist();
                    // When the licensed count is stored as -16, the sign is flipped, so
                    // target.m_nMaxCamera becomes 16. Any other value, including other negatives,
                    // is passed on unchanged.
                    if (masterServer.m_regInfo.m_nMaxDeviceCount == -16) {
                        target.m_nMaxCamera = masterServer.m_regInfo.m_nMaxDeviceCount * -1;
                    }
                    else {
                        target.m_nMaxCamera = masterServer.m_regInfo.m_nMaxDeviceCount;     // 라이선스에 등록된 수를 반환
                    }

                    // The request object is reused as the reply, so the incoming User or
                    // ClientLoginInfo is dropped here. The reply holds target at index 0.
                    reqObj.m_lstData.Clear();
                    reqObj.m_lstData.Add(target);
                    if (client.m_loginMode == LOGIN_MODE.LOGIN_MODE_MGCS_LOGIN)	{ ///< MG only mode 
                        // Sessions are keyed by m_lSessionID cast to uint. If the session is
                        // already present, the first entry is kept and no second login log is
                        // written.
                        if (m_dicLoginlist.ContainsKey((uint) reqObj.m_lSessionID) == false) {
                            // The client IP is copied onto target before it is stored, because the
                            // login and logout logs with param 0 print it in parentheses.
                            target.m_strClientIPAddress = client.m_strClientIPAddress;
                            m_dicLoginlist.Add((uint)reqObj.m_lSessionID, target);
                            //로그인 로그 남김.
                            if (client.m_bSaveLoginLog) {
                                InsertLog(LOG_TYPE.EVT_LOGIN, target, 0);
                            }
                        }
                    }
                    else if (client.m_loginMode == LOGIN_MODE.LOGIN_MODE_MENU_PASSWORD
                        || client.m_loginMode == LOGIN_MODE.LOGIN_MODE_POPUP_PASSWORD_LOGIN
                        || client.m_loginMode == LOGIN_MODE.LOGIN_MODE_MGPLAYER_LOGIN) 		{ ///< 3, 4, 7 , plugin (MG, MG+ server) mode
                        // Tool-mode sessions always store the admin unit, whichever account logged
                        // in, and log with param 1 so the description ends in " (Setup)".
                        // LOGIN_MODE_PLAYER_LOGIN is accepted above but is added to neither
                        // dictionary.
                        if (m_dicToolLoginlist.ContainsKey((uint) reqObj.m_lSessionID) == false) {
                            m_dicToolLoginlist.Add((uint) reqObj.m_lSessionID, admin);
                            if (client.m_bSaveLoginLog) {
                                InsertLog(LOG_TYPE.EVT_LOGIN, admin, 1);
                            }
                        }
                    }

                    GetTimeZoneInfo(reqObj);
                    reqObj.m_lstData.Add(m_ModelCap);

                    //적립된 호스트 정보 세팅
                    List<Unit> lstMaster = new List<Unit>();
                    // Every master server unit is appended after the model capability, so a client
                    // reading by position finds them at the end.
                    GetUnitListFromObjlist(ref lstMaster, UNIT_TYPE.MASTER_SERVER);
                    foreach (Unit unit in lstMaster) {
                        reqObj.m_lstData.Add(unit);
                    }

                    return RET_TYPE.APP_SUCCESS;
                }
                else {
                    UpdateClientInfo("", false);
                    reqObj.m_nResCode = RES_CODE.ERR_INVALID_UNAUTH;
                    return RET_TYPE.APP_FAIL;
                }
            }
            else	{
                reqObj.m_nResCode = RES_CODE.ERR_INVALID_PASSWORD;
                return RET_TYPE.APP_FAIL;
            }
        }

        /// <summary>
        /// Rebuilds the MAC list from scratch. The first entry is the one derived from the master
        /// server OID, followed by one entry per NIC that GetNetworkInfo reports. Clearing first
        /// keeps repeated logins from piling up entries.
        /// </summary>
        private void SetUserMacList(User user)
        {
            string strMac = "";
            GetUniqMACAddress(ref strMac);            

            user.m_lstMACAddress.Clear();
            user.m_lstMACAddress.Add(strMac);

            List<NicInfo> lstNic = new List<NicInfo>();
            GetNetworkInfo(ref lstNic);

            foreach (NicInfo nic in lstNic) {
                user.m_lstMACAddress.Add(nic.m_strMACAddress);
            }
        }

        /// <summary>
        /// Formats six two-character groups of the master server's string OID, starting at index 2,
        /// as a colon-separated MAC. For example, an OID string "xx0A0B0C0D0E0F…" gives
        /// "0A:0B:0C:0D:0E:0F". The string must have at least 14 characters or Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void GetUniqMACAddress(ref string strMac)
        {
            MasterServer ms = GetMasterServerFromObjlist();

            string strOID = "";
            NVRUtil.ConvertbyteOIDTostrOID(ref strOID, ms.m_byteOID);

            strMac = string.Format("{0}:{1}:{2}:{3}:{4}:{5}",
                strOID.Substring(2, 2),
                strOID.Substring(4, 2),
                strOID.Substring(6, 2),
                strOID.Substring(8, 2),
                strOID.Substring(10, 2),
                strOID.Substring(12, 2));            
        }

        /// <summary>
        /// Only the presence of the Install value under the v4 Client key is tested; its content is
        /// not examined.
        /// </summary>
        private RET_TYPE CheckDotNETFramework()
        {
            // A missing key reads as null and leaves Build at "No Value", as a missing value does.
            String Build = "No Value";

            try {
                // The third argument is the default that Registry.GetValue returns when the key
                // exists but the value does not, so that case reaches the "No Value" test below.
                object o = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Client"
                    , "Install", "No Value");

                if (o != null) {
                    Build = o.ToString();
                }
            }
            catch(Exception ex) {
                OutputDebugString(LOG_LEVEL.LOG_ERROR, null, "CheckDotNETFramework GetValue Fail!" + ex.Message);
                return RET_TYPE.APP_FAIL;
            }

            if (Build == "No Value") {
                OutputDebugString(LOG_LEVEL.LOG_ERROR, null, "CheckDotNETFramework No Value Fail!");
                return RET_TYPE.APP_FAIL;
            }

            return RET_TYPE.APP_SUCCESS;      
        }

        /// <summary>
        /// Fails when the storage-server lookup fails, or when exactly one storage server exists
        /// and its status is -1. With zero or several servers, the statuses are not checked.
        /// </summary>
        private RET_TYPE CheckReadyToObjList()
        {
            List<Unit> lstMaster = new List<Unit>();
            if (GetUnitListFromObjlist(ref lstMaster, UNIT_TYPE.STORAGE_SERVER)	== RET_TYPE.APP_FAIL)
            {
                return RET_TYPE.APP_FAIL; //check fail because nvr don't exist
            }

            if(lstMaster.Count == 1) {
                if(lstMaster[0].m_nStatus == -1) {
                    return RET_TYPE.APP_FAIL; //check fail because nvr don't exist
                }
            }

            return RET_TYPE.APP_SUCCESS;      
        }

        /// <summary>
        /// Compares only the firmware's major protocol version with the one sent by the client; the
        /// minor number plays no part in the result.
        /// </summary>
        private RET_TYPE CheckComVersion(int major)
        {
            UInt16 nMajorVersion = 0;
            UInt16 nMinorVersion = 0;
            NVRUtil.GetComVersion(ref nMajorVersion, ref nMinorVersion);
            if (nMajorVersion != major) 	{
                OutputDebugString(LOG_LEVEL.LOG_WARN, null, string.Format("CheckComVersion Login Fail client[{0}] ware[{1}]", major, nMajorVersion));
                return RET_TYPE.APP_FAIL;
            }

            return RET_TYPE.APP_SUCCESS;      
        }

        /// <summary>
        /// Succeeds when the master server has no stored client OID (an empty string) or the stored
        /// OID equals clientOID. For example, stored "A" with a request for "A" succeeds, while
        /// stored "A" with a request for "B" fails.
        /// </summary>
        private CommonLib.RET_TYPE CheckClientInfo(string clientOID)
        {
            MasterServer ms = GetMasterServerFromObjlist();

            NVRUtil.OutputDebugString(LOG_LEVEL.LOG_DEBUG, this, 
                    string.Format("########## CheckClientInfo()  - CurOID[{0}] reqOID[{1}]", ms.m_strClientOID, clientOID));

            // The comparison is an exact, case-sensitive string match.
            if(!ms.m_strClientOID.Equals("") && !ms.m_strClientOID.Equals(clientOID)) {
                return RET_TYPE.APP_FAIL;
            }

            return RET_TYPE.APP_SUCCESS;
        }

        /// <summary>
        /// Replaces the local storage server's peer list with the single client IP and persists the
        /// unit. Any earlier peer addresses are lost even if the database update then fails.
        /// </summary>
        private RET_TYPE SetPeerIPofDefaultStorageServer(string strIP)
        {
            Unit ssvr = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID);
            if (ssvr == null) {
                return RET_TYPE.APP_FAIL;
            }            

            // ssvr and server are the same object, so the list change below is what
            // UpdateUnitToDB(ssvr) saves.
            StorageServer server = ssvr as StorageServer;
            if (server == null) {
                return RET_TYPE.APP_FAIL;
            }

            server.m_lstPeerAddress.Clear();
            server.m_lstPeerAddress.Add(strIP);
            if(UpdateUnitToDB(ssvr) != RET_TYPE.APP_SUCCESS) {
                return RET_TYPE.APP_FAIL;
            }

            return RET_TYPE.APP_SUCCESS;
        }

        /// <summary>
        /// Always returns APP_SUCCESS; a session ID found in neither login dictionary is ignored
        /// silently.
        /// </summary>
        CommonLib.RET_TYPE ClientLogout(ref RequestObj reqObj)
        {
            //default save log
            bool bSaveLoginLog = true;

            // The logout log is written by default. It is skipped only when the first data item is
            // a User with m_bSaveLoginLog false.
            if(reqObj.m_lstData.Count > 0) {
                var user = reqObj.m_lstData[0] as User;
                if(user != null) {
                    bSaveLoginLog = user.m_bSaveLoginLog;
                }
            }


            // MGCS sessions are looked up first; a session ID is only searched in the tool list
            // when it is absent from the main list.
            if(m_dicLoginlist.ContainsKey((uint)reqObj.m_lSessionID)) {
                var user = m_dicLoginlist[(uint)reqObj.m_lSessionID];
                bool bIsAdmin = false;
                // Admin status is read from the stored account's permission before the entry is
                // removed, because the removal drops the only reference to it here.
                if(user.m_nFuncPermission == User.GetAdminPermission()) {
                    bIsAdmin = true;
                }

                if(bSaveLoginLog) {
                    InsertLog(LOG_TYPE.EVT_LOGOUT, user, 0);
                }
                m_dicLoginlist.Remove((uint)reqObj.m_lSessionID);

                // On a forced logout an admin session first switches SSL off. In both cases
                // DeleteClientInfo is told whether the logout was forced and whether the session
                // was an admin.
                if(reqObj.m_nSubCommand == SUB_REQ_TYPE.LOGOUT_FORCE) {
                    if(bIsAdmin) {
                        Evt_DisableSSL();
                    }
                    DeleteClientInfo(true, bIsAdmin);
                }
                else {
                    DeleteClientInfo(false, bIsAdmin);
                }
            }
            else if (m_dicToolLoginlist.ContainsKey((uint)reqObj.m_lSessionID)) {
                var user = m_dicToolLoginlist[(uint)reqObj.m_lSessionID];

                if (bSaveLoginLog) {
                    // Param 1 makes the description end in " (Setup)", matching the tool-mode
                    // login log.
                    InsertLog(LOG_TYPE.EVT_LOGOUT, user, 1);
                }
                m_dicToolLoginlist.Remove((uint)reqObj.m_lSessionID);
            }

            return RET_TYPE.APP_SUCCESS;      
        }

        /// <summary>
        /// Turns SSL off in three steps: it clears the SSLEnable and SSLMGOID settings in the INI
        /// file, tells the client manager to stop listening, then asks the local storage server
        /// through remoting to apply an SSL config with use_ssl 0. A failure to stop the listener
        /// is only logged and does not stop the later steps.
        /// </summary>
        private void Evt_DisableSSL()
        {
            MSLib.MSInfo.MSInfoManager.IniWriteValue(MSLib.MSInfo.MSInfoManager.CommonSession, "SSLEnable", "N");
            MSLib.MSInfo.MSInfoManager.IniWriteValue(MSLib.MSInfo.MSInfoManager.CommonSession, "SSLMGOID", "");

            EventObj evtMsg = new EventObj();

            evtMsg.m_nCommand = EVENT_TYPE.EVT_STOP_LISTEN;
            if(m_IClientMan.OnEvent(evtMsg) != (int)RET_TYPE.APP_SUCCESS) {
                OutputDebugString(LOG_LEVEL.LOG_ERROR, "Evt_DisableSSL", "Fail to Stop ClientMan SSL Port");
            }

            SSLConfig sslConfig = new SSLConfig();
            sslConfig.use_ssl = 0;
            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = REQ_TYPE.REMOTE_SET_SSL_CONFIG;
            reqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            reqObj.m_lstData.Add(sslConfig);

            RequestToRemoting(reqObj);
        }
        
        /// <summary>
        /// Sends one REMOTE_AUTOSCAN_DEVICE request per storage server, each with a new sequence ID
        /// and the caller's first data item. With no storage servers it returns APP_FAIL_WEAK with
        /// ERR_FAIL.
        /// </summary>
        RET_TYPE AutoScanDevice(ref RequestObj reqObj)
        {
            List<Unit> lstSServer = new List<Unit>();
            GetUnitListFromObjlist(ref lstSServer, UNIT_TYPE.STORAGE_SERVER);
            
            if(lstSServer.Count == 0) {
                reqObj.m_nResCode = RES_CODE.ERR_FAIL;
                return RET_TYPE.APP_FAIL_WEAK;
            }

            foreach(var sserver in lstSServer) {
                RequestObj reqObjtoSS = new RequestObj();

                reqObjtoSS.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                reqObjtoSS.m_nCommand = REQ_TYPE.REMOTE_AUTOSCAN_DEVICE;
                reqObjtoSS.m_nStorageUID = (sserver as StorageServer).m_nUID;
                reqObjtoSS.m_lstData.Add(reqObj.m_lstData[0]);

                // The loop stops at the first remoting failure, so servers earlier in the list
                // have already received the request when ERR_REMOTE_REQUEST_FAIL is returned.
                if(RequestToRemoting(reqObjtoSS) != RET_TYPE.APP_SUCCESS) {
                    reqObj.m_nResCode = RES_CODE.ERR_REMOTE_REQUEST_FAIL;
                    return RET_TYPE.APP_FAIL;
                }
            }

            return RET_TYPE.APP_SUCCESS;
        }

        /// <summary>
        /// Overwrites the target with the local storage server UID and forwards the caller's own
        /// request object unchanged otherwise; it sets no response code itself.
        /// </summary>
        RET_TYPE IPInstallDevice(ref RequestObj reqObj)
        {
            reqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            if(RequestToRemoting(reqObj) != RET_TYPE.APP_SUCCESS) {
                return RET_TYPE.APP_FAIL;
            }
            return RET_TYPE.APP_SUCCESS;
        }

        /// <summary>
        /// Decodes an auto-scan packet's fixed-size byte fields with Encoding.Default and
        /// ExtendedTrim. Only a "StorageServer" device type becomes an object event; for any other
        /// type the fields stay empty but the packet is still logged, and the result is always
        /// APP_SUCCESS.
        /// </summary>
        public RET_TYPE RecvAutoScanData(IPAutoScan.DataPacket dataPacket)
        {
            string name = "";
            string mac = "";
            string ip = "";
            string url = "";
            string nic = "";

            string deviceType = ExtendedTrim(Encoding.Default.GetString(dataPacket.m_abytDeviceType));

            // 현재 Storage Server의 자동 등록 기능만 구성되어있음
            if(deviceType == "StorageServer") {
                name = ExtendedTrim(Encoding.Default.GetString(dataPacket.m_abytName));
                mac = ExtendedTrim(Encoding.Default.GetString(dataPacket.m_abytMacAddress));
                ip = ExtendedTrim(Encoding.Default.GetString(dataPacket.m_abytIP));
                url = ExtendedTrim(Encoding.Default.GetString(dataPacket.m_abytURL));
                nic = ExtendedTrim(Encoding.Default.GetString(dataPacket.m_abytNIC));

                // The new server is never saved here; it only carries the scanned name, MAC, peer
                // addresses (IP first, then URL) and remote port to event listeners.
                StorageServer ssvr = new StorageServer();

                ssvr.m_strName = name;
                // The MAC is written into the first NIC entry, so a new StorageServer must start
                // with at least one entry in m_lstNicInfo.
                ssvr.m_NetworkInfo.m_lstNicInfo[0].m_strMACAddress = mac;
                ssvr.m_lstPeerAddress.Clear();
                ssvr.m_lstPeerAddress.Add(ip);
                ssvr.m_lstPeerAddress.Add(url);
                ssvr.m_NetworkInfo.m_nStorageRemotePort = dataPacket.m_nRemotePort;

                SendObjectEvent(ssvr, EVENT_TYPE.EVT_AUTOSCAN_RECV_DATA, (int)RET_TYPE.APP_SUCCESS, SUB_EVENT_TYPE.UNDEFINED);
            }

            string recvMsg = string.Format("AutoScan Recv [DT: {0}] [Name: {1}] [MAC: {2}] [IP: {3}] [NIC: {4}] [CPort: {5}] [RPort: {6}]",
                deviceType, name, mac, ip, nic, dataPacket.m_nControlPort, dataPacket.m_nRemotePort);
            OutputDebugString(LOG_LEVEL.LOG_DEBUG, null, recvMsg);

            return RET_TYPE.APP_SUCCESS;
        }

        /// <summary>
        /// Cuts the string at its first NUL, then trims NULs and whitespace from the result. For
        /// example, " cam1 \0junk" is cut to " cam1 \0" (the NUL is kept by the +1), TrimEnd
        /// removes it, and Trim gives "cam1". A string without NUL only loses trailing NULs and
        /// outer whitespace.
        /// </summary>
        public string ExtendedTrim( string source)
        {
            string temp = source;

            int iNullIdx = temp.IndexOf('\0');   // null이 있는지 확인
            if(iNullIdx > -1) {
                temp = source.Substring(0, iNullIdx + 1);   // null까지만
            }
            return temp.TrimEnd( new char[] {'\0'} ).Trim();
        }

        #region
        /// <summary>
        /// Wraps the log type in a new Log and hands it to the overload below, which builds the
        /// description from obj and param.
        /// </summary>
        RET_TYPE InsertLog(LOG_TYPE type, BaseObj obj, int param)
        {
            Log log = new Log();
            log.m_nType = type;

            if (InsertLog(log, obj, param) != RET_TYPE.APP_SUCCESS) 	{
                return RET_TYPE.APP_FAIL;
            }

            return RET_TYPE.APP_SUCCESS;
        }

        /// <summary>
        /// Builds log.m_strDescription by type; param means something different in each group of
        /// types. Remote connect and disconnect types return at once, and recording start with
        /// param 4 can also return early; every other path truncates the description to 128
        /// characters at the end.
        /// </summary>
        private RET_TYPE InsertLog(Log log, BaseObj obj, int param)
        {
            switch(log.m_nType)
            {
                case LOG_TYPE.EVT_LOGIN:
                case LOG_TYPE.EVT_LOGOUT:
                    if(obj != null) {
                        Unit unit = obj as Unit;
                        if(unit != null) {
                            log.m_strDescription = unit.m_strName;
                            // Param 0 appends the client IP and needs unit to be a User, since it
                            // is cast directly; param 1 gives, for example, "admin (Setup)". Any
                            // other param leaves only the name.
                            if(param == 0) {
                                log.m_strDescription =  unit.m_strName + " (" + ((User)unit).m_strClientIPAddress + ")";
                            }
                            else if(param == 1) {
                                log.m_strDescription = unit.m_strName + " (Setup)";
                            }
                        }
                    }
                    break;
                case LOG_TYPE.EVT_CONN_CAM:
                case LOG_TYPE.EVT_DISCONN_CAM:
                case LOG_TYPE.EVT_VIDEO_MOTION_START:
                case LOG_TYPE.EVT_VIDEO_MOTION_END:
                case LOG_TYPE.EVT_SERVERCHANGE:
                    if(obj != null) {
                        Unit unit = obj as Unit;
                        if(unit != null) {
                            log.m_strDescription = unit.m_strName;
                        }
                    }
                    break;
                case LOG_TYPE.EVT_REMOTE_CONN:
                case LOG_TYPE.EVT_REMOTE_DISCONN:
                    return RET_TYPE.APP_SUCCESS;
                case LOG_TYPE.EVT_RECORDING_START:
                case LOG_TYPE.EVT_ALARMOUT_START:
                case LOG_TYPE.EVT_ALARMOUT_TO_END:
                    if(obj != null) {
                        Unit unit = obj as Unit;
                        if(unit != null) {
                            log.m_strDescription = unit.m_strName;
                        }
                    }
                    if(log.m_nType == LOG_TYPE.EVT_RECORDING_START) {
                        // With param 4, recording-start logs are skipped when the local storage
                        // server has overwrite turned on. Otherwise param becomes a two-digit
                        // prefix: param 3 with name "Cam1" gives "03_Cam1".
                        if(param == 4) {
                            StorageServer ss = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                            if (ss != null && ss.m_RecordInfo.m_nUseOverwrite == 1) {
                                return RET_TYPE.APP_SUCCESS;
                            }
                        }
                        log.m_strDescription = string.Format("{0:d2}_{1}", param, log.m_strDescription);
                    }
                    break;
                case LOG_TYPE.EVT_ALARMIN_START:
                    if(obj != null) {
                        Unit unit = obj as Unit;
                        if(unit != null) {
                            log.m_strDescription = unit.m_strName;
                        }
                    }

                    // Here param is the UID of an alarm input unit. The text after the last "Alarm
                    // In" in its name is reused: "Front Alarm In 3" has LastIndexOf 6, findPos 14
                    // and suffix " 3", so the log reads "<name> + Alarm In 3".
                    if(param > 0) {
                        Unit curUnit = GetUnitFromObjlist((uint)param);
                        if(curUnit != null && curUnit.m_nType == UNIT_TYPE.ALARM_IN) {
                            int findPos = curUnit.m_strName.LastIndexOf("Alarm In");
                            findPos += "Alarm In".Length;
                            // A renamed input without the default label is logged by its whole name.
                            string temp = findPos < "Alarm In".Length ? " " + curUnit.m_strName : curUnit.m_strName.Substring(findPos, curUnit.m_strName.Length - findPos);

                            log.m_strDescription = log.m_strDescription + " + Alarm In" + temp;
                        }
                    }
                    break;
                case LOG_TYPE.OP_BK_DONE:
                case LOG_TYPE.OP_BK_ERROR:
                case LOG_TYPE.OP_BK_TIMEOUT:
                    if(obj != null) {
                        EventObj evtMsg = obj as EventObj;
                        if (evtMsg != null) {
                            // The description source is "Manual" for manual backups. Otherwise it
                            // is the schedule unit's name under evtMsg.m_nUID, then the event's
                            // own log message, then a fixed "Deleted Schedule Backup" text.
                            if(evtMsg.m_nSubCommand == SUB_EVENT_TYPE.BACKUP_TYPE_MANUAL) {
                                log.m_strDescription = "Manual";
                            }
                            else {
                                var schedule = GetUnitFromObjlist(evtMsg.m_nUID);
                                if (schedule != null) {
                                    log.m_strDescription = schedule.m_strName;
                                }
                                else {
                                    if (evtMsg.m_strLogMsg != null && evtMsg.m_strLogMsg.Length > 0) {
                                        log.m_strDescription = evtMsg.m_strLogMsg;
                                    }
                                    else {
                                        log.m_strDescription = "Deleted Schedule Backup";
                                    }
                                }
                            }

                            if(log.m_nType == LOG_TYPE.OP_BK_DONE || log.m_nType == LOG_TYPE.OP_BK_ERROR) {
                                log.m_strDescription = "00_" + log.m_strDescription;
                            }
                            else if(log.m_nType == LOG_TYPE.OP_BK_TIMEOUT) {
                                // Timeouts carry two numbers in front, so m_nParam 1, m_nParam2 12
                                // and "Manual" give "01_12_Manual".
                                log.m_strDescription = string.Format("{0:d2}_{1:d2}_{2}", 
                                    evtMsg.m_nParam, evtMsg.m_nParam2, log.m_strDescription);
                            }

                            // copy from bk tool .. 임시로 카메라 목록 넣어둠 - 
                            if(log.m_nType == LOG_TYPE.OP_BK_DONE && evtMsg.m_nSubCommand == SUB_EVENT_TYPE.BACKUP_TYPE_MANUAL) {
                                // The user and camera details for a manual backup come from
                                // m_curReqMBackup, the stored manual backup request, not from the
                                // event itself.
                                if(m_dicToolLoginlist.ContainsKey((uint)m_curReqMBackup.m_lSessionID)) {
                                    User user = m_dicToolLoginlist[(uint)m_curReqMBackup.m_lSessionID];
                                    if(user != null) {
                                        log.m_strUser = user.m_strName;
                                    }
                                }
                                
                                BackupManual backupManual = m_curReqMBackup.m_lstData[0] as BackupManual;
                                if (backupManual != null) {
                                    // Builds a 128-character 0/1 mask, one position per camera
                                    // activation index (1-based). Cameras with indices 1 and 3
                                    // give "101" followed by 125 zeros. UIDs that are no longer
                                    // cameras are skipped.
                                    int[] arSelCam = new int[128];
                                    for(int i =0; i < arSelCam.Length; i++) {
                                        arSelCam[i] = 0;
                                    }

                                    foreach (uint curUID in backupManual.m_lstCameraUID) {
                                        Camera curCam = GetUnitFromObjlist(curUID) as Camera;
                                        if(curCam != null) {
                                            arSelCam[(curCam).m_nActivationIndex - 1] = 1;
                                        }
                                    }

                                    for(int i =0; i < arSelCam.Length; i++) {
                                        if (arSelCam[i] == 1) {
                                            log.m_strWhat = log.m_strWhat + "1";
                                        }
                                        else if (arSelCam[i] == 0) {
                                            log.m_strWhat = log.m_strWhat + "0";
                                        }
                                    }

                                    log.m_nStartTime = backupManual.m_tRangeStartTime;
                                    log.m_nEndTime = backupManual.m_tRangeEndTime;
                                }
                            }
                        }
                    }
                    break;
                case LOG_TYPE.OP_BK_START:
                case LOG_TYPE.OP_BK_STOP:
                case LOG_TYPE.OP_BK_CANCEL:
                    if(obj != null) {
                        EventObj evtMsg = obj as EventObj;
                        if (evtMsg != null) {
                            // For these backup types the disk name comes from the event's
                            // m_nParam; for disk fail and full below it comes from param.
                            log.m_strDescription = ConvertDriveIndexToDiskNameEx(evtMsg.m_nParam);
                        }
                    }
                    break;
                case LOG_TYPE.EVT_DISK_FAIL:
                case LOG_TYPE.EVT_DISK_FULL:
                    log.m_strDescription = ConvertDriveIndexToDiskNameEx(param);
                    break;
                case LOG_TYPE.OP_BK_VERIFY:
                case LOG_TYPE.EVT_RECORDING_END:
                    if(obj != null) {
                        Unit unit = obj as Unit;
                        if(unit != null) {
                            // Gives the same two-digit prefix as recording start: param 7 and unit
                            // "Cam2" give "07_Cam2".
                            log.m_strDescription = string.Format("{0:d2}_{1}", param, unit.m_strName);
                        }
                    }
                    break;
                default:
                    break;
            }

            // Descriptions are limited to 128 characters; longer text is cut and not wrapped.
            if(log.m_strDescription.Length > 128) {
                log.m_strDescription = log.m_strDescription.Substring(0, 128);
            }

            return RET_TYPE.APP_SUCCESS;
        }   
        #endregion

        #region ListenCheck
        RET_TYPE StartListenCheckTimer()
        {
            // The timer calls ListenCheckTC with state 0, first after 10 seconds and then every 60
            // seconds. Keeping it in m_listenCheckTimer stops it from being garbage collected.
            m_listenCheckTimer = new Timer(new TimerCallback(ListenCheckTC), 0, 10 * 1000, 60 * 1000);

            return RET_TYPE.APP_SUCCESS;
        }

        RET_TYPE StopListenCheckTimer()
        {
            NVRUtil.OutputDebugString(LOG_LEVEL.LOG_DEBUG, this, "StopListenCheckTimer");
            
            if (m_listenCheckTimer != null) {
                // Change(-1, -1) disables both the due time and the period without disposing the
                // timer, so ResumeListenCheckTimer can restart it later.
                m_listenCheckTimer.Change(-1, -1);
            }

            return RET_TYPE.APP_SUCCESS;
        }

        RET_TYPE ResumeListenCheckTimer()
        {
            NVRUtil.OutputDebugString(LOG_LEVEL.LOG_DEBUG, this, "ResumeListenCheckTimer");

            if (m_listenCheckTimer != null) {
                // Restarts with the same 10-second first delay and 60-second period used when the
                // timer was created; it does nothing if the timer was never started.
                m_listenCheckTimer.Change(10 * 1000, 60 * 1000);
            }

            return RET_TYPE.APP_SUCCESS;
        }
        #endregion
    }
}
