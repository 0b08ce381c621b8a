/*
 * Imports a configuration archive that has already been extracted to a folder, reading
 * Recording.ini, System.ini and Network.ini into the units held in the object list and the
 * database. Most import methods take the current unit from the object list, overwrite its fields
 * with INI values, and write the result with UpdateUnitToDB; the camera and settings imports also
 * write back with UpdateUnitToObjlist. A key that IniReadValue returns as "fail" is treated as
 * absent, and optional keys fall back to fixed defaults. ImportSystemCfgEx imports users before
 * settings. CheckValidConfigFile checks the archive's product name, RequestCfgImportToStorage
 * sends the local storage unit out as a config-import request, and OnImportCfgFromStorage restarts
 * the service when m_bCfgImport is set.
 */
using System;
using System.IO;
using System.Collections.Generic;

using MSLib;
using MSLib.MSInfo;
using CommonLib;
using CommonLib.Units;
using CommonLib.Control;
using System.Runtime.CompilerServices;

namespace DllMstrSysMan
{
    partial class SystemControl
    {
        /////////////////////////////////////////////////////////////////////////////////////
        //
        // Import Cfg
        //
        /////////////////////////////////////////////////////////////////////////////////////

        private RET_TYPE ImportRecordingCameraCfgEx(string strExtractPath)
        {
            // Cameras are stored in numbered sections, "CAMERA 1", "CAMERA 2" and so on, in
            // Recording.ini under the extract folder.
            IniFile m_Ini = new IniFile(strExtractPath + "\\Recording.ini");

            OutputDebugStringStorageDisk("ImportRecordingCameraCfgEx-DiskList");

            // The index is incremented before each lookup, so the first section read is "CAMERA
            // 1".
            int nCameraIndex = 0;
            ///////////////////////////////////////////////////////////////
            // import recording camera
            while (true)
            {
                string strSession;

                nCameraIndex++;
                strSession = string.Format("CAMERA {0}", nCameraIndex);
                string strOID = m_Ini.IniReadValue(strSession, "OID");
                // A "fail" OID ends the sequence and is the only way to return success. For
                // example, with sections 1 to 3 present, the fourth pass reads "CAMERA 4", gets
                // "fail" and returns RET_SUCCESS. A section numbered after a gap is never reached.
                if (strOID == "fail")
                {
                    return RET_TYPE.RET_SUCCESS;
                }

                CommonLib.Units.Camera Cam = new CommonLib.Units.Camera();

                // The OID text is turned into bytes and used to find the live camera. If no camera
                // matches, nothing is written and the loop moves on to the next section number.
                NVRUtil.ConvertstrOIDTbyteOID(ref Cam.m_byteOID, strOID);
                CommonLib.Units.Camera NowCam = GetCameraFromObjlist(Cam.m_byteOID);
                if (NowCam != null)
                {
                    // The code edits a copy, so the object-list instance is replaced only through
                    // UpdateUnitToObjlist after the database write has succeeded.
                    Cam = NowCam.Copy();

                    // These keys are not checked for "fail". Convert.ToUInt32 throws
                    // FormatException on text that is not a number, so every section that matches
                    // a camera must contain them.
                    Cam.m_Record.m_nMotionPreRecTime = Convert.ToUInt32(m_Ini.IniReadValue(strSession, "MotionPreRecTime"));
                    Cam.m_Record.m_nMotionPostRecTime = Convert.ToUInt32(m_Ini.IniReadValue(strSession, "MotionPostRecTime"));
                    Cam.m_Record.m_nAlarmPreRecTime = Convert.ToUInt32(m_Ini.IniReadValue(strSession, "AlarmPreRecTime"));
                    Cam.m_Record.m_nAlarmPostRecTime = Convert.ToUInt32(m_Ini.IniReadValue(strSession, "AlarmPostRecTime"));
                    Cam.m_Record.m_nVlossPreRecTime = Convert.ToUInt32(m_Ini.IniReadValue(strSession, "VlossPreRecTime"));

                    string strTemp;
                    // Optional keys fall back to defaults: 0 for the IV and audio pre-record times
                    // and 10 for the IV and audio post-record times.
                    strTemp = m_Ini.IniReadValue(strSession, "IVPreRecTime");
                    if (strTemp != "fail")
                    {
                        Cam.m_Record.m_nIVPreRecTime = Convert.ToUInt32(strTemp);
                    }
                    else
                    {
                        Cam.m_Record.m_nIVPreRecTime = 0;
                    }

                    strTemp = m_Ini.IniReadValue(strSession, "IVPostRecTime");
                    if (strTemp != "fail")
                    {
                        Cam.m_Record.m_nIVPostRecTime = Convert.ToUInt32(strTemp);
                    }
                    else
                    {
                        Cam.m_Record.m_nIVPostRecTime = 10;
                    }

                    strTemp = m_Ini.IniReadValue(strSession, "AudioPreRecTime");
                    if (strTemp != "fail")
                    {
                        Cam.m_Record.m_nAudioPreRecTime = Convert.ToUInt32(strTemp);
                    }
                    else
                    {
                        Cam.m_Record.m_nAudioPreRecTime = 0;
                    }

                    strTemp = m_Ini.IniReadValue(strSession, "AudioPostRecTime");
                    if (strTemp != "fail")
                    {
                        Cam.m_Record.m_nAudioPostRecTime = Convert.ToUInt32(strTemp);
                    }
                    else
                    {
                        Cam.m_Record.m_nAudioPostRecTime = 10;
                    }

                    Cam.m_Record.m_NormalRecFPS = Convert.ToInt32(m_Ini.IniReadValue(strSession, "NormalRecFPS"));
                    // The frame types are read as integers and cast to REC_FRAME_TYPE without a
                    // range check.
                    Cam.m_Record.m_NormalRecFrameType = (CommonLib.REC_FRAME_TYPE)Convert.ToInt32(m_Ini.IniReadValue(strSession, "NormalRecFrameType"));
                    Cam.m_Record.m_EventRecFPS = Convert.ToInt32(m_Ini.IniReadValue(strSession, "EventRecFPS"));
                    Cam.m_Record.m_EventRecFrameType = (CommonLib.REC_FRAME_TYPE)Convert.ToInt32(m_Ini.IniReadValue(strSession, "EventRecFrameType"));

                    // If AutoRemoveDay is absent it becomes 0.
                    strTemp = m_Ini.IniReadValue(strSession, "AutoRemoveDay");
                    if (strTemp != "fail")
                    {
                        Cam.m_Record.m_nAutoRemoveDay = Convert.ToInt32(strTemp);
                    }
                    else
                    {
                        Cam.m_Record.m_nAutoRemoveDay = 0;
                    }

                    // For a camera that is not activated, every recording, schedule and archive
                    // disk assignment is cleared whatever the INI says.
                    if (Cam.m_bActivated == 0)
                    {
                        Cam.m_Record.m_RecDisk = DRIVE_INDEX.NONE;
                        Cam.m_Record.m_nScheduleUID = 0;
                        Cam.m_Record.m_nRemovedScheduleUID = 0;
                        Cam.m_Record.m_RemovedRecDisk = DRIVE_INDEX.NONE;
                        Cam.m_Archive.m_ArchiveDisk = DRIVE_INDEX.NONE;
                    }
                    else
                    {
                        // RecDisk is a DRIVE_INDEX flag set. UpdateValidDriveIndex can narrow it
                        // to the local drives that can be used, and the narrowed value is stored
                        // whether the call reports valid or not.
                        DRIVE_INDEX orgDriveIndex = (DRIVE_INDEX)Convert.ToInt32(m_Ini.IniReadValue(strSession, "RecDisk"));
                        OutputDebugString(LOG_ATTRIB.WRN, "ImportRecordingCameraCfgEx - cfg driveindex", string.Format("{0} {1}", Cam.m_strName, orgDriveIndex));
                        if( UpdateValidDriveIndex( ref orgDriveIndex ) )
                        {
                            OutputDebugString(LOG_ATTRIB.WRN, "ImportRecordingCameraCfgEx - cfg driveindex Valid !!", string.Format("{0} {1}", Cam.m_strName, orgDriveIndex));
                        }
                        else
                        {
                            OutputDebugString(LOG_ATTRIB.WRN, "ImportRecordingCameraCfgEx - cfg driveindex Invalid !!", string.Format("{0} {1}", Cam.m_strName, orgDriveIndex));
                        }
                        Cam.m_Record.m_RecDisk = orgDriveIndex;

                        // When no recording drive remains, or the INI gave NONE, both schedule
                        // UIDs are reset to 0. m_RemovedRecDisk is not changed in this branch.
                        if (Cam.m_Record.m_RecDisk == DRIVE_INDEX.NONE)
                        {
                            Cam.m_Record.m_nScheduleUID = 0;
                            Cam.m_Record.m_nRemovedScheduleUID = 0;
                        }

                        strTemp = m_Ini.IniReadValue(strSession, "ArchiveDisk");
                        if (strTemp != "fail")
                        {
                            // The archive disk is taken as written, without the drive check
                            // applied to RecDisk.
                            Cam.m_Archive.m_ArchiveDisk = (DRIVE_INDEX)Convert.ToInt32(strTemp);
                        }
                        else
                        {
                            Cam.m_Archive.m_ArchiveDisk = DRIVE_INDEX.NONE;
                        }
                    }

                    // A database failure returns at once, and an object-list failure breaks out to
                    // the final failure return. In both cases cameras from earlier sections keep
                    // their imported values.
                    if (UpdateUnitToDB(Cam) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_FAIL;
                    }
                    if (UpdateUnitToObjlist(Cam) != RET_TYPE.RET_SUCCESS)
                    {
                        break;
                    }
                }
            }

            // Reached only through the break after UpdateUnitToObjlist fails.
            return RET_TYPE.RET_FAIL;
        }

        /// <summary>
        /// Removes from orgDriveIndex every flag whose drive is missing from the local storage
        /// server's disk list or is not a LOCAL or USB_MSC drive in NORMAL status. It returns true
        /// only when nothing was removed. NONE returns true unchanged. If there is no local storage
        /// server, it returns false and leaves the value as it was.
        /// </summary>
        private bool UpdateValidDriveIndex( ref DRIVE_INDEX orgDriveIndex )
        {
            StorageServer pLocalStorageServer = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            DRIVE_INDEX validDriveInfo = DRIVE_INDEX.NONE;
            bool bRet = true;

            if( orgDriveIndex == DRIVE_INDEX.NONE )
            {
                return true;
            }

            if (pLocalStorageServer == null)
            {
                return false;
            }

            for (int index = 0; index < pLocalStorageServer.m_lstDiskInfo.Count; index++)
            {
                // The first character of the disk name is mapped to its DRIVE_INDEX flag, and only
                // disks whose flag is in the requested set are considered.
                DRIVE_INDEX diskDriveIndex = ConvertDiskNameToDriveIndex(pLocalStorageServer.m_lstDiskInfo[index].m_strName.Substring(0, 1));
                if( ( orgDriveIndex & diskDriveIndex ) == diskDriveIndex )
                {
                    if (pLocalStorageServer.m_lstDiskInfo[index].m_nDriveType == DRIVE_TYPE.LOCAL || 
                        pLocalStorageServer.m_lstDiskInfo[index].m_nDriveType == DRIVE_TYPE.USB_MSC)
                    {
                        if (pLocalStorageServer.m_lstDiskInfo[index].m_nDiskStatus == DISK_STATUS.NORMAL)
                        {
                            // Accepted flags build up in validDriveInfo, and continue skips the
                            // invalid-disk branch below.
                            validDriveInfo |= diskDriveIndex;
                            OutputDebugString(LOG_ATTRIB.WRN, "UpdateValidDriveIndex - Valid disk", string.Format("[{0}] DRIVE_TYPE {1} STATUS {2}", pLocalStorageServer.m_lstDiskInfo[index].m_strName, pLocalStorageServer.m_lstDiskInfo[index].m_nDriveType, pLocalStorageServer.m_lstDiskInfo[index].m_nDiskStatus));
                            continue;
                        }
                    }
                    
                    // The requested disk is present but has the wrong type or status. Its flag is
                    // never added, so it is dropped when orgDriveIndex is replaced below.
                    bRet = false;
                    OutputDebugString(LOG_ATTRIB.WRN, "UpdateValidDriveIndex - Invalid disk", string.Format("[{0}] DRIVE_TYPE {1} STATUS {2}", pLocalStorageServer.m_lstDiskInfo[index].m_strName, pLocalStorageServer.m_lstDiskInfo[index].m_nDriveType, pLocalStorageServer.m_lstDiskInfo[index].m_nDiskStatus));
                }
            }

            // This also catches requested flags with no matching disk at all. Example: the request
            // holds flags for drives C and D, and only C is a normal local disk. validDriveInfo
            // then holds C alone, the log names D, orgDriveIndex becomes C, and the method returns
            // false.
            if (orgDriveIndex != validDriveInfo)
            {
                // Masking the original value with the complement of the valid set leaves exactly
                // the flags that were dropped.
                OutputDebugString(LOG_ATTRIB.WRN, "UpdateValidDriveIndex - Invalid disk", string.Format("not exist drive [{0}]", ((DRIVE_INDEX)((int)orgDriveIndex & ((int)~validDriveInfo)))));
                bRet = false;
                orgDriveIndex = validDriveInfo;
            }

            return bRet;
        }

        private void OutputDebugStringStorageDisk(string func_name)
        {
        }

        /// <summary>
        /// Users are imported before settings, and the first failure stops the import. Users
        /// already imported stay in place if the settings import then fails.
        /// </summary>
        private RET_TYPE ImportSystemCfgEx(string strExtractPath)
        {

            if (ImportUserCfgEx(strExtractPath) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_FAIL;
            }
            
            if (ImportSettingCfgEx(strExtractPath) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_FAIL;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        private RET_TYPE ImportUserCfgEx(string strExtractPath)
        {
            // InitUserEx must succeed first; if it fails, nothing is read from System.ini.
            if (InitUserEx() != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_FAIL;
            }

            IniFile m_Ini = new IniFile(strExtractPath + "\\System.ini");

            // user group import
            bool bUpgradeFromVersion2 = false;
            string strTemp;
            // If FuncPermission in "DEFAULT USER" equals the admin permission value, the file is
            // taken to use the older layout, in which that section holds the admin account.
            strTemp = m_Ini.IniReadValue("DEFAULT USER", "FuncPermission");
            if (Convert.ToInt32(strTemp) == (int)User.GetAdminPermission())
            {
                bUpgradeFromVersion2 = true;
            }

            // The group's other fields are copied from the default admin group. The imported
            // permission then has L_USER_ADMIN and L_CAM_IV_VIEW cleared whatever the file says.
            // The group is written only to the database, not to the object list.
            User DefaultUser = GetUnitFromObjlist(DEF_NETWORK.DEFAULT_ADMIN_GROUP_UID) as User;
            if (DefaultUser != null)
            {
                User NewGroup = new User();
                NewGroup = DefaultUser.Copy();

                NewGroup.m_strName = m_Ini.IniReadValue("DEFAULT USER GROUP", "Name");
                NewGroup.m_strDescription = m_Ini.IniReadValue("DEFAULT USER GROUP", "Description");

                NewGroup.m_nFuncPermission = (USER_CAP)Convert.ToInt32(m_Ini.IniReadValue("DEFAULT USER GROUP", "FuncPermission"));
                NewGroup.m_nFuncPermission = NewGroup.m_nFuncPermission & ~USER_CAP.L_USER_ADMIN;
                NewGroup.m_nFuncPermission = NewGroup.m_nFuncPermission & ~USER_CAP.L_CAM_IV_VIEW;

                if (UpdateUnitToDB(NewGroup) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }
            }

            // default admin import
            User DefAdmin = GetUnitFromObjlist(DEF_NETWORK.DEFAULT_ADMIN_UID) as User;
            if (DefAdmin != null)
            {
                string strSection;

                // In the older layout the admin's details come from "DEFAULT USER"; otherwise they
                // come from "DEFAULT ADMIN".
                if (bUpgradeFromVersion2)
                {
                    strSection = "DEFAULT USER";
                }
                else
                {
                    strSection = "DEFAULT ADMIN";
                }

                User NewAdmin = new User();
                NewAdmin = DefAdmin.Copy();
                // The account names are fixed as "admin" and "user". Passwords come in their stored
                // form (ReadStoredPassword).
                NewAdmin.m_strName = "admin";
                NewAdmin.m_strDescription = m_Ini.IniReadValue(strSection, "Description");
                NewAdmin.m_strPassword = ReadStoredPassword(m_Ini, strSection);
                NewAdmin.m_strPhone = m_Ini.IniReadValue(strSection, "Phone");
                NewAdmin.m_strEmail = m_Ini.IniReadValue(strSection, "Email");
                NewAdmin.m_nFuncPermission = (USER_CAP)Convert.ToInt32(m_Ini.IniReadValue(strSection, "FuncPermission"));
                if (UpdateUnitToDB(NewAdmin) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }
            }

            // The template for the normal account is the first ACCESS_USER unit whose permission
            // equals the default permission. Fields not read from the INI keep that unit's values.
            User pSrcUser = null;
            System.Collections.Generic.List<CommonLib.Units.Unit> lstUnit = new System.Collections.Generic.List<CommonLib.Units.Unit>();
            GetUnitListFromObjlist(ref lstUnit, UNIT_TYPE.ACCESS_USER);
            foreach (CommonLib.Units.Unit normalUser in lstUnit)
            {
                User pUser = normalUser as User;
                if (pUser != null && pUser.m_nFuncPermission == User.GetDefaultPermission() )
                {
                    pSrcUser = pUser;
                    break;
                }
            }

            // This step is skipped for the older layout, because "DEFAULT USER" was already used
            // for the admin. It is also skipped when no user has the default permission.
            if (pSrcUser != null && !bUpgradeFromVersion2)
            {
                User DefNormal = new User();
                DefNormal = pSrcUser.Copy();
                DefNormal.m_strName = "user";
                DefNormal.m_strDescription = m_Ini.IniReadValue("DEFAULT USER", "Description");
                DefNormal.m_strPassword = ReadStoredPassword(m_Ini, "DEFAULT USER");
                DefNormal.m_strPhone = m_Ini.IniReadValue("DEFAULT USER", "Phone");
                DefNormal.m_strEmail = m_Ini.IniReadValue("DEFAULT USER", "Email");
                DefNormal.m_nFuncPermission = (USER_CAP)Convert.ToInt32(m_Ini.IniReadValue("DEFAULT USER", "FuncPermission"));
                if (UpdateUnitToDB(DefNormal) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }
            }
            return RET_TYPE.RET_SUCCESS;
        }

        private RET_TYPE ImportSettingCfgEx(string strExtractPath)
        {
            // Reads the SETTING section of System.ini into a copy of the local storage server.
            IniFile m_Ini = new IniFile(strExtractPath + "\\System.ini");

            StorageServer LocalStorageServer = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (LocalStorageServer == null)
            {
                return RET_TYPE.RET_FAIL;
            }

            StorageServer NewStorageServer = LocalStorageServer.Copy();

            string strLanguage = m_Ini.IniReadValue("SETTING", "Language");
            // The language is written to the MSInfoManager common session, and a language-change
            // event is sent, before any other setting is read. Both take effect even if the
            // database update later fails.
            MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "Language", strLanguage);
            SendObjectEvent(null, CommonLib.EVENT_TYPE.OBJECT_NOTIFY, 0, SUB_EVENT_TYPE.SUB_LANGUAGE_CHANGE);
            #region SystemRestart

            string strTemp = "";
            // Defaults for absent keys: system restart off (0), restart duration 7, NTP mode
            // MANUAL with an empty address, no NTP schedule, and an NTP cycle of 3600.
            strTemp = m_Ini.IniReadValue("SETTING", "UseSystemRestart");
            if (strTemp != "fail")
            {
                NewStorageServer.m_SystemCfg.m_bUseSysRestart = Convert.ToInt32(strTemp);
            }
            else
            {
                NewStorageServer.m_SystemCfg.m_bUseSysRestart = 0;
            }

            strTemp = m_Ini.IniReadValue("SETTING", "SystemRestartDuration");
            if (strTemp != "fail")
            {
                NewStorageServer.m_SystemCfg.m_nSysRestartDuration = Convert.ToInt32(strTemp);
            }
            else
            {
                NewStorageServer.m_SystemCfg.m_nSysRestartDuration = 7;
            }
            {
                // If SystemRestartTime is absent there is no fallback, so the restart time copied
                // from the live unit is kept.
                strTemp = m_Ini.IniReadValue("SETTING", "SystemRestartTime");
                if (strTemp != "fail")
                {
                    // The value is an integer time_t, converted to a UTC DateTime.
                    NewStorageServer.m_SystemCfg.m_tSysRestartTime = NVRUtil.ConvertTimeTToDateTime(Convert.ToInt32(strTemp), DateTimeKind.Utc);
                }
            }
            #endregion
            #region NTPClient
            strTemp = m_Ini.IniReadValue("SETTING", "NTPClientMode");
            if (strTemp != "fail")
            {
                NewStorageServer.m_NTPInfo.m_nSetMode = (NTP_SET_MODE)Convert.ToInt32(strTemp);
            }
            else
            {
                NewStorageServer.m_NTPInfo.m_nSetMode = NTP_SET_MODE.MANUAL;
            }
            strTemp = m_Ini.IniReadValue("SETTING", "NTPClientAddress");
            if (strTemp != "fail")
            {
                NewStorageServer.m_NTPInfo.m_strAddress = strTemp;
            }
            else
            {
                NewStorageServer.m_NTPInfo.m_strAddress = "";
            }
            strTemp = m_Ini.IniReadValue("SETTING", "NTPClientUseSchedule");
            if (strTemp != "fail")
            {
                NewStorageServer.m_NTPInfo.m_nUseSchedule = Convert.ToInt32(strTemp); 
            }
            else
            {
                NewStorageServer.m_NTPInfo.m_nUseSchedule = 0;
            }
            strTemp = m_Ini.IniReadValue("SETTING", "NTPClientCycle");
            if (strTemp != "fail")
            {
                NewStorageServer.m_NTPInfo.m_nCycle = Convert.ToInt32(strTemp);
            }
            else
            {
                NewStorageServer.m_NTPInfo.m_nCycle = 3600;
            }
            #endregion
            #region Event Discard Duration

            strTemp = m_Ini.IniReadValue("SETTING", "EventDiscardDuration");
            // The event discard duration is written to both the system config and the record info,
            // so the two always hold the same value.
            if (strTemp != "fail")
            {
                NewStorageServer.m_SystemCfg.m_nEventDiscardDuration = Convert.ToInt32(strTemp);
                NewStorageServer.m_RecordInfo.m_nFSEventDiscardDuration = NewStorageServer.m_SystemCfg.m_nEventDiscardDuration;
            }
            else
            {
                NewStorageServer.m_SystemCfg.m_nEventDiscardDuration = DEF_NETWORK.DEFAULT_EVENT_DISCARD_DURATION;
                NewStorageServer.m_RecordInfo.m_nFSEventDiscardDuration = DEF_NETWORK.DEFAULT_EVENT_DISCARD_DURATION;
            }
            #endregion

            // The object list is updated only after the database write succeeds.
            if (UpdateUnitToDB(NewStorageServer) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_FAIL;
            }
            if (UpdateUnitToObjlist(NewStorageServer) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_FAIL;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        private RET_TYPE ImportNetworkCfgEx( string strExtractPath )
        {
            // Network.ini is the only part imported here; its result is passed straight back.
            if (ImportNetworkNetworkCfgEx(strExtractPath) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_FAIL;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        private RET_TYPE ImportNetworkNetworkCfgEx(string strExtractPath)
        {
            // Unlike the settings import, this changes the object-list instance directly instead
            // of a copy, so the new values stay in memory even if the database update fails.
            IniFile m_Ini = new IniFile(strExtractPath + "\\Network.ini");

            StorageServer LocalStorageServer = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (LocalStorageServer == null)
            {
                return RET_TYPE.RET_FAIL;
            }

            // None of these keys are checked for "fail", and the NIC entries at index 0 and 1 of
            // m_lstNicInfo must already exist.
            LocalStorageServer.m_NetworkInfo.m_nNicUseCount = Convert.ToInt32(m_Ini.IniReadValue("NETWORK", "NicUseCount"));
            LocalStorageServer.m_NetworkInfo.m_lstNicInfo[0].m_strNIC = m_Ini.IniReadValue("NETWORK", "NIC1");
            LocalStorageServer.m_NetworkInfo.m_lstNicInfo[0].m_strMACAddress = m_Ini.IniReadValue("NETWORK", "MAC1");
            LocalStorageServer.m_NetworkInfo.m_lstNicInfo[0].m_strIPAddress = m_Ini.IniReadValue("NETWORK", "IPAddress1");
            LocalStorageServer.m_NetworkInfo.m_lstNicInfo[1].m_strNIC = m_Ini.IniReadValue("NETWORK", "NIC2");
            LocalStorageServer.m_NetworkInfo.m_lstNicInfo[1].m_strMACAddress = m_Ini.IniReadValue("NETWORK", "MAC2");
            LocalStorageServer.m_NetworkInfo.m_lstNicInfo[1].m_strIPAddress = m_Ini.IniReadValue("NETWORK", "IPAddress2");

            LocalStorageServer.m_NetworkInfo.m_nStorageRemotePort = Convert.ToInt32(m_Ini.IniReadValue("NETWORK", "StorageRemotePort"));
            LocalStorageServer.m_NetworkInfo.m_nMasterControlPort = Convert.ToInt32(m_Ini.IniReadValue("NETWORK", "MasterControlPort"));
            #region MasterPort Registry
            // The master control port is also written to the MSInfoManager common session straight
            // away, before UpdateMasterIfChanged and the database write.
            MSInfoManager.IniWriteValue( MSInfoManager.CommonSession, "MasterPort", LocalStorageServer.m_NetworkInfo.m_nMasterControlPort.ToString());
            OutputDebugString(LOG_ATTRIB.WRN, "ImportNetworkNetworkCfgEx", "SetRegValue-MasterPort " + LocalStorageServer.m_NetworkInfo.m_nMasterControlPort.ToString());
            #endregion
            LocalStorageServer.m_NetworkInfo.m_nStorageControlPort = Convert.ToInt32(m_Ini.IniReadValue("NETWORK", "StorageControlPort"));
            LocalStorageServer.m_NetworkInfo.m_nStorageMediaPort = Convert.ToInt32(m_Ini.IniReadValue("NETWORK", "StorageMediaPort"));
            LocalStorageServer.m_NetworkInfo.m_nReservedPort = Convert.ToInt32(m_Ini.IniReadValue("NETWORK", "ReservedPort"));

            LocalStorageServer.m_NetworkInfo.m_SSLControlMasterPort = Convert.ToInt32(m_Ini.IniReadValue("NETWORK", "MasterControlSSLPort"));
            LocalStorageServer.m_NetworkInfo.m_SSLControlStoragePort = Convert.ToInt32(m_Ini.IniReadValue("NETWORK", "StorageControlSSLPort"));
            LocalStorageServer.m_NetworkInfo.m_SSLMediaStoragePort = Convert.ToInt32(m_Ini.IniReadValue("NETWORK", "StorageMediaSSLPort"));

            // UpdateMasterIfChanged is called with false before the database write. If it fails,
            // the method returns without writing to the database.
            if (UpdateMasterIfChanged(LocalStorageServer, false) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_FAIL;
            }

            if (UpdateUnitToDB(LocalStorageServer) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_FAIL;
            }

            return RET_TYPE.RET_SUCCESS;
        }     

        /// <summary>
        /// Sends the local storage unit through RequestToRemoting as a SET request with the
        /// SUB_CONFIG_IMPORT subcommand and a new sequence ID from m_MstrSysManager. Success means
        /// only that RequestToRemoting returned success.
        /// </summary>
        private RET_TYPE RequestCfgImportToStorage()
        {
            StorageServer LocalStorageServer = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (LocalStorageServer == null)
            {
                return RET_TYPE.RET_FAIL;
            }

            RequestObj reqObj = new RequestObj();
            reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            reqObj.m_nCommand = REQ_TYPE.SET;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.SUB_CONFIG_IMPORT;
            reqObj.m_nStorageUID = LocalStorageServer.m_nUID;
            reqObj.m_lstData.Add(LocalStorageServer);
            if (RequestToRemoting(reqObj) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_FAIL;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        private RET_TYPE OnImportCfgFromStorage()
        {
            // Restarts the service only when m_bCfgImport is set. If RestartService fails, the
            // early return leaves m_bCfgImport set; otherwise the flag is cleared.
            NVRUtil.OutputDebugString(DEBUG_LEVEL.NOTI, this, string.Format("%%%%% Import::OnImportCfgFromStorage Receive %%%%%\n"));

            if (m_bCfgImport)
            {
                OutputDebugString(LOG_ATTRIB.NOTI, null, string.Format("%%%%% Import::OnImportCfgFromStorage - RestartService $$$$$"));
                if (RestartService() != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }
             	// bStartService is set only after a successful restart.
             	bStartService = true;
            }
            m_bCfgImport = false;

            return RET_TYPE.RET_SUCCESS;
        }

        private void UpdateActivateCameraCount()
        {
            // Calls GetActivatedCameraInfo for each STORAGE unit, with each unit cast to
            // StorageServer by the foreach.
            System.Collections.Generic.List<CommonLib.Units.Unit> lstUnit = new System.Collections.Generic.List<CommonLib.Units.Unit>();
            GetUnitListFromObjlist(ref lstUnit, UNIT_TYPE.STORAGE);

            foreach (StorageServer pStorage in lstUnit)
            {
                GetActivatedCameraInfo(pStorage);
            }
        }

        /// <summary>
        /// The archive is accepted only when CabInfo.ini exists and its PRODUCT/ProductName equals
        /// "Recording Server", ignoring case.
        /// </summary>
        private RET_TYPE CheckValidConfigFile(string strExtractPath)
        {
            string strFile = strExtractPath + "\\CabInfo.ini";
            // The IniFile object is created before the existence check, but nothing is read from
            // it until the file is known to exist.
            IniFile m_IniClient = new IniFile(strFile);

            if (!File.Exists(strFile))
            {
                return RET_TYPE.RET_FAIL;
            }

            if (m_IniClient.IniReadValue("PRODUCT", "ProductName").Equals("Recording Server", StringComparison.OrdinalIgnoreCase))
            {
                return RET_TYPE.RET_SUCCESS;
            }

            return RET_TYPE.RET_FAIL;
        }

    }
}
