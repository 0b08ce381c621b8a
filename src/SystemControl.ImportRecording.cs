/*
 * Rebuilds units and recording settings from INI files written by an export.
 * CreateImportedDeviceEx reads one device section and then its numbered camera, video, alarm-in
 * and alarm-out sections, and writes each unit first to the database and then to the in-memory
 * object list. ImportRecordingCfgEx reads Recording.ini under an extract folder to restore disk
 * allocation and record options, schedules, holidays and camera settings, in that order. Every
 * reader counts sections or keys up from 1 and stops at the first one whose value reads back as
 * "fail", which the code treats as an absent key, so the numbering must have no gaps. A child
 * finds its parent by looking up the parent's OID in the object list, so the parent must be
 * inserted there first. A failed database or object-list call returns RET_ERR at once, and this
 * code does not undo units it already created.
 */
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using CommonUtil;
using MSLib;
using MSLib.Utility;
using PipLibrary;
using System;
using static CommonLib.DEF_NETWORK;
using static CommonLib.RET_TYPE;

namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        #region Import System Settings

        /// <summary>
        /// Key names come from nDeviceCount: device 3 owns "CAMERA 3_1", "VIDEO 3_1_1", "ALARM_IN
        /// 3_1" and "ALARM_OUT 3_1". nCameraMax caps activation. With nCameraMax 16, a camera whose
        /// ActivationIndex is 17 is stored deactivated with index 0 and no schedule or record disk,
        /// while index 16 keeps the IsActivated value from the file.
        /// </summary>
        RET_TYPE CreateImportedDeviceEx(int nDeviceCount, IniFile iniFile, string section, int nCameraMax = 65536)
        {
            GetMasterServerFromObjlist();

            int nCameraCount = 0;
            int nVideoCount = 0;
            string strUnitName;
            string strParentPOID;
            string strOID;
            Camera camera;
            Video video;
            AlarmIn alarmIn;
            AlarmOut alarmOut;
            string strDisplayName;
            string strDDNSID;
            string strProtocolType;
            string strRemoteName;
            string strDeviceProtocolType;
            string strIPAddress;
            string strAudioRecOn;
            string strLiveVideoSource2;
            string strMobileVideoSource;
            string strLiveVideoSourceOID;
            string strLiveVideoSource2OID;
            string strRecordVideoSourceOID;
            string strRecordVideoSource2OID;
            string strMobileVideoSourceOID;
            int nActivationIndex;
            string strRemoteOID;
            string strRemoteModel;
            string strAutoRecoveryBackupOn;
            string strRecEncryptOn;
            Unit unit;

            Device realDevice = new Device();

            // Section names the device's own section on entry; the same variable is later reused
            // for every child section name.
            realDevice.m_strName = iniFile.IniReadValue(section, "Name");
            realDevice.m_strDescription = iniFile.IniReadValue(section, "Description");
            // Type, DepthP, AddressType, the ports and Enc are required: a missing key reads as
            // "fail", and Convert then throws FormatException instead of returning RET_ERR.
            realDevice.m_nType = (UNIT_TYPE)Convert.ToUInt32(iniFile.IniReadValue(section, "Type"));
            // The device always hangs under the local storage unit, whatever parent the exported
            // system had.
            realDevice.m_nParentPID = LOCAL_STORAGE_UID;
            realDevice.m_nDepthP = Convert.ToInt32(iniFile.IniReadValue(section, "DepthP"));
            strOID = iniFile.IniReadValue(section, "OID");
            // The byte OID set here is what children later match through their ParentPOID to find
            // this device in the object list.
            NVRUtil.ConvertstrOIDTbyteOID(ref realDevice.m_byteOID, strOID);

            realDevice.m_strVendorName = iniFile.IniReadValue(section, "VendorName");
            realDevice.m_strModelName = iniFile.IniReadValue(section, "ModelName");
            realDevice.m_nAddressType = Convert.ToInt32(iniFile.IniReadValue(section, "AddressType"));
            realDevice.m_strVersion = iniFile.IniReadValue(section, "Version");
            realDevice.m_strMACAddress = iniFile.IniReadValue(section, "MACAddress");
            realDevice.m_strAddress = iniFile.IniReadValue(section, "Address");
            realDevice.m_nDevicePort = Convert.ToInt32(iniFile.IniReadValue(section, "DevicePort"));
            realDevice.m_nHttpPort = Convert.ToInt32(iniFile.IniReadValue(section, "HTTPPort"));
            realDevice.m_strUserID = iniFile.IniReadValue(section, "UserID");
            // The password is kept in stored form, encrypting it only if it does not decrypt.
            realDevice.m_strPassword = ReadStoredPassword(iniFile, section);
            realDevice.m_nEnc = Convert.ToInt32(iniFile.IniReadValue(section, "Enc"));

            strDDNSID = iniFile.IniReadValue(section, "DDNSID");
            // Optional keys follow one pattern: use the value when present, otherwise a fixed
            // default or a value taken from another field.
            if (strDDNSID != "fail") { realDevice.m_strDDNSID = strDDNSID; }
            else { realDevice.m_strDDNSID = ""; }

            strDisplayName = iniFile.IniReadValue(section, "DisplayName");
            if (strDisplayName != "fail") { realDevice.m_strDisplayName = strDisplayName; }
            else
            {
                // The display name copies the model name before the registry check, so it keeps
                // the exported model even when the model name is then replaced by a generic one.
                realDevice.m_strDisplayName = realDevice.m_strModelName;

                if (FindModelFromRegistry(realDevice.m_strModelName) == false) { realDevice.m_strModelName = "Quavilor Network Camera/Encoder"; }
            }

            strProtocolType = iniFile.IniReadValue(section, "ProtocolType");
            // A missing ProtocolType becomes 0 and a missing DeviceProtocolType becomes 2, as the
            // next branches show.
            if (strProtocolType != "fail") { realDevice.m_nProtocolType = Convert.ToInt32(strProtocolType); }
            else { realDevice.m_nProtocolType = 0; }

            strRemoteName = iniFile.IniReadValue(section, "RemoteName");
            // A missing RemoteName falls back to the device's own Name.
            if (strRemoteName != "fail") { realDevice.m_strRemoteName = strRemoteName; }
            else { realDevice.m_strRemoteName = realDevice.m_strName; }

            strDeviceProtocolType = iniFile.IniReadValue(section, "DeviceProtocolType");
            if (strDeviceProtocolType != "fail") { realDevice.m_nDeviceProtocolType = Convert.ToUInt32(strDeviceProtocolType); }
            else { realDevice.m_nDeviceProtocolType = 2; }

            strIPAddress = iniFile.IniReadValue(section, "IpAddress");
            if (strIPAddress != "fail") { realDevice.m_strIPAddress = strIPAddress; }
            else { realDevice.m_strIPAddress = ""; }

            // One Unit variable carries every unit kind, because CreateUnitToDB takes it by ref
            // and the object list is then given whatever it holds.
            unit = realDevice;

            // The database row comes first and the object-list entry second; if either fails,
            // nothing further is read.
            if (CreateUnitToDB(ref unit) != RET_OK) { return RET_ERR; }
            if (InsertUnitToObjlist(unit) != RET_OK) { return RET_ERR; }

            while (true)
            {
                // The counter starts at 1 and the loop ends at the first camera section that has
                // no Name.
                nCameraCount++;
                section = string.Format("CAMERA {0}_{1}", nDeviceCount, nCameraCount);

                strUnitName = iniFile.IniReadValue(section, "Name");
                if (strUnitName == "fail") { break; }

                // CAMERA Use
                camera = new Camera();
                camera.m_strName = strUnitName;
                camera.m_strDescription = iniFile.IniReadValue(section, "Description");
                strParentPOID = iniFile.IniReadValue(section, "ParentPOID");

                Device tmpParentDevice = new Device();

                NVRUtil.ConvertstrOIDTbyteOID(ref tmpParentDevice.m_byteOID, strParentPOID);
                // The parent is looked up only in the object list, which is why the device above
                // is inserted there before any camera is read.
                tmpParentDevice = GetDeviceFromObjlist(tmpParentDevice.m_byteOID);

                camera.m_nParentPID = tmpParentDevice.m_nUID;
                camera.m_nDepthP = Convert.ToInt32(iniFile.IniReadValue(section, "DepthP"));
                strOID = iniFile.IniReadValue(section, "OID");
                NVRUtil.ConvertstrOIDTbyteOID(ref camera.m_byteOID, strOID);
                // Video and audio are always switched on and covert is always off, whatever the
                // file says.
                camera.m_bVideoOn = 1;
                camera.m_bAudioOn = 1;
                camera.m_bCovert = 0;
                strAudioRecOn = iniFile.IniReadValue(section, "AudioRecOn");
                if (strAudioRecOn != "fail") { camera.m_bAudioRecOn = Convert.ToInt32(strAudioRecOn); }
                else { camera.m_bAudioRecOn = 1; }
                camera.m_nVideoSourceCount = Convert.ToInt32(iniFile.IniReadValue(section, "VideoSourceCount"));
                camera.m_LiveVideoSource = (VIDEO_SOURCE)Convert.ToInt32(iniFile.IniReadValue(section, "LiveVideoSource"));

                strLiveVideoSource2 = iniFile.IniReadValue(section, "LiveVideoSource2");
                // A missing or empty LiveVideoSource2 reuses LiveVideoSource; MobileVideoSource
                // below falls back the same way.
                if (strLiveVideoSource2 != "fail" && strLiveVideoSource2 != "")
                    camera.m_LiveVideoSource2 = (VIDEO_SOURCE)Convert.ToInt32(strLiveVideoSource2);
                else
                    camera.m_LiveVideoSource2 = camera.m_LiveVideoSource;

                camera.m_RecordVideoSource = (VIDEO_SOURCE)Convert.ToInt32(iniFile.IniReadValue(section, "RecordVideoSource"));
                strMobileVideoSource = iniFile.IniReadValue(section, "MobileVideoSource");
                if (strMobileVideoSource != "fail" && strMobileVideoSource != "")
                {
                    camera.m_MobileVideoSource = (VIDEO_SOURCE)Convert.ToInt32(strMobileVideoSource);
                }
                else
                    camera.m_MobileVideoSource = camera.m_LiveVideoSource;
                // These OIDs stay as strings so they can be compared with each video's OID in the
                // loop below and turned into video UIDs.
                strLiveVideoSourceOID = iniFile.IniReadValue(section, "LiveVideoSourceOID");
                strLiveVideoSource2OID = iniFile.IniReadValue(section, "LiveVideoSource2OID");
                // Missing Live2 and Mobile source OIDs reuse the live OID, so one video can end up
                // as the live, second-live and mobile source at once.
                if (strLiveVideoSource2OID == "fail" || strLiveVideoSource2OID == "")
                    strLiveVideoSource2OID = strLiveVideoSourceOID;
                strRecordVideoSourceOID = iniFile.IniReadValue(section, "RecordVideoSourceOID");
                strRecordVideoSource2OID = iniFile.IniReadValue(section, "RecordVideoSource2OID");
                // Record2 has no fallback: a missing value becomes the empty string, which can
                // match only a video whose OID is also empty.
                if (strRecordVideoSource2OID == "fail" || strRecordVideoSource2OID == "")
                    strRecordVideoSource2OID = "";

                strMobileVideoSourceOID = iniFile.IniReadValue(section, "MobileVideoSourceOID");
                if (strMobileVideoSourceOID == "fail" || strMobileVideoSourceOID == "")
                    strMobileVideoSourceOID = strLiveVideoSourceOID;

                // UnitCap is read as a 64-bit value before the cast to UNIT_CAP.
                camera.m_nUnitCap = (UNIT_CAP)Convert.ToInt64(iniFile.IniReadValue(section, "UnitCap"));

                nActivationIndex = Convert.ToInt32(iniFile.IniReadValue(section, "ActivationIndex"));

                strRemoteOID = iniFile.IniReadValue(section, "RemoteOID");
                // When RemoteOID is missing, m_byteRemoteOID keeps whatever the new Camera was
                // constructed with.
                if (strRemoteOID != "fail") { NVRUtil.ConvertstrOIDTbyteOID(ref camera.m_byteRemoteOID, strRemoteOID); }
                strRemoteName = iniFile.IniReadValue(section, "RemoteName");
                if (strRemoteName != "fail") { camera.m_strRemoteName = strRemoteName; }
                else { camera.m_strRemoteName = camera.m_strName; }
                strRemoteModel = iniFile.IniReadValue(section, "RemoteModel");
                if (strRemoteModel != "fail") { camera.m_strRemoteModel = strRemoteModel; }
                else { camera.m_strRemoteModel = ""; }

                strAutoRecoveryBackupOn = iniFile.IniReadValue(section, "AutoRecoveryBackupOn");
                if (strAutoRecoveryBackupOn != "fail") { camera.m_bAutoRecoveryBackupOn = Convert.ToInt32(strAutoRecoveryBackupOn); }
                else { camera.m_bAutoRecoveryBackupOn = 0; }

                strRecEncryptOn = iniFile.IniReadValue(section, "RecEncryptOn");
                if (strRecEncryptOn != "fail") { camera.m_bRecEncryptOn = Convert.ToInt32(strRecEncryptOn); }
                else { camera.m_bRecEncryptOn = 0; }

                // Above the cap, IsActivated is never read, and the schedule and all record,
                // removed-record and archive disks are cleared.
                if (nActivationIndex > nCameraMax)
                {
                    camera.m_bActivated = 0;
                    camera.m_nActivationIndex = 0;
                    camera.m_Record.m_nScheduleUID = 0;
                    camera.m_Record.m_RecDisk = DRIVE_INDEX.DRIVE_INDEX_UNAVAILABLE;
                    camera.m_Record.m_nRemovedScheduleUID = 0;
                    camera.m_Record.m_RemovedRecDisk = DRIVE_INDEX.DRIVE_INDEX_UNAVAILABLE;
                    camera.m_Archive.m_ArchiveDisk = DRIVE_INDEX.DRIVE_INDEX_UNAVAILABLE;
                }
                else
                {
                    // Within the cap, both the activation flag and the index come from the file.
                    camera.m_bActivated = Convert.ToInt32(iniFile.IniReadValue(section, "IsActivated"));
                    camera.m_nActivationIndex = nActivationIndex;
                }

                unit = camera;

                // The camera is inserted before its videos so that each video can find it by OID
                // through GetCameraFromObjlist.
                if (CreateUnitToDB(ref unit) != RET_OK) { return RET_ERR; }
                if (InsertUnitToObjlist(unit) != RET_OK) { return RET_ERR; }

                // The video counter restarts for each camera: camera 2 of device 3 reads "VIDEO
                // 3_2_1", "VIDEO 3_2_2" and so on.
                nVideoCount = 0;
                while (true)
                {
                    nVideoCount++;
                    section = string.Format("VIDEO {0}_{1}_{2}", nDeviceCount, nCameraCount, nVideoCount);

                    strUnitName = iniFile.IniReadValue(section, "Name");
                    if (strUnitName == "fail") { break; }

                    // VIDEO Use
                    video = new Video();
                    video.m_strName = strUnitName;
                    video.m_strDescription = iniFile.IniReadValue(section, "Description");
                    strParentPOID = iniFile.IniReadValue(section, "ParentPOID");

                    Camera parentCamera = new Camera();

                    NVRUtil.ConvertstrOIDTbyteOID(ref parentCamera.m_byteOID, strParentPOID);
                    parentCamera = GetCameraFromObjlist(parentCamera.m_byteOID);

                    // If no camera matches ParentPOID, the video keeps its default parent id and
                    // is still created.
                    if (parentCamera != null)
                        video.m_nParentPID = parentCamera.m_nUID;

                    video.m_nDepthP = Convert.ToInt32(iniFile.IniReadValue(section, "DepthP"));
                    strOID = iniFile.IniReadValue(section, "OID");
                    NVRUtil.ConvertstrOIDTbyteOID(ref video.m_byteOID, strOID);

                    unit = video;

                    if (CreateUnitToDB(ref unit) != RET_OK) { return RET_ERR; }
                    if (InsertUnitToObjlist(unit) != RET_OK) { return RET_ERR; }

                    // The OID comparison is an exact string match. For example, if
                    // LiveVideoSourceOID equals the OID of "VIDEO 3_1_2" and LiveVideoSource2OID
                    // was missing, both live UIDs are set to that video's UID, read after
                    // CreateUnitToDB.
                    if (strLiveVideoSourceOID == strOID) { camera.m_nLiveVideoSourceUID = video.m_nUID; }
                    if (strLiveVideoSource2OID == strOID) { camera.m_nLiveVideoSource2UID = video.m_nUID; }
                    if (strRecordVideoSourceOID == strOID) { camera.m_nRecordVideoSourceUID = video.m_nUID; }
                    if (strRecordVideoSource2OID == strOID) { camera.m_nRecordVideoSource2UID = video.m_nUID; }
                    if (strMobileVideoSourceOID == strOID) { camera.m_nMobileVideoSourceUID = video.m_nUID; }
                }
                // The camera is written again only after all its videos exist, so the source UIDs
                // gathered above reach both the database and the object list.
                if (UpdateUnitToDB(camera) != RET_OK) { return RET_ERR; }
                if (UpdateUnitToObjlist(camera) != RET_OK) { return RET_ERR; }
            }

            // Alarm inputs use the same section pattern and device lookup as cameras, but have no
            // activation fields.
            int nAlarmIn = 0;
            while (true)
            {
                nAlarmIn++;
                section = string.Format("ALARM_IN {0}_{1}", nDeviceCount, nAlarmIn);

                strUnitName = iniFile.IniReadValue(section, "Name");
                if (strUnitName == "fail") { break; }

                // ALARM IN Use
                alarmIn = new AlarmIn();
                alarmIn.m_strName = strUnitName;
                alarmIn.m_strDescription = iniFile.IniReadValue(section, "Description");
                strParentPOID = iniFile.IniReadValue(section, "ParentPOID");

                Device tmpParentDevice = new Device();

                NVRUtil.ConvertstrOIDTbyteOID(ref tmpParentDevice.m_byteOID, strParentPOID);
                tmpParentDevice = GetDeviceFromObjlist(tmpParentDevice.m_byteOID);

                alarmIn.m_nParentPID = tmpParentDevice.m_nUID;
                alarmIn.m_nDepthP = Convert.ToInt32(iniFile.IniReadValue(section, "DepthP"));
                strOID = iniFile.IniReadValue(section, "OID");
                NVRUtil.ConvertstrOIDTbyteOID(ref alarmIn.m_byteOID, strOID);

                unit = alarmIn;

                if (CreateUnitToDB(ref unit) != RET_OK) { return RET_ERR; }
                if (InsertUnitToObjlist(unit) != RET_OK) { return RET_ERR; }
            }

            // Alarm outputs take IsActivated and ActivationIndex from the file as they are, and
            // nCameraMax does not cap them.
            int nAlarmOut = 0;
            while (true)
            {
                nAlarmOut++;
                section = string.Format("ALARM_OUT {0}_{1}", nDeviceCount, nAlarmOut);

                strUnitName = iniFile.IniReadValue(section, "Name");
                if (strUnitName == "fail") { break; }

                // ALARM OUT Use
                alarmOut = new AlarmOut();
                alarmOut.m_strName = strUnitName;
                alarmOut.m_strDescription = iniFile.IniReadValue(section, "Description");

                strParentPOID = iniFile.IniReadValue(section, "ParentPOID");

                Device tmpParentDevice = new Device();

                NVRUtil.ConvertstrOIDTbyteOID(ref tmpParentDevice.m_byteOID, strParentPOID);
                tmpParentDevice = GetDeviceFromObjlist(tmpParentDevice.m_byteOID);

                alarmOut.m_nParentPID = tmpParentDevice.m_nUID;
                alarmOut.m_nDepthP = Convert.ToInt32(iniFile.IniReadValue(section, "DepthP"));
                strOID = iniFile.IniReadValue(section, "OID");
                NVRUtil.ConvertstrOIDTbyteOID(ref alarmOut.m_byteOID, strOID);

                alarmOut.m_bActivated = Convert.ToInt32(iniFile.IniReadValue(section, "IsActivated"));
                alarmOut.m_nActivationIndex = Convert.ToInt32(iniFile.IniReadValue(section, "ActivationIndex"));

                unit = alarmOut;

                if (CreateUnitToDB(ref unit) != RET_OK) { return RET_ERR; }
                if (InsertUnitToObjlist(unit) != RET_OK) { return RET_ERR; }
            }
            // Reached only after the camera, alarm-in and alarm-out scans each hit a missing
            // section.
            return RET_OK;
        }

        bool FindModelFromRegistry(string model)
        {
            // The lookup result counts as a known model only when it is positive; zero or a
            // negative id means the model is not found.
            int nModelID = MSLib.Units.NVRUtil.GetDeviceIDFromREG(model);

            if (nModelID > 0) { return true; }

            return false;
        }

        /// <summary>
        /// Export writes a password in its stored (encrypted) form, which is kept as it is. An
        /// archive from an earlier version holds it in plain text, which does not decrypt and is
        /// encrypted here.
        /// </summary>
        string ReadStoredPassword(IniFile iniFile, string section)
        {
            // A missing Password key reads as "fail" and goes through the same test as any other
            // value.
            string strPassword = iniFile.IniReadValue(section, "Password");
            try
            {
                // The decrypted text is thrown away; the call only serves as a test, and any
                // exception sends the raw value to EncryptString.
                Encrypt.DecryptString(strPassword);
                return strPassword;
            }
            catch (Exception)
            {
                return Encrypt.EncryptString(strPassword);
            }
        }



        // Import Recording Setting
        RET_TYPE ImportRecordingCfgEx(string strExtractPath)
        {
            // The steps run in fixed order, and the first failure returns RET_ERR without running
            // the later ones.
            if (ImportRecordingStorageCfgEx(strExtractPath) != RET_OK) { return RET_ERR; }
            if (ImportRecordingScheduleCfgEx(strExtractPath) != RET_OK) { return RET_ERR; }
            if (ImportRecordingHolidayCfgEx(strExtractPath) != RET_OK) { return RET_ERR; }
            if (ImportRecordingCameraCfgEx(strExtractPath) != RET_OK) { return RET_ERR; }

            return RET_OK;
        } // ImportRecordingCfg

        RET_TYPE ImportRecordingStorageCfgEx(string strExtractPath)
        {
            // The ini path is the extract folder joined with a backslash.
            IniFile iniFile = new IniFile(strExtractPath + "\\Recording.ini");
            string strName;
            StorageServer change;

            // A missing local storage unit, or a unit of another type, stops the import with
            // RET_ERR.
            StorageServer storageServer = GetUnitFromObjlist(LOCAL_STORAGE_UID) as StorageServer;

            if (storageServer == null) { return RET_ERR; }

            // Changes go to a copy, so the object-list entry stays unchanged until
            // UpdateUnitToObjlist at the end.
            change = storageServer.Copy();

            /*
             * 복원을 하게 되면, NVR로고가 안보이는 이슈가 있어 수정.
             * 기존의 UPS와 External Storage를 제외한 상태 유지
             */
            OutputDebugStringStorageDisk("ImportRecordingStorageCfgEx" + "-" + "DiskList - before");

            // Every external disk with a known status is first reset to ALLOCATED; the loop below
            // then sets only the listed ones back to NORMAL. Disks of other types that the file
            // does not list keep their current status.
            for (int k = 0; k < change.m_lstDiskInfo.Count; k++)
            {
                if (change.m_lstDiskInfo[k].m_nDriveType == DRIVE_TYPE.DRIVE_TYPE_EXTERNAL_EXTERNAL)
                {
                    if (change.m_lstDiskInfo[k].m_nDiskStatus != DISK_STATUS.DISK_STATUS_UNKNOWN)
                    {
                        change.m_lstDiskInfo[k].m_nDiskStatus = DISK_STATUS.DISK_STATUS_ALLOCATED;            // UPS or External Storage
                    }
                }
            }

            int i = 0;
            while (true)
            {
                i++;
                // Keys "Allocated Disk 1", "Allocated Disk 2" and so on are read in the NVR
                // section until the first missing one.
                string strAllocatedDisk = iniFile.IniReadValue("NVR", string.Format("Allocated Disk {0}", i));
                if (strAllocatedDisk == "fail") { break; }

                OutputDebugString((int)DEBUG_LEVEL.NORMAL, "ImportRecordingStorageCfgEx" + " - " + "cfg Allocated Disk", string.Format("{0}", strAllocatedDisk), null);

                for (int idx = 0; idx < change.m_lstDiskInfo.Count; idx++)
                {
                    // Names must match exactly, and only the first matching disk is updated
                    // because of the break.
                    if (change.m_lstDiskInfo[idx].m_strName == strAllocatedDisk)
                    {
                        OutputDebugString((int)DEBUG_LEVEL.NORMAL, "ImportRecordingStorageCfgEx" + " - " + "same name storage disk",
                            string.Format("{0} DRIVE_TYPE {1} STATUS {2}", change.m_lstDiskInfo[idx].m_strName, change.m_lstDiskInfo[idx].m_nDriveType
                            , change.m_lstDiskInfo[idx].m_nDiskStatus), null);

                        if (change.m_lstDiskInfo[idx].m_nDriveType == DRIVE_TYPE.DRIVE_TYPE_EXTERNAL_EXTERNAL)
                        {
                            // For a listed external disk, a known status becomes NORMAL and an
                            // unknown status becomes ALLOCATED; any other listed disk becomes
                            // ALLOCATED.
                            if (change.m_lstDiskInfo[idx].m_nDiskStatus != DISK_STATUS.DISK_STATUS_UNKNOWN)
                            {
                                change.m_lstDiskInfo[idx].m_nDiskStatus = DISK_STATUS.DISK_STATUS_NORMAL;   // UPS or External Storage
                            }
                            else
                            {
                                change.m_lstDiskInfo[idx].m_nDiskStatus = DISK_STATUS.DISK_STATUS_ALLOCATED;
                            }
                        }
                        else
                        {
                            change.m_lstDiskInfo[idx].m_nDiskStatus = DISK_STATUS.DISK_STATUS_ALLOCATED;
                        }
                        break;
                    }
                }
            }

            // These four options are required; a missing key throws from Convert.
            change.m_RecordInfo.m_nUseAutoRemoveFile = Convert.ToInt32(iniFile.IniReadValue("NVR", "UseAutoRemoveFile"));
            change.m_RecordInfo.m_nAutoRemoveDay = Convert.ToInt32(iniFile.IniReadValue("NVR", "AutoRemoveDay"));
            change.m_RecordInfo.m_nUseOverwrite = Convert.ToInt32(iniFile.IniReadValue("NVR", "UseOverwrite"));
            change.m_RecordInfo.m_nMinFreeSpace = Convert.ToInt32(iniFile.IniReadValue("NVR", "MinFreeSpace"));
            // The removed allocate, archive and restore disks are all reset to unavailable,
            // whatever they held before.
            change.m_RemovedAllocateDisk = DRIVE_INDEX.DRIVE_INDEX_UNAVAILABLE;
            change.m_RemovedArchiveDisk = DRIVE_INDEX.DRIVE_INDEX_UNAVAILABLE;
            change.m_RemovedRestoreDisk = DRIVE_INDEX.DRIVE_INDEX_UNAVAILABLE;
            strName = iniFile.IniReadValue("NVR", "UseRecoverRec");
            // Defaults: recover recording on (1), empty encryption key, AES128_ECB encryption type
            // and the default algorithm.
            if (strName != "fail") { change.m_RecordInfo.m_nUseRecoverRec = Convert.ToInt32(strName); }
            else { change.m_RecordInfo.m_nUseRecoverRec = 1; }
            strName = iniFile.IniReadValue("NVR", "RecEncryptKey");
            if (strName != "fail") { change.m_RecordInfo.m_strRecEncryptKey = strName; }
            else { change.m_RecordInfo.m_strRecEncryptKey = ""; }
            strName = iniFile.IniReadValue("NVR", "RecEncryptType");
            if (strName != "fail") { change.m_RecordInfo.m_nRecEncryptType = (RECORD_ENCRYPT_TYPE)Convert.ToInt32(strName); }
            else { change.m_RecordInfo.m_nRecEncryptType = RECORD_ENCRYPT_TYPE.AES128_ECB; }
            strName = iniFile.IniReadValue("NVR", "RecEncryptAlgorithm");
            if (strName != "fail") { change.m_RecordInfo.m_nRecEncryptAlgorithm = (RECORD_ENCRYPT_ALGORITHM)Convert.ToInt32(strName); }
            else { change.m_RecordInfo.m_nRecEncryptAlgorithm = RECORD_ENCRYPT_ALGORITHM.RECORD_ENCRYPT_ALGORITHM_DEFAULT; }

            GetMasterServerFromObjlist();

            OutputDebugStringStorageDisk("ImportRecordingStorageCfgEx" + "-" + "DiskList - after");

            // The copy replaces the stored unit in the database first and then in the object list.
            if (UpdateUnitToDB(change) != RET_OK) { return RET_ERR; }
            if (UpdateUnitToObjlist(change) != RET_OK) { return RET_ERR; }

            return RET_OK;
        }

        RET_TYPE ImportRecordingScheduleCfgEx(string strExtractPath)
        {
            // InitRecordingScheduleEx runs before the file is opened; if it fails, no schedule is
            // read.
            if (InitRecordingScheduleEx() != RET_OK) { return RET_ERR; }

            IniFile iniFile;
            ScheduleRecord scheduleRecord;
            ScheduleLine scheduleLine;
            int nAdd;
            RET_TYPE ret;

            iniFile = new IniFile(strExtractPath + "\\Recording.ini");

            int i = 0;
            while (true)
            {
                i++;

                // Schedules are read from "SCHEDULE 1" upward until a section has no Name.
                string strSection = string.Format("SCHEDULE {0}", i);


                string strName = iniFile.IniReadValue(strSection, "Name");
                if (strName == "fail") { break; }

                scheduleRecord = new ScheduleRecord();
                scheduleRecord.m_strName = strName;
                scheduleRecord.m_strDescription = iniFile.IniReadValue(strSection, "Description");
                // Each imported schedule sits at depth 1 under the root schedule.
                scheduleRecord.m_nDepthL = 1;
                scheduleRecord.m_nParentLID = ROOT_SCHEDULE_UID;

                string strGUID = iniFile.IniReadValue(strSection, "GUID");
                if (strGUID != "fail") { scheduleRecord.m_strGUID = strGUID; }
                else { scheduleRecord.m_strGUID = ""; }

                string strRevisionNumber = iniFile.IniReadValue(strSection, "RevisionNumber");
                if (strRevisionNumber != "fail") { scheduleRecord.m_nRevisionNumber = Convert.ToInt32(strRevisionNumber); }
                else { scheduleRecord.m_nRevisionNumber = 0; }

                for (int nDay = 0; nDay < 8; nDay++)
                {
                    int nIdx = 0;
                    while (true)
                    {
                        nIdx++;

                        string strLine = string.Format("SCHEDULE LINE {0}_{1}_{2}", i, (nDay + 1), nIdx);

                        string strScheduleId = iniFile.IniReadValue(strLine, "ScheduleUID");
                        if (strScheduleId == "fail") { break; }

                        scheduleLine = new ScheduleLine();
                        // The parent id is the ScheduleUID written in the file, not the UID this
                        // record gets from CreateUnitToDB.
                        scheduleLine.m_nParentLID = Convert.ToUInt32(strScheduleId);
                        // DayOfWeek is read from the file on its own and is not taken from the
                        // list index nDay.
                        scheduleLine.m_nDayOfWeek = Convert.ToInt32(iniFile.IniReadValue(strLine, "DayOfWeek"));
                        scheduleLine.m_nStartHour = Convert.ToInt32(iniFile.IniReadValue(strLine, "StartHour"));
                        scheduleLine.m_nStartMin = Convert.ToInt32(iniFile.IniReadValue(strLine, "StartMin"));
                        scheduleLine.m_nEndHour = Convert.ToInt32(iniFile.IniReadValue(strLine, "EndHour"));
                        scheduleLine.m_nEndMin = Convert.ToInt32(iniFile.IniReadValue(strLine, "EndMin"));
                        scheduleLine.m_ScheduleType = (SCHEDULE_TYPE)Convert.ToInt32(iniFile.IniReadValue(strLine, "ScheduleType"));
                        string strHoliday = iniFile.IniReadValue(strLine, "UseHoliday");
                        // A missing UseHoliday means the line ignores holidays (0).
                        if (strHoliday != "fail") { scheduleLine.m_bUseHoliday = Convert.ToInt32(strHoliday); }
                        else { scheduleLine.m_bUseHoliday = 0; }
                        scheduleRecord.m_aScheduleLineList[nDay].Add(scheduleLine);
                    }
                }

                Unit unit = scheduleRecord;

                // The schedule is created before cameras are linked so that its m_nUID is set. It
                // goes only to the database, and nothing here adds it to the object list.
                if ((ret = CreateUnitToDB(ref unit)) != RET_OK) { return RET_ERR; }

                nAdd = 0;
                while (true)
                {
                    nAdd++;

                    // Camera links are the keys "CameraOID 1", "CameraOID 2" and so on inside the
                    // schedule's own section.
                    string strCameraId = string.Format("CameraOID {0}", nAdd);

                    string id = iniFile.IniReadValue(strSection, strCameraId);
                    if (id == "fail") { break; }


                    // 활성화 된 항목만 DB업데이트 한다
                    Camera camera = new Camera();
                    NVRUtil.ConvertstrOIDTbyteOID(ref camera.m_byteOID, id);

                    Camera resultCamera = GetCameraFromObjlist(camera.m_byteOID);

                    // Cameras missing from the object list or deactivated are skipped, so a camera
                    // deactivated for exceeding nCameraMax never gets a schedule.
                    if (resultCamera == null)
                    {
                        continue;
                    }
                    else
                    {
                        if (resultCamera.m_bActivated == 0)
                        {
                            continue;
                        }
                    }

                    // 이것만 등록해줌
                    camera = resultCamera.Copy();
                    // The current and removed schedule ids are both set to the new schedule.
                    camera.m_Record.m_nScheduleUID = scheduleRecord.m_nUID;
                    camera.m_Record.m_nRemovedScheduleUID = scheduleRecord.m_nUID;

                    // A failed update ends the camera loop, and ret then makes the check below
                    // return RET_ERR. If no camera was updated, ret still holds the RET_OK from
                    // CreateUnitToDB.
                    if ((ret = UpdateUnitToDB(camera)) != RET_OK) { break; }
                }

                if (ret != RET_OK) { return RET_ERR; }
            }

            return RET_OK;
        }

        RET_TYPE ImportRecordingHolidayCfgEx(string strExtractPath)
        {
            IniFile iniFile;
            Holiday holiday;


            // InitRecordingHolidayEx runs before the file is opened; if it fails, no holiday is
            // read.
            if (InitRecordingHolidayEx() != RET_OK) { return RET_ERR; }

            iniFile = new IniFile(strExtractPath + "\\Recording.ini");

            int i = 0;
            while (true)
            {
                i++;

                // Holidays are read from "HOLIDAY 1" upward until a section has no Name.
                string strSection = string.Format("HOLIDAY {0}", i);


                string strName = iniFile.IniReadValue(strSection, "Name");
                if (strName == "fail") { break; }

                holiday = new Holiday();
                holiday.m_strName = strName;
                holiday.m_strDescription = iniFile.IniReadValue(strSection, "Description");
                // Date, RangeStart and RangeEnd are integer timestamps read with Convert.ToInt32,
                // so a missing or out-of-range value throws instead of returning RET_ERR. Each is
                // converted as local time.
                holiday.m_tDate = NVRUtil.ConvertTimeTToDateTime(Convert.ToInt32(iniFile.IniReadValue(strSection, "Date")), DateTimeKind.Local);
                holiday.m_nCycleType = (HOLIDAY_CYCLE_TYPE)Convert.ToInt32(iniFile.IniReadValue(strSection, "CycleType"));
                holiday.m_nCycleCount = Convert.ToInt32(iniFile.IniReadValue(strSection, "CycleCount"));
                holiday.m_tRangeStart = NVRUtil.ConvertTimeTToDateTime(Convert.ToInt32(iniFile.IniReadValue(strSection, "RangeStart")), DateTimeKind.Local);
                holiday.m_nRangeType = (HOLIDAY_RANGE_TYPE)Convert.ToInt32(iniFile.IniReadValue(strSection, "RangeType"));
                holiday.m_nRangeCount = Convert.ToInt32(iniFile.IniReadValue(strSection, "RangeCount"));
                holiday.m_tRangeEnd = NVRUtil.ConvertTimeTToDateTime(Convert.ToInt32(iniFile.IniReadValue(strSection, "RangeEnd")), DateTimeKind.Local);
                string strRule = iniFile.IniReadValue(strSection, "Rule");
                // A missing Rule becomes an empty string.
                if (strRule != "fail") { holiday.m_strRule = strRule; }
                else { holiday.m_strRule = ""; }

                Unit unit = holiday;

                // Each holiday is written to the database only; nothing here adds it to the object
                // list.
                if (CreateUnitToDB(ref unit) != RET_OK) { return RET_ERR; }
            }

            return RET_OK;
        }

        #endregion Import System Settings
    }
}
