/*
 * Drives the host's REQ UPDATE handling end to end for storage settings, disks, devices, cameras,
 * alarms, users, time, client info, analytics camera lists, simple units and archiving schedules.
 * Each test starts the host through HostTest, logs a client in and sends UPDATE requests. It then
 * checks the reply code, what the database holds, which requests reached the storage side through
 * m_RemoteMan, and which events the client saw. StartWithDevice seeds disks, a device tree and an
 * archiving schedule between two starts, and StartAndLogin clears recorded events and storage
 * requests so later checks see only what the update caused. The m_RemoteMan switches m_bAutoReply
 * and m_nRequestResult choose whether the storage answers by itself, fails, or waits for the test
 * to answer by hand.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using Host;
using MSLib.MSInfo;
using MSLib.Utility;
using Xunit;

namespace DllMstrSysMan.Tests
{
    /// <summary>
    /// Storage settings, devices, cameras, users, time, client info, camera list,
    /// simple units and archiving schedules: REQ UPDATE and the storage replies that complete it.
    /// </summary>
    public class UpdateTests : HostTest
    {
        #region Member Variable
        /// <summary>
        /// UID of the local storage: seeded devices hang under it through m_nParentPID, and most
        /// storage updates and forwarded requests target it.
        /// </summary>
        private const uint LOCAL = DEF_NETWORK.LOCAL_STORAGE_UID;
        /// <summary>
        /// MAC in the unseparated hex form that OID() embeds; it is m_Device's colon-separated
        /// m_strMACAddress without colons, so the seeded units' OIDs carry this device's MAC.
        /// </summary>
        private const string MAC = "001122334455";
        /// <summary>
        /// Replacement MAC in the same form, matching the "00:11:22:33:44:66" that the MAC-change
        /// tests send, so expected OIDs of the rewritten units can be built with OID().
        /// </summary>
        private const string NEW_MAC = "001122334466";

        /// <summary>
        /// Main seeded device under the local storage. StartWithDevice stores it and then reads its
        /// m_nUID as the parent of the cameras and alarms, so tests read UIDs only after start.
        /// Tests change a Copy() and keep this instance as the stored baseline.
        /// </summary>
        private readonly Device m_Device = new Device { m_strName = "gate", m_nParentPID = LOCAL, m_nDepthP = 1, m_strAddress = "127.0.0.2", m_nDevicePort = 4520, m_nHttpPort = 80, m_nDeviceProtocolType = 2, m_strMACAddress = "00:11:22:33:44:55", m_strModelName = "Samsung Network Camera/Encoder", m_strUserID = "admin", m_strPassword = Encrypt.EncryptString("pw"), m_byteOID = OID(1, MAC, 0, 0) };
        /// <summary>
        /// Second device, with its own address and MAC. It supplies the taken address and taken MAC
        /// in the refusal tests and serves as a device with no cameras in the MAC-change test.
        /// </summary>
        private readonly Device m_Device2 = new Device { m_strName = "yard", m_nParentPID = LOCAL, m_nDepthP = 1, m_strAddress = "127.0.0.4", m_nDevicePort = 4520, m_nHttpPort = 80, m_nDeviceProtocolType = 2, m_strMACAddress = "00:11:22:33:44:77", m_strModelName = "Samsung Network Camera/Encoder", m_strUserID = "admin", m_strPassword = Encrypt.EncryptString("pw"), m_byteOID = OID(1, "001122334477", 0, 0) };
        /// <summary>
        /// The cameras, video and alarms get m_nParentPID in StartWithDevice, once the device UID
        /// exists; setup actions may change them before they are stored.
        /// </summary>
        private readonly Camera m_Cam1 = new Camera { m_strName = "cam1", m_nDepthP = 2, m_byteOID = OID(2, MAC, 1, 0) };
        private readonly Camera m_Cam2 = new Camera { m_strName = "cam2", m_nDepthP = 2, m_byteOID = OID(2, MAC, 2, 0) };
        /// <summary>
        /// Stored with CREATE_CAMERA but parented to m_Cam1. This is why the device update reply
        /// lists it right after cam1, and why CH1 video sources resolve to its UID.
        /// </summary>
        private readonly Video m_Video = new Video { m_strName = "cam1-main", m_nDepthP = 3, m_byteOID = OID(3, MAC, 0, 0) };
        private readonly AlarmIn m_AlarmIn = new AlarmIn { m_strName = "door", m_nDepthP = 2, m_byteOID = OID(4, MAC, 0, 1) };
        private readonly AlarmOut m_AlarmOut = new AlarmOut { m_strName = "siren", m_nDepthP = 2, m_byteOID = OID(5, MAC, 0, 1) };
        /// <summary>
        /// Stored with CREATE_EVENTRULE; UpdateTasks always saves it renamed to "weekly" with the
        /// tasks it is given.
        /// </summary>
        private readonly ArchivingSchedule m_Archiving = new ArchivingSchedule { m_strName = "nightly" };
        /// <summary>
        /// Second storage, stored only when StartWithDevice is asked for it; used as the new parent
        /// in the device move test.
        /// </summary>
        private readonly StorageServer m_Storage2 = new StorageServer { m_strName = "annex" };
        #endregion

        #region Storage
        /// <summary>
        /// Basic, record, system, master and SSL settings, each sent as its own sub-command against
        /// the same started host.
        /// </summary>
        [Fact]
        public void StorageSettingsAreSavedAndAnswered()
        {
            StartAndLogin();

            // The reply comes back with SUB_UPDATE_STORAGE_BASIC as its sub-command, not the one
            // sent; the name is saved and UPDATE_STORAGE is raised to the client.
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_STORAGE, new StorageServer { m_nUID = LOCAL, m_strName = "NVR-1" });
            Assert.Equal(SUB_REQ_TYPE.SUB_UPDATE_STORAGE_BASIC, res.m_nSubCommand);
            Assert.Equal("NVR-1", DBUnit<StorageServer>(LOCAL).m_strName);
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.UPDATE_STORAGE, TIMEOUT_MS));

            // Record and system settings are applied when the storage answers.
            StorageServer storage = new StorageServer { m_nUID = LOCAL };
            storage.m_RecordInfo.m_nAutoRemoveDay = 7;
            storage.m_RecordInfo.m_nUseAudio = 0;
            // Only m_nUID and the record fields are set on this object; the reply must be SUCCESS,
            // which with auto reply on means the storage answer completed it.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_STORAGE_RECORD, storage);
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);
            Assert.Equal(7, DBUnit<StorageServer>(LOCAL).m_RecordInfo.m_nAutoRemoveDay);
            // The stored value is expected to be 1 although the request carries 0, so this field
            // is not taken from the record update.
            Assert.Equal(1, DBUnit<StorageServer>(LOCAL).m_RecordInfo.m_nUseAudio);

            // The same storage object is reused, so this system-setting request still carries the
            // record values set above.
            storage.m_SystemCfg.m_nEventDiscardDuration = 9;
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_SYSTEM_SETTING, storage);
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);
            Assert.Equal(9, DBUnit<StorageServer>(LOCAL).m_SystemCfg.m_nEventDiscardDuration);
            // A QRY_RESPONSE event reaches the client once the system settings are applied.
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.QRY_RESPONSE, TIMEOUT_MS));

            // The master (any other sub-command) and SSL.
            MasterServer master = new MasterServer { m_nUID = 8 };
            // UID 8 is the master row that the network test later reads with
            // DBUnit<MasterServer>(8).
            master.m_NetworkInfo.m_nMasterControlPort = 29300;
            // DEFAULT_SUB_REQ takes the master branch. The reply echoes the single master object,
            // and the control port is written to the common INI section as the string "29300".
            res = Update(SUB_REQ_TYPE.DEFAULT_SUB_REQ, master);
            Assert.Equal(0, Client.m_nLastResult);
            Assert.Equal(29300, Assert.IsType<MasterServer>(Assert.Single(res.m_lstData)).m_NetworkInfo.m_nMasterControlPort);
            Assert.Equal("29300", MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "MasterPort"));

            // use_ssl = 1 is stored in the common INI section as "Y".
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_SSL_CONFIG, new SSLConfig { use_ssl = 1 });
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);
            Assert.Equal("Y", MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "SSLEnable"));
        }

        /// <summary>
        /// A network change that is not forced is answered with RC_ASK_FORCE_UPDATE first and still
        /// carried out; a forced one gets a single answer.
        /// </summary>
        [Fact]
        public void NetworkUpdateAsksToForceUnlessForced()
        {
            StartAndLogin();
            // With auto reply off, the storage-side request stays open, so the interim
            // RC_ASK_FORCE_UPDATE can be observed before the final answer.
            m_Host.m_RemoteMan.m_bAutoReply = false;

            StorageServer storage = new StorageServer { m_nUID = LOCAL };
            storage.m_NetworkInfo.m_nStorageRemotePort = 30203;
            storage.m_NetworkInfo.m_nNicUseCount = 1;
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_STORAGE_NETWORK, storage);
            Assert.Equal(RES_CODE.RC_ASK_FORCE_UPDATE, res.m_nResCode);

            // The update goes on all the same: stored, and ended by the storage's answer.
            Assert.Equal(30203, DBUnit<StorageServer>(LOCAL).m_NetworkInfo.m_nStorageRemotePort);
            // The NIC count is written to the watchdog INI section before the storage has
            // answered.
            Assert.Equal("1", MSInfoManager.IniReadValue(MSInfoManager.WatchDogSession, "NIC_USE_COUNT"));
            RequestObj sent = m_Host.m_RemoteMan.WaitForRequest(r => r.m_nSubCommand == SUB_REQ_TYPE.SUB_UPDATE_STORAGE_NETWORK, TIMEOUT_MS);
            // Answering the held request by hand makes the host send its second response under the
            // same sequence ID.
            m_Host.m_RemoteMan.Reply(sent.Copy(), RES_CODE.SUCCESS);
            // Both responses share res.m_nSeqID and arrive in this order: ask first, success
            // second.
            Assert.Equal(new[] { RES_CODE.RC_ASK_FORCE_UPDATE, RES_CODE.SUCCESS }, Client.GetResponses(res.m_nSeqID).Select(r => r.m_nResCode).ToArray());

            m_Host.m_RemoteMan.m_bAutoReply = true;
            storage.m_NetworkInfo.m_nStorageRemotePort = 30303;
            storage.m_NetworkInfo.m_nReservedPort = 30304;
            storage.m_NetworkInfo.m_SSLControlMasterPort = 30305;
            // NewUpdate puts SSM_UPDATE_FORCE in m_nParam; with that, exactly one response comes
            // back and it is SUCCESS.
            res = Client.Send(NewUpdate(SUB_REQ_TYPE.SUB_UPDATE_STORAGE_NETWORK, (int)STORAGE_SETUP_MODE.SSM_UPDATE_FORCE, storage), TIMEOUT_MS);
            Assert.Equal(RES_CODE.SUCCESS, Assert.Single(Client.GetResponses(res.m_nSeqID)).m_nResCode);
            Assert.Equal(30303, DBUnit<StorageServer>(LOCAL).m_NetworkInfo.m_nStorageRemotePort);

            // Connected again, the storage hands the master its reserved and SSL ports.
            Client.Send(new RequestObj { m_nCommand = REQ_TYPE.CONNECT_STORAGE }, 0);
            // The CONNECT_STORAGE above is sent with a zero timeout, so the test waits on the
            // storage replies instead. After them, the master row holds the reserved and SSL ports
            // 30304 and 30305 from the forced update.
            Assert.True(m_Host.m_RemoteMan.WaitForReplies(TIMEOUT_MS));
            Assert.Equal(30304, DBUnit<MasterServer>(8).m_NetworkInfo.m_nReservedPort);
            Assert.Equal(30305, DBUnit<MasterServer>(8).m_NetworkInfo.m_SSLControlMasterPort);
        }

        /// <summary>
        /// A media port already bound on the machine refuses the whole network update before
        /// anything is stored or forwarded.
        /// </summary>
        [Fact]
        public void NetworkUpdateToPortInUseIsRefused()
        {
            StartAndLogin();
            // Kept so the test can show afterwards that the refused update left the stored port as
            // it was.
            int nMediaPort = DBUnit<StorageServer>(LOCAL).m_NetworkInfo.m_nStorageMediaPort;

            // Port 0 lets the OS pick a free port. The listener keeps it bound while the update
            // runs, so the host finds it taken.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                StorageServer storage = new StorageServer { m_nUID = LOCAL };
                storage.m_NetworkInfo.m_nStorageMediaPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_STORAGE_NETWORK, storage);
                Assert.Equal(RES_CODE.RC_DUPLICATED_PORT, res.m_nResCode);
            }
            finally
            {
                // Stopped in finally so the port is released even when the assertion fails.
                listener.Stop();
            }
            Assert.Equal(nMediaPort, DBUnit<StorageServer>(LOCAL).m_NetworkInfo.m_nStorageMediaPort);
            // Nothing reached the storage side, because StartAndLogin cleared the log and the
            // refusal sent nothing.
            Assert.Empty(m_Host.m_RemoteMan.GetRequests());
        }

        [Fact]
        public void ReleasedDiskIsTakenFromItsCameras()
        {
            // The setup runs before the units are stored, so the activation, disks and schedule
            // below are what the database starts with.
            StartWithDevice(() =>
            {
                Activate(m_Cam1, 1);
                m_Cam1.m_Record.m_RecDisk = DRIVE_INDEX.DRI_D;
                m_Cam1.m_Record.m_nScheduleUID = DEF_NETWORK.ROOT_SCHEDULE_UID;
                Activate(m_Cam2, 2);
                // RecDisk is a bit set: cam2 records on both D and E.
                m_Cam2.m_Record.m_RecDisk = DRIVE_INDEX.DRI_D | DRIVE_INDEX.DRI_E;
            });

            // Marking D as DS_AVAILABLE releases it from recording, and D's bit is cleared from
            // every camera. Cam1 (D) is left with NONE; cam2 (D|E) is left with E.
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_STORAGE_DISK, new DiskInfo { m_strName = "D", m_nStorageUID = LOCAL, m_nDiskStatus = DISK_STATUS.DS_AVAILABLE });
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);

            // A camera left with no disk also loses its schedule.
            Assert.Equal(DRIVE_INDEX.NONE, DBUnit<Camera>(m_Cam1.m_nUID).m_Record.m_RecDisk);
            // The schedule is cleared only for the camera left with no disk; cam2 keeps recording
            // on E.
            Assert.Equal(0u, DBUnit<Camera>(m_Cam1.m_nUID).m_Record.m_nScheduleUID);
            Assert.Equal(DRIVE_INDEX.DRI_E, DBUnit<Camera>(m_Cam2.m_nUID).m_Record.m_RecDisk);
            // A single CAMERA_DISK request carries both changed cameras, while the schedule
            // request carries cam1 alone.
            Assert.Equal(2, Sent(REQ_TYPE.UPDATE_OBJECT, SUB_REQ_TYPE.CAMERA_DISK).m_lstData.Count);
            Assert.Equal(m_Cam1.m_nUID, ((Unit)Assert.Single(Sent(REQ_TYPE.UPDATE_OBJECT, SUB_REQ_TYPE.SUB_UPDATE_CAMERA_SCHEDULE).m_lstData)).m_nUID);
            // The disk itself is saved with the requested status.
            Assert.Equal(DISK_STATUS.DS_AVAILABLE, m_Host.m_DBMan.GetDisks().Single(d => d.m_strName == "D").m_nDiskStatus);
        }

        [Fact]
        public void TooSmallDiskKeepsItsStatus()
        {
            StartWithDevice();

            // F is seeded DS_AVAILABLE with 1 GiB free. Asking for DS_ALLOCATED is still answered
            // SUCCESS, but the request forwarded to the storage carries DS_AVAILABLE and F's free
            // space, and the database keeps DS_AVAILABLE.
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_STORAGE_DISK, new DiskInfo { m_strName = "F", m_nStorageUID = LOCAL, m_nDiskStatus = DISK_STATUS.DS_ALLOCATED });
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);
            DiskInfo sent = (DiskInfo)Sent(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SUB_UPDATE_STORAGE_DISK).m_lstData[0];
            Assert.Equal(DISK_STATUS.DS_AVAILABLE, sent.m_nDiskStatus);
            // 1UL << 30 = 1073741824 bytes, the free space StartWithDevice gave F.
            Assert.Equal(1UL << 30, sent.m_nFreeSpace);
            Assert.Equal(DISK_STATUS.DS_AVAILABLE, m_Host.m_DBMan.GetDisks().Single(d => d.m_strName == "F").m_nDiskStatus);
        }

        [Fact]
        public void DiskRecordAndNetworkDiskUpdatesAreSaved()
        {
            StartWithDevice();

            StorageServer storage = new StorageServer { m_nUID = LOCAL };
            storage.m_RecordInfo.m_nAutoRemoveDay = 3;
            storage.m_lstDiskInfo.Add(new DiskInfo { m_strName = "E", m_nStorageUID = LOCAL, m_nDiskStatus = DISK_STATUS.DS_AVAILABLE });
            // One request saves both the record settings and the disk list carried in
            // m_lstDiskInfo.
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_STORAGE_DISK_RECORD, storage);
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);
            Assert.Equal(3, DBUnit<StorageServer>(LOCAL).m_RecordInfo.m_nAutoRemoveDay);
            Assert.Equal(DISK_STATUS.DS_AVAILABLE, m_Host.m_DBMan.GetDisks().Single(d => d.m_strName == "E").m_nDiskStatus);

            // A NetworkDiskInfo sent under SUB_UPDATE_DEVICE_NETWORK replaces Z's nas_path (seeded
            // as \rec) and is forwarded to the storage.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_DEVICE_NETWORK, new NetworkDiskInfo { m_strName = "Z", m_nStorageUID = LOCAL, m_nDriveType = DRIVE_TYPE.NETWORK, nas_path = @"\\127.0.0.1\rec2" });
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);
            Assert.Equal(@"\\127.0.0.1\rec2", ((NetworkDiskInfo)m_Host.m_DBMan.GetDisks().Single(d => d.m_strName == "Z")).nas_path);
            Assert.NotNull(Sent(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SUB_UPDATE_DEVICE_NETWORK));
        }
        #endregion

        #region Device
        [Fact]
        public void DeviceUpdateSavesNameAndReregistersNewAddress()
        {
            // Only cam1 is active, which is what makes an address change go through the storage
            // below.
            StartWithDevice(() => Activate(m_Cam1, 1));

            Device device = m_Device.Copy();
            device.m_strName = "front gate";
            // A name change alone is saved locally, and no SUB_UPDATE_DEVICE is sent to the
            // storage.
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_DEVICE, device);
            Assert.Equal(0, Client.m_nLastResult);
            // The reply lists the device and then its family: cam1, cam1's video right after it,
            // cam2, the alarm in and the alarm out.
            Assert.Equal(new[] { m_Device.m_nUID, m_Cam1.m_nUID, m_Video.m_nUID, m_Cam2.m_nUID, m_AlarmIn.m_nUID, m_AlarmOut.m_nUID }, res.m_lstData.Select(o => ((Unit)o).m_nUID));
            Assert.Equal("front gate", DBUnit<Device>(m_Device.m_nUID).m_strName);
            Assert.Null(m_Host.m_RemoteMan.GetRequests().Find(r => r.m_nSubCommand == SUB_REQ_TYPE.SUB_UPDATE_DEVICE));

            // A new address with an active camera: registered again through the storage.
            device.m_strAddress = "127.0.0.3";
            // `device` keeps the new name from the first update; now the address changes as well.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_DEVICE, device);
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);
            Device sent = (Device)Sent(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SUB_UPDATE_DEVICE).m_lstData[0];
            Assert.Equal("127.0.0.3", sent.m_strAddress);
            // The forwarded device keeps the local storage as its parent.
            Assert.Equal(LOCAL, sent.m_nParentPID);
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.EVENT_STATUS_UPDATE, TIMEOUT_MS));

            // A new device protocol type alone: registered again with it.
            device.m_nDeviceProtocolType = 3;
            // Protocol type 2 becomes 3 with the address unchanged from the previous request, and
            // this alone re-registers the device.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_DEVICE, device);
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);
            Assert.Equal(3u, ((Device)Sent(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SUB_UPDATE_DEVICE).m_lstData[0]).m_nDeviceProtocolType);
        }

        [Fact]
        public void DeviceUpdateToTakenAddressOrOtherModelIsRefused()
        {
            StartWithDevice();

            Device device = m_Device.Copy();
            device.m_strName = "renamed";
            // The address belongs to m_Device2, so the update is refused although the name also
            // changed.
            device.m_strAddress = m_Device2.m_strAddress;
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_DEVICE, device);
            Assert.Equal(RES_CODE.FAIL_TO_UPDATE_DEVICE_ADDR_DUPLICATE, res.m_nResCode);

            device = m_Device.Copy();
            device.m_strName = "renamed";
            // Changing the model name is refused with a different code from the address clash.
            device.m_strModelName = "SNC-M300";
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_DEVICE, device);
            Assert.Equal(RES_CODE.E_UPDATE_FAIL, res.m_nResCode);

            // Neither refused request saved the new name, and neither sent anything to the
            // storage.
            Assert.Equal("gate", DBUnit<Device>(m_Device.m_nUID).m_strName);
            Assert.Empty(m_Host.m_RemoteMan.GetRequests());
        }

        [Fact]
        public void DeviceMovedToAnotherStorageIsRemovedThenAdded()
        {
            // The second argument stores m_Storage2 as well, giving the device another storage to
            // move to.
            StartWithDevice(null, true);

            Device device = m_Device.Copy();
            device.m_nParentPID = m_Storage2.m_nUID;
            // Only the parent storage changes.
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_DEVICE, device);
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);

            // The old storage is asked to remove the device as a child, and the new one to add it,
            // each through m_nStorageUID.
            Assert.Equal(LOCAL, Sent(REQ_TYPE.REQ_REMOVE_CHILD, SUB_REQ_TYPE.UPDATE_DEVICE).m_nStorageUID);
            Assert.Equal(m_Storage2.m_nUID, Sent(REQ_TYPE.REQ_ADD_CHILD, SUB_REQ_TYPE.UPDATE_DEVICE).m_nStorageUID);
            // GetDevice reads the parent through the client's object list (GET_LIST), not straight
            // from the database.
            Assert.Equal(m_Storage2.m_nUID, GetDevice(m_Device.m_nUID).m_nParentPID);
        }

        [Fact]
        public async Task MacChangeRegistersNewDeviceWithTheOldSettings()
        {
            // Cam1 is activated with event duration 30 so the test can see these settings carried
            // over to the new device's camera.
            StartWithDevice(() =>
            {
                Activate(m_Cam1, 1);
                m_Cam1.m_nEventDuration = 30;
            });
            // Auto reply is off so the MAC_ADDRESS_CHANGE request stays open until the test builds
            // its answer.
            m_Host.m_RemoteMan.m_bAutoReply = false;

            Device device = m_Device.Copy();
            device.m_strMACAddress = "00:11:22:33:44:66";
            // Update blocks until the final response, which only comes after the storage answers,
            // so it runs on another task while the test plays the storage.
            Task<RequestObj> pending = Task.Run(() => Update(SUB_REQ_TYPE.SUB_UPDATE_DEVICE_CHANGE, device));

            // The storage registers the new device and answers with its family.
            RequestObj sent = m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.MAC_ADDRESS_CHANGE, TIMEOUT_MS);
            // m_nParam2 of the request to the storage carries the old device's UID.
            Assert.Equal(m_Device.m_nUID, (uint)sent.m_nParam2);
            RequestObj reply = sent.Copy();
            // The answer adds the new device's cameras, with OIDs built on NEW_MAC and channels 1
            // and 2 like cam1 and cam2.
            reply.m_lstData.Add(new Camera { m_strName = "new1", m_byteOID = OID(2, NEW_MAC, 1, 0) });
            reply.m_lstData.Add(new Camera { m_strName = "new2", m_byteOID = OID(2, NEW_MAC, 2, 0) });
            // Auto reply is turned back on before answering, so the follow-up requests the host
            // sends are answered without the test.
            m_Host.m_RemoteMan.m_bAutoReply = true;
            m_Host.m_RemoteMan.Reply(reply, RES_CODE.SUCCESS);

            RequestObj res = await pending;
            // The client's final response is an EVENT_RESPONSE with CONNECT_MAC_DEVICE, not an
            // UPDATE reply.
            Assert.Equal(REQ_TYPE.EVENT_RESPONSE, res.m_nCommand);
            Assert.Equal(SUB_REQ_TYPE.CONNECT_MAC_DEVICE, res.m_nSubCommand);
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);

            // The new device's UID is the first data object of the request the host sent, not of
            // the answer.
            uint nNewDevice = ((Unit)sent.m_lstData[0]).m_nUID;
            Assert.True(m_Host.m_RemoteMan.WaitForReplies(TIMEOUT_MS));
            Camera camera = m_Host.m_DBMan.GetUnits().OfType<Camera>().Single(c => c.m_strName == "new1");
            Assert.Equal(nNewDevice, camera.m_nParentPID);
            // Camera "new1", on channel 1, takes over cam1's activation index and event duration
            // and sits under the new device.
            Assert.Equal(1, camera.m_nActivationIndex);
            Assert.Equal(30, camera.m_nEventDuration);
            // The activated camera is sent to the storage in a REQUEST/UPDATE_DEVICE.
            Assert.Contains(Sent(REQ_TYPE.REQUEST, SUB_REQ_TYPE.UPDATE_DEVICE).m_lstData, o => ((Unit)o).m_nUID == camera.m_nUID);

            // A device with no cameras, deleted while the storage registers its replacement: the
            // new device is answered, with nothing left to take over.
            m_Host.m_RemoteMan.m_bAutoReply = false;
            // m_Device2 has no cameras, so its change registers a device with nothing to take
            // over.
            device = m_Device2.Copy();
            device.m_strMACAddress = "00:11:22:33:44:88";
            pending = Task.Run(() => Update(SUB_REQ_TYPE.SUB_UPDATE_DEVICE_CHANGE, device));
            // The filter on m_nParam2 skips the MAC_ADDRESS_CHANGE left over from the first part.
            sent = m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.MAC_ADDRESS_CHANGE && r.m_nParam2 == m_Device2.m_nUID, TIMEOUT_MS);
            m_Host.m_RemoteMan.m_bAutoReply = true;
            // The old device is deleted while its replacement's request is still open, and its
            // storage replies are awaited before the answer.
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.DELETE, SUB_REQ_TYPE.STORAGE_ID, new Unit { m_nType = UNIT_TYPE.DEVICE, m_nUID = m_Device2.m_nUID }).m_nResCode);
            Assert.True(m_Host.m_RemoteMan.WaitForReplies(TIMEOUT_MS));
            // The answer carries no cameras; the client is still answered CONNECT_MAC_DEVICE with
            // SUCCESS.
            m_Host.m_RemoteMan.Reply(sent.Copy(), RES_CODE.SUCCESS);
            res = await pending;
            Assert.Equal(SUB_REQ_TYPE.CONNECT_MAC_DEVICE, res.m_nSubCommand);
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);
        }

        [Fact]
        public void MacChangeToTakenMacOrOtherCameraCountIsRefused()
        {
            StartWithDevice();

            Device device = m_Device.Copy();
            // m_Device2's MAC lower-cased is still refused as a duplicate, so the MAC comparison
            // ignores letter case.
            device.m_strMACAddress = m_Device2.m_strMACAddress.ToLower();
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_DEVICE_CHANGE, device);
            Assert.Equal(RES_CODE.FAIL_TO_UPDATE_DEVICE_MAC_DUPLICATE, res.m_nResCode);
            // The refused change leaves the stored MAC as it was.
            Assert.Equal(m_Device.m_strMACAddress, GetDevice(m_Device.m_nUID).m_strMACAddress);

            // The storage's answer holds no camera where the old device had two.
            device.m_strMACAddress = "00:11:22:33:44:66";
            // Auto reply answers this change, and the result is refused with INVALID_RIGHT.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_DEVICE_CHANGE, device);
            Assert.Equal(RES_CODE.INVALID_RIGHT, res.m_nResCode);
            uint nNewDevice = ((Unit)Sent(REQ_TYPE.MAC_ADDRESS_CHANGE, SUB_REQ_TYPE.UPDATE).m_lstData[0]).m_nUID;
            // The host asks the storage to delete the new device it had just registered there,
            // naming the same UID.
            Assert.Equal(nNewDevice, ((Unit)Sent(REQ_TYPE.RESPONSE, SUB_REQ_TYPE.DELETE_DEVICE).m_lstData[0]).m_nUID);
            Assert.True(m_Host.m_RemoteMan.WaitForReplies(TIMEOUT_MS));
            // Once the storage has answered, the new device is not in the database either.
            Assert.Null(m_Host.m_DBMan.GetUnit(nNewDevice));
        }

        [Fact]
        public void DeviceMacUpdateRewritesOidsThenDeletesAndRestarts()
        {
            StartWithDevice();

            // The storage cannot be reached: the device keeps its MAC and its units their OIDs.
            m_Host.m_RemoteMan.m_nRequestResult = -1;
            // Only the UID and the new MAC are sent; m_nParam also carries the device UID through
            // NewUpdate.
            Device device = new Device { m_nUID = m_Device.m_nUID, m_strMACAddress = "00:11:22:33:44:66" };
            RequestObj res = Client.Send(NewUpdate(SUB_REQ_TYPE.SUB_UPDATE_DEVICE_MAC, m_Device.m_nUID, device), TIMEOUT_MS);
            Assert.NotEqual(0, Client.m_nLastResult);
            Assert.Equal(m_Device.m_strMACAddress, GetDevice(m_Device.m_nUID).m_strMACAddress);
            // Cam1's OID is read through GET_LIST and still carries the old MAC.
            Assert.Equal(OID(2, MAC, 1, 0), Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST, new Unit { m_nType = UNIT_TYPE.CAMERA }).m_lstData.Cast<Camera>().Single(c => c.m_nUID == m_Cam1.m_nUID).m_byteOID);
            // Reset so later requests to the storage succeed again.
            m_Host.m_RemoteMan.m_nRequestResult = 0;

            res = Client.Send(NewUpdate(SUB_REQ_TYPE.SUB_UPDATE_DEVICE_MAC, m_Device.m_nUID, device), TIMEOUT_MS);
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);
            RequestObj sent = Sent(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SUB_UPDATE_DEVICE_MAC);
            // Six objects: the device plus cam1, its video, cam2 and both alarms, the same family
            // the device update reply lists.
            Assert.Equal(6, sent.m_lstData.Count);
            // The first camera's OID is rebuilt with NEW_MAC, keeping its kind, channel and index.
            Assert.Equal(OID(2, NEW_MAC, 1, 0), sent.m_lstData.OfType<Camera>().First().m_byteOID);

            // The storage's answer deletes the device there; its DELETE/53 answer deletes the
            // family here and restarts the service.
            Assert.Equal(m_Device.m_nUID, ((Unit)m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.RESPONSE && r.m_nParam == 53, TIMEOUT_MS).m_lstData[0]).m_nUID);
            // The service restart takes longer than one request, hence three timeouts.
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.START_SERVICE, 3 * TIMEOUT_MS));
            Assert.Null(m_Host.m_DBMan.GetUnit(m_Device.m_nUID));
            // Deleting the device also removed its cameras.
            Assert.Null(m_Host.m_DBMan.GetUnit(m_Cam1.m_nUID));
        }
        #endregion

        #region Camera
        [Fact]
        public void CameraSettingsAreSavedAndSentToStorage()
        {
            StartWithDevice();

            StorageServer storage = new StorageServer { m_nUID = LOCAL };
            // The slot in the activated array becomes the activation index: slot 0 gives index 1,
            // slot 1 gives index 2.
            storage.m_arrActivatedCamUID[0] = m_Cam1.m_nUID;
            storage.m_arrActivatedCamUID[1] = m_Cam2.m_nUID;
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_ACTIVATE, storage);
            Assert.Equal(0, Client.m_nLastResult);
            Assert.Equal(2, DBUnit<Camera>(m_Cam2.m_nUID).m_nActivationIndex);
            // Both activated cameras go to the storage in one SET_MONITORING request.
            Assert.Equal(2, Sent(REQ_TYPE.SET_MONITORING, SUB_REQ_TYPE.SET_ACTIVATED_CAMERA).m_lstData.Count);

            Camera camera = m_Cam1.Copy();
            camera.m_strName = "lobby";
            // All five video sources set to CH1.
            camera.m_LiveVideoSource = camera.m_LiveVideoSource2 = camera.m_RecordVideoSource = camera.m_RecordVideoSource2 = camera.m_MobileVideoSource = VIDEO_SOURCE.CH1;
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_BASIC, camera);
            Assert.Equal(0, Client.m_nLastResult);
            Assert.Equal("lobby", DBUnit<Camera>(m_Cam1.m_nUID).m_strName);
            // CH1 is resolved to the UID of cam1's video unit, m_Video.
            Assert.Equal(m_Video.m_nUID, DBUnit<Camera>(m_Cam1.m_nUID).m_nLiveVideoSourceUID);

            camera = m_Cam1.Copy();
            camera.m_Record.m_NormalRecFPS = 15;
            camera.m_Record.m_nMotionPreRecTime = 7;
            // This copy is reused for the event and schedule updates below, so each request also
            // carries the earlier record changes.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_RECEVENT, camera);
            Assert.Equal(15, DBUnit<Camera>(m_Cam1.m_nUID).m_Record.m_NormalRecFPS);
            // m_nMotionPreRecTime is compared as uint, hence 7u.
            Assert.Equal(7u, DBUnit<Camera>(m_Cam1.m_nUID).m_Record.m_nMotionPreRecTime);
            Assert.NotNull(Sent(REQ_TYPE.CMD_GROUP_SYSTEM, SUB_REQ_TYPE.REQ_SET_RECORD_OPTION_TO_STORAGE));

            camera.m_nEventDuration = 20;
            camera.m_lstLinkedAlarmInUID.Add(m_AlarmIn.m_nUID);
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_EVENT, camera);
            Assert.Equal(new[] { m_AlarmIn.m_nUID }, DBUnit<Camera>(m_Cam1.m_nUID).m_lstLinkedAlarmInUID);

            camera.m_Record.m_nScheduleUID = DEF_NETWORK.ROOT_SCHEDULE_UID;
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_SCHEDULE, camera);
            Assert.Equal(DEF_NETWORK.ROOT_SCHEDULE_UID, DBUnit<Camera>(m_Cam1.m_nUID).m_Record.m_nScheduleUID);
            Assert.NotNull(Sent(REQ_TYPE.UPDATE_OBJECT, SUB_REQ_TYPE.SUB_UPDATE_CAMERA_SCHEDULE));
            // The schedule change raises DEVICE_CHANGED carrying exactly one object.
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.DEVICE_CHANGED && e.m_lstData.Count == 1, TIMEOUT_MS));

            // Video info goes to the storage that holds the video's device; an unknown video refuses all.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_VIDEO_INFO, new VideoGetInfo { m_nUID = m_Video.m_nUID }, new VideoGetInfo { m_nUID = 4242 });
            // One unknown UID (4242) refuses the whole request, including the known video, and
            // nothing is forwarded.
            Assert.Equal(RES_CODE.ERR_UNKNOWN_OBJECT, res.m_nResCode);
            Assert.Null(Sent(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SUB_UPDATE_VIDEO_INFO));
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_VIDEO_INFO, new VideoGetInfo { m_nUID = m_Video.m_nUID });
            Assert.Equal(RES_CODE.SUCCESS, res.m_nResCode);
            // The accepted request goes to the storage that holds the video's device, here LOCAL.
            Assert.Equal(LOCAL, Sent(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SUB_UPDATE_VIDEO_INFO).m_nStorageUID);
        }

        [Fact]
        public void DeactivatedCameraLosesScheduleAndDisks()
        {
            StartWithDevice(() =>
            {
                Activate(m_Cam1, 1);
                m_Cam1.m_Record.m_RecDisk = DRIVE_INDEX.DRI_D;
                m_Cam1.m_Record.m_nScheduleUID = DEF_NETWORK.ROOT_SCHEDULE_UID;
                Activate(m_Cam2, 2);
            });

            StorageServer storage = new StorageServer { m_nUID = LOCAL };
            // Only cam2 is listed, in slot 0, so cam1 is deactivated.
            storage.m_arrActivatedCamUID[0] = m_Cam2.m_nUID;
            Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_ACTIVATE, storage);
            Assert.Equal(0, Client.m_nLastResult);

            Camera camera = DBUnit<Camera>(m_Cam1.m_nUID);
            // Deactivation clears the recording disks and the schedule, and cam2 moves from index
            // 2 to index 1.
            Assert.Equal(0, camera.m_bActivated);
            Assert.Equal(DRIVE_INDEX.NONE, camera.m_Record.m_RecDisk);
            Assert.Equal(0u, camera.m_Record.m_nScheduleUID);
            Assert.Equal(1, DBUnit<Camera>(m_Cam2.m_nUID).m_nActivationIndex);
            // The client is told through the activate/deactivate sub-event.
            Assert.NotNull(Client.WaitForEvent(e => e.m_nSubCommand == SUB_EVENT_TYPE.SUB_UNIT_STATUS_CHANGED_ACTIVATE_DEACTIVATE_CAMERA, TIMEOUT_MS));
        }

        [Fact]
        public void ActivationNeedsConnectedStorage()
        {
            StartWithDevice();
            // The storage is reported disconnected before the activation is sent.
            m_Host.m_RemoteMan.SendEvent(new EventObj { m_nCommand = EVENT_TYPE.DISCONNECT_STORAGE, m_nUID = LOCAL });

            StorageServer storage = new StorageServer { m_nUID = LOCAL };
            storage.m_arrActivatedCamUID[0] = m_Cam1.m_nUID;
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_ACTIVATE, storage);
            Assert.Equal(RES_CODE.FAIL_INVALID_STORAGE_STATUS, res.m_nResCode);
            // The refused activation leaves cam1 inactive in the database.
            Assert.Equal(0, DBUnit<Camera>(m_Cam1.m_nUID).m_bActivated);
        }

        [Fact]
        public void CameraDiskMustBeOnStorageAndNoDiskStopsSchedule()
        {
            StartWithDevice(() =>
            {
                Activate(m_Cam1, 1);
                m_Cam1.m_Record.m_RecDisk = DRIVE_INDEX.DRI_D;
                m_Cam1.m_Record.m_nScheduleUID = DEF_NETWORK.ROOT_SCHEDULE_UID;
                // Cam1 also archives to E, so the test can show that archiving is cleared along
                // with recording.
                m_Cam1.m_Archive.m_ArchiveDisk = DRIVE_INDEX.DRI_E;
            });

            // F is not one of the storage's recording disks (not DS_ALLOCATED).
            Camera camera = m_Cam1.Copy();
            camera.m_Record.m_RecDisk = DRIVE_INDEX.DRI_F;
            // The request is refused, and the stored recording disk stays D.
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_DISK, camera);
            Assert.Equal(RES_CODE.INVALID_DISK, res.m_nResCode);
            Assert.Equal(DRIVE_INDEX.DRI_D, DBUnit<Camera>(m_Cam1.m_nUID).m_Record.m_RecDisk);

            // A new disk the local storage cannot be told of is not answered as done.
            camera.m_Record.m_RecDisk = DRIVE_INDEX.DRI_E;
            // E is an allowed disk, but the local storage cannot be told about the change, so the
            // client's last result is not 0.
            m_Host.m_RemoteMan.m_nRequestResult = -1;
            Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_DISK, camera);
            Assert.NotEqual(0, Client.m_nLastResult);
            m_Host.m_RemoteMan.m_nRequestResult = 0;

            camera.m_Record.m_RecDisk = DRIVE_INDEX.NONE;
            // With no recording disk left, the schedule is cleared to 0, the archive disk to NONE,
            // and a schedule update goes to the storage.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_DISK, camera);
            Assert.Equal(0, Client.m_nLastResult);
            Camera saved = DBUnit<Camera>(m_Cam1.m_nUID);
            Assert.Equal(0u, saved.m_Record.m_nScheduleUID);
            Assert.Equal(DRIVE_INDEX.NONE, saved.m_Archive.m_ArchiveDisk);
            Assert.NotNull(Sent(REQ_TYPE.UPDATE_OBJECT, SUB_REQ_TYPE.SUB_UPDATE_CAMERA_SCHEDULE));
        }

        [Fact]
        public void UnchangedCameraSettingsAreAnsweredWithoutStorage()
        {
            StartWithDevice();

            // An event update equal to what is stored is answered SUCCESS_NO_CHANGE.
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_EVENT, m_Cam1.Copy());
            Assert.Equal(RES_CODE.SUCCESS_NO_CHANGE, res.m_nResCode);
            // An unchanged AV update is answered without a transport error but with
            // FAIL_UNCHANGED, echoing the single camera.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_AV, m_Cam1.Copy());
            Assert.Equal(0, Client.m_nLastResult);
            Assert.Equal(RES_CODE.FAIL_UNCHANGED, res.m_nResCode);
            Assert.Equal(m_Cam1.m_nUID, ((Unit)Assert.Single(res.m_lstData)).m_nUID);
            // Neither unchanged update reached the storage.
            Assert.Empty(m_Host.m_RemoteMan.GetRequests());
        }

        [Fact]
        public void CameraNameTakenByAnotherCameraIsRefused()
        {
            StartWithDevice();

            Camera camera = m_Cam1.Copy();
            // The name belongs to cam2, so cam1 keeps "cam1".
            camera.m_strName = m_Cam2.m_strName;
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_CAMERA_BASIC, camera);
            Assert.Equal(RES_CODE.FAIL_DUPLICATE_CAMERA_NAME, res.m_nResCode);
            Assert.Equal("cam1", DBUnit<Camera>(m_Cam1.m_nUID).m_strName);
        }

        [Fact]
        public void AlarmPresetAndAlarmOutActivationAreSaved()
        {
            StartWithDevice();

            AlarmIn alarmIn = m_AlarmIn.Copy();
            alarmIn.m_nPreset = 3;
            // The alarm preset is saved locally.
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_ALARM_PRESET, alarmIn);
            Assert.Equal(0, Client.m_nLastResult);
            Assert.Equal(3, DBUnit<AlarmIn>(m_AlarmIn.m_nUID).m_nPreset);

            StorageServer storage = new StorageServer { m_nUID = LOCAL };
            // Slot 0 gives the alarm out activation index 1, and the alarm out alone is sent in
            // SET_ACTIVATED_ALARMOUT.
            storage.m_arrActivatedAlarmOutUID[0] = m_AlarmOut.m_nUID;
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_ALARMOUT_ACTIVATE, storage);
            Assert.Equal(0, Client.m_nLastResult);
            Assert.Equal(1, DBUnit<AlarmOut>(m_AlarmOut.m_nUID).m_nActivationIndex);
            Assert.Equal(m_AlarmOut.m_nUID, ((Unit)Assert.Single(Sent(REQ_TYPE.SET_MONITORING, SUB_REQ_TYPE.SET_ACTIVATED_ALARMOUT).m_lstData)).m_nUID);
        }
        #endregion

        #region User, Time, Client, Camera List, Simple Unit, Archiving Schedule
        [Fact]
        public void UserTimeClientAndCameraListUpdatesAreSaved()
        {
            // Cam1 starts with analytics on so the list update below can show it being taken away.
            StartWithDevice(() => m_Cam1.m_bUseVA = 1);

            // User 6 exists in the newly created database, since the next test reads its default
            // password. The new password is stored encrypted and decrypts back to "secret".
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_USER, new User { m_nUID = 6, m_nParentLID = 3, m_nDepthL = 2, m_strPassword = Encrypt.EncryptString("secret") });
            Assert.Equal(0, Client.m_nLastResult);
            Assert.Equal("secret", Encrypt.DecryptString(DBUnit<User>(6).m_strPassword));
            // The forwarded SET_USER names the local storage as the parent.
            Assert.Equal(LOCAL, ((Unit)Sent(REQ_TYPE.REQUEST_SET, SUB_REQ_TYPE.SET_USER).m_lstData[0]).m_nParentPID);

            StorageServer storage = new StorageServer { m_nUID = LOCAL };
            storage.m_NTPInfo.m_strAddress = "127.0.0.1";
            // The NTP address is saved on the local storage row.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_SYSTEM_TIME, storage);
            Assert.Equal(0, Client.m_nLastResult);
            Assert.Equal("127.0.0.1", DBUnit<StorageServer>(LOCAL).m_NTPInfo.m_strAddress);

            // The client OID is written to the media gateway section of the client INI, and a
            // client-info event follows.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_CLIENT_INFO, new MasterServer { m_strClientOID = "CLIENT-2" });
            Assert.Equal("CLIENT-2", ClientInfoManager.IniReadValue(ClientInfoManager.MediaGatewaySession, "OID"));
            Assert.NotNull(Client.WaitForEvent(e => e.m_nSubCommand == SUB_EVENT_TYPE.LOCALDB_SYSTEM_CLIENTINFO, TIMEOUT_MS));

            // The listed cameras get analytics; the others lose it.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_VACAMERA_LIST, new Camera { m_nUID = m_Cam2.m_nUID });
            Assert.Equal(0, DBUnit<Camera>(m_Cam1.m_nUID).m_bUseVA);
            Assert.Equal(1, DBUnit<Camera>(m_Cam2.m_nUID).m_bUseVA);
            // Cam1 lost analytics and cam2 gained it, so both changed cameras are forwarded.
            Assert.Equal(2, Sent(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SUB_UPDATE_VACAMERA_LIST).m_lstData.Count);

            Device device = m_Device2.Copy();
            device.m_strName = "back yard";
            // A rename through the simple-unit path is saved and forwarded to the storage.
            res = Update(SUB_REQ_TYPE.SUB_UPDATE_SIMPLE_UNIT_WITH_STORAGE, device);
            Assert.Equal(0, Client.m_nLastResult);
            Assert.Equal("back yard", DBUnit<Device>(m_Device2.m_nUID).m_strName);
            Assert.NotNull(Sent(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SUB_UPDATE_SIMPLE_UNIT_WITH_STORAGE));
        }

        [Fact]
        public void UserUnderUnknownGroupIsRefused()
        {
            StartWithDevice();

            // Parent group 77 is unknown, so the update is refused.
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_USER, new User { m_nUID = 6, m_nParentLID = 77, m_strPassword = Encrypt.EncryptString("secret") });
            Assert.Equal(RES_CODE.SET_SIMPLE_UNIT_FAIL, res.m_nResCode);
            // The password stays the database default, and nothing reaches the storage.
            Assert.Equal(DBManager.DEFAULT_USER_PASSWORD, Encrypt.DecryptString(DBUnit<User>(6).m_strPassword));
            Assert.Empty(m_Host.m_RemoteMan.GetRequests());
        }

        [Fact]
        public void SimpleUnitWithTakenNameIsRefused()
        {
            StartWithDevice();

            Device device = m_Device2.Copy();
            device.m_strName = m_Device.m_strName;
            RequestObj res = Update(SUB_REQ_TYPE.SUB_UPDATE_SIMPLE_UNIT_WITH_STORAGE, device);
            // The name "gate" is already m_Device's, and the refusal comes with
            // STORAGE_DISK_NAME_DUPLICATE; "yard" stays.
            Assert.Equal(RES_CODE.STORAGE_DISK_NAME_DUPLICATE, res.m_nResCode);
            Assert.Equal("yard", DBUnit<Device>(m_Device2.m_nUID).m_strName);
        }

        [Fact]
        public void ArchivingScheduleTasksAreAddedReorderedAndDropped()
        {
            StartWithDevice();

            // New tasks (UID 0) come back with the UIDs the database gave them.
            ArchivingTask[] tasks = UpdateTasks(new ArchivingTask { m_strName = "a", m_Priority = 1 }, new ArchivingTask { m_strName = "b", m_Priority = 2 });
            Assert.Equal(new[] { "a:1", "b:2" }, tasks.Select(t => t.m_strName + ":" + t.m_Priority));
            Assert.Equal("a", DBUnit<ArchivingTask>(tasks[0].m_nUID).m_strName);
            Assert.Equal("b", DBUnit<ArchivingTask>(tasks[1].m_nUID).m_strName);
            // The schedule itself is renamed in the same request.
            Assert.Equal("weekly", DBUnit<ArchivingSchedule>(m_Archiving.m_nUID).m_strName);
            // The schedule goes to the local storage.
            Assert.Equal(LOCAL, Sent(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SUB_UPDATE_ARCHIVING_SCHEDULE).m_nStorageUID);

            // The same tasks reordered.
            tasks[0].m_Priority = 2;
            tasks[1].m_Priority = 1;
            Assert.Equal(new[] { "a:2", "b:1" }, UpdateTasks(tasks).Select(t => t.m_strName + ":" + t.m_Priority));
            // The reordered priority is saved on the task row as well.
            Assert.Equal(2, DBUnit<ArchivingTask>(tasks[0].m_nUID).m_Priority);

            // One dropped: the task ranked after it moves up.
            Assert.Equal(new[] { "a:1" }, UpdateTasks(tasks[0]).Select(t => t.m_strName + ":" + t.m_Priority));
            // tasks[0] went in with priority 2 and comes back as 1, and tasks[1] is no longer a
            // unit in the database.
            Assert.Null(m_Host.m_DBMan.GetUnit(tasks[1].m_nUID));

            // After a restart the tasks come back inside their schedule only, and one added then joins them.
            RestartService();
            // The local array still holds priority 2 from the reorder, so it is set back to 1 to
            // keep "a" first.
            tasks[0].m_Priority = 1;
            Assert.Equal(new[] { "a:1", "c:2" }, UpdateTasks(tasks[0], new ArchivingTask { m_strName = "c", m_Priority = 2 }).Select(t => t.m_strName + ":" + t.m_Priority));
            // Listing ARCHIVING_TASK units returns no task on its own; after the restart, tasks
            // are reached only through their schedule.
            Assert.Empty(Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST, new Unit { m_nType = UNIT_TYPE.ARCHIVING_TASK }).m_lstData.OfType<ArchivingTask>());
        }
        #endregion

        #region Private Operation
        /// <summary>
        /// Formats kind, channel and index as two uppercase hex digits around the 12-character MAC,
        /// adds "00", and converts with NVRUtil.ConvertstrOIDTbyteOID. For example, OID(2, MAC, 1,
        /// 0) gives "02" "001122334455" "01" "00" "00". Assert.Equal compares these arrays element
        /// by element.
        /// </summary>
        private static byte[] OID(int nKind, string strMAC, int nChannel, int nIndex)
        {
            byte[] byteOID = null;
            NVRUtil.ConvertstrOIDTbyteOID(ref byteOID, string.Format("{0:X2}{1}{2:X2}{3:X2}00", nKind, strMAC, nChannel, nIndex));
            return byteOID;
        }

        /// <summary>
        /// Changes only the object in memory, so it affects the database only when called from a
        /// StartWithDevice setup, before the unit is stored.
        /// </summary>
        private static void Activate(Camera camera, int nIndex)
        {
            camera.m_bActivated = (int)ACTIVATE_STATUS.ACTIVATED;
            camera.m_nActivationIndex = nIndex;
        }

        /// <summary>
        /// Starts once to create the master and the local storage, then again on a database that
        /// also holds disks D, E (normal), F (1 GiB free) and network disk Z, device "gate" with
        /// cameras cam1 (with its video) and cam2, alarm in and out, device "yard", an archiving
        /// schedule and, if asked, a second storage; setup may change the units before they are
        /// stored.
        /// </summary>
        private void StartWithDevice(Action setup = null, bool bSecondStorage = false)
        {
            // The first start creates the master and the local storage. Waiting for the storage
            // replies before Stop lets the database be edited directly without the host running.
            Start();
            Assert.True(m_Host.m_RemoteMan.WaitForReplies(TIMEOUT_MS));
            m_Host.Stop();
            Client.ClearEvents();

            // The local storage row is read back so the disks can be added to what the first start
            // stored.
            StorageServer storage = DBUnit<StorageServer>(LOCAL);
            // 100UL << 30 gives D and E 100 GiB free each; F gets only 1 GiB, which
            // TooSmallDiskKeepsItsStatus depends on.
            storage.m_lstDiskInfo.Add(new DiskInfo { m_strName = "D", m_nDiskStatus = DISK_STATUS.DS_ALLOCATED, m_nDriveType = DRIVE_TYPE.FIXED, m_nFreeSpace = 100UL << 30 });
            storage.m_lstDiskInfo.Add(new DiskInfo { m_strName = "E", m_nDiskStatus = DISK_STATUS.DS_ALLOCATED, m_nDriveType = DRIVE_TYPE.FIXED, m_nFreeSpace = 100UL << 30 });
            storage.m_lstDiskInfo.Add(new DiskInfo { m_strName = "F", m_nDiskStatus = DISK_STATUS.DS_AVAILABLE, m_nDriveType = DRIVE_TYPE.FIXED, m_nFreeSpace = 1UL << 30 });
            storage.m_lstDiskInfo.Add(new NetworkDiskInfo { m_strName = "Z", m_nDiskStatus = DISK_STATUS.DS_ALLOCATED, m_nDriveType = DRIVE_TYPE.NETWORK, nas_path = @"\\127.0.0.1\rec" });
            // The disk list is saved through UPDATE_SERVER on the local storage.
            DB(QUERY_MODE.UPDATE_SERVER, storage);

            // Runs before any unit is created, so field changes made by setup are what gets
            // stored.
            setup?.Invoke();
            DB(QUERY_MODE.CREATE_DEVICE, m_Device);
            // Parents are assigned only here because m_Device.m_nUID is read right after
            // CREATE_DEVICE.
            m_Cam1.m_nParentPID = m_Cam2.m_nParentPID = m_AlarmIn.m_nParentPID = m_AlarmOut.m_nParentPID = m_Device.m_nUID;
            DB(QUERY_MODE.CREATE_CAMERA, m_Cam1);
            // The video's parent is cam1, whose UID exists only after cam1 is created on the line
            // above.
            m_Video.m_nParentPID = m_Cam1.m_nUID;
            DB(QUERY_MODE.CREATE_CAMERA, m_Video);
            DB(QUERY_MODE.CREATE_CAMERA, m_Cam2);
            DB(QUERY_MODE.CREATE_IO, m_AlarmIn);
            DB(QUERY_MODE.CREATE_IO, m_AlarmOut);
            DB(QUERY_MODE.CREATE_DEVICE, m_Device2);
            // The archiving schedule is stored through the event rule query mode.
            DB(QUERY_MODE.CREATE_EVENTRULE, m_Archiving);
            if (bSecondStorage)
            {
                DB(QUERY_MODE.CREATE_STORAGE, m_Storage2);
            }

            // The second start runs on the seeded database and logs in.
            StartAndLogin();
        }

        /// <summary>
        /// Starts and logs in, then waits for the storage's answers to the start (the connect of a
        /// device with active cameras among them) and clears what the client and the storage got.
        /// </summary>
        private void StartAndLogin()
        {
            Start();
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
            // Waiting for the storage replies to the start, including the connect of a device with
            // active cameras, keeps those requests out of the checks. Clearing afterwards leaves
            // both logs empty for the test.
            Assert.True(m_Host.m_RemoteMan.WaitForReplies(TIMEOUT_MS));
            Client.ClearEvents();
            m_Host.m_RemoteMan.ClearRequests();
        }

        private void DB(QUERY_MODE nQryMode, BaseObj obj)
        {
            // Each seeding query must return 0, or setup fails at the query that broke.
            Assert.Equal(0, m_Host.m_DBMan.Request(new RequestDBObj { m_nQryMode = nQryMode, m_qryObj = obj }));
        }

        private T DBUnit<T>(uint nUID) where T : Unit
        {
            // Fails the test when the UID is missing or has another type, so callers can read
            // fields directly.
            return Assert.IsType<T>(m_Host.m_DBMan.GetUnit(nUID));
        }

        /// <summary>The device as the object list holds it (GET_LIST).</summary>
        private Device GetDevice(uint nUID)
        {
            RequestObj res = Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST, new Unit { m_nType = UNIT_TYPE.DEVICE });
            // Single fails unless exactly one listed device has that UID.
            return res.m_lstData.Cast<Device>().Single(d => d.m_nUID == nUID);
        }

        /// <summary>
        /// Saves the archiving schedule, renamed "weekly", with copies of these tasks; returns its
        /// tasks as a client then reads them (GET_LIST).
        /// </summary>
        private ArchivingTask[] UpdateTasks(params ArchivingTask[] tasks)
        {
            // The name "weekly" is sent on every call.
            ArchivingSchedule schedule = new ArchivingSchedule { m_nUID = m_Archiving.m_nUID, m_strName = "weekly" };
            // Copies are sent, so the caller's array keeps its own priorities; only the returned
            // array shows what the database made of them.
            schedule.m_ArchivingTaskList.AddRange(tasks.Select(t => t.Copy()));
            Update(SUB_REQ_TYPE.SUB_UPDATE_ARCHIVING_SCHEDULE, schedule);
            Assert.Equal(0, Client.m_nLastResult);
            RequestObj res = Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST, new Unit { m_nType = UNIT_TYPE.ARCHIVING_SCHEDULE });
            // The tasks are returned in the order the schedule lists them, which the tests compare
            // as "name:priority".
            return res.m_lstData.Cast<ArchivingSchedule>().Single(s => s.m_nUID == m_Archiving.m_nUID).m_ArchivingTaskList.ToArray();
        }

        /// <summary>The last request of that kind the storage got.</summary>
        private RequestObj Sent(REQ_TYPE nCommand, SUB_REQ_TYPE nSubCommand)
        {
            // FindLast returns the newest match, or null when none was sent, which is what the
            // Assert.Null checks rely on.
            return m_Host.m_RemoteMan.GetRequests().FindLast(r => r.m_nCommand == nCommand && r.m_nSubCommand == nSubCommand);
        }

        private static RequestObj NewUpdate(SUB_REQ_TYPE nSubCommand, long nParam, BaseObj data)
        {
            // m_nParam carries the force mode or the device UID, depending on the sub-command.
            RequestObj reqObj = new RequestObj { m_nCommand = REQ_TYPE.UPDATE, m_nSubCommand = nSubCommand, m_nParam = nParam };
            reqObj.m_lstData.Add(data);
            return reqObj;
        }

        private RequestObj Update(SUB_REQ_TYPE nSubCommand, params BaseObj[] data)
        {
            // The plain update path, with m_nParam left as Send sets it.
            return Send(REQ_TYPE.UPDATE, nSubCommand, data);
        }
        #endregion
    }
}
