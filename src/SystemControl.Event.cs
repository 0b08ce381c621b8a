/*
 * Routes incoming device, storage, recording, license and iSCSI events to handlers, then logs each
 * event and forwards it to clients when its handler succeeds. OnEvent is the single entry point;
 * depending on the command, it takes one of the shared locks before calling a handler. Some
 * commands return early and skip both logging and client forwarding. The iSCSI handlers keep the
 * local storage server's removed-disk masks and each activated camera's recording-disk and
 * schedule fields in step. They send requests through RequestToRemoting and per-drive events
 * through SendObjectEvent. The two Recover methods undo a removal when a drive comes back: they
 * restore disk status and camera recording info from the masks and saved schedule UIDs that the
 * removal path recorded.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.NetworkInformation;

using CommonLib;
using CommonLib.Units;
using CommonLib.Control;

namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        /// <summary>
        /// Tags storage-info requests sent from the add path, and disk updates sent during disk
        /// recovery, so the receiver can tell them from other GET_OBJECT or UPDATE_OBJECT requests.
        /// </summary>
        private const int PARAM_ISCSI_DISK_ADDED = 55;
        /// <summary>
        /// Tags requests sent from the removal path: the storage-info refresh and the camera
        /// schedule update in OnEventISCSIDiskRemoved.
        /// </summary>
        private const int PARAM_ISCSI_DISK_REMOVED = 56;

        /// <summary>
        /// Handles one event; it always returns RET_SUCCESS, so a handler's result only decides
        /// whether the event reaches clients through EventToClient.
        /// </summary>
        public RET_TYPE OnEvent(EventObj eventObj)
        {
            // While the service is stopped and no config init or import is running, every event is
            // dropped here with no trace, log or client event.
            if (!bStartService && !m_bCfgInit && !m_bCfgImport)
                return RET_TYPE.RET_SUCCESS;

            RET_TYPE retVal = RET_TYPE.RET_FAIL;

            // ToUniversalTime treats an Unspecified or Local value as local time and leaves a
            // value already marked Utc unchanged.
            eventObj.m_tEvent = eventObj.m_tEvent.ToUniversalTime();
            // The timestamp is converted to UTC above, so code that reads m_tEvent later sees a
            // UTC value tagged as such.
            eventObj.m_tEvent = DateTime.SpecifyKind(eventObj.m_tEvent, DateTimeKind.Utc);

            // Trace written at level 5 with the raw command, sub-command and parameter, before any
            // case below overwrites m_nParam.
            NVRUtil.WriteTraceToFile(String.Format("OnEvent Start [{0}:{1}:{2}]", eventObj.m_nCommand, eventObj.m_nSubCommand, eventObj.m_nParam), m_nRegTraceLevel, 5);

            switch (eventObj.m_nCommand)
            {
                case EVENT_TYPE.MONITOR_STATUS:
                case EVENT_TYPE.MONITOR_RECORD:
                case EVENT_TYPE.RECORD_DISK_USAGE:
                case EVENT_TYPE.USER_PARAM:
                case EVENT_TYPE.CAMERA_STATE:
                case EVENT_TYPE.RAID_STATUS_INFO:
                case EVENT_TYPE.HDD_SMARTINFO:
                case EVENT_TYPE.PERFORMANCE_INFO:
                    {
                        // Monitoring, disk usage, user parameter, camera state, RAID, SMART and
                        // performance events all share one handler and fall through to logging and
                        // forwarding.
                        retVal = OnEventDevice(eventObj);
                    }
                    break;

                case EVENT_TYPE.CONNECT_STORAGE:
                    {
                        // bIsRemoteConnected follows the connect result, so a failed connect also
                        // clears it.
                        retVal = OnEventConnectStorage(eventObj);
                        if (retVal == RET_TYPE.RET_SUCCESS)
                            bIsRemoteConnected = true;
                        else
                            bIsRemoteConnected = false;
                    }
                    break;

                case EVENT_TYPE.CONNECT_DEVICE:
                    {
                        // lockActivateCamObj keeps device connects serialized; the incoming
                        // m_nParam is replaced with the command value first, so the handler sees
                        // CONNECT_DEVICE there and the original parameter is lost.
                        lock (lockActivateCamObj)
                        {
                            eventObj.m_nParam = (int)EVENT_TYPE.CONNECT_DEVICE;
                            retVal = OnEventConnectDevice(eventObj);
                        }
                    }
                    break;

                case EVENT_TYPE.DISCONNECT_STORAGE:
                    {
                        // When neither config init nor import is running, the unit disconnect
                        // handler runs. Otherwise its result stays unused, because this case
                        // returns directly.
                        if (!m_bCfgInit && !m_bCfgImport)
                            retVal = OnEventDisconnectUnit(eventObj);
                        else if (m_bCfgInit)        // storage server db, conf file 을 복제
                            OnInitCfgFromStorage(); // local db 를 remote db 로 갱신
                        else if (m_bCfgImport)      // conf file 만 복제
                            OnImportCfgFromStorage();

                        // Every storage disconnect clears the remote flag and returns success
                        // without SaveLog or EventToClient, whichever branch ran.
                        bIsRemoteConnected = false;
                        return RET_TYPE.RET_SUCCESS;
                    }

                case EVENT_TYPE.DISCONNECT_DEVICE:
                    {
                        {
                            // Same parameter rewrite as the connect case, but without taking
                            // lockActivateCamObj.
                            eventObj.m_nParam = (int)EVENT_TYPE.DISCONNECT_DEVICE;
                            retVal = OnEventDisconnectDevice(eventObj);
                        }
                    }
                    break;

                case EVENT_TYPE.ADD_OBJECT:
                    {
                        // Add events are dropped immediately: not logged and not forwarded.
                        return RET_TYPE.RET_SUCCESS;
                    }

                case EVENT_TYPE.DELETE_OBJECT:
                    {
                        // The handler result is discarded; delete and update events always return
                        // success and skip SaveLog and EventToClient below.
                        retVal = OnDeleteUnitWithEvent(eventObj);
                        return RET_TYPE.RET_SUCCESS;
                    }

                case EVENT_TYPE.UPDATE_OBJECT:
                    {
                        retVal = OnUpdateUnitWithEvent(eventObj);
                        return RET_TYPE.RET_SUCCESS;
                    }

                case EVENT_TYPE.HDD_TEMPERATURE:
                    {
                        // Temperature events go through the disk-fail handler and are then logged
                        // and forwarded like other handled events.
                        retVal = OnDiskFailWithEvent(eventObj);
                    }
                    break;

                case EVENT_TYPE.STORAGE_OVERWRITE_STATUS:
                    {
                        retVal = RET_TYPE.RET_SUCCESS;

                        // If the local storage has m_nUseOverwrite set to 1, the overwrite-status
                        // event is suppressed entirely. Otherwise it is logged and forwarded as a
                        // success.
                        StorageServer storageTmp = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                        if (storageTmp != null && storageTmp.m_RecordInfo.m_nUseOverwrite == 1)
                            return RET_TYPE.RET_SUCCESS;
                    }
                    break;

                case EVENT_TYPE.STORAGE_RECOVER_STATUS:
                    {
                        // Recover-status events are dropped without logging or forwarding.
                        retVal = RET_TYPE.RET_SUCCESS;
                        return RET_TYPE.RET_SUCCESS;
                    }

                case EVENT_TYPE.RECORD_START:
                case EVENT_TYPE.RECORD_STOP:
                case EVENT_TYPE.RECORD_COMPLETE:
                    {
                        // lockRecord is shared with CAMERA_RECORD_DISK, so record state changes
                        // and camera record-disk changes never run at the same time.
                        lock (lockRecord)
                        {
                            retVal = OnEventRecord(eventObj);
                        }
                    }
                    break;

                case EVENT_TYPE.CAMERA_RECORD_DISK:
                    {
                        lock (lockRecord)
                        {
                            retVal = OnEventCameraRecordDisk(eventObj);
                        }
                    }
                    break;

                case EVENT_TYPE.LICENSE_STATUS:
                case EVENT_TYPE.LICENSE_INFO:
                    {
                        retVal = OnEventLicense(eventObj);
                    }
                    break;

                case EVENT_TYPE.CORE_RECONNECT_NOTIFY:
                    {
                        retVal = OnEventCodecReconnect(eventObj);
                    }
                    break;

                case EVENT_TYPE.ISCSI_DISK_REMOVED:
                    {
                        retVal = OnEventISCSIDiskRemoved(eventObj);
                    }
                    break;

                case EVENT_TYPE.ISCSI_DISK_ADDED:
                    {
                        retVal = OnEventISCSIDiskAdded(eventObj);
                    }
                    break;

                case EVENT_TYPE.STORAGE_RAID_ISCSI_REBUILD_FAIL:
                    {
                        retVal = OnEventRaidStatusInfo(eventObj);
                    }
                    break;

                case EVENT_TYPE.ONVIF_EVENT_NOTIFY_API:
                case EVENT_TYPE.TW_SVR_NOTIFY_API:
                case EVENT_TYPE.FTP_EVENT_NOTIFY_API:
                    {
                        // The three notify-API events need no handling here; they are logged and
                        // forwarded unchanged.
                        retVal = RET_TYPE.RET_SUCCESS;
                    }
                    break;

                case EVENT_TYPE.STORAGE_RECOVER_STREAMING_BEGIN:
                case EVENT_TYPE.STORAGE_RECOVER_STREAMING_END:
                    {
                        // Recover-streaming begin and end are likewise passed through to logging
                        // and clients.
                        retVal = RET_TYPE.RET_SUCCESS;
                    }
                    break;

                case EVENT_TYPE.CONNECT_FAIL:
                    {
                        retVal = OnEventConnectFail(eventObj);
                    }
                    break;

                // Unknown commands leave retVal at RET_FAIL, so they are logged but never
                // forwarded to clients.
                default:
                    break;
            }

            // log 는 이벤트 발생 후 저장
            SaveLog(eventObj);

            // Record events are rewritten only after SaveLog, so the log keeps the original
            // command while clients receive a storage-info update.
            if (eventObj.m_nCommand == EVENT_TYPE.RECORD_START ||
                eventObj.m_nCommand == EVENT_TYPE.RECORD_STOP ||
                eventObj.m_nCommand == EVENT_TYPE.RECORD_COMPLETE)
            {
                // The unit named by m_nUID is looked up in the object list and becomes the event's
                // only data item.
                Unit compareObj = GetUnitFromObjlist(eventObj.m_nUID);
                if (compareObj != null)
                {
                    // The original command moves into m_nParam. For example, a RECORD_START event
                    // goes out as UPDATE_OBJECT / STORAGE_INFO with m_nParam equal to
                    // (int)RECORD_START and the unit as data.
                    eventObj.m_nParam = (int)eventObj.m_nCommand;

                    eventObj.m_nCommand = EVENT_TYPE.UPDATE_OBJECT;
                    eventObj.m_nSubCommand = SUB_EVENT_TYPE.STORAGE_INFO;
                    eventObj.m_lstData.Clear();
                    eventObj.m_lstData.Add(compareObj);
                }
                else
                {
                    // Without a matching unit the event is not forwarded, even if OnEventRecord
                    // succeeded.
                    retVal = RET_TYPE.RET_FAIL;   
                }
            }

            if (retVal == RET_TYPE.RET_SUCCESS)
            {
                EventToClient(eventObj);
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Handles removal of one or more iSCSI drives. It refreshes storage info, marks removed
        /// allocated or restore disks, strips the drives from camera recording settings, then
        /// announces each drive's removal. A failure at any step returns RET_FAIL without undoing
        /// the steps already done.
        /// </summary>
        private RET_TYPE OnEventISCSIDiskRemoved(EventObj evtObj)
        {
            // m_nParam carries a DRIVE_INDEX bit mask that may hold several drives at once.
            DRIVE_INDEX removeDriveParam = (DRIVE_INDEX)evtObj.m_nParam;

            OutputDebugString(2, null, string.Format("OnEventISCSIDiskRemoved() start  Removed Drives[{0}]", removeDriveParam.ToString()));

            // The list GetDriveIndexParse builds from the mask drives the per-drive camera and
            // event loops below.
            List<DRIVE_INDEX> removeDriveList = GetDriveIndexParse(removeDriveParam);

            // lockStorageServer covers the storage refresh, DB update and camera updates. The
            // per-drive disk events further down are sent after the lock is released.
            lock (lockStorageServer)
            {
                // storage server - update db
                {
                    // Asks the remote side for storage info, sending a copy of the locally cached
                    // storage object rather than the instance held in the object list.
                    RequestObj request_storage = new RequestObj();
                    request_storage.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                    request_storage.m_nCommand = REQ_TYPE.GET_OBJECT;
                    request_storage.m_nSubCommand = SUB_REQ_TYPE.STORAGE_INFO;
                    request_storage.m_nParam = PARAM_ISCSI_DISK_REMOVED;
                    request_storage.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;

                    StorageServer storageRes = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                    // With no local storage object the handler stops here, before any camera is
                    // touched.
                    if (storageRes == null)
                    {
                        request_storage.m_nResCode = RES_CODE.STORAGE_NOT_FOUND;
                        return RET_TYPE.RET_FAIL;
                    }

                    StorageServer storageReq = storageRes.Copy();

                    request_storage.m_nStorageUID = storageReq.m_nUID;

                    request_storage.m_lstData.Clear();
                    request_storage.m_lstData.Add(storageReq);

                    if (RequestToRemoting(request_storage) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_FAIL;
                    }

                    // The storage object is read again after the request. If it is now missing,
                    // the disk-status marking is skipped but the camera steps still run.
                    storageRes = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                    if (storageRes != null)
                    {
                        storageReq = storageRes.Copy();
                        
                        bool isDiffDrive = false;
                        foreach (DiskInfo diskInfo in storageReq.m_lstDiskInfo)
                        {
                            // The drive is derived from the first character of each disk name; an
                            // empty name would throw here.
                            DRIVE_INDEX diskParam = ConvertDiskNameToDriveIndex(diskInfo.m_strName.Substring(0, 1));

                            // True when every bit of diskParam is in the removed mask. A zero
                            // diskParam also passes, since x & 0 equals 0.
                            if ((removeDriveParam & diskParam) == diskParam)
                            {
                                NVRUtil.OutputDebugString(5, this, string.Format("#### OnEventIscsiDiskRemoved() - drive[{0}]  currentDiskStatus[{1}]", diskParam, diskInfo.m_nDiskStatus));

                                // Only disks in ALLOC or RESTORE status are remembered, in
                                // m_RemovedAllocateDisk or m_RemovedRestoreDisk.
                                // RecoverDiskStatusWhenISCSIDiskAdded later reads these masks to
                                // restore the status.
                                if (diskInfo.m_nDiskStatus == DISK_STATUS.STORAGE_DISK_ALLOC)
                                {
                                    storageReq.m_RemovedAllocateDisk = storageReq.m_RemovedAllocateDisk | diskParam;
                                    isDiffDrive = true;
                                }
                                else if (diskInfo.m_nDiskStatus == DISK_STATUS.STORAGE_DISK_RESTORE)
                                {
                                    storageReq.m_RemovedRestoreDisk = storageReq.m_RemovedRestoreDisk | diskParam;
                                    isDiffDrive = true;
                                }
                            }
                        }

                        // The DB is written before the object list. If the object-list update
                        // fails, the DB already holds the new masks.
                        if (isDiffDrive == true)
                        {
                            NVRUtil.OutputDebugString(5, this, string.Format("#### OnEventIscsiDiskRemoved() - apply storage.m_RemovedAllocateDisk[{0}] m_RemovedArchiveDisk[{1}] m_RemovedRestoreDisk[{2}]", 
                                                       storageReq.m_RemovedAllocateDisk, storageReq.m_RemovedArchiveDisk, storageReq.m_RemovedRestoreDisk));

                            if (UpdateUnitToDB(storageReq) != RET_TYPE.RET_SUCCESS)
                            {
                                return RET_TYPE.RET_FAIL;
                            }

                            if (UpdateUnitToObjlist(storageReq) != RET_TYPE.RET_SUCCESS)
                            {
                                return RET_TYPE.RET_FAIL;
                            }
                        }
                    }
                }

                // camera - schedule 에 지정된 드라이브가 있을 경우 리셋
                // camera - recDisk 에 지정된 드라이브가 있을 경우 리셋

                List<Camera> lstCamSchedule = new List<Camera>();    // schedule 드라이브 업데이트 대상 캠
                // Cameras whose recording disk changed; each UID appears once, so one camera
                // losing two drives is sent once.
                List<Camera> lstCamRecDisk = new List<Camera>();     // recDisk 드라이브 업데이트 대상 캠
                List<Camera> cameras = new List<Camera>();
                // Only activated cameras are examined. Changes are made on the Camera objects this
                // call returns.
                GetActivatedCameraListFromObjlist(ref cameras);

                // 캠 별로 삭제된 드라이브가 있는지 루프 돌리기
                foreach (DRIVE_INDEX removeDrive in removeDriveList)
                {
                    // For each removed drive and each camera recording to it, the drive bit moves
                    // from m_RecDisk to m_RemovedRecDisk. The current schedule UID is saved first
                    // so that a later re-add can restore it.
                    for (int cam = 0; cam < cameras.Count; cam++)
                    {
                        // 예약에 설정된 드라이브가 제거된 드라이브인지 비트 체크 
                        if ((cameras[cam].m_Record.m_RecDisk & removeDrive) == removeDrive)
                        {
                            // 기록용 예비 데이터 백업 처리
                            {
                                // m_nRemovedScheduleUID is overwritten on every match, taking
                                // whatever m_nScheduleUID holds at that moment.
                                cameras[cam].m_Record.m_RemovedRecDisk = cameras[cam].m_Record.m_RemovedRecDisk | removeDrive;
                                cameras[cam].m_Record.m_nRemovedScheduleUID = cameras[cam].m_Record.m_nScheduleUID;
                            }

                            // 이벤트 전파용 레코드 데이터 변경

                            // 예약 드라이브에 해당된 비트 빼기
                            cameras[cam].m_Record.m_RecDisk = cameras[cam].m_Record.m_RecDisk & ~removeDrive;

                            // 예약 드라이브가 더 이상 없으면 예약 정보 취소
                            if ((int)cameras[cam].m_Record.m_RecDisk == 0 && cameras[cam].m_Record.m_nScheduleUID != 0)
                            {
                                // Example: a camera records to drive bits A|B and both are
                                // removed. After A, m_RecDisk is B and the schedule stays. After
                                // B, m_RecDisk is 0, so the schedule is cleared and the camera is
                                // queued once; a cleared schedule cannot queue it again.
                                cameras[cam].m_Record.m_nScheduleUID = 0;
                                lstCamSchedule.Add(cameras[cam]);
                            }

                            // 저장된 캠 정보를 갱신
                            uint uid = cameras[cam].m_nUID;
                            // Replaces any earlier entry with the same UID, keeping one entry per
                            // camera, placed at the end.
                            if (lstCamRecDisk.Exists(x => x.m_nUID == uid))
                            {
                                Camera findCam = lstCamRecDisk.Find(x => x.m_nUID == uid);
                                lstCamRecDisk.Remove(findCam);
                                lstCamRecDisk.Add(cameras[cam]);
                            }
                            else
                            {
                                lstCamRecDisk.Add(cameras[cam]);
                            }
                        }
                    }
                }

                // update cam info to remove deleted drive in storage db
                if (lstCamSchedule.Count > 0)
                {
                    // Cleared schedules go to storage first, tagged with the removal parameter. A
                    // failure here skips the camera-disk updates entirely.
                    if (UpdateCameraScheduleToStorage(lstCamSchedule, PARAM_ISCSI_DISK_REMOVED) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_FAIL;
                    }

                    foreach (Camera cam in lstCamSchedule)
                    {
                        OutputDebugString(5, "OnEventISCSIDiskRemoved", string.Format("req cmd[UPDATE_OBJECT] sub_cmd[CAMERA_SCHEDULE] camera_name[{0}] schedule[{1}]", cam.m_strName, cam.m_Record.m_nScheduleUID));
                    }
                }

                // update cam info to remove deleted drive in server memory and send camera_info event
                if (lstCamRecDisk.Count > 0)
                {

                    foreach (Camera cam in lstCamRecDisk)
                    {
                        // Each camera is updated in memory with its own event, and then all of
                        // them go to storage in one batched CAMERA_DISK request.
                        if (UpdateSimpleUnitWithEvent(cam) != RET_TYPE.RET_SUCCESS)
                        {
                            return RET_TYPE.RET_FAIL;
                        }

                        OutputDebugString(5, "OnEventISCSIDiskRemoved", string.Format("evt cmd[{0}] camera[{1}] removed_disk[{2}] removed_schedule[{3}] rec_disk[{4}] schedule[{5}]",
                                  evtObj.m_nCommand, cam.m_strName, cam.m_Record.m_RemovedRecDisk, cam.m_Record.m_nRemovedScheduleUID, 
                                  cam.m_Record.m_RecDisk, cam.m_Record.m_nScheduleUID));
                    }

                    RequestObj request = new RequestObj();
                    request.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                    request.m_nCommand = REQ_TYPE.UPDATE_OBJECT;
                    request.m_nSubCommand = SUB_REQ_TYPE.CAMERA_DISK;
                    request.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                    request.m_lstData.AddRange(lstCamRecDisk);
                    if (RequestToRemoting(request) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_FAIL;
                    }

                    foreach (Camera cam in lstCamRecDisk)
                    {
                        OutputDebugString(5, "OnEventISCSIDiskRemoved", string.Format("req cmd[UPDATE_OBJECT] sub_cmd[CAMERA_DISK] camera_name[{0}] rec_disk[{1}]", cam.m_strName, cam.m_Record.m_RecDisk));
                    }
                    
                }
            }

            // storage server - send storage-disk event
            {
                // One DELETE_OBJECT disk event, one log entry and one SERVER_ISCSI_DISK_REMOVED
                // event per removed drive. A failed delete event stops the loop and leaves later
                // drives unannounced.
                foreach (DRIVE_INDEX drive in removeDriveList)
                {
                    DiskInfo diskInfo = new DiskInfo();
                    diskInfo.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                    diskInfo.m_strName = ConvertDriveIndexToDiskNameEx((int)drive);
                    {
                        if (SendObjectEvent(diskInfo, EVENT_TYPE.DELETE_OBJECT, 0, SUB_EVENT_TYPE.STORAGE_DISK_ALLOC) != RET_TYPE.RET_SUCCESS)
                        {
                            return RET_TYPE.RET_FAIL;
                        }
                    }
                    // This trace prints the whole removed mask, not just the current drive.
                    OutputDebugString(5, "OnEventISCSIDiskRemoved", string.Format("evt cmd[DELETE_OBJECT] sub_cmd[STORAGE_DISK_ALLOC] disk_index[{0}] disk_name[{1}]", removeDriveParam, diskInfo.m_strName));

                    InsertLog(LOG_TYPE.SYSTEM_EVENT_SERVER_ISCSI_DISK_REMOVED, null, (int)drive);

                    Unit removeDriveObj = new Unit();
                    removeDriveObj.m_strName = drive.ToString();
                    // The result of the removal notice is not checked, so its failure does not
                    // change the return value.
                    SendObjectEvent(removeDriveObj, EVENT_TYPE.SERVER_ISCSI_DISK_REMOVED, 0, 0);
                }
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Handles iSCSI drive addition: it sends a tagged storage-info request carrying the added
        /// mask, then logs and announces each drive. Disk status and camera recovery are not done
        /// here; the two Recover methods below handle them.
        /// </summary>
        private RET_TYPE OnEventISCSIDiskAdded(EventObj evtObj)
        {
            DRIVE_INDEX addDriveParam = (DRIVE_INDEX)evtObj.m_nParam;

            OutputDebugString(2, null, string.Format("OnEventISCSIDiskAdded() start  Added Drives[{0}]", addDriveParam.ToString()));

            List<DRIVE_INDEX> addDriveList = GetDriveIndexParse(addDriveParam);

            lock (lockStorageServer)
            {
                RequestObj request = new RequestObj();
                request.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                request.m_nCommand = REQ_TYPE.GET_OBJECT;
                request.m_nSubCommand = SUB_REQ_TYPE.STORAGE_INFO;
                request.m_nParam = PARAM_ISCSI_DISK_ADDED;
                // m_nParam2 carries the raw added-drive mask alongside the PARAM_ISCSI_DISK_ADDED
                // tag.
                request.m_nParam2 = evtObj.m_nParam;
                request.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;

                StorageServer storageRes = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                // Missing local storage ends the call before any drive is logged or announced.
                if (storageRes == null)
                {
                    request.m_nResCode = RES_CODE.STORAGE_NOT_FOUND;
                    return RET_TYPE.RET_FAIL;
                }

                StorageServer storageReq = storageRes.Copy();

                request.m_nStorageUID = storageReq.m_nUID;

                request.m_lstData.Clear();
                request.m_lstData.Add(storageReq);

                if (RequestToRemoting(request) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }
            }

            // storage server - send storage-disk event
            {
                // Unlike removal, no per-drive disk-object event is sent; each drive only gets a
                // log entry and a SERVER_ISCSI_DISK_ADDED notice, whose send result is ignored.
                foreach (DRIVE_INDEX drive in addDriveList)
                {
                    InsertLog(LOG_TYPE.SYSTEM_EVENT_SERVER_ISCSI_DISK_ADDED, null, (int)drive);

                    Unit addDriveObj = new Unit();
                    addDriveObj.m_strName = drive.ToString();
                    SendObjectEvent(addDriveObj, EVENT_TYPE.SERVER_ISCSI_DISK_ADDED,0,0);
                }
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Clears a re-added drive from the storage's removed masks and restores its disk status.
        /// It mutates the storageRes passed in directly, then persists it and sends per-drive disk
        /// updates. If the drives were in neither removed mask, nothing changes and the call
        /// succeeds.
        /// </summary>
        private RET_TYPE RecoverDiskStatusWhenISCSIDiskAdded(int diskParam, StorageServer storageRes)
        {
            // Any overlapping bit counts. With diskParam A|B and A alone in the removed-allocate
            // mask, the flag is still true.
            bool isRemovedAllocatedDisk =  ((int)storageRes.m_RemovedAllocateDisk & diskParam) == 0 ? false : true;
            bool isRemovedRestoreDisk = ((int)storageRes.m_RemovedRestoreDisk & diskParam) == 0 ? false : true;

            List<DRIVE_INDEX> lstDrive = GetDriveIndexParse((DRIVE_INDEX)diskParam);

            if (isRemovedAllocatedDisk || isRemovedRestoreDisk)
            {
                // Snapshot taken before the bits are cleared; the loop below uses it to decide per
                // drive whether the disk was allocated.
                DRIVE_INDEX oldRemovedAllocateDisk = storageRes.m_RemovedAllocateDisk;       //old remove'D'alloc

                // Only one mask is cleared: if the drives overlap both masks, the removed-restore
                // mask keeps its bits.
                if (isRemovedAllocatedDisk)
                {
                    storageRes.m_RemovedAllocateDisk = (DRIVE_INDEX)((int)storageRes.m_RemovedAllocateDisk & ~diskParam);
                }
                else if (isRemovedRestoreDisk)
                {
                    storageRes.m_RemovedRestoreDisk = (DRIVE_INDEX)((int)storageRes.m_RemovedRestoreDisk & ~diskParam);
                }

                // With m_nUseRecoverRec at 0, the cleared mask stays only in storageRes; no DB,
                // object-list or disk request is made.
                if (storageRes.m_RecordInfo.m_nUseRecoverRec == 0)
                {
                    return RET_TYPE.RET_SUCCESS;
                }

                NVRUtil.OutputDebugString(5, this, string.Format("#### RecoverDiskStatusWhenISCSIDiskAdded - apply storage.m_RemovedAllocateDisk[{0}], m_RemovedArchiveDisk[{1}], m_RemovedRestoreDisk[{2}]",
                                                    storageRes.m_RemovedAllocateDisk, storageRes.m_RemovedArchiveDisk, storageRes.m_RemovedRestoreDisk));

                NVRUtil.OutputDebugString(5, this, string.Format("#### RecoverDiskStatusWhenISCSIDiskAdded - ISCSIDiskAdded / DISK_PARAM[{0}]  oldRemovedAllocateDisk[{1}]  IsRemovedAllocatedDisk[{2}]", 
                                                  diskParam, oldRemovedAllocateDisk, isRemovedAllocatedDisk));

                // storage server - update db
                {
                    // DB is updated before the object list, and both happen before any per-drive
                    // request, so a request failure leaves the masks already saved.
                    if (UpdateUnitToDB(storageRes) != RET_TYPE.RET_SUCCESS)
                    {
                        NVRUtil.OutputDebugString(5, this, string.Format("#### RecoverDiskStatusWhenISCSIDiskAdded - UpdateUnitToDB Failed", new object[] { }));
                        return RET_TYPE.RET_FAIL;
                    }

                    if (UpdateUnitToObjlist(storageRes) != RET_TYPE.RET_SUCCESS)
                    {
                        NVRUtil.OutputDebugString(5, this, string.Format("#### RecoverDiskStatusWhenISCSIDiskAdded - UpdateUnitToObjlist Failed", new object[] { }));
                        return RET_TYPE.RET_FAIL;
                    }

                    foreach (DRIVE_INDEX drive in lstDrive)
                    {
                        string addedDriveName = ConvertDriveIndexToDiskNameEx((int)drive);

                        NVRUtil.OutputDebugString(5, this, string.Format("#### RecoverDiskStatusWhenISCSIDiskAdded - AddDrive // DRIVE_INDEX[{0}]  DISK_NAME[{1}]", drive, addedDriveName));

                        // Finds the first disk whose name starts with the drive's name. The break
                        // below stops after that match, and a drive with no matching disk sends
                        // nothing.
                        for (int d = 0; d < storageRes.m_lstDiskInfo.Count; d++)
                        {
                            DiskInfo diskInfo = storageRes.m_lstDiskInfo[d];

                            if (diskInfo.m_strName[0].ToString() == addedDriveName)
                            {
                                // Example: old removed-allocate mask A|B, diskParam A. The mask
                                // becomes B, and drive A's disk returns to ALLOC. The restore
                                // branch uses the mask-wide flag, not a per-drive check.
                                if ((oldRemovedAllocateDisk & drive) != 0)       // alloc -> free -> alloc 변경
                                {
                                    diskInfo.m_nDiskStatus = DISK_STATUS.STORAGE_DISK_ALLOC;
                                }
                                else if (isRemovedRestoreDisk)                   // Restore -> free -> Restore 변경
                                {
                                    diskInfo.m_nDiskStatus = DISK_STATUS.STORAGE_DISK_RESTORE;                 
                                }
                                
                                // The update is sent even when neither branch changed the status,
                                // carrying the drive bit in m_nParam2.
                                RequestObj request_drive = new RequestObj();
                                request_drive.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                                request_drive.m_nCommand = REQ_TYPE.UPDATE_OBJECT;
                                request_drive.m_nSubCommand = SUB_REQ_TYPE.STORAGE_INFO;
                                request_drive.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                                request_drive.m_nParam = PARAM_ISCSI_DISK_ADDED;
                                request_drive.m_nParam2 = (int)drive;
                                request_drive.m_lstData.Add(diskInfo);

                                if (RequestToRemoting(request_drive) != RET_TYPE.RET_SUCCESS)
                                {
                                    return RET_TYPE.RET_FAIL;
                                }

                                OutputDebugString(5, "RecoverDiskStatusWhenISCSIDiskAdded", string.Format("req cmd[UPDATE_OBJECT] sub_cmd[STORAGE_DISK_ALLOC] disk_name[{0}] disk_status[{1}]", diskInfo.m_strName, diskInfo.m_nDiskStatus));
                                break;
                            }
                        }
                    }
                }
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Puts a re-added drive back into the recording settings of the activated cameras that
        /// lost it and restores their saved schedules. The cameras are then pushed to memory, the
        /// device and the storage scheduler, in that order.
        /// </summary>
        private RET_TYPE RecoverCameraRecInfoWhenISCSIDiskAdded(int diskParam)
        {
            DRIVE_INDEX addDriveParam = (DRIVE_INDEX)diskParam;

            List<Camera> lstUpdateCamera = new List<Camera>();

            // camera list 얻기
            List<Camera> cameras = new List<Camera>();
            GetActivatedCameraListFromObjlist(ref cameras);

            // 캠 별로 추가된 드라이브에 예약, 녹화가 설정된 경우를 체크, 정상 복구
            for (int cam = 0; cam < cameras.Count; cam++)
            {
                // 녹화 복구 
                // -1) attach 될 때 드라이브가 removed_rec_disk 의 타겟이면
                // -2) rec_disk 변경 & remove_rec_disk 변경 - old rec_disk / old remove_rec_disk 저장
                if ((cameras[cam].m_Record.m_RemovedRecDisk & addDriveParam) == addDriveParam)
                {
                    // Matching needs every bit of diskParam in m_RemovedRecDisk. With diskParam
                    // A|B, a camera that lost only A is not restored.
                    cameras[cam].m_Record.m_RecDisk = cameras[cam].m_Record.m_RecDisk | addDriveParam;
                    cameras[cam].m_Record.m_RemovedRecDisk = cameras[cam].m_Record.m_RemovedRecDisk & ~addDriveParam;

                    if (cameras[cam].m_Record.m_nScheduleUID == 0)
                    {
                        // The saved schedule is restored only when none is set now, so a schedule
                        // assigned after the removal is kept. The saved UID is cleared either way.
                        cameras[cam].m_Record.m_nScheduleUID = cameras[cam].m_Record.m_nRemovedScheduleUID;
                    }

                    cameras[cam].m_Record.m_nRemovedScheduleUID = 0;

                    lstUpdateCamera.Add(cameras[cam]);
                }
            }

            // update camera info
            if (lstUpdateCamera.Count > 0)
            {
                // Both lists receive exactly the cameras that updated successfully, so the
                // CAMERA_DISK request and the schedule update cover the same set.
                List<Camera> lstDb = new List<Camera>();
                List<Camera> lstMem = new List<Camera>();

                // update cam info in storage db and server memory
                foreach (Camera cam in lstUpdateCamera)
                {
                    if (UpdateSimpleUnitWithEvent(cam) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_FAIL;
                    }

                    OutputDebugString(5, "RecoverCameraRecInfoWhenISCSIDiskAdded", string.Format("evt cmd[UPDATE_OBJECT] camera[{0}] rec_disk[{1}] schedule[{2}]", cam.m_strName, cam.m_Record.m_RecDisk, cam.m_Record.m_nScheduleUID));

                    lstMem.Add(cam);
                    lstDb.Add(cam);
                }


                // update cam info in device
                if (lstMem.Count > 0)
                {
                    // The batched disk request goes out before the schedule update, the reverse of
                    // the removal path. A failure here skips the schedule update.
                    RequestObj request = new RequestObj();
                    request.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                    request.m_nCommand = REQ_TYPE.UPDATE_OBJECT;
                    request.m_nSubCommand = SUB_REQ_TYPE.CAMERA_DISK;
                    request.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                    request.m_lstData.AddRange(lstMem);

                    if (RequestToRemoting(request) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_FAIL;
                    }

                    foreach (Camera cam in lstMem)
                    {
                        OutputDebugString(5, "RecoverCameraRecInfoWhenISCSIDiskAdded", string.Format("req cmd[UPDATE_OBJECT] sub_cmd[CAMERA_DISK] camera[{0}] rec_disk[{1}]", cam.m_strName, cam.m_Record.m_RecDisk));
                    }
                }

                // update cam info in storage scheduler
                if (lstDb.Count > 0)
                {
                    // A parameter of 0 is passed instead of PARAM_ISCSI_DISK_REMOVED, so the
                    // schedule update is not tagged as part of an iSCSI change.
                    if (UpdateCameraScheduleToStorage(lstDb, 0) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_FAIL;
                    }

                    foreach (Camera cam in lstDb)
                    {
                        OutputDebugString(5, "RecoverCameraRecInfoWhenISCSIDiskAdded", string.Format("req cmd[UPDATE_OBJECT] sub_cmd[CAMERA_SCHEDULE] camera[{0}] schedule[{1}]", cam.m_strName, cam.m_Record.m_nScheduleUID));
                    }
                }
            }

            return RET_TYPE.RET_SUCCESS;
        }
    }
}
