/*
 * Handles the master system manager's service shutdown, its request dispatch and its response
 * handling, and registers the default storage server. Request routes each RequestObj by command to
 * a handler. Some handlers run under lockSysMan, lockCreateObj or lockDeleteObj, and INIT_CONFIG
 * is queued for the request-wait thread. OnResponse applies a reply to local state, sometimes
 * rewriting its command, and then forwards it through ResponseToRequestor unless a branch returns
 * early. StopService tears everything down under lockSysMan, the same lock that login, logout and
 * service restart take in Request. StopRequestWaitThread depends on the queue and event that
 * StartRequestWaitThread creates.
 */
using System;
using System.Net.Sockets;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.Common;
using System.Threading;
using System.Timers;
using System.Management;
using System.Runtime.Remoting;

using CommonLib;
using CommonLib.Units;
using CommonLib.Control;
using CommonUtil;
using MSLib; 
using MSLib.MSInfo;

namespace DllMstrSysMan
{
    partial class SystemControl
    {
        #region Register Default Storage
        /// <summary>
        /// Builds a CREATE / REGISTER_STORAGE request holding a single StorageServer and passes it
        /// to RegisterStorage. The StorageServer carries the master server's OID and first peer
        /// address, the default admin's name and password, and the language read from the common
        /// ini section. It returns ERROR_PROCESS when the default admin is missing or
        /// RegisterStorage does not return SUCCESS. When the reply comes back with SUCCESS,
        /// OnResponse sets bIsRemoteConnected.
        /// </summary>
        private RET_TYPE RegisterDefaultStorageServer()
        {
            RequestObj reqObj = new RequestObj();
            reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            reqObj.m_nCommand = REQ_TYPE.CREATE;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.REGISTER_STORAGE;           

            StorageServer storageServer = new StorageServer();

            // The OID bytes are copied into the StorageServer's existing array, so that array must
            // be at least as long as the master server's OID. The new storage is therefore
            // registered under the master server's identity.
            GetMasterServerFromObjlist().m_byteOID.CopyTo(storageServer.m_byteOID, 0);
            MasterServer masterServer = GetMasterServerFromObjlist();
            // Only the first peer address is copied, so both address lists must already have at
            // least one entry.
            storageServer.m_lstPeerAddress[0] = masterServer.m_lstPeerAddress[0];

            // The credentials come from the default admin in the object list. If that user is
            // absent, nothing is sent and the step is logged at level 3.
            User adminUser = GetUnitFromObjlist(DEF_NETWORK.DEFAULT_ADMIN_UID) as User;
            if (adminUser == null)
            {
                OutputDebugString(3, "InitService", string.Format("Start MasterService - Step :: RegisterDefaultStorageServer::Default Admin is NULL!!!!"), null);
                return RET_TYPE.ERROR_PROCESS;
            }

            storageServer.m_strUserID = adminUser.m_strName;
            storageServer.m_strPassword = adminUser.m_strPassword;
            
            // The ini value is read as a string, converted to a language id and then cast to
            // LANGUAGE_TYPE.
            storageServer.m_SystemCfg.m_nLanguage = (LANGUAGE_TYPE)CommonUtil.Utility.ConvertToLangID(MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "Language"));

            reqObj.m_lstData.Add(storageServer);

            if (RegisterStorage(reqObj) == RET_TYPE.SUCCESS)
            {
                OutputDebugString(3, "RegisterDefaultStorageServer Request SUCCESS!", "reqObj", new List<object>());
                return RET_TYPE.SUCCESS;
            }
            else
            {
                OutputDebugString(1, "RegisterDefaultStorageServer Request Fail!", "reqObj", new List<object>());
                return RET_TYPE.ERROR_PROCESS;
            }
        }
        
        /// <summary>
        /// Walks every disk of the storage and marks a disk DEFAULT when it is IN_USE and
        /// CheckSizeWithDisk returns SUCCESS. All other disks keep their status. The disks are
        /// changed in place, and a null storage makes the call a no-op.
        /// </summary>
        private void SetDefaultDiskSetting(ref StorageServer storage)
        {
            if (storage == null)
                return;

            foreach (DiskInfo disk in storage.m_lstDiskInfo)
            {
                NVRUtil.OutputDebugString(5, this, string.Format("### MstrSysMan::SetDefaultDiskSetting() Try to Set Disk Allocation  diskName[{0}] free_space[{1}]", disk.m_strName, disk.m_nFreeSpace));

                if (disk.m_nDiskStatus == DISK_STATUS.IN_USE)
                {
                    if (CheckSizeWithDisk(disk) == RET_TYPE.SUCCESS)
                        disk.m_nDiskStatus = DISK_STATUS.DEFAULT;
                }
            }
        }
        #endregion


        /// <summary>
        /// Creates a new queue and a new auto-reset event on each call, so anything still queued
        /// from an earlier run is dropped. The running flag is set before Start, so it is already
        /// true when ProcRequestWait begins.
        /// </summary>
        private void StartRequestWaitThread()
        {
            m_queRequestWait = new Queue<RequestObj>();
            m_hRequestWaitEvent = new AutoResetEvent(false);

            m_bRequestWaitThread = true;

            m_RequestWaitThread = new Thread(new ThreadStart(ProcRequestWait));

            m_RequestWaitThread.Start();
        }

        /// <summary>
        /// Clears the running flag and then signals the event, so a thread blocked on the event
        /// wakes and can see the flag. It waits up to 5000 ms for the thread to end. Only if the
        /// thread is still alive after that does it call Abort and then Join with no time limit.
        /// When called from StopService, all of this happens while lockSysMan is held.
        /// </summary>
        private void StopRequestWaitThread()
        {
            m_bRequestWaitThread = false;
            m_hRequestWaitEvent.Set();

            if (m_RequestWaitThread != null)
            {
                if (!m_RequestWaitThread.Join(5000))
                {
                    if (m_RequestWaitThread.IsAlive)
                    {
                        m_RequestWaitThread.Abort();
                        m_RequestWaitThread.Join();
                    }
                }
            }
        }

        #region InitService / StopService function..

        /// <summary>
        /// Shuts the service down under lockSysMan, so login, logout and restart requests cannot
        /// interleave with it. The steps run in this order: clear the start and license flags, stop
        /// auto search, stop the timers and the wait thread, clear the object list, and finalize
        /// login sessions. The stop log and the Windows event are written last. It returns SUCCESS
        /// unconditionally.
        /// </summary>
        public RET_TYPE StopService()
        {
            lock (lockSysMan)
            {
                bStartService = false;
                m_bLicenseValid = false;

                if (m_AutoSearchServer != null)
                {
                    m_AutoSearchServer.RequestStop();
                }

                FinalizeUnitStatus();

                StopHeartBeatTimer();
                EndRecordDataDeleteTimer();
                EndTimeChangeTimer();
                EndListenCheckTimer();                

                StopRequestWaitThread();

                // lockObjList is taken while lockSysMan is already held, which fixes the lock
                // order here as sysman first, then object list.
                lock (lockObjList)
                {
                    if (m_aObjectlist != null)
                        m_aObjectlist.Clear();
                }

                // The login dictionaries hold their own User references, so clearing the object
                // list first does not affect what gets logged here.
                FinalizeLoginSession();
                
                InsertLog(LOG_TYPE.STOP, null, 0);
                CommonUtil.Utility.WriteWindowEventLog(EVENT_ID_MEDIA_SERVER.MEDIA_SERVICE_STOP);
            }

            return RET_TYPE.SUCCESS;
        }

        RET_TYPE FinalizeUnitStatus()
        {
            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Writes a LOGIN log entry for each client session with flag 0 and for each tool session
        /// with flag 1, then empties both dictionaries. If a dictionary is empty, nothing is logged
        /// for it.
        /// </summary>
        RET_TYPE FinalizeLoginSession()
        {
            foreach (uint nEntryID in m_dicLoginlist.Keys)
            {
                User user =  m_dicLoginlist[nEntryID];

                InsertLog(LOG_TYPE.LOGIN, user, 0);
            }

            // The dictionary is cleared only after the loop, because changing it inside the
            // foreach over Keys would throw InvalidOperationException.
            m_dicLoginlist.Clear();

            foreach (uint nEntryID in m_dicToolLoginlist.Keys)
            {
                User user = m_dicToolLoginlist[nEntryID];

                InsertLog(LOG_TYPE.LOGIN, user, 1);
            }

            m_dicToolLoginlist.Clear();

            return RET_TYPE.SUCCESS;
        }
        #endregion


        #region Request / Response function
        /// <summary>
        /// Dispatches a request by m_nCommand and returns the handler's result. A request that
        /// fails IsHavePermission gets NO_PERMISSION and returns ERROR_PROCESS without the end
        /// trace. A command that no case matches also returns ERROR_PROCESS and leaves m_nResCode
        /// untouched. Several cases set m_bSyncResponse, and the others leave it as the caller set
        /// it.
        /// </summary>
        public RET_TYPE Request(ref RequestObj reqObj)
        {
            RET_TYPE ret = RET_TYPE.ERROR_PROCESS;

            // A sequence id of 0 means none has been assigned yet, so the request gets the
            // manager's next id. Any nonzero id is kept.
            if (reqObj.m_nSeqID == 0)
                reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();

            NVRUtil.WriteTraceToFile(string.Format("Request Start [{0}:{1}]", reqObj.m_nCommand, reqObj.m_nSubCommand), m_nRegTraceLevel, 1);

            if (!IsHavePermission(reqObj))
            {
                reqObj.m_nResCode = RES_CODE.NO_PERMISSION;
                return ret;
            }

            switch (reqObj.m_nCommand)
            {
                case REQ_TYPE.LOGIN:
                    reqObj.m_bSyncResponse = true;
                    if (reqObj.m_nSubCommand == SUB_REQ_TYPE.LOGIN_SESSION)
                    {
                        // Both login variants, logout and service restart serialize on lockSysMan,
                        // the lock that StopService holds for the whole shutdown.
                        lock (lockSysMan)
                        {
                            ret = ClientLoginSession(ref reqObj);
                        }
                    }
                    else
                    {
                        lock (lockSysMan)
                        {
                            ret = ClientLogin(ref reqObj);
                        }
                    }
                    break;

                case REQ_TYPE.LOGOUT:
                    reqObj.m_bSyncResponse = true;
                    lock (lockSysMan)
                    {
                        ret = ClientLogout(ref reqObj);
                    }
                    break;

                case REQ_TYPE.AUTO_SCAN_DEVICE:
                    reqObj.m_bSyncResponse = true;
                    ret = AutoScanDevice(ref reqObj);
                    break;

                case REQ_TYPE.IP_INSTALL_DEVICE:
                    ret = IPInstallDevice(ref reqObj);
                    break;

                case REQ_TYPE.CONNECT_STORAGE:
                    ret = ConnectToStorages();
                    break;

                case REQ_TYPE.CONNECT_DEVICE:
                    // CONNECT_DEVICE and RECONNECT_DEVICE call the same ConnectToDevice. The only
                    // difference between them is the subcommand written here, which overrides
                    // whatever the caller sent.
                    reqObj.m_nSubCommand = SUB_REQ_TYPE.MANUAL_CONNECT;
                    ret = ConnectToDevice(reqObj);
                    break;

                case REQ_TYPE.RECONNECT_DEVICE:
                    reqObj.m_nSubCommand = SUB_REQ_TYPE.AUTO_RECONNECT;
                    ret = ConnectToDevice(reqObj);
                    break;

                case REQ_TYPE.DISCONNECT:
                    ret = DisconnectToUnit(reqObj);
                    break;

                case REQ_TYPE.DISCONNECT_DEVICE:
                    // DISCONNECT_DEVICE forces MANUAL_CONNECT as the subcommand, while plain
                    // DISCONNECT passes the caller's subcommand through unchanged.
                    reqObj.m_nSubCommand = SUB_REQ_TYPE.MANUAL_CONNECT;
                    ret = DisconnectToUnit(reqObj);
                    break;

                case REQ_TYPE.GET:
                    ret = GetUnit(ref reqObj);
                    break;

                case REQ_TYPE.CREATE:
                    // Create and delete each serialize on their own lock, so a create can run at
                    // the same time as a delete. Update takes no lock here.
                    lock (lockCreateObj)
                    {
                        ret = CreateUnit(reqObj);
                    }
                    break;

                case REQ_TYPE.UPDATE:
                    ret = UpdateUnit(reqObj);
                    break;

                case REQ_TYPE.DELETE:
                    lock (lockDeleteObj)
                    {
                        ret = DeleteUnit(reqObj);
                    }
                    break;

                case REQ_TYPE.INIT_CONFIG:
                    // INIT_CONFIG is not handled inline; it is pushed to the wait queue, which
                    // StartRequestWaitThread must have created.
                    ret = PushRequestWait(reqObj);
                    break;

                case REQ_TYPE.EXPORT_CONFIG:
                    reqObj.m_bSyncResponse = true;
                    ret = ExportNVRConfig(reqObj);
                    break;

                case REQ_TYPE.IMPORT_CONFIG:
                    ret = ImportNVRConfigEx(reqObj);
                    break;

                case REQ_TYPE.SERVICE_RESTART:
                    lock (lockSysMan)
                    {
                        OutputDebugString(5, null, string.Format("REQ_TYPE.SERVICE_RESTART RestartService $$$$$"), null);
                        ret = RestartService();
                    }
                    break;

                case REQ_TYPE.SERVICE_STOP:
                // Both stop and shutdown requests only stop the client session here.
                case REQ_TYPE.SYSTEM_SHUTDOWN:
                    OutputDebugString(5, null, string.Format("REQ_TYPE.{0}  Stop ClientMan Session $$$$$", reqObj.m_nCommand), null);
                    ret = StopClientSession();
                    break;

                case REQ_TYPE.DELETE_RECORD_DATA:
                    reqObj.m_bSyncResponse = true;
                    ret = DeleteRecordData(reqObj);
                    break;

                case REQ_TYPE.AUTO_DISK_DISTRIBUTION:
                    reqObj.m_bSyncResponse = true;
                    ret = AutoDiskDistribution(reqObj);
                    break;

                case REQ_TYPE.DISCONNECT_DEVICE_AFTER_REGISTER:
                    ret = DisconnectDeviceAfterRegister(reqObj);
                    break;

                case REQ_TYPE.STORAGE_SERVICE_RESTART:
                    ret = RestartStorageService(reqObj);
                    break;

                case REQ_TYPE.GET_TIMEZONE_INFO:
                    reqObj.m_bSyncResponse = true;
                    ret = GetTimeZoneInfo(reqObj);
                    break;

                case REQ_TYPE.RESTART_DEVICE_POWER:
                    // This case reports SUCCESS whatever RestartDevicePower does.
                    RestartDevicePower(reqObj);
                    ret = RET_TYPE.SUCCESS;
                    break;

                case REQ_TYPE.CHECK_WINDOWS_EVENT:
                    {
                        // BeginInvoke runs the check on a thread-pool thread, with the delegate
                        // passed as the async state. The request returns SUCCESS without waiting
                        // for the check to finish.
                        Action checkWindowsEvent = new Action(CheckWindowsEventToClient);
                        checkWindowsEvent.BeginInvoke(new AsyncCallback(CallBackCheckWindowsEvent), checkWindowsEvent);
                        reqObj.m_bSyncResponse = true;
                        ret = RET_TYPE.SUCCESS;
                    }
                    break;

                case REQ_TYPE.GET_MONITORING_SERVER_INFO:
                    reqObj.m_bSyncResponse = true;
                    ret = GetMonitoringServerInfo(reqObj);
                    break;

                case REQ_TYPE.GET_MONITORING_CAMERA_INFO:
                    ret = GetMonitoringCameraInfo(reqObj);
                    break;

                case REQ_TYPE.REMOTING:
                    ret = RequestToRemoting(reqObj);
                    break;

                case REQ_TYPE.CONNECT_NETWORK_DISK:
                    {
                        string strDriveName = "";
                        // The first data item must be a NetworkDiskInfo. The indexer throws if the
                        // list is empty, and the as-cast yields null for any other type.
                        NetworkDiskInfo networkDisk = reqObj.m_lstData[0] as NetworkDiskInfo;

                        // Either failure returns directly and skips the end trace.
                        if (MakeNetworkDriveName(ref strDriveName) == RET_TYPE.ERROR_PROCESS || networkDisk == null)
                            return RET_TYPE.ERROR_PROCESS;

                        networkDisk.m_strName = strDriveName;
                        // The list is rebuilt so that only the renamed disk is forwarded, even if
                        // the caller sent more items.
                        reqObj.m_lstData.Clear();
                        reqObj.m_lstData.Add(networkDisk);

                        ret = RequestToRemoting(reqObj);
                    }
                    break;

                default:
                    break;
            }

            NVRUtil.WriteTraceToFile(string.Format("Request End Cmd[{0}:{1}] Res[{2}]", reqObj.m_nCommand, reqObj.m_nSubCommand, reqObj.m_nResCode), m_nRegTraceLevel, 1);

            return ret;
        }
        #endregion


        /// <summary>
        /// Handles a reply by updating local state according to its command and result code, then
        /// forwards it with ResponseToRequestor and returns that call's result. That result
        /// replaces ret, so the default case's ERROR_PROCESS is overwritten and unknown commands
        /// are still forwarded. Several branches return without forwarding: every UNIT_STATUS
        /// update, a CREATE taken with NETWORK_FAIL, a MAC-address delete, an applied FROM_STORAGE
        /// delete, and a failed param-22 camera update, which forwards on its own.
        /// </summary>
        public RET_TYPE OnResponse(RequestObj reqObj)
        {
            RET_TYPE ret = RET_TYPE.SUCCESS;

            NVRUtil.WriteTraceToFile(string.Format("OnResponse Start Cmd[{0}:{1}] Res[{2}] Seq[{3}]", reqObj.m_nCommand, reqObj.m_nSubCommand, reqObj.m_nResCode, reqObj.m_nSeqID), m_nRegTraceLevel, 1);
            NVRUtil.OutputDebugString(string.Format("OnResponse Start Cmd[{0}:{1}] Res[{2}] Seq[{3}]", reqObj.m_nCommand, reqObj.m_nSubCommand, reqObj.m_nResCode, reqObj.m_nSeqID));

            switch (reqObj.m_nCommand)
            {
                case REQ_TYPE.CONNECT_STORAGE:
                    // After a successful connect, the connected flag follows OnConnectStorage's
                    // result. For NOT_CONNECTED on a STORAGE_CONNECT, the reply is rewritten to
                    // UPDATE before the two calls and is forwarded as UPDATE. Any other result
                    // code changes nothing here.
                    if (reqObj.m_nResCode == RES_CODE.SUCCESS)
                    {
                        if (OnConnectStorage(reqObj) == RET_TYPE.SUCCESS)
                            bIsRemoteConnected = true;
                        else
                            bIsRemoteConnected = false;
                    }
                    else if (reqObj.m_nResCode == RES_CODE.NOT_CONNECTED && reqObj.m_nSubCommand == SUB_REQ_TYPE.STORAGE_CONNECT)
                    {
                        bIsRemoteConnected = false;
                        reqObj.m_nCommand = REQ_TYPE.UPDATE;
                        OnUpdateUnitWithResponse(reqObj);
                        OnDisconnectUnit(reqObj);
                    }
                    break;

                case REQ_TYPE.CONNECT_DEVICE:
                    if (reqObj.m_nResCode == RES_CODE.SUCCESS)
                    {
                        OnConnectDevice(reqObj);
                        // The log entry uses the first data item, so a successful reply must carry
                        // at least one item.
                        InsertLog(LOG_TYPE.CONNECT_DEVICE, reqObj.m_lstData[0], 0);
                    }
                    else
                    {
                        OnDisconnectDevice(reqObj);
                    }
                    break;

                case REQ_TYPE.DISCONNECT:
                    if (reqObj.m_nResCode == RES_CODE.SUCCESS)
                    {
                        bIsRemoteConnected = false;
                        OnDisconnectUnit(reqObj);
                    }
                    break;

                case REQ_TYPE.DISCONNECT_DEVICE:
                    // When a FROM_STORAGE disconnect fails, the done event is still set, so
                    // anything waiting on it is released.
                    if (reqObj.m_nResCode == RES_CODE.SUCCESS)
                        OnDisconnectDevice(reqObj);
                    else if (reqObj.m_nSubCommand == SUB_REQ_TYPE.FROM_STORAGE)
                        m_hDeviceDisconnectDoneEvent.Set();
                    break;

                case REQ_TYPE.GET:
                    if (reqObj.m_nResCode == RES_CODE.SUCCESS)
                        OnGetUnit(reqObj);
                    else if (reqObj.m_nResCode == RES_CODE.DISK_ALLOCATION_ERROR)
                        OnGetStorageDiskAllocError(reqObj);
                    break;

                case REQ_TYPE.CREATE:
                    // These three special cases are checked before the result code. Each one skips
                    // the local create and the garbage cleanup, but still reaches the common
                    // forward at the end.
                    if (reqObj.m_nSubCommand == SUB_REQ_TYPE.DEVICE && reqObj.m_nParam == (int)SUB_COMMAND_TYPE.NEW_DEVICE_AND_REGISTER_INFO_CHANGE)
                    {
                        OnCreateNewMacDevice(reqObj);
                        break;
                    }

                    if (reqObj.m_nSubCommand == SUB_REQ_TYPE.NAS)
                    {
                        NVRUtil.OutputDebugString("NAS Response / MSTR SysMan");
                        break;
                    }

                    if (reqObj.m_nSubCommand == SUB_REQ_TYPE.CAMERA_SETTING && reqObj.m_nParam == 4096)
                        break;

                    // The create is applied when the result is SUCCESS, or when a FROM_STORAGE
                    // reply is either a device or encoder with CONNECT_FAIL or CONNECT_TIMEOUT, or
                    // a storage or NAS with any code. For example, a FROM_STORAGE reply for a
                    // camera with CONNECT_FAIL is not applied, so it falls through to the cleanup
                    // below. The (Unit) casts throw if the first item is not a Unit, but a SUCCESS
                    // short-circuits past them.
                    if (reqObj.m_nResCode == RES_CODE.SUCCESS
                        || (reqObj.m_nSubCommand == SUB_REQ_TYPE.FROM_STORAGE
                            && (((reqObj.m_nResCode == RES_CODE.CONNECT_FAIL || reqObj.m_nResCode == RES_CODE.CONNECT_TIMEOUT)
                                    && (((Unit)reqObj.m_lstData[0]).m_nType == UNIT_TYPE.DEVICE || ((Unit)reqObj.m_lstData[0]).m_nType == UNIT_TYPE.ENCODER))
                                || (((Unit)reqObj.m_lstData[0]).m_nType == UNIT_TYPE.STORAGE || ((Unit)reqObj.m_lstData[0]).m_nType == UNIT_TYPE.NAS))))
                    {
                        OnCreateUnit(reqObj);

                        if (reqObj.m_nSubCommand == SUB_REQ_TYPE.REGISTER_STORAGE)
                            bIsRemoteConnected = true;

                        // Inside this branch, NETWORK_FAIL can only come from the FROM_STORAGE
                        // storage or NAS case. Such a reply returns without being forwarded.
                        if (reqObj.m_nResCode == RES_CODE.NETWORK_FAIL)
                            return RET_TYPE.SUCCESS;

                        break;
                    }

                    // A failed create reported from storage is forwarded to the requestor as
                    // UPDATE.
                    if (reqObj.m_nSubCommand == SUB_REQ_TYPE.FROM_STORAGE)
                        reqObj.m_nCommand = REQ_TYPE.UPDATE;

                    // The local storage unit is never passed to DeleteGarbageUnit on a failed
                    // create; every other unit is.
                    if (reqObj.m_lstData.Count > 0)
                    {
                        Unit unit = reqObj.m_lstData[0] as Unit;
                        if (unit != null && unit.m_nUID == DEF_NETWORK.LOCAL_STORAGE_UID)
                            break;
                    }

                    DeleteGarbageUnit(reqObj);
                    break;

                case REQ_TYPE.UPDATE:
                    // The update is applied on SUCCESS, or for a FROM_STORAGE reply with any code
                    // except UNKNOWN_ERROR or LICENSE_OVER. UNIT_STATUS updates return here once
                    // applied and at the end of the case otherwise, so they are never forwarded.
                    if (reqObj.m_nResCode == RES_CODE.SUCCESS
                        || (reqObj.m_nSubCommand == SUB_REQ_TYPE.FROM_STORAGE && reqObj.m_nResCode != RES_CODE.UNKNOWN_ERROR && reqObj.m_nResCode != RES_CODE.LICENSE_OVER))
                    {
                        OnUpdateUnitWithResponse(reqObj);

                        if (reqObj.m_nSubCommand == SUB_REQ_TYPE.UNIT_STATUS)
                            return RET_TYPE.SUCCESS;
                    }

                    // This branch handles a failed camera-setting update with param 22. It deletes
                    // the camera's parent device through a new DELETE / DEVICE request, rewrites
                    // the reply as CREATE / DEVICE, forwards it itself and returns ERROR_PROCESS,
                    // so the requestor receives it only once. If the camera or its parent device
                    // is missing, it returns ERROR_PROCESS without forwarding anything.
                    if (reqObj.m_nResCode != RES_CODE.SUCCESS && reqObj.m_nSubCommand == SUB_REQ_TYPE.CAMERA_SETTING && reqObj.m_nParam == 22)
                    {
                        Camera camera = GetUnitFromList(UNIT_TYPE.CAMERA, reqObj.m_lstData) as Camera;
                        if (camera == null)
                        {
                            OutputDebugString(1, "", string.Format("[ERROR] OnUpdateCamera Failed. camera. SEQ[{0}]", reqObj.m_nSeqID), null);
                            return RET_TYPE.ERROR_PROCESS;
                        }

                        Device device = GetUnitFromObjlist(camera.m_nParentPID) as Device;
                        if (device == null)
                        {
                            OutputDebugString(1, "", string.Format("[ERROR] OnUpdateCamera Failed. device. SEQ[{0}]", reqObj.m_nSeqID), null);
                            return RET_TYPE.ERROR_PROCESS;
                        }

                        RequestObj delReqObj = new RequestObj();
                        delReqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                        delReqObj.m_nCommand = REQ_TYPE.DELETE;
                        delReqObj.m_nSubCommand = SUB_REQ_TYPE.DEVICE;
                        delReqObj.m_lstData.Add(device);

                        OutputDebugString(1, "", string.Format("[ERROR] OnUpdateCamera Failed. Delete Device. RES[{0}],UID[{1}]", reqObj.m_nResCode, device.m_nUID), null);
                        DeleteDevice(delReqObj);

                        reqObj.m_nCommand = REQ_TYPE.CREATE;
                        reqObj.m_nSubCommand = SUB_REQ_TYPE.DEVICE;
                        ResponseToRequestor(reqObj);
                        return RET_TYPE.ERROR_PROCESS;
                    }

                    // The storage named by m_nStorageUID, if found, gets UpdateUnitFamilyWithEvent
                    // with status NONE.
                    if (reqObj.m_nResCode == RES_CODE.STORAGE_DISCONNECTED)
                    {
                        Unit storage = GetUnitFromObjlist(reqObj.m_nStorageUID);
                        if (storage != null)
                            UpdateUnitFamilyWithEvent(ref storage, 0, false, UNIT_STATUS.NONE);
                    }

                    if (reqObj.m_nSubCommand == SUB_REQ_TYPE.UNIT_STATUS)
                        return RET_TYPE.SUCCESS;
                    break;

                case REQ_TYPE.DELETE:
                    // m_nParam is compared against a SUB_REQ_TYPE value cast to int. A match is
                    // handled as a MAC-address delete and returns without being forwarded.
                    if (reqObj.m_nParam == (int)SUB_REQ_TYPE.DELETE_DEVICE_TRUE)
                    {
                        OnDeleteDeviceMACAddress(reqObj);
                        return ret;
                    }

                    // The delete is applied on SUCCESS; for a user with NOT_CONNECTED; for a
                    // device or encoder with CONNECT_FAIL, CONNECT_TIMEOUT or NETWORK_FAIL; or for
                    // a storage or NAS with any code. The as-casts with ?. make a non-Unit item
                    // compare false, but the list must not be empty. For example, a camera with
                    // CONNECT_TIMEOUT is not applied, and if it came FROM_STORAGE it is forwarded
                    // as UPDATE.
                    if (reqObj.m_nResCode == RES_CODE.SUCCESS
                        || (reqObj.m_nResCode == RES_CODE.NOT_CONNECTED && (reqObj.m_lstData[0] as Unit)?.m_nType == UNIT_TYPE.USER)
                        || ((reqObj.m_nResCode == RES_CODE.CONNECT_FAIL || reqObj.m_nResCode == RES_CODE.CONNECT_TIMEOUT || reqObj.m_nResCode == RES_CODE.NETWORK_FAIL)
                            && ((reqObj.m_lstData[0] as Unit)?.m_nType == UNIT_TYPE.DEVICE || (reqObj.m_lstData[0] as Unit)?.m_nType == UNIT_TYPE.ENCODER))
                        || ((reqObj.m_lstData[0] as Unit)?.m_nType == UNIT_TYPE.STORAGE || (reqObj.m_lstData[0] as Unit)?.m_nType == UNIT_TYPE.NAS))
                    {
                        OnDeleteUnit(reqObj);

                        // A delete from storage that was applied locally is not forwarded.
                        if (reqObj.m_nSubCommand == SUB_REQ_TYPE.FROM_STORAGE)
                            return ret;

                        break;
                    }

                    if (reqObj.m_nSubCommand == SUB_REQ_TYPE.FROM_STORAGE)
                        reqObj.m_nCommand = REQ_TYPE.UPDATE;
                    break;

                case REQ_TYPE.IMPORT_CONFIG:
                    // Import and init replies are handled whatever their result code.
                    OnImportCfgFromStorage();
                    break;

                case REQ_TYPE.STORAGE_SERVICE_START:
                    if (reqObj.m_nResCode == RES_CODE.SUCCESS)
                        OnStorageServiceStart(reqObj);
                    break;

                case REQ_TYPE.RECONNECT_DEVICE:
                    // A reconnect reply is handled like a connect reply, except that no
                    // CONNECT_DEVICE log entry is written.
                    if (reqObj.m_nResCode == RES_CODE.SUCCESS)
                        OnConnectDevice(reqObj);
                    else
                        OnDisconnectDevice(reqObj);
                    break;

                case REQ_TYPE.INIT_CONFIG:
                    OnInitCfgFromStorage();
                    break;

                case REQ_TYPE.STORAGE_SERVICE_RESTART:
                    if (reqObj.m_nResCode == RES_CODE.STORAGE_DISCONNECTED)
                    {
                        Unit storage = GetUnitFromObjlist(reqObj.m_nStorageUID);
                        if (storage != null)
                            UpdateUnitFamilyWithEvent(ref storage, 0, false, UNIT_STATUS.NONE);
                    }
                    break;

                default:
                    ret = RET_TYPE.ERROR_PROCESS;
                    break;
            }

            NVRUtil.WriteTraceToFile(string.Format("OnResponse End Cmd[{0}:{1}] Res[{2}]", reqObj.m_nCommand, reqObj.m_nSubCommand, reqObj.m_nResCode), m_nRegTraceLevel, 1);

            // Every path that reaches this line forwards the reply, possibly with a rewritten
            // command, and this call's result becomes the return value.
            ret = ResponseToRequestor(reqObj);
            return ret;
        }
    }
}
