using System;
using System.Collections.Generic;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;

namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        #region Log Levels
        // Levels for OutputDebugString: 1 is the error level, 3 the trace level of the record code.
        private const int LOG_ERROR = 1;
        private const int LOG_RECORDING = 3;
        #endregion

        #region Time Zone
        // GetTimeZoneInformation result when the call fails (0xFFFFFFFF).
        private const int TIME_ZONE_ID_INVALID = -1;

        /// <summary>
        /// Appends the time zone to the reply data without clearing it, since the login reply
        /// carries it after the user (ClientLogin).
        /// </summary>
        private RET_TYPE GetTimeZoneInfo(RequestObj reqObj)
        {
            TimeZoneInformation tzi;
            int nTimeZoneID = GetTimeZoneInformation(out tzi);
            if (nTimeZoneID == TIME_ZONE_ID_INVALID)
            {
                OutputDebugString(LOG_ERROR, "GetTimeZoneInfo", "GetTimeZoneInformation Fail!", null);
                reqObj.m_nResCode = RES_CODE.ERR_FAIL;
                return RET_TYPE.RET_ERROR;
            }

            TimeZoneData timeZone = new TimeZoneData();
            timeZone.m_nTimeZoneID = nTimeZoneID;
            timeZone.m_nBias = tzi.bias;
            timeZone.m_strStandardName = tzi.standardName;
            timeZone.m_nStandardBias = tzi.standardBias;
            timeZone.m_strDaylightName = tzi.daylightName;
            timeZone.m_nDaylightBias = tzi.daylightBias;
            reqObj.m_lstData.Add(timeZone);

            return RET_TYPE.RET_SUCCESS;
        }
        #endregion

        #region Monitoring
        /// <summary>
        /// Answered at once from the object list: the master server, then the storage servers.
        /// </summary>
        private RET_TYPE GetMonitoringServerInfo(RequestObj reqObj)
        {
            List<Unit> lstServer = new List<Unit>();
            MasterServer master = GetMasterServerFromObjlist();
            if (master != null)
            {
                lstServer.Add(master);
            }
            GetUnitListFromObjlist(ref lstServer, UNIT_TYPE.STORAGE);

            if (lstServer.Count == 0)
            {
                reqObj.m_nResCode = RES_CODE.ERR_UNKNOWN_OBJECT;
                return RET_TYPE.ERR_UNKNOWN;
            }

            reqObj.m_lstData.Clear();
            foreach (Unit server in lstServer)
            {
                reqObj.m_lstData.Add(server);
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Camera monitoring data is kept by the storage, so the request is passed on to the local
        /// storage and its reply goes back to the requestor through OnResponse.
        /// </summary>
        private RET_TYPE GetMonitoringCameraInfo(RequestObj reqObj)
        {
            reqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            if (RequestToRemoting(reqObj) != RET_TYPE.OK)
            {
                return RET_TYPE.ERR_UNKNOWN;
            }
            return RET_TYPE.OK;
        }
        #endregion

        #region Master OID
        /// <summary>
        /// Builds the master's OID string: "00", the first NIC's MAC without separators
        /// (characters 2-13, read back by GetUniqMACAddress), then zeros up to OID_LENGTH bytes.
        /// </summary>
        private void MakeMasterObjectID(ref MasterServer master)
        {
            string strMac = "";
            List<NicInfo> lstNic = new List<NicInfo>();
            GetNetworkInfo(ref lstNic);
            foreach (NicInfo nic in lstNic)
            {
                if (!string.IsNullOrEmpty(nic.m_strMACAddress))
                {
                    strMac = nic.m_strMACAddress.Replace(":", "").Replace("-", "");
                    break;
                }
            }

            string strOID = ("00" + (strMac + "000000000000").Substring(0, 12)).PadRight(DEF_UNIT.OID_LENGTH * 2, '0');
            byte[] byteOID = new byte[DEF_UNIT.OID_LENGTH];
            NVRUtil.ConvertstrOIDTbyteOID(ref byteOID, strOID);
            master.m_byteOID = byteOID;

            OutputDebugString(3, "MakeMasterObjectID", string.Format("OID[{0}]", strOID), null);
        }
        #endregion

        #region Disk
        /// <summary>
        /// Inverse of ConvertDriveIndexToDiskName: a drive letter gives its DRIVE_INDEX bit, any
        /// other name DRI_NONE.
        /// </summary>
        private DRIVE_INDEX ConvertDiskNameToDriveIndex(string strDiskName)
        {
            switch (strDiskName)
            {
                case "A": return DRIVE_INDEX.DRI_A;
                case "B": return DRIVE_INDEX.DRI_B;
                case "C": return DRIVE_INDEX.DRI_C;
                case "D": return DRIVE_INDEX.DRI_D;
                case "E": return DRIVE_INDEX.DRI_E;
                case "F": return DRIVE_INDEX.DRI_F;
                case "G": return DRIVE_INDEX.DRI_G;
                case "H": return DRIVE_INDEX.DRI_H;
                case "I": return DRIVE_INDEX.DRI_I;
                case "J": return DRIVE_INDEX.DRI_J;
                case "K": return DRIVE_INDEX.DRI_K;
                case "L": return DRIVE_INDEX.DRI_L;
                case "M": return DRIVE_INDEX.DRI_M;
                case "N": return DRIVE_INDEX.DRI_N;
                case "O": return DRIVE_INDEX.DRI_O;
                case "P": return DRIVE_INDEX.DRI_P;
                case "Q": return DRIVE_INDEX.DRI_Q;
                case "R": return DRIVE_INDEX.DRI_R;
                case "S": return DRIVE_INDEX.DRI_S;
                case "T": return DRIVE_INDEX.DRI_T;
                case "U": return DRIVE_INDEX.DRI_U;
                case "V": return DRIVE_INDEX.DRI_V;
                case "W": return DRIVE_INDEX.DRI_W;
                case "X": return DRIVE_INDEX.DRI_X;
                case "Y": return DRIVE_INDEX.DRI_Y;
                case "Z": return DRIVE_INDEX.DRI_Z;
                default: return DRIVE_INDEX.DRI_NONE;
            }
        }

        /// <summary>
        /// Gives the activated cameras, in activation order, one record disk each, taking the local
        /// storage's normal disks with at least 2 GiB free in turn. Changed cameras are saved,
        /// sent to clients and to the storage as in UpdateCameraDisk.
        /// </summary>
        private RET_TYPE AutoDiskDistribution(RequestObj reqObj)
        {
            lock (lockRecord)
            {
                StorageServer localStorage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                if (localStorage == null)
                {
                    reqObj.m_nResCode = RES_CODE.STORAGE_NOT_FOUND;
                    return RET_TYPE.RET_FAILURE;
                }

                List<DRIVE_INDEX> lstDrive = new List<DRIVE_INDEX>();
                foreach (DiskInfo diskInfo in localStorage.m_lstDiskInfo)
                {
                    if (diskInfo.m_nDiskStatus != DISK_STATUS.DISK_NORMAL)
                        continue;
                    if (CheckSizeWithDisk(diskInfo) != RET_TYPE.RET_SUCCESS)
                        continue;

                    DRIVE_INDEX drive = ConvertDiskNameToDriveIndex(diskInfo.m_strName.Substring(0, 1));
                    if (!lstDrive.Contains(drive))
                        lstDrive.Add(drive);
                }

                if (lstDrive.Count == 0)
                {
                    reqObj.m_nResCode = RES_CODE.INVALID_DISK;
                    return RET_TYPE.RET_FAILURE;
                }

                int[] arrBefore = new int[26];
                int[] arrAfter = new int[26];
                GetCurrentDiskChannel(ref arrBefore);

                List<Camera> lstCamera = new List<Camera>();
                GetActivatedCameraListFromObjlist(ref lstCamera);
                lstCamera.Sort((x, y) => x.m_nActivationIndex.CompareTo(y.m_nActivationIndex));

                List<BaseObj> lstReturn = new List<BaseObj>();
                List<Camera> lstChanged = new List<Camera>();
                for (int i = 0; i < lstCamera.Count; i++)
                {
                    DRIVE_INDEX recDisk = lstDrive[i % lstDrive.Count];
                    if (lstCamera[i].m_Record.m_RecDisk == recDisk)
                        continue;

                    Camera update_cam = lstCamera[i].Copy();
                    update_cam.m_Record.m_RecDisk = recDisk;

                    if (UpdateUnitToDB(update_cam) != RET_TYPE.RET_SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.FAIL_COMMON;
                        return RET_TYPE.RET_FAILURE;
                    }
                    if (UpdateUnitToObjlist(update_cam) != RET_TYPE.RET_SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.FAIL_INVALID_INSTANCE;
                        return RET_TYPE.RET_FAILURE;
                    }

                    OutputDebugString(LOG_RECORDING, "AutoDiskDistribution", string.Format("Camera UID[{0}] RecDisk[{1}] -> [{2}]",
                        update_cam.m_nUID, lstCamera[i].m_Record.m_RecDisk, recDisk), null);

                    lstReturn.Add(update_cam);
                    lstChanged.Add(update_cam);
                }

                if (lstReturn.Count > 0)
                {
                    reqObj.m_lstData.Clear();
                    reqObj.m_lstData = lstReturn;
                    if (SendEventObjListWithResponse(reqObj, lstReturn, EVENT_TYPE.DEVICE_CHANGED) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_FAILURE;
                    }

                    if (UpdateCameraDiskToStorage(lstChanged) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_FAILURE;
                    }
                }
                else
                {
                    // Nothing moved: the reply carries the cameras as they are.
                    reqObj.m_lstData.Clear();
                    foreach (Camera camera in lstCamera)
                    {
                        reqObj.m_lstData.Add(camera);
                    }
                    reqObj.m_nResCode = RES_CODE.SUCCESS_NO_CHANGE;
                }

                GetCurrentDiskChannel(ref arrAfter);
                if (IsExistDiskChannelExcess(arrBefore, arrAfter))
                {
                    reqObj.m_nResCode = RES_CODE.WARNING_DISK_CHANNEL_LIMIT;
                }
            }
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Sends the cameras' record disks to the local storage (UPDATE_OBJECT / CAMERA_DISK, as at
        /// SyncStorageDiskInfoFromDB and RecoverCameraRecInfoWhenISCSIDiskAdded).
        /// </summary>
        private RET_TYPE UpdateCameraDiskToStorage(List<Camera> lstCamera)
        {
            RequestObj request = new RequestObj();
            request.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            request.m_nCommand = REQ_TYPE.UPDATE_OBJECT;
            request.m_nSubCommand = SUB_REQ_TYPE.CAMERA_DISK;
            request.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            request.m_lstData.AddRange(lstCamera);

            if (RequestToRemoting(request) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_ERROR;
            }
            return RET_TYPE.RET_SUCCESS;
        }
        #endregion

        #region Camera Schedule
        /// <summary>
        /// Takes the schedule UID and removed schedule UID of each requested camera. Also called
        /// without a requestor when a schedule is deleted (DeleteSimpleUnitWithStorage).
        /// </summary>
        private RET_TYPE UpdateCameraSchedule(RequestObj reqObj)
        {
            List<BaseObj> lstReturn = new List<BaseObj>();
            List<BaseObj> lstNotChanged = new List<BaseObj>();
            List<Camera> lstChanged = new List<Camera>();

            for (int i = 0; i < reqObj.m_lstData.Count; i++)
            {
                Camera new_cam = reqObj.m_lstData[i] as Camera;
                if (new_cam == null)
                    continue;

                Camera old_cam = GetUnitFromObjlist(new_cam.m_nUID) as Camera;
                if (old_cam == null)
                    continue;

                lstNotChanged.Add(old_cam);

                if (new_cam.m_Record.m_nScheduleUID == old_cam.m_Record.m_nScheduleUID
                    && new_cam.m_Record.m_nRemovedScheduleUID == old_cam.m_Record.m_nRemovedScheduleUID)
                    continue;

                Camera update_cam = old_cam.Copy();
                update_cam.m_Record.m_nScheduleUID = new_cam.m_Record.m_nScheduleUID;
                update_cam.m_Record.m_nRemovedScheduleUID = new_cam.m_Record.m_nRemovedScheduleUID;

                if (UpdateUnitToDB(update_cam) != RET_TYPE.RET_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.FAIL_COMMON;
                    return RET_TYPE.RET_FAILURE;
                }
                if (UpdateUnitToObjlist(update_cam) != RET_TYPE.RET_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.FAIL_INVALID_INSTANCE;
                    return RET_TYPE.RET_FAILURE;
                }

                lstReturn.Add(update_cam);
                lstChanged.Add(update_cam);
            }

            if (lstReturn.Count > 0)
            {
                reqObj.m_lstData.Clear();
                reqObj.m_lstData = lstReturn;
                if (SendEventObjListWithResponse(reqObj, lstReturn, EVENT_TYPE.DEVICE_CHANGED) != RET_TYPE.RET_SUCCESS)
                    return RET_TYPE.RET_FAILURE;

                if (UpdateCameraScheduleToStorage(lstChanged, 0) != RET_TYPE.RET_SUCCESS)
                    return RET_TYPE.RET_FAILURE;
            }
            else
            {
                reqObj.m_lstData.Clear();
                reqObj.m_lstData = lstNotChanged;
                reqObj.m_nResCode = RES_CODE.SUCCESS_NO_CHANGE;
                OutputDebugString(LOG_RECORDING, "UpdateCameraSchedule", "There is no changed camera!!", null);
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Sends the cameras' schedules to the local storage's scheduler. nParam goes in m_nParam
        /// (0, or PARAM_ISCSI_DISK_REMOVED when a disk was removed).
        /// </summary>
        private RET_TYPE UpdateCameraScheduleToStorage(List<Camera> lstCamera, int nParam)
        {
            RequestObj request = new RequestObj();
            request.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            request.m_nCommand = REQ_TYPE.UPDATE_OBJECT;
            request.m_nSubCommand = SUB_REQ_TYPE.SUB_UPDATE_CAMERA_SCHEDULE;
            request.m_nParam = nParam;
            request.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            request.m_lstData.AddRange(lstCamera);

            if (RequestToRemoting(request) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_ERROR;
            }
            return RET_TYPE.RET_SUCCESS;
        }

        private RET_TYPE UpdateCameraScheduleToStorage(Camera camera, int nParam)
        {
            List<Camera> lstCamera = new List<Camera>();
            lstCamera.Add(camera);
            return UpdateCameraScheduleToStorage(lstCamera, nParam);
        }
        #endregion

        #region Video Info
        /// <summary>
        /// Passes the VideoGetInfo to the storage that owns the video's device; the SET_VIDEO_INFO
        /// reply is applied by OnUpdateVideoInfo and then answered.
        /// </summary>
        private RET_TYPE UpdateVideoInfo(RequestObj reqObj)
        {
            VideoGetInfo reqInfo = reqObj.m_lstData[0] as VideoGetInfo;
            if (reqInfo == null)
            {
                return RET_TYPE.RET_ERROR;
            }

            Video video = GetUnitFromObjlist(reqInfo.m_nUID) as Video;
            if (video == null || reqObj.m_lstData.Exists(o => o is VideoGetInfo && !(GetUnitFromObjlist(((VideoGetInfo)o).m_nUID) is Video)))
            {
                reqObj.m_nResCode = RES_CODE.ERR_UNKNOWN_OBJECT;
                return RET_TYPE.RET_ERROR;
            }

            // video -> camera -> device; the device's parent is its storage.
            Device device = GetParentPFromObjlist(video.m_nParentPID) as Device;
            if (device == null)
            {
                reqObj.m_nResCode = RES_CODE.ERR_UNKNOWN_OBJECT;
                return RET_TYPE.RET_ERROR;
            }

            reqObj.m_nStorageUID = device.m_nParentPID;
            if (RequestToRemoting(reqObj) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_ERROR;
            }
            return RET_TYPE.RET_SUCCESS;
        }

        private RET_TYPE OnUpdateVideoInfo(RequestObj resObj)
        {
            return ApplyVideoGetInfoList(resObj, resObj.m_lstData);
        }

        private RET_TYPE OnUpdateVideoInfoWithEvent(EventObj evtObj)
        {
            return ApplyVideoGetInfoList(new RequestObj(), evtObj.m_lstData);
        }

        /// <summary>
        /// Each VideoGetInfo goes through OnGetVideoInfo on its own, so a profile change re-points
        /// the camera's sources and the video is stored and sent to clients as for GET_VIDEO_INFO.
        /// The first failure stops the loop; its result code is left on resObj.
        /// </summary>
        private RET_TYPE ApplyVideoGetInfoList(RequestObj resObj, List<BaseObj> lstData)
        {
            foreach (BaseObj obj in lstData)
            {
                VideoGetInfo videoGetInfo = obj as VideoGetInfo;
                if (videoGetInfo == null)
                    continue;

                RequestObj infoObj = resObj.Copy();
                infoObj.m_lstData.Clear();
                infoObj.m_lstData.Add(videoGetInfo);

                if (OnGetVideoInfo(infoObj) != RET_TYPE.RET_SUCCESS)
                {
                    resObj.m_nResCode = infoObj.m_nResCode;
                    return RET_TYPE.RET_ERROR;
                }
            }
            return RET_TYPE.RET_SUCCESS;
        }
        #endregion

        #region Camera Update Reply
        /// <summary>
        /// SET_CAMERA reply: the listed cameras and videos it carries replace the stored ones (record
        /// status bits kept) in the DB and object list, then go to clients as in OnUpdateCameraAV.
        /// </summary>
        private RET_TYPE OnUpdateCamera(RequestObj resObj)
        {
            List<BaseObj> lstUpdated = new List<BaseObj>();

            foreach (BaseObj obj in resObj.m_lstData)
            {
                Unit unit = obj as Unit;
                if (unit == null || (unit.m_nType != UNIT_TYPE.CAMERA && unit.m_nType != UNIT_TYPE.VIDEO) || GetUnitFromObjlist(unit.m_nUID) == null)
                    continue;

                Camera camera = unit as Camera;
                if (camera != null)
                {
                    Camera stored = GetUnitFromObjlist(camera.m_nUID) as Camera;
                    if (stored != null)
                    {
                        KeepCameraRecordStatus(ref camera, stored);
                    }
                }

                if (UpdateUnitToDB(unit) != RET_TYPE.RET_SUCCESS)
                {
                    resObj.m_nResCode = RES_CODE.UPDATE_STORAGE_DB_FAIL;
                    return RET_TYPE.RET_ERROR;
                }
                if (UpdateUnitToObjlist(unit) != RET_TYPE.RET_SUCCESS)
                {
                    resObj.m_nResCode = RES_CODE.SET_SIMPLE_UNIT_FAIL;
                    return RET_TYPE.RET_ERROR;
                }
                lstUpdated.Add(unit);
            }

            if (lstUpdated.Count > 0
                && SendEventObjListWithResponse(resObj, lstUpdated, EVENT_TYPE.EVT_UPDATE_DEVICE) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_ERROR;
            }
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// The recording bits of m_nStatus (RECORD_*) are kept by the record events on the stored
        /// camera, so target takes them from source; its other status bits stay its own.
        /// </summary>
        private void KeepCameraRecordStatus(ref Camera target, Camera source)
        {
            int nRecordStatus = (int)UNIT_STATUS.RECORD_MOT | (int)UNIT_STATUS.RECORD_LPD
                | (int)UNIT_STATUS.RECORD_SEN | (int)UNIT_STATUS.RECORD_CONT
                | (int)UNIT_STATUS.RECORD_MAN | (int)UNIT_STATUS.RECORD_PRE_ALARM
                | (int)UNIT_STATUS.RECORD_LOWLUX_ANALYZER | (int)UNIT_STATUS.RECORD_LOSS_ANALYZER;

            target.m_nStatus = (target.m_nStatus & ~nRecordStatus) | (source.m_nStatus & nRecordStatus);
        }
        #endregion

        #region Record Data
        /// <summary>The unit's storage: the nearest storage up its physical parents, or null.</summary>
        private StorageServer GetStorageOfUnit(uint nUID)
        {
            Unit parent = GetParentPFromObjlist(nUID);
            while (parent != null && !(parent is StorageServer))
            {
                parent = GetParentPFromObjlist(parent.m_nUID);
            }
            return parent as StorageServer;
        }

        /// <summary>
        /// Asks the camera's storage (nearest storage up its physical parents) to delete its
        /// recordings: deleteInfo's type, camera and m_nParam (days to keep, 0 = all) are sent on
        /// a copy, since DeleteRecordData(RequestObj) reuses one deleteInfo for every camera.
        /// </summary>
        private RET_TYPE DeleteRecordData(RecordDeleteInfo deleteInfo)
        {
            StorageServer parent = GetStorageOfUnit(deleteInfo.m_nCameraUID);
            if (parent == null)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }

            RecordDeleteInfo reqDelete = (RecordDeleteInfo)deleteInfo.Copy();
            reqDelete.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            reqDelete.m_nCommand = REQ_TYPE.DELETE_RECORD_DATA;
            reqDelete.m_nStorageUID = parent.m_nUID;

            OutputDebugString(LOG_RECORDING, "DeleteRecordData", string.Format("Camera UID[{0}] Type[{1}] Param[{2}] Storage[{3}]",
                reqDelete.m_nCameraUID, reqDelete.m_deleteType, reqDelete.m_nParam, reqDelete.m_nStorageUID), null);

            if (RequestToRemoting(reqDelete) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }
            return RET_TYPE.RESULT_SUCCESS;
        }
        #endregion
    }
}
