/*
 * Merges a device and its child units, as received in a request, into the shared object list, and
 * copies each listed unit's identity, hierarchy and naming fields onto the incoming unit. Both
 * methods read the device from the first data item. Children come from the remaining items or,
 * when the request carries only the device, from the physical children already in the list.
 * Object-list changes run under lockObjList, while database writes, remoting and events run
 * outside it. UpdateDeviceObjlistWithResponse also forwards a discover/sync request and raises a
 * status-update event; UpdateDeviceObjlistWhenConnect can create an unlisted device and writes to
 * the database regardless of command.
 */
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using CommonLib;
using CommonLib.Units;
using CommonLib.Control;

namespace DllMstrSysMan
{
    partial class SystemControl
    {
        /// <summary>
        /// Returns RET_SUCCESS only after the object list, any required database writes, the sync
        /// request and the event all succeed. Every failure returns RET_OUT_OF_RESOURCE. Units
        /// updated before a failure keep their new state.
        /// </summary>
        private RET_TYPE UpdateDeviceObjlistWithResponse(RequestObj reqObj)
        {
            List<BaseObj> lstBaseObj = new List<BaseObj>();
            // Index 0 must hold a Device, or the cast throws; every later loop starts at index 1
            // for this reason.
            Device device = (Device)reqObj.m_lstData[0];
            OutputDebugString(2, "UpdateDeviceObjlistWithResponse", string.Format("$$$$$ Name[{0}] Stats[{1}] $$$$$", device.m_strName, device.m_nStatus));

            // Unlike the connect path, an unlisted device, including UID 0, stops here before
            // anything is changed, and m_nResCode is left as it was.
            Device devObj = GetUnitFromObjlist(device.m_nUID) as Device;
            if (devObj == null)
            {
                return RET_TYPE.RET_OUT_OF_RESOURCE;
            }

            lock (lockObjList)
            {
                // Resetting the status here also steers camera handling below: after a
                // CODE_PROCESSING_FAILED response the device counts as normal, so each camera gets
                // false as the last argument of UpdateCameraWithConnection.
                if (reqObj.m_nResCode == RES_CODE.CODE_PROCESSING_FAILED)
                {
                    device.SetUnitStatus((int)UNIT_STATUS.UNIT_STATUS_NORMAL);
                }

                if (devObj != null)
                {
                    // The name, description and activated-camera count held in the list win over
                    // whatever the response carried.
                    device.m_strName = devObj.m_strName;
                    device.m_strDescription = devObj.m_strDescription;
                    device.m_nActivateCameraCount = devObj.m_nActivateCameraCount;
                }

                // A list failure for the device is reported as CODE_FAILED_NO_UNIT, while a failed
                // child update further down is only logged.
                if (UpdateUnitToObjlist(device) != RET_TYPE.RET_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.CODE_FAILED_NO_UNIT;
                    return RET_TYPE.RET_OUT_OF_RESOURCE;
                }
            }

            // Only a discovery or a REQ_AD_INIT control persists to the database; other commands
            // update only memory. The same condition is checked again for each child, so both must
            // change together.
            if (reqObj.m_nCommand == REQ_TYPE.REQ_DISCOVER ||
                (reqObj.m_nCommand == REQ_TYPE.REQ_CONTROL && reqObj.m_nSubCommand == SUB_REQ_TYPE.REQ_AD_INIT))
            {
                if (UpdateUnitToDB(device) != RET_TYPE.RET_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.CODE_REQUEST_ERROR;
                    return RET_TYPE.RET_OUT_OF_RESOURCE;
                }
            }

            lstBaseObj.Add(device);

            // The sync request is filled with each handled child and sent through
            // RequestToRemoting after the loop. It always carries REQ_DISCOVER/REQ_SYNC, whatever
            // the incoming command.
            RequestObj reqObjSync = new RequestObj();
            reqObjSync.m_nSeqID = m_MstrSysManager.GetNextSeqID();
            reqObjSync.m_nCommand = REQ_TYPE.REQ_DISCOVER;
            reqObjSync.m_nSubCommand = SUB_REQ_TYPE.REQ_SYNC;
            // The storage UID is taken from the device's parent physical ID.
            reqObjSync.m_nStorageUID = device.m_nParentPID;

            // A request holding only the device is expanded with the listed physical children. The
            // children are appended to the caller's reqObj.m_lstData, so the request object
            // changes, and its later event carries them too.
            if (reqObj.m_lstData.Count == 1)
            {
                List<Unit> childlist = new List<Unit>();
                GetPhysicalChildFromObjlist(ref childlist, device.m_nUID);
                foreach (Unit unit in childlist)
                {
                    reqObj.m_lstData.Add(unit);
                }
            }

            List<uint> listAlarmInUID = new List<uint>();
            // Each child takes the lock again, so other threads may update the list between
            // children. A data item that is not a Unit throws at the cast.
            for (int i = 1; i < reqObj.m_lstData.Count; i++)
            {
                Unit unit = (Unit)reqObj.m_lstData[i];
                OutputDebugString(2, "UpdateDeviceObjlistWithResponse", string.Format("$$$$$ Name[{0}] Stats[{1}] $$$$$", unit.m_strName, unit.m_nStatus));

                lock (lockObjList)
                {
                    // The branch is chosen by m_nType, and each branch then casts to the matching
                    // class. A unit whose type field disagrees with its class throws at the cast.
                    if (unit.m_nType == UNIT_TYPE.UNIT_CAMERA) // Camera
                    {
                        Camera cameraNew = unit as Camera;
                        Camera cameraOld = GetCameraFromObjlist(((Camera)unit).m_byteOID);
                        if (cameraNew != null && cameraOld != null)
                        {
                           // The flag passed is true exactly when the device status is anything
                           // other than UNIT_STATUS_NORMAL.
                           if (device.m_nStatus == (int)UNIT_STATUS.UNIT_STATUS_NORMAL)
                           {
                               UpdateCameraWithConnection(cameraOld, cameraNew, false);
                           }
                           else
                           {
                               UpdateCameraWithConnection(cameraOld, cameraNew, true);
                           }
                        }
                        else
                        {
                            // When no listed counterpart is found, the unit is only logged here
                            // and still falls through to UpdateUnitToObjlist with its own,
                            // unmerged values.
                            string strOIDOut = "";
                            NVRUtil.ConvertbyteOIDTostrOID(ref strOIDOut, ((Camera)unit).m_byteOID);
                            NVRUtil.OutputDebugString(string.Format("!!!! UpdateDeviceObjlistWithResponse::GetCameraFromObjlist UID[{0}] OID[{1}] Name[{2}] Status[{3}] ###", unit.m_nUID, strOIDOut, unit.m_strName, unit.m_nStatus));
                        }
                    }
                    else if (unit.m_nType == UNIT_TYPE.UNIT_ALARM_IN) // Alarm In
                    {
                        // Listed alarm inputs are matched by OID, not by UID; the listed UID is
                        // then copied onto the incoming unit, so the later list and database
                        // updates address the existing entry.
                        AlarmIn pAlarmIn = GetAlarmInFromObjlist(((AlarmIn)unit).m_byteOID);
                        if (pAlarmIn != null)
                        {
                            unit.m_nUID = pAlarmIn.m_nUID;
                            unit.m_nDepthL = pAlarmIn.m_nDepthL;
                            unit.m_nDepthP = pAlarmIn.m_nDepthP;
                            unit.m_nParentLID = pAlarmIn.m_nParentLID;
                            unit.m_nParentPID = pAlarmIn.m_nParentPID;
                            unit.m_strName = pAlarmIn.m_strName;
                            unit.m_strDescription = pAlarmIn.m_strDescription;
                            ((AlarmIn)unit).m_nPreset = pAlarmIn.m_nPreset;
                            // Only matched alarm inputs are collected. For example, matches with
                            // UIDs 11 and 12 give [11, 12], which is applied to the cameras after
                            // the loop.
                            listAlarmInUID.Add(unit.m_nUID);
                        }
                        else
                        {
                            string strOIDOut = "";
                            NVRUtil.ConvertbyteOIDTostrOID(ref strOIDOut, ((AlarmIn)unit).m_byteOID);
                            NVRUtil.OutputDebugString(string.Format("!!!! UpdateDeviceObjlistWithResponse::GetCameraFromObjlist UID[{0}] OID[{1}] Name[{2}] Status[{3}] ###", unit.m_nUID, strOIDOut, unit.m_strName, unit.m_nStatus));
                        }
                    }
                    else if (unit.m_nType == UNIT_TYPE.UNIT_ALARM_OUT) // Alarm Out
                    {
                        // Activation state and index are kept from the listed alarm output, so a
                        // response cannot change them here.
                        AlarmOut pAlarmOut = GetAlarmOutFromObjlist(((AlarmOut)unit).m_byteOID);
                        if (pAlarmOut != null)
                        {
                            unit.m_nUID = pAlarmOut.m_nUID;
                            unit.m_nDepthL = pAlarmOut.m_nDepthL;
                            unit.m_nDepthP = pAlarmOut.m_nDepthP;
                            unit.m_nParentLID = pAlarmOut.m_nParentLID;
                            unit.m_nParentPID = pAlarmOut.m_nParentPID;
                            unit.m_strName = pAlarmOut.m_strName;
                            unit.m_strDescription = pAlarmOut.m_strDescription;
                            ((AlarmOut)unit).m_bActivated = pAlarmOut.m_bActivated;
                            ((AlarmOut)unit).m_nActivationIndex = pAlarmOut.m_nActivationIndex;
                        }
                        else
                        {
                            string strOIDOut = "";
                            NVRUtil.ConvertbyteOIDTostrOID(ref strOIDOut, ((AlarmOut)unit).m_byteOID);
                            NVRUtil.OutputDebugString(string.Format("!!!! UpdateDeviceObjlistWithResponse::GetCameraFromObjlist UID[{0}] OID[{1}] Name[{2}] Status[{3}] ###", unit.m_nUID, strOIDOut, unit.m_strName, unit.m_nStatus));
                        }
                    }
                    else if (unit.m_nType == UNIT_TYPE.UNIT_VIDEO) // Video
                    {
                        // Videos use `as` plus a null check, so a video object of the wrong class
                        // is logged instead of merged.
                        Video videoNew = unit as Video;
                        Video videoOld = GetVideoFromObjlist(((Video)unit).m_byteOID);
                        if (videoNew != null && videoOld != null)
                        {
                            videoNew.m_nUID = videoOld.m_nUID;
                            videoNew.m_nDepthL = videoOld.m_nDepthL;
                            videoNew.m_nDepthP = videoOld.m_nDepthP;
                            videoNew.m_nParentLID = videoOld.m_nParentLID;
                            videoNew.m_nParentPID = videoOld.m_nParentPID;
                            videoNew.m_strName = videoOld.m_strName;
                            videoNew.m_strDescription = videoOld.m_strDescription;
                            // Runs after the identity fields are copied, and gets the whole data
                            // list so it can look at the other units of this request.
                            SetCameraVideoSource(videoNew, videoOld, reqObj.m_lstData);
                        }
                        else
                        {
                            string strOIDOut = "";
                            NVRUtil.ConvertbyteOIDTostrOID(ref strOIDOut, ((Video)unit).m_byteOID);
                            NVRUtil.OutputDebugString(string.Format("!!!! UpdateDeviceObjlistWithResponse::GetCameraFromObjlist UID[{0}] OID[{1}] Name[{2}] Status[{3}] ###", unit.m_nUID, strOIDOut, unit.m_strName, unit.m_nStatus));
                        }
                    }
                    else
                    {
                        // Unrecognised unit types skip the list update and the database write.
                        // They are also left out of the sync request and the event list, though
                        // they stay in reqObj.m_lstData.
                        continue;
                    }

                    // A failure here is logged and ignored, and processing goes on with the
                    // database step for the same unit.
                    if (UpdateUnitToObjlist(unit) != RET_TYPE.RET_SUCCESS)
                    {
                        NVRUtil.OutputDebugString(string.Format("!!!!! UpdateDeviceObjlistWithResponse::UpdateUnitToObjlist UID[{0}] Name[{1}] Status[{2}] ###", unit.m_nUID, unit.m_strName, unit.m_nStatus));
                    }
                }

                // Unlike the list step, a database failure aborts the whole method. Later children
                // are then left unprocessed and no sync or event is sent.
                if (reqObj.m_nCommand == REQ_TYPE.REQ_DISCOVER ||
                    (reqObj.m_nCommand == REQ_TYPE.REQ_CONTROL && reqObj.m_nSubCommand == SUB_REQ_TYPE.REQ_AD_INIT))
                {
                    if (UpdateUnitToDB(unit) != RET_TYPE.RET_SUCCESS)
                    {
                        reqObj.m_nResCode = RES_CODE.CODE_REQUEST_ERROR;
                        return RET_TYPE.RET_OUT_OF_RESOURCE;
                    }
                }

                // Only handled children reach the sync request and event list; the device itself
                // goes only into lstBaseObj.
                reqObjSync.m_lstData.Add(unit);
                lstBaseObj.Add(unit);
            }

            // The link list of every camera in this batch is replaced, not merged, with all
            // alarm-input UIDs matched above. These link changes are written only through
            // UpdateUnitToDB, even for commands that skipped the database earlier.
            if (listAlarmInUID.Count > 0)
            {
                for (int i = 0; i < reqObjSync.m_lstData.Count; i++)
                {
                    Unit unit = reqObjSync.m_lstData[i] as Unit;
                    if (unit != null && unit.m_nType == UNIT_TYPE.UNIT_CAMERA)
                    {
                        Camera camera = unit as Camera;
                        if (camera != null)
                        {
                            // The sync request holds the same camera objects, so the sent request
                            // also carries the new links.
                            camera.m_lstLinkedAlarmInUID.Clear();
                            camera.m_lstLinkedAlarmInUID.AddRange(listAlarmInUID);
                            if (UpdateUnitToDB(camera) != RET_TYPE.RET_SUCCESS)
                            {
                                reqObj.m_nResCode = RES_CODE.CODE_REQUEST_ERROR;
                                return RET_TYPE.RET_OUT_OF_RESOURCE;
                            }
                        }
                    }
                }
            }

            // REQ_STORAGE requests skip the remoting sync, though they still reach the event
            // below.
            if (reqObj.m_nCommand != REQ_TYPE.REQ_STORAGE && RequestToRemoting(reqObjSync) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_OUT_OF_RESOURCE;
            }

            // The rewrite must come after both REQ_AD_INIT database checks, or they would no
            // longer match. Listeners therefore see REQ_ADD for an AD init.
            if (reqObj.m_nCommand == REQ_TYPE.REQ_CONTROL && reqObj.m_nSubCommand == SUB_REQ_TYPE.REQ_AD_INIT)
            {
                reqObj.m_nSubCommand = SUB_REQ_TYPE.REQ_ADD;
            }

            // The event gets the updated request and the device plus handled children, tagged
            // EVENT_STATUS_UPDATE.
            if (SendEventObjListWithResponse(reqObj, lstBaseObj, EVENT_TYPE.EVENT_STATUS_UPDATE) != RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_OUT_OF_RESOURCE;
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Same merge as the response path. Here it can create the device, writes to the database
        /// for every command, and sends no sync request or event. Failures return
        /// RET_OUT_OF_RESOURCE and leave earlier changes in place.
        /// </summary>
        private RET_TYPE UpdateDeviceObjlistWhenConnect(RequestObj reqObj)
        {
            List<BaseObj> lstBaseObj = new List<BaseObj>();
            Device device = (Device)reqObj.m_lstData[0];
            OutputDebugString(2, "UpdateDeviceObjlistWhenConnect", string.Format("$$$$$ Name[{0}] Stats[{1}] $$$$$", device.m_strName, device.m_nStatus));

            // A device with UID 0 is not listed yet; it is created below.
            Device devObj = GetUnitFromObjlist(device.m_nUID) as Device;
            // A known UID that is missing from the list is rejected without touching m_nResCode.
            if (devObj == null && device.m_nUID != 0)
            {
                return RET_TYPE.RET_OUT_OF_RESOURCE;
            }

            lock (lockObjList)
            {
                // Applied before the merge, so a failed processing result makes the device count
                // as normal for the camera handling below.
                if (reqObj.m_nResCode == RES_CODE.CODE_PROCESSING_FAILED)
                {
                    device.SetUnitStatus((int)UNIT_STATUS.UNIT_STATUS_NORMAL);
                }

                if (devObj != null)
                {
                    device.m_strName = devObj.m_strName;
                    device.m_strDescription = devObj.m_strDescription;
                    device.m_nActivateCameraCount = devObj.m_nActivateCameraCount;
                }

                // Creation happens under lockObjList and before the list and database updates,
                // which then work on the device that OnCreateSimpleUnit has prepared. Its failure
                // returns with m_nResCode unchanged.
                if (device.m_nUID == 0)
                {
                    if (OnCreateSimpleUnit(reqObj) != RET_TYPE.RET_SUCCESS)
                    {
                        return RET_TYPE.RET_OUT_OF_RESOURCE;
                    }
                }

                // The device is written to the list and then to the database, both under the lock.
                // A list failure sets CODE_FAILED_NO_UNIT and a database failure sets
                // CODE_REQUEST_ERROR.
                if (UpdateUnitToObjlist(device) != RET_TYPE.RET_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.CODE_FAILED_NO_UNIT;
                    return RET_TYPE.RET_OUT_OF_RESOURCE;
                }

                // Here the device reaches the database regardless of command, unlike the response
                // path.
                if (UpdateUnitToDB(device) != RET_TYPE.RET_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.CODE_REQUEST_ERROR;
                    return RET_TYPE.RET_OUT_OF_RESOURCE;
                }
            }

            lstBaseObj.Add(device);

            // Child lookup uses device.m_nUID after any creation above, so a newly created device
            // is searched by its current UID.
            if (reqObj.m_lstData.Count == 1)
            {
                List<Unit> childlist = new List<Unit>();
                GetPhysicalChildFromObjlist(ref childlist, device.m_nUID);
                foreach (Unit unit in childlist)
                {
                    reqObj.m_lstData.Add(unit);
                }
            }

            List<uint> listAlarmInUID = new List<uint>();
            // Children are handled as in the response path, but every handled child is written to
            // the database. The first database failure aborts the remaining children.
            for (int i = 1; i < reqObj.m_lstData.Count; i++)
            {
                Unit unit = (Unit)reqObj.m_lstData[i];
                OutputDebugString(2, "UpdateDeviceObjlistWhenConnect", string.Format("$$$$$ Name[{0}] Stats[{1}] $$$$$", unit.m_strName, unit.m_nStatus));

                lock (lockObjList)
                {
                    if (unit.m_nType == UNIT_TYPE.UNIT_CAMERA) // Camera
                    {
                        Camera cameraNew = unit as Camera;
                        Camera cameraOld = GetCameraFromObjlist(((Camera)unit).m_byteOID);
                        if (cameraNew != null && cameraOld != null)
                        {
                            // True is passed whenever the device status is not UNIT_STATUS_NORMAL.
                            if (device.m_nStatus == (int)UNIT_STATUS.UNIT_STATUS_NORMAL)
                            {
                                UpdateCameraWithConnection(cameraOld, cameraNew, false);
                            }
                            else
                            {
                                UpdateCameraWithConnection(cameraOld, cameraNew, true);
                            }
                        }
                        else
                        {
                            string strOIDOut = "";
                            NVRUtil.ConvertbyteOIDTostrOID(ref strOIDOut, ((Camera)unit).m_byteOID);
                            NVRUtil.OutputDebugString(string.Format("!!!! UpdateDeviceObjlistWhenConnect::GetCameraFromObjlist UID[{0}] OID[{1}] Name[{2}] Status[{3}] ###", unit.m_nUID, strOIDOut, unit.m_strName, unit.m_nStatus));
                        }
                    }
                    else if (unit.m_nType == UNIT_TYPE.UNIT_ALARM_IN) // Alarm In
                    {
                        // Alarm inputs are matched by OID, and the listed UID, hierarchy, name,
                        // description and preset replace the incoming values.
                        AlarmIn pAlarmIn = GetAlarmInFromObjlist(((AlarmIn)unit).m_byteOID);
                        if (pAlarmIn != null)
                        {
                            unit.m_nUID = pAlarmIn.m_nUID;
                            unit.m_nDepthL = pAlarmIn.m_nDepthL;
                            unit.m_nDepthP = pAlarmIn.m_nDepthP;
                            unit.m_nParentLID = pAlarmIn.m_nParentLID;
                            unit.m_nParentPID = pAlarmIn.m_nParentPID;
                            unit.m_strName = pAlarmIn.m_strName;
                            unit.m_strDescription = pAlarmIn.m_strDescription;
                            ((AlarmIn)unit).m_nPreset = pAlarmIn.m_nPreset;
                            // The collected UIDs later become the linked alarm-input list of every
                            // camera in the request.
                            listAlarmInUID.Add(unit.m_nUID);
                        }
                        else
                        {
                            string strOIDOut = "";
                            NVRUtil.ConvertbyteOIDTostrOID(ref strOIDOut, ((AlarmIn)unit).m_byteOID);
                            NVRUtil.OutputDebugString(string.Format("!!!! UpdateDeviceObjlistWhenConnect::GetCameraFromObjlist UID[{0}] OID[{1}] Name[{2}] Status[{3}] ###", unit.m_nUID, strOIDOut, unit.m_strName, unit.m_nStatus));
                        }
                    }
                    else if (unit.m_nType == UNIT_TYPE.UNIT_ALARM_OUT) // Alarm Out
                    {
                        AlarmOut pAlarmOut = GetAlarmOutFromObjlist(((AlarmOut)unit).m_byteOID);
                        if (pAlarmOut != null)
                        {
                            unit.m_nUID = pAlarmOut.m_nUID;
                            unit.m_nDepthL = pAlarmOut.m_nDepthL;
                            unit.m_nDepthP = pAlarmOut.m_nDepthP;
                            unit.m_nParentLID = pAlarmOut.m_nParentLID;
                            unit.m_nParentPID = pAlarmOut.m_nParentPID;
                            unit.m_strName = pAlarmOut.m_strName;
                            unit.m_strDescription = pAlarmOut.m_strDescription;
                            ((AlarmOut)unit).m_bActivated = pAlarmOut.m_bActivated;
                            ((AlarmOut)unit).m_nActivationIndex = pAlarmOut.m_nActivationIndex;
                        }
                        else
                        {
                            string strOIDOut = "";
                            NVRUtil.ConvertbyteOIDTostrOID(ref strOIDOut, ((AlarmOut)unit).m_byteOID);
                            NVRUtil.OutputDebugString(string.Format("!!!! UpdateDeviceObjlistWhenConnect::GetCameraFromObjlist UID[{0}] OID[{1}] Name[{2}] Status[{3}] ###", unit.m_nUID, strOIDOut, unit.m_strName, unit.m_nStatus));
                        }
                    }
                    else if (unit.m_nType == UNIT_TYPE.UNIT_VIDEO) // Video
                    {
                        Video videoNew = unit as Video;
                        Video videoOld = GetVideoFromObjlist(((Video)unit).m_byteOID);
                        if (videoNew != null && videoOld != null)
                        {
                            videoNew.m_nUID = videoOld.m_nUID;
                            videoNew.m_nDepthL = videoOld.m_nDepthL;
                            videoNew.m_nDepthP = videoOld.m_nDepthP;
                            videoNew.m_nParentLID = videoOld.m_nParentLID;
                            videoNew.m_nParentPID = videoOld.m_nParentPID;
                            videoNew.m_strName = videoOld.m_strName;
                            videoNew.m_strDescription = videoOld.m_strDescription;
                            SetCameraVideoSource(videoNew, videoOld, reqObj.m_lstData);
                        }
                        else
                        {
                            string strOIDOut = "";
                            NVRUtil.ConvertbyteOIDTostrOID(ref strOIDOut, ((Video)unit).m_byteOID);
                            NVRUtil.OutputDebugString(string.Format("!!!! UpdateDeviceObjlistWhenConnect::GetCameraFromObjlist UID[{0}] OID[{1}] Name[{2}] Status[{3}] ###", unit.m_nUID, strOIDOut, unit.m_strName, unit.m_nStatus));
                        }
                    }
                    else
                    {
                        // Skipped types bypass the list update, the database write and lstBaseObj.
                        continue;
                    }

                    if (UpdateUnitToObjlist(unit) != RET_TYPE.RET_SUCCESS)
                    {
                        NVRUtil.OutputDebugString(string.Format("!!!!! UpdateDeviceObjlistWhenConnect::UpdateUnitToObjlist UID[{0}] Name[{1}] Status[{2}] ###", unit.m_nUID, unit.m_strName, unit.m_nStatus));
                    }
                }

                // A unit with no listed match is still written with its own values.
                if (UpdateUnitToDB(unit) != RET_TYPE.RET_SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.CODE_REQUEST_ERROR;
                    return RET_TYPE.RET_OUT_OF_RESOURCE;
                }
                lstBaseObj.Add(unit);
            }

            if (listAlarmInUID.Count > 0)
            {
                // This scans reqObj.m_lstData from index 0. The device at index 0 is not of camera
                // type, so it fails the type check, and only cameras are rewritten.
                for (int i = 0; i < reqObj.m_lstData.Count; i++)
                {
                    Unit unit = reqObj.m_lstData[i] as Unit;
                    if (unit != null && unit.m_nType == UNIT_TYPE.UNIT_CAMERA)
                    {
                        Camera camera = unit as Camera;
                        if (camera != null)
                        {
                            // Each camera's links are replaced by the full UID list and saved to
                            // the database; no list update follows.
                            camera.m_lstLinkedAlarmInUID.Clear();
                            camera.m_lstLinkedAlarmInUID.AddRange(listAlarmInUID);
                            if (UpdateUnitToDB(camera) != RET_TYPE.RET_SUCCESS)
                            {
                                reqObj.m_nResCode = RES_CODE.CODE_REQUEST_ERROR;
                                return RET_TYPE.RET_OUT_OF_RESOURCE;
                            }
                        }
                    }
                }
            }

            // lstBaseObj is filled but never sent from this method.
            return RET_TYPE.RET_SUCCESS;
        }
    }
}
