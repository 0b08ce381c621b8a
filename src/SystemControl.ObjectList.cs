/*
 * Looks up, adds, replaces and removes units in the shared list m_aObjectlist, and turns unit
 * changes into events sent to clients. Each scan or edit of the list happens while holding
 * lockObjList; because C# locks are re-entrant on one thread, the recursive and nested calls here
 * can take it again. Lookups are linear scans that match on UID, physical or logical parent ID,
 * unit type, or an OID that is compared after both byte arrays are converted to strings. Inserts
 * keep units of one type next to each other, and device-family deletion walks physical-parent
 * links down before removing the unit itself. The event helpers stamp units with the event type,
 * pick a session ID only for ETC requestors, and downgrade a successful response code to
 * DB_SAVE_FAIL when sending fails.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using MSLib;
using System.Linq;
using CommonUtil;

namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        #region Methods

        #region Get Methods
        /// <summary>
        /// Finds the unit with UID iUID, then the unit whose UID equals that unit's physical parent
        /// ID. It returns null if the list is null, the UID is absent, or no parent matches. If a
        /// unit names itself as its parent, the unit itself is returned.
        /// </summary>
        private Unit GetParentPFromObjlist(uint iUID)
        {
            lock (lockObjList)
            {
                if (m_aObjectlist != null)
                {
                    foreach (Unit child in m_aObjectlist)
                    {
                        if (child.m_nUID == iUID)
                        {
                            foreach (Unit parentUnit in m_aObjectlist)
                            {
                                if (parentUnit.m_nUID == child.m_nParentPID)
                                {
                                    return parentUnit;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same two-step search as GetParentPFromObjlist, but it follows the logical parent ID
        /// m_nParentLID instead of the physical one.
        /// </summary>
        private Unit GetParentLFromObjlist(uint iUID)
        {
            lock (lockObjList)
            {
                if (m_aObjectlist != null)
                {
                    foreach (Unit child in m_aObjectlist)
                    {
                        if (child.m_nUID == iUID)
                        {
                            foreach (Unit parentUnit in m_aObjectlist)
                            {
                                if (parentUnit.m_nUID == child.m_nParentLID)
                                {
                                    return parentUnit;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 활성화된 카메라의 수를 얻는다.
        /// </summary>
        private int GetActivatedCameraCount()
        {
            // A fresh list is passed, so the count is only the active cameras; the NODATA/OK
            // result is ignored, and zero cameras simply gives 0.
            List<Camera> aCamera = new List<Camera>();
            GetActivatedCameraListFromObjlist(ref aCamera);
            return aCamera.Count;
        }

        /// <summary>
        /// 활성화된 카메라리스트를 만든다.
        /// </summary>
        private RET_TYPE GetActivatedCameraListFromObjlist(ref List<Camera> aCamera)
        {
            // Entries are appended to the caller's list. The NODATA check counts the whole list,
            // so a list that already held items returns OK even when no active camera was added.
            Camera objCamera;
            lock (lockObjList)
            {
                if (m_aObjectlist != null)
                {
                    foreach (Unit Obj in m_aObjectlist)
                    {
                        if (Obj.m_nType == UNIT_TYPE.CAMERA)
                        {
                            objCamera = Obj as Camera;
                            // A unit typed CAMERA that is not a Camera object is skipped, and only
                            // m_bActivated == 1 counts as active.
                            if ((objCamera != null) && (objCamera.m_bActivated == 1))
                            {
                                aCamera.Add(objCamera);
                            }
                        }
                    }
                }
            }
            if (aCamera.Count == 0)  // 활성화된 카메라가 없음.
                return RET_TYPE.NODATA;

            return RET_TYPE.OK;
        }

        private RET_TYPE GetDeviceFamilyFromObjlist(ref List<Unit> aUnit, uint iUID)
        {
            lock (lockObjList)
            {
                // GetUnitFromObjlist runs inside this lock; a UID that is missing or does not
                // belong to a Device gives ERROR with nothing added.
                Device device = GetUnitFromObjlist(iUID) as Device;
                if (device == null) return RET_TYPE.ERROR;
                //1. Device
                aUnit.Add(device);
                // The output order is: the device, then each child camera immediately followed by
                // its video ports, then all alarm inputs, then all alarm outputs. For example,
                // device D with camera C1 (videos V1, V2), camera C2 and alarm input A1 yields [D,
                // C1, V1, V2, C2, A1]. Video ports hang off cameras, not directly off the device.
                foreach (Unit unit in m_aObjectlist)
                {
                    //2. Camera
                    if (unit.m_nType == UNIT_TYPE.CAMERA && unit.m_nParentPID == device.m_nUID)
                    {
                        aUnit.Add(unit);
                        foreach (Unit subUnit in m_aObjectlist)
                        {
                            //3. Video Port
                            if (subUnit.m_nType == UNIT_TYPE.VIDEO && subUnit.m_nParentPID == unit.m_nUID)
                            {
                                aUnit.Add(subUnit);
                            }
                        }
                    }
                }

                foreach (Unit unit in m_aObjectlist)
                {
                    //4. Alarm InPut
                    if (unit.m_nType == UNIT_TYPE.ALARM_IN && unit.m_nParentPID == device.m_nUID)
                    {
                        aUnit.Add(unit);
                    }
                }

                foreach (Unit unit in m_aObjectlist)
                {
                    //5. Alarm OutPut
                    if (unit.m_nType == UNIT_TYPE.ALARM_OUT && unit.m_nParentPID == device.m_nUID)
                    {
                        aUnit.Add(unit);
                    }
                }
            }

            return RET_TYPE.OK;
        }

        /// <summary>
        /// Collects every physical descendant of parentUID, depth first, appending each child
        /// before its own children. For example, if units 2 and 3 have parent 1 and unit 5 has
        /// parent 2, the list order [2, 3, 5] gives [2, 5, 3]. The recursive call takes lockObjList
        /// again on the same thread.
        /// </summary>
        public RET_TYPE GetPhysicalChildFromObjlist(ref List<Unit> aUnit, uint parentUID)
        {
            lock (lockObjList)
            {
                foreach (Unit unit in m_aObjectlist)
                {
                    // A unit that names itself as its parent (a root unit) is not its own child.
                    if (unit.m_nParentPID == parentUID && unit.m_nUID != parentUID)
                    {
                        aUnit.Add(unit);
                        GetPhysicalChildFromObjlist(ref aUnit, unit.m_nUID);    
                    }
                }
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Only direct children are returned: users whose logical parent ID equals parentUID, with
        /// no recursion into deeper levels.
        /// </summary>
        public RET_TYPE GetChildUserListFromObjlist(ref List<Unit> aUnit, uint parentUID)
        {
            lock (lockObjList)
            {
                List<Unit> users = new List<Unit>();
                this.GetUnitListFromObjlist(ref users, UNIT_TYPE.USER);
                foreach (Unit user in users)
                {
                    if (user.m_nParentLID == parentUID)
                        aUnit.Add(user);
                }
            }
            return RET_TYPE.OK;
        }

        private RET_TYPE GetScheduleCameraWithScheduleUIDFromObjlist(ref List<Unit> aUnit, uint ScheduleUID)
        {
            lock (lockObjList)
            {
                // The query is lazy and is enumerated inside the lock below. Every unit typed
                // CAMERA must really be a Camera object, or the cast throws.
                IEnumerable<Unit> aCameraUnit = from Unit unit in m_aObjectlist where unit.m_nType == UNIT_TYPE.CAMERA && ((Camera)unit).m_Record.m_nScheduleUID == ScheduleUID select unit;
                foreach (Unit unit in aCameraUnit)
                {
                    aUnit.Add(unit);
                }
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Returns the first MASTER_SERVER-typed unit; the result is null if there is none or if
        /// that unit is not a MasterServer object.
        /// </summary>
        public MasterServer GetMasterServerFromObjlist()
        {
            lock (lockObjList)
            {
                foreach (Unit unit in m_aObjectlist)
                {
                    if (unit.m_nType == UNIT_TYPE.MASTER_SERVER)
                    {
                        return unit as MasterServer;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches only storage, encoder, client and decoder servers, cameras, video ports and
        /// alarm inputs and outputs; plain DEVICE units are not searched here. The first unit whose
        /// OID string equals the string form of byteOID wins, and 0 means no match.
        /// </summary>
        private uint GetUIDWithOIDFromObjlist(byte[] byteOID)
        {
            lock (lockObjList)
            {
                foreach (Unit unit in m_aObjectlist)
                {
                    // Each listed type is cast to the class that carries m_byteOID for it, so a
                    // unit whose object class does not fit its type tag would cause a null
                    // dereference.
                    if (unit.m_nType == UNIT_TYPE.SERVER_STORAGE || unit.m_nType == UNIT_TYPE.SERVER_ENCODER || unit.m_nType == UNIT_TYPE.SERVER_CLIENT || unit.m_nType == UNIT_TYPE.SERVER_DECODER ||
                        unit.m_nType == UNIT_TYPE.CAMERA || unit.m_nType == UNIT_TYPE.VIDEO || unit.m_nType == UNIT_TYPE.ALARM_IN || unit.m_nType == UNIT_TYPE.ALARM_OUT)
                    {
                        String unitOID = "";
                        String checkOID = "";
                        if (unit.m_nType == UNIT_TYPE.SERVER_STORAGE || unit.m_nType == UNIT_TYPE.SERVER_ENCODER || unit.m_nType == UNIT_TYPE.SERVER_CLIENT || unit.m_nType == UNIT_TYPE.SERVER_DECODER)
                        {
                            CommonLib.Units.Device device = unit as CommonLib.Units.Device;
                            NVRUtil.ConvertbyteOIDTostrOID(ref unitOID, device.m_byteOID);
                        }
                        else if (unit.m_nType == UNIT_TYPE.CAMERA)
                        {
                            Camera camera = unit as Camera;
                            NVRUtil.ConvertbyteOIDTostrOID(ref unitOID, camera.m_byteOID);
                        }
                        else if (unit.m_nType == UNIT_TYPE.ALARM_IN)
                        {
                            CommonLib.Units.AlarmIn alarmIn = unit as CommonLib.Units.AlarmIn;
                            NVRUtil.ConvertbyteOIDTostrOID(ref unitOID, alarmIn.m_byteOID);
                        }
                        else if (unit.m_nType == UNIT_TYPE.ALARM_OUT)
                        {
                            CommonLib.Units.AlarmOut alarmOut = unit as CommonLib.Units.AlarmOut;
                            NVRUtil.ConvertbyteOIDTostrOID(ref unitOID, alarmOut.m_byteOID);
                        }
                        else if (unit.m_nType == UNIT_TYPE.VIDEO)
                        {
                            CommonLib.Units.Video video = unit as CommonLib.Units.Video;
                            NVRUtil.ConvertbyteOIDTostrOID(ref unitOID, video.m_byteOID);
                        }

                        // Both OIDs are turned into strings by the same converter, so equality is
                        // decided on the converted text, not byte by byte.
                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, byteOID);

                        if (unitOID == checkOID)
                        {
                            return unit.m_nUID;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Unlike GetUIDWithOIDFromObjlist, this also accepts units typed DEVICE, and it returns
        /// the unit itself rather than its UID, or null when nothing matches.
        /// </summary>
        private Device GetDeviceFromObjlist(byte[] byteOID)
        {
            lock (lockObjList)
            {
                foreach (Unit unit in m_aObjectlist)
                {
                    if (unit.m_nType == UNIT_TYPE.DEVICE || unit.m_nType == UNIT_TYPE.SERVER_STORAGE || unit.m_nType == UNIT_TYPE.SERVER_ENCODER ||
                           unit.m_nType == UNIT_TYPE.SERVER_CLIENT || unit.m_nType == UNIT_TYPE.SERVER_DECODER)
                    {
                        String unitOID = "";
                        String checkOID = "";
                        var device = unit as Device;
                        NVRUtil.ConvertbyteOIDTostrOID(ref unitOID, device.m_byteOID);

                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, byteOID);

                        if (unitOID == checkOID)
                        {
                            return unit as Device;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same OID string match as GetDeviceFromObjlist, limited to CAMERA units.
        /// </summary>
        private Camera GetCameraFromObjlist(byte[] byteOID)
        {
            lock (lockObjList)
            {
                foreach (Unit unit in m_aObjectlist)
                {
                    if (unit.m_nType == UNIT_TYPE.CAMERA)
                    {
                        String unitOID = "";
                        String checkOID = "";
                        var camera = unit as Camera;
                        NVRUtil.ConvertbyteOIDTostrOID(ref unitOID, camera.m_byteOID);

                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, byteOID);

                        if (unitOID == checkOID)
                        {
                            return unit as Camera;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same OID string match, limited to ALARM_IN units.
        /// </summary>
        private CommonLib.Units.AlarmIn GetAlarmInFromObjlist(byte[] byteOID)
        {
            lock (lockObjList)
            {
                foreach (Unit unit in m_aObjectlist)
                {
                    if (unit.m_nType == UNIT_TYPE.ALARM_IN)
                    {
                        String unitOID = "";
                        String checkOID = "";
                        var alarmIn = unit as CommonLib.Units.AlarmIn;
                        NVRUtil.ConvertbyteOIDTostrOID(ref unitOID, alarmIn.m_byteOID);

                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, byteOID);

                        if (unitOID == checkOID)
                        {
                            return unit as CommonLib.Units.AlarmIn;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same OID string match, limited to ALARM_OUT units.
        /// </summary>
        private CommonLib.Units.AlarmOut GetAlarmOutFromObjlist(byte[] byteOID)
        {
            lock (lockObjList)
            {
                foreach (Unit unit in m_aObjectlist)
                {
                    if (unit.m_nType == UNIT_TYPE.ALARM_OUT)
                    {
                        String unitOID = "";
                        String checkOID = "";
                        var alarmOut = unit as CommonLib.Units.AlarmOut;
                        NVRUtil.ConvertbyteOIDTostrOID(ref unitOID, alarmOut.m_byteOID);

                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, byteOID);

                        if (unitOID == checkOID)
                        {
                            return unit as CommonLib.Units.AlarmOut;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same OID string match, limited to VIDEO units.
        /// </summary>
        private CommonLib.Units.Video GetVideoFromObjlist(byte[] byteOID)
        {
            lock (lockObjList)
            {
                foreach (Unit unit in m_aObjectlist)
                {
                    if (unit.m_nType == UNIT_TYPE.VIDEO)
                    {
                        String unitOID = "";
                        String checkOID = "";
                        var video = unit as CommonLib.Units.Video;
                        NVRUtil.ConvertbyteOIDTostrOID(ref unitOID, video.m_byteOID);

                        NVRUtil.ConvertbyteOIDTostrOID(ref checkOID, byteOID);

                        if (unitOID == checkOID)
                        {
                            return unit as CommonLib.Units.Video;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the write bandwidth of one disk on the local storage server, found by the fixed
        /// UID DEF_NETWORK.LOCAL_STORAGE_UID. The result is 0 when that server is missing or no
        /// disk matches.
        /// </summary>
        private UInt32 GetDiskWriteBandwidth(DRIVE_INDEX driveIndex)
        {
            UInt32 bandwidth = 0;

            StorageServer stgServer = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (stgServer == null)
                return 0;

            foreach (DiskInfo diskInfo in stgServer.m_lstDiskInfo)
            {
                // The enum member's name text is used as a substring test on the disk name. The
                // first disk whose name contains it is taken, so the order of m_lstDiskInfo
                // decides which disk wins when several names contain it.
                string driveID = driveIndex.ToString();
                if (diskInfo.m_strName.Contains(driveID))
                {
                    bandwidth = diskInfo.m_nWriteBandwidth;
                    break;
                }
            }

            return bandwidth;
        }
        #endregion


        #region Object list management Methods
        /// <summary>
        /// Keeps units of the same type grouped. bInsertCheck records whether the previous node had
        /// the new unit's type. At the first different-type node after such a run, the unit is
        /// inserted at idx - 1, which is just before the run's last member. For example, in [cam A,
        /// cam B, alarm C], a new camera X goes in at index 1, giving [A, X, B, C]. If no run
        /// exists, or the run reaches the list end, the unit is appended.
        /// </summary>
        private RET_TYPE InsertUnitToObjlist(Unit unit) 
        {
            lock (lockObjList)
            {
	            bool bInsertCheck = false;
                foreach (Unit node in m_aObjectlist)
                {
                    if (bInsertCheck == true && node.m_nType != unit.m_nType)
                    {
                        int idx = m_aObjectlist.IndexOf(node);

                        // idx is never below 1 here, because a prior node is needed to set
                        // bInsertCheck; the guard keeps idx - 1 from going negative.
                        if (idx == 0) idx = 1;      //첫인덱스를 삽입조건으로 판단했을시 삽입되지 못함으로 강젝임...

                        // The list changes during the foreach, and returning right away keeps the
                        // enumerator from being advanced afterwards.
                        m_aObjectlist.Insert(idx - 1, unit);
                        return RET_TYPE.OK;
                    }

                    if (node.m_nType == unit.m_nType)
                    {
                        bInsertCheck = true;
                    }
                    else
                    {
                        bInsertCheck = false;
                    }
                }
		        // Check the end of list.
                m_aObjectlist.Add(unit);
            }
	        return RET_TYPE.OK;	
        }

        /// <summary>
        /// Replaces the unit with the same UID at the same index, so its position in the grouped
        /// order is kept. If no unit matches, a UID of 0 is logged and rejected with ERROR, and any
        /// other unit is inserted as new.
        /// </summary>
        private RET_TYPE UpdateUnitToObjlist(Unit unit)
        {
            lock (lockObjList)
            {
                foreach (Unit node in m_aObjectlist)
                {
                    if (node.m_nUID == unit.m_nUID)
                    {
                        int idx = m_aObjectlist.IndexOf(node);
                        m_aObjectlist.RemoveAt(idx);
                        m_aObjectlist.Insert(idx, unit);
                        return RET_TYPE.OK;
                    }	
                }
            }
            // This check runs only after no match was found, and UID 0 is the not-found value
            // GetUIDWithOIDFromObjlist returns.
            if (unit.m_nUID == 0)
            {
                NVRUtil.OutputDebugString(1, this, String.Format("[ERR]MSTR::UpdateUnitToObjlist::Unit UID is 0 !!!   UNIT_Type[{0}]", unit.m_nType));
                return RET_TYPE.ERROR;
            }

            // InsertUnitToObjlist takes lockObjList itself, so this call is outside the lock above
            // and the search and insert are not one atomic step.
            if (InsertUnitToObjlist(unit) == RET_TYPE.OK)
                return RET_TYPE.OK;

            return RET_TYPE.NODATA;
        }

        /// <summary>
        /// Removes only the first unit with a matching UID and returns OK at once, which also stops
        /// the lazy query from being enumerated after the list changes. NODATA means no unit had
        /// that UID.
        /// </summary>
        private RET_TYPE DeleteUnitFromObjlist(Unit unit)
        {
            lock (lockObjList)
            {
                IEnumerable<Unit> childList = from Unit obj in m_aObjectlist where obj.m_nUID == unit.m_nUID select obj;
                foreach (Unit node in childList)
                {
                    int idx = m_aObjectlist.IndexOf(node);
                    m_aObjectlist.RemoveAt(idx);
                    return RET_TYPE.OK;
                }
            }
            return RET_TYPE.NODATA;
        }

        /// <summary>
        /// Removes dfUnit and, recursively, every unit below it through physical parent IDs. For
        /// example, with device 10, camera 20 (parent 10) and video 30 (parent 20), visiting camera
        /// 20 first removes video 30, then camera 20, and the last step removes device 10.
        /// </summary>
        private RET_TYPE DeleteDeviceFamilyFromObjlist(Unit dfUnit)
        {
            lock (lockObjList)
            {
                // The loop walks backwards so that removing index i or higher does not shift the
                // entries still to be visited at lower indexes.
                for (int i = m_aObjectlist.Count - 1; i > -1; i--)
                {
                    // A nested call also removes grandchildren listed before their parent, so an
                    // index still to be visited can be past the end of the list; it is skipped.
                    Unit child = m_aObjectlist.Count > i ? m_aObjectlist[i] as Unit : null;
                    if (child != null 
                        && child.m_nUID != child.m_nParentPID // 삭제되는 unit 자신 제외
                        && child.m_nParentPID == dfUnit.m_nUID)
                    {
                        // An ERROR from any descendant stops the walk at once and is passed up,
                        // leaving the units already removed out of the list.
                        if (DeleteDeviceFamilyFromObjlist(child) == RET_TYPE.ERROR)
                        {
                            return RET_TYPE.ERROR;
                        }
                    }
                }
            }

            // The unit itself is removed outside the lock. If it is not in the list, the whole
            // call reports ERROR even though its descendants were already removed.
            if (DeleteUnitFromObjlist(dfUnit) != RET_TYPE.OK)
            {
                return RET_TYPE.ERROR;
            }

            return RET_TYPE.OK;
        }

        #endregion

        #region Event Methods
        /// <summary>
        /// Sends a single-object event for a request. On failure it sets the response code to
        /// DB_SAVE_FAIL only when the code was still SUCCESS, so an earlier error code is kept.
        /// reqObj must not be null, because its sub-command is read in every case.
        /// </summary>
        private RET_TYPE SendEventWithResponse(RequestObj reqObj, BaseObj obj, EVENT_TYPE typeEvent)
        {
            MAN_TYPE type = MAN_TYPE.NONE;
            UInt16 nETCEventSessionID = 0;

            //패킷전송시 Unit에 전송여부를 결정하는 소켓정보를 셋팅한다.
            if(obj != null && obj.m_nBaseType == BASE_OBJ_TYPE.FAMILY)
            {
                // The event type is stamped on the unit itself only for family objects and only
                // for add, edit or delete events.
                switch(typeEvent)
                {
                    case EVENT_TYPE.UNIT_EDIT:
                    case EVENT_TYPE.UNIT_DELETE:
                    case EVENT_TYPE.UNIT_ADD:
                        {
                            Unit unit = obj as Unit;
                            if(unit != null)
                            {
                                unit.m_nEventType = typeEvent;
                            }
                        }
                        break;
                }
            }

            // The session ID is set only when the current requestor is of type ETC; in every other
            // case it stays 0.
            if (GetRequestor(reqObj, ref type) == RET_TYPE.OK && type == MAN_TYPE.ETC)
            {
                nETCEventSessionID = reqObj.m_lSessionID;
            }

            if (SendObjectEvent(obj, typeEvent, nETCEventSessionID, GetSubEventType(reqObj.m_nSubCommand)) != RET_TYPE.OK)
            {
                if (reqObj.m_nResCode == RES_CODE.SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.DB_SAVE_FAIL;
                }

                return RET_TYPE.ERROR;
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Wraps obj in a new EventObj and hands it to EventToClient. A null obj produces an event
        /// with no data entry, and any non-OK result from EventToClient becomes ERROR.
        /// </summary>
        public RET_TYPE SendObjectEvent(BaseObj obj, EVENT_TYPE typeEvent, UInt16 sessionID, SUB_EVENT_TYPE subEventType)
        {
            EventObj evtObj = new EventObj();
            evtObj.m_nCommand = typeEvent;
            evtObj.m_nSubCommand = subEventType;

            if (obj != null)
                evtObj.m_lstData.Add(obj);

            evtObj.m_lSessionID = sessionID;

            if (EventToClient(evtObj) != RET_TYPE.OK)
            {
                return RET_TYPE.ERROR;
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// List form of SendEventWithResponse. Here every Unit in the list is stamped for add, edit
        /// or delete events, with no check on its base type, and entries that are not Units are
        /// left unchanged.
        /// </summary>
        private RET_TYPE SendEventObjListWithResponse(RequestObj reqObj, List<BaseObj> evtObjList, EVENT_TYPE typeEvent)
        {
            MAN_TYPE type = MAN_TYPE.NONE;
            UInt16 nETCEventSessionID = 0;

            //패킷전송시 Unit에 전송여부를 결정하는 소켓정보를 셋팅한다.
            switch (typeEvent)
            {
                case EVENT_TYPE.UNIT_EDIT:
                case EVENT_TYPE.UNIT_DELETE:
                case EVENT_TYPE.UNIT_ADD:
                    {
                        for (int i = 0; i < evtObjList.Count; i++)
                        {
                            Unit unit = evtObjList[i] as Unit;
                            if (unit != null)
                            {
                                unit.m_nEventType = typeEvent;
                            }
                        }
                    }
                    break;
            }

            if (GetRequestor(reqObj, ref type) == RET_TYPE.OK && type == MAN_TYPE.ETC)
            {
                nETCEventSessionID = reqObj.m_lSessionID;
            }

            if (SendObjectListEvent(evtObjList, typeEvent, nETCEventSessionID, GetSubEventType(reqObj.m_nSubCommand)) != RET_TYPE.OK)
            {
                if (reqObj.m_nResCode == RES_CODE.SUCCESS)
                {
                    reqObj.m_nResCode = RES_CODE.DB_SAVE_FAIL;
                }

                return RET_TYPE.ERROR;
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// The caller's list object becomes the event's data list by reference, so later changes to
        /// evtObjList are seen by evtObj.
        /// </summary>
        public RET_TYPE SendObjectListEvent(List<BaseObj> evtObjList, EVENT_TYPE typeEvent, UInt16 sessionID, SUB_EVENT_TYPE subEventType)
        {
            EventObj evtObj = new EventObj();
            evtObj.m_nCommand = typeEvent;
            evtObj.m_nSubCommand = subEventType;
            evtObj.m_lstData = evtObjList;
            evtObj.m_lSessionID = sessionID;

            if (EventToClient(evtObj) != RET_TYPE.OK)
            {
                return RET_TYPE.ERROR;
            }
            return RET_TYPE.OK;
        }
        #endregion

        #region Request Methods
        /// <summary>
        /// Reads the current requestor's type without losing it. The values popped from reqObj are
        /// pushed straight back, and a negative pop result means there is no requestor, which gives
        /// NODATA with type unchanged.
        /// </summary>
        private RET_TYPE GetRequestor(RequestObj reqObj, ref MAN_TYPE type)
        {
            UInt32 nManID = 0;

            if (reqObj.PopRequestor(ref type, ref nManID) > -1)
            {
                reqObj.PushRequestor(type, nManID);
                return RET_TYPE.OK;
            }
            return RET_TYPE.NODATA;
        }
        #endregion
        #endregion
    }
}
