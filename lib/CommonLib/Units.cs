/*
 * Data classes for the units a recording system manages: alarm inputs and outputs, cameras,
 * devices, storage servers, videos, archiving schedules and tasks. Apart from IPAutoScan, every
 * class derives from Unit (StorageServer does so through Server). Unit holds the shared identity,
 * the parent links and a status word used as a bit set. Each derived constructor stamps the
 * inherited m_nType with its own UNIT_TYPE, so code holding a plain Unit can tell the kinds apart.
 * Most classes offer Copy, which passes the instance to ObjectCopier.DeepCopy and casts the result
 * back to its own type. IPAutoScan.DataPacket is a separate fixed-size record for one device's
 * scan answer.
 */
using System;
using System.Collections.Generic;

namespace CommonLib.Units
{
    public class AlarmIn : Unit
    {
        public AlarmIn()
        {
            m_nType = UNIT_TYPE.ALARM_IN;
        }

        /// <summary>
        /// Allocated per instance at DEF_UNIT.OID_LENGTH bytes, so every unit starts with its own
        /// zero-filled array rather than null.
        /// </summary>
        public byte[] m_byteOID = new byte[DEF_UNIT.OID_LENGTH];
        public int m_nParam;
        public int m_nPreset;
        public UNIT_CAP m_nUnitCap;
        /// <summary>
        /// The cast throws InvalidCastException if DeepCopy hands back an object that is not an
        /// AlarmIn. The same holds for every Copy in this file.
        /// </summary>
        public AlarmIn Copy()
        {
            return (AlarmIn)ObjectCopier.DeepCopy(this);
        }
    }

    public class AlarmOut : Unit
    {
        public AlarmOut()
        {
            m_nType = UNIT_TYPE.ALARM_OUT;
        }

        public int m_bActivated;
        public byte[] m_byteOID = new byte[DEF_UNIT.OID_LENGTH];
        public int m_nActivationIndex;
        public int m_nEventStatus;
        public UNIT_CAP m_nUnitCap;
        public AlarmOut Copy()
        {
            return (AlarmOut)ObjectCopier.DeepCopy(this);
        }
    }

    public class ArchivingSchedule : Unit
    {
        public ArchivingSchedule()
        {
            m_nType = UNIT_TYPE.ARCHIVING_SCHEDULE;
        }

        /// <summary>
        /// Both lists start empty, never null, so callers can add to them directly.
        /// </summary>
        public List<uint> m_ArchivingCameraUIDList = new List<uint>();
        public List<ArchivingTask> m_ArchivingTaskList = new List<ArchivingTask>();
    }

    public class ArchivingTask : Unit
    {
        public ArchivingTask()
        {
            m_nType = UNIT_TYPE.ARCHIVING_TASK;
        }

        public int m_Priority;
        public ArchivingTask Copy()
        {
            return (ArchivingTask)ObjectCopier.DeepCopy(this);
        }
    }

    public class Camera : Unit
    {
        public Camera()
        {
            m_nType = UNIT_TYPE.CAMERA_UNIT;
        }

        public ArchiveInfo m_Archive = new ArchiveInfo();
        public VIDEO_SOURCE m_LiveVideoSource;
        public VIDEO_SOURCE m_LiveVideoSource2;
        public VIDEO_SOURCE m_MobileVideoSource;
        public int m_NormalCamFrameRate;
        public CAMERA_QUALITY m_NormalCamQuality;
        public CAMERA_RESOLUTION m_NormalCamResolution;
        public RecordInfo m_Record = new RecordInfo();
        public int m_nRecordFailStatus;
        public VIDEO_SOURCE m_RecordVideoSource;
        public VIDEO_SOURCE m_RecordVideoSource2;
        public int m_bActivated;
        public int m_bAudioOn;
        public int m_bAudioRecOn;
        public int m_bAutoRecoveryBackupOn;
        public int m_bCovert;
        public int m_bRecEncryptOn;
        public int m_bUseVA;
        public int m_bVideoOn;
        /// <summary>
        /// The export turns this array into text with NVRUtil.ConvertbyteOIDTostrOID and writes it
        /// both as the camera's OID and as a schedule's CameraOID entry.
        /// </summary>
        public byte[] m_byteOID = new byte[DEF_UNIT.OID_LENGTH];
        public byte[] m_byteRemoteOID = new byte[DEF_UNIT.OID_LENGTH];
        public List<uint> m_lstLinkedAlarmInUID = new List<uint>();
        public int m_nActivationIndex;
        public int m_nCurrentMonitoringLiveVSource;
        public int m_nEventDuration;
        public int m_nEventRecordingProfileOn;
        public int m_nFrameRateCap;
        public uint m_nLiveVideoSource2UID;
        public uint m_nLiveVideoSourceUID;
        public uint m_nMobileVideoSourceUID;
        public int m_nPlayCap;
        public int m_nPtzCap;
        public int m_nQualityCap;
        public uint m_nRecordVideoSource2UID;
        public uint m_nRecordVideoSourceUID;
        public int m_nResolutionCap;
        public int m_nSpeedCap;
        public int m_nSpeedSlowCap;
        public UNIT_CAP m_nUnitCap;
        public int m_nVideoSourceCount;
        public string m_strRemoteModel = "";
        public string m_strRemoteName = "";
        public Camera Copy()
        {
            return (Camera)ObjectCopier.DeepCopy(this);
        }
        /// <summary>
        /// Both overloads overwrite m_nRecordFailStatus rather than OR into it, so only the last
        /// status reported is kept; the enum overload stores its numeric value.
        /// </summary>
        public void SetRecordFailStatus(RECORD_SUB_FAIL status)
        {
            m_nRecordFailStatus = (int)status;
        }

        public void SetRecordFailStatus(int status)
        {
            m_nRecordFailStatus = status;
        }
    }

    public class Device : Unit
    {
        public Device()
        {
            m_nType = UNIT_TYPE.DEVICE;
        }

        /// <summary>
        /// The enum names the values, but m_nAddressType stores them as plain ints, so comparisons
        /// need a cast, e.g. m_nAddressType == (int)ADDRESS_TYPE.IP for 0.
        /// </summary>
        public enum ADDRESS_TYPE
        {
            IP = 0,
            NQDDNS = 1
        }
        public bool m_bReconnect;
        public byte[] m_byteOID = new byte[DEF_UNIT.OID_LENGTH];
        public int m_nActivateCameraCount;
        public int m_nAddressType;
        public int m_nDevicePort;
        public uint m_nDeviceProtocolType;
        public int m_nEnc;
        public int m_nHttpPort;
        public int m_nProtocolType;
        public UNIT_CAP m_nUnitCap;
        public string m_strAddress = "";
        public string m_strDDNSID = "";
        public string m_strDisplayName = "";
        public string m_strIPAddress = "";
        public string m_strMACAddress = "";
        public string m_strModelName = "";
        /// <summary>
        /// Unlike the other strings here, m_strPassword starts as null, not as an empty string.
        /// </summary>
        public string m_strPassword;
        public string m_strRemoteName = "";
        public string m_strUserID = "";
        public string m_strVendorName = "";
        public string m_strVersion = "";
        public Device Copy()
        {
            return (Device)ObjectCopier.DeepCopy(this);
        }
        /// <summary>
        /// Both checks hand this device to UnitUtil and return its answer unchanged.
        /// </summary>
        public bool IsIPCam2()
        {
            return UnitUtil.IsIPCam2(this);
        }
        public bool IsONVIF()
        {
            return UnitUtil.IsONVIF(this);
        }
    }

    public class StorageServer : Server
    {
        public StorageServer()
        {
            m_nType = UNIT_TYPE.STORAGE_UNIT;
        }

        public NTPInfo m_NTPInfo = new NTPInfo();
        public NetworkInfo m_NetworkInfo = new NetworkInfo();
        public RecordInfo m_RecordInfo = new RecordInfo();
        public DRIVE_INDEX m_RemovedAllocateDisk;
        public DRIVE_INDEX m_RemovedArchiveDisk;
        public DRIVE_INDEX m_RemovedRestoreDisk;
        public uint[] m_arrActivatedAlarmOutUID = new uint[512];     // 512 slots: UpdateAlarmOutActivate
        /// <summary>
        /// No array is allocated here, so m_arrActivatedCamRecHour stays null until something
        /// assigns it.
        /// </summary>
        public int[] m_arrActivatedCamRecHour;
        public uint[] m_arrActivatedCamUID = new uint[512];     // 512 slots: LimiteActivatedCameraInfo
        public List<RaidDriveGroupInfo> m_lstRaidDriveGroupInfo = new List<RaidDriveGroupInfo>();
        public SERVER_MODE m_nServerMode;
        public RegInfo m_regInfo = new RegInfo();
        public string m_strLicenseKeyInfo;
        public string m_strMasterMAC;
        public string m_strModel;
        public string m_strPassword;
        public string m_strUserID;
        public StorageServer Copy()
        {
            return (StorageServer)ObjectCopier.DeepCopy(this);
        }
    }

    /// <summary>
    /// Base of the units: UID, parent links, depths, name, description and a status word that the
    /// methods below treat as a bit set.
    /// </summary>
    public class Unit : BaseObj
    {
        public int m_nDepthL;
        public int m_nDepthP;
        public EVENT_TYPE m_nEventType;
        public uint m_nParentLID;
        /// <summary>
        /// WriteUserToINI looks m_nParentLID up as a unit UID in the object list to find a user's
        /// parent.
        /// </summary>
        public uint m_nParentPID;
        public int m_nStatus;
        public uint m_nUID;
        public string m_strDescription = "";
        public string m_strName = "";
        /// <summary>
        /// OR adds bits and keeps the rest: with m_nStatus 0x5, AddUnitStatus(0x2) gives 0x7. The
        /// long overloads cast to int, which in the default unchecked context keeps only the low 32
        /// bits.
        /// </summary>
        public void AddUnitStatus(long status)
        {
            m_nStatus |= (int)status;
        }

        public void AddUnitStatus(UNIT_STATUS status)
        {
            m_nStatus |= (int)status;
        }
        /// <summary>
        /// The SetUnitStatus overloads replace the whole word, dropping any bits that were set
        /// before.
        /// </summary>
        public void SetUnitStatus(UNIT_STATUS status)
        {
            m_nStatus = (int)status;
        }

        public void SetUnitStatus(long status)
        {
            m_nStatus = (int)status;
        }

        public void SetUnitStatus(int status)
        {
            m_nStatus = status;
        }
        /// <summary>
        /// Clears only the given bits: with m_nStatus 0x7, SubtractUnitStatus(0x4) leaves 0x3. Bits
        /// that were not set stay unset.
        /// </summary>
        public void SubtractUnitStatus(long status)
        {
            m_nStatus &= ~(int)status;
        }
    }

    public class Video : Unit
    {
        public Video()
        {
            m_nType = UNIT_TYPE.VIDEO;
        }

        public VideoGetInfo m_VideoGetInfo = new VideoGetInfo();
        public byte[] m_byteOID = new byte[DEF_UNIT.OID_LENGTH];
        public int m_nFrameRateCap;
        public int m_nQualityCap;
        public int m_nResolutionCap;
        public UNIT_CAP m_nUnitCap;
        public Video Copy()
        {
            return (Video)ObjectCopier.DeepCopy(this);
        }
    }
}

namespace CommonLib.Units
{
    /// <summary>
    /// Holds only the nested DataPacket type.
    /// </summary>
    public class IPAutoScan
    {
        /// <summary>A device's answer to an auto-scan, fixed-size text fields.</summary>
        public class DataPacket
        {
            /// <summary>
            /// Buffer sizes are fixed: 32 bytes each for type, MAC and IP, 64 for name and NIC, 128
            /// for URL. Every array is allocated per instance.
            /// </summary>
            public byte[] m_abytDeviceType = new byte[32];
            public byte[] m_abytName = new byte[64];
            public byte[] m_abytMacAddress = new byte[32];
            public byte[] m_abytIP = new byte[32];
            public byte[] m_abytURL = new byte[128];
            public byte[] m_abytNIC = new byte[64];
            public int m_nControlPort;
            public int m_nRemotePort;
        }
    }
}
