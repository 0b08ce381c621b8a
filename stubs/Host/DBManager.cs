// Stand-in for the host server's database manager: units and disk rows kept in memory.
using System;
using System.Collections.Generic;

using CommonLib;
using CommonLib.Units;

namespace Host
{
    /// <summary>
    /// Every call is synchronous: the answer is in reqDB.m_lstData and the result is 0; OnResponse is
    /// never called. Rows are copies, so the object list and the store never share a unit.
    /// </summary>
    public class DBManager : IManInputSink
    {
        #region Member Variable
        // The start-up creates the master (8), then the local storage (9, LOCAL_STORAGE_UID).
        private const uint FIRST_CREATED_UID = 8;
        public const string DEFAULT_ADMIN_PASSWORD = "admin";
        public const string DEFAULT_USER_PASSWORD = "user";

        // The unit table: what GET_UNIT_LIST_ALL reads.
        private static readonly QUERY_MODE[] m_arrDeviceFamily =
        {
            QUERY_MODE.GET_MASTER, QUERY_MODE.GET_SERVER, QUERY_MODE.GET_SERVER_EXT_I,
            QUERY_MODE.GET_SERVER_EXT_II, QUERY_MODE.GET_CAMERA, QUERY_MODE.GET_CAMERA_EXT
        };

        private readonly object m_lockDB = new object();
        private readonly List<Unit> m_lstUnit = new List<Unit>();
        private readonly List<DiskInfo> m_lstDisk = new List<DiskInfo>();
        private uint m_nNextUID;
        #endregion

        public DBManager()
        {
            m_nManType = MAN_TYPE.MAN_DATABASE;
            m_nDestManType = MAN_TYPE.MAN_SYSTEM;
            Reset();
        }

        #region Public Operation
        public override int Request(RequestObj reqObj)
        {
            // STOP_LAST_SERVICE / START_LAST_SERVICE come as plain requests: nothing to stop here.
            RequestDBObj reqDB = reqObj as RequestDBObj;
            if (reqDB == null)
            {
                return 0;
            }

            lock (m_lockDB)
            {
                return Query(reqDB);
            }
        }

        /// <summary>Wipes the store and puts back the default rows (INIT_DB).</summary>
        public void Reset()
        {
            lock (m_lockDB)
            {
                DeleteAll();

                m_lstUnit.Add(new Unit { m_nUID = 1, m_nType = UNIT_TYPE.SCHEDULE_REMOTE_BACKUP_GROUP, m_strName = "ScheduleRemoteBackup" });
                m_lstUnit.Add(new Unit { m_nUID = DEF_NETWORK.ROOT_SCHEDULE_UID, m_nType = UNIT_TYPE.SCHEDULE_GROUP, m_strName = "Schedule" });
                m_lstUnit.Add(new User { m_nUID = 3, m_nType = UNIT_TYPE.USER_GROUP, m_strName = "User Group", m_nDepthL = 1, m_nFuncPermission = User.GetDefaultPermission() });
                m_lstUnit.Add(new User { m_nUID = DEF_NETWORK.DEFAULT_ADMIN_GROUP_UID, m_nType = UNIT_TYPE.ADMINISTRATOR_GROUP, m_strName = "Administrator group", m_strDescription = "Default User Group", m_nDepthL = 1, m_nFuncPermission = User.GetAdminPermission() });
                m_lstUnit.Add(new User
                {
                    m_nUID = DEF_NETWORK.DEFAULT_ADMIN_UID, m_nType = UNIT_TYPE.USER_UNIT, m_strName = "admin", m_strDescription = "Default Admin",
                    m_nDepthL = 2, m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID, m_nParentLID = DEF_NETWORK.DEFAULT_ADMIN_GROUP_UID,
                    m_nFuncPermission = User.GetAdminPermission(), m_strPassword = MSLib.Utility.Encrypt.EncryptString(DEFAULT_ADMIN_PASSWORD)
                });
                // The default user login, export and reset look for (ClientLogin, ExportSystemCfg, InitUserEx).
                m_lstUnit.Add(new User
                {
                    m_nUID = 6, m_nType = UNIT_TYPE.USER_UNIT, m_strName = "user", m_strDescription = "Default User",
                    m_nDepthL = 2, m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID, m_nParentLID = 3,
                    m_nFuncPermission = User.GetDefaultPermission(), m_strPassword = MSLib.Utility.Encrypt.EncryptString(DEFAULT_USER_PASSWORD)
                });
            }
        }

        /// <summary>
        /// Puts a unit in the store as it is (a test's database). CREATE_* hands out UIDs from 8
        /// up (master 8, local storage 9), so a unit added before the start takes a UID far above.
        /// </summary>
        public void AddUnit(Unit unit)
        {
            lock (m_lockDB)
            {
                m_lstUnit.Add((Unit)CopyOf(unit));
            }
        }

        public List<Unit> GetUnits()
        {
            lock (m_lockDB)
            {
                return new List<Unit>(m_lstUnit);
            }
        }

        public Unit GetUnit(uint nUID)
        {
            lock (m_lockDB)
            {
                return m_lstUnit.Find(u => u.m_nUID == nUID);
            }
        }

        public List<DiskInfo> GetDisks()
        {
            lock (m_lockDB)
            {
                return new List<DiskInfo>(m_lstDisk);
            }
        }
        #endregion

        #region Private Operation
        private int Query(RequestDBObj reqDB)
        {
            Unit unit = reqDB.m_qryObj as Unit;
            DiskInfo disk = reqDB.m_qryObj as DiskInfo;
            int nIdx;

            // DeleteGarbageStorage's read of one unit type.
            if (reqDB.m_nQryMode == (QUERY_MODE.QRY_READ | QUERY_MODE.QRY_EXCEPTSTORAGE))
            {
                AddCopies(reqDB.m_lstData, u => u.m_nType == unit.m_nType);
                return 0;
            }

            switch (reqDB.m_nQryMode)
            {
                case QUERY_MODE.GET_MASTER:
                case QUERY_MODE.GET_SERVER:
                case QUERY_MODE.GET_SERVER_EXT_I:
                case QUERY_MODE.GET_SERVER_EXT_II:
                case QUERY_MODE.GET_CAMERA:
                case QUERY_MODE.GET_CAMERA_EXT:
                case QUERY_MODE.GET_USER:
                case QUERY_MODE.GET_USERGROUP:
                case QUERY_MODE.GET_ADMINGROUP:
                case QUERY_MODE.GET_SITE:
                case QUERY_MODE.GET_RULE:
                case QUERY_MODE.GET_SCHEDULE:
                case QUERY_MODE.GET_SCHEDULE_BACKUP:
                case QUERY_MODE.GET_SCHEDULE_REMOTE_BACKUP:
                case QUERY_MODE.GET_SITE_EXT_INFO:
                case QUERY_MODE.GET_USER_MAP:
                    AddCopies(reqDB.m_lstData, u => GetCategory(u) == reqDB.m_nQryMode);
                    return 0;

                case QUERY_MODE.GET_UNIT_LIST_ALL:
                    AddCopies(reqDB.m_lstData, u => Array.IndexOf(m_arrDeviceFamily, GetCategory(u)) > -1);
                    return 0;

                case QUERY_MODE.GET_DISKLIST:
                    foreach (DiskInfo row in m_lstDisk)
                    {
                        if (IsDiskOf(row, unit.m_nUID))
                        {
                            reqDB.m_lstData.Add(CopyOf(row));
                        }
                    }
                    return 0;

                // The new UID is written back into the caller's unit.
                case QUERY_MODE.CREATE_MASTER:
                case QUERY_MODE.CREATE_STORAGE:
                case QUERY_MODE.CREATE_DEVICE:
                case QUERY_MODE.CREATE_CAMERA:
                case QUERY_MODE.CREATE_IO:
                case QUERY_MODE.CREATE_IO_BOARD:
                case QUERY_MODE.CREATE_AUDIO:
                case QUERY_MODE.CREATE_PTZ:
                case QUERY_MODE.CREATE_TAGGING:
                case QUERY_MODE.CREATE_EVENTRULE:
                case QUERY_MODE.CREATE_ACTION:
                case QUERY_MODE.CREATE_NVR_USER:
                case QUERY_MODE.CREATE_NIV_USER_GROUP:
                    unit.m_nUID = m_nNextUID++;
                    m_lstUnit.Add((Unit)CopyOf(unit));
                    SaveDisks(unit);
                    return 0;

                // A network disk row (CreateNetworkDisk), or a unit with no create of its own (schedules, holidays,
                // archiving tasks, UpdateArchivingSchedule).
                case QUERY_MODE.INSERT_UNIT:
                    if (disk != null)
                    {
                        m_lstDisk.Add((DiskInfo)CopyOf(disk));
                        return 0;
                    }
                    unit.m_nUID = m_nNextUID++;
                    m_lstUnit.Add((Unit)CopyOf(unit));
                    return 0;

                // Replace by UID; like an SQL UPDATE, no row is no error.
                case QUERY_MODE.UPDATE_MASTER:
                case QUERY_MODE.UPDATE_SERVER:
                case QUERY_MODE.UPDATE_SRV_EXT:
                case QUERY_MODE.UPDATE_CAMERA:
                case QUERY_MODE.UPDATE_SCHDULE_BACKUP:
                case QUERY_MODE.UPDATE_SCHDULE_REMOTEBACKUP:
                case QUERY_MODE.UPDATE_ALARM_CONTROL:
                case QUERY_MODE.UPDATE_USER:
                case QUERY_MODE.UPDATE_ADMINGROUP:
                case QUERY_MODE.UPDATE_SCHDULE:
                case QUERY_MODE.UPDATE_EVENT_POLICY:
                case QUERY_MODE.UPDATE_SITE_EXT_INFO:
                case QUERY_MODE.UPDATE_USER_MAP:
                    nIdx = m_lstUnit.FindIndex(u => u.m_nUID == unit.m_nUID);
                    if (nIdx > -1)
                    {
                        m_lstUnit[nIdx] = (Unit)CopyOf(unit);
                        SaveDisks(unit);
                    }
                    return 0;

                case QUERY_MODE.QM_UPDATE_DISK_INFO:
                    nIdx = m_lstDisk.FindIndex(d => d.m_strName == disk.m_strName);
                    if (nIdx > -1)
                    {
                        m_lstDisk[nIdx] = (DiskInfo)CopyOf(disk);
                    }
                    return 0;

                // DELETE_UNIT also removes a network disk row (DeleteNetworkDisk).
                case QUERY_MODE.DELETE_UNIT:
                case QUERY_MODE.DELETE_GARBAGE:
                    if (disk != null)
                    {
                        m_lstDisk.RemoveAll(d => d.m_strName == disk.m_strName);
                        return 0;
                    }
                    m_lstUnit.RemoveAll(u => u.m_nUID == unit.m_nUID);
                    if (unit is StorageServer)
                    {
                        m_lstDisk.RemoveAll(d => d.m_nStorageUID == unit.m_nUID);
                    }
                    return 0;

                case QUERY_MODE.DELETE_DISK_INFO:
                    m_lstDisk.RemoveAll(d => d.m_nStorageUID == disk.m_nStorageUID && d.m_strName == disk.m_strName);
                    return 0;

                case QUERY_MODE.DELETE_ALL:
                    DeleteAll();
                    return 0;

                case QUERY_MODE.INIT_DB:
                    Reset();
                    return 0;

                case QUERY_MODE.COMPACT_DB:
                    return 0;
            }

            return -1;
        }

        private void DeleteAll()
        {
            m_lstUnit.Clear();
            m_lstDisk.Clear();
            m_nNextUID = FIRST_CREATED_UID;
        }

        /// <summary>An archiving task is read back inside its schedule (m_ArchivingTaskList), never on its own.</summary>
        private void AddCopies(List<BaseObj> lstData, Predicate<Unit> match)
        {
            foreach (Unit row in m_lstUnit)
            {
                if (match(row) && !(row is ArchivingTask))
                {
                    BaseObj copy = CopyOf(row);
                    AddNetworkDisks(copy as StorageServer);
                    lstData.Add(copy);
                }
            }
        }

        /// <summary>
        /// A network disk row is stored with storage UID 0 (CreateNetworkDisk) and belongs to the local
        /// storage: its disk list and its disk rows hold it.
        /// </summary>
        private static bool IsDiskOf(DiskInfo row, uint nStorageUID)
        {
            return row.m_nStorageUID == nStorageUID || (row.m_nStorageUID == 0 && nStorageUID == DEF_NETWORK.LOCAL_STORAGE_UID);
        }

        private void AddNetworkDisks(StorageServer storage)
        {
            if (storage == null || storage.m_nUID != DEF_NETWORK.LOCAL_STORAGE_UID || storage.m_lstDiskInfo == null)
            {
                return;
            }

            foreach (DiskInfo row in m_lstDisk)
            {
                if (row.m_nStorageUID == 0 && !storage.m_lstDiskInfo.Exists(d => d.m_strName == row.m_strName))
                {
                    storage.m_lstDiskInfo.Add((DiskInfo)CopyOf(row));
                }
            }
        }

        /// <summary>A storage's disks are its disk rows (GET_DISKLIST).</summary>
        private void SaveDisks(Unit unit)
        {
            StorageServer storage = unit as StorageServer;
            if (storage == null || storage.m_lstDiskInfo == null)
            {
                return;
            }

            m_lstDisk.RemoveAll(d => IsDiskOf(d, storage.m_nUID));
            foreach (DiskInfo disk in storage.m_lstDiskInfo)
            {
                DiskInfo row = (DiskInfo)CopyOf(disk);
                row.m_nStorageUID = storage.m_nUID;
                m_lstDisk.Add(row);
            }
        }

        /// <summary>The GET query that reads a unit: each unit belongs to exactly one.</summary>
        private static QUERY_MODE GetCategory(Unit unit)
        {
            UNIT_TYPE type = unit.m_nType;

            if (unit is MasterServer)
                return QUERY_MODE.GET_MASTER;
            if (unit is StorageServer)
                return QUERY_MODE.GET_SERVER;
            if (unit is Device)
                return QUERY_MODE.GET_SERVER_EXT_I;
            if (type == UNIT_TYPE.SERVER_UNIT || type == UNIT_TYPE.ANALYTICS_SERVER_UNIT || type == UNIT_TYPE.MEDIA_SERVER_UNIT || type == UNIT_TYPE.ANALYTICS_MASTER_UNIT)
                return QUERY_MODE.GET_SERVER_EXT_II;
            if (unit is Camera)
                return QUERY_MODE.GET_CAMERA;
            if (unit is Video || unit is AlarmIn || unit is AlarmOut || type == UNIT_TYPE.ALARM_CONTROL_UNIT)
                return QUERY_MODE.GET_CAMERA_EXT;
            if (type == UNIT_TYPE.ADMINISTRATOR_GROUP)
                return QUERY_MODE.GET_ADMINGROUP;
            if (type == UNIT_TYPE.USER_GROUP)
                return QUERY_MODE.GET_USERGROUP;
            if (unit is User)
                return QUERY_MODE.GET_USER;
            if (type == UNIT_TYPE.SITE_UNIT)
                return QUERY_MODE.GET_SITE;
            if (type == UNIT_TYPE.EVENT_POLICY_UNIT)
                return QUERY_MODE.GET_RULE;
            if (type == UNIT_TYPE.SCHEDULE_BACKUP_UNIT)
                return QUERY_MODE.GET_SCHEDULE_BACKUP;
            if (type == UNIT_TYPE.SCHEDULE_REMOTE_BACKUP_UNIT || type == UNIT_TYPE.SCHEDULE_REMOTE_BACKUP_GROUP)
                return QUERY_MODE.GET_SCHEDULE_REMOTE_BACKUP;
            if (type == UNIT_TYPE.USERMAP_UNIT)
                return QUERY_MODE.GET_USER_MAP;
            // Schedules, holidays, archiving schedules and the schedule group.
            return QUERY_MODE.GET_SCHEDULE;
        }

        /// <summary>A deep copy of the row, whatever its class.</summary>
        private static BaseObj CopyOf(BaseObj obj)
        {
            return (BaseObj)ObjectCopier.DeepCopy(obj);
        }
        #endregion
    }
}
