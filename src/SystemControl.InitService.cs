using System;
using System.Collections.Generic;
using System.Threading;

using CommonLib;
using CommonLib.Units;
using CommonLib.Control;

using DllMstrSysMan.Network;

namespace DllMstrSysMan
{
    internal partial class SystemControl
    {
        private const int HEARTBEAT_PERIOD = 5 * 1000;
        private const int RECORD_DELETE_DUE = 60 * 1000;
        private const int RECORD_DELETE_PERIOD = 60 * 60 * 1000;
        private const int TIME_CHANGE_PERIOD = 5 * 1000;
        // A wall-clock jump larger than this, against the tick count, counts as a time change.
        private const int TIME_CHANGE_TOLERANCE = 5 * 1000;

        private SystemInfo _SystemInfo = new SystemInfo();
        private int m_nOldTick;

        #region InitService
        /// <summary>
        /// Start: DB and object list, then bStartService (events pass from here on), licence,
        /// local storage, auto search. A refused licence does not stop the start: login answers
        /// ERR_INVALID_LICENSE until a LICENSE_VALID event arrives.
        /// </summary>
        public RET_TYPE InitService()
        {
            lock (lockSysMan)
            {
                StartRequestWaitThread();
                // The NIC list is read first, so the steps below can use it.
                InitSystemNICInfo();
                SetSrvStartTime();

                if (InitMasterServerDB() != RET_TYPE.RET_SUCCESS)
                {
                    OutputDebugString(1, "InitService", "Start MasterService - Step :: InitMasterServerDB Fail!!", null);
                    return RET_TYPE.RET_ERROR;
                }

                // Garbage rows go before the list is loaded, so the list never holds them.
                if (DeleteGarbageStorage() != RET_TYPE.RET_SUCCESS)
                {
                    OutputDebugString(1, "InitService", "Start MasterService - Step :: DeleteGarbageStorage Fail!!", null);
                    return RET_TYPE.RET_ERROR;
                }

                if (InitObjList() != RET_TYPE.RET_SUCCESS)
                {
                    OutputDebugString(1, "InitService", "Start MasterService - Step :: InitObjList Fail!!", null);
                    return RET_TYPE.RET_ERROR;
                }

                InitUnitStatus();
                InitClientInfo();

                bStartService = true;

                // The channel is read even when the licence manager refuses (CheckLicense).
                int nChannel = 0;
                if (CheckLicense(ref nChannel) != RET_TYPE.SUCCESS)
                {
                    OutputDebugString(1, "InitService", string.Format("Start MasterService - Step :: CheckLicense Fail, licence stays invalid channel[{0}]", nChannel), null);
                }
                RemoveDayAdjustByLicense(nChannel);

                if (GetUnitFromObjlist(DEF_NETWORK.LOCAL_STORAGE_UID) is StorageServer)
                {
                    if (ConnectToStorages() != RET_TYPE.SUCCESS)
                    {
                        OutputDebugString(1, "InitService", "Start MasterService - Step :: ConnectToStorages Fail!!", null);
                        return RET_TYPE.RET_ERROR;
                    }

                    // A new local storage starts the timers in OnCreateStorage; an
                    // existing one starts them here.
                    StartHeartBeatTimer();
                    StartRecordDataDeleteTimer();
                    StartTimeChangeTimer();
                    StartListenCheckTimer();
                }
                else if (RegisterDefaultStorageServer() != RET_TYPE.SUCCESS)
                {
                    OutputDebugString(1, "InitService", "Start MasterService - Step :: RegisterDefaultStorageServer Fail!!", null);
                    return RET_TYPE.RET_ERROR;
                }

                // No licence channel with devices registered: no licence event will come, so the
                // local storage gets the trial settings (SetTrialVersion).
                List<Unit> lstDevice = new List<Unit>();
                if (nChannel == 0 && GetUnitListFromObjlist(ref lstDevice, UNIT_TYPE.UNIT_DEVICE) == RET_TYPE.RET_SUCCESS)
                {
                    SetTrialVersion();
                }

                InitAutoSearch();

                OutputDebugString(3, "InitService", "Start MasterService - End", null);
            }

            return RET_TYPE.RET_SUCCESS;
        }
        #endregion

        #region HeartBeat
        void StartHeartBeatTimer()
        {
            // The timer is its own callback's state, so HeartBeatTC knows a stopped timer's call.
            m_heartbeatTimer = new Timer(new TimerCallback(HeartBeatTC));
            m_heartbeatTimer.Change(0, HEARTBEAT_PERIOD);
        }

        void StopHeartBeatTimer()
        {
            if (m_heartbeatTimer != null)
            {
                m_heartbeatTimer.Dispose();
                m_heartbeatTimer = null;
            }
        }

        /// <summary>
        /// Sends a heartbeat unit to the "WatchDog" pipe, as RequestRestartServices does, without
        /// the restart flag. A call of a timer that StopHeartBeatTimer ended, queued before the stop
        /// or sending when it came, sends or logs nothing more.
        /// </summary>
        private void HeartBeatTC(object state)
        {
            if (state != m_heartbeatTimer)
                return;

            try
            {
                MasterHeartBeatUnit heartBeatUnit = new MasterHeartBeatUnit();
                heartBeatUnit.time = GetTickCount();
                heartBeatUnit.DoRestartAllService = false;

                PipeErrCode result = NiwPipe.Send("WatchDog", PipeUtility.ObjectManager.ObjectToBytes(heartBeatUnit));
                if (result != PipeErrCode.SUCCESS && state == m_heartbeatTimer)
                {
                    NVRUtil.OutputDebugString(LOG_TYPE.LOG_ERROR, "HeartBeatTC", string.Format("Send Faild - [{0}]", result));
                }
            }
            catch (Exception exp)
            {
                if (state == m_heartbeatTimer)
                    NVRUtil.OutputDebugString(2, "HeartBeatTC", string.Format("Send Faild - {0}", exp.ToString()));
            }
        }
        #endregion

        #region RecordDataDelete
        void StartRecordDataDeleteTimer()
        {
            m_recordDeleteTimer = new Timer(new TimerCallback(DeleteRecordDataTC), null, RECORD_DELETE_DUE, RECORD_DELETE_PERIOD);
        }

        void EndRecordDataDeleteTimer()
        {
            if (m_recordDeleteTimer != null)
            {
                m_recordDeleteTimer.Dispose();
                m_recordDeleteTimer = null;
            }
        }

        /// <summary>
        /// For each camera with an auto-remove day (0 keeps recordings without limit) on a storage
        /// with auto-remove enabled, asks for the recordings older than that many days to be
        /// deleted now: m_nParam carries the days to keep (DeleteRecordData leaves it 0: delete all).
        /// </summary>
        private void DeleteRecordDataTC(object state)
        {
            List<Unit> lstCamera = new List<Unit>();
            GetUnitListFromObjlist(ref lstCamera, UNIT_TYPE.UNIT_CAMERA);
            foreach (Unit unit in lstCamera)
            {
                Camera camera = unit as Camera;
                if (camera == null || camera.m_Record.m_nAutoRemoveDay <= 0)
                    continue;

                StorageServer storage = GetStorageOfUnit(camera.m_nUID);
                if (storage == null || storage.m_RecordInfo.m_nUseAutoRemoveFile == (int)USE_TYPE.USE_DISABLE)
                    continue;

                RecordDeleteInfo deleteInfo = new RecordDeleteInfo();
                deleteInfo.m_deleteType = RECORD_DELETE_TYPE.IMMEDIATE;
                deleteInfo.m_nStorageUID = storage.m_nUID;
                deleteInfo.m_nCameraUID = camera.m_nUID;
                deleteInfo.m_byteCameraOID = camera.m_byteOID;
                deleteInfo.m_nParam = camera.m_Record.m_nAutoRemoveDay;
                DeleteRecordData(deleteInfo);
            }
        }
        #endregion

        #region TimeChange
        void StartTimeChangeTimer()
        {
            m_oldTime = DateTime.Now;
            m_nOldTick = Environment.TickCount;
            m_timeChangeTimer = new Timer(new TimerCallback(TimeChangeTC), null, TIME_CHANGE_PERIOD, TIME_CHANGE_PERIOD);
        }

        void EndTimeChangeTimer()
        {
            if (m_timeChangeTimer != null)
            {
                m_timeChangeTimer.Dispose();
                m_timeChangeTimer = null;
            }
        }

        /// <summary>
        /// Compares the wall clock's move since the last tick with the tick count's. A jump is
        /// logged as TIME_SET (as SaveLog does for a storage's TIME_SET) and sent to the clients.
        /// </summary>
        private void TimeChangeTC(object state)
        {
            DateTime now = DateTime.Now;
            int nTick = Environment.TickCount;
            double dDiff = (now - m_oldTime).TotalMilliseconds - unchecked(nTick - m_nOldTick);
            m_oldTime = now;
            m_nOldTick = nTick;

            if (Math.Abs(dDiff) > TIME_CHANGE_TOLERANCE)
            {
                OutputDebugString(LOG_LEVEL.LOG_WARN, "TimeChangeTC", string.Format("Time changed [{0}] ms", (long)dDiff));
                InsertLog(LOG_TYPE.TIME_SET, null, 0);
                SendObjectEvent(null, EVENT_TYPE.TIME_SET);
            }
        }
        #endregion

        #region ListenCheck
        void EndListenCheckTimer()
        {
            if (m_listenCheckTimer != null)
            {
                m_listenCheckTimer.Dispose();
                m_listenCheckTimer = null;
            }
        }

        /// <summary>
        /// The client manager must listen on the master control port while the service runs
        /// (StopClientSession pauses this check). Without a listener, it is started again.
        /// </summary>
        private void ListenCheckTC(object state)
        {
            MasterServer master = GetMasterServerFromObjlist();
            if (master == null)
                return;

            // CheckPort is true when nothing listens on the port.
            if (CheckPort(master.m_NetworkInfo.m_nMasterControlPort))
            {
                OutputDebugString(LOG_LEVEL.LOG_WARN, "ListenCheckTC", string.Format("No listener on port [{0}], Start ClientMan", master.m_NetworkInfo.m_nMasterControlPort));

                EventObj eventObj = new EventObj();
                eventObj.m_nCommand = EVENT_TYPE.START_SERVICE;
                if (m_IClientMan.OnEvent(eventObj) != 0)
                {
                    OutputDebugString(LOG_LEVEL.LOG_ERROR, "ListenCheckTC", "Fail to Start ClientMan");
                }
            }
        }
        #endregion

        #region Call forms
        private void OutputDebugString(object level, string strMethod, string strMsg)
        {
            OutputDebugString(Convert.ToInt32(level), strMethod, strMsg, null);
        }

        private void OutputDebugString(object level, string strMethod, string strMsg, object param)
        {
            OutputDebugString(Convert.ToInt32(level), strMethod, strMsg, param as List<object>);
        }

        public RET_TYPE SendObjectEvent(BaseObj obj, EVENT_TYPE typeEvent)
        {
            return SendObjectEvent(obj, typeEvent, 0, SUB_EVENT_TYPE.SUB_EVENT_NONE);
        }

        public RET_TYPE SendObjectListEvent(List<BaseObj> evtObjList, EVENT_TYPE typeEvent)
        {
            return SendObjectListEvent(evtObjList, typeEvent, 0, SUB_EVENT_TYPE.SUB_EVENT_NONE);
        }

        private RET_TYPE CheckComVersion(long major)
        {
            return CheckComVersion((int)major);
        }
        #endregion
    }
}
