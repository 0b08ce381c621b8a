/*
 * Handles the create and delete requests for units on the master: network disks on the local
 * storage board, simple units, holidays, storages, devices, schedules, and record data. Each
 * handler validates the first payload item and resolves the registered instance from the shared
 * object list. It then either changes the database before the in-memory list and raises events, or
 * swaps the registered instance into the request and forwards it to a storage through
 * RequestToRemoting. The recursive family deleters walk m_aObjectlist backwards under lockObjList
 * and remove children before their parent. They record only the first error code in
 * reqObj.m_nResCode, which is why callers reset it to NVR_OK before starting.
 */
using System;
using System.Collections.Generic;
using CommonLib;
using CommonLib.Control;

namespace DllMstrSysMan
{
    using CommonLib.Units;

    partial class SystemControl
    {
        /// <summary>
        /// Adds a network disk to the local storage board, then forwards the request to the
        /// storage. On success the payload's m_strName holds the generated drive name, the disk is
        /// in both the database and the storage's m_lstDiskInfo, and reqObj.m_nStorageUID points at
        /// the local storage.
        /// </summary>
        private RET_TYPE CreateNetworkDisk(RequestObj reqObj)
        {
            // Only the first payload item is read; anything that is not a NetworkDiskInfo is
            // rejected as a wrong value.
            NetworkDiskInfo diskInfo = reqObj.m_lstData[0] as NetworkDiskInfo;
            if (diskInfo == null)
            {
                reqObj.m_nResCode = RES_CODE.NVR_ERR_WRONG_VALUE;
                return RET_TYPE.RESPONSE_FAILURE;
            }

            StorageServer storage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (storage == null)
            {
                // 로컬 스토리지 보드 정보가 존재하지 않습니다.(이것이 발생할 수 없다.)
                reqObj.m_nResCode = RES_CODE.NVR_ERR_WRONG_VALUE;
                return RET_TYPE.RESPONSE_FAILURE;
            }

            // 중복 생성 방지로직
            foreach (DiskInfo disk in storage.m_lstDiskInfo)
            {
                // Only network drives are compared, and only by nas_path, so two entries with
                // different names but the same path count as duplicates.
                if (disk.m_nDriveType == DRIVE_TYPE.NETWORKDISK)
                {
                    NetworkDiskInfo netInfo = disk as NetworkDiskInfo;
                    if (netInfo.nas_path.Equals(diskInfo.nas_path))
                    {
                        reqObj.m_nResCode = RES_CODE.NVR_ERR_DUPLICATED_INFO;
                        return RET_TYPE.RESPONSE_FAILURE;
                    }
                }
            }

            string driveName = "";
            // A failure here is reported as a full network drive list, so no drive name could be
            // produced for the new disk.
            if (MakeNetworkDriveName(ref driveName) == RET_TYPE.RESPONSE_FAILURE)
            {
                reqObj.m_nResCode = RES_CODE.NVR_ERR_NETWORK_DRV_LIST_FULL;
                return RET_TYPE.RESPONSE_FAILURE;
            }
            
            // 네트원드라이브 정보의 드라이브명은 생성하여 할당한다.
            diskInfo.m_strName = driveName;

            // Create NetworkDisk to DB
            RequestDBObj dbReqObj = new RequestDBObj();
            dbReqObj.m_nQryMode = QUERY_MODE.INSERT_UNIT;
            dbReqObj.m_qryObj = diskInfo;

            // The database insert comes before the in-memory add, so a failed insert leaves
            // m_lstDiskInfo unchanged.
            if (RequestToDB(dbReqObj) != RET_TYPE.RESULT_SUCCESS)
            {
                // 전송 실패
                reqObj.m_nResCode = RES_CODE.NVR_ERR_DATABASE_QUERY;
                return RET_TYPE.RESPONSE_FAILURE;
            }

            storage.m_lstDiskInfo.Add(diskInfo);
            // The storage object is written back to the object list after its disk list changes.
            UpdateUnitToObjlist(storage);
            reqObj.m_nStorageUID = storage.m_nUID;
            if (RequestToRemoting(reqObj) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }

            return RET_TYPE.RESULT_SUCCESS;
        }

        /// <summary>
        /// Creates a unit that needs no storage round trip, in three steps: database, object list,
        /// then a CREATE_UNIT event with response. A null or non-Unit payload fails without setting
        /// a result code.
        /// </summary>
        private RET_TYPE OnCreateSimpleUnit(RequestObj reqObj)
        {
            Unit newUnit = reqObj.m_lstData[0] as Unit;
            if (newUnit == null)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }

            // newUnit is passed by ref, so whatever instance CreateUnitToDB leaves in it is the
            // one that is inserted and sent in the event.
            if (CreateUnitToDB(ref newUnit) != RET_TYPE.RESULT_SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.NVR_ERR_DATABASE_QUERY;
                return RET_TYPE.RESPONSE_FAILURE;
            }

            // A refused insert is reported as already existing, and the database row created just
            // above stays in place.
            if (InsertUnitToObjlist(newUnit) != RET_TYPE.RESULT_SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.NVR_ERR_ALREADY_EXIST_INFO;
                return RET_TYPE.RESPONSE_FAILURE;
            }

            if (SendEventWithResponse(reqObj, newUnit, EVENT_TYPE.CREATE_UNIT) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }
            return RET_TYPE.RESULT_SUCCESS;
        }

        private RET_TYPE OnCreateHoliday(RequestObj reqObj) // OnSetHoliday 아닌 이유는 수정용으로 사용하고 있음.
        {
            // The lock covers the whole replace (removal, inserts, event), so replies from several
            // storages arriving together are applied one after another.
            lock (lockObjList)
            {
                /// 마스터에 존재하는 모든 holiday정보를 삭제한다.
                List<Unit> holidayunitList = new List<Unit>();
                // Every holiday currently known to the master is collected here, whatever the
                // payload contains, so the request replaces the whole set.
                GetUnitListFromObjlist(ref holidayunitList, UNIT_TYPE.HOLIDAY);

                // The loop walks backwards and re-checks Count before indexing. A deletion
                // therefore never shifts an entry that has not been visited yet.
                for (int i = holidayunitList.Count - 1; i > -1; i--)
                {
                    if (holidayunitList.Count > i)
                    {
                        Unit holidayunit = holidayunitList[i];

                        if (DeleteUnitFromDB(holidayunit) != RET_TYPE.RESULT_SUCCESS)
                        {
                            // The error code is written only while it is still NVR_OK, so an
                            // earlier error set on this request is kept.
                            if (reqObj.m_nResCode == RES_CODE.NVR_OK)
                                reqObj.m_nResCode = RES_CODE.NVR_ERR_DATABASE_QUERY;
                            return RET_TYPE.RESPONSE_FAILURE;
                        }

                        if (DeleteUnitFromObjlist(holidayunit) != RET_TYPE.RESULT_SUCCESS)
                        {
                            if (reqObj.m_nResCode == RES_CODE.NVR_OK)
                                reqObj.m_nResCode = RES_CODE.NVR_ERR_ALREADY_EXIST_INFO;
                            return RET_TYPE.RESPONSE_FAILURE;
                        }
                    }
                }

                NVRUtil.OutputDebugString(2, this, string.Format("### OnCreateHoliday - delete all exist holiday info"));

                List<BaseObj> lstEvtObjs = new List<BaseObj>();

                /// 새로운 holiday정보를 등록한다.
                foreach (Unit dataunit in reqObj.m_lstData)
                {
                    // By this point all old holidays are already gone from the database and the
                    // object list, so returning here leaves the master with only the holidays
                    // inserted before the null entry.
                    if (dataunit == null)
                    {
                        return RET_TYPE.RESPONSE_FAILURE;
                    }

                    Unit holidayunit = dataunit;
                    if (CreateUnitToDB(ref holidayunit) != RET_TYPE.RESULT_SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.NVR_ERR_DATABASE_QUERY;
                        return RET_TYPE.RESPONSE_FAILURE;
                    }

                    if (InsertUnitToObjlist(holidayunit) != RET_TYPE.RESULT_SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.NVR_ERR_ALREADY_EXIST_INFO;
                        return RET_TYPE.RESPONSE_FAILURE;
                    }

                    // Created holidays are gathered so that one CREATE_UNIT event carries the full
                    // new set instead of one event per holiday.
                    lstEvtObjs.Add(holidayunit);
                }

                NVRUtil.OutputDebugString(2, this, string.Format("### OnCreateHoliday - insert new holiday info / count[{0}]", reqObj.m_lstData.Count));

                // The event goes out only after every item has been inserted. Any earlier failure
                // returns before this point, so clients are never sent a partial set.
                if (SendEventObjListWithResponse(reqObj, lstEvtObjs, EVENT_TYPE.CREATE_UNIT) != RET_TYPE.RESULT_SUCCESS)
                {
                    return RET_TYPE.RESPONSE_FAILURE;
                }
            }
            return RET_TYPE.RESULT_SUCCESS;
        }

        /// <summary>
        /// Dispatches a delete request on its sub-command. An unknown sub-command sets
        /// NVR_ERR_INVALID_PARAM and returns RESULT_FAILURE, because ret keeps its initial value.
        /// </summary>
        private RET_TYPE DeleteUnit(RequestObj reqObj)
        {
            RET_TYPE ret = RET_TYPE.RESULT_FAILURE;

            switch (reqObj.m_nSubCommand)
            {
                case SUB_REQ_TYPE.SERVER_ID:
                    {
                        ret = DeleteStorage(reqObj);
                    }
                    break;

                case SUB_REQ_TYPE.STORAGE_ID:
                    {
                        ret = DeleteDevice(reqObj);
                    }
                    break;

                case SUB_REQ_TYPE.SCHEDULE_ID:
                case SUB_REQ_TYPE.DEVICE_ID:
                    {
                        // The synchronous response flag is set before the helper runs, so any
                        // responses the helper sends see it.
                        reqObj.m_bSyncResponse = true;
                        ret = DeleteSimpleUnitWithStorage(reqObj);
                    }
                    break;

                case SUB_REQ_TYPE.NETWORKDISK_ID:
                    {
                        reqObj.m_bSyncResponse = true;
                        ret = DeleteNetworkDisk(reqObj);
                    }
                    break;

                default:
                    {
                        reqObj.m_nResCode = RES_CODE.NVR_ERR_INVALID_PARAM;
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Forwards a storage delete to that storage. No database or object-list change happens
        /// here. The payload is replaced with the registered instance, so the remote side receives
        /// the master's copy rather than the client's.
        /// </summary>
        private RET_TYPE DeleteStorage(RequestObj reqObj)
        {
            Unit reqUnit = reqObj.m_lstData[0] as Unit;
            if (reqUnit == null)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }

            Unit storage = GetUnitFromObjlist(reqUnit.m_nUID);
            if (storage == null)
            {
                reqObj.m_nResCode = RES_CODE.NVR_ERR_NOT_REGISTERED_UNIT;
                // Unlike the other checks here, an unregistered UID returns RESULT_FAILURE rather
                // than RESPONSE_FAILURE.
                return RET_TYPE.RESULT_FAILURE;
            }

            reqObj.m_nStorageUID = storage.m_nUID;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(storage);
            if (RequestToRemoting(reqObj) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }
            return RET_TYPE.RESULT_SUCCESS;
        }

        private RET_TYPE DeleteDevice(RequestObj reqObj)
        {
            return RequestToStorageWithDevice(reqObj);
        }

        private RET_TYPE RestartDevicePower(RequestObj reqObj)
        {
            return RequestToStorageWithDevice(reqObj);
        }

        /// <summary>
        /// Shared by DeleteDevice and RestartDevicePower. It checks that at least one storage is
        /// registered and connected, resolves the registered Device, and routes the request to that
        /// device's parent storage.
        /// </summary>
        private RET_TYPE RequestToStorageWithDevice(RequestObj reqObj)
        {
            // reqObj에는 현재 Device만 있다.
            Unit reqUnit = reqObj.m_lstData[0] as Unit;
            if (reqUnit == null)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }

            // NVR 내에 리모팅연결되어 있는 스토리지중 하나의 연결이 남아있는지 확인한다.
            List<Unit> lstStorage = new List<Unit>();
            GetUnitListFromObjlist(ref lstStorage, UNIT_TYPE.STORAGE);
            if (lstStorage.Count == 0)
            {
                reqObj.m_nResCode = RES_CODE.NVR_ERR_NO_CONNECTIONSERVER;
                return RET_TYPE.RESPONSE_FAILURE;
            }
            else if (!lstStorage.Exists(stg => (stg.m_nStatus & (int)STATUS.CONNECTED) == (int)STATUS.CONNECTED))
            {
                reqObj.m_nResCode = RES_CODE.NVR_ERR_NO_CONNECTIONSERVER;
                return RET_TYPE.RESPONSE_FAILURE;
            }

            // Device 객체 확인
            Device reqDevice = GetUnitFromObjlist(reqUnit.m_nUID) as Device;
            if (reqDevice == null)
            {
                reqObj.m_nResCode = RES_CODE.NVR_ERR_NOT_REGISTERED_UNIT;
                return RET_TYPE.RESPONSE_FAILURE;
            }

            // The parent PID of the device is used as the storage that RequestToRemoting sends to.
            reqObj.m_nStorageUID = reqDevice.m_nParentPID;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(reqDevice);

            if (RequestToRemoting(reqObj) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }

            return RET_TYPE.RESULT_SUCCESS;
        }

        /// <summary>
        /// Deletes the recordings of every camera in the resolved device's family straight away.
        /// The result of each per-camera delete is ignored, so this returns RESULT_SUCCESS once the
        /// device is found.
        /// </summary>
        private RET_TYPE DeleteRecordData(RequestObj reqObj)
        {
            Unit reqUnit = reqObj.m_lstData[0] as Unit;
            if (reqUnit == null)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }
            Device reqDevice = GetUnitFromObjlist(reqUnit.m_nUID) as Device;
            if (reqDevice == null)
            {
                reqObj.m_nResCode = RES_CODE.NVR_ERR_NOT_REGISTERED_UNIT;
                return RET_TYPE.RESPONSE_FAILURE;
            }

            RecordDeleteInfo deleteInfo = new RecordDeleteInfo();
            deleteInfo.m_deleteType = RECORD_DELETE_TYPE.IMMEDIATE;

            List<Unit> unitList = new List<Unit>();
            // The family list is filled from the object list by the device's UID, and only camera
            // members are acted on.
            GetDeviceFamilyFromObjlist(ref unitList, reqDevice.m_nUID);
            foreach (Unit unit in unitList)
            {
                if (unit.m_nType == UNIT_TYPE.CAMERA)
                {
                    // One RecordDeleteInfo is reused; its camera UID and OID are overwritten
                    // before each call to the overload that takes a RecordDeleteInfo.
                    deleteInfo.m_nCameraUID = unit.m_nUID;
                    deleteInfo.m_byteCameraOID = ((Camera)unit).m_byteOID;
                    DeleteRecordData(deleteInfo);
                }
            }

            return RET_TYPE.RESULT_SUCCESS;
        }
        /// <summary>
        /// Deletes a schedule or device from the master, then tells every registered storage to
        /// delete it as well. All failures in this method return RESULT_FAILURE.
        /// </summary>
        private RET_TYPE DeleteSimpleUnitWithStorage(RequestObj reqObj)
        {
            Unit reqUnit = reqObj.m_lstData[0] as Unit;
            if (reqUnit == null)
            {
                return RET_TYPE.RESULT_FAILURE;
            }

            // This is whatever unit matches the requested UID, for example a schedule or a
            // device.
            Unit targetUnit = GetUnitFromObjlist(reqUnit.m_nUID);
            if (targetUnit == null)
            {
                return RET_TYPE.RESULT_FAILURE;
            }

            // From here on the payload holds the registered instance, which is also the unit sent
            // in the REMOVE_UNIT event.
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(targetUnit);

            // The order is database, then object list, then event. A failure at any step stops the
            // later steps and the storage broadcast.
            if (DeleteUnitFromDB(targetUnit) != RET_TYPE.RESULT_SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.NVR_ERR_DATABASE_QUERY;
                return RET_TYPE.RESULT_FAILURE;
            }

            if (DeleteUnitFromObjlist(targetUnit) != RET_TYPE.RESULT_SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.NVR_ERR_ALREADY_EXIST_INFO;
                return RET_TYPE.RESULT_FAILURE;
            }

            if (SendEventWithResponse(reqObj, targetUnit, EVENT_TYPE.REMOVE_UNIT) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAILURE;
            }

            // 삭제된 스케줄을 사용하던 카메라의 스케줄을 해제한다.
            if (reqObj.m_nSubCommand == SUB_REQ_TYPE.SCHEDULE_ID)
            {
                // Cameras are scanned after the schedule is gone. Each camera whose recording
                // schedule UID equals the deleted UID gets a separate UPDATE request.
                List<Unit> camList = new List<Unit>();
                GetUnitListFromObjlist(ref camList, UNIT_TYPE.CAMERA);
                foreach (Unit camUnit in camList)
                {
                    Camera eachCam = camUnit as Camera;
                    if (eachCam != null)
                    {
                        if (eachCam.m_Record.m_nScheduleUID == reqUnit.m_nUID)
                        {
                            // The sent Camera carries only the UID and zeroed scheduleUID and
                            // removedScheduleUID, not a copy of the registered camera.
                            Camera sendCam = new Camera();
                            sendCam.m_nUID = eachCam.m_nUID;
                            sendCam.m_Record.m_nScheduleUID = 0;
                            sendCam.m_Record.m_nRemovedScheduleUID = 0;

                            RequestObj req = new RequestObj();
                            // Each internally built request draws a fresh sequence ID from the
                            // manager instead of reusing the client's ID.
                            req.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                            req.m_nCommand = REQ_TYPE.UPDATE;
                            req.m_nSubCommand = SUB_REQ_TYPE.SCHEDULE_MODE;
                            req.m_lstData.Add(sendCam);

                            if (UpdateCameraSchedule(req) != RET_TYPE.RESULT_SUCCESS)
                            {
                                return RET_TYPE.RESULT_FAILURE;
                            }
                        }
                    }
                }
            }

            List<Unit> lstStorage = new List<Unit>();
            GetUnitListFromObjlist(ref lstStorage, UNIT_TYPE.STORAGE);

            // One request is built per registered storage, with no connection check. The first
            // remoting failure stops the loop, so storages later in the list receive nothing.
            foreach (Unit unitStorage in lstStorage)
            {
                RequestObj reqToStorage = new RequestObj();
                reqToStorage.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                reqToStorage.m_nCommand = reqObj.m_nCommand;
                reqToStorage.m_nSubCommand = reqObj.m_nSubCommand;
                reqToStorage.m_nStorageUID = unitStorage.m_nUID;
                reqToStorage.m_lstData.Add(targetUnit);
                if (RequestToRemoting(reqToStorage) != RET_TYPE.RESULT_SUCCESS)
                {
                    return RET_TYPE.RESULT_FAILURE;
                }
            }
            return RET_TYPE.RESULT_SUCCESS;
        }

        /// <summary>
        /// Deletes a network disk from the database and from the local storage's disk list, then
        /// forwards the unchanged request to remoting. A null payload or a missing local storage
        /// returns RESPONSE_FAILURE without a result code.
        /// </summary>
        private RET_TYPE DeleteNetworkDisk(RequestObj reqObj)
        {
            NetworkDiskInfo diskInfo = reqObj.m_lstData[0] as NetworkDiskInfo;
            StorageServer storage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (diskInfo == null || storage == null)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }

             // Update NetworkDisk Info to DB
            RequestDBObj dbReqObj = new RequestDBObj();
            dbReqObj.m_nQryMode = QUERY_MODE.DELETE_UNIT;
            dbReqObj.m_qryObj = diskInfo;

            // The database delete runs first; if it fails, the in-memory list is left as it was.
            if (RequestToDB(dbReqObj) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }

            // Update NetworkDisk Info to Storage internal list
            for (int i = 0; i < storage.m_lstDiskInfo.Count; i++)
            {
                DiskInfo disk = storage.m_lstDiskInfo[i];
                // The match here is by drive name (m_strName), whereas creation checks duplicates
                // by nas_path. The loop breaks after the first match, so at most one entry is
                // removed.
                if (disk.m_nDriveType == DRIVE_TYPE.NETWORKDISK && disk.m_strName.Equals(diskInfo.m_strName))
                {
                    storage.m_lstDiskInfo.RemoveAt(i);
                    UpdateUnitToObjlist(storage);
                    break;
                }
            }
            if (RequestToRemoting(reqObj) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESPONSE_FAILURE;
            }

            return RET_TYPE.RESULT_SUCCESS;
        }

        /// <summary>
        /// Applies a delete that a storage has sent back, by choosing on the exact runtime type of
        /// the first payload item; subclasses do not match. CheckUnitRelationalIntegrity runs at
        /// the end on every path that reaches it, including a type that matches neither branch, but
        /// not after an early return.
        /// </summary>
        private RET_TYPE OnDeleteUnit(RequestObj reqObj)
        {
            RET_TYPE ret = RET_TYPE.RESULT_FAILURE;

            Type tReqObj = reqObj.m_lstData[0].GetType();
            if (tReqObj == typeof(StorageServer))
            {
                // The code is reset to NVR_OK because the family deleter records an error only
                // while the code is still NVR_OK.
                reqObj.m_nResCode = RES_CODE.NVR_OK;
                Unit storage = reqObj.m_lstData[0] as Unit;
                if (storage == null)
                {
                    return RET_TYPE.RESULT_FAILURE;
                }
                ret = DeleteUnitFamilyWithResponse(reqObj, ref storage);
            }
            else if (tReqObj == typeof(Device))
            {
                if (reqObj.m_nSubCommand == SUB_REQ_TYPE.REPLACE_DEVICE)
                {
                    // A device replacement is passed whole to AddDeviceBeforeUpdate instead of
                    // being deleted here.
                    ret  = AddDeviceBeforeUpdate(reqObj);
                }
                else if (reqObj.m_nSubCommand == SUB_REQ_TYPE.REMOVE_DEVICE && reqObj.m_nParam != (int)DEVICE_CHANGE_CAUSE.MAC_CHANGED)
                {
                    reqObj.m_nResCode = RES_CODE.NVR_OK;
                    Unit device = reqObj.m_lstData[0] as Unit;
                    if (device == null)
                    {
                        return RET_TYPE.RESULT_FAILURE;
                    }

                    EventObj evt = new EventObj();
                    evt.m_nCommand = EVENT_TYPE.REMOVE_UNIT;
                    evt.m_nSubCommand = (SUB_EVENT_TYPE)reqObj.m_nSubCommand;
                    // The event shares the same list instance as the request. Units that
                    // DeleteUnitFamilyWithResponse appends to reqObj.m_lstData below are added to
                    // that same list.
                    evt.m_lstData = reqObj.m_lstData;
                    evt.m_lSessionID = reqObj.m_lSessionID;
                    EventToClient(evt);

                    ret = DeleteUnitFamilyWithResponse(reqObj, ref device);
                    UpdateArchivingScheduleWhenCameraDeleted(device);
                    // When the parent storage's pre-recording time changes after the removal, the
                    // storage is sent its new maximum and an update event is raised. Either
                    // failure overrides the ret from the family delete.
                    if(UpdateCameraPreRecordingTime(device.m_nParentPID))
                    {
                        StorageServer storageToUpdate = GetUnitFromObjlist(device.m_nParentPID) as StorageServer;
                        if (storageToUpdate != null)
                        {
                            if (UpdateStorageMaxPreRecTimeToStorage(storageToUpdate) != RET_TYPE.RESULT_SUCCESS)
                            {
                                return RET_TYPE.RESULT_FAILURE;
                            }
                            if (SendObjectEvent(storageToUpdate, EVENT_TYPE.UPDATE_UNIT, 0, SUB_EVENT_TYPE.MAX_PRERECTIMESEC_CHANGED) != RET_TYPE.RESULT_SUCCESS)
                            {
                                return RET_TYPE.RESULT_FAILURE;
                            }
                        }
                    }
                }
                else if (reqObj.m_nSubCommand == SUB_REQ_TYPE.REMOVE_DEVICE && reqObj.m_nParam == (int)DEVICE_CHANGE_CAUSE.MAC_CHANGED)
                {
                    reqObj.m_nResCode = RES_CODE.NVR_OK;
                    Unit device = reqObj.m_lstData[0] as Unit;
                    if (device != null)
                    {
                        // A MAC change deletes the device family by parent PID only and raises no
                        // events. A null device leaves ret at RESULT_FAILURE.
                        ret = DeleteUnitFamilyMACChangeDevice(device);
                    }
                }
            }
            CheckUnitRelationalIntegrity();
            return ret;
        }

        /// <summary>
        /// Deletes a device that an event reports, by mapping its OID to the master's UID first.
        /// The payload's m_nUID is overwritten with the found UID, and zero means the OID is
        /// unknown to the master.
        /// </summary>
        private RET_TYPE OnDeleteDeviceWithEvent(EventObj evtObj)
        {
            RET_TYPE ret = RET_TYPE.RESULT_FAILURE;

            Unit device = evtObj.m_lstData[0] as Unit;
            if (device != null)
            {
                device.m_nUID = GetUIDWithOIDFromObjlist(((Device)device).m_byteOID);
                if (device.m_nUID == 0)
                {
                    // 마스터에 디바이스 정보가 존재하지 않습니다.
                    return RET_TYPE.RESULT_FAILURE;
                }
                ret = DeleteUnitFamilyWithEvent(device);
            }

            return ret;
        }

        /// <summary>
        /// Deletes a unit and, recursively, every unit whose parent PID or LID equals its UID,
        /// children first. Example: storage S, device D under S, and camera C under D are deleted
        /// in the order C, D, S, each with its own REMOVE_UNIT event. Each child is appended to
        /// reqObj.m_lstData before it is deleted. The lock is taken again on each recursion, which
        /// the C# lock statement allows on the same thread.
        /// </summary>
        private RET_TYPE DeleteUnitFamilyWithResponse(RequestObj reqObj, ref Unit unit)
        {
            lock (lockObjList)
            {
                // The scan runs backwards, and Count is re-checked before each index because a
                // recursive call can remove several entries and shrink the list below i.
                for (int i = m_aObjectlist.Count - 1; i > -1; i--)
                {
                    if (m_aObjectlist.Count > i)
                    {
                        Unit deletingUnit = m_aObjectlist[i] as Unit;
                        if (deletingUnit != null)
                        {
                            if (deletingUnit.m_nParentPID == unit.m_nUID || deletingUnit.m_nParentLID == unit.m_nUID)
                            {
                                if (deletingUnit.m_nType == UNIT_TYPE.MONITOR && unit.m_nType == UNIT_TYPE.STORAGE)
                                {
                                    // 이 경우는 DB에서 패밀리별로 CASCADE 설정에 의해 이미 정보가 삭제되었으므로 건너뛴다.
                                    continue;
                                }
                                else
                                {
                                    reqObj.m_lstData.Add(deletingUnit);
                                    if (DeleteUnitFamilyWithResponse(reqObj, ref deletingUnit) == RET_TYPE.RESULT_FAILURE)
                                    {
                                        return RET_TYPE.RESULT_FAILURE;
                                    }
                                }
                            }
                        }
                    }
                }
                // A parent is removed only after all its children have been removed, and a child
                // failure returns before the parent is touched.
                if (DeleteUnitFromDB(unit) != RET_TYPE.RESULT_SUCCESS)
                {
                    if (reqObj.m_nResCode == RES_CODE.NVR_OK)
                        reqObj.m_nResCode = RES_CODE.NVR_ERR_DATABASE_QUERY;
                    return RET_TYPE.RESULT_FAILURE;
                }

                if (DeleteUnitFromObjlist(unit) != RET_TYPE.RESULT_SUCCESS)
                {
                    if (reqObj.m_nResCode == RES_CODE.NVR_OK)
                        reqObj.m_nResCode = RES_CODE.NVR_ERR_ALREADY_EXIST_INFO;
                    return RET_TYPE.RESULT_FAILURE;
                }

                if (unit.m_nType == UNIT_TYPE.CAMERA)
                {
                    // A deleted camera also has its slot freed in the local storage's activation
                    // list.
                    RemoveCameraInStorageActivateList(unit.m_nUID);
                }

                if (SendEventWithResponse(reqObj, unit, EVENT_TYPE.REMOVE_UNIT) != RET_TYPE.RESULT_SUCCESS)
                {
                    return RET_TYPE.RESULT_FAILURE;
                }
            }
            return RET_TYPE.RESULT_SUCCESS;
        }

        /// <summary>
        /// Deletes a unit and its descendants by parent PID only, children first, with the same
        /// backward scan as the other family deleters. It sends no event and sets no result code,
        /// and monitors under a storage get no special handling here.
        /// </summary>
        private RET_TYPE DeleteUnitFamilyMACChangeDevice(Unit unit)
        {
            lock (lockObjList)
            {
                for (int i = m_aObjectlist.Count - 1; i > -1; i--)
                {
                    if (m_aObjectlist.Count > i)
                    {
                        Unit deletingUnit = m_aObjectlist[i] as Unit;
                        if (deletingUnit != null && deletingUnit.m_nParentPID == unit.m_nUID)
                        {
                            if (DeleteUnitFamilyMACChangeDevice(deletingUnit) == RET_TYPE.RESULT_FAILURE)
                            {
                                return RET_TYPE.RESULT_FAILURE;
                            }
                        }
                    }
                }
                if (DeleteUnitFromDB(unit) != RET_TYPE.RESULT_SUCCESS)
                {
                    return RET_TYPE.RESULT_FAILURE;
                }

                if (DeleteUnitFromObjlist(unit) != RET_TYPE.RESULT_SUCCESS)
                {
                    return RET_TYPE.RESULT_FAILURE;
                }

                if (unit.m_nType == UNIT_TYPE.CAMERA)
                {
                    RemoveCameraInStorageActivateList(unit.m_nUID);
                }
            }
            return RET_TYPE.RESULT_SUCCESS;
        }

        /// <summary>
        /// Frees the first of the local storage's 512 activation slots that holds camUID by writing
        /// 0 into it. If no slot matches, it still returns success; it fails only when the local
        /// storage is missing.
        /// </summary>
        private RET_TYPE RemoveCameraInStorageActivateList(uint camUID)
        {
            StorageServer storage = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (storage == null)
            {
                return RET_TYPE.RESULT_FAILURE;
            }

            for (int i = 0; i < 512; i++)
            {
                if (camUID == storage.m_arrActivatedCamUID[i])
                {
                    storage.m_arrActivatedCamUID[i] = 0;
                    // The log shows the new slot value, which is always 0, not the removed UID.
                    OutputDebugString(2, "RemoveCameraInStorageActivateList", string.Format("$$$$$$ Activate index[{0}] camera UID[{1}] $$$$$", i, 0), null);
                    break;
                }
            }

            return RET_TYPE.RESULT_SUCCESS;
        }

        /// <summary>
        /// Deletes the same family as DeleteUnitFamilyWithResponse, with the same monitor skip, but
        /// for deletes driven by events. Each removed unit is marked REMOVE_UNIT and sent as an
        /// object event instead of a response, and nothing is appended to a request.
        /// </summary>
        private RET_TYPE DeleteUnitFamilyWithEvent(Unit unit)
        {
            lock (lockObjList)
            {
                for (int i = m_aObjectlist.Count - 1; i > -1; i--)
                {
                    if (m_aObjectlist.Count > i)
                    {
                        Unit deletingUnit = m_aObjectlist[i] as Unit;
                        if (deletingUnit != null)
                        {
                            if (deletingUnit.m_nParentPID == unit.m_nUID || deletingUnit.m_nParentLID == unit.m_nUID)
                            {
                                if (deletingUnit.m_nType == UNIT_TYPE.MONITOR && unit.m_nType == UNIT_TYPE.STORAGE)
                                {
                                    // 이 경우는 DB에서 패밀리별로 CASCADE 설정에 의해 이미 정보가 삭제되었으므로 건너뛴다.
                                    continue;
                                }
                                else
                                {
                                    if (DeleteUnitFamilyWithEvent(deletingUnit) == RET_TYPE.RESULT_FAILURE)
                                    {
                                        return RET_TYPE.RESULT_FAILURE;
                                    }
                                }
                            }
                        }
                    }
                }

                if (DeleteUnitFromDB(unit) != RET_TYPE.RESULT_SUCCESS)
                {
                    return RET_TYPE.RESULT_FAILURE;
                }

                if (DeleteUnitFromObjlist(unit) != RET_TYPE.RESULT_SUCCESS)
                {
                    return RET_TYPE.RESULT_FAILURE;
                }

                if (unit.m_nType == UNIT_TYPE.CAMERA)
                {
                    RemoveCameraInStorageActivateList(unit.m_nUID);
                }

                unit.m_nEventType = EVENT_TYPE.REMOVE_UNIT;

                // The event is sent after the database and object-list removals, so listeners
                // never receive a removal for a unit that is still registered.
                if (SendObjectEvent(unit, EVENT_TYPE.REMOVE_UNIT, 0, SUB_EVENT_TYPE.NONE) != RET_TYPE.RESULT_SUCCESS)
                {
                    return RET_TYPE.RESULT_FAILURE;
                }
            }
            return RET_TYPE.RESULT_SUCCESS;
        }

        /// <summary>
        /// Deletes one unit but keeps its children. When the unit is a storage, each direct child
        /// by PID or LID is re-parented to the master server and updated as DISCONNECTED. Children
        /// of other unit types are left unchanged.
        /// </summary>
        private RET_TYPE DeleteUnitAndMoveChildWithResponse(RequestObj reqObj)
        {

            Unit reqUnit = (Unit)reqObj.m_lstData[0];
            // The event type is set on the payload object. reqUnit is then replaced by the
            // registered instance, which does not get this assignment.
            reqUnit.m_nEventType = EVENT_TYPE.REMOVE_UNIT;
            reqUnit = GetUnitFromObjlist(reqUnit.m_nUID);
            if (reqUnit == null)
            {

                // An unregistered UID is reported as NVR_ERR_ALREADY_EXIST_INFO, but only if no
                // error code was recorded earlier.
                if (reqObj.m_nResCode == RES_CODE.NVR_OK)
                    reqObj.m_nResCode = RES_CODE.NVR_ERR_ALREADY_EXIST_INFO;
                return RET_TYPE.RESULT_FAILURE;
            }

            lock (lockObjList)
            {
                for (int i = 0; i < m_aObjectlist.Count; i++)
                {
                    Unit updatingUnit = m_aObjectlist[i] as Unit;
                    if (updatingUnit != null)
                    {
                        if (updatingUnit.m_nParentPID == reqUnit.m_nUID || updatingUnit.m_nParentLID == reqUnit.m_nUID)
                        {
                            // Parent가 Storage일 경우에만 PID가 MasterServer로 변경되어야 하므로
                            //  그 외의 경우는 DB Update를 하지 않는다.
                            if (reqUnit.m_nType == UNIT_TYPE.STORAGE)
                            {
                                // Depth만큼 Device 정보 Update
                                MasterServer master = GetMasterServerFromObjlist();
                                // depth is the master's depth minus the storage's. For example, a
                                // master at m_nDepthP 0 and a storage at 1 give -1, which
                                // UpdateUnitFamilyWithResponse receives for the moved family.
                                int depth = master.m_nDepthP - reqUnit.m_nDepthP;

                                // DB Update
                                updatingUnit.m_nParentPID = master.m_nUID;
                                // Each moved child is appended to the response data before its
                                // family update runs.
                                reqObj.m_lstData.Add(updatingUnit);
                                if (UpdateUnitFamilyWithResponse(reqObj, ref updatingUnit, depth, true, UNIT_STATUS.DISCONNECTED) != RET_TYPE.RESULT_SUCCESS)
                                {
                                    return RET_TYPE.RESULT_FAILURE;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                }
            }
            // The parent's database and object-list removal and its event run after the lock is
            // released, once all children have been moved.
            if (DeleteUnitFromDB(reqUnit) != RET_TYPE.RESULT_SUCCESS)
            {
                if (reqObj.m_nResCode == RES_CODE.NVR_OK)
                    reqObj.m_nResCode = RES_CODE.NVR_ERR_DATABASE_QUERY;
                return RET_TYPE.RESULT_FAILURE;
            }

            if (DeleteUnitFromObjlist(reqUnit) != RET_TYPE.RESULT_SUCCESS)
            {
                if (reqObj.m_nResCode == RES_CODE.NVR_OK)
                    reqObj.m_nResCode = RES_CODE.NVR_ERR_ALREADY_EXIST_INFO;
                return RET_TYPE.RESULT_FAILURE;
            }

            if (SendEventWithResponse(reqObj, reqUnit, EVENT_TYPE.REMOVE_UNIT) != RET_TYPE.RESULT_SUCCESS)
            {
                return RET_TYPE.RESULT_FAILURE;
            }
            return RET_TYPE.RESULT_SUCCESS;
        }
    }
}
