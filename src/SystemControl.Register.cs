/*
 * Registers, finalizes, disconnects and deletes units (storage servers and devices) in the object
 * list and the local DB, and forwards registration requests through remoting. CreateUnit and
 * OnCreateUnit route a request by sub command. The Register* methods check the request, write the
 * unit to the DB and the list, then call RequestToRemoting, and undo both writes if that call
 * fails. The On* handlers update units that are already registered, send status events and, for
 * the local storage, start the service timers. Changes to the list are made under lockObjList, and
 * m_hDeviceDisconnectDoneEvent is signalled for HALT_CLIENT disconnects.
 */
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using CommonUtil;
using MSLib.MSInfo;
using PipLibrary;
using System;
using System.Collections.Generic;

namespace DllMstrSysMan
{
    partial class SystemControl
    {
        /// <summary>
        /// Resets the status of the requested device and every unit in its family, saves the change
        /// and sends it out. It stops at the first DB or list failure and sets a result code, so
        /// family members handled before that point stay updated.
        /// </summary>
        private CommonLib.RET_TYPE OnDisconnectDevice(CommonLib.RequestObj reqObj)
        {
            // The incoming sub command is saved before the field is overwritten, because every
            // later branch tests subReq; the request leaves this method carrying ADD_DEVICE.
            SUB_REQ_TYPE subReq = reqObj.m_nSubCommand;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.ADD_DEVICE;

            List<BaseObj> allDeviceList = new List<BaseObj>();
            List<Unit> deviceFamilyList = new List<Unit>();

            // Only the UID of the first data item is used, and the entry looked up in the object
            // list is what gets changed, not the object passed in. The cast throws if the first
            // item is not a Unit.
            Device deviceReq = (GetUnitFromObjlist(((Unit)reqObj.m_lstData[0]).m_nUID) as Device);
            if (deviceReq == null)
            {
                reqObj.m_nResCode = RES_CODE.INVALIED_DEVICE_ID;
                return RET_TYPE.FAIL;
            }

            GetDeviceFamilyFromObjlist(ref deviceFamilyList, deviceReq.m_nUID);

            for (int i = 0; i < deviceFamilyList.Count; i++)
            {
                // The reset comes before any deny flag is added, so a flag added further down is
                // not cleared in the same pass.
                deviceFamilyList[i].SetUnitStatus((int)UNIT_STATUS.NONE);

                if (deviceFamilyList[i].m_nType == UNIT_TYPE.CAMERA)
                {
                    ((Camera)deviceFamilyList[i]).SetRecordFailStatus(RECORD_SUB_FAIL.NONE);
                }

                // Two cases mark a unit as denied by the master and write it to the DB: a
                // device-info request whose original sub command was SET_DEVICE_CFG, and a login
                // answered with ERR_LOGIN_NOT_ALLOWED. If the DB write fails, the method returns
                // before the object list is touched for that unit.
                if (reqObj.m_nCommand == REQ_TYPE.REQ_DEVICE_INFO && subReq == SUB_REQ_TYPE.SET_DEVICE_CFG)
                {
                    deviceFamilyList[i].AddUnitStatus((int)UNIT_STATUS.LOGIN_DENY_BY_MASTER);
                    if (UpdateUnitToDB(deviceFamilyList[i]) != RET_TYPE.SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.FAIL_LOCAL_DB;
                        return RET_TYPE.FAIL;
                    }
                }

                if ((reqObj.m_nCommand == REQ_TYPE.REQ_DEVICE_LOGIN) && 
                    (reqObj.m_nResCode == RES_CODE.ERR_LOGIN_NOT_ALLOWED))
                {
                    deviceFamilyList[i].AddUnitStatus((int)UNIT_STATUS.LOGIN_DENY_BY_MASTER);
                    if (UpdateUnitToDB(deviceFamilyList[i]) != RET_TYPE.SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.FAIL_LOCAL_DB;
                        return RET_TYPE.FAIL;
                    }

                    NVRUtil.OutputDebugString(OUTPUT_LEVEL.NORMAL, this,
                       String.Format("OnDisconnectDevice - Because of response[ERR_LOGIN_NOT_ALLOWED], Set device Disable."));
                }

                // The list update runs under lockObjList, the same lock RegisterDevice and
                // OnCreateStorage hold while changing the list. This failure path signals the done
                // event for HALT_CLIENT, as do the send-failure path and the normal end; the
                // DB-failure returns above do not.
                lock (lockObjList)
                {
                    if (UpdateUnitToObjlist(deviceFamilyList[i]) != RET_TYPE.SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.FAIL_OBJ_LIST;
                        if (subReq == SUB_REQ_TYPE.HALT_CLIENT)
                        {
                            m_hDeviceDisconnectDoneEvent.Set();
                        }
                        return RET_TYPE.FAIL;
                    }
                }

                allDeviceList.Add(deviceFamilyList[i]);
            }

            // With SET_DEVICE_DISABLE no event is sent. Any other sub command sends the whole
            // updated family in one DEVICE_STATUS_UPDATE event.
            if (subReq != SUB_REQ_TYPE.SET_DEVICE_DISABLE)
            {
                if (SendEventObjListWithResponse(reqObj, allDeviceList, EVENT_TYPE.DEVICE_STATUS_UPDATE) != RET_TYPE.SUCCESS)
                {
                    if (subReq == SUB_REQ_TYPE.HALT_CLIENT)
                    {
                        m_hDeviceDisconnectDoneEvent.Set();
                    }
                    return RET_TYPE.FAIL;
                }
            }

            if (subReq == SUB_REQ_TYPE.HALT_CLIENT)
            {
                m_hDeviceDisconnectDoneEvent.Set();
            }

            // For a device-info request and for a refused login, the request data is replaced with
            // the updated family. Otherwise it keeps the single unit it came in with.
            if (reqObj.m_nCommand == REQ_TYPE.REQ_DEVICE_INFO)
            {
               reqObj.m_lstData.Clear();
               reqObj.m_lstData.AddRange(deviceFamilyList);
            }

            if (reqObj.m_nCommand == REQ_TYPE.REQ_DEVICE_LOGIN && reqObj.m_nResCode == RES_CODE.ERR_LOGIN_NOT_ALLOWED)
            {
               reqObj.m_lstData.Clear();
               reqObj.m_lstData.AddRange(deviceFamilyList);
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Clears the status of the unit named by the event and of its family. An unknown UID is
        /// ignored and the result is still SUCCESS.
        /// </summary>
        private CommonLib.RET_TYPE OnEventDisconnectUnit(CommonLib.EventObj eventObj)
        {
            Unit pUnit = GetUnitFromObjlist(eventObj.m_nUID);
            if (pUnit != null)
            {
                UpdateUnitFamilyWithEvent(ref pUnit, 0, false, UNIT_STATUS.NONE);
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Routes a creation request by sub command. Schedules, holidays, archiving schedules and
        /// network disks are marked for a synchronous response before their handler runs. Devices
        /// are registered with bModifyRegister false, so the capacity and duplication checks apply.
        /// An unknown sub command sets INVALID_REQUEST and returns FAIL.
        /// </summary>
        private CommonLib.RET_TYPE CreateUnit(CommonLib.RequestObj reqObj)
        {
            RET_TYPE ret = RET_TYPE.FAIL;

            switch (reqObj.m_nSubCommand)
            {
                case SUB_REQ_TYPE.ADD_STORAGE:
                    ret = RegisterStorage(reqObj);
                    break;
                case SUB_REQ_TYPE.ADD_DEVICE:
                    ret = RegisterDevice(reqObj, false);
                    break;
                case SUB_REQ_TYPE.SET_SCH:
                    reqObj.m_bSyncResponse = true;
                    ret = CreateSchedule(reqObj);
                    break;
                case SUB_REQ_TYPE.SET_HOLIDAY:
                    reqObj.m_bSyncResponse = true;
                    ret = CreateHoliday(reqObj);
                    break;
                case SUB_REQ_TYPE.CREATE_ARCHIVING_SCH:
                    reqObj.m_bSyncResponse = true;
                    ret = CreateArchivingSchedule(reqObj);
                    break;
                case SUB_REQ_TYPE.CREATE_NETWORKDISK:
                    reqObj.m_bSyncResponse = true;
                    ret = CreateNetworkDisk(reqObj);
                    break;
                default:
                    reqObj.m_nResCode = RES_CODE.INVALID_REQUEST;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Routes to the handlers that finalize a created unit. CONNECT_DEVICE and CAMERA exist
        /// only here, and the schedule cases exist only in CreateUnit. An unknown sub command
        /// returns FAIL without setting a result code.
        /// </summary>
        private RET_TYPE OnCreateUnit(CommonLib.RequestObj reqObj)
        {
            RET_TYPE ret = RET_TYPE.FAIL;

            switch (reqObj.m_nSubCommand)
            {
                case SUB_REQ_TYPE.ADD_STORAGE:
                    ret = OnCreateStorage(reqObj);
                    break;
                case SUB_REQ_TYPE.ADD_DEVICE:
                    ret = OnCreateDevice(reqObj);
                    break;
                case SUB_REQ_TYPE.SET_HOLIDAY:
                    ret = OnCreateHoliday(reqObj);
                    break;
                case SUB_REQ_TYPE.CONNECT_DEVICE:
                    ret = OnConnectDevice(reqObj);
                    break;
                case SUB_REQ_TYPE.CAMERA:
                    ret = OnCreateCamera(reqObj);
                    break;
                default:
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Picks the delete path from the exact runtime type of the first data item; the == test
        /// does not match derived types. A storage server has its children moved, and a device is
        /// deleted together with its family. An empty data list returns FAIL.
        /// </summary>
        private RET_TYPE DeleteGarbageUnit(RequestObj reqObj)
        {
            RET_TYPE ret = RET_TYPE.FAIL;
            if (reqObj.m_lstData.Count > 0)
            {
                Type type = reqObj.m_lstData[0].GetType();
                if (type == typeof(StorageServer))
                {
                    ret = DeleteUnitAndMoveChildWithResponse(reqObj);
                }
                else if (type == typeof(Device))
                {
                    Unit pUnit = reqObj.m_lstData[0] as Unit;
                    if (pUnit != null)
                    {
                        ret = DeleteUnitFamilyWithResponse(reqObj, ref pUnit);
                    }
                }
                else
                {
                    ret = (RET_TYPE)1;
                }
            }

            return ret;
        }

        /// <summary>
        /// Removes temporary devices whose model, address and port all match the device being
        /// registered, deleting each from the DB first and then from the list. For example, a temp
        /// entry at the same address but port 8080 survives when port 80 is registered. The first
        /// failure returns FAIL, and deletions already made stay done.
        /// </summary>
        private RET_TYPE DeleteSameTempDevice(Device regDevice)
        {
            List<Unit> unitList = new List<Unit>();
            GetUnitListFromObjlist(ref unitList, UNIT_TYPE.DEVICE_TEMP);
            for (int i = unitList.Count - 1; i >= 0; i--)
            {
                Device pDevice = unitList[i] as Device;
                if (pDevice != null &&
                        pDevice.m_strModelName == regDevice.m_strModelName && // 임시 dev타입 제거 관련 오류 수정(IP는 동일하고 PORT가 다른 경우 모두 지우는 이슈 발생)
                        pDevice.m_strAddress == regDevice.m_strAddress &&
                        pDevice.m_nDevicePort == regDevice.m_nDevicePort)
                {
                    if (DeleteUnitFromDB(pDevice) != RET_TYPE.SUCCESS)
                    {
                        return RET_TYPE.FAIL;
                    }

                    if (DeleteUnitFromObjlist(pDevice) != RET_TYPE.SUCCESS)
                    {
                        return RET_TYPE.FAIL;
                    }
                }
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Removes temporary devices with the same MAC, compared without regard to case, so upper-
        /// and lower-case forms match. A device is removed only when its status equals
        /// ERR_LOGIN_CREDENTIAL exactly; a status that has that flag combined with others is not
        /// matched.
        /// </summary>
        private RET_TYPE DeleteSameTempDeviceWithMAC(Device regDevice)
        {
            List<Unit> unitList = new List<Unit>();
            GetUnitListFromObjlist(ref unitList, UNIT_TYPE.DEVICE_TEMP);
            for (int i = unitList.Count - 1; i >= 0; i--)
            {
                Device pDevice = unitList[i] as Device;
                if (pDevice != null &&
                        (pDevice.m_strMACAddress.Equals(regDevice.m_strMACAddress, StringComparison.OrdinalIgnoreCase)) &&
                        (pDevice.m_nStatus == (int)UNIT_STATUS.ERR_LOGIN_CREDENTIAL))
                {
                    if (DeleteUnitFromDB(pDevice) != RET_TYPE.SUCCESS)
                    {
                        return RET_TYPE.FAIL;
                    }

                    if (DeleteUnitFromObjlist(pDevice) != RET_TYPE.SUCCESS)
                    {
                        return RET_TYPE.FAIL;
                    }
                }
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Registers a storage server as a root unit (depth 0, parent 0) in SERVER_REG_WAIT and
        /// stamps it with the master's MAC. It writes the unit to the DB and inserts it into the
        /// list before forwarding the request through remoting, with the new UID set as the target
        /// storage.
        /// </summary>
        private CommonLib.RET_TYPE RegisterStorage(CommonLib.RequestObj reqObj)
        {
            StorageServer pStorage = reqObj.m_lstData[0] as StorageServer;
            if (pStorage == null)
            {
                return RET_TYPE.FAIL;
            }

            if (CheckStorageDuplication(pStorage) != RET_TYPE.SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.ERR_REDUNDANT_STORAGE;
                return RET_TYPE.FAIL;
            }

            // This needs the master's network info to have at least one NIC entry; an empty list
            // throws here.
            pStorage.m_strMasterMAC = this.GetMasterServerFromObjlist().m_NetworkInfo.m_lstNicInfo[0].m_strMACAddress;
            pStorage.m_nDepthP = 0;
            pStorage.m_nParentPID = 0;
            pStorage.SetUnitStatus((int)UNIT_STATUS.SERVER_REG_WAIT);

            Unit pUnit = pStorage;
            if (CreateUnitToDB(ref pUnit) != RET_TYPE.SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.FAIL_LOCAL_DB;
                return RET_TYPE.FAIL;
            }

            // The UID test comes after the DB write, which takes the unit by ref. Only a storage
            // other than the local one is switched to WORKING at this point.
            if (pUnit.m_nUID != DEF_NETWORK.LOCAL_STORAGE_UID)
            {
                pStorage.m_nServerMode = SERVER_MODE.WORKING;
            }

            if (InsertUnitToObjlist(pUnit) != RET_TYPE.SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.FAIL_OBJ_LIST;
                return RET_TYPE.FAIL;
            }

            reqObj.m_nStorageUID = pStorage.m_nUID;
            if (RequestToRemoting(reqObj) != RET_TYPE.SUCCESS)
            {
                // If the remote request fails, the DB row and the list entry written above are
                // deleted so the next registration does not find a stale storage.
                DeleteUnitFromDB(pUnit);
                DeleteUnitFromObjlist(pUnit);
                return RET_TYPE.FAIL;
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Returns FAIL when any registered storage not marked UNIT_REMOVED shares at least one
        /// peer address with the new storage and uses the same remote storage port. For example,
        /// existing peers {A, B} on port P against new peers {B} on port P is a duplicate, while
        /// port P+1 is not.
        /// </summary>
        private RET_TYPE CheckStorageDuplication(StorageServer storage)
        {
            List<Unit> storageList = new List<Unit>();
            GetUnitListFromObjlist(ref storageList, UNIT_TYPE.STORAGE_SERVER);
            foreach (StorageServer stg in storageList)
            {
                foreach (string addr in storage.m_lstPeerAddress)
                {
                    foreach (string regAddr in stg.m_lstPeerAddress)
                    {
                        if (regAddr == addr
                            && stg.m_NetworkInfo.m_nStorageRemotePort == storage.m_NetworkInfo.m_nStorageRemotePort
                            && stg.m_nStatus != (int)UNIT_STATUS.UNIT_REMOVED)
                        {
                            return RET_TYPE.FAIL;
                        }
                    }
                }
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Finalizes a storage. It marks the storage as ping-capable, puts a blank entry at the
        /// front of its system NIC list, and may apply default disk settings. It then updates the
        /// list and the DB, sends STORAGE_ADDED, and pushes the unit list to the storage. Each step
        /// returns FAIL on error, and the later steps do not run.
        /// </summary>
        private CommonLib.RET_TYPE OnCreateStorage(CommonLib.RequestObj reqObj)
        {
            Unit pUnit = reqObj.m_lstData[0] as Unit;
            if (pUnit == null)
            {
                return RET_TYPE.FAIL;
            }

            bool bSetDefaultDiskSetting = false;

            pUnit.AddUnitStatus((int)UNIT_STATUS.PING_SUPPORTED);

            StorageServer pStorage = pUnit as StorageServer;
            if (pStorage == null)
            {
                return RET_TYPE.FAIL;
            }

            AddAnyAddressToStorageSysNic(pStorage);

            // Only the value "Y", compared without regard to case, applies the defaults; any other
            // value, including a missing one, skips them.
            string IsDefSetting = MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "DiskDefaultSetting");

            if (string.Equals(IsDefSetting, "Y", StringComparison.OrdinalIgnoreCase))
            {
                SetDefaultDiskSetting(ref pStorage);
                bSetDefaultDiskSetting = true;
            }

            lock (lockObjList)
            {                
                if (pStorage.m_nUID != DEF_NETWORK.LOCAL_STORAGE_UID)
                {
                    pStorage.m_nServerMode = SERVER_MODE.WORKING;
                }

                if (UpdateUnitToObjlist(pUnit) != RET_TYPE.SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.FAIL_OBJ_LIST;
                    return RET_TYPE.FAIL;
                }
            }

            if (UpdateUnitToDB(pUnit) != RET_TYPE.SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.FAIL_LOCAL_DB;
                return RET_TYPE.FAIL;
            }

            if (SendEventWithResponse(reqObj, pUnit, EVENT_TYPE.STORAGE_ADDED) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }

            if (SendUnitListInfoToStorage(pUnit, bSetDefaultDiskSetting) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }

            // The INI flag is set to "N" only after the event and the unit-list send have both
            // succeeded. If either fails, the flag stays "Y" and the defaults are applied again on
            // the next storage creation.
            if (bSetDefaultDiskSetting)
            {
                MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "DiskDefaultSetting", "N");
                NVRUtil.OutputDebugString(OUTPUT_LEVEL.IMPORTANT, this,
                    String.Format("#### MstrSysMan: - Set Default Disk setting on service first start"));
            }

            // Local storage only: the master's first NIC takes the storage's IP and MAC and is
            // saved. A DB failure returns before any of the four timers is started.
            if (pUnit.m_nUID == DEF_NETWORK.LOCAL_STORAGE_UID)
            {
                MasterServer pMaster = GetMasterServerFromObjlist();
                SyncMasterNic1InfoFromStorageNicInfo(pMaster, pStorage);
                if (UpdateUnitToDB(pMaster) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }

                StartHeartBeatTimer();
                StartRecordDataDeleteTimer();
                StartTimeChangeTimer();
                StartListenCheckTimer();
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Inserts a new default NicInfo at the front of the system NIC list. This happens only
        /// when the list is non-empty and its first entry's MAC differs from the all-zero literal;
        /// an empty list is left as it is.
        /// </summary>
        private void AddAnyAddressToStorageSysNic(StorageServer storage)
        {
            if (storage.m_SystemCfg.m_lstNicInfo.Count > 0 &&
                storage.m_SystemCfg.m_lstNicInfo[0].m_strMACAddress != "00:00:00:00:00:00")
            {
                storage.m_SystemCfg.m_lstNicInfo.Insert(0, new NicInfo());
            }       
        }

        /// <summary>
        /// Copies only the IP and MAC of the first NIC. Both the master's list and the storage's
        /// list need at least one entry.
        /// </summary>
        private void SyncMasterNic1InfoFromStorageNicInfo(MasterServer master, StorageServer storage)
        {
            master.m_NetworkInfo.m_lstNicInfo[0].m_strIPAddress = storage.m_NetworkInfo.m_lstNicInfo[0].m_strIPAddress;
            master.m_NetworkInfo.m_lstNicInfo[0].m_strMACAddress = storage.m_NetworkInfo.m_lstNicInfo[0].m_strMACAddress;
        }

        /// <summary>
        /// Registers a device under a storage. There must be at least one storage, and the first
        /// storage must have the ACTIVE bit set. A new registration (bModifyRegister false) must
        /// pass the capacity and duplication checks and is stored as DEVICE_TEMP. Stale temp
        /// entries that match by address or by MAC are removed while the lock is held. The DB
        /// write, the list insert and the remoting call follow outside the lock, and the first two
        /// are undone if remoting fails.
        /// </summary>
        private CommonLib.RET_TYPE RegisterDevice(CommonLib.RequestObj reqObj, bool bModifyRegister)
        {
            Device device = reqObj.m_lstData[0] as Device;
            if (device == null)
            {
                return RET_TYPE.FAIL;
            }

            List<Unit> storageList = new List<Unit>();
            GetUnitListFromObjlist(ref storageList, UNIT_TYPE.STORAGE_SERVER);
            if (storageList.Count == 0)
            {
                reqObj.m_nResCode = RES_CODE.FAIL_INVALED_STORAGE_ID;
                return RET_TYPE.FAIL;
            }

            // This is a bit test, so other status flags set alongside ACTIVE still pass. Only the
            // first storage in the list is checked.
            if ((storageList[0].m_nStatus & (int)UNIT_STATUS.ACTIVE) != (int)UNIT_STATUS.ACTIVE)
            {
                reqObj.m_nResCode = RES_CODE.FAIL_INVALED_STORAGE_ID;
                return RET_TYPE.FAIL;
            }

            lock (lockObjList)
            {
                if (!bModifyRegister)
                {
                    if (CheckDeviceFullBeforeRegister() != RET_TYPE.SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.MAX_DEVICE;
                        return RET_TYPE.FAIL;
                    }

                    if (CheckDeviceDuplication(device) != RET_TYPE.SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.ERR_REDUNDANT_DEVICE;
                        return RET_TYPE.FAIL;
                    }

                    device.m_nType = UNIT_TYPE.DEVICE_TEMP;
                }

                device.m_nDepthP = 1;
                device.SetUnitStatus((int)UNIT_STATUS.SERVER_REG_WAIT);

                if (DeleteSameTempDevice(device) != RET_TYPE.SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.FAIL_OBJ_LIST;
                    return RET_TYPE.FAIL;
                }

                if (DeleteSameTempDeviceWithMAC(device) != RET_TYPE.SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.FAIL_OBJ_LIST;
                    return RET_TYPE.FAIL;
                }
            }

            Unit pUnit = device;
            if (CreateUnitToDB(ref pUnit) != RET_TYPE.SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.FAIL_LOCAL_DB;
                return RET_TYPE.FAIL;
            }

            if (InsertUnitToObjlist(pUnit) != RET_TYPE.SUCCESS)
            {
                reqObj.m_nResCode = RES_CODE.FAIL_OBJ_LIST;
                return RET_TYPE.FAIL;
            }

            // The target storage UID is taken from the device's parent PID, which this method does
            // not set, so it comes from the request data.
            reqObj.m_nStorageUID = device.m_nParentPID;
            if (RequestToRemoting(reqObj) != RET_TYPE.SUCCESS)
            {
                DeleteUnitFromDB(pUnit);
                DeleteUnitFromObjlist(pUnit);
                return RET_TYPE.FAIL;
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Gathers overlapped, IP, reserved and IO-box devices into one list. Address type 1
        /// compares address and port, NQDDNS compares the DDNS ID, and any other address type never
        /// counts as a duplicate. Units marked UNIT_REMOVED are skipped.
        /// </summary>
        private RET_TYPE CheckDeviceDuplication(Device device)
        {
            List<Unit> deviceList = new List<Unit>();
            GetUnitListFromObjlist(ref deviceList, UNIT_TYPE.DEVICE_OVERLAPPED);    //overlapped camera도 포함
            GetUnitListFromObjlist(ref deviceList, UNIT_TYPE.IP_DEVICE);
            GetUnitListFromObjlist(ref deviceList, UNIT_TYPE.DEVICE_RESERVED);
            GetUnitListFromObjlist(ref deviceList, UNIT_TYPE.IO_BOX);
            foreach (Device dev in deviceList)
            {
                if (device.m_nAddressType == 1)
                {
                    if (dev.m_strAddress == device.m_strAddress &&
                        dev.m_nDevicePort == device.m_nDevicePort &&
                        dev.m_nStatus != (int)UNIT_STATUS.UNIT_REMOVED)
                    {
                        return RET_TYPE.FAIL;
                    }
                }
                else if (device.m_nAddressType == (int)Device.ADDRESS_TYPE.NQDDNS)
                {
                    if (dev.m_strDDNSID == device.m_strDDNSID &&
                        dev.m_nStatus != (int)UNIT_STATUS.UNIT_REMOVED)
                    {
                        return RET_TYPE.FAIL;
                    }
                }
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Counts the same four device types and returns FAIL once the count reaches the limit. For
        /// example, with a limit of 64 and 64 devices present, the 65th registration is refused.
        /// When the stored maximum equals MAX_CHANNEL_FOR_CAMERA64_1, its negation is used as the
        /// limit.
        /// </summary>
        private RET_TYPE CheckDeviceFullBeforeRegister()
        {
            List<Unit> deviceList = new List<Unit>();
            GetUnitListFromObjlist(ref deviceList, UNIT_TYPE.DEVICE_OVERLAPPED);    //overlapped camera도 포함
            GetUnitListFromObjlist(ref deviceList, UNIT_TYPE.DEVICE_RESERVED);
            GetUnitListFromObjlist(ref deviceList, UNIT_TYPE.IP_DEVICE);
            GetUnitListFromObjlist(ref deviceList, UNIT_TYPE.IO_BOX);
            MasterServer pMaster = this.GetMasterServerFromObjlist();
           
            int iMaxDevice = 0;
            if(pMaster.m_regInfo.m_nMaxDeviceCount == (int)MAX_CHANNEL_COUNT.MAX_CHANNEL_FOR_CAMERA64_1 )
            {
                iMaxDevice = pMaster.m_regInfo.m_nMaxDeviceCount * -1;
            }
            else
            {
                iMaxDevice = pMaster.m_regInfo.m_nMaxDeviceCount;
            }


            if (deviceList.Count >= iMaxDevice)
            {
                return RET_TYPE.FAIL;
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Counts VIDEO_SOURCE units whose OID byte 7 equals MAIN, and skips other unit types.
        /// Counting stops at the first video source that is not a Video or not MAIN, so [main,
        /// main, sub, main] gives 2. The foreach cast throws if an item is not a Unit.
        /// </summary>
        private int GetDeviceVideoSourceCount(List<BaseObj> unitList)
        {
            int iCnt = 0;
            foreach (Unit unit in unitList)
            {
                if (unit.m_nType == UNIT_TYPE.VIDEO_SOURCE)
                {
                    Video video = unit as Video;
                    if (video == null || video.m_byteOID[7] != (int)PIPDEF.STREAM_TYPE.MAIN)
                        break;
                    iCnt++;
                }
            }
            return iCnt;
        }
    }
}
