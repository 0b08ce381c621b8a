/*
 * Handles creation requests in the master system manager: a device with its cameras, alarm points
 * and video inputs, plus schedules, holidays and archiving schedules. It also picks a free drive
 * letter. Device creation validates the request and writes each unit to the database and the
 * in-memory object list. It then assigns camera activation slots on the local storage server,
 * links alarm inputs and video sources to cameras, and forwards the non-device units to remoting
 * in one sub-request. Schedule, holiday and archiving-schedule creation each send one request per
 * storage server in the object list and stop at the first failed send. Name checks read the
 * in-memory object list rather than the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;


using System.IO;
using System.IO.Ports;

using CommonLib;
using CommonLib.Control;

using CommonLib.Units;


using PipLibrary;

using System.Management;

namespace DllMstrSysMan
{
    partial class SystemControl
    {


        /// <summary>
        /// Expects reqObj.m_lstData[0] to be the Device and the remaining entries to be its child
        /// units. List order matters, because a VIDEO_IN unit takes as parent the camera created
        /// most recently before it. Returns FAIL early on a missing local storage server, a
        /// non-Device first entry or a MAC clash. Later failures stop partway, so units already
        /// written to the DB and object list stay there.
        /// </summary>
        RET_TYPE OnCreateDevice(RequestObj reqObj)
        {
            MasterServer masterServer = GetMasterServerFromObjlist();
            StorageServer storageServer = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;

            if (storageServer == null)
                return RET_TYPE.FAIL;

            Device device = reqObj.m_lstData[0] as Device;
            if (device == null)
                return RET_TYPE.FAIL;

            // The check has already sent a delete request for the incoming device before a clash
            // is reported here as DEVICE_MAC_DUPLICATION.
            if (CheckDeviceDuplicationWithMAC(device) == RET_TYPE.FAIL)
            {
                reqObj.m_nResCode = RES_CODE.DEVICE_MAC_DUPLICATION;
                return RET_TYPE.FAIL;
            }

             //같은 카 테고리의 비디오 개수를 가져온다.
            this.SetDefaultDeviceVideoInfo(reqObj.m_lstData);
            // Model defaults are applied before the loop so every camera carries them. The count
            // from this call decides below whether cameras are reset to CH1 sources.
            int nVideoSourceCount = GetDeviceVideoSourceCount(reqObj.m_lstData);

            //Storage 에 생성 보고.
            RequestObj subReqObj = new RequestObj();
            // This sequence ID is replaced by reqObj's sequence ID before the sub-request is sent.
            subReqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();// MAKE SEQ_ID TO STORAGE SERVER
            // The sub-request is routed to the device's parent storage.
            subReqObj.m_nStorageUID = device.m_nParentPID;
            subReqObj.m_nCommand = REQ_TYPE.DIRECT_CTRL;
            subReqObj.m_nSubCommand = SUB_REQ_TYPE.SUB_CREATE;
            subReqObj.m_nParam = 22;

            // Holds the UID of the last camera created in this request. It stays 0 until a camera
            // is processed, so a VIDEO_IN listed before any camera gets parent 0.
            uint parentPID = 0;
            // The collected alarm-input UIDs are later linked to every camera forwarded in this
            // request.
            List<uint> lstAlarmInUID = new List<uint>();

            for (int i = 0; i < reqObj.m_lstData.Count; i++)
            {
                Unit unit = reqObj.m_lstData[i] as Unit;

                if (unit != null)
                {
                    if (unit.m_nType == UNIT_TYPE.CAMERA)
                    {
                        Camera camera = unit as Camera;
                        if (camera == null)
                            continue;

                        // Cameras are parented using the device UID as it stands in the request,
                        // since device-type units are updated below, not re-created.
                        camera.m_nParentPID = device.m_nUID;
                        camera.m_nDepthP = (byte)STORAGE_SERVER_DEPTH.CAMERA;
                        camera.m_nVideoSourceCount = nVideoSourceCount;
                        // When the device reports no video sources, all five source selections
                        // fall back to CH1.
                        if (nVideoSourceCount == 0)
                        {
                            camera.m_LiveVideoSource = VIDEO_SOURCE.CH1;
                            camera.m_LiveVideoSource2 = VIDEO_SOURCE.CH1;
                            camera.m_RecordVideoSource = VIDEO_SOURCE.CH1;
                            camera.m_RecordVideoSource2 = VIDEO_SOURCE.CH1;
                            camera.m_MobileVideoSource = VIDEO_SOURCE.CH1;
                        }

                        // When the registered maximum device count is 16 or less, each new camera
                        // gets an automatic-removal value of 16. Otherwise it keeps the value it
                        // arrived with.
                        if (masterServer.m_regInfo.m_nMaxDeviceCount <= 16)
                            camera.m_Record.m_nAutoRemoveDay = 16;
                    }
                    else if (unit.m_nType == UNIT_TYPE.ALARM_IN)
                    {
                        unit.m_nParentPID = device.m_nUID;
                        unit.m_nDepthP = (byte)STORAGE_SERVER_DEPTH.ALARM_IN;
                    }
                    else if (unit.m_nType == UNIT_TYPE.ALARM_OUT)
                    {
                        unit.m_nParentPID = device.m_nUID;
                        unit.m_nDepthP = (byte)STORAGE_SERVER_DEPTH.ALARM_OUT;
                    }
                    else if (unit.m_nType == UNIT_TYPE.VIDEO_IN)
                    {
                        unit.m_nParentPID = parentPID;
                        unit.m_nDepthP = (byte)STORAGE_SERVER_DEPTH.VIDEO_IN;
                    }

                    // Device-type units already exist, so they are updated. Every other unit is
                    // inserted, and CreateUnitToDB takes it by ref, so the UID read from unit
                    // afterwards is whatever that call leaves.
                    if (unit.m_nType == UNIT_TYPE.PRIMARY_DEVICE ||
                        unit.m_nType == UNIT_TYPE.SECONDARY_DEVICE ||
                        unit.m_nType == UNIT_TYPE.EXTENDED_DEVICE ||
                        unit.m_nType == UNIT_TYPE.DEVICE_JPEG ||
                        unit.m_nType == UNIT_TYPE.UPNP_DEVICE)
                    {
                        if (UpdateUnitToDB(unit) != RET_TYPE.SUCCESS)
                        {
                            reqObj.m_nResCode = RES_CODE.DB_CREATE_UNIT;
                            return RET_TYPE.FAIL;
                        }
                    }
                    else
                    {
                        if (CreateUnitToDB(ref unit) != RET_TYPE.SUCCESS)
                        {
                            reqObj.m_nResCode = RES_CODE.DB_CREATE_UNIT;
                            return RET_TYPE.FAIL;
                        }
                    }

                    if (unit.m_nType == UNIT_TYPE.CAMERA)
                    {
                        // Set before the activation search, so later VIDEO_IN units are parented
                        // to this camera even when no activation slot is free.
                        parentPID = unit.m_nUID;

                        Camera camera = unit as Camera;
                        if (camera == null)
                            continue;

                        bool bFind = false;

                        // Takes the first zero slot in the storage server's activation array, and
                        // the activation index is 1-based. For example, slots [7, 0, 0] give slot
                        // 1 and index 2. With no zero slot the camera stays inactive and the
                        // second DB update is skipped.
                        for (int l = 0; l < storageServer.m_arrActivatedCamUID.Length; l++)
                        {
                            if (storageServer.m_arrActivatedCamUID[l] == 0)
                            {
                                bFind = true;
                                storageServer.m_arrActivatedCamUID[l] = camera.m_nUID;
                                camera.m_bActivated = 1;
                                camera.m_nActivationIndex = l + 1;
                                break;
                            }
                        }

                        if (bFind)
                        {
                            // A second write stores the activation flag and index, which depend on
                            // the UID assigned by the create call above.
                            if ( UpdateUnitToDB(unit) != RET_TYPE.SUCCESS)
                            {
                                reqObj.m_nResCode = RES_CODE.DB_CREATE_UNIT;
                                return RET_TYPE.FAIL;
                            }
                        }
                    }
                    else if (unit.m_nType == UNIT_TYPE.ALARM_IN)
                    {
                        lstAlarmInUID.Add(unit.m_nUID);
                    }


                    // The object list is split the same way: a device-type update failure reports
                    // UNKNOWN, and an insert failure reports DUPLICATION_UID.
                    if (unit.m_nType == UNIT_TYPE.PRIMARY_DEVICE ||
                        unit.m_nType == UNIT_TYPE.SECONDARY_DEVICE ||
                        unit.m_nType == UNIT_TYPE.EXTENDED_DEVICE ||
                        unit.m_nType == UNIT_TYPE.DEVICE_JPEG ||
                        unit.m_nType == UNIT_TYPE.UPNP_DEVICE)
                    {
                        if (UpdateUnitToObjlist(unit) != RET_TYPE.SUCCESS)
                        {
                            reqObj.m_nResCode = RES_CODE.UNKNOWN;
                            return RET_TYPE.FAIL;
                        }
                    }
                    else
                    {
                        if (InsertUnitToObjlist(unit) != RET_TYPE.SUCCESS)
                        {
                            reqObj.m_nResCode = RES_CODE.DUPLICATION_UID;
                            return RET_TYPE.FAIL;
                        }
                    }

                    // Device-type units never go into the sub-request; only the child units are
                    // forwarded.
                    if (unit.m_nType != UNIT_TYPE.PRIMARY_DEVICE &&
                        unit.m_nType != UNIT_TYPE.SECONDARY_DEVICE &&
                        unit.m_nType != UNIT_TYPE.EXTENDED_DEVICE &&
                        unit.m_nType != UNIT_TYPE.DEVICE_JPEG &&
                        unit.m_nType != UNIT_TYPE.UPNP_DEVICE)
                    {
                        //managers 이외에 다른 contrller 에서 multi 생성시는 managers 에서 생성한 결과를 받아 처리한다.
                        subReqObj.m_lstData.Add(unit);
                    }
                }
            }

            // Called after every camera has taken its slot and before the storage server is sent
            // out as a camera-activation update.
            GetActivatedCameraInfo(storageServer);

            //처음 한대가 등록되거나 prerecording time 이 설정이 변경되었으면
            bool bUpdatePreRecTime = UpdateCameraPreRecordingTime(storageServer.m_nUID);

            storageServer.m_nEventType = EVENT_TYPE.UNIT_UPDATE;
            if (SendObjectEvent(storageServer, EVENT_TYPE.UNIT_UPDATE, 0, SUB_EVENT_TYPE.UPDATE_CAMERA_ACTIVATION) != RET_TYPE.SUCCESS)
                return RET_TYPE.FAIL;

            if (bUpdatePreRecTime)
            {
                if (UpdateStorageMaxPreRecTimeToStorage(storageServer) != RET_TYPE.SUCCESS)
                    return RET_TYPE.FAIL;
            }

            // Runs only when at least one alarm input was created. Each forwarded camera then gets
            // the same list instance, not a copy, and is written to the DB again.
            if (lstAlarmInUID.Count > 0)
            {
                for (int i = 0; i < subReqObj.m_lstData.Count; i++)
                {
                    Unit unit = subReqObj.m_lstData[i] as Unit;
                    if (unit != null)
                    {
                        if (unit.m_nType == UNIT_TYPE.CAMERA)
                        {
                            Camera camera = unit as Camera;
                            if (camera != null)
                            {
                                //alarm in uid 
                                camera.m_lstLinkedAlarmInUID.Clear();
                                // All cameras share this one list object, so a change made through
                                // one camera shows in all of them.
                                camera.m_lstLinkedAlarmInUID = lstAlarmInUID;
                                if (UpdateUnitToDB(camera) != RET_TYPE.SUCCESS)
                                {
                                    reqObj.m_nResCode = RES_CODE.DB_CREATE_UNIT;
                                    return RET_TYPE.FAIL;
                                }
                            }
                        }
                    }
                }
            }

            MAN_TYPE popType = MAN_TYPE.NONE;
            uint nPopUID = 0;
            // The caller's requestor, session and sequence ID move onto subReqObj, so the
            // forwarded create carries the original request's identity rather than the fresh
            // sequence ID set above.
            reqObj.PopRequestor(ref popType, ref nPopUID);
            subReqObj.PushRequestor(popType, nPopUID);
            subReqObj.m_lSessionID = reqObj.m_lSessionID;
            subReqObj.m_nSeqID = reqObj.m_nSeqID;

            // Needs the UIDs created in the loop and the VIDEO_IN units already in subReqObj, so
            // it must run after the loop and before forwarding.
            if( this.SetDefaultVideoSourceToCamera(subReqObj,device) != RET_TYPE.SUCCESS )
            {
                return RET_TYPE.FAIL;
            }

            if (RequestToRemoting(subReqObj) != RET_TYPE.SUCCESS)
                return RET_TYPE.FAIL;

            // Reached only after a successful forward.
            CheckUnitRelationalIntegrity();

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Compares the incoming device's MAC, ignoring case, against primary, secondary, extended
        /// and JPEG devices in the object list, skipping those with status -1. On the first match
        /// it sends a SET_OBJECT delete for the incoming device to its parent storage and returns
        /// FAIL, whatever that send returns. SUCCESS means no match was found.
        /// </summary>
        RET_TYPE CheckDeviceDuplicationWithMAC(Device device)
        {
            List<Unit> lstDevice = new List<Unit>();
            GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.PRIMARY_DEVICE);
            GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.SECONDARY_DEVICE);
            GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.EXTENDED_DEVICE);
            GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.DEVICE_JPEG);

            foreach (Device dev in lstDevice)
            {
                if (dev.m_strMACAddress.Equals(device.m_strMACAddress, StringComparison.OrdinalIgnoreCase) &&
                    dev.m_nStatus != -1)
                {
                    var removeReqObj = new RequestObj();
                    removeReqObj.m_nCommand = REQ_TYPE.SET_OBJECT;
                    removeReqObj.m_nSubCommand = SUB_REQ_TYPE.SUB_DELETE;
                    removeReqObj.m_nStorageUID = device.m_nParentPID;
                    removeReqObj.m_lstData.Clear();
                    removeReqObj.m_lstData.Add(device);

                    if (RequestToRemoting(removeReqObj) != RET_TYPE.SUCCESS)
                        return RET_TYPE.FAIL;
                    else
                        return RET_TYPE.FAIL;
                }
            }
            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Chooses one resolution, quality and frame rate from the exact model name in lstData[0]
        /// and writes them to each camera in the rest of the list. Two listed models get 1080p,
        /// LEVEL4 and 25 fps, and one gets VGA, LEVEL2 and 1 fps. Every other name gets 1080p,
        /// LEVEL6 and 30 fps. Entries after the first are cast straight to Unit, so a non-Unit
        /// entry throws.
        /// </summary>
        RET_TYPE SetDefaultDeviceVideoInfo(List<BaseObj> lstData)
        {
            CAMERA_RESOLUTION resolution = CAMERA_RESOLUTION.CAMERA_4CIF;
            CAMERA_QUALITY quality = CAMERA_QUALITY.LEVEL1;
            int frameRate = 0;

            Device dev = lstData[0] as Device;
            if (dev == null)
                return RET_TYPE.FAIL;

            if (dev.m_strModelName == "SNC-B2315" || dev.m_strModelName == "SNC-B5395")
            {
                resolution = CAMERA_RESOLUTION.CAMERA_FULLHD_1080p;
                quality = CAMERA_QUALITY.LEVEL4;
                frameRate = 25;
            }
            else if (dev.m_strModelName == "SNC-M300")
            {
                resolution = CAMERA_RESOLUTION.CAMERA_VGA;
                quality = CAMERA_QUALITY.LEVEL2;
                frameRate = 1;
            }
            else if (dev.m_strModelName == "SNT-1010")
            {
                resolution = CAMERA_RESOLUTION.CAMERA_FULLHD_1080p;
                quality = CAMERA_QUALITY.LEVEL6;
                frameRate = 30;
            }
            else
            {
                resolution = CAMERA_RESOLUTION.CAMERA_FULLHD_1080p;
                quality = CAMERA_QUALITY.LEVEL6;
                frameRate = 30;
            }

            for (int i = 1; i < lstData.Count; i++)
            {
                Unit unit = (Unit)lstData[i];
                if (unit.m_nType == UNIT_TYPE.CAMERA)
                {
                    Camera camObj = unit as Camera;
                    if (camObj != null)
                    {
                        camObj.m_NormalCamResolution = resolution;
                        camObj.m_NormalCamQuality = quality;
                        camObj.m_NormalCamFrameRate = frameRate;
                    }
                }
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Rewrites the caller's reqObj in place to a direct create and forwards that same object.
        /// </summary>
        RET_TYPE OnCreateCamera(RequestObj reqObj)
        {
            reqObj.m_nCommand = REQ_TYPE.DIRECT_CTRL;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.SUB_CREATE;

            if (RequestToRemoting(reqObj) != RET_TYPE.SUCCESS)
                return RET_TYPE.FAIL;

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// For each camera in reqObj, chooses video-input units as its live, record, second-live
        /// and mobile sources. The camera is updated in the object list under lockObjList and then
        /// in the DB. Every entry of m_lstData is cast to Unit, and filtered entries to Camera or
        /// Video, so the list must hold only such units.
        /// </summary>
        RET_TYPE SetDefaultVideoSourceToCamera(RequestObj reqObj,Device device)
        {
            IEnumerable<Camera> camList = from obj in reqObj.m_lstData.Cast<Unit>() where obj.m_nType == UNIT_TYPE.CAMERA select (Camera)obj;

            foreach (Camera camObj in camList)
            {
                // The query is lazy, so it re-reads m_lstData on each foreach over it.
                IEnumerable<Video> videoList = from obj in reqObj.m_lstData.Cast<Unit>() where obj.m_nType == UNIT_TYPE.VIDEO_IN select (Video)obj;

                // Object-list updates happen under lockObjList, while the DB write happens
                // outside the lock.
                lock (lockObjList)
                {
                    bool bPrimary = false;
                    bool bSecondary = false;

                    foreach (Video videoObj in videoList)
                    {
                        // A video belongs to the camera when byte 7 of both OIDs is equal. For
                        // devices whose display name contains either listed string, every video
                        // passes this test.
                        if (camObj.m_byteOID[7] == videoObj.m_byteOID[7] || 
                            device.m_strDisplayName.Contains("SPE-1600") ||
                            device.m_strDisplayName.Contains("SPE-400"))
                        {
                            //Virtual Video Source는 Video에 넣지 않는다.
                            if ((videoObj.m_nStatus & 512) != 512)
                            {
                                // Byte 8 of the video OID picks the role: 2 fills the live and
                                // record UIDs, and 0xa fills the second-live and mobile UIDs. The
                                // VIDEO_SOURCE channel fields are left as they are here. When
                                // several videos match one role, the last one wins.
                                if (videoObj.m_byteOID[8] == 2)
                                {
                                    camObj.m_nLiveVideoSourceUID = videoObj.m_nUID;
                                    camObj.m_nRecordVideoSourceUID = videoObj.m_nUID;
                                    bPrimary = true;
                                }
                                else if (videoObj.m_byteOID[8] == 0xa)
                                {
                                    camObj.m_nLiveVideoSource2UID = videoObj.m_nUID;
                                    camObj.m_nMobileVideoSourceUID = videoObj.m_nUID;
                                    bSecondary = true;
                                }
                            }
                        }
                    }

                    // Fallback when neither role was found: the last video with matching byte 7
                    // and status exactly 1 fills all four UIDs. Its byte 8 sets all four channels,
                    // so byte 8 = 4 gives CH5.
                    if (!bPrimary && !bSecondary)
                    {
                        foreach (Video videoObj in videoList)
                        {
                            if (camObj.m_byteOID[7] == videoObj.m_byteOID[7] && videoObj.m_nStatus == 1)
                            {
                                camObj.m_nLiveVideoSourceUID = videoObj.m_nUID;
                                camObj.m_nLiveVideoSource2UID = videoObj.m_nUID;
                                camObj.m_nRecordVideoSourceUID = videoObj.m_nUID;
                                camObj.m_nMobileVideoSourceUID = videoObj.m_nUID;
                                camObj.m_LiveVideoSource = GetVideoSourceIndex(videoObj.m_byteOID[8]);
                                camObj.m_LiveVideoSource2 = GetVideoSourceIndex(videoObj.m_byteOID[8]);
                                camObj.m_RecordVideoSource = GetVideoSourceIndex(videoObj.m_byteOID[8]);
                                camObj.m_MobileVideoSource = GetVideoSourceIndex(videoObj.m_byteOID[8]);
                            }
                        }
                    }
                    else
                    {
                        // With a primary but no secondary, the same status-1 rule fills only the
                        // second-live and mobile sources. When a secondary was found, nothing more
                        // changes.
                        if (!bSecondary)
                        {
                            foreach (Video videoObj in videoList)
                            {
                                if (camObj.m_byteOID[7] == videoObj.m_byteOID[7] && videoObj.m_nStatus == 1)
                                {
                                    camObj.m_nLiveVideoSource2UID = videoObj.m_nUID;
                                    camObj.m_nMobileVideoSourceUID = videoObj.m_nUID;
                                    camObj.m_LiveVideoSource2 = GetVideoSourceIndex(videoObj.m_byteOID[8]);
                                    camObj.m_MobileVideoSource = GetVideoSourceIndex(videoObj.m_byteOID[8]);
                                }
                            }
                        }
                    }

                    // A failure returns from inside the lock, which the lock statement releases,
                    // and cameras handled earlier stay updated.
                    if (UpdateUnitToObjlist(camObj) != RET_TYPE.SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.DUPLICATION_UID;
                        return RET_TYPE.FAIL;
                    }
                }

                // A DB failure reports DB_CREATE_UNIT while the object list already holds the new
                // sources.
                if (UpdateUnitToDB(camObj) != RET_TYPE.SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.DB_CREATE_UNIT;
                    return RET_TYPE.FAIL;
                }
            }

            return RET_TYPE.SUCCESS;
        }


        /// <summary>
        /// Maps byte 8 of a video OID in the range 0 to 10 to CH1 to CH11, so 4 gives CH5. Any
        /// other value, such as 12, falls through to CH3.
        /// </summary>
        VIDEO_SOURCE GetVideoSourceIndex(uint index)
        {
            switch(index)
            {
                case 0 : return VIDEO_SOURCE.CH1;
                case 1 : return VIDEO_SOURCE.CH2;
                case 2 : return VIDEO_SOURCE.CH3;
                case 3 : return VIDEO_SOURCE.CH4;
                case 4 : return VIDEO_SOURCE.CH5;
                case 5 : return VIDEO_SOURCE.CH6;
                case 6 : return VIDEO_SOURCE.CH7;
                case 7 : return VIDEO_SOURCE.CH8;
                case 8 : return VIDEO_SOURCE.CH9;
                case 9 : return VIDEO_SOURCE.CH10;
                case 10 : return VIDEO_SOURCE.CH11;
            }

            //LIVE 기본값 2
            return VIDEO_SOURCE.CH3;
        }

        /// <summary>
        /// Returns FAIL when another unit of the same type in the object list has a name that
        /// compares equal by CompareTo, which is culture-sensitive. The unit's own UID is excluded,
        /// so keeping a unit's current name passes. A camera whose stored parent device uses ONVIF
        /// skips the check, and a camera not yet in the object list is always checked.
        /// </summary>
        RET_TYPE CheckDuplicateName(Unit unit)
        {
            if (unit.m_nType == UNIT_TYPE.CAMERA)
            {
                Unit tmpUnit = GetUnitFromObjlist(unit.m_nUID);
                if (tmpUnit != null)
                {
                    Device parent = GetUnitFromObjlist(tmpUnit.m_nParentPID) as Device;
                    if (parent != null)
                    {
                        if (parent.m_nDeviceProtocolType == (uint)NETWORK_PROTOCOL.ONVIF)
                        {
                            return RET_TYPE.SUCCESS;
                        }
                    }
                }
            }


            //마스터 서버에서 이미 작업 끝났다고 메시지 보내면, DB 의 갱신되는 타이밍이 조금 다를 수 있기 때문에 메모리의 유닛 리스트를 이용하는 것으로 완료
            List<Unit> lstUnitObjList = new List<Unit>();
            GetUnitListFromObjlist(ref lstUnitObjList, unit.m_nType);

            foreach (Unit tmpUnit in lstUnitObjList)
            {
                //같은 Type에 이름이 같은 다른 UID가 있으면 return FAIL;
                if (tmpUnit.m_nUID != unit.m_nUID &&
                    tmpUnit.m_strName.CompareTo(unit.m_strName) == 0)
                {
                    return RET_TYPE.FAIL;
                }
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Returns FAIL for a non-Device unit. It also fails a non-ONVIF device whose name equals
        /// that of another primary, secondary, extended or JPEG device with status other than -1.
        /// ONVIF devices pass without any comparison.
        /// </summary>
        RET_TYPE CheckDuplicateDeviceName(Unit unit)
        {
            Device device = unit as Device;
            if (device == null)
                return RET_TYPE.FAIL;

            if (device.m_nDeviceProtocolType != (uint)NETWORK_PROTOCOL.ONVIF)
            {
                List<Unit> lstUnitObjList;

                lstUnitObjList = new List<Unit>();
                GetUnitListFromObjlist(ref lstUnitObjList, UNIT_TYPE.PRIMARY_DEVICE);
                GetUnitListFromObjlist(ref lstUnitObjList, UNIT_TYPE.SECONDARY_DEVICE);
                GetUnitListFromObjlist(ref lstUnitObjList, UNIT_TYPE.EXTENDED_DEVICE);
                GetUnitListFromObjlist(ref lstUnitObjList, UNIT_TYPE.DEVICE_JPEG);

                foreach (Unit tmpUnit in lstUnitObjList)
                {
                    if (tmpUnit.m_nStatus != -1 &&
                        tmpUnit.m_nUID != unit.m_nUID &&
                        tmpUnit.m_strName.CompareTo(unit.m_strName) == 0)
                    {
                        return RET_TYPE.FAIL;
                    }
                }
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Validates the schedule in m_lstData[0], fills its empty day slots, creates it through
        /// OnCreateSimpleUnit, then sends it to each storage server.
        /// </summary>
        RET_TYPE CreateSchedule(RequestObj reqObj)
        {
            Unit unit = reqObj.m_lstData[0] as Unit;
            if (unit == null)
                return RET_TYPE.FAIL;

            if (CheckDuplicateName(unit) == RET_TYPE.FAIL)
            {
                reqObj.m_nResCode = RES_CODE.DUPLICATION_NAME_UNKNOWNID;
                return RET_TYPE.FAIL;
            }

            // A parent missing from the object list passes. Only an existing parent of another
            // type is rejected as WRONG_INPUT.
            Unit parent = GetUnitFromObjlist(unit.m_nParentLID);
            if (parent != null && parent.m_nType != UNIT_TYPE.RECORD_SCHEDULE_GROUP)
            {
                reqObj.m_nResCode = RES_CODE.WRONG_INPUT;
                return RET_TYPE.FAIL;
            }

            ScheduleRecord record = unit as ScheduleRecord;
            if (record == null)
                return RET_TYPE.FAIL;

            // Slots 0 to 7 of m_aScheduleLineList are read, so the record must hold at least eight
            // lists. Each empty slot gets one line from 00:00 to 23:59, with the slot index as its
            // day and holiday use off. Slots that already hold lines are left as they are.
            for (int i = 0; i < 8; i++)
            {
                if (record.m_aScheduleLineList[i].Count == 0)
                {
                    ScheduleLine scheduleLine = new ScheduleLine();
                    scheduleLine.m_nParentLID = record.m_nUID;
                    scheduleLine.m_nDayOfWeek = i;
                    scheduleLine.m_nStartHour = 0;
                    scheduleLine.m_nStartMin = 0;
                    scheduleLine.m_nEndHour = 23;
                    scheduleLine.m_nEndMin = 59;
                    scheduleLine.m_bUseHoliday = 0;
                    record.m_aScheduleLineList[i].Add(scheduleLine);
                }
            }

            //1. 생성
            if (OnCreateSimpleUnit(reqObj) != RET_TYPE.SUCCESS)
                return RET_TYPE.FAIL;

            //2. 해당 StorageServer에 생성
            List<Unit> lstObjList = new List<Unit>();
            GetUnitListFromObjlist(ref lstObjList, UNIT_TYPE.STORAGE_SERVER);

            // A failed send stops the loop, so servers earlier in the list have the schedule and
            // later ones do not. The unit created above stays in place.
            foreach (Unit obj in lstObjList)
            {
                RequestObj subReqObj = new RequestObj();
                subReqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                subReqObj.m_nCommand = REQ_TYPE.GET_OBJECT;
                subReqObj.m_nSubCommand = SUB_REQ_TYPE.ADD_SCHEDULE;
                subReqObj.m_nStorageUID = obj.m_nUID;
                subReqObj.m_lstData.Add(unit);

                if (RequestToRemoting(subReqObj) != RET_TYPE.SUCCESS)
                    return RET_TYPE.FAIL;
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Collects the Holiday entries from m_lstData and sends them to each storage server;
        /// nothing is created locally. The foreach casts every entry to Unit, so a non-Unit entry
        /// throws.
        /// </summary>
        RET_TYPE CreateHoliday(RequestObj reqObj)
        {
            List<BaseObj> lstHoliday = new List<BaseObj>();
            foreach (Unit obj in reqObj.m_lstData)
            {
                Holiday holiday = obj as Holiday;
                if (holiday != null)
                {
                    lstHoliday.Add(holiday);
                }
            }

            if (lstHoliday.Count == 0)//처리되지 않은 나머지 holiday 목록을 삭제할 수 있도록
            {
                Holiday holiday = new Holiday();
                holiday.m_strName = "dummy";
                lstHoliday.Add(holiday);
            }

            //HDD Storage에만 생성
            List<Unit> lstObjList = new List<Unit>();
            GetUnitListFromObjlist(ref lstObjList, UNIT_TYPE.STORAGE_SERVER);

            foreach (Unit obj in lstObjList)
            {
                RequestObj subReqObj = new RequestObj();
                subReqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                subReqObj.m_nCommand = REQ_TYPE.GET_OBJECT;
                subReqObj.m_nSubCommand = SUB_REQ_TYPE.ADD_HOLIDAY;
                subReqObj.m_nStorageUID = obj.m_nUID;
                subReqObj.m_lstData.AddRange(lstHoliday);

                if (RequestToRemoting(subReqObj) != RET_TYPE.SUCCESS)
                    return RET_TYPE.FAIL;
            }
            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Uses the first ARCHIVING_SCHEDULE unit in the request. That unit is name-checked, the
        /// whole request is created through OnCreateSimpleUnit, and only that unit is sent to each
        /// storage server.
        /// </summary>
        RET_TYPE CreateArchivingSchedule(RequestObj reqObj)
        {
            ArchivingSchedule archSchUnit = new ArchivingSchedule();

            foreach (Unit unit in reqObj.m_lstData)
            {
                if (unit.m_nType == UNIT_TYPE.ARCHIVING_SCHEDULE)
                {
                    if (CheckDuplicateName(unit) == RET_TYPE.FAIL)
                    {
                        reqObj.m_nResCode = RES_CODE.DUPLICATION_NAME_UNKNOWNID;
                        return RET_TYPE.FAIL;
                    }

                    archSchUnit = unit as ArchivingSchedule;
                    break;
                }
            }

            if (archSchUnit == null)
                return RET_TYPE.FAIL;

            //1. 생성
            if (OnCreateSimpleUnit(reqObj) != RET_TYPE.SUCCESS)
                return RET_TYPE.FAIL;

            //2. 해당 StorageServer에 생성
            List<Unit> lstObjList = new List<Unit>();
            GetUnitListFromObjlist(ref lstObjList, UNIT_TYPE.STORAGE_SERVER);

            foreach (Unit obj in lstObjList)
            {
                RequestObj subReqObj = new RequestObj();
                subReqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                subReqObj.m_nCommand = REQ_TYPE.GET_OBJECT;
                subReqObj.m_nSubCommand = SUB_REQ_TYPE.ADD_ARCHIVING_SCHEDULE;
                subReqObj.m_nStorageUID = obj.m_nUID;
                subReqObj.m_lstData.Add(archSchUnit);

                if (RequestToRemoting(subReqObj) != RET_TYPE.SUCCESS)
                    return RET_TYPE.FAIL;
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Starting at D, advances past any letter used by a system drive or by a disk listed on
        /// the local storage server, and returns the first free letter as "X:". Each pass moves at
        /// most one letter per source, so the loop repeats until a pass changes nothing. Example
        /// with drives C, D, E and a storage disk F: pass 1 gives E, pass 2 gives F then G, pass 3
        /// changes nothing, and the result is "G:".
        /// </summary>
        RET_TYPE MakeNetworkDriveName(ref string strDriveName)
        {
            StorageServer pStorageServer = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;

            char cStart = 'D';  //D 부터 순서대로 체크..

            //System.IO.DriveInfo 에서 드라이브 이름을 찾는다.
            DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();
            bool bGetDiskUsed = false;
            do
            {
                char cPreDrvName = cStart;
                foreach (DriveInfo d in allDrives)
                {
                    // Only the first character of each name is compared after upper-casing, so
                    // "e:\" counts as E.
                    char cDriveName = d.Name.ToUpper()[0];
                    if (cDriveName.Equals(cStart))
                    {
                        cStart = (char)(cStart + 1);
                        break;
                    }
                }

                //PEGAUSUS Storage에서 만들어진 디스크가 있는 지 확인한다.
                foreach (DiskInfo info in pStorageServer.m_lstDiskInfo)
                {
                    char cDriveName = info.m_strName.ToUpper()[0];
                    if (cDriveName.Equals(cStart))
                    {
                        cStart = (char)(cStart + 1);
                        break;
                    }
                }

                // The loop ends on the first pass in which neither list moved the letter.
                bGetDiskUsed = (cPreDrvName != cStart);

            } while (bGetDiskUsed == true);

            //Z 를 넘은 경우 드라이브 문자를 다 사용한 경우임.
            if (cStart > 'Z')
            {
                return RET_TYPE.FAIL;
            }

            // Adding a char to a string gives text such as "G:".
            strDriveName = cStart + ":";

            return RET_TYPE.SUCCESS;
        }
   

    }
}
