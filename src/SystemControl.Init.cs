/*
 * Builds and starts up SystemControl's state and applies video-information responses to cameras.
 * Init takes the database, remote, license, health-check and client interfaces from
 * MstrSysManager. The Init* helpers seed a default master server row, load the object list from
 * the database into m_aObjectlist under lockObjList, reset unit statuses, start auto search and
 * read client info. InitUnitStatus works only on a loaded list, and InitClientInfo needs the
 * master server to be in it. OnGetVideoInfo walks video → camera → device, re-points camera stream
 * roles when an ONVIF profile token changes, saves through UpdateUnitToDB and notifies listeners.
 * The activation helpers rebuild a storage server's activated-camera and alarm-out UID arrays from
 * the object list.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;

using MSLib.MSInfo;

namespace DllMstrSysMan
{
	internal partial class SystemControl
	{
        /// <summary>
        /// Created unsignaled, so a wait on it blocks until some code calls Set.
        /// </summary>
        private System.Threading.ManualResetEvent m_hDeviceDisconnectDoneEvent = new System.Threading.ManualResetEvent(false);

		/// <summary>
		/// Held by InitObjList and InitUnitStatus while they read or replace m_aObjectlist.
		/// </summary>
		private readonly object lockObjList = new object();
		private readonly object lockDB = new object();
		private readonly object lockSysMan = new object();
		private readonly object lockRecord = new object();
        private readonly object lockCreateObj = new object();
        private readonly object lockDeleteObj = new object();
        private readonly object lockActivateCamObj = new object();
        private readonly object lockUpdateUserGroupObj = new object();

        private readonly object lockStorageServer = new object();

        ModelCap m_ModelCap = new ModelCap();
        RequestObj m_curReqMBackup = new RequestObj();

        /// <summary>
        /// Filled by InitSystemNICInfo through GetNetworkInfo.
        /// </summary>
        List<NicInfo> m_listNic = new List<NicInfo>();
        bool m_bCanWebServerStart = true;
        int maxCount = 2147470000;

        /// <summary>
        /// Finds the video named by the first VideoGetInfo in the response, then its parent camera
        /// and that camera's parent device, and returns RET_ERROR if any link is missing. For ONVIF
        /// devices it handles only that first entry and may re-point the camera's live, live-2,
        /// record, record-2 and mobile sources. For other devices it stores every entry in turn. On
        /// success it ends with one MSTR_UPDATED_CODEC event unless a zero codec count cleared the
        /// flag.
        /// </summary>
        private RET_TYPE OnGetVideoInfo(RequestObj resObj)
        {
            // Cleared when a reported codec count is zero. The video is still saved and the method
            // still returns success, but the final codec event is skipped.
            bool bSendObjectEvent = true;
            List<BaseObj> lstObj = new List<BaseObj>();
            // Only element 0 is type-checked here; the non-ONVIF branch below enumerates every
            // element of m_lstData.
            VideoGetInfo videoGetInfo0 = resObj.m_lstData[0] as VideoGetInfo;
            if (videoGetInfo0 == null)
            {
                OutputDebugString(DEBUG_LEVEL.DEBUG_ERROR, "OnGetVideoInfo", String.Format("$$$$$$ videoGetInfo0 is null!! $$$$$"));
                return RET_TYPE.RET_ERROR;
            }

            Video video0 = GetUnitFromObjlist(videoGetInfo0.m_nUID) as Video;
            if (video0 == null)
            {
                OutputDebugString(DEBUG_LEVEL.DEBUG_ERROR, "OnGetVideoInfo", String.Format("$$$$$$ Video is null!! uid[{0}] $$$$$", videoGetInfo0.m_nUID));
                return RET_TYPE.RET_ERROR;
            }

            // Both of these failures return RET_ERROR without a log line, unlike the two checks
            // above.
            Camera camera0 = GetUnitFromObjlist(video0.m_nParentPID) as Camera;
            if (camera0 == null)
            {
                return RET_TYPE.RET_ERROR;
            }
            else
            {
                Device device = GetUnitFromObjlist(camera0.m_nParentPID) as Device;
                if (device == null)
                {
                    return RET_TYPE.RET_ERROR;
                }
                else
                {
                    // In the ONVIF path each role is re-pointed on its own test, so one report can
                    // move several roles and send several profile events.
                    if (UnitUtil.IsONVIF(device))
                    {
                        // Fallback candidates for every role: the first child whose status equals
                        // STATUS_NORMAL exactly is chosen. A child carrying any extra status bit
                        // is passed over.
                        List<Unit> lstChildVideo = new List<Unit>();
                        GetPhysicalChildFromObjlist(ref lstChildVideo, camera0.m_nUID);
                        bool bChangedCamera = false;

                        //Live Video Source
                        Video liveVideo0 = GetUnitFromObjlist(camera0.m_nLiveVideoSourceUID) as Video;
                        // Re-points only when this video is the live source, it already had a
                        // non-empty profile token, and the new token differs. The first report for
                        // a video stores its token below and never triggers a change. These checks
                        // read the old token because the video's info is replaced only after all
                        // role checks.
                        if ((liveVideo0 != null) && (liveVideo0.m_nUID == videoGetInfo0.m_nUID) && (liveVideo0.m_VideoGetInfo.m_strProfileToken != "") && (liveVideo0.m_VideoGetInfo.m_strProfileToken != videoGetInfo0.m_strProfileToken))
                        {
                            // The stream found through GetSecondVideoUID from this video's OID is
                            // preferred. It is used only if it exists and its status lacks the
                            // STATUS_VIDEO_NOT_SUPPORTED bit; the mask test compares (status &
                            // bit) with bit.
                            Video video2 = GetUnitFromObjlist(GetSecondVideoUID(liveVideo0.m_byteOID)) as Video;
                            //Secondary 스트림이 이전에 없었는데 생겨서  Live를 Secondary로 변경
                            if ((video2 != null) && ((video2.m_nStatus & (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED) != (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED))
                            {
                                camera0.m_nLiveVideoSourceUID = video2.m_nUID;
                                camera0.m_LiveVideoSource = VIDEO_SOURCE.VIDEO_SOURCE_SECOND;
                            }
                            else
                            {
                                //Secondary 스트림이 이전에 있었는데 사라지고 2개 밖에 없는 카메라 일때
                                foreach (Video video in lstChildVideo)
                                {
                                    if (video.m_nStatus == (int)UNIT_STATUS.STATUS_NORMAL)
                                    {
                                        camera0.m_nLiveVideoSourceUID = video.m_nUID;
                                        // The role's VIDEO_SOURCE is recomputed from byte 8 of the
                                        // chosen child's OID, so the stored index matches the
                                        // stored UID.
                                        camera0.m_LiveVideoSource = GetVideoSourceIndex(video.m_byteOID[8]);
                                        break;
                                    }
                                }
                            }

                            // Set even when no fallback child was normal and the role kept its old
                            // UID. The camera is then still saved, reloaded and announced.
                            bChangedCamera = true;

                            // Each role writes a config log entry and a LIVE_VIDEO_PROFILE_CHANGED
                            // event carrying its own profile value.
                            InsertLog(LOG_TYPE.MSTR_CONFIG_CAMERA, camera0, (int)NIW_VIDEO_PROFILE.NIW_VIDEO_PROFILE_LIVE);
                            CameraVideoProfileInfo cameraVideoProfileInfo = new CameraVideoProfileInfo();
                            cameraVideoProfileInfo.m_Camera = camera0;
                            cameraVideoProfileInfo.m_nVideoProfile = NIW_VIDEO_PROFILE.NIW_VIDEO_PROFILE_LIVE;
                            SendObjectEvent(cameraVideoProfileInfo, EVENT_TYPE.LIVE_VIDEO_PROFILE_CHANGED);
                        }

                        //Live Video Source 2
                        Video liveVideo02 = GetUnitFromObjlist(camera0.m_nLiveVideoSource2UID) as Video;
                        // Live source 2 prefers the stream from GetTenthVideoUID, then the one
                        // from GetSecondVideoUID, then the first normal child. Each candidate must
                        // pass the same not-supported bit test.
                        if ((liveVideo02 != null) && (liveVideo02.m_nUID == videoGetInfo0.m_nUID) && (liveVideo02.m_VideoGetInfo.m_strProfileToken != "") && (liveVideo02.m_VideoGetInfo.m_strProfileToken != videoGetInfo0.m_strProfileToken))
                        {
                            // Both candidates are looked up before testing, because the second one
                            // is needed when the first one is rejected.
                            Video video10 = GetUnitFromObjlist(GetTenthVideoUID(liveVideo02.m_byteOID)) as Video;
                            Video video2 = GetUnitFromObjlist(GetSecondVideoUID(liveVideo02.m_byteOID)) as Video;
                            //10th 스트림이 이전에 없었는데 생겨서  Live2를 10th로 변경
                            if ((video10 != null) && ((video10.m_nStatus & (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED) != (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED))
                            {
                                camera0.m_nLiveVideoSource2UID = video10.m_nUID;
                                camera0.m_LiveVideoSource2 = VIDEO_SOURCE.VIDEO_SOURCE_TENTH;
                            }
                            else if ((video2 != null) && ((video2.m_nStatus & (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED) != (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED))
                            {
                                camera0.m_nLiveVideoSource2UID = video2.m_nUID;
                                camera0.m_LiveVideoSource2 = VIDEO_SOURCE.VIDEO_SOURCE_SECOND;
                            }
                            else
                            {
                                //10th 스트림이 이전에 있었는데 사라지고 Secondary가 없을 경우
                                foreach (Video video in lstChildVideo)
                                {
                                    if (video.m_nStatus == (int)UNIT_STATUS.STATUS_NORMAL)
                                    {
                                        camera0.m_nLiveVideoSource2UID = video.m_nUID;
                                        camera0.m_LiveVideoSource2 = GetVideoSourceIndex(video.m_byteOID[8]);
                                        break;
                                    }
                                }
                            }

                            bChangedCamera = true;

                            InsertLog(LOG_TYPE.MSTR_CONFIG_CAMERA, camera0, (int)NIW_VIDEO_PROFILE.NIW_VIDEO_PROFILE_SECONDARY);
                            CameraVideoProfileInfo cameraVideoProfileInfo = new CameraVideoProfileInfo();
                            cameraVideoProfileInfo.m_Camera = camera0;
                            cameraVideoProfileInfo.m_nVideoProfile = NIW_VIDEO_PROFILE.NIW_VIDEO_PROFILE_SECONDARY;
                            SendObjectEvent(cameraVideoProfileInfo, EVENT_TYPE.LIVE_VIDEO_PROFILE_CHANGED);
                        }

                        //Record Video Source
                        Video recVideo0 = GetUnitFromObjlist(camera0.m_nRecordVideoSourceUID) as Video;
                        // The record source follows the same rules as the live source: the second
                        // stream if usable, else the first normal child.
                        if ((recVideo0 != null) && (recVideo0.m_nUID == videoGetInfo0.m_nUID) && (recVideo0.m_VideoGetInfo.m_strProfileToken != "") && (recVideo0.m_VideoGetInfo.m_strProfileToken != videoGetInfo0.m_strProfileToken))
                        {
                            Video video2 = GetUnitFromObjlist(GetSecondVideoUID(recVideo0.m_byteOID)) as Video;
                            //Secondary 스트림이 이전에 없었는데 생겨서Record를 Secondary로 변경
                            if ((video2 != null) && ((video2.m_nStatus & (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED) != (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED))
                            {
                                camera0.m_nRecordVideoSourceUID = video2.m_nUID;
                                camera0.m_RecordVideoSource = VIDEO_SOURCE.VIDEO_SOURCE_SECOND;
                            }
                            else
                            {
                                //Secondary 스트림이 이전에 있었는데 사라지고 2개밖에 없는 카메라일 때
                                foreach (Video video in lstChildVideo)
                                {
                                    if (video.m_nStatus == (int)UNIT_STATUS.STATUS_NORMAL)
                                    {
                                        camera0.m_nRecordVideoSourceUID = video.m_nUID;
                                        camera0.m_RecordVideoSource = GetVideoSourceIndex(video.m_byteOID[8]);
                                        break;
                                    }
                                }
                            }

                            bChangedCamera = true;

                            InsertLog(LOG_TYPE.MSTR_CONFIG_CAMERA, camera0, (int)NIW_VIDEO_PROFILE.NIW_VIDEO_PROFILE_RECORD);
                            CameraVideoProfileInfo cameraVideoProfileInfo = new CameraVideoProfileInfo();
                            cameraVideoProfileInfo.m_Camera = camera0;
                            cameraVideoProfileInfo.m_nVideoProfile = NIW_VIDEO_PROFILE.NIW_VIDEO_PROFILE_RECORD;
                            SendObjectEvent(cameraVideoProfileInfo, EVENT_TYPE.LIVE_VIDEO_PROFILE_CHANGED);
                        }

                        //Record Video Source 2
                        Video recVideo02 = GetUnitFromObjlist(camera0.m_nRecordVideoSource2UID) as Video;
                        // Record source 2 is re-pointed and saved like the record source. Unlike
                        // the other four branches, it writes no log and sends no profile event, as
                        // there is no record-2 profile.
                        if ((recVideo02 != null) && (recVideo02.m_nUID == videoGetInfo0.m_nUID) && (recVideo02.m_VideoGetInfo.m_strProfileToken != "") && (recVideo02.m_VideoGetInfo.m_strProfileToken != videoGetInfo0.m_strProfileToken))
                        {
                            // Same second-stream-then-normal-child choice as the record source.
                            Video video2 = GetUnitFromObjlist(GetSecondVideoUID(recVideo02.m_byteOID)) as Video;
                            //Secondary 스트림이 이전에 없었는데 생겨서Record2를 Secondary로 변경
                            if ((video2 != null) && ((video2.m_nStatus & (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED) != (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED))
                            {
                                camera0.m_nRecordVideoSource2UID = video2.m_nUID;
                                camera0.m_RecordVideoSource2 = VIDEO_SOURCE.VIDEO_SOURCE_SECOND;
                            }
                            else
                            {
                                //Secondary 스트림이 이전에 있었는데 사라지고 2개밖에 없는 카메라일 때
                                foreach (Video video in lstChildVideo)
                                {
                                    if (video.m_nStatus == (int)UNIT_STATUS.STATUS_NORMAL)
                                    {
                                        camera0.m_nRecordVideoSource2UID = video.m_nUID;
                                        camera0.m_RecordVideoSource2 = GetVideoSourceIndex(video.m_byteOID[8]);
                                        break;
                                    }
                                }
                            }

                            bChangedCamera = true;
                        }

                        //Mobile Video Source
                        Video mobVideo0 = GetUnitFromObjlist(camera0.m_nMobileVideoSourceUID) as Video;
                        // The mobile source uses the same three-step order as live source 2.
                        if ((mobVideo0 != null) && (mobVideo0.m_nUID == videoGetInfo0.m_nUID) && (mobVideo0.m_VideoGetInfo.m_strProfileToken != "") && (mobVideo0.m_VideoGetInfo.m_strProfileToken != videoGetInfo0.m_strProfileToken))
                        {
                            Video video10 = GetUnitFromObjlist(GetTenthVideoUID(mobVideo0.m_byteOID)) as Video;
                            Video video2 = GetUnitFromObjlist(GetSecondVideoUID(mobVideo0.m_byteOID)) as Video;
                            //10th 스트림이 이전에 없었는데 생겨서  Mobile 을 10th로 변경
                            if ((video10 != null) && ((video10.m_nStatus & (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED) != (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED))
                            {
                                camera0.m_nMobileVideoSourceUID = video10.m_nUID;
                                camera0.m_MobileVideoSource = VIDEO_SOURCE.VIDEO_SOURCE_TENTH;
                            }
                            else if ((video2 != null) && ((video2.m_nStatus & (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED) != (int)UNIT_STATUS.STATUS_VIDEO_NOT_SUPPORTED))
                            {
                                camera0.m_nMobileVideoSourceUID = video2.m_nUID;
                                camera0.m_MobileVideoSource = VIDEO_SOURCE.VIDEO_SOURCE_SECOND;
                            }
                            else
                            {
                                //10th 스트림이 이전에 있었는데 사라지고 Secondary가 없을 경우 
                                foreach (Video video in lstChildVideo)
                                {
                                    if (video.m_nStatus == (int)UNIT_STATUS.STATUS_NORMAL)
                                    {
                                        camera0.m_nMobileVideoSourceUID = video.m_nUID;
                                        camera0.m_MobileVideoSource = GetVideoSourceIndex(video.m_byteOID[8]);
                                        break;
                                    }
                                }
                            }

                            bChangedCamera = true;
                            InsertLog(LOG_TYPE.MSTR_CONFIG_CAMERA, camera0, (int)NIW_VIDEO_PROFILE.NIW_VIDEO_PROFILE_MOBILE);
                            CameraVideoProfileInfo cameraVideoProfileInfo = new CameraVideoProfileInfo();
                            cameraVideoProfileInfo.m_Camera = camera0;
                            cameraVideoProfileInfo.m_nVideoProfile = NIW_VIDEO_PROFILE.NIW_VIDEO_PROFILE_MOBILE;
                            SendObjectEvent(cameraVideoProfileInfo, EVENT_TYPE.LIVE_VIDEO_PROFILE_CHANGED);
                        }

                        // Saves the camera, asks the remoting side to reload profiles, then
                        // announces the updated camera, in that order. Any failure returns
                        // RET_ERROR before the new info is stored on the video below.
                        if (bChangedCamera)
                        {
                            if (UpdateUnitToDB(camera0) != RET_TYPE.RET_SUCCESS)
                            {
                                return RET_TYPE.RET_ERROR;
                            }

                            RequestObj req = new RequestObj();
                            req.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                            req.m_nCommand = REQ_TYPE.REQUEST_RELOADPROFILE;
                            req.m_nSubCommand = SUB_REQ_TYPE.MSTR_PHYSICAL_RELOADPROFILE;
                            // The reload request is addressed to the device's parent as its
                            // storage UID.
                            req.m_nStorageUID = device.m_nParentPID;
                            req.m_lstData.Add(camera0);
                            if (RequestToRemoting(req) != RET_TYPE.RET_SUCCESS)
                            {
                                return RET_TYPE.RET_ERROR;
                            }

                            if (SendObjectEvent(camera0, EVENT_TYPE.MSTR_UPDATED_UNIT, 0, SUB_EVENT_TYPE.MSTR_UPDATED_VIDEO) != RET_TYPE.RET_SUCCESS)
                            {

                                // The response object is marked so the caller can tell the update
                                // was made but its event was not sent.
                                resObj.m_nResCode = RES_CODE.RES_NOT_DISPATCH_EVENT;
                                return RET_TYPE.RET_ERROR;
                            }
                        }

                        OutputDebugString(3, "OnGetVideoInfo", String.Format("$$$$$$ videoGetInfo0 video uid[{0}] name[{1}]$$$$$", videoGetInfo0.m_nUID, video0.m_strName));
                        // Replaced only here, after all role comparisons, because those
                        // comparisons need the previously stored token.
                        video0.m_VideoGetInfo = videoGetInfo0;
                        if (UpdateUnitToDB(video0) != RET_TYPE.RET_SUCCESS)
                        {
                            return RET_TYPE.RET_ERROR;
                        }
                        lstObj.Add(video0);


                        // In the ONVIF path a zero codec count is the only case that suppresses
                        // the final event.
                        if (videoGetInfo0.m_nCodecCount == 0)
                        {
                            bSendObjectEvent = false;
                        }
                    }
                    else
                    {
                        // Each entry is written to the same video0 in turn, so the last entry is
                        // what remains. video0 is added to lstObj once per entry, and the database
                        // and object list are updated on every pass.
                        foreach (VideoGetInfo videoGetInfo in resObj.m_lstData)
                        {
                            video0.m_VideoGetInfo = videoGetInfo;
                            lstObj.Add(video0);

                            // The || chain short-circuits, so m_lstCodecInfo[0] is read only when
                            // the count and list checks did not already succeed. Only a codec
                            // count of exactly zero changes anything here.
                            if (videoGetInfo.m_nCodecCount <= 0 || videoGetInfo.m_lstCodecInfo.Count <= 0 || videoGetInfo.m_lstCodecInfo[0].m_lstResolutionInfo.Count < videoGetInfo.m_lstCodecInfo[0].m_nResolutionValue)
                            {
                                if (videoGetInfo.m_nCodecCount == 0)
                                {
                                    bSendObjectEvent = false;
                                }
                            }

                            if (UpdateUnitToDB(video0) != RET_TYPE.RET_SUCCESS)
                            {
                                OutputDebugString(DEBUG_LEVEL.DEBUG_ERROR, "OnGetVideoInfo", String.Format("$$$$$$ UpdateUnitToDB is fail!! uid[{0}] $$$$$", videoGetInfo.m_nUID));
                                return RET_TYPE.RET_ERROR;
                            }


                            if (UpdateUnitToObjlist(video0) != RET_TYPE.RET_SUCCESS)
                            {
                                OutputDebugString(DEBUG_LEVEL.DEBUG_ERROR, "OnGetVideoInfo", String.Format("$$$$$$ UpdateUnitToObjlist is fail!! uid[{0}] $$$$$", videoGetInfo.m_nUID));
                                return RET_TYPE.RET_ERROR;
                            }
                        }
                    }
                }
            }

            // The event is attempted only while the flag is set. A dispatch failure is reported
            // through resObj's result code as well as the return value.
            if (bSendObjectEvent && SendObjectListEvent(lstObj, EVENT_TYPE.MSTR_UPDATED_UNIT, 0, SUB_EVENT_TYPE.MSTR_UPDATED_CODEC) != RET_TYPE.RET_SUCCESS)
            {
                resObj.m_nResCode = RES_CODE.RES_NOT_DISPATCH_EVENT;
                return RET_TYPE.RET_ERROR;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Reads nothing from the response and reports success.
        /// </summary>
        private RET_TYPE OnGetSystemInformation(RequestObj resObj)
        {
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Starts with the service flag off and no auto-search server. The login dictionaries keyed
        /// by uint start empty, and the service name is registered with NVRUtil. The bStartService
        /// setter also writes a debug line here.
        /// </summary>
        public SystemControl()
        {
            bStartService = false;
            m_AutoSearchServer = null;

            m_dicLoginlist = new Dictionary<uint, User>();
            m_dicToolLoginlist = new Dictionary<uint, User>();

            NVRUtil.SetServiceName("MSTR");
        }

        /// <summary>
        /// Acts only when activationChannel is exactly 16; any other value leaves cameras
        /// unchanged. For each activated camera, an auto-remove day above 16 or equal to 0 becomes
        /// 16. For example, 30 becomes 16, 0 becomes 16 and 10 stays 10. The object list copy is
        /// updated only after the database write succeeds.
        /// </summary>
        private void RemoveDayAdjustByLicense(int activationChannel)
        {
            if (activationChannel == 16)
            {
                List<Camera> lstCamera = new List<Camera>();
                GetActivatedCameraListFromObjlist(ref lstCamera);

                foreach (Camera camera in lstCamera)
                {
                    if (camera.m_Record.m_nAutoRemoveDay > 16 || camera.m_Record.m_nAutoRemoveDay == 0)
                    {
                        camera.m_Record.m_nAutoRemoveDay = 16;

                        if (UpdateUnitToDB(camera) == RET_TYPE.RET_SUCCESS)
                        {
                            UpdateUnitToObjlist(camera);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Every assignment, including the one in the constructor, writes a debug line with the new
        /// value.
        /// </summary>
        bool bStartService
        {
            get { return m_bStartService; }
            set
            {
                m_bStartService = value;
                OutputDebugString(DEBUG_LEVEL.DEBUG_INFO, null, string.Format("Set bStartService [{0}] $$$$$", m_bStartService));
            }
        }

        /// <summary>
        /// Re-reads the INI value on each access. bool.TryParse accepts "true" or "false" in any
        /// letter case; a missing or unparsable value gives false.
        /// </summary>
        bool b64bitOS
        {
            get
            {
                bool bIs64bit;
                string strValue = MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "Is64bitOperatingSystem");
                if (bool.TryParse(strValue, out bIs64bit))
                {
                    return bIs64bit;
                }

                return false;
            }
        }

        /// <summary>
        /// Stores the manager and fetches each subsystem interface from it. The client sink is cast
        /// to SysManInputSink, which throws InvalidCastException if the object is another type. It
        /// always returns RET_SUCCESS.
        /// </summary>
        public RET_TYPE Init(MstrSysManager _MstrSysManager)
        {
            m_MstrSysManager = _MstrSysManager;
            m_IDBMan = m_MstrSysManager.GetInput(MAN_TYPE.MAN_DATABASE);
            m_IRemoteMan = m_MstrSysManager.GetInput(MAN_TYPE.MAN_REMOTE);
            m_ILicenseMan = m_MstrSysManager.GetInput(MAN_TYPE.MAN_LICENSE);
            m_IHealthChkMan = m_MstrSysManager.GetInput(MAN_TYPE.MAN_HEALTHCHK);
            m_IClientMan = (SysManInputSink)m_MstrSysManager.GetInputSink(MAN_TYPE.MAN_CLIENT);

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// True only when a REGISTERED file exists in the directory named by HA_HOME_PATH. If the
        /// variable is unset, concatenation treats the null as empty and the path becomes
        /// \REGISTERED.
        /// </summary>
        private bool IsNeedHA_IP()
        {
            string strRegisteredFile = Environment.GetEnvironmentVariable("HA_HOME_PATH") + "\\REGISTERED";
            if (File.Exists(strRegisteredFile))
            {
                OutputDebugString(3, "InitService", String.Format("HA is REGISTERED EXIST!!!"));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each line of the NIC info file is split on '|'. Field 1 is taken when the line has at
        /// least three fields: "a|b|c" yields "b", while "a|b" is skipped. Any exception is logged
        /// and the list gathered so far is returned. A failed read therefore returns an empty list.
        /// </summary>
        private List<string> GetMacAddressListFromNICInfo()
        {
            List<string> lstMac = new List<string>();
            try
            {
                var arrContentString = File.ReadAllLines(MSInfoManager.NICInfoPath);
                
                if (arrContentString.Length > 0)
                {
                    string[] arrContent;

                    foreach (var line in arrContentString)
                    {
                        arrContent = line.Split('|');

                        if (arrContent.Length > 2)
                        {
                            lstMac.Add(arrContent[1]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NVRUtil.OutputDebugString(string.Format("GetMacAddressListFromNICInfo() Exception - {0}", ex.ToString()));
            }

            return lstMac;
        }

        /// <summary>
        /// Checks each camera's recording drive with UpdateValidDriveIndex. A false result means
        /// the index was replaced, and the replacement is written back. All changed cameras go out
        /// in one event, and no event is sent when none changed. The result of each database update
        /// is not checked.
        /// </summary>
        private void UpdateCameraValidDisk()
        {
            List<Unit> lstCamera = new List<Unit>();
            GetUnitListFromObjlist(ref lstCamera, UNIT_TYPE.UNIT_CAMERA);
            OutputDebugStringStorageDisk("ConnectStorage-UpdateCameraValidDisk-DiskList");

            List<BaseObj> lstObj = new List<BaseObj>();
            for (int i = 0; i < lstCamera.Count; i++)
            {
                Camera camera = lstCamera[i] as Camera;
                bool bChanged = false;
                if (camera != null)
                {
                    OutputDebugString(DEBUG_LEVEL.DEBUG_INFO, "UpdateCameraValidDisk", String.Format("Camera[{0}] RecDisk[{1}]", camera.m_strName, camera.m_Record.m_RecDisk));
                    DRIVE_INDEX recDisk = camera.m_Record.m_RecDisk;
                    if (!UpdateValidDriveIndex(ref recDisk))
                    {
                        camera.m_Record.m_RecDisk = recDisk;
                        // A replacement drive index of 0 also clears the camera's schedule UID and
                        // archive disk.
                        if (recDisk == 0)
                        {
                            camera.m_Record.m_nScheduleUID = 0;
                            camera.m_Archive.m_ArchiveDisk = 0;
                        }
                        bChanged = true;
                    }

                    if (bChanged)
                    {
                        UpdateUnitToDB(camera);
                        OutputDebugString(DEBUG_LEVEL.DEBUG_INFO, "UpdateCameraValidDisk", String.Format("UpdateValidDriveIndex Fail!! Camera[{0}] RecDisk[{1}]", camera.m_strName, camera.m_Record.m_RecDisk));
                        lstObj.Add(camera);
                    }
                }
            }

            if (lstObj.Count > 0)
            {
                SendObjectListEvent(lstObj, EVENT_TYPE.MSTR_UPDATED_UNIT, 0, 0);
            }
        }

        private void InitSystemNICInfo()
        {
            // m_listNic is passed by ref, so GetNetworkInfo may fill it or replace it.
            GetNetworkInfo(ref m_listNic);
            NVRUtil.WriteTraceToFile("InitSystemNICInfo End", m_nRegTraceLevel, 2);
        }
        
        private void SetSrvStartTime()
        {
            // Truncates the current UTC time to 00:00:00 of the current UTC day, kept as a UTC
            // DateTime.
            m_lastSrvStartTime = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 0, 0, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// Sends a read request for storage-server units with the QRY_EXCEPTSTORAGE flag and
        /// returns whatever RequestToDB reports. No result data is read back here.
        /// </summary>
        private RET_TYPE DeleteGarbageStorage()
        {
            RequestDBObj reqDB = new RequestDBObj();
            reqDB.m_nQryMode = QUERY_MODE.QRY_READ | QUERY_MODE.QRY_EXCEPTSTORAGE;
            reqDB.m_qryObj = new Unit();
            reqDB.m_qryObj.m_nType = UNIT_TYPE.UNIT_STORAGESERVER;
            
            if (RequestToDB(reqDB) == RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_SUCCESS;
            }

            return RET_TYPE.RET_ERROR;
        }

        /// <summary>
        /// When the database holds no master server row, creates one named "MasterServer" with
        /// normal status and an ID from MakeMasterObjectID. Only after that insert succeeds does it
        /// write MasterPort and DiskDefaultSetting=Y to the INI file. When a row already exists it
        /// changes nothing. A failed read or insert returns RET_ERROR.
        /// </summary>
        private RET_TYPE InitMasterServerDB()
        {     
            List<BaseObj> lstObj = new List<BaseObj>();

            if (GetUnitListFromDB(ref lstObj, UNIT_TYPE.UNIT_MASTERSERVER) == RET_TYPE.RET_SUCCESS)
            {
                if( lstObj.Count == 0 )
                {
                    MasterServer equipment = new MasterServer();
                    equipment.m_nType = UNIT_TYPE.UNIT_MASTERSERVER;

                    equipment.m_strName = "MasterServer";
                    equipment.SetUnitStatus((int)UNIT_STATUS.STATUS_NORMAL);

                    MakeMasterObjectID(ref equipment);

                    Unit unit = equipment;
                    if( CreateUnitToDB(ref unit) != RET_TYPE.RET_SUCCESS )
                    {
                        return RET_TYPE.RET_ERROR;
                    }

                    // The port written is the one on the new object after MakeMasterObjectID and
                    // CreateUnitToDB have run.
                    MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "MasterPort", equipment.m_NetworkInfo.m_nMasterControlPort.ToString());
                    OutputDebugString(DEBUG_LEVEL.DEBUG_INFO, "InitMasterServerDB-no db", String.Format("SetRegValue-MasterPort {0}", equipment.m_NetworkInfo.m_nMasterControlPort));

                    MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "DiskDefaultSetting", "Y");

                    return RET_TYPE.RET_SUCCESS;
                }
                else if( lstObj.Count > 0 )
                {
                    return RET_TYPE.RET_SUCCESS;
                }
            }

            return RET_TYPE.RET_ERROR;
        }

        /// <summary>
        /// Loads from the database only when the list is null or empty, so later calls do nothing
        /// once it is filled. On failure the list is left as it was and RET_ERROR is returned. The
        /// lock is held across the database read.
        /// </summary>
        private RET_TYPE InitObjList()
        {
            lock (lockObjList)
            {
                if (m_aObjectlist == null || m_aObjectlist.Count == 0)
                {
                    RequestDBObj reqDB = new RequestDBObj();

                    if (GetObjectListFromDB(ref reqDB) == RET_TYPE.RET_SUCCESS)
                    {
                        m_aObjectlist = reqDB.m_lstData;
                    }
                    else
                    {
                        return RET_TYPE.RET_ERROR;
                    }
                }
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// For the listed unit types, any status other than UNDEFIND, DEVICE_DISABLE or
        /// STATUS_NORMAL is reset to STATUS_NORMAL. Cameras also get their record-fail sub-status
        /// cleared. Changes stay in memory, since nothing is written to the database here. A null
        /// list is skipped and the result is always success.
        /// </summary>
        private RET_TYPE InitUnitStatus()
        {
            int i;
            lock (lockObjList)
            {
                if (m_aObjectlist != null)
                {
                    for (i = 0; i < m_aObjectlist.Count; i++)
                    {
                        Unit unit = m_aObjectlist[i] as Unit;

                        if (unit != null)
                        {
                            if ( unit.m_nType == UNIT_TYPE.UNIT_STORAGESERVER ||
                                unit.m_nType == UNIT_TYPE.UNIT_DEVICE ||
                                unit.m_nType == UNIT_TYPE.UNIT_GATEWAY ||
                                unit.m_nType == UNIT_TYPE.UNIT_CLOUD_DEVICE ||
                                unit.m_nType == UNIT_TYPE.UNIT_DEVICE_IO ||
                                unit.m_nType == UNIT_TYPE.UNIT_CAMERA ||
                                unit.m_nType == UNIT_TYPE.UNIT_VIDEO ||
                                unit.m_nType == UNIT_TYPE.UNIT_ALARMIN ||
                                unit.m_nType == UNIT_TYPE.UNIT_ALARMOUT)
                            {
                                if (unit.m_nStatus != (int)UNIT_STATUS.UNDEFIND && unit.m_nStatus != (int)UNIT_STATUS.DEVICE_DISABLE && unit.m_nStatus != (int)UNIT_STATUS.STATUS_NORMAL)
                                {
                                    unit.SetUnitStatus((int)UNIT_STATUS.STATUS_NORMAL);
                                    if (unit.m_nType == UNIT_TYPE.UNIT_CAMERA)
                                    {
                                        ((Camera)unit).SetRecordFailStatus(RECORD_SUB_FAIL.NONE);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Creates a new auto-search server in place of any earlier one and gives it this instance
        /// before calling DoWork.
        /// </summary>
        private RET_TYPE InitAutoSearch()
        {
            m_AutoSearchServer = new AutoSearchServer();
            m_AutoSearchServer.SysCtrl = this;
            m_AutoSearchServer.DoWork();
            NVRUtil.WriteTraceToFile("InitAutoSearch End", m_nRegTraceLevel, 2);

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// When the client info file exists, copies its OID from the media gateway section onto the
        /// master server. The master server returned from the object list is used without a null
        /// check, so it must already be loaded.
        /// </summary>
        private RET_TYPE InitClientInfo()
        {
            if (MSLib.MSInfo.ClientInfoManager.IsExist() )
            {
                MasterServer master = GetMasterServerFromObjlist();
                master.m_strClientOID = MSLib.MSInfo.ClientInfoManager.IniReadValue(MSLib.MSInfo.ClientInfoManager.MediaGatewaySession, "OID");

                NVRUtil.OutputDebugString(5, this, string.Format("## [Client Info] Exists! "));
            }

            return RET_TYPE.RET_SUCCESS;
        }


        /// <summary>
        /// Clears the storage's activated-camera array and every device's activation count, then
        /// rebuilds both from the object list. The same device list is passed for all five device
        /// types. Each camera with m_bActivated == 1 increments its parent device's count and
        /// stores its UID at slot m_nActivationIndex - 1. For example, UID 57 with index 3 lands in
        /// slot 2. The return value is the number of activated cameras.
        /// </summary>
        private int GetActivatedCameraInfo(StorageServer storage)
        {
            int nCount = 0;
            List<Unit> lstcamera = new List<Unit>();
            GetUnitListFromObjlist(ref lstcamera, UNIT_TYPE.UNIT_CAMERA);
            for (int i = 0; i < storage.m_arrActivatedCamUID.Length; i++)
            {
                storage.m_arrActivatedCamUID[i] = 0;
            }

            List<Unit> lstTempDevice = new List<Unit>();
            GetUnitListFromObjlist(ref lstTempDevice, UNIT_TYPE.UNIT_DEVICE);
            GetUnitListFromObjlist(ref lstTempDevice, UNIT_TYPE.UNIT_CLOUD_DEVICE);
            GetUnitListFromObjlist(ref lstTempDevice, UNIT_TYPE.UNIT_GATEWAY);
            GetUnitListFromObjlist(ref lstTempDevice, UNIT_TYPE.UNIT_DEVICE_IO);
            GetUnitListFromObjlist(ref lstTempDevice, UNIT_TYPE.UNIT_NETWORKDEVICE);
            foreach(Device device in lstTempDevice)
            {
                device.m_nActivateCameraCount = 0;
            }

            foreach (Camera camera in lstcamera)
            {
                if (camera.m_bActivated == 1)
                {
                    // A camera whose parent is not a Device is still counted and still placed in
                    // the array.
                    Device device = GetParentPFromObjlist(camera.m_nUID) as Device;
                    if (device != null)
                    {
                        device.m_nActivateCameraCount++;
                    }
                    storage.m_arrActivatedCamUID[camera.m_nActivationIndex - 1] = camera.m_nUID;
                    nCount++;
                }
            }

            return nCount;
        }

        /// <summary>
        /// Rebuilds the storage's activated alarm-out array the same way, using 1-based activation
        /// indexes. The exact-type test skips units whose runtime type is anything other than
        /// AlarmOut, including subclasses.
        /// </summary>
        private void GetActivatedAlarmOutInfo(StorageServer storage)
        {
            List<Unit> lstAlarmOuts = new List<Unit>();
            GetUnitListFromObjlist(ref lstAlarmOuts, UNIT_TYPE.UNIT_ALARMOUT);

            for (int i = 0; i < storage.m_arrActivatedAlarmOutUID.Length; i++)
            {
                storage.m_arrActivatedAlarmOutUID[i] = 0;
            }

            foreach (Unit unit in lstAlarmOuts)
            {
                if (unit.GetType() == typeof(AlarmOut))
                {
                    AlarmOut alarmOut = unit as AlarmOut;
                    if (alarmOut.m_bActivated == 1)
                        storage.m_arrActivatedAlarmOutUID[alarmOut.m_nActivationIndex - 1] = alarmOut.m_nUID;
                }
            }
        }
    }
}
