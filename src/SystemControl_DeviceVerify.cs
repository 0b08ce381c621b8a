/*
 * Handles a MAC-address reconnect, where a new device record and its child units take the place of
 * an existing device family. OnCreateNewMacDevice holds lockSysMan while it checks the new
 * family's camera count and MAC address. If a check fails, it deletes the new device; otherwise
 * UpdateNewDeviceList copies settings from the old family onto the new units. New and old units
 * are paired by type and by an index that GetUnitIndex reads from each unit's OID. After the new
 * units are written to the DB and the object list, old UIDs are replaced by new ones in camera
 * links, the local storage's activated-camera slots, schedules and recording folders. Storage
 * requests are built as RequestObj and sent through RequestToRemoting; two other handlers delete a
 * device by UID, or delete a family from the DB and restart the service.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CommonLib;
using CommonLib.Units;
using CommonLib.Control;
using MSLib;

namespace DllMstrSysMan
{
    partial class SystemControl
    {
        /// <summary>
        /// Handles the reply for a new MAC device. reqObj.m_lstData[0] is the new device, followed
        /// by its child units, and m_nParam2 holds the UID of the existing device. reqObj is
        /// rewritten in place as the response: a DELETE_UNIT_OBJ event with an error code on
        /// failure, or a synchronous CONNECT_MAC_DEVICE event on success.
        /// </summary>
        private void OnCreateNewMacDevice(RequestObj reqObj)
        {
            object lockObj = lockSysMan;

            bool bLock = false;

            try
            {
                // Monitor.Enter with ref bLock sets the flag only once the lock is taken, so the
                // finally block releases only a lock that was acquired.
                Monitor.Enter(lockObj, ref bLock);

                // An upstream failure is passed back as a delete event for the new device, and the
                // failing result code is kept as received.
                if (reqObj.m_nResCode != RES_CODE.SUCCESS)
                {
                    ((Device)reqObj.m_lstData[0]).m_nEventType = EVENT_TYPE.DELETE_UNIT_OBJ;
                    reqObj.m_nCommand = REQ_TYPE.EVENT_RESPONSE;
                    reqObj.m_nSubCommand = SUB_REQ_TYPE.CONNECT_MAC_DEVICE;
                }
                else
                {
                    // Only m_nUID of this placeholder is used, as the key for fetching the
                    // existing family.
                    Device deviceInStorage = new Device();
                    Device deviceInReqObj = reqObj.m_lstData[0] as Device;

                    deviceInStorage.m_nUID = (uint)reqObj.m_nParam2;
                    List<Unit> aOldDeviceFamily = new List<Unit>();
                    // aOldDeviceFamily holds the existing device and its children from the object
                    // list. UpdateNewDeviceList expects its first element to be the Device.
                    GetDeviceFamilyFromObjlist(ref aOldDeviceFamily, deviceInStorage.m_nUID);

                    // Starts as FAIL, so when the first data element is not a Device the request
                    // takes the rejection path.
                    RET_TYPE verifyRet = RET_TYPE.FAIL;
                    if (deviceInReqObj != null)
                    {
                        verifyRet = CheckMACAddrDuplicate(deviceInReqObj);
                    }

                    // Rejects when the camera counts differ or the MAC check failed. Example: an
                    // old family with 4 cameras and a new one with 8 is rejected with
                    // INVALID_RIGHT, unless the MAC check also failed.
                    if(!IsSameCameraCount(reqObj, aOldDeviceFamily) || verifyRet == RET_TYPE.FAIL)
                    {
                        RequestObj deleteReqObj = new RequestObj();
                        // The delete request gets its own sequence ID from the manager, separate
                        // from reqObj's.
                        deleteReqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                        deleteReqObj.m_nCommand = REQ_TYPE.RESPONSE;
                        deleteReqObj.m_nSubCommand = SUB_REQ_TYPE.DELETE_DEVICE;
                        deleteReqObj.m_lstData.Add(reqObj.m_lstData[0]);
                        OutputDebugString(1, null, string.Format("!!!! <CD-2-ERR> Not same camera count - Delete new Device reqSeqID[{0}] !!!!", reqObj.m_nSeqID), null);
                        // The new device is removed before reqObj is turned into the error event.
                        DeleteDevice(deleteReqObj);

                        ((Device)reqObj.m_lstData[0]).m_nEventType = EVENT_TYPE.DELETE_UNIT_OBJ;
                        reqObj.m_nCommand = REQ_TYPE.EVENT_RESPONSE;
                        reqObj.m_nSubCommand = SUB_REQ_TYPE.CONNECT_MAC_DEVICE;
                        // INVALID_RIGHT marks a camera count mismatch alone. When the MAC check
                        // failed, the block below replaces it: DEVICE_MAC_ADDRESS_DUPLICATED when
                        // a device was present, DEVICE_DISCONNECTED when the first element was not
                        // a Device.
                        reqObj.m_nResCode = RES_CODE.INVALID_RIGHT;

                        if (verifyRet == RET_TYPE.FAIL)
                        {
                            if (deviceInReqObj != null)
                                reqObj.m_nResCode = RES_CODE.DEVICE_MAC_ADDRESS_DUPLICATED;
                            else
                                reqObj.m_nResCode = RES_CODE.DEVICE_DISCONNECTED;
                        }

                        return;
                    }
                    else
                    {
                        OutputDebugString(5, null, string.Format("!!!! <CD-2> Disconnect new Device UID[{0}] Name[{1}] reqSeqID[{2}] !!!!", ((Device)reqObj.m_lstData[0]).m_nUID, ((Device)reqObj.m_lstData[0]).m_strName, reqObj.m_nSeqID), null);
                        // The new device is disconnected with DELETE_DEVICE_TRUE before its
                        // children are created and the old references are remapped.
                        DisconnectDevice(reqObj.m_lstData[0] as Device, SUB_REQ_TYPE.DELETE_DEVICE_TRUE);

                        UpdateNewDeviceList(reqObj, aOldDeviceFamily);

                        // The success event is built only when the result code is still SUCCESS
                        // after UpdateNewDeviceList; otherwise reqObj keeps its earlier command
                        // fields.
                        if (reqObj.m_nResCode == RES_CODE.SUCCESS)
                        {
                            reqObj.m_nCommand = REQ_TYPE.EVENT_RESPONSE;
                            reqObj.m_nSubCommand = SUB_REQ_TYPE.CONNECT_MAC_DEVICE;
                            // Marks the response as synchronous, unlike the failure paths, which
                            // leave this flag untouched.
                            reqObj.m_bSyncResponse = true;
                            reqObj.m_nResCode = RES_CODE.SUCCESS;
                        }
                    }
                }
            }
            finally
            {
                if (bLock)
                    Monitor.Exit(lockObj);
            }
        }

        /// <summary>
        /// Appends each request data element through an as-cast, so an element that is not a Unit
        /// is added as null. The target list is not cleared first.
        /// </summary>
        private void GetDeviceFamilyFromReqData(ref List<Unit> aNewDeviceFamily, RequestObj reqObj)
        {
            foreach (BaseObj baseObj in reqObj.m_lstData)
            {
                aNewDeviceFamily.Add(baseObj as Unit);
            }
        }

        /// <summary>
        /// Counts CAMERA-typed units in the whole request data, including the device at index 0,
        /// and in the old family, and returns whether the counts match. Two families with no
        /// cameras compare equal. Each foreach casts every element to Unit.
        /// </summary>
        private bool IsSameCameraCount(RequestObj reqObj, List<Unit> aOldDeviceFamily)
        {
            int newCamCount = 0;
            int oldCamCount = 0;

            foreach(Unit unitData in reqObj.m_lstData)
            {
                if (unitData.m_nType == UNIT_TYPE.CAMERA)
                    newCamCount++;
            }

            foreach(Unit unitData in aOldDeviceFamily)
            {
                if (unitData.m_nType == UNIT_TYPE.CAMERA)
                    oldCamCount++;
            }

            if (newCamCount != oldCamCount)
                return false;

            return true;
        }

        /// <summary>
        /// Carries the old family's settings onto the new units and then writes the results. Units
        /// from index 1 on are handled in list order, and that order decides each video's parent.
        /// The storage request collects the non-camera units here; the cameras are appended later
        /// by UpdateNewCameraAfterCreateUIDS.
        /// </summary>
        private void UpdateNewDeviceList(RequestObj reqObj, List<Unit> aOldDeviceFamily)
        {
            Device aNewDevice = reqObj.m_lstData[0] as Device;
            // Needs both the new Device at index 0 and an old family whose first element is a
            // Device; without either, nothing is created.
            Device aOldDevice = aOldDeviceFamily.Count > 0 ? aOldDeviceFamily[0] as Device : null;
            if (aNewDevice == null || aOldDevice == null)
                return;

            OutputDebugString(5, null, string.Format("!!!! <CD-3> Create DB and Insert ObjList new Device's children UID[{0}] Name[{1}] reqSeqID[{2}] !!!!", aNewDevice.m_nUID, aNewDevice.m_strName, reqObj.m_nSeqID), null);
            UpdateNewDevice(aNewDevice, aOldDevice);

            // The source count is read once from the whole request data and given to every new
            // camera. UpdateNewCamera clears the video sources when it is zero.
            int nCameraVideoSourceCount = GetDeviceVideoSourceCount(reqObj.m_lstData);

            User userAdmin = GetUnitFromObjlist(DEF_NETWORK.DEFAULT_ADMIN_GROUP_UID) as User;
            // Without the admin group object the method stops here, after the new device has
            // already been updated.
            if (userAdmin == null)
                return;

            RequestObj sendToStorageReqObj = new RequestObj();
            sendToStorageReqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            // The request is addressed to the storage named by the new device's parent PID.
            sendToStorageReqObj.m_nStorageUID = aNewDevice.m_nParentPID;
            sendToStorageReqObj.m_nCommand = REQ_TYPE.REQUEST;
            sendToStorageReqObj.m_nSubCommand = SUB_REQ_TYPE.UPDATE_DEVICE;
            sendToStorageReqObj.m_nParam = 22; // Update new Device To Storage

            // Parent for video units. It holds the UID of the most recently created camera in the
            // loop, so each video must follow its camera in m_lstData; a video that comes before
            // any camera gets parent 0.
            uint nParentPID = 0; //m_NewDevice pid is 0
            // Index 0 is the device itself, already handled by UpdateNewDevice.
            for (int i = 1; i < reqObj.m_lstData.Count; i++)
            {
                Unit aNewUnit = reqObj.m_lstData[i] as Unit;

                if (aNewUnit == null)
                    continue;

                // Every child is marked EXIST, whether or not an old counterpart is found.
                aNewUnit.SetUnitStatus(UNIT_STATUS.EXIST);

                if (aNewUnit.m_nType == UNIT_TYPE.CAMERA)
                {
                    Camera aNewCam = aNewUnit as Camera;
                    // The old counterpart is the old camera with the same OID index. Without one,
                    // the new camera keeps its own settings and parent.
                    Camera aOldCam = GetUnitFromDeviceFamily(aOldDeviceFamily, UNIT_TYPE.CAMERA, GetUnitIndex(aNewCam, aNewCam.m_byteOID)) as Camera;
                    if (aNewCam != null && aOldCam != null)
                    {
                        aNewCam.m_nParentPID = aNewDevice.m_nUID;
                        aNewCam.m_nVideoSourceCount = nCameraVideoSourceCount;
                        UpdateNewCamera(ref aNewCam, aOldCam);
                    }
                    // The record failure status is reset for each new camera, matched or not.
                    aNewCam.SetRecordFailStatus(RECORD_SUB_FAIL.NONE);
                }
                else if (aNewUnit.m_nType == UNIT_TYPE.ALARM_IN)
                {
                    AlarmIn aNewAlarm = aNewUnit as AlarmIn;
                    AlarmIn aOldAlarm = GetUnitFromDeviceFamily(aOldDeviceFamily, UNIT_TYPE.ALARM_IN, GetUnitIndex(aNewAlarm, aNewAlarm.m_byteOID)) as AlarmIn;
                    if (aNewAlarm != null && aOldAlarm != null)
                    {
                        aNewAlarm.m_nParentPID = aNewDevice.m_nUID;
                        UpdateNewAlarmIn(ref aNewAlarm, aOldAlarm);
                    }
                }
                else if (aNewUnit.m_nType == UNIT_TYPE.ALARM_OUT)
                {
                    AlarmOut aNewAlarmOut = aNewUnit as AlarmOut;
                    AlarmOut aOldAlarmOut = GetUnitFromDeviceFamily(aOldDeviceFamily, UNIT_TYPE.ALARM_OUT, GetUnitIndex(aNewAlarmOut, aNewAlarmOut.m_byteOID)) as AlarmOut;
                    if (aNewAlarmOut != null && aOldAlarmOut != null)
                    {
                        aNewAlarmOut.m_nParentPID = aNewDevice.m_nUID;
                        UpdateNewAlarmOut(ref aNewAlarmOut, aOldAlarmOut);
                    }
                }
                else if (aNewUnit.m_nType == UNIT_TYPE.VIDEO)
                {
                    Video aNewVideo = aNewUnit as Video;
                    Video aOldVideo = GetUnitFromDeviceFamily(aOldDeviceFamily, UNIT_TYPE.VIDEO, GetUnitIndex(aNewVideo, aNewVideo.m_byteOID)) as Video;
                    if (aNewVideo != null && aOldVideo != null)
                    {
                        // Videos are parented to the preceding camera's UID, not to the device.
                        aNewVideo.m_nParentPID = nParentPID;
                        UpdateNewVideo(ref aNewVideo, aOldVideo);
                    }
                }

                // The unit is written to the DB and then inserted into the object list. The m_nUID
                // read after these calls becomes the parent for the videos that follow a camera.
                CreateUnitToDB(ref aNewUnit);
                InsertUnitToObjlist(aNewUnit);
                // Cameras are kept out of the storage request here, because
                // UpdateNewCameraAfterCreateUIDS adds them after their link UIDs are remapped. The
                // storage therefore receives non-camera units first and cameras last.
                if (aNewUnit.m_nType == UNIT_TYPE.CAMERA)
                {
                    nParentPID = aNewUnit.m_nUID;
                }

                //send to Storage
                if (aNewUnit.m_nType != UNIT_TYPE.CAMERA)
                    sendToStorageReqObj.m_lstData.Add(aNewUnit);
            }

            List<Unit> aNewDeviceFamily = new List<Unit>();
            // Re-reads the new family from the object list so the units carry the UIDs just
            // assigned.
            GetDeviceFamilyFromObjlist(ref aNewDeviceFamily, aNewDevice.m_nUID);
            UpdateNewCameraAfterCreateUIDS(aNewDeviceFamily, aOldDeviceFamily, ref sendToStorageReqObj); // update m_nVideoSourceUIDs, m_lstLinkedAlarmInUIDs
            // Sent only after the cameras have been appended.
            RequestToRemoting(sendToStorageReqObj);

            OutputDebugString(5, null, string.Format("!!!! <CD-4> Update new Device linked objs UID[{0}] Name[{1}] reqSeqID[{2}] !!!!", aNewDevice.m_nUID, aNewDevice.m_strName, reqObj.m_nSeqID), null);
            // The admin group user is saved to the DB without changes made in this method.
            UpdateUnitToDB(userAdmin);
            // Activated-camera slots, schedules and recording folders are remapped only after the
            // new family exists in the object list, since each step looks up new cameras by index
            // there.
            UpdateStorageActivatedCamInfo(aNewDeviceFamily, aOldDeviceFamily);
            UpdateSchedulelinkedCamInfo(aNewDeviceFamily, aOldDeviceFamily);

            OutputDebugString(5, null, string.Format("!!!! <CD-5> UpdateRecordingFolders UID[{0}] Name[{1}] reqSeqID[{2}] !!!!", aNewDevice.m_nUID, aNewDevice.m_strName, reqObj.m_nSeqID), null);
            UpdateRecordingFolders(aNewDeviceFamily, aOldDeviceFamily);
        }

        /// <summary>
        /// Deletes the device whose UID is in resObj.m_nParam through DeleteDevice, with
        /// DELETE_DEVICE_TRUE as the parameter and the local storage as the target. Returns SUCCESS
        /// without checking whether the lookup found the unit or whether the delete worked.
        /// </summary>
        private RET_TYPE OnUpdateDeviceMACAddress(RequestObj resObj)
        {
            OutputDebugString(5, null, string.Format("!!!! <CD-6> OnUpdateDeviceMACAddress-DeleteDevice to Storage UID[{0}] reqSeqID[{1}] !!!!", resObj.m_nParam, resObj.m_nSeqID), null);
            Unit aDevice = GetUnitFromObjlist((uint)resObj.m_nParam);

            RequestObj deleteReqObj = new RequestObj();
            deleteReqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            deleteReqObj.m_nCommand = REQ_TYPE.RESPONSE;
            deleteReqObj.m_nSubCommand = SUB_REQ_TYPE.DELETE_DEVICE;
            deleteReqObj.m_nParam = (int)SUB_REQ_TYPE.DELETE_DEVICE_TRUE;
            deleteReqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            deleteReqObj.m_lstData.Add(aDevice);
            DeleteDevice(deleteReqObj);

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Uses the first data element as the device. It fails only when that element is not a
        /// Unit; otherwise it removes the device's family from the DB and restarts the service, in
        /// that order.
        /// </summary>
        private RET_TYPE OnDeleteDeviceMACAddress(RequestObj resObj)
        {
            Unit aDevice = resObj.m_lstData[0] as Unit;
            if (aDevice == null)
                return RET_TYPE.FAIL;

            DeleteDeviceFamilyFromDB(aDevice);

            OutputDebugString(5, null, string.Format("!!!! <CD-7> OnDeleteDeviceMACAddress-RestartService UID[{0}] reqSeqID[{1}] !!!!", resObj.m_nParam, resObj.m_nSeqID), null);
            RestartService();

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Marks the new device as existing and gives it the old device's activated-camera count.
        /// The object list update happens under lockObjList, and the DB write follows after the
        /// lock is released.
        /// </summary>
        private void UpdateNewDevice(Device newDevice, Device oldDevice)  // Update alarmInfo
        {
            object lockObj = lockObjList;

            bool bLock = false;

            try
            {
                Monitor.Enter(lockObj, ref bLock);

                newDevice.SetUnitStatus(UNIT_STATUS.EXIST);
                newDevice.m_nActivateCameraCount = oldDevice.m_nActivateCameraCount;                
                UpdateUnitToObjlist(newDevice);
            }
            finally
            {
                if (bLock)
                    Monitor.Exit(lockObj);
            }

            UpdateUnitToDB(newDevice);
        }

        /// <summary>
        /// Depth is set to 2 whether or not an old camera is given. With zero video sources, all
        /// five source selectors become NONE; otherwise they are copied from the old camera when
        /// one exists. With an old camera, power, covert and normal stream settings get fixed
        /// values, while activation, event, record, archive and encryption settings are copied.
        /// </summary>
        private void UpdateNewCamera(ref Camera newCamera, Camera oldCamera) // Update alarmInfo
        {
            newCamera.m_nDepthP = 2;

            if (newCamera.m_nVideoSourceCount == 0) // no video setting
            {
                newCamera.m_LiveVideoSource = VIDEO_SOURCE.NONE;
                newCamera.m_LiveVideoSource2 = VIDEO_SOURCE.NONE;
                newCamera.m_RecordVideoSource = VIDEO_SOURCE.NONE;
                newCamera.m_RecordVideoSource2 = VIDEO_SOURCE.NONE;
                newCamera.m_MobileVideoSource = VIDEO_SOURCE.NONE;
            }
            else
            {
                if (oldCamera != null)
                {
                    newCamera.m_LiveVideoSource = oldCamera.m_LiveVideoSource;
                    newCamera.m_LiveVideoSource2 = oldCamera.m_LiveVideoSource2;
                    newCamera.m_RecordVideoSource = oldCamera.m_RecordVideoSource;
                    newCamera.m_RecordVideoSource2 = oldCamera.m_RecordVideoSource2;
                    newCamera.m_MobileVideoSource = oldCamera.m_MobileVideoSource;
                }
            }
            

            if (oldCamera != null)
            {
                newCamera.m_bActivated = oldCamera.m_bActivated;
                // The copied activation index is what UpdateStorageActivatedCamInfo compares
                // against each slot position plus one.
                newCamera.m_nActivationIndex = oldCamera.m_nActivationIndex;
                // Video and audio power are set ON and covert mode is set to 0, not copied.
                newCamera.m_bVideoOn = PowerStatus.ON;
                newCamera.m_bAudioOn = PowerStatus.ON;
                newCamera.m_bCovert = 0;
                newCamera.m_bAudioRecOn = oldCamera.m_bAudioRecOn;

                newCamera.m_nCurrentMonitoringLiveVSource = oldCamera.m_nCurrentMonitoringLiveVSource;
                // The normal stream always gets this resolution and quality at 30 fps.
                newCamera.m_NormalCamResolution = CAMERA_RESOLUTION._FRAME;
                newCamera.m_NormalCamQuality = CAMERA_QUALITY._SUPER;
                newCamera.m_NormalCamFrameRate = 30;
                newCamera.m_nEventDuration = oldCamera.m_nEventDuration;
                newCamera.m_nEventRecordingProfileOn = oldCamera.m_nEventRecordingProfileOn;

                // Record settings are copied field by field; a field of m_Record that is not
                // listed keeps the new camera's value.
                newCamera.m_Record.m_nScheduleUID = oldCamera.m_Record.m_nScheduleUID;
                newCamera.m_Record.m_nRecType = oldCamera.m_Record.m_nRecType;
                newCamera.m_Record.m_nMotionPreRecTime = oldCamera.m_Record.m_nMotionPreRecTime;
                newCamera.m_Record.m_nMotionPostRecTime = oldCamera.m_Record.m_nMotionPostRecTime;
                newCamera.m_Record.m_nAlarmPreRecTime = oldCamera.m_Record.m_nAlarmPreRecTime;
                newCamera.m_Record.m_nAlarmPostRecTime = oldCamera.m_Record.m_nAlarmPostRecTime;
                newCamera.m_Record.m_nVlossPreRecTime = oldCamera.m_Record.m_nVlossPreRecTime;
                newCamera.m_Record.m_nVlossPostRecTime = oldCamera.m_Record.m_nVlossPostRecTime;
                newCamera.m_Record.m_nIVPreRecTime = oldCamera.m_Record.m_nIVPreRecTime;
                newCamera.m_Record.m_nIVPostRecTime = oldCamera.m_Record.m_nIVPostRecTime;
                newCamera.m_Record.m_nAudioPreRecTime = oldCamera.m_Record.m_nAudioPreRecTime;
                newCamera.m_Record.m_nAudioPostRecTime = oldCamera.m_Record.m_nAudioPostRecTime;
                newCamera.m_Record.m_NormalRecFrameType = oldCamera.m_Record.m_NormalRecFrameType;
                newCamera.m_Record.m_NormalRecFPS = oldCamera.m_Record.m_NormalRecFPS;
                newCamera.m_Record.m_EventRecFrameType = oldCamera.m_Record.m_EventRecFrameType;
                newCamera.m_Record.m_EventRecFPS = oldCamera.m_Record.m_EventRecFPS;
                newCamera.m_Record.m_NormalMaxRecFrameType = oldCamera.m_Record.m_NormalMaxRecFrameType;
                newCamera.m_Record.m_NormalMaxRecFPS = oldCamera.m_Record.m_NormalMaxRecFPS;
                newCamera.m_Record.m_EventMaxRecFrameType = oldCamera.m_Record.m_EventMaxRecFrameType;
                newCamera.m_Record.m_EventMaxRecFPS = oldCamera.m_Record.m_EventMaxRecFPS;
                newCamera.m_Record.m_RecDisk = oldCamera.m_Record.m_RecDisk;

                newCamera.m_Record.m_CurrRecDisk = oldCamera.m_Record.m_CurrRecDisk;
                // Bandwidth is recomputed for the copied disk, not copied, so it must come after
                // the disk assignment.
                newCamera.m_Record.m_nCurrRecDiskWriteBandwidth = GetDiskWriteBandwidth(newCamera.m_Record.m_CurrRecDisk);
                
                newCamera.m_Record.m_nAutoRemoveDay = oldCamera.m_Record.m_nAutoRemoveDay;
                newCamera.m_Record.m_RemovedRecDisk = oldCamera.m_Record.m_RemovedRecDisk;
                newCamera.m_Record.m_nRemovedScheduleUID = oldCamera.m_Record.m_nRemovedScheduleUID;

                newCamera.m_Archive.m_ArchiveDisk = oldCamera.m_Archive.m_ArchiveDisk;

                newCamera.m_bAutoRecoveryBackupOn = oldCamera.m_bAutoRecoveryBackupOn;

                newCamera.m_bUseVA = oldCamera.m_bUseVA;
                newCamera.m_bRecEncryptOn = oldCamera.m_bRecEncryptOn;
            }
        }

        /// <summary>
        /// Runs after the new units have UIDs. Each new camera that has an old camera with the same
        /// OID index gets its five video source UIDs and its linked alarm-in list rewritten to
        /// point at the new units with the same index. The camera is then saved to the object list
        /// and the DB and appended to reqObject. New cameras with no old match are skipped and not
        /// added to the request.
        /// </summary>
        private void UpdateNewCameraAfterCreateUIDS(List<Unit> aNewDeviceFamily, List<Unit> aOldDeviceFamily, ref RequestObj reqObject)
        {
            for (int i = 0; i < aNewDeviceFamily.Count; i++)
            {
                if (aNewDeviceFamily[i].m_nType == UNIT_TYPE.CAMERA)
                {
                    Camera newCam = aNewDeviceFamily[i] as Camera;
                    if (newCam == null)
                        continue;

                    // Old cameras are matched by the index at OID characters 14–15.
                    Camera oldCam = GetUnitFromDeviceFamily(aOldDeviceFamily, UNIT_TYPE.CAMERA, GetUnitIndex(newCam, newCam.m_byteOID)) as Camera;
                    if (oldCam == null)
                        continue;

                    //update m_nVideoSourceUID
                    Video liveVideo = GetUnitFromObjlist(oldCam.m_nLiveVideoSourceUID) as Video;
                    // The old source UID is resolved through the object list to find the old
                    // video's index. If that video, or a new video with the same index, is not
                    // found, the field keeps its current value.
                    if (liveVideo != null)
                    {
                        Unit findVideo = GetUnitFromDeviceFamily(aNewDeviceFamily, UNIT_TYPE.VIDEO, GetUnitIndex(liveVideo, liveVideo.m_byteOID));
                        if (findVideo != null)
                            newCam.m_nLiveVideoSourceUID = findVideo.m_nUID;
                    }

                    Video liveVideo2 = GetUnitFromObjlist(oldCam.m_nLiveVideoSource2UID) as Video;
                    if (liveVideo2 != null)
                    {
                        Unit findVideo = GetUnitFromDeviceFamily(aNewDeviceFamily, UNIT_TYPE.VIDEO, GetUnitIndex(liveVideo2, liveVideo2.m_byteOID));
                        if (findVideo != null)
                            newCam.m_nLiveVideoSource2UID = findVideo.m_nUID;
                    }

                    Video recordVideo = GetUnitFromObjlist(oldCam.m_nRecordVideoSourceUID) as Video;
                    if (recordVideo != null)
                    {
                        Unit findVideo = GetUnitFromDeviceFamily(aNewDeviceFamily, UNIT_TYPE.VIDEO, GetUnitIndex(recordVideo, recordVideo.m_byteOID));
                        if (findVideo != null)
                            newCam.m_nRecordVideoSourceUID = findVideo.m_nUID;
                    }

                    Video recordVideo2 = GetUnitFromObjlist(oldCam.m_nRecordVideoSource2UID) as Video;
                    if (recordVideo2 != null)
                    {
                        Unit findVideo = GetUnitFromDeviceFamily(aNewDeviceFamily, UNIT_TYPE.VIDEO, GetUnitIndex(recordVideo2, recordVideo2.m_byteOID));
                        if (findVideo != null)
                            newCam.m_nRecordVideoSource2UID = findVideo.m_nUID;
                    }

                    Video mobileVideo = GetUnitFromObjlist(oldCam.m_nMobileVideoSourceUID) as Video;
                    if (mobileVideo != null)
                    {
                        Unit findVideo = GetUnitFromDeviceFamily(aNewDeviceFamily, UNIT_TYPE.VIDEO, GetUnitIndex(mobileVideo, mobileVideo.m_byteOID));
                        if (findVideo != null)
                            newCam.m_nMobileVideoSourceUID = findVideo.m_nUID;
                    }

                    //update m_lstLinkedAlarmInUID
                    newCam.m_lstLinkedAlarmInUID.Clear();
                    // The list was cleared just before this loop, so links whose alarm-in has no
                    // new counterpart are dropped. Example: old links to alarm-ins with indexes 1
                    // and 3, and only index 1 in the new family, leave one UID.
                    foreach (uint linkedAlarmInUID in oldCam.m_lstLinkedAlarmInUID)
                    {
                        AlarmIn linkedAlarmIn = GetUnitFromObjlist(linkedAlarmInUID) as AlarmIn;
                        if (linkedAlarmIn != null)
                        {
                            Unit findAlarmIn = GetUnitFromDeviceFamily(aNewDeviceFamily, UNIT_TYPE.ALARM_IN, GetUnitIndex(linkedAlarmIn, linkedAlarmIn.m_byteOID));
                            if (findAlarmIn != null)
                                newCam.m_lstLinkedAlarmInUID.Add(findAlarmIn.m_nUID);
                        }
                    }

                    UpdateUnitToObjlist(newCam);
                    UpdateUnitToDB(newCam);
                    // Cameras reach the storage request only here, after the storage request's
                    // non-camera units were added.
                    reqObject.m_lstData.Add(newCam);
                }
            }
        }

        /// <summary>
        /// For each old camera UID found in the local storage's activated-camera array, writes into
        /// that slot the UID of the new camera whose activation index equals the slot position plus
        /// one. Example: an old camera UID in slot 2 is replaced by the new camera with
        /// m_nActivationIndex 3.
        /// </summary>
        private void UpdateStorageActivatedCamInfo(List<Unit> aNewDeviceFamily, List<Unit> aOldDeviceFamily)
        {
            StorageServer localStorage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (localStorage == null)
                return;

            foreach (Unit oldUnitData in aOldDeviceFamily)
            {
                if (oldUnitData.m_nType != UNIT_TYPE.CAMERA)
                    continue;

                for (int i = 0; i < localStorage.m_arrActivatedCamUID.Length; i++)
                {
                    if (oldUnitData.m_nUID == localStorage.m_arrActivatedCamUID[i])
                    {
                        foreach (Unit actCam in aNewDeviceFamily)
                        {
                            if (actCam.m_nType == UNIT_TYPE.CAMERA && ((Camera)actCam).m_nActivationIndex == (i + 1))
                            {
                                localStorage.m_arrActivatedCamUID[i] = actCam.m_nUID;
                                OutputDebugString(2, "UpdateStorageActivatedCamInfo-OnCreateNewMacDevice", string.Format("$$$$$$ Activate index[{0}] camera UID[{1}] $$$$$", i, actCam.m_nUID), null);
                            }
                        }
                    }
                }
            }

            // Only the object list copy of the storage is updated here; no DB write or storage
            // request is made.
            UpdateUnitToObjlist(localStorage);
        }

        /// <summary>
        /// Sends the storage object as an UPDATE_STORAGE event to the local storage, and returns
        /// FAIL when RequestToRemoting does not succeed.
        /// </summary>
        private RET_TYPE UpdateStorageToStorage(StorageServer aStorage)
        {
            RequestObj reqObj = new RequestObj();
            reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            reqObj.m_nCommand = REQ_TYPE.EVENT_RESPONSE;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.UPDATE_STORAGE;
            reqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            reqObj.m_lstData.Add(aStorage);

            if (RequestToRemoting(reqObj) != RET_TYPE.SUCCESS)
                return RET_TYPE.FAIL;

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// In each schedule's camera list, replaces every old camera UID with the UID of the new
        /// camera that has the same OID index; entries without a match keep the old UID. Every
        /// schedule is written to the object list and the DB, even when nothing changed.
        /// </summary>
        private void UpdateSchedulelinkedCamInfo(List<Unit> aNewDeviceFamily, List<Unit> aOldDeviceFamily)
        {
            List<Unit> schedules = new List<Unit>();
            GetUnitListFromObjlist(ref schedules, UNIT_TYPE.SCHEDULE);

            for (int i = 0; i < schedules.Count; i++)
            {
                ScheduleRecord schedule = schedules[i] as ScheduleRecord;
                if (schedule == null)
                    continue;

                foreach (Unit oldUnitData in aOldDeviceFamily)
                {
                    if (oldUnitData.m_nType != UNIT_TYPE.CAMERA)
                        continue;

                    for (int j = 0; j < schedule.m_lstCameraUID.Count; j++)
                    {
                        if (oldUnitData.m_nUID == schedule.m_lstCameraUID[j])
                        {
                            // The index comes from the old camera's OID, so new and old cameras
                            // pair up the same way as in UpdateNewCameraAfterCreateUIDS.
                            Unit linkedCam = GetUnitFromDeviceFamily(aNewDeviceFamily, UNIT_TYPE.CAMERA, GetUnitIndex(oldUnitData, ((Camera)oldUnitData).m_byteOID));
                            if (linkedCam != null)
                                schedule.m_lstCameraUID[j] = linkedCam.m_nUID;
                        }
                    }
                }

                UpdateUnitToObjlist(schedule);
                UpdateUnitToDB(schedule);
            }
        }

        /// <summary>
        /// Sends the schedule as a MODIFY_SCHEDECULE event to the local storage, and returns FAIL
        /// when RequestToRemoting does not succeed.
        /// </summary>
        private RET_TYPE UpdateScheduleToStorage(ScheduleRecord aSchedule)
        {
            RequestObj reqObj = new RequestObj();
            reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            reqObj.m_nCommand = REQ_TYPE.EVENT_RESPONSE;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.MODIFY_SCHEDECULE;
            reqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            reqObj.m_lstData.Add(aSchedule);

            if (RequestToRemoting(reqObj) != RET_TYPE.SUCCESS)
                return RET_TYPE.FAIL;

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Walks the old family in list order and sends one UPDATE_RECORDING_FOLDER request per old
        /// camera to the local storage.
        /// </summary>
        private void UpdateRecordingFolders(List<Unit> aNewDeviceFamily, List<Unit> aOldDeviceFamily)
        {
            uint currentDiskUID = 0;
            foreach (Unit oldUnitData in aOldDeviceFamily)
            {
                if(oldUnitData.m_nType == UNIT_TYPE.STORAGE || oldUnitData.m_nType == UNIT_TYPE.DISK 
                    || oldUnitData.m_nType == UNIT_TYPE.USER || oldUnitData.m_nType == UNIT_TYPE.USERGROUP
                    || oldUnitData.m_nType == UNIT_TYPE.CUSTOMER)
                {
                    // This UID is used for every later camera until another unit of these types
                    // appears. Cameras that come before any such unit send 0.
                    currentDiskUID = oldUnitData.m_nUID;
                }
                else if (oldUnitData.m_nType == UNIT_TYPE.CAMERA)
                {
                    // The new counterpart is looked up by the old camera's OID index and may be
                    // null.
                    Unit newCamera = GetUnitFromDeviceFamily(aNewDeviceFamily, UNIT_TYPE.CAMERA, GetUnitIndex(oldUnitData, ((Camera)oldUnitData).m_byteOID));
                    RequestObj reqObjRemoting = new RequestObj();
                    reqObjRemoting.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                    reqObjRemoting.m_nCommand = REQ_TYPE.EVENT_RESPONSE;
                    reqObjRemoting.m_nSubCommand = SUB_REQ_TYPE.UPDATE_RECORDING_FOLDER;
                    reqObjRemoting.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                    reqObjRemoting.m_nParam = (int)currentDiskUID;
                    reqObjRemoting.m_lstData.Add(oldUnitData);
                    // The data holds the old camera first and then the new one; m_nParam carries
                    // the tracked UID.
                    reqObjRemoting.m_lstData.Add(newCamera);
                    // The first failed send ends the walk, and the remaining cameras get no
                    // request.
                    if (RequestToRemoting(reqObjRemoting) != RET_TYPE.SUCCESS)
                        return;
                }
            }
        }

        /// <summary>
        /// Sets depth 2 and, when an old alarm-in is given, copies its m_nParam and m_nPreset.
        /// </summary>
        private void UpdateNewAlarmIn(ref AlarmIn newAlarmIn, AlarmIn oldAlarmIn) // Update alarmInfo
        {
            newAlarmIn.m_nDepthP = 2;
            if (oldAlarmIn != null)
            {
                newAlarmIn.m_nParam = oldAlarmIn.m_nParam;
                newAlarmIn.m_nPreset = oldAlarmIn.m_nPreset;
            }
        }

        /// <summary>
        /// Only sets depth 2; the old alarm-out is not read.
        /// </summary>
        private void UpdateNewAlarmOut(ref AlarmOut newAlarmOut, AlarmOut oldAlarmOut) // Update alarmInfo
        {
            newAlarmOut.m_nDepthP = 2;
        }

        /// <summary>
        /// Only sets depth 3; the old video is not read.
        /// </summary>
        private void UpdateNewVideo(ref Video newVideo, Video oldVideo) // Update alarmInfo
        {
            newVideo.m_nDepthP = 3;
        }


        /// <summary>
        /// Converts the OID bytes to a string and parses two of its characters as hexadecimal.
        /// Cameras and unlisted types use characters 14–15; videos and alarms use characters 16–17.
        /// Example: if characters 14–15 of a camera OID are "0C", the result is 12. Substring
        /// throws when the string is too short, and Convert.ToInt32 throws on characters that are
        /// not hex.
        /// </summary>
        private int GetUnitIndex(Unit unit, byte[] byteOID)
        {
            string oid = "";
            NVRUtil.ConvertbyteOIDTostrOID(ref oid, byteOID);

            switch (unit.m_nType)
            {
                case UNIT_TYPE.CAMERA:
                    return Convert.ToInt32(oid.Substring(14, 2), 16);
                case UNIT_TYPE.VIDEO:
                case UNIT_TYPE.ALARM_IN:
                case UNIT_TYPE.ALARM_OUT:
                    // Video, alarm-in and alarm-out share these two characters, so an index is
                    // only unique within one unit type; callers always pass the type to
                    // GetUnitFromDeviceFamily together with the index.
                    return Convert.ToInt32(oid.Substring(16, 2), 16);
                default:
                    return Convert.ToInt32(oid.Substring(14, 2), 16);
            }
        }

    }
}
