using System;
using System.Collections.Generic;

namespace CommonLib
{
    public enum ACTION_TYPE
    {

    }

    public enum ACTIVATE_STATUS
    {
        ACTIVATED = 0,
        DEACTIVATED = 1
    }

    public enum BASE_OBJ_TYPE
    {
        BASE_OBJ_UNIT = 0,
        FAMILY = 1,
        UNIT = 2
    }

    public enum CAMERA_QUALITY
    {
        LEVEL1 = 0,
        LEVEL2 = 1,
        LEVEL4 = 2,
        LEVEL6 = 3,
        LOW = 4,
        MIDDLE = 5,
        _SUPER = 6
    }

    public enum CAMERA_RESOLUTION
    {
        CAMERA_4CIF = 0,
        CAMERA_FULLHD_1080p = 1,
        CAMERA_VGA = 2,
        QVGA = 3,
        RESOLUTION_720H = 4,
        RESOLUTION_960H = 5,
        RESOLUTION_D1 = 6,
        RESOLUTION_FHD = 7,
        RESOLUTION_HD = 8,
        RESOLUTION_UHD = 9,
        VGA = 10,
        _FRAME = 11
    }

    public static class CFG_IMPORT_TYPE
    {
        public const int CFG_IMPORT_NONE = 0;
        public const int IMPORT_CFG_LICENSE = 2;
    }

    public enum COMMON_DEFINE
    {
        DEBUG_MEDIA = 0
    }

    public enum DEBUG_LEVEL
    {
        DEBUG_ALL = 0,
        DEBUG_ERR = 1,
        DEBUG_ERROR = 2,
        DEBUG_INFO = 3,
        DEBUG_WARN = 4,
        ERROR = 5,
        INFO = 6,
        LEV_1 = 7,
        LEV_2 = 8,
        LEV_3 = 9,
        LEV_5 = 10,
        NORMAL = 11,
        NOTI = 12
    }

    public enum DEVICE_CHANGE_CAUSE
    {
        MAC_CHANGED = 0
    }

    public enum DEVICE_PROTOCOL_TYPE
    {
        DPT_SVNP = 0
    }

    public enum DISK_STATUS
    {
        ALLOCATE = 0,
        DEFAULT = 1,
        DISK_NORMAL = 2,
        DISK_STATUS_ALLOCATED = 3,
        DISK_STATUS_NORMAL = 4,
        DISK_STATUS_UNKNOWN = 5,
        DS_ALLOCATED = 6,
        DS_AVAILABLE = 7,
        DS_FULL = 8,
        DS_NORMAL = 9,
        DS_UNKNOWN = 10,
        E_ALLOCATED = 11,
        E_ENABLED = 12,
        E_INITIALIZING = 13,
        IN_USE = 14,
        NORMAL = 15,
        REMOVED_COMPLETE = 16,
        RESTORE_DATACOPY = 17,
        STORAGE_DISK_ALLOC = 18,
        STORAGE_DISK_RESTORE = 19
    }

    public enum DRIVE_INDEX
    {
        DRIVE_INDEX_UNAVAILABLE = 0,
        DRIVE_NONE = 1,
        DRI_A = 2,
        DRI_B = 3,
        DRI_C = 4,
        DRI_D = 5,
        DRI_E = 6,
        DRI_F = 7,
        DRI_G = 8,
        DRI_H = 9,
        DRI_I = 10,
        DRI_J = 11,
        DRI_K = 12,
        DRI_L = 13,
        DRI_M = 14,
        DRI_N = 15,
        DRI_NONE = 16,
        DRI_O = 17,
        DRI_P = 18,
        DRI_Q = 19,
        DRI_R = 20,
        DRI_S = 21,
        DRI_T = 22,
        DRI_U = 23,
        DRI_V = 24,
        DRI_W = 25,
        DRI_X = 26,
        DRI_Y = 27,
        DRI_Z = 28,
        NONE = 29,
        NO_DRIVE = 30,
        UNKNOWN = 31
    }

    public enum DRIVE_TYPE
    {
        CDROM = 0,
        DRIVE_TYPE_EXTERNAL_EXTERNAL = 1,
        DRVTYPE_NETWORK = 2,
        DT_NETWORK = 3,
        E_NAS = 4,
        FIXED = 5,
        LOCAL = 6,
        NETWORK = 7,
        NETWORKDISK = 8,
        PORTABLE = 9,
        RAM = 10,
        RDISK = 11,
        UNKNOWN = 12,
        USB_MSC = 13
    }

    public enum EVENT_ID_MEDIA_SERVER
    {
        BOOT_SUCCEED = 0,
        MEDIA_SERVICE_STOP = 1
    }

    public enum EVENT_TYPE
    {
        ADD_OBJECT = 0,
        CAMERA_CONFIG_CHANGED = 1,
        CAMERA_RECORD_DISK = 2,
        CAMERA_STATE = 3,
        CLIENT_CONFIG_CHANGE = 4,
        CLIENT_EVENT = 5,
        CONNECT_DEVICE = 6,
        CONNECT_FAIL = 7,
        CONNECT_STORAGE = 8,
        CORE_RECONNECT_NOTIFY = 9,
        CREATE_UNIT = 10,
        DELETE_OBJECT = 11,
        DELETE_UNIT_OBJ = 12,
        DEVICE_CHANGED = 13,
        DEVICE_STATUS_UPDATE = 14,
        DISCONNECT_DEVICE = 15,
        DISCONNECT_STORAGE = 16,
        DISKDRIVE_REMOVED = 17,
        DISK_LIST_CHANGED = 18,
        EVENT_CHANGE_VIDEO_PROFILE_INFO = 19,
        EVENT_REFRESH_SETTING = 20,
        EVENT_STATUS_UPDATE = 21,
        EVT_AUTOSCAN_RECV_DATA = 22,
        EVT_STOP_LISTEN = 23,
        EVT_UPDATE_DEVICE = 24,
        E_SET_SYSTEM = 25,
        FTP_EVENT_NOTIFY_API = 26,
        HDD_SMARTINFO = 27,
        HDD_TEMPERATURE = 28,
        ISCSI_DISK_ADDED = 29,
        ISCSI_DISK_REMOVED = 30,
        LICENSE_INFO = 31,
        LICENSE_INVALID = 32,
        LICENSE_STATUS = 33,
        LICENSE_VALID = 34,
        LIVE_VIDEO_PROFILE_CHANGED = 35,
        LOGIN = 36,
        LOGIN_FAIL = 37,
        LOGOUT = 38,
        MONITOR_RECORD = 39,
        MONITOR_STATUS = 40,
        MSTR_UPDATED_UNIT = 41,
        OBJECT_NOTIFY = 42,
        ONVIF_EVENT_NOTIFY_API = 43,
        PERFORMANCE_INFO = 44,
        QRY_RESPONSE = 45,
        RAID_STATUS_INFO = 46,
        RECORD_COMPLETE = 47,
        RECORD_DISK_USAGE = 48,
        RECORD_FAIL_BY_EVENT_RULE = 49,
        RECORD_START = 50,
        RECORD_START_BY_EVENT_RULE = 51,
        RECORD_START_FAIL = 52,
        RECORD_START_SUCCESS = 53,
        RECORD_STOP = 54,
        RECORD_STOP_BY_EVENT_RULE = 55,
        RECORD_STOP_SUCCESS = 56,
        REMOVE_UNIT = 57,
        RESPONSE_UPDATE_SETTING = 58,
        SERVER_ISCSI_DISK_ADDED = 59,
        SERVER_ISCSI_DISK_REMOVED = 60,
        SERVICE_BOOT_START = 61,
        SERVICE_BOOT_STOP = 62,
        SERVICE_BOOT_UNEXPECTED_SHUTDOWN = 63,
        SERVICE_EXPIRING_LICENSE = 64,
        SERVICE_LIMIT_LICENSE = 65,
        START_SERVICE = 66,
        STOP_SERVICE = 67,
        STORAGE_ADDED = 68,
        STORAGE_CONFIG_CHANGED = 69,
        STORAGE_DISK_FAIL = 70,
        STORAGE_DISK_FAIL_REASON_CHANGED = 71,
        STORAGE_DISK_READ_ERROR = 72,
        STORAGE_DISK_WRITE_ERROR = 73,
        STORAGE_OVERWRITE_STATUS = 74,
        STORAGE_RAID_ISCSI_REBUILD_FAIL = 75,
        STORAGE_RAID_OPERATOR_CREATE = 76,
        STORAGE_RAID_OPERATOR_DELETE = 77,
        STORAGE_RAID_OPERATOR_MODIFY = 78,
        STORAGE_RECORD_UPDATE = 79,
        STORAGE_RECOVER_STATUS = 80,
        STORAGE_RECOVER_STREAMING_BEGIN = 81,
        STORAGE_RECOVER_STREAMING_END = 82,
        TIME_SET = 83,
        TIME_SET_BUILT_IN_NTP = 84,
        TIME_SET_MANUAL = 85,
        TIME_SET_NTP = 86,
        TW_SVR_NOTIFY_API = 87,
        UNIT_ADD = 88,
        UNIT_CHANGED = 89,
        UNIT_DELETE = 90,
        UNIT_EDIT = 91,
        UNIT_UPDATE = 92,
        UPDATE_DEVICE = 93,
        UPDATE_OBJECT = 94,
        UPDATE_STORAGE = 95,
        UPDATE_UNIT = 96,
        USER_PARAM = 97,
        VIDEO_PROFILE_CHANGED = 98
    }

    public enum FUNCTION_STATUS
    {
        OFF = 0,
        ON = 1
    }

    public enum HOLIDAY_CYCLE_TYPE
    {

    }

    public enum HOLIDAY_RANGE_TYPE
    {

    }

    public enum LANGUAGE_TYPE
    {
        NULL = 0
    }

    public enum LEVEL_DEBUG
    {
        ERROR = 0
    }

    public enum LICENSE_TYPE
    {
        TRIAL_FAILURE = 0,
        ZERO_OPEN = 1
    }

    public enum LOGIN_MODE
    {
        LOGIN_MODE_MENU_PASSWORD = 0,
        LOGIN_MODE_MGCS_LOGIN = 1,
        LOGIN_MODE_MGPLAYER_LOGIN = 2,
        LOGIN_MODE_PLAYER_LOGIN = 3,
        LOGIN_MODE_POPUP_PASSWORD_LOGIN = 4
    }

    public enum LOG_ATTRIB
    {
        NOTI = 0,
        WRN = 1
    }

    public enum LOG_LEVEL
    {
        LOG_DEBUG = 0,
        LOG_ERROR = 1,
        LOG_WARN = 2
    }

    public enum LOG_TYPE
    {
        CONNECT_DEVICE = 0,
        DISK_FAIL = 1,
        DISK_READ_ERROR = 2,
        EVT_ALARMIN_START = 3,
        EVT_ALARMOUT_START = 4,
        EVT_ALARMOUT_TO_END = 5,
        EVT_CONN_CAM = 6,
        EVT_DISCONN_CAM = 7,
        EVT_DISK_FAIL = 8,
        EVT_DISK_FULL = 9,
        EVT_LOGIN = 10,
        EVT_LOGOUT = 11,
        EVT_RECORDING_END = 12,
        EVT_RECORDING_START = 13,
        EVT_REMOTE_CONN = 14,
        EVT_REMOTE_DISCONN = 15,
        EVT_SERVERCHANGE = 16,
        EVT_VIDEO_MOTION_END = 17,
        EVT_VIDEO_MOTION_START = 18,
        LOGIN = 19,
        LOGIN_FAIL = 20,
        LOGOUT = 21,
        LOG_ERROR = 22,
        LOG_INFO = 23,
        LOG_SYSTEM_START = 24,
        LOG_TRACE = 25,
        LOG_UNIT_MODIFY = 26,
        MSTR_CONFIG_CAMERA = 27,
        NONE = 28,
        OP_BK_CANCEL = 29,
        OP_BK_DONE = 30,
        OP_BK_ERROR = 31,
        OP_BK_START = 32,
        OP_BK_STOP = 33,
        OP_BK_TIMEOUT = 34,
        OP_BK_VERIFY = 35,
        RAID_CONFIG_CHANGED = 36,
        RECORD_START_CONTI = 37,
        RECORD_START_EVENT_RULE = 38,
        RECORD_START_FAIL = 39,
        RECORD_START_FAIL_EVENT_RULE = 40,
        RECORD_STOP_CONTI = 41,
        RECORD_STOP_EVENT_RULE = 42,
        STOP = 43,
        STORAGE_CONFIG = 44,
        SYSTEM_EVENT_SERVER_ISCSI_DISK_ADDED = 45,
        SYSTEM_EVENT_SERVER_ISCSI_DISK_REMOVED = 46,
        TIME_SET = 47,
        TIME_SET_CHANGED = 48
    }

    public enum MAN_TYPE
    {
        CM = 0,
        ETC = 1,
        LOCAL_GUI = 2,
        MANAGER_MASTER_SERVER = 3,
        MAN_CLIENT = 4,
        MAN_DATABASE = 5,
        MAN_HEALTHCHK = 6,
        MAN_HEALTH_CHECK = 7,
        MAN_LICENSE = 8,
        MAN_REMOTE = 9,
        MAN_SYSTEM = 10,
        NONE = 11
    }

    public enum MAX_CHANNEL_COUNT
    {
        MAX_CHANNEL_FOR_CAMERA64_1 = 0
    }

    public enum MESSAGE_TYPE
    {
        ERROR_LOG = 0,
        LIVE_PREVIEW_LOG = 1
    }

    public enum NETWORK_PROTOCOL
    {
        ONVIF = 0
    }

    public enum NICAP_VIDEO
    {
        IV = 0,
        PD = 1
    }

    public enum NIW_PROTOCOL_TYPE
    {
        NIW_PROTOCOL_TYPE_CAB = 0
    }

    public enum NIW_VIDEO_PROFILE
    {
        EncodingSecond = 0,
        LiveSecond = 1,
        LiveTenth = 2,
        NIW_VIDEO_PROFILE_LIVE = 3,
        NIW_VIDEO_PROFILE_MOBILE = 4,
        NIW_VIDEO_PROFILE_RECORD = 5,
        NIW_VIDEO_PROFILE_SECONDARY = 6,
        NIW_VIDEO_PROFILE__LIVE = 7,
        NIW_VIDEO_PROFILE__LIVE2 = 8,
        NIW_VIDEO_PROFILE__MOBILE = 9,
        NIW_VIDEO_PROFILE__RECORD = 10,
        RecordSecond = 11
    }

    public enum NTP_SET_MODE
    {
        MANUAL = 0
    }

    public enum OUTPUT_LEVEL
    {
        IMPORTANT = 0,
        NORMAL = 1
    }

    public enum QUERY_MODE
    {
        COMPACT_DB = 0,
        CREATE_ACTION = 1,
        CREATE_AUDIO = 2,
        CREATE_CAMERA = 3,
        CREATE_DEVICE = 4,
        CREATE_EVENTRULE = 5,
        CREATE_IO = 6,
        CREATE_IO_BOARD = 7,
        CREATE_MASTER = 8,
        CREATE_NIV_USER_GROUP = 9,
        CREATE_NVR_USER = 10,
        CREATE_PTZ = 11,
        CREATE_STORAGE = 12,
        CREATE_TAGGING = 13,
        DELETE_ALL = 14,
        DELETE_DISK_INFO = 15,
        DELETE_GARBAGE = 16,
        DELETE_UNIT = 17,
        GET_ADMINGROUP = 18,
        GET_CAMERA = 19,
        GET_CAMERA_EXT = 20,
        GET_DISKLIST = 21,
        GET_MASTER = 22,
        GET_RULE = 23,
        GET_SCHEDULE = 24,
        GET_SCHEDULE_BACKUP = 25,
        GET_SCHEDULE_REMOTE_BACKUP = 26,
        GET_SERVER = 27,
        GET_SERVER_EXT_I = 28,
        GET_SERVER_EXT_II = 29,
        GET_SITE = 30,
        GET_SITE_EXT_INFO = 31,
        GET_UNIT_LIST_ALL = 32,
        GET_USER = 33,
        GET_USERGROUP = 34,
        GET_USER_MAP = 35,
        INIT_DB = 36,
        INSERT_UNIT = 37,
        QM_UPDATE_DISK_INFO = 38,
        QRY_EXCEPTSTORAGE = 39,
        QRY_READ = 40,
        UPDATE_ADMINGROUP = 41,
        UPDATE_ALARM_CONTROL = 42,
        UPDATE_CAMERA = 43,
        UPDATE_EVENT_POLICY = 44,
        UPDATE_MASTER = 45,
        UPDATE_SCHDULE = 46,
        UPDATE_SCHDULE_BACKUP = 47,
        UPDATE_SCHDULE_REMOTEBACKUP = 48,
        UPDATE_SERVER = 49,
        UPDATE_SITE_EXT_INFO = 50,
        UPDATE_SRV_EXT = 51,
        UPDATE_USER = 52,
        UPDATE_USER_MAP = 53
    }

    public static class RECORDING_CFG_TYPE
    {
        public const int RECORDING_CFG_DEVICE = 0;
        public const int RECORDING_CFG_NETWORK = 2;
        public const int RECORDING_CFG_RECORDING = 4;
        public const int RECORDING_CFG_SYSTEM = 8;
    }

    public enum RECORD_DELETE_TYPE
    {
        IMMEDIATE = 0
    }

    public enum RECORD_ENCRYPT_ALGORITHM
    {
        RECORD_ENCRYPT_ALGORITHM_DEFAULT = 0
    }

    public enum RECORD_ENCRYPT_TYPE
    {
        AES128_ECB = 0
    }

    public enum RECORD_SUB_FAIL
    {
        NONE = 0,
        NOT = 1,
        SUCCESS = 2,
        UNKNOWN_FAIL = 3
    }

    public enum RECORD_TYPE
    {
        CONTI = 0,
        LOSS_ANALYZER = 1,
        LOWLUX_ANALYZER = 2,
        LPD = 3,
        MANUAL = 4,
        MOTION = 5,
        PRE_ALARM = 6,
        SENSOR = 7
    }

    public enum REC_FRAME_TYPE
    {
        ALL_FRAMES = 0,
        REC_FRAME_ALLFRAME = 1,
        REC_FRAME_I = 2
    }

    public enum REQ_OPERATION
    {
        DEL_ADMIN_INFO_ISCSI_ONLY = 0
    }

    public enum REQ_TYPE
    {
        ADD = 0,
        AUTHORIZE = 1,
        AUTO_DISK_DISTRIBUTION = 2,
        AUTO_SCAN_DEVICE = 3,
        CFG_INIT = 4,
        CHECK_LICENSE_START = 5,
        CHECK_WINDOWS_EVENT = 6,
        CMD_GROUP_SYSTEM = 7,
        CONNECT_DEVICE = 8,
        CONNECT_NETWORK_DISK = 9,
        CONNECT_STORAGE = 10,
        CREATE = 11,
        CREATE_OBJECT = 12,
        DATA_ADD_OBJECT = 13,
        DATA_UPDATE_OBJECT = 14,
        DELETE = 15,
        DELETE_RECORD_DATA = 16,
        DIRECT_CTRL = 17,
        DISCONNECT = 18,
        DISCONNECT_DEVICE = 19,
        DISCONNECT_DEVICE_AFTER_REGISTER = 20,
        EVENT_RESPONSE = 21,
        EXPORT_CONFIG = 22,
        GET = 23,
        GET_MONITORING_CAMERA_INFO = 24,
        GET_MONITORING_SERVER_INFO = 25,
        GET_NETWORK_INFO = 26,
        GET_OBJECT = 27,
        GET_TIMEZONE_INFO = 28,
        GET_UNITINFO = 29,
        IMPORT_CONFIG = 30,
        INIT_CONFIG = 31,
        IP_INSTALL_DEVICE = 32,
        LOGIN = 33,
        LOGOUT = 34,
        MAC_ADDRESS_CHANGE = 35,
        MOD_CAMERA_VIDEO_INFO = 36,
        PROPERTY = 37,
        REBOOT = 38,
        RECONNECT_DEVICE = 39,
        REMOTE_AUTOSCAN_DEVICE = 40,
        REMOTE_SET_SSL_CONFIG = 41,
        REMOTE_SYSTEM_CMD = 42,
        REMOTING = 43,
        REQUEST = 44,
        REQUEST_COMMAND = 45,
        REQUEST_RELOADPROFILE = 46,
        REQUEST_SET = 47,
        REQUEST_SET_USE = 48,
        REQ_ADD_CHILD = 49,
        REQ_CONNECT_DEVICE = 50,
        REQ_CONTROL = 51,
        REQ_DEVICE_INFO = 52,
        REQ_DEVICE_LOGIN = 53,
        REQ_DISCOVER = 54,
        REQ_INITIALIZE = 55,
        REQ_RECOVERY_EXPORTED_SETUP = 56,
        REQ_REGISTER_OBJ = 57,
        REQ_REMOVE_CHILD = 58,
        REQ_RESTART_MSTR_CLIENT_MAN = 59,
        REQ_RE_START_SERVER_MAN = 60,
        REQ_STORAGE = 61,
        RESPONSE = 62,
        RESTART_DEVICE_POWER = 63,
        RESUME_RECORDING = 64,
        RQ_ACK = 65,
        SERVICE_RESTART = 66,
        SERVICE_STOP = 67,
        SET = 68,
        SET_MONITORING = 69,
        SET_OBJECT = 70,
        SET_OUTOFBAND = 71,
        SET_SEARCH = 72,
        SET_SSL = 73,
        SET_UNIT = 74,
        START_LAST_SERVICE = 75,
        STOP_LAST_SERVICE = 76,
        STOP_RECORDING = 77,
        STORAGE_SERVICE_RESTART = 78,
        STORAGE_SERVICE_START = 79,
        SYSTEM_INITIALIZE_END = 80,
        SYSTEM_REBOOT = 81,
        SYSTEM_SHUTDOWN = 82,
        SYS_CONNECT_DEV = 83,
        UPDATE = 84,
        UPDATE_OBJECT = 85
    }

    public enum RES_CODE
    {
        CODE_FAILED_NO_UNIT = 0,
        CODE_PROCESSING_FAILED = 1,
        CODE_REQUEST_ERROR = 2,
        CONNECT_FAIL = 3,
        CONNECT_TIMEOUT = 4,
        DB_CREATE_UNIT = 5,
        DB_SAVE_FAIL = 6,
        DEVICE_DISCONNECTED = 7,
        DEVICE_MAC_ADDRESS_DUPLICATED = 8,
        DEVICE_MAC_DUPLICATION = 9,
        DEVICE_TYPE_NOT_SUPPORTED = 10,
        DEVICE_TYPE_UPDATE_INFORMATION = 11,
        DISK_ALLOCATION_ERROR = 12,
        DUPLICATION_NAME_UNKNOWNID = 13,
        DUPLICATION_UID = 14,
        ERR_ALREADY_LOGIN = 15,
        ERR_CRITICAL = 16,
        ERR_DEBUG = 17,
        ERR_FAIL = 18,
        ERR_INVALID_CLIENT_VERSION = 19,
        ERR_INVALID_LICENSE = 20,
        ERR_INVALID_PASSWORD = 21,
        ERR_INVALID_UNAUTH = 22,
        ERR_LOGIN_NOT_ALLOWED = 23,
        ERR_MAJOR = 24,
        ERR_MINOR = 25,
        ERR_NOT_CONNECTED_REMOTE = 26,
        ERR_NOT_READY_SERVICE = 27,
        ERR_OBJECT_LIST_FAILED = 28,
        ERR_OCCURRED_OTHER = 29,
        ERR_OVER_MAX_USER_COUNT = 30,
        ERR_REDUNDANT_DEVICE = 31,
        ERR_REDUNDANT_STORAGE = 32,
        ERR_REMOTE_REQUEST_FAIL = 33,
        ERR_RESPONSE_FAIL = 34,
        ERR_SUCCESS = 35,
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
        FAIL_OBJ_LIST = 55,
        FAIL_TO_UPDATE_DEVICE_ADDR_DUPLICATE = 56,
        FAIL_TO_UPDATE_DEVICE_MAC_DUPLICATE = 57,
        FAIL_TO_UPDATE_UNIT_DB = 58,
        FAIL_TO_UPDATE_UNIT_NAME_DUPLICTE = 59,
        FAIL_TO_UPDATE_UNIT_OBJLIST = 60,
        FAIL_UNCHANGED = 61,
        INVALID_DISK = 62,
        INVALID_REQUEST = 63,
        INVALID_RIGHT = 64,
        INVALIED_DEVICE_ID = 65,
        INVAL_FORMAT = 66,
        IN_PROCESS = 67,
        LICENSE_OVER = 68,
        MAX_DEVICE = 69,
        NETWORK_FAIL = 70,
        NOT_CONNECTED = 71,
        NO_PERMISSION = 72,
        NO_SRC_VALUE = 73,
        NVR_ERR_ALREADY_EXIST_INFO = 74,
        NVR_ERR_DATABASE_QUERY = 75,
        NVR_ERR_DUPLICATED_INFO = 76,
        NVR_ERR_INVALID_PARAM = 77,
        NVR_ERR_NETWORK_DRV_LIST_FULL = 78,
        NVR_ERR_NOT_REGISTERED_UNIT = 79,
        NVR_ERR_NO_CONNECTIONSERVER = 80,
        NVR_ERR_WRONG_VALUE = 81,
        NVR_OK = 82,
        OK_NOTICE_DISK_ADDED = 83,
        OK_NOTICE_DISK_SPACE_CHECK_DONE = 84,
        RC_ASK_FORCE_UPDATE = 85,
        RC_DB_ERROR = 86,
        RC_DUPLICATED_PORT = 87,
        RC_FAIL = 88,
        RC_FILESYTEM_BUSY = 89,
        RC_FIRSTRUN_MAIN_W = 90,
        RC_OK = 91,
        RES_CODE_SVR_INVALID_ACTIVE_DEVICE = 92,
        RES_CODE_UNIT_NOT_FOUND = 93,
        RES_COMPLETE_RECORDING_SETTING_WITH_DISK_REALLOCATION = 94,
        RES_FAIL_INVALID_ARG = 95,
        RES_FAIL_MSTR_SYS_DB_QUERY = 96,
        RES_FAIL_MSTR_SYS_UNIT_INVALID = 97,
        RES_FAIL_UPDATE_UNIT = 98,
        RES_FAIL_UPDATE_UNIT_OBJLIST = 99,
        RES_NOT_DISPATCH_EVENT = 100,
        RES_RESTART_MSTR_CLIENT_CONNECT = 101,
        RES_RESTART_MSTR_CLIENT_DISCONNECT = 102,
        RES_SUCCESS = 103,
        SET_SIMPLE_UNIT_FAIL = 104,
        STORAGE_DISCONNECTED = 105,
        STORAGE_DISK_NAME_DUPLICATE = 106,
        STORAGE_NOT_FOUND = 107,
        SUCCESS = 108,
        SUCCESS_NO_CHANGE = 109,
        UNKNOWN = 110,
        UNKNOWN_ERROR = 111,
        UNLICENSED_ERROR = 112,
        UPDATE_STORAGE_DB_FAIL = 113,
        WARNING_DISK_CHANNEL_LIMIT = 114,
        WRONG_INPUT = 115
    }

    public enum RET_TYPE
    {
        APP_FAIL = 0,
        APP_FAIL_WEAK = 1,
        APP_SUCCESS = 2,
        ERROR = 3,
        ERROR_PROCESS = 4,
        ERR_FAIL = 5,
        ERR_UNKNOWN = 6,
        ERR_UNKNOWN_OBJECT = 7,
        FAIL = 8,
        NODATA = 9,
        OK = 10,
        RESPONSE_FAILURE = 11,
        RESULT_FAIL = 12,
        RESULT_FAILURE = 13,
        RESULT_SUCCESS = 14,
        RET_ERR = 15,
        RET_ERROR = 16,
        RET_FAIL = 17,
        RET_FAILURE = 18,
        RET_NO_DATA = 19,
        RET_OK = 20,
        RET_OUT_OF_RESOURCE = 21,
        RET_SUCCESS = 22,
        RET_TYPE_FAIL = 23,
        RET_TYPE_SUCCESS = 24,
        RT_ERROR = 25,
        RT_OK = 26,
        RT_SUCCESS = 27,
        SUCCESS = 28
    }

    public enum SCHEDULE_TYPE
    {

    }

    public enum SERVER_MODE
    {
        WORKING = 0
    }

    public enum STORAGE_SERVER_DEPTH
    {
        ALARM_IN = 0,
        ALARM_OUT = 1,
        CAMERA = 2,
        VIDEO_IN = 3
    }

    public enum STORAGE_SETUP_MODE
    {
        SSM_UPDATE_FORCE = 0
    }

    public enum SUB_COMMAND_TYPE
    {
        NEW_DEVICE_AND_REGISTER_INFO_CHANGE = 0
    }

    public enum SUB_EVENT_TYPE
    {
        BACKUP_TYPE_MANUAL = 0,
        CAMERA_RECORD_DISK = 1,
        CLIENT_EVENT_CONNECTED = 2,
        CONNECT_DEVICE__UNIT = 3,
        DEFAULT_SUB_EVENT = 4,
        GET_DISK_INFO = 5,
        LOCALDB_SYSTEM_CLIENTINFO = 6,
        MAX_PRERECTIMESEC_CHANGED = 7,
        MSTR_UPDATED_CODEC = 8,
        MSTR_UPDATED_VIDEO = 9,
        NONE = 10,
        NTP_CONFIG_CHANGE = 11,
        RECORD_BY_EVENT_RULE = 12,
        STATUS = 13,
        STAT_STORAGE = 14,
        STORAGE_DISK_ALLOC = 15,
        STORAGE_INFO = 16,
        STORAGE_RECORD_UNIT_UPDATE = 17,
        STORAGE_SYSTEM_CFG_UPDATED = 18,
        STOR_SERVER_START = 19,
        SUB_EVENT_NONE = 20,
        SUB_LANGUAGE_CHANGE = 21,
        SUB_NOTIFY_ACTIVE_CAMERA_LIST = 22,
        SUB_NOTIFY_ADD_CAMERA = 23,
        SUB_NOTIFY_ADD_ELV_ACTION = 24,
        SUB_NOTIFY_ADD_GROUP = 25,
        SUB_NOTIFY_ADD_IPDEVICE = 26,
        SUB_NOTIFY_ADD_SERIALPORT = 27,
        SUB_NOTIFY_CAMERA = 28,
        SUB_NOTIFY_CAMERA_LIMIT = 29,
        SUB_NOTIFY_CAMERA_LIST = 30,
        SUB_NOTIFY_CHECK_IPDEVICE = 31,
        SUB_NOTIFY_DELAY_STOP_CAMERA = 32,
        SUB_NOTIFY_DEL_CAMERA = 33,
        SUB_NOTIFY_DEL_ELV_ACTION = 34,
        SUB_NOTIFY_DEL_GROUP = 35,
        SUB_NOTIFY_DEL_IPDEVICE = 36,
        SUB_NOTIFY_DEL_SERIALPORT = 37,
        SUB_NOTIFY_DEVICE_DATA = 38,
        SUB_NOTIFY_DEVICE_DATA_FOR_MONITOR = 39,
        SUB_NOTIFY_DEVICE_INFO = 40,
        SUB_NOTIFY_DEVICE_SERVERLIST = 41,
        SUB_NOTIFY_DO_CONNECTION_TEST_IPDEVICE = 42,
        SUB_NOTIFY_DO_SEARCH_IPDEVICE = 43,
        SUB_NOTIFY_ELV_ACTION_LIST = 44,
        SUB_NOTIFY_ELV_ACTION_LIST_IN_SCD = 45,
        SUB_NOTIFY_ELV_CAMERA_ACTION_LIST = 46,
        SUB_NOTIFY_EVENTALERT = 47,
        SUB_NOTIFY_GROUP = 48,
        SUB_NOTIFY_GROUP_LIST = 49,
        SUB_NOTIFY_IPACCESS_POLICY = 50,
        SUB_NOTIFY_IPDEVICE = 51,
        SUB_NOTIFY_IPDEVICE_LIST = 52,
        SUB_NOTIFY_SERIALPORT_LIMIT = 53,
        SUB_NOTIFY_SERIALPORT_LIST = 54,
        SUB_NOTIFY_SET_CAMERA = 55,
        SUB_NOTIFY_SET_ELV_ACTION = 56,
        SUB_NOTIFY_SET_ELV_SERIAL_INFO = 57,
        SUB_NOTIFY_SET_EVENTALERT = 58,
        SUB_NOTIFY_SET_GROUP = 59,
        SUB_NOTIFY_SET_IPACCESS_POLICY = 60,
        SUB_NOTIFY_SET_IPDEVICE = 61,
        SUB_NOTIFY_SET_SERIALPORT = 62,
        SUB_NOTIFY_START_CAMERA = 63,
        SUB_NOTIFY_STOP_CAMERA = 64,
        SUB_UNIT_STATUS_CHANGED_ACTIVATE_DEACTIVATE_CAMERA = 65,
        SUB_UNIT_STATUS_CHANGED_ACTIVATE_DEACTIVATE_STORAGE = 66,
        SUB_UNIT_STATUS_CHANGED_PRE_RECORD_TIME = 67,
        UNDEFINED = 68,
        UNKNOWN = 69,
        UPDATE_CAMERA_ACTIVATION = 70,
        UPDATE_CSCONNECTED = 71,
        VIDEO_INFO_UPDATE = 72
    }

    public enum SUB_REQ_TYPE
    {
        ADD_ARCHIVING_SCHEDULE = 0,
        ADD_DEVICE = 1,
        ADD_HOLIDAY = 2,
        ADD_SCHEDULE = 3,
        ADD_STORAGE = 4,
        AUTO_RECONNECT = 5,
        CAMERA = 6,
        CAMERA_DISK = 7,
        CAMERA_RECORD_EXP_HOUR = 8,
        CAMERA_SETTING = 9,
        CFG_INIT_STORAGE = 10,
        CONNECT_DEVICE = 11,
        CONNECT_MAC_DEVICE = 12,
        CREATE_ARCHIVING_SCH = 13,
        CREATE_NETWORKDISK = 14,
        DATA_ADD_OBJECT__SYSTEM = 15,
        DATA_UPDATE_OBJECT__SYSTEM = 16,
        DEFAULT_SUB_REQ = 17,
        DELETE_DEVICE = 18,
        DELETE_DEVICE_TRUE = 19,
        DELETE_UNIT = 20,
        DEVICE = 21,
        DEVICE_ID = 22,
        DEVICE_RECONNECT = 23,
        DEVICE_UPDATE = 24,
        DISCONNECT_FOR_CHANGE_UNIT = 25,
        FROM_STORAGE = 26,
        GET_ADMIN_USER = 27,
        GET_ARCHIVING_SCHEDULE = 28,
        GET_ARCHIVING_SCHEDULE_ARRAY = 29,
        GET_CLIENT_INFO = 30,
        GET_DISK_INFO = 31,
        GET_LIST = 32,
        GET_LIST_TREE = 33,
        GET_MASTERSERVER = 34,
        GET_ME = 35,
        GET_NETWORK_STORAGE = 36,
        GET_SSL = 37,
        GET_VIDEO_INFO = 38,
        HALT_CLIENT = 39,
        LOGIN_SESSION = 40,
        LOGOUT_FORCE = 41,
        MANUAL_CONNECT = 42,
        MODIFY_SCHEDECULE = 43,
        MSTR_PHYSICAL_RELOADPROFILE = 44,
        NAS = 45,
        NETWORKDISK_ID = 46,
        REC_CANCEL_EVENT_RECORD = 47,
        REGISTER_STORAGE = 48,
        REMOVE_DEVICE = 49,
        REPLACE_DEVICE = 50,
        REQ_ADD = 51,
        REQ_AD_INIT = 52,
        REQ_SET_RECORD_OPTION_TO_STORAGE = 53,
        REQ_SET_RECORD_TO_STORAGE = 54,
        REQ_SYNC = 55,
        ROUNDABOUT_SEARCH_CONDITION = 56,
        SCHEDULE_ID = 57,
        SCHEDULE_MODE = 58,
        SERVER_ID = 59,
        SET_ACTIVATED_ALARMOUT = 60,
        SET_ACTIVATED_CAMERA = 61,
        SET_CAMERA = 62,
        SET_CAMERA_ACTIVATION = 63,
        SET_CAMERA_AV = 64,
        SET_CAMERA_RECORD_INFO = 65,
        SET_DEVICE = 66,
        SET_DEVICE_CFG = 67,
        SET_DEVICE_DISABLE = 68,
        SET_DEVICE_MAC = 69,
        SET_HOLIDAY = 70,
        SET_RECORD_INFO = 71,
        SET_SCH = 72,
        SET_SERVER_MODE = 73,
        SET_STORAGE_DISK = 74,
        SET_STORAGE_DTPR_STATUS = 75,
        SET_STORAGE_RECORD = 76,
        SET_STORAGE_SERVER = 77,
        SET_SYSTEM_SET = 78,
        SET_USER = 79,
        SET_VIDEO_INFO = 80,
        SNMP_RECV = 81,
        STORAGE_CONNECT = 82,
        STORAGE_ID = 83,
        STORAGE_INFO = 84,
        STOR_DISK = 85,
        SUB_ADD_CAMERA = 86,
        SUB_ADD_ELV_ACTION = 87,
        SUB_ADD_GROUP = 88,
        SUB_ADD_IPDEVICE = 89,
        SUB_ADD_SERIALPORT = 90,
        SUB_CHECK_IPDEVICE = 91,
        SUB_CONFIG_IMPORT = 92,
        SUB_CREATE = 93,
        SUB_DELAY_STOP_CAMERA = 94,
        SUB_DELETE = 95,
        SUB_DEL_CAMERA = 96,
        SUB_DEL_ELV_ACTION = 97,
        SUB_DEL_GROUP = 98,
        SUB_DEL_IPDEVICE = 99,
        SUB_DEL_SERIALPORT = 100,
        SUB_DO_CONNECTION_TEST_IPDEVICE = 101,
        SUB_DO_SEARCH_IPDEVICE = 102,
        SUB_GET_ACTIVE_CAMERA_LIST = 103,
        SUB_GET_CAMERA = 104,
        SUB_GET_CAMERA_LIMIT = 105,
        SUB_GET_CAMERA_LIST = 106,
        SUB_GET_DEVICE_DATA = 107,
        SUB_GET_DEVICE_DATA_FOR_MONITOR = 108,
        SUB_GET_DEVICE_INFO = 109,
        SUB_GET_DEVICE_SERVERLIST = 110,
        SUB_GET_ELV_ACTION_LIST = 111,
        SUB_GET_ELV_ACTION_LIST_IN_SCD = 112,
        SUB_GET_ELV_CAMERA_ACTION_LIST = 113,
        SUB_GET_EVENTALERT = 114,
        SUB_GET_GROUP = 115,
        SUB_GET_GROUP_LIST = 116,
        SUB_GET_IPACCESS_POLICY = 117,
        SUB_GET_IPDEVICE = 118,
        SUB_GET_IPDEVICE_LIST = 119,
        SUB_GET_SERIALPORT_LIMIT = 120,
        SUB_GET_SERIALPORT_LIST = 121,
        SUB_SET_CAMERA = 122,
        SUB_SET_ELV_ACTION = 123,
        SUB_SET_ELV_SERIAL_INFO = 124,
        SUB_SET_EVENTALERT = 125,
        SUB_SET_GROUP = 126,
        SUB_SET_IPACCESS_POLICY = 127,
        SUB_SET_IPDEVICE = 128,
        SUB_SET_SERIALPORT = 129,
        SUB_START_CAMERA = 130,
        SUB_STOP_CAMERA = 131,
        SUB_UPDATE_ALARMOUT_ACTIVATE = 132,
        SUB_UPDATE_ALARM_PRESET = 133,
        SUB_UPDATE_ARCHIVING_SCHEDULE = 134,
        SUB_UPDATE_CAMERA_ACTIVATE = 135,
        SUB_UPDATE_CAMERA_AV = 136,
        SUB_UPDATE_CAMERA_BASIC = 137,
        SUB_UPDATE_CAMERA_DISK = 138,
        SUB_UPDATE_CAMERA_EVENT = 139,
        SUB_UPDATE_CAMERA_RECEVENT = 140,
        SUB_UPDATE_CAMERA_RECORD = 141,
        SUB_UPDATE_CAMERA_REC_EVENT = 142,
        SUB_UPDATE_CAMERA_SCHEDULE = 143,
        SUB_UPDATE_CLIENT_INFO = 144,
        SUB_UPDATE_DEVICE = 145,
        SUB_UPDATE_DEVICE_CHANGE = 146,
        SUB_UPDATE_DEVICE_MAC = 147,
        SUB_UPDATE_DEVICE_NETWORK = 148,
        SUB_UPDATE_SIMPLE_UNIT_WITH_STORAGE = 149,
        SUB_UPDATE_SSL_CONFIG = 150,
        SUB_UPDATE_STORAGE = 151,
        SUB_UPDATE_STORAGE_BASIC = 152,
        SUB_UPDATE_STORAGE_DISK = 153,
        SUB_UPDATE_STORAGE_DISK_RECORD = 154,
        SUB_UPDATE_STORAGE_NETWORK = 155,
        SUB_UPDATE_STORAGE_RECORD = 156,
        SUB_UPDATE_SYSTEM_SETTING = 157,
        SUB_UPDATE_SYSTEM_TIME = 158,
        SUB_UPDATE_USER = 159,
        SUB_UPDATE_VACAMERA_LIST = 160,
        SUB_UPDATE_VIDEO_INFO = 161,
        SYS_CONNECT_DEV__RESTART_DATA_SYSTEM = 162,
        SYS_CONNECT_DEV__SYSTEM = 163,
        UNIT_CHANGE = 164,
        UNIT_STATUS = 165,
        UPDATE = 166,
        UPDATE_ARCHIVING_SCHEDULE_WHEN_CAMERA_DELETED = 167,
        UPDATE_DEVICE = 168,
        UPDATE_RECORDING_FOLDER = 169,
        UPDATE_STORAGE = 170,
        USER = 171,
        USER_CHECK_ID = 172,
        USER_GROUP = 173,
        VIDEOS_GETINFO = 174,
        VW_CAMERA_LICENSE = 175
    }

    public enum SYSTEM_INIT_TYPE
    {
        E_INIT_HARDWARE = 0,
        E_INIT_NETWORK = 1,
        E_INIT_RECORDING = 2,
        E_INIT_SYSTEM = 3
    }

    public enum UNIT_CAP
    {
        VIDEO_SET_NVP = 0
    }

    public enum UNIT_STATUS
    {
        ACTIVE = 0,
        CONNECTION_FAIL = 1,
        CONNECTION_ING = 2,
        CONNECTION_NONE = 3,
        CONNECTION_USED = 4,
        DEVICE_DISABLE = 5,
        DISABLE = 6,
        DISCONNECTED = 7,
        D_SELECTED = 8,
        ENABLE = 9,
        ERR_LOGIN_CREDENTIAL = 10,
        EXIST = 11,
        IS_CONN = 12,
        LOGIN_DENY_BY_MASTER = 13,
        MODEL = 14,
        NONE = 15,
        PING_SUPPORTED = 16,
        RECONFIG = 17,
        RECORD_CONT = 18,
        RECORD_LOSS_ANALYZER = 19,
        RECORD_LOWLUX_ANALYZER = 20,
        RECORD_LPD = 21,
        RECORD_MAN = 22,
        RECORD_MOT = 23,
        RECORD_PRE_ALARM = 24,
        RECORD_SEN = 25,
        SERVER_REG_WAIT = 26,
        STATUS_NONE = 27,
        STATUS_NORMAL = 28,
        STATUS_VIDEO_NOT_SUPPORTED = 29,
        UNDEFIND = 30,
        UNIT_REMOVED = 31,
        UNIT_STATUS_NORMAL = 32,
        USE_STATUS_ACTIVATION = 33
    }

    public enum UNIT_TYPE
    {
        ACCESS_USER = 0,
        ACTION = 1,
        ADMINISTRATOR_GROUP = 2,
        ALARM = 3,
        ALARMIN = 4,
        ALARMOUT = 5,
        ALARM_CONTROL_UNIT = 6,
        ALARM_IN = 7,
        ALARM_OUT = 8,
        ANALYTICS_MASTER_UNIT = 9,
        ANALYTICS_SERVER_UNIT = 10,
        ARCHIVING_SCHEDULE = 11,
        ARCHVINGSCHEDULE = 12,
        AUDIO = 13,
        AVM = 14,
        BME = 15,
        CAMERA = 16,
        CAMERA_AXIS = 17,
        CAMERA_MEDIASERVER = 18,
        CAMERA_ONVIF = 19,
        CAMERA_RTSP_URI = 20,
        CAMERA_UNIT = 21,
        CUSTOMER = 22,
        DEC = 23,
        DECODER_DEVICE = 24,
        DEVICE = 25,
        DEVICE_CAMERA = 26,
        DEVICE_JPEG = 27,
        DEVICE_MEDIA = 28,
        DEVICE_MONITORING_SERVER = 29,
        DEVICE_OVERLAPPED = 30,
        DEVICE_RESERVED = 31,
        DEVICE_TEMP = 32,
        DISK = 33,
        DOME_CAMERA = 34,
        DTV_DEVICE = 35,
        DVR = 36,
        DVR_CHANNEL = 37,
        ENC = 38,
        ENCODER = 39,
        ENCODER_DEVICE = 40,
        ETC = 41,
        EVENTRULE = 42,
        EVENT_POLICY_UNIT = 43,
        EXTENDED_DEVICE = 44,
        E_ALARMIO = 45,
        E_CAMERA = 46,
        E_DECODER = 47,
        E_ENCODER = 48,
        E_HOLIDAY = 49,
        E_LOCAL_STORAGE = 50,
        E_PAN_CAMERA = 51,
        E_SCHEDULE_RECODE = 52,
        E_USER = 53,
        GPS = 54,
        GROUP = 55,
        HOLIDAY = 56,
        IOPORT_MODULE = 57,
        IO_BOARD = 58,
        IO_BOX = 59,
        IO_PORT = 60,
        IP_DEVICE = 61,
        IP_SPEAKER = 62,
        MASTER = 63,
        MASTERSERVER = 64,
        MASTER_CPU = 65,
        MASTER_SERVER = 66,
        MASTER_SYSTEM = 67,
        MASTER_UNIT = 68,
        MEDIA_SERVER_UNIT = 69,
        MONITOR = 70,
        MX_SERVER = 71,
        NAS = 72,
        NETWORK_INTERFACE = 73,
        NVR_DEVICE = 74,
        NVR_ROOT = 75,
        NVR_USER = 76,
        NVR_USER_GROUP = 77,
        PRIMARY_DEVICE = 78,
        PTZDEVICE = 79,
        RECORD_SCHEDULE_GROUP = 80,
        SCHEDULE = 81,
        SCHEDULE_BACKUP_UNIT = 82,
        SCHEDULE_GROUP = 83,
        SCHEDULE_REMOTE_BACKUP_GROUP = 84,
        SCHEDULE_REMOTE_BACKUP_UNIT = 85,
        SCHEDULE_UNIT = 86,
        SECONDARY_DEVICE = 87,
        SENSOR = 88,
        SENSOR_INPUT = 89,
        SENSOR_MODULE = 90,
        SERVER_CLIENT = 91,
        SERVER_DECODER = 92,
        SERVER_ENCODER = 93,
        SERVER_STORAGE = 94,
        SERVER_UNIT = 95,
        SITE_UNIT = 96,
        SNMP_RCV_CONFIG = 97,
        SNMP_TRAP_CONFIG = 98,
        STORAGE = 99,
        STORAGE_EXTERNAL_ALARM = 100,
        STORAGE_INTERNAL_ALARM = 101,
        STORAGE_SERVER = 102,
        STORAGE_UNIT = 103,
        STORE = 104,
        TAGGING = 105,
        UNIT_ALARMIN = 106,
        UNIT_ALARMOUT = 107,
        UNIT_ALARM_IN = 108,
        UNIT_ALARM_OUT = 109,
        UNIT_CAMERA = 110,
        UNIT_CLOUD_DEVICE = 111,
        UNIT_DEVICE = 112,
        UNIT_DEVICE_IO = 113,
        UNIT_FAIL_OVER_DEVICE = 114,
        UNIT_GATEWAY = 115,
        UNIT_LOCAL_STORAGE_DEVICE = 116,
        UNIT_MASTERSERVER = 117,
        UNIT_MASTER_SERVER = 118,
        UNIT_NETWORKDEVICE = 119,
        UNIT_SMS_STORAGE_DEVICE = 120,
        UNIT_STORAGESERVER = 121,
        UNIT_VIDEO = 122,
        UPNP_DEVICE = 123,
        USER = 124,
        USERGROUP = 125,
        USERMAP_UNIT = 126,
        USER_GROUP = 127,
        USER_UNIT = 128,
        VIDEO = 129,
        VIDEO_IN = 130,
        VIDEO_PUSH_DEVICE = 131,
        VIDEO_SOURCE = 132
    }

    public enum USER_CAP
    {
        L_CAM_IV_VIEW = 0,
        L_USER_ADMIN = 1
    }

    public enum USE_TYPE
    {
        USE_DISABLE = 0
    }

    public enum VIDEO_SOURCE
    {
        CH1 = 0,
        CH10 = 1,
        CH11 = 2,
        CH2 = 3,
        CH3 = 4,
        CH4 = 5,
        CH5 = 6,
        CH6 = 7,
        CH7 = 8,
        CH8 = 9,
        CH9 = 10,
        NONE = 11,
        SECOND_VIDEO = 12,
        SOURCE10 = 13,
        SOURCE2 = 14,
        TENTH_VIDEO = 15,
        VIDEO_SOURCE_HIGH = 16,
        VIDEO_SOURCE_LOW = 17,
        VIDEO_SOURCE_OFF = 18,
        VIDEO_SOURCE_SECOND = 19,
        VIDEO_SOURCE_TENTH = 20
    }
}
