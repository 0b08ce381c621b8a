/*
 * Declares the enumerations and constant classes shared by the services: commands and
 * sub-commands, events, result codes, unit kinds, disk and drive states, and status bits. Many
 * members are aliases that share a value with another member, so code written with any spelling
 * compares equal. Because of those aliases, a switch can hold only one label per value, and
 * ToString of an aliased value may print any of its names. The [Flags] and bit-valued enums
 * combine with | and are tested with &. The sequential enums are plain numbers, and inserting or
 * renumbering a member shifts every value after it.
 */
using System;
using System.Collections.Generic;

namespace CommonLib
{
    /// <summary>
    /// Has no members, so the only value it holds without a cast is 0, its default.
    /// </summary>
    public enum ACTION_TYPE
    {

    }

    public enum ACTIVATE_STATUS
    {
        DEACTIVATED = 0,
        ACTIVATED = 1
    }

    public enum BASE_OBJ_TYPE
    {
        UNIT = 0,
        /// <summary>
        /// BASE_OBJ_UNIT is only another name for UNIT, so the two compare equal and cannot both
        /// label cases in one switch.
        /// </summary>
        BASE_OBJ_UNIT = UNIT,
        FAMILY = 1
    }

    public enum CAMERA_QUALITY
    {
        /// <summary>
        /// Quality steps run from 1 to 7, with names at only some steps; 0, the default of an unset
        /// field, names no level.
        /// </summary>
        LEVEL1 = 1,
        LEVEL2 = 2,
        LOW = 3,
        LEVEL4 = 4,
        MIDDLE = 5,
        LEVEL6 = 6,
        _SUPER = 7
    }

    public enum CAMERA_RESOLUTION
    {
        QVGA = 1,
        RESOLUTION_720H = 2,
        RESOLUTION_960H = 3,
        RESOLUTION_D1 = 4,
        /// <summary>
        /// CAMERA_4CIF, CAMERA_FULLHD_1080p and CAMERA_VGA are second names for D1 (4), FHD (5) and
        /// VGA (8); ToString on such a value may print either name.
        /// </summary>
        CAMERA_4CIF = RESOLUTION_D1,
        RESOLUTION_FHD = 5,
        CAMERA_FULLHD_1080p = RESOLUTION_FHD,
        RESOLUTION_HD = 6,
        RESOLUTION_UHD = 7,
        VGA = 8,
        CAMERA_VGA = VGA,
        _FRAME = 9
    }

    // One set of import flags: m_CfgImportType is set with CFG_IMPORT_TYPE and tested with RECORDING_CFG_TYPE.
    public static class CFG_IMPORT_TYPE
    {
        /// <summary>
        /// No part selected: all four RECORDING_CFG_TYPE bits are clear.
        /// </summary>
        public const int CFG_IMPORT_NONE = 0;
        // the exported-setup recovery (TestDB) restores every part; the device part is cut to the licensed channels
        public const int IMPORT_CFG_LICENSE = RECORDING_CFG_TYPE.RECORDING_CFG_DEVICE | RECORDING_CFG_TYPE.RECORDING_CFG_NETWORK
            | RECORDING_CFG_TYPE.RECORDING_CFG_RECORDING | RECORDING_CFG_TYPE.RECORDING_CFG_SYSTEM;
    }

    public enum COMMON_DEFINE
    {
        DEBUG_MEDIA = 1
    }

    public enum DEBUG_LEVEL
    {
        /// <summary>
        /// As a message level, 0 passes NVRUtil.WriteTraceToFile's nLevel &lt;= nTraceLevel test
        /// for any trace level of 0 or more; used as the trace level itself, it admits only level-0
        /// messages.
        /// </summary>
        DEBUG_ALL = 0,
        // the numeric levels the other calls pass (1 error ... 5 notice)
        LEV_1 = 1,
        /// <summary>
        /// DEBUG_ERR, DEBUG_ERROR and ERROR all equal 1, the same number as NVRUtil.DEBUG_ERROR and
        /// LEVEL_DEBUG.ERROR.
        /// </summary>
        DEBUG_ERR = LEV_1,
        DEBUG_ERROR = LEV_1,
        ERROR = LEV_1,
        LEV_2 = 2,
        DEBUG_WARN = LEV_2,
        LEV_3 = 3,
        /// <summary>
        /// 3 is also NVRUtil.DEBUG_DEBUG and LOG_LEVEL.LOG_DEBUG.
        /// </summary>
        DEBUG_INFO = LEV_3,
        INFO = LEV_3,
        /// <summary>
        /// NORMAL (4) has no LEV_ spelling; it sits between info (3) and notice (5).
        /// </summary>
        NORMAL = 4,
        LEV_5 = 5,
        NOTI = LEV_5
    }

    public enum DEVICE_CHANGE_CAUSE
    {
        MAC_CHANGED = 1
    }

    public enum DEVICE_PROTOCOL_TYPE
    {
        /// <summary>
        /// 0 is also what an unset protocol field holds; see UnitUtil.IsIPCam2.
        /// </summary>
        DPT_SVNP = 0
    }

    public enum DISK_STATUS
    {
        /// <summary>
        /// 0 means unknown, so a DiskInfo whose status is never set reads as unknown.
        /// </summary>
        DS_UNKNOWN = 0,
        DISK_STATUS_UNKNOWN = DS_UNKNOWN,
        /// <summary>
        /// IN_USE is another name for DS_AVAILABLE (1), not for the allocated status 2.
        /// </summary>
        DS_AVAILABLE = 1,
        IN_USE = DS_AVAILABLE,
        // the recording disk: released from cameras when it leaves ALLOCATED, counted usable when NORMAL
        DS_ALLOCATED = 2,
        ALLOCATE = DS_ALLOCATED,
        DEFAULT = DS_ALLOCATED,
        DISK_NORMAL = DS_ALLOCATED,
        DISK_STATUS_ALLOCATED = DS_ALLOCATED,
        DISK_STATUS_NORMAL = DS_ALLOCATED,
        DS_NORMAL = DS_ALLOCATED,
        E_ALLOCATED = DS_ALLOCATED,
        E_ENABLED = DS_ALLOCATED,
        NORMAL = DS_ALLOCATED,
        STORAGE_DISK_ALLOC = DS_ALLOCATED,
        /// <summary>
        /// From 3 up, each status has one name apart from the restore alias: full 3, initializing
        /// 4, removal complete 5, restore copy 6.
        /// </summary>
        DS_FULL = 3,
        E_INITIALIZING = 4,
        REMOVED_COMPLETE = 5,
        RESTORE_DATACOPY = 6,
        STORAGE_DISK_RESTORE = RESTORE_DATACOPY
    }

    // not [Flags]: Mono would name DRI_E "DRI_NONE, ..., DRI_E", and drive names go to clients (OnEventISCSIDiskRemoved)
    public enum DRIVE_INDEX
    {
        /// <summary>
        /// DRIVE_INDEX_UNAVAILABLE, DRIVE_NONE, DRI_NONE, NO_DRIVE and UNKNOWN all equal 0, meaning
        /// no drive letter.
        /// </summary>
        NONE = 0,
        DRIVE_INDEX_UNAVAILABLE = NONE,
        DRIVE_NONE = NONE,
        DRI_NONE = NONE,
        NO_DRIVE = NONE,
        UNKNOWN = NONE,
        /// <summary>
        /// One bit per letter, from A = 1 up to Z = 1 &lt;&lt; 25 = 33554432. Letters can be ORed
        /// into a set, e.g. DRI_C | DRI_D = 12, but without [Flags] ToString prints such a set as
        /// the number "12". Test membership with (set &amp; DRI_D) != 0.
        /// </summary>
        DRI_A = 1 << 0,
        DRI_B = 1 << 1,
        DRI_C = 1 << 2,
        DRI_D = 1 << 3,
        DRI_E = 1 << 4,
        DRI_F = 1 << 5,
        DRI_G = 1 << 6,
        DRI_H = 1 << 7,
        DRI_I = 1 << 8,
        DRI_J = 1 << 9,
        DRI_K = 1 << 10,
        DRI_L = 1 << 11,
        DRI_M = 1 << 12,
        DRI_N = 1 << 13,
        DRI_O = 1 << 14,
        DRI_P = 1 << 15,
        DRI_Q = 1 << 16,
        DRI_R = 1 << 17,
        DRI_S = 1 << 18,
        DRI_T = 1 << 19,
        DRI_U = 1 << 20,
        DRI_V = 1 << 21,
        DRI_W = 1 << 22,
        DRI_X = 1 << 23,
        DRI_Y = 1 << 24,
        DRI_Z = 1 << 25
    }

    public enum DRIVE_TYPE
    {
        /// <summary>
        /// UNKNOWN (0) is the drive type of a new DiskInfo until one is assigned.
        /// </summary>
        UNKNOWN = 0,
        PORTABLE = 1,
        RDISK = 2,
        /// <summary>
        /// USB_MSC is RDISK (2), and LOCAL below is FIXED (3).
        /// </summary>
        USB_MSC = RDISK,
        FIXED = 3,
        LOCAL = FIXED,
        /// <summary>
        /// NETWORK (4) has five names; NetworkDiskInfo's constructor stores it as NETWORKDISK, and
        /// a test against any of the five names matches.
        /// </summary>
        NETWORK = 4,
        DRVTYPE_NETWORK = NETWORK,
        DT_NETWORK = NETWORK,
        E_NAS = NETWORK,
        NETWORKDISK = NETWORK,
        CDROM = 5,
        RAM = 6,
        /// <summary>
        /// 7 has a single name and no alias.
        /// </summary>
        DRIVE_TYPE_EXTERNAL_EXTERNAL = 7
    }

    public enum EVENT_ID_MEDIA_SERVER
    {
        // marks what was reported (CheckWindowsEventToClient): none of the IDs read as events (1, 2, 11, 12)
        BOOT_SUCCEED = 3,
        // read back as SERVICE_BOOT_STOP (CheckWindowsEventToClient)
        MEDIA_SERVICE_STOP = 2
    }

    public enum EVENT_TYPE
    {
        /// <summary>
        /// Event codes run from 1 to 90 without gaps; the alias names reuse existing codes rather
        /// than adding new ones.
        /// </summary>
        ADD_OBJECT = 1,
        CAMERA_CONFIG_CHANGED = 2,
        CAMERA_RECORD_DISK = 3,
        CAMERA_STATE = 4,
        CLIENT_CONFIG_CHANGE = 5,
        CLIENT_EVENT = 6,
        CONNECT_DEVICE = 7,
        CONNECT_FAIL = 8,
        CONNECT_STORAGE = 9,
        CORE_RECONNECT_NOTIFY = 10,
        // the tag switch in SendEventWithResponse names what the senders send
        CREATE_UNIT = 11,
        /// <summary>
        /// UNIT_ADD is CREATE_UNIT (11), so a handler written for either name receives both.
        /// </summary>
        UNIT_ADD = CREATE_UNIT,
        /// <summary>
        /// DELETE_OBJECT (12), DELETE_UNIT_OBJ (13) and REMOVE_UNIT (53, alias UNIT_DELETE) are
        /// three separate codes, unlike the add pair above.
        /// </summary>
        DELETE_OBJECT = 12,
        DELETE_UNIT_OBJ = 13,
        DEVICE_CHANGED = 14,
        DEVICE_STATUS_UPDATE = 15,
        DISCONNECT_DEVICE = 16,
        DISCONNECT_STORAGE = 17,
        DISKDRIVE_REMOVED = 18,
        DISK_LIST_CHANGED = 19,
        EVENT_CHANGE_VIDEO_PROFILE_INFO = 20,
        EVENT_REFRESH_SETTING = 21,
        EVENT_STATUS_UPDATE = 22,
        EVT_AUTOSCAN_RECV_DATA = 23,
        EVT_STOP_LISTEN = 24,
        EVT_UPDATE_DEVICE = 25,
        E_SET_SYSTEM = 26,
        FTP_EVENT_NOTIFY_API = 27,
        HDD_SMARTINFO = 28,
        HDD_TEMPERATURE = 29,
        ISCSI_DISK_ADDED = 30,
        ISCSI_DISK_REMOVED = 31,
        // routed as LICENSE_STATUS/INFO, told apart as INVALID/VALID
        LICENSE_INVALID = 32,
        LICENSE_STATUS = LICENSE_INVALID,
        LICENSE_VALID = 33,
        LICENSE_INFO = LICENSE_VALID,
        LIVE_VIDEO_PROFILE_CHANGED = 34,
        LOGIN = 35,
        LOGIN_FAIL = 36,
        LOGOUT = 37,
        MONITOR_RECORD = 38,
        MONITOR_STATUS = 39,
        MSTR_UPDATED_UNIT = 40,
        OBJECT_NOTIFY = 41,
        ONVIF_EVENT_NOTIFY_API = 42,
        PERFORMANCE_INFO = 43,
        QRY_RESPONSE = 44,
        RAID_STATUS_INFO = 45,
        RECORD_DISK_USAGE = 46,
        RECORD_FAIL_BY_EVENT_RULE = 47,
        RECORD_START_BY_EVENT_RULE = 48,
        // a finished attempt carrying its RECORD_SUB_FAIL result
        RECORD_START_FAIL = 49,
        RECORD_COMPLETE = RECORD_START_FAIL,
        // routed as START/STOP/COMPLETE, handled and logged as the result names
        RECORD_START_SUCCESS = 50,
        RECORD_START = RECORD_START_SUCCESS,
        RECORD_STOP_BY_EVENT_RULE = 51,
        RECORD_STOP_SUCCESS = 52,
        RECORD_STOP = RECORD_STOP_SUCCESS,
        REMOVE_UNIT = 53,
        UNIT_DELETE = REMOVE_UNIT,
        RESPONSE_UPDATE_SETTING = 54,
        SERVER_ISCSI_DISK_ADDED = 55,
        SERVER_ISCSI_DISK_REMOVED = 56,
        SERVICE_BOOT_START = 57,
        SERVICE_BOOT_STOP = 58,
        SERVICE_BOOT_UNEXPECTED_SHUTDOWN = 59,
        SERVICE_EXPIRING_LICENSE = 60,
        SERVICE_LIMIT_LICENSE = 61,
        START_SERVICE = 62,
        STOP_SERVICE = 63,
        STORAGE_ADDED = 64,
        STORAGE_CONFIG_CHANGED = 65,
        STORAGE_DISK_FAIL = 66,
        STORAGE_DISK_FAIL_REASON_CHANGED = 67,
        STORAGE_DISK_READ_ERROR = 68,
        STORAGE_DISK_WRITE_ERROR = 69,
        STORAGE_OVERWRITE_STATUS = 70,
        STORAGE_RAID_ISCSI_REBUILD_FAIL = 71,
        STORAGE_RAID_OPERATOR_CREATE = 72,
        STORAGE_RAID_OPERATOR_DELETE = 73,
        STORAGE_RAID_OPERATOR_MODIFY = 74,
        STORAGE_RECORD_UPDATE = 75,
        STORAGE_RECOVER_STATUS = 76,
        STORAGE_RECOVER_STREAMING_BEGIN = 77,
        STORAGE_RECOVER_STREAMING_END = 78,
        TIME_SET = 79,
        TIME_SET_BUILT_IN_NTP = 80,
        TIME_SET_MANUAL = 81,
        TIME_SET_NTP = 82,
        TW_SVR_NOTIFY_API = 83,
        UNIT_CHANGED = 84,
        UPDATE_DEVICE = 85,
        UPDATE_OBJECT = 86,
        UPDATE_STORAGE = 87,
        UPDATE_UNIT = 88,
        /// <summary>
        /// UNIT_EDIT and UNIT_UPDATE are UPDATE_UNIT (88), while UPDATE_DEVICE (85), UPDATE_OBJECT
        /// (86) and UPDATE_STORAGE (87) stay distinct.
        /// </summary>
        UNIT_EDIT = UPDATE_UNIT,
        UNIT_UPDATE = UPDATE_UNIT,
        USER_PARAM = 89,
        VIDEO_PROFILE_CHANGED = 90
    }

    public enum FUNCTION_STATUS
    {
        /// <summary>
        /// Same numbers as OnOffStatus.OFF (0) and PowerStatus.ON (1).
        /// </summary>
        OFF = 0,
        ON = 1
    }

    /// <summary>
    /// No members, so Holiday.m_nCycleType holds 0 unless a number is cast in; HOLIDAY_RANGE_TYPE
    /// below is the same for m_nRangeType.
    /// </summary>
    public enum HOLIDAY_CYCLE_TYPE
    {

    }

    public enum HOLIDAY_RANGE_TYPE
    {

    }

    public enum LANGUAGE_TYPE
    {
        // a request without a language keeps the current one
        NULL = 0
    }

    public enum LEVEL_DEBUG
    {
        /// <summary>
        /// 1, the same error level as DEBUG_LEVEL.ERROR and LOG_LEVEL.LOG_ERROR.
        /// </summary>
        ERROR = 1
    }

    public enum LICENSE_TYPE
    {
        // a zero-client licence's channel: negated to the limit (OnEventLicense), shown as 16 (ClientLogin)
        ZERO_OPEN = -16,
        TRIAL_FAILURE = 1
    }

    public enum LOGIN_MODE
    {
        /// <summary>
        /// Modes start at 1, so a User whose m_loginMode is never set holds 0, which names no mode.
        /// </summary>
        LOGIN_MODE_MENU_PASSWORD = 1,
        LOGIN_MODE_MGCS_LOGIN = 2,
        LOGIN_MODE_MGPLAYER_LOGIN = 3,
        LOGIN_MODE_PLAYER_LOGIN = 4,
        LOGIN_MODE_POPUP_PASSWORD_LOGIN = 5
    }

    public enum LOG_ATTRIB
    {
        /// <summary>
        /// WRN (2) and NOTI (5) match DEBUG_LEVEL.DEBUG_WARN and DEBUG_LEVEL.NOTI.
        /// </summary>
        WRN = 2,
        NOTI = 5
    }

    public enum LOG_LEVEL
    {
        /// <summary>
        /// LOG_ERROR (1) and LOG_DEBUG (3) match NVRUtil.DEBUG_ERROR and NVRUtil.DEBUG_DEBUG.
        /// </summary>
        LOG_ERROR = 1,
        LOG_WARN = 2,
        LOG_DEBUG = 3
    }

    public enum LOG_TYPE
    {
        /// <summary>
        /// NONE (0) is what a new Log holds in its m_nType until a type is assigned.
        /// </summary>
        NONE = 0,
        CONNECT_DEVICE = 1,
        DISK_FAIL = 2,
        DISK_READ_ERROR = 3,
        EVT_ALARMIN_START = 4,
        EVT_ALARMOUT_START = 5,
        EVT_ALARMOUT_TO_END = 6,
        EVT_CONN_CAM = 7,
        EVT_DISCONN_CAM = 8,
        EVT_DISK_FAIL = 9,
        EVT_DISK_FULL = 10,
        // InsertLog(LOGIN, user, 0/1) expects the EVT_LOGIN description
        EVT_LOGIN = 11,
        /// <summary>
        /// LOGIN and LOGOUT are the same codes as EVT_LOGIN (11) and EVT_LOGOUT (12), while
        /// LOGIN_FAIL (20) is separate.
        /// </summary>
        LOGIN = EVT_LOGIN,
        EVT_LOGOUT = 12,
        LOGOUT = EVT_LOGOUT,
        EVT_RECORDING_END = 13,
        EVT_RECORDING_START = 14,
        EVT_REMOTE_CONN = 15,
        EVT_REMOTE_DISCONN = 16,
        EVT_SERVERCHANGE = 17,
        EVT_VIDEO_MOTION_END = 18,
        EVT_VIDEO_MOTION_START = 19,
        LOGIN_FAIL = 20,
        LOG_ERROR = 21,
        LOG_INFO = 22,
        LOG_SYSTEM_START = 23,
        LOG_TRACE = 24,
        LOG_UNIT_MODIFY = 25,
        MSTR_CONFIG_CAMERA = 26,
        OP_BK_CANCEL = 27,
        OP_BK_DONE = 28,
        OP_BK_ERROR = 29,
        OP_BK_START = 30,
        OP_BK_STOP = 31,
        OP_BK_TIMEOUT = 32,
        OP_BK_VERIFY = 33,
        RAID_CONFIG_CHANGED = 34,
        RECORD_START_CONTI = 35,
        RECORD_START_EVENT_RULE = 36,
        /// <summary>
        /// LOG_TYPE.RECORD_START_FAIL is 37 while EVENT_TYPE.RECORD_START_FAIL is 49, so casting
        /// one enum to the other does not carry the meaning across.
        /// </summary>
        RECORD_START_FAIL = 37,
        RECORD_START_FAIL_EVENT_RULE = 38,
        RECORD_STOP_CONTI = 39,
        RECORD_STOP_EVENT_RULE = 40,
        STOP = 41,
        STORAGE_CONFIG = 42,
        SYSTEM_EVENT_SERVER_ISCSI_DISK_ADDED = 43,
        SYSTEM_EVENT_SERVER_ISCSI_DISK_REMOVED = 44,
        TIME_SET = 45,
        TIME_SET_CHANGED = 46
    }

    public enum MAN_TYPE
    {
        NONE = 0,
        ETC = 1,
        LOCAL_GUI = 2,
        // the client manager: accepted as MAN_CLIENT, answered by ResponseToRequestor as CM
        MAN_CLIENT = 3,
        CM = MAN_CLIENT,
        MANAGER_MASTER_SERVER = MAN_CLIENT,
        MAN_DATABASE = 4,
        MAN_HEALTH_CHECK = 5,
        /// <summary>
        /// MAN_HEALTHCHK is MAN_HEALTH_CHECK (5).
        /// </summary>
        MAN_HEALTHCHK = MAN_HEALTH_CHECK,
        MAN_LICENSE = 6,
        MAN_REMOTE = 7,
        MAN_SYSTEM = 8
    }

    public enum MAX_CHANNEL_COUNT
    {
        // stored negated; CheckDeviceFullBeforeRegister multiplies it by -1
        MAX_CHANNEL_FOR_CAMERA64_1 = -64
    }

    public enum MESSAGE_TYPE
    {
        ERROR_LOG = 1,
        LIVE_PREVIEW_LOG = 3
    }

    public enum NETWORK_PROTOCOL
    {
        // same field as DEVICE_PROTOCOL_TYPE.DPT_SVNP (m_nDeviceProtocolType)
        ONVIF = 1
    }

    [Flags]
    public enum NICAP_VIDEO
    {
        /// <summary>
        /// Two separate bits: IV | PD = 3, and each is tested with &amp;.
        /// </summary>
        IV = 1,
        PD = 2
    }

    public enum NIW_PROTOCOL_TYPE
    {
        NIW_PROTOCOL_TYPE_CAB = 1
    }

    public enum NIW_VIDEO_PROFILE
    {
        /// <summary>
        /// Four profiles, 0 to 3, each with two or three other names; 0, the live profile, is also
        /// the default of CameraVideoProfileInfo.m_nVideoProfile.
        /// </summary>
        NIW_VIDEO_PROFILE_LIVE = 0,
        LiveSecond = NIW_VIDEO_PROFILE_LIVE,
        NIW_VIDEO_PROFILE__LIVE = NIW_VIDEO_PROFILE_LIVE,
        NIW_VIDEO_PROFILE_SECONDARY = 1,
        LiveTenth = NIW_VIDEO_PROFILE_SECONDARY,
        NIW_VIDEO_PROFILE__LIVE2 = NIW_VIDEO_PROFILE_SECONDARY,
        NIW_VIDEO_PROFILE_RECORD = 2,
        NIW_VIDEO_PROFILE__RECORD = NIW_VIDEO_PROFILE_RECORD,
        RecordSecond = NIW_VIDEO_PROFILE_RECORD,
        NIW_VIDEO_PROFILE_MOBILE = 3,
        EncodingSecond = NIW_VIDEO_PROFILE_MOBILE,
        NIW_VIDEO_PROFILE__MOBILE = NIW_VIDEO_PROFILE_MOBILE
    }

    public enum NTP_SET_MODE
    {
        /// <summary>
        /// NTPInfo.Initialize stores default(NTP_SET_MODE), which is 0, not MANUAL.
        /// </summary>
        MANUAL = 1
    }

    public enum OUTPUT_LEVEL
    {
        /// <summary>
        /// IMPORTANT (1) and NORMAL (3) line up with LOG_LEVEL's error and debug levels.
        /// </summary>
        IMPORTANT = 1,
        NORMAL = 3
    }

    [Flags]
    public enum QUERY_MODE
    {
        /// <summary>
        /// Operation codes are sequential numbers from 1 to 52, all below 0x10000.
        /// </summary>
        COMPACT_DB = 1,
        CREATE_ACTION = 2,
        CREATE_AUDIO = 3,
        CREATE_CAMERA = 4,
        CREATE_DEVICE = 5,
        CREATE_EVENTRULE = 6,
        CREATE_IO = 7,
        CREATE_IO_BOARD = 8,
        CREATE_MASTER = 9,
        CREATE_NIV_USER_GROUP = 10,
        CREATE_NVR_USER = 11,
        CREATE_PTZ = 12,
        CREATE_STORAGE = 13,
        CREATE_TAGGING = 14,
        DELETE_ALL = 15,
        DELETE_DISK_INFO = 16,
        DELETE_GARBAGE = 17,
        DELETE_UNIT = 18,
        GET_ADMINGROUP = 19,
        GET_CAMERA = 20,
        GET_CAMERA_EXT = 21,
        GET_DISKLIST = 22,
        GET_MASTER = 23,
        GET_RULE = 24,
        GET_SCHEDULE = 25,
        GET_SCHEDULE_BACKUP = 26,
        GET_SCHEDULE_REMOTE_BACKUP = 27,
        GET_SERVER = 28,
        GET_SERVER_EXT_I = 29,
        GET_SERVER_EXT_II = 30,
        GET_SITE = 31,
        GET_SITE_EXT_INFO = 32,
        GET_UNIT_LIST_ALL = 33,
        GET_USER = 34,
        GET_USERGROUP = 35,
        GET_USER_MAP = 36,
        INIT_DB = 37,
        INSERT_UNIT = 38,
        QM_UPDATE_DISK_INFO = 39,
        UPDATE_ADMINGROUP = 40,
        UPDATE_ALARM_CONTROL = 41,
        UPDATE_CAMERA = 42,
        UPDATE_EVENT_POLICY = 43,
        UPDATE_MASTER = 44,
        UPDATE_SCHDULE = 45,
        UPDATE_SCHDULE_BACKUP = 46,
        UPDATE_SCHDULE_REMOTEBACKUP = 47,
        UPDATE_SERVER = 48,
        UPDATE_SITE_EXT_INFO = 49,
        UPDATE_SRV_EXT = 50,
        UPDATE_USER = 51,
        UPDATE_USER_MAP = 52,
        // combined with QRY_EXCEPTSTORAGE (DeleteGarbageStorage)
        QRY_READ = 0x10000,
        /// <summary>
        /// The modifier bits sit above every operation code: DELETE_GARBAGE (17, 0x11) | QRY_READ |
        /// QRY_EXCEPTSTORAGE is 0x30011, and &amp; 0xFFFF gives back 0x11.
        /// </summary>
        QRY_EXCEPTSTORAGE = 0x20000
    }

    public static class RECORDING_CFG_TYPE
    {
        /// <summary>
        /// One bit per configuration part, so parts combine with | and are tested with &amp;;
        /// CFG_IMPORT_TYPE builds its all-parts value from these four.
        /// </summary>
        public const int RECORDING_CFG_DEVICE = 1;
        public const int RECORDING_CFG_NETWORK = 2;
        public const int RECORDING_CFG_RECORDING = 4;
        public const int RECORDING_CFG_SYSTEM = 8;
    }

    public enum RECORD_DELETE_TYPE
    {
        IMMEDIATE = 1
    }

    public enum RECORD_ENCRYPT_ALGORITHM
    {
        RECORD_ENCRYPT_ALGORITHM_DEFAULT = 1
    }

    public enum RECORD_ENCRYPT_TYPE
    {
        /// <summary>
        /// AES128_ECB is 1; RecordInfo.Initialize stores 0, which names no member here.
        /// </summary>
        AES128_ECB = 1
    }

    public enum RECORD_SUB_FAIL
    {
        /// <summary>
        /// SUCCESS is 2, not 0: a zero result here is NONE, so a "nonzero means failure" test does
        /// not fit this enum.
        /// </summary>
        NONE = 0,
        NOT = 1,
        SUCCESS = 2,
        UNKNOWN_FAIL = 3
    }

    [Flags]
    public enum RECORD_TYPE
    {
        /// <summary>
        /// Bit n of a record type is bit n + 18 among UNIT_STATUS's RECORD_ bits: MOTION 2 &lt;&lt;
        /// 18 = 524288 = RECORD_MOT, and LOSS_ANALYZER 128 &lt;&lt; 18 = RECORD_LOSS_ANALYZER.
        /// </summary>
        CONTI = 1 << 0,
        MOTION = 1 << 1,
        SENSOR = 1 << 2,
        MANUAL = 1 << 3,
        PRE_ALARM = 1 << 4,
        LPD = 1 << 5,
        LOWLUX_ANALYZER = 1 << 6,
        LOSS_ANALYZER = 1 << 7
    }

    public enum REC_FRAME_TYPE
    {
        /// <summary>
        /// ALL_FRAMES is the same 0, which is also the value of a field never set; REC_FRAME_I is
        /// 1.
        /// </summary>
        REC_FRAME_ALLFRAME = 0,
        ALL_FRAMES = REC_FRAME_ALLFRAME,
        REC_FRAME_I = 1
    }

    public enum REQ_OPERATION
    {
        // the iSCSI disk-added marker written as 55
        DEL_ADMIN_INFO_ISCSI_ONLY = 55
    }

    public enum REQ_TYPE
    {
        /// <summary>
        /// Command codes run from 1 to 75, with aliases on some codes; a handler for CREATE also
        /// receives ADD and MAC_ADDRESS_CHANGE, because the values are identical.
        /// </summary>
        AUTHORIZE = 1,
        AUTO_DISK_DISTRIBUTION = 2,
        AUTO_SCAN_DEVICE = 3,
        CHECK_LICENSE_START = 4,
        CHECK_WINDOWS_EVENT = 5,
        CMD_GROUP_SYSTEM = 6,
        CONNECT_DEVICE = 7,
        /// <summary>
        /// REQ_CONNECT_DEVICE equals CONNECT_DEVICE (7).
        /// </summary>
        REQ_CONNECT_DEVICE = CONNECT_DEVICE,
        CONNECT_NETWORK_DISK = 8,
        CONNECT_STORAGE = 9,
        // a MAC change registers a new device and is answered as CREATE/DEVICE/53
        CREATE = 10,
        ADD = CREATE,
        MAC_ADDRESS_CHANGE = CREATE,
        CREATE_OBJECT = 11,
        DATA_ADD_OBJECT = 12,
        DATA_UPDATE_OBJECT = 13,
        // device removals sent as RESPONSE or REQ_REMOVE_CHILD are answered under DELETE
        DELETE = 14,
        REQ_REMOVE_CHILD = DELETE,
        RESPONSE = DELETE,
        DELETE_RECORD_DATA = 15,
        DIRECT_CTRL = 16,
        DISCONNECT = 17,
        DISCONNECT_DEVICE = 18,
        DISCONNECT_DEVICE_AFTER_REGISTER = 19,
        EVENT_RESPONSE = 20,
        EXPORT_CONFIG = 21,
        GET = 22,
        GET_MONITORING_CAMERA_INFO = 23,
        GET_MONITORING_SERVER_INFO = 24,
        GET_NETWORK_INFO = 25,
        GET_OBJECT = 26,
        GET_TIMEZONE_INFO = 27,
        GET_UNITINFO = 28,
        // import: TestDB asks for it, the storage is sent SET/SUB_CONFIG_IMPORT and its reply lands under IMPORT_CONFIG
        IMPORT_CONFIG = 29,
        REQ_RECOVERY_EXPORTED_SETUP = IMPORT_CONFIG,
        // reset: queued as INIT_CONFIG, run by ProcRequestWait, sent to storage as CFG_INIT and answered as INIT_CONFIG
        INIT_CONFIG = 30,
        CFG_INIT = INIT_CONFIG,
        REQ_INITIALIZE = INIT_CONFIG,
        SYSTEM_INITIALIZE_END = INIT_CONFIG,
        IP_INSTALL_DEVICE = 31,
        LOGIN = 32,
        LOGOUT = 33,
        MOD_CAMERA_VIDEO_INFO = 34,
        PROPERTY = 35,
        REBOOT = 36,
        // the warm-boot reconnect is answered like a reconnect
        RECONNECT_DEVICE = 37,
        SYS_CONNECT_DEV = RECONNECT_DEVICE,
        REMOTE_AUTOSCAN_DEVICE = 38,
        REMOTE_SET_SSL_CONFIG = 39,
        REMOTE_SYSTEM_CMD = 40,
        REMOTING = 41,
        REQUEST = 42,
        REQUEST_COMMAND = 43,
        REQUEST_RELOADPROFILE = 44,
        REQUEST_SET = 45,
        REQUEST_SET_USE = 46,
        REQ_CONTROL = 47,
        REQ_DEVICE_INFO = 48,
        REQ_DEVICE_LOGIN = 49,
        REQ_DISCOVER = 50,
        REQ_REGISTER_OBJ = 51,
        REQ_RESTART_MSTR_CLIENT_MAN = 52,
        REQ_RE_START_SERVER_MAN = 53,
        REQ_STORAGE = 54,
        RESTART_DEVICE_POWER = 55,
        RESUME_RECORDING = 56,
        RQ_ACK = 57,
        SERVICE_RESTART = 58,
        SERVICE_STOP = 59,
        SET_MONITORING = 60,
        SET_OBJECT = 61,
        SET_OUTOFBAND = 62,
        SET_SEARCH = 63,
        SET_SSL = 64,
        SET_UNIT = 65,
        START_LAST_SERVICE = 66,
        STOP_LAST_SERVICE = 67,
        STOP_RECORDING = 68,
        STORAGE_SERVICE_RESTART = 69,
        STORAGE_SERVICE_START = 70,
        SYSTEM_REBOOT = 71,
        SYSTEM_SHUTDOWN = 72,
        // the re-add half of a device move is answered under UPDATE/SET_DEVICE
        UPDATE = 73,
        REQ_ADD_CHILD = UPDATE,
        UPDATE_OBJECT = 74,
        // its own command: a device reconnect (OnEventCodecReconnect) as well as the import sent to the storage
        SET = 75
    }

    public enum RES_CODE
    {
        /// <summary>
        /// All five success names are 0; the other codes run from 1 to 111 without aliases.
        /// </summary>
        SUCCESS = 0,
        ERR_SUCCESS = SUCCESS,
        NVR_OK = SUCCESS,
        RC_OK = SUCCESS,
        RES_SUCCESS = SUCCESS,
        /// <summary>
        /// Several nonzero codes carry success-like names (OK_NOTICE_DISK_ADDED 55,
        /// OK_NOTICE_DISK_SPACE_CHECK_DONE 83, SUCCESS_NO_CHANGE 105), so a test for == SUCCESS
        /// treats them as not successful.
        /// </summary>
        CODE_FAILED_NO_UNIT = 1,
        CODE_PROCESSING_FAILED = 2,
        CODE_REQUEST_ERROR = 3,
        CONNECT_FAIL = 4,
        CONNECT_TIMEOUT = 5,
        DB_CREATE_UNIT = 6,
        DB_SAVE_FAIL = 7,
        DEVICE_DISCONNECTED = 8,
        /// <summary>
        /// DEVICE_MAC_ADDRESS_DUPLICATED (9) and DEVICE_MAC_DUPLICATION (10) are different codes
        /// despite their similar names.
        /// </summary>
        DEVICE_MAC_ADDRESS_DUPLICATED = 9,
        DEVICE_MAC_DUPLICATION = 10,
        DEVICE_TYPE_NOT_SUPPORTED = 11,
        DEVICE_TYPE_UPDATE_INFORMATION = 12,
        DISK_ALLOCATION_ERROR = 13,
        DUPLICATION_NAME_UNKNOWNID = 14,
        DUPLICATION_UID = 15,
        ERR_ALREADY_LOGIN = 16,
        ERR_CRITICAL = 17,
        ERR_DEBUG = 18,
        ERR_FAIL = 19,
        ERR_INVALID_CLIENT_VERSION = 20,
        ERR_INVALID_LICENSE = 21,
        ERR_INVALID_PASSWORD = 22,
        ERR_INVALID_UNAUTH = 23,
        ERR_LOGIN_NOT_ALLOWED = 24,
        ERR_MAJOR = 25,
        ERR_MINOR = 26,
        ERR_NOT_CONNECTED_REMOTE = 27,
        ERR_NOT_READY_SERVICE = 28,
        ERR_OBJECT_LIST_FAILED = 29,
        ERR_OCCURRED_OTHER = 30,
        ERR_OVER_MAX_USER_COUNT = 31,
        ERR_REDUNDANT_DEVICE = 32,
        ERR_REDUNDANT_STORAGE = 33,
        ERR_REMOTE_REQUEST_FAIL = 34,
        ERR_RESPONSE_FAIL = 35,
        ERR_UNKNOWN = 36,
        ERR_UNKNOWN_OBJECT = 37,
        ERR_UPDATE_ACTIVATED_DISK_INFO = 38,
        ERR_UPDATE_DB = 39,
        ERR_USER_NOT_FOUND = 40,
        E_CANNOT_FIND_UNIT_IN_OBJLIST = 41,
        E_UPDATE_FAIL = 42,
        FAIL_CFG_IMPORT_OTHER = 43,
        FAIL_COMMON = 44,
        FAIL_CREATE_PROCESS = 45,
        FAIL_DB_ADD_UNIT_TO_OBJLIST = 46,
        FAIL_DB_QUERY = 47,
        FAIL_DUPLICATE_CAMERA_NAME = 48,
        FAIL_DUPLICATE_DEVICE_OID = 49,
        FAIL_INVALED_STORAGE_ID = 50,
        FAIL_INVALID_INSTANCE = 51,
        FAIL_INVALID_STORAGE_STATUS = 52,
        FAIL_LIMIT_CAMERA_COUNT_PER_DEVICE = 53,
        FAIL_LOCAL_DB = 54,
        // the iSCSI disk-added marker written as 55
        OK_NOTICE_DISK_ADDED = 55,
        FAIL_OBJ_LIST = 56,
        FAIL_TO_UPDATE_DEVICE_ADDR_DUPLICATE = 57,
        FAIL_TO_UPDATE_DEVICE_MAC_DUPLICATE = 58,
        FAIL_TO_UPDATE_UNIT_DB = 59,
        FAIL_TO_UPDATE_UNIT_NAME_DUPLICTE = 60,
        FAIL_TO_UPDATE_UNIT_OBJLIST = 61,
        FAIL_UNCHANGED = 62,
        INVALID_DISK = 63,
        INVALID_REQUEST = 64,
        INVALID_RIGHT = 65,
        INVALIED_DEVICE_ID = 66,
        INVAL_FORMAT = 67,
        IN_PROCESS = 68,
        LICENSE_OVER = 69,
        MAX_DEVICE = 70,
        NETWORK_FAIL = 71,
        NOT_CONNECTED = 72,
        NO_PERMISSION = 73,
        NO_SRC_VALUE = 74,
        NVR_ERR_ALREADY_EXIST_INFO = 75,
        NVR_ERR_DATABASE_QUERY = 76,
        NVR_ERR_DUPLICATED_INFO = 77,
        NVR_ERR_INVALID_PARAM = 78,
        NVR_ERR_NETWORK_DRV_LIST_FULL = 79,
        NVR_ERR_NOT_REGISTERED_UNIT = 80,
        NVR_ERR_NO_CONNECTIONSERVER = 81,
        NVR_ERR_WRONG_VALUE = 82,
        OK_NOTICE_DISK_SPACE_CHECK_DONE = 83,
        RC_ASK_FORCE_UPDATE = 84,
        RC_DB_ERROR = 85,
        RC_DUPLICATED_PORT = 86,
        RC_FAIL = 87,
        RC_FILESYTEM_BUSY = 88,
        RC_FIRSTRUN_MAIN_W = 89,
        RES_CODE_SVR_INVALID_ACTIVE_DEVICE = 90,
        RES_CODE_UNIT_NOT_FOUND = 91,
        RES_COMPLETE_RECORDING_SETTING_WITH_DISK_REALLOCATION = 92,
        RES_FAIL_INVALID_ARG = 93,
        RES_FAIL_MSTR_SYS_DB_QUERY = 94,
        RES_FAIL_MSTR_SYS_UNIT_INVALID = 95,
        RES_FAIL_UPDATE_UNIT = 96,
        RES_FAIL_UPDATE_UNIT_OBJLIST = 97,
        RES_NOT_DISPATCH_EVENT = 98,
        RES_RESTART_MSTR_CLIENT_CONNECT = 99,
        RES_RESTART_MSTR_CLIENT_DISCONNECT = 100,
        SET_SIMPLE_UNIT_FAIL = 101,
        STORAGE_DISCONNECTED = 102,
        STORAGE_DISK_NAME_DUPLICATE = 103,
        STORAGE_NOT_FOUND = 104,
        SUCCESS_NO_CHANGE = 105,
        UNKNOWN = 106,
        UNKNOWN_ERROR = 107,
        UNLICENSED_ERROR = 108,
        UPDATE_STORAGE_DB_FAIL = 109,
        WARNING_DISK_CHANNEL_LIMIT = 110,
        WRONG_INPUT = 111
    }

    public enum RET_TYPE
    {
        /// <summary>
        /// Below FAIL the codes are distinct negatives from -2 to -5: a test for &lt; 0 catches
        /// every failure, while == FAIL catches only -1.
        /// </summary>
        APP_FAIL_WEAK = -5,
        RET_OUT_OF_RESOURCE = -4,
        ERR_UNKNOWN_OBJECT = -3,
        ERR_UNKNOWN = -2,
        // failure spellings that callers compare with each other
        FAIL = -1,
        APP_FAIL = FAIL,
        ERROR = FAIL,
        ERROR_PROCESS = FAIL,
        ERR_FAIL = FAIL,
        NODATA = FAIL,
        RESPONSE_FAILURE = FAIL,
        RESULT_FAIL = FAIL,
        RESULT_FAILURE = FAIL,
        RET_ERR = FAIL,
        RET_ERROR = FAIL,
        RET_FAIL = FAIL,
        RET_FAILURE = FAIL,
        RET_NO_DATA = FAIL,
        RET_TYPE_FAIL = FAIL,
        RT_ERROR = FAIL,
        // every success spelling is 0: callers compare results across files and with literal 0
        SUCCESS = 0,
        APP_SUCCESS = SUCCESS,
        OK = SUCCESS,
        RESULT_SUCCESS = SUCCESS,
        RET_OK = SUCCESS,
        RET_SUCCESS = SUCCESS,
        RET_TYPE_SUCCESS = SUCCESS,
        RT_OK = SUCCESS,
        RT_SUCCESS = SUCCESS
    }

    /// <summary>
    /// No members, so ScheduleLine.m_ScheduleType holds 0 unless a number is cast in.
    /// </summary>
    public enum SCHEDULE_TYPE
    {

    }

    public enum SERVER_MODE
    {
        WORKING = 1
    }

    public enum STORAGE_SERVER_DEPTH
    {
        // depth under the storage: device 1, its cameras and alarms 2, videos 3
        ALARM_IN = 2,
        /// <summary>
        /// ALARM_IN, ALARM_OUT and CAMERA are all 2, so a switch over this enum can label only one
        /// of them.
        /// </summary>
        ALARM_OUT = 2,
        CAMERA = 2,
        VIDEO_IN = 3
    }

    public enum STORAGE_SETUP_MODE
    {
        SSM_UPDATE_FORCE = 1
    }

    public enum SUB_COMMAND_TYPE
    {
        // OnResponse tests the CREATE/DEVICE reply for m_nParam == 53
        NEW_DEVICE_AND_REGISTER_INFO_CHANGE = 53
    }

    public enum SUB_EVENT_TYPE
    {
        /// <summary>
        /// SUB_EVENT_NONE is NONE (0), the value of a field never set; the other codes run from 1
        /// to 71 without aliases.
        /// </summary>
        NONE = 0,
        SUB_EVENT_NONE = NONE,
        BACKUP_TYPE_MANUAL = 1,
        CAMERA_RECORD_DISK = 2,
        CLIENT_EVENT_CONNECTED = 3,
        CONNECT_DEVICE__UNIT = 4,
        DEFAULT_SUB_EVENT = 5,
        GET_DISK_INFO = 6,
        LOCALDB_SYSTEM_CLIENTINFO = 7,
        MAX_PRERECTIMESEC_CHANGED = 8,
        MSTR_UPDATED_CODEC = 9,
        MSTR_UPDATED_VIDEO = 10,
        NTP_CONFIG_CHANGE = 11,
        RECORD_BY_EVENT_RULE = 12,
        STATUS = 13,
        STAT_STORAGE = 14,
        STORAGE_DISK_ALLOC = 15,
        STORAGE_INFO = 16,
        STORAGE_RECORD_UNIT_UPDATE = 17,
        STORAGE_SYSTEM_CFG_UPDATED = 18,
        STOR_SERVER_START = 19,
        SUB_LANGUAGE_CHANGE = 20,
        SUB_NOTIFY_ACTIVE_CAMERA_LIST = 21,
        SUB_NOTIFY_ADD_CAMERA = 22,
        SUB_NOTIFY_ADD_ELV_ACTION = 23,
        SUB_NOTIFY_ADD_GROUP = 24,
        SUB_NOTIFY_ADD_IPDEVICE = 25,
        SUB_NOTIFY_ADD_SERIALPORT = 26,
        SUB_NOTIFY_CAMERA = 27,
        SUB_NOTIFY_CAMERA_LIMIT = 28,
        SUB_NOTIFY_CAMERA_LIST = 29,
        SUB_NOTIFY_CHECK_IPDEVICE = 30,
        SUB_NOTIFY_DELAY_STOP_CAMERA = 31,
        SUB_NOTIFY_DEL_CAMERA = 32,
        SUB_NOTIFY_DEL_ELV_ACTION = 33,
        SUB_NOTIFY_DEL_GROUP = 34,
        SUB_NOTIFY_DEL_IPDEVICE = 35,
        SUB_NOTIFY_DEL_SERIALPORT = 36,
        SUB_NOTIFY_DEVICE_DATA = 37,
        SUB_NOTIFY_DEVICE_DATA_FOR_MONITOR = 38,
        SUB_NOTIFY_DEVICE_INFO = 39,
        SUB_NOTIFY_DEVICE_SERVERLIST = 40,
        SUB_NOTIFY_DO_CONNECTION_TEST_IPDEVICE = 41,
        SUB_NOTIFY_DO_SEARCH_IPDEVICE = 42,
        SUB_NOTIFY_ELV_ACTION_LIST = 43,
        SUB_NOTIFY_ELV_ACTION_LIST_IN_SCD = 44,
        SUB_NOTIFY_ELV_CAMERA_ACTION_LIST = 45,
        SUB_NOTIFY_EVENTALERT = 46,
        SUB_NOTIFY_GROUP = 47,
        SUB_NOTIFY_GROUP_LIST = 48,
        SUB_NOTIFY_IPACCESS_POLICY = 49,
        SUB_NOTIFY_IPDEVICE = 50,
        SUB_NOTIFY_IPDEVICE_LIST = 51,
        SUB_NOTIFY_SERIALPORT_LIMIT = 52,
        SUB_NOTIFY_SERIALPORT_LIST = 53,
        SUB_NOTIFY_SET_CAMERA = 54,
        SUB_NOTIFY_SET_ELV_ACTION = 55,
        SUB_NOTIFY_SET_ELV_SERIAL_INFO = 56,
        SUB_NOTIFY_SET_EVENTALERT = 57,
        SUB_NOTIFY_SET_GROUP = 58,
        SUB_NOTIFY_SET_IPACCESS_POLICY = 59,
        SUB_NOTIFY_SET_IPDEVICE = 60,
        SUB_NOTIFY_SET_SERIALPORT = 61,
        SUB_NOTIFY_START_CAMERA = 62,
        SUB_NOTIFY_STOP_CAMERA = 63,
        SUB_UNIT_STATUS_CHANGED_ACTIVATE_DEACTIVATE_CAMERA = 64,
        SUB_UNIT_STATUS_CHANGED_ACTIVATE_DEACTIVATE_STORAGE = 65,
        SUB_UNIT_STATUS_CHANGED_PRE_RECORD_TIME = 66,
        UNDEFINED = 67,
        UNKNOWN = 68,
        UPDATE_CAMERA_ACTIVATION = 69,
        UPDATE_CSCONNECTED = 70,
        VIDEO_INFO_UPDATE = 71
    }

    public enum SUB_REQ_TYPE
    {
        /// <summary>
        /// 0 is DEFAULT_SUB_REQ, so a request whose sub-type was never set reads as the default.
        /// </summary>
        DEFAULT_SUB_REQ = 0,
        ADD_ARCHIVING_SCHEDULE = 1,
        ADD_DEVICE = 2,
        ADD_HOLIDAY = 3,
        ADD_SCHEDULE = 4,
        ADD_STORAGE = 5,
        /// <summary>
        /// REGISTER_STORAGE equals ADD_STORAGE (5).
        /// </summary>
        REGISTER_STORAGE = ADD_STORAGE,
        AUTO_RECONNECT = 6,
        CAMERA = 7,
        CAMERA_DISK = 8,
        CAMERA_RECORD_EXP_HOUR = 9,
        CAMERA_SETTING = 10,
        CFG_INIT_STORAGE = 11,
        CONNECT_DEVICE = 12,
        CONNECT_MAC_DEVICE = 13,
        CREATE_ARCHIVING_SCH = 14,
        CREATE_NETWORKDISK = 15,
        DATA_ADD_OBJECT__SYSTEM = 16,
        DATA_UPDATE_OBJECT__SYSTEM = 17,
        DELETE_UNIT = 18,
        DEVICE_ID = 19,
        DEVICE_RECONNECT = 20,
        DEVICE_UPDATE = 21,
        DISCONNECT_FOR_CHANGE_UNIT = 22,
        FROM_STORAGE = 23,
        GET_ADMIN_USER = 24,
        GET_ARCHIVING_SCHEDULE = 25,
        GET_ARCHIVING_SCHEDULE_ARRAY = 26,
        GET_CLIENT_INFO = 27,
        GET_DISK_INFO = 28,
        GET_LIST = 29,
        GET_LIST_TREE = 30,
        GET_MASTERSERVER = 31,
        GET_ME = 32,
        GET_NETWORK_STORAGE = 33,
        GET_SSL = 34,
        GET_VIDEO_INFO = 35,
        HALT_CLIENT = 36,
        LOGIN_SESSION = 37,
        LOGOUT_FORCE = 38,
        MANUAL_CONNECT = 39,
        MODIFY_SCHEDECULE = 40,
        MSTR_PHYSICAL_RELOADPROFILE = 41,
        NAS = 42,
        NETWORKDISK_ID = 43,
        REC_CANCEL_EVENT_RECORD = 44,
        // device deletes (STORAGE_ID, DELETE_DEVICE, DEVICE) come back as REMOVE_DEVICE; a MAC change sent as UPDATE comes back as DEVICE
        REMOVE_DEVICE = 45,
        DELETE_DEVICE = REMOVE_DEVICE,
        DEVICE = REMOVE_DEVICE,
        STORAGE_ID = REMOVE_DEVICE,
        UPDATE = REMOVE_DEVICE,
        REQ_ADD = 46,
        REQ_AD_INIT = 47,
        REQ_SET_RECORD_OPTION_TO_STORAGE = 48,
        REQ_SET_RECORD_TO_STORAGE = 49,
        REQ_SYNC = 50,
        ROUNDABOUT_SEARCH_CONDITION = 51,
        SCHEDULE_ID = 52,
        // sent as m_nParam and read back as the MAC-delete marker 53
        DELETE_DEVICE_TRUE = 53,
        SCHEDULE_MODE = 54,
        SERVER_ID = 55,
        SET_ACTIVATED_ALARMOUT = 56,
        SET_ACTIVATED_CAMERA = 57,
        SET_CAMERA = 58,
        SET_CAMERA_ACTIVATION = 59,
        SET_CAMERA_AV = 60,
        /// <summary>
        /// SUB_UPDATE_CAMERA_AV equals SET_CAMERA_AV (60).
        /// </summary>
        SUB_UPDATE_CAMERA_AV = SET_CAMERA_AV,
        SET_CAMERA_RECORD_INFO = 61,
        // device update: re-register, or remove (answered as REPLACE_DEVICE) then re-add (answered as SET_DEVICE)
        SET_DEVICE = 62,
        REPLACE_DEVICE = SET_DEVICE,
        SUB_UPDATE_DEVICE = SET_DEVICE,
        UPDATE_DEVICE = SET_DEVICE,
        SET_DEVICE_CFG = 63,
        SET_DEVICE_DISABLE = 64,
        SET_DEVICE_MAC = 65,
        /// <summary>
        /// SUB_UPDATE_DEVICE_MAC equals SET_DEVICE_MAC (65).
        /// </summary>
        SUB_UPDATE_DEVICE_MAC = SET_DEVICE_MAC,
        SET_HOLIDAY = 66,
        SET_RECORD_INFO = 67,
        SET_SCH = 68,
        SET_SERVER_MODE = 69,
        /// <summary>
        /// Each SUB_UPDATE_ name below shares its SET_ value: storage disk 70, DTPR status 71,
        /// storage record 72, system set 74 and video info 76.
        /// </summary>
        SET_STORAGE_DISK = 70,
        SUB_UPDATE_STORAGE_DISK = SET_STORAGE_DISK,
        SET_STORAGE_DTPR_STATUS = 71,
        SUB_UPDATE_STORAGE_DISK_RECORD = SET_STORAGE_DTPR_STATUS,
        SET_STORAGE_RECORD = 72,
        SUB_UPDATE_STORAGE_RECORD = SET_STORAGE_RECORD,
        SET_STORAGE_SERVER = 73,
        SET_SYSTEM_SET = 74,
        SUB_UPDATE_SYSTEM_SETTING = SET_SYSTEM_SET,
        SET_USER = 75,
        SET_VIDEO_INFO = 76,
        SUB_UPDATE_VIDEO_INFO = SET_VIDEO_INFO,
        SNMP_RECV = 77,
        STORAGE_CONNECT = 78,
        STORAGE_INFO = 79,
        STOR_DISK = 80,
        SUB_ADD_CAMERA = 81,
        SUB_ADD_ELV_ACTION = 82,
        SUB_ADD_GROUP = 83,
        SUB_ADD_IPDEVICE = 84,
        SUB_ADD_SERIALPORT = 85,
        SUB_CHECK_IPDEVICE = 86,
        SUB_CONFIG_IMPORT = 87,
        SUB_CREATE = 88,
        SUB_DELAY_STOP_CAMERA = 89,
        SUB_DELETE = 90,
        SUB_DEL_CAMERA = 91,
        SUB_DEL_ELV_ACTION = 92,
        SUB_DEL_GROUP = 93,
        SUB_DEL_IPDEVICE = 94,
        SUB_DEL_SERIALPORT = 95,
        SUB_DO_CONNECTION_TEST_IPDEVICE = 96,
        SUB_DO_SEARCH_IPDEVICE = 97,
        SUB_GET_ACTIVE_CAMERA_LIST = 98,
        SUB_GET_CAMERA = 99,
        SUB_GET_CAMERA_LIMIT = 100,
        SUB_GET_CAMERA_LIST = 101,
        SUB_GET_DEVICE_DATA = 102,
        SUB_GET_DEVICE_DATA_FOR_MONITOR = 103,
        SUB_GET_DEVICE_INFO = 104,
        SUB_GET_DEVICE_SERVERLIST = 105,
        SUB_GET_ELV_ACTION_LIST = 106,
        SUB_GET_ELV_ACTION_LIST_IN_SCD = 107,
        SUB_GET_ELV_CAMERA_ACTION_LIST = 108,
        SUB_GET_EVENTALERT = 109,
        SUB_GET_GROUP = 110,
        SUB_GET_GROUP_LIST = 111,
        SUB_GET_IPACCESS_POLICY = 112,
        SUB_GET_IPDEVICE = 113,
        SUB_GET_IPDEVICE_LIST = 114,
        SUB_GET_SERIALPORT_LIMIT = 115,
        SUB_GET_SERIALPORT_LIST = 116,
        SUB_SET_CAMERA = 117,
        SUB_SET_ELV_ACTION = 118,
        SUB_SET_ELV_SERIAL_INFO = 119,
        SUB_SET_EVENTALERT = 120,
        SUB_SET_GROUP = 121,
        SUB_SET_IPACCESS_POLICY = 122,
        SUB_SET_IPDEVICE = 123,
        SUB_SET_SERIALPORT = 124,
        SUB_START_CAMERA = 125,
        SUB_STOP_CAMERA = 126,
        SUB_UPDATE_ALARMOUT_ACTIVATE = 127,
        SUB_UPDATE_ALARM_PRESET = 128,
        SUB_UPDATE_ARCHIVING_SCHEDULE = 129,
        SUB_UPDATE_CAMERA_ACTIVATE = 130,
        SUB_UPDATE_CAMERA_BASIC = 131,
        SUB_UPDATE_CAMERA_DISK = 132,
        SUB_UPDATE_CAMERA_EVENT = 133,
        /// <summary>
        /// SUB_UPDATE_CAMERA_RECEVENT (134) and SUB_UPDATE_CAMERA_REC_EVENT (136) are different
        /// codes despite near-identical names.
        /// </summary>
        SUB_UPDATE_CAMERA_RECEVENT = 134,
        SUB_UPDATE_CAMERA_RECORD = 135,
        SUB_UPDATE_CAMERA_REC_EVENT = 136,
        SUB_UPDATE_CAMERA_SCHEDULE = 137,
        SUB_UPDATE_CLIENT_INFO = 138,
        SUB_UPDATE_DEVICE_CHANGE = 139,
        SUB_UPDATE_DEVICE_NETWORK = 140,
        SUB_UPDATE_SIMPLE_UNIT_WITH_STORAGE = 141,
        SUB_UPDATE_SSL_CONFIG = 142,
        SUB_UPDATE_STORAGE = 143,
        SUB_UPDATE_STORAGE_BASIC = 144,
        SUB_UPDATE_STORAGE_NETWORK = 145,
        SUB_UPDATE_SYSTEM_TIME = 146,
        SUB_UPDATE_USER = 147,
        SUB_UPDATE_VACAMERA_LIST = 148,
        SYS_CONNECT_DEV__RESTART_DATA_SYSTEM = 149,
        SYS_CONNECT_DEV__SYSTEM = 150,
        UNIT_CHANGE = 151,
        UNIT_STATUS = 152,
        UPDATE_ARCHIVING_SCHEDULE_WHEN_CAMERA_DELETED = 153,
        UPDATE_RECORDING_FOLDER = 154,
        UPDATE_STORAGE = 155,
        USER = 156,
        USER_CHECK_ID = 157,
        USER_GROUP = 158,
        VIDEOS_GETINFO = 159,
        VW_CAMERA_LICENSE = 160
    }

    [Flags]
    public enum SYSTEM_INIT_TYPE
    {
        /// <summary>
        /// Parts combine as bits: all four give 15, and network plus recording gives 6.
        /// </summary>
        E_INIT_HARDWARE = 1,
        E_INIT_NETWORK = 2,
        E_INIT_RECORDING = 4,
        E_INIT_SYSTEM = 8
    }

    [Flags]
    public enum UNIT_CAP
    {
        /// <summary>
        /// A single capability bit, tested with &amp;.
        /// </summary>
        VIDEO_SET_NVP = 1
    }

    [Flags]
    public enum UNIT_STATUS
    {
        // no bit set; the video fallbacks test NONE (SetCameraVideoSource) and STATUS_NORMAL (OnGetVideoInfo) for the same thing
        NONE = 0,
        CONNECTION_NONE = NONE,
        STATUS_NONE = NONE,
        STATUS_NORMAL = NONE,
        // a status not known yet: kept at start (InitUnitStatus), refused on connect (UpdateDeviceObjlistWithEvent)
        UNDEFIND = -1,
        UNIT_STATUS_NORMAL = NONE,
        // a connected storage gets AddUnitStatus(1)
        CONNECTION_USED = 1,
        ACTIVE = CONNECTION_USED,
        IS_CONN = CONNECTION_USED,
        /// <summary>
        /// Connection states are separate bits from 1 &lt;&lt; 1 to 1 &lt;&lt; 4, so several can be
        /// set at once; e.g. CONNECTION_USED | DISCONNECTED = 17.
        /// </summary>
        CONNECTION_ING = 1 << 1,
        CONNECTION_FAIL = 1 << 2,
        DISABLE = 1 << 3,
        DISCONNECTED = 1 << 4,
        D_SELECTED = 1 << 5,
        ENABLE = 1 << 6,
        ERR_LOGIN_CREDENTIAL = 1 << 7,
        EXIST = 1 << 8,
        LOGIN_DENY_BY_MASTER = 1 << 9,
        MODEL = 1 << 10,
        PING_SUPPORTED = 1 << 11,
        // UpdateDeviceRegister re-registers a device whose status is 4096
        DEVICE_DISABLE = 1 << 12,
        RECONFIG = 1 << 13,
        SERVER_REG_WAIT = 1 << 14,
        STATUS_VIDEO_NOT_SUPPORTED = 1 << 15,
        UNIT_REMOVED = 1 << 16,
        USE_STATUS_ACTIVATION = 1 << 17,
        /// <summary>
        /// The RECORD_ bits are RECORD_TYPE's bits moved up by 18; e.g. RECORD_MAN is 8 &lt;&lt; 18
        /// = 2097152.
        /// </summary>
        RECORD_CONT = 1 << 18,
        RECORD_MOT = 1 << 19,
        RECORD_SEN = 1 << 20,
        RECORD_MAN = 1 << 21,
        RECORD_PRE_ALARM = 1 << 22,
        RECORD_LPD = 1 << 23,
        RECORD_LOWLUX_ANALYZER = 1 << 24,
        RECORD_LOSS_ANALYZER = 1 << 25
    }

    public enum UNIT_TYPE
    {
        // device kinds are 1, 2, 3, 30 (the IDX notes in CheckInvalidUnitFromDB); each device list maps onto them
        SERVER_UNIT = 1,
        DEVICE = SERVER_UNIT,
        DEVICE_RESERVED = SERVER_UNIT,
        DOME_CAMERA = SERVER_UNIT,
        ENC = SERVER_UNIT,
        ENCODER = SERVER_UNIT,
        ENCODER_DEVICE = SERVER_UNIT,
        E_ENCODER = SERVER_UNIT,
        PRIMARY_DEVICE = SERVER_UNIT,
        SERVER_ENCODER = SERVER_UNIT,
        UNIT_DEVICE = SERVER_UNIT,
        /// <summary>
        /// ANALYTICS_SERVER_UNIT (2) and MEDIA_SERVER_UNIT (3) carry many aliases, like SERVER_UNIT
        /// above, so ToString of 1, 2, 3 or 30 may print any of their names.
        /// </summary>
        ANALYTICS_SERVER_UNIT = 2,
        CAMERA_AXIS = ANALYTICS_SERVER_UNIT,
        DEC = ANALYTICS_SERVER_UNIT,
        DECODER_DEVICE = ANALYTICS_SERVER_UNIT,
        DVR = ANALYTICS_SERVER_UNIT,
        E_DECODER = ANALYTICS_SERVER_UNIT,
        IP_DEVICE = ANALYTICS_SERVER_UNIT,
        SECONDARY_DEVICE = ANALYTICS_SERVER_UNIT,
        SERVER_DECODER = ANALYTICS_SERVER_UNIT,
        UNIT_CLOUD_DEVICE = ANALYTICS_SERVER_UNIT,
        UNIT_SMS_STORAGE_DEVICE = ANALYTICS_SERVER_UNIT,
        MEDIA_SERVER_UNIT = 3,
        AVM = MEDIA_SERVER_UNIT,
        CAMERA_MEDIASERVER = MEDIA_SERVER_UNIT,
        DEVICE_OVERLAPPED = MEDIA_SERVER_UNIT,
        DVR_CHANNEL = MEDIA_SERVER_UNIT,
        EXTENDED_DEVICE = MEDIA_SERVER_UNIT,
        E_PAN_CAMERA = MEDIA_SERVER_UNIT,
        IP_SPEAKER = MEDIA_SERVER_UNIT,
        NVR_DEVICE = MEDIA_SERVER_UNIT,
        SERVER_CLIENT = MEDIA_SERVER_UNIT,
        UNIT_GATEWAY = MEDIA_SERVER_UNIT,
        UNIT_LOCAL_STORAGE_DEVICE = MEDIA_SERVER_UNIT,
        /// <summary>
        /// Cameras are 4 under five names.
        /// </summary>
        CAMERA_UNIT = 4,
        CAMERA = CAMERA_UNIT,
        DEVICE_CAMERA = CAMERA_UNIT,
        E_CAMERA = CAMERA_UNIT,
        UNIT_CAMERA = CAMERA_UNIT,
        // the camera's child (CheckInvalidUnitFromDB: ALARM_CONTROL_UNIT, IDX 5, under a camera)
        VIDEO = 5,
        ALARM_CONTROL_UNIT = VIDEO,
        DEVICE_MEDIA = VIDEO,
        UNIT_VIDEO = VIDEO,
        VIDEO_IN = VIDEO,
        VIDEO_SOURCE = VIDEO,
        ACTION = 6,
        ADMINISTRATOR_GROUP = 7,
        ALARM = 8,
        ALARM_IN = 9,
        ALARMIN = ALARM_IN,
        UNIT_ALARMIN = ALARM_IN,
        UNIT_ALARM_IN = ALARM_IN,
        ALARM_OUT = 10,
        ALARMOUT = ALARM_OUT,
        UNIT_ALARMOUT = ALARM_OUT,
        UNIT_ALARM_OUT = ALARM_OUT,
        ARCHIVING_SCHEDULE = 11,
        ARCHVINGSCHEDULE = ARCHIVING_SCHEDULE,
        AUDIO = 12,
        BME = 13,
        CAMERA_RTSP_URI = 14,
        /// <summary>
        /// MASTER_UNIT (15) is what MasterServer's constructor stores.
        /// </summary>
        MASTER_UNIT = 15,
        MASTER = MASTER_UNIT,
        MASTERSERVER = MASTER_UNIT,
        MASTER_SERVER = MASTER_UNIT,
        UNIT_MASTERSERVER = MASTER_UNIT,
        UNIT_MASTER_SERVER = MASTER_UNIT,
        /// <summary>
        /// STORAGE_UNIT (16) has six other names.
        /// </summary>
        STORAGE_UNIT = 16,
        E_LOCAL_STORAGE = STORAGE_UNIT,
        MX_SERVER = STORAGE_UNIT,
        STORAGE = STORAGE_UNIT,
        STORAGE_SERVER = STORAGE_UNIT,
        STORE = STORAGE_UNIT,
        UNIT_STORAGESERVER = STORAGE_UNIT,
        CUSTOMER = 17,
        DEVICE_TEMP = 18,
        DISK = 19,
        ETC = 20,
        EVENTRULE = 21,
        EVENT_POLICY_UNIT = 22,
        GPS = 23,
        GROUP = 24,
        /// <summary>
        /// HOLIDAY (25) is what Holiday's constructor stores.
        /// </summary>
        HOLIDAY = 25,
        E_HOLIDAY = HOLIDAY,
        IOPORT_MODULE = 26,
        IO_BOARD = 27,
        IO_PORT = 28,
        MASTER_CPU = 29,
        ANALYTICS_MASTER_UNIT = 30,
        CAMERA_ONVIF = ANALYTICS_MASTER_UNIT,
        DEVICE_JPEG = ANALYTICS_MASTER_UNIT,
        DEVICE_MONITORING_SERVER = ANALYTICS_MASTER_UNIT,
        DTV_DEVICE = ANALYTICS_MASTER_UNIT,
        E_ALARMIO = ANALYTICS_MASTER_UNIT,
        IO_BOX = ANALYTICS_MASTER_UNIT,
        SERVER_STORAGE = ANALYTICS_MASTER_UNIT,
        UNIT_DEVICE_IO = ANALYTICS_MASTER_UNIT,
        UNIT_FAIL_OVER_DEVICE = ANALYTICS_MASTER_UNIT,
        VIDEO_PUSH_DEVICE = ANALYTICS_MASTER_UNIT,
        MASTER_SYSTEM = 31,
        MONITOR = 32,
        NAS = 33,
        NETWORK_INTERFACE = 34,
        ARCHIVING_TASK = 35,
        PTZDEVICE = 36,
        SCHEDULE_BACKUP_UNIT = 37,
        SCHEDULE_GROUP = 38,
        RECORD_SCHEDULE_GROUP = SCHEDULE_GROUP,
        SCHEDULE_REMOTE_BACKUP_GROUP = 39,
        SCHEDULE_REMOTE_BACKUP_UNIT = 40,
        /// <summary>
        /// SCHEDULE_UNIT (41) is what ScheduleRecord's constructor stores; SCHEDULE_GROUP (38) is a
        /// different kind.
        /// </summary>
        SCHEDULE_UNIT = 41,
        E_SCHEDULE_RECODE = SCHEDULE_UNIT,
        SCHEDULE = SCHEDULE_UNIT,
        SENSOR = 42,
        SENSOR_INPUT = 43,
        SENSOR_MODULE = 44,
        SITE_UNIT = 45,
        SNMP_RCV_CONFIG = 46,
        SNMP_TRAP_CONFIG = 47,
        STORAGE_EXTERNAL_ALARM = 48,
        STORAGE_INTERNAL_ALARM = 49,
        TAGGING = 50,
        UNIT_NETWORKDEVICE = 51,
        UPNP_DEVICE = 52,
        USERMAP_UNIT = 53,
        USER_GROUP = 54,
        NVR_USER_GROUP = USER_GROUP,
        USERGROUP = USER_GROUP,
        /// <summary>
        /// USER_UNIT (55) is what User's constructor stores; NVR_ROOT below is the same value.
        /// </summary>
        USER_UNIT = 55,
        ACCESS_USER = USER_UNIT,
        E_USER = USER_UNIT,
        NVR_USER = USER_UNIT,
        USER = USER_UNIT,
        // login reads the users under this name (ClientLogin)
        NVR_ROOT = USER_UNIT
    }

    [Flags]
    public enum USER_CAP
    {
        /// <summary>
        /// An admin has both bits (3); see User.GetAdminPermission.
        /// </summary>
        L_CAM_IV_VIEW = 1,
        L_USER_ADMIN = 2
    }

    public enum USE_TYPE
    {
        USE_DISABLE = 0
    }

    public enum VIDEO_SOURCE
    {
        // channel index, compared with the video OID byte 8; GetVideoSourceIndex maps 2 to CH3
        CH1 = 0,
        /// <summary>
        /// NONE and VIDEO_SOURCE_HIGH are CH1 (0), so "no source" and the first channel cannot be
        /// told apart by value.
        /// </summary>
        NONE = CH1,
        VIDEO_SOURCE_HIGH = CH1,
        /// <summary>
        /// Channel names are zero-based: CHn is n − 1, so CH2 is 1 and CH10 is 9.
        /// </summary>
        CH2 = 1,
        SECOND_VIDEO = CH2,
        SOURCE2 = CH2,
        VIDEO_SOURCE_LOW = CH2,
        VIDEO_SOURCE_SECOND = CH2,
        CH3 = 2,
        CH4 = 3,
        CH5 = 4,
        CH6 = 5,
        CH7 = 6,
        CH8 = 7,
        CH9 = 8,
        CH10 = 9,
        SOURCE10 = CH10,
        TENTH_VIDEO = CH10,
        VIDEO_SOURCE_TENTH = CH10,
        CH11 = 10,
        // keeps the stored source (UpdateCameraBasic); matches no channel
        VIDEO_SOURCE_OFF = 255
    }
}
