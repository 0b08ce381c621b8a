/*
 * Keeps the persisted unit tree in step with the in-memory object list, m_aObjectlist. Updates,
 * deletes and reads go through RequestToDB, which sends a request object to m_IDBMan. If a request
 * fails, RequestToDB runs one repair pass, CheckInvalidUnitFromDB, and then retries the request
 * once. The repair pass reloads every unit from the database and deletes units with UID 0 or the
 * wrong parent type. It also gives fixed-UID units back their required type and name, applying
 * each change both in the database and in the object list. Readers of the object list take
 * lockObjList; C# locks are reentrant, so these methods can call one another while holding it.
 */
namespace DllMstrSysMan
{
    using System;
    using System.Collections.Generic;
    using CommonLib;
    using CommonLib.Control;
    using CommonLib.Units;

    /// <summary>
    /// Object Manage
    /// </summary>
    partial class SystemControl
    {
        #region Private Operation

        /// <summary>
        /// Converts the unit's type into the query mode for its table and sends the unit as the
        /// query object. Several types share one mode: ALARM_IN, ALARM_OUT and ALARM_CONTROL_UNIT
        /// all send UPDATE_ALARM_CONTROL, and the five schedule and archiving types all send
        /// UPDATE_SCHDULE.
        /// </summary>
        private RET_TYPE UpdateUnitToDB( Unit unit )
        {
            RequestDBObj reqObj = new RequestDBObj();
            switch( unit.m_nType )
            {
                case UNIT_TYPE.MASTER_UNIT: reqObj.m_nQryMode = QUERY_MODE.UPDATE_MASTER; break;
                case UNIT_TYPE.STORAGE_UNIT: reqObj.m_nQryMode = QUERY_MODE.UPDATE_SERVER; break;
                case UNIT_TYPE.SERVER_UNIT:
                case UNIT_TYPE.ANALYTICS_SERVER_UNIT:
                case UNIT_TYPE.MEDIA_SERVER_UNIT:
                case UNIT_TYPE.DEVICE_TEMP:
                case UNIT_TYPE.ANALYTICS_MASTER_UNIT: reqObj.m_nQryMode = QUERY_MODE.UPDATE_SRV_EXT; break;
                case UNIT_TYPE.CAMERA_UNIT: reqObj.m_nQryMode = QUERY_MODE.UPDATE_CAMERA; break;
                case UNIT_TYPE.SCHEDULE_BACKUP_UNIT: reqObj.m_nQryMode = QUERY_MODE.UPDATE_SCHDULE_BACKUP; break;
                case UNIT_TYPE.SCHEDULE_REMOTE_BACKUP_GROUP:
                case UNIT_TYPE.SCHEDULE_REMOTE_BACKUP_UNIT: reqObj.m_nQryMode = QUERY_MODE.UPDATE_SCHDULE_REMOTEBACKUP; break;
                case UNIT_TYPE.ALARM_IN:
                case UNIT_TYPE.ALARM_OUT:
                case UNIT_TYPE.ALARM_CONTROL_UNIT: reqObj.m_nQryMode = QUERY_MODE.UPDATE_ALARM_CONTROL; break;
                case UNIT_TYPE.USER_UNIT: reqObj.m_nQryMode = QUERY_MODE.UPDATE_USER; break;
                case UNIT_TYPE.USER_GROUP:
                case UNIT_TYPE.ADMINISTRATOR_GROUP: reqObj.m_nQryMode = QUERY_MODE.UPDATE_ADMINGROUP; break;
                case UNIT_TYPE.SCHEDULE_GROUP:
                case UNIT_TYPE.HOLIDAY:
                case UNIT_TYPE.ARCHIVING_SCHEDULE:
                case UNIT_TYPE.ARCHIVING_TASK:
                case UNIT_TYPE.SCHEDULE_UNIT: reqObj.m_nQryMode = QUERY_MODE.UPDATE_SCHDULE; break;
                case UNIT_TYPE.EVENT_POLICY_UNIT: reqObj.m_nQryMode = QUERY_MODE.UPDATE_EVENT_POLICY; break;
                case UNIT_TYPE.SITE_UNIT: reqObj.m_nQryMode = QUERY_MODE.UPDATE_SITE_EXT_INFO; break;
                case UNIT_TYPE.USERMAP_UNIT: reqObj.m_nQryMode = QUERY_MODE.UPDATE_USER_MAP; break;
                // A type with no mapping returns an error before anything is sent to the database,
                // so a new UNIT_TYPE cannot be saved until it gets a case here.
                default: return RET_TYPE.RET_ERROR;
            }
            reqObj.m_qryObj = unit;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_SUCCESS )
            {
                return RET_TYPE.RET_SUCCESS;
            }
            return RET_TYPE.RET_ERROR;
        }

        /// <summary>
        /// Deletes one row by sending DELETE_UNIT with the unit itself as the query object; child
        /// units are left alone.
        /// </summary>
        private RET_TYPE DeleteUnitFromDB( Unit unit )
        {
            // Any nonzero UID up to DEFAULT_ADMIN_UID is refused without a request, which protects
            // the built-in units from deletion. UID 0 is let through so the repair pass can remove
            // units that have no UID.
            if( unit.m_nUID != 0 && unit.m_nUID <= DEF_NETWORK.DEFAULT_ADMIN_UID )
                return RET_TYPE.RET_ERROR;
            RequestDBObj reqObj = new RequestDBObj();
            reqObj.m_nQryMode = QUERY_MODE.DELETE_UNIT;
            reqObj.m_qryObj = unit;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_SUCCESS )
            {
                return RET_TYPE.RET_SUCCESS;
            }
            return RET_TYPE.RET_ERROR;
        }

        /// <summary>
        /// Deletes a unit and all its descendants from the database depth-first. Children are found
        /// by matching m_nParentPID in the in-memory object list, not in the database, and each
        /// child is deleted before its parent.
        /// </summary>
        private RET_TYPE DeleteDeviceFamilyFromDB( Unit dfUnit )
        {
            // The lock is taken again at every level of recursion, and by CheckInvalidUnitFromDB,
            // which already holds it; Monitor locks are reentrant, so this does not deadlock.
            lock ( lockObjList )
            {
                foreach( Unit unit in m_aObjectlist )
                {
                    // Skipping a unit whose parent PID equals its own UID stops endless recursion
                    // on a unit that points at itself.
                    if( null != unit && unit.m_nUID != unit.m_nParentPID && unit.m_nParentPID == dfUnit.m_nUID )
                    {
                        // The first failing child ends the whole call with an error. Later
                        // siblings and the parent are then not deleted, including a child refused
                        // by the protected-UID check in DeleteUnitFromDB.
                        if( DeleteDeviceFamilyFromDB( unit ) == RET_TYPE.RET_ERROR )
                            return RET_TYPE.RET_ERROR;
                    }
                }
            }

            if( DeleteUnitFromDB( dfUnit ) != RET_TYPE.RET_SUCCESS )
            {
                return RET_TYPE.RET_ERROR;
            }
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Sends DELETE_GARBAGE with the unit as the query object and reduces the result to success
        /// or error.
        /// </summary>
        private RET_TYPE DeleteGarbageUnitFromDB( Unit unit )
        {
            RequestDBObj reqObj = new RequestDBObj();
            reqObj.m_nQryMode = QUERY_MODE.DELETE_GARBAGE;
            reqObj.m_qryObj = unit;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_SUCCESS )
            {
                return RET_TYPE.RET_SUCCESS;
            }
            return RET_TYPE.RET_ERROR;
        }

        /// <summary>
        /// Sends DELETE_DISK_INFO with the DiskInfo as the query object; no lock is taken because
        /// the object list is not touched.
        /// </summary>
        private RET_TYPE DeleteDiskInfoFromDB(DiskInfo disk)
        {
            RequestDBObj reqObj = new RequestDBObj();
            reqObj.m_nQryMode = QUERY_MODE.DELETE_DISK_INFO;
            reqObj.m_qryObj = disk;

            if (RequestToDB(reqObj) == RET_TYPE.RET_SUCCESS)
            {
                return RET_TYPE.RET_SUCCESS;
            }
            return RET_TYPE.RET_ERROR;
        }

        /// <summary>
        /// The central database call used by every method here. It sends the request, and if that
        /// fails it runs one repair pass and then sends the same request once more, returning error
        /// only if the retry also fails.
        /// </summary>
        private RET_TYPE RequestToDB( RequestObj reqObj )
        {
            if( m_IDBMan.Request( reqObj ) != (int)RET_TYPE.RET_SUCCESS )
            {
                // CheckInvalidUnitFromDB itself sends requests through this method. The flag stops
                // a failure inside the repair from starting a second, nested repair; those nested
                // failures are simply retried once.
                if( false == bIsDBInvalidChecking )
                {
                    bIsDBInvalidChecking = true;
                    CheckInvalidUnitFromDB();
                    bIsDBInvalidChecking = false;
                }

                // The retry reuses the same request object, so anything the first attempt wrote
                // into it is still there.
                if( m_IDBMan.Request( reqObj ) != (int)RET_TYPE.RET_SUCCESS )
                    return RET_TYPE.RET_ERROR;
            }


            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Repairs the stored unit tree. It first asks the database to compact, and the result is
        /// only logged. Then, while holding lockObjList, it loads every unit and checks each one in
        /// turn. Units that need removing are deleted from both the database and the object list.
        /// Units that need fixing are updated in both. Failures during these steps are logged and
        /// the loop carries on, so the method returns error only when the unit list cannot be
        /// loaded.
        /// </summary>
        private RET_TYPE CheckInvalidUnitFromDB()
        {
            NVRUtil.OutputDebugString( 5, this, string.Format( "#### CheckInvalidUnitFromDB Start!" ) );

            RequestDBObj reqObj = new RequestDBObj();
            reqObj.m_nQryMode = QUERY_MODE.COMPACT_DB;
            if( (int)RET_TYPE.RET_SUCCESS == m_IDBMan.Request( reqObj ) )
            {
                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Compact DB Success!! " ) );
            }
            else
            {
                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Compact DB Failed!! " ) );
            }

            lock ( lockObjList )
            {
                List<BaseObj> list = new List<BaseObj>();
                RequestDBObj reqDBObj = new RequestDBObj();

                // The load goes through RequestToDB while bIsDBInvalidChecking is set, so a
                // failing query is retried once without another repair pass and then makes this
                // method give up.
                if( RET_TYPE.RET_SUCCESS == GetObjectListFromDB( ref reqDBObj ) )
                {
                    list = reqDBObj.m_lstData;
                }
                else
                {
                    NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - GetObjectListFromDB failed " ) );
                    return RET_TYPE.RET_ERROR;
                }

                // Every element of the loaded list is cast to Unit, so a loaded object that is not
                // a Unit throws here.
                foreach( Unit unit in list )
                {
                    List<BaseObj> lstDelDFUnit = new List<BaseObj>();
                    List<BaseObj> lstUpdateUnit = new List<BaseObj>();

                    //UID가 0이면 삭제한다.
                    if( unit.m_nUID == 0 )
                    {
                        NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Invalid Unit (UID==0) - Name[{0}] ParentPID[{1}] ParentLID[{2}]", unit.m_strName, unit.m_nParentPID, unit.m_nParentLID ) );
                        lstDelDFUnit.Add( unit );
                    }

                    // Parent rules are checked against the freshly loaded list, not the object
                    // list. A unit whose parent UID is 0, is not found, or has the wrong type is
                    // queued for deletion. For example, a camera whose parent is a STORAGE_UNIT
                    // fails the check below and is removed with its subtree.
                    switch( unit.m_nType )
                    {
                        //Masterserver           IDX : 15
                        case UNIT_TYPE.MASTER_UNIT: break;
                        //Storage Server            IDX : 16
                        case UNIT_TYPE.STORAGE_UNIT: break;
                        //Server            IDX : 1
                        //Media Server          IDX : 3
                        //Analytics Master  IDX : 30
                        case UNIT_TYPE.SERVER_UNIT:
                        case UNIT_TYPE.ANALYTICS_SERVER_UNIT:
                        case UNIT_TYPE.MEDIA_SERVER_UNIT:
                        case UNIT_TYPE.ANALYTICS_MASTER_UNIT:
                            {
                                // Server-type units must hang directly under a STORAGE_UNIT.
                                Unit parent = GetUnitFromList( unit.m_nParentPID, list );

                                if( !( unit.m_nParentPID != 0 && null != parent && parent.m_nType == UNIT_TYPE.STORAGE_UNIT ) )
                                {
                                    NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Invalid Unit (Invalid Parent Type) - Name[{0}] UID[{1}] Type[{2}] ParentPID[{3}] ParentUnit Type[{4}]", unit.m_strName, unit.m_nUID, unit.m_nType, unit.m_nParentPID, null != parent ? parent.m_nType.ToString() : "-" ) );
                                    lstDelDFUnit.Add( unit );
                                }
                            }
                            break;
                        //Camera     IDX : 4
                        case UNIT_TYPE.CAMERA_UNIT:
                            {
                                Unit parent = GetUnitFromList( unit.m_nParentPID, list );

                                // Cameras must sit under one of the four server types.
                                if( !( unit.m_nParentPID != 0 && null != parent && ( parent.m_nType == UNIT_TYPE.SERVER_UNIT || parent.m_nType == UNIT_TYPE.ANALYTICS_SERVER_UNIT || parent.m_nType == UNIT_TYPE.MEDIA_SERVER_UNIT || parent.m_nType == UNIT_TYPE.ANALYTICS_MASTER_UNIT ) ) )
                                {
                                    NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Invalid Unit (Invalid Parent Type) - Name[{0}] UID[{1}] Type[{2}] ParentPID[{3}] ParentUnit Type[{4}]", unit.m_strName, unit.m_nUID, unit.m_nType, unit.m_nParentPID, null != parent ? parent.m_nType.ToString() : "-" ) );
                                    lstDelDFUnit.Add( unit );
                                }
                            }
                            break;
                        //Alarm Control         IDX : 5
                        case UNIT_TYPE.ALARM_CONTROL_UNIT:
                            {
                                Unit parent = GetUnitFromList( unit.m_nParentPID, list );

                                // Alarm control units are valid only under a camera.
                                if( !( unit.m_nParentPID != 0 && null != parent && parent.m_nType == UNIT_TYPE.CAMERA_UNIT ) )
                                {
                                    NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Invalid Unit (Invalid Parent Type) - Name[{0}] UID[{1}] Type[{2}] ParentPID[{3}] ParentUnit Type[{4}]", unit.m_strName, unit.m_nUID, unit.m_nType, unit.m_nParentPID, null != parent ? parent.m_nType.ToString() : "-" ) );
                                    lstDelDFUnit.Add( unit );
                                }
                            }
                            break;

                        case UNIT_TYPE.SCHEDULE_BACKUP_UNIT:
                        case UNIT_TYPE.SCHEDULE_REMOTE_BACKUP_UNIT:
                            {
                                Unit parent = GetUnitFromList( unit.m_nParentPID, list );
                                // Schedule backup and schedule remote backup units follow the same
                                // parent rule as cameras.
                                if( !( unit.m_nParentPID != 0 && null != parent && ( parent.m_nType == UNIT_TYPE.SERVER_UNIT || parent.m_nType == UNIT_TYPE.ANALYTICS_SERVER_UNIT || parent.m_nType == UNIT_TYPE.MEDIA_SERVER_UNIT || parent.m_nType == UNIT_TYPE.ANALYTICS_MASTER_UNIT ) ) )
                                {
                                    NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Invalid Unit (Invalid Parent Type) - Name[{0}] UID[{1}] Type[{2}] ParentPID[{3}] ParentUnit Type[{4}]", unit.m_strName, unit.m_nUID, unit.m_nType, unit.m_nParentPID, null != parent ? parent.m_nType.ToString() : "-" ) );
                                    lstDelDFUnit.Add( unit );
                                }
                            }
                            break;
                    }

                    // Some fixed UIDs must always hold a fixed type. A mismatched unit is changed
                    // in place to that type and given the name set below, then queued for an
                    // update rather than deleted. Switch labels must be distinct constants, so the
                    // DEF_NETWORK values here differ from 1, 3 and 8 and from one another.
                    switch( unit.m_nUID )
                    {
                        case DEF_NETWORK.ROOT_SCHEDULE_UID:
                            if( unit.m_nType != UNIT_TYPE.SCHEDULE_GROUP )
                            {
                                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Invalid Unit (Invalid Type by Default Unit) - Name[{0}] UID[{1}] Type[{2}] ParentPID[{3}]", unit.m_strName, unit.m_nUID, unit.m_nType, unit.m_nParentPID ) );
                                unit.m_nType = UNIT_TYPE.SCHEDULE_GROUP;
                                unit.m_strName = "Schedule";
                                lstUpdateUnit.Add( unit );
                            }
                            break;
                        case 1:
                            // Example: a unit with UID 1 stored as CAMERA_UNIT is changed to
                            // SCHEDULE_REMOTE_BACKUP_GROUP. The update below then sends
                            // UPDATE_SCHDULE_REMOTEBACKUP, because UpdateUnitToDB now sees the new
                            // type.
                            if( unit.m_nType != UNIT_TYPE.SCHEDULE_REMOTE_BACKUP_GROUP )
                            {
                                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Invalid Unit (Invalid Type by Default Unit) - Name[{0}] UID[{1}] Type[{2}] ParentPID[{3}]", unit.m_strName, unit.m_nUID, unit.m_nType, unit.m_nParentPID ) );
                                unit.m_nType = UNIT_TYPE.SCHEDULE_REMOTE_BACKUP_GROUP;
                                unit.m_strName = "ScheduleRemoteBackup";
                                lstUpdateUnit.Add( unit );
                            }
                            break;
                        case 3:
                            if( unit.m_nType != UNIT_TYPE.USER_GROUP )
                            {
                                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Invalid Unit (Invalid Type by Default Unit) - Name[{0}] UID[{1}] Type[{2}] ParentPID[{3}]", unit.m_strName, unit.m_nUID, unit.m_nType, unit.m_nParentPID ) );
                                unit.m_nType = UNIT_TYPE.USER_GROUP;
                                unit.m_strName = "User Group";
                                lstUpdateUnit.Add( unit );
                            }
                            break;
                        case DEF_NETWORK.DEFAULT_ADMIN_GROUP_UID:
                            if( unit.m_nType != UNIT_TYPE.ADMINISTRATOR_GROUP )
                            {
                                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Invalid Unit (Invalid Type by Default Unit) - Name[{0}] UID[{1}] Type[{2}] ParentPID[{3}]", unit.m_strName, unit.m_nUID, unit.m_nType, unit.m_nParentPID ) );
                                unit.m_nType = UNIT_TYPE.ADMINISTRATOR_GROUP;
                                unit.m_strName = "Administrator group";
                                // Besides type and name, the admin group is also given depth 1.
                                unit.m_nDepthL = 1;
                                lstUpdateUnit.Add( unit );
                            }
                            break;
                        case DEF_NETWORK.DEFAULT_ADMIN_UID:
                            if( unit.m_nType != UNIT_TYPE.USER_UNIT )
                            {
                                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Invalid Unit (Invalid Type by Default Unit) - Name[{0}] UID[{1}] Type[{2}] ParentPID[{3}]", unit.m_strName, unit.m_nUID, unit.m_nType, unit.m_nParentPID ) );
                                unit.m_nType = UNIT_TYPE.USER_UNIT;
                                unit.m_strName = "admin";
                                unit.m_nDepthL = 2;
                                // The admin user is also given depth 2 and moved under the local
                                // storage unit.
                                unit.m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID;
                                lstUpdateUnit.Add( unit );
                            }
                            break;
                        case 8:
                            if( unit.m_nType != UNIT_TYPE.MASTER_UNIT )
                            {
                                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Invalid Unit (Invalid Type by Default Unit) - Name[{0}] UID[{1}] Type[{2}] ParentPID[{3}]", unit.m_strName, unit.m_nUID, unit.m_nType, unit.m_nParentPID ) );
                                unit.m_nType = UNIT_TYPE.MASTER_UNIT;
                                unit.m_strName = "MasterServer";
                                lstUpdateUnit.Add( unit );
                            }
                            break;
                        case DEF_NETWORK.LOCAL_STORAGE_UID:
                            if( unit.m_nType != UNIT_TYPE.STORAGE_UNIT )
                            {
                                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - Invalid Unit (Invalid Type by Default Unit) - Name[{0}] UID[{1}] Type[{2}] ParentPID[{3}]", unit.m_strName, unit.m_nUID, unit.m_nType, unit.m_nParentPID ) );
                                unit.m_nType = UNIT_TYPE.STORAGE_UNIT;
                                unit.m_strName = "NET-i ware";
                                lstUpdateUnit.Add( unit );
                            }
                            break;
                    }
                    // Deletion runs straight after each unit is checked, while the loop is still
                    // going through the loaded list.
                    foreach ( Unit tmp in lstDelDFUnit )
                    {
                        // A unit with a real UID is removed with its whole subtree. A UID-0 unit
                        // is removed on its own, because a family delete would treat every unit
                        // whose parent PID is 0 as a child.
                        if( tmp.m_nUID != 0 )
                        {
                            NVRUtil.OutputDebugString( 5, this, string.Format( "#### CheckInvalidUnitFromDB - DELETE unit Family    Name[{0}] UID[{1}]", tmp.m_strName, tmp.m_nUID ) );
                            if( DeleteDeviceFamilyFromDB( tmp ) != RET_TYPE.RET_SUCCESS )
                            {
                                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - fail to delete unit Family DB    Name[{0}] UID[{1}]", tmp.m_strName, tmp.m_nUID ) );
                            }

                            if( DeleteDeviceFamilyFromObjlist( tmp ) != RET_TYPE.RET_SUCCESS )
                            {
                                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - fail to delete unit Family objlist    Name[{0}] UID[{1}]", tmp.m_strName, tmp.m_nUID ) );
                            }
                        }
                        else
                        {
                            NVRUtil.OutputDebugString( 5, this, string.Format( "#### CheckInvalidUnitFromDB - DELETE unit    Name[{0}] UID[{1}]", tmp.m_strName, tmp.m_nUID ) );

                            // Deletion from the database and from the object list are tried
                            // independently, so a failure in one still lets the other go ahead.
                            if( DeleteUnitFromDB( tmp ) != RET_TYPE.RET_SUCCESS )
                            {
                                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - fail to delete unit DB    Name[{0}] UID[{1}]", tmp.m_strName, tmp.m_nUID ) );
                            }

                            if( DeleteUnitFromObjlist( tmp ) != RET_TYPE.RET_SUCCESS )
                            {
                                NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - fail to delete unit objlist    Name[{0}] UID[{1}]", tmp.m_strName, tmp.m_nUID ) );
                            }
                        }
                    }

                    foreach ( Unit tmp in lstUpdateUnit )
                    {
                        NVRUtil.OutputDebugString( 5, this, string.Format( "#### CheckInvalidUnitFromDB - UPDATE unit    Name[{0}] UID[{1}]", tmp.m_strName, tmp.m_nUID ) );
                        // UpdateUnitToDB picks its query by the repaired type. An error is only
                        // logged.
                        if( UpdateUnitToDB( tmp ) != RET_TYPE.RET_SUCCESS )
                        {
                            NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - fail to update unit DB    Name[{0}] UID[{1}]", tmp.m_strName, tmp.m_nUID ) );
                        }

                        // The object list is updated even when the database update failed, so the
                        // two can disagree until the next load.
                        if( UpdateUnitToObjlist( tmp ) != RET_TYPE.RET_SUCCESS )
                        {
                            NVRUtil.OutputDebugString( 1, this, string.Format( "#### CheckInvalidUnitFromDB - fail to update unit objlist    Name[{0}] UID[{1}]", tmp.m_strName, tmp.m_nUID ) );
                        }
                    }
                }
            }

            NVRUtil.OutputDebugString( 5, this, string.Format( "#### CheckInvalidUnitFromDB End!" ) );
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Returns the object list to a client in reqObj, leaving out units whose status is -1. On
        /// the way it tops up storage registration data and rebuilds schedule camera lists on the
        /// shared units themselves, so those changes persist in the object list.
        /// </summary>
        private RET_TYPE GetObjectList( ref RequestObj reqObj )
        {
            lock ( lockObjList )
            {
                // An empty object list counts as failure and gives ERR_OBJECT_LIST_FAILED, not an
                // empty success.
                if( m_aObjectlist.Count > 0 )
                {
                    List<BaseObj> lstObj = new List<BaseObj>();

                    foreach( Unit item in m_aObjectlist )
                    {
                        if( item.m_nStatus == -1 )
                        {
                            continue;
                        }

                        // A storage unit with no vendors in its registration info is given the
                        // master server's m_regInfo. Storage units that already list vendors keep
                        // their own data.
                        if( item.m_nType == UNIT_TYPE.STORAGE_UNIT )
                        {
                            StorageServer tmpItem = item as StorageServer;
                            if( null != tmpItem && tmpItem.m_regInfo.m_lstVendor.Count == 0 )
                            {
                                MasterServer tmpMS = GetMasterServerFromObjlist();
                                tmpItem.m_regInfo = tmpMS.m_regInfo;
                            }
                        }
                        else if( item.m_nType == UNIT_TYPE.SCHEDULE_UNIT )
                        {
                            ScheduleRecord tmpItem = item as ScheduleRecord;

                            if( null != tmpItem )
                            {
                                // The camera UIDs of each schedule are recalculated on every read,
                                // so they always follow the cameras' current record settings.
                                SelectScheduleCameraUIDList( tmpItem );
                            }
                        }

                        lstObj.Add( item );
                    }

                    // Clearing first empties the list object the caller passed in before the field
                    // is pointed at the new list.
                    reqObj.m_lstData.Clear();
                    reqObj.m_lstData = lstObj;
                    reqObj.m_nResCode = RES_CODE.RES_SUCCESS;
                    return RET_TYPE.RET_SUCCESS;
                }
            }
            // This runs outside the lock, after the lock is released.
            OutputDebugString( 1, null, string.Format( "[Client] GetObjectList [ERR_OBJECT_LIST_FAILED]: bStartService [{0}]", bStartService ), null );

            reqObj.m_nResCode = RES_CODE.ERR_OBJECT_LIST_FAILED;
            return RET_TYPE.RET_ERROR;
        }

        /// <summary>
        /// Rebuilds the schedule's m_lstCameraUID from the cameras in the object list. For example,
        /// if the schedule has UID 40 and camera A records on schedule 40 while camera B records on
        /// schedule 41, the list ends up holding only A's UID.
        /// </summary>
        private void SelectScheduleCameraUIDList( ScheduleRecord schedule )
        {
            List<Unit> cameraList = new List<Unit>();
            GetUnitListFromObjlist( ref cameraList, UNIT_TYPE.CAMERA_UNIT );

            schedule.m_lstCameraUID.Clear();

            // Every unit typed CAMERA_UNIT is cast to Camera here, so one that is not a Camera
            // throws.
            foreach ( Camera camera in cameraList )
            {
                if( camera.m_Record.m_nScheduleUID == schedule.m_nUID )
                {
                    schedule.m_lstCameraUID.Add( camera.m_nUID );
                }
            }
        }

        /// <summary>
        /// Loads all unit kinds from the database into one request object, running the query modes
        /// one after another on the same reqObj. The list is recreated first, so earlier contents
        /// are thrown away. The first failing query returns error and keeps whatever earlier
        /// queries produced.
        /// </summary>
        private RET_TYPE GetObjectListFromDB( ref RequestDBObj reqObj )
        {
            reqObj.m_lstData = new List<BaseObj>();

            //- DeviceFamily
            reqObj.m_nQryMode = QUERY_MODE.GET_MASTER;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            reqObj.m_nQryMode = QUERY_MODE.GET_SERVER;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;
            
            reqObj.m_nQryMode = QUERY_MODE.GET_SERVER_EXT_I;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            reqObj.m_nQryMode = QUERY_MODE.GET_SERVER_EXT_II;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            reqObj.m_nQryMode = QUERY_MODE.GET_CAMERA;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            reqObj.m_nQryMode = QUERY_MODE.GET_CAMERA_EXT;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            //- SiteInfo
            reqObj.m_nQryMode = QUERY_MODE.GET_USER;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            reqObj.m_nQryMode = QUERY_MODE.GET_USERGROUP;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            reqObj.m_nQryMode = QUERY_MODE.GET_ADMINGROUP;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            reqObj.m_nQryMode = QUERY_MODE.GET_SITE;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            //- NoneDevice
            reqObj.m_nQryMode = QUERY_MODE.GET_RULE;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            reqObj.m_nQryMode = QUERY_MODE.GET_SCHEDULE;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            reqObj.m_nQryMode = QUERY_MODE.GET_SCHEDULE_BACKUP;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            reqObj.m_nQryMode = QUERY_MODE.GET_SCHEDULE_REMOTE_BACKUP;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            reqObj.m_nQryMode = QUERY_MODE.GET_SITE_EXT_INFO;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            reqObj.m_nQryMode = QUERY_MODE.GET_USER_MAP;
            if( RequestToDB( reqObj ) == RET_TYPE.RET_ERROR ) return RET_TYPE.RET_ERROR;

            return RET_TYPE.RET_SUCCESS;
        }
        
        /// <summary>
        /// Appends the object-list units of the given type to aUnit; the list is not cleared first.
        /// </summary>
        private RET_TYPE GetUnitListFromObjlist( ref List<Unit> aUnit, UNIT_TYPE type )
        {
            lock (lockObjList)
            {
                foreach (Unit unit in m_aObjectlist)
                {
                    if (unit.m_nType == type )
                    {
                        aUnit.Add(unit);
                    }
                }
            }
            
            // The count includes entries the caller already had, so RET_NO_DATA means aUnit is
            // still empty, not that nothing matched.
            if (aUnit.Count == 0)
                return RET_TYPE.RET_NO_DATA;
            
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Finds a unit by UID with a linear scan under the lock, returning the first match or
        /// null.
        /// </summary>
        public Unit GetUnitFromObjlist( uint iUID )
        {
            lock (lockObjList)
            {
                if( null != m_aObjectlist )
                {
                    foreach( Unit iter in m_aObjectlist )
                    {
                        if( iter.m_nUID == iUID )
                        {
                            return iter;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same UID search over a loaded BaseObj list without locking. Each element is cast to
        /// Unit, and a null list gives null.
        /// </summary>
        private Unit GetUnitFromList( uint iUID, List<BaseObj> objList )
        {
            if( null != objList )
            {
                foreach( Unit iter in objList )
                {
                    if( iter.m_nUID == iUID )
                    {
                        return iter;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Overload for a typed Unit list; returns the first UID match or null.
        /// </summary>
        private Unit GetUnitFromList( uint iUID, List<Unit> objList )
        {
            if( null != objList )
            {
                foreach( var iter in objList )
                {
                    if( iter.m_nUID == iUID )
                    {
                        return iter;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first unit of the given type, so with several of that type the earliest in
        /// the list wins.
        /// </summary>
        private Unit GetUnitFromList( UNIT_TYPE type, List<BaseObj> objList )
        {
            if( null != objList )
            {
                foreach( Unit iter in objList )
                {
                    if( iter.m_nType == type )
                    {
                        return iter;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Appends matching units to aUnit and always returns success, even for a null list or no
        /// matches, unlike GetUnitListFromObjlist.
        /// </summary>
        private RET_TYPE GetUnitListFromList( ref List<Unit> aUnit, UNIT_TYPE type, List<BaseObj> objList )
        {
            if( null != objList )
            {
                foreach( Unit unit in objList )
                {
                    if( unit.m_nType == type )
                    {
                        aUnit.Add( unit );
                    }
                }
            }

            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// Looks only at ADMINISTRATOR_GROUP units in the object list, matching the name exactly
        /// and case-sensitively. The first match is returned as a User, or null when there is no
        /// match or the match is not a User.
        /// </summary>
        private User GetUserGroupWithNameFromObjlist( string name )
        {
            List<Unit> Units = new List<Unit>();
            GetUnitListFromObjlist( ref Units, UNIT_TYPE.ADMINISTRATOR_GROUP );

            foreach( Unit item in Units )
            {
                if( item.m_strName == name )
                {
                    return item as User;
                }
            }

            return null;
        }
        
        #endregion
    }
}
