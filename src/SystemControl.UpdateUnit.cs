/*
 * Applies update requests to storage servers, cameras, devices, users and the master server,
 * routing each by sub-command to a handler. Most handlers read the requested object from
 * reqObj.m_lstData[0] and look up the live unit in the object list. They overlay the requested
 * fields onto a copy or onto the live unit, replace m_lstData with the result, and pass it on
 * through RequestToRemoting, OnUpdateStorageServer or UpdateMaster. Some sub-commands run under
 * shared locks (lockCreateObj, lockRecord, lockActivateCamObj) so that related updates do not
 * interleave. Releasing a disk clears that drive from camera recording masks before the disk
 * change is forwarded.
 */
#define USE_STORAGE_NIC_IPCAM

using System;
using System.Collections.Generic;
using System.Management;
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using CommonUtil;
using MSLib;
using MSLib.Utility;
using MSLib.MSInfo;
using System.Security.Cryptography;
using PipLibrary;

namespace DllMstrSysMan
{
	partial class SystemControl
	{
        /// <summary>
        /// Dispatches on m_nSubCommand and returns the handler's result; sub-commands without a
        /// case go to the default branch, which only handles master-server units.
        /// </summary>
        CommonLib.RET_TYPE UpdateUnit(CommonLib.RequestObj reqObj)
        {
			CommonLib.RET_TYPE nRet = CommonLib.RET_TYPE.RET_SUCCESS;

			// The default and SSL branches, and the handlers in this file, all index m_lstData[0],
			// so an empty list is rejected here with an invalid-argument result code before any
			// dispatch.
			if (reqObj.m_lstData.Count == 0) {
				reqObj.m_nResCode = CommonLib.RES_CODE.RES_FAIL_INVALID_ARG;
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			switch (reqObj.m_nSubCommand) {
				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_STORAGE:
					reqObj.m_bSyncResponse = true;			// sync request for Mstr-Client;
					// The sub-command is rewritten before the call, so anything downstream that
					// reads reqObj sees SUB_UPDATE_STORAGE_BASIC rather than SUB_UPDATE_STORAGE.
					reqObj.m_nSubCommand = CommonLib.SUB_REQ_TYPE.SUB_UPDATE_STORAGE_BASIC;
					nRet = UpdateStorageBasic (reqObj);
					break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_STORAGE_DISK :
					nRet = UpdateStorageDisk (reqObj);
					break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_STORAGE_RECORD:
					nRet = UpdateStorageRecord (reqObj);
					break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_STORAGE_NETWORK:
					nRet = UpdateStorageNetwork (reqObj);
					break;

				case SUB_REQ_TYPE.SUB_UPDATE_SYSTEM_SETTING:
					nRet = UpdateSystemSetting (reqObj);
					break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_STORAGE_DISK_RECORD:
					nRet = UpdateStorageDiskRecord (reqObj);
					break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_DEVICE_NETWORK:
					nRet = UpdateNetworkDisk (reqObj);
					break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_DEVICE:
					// lockCreateObj serializes the device, device MAC and device change updates in
					// this switch against one another.
					lock (lockCreateObj)
					{
						nRet = UpdateDevice(reqObj);
					}
					break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_DEVICE_MAC:
					lock (lockCreateObj)
					{
						nRet = UpdateDeviceMACAddress(reqObj);
					}
					break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_CAMERA_BASIC:
					reqObj.m_bSyncResponse = true;
					nRet = UpdateCameraBasic(reqObj);
					break;
				case SUB_REQ_TYPE.SUB_UPDATE_CAMERA_AV:
					reqObj.m_bSyncResponse = true;
					nRet = UpdateCameraAV(reqObj);
					break;

				case SUB_REQ_TYPE.SUB_UPDATE_CAMERA_REC_EVENT:
					reqObj.m_bSyncResponse = true;
					nRet = UpdateCameraRecEvent(reqObj);
					break;

				case SUB_REQ_TYPE.SUB_UPDATE_ALARM_PRESET:
					reqObj.m_bSyncResponse = true;
					nRet = UpdateAlarmPreset(reqObj);
					break;

				case SUB_REQ_TYPE.SUB_UPDATE_CAMERA_RECORD:
					reqObj.m_bSyncResponse = true;  
					// lockRecord is shared with the SUB_UPDATE_CAMERA_RECEVENT case, so record and
					// record-setting updates never run at the same time.
					lock (lockRecord)
					{
						nRet = UpdateCameraRecord(reqObj);
					}
					break;

				case SUB_REQ_TYPE.SUB_UPDATE_CAMERA_RECEVENT:
					reqObj.m_bSyncResponse = true;
					lock (lockRecord)
					{
						nRet = UpdateCameraRecSetting(reqObj);
					}
					break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_CAMERA_SCHEDULE:
					reqObj.m_bSyncResponse = true;
					nRet = UpdateCameraSchedule(reqObj);
					break;

				case SUB_REQ_TYPE.SUB_UPDATE_CAMERA_EVENT:
					reqObj.m_bSyncResponse = true;
					nRet = UpdateCameraEvent(reqObj);
					break;

				case SUB_REQ_TYPE.SUB_UPDATE_CAMERA_DISK:
					reqObj.m_bSyncResponse = true;
					nRet = UpdateCameraDisk(reqObj);
					break;

				case SUB_REQ_TYPE.SUB_UPDATE_CAMERA_ACTIVATE:
					// The sync flag is set and the activation runs inside lockActivateCamObj, so
					// concurrent activations are handled one at a time.
					lock (lockActivateCamObj)
					{
						reqObj.m_bSyncResponse = true;
						nRet = UpdateCameraActivate(reqObj);
					}
					break;

			    case SUB_REQ_TYPE.SUB_UPDATE_ALARMOUT_ACTIVATE:
			        reqObj.m_bSyncResponse = true;
			        nRet = UpdateAlarmOutActivate(reqObj);
			        break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_SIMPLE_UNIT_WITH_STORAGE :
					reqObj.m_bSyncResponse = true;
					nRet = UpdateSimpleUnitWithStorage (reqObj);
					break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_USER:
					reqObj.m_bSyncResponse = true;
					nRet = UpdateUser (reqObj);
					break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_VIDEO_INFO:
					nRet = UpdateVideoInfo (reqObj);
					break;

				case SUB_REQ_TYPE.SUB_UPDATE_SYSTEM_TIME:
					reqObj.m_bSyncResponse = true;
					nRet = UpdateNTPClientInfo(reqObj);
					break;

                case SUB_REQ_TYPE.SUB_UPDATE_CLIENT_INFO:
                    reqObj.m_bSyncResponse = true;
                    nRet = UpdateClientInfo (reqObj);
					break;

				case SUB_REQ_TYPE.SUB_UPDATE_VACAMERA_LIST:
					reqObj.m_bSyncResponse = true;
					nRet = UpdateVACameraList(reqObj);
					break;

                case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_DEVICE_CHANGE:
                    lock (lockCreateObj)
                    {
                        nRet = UpdateDeviceChange(reqObj);
                    }
                    break;

				case CommonLib.SUB_REQ_TYPE.SUB_UPDATE_SSL_CONFIG:
					// This is a direct cast, so an element that is not an SSLConfig throws
					// InvalidCastException; a null element skips the INI writes but is still
					// forwarded to remoting.
					SSLConfig sslConfig = (SSLConfig)reqObj.m_lstData[0];

					if (sslConfig != null)
					{
						// Any use_ssl value above zero writes "Y"; zero or a negative value writes
						// "N" and also empties SSLMGOID.
						if (sslConfig.use_ssl > 0)
						{
							MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "SSLEnable", "Y");
						}
						else
						{
							MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "SSLEnable", "N");
							MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "SSLMGOID", "");		// 일단 지움
						}
					}

                    if (RequestToRemoting(reqObj) != CommonLib.RET_TYPE.RET_SUCCESS)
					{
						nRet = CommonLib.RET_TYPE.RET_ERROR;
					}

					nRet = CommonLib.RET_TYPE.RET_SUCCESS;
					break;

				case SUB_REQ_TYPE.SUB_UPDATE_ARCHIVING_SCHEDULE:
					reqObj.m_bSyncResponse = true;	
					nRet = UpdateArchivingSchedule(reqObj);
					break;

				default :
					// Only a Unit whose type is UNIT_MASTER_SERVER reaches UpdateMaster; any other
					// unit gets an invalid-argument result code, and a non-unit payload leaves the
					// request unchanged.
					if (reqObj.m_lstData [0].m_nBaseType == BASE_OBJ_TYPE.BASE_OBJ_UNIT) {
						CommonLib.Units.Unit unit = reqObj.m_lstData [0] as CommonLib.Units.Unit;

						if( unit != null && unit.m_nType == CommonLib.UNIT_TYPE.UNIT_MASTER_SERVER) {
							OutputDebugString (LOG_ERROR, "UpdateUnit", string.Format ("{0} {1}", reqObj.m_nCommand, reqObj.m_nSubCommand));
							reqObj.m_bSyncResponse = true;		// answered with the updated master
							nRet = UpdateMaster (reqObj);
						}
						else {
							reqObj.m_nResCode = CommonLib.RES_CODE.RES_FAIL_INVALID_ARG;
						}
					}

					break;
			}

			return nRet;
		}
		
		/// <summary>
		/// Copies only the server mode and master control port from the request onto the live
		/// master under lockObjList, saves it to the DB, writes the port to the INI file and
		/// returns the live master as the reply payload.
		/// </summary>
		CommonLib.RET_TYPE UpdateMaster(CommonLib.RequestObj reqObj)
		{
			MasterServer reqMaster = reqObj.m_lstData [0] as MasterServer;

			if (reqMaster == null) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			MasterServer master = null;

			lock( lockObjList)
			{
				master = GetUnitFromObjlist (reqMaster.m_nUID) as MasterServer;

				// An unknown UID, or a unit that is not a MasterServer, fails with
				// RES_FAIL_MSTR_SYS_UNIT_INVALID before anything is written.
				if (master == null) {
					reqObj.m_nResCode = RES_CODE.RES_FAIL_MSTR_SYS_UNIT_INVALID;
					return CommonLib.RET_TYPE.RET_ERROR;
				}

				master.m_nServerMode = reqMaster.m_nServerMode;
				master.m_NetworkInfo.m_nMasterControlPort = reqMaster.m_NetworkInfo.m_nMasterControlPort;

				if( UpdateUnitToObjlist (master) != CommonLib.RET_TYPE.RET_SUCCESS) {
					reqObj.m_nResCode = RES_CODE.RES_FAIL_MSTR_SYS_UNIT_INVALID;
					return CommonLib.RET_TYPE.RET_ERROR;
				}

			}

			// The DB write runs after the lock is released; if it fails, the object list already
			// holds the new mode and port.
			if (UpdateUnitToDB (master) != CommonLib.RET_TYPE.RET_SUCCESS) {
				reqObj.m_nResCode = RES_CODE.RES_FAIL_MSTR_SYS_DB_QUERY;
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			MSInfoManager.IniWriteValue (MSInfoManager.CommonSession, "MasterPort", master.m_NetworkInfo.m_nMasterControlPort.ToString ());
			OutputDebugString (LOG_ERROR, "UpdateMaster", string.Format("SetRegValue-MasterPort {0}", master.m_NetworkInfo.m_nMasterControlPort));

			// The payload is replaced with the live master so that the synchronous reply carries
			// the stored values rather than the request.
			reqObj.m_lstData.Clear ();
			reqObj.m_lstData.Add (master);

			return CommonLib.RET_TYPE.RET_SUCCESS;
		}

        /// <summary>
        /// Builds a candidate master from the storage's network settings and compares it with the
        /// live master. If the local NIC changed and bUseReAccept is set, it sends a disconnect
        /// notice first and a reconnect notice after the master is saved. The storage argument
        /// itself may have its master control port corrected.
        /// </summary>
        CommonLib.RET_TYPE UpdateMasterIfChanged( CommonLib.Units.StorageServer storage, bool bUseReAccept)
		{
			bool bChangedLocalIP = false;
			// The master is dereferenced unchecked below, so the object list must hold one.
			MasterServer master = GetMasterServerFromObjlist ();

			// Keeps the rule that the master control port is one below the storage control port;
			// for example, a storage control port of 8001 forces the master port to 8000.
			if (storage.m_NetworkInfo.m_nMasterControlPort + 1 != storage.m_NetworkInfo.m_nStorageControlPort) {
				storage.m_NetworkInfo.m_nMasterControlPort = storage.m_NetworkInfo.m_nStorageControlPort - 1;
			}

			MasterServer reqMaster = new MasterServer();

			// Server mode comes from the live master itself, so the mode comparison in
			// IsChangedMasterInfo can never differ on this path.
			reqMaster.m_nServerMode = master.m_nServerMode;
			reqMaster.m_NetworkInfo.m_nMasterControlPort = storage.m_NetworkInfo.m_nMasterControlPort;
			reqMaster.m_NetworkInfo.m_nStorageControlPort = storage.m_NetworkInfo.m_nStorageControlPort;
			reqMaster.m_NetworkInfo.m_nStorageMediaPort = storage.m_NetworkInfo.m_nStorageMediaPort;
			reqMaster.m_NetworkInfo.m_nStorageRemotePort = storage.m_NetworkInfo.m_nStorageRemotePort;
			reqMaster.m_NetworkInfo.m_nReservedPort = storage.m_NetworkInfo.m_nReservedPort;
			reqMaster.m_NetworkInfo.m_nHTTPPort = storage.m_NetworkInfo.m_nHTTPPort;
			reqMaster.m_NetworkInfo.m_nRTSPPort = storage.m_NetworkInfo.m_nRTSPPort;
			// The NIC entries are filled here; the checks below read m_lstNicInfo[0] on both
			// masters, so each list needs at least one entry.
			SyncMasterNic1InfoFromStorageNicInfo (reqMaster, storage);
			reqMaster.m_NetworkInfo.m_SSLControlMasterPort = storage.m_NetworkInfo.m_SSLControlMasterPort;
			reqMaster.m_NetworkInfo.m_SSLControlStoragePort = storage.m_NetworkInfo.m_SSLControlStoragePort;
			reqMaster.m_NetworkInfo.m_SSLMediaStoragePort = storage.m_NetworkInfo.m_SSLMediaStoragePort;

			if (bUseReAccept) {
				// Only NIC 0's IP and MAC decide whether connected clients are told to disconnect;
				// a change in a port alone does not.
				if (reqMaster.m_NetworkInfo.m_lstNicInfo [0].m_strIPAddress != master.m_NetworkInfo.m_lstNicInfo [0].m_strIPAddress ||
						reqMaster.m_NetworkInfo.m_lstNicInfo [0].m_strMACAddress != master.m_NetworkInfo.m_lstNicInfo [0].m_strMACAddress) {

					bChangedLocalIP = true;
					uint requestorID = 0;
					CommonLib.RequestObj reqObj = new CommonLib.RequestObj ();

					// The notice is built locally with no payload and with requestor ID 0 under
					// the master-server manager, and is sent through ResponseToRequestor with a
					// disconnect result code.
					reqObj.m_nCommand = CommonLib.REQ_TYPE.REQ_RE_START_SERVER_MAN;	
					reqObj.PushRequestor(CommonLib.MAN_TYPE.MANAGER_MASTER_SERVER, requestorID);
					reqObj.m_nResCode = CommonLib.RES_CODE.RES_RESTART_MSTR_CLIENT_DISCONNECT;
					ResponseToRequestor(reqObj);
				}
			}

			// HTTP, RTSP, storage control, media and remote ports are copied into the candidate
			// but not compared, so a change in only those ports does not update the master.
			if (IsChangedMasterInfo (reqMaster, master)) {
				// The live master is changed in place and then passed as the payload to
				// UpdateMaster, so its mode and port copy is a self-assignment; that call mainly
				// refreshes the object list, the DB and the INI port.
				master.m_NetworkInfo.m_nMasterControlPort = storage.m_NetworkInfo.m_nMasterControlPort;
				master.m_NetworkInfo.m_nReservedPort = storage.m_NetworkInfo.m_nReservedPort;
				master.m_NetworkInfo.m_SSLControlMasterPort = storage.m_NetworkInfo.m_SSLControlMasterPort;
				master.m_NetworkInfo.m_SSLControlStoragePort = storage.m_NetworkInfo.m_SSLControlStoragePort;
				master.m_NetworkInfo.m_SSLMediaStoragePort = storage.m_NetworkInfo.m_SSLMediaStoragePort;
				SyncMasterNic1InfoFromStorageNicInfo (master, storage);

				CommonLib.RequestObj reqObj = new RequestObj ();

				// A fresh sequence ID is taken for this internal request, since it has no incoming
				// request to reuse one from.
				reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID ();
				reqObj.m_lstData.Add (master);

				if (UpdateMaster (reqObj) != CommonLib.RET_TYPE.RET_SUCCESS) {
					return CommonLib.RET_TYPE.RET_ERROR;
				}
			}

			// The reconnect notice is sent only after the master update succeeds; a failed
			// UpdateMaster returns early, and clients stay disconnected.
			if (bChangedLocalIP) {
				DoStartClientMan ();
			}
			

			return CommonLib.RET_TYPE.RET_SUCCESS;
		}
	
		/// <summary>
		/// Mirrors the disconnect notice in UpdateMasterIfChanged, but uses the
		/// restart-client-manager command and a connect result code.
		/// </summary>
		void DoStartClientMan()
		{
			uint requestorID = 0;
			CommonLib.RequestObj reqObj = new CommonLib.RequestObj ();

			reqObj.m_nCommand = CommonLib.REQ_TYPE.REQ_RESTART_MSTR_CLIENT_MAN;	
			reqObj.PushRequestor(CommonLib.MAN_TYPE.MANAGER_MASTER_SERVER, requestorID);
			reqObj.m_nResCode = CommonLib.RES_CODE.RES_RESTART_MSTR_CLIENT_CONNECT;
			ResponseToRequestor(reqObj);
		}

		/// <summary>
		/// Returns true at the first difference among server mode, master control port, NIC 0 IP
		/// and MAC, reserved port and the three SSL ports; the string fields compare by value. Both
		/// NIC lists need an entry at index 0.
		/// </summary>
		bool IsChangedMasterInfo(MasterServer reqMaster, MasterServer master )
		{
			if (reqMaster.m_nServerMode != master.m_nServerMode) {
				return true;
			}

			if (reqMaster.m_NetworkInfo.m_nMasterControlPort != master.m_NetworkInfo.m_nMasterControlPort) {
				return true;
			}

			if (reqMaster.m_NetworkInfo.m_lstNicInfo [0].m_strIPAddress != master.m_NetworkInfo.m_lstNicInfo [0].m_strIPAddress) {
				return true;
			}

			if (reqMaster.m_NetworkInfo.m_lstNicInfo [0].m_strMACAddress != master.m_NetworkInfo.m_lstNicInfo [0].m_strMACAddress) {
				return true;
			}

			if (reqMaster.m_NetworkInfo.m_nReservedPort != master.m_NetworkInfo.m_nReservedPort) {
				return true;
			}
           
			if (reqMaster.m_NetworkInfo.m_SSLControlMasterPort != master.m_NetworkInfo.m_SSLControlMasterPort)
            {
               return true;
            }
        
			if (reqMaster.m_NetworkInfo.m_SSLControlStoragePort != master.m_NetworkInfo.m_SSLControlStoragePort)
            {
               return true;
            } 
                   
			if (reqMaster.m_NetworkInfo.m_SSLMediaStoragePort != master.m_NetworkInfo.m_SSLMediaStoragePort)
            { 
               return true;
            }
			return false;
		}

		/// <summary>
		/// Returns true only when peer addresses, remote port and decrypted password all match the
		/// live storage, which means the request changes none of the connection fields; a missing
		/// request or unit gives false.
		/// </summary>
		bool OnlyUpdateStorageBasic(CommonLib.RequestObj reqObj)
		{
			CommonLib.Units.StorageServer reqStorage = reqObj.m_lstData [0] as CommonLib.Units.StorageServer;

			if (reqStorage == null) {
				return false;
			}

			CommonLib.Units.StorageServer storage = GetUnitFromObjlist (reqStorage.m_nUID) as CommonLib.Units.StorageServer;

			if (storage == null) {
				return false;
			}

            if (storage.m_lstPeerAddress.Count != reqStorage.m_lstPeerAddress.Count)
            {
                return false;
            }

            // The comparison is positional, so the same addresses in a different order, such as
            // [A, B] against [B, A], count as a change.
            for (int i = 0; i < storage.m_lstPeerAddress.Count; i++)
            {
                if (storage.m_lstPeerAddress[i] != reqStorage.m_lstPeerAddress[i])
                { 
                    return false; 
                }
            }

			if (storage.m_NetworkInfo.m_nStorageRemotePort != reqStorage.m_NetworkInfo.m_nStorageRemotePort) {
				return false;
			}

			// Passwords are compared after decryption rather than as stored strings.
			string decryptPasswd = MSLib.Utility.Encrypt.DecryptString (storage.m_strPassword);
			string reqDecryptPasswd = MSLib.Utility.Encrypt.DecryptString (reqStorage.m_strPassword);

			if( decryptPasswd.CompareTo (reqDecryptPasswd) != 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Works on a copy of the live storage and takes only name and description from the
		/// request, so any other fields in the request are ignored. The copy then becomes the
		/// payload for OnUpdateStorageServer.
		/// </summary>
		CommonLib.RET_TYPE UpdateStorageBasic(CommonLib.RequestObj reqObj)
		{
			CommonLib.Units.StorageServer reqStorage = reqObj.m_lstData [0] as CommonLib.Units.StorageServer;

			if (reqStorage == null) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			CommonLib.Units.StorageServer storage = GetUnitFromObjlist (reqStorage.m_nUID) as CommonLib.Units.StorageServer;

			if (storage == null) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			CommonLib.Units.StorageServer newStorage = storage.Copy ();

			newStorage.m_strName = reqStorage.m_strName;
			newStorage.m_strDescription = reqStorage.m_strDescription;

			reqObj.m_lstData.Clear ();
			reqObj.m_lstData.Add (newStorage);

			if (OnUpdateStorageServer (reqObj) != CommonLib.RET_TYPE.RET_SUCCESS) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			return CommonLib.RET_TYPE.RET_SUCCESS;
		}

		/// <summary>
		/// Like UpdateStorageBasic, but also takes the peer addresses, remote port, user ID and
		/// password, and resets the unit status to 0. It then re-labels the request as a
		/// register-object command for remoting.
		/// </summary>
		CommonLib.RET_TYPE UpdateStorageRegister(CommonLib.RequestObj reqObj)
		{
			CommonLib.Units.StorageServer reqStorage = reqObj.m_lstData [0] as CommonLib.Units.StorageServer;

			if (reqStorage == null) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			CommonLib.Units.StorageServer storage = GetUnitFromObjlist (reqStorage.m_nUID) as CommonLib.Units.StorageServer;

			if (storage == null) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			CommonLib.Units.StorageServer newStorage = storage.Copy ();

			newStorage.m_strName = reqStorage.m_strName;
			newStorage.m_strDescription = reqStorage.m_strDescription;
			newStorage.m_lstPeerAddress = reqStorage.m_lstPeerAddress;				// ms-storage Address
			newStorage.m_NetworkInfo.m_nStorageRemotePort = reqStorage.m_NetworkInfo.m_nStorageRemotePort;
			newStorage.m_strUserID = reqStorage.m_strUserID;
			newStorage.m_strPassword = reqStorage.m_strPassword;
			newStorage.SetUnitStatus (0);
			
			reqObj.m_nCommand = CommonLib.REQ_TYPE.REQ_REGISTER_OBJ;			// for remoting
			// The sub-command is set back to SUB_UPDATE_STORAGE, and m_nStorageUID tells remoting
			// which storage the register request targets.
			reqObj.m_nSubCommand = CommonLib.SUB_REQ_TYPE.SUB_UPDATE_STORAGE;
			reqObj.m_nStorageUID = reqStorage.m_nUID;

			reqObj.m_lstData.Clear ();
			reqObj.m_lstData.Add (newStorage);
			
			if (RequestToRemoting (reqObj) != CommonLib.RET_TYPE.RET_SUCCESS) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			return CommonLib.RET_TYPE.RET_SUCCESS;
		}
        
		/// <summary>
		/// Frees cameras from the disk first, then overwrites the client-sent format status and
		/// space figures with those held for the same disk name on the live storage, and forwards
		/// the result to remoting.
		/// </summary>
		CommonLib.RET_TYPE UpdateStorageDisk(CommonLib.RequestObj reqObj)
		{
			DiskInfo reqDisk = reqObj.m_lstData [0] as DiskInfo;

			if (reqDisk == null) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			// Any camera update failure aborts before the disk change is forwarded, so the storage
			// never receives a disk change whose camera side failed.
			if (UpdateCameraWithReleasedDisk (reqDisk) != CommonLib.RET_TYPE.RET_SUCCESS) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			CommonLib.Units.StorageServer storage = GetUnitFromObjlist (reqDisk.m_nStorageUID) as CommonLib.Units.StorageServer;

			if (storage != null) {
				foreach (DiskInfo diskInfo in storage.m_lstDiskInfo) {
					if (diskInfo.m_strName == reqDisk.m_strName) {
						reqDisk.m_nFormatStatus = diskInfo.m_nFormatStatus;		
						reqDisk.m_nTotalSpace = diskInfo.m_nTotalSpace;
						reqDisk.m_nFreeSpace = diskInfo.m_nFreeSpace;
						reqDisk.m_nUsedSpace = diskInfo.m_nUsedSpace;

						// If a non-network drive has less than 2 GiB free and the request is not a
						// release to DS_AVAILABLE, the stored status is kept; for example, a
						// request for DS_ALLOCATED on a disk with 1.5 GiB free stays at its stored
						// status.
						if( CheckSizeWithDisk (reqDisk) != CommonLib.RET_TYPE.RET_SUCCESS) {
							if( reqDisk.m_nDiskStatus != CommonLib.DISK_STATUS.DS_AVAILABLE) {
								reqDisk.m_nDiskStatus = diskInfo.m_nDiskStatus;
							}
						}
						
						break;
					}
				}
			}

			// The live storage's disk values are used only when the storage and a disk of the same
			// name exist; otherwise reqDisk is forwarded exactly as sent.
			reqObj.m_nStorageUID = reqDisk.m_nStorageUID;
			reqObj.m_lstData.Clear ();
			reqObj.m_lstData.Add (reqDisk);

			// nas 정지시 DS_MOUNTED 로 설정하기 위해
			if (RequestToRemoting (reqObj) != CommonLib.RET_TYPE.RET_SUCCESS) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			return CommonLib.RET_TYPE.RET_SUCCESS;
		}

		/// <summary>
		/// Acts only when the requested status is DS_AVAILABLE or DS_UNKNOWN. For each activated
		/// camera whose recording mask holds this drive, it removes the drive if the stored status
		/// is DS_ALLOCATED, pushes the camera update, then sends the disk changes and the schedule
		/// changes in two batches.
		/// </summary>
		CommonLib.RET_TYPE UpdateCameraWithReleasedDisk(DiskInfo disk)
		{
			// Reads the stored status before any change, so a disk that is already available does
			// not strip drives from cameras.
			CommonLib.DISK_STATUS diskStatus = GetDiskStatus (disk);
			if( disk.m_nDiskStatus == CommonLib.DISK_STATUS.DS_AVAILABLE  || disk.m_nDiskStatus == CommonLib.DISK_STATUS.DS_UNKNOWN) {
				// Only the first character of the name selects the drive bit, and an empty name
				// makes Substring throw.
				CommonLib.DRIVE_INDEX driveIndex = ConvertDiskNameToDriveIndex (disk.m_strName.Substring (0, 1));
				List<Camera> lstActivatedCameras = new List<Camera> ();
				GetActivatedCameraListFromObjlist (ref lstActivatedCameras);

				List<Camera> lstChangedCamera = new List<Camera> ();
				List<Camera> lstChangedCameraScheduleUID = new List<Camera> ();

				for (int i = 0; i < lstActivatedCameras.Count; i++) {
					// 디스크에 할당되어 있는지 확인.
					if ((lstActivatedCameras [i].m_Record.m_RecDisk & driveIndex) == driveIndex) {
						// 디스크 분리일때만 해당
						if( diskStatus == CommonLib.DISK_STATUS.DS_ALLOCATED) {
							// 디스크Drop
							lstActivatedCameras [i].m_Record.m_RecDisk &= ~driveIndex;
							// Once no drive is left, for example when C alone is released, the
							// schedule and removed-schedule UIDs are reset to 0, because recording
							// has nowhere to write. Releasing D from C|D only drops D.
							if( lstActivatedCameras[i].m_Record.m_RecDisk == CommonLib.DRIVE_INDEX.NONE) {

								// OR-ing driveIndex back in rebuilds the mask as it was before
								// removal, for the log.
								OutputDebugString (LOG_RECORDING, "UpdateCameraWithReleasedDisk", string.Format ("Update Camera UID[{0}] RecDisk[{1}] -> [NONE] ScheduleUID[{2}] -> [0]",
									lstActivatedCameras [i].m_nUID, lstActivatedCameras [i].m_Record.m_RecDisk | driveIndex, lstActivatedCameras[i].m_Record.m_nScheduleUID));

								// 스케줄 할당 해제
								lstActivatedCameras [i].m_Record.m_nScheduleUID = 0;
								lstActivatedCameras [i].m_Record.m_nRemovedScheduleUID = 0;

								lstChangedCameraScheduleUID.Add (lstActivatedCameras [i]);
							}
							else {

								OutputDebugString (LOG_RECORDING, "UpdateCameraWithReleasedDisk", string.Format ("Update Camera UID[{0}] RecDisk[{1}] -> [{2}] ",
									 lstActivatedCameras [i].m_nUID, lstActivatedCameras [i].m_Record.m_RecDisk | driveIndex, lstActivatedCameras [i].m_Record.m_RecDisk));
							}
						}
						
						// Cameras that hold the drive are updated and collected even when the
						// stored status is not DS_ALLOCATED. A failure stops the loop and leaves
						// earlier cameras already changed.
						if (UpdateSimpleUnitWithEvent (lstActivatedCameras [i]) != CommonLib.RET_TYPE.RET_SUCCESS) {
							return CommonLib.RET_TYPE.RET_ERROR;
						}

						lstChangedCamera.Add (lstActivatedCameras [i]);
					}
				}

				if (lstChangedCamera.Count > 0) {
					if (UpdateCameraDiskToStorage (lstChangedCamera) != CommonLib.RET_TYPE.RET_SUCCESS) {
						return CommonLib.RET_TYPE.RET_ERROR;
					}
				}

				if (lstChangedCameraScheduleUID.Count > 0) {
					if (UpdateCameraScheduleToStorage (lstChangedCameraScheduleUID, 0) != CommonLib.RET_TYPE.RET_SUCCESS) {
						return CommonLib.RET_TYPE.RET_ERROR;
					}
				}

			}

			return CommonLib.RET_TYPE.RET_SUCCESS;
		}

		/// <summary>
		/// Falls back to DS_AVAILABLE when the storage or a disk of that name is not found.
		/// </summary>
		CommonLib.DISK_STATUS GetDiskStatus( DiskInfo disk)
		{
			CommonLib.Units.StorageServer storage = GetUnitFromObjlist (disk.m_nStorageUID) as CommonLib.Units.StorageServer;

			if (storage != null) {
				foreach (DiskInfo d in storage.m_lstDiskInfo) {
					if (disk.m_strName == d.m_strName) {
						return d.m_nDiskStatus;
					}
				}
			}

			return CommonLib.DISK_STATUS.DS_AVAILABLE;
		}

		/// <summary>
		/// Network drives always pass. Other drives need at least 2 after integer division of free
		/// bytes by 2^30: 2147483647 bytes gives 1 and fails, 2147483648 gives 2 and passes.
		/// </summary>
		CommonLib.RET_TYPE CheckSizeWithDisk(DiskInfo disk)
		{
			if (disk.m_nDriveType == DRIVE_TYPE.DRVTYPE_NETWORK) {
				NVRUtil.OutputDebugString (1, this, string.Format ("### MstrSysMan::CheckSizeWithDisk() - Network Drive is alloced!.   diskName[{0}] drive_type[{1}]", disk.m_strName, disk.m_nDriveType));
				return CommonLib.RET_TYPE.RET_SUCCESS;
			}

			if ((disk.m_nFreeSpace / 1073741824UL) < 2) {
				NVRUtil.OutputDebugString (1, this, string.Format ("### MstrSysMan::CheckSizeWithDisk() - disk allocation is failed.   diskName[{0}] free_space[{1}]", disk.m_strName, disk.m_nFreeSpace));
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			return CommonLib.RET_TYPE.RET_SUCCESS;
		}
        
		/// <summary>
		/// Works on a copy of the live RecordInfo, takes the auto-remove, overwrite, minimum free
		/// space, delete, recovery and encryption settings from the request, and forwards the copy
		/// to remoting for that storage.
		/// </summary>
		CommonLib.RET_TYPE UpdateStorageRecord(CommonLib.RequestObj reqObj)
		{
			CommonLib.Units.StorageServer reqStorage = reqObj.m_lstData [0] as CommonLib.Units.StorageServer;

			if (reqStorage == null) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			CommonLib.Units.StorageServer storage = GetUnitFromObjlist (reqStorage.m_nUID) as CommonLib.Units.StorageServer;

			if (storage == null) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			RecordInfo recordInfo = storage.m_RecordInfo.Copy ();

			// ms-storage 의 Reserved Storage 는 수정하지 않는다.
			recordInfo.m_nUseAutoRemoveFile = reqStorage.m_RecordInfo.m_nUseAutoRemoveFile;
			recordInfo.m_nAutoRemoveDay = reqStorage.m_RecordInfo.m_nAutoRemoveDay;
			recordInfo.m_nUseOverwrite = reqStorage.m_RecordInfo.m_nUseOverwrite;

			// Audio recording is forced on whatever the request holds.
			recordInfo.m_nUseAudio = 1;		// Audio

			recordInfo.m_nMinFreeSpace = reqStorage.m_RecordInfo.m_nMinFreeSpace;
			recordInfo.m_bDelRecFile = reqStorage.m_RecordInfo.m_bDelRecFile;	// option

			// The maximum pre-record value is kept from the live storage; the request's value is
			// ignored.
			recordInfo.m_nMaxPreRec = storage.m_RecordInfo.m_nMaxPreRec;		// skip.
			recordInfo.m_nUseRecoverRec = reqStorage.m_RecordInfo.m_nUseRecoverRec;
			recordInfo.m_strRecEncryptKey = reqStorage.m_RecordInfo.m_strRecEncryptKey;
			recordInfo.m_nRecEncryptType = reqStorage.m_RecordInfo.m_nRecEncryptType;
			recordInfo.m_nRecEncryptAlgorithm = reqStorage.m_RecordInfo.m_nRecEncryptAlgorithm;
			// The master is used only for the log line below and is dereferenced there, so it must
			// exist; the encryption key is logged as "****" when set.
			MasterServer master = GetMasterServerFromObjlist ();

			reqObj.m_nStorageUID = reqStorage.m_nUID;
			reqObj.m_lstData.Clear ();
			reqObj.m_lstData.Add (recordInfo);

			OutputDebugString (LOG_RECORDING, null, string.Format ("UpdateStorageRecord m_nUseOverwrite[{0}] m_nMaxDeviceCount[{1}] m_nUseRecoverRec[{2}] m_strRecEncryptKey[{3}] m_nRecEncryptType[{4}] m_nRecEncryptAlgorithm[{5}]",
				recordInfo.m_nUseOverwrite, master.m_regInfo.m_nMaxDeviceCount, recordInfo.m_nUseRecoverRec, string.IsNullOrEmpty (recordInfo.m_strRecEncryptKey) ? "" : "****", recordInfo.m_nRecEncryptType, recordInfo.m_nRecEncryptAlgorithm));

			if (RequestToRemoting (reqObj) != CommonLib.RET_TYPE.RET_SUCCESS) {
				return CommonLib.RET_TYPE.RET_ERROR;
			}

			return CommonLib.RET_TYPE.RET_SUCCESS;
		}
	}
}
