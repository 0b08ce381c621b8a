/*
 * Pushes storage server settings out over remoting and applies the resulting storage state
 * locally. Methods without the On prefix take a StorageServer or NetworkDiskInfo from
 * reqObj.m_lstData[0]. They merge the requested fields into a Copy() of the object-list unit,
 * check local TCP ports where needed, swap that merged copy into the request and call
 * RequestToRemoting. The On-prefixed methods take the object carried in resObj.m_lstData[0] and
 * write it into the object-list unit under a lock. They then persist the unit with UpdateUnitToDB
 * and, in most cases, broadcast it with SendEventWithResponse. CheckPort and GetTcpPort supply the
 * duplicate-port test used by UpdateStorageNetwork.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

using MSLib;
using MSLib.MSInfo;
using CommonLib;
using CommonLib.Units;
using CommonLib.Control;

using PipLibrary;

namespace DllMstrSysMan
{
    partial class SystemControl
  {

      /// <summary>
      /// Merges the recording options and per-disk status from the request into a copy of the
      /// stored StorageServer and sends that copy through RequestToRemoting. m_lstData must hold at
      /// least one item. A wrong type or an unknown UID returns RT_ERROR before anything is sent.
      /// </summary>
      RET_TYPE UpdateStorageDiskRecord(RequestObj reqObj)
      {
          #region Request To Remoting

          StorageServer storageReq = reqObj.m_lstData[0] as StorageServer;
          if (storageReq == null)
          {
              return RET_TYPE.RT_ERROR;
          }


          StorageServer originalStorage = GetUnitFromObjlist(storageReq.m_nUID) as StorageServer;
          if (originalStorage == null)
          {
              return RET_TYPE.RT_ERROR;
          }

          // The edits below go to the result of Copy(), not to the object-list entry. The unit
          // itself is changed only by code that writes the unit back.
          StorageServer copyStorage = originalStorage.Copy();

          copyStorage.m_RecordInfo.m_nUseAutoRemoveFile = storageReq.m_RecordInfo.m_nUseAutoRemoveFile;
          copyStorage.m_RecordInfo.m_nAutoRemoveDay = storageReq.m_RecordInfo.m_nAutoRemoveDay;
          copyStorage.m_RecordInfo.m_nUseOverwrite = storageReq.m_RecordInfo.m_nUseOverwrite;
          // The audio flag is set to 1 whatever the request carries. The other record fields are
          // taken from the request as given.
          copyStorage.m_RecordInfo.m_nUseAudio = 1;
          copyStorage.m_RecordInfo.m_nMinFreeSpace = storageReq.m_RecordInfo.m_nMinFreeSpace;

          copyStorage.m_RecordInfo.m_bDelRecFile = storageReq.m_RecordInfo.m_bDelRecFile;
          copyStorage.m_RecordInfo.m_nUseRecoverRec = storageReq.m_RecordInfo.m_nUseRecoverRec;
          copyStorage.m_RecordInfo.m_strRecEncryptKey = storageReq.m_RecordInfo.m_strRecEncryptKey;

          copyStorage.m_RecordInfo.m_nRecEncryptType = storageReq.m_RecordInfo.m_nRecEncryptType;
          copyStorage.m_RecordInfo.m_nRecEncryptAlgorithm = storageReq.m_RecordInfo.m_nRecEncryptAlgorithm;


          // to update space for each disk
          foreach (DiskInfo diskReq in storageReq.m_lstDiskInfo)
          {
              // A disk is handled only when UpdateCameraWithReleasedDisk returns RT_OK. Otherwise
              // the copy keeps its current status for that disk. The match with the copy is by
              // exact m_strName.
              if (UpdateCameraWithReleasedDisk(diskReq) == RET_TYPE.RT_OK)
              {
                  DiskInfo diskInfo = copyStorage.m_lstDiskInfo.Find(x => x.m_strName.Equals(diskReq.m_strName));
                  // If the size check passes, the requested status is taken. If it fails, the
                  // requested status is taken unless the copy is already DS_FULL. Example: copy
                  // DS_FULL, check fails, request DS_NORMAL, so the disk stays DS_FULL.
                  if (CheckSizeWithDisk(diskInfo) == RET_TYPE.RT_OK)
                  {
                      diskInfo.m_nDiskStatus = diskReq.m_nDiskStatus;
                  }
                  else
                  {
                      if (diskInfo.m_nDiskStatus != DISK_STATUS.DS_FULL)//Search Full 의 경우를 제외하고, 갱신 되게...(Storage 쪽 처리 불가 해서)
                      {
                          diskInfo.m_nDiskStatus = diskReq.m_nDiskStatus;
                      }
                  }
              }
          }
          reqObj.m_nStorageUID = storageReq.m_nUID;

          // The request now carries the merged full object instead of the partial one the caller
          // sent. m_nStorageUID is set just above it.
          reqObj.m_lstData.Clear();
          reqObj.m_lstData.Add(copyStorage);

          // The encryption key is logged as "****" when set and as empty otherwise, so the key
          // itself does not reach this log line.
          OutputDebugString(PipLibrary.DebugLevel.DL_DEBUG, null, string.Format("UpdateStorageDiskRecord m_nUseOverwrite[{0}] m_nUseRecoverRec[{1}] m_strRecEncryptKey[{2}] m_nRecEncryptType[{3}] m_nRecEncryptAlgorithm[{4}]",
                                                                        copyStorage.m_RecordInfo.m_nUseOverwrite,
                                                                        copyStorage.m_RecordInfo.m_nUseRecoverRec,
                                                                        string.IsNullOrEmpty(copyStorage.m_RecordInfo.m_strRecEncryptKey) ? string.Empty : "****",
                                                                        copyStorage.m_RecordInfo.m_nRecEncryptType,
                                                                        copyStorage.m_RecordInfo.m_nRecEncryptAlgorithm));

          if (RequestToRemoting(reqObj) != RET_TYPE.RT_OK)
          {
              return RET_TYPE.RT_ERROR;
          }

          #endregion

          return RET_TYPE.RT_OK;
      }

      /// <summary>
      /// Writes a network disk's settings to the database first, then to the local storage unit,
      /// then to the remote storage. A DB failure stops before the object list or remoting is
      /// touched.
      /// </summary>
      RET_TYPE UpdateNetworkDisk(RequestObj reqObj)
      {
          // get storageReq
          NetworkDiskInfo diskReq = reqObj.m_lstData[0] as NetworkDiskInfo;
          // The target unit is always the local storage (DEF_NETWORK.LOCAL_STORAGE_UID), not a UID
          // taken from the request.
          StorageServer storageReq = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
          if (diskReq == null || storageReq == null)
          {
              return RET_TYPE.RT_ERROR;
          }

          RequestDBObj reqDB = new RequestDBObj();
          reqDB.m_nQryMode = QUERY_MODE.QM_UPDATE_DISK_INFO;
          reqDB.m_qryObj = diskReq;

          if (RequestToDB(reqDB) != RET_TYPE.RT_OK)
          {
              return RET_TYPE.RT_ERROR;
          }

          // update objlist in local
          for (int n = 0; n < storageReq.m_lstDiskInfo.Count; n++)
          {
              DiskInfo disk = storageReq.m_lstDiskInfo[n];
              // Only a disk that is both DT_NETWORK and has the same name is replaced, and only
              // the first match. With no match the object list stays as it is, but the remoting
              // call below still runs.
              if (disk.m_nDriveType == DRIVE_TYPE.DT_NETWORK && disk.m_strName.Equals(diskReq.m_strName))
              {
                  storageReq.m_lstDiskInfo[n] = diskReq;
                  UpdateUnitToObjlist(storageReq);
                  break;
              }
          }

          // update remote storage
          if (RequestToRemoting(reqObj) != RET_TYPE.RT_OK)
          {
              return RET_TYPE.RT_ERROR;
          }

          return RET_TYPE.RT_OK;
      }

      /// <summary>
      /// Checks new storage ports against local TCP listeners, merges NIC addresses and ports into
      /// a copy, and may first ask the requestor to confirm. It then sends the copy via remoting.
      /// On an RC_OK outcome it saves the copy to the object list, the DB and the watchdog INI
      /// section.
      /// </summary>
      RET_TYPE UpdateStorageNetwork(RequestObj reqObj)
      {
          StorageServer storageReq = reqObj.m_lstData[0] as StorageServer;
          if (storageReq == null)
          {
              return RET_TYPE.RT_ERROR;
          }

          StorageServer originalStorage = GetUnitFromObjlist(storageReq.m_nUID) as StorageServer;
          if (originalStorage == null)
          {
              return RET_TYPE.RT_ERROR;
          }

          StorageServer copyStorage = originalStorage.Copy();

          // Storage Port의 경우 같은 PC에 여러 Storage가 설치될 수 있기 때문에 주의 해야 함(TCP/IP Port number의 제약으로, 서로 다른 Port 입력해야 됨)
          if (copyStorage.m_NetworkInfo.m_nMasterControlPort != storageReq.m_NetworkInfo.m_nMasterControlPort && !CheckPort(storageReq.m_NetworkInfo.m_nMasterControlPort))
          {
              reqObj.m_nResCode = RES_CODE.RC_DUPLICATED_PORT;
              return RET_TYPE.RT_ERROR;
          }
          if (copyStorage.m_NetworkInfo.m_nStorageControlPort != storageReq.m_NetworkInfo.m_nStorageControlPort && !CheckPort(storageReq.m_NetworkInfo.m_nStorageControlPort))
          {
              reqObj.m_nResCode = RES_CODE.RC_DUPLICATED_PORT;
              return RET_TYPE.RT_ERROR;
          }
          if (copyStorage.m_NetworkInfo.m_nStorageMediaPort != storageReq.m_NetworkInfo.m_nStorageMediaPort && !CheckPort(storageReq.m_NetworkInfo.m_nStorageMediaPort))
          {
              reqObj.m_nResCode = RES_CODE.RC_DUPLICATED_PORT;
              return RET_TYPE.RT_ERROR;
          }
          if (copyStorage.m_NetworkInfo.m_nStorageRemotePort != storageReq.m_NetworkInfo.m_nStorageRemotePort && !CheckPort(storageReq.m_NetworkInfo.m_nStorageRemotePort))
          {
              reqObj.m_nResCode = RES_CODE.RC_DUPLICATED_PORT;
              return RET_TYPE.RT_ERROR;
          }
          // For Security Mode
          if (copyStorage.m_NetworkInfo.m_SSLControlMasterPort != storageReq.m_NetworkInfo.m_SSLControlMasterPort && !CheckPort(storageReq.m_NetworkInfo.m_SSLControlMasterPort))
          {
              reqObj.m_nResCode = RES_CODE.RC_DUPLICATED_PORT;
              return RET_TYPE.RT_ERROR;
          }
          if (copyStorage.m_NetworkInfo.m_SSLControlStoragePort != storageReq.m_NetworkInfo.m_SSLControlStoragePort && !CheckPort(storageReq.m_NetworkInfo.m_SSLControlStoragePort))
          {
              reqObj.m_nResCode = RES_CODE.RC_DUPLICATED_PORT;
              return RET_TYPE.RT_ERROR;
          }
          if (copyStorage.m_NetworkInfo.m_SSLMediaStoragePort != storageReq.m_NetworkInfo.m_SSLMediaStoragePort && !CheckPort(storageReq.m_NetworkInfo.m_SSLMediaStoragePort))
          {
              reqObj.m_nResCode = RES_CODE.RC_DUPLICATED_PORT;
              return RET_TYPE.RT_ERROR;
          }

          // Each of the first m_nNicUseCount slots is matched to a system NIC by MAC address,
          // case-insensitively. On a match, the requested IP goes into that system NIC and a
          // Copy() of it fills the slot. A slot with no matching MAC keeps its old entry. Both NIC
          // lists must have at least m_nNicUseCount entries.
          copyStorage.m_NetworkInfo.m_nNicUseCount = storageReq.m_NetworkInfo.m_nNicUseCount;
          for (int nNicIndex = 0; nNicIndex < copyStorage.m_NetworkInfo.m_nNicUseCount; nNicIndex++)
          {
              foreach (NicInfo nic in copyStorage.m_SystemCfg.m_lstNicInfo)
              {
                  if (nic.m_strMACAddress.Equals(storageReq.m_NetworkInfo.m_lstNicInfo[nNicIndex].m_strMACAddress,
                      StringComparison.OrdinalIgnoreCase))
                  {
                      nic.m_strIPAddress = storageReq.m_NetworkInfo.m_lstNicInfo[nNicIndex].m_strIPAddress;
                      copyStorage.m_NetworkInfo.m_lstNicInfo[nNicIndex] = nic.Copy();
                  }
              }
          }

          // The ports are assigned only after every check above has passed, so a rejected request
          // leaves the copy's ports unchanged. m_nReservedPort is copied without a port check.
          copyStorage.m_NetworkInfo.m_nStorageRemotePort = storageReq.m_NetworkInfo.m_nStorageRemotePort;
          copyStorage.m_NetworkInfo.m_nMasterControlPort = storageReq.m_NetworkInfo.m_nMasterControlPort;
          copyStorage.m_NetworkInfo.m_nStorageControlPort = storageReq.m_NetworkInfo.m_nStorageControlPort;
          copyStorage.m_NetworkInfo.m_nStorageMediaPort = storageReq.m_NetworkInfo.m_nStorageMediaPort;
          copyStorage.m_NetworkInfo.m_nReservedPort = storageReq.m_NetworkInfo.m_nReservedPort;

          copyStorage.m_NetworkInfo.m_SSLControlMasterPort = storageReq.m_NetworkInfo.m_SSLControlMasterPort;
          copyStorage.m_NetworkInfo.m_SSLControlStoragePort = storageReq.m_NetworkInfo.m_SSLControlStoragePort;
          copyStorage.m_NetworkInfo.m_SSLMediaStoragePort = storageReq.m_NetworkInfo.m_SSLMediaStoragePort;

          // Unless the caller set SSM_UPDATE_FORCE, an RC_ASK_FORCE_UPDATE reply is sent first.
          // The top requestor is popped and pushed straight back so its values are known. The
          // reply is sent, and the same requestor is pushed again before processing goes on.
          if (reqObj.m_nParam != (int)STORAGE_SETUP_MODE.SSM_UPDATE_FORCE)
         {
              MAN_TYPE manType = MAN_TYPE.NONE;
              uint nRequestor = 0;
              reqObj.PopRequestor(ref manType, ref nRequestor);
              reqObj.PushRequestor(manType, nRequestor);

              reqObj.m_nResCode = RES_CODE.RC_ASK_FORCE_UPDATE;
              ResponseToRequestor(reqObj);
              reqObj.PushRequestor(manType, nRequestor);
          }

          // The result code is reset to RC_OK so that the check after RequestToRemoting reflects
          // only what remoting left in it.
          reqObj.m_nResCode = RES_CODE.RC_OK;
          reqObj.m_nStorageUID = storageReq.m_nUID;
          reqObj.m_lstData.Clear();
          reqObj.m_lstData.Add(copyStorage);
          if (RequestToRemoting(reqObj) != RET_TYPE.RT_OK)
          {
              return RET_TYPE.RT_ERROR;
          }

          // The object list, DB and INI are written only when remoting returned RT_OK and left
          // m_nResCode at RC_OK.
          if (reqObj.m_nResCode == RES_CODE.RC_OK)
          {
              if (UpdateUnitToObjlist(copyStorage) != RET_TYPE.RT_OK)
              {
                  return RET_TYPE.RT_ERROR;
              }
              if (UpdateUnitToDB(copyStorage) != RET_TYPE.RT_OK)
              {
                  return RET_TYPE.RT_ERROR;
              }
              // INI keys are numbered from 1. Example: two NICs in use write IP1, MAC1, IP2 and
              // MAC2, then NIC_USE_COUNT=2.
              for (int i = 0; i < copyStorage.m_NetworkInfo.m_nNicUseCount; i++)
              {
                  MSInfoManager.IniWriteValue(MSInfoManager.WatchDogSession, "IP" + (i + 1).ToString(), copyStorage.m_NetworkInfo.m_lstNicInfo[i].m_strIPAddress);
                  MSInfoManager.IniWriteValue(MSInfoManager.WatchDogSession, "MAC" + (i + 1).ToString(), copyStorage.m_NetworkInfo.m_lstNicInfo[i].m_strMACAddress);
              }
              MSInfoManager.IniWriteValue(MSInfoManager.WatchDogSession, "NIC_USE_COUNT", copyStorage.m_NetworkInfo.m_nNicUseCount.ToString());
          }

          return RET_TYPE.RT_OK;
      }

      /// <summary>
      /// Returns false when the port is among the active TCP listeners on the machine running this
      /// code, and true otherwise. Ports used only by UDP or by other hosts are not seen.
      /// </summary>
      bool CheckPort(int port)
      {
          bool ret = true;
          List<int> listTCPPort = GetTcpPort();

          if (listTCPPort.Contains(port))
          {
              ret = false;
          }

          return ret;
      }

      /// <summary>
      /// Collects the port of every active TCP listener. If the query throws, the error is logged
      /// and the list built so far is returned, possibly empty, so CheckPort then reports the port
      /// as free.
      /// </summary>
      List<int> GetTcpPort()
      {
          List<int> listTCPPort = new List<int>();
          try
          {
              IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
              IPEndPoint[] endpoints = ipProperties.GetActiveTcpListeners();

              foreach (IPEndPoint endp in endpoints)
              {
                  listTCPPort.Add(endp.Port);
              }
          }
          catch (Exception exp)
          {
              OutputDebugString(PipLibrary.DebugLevel.DL_ERROR, null, string.Format("[EXCEPTION] GetTcpPort Fail - {0}", exp.ToString()));
          }

          return listTCPPort;
      }

      /// <summary>
      /// Merges language, restart schedule and event-discard settings into a copy of the stored
      /// StorageServer and sends the copy via remoting. The object list is not changed here.
      /// </summary>
      RET_TYPE UpdateSystemSetting(RequestObj reqObj)
      {
          #region Request To Remoting

          StorageServer reqStorageSvr = reqObj.m_lstData[0] as StorageServer;
          if (reqStorageSvr == null)
          {
              return RET_TYPE.RT_ERROR;
          }

          StorageServer originalStorage = GetUnitFromObjlist(reqStorageSvr.m_nUID) as StorageServer;
          if (originalStorage == null)
          {
              return RET_TYPE.RT_ERROR;
          }

          StorageServer copyStorage = originalStorage.Copy();

          // LANGUAGE_TYPE.NULL means "no change", so the current language is kept. The fields
          // below are always taken from the request.
          if (reqStorageSvr.m_SystemCfg.m_nLanguage != LANGUAGE_TYPE.NULL)
          {
              copyStorage.m_SystemCfg.m_nLanguage = reqStorageSvr.m_SystemCfg.m_nLanguage;
          }
          copyStorage.m_SystemCfg.m_bUseSysRestart = reqStorageSvr.m_SystemCfg.m_bUseSysRestart;
          copyStorage.m_SystemCfg.m_nSysRestartDuration = reqStorageSvr.m_SystemCfg.m_nSysRestartDuration;
          copyStorage.m_SystemCfg.m_tSysRestartTime = reqStorageSvr.m_SystemCfg.m_tSysRestartTime;
          copyStorage.m_SystemCfg.m_nEventDiscardDuration = reqStorageSvr.m_SystemCfg.m_nEventDiscardDuration;
          copyStorage.m_RecordInfo.m_nFSEventDiscardDuration = reqStorageSvr.m_RecordInfo.m_nFSEventDiscardDuration;

          reqObj.m_nStorageUID = reqStorageSvr.m_nUID;
          reqObj.m_lstData.Clear();
          reqObj.m_lstData.Add(copyStorage);
          if (RequestToRemoting(reqObj) != RET_TYPE.RT_OK)
          {
              return RET_TYPE.RT_ERROR;
          }

          #endregion

          return RET_TYPE.RT_OK;
      }

      #region NETWORK UPDATE

      /// <summary>
      /// Saves an updated unit to the DB and the object list. It then removes child units of the
      /// types listed below with DeleteUnitFamilyWithEvent and broadcasts the unit. m_nCommand is
      /// set to RQ_ACK first, so every return path leaves the object marked as an acknowledgement.
      /// </summary>
      RET_TYPE OnUpdateServerMode(RequestObj resObj)
      {
          resObj.m_nCommand = REQ_TYPE.RQ_ACK;
          Unit unitInform = resObj.m_lstData[0] as Unit;
          if (unitInform == null)
          {
              return RET_TYPE.RT_ERROR;
          }

          // database update
          if (UpdateUnitToDB(unitInform) != RET_TYPE.RT_OK)
          {
              resObj.m_nResCode = RES_CODE.RC_DB_ERROR;
              return RET_TYPE.RT_ERROR;
          }

          // objlist update
          if (UpdateUnitToObjlist(unitInform) != RET_TYPE.RT_OK)
          {
              resObj.m_nResCode = RES_CODE.RC_FAIL;
              return RET_TYPE.RT_ERROR;
          }


          // Any object-list entry that is not a Unit ends the method with RT_ERROR, even if it is
          // not a child. The response is then not broadcast.
          for (int n = 0; n < m_aObjectlist.Count; n++)
          {
              Unit childUnit = m_aObjectlist[n] as Unit;
              if (childUnit == null)
              {
                  return RET_TYPE.RT_ERROR;
              }

              // Only direct children, those whose m_nParentPID equals the unit's UID, are checked.
              // Other child types are left as they are.
              if (childUnit.m_nParentPID == unitInform.m_nUID)
              {
                  switch (childUnit.m_nType)
                  {
                      case UNIT_TYPE.CAMERA:
                      case UNIT_TYPE.NETWORK_INTERFACE:
                      case UNIT_TYPE.SENSOR_MODULE:
                      case UNIT_TYPE.IOPORT_MODULE:
                              {
                                  if (DeleteUnitFamilyWithEvent(childUnit) == RET_TYPE.RT_ERROR)
                                  {
                                      return RET_TYPE.RT_ERROR;
                                  }
                                  break;
                              }
                      default:
                          break;
                  }
              }
          }

          if (SendEventWithResponse(resObj, unitInform, EVENT_TYPE.QRY_RESPONSE) != RET_TYPE.RT_OK)
          {
              return RET_TYPE.RT_ERROR;
          }

          return RET_TYPE.RT_OK;
      }

      /// <summary>
      /// Applies one disk's new state to its storage unit, saves the unit, and then either
      /// broadcasts the disk or, for the iSCSI-only operation with a normal disk, recovers camera
      /// recording info.
      /// </summary>
      RET_TYPE OnUpdateStorageDisk(RequestObj resObj)
      {
          // A busy file system result is treated as success with no change, so nothing is written
          // or broadcast.
          if (resObj.m_nResCode == RES_CODE.RC_FILESYTEM_BUSY)
          {
              return RET_TYPE.RT_OK;
          }

          DiskInfo diskInfo = resObj.m_lstData[0] as DiskInfo;
          if (diskInfo == null)
          {
              return RET_TYPE.RT_ERROR;
          }

          lock (lockStorageServer)
          {
              StorageServer storage = null;

              #region Update objlist

              storage = GetUnitFromObjlist(diskInfo.m_nStorageUID) as StorageServer;
              if (storage == null)
              {
                  resObj.m_nResCode = RES_CODE.RC_FAIL;
                  return RET_TYPE.RT_ERROR;
              }

              #region Replace Disk Info
              for (int n = 0; n < storage.m_lstDiskInfo.Count; n++)
              {
                  DiskInfo temp = storage.m_lstDiskInfo[n];

                  // The disk is swapped at the same index, matched by name, so list order is kept.
                  // If no name matches, the list is left as it is but is still written back to the
                  // object list and the DB.
                  if (temp.m_strName == diskInfo.m_strName)
                  {
                      storage.m_lstDiskInfo.RemoveAt(n);
                      storage.m_lstDiskInfo.Insert(n, diskInfo);
                      break;
                  }
              }
              #endregion

              if (UpdateUnitToObjlist(storage) != RET_TYPE.RT_OK)
              {
                  resObj.m_nResCode = RES_CODE.RC_FAIL;
                  return RET_TYPE.RT_ERROR;
              }

              #endregion

              #region Update DB
              if (UpdateUnitToDB(storage) != RET_TYPE.RT_OK)
              {
                  resObj.m_nResCode = RES_CODE.RC_DB_ERROR;
                  return RET_TYPE.RT_ERROR;
              }
              #endregion
          }

          #region Broadcast Event To PC Clients
          // When m_nParam is DEL_ADMIN_INFO_ISCSI_ONLY, no event is sent. Only the recovery step
          // below can run in that case, and only for a DS_NORMAL disk.
          if (resObj.m_nParam != (int)REQ_OPERATION.DEL_ADMIN_INFO_ISCSI_ONLY && SendEventWithResponse(resObj, diskInfo, EVENT_TYPE.QRY_RESPONSE) != RET_TYPE.RT_OK)
          {
              return RET_TYPE.RT_ERROR;
          }

          if (resObj.m_nParam == (int)REQ_OPERATION.DEL_ADMIN_INFO_ISCSI_ONLY &&
              diskInfo.m_nDiskStatus == DISK_STATUS.DS_NORMAL)
          {
              RecoverCameraRecInfoWhenISCSIDiskAdded(resObj.m_nParam2); // Server Computer Key
          }
          #endregion

          return RET_TYPE.RT_OK;
      }

      /// <summary>
      /// Replaces a storage unit's record settings with the RecordInfo from the response, then
      /// calls DeleteRecordDataTC(null), saves the unit to the DB and broadcasts it.
      /// </summary>
      RET_TYPE OnUpdateStorageRecord(RequestObj resObj)
      {
          RecordInfo recordInfo = resObj.m_lstData[0] as RecordInfo;
          StorageServer storage = null;

          lock (lockObjList)
          {

              #region Update objlist

              storage = GetUnitFromObjlist(resObj.m_nStorageUID) as StorageServer;
              if (storage == null)
              {
                  resObj.m_nResCode = RES_CODE.RC_FAIL;
                  return RET_TYPE.RT_ERROR;
              }

              // The received RecordInfo object is assigned as is. A cast that gave null would
              // store null here.
              storage.m_RecordInfo = recordInfo;

              if (UpdateUnitToObjlist(storage) != RET_TYPE.RT_OK)
              {
                  resObj.m_nResCode = RES_CODE.RC_FAIL;
                  return RET_TYPE.RT_ERROR;
              }
              #endregion
          }
          #region Request To ClearObjlist
          // This step runs outside the lock and after the object list is updated, so it sees the
          // new record settings. It runs before the DB write.
          DeleteRecordDataTC(null);
          #endregion

          #region Update DB
          if (UpdateUnitToDB(storage) != RET_TYPE.RT_OK)
          {
              resObj.m_nResCode = RES_CODE.RC_DB_ERROR;
              return RET_TYPE.RT_ERROR;
          }
          #endregion

          #region Broadcast Event To PC Clients
          if (SendEventWithResponse(resObj, storage, EVENT_TYPE.QRY_RESPONSE) != RET_TYPE.RT_OK)
          {
              return RET_TYPE.RT_ERROR;
          }
          #endregion

          return RET_TYPE.RT_OK;
      }

      /// <summary>
      /// Applies network settings from the response to the storage unit and marks the unit for
      /// reconfiguration. Unlike the other handlers here, it saves to the DB but sends no broadcast
      /// event.
      /// </summary>
      RET_TYPE OnUpdateStorageNetwork(RequestObj resObj)
      {
          StorageServer storage_copy = resObj.m_lstData[0] as StorageServer;
          if (storage_copy == null)
          {
              return RET_TYPE.RT_ERROR;
          }

          StorageServer storage = null;

          lock (lockObjList)
          {

              #region Update objlist

              storage = GetUnitFromObjlist(resObj.m_nStorageUID) as StorageServer;
              if (storage == null)
              {
                  resObj.m_nResCode = RES_CODE.RC_FAIL;
                  return RET_TYPE.RT_ERROR;
              }

              // The network block is replaced as a whole. UpdateMasterIfChanged runs inside the
              // lock with the updated unit. If it fails, the method returns without setting
              // m_nResCode and without the RECONFIG flag or any save.
              storage.m_NetworkInfo = storage_copy.m_NetworkInfo;

              if (UpdateMasterIfChanged(storage, false) != RET_TYPE.RT_OK)
              {
                  return RET_TYPE.RT_ERROR;
              }

              // RECONFIG is added before the object-list write, so the stored unit carries the
              // flag.
              storage.AddUnitStatus(UNIT_STATUS.RECONFIG);
              if (UpdateUnitToObjlist(storage) != RET_TYPE.RT_OK)
              {
                  resObj.m_nResCode = RES_CODE.RC_FAIL;
                  return RET_TYPE.RT_ERROR;
              }
              #endregion
          }

          #region Update DB
          if (UpdateUnitToDB(storage) != RET_TYPE.RT_OK)
          {
              resObj.m_nResCode = RES_CODE.RC_DB_ERROR;
              return RET_TYPE.RT_ERROR;
          }
          #endregion

          return RET_TYPE.RT_OK;
      }

      /// <summary>
      /// Replaces both the record settings and the whole disk list of the storage unit, found by
      /// the UID inside the response object, then clears record data, saves and broadcasts.
      /// </summary>
      RET_TYPE OnUpdateStorageDiskRecord(RequestObj resObj)
      {
          StorageServer storage_copy = resObj.m_lstData[0] as StorageServer;
          if (storage_copy == null)
          {
              return RET_TYPE.RT_ERROR;
          }

          StorageServer storage = null;

          lock (lockObjList)
          {
              #region Update objlist

              storage = GetUnitFromObjlist(storage_copy.m_nUID) as StorageServer;
              if (storage == null)
              {
                  resObj.m_nResCode = RES_CODE.RC_FAIL;
                  return RET_TYPE.RT_ERROR;
              }

              storage.m_RecordInfo = storage_copy.m_RecordInfo;

              // Clear then AddRange means disks missing from the response are dropped, and the
              // list order follows the response.
              storage.m_lstDiskInfo.Clear();
              storage.m_lstDiskInfo.AddRange(storage_copy.m_lstDiskInfo);

              if (UpdateUnitToObjlist(storage) != RET_TYPE.RT_OK)
              {
                  resObj.m_nResCode = RES_CODE.RC_FAIL;
                  return RET_TYPE.RT_ERROR;
              }
              #endregion
          }

          #region Request To ClearObjlist
          DeleteRecordDataTC(null);
          #endregion

          #region Update DB
          if (UpdateUnitToDB(storage) != RET_TYPE.RT_OK)
          {
              resObj.m_nResCode = RES_CODE.RC_DB_ERROR;
              return RET_TYPE.RT_ERROR;
          }
          #endregion

          #region Broadcast Event To PC Clients
          if (SendEventWithResponse(resObj, storage, EVENT_TYPE.QRY_RESPONSE) != RET_TYPE.RT_OK)
          {
              return RET_TYPE.RT_ERROR;
          }
          #endregion

          return RET_TYPE.RT_OK;
      }
      /// <summary>
      /// Replaces the system configuration of the storage unit, applies
      /// AddAnyAddressToStorageSysNic, saves the unit and broadcasts it.
      /// </summary>
      RET_TYPE OnUpdateSystemSetting(RequestObj resObj)
      {
          StorageServer storage_copy = resObj.m_lstData[0] as StorageServer;
          if (storage_copy == null)
          {
              return RET_TYPE.RT_ERROR;
          }

          StorageServer storage = null;

          lock (lockObjList)
          {

              #region Update objlist

              storage = GetUnitFromObjlist(resObj.m_nStorageUID) as StorageServer;
              if (storage == null)
              {
                  resObj.m_nResCode = RES_CODE.RC_FAIL;
                  return RET_TYPE.RT_ERROR;
              }

              storage.m_SystemCfg = storage_copy.m_SystemCfg;

              AddAnyAddressToStorageSysNic(storage);

              if (UpdateUnitToObjlist(storage) != RET_TYPE.RT_OK)
              {
                  resObj.m_nResCode = RES_CODE.RC_FAIL;
                  return RET_TYPE.RT_ERROR;
              }
              #endregion
          }

          // The response data is swapped for the updated object-list unit, so later uses of resObj
          // carry the full storage.
          resObj.m_lstData.Clear();
          resObj.m_lstData.Add(storage);

          #region Update DB
          if (UpdateUnitToDB(storage) != RET_TYPE.RT_OK)
          {
              resObj.m_nResCode = RES_CODE.RC_DB_ERROR;
              return RET_TYPE.RT_ERROR;
          }
          #endregion

          #region Broadcast Event To PC Clients
          if (SendEventWithResponse(resObj, storage, EVENT_TYPE.QRY_RESPONSE) != RET_TYPE.RT_OK)
          {
              return RET_TYPE.RT_ERROR;
          }

          // RC_FIRSTRUN_MAIN_W only causes an error-level log line after the broadcast. The return
          // value stays RT_OK.
          if (resObj.m_nResCode == RES_CODE.RC_FIRSTRUN_MAIN_W)
          {
              OutputDebugString(PipLibrary.DebugLevel.DL_ERROR, null, string.Format("Rbooting! Import::OnImportCfgFromStorage"));
          }

          #endregion

          return RET_TYPE.RT_OK;
      }

      #endregion
  }

}
