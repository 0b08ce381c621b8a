/*
 * Manages the connection lifecycle of devices held in the shared object list. It reconnects
 * devices after a warm boot, sends connect requests through remoting, and applies connect,
 * disconnect and connect-fail events to each device and its family of child units. A connect
 * request goes through ConnectToDevice, which clears connection flags on the device family and
 * forwards the request to the device's parent storage. OnConnectDevice then sends local storage a
 * DATA_UPDATE_OBJECT request for the connected units. OnEventConnectDevice,
 * OnEventDisconnectDevice and OnEventConnectFail set unit statuses and write them back through
 * UpdateDeviceObjlistWithEvent or UpdateUnitToObjlist. A connect failure marks the family
 * DEVICE_DISABLE, which makes a later ConnectToDevice send a DATA_ADD_OBJECT request instead of
 * connecting; for ONVIF cameras the connect event also moves video sources whose profile token
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Management;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;


using CommonUtil;

using MSLib;



namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        #region # Device Connection #
        
        // WarmBoot 할 때 연결되어있던 장비들을 재연결 시도한다.
        private RET_TYPE ConnectToDevices(UInt32 storageUID)
        {
            // The same list is passed to each of the four calls, so it collects dome cameras, IP
            // speakers, I/O boxes and IP devices together before any of them is examined.
            List<Unit> lstDevice = new List<Unit>();
            GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.DOME_CAMERA);
            GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.IP_SPEAKER);
            GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.IO_BOX);
            GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.IP_DEVICE);
            // Every collected unit is treated as a Device by the foreach. Only devices under the
            // given storage that have at least one activated camera are reconnected; a device
            // whose m_nParentPID equals storageUID but whose m_nActivateCameraCount is 0 is
            // skipped.
            foreach (Device device in lstDevice)
            {
                if (device.m_nParentPID == storageUID &&
                    device.m_nActivateCameraCount > 0)	// Activated 된 Camera가 있으면 Retry Connect
                {
                    device.m_bReconnect = true;		// WarmBoot일 경우 채널 개수에 따라 Connect 시간이 차이가 나면 Connect Fail되어 재시도하게 될 경우를 방지
                    // Each device gets its own request with a fresh sequence ID and the
                    // SYS_CONNECT_DEV__SYSTEM subcommand. ConnectToDevice therefore takes its
                    // normal path unless the device is flagged DEVICE_DISABLE, in which case it
                    // sends DATA_ADD_OBJECT instead.
                    RequestObj requestObj = new RequestObj();
                    requestObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                    requestObj.m_nCommand = REQ_TYPE.SYS_CONNECT_DEV;
                    requestObj.m_nSubCommand = SUB_REQ_TYPE.SYS_CONNECT_DEV__SYSTEM;
                    requestObj.m_lstData.Add(device);
                    // The result of ConnectToDevice is not checked, so one device failing does not
                    // stop the others from being tried.
                    ConnectToDevice(requestObj);
                    
                }
            }
            // Success is returned whatever happened to the individual requests, including when no
            // device matched.
            return RET_TYPE.RET_TYPE_SUCCESS;
        }

        /// <summary>
        /// The device is looked up again by the UID of the first data item, so the object-list
        /// instance is the one that is checked and whose family is modified, not the item the
        /// caller passed in.
        /// </summary>
        private RET_TYPE ConnectToDevice(RequestObj reqObj)
        {
            Device device = GetUnitFromObjlist(((Unit)reqObj.m_lstData[0]).m_nUID) as Device;
            // An unknown UID fails with RES_CODE_UNIT_NOT_FOUND before anything is sent.
            if (device == null)
            {
                reqObj.m_nResCode = RES_CODE.RES_CODE_UNIT_NOT_FOUND;
                return RET_TYPE.RET_TYPE_FAIL;
            }

            // A DEVICE_DISABLE device is not connected directly. Unless this is a SYS_CONNECT_DEV
            // request with the RESTART_DATA_SYSTEM subcommand, its whole family is re-added to the
            // local data system with m_nParam DEVICE_DISABLE, and the method returns there.
            if ((device.m_nStatus & (UInt32)UNIT_STATUS.DEVICE_DISABLE) == (UInt32)UNIT_STATUS.DEVICE_DISABLE)
            {
                // DataInitialized 수신 처리(connect보다)가 늦게 도착하게 되어 리모팅객체 생성->데이터시스템등록이 아직 안된 상태라서
                // 실패처리되므로 연결실패여부 확인.
                if (reqObj.m_nCommand != REQ_TYPE.SYS_CONNECT_DEV || reqObj.m_nSubCommand != SUB_REQ_TYPE.SYS_CONNECT_DEV__RESTART_DATA_SYSTEM)
                {
                    // This is a separate request, and the caller's reqObj is left as it was with
                    // no result code set, so the return value is the only sign of the outcome.
                    RequestObj requestObj = new RequestObj();
                    requestObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                    requestObj.m_nCommand = REQ_TYPE.DATA_ADD_OBJECT;
                    requestObj.m_nSubCommand = SUB_REQ_TYPE.DATA_ADD_OBJECT__SYSTEM;
                    requestObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                    requestObj.m_nParam = (UInt32)UNIT_STATUS.DEVICE_DISABLE;
                    List<Unit> lstFamily = new List<Unit>();
                    // The family is fetched from the object list by the device UID and sent whole,
                    // device and child units together.
                    GetDeviceFamilyFromObjlist(ref lstFamily, device.m_nUID);
                    requestObj.m_lstData.AddRange(lstFamily);
                    NVRUtil.OutputDebugString(LOG.LEVEL6, this, String.Format("##### ConnectToDevice - ADD_OBJECT Request to STRG because of [DEVICE_DISABLE] status - device uid[{0}] status[{1}]", device.m_nUID, device.m_nStatus));
                    if (RequestToRemoting(requestObj) != RET_TYPE.RET_TYPE_SUCCESS)
                    {
                        return RET_TYPE.RET_TYPE_FAIL;
                    }
                    return RET_TYPE.RET_TYPE_SUCCESS;
                }
            }

            // The request is redirected to the device's parent storage and its data is replaced:
            // the caller's item is dropped and the family from the object list is sent instead.
            reqObj.m_nStorageUID = device.m_nParentPID;
            reqObj.m_lstData.Clear();

            List<Unit> lstUnit = new List<Unit>();
            GetDeviceFamilyFromObjlist(ref lstUnit, device.m_nUID);

            // CONNECTION_USED and DEVICE_DISABLE are removed from each family member before
            // sending, on the instances returned by GetDeviceFamilyFromObjlist.
            for (int i = 0; i < lstUnit.Count; i++)
            {
                Unit unit = lstUnit[i];
                unit.SubtractUnitStatus((int)UNIT_STATUS.CONNECTION_USED);
                unit.SubtractUnitStatus((int)UNIT_STATUS.DEVICE_DISABLE);

                reqObj.m_lstData.Add(unit);
            }

            // Only REQ_CONNECT_DEVICE requests announce the connect with a CONNECT_DEVICE
            // object-list event; the warm-boot path uses SYS_CONNECT_DEV and sends none. The type
            // test is exact, so only units whose runtime type is Device itself get m_nEventType
            // set.
            if (reqObj.m_nCommand == REQ_TYPE.REQ_CONNECT_DEVICE)
            {
                foreach (Unit unit in reqObj.m_lstData)
                    if (unit.GetType() == typeof(Device))
                        unit.m_nEventType = EVENT_TYPE.CONNECT_DEVICE;
                SendObjectListEvent(reqObj.m_lstData, EVENT_TYPE.CONNECT_DEVICE, 0, SUB_EVENT_TYPE.CONNECT_DEVICE__UNIT);
            }

            // A server registered with the promotion-model channel count rejects a device whose
            // model name is exactly "ONVIF", with RES_CODE_SVR_INVALID_ACTIVE_DEVICE. This check
            // runs after the flags above were cleared and any event was sent.
            MasterServer server = GetMasterServerFromObjlist();
            if (server != null && server.m_regInfo.m_nMaxDeviceCount == DEF_NETWORK.PROMOTION_MODEL_CHANNEL_COUNT &&
                    device.m_strModelName == "ONVIF")
            {
                reqObj.m_nResCode = RES_CODE.RES_CODE_SVR_INVALID_ACTIVE_DEVICE;
                return RET_TYPE.RET_TYPE_FAIL;
            }
            // The return value reflects only whether RequestToRemoting returned success.
            if (RequestToRemoting(reqObj) != RET_TYPE.RET_TYPE_SUCCESS)
            {
                return RET_TYPE.RET_TYPE_FAIL;
            }

            return RET_TYPE.RET_TYPE_SUCCESS;
        }

        

        // media, ptz remote 객체 생성 성공에 따라 연결
        private RET_TYPE OnConnectDevice(RequestObj reqObj)
        {
            // The object list is updated from the reply first; only afterwards is the
            // DATA_UPDATE_OBJECT request to local storage built from the same units.
            UpdateDeviceObjlistWhenConnect(reqObj);

            RequestObj requestObj = new RequestObj();
            requestObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            requestObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            requestObj.m_nCommand = REQ_TYPE.DATA_UPDATE_OBJECT;
            requestObj.m_nSubCommand = SUB_REQ_TYPE.DATA_UPDATE_OBJECT__SYSTEM;
            // m_nParam carries CONNECTION_ING and CONNECTION_USED added together as a single
            // value.
            requestObj.m_nParam = (UInt32)UNIT_STATUS.CONNECTION_ING + (UInt32)UNIT_STATUS.CONNECTION_USED;

            // Items that are not Unit, and units of type BME, ETC, GPS, SENSOR_INPUT,
            // MASTER_SYSTEM, MASTER_CPU or AUDIO, are left out. Every other unit in the reply is
            // included, so a device and its cameras go in but an AUDIO unit does not.
            for (int i = 0; i < reqObj.m_lstData.Count; i++)
            {
                Unit unit = reqObj.m_lstData[i] as Unit;
                // Unit도 리모팅 객체 생성된 후 연결로 처리한다.
                if (unit != null && unit.m_nType != UNIT_TYPE.BME && unit.m_nType != UNIT_TYPE.ETC &&
                            unit.m_nType != UNIT_TYPE.GPS && unit.m_nType != UNIT_TYPE.SENSOR_INPUT &&
                            unit.m_nType != UNIT_TYPE.MASTER_SYSTEM && unit.m_nType != UNIT_TYPE.MASTER_CPU &&
                            unit.m_nType != UNIT_TYPE.AUDIO) 
                {
                    requestObj.m_lstData.Add(unit);
                }
            }

            // master agent 경유시 status가 변경되므로 원본 복사
            var requestor = MAN_TYPE.LOCAL_GUI;
            uint uiSeqID = 0;
            // The new request takes over the requestor, session ID and sequence ID of the
            // original, and reqObj no longer holds the requestor after PopRequestor. The sequence
            // ID fetched from GetNextSeqID above is overwritten here. LOCAL_GUI and 0 are only the
            // initial values passed by ref.
            reqObj.PopRequestor(ref requestor, ref uiSeqID);
            requestObj.PushRequestor(requestor, uiSeqID);
            requestObj.m_lSessionID = reqObj.m_lSessionID;
            requestObj.m_nSeqID = reqObj.m_nSeqID;

            if (RequestToRemoting(requestObj) != RET_TYPE.RET_TYPE_SUCCESS)
            {
                return RET_TYPE.RET_TYPE_FAIL;
            }

            return RET_TYPE.RET_TYPE_SUCCESS;
        }

        private RET_TYPE OnEventConnectDevice(EventObj eventObj)
        {
            // An empty event is rejected. Otherwise the first item must be the Device and the rest
            // its child units, because the casts below do not check the type.
            if (eventObj.m_lstData.Count == 0)
            {
                return RET_TYPE.RET_TYPE_FAIL;
            }

            Device device = (Device)eventObj.m_lstData[0];
            if (device == null)
            {
                return RET_TYPE.RET_TYPE_FAIL;
            }

            // The device receives CONNECTION_USED through AddUnitStatus, while most children below
            // receive it through SetUnitStatus.
            device.AddUnitStatus((int)UNIT_STATUS.CONNECTION_USED);

            // Children are marked by type. Cameras on a device other than IP_DEVICE get
            // CONNECTION_USED added and their record-fail state cleared. VIDEO units and cameras
            // under an IP_DEVICE are left as received. Every other unit has its status set to
            // CONNECTION_USED.
            for (int i = 1; i < eventObj.m_lstData.Count; i++)
            {
                Unit unit = (Unit)eventObj.m_lstData[i];
                if (unit.m_nType == UNIT_TYPE.CAMERA && device.m_nType != UNIT_TYPE.IP_DEVICE)
                {
                    unit.AddUnitStatus((int)UNIT_STATUS.CONNECTION_USED);
                    ((Camera)unit).SetRecordFailStatus(RECORD_SUB_FAIL.NONE);
                }
                else if (unit.m_nType != UNIT_TYPE.VIDEO)
                    if (unit.m_nType != UNIT_TYPE.CAMERA || device.m_nType != UNIT_TYPE.IP_DEVICE)
                        unit.SetUnitStatus((int)UNIT_STATUS.CONNECTION_USED);
            }

            // The event's VIDEO units are collected so that their profile tokens and statuses can
            // be compared with the object-list copies that have the same UIDs.
            List<Unit> lstVideoSource = new List<Unit>();
            // Camera에서 Video의 정보가 상이하면 LiveVideoSource를 변경한다.
            GetUnitListFromList(ref lstVideoSource, UNIT_TYPE.VIDEO, eventObj.m_lstData);

            // An event that carries no camera, such as a speaker or I/O box, has no video source
            // to re-point: the device itself is looked up, and its status changes above are still
            // written by UpdateDeviceObjlistWithEvent.
            Camera camera = GetUnitFromList(UNIT_TYPE.CAMERA, eventObj.m_lstData) as Camera;
            // refreshDevice comes from the object list, not the event: it is the first camera's
            // parent when the event carries a camera, otherwise the event's device UID. A miss
            // fails before any event type or object-list update is applied.
            Device refreshDevice = GetUnitFromObjlist(camera != null ? camera.m_nParentPID : device.m_nUID) as Device;
            if (refreshDevice == null)
            {
                return RET_TYPE.RET_TYPE_FAIL;
            }

            // Sources are moved only for ONVIF devices. Each camera slot is checked the same way:
            // a slot whose stored video has a non-empty profile token that differs from the
            // event's copy is moved to a fallback video.
            if (camera != null && UnitUtil.IsONVIF(refreshDevice))
            {
                // A slot UID that is not found in the object list, or that is not a Video, is
                // skipped.
                Video video = GetUnitFromObjlist(camera.m_nLiveVideoSourceUID) as Video;
                if (video != null)
                {
                    Video videoTemp = GetUnitFromList(video.m_nUID, lstVideoSource) as Video;
                    // The live fallback order is the second video if it lacks the CONNECTION_FAIL
                    // bit, otherwise the first event video whose status is exactly
                    // CONNECTION_USED. If neither exists, the slot keeps its old UID, but the LIVE
                    // profile event is still sent.
                    if (video.m_VideoGetInfo.m_strProfileToken != "" && video.m_VideoGetInfo.m_strProfileToken != videoTemp.m_VideoGetInfo.m_strProfileToken)
                    {
                        Video defaultVideo = GetUnitFromObjlist(this.GetSecondVideoUID(video.m_byteOID)) as Video;
                        if (defaultVideo != null && (defaultVideo.m_nStatus & (UInt32)UNIT_STATUS.CONNECTION_FAIL) != (UInt32)UNIT_STATUS.CONNECTION_FAIL)
                        {
                            camera.m_nLiveVideoSourceUID = defaultVideo.m_nUID;
                            camera.m_LiveVideoSource = VIDEO_SOURCE.SECOND_VIDEO;
                        }
                        else
                        {
                            // The search runs over the event's videos in list order and stops at
                            // the first match.
                            foreach (Video activeVideo in lstVideoSource)
                            {
                                // This is an equality test, so a video with CONNECTION_USED plus
                                // any other flag does not qualify.
                                if (activeVideo.m_nStatus == (UInt32)UNIT_STATUS.CONNECTION_USED)
                                {
                                    camera.m_nLiveVideoSourceUID = activeVideo.m_nUID;
                                    camera.m_LiveVideoSource = this.GetVideoSourceIndex(activeVideo.m_byteOID[tagUnitOID.UNIT_TYPE]);
                                    break;
                                }
                            }
                        }
                        // The camera object itself is attached, so listeners see the slot values
                        // that were just chosen.
                        CameraVideoProfileInfo videoProfileInfoAboutLive = new CameraVideoProfileInfo();
                        videoProfileInfoAboutLive.m_Camera = camera;
                        videoProfileInfoAboutLive.m_nVideoProfile = NIW_VIDEO_PROFILE.NIW_VIDEO_PROFILE__LIVE;
                        SendObjectEvent(videoProfileInfoAboutLive, EVENT_TYPE.EVENT_CHANGE_VIDEO_PROFILE_INFO);
                    }
                }

                Video video2 = GetUnitFromObjlist(camera.m_nLiveVideoSource2UID) as Video;
                if (video2 != null)
                {
                    Video videoTemp = GetUnitFromList(video2.m_nUID, lstVideoSource) as Video;
                    // The second live slot tries the tenth video first, then the second, then the
                    // first event video with status exactly CONNECTION_USED. For example, if the
                    // tenth has CONNECTION_FAIL set but the second does not, m_LiveVideoSource2
                    // becomes SECOND_VIDEO; the LIVE2 profile event follows in every case.
                    if (video2.m_VideoGetInfo.m_strProfileToken != "" && video2.m_VideoGetInfo.m_strProfileToken != videoTemp.m_VideoGetInfo.m_strProfileToken)
                    {
                        Video defaultVideo1 = GetUnitFromObjlist(this.GetTenthVideoUID(video2.m_byteOID)) as Video;
                        Video defaultVideo2 = GetUnitFromObjlist(this.GetSecondVideoUID(video2.m_byteOID)) as Video;
                        if (defaultVideo1 != null && (defaultVideo1.m_nStatus & (UInt32)UNIT_STATUS.CONNECTION_FAIL) != (UInt32)UNIT_STATUS.CONNECTION_FAIL)
                        {
                            camera.m_nLiveVideoSource2UID = defaultVideo1.m_nUID;
                            camera.m_LiveVideoSource2 = VIDEO_SOURCE.TENTH_VIDEO;
                        }
                        else if (defaultVideo2 != null && (defaultVideo2.m_nStatus & (UInt32)UNIT_STATUS.CONNECTION_FAIL) != (UInt32)UNIT_STATUS.CONNECTION_FAIL)
                        {
                            camera.m_nLiveVideoSource2UID = defaultVideo2.m_nUID;
                            camera.m_LiveVideoSource2 = VIDEO_SOURCE.SECOND_VIDEO;
                        }
                        else
                        {
                            foreach (Video activeVideo in lstVideoSource)
                            {
                                if (activeVideo.m_nStatus == (UInt32) UNIT_STATUS.CONNECTION_USED)
                                {
                                    camera.m_nLiveVideoSource2UID = activeVideo.m_nUID;
                                    camera.m_LiveVideoSource2 = this.GetVideoSourceIndex(activeVideo.m_byteOID[tagUnitOID.UNIT_TYPE]);
                                    break;
                                }
                            }
                        }
                        CameraVideoProfileInfo videoProfileInfoAboutLive2 = new CameraVideoProfileInfo();
                        videoProfileInfoAboutLive2.m_Camera = camera;
                        videoProfileInfoAboutLive2.m_nVideoProfile = NIW_VIDEO_PROFILE.NIW_VIDEO_PROFILE__LIVE2;
                        SendObjectEvent(videoProfileInfoAboutLive2, EVENT_TYPE.EVENT_CHANGE_VIDEO_PROFILE_INFO);
                    }
                }

                Video video3 = GetUnitFromObjlist(camera.m_nRecordVideoSourceUID) as Video;
                if (video3 != null)
                {
                    Video videoTemp = GetUnitFromList(video3.m_nUID, lstVideoSource) as Video;
                    // The record slot uses the same fallback order as the live slot and then sends
                    // a RECORD profile event.
                    if (video3.m_VideoGetInfo.m_strProfileToken != "" && video3.m_VideoGetInfo.m_strProfileToken != videoTemp.m_VideoGetInfo.m_strProfileToken)
                    {
                        Video defaultVideo = GetUnitFromObjlist(this.GetSecondVideoUID(video3.m_byteOID)) as Video;
                        if (defaultVideo != null && (defaultVideo.m_nStatus & (UInt32)UNIT_STATUS.CONNECTION_FAIL) != (UInt32)UNIT_STATUS.CONNECTION_FAIL)
                        {
                            camera.m_nRecordVideoSourceUID = defaultVideo.m_nUID;
                            camera.m_RecordVideoSource = VIDEO_SOURCE.SECOND_VIDEO;
                        }
                        else
                        {
                            foreach (Video activeVideo in lstVideoSource)
                            {
                                if (activeVideo.m_nStatus == (UInt32)UNIT_STATUS.CONNECTION_USED)
                                {
                                    camera.m_nRecordVideoSourceUID = activeVideo.m_nUID;
                                    camera.m_RecordVideoSource = this.GetVideoSourceIndex(activeVideo.m_byteOID[tagUnitOID.UNIT_TYPE]);
                                    break;
                                }
                            }
                        }
                        CameraVideoProfileInfo videoProfileInfoAboutRecord = new CameraVideoProfileInfo();
                        videoProfileInfoAboutRecord.m_Camera = camera;
                        videoProfileInfoAboutRecord.m_nVideoProfile = NIW_VIDEO_PROFILE.NIW_VIDEO_PROFILE__RECORD;
                        SendObjectEvent(videoProfileInfoAboutRecord, EVENT_TYPE.EVENT_CHANGE_VIDEO_PROFILE_INFO);
                    }
                }

                Video video4 = GetUnitFromObjlist(camera.m_nRecordVideoSource2UID) as Video;
                if (video4 != null)
                {
                    Video videoTemp = GetUnitFromList(video4.m_nUID, lstVideoSource) as Video;
                    // The second record slot follows the live slot's order: the second video, then
                    // the first event video with status exactly CONNECTION_USED.
                    if (video4.m_VideoGetInfo.m_strProfileToken != "" && video4.m_VideoGetInfo.m_strProfileToken != videoTemp.m_VideoGetInfo.m_strProfileToken)
                    {
                        Video defaultVideo = GetUnitFromObjlist(this.GetSecondVideoUID(video4.m_byteOID)) as Video;
                        if (defaultVideo != null && (defaultVideo.m_nStatus & (UInt32)UNIT_STATUS.CONNECTION_FAIL) != (UInt32)UNIT_STATUS.CONNECTION_FAIL)
                        {
                            camera.m_nRecordVideoSource2UID = defaultVideo.m_nUID;
                            camera.m_RecordVideoSource2 = VIDEO_SOURCE.SECOND_VIDEO;
                        }
                        else
                        {
                            foreach (Video activeVideo in lstVideoSource)
                            {
                                if (activeVideo.m_nStatus == (UInt32)UNIT_STATUS.CONNECTION_USED)
                                {
                                    camera.m_nRecordVideoSource2UID = activeVideo.m_nUID;
                                    camera.m_RecordVideoSource2 = this.GetVideoSourceIndex(activeVideo.m_byteOID[tagUnitOID.UNIT_TYPE]);
                                    break;
                                }
                            }
                        }
                    }
                }

                Video video5 = GetUnitFromObjlist(camera.m_nMobileVideoSourceUID) as Video;
                if (video5 != null)
                {
                    Video videoTemp = GetUnitFromList(video5.m_nUID, lstVideoSource) as Video;
                    // The mobile slot uses the same order as the second live slot (tenth video,
                    // then second, then the first fully used event video) and ends with a MOBILE
                    // profile event.
                    if (video5.m_VideoGetInfo.m_strProfileToken != "" && video5.m_VideoGetInfo.m_strProfileToken != videoTemp.m_VideoGetInfo.m_strProfileToken)
                    {
                        Video defaultVideo1 = GetUnitFromObjlist(this.GetTenthVideoUID(video5.m_byteOID)) as Video;
                        Video defaultVideo2 = GetUnitFromObjlist(this.GetSecondVideoUID(video5.m_byteOID)) as Video;
                        if (defaultVideo1 != null && (defaultVideo1.m_nStatus & (UInt32)UNIT_STATUS.CONNECTION_FAIL) != (UInt32)UNIT_STATUS.CONNECTION_FAIL)
                        {
                            camera.m_nMobileVideoSourceUID = defaultVideo1.m_nUID;
                            camera.m_MobileVideoSource = VIDEO_SOURCE.TENTH_VIDEO;
                        }
                        else if (defaultVideo2 != null && (defaultVideo2.m_nStatus & (UInt32)UNIT_STATUS.CONNECTION_FAIL) != (UInt32)UNIT_STATUS.CONNECTION_FAIL)
                        {
                            camera.m_nMobileVideoSourceUID = defaultVideo2.m_nUID;
                            camera.m_MobileVideoSource = VIDEO_SOURCE.SECOND_VIDEO;
                        }
                        else
                        {
                            foreach (Video activeVideo in lstVideoSource)
                            {
                                if (activeVideo.m_nStatus == (UInt32)UNIT_STATUS.CONNECTION_USED)
                                {
                                    camera.m_nMobileVideoSourceUID = activeVideo.m_nUID;
                                    camera.m_MobileVideoSource = this.GetVideoSourceIndex(activeVideo.m_byteOID[tagUnitOID.UNIT_TYPE]);
                                    break;
                                }
                            }
                        }
                        CameraVideoProfileInfo videoProfileInfoAboutMobile = new CameraVideoProfileInfo();
                        videoProfileInfoAboutMobile.m_Camera = camera;
                        videoProfileInfoAboutMobile.m_nVideoProfile = NIW_VIDEO_PROFILE.NIW_VIDEO_PROFILE__MOBILE;
                        SendObjectEvent(videoProfileInfoAboutMobile, EVENT_TYPE.EVENT_CHANGE_VIDEO_PROFILE_INFO);
                    }
                }
            }
            // Every unit in the event, the device included, is tagged CONNECT_DEVICE before the
            // object list is updated. UpdateDeviceObjlistWithEvent receives true here, while the
            // disconnect and connect-fail handlers pass false.
            foreach (Unit unit in eventObj.m_lstData)
                unit.m_nEventType = EVENT_TYPE.CONNECT_DEVICE;

            if (UpdateDeviceObjlistWithEvent(eventObj, true) != RET_TYPE.RET_TYPE_SUCCESS)	// CONNECT
            {
                return RET_TYPE.RET_TYPE_FAIL;
            }

            return RET_TYPE.RET_TYPE_SUCCESS;
        }

        /// <summary>
        /// Sends one MOD_CAMERA_VIDEO_INFO request for each activated camera in lstData, addressed
        /// to the storage that owns the camera's parent device. Items that are not cameras are
        /// passed over, but each item must still be a Unit because of the cast.
        /// </summary>
        private RET_TYPE ChangeNormalCameraRecordToDevice(List<BaseObj> lstData)
        {
            for (int i = 0; i < lstData.Count; i++)
            {
                Unit unit = (Unit)lstData[i];
                if (unit.m_nType == UNIT_TYPE.CAMERA)
                {
                    Camera camera = unit as Camera;
                    if (camera != null)
                    {
                        // A deactivated camera is skipped; cameras later in the list still get
                        // their MOD_CAMERA_VIDEO_INFO request.
                        if (camera.m_bActivated == (byte)OnOffStatus.OFF)
                        {
                            continue;
                        }
                        CameraVideoInfo cameraVideoInfo = new CameraVideoInfo();
                        // A camera with video sources reports its record video source UID, and one
                        // with none reports its own UID; for example, m_nVideoSourceCount 0 gives
                        // cameraVideoInfo.m_nUID equal to camera.m_nUID.
                        if (camera.m_nVideoSourceCount > 0)
                        {
                            cameraVideoInfo.m_nUID = camera.m_nRecordVideoSourceUID;
                        }
                        else if (camera.m_nVideoSourceCount == 0)
                        {
                            cameraVideoInfo.m_nUID = camera.m_nUID;
                        }
                        // The request goes to the parent's m_nParentPID, the storage above the
                        // camera's device. A missing parent ends the method with FAIL, so later
                        // cameras are not processed, while requests already sent for earlier
                        // cameras stand.
                        Unit deviceRecord = GetParentPFromObjlist(camera.m_nUID);	
                        if (deviceRecord == null)
                        {
                            return RET_TYPE.RET_TYPE_FAIL;
                        }
                        // Video Camera Ch 변경
                        RequestObj requestObj = new RequestObj();
                        requestObj.m_nCommand = REQ_TYPE.MOD_CAMERA_VIDEO_INFO;
                        requestObj.m_nStorageUID = deviceRecord.m_nParentPID;
                        requestObj.m_lstData.Add(cameraVideoInfo);
                        // A remoting failure likewise stops the loop at this camera.
                        if (RequestToRemoting(requestObj) != RET_TYPE.RET_TYPE_SUCCESS)
                        {
                            return RET_TYPE.RET_TYPE_FAIL;
                        }
                    }
                }
            }

            return RET_TYPE.RET_TYPE_SUCCESS;
        }

        private RET_TYPE OnEventDisconnectDevice(EventObj eventObj)
        {
            // The first item is taken as the Device without checking the count. When the event
            // carries child units, its own objects are marked CONNECTION_NONE and applied through
            // UpdateDeviceObjlistWithEvent; when it carries only the device, the family is rebuilt
            // from the object list instead.
            Device device = (Device)eventObj.m_lstData[0];
            if (eventObj.m_lstData.Count > 1)
            {
                // media remote 와 ptz remote 사용 객체들을 unit viewer 로 전달해야 안전하므로 연결 해제 상태로 변경 갱신 처리후 전달
                device.SetUnitStatus((int)UNIT_STATUS.CONNECTION_NONE);
                for (int i = 1; i < eventObj.m_lstData.Count; i++)
                {
                    Unit unit = (Unit)eventObj.m_lstData[i];
                    unit.SetUnitStatus((int)UNIT_STATUS.CONNECTION_NONE);
                    if (unit.m_nType == UNIT_TYPE.CAMERA)
                    {
                        ((Camera)unit).SetRecordFailStatus(RECORD_SUB_FAIL.NONE);
                    }
                }
                if (UpdateDeviceObjlistWithEvent(eventObj, false) != RET_TYPE.RET_TYPE_SUCCESS)	// UpdateStatus
                {
                    return RET_TYPE.RET_TYPE_FAIL;
                }
            }
            else
            {
                // In the device-only path, the family read from the object list replaces the
                // event's data, so later consumers of eventObj see every unit with
                // CONNECTION_NONE. A failed write returns at once, leaving earlier units already
                // written and the event list only partly filled.
                List<Unit> lstUnit = new List<Unit>();
                GetDeviceFamilyFromObjlist(ref lstUnit, device.m_nUID);
                eventObj.m_lstData.Clear();
                for (int i = 0; i < lstUnit.Count; i++)
                {
                    lstUnit[i].SetUnitStatus((int)UNIT_STATUS.CONNECTION_NONE);
                    if (lstUnit[i].m_nType == UNIT_TYPE.CAMERA)
                    {
                        ((Camera)lstUnit[i]).SetRecordFailStatus(RECORD_SUB_FAIL.NONE);
                    }
                    lock (lockObjList)	// 상태가 변경되어 1건만 별도로 abc_object에 기록
                    {
                        if (UpdateUnitToObjlist(lstUnit[i]) != RET_TYPE.RET_TYPE_SUCCESS)
                        {
                            return RET_TYPE.RET_TYPE_FAIL;
                        }
                    }
                    eventObj.m_lstData.Add(lstUnit[i]);
                }
            }

            return RET_TYPE.RET_TYPE_SUCCESS;
        }

        private RET_TYPE OnEventConnectFail(EventObj eventObj)
        {
            // This handler follows the same steps as OnEventDisconnectDevice but sets
            // DEVICE_DISABLE instead of CONNECTION_NONE. That flag is what ConnectToDevice later
            // checks before re-adding the family to the data system rather than connecting.
            Device device = (Device)eventObj.m_lstData[0];
            // As in the disconnect path, the listed units are marked and the object list is
            // updated through the event.
            if (eventObj.m_lstData.Count > 1)
            {
                // media remote 와 ptz remote 사용 객체들을 unit viewer 로 전달해야 안전하므로 연결 실패 상태로 변경 갱신 처리후 전달
                device.SetUnitStatus((int)UNIT_STATUS.DEVICE_DISABLE);
                for (int i = 1; i < eventObj.m_lstData.Count; i++)
                {
                    Unit unit = (Unit)eventObj.m_lstData[i];
                    unit.SetUnitStatus((int)UNIT_STATUS.DEVICE_DISABLE);
                    if (unit.m_nType == UNIT_TYPE.CAMERA)
                    {
                        ((Camera)unit).SetRecordFailStatus(RECORD_SUB_FAIL.NONE);
                    }
                }
                if (UpdateDeviceObjlistWithEvent(eventObj, false) != RET_TYPE.RET_TYPE_SUCCESS)	// UpdateStatus
                {
                    return RET_TYPE.RET_TYPE_FAIL;
                }
            }
            else
            {
                // With only the device in the event, the family from the object list replaces the
                // event's data, and each unit is written back on its own under lockObjList. An
                // early failure leaves the units already written as disabled.
                List<Unit> lstUnit = new List<Unit>();
                GetDeviceFamilyFromObjlist(ref lstUnit, device.m_nUID);
                eventObj.m_lstData.Clear();
                for (int i = 0; i < lstUnit.Count; i++)
                {
                    lstUnit[i].SetUnitStatus((int)UNIT_STATUS.DEVICE_DISABLE);
                    if (lstUnit[i].m_nType == UNIT_TYPE.CAMERA)
                    {
                        ((Camera)lstUnit[i]).SetRecordFailStatus(RECORD_SUB_FAIL.NONE);
                    }
                    lock (lockObjList)	// 상태가 변경되어 1건만 별도로 abc_object에 기록
                    {
                        if (UpdateUnitToObjlist(lstUnit[i]) != RET_TYPE.RET_TYPE_SUCCESS)
                        {
                            return RET_TYPE.RET_TYPE_FAIL;
                        }
                    }
                    eventObj.m_lstData.Add(lstUnit[i]);
                }
            }

            // This log line is written only after every update above has succeeded.
            NVRUtil.OutputDebugString(LOG.LEVEL6, this, String.Format("OnDisconnectDevice - Because of response[ERR_LOGIN_NOT_ALLOWED], Set device Disable."));

            return RET_TYPE.RET_TYPE_SUCCESS;
        }

        #endregion
    }
}
