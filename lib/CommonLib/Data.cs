/*
 * Holds the data objects shared by the services. Most are plain field bags built on BaseObj, Unit
 * or RequestObj; their constructors stamp the unit type or load defaults through Initialize-style
 * methods, which can be called again later to reset those fields. Alongside them sit a packed
 * layout for the auto-search answer, a named-pipe sender, and a reflection-based field dump whose
 * bytes suit that sender. RecordInfo, NicInfo and User copy themselves through
 * ObjectCopier.DeepCopy. The OID buffers are sized by DEF_UNIT.OID_LENGTH to match NVRUtil's OID
 * converters.
 */
using System;
using System.Collections.Generic;
using CommonLib.Units;

namespace CommonLib
{
    public class AUTOSCAN
    {
        public const int CLIENT_TO_MASTER = 29100;
        public const int MASTER_TO_CLIENT = 29101;
    }

    public class BackupManual : BaseObj
    {
        public List<uint> m_lstCameraUID = new List<uint>();
        public DateTime m_tRangeEndTime;
        public DateTime m_tRangeStartTime;
    }

    public class CameraVideoInfo : BaseObj
    {
        public uint m_nUID;
    }

    public class CameraVideoProfileInfo : BaseObj
    {
        public Camera m_Camera;
        public NIW_VIDEO_PROFILE m_nVideoProfile;
    }

    public class CfgExport : BaseObj
    {
        /// <summary>
        /// Allocated at OID_LENGTH (10 bytes, 20 hex characters) so NVRUtil.ConvertstrOIDTbyteOID
        /// can fill it in place instead of replacing it.
        /// </summary>
        public byte[] m_byteOID = new byte[DEF_UNIT.OID_LENGTH];
        public string m_strFileName;
        public string m_strFileName2;
    }

    public class ClientLoginInfo : BaseObj
    {
        public User m_User;
        public string m_strClientOID;
    }

    public class ConfgImport : BaseObj
    {
        public int m_CfgImportType;
        public byte[] m_byteOID = new byte[DEF_UNIT.OID_LENGTH];
        public string m_strFileName;
    }

    public class DEF_NETWORK
    {
        public const uint DEFAULT_ADMIN_GROUP_UID = 4;
        public const uint DEFAULT_ADMIN_UID = 5;
        public const int DEFAULT_EVENT_DISCARD_DURATION = 5;
        public const uint LOCAL_STORAGE_UID = 9;
        public const int PROMOTION_MODEL_CHANNEL_COUNT = 4;
        public const uint ROOT_SCHEDULE_UID = 2;
    }

    public class DEF_UNIT
    {
        /// <summary>
        /// Ten bytes, shown as 20 hex characters by ConvertbyteOIDTostrOID.
        /// </summary>
        public const int OID_LENGTH = 10;
    }

    /// <summary>The auto-search answer: fixed-size text fields, then the ports, as sent on the wire.</summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public class DataPacketEx
    {
        /// <summary>
        /// With Pack = 1 and fixed array sizes the text fields take 32 + 64 + 32 + 32 = 160 bytes,
        /// then the two ports sit at offsets 160 and 162, 164 bytes in all; marshaling needs each
        /// array to be exactly its SizeConst length.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] m_abytModel = new byte[32];
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] m_abytName = new byte[64];
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] m_abytMacAddress = new byte[32];
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] m_abytIPAddress = new byte[32];
        public ushort m_nPort;
        public ushort m_nHTTPPort;
    }

    public class DiskInfo : BaseObj
    {
        public DISK_STATUS m_nDiskStatus;
        public DRIVE_TYPE m_nDriveType;
        public int m_nFormatStatus;
        public ulong m_nFreeSpace;
        public uint m_nStorageUID;
        public long m_nTotalSpace;
        public long m_nUsedSpace;
        public uint m_nWriteBandwidth;
        public string m_strName = "";
    }

    public class Holiday : Unit
    {
        public Holiday()
        {
            // Stamps the inherited type tag, so code holding only a Unit can tell a holiday from
            // other units.
            m_nType = UNIT_TYPE.HOLIDAY;
        }

        public int m_nCycleCount;
        public HOLIDAY_CYCLE_TYPE m_nCycleType;
        public int m_nRangeCount;
        public HOLIDAY_RANGE_TYPE m_nRangeType;
        public string m_strRule = "";
        public DateTime m_tDate;
        public DateTime m_tRangeEnd;
        public DateTime m_tRangeStart;
    }

    public class LOG
    {
        public const int LEVEL6 = 6;
    }

    public class MasterHeartBeatUnit
    {
        public bool DoRestartAllService;
        public uint time;
    }

    public class MasterServer : Server
    {
        public MasterServer()
        {
            m_nType = UNIT_TYPE.MASTER_UNIT;
        }

        /// <summary>
        /// Starts with NetworkInfo's default ports and its two placeholder NICs.
        /// </summary>
        public NetworkInfo m_NetworkInfo = new NetworkInfo();
        public bool m_bClientConnect;
        public SERVER_MODE m_nServerMode;
        public RegInfo m_regInfo = new RegInfo();
        public string m_strClientOID = "";
    }

    public class ModelCap : BaseObj
    {

    }

    public class NetworkDiskInfo : DiskInfo
    {
        public NetworkDiskInfo()
        {
            m_nDriveType = DRIVE_TYPE.NETWORKDISK;     // an imported one too (ImportStorageBasicEx) is read as a NAS (ExportRecordingCfg)
        }

        public string nas_id = "";
        public string nas_path = "";
        public string nas_pw = "";
    }

    public class NicInfo
    {
        public string m_strIPAddress = "";
        public string m_strMACAddress = "";
        public string m_strNIC = "";
        public NicInfo Copy()
        {
            // Returns ObjectCopier.DeepCopy's result cast back to NicInfo; RecordInfo and User
            // copy themselves the same way.
            return (NicInfo)ObjectCopier.DeepCopy(this);
        }
    }

    public class NiwPipe
    {
        /// <summary>Writes the data to the local named pipe; FAIL when no one listens within a second.</summary>
        public static PipeErrCode Send(string strPipeName, byte[] data)
        {
            // Any exception, including a null data array or a missing listener, becomes FAIL with
            // no detail kept.
            try
            {
                // "." is the local machine; the pipe is write-only, so nothing is read back from
                // the listener.
                using (System.IO.Pipes.NamedPipeClientStream pipe = new System.IO.Pipes.NamedPipeClientStream(".", strPipeName, System.IO.Pipes.PipeDirection.Out))
                {
                    // Waits at most 1000 ms for the server end; the TimeoutException thrown on
                    // expiry is caught below and reported as FAIL.
                    pipe.Connect(1000);
                    pipe.Write(data, 0, data.Length);
                    // Flushes before the using block disposes the client.
                    pipe.Flush();
                }
                return PipeErrCode.SUCCESS;
            }
            catch (Exception)
            {
                return PipeErrCode.FAIL;
            }
        }
    }

    public class OnOffStatus
    {
        public const byte OFF = 0;
    }

    public class PIPDEF
    {
        public enum STREAM_TYPE
        {
            MAIN = 0
        }
    }

    public enum PipeErrCode
    {
        SUCCESS = 0,
        FAIL = -1
    }

    public class PipeUtility
    {
        public static class ObjectManager
        {
            /// <summary>The object's public fields, in declaration order, as "name=value" lines.</summary>
            public static byte[] ObjectToBytes(object obj)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // GetFields() with no binding flags returns the public instance and static fields,
                // so public constants and statics are written too.
                foreach (System.Reflection.FieldInfo field in obj.GetType().GetFields())
                {
                    // Values go through string formatting: null prints as empty, a list prints its
                    // type name rather than its items, and neither '=' nor '\n' in a value is
                    // escaped.
                    sb.AppendFormat("{0}={1}\n", field.Name, field.GetValue(obj));
                }
                return System.Text.Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    public class PowerStatus
    {
        public const int ON = 1;
    }

    public class RaidDriveGroupInfo : BaseObj
    {

    }

    public class RecordDeleteInfo : RequestObj
    {
        public byte[] m_byteCameraOID;
        public RECORD_DELETE_TYPE m_deleteType;
        public uint m_nCameraUID;
    }

    public class RecordInfo : BaseObj
    {
        public DRIVE_INDEX m_CurrRecDisk;
        public int m_EventMaxRecFPS;
        public REC_FRAME_TYPE m_EventMaxRecFrameType;
        public int m_EventRecFPS;
        public REC_FRAME_TYPE m_EventRecFrameType;
        public int m_NormalMaxRecFPS;
        public REC_FRAME_TYPE m_NormalMaxRecFrameType;
        public int m_NormalRecFPS;
        public REC_FRAME_TYPE m_NormalRecFrameType;
        public DRIVE_INDEX m_RecDisk;
        public DRIVE_INDEX m_RemovedRecDisk;
        public bool m_bDelRecFile;
        public uint m_nAlarmPostRecTime;
        public uint m_nAlarmPreRecTime;
        public uint m_nAudioPostRecTime;
        public uint m_nAudioPreRecTime;
        public int m_nAutoRemoveDay;
        public uint m_nCurrRecDiskWriteBandwidth;
        public int m_nFSEventDiscardDuration;
        public int m_nFileSize;
        public uint m_nIVPostRecTime;
        public uint m_nIVPreRecTime;
        public uint m_nMaxPreRec;
        public int m_nMinFreeSpace;
        public uint m_nMotionPostRecTime;
        public uint m_nMotionPreRecTime;
        public RECORD_ENCRYPT_ALGORITHM m_nRecEncryptAlgorithm;
        public RECORD_ENCRYPT_TYPE m_nRecEncryptType;
        public int m_nRecType;
        public uint m_nRemovedScheduleUID;
        public uint m_nScheduleUID;
        public int m_nUseAudio;
        public int m_nUseAutoRemoveFile;
        public int m_nUseOverwrite;
        public int m_nUseRecoverRec;
        public int m_nVlossPostRecTime;
        public uint m_nVlossPreRecTime;
        public string m_strRecEncryptKey;
        public RecordInfo Copy()
        {
            return (RecordInfo)ObjectCopier.DeepCopy(this);
        }
        public RecordInfo()
        {
            // Every new instance starts from Initialize's defaults.
            Initialize();
        }

        /// <summary>The record settings of a new storage: overwrite on, no auto-remove, no encryption.</summary>
        public void Initialize()
        {
            // Initialize resets only the fields it assigns; frame rates, disks, schedule UIDs and
            // the encryption algorithm keep what they held, so calling it on a used object is a
            // partial reset.
            m_nUseOverwrite = 1;
            m_nUseAutoRemoveFile = 0;
            m_nAutoRemoveDay = 0;
            m_nUseRecoverRec = 0;
            m_nUseAudio = 1;
            m_nMaxPreRec = 5;
            // One chained assignment sets all five pre-record times, all uint, to 5.
            m_nAlarmPreRecTime = m_nMotionPreRecTime = m_nIVPreRecTime = m_nAudioPreRecTime = m_nVlossPreRecTime = 5;
            m_nAlarmPostRecTime = m_nMotionPostRecTime = m_nIVPostRecTime = m_nAudioPostRecTime = 10;
            // m_nVlossPostRecTime is an int, unlike the four uint post-record times, so it cannot
            // join the chain above and gets the same 10 on its own.
            m_nVlossPostRecTime = 10;
            m_nMinFreeSpace = 1024;
            m_nFileSize = 256;
            // default(RECORD_ENCRYPT_TYPE) is 0, below AES128_ECB (1), so the value names no
            // member of that enum.
            m_nRecEncryptType = default(RECORD_ENCRYPT_TYPE);
            m_strRecEncryptKey = "";
        }
    }

    public class SSLConfig : BaseObj
    {
        public uint use_ssl;
    }

    public class STATUS
    {
        /// <summary>
        /// Both constants equal UNIT_STATUS.CONNECTION_USED, which is 1, so they are
        /// interchangeable in comparisons.
        /// </summary>
        public const int CONNECTED = (int)UNIT_STATUS.CONNECTION_USED;
        public const int CONNECTION = (int)UNIT_STATUS.CONNECTION_USED;
    }

    public class ScheduleLine
    {
        public SCHEDULE_TYPE m_ScheduleType;
        public int m_bUseHoliday;
        public int m_nDayOfWeek;
        public int m_nEndHour;
        public int m_nEndMin;
        public uint m_nParentLID;
        public int m_nStartHour;
        public int m_nStartMin;
    }

    public class ScheduleRecord : Unit
    {
        public ScheduleRecord()
        {
            m_nType = UNIT_TYPE.SCHEDULE_UNIT;
            // The eight day lists, indexes 0 to 7 (ImportRecordingScheduleCfgEx, CreateSchedule).
            for (int i = 0; i < 8; i++)
            {
                m_aScheduleLineList.Add(new List<ScheduleLine>());
            }
        }

        /// <summary>
        /// Indexes 0 to 7 are valid only because the constructor adds eight lists; assigning a new
        /// outer list drops that guarantee.
        /// </summary>
        public List<List<ScheduleLine>> m_aScheduleLineList = new List<List<ScheduleLine>>();
        public List<uint> m_lstCameraUID = new List<uint>();
        public int m_nRevisionNumber;
        public string m_strGUID = "";
    }

    public class Server : Unit
    {
        public SystemCfg m_SystemCfg = new SystemCfg();
        /// <summary>
        /// Sized like the other OID buffers, so the string-to-byte converter fills it in place.
        /// </summary>
        public byte[] m_byteOID = new byte[DEF_UNIT.OID_LENGTH];
        public List<DiskInfo> m_lstDiskInfo = new List<DiskInfo>();
        /// <summary>
        /// A fresh Server always has the loopback address as its one peer, so the list is never
        /// empty on a new object.
        /// </summary>
        public List<string> m_lstPeerAddress = new List<string> { "127.0.0.1" };
    }

    public class SessionInfo : BaseObj
    {
        public List<uint> m_lstSessionID = new List<uint>();
    }

    public class SystemCfg
    {
        public int m_bUseSysRestart;
        public List<NicInfo> m_lstNicInfo = new List<NicInfo>();
        public int m_nEventDiscardDuration;
        public LANGUAGE_TYPE m_nLanguage;
        public int m_nSysRestartDuration;
        public DateTime m_tSysRestartTime;
        public SystemCfg()
        {
            // A new SystemCfg always starts from InitializeSetting's values.
            InitializeSetting();
        }

        /// <summary>The system settings of a new storage: no scheduled restart, default language.</summary>
        public void InitializeSetting()
        {
            m_bUseSysRestart = 0;
            m_nSysRestartDuration = 0;
            // DateTime.MinValue together with m_bUseSysRestart 0 stands for no scheduled restart.
            m_tSysRestartTime = DateTime.MinValue;
            m_nEventDiscardDuration = DEF_NETWORK.DEFAULT_EVENT_DISCARD_DURATION;
            m_nLanguage = default(LANGUAGE_TYPE);
            // Clearing first leaves exactly one placeholder NIC however often this runs;
            // NetworkInfo.Initialize keeps two instead.
            m_lstNicInfo.Clear();
            m_lstNicInfo.Add(new NicInfo { m_strMACAddress = NetworkInfo.EMPTY_MAC });
        }
    }

    public class SystemInformation : BaseObj
    {

    }

    public class SystemInitialize : BaseObj
    {
        public SYSTEM_INIT_TYPE m_InitType;
    }

    /// <summary>
    /// The server's time zone (GET_TIMEZONE_INFO, login reply). Biases are minutes, UTC = local +
    /// bias; m_nTimeZoneID is GetTimeZoneInformation's result: 0 unknown, 1 standard, 2 daylight now.
    /// </summary>
    public class TimeZoneData : BaseObj
    {
        public int m_nTimeZoneID;
        public int m_nBias;
        public string m_strStandardName;
        public int m_nStandardBias;
        public string m_strDaylightName;
        public int m_nDaylightBias;
    }

    public class UnitUtil
    {
        /// <summary>A device spoken to over the maker's own protocol (DeviceProtocolType = DPT_SVNP).</summary>
        public static bool IsIPCam2(Device device)
        {
            // The protocol value 0 is DPT_SVNP, which is also the default of a numeric field never
            // set, so a device whose protocol was never filled in counts here.
            return device.m_nDeviceProtocolType == (uint)DEVICE_PROTOCOL_TYPE.DPT_SVNP;
        }
        public static bool IsONVIF(Device device)
        {
            // Exact, case-sensitive comparison; "onvif" or a null model name gives false.
            return device.m_strModelName == "ONVIF";
        }
    }

    public class User : Unit
    {
        public User()
        {
            m_nType = UNIT_TYPE.USER_UNIT;
        }

        public bool m_bSaveLoginLog;
        public LOGIN_MODE m_loginMode;
        public List<string> m_lstMACAddress = new List<string>();
        public USER_CAP m_nFuncPermission;
        public int m_nMaxCamera;
        public string m_strClientIPAddress;
        public string m_strEmail = "";
        public string m_strIPAddress;
        public string m_strPassword;
        public string m_strPhone = "";
        public User Copy()
        {
            return (User)ObjectCopier.DeepCopy(this);
        }
        public static USER_CAP GetAdminPermission()
        {
            // Admin gets both bits, value 3, while the default has bit 1 only, so (permission &
            // L_USER_ADMIN) tells them apart.
            return USER_CAP.L_USER_ADMIN | USER_CAP.L_CAM_IV_VIEW;
        }
        public static USER_CAP GetDefaultPermission()
        {
            return USER_CAP.L_CAM_IV_VIEW;
        }
    }

    public class VideoGetInfo : BaseObj
    {
        public List<CodecInfo> m_lstCodecInfo = new List<CodecInfo>();
        public int m_nCodecCount;
        public uint m_nUID;
        public string m_strProfileToken = "";     // empty until a profile is reported (OnGetVideoInfo)
    }

    public class tagUnitOID
    {
        public const int UNIT_TYPE = 8;
    }
}

namespace CommonLib
{
    public class ArchiveInfo
    {
        public DRIVE_INDEX m_ArchiveDisk;
    }

    public class NetworkInfo
    {
        /// <summary>
        /// The placeholder MAC used by both NIC lists for entries not yet filled in; comparing with
        /// it tells an empty slot from a real NIC.
        /// </summary>
        public const string EMPTY_MAC = "00:00:00:00:00:00";

        public int m_SSLControlMasterPort;
        public int m_SSLControlStoragePort;
        public int m_SSLMediaStoragePort;
        public List<NicInfo> m_lstNicInfo = new List<NicInfo>();
        public ushort m_nHTTPPort;
        public int m_nMasterControlPort;
        public int m_nMaxUserCount;
        public int m_nNicUseCount;
        public int m_nRTSPPort;
        public int m_nReservedPort;
        public int m_nStorageControlPort;
        public int m_nStorageMediaPort;
        public int m_nStorageRemotePort;

        public NetworkInfo()
        {
            // A new NetworkInfo always carries the defaults below.
            Initialize();
        }

        /// <summary>The default ports and two empty NIC entries (the code reads NIC 1 and 2).</summary>
        public void Initialize()
        {
            // Master and storage control, media, remote and reserved ports run from 29200 to
            // 29204, and the three SSL ports start at 29210; HTTP 80 and RTSP 554 are those
            // protocols' standard ports.
            m_nMasterControlPort = 29200;
            m_nStorageControlPort = 29201;
            m_nStorageMediaPort = 29202;
            m_nStorageRemotePort = 29203;
            m_nReservedPort = 29204;
            m_nHTTPPort = 80;
            m_nRTSPPort = 554;
            m_SSLControlMasterPort = 29210;
            m_SSLControlStoragePort = 29211;
            m_SSLMediaStoragePort = 29212;
            m_nMaxUserCount = 16;
            // Only one NIC counts as in use, although two entries are created below.
            m_nNicUseCount = 1;
            // Clearing first keeps repeated calls at exactly two entries.
            m_lstNicInfo.Clear();
            m_lstNicInfo.Add(new NicInfo { m_strMACAddress = EMPTY_MAC, m_strIPAddress = "", m_strNIC = "" });
            m_lstNicInfo.Add(new NicInfo { m_strMACAddress = EMPTY_MAC, m_strIPAddress = "", m_strNIC = "" });
        }
    }

    public class NTPInfo
    {
        public int m_nCycle;
        public int m_nYear;
        public int m_nMonth;
        public int m_nDay;
        public int m_nHour;
        public int m_nMinute;
        public int m_nSecond;
        public int m_nServerStatus;
        public NTP_SET_MODE m_nSetMode;
        public int m_nUseSchedule;
        public string m_strAddress;

        public NTPInfo()
        {
            Initialize();
        }

        /// <summary>NTP off: the clock is set by hand, no schedule.</summary>
        public void Initialize()
        {
            // Resets mode, address, schedule, cycle and server status only; the date and time
            // fields keep their values. default(NTP_SET_MODE) is 0, while MANUAL is 1.
            m_nSetMode = default(NTP_SET_MODE);
            m_strAddress = "";
            m_nUseSchedule = 0;
            m_nCycle = 0;
            m_nServerStatus = 0;
        }
    }

    public class RegInfo
    {
        public List<string> m_lstVendor = new List<string>();
        public int m_nMaxDeviceCount;
    }

    public class CodecInfo
    {
        public List<int> m_lstResolutionInfo = new List<int>();
        public int m_nResolutionValue;
    }
}
