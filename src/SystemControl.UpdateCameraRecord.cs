/*
 * Handles update requests for camera recording settings and for alarm-input presets. Each update
 * handler walks the request's data list, finds the cached unit with the same UID, edits a copy
 * with fields from the request, and writes that copy to the database and to the in-memory object
 * list. It then sends a refresh-setting event and forwards the updated units to local storage
 * through RequestToRemoting. The request's data list is replaced with the updated copies, so the
 * response carries them. The two recording handlers also compare per-disk channel counts before
 * and after the update to pick a reallocation result code, and a table helper derives the maximum
 * recording FPS from resolution and the number of activated cameras.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CommonLib;
using CommonLib.Units;

using CommonUtil;

namespace DllMstrSysMan
{
    partial class SystemControl
    {
        /// <summary>
        /// Applies only the ten pre/post event recording times (motion, alarm, video loss, IV,
        /// audio) from each requested camera. Cameras whose times already match the cached values
        /// are not written. A failed DB or object-list write returns RET_FAIL at once with a result
        /// code; cameras handled earlier in the loop keep the values already written for them.
        /// </summary>
        private RET_TYPE UpdateCameraRecEvent(RequestObj reqObj)
        {
            // Holds the edited copies that were written to DB and object list; these become the
            // response data and the event and storage payload.
            List<BaseObj> lstTmpNew = new List<BaseObj>();
            // Holds the cached camera for every matched request item, changed or not; it is used
            // as the response data only when nothing changed.
            List<BaseObj> lstTmpOld = new List<BaseObj>();

            for (int i = 0; i < reqObj.m_lstData.Count; i++)
            {
                // The as-cast yields null for items that are not Camera, and those items are
                // skipped without an error code.
                Camera cameraReq = reqObj.m_lstData[i] as Camera;
                if (cameraReq != null)
                {
                    // A UID that is not in the in-memory object list yields null, so that request
                    // item is skipped silently.
                    Camera camTmp = GetUnitFromObjlist(cameraReq.m_nUID) as Camera;
                    if (camTmp != null)
                    {
                        // The edits are made on the copy, and the object list only sees them
                        // through UpdateUnitToObjlist further down.
                        Camera cameraTmp = camTmp.Copy();
                        // Added before the change check, so lstTmpOld ends up with every matched
                        // camera, not only the changed ones.
                        lstTmpOld.Add(camTmp);

                        // Example: if only m_nAlarmPostRecTime differs, the check returns true and
                        // all ten fields are copied; the other nine are overwritten with equal
                        // values.
                        if (IsChangedCameraRecEvent(cameraReq, camTmp))
                        {
                            cameraTmp.m_Record.m_nMotionPreRecTime = cameraReq.m_Record.m_nMotionPreRecTime;
                            cameraTmp.m_Record.m_nMotionPostRecTime = cameraReq.m_Record.m_nMotionPostRecTime;
                            cameraTmp.m_Record.m_nAlarmPreRecTime = cameraReq.m_Record.m_nAlarmPreRecTime;
                            cameraTmp.m_Record.m_nAlarmPostRecTime = cameraReq.m_Record.m_nAlarmPostRecTime;
                            cameraTmp.m_Record.m_nVlossPreRecTime = cameraReq.m_Record.m_nVlossPreRecTime;
                            cameraTmp.m_Record.m_nVlossPostRecTime = cameraReq.m_Record.m_nVlossPostRecTime;
                            cameraTmp.m_Record.m_nIVPreRecTime = cameraReq.m_Record.m_nIVPreRecTime;
                            cameraTmp.m_Record.m_nIVPostRecTime = cameraReq.m_Record.m_nIVPostRecTime;
                            cameraTmp.m_Record.m_nAudioPreRecTime = cameraReq.m_Record.m_nAudioPreRecTime;
                            cameraTmp.m_Record.m_nAudioPostRecTime = cameraReq.m_Record.m_nAudioPostRecTime;

                            // The database is written before the object list, so a DB failure
                            // returns before the cached unit is replaced.
                            if (UpdateUnitToDB(cameraTmp) != RET_TYPE.RET_SUCCESS)
                            {
                                reqObj.m_nResCode = RES_CODE.RES_FAIL_UPDATE_UNIT;
                                return RET_TYPE.RET_FAIL;
                            }
                            if (UpdateUnitToObjlist(cameraTmp) != RET_TYPE.RET_SUCCESS)
                            {
                                reqObj.m_nResCode = RES_CODE.RES_FAIL_UPDATE_UNIT_OBJLIST;
                                return RET_TYPE.RET_FAIL;
                            }
                            lstTmpNew.Add(cameraTmp);
                        }

                    }
                }
            }

            // When at least one camera changed, the response data becomes the updated copies and a
            // refresh event goes out with them. Otherwise the data becomes the unchanged originals
            // and success is set directly, with no event and no storage request.
            if (lstTmpNew.Count > 0)
            {
                // Clear empties the list object the caller passed in before the field is pointed
                // at the new list, so any other holder of that list sees it empty.
                reqObj.m_lstData.Clear();
                reqObj.m_lstData = lstTmpNew;
                if (SendEventObjListWithResponse(reqObj, lstTmpNew, EVENT_TYPE.EVENT_REFRESH_SETTING) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }
            }
            else
            {
                reqObj.m_lstData.Clear();
                reqObj.m_lstData = lstTmpOld;
                reqObj.m_nResCode = RES_CODE.RES_SUCCESS;
                OutputDebugString(3, null, String.Format("##### REQ UpdateCameraRecEvent There is no changed camera!! $$$$$$"), null);
            }

            // The storage forward reuses the incoming command and subcommand but takes a fresh
            // sequence ID, and it runs only when something changed.
            if (lstTmpNew.Count > 0)
            {
                //Storage로 reqObj 전달
                RequestObj sReqObj = new RequestObj();
                sReqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                sReqObj.m_nCommand = reqObj.m_nCommand;
                sReqObj.m_nSubCommand = reqObj.m_nSubCommand;
                sReqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                sReqObj.m_lstData = lstTmpNew;
                if (RequestToRemoting(sReqObj) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }
            }
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Updates m_nPreset of each requested alarm input whose value differs from the cached one.
        /// Unlike the camera handlers, it sends a refresh event for each changed alarm inside the
        /// loop. A later failure therefore returns after events for earlier alarms have already
        /// gone out.
        /// </summary>
        private RET_TYPE UpdateAlarmPreset(RequestObj reqObj)
        {
            List<BaseObj> lstTmpNew = new List<BaseObj>();

            for (int i = 0; i < reqObj.m_lstData.Count; i++)
            {
                // Items that are not AlarmIn, or whose UID is not in the object list, are skipped.
                AlarmIn alarmReq = reqObj.m_lstData[i] as AlarmIn;
                if (alarmReq != null)
                {
                    AlarmIn alarmOld = GetUnitFromObjlist(alarmReq.m_nUID) as AlarmIn;
                    if (alarmOld != null)
                    {
                        // Edits go on the copy; alarmOld stays as it is for the comparison on the
                        // next line.
                        AlarmIn alarmNew = alarmOld.Copy();

                        if (IsChangedAlarmInPreset(alarmReq, alarmOld))
                        {
                            // Only the preset is taken from the request; every other field keeps
                            // the cached value carried over by Copy.
                            alarmNew.m_nPreset = alarmReq.m_nPreset;

                            if (UpdateUnitToDB(alarmNew) != RET_TYPE.RET_SUCCESS)
                            {
                                reqObj.m_nResCode = RES_CODE.RES_FAIL_UPDATE_UNIT;
                                return RET_TYPE.RET_FAIL;
                            }
                            if (UpdateUnitToObjlist(alarmNew) != RET_TYPE.RET_SUCCESS)
                            {
                                reqObj.m_nResCode = RES_CODE.RES_FAIL_UPDATE_UNIT_OBJLIST;
                                return RET_TYPE.RET_FAIL;
                            }

                            // The single updated alarm is sent together with the whole request,
                            // and a failure aborts the remaining items.
                            if (SendEventWithResponse(reqObj, alarmNew, EVENT_TYPE.EVENT_REFRESH_SETTING) != RET_TYPE.RET_SUCCESS)
                            {
                                return RET_TYPE.RET_FAIL;
                            }
                            lstTmpNew.Add(alarmNew);
                        }
                    }
                }
            }
            // Replaced even when nothing changed, so the response then carries an empty list.
            // Example: three alarm inputs are sent and one has a new preset, so the response holds
            // one element.
            reqObj.m_lstData.Clear();
            reqObj.m_lstData = lstTmpNew;



            // Storage gets the changed alarms only, under the request's own command and
            // subcommand.
            if (lstTmpNew.Count > 0)
            {
                //Storage로 reqObj 전달
                RequestObj sReqObj = new RequestObj();
                sReqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                sReqObj.m_nCommand = reqObj.m_nCommand;
                sReqObj.m_nSubCommand = reqObj.m_nSubCommand;
                sReqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                sReqObj.m_lstData = lstTmpNew;
                if (RequestToRemoting(sReqObj) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }
            }
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Returns true only when the preset numbers differ; it compares no other field.
        /// </summary>
        private bool IsChangedAlarmInPreset(AlarmIn reqAlarmIn, AlarmIn alarmIn)
        {
            if (reqAlarmIn.m_nPreset != alarmIn.m_nPreset)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the ten pre/post recording times one at a time and returns true at the first
        /// difference, so false means all ten are equal. FPS, frame type and the flags are not
        /// compared here.
        /// </summary>
        private bool IsChangedCameraRecEvent(Camera reqCam, Camera cam)
        {
            if (reqCam.m_Record.m_nMotionPreRecTime != cam.m_Record.m_nMotionPreRecTime)
            {
                return true;
            }
            if (reqCam.m_Record.m_nMotionPostRecTime != cam.m_Record.m_nMotionPostRecTime)
            {
                return true;
            }
            if (reqCam.m_Record.m_nAlarmPreRecTime != cam.m_Record.m_nAlarmPreRecTime)
            {
                return true;
            }
            if (reqCam.m_Record.m_nAlarmPostRecTime != cam.m_Record.m_nAlarmPostRecTime)
            {
                return true;
            }
            if (reqCam.m_Record.m_nVlossPreRecTime != cam.m_Record.m_nVlossPreRecTime)
            {
                return true;
            }
            if (reqCam.m_Record.m_nVlossPostRecTime != cam.m_Record.m_nVlossPostRecTime)
            {
                return true;
            }
            if (reqCam.m_Record.m_nIVPreRecTime != cam.m_Record.m_nIVPreRecTime)
            {
                return true;
            }
            if (reqCam.m_Record.m_nIVPostRecTime != cam.m_Record.m_nIVPostRecTime)
            {
                return true;
            }
            if (reqCam.m_Record.m_nAudioPreRecTime != cam.m_Record.m_nAudioPreRecTime)
            {
                return true;
            }
            if (reqCam.m_Record.m_nAudioPostRecTime != cam.m_Record.m_nAudioPostRecTime)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Copies the recording FPS and frame types, auto-remove days, and the audio,
        /// auto-recovery-backup and encryption flags from each request camera. It has no change
        /// check, so every matched camera is written, included in the event and forwarded to
        /// storage. The forward uses the fixed command CMD_GROUP_SYSTEM with
        /// REQ_SET_RECORD_TO_STORAGE instead of the request's own command.
        /// </summary>
        private RET_TYPE UpdateCameraRecord(RequestObj reqObj)
        {
            List<BaseObj> lstTmpNew = new List<BaseObj>();
            List<BaseObj> lstTmpOld = new List<BaseObj>();
            // Reset before each Enter so that the finally block releases the lock only when this
            // pass actually took it.
            bool bLock = false;

            // Disk channel counts are captured before any camera changes, for the comparison after
            // the storage request.
            Int32[] preDiskChannelCnt = new Int32[26];
            Int32[] currDiskChannelCnt = new Int32[26];
            GetCurrentDiskChannel(ref preDiskChannelCnt);

            // Non-Unit items, UIDs not found in the object list, and units that are not cameras on
            // both sides are all skipped.
            for (int i = 0; i < reqObj.m_lstData.Count; i++)
            {
                Unit unitReq = reqObj.m_lstData[i] as Unit;
                if (unitReq != null)
                {
                    Unit unitTmp = GetUnitFromObjlist(unitReq.m_nUID);
                    Camera cameraReq = unitReq as Camera;
                    Camera cameraTmp = unitTmp as Camera;
                    if (cameraReq != null && cameraTmp != null)
                    {
                        Camera camNew = cameraTmp.Copy();
                        bLock = false;

                        try
                        {
                            // Monitor.Enter with the ref flag sets bLock only once the lock is
                            // held. The lock covers the field copy and UpdateUnitToObjlist, and
                            // the return inside the try still passes through finally, which
                            // releases it.
                            Monitor.Enter(lockObjList, ref bLock);

                            bool bChanged = IsChangedRecFPS(camNew, cameraReq);

                            // The request's values are taken as they are, with no range check
                            // against the maximum FPS fields.
                            camNew.m_Record.m_NormalRecFPS = cameraReq.m_Record.m_NormalRecFPS;
                            camNew.m_Record.m_NormalRecFrameType = cameraReq.m_Record.m_NormalRecFrameType;
                            camNew.m_Record.m_EventRecFPS = cameraReq.m_Record.m_EventRecFPS;
                            camNew.m_Record.m_EventRecFrameType = cameraReq.m_Record.m_EventRecFrameType;
                            camNew.m_Record.m_nAutoRemoveDay = cameraReq.m_Record.m_nAutoRemoveDay;

                            camNew.m_bAudioRecOn = cameraReq.m_bAudioRecOn;

                            camNew.m_bAutoRecoveryBackupOn = cameraReq.m_bAutoRecoveryBackupOn;
                            camNew.m_bRecEncryptOn = cameraReq.m_bRecEncryptOn;
                            if (UpdateUnitToObjlist(camNew) != RET_TYPE.RET_SUCCESS)
                            {
                                reqObj.m_nResCode = RES_CODE.RES_FAIL_UPDATE_UNIT_OBJLIST;
                                return RET_TYPE.RET_FAIL;
                            }
                        }
                        finally
                        {
                            if (bLock)
                            {
                                Monitor.Exit(lockObjList);
                            }
                        }

                        // The database write runs after the lock is released and after the object
                        // list already holds camNew.
                        if (UpdateUnitToDB(camNew) != RET_TYPE.RET_SUCCESS)
                        {
                            reqObj.m_nResCode = RES_CODE.RES_FAIL_UPDATE_UNIT;
                            return RET_TYPE.RET_FAIL;
                        }
 
                        // The same camNew instance goes into both lists: one becomes the response
                        // and event data, the other the storage payload.
                        lstTmpNew.Add(camNew);
                        lstTmpOld.Add(camNew);
                    }
                }
            }

            // With no matched camera, the request's data list is left as it was sent and only the
            // result code is set.
            if (lstTmpNew.Count > 0)
            {
                reqObj.m_lstData.Clear();
                reqObj.m_lstData = lstTmpNew;
                if (SendEventObjListWithResponse(reqObj, lstTmpNew, EVENT_TYPE.EVENT_REFRESH_SETTING) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }
            }
            else
            {
                reqObj.m_nResCode = RES_CODE.RES_SUCCESS;
                OutputDebugString(3, null, String.Format("##### REQ UpdateCameraRecord There is no changed camera!! $$$$$$"), null);
            }
            // Sends the full set of updated cameras to local storage in a single request with a
            // new sequence ID.
            if (lstTmpOld.Count > 0)
            {
                RequestObj sReqObj = new RequestObj();
                sReqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                sReqObj.m_nCommand = REQ_TYPE.CMD_GROUP_SYSTEM;
                sReqObj.m_nSubCommand = SUB_REQ_TYPE.REQ_SET_RECORD_TO_STORAGE;
                sReqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                sReqObj.m_lstData = lstTmpOld;
                if (RequestToRemoting(sReqObj) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }
            }

            // Re-reads the channel counts after storage has been told about the change; a failed
            // storage request returns before this point.
            GetCurrentDiskChannel(ref currDiskChannelCnt);
            // If IsExistDiskChannelExcess reports an excess between the two snapshots, the result
            // code is overwritten with the reallocation code, including a RES_SUCCESS set above,
            // while the method still returns success.
            if (IsExistDiskChannelExcess(preDiskChannelCnt, currDiskChannelCnt) == true)
            {
                reqObj.m_nResCode = RES_CODE.RES_COMPLETE_RECORDING_SETTING_WITH_DISK_REALLOCATION;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Works like UpdateCameraRecord and also copies m_nEventRecordingProfileOn. When any of
        /// the ten pre/post times differ from the cached camera, it takes those ten times as well.
        /// It forwards with REQ_SET_RECORD_OPTION_TO_STORAGE instead of REQ_SET_RECORD_TO_STORAGE.
        /// Locking, DB order, result codes and the disk-reallocation check match that method.
        /// </summary>
        private RET_TYPE UpdateCameraRecSetting(RequestObj reqObj)
        {
            List<BaseObj> lstTmpNew = new List<BaseObj>();
            List<BaseObj> lstTmpOld = new List<BaseObj>();
            bool bLock = false;

            Int32[] preDiskChannelCnt = new Int32[26];
            Int32[] currDiskChannelCnt = new Int32[26];
            GetCurrentDiskChannel(ref preDiskChannelCnt);

            for (int i = 0; i < reqObj.m_lstData.Count; i++)
            {
                Unit unitReq = reqObj.m_lstData[i] as Unit;
                if (unitReq != null)
                {
                    Unit unitTmp = GetUnitFromObjlist(unitReq.m_nUID);
                    Camera cameraReq = unitReq as Camera;
                    Camera cameraTmp = unitTmp as Camera;
                    if (cameraReq != null && cameraTmp != null)
                    {
                        Camera camNew = cameraTmp.Copy();
                        // Cleared for each camera, so a lock taken on an earlier pass is never
                        // exited twice.
                        bLock = false;

                        try
                        {
                            // Same locking pattern as UpdateCameraRecord: the lock is held only
                            // while camNew is built and stored in the object list.
                            Monitor.Enter(lockObjList, ref bLock);

                            bool bChanged = IsChangedRecFPS(camNew, cameraReq);

                            camNew.m_Record.m_NormalRecFPS = cameraReq.m_Record.m_NormalRecFPS;
                            camNew.m_Record.m_NormalRecFrameType = cameraReq.m_Record.m_NormalRecFrameType;
                            camNew.m_Record.m_EventRecFPS = cameraReq.m_Record.m_EventRecFPS;
                            camNew.m_Record.m_EventRecFrameType = cameraReq.m_Record.m_EventRecFrameType;
                            camNew.m_Record.m_nAutoRemoveDay = cameraReq.m_Record.m_nAutoRemoveDay;

                            camNew.m_bAudioRecOn = cameraReq.m_bAudioRecOn;

                            camNew.m_bAutoRecoveryBackupOn = cameraReq.m_bAutoRecoveryBackupOn;
                            camNew.m_bRecEncryptOn = cameraReq.m_bRecEncryptOn;
                            // This is the field that UpdateCameraRecord does not copy.
                            camNew.m_nEventRecordingProfileOn = cameraReq.m_nEventRecordingProfileOn;
                            
                            // The comparison is against the cached camera. If all ten times match,
                            // camNew keeps the values carried over by Copy.
                            if(IsChangedCameraRecEvent(cameraReq, cameraTmp))
                            {
                                camNew.m_Record.m_nMotionPreRecTime = cameraReq.m_Record.m_nMotionPreRecTime;
                                camNew.m_Record.m_nMotionPostRecTime = cameraReq.m_Record.m_nMotionPostRecTime;
                                camNew.m_Record.m_nAlarmPreRecTime = cameraReq.m_Record.m_nAlarmPreRecTime;
                                camNew.m_Record.m_nAlarmPostRecTime = cameraReq.m_Record.m_nAlarmPostRecTime;
                                camNew.m_Record.m_nVlossPreRecTime = cameraReq.m_Record.m_nVlossPreRecTime;
                                camNew.m_Record.m_nVlossPostRecTime = cameraReq.m_Record.m_nVlossPostRecTime;
                                camNew.m_Record.m_nIVPreRecTime = cameraReq.m_Record.m_nIVPreRecTime;
                                camNew.m_Record.m_nIVPostRecTime = cameraReq.m_Record.m_nIVPostRecTime;
                                camNew.m_Record.m_nAudioPreRecTime = cameraReq.m_Record.m_nAudioPreRecTime;
                                camNew.m_Record.m_nAudioPostRecTime = cameraReq.m_Record.m_nAudioPostRecTime;
                            }


                            if (UpdateUnitToObjlist(camNew) != RET_TYPE.RET_SUCCESS)
                            {
                                reqObj.m_nResCode = RES_CODE.RES_FAIL_UPDATE_UNIT_OBJLIST;
                                return RET_TYPE.RET_FAIL;
                            }
                        }
                        finally
                        {
                            if (bLock)
                            {
                                Monitor.Exit(lockObjList);
                            }
                        }
                        // The database is written outside the lock, after the object list has been
                        // updated.
                        if (UpdateUnitToDB(camNew) != RET_TYPE.RET_SUCCESS)
                        {
                            reqObj.m_nResCode = RES_CODE.RES_FAIL_UPDATE_UNIT;
                            return RET_TYPE.RET_FAIL;
                        }
                        
                        lstTmpNew.Add(camNew);
                        lstTmpOld.Add(camNew);
                    }
                }
            }

            // Same response handling as UpdateCameraRecord: the updated copies become the response
            // data and the refresh event payload.
            if (lstTmpNew.Count > 0)
            {
                reqObj.m_lstData.Clear();
                reqObj.m_lstData = lstTmpNew;
                if (SendEventObjListWithResponse(reqObj, lstTmpNew, EVENT_TYPE.EVENT_REFRESH_SETTING) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }
            }
            else
            {
                reqObj.m_nResCode = RES_CODE.RES_SUCCESS;
                OutputDebugString(3, null, String.Format("##### REQ UpdateCameraRecord There is no changed camera!! $$$$$$"), null);
            }
            // Storage receives the same updated cameras under the option subcommand.
            if (lstTmpOld.Count > 0)
            {
                RequestObj sReqObj = new RequestObj();
                sReqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                sReqObj.m_nCommand = REQ_TYPE.CMD_GROUP_SYSTEM;
                sReqObj.m_nSubCommand = SUB_REQ_TYPE.REQ_SET_RECORD_OPTION_TO_STORAGE;
                sReqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
                sReqObj.m_lstData = lstTmpOld;
                if (RequestToRemoting(sReqObj) != RET_TYPE.RET_SUCCESS)
                {
                    return RET_TYPE.RET_FAIL;
                }
            }

            // The before and after snapshots are compared exactly as in UpdateCameraRecord.
            GetCurrentDiskChannel(ref currDiskChannelCnt);
            if (IsExistDiskChannelExcess(preDiskChannelCnt, currDiskChannelCnt) == true)
            {
                reqObj.m_nResCode = RES_CODE.RES_COMPLETE_RECORDING_SETTING_WITH_DISK_REALLOCATION;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Returns true when normal or event FPS, frame type, or auto-remove days differ, checking
        /// them in that order and stopping at the first difference.
        /// </summary>
        private bool IsChangedCameraRecord(Camera reqCam, Camera cam)
        {
            if (reqCam.m_Record.m_NormalRecFPS != cam.m_Record.m_NormalRecFPS)
            {
                return true;
            }
            if (reqCam.m_Record.m_NormalRecFrameType != cam.m_Record.m_NormalRecFrameType)
            {
                return true;
            }
            if (reqCam.m_Record.m_EventRecFPS != cam.m_Record.m_EventRecFPS)
            {
                return true;
            }
            if (reqCam.m_Record.m_EventRecFrameType != cam.m_Record.m_EventRecFrameType)
            {
                return true;
            }
            if (reqCam.m_Record.m_nAutoRemoveDay != cam.m_Record.m_nAutoRemoveDay)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the same four FPS and frame-type fields as IsChangedCameraRecord but not
        /// auto-remove days. The parameter order is cached first, request second, which does not
        /// matter for an inequality test.
        /// </summary>
        private bool IsChangedRecFPS(Camera cameraTmp, Camera cameraReq)
        {
            if (cameraTmp.m_Record.m_NormalRecFPS != cameraReq.m_Record.m_NormalRecFPS ||
                cameraTmp.m_Record.m_NormalRecFrameType != cameraReq.m_Record.m_NormalRecFrameType ||
                cameraTmp.m_Record.m_EventRecFPS != cameraReq.m_Record.m_EventRecFPS ||
                cameraTmp.m_Record.m_EventRecFrameType != cameraReq.m_Record.m_EventRecFrameType
                )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sends one camera to local storage with the same command and subcommand as
        /// UpdateCameraRecord's batch forward, and turns a remoting failure into RET_FAIL. It
        /// relies on RequestObj's constructor providing m_lstData, because it adds to that list
        /// instead of assigning one.
        /// </summary>
        private RET_TYPE ChangeRecordFPSToStorage(Camera camera)
        {
            RequestObj reqObj = new RequestObj();
            reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            reqObj.m_nCommand = REQ_TYPE.CMD_GROUP_SYSTEM;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.REQ_SET_RECORD_TO_STORAGE;
            reqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            reqObj.m_lstData.Add(camera);
            if (RequestToRemoting(reqObj) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_FAIL;
            }
            return RET_TYPE.RET_SUCCESS;
        }


        /// <summary>
        /// 카메라의 현재 세트된 레졸루션을 기준으로 그 레졸루션에서 Activation 되어있는 카메라 수만큼 설정할 수 있는 최대 Rec FPS를 구해서 설정하고, 변경 여부를 리턴
        /// </summary>
        private bool SetMaxCameraRecFPSWhenChangeResolution(Camera cameraTmp, int activatedCamCount)
        {
            // The current maximum fields, not the configured recording FPS, are saved so the end
            // of the method can report whether the table changed them.
            CommonLib.REC_FRAME_TYPE oldNormalRecFrameType = cameraTmp.m_Record.m_NormalMaxRecFrameType;
            int oldNormalRecFPS = cameraTmp.m_Record.m_NormalMaxRecFPS;
            CommonLib.REC_FRAME_TYPE oldEventRecFrameType = cameraTmp.m_Record.m_EventMaxRecFrameType;
            int oldEventRecFPS = cameraTmp.m_Record.m_EventMaxRecFPS;

            // Passing -1 makes the method count activated cameras itself; any other value is used
            // as given, with no check.
            if (activatedCamCount == -1)
            {
                activatedCamCount = GetActivatedCameraCount();
            }

            // Normal and event maxima are always set to the same pair in every branch. Example:
            // 720H with 18 activated cameras falls in the 17–20 band, giving all-frame at 25. HD
            // with 30 cameras gives I-frame at 5. D1 ignores the count and gets all-frame at 30.
            switch (cameraTmp.m_NormalCamResolution)
            {
                case CommonLib.CAMERA_RESOLUTION.RESOLUTION_D1:
                    cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_ALLFRAME;
                    cameraTmp.m_Record.m_NormalMaxRecFPS = 30;
                    cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_ALLFRAME;
                    cameraTmp.m_Record.m_EventMaxRecFPS = 30;
                    break;
                case CommonLib.CAMERA_RESOLUTION.RESOLUTION_960H:
                    // A count of 0, a count above 32, or a resolution with no case leaves all four
                    // fields untouched, so the method returns false.
                    if (activatedCamCount >= 1 && activatedCamCount <= 20)
                    {
                        cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_ALLFRAME;
                        cameraTmp.m_Record.m_NormalMaxRecFPS = 30;
                        cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_ALLFRAME;
                        cameraTmp.m_Record.m_EventMaxRecFPS = 30;
                    }
                    else if (activatedCamCount >= 21 && activatedCamCount <= 25)
                    {
                        cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_ALLFRAME;
                        cameraTmp.m_Record.m_NormalMaxRecFPS = 25;
                        cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_ALLFRAME;
                        cameraTmp.m_Record.m_EventMaxRecFPS = 25;
                    }
                    else if (activatedCamCount >= 26 && activatedCamCount <= 32)
                    {
                        // From 26 activated cameras on, 960H switches from all-frame to I-frame
                        // recording at 18.
                        cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                        cameraTmp.m_Record.m_NormalMaxRecFPS = 18;
                        cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                        cameraTmp.m_Record.m_EventMaxRecFPS = 18;
                    }
                    break;
                case CommonLib.CAMERA_RESOLUTION.RESOLUTION_720H:
                    if (activatedCamCount >= 1 && activatedCamCount <= 16)
                    {
                        cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_ALLFRAME;
                        cameraTmp.m_Record.m_NormalMaxRecFPS = 30;
                        cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_ALLFRAME;
                        cameraTmp.m_Record.m_EventMaxRecFPS = 30;
                    }
                    else if (activatedCamCount >= 17 && activatedCamCount <= 20)
                    {
                        cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_ALLFRAME;
                        cameraTmp.m_Record.m_NormalMaxRecFPS = 25;
                        cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_ALLFRAME;
                        cameraTmp.m_Record.m_EventMaxRecFPS = 25;
                    }
                    else if (activatedCamCount >= 21 && activatedCamCount <= 24)
                    {
                        // For 720H, the frame type changes to I-frame from 21 cameras on, with 20
                        // FPS up to 24 cameras and 15 from 25 to 32.
                        cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                        cameraTmp.m_Record.m_NormalMaxRecFPS = 20;
                        cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                        cameraTmp.m_Record.m_EventMaxRecFPS = 20;
                    }
                    else if (activatedCamCount >= 25 && activatedCamCount <= 32)
                    {
                        cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                        cameraTmp.m_Record.m_NormalMaxRecFPS = 15;
                        cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                        cameraTmp.m_Record.m_EventMaxRecFPS = 15;
                    }
                    break;
                case CommonLib.CAMERA_RESOLUTION.RESOLUTION_HD:
                    // HD, FHD and UHD use I-frame in every band, with the FPS falling as the
                    // camera count rises past 16 and past 20.
                    if (activatedCamCount >= 1 && activatedCamCount <= 16)
                    {
                        cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                        cameraTmp.m_Record.m_NormalMaxRecFPS = 10;
                        cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                        cameraTmp.m_Record.m_EventMaxRecFPS = 10;
                    }
                    else if (activatedCamCount >= 17 && activatedCamCount <= 20)
                    {
                        cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                        cameraTmp.m_Record.m_NormalMaxRecFPS = 8;
                        cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                        cameraTmp.m_Record.m_EventMaxRecFPS = 8;
                    }
                    else if (activatedCamCount >= 21 && activatedCamCount <= 32)
                    {
                        cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                        cameraTmp.m_Record.m_NormalMaxRecFPS = 5;
                        cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                        cameraTmp.m_Record.m_EventMaxRecFPS = 5;
                    }
                    break;
            case CommonLib.CAMERA_RESOLUTION.RESOLUTION_FHD:
                if (activatedCamCount >= 1 && activatedCamCount <= 16)
                {
                    cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                    cameraTmp.m_Record.m_NormalMaxRecFPS = 7;
                    cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                    cameraTmp.m_Record.m_EventMaxRecFPS = 7;
                }
                else if (activatedCamCount >= 17 && activatedCamCount <= 20)
                {
                    cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                    cameraTmp.m_Record.m_NormalMaxRecFPS = 6;
                    cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                    cameraTmp.m_Record.m_EventMaxRecFPS = 6;
                }
                else if (activatedCamCount >= 21 && activatedCamCount <= 32)
                {
                    cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                    cameraTmp.m_Record.m_NormalMaxRecFPS = 4;
                    cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                    cameraTmp.m_Record.m_EventMaxRecFPS = 4;
                }
                break;
            case CommonLib.CAMERA_RESOLUTION.RESOLUTION_UHD:
                if (activatedCamCount >= 1 && activatedCamCount <= 16)
                {
                    cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                    cameraTmp.m_Record.m_NormalMaxRecFPS = 5;
                    cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                    cameraTmp.m_Record.m_EventMaxRecFPS = 5;
                }
                else if (activatedCamCount >= 17 && activatedCamCount <= 20)
                {
                    cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                    cameraTmp.m_Record.m_NormalMaxRecFPS = 4;
                    cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                    cameraTmp.m_Record.m_EventMaxRecFPS = 4;
                }
                else if (activatedCamCount >= 21 && activatedCamCount <= 32)
                {
                    cameraTmp.m_Record.m_NormalMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                    cameraTmp.m_Record.m_NormalMaxRecFPS = 2;
                    cameraTmp.m_Record.m_EventMaxRecFrameType = REC_FRAME_TYPE.REC_FRAME_I;
                    cameraTmp.m_Record.m_EventMaxRecFPS = 2;
                }
                break;
            }

            // Returns true if any of the four maxima differ from the saved values. Example: FHD
            // going from 16 to 17 activated cameras lowers 7 to 6, so it returns true. A call that
            // reproduces the same values returns false.
            if (oldNormalRecFrameType != cameraTmp.m_Record.m_NormalMaxRecFrameType ||
                oldNormalRecFPS != cameraTmp.m_Record.m_NormalMaxRecFPS ||
                oldEventRecFrameType != cameraTmp.m_Record.m_EventMaxRecFrameType ||
                oldEventRecFPS != cameraTmp.m_Record.m_EventMaxRecFPS
                )
            {
                return true;
            }
            return false;
        }

    }
}
