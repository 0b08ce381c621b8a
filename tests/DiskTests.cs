/*
 * Exercises the service's handling of record deletion, disk distribution, time zone and monitoring
 * queries, the system event log, and disk events sent by the storage. Tests control the local
 * storage through m_RemoteMan. First they preload the disk list it reports. Then StartAndAnswer
 * answers the start's own requests on the test thread, so the start is complete before the test
 * continues. StartWithCameras stops the service after the first start and inserts a device with
 * cameras. It then restarts and answers the connects, so later requests act on loaded units. Disk
 * events are injected with SendEvent, and storage answers are given with ReplyAs, where a test
 * needs to shape the reply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using CommonLib;
using CommonLib.Units;
using Xunit;

namespace DllMstrSysMan.Tests
{
    /// <summary>
    /// Record-data delete, disk distribution, time zone, monitoring, Windows
    /// events, disk events. The local storage reports disks E: and F: (500 GiB free, allocated
    /// on the first start) and G: (1 GiB free, left in use).
    /// </summary>
    public class DiskTests : HostTest
    {
        /// <summary>
        /// The device every camera hangs under; NewCamera(n) gets UID DEVICE_UID + n, so cameras
        /// are 1001, 1002 and so on.
        /// </summary>
        private const uint DEVICE_UID = 1000;

        #region Helpers
        private static DiskInfo Disk(string strName, ulong nFreeGiB)
        {
            // Shifting by 30 turns GiB into bytes; for example, 500 << 30 is 536,870,912,000
            // bytes.
            return new DiskInfo { m_strName = strName, m_nDiskStatus = DISK_STATUS.IN_USE, m_nDriveType = DRIVE_TYPE.FIXED, m_nFreeSpace = nFreeGiB << 30 };
        }

        /// <summary>An activated camera under the test's device, numbered from 1.</summary>
        private static Camera NewCamera(uint nIndex)
        {
            // The camera sits one level below the device, which has m_nDepthP 1, and its
            // activation index equals its number.
            Camera camera = new Camera { m_nUID = DEVICE_UID + nIndex, m_strName = "Camera" + nIndex, m_nParentPID = DEVICE_UID, m_nDepthP = 2, m_bActivated = 1, m_nActivationIndex = (int)nIndex };
            // The first OID byte is the camera's number, which DeleteRecordData checks in the
            // forwarded delete.
            camera.m_byteOID[0] = (byte)nIndex;
            return camera;
        }

        /// <summary>
        /// Starts with the storage's answers given on this thread, so the start is through when
        /// this returns: a fresh database registers the local storage and its disks, a filled one
        /// connects it and its devices.
        /// </summary>
        private void StartAndAnswer(params REQ_TYPE[] arrCommand)
        {
            // Auto-reply is off during the start so each listed command can be answered explicitly
            // and in the given order.
            m_Host.m_RemoteMan.m_bAutoReply = false;
            Assert.Equal(0, m_Host.Start());
            foreach (REQ_TYPE nCommand in arrCommand)
            {
                // Answers the most recent request of each command; a command the start never sent
                // makes Last throw and fails the test.
                m_Host.m_RemoteMan.Reply(GetRequests(nCommand).Last().Copy(), RES_CODE.SUCCESS);
            }
            // Auto-reply is restored so requests made during the test are answered without help.
            m_Host.m_RemoteMan.m_bAutoReply = true;
        }

        private void StartWithDisks()
        {
            // E: and F: have room and get allocated on the first start; G: with 1 GiB stays in use
            // but unallocated.
            m_Host.m_RemoteMan.m_lstDiskInfo.AddRange(new[] { Disk("E:", 500), Disk("F:", 500), Disk("G:", 1) });
            // On a fresh database the start registers the local storage and its disks with a
            // CREATE.
            StartAndAnswer(REQ_TYPE.CREATE);
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
        }

        /// <summary>
        /// Registers the local storage and its disks, then puts the device and cameras in the
        /// database and starts again, so the service loads and connects them.
        /// </summary>
        private void StartWithCameras(params Camera[] arrCamera)
        {
            StartWithDisks();
            // The units are added while stopped, so the second start loads them and connects the
            // storage and reconnects the device.
            m_Host.Stop();

            m_Host.m_DBMan.AddUnit(new Device { m_nUID = DEVICE_UID, m_strName = "Device", m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID, m_nDepthP = 1 });
            foreach (Camera camera in arrCamera)
            {
                m_Host.m_DBMan.AddUnit(camera);
            }
            StartAndAnswer(REQ_TYPE.CONNECT_STORAGE, REQ_TYPE.RECONNECT_DEVICE);
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
            // Start traffic is cleared so GetRequests and event waits see only what the test
            // triggers.
            m_Host.m_RemoteMan.ClearRequests();
            Client.ClearEvents();
        }

        private Camera GetCamera(uint nIndex)
        {
            // The camera is read back from the database, so assertions see saved state rather than
            // what was sent.
            return (Camera)m_Host.m_DBMan.GetUnit(DEVICE_UID + nIndex);
        }

        private List<RequestObj> GetRequests(REQ_TYPE nCommand)
        {
            return m_Host.m_RemoteMan.GetRequests().FindAll(r => r.m_nCommand == nCommand);
        }

        /// <summary>The storage's answer to a request, under the command the system takes it as.</summary>
        private void ReplyAs(RequestObj reqObj, REQ_TYPE nCommand, SUB_REQ_TYPE nSubCommand, RES_CODE nResCode)
        {
            // The recorded request is copied and then relabelled, since the service takes the
            // storage's answer under a different command than the one it sent.
            RequestObj resObj = reqObj.Copy();
            resObj.m_nCommand = nCommand;
            resObj.m_nSubCommand = nSubCommand;
            m_Host.m_RemoteMan.Reply(resObj, nResCode);
        }

        /// <summary>
        /// The two flags switch automatic file removal and recording recovery on (1) or off (0) for
        /// the local storage.
        /// </summary>
        private RequestObj UpdateStorageRecord(int nUseAutoRemoveFile, int nUseRecoverRec)
        {
            StorageServer storage = new StorageServer { m_nUID = DEF_NETWORK.LOCAL_STORAGE_UID };
            storage.m_RecordInfo.m_nUseAutoRemoveFile = nUseAutoRemoveFile;
            storage.m_RecordInfo.m_nUseRecoverRec = nUseRecoverRec;
            return Send(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SUB_UPDATE_STORAGE_RECORD, storage);
        }

        private void SendEvent(EVENT_TYPE nCommand, DRIVE_INDEX nDrive, params BaseObj[] data)
        {
            // Disk events name their drive in m_nParam; DRIVE_INDEX.NONE is used when the event is
            // not about one drive.
            EventObj eventObj = new EventObj { m_nCommand = nCommand, m_nParam = (int)nDrive };
            eventObj.m_lstData.AddRange(data);
            m_Host.m_RemoteMan.SendEvent(eventObj);
        }
        #endregion

        #region Record data
        [Fact]
        public void DeleteRecordDataAsksTheStorageToDeleteEveryCameraOfTheDevice()
        {
            StartWithCameras(NewCamera(1), NewCamera(2));

            // An unknown device is refused, and no delete reaches the storage.
            RequestObj resObj = Send(REQ_TYPE.DELETE_RECORD_DATA, SUB_REQ_TYPE.DEFAULT_SUB_REQ, new Device { m_nUID = DEVICE_UID + 99 });
            Assert.Equal(RES_CODE.NVR_ERR_NOT_REGISTERED_UNIT, resObj.m_nResCode);
            Assert.Empty(GetRequests(REQ_TYPE.DELETE_RECORD_DATA));

            resObj = Send(REQ_TYPE.DELETE_RECORD_DATA, SUB_REQ_TYPE.DEFAULT_SUB_REQ, new Device { m_nUID = DEVICE_UID });

            // The client is answered at once, while one delete per camera goes to the storage.
            Assert.True(resObj.m_bSyncResponse);
            Assert.Equal(0, Client.m_nLastResult);
            List<RequestObj> lstDelete = GetRequests(REQ_TYPE.DELETE_RECORD_DATA);
            // Each request is read as RecordDeleteInfo; cameras are deleted in UID order, 1001
            // then 1002.
            Assert.Equal(new uint[] { DEVICE_UID + 1, DEVICE_UID + 2 }, lstDelete.ConvertAll(r => ((RecordDeleteInfo)r).m_nCameraUID));
            Assert.All(lstDelete, r =>
            {
                RecordDeleteInfo deleteInfo = (RecordDeleteInfo)r;
                Assert.Equal(RECORD_DELETE_TYPE.IMMEDIATE, deleteInfo.m_deleteType);
                Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, deleteInfo.m_nStorageUID);
                // m_nParam is 0 for an immediate delete, unlike the day count used by auto-remove.
                Assert.Equal(0, deleteInfo.m_nParam);
                // The OID byte matches the camera number, for example 1 for camera 1001.
                Assert.Equal((byte)(deleteInfo.m_nCameraUID - DEVICE_UID), deleteInfo.m_byteCameraOID[0]);
            });
        }

        [Fact]
        public void RecordSettingUpdateDeletesRecordingsPastEachCamerasAutoRemoveDayOnlyWhenEnabled()
        {
            Camera camera = NewCamera(1);
            // Only camera 1 has an auto-remove day set, so camera 2 should get no delete.
            camera.m_Record.m_nAutoRemoveDay = 7;
            StartWithCameras(camera, NewCamera(2));

            // With auto-remove off, the update sends no deletes.
            Assert.Equal(RES_CODE.SUCCESS, UpdateStorageRecord(0, 0).m_nResCode);
            Assert.Empty(GetRequests(REQ_TYPE.DELETE_RECORD_DATA));

            Assert.Equal(RES_CODE.SUCCESS, UpdateStorageRecord(1, 0).m_nResCode);
            RecordDeleteInfo deleteInfo = (RecordDeleteInfo)Assert.Single(GetRequests(REQ_TYPE.DELETE_RECORD_DATA));
            Assert.Equal(DEVICE_UID + 1, deleteInfo.m_nCameraUID);
            // The delete carries the camera's auto-remove day, 7, in m_nParam.
            Assert.Equal(7, deleteInfo.m_nParam);
            Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, deleteInfo.m_nStorageUID);
        }
        #endregion

        #region Disk distribution
        [Fact]
        public void AutoDiskDistributionGivesActivatedCamerasTheNormalDisksInTurn()
        {
            StartWithCameras(NewCamera(1), NewCamera(2), NewCamera(3));

            RequestObj resObj = Send(REQ_TYPE.AUTO_DISK_DISTRIBUTION, SUB_REQ_TYPE.DEFAULT_SUB_REQ);

            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
            // The three cameras take E: and F: in turn, so the third wraps to E:; G: with 1 GiB
            // free is not used.
            List<DRIVE_INDEX> lstExpected = new List<DRIVE_INDEX> { DRIVE_INDEX.DRI_E, DRIVE_INDEX.DRI_F, DRIVE_INDEX.DRI_E };
            Assert.Equal(lstExpected, resObj.m_lstData.ConvertAll(o => ((Camera)o).m_Record.m_RecDisk));
            // The distribution is also saved, as shown by rereading each camera from the database.
            Assert.Equal(lstExpected, new List<Camera> { GetCamera(1), GetCamera(2), GetCamera(3) }.ConvertAll(c => c.m_Record.m_RecDisk));
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.DEVICE_CHANGED && e.m_lstData.Count == 3, TIMEOUT_MS));
            // All three cameras go to the storage in a single CAMERA_DISK update.
            RequestObj reqDisk = Assert.Single(GetRequests(REQ_TYPE.UPDATE_OBJECT).FindAll(r => r.m_nSubCommand == SUB_REQ_TYPE.CAMERA_DISK));
            Assert.Equal(3, reqDisk.m_lstData.Count);

            // A second run finds every camera already placed and answers SUCCESS_NO_CHANGE, still
            // listing all three.
            resObj = Send(REQ_TYPE.AUTO_DISK_DISTRIBUTION, SUB_REQ_TYPE.DEFAULT_SUB_REQ);
            Assert.Equal(RES_CODE.SUCCESS_NO_CHANGE, resObj.m_nResCode);
            Assert.Equal(3, resObj.m_lstData.Count);
        }

        [Fact]
        public void AutoDiskDistributionWithoutADiskOf2GiBFreeAnswersInvalidDisk()
        {
            // Only G: with 1 GiB free is reported, so no disk qualifies for distribution.
            m_Host.m_RemoteMan.m_lstDiskInfo.Add(Disk("G:", 1));
            StartAndAnswer(REQ_TYPE.CREATE);
            Login();

            RequestObj resObj = Send(REQ_TYPE.AUTO_DISK_DISTRIBUTION, SUB_REQ_TYPE.DEFAULT_SUB_REQ);

            Assert.Equal(RES_CODE.INVALID_DISK, resObj.m_nResCode);
            Assert.NotEqual(0, Client.m_nLastResult);
        }
        #endregion

        #region Time zone, Monitoring
        [Fact]
        public void TimeZoneInfoAnswersTheServersZoneAlsoInTheLoginReply()
        {
            string strOldTZ = Environment.GetEnvironmentVariable("TZ");
            // EST5EDT is the standard POSIX zone five hours behind UTC with daylight time, which
            // gives the expected values below.
            Environment.SetEnvironmentVariable("TZ", "EST5EDT");
            try
            {
                StartAndAnswer(REQ_TYPE.CREATE);
                // The login reply already carries exactly one TimeZoneData.
                Assert.Single(Login().m_lstData.FindAll(o => o is TimeZoneData));

                RequestObj resObj = Send(REQ_TYPE.GET_TIMEZONE_INFO, SUB_REQ_TYPE.DEFAULT_SUB_REQ);

                Assert.True(resObj.m_bSyncResponse);
                TimeZoneData timeZone = Assert.IsType<TimeZoneData>(Assert.Single(resObj.m_lstData));
                // The bias is in minutes: 5 hours gives 300, and daylight time shifts it by -60.
                Assert.Equal(300, timeZone.m_nBias);
                Assert.Equal(-60, timeZone.m_nDaylightBias);
                Assert.Equal("EST", timeZone.m_strStandardName);
                Assert.Equal("EDT", timeZone.m_strDaylightName);
                Assert.Contains(timeZone.m_nTimeZoneID, new[] { 1, 2 });
            }
            finally
            {
                // The previous TZ value is restored even when an assert fails, so other tests keep
                // their zone.
                Environment.SetEnvironmentVariable("TZ", strOldTZ);
            }
        }

        [Fact]
        public void MonitoringServerInfoAnswersAtOnceAndCameraInfoComesFromTheStorage()
        {
            StartWithDisks();

            RequestObj resObj = Send(REQ_TYPE.GET_MONITORING_SERVER_INFO, SUB_REQ_TYPE.DEFAULT_SUB_REQ);
            Assert.True(resObj.m_bSyncResponse);
            // Server info is answered synchronously with the master first, then the local storage.
            Assert.Equal(2, resObj.m_lstData.Count);
            Assert.IsType<MasterServer>(resObj.m_lstData[0]);
            Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, Assert.IsType<StorageServer>(resObj.m_lstData[1]).m_nUID);

            resObj = Send(REQ_TYPE.GET_MONITORING_CAMERA_INFO, SUB_REQ_TYPE.DEFAULT_SUB_REQ);
            Assert.NotNull(resObj);
            // Camera info is not answered synchronously; it is fetched from the storage with one
            // request.
            Assert.False(resObj.m_bSyncResponse);
            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
            Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, Assert.Single(GetRequests(REQ_TYPE.GET_MONITORING_CAMERA_INFO)).m_nStorageUID);
        }
        #endregion

        #region Windows events
        private static void WriteSystemEvent(string strSource, int nEventID)
        {
            // The source is created in the System log only if it is missing, since creating an
            // existing source would fail.
            if (!EventLog.SourceExists(strSource))
            {
                EventLog.CreateEventSource(strSource, "System");
            }
            EventLog.WriteEntry(strSource, "test", EventLogEntryType.Information, nEventID);
        }

        /// <summary>The service events a CHECK_WINDOWS_EVENT sends, once nLast has come.</summary>
        private List<EVENT_TYPE> CheckWindowsEvent(EVENT_TYPE nLast)
        {
            Client.ClearEvents();
            // The check answers at once; the found entries then arrive as events, and waiting for
            // nLast makes sure they have all come.
            Assert.True(Send(REQ_TYPE.CHECK_WINDOWS_EVENT, SUB_REQ_TYPE.DEFAULT_SUB_REQ).m_bSyncResponse);
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == nLast, TIMEOUT_MS));
            // Only service event types in the SERVICE_BOOT_START to SERVICE_LIMIT_LICENSE range
            // are kept, so unrelated events do not disturb the comparison.
            return Client.GetEvents().ConvertAll(e => e.m_nCommand).FindAll(c => c >= EVENT_TYPE.SERVICE_BOOT_START && c <= EVENT_TYPE.SERVICE_LIMIT_LICENSE);
        }

        [Fact]
        public void CheckWindowsEventReportsLoggedBootShutdownAndLicenceEventsOnce()
        {
            // Mono's event log is off unless MONO_EVENTLOG_TYPE names a store.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(m_strDataPath, "eventlog"));
            try
            {
                StartAndAnswer(REQ_TYPE.CREATE);
                Login();
                // The four entries are written in order; the "Other Service" entry produces no
                // event, so three types come back, in write order.
                WriteSystemEvent("Recording Server", 2);
                WriteSystemEvent("Microsoft-Windows-Kernel-Power", 41);
                WriteSystemEvent("Other Service", 1);
                WriteSystemEvent("Recording Server", 1);

                Assert.Equal(new List<EVENT_TYPE> { EVENT_TYPE.SERVICE_BOOT_STOP, EVENT_TYPE.SERVICE_BOOT_UNEXPECTED_SHUTDOWN, EVENT_TYPE.SERVICE_BOOT_START }, CheckWindowsEvent(EVENT_TYPE.SERVICE_BOOT_START));

                // After the first check, only the new entry is reported, which shows earlier
                // entries are not reported again.
                WriteSystemEvent("Recording Server", 12);
                Assert.Equal(new List<EVENT_TYPE> { EVENT_TYPE.SERVICE_LIMIT_LICENSE }, CheckWindowsEvent(EVENT_TYPE.SERVICE_LIMIT_LICENSE));
            }
            finally
            {
                // The variable is cleared in finally so the event log setting does not leak into
                // other tests.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }
        }
        #endregion

        #region Disk events
        [Fact]
        public void IscsiDiskRemovedAndAddedAgainGivesTheCameraItsDiskAndScheduleBack()
        {
            Camera cameraE = NewCamera(1);
            // Camera 1 records on E: with the root schedule, and camera 2 on F:, so removing E:
            // should touch only camera 1.
            cameraE.m_Record.m_RecDisk = DRIVE_INDEX.DRI_E;
            cameraE.m_Record.m_nScheduleUID = DEF_NETWORK.ROOT_SCHEDULE_UID;
            Camera cameraF = NewCamera(2);
            cameraF.m_Record.m_RecDisk = DRIVE_INDEX.DRI_F;
            StartWithCameras(cameraE, cameraF);
            // Recording recovery is switched on before the disk is removed.
            Assert.Equal(RES_CODE.SUCCESS, UpdateStorageRecord(0, 1).m_nResCode);

            SendEvent(EVENT_TYPE.ISCSI_DISK_REMOVED, DRIVE_INDEX.DRI_E);

            Camera camera = GetCamera(1);
            // The removed disk and schedule move to the camera's removed fields, and the live ones
            // are cleared.
            Assert.Equal(DRIVE_INDEX.NONE, camera.m_Record.m_RecDisk);
            Assert.Equal(DRIVE_INDEX.DRI_E, camera.m_Record.m_RemovedRecDisk);
            Assert.Equal(0u, camera.m_Record.m_nScheduleUID);
            Assert.Equal(DEF_NETWORK.ROOT_SCHEDULE_UID, camera.m_Record.m_nRemovedScheduleUID);
            Assert.Equal(DRIVE_INDEX.DRI_F, GetCamera(2).m_Record.m_RecDisk);
            // The storage remembers E: as its removed allocated disk.
            Assert.Equal(DRIVE_INDEX.DRI_E, ((StorageServer)m_Host.m_DBMan.GetUnit(DEF_NETWORK.LOCAL_STORAGE_UID)).m_RemovedAllocateDisk);
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.SERVER_ISCSI_DISK_REMOVED && ((Unit)e.m_lstData[0]).m_strName == "DRI_E", 0));
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.ISCSI_DISK_REMOVED, 0));

            // Added again: the storage answers with its disks, then with the disk it re-allocated.
            SendEvent(EVENT_TYPE.ISCSI_DISK_ADDED, DRIVE_INDEX.DRI_E);
            // Exactly one GET_OBJECT is sent for the added disk, marked by OK_NOTICE_DISK_ADDED in
            // m_nParam.
            RequestObj reqGet = Assert.Single(GetRequests(REQ_TYPE.GET_OBJECT).FindAll(r => r.m_nParam == (int)RES_CODE.OK_NOTICE_DISK_ADDED));
            ReplyAs(reqGet, REQ_TYPE.GET, SUB_REQ_TYPE.GET_DISK_INFO, RES_CODE.SUCCESS);
            // Once the disk list comes back, the storage's removed disk is cleared, and a
            // storage-info update is sent.
            Assert.Equal(DRIVE_INDEX.NONE, ((StorageServer)m_Host.m_DBMan.GetUnit(DEF_NETWORK.LOCAL_STORAGE_UID)).m_RemovedAllocateDisk);
            RequestObj reqDisk = Assert.Single(GetRequests(REQ_TYPE.UPDATE_OBJECT).FindAll(r => r.m_nSubCommand == SUB_REQ_TYPE.STORAGE_INFO));
            ReplyAs(reqDisk, REQ_TYPE.UPDATE, SUB_REQ_TYPE.SET_STORAGE_DISK, RES_CODE.SUCCESS);

            camera = GetCamera(1);
            // After the storage confirms the re-allocation, camera 1 gets E: and the root schedule
            // back, and its removed fields are cleared.
            Assert.Equal(DRIVE_INDEX.DRI_E, camera.m_Record.m_RecDisk);
            Assert.Equal(DRIVE_INDEX.NONE, camera.m_Record.m_RemovedRecDisk);
            Assert.Equal(DEF_NETWORK.ROOT_SCHEDULE_UID, camera.m_Record.m_nScheduleUID);
            Assert.Equal(0u, camera.m_Record.m_nRemovedScheduleUID);
        }

        [Fact]
        public void DiskAllocationErrorShowsClientsThePlaceholderDiskWithoutSavingIt()
        {
            StartWithDisks();

            SendEvent(EVENT_TYPE.ISCSI_DISK_ADDED, DRIVE_INDEX.DRI_H);
            // An added H: makes the service ask the storage for disk info, naming the drive in
            // m_nParam2.
            RequestObj reqGet = Assert.Single(GetRequests(REQ_TYPE.GET_OBJECT));
            Assert.Equal((int)DRIVE_INDEX.DRI_H, reqGet.m_nParam2);
            ReplyAs(reqGet, REQ_TYPE.GET, SUB_REQ_TYPE.GET_DISK_INFO, RES_CODE.DISK_ALLOCATION_ERROR);

            // On an allocation error, clients still get a disk list with a fixed H: placeholder
            // appended after E:, F: and G:.
            EventObj eventObj = Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.DISK_LIST_CHANGED, 0);
            Assert.NotNull(eventObj);
            List<DiskInfo> lstDisk = ((StorageServer)eventObj.m_lstData[0]).m_lstDiskInfo;
            Assert.Equal(new[] { "E:", "F:", "G:", "H:" }, lstDisk.ConvertAll(d => d.m_strName));
            Assert.Equal(DRIVE_TYPE.FIXED, lstDisk[3].m_nDriveType);
            // The placeholder is not written to the database.
            Assert.DoesNotContain(m_Host.m_DBMan.GetDisks(), d => d.m_strName == "H:");
        }

        [Fact]
        public void RaidRebuildFailReplacesTheStoragesRaidGroups()
        {
            StartAndAnswer(REQ_TYPE.CREATE);
            Login();

            // Two rebuild-fail events are sent, carrying two groups and then one.
            SendEvent(EVENT_TYPE.STORAGE_RAID_ISCSI_REBUILD_FAIL, DRIVE_INDEX.NONE, new RaidDriveGroupInfo(), new RaidDriveGroupInfo());
            SendEvent(EVENT_TYPE.STORAGE_RAID_ISCSI_REBUILD_FAIL, DRIVE_INDEX.NONE, new RaidDriveGroupInfo());

            Assert.Equal(2, Client.GetEvents().FindAll(e => e.m_nCommand == EVENT_TYPE.STORAGE_RAID_ISCSI_REBUILD_FAIL).Count);
            RequestObj resObj = Send(REQ_TYPE.GET_MONITORING_SERVER_INFO, SUB_REQ_TYPE.DEFAULT_SUB_REQ);
            StorageServer storage = (StorageServer)resObj.m_lstData.Find(o => o is StorageServer);
            // The storage keeps only the last event's group, so each event replaces the groups
            // rather than adding to them.
            Assert.Single(storage.m_lstRaidDriveGroupInfo);
        }
        #endregion
    }
}
