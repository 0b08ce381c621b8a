/*
 * Handles camera-related update requests for the master system: event linkage and duration,
 * recording disk assignment, camera and alarm-out activation from a storage server's slot array,
 * and pre-recording time limits. Each handler reads the current units from the in-memory object
 * list and applies the changes. It then stores them, replies or raises DEVICE_CHANGED events, and
 * forwards the changed units to a storage server through RequestToRemoting. The event and disk
 * handlers edit copies of stored cameras and write the DB before the object list, while the camera
 * activation handler changes listed cameras in place. UpdateCameraActivate then calls
 * UpdateCameraPreRecordingTime, which can clamp per-camera pre-record times through
 * GetMaxPreRecordTime and SetCameraPreRec before the storage's new maximum is pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using CommonUtil;


namespace DllMstrSysMan
{
    partial class SystemControl
    {
        /// <summary>
        /// Applies the linked alarm-in UIDs and event duration of each requested camera to a copy
        /// of the stored camera, but only when IsChangedCameraEvent reports a difference. Entries
        /// that are not cameras, or that have no stored camera with the same UID, are skipped
        /// silently. A failed write returns at once, so cameras earlier in the same request stay
        /// updated in the DB and object list while no event is sent.
        /// </summary>
        private RET_TYPE UpdateCameraEvent(RequestObj reqObj)
        {
            List<BaseObj> lstReturn = new List<BaseObj>();
            List<BaseObj> lstNotChanged = new List<BaseObj>();
                        
            for (int i = 0; i < reqObj.m_lstData.Count; i++ )
            {
                Camera new_cam = reqObj.m_lstData[i] as Camera;
                if (new_cam == null)
                    continue;

                Camera old_cam = GetUnitFromObjlist(new_cam.m_nUID) as Camera;
                if (old_cam == null)
                    continue;

                // Edits go to a copy, so the stored camera is replaced only through
                // UpdateUnitToObjlist after the DB write has succeeded.
                Camera update_cam = old_cam.Copy();

                // Every camera that was found is kept here in its stored form, so a no-change
                // reply returns the current state of all of them.
                lstNotChanged.Add(old_cam);

                if (IsChangedCameraEvent(new_cam, old_cam))
                {
                    // The copy's list is cleared and refilled element by element, so the request
                    // camera's list object is not placed into the stored unit.
                    update_cam.m_lstLinkedAlarmInUID.Clear();
                    foreach (uint uid in new_cam.m_lstLinkedAlarmInUID)
                    {
                        update_cam.m_lstLinkedAlarmInUID.Add(uid);
                    }
                    update_cam.m_nEventDuration = new_cam.m_nEventDuration;

                    // The DB is written before the object list; if the DB write fails, the object
                    // list still holds the old camera.
                    if (UpdateUnitToDB(update_cam) != RET_TYPE.RET_SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.FAIL_COMMON; // 1287
                        return RET_TYPE.RET_FAILURE;
                    }
                    if (UpdateUnitToObjlist(update_cam) != RET_TYPE.RET_SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.FAIL_INVALID_INSTANCE; // 1315
                        return RET_TYPE.RET_FAILURE;
                    }
                    lstReturn.Add(update_cam);
                }
            }
            
            // Only changed cameras are returned and announced as DEVICE_CHANGED; with none, the
            // reply carries the found cameras unchanged under SUCCESS_NO_CHANGE.
            if (lstReturn.Count > 0)
            {
                reqObj.m_lstData.Clear();
                reqObj.m_lstData = lstReturn;
                if (SendEventObjListWithResponse(reqObj, lstReturn, EVENT_TYPE.DEVICE_CHANGED)
                        != RET_TYPE.RET_SUCCESS)
                    return RET_TYPE.RET_FAILURE;
            }
            else
            {
                reqObj.m_lstData.Clear();
                reqObj.m_lstData = lstNotChanged;
                reqObj.m_nResCode = RES_CODE.SUCCESS_NO_CHANGE; // 781
                OutputDebugString((int)DEBUG_LEVEL.DEBUG_ALL, null, string.Format("##### REQ UpdateCameraEvent " +
                    "There is no changed camera!! $$$$$$"));
            }

            // send to local storage server
            if (lstReturn.Count > 0)
            {
                // A separate request with a fresh sequence ID forwards the same command and
                // sub-command with the changed cameras to the local storage server. It runs after
                // the event send, so a remoting failure returns failure after clients were already
                // notified.
                RequestObj reqToLS = new RequestObj();
                reqToLS.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                reqToLS.m_nCommand = reqObj.m_nCommand;
                reqToLS.m_nSubCommand = reqObj.m_nSubCommand;
                reqToLS.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                reqToLS.m_lstData = lstReturn;
                if (RequestToRemoting(reqToLS) != RET_TYPE.RET_SUCCESS)
                    return RET_TYPE.RET_FAILURE;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Reports a change when the durations differ, when the alarm-in lists differ in length, or
        /// when some requested UID is missing from the current list. The counter starts at the
        /// request count and drops once for each requested UID found, so reordering alone is no
        /// change. Example: {3,5} against {5,3} ends at 0 and gives false; {3,7} against {5,3} ends
        /// at 1 and gives true. Only membership is checked, so {3,3} against {3,5} also ends at 0.
        /// </summary>
        private bool IsChangedCameraEvent(Camera reqCam, Camera cam)
        {
            if (reqCam.m_nEventDuration != cam.m_nEventDuration)
                return true;

            if (reqCam.m_lstLinkedAlarmInUID.Count != cam.m_lstLinkedAlarmInUID.Count)
                return true;

            int match = reqCam.m_lstLinkedAlarmInUID.Count;
            foreach (uint newAlarm in reqCam.m_lstLinkedAlarmInUID)
            {
                foreach (uint cur in cam.m_lstLinkedAlarmInUID)
                {
                    if(newAlarm == cur)
                    {
                        --match;
                        break;
                    }
                }
            }

            if (match != 0)
                return true;

            return false;
        }

        /// <summary>
        /// Changes each requested camera's recording disk mask under lockRecord and rejects a mask
        /// that includes any drive not currently in normal status on the local storage server.
        /// Clearing the mask to zero also zeroes the schedule UIDs and the archive disk, and those
        /// cameras are then passed to UpdateCameraScheduleToStorage with 0. Per-disk channel counts
        /// are sampled before and after; a rise past the limit sets a warning result code while the
        /// method still returns success.
        /// </summary>
        private RET_TYPE UpdateCameraDisk(RequestObj reqObj)
        {
            lock (lockRecord)
            {
                List<BaseObj> lstReturn = new List<BaseObj>();
                List<Camera> lstReturn_ChangedScheCamera = new List<Camera>();       // 스케쥴UID, 레코드 디스크가 함께 변경되야 하는 카메라 리스트
                List<BaseObj> lstNotChanged = new List<BaseObj>();
                // Per-disk counters filled by GetCurrentDiskChannel before and after the update
                // and compared by IsExistDiskChannelExcess.
                int[] arrBefore = new int[26];
                int[] arrAfter = new int[26];

                GetCurrentDiskChannel(ref arrBefore);

                //----------------------------------------------------
                // 현재 스토리지의 사용가능 디스크 가져오기.
                // - 변경된 디스크가 현재 인식여부를 판단하기 위함.
                //----------------------------------------------------
                DRIVE_INDEX sto_diskable = 0x00000000;
                // Without the local storage server record no usable-disk mask can be built, so the
                // whole request fails without setting a result code.
                StorageServer localStorage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                if (localStorage == null)
                {
                    return RET_TYPE.RET_FAILURE;
                }
                
                // Builds the usable-drive bitmask from disks in normal status only, keyed by the
                // first character of each disk name. An empty disk list leaves the mask at 0, so
                // any nonzero requested mask is then rejected.
                foreach (DiskInfo diskInfo in localStorage.m_lstDiskInfo)
                {
                    if (diskInfo.m_nDiskStatus != DISK_STATUS.DISK_NORMAL)
                        continue;
                    sto_diskable |= ConvertDiskNameToDriveIndex(diskInfo.m_strName.Substring(0, 1));
                }

                // check & update RecDisk
                for (int i = 0; i < reqObj.m_lstData.Count; i++)
                {
                    Camera new_cam = reqObj.m_lstData[i] as Camera;
                    if (new_cam == null)
                        continue;

                    RecordInfo newInfo = new_cam.m_Record;

                    Camera old_cam = GetUnitFromObjlist(new_cam.m_nUID) as Camera;
                    if (old_cam == null)
                        continue;

                    Camera update_cam = old_cam.Copy();

                    RecordInfo updateInfo = update_cam.m_Record;

                    lstNotChanged.Add(old_cam);

                    // Only a changed mask is validated; an unchanged mask passes even if its disks
                    // are no longer usable.
                    if (updateInfo.m_RecDisk != newInfo.m_RecDisk)
                    {
                        // 예약 녹화 디스크에 존재하지 않는 디스크일 경우
                        if ((newInfo.m_RecDisk & ~sto_diskable) != 0x00)
                        {
                            // Reached when the request has any bit outside the usable mask.
                            // Example: usable 0b0110 and requested 0b0011 leave 0b0001, so
                            // INVALID_DISK is returned; cameras earlier in this request are
                            // already saved.
                            reqObj.m_nResCode = RES_CODE.INVALID_DISK; // 775
                            OutputDebugString((int)DEBUG_LEVEL.DEBUG_ERR, null, 
                                string.Format("REQ UpdateCameraDisk There is invalid redDisk" +
                                                " - CameraName[{0}] Camera.ReqRecDisk[{1}] CurrentStorageRecDisk[{2}]",
                                                new_cam.m_strName, newInfo.m_RecDisk, sto_diskable));
                            return RET_TYPE.RET_FAILURE;
                        }

                        updateInfo.m_RecDisk = newInfo.m_RecDisk;

                        // A zero mask means recording stops, so the schedule links and the archive
                        // disk are cleared in the same saved copy.
                        if (updateInfo.m_RecDisk == 0)
                        {
                            // 레코드 디스크 0일 경우 Schedule UID도 0으로 Update돼야함
                            updateInfo.m_nScheduleUID = 0;
                            updateInfo.m_nRemovedScheduleUID = 0;

                            // 스캐쥴 레코드의 루틴을 다른 디스크로 이동하기 위해서 해당 아카이브 디스크를 도 시키는 루틴입니다.
                            // 아카이브 디스크는 생성시 스토리지와 컨피그설정을 통하여 바로 셋팅되며 실제 아카이브 디스크 시작과 관련이 없고, 작업중인 디스크 채널 확인용으로 사용됩니다.
                            // 녹화정지시 아카이브 디스크를 제외하면 레코드 디스를 0으로 셋팅하지 않아 아카이브 디스크가 돌지 않으므로 아카이브 디스크도 정지해 주어야 합니다.
                            update_cam.m_Archive.m_ArchiveDisk = 0;
                        }

                        // The DB is written before the object list, matching the event handler, so
                        // a DB failure leaves the listed camera untouched.
                        if (UpdateUnitToDB(update_cam) != RET_TYPE.RET_SUCCESS)
                        {
                            reqObj.m_nResCode = RES_CODE.FAIL_COMMON; // 1287
                            return RET_TYPE.RET_FAILURE;
                        }
                        if (UpdateUnitToObjlist(update_cam) != RET_TYPE.RET_SUCCESS)
                        {
                            reqObj.m_nResCode = RES_CODE.FAIL_INVALID_INSTANCE; // 1315
                            return RET_TYPE.RET_FAILURE;
                        }

                        // 스캐쥴 레코드의 루틴을 다른 디스크로 이동하기 위해서 해당 아카이브 디스크를 도 시키는 루틴입니다.
                        // 아카이브 디스크는 생성시 스토리지와 컨피그설정을 통하여 바로 셋팅되며 실제 아카이브 디스크 시작과 관련이 없고, 작업중인 디스크 채널 확인용으로 사용됩니다.
                        // 녹화정지시 아카이브 디스크를 제외하면 레코드 디스를 0으로 셋팅하지 않아 아카이브 디스크가 돌지 않으므로 아카이브 디스크도 정지해 주어야 합니다.
                        // - 위에 Update 수행후 아카이브디스크 초기화하여 저장할수 있도록 함.
                        // - 레코드디스크 0으로 되었으므로 아카이브디스크도 0으로 초기화 한다.
                        if (update_cam.m_Record.m_RecDisk == 0)
                        {
                            // SendObjectEvent CameraChanged시 Arhive Stop까지 같이 보내기 위해 차이값이 있는 Camera List같이 저장함.
                            lstReturn_ChangedScheCamera.Add(update_cam);
                        }

                        // Every camera whose mask changed is returned, whether or not it is zero;
                        // the zero-mask ones were also queued above for the schedule update.
                        lstReturn.Add(update_cam);

                        OutputDebugString((int)DEBUG_LEVEL.DEBUG_ALL, "UpdateCameraDisk",
                                    string.Format("req seq[{0}] cmd[{1}] sub_cmd[{2}] name[{3}] status[{4}] recDisk[{5}] currRecDisk[{6}] archiveDisk[{7}]",
                                                    reqObj.m_nSeqID, reqObj.m_nCommand, reqObj.m_nSubCommand,
                                                    update_cam.m_strName, update_cam.m_nStatus,
                                                    update_cam.m_Record.m_RecDisk,
                                                    update_cam.m_Record.m_CurrRecDisk,
                                                    update_cam.m_Archive.m_ArchiveDisk));  
                    }
                }

                // The reply holds the changed cameras with a DEVICE_CHANGED event, or, with none,
                // the found cameras under SUCCESS_NO_CHANGE.
                if (lstReturn.Count > 0)
                {
                    reqObj.m_lstData.Clear();
                    reqObj.m_lstData = lstReturn;
                    if (SendEventObjListWithResponse(reqObj, lstReturn, EVENT_TYPE.DEVICE_CHANGED)
                            != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_FAILURE;
                    }
                }
                else
                {
                    reqObj.m_lstData.Clear();
                    reqObj.m_lstData = lstNotChanged;
                    reqObj.m_nResCode = RES_CODE.SUCCESS_NO_CHANGE; // 781
                    OutputDebugString((int)DEBUG_LEVEL.DEBUG_ERR, null, string.Format("REQ UpdateCameraDisk " +
                        "There is no changed camera!!"));  
                }

                // 스캐쥴 레코드의 루틴을 다른 디스크로 이동하기 위해서 해당 아카이브 디스크를 도 시키는 루틴입니다.
                // 아카이브 디스크는 생성시 스토리지와 컨피그설정을 통하여 바로 셋팅되며 실제 아카이브 디스크 시작과 관련이 없고, 작업중인 디스크 채널 확인용으로 사용됩니다.
                // 녹화정지시 아카이브 디스크를 제외하면 레코드 디스를 0으로 셋팅하지 않아 아카이브 디스크가 돌지 않으므로 아카이브 디스크도 정지해 주어야 합니다.
                // 녹화카메라들의 변경으로 인해 디스크가 0으로 세팅된 카메라를 UpdateCameraScheduleToStorage으로 보내 녹화카메라의 아카이브디스크를 정지하도록 함.
                if (lstReturn_ChangedScheCamera.Count > 0)
                {
                    // Runs after the client event and before the forward to local storage, so a
                    // failure here also skips that forward.
                    if (UpdateCameraScheduleToStorage(lstReturn_ChangedScheCamera, 0) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_FAILURE;
                    }                    
                }

                // send to local storage server
                if (lstReturn.Count > 0)
                {
                    // Unlike the forward in the event handler, this one carries the caller's
                    // session ID.
                    RequestObj reqToLS = new RequestObj();
                    reqToLS.m_lSessionID = reqObj.m_lSessionID;
                    reqToLS.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                    reqToLS.m_nCommand = reqObj.m_nCommand;
                    reqToLS.m_nSubCommand = reqObj.m_nSubCommand;
                    reqToLS.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                    reqToLS.m_lstData = lstReturn;
                    if (RequestToRemoting(reqToLS) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_FAILURE;
                    }
                }

                // check channel which recording camera count is increased
                GetCurrentDiskChannel(ref arrAfter);
                // Checked only on the success path, after the forward; the warning replaces
                // whatever result code reqObj held, while the return value stays success.
                if (IsExistDiskChannelExcess(arrBefore, arrAfter))
                {
                    reqObj.m_nResCode = RES_CODE.WARNING_DISK_CHANNEL_LIMIT; // 4414
                }
            }
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Applies a storage server's activated-camera slot array. A camera whose UID is in a slot
        /// becomes activated with index slot+1, and an activated camera found in no slot is
        /// deactivated with its record and archive settings zeroed. Parent device counts follow
        /// these transitions. The request's first element must be a StorageServer, and the stored
        /// storage must be connected; an unchanged array returns only the storage, with no other
        /// effect.
        /// </summary>
        private RET_TYPE UpdateCameraActivate(RequestObj reqObj)
        {
            StorageServer storageReq = reqObj.m_lstData[0] as StorageServer;
            if (storageReq == null)
                return RET_TYPE.RET_FAILURE;

            StorageServer updateStorage = GetUnitFromObjlist(storageReq.m_nUID) as StorageServer;
            if (updateStorage == null)
                return RET_TYPE.RET_FAILURE;

            // Only the CONNECTION bit of the status flags is tested; other bits do not matter.
            if ((updateStorage.m_nStatus & (int)STATUS.CONNECTION) != (int)STATUS.CONNECTION)
            {
                reqObj.m_nResCode = RES_CODE.FAIL_INVALID_STORAGE_STATUS; // 514
                return RET_TYPE.RET_FAILURE;
            }

            List<Unit> lstUnit = new List<Unit>();
            // Takes every camera in the object list, whichever storage or device it belongs to.
            GetUnitListFromObjlist(ref lstUnit, UNIT_TYPE.CAMERA);

            // With no slot differences, the reply is the stored storage alone and nothing is
            // changed or sent.
            if(!IsChangeCameraActivate(storageReq))
            {
                reqObj.m_lstData.Clear();
                reqObj.m_lstData.Add(updateStorage);
                return RET_TYPE.RET_SUCCESS;
            }

            updateStorage.m_arrActivatedCamUID = storageReq.m_arrActivatedCamUID;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(updateStorage);

            List<BaseObj> lstChangedCam = new List<BaseObj>();
            List<Unit> lstDeactivatedCam = new List<Unit>();
            bool bIsActivate = false;
            for (int i = 0; i < lstUnit.Count; i++)
            {
                Camera cam = lstUnit[i] as Camera;
                if (cam == null)
                    continue;

                Device dev = GetParentPFromObjlist(cam.m_nUID) as Device;
                if (dev == null)
                    continue;

                // Scans slots 0 to 511 for this camera's UID, so the requested array needs at
                // least 512 entries. Slot j gives activation index j+1, which keeps index 0 for
                // deactivated cameras.
                for (int j = 0; j < 512; j++)
                {
                    if (cam.m_nUID == storageReq.m_arrActivatedCamUID[j])
                    {
                        // A camera already activated at the same index is not modified but is
                        // still listed below, so every activated camera is sent on.
                        if ((cam.m_bActivated != (byte)ACTIVATE_STATUS.ACTIVATED)
                            || cam.m_nActivationIndex != (j + 1))
                        {
                            if (cam.m_bActivated != (byte)ACTIVATE_STATUS.ACTIVATED)
                            {
                                // The parent's count rises only on a real deactivated-to-activated
                                // change, not when a camera moves to another slot.
                                dev.m_nActivateCameraCount++;    // 액티베이트 카메라의 수
                                OutputDebugString((int)DEBUG_LEVEL.DEBUG_INFO, null, string.Format("&&&&&&&&&& Camera Activate Name[{0}] Status[{1}] &&&&&&&&&&",
                                        cam.m_strName, cam.m_nStatus));
                            }
                            cam.m_bActivated = (byte)ACTIVATE_STATUS.ACTIVATED;
                            cam.m_nActivationIndex = j + 1;
                            // A newly activated or moved camera also gets the CONNECTION status
                            // bit and a cleared record-fail status.
                            cam.AddUnitStatus((int)STATUS.CONNECTION);
                            cam.SetRecordFailStatus(RECORD_SUB_FAIL.SUCCESS);
                        }

                        bIsActivate = true;
                        lstChangedCam.Add(cam);
                        break;
                    }
                }//-for_j

                // Cameras in no slot that are already deactivated are neither changed nor listed.
                if (!bIsActivate && (cam.m_bActivated == (byte)ACTIVATE_STATUS.ACTIVATED))
                {
                    cam.m_bActivated = (byte)ACTIVATE_STATUS.DEACTIVATED;
                    cam.m_nActivationIndex = 0;
                    cam.m_Record.m_nScheduleUID = 0;
                    cam.m_Record.m_RecDisk = 0;
                    cam.m_Record.m_nRemovedScheduleUID = 0;
                    cam.m_Record.m_RemovedRecDisk = 0;
                    cam.m_Archive.m_ArchiveDisk = 0;

                    // Under a storage-server parent the count is reset to 0; under other parents
                    // it drops by one.
                    if (dev.m_nType == UNIT_TYPE.STORAGE_SERVER)
                        dev.m_nActivateCameraCount = 0;
                    else
                        dev.m_nActivateCameraCount--;

                    lstChangedCam.Add(cam);

                    lstDeactivatedCam.Add(cam);

                    OutputDebugString((int)DEBUG_LEVEL.DEBUG_INFO, null, string.Format("&&&&&&&&&& Camera Deactivate Name[{0}] Status[{1}] ActCamCount[{2}] &&&&&&&&&&",
                                                        cam.m_strName, cam.m_nStatus, dev.m_nActivateCameraCount));
                }

                // Reset per camera, because the flag is declared outside the loop.
                bIsActivate = false;
            }

            // Camera Deactivate에 대해서 운영중인 CMS에게 Deactivate된 Camera UID 전송.
            if (lstDeactivatedCam.Count > 0)
            {
                // Deactivated cameras are announced only while their parent still has activated
                // cameras; parents at count 0 are skipped, and a failed send is only logged.
                List<BaseObj> lstNeedToSend = new List<BaseObj>();
                foreach (Camera camera in lstDeactivatedCam)
                {
                    Device pDev = GetParentPFromObjlist(camera.m_nUID) as Device;
                    if (pDev == null || pDev.m_nActivateCameraCount == 0)
                        continue;

                    camera.m_nEventType = EVENT_TYPE.DEVICE_CHANGED;
                    lstNeedToSend.Add(camera);
                }
                if( (lstNeedToSend.Count > 0) && 
                        ( SendObjectListEvent( lstNeedToSend,
                                        EVENT_TYPE.DEVICE_CHANGED,
                                        0,
                                        SUB_EVENT_TYPE.SUB_UNIT_STATUS_CHANGED_ACTIVATE_DEACTIVATE_CAMERA)
                            != RET_TYPE.RET_SUCCESS))
                {
                    OutputDebugString((int)DEBUG_LEVEL.DEBUG_ERR, null, string.Format("!!!!! " +
                                    "SendObjectEvent Deactivated CameraList Count[{0}] !!!!!", lstNeedToSend.Count));
                    
                }
            }

            // The changed cameras follow the storage in reqObj for OnUpdateSimpleUnitWithoutEvent.
            reqObj.m_lstData.AddRange(lstChangedCam);
            if (OnUpdateSimpleUnitWithoutEvent(reqObj) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_FAILURE;

            OutputDebugString((int)DEBUG_LEVEL.DEBUG_WARN, "GetActivatedCameraInfo-UpdateCameraActivate", "");
            GetActivatedCameraInfo(updateStorage);

            // Must come after the storage adopts the new array, because it counts the nonzero UIDs
            // in the stored storage's array.
            bool bUpdatePreRecord = UpdateCameraPreRecordingTime(updateStorage.m_nUID);
            
            updateStorage.m_nEventType = EVENT_TYPE.DEVICE_CHANGED;

            if (SendObjectEvent(updateStorage, EVENT_TYPE.DEVICE_CHANGED, 0,
                    SUB_EVENT_TYPE.SUB_UNIT_STATUS_CHANGED_ACTIVATE_DEACTIVATE_STORAGE) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_FAILURE;
            }

            // The pre-record maximum is pushed to the storage only when
            // UpdateCameraPreRecordingTime reported that it changed.
            if (bUpdatePreRecord && UpdateStorageMaxPreRecTimeToStorage(updateStorage) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_FAILURE;

            //---------------
            // send to local storage server
            RequestObj reqToLS = new RequestObj();
            // Sent to the storage UID named in the request, not to the local storage server, with
            // all activated and newly deactivated cameras.
            reqToLS.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            reqToLS.m_nCommand = REQ_TYPE.SET_MONITORING;
            reqToLS.m_nSubCommand = SUB_REQ_TYPE.SET_ACTIVATED_CAMERA;
            reqToLS.m_nStorageUID = reqObj.m_nStorageUID;
            reqToLS.m_lstData = lstChangedCam;
            if (RequestToRemoting(reqToLS) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_FAILURE;

            // The final reply again holds the storage alone, replacing the camera entries added
            // for the unit update.
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(updateStorage);

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Compares the stored and requested arrays element by element over the stored array's
        /// length; the first difference returns true. A missing stored storage returns false, which
        /// the caller treats as no change.
        /// </summary>
        private bool IsChangeCameraActivate(StorageServer storageReq)
        {
            StorageServer stoServer = GetUnitFromObjlist(storageReq.m_nUID) as StorageServer;
            if (stoServer != null)
            {
                for (int i = 0; i < stoServer.m_arrActivatedCamUID.Count(); i++)
                {
                    if (stoServer.m_arrActivatedCamUID[i] != storageReq.m_arrActivatedCamUID[i])
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Answers with the device families of the given cameras under GET_NETWORK_INFO and
        /// GET_NETWORK_STORAGE. Only elements whose runtime type is exactly Camera are kept, so
        /// derived types are left out. Cameras that share a parent add that family once per camera,
        /// and cameras without a parent Device are skipped.
        /// </summary>
        private RET_TYPE OnUpdateCameraActivate(RequestObj reqObj)
        {
            StorageServer localStorage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            
            List<Camera> lstCamera = new List<Camera>();
            foreach (Unit unit in reqObj.m_lstData)
            {
                if (unit.GetType() == typeof(Camera))
                {
                    lstCamera.Add(unit as Camera);
                }
            }

            // The request is rewritten in place and its data cleared, so ResponseToRequestor sends
            // back the families rather than the cameras.
            reqObj.m_nCommand = REQ_TYPE.GET_NETWORK_INFO;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.GET_NETWORK_STORAGE;
            reqObj.m_lstData.Clear();

            foreach (Camera cam in lstCamera)
            {
                Device dev = GetParentPFromObjlist(cam.m_nUID) as Device;
                if (dev == null)
                    continue;

                List<Unit> lstUnit = new List<Unit>();
                if (GetDeviceFamilyFromObjlist(ref lstUnit, dev.m_nUID) == RET_TYPE.RET_SUCCESS)
                    reqObj.m_lstData.AddRange(lstUnit);
            }

            ResponseToRequestor(reqObj);

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Counts the nonzero UIDs in the storage's activated array and looks up the allowed
        /// pre-record maximum for that count. When the stored maximum is higher, every activated
        /// camera's pre-record times are clamped. Returns true only when the stored maximum
        /// changes, which tells the caller to push it. Example: 20 active on 64-bit gives 60; a
        /// stored 120 triggers clamping, becomes 60 and returns true. A rise only updates the
        /// stored value.
        /// </summary>
        private bool UpdateCameraPreRecordingTime(uint storageUID)
        {
            StorageServer storage = GetUnitFromObjlist(storageUID) as StorageServer;
            if (storage == null)
                return false;

            int activeCount = 0;
            foreach (uint camUID in storage.m_arrActivatedCamUID)
            {
                if (camUID > 0)
                    activeCount++;
            }

            uint maxPreRec = GetMaxPreRecordTime(activeCount);

            if (storage.m_RecordInfo.m_nMaxPreRec > maxPreRec)
            {
                List<Unit> lstCamera = new List<Unit>();
                GetUnitListFromObjlist(ref lstCamera, UNIT_TYPE.CAMERA);
                // The clamping result is ignored, so its failures do not stop the storage maximum
                // from being updated.
                SetCameraPreRec(maxPreRec, lstCamera);
            }

            if (storage.m_RecordInfo.m_nMaxPreRec != maxPreRec)
            {
                storage.m_RecordInfo.m_nMaxPreRec = maxPreRec;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends the storage's record info to that storage as SET_RECORD_INFO with a fresh sequence
        /// ID; only the remoting result decides the return value.
        /// </summary>
        private RET_TYPE UpdateStorageMaxPreRecTimeToStorage(StorageServer storage)
        {
            RequestObj reqToLS = new RequestObj();
            reqToLS.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            reqToLS.m_nCommand = REQ_TYPE.SET_MONITORING;
            reqToLS.m_nSubCommand = SUB_REQ_TYPE.SET_RECORD_INFO;
            reqToLS.m_nStorageUID = storage.m_nUID;
            reqToLS.m_lstData.Add(storage.m_RecordInfo);

            OutputDebugString((int)DEBUG_LEVEL.DEBUG_INFO, null, string.Format("@@@@@ UpdateStorageMaxPreRecTimeToStorage m_nUseOverwrite[{0}] m_nMaxPreRec[{1}]@@@@@",
                                storage.m_RecordInfo.m_nUseOverwrite, storage.m_RecordInfo.m_nMaxPreRec));

            if (RequestToRemoting(reqToLS) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_FAILURE;

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Maps the active camera count to a pre-record ceiling, higher on a 64-bit OS. Example:
        /// 64-bit with 40 cameras gives 60, and 32-bit with 100 gives 15. Counts above 128 match no
        /// branch and leave the result at 0.
        /// </summary>
        private uint GetMaxPreRecordTime(int afterActiveCount)
        {
            uint maxPreRec = 0;

            if (b64bitOS)
            {
                if (afterActiveCount <= 16)
                    maxPreRec = 120;
                else if (afterActiveCount <= 32)
                    maxPreRec = 60;
                else if (afterActiveCount <= 64)
                    maxPreRec = 60;
                else if (afterActiveCount <= 128)
                    maxPreRec = 30;
            }
            else
            {
                if (afterActiveCount <= 16)
                    maxPreRec = 60;
                else if (afterActiveCount <= 32)
                    maxPreRec = 60;
                else if (afterActiveCount <= 64)
                    maxPreRec = 30;
                else if (afterActiveCount <= 128)
                    maxPreRec = 15;
            }

            return maxPreRec;
        }

        /// <summary>
        /// Lowers each activated camera's five pre-record times to maxPre. Each changed camera goes
        /// to the local storage server in its own request, and then one DEVICE_CHANGED event covers
        /// them all. A remoting failure returns before the event, so cameras already clamped in
        /// memory are not announced. The event is sent even when no camera changed.
        /// </summary>
        private RET_TYPE SetCameraPreRec(uint maxPre, List<Unit> lstCamera)
        {
            List<BaseObj> lstChanged = new List<BaseObj>();
            bool bChanged = false;

            for (int i = 0; i < lstCamera.Count; i++)
            {
                Camera cam = lstCamera[i] as Camera;
                if (cam == null || cam.m_bActivated != (byte)ACTIVATE_STATUS.ACTIVATED)
                    continue;

                if (cam.m_Record.m_nAlarmPreRecTime > maxPre)
                {
                    cam.m_Record.m_nAlarmPreRecTime = maxPre;
                    bChanged = true;
                }
                if (cam.m_Record.m_nMotionPreRecTime > maxPre)
                {
                    cam.m_Record.m_nMotionPreRecTime = maxPre;
                    bChanged = true;
                }
                if (cam.m_Record.m_nVlossPreRecTime > maxPre)
                {
                    cam.m_Record.m_nVlossPreRecTime = maxPre;
                    bChanged = true;
                }
                if (cam.m_Record.m_nIVPreRecTime > maxPre)
                {
                    cam.m_Record.m_nIVPreRecTime = maxPre;
                    bChanged = true;
                }
                if (cam.m_Record.m_nAudioPreRecTime > maxPre)
                {
                    cam.m_Record.m_nAudioPreRecTime = maxPre;
                    bChanged = true;
                }

                // bChanged is reset after each send, so it tracks one camera at a time.
                if (bChanged)
                {
                    lstChanged.Add(cam);

                    // send to local storage server
                    RequestObj reqToLS = new RequestObj();
                    reqToLS.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                    reqToLS.m_nCommand = REQ_TYPE.SET_MONITORING;
                    reqToLS.m_nSubCommand = SUB_REQ_TYPE.SET_CAMERA_RECORD_INFO;
                    reqToLS.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                    reqToLS.m_lstData.Add(cam);
                    if (RequestToRemoting(reqToLS) != RET_TYPE.RET_SUCCESS)
                        return RET_TYPE.RET_FAILURE;

                    bChanged = false;
                }
            }

            if (SendObjectListEvent(lstChanged, EVENT_TYPE.DEVICE_CHANGED, 0,
                    SUB_EVENT_TYPE.SUB_UNIT_STATUS_CHANGED_PRE_RECORD_TIME) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_FAILURE;

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// CMS->MM REQ( CMS->MM->StorageServer ) RES( MM->StorageServer->MM->CMS )
        /// </summary>
        private RET_TYPE UpdateAlarmOutActivate(RequestObj reqObj)
        {
            // Applies the storage's activated alarm-out slot array the way UpdateCameraActivate
            // does for cameras. Here each alarm-out is edited as a copy, no device counts or other
            // settings change, and there is neither a connection check nor an unchanged-array
            // shortcut. Every alarm-out found in a slot, and every newly deactivated one, goes
            // through OnUpdateSimpleUnit and is then forwarded to the storage named in the
            // request.
            List<Unit> lstUnit = new List<Unit>();
            GetUnitListFromObjlist(ref lstUnit, UNIT_TYPE.ALARM_OUT);

            StorageServer storageReq = reqObj.m_lstData[0] as StorageServer;
            if (storageReq == null)
                return RET_TYPE.RET_FAILURE;

            StorageServer update_storage = GetUnitFromObjlist(storageReq.m_nUID) as StorageServer;
            if (update_storage == null)
                return RET_TYPE.RET_FAILURE;
            
            // The stored storage adopts the requested array before the alarm-outs are compared.
            update_storage.m_arrActivatedAlarmOutUID = storageReq.m_arrActivatedAlarmOutUID;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(update_storage);

            List<BaseObj> lstChanged = new List<BaseObj>();
            bool bIsActivate = false;
            for (int i = 0; i < lstUnit.Count; i++)
            {
                AlarmOut new_out = lstUnit[i] as AlarmOut;
                if (new_out == null)
                    continue;

                AlarmOut update_out = new_out.Copy();

                // The same 512-slot scan as for cameras: slot j gives activation index j+1.
                for (int j = 0; j < 512; j++)
                {
                    if (update_out.m_nUID == storageReq.m_arrActivatedAlarmOutUID[j])
                    {
                        if ((update_out.m_bActivated != (byte)ACTIVATE_STATUS.ACTIVATED)
                            || update_out.m_nActivationIndex != (j + 1))
                        {
                            update_out.m_bActivated = (byte)ACTIVATE_STATUS.ACTIVATED;
                            update_out.m_nActivationIndex = j + 1;
                        }
                        bIsActivate = true;
                        lstChanged.Add(update_out);
                        break;
                    }
                }

                if (!bIsActivate && (update_out.m_bActivated == (byte)ACTIVATE_STATUS.ACTIVATED))
                {
                    update_out.m_bActivated = (byte)ACTIVATE_STATUS.DEACTIVATED;
                    update_out.m_nActivationIndex = 0;
                    lstChanged.Add(update_out);
                }

                // Reset per alarm-out, because the flag lives outside the loop.
                bIsActivate = false;
            }

            ////////////////////////////////////////////
            // send Client
            reqObj.m_lstData.AddRange(lstChanged);
            if (OnUpdateSimpleUnit(reqObj) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_FAILURE;

            //---------------
            // send to local storage server
            RequestObj reqToLS = new RequestObj();
            reqToLS.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            reqToLS.m_nCommand = REQ_TYPE.SET_MONITORING;
            reqToLS.m_nSubCommand = SUB_REQ_TYPE.SET_ACTIVATED_ALARMOUT;
            reqToLS.m_nStorageUID = reqObj.m_nStorageUID;
            reqToLS.m_lstData = lstChanged;
            if (RequestToRemoting(reqToLS) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_FAILURE;
            
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Takes the first unit of an event and matches the stored camera by m_byteOID rather than
        /// by UID. It passes the stored and incoming cameras to UpdateCameraWithConnection, with
        /// whether the incoming status has the CONNECTION bit. The incoming unit itself then
        /// replaces the listed one and is announced as DEVICE_CHANGED. A non-camera first element
        /// fails; a camera with no stored match skips the connection step but is still stored and
        /// announced.
        /// </summary>
        private RET_TYPE OnUpdateCameraWithEvent(EventObj eventObj)
        {
            Unit unit = (Unit)eventObj.m_lstData[0];

            Camera new_cam = unit as Camera;
            if (new_cam == null)
                return RET_TYPE.RET_FAILURE;

            Camera cam = GetCameraFromObjlist(new_cam.m_byteOID);
            if (cam != null)
            {
                if ((new_cam.m_nStatus & (int)STATUS.CONNECTION) != (int)STATUS.CONNECTION)
                    UpdateCameraWithConnection(cam, new_cam, false);
                else
                    UpdateCameraWithConnection(cam, new_cam, true);
            }

            if (UpdateUnitToObjlist(unit) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_FAILURE;

            unit.m_nEventType = EVENT_TYPE.DEVICE_CHANGED;

            if (SendObjectEvent(unit, EVENT_TYPE.DEVICE_CHANGED, 0, 0) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_FAILURE;

            return RET_TYPE.RET_SUCCESS;
        }

    }
}
