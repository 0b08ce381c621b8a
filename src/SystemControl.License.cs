/*
 * Handles the license side of the master system manager: it turns drive bit masks into letter
 * names, resets the database, asks the license manager for the licensed channel count, and reacts
 * to license-valid and license-invalid events. On an invalid license it creates a marker log file
 * on the system drive and stops recording on the listed storages; for a trial failure it instead
 * asks the watchdog service, over a pipe, to restart all services. On a valid license it trims
 * registered devices and activated cameras to the channel limit under lockSysMan, deletes the
 * marker and resumes recording. m_bLicenseValid makes the stop and resume requests go out only
 * when the state flips. A worker loop drains the locked queue that PushRequestWait fills, and the
 * DB helpers each wrap a single RequestDBObj query.
 */
using CommonLib;
using CommonLib.Units;
using CommonLib.Control;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        #region Sytem Initialize, Release Function
        /// <summary>
        /// Builds a comma-separated list of drive letters from a combined bit mask. The flags are
        /// tested in fixed order from A to Z, so the letters always come out alphabetically,
        /// whatever order the bits were set in. For example, a mask with only the DRI_A and DRI_C
        /// bits set yields "A, C". A mask with none of the 26 flags yields an empty string.
        /// </summary>
        private string ConvertDriveIndexToDiskNameEx(int driveIndex)
        {
            string strDiskName = "";
            // A drive counts as selected only when every bit of its flag is present in the mask,
            // not just some of them.
            if ((driveIndex & (int)DRIVE_INDEX.DRI_A) == (int)DRIVE_INDEX.DRI_A)
            {
                // An empty result means this is the first letter found, so it is written without a
                // leading separator. Every later letter is prefixed with ", ".
                if (strDiskName == "")
                    strDiskName = "A";
                else
                    strDiskName += ", A";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_B) == (int)DRIVE_INDEX.DRI_B)
            {
                if (strDiskName == "")
                    strDiskName = "B";
                else
                    strDiskName += ", B";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_C) == (int)DRIVE_INDEX.DRI_C)
            {
                if (strDiskName == "")
                    strDiskName = "C";
                else
                    strDiskName += ", C";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_D) == (int)DRIVE_INDEX.DRI_D)
            {
                if (strDiskName == "")
                    strDiskName = "D";
                else
                    strDiskName += ", D";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_E) == (int)DRIVE_INDEX.DRI_E)
            {
                if (strDiskName == "")
                    strDiskName = "E";
                else
                    strDiskName += ", E";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_F) == (int)DRIVE_INDEX.DRI_F)
            {
                if (strDiskName == "")
                    strDiskName = "F";
                else
                    strDiskName += ", F";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_G) == (int)DRIVE_INDEX.DRI_G)
            {
                if (strDiskName == "")
                    strDiskName = "G";
                else
                    strDiskName += ", G";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_H) == (int)DRIVE_INDEX.DRI_H)
            {
                if (strDiskName == "")
                    strDiskName = "H";
                else
                    strDiskName += ", H";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_I) == (int)DRIVE_INDEX.DRI_I)
            {
                if (strDiskName == "")
                    strDiskName = "I";
                else
                    strDiskName += ", I";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_J) == (int)DRIVE_INDEX.DRI_J)
            {
                if (strDiskName == "")
                    strDiskName = "J";
                else
                    strDiskName += ", J";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_K) == (int)DRIVE_INDEX.DRI_K)
            {
                if (strDiskName == "")
                    strDiskName = "K";
                else
                    strDiskName += ", K";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_L) == (int)DRIVE_INDEX.DRI_L)
            {
                if (strDiskName == "")
                    strDiskName = "L";
                else
                    strDiskName += ", L";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_M) == (int)DRIVE_INDEX.DRI_M)
            {
                if (strDiskName == "")
                    strDiskName = "M";
                else
                    strDiskName += ", M";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_N) == (int)DRIVE_INDEX.DRI_N)
            {
                if (strDiskName == "")
                    strDiskName = "N";
                else
                    strDiskName += ", N";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_O) == (int)DRIVE_INDEX.DRI_O)
            {
                if (strDiskName == "")
                    strDiskName = "O";
                else
                    strDiskName += ", O";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_P) == (int)DRIVE_INDEX.DRI_P)
            {
                if (strDiskName == "")
                    strDiskName = "P";
                else
                    strDiskName += ", P";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_Q) == (int)DRIVE_INDEX.DRI_Q)
            {
                if (strDiskName == "")
                    strDiskName = "Q";
                else
                    strDiskName += ", Q";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_R) == (int)DRIVE_INDEX.DRI_R)
            {
                if (strDiskName == "")
                    strDiskName = "R";
                else
                    strDiskName += ", R";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_S) == (int)DRIVE_INDEX.DRI_S)
            {
                if (strDiskName == "")
                    strDiskName = "S";
                else
                    strDiskName += ", S";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_T) == (int)DRIVE_INDEX.DRI_T)
            {
                if (strDiskName == "")
                    strDiskName = "T";
                else
                    strDiskName += ", T";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_U) == (int)DRIVE_INDEX.DRI_U)
            {
                if (strDiskName == "")
                    strDiskName = "U";
                else
                    strDiskName += ", U";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_V) == (int)DRIVE_INDEX.DRI_V)
            {
                if (strDiskName == "")
                    strDiskName = "V";
                else
                    strDiskName += ", V";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_W) == (int)DRIVE_INDEX.DRI_W)
            {
                if (strDiskName == "")
                    strDiskName = "W";
                else
                    strDiskName += ", W";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_X) == (int)DRIVE_INDEX.DRI_X)
            {
                if (strDiskName == "")
                    strDiskName = "X";
                else
                    strDiskName += ", X";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_Y) == (int)DRIVE_INDEX.DRI_Y)
            {
                if (strDiskName == "")
                    strDiskName = "Y";
                else
                    strDiskName += ", Y";
            }
            if ((driveIndex & (int)DRIVE_INDEX.DRI_Z) == (int)DRIVE_INDEX.DRI_Z)
            {
                if (strDiskName == "")
                    strDiskName = "Z";
                else
                    strDiskName += ", Z";
            }
            // Bits outside the 26 drive flags are ignored and add nothing to the returned text.
            return strDiskName;
        }
        /// <summary>
        /// Maps exactly one drive flag to its letter. A combined mask matches no case and returns
        /// an empty string, so callers holding several drives should use
        /// ConvertDriveIndexToDiskNameEx or split the mask with GetDriveIndexParse first.
        /// </summary>
        private string ConvertDriveIndexToDiskName(DRIVE_INDEX driveIndex)
        {
            switch (driveIndex)
            {
                case DRIVE_INDEX.DRI_A: return "A";
                case DRIVE_INDEX.DRI_B: return "B";
                case DRIVE_INDEX.DRI_C: return "C";
                case DRIVE_INDEX.DRI_D: return "D";
                case DRIVE_INDEX.DRI_E: return "E";
                case DRIVE_INDEX.DRI_F: return "F";
                case DRIVE_INDEX.DRI_G: return "G";
                case DRIVE_INDEX.DRI_H: return "H";
                case DRIVE_INDEX.DRI_I: return "I";
                case DRIVE_INDEX.DRI_J: return "J";
                case DRIVE_INDEX.DRI_K: return "K";
                case DRIVE_INDEX.DRI_L: return "L";
                case DRIVE_INDEX.DRI_M: return "M";
                case DRIVE_INDEX.DRI_N: return "N";
                case DRIVE_INDEX.DRI_O: return "O";
                case DRIVE_INDEX.DRI_P: return "P";
                case DRIVE_INDEX.DRI_Q: return "Q";
                case DRIVE_INDEX.DRI_R: return "R";
                case DRIVE_INDEX.DRI_S: return "S";
                case DRIVE_INDEX.DRI_T: return "T";
                case DRIVE_INDEX.DRI_U: return "U";
                case DRIVE_INDEX.DRI_V: return "V";
                case DRIVE_INDEX.DRI_W: return "W";
                case DRIVE_INDEX.DRI_X: return "X";
                case DRIVE_INDEX.DRI_Y: return "Y";
                case DRIVE_INDEX.DRI_Z: return "Z";
                default: return "";
            }
        }
        /// <summary>
        /// Splits a combined drive mask into its single-flag members, ordered by increasing bit
        /// value starting at DRI_A. DRI_NONE returns an empty list.
        /// </summary>
        private List<DRIVE_INDEX> GetDriveIndexParse(DRIVE_INDEX mergeDriveIndexs)
        {
            List<DRIVE_INDEX> parseDrives = new List<DRIVE_INDEX>();
            DRIVE_INDEX driveIndex = DRIVE_INDEX.DRI_A;
            // The loop ends only once every bit has been cleared from the working copy. Each found
            // flag is removed from it, so the number of passes depends on the highest set bit.
            while (mergeDriveIndexs != DRIVE_INDEX.DRI_NONE)
            {
                if ((mergeDriveIndexs & driveIndex) == driveIndex)
                {
                    parseDrives.Add(driveIndex);
                    mergeDriveIndexs &= ~driveIndex;
                }
                // Doubling the value moves the probe to the next higher bit, so the candidates are
                // DRI_A, then DRI_A shifted by one, and so on.
                driveIndex = (DRIVE_INDEX)((int)driveIndex << 1);
            }
            return parseDrives;
        }
        /// <summary>
        /// The database reset runs in two steps. Because &amp;&amp; short-circuits, InitializeDB is
        /// not attempted when DeleteAllFromDB fails, and either failure is reported as FAIL.
        /// </summary>
        private RET_TYPE Initialize(RequestObj reqObj)
        {
            #region DB Initialize
            if (DeleteAllFromDB() == RET_TYPE.SUCCESS && InitializeDB() == RET_TYPE.SUCCESS)
                return RET_TYPE.SUCCESS;
            else
                return RET_TYPE.FAIL;
            #endregion
        }

        /// <summary>
        /// Sends one DELETE_ALL query through RequestToDB and reduces its outcome to SUCCESS or
        /// FAIL.
        /// </summary>
        private RET_TYPE DeleteAllFromDB()
        {
            RequestDBObj reqDB = new RequestDBObj();
            reqDB.m_nQryMode = QUERY_MODE.DELETE_ALL;
            if (RequestToDB(reqDB) == RET_TYPE.SUCCESS)
                return RET_TYPE.SUCCESS;
            else
                return RET_TYPE.FAIL;
        }
        /// <summary>
        /// Sends one INIT_DB query. Initialize calls it only after the delete-all query has
        /// succeeded.
        /// </summary>
        private RET_TYPE InitializeDB()
        {
            RequestDBObj reqDB = new RequestDBObj();
            reqDB.m_nQryMode = QUERY_MODE.INIT_DB;
            if (RequestToDB(reqDB) == RET_TYPE.SUCCESS)
                return RET_TYPE.SUCCESS;
            else
                return RET_TYPE.FAIL;
        }
        /// <summary>
        /// Asks the license manager to start a license check and returns the reported channel count
        /// through the ref parameter.
        /// </summary>
        private RET_TYPE CheckLicense(ref int channel)
        {
            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = REQ_TYPE.CHECK_LICENSE_START;
            RET_TYPE result = RET_TYPE.SUCCESS;

            // The requestor entry, made of this manager's type and a fresh sequence ID, is pushed
            // onto the request before it is sent.
            reqObj.PushRequestor(m_MstrSysManager.ManType, m_MstrSysManager.GetNextSeqID());
            if (m_ILicenseMan.Request(reqObj) != (int)RET_TYPE.SUCCESS)
            {
                OutputDebugString(LOG_TYPE.LOG_ERROR, "CheckLicense", "Fail to request to license manager!", null);
                result = RET_TYPE.FAIL;
            }
            // The channel is copied from m_nParam2 even when the request failed. The caller should
            // look at the returned RET_TYPE before trusting the value.
            channel = reqObj.m_nParam2;

            return result;
        }
        #endregion

        #region Event Handling Function
        /// <summary>
        /// Handles the license manager's state events. The first data item must be a License
        /// object, and anything else yields FAIL. Commands other than LICENSE_INVALID and
        /// LICENSE_VALID fall through and return SUCCESS without acting.
        /// </summary>
        private RET_TYPE OnEventLicense(EventObj evtObj)
        {
            CommonLib.Control.License license = evtObj.m_lstData[0] as CommonLib.Control.License;
            if (license == null)
                return RET_TYPE.FAIL;

            if (evtObj.m_nCommand == EVENT_TYPE.LICENSE_INVALID)
            {
                OutputDebugString(LOG_TYPE.LOG_INFO, "OnEventLicense",
                    string.Format("evt[LICENSE_INVALID] licenseType[{0}]", license.m_nLicenseType), null);

                // write file (%SystemDrive%\licencing_inactivated.log)
                string logFile = Environment.GetEnvironmentVariable("SystemDrive") + "\\licencing_inactivated.log";
                // The marker file is created empty and its writer closed at once, so only its
                // existence carries meaning. The LICENSE_VALID branch deletes the same path.
                if (!File.Exists(logFile))
                {
                    StreamWriter sw = File.CreateText(logFile);
                    sw.Close();
                }

                // check m_bLicenseValid
                if (m_bLicenseValid)
                {
                    // Clear m_bLicenseValid Flag
                    m_bLicenseValid = false;

                    // The flag is cleared before the status event goes out. If sending fails, the
                    // method returns FAIL with the flag already false, so a repeated invalid event
                    // will not send the stop requests again.
                    if (SendObjectEvent(null, EVENT_TYPE.LICENSE_INVALID, 0, SUB_EVENT_TYPE.STATUS) != RET_TYPE.SUCCESS)
                        return RET_TYPE.FAIL;

                    #region LICENSE NOT FAILURE
                    // Stop Recording
                    if (license.m_nLicenseType != LICENSE_TYPE.TRIAL_FAILURE)
                    {
                        // GetUnitListFromObjlist - StorageServer
                        List<Unit> storageList = new List<Unit>();
                        // GetUnitListFromObjlist appends storage units to the passed list, which
                        // starts empty here.
                        GetUnitListFromObjlist(ref storageList, UNIT_TYPE.STORAGE);

                        // Each storage receives its own STOP_RECORDING request. The first failed
                        // remoting call returns FAIL, and the storages after it in the list are
                        // not asked to stop.
                        foreach (StorageServer storageServer in storageList)
                        {
                            // prepare requestObj
                            RequestObj reqObj = new RequestObj();
                            reqObj.m_nCommand = REQ_TYPE.STOP_RECORDING;
                            reqObj.m_nStorageUID = storageServer.m_nUID;

                            // RequestToRemoting
                            if (RequestToRemoting(reqObj) != RET_TYPE.SUCCESS)
                                return RET_TYPE.FAIL;
                        }
                    }
                    #endregion
                }

                // Finally TRIAL_FAILURE
                if (license.m_nLicenseType == LICENSE_TYPE.TRIAL_FAILURE)
                    RequestRestartServices();
            }
            else if (evtObj.m_nCommand == EVENT_TYPE.LICENSE_VALID)
            {
                // The master and the local storage are both read from the object list. Only the
                // storage is checked for null before use.
                MasterServer currMaster = GetMasterServerFromObjlist();
                StorageServer currStorage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;

                OutputDebugString(LOG_TYPE.LOG_INFO,
                    "OnEventLicense", string.Format("evt[LICENSE_VALID] channel[{0}] licenseType[{1}] keyInfo[{2}]",
                    license.m_nChannel,
                    license.m_nLicenseType,
                    license.m_strKeyID), null);

                // Without the local storage there is nowhere to record the license key, so the
                // event fails before any limit is applied or the marker file is touched.
                if (currStorage == null)
                {
                    OutputDebugString(LOG_TYPE.LOG_INFO, "OnEventLicense",
                        string.Format("StorageServer Not Found. Return Fail"), null);
                    return RET_TYPE.FAIL;
                }

                // nLicenseChannel is the value passed to LimiteMaxChannel. It can differ from
                // license.m_nChannel only in the ZERO_OPEN case below.
                int nLicenseChannel = license.m_nChannel;

                // Zero Client Mode.
                if (nLicenseChannel == (int)LICENSE_TYPE.ZERO_OPEN)
                {
                    // When the licensed channel equals the ZERO_OPEN value, the limit passed on is
                    // the negated number. The m_nMaxDeviceCount assignment below still stores the
                    // unnegated license.m_nChannel as the maximum device count.
                    nLicenseChannel *= -1;
                }

                // Trimming devices and cameras changes the shared object list, so it runs under
                // lockSysMan.
                lock (lockSysMan)
                {
                    LimiteMaxChannel(nLicenseChannel);
                }
                // The master's registration info and the storage's key info are updated after the
                // trimming, and outside the lock.
                currMaster.m_regInfo.m_nMaxDeviceCount = license.m_nChannel;
                currStorage.m_strLicenseKeyInfo = license.m_strKeyID;

                #region Delete Log File
                string logFile = Environment.GetEnvironmentVariable("SystemDrive") + "\\licencing_inactivated.log";
                // The marker file is removed on every valid event, even when the license was
                // already marked valid.
                if (File.Exists(logFile))
                    File.Delete(logFile);
                #endregion

                // Recording is resumed only when moving from invalid to valid, so repeated
                // LICENSE_VALID events just refresh the limits and key info.
                if (!m_bLicenseValid)
                {
                    #region Set Flag
                    m_bLicenseValid = true;
                    #endregion

                    #region Resume Recording
                    // GetUnitListFromObjlist
                    List<Unit> storageList = new List<Unit>();
                    GetUnitListFromObjlist(ref storageList, UNIT_TYPE.STORAGE);

                    // As with stopping, the first storage whose RESUME_RECORDING request fails
                    // ends the loop with FAIL. m_bLicenseValid stays true in that case.
                    foreach (StorageServer storageServer in storageList)
                    {
                        // prepare requestObj
                        RequestObj reqObj = new RequestObj();
                        reqObj.m_nCommand = REQ_TYPE.RESUME_RECORDING;
                        reqObj.m_nStorageUID = storageServer.m_nUID;

                        // RequestToRemoting
                        if (RequestToRemoting(reqObj) != RET_TYPE.SUCCESS)
                            return RET_TYPE.FAIL;
                    }
                    #endregion
                }
            }
            return RET_TYPE.SUCCESS;
        }
        /// <summary>
        /// Asks the watchdog service to restart all services by sending it a heartbeat object with
        /// the restart flag set. The method returns nothing: send errors and exceptions are only
        /// logged, so the caller cannot tell whether the request arrived.
        /// </summary>
        private void RequestRestartServices()
        {
            NVRUtil.OutputDebugString(LOG_TYPE.LOG_INFO, "RequestRestartServices", "Send [Restart Services] Request To Watchdog service");

            try
            {
                // The heartbeat carries the current tick count together with DoRestartAllService
                // set to true.
                MasterHeartBeatUnit heartBeatUnit = new MasterHeartBeatUnit();
                heartBeatUnit.time = GetTickCount();
                heartBeatUnit.DoRestartAllService = true;

                // The object is serialized with the pipe library's ObjectManager and sent to the
                // pipe named "WatchDog" as raw bytes.
                byte[] hb = PipeUtility.ObjectManager.ObjectToBytes(heartBeatUnit);
                PipeErrCode result = NiwPipe.Send("WatchDog", hb);
                if (result != PipeErrCode.SUCCESS)
                {
                    NVRUtil.OutputDebugString(LOG_TYPE.LOG_ERROR, "RequestRestartServices",
                        string.Format("Send Faild - [{0}]", result));
                    return;
                }

                NVRUtil.OutputDebugString(LOG_TYPE.LOG_INFO, "RequestRestartServices", "Success to Send [Restart Services]");
            }
            catch (Exception exp)
            {
                NVRUtil.OutputDebugString(2, "RequestRestartServices",
                    string.Format("Send Faild - {0}", exp.ToString()));
                return;
            }
        }

        /// <summary>
        /// Applies a channel limit in two steps. Surplus registered devices are deleted first, then
        /// the remaining cameras' activation indices are checked against the same limit.
        /// </summary>
        private void LimiteMaxChannel(int maxChannel, bool bImport = false)
        {
            LimiteRegisteredDeviceCount(maxChannel, bImport);
            LimiteActivatedCameraInfo(maxChannel, bImport);
        }

        /// <summary>
        /// Deletes registered devices until their number is no more than maxChannel. Devices that
        /// have no activated camera go first, searched from the end of the list. After that,
        /// devices are removed by camera activation order, highest first. bImport selects the
        /// delete path: false sends DELETE_UNIT to the device's parent storage, while true deletes
        /// the device family straight from the DB and the object list.
        /// </summary>
        private void LimiteRegisteredDeviceCount(int maxChannel, bool bImport)
        {
            List<Unit> activeDeviceList = new List<Unit>();
            // The devices of all five device types share one list, in the order the calls append
            // them, and all of them count toward the channel limit.
            GetUnitListFromObjlist(ref activeDeviceList, UNIT_TYPE.ENCODER);
            GetUnitListFromObjlist(ref activeDeviceList, UNIT_TYPE.CAMERA_MEDIASERVER);
            GetUnitListFromObjlist(ref activeDeviceList, UNIT_TYPE.CAMERA_AXIS);
            GetUnitListFromObjlist(ref activeDeviceList, UNIT_TYPE.CAMERA_ONVIF);
            GetUnitListFromObjlist(ref activeDeviceList, UNIT_TYPE.CAMERA_RTSP_URI);

            // Example: with 5 devices and maxChannel 3, removeCount starts at 2 and at most two
            // devices are deleted.
            int currChannelCount = activeDeviceList.Count;
            Device tmpDev;

            #region Channel Count Limite
            // OUT-OF-MAX
            if (currChannelCount > maxChannel)
            {
                int removeCount = currChannelCount - maxChannel;

                #region Remove INACTIVE DEVICE
                // The backward loop lets RemoveAt(i) shrink the list without shifting the indices
                // that are still to be visited.
                for (int i = currChannelCount - 1; i > -1; i--)
                {
                    tmpDev = activeDeviceList[i] as Device;
                    if (tmpDev == null)
                        continue;
                    // Devices that still have at least one activated camera are kept in this pass
                    // and are left to the activation-order pass below.
                    if (tmpDev.m_nActivateCameraCount >= 1)
                        continue;

                    // DELTE Device - Local Imported or DB
                    if (!bImport)
                    {
                        // Normal Import
                        RequestObj reqObj = new RequestObj();
                        // The delete request is addressed to the device's parent storage through
                        // m_nParentPID and carries the device itself as its only data item.
                        reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                        reqObj.m_nCommand = REQ_TYPE.REQUEST_COMMAND;
                        reqObj.m_nSubCommand = SUB_REQ_TYPE.DELETE_UNIT;
                        reqObj.m_nStorageUID = tmpDev.m_nParentPID;

                        reqObj.m_lstData.Clear();
                        reqObj.m_lstData.Add(tmpDev);

                        // Trial Version : REQ to Storage
                        if (RequestToRemoting(reqObj) != RET_TYPE.SUCCESS)
                        {
                            // If the storage cannot be reached, DeleteUnitFamilyWithResponse is
                            // used on the same request and unit instead.
                            Unit delUnit = tmpDev;
                            DeleteUnitFamilyWithResponse(reqObj, ref delUnit);
                        }
                    }
                    else
                    {
                        // Trial Version : Local Service
                        DeleteDeviceFamilyFromDB(tmpDev);
                        // In the bImport path the device family is removed from the DB first, then
                        // from the in-memory object list.
                        DeleteDeviceFamilyFromObjlist(tmpDev);
                        OutputDebugString(LOG_TYPE.LOG_TRACE, null, string.Format(
                            "@@@@@ LimiteRegisteredDeviceCount - Delete device family  name[{0}] UID[{1}]",
                            tmpDev.m_strName, tmpDev.m_nUID), null);
                    }

                    // Decrease curr Channel Count and activeDeviceList
                    activeDeviceList.RemoveAt(i);
                    // The pass stops as soon as enough devices have been deleted, so inactive
                    // devices nearer the start of the list can survive.
                    removeCount--;

                    if (removeCount == 0)
                    {
                        break;
                    }
                }
                #endregion

                #region BigIndex Remove
                // Runs only when deleting inactive devices did not bring the count down to the
                // limit.
                if (removeCount > 0)
                {
                    // Slot i holds, for device i in the remaining list, the lowest activation
                    // index among its activated cameras.
                    int[] camSortIndexArray = new int[activeDeviceList.Count];
                    Camera tmpCam;

                    #region Find Camera-SortIndex
                    for (int i = 0; i < activeDeviceList.Count; i++)
                    {
                        List<Unit> familyList = new List<Unit>();
                        // Each device's family is narrowed to its activated cameras by removing,
                        // from the back, every member that is not a camera or whose m_bActivated
                        // is 0.
                        GetDeviceFamilyFromObjlist(ref familyList, activeDeviceList[i].m_nUID);

                        for (int j = familyList.Count - 1; j > -1; j--)
                        {
                            if (familyList[j].m_nType != UNIT_TYPE.CAMERA ||
                                (familyList[j].m_nType == UNIT_TYPE.CAMERA && ((Camera)familyList[j]).m_bActivated == 0))
                            {
                                familyList.RemoveAt(j);
                            }
                        }

                        // Sorting by activation index ascending puts the earliest-activated camera
                        // first, and that camera's index stands for the whole device.
                        familyList.Sort(new Comparison<Unit>(CompareCameraByActivationIndex));
                        tmpCam = familyList[0] as Camera;
                        if(tmpCam != null)
                            camSortIndexArray[i] = tmpCam.m_nActivationIndex;
                    }
                    #endregion

                    #region Big Index Remove
                    // Each round deletes the device whose earliest activation index is the
                    // highest. Example: values [3, 1, 4, 2] with removeCount 2 delete device 2
                    // (value 4), then device 0 (value 3). On a tie, the lowest position wins.
                    for (; removeCount > 0; removeCount--)
                    {
                        int removeIndex = -1;
                        int maxSortIndex = camSortIndexArray.Max();

                        // Seek Max Camera Activation Index : max => removeIndex
                        for (int j = 0; j < camSortIndexArray.Length; j++)
                        {
                            if (camSortIndexArray[j] == maxSortIndex)
                            {
                                removeIndex = j;
                                break;
                            }
                        }

                        // activeDeviceList is not shortened in this pass, so positions in
                        // camSortIndexArray still line up with the list.
                        tmpDev = activeDeviceList[removeIndex] as Device;
                        if (tmpDev != null)
                        {
                            if (!bImport)
                            {
                                // Normal Import
                                RequestObj reqObj = new RequestObj();
                                reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                                reqObj.m_nCommand = REQ_TYPE.REQUEST_COMMAND;
                                reqObj.m_nSubCommand = SUB_REQ_TYPE.DELETE_UNIT;
                                reqObj.m_nStorageUID = tmpDev.m_nParentPID;

                                reqObj.m_lstData.Clear();
                                reqObj.m_lstData.Add(tmpDev);

                                // Trial Version : Local Storage
                                if (RequestToRemoting(reqObj) != RET_TYPE.SUCCESS)
                                {
                                    Unit delUnit = tmpDev;
                                    DeleteUnitFamilyWithResponse(reqObj, ref delUnit);
                                }
                            }
                            else
                            {
                                // Trial Version : Local Service
                                DeleteDeviceFamilyFromDB(tmpDev);
                                DeleteDeviceFamilyFromObjlist(tmpDev);
                                OutputDebugString(LOG_TYPE.LOG_TRACE, null, string.Format(
                                    "@@@@@ LimiteRegisteredDeviceCount - Delete device family  name[{0}] UID[{1}]",
                                    tmpDev.m_strName, tmpDev.m_nUID), null);
                            }
                        }

                        // Skip removeIndex
                        camSortIndexArray[removeIndex] = -1;
                    }
                    #endregion
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Comparison used to sort a device's cameras. Nulls sort before non-null entries, and two
        /// cameras are ordered by m_nActivationIndex ascending. Non-null arguments are cast to
        /// Camera, so only cameras may be passed in.
        /// </summary>
        private static int CompareCameraByActivationIndex(BaseObj x, BaseObj y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (y == null)
                    return 1;
                else
                {
                    int resultStorageUID = ((Camera)x).m_nActivationIndex.CompareTo(((Camera)y).m_nActivationIndex);
                    if (resultStorageUID != 0)
                        return resultStorageUID;

                    return ((Camera)x).m_nActivationIndex.CompareTo(((Camera)y).m_nActivationIndex);
                }
            }
        }

        /// <summary>
        /// Renumbers camera activation when any camera's activation index exceeds maxChannel, then
        /// refreshes pre-recording times and tells the local storage about any changes. Nothing is
        /// done without a local storage unit.
        /// </summary>
        private void LimiteActivatedCameraInfo(int maxChannel, bool bImport)
        {
            List<Unit> activeCameraList = new List<Unit>();
            GetUnitListFromObjlist(ref activeCameraList, UNIT_TYPE.CAMERA);

            // StorageServer
            StorageServer currStorage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (currStorage == null)
                return;

            bool bChanged = false;

            #region Check Down-Change
            bool bDownChange = false;
            // One camera with an index above the limit is enough to trigger a full renumbering.
            for (int i = activeCameraList.Count - 1; i >= 0; i--)
            {
                Camera activeCamera = activeCameraList[i] as Camera;
                if (activeCamera == null)
                    continue;

                if (activeCamera.m_nActivationIndex > maxChannel)
                {
                    bDownChange = true;
                    break;
                }
            }
            #endregion

            #region Camera-Reorder
            if (bDownChange)
            {
                // The sort orders cameras by UID ascending, with nulls first, and the new
                // activation indices follow this order.
                activeCameraList.Sort(delegate(Unit unit1, Unit unit2)
                {
                    if ((unit1 == null) && (unit2 == null))
                        return 0;
                    else if (unit1 == null)
                        return -1;
                    else if (unit2 == null)
                        return 1;
                    else
                        return unit1.m_nUID.CompareTo(unit2.m_nUID);
                });

                // reset ActivatedCamUID
                Array.Clear(currStorage.m_arrActivatedCamUID, 0, 512);

                // Example: cameras with UIDs 30, 10 and 20 get indices 1, 2 and 3 in UID order
                // (10, 20, 30), and their UIDs are written into array slots 0, 1 and 2.
                bChanged = true;
                for (int i = 0; i < activeCameraList.Count; i++)
                {
                    // ActivationIndex is one's base - 0 means non-active
                    Camera tmpCam = activeCameraList[i] as Camera;
                    if (tmpCam != null)
                    {
                        // Slot i of m_arrActivatedCamUID holds the camera with activation index i
                        // + 1, which keeps the array consistent with the one-based indices.
                        tmpCam.m_nActivationIndex = i + 1;
                        currStorage.m_arrActivatedCamUID[i] = tmpCam.m_nUID;
                        OutputDebugString(LOG_TYPE.LOG_TRACE, "LimiteActivatedCameraInfo",
                            string.Format("$$$$$$ Activate index[{0}] camera UID[{1}] $$$$$",
                            tmpCam.m_nActivationIndex - 1, tmpCam.m_nUID), null);

                        // Each renumbered camera is saved and announced on its own. If one update
                        // fails, the method returns at once, without sending the storage event or
                        // the pre-recording update.
                        if (UpdateSimpleUnitWithEvent(tmpCam) != RET_TYPE.SUCCESS)
                            return;
                    }
                }
            }
            #endregion

            #region Camera-Pre Recording time
            // Get Storage UID
            bool bPreChanged = UpdateCameraPreRecordingTime(currStorage.m_nUID);

            // Storage listeners are told once, with STORAGE_RECORD_UPDATE, and only after every
            // camera has been renumbered. The event type is also stored on the storage object that
            // is sent.
            if (bChanged)
            {
                #region SEND EVENT
                currStorage.m_nEventType = EVENT_TYPE.STORAGE_RECORD_UPDATE;
                if (SendObjectEvent(
                    currStorage, EVENT_TYPE.STORAGE_RECORD_UPDATE, 0, SUB_EVENT_TYPE.STORAGE_RECORD_UNIT_UPDATE)
                    != RET_TYPE.SUCCESS)
                    return;
                #endregion
            }

            // The maximum pre-recording time is pushed to the storage only when
            // UpdateCameraPreRecordingTime reports a change. A failed storage event above skips
            // this step.
            if (bPreChanged)
            {
                UpdateStorageMaxPreRecTimeToStorage(currStorage);
            }
            #endregion
        }

        /// <summary> SetTrialVersion - Trial Version
        /// ** license == 0 and device registered - license's keyInfo is empty so can't receive key invalid event.
        ///     so we must be send set trial version to local storage server. but In default value of tiral version is setting enable overwrite.
        /// </summary>
        private RET_TYPE SetTrialVersion()
        {
            // The recording settings are changed on the local storage unit held in the object
            // list, and those same settings are then sent out.
            StorageServer currStorage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (currStorage == null)
                return RET_TYPE.FAIL;

            // Both automatic file removal and overwrite are turned off before the settings are
            // sent.
            currStorage.m_RecordInfo.m_nUseAutoRemoveFile = (int)USE_TYPE.USE_DISABLE;
            currStorage.m_RecordInfo.m_nUseOverwrite = (int)USE_TYPE.USE_DISABLE;

            RequestObj reqObj = new RequestObj();
            // The record info travels as the only data item of a SET_SEARCH request with the
            // ROUNDABOUT_SEARCH_CONDITION subcommand, addressed to the local storage's UID.
            reqObj.m_nCommand = REQ_TYPE.SET_SEARCH;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.ROUNDABOUT_SEARCH_CONDITION;
            reqObj.m_nStorageUID = currStorage.m_nUID;
            reqObj.m_lstData.Add(currStorage.m_RecordInfo);

            OutputDebugString(LOG_TYPE.LOG_TRACE, null, string.Format(
                "@@@@@ SetTrialVersion m_nUseOverwrite[{0}] @@@@@", currStorage.m_RecordInfo.m_nUseOverwrite), null);
            // If the send fails, the in-memory changes above are kept, but the method reports
            // FAIL.
            if (RequestToRemoting(reqObj) != RET_TYPE.SUCCESS)
                return RET_TYPE.FAIL;

            return RET_TYPE.SUCCESS;
        }
        #endregion

        #region Event / Request Handling Functions
        /// <summary>
        /// Runs when a storage service reports that it has started. It sends that storage the
        /// current unit list and then connects the devices. A failure at either step returns FAIL,
        /// and devices are connected only after the unit list was sent.
        /// </summary>
        private RET_TYPE OnStorageServiceStart(RequestObj resObj)
        {
            // A bare Unit carrying only the storage UID is enough to address
            // SendUnitListInfoToStorage.
            Unit storageUnit = new Unit();
            storageUnit.m_nUID = resObj.m_nStorageUID;

            // Send UnitList to started storage
            if (SendUnitListInfoToStorage(storageUnit, /*bResetAlarm*/false) != RET_TYPE.SUCCESS)
                return RET_TYPE.FAIL;

            // Local Storage will be conntected when received 'DEVICE_SYSTEM_SET_UPDATE' event from Local Storage
            if (ConnectToDevices(resObj.m_nStorageUID) != RET_TYPE.SUCCESS)
                return RET_TYPE.FAIL;

            return RET_TYPE.SUCCESS;
        }

        /// <summary> ThreadTask
        /// ** 내부적으로 요청이 발생하는 경우에 데드락을 피하기 위해,
        /// 대기열(m_queRequestWait)에 넣어주고, 쓰레드 CPU 보호 및 대기열 처리를 위해
        /// m_hRequestWaitEvent를 사용
        /// </summary>
        private void ProcRequestWait()
        {
            while (m_bRequestWaitThread)
            {
                // The one-second timeout makes the loop check m_bRequestWaitThread again even when
                // nothing signals the event.
                m_hRequestWaitEvent.WaitOne(1000);

                RequestObj reqObj = null;
                try
                {
                    // Only the dequeue happens under the queue lock. The request is handled after
                    // the lock is released, so handling code can call PushRequestWait again.
                    Monitor.Enter(m_queRequestWait);
                    if (m_queRequestWait.Count > 0)
                    {
                        // At most one request is taken per pass. Any others wait for the next
                        // signal or for the timeout.
                        reqObj = m_queRequestWait.Dequeue();
                    }
                }
                catch (Exception exp)
                {
                    NVRUtil.OutputDebugString(2, this,
                        string.Format("[EXCEPTION] MstrSystemMan::ProcRequestWait() - {0}", exp.ToString()));
                }
                finally
                {
                    Monitor.Exit(m_queRequestWait);
                }

                #region Exception Check
                if (reqObj == null)
                    continue;
                #endregion

                #region Do Request
                // Only SYSTEM_INITIALIZE_END is acted on. Any other command is dequeued and
                // dropped.
                switch (reqObj.m_nCommand)
                {
                    case REQ_TYPE.SYSTEM_INITIALIZE_END:
                        SystemInitEx(reqObj);
                        break;
                }
                #endregion
            }
        }

        /// <summary>
        /// Adds a request to the wait queue for ProcRequestWait and wakes it. The result is FAIL
        /// only if the enqueue throws.
        /// </summary>
        private RET_TYPE PushRequestWait(RequestObj reqObj)
        {
            RET_TYPE ret = RET_TYPE.SUCCESS;

            try
            {
                Monitor.Enter(m_queRequestWait);
                m_queRequestWait.Enqueue(reqObj);
            }
            catch (Exception exp)
            {
                ret = RET_TYPE.FAIL;
                NVRUtil.OutputDebugString(2, this,
                    string.Format("[EXCEPTION]MstrSystemMan::PushRequestWait() - CMD[{0}] SUB[{1}] {2}",
                    reqObj.m_nCommand, reqObj.m_nSubCommand, exp.ToString()));
            }
            finally
            {
                Monitor.Exit(m_queRequestWait);
                // The event is set in the finally block, so the worker is woken even when the
                // enqueue failed.
                m_hRequestWaitEvent.Set();
            }

            return ret;
        }
        #endregion

        #region Request to DB, Remoting Module Function
        /// <summary>
        /// Reads units from the DB through a query chosen by type. Only UNIT_TYPE.MASTER is mapped,
        /// to GET_UNIT_LIST_ALL, and every other type returns FAIL without querying.
        /// </summary>
        private RET_TYPE GetUnitListFromDB(ref List<BaseObj> aUnit, UNIT_TYPE type)
        {
            RequestDBObj reqDB = new RequestDBObj();
            switch (type)
            {
                case UNIT_TYPE.MASTER:
                    {
                        reqDB.m_nQryMode = QUERY_MODE.GET_UNIT_LIST_ALL;
                    }
                    break;
                default:
                    {
                        return RET_TYPE.FAIL;
                    }
            }

            if (RequestToDB(reqDB) == RET_TYPE.SUCCESS)
            {
                // On success aUnit is replaced by the query's result list, and any list the caller
                // passed in is discarded.
                aUnit = reqDB.m_lstData;
                return RET_TYPE.SUCCESS;
            }
            else
                return RET_TYPE.FAIL;
        }
        /// <summary>
        /// Fetches the disk list for one storage, which serves as the query object. aDisk is
        /// replaced only when the query succeeds.
        /// </summary>
        private RET_TYPE GetDiskInfoFromDB(ref List<BaseObj> aDisk, StorageServer storage)
        {
            RequestDBObj reqDB = new RequestDBObj();
            reqDB.m_nQryMode = QUERY_MODE.GET_DISKLIST;
            reqDB.m_qryObj = storage;

            if (RequestToDB(reqDB) == RET_TYPE.SUCCESS)
            {
                aDisk = reqDB.m_lstData;
                return RET_TYPE.SUCCESS;
            }
            else
                return RET_TYPE.FAIL;
        }

        /// <summary>
        /// Creates a unit in the DB, choosing the create query from the unit's type. Types not
        /// listed return FAIL without contacting the DB.
        /// </summary>
        private RET_TYPE CreateUnitToDB(ref Unit unit)
        {
            RequestDBObj reqDB = new RequestDBObj();
            switch (unit.m_nType)
            {
                case UNIT_TYPE.MASTER:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_MASTER;
                    break;
                case UNIT_TYPE.STORAGE:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_STORAGE;
                    break;
                // All device types, including DEVICE_TEMP, share the single CREATE_DEVICE query.
                case UNIT_TYPE.ENCODER:
                case UNIT_TYPE.DEVICE_TEMP:
                case UNIT_TYPE.CAMERA_AXIS:
                case UNIT_TYPE.CAMERA_MEDIASERVER:
                case UNIT_TYPE.CAMERA_ONVIF:
                case UNIT_TYPE.CAMERA_RTSP_URI:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_DEVICE;
                    break;
                case UNIT_TYPE.CAMERA:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_CAMERA;
                    break;
                // Video, alarm inputs and outputs, and I/O ports are all stored through the same
                // CREATE_IO query.
                case UNIT_TYPE.VIDEO:
                case UNIT_TYPE.ALARM_IN:
                case UNIT_TYPE.ALARM_OUT:
                case UNIT_TYPE.IO_PORT:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_IO;
                    break;
                case UNIT_TYPE.IO_BOARD:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_IO_BOARD;
                    break;
                case UNIT_TYPE.AUDIO:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_AUDIO;
                    break;
                case UNIT_TYPE.PTZDEVICE:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_PTZ;
                    break;
                case UNIT_TYPE.TAGGING:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_TAGGING;
                    break;
                case UNIT_TYPE.EVENTRULE:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_EVENTRULE;
                    break;
                case UNIT_TYPE.ACTION:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_ACTION;
                    break;
                case UNIT_TYPE.NVR_USER:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_NVR_USER;
                    break;
                case UNIT_TYPE.NVR_USER_GROUP:
                    reqDB.m_nQryMode = QUERY_MODE.CREATE_NIV_USER_GROUP;
                    break;
                // Schedules, holidays and archiving items use the generic INSERT_UNIT query
                // instead of a type-specific one.
                case UNIT_TYPE.SCHEDULE:
                case UNIT_TYPE.HOLIDAY:
                case UNIT_TYPE.ARCHIVING_SCHEDULE:
                case UNIT_TYPE.ARCHIVING_TASK:
                    reqDB.m_nQryMode = QUERY_MODE.INSERT_UNIT;
                    break;
                default:
                    return RET_TYPE.FAIL;
            }

            // The unit itself is passed as the query object, and the result is reduced to SUCCESS
            // or FAIL.
            reqDB.m_qryObj = unit;
            if (RequestToDB(reqDB) == RET_TYPE.SUCCESS)
                return RET_TYPE.SUCCESS;
            else
                return RET_TYPE.FAIL;
        }
        #endregion
    }
}
