/*
 * Exports the NVR's configuration into one compressed archive, and handles two unit-maintenance
 * events. ExportNVRConfig holds lockSysMan while it runs five section writers in a fixed order.
 * Each writer puts one settings file in the export folder and appends a {full path, file name}
 * pair to a shared ArrayList, which then drives compression and the later deletion of the loose
 * files. ExportHardwareCfg walks every device-type unit and its family in the object list and
 * writes one INI section per device, camera, video and alarm point, with parent and own OIDs
 * written as strings so the hierarchy can be rebuilt. DeleteClientInfo clears the master server's
 * client connection state, and OnDeleteUnitWithEvent routes device deletions to the device
 * handler.
 */
using System;
using System.Collections.Generic;
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using System.IO;
using System.Collections;

namespace DllMstrSysMan
{
    partial class SystemControl
    {
        /// <summary>
        /// Clears the client connection state held on the master server unit. isInitialize selects
        /// the stronger reset: it also blanks the client OID and removes the client info file,
        /// whereas a plain call only marks the client as disconnected.
        /// </summary>
        private RET_TYPE DeleteClientInfo(bool isInitialize, bool isAdmin)
        {
            // Non-admin callers get success without any change, so callers cannot tell a skipped
            // reset from a completed one by the return value.
            if (!isAdmin)
            {
                return RET_TYPE.RET_SUCCESS;
            }

            // The unit is changed locally and only takes effect in the shared object list once
            // UpdateUnitToObjlist below succeeds.
            MasterServer unit = GetMasterServerFromObjlist();

            if (isInitialize)
            {
                unit.m_strClientOID = "";
            }
            unit.m_bClientConnect = false;

            // If the update fails, the method returns before removing the file or sending the
            // event, so nothing else reflects the change.
            if (UpdateUnitToObjlist(unit) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_FAIL;
            }

            if (isInitialize)
            {
                // 初期化時は情報ファイルは削除
                NVRUtil.OutputDebugString(1, this, String.Format("## [Client Info] Remove! "));
                // Removal happens only after the object list has accepted the cleared OID, so the
                // file and the in-memory state are not left out of step by a failed update.
                MSLib.MSInfo.ClientInfoManager.RemoveFile();
            }

            // Send client event
            SendObjectEvent(unit, EVENT_TYPE.CLIENT_EVENT, 0, SUB_EVENT_TYPE.CLIENT_EVENT_CONNECTED);

            // Reached after the event has been sent with the updated unit, so listeners receive
            // m_bClientConnect already set to false.
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Handles a delete event by looking at the first data item. Only the four device types are
        /// forwarded to OnDeleteDeviceWithEvent; any other unit, a null first item or a non-Unit
        /// item leaves the result at RET_FAIL.
        /// </summary>
        private RET_TYPE OnDeleteUnitWithEvent(EventObj evtObj)
        {
            // Default result, kept for every case the checks below do not route onward.
            RET_TYPE ret = RET_TYPE.RET_FAIL;
            if (evtObj.m_lstData[0] != null)
            {
                Unit unit = evtObj.m_lstData[0] as Unit;
                if (unit != null)
                {
                    // Device
                    if (unit.m_nType == UNIT_TYPE.UNIT_DEVICE ||
                        unit.m_nType == UNIT_TYPE.UNIT_SMS_STORAGE_DEVICE ||
                        unit.m_nType == UNIT_TYPE.UNIT_LOCAL_STORAGE_DEVICE ||
                        unit.m_nType == UNIT_TYPE.UNIT_FAIL_OVER_DEVICE)
                    {
                        // The device handler receives the whole event object, not just the unit,
                        // and its result becomes this method's result.
                        ret = OnDeleteDeviceWithEvent(evtObj);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds the configuration export archive for a request whose first data item is a
        /// CfgExport. The whole sequence runs under lockSysMan, so two exports cannot write into
        /// the shared export folder at once; the returns inside the lock release it as they leave.
        /// </summary>
        private RET_TYPE ExportNVRConfig(RequestObj reqObj)
        {
            lock (lockSysMan)
            {
                NVRUtil.OutputDebugString(NVRUtil.DEBUG_DEBUG, this, "### ExportNVRConfig 01 ###\n");

                // The request's first item must be a CfgExport and the local storage server must
                // exist; either missing ends the export before any file is written.
                CfgExport cfgExport = reqObj.m_lstData[0] as CfgExport;
                StorageServer unitStor = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                if (cfgExport == null || unitStor == null)
                {
                    return RET_TYPE.RET_FAIL;
                }
                // The archive request is stamped with the local storage server's OID.
                cfgExport.m_byteOID = unitStor.m_byteOID;

                ArrayList fileList = new ArrayList();
                // Keeps only the part after the last backslash. For "D:\\backup\\nvr.cab" this
                // gives "nvr.cab"; with no backslash LastIndexOf returns -1, so the +1 starts at 0
                // and the whole name is kept.
                string strConfigTargetFile = cfgExport.m_strFileName.Substring(cfgExport.m_strFileName.LastIndexOf("\\") + 1);
                // Every section file and the archive itself go in the config\export subfolder
                // under the MSInfo path.
                string strConfigFile = MSLib.MSInfo.MSInfoManager.Path;
                strConfigFile += @"config\export\";
                // Created on demand so the first export on a machine does not fail when the INI
                // files are written.
                if (!Directory.Exists(strConfigFile))
                {
                    Directory.CreateDirectory(strConfigFile);
                }

                NVRUtil.OutputDebugString(NVRUtil.DEBUG_DEBUG, this, "### ExportNVRConfig 02 ###\n");

                // Hardware.ini
                if (ExportHardwareCfg(strConfigFile, fileList) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }

                NVRUtil.OutputDebugString(NVRUtil.DEBUG_DEBUG, this, "### ExportNVRConfig 03 ###\n");

                // Recording.ini
                if (ExportRecordingCfg(strConfigFile, fileList) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }

                NVRUtil.OutputDebugString(NVRUtil.DEBUG_DEBUG, this, "### ExportNVRConfig 04 ###\n");

                // Network.ini
                if (ExportNetworkCfg(strConfigFile, fileList) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }

                NVRUtil.OutputDebugString(NVRUtil.DEBUG_DEBUG, this, "### ExportNVRConfig 05 ###\n");

                // System.ini
                if (ExportSystemCfg(strConfigFile, fileList) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }

                NVRUtil.OutputDebugString(NVRUtil.DEBUG_DEBUG, this, "### ExportNVRConfig 06 ###\n");

                // Cabinet.info
                if (ExportCabInfoCfg(strConfigFile, fileList) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }

                NVRUtil.OutputDebugString(NVRUtil.DEBUG_DEBUG, this, "### ExportNVRConfig 07 ###\n");

                // Compression writes the archive next to the section files, under the file name
                // taken from the request. Its result is kept aside so the loose files can be
                // removed before the outcome is acted on.
                bool bCompressed = CompressCfgFiles(strConfigFile + strConfigTargetFile, fileList);

                NVRUtil.OutputDebugString(NVRUtil.DEBUG_DEBUG, this, "### ExportNVRConfig 08 ###\n");

                // Delete File
                for (int i = 0; i < fileList.Count; i++)
                {
                    // Index 1 of each pair is the bare file name. It is joined back onto the
                    // export folder, so an entry added with a different folder would not be
                    // deleted here.
                    String strFile = ((string[])fileList[i])[1];
                    try
                    {
                        // A failed delete is only logged. The loop keeps going, so one locked file
                        // does not stop the others from being removed.
                        File.Delete(strConfigFile + strFile);
                    }
                    catch (Exception ex)
                    {
                        NVRUtil.OutputDebugString(NVRUtil.DEBUG_ERROR, this, String.Format("### ExportNVRConfig [{0}] ###\n", ex.Message));
                    }
                }

                NVRUtil.OutputDebugString(NVRUtil.DEBUG_DEBUG, this, "### ExportNVRConfig 10 ###\n");

                // The settings files are removed above either way; without a cab the export fails.
                if (!bCompressed)
                {
                    return RET_TYPE.RET_FAIL;
                }

                // The full archive path is returned through the request object, so the caller
                // finds the archive there rather than in the return value.
                cfgExport.m_strFileName2 = strConfigFile + strConfigTargetFile;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Writes Hardware.ini, describing the NVR and every device tree under it, and registers
        /// the file in fileList for compression and cleanup. Returns RET_FAIL only when the local
        /// storage server is missing; missing parents or video sources just leave their OID keys
        /// empty.
        /// </summary>
        private RET_TYPE ExportHardwareCfg(string strConfigPath, ArrayList fileList)
        {
            // Shared by all section kinds. Each branch below sets it again before writing, so no
            // branch depends on another's value.
            String strSection = "";

            try
            {
                // An existing file from an earlier export is deleted first, so the new file holds
                // only the sections this call writes. A failed delete is logged and the export
                // carries on.
                File.Delete(strConfigPath + "Hardware.ini");
            }
            catch (Exception ex)
            {
                NVRUtil.OutputDebugString(NVRUtil.DEBUG_ERROR, this, String.Format("### ExportHardwareCfg [{0}] ###\n", ex.Message));
            }

            IniFile iniFile = new IniFile(strConfigPath + "Hardware.ini");
            // Registered before the NVR check below, so the entry is already in the list even if
            // this method then fails.
            fileList.Add(new string[] { strConfigPath + "Hardware.ini", "Hardware.ini" });

            StorageServer unitNVR = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (unitNVR == null)
            {
                return RET_TYPE.RET_FAIL;
            }

            iniFile.IniWriteValue("NVR", "Name", unitNVR.m_strName);
            iniFile.IniWriteValue("NVR", "Description", unitNVR.m_strDescription);

            List<Unit> lstDeviceAll = new List<Unit>();
            // The four calls append in a fixed order: plain devices, then SMS storage, local
            // storage and fail-over devices. That order fixes the DEVICE numbers, because each
            // device's number is its 1-based position in this combined list.
            GetUnitListFromObjlist(ref lstDeviceAll, UNIT_TYPE.UNIT_DEVICE);
            GetUnitListFromObjlist(ref lstDeviceAll, UNIT_TYPE.UNIT_SMS_STORAGE_DEVICE);
            GetUnitListFromObjlist(ref lstDeviceAll, UNIT_TYPE.UNIT_LOCAL_STORAGE_DEVICE);
            GetUnitListFromObjlist(ref lstDeviceAll, UNIT_TYPE.UNIT_FAIL_OVER_DEVICE);

            for (int i = 0; i < lstDeviceAll.Count; i++)
            {
                Device unitDevice = lstDeviceAll[i] as Device;
                if (unitDevice != null)
                {
                    List<Unit> lstDeviceChild = new List<Unit>();
                    // Gathers the device's family from the object list. The counters below restart
                    // at zero for each device, so camera, video and alarm numbers are local to one
                    // device.
                    GetDeviceFamilyFromObjlist(ref lstDeviceChild, unitDevice.m_nUID);

                    int nCam = 0;
                    int nVid = 0;
                    int nAlarmIn = 0;
                    int nAlarmOut = 0;
                    foreach (Unit unit in lstDeviceChild)
                    {
                        // A device-type unit in the family writes the device section, numbered by
                        // the outer index i rather than by a counter of its own.
                        if (unit.m_nType == UNIT_TYPE.UNIT_DEVICE ||
                            unit.m_nType == UNIT_TYPE.UNIT_SMS_STORAGE_DEVICE ||
                            unit.m_nType == UNIT_TYPE.UNIT_LOCAL_STORAGE_DEVICE ||
                            unit.m_nType == UNIT_TYPE.UNIT_FAIL_OVER_DEVICE)
                        {
                            Device device = unit as Device;
                            if (device == null)
                            {
                                continue;
                            }

                            strSection = String.Format("DEVICE {0}", i + 1);

                            iniFile.IniWriteValue(strSection, "Name", device.m_strName);
                            iniFile.IniWriteValue(strSection, "Description", device.m_strDescription);
                            iniFile.IniWriteValue(strSection, "Type", ((int)device.m_nType).ToString());
                            // A device's parent is looked up as a StorageServer. Any other parent,
                            // or none, leaves ParentPOID as an empty string.
                            StorageServer unitParent = GetUnitFromObjlist(device.m_nParentPID) as StorageServer;
                            String strOID = "";
                            if (unitParent != null)
                            {
                                NVRUtil.ConvertbyteOIDTostrOID(ref strOID, unitParent.m_byteOID);
                            }
                            iniFile.IniWriteValue(strSection, "ParentPOID", strOID);
                            iniFile.IniWriteValue(strSection, "DepthP", device.m_nDepthP.ToString());
                            strOID = "";
                            NVRUtil.ConvertbyteOIDTostrOID(ref strOID, device.m_byteOID);
                            iniFile.IniWriteValue(strSection, "OID", strOID);
                            // The capability value is cast to Int64 before formatting, so it is
                            // written as a plain number rather than as an enum name.
                            iniFile.IniWriteValue(strSection, "UnitCap", ((Int64)device.m_nUnitCap).ToString());
                            iniFile.IniWriteValue(strSection, "VendorName", device.m_strVendorName);
                            iniFile.IniWriteValue(strSection, "ModelName", device.m_strModelName);
                            iniFile.IniWriteValue(strSection, "Version", device.m_strVersion);
                            iniFile.IniWriteValue(strSection, "AddressType", device.m_nAddressType.ToString());
                            iniFile.IniWriteValue(strSection, "MACAddress", device.m_strMACAddress);
                            iniFile.IniWriteValue(strSection, "Address", device.m_strAddress);
                            iniFile.IniWriteValue(strSection, "DevicePort", device.m_nDevicePort.ToString());
                            iniFile.IniWriteValue(strSection, "HTTPPort", device.m_nHttpPort.ToString());
                            iniFile.IniWriteValue(strSection, "UserID", device.m_strUserID);
                            iniFile.IniWriteValue(strSection, "Password", device.m_strPassword ?? "");
                            iniFile.IniWriteValue(strSection, "Enc", device.m_nEnc.ToString());
                            iniFile.IniWriteValue(strSection, "DDNSID", device.m_strDDNSID);
                            iniFile.IniWriteValue(strSection, "DisplayName", device.m_strDisplayName);
                            iniFile.IniWriteValue(strSection, "ProtocolType", device.m_nProtocolType.ToString());
                            iniFile.IniWriteValue(strSection, "RemoteName", device.m_strRemoteName);
                            // Enum-typed fields are cast to integers before ToString so the INI
                            // stores numbers, not enum member names.
                            iniFile.IniWriteValue(strSection, "DeviceProtocolType", ((Int32)device.m_nDeviceProtocolType).ToString());
                            iniFile.IniWriteValue(strSection, "IpAddress", device.m_strIPAddress);
                        }
                        // nCam goes up before the Camera cast is checked, so a unit typed as a
                        // camera that is not a Camera object still uses up a number and leaves a
                        // gap in the CAMERA sections.
                        if (unit.m_nType == UNIT_TYPE.UNIT_CAMERA)
                        {
                            nCam++;
                            Camera cam = unit as Camera;
                            if (cam == null)
                            {
                                continue;
                            }

                            // For the third camera of the second device in the list, the section
                            // is "CAMERA 2_3".
                            strSection = String.Format("CAMERA {0}_{1}", i + 1, nCam);

                            iniFile.IniWriteValue(strSection, "Name", cam.m_strName);
                            iniFile.IniWriteValue(strSection, "Description", cam.m_strDescription);
                            Device unitParent = GetUnitFromObjlist(cam.m_nParentPID) as Device;
                            String strOID = "";
                            if (unitParent != null)
                            {
                                NVRUtil.ConvertbyteOIDTostrOID(ref strOID, unitParent.m_byteOID);
                            }
                            iniFile.IniWriteValue(strSection, "ParentPOID", strOID);
                            iniFile.IniWriteValue(strSection, "DepthP", cam.m_nDepthP.ToString());
                            strOID = "";
                            NVRUtil.ConvertbyteOIDTostrOID(ref strOID, cam.m_byteOID);
                            iniFile.IniWriteValue(strSection, "OID", strOID);
                            iniFile.IniWriteValue(strSection, "UnitCap", ((Int64)cam.m_nUnitCap).ToString());
                            iniFile.IniWriteValue(strSection, "PtzCap", cam.m_nPtzCap.ToString());
                            iniFile.IniWriteValue(strSection, "PlayCap", cam.m_nPlayCap.ToString());
                            iniFile.IniWriteValue(strSection, "SpeedCap", cam.m_nSpeedCap.ToString());
                            iniFile.IniWriteValue(strSection, "SpeedSlowCap", cam.m_nSpeedSlowCap.ToString());
                            // Boolean fields are written with bool.ToString, giving "True" or
                            // "False".
                            iniFile.IniWriteValue(strSection, "VideoOn", cam.m_bVideoOn.ToString());
                            iniFile.IniWriteValue(strSection, "AudioOn", cam.m_bAudioOn.ToString());
                            iniFile.IniWriteValue(strSection, "Covert", cam.m_bCovert.ToString());
                            iniFile.IniWriteValue(strSection, "AudioRecOn", cam.m_bAudioRecOn.ToString());
                            iniFile.IniWriteValue(strSection, "VideoSourceCount", cam.m_nVideoSourceCount.ToString());
                            iniFile.IniWriteValue(strSection, "LiveVideoSource", ((Int32)cam.m_LiveVideoSource).ToString());
                            iniFile.IniWriteValue(strSection, "LiveVideoSource2", ((Int32)cam.m_LiveVideoSource2).ToString());
                            iniFile.IniWriteValue(strSection, "RecordVideoSource", ((Int32)cam.m_RecordVideoSource).ToString());
                            iniFile.IniWriteValue(strSection, "RecordVideoSource2", ((Int32)cam.m_RecordVideoSource2).ToString());
                            iniFile.IniWriteValue(strSection, "MobileVideoSource", ((Int32)cam.m_MobileVideoSource).ToString());
                            // Each video source UID is resolved to its Video unit so the file
                            // stores the stream's OID rather than a UID. A UID that does not
                            // resolve to a Video gives an empty value.
                            Video unitVideo = GetUnitFromObjlist(cam.m_nLiveVideoSourceUID) as Video;
                            strOID = "";
                            if (unitVideo != null)
                            {
                                NVRUtil.ConvertbyteOIDTostrOID(ref strOID, unitVideo.m_byteOID);
                            }
                            iniFile.IniWriteValue(strSection, "LiveVideoSourceOID", strOID);
                            Video unitVideo2 = GetUnitFromObjlist(cam.m_nLiveVideoSource2UID) as Video;
                            strOID = "";
                            if (unitVideo2 != null)
                            {
                                NVRUtil.ConvertbyteOIDTostrOID(ref strOID, unitVideo2.m_byteOID);
                            }
                            iniFile.IniWriteValue(strSection, "LiveVideoSource2OID", strOID);
                            Video unitVideo3 = GetUnitFromObjlist(cam.m_nRecordVideoSourceUID) as Video;
                            strOID = "";
                            if (unitVideo3 != null)
                            {
                                NVRUtil.ConvertbyteOIDTostrOID(ref strOID, unitVideo3.m_byteOID);
                            }
                            iniFile.IniWriteValue(strSection, "RecordVideoSourceOID", strOID);
                            Video unitVideo4 = GetUnitFromObjlist(cam.m_nRecordVideoSource2UID) as Video;
                            strOID = "";
                            if (unitVideo4 != null)
                            {
                                NVRUtil.ConvertbyteOIDTostrOID(ref strOID, unitVideo4.m_byteOID);
                            }
                            iniFile.IniWriteValue(strSection, "RecordVideoSource2OID", strOID);
                            iniFile.IniWriteValue(strSection, "EventRecordingProfile", cam.m_nEventRecordingProfileOn.ToString());
                            Video unitVideo5 = GetUnitFromObjlist(cam.m_nMobileVideoSourceUID) as Video;
                            strOID = "";
                            if (unitVideo5 != null)
                            {
                                NVRUtil.ConvertbyteOIDTostrOID(ref strOID, unitVideo5.m_byteOID);
                            }
                            iniFile.IniWriteValue(strSection, "MobileVideoSourceOID", strOID);
                            iniFile.IniWriteValue(strSection, "ResolutionCap", cam.m_nResolutionCap.ToString());
                            iniFile.IniWriteValue(strSection, "FrameRateCap", cam.m_nFrameRateCap.ToString());
                            iniFile.IniWriteValue(strSection, "QualityCap", cam.m_nQualityCap.ToString());
                            iniFile.IniWriteValue(strSection, "IsActivated", cam.m_bActivated.ToString());
                            iniFile.IniWriteValue(strSection, "ActivationIndex", cam.m_nActivationIndex.ToString());
                            iniFile.IniWriteValue(strSection, "UnitCap", ((Int64)cam.m_nUnitCap).ToString());
                            NVRUtil.ConvertbyteOIDTostrOID(ref strOID, cam.m_byteRemoteOID);
                            iniFile.IniWriteValue(strSection, "RemoteOID", strOID);
                            iniFile.IniWriteValue(strSection, "RemoteName", cam.m_strRemoteName);
                            iniFile.IniWriteValue(strSection, "RemoteModel", cam.m_strRemoteModel);
                            iniFile.IniWriteValue(strSection, "AutoRecoveryBackupOn", cam.m_bAutoRecoveryBackupOn.ToString());
                            iniFile.IniWriteValue(strSection, "RecEncryptOn", cam.m_bRecEncryptOn.ToString());
                        }
                        // Video sections carry the current value of nCam, so each video is
                        // numbered under the camera seen most recently in family order, while nVid
                        // keeps counting across all cameras of the device.
                        if (unit.m_nType == UNIT_TYPE.UNIT_VIDEO)
                        {
                            Video video = unit as Video;
                            if (video != null)
                            {
                                nVid++;
                                // For device 2, a video after the first camera gives "VIDEO
                                // 2_1_1", and the next video after a second camera gives "VIDEO
                                // 2_2_2". A video that appears before any camera gives "VIDEO
                                // 2_0_1".
                                strSection = String.Format("VIDEO {0}_{1}_{2}", i + 1, nCam, nVid);

                                iniFile.IniWriteValue(strSection, "Name", video.m_strName);
                                iniFile.IniWriteValue(strSection, "Description", video.m_strDescription);
                                // A video's parent is looked up as a Camera. Any other parent type
                                // leaves ParentPOID empty.
                                Camera unitParent = GetUnitFromObjlist(video.m_nParentPID) as Camera;
                                String strOID = "";
                                if (unitParent != null)
                                {
                                    NVRUtil.ConvertbyteOIDTostrOID(ref strOID, unitParent.m_byteOID);
                                }
                                iniFile.IniWriteValue(strSection, "ParentPOID", strOID);
                                iniFile.IniWriteValue(strSection, "DepthP", video.m_nDepthP.ToString());
                                strOID = "";
                                NVRUtil.ConvertbyteOIDTostrOID(ref strOID, video.m_byteOID);
                                iniFile.IniWriteValue(strSection, "OID", strOID);
                                iniFile.IniWriteValue(strSection, "UnitCap", ((Int64)video.m_nUnitCap).ToString());
                                iniFile.IniWriteValue(strSection, "ResolutionCap", video.m_nResolutionCap.ToString());
                                iniFile.IniWriteValue(strSection, "FrameRateCap", video.m_nFrameRateCap.ToString());
                                iniFile.IniWriteValue(strSection, "QualityCap", video.m_nQualityCap.ToString());
                                // ProfileToken is read through m_VideoGetInfo, the one nested
                                // object used in this method.
                                iniFile.IniWriteValue(strSection, "ProfileToken", video.m_VideoGetInfo.m_strProfileToken);
                            }
                        }
                        // Unlike cameras, alarm counters go up only after the cast succeeds, so
                        // ALARM_IN and ALARM_OUT numbers have no gaps. The third alarm input of
                        // device 1 is "ALARM_IN 1_3".
                        if (unit.m_nType == UNIT_TYPE.UNIT_ALARM_IN)
                        {
                            AlarmIn unitAlarmIn = unit as AlarmIn;
                            if (unitAlarmIn != null)
                            {
                                nAlarmIn++;
                                strSection = String.Format("ALARM_IN {0}_{1}", i + 1, nAlarmIn);

                                iniFile.IniWriteValue(strSection, "Name", unitAlarmIn.m_strName);
                                iniFile.IniWriteValue(strSection, "Description", unitAlarmIn.m_strDescription);
                                // Alarm inputs and outputs are numbered per device but not per
                                // camera, and their parent is looked up as a Device.
                                Device unitParent = GetUnitFromObjlist(unitAlarmIn.m_nParentPID) as Device;
                                String strOID = "";
                                if (unitParent != null)
                                {
                                    NVRUtil.ConvertbyteOIDTostrOID(ref strOID, unitParent.m_byteOID);
                                }
                                iniFile.IniWriteValue(strSection, "ParentPOID", strOID);
                                iniFile.IniWriteValue(strSection, "DepthP", unitAlarmIn.m_nDepthP.ToString());
                                strOID = "";
                                NVRUtil.ConvertbyteOIDTostrOID(ref strOID, unitAlarmIn.m_byteOID);
                                iniFile.IniWriteValue(strSection, "OID", strOID);
                                iniFile.IniWriteValue(strSection, "UnitCap", ((Int64)unitAlarmIn.m_nUnitCap).ToString());
                            }
                        }
                        // Alarm outputs also store EventStatus and their activation fields, which
                        // alarm inputs do not.
                        if (unit.m_nType == UNIT_TYPE.UNIT_ALARM_OUT)
                        {
                            AlarmOut unitAlarmOut = unit as AlarmOut;
                            if (unitAlarmOut != null)
                            {
                                nAlarmOut++;
                                strSection = String.Format("ALARM_OUT {0}_{1}", i + 1, nAlarmOut);

                                iniFile.IniWriteValue(strSection, "Name", unitAlarmOut.m_strName);
                                iniFile.IniWriteValue(strSection, "Description", unitAlarmOut.m_strDescription);
                                Device unitParent = GetUnitFromObjlist(unitAlarmOut.m_nParentPID) as Device;
                                String strOID = "";
                                if (unitParent != null)
                                {
                                    NVRUtil.ConvertbyteOIDTostrOID(ref strOID, unitParent.m_byteOID);
                                }
                                iniFile.IniWriteValue(strSection, "ParentPOID", strOID);
                                iniFile.IniWriteValue(strSection, "DepthP", unitAlarmOut.m_nDepthP.ToString());
                                strOID = "";
                                NVRUtil.ConvertbyteOIDTostrOID(ref strOID, unitAlarmOut.m_byteOID);
                                iniFile.IniWriteValue(strSection, "OID", strOID);
                                iniFile.IniWriteValue(strSection, "UnitCap", ((Int64)unitAlarmOut.m_nUnitCap).ToString());
                                // EventStatus is saved as the unit's current value at the time of
                                // export.
                                iniFile.IniWriteValue(strSection, "EventStatus", unitAlarmOut.m_nEventStatus.ToString());
                                iniFile.IniWriteValue(strSection, "IsActivated", unitAlarmOut.m_bActivated.ToString());
                                iniFile.IniWriteValue(strSection, "ActivationIndex", unitAlarmOut.m_nActivationIndex.ToString());
                            }
                        }
                    }
                }
            }

            // Reached after every device tree has been written. Devices that are not Device
            // objects, and family members of other types, add no sections and do not cause a
            // failure.
            return RET_TYPE.RET_SUCCESS;
        }
    }
}
