/*
 * Handles record, storage and device events for the system manager, and moves requests and events
 * between the remote manager and the client manager. Event handlers look units up in the shared
 * object list by UID and change their status flags, record-disk and write-bandwidth fields; some
 * of them hold lockObjList while doing so. SaveLog turns an event into a Log entry, and for disk
 * and time-set events it replaces the event's payload with that Log, so whatever is sent with that
 * event afterwards carries it. Outgoing requests are stamped through PushRequestor, and replies
 * are routed back with PopRequestor. Scans of the Windows System event log report recent disk
 * errors and replay boot, shutdown and license entries to clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;

using CommonUtil;
using System.Management;

using PipLibrary;

namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        /// <summary>
        /// Replaces the RAID drive group list of the local storage server with the event's payload
        /// and writes the result back through UpdateUnitToObjlist. Returns FAIL if there is no
        /// local storage server or the write-back fails.
        /// </summary>
        private RET_TYPE OnEventRaidStatusInfo(EventObj evtObj)
        {
            StorageServer storageServer = GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
            if (storageServer == null)
            {
                return RET_TYPE.FAIL;
            }

            // The list is rebuilt on the value returned by Copy, and that value is what gets
            // stored back. The list is created when it is null and cleared otherwise, so the
            // event's items become its whole content.
            StorageServer storageCopy = storageServer.Copy();
            if (storageCopy.m_lstRaidDriveGroupInfo == null)
            {
                storageCopy.m_lstRaidDriveGroupInfo = new List<RaidDriveGroupInfo>();
            }
            else
            {
                storageCopy.m_lstRaidDriveGroupInfo.Clear();
            }

            foreach (BaseObj baseObj in evtObj.m_lstData)
            {
                // Every payload item must be a RaidDriveGroupInfo; any other type throws
                // InvalidCastException here, and the stored unit is then left unchanged.
                RaidDriveGroupInfo raidInfo = (RaidDriveGroupInfo)baseObj;
                storageCopy.m_lstRaidDriveGroupInfo.Add(raidInfo);
            }

            if (UpdateUnitToObjlist(storageCopy) != RET_TYPE.OK)
            {
                return RET_TYPE.FAIL;
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Reacts to a codec-change event only for devices where IsIPCam2 or IsONVIF is true. It
        /// asks ConnectToDevice to reconnect the device. Any other unit, or an unknown UID, is
        /// ignored, and the result is always OK.
        /// </summary>
        private RET_TYPE OnEventCodecReconnect(EventObj evtObj)
        {
            Device device = GetUnitFromObjlist(evtObj.m_nUID) as Device;
            if (device != null && (device.IsIPCam2() || device.IsONVIF()))
            {
                // The request is a SET with DEVICE_RECONNECT that carries the device itself. It
                // takes a fresh sequence ID from the manager and uses the device's parent PID as
                // the storage UID. The return value of ConnectToDevice is not checked.
                RequestObj reqObj = new RequestObj();
                reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
                reqObj.m_nCommand = REQ_TYPE.SET;
                reqObj.m_nSubCommand = SUB_REQ_TYPE.DEVICE_RECONNECT;
                reqObj.m_nStorageUID = device.m_nParentPID;
                reqObj.m_lstData.Add(device);

                OutputDebugString(5, null, string.Format("@@@@@ DEVICE_RECONNECT Codec Changed Event Device[{0}] $$$$$$", device.m_strName));

                ConnectToDevice(reqObj);
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Accepts device events without acting on them and always returns OK.
        /// </summary>
        private RET_TYPE OnEventDevice(EventObj evtObj)
        {
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Sends start-success and stop-success events to OnEventRecordStartStop and start-fail
        /// events to OnEventRecordFail. Other record commands are ignored. The handlers' results
        /// are discarded, so this always returns OK.
        /// </summary>
        private RET_TYPE OnEventRecord(EventObj evtObj)
        {
            if (evtObj.m_nCommand == EVENT_TYPE.RECORD_START_SUCCESS || evtObj.m_nCommand == EVENT_TYPE.RECORD_STOP_SUCCESS)
            {
                OnEventRecordStartStop(evtObj);
            }
            else if (evtObj.m_nCommand == EVENT_TYPE.RECORD_START_FAIL)
            {
                OnEventRecordFail(evtObj);
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Keeps the unit's recording status flags in step with the RECORD_TYPE bits in m_nParam,
        /// under lockObjList. Start adds flags and stop removes them. For example, a start with
        /// m_nParam = MOTION|CONTI sets RECORD_MOT and RECORD_CONT. An unknown UID changes nothing
        /// and still returns OK.
        /// </summary>
        private RET_TYPE OnEventRecordStartStop(EventObj evtObj)
        {
            Unit unit;
            lock (lockObjList)
            {
                unit = GetUnitFromObjlist(evtObj.m_nUID);
                if (unit != null)
                {
                    if (evtObj.m_nCommand == EVENT_TYPE.RECORD_START_SUCCESS)
                    {
                        // Each RECORD_TYPE bit is tested on its own, so one event can carry
                        // several recording kinds at once.
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.MOTION) == (uint)RECORD_TYPE.MOTION)
                            unit.AddUnitStatus((uint)UNIT_STATUS.RECORD_MOT);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.LPD) == (uint)RECORD_TYPE.LPD)
                            unit.AddUnitStatus((uint)UNIT_STATUS.RECORD_LPD);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.SENSOR) == (uint)RECORD_TYPE.SENSOR)
                            unit.AddUnitStatus((uint)UNIT_STATUS.RECORD_SEN);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.CONTI) == (uint)RECORD_TYPE.CONTI)
                            unit.AddUnitStatus((uint)UNIT_STATUS.RECORD_CONT);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.MANUAL) == (uint)RECORD_TYPE.MANUAL)
                            unit.AddUnitStatus((uint)UNIT_STATUS.RECORD_MAN);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.PRE_ALARM) == (uint)RECORD_TYPE.PRE_ALARM)
                            unit.AddUnitStatus((uint)UNIT_STATUS.RECORD_PRE_ALARM);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.LOWLUX_ANALYZER) == (uint)RECORD_TYPE.LOWLUX_ANALYZER)
                            unit.AddUnitStatus((uint)UNIT_STATUS.RECORD_LOWLUX_ANALYZER);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.LOSS_ANALYZER) == (uint)RECORD_TYPE.LOSS_ANALYZER)
                            unit.AddUnitStatus((uint)UNIT_STATUS.RECORD_LOSS_ANALYZER);

                        ((Camera)unit).m_Record.m_CurrRecDisk = (DRIVE_INDEX)evtObj.m_nParam2;
                        ((Camera)unit).m_Record.m_nCurrRecDiskWriteBandwidth = GetDiskWriteBandwidth(((Camera)unit).m_Record.m_CurrRecDisk);

                        ((Camera)unit).SetRecordFailStatus(RECORD_SUB_FAIL.NONE);

                    }   // if (evtObj.m_nCommand == EVENT_TYPE.RECORD_START_SUCCESS) {
                    else if (evtObj.m_nCommand == EVENT_TYPE.RECORD_STOP_SUCCESS)
                    {
                        // Stop removes only the bits named in the event, so other recording kinds
                        // that are still active keep their flags.
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.MOTION) == (uint)RECORD_TYPE.MOTION)
                            unit.SubtractUnitStatus((uint)UNIT_STATUS.RECORD_MOT);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.LPD) == (uint)RECORD_TYPE.LPD)
                            unit.SubtractUnitStatus((uint)UNIT_STATUS.RECORD_LPD);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.SENSOR) == (uint)RECORD_TYPE.SENSOR)
                            unit.SubtractUnitStatus((uint)UNIT_STATUS.RECORD_SEN);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.CONTI) == (uint)RECORD_TYPE.CONTI)
                            unit.SubtractUnitStatus((uint)UNIT_STATUS.RECORD_CONT);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.MANUAL) == (uint)RECORD_TYPE.MANUAL)
                            unit.SubtractUnitStatus((uint)UNIT_STATUS.RECORD_MAN);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.PRE_ALARM) == (uint)RECORD_TYPE.PRE_ALARM)
                            unit.SubtractUnitStatus((uint)UNIT_STATUS.RECORD_PRE_ALARM);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.LOWLUX_ANALYZER) == (uint)RECORD_TYPE.LOWLUX_ANALYZER)
                            unit.SubtractUnitStatus((uint)UNIT_STATUS.RECORD_LOWLUX_ANALYZER);
                        if ((evtObj.m_nParam & (uint)RECORD_TYPE.LOSS_ANALYZER) == (uint)RECORD_TYPE.LOSS_ANALYZER)
                            unit.SubtractUnitStatus((uint)UNIT_STATUS.RECORD_LOSS_ANALYZER);

                        // Bandwidth drops to 0 only when no recording flag remains. For example,
                        // stopping MOTION while RECORD_CONT is still set leaves the bandwidth as
                        // it was.
                        if ((unit.m_nStatus & (uint)UNIT_STATUS.RECORD_MOT) != (uint)UNIT_STATUS.RECORD_MOT &&
                           (unit.m_nStatus & (uint)UNIT_STATUS.RECORD_LPD) != (uint)UNIT_STATUS.RECORD_LPD &&
                           (unit.m_nStatus & (uint)UNIT_STATUS.RECORD_SEN) != (uint)UNIT_STATUS.RECORD_SEN &&
                           (unit.m_nStatus & (uint)UNIT_STATUS.RECORD_CONT) != (uint)UNIT_STATUS.RECORD_CONT &&
                           (unit.m_nStatus & (uint)UNIT_STATUS.RECORD_MAN) != (uint)UNIT_STATUS.RECORD_MAN &&
                           (unit.m_nStatus & (uint)UNIT_STATUS.RECORD_PRE_ALARM) != (uint)UNIT_STATUS.RECORD_PRE_ALARM &&
                           (unit.m_nStatus & (uint)UNIT_STATUS.RECORD_LOWLUX_ANALYZER) != (uint)UNIT_STATUS.RECORD_LOWLUX_ANALYZER &&
                           (unit.m_nStatus & (uint)UNIT_STATUS.RECORD_LOSS_ANALYZER) != (uint)UNIT_STATUS.RECORD_LOSS_ANALYZER)
                        {
                            ((Camera)unit).m_Record.m_nCurrRecDiskWriteBandwidth = 0;
                        }
                    }
                }
            }

            return RET_TYPE.OK;
        }

        /// <summary>
        /// Stores the fail reason from m_nParam, read as a RECORD_SUB_FAIL, on the camera under
        /// lockObjList. Units that are not of type CAMERA, and unknown UIDs, are skipped, and the
        /// result is always OK.
        /// </summary>
        private RET_TYPE OnEventRecordFail(EventObj evtObj)
        {
            Unit unit;
            lock (lockObjList)
            {
                unit = GetUnitFromObjlist(evtObj.m_nUID);
                if (unit != null && unit.m_nType == UNIT_TYPE.CAMERA)
                {
                    ((Camera)unit).SetRecordFailStatus((RECORD_SUB_FAIL)evtObj.m_nParam);
                }
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Applies a record-disk change reported by m_nParam to the camera, recomputes its write
        /// bandwidth and sends a CAMERA_CONFIG_CHANGED event with sub type CAMERA_RECORD_DISK. It
        /// does not take lockObjList. It returns FAIL only when that send fails.
        /// </summary>
        private RET_TYPE OnEventCameraRecordDisk(EventObj evtObj)
        {
            Camera cameraObj = GetUnitFromObjlist(evtObj.m_nUID) as Camera;
            if (cameraObj != null)
            {
                cameraObj.m_Record.m_CurrRecDisk = (DRIVE_INDEX)evtObj.m_nParam;
                OutputDebugString(5, "OnEventCameraRecordDisk", 
                    string.Format("evt cmd[{0}] name[{1}] currDisk[{2}]", evtObj.m_nCommand, cameraObj.m_strName, cameraObj.m_Record.m_CurrRecDisk));
                // Bitwise subset test: if the reported disk has any bit outside the configured
                // m_RecDisk, the configured value is used instead. For example, RecDisk 0b0011
                // with current 0b0100 gives 0 & ... = 0, which is not 0b0100, so current becomes
                // 0b0011.
                if( (cameraObj.m_Record.m_RecDisk & cameraObj.m_Record.m_CurrRecDisk) != cameraObj.m_Record.m_CurrRecDisk)
                {
                    OutputDebugString(5, null, string.Format("#####2 DISK_CHANGED EVENT Camera[{0}] RecDisk[{1}] CurrDisk[{2}] oh! #####", cameraObj.m_strName, cameraObj.m_Record.m_RecDisk, cameraObj.m_Record.m_CurrRecDisk));
                    cameraObj.m_Record.m_CurrRecDisk = cameraObj.m_Record.m_RecDisk;
                }

                // The bandwidth is computed after the possible reset, so it always matches the
                // disk that is finally stored.
                cameraObj.m_Record.m_nCurrRecDiskWriteBandwidth = GetDiskWriteBandwidth(cameraObj.m_Record.m_CurrRecDisk);

                // m_nEventType is set on the camera object before it is sent as the event's
                // subject.
                cameraObj.m_nEventType = EVENT_TYPE.CAMERA_CONFIG_CHANGED;
                if (SendObjectEvent(cameraObj, EVENT_TYPE.CAMERA_CONFIG_CHANGED, 0, SUB_EVENT_TYPE.CAMERA_RECORD_DISK) != RET_TYPE.OK)
                {
                    return RET_TYPE.FAIL;
                }
            }

            return RET_TYPE.OK;
        }

        /// <summary>
        /// Checks the local Windows System event log for disk trouble in the last five minutes. It
        /// returns OK when a matching entry is found, and FAIL when none is found or reading the
        /// log throws.
        /// </summary>
        private RET_TYPE OnDiskFailWithEvent(EventObj evtObj)
        {
            try{
                EventLog eventLog = new EventLog("System", Environment.MachineName);

                // The five-minute cut-off is taken once, from the local clock, before the scan
                // starts.
                DateTime start_time = DateTime.Now.AddMinutes(-5);
                int searchId;

                // Scans from the highest index downward, treating higher indices as newer, so the
                // first entry older than the cut-off ends the search.
                using (eventLog)
                for(searchId=eventLog.Entries.Count - 1; searchId >= 0; searchId--)
                {
                    // log time이 5분전이면 검색 중지
                    EventLogEntry eventLogEntry = eventLog.Entries[searchId];

                    if (eventLogEntry.TimeGenerated < start_time)
                        break;

                    // Source가 Disk 또는 Ntfs이고, type이 ERROR or WARNNIG or FAILURE_AUDIT이면 true
                    if ((eventLogEntry.Source.Equals("Disk", StringComparison.OrdinalIgnoreCase) ||
                        eventLogEntry.Source.Equals("Ntfs", StringComparison.OrdinalIgnoreCase)) &&
                        (eventLogEntry.EntryType == EventLogEntryType.Error ||
                        eventLogEntry.EntryType == EventLogEntryType.Warning ||
                        eventLogEntry.EntryType == EventLogEntryType.FailureAudit))
                    {
                        // A match is an entry from source Disk or Ntfs, compared without regard to
                        // case, whose type is Error, Warning or FailureAudit. Information entries
                        // from these sources do not count.
                        return RET_TYPE.OK;
                    }

                    // id가 26이면 true
                    if (eventLogEntry.Source.Equals("Application Popup", StringComparison.OrdinalIgnoreCase) &&
                        eventLogEntry.EventID == 26)
                    {
                        return RET_TYPE.OK;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from opening or reading the log is written to debug output and
                // ends in FAIL, the same result as finding nothing.
                NVRUtil.OutputDebugString(2, this, string.Format("OnDiskFailWithEvent() - eventLog checking is failed   - {0}", e.ToString()));
            }
            return RET_TYPE.FAIL;
        }

        /// <summary>
        /// Maps an event to a LOG_TYPE and inserts a Log stamped with the event time. Events with
        /// no mapping return without logging.
        /// </summary>
        private void SaveLog(EventObj evtObj)
        {
            LOG_TYPE nLogType = LOG_TYPE.NONE;

            switch (evtObj.m_nCommand)
            {
                case EVENT_TYPE.LOGIN:
                    nLogType = LOG_TYPE.LOGIN;
                    break;
                case EVENT_TYPE.LOGIN_FAIL:
                    nLogType = LOG_TYPE.LOGIN_FAIL;
                    break;
                case EVENT_TYPE.LOGOUT:
                    nLogType = LOG_TYPE.LOGOUT;
                    break;
                case EVENT_TYPE.TIME_SET:
                    nLogType = LOG_TYPE.TIME_SET;
                    break;
                case EVENT_TYPE.RECORD_START_SUCCESS:
                    // A start is logged only when the CONTI bit is set or the start came from an
                    // event rule, and CONTI wins when both apply. For example, MOTION|CONTI gives
                    // RECORD_START_CONTI, while MOTION alone without the event-rule sub command is
                    // not logged.
                    if ((evtObj.m_nParam & (uint)RECORD_TYPE.CONTI) == (uint)RECORD_TYPE.CONTI)
                    {
                        nLogType = LOG_TYPE.RECORD_START_CONTI;
                    }
                    else if (evtObj.m_nSubCommand == SUB_EVENT_TYPE.RECORD_BY_EVENT_RULE)	// using event rule.
                    {
                        nLogType = LOG_TYPE.RECORD_START_EVENT_RULE;
                    }
                    else
                        return;
                    break;
                case EVENT_TYPE.RECORD_STOP_SUCCESS:
                    if ((evtObj.m_nParam & (uint)RECORD_TYPE.CONTI) == (uint)RECORD_TYPE.CONTI)
                    {
                        nLogType = LOG_TYPE.RECORD_STOP_CONTI;
                    }
                    else if (evtObj.m_nSubCommand == SUB_EVENT_TYPE.RECORD_BY_EVENT_RULE)	// using event rule.
                    {
                        nLogType = LOG_TYPE.RECORD_STOP_EVENT_RULE;
                    }
                    else
                        return;
                    break;
                case EVENT_TYPE.RECORD_START_FAIL:
                    // A failed start is always logged, as the event-rule variant or the plain one.
                    if (evtObj.m_nSubCommand == SUB_EVENT_TYPE.RECORD_BY_EVENT_RULE)	// using event rule.
                        nLogType = LOG_TYPE.RECORD_START_FAIL_EVENT_RULE;
                    else
                        nLogType = LOG_TYPE.RECORD_START_FAIL;
                    break;
                case EVENT_TYPE.RECORD_START_BY_EVENT_RULE:
                    nLogType = LOG_TYPE.RECORD_START_EVENT_RULE;
                    break;
                case EVENT_TYPE.RECORD_STOP_BY_EVENT_RULE:
                    nLogType = LOG_TYPE.RECORD_STOP_EVENT_RULE;
                    break;
                case EVENT_TYPE.RECORD_FAIL_BY_EVENT_RULE:
                    nLogType = LOG_TYPE.RECORD_START_FAIL_EVENT_RULE;
                    break;
                case EVENT_TYPE.STORAGE_DISK_FAIL:
                    nLogType = LOG_TYPE.DISK_FAIL;
                    break;
                case EVENT_TYPE.STORAGE_DISK_READ_ERROR:
                    nLogType = LOG_TYPE.DISK_READ_ERROR;
                    break;
                // Write errors and fail-reason changes share the DISK_FAIL log type with plain
                // disk failures.
                case EVENT_TYPE.STORAGE_DISK_WRITE_ERROR:
                    nLogType = LOG_TYPE.DISK_FAIL;
                    break;
                case EVENT_TYPE.STORAGE_DISK_FAIL_REASON_CHANGED:
                    nLogType = LOG_TYPE.DISK_FAIL;
                    break;
                case EVENT_TYPE.STORAGE_RAID_OPERATOR_CREATE:
                case EVENT_TYPE.STORAGE_RAID_OPERATOR_DELETE:
                case EVENT_TYPE.STORAGE_RAID_OPERATOR_MODIFY:
                    nLogType = LOG_TYPE.RAID_CONFIG_CHANGED;
                    break;
                case EVENT_TYPE.STORAGE_CONFIG_CHANGED:
                    nLogType = LOG_TYPE.STORAGE_CONFIG;
                    break;

                case EVENT_TYPE.TIME_SET_NTP:
                case EVENT_TYPE.TIME_SET_MANUAL:
                case EVENT_TYPE.TIME_SET_BUILT_IN_NTP:
                    nLogType = LOG_TYPE.TIME_SET_CHANGED;
                    break;

                default:
                    return;
            }
            Log logObj = new Log();
            logObj.m_nType = nLogType;
            logObj.m_nTime = evtObj.m_tEvent;

            switch (nLogType)
            {
                // For event-rule and disk log types the event object itself is passed to InsertLog
                // as the subject, in place of a unit.
                case LOG_TYPE.RECORD_START_EVENT_RULE:
                case LOG_TYPE.RECORD_STOP_EVENT_RULE:
                case LOG_TYPE.RECORD_START_FAIL_EVENT_RULE:
                case LOG_TYPE.DISK_FAIL:
                case LOG_TYPE.DISK_READ_ERROR:
                    InsertLog(logObj, evtObj, evtObj.m_nParam);
                    break;

                // 이벤트 오브젝트에서 uid를 확인하여 Unit을 가지고 옴.
                // 가지고 올 Unit이 있으면 Log를 쌓음.
                default:
                    // For other types the unit is looked up by UID. UID 0 logs with a null
                    // subject, while a nonzero UID that is not in the object list skips the log
                    // entirely.
                    if (evtObj.m_nUID > 0)
                    {
                        Unit unitObjParam = GetUnitFromObjlist(evtObj.m_nUID);
                        if (unitObjParam != null)
                        {
                            InsertLog(logObj, unitObjParam, evtObj.m_nParam);                          
                        }
                    }
                    else
                        InsertLog(logObj, null, evtObj.m_nParam);
                    break;
            }

            // Client에게 이벤트를 push하기 위해 추가.
            if (evtObj.m_nCommand == EVENT_TYPE.STORAGE_DISK_FAIL ||
                evtObj.m_nCommand == EVENT_TYPE.STORAGE_DISK_READ_ERROR ||
                evtObj.m_nCommand == EVENT_TYPE.STORAGE_DISK_FAIL_REASON_CHANGED ||
                evtObj.m_nCommand == EVENT_TYPE.TIME_SET_NTP ||
                evtObj.m_nCommand == EVENT_TYPE.TIME_SET_MANUAL ||
                evtObj.m_nCommand == EVENT_TYPE.TIME_SET_BUILT_IN_NTP)
            {
                evtObj.m_lstData.Clear();
                evtObj.m_lstData.Add(logObj);
            }
        }

        /// <summary>
        /// Stamps the request with this manager's type and a new sequence ID through PushRequestor
        /// before passing it to the remote manager. ResponseToRequestor later pops that stamp to
        /// route the reply. Any result other than OK from Request becomes FAIL.
        /// </summary>
        private RET_TYPE RequestToRemoting(RequestObj reqObj)
        {
            // Request의 출발지를 추가.
            RET_TYPE res = RET_TYPE.OK;
            reqObj.PushRequestor(m_MstrSysManager.ManType, m_MstrSysManager.GetNextSeqID());
            if (m_IRemoteMan.Request(reqObj) != (int)RET_TYPE.OK)
            {
                res = RET_TYPE.FAIL;
            }

            return res;
        }

        /// <summary>
        /// Routes a reply to the manager that PopRequestor names. A negative pop result means there
        /// is no requestor to answer, and the result is OK with nothing sent.
        /// </summary>
        private RET_TYPE ResponseToRequestor(RequestObj reqObj)
        {
            MAN_TYPE net_man_type = MAN_TYPE.NONE;
            uint net_man_pid = 0;

            // Reuqest의 출발지에 맞게 return
            if (reqObj.PopRequestor(ref net_man_type, ref net_man_pid) > -1)
            {
                switch (net_man_type)
                {
                    // Only the client manager is handled; any other requestor type gives FAIL, and
                    // so does OnResponse returning -1.
                    case MAN_TYPE.CM:	// Response to ClientManager.
                        if (m_IClientMan.OnResponse(reqObj) == -1)
                        {
                            return RET_TYPE.FAIL;
                        }
                        break;
                    default:
                        return RET_TYPE.FAIL;
                }
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// Runs CheckEventCameraStatus first, so the payload carries corrected connection flags
        /// before the client manager pushes it.
        /// </summary>
        private RET_TYPE EventToClient(EventObj eventObj)
        {
            CheckEventCameraStatus(eventObj);

            if (m_IClientMan.OnEvent(eventObj) != (int)RET_TYPE.OK)  // push event to clinet.
            {
                return RET_TYPE.FAIL;
            }
            return RET_TYPE.OK;
        }

        /// <summary>
        /// For each camera unit in the payload whose parent is connected and is not a DEVICE, sets
        /// IS_CONN when the camera lacks it but m_bVideoOn is 1. The flag is set on the payload
        /// object and also on the unit stored under the same UID. Always returns OK.
        /// </summary>
        private RET_TYPE CheckEventCameraStatus(EventObj eventObj)
        {
            for (int count = 0; count < eventObj.m_lstData.Count; count++)
            {
                BaseObj baseObj = eventObj.m_lstData[count];
                if (baseObj.m_nBaseType == BASE_OBJ_TYPE.UNIT)
                {
                    Unit unit = baseObj as Unit;
                    if (unit != null && unit.m_nType == UNIT_TYPE.CAMERA)
                    {
                        Unit parentUnit = GetParentPFromObjlist(unit.m_nUID);

                        if (parentUnit != null && 
                            parentUnit.m_nType != UNIT_TYPE.DEVICE && 
                            (parentUnit.m_nStatus & (uint)UNIT_STATUS.IS_CONN) == (uint)UNIT_STATUS.IS_CONN)
                        {
                            Camera camera = unit as Camera;

                            if (camera != null && (camera.m_nStatus & (uint)UNIT_STATUS.IS_CONN) != (uint)UNIT_STATUS.IS_CONN && camera.m_bVideoOn == 1)
                            {
                                camera.AddUnitStatus((uint)UNIT_STATUS.IS_CONN);
                                // Both objects are changed: the payload object may be a separate
                                // instance from the one kept in the object list.
                                Unit statusUnit = GetUnitFromObjlist(camera.m_nUID);
                                if (statusUnit != null)
                                {
                                    statusUnit.AddUnitStatus((uint)UNIT_STATUS.IS_CONN);
                                    OutputDebugString(5, null, string.Format("%%%%% Warning!!!!! EventToClient CMD[{0}] Device[{1}] %%%%%", eventObj.m_nCommand, camera.m_strName));
                                }
                            }
                        }
                    }
                }
            }
            return RET_TYPE.OK;
        }

        private RET_TYPE ClientConnectionInfo(RequestObj reqObj)
        {
            MasterServer masterServerObj = GetMasterServerFromObjlist();
            if (masterServerObj != null)
            {
                reqObj.m_lstData.Add(masterServerObj);
                return RET_TYPE.OK;
            }
            return RET_TYPE.FAIL;
        }

        /// <summary>
        /// Replays Windows System log entries written since the last boot marker to clients as
        /// events. The scan runs newest to oldest and stops at the Recording Server BOOT_SUCCEED
        /// entry. The collected events are then reversed into oldest-first order and sent one at a
        /// time.
        /// </summary>
        private void CheckWindowsEventToClient()
        {
            try
            {
				// Only the newest Kernel-Power entry with ID 109 or 41 is considered. Once either
				// has been seen, later, older Kernel-Power entries are ignored, and only ID 41
				// produces an event.
				bool bCheckPower = false;
                List<EventObj> lstEventObj = new List<EventObj>();
                EventLog eventLog = new EventLog("System", System.Environment.MachineName);
                using (eventLog)
                for (int i = eventLog.Entries.Count - 1; i >= 0; i--)
                {
                    // Errors are caught per entry, so one unreadable entry is written to debug
                    // output and the scan moves on to the next index.
                    try
                    {
                        EventLogEntry logEntry = eventLog.Entries[i];
                        if (logEntry.Source.Equals("Recording Server") && logEntry.EventID == (int)EVENT_ID_MEDIA_SERVER.BOOT_SUCCEED)
                        {
                            break;
                        }

                        if (!bCheckPower && logEntry.Source.Contains("Kernel-Power"))
                        {
                            if (logEntry.EventID == 109)
                            {
                                bCheckPower = true;
                            }
                            else if (logEntry.EventID == 41)	// #define UNEXPECTED_SHUTDOWN_102  0x0029
                            {
                                EventObj eventObj = new EventObj();
                                eventObj.m_nCommand = EVENT_TYPE.SERVICE_BOOT_UNEXPECTED_SHUTDOWN;
                                eventObj.m_tEvent = logEntry.TimeGenerated;
                                lstEventObj.Add(eventObj);
                                bCheckPower = true;
                            }
                        }

                        // Recording Server entry IDs 1, MEDIA_SERVICE_STOP, 11 and 12 become
                        // boot-start, boot-stop, expiring-license and license-limit events. Each
                        // carries the entry's time.
                        if (logEntry.Source.Equals("Recording Server"))
                        {
                            if (logEntry.EventID == 1)
                            {
                                EventObj oEventObj = new EventObj();
                                oEventObj.m_nCommand = EVENT_TYPE.SERVICE_BOOT_START;
                                oEventObj.m_tEvent = logEntry.TimeGenerated;
                                lstEventObj.Add(oEventObj);
                            }
                            else if (logEntry.EventID == (int)EVENT_ID_MEDIA_SERVER.MEDIA_SERVICE_STOP)
                            {
                                EventObj oEventObj = new EventObj();
                                oEventObj.m_nCommand = EVENT_TYPE.SERVICE_BOOT_STOP;
                                oEventObj.m_tEvent = logEntry.TimeGenerated;
                                lstEventObj.Add(oEventObj);
                            }
                            else if (logEntry.EventID == 11)
                            {
                                EventObj oEventObj = new EventObj();
                                oEventObj.m_nCommand = EVENT_TYPE.SERVICE_EXPIRING_LICENSE;
                                oEventObj.m_tEvent = logEntry.TimeGenerated;
                                lstEventObj.Add(oEventObj);
                            }
                            else if (logEntry.EventID == 12)
                            {
                                EventObj oEventObj = new EventObj();
                                oEventObj.m_nCommand = EVENT_TYPE.SERVICE_LIMIT_LICENSE;
                                oEventObj.m_tEvent = logEntry.TimeGenerated;
                                lstEventObj.Add(oEventObj);
                            }
                        }
                    }
                    catch (Exception eex)
                    {
                        NVRUtil.OutputDebugString("CheckWindowsEventToClient() EXCEPTION - " + eex.ToString());
                    }
                }

                // Called with the same BOOT_SUCCEED ID that the scan stops at, before the
                // collected events are sent.
                Utility.WriteWindowEventLog(EVENT_ID_MEDIA_SERVER.BOOT_SUCCEED);
                // The events were gathered newest first, so reversing them makes clients receive
                // them in the order they happened.
                lstEventObj.Reverse();
                foreach (EventObj oEventObj in lstEventObj)
                {
                    NVRUtil.OutputDebugString("$$$$$ send evt  command[" + oEventObj.m_nCommand +"] event_time[" + oEventObj.m_tEvent.ToString() + "] $$$$$");
                    EventToClient(oEventObj);
                    // The pause of 500 ms between sends spaces the events apart, and each send's
                    // result is ignored.
                    System.Threading.Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                NVRUtil.OutputDebugString("CheckWindowsEventToClient() EXCEPTION - " + ex.ToString());
            }
        }

        /// <summary>
        /// Completion callback for an asynchronously invoked Action. AsyncState must hold that
        /// Action, and EndInvoke finishes the call and rethrows any exception it raised. A null
        /// result or a state that is not an Action is ignored silently.
        /// </summary>
        private void CallBackCheckWindowsEvent(IAsyncResult ar)
        {
            if (ar == null)
                return;

            Action task = ar.AsyncState as Action;
            if (task == null)
                return;

            task.EndInvoke(ar);
        }

        /// <summary>
        /// Decides whether the session that sent the request may run it. Sessions that are not in
        /// m_dicLoginlist are allowed, and a user counts as admin only when m_nFuncPermission
        /// equals the admin permission value.
        /// </summary>
        private bool IsHavePermission(RequestObj reqObj)
        {
            User loginUser = null;
            bool isAdmin = false;
            if (m_dicLoginlist.ContainsKey((uint)reqObj.m_lSessionID))
            {
                loginUser = m_dicLoginlist[(uint)reqObj.m_lSessionID];
                if (loginUser.m_nFuncPermission == User.GetAdminPermission())
                    isAdmin = true;
            }

            if (loginUser == null)
            {
                return true;
            }

            //check permission
            if (reqObj.m_nCommand == REQ_TYPE.GET)
            {
                // These two GET sub commands are open to every logged-in user and are checked
                // before the admin-only rule below, which would otherwise cover all GETs.
                switch (reqObj.m_nSubCommand)
                {
                    case SUB_REQ_TYPE.VW_CAMERA_LICENSE:
                    case SUB_REQ_TYPE.USER_CHECK_ID:
                        return true;
                }
            }

            // The listed commands need admin rights. Any command not listed is allowed for every
            // logged-in user.
            switch (reqObj.m_nCommand)
            {
                case REQ_TYPE.ADD:
                case REQ_TYPE.DELETE:
                case REQ_TYPE.GET:
                case REQ_TYPE.AUTHORIZE:
                case REQ_TYPE.REBOOT:
                case REQ_TYPE.PROPERTY:
                case REQ_TYPE.SYSTEM_SHUTDOWN:
                case REQ_TYPE.SYSTEM_REBOOT:
                case REQ_TYPE.REMOTE_SYSTEM_CMD:
                    return isAdmin;
            }
            
            return true;
        }

        /// <summary>
        /// Drops every login entry whose session ID is not in the SessionInfo list sent by the
        /// client. For example, with stored keys 3, 5 and 8 and a list of [5], keys 3 and 8 are
        /// removed. A first payload item that is not a SessionInfo gives INVAL_FORMAT and FAIL.
        /// </summary>
        private RET_TYPE ClientLoginSession(ref RequestObj reqObj)
        {
            SessionInfo iSession = reqObj.m_lstData[0] as SessionInfo;
            if (iSession == null)
            {
                reqObj.m_nResCode = RES_CODE.INVAL_FORMAT;
                return RET_TYPE.FAIL;
            }

            //Remove old one
            List<uint> removeKeys = new List<uint>();
            // The keys are copied into a list first, because removing entries from a Dictionary
            // while enumerating its Keys throws InvalidOperationException.
            foreach (uint key in m_dicLoginlist.Keys)
            {
                removeKeys.Add(key);
            }
            
            bool isExist = false;
            
            for (int i = removeKeys.Count - 1; i >= 0; i--)
            {
                foreach (uint retainSessionID in iSession.m_lstSessionID)
                {
                    if (retainSessionID == removeKeys[i])
                    {
                        isExist = true;
                        break;
                    }
                }
                if (!isExist)
                {
                    m_dicLoginlist.Remove(removeKeys[i]);
                }
                // The match flag is reset for every key, so one retained key does not keep the
                // keys checked after it.
                isExist = false;
            }
            return RET_TYPE.OK;
        }
    }
}
