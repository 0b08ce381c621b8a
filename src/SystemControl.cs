/*
 * Connects storage servers to the master and reconciles each one's reported state with the
 * master's object list and DB. ConnectToStorages sends one CONNECT_STORAGE remoting request per
 * storage unit. The storage's answer is handled by OnConnectStorage (request path) or
 * OnEventConnectStorage (event path). Both first reconcile disk status from the DB. Then, under
 * lockObjList, they overwrite the storage's basic, record and system settings with the master's
 * copy, recompute the pre-record limit and write the unit back. After that they save to the DB,
 * push users, cameras, disks and SNMP settings, and connect devices. Each step returns RET_TYPE,
 * and the first FAIL stops the rest while keeping earlier steps' effects.
 */
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using MSLib.MSInfo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        /// <summary>
        /// Requests built in this code take their sequence ID from this manager's GetNextSeqID.
        /// </summary>
        private MstrSysManager m_MstrSysManager;
        private IManInput m_IDBMan;
        private IManInput m_IRemoteMan;
        private IManInput m_ILicenseMan;
        private IManInput m_IHealthChkMan;
        private SysManInputSink m_IClientMan;
        private List<BaseObj> m_aObjectlist;
        private Dictionary<uint, User> m_dicLoginlist;
        private Dictionary<uint, User> m_dicToolLoginlist;
        private AutoSearchServer m_AutoSearchServer;
        private System.Threading.Timer m_recordDeleteTimer;
        private System.Threading.Timer m_timeChangeTimer;
        private System.Threading.Timer m_heartbeatTimer;
        private System.Threading.Timer m_listenCheckTimer;
        private DateTime m_oldTime;
        private DateTime m_lastSrvStartTime;
        private bool m_bLicenseValid;
        private bool m_bCfgInit;
        private bool m_bCfgImport;
        private int m_nRegTraceLevel;
        private Thread m_RequestWaitThread;
        private bool m_bRequestWaitThread;
        private Queue<RequestObj> m_queRequestWait;
        private AutoResetEvent m_hRequestWaitEvent;
        private bool m_bStartService;
        private bool bIsRemoteConnected;
        private bool bIsDBInvalidChecking;
        private int invokeCount;
        /// <summary>
        /// Returns milliseconds since system start as a 32-bit count that wraps to zero after about
        /// 49.7 days, so unsigned subtraction of two readings stays correct across one wrap.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetTickCount();
        /// <summary>
        /// Fills the struct with the current time zone's bias and standard/daylight rules; the
        /// return value tells which rule is in effect or that the call failed.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetTimeZoneInformation(out TimeZoneInformation lpTimeZoneInformation);
        private RET_TYPE ConnectToStorages()
        {
            // Collects every STORAGE unit from the object list; each is refreshed and sent as its
            // own CONNECT_STORAGE request, in list order.
            List<Unit> list = new List<Unit>();
            GetUnitListFromObjlist(ref list, UNIT_TYPE.STORAGE);
            foreach (StorageServer unit in list)
            {
                // The int returned here is what bounds the max pre-record time set two lines
                // below; GetActivatedAlarmOutInfo is called only for its effect on the unit, and
                // its result is not kept.
                int activatedCameraInfo = GetActivatedCameraInfo(unit);
                GetActivatedAlarmOutInfo(unit);
                unit.m_RecordInfo.m_nMaxPreRec = this.GetMaxPreRecordTime(activatedCameraInfo);
                // RecFileSize is read from the INI on every pass; when it is empty the unit keeps
                // its current file size. Convert.ToInt32 throws on a non-numeric value, and that
                // exception leaves this method instead of becoming FAIL.
                string recFileSize = MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "RecFileSize");
                if (recFileSize != "")
                {
                    unit.m_RecordInfo.m_nFileSize = Convert.ToInt32(recFileSize);
                }
                RequestObj requestObj = new RequestObj();
                requestObj.m_nSeqID = this.m_MstrSysManager.GetNextSeqID();
                requestObj.m_nCommand = REQ_TYPE.CONNECT_STORAGE;
                requestObj.m_nStorageUID = unit.m_nUID;
                requestObj.m_lstData.Add(unit.Copy());
                // The first failed request returns FAIL at once, so storages later in the list are
                // not asked to connect.
                if (this.RequestToRemoting(requestObj) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
            }
            return RET_TYPE.SUCCESS;
        }
        private RET_TYPE OnConnectStorage(RequestObj reqObj)
        {
            object obj = null;
            // The payload's first item must be a StorageServer; any other type or null gives FAIL,
            // while an empty m_lstData throws on the index.
            Unit unit = reqObj.m_lstData[0] as Unit;
            StorageServer storageServer = unit as StorageServer;
            if (unit == null || storageServer == null)
            {
                return RET_TYPE.FAIL;
            }
            if (this.UpdateMasterIfChanged(storageServer, true) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            // The disk list is logged before and after the sync so the two traces can be compared.
            this.OutputDebugStringStorageDisk("OnConnectStorage sync before");
            bool bDiskDiff = false;
            // bDiskDiff becomes true when any disk status was corrected from the DB, and it decides
            // whether the disk list is resent to the storage.
            if (this.SyncStorageDiskInfoFromDB(ref storageServer, ref bDiskDiff, true) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            // lockTaken lets the finally release lockObjList only if it was acquired. The early
            // FAIL returns inside the try still pass through the finally, so no return here leaves
            // the lock held. The DB disk sync above runs before the lock is taken.
            bool lockTaken = false;
            try
            {
                Monitor.Enter(obj = this.lockObjList, ref lockTaken);
                // These three overwrite the storage's reported name, description, license key,
                // record limits and restart settings with the master's stored copy, so the
                // master's configuration wins. SyncStorageSystemCfg fails if the storage is not
                // yet in the object list.
                if (this.SyncStorageBasicInfo(storageServer) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
                if (this.SyncStorageRecordInfo(storageServer) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
                if (this.SyncStorageSystemCfg(storageServer) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
                this.OutputDebugString(2, "GetActivatedCameraInfo-OnConnectStorage", "", null);
                int activatedCameraInfo = this.GetActivatedCameraInfo(storageServer);
                this.GetActivatedAlarmOutInfo(storageServer);
                // The pre-record limit is recomputed after the sync, from the cameras now counted
                // as activated for this storage.
                storageServer.m_RecordInfo.m_nMaxPreRec = this.GetMaxPreRecordTime(activatedCameraInfo);
                unit.AddUnitStatus((int)UNIT_STATUS.CONNECTION_USED);
                string value = MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "DiskDefaultSetting");
                // The first-start default disk setup is applied only when the INI flag is Y.
                // Applying it forces a disk resend through bDiskDiff.
                if (string.Equals(value, "Y", StringComparison.OrdinalIgnoreCase))
                {
                    this.SetDefaultDiskSetting(ref storageServer);
                    bDiskDiff = true;
                }
                // The reconciled unit is written back while the lock is still held, so the sync
                // and the write-back happen within one hold of lockObjList.
                if (this.UpdateUnitToObjlist(unit) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(obj);
                }
            }
            this.OutputDebugStringStorageDisk("OnConnectStorage sync after");
            // Camera disk validity is recomputed after the lock is released and before the unit is
            // saved to the DB.
            this.UpdateCameraValidDisk();
            if (this.UpdateUnitToDB(unit) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            // The original request is answered with its own first payload item, which is the same
            // unit object modified above.
            if (this.SendEventWithResponse(reqObj, reqObj.m_lstData[0], EVENT_TYPE.CONNECT_STORAGE) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            if (this.SendUnitListInfoToStorage(unit, bDiskDiff) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            // DiskDefaultSetting is reset to N only after the disk list has reached the storage.
            // If any earlier step failed, the flag stays Y and the default is applied again on the
            // next connect. A bDiskDiff set by the DB sync alone also writes N.
            if (bDiskDiff)
            {
                MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "DiskDefaultSetting", "N");
                NVRUtil.OutputDebugString(5, this, string.Format("#### MstrSysMan: - Set Default Disk setting on service first start", new object[0]));
            }
            if (this.ConnectToDevices(unit.m_nUID) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            // The request's command is rewritten in place, so code holding reqObj after this call
            // sees UPDATE_OBJECT instead of CONNECT_STORAGE.
            if (reqObj.m_nSubCommand == SUB_REQ_TYPE.REC_CANCEL_EVENT_RECORD)
            {
                reqObj.m_nCommand = REQ_TYPE.UPDATE_OBJECT;
            }
            // The two notifications go to the local storage unit and to the default admin unit.
            // Their results are not checked, so SUCCESS is returned even if they fail.
            this.SendObjectEvent(this.GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID), EVENT_TYPE.CONNECT_STORAGE, 0, SUB_EVENT_TYPE.STOR_SERVER_START);
            this.SendObjectEvent(this.GetUnitFromObjlist(DEF_NETWORK.DEFAULT_ADMIN_UID), EVENT_TYPE.CONNECT_STORAGE, 0, SUB_EVENT_TYPE.UPDATE_CSCONNECTED);
            return RET_TYPE.SUCCESS;
        }
        private RET_TYPE SyncStorageDiskInfoFromDB(ref StorageServer storage, ref bool bDiff, bool bCheckIscsi = true)
        {
            List<BaseObj> dbData = new List<BaseObj>();
            // bDiff is reset here, so a caller's earlier true is lost; it ends true only if some
            // disk status was copied from the DB in this call.
            bDiff = false;
            if (this.GetDiskInfoFromDB(ref dbData, storage) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            using (List<BaseObj>.Enumerator enumerator = dbData.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DiskInfo dbDiskInfo = (DiskInfo)enumerator.Current;
                    // Each DB record is stamped with the storage's UID before it is matched,
                    // deleted or released.
                    dbDiskInfo.m_nStorageUID = storage.m_nUID;
                    // The drive index comes from the first character of the disk name alone; an
                    // empty name makes Substring throw.
                    DRIVE_INDEX drive_IDX = this.ConvertDiskNameToDriveIndex(dbDiskInfo.m_strName.Substring(0, 1));
                    bool bFound = false;
                    foreach (DiskInfo current in storage.m_lstDiskInfo)
                    {
                        // Matching is by exact name against storage disks not marked
                        // REMOVED_COMPLETE, and the DB status replaces the storage's. The search
                        // stops at the first match.
                        if (current.m_nDiskStatus != DISK_STATUS.REMOVED_COMPLETE && dbDiskInfo.m_strName == current.m_strName)
                        {
                            if (current.m_nDiskStatus != dbDiskInfo.m_nDiskStatus)
                            {
                                current.m_nDiskStatus = dbDiskInfo.m_nDiskStatus;
                                bDiff = true;
                            }
                            bFound = true;
                            break;
                        }
                    }
                    // A DB disk that the storage no longer reports is handled as gone, unless the
                    // DB already marks it REMOVED_COMPLETE.
                    if (!bFound && dbDiskInfo.m_nDiskStatus != DISK_STATUS.REMOVED_COMPLETE)
                    {
                        // With bCheckIscsi false, the DB row is deleted and cameras using the disk
                        // are released. The NORMAL status is set only on this in-memory record
                        // passed to the release. Both callers in this code pass true.
                        if (!bCheckIscsi)
                        {
                            if (this.DeleteDiskInfoFromDB(dbDiskInfo) != RET_TYPE.SUCCESS)
                            {
                                return RET_TYPE.FAIL;
                            }
                            dbDiskInfo.m_nDiskStatus = DISK_STATUS.NORMAL;
                            this.UpdateCameraWithReleasedDisk(dbDiskInfo);
                        }
                        else
                        {
                            // The drive's state is read from the local storage unit in the object
                            // list, but the removed-drive bits are set on the storage passed in.
                            // Only the first local disk with the same drive index is checked:
                            // ALLOCATE adds the drive to m_RemovedAllocateDisk, RESTORE_DATACOPY
                            // adds it to m_RemovedRestoreDisk, and any other status adds nothing.
                            StorageServer storageServer = this.GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                            if (storageServer != null)
                            {
                                foreach (DiskInfo current2 in storageServer.m_lstDiskInfo)
                                {
                                    DRIVE_INDEX drive_IDX2 = this.ConvertDiskNameToDriveIndex(current2.m_strName.Substring(0, 1));
                                    if (drive_IDX2 == drive_IDX)
                                    {
                                        if (current2.m_nDiskStatus == DISK_STATUS.ALLOCATE)
                                        {
                                            storage.m_RemovedAllocateDisk |= drive_IDX;
                                            NVRUtil.OutputDebugString(5, this, string.Format("#### SyncStorageDiskInfoFromDB - because of removed disk [{0}] / apply storage.m_RemovedAllocateDisk[{1}]", drive_IDX, storage.m_RemovedAllocateDisk));
                                        }
                                        if (current2.m_nDiskStatus == DISK_STATUS.RESTORE_DATACOPY)
                                        {
                                            storage.m_RemovedRestoreDisk |= drive_IDX;
                                            NVRUtil.OutputDebugString(5, this, string.Format("#### SyncStorageDiskInfoFromDB - because of removed disk [{0}] / apply storage.m_RemovedRestoreDisk[{1}]", drive_IDX, storage.m_RemovedRestoreDisk));
                                            break;
                                        }
                                        break;
                                    }
                                }
                            }
                            // Each activated camera whose m_RecDisk has every bit of drive_IDX set
                            // is moved off that drive. Example: m_RecDisk holding drives C and D,
                            // with drive_IDX = D, gets D set in m_RemovedRecDisk, its schedule UID
                            // copied to m_nRemovedScheduleUID, and m_RecDisk left as C; the
                            // schedule stays.
                            List<Camera> list = new List<Camera>();
                            this.GetActivatedCameraListFromObjlist(ref list);
                            for (int i = 0; i < list.Count; i++)
                            {
                                bool bRecordsOnDrive = (list[i].m_Record.m_RecDisk & drive_IDX) == drive_IDX;
                                if (bRecordsOnDrive)
                                {
                                    if (bRecordsOnDrive)
                                    {
                                        list[i].m_Record.m_RemovedRecDisk |= drive_IDX;
                                        list[i].m_Record.m_nRemovedScheduleUID = list[i].m_Record.m_nScheduleUID;
                                        list[i].m_Record.m_RecDisk &= ~drive_IDX;
                                    }
                                    // If no recording drive is left and a schedule is set, the
                                    // schedule UID is cleared and pushed to the storage, while
                                    // m_nRemovedScheduleUID keeps the old value. Example:
                                    // m_RecDisk = D alone becomes DRIVE_NONE, so schedule UID 7
                                    // becomes 0.
                                    if (list[i].m_Record.m_RecDisk == DRIVE_INDEX.DRIVE_NONE && list[i].m_Record.m_nScheduleUID != 0u)
                                    {
                                        list[i].m_Record.m_nScheduleUID = 0u;
                                        if (this.UpdateCameraScheduleToStorage(list[i], PARAM_ISCSI_DISK_REMOVED) != RET_TYPE.SUCCESS)
                                        {
                                            return RET_TYPE.FAIL;
                                        }
                                        this.OutputDebugString(3, "OnEventISCSIDiskRemoved", string.Format("req cmd[UPDATE_OBJECT] sub_cmd[CAMERA_SCHEDULE] camera_name[{0}] schedule[{1}]", list[i].m_strName, list[i].m_Record.m_nScheduleUID), null);
                                    }
                                    // The changed camera is saved with an event and then sent to
                                    // the local storage as a CAMERA_DISK update. A FAIL from
                                    // either step returns at once, and cameras earlier in the list
                                    // stay changed.
                                    if (this.UpdateSimpleUnitWithEvent(list[i]) != RET_TYPE.SUCCESS)
                                    {
                                        return RET_TYPE.FAIL;
                                    }
                                    this.OutputDebugString(3, "OnEventISCSIDiskRemoved", string.Format("evt cmd[{0}] camera[{1}] removed_disk[{2}] removed_schedule[{3}] rec_disk[{4}] schedule[{5}]", new object[]
					{
						"",
						list[i].m_strName,
						list[i].m_Record.m_RemovedRecDisk,
						list[i].m_Record.m_nRemovedScheduleUID,
						list[i].m_Record.m_RecDisk,
						list[i].m_Record.m_nScheduleUID
					}), null);
                                    RequestObj requestObj = new RequestObj();
                                    requestObj.m_nSeqID = this.m_MstrSysManager.GetNextSeqID();
                                    requestObj.m_nCommand = REQ_TYPE.UPDATE_OBJECT;
                                    requestObj.m_nSubCommand = SUB_REQ_TYPE.CAMERA_DISK;
                                    requestObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                                    requestObj.m_lstData.Add(list[i]);
                                    if (this.RequestToRemoting(requestObj) != RET_TYPE.SUCCESS)
                                    {
                                        return RET_TYPE.FAIL;
                                    }
                                    this.OutputDebugString(3, "OnEventISCSIDiskRemoved", string.Format("req cmd[UPDATE_OBJECT] sub_cmd[CAMERA_DISK] camera_name[{0}] rec_disk[{1}]", list[i].m_strName, list[i].m_Record.m_RecDisk), null);
                                }
                            }
                            // A bare Unit named with the drive index's enum text carries the
                            // DISKDRIVE_REMOVED notification. It is sent once per missing disk,
                            // after all cameras are handled and even if no camera used the drive.
                            Unit dbData2 = new Unit
                            {
                                m_strName = drive_IDX.ToString()
                            };
                            this.SendObjectEvent(dbData2, EVENT_TYPE.DISKDRIVE_REMOVED, 0, SUB_EVENT_TYPE.NONE);
                        }
                    }
                }
            }
            return RET_TYPE.SUCCESS;
        }
        /// <summary>
        /// Copies the master's name, description and license key onto the storage's reported unit.
        /// An unknown UID leaves the unit untouched and still returns SUCCESS.
        /// </summary>
        private RET_TYPE SyncStorageBasicInfo(StorageServer storageRes)
        {
            StorageServer storageServer = this.GetUnitFromObjlist(storageRes.m_nUID) as StorageServer;
            if (storageServer != null)
            {
                storageRes.m_strName = storageServer.m_strName;
                storageRes.m_strDescription = storageServer.m_strDescription;
                storageRes.m_strLicenseKeyInfo = storageServer.m_strLicenseKeyInfo;
                this.SyncStorageModelName(storageRes);
            }
            return RET_TYPE.SUCCESS;
        }
        /// <summary>
        /// Replaces one suffixed model string with its base model string and leaves any other model
        /// as it is; the result is always SUCCESS.
        /// </summary>
        private RET_TYPE SyncStorageModelName(StorageServer storageRes)
        {
            if (storageRes.m_strModel == "SNS-SF064_SE")
            {
                storageRes.m_strModel = "SNS-SF064";
            }
            return RET_TYPE.SUCCESS;
        }
        /// <summary>
        /// Copies only the minimum free space and the event discard duration from the master's
        /// copy; an unknown UID returns SUCCESS. The max pre-record and file size are set by the
        /// callers.
        /// </summary>
        private RET_TYPE SyncStorageRecordInfo(StorageServer storageRes)
        {
            StorageServer storageServer = this.GetUnitFromObjlist(storageRes.m_nUID) as StorageServer;
            if (storageServer != null)
            {
                storageRes.m_RecordInfo.m_nMinFreeSpace = storageServer.m_RecordInfo.m_nMinFreeSpace;
                storageRes.m_RecordInfo.m_nFSEventDiscardDuration = storageServer.m_RecordInfo.m_nFSEventDiscardDuration;
            }
            return RET_TYPE.SUCCESS;
        }
        /// <summary>
        /// Unlike the two syncs above, a storage missing from the object list is a FAIL here, which
        /// stops the whole connect.
        /// </summary>
        private RET_TYPE SyncStorageSystemCfg(StorageServer storageRes)
        {
            StorageServer storageServer = this.GetUnitFromObjlist(storageRes.m_nUID) as StorageServer;
            if (storageServer == null)
            {
                return RET_TYPE.FAIL;
            }
            storageRes.m_SystemCfg.m_bUseSysRestart = storageServer.m_SystemCfg.m_bUseSysRestart;
            storageRes.m_SystemCfg.m_nSysRestartDuration = storageServer.m_SystemCfg.m_nSysRestartDuration;
            storageRes.m_SystemCfg.m_tSysRestartTime = storageServer.m_SystemCfg.m_tSysRestartTime;
            storageRes.m_SystemCfg.m_nEventDiscardDuration = storageServer.m_SystemCfg.m_nEventDiscardDuration;
            // Runs on the already-updated storage; its result is not checked.
            this.AddAnyAddressToStorageSysNic(storageRes);
            return RET_TYPE.SUCCESS;
        }
        /// <summary>
        /// Event-path version of OnConnectStorage with the same sync steps. In addition, it starts
        /// the client manager after the master update and ends by pushing the SSL setting; it sends
        /// no response event.
        /// </summary>
        private RET_TYPE OnEventConnectStorage(EventObj eventObj)
        {
            object obj = null;
            Unit unit = eventObj.m_lstData[0] as Unit;
            StorageServer storageServer = unit as StorageServer;
            if (unit == null || storageServer == null)
            {
                return RET_TYPE.FAIL;
            }
            if (this.UpdateMasterIfChanged(storageServer, true) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            // Only this path starts the client manager, and it does so before the DB disk sync.
            this.DoStartClientMan();
            this.OutputDebugStringStorageDisk("OnEventConnectStorage sync before");
            bool bDiskDiff = false;
            if (this.SyncStorageDiskInfoFromDB(ref storageServer, ref bDiskDiff, true) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            bool lockTaken = false;
            try
            {
                Monitor.Enter(obj = this.lockObjList, ref lockTaken);
                if (this.SyncStorageBasicInfo(storageServer) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
                if (this.SyncStorageRecordInfo(storageServer) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
                if (this.SyncStorageSystemCfg(storageServer) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
                this.OutputDebugString(2, "GetActivatedCameraInfo-OnEventConnectStorage", "", null);
                int activatedCameraInfo = this.GetActivatedCameraInfo(storageServer);
                this.GetActivatedAlarmOutInfo(storageServer);
                storageServer.m_RecordInfo.m_nMaxPreRec = this.GetMaxPreRecordTime(activatedCameraInfo);
                unit.AddUnitStatus((int)UNIT_STATUS.CONNECTION_USED);
                string value = MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "DiskDefaultSetting");
                if (string.Equals(value, "Y", StringComparison.OrdinalIgnoreCase))
                {
                    this.SetDefaultDiskSetting(ref storageServer);
                    bDiskDiff = true;
                }
                if (this.UpdateUnitToObjlist(unit) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(obj);
                }
            }
            this.OutputDebugStringStorageDisk("OnEventConnectStorage sync after");
            this.UpdateCameraValidDisk();
            if (this.UpdateUnitToDB(unit) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            // The unit object itself is tagged CONNECT_STORAGE before it is sent; this path makes
            // no SendEventWithResponse call.
            unit.m_nEventType = EVENT_TYPE.CONNECT_STORAGE;
            if (this.SendUnitListInfoToStorage(unit, bDiskDiff) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            if (bDiskDiff)
            {
                MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "DiskDefaultSetting", "N");
                NVRUtil.OutputDebugString(5, this, string.Format("#### MstrSysMan: - Set Default Disk setting on service first start", new object[0]));
            }
            RequestObj requestObj = new RequestObj();
            requestObj.m_nSeqID = this.m_MstrSysManager.GetNextSeqID();
            requestObj.m_lstData.Add(unit);
            if (this.ConnectToDevices(unit.m_nUID) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            this.SendObjectEvent(this.GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID), EVENT_TYPE.CONNECT_STORAGE, 0, SUB_EVENT_TYPE.STOR_SERVER_START);
            this.SendObjectEvent(this.GetUnitFromObjlist(DEF_NETWORK.DEFAULT_ADMIN_UID), EVENT_TYPE.CONNECT_STORAGE, 0, SUB_EVENT_TYPE.UPDATE_CSCONNECTED);
            // use_ssl is 1 only when SSLEnable is exactly Y. This compare is case-sensitive,
            // unlike the DiskDefaultSetting check, so y gives 0.
            SSLConfig sSLConfig = new SSLConfig();
            if (MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "SSLEnable") == "Y")
            {
                sSLConfig.use_ssl = 1u;
            }
            else
            {
                sSLConfig.use_ssl = 0u;
            }
            // The SSL request always targets the local storage UID, whichever storage connected. A
            // failure here returns FAIL after all the connect work above is already done.
            RequestObj requestObj2 = new RequestObj();
            requestObj2.m_nCommand = REQ_TYPE.SET_SSL;
            requestObj2.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            requestObj2.m_lstData.Add(sSLConfig);
            if (this.RequestToRemoting(requestObj2) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            return RET_TYPE.SUCCESS;
        }
        /// <summary>
        /// Replays the master's object list to one storage as batch requests, in this order: user
        /// groups, users, cameras, the disk list when bDiskDiff is true, then SNMP receive and trap
        /// configs. Each non-empty category becomes one request holding all its units, and empty
        /// categories send nothing. The first failed request returns FAIL, so later categories are
        /// not sent.
        /// </summary>
        private RET_TYPE SendUnitListInfoToStorage(Unit unit, bool bDiskDiff)
        {
            List<Unit> list = new List<Unit>();
            this.GetUnitListFromObjlist(ref list, UNIT_TYPE.USER_GROUP);
            if (list.Count > 0)
            {
                RequestObj requestObj = new RequestObj();
                requestObj.m_nSeqID = this.m_MstrSysManager.GetNextSeqID();
                requestObj.m_nCommand = REQ_TYPE.CREATE_OBJECT;
                requestObj.m_nSubCommand = SUB_REQ_TYPE.USER_GROUP;
                requestObj.m_nStorageUID = unit.m_nUID;
                foreach (Unit current in list)
                {
                    requestObj.m_lstData.Add(current);
                }
                if (this.RequestToRemoting(requestObj) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
            }
            List<Unit> list2 = new List<Unit>();
            this.GetUnitListFromObjlist(ref list2, UNIT_TYPE.USER);
            if (list2.Count > 0)
            {
                RequestObj requestObj2 = new RequestObj();
                requestObj2.m_nSeqID = this.m_MstrSysManager.GetNextSeqID();
                requestObj2.m_nCommand = REQ_TYPE.CREATE_OBJECT;
                requestObj2.m_nSubCommand = SUB_REQ_TYPE.USER;
                requestObj2.m_nStorageUID = unit.m_nUID;
                foreach (Unit current2 in list2)
                {
                    requestObj2.m_lstData.Add(current2);
                }
                if (this.RequestToRemoting(requestObj2) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
            }
            List<Unit> list3 = new List<Unit>();
            this.GetUnitListFromObjlist(ref list3, UNIT_TYPE.CAMERA);
            if (list3.Count > 0)
            {
                RequestObj requestObj3 = new RequestObj();
                requestObj3.m_nSeqID = this.m_MstrSysManager.GetNextSeqID();
                requestObj3.m_nCommand = REQ_TYPE.CREATE_OBJECT;
                requestObj3.m_nSubCommand = SUB_REQ_TYPE.CAMERA;
                requestObj3.m_nStorageUID = unit.m_nUID;
                foreach (Unit current3 in list3)
                {
                    // A copy goes to the storage: the listed camera keeps its device as parent.
                    Camera camera3 = ((Camera)current3).Copy();
                    // On the storage side, the camera's parent is the storage unit itself.
                    camera3.m_nParentPID = unit.m_nUID;
                    requestObj3.m_lstData.Add(camera3);
                }
                if (this.RequestToRemoting(requestObj3) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
            }
            if (bDiskDiff)
            {
                RequestObj requestObj4 = new RequestObj();
                requestObj4.m_nSeqID = this.m_MstrSysManager.GetNextSeqID();
                requestObj4.m_nCommand = REQ_TYPE.UPDATE_OBJECT;
                requestObj4.m_nSubCommand = SUB_REQ_TYPE.STOR_DISK;
                requestObj4.m_nStorageUID = unit.m_nUID;
                // The disk list is read from the unit itself. A unit that is not a StorageServer
                // fails here, after groups, users and cameras were already sent.
                StorageServer storageServer = unit as StorageServer;
                if (storageServer == null)
                {
                    return RET_TYPE.FAIL;
                }
                foreach (DiskInfo current4 in storageServer.m_lstDiskInfo)
                {
                    requestObj4.m_lstData.Add(current4);
                }
                if (this.RequestToRemoting(requestObj4) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
            }
            List<Unit> list4 = new List<Unit>();
            this.GetUnitListFromObjlist(ref list4, UNIT_TYPE.SNMP_RCV_CONFIG);
            if (list4.Count > 0)
            {
                RequestObj requestObj5 = new RequestObj();
                requestObj5.m_nSeqID = this.m_MstrSysManager.GetNextSeqID();
                requestObj5.m_nCommand = REQ_TYPE.CREATE_OBJECT;
                requestObj5.m_nSubCommand = SUB_REQ_TYPE.SNMP_RECV;
                requestObj5.m_nStorageUID = unit.m_nUID;
                foreach (Unit current5 in list4)
                {
                    requestObj5.m_lstData.Add(current5);
                }
                if (this.RequestToRemoting(requestObj5) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
            }
            List<Unit> list5 = new List<Unit>();
            this.GetUnitListFromObjlist(ref list5, UNIT_TYPE.SNMP_TRAP_CONFIG);
            if (list5.Count > 0)
            {
                RequestObj requestObj6 = new RequestObj();
                requestObj6.m_nSeqID = this.m_MstrSysManager.GetNextSeqID();
                requestObj6.m_nCommand = REQ_TYPE.CREATE_OBJECT;
                requestObj6.m_nSubCommand = SUB_REQ_TYPE.SNMP_RECV;
                requestObj6.m_nStorageUID = unit.m_nUID;
                foreach (Unit current6 in list5)
                {
                    requestObj6.m_lstData.Add(current6);
                }
                if (this.RequestToRemoting(requestObj6) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
            }
            return RET_TYPE.SUCCESS;
        }
    }
}
