/*
 * Handles update requests for storage servers and devices, and sweeps the shared unit list for
 * units whose parent link is broken. A device update goes through UpdateDevice. If the device
 * stays under the same storage, UpdateDeviceRegister checks for duplicates and model changes and
 * applies the name and description. It then either answers at once, sending back the device's
 * cameras, or sends the changed registration to the parent storage through
 * RequestUpdateDeviceRegisterToStorage. A MAC change goes through UpdateDeviceChange, which builds
 * a new Device and re-registers it. Reads and writes of m_aObjectlist are guarded by lockObjList,
 * and m_hDeviceDisconnectDoneEvent is waited on to let a device disconnect finish before it is
 * re-registered.
 */
using System;
using System.Text;
using System.Collections.Generic;

using CommonLib;
using CommonLib.Control;

using MSLib;
using MSLib.Utility;





using System.Management;

using System.Net.NetworkInformation;
using CommonLib.Units;

namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        /// <summary>
        /// Stamps the request with a fresh sequence ID, points it at the local storage UID and
        /// sends it by remoting. It returns ERR_FAIL only when RequestToRemoting fails, and no
        /// response code is set here.
        /// </summary>
        RET_TYPE RestartStorageService(RequestObj resObj)
        {
            resObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            resObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;

            if (RET_TYPE.SUCCESS != RequestToRemoting(resObj))
                return RET_TYPE.ERR_FAIL;

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Applies an updated storage unit in a fixed order: database, then the object list, then
        /// an UPDATE_STORAGE event that waits for a response. The first failure stops the chain,
        /// and steps that already succeeded are not undone. Database and object-list failures set
        /// separate response codes. A failed event send leaves m_nResCode as this method found it.
        /// </summary>
        private RET_TYPE OnUpdateStorageServer(RequestObj resObj)
        {
            // Only the first data element is used. If it is not a Unit, the method returns
            // ERR_FAIL without setting a response code.
            Unit o = resObj.m_lstData[0] as Unit;
            if (null == o)
                return RET_TYPE.ERR_FAIL;
            if (RET_TYPE.SUCCESS != UpdateUnitToDB(o))
            {
                resObj.m_nResCode = RES_CODE.FAIL_TO_UPDATE_UNIT_DB;
                return RET_TYPE.ERR_FAIL;
            }
            if (RET_TYPE.SUCCESS != UpdateUnitToObjlist(o))
            {
                resObj.m_nResCode = RES_CODE.FAIL_TO_UPDATE_UNIT_OBJLIST;
                return RET_TYPE.ERR_FAIL;
            }
            if (RET_TYPE.SUCCESS != SendEventWithResponse(resObj, o, EVENT_TYPE.UPDATE_STORAGE))
                return RET_TYPE.ERR_FAIL;

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Counterpart for incoming events. The STORAGE_SYSTEM_CFG_UPDATED sub-event replaces the
        /// cached NIC list. Every other sub-command takes the generic simple-unit update path.
        /// </summary>
        private RET_TYPE OnUpdateStorageServerWithEvent(EventObj evtObj)
        {
            Unit evtUnit = evtObj.m_lstData[0] as Unit;
            if (null == evtUnit)
            {
                return RET_TYPE.ERR_FAIL;
            }

            if (evtObj.m_nSubCommand == SUB_EVENT_TYPE.STORAGE_SYSTEM_CFG_UPDATED)
            {
                if (RET_TYPE.SUCCESS != UpdateStorageSystemCfgNicList(evtUnit))
                {
                    return RET_TYPE.ERR_FAIL;
                }
            }
            else
            {
                if (RET_TYPE.SUCCESS != UpdateSimpleUnitWithEvent(evtUnit))
                {
                    return RET_TYPE.ERR_FAIL;
                }
            }

            return RET_TYPE.SUCCESS;
        }

        private RET_TYPE UpdateStorageSystemCfgNicList(Unit evtUnit)
        {
            // This is a direct cast, so an event unit that is not a StorageServer throws
            // InvalidCastException instead of returning ERR_FAIL.
            SystemCfg evtSystemCfg = ((StorageServer)evtUnit).m_SystemCfg;

            StorageServer storage = null;
            // The lock spans the lookup, the list rebuild and UpdateUnitToObjlist, so other code
            // locking lockObjList never sees a half-rebuilt NIC list. The early returns inside it
            // still release the lock.
            lock (lockObjList)
            {
                storage = GetUnitFromObjlist(evtUnit.m_nUID) as StorageServer;
                if (null == storage)
                {
                    return RET_TYPE.ERR_FAIL;
                }
                // The list is rebuilt as one empty NicInfo at index 0, followed by the event's
                // NICs in their order. For example, an event carrying two NICs leaves three
                // entries.
                storage.m_SystemCfg.m_lstNicInfo.Clear();
                storage.m_SystemCfg.m_lstNicInfo.Add(new NicInfo());
                foreach (NicInfo nic in evtSystemCfg.m_lstNicInfo)
                {
                    storage.m_SystemCfg.m_lstNicInfo.Add(nic);
                }
                if (RET_TYPE.SUCCESS != UpdateUnitToObjlist(storage))
                {
                    return RET_TYPE.ERR_FAIL;
                }
            }
            // The event goes out only after the lock is released. The cached storage is tagged
            // with UPDATE_STORAGE before it is sent.
            storage.m_nEventType = EVENT_TYPE.UPDATE_STORAGE;
            if (RET_TYPE.SUCCESS != SendObjectEvent(storage, EVENT_TYPE.UPDATE_STORAGE))
            {
                return RET_TYPE.ERR_FAIL;
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Entry point for a device update. A missing request device or a missing cached device is
        /// reported through OnUpdateDevice with E_CANNOT_FIND_UNIT_IN_OBJLIST and returns ERR_FAIL.
        /// Otherwise it dispatches on the parent PID: the same storage goes to
        /// UpdateDeviceRegister, and a different storage goes to DeleteDeviceBeforeUpdate.
        /// </summary>
        private RET_TYPE UpdateDevice(RequestObj reqObj)
        {
            RET_TYPE retType = RET_TYPE.ERR_FAIL;

            Device deviceReq = reqObj.m_lstData[0] as Device;
            if (null == deviceReq)
            {
                reqObj.m_nResCode = RES_CODE.E_CANNOT_FIND_UNIT_IN_OBJLIST;
                OnUpdateDevice(reqObj);
                return retType;
            }

            Device deviceOrg = GetUnitFromObjlist(deviceReq.m_nUID) as Device;
            if (null == deviceOrg)
            {
                reqObj.m_nResCode = RES_CODE.E_CANNOT_FIND_UNIT_IN_OBJLIST;
                OnUpdateDevice(reqObj);
                return retType;
            }

            if (deviceOrg.m_nParentPID == deviceReq.m_nParentPID)
            {
                retType = UpdateDeviceRegister(reqObj);
            }
            else
            {
                retType = DeleteDeviceBeforeUpdate(reqObj);
            }

            return retType;
        }

        /// <summary>
        /// Handles a device whose MAC address changes. The steps run in order: lookup, MAC
        /// duplicate check, licence check, then re-registration as a new device. Each rejection is
        /// reported through OnUpdateDevice and returns ERR_FAIL. SUCCESS is returned once the
        /// registration is started, because the registration's own result is not checked here.
        /// </summary>
        private RET_TYPE UpdateDeviceChange(RequestObj reqObj)
        {
            RET_TYPE retType = RET_TYPE.ERR_FAIL;

            Device deviceReq = reqObj.m_lstData[0] as Device;
            if (null == deviceReq)
            {
                reqObj.m_nResCode = RES_CODE.E_CANNOT_FIND_UNIT_IN_OBJLIST;
                OnUpdateDevice(reqObj);
                return retType;
            }

            Device deviceOrg = GetUnitFromObjlist(deviceReq.m_nUID) as Device;
            if (null == deviceOrg)
            {
                reqObj.m_nResCode = RES_CODE.E_CANNOT_FIND_UNIT_IN_OBJLIST;
                OnUpdateDevice(reqObj);
                return retType;
            }
            // Check MAC Address

            if (RET_TYPE.ERR_FAIL == CheckMACAddrDuplicate(deviceReq))
            {
                deviceReq.m_nEventType = CommonLib.EVENT_TYPE.UPDATE_DEVICE;
                reqObj.m_nResCode = RES_CODE.FAIL_TO_UPDATE_DEVICE_MAC_DUPLICATE;
                OnUpdateDevice(reqObj);
                return retType;
            }

            // When the master's maximum device count equals PROMOTION_MODEL_CHANNEL_COUNT, a
            // request for the model "ONVIF" is refused as UNLICENSED_ERROR. If no master server is
            // in the list, this check is skipped.
            MasterServer master = GetMasterServerFromObjlist();
            if ((null != master) &&
                (master.m_regInfo.m_nMaxDeviceCount == DEF_NETWORK.PROMOTION_MODEL_CHANNEL_COUNT) &&
                (deviceReq.m_strModelName == "ONVIF"))
            {
                reqObj.m_nResCode = RES_CODE.UNLICENSED_ERROR;
                OnUpdateDevice(reqObj);
                return retType;
            }

            ChangeDeviceMacRegisterInfo(reqObj, deviceReq, deviceOrg);

            retType = RET_TYPE.SUCCESS;
            return retType;
        }
        /// <summary>
        /// Returns true only when every connection-related field matches the cached device. Name,
        /// description, model and MAC are not compared, so a change limited to those still returns
        /// true.
        /// </summary>
        private bool OnlyUpdateDeviceBasic(RequestObj reqObj)
        {
            Device deviceReq = reqObj.m_lstData[0] as Device;
            if (null == deviceReq)
                return false;

            Device deviceOrg = GetUnitFromObjlist(deviceReq.m_nUID) as Device;
            if (null == deviceOrg)
                return false;

            if (deviceOrg.m_nAddressType != deviceReq.m_nAddressType)
                return false;
            if (deviceOrg.m_strAddress != deviceReq.m_strAddress)
                return false;
            if (deviceOrg.m_nDevicePort != deviceReq.m_nDevicePort)
                return false;
            if (deviceOrg.m_nHttpPort != deviceReq.m_nHttpPort)
                return false;
            if (deviceOrg.m_nParentPID != deviceReq.m_nParentPID)
                return false;
            if (deviceOrg.m_strUserID != deviceReq.m_strUserID)
                return false;
            // Passwords are compared after decryption, so two different stored ciphertexts of the
            // same password count as equal. The comparison uses culture-sensitive
            // string.CompareTo.
            string strOrgPW = Encrypt.DecryptString(deviceOrg.m_strPassword);
            string strReqPW = Encrypt.DecryptString(deviceReq.m_strPassword);
            if(strOrgPW.CompareTo(strReqPW) !=0)
                return false;
            if (deviceOrg.m_strDDNSID != deviceReq.m_strDDNSID)
                return false;
            if (deviceOrg.m_nProtocolType != deviceReq.m_nProtocolType)
                return false;

            return true;
        }
        /// <summary>
        /// Validates a same-storage update, stores the new name and description, then decides
        /// whether the parent storage must be contacted. A true m_bSyncResponse on return marks
        /// cases answered directly from this server.
        /// </summary>
        private RET_TYPE UpdateDeviceRegister(RequestObj reqObj)
        {
            Device deviceReq = reqObj.m_lstData[0] as Device;
            if (null == deviceReq)
                return RET_TYPE.ERR_FAIL;

            Device deviceOrg = GetUnitFromObjlist(deviceReq.m_nUID) as Device;
            if (null == deviceOrg)
                return RET_TYPE.ERR_FAIL;

            // Edits are made on a copy, so a rejection by the duplicate or model checks below
            // leaves the cached device unchanged.
            Device deviceOrgCopy = deviceOrg.Copy();
            if (RET_TYPE.ERR_FAIL == CheckIPAddrDuplicate(deviceReq))
            {
                reqObj.m_nResCode = RES_CODE.FAIL_TO_UPDATE_DEVICE_ADDR_DUPLICATE;
                return RET_TYPE.ERR_FAIL;
            }
            if (RET_TYPE.ERR_FAIL == CheckDuplicateDeviceName(deviceReq))
            {
                reqObj.m_nResCode = RES_CODE.FAIL_TO_UPDATE_UNIT_NAME_DUPLICTE;
                return RET_TYPE.ERR_FAIL;
            }

            // Returns DEVICE_TYPE_UPDATE_INFORMATION when the model is unchanged and
            // DEVICE_TYPE_NOT_SUPPORTED when the model swaps between ONVIF and Samsung. Any other
            // model change gives E_UPDATE_FAIL, which is rejected right here.
            RES_CODE resCodeCheckModel = CheckModelChange(deviceReq, deviceOrg);
            if (RES_CODE.E_UPDATE_FAIL == resCodeCheckModel)
            {
                deviceReq.m_nEventType = CommonLib.EVENT_TYPE.UPDATE_DEVICE;
                reqObj.m_nResCode = RES_CODE.E_UPDATE_FAIL;
                return RET_TYPE.ERR_FAIL;
            }

            // Only the name and description are taken from the request at this point. The
            // request's data list is replaced with the copy, so later code has to use the local
            // deviceReq, not reqObj.m_lstData, to see the requested values.
            deviceOrgCopy.m_strName = deviceReq.m_strName;
            deviceOrgCopy.m_strDescription = deviceReq.m_strDescription;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(deviceOrgCopy);
            if (RET_TYPE.SUCCESS != OnUpdateSimpleUnit(reqObj))
                return RET_TYPE.ERR_FAIL;

            string strOrgPW = Encrypt.DecryptString(deviceOrgCopy.m_strPassword);
            string strReqPW = Encrypt.DecryptString(deviceReq.m_strPassword);
            // If no connection or model field changed and the status is not 4096, the storage need
            // not be contacted. The response then carries the copy followed by the device's
            // physical children and is sent synchronously.
            if (deviceOrgCopy.m_nDepthP == deviceReq.m_nDepthP &&
                deviceOrgCopy.m_nParentPID == deviceReq.m_nParentPID &&
                deviceOrgCopy.m_nAddressType == deviceReq.m_nAddressType &&
                deviceOrgCopy.m_strAddress == deviceReq.m_strAddress &&
                deviceOrgCopy.m_nDevicePort == deviceReq.m_nDevicePort &&
                deviceOrgCopy.m_nHttpPort == deviceReq.m_nHttpPort &&
                deviceOrgCopy.m_strUserID == deviceReq.m_strUserID &&
                strOrgPW == strReqPW &&
                deviceOrgCopy.m_strDDNSID == deviceReq.m_strDDNSID &&
                deviceOrgCopy.m_nProtocolType == deviceReq.m_nProtocolType &&
                deviceOrgCopy.m_strModelName == deviceReq.m_strModelName &&
                deviceOrgCopy.m_nDeviceProtocolType == deviceReq.m_nDeviceProtocolType &&

                deviceOrgCopy.m_nStatus != 4096)
            {
                List<Unit> listCameras = new List<Unit>();
                GetPhysicalChildFromObjlist(ref listCameras, deviceOrg.m_nUID);
                foreach (Unit unitCamera in listCameras)
                {
                    reqObj.m_lstData.Add(unitCamera);
                }
                reqObj.m_bSyncResponse = true;
                return RET_TYPE.SUCCESS;
            }
            else
            {
                // When connection fields did change, the storage is contacted only if the device
                // has active cameras. With none, the response is just marked synchronous and the
                // method returns SUCCESS.
                if (deviceOrgCopy.m_nActivateCameraCount > 0)
                {
                    MasterServer master = GetMasterServerFromObjlist();
                    if ((null != master) &&
                        (master.m_regInfo.m_nMaxDeviceCount == DEF_NETWORK.PROMOTION_MODEL_CHANNEL_COUNT) &&
                        ("ONVIF" == deviceReq.m_strModelName))
                    {
                        reqObj.m_bSyncResponse = true;
                        reqObj.m_nResCode = RES_CODE.UNLICENSED_ERROR;
                        return RET_TYPE.ERR_FAIL;
                    }

                    // With an unchanged model the new registration is sent straight on. For an
                    // ONVIF/Samsung swap the device is first disconnected, then the method waits
                    // up to 10 s (10 * 1000 ms) for the done event and resets it so the next wait
                    // blocks again. The WaitOne result is ignored, so a timeout still goes on to
                    // re-register.
                    if (RES_CODE.DEVICE_TYPE_UPDATE_INFORMATION == resCodeCheckModel)
                    {
                        return RequestUpdateDeviceRegisterToStorage(deviceOrgCopy, deviceReq, reqObj);
                    }
                    else if (RES_CODE.DEVICE_TYPE_NOT_SUPPORTED == resCodeCheckModel)
                    {
                        DisconnectDevice(deviceOrgCopy, SUB_REQ_TYPE.DEVICE_UPDATE);
                        m_hDeviceDisconnectDoneEvent.WaitOne(10 * 1000);
                        m_hDeviceDisconnectDoneEvent.Reset();
                        return RequestUpdateDeviceRegisterToStorage(deviceOrgCopy, deviceReq, reqObj);
                    }
                }
                else
                {
                    reqObj.m_bSyncResponse = true;
                }
            }

            return RET_TYPE.SUCCESS;
        }
        /// <summary>
        /// Copies the connection, credential, DDNS, protocol and model fields from the request onto
        /// the copy and resets its status to 0. It then sends the request to the storage named by
        /// the device's parent PID, carrying this one device as its only data. The name and
        /// description were already applied by the caller, and the MAC address is not copied.
        /// </summary>
        private RET_TYPE RequestUpdateDeviceRegisterToStorage(Device deviceOrg, Device deviceReq, RequestObj reqObj)
        {
            deviceOrg.m_nDepthP = deviceReq.m_nDepthP;
            deviceOrg.m_nParentPID = deviceReq.m_nParentPID;
            deviceOrg.m_nAddressType = deviceReq.m_nAddressType;
            deviceOrg.m_strAddress = deviceReq.m_strAddress;
            deviceOrg.m_nDevicePort = deviceReq.m_nDevicePort;
            deviceOrg.m_nHttpPort = deviceReq.m_nHttpPort;
            deviceOrg.m_strUserID = deviceReq.m_strUserID;
            deviceOrg.m_strPassword = deviceReq.m_strPassword;
            deviceOrg.SetUnitStatus(0);
            deviceOrg.m_bReconnect = deviceReq.m_bReconnect;
            deviceOrg.m_strDDNSID = deviceReq.m_strDDNSID;
            deviceOrg.m_nProtocolType = deviceReq.m_nProtocolType; // modelname이 onvif로 바뀌는 경우에 protocol type이 그대로인 문제가 있음
            deviceOrg.m_strModelName = deviceReq.m_strModelName;
            deviceOrg.m_nDeviceProtocolType = deviceReq.m_nDeviceProtocolType;

            reqObj.m_nStorageUID = deviceOrg.m_nParentPID;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(deviceOrg);
            if (RET_TYPE.SUCCESS != RequestToRemoting(reqObj))
                return RET_TYPE.ERR_FAIL;

            return RET_TYPE.SUCCESS;
        }
        /// <summary>
        /// Compares the model names with ordinal, case-sensitive ==. For example, cached "ONVIF"
        /// and requested "ONVIF" gives UPDATE_INFORMATION. Cached "Samsung Network Camera/Encoder"
        /// and requested "ONVIF" gives NOT_SUPPORTED. Cached "ONVIF" and requested "onvif" gives
        /// E_UPDATE_FAIL.
        /// </summary>
        private RES_CODE CheckModelChange(Device deviceReq, Device deviceOrg)
        {
            if (deviceReq.m_strModelName != deviceOrg.m_strModelName)
            {
                if (deviceReq.m_strModelName == "ONVIF" && deviceOrg.m_strModelName == "Samsung Network Camera/Encoder" ||
                    deviceReq.m_strModelName == "Samsung Network Camera/Encoder" && deviceOrg.m_strModelName == "ONVIF")
                {
                    return RES_CODE.DEVICE_TYPE_NOT_SUPPORTED;
                }
            }
            if (deviceReq.m_strModelName == deviceOrg.m_strModelName)
            {
                return RES_CODE.DEVICE_TYPE_UPDATE_INFORMATION;
            }

            return RES_CODE.E_UPDATE_FAIL;
        }

        /// <summary>
        /// Scans, under the list lock, every unit of the same type except the device itself and
        /// units with status -1. MAC addresses are matched ordinally and ignoring case, so "00:AA"
        /// conflicts with "00:aa". A same-type unit that is not a Device also yields ERR_FAIL.
        /// </summary>
        private RET_TYPE CheckMACAddrDuplicate(Device deviceReq)
        {
            lock (lockObjList)
            {
                foreach (Unit unit in m_aObjectlist)
                {
                    if ((unit.m_nType == deviceReq.m_nType) &&
                        (unit.m_nUID != deviceReq.m_nUID) &&
                        (unit.m_nStatus != -1))
                    {
                        Device deviceTmp = unit as Device;
                        if (null == deviceTmp)
                            return RET_TYPE.ERR_FAIL;

                        if (deviceTmp.m_strMACAddress.Equals(deviceReq.m_strMACAddress, StringComparison.OrdinalIgnoreCase))
                        {
                            return RET_TYPE.ERR_FAIL;
                        }
                    }
                }
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// A conflict needs the same address with an exact, case-sensitive match, plus a port that
        /// depends on the request's protocol type. Type 1 compares HTTP ports, type 2 compares
        /// device ports, and any other type never conflicts. For example, two type-1 devices at one
        /// address on HTTP ports 80 and 8080 both pass.
        /// </summary>
        private RET_TYPE CheckIPAddrDuplicate(Device deviceReq)
        {
            lock (lockObjList)
            {
                foreach (Unit unit in m_aObjectlist)
                {
                    if ((unit.m_nType == deviceReq.m_nType) &&
                        (unit.m_nUID != deviceReq.m_nUID) &&
                        (unit.m_nStatus != -1))
                    {
                        Device deviceTmp = unit as Device;
                        if (null == deviceTmp)
                            return RET_TYPE.ERR_FAIL;

                        if (deviceTmp.m_strAddress.Equals(deviceReq.m_strAddress))
                        {
                            if (deviceReq.m_nDeviceProtocolType == 1u && deviceTmp.m_nHttpPort.Equals(deviceReq.m_nHttpPort))
                            {
                                return RET_TYPE.ERR_FAIL;
                            }
                            else if (deviceReq.m_nDeviceProtocolType == 2u && deviceTmp.m_nDevicePort.Equals(deviceReq.m_nDevicePort))
                            {
                                return RET_TYPE.ERR_FAIL;
                            }
                        }
                    }
                }
            }

            return RET_TYPE.SUCCESS;
        }

        /// <summary>
        /// Runs the checks parents-first: devices, cameras, videos, alarms. A camera under a device
        /// just removed from the object list then fails its own parent lookup in the next pass. The
        /// per-check results are ignored, and SUCCESS is always returned.
        /// </summary>
        private RET_TYPE CheckUnitRelationalIntegrity()
        {
            NVRUtil.OutputDebugString(5, this, string.Format("#### CheckUnitRelationalIntegrity Start--"));

            CheckDeviceRelationalIntegrity();
            CheckCameraRelationalIntegrity();
            CheckVideoRelationalIntegrity();
            CheckAlarmRelationalIntegrity();

            NVRUtil.OutputDebugString(5, this, string.Format("#### CheckUnitRelationalIntegrity End--"));
            return RET_TYPE.SUCCESS;
        }
        /// <summary>
        /// A device is valid only if its parent PID is nonzero and resolves to a unit of type
        /// STORAGE. Invalid devices are collected first and deleted in a second loop, so no
        /// deletion happens during the scan itself.
        /// </summary>
        private bool CheckDeviceRelationalIntegrity()
        {
            bool bIntegrity = true;
            List<Unit> listDevices = new List<Unit>();
            List<Unit> listNotIntegrityDevices = new List<Unit>();

            GetUnitListFromObjlist(ref listDevices, UNIT_TYPE.NVR_DEVICE);
            GetUnitListFromObjlist(ref listDevices, UNIT_TYPE.ENCODER_DEVICE);
            GetUnitListFromObjlist(ref listDevices, UNIT_TYPE.DECODER_DEVICE);
            GetUnitListFromObjlist(ref listDevices, UNIT_TYPE.DTV_DEVICE);

            foreach (Unit device in listDevices)
            {
                Unit parentUnit = GetUnitFromObjlist(device.m_nParentPID);
                if (0 == device.m_nParentPID || null == parentUnit || parentUnit.m_nType != UNIT_TYPE.STORAGE)
                {
                    listNotIntegrityDevices.Add(device);
                    bIntegrity = false;
                }
            }
            foreach (Unit device in listNotIntegrityDevices)
            {
                NVRUtil.OutputDebugString(5, this, string.Format("#### CheckDeviceRelationalIntegrity() - DELETE Device Family  device.UID[{0}]", device.m_nUID));

                // The database and object-list deletions are attempted independently. A failure is
                // only logged, and the other deletion still runs.
                if (RET_TYPE.SUCCESS != DeleteDeviceFamilyFromDB(device))
                {
                    NVRUtil.OutputDebugString(1, this, string.Format("#### CheckDeviceRelationalIntegrity() - Fail to delete Device Family DB  device.UID[{0}]", device.m_nUID));
                }
                if (RET_TYPE.SUCCESS != DeleteDeviceFamilyFromObjlist(device))
                {
                    NVRUtil.OutputDebugString(1, this, string.Format("#### CheckDeviceRelationalIntegrity() - Fail to delete Device Family objlist  device.UID[{0}]", device.m_nUID));
                }
            }

            return bIntegrity;
        }

        /// <summary>
        /// A camera is valid only if its nonzero parent PID resolves to an NVR, encoder, decoder or
        /// DTV device. Invalid cameras are removed together with their families, exactly as invalid
        /// devices are.
        /// </summary>
        private bool CheckCameraRelationalIntegrity()
        {
            bool bIntegrity = true;

            List<Unit> listCameras = new List<Unit>();
            List<Unit> listNotIntegrityCameras = new List<Unit>();

            GetUnitListFromObjlist(ref listCameras, UNIT_TYPE.DEVICE_CAMERA);

            foreach (Unit camera in listCameras)
            {
                Unit parentUnit = GetUnitFromObjlist(camera.m_nParentPID);
                if (0 == camera.m_nParentPID || null == parentUnit ||
                    (parentUnit.m_nType != UNIT_TYPE.NVR_DEVICE &&
                     parentUnit.m_nType != UNIT_TYPE.ENCODER_DEVICE &&
                     parentUnit.m_nType != UNIT_TYPE.DECODER_DEVICE &&
                     parentUnit.m_nType != UNIT_TYPE.DTV_DEVICE))
                {
                    listNotIntegrityCameras.Add(camera);
                    bIntegrity = false;
                }
            }

            foreach (Unit camera in listNotIntegrityCameras)
            {
                NVRUtil.OutputDebugString(5, this, string.Format("#### CheckCameraRelationalIntegrity() - DELETE camera Family  camera.UID[{0}]", camera.m_nUID));

                if (RET_TYPE.SUCCESS != DeleteDeviceFamilyFromDB(camera))
                {
                    NVRUtil.OutputDebugString(1, this, string.Format("#### CheckCameraRelationalIntegrity() - Fail to delete camera Family DB  camera.UID[{0}]", camera.m_nUID));
                }
                if (RET_TYPE.SUCCESS != DeleteDeviceFamilyFromObjlist(camera))
                {
                    NVRUtil.OutputDebugString(1, this, string.Format("#### CheckCameraRelationalIntegrity() - Fail to delete camera Family objlist  camera.UID[{0}]", camera.m_nUID));
                }
            }

            return bIntegrity;
        }
        /// <summary>
        /// A media unit is valid only if its nonzero parent PID resolves to a DEVICE_CAMERA.
        /// Invalid ones are deleted as single units, not as families, and a failure is only logged.
        /// </summary>
        private bool CheckVideoRelationalIntegrity()
        {
            bool bIntegrity = true;

            List<Unit> listVideos = new List<Unit>();
            List<Unit> listNotIntegrityVideos = new List<Unit>();

            GetUnitListFromObjlist(ref listVideos, UNIT_TYPE.DEVICE_MEDIA);

            foreach (Unit video in listVideos)
            {
                Unit parentUnit = GetUnitFromObjlist(video.m_nParentPID);
                if (0 == video.m_nParentPID || null == parentUnit || parentUnit.m_nType != UNIT_TYPE.DEVICE_CAMERA)
                {
                    listNotIntegrityVideos.Add(video);
                    bIntegrity = false;
                }
            }
            foreach (Unit video in listNotIntegrityVideos)
            {
                NVRUtil.OutputDebugString(5, this, string.Format("#### CheckVideoRelationalIntegrity() - DELETE video  video.UID[{0}]", video.m_nUID));

                if (RET_TYPE.SUCCESS != DeleteUnitFromDB(video))
                {
                    NVRUtil.OutputDebugString(1, this, string.Format("#### CheckVideoRelationalIntegrity() - Fail to delete video DB  video.UID[{0}]", video.m_nUID));
                }
                if (RET_TYPE.SUCCESS != DeleteUnitFromObjlist(video))
                {
                    NVRUtil.OutputDebugString(1, this, string.Format("#### CheckVideoRelationalIntegrity() - Fail to delete video objlist  video.UID[{0}]", video.m_nUID));
                }
            }
            return bIntegrity;
        }


        /// <summary>
        /// Internal and external alarms must hang under one of the four device types. Invalid
        /// alarms are deleted one unit at a time, from the database and then from the object list.
        /// </summary>
        private bool CheckAlarmRelationalIntegrity()
        {
            bool bIntegrity = true;

            List<Unit> listAlarms = new List<Unit>();
            List<Unit> listNotIntegrityAlarms = new List<Unit>();

            GetUnitListFromObjlist(ref listAlarms, UNIT_TYPE.STORAGE_INTERNAL_ALARM);
            GetUnitListFromObjlist(ref listAlarms, UNIT_TYPE.STORAGE_EXTERNAL_ALARM);

            foreach (Unit alarm in listAlarms)
            {
                Unit parentUnit = GetUnitFromObjlist(alarm.m_nParentPID);
                if (0 == alarm.m_nParentPID || null == parentUnit ||
                    (parentUnit.m_nType != UNIT_TYPE.NVR_DEVICE &&
                     parentUnit.m_nType != UNIT_TYPE.ENCODER_DEVICE &&
                     parentUnit.m_nType != UNIT_TYPE.DECODER_DEVICE &&
                     parentUnit.m_nType != UNIT_TYPE.DTV_DEVICE))
                {
                    listNotIntegrityAlarms.Add(alarm);
                    bIntegrity = false;
                }
            }
            foreach (Unit alarm in listNotIntegrityAlarms)
            {
                NVRUtil.OutputDebugString(5, this, string.Format("#### CheckAlarmRelationalIntegrity() - DELETE alarm  alarm.UID[{0}]", alarm.m_nUID));

                if (RET_TYPE.SUCCESS != DeleteUnitFromDB(alarm))
                {
                    NVRUtil.OutputDebugString(1, this, string.Format("#### CheckAlarmRelationalIntegrity() - Fail to delete alarm DB  alarm.UID[{0}]", alarm.m_nUID));
                }
                if (RET_TYPE.SUCCESS != DeleteUnitFromObjlist(alarm))
                {
                    NVRUtil.OutputDebugString(1, this, string.Format("#### CheckAlarmRelationalIntegrity() - Fail to delete alarm objlist  alarm.UID[{0}]", alarm.m_nUID));
                }
            }
            return bIntegrity;
        }

        #region StorageDevice
        /// <summary>
        /// A MAC change is always handled by creating a new device registration; the cached device
        /// is not edited in place.
        /// </summary>
        private void ChangeDeviceMacRegisterInfo(RequestObj reqObj, Device deviceReq, Device deviceOrg)
        {
            CreateNewMacDevice(reqObj, deviceReq, deviceOrg);
        }

        /// <summary>
        /// Rewrites the request into a MAC_ADDRESS_CHANGE / UPDATE command. m_nParam carries
        /// NEW_DEVICE_AND_REGISTER_INFO_CHANGE and m_nParam2 carries the old device's UID, so the
        /// old device can still be identified. The new device takes its connection data and model
        /// from the request but its vendor from the cached device. Its name and description are not
        /// set here.
        /// </summary>
        private void CreateNewMacDevice(RequestObj reqObj, Device deviceReq, Device deviceOrg)
        {
            reqObj.m_nCommand = REQ_TYPE.MAC_ADDRESS_CHANGE;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.UPDATE;
            reqObj.m_nParam = (int)SUB_COMMAND_TYPE.NEW_DEVICE_AND_REGISTER_INFO_CHANGE;
            reqObj.m_nParam2 = (int)deviceOrg.m_nUID;

            Device deviceNew = new Device();
            deviceNew.m_nType = deviceReq.m_nType;
            deviceNew.m_nDepthP = deviceReq.m_nDepthP;
            deviceNew.m_nParentPID = deviceReq.m_nParentPID;
            deviceNew.m_strVendorName = deviceOrg.m_strVendorName;
            deviceNew.m_strModelName = deviceReq.m_strModelName;
            deviceNew.m_strMACAddress = deviceReq.m_strMACAddress;
            deviceNew.m_nAddressType = deviceReq.m_nAddressType;
            deviceNew.m_strAddress = deviceReq.m_strAddress;
            deviceNew.m_nDevicePort = deviceReq.m_nDevicePort;
            deviceNew.m_nHttpPort = deviceReq.m_nHttpPort;
            deviceNew.m_strUserID = deviceReq.m_strUserID;
            deviceNew.m_strPassword = deviceReq.m_strPassword;
            deviceNew.m_strDDNSID = deviceReq.m_strDDNSID;
            deviceNew.m_nProtocolType = deviceReq.m_nProtocolType;
            deviceNew.m_nDeviceProtocolType = deviceReq.m_nDeviceProtocolType;
            reqObj.m_lstData.Clear();
            reqObj.m_lstData.Add(deviceNew);

            // The logged UID and name are those of the freshly constructed device, which this
            // method has not assigned.
            OutputDebugString(5, null, string.Format("!!!! <CD-1> Register New Device UID[{0}] Name[{1}] reqSeqID[{2}] !!!!", deviceNew.m_nUID, deviceNew.m_strName, reqObj.m_nSeqID), null);

            RegisterDevice(reqObj, true);
        }
        #endregion
    }
}
