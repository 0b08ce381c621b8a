/*
 * Drives the configuration export, import and reset of a started host through client requests. It
 * checks the outcome in DBManager's in-memory store, in the cab written to the data folder, and in
 * the requests and events the host records. StartWithDevice and Restart write rows straight into
 * the store between a stop and a start, so the service starts with rows it did not create itself.
 * The exported cab goes to config\export, and ExportForImport moves it to config\import, where
 * import reads it. Import and reset end by restarting the service, and WaitForRestart waits for
 * that before any store is read. ConfigFileTests checks IniFile and CabFile on their own, each
 * test in a fresh temporary folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;

using CommonLib;
using CommonLib.Units;
using Xunit;

namespace DllMstrSysMan.Tests
{
    /// <summary>Export, import, reset of the configuration.</summary>
    public class ConfigTests : HostTest
    {
        /// <summary>
        /// The file name every export and import in these tests uses; ExportForImport moves the cab
        /// to config\import under this same name.
        /// </summary>
        private const string CAB_NAME = "nvr_export_cfg.cab";
        /// <summary>
        /// A value no default carries: finding it on the local storage after an import, and not
        /// after a reset, shows where the settings came from.
        /// </summary>
        private const string NTP_ADDRESS = "ntp.test";
        /// <summary>
        /// Three distinct OIDs for the encoder, its camera and the camera's video, so FindInDB can
        /// find the same unit again after a restart or an import has handed out other UIDs.
        /// </summary>
        private static readonly byte[] DEVICE_OID = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
        private static readonly byte[] CAMERA_OID = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 10 };
        private static readonly byte[] VIDEO_OID = { 0, 1, 2, 3, 4, 5, 6, 7, 2, 10 };
        /// <summary>
        /// A verbatim string, so the backslashes are part of the path; the import test expects this
        /// exact text back in nas_path.
        /// </summary>
        private const string NAS_PATH = @"\\nas\rec";

        #region Helpers
        /// <summary>
        /// A server that has run before: its local storage is named as the product (the settings
        /// are only imported from such a cab, CheckValidConfigFile) and has its own NTP server, and one encoder
        /// with one camera and its video is registered. Started and logged in.
        /// </summary>
        private void StartWithDevice()
        {
            // Restart begins by stopping the service, so the service must already be running here.
            Start();
            Restart(() =>
            {
                // GetUnit returns the stored object itself, so the edit is made on Copy()'s result
                // and written back with UPDATE_SERVER. That mode replaces the row by UID and also
                // rewrites the storage's disk rows from its m_lstDiskInfo.
                StorageServer storage = StoredStorage().Copy();
                storage.m_strName = "Recording Server";
                storage.m_NTPInfo.m_strAddress = NTP_ADDRESS;
                Store(QUERY_MODE.UPDATE_SERVER, storage);

                Device device = new Device
                {
                    m_nType = UNIT_TYPE.ENCODER, m_strName = "Gate", m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID, m_byteOID = DEVICE_OID,
                    m_strVendorName = "Vendor", m_strModelName = "Model", m_strDisplayName = "Model", m_strVersion = "1.0", m_strMACAddress = "00:11:22:33:44:55",
                    m_strAddress = "127.0.0.2", m_strIPAddress = "127.0.0.2", m_nDevicePort = 80, m_nHttpPort = 80, m_strUserID = "root",
                    m_strPassword = MSLib.Utility.Encrypt.EncryptString("secret"), m_strRemoteName = "Gate"
                };
                // CREATE_DEVICE writes the UID it hands out back into device, so device.m_nUID is
                // set when the camera takes it as its parent; camera.m_nUID is set the same way
                // before the video is created.
                Store(QUERY_MODE.CREATE_DEVICE, device);
                Camera camera = new Camera { m_strName = "Gate-1", m_nParentPID = device.m_nUID, m_byteOID = CAMERA_OID, m_bActivated = 1, m_nActivationIndex = 1 };
                Store(QUERY_MODE.CREATE_CAMERA, camera);
                // The video goes in with CREATE_IO; DBManager's GetCategory files it under
                // GET_CAMERA_EXT by its class, whatever mode created it.
                Store(QUERY_MODE.CREATE_IO, new Video { m_strName = "Gate-1-1", m_nParentPID = camera.m_nUID, m_byteOID = VIDEO_OID });
            });
        }

        private void Store(QUERY_MODE nQryMode, Unit unit)
        {
            // Goes straight to DBManager and not through the service. The stub answers
            // synchronously, with 0 for every mode in its switch and -1 for any other, so an
            // unhandled mode fails this assert.
            Assert.Equal(0, m_Host.m_DBMan.Request(new RequestDBObj { m_nQryMode = nQryMode, m_qryObj = unit }));
        }

        /// <summary>Stops the service, changes the stored data while it is stopped, starts it again and logs in.</summary>
        private void Restart(Action changeStore)
        {
            m_Host.Stop();
            // Runs while the service is stopped, so the rows it leaves are the ones the next Start
            // finds.
            changeStore();
            // Cleared before Start, so a later wait cannot be met by an event from the earlier
            // run, such as its START_SERVICE.
            Client.ClearEvents();
            Start();
            // The restarted service must accept the login, because the steps after Restart send
            // requests as this client.
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
        }

        /// <summary>Exports and puts the cab where import reads it, as a client uploading it would.</summary>
        private void ExportForImport()
        {
            // The first data item of the response is a CfgExport whose m_strFileName2 holds the
            // full path of the written cab.
            RequestObj resObj = Send(REQ_TYPE.EXPORT_CONFIG, 0, new CfgExport { m_strFileName = CAB_NAME });
            // File.Move throws if a file of that name is already in the import folder, so this can
            // run only once per test.
            File.Move(((CfgExport)resObj.m_lstData[0]).m_strFileName2, ImportPath(CAB_NAME));
        }

        private string ImportPath(string strFile)
        {
            return Path.Combine(m_strDataPath, "config", "import", strFile);
        }

        private RequestObj Import(BaseObj data)
        {
            // Clears what m_RemoteMan has recorded so far, so a WaitForRequest after the import
            // can only match requests the import caused, not those of earlier starts.
            m_Host.m_RemoteMan.ClearRequests();
            return Send(REQ_TYPE.IMPORT_CONFIG, 0, data);
        }

        /// <summary>Waits until the service has restarted (the storage link and the clients started again).</summary>
        private void WaitForRestart()
        {
            // The storage link is awaited first, with twice the timeout, and then the client's
            // START_SERVICE event; if either never arrives, the test fails.
            Assert.NotNull(m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.START_LAST_SERVICE, 2 * TIMEOUT_MS));
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.START_SERVICE, TIMEOUT_MS));
        }

        private Unit FindInDB(byte[] byteOID)
        {
            // Matches by OID only, trying Device, then Camera, then Video. Any other unit, or one
            // with a null OID, is compared with an empty array and never matches these ten-byte
            // OIDs. Gives null when nothing matches.
            return m_Host.m_DBMan.GetUnits().Find(u => byteOID.SequenceEqual((u as Device)?.m_byteOID ?? (u as Camera)?.m_byteOID ?? (u as Video)?.m_byteOID ?? new byte[0]));
        }

        private StorageServer StoredStorage()
        {
            // The cast throws if the row with LOCAL_STORAGE_UID is some other class; a missing row
            // gives null.
            return (StorageServer)m_Host.m_DBMan.GetUnit(DEF_NETWORK.LOCAL_STORAGE_UID);
        }
        #endregion

        #region Export
        [Fact]
        public void ExportWritesOneCabIntoTheExportFolder()
        {
            Start();
            Login();
            // Registered and created with no more than a client must give: no display name, no GUID.
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_DEVICE, new Device { m_strName = "Door", m_strAddress = "127.0.0.3", m_nDevicePort = 80, m_nAddressType = 1, m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID, m_strPassword = MSLib.Utility.Encrypt.EncryptString("door-pw") });
            // Placed under the root schedule group; being the only schedule, it is read back below
            // as SCHEDULE 1.
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_SCH, new ScheduleRecord { m_strName = "Day", m_nParentLID = DEF_NETWORK.ROOT_SCHEDULE_UID });

            // The client names the file with its own folder; only the name is kept.
            RequestObj resObj = Send(REQ_TYPE.EXPORT_CONFIG, 0, new CfgExport { m_strFileName = @"C:\Backup\" + CAB_NAME });

            Assert.Equal(0, Client.m_nLastResult);
            string strCab = ((CfgExport)resObj.m_lstData[0]).m_strFileName2;
            // Replace turns backslashes in the returned path into the platform's separator, so the
            // compare also holds where that separator is '/'.
            Assert.Equal(Path.Combine(m_strDataPath, "config", "export", CAB_NAME), strCab.Replace('\\', Path.DirectorySeparatorChar));
            // The export folder must hold the cab alone, with no files left beside it.
            Assert.Equal(new[] { CAB_NAME }, Directory.GetFiles(Path.GetDirectoryName(strCab)).Select(Path.GetFileName));
            // The ini files read below come from extracting the cab into the data folder.
            Assert.True(new CabFile().ExtractFromCab(strCab, m_strDataPath));
            Assert.Equal("Door", new IniFile(Path.Combine(m_strDataPath, "Hardware.ini")).IniReadValue("DEVICE 1", "Name"));
            Assert.Equal("Day", new IniFile(Path.Combine(m_strDataPath, "Recording.ini")).IniReadValue("SCHEDULE 1", "Name"));
            // Passwords go into the archive in their stored (encrypted) form, never decrypted.
            Device door = m_Host.m_DBMan.GetUnits().OfType<Device>().Single(u => u.m_strName == "Door");
            // The exported value is compared with the stored string as it is, so a decrypted
            // password in the ini would not match.
            Assert.Equal(door.m_strPassword, new IniFile(Path.Combine(m_strDataPath, "Hardware.ini")).IniReadValue("DEVICE 1", "Password"));
            Assert.Equal(((User)m_Host.m_DBMan.GetUnit(DEF_NETWORK.DEFAULT_ADMIN_UID)).m_strPassword, new IniFile(Path.Combine(m_strDataPath, "System.ini")).IniReadValue("DEFAULT ADMIN", "Password"));

            // A name with no file in it gives no cab: the export fails.
            Send(REQ_TYPE.EXPORT_CONFIG, 0, new CfgExport { m_strFileName = @"C:\Backup\" });
            Assert.NotEqual(0, Client.m_nLastResult);
        }

        [Fact]
        public void ExportWithoutExportInfoWritesNothing()
        {
            Start();
            Login();

            // A ConfgImport is sent where the export expects a CfgExport.
            Send(REQ_TYPE.EXPORT_CONFIG, 0, new ConfgImport { m_strFileName = CAB_NAME });

            Assert.NotEqual(0, Client.m_nLastResult);
            // Directory.GetFiles throws if the folder is missing, so this also requires
            // config\export to exist after a failed export.
            Assert.Empty(Directory.GetFiles(Path.Combine(m_strDataPath, "config", "export")));
        }
        #endregion

        #region Import
        [Fact]
        public void ImportRestoresTheExportedSetupAndDropsWhatCameAfter()
        {
            StartWithDevice();
            // A schedule, a holiday and a network disk are all created before the export, so the
            // cab holds them.
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_SCH, new ScheduleRecord { m_strName = "Day", m_nParentLID = DEF_NETWORK.ROOT_SCHEDULE_UID });
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_HOLIDAY, new Holiday { m_strName = "New Year" });
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.CREATE_NETWORKDISK, new NetworkDiskInfo { nas_path = NAS_PATH, nas_id = "rec" });
            ExportForImport();
            // After the export: the device and the network disk deleted, another device and another schedule added.
            Send(REQ_TYPE.DELETE, SUB_REQ_TYPE.STORAGE_ID, new Unit { m_nType = UNIT_TYPE.DEVICE, m_nUID = FindInDB(DEVICE_OID).m_nUID });
            // The network disk is deleted by the name D:, which the asserts after the import show
            // it was given.
            Send(REQ_TYPE.DELETE, SUB_REQ_TYPE.NETWORKDISK_ID, new NetworkDiskInfo { m_strName = "D:" });
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_DEVICE, new Device { m_strName = "Door", m_strAddress = "127.0.0.3", m_nDevicePort = 80, m_nAddressType = 1, m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID });
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_SCH, new ScheduleRecord { m_strName = "Night", m_nParentLID = DEF_NETWORK.ROOT_SCHEDULE_UID });
            // No disk row is left in the store now, so the disk found after the import must come
            // from the cab.
            Assert.Empty(m_Host.m_DBMan.GetDisks());

            RequestObj resObj = Import(new ConfgImport { m_strFileName = CAB_NAME, m_CfgImportType = CFG_IMPORT_TYPE.IMPORT_CFG_LICENSE });

            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
            // Progress reaches the client as extra responses that share the request's sequence
            // number, in this order, ending at 100.
            Assert.Equal(new long[] { 5, 25, 50, 75, 100 }, Client.GetResponses(resObj.m_nSeqID).Select(r => r.m_nParam));
            // The storage side is told of the import by a SET / SUB_CONFIG_IMPORT request.
            Assert.NotNull(m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.SET && r.m_nSubCommand == SUB_REQ_TYPE.SUB_CONFIG_IMPORT, TIMEOUT_MS));
            WaitForRestart();
            Device device = Assert.IsType<Device>(FindInDB(DEVICE_OID));
            Assert.Equal("Gate", device.m_strName);
            Assert.Equal("secret", MSLib.Utility.Encrypt.DecryptString(device.m_strPassword));
            // UIDs can differ after the import, so the parent links are checked between the units
            // found by OID: device to camera, then camera to video.
            Assert.Equal(device.m_nUID, FindInDB(CAMERA_OID).m_nParentPID);
            Assert.Equal(FindInDB(CAMERA_OID).m_nUID, FindInDB(VIDEO_OID).m_nParentPID);
            // Nothing added after the export survives: no unit named Door, and only the Day
            // schedule.
            Assert.DoesNotContain(m_Host.m_DBMan.GetUnits(), u => u.m_strName.StartsWith("Door"));
            Assert.Equal(new[] { "Day" }, m_Host.m_DBMan.GetUnits().OfType<ScheduleRecord>().Select(u => u.m_strName));
            Assert.Equal(new[] { "New Year" }, m_Host.m_DBMan.GetUnits().OfType<Holiday>().Select(u => u.m_strName));
            Assert.Equal(NTP_ADDRESS, StoredStorage().m_NTPInfo.m_strAddress);
            NetworkDiskInfo disk = Assert.Single(m_Host.m_DBMan.GetDisks().OfType<NetworkDiskInfo>());
            // Name, share path, id and drive type of the restored disk, compared in one assert.
            Assert.Equal(new object[] { "D:", NAS_PATH, "rec", DRIVE_TYPE.NETWORKDISK }, new object[] { disk.m_strName, disk.nas_path, disk.nas_id, disk.m_nDriveType });
            // After a successful import the cab is still in the import folder, and nothing else
            // is.
            Assert.Equal(new[] { CAB_NAME }, Directory.GetFiles(Path.GetDirectoryName(ImportPath(CAB_NAME))).Select(Path.GetFileName));
            // The admin password came back from the archive as it was.
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
        }

        [Fact]
        public void ImportUpdatesTheDeviceThatMatchesOutsideItsOid()
        {
            StartWithDevice();
            ExportForImport();
            // The same device (the OID's middle part) is stored under another OID and renamed after the export.
            byte[] byteOID = (byte[])DEVICE_OID.Clone();
            byteOID[9] = 0x19;
            Restart(() =>
            {
                Device stored = ((Device)FindInDB(DEVICE_OID)).Copy();
                stored.m_byteOID = byteOID;
                stored.m_strName = "Gate 2";
                // UPDATE_SERVER replaces the row with the same UID, so the stored device keeps its
                // UID but now carries byteOID and the name Gate 2.
                Store(QUERY_MODE.UPDATE_SERVER, stored);
            });

            RequestObj resObj = Import(new ConfgImport { m_strFileName = CAB_NAME, m_CfgImportType = CFG_IMPORT_TYPE.IMPORT_CFG_LICENSE });

            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
            WaitForRestart();
            // A single Device: the import matched the exported Gate to the stored device instead
            // of adding a second one, and put its name back.
            Assert.Equal("Gate", Assert.Single(m_Host.m_DBMan.GetUnits().OfType<Device>()).m_strName);
            // The device is found under byteOID, so the stored OID was kept while the exported
            // password was written onto it.
            Assert.Equal("secret", MSLib.Utility.Encrypt.DecryptString(((Device)FindInDB(byteOID)).m_strPassword));
        }

        [Fact]
        public void TestDbRecoversTheExportedSetup()
        {
            StartWithDevice();
            ExportForImport();
            // Reset leaves only DBManager's default rows, with no storage, device or NTP address,
            // so whatever TestDB brings back must come from the cab in the import folder.
            Restart(m_Host.m_DBMan.Reset);

            // Called on the system manager directly, with no client request, and awaited with the
            // same restart wait as an import.
            m_Host.m_SysMan.TestDB();

            WaitForRestart();
            Assert.NotNull(FindInDB(DEVICE_OID));
            Assert.Equal(NTP_ADDRESS, StoredStorage().m_NTPInfo.m_strAddress);
        }

        [Fact]
        public void ImportRefusesACabOutsideTheImportFolder()
        {
            StartWithDevice();
            // Exported but not moved, so the cab stays in config\export.
            Send(REQ_TYPE.EXPORT_CONFIG, 0, new CfgExport { m_strFileName = CAB_NAME });

            // The relative name reaches from the import folder into the export folder, and the
            // import must refuse it.
            RequestObj resObj = Import(new ConfgImport { m_strFileName = @"..\export\" + CAB_NAME, m_CfgImportType = CFG_IMPORT_TYPE.IMPORT_CFG_LICENSE });

            Assert.Equal(RES_CODE.FAIL_CREATE_PROCESS, resObj.m_nResCode);
            // The import folder stays empty: no file was copied into it from the export folder.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(ImportPath(CAB_NAME))));
        }

        [Fact]
        public void ImportOfAMissingCabFailsAndTheServerStaysReady()
        {
            Start();
            Login();

            RequestObj resObj = Import(new ConfgImport { m_strFileName = CAB_NAME, m_CfgImportType = CFG_IMPORT_TYPE.IMPORT_CFG_LICENSE });

            Assert.Equal(RES_CODE.FAIL_CREATE_PROCESS, resObj.m_nResCode);
            // The failed import must not leave the service stopped, so a new login still succeeds.
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
        }

        [Fact]
        public void ImportWithoutImportInfoFailsAndTheServerStaysReady()
        {
            Start();
            Login();

            RequestObj resObj = Import(new CfgExport { m_strFileName = CAB_NAME });

            // A CfgExport where a ConfgImport is expected fails with the same code as a missing
            // cab.
            Assert.Equal(RES_CODE.FAIL_CREATE_PROCESS, resObj.m_nResCode);
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
        }
        #endregion

        #region Reset
        [Fact]
        public void ResetRemovesDevicesAndRestoresDefaultSettings()
        {
            StartWithDevice();

            // All four parts are reset in one request.
            RequestObj resObj = Send(REQ_TYPE.INIT_CONFIG, 0, new SystemInitialize { m_InitType = SYSTEM_INIT_TYPE.E_INIT_HARDWARE | SYSTEM_INIT_TYPE.E_INIT_NETWORK | SYSTEM_INIT_TYPE.E_INIT_RECORDING | SYSTEM_INIT_TYPE.E_INIT_SYSTEM });

            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
            // The storage is told to reset as well, by a CFG_INIT / CFG_INIT_STORAGE request.
            Assert.NotNull(m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.CFG_INIT && r.m_nSubCommand == SUB_REQ_TYPE.CFG_INIT_STORAGE, TIMEOUT_MS));
            WaitForRestart();
            Assert.Null(FindInDB(DEVICE_OID));
            Assert.Null(FindInDB(CAMERA_OID));
            // The NTP address set by StartWithDevice becomes an empty string.
            Assert.Equal("", StoredStorage().m_NTPInfo.m_strAddress);
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
        }

        [Fact]
        public void InitializeDbResetsEveryPart()
        {
            StartWithDevice();

            // Called directly, with no client request; the device is gone and the NTP address is
            // empty afterwards, just as after a full INIT_CONFIG.
            m_Host.m_SysMan.InitializeDB();

            WaitForRestart();
            Assert.Null(FindInDB(DEVICE_OID));
            Assert.Equal("", StoredStorage().m_NTPInfo.m_strAddress);
        }

        [Fact]
        public void ResetWithoutInitInfoLeavesTheServerReady()
        {
            Start();
            Login();

            // One thread runs the resets in turn: the second is answered once the first is done.
            Send(REQ_TYPE.INIT_CONFIG, 0, new CfgExport());
            // Only this second reset's result is checked: getting SUCCESS means it was answered
            // after the first one finished.
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.INIT_CONFIG, 0, new CfgExport()).m_nResCode);

            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
        }
        #endregion
    }

    /// <summary>The settings files and their archive, as export and import use them.</summary>
    public class ConfigFileTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test, because xUnit creates a new instance of the class per test;
        /// the GUID in N format has no separators.
        /// </summary>
        private readonly string m_strPath = Path.Combine(Path.GetTempPath(), "DllMstrSysMan.Tests", Guid.NewGuid().ToString("N"));

        public ConfigFileTests()
        {
            // CabFile stages its archives in the data folder's config\export and config\import.
            Host.HostRunner.SetDataPath(m_strPath);
        }

        [Fact]
        public void IniValueWithOuterSpacesRoundTrips()
        {
            IniFile iniFile = new IniFile(Path.Combine(m_strPath, "System.ini"));

            iniFile.IniWriteValue("DEFAULT USER", "Description", "  Lobby desk ");
            iniFile.IniWriteValue("DEFAULT USER", "Phone", " 0123");

            // Leading and trailing spaces come back exactly, and so does the leading zero of the
            // number-like value, since the value is read back as text.
            Assert.Equal("  Lobby desk ", iniFile.IniReadValue("DEFAULT USER", "Description"));
            Assert.Equal(" 0123", iniFile.IniReadValue("DEFAULT USER", "Phone"));
        }

        [Fact]
        public void IniMissingKeyReadsAsFail()
        {
            IniFile iniFile = new IniFile(Path.Combine(m_strPath, "System.ini"));
            iniFile.IniWriteValue("SETTING", "Language", "English");

            // A missing key in an existing section and a key in a missing section both read as the
            // text fail, not as an empty string or null.
            Assert.Equal("fail", iniFile.IniReadValue("SETTING", "NTPClientAddress"));
            Assert.Equal("fail", iniFile.IniReadValue("NETWORK", "Language"));
        }

        [Fact]
        public void CabOnlyExtractsWithItsOwnKey()
        {
            string strIni = Path.Combine(m_strPath, "CabInfo.ini");
            // File.WriteAllText creates no folders, so m_strPath must already exist here.
            File.WriteAllText(strIni, "[PRODUCT]\r\nProductName=Recording Server\r\n");
            // Each entry pairs the file on disk with the name CabInfo.ini.
            ArrayList fileList = new ArrayList { new[] { strIni, "CabInfo.ini" } };
            string strOwnCab = Path.Combine(m_strPath, "own.cab");
            // CabFile compresses with its own key, while the second cab below is made by
            // CabLib.Compress with a different key.
            new CabFile().CompressToCab(strOwnCab, fileList);
            string strOtherCab = Path.Combine(m_strPath, "other.cab");
            CabLib.Compress compress = new CabLib.Compress();
            compress.SetEncryptionKey("another key");
            compress.CompressFileList(fileList, strOtherCab, true, int.MaxValue);
            // Deleted so that only a successful extraction can bring the file back.
            File.Delete(strIni);

            // The cab with the other key must be refused and must leave no file behind; only then
            // is the own cab extracted, which restores the ini.
            Assert.False(new CabFile().ExtractFromCab(strOtherCab, m_strPath));
            Assert.False(File.Exists(strIni));
            Assert.True(new CabFile().ExtractFromCab(strOwnCab, m_strPath));
            Assert.True(File.Exists(strIni));
        }

        public void Dispose()
        {
            // Deletes the folder and everything the test wrote in it; Directory.Delete throws if
            // the folder does not exist.
            Directory.Delete(m_strPath, true);
        }
    }
}
