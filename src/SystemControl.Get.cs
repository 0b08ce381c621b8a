/*
 * Answers "get" requests for the system control engine and handles the storage replies they
 * trigger, along with helpers for disk channel counts, SCSI drive detection and archiving schedule
 * updates. GetUnit routes each request by sub-command. Some requests are answered at once from the
 * in-memory object list and marked as synchronous responses. Others are filled with a copy of a
 * storage server and forwarded through RequestToRemoting, and their replies come back through
 * OnGetUnit. OnGetDiskInfo merges those replies into a copy of the local storage server under
 * lockStorageServer, writes it to the DB and then the object list, and may broadcast a disk-list
 * event. UpdateArchivingSchedule matches a requested schedule's task list against the stored one,
 * saves the schedule, then resends it to every storage unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Management;
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using MSLib;
using MSLib.MSInfo;
using CommonUtil;
using PipLibrary;
using System.Collections.Concurrent;

namespace DllMstrSysMan	// main data control & logical engine
{
    internal partial class SystemControl
    {
        #region GET, SET, UPDATE
        /// <summary>
        /// Returns true when a logical drive whose first letter matches driveName sits on a
        /// physical disk that WMI reports with InterfaceType "SCSI". It joins three WMI sets
        /// through the partition path. Any exception, including an empty driveName failing in
        /// Substring, is logged and gives false.
        /// </summary>
        private bool IsSCSIDisk( string driveName )
        {
            bool bIsSCSI = false;
            ManagementClass querySearcher = null;
            ManagementObjectCollection queryCollection = null;
            ManagementClass querySearcher2 = null;
            ManagementObjectCollection queryCollection2 = null;
            try
            {
                System.Management.ManagementScope scope = new System.Management.ManagementScope(@"\\" + System.Environment.MachineName + @"\root\cimv2");

                // A failure to reach the WMI namespace throws here, so the method logs it and
                // returns false.
                scope.Connect();

                // Only the keys are used, as a set of SCSI disk DeviceIds. The inner dictionaries
                // stay empty, and a repeated DeviceId is skipped instead of throwing on Add.
                Dictionary<string, Dictionary<string, string>> dicSCSIDisk = new Dictionary<string, Dictionary<string, string>>();
                // 1. Disk list that connected with SCSI interface
                using (ManagementClass systemDisk = new ManagementClass("Win32_Diskdrive"))
                {
                    using (ManagementObjectCollection disks = systemDisk.GetInstances())
                    {
                        foreach (ManagementObject diskDrive in disks)
                        {
                            if (diskDrive != null && (diskDrive["InterfaceType"].ToString() == "SCSI"))
                            {
                                if (!dicSCSIDisk.ContainsKey((string)diskDrive["DeviceId"]))
                                {
                                    dicSCSIDisk.Add((string)diskDrive["DeviceId"], new Dictionary<string, string>());
                                    continue;	//add
                                }
                            }

                        }
                    }
                }
                
                // 2. Classes that relate Disk and Partition
                Dictionary<string, ManagementObject> dicDiskDrivePartition = new Dictionary<string, ManagementObject>();
                // Maps each partition path (Dependent) to a ManagementObject bound to its physical
                // disk path (Antecedent). If a partition appears twice, the first link wins.
                querySearcher = new ManagementClass("Win32_DiskDriveToDiskPartition");
                queryCollection = querySearcher.GetInstances();
                foreach (ManagementObject disk in queryCollection)
                {
                    if (!dicDiskDrivePartition.ContainsKey((string)disk["Dependent"]))
                    {
                        ManagementObject mobj = new ManagementObject((string)disk["Antecedent"]);
                        dicDiskDrivePartition.Add((string)disk["Dependent"], mobj);
                    }
                }
                // 3. Classes that relate Logical Disk and Partition
                Dictionary<string, ManagementObject> dicLogicalDiskPartition = new Dictionary<string, ManagementObject>();
                // Uses the reverse direction to the previous step: the partition path (Antecedent)
                // maps to its logical disk (Dependent). Both dictionaries share the partition path
                // as key, so step 4 can join them.
                querySearcher2 = new ManagementClass("Win32_LogicalDiskToPartition");
                queryCollection2 = querySearcher2.GetInstances();
                foreach (ManagementObject logicalDisk in queryCollection2)
                {
                    if (!dicLogicalDiskPartition.ContainsKey((string)logicalDisk["Antecedent"]))
                    {
                        ManagementObject mobj = new ManagementObject((string)logicalDisk["Dependent"]);
                        dicLogicalDiskPartition.Add((string)logicalDisk["Antecedent"], mobj);
                    }
                }

                // 4 Find disk connected with SCSI
                foreach( KeyValuePair<string,ManagementObject> kdisk in dicDiskDrivePartition )
                {
                    // Reading a property loads the disk object from the path stored in step 2.
                    // Partitions whose disk is not in the SCSI set are skipped.
                    string DevID = (string)kdisk.Value["DeviceId"];
                    if ( dicSCSIDisk.ContainsKey( DevID ) )
                    {
                        if(dicLogicalDiskPartition.ContainsKey(kdisk.Key))
                        {
                            ManagementObject mobj = dicLogicalDiskPartition[kdisk.Key];
                            // Name is the logical disk's drive name. The test compares only the
                            // first character and is case-sensitive. For example, driveName "D:\"
                            // against Name "D:" compares "D" with "D" and matches, but "d:" would
                            // not match.
                            string strName = (string)mobj["Name"];

                            // Compare name of the first letter
                             if ( driveName.Substring( 0, 1 ).Equals( strName.Substring( 0, 1 ) ) ) //driveName
                             {
                                 bIsSCSI = true;
                                 // Stops at the first match, since one matching partition is
                                 // enough for a true result.
                                 break;
                             }
                        }
                    }
                }

            }
            catch (Exception e)
            {
			    NVRUtil.OutputDebugString(RES_CODE.ERR_MAJOR, this, string.Format("### DllMstrSysMan. IsSCSIDisk exception error - {0} ", e.Message));
            }
            finally
            {
                // Releases the two WMI classes and collections created outside using blocks, in
                // reverse order. The Win32_Diskdrive objects are already released by their using
                // blocks.
                if (queryCollection2 != null)
			    {
				    queryCollection2.Dispose();
				    queryCollection2 = null;
			    }
			    if (querySearcher2 != null)
			    {
				    querySearcher2.Dispose();
				    querySearcher2 = null;
			    }

			    if (queryCollection != null)
			    {
				    queryCollection.Dispose();
				    queryCollection = null;
			    }
			    if (querySearcher != null)
			    {
				    querySearcher.Dispose();
				    querySearcher = null;
			    }
            }

            return bIsSCSI;
        }

			  /// <summary>
        /// 채널 갯수 검사
        /// 	* DB에 저장되는 디스크의 채널 갯수를 결정하는 요소
        /// 	: 1. 레코딩  : 1 채널, Rec Drive 선택된 드라이브 갯수만큼
        /// 	: 2. AutoBackup On  : 2 채널
        /// </summary>
        /// <param name="aDiskChannel">disk list channel array</param>
        private void GetCurrentDiskChannel(ref int[] aDiskChannel)
        {
            // Adds to the counts already in aDiskChannel and never resets them, so the caller must
            // pass a zeroed array. Each camera recording to drive bit i adds 2 to slot i when
            // m_bAutoRecoveryBackupOn is 1, and 1 otherwise. Example: three cameras recording to
            // bit 0, one of them with backup on, give aDiskChannel[0] = 1 + 1 + 2 = 4. Units that
            // are not cameras are ignored.
            List<Unit> lstCam = new List<Unit>();
            GetUnitListFromObjlist(ref lstCam, UNIT_TYPE.CAMERA);

            foreach (Unit rec in lstCam)
            {
                Camera cam = rec as Camera;
                if (cam == null)
                    continue;

                #region 채널 갯수를 세자
                for (int i = 0; i < aDiskChannel.Length; i++) // DB에 저장할 disk 갯수 만큼 loop
                {
                    // Slot i is tested against bit i, so the array length sets how many drive bits
                    // are counted.
                    DRIVE_INDEX rDrvIndex = (DRIVE_INDEX)(1 << i); // ex) i = A:0, B:1, (1 << i) = A:1, B:2
                    // 레코딩에 설정된 disk
                    if ((cam.m_Record.m_RecDisk & rDrvIndex) != 0)
                    {
                        // 1. 설정된 disk 속성 : 1 채널
                        if (cam.m_bAutoRecoveryBackupOn == 1)
                            aDiskChannel[i] += 2;
                        else
                            aDiskChannel[i]++;
                    }
                }
                #endregion
            } // end foreach
        }

        /// <summary>
        /// Returns true when some drive's new count is above 32 and also larger than its old count.
        /// Only the first such drive is logged, by letter 'A' + i. Example: 30 -&gt; 34 gives true,
        /// and 35 -&gt; 34 gives false because the count dropped. aDiskChannelBefore must be at
        /// least as long as aDiskChannelAfter.
        /// </summary>
        private bool IsExistDiskChannelExcess(int[] aDiskChannelBefore, int[] aDiskChannelAfter)
        {
            bool bIsChanged = false;
            for (int i = 0; i < aDiskChannelAfter.Length; i++)
            {
                // SYS-800-F 대응 : DB Diskchannel Update Max 값(32채널) 초과 여부
                if (aDiskChannelAfter[i] > 32
                 && aDiskChannelBefore[i] < aDiskChannelAfter[i]) //increase
                {
                    OutputDebugString(RES_CODE.ERR_DEBUG, "IsExistDiskChannelExcess", string.Format("disk[{0}] channel number increase [{1} -> {2}]", (char)('A' + i), aDiskChannelBefore[i], aDiskChannelAfter[i]));
                    bIsChanged = true;
                    break;
                }
            }

            return bIsChanged;
        }
        #endregion

        #region OnRequest

        /// <summary>
        /// Every item in m_lstData is cast to ArchivingSchedule, so any other type throws here.
        /// When several items match, the last one is used.
        /// </summary>
        private RET_TYPE UpdateArchivingSchedule(RequestObj reqObj)
        {
            CommonLib.Units.ArchivingSchedule reqAS = null;
            foreach ( BaseObj bo in reqObj.m_lstData)
            {
                if( ((CommonLib.Units.ArchivingSchedule)bo).m_nType == UNIT_TYPE.ARCHVINGSCHEDULE )
                    reqAS = bo as CommonLib.Units.ArchivingSchedule;
            }
            CommonLib.Units.ArchivingSchedule dbAS = null;
            // The stored schedule is looked up by the request's UID. Without it the method returns
            // ERR_UNKNOWN, so nothing is written.
            if (reqAS != null)
            {
                Unit temp = GetUnitFromObjlist(reqAS.m_nUID);
                if (temp != null)
                    dbAS = temp as ArchivingSchedule;
            }

            if (dbAS == null)
                return RET_TYPE.ERR_UNKNOWN;

            ArchivingTask NewArchivingTask = null;
            ArchivingTask DeletingArchivingTask = null;
          
            // The mode comes from comparing task counts. More tasks in the request means new tasks
            // are created, fewer means one stored task is deleted, and an equal count means every
            // task is updated.
            if (reqAS.m_ArchivingTaskList.Count > dbAS.m_ArchivingTaskList.Count)
            {
                foreach (ArchivingTask temp in reqAS.m_ArchivingTaskList)
                {
                    // UID 0 marks a task not yet saved. Only those are created, and tasks that
                    // already have UIDs are left alone in this branch.
                    if (temp.m_nUID == 0)
                    {
                        // A copy is what gets written to the DB. The UID it receives and the
                        // parent UID are then written back into the request's task (below), so the
                        // schedule saved later points to real rows.
                        NewArchivingTask = temp.Copy();

                        NewArchivingTask.m_nParentLID = reqAS.m_nUID;
                        Unit objToWork = NewArchivingTask;
                        if (objToWork != null && CreateUnitToDB(ref objToWork) != RET_TYPE.OK)
                        {
                            reqObj.m_nResCode = RES_CODE.ERR_UPDATE_DB;
                            return RET_TYPE.ERR_UNKNOWN;
                        }
                        else
                        {
                            NewArchivingTask = null;
                            NewArchivingTask = objToWork as CommonLib.Units.ArchivingTask;
                            if (NewArchivingTask == null)
                                return RET_TYPE.ERR_UNKNOWN_OBJECT;

                            temp.m_nUID = NewArchivingTask.m_nUID;
                            temp.m_nParentLID = NewArchivingTask.m_nParentLID;
                        }
                    }
                }
            }
            else if (reqAS.m_ArchivingTaskList.Count < dbAS.m_ArchivingTaskList.Count)
            {
                // Finds the first stored task whose UID appears in none of the request's tasks.
                // The candidate is cleared whenever a request task matches it, and the break at
                // the top of the next pass keeps the first unmatched one. Only one task is deleted
                // per call.
                foreach (Unit temp in dbAS.m_ArchivingTaskList)
                {
                    if (DeletingArchivingTask != null)
                        break;
                    ArchivingTask dbTask = temp as ArchivingTask;
                    if (dbTask != null)
                        DeletingArchivingTask = dbTask;
                    foreach (ArchivingTask reqTask in reqAS.m_ArchivingTaskList)
                    {
                        if (dbTask.m_nUID == reqTask.m_nUID)
                            DeletingArchivingTask = null;
                    }
                }
                // Shifts down by one every requested task ranked after the deleted one, closing
                // the gap. Example: deleted priority 2 with request priorities 1, 3, 4 leaves 1,
                // 2, 3.
                foreach (ArchivingTask reqTask in reqAS.m_ArchivingTaskList)
                {
                    if (DeletingArchivingTask.m_Priority < reqTask.m_Priority)
                        reqTask.m_Priority--;
                }
           
                Unit objToWork = DeletingArchivingTask;
                if (objToWork != null && DeleteUnitFromDB(objToWork) != RET_TYPE.OK)
                {
                    reqObj.m_nResCode = RES_CODE.ERR_UPDATE_DB;
                    return RET_TYPE.ERR_UNKNOWN;
                }
          
            }
            else
            {
                // Tasks are updated one at a time. The first DB failure returns ERR_UPDATE_DB, and
                // tasks updated before it stay changed.
                foreach (ArchivingTask temp in reqAS.m_ArchivingTaskList)
                {
                    Unit objToWork = temp;
                    if (objToWork != null && UpdateUnitToDB(objToWork) != RET_TYPE.OK)
                    {
                        reqObj.m_nResCode = RES_CODE.ERR_UPDATE_DB;
                        return RET_TYPE.ERR_UNKNOWN;
                    }
                }
            }

            // The schedule itself is saved through OnUpdateSimpleUnit in a fresh request, after
            // its tasks are saved, so it carries any new task UIDs.
            RequestObj reqMstr = new RequestObj();
            reqMstr.m_lstData.Add(reqAS);
            if (OnUpdateSimpleUnit(reqMstr) != RET_TYPE.OK)
                return RET_TYPE.ERR_UNKNOWN;

            #region storage
            // Sends the updated schedule to every storage unit, each under its own sequence ID but
            // with the caller's command and sub-command. The first remoting failure stops the
            // loop.
            List<Unit> stgList = new List<Unit>();
            GetUnitListFromObjlist(ref stgList, UNIT_TYPE.STORAGE);
            foreach (Unit stg in stgList)
            {
                RequestObj reqStorage = new RequestObj();
                reqStorage.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                reqStorage.m_nCommand = reqObj.m_nCommand;
                reqStorage.m_nSubCommand = reqObj.m_nSubCommand;
                reqStorage.m_nStorageUID = stg.m_nUID;
                // Leaves reqObj holding only the updated schedule, which becomes the reply data
                // for the caller.
                reqObj.m_lstData.Clear();
                reqStorage.m_lstData.Add(reqAS);
                reqObj.m_lstData.Add(reqAS);
                if (RequestToRemoting(reqStorage) != RET_TYPE.OK)
                    return RET_TYPE.ERR_UNKNOWN;
            }
            #endregion

            return RET_TYPE.OK;
        }
		
        /// <summary>
        /// When a device is removed, finds the first schedule with a camera whose parent has the
        /// deleted device's UID. It drops that camera UID and resends the schedule through
        /// UpdateArchivingSchedule. Only one camera is removed per call. A unit in the list that is
        /// not a schedule ends the search with OK.
        /// </summary>
        private RET_TYPE UpdateArchivingScheduleWhenCameraDeleted(Unit deletedDevice)
        {
            List<Unit> lst = new List<Unit>();
            GetUnitListFromObjlist(ref lst, UNIT_TYPE.ARCHVINGSCHEDULE);
            if (lst.Count > 0)
            {
                foreach (Unit u in lst)
                {
                    CommonLib.Units.ArchivingSchedule archivingSchedule = u as CommonLib.Units.ArchivingSchedule;
                    if (archivingSchedule == null)
                        return RET_TYPE.OK;

                    foreach (uint uid in archivingSchedule.m_ArchivingCameraUIDList)
                    {
                        // Parent 가 디바이스일 경우에 대한 대응 
                        Unit parentU = GetParentPFromObjlist(uid);
                        if ((deletedDevice.m_nUID) == parentU.m_nUID)
                        {
                            RequestObj reqObj = new RequestObj(); 
                            reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                            reqObj.m_nCommand = REQ_TYPE.SET_UNIT;
                            reqObj.m_nSubCommand = SUB_REQ_TYPE.UPDATE_ARCHIVING_SCHEDULE_WHEN_CAMERA_DELETED;
                            // Removing from the list being enumerated works only because the
                            // method returns right after. A List enumerator throws on its next
                            // step after a Remove.
                            archivingSchedule.m_ArchivingCameraUIDList.Remove(uid);
                            reqObj.m_lstData.Add(archivingSchedule);
                            if (UpdateArchivingSchedule(reqObj) != RET_TYPE.OK)
                                return RET_TYPE.ERR_UNKNOWN;
                            OutputDebugString(RES_CODE.ERR_DEBUG, null, string.Format("@@@@@ UpdateArchivingScheduleWhenCameraDeleted DeletedCameraUID[{0}] UpdatedScheduleUID[{1}]@@@@@",uid,archivingSchedule.m_nUID));
                    		return RET_TYPE.OK;
                        }
                    }
                }
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Routes a request by sub-command. Cases answered from local data set m_bSyncResponse.
        /// GET_DISK_INFO and CAMERA_RECORD_EXP_HOUR are forwarded to storage, and their answers
        /// arrive in OnGetUnit. An unhandled sub-command returns ERR_UNKNOWN.
        /// </summary>
        private RET_TYPE GetUnit(ref RequestObj reqObj)
        {
            RET_TYPE ret = RET_TYPE.ERR_UNKNOWN;
            Unit objToWork = null;

            switch (reqObj.m_nSubCommand)
            {
                case SUB_REQ_TYPE.GET_ME:
                    {
                        reqObj.m_bSyncResponse = true;

                        // m_lstData[0] must exist. GET_ME answers only when that item is of type
                        // MASTERSERVER; any other type returns ERR_UNKNOWN with no result code
                        // set.
                        objToWork = reqObj.m_lstData[0] as Unit;
                        if (objToWork == null)
                            return RET_TYPE.ERR_UNKNOWN;

                        if (objToWork.m_nType == UNIT_TYPE.MASTERSERVER)
                        {
                            MasterServer mstr = GetMasterServerFromObjlist();
                            if (mstr != null)
                            {
                                reqObj.m_lstData.Clear();
                                reqObj.m_lstData.Add(mstr);
                                ret = RET_TYPE.OK;
                            }
                            else
                            {
                                reqObj.m_nResCode = RES_CODE.ERR_UNKNOWN_OBJECT;
                            }
                        }
                    }
                    break;
                case SUB_REQ_TYPE.GET_LIST:
                    {
                        reqObj.m_bSyncResponse = true;

                        objToWork = reqObj.m_lstData[0] as Unit;
                        if (objToWork == null)
                            return RET_TYPE.ERR_UNKNOWN;

                        List<Unit> lst = new List<Unit>();
                        // Replaces the request data with every unit of the requested type. An
                        // empty result sets ERR_UNKNOWN_OBJECT and still returns ERR_UNKNOWN.
                        if (GetUnitListFromObjlist(ref lst, objToWork.m_nType) != RET_TYPE.OK)
                            break;

                        if (lst.Count == 0)
                        {
                            reqObj.m_nResCode = RES_CODE.ERR_UNKNOWN_OBJECT;
                            break;
                        }

                        reqObj.m_lstData.Clear();
                        foreach (Unit temp in lst)
                        {
                            reqObj.m_lstData.Add(temp);
                        }
                        ret = RET_TYPE.OK;
                    }
                    break;
                case SUB_REQ_TYPE.GET_LIST_TREE:
                    {
                        reqObj.m_bSyncResponse = true;
                        ret = GetObjectList(ref reqObj);
                    }
                    break;
                case SUB_REQ_TYPE.GET_DISK_INFO:
                    ret = GetDiskInfo(reqObj);
                    break;
                case SUB_REQ_TYPE.CAMERA_RECORD_EXP_HOUR:
                    ret = GetCameraRecExpHourInfo(reqObj);
                    break;
                // All three sub-commands get the same reply, a copy of the local storage server.
                case SUB_REQ_TYPE.GET_MASTERSERVER:
                case SUB_REQ_TYPE.GET_ARCHIVING_SCHEDULE:
                case SUB_REQ_TYPE.GET_ARCHIVING_SCHEDULE_ARRAY: // 모두 MasterServer 정보
                    reqObj.m_bSyncResponse = true;
                    ret = GetStorageServer(reqObj);
                    break;
                case SUB_REQ_TYPE.GET_ADMIN_USER:
                    // Only CAB-protocol requests are answered. Any other protocol leaves ret as
                    // ERR_UNKNOWN.
                    if (reqObj.m_ProtocolType == NIW_PROTOCOL_TYPE.NIW_PROTOCOL_TYPE_CAB)
                        ret = GetAdminUserInfo(reqObj);
                    break;
                case SUB_REQ_TYPE.GET_CLIENT_INFO:
                    reqObj.m_bSyncResponse = true;
                    ret = GetClientInfo(reqObj);
                    break;
                case SUB_REQ_TYPE.GET_SSL:
                    reqObj.m_bSyncResponse = true;
                    ret = GetSSLInfo(reqObj);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Sends a copy of the local storage server, not the object-list instance, to that same
        /// storage UID over remoting. The disk list comes back later through OnGetDiskInfo.
        /// </summary>
        private RET_TYPE GetDiskInfo(RequestObj reqObj)
        {
            StorageServer stg = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (stg == null)
            {
                reqObj.m_nResCode = RES_CODE.ERR_UNKNOWN_OBJECT;
                return RET_TYPE.ERR_UNKNOWN;
            }
            StorageServer objToWork = stg.Copy();
            reqObj.m_nStorageUID = objToWork.m_nUID;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(objToWork);
            if (RequestToRemoting(reqObj) != RET_TYPE.OK)
                return RET_TYPE.ERR_UNKNOWN;
            return RET_TYPE.OK;
        }
				
        /// <summary>
        /// Works the same way as GetDiskInfo, but takes the target storage UID from the first
        /// request item.
        /// </summary>
        private RET_TYPE GetCameraRecExpHourInfo(RequestObj reqObj)
        {
            Unit temp = reqObj.m_lstData[0] as Unit;
            if (temp == null)
                return RET_TYPE.ERR_UNKNOWN;
            StorageServer stg = GetUnitFromObjlist(temp.m_nUID) as StorageServer;
            if (stg == null)
            {
                reqObj.m_nResCode = RES_CODE.ERR_UNKNOWN_OBJECT;
                return RET_TYPE.ERR_UNKNOWN;
            }
            StorageServer objToWork = stg.Copy();
            reqObj.m_nStorageUID = objToWork.m_nUID;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(objToWork);
            if (RequestToRemoting(reqObj) != RET_TYPE.OK)
                return RET_TYPE.ERR_UNKNOWN;
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Makes no remoting call. The copy placed in m_lstData is the whole answer.
        /// </summary>
        private RET_TYPE GetStorageServer(RequestObj reqObj)
        {
            StorageServer stg = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (stg == null)
            {
                reqObj.m_nResCode = RES_CODE.ERR_UNKNOWN_OBJECT;
                return RET_TYPE.ERR_UNKNOWN;
            }
            StorageServer objToWork = stg.Copy();
            reqObj.m_nStorageUID = objToWork.m_nUID;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(objToWork);
            return RET_TYPE.OK;
        }
				
        /// <summary>
        /// Needs both the user stored under the default admin UID and the first user whose
        /// permission equals User.GetDefaultPermission(). If either is missing it sets
        /// ERR_UNKNOWN_OBJECT. The reply lists the admin first, then the default user.
        /// </summary>
        private RET_TYPE GetAdminUserInfo(RequestObj reqObj)
        {
        	User adminUser = null;
        	adminUser = GetUnitFromObjlist(DEF_NETWORK.DEFAULT_ADMIN_UID) as User;

            User defaultUser = null;
            List<Unit> userList = new List<Unit>();
            GetUnitListFromObjlist(ref userList, UNIT_TYPE.USER);
            foreach (Unit u in userList)
            {
                User user = u as User;
                if (user != null && user.m_nFuncPermission == User.GetDefaultPermission())
                {
                    defaultUser = user;
                    break;
                }
            }

            if( adminUser == null || defaultUser == null )
            {
                reqObj.m_nResCode = RES_CODE.ERR_UNKNOWN_OBJECT;
                return RET_TYPE.ERR_UNKNOWN;
            }
				
			reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(adminUser);
            reqObj.m_lstData.Add(defaultUser);
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Sends an empty SystemInformation to the storage named by the first item's UID. The
        /// filled object comes back as that storage's reply.
        /// </summary>
        private RET_TYPE GetSystemInformation(RequestObj reqObj)
        {
            Unit temp = reqObj.m_lstData[0] as Unit;
            if (temp == null)
                return RET_TYPE.ERR_UNKNOWN;
            SystemInformation si = new SystemInformation();
            reqObj.m_nStorageUID = temp.m_nUID;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(si);
            if (RequestToRemoting(reqObj) != RET_TYPE.OK)
                return RET_TYPE.ERR_UNKNOWN;
            return RET_TYPE.OK;
        }
		
        private RET_TYPE GetClientInfo(RequestObj reqObj)
        {
            // On failure this returns ERR_UNKNOWN without setting a result code.
            MasterServer object_to_get = GetMasterServerFromObjlist();
            if (object_to_get != null)
            {
                reqObj.m_lstData.Clear();
                reqObj.m_lstData.Add(object_to_get);
                return RET_TYPE.OK;
            }
            return RET_TYPE.ERR_UNKNOWN;
        }

        private RET_TYPE GetSSLInfo(RequestObj reqObj)
        {
            SSLConfig ssl = new SSLConfig();

            // Only the exact value "Y" turns SSL on. Any other text, including "y" or a missing
            // key, gives 0.
            if (MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "SSLEnable") == "Y")
                ssl.use_ssl = 1;
            else
                ssl.use_ssl = 0;

            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(ssl);

            return RET_TYPE.OK;
        }
		
        /// <summary>
        /// Routes storage replies by sub-command. Any other sub-command gives ERR_UNKNOWN.
        /// </summary>
        private RET_TYPE OnGetUnit(RequestObj resObj)
        {
            RET_TYPE ret = RET_TYPE.ERR_UNKNOWN;

            switch (resObj.m_nSubCommand)
            {
                case SUB_REQ_TYPE.GET_DISK_INFO:
                    ret = OnGetDiskInfo(resObj);
                    break;
                case SUB_REQ_TYPE.GET_VIDEO_INFO:
                    ret = OnGetVideoInfo(resObj);
                    break;
                case SUB_REQ_TYPE.CAMERA_RECORD_EXP_HOUR:
                    ret = OnGetCameraRecExpHourInfo(resObj);
                    break;
            }
            return ret;
        }
		
        /// <summary>
        /// Under lockStorageServer this copies the local storage server and takes the reply's disk
        /// list. It syncs that list with the DB, refreshes camera write bandwidth, and saves the
        /// result to the DB and then the object list. A disk-list event is sent after the lock is
        /// released, and only for disk-added or space-check-done notices.
        /// </summary>
        private RET_TYPE OnGetDiskInfo(RequestObj resObj)
        {
            StorageServer dbStgServer = null;
            lock (lockStorageServer)
            {
                StorageServer typStgServer = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                StorageServer reqStgServer = resObj.m_lstData[0] as StorageServer;
                if (typStgServer == null || reqStgServer == null)
                {
                    return RET_TYPE.ERR_UNKNOWN;
                }

                dbStgServer = typStgServer.Copy();

                // The reply's list replaces the old one instead of merging, so a drive missing
                // from the reply drops out of the stored list.
                dbStgServer.m_lstDiskInfo.Clear();
                dbStgServer.m_lstDiskInfo.AddRange(reqStgServer.m_lstDiskInfo);

                bool bQueryDB = false;
                if (SyncStorageDiskInfoFromDB(ref dbStgServer, ref bQueryDB, false) != RET_TYPE.OK)
                {
                    resObj.m_nResCode = RES_CODE.ERR_UPDATE_ACTIVATED_DISK_INFO;
                    return RET_TYPE.ERR_UNKNOWN;
                }

                UpdateCameraCurrDiskWriteBandwidth(dbStgServer);
                foreach (DiskInfo diskInfo in dbStgServer.m_lstDiskInfo)
                {
                    if (diskInfo != null)
                    {
                        NVRUtil.OutputDebugString(RES_CODE.ERR_DEBUG, "OnGetDiskInfo", string.Format("#### DiskInfo Name[{0}] TotalSpace[{1}] UsedSpace[{2}] WriteBandwidth[{3}]",
                            diskInfo.m_strName, diskInfo.m_nTotalSpace, diskInfo.m_nUsedSpace, diskInfo.m_nWriteBandwidth));
                    }
                }

                // The DB is written before the object list. If the object-list update fails, the
                // DB already holds the new disk info.
                if (UpdateUnitToDB(dbStgServer) != RET_TYPE.OK)
                {
                    resObj.m_nResCode = RES_CODE.ERR_UPDATE_DB;
                    return RET_TYPE.ERR_UNKNOWN;
                }

                if (UpdateUnitToObjlist(dbStgServer) != RET_TYPE.OK)
                {
                    resObj.m_nResCode = RES_CODE.ERR_RESPONSE_FAIL;
                    return RET_TYPE.ERR_UNKNOWN;
                }
            }

            // Runs outside the lock on the local copy. For a disk-added notice, m_nParam2 carries
            // the drive index passed on for recovery.
            if( resObj.m_nParam == (int)RES_CODE.OK_NOTICE_DISK_ADDED || resObj.m_nParam == (int)RES_CODE.OK_NOTICE_DISK_SPACE_CHECK_DONE )
            {
                dbStgServer.m_nEventType = EVENT_TYPE.DISK_LIST_CHANGED;
                if (resObj.m_nParam == (int)RES_CODE.OK_NOTICE_DISK_ADDED)
                    RecoverDiskStatusWhenISCSIDiskAdded(resObj.m_nParam2, dbStgServer);
                if (SendObjectEvent(dbStgServer, EVENT_TYPE.DISK_LIST_CHANGED, 0, SUB_EVENT_TYPE.GET_DISK_INFO) != RET_TYPE.OK)
                {
                    OutputDebugString(RES_CODE.ERR_CRITICAL, "OnGetDiskInfo", string.Format("evt cmd[UPDATE_OBJECT] sub_cmd[DISK_LIST_CHANGED]"));
                    return RET_TYPE.ERR_UNKNOWN;
                }              
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Acts only on a disk-added notice and returns OK for anything else. It adds one FIXED
        /// DiskInfo, named from the drive index plus ":", to a copy of the local storage server and
        /// broadcasts it without saving to the DB. Recovery then runs, after the event here but
        /// before the event in OnGetDiskInfo.
        /// </summary>
        private RET_TYPE OnGetStorageDiskAllocError(RequestObj resObj)
        {
            lock (lockStorageServer)
            {
                OutputDebugString(RES_CODE.ERR_MINOR, "OnGetStorageDiskAllocError", string.Format("res m_nParam [{0}] m_nParam2 [{1}]",  resObj.m_nParam, resObj.m_nParam2));
                if (resObj.m_nParam == (int)RES_CODE.OK_NOTICE_DISK_ADDED)
                {
                    StorageServer dbStgServer = null;
                    StorageServer typStgServer = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                    if (typStgServer == null)
                    {
                        return RET_TYPE.ERR_UNKNOWN;
                    }

                    dbStgServer = typStgServer.Copy();

                    DiskInfo dblistitem = new DiskInfo();
                    dblistitem.m_nDriveType = DRIVE_TYPE.FIXED;
                    dblistitem.m_strName = string.Format("{0}:", ConvertDriveIndexToDiskNameEx(resObj.m_nParam2));
                    dbStgServer.m_lstDiskInfo.Add(dblistitem);

                    dbStgServer.m_nEventType = EVENT_TYPE.DISK_LIST_CHANGED;
                    if (SendObjectEvent(dbStgServer, EVENT_TYPE.DISK_LIST_CHANGED, 0, SUB_EVENT_TYPE.GET_DISK_INFO) != RET_TYPE.OK)
                    {
                        OutputDebugString(RES_CODE.ERR_CRITICAL, "OnGetStorageDiskAllocError", string.Format("evt cmd[UPDATE_OBJECT] sub_cmd[DISK_LIST_CHANGED]"));
                        return RET_TYPE.ERR_UNKNOWN;
                    }

                    RecoverDiskStatusWhenISCSIDiskAdded(resObj.m_nParam2, dbStgServer);

                }
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Stores the reply's recording-hour data on the object-list local storage entry by plain
        /// assignment. Nothing is written to the DB.
        /// </summary>
        private RET_TYPE OnGetCameraRecExpHourInfo(RequestObj resObj)
        {
            StorageServer stg = resObj.m_lstData[0] as StorageServer;
            StorageServer master = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (stg == null || master == null)
                return RET_TYPE.ERR_UNKNOWN;

            // 개별 장비로 부터 받은 '녹화 가능 시간' 정보를 MasterServer 객체에 보관한다
            master.m_arrActivatedCamRecHour = stg.m_arrActivatedCamRecHour;
            return RET_TYPE.OK;
        }
		
        /// <summary>
        /// Builds a map from disk name to write bandwidth, where the first entry for a name wins.
        /// Each camera's current recording disk is then matched against those names. Cameras with
        /// no match keep their previous bandwidth. Every unit in the list is cast to Camera.
        /// </summary>
        private RET_TYPE UpdateCameraCurrDiskWriteBandwidth(StorageServer storage)
        {
            Dictionary<string, uint> dicWriteBandwidth = new Dictionary<string, uint>();
            foreach (DiskInfo disk in storage.m_lstDiskInfo)
            {
                if (!dicWriteBandwidth.ContainsKey(disk.m_strName))
                    dicWriteBandwidth.Add(disk.m_strName, disk.m_nWriteBandwidth);
            }

            List<Unit> lstCam = new List<Unit>();
            GetUnitListFromObjlist(ref lstCam, UNIT_TYPE.CAMERA);

            foreach (Camera cam in lstCam)
            {
                // DiskName From Camera 
                // ShortCut driveName Acquire
                var currentDiskName = cam.m_Record.m_CurrRecDisk.ToString();
               
                // SYS-3462 대응
                // DB Camera의 Current Disk의 Name이 DB Storage의 
                // disk 정보의 Key에 포함되있으면 대입한다.
                if (dicWriteBandwidth.Any(item => item.Key.Contains(currentDiskName)))
                {
                    // The match uses Contains, not equality. For example, if the current disk text
                    // is "D" and a disk is named "D:", that disk's bandwidth is used. When several
                    // names contain the text, the first in dictionary order is taken.
                    var matchedKey = dicWriteBandwidth.Keys.First(item => item.Contains(currentDiskName));
                    if (matchedKey != null)
                        cam.m_Record.m_nCurrRecDiskWriteBandwidth = dicWriteBandwidth[matchedKey];
                }
            }

            return RET_TYPE.OK;
        }
        #endregion
    }
}
