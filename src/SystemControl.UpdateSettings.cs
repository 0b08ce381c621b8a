/*
 * Applies setting changes for users, NTP, language, client info, video-analysis flags and generic
 * units. Targets are the shared unit list, the database through UpdateUnitToDB, listeners through
 * events, and storage servers through remoting requests. Most request handlers follow one path:
 * validate the first data item, change the in-memory copy under lockObjList, persist it, report it
 * with SendEventWithResponse, then forward a new or reused RequestObj to one or all storage
 * servers. Tree helpers walk m_aObjectlist recursively to shift depth and status across a unit and
 * all its descendants. The dispatchers at the end route responses and events to per-type handlers
 * by sub-command or unit type, and the disk helpers list local, configured network and USB drive
 * letters.
 */
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;
using System.IO;

namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        #region Server 설정에 대해 처리하는 Method 모음
        // Server 설정 정보중 SetMode, LogDay 수정시
        private RET_TYPE UpdateUser(RequestObj reqObj)
        {
            // Only the first data item is read; a non-User item returns failure without setting
            // m_nResCode, unlike the lookup failures below.
            User user = reqObj.m_lstData[0] as User;
            User pUser_old = null;
            User pUser = null;
            if (user == null)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            // The stored user and its parent are looked up and changed while holding lockObjList;
            // the DB write, the event and the forwarding all run after the lock is released.
            lock (lockObjList)
            {
                pUser_old = GetUnitFromObjlist(user.m_nUID) as User;
                if (pUser_old == null)
                {
                    reqObj.m_nResCode = RES_CODE.SET_SIMPLE_UNIT_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }
                // m_nParentLID of the incoming user must name an existing User in the object list,
                // otherwise the change is refused before anything is modified.
                pUser = GetUnitFromObjlist(user.m_nParentLID) as User;
                if (pUser == null)
                {
                    reqObj.m_nResCode = RES_CODE.SET_SIMPLE_UNIT_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }
                // Only depth, logical parent and password are copied onto the stored object; all
                // its other fields keep their stored values.
                pUser_old.m_nDepthL = user.m_nDepthL;
                pUser_old.m_nParentLID = user.m_nParentLID;
                pUser_old.m_strPassword = user.m_strPassword;

                if (UpdateUnitToObjlist(pUser_old) != RET_TYPE.RESULT_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.SET_SIMPLE_UNIT_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }
            }

            // If this write fails, the object list already holds the new values; nothing here
            // undoes them.
            if (UpdateUnitToDB(pUser_old) != RET_TYPE.RESULT_SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.UPDATE_STORAGE_DB_FAIL;
                return RET_TYPE.RESULT_FAIL;
            }

            // A failed event send returns without a result code and without forwarding to any
            // storage server, while the object list and DB already hold the change.
            if (SendEventWithResponse(reqObj, pUser_old, EVENT_TYPE.RESPONSE_UPDATE_SETTING) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            // The request's data is replaced by the stored user, so the caller gets the full
            // updated object rather than the partial one it sent.
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(pUser_old);

            // Each storage server gets its own SET_USER request with a fresh sequence ID; the loop
            // returns at the first failed send, so servers earlier in the list keep the update.
            List<Unit> lstStorage = new List<Unit>();
            GetUnitListFromObjlist(ref lstStorage, UNIT_TYPE.STORE);
            foreach (Unit storage in lstStorage)
            {
                RequestObj reqSender = new RequestObj();
                reqSender.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                reqSender.m_nCommand = REQ_TYPE.REQUEST_SET;
                reqSender.m_nSubCommand = SUB_REQ_TYPE.SET_USER;
                reqSender.m_nStorageUID = storage.m_nUID;
                // m_nParentPID is set to the target storage's UID just before the user is added;
                // the same pUser_old object goes into every request.
                pUser_old.m_nParentPID = storage.m_nUID;
                reqSender.m_lstData.Add(pUser_old);
                if (RequestToRemoting(reqSender) != RET_TYPE.RESULT_SUCCESS)
                {
                    return RET_TYPE.RESULT_FAIL;
                }
            }

            return RET_TYPE.RESULT_SUCCESS;
        }
        // Server 설정 정보중 NTP sync 수정시
        private RET_TYPE UpdateNTPClientInfo(RequestObj reqObj)
        {
            // As in UpdateUser, only the first data item matters, and a wrong type fails without a
            // result code.
            StorageServer stor = reqObj.m_lstData[0] as StorageServer;
            StorageServer objStor = null;
            if (stor == null)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            lock (lockObjList)
            {
                objStor = GetUnitFromObjlist(stor.m_nUID) as StorageServer;
                if (objStor == null)
                {
                    reqObj.m_nResCode = RES_CODE.SET_SIMPLE_UNIT_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }

                // Mode, address, the date and time fields, the schedule flag and the cycle are
                // copied from the request onto the stored server.
                objStor.m_NTPInfo.m_nSetMode = stor.m_NTPInfo.m_nSetMode;
                objStor.m_NTPInfo.m_strAddress = stor.m_NTPInfo.m_strAddress;

                objStor.m_NTPInfo.m_nYear = stor.m_NTPInfo.m_nYear;
                objStor.m_NTPInfo.m_nMonth = stor.m_NTPInfo.m_nMonth;
                objStor.m_NTPInfo.m_nDay = stor.m_NTPInfo.m_nDay;
                objStor.m_NTPInfo.m_nHour = stor.m_NTPInfo.m_nHour;
                objStor.m_NTPInfo.m_nMinute = stor.m_NTPInfo.m_nMinute;
                objStor.m_NTPInfo.m_nSecond = stor.m_NTPInfo.m_nSecond;
                objStor.m_NTPInfo.m_nUseSchedule = stor.m_NTPInfo.m_nUseSchedule;
                objStor.m_NTPInfo.m_nCycle = stor.m_NTPInfo.m_nCycle;

                // Server status flows the other way: the request's object takes the stored value,
                // so the status already held here is kept and the client's value is discarded.
                stor.m_NTPInfo.m_nServerStatus = objStor.m_NTPInfo.m_nServerStatus;

                if (UpdateUnitToObjlist(objStor) != RET_TYPE.RESULT_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.SET_SIMPLE_UNIT_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }
            }

            if (UpdateUnitToDB(objStor) != RET_TYPE.RESULT_SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.UPDATE_STORAGE_DB_FAIL;
                return RET_TYPE.RESULT_FAIL;
            }

            if (SendEventWithResponse(reqObj, objStor, EVENT_TYPE.RESPONSE_UPDATE_SETTING) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            // The incoming request itself is reused and forwarded to the local storage. Its target
            // UID is replaced and its data becomes the stored server object, while its sequence ID
            // and commands stay as received.
            reqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(objStor);
            if (RequestToRemoting(reqObj) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            return RET_TYPE.RESULT_SUCCESS;
        }
        // Language 설정 정보중 mode 수정시
        private RET_TYPE UpdateLanguage(RequestObj reqObj)
        {
            // Same lookup as UpdateNTPClientInfo, but no field of the request's StorageServer is
            // copied, so the stored object is saved, reported and forwarded with its current
            // values.
            StorageServer stor = reqObj.m_lstData[0] as StorageServer;
            StorageServer objStor = null;
            if (stor == null)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            lock (lockObjList)
            {
                objStor = GetUnitFromObjlist(stor.m_nUID) as StorageServer;
                if (objStor == null)
                {
                    reqObj.m_nResCode = RES_CODE.SET_SIMPLE_UNIT_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }

                //язык в настройтах бека не должен меняться
                objStor.m_SystemCfg.m_nLanguage = objStor.m_SystemCfg.m_nLanguage;

                if (UpdateUnitToObjlist(objStor) != RET_TYPE.RESULT_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.SET_SIMPLE_UNIT_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }
            }

            if (UpdateUnitToDB(objStor) != RET_TYPE.RESULT_SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.UPDATE_STORAGE_DB_FAIL;
                return RET_TYPE.RESULT_FAIL;
            }

            if (SendEventWithResponse(reqObj, objStor, EVENT_TYPE.RESPONSE_UPDATE_SETTING) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            // Forwarding reuses reqObj the same way as UpdateNTPClientInfo, targeting the local
            // storage with the stored server as its only data.
            reqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(objStor);
            if (RequestToRemoting(reqObj) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            return RET_TYPE.RESULT_SUCCESS;
        }
        // ClientInfo 정보 갱신
        private RET_TYPE UpdateClientInfo(RequestObj reqObj)
        {
            // Always reports success; a first item that is not a MasterServer is ignored. The OID
            // is updated with isLogin false, so the connect flag is not touched.
            MasterServer masterReq = reqObj.m_lstData[0] as MasterServer;
            if (masterReq != null)
            {
                UpdateClientInfo(masterReq.m_strClientOID, false);
            }
            return RET_TYPE.RESULT_SUCCESS;
        }
        /// <summary>
        /// The request's data lists the cameras that should have video analysis on; every camera
        /// not listed should have it off.
        /// </summary>
        private RET_TYPE UpdateVACameraList(RequestObj reqObj)
        {
            List<BaseObj> lstCamera = new List<BaseObj>();
            List<Unit> lstAllCamera = new List<Unit>();
            // A failed camera list lookup fails the whole call before any camera changes.
            if (GetUnitListFromObjlist(ref lstAllCamera, UNIT_TYPE.CAMERA) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            // Each unit in the list is cast to Camera and copied, so the stored instance is
            // replaced only through UpdateUnitToObjlist after the DB write succeeds.
            foreach (Camera camera in lstAllCamera)
            {
                Camera pCamera = camera.Copy();
                // Membership in the request is tested by UID against reqObj.m_lstData.
                Unit unitInReq = this.GetUnitFromList(pCamera.m_nUID, reqObj.m_lstData);
                // Example: a listed camera with m_bUseVA 0 becomes 1, an unlisted camera with 1
                // becomes 0, and a camera already matching its listing is skipped and not sent.
                if (unitInReq != null && pCamera.m_bUseVA == 0)
                {
                    pCamera.m_bUseVA = 1;
                }
                else if (unitInReq == null && pCamera.m_bUseVA == 1)
                {
                    pCamera.m_bUseVA = 0;
                }
                else
                {
                    continue;
                }

                // Here the DB is written before the object list, the reverse of the settings
                // handlers above; a failure part way leaves earlier cameras already changed in
                // both.
                if (UpdateUnitToDB(pCamera) != RET_TYPE.RESULT_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.UPDATE_STORAGE_DB_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }

                if (UpdateUnitToObjlist(pCamera) != RET_TYPE.RESULT_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.SET_SIMPLE_UNIT_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }
                lstCamera.Add(pCamera);
            }

            // Only changed cameras are forwarded, in one request to the local storage that copies
            // the incoming command and sub-command; when nothing changed, no request is sent and
            // the method still succeeds.
            if (lstCamera.Count > 0)
            {
                RequestObj reqSender = new RequestObj();
                reqSender.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                reqSender.m_nCommand = reqObj.m_nCommand;
                reqSender.m_nSubCommand = reqObj.m_nSubCommand;
                reqSender.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                reqSender.m_lstData = lstCamera;
                if (RequestToRemoting(reqSender) != RET_TYPE.RESULT_SUCCESS)
                {
                    return RET_TYPE.RESULT_FAIL;
                }
            }

            return RET_TYPE.RESULT_SUCCESS;
        }
        /// <summary>
        /// isLogin false leaves m_bClientConnect unchanged; this method never sets it to false.
        /// </summary>
        private RET_TYPE UpdateClientInfo(String clientOID, bool isLogin)
        {
            MasterServer masterserver = GetMasterServerFromObjlist();
            masterserver.m_strClientOID = clientOID;
            if (isLogin)
            {
                masterserver.m_bClientConnect = true;
            }

            if (UpdateUnitToObjlist(masterserver) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            // An empty OID triggers Evt_DisableSSL, yet the OID, empty or not, is still written to
            // the ini and reported below.
            if (clientOID == "")
            {
                Evt_DisableSSL();
            }

            NVRUtil.OutputDebugString(COMMON_DEFINE.DEBUG_MEDIA, this, String.Format("## [Client Info] Create! "));
            // The OID is written under the MediaGatewaySession section with key OID, then the
            // master server is sent as a LOCALDB_SYSTEM_CLIENTINFO event.
            MSLib.MSInfo.ClientInfoManager.IniWriteValue(MSLib.MSInfo.ClientInfoManager.MediaGatewaySession, "OID", clientOID);
            SendObjectEvent(masterserver, EVENT_TYPE.RESPONSE_UPDATE_SETTING, 0, SUB_EVENT_TYPE.LOCALDB_SYSTEM_CLIENTINFO);

            return RET_TYPE.RESULT_SUCCESS;
        }
        #endregion

        #region Unit 관련 처리 Method 모음 (Remoting수신/Event발생)
        // Simple Unit 에 대한 Event 후처리
        private RET_TYPE UpdateSimpleUnitWithEvent(Unit unit)
        {
            // The order is DB, then object list, then event. No lock is taken here, and a failure
            // at any step returns without undoing earlier steps.
            if (UpdateUnitToDB(unit) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            if (UpdateUnitToObjlist(unit) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            // The event type is stamped on the unit itself as well as passed to SendObjectEvent.
            unit.m_nEventType = EVENT_TYPE.RESPONSE_UPDATE_SETTING;
            if (SendObjectEvent(unit, EVENT_TYPE.RESPONSE_UPDATE_SETTING, 0, SUB_EVENT_TYPE.UNKNOWN) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }
            return RET_TYPE.RESULT_SUCCESS;
        }
        //Simple Unit Request
        private RET_TYPE UpdateSimpleUnitWithStorage(RequestObj reqObj)
        {
            // The name check runs on the first item only, and a clash is reported with the
            // disk-name duplicate code.
            Unit unit = reqObj.m_lstData[0] as Unit;
            if (unit == null)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            if (CheckDuplicateName(unit) == RET_TYPE.RESULT_FAIL)
            {
                reqObj.m_nResCode = RES_CODE.STORAGE_DISK_NAME_DUPLICATE;
                return RET_TYPE.RESULT_FAIL;
            }

            // OnUpdateSimpleUnit saves, stores and reports every item in m_lstData, but only the
            // first item is forwarded to the storage servers below.
            if (OnUpdateSimpleUnit(reqObj) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            List<Unit> lstStor = new List<Unit>();
            GetUnitListFromObjlist(ref lstStor, UNIT_TYPE.STORE);
            // One request per storage server, each with a new sequence ID and the incoming command
            // pair; the first failed send ends the loop with failure.
            foreach (Unit stor in lstStor)
            {
                RequestObj reqSender = new RequestObj();
                reqSender.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                reqSender.m_nCommand = reqObj.m_nCommand;
                reqSender.m_nSubCommand = reqObj.m_nSubCommand;
                reqSender.m_nStorageUID = stor.m_nUID;
                reqSender.m_lstData.Add(reqObj.m_lstData[0]);

                if (RequestToRemoting(reqSender) != RET_TYPE.RESULT_SUCCESS)
                {
                    return RET_TYPE.RESULT_FAIL;
                }
            }
            return RET_TYPE.RESULT_SUCCESS;
        }
        #endregion

        #region Event 처리 Method 모음
        #region 네트워크 드라이브 처리
        /// <summary>
        /// Lists local drives first, skipping those the OS reports as network drives, then appends
        /// the network drives named in the ini instead.
        /// </summary>
        private List<DiskInfo> GetAllDiskInfo()
        {
            List<DiskInfo> lstDisk = new List<DiskInfo>();
            var drives = DriveInfo.GetDrives();
            foreach (var drive in drives)
            {
                if (drive.DriveType != DriveType.Network)
                {
                    DiskInfo diskInfo = new DiskInfo();
                    diskInfo.m_strName = drive.Name;
                    // Maps the .NET DriveType to DRIVE_TYPE; NoRootDirectory is recorded as
                    // PORTABLE and Removable as RDISK.
                    switch (drive.DriveType)
                    {
                        case DriveType.CDRom:
                            diskInfo.m_nDriveType = DRIVE_TYPE.CDROM;
                            break;
                        case DriveType.Fixed:
                            diskInfo.m_nDriveType = DRIVE_TYPE.FIXED;
                            break;
                        case DriveType.Network:
                            diskInfo.m_nDriveType = DRIVE_TYPE.NETWORK;
                            break;
                        case DriveType.NoRootDirectory:
                            diskInfo.m_nDriveType = DRIVE_TYPE.PORTABLE;
                            break;
                        case DriveType.Ram:
                            diskInfo.m_nDriveType = DRIVE_TYPE.RAM;
                            break;
                        case DriveType.Removable:
                            diskInfo.m_nDriveType = DRIVE_TYPE.RDISK;
                            break;
                        case DriveType.Unknown:
                            diskInfo.m_nDriveType = DRIVE_TYPE.UNKNOWN;
                            break;
                    }
                    lstDisk.Add(diskInfo);
                }
            }
            // Each character of the NetworkDrive value becomes one drive name, e.g. "XY" adds X
            // and Y as NETWORK entries; an empty value adds none.
            string driveList = MSLib.MSInfo.MSInfoManager.IniReadValue(MSLib.MSInfo.MSInfoManager.CommonSession, "NetworkDrive");
            if (driveList != "")
            {
                for (int i = 0; i < driveList.Length; i++)
                {
                    DiskInfo diskInfo = new DiskInfo();
                    diskInfo.m_strName = driveList[i].ToString();
                    diskInfo.m_nDriveType = DRIVE_TYPE.NETWORK;
                    lstDisk.Add(diskInfo);
                }
            }
            return lstDisk;
        }
        private IEnumerable<string> GetUsbDiskList()
        {
            // This is an iterator, so the WMI queries run only when the caller enumerates the
            // result, and again on each enumeration.
            // Each searcher and its result collection is disposed once its loop ends.
            using (ManagementObjectSearcher mosDisks = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
            using (ManagementObjectCollection mocDisks = mosDisks.Get())
            foreach (ManagementObject moDisk in mocDisks)
            {
                // Follows WMI associations from each USB disk drive to its partitions, and from
                // each partition to its logical disks.
                using (ManagementObjectSearcher mosPartitions = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + moDisk["DeviceID"]
+ "'} WHERE AssocClass =  Win32_DiskDriveToDiskPartition"))
                using (ManagementObjectCollection mocPartitions = mosPartitions.Get())
                foreach (ManagementObject partition in mocPartitions)
                {
                    using (ManagementObjectSearcher mosLogicalDisks = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='"
+ partition["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition"))
                    using (ManagementObjectCollection mocLogicalDisks = mosLogicalDisks.Get())
                    foreach (ManagementObject disk in mocLogicalDisks)
                    {
                        if (disk["Name"] != null)
                        {
                            // Yields only the first character of the logical disk name, e.g. "E:"
                            // gives "E".
                            yield return (disk["Name"] as string).Substring(0, 1);
                        }
                    }
                }
            }
        }
        #endregion
        #region Unit 관리 처리 Event
        //Tree 연동 처리(Event)
        private RET_TYPE UpdateUnitFamilyWithResponse(RequestObj reqObj, ref Unit unit, int iDepth, bool bDepthP, UNIT_STATUS status)
        {
            // Depth and status change under lockObjList, but the DB write, the event and the child
            // walk below run after the lock is released.
            lock (lockObjList)
            {
                // bDepthP picks which depth moves: true shifts m_nDepthP, false shifts m_nDepthL.
                // For example, iDepth -1 on a unit at depth 2 with a child at 3 leaves them at 1
                // and 2.
                if (bDepthP)
                {
                    unit.m_nDepthP += iDepth;
                }
                else
                {
                    unit.m_nDepthL += iDepth;
                }

                // A real status is added to the existing flags; STATUS_NONE instead replaces them,
                // clearing the unit's status.
                if (status != UNIT_STATUS.STATUS_NONE)
                {
                    unit.AddUnitStatus((int)status);
                }
                else
                {
                    unit.SetUnitStatus((int)status);
                }
                // Cameras also get their record-fail status set to UNKNOWN_FAIL on every pass.
                if (unit.m_nType == UNIT_TYPE.CAMERA)
                {
                    ((Camera)unit).SetRecordFailStatus(RECORD_SUB_FAIL.UNKNOWN_FAIL);
                }
                if (UpdateUnitToObjlist(unit) != RET_TYPE.RESULT_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.SET_SIMPLE_UNIT_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }
            }
            // REQUEST_SET_USE commands change only the object list and send events; every other
            // command also persists the unit.
            if (reqObj.m_nCommand != REQ_TYPE.REQUEST_SET_USE)
            {
                if (UpdateUnitToDB(unit) != RET_TYPE.RESULT_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.UPDATE_STORAGE_DB_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }
            }
            if (SendEventWithResponse(reqObj, unit, EVENT_TYPE.RESPONSE_UPDATE_SETTING) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            // Children are units whose physical or logical parent is this unit. Each is appended
            // to reqObj.m_lstData before recursing, so the request ends up listing the whole
            // subtree, and the first failing branch stops the walk.
            for (int i = 0; i < m_aObjectlist.Count; i++)
            {
                Unit childUnit = m_aObjectlist[i] as Unit;
                if (childUnit != null)
                {
                    if (childUnit.m_nParentPID == unit.m_nUID || childUnit.m_nParentLID == unit.m_nUID)
                    {
                        reqObj.m_lstData.Add(childUnit);
                        if (UpdateUnitFamilyWithResponse(reqObj, ref childUnit, iDepth, bDepthP, status) == RET_TYPE.RESULT_FAIL)
                        {
                            return RET_TYPE.RESULT_FAIL;
                        }
                    }
                }
            }
            return RET_TYPE.RESULT_SUCCESS;
        }
        private RET_TYPE UpdateUnitFamilyWithEvent(ref Unit unit, int iDepth, bool bDepthP, UNIT_STATUS status)
        {
            // ALARM units are left unchanged and their children are not visited.
            if (unit.m_nType == UNIT_TYPE.ALARM)
            {
                return RET_TYPE.RESULT_SUCCESS;
            }

            if (bDepthP)
            {
                unit.m_nDepthP += iDepth;
            }
            else
            {
                unit.m_nDepthL += iDepth;
            }

            // Unlike the response version, the status is always replaced, but an activation flag
            // already set on the unit is kept by OR-ing it into the new value.
            if ((unit.m_nStatus & (int)UNIT_STATUS.USE_STATUS_ACTIVATION) != (int)UNIT_STATUS.USE_STATUS_ACTIVATION)
            {
                NVRUtil.OutputDebugString(COMMON_DEFINE.DEBUG_MEDIA, null, string.Format("$$$$$ UpdateUnitFamilyWithEvent::SetUnitStatus {0} [{1}->{2}] $$$$$", unit.m_strName, unit.m_nStatus, status));
                unit.SetUnitStatus((int)status);
            }
            else
            {
                NVRUtil.OutputDebugString(COMMON_DEFINE.DEBUG_MEDIA, null, string.Format("$$$$$ UpdateUnitFamilyWithEvent::SetUnitStatus {0} [{1}->{2}] $$$$$", unit.m_strName, unit.m_nStatus, status | UNIT_STATUS.USE_STATUS_ACTIVATION));
                unit.SetUnitStatus((int)status | (int)UNIT_STATUS.USE_STATUS_ACTIVATION);
            }

            if (unit.m_nType == UNIT_TYPE.CAMERA)
            {
                ((Camera)unit).SetRecordFailStatus(RECORD_SUB_FAIL.UNKNOWN_FAIL);
            }

            // This event path changes only the object list; nothing is written to the DB.
            if (UpdateUnitToObjlist(unit) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            unit.m_nEventType = EVENT_TYPE.RESPONSE_UPDATE_SETTING;
            if (SendObjectEvent(unit, EVENT_TYPE.RESPONSE_UPDATE_SETTING, 0, SUB_EVENT_TYPE.UNKNOWN) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAIL;
            }

            // The same child walk as UpdateUnitFamilyWithResponse, without collecting children
            // into a request.
            for (int i = 0; i < m_aObjectlist.Count; i++)
            {
                Unit childUnit = m_aObjectlist[i] as Unit;
                if (childUnit != null)
                {
                    if (childUnit.m_nParentPID == unit.m_nUID || childUnit.m_nParentLID == unit.m_nUID)
                    {
                        if (UpdateUnitFamilyWithEvent(ref childUnit, iDepth, bDepthP, status) == RET_TYPE.RESULT_FAIL)
                        {
                            return RET_TYPE.RESULT_FAIL;
                        }
                    }
                }
            }
            return RET_TYPE.RESULT_SUCCESS;
        }
        #endregion

        // Unit Update Event
        private RET_TYPE OnUpdateUnitWithResponse(RequestObj resObj)
        {
            // Sub-commands without a case leave the result at RESULT_FAIL.
            RET_TYPE result = RET_TYPE.RESULT_FAIL;
            switch (resObj.m_nSubCommand)
            {
                case SUB_REQ_TYPE.SET_SERVER_MODE:
                    result = OnUpdateServerMode(resObj);
                    break;
                case SUB_REQ_TYPE.SET_STORAGE_SERVER:
                    result = OnUpdateStorageServer(resObj);
                    break;
                case SUB_REQ_TYPE.SET_STORAGE_DISK:
                    result = OnUpdateStorageDisk(resObj);
                    break;
                case SUB_REQ_TYPE.SET_STORAGE_RECORD:
                    result = OnUpdateStorageRecord(resObj);
                    break;
                case SUB_REQ_TYPE.SET_SYSTEM_SET:
                    result = OnUpdateSystemSetting(resObj);
                    break;
                case SUB_REQ_TYPE.SET_STORAGE_DTPR_STATUS:
                    result = OnUpdateStorageDiskRecord(resObj);
                    break;
                // unit
                case SUB_REQ_TYPE.SET_DEVICE:
                    result = OnUpdateDevice(resObj);
                    break;
                case SUB_REQ_TYPE.SET_DEVICE_MAC:
                    result = OnUpdateDeviceMACAddress(resObj);
                    break;
                case SUB_REQ_TYPE.SET_CAMERA_ACTIVATION:
                    result = OnUpdateCameraActivate(resObj);
                    break;
                case SUB_REQ_TYPE.SET_CAMERA:
                    result = OnUpdateCamera(resObj);
                    break;
                case SUB_REQ_TYPE.SET_CAMERA_AV:
                    result = OnUpdateCameraAV(resObj);
                    break;
                case SUB_REQ_TYPE.SET_VIDEO_INFO:
                    result = OnUpdateVideoInfo(resObj);
                    break;
            }
            return result;
        }
        /// <summary>
        /// Each unit in m_lstData is saved to the DB, stored in the object list and reported in
        /// turn; the first failure stops the loop, and earlier units stay updated.
        /// </summary>
        private RET_TYPE OnUpdateSimpleUnit(RequestObj resObj)
        {
            foreach (Unit unit in resObj.m_lstData)
            {
                if (UpdateUnitToDB(unit) != RET_TYPE.RESULT_SUCCESS)
                {
                    resObj.m_nResCode = RES_CODE.UPDATE_STORAGE_DB_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }

                if (UpdateUnitToObjlist(unit) != RET_TYPE.RESULT_SUCCESS)
                {
                    resObj.m_nResCode = RES_CODE.SET_SIMPLE_UNIT_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }
                if (SendEventWithResponse(resObj, unit, EVENT_TYPE.RESPONSE_UPDATE_SETTING) != RET_TYPE.RESULT_SUCCESS)
                {
                    return RET_TYPE.RESULT_FAIL;
                }
            }
            return RET_TYPE.RESULT_SUCCESS;
        }
        /// <summary>
        /// Same order and failure codes as OnUpdateSimpleUnit, minus the per-unit event.
        /// </summary>
        private RET_TYPE OnUpdateSimpleUnitWithoutEvent(RequestObj resObj)
        {
            foreach (Unit unit in resObj.m_lstData)
            {
                if (UpdateUnitToDB(unit) != RET_TYPE.RESULT_SUCCESS)
                {
                    resObj.m_nResCode = RES_CODE.UPDATE_STORAGE_DB_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }

                if (UpdateUnitToObjlist(unit) != RET_TYPE.RESULT_SUCCESS)
                {
                    resObj.m_nResCode = RES_CODE.SET_SIMPLE_UNIT_FAIL;
                    return RET_TYPE.RESULT_FAIL;
                }
            }
            return RET_TYPE.RESULT_SUCCESS;
        }

        /// <summary>
        /// The sub-command is checked first, so STAT_STORAGE and VIDEO_INFO_UPDATE are handled
        /// whatever the data holds; otherwise the first item's unit type picks the handler.
        /// </summary>
        private RET_TYPE OnUpdateUnitWithEvent(EventObj evtObj)
        {
            RET_TYPE result = RET_TYPE.RESULT_FAIL;
            if (evtObj.m_nSubCommand == SUB_EVENT_TYPE.STAT_STORAGE)
            {
                result = OnUpdateStorageServerWithEvent(evtObj);
            }
            else if (evtObj.m_nSubCommand == SUB_EVENT_TYPE.VIDEO_INFO_UPDATE)
            {
                result = OnUpdateVideoInfoWithEvent(evtObj);
            }
            else if (evtObj.m_lstData.Count > 0 && evtObj.m_lstData[0] != null)
            {
                Unit unit = evtObj.m_lstData[0] as Unit;
                if (unit != null)
                {
                    // STORE reaches the same storage handler as STAT_STORAGE, and DEVICE, AUDIO,
                    // SENSOR and GROUP share the device handler. Any other type, empty data or a
                    // non-Unit first item returns RESULT_FAIL.
                    if (unit.m_nType == UNIT_TYPE.STORE)
                    {
                        result = OnUpdateStorageServerWithEvent(evtObj);
                    }
                    else if (unit.m_nType == UNIT_TYPE.DEVICE
                        || unit.m_nType == UNIT_TYPE.AUDIO
                        || unit.m_nType == UNIT_TYPE.SENSOR
                        || unit.m_nType == UNIT_TYPE.GROUP)
                    {
                        result = OnUpdateDeviceWithEvent(evtObj);
                    }
                    else if (unit.m_nType == UNIT_TYPE.CAMERA)
                    {
                        result = OnUpdateCameraWithEvent(evtObj);
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
