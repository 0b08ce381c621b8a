/*
 * Resets recording, user, system and network configuration to defaults, and imports a
 * configuration archive into the local storage server. Each init and import step reads units from
 * the in-memory object list, changes them (directly or on a copy), and writes them back through
 * UpdateUnitToDB, stopping at the first failed write. A storage reset is requested through
 * remoting, and the storage's reply drives OnInitCfgFromStorage, which restarts the services when
 * m_bCfgInit is set. The import runs under lockSysMan. It keeps bStartService and m_bCfgImport set
 * while it works and sends progress replies (25, 50, 75, 100) to the requestor as sections finish.
 */
#region Using Directives

using System;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;

using PipLibrary;

using MSLib;
using MSLib.MSInfo;

using CommonLib;
using CommonLib.Units;
using CommonLib.Control;
using CommonUtil;
using System.Management;
using System.Text.RegularExpressions;

#endregion Using Directives

namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        #region Recording Cfg Init
        /// <summary>
        /// Deletes every holiday unit from the database. It returns at the first failed delete, so
        /// holidays earlier in the list stay deleted while later ones remain.
        /// </summary>
        private RET_TYPE InitRecordingHolidayEx()
        {
            // The list is filled through ref by GetUnitListFromObjlist, filtered by
            // UNIT_TYPE.HOLIDAY; an empty result leaves nothing to delete and returns success.
            List<Unit> lstUnit = new List<Unit>();
            GetUnitListFromObjlist(ref lstUnit, UNIT_TYPE.HOLIDAY);
            
            foreach (Unit unit in lstUnit)
            {
                if (DeleteUnitFromDB(unit) != RET_TYPE.RET_SUCCESS)
                    return RET_TYPE.RET_ERROR;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Resets per-camera event recording times and saves each camera. Motion, alarm,
        /// intelligent-video and audio get 0 pre and 10 post, while video loss gets 0 for both.
        /// </summary>
        private RET_TYPE InitRecordingEventEx()
        {
            List<Unit> lstUnit = new List<Unit>();
            GetUnitListFromObjlist(ref lstUnit, UNIT_TYPE.CAMERA);

            // The foreach casts each unit to Camera, so this relies on every unit returned for
            // UNIT_TYPE.CAMERA being a Camera; any other type would throw InvalidCastException.
            foreach (Camera cam in lstUnit)
            {
                cam.m_Record.m_nMotionPreRecTime = 0;
                cam.m_Record.m_nMotionPostRecTime = 10;

                cam.m_Record.m_nAlarmPreRecTime = 0;
                cam.m_Record.m_nAlarmPostRecTime = 10;

                cam.m_Record.m_nVlossPreRecTime = 0;
                cam.m_Record.m_nVlossPostRecTime = 0;

                cam.m_Record.m_nIVPreRecTime = 0;
                cam.m_Record.m_nIVPostRecTime = 10;

                cam.m_Record.m_nAudioPreRecTime = 0;
                cam.m_Record.m_nAudioPostRecTime = 10;

                // A failed save returns at once, so cameras before it keep the new times and later
                // ones keep their old times.
                if (UpdateUnitToDB(cam) != RET_TYPE.RET_SUCCESS)
                    return RET_TYPE.RET_ERROR;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Resets normal and event recording to all frames at 30 fps and sets m_nAutoRemoveDay to 0
        /// for every camera, saving each in turn.
        /// </summary>
        private RET_TYPE InitRecordingCameraEx()
        {
            List<Unit> lstUnit = new List<Unit>();
            GetUnitListFromObjlist(ref lstUnit, UNIT_TYPE.CAMERA);

            foreach (Camera cam in lstUnit)
            {
                cam.m_Record.m_NormalRecFrameType = REC_FRAME_TYPE.ALL_FRAMES;
                cam.m_Record.m_NormalRecFPS = 30;
                cam.m_Record.m_EventRecFrameType = REC_FRAME_TYPE.ALL_FRAMES;
                cam.m_Record.m_EventRecFPS = 30;

                cam.m_Record.m_nAutoRemoveDay = 0;

                // As in InitRecordingEventEx, the first failed save ends the loop and leaves
                // earlier cameras already updated.
                if (UpdateUnitToDB(cam) != RET_TYPE.RET_SUCCESS)
                    return RET_TYPE.RET_ERROR;
            }

            return RET_TYPE.RET_SUCCESS;
        }
        #endregion
        
        #region System Cfg Init
        /// <summary>
        /// initialize system config (all)
        /// </summary>
        private RET_TYPE InitSystemEx()
        {
            // Users are reset before settings; a user failure skips InitSettingEx entirely.
            if (InitUserEx() != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_ERROR;

            if (InitSettingEx() != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_ERROR;

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// initialize user session (admin_group, admin, user)
        /// </summary>
        private RET_TYPE InitUserEx()
        {
            // admin group
            User adminGrp = GetUnitFromObjlist(DEF_NETWORK.DEFAULT_ADMIN_GROUP_UID) as User;
            // A missing admin group is skipped rather than treated as an error. The changes are
            // made on a copy, and only that copy is sent to the database.
            if (adminGrp != null)
            {
                User newAdminGrp = adminGrp.Copy();

                newAdminGrp.m_strName = "Administrator group";
                newAdminGrp.m_strDescription = "Default User Group";
                newAdminGrp.m_nFuncPermission = User.GetAdminPermission();

                // The result of this update is not checked, so a failed group update does not stop
                // the admin and user resets below.
                UpdateUnitToDB(newAdminGrp);
            }

            // admin
            User admin = GetUnitFromObjlist(DEF_NETWORK.DEFAULT_ADMIN_UID) as User;
            // The admin account gets its name, description and admin permission reset, and its
            // phone and email cleared; unlike the group, a failed save here returns RET_ERROR.
            if (admin != null)
            {
                User newAdmin = admin.Copy();

                newAdmin.m_strName = "admin";
                newAdmin.m_strDescription = "Default Admin";
                newAdmin.m_strPhone = "";
                newAdmin.m_strEmail = "";
                newAdmin.m_nFuncPermission = User.GetAdminPermission();

                if (UpdateUnitToDB(newAdmin) != RET_TYPE.RET_SUCCESS)
                    return RET_TYPE.RET_ERROR;
            }

            // user
            User user = null;
            // The default user is found by permission, not by UID. It is the first USER unit whose
            // m_nFuncPermission equals User.GetDefaultPermission(). Later matches are ignored, and
            // if none match, this step is skipped.
            List<Unit> lstUnit = new List<Unit>();
            GetUnitListFromObjlist(ref lstUnit, UNIT_TYPE.USER);
            foreach (Unit unit in lstUnit)
            {
                User u = unit as User;
                if (u != null)
                {
                    if (u.m_nFuncPermission == User.GetDefaultPermission())
                    {
                        user = u;
                        break;
                    }
                }
            }

            if (user != null)
            {
                User newUser = user.Copy();

                newUser.m_strName = "user";
                newUser.m_strDescription = "Default User";
                newUser.m_strPhone = "";
                newUser.m_strEmail = "";
                // The permission is set to the same default value used to find this user, so only
                // name, description, phone and email actually change.
                newUser.m_nFuncPermission = User.GetDefaultPermission();

                if (UpdateUnitToDB(newUser) != RET_TYPE.RET_SUCCESS)
                    return RET_TYPE.RET_ERROR;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// initialize system basic setting
        /// </summary>
        private RET_TYPE InitSettingEx()
        {
            // For each storage unit, resets its system settings and NTP info, saves it, stores the
            // OS language, and announces an NTP config change.
            List<Unit> lstUnit = new List<Unit>();
            GetUnitListFromObjlist(ref lstUnit, UNIT_TYPE.STORAGE);

            foreach (StorageServer storage in lstUnit)
            {
                // Both resets happen on the object-list instance before the database write, so the
                // in-memory unit changes even if UpdateUnitToDB then fails.
                storage.m_SystemCfg.InitializeSetting();
                storage.m_NTPInfo.Initialize();

                if (UpdateUnitToDB(storage) != RET_TYPE.RET_SUCCESS)
                    return RET_TYPE.RET_ERROR;

                // The language write and the event run once per storage inside the loop. With no
                // storage units neither happens, and the method still returns success.
                string strLang = GetCurrentOSLanguage();
                MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "Language", strLang);
                
                // A null source and 0 parameter are passed, with NTP_CONFIG_CHANGE as the sub-type
                // under CLIENT_CONFIG_CHANGE.
                SendObjectEvent(null, EVENT_TYPE.CLIENT_CONFIG_CHANGE, 0, SUB_EVENT_TYPE.NTP_CONFIG_CHANGE);
            }

            return RET_TYPE.RET_SUCCESS;
        }
        #endregion

        #region Network Cfg Init
        // 네트워크 설정 초기화
        private RET_TYPE InitNetworkEx()
        {          
            // Network init currently consists of this one step, and its result is passed straight
            // through.
            if( InitNetworkNetworkEx() != RET_TYPE.RET_SUCCESS )
                return RET_TYPE.RET_ERROR;

            return RET_TYPE.RET_SUCCESS;
        }
        
        // network setting 초기화.
        private RET_TYPE InitNetworkNetworkEx()
        {
            // Only the local storage server is reset; without it the method fails before touching
            // anything.
            StorageServer storage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (storage == null)
                return RET_TYPE.RET_ERROR;

            // Initialize changes m_NetworkInfo on the object-list instance itself, before either
            // save below.
            storage.m_NetworkInfo.Initialize();

            // The master update runs before the database write, so if it fails, the storage's
            // reset network info is never saved to the database.
            if (UpdateMasterIfChanged(storage, false) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_ERROR;

            if (UpdateUnitToDB(storage) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_ERROR;

            return RET_TYPE.RET_SUCCESS;
        }
        #endregion

        #region Common Function
        /// <summary>
        /// 스토리지에 CFG 초기화를 요청한다.
        /// </summary>
        private RET_TYPE RequestCfgInitToStorage()
        {
            // The local storage unit is required both to address the request (m_nStorageUID) and
            // as its data payload.
            StorageServer storage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (storage == null)
                return RET_TYPE.RET_ERROR;

            RequestObj reqObj = new RequestObj();
            // Each request gets a fresh sequence ID from m_MstrSysManager, so the storage's reply
            // can be matched to it.
            reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            reqObj.m_nCommand = REQ_TYPE.CFG_INIT;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.CFG_INIT_STORAGE;
            reqObj.m_nStorageUID = storage.m_nUID;
            reqObj.m_lstData.Add(storage);

            NVRUtil.OutputDebugString(DEBUG_LEVEL.LEV_3, this, "SYSTEM INITIALIZE - RequestCfgInitToStorage()");

            // Success here means only that the request was handed to remoting; the completion
            // reply arrives later through OnInitCfgFromStorage.
            if (RequestToRemoting(reqObj) != RET_TYPE.RET_SUCCESS)
                return RET_TYPE.RET_ERROR;

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// 스토리지에서 CFG 초기화 완료 응답이 왔을 때 수행
        /// </summary>
        private RET_TYPE OnInitCfgFromStorage()
        {
            NVRUtil.OutputDebugString(DEBUG_LEVEL.LEV_5, this, "%%%%% Init::OnInitCfgFromStorage Receive %%%%%\n");

            // The restart happens only while m_bCfgInit is set. A reply arriving with the flag
            // clear just clears it again and returns success.
            if (m_bCfgInit)
            {
                OutputDebugString(DEBUG_LEVEL.LEV_5, null, "%%%%% Init::OnInitCfgFromStorage - RestartService $$$$$");

                // If the restart fails, the method returns before clearing m_bCfgInit and setting
                // bStartService.
                if (RestartService() != RET_TYPE.RET_SUCCESS)
                    return RET_TYPE.RET_ERROR;

                // bStartService is set again only after a successful restart. ImportNVRConfigEx
                // checks this flag and does nothing while it is false.
                bStartService = true;
            }

            // Clearing the flag makes a duplicate completion reply skip the restart.
            m_bCfgInit = false;

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// init 감지하여 응답함
        /// </summary>
        private RET_TYPE ResponseInit(RequestObj reqObj)
        {
            // The reply is a copy of the request with its result code set to SUCCESS, so it
            // carries the same command, sequence ID and data back to the requestor.
            RequestObj resObj = reqObj.Copy();
            resObj.m_nResCode = RES_CODE.SUCCESS;

            if (ResponseToRequestor(resObj) != RET_TYPE.RET_SUCCESS)
            {
                OutputDebugString(DEBUG_LEVEL.LEV_1, null, "ResponseInit Fail!! $$$$$");
                return RET_TYPE.RET_ERROR;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Stops the client, remoting and database sessions in that order, then starts them again
        /// in reverse order: database, remoting, the device recording session, then the client
        /// manager. Any failure returns at once without undoing the steps already done.
        /// </summary>
        private RET_TYPE RestartService()
        {
            //--------stop Session

            //1. stop clientSession
            StopService();

            EventObj eventObj = new EventObj();
            eventObj.m_nCommand = EVENT_TYPE.STOP_SERVICE;
            // OnEvent signals success with 0; any other value counts as failure.
            if (m_IClientMan.OnEvent(eventObj) != 0)
            {
                OutputDebugString(DEBUG_LEVEL.LEV_2, "RestartService", "Fail to Stop ClientMan");
                return RET_TYPE.RET_ERROR;
            }

            // One request object is reused: it goes out as STOP_LAST_SERVICE to remoting and the
            // database, then gets its command switched to START_LAST_SERVICE for the restart.
            RequestObj reqObj = new RequestObj();
            
            reqObj.m_nCommand = REQ_TYPE.STOP_LAST_SERVICE;

            //2. stop remotingSession
            if (RequestToRemoting(reqObj) != RET_TYPE.RET_SUCCESS)
            {
                OutputDebugString(DEBUG_LEVEL.LEV_2, "RestartService", "Fail to Stop RemoteMan");
                return RET_TYPE.RET_ERROR;
            }

            //3. stop DBSession
            if (RequestToDB(reqObj) != RET_TYPE.RET_SUCCESS)
            {
                OutputDebugString(DEBUG_LEVEL.LEV_2, "RestartService", "Fail to Stop DBMan");
                return RET_TYPE.RET_ERROR;
            }

            // This fixed three-second pause sits between the last stop and the first start.
            Thread.Sleep(3000);

            //--------Start services

            //1. start DBman
            reqObj.m_nCommand = REQ_TYPE.START_LAST_SERVICE;
            if (RequestToDB(reqObj) != RET_TYPE.RET_SUCCESS)
            {
                OutputDebugString(DEBUG_LEVEL.LEV_2, "RestartService", "Fail to Start DBMan");
                return RET_TYPE.RET_ERROR;
            }

            //2. start remoting
            if (RequestToRemoting(reqObj) != RET_TYPE.RET_SUCCESS)
            {
                OutputDebugString(DEBUG_LEVEL.LEV_2, "RestartService", "Fail to Start RemoteMan");
                return RET_TYPE.RET_ERROR;
            }

            //Init Device Recording Session
            InitService();

            //3. Start clientMan
            eventObj.m_nCommand = EVENT_TYPE.START_SERVICE;
            if (m_IClientMan.OnEvent(eventObj) != 0)
            {
                OutputDebugString(DEBUG_LEVEL.LEV_2, "RestartService", "Fail to Start ClientMan");
                return RET_TYPE.RET_ERROR;
            }

            // The listen check timer is resumed only after the client manager has started, and
            // only on this success path.
            ResumeListenCheckTimer();

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Stops the listen check timer, then sends STOP_SERVICE to the client manager. Unlike
        /// RestartService, it touches neither remoting nor the database, and it does not restart
        /// anything.
        /// </summary>
        private RET_TYPE StopClientSession()
        {
            StopListenCheckTimer();

            EventObj eventObj = new EventObj();
            eventObj.m_nCommand = EVENT_TYPE.STOP_SERVICE;
            if (m_IClientMan.OnEvent(eventObj) != 0)
            {
                // The log tag reads "RestartService" even though this is StopClientSession, so log
                // searches by tag will mix the two.
                OutputDebugString(DEBUG_LEVEL.LEV_2, "RestartService", "Fail to Stop ClientMan");
                return RET_TYPE.RET_ERROR;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Maps the current UI culture's LCID to a language name, which InitSettingEx writes as the
        /// Language value. For example, LCID 1042 gives "Korean", and any LCID not listed falls to
        /// the default and gives "English".
        /// </summary>
        private String GetCurrentOSLanguage()
        {
            // English is set here and again in the default branch, so every path returns a
            // non-empty name.
            String strLanguage = "English";

            int lcId = CultureInfo.CurrentUICulture.LCID;
            switch (lcId)
            {
                case 1042: //KOREAN
                    {
                        strLanguage = "Korean";
                        break;
                    }
                case 1033: case 2057: case 3081: case 4105: case 5129: case 6153: case 7177:
                case 8201: case 9225: case 10249: case 11273: case 12297: case 13321: case 14345:
                case 15369: case 16393: case 17417: case 18441:
                    {
                        strLanguage = "English";
                        break;
                    }
                case 1036: case 2060: case 3084: case 4108: case 5132: case 6156: case 7180:
                case 8204: case 9228: case 10252: case 11276: case 12300: case 13324: case 14348:
                case 15372: case 58380:
                    {
                        strLanguage = "French";
                        break;
                    }
                case 1031: case 2055: case 3079: case 4103: case 5127:
                    {
                        strLanguage = "German";
                        break;
                    }
                case 1034: case 2058: case 3082: case 4106: case 5130: case 6154: case 7178:
                case 8202: case 9226: case 10250: case 11274: case 12298: case 13322: case 14346:
                case 15370: case 16394: case 17418: case 18442: case 19466: case 20490: case 21514:
                case 22538:
                    {
                        strLanguage = "Spanish";
                        break;
                    }
                case 1040: case 2064:
                    {
                        strLanguage = "Italian";
                        break;
                    }
                case 1028: case 2052: case 3076: case 4100: case 5124:
                    {
                        strLanguage = "Chinese";
                        break;
                    }
                case 1049: case 2073:
                    {
                        strLanguage = "Russian";
                        break;
                    }
                case 1041:
                    {
                        strLanguage = "Japanese";
                        break;
                    }
                case 1055:
                    {
                        strLanguage = "Turkish";
                        break;
                    }
                case 1029:
                    {
                        strLanguage = "Czech";
                        break;
                    }
                case 1045:
                    {
                        strLanguage = "Polish";
                        break;
                    }
                case 1043: case 2067:
                    {
                        strLanguage = "Dutch";
                        break;
                    }
                case 1046: case 2070:
                    {
                        strLanguage = "Portuguese";
                        break;
                    }
                case 1048: case 2072:
                    {
                        strLanguage = "Romanian";
                        break;
                    }
                case 2074: case 3098:
                    {
                        strLanguage = "Serbian";
                        break;
                    }
                case 1053: case 2077:
                    {
                        strLanguage = "Swedish";
                        break;
                    }
                case 1030:
                    {
                        strLanguage = "Danish";
                        break;
                    }
                case 1044: case 2068:
                    {
                        strLanguage = "Norwegian";
                        break;
                    }
                case 1035:
                    {
                        strLanguage = "Finnish";
                        break;
                    }
                default:
                    {
                        strLanguage = "English";
                        break;
                    }
            }

            return strLanguage;
        }
        #endregion


        #region "Import/Export Config Function"
        /// <summary>
        /// Imports the sections selected in m_CfgImportType from an uploaded cab file, replying
        /// with progress as it goes. While no import or restart is running (bStartService is
        /// false), the request returns success without doing anything.
        /// </summary>
        private RET_TYPE ImportNVRConfigEx( RequestObj reqObj )
        {
            if (bStartService == false)
                return RET_TYPE.RET_SUCCESS;

            // The flags are flipped inside lockSysMan. Every error branch below restores
            // bStartService to true and m_bCfgImport to false before returning. On the success
            // exit both stay as set here, and this method does not restore them.
            lock (lockSysMan)
            {
                bStartService = false;
                m_bCfgImport = true;

                if (reqObj.m_lstData.Count == 0)
                {
                    bStartService = true;
                    m_bCfgImport = false;
                    reqObj.m_nResCode = RES_CODE.FAIL_CREATE_PROCESS;
                    return RET_TYPE.RET_ERROR;
                }

                // Only the first data item is used, and it must be a ConfgImport; anything else
                // fails with FAIL_CREATE_PROCESS.
                ConfgImport configImport = reqObj.m_lstData[0] as ConfgImport;
                StorageServer objStorage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;

                if (configImport == null || objStorage == null)
                {
                    bStartService = true;
                    m_bCfgImport = false;
                    reqObj.m_nResCode = RES_CODE.FAIL_CREATE_PROCESS;
                    return RET_TYPE.RET_ERROR;
                }

                // The import object is given the local storage's OID before any section is
                // imported.
                configImport.m_byteOID = objStorage.m_byteOID;

                string cabFileName = configImport.m_strFileName;
                string tmpPath = MSInfoManager.Path;
                string cabFullPath = tmpPath + "config\\import\\" + cabFileName;
                string extractPath = tmpPath + "config\\import";

                // Rejects a file name that resolves outside the import folder, such as one with
                // "..\\" segments, before anything is extracted.
                if (IsPathInsideFolder(cabFullPath, extractPath) == false)
                {
                    bStartService = true;
                    m_bCfgImport = false;
                    reqObj.m_nResCode = RES_CODE.FAIL_CREATE_PROCESS;
                    return RET_TYPE.RET_ERROR;
                }

                List<string> lstPath = new List<string>();
                
                MasterServer objMaster = GetMasterServerFromObjlist();

                int maxCamera = 0;
                // Only the exact value -16 is negated. For example, -16 gives maxCamera 16, while
                // any other value, including other negatives, is used unchanged.
                if (objMaster.m_regInfo.m_nMaxDeviceCount == -16)
                    maxCamera = objMaster.m_regInfo.m_nMaxDeviceCount * -1;
                else
                    maxCamera = objMaster.m_regInfo.m_nMaxDeviceCount;

                //cab 파일 압축해제
                if (ExtractCfgFiles(cabFullPath, extractPath) == false)
                {
                    bStartService = true;
                    m_bCfgImport = false;
                    reqObj.m_nResCode = RES_CODE.FAIL_CREATE_PROCESS;
                    return RET_TYPE.RET_ERROR;
                }

                //파일검사
                if (CheckValidConfigFile(extractPath) == RET_TYPE.RET_SUCCESS)
                {
                    //Hardware
                    if ((configImport.m_CfgImportType & RECORDING_CFG_TYPE.RECORDING_CFG_DEVICE) == RECORDING_CFG_TYPE.RECORDING_CFG_DEVICE)
                    {
                        // The 25 here is the progress ceiling handed to ImportDeviceEx for the
                        // device part of the import.
                        if (ImportHardwareCfgWithResponse(extractPath, maxCamera, reqObj, 25) != RET_TYPE.RET_SUCCESS)
                        {
                            bStartService = true;
                            m_bCfgImport = false;
                            reqObj.m_nResCode = RES_CODE.FAIL_CFG_IMPORT_OTHER;
                            return RET_TYPE.RET_ERROR;
                        }
                    }

                    //Recording
                    if ((configImport.m_CfgImportType & RECORDING_CFG_TYPE.RECORDING_CFG_RECORDING) == RECORDING_CFG_TYPE.RECORDING_CFG_RECORDING)
                    {
                        if (ImportRecordingCfgEx(extractPath) != RET_TYPE.RET_SUCCESS)
                        {
                            bStartService = true;
                            m_bCfgImport = false;
                            reqObj.m_nResCode = RES_CODE.FAIL_CFG_IMPORT_OTHER;
                            return RET_TYPE.RET_ERROR;
                        }
                        // The progress replies at 50 and 75 are sent without checking their
                        // result, so a failed reply does not stop the import.
                        ResponseImport(reqObj, 50);
                    }

                    //Limit Device, Maximum Channel
                    if ((configImport.m_CfgImportType & RECORDING_CFG_TYPE.RECORDING_CFG_DEVICE) == RECORDING_CFG_TYPE.RECORDING_CFG_DEVICE)
                    {
                        // The channel limit is applied after the recording import, using the same
                        // maxCamera passed to the hardware import.
                        LimiteMaxChannel(maxCamera, true);
                    }
                    //System
                    if ((configImport.m_CfgImportType & RECORDING_CFG_TYPE.RECORDING_CFG_SYSTEM) == RECORDING_CFG_TYPE.RECORDING_CFG_SYSTEM)
                    {
                        if (ImportSystemCfgEx(extractPath) != RET_TYPE.RET_SUCCESS)
                        {
                            bStartService = true;
                            m_bCfgImport = false;
                            reqObj.m_nResCode = RES_CODE.FAIL_CFG_IMPORT_OTHER;
                            return RET_TYPE.RET_ERROR;
                        }
                        ResponseImport(reqObj, 75);
                    }

                    //Network 
                    if ((configImport.m_CfgImportType & RECORDING_CFG_TYPE.RECORDING_CFG_NETWORK) == RECORDING_CFG_TYPE.RECORDING_CFG_NETWORK)
                    {
                        if (ImportNetworkCfgEx(extractPath) != RET_TYPE.RET_SUCCESS)
                        {
                            bStartService = true;
                            m_bCfgImport = false;
                            reqObj.m_nResCode = RES_CODE.FAIL_CFG_IMPORT_OTHER;
                            return RET_TYPE.RET_ERROR;
                        }
                    }
                }
                else
                {
                    if ((configImport.m_CfgImportType & RECORDING_CFG_TYPE.RECORDING_CFG_DEVICE) == RECORDING_CFG_TYPE.RECORDING_CFG_DEVICE)
                    {
                        // In this branch the hardware import gets 100 as its ceiling, since no
                        // other section follows it.
                        if (ImportHardwareCfgWithResponse(extractPath, maxCamera, reqObj, 100) != RET_TYPE.RET_SUCCESS)
                        {
                            bStartService = true;
                            m_bCfgImport = false;
                            reqObj.m_nResCode = RES_CODE.FAIL_CFG_IMPORT_OTHER;
                            return RET_TYPE.RET_ERROR;
                        }
                    }
                }
                // The final 100 reply is sent before the storage is contacted, so the requestor
                // sees SUCCESS even if RequestCfgImportToStorage then fails.
                ResponseImport(reqObj, 100);

                //Storage Remoting 탐색
                if (RequestCfgImportToStorage() != RET_TYPE.RET_SUCCESS)
                {
                    // This failure leaves m_nResCode unchanged and skips the cleanup below, so the
                    // extracted files stay in the import folder.
                    bStartService = true;
                    m_bCfgImport = false;
                    return RET_TYPE.RET_ERROR;
                }

                // Only these five known file names are removed; the cab file itself is not in the
                // list.
                lstPath.Add(extractPath + "\\Hardware.ini");
                lstPath.Add(extractPath + "\\Recording.ini");
                lstPath.Add(extractPath + "\\System.ini");
                lstPath.Add(extractPath + "\\Network.ini");
                lstPath.Add(extractPath + "\\CabInfo.ini");
                DeleteExtractedFiles(lstPath);
            }
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Sends a copy of the request to the requestor with m_nParam set to progress. Values below
        /// 100 are marked IN_PROCESS and exactly 100 is marked SUCCESS; for example, 50 gives
        /// IN_PROCESS with param 50. Above 100, the copied result code is kept.
        /// </summary>
        private RET_TYPE ResponseImport(RequestObj reqObj, int progress)
        {
            RequestObj resObj = reqObj.Copy();

            if (progress < 100)
            {
                resObj.m_nResCode = RES_CODE.IN_PROCESS;
            }
            else if (progress == 100)
            {
                resObj.m_nResCode = RES_CODE.SUCCESS;
            }
             
            resObj.m_nParam = progress;

            if (ResponseToRequestor(resObj) != RET_TYPE.RET_SUCCESS)
            {
                OutputDebugString(DEBUG_LEVEL.LEV_1, null, "ResponseImport Fail!! $$$$$");
                return RET_TYPE.RET_ERROR;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Checks that strPath resolves to something strictly inside strFolder, ignoring case. Any
        /// exception from resolving the paths counts as outside.
        /// </summary>
        private static bool IsPathInsideFolder(string strPath, string strFolder)
        {
            try
            {
                string strFull = Path.GetFullPath(strPath);
                // The base gets exactly one trailing separator, so a sibling like "import2\\a.cab"
                // does not match a folder named "import".
                string strBase = Path.GetFullPath(strFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The length check rejects the folder itself: "import\\" resolved as a file equals
                // the base and is not counted as inside.
                return strFull.Length > strBase.Length && strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Extraction is handed entirely to CabFile, and its boolean result decides whether
        /// ImportNVRConfigEx continues.
        /// </summary>
        private bool ExtractCfgFiles(string strCabFullPath, string strExtractPath)
        {
            CabFile cabFile = new CabFile();
            return cabFile.ExtractFromCab(strCabFullPath, strExtractPath);
        }

        private void DeleteExtractedFiles(List<string> extractedFiles)
        {
            // Files are deleted from last to first. Each failure is logged and skipped, so one
            // locked file does not stop the rest from being deleted.
            for (int i = extractedFiles.Count - 1; i >= 0; i--)
            {
                try
                {
                    File.Delete(extractedFiles[i]);
                }
                catch (Exception e)
                {
                    NVRUtil.OutputDebugString(DEBUG_LEVEL.LEV_2, this, string.Format("### DeleteExtractedFiles [{0}] ###\n", e.Message));
                }
            }
        }
        #endregion

        #region "Import : Hardware.ini"
        /// <summary>
        /// Imports the storage's name, description and NAS entries first, then the devices. A
        /// failure in the first step skips the device import.
        /// </summary>
        private RET_TYPE ImportHardwareCfgWithResponse(string strExtractPath, int maxCamera, RequestObj reqObj, int maxProcess)
        {
            if (ImportStorageBasicEx(strExtractPath) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_ERROR;
            }
            if (ImportDeviceEx(strExtractPath, maxCamera, reqObj, maxProcess) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_ERROR;
            }
            return RET_TYPE.RET_SUCCESS;
        }
        /// <summary>
        /// Builds a copy of the local storage, gives it the NVR name and description from
        /// Hardware.ini, adds any new NAS disks found in Recording.ini, and then saves the copy to
        /// the database and the object list.
        /// </summary>
        private RET_TYPE ImportStorageBasicEx(string strExtractPath)
        {
            IniFile iniFile = new IniFile(strExtractPath + "\\Hardware.ini");
            StorageServer storage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (storage == null)
            {
                return RET_TYPE.RET_ERROR;
            }
            StorageServer newStorage = storage.Copy();
            newStorage.m_strName        = iniFile.IniReadValue("NVR", "Name");
            newStorage.m_strDescription = iniFile.IniReadValue("NVR", "Description");
            int count = 0;

            string strSection = "";
            string strNasName = "";
            //General NAS Import
            iniFile = new IniFile(strExtractPath + "\\Recording.ini");   // where export writes them (ExportRecordingCfg)
            // NAS sections are read as "NAS 0", "NAS 1" and so on. The loop ends at the first
            // section whose m_strName reads back as "fail", so a gap in the numbering hides every
            // later section.
            while (true)
            {
                bool bExists = false;
                strSection = string.Format("NAS {0}",count);
                // The counter is increased before any skip, so a section with missing fields is
                // passed over and the next number is still read.
                count = count + 1;
                 
                strNasName = iniFile.IniReadValue(strSection, "m_strName");

                if (strNasName == "fail")
                    break;

                string strNasPath = iniFile.IniReadValue(strSection, "nas_path");
                string strNasId = iniFile.IniReadValue(strSection, "nas_id");
                string strNasPw = iniFile.IniReadValue(strSection, "nas_pw");

                // A section is ignored if its path, id or password reads "fail", even though its
                // name was found.
                if (strNasPath == "fail" || strNasId == "fail" || strNasPw == "fail")
                    continue;

                foreach (DiskInfo diskInfo in newStorage.m_lstDiskInfo)
                {
                    // Existing disks are matched by name with case-sensitive Equals, so a NAS
                    // already present keeps its current path and credentials.
                    if (diskInfo.m_strName.Equals(strNasName))
                    {
                        bExists = true;
                        break;
                    }
                }
                if (bExists == false)
                {
                    NetworkDiskInfo networkDisk = new NetworkDiskInfo();
                    networkDisk.m_strName = strNasName;
                    networkDisk.nas_path = strNasPath;
                    networkDisk.nas_id = strNasId;
                    networkDisk.nas_pw = strNasPw;
                    newStorage.m_lstDiskInfo.Add(networkDisk);
                }
            }
            // The database is updated before the object list. If the object-list update fails, the
            // database already holds the new values.
            if (UpdateUnitToDB(newStorage) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_ERROR;
            }
            if (UpdateUnitToObjlist(newStorage) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_ERROR;
            }
            return RET_TYPE.RET_SUCCESS;
        }
         #endregion
    }
}
