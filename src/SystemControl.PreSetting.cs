/*
 * Prepares device and camera updates, applies them to the shared object list and sends them to
 * storage through RequestToRemoting. Request handlers read the request's first item, look up the
 * stored unit by UID, build a changed copy and rewrite the request's data, command or storage UID
 * before sending. The MAC handler edits OIDs in place under lockObjList and restores saved copies
 * if sending fails. Response and event handlers match incoming units by OID, keep locally held
 * names and descriptions, write the units back and raise EVT_UPDATE_DEVICE events.
 */
using System;
using System.Collections.Generic;
using CommonLib;
using CommonLib.Units;
using CommonLib.Control;
using System.Diagnostics;

namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        #region Pre Related methods

        /// <summary>
        /// Finds a unit of the given type in a device family whose OID carries the channel given by
        /// index. The OID bytes are turned into text, and two characters are compared with index
        /// written as two uppercase hex digits, e.g. index 10 gives "0A". The first match is
        /// returned. Null is returned when nothing matches or the type is not camera, video,
        /// alarm-in or alarm-out.
        /// </summary>
        private Unit GetUnitFromDeviceFamily(List<Unit> aDeviceFamily, UNIT_TYPE type, int index)
        {
            string checkIndex = String.Format("{0:X2}", index);
            foreach (Unit checkUnit in aDeviceFamily)
            {
                if (checkUnit.m_nType == type)
                {
                    if (checkUnit.m_nType == UNIT_TYPE.CAMERA)
                    {
                        string checkOID = "";
                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, ((Camera)checkUnit).m_byteOID);
                        // Camera OIDs hold the channel at characters 14 and 15 of the text form,
                        // while video and alarm units hold it at 16 and 17.
                        string checkChannel = checkOID.Substring(14, 2);

                        if (checkChannel == checkIndex)
                            return checkUnit;
                    }
                    else if (checkUnit.m_nType == UNIT_TYPE.VIDEO)
                    {
                        string checkOID = "";
                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, ((Video)checkUnit).m_byteOID);
                        string checkChannel = checkOID.Substring(16, 2);

                        if (checkChannel == checkIndex)
                            return checkUnit;
                    }
                    else if (checkUnit.m_nType == UNIT_TYPE.ALARM_IN)
                    {
                        string checkOID = "";
                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, ((AlarmIn)checkUnit).m_byteOID);
                        string checkChannel = checkOID.Substring(16, 2);

                        if (checkChannel == checkIndex)
                            return checkUnit;
                    }
                    else if (checkUnit.m_nType == UNIT_TYPE.ALARM_OUT)
                    {
                        string checkOID = "";
                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, ((AlarmOut)checkUnit).m_byteOID);
                        string checkChannel = checkOID.Substring(16, 2);

                        if (checkChannel == checkIndex)
                            return checkUnit;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Changes a device's MAC and replaces the old MAC with the new one inside the OIDs of the
        /// device and its physical children, then sends the whole family to storage in one request.
        /// The request's first item must be the edited Device. An unknown UID returns an error
        /// before anything changes.
        /// </summary>
        private RET_TYPE UpdateDeviceMACAddress(RequestObj reqObj)
        {
            Device device = reqObj.m_lstData[0] as Device;
            if (device == null)
                return RET_TYPE.RET_ERROR;

            Device checkDevice = GetUnitFromObjlist(device.m_nUID) as Device;
            if (checkDevice == null)
                return RET_TYPE.RET_ERROR;

            // Both MACs are put in one form, colons removed and upper case, e.g. "ab:cd" becomes
            // "ABCD", because the OID text is searched for the old value in that form.
            string newMAC = device.m_strMACAddress;
            newMAC = newMAC.Replace(":", "");
            newMAC = newMAC.ToUpper();

            string oldMAC = checkDevice.m_strMACAddress;
            oldMAC = oldMAC.Replace(":", "");
            oldMAC = oldMAC.ToUpper();

            // The stored device keeps the MAC exactly as the request wrote it. Only the OIDs use
            // the normalized form. A copy of the device as stored is put back if the storage
            // cannot be asked.
            Device storedDevice = checkDevice.Copy();
            checkDevice.m_strMACAddress = device.m_strMACAddress;

            // The request's data is rebuilt as the stored device followed by its physical
            // children, so storage receives every rewritten OID and not only the edited device.
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(checkDevice);

            List<Unit> dfLst = new List<Unit>();
            GetPhysicalChildFromObjlist(ref dfLst, checkDevice.m_nUID);
            // Children are deep-copied before their OIDs change so that a failed send can put the
            // previous values back. The device itself was saved with Copy above.
            List<Unit> lstStoredChild = (List<Unit>)ObjectCopier.DeepCopy(dfLst);

            foreach (Unit item in dfLst)
                reqObj.m_lstData.Add(item);

            lock (lockObjList)
            {
                // A device stored without a MAC has none in its OIDs, so nothing is rewritten.
                for (int i = 0; oldMAC.Length > 0 && i < reqObj.m_lstData.Count; i++)
                {
                    // Units are handled by type because each subclass holds its own OID field, and
                    // units of other types keep their OID. The OID is turned into text, every
                    // occurrence of the old MAC is replaced, and the result is written back into
                    // the same field as bytes.
                    Unit aUnit = reqObj.m_lstData[i] as Unit;
                    string checkOID = "";
                    if ((aUnit.m_nType == UNIT_TYPE.DEVICE) || (aUnit.m_nType == UNIT_TYPE.DVR) || (aUnit.m_nType == UNIT_TYPE.DVR_CHANNEL) || (aUnit.m_nType == UNIT_TYPE.DEVICE_MONITORING_SERVER))
                    {
                        Device dev = aUnit as Device;
                        if (dev == null)
                            continue;
                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, dev.m_byteOID);
                        checkOID = checkOID.Replace(oldMAC, newMAC);
                        NVRUtil.ConvertstrOIDTbyteOID(ref dev.m_byteOID, checkOID);
                    }
                    else if (aUnit.m_nType == UNIT_TYPE.CAMERA)
                    {
                        Camera camera = aUnit as Camera;
                        if (camera == null)
                            continue;
                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, camera.m_byteOID);
                        checkOID = checkOID.Replace(oldMAC, newMAC);
                        NVRUtil.ConvertstrOIDTbyteOID(ref camera.m_byteOID, checkOID);
                    }
                    else if (aUnit.m_nType == UNIT_TYPE.ALARM_IN)
                    {
                        AlarmIn alarmIn = aUnit as AlarmIn;
                        if (alarmIn == null)
                            continue;
                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, alarmIn.m_byteOID);
                        checkOID = checkOID.Replace(oldMAC, newMAC);
                        NVRUtil.ConvertstrOIDTbyteOID(ref alarmIn.m_byteOID, checkOID);
                    }
                    else if (aUnit.m_nType == UNIT_TYPE.ALARM_OUT)
                    {
                        AlarmOut alarmOut = aUnit as AlarmOut;
                        if (alarmOut == null)
                            continue;
                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, alarmOut.m_byteOID);
                        checkOID = checkOID.Replace(oldMAC, newMAC);
                        NVRUtil.ConvertstrOIDTbyteOID(ref alarmOut.m_byteOID, checkOID);
                    }
                    else if (aUnit.m_nType == UNIT_TYPE.VIDEO)
                    {
                        Video video = aUnit as Video;
                        if (video == null)
                            continue;
                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, video.m_byteOID);
                        checkOID = checkOID.Replace(oldMAC, newMAC);
                        NVRUtil.ConvertstrOIDTbyteOID(ref video.m_byteOID, checkOID);
                    }
                }
            }
            // Sending happens outside the lock. On failure the saved copies replace the rewritten
            // units in the object list.
            if (RequestToRemoting(reqObj) != RET_TYPE.RET_SUCCESS)
            {
                // The storage was not asked, so the device and its family get back what they held.
                UpdateUnitToObjlist(storedDevice);
                foreach (Unit item in lstStoredChild)
                    UpdateUnitToObjlist(item);
                return RET_TYPE.RET_ERROR;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Turns an update request into a removal of the device from the storage of its stored
        /// parent. The stored model and vendor names are kept on the device sent. The caller's
        /// request object is reused, with its command and storage UID changed.
        /// </summary>
        private RET_TYPE DeleteDeviceBeforeUpdate(RequestObj reqObj)
        {
            Device updateDevice = reqObj.m_lstData[0] as Device;
            if (updateDevice == null)
                return RET_TYPE.RET_ERROR;

            Device checkDevice = GetUnitFromObjlist(updateDevice.m_nUID) as Device;
            if (checkDevice == null)
                return RET_TYPE.RET_ERROR;

            updateDevice.m_strModelName = checkDevice.m_strModelName;
            updateDevice.m_strVendorName = checkDevice.m_strVendorName;

            // The storage addressed is the parent held in the object list, not the one in the
            // request, so a device given a new parent is removed from its old one.
            reqObj.m_nCommand = REQ_TYPE.REQ_REMOVE_CHILD;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.UPDATE_DEVICE;
            reqObj.m_nStorageUID = checkDevice.m_nParentPID;

            if (RequestToRemoting(reqObj) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_ERROR;

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Builds the add step of a device update. A copy of the stored device takes the editable
        /// fields from the request and is sent as REQ_ADD_CHILD to the storage of the requested
        /// parent. Fields not copied here, such as the OID, MAC, model and vendor, stay as stored,
        /// and the request's data is replaced by the copy alone.
        /// </summary>
        private RET_TYPE AddDeviceBeforeUpdate(RequestObj reqObj)
        {
            Device updateDevice = reqObj.m_lstData[0] as Device;
            if (updateDevice == null)
                return RET_TYPE.RET_ERROR;

            Device checkDevice = GetUnitFromObjlist(updateDevice.m_nUID) as Device;
            if (checkDevice == null)
                return RET_TYPE.RET_ERROR;

            Device cloneChkDevice = checkDevice.Copy();

            cloneChkDevice.m_strName = updateDevice.m_strName;
            cloneChkDevice.m_strDescription = updateDevice.m_strDescription;
            cloneChkDevice.m_nDepthP = updateDevice.m_nDepthP;
            cloneChkDevice.m_nParentPID = updateDevice.m_nParentPID;
            cloneChkDevice.m_nAddressType = updateDevice.m_nAddressType;
            cloneChkDevice.m_strAddress = updateDevice.m_strAddress;
            cloneChkDevice.m_nDevicePort = updateDevice.m_nDevicePort;
            cloneChkDevice.m_nHttpPort = updateDevice.m_nHttpPort;
            cloneChkDevice.m_strUserID = updateDevice.m_strUserID;
            cloneChkDevice.m_strPassword = updateDevice.m_strPassword;
            cloneChkDevice.m_strDDNSID = updateDevice.m_strDDNSID;
            cloneChkDevice.m_nProtocolType = updateDevice.m_nProtocolType;

            reqObj.m_nCommand = REQ_TYPE.REQ_ADD_CHILD;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.UPDATE_DEVICE;
            reqObj.m_nStorageUID = cloneChkDevice.m_nParentPID;

            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(cloneChkDevice);

            if (RequestToRemoting(reqObj) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_ERROR;

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Handles the storage response to a device update. Unlicensed results also return an error
        /// at once. Any result other than the listed failures goes to
        /// UpdateDeviceObjlistWithResponse.
        /// </summary>
        private RET_TYPE OnUpdateDevice(RequestObj resObj)
        {
            // A duplicate OID, and a MAC change refused in UpdateDeviceChange, fail without
            // touching the object list.
            if (resObj.m_nResCode == RES_CODE.FAIL_DUPLICATE_DEVICE_OID || resObj.m_nResCode == RES_CODE.FAIL_TO_UPDATE_DEVICE_MAC_DUPLICATE || resObj.m_nResCode == RES_CODE.UNLICENSED_ERROR)
                return RET_TYPE.RET_ERROR;

            // On a camera-count limit the response still fails, but first it gets every camera in
            // the object list whose physical parent is the response's first device. The response
            // then carries that device's cameras along with the failure.
            if (resObj.m_nResCode == RES_CODE.FAIL_LIMIT_CAMERA_COUNT_PER_DEVICE)
            {
                if (resObj.m_lstData.Count > 0)
                {
                    Device dev = resObj.m_lstData[0] as Device;
                    List<Unit> camLst = new List<Unit>();
                    GetUnitListFromObjlist(ref camLst, UNIT_TYPE.CAMERA);
                    foreach (Unit item in camLst)
                    {
                        if (item.m_nParentPID == dev.m_nUID)
                            resObj.m_lstData.Add(item);
                    }
                }
                return RET_TYPE.RET_ERROR;
            }

            if (UpdateDeviceObjlistWithResponse(resObj) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_ERROR;

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Applies a device update pushed as an event whose data holds the device first and then
        /// its units. The UID of each unit is looked up by its OID. A single unresolved UID rejects
        /// the whole event before the object list changes.
        /// </summary>
        private RET_TYPE OnUpdateDeviceWithEvent(EventObj eventObj)
        {
            List<BaseObj> chgdObjLst = new List<BaseObj>();

            for (int i = 0; i < eventObj.m_lstData.Count; i++)
            {
                Unit aUnit = (Unit)eventObj.m_lstData[i];

                #region Debug Status
                OutputDebugString(MESSAGE_TYPE.LIVE_PREVIEW_LOG, "OnUpdateDeviceWithEvent", string.Format("$$$$$ Name[{0}] Stats[{1}] $$$$$", aUnit.m_strName, aUnit.m_nStatus));
                #endregion

                if ((aUnit.m_nType == UNIT_TYPE.DEVICE) || (aUnit.m_nType == UNIT_TYPE.DVR) || (aUnit.m_nType == UNIT_TYPE.DVR_CHANNEL) || (aUnit.m_nType == UNIT_TYPE.DEVICE_MONITORING_SERVER))
                    aUnit.m_nUID = GetUIDWithOIDFromObjlist(((Device)aUnit).m_byteOID);

                else if (aUnit.m_nType == UNIT_TYPE.CAMERA)
                    aUnit.m_nUID = GetUIDWithOIDFromObjlist(((Camera)aUnit).m_byteOID);

                else if (aUnit.m_nType == UNIT_TYPE.VIDEO)
                    aUnit.m_nUID = GetUIDWithOIDFromObjlist(((Video)aUnit).m_byteOID);

                else if (aUnit.m_nType == UNIT_TYPE.ALARM_IN)
                    aUnit.m_nUID = GetUIDWithOIDFromObjlist(((AlarmIn)aUnit).m_byteOID);

                else if (aUnit.m_nType == UNIT_TYPE.ALARM_OUT)
                    aUnit.m_nUID = GetUIDWithOIDFromObjlist(((AlarmOut)aUnit).m_byteOID);

                // A unit of a type not listed keeps the UID it arrived with, so it is rejected
                // only when that UID is 0.
                if (aUnit.m_nUID == 0)
                    return RET_TYPE.RET_ERROR;
            }

            // The first item is cast to Device. A stored status of -1 rejects the event.
            Device evtDevice = (Device)eventObj.m_lstData[0];
            Device chkDevice = GetUnitFromObjlist(evtDevice.m_nUID) as Device;
            if ((chkDevice == null) || (chkDevice.m_nStatus == -1))
                return RET_TYPE.RET_ERROR;

            lock (lockObjList)
            {
                // The stored device keeps its name, description and active camera count. The rest
                // of the event's device replaces it.
                evtDevice.m_strName = chkDevice.m_strName;
                evtDevice.m_strDescription = chkDevice.m_strDescription;
                evtDevice.m_nActivateCameraCount = chkDevice.m_nActivateCameraCount;

                if (UpdateUnitToObjlist(evtDevice) != RET_TYPE.RET_SUCCESS)
                    return RET_TYPE.RET_ERROR;
            }

            evtDevice.m_nEventType = EVENT_TYPE.EVT_UPDATE_DEVICE;
            chgdObjLst.Add(evtDevice);

            // The remaining units start at index 1. Cameras are merged into the stored camera with
            // UpdateCameraWithConnection. Alarm inputs, alarm outputs and videos take their UID,
            // depths, parents, name and description from the stored unit, plus the preset or
            // activation state. Units of other types are skipped and left out of the event.
            for (int i = 1; i < eventObj.m_lstData.Count; i++)
            {
                Unit aUnit = (Unit)eventObj.m_lstData[i];

                lock (lockObjList)
                {
                    if (aUnit.m_nType == UNIT_TYPE.CAMERA)
                    {
                        Camera reqCam = aUnit as Camera;
                        Camera chkCam = GetCameraFromObjlist(((Camera)aUnit).m_byteOID);
                        if (reqCam != null && chkCam != null)
                            UpdateCameraWithConnection(chkCam, reqCam, true);
                    }
                    else if (aUnit.m_nType == UNIT_TYPE.ALARM_IN)
                    {
                        AlarmIn chkAI = GetAlarmInFromObjlist(((AlarmIn)aUnit).m_byteOID);
                        if (chkAI != null)
                        {
                            aUnit.m_nUID = chkAI.m_nUID;
                            aUnit.m_nDepthL = chkAI.m_nDepthL;
                            aUnit.m_nDepthP = chkAI.m_nDepthP;
                            aUnit.m_nParentLID = chkAI.m_nParentLID;
                            aUnit.m_nParentPID = chkAI.m_nParentPID;
                            aUnit.m_strName = chkAI.m_strName;
                            aUnit.m_strDescription = chkAI.m_strDescription;
                            ((AlarmIn)aUnit).m_nPreset = chkAI.m_nPreset;
                        }
                    }
                    else if (aUnit.m_nType == UNIT_TYPE.ALARM_OUT)
                    {
                        AlarmOut chkAO = GetAlarmOutFromObjlist(((AlarmOut)aUnit).m_byteOID);
                        if (chkAO != null)
                        {
                            aUnit.m_nUID = chkAO.m_nUID;
                            aUnit.m_nDepthL = chkAO.m_nDepthL;
                            aUnit.m_nDepthP = chkAO.m_nDepthP;
                            aUnit.m_nParentLID = chkAO.m_nParentLID;
                            aUnit.m_nParentPID = chkAO.m_nParentPID;
                            aUnit.m_strName = chkAO.m_strName;
                            aUnit.m_strDescription = chkAO.m_strDescription;
                            ((AlarmOut)aUnit).m_bActivated = chkAO.m_bActivated;
                            ((AlarmOut)aUnit).m_nActivationIndex = chkAO.m_nActivationIndex;
                        }
                    }
                    else if (aUnit.m_nType == UNIT_TYPE.VIDEO)
                    {
                        Video reqvideo = aUnit as Video;
                        if (reqvideo != null)
                        {
                            Video chkVideo = GetVideoFromObjlist(((Video)aUnit).m_byteOID);
                            if (chkVideo != null)
                            {
                                reqvideo.m_nUID = chkVideo.m_nUID;
                                reqvideo.m_nDepthL = chkVideo.m_nDepthL;
                                reqvideo.m_nDepthP = chkVideo.m_nDepthP;
                                reqvideo.m_nParentLID = chkVideo.m_nParentLID;
                                reqvideo.m_nParentPID = chkVideo.m_nParentPID;
                                reqvideo.m_strName = chkVideo.m_strName;
                                reqvideo.m_strDescription = chkVideo.m_strDescription;
                            }
                        }
                    }
                    else
                        continue;

                    // If this fails, units already updated stay in the object list and no event is
                    // sent.
                    if (UpdateUnitToObjlist(aUnit) != RET_TYPE.RET_SUCCESS)
                        return RET_TYPE.RET_ERROR;
                }

                aUnit.m_nEventType = EVENT_TYPE.EVT_UPDATE_DEVICE;
                chgdObjLst.Add(aUnit);
            }

            // All changed units go out together in one EVT_UPDATE_DEVICE event, with the device
            // first.
            if (SendObjectListEvent(chgdObjLst, EVENT_TYPE.EVT_UPDATE_DEVICE) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_ERROR;

            return RET_TYPE.RET_SUCCESS;
        }
        #endregion

        #region Camera

        /// <summary>
        /// Applies a camera's basic settings. A copy of the stored camera takes the request's name,
        /// description, monitoring source and event recording profile, and is passed to
        /// OnUpdateSimpleUnit in place of the request's data. A duplicate name sets
        /// FAIL_DUPLICATE_CAMERA_NAME and changes nothing.
        /// </summary>
        private RET_TYPE UpdateCameraBasic(RequestObj reqObj)
        {
            Camera reqCamera = reqObj.m_lstData[0] as Camera;
            if (reqCamera == null)
                return RET_TYPE.RET_ERROR;

            Camera chkCamera = GetUnitFromObjlist(reqCamera.m_nUID) as Camera;
            if (chkCamera == null)
                return RET_TYPE.RET_ERROR;

            Camera cloneCam = chkCamera.Copy();

            if (CheckDuplicateName(reqCamera) == RET_TYPE.RET_ERROR)
            {
                reqObj.m_nResCode = RES_CODE.FAIL_DUPLICATE_CAMERA_NAME;
                return RET_TYPE.RET_ERROR;
            }

            cloneCam.m_strName = reqCamera.m_strName;
            cloneCam.m_strDescription = reqCamera.m_strDescription;
            cloneCam.m_nCurrentMonitoringLiveVSource = reqCamera.m_nCurrentMonitoringLiveVSource;
            cloneCam.m_nEventRecordingProfileOn = reqCamera.m_nEventRecordingProfileOn;
            // A source set to off in the request leaves the stored source and its UID unchanged.
            // Otherwise the UID is found among the camera's video children, and it is 0 when no
            // child matches.
            if (reqCamera.m_LiveVideoSource != VIDEO_SOURCE.VIDEO_SOURCE_OFF)
            {
                cloneCam.m_LiveVideoSource = reqCamera.m_LiveVideoSource;
                cloneCam.m_nLiveVideoSourceUID = GetVideoSourceUID(cloneCam, reqCamera.m_LiveVideoSource);
            }

            if (reqCamera.m_LiveVideoSource2 != VIDEO_SOURCE.VIDEO_SOURCE_OFF)
            {
                cloneCam.m_LiveVideoSource2 = reqCamera.m_LiveVideoSource2;
                cloneCam.m_nLiveVideoSource2UID = GetVideoSourceUID(cloneCam, reqCamera.m_LiveVideoSource2);
            }

            if (reqCamera.m_RecordVideoSource != VIDEO_SOURCE.VIDEO_SOURCE_OFF)
            {
                cloneCam.m_RecordVideoSource = reqCamera.m_RecordVideoSource;
                cloneCam.m_nRecordVideoSourceUID = GetVideoSourceUID(cloneCam, reqCamera.m_RecordVideoSource);
            }

            if (reqCamera.m_RecordVideoSource2 != VIDEO_SOURCE.VIDEO_SOURCE_OFF)
            {
                cloneCam.m_RecordVideoSource2 = reqCamera.m_RecordVideoSource2;
                cloneCam.m_nRecordVideoSource2UID = GetVideoSourceUID(cloneCam, reqCamera.m_RecordVideoSource2);
            }

            if (reqCamera.m_MobileVideoSource != VIDEO_SOURCE.VIDEO_SOURCE_OFF)
            {
                cloneCam.m_MobileVideoSource = reqCamera.m_MobileVideoSource;
                cloneCam.m_nMobileVideoSourceUID = GetVideoSourceUID(cloneCam, reqCamera.m_MobileVideoSource);
            }
            
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(cloneCam);

            if (OnUpdateSimpleUnit(reqObj) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_ERROR;

            // The extra request to local storage is sent only when the request's live, second
            // live, record and mobile sources are all set. If any of them is off, the method ends
            // here with success.
            if (reqCamera.m_LiveVideoSource == VIDEO_SOURCE.VIDEO_SOURCE_OFF
                || reqCamera.m_LiveVideoSource2 == VIDEO_SOURCE.VIDEO_SOURCE_OFF
                || reqCamera.m_RecordVideoSource == VIDEO_SOURCE.VIDEO_SOURCE_OFF
                || reqCamera.m_MobileVideoSource == VIDEO_SOURCE.VIDEO_SOURCE_OFF)
            {
                return RET_TYPE.RET_SUCCESS;
            }

            // The second request has the same command, a new sequence ID and the same camera copy,
            // and it targets local storage.
            RequestObj reqInit = new RequestObj();
            reqInit.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            reqInit.m_nCommand = reqObj.m_nCommand;
            reqInit.m_nSubCommand = reqObj.m_nSubCommand;
            reqInit.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            reqInit.m_lstData.Add(cloneCam);

            if (RequestToRemoting(reqInit) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_ERROR;

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Adjusts and pushes the camera's normal recording settings only when the requested record
        /// source maps to a different video UID and the parent device has the model name checked
        /// below. A high source sets VGA, middle quality and 1 frame per second, and a low source
        /// sets QVGA, low quality and 12. Other sources leave these three values as they are but
        /// still push. In every other case it returns success with no change.
        /// </summary>
        private RET_TYPE SetDeviceVideoInfoWhenChangeRecVSource(Camera cameraTmp, Camera cameraReq)
        {
            Device dev;
            List<BaseObj> lstCamera = new List<BaseObj>();

            uint newUID = GetVideoSourceUID(cameraTmp, cameraReq.m_RecordVideoSource);

            if (cameraTmp.m_nRecordVideoSourceUID != newUID)
            {
                // The device is the camera's physical parent. A parent that is not a Device gives
                // null, and nothing is changed.
                dev = GetParentPFromObjlist(cameraTmp.m_nUID) as Device;

                if (dev != null && dev.m_strModelName == "SNC-M300")
                {
                    if (cameraReq.m_RecordVideoSource == VIDEO_SOURCE.VIDEO_SOURCE_HIGH)
                    {
                        cameraTmp.m_NormalCamResolution = CAMERA_RESOLUTION.VGA;
                        cameraTmp.m_NormalCamQuality = CAMERA_QUALITY.MIDDLE;
                        cameraTmp.m_NormalCamFrameRate = 1;
                    }
                    else if (cameraReq.m_RecordVideoSource == VIDEO_SOURCE.VIDEO_SOURCE_LOW)
                    {
                        cameraTmp.m_NormalCamResolution = CAMERA_RESOLUTION.QVGA;
                        cameraTmp.m_NormalCamQuality = CAMERA_QUALITY.LOW;
                        cameraTmp.m_NormalCamFrameRate = 12;
                    }

                    lstCamera.Add(cameraTmp);

                    if (ChangeNormalCameraRecordToDevice(lstCamera) != RET_TYPE.RET_SUCCESS)
                        return RET_TYPE.RET_ERROR;

                    // The storage FPS change runs only when the max FPS was adjusted and the
                    // camera's FPS differs from the request's. Its failure is the only one of the
                    // three that returns an error.
                    if (SetMaxCameraRecFPSWhenChangeResolution(cameraTmp, -1) &&
                        IsChangedRecFPS(cameraTmp, cameraReq) &&
                        this.ChangeRecordFPSToStorage(cameraTmp) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_ERROR;
                    }
                }
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Returns the UID of the camera's physical child whose OID byte at index 8 equals the
        /// video source value. The loop casts every child to Video. The result is 0 when no child
        /// matches.
        /// </summary>
        private uint GetVideoSourceUID(Camera camera, VIDEO_SOURCE videoSource)
        {
            List<Unit> videoLst = new List<Unit>();
            GetPhysicalChildFromObjlist(ref videoLst, camera.m_nUID);

            foreach (Video video in videoLst)
            {
                if (video.m_byteOID[8] == (byte)videoSource)
                {
                    return video.m_nUID;
                }
            }

            return 0;
        }

        /// <summary>
        /// Applies audio recording changes to each camera in the request. A camera changes only
        /// when it is found by UID and its audio recording flag differs. The change is made on a
        /// copy, written to the database first and then to the object list. The first failure sets
        /// the result code and stops, so cameras changed before it stay changed.
        /// </summary>
        private RET_TYPE UpdateCameraAV(RequestObj reqObj)
        {
            List<BaseObj> chgdCam = new List<BaseObj>();
            List<BaseObj> unchgdCam = new List<BaseObj>();

            for (int i = 0; i < reqObj.m_lstData.Count; i++)
            {
                Camera reqCam = reqObj.m_lstData[i] as Camera;
                if (reqCam != null)
                {
                    Camera chkCam = GetUnitFromObjlist(reqCam.m_nUID) as Camera;
                    if (chkCam != null)
                    {
                        Camera cloneCam = chkCam.Copy();

                        // The stored instance, not the copy, is kept here, so a reply with no
                        // changes returns the cameras as they were.
                        unchgdCam.Add(chkCam);

                        if (IsChangedCameraAV(reqCam, chkCam))
                        {
                            SetCameraAV(reqCam, cloneCam);

                            if (UpdateUnitToDB(cloneCam) != RET_TYPE.RET_SUCCESS)
                            {
                                reqObj.m_nResCode = RES_CODE.FAIL_DB_QUERY;
                                return RET_TYPE.RET_ERROR;
                            }

                            if (UpdateUnitToObjlist(cloneCam) != RET_TYPE.RET_SUCCESS)
                            {
                                reqObj.m_nResCode = RES_CODE.FAIL_DB_ADD_UNIT_TO_OBJLIST;
                                return RET_TYPE.RET_ERROR;
                            }

                            chgdCam.Add(cloneCam);
                        }
                    }
                }
            }

            // The request's data becomes the changed copies. If there are none, it becomes the
            // stored cameras with FAIL_UNCHANGED, and the method still returns success below.
            if (chgdCam.Count > 0)
            {
                reqObj.m_lstData.Clear();
                reqObj.m_lstData = chgdCam;
            }
            else
            {
                reqObj.m_lstData.Clear();
                reqObj.m_lstData = unchgdCam;

                reqObj.m_nResCode = RES_CODE.FAIL_UNCHANGED;
                OutputDebugString(MESSAGE_TYPE.ERROR_LOG, null, string.Format("##### REQ UpdateCameraAV There is no changed camera!! $$$$$$"));

            }

            // Changed cameras are sent to local storage with the original session, command and
            // requestor and a new sequence ID. This request and the rewritten one share the same
            // list instance.
            if (chgdCam.Count > 0)
            {
                RequestObj reqLM = new RequestObj();
                reqLM.m_lSessionID = reqObj.m_lSessionID;
                reqLM.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                reqLM.m_nCommand = reqObj.m_nCommand;
                reqLM.m_nSubCommand = reqObj.m_nSubCommand;
                reqLM.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                reqLM.m_Requestor = reqObj.m_Requestor;
                reqLM.m_lstData = chgdCam;

                if (RequestToRemoting(reqLM) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_ERROR;
                }
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Sends the units in the storage response as an EVT_UPDATE_DEVICE event tied to that
        /// response.
        /// </summary>
        private RET_TYPE OnUpdateCameraAV(RequestObj resObj)
        {
            if (SendEventObjListWithResponse(resObj, resObj.m_lstData, EVENT_TYPE.EVT_UPDATE_DEVICE) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_ERROR;

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Only the audio recording flag counts as a change, and no other field of the request is
        /// compared.
        /// </summary>
        private bool IsChangedCameraAV(Camera reqCam, Camera cam)
        {
            if (reqCam.m_bAudioRecOn != cam.m_bAudioRecOn)
                return true;

            return false;
        }

        /// <summary>
        /// Copies the audio recording flag to the target and sets video on, audio on and covert
        /// off. With video on, status flag 1 is added when the physical parent has a nonzero
        /// status. A parent not found leaves the status unchanged. The result is always success.
        /// </summary>
        private RET_TYPE SetCameraAV(Camera source, Camera target)
        {
            target.m_bVideoOn = 1;
            target.m_bAudioOn = 1;
            target.m_bCovert = 0;
            target.m_bAudioRecOn = source.m_bAudioRecOn;

            if (target.m_bVideoOn == 0)
            {
                target.SetUnitStatus(0);
            }
            else
            {
                Unit chkParent = GetUnitFromObjlist(target.m_nParentPID);
                if (chkParent != null)
                {
                    if (chkParent.m_nStatus != 0)
                        target.AddUnitStatus(1);
                }
            }

            return RET_TYPE.RET_SUCCESS;
        }

        #endregion
    }
}
