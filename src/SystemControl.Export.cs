/*
 * Exports the current configuration as INI files, and handles the system-initialise request that
 * resets parts of that configuration. Each Export method deletes its old file and registers the
 * file in fileList as a pair of full path and name. It then writes sections from units taken from
 * the object list: always the local storage server, plus users, schedules, holidays or cameras. It
 * returns RET_ERR when a required unit is missing. CompressCfgFiles then packs the listed files
 * into a cab. SystemInitEx guards itself with bStartService and m_bCfgInit under lockSysMan. It
 * runs the recording, hardware, system and network resets chosen by bit flags, in that order, and
 * then asks storage to initialise its configuration.
 */
namespace DllMstrSysMan
{
    using CommonLib;
    using CommonLib.Control;
    using CommonLib.Units;
    using CommonUtil;
    using MSLib;
    using MSLib.MSInfo;
    using MSLib.Utility;
    using PipLibrary;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;

    internal partial class SystemControl
    {
        /// <summary>
        /// Writes Recording.ini: allocated disks and NAS credentials, the storage server's record
        /// options, every schedule with its cameras and lines, every holiday, and each camera's
        /// record settings.
        /// </summary>
        private RET_TYPE ExportRecordingCfg(string strConfigPath, ArrayList fileList)
        {
            string iniLabel = "";
            try
            {
                // Deleting first keeps sections from an earlier export out of the new file. A
                // failure here is only logged and the export goes on.
                File.Delete(strConfigPath + @"Recording.ini");
            }
            catch (Exception exception)
            {
                NVRUtil.OutputDebugString(DEBUG_LEVEL.ERROR, this, string.Format("### ExportRecordingCfg [{0}] ###\n", exception.Message));
            }
            IniFile pFile = new IniFile(strConfigPath + @"Recording.ini");
            // The pair is {path on disk, name inside the cab}. It is added before the storage
            // check, so a failed export still leaves the file listed.
            fileList.Add(new string[] { strConfigPath + @"Recording.ini", "Recording.ini" });
            StorageServer objStorage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (objStorage == null)
            {
                return RET_TYPE.RET_ERR;
            }
            int nLocalDiskCnt = 0;
            int nNasCnt = 0;
            // A disk can land in both blocks. Allocated disks are numbered from 1 in the NVR
            // section; NAS disks are numbered from 0 in their own sections. With an allocated
            // local disk, an unallocated NAS and an allocated NAS, this writes Allocated Disk 1
            // and Allocated Disk 2, then NAS 0 and NAS 1.
            foreach (DiskInfo pDisk in objStorage.m_lstDiskInfo)
            {
                if (pDisk.m_nDiskStatus == DISK_STATUS.E_ALLOCATED)
                {
                    pFile.IniWriteValue("NVR", string.Format("Allocated Disk {0}", nLocalDiskCnt + 1), pDisk.m_strName);
                    nLocalDiskCnt++;
                }
                if (pDisk.m_nDriveType == DRIVE_TYPE.E_NAS)
                {
                    // A disk with the NAS drive type whose object is not a NetworkDiskInfo is
                    // skipped and does not advance nNasCnt.
                    NetworkDiskInfo pNasDiskInfo = pDisk as NetworkDiskInfo;
                    if (pNasDiskInfo != null)
                    {
                        string strNasName = string.Format("NAS {0}", nNasCnt);
                        pFile.IniWriteValue(strNasName, "m_strName", pNasDiskInfo.m_strName);
                        pFile.IniWriteValue(strNasName, "nas_path", pNasDiskInfo.nas_path);
                        pFile.IniWriteValue(strNasName, "nas_id", pNasDiskInfo.nas_id);
                        pFile.IniWriteValue(strNasName, "nas_pw", pNasDiskInfo.nas_pw);
                        nNasCnt++;
                    }
                }
            }
            pFile.IniWriteValue("NVR", "UseAutoRemoveFile", objStorage.m_RecordInfo.m_nUseAutoRemoveFile.ToString());
            pFile.IniWriteValue("NVR", "AutoRemoveDay", objStorage.m_RecordInfo.m_nAutoRemoveDay.ToString());
            pFile.IniWriteValue("NVR", "UseOverwrite", objStorage.m_RecordInfo.m_nUseOverwrite.ToString());
            pFile.IniWriteValue("NVR", "MinFreeSpace", objStorage.m_RecordInfo.m_nMinFreeSpace.ToString());
            pFile.IniWriteValue("NVR", "UseRecoverRec", objStorage.m_RecordInfo.m_nUseRecoverRec.ToString());
            // The record encryption key is written as stored in RecordInfo; the enum settings are
            // written as their numeric values.
            pFile.IniWriteValue("NVR", "RecEncryptKey", objStorage.m_RecordInfo.m_strRecEncryptKey);
            pFile.IniWriteValue("NVR", "RecEncryptType", ((int)objStorage.m_RecordInfo.m_nRecEncryptType).ToString());
            pFile.IniWriteValue("NVR", "RecEncryptAlgorithm", ((int)objStorage.m_RecordInfo.m_nRecEncryptAlgorithm).ToString());
            List<Unit> allScheduleRecord = new List<Unit>();
            GetUnitListFromObjlist(ref allScheduleRecord, UNIT_TYPE.E_SCHEDULE_RECODE);
            // Sections are numbered by list position from 1, so a unit that is not a
            // ScheduleRecord leaves a gap in the numbering.
            for (int nSchCnt = 0; nSchCnt < allScheduleRecord.Count; nSchCnt++)
            {
                ScheduleRecord pScheduleRecord = allScheduleRecord[nSchCnt] as ScheduleRecord;
                if (pScheduleRecord != null)
                {
                    iniLabel = string.Format("SCHEDULE {0}", nSchCnt + 1);
                    pFile.IniWriteValue(iniLabel, "Name", pScheduleRecord.m_strName);
                    pFile.IniWriteValue(iniLabel, "Description", pScheduleRecord.m_strDescription);
                    pFile.IniWriteValue(iniLabel, "GUID", pScheduleRecord.m_strGUID);
                    pFile.IniWriteValue(iniLabel, "RevisionNumber", pScheduleRecord.m_nRevisionNumber.ToString());
                    List<Unit> cameraList = new List<Unit>();
                    GetScheduleCameraWithScheduleUIDFromObjlist(ref cameraList, pScheduleRecord.m_nUID);
                    int cameraIdx = 0;
                    foreach (Unit cameraUnit in cameraList)
                    {
                        // The index advances before the type check, so CameraOID keys follow list
                        // position and a non-camera entry leaves a gap.
                        cameraIdx++;
                        Camera pCamera = cameraUnit as Camera;
                        if (pCamera != null)
                        {
                            string strOid = "";
                            NVRUtil.ConvertbyteOIDTostrOID(ref strOid, pCamera.m_byteOID);
                            pFile.IniWriteValue(iniLabel, string.Format("CameraOID {0}", cameraIdx), strOid);
                        }
                    }
                    int nTypeCnt = 0;
                    while (nTypeCnt < 8)
                    {
                        int nLineCnt = 0;
                        foreach (ScheduleLine pScheduleLine in pScheduleRecord.m_aScheduleLineList[nTypeCnt])
                        {
                            nLineCnt++;
                            iniLabel = string.Format("SCHEDULE LINE {0}_{1}_{2}", nSchCnt + 1, nTypeCnt + 1, nLineCnt);
                            // Each line section also stores the owning schedule's UID, beside the
                            // position numbers in its label.
                            pFile.IniWriteValue(iniLabel, "ScheduleUID", pScheduleRecord.m_nUID.ToString());
                            pFile.IniWriteValue(iniLabel, "DayOfWeek", pScheduleLine.m_nDayOfWeek.ToString());
                            pFile.IniWriteValue(iniLabel, "StartHour", pScheduleLine.m_nStartHour.ToString());
                            pFile.IniWriteValue(iniLabel, "StartMin", pScheduleLine.m_nStartMin.ToString());
                            pFile.IniWriteValue(iniLabel, "EndHour", pScheduleLine.m_nEndHour.ToString());
                            pFile.IniWriteValue(iniLabel, "EndMin", pScheduleLine.m_nEndMin.ToString());
                            pFile.IniWriteValue(iniLabel, "ScheduleType", ((int)pScheduleLine.m_ScheduleType).ToString());
                            pFile.IniWriteValue(iniLabel, "UseHoliday", pScheduleLine.m_bUseHoliday.ToString());
                        }
                        nTypeCnt++;
                    }
                }
            }
            List<Unit> allHoliday = new List<Unit>();
            GetUnitListFromObjlist(ref allHoliday, UNIT_TYPE.E_HOLIDAY);
            for (int nHolidayCnt = 0; nHolidayCnt < allHoliday.Count; nHolidayCnt++)
            {
                Holiday pHoliday = allHoliday[nHolidayCnt] as Holiday;
                if (pHoliday != null)
                {
                    iniLabel = string.Format("HOLIDAY {0}", nHolidayCnt + 1);
                    pFile.IniWriteValue(iniLabel, "Name", pHoliday.m_strName);
                    pFile.IniWriteValue(iniLabel, "Description", pHoliday.m_strDescription);
                    // The three dates go through NVRUtil.ConvertDateTimeToTimeT and are written as
                    // that number.
                    pFile.IniWriteValue(iniLabel, "Date", NVRUtil.ConvertDateTimeToTimeT(pHoliday.m_tDate).ToString());
                    pFile.IniWriteValue(iniLabel, "CycleType", ((int)pHoliday.m_nCycleType).ToString());
                    pFile.IniWriteValue(iniLabel, "CycleCount", pHoliday.m_nCycleCount.ToString());
                    pFile.IniWriteValue(iniLabel, "RangeStart", NVRUtil.ConvertDateTimeToTimeT(pHoliday.m_tRangeStart).ToString());
                    pFile.IniWriteValue(iniLabel, "RangeType", ((int)pHoliday.m_nRangeType).ToString());
                    pFile.IniWriteValue(iniLabel, "RangeCount", pHoliday.m_nRangeCount.ToString());
                    pFile.IniWriteValue(iniLabel, "RangeEnd", NVRUtil.ConvertDateTimeToTimeT(pHoliday.m_tRangeEnd).ToString());
                    pFile.IniWriteValue(iniLabel, "Rule", pHoliday.m_strRule);
                }
            }
            // Camera sections are numbered by list position from 1. Each is keyed by the same OID
            // text used for the schedules' CameraOID entries.
            List<Unit> allCamera = new List<Unit>();
            GetUnitListFromObjlist(ref allCamera, UNIT_TYPE.E_CAMERA);
            for (int nCamCnt = 0; nCamCnt < allCamera.Count; nCamCnt++)
            {
                Camera pCamera = allCamera[nCamCnt] as Camera;
                if (pCamera != null)
                {
                    iniLabel = string.Format("CAMERA {0}", nCamCnt + 1);
                    string strOid = "";
                    NVRUtil.ConvertbyteOIDTostrOID(ref strOid, pCamera.m_byteOID);
                    pFile.IniWriteValue(iniLabel, "OID", strOid);
                    pFile.IniWriteValue(iniLabel, "MotionPreRecTime", pCamera.m_Record.m_nMotionPreRecTime.ToString());
                    pFile.IniWriteValue(iniLabel, "MotionPostRecTime", pCamera.m_Record.m_nMotionPostRecTime.ToString());
                    pFile.IniWriteValue(iniLabel, "AlarmPreRecTime", pCamera.m_Record.m_nAlarmPreRecTime.ToString());
                    pFile.IniWriteValue(iniLabel, "AlarmPostRecTime", pCamera.m_Record.m_nAlarmPostRecTime.ToString());
                    pFile.IniWriteValue(iniLabel, "VlossPreRecTime", pCamera.m_Record.m_nVlossPreRecTime.ToString());
                    pFile.IniWriteValue(iniLabel, "IVPreRecTime", pCamera.m_Record.m_nIVPreRecTime.ToString());
                    pFile.IniWriteValue(iniLabel, "IVPostRecTime", pCamera.m_Record.m_nIVPostRecTime.ToString());
                    pFile.IniWriteValue(iniLabel, "AudioPreRecTime", pCamera.m_Record.m_nAudioPreRecTime.ToString());
                    pFile.IniWriteValue(iniLabel, "AudioPostRecTime", pCamera.m_Record.m_nAudioPostRecTime.ToString());
                    pFile.IniWriteValue(iniLabel, "NormalRecFPS", pCamera.m_Record.m_NormalRecFPS.ToString());
                    pFile.IniWriteValue(iniLabel, "NormalRecFrameType", ((int)pCamera.m_Record.m_NormalRecFrameType).ToString());
                    pFile.IniWriteValue(iniLabel, "EventRecFPS", pCamera.m_Record.m_EventRecFPS.ToString());
                    pFile.IniWriteValue(iniLabel, "EventRecFrameType", ((int)pCamera.m_Record.m_EventRecFrameType).ToString());
                    pFile.IniWriteValue(iniLabel, "RecDisk", ((int)pCamera.m_Record.m_RecDisk).ToString());
                    pFile.IniWriteValue(iniLabel, "AutoRemoveDay", pCamera.m_Record.m_nAutoRemoveDay.ToString());
                    pFile.IniWriteValue(iniLabel, "RemovedRecDisk", ((int)pCamera.m_Record.m_RemovedRecDisk).ToString());
                    pFile.IniWriteValue(iniLabel, "ArchiveDisk", ((int)pCamera.m_Archive.m_ArchiveDisk).ToString());
                }
            }
            return RET_TYPE.RET_OK;
        }

        /// <summary>
        /// Writes Network.ini: the NIC count, two NICs' name, MAC and IP, and the plain and SSL
        /// ports, all in one NETWORK section.
        /// </summary>
        private RET_TYPE ExportNetworkCfg(string strConfigPath, ArrayList fileList)
        {
            string iniLabel = "";
            try
            {
                File.Delete(strConfigPath + @"Network.ini");
            }
            catch (Exception exception)
            {
                NVRUtil.OutputDebugString(DEBUG_LEVEL.ERROR, this, string.Format("### ExportNetworkCfg [{0}] ###\n", exception.Message));
            }
            IniFile pFile = new IniFile(strConfigPath + @"Network.ini");
            fileList.Add(new string[] { strConfigPath + @"Network.ini", "Network.ini" });
            iniLabel = @"NETWORK";
            StorageServer objStorage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (objStorage == null)
            {
                return RET_TYPE.RET_ERR;
            }
            pFile.IniWriteValue(iniLabel, "NicUseCount", objStorage.m_NetworkInfo.m_nNicUseCount.ToString());
            // Reads entries 0 and 1 of m_lstNicInfo whatever m_nNicUseCount says, so the list must
            // hold at least two entries.
            pFile.IniWriteValue(iniLabel, "NIC1", objStorage.m_NetworkInfo.m_lstNicInfo[0].m_strNIC);
            pFile.IniWriteValue(iniLabel, "MAC1", objStorage.m_NetworkInfo.m_lstNicInfo[0].m_strMACAddress);
            pFile.IniWriteValue(iniLabel, "IPAddress1", objStorage.m_NetworkInfo.m_lstNicInfo[0].m_strIPAddress);
            pFile.IniWriteValue(iniLabel, "NIC2", objStorage.m_NetworkInfo.m_lstNicInfo[1].m_strNIC);
            pFile.IniWriteValue(iniLabel, "MAC2", objStorage.m_NetworkInfo.m_lstNicInfo[1].m_strMACAddress);
            pFile.IniWriteValue(iniLabel, "IPAddress2", objStorage.m_NetworkInfo.m_lstNicInfo[1].m_strIPAddress);
            pFile.IniWriteValue(iniLabel, "StorageRemotePort", objStorage.m_NetworkInfo.m_nStorageRemotePort.ToString());
            pFile.IniWriteValue(iniLabel, "MasterControlPort", objStorage.m_NetworkInfo.m_nMasterControlPort.ToString());
            pFile.IniWriteValue(iniLabel, "StorageControlPort", objStorage.m_NetworkInfo.m_nStorageControlPort.ToString());
            pFile.IniWriteValue(iniLabel, "StorageMediaPort", objStorage.m_NetworkInfo.m_nStorageMediaPort.ToString());
            pFile.IniWriteValue(iniLabel, "ReservedPort", objStorage.m_NetworkInfo.m_nReservedPort.ToString());
            pFile.IniWriteValue(iniLabel, "MasterControlSSLPort", objStorage.m_NetworkInfo.m_SSLControlMasterPort.ToString());
            pFile.IniWriteValue(iniLabel, "StorageControlSSLPort", objStorage.m_NetworkInfo.m_SSLControlStoragePort.ToString());
            pFile.IniWriteValue(iniLabel, "StorageMediaSSLPort", objStorage.m_NetworkInfo.m_SSLMediaStoragePort.ToString());
            return RET_TYPE.RET_OK;
        }

        /// <summary>
        /// Writes System.ini: three user sections, then the language, restart, NTP and
        /// event-discard settings under SETTING.
        /// </summary>
        private RET_TYPE ExportSystemCfg(string strConfigPath, ArrayList fileList)
        {
            string iniLabel = "";
            try
            {
                File.Delete(strConfigPath + @"System.ini");
            }
            catch (Exception exception)
            {
                NVRUtil.OutputDebugString(DEBUG_LEVEL.ERROR, this, string.Format("### ExportSystemCfg [{0}] ###\n", exception.Message));
            }
            IniFile pFile = new IniFile(strConfigPath + @"System.ini");
            fileList.Add(new string[] { strConfigPath + @"System.ini", "System.ini" });
            User adminGroup = GetUnitFromObjlist(DEF_NETWORK.DEFAULT_ADMIN_GROUP_UID) as User;
            User adminUser = GetUnitFromObjlist(DEF_NETWORK.DEFAULT_ADMIN_UID) as User;
            User defaultUser = null;
            List<Unit> userList = new List<Unit>();
            GetUnitListFromObjlist(ref userList, UNIT_TYPE.E_USER);
            // The default user is the first user whose m_nFuncPermission equals
            // User.GetDefaultPermission(); any later match is ignored.
            foreach (Unit unit in userList)
            {
                User user = unit as User;
                if ((user != null) && (user.m_nFuncPermission == User.GetDefaultPermission()))
                {
                    defaultUser = user;
                    break;
                }
            }
            // All three users must exist; otherwise the method returns before writing any section,
            // though the file stays listed.
            if ((adminGroup == null) || (adminUser == null) || (defaultUser == null))
            {
                return RET_TYPE.RET_ERR;
            }
            this.WriteUserToINI(pFile, "DEFAULT USER GROUP", adminGroup);
            this.WriteUserToINI(pFile, "DEFAULT ADMIN", adminUser);
            this.WriteUserToINI(pFile, "DEFAULT USER", defaultUser);
            iniLabel = @"SETTING";
            StorageServer objStorage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (objStorage == null)
            {
                return RET_TYPE.RET_ERR;
            }
            // Language is copied from the COMMON section of MSInfo.ini; an absent key writes an
            // empty value.
            string strLanguage = MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "Language");
            pFile.IniWriteValue(iniLabel, "Language", strLanguage);
            pFile.IniWriteValue(iniLabel, "UseSystemRestart", objStorage.m_SystemCfg.m_bUseSysRestart.ToString());
            pFile.IniWriteValue(iniLabel, "SystemRestartDuration", objStorage.m_SystemCfg.m_nSysRestartDuration.ToString());
            pFile.IniWriteValue(iniLabel, "SystemRestartTime", NVRUtil.ConvertDateTimeToTimeT(objStorage.m_SystemCfg.m_tSysRestartTime).ToString());
            pFile.IniWriteValue(iniLabel, "NTPClientMode", ((int)objStorage.m_NTPInfo.m_nSetMode).ToString());
            pFile.IniWriteValue(iniLabel, "NTPClientAddress", objStorage.m_NTPInfo.m_strAddress);
            pFile.IniWriteValue(iniLabel, "NTPClientUseSchedule", objStorage.m_NTPInfo.m_nUseSchedule.ToString());
            pFile.IniWriteValue(iniLabel, "NTPClientCycle", objStorage.m_NTPInfo.m_nCycle.ToString());
            pFile.IniWriteValue(iniLabel, "EventDiscardDuration", objStorage.m_SystemCfg.m_nEventDiscardDuration.ToString());
            return RET_TYPE.RET_OK;
        }

        /// <summary>
        /// Writes CabInfo.ini with the storage server's name plus the model and version from
        /// NVRUtil.
        /// </summary>
        private RET_TYPE ExportCabInfoCfg(string strConfigPath, ArrayList fileList)
        {
            string iniLabel = "";
            try
            {
                File.Delete(strConfigPath + @"CabInfo.ini");
            }
            catch (Exception exception)
            {
                NVRUtil.OutputDebugString(DEBUG_LEVEL.ERROR, this, string.Format("### ExportCabInfoCfg [{0}] ###\n", exception.Message));
            }
            IniFile pFile = new IniFile(strConfigPath + @"CabInfo.ini");
            fileList.Add(new string[] { strConfigPath + @"CabInfo.ini", "CabInfo.ini" });
            iniLabel = @"PRODUCT";
            StorageServer objStorage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (objStorage == null)
            {
                return RET_TYPE.RET_ERR;
            }
            pFile.IniWriteValue(iniLabel, "ProductName", objStorage.m_strName);
            pFile.IniWriteValue(iniLabel, "ModelName", NVRUtil.GetModelName());
            pFile.IniWriteValue(iniLabel, "Version", NVRUtil.GetVersion());
            return RET_TYPE.RET_OK;
        }

        /// <summary>
        /// Writes one user's fields to the given section. ParentName is written only when
        /// m_nParentLID resolves to a unit in the object list. A null password is written as empty;
        /// any other is written as stored.
        /// </summary>
        private void WriteUserToINI(IniFile iniFile, string section, User user)
        {
            iniFile.IniWriteValue(section, "Type", ((int)user.m_nType).ToString());
            iniFile.IniWriteValue(section, "DepthL", user.m_nDepthL.ToString());
            Unit parentUnit = GetUnitFromObjlist(user.m_nParentLID);
            if (parentUnit != null)
            {
                iniFile.IniWriteValue(section, "ParentName", parentUnit.m_strName);
            }
            iniFile.IniWriteValue(section, "Name", user.m_strName);
            iniFile.IniWriteValue(section, "Description", user.m_strDescription);
            iniFile.IniWriteValue(section, "Password", user.m_strPassword ?? "");
            iniFile.IniWriteValue(section, "Phone", user.m_strPhone);
            iniFile.IniWriteValue(section, "Email", user.m_strEmail);
            iniFile.IniWriteValue(section, "FuncPermission", ((int)user.m_nFuncPermission).ToString());
        }

        /// <summary>
        /// Packs every {path, name} pair collected by the Export methods and returns
        /// CabFile.CompressToCab's result.
        /// </summary>
        private bool CompressCfgFiles(string strCabFullPath, ArrayList fileList)
        {
            CabFile pCabFile = new CabFile();
            return pCabFile.CompressToCab(strCabFullPath, fileList);
        }

        /// <summary>
        /// Sends the set-system event and calls ResponseInit before any flag is checked. Runs at
        /// most once: after a success m_bCfgInit stays true and later calls return RET_OK at once.
        /// Calls also return RET_OK without doing any work while bStartService is false.
        /// </summary>
        private RET_TYPE SystemInitEx(RequestObj reqObj)
        {
            SendObjectEvent(null, EVENT_TYPE.E_SET_SYSTEM, 0, SUB_EVENT_TYPE.NONE);
            ResponseInit(reqObj);
            if (!this.m_bCfgInit)
            {
                if (!this.bStartService)
                {
                    return RET_TYPE.RET_OK;
                }
                // Both flags flip first, inside the lock. Every failure path below restores
                // bStartService to true and m_bCfgInit to false so the request can run again, but
                // resets already done are not undone.
                lock (this.lockSysMan)
                {
                    this.bStartService = false;
                    this.m_bCfgInit = true;
                    // Only the first item of m_lstData is read; an item that is not a
                    // SystemInitialize fails the request.
                    SystemInitialize info = reqObj.m_lstData[0] as SystemInitialize;
                    if (info == null)
                    {
                        this.bStartService = true;
                        this.m_bCfgInit = false;
                        return RET_TYPE.RET_ERR;
                    }
                    // m_InitType is a bit set, so any mix of recording, hardware, system and
                    // network resets can run, always in this order.
                    if ((info.m_InitType & SYSTEM_INIT_TYPE.E_INIT_RECORDING) == SYSTEM_INIT_TYPE.E_INIT_RECORDING)
                    {
                        NVRUtil.OutputDebugString(DEBUG_LEVEL.INFO, this, string.Format("SYSTEM INITIALIZE - InitRecordingEx()", new object[0]));
                        if (InitRecordingEx() != RET_TYPE.RET_OK)
                        {
                            this.bStartService = true;
                            this.m_bCfgInit = false;
                            return RET_TYPE.RET_ERR;
                        }
                        // DiskDefaultSetting=Y is written to the COMMON section of MSInfo.ini only
                        // after the recording reset succeeds.
                        MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "DiskDefaultSetting", "Y");
                    }
                    if ((info.m_InitType & SYSTEM_INIT_TYPE.E_INIT_HARDWARE) == SYSTEM_INIT_TYPE.E_INIT_HARDWARE)
                    {
                        NVRUtil.OutputDebugString(DEBUG_LEVEL.INFO, this, string.Format("SYSTEM INITIALIZE - InitHardwareEx()", new object[0]));
                        if (InitHardwareEx(info.m_InitType) != RET_TYPE.RET_OK)
                        {
                            this.bStartService = true;
                            this.m_bCfgInit = false;
                            return RET_TYPE.RET_ERR;
                        }
                    }
                    if ((info.m_InitType & SYSTEM_INIT_TYPE.E_INIT_SYSTEM) == SYSTEM_INIT_TYPE.E_INIT_SYSTEM)
                    {
                        NVRUtil.OutputDebugString(DEBUG_LEVEL.INFO, this, string.Format("SYSTEM INITIALIZE - InitSystemEx()", new object[0]));
                        if (InitSystemEx() != RET_TYPE.RET_OK)
                        {
                            this.bStartService = true;
                            this.m_bCfgInit = false;
                            return RET_TYPE.RET_ERR;
                        }
                    }
                    if ((info.m_InitType & SYSTEM_INIT_TYPE.E_INIT_NETWORK) == SYSTEM_INIT_TYPE.E_INIT_NETWORK)
                    {
                        NVRUtil.OutputDebugString(DEBUG_LEVEL.INFO, this, string.Format("SYSTEM INITIALIZE - InitNetworkEx()", new object[0]));
                        if (InitNetworkEx() != RET_TYPE.RET_OK)
                        {
                            this.bStartService = true;
                            this.m_bCfgInit = false;
                            return RET_TYPE.RET_ERR;
                        }
                    }
                    // The storage request runs whichever flags were set, even when none was.
                    if (RequestCfgInitToStorage() != RET_TYPE.RET_OK)
                    {
                        this.bStartService = true;
                        this.m_bCfgInit = false;
                        return RET_TYPE.RET_ERR;
                    }
                }
            }
            return RET_TYPE.RET_OK;
        }

        /// <summary>
        /// Resets the storage servers' names, then deletes the devices; the first failure stops the
        /// rest.
        /// </summary>
        private RET_TYPE InitHardwareEx(SYSTEM_INIT_TYPE sysInitType)
        {
            if (this.InitHardwareStorageEx() != RET_TYPE.RET_OK)
            {
                return RET_TYPE.RET_ERR;
            }
            if (this.InitHardwareDeviceEx() != RET_TYPE.RET_OK)
            {
                return RET_TYPE.RET_ERR;
            }
            return RET_TYPE.RET_OK;
        }

        private RET_TYPE InitHardwareStorageEx()
        {
            List<Unit> storageList = new List<Unit>();
            GetUnitListFromObjlist(ref storageList, UNIT_TYPE.E_LOCAL_STORAGE);
            // The foreach casts every element to StorageServer, so a unit of another class in this
            // list throws InvalidCastException.
            foreach (StorageServer pStorage in storageList)
            {
                // Restores the fixed default name and clears the description, saving each server
                // with UpdateUnitToDB.
                pStorage.m_strName = "Recording Server";
                pStorage.m_strDescription = "";
                if (UpdateUnitToDB(pStorage) != RET_TYPE.RET_OK)
                {
                    return RET_TYPE.RET_ERR;
                }
            }
            return RET_TYPE.RET_OK;
        }

        private RET_TYPE InitHardwareDeviceEx()
        {
            List<Unit> lstDevice = new List<Unit>();
            // The same list is handed to each of the four calls, for pan cameras, encoders,
            // decoders and alarm I/O units.
            GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.E_PAN_CAMERA);
            GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.E_ENCODER);
            GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.E_DECODER);
            GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.E_ALARMIO);
            foreach (Unit pUnit in lstDevice)
            {
                // A failure in DeleteDeviceFamilyFromDB stops the loop, and units deleted before
                // it stay deleted.
                if (DeleteDeviceFamilyFromDB(pUnit) != RET_TYPE.RET_OK)
                {
                    return RET_TYPE.RET_ERR;
                }
            }
            return RET_TYPE.RET_OK;
        }

        /// <summary>
        /// Runs the NVR, schedule, holiday, event and camera resets in this fixed order, stopping
        /// at the first failure without undoing earlier steps.
        /// </summary>
        private RET_TYPE InitRecordingEx()
        {
            if (InitRecordingNVREx() != RET_TYPE.RET_OK)
            {
                return RET_TYPE.RET_ERR;
            }
            if (InitRecordingScheduleEx() != RET_TYPE.RET_OK)
            {
                return RET_TYPE.RET_ERR;
            }
            if (InitRecordingHolidayEx() != RET_TYPE.RET_OK)
            {
                return RET_TYPE.RET_ERR;
            }
            if (InitRecordingEventEx() != RET_TYPE.RET_OK)
            {
                return RET_TYPE.RET_ERR;
            }
            if (InitRecordingCameraEx() != RET_TYPE.RET_OK)
            {
                return RET_TYPE.RET_ERR;
            }
            return RET_TYPE.RET_OK;
        }

        private RET_TYPE InitRecordingNVREx()
        {
            List<Unit> lstLocalStorage = new List<Unit>();
            GetUnitListFromObjlist(ref lstLocalStorage, UNIT_TYPE.E_LOCAL_STORAGE);
            GetMasterServerFromObjlist();
            foreach (StorageServer server in lstLocalStorage)
            {
                // Resets the record options and re-enables every disk except those in
                // E_INITIALIZING, which keep that status. It then sets the three removed-disk
                // slots to NO_DRIVE before saving.
                server.m_RecordInfo.Initialize();
                foreach (DiskInfo lDisk in server.m_lstDiskInfo)
                {
                    if (lDisk.m_nDiskStatus != DISK_STATUS.E_INITIALIZING)
                    {
                        lDisk.m_nDiskStatus = DISK_STATUS.E_ENABLED;
                    }
                }
                server.m_RemovedAllocateDisk = DRIVE_INDEX.NO_DRIVE;
                server.m_RemovedArchiveDisk = DRIVE_INDEX.NO_DRIVE;
                server.m_RemovedRestoreDisk = DRIVE_INDEX.NO_DRIVE;
                if (UpdateUnitToDB(server) != RET_TYPE.RET_OK)
                {
                    return RET_TYPE.RET_ERR;
                }
            }
            List<Unit> lstCam = new List<Unit>();
            GetUnitListFromObjlist(ref lstCam, UNIT_TYPE.E_CAMERA);
            // Like the storage loop, this foreach casts each element, here to Camera. Each camera
            // loses its record, removed-record and archive drive assignments.
            foreach (Camera camera in lstCam)
            {
                camera.m_Record.m_RecDisk = DRIVE_INDEX.NO_DRIVE;
                camera.m_Record.m_RemovedRecDisk = DRIVE_INDEX.NO_DRIVE;
                camera.m_Archive.m_ArchiveDisk = DRIVE_INDEX.NO_DRIVE;
                if (UpdateUnitToDB(camera) != RET_TYPE.RET_OK)
                {
                    return RET_TYPE.RET_ERR;
                }
            }
            return RET_TYPE.RET_OK;
        }

        private RET_TYPE InitRecordingScheduleEx()
        {
            List<Unit> lstScheduleRecord = new List<Unit>();
            GetUnitListFromObjlist(ref lstScheduleRecord, UNIT_TYPE.E_SCHEDULE_RECODE);
            // Deletes each schedule, then detaches every camera that pointed at it by zeroing both
            // m_nScheduleUID and m_nRemovedScheduleUID.
            foreach (Unit pScheduleRecord in lstScheduleRecord)
            {
                if (DeleteUnitFromDB(pScheduleRecord) != RET_TYPE.RET_OK)
                {
                    return RET_TYPE.RET_ERR;
                }
                // The camera list is fetched again for each schedule. The deleted schedule's
                // m_nUID is still read from the in-memory object.
                List<Unit> lstCam = new List<Unit>();
                GetUnitListFromObjlist(ref lstCam, UNIT_TYPE.E_CAMERA);
                foreach (Unit camUnit in lstCam)
                {
                    Camera camera = camUnit as Camera;
                    if ((camera != null) && (camera.m_Record.m_nScheduleUID == pScheduleRecord.m_nUID))
                    {
                        camera.m_Record.m_nScheduleUID = 0;
                        camera.m_Record.m_nRemovedScheduleUID = 0;
                        if (UpdateUnitToDB(camera) != RET_TYPE.RET_OK)
                        {
                            return RET_TYPE.RET_ERR;
                        }
                    }
                }
            }
            return RET_TYPE.RET_OK;
        }
    }
}
