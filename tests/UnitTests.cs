/*
 * Tests unit handling through a running host, with the remote manager receiving what the host
 * sends to storages. It covers reads by sub-command and registering storages and devices,
 * including their removal when the storage refuses. It also covers creating schedules, holidays,
 * archiving schedules and network disks, and deletes. Most tests let the remote manager answer at
 * once. Tests that must see or shape a storage's answer call SendHeld to turn automatic replies
 * off and send on a pool thread, then release it with Answer or Reply. The database is read
 * directly through m_DBMan to check what was kept.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CommonLib;
using CommonLib.Units;
using Host;
using Xunit;

namespace DllMstrSysMan.Tests
{
    /// <summary>Read units, register storages and devices, create schedules and disks, delete.</summary>
    public class UnitTests : HostTest
    {
        #region Helpers
        private RemoteManager Remote { get { return m_Host.m_RemoteMan; } }

        /// <summary>
        /// A bare unit naming only a type and UID, used as the target of GET and DELETE requests.
        /// </summary>
        private static Unit Kind(UNIT_TYPE nType, uint nUID = 0)
        {
            return new Unit { m_nType = nType, m_nUID = nUID };
        }

        private static StorageServer NewStorage(string strName, string strAddress)
        {
            StorageServer storage = new StorageServer { m_strName = strName };
            storage.m_lstPeerAddress[0] = strAddress;
            return storage;
        }

        /// <summary>
        /// Port 80 and address type 1 complete the address, and the parent is the local storage. A
        /// second device at the same address is refused even with another MAC.
        /// </summary>
        private static Device NewDevice(string strName, string strAddress, string strMAC)
        {
            // No display name: a client need not give one.
            return new Device { m_strName = strName, m_strModelName = "IPCAM", m_strAddress = strAddress, m_nDevicePort = 80, m_nAddressType = 1, m_strMACAddress = strMAC, m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID };
        }

        /// <summary>
        /// Schedules default to the root schedule as parent; the admin group as parent is refused
        /// as WRONG_INPUT.
        /// </summary>
        private static ScheduleRecord NewSchedule(string strName, uint nParentLID = DEF_NETWORK.ROOT_SCHEDULE_UID)
        {
            return new ScheduleRecord { m_strName = strName, m_nParentLID = nParentLID };
        }

        private static NetworkDiskInfo NewNetworkDisk(string strPath)
        {
            // The NAS path identifies the disk. In these tests the disks created get drive letters
            // D: and E: in creation order.
            return new NetworkDiskInfo { nas_path = strPath, m_nDriveType = DRIVE_TYPE.NETWORKDISK };
        }

        /// <summary>Sends on another thread while the storage answers nothing by itself.</summary>
        private Task<RequestObj> SendHeld(REQ_TYPE nCommand, SUB_REQ_TYPE nSubCommand, params BaseObj[] data)
        {
            // Requests are cleared first, so the next WaitForRequest finds only this send's
            // request. The send runs on a pool thread because it blocks until the storage answers.
            // m_bAutoReply stays off for the rest of the test unless set back.
            Remote.m_bAutoReply = false;
            Remote.ClearRequests();
            return Task.Run(() => Send(nCommand, nSubCommand, data));
        }

        /// <summary>The storage answers the held request nCommand with nResCode.</summary>
        private void Answer(REQ_TYPE nCommand, RES_CODE nResCode)
        {
            // Replies with a copy, leaving the recorded request unchanged. The test fails if no
            // matching request came within TIMEOUT_MS.
            RequestObj reqObj = Remote.WaitForRequest(r => r.m_nCommand == nCommand, TIMEOUT_MS);
            Assert.NotNull(reqObj);
            Remote.Reply(reqObj.Copy(), nResCode);
        }

        /// <summary>The three storages answer the held holiday list, all at the same moment.</summary>
        private void AnswerHolidaysAtOnce()
        {
            // Exactly three ADD_HOLIDAY requests are expected, one per storage: the local one and
            // the two added. Clearing them first keeps the next call from finding them again.
            List<RequestObj> lstRequest = Remote.GetRequests().FindAll(r => r.m_nSubCommand == SUB_REQ_TYPE.ADD_HOLIDAY);
            Assert.Equal(3, lstRequest.Count);
            Remote.ClearRequests();
            // The barrier releases the three threads together so their replies race, and the tests
            // still expect a single list in the database. Join waits for every reply before the
            // caller checks.
            Barrier barrier = new Barrier(3);
            List<Thread> lstThread = lstRequest.ConvertAll(r => new Thread(() => { barrier.SignalAndWait(); Remote.Reply(r.Copy(), RES_CODE.SUCCESS); }));
            lstThread.ForEach(t => t.Start());
            lstThread.ForEach(t => t.Join());
        }

        private List<Unit> Children(uint nParentPID)
        {
            // Direct children by physical parent UID, read from the database rather than through a
            // request.
            return m_Host.m_DBMan.GetUnits().FindAll(u => u.m_nParentPID == nParentPID);
        }

        private void WaitRemoved(uint nUID)
        {
            // A REMOVE_UNIT event carrying the UID shows the host removed the unit and told the
            // client.
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.REMOVE_UNIT && e.m_lstData.Exists(o => ((Unit)o).m_nUID == nUID), TIMEOUT_MS));
        }

        /// <summary>Registers a device the storage takes; the answer is the storage's reply to its new units.</summary>
        private Device RegisterDevice(string strName, string strAddress, string strMAC)
        {
            // Relies on automatic replies. The device is then found by name, so names must be
            // unique within a test.
            RequestObj resObj = Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_DEVICE, NewDevice(strName, strAddress, strMAC));
            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
            return (Device)m_Host.m_DBMan.GetUnits().Find(u => u.m_strName == strName);
        }
        #endregion

        #region Read units
        [Fact]
        public void ReadUnitsAnswersEachSubCommand()
        {
            Start();
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);

            // GET_ME returns only the master, and GET_LIST of users gives admin then user.
            // GET_LIST_TREE returns every unit in the database, compared by sorted UID.
            Assert.IsType<MasterServer>(Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_ME, Kind(UNIT_TYPE.MASTERSERVER)).m_lstData.Single());
            Assert.Equal(new[] { "admin", "user" }, Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST, Kind(UNIT_TYPE.USER)).m_lstData.Select(u => ((Unit)u).m_strName));
            List<BaseObj> lstTree = Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST_TREE).m_lstData;
            Assert.Equal(m_Host.m_DBMan.GetUnits().Select(u => u.m_nUID).OrderBy(n => n), lstTree.Select(u => ((Unit)u).m_nUID).OrderBy(n => n));

            // Answered at once: the local storage, the master.
            RequestObj resObj = Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_MASTERSERVER, Kind(UNIT_TYPE.MASTERSERVER));
            // m_bSyncResponse marks an answer the host gives without asking a storage. For
            // GET_MASTERSERVER it is the local storage, not the master.
            Assert.True(resObj.m_bSyncResponse);
            Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, ((StorageServer)resObj.m_lstData.Single()).m_nUID);
            resObj = Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_CLIENT_INFO, Kind(UNIT_TYPE.MASTERSERVER));
            Assert.True(resObj.m_bSyncResponse);
            Assert.IsType<MasterServer>(resObj.m_lstData.Single());
            // SSL is off by default, so use_ssl is 0.
            Assert.Equal(0u, ((SSLConfig)Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_SSL).m_lstData.Single()).use_ssl);

            // Answered by the storage.
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_DISK_INFO).m_nResCode);
            // These two go to the storage and succeed here only because the remote manager
            // auto-replies.
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.GET, SUB_REQ_TYPE.CAMERA_RECORD_EXP_HOUR, Kind(UNIT_TYPE.STORAGE, DEF_NETWORK.LOCAL_STORAGE_UID)).m_nResCode);
        }

        [Fact]
        public void DisksAndRecordingHoursTheStorageReportsAreKept()
        {
            Start();
            Login();

            Task<RequestObj> task = SendHeld(REQ_TYPE.GET, SUB_REQ_TYPE.GET_DISK_INFO);
            // The request the host sent is copied, and its storage is replaced by one reporting
            // disks C: and D:. Replying with it acts as the storage's answer.
            RequestObj reqObj = Remote.WaitForRequest(r => r.m_nCommand == REQ_TYPE.GET, TIMEOUT_MS).Copy();
            StorageServer reported = ((StorageServer)reqObj.m_lstData[0]).Copy();
            reported.m_lstDiskInfo.Add(new DiskInfo { m_strName = "C:", m_nDriveType = DRIVE_TYPE.FIXED });
            reported.m_lstDiskInfo.Add(new DiskInfo { m_strName = "D:", m_nDriveType = DRIVE_TYPE.FIXED });
            reqObj.m_lstData[0] = reported;
            Remote.Reply(reqObj, RES_CODE.SUCCESS);
            Assert.Equal(RES_CODE.SUCCESS, task.Result.m_nResCode);
            // The reported disks are stored under the local storage in the reported order.
            Assert.Equal(new[] { "C:", "D:" }, m_Host.m_DBMan.GetDisks().Where(d => d.m_nStorageUID == DEF_NETWORK.LOCAL_STORAGE_UID).Select(d => d.m_strName));

            task = SendHeld(REQ_TYPE.GET, SUB_REQ_TYPE.CAMERA_RECORD_EXP_HOUR, Kind(UNIT_TYPE.STORAGE, DEF_NETWORK.LOCAL_STORAGE_UID));
            reqObj = Remote.WaitForRequest(r => r.m_nCommand == REQ_TYPE.GET, TIMEOUT_MS).Copy();
            reported = ((StorageServer)reqObj.m_lstData[0]).Copy();
            reported.m_arrActivatedCamRecHour = new[] { 24, 48 };
            reqObj.m_lstData[0] = reported;
            Remote.Reply(reqObj, RES_CODE.SUCCESS);
            Assert.Equal(RES_CODE.SUCCESS, task.Result.m_nResCode);

            // A later GET_MASTERSERVER, answered from the host's own state, returns both the disks
            // and the recording hours kept from the replies.
            StorageServer local = (StorageServer)Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_MASTERSERVER).m_lstData[0];
            Assert.Equal(new[] { "C:", "D:" }, local.m_lstDiskInfo.Select(d => d.m_strName));
            Assert.Equal(new[] { 24, 48 }, local.m_arrActivatedCamRecHour);
        }

        [Fact]
        public void ReadsOfWhatIsNotThereAreRefused()
        {
            Start();
            Login();

            // GET_ME knows only the master; recording hours need a storage.
            Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_ME, Kind(UNIT_TYPE.STORAGE));
            // GET_ME on a storage type gets no answer object; the client's last result is
            // ERR_UNKNOWN.
            Assert.Equal((int)RET_TYPE.ERR_UNKNOWN, Client.m_nLastResult);
            Remote.ClearRequests();
            // Recording hours asked of UID 8, the master, are refused as an unknown object, and
            // the empty request list shows nothing reached a storage.
            Assert.Equal(RES_CODE.ERR_UNKNOWN_OBJECT, Send(REQ_TYPE.GET, SUB_REQ_TYPE.CAMERA_RECORD_EXP_HOUR, Kind(UNIT_TYPE.MASTERSERVER, 8)).m_nResCode);
            Assert.Empty(Remote.GetRequests());
        }

        [Fact]
        public void OnlyAnAdministratorSessionMayRead()
        {
            Start();
            ValidLicense(64);
            // Logs in as user directly instead of through Login(), so the session has no
            // administrator rights.
            User user = new User { m_strName = "user", m_strPassword = MSLib.Utility.Encrypt.EncryptString(DBManager.DEFAULT_USER_PASSWORD), m_loginMode = LOGIN_MODE.LOGIN_MODE_MGCS_LOGIN, m_strIPAddress = "127.0.0.1", m_strClientIPAddress = "127.0.0.1" };
            RequestObj reqObj = new RequestObj { m_nCommand = REQ_TYPE.LOGIN, m_nParam = CommonLib.Control.NVRUtil.COM_MAJOR_VERSION };
            reqObj.m_lstData.Add(new ClientLoginInfo { m_User = user, m_strClientOID = "CLIENT-1" });
            Assert.Equal(RES_CODE.SUCCESS, Client.Send(reqObj, TIMEOUT_MS).m_nResCode);

            Assert.Equal(RES_CODE.NO_PERMISSION, Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST_TREE).m_nResCode);
        }
        #endregion

        #region Register storages and devices
        [Fact]
        public void RegisterStorageAndDeviceWithItsUnits()
        {
            Start();
            Login();

            RequestObj resObj = Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_STORAGE, NewStorage("S2", "127.0.0.2"));
            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
            // The new storage's UID comes back in the response. The STORAGE_ADDED event and the
            // WORKING mode show it was taken.
            uint nStorageUID = ((Unit)resObj.m_lstData[0]).m_nUID;
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.STORAGE_ADDED && ((Unit)e.m_lstData[0]).m_nUID == nStorageUID, TIMEOUT_MS));
            Assert.Equal(SERVER_MODE.WORKING, ((StorageServer)m_Host.m_DBMan.GetUnit(nStorageUID)).m_nServerMode);

            Device device = RegisterDevice("D1", "127.0.0.3", "00:00:00:00:00:31");
            // The device is stored as a primary device, with two cameras and two alarm units as
            // its children.
            Assert.Equal(UNIT_TYPE.PRIMARY_DEVICE, device.m_nType);
            List<Camera> lstCamera = Children(device.m_nUID).OfType<Camera>().ToList();
            Assert.Equal(2, lstCamera.Count);
            Assert.Equal(2, Children(device.m_nUID).Count(u => u is AlarmIn || u is AlarmOut));
            foreach (Camera camera in lstCamera)
            {
                // Each camera is active and takes its own two streams.
                Assert.Equal(1, camera.m_bActivated);
                List<uint> lstVideo = Children(camera.m_nUID).Select(v => v.m_nUID).ToList();
                Assert.Equal(2, lstVideo.Count);
                // The camera's two live stream UIDs must match its video children, in database
                // order.
                Assert.Equal(lstVideo, new[] { camera.m_nLiveVideoSourceUID, camera.m_nLiveVideoSource2UID });
            }
        }

        [Fact]
        public void ADuplicateIsRefusedBeforeTheStorageIsAsked()
        {
            Start();
            Login();
            RegisterDevice("D1", "127.0.0.3", "00:00:00:00:00:31");
            Remote.ClearRequests();

            Assert.Equal(RES_CODE.ERR_REDUNDANT_DEVICE, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_DEVICE, NewDevice("D2", "127.0.0.3", "00:00:00:00:00:32")).m_nResCode);
            Assert.Equal(RES_CODE.ERR_REDUNDANT_STORAGE, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_STORAGE, NewStorage("S2", "127.0.0.1")).m_nResCode);
            Assert.Empty(Remote.GetRequests());
        }

        [Fact]
        public void AStorageOrDeviceTheStorageRejectsIsRemoved()
        {
            Start();
            Login();
            int nUnitCount = m_Host.m_DBMan.GetUnits().Count;

            Task<RequestObj> task = SendHeld(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_STORAGE, NewStorage("S2", "127.0.0.2"));
            // The storage answers CONNECT_FAIL. The client receives that code with the unit, which
            // is then removed, as the REMOVE_UNIT event shows.
            Answer(REQ_TYPE.CREATE, RES_CODE.CONNECT_FAIL);
            Assert.Equal(RES_CODE.CONNECT_FAIL, task.Result.m_nResCode);
            WaitRemoved(((Unit)task.Result.m_lstData[0]).m_nUID);

            task = SendHeld(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_DEVICE, NewDevice("D1", "127.0.0.3", "00:00:00:00:00:31"));
            Answer(REQ_TYPE.CREATE, RES_CODE.CONNECT_FAIL);
            Assert.Equal(RES_CODE.CONNECT_FAIL, task.Result.m_nResCode);
            WaitRemoved(((Unit)task.Result.m_lstData[0]).m_nUID);

            // Both removals return the database to its starting count.
            Assert.Equal(nUnitCount, m_Host.m_DBMan.GetUnits().Count);

            // A storage or device the request cannot reach is kept neither in the database nor
            // in the list, and is taken when asked again.
            Remote.m_bAutoReply = true;
            // With a request result of -1 the send to the storage is not carried out and the
            // client's last result is non-zero. It is set back to 0 before the checks.
            Remote.m_nRequestResult = -1;
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_STORAGE, NewStorage("S2", "127.0.0.2"));
            Assert.NotEqual(0, Client.m_nLastResult);
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_DEVICE, NewDevice("D1", "127.0.0.3", "00:00:00:00:00:31"));
            Assert.NotEqual(0, Client.m_nLastResult);
            Remote.m_nRequestResult = 0;
            Assert.Equal(nUnitCount, m_Host.m_DBMan.GetUnits().Count);
            // The tree the client reads must also match the database, so nothing of the failed
            // attempts remains in the host's list either.
            Assert.Equal(m_Host.m_DBMan.GetUnits().Select(u => u.m_nUID).OrderBy(n => n), Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST_TREE).m_lstData.Select(u => ((Unit)u).m_nUID).OrderBy(n => n));
            // The same names and addresses are taken afterwards, so the failed attempts left no
            // duplicate behind.
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_STORAGE, NewStorage("S2", "127.0.0.2")).m_nResCode);
            RegisterDevice("D1", "127.0.0.3", "00:00:00:00:00:31");
        }

        [Fact]
        public void ADeviceWhoseCamerasTheStorageRefusesIsDeletedWithThem()
        {
            Start();
            Login();

            int nUnitCount = m_Host.m_DBMan.GetUnits().Count;

            Task<RequestObj> task = SendHeld(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_DEVICE, NewDevice("D1", "127.0.0.3", "00:00:00:00:00:31"));
            Answer(REQ_TYPE.CREATE, RES_CODE.SUCCESS);
            // The storage's success stores nine units: the device, two cameras, four streams and
            // two alarms, the same nine the delete test counts.
            Assert.Equal(nUnitCount + 9, m_Host.m_DBMan.GetUnits().Count);
            uint nDeviceUID = m_Host.m_DBMan.GetUnits().Find(u => u.m_strName == "D1").m_nUID;

            // The device's delete that follows is answered by itself.
            Remote.m_bAutoReply = true;
            // After creating, the host sends DIRECT_CTRL. Its CONNECT_FAIL makes the held CREATE
            // answer CONNECT_FAIL and removes the device.
            Answer(REQ_TYPE.DIRECT_CTRL, RES_CODE.CONNECT_FAIL);
            Assert.Equal(REQ_TYPE.CREATE, task.Result.m_nCommand);
            Assert.Equal(RES_CODE.CONNECT_FAIL, task.Result.m_nResCode);
            WaitRemoved(nDeviceUID);
            // WaitForReplies lets the automatic replies to the delete finish before the count is
            // checked against the start.
            Assert.True(Remote.WaitForReplies(TIMEOUT_MS));
            Assert.Equal(nUnitCount, m_Host.m_DBMan.GetUnits().Count);
        }
        #endregion

        #region Create schedules, holidays, archiving schedules, network disks
        [Fact]
        public void CreateSchedulesHolidaysArchivingScheduleAndNetworkDisks()
        {
            Start();
            Login();

            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_SCH, NewSchedule("A")).m_nResCode);
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_SCH, NewSchedule("B")).m_nResCode);
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.CREATE_ARCHIVING_SCH, new ArchivingSchedule { m_strName = "R" }).m_nResCode);
            // SET_HOLIDAY takes the whole list in one request. The client gets one CREATE_UNIT
            // event carrying both holidays.
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_HOLIDAY, new Holiday { m_strName = "H1" }, new Holiday { m_strName = "H2" }).m_nResCode);
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.CREATE_UNIT && e.m_lstData.Count == 2, TIMEOUT_MS));
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.CREATE_NETWORKDISK, NewNetworkDisk(@"\\nas\a")).m_nResCode);
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.CREATE_NETWORKDISK, NewNetworkDisk(@"\\nas\b")).m_nResCode);

            List<Unit> lstUnit = m_Host.m_DBMan.GetUnits();
            Assert.Equal(new[] { "A", "B" }, lstUnit.OfType<ScheduleRecord>().Select(u => u.m_strName));
            Assert.Equal(new[] { "H1", "H2" }, lstUnit.OfType<Holiday>().Select(u => u.m_strName));
            Assert.Equal("R", lstUnit.OfType<ArchivingSchedule>().Single().m_strName);
            // The two network disks take D: and E: in creation order.
            Assert.Equal(new[] { "D:", "E:" }, m_Host.m_DBMan.GetDisks().OfType<NetworkDiskInfo>().Select(d => d.m_strName));
        }

        [Fact]
        public void ASecondHolidayListReplacesTheFirstAndAnEmptyOneClearsIt()
        {
            Start();
            Login();
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_STORAGE, NewStorage("S2", "127.0.0.2"));
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_STORAGE, NewStorage("S3", "127.0.0.3"));
            // Each list is answered by the three storages at once: one replace at a time.
            Remote.m_bAutoReply = false;

            // Send returns while the three ADD_HOLIDAY requests still wait for answers, which
            // AnswerHolidaysAtOnce then gives.
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_HOLIDAY, new Holiday { m_strName = "H1" }, new Holiday { m_strName = "H2" }, new Holiday { m_strName = "H3" });
            AnswerHolidaysAtOnce();
            Assert.Equal(new[] { "H1", "H2", "H3" }, m_Host.m_DBMan.GetUnits().OfType<Holiday>().Select(u => u.m_strName));

            // Twelve holidays replace three. Both the database and GET_LIST show twelve, so none
            // of the old ones remain.
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_HOLIDAY, Enumerable.Range(1, 12).Select(i => new Holiday { m_strName = "N" + i }).ToArray());
            AnswerHolidaysAtOnce();
            Assert.Equal(12, m_Host.m_DBMan.GetUnits().OfType<Holiday>().Count());
            Assert.Equal(12, Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST, Kind(UNIT_TYPE.HOLIDAY)).m_lstData.Count);

            // An empty list clears all holidays, and the client gets a CREATE_UNIT event with no
            // data.
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_HOLIDAY);
            AnswerHolidaysAtOnce();
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.CREATE_UNIT && e.m_lstData.Count == 0, TIMEOUT_MS));
            Assert.Empty(m_Host.m_DBMan.GetUnits().OfType<Holiday>());
        }

        [Fact]
        public void ASameNameAWrongParentOrASameNasPathIsRefused()
        {
            Start();
            Login();
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_SCH, NewSchedule("A"));
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.CREATE_NETWORKDISK, NewNetworkDisk(@"\\nas\a"));
            int nUnitCount = m_Host.m_DBMan.GetUnits().Count;

            // A second schedule named A is refused as DUPLICATION_NAME_UNKNOWNID. A schedule under
            // the admin group is refused as WRONG_INPUT, and the same NAS path as
            // NVR_ERR_DUPLICATED_INFO.
            Assert.Equal(RES_CODE.DUPLICATION_NAME_UNKNOWNID, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_SCH, NewSchedule("A")).m_nResCode);
            Assert.Equal(RES_CODE.WRONG_INPUT, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_SCH, NewSchedule("C", DEF_NETWORK.DEFAULT_ADMIN_GROUP_UID)).m_nResCode);
            Assert.Equal(RES_CODE.NVR_ERR_DUPLICATED_INFO, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.CREATE_NETWORKDISK, NewNetworkDisk(@"\\nas\a")).m_nResCode);

            // After a restart the local storage still lists the network disk and refuses its path.
            RestartService();
            // After RestartService the local storage still lists D: and still refuses that path.
            Assert.Equal(new[] { "D:" }, ((StorageServer)Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_MASTERSERVER).m_lstData[0]).m_lstDiskInfo.Select(d => d.m_strName));
            Assert.Equal(RES_CODE.NVR_ERR_DUPLICATED_INFO, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.CREATE_NETWORKDISK, NewNetworkDisk(@"\\nas\a")).m_nResCode);

            // None of the refused creates added a unit or a disk.
            Assert.Equal(nUnitCount, m_Host.m_DBMan.GetUnits().Count);
            Assert.Single(m_Host.m_DBMan.GetDisks());
        }
        #endregion

        #region Delete
        [Fact]
        public void DeleteDeviceScheduleNetworkDiskAndStorage()
        {
            Start();
            Login();
            uint nStorageUID = ((Unit)Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_STORAGE, NewStorage("S2", "127.0.0.2")).m_lstData[0]).m_nUID;
            Device device = RegisterDevice("D1", "127.0.0.3", "00:00:00:00:00:31");
            RegisterDevice("D2", "127.0.0.4", "00:00:00:00:00:32");
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_SCH, NewSchedule("A"));
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.CREATE_NETWORKDISK, NewNetworkDisk(@"\\nas\a"));
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.CREATE_NETWORKDISK, NewNetworkDisk(@"\\nas\b"));
            int nUnitCount = m_Host.m_DBMan.GetUnits().Count;

            // The device goes with its two cameras, their four streams and its two alarms.
            RequestObj resObj = Send(REQ_TYPE.DELETE, SUB_REQ_TYPE.STORAGE_ID, Kind(UNIT_TYPE.DEVICE, device.m_nUID));
            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
            // The response lists all nine removed units, and the database count drops by nine.
            Assert.Equal(9, resObj.m_lstData.Count);
            Assert.Null(m_Host.m_DBMan.GetUnit(device.m_nUID));
            Assert.Equal(nUnitCount - 9, m_Host.m_DBMan.GetUnits().Count);

            uint nScheduleUID = m_Host.m_DBMan.GetUnits().OfType<ScheduleRecord>().Single().m_nUID;
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.DELETE, SUB_REQ_TYPE.SCHEDULE_ID, Kind(UNIT_TYPE.SCHEDULE, nScheduleUID)).m_nResCode);
            Assert.Empty(m_Host.m_DBMan.GetUnits().OfType<ScheduleRecord>());
            WaitRemoved(nScheduleUID);

            // Network disks are deleted by drive letter, not path; E: remains.
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.DELETE, SUB_REQ_TYPE.NETWORKDISK_ID, new NetworkDiskInfo { m_strName = "D:", m_nDriveType = DRIVE_TYPE.NETWORKDISK }).m_nResCode);
            Assert.Equal(new[] { "E:" }, m_Host.m_DBMan.GetDisks().Select(d => d.m_strName));

            // The added storage is deleted by its UID.
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.DELETE, SUB_REQ_TYPE.SERVER_ID, Kind(UNIT_TYPE.STORAGE, nStorageUID)).m_nResCode);
            Assert.Null(m_Host.m_DBMan.GetUnit(nStorageUID));
        }

        [Fact]
        public void DeletingAScheduleReleasesTheCamerasOnIt()
        {
            Start();
            Login();
            Device device = RegisterDevice("D1", "127.0.0.3", "00:00:00:00:00:31");
            Camera camera = Children(device.m_nUID).OfType<Camera>().First();
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.SET_SCH, NewSchedule("A"));
            uint nScheduleUID = m_Host.m_DBMan.GetUnits().OfType<ScheduleRecord>().Single().m_nUID;
            // Only the UID and the schedule are set on the update object.
            Camera onSchedule = new Camera { m_nUID = camera.m_nUID };
            onSchedule.m_Record.m_nScheduleUID = nScheduleUID;
            Send(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SUB_UPDATE_CAMERA_SCHEDULE, onSchedule);
            Assert.Equal(nScheduleUID, ((Camera)m_Host.m_DBMan.GetUnit(camera.m_nUID)).m_Record.m_nScheduleUID);

            Send(REQ_TYPE.DELETE, SUB_REQ_TYPE.SCHEDULE_ID, Kind(UNIT_TYPE.SCHEDULE, nScheduleUID));
            // Deleting the schedule puts the camera's schedule UID back to 0.
            Assert.Equal(0u, ((Camera)m_Host.m_DBMan.GetUnit(camera.m_nUID)).m_Record.m_nScheduleUID);
        }

        [Fact]
        public void ADeviceTheStorageCannotReachIsStillDeletedAndAnUnknownOneIsRefused()
        {
            Start();
            Login();
            Device device = RegisterDevice("D1", "127.0.0.3", "00:00:00:00:00:31");

            Task<RequestObj> task = SendHeld(REQ_TYPE.DELETE, SUB_REQ_TYPE.STORAGE_ID, Kind(UNIT_TYPE.DEVICE, device.m_nUID));
            Answer(REQ_TYPE.DELETE, RES_CODE.CONNECT_FAIL);
            // Even when the storage answers CONNECT_FAIL, the device and its children are deleted
            // and the client gets SUCCESS.
            Assert.Equal(RES_CODE.SUCCESS, task.Result.m_nResCode);
            Assert.Empty(Children(device.m_nUID));
            Assert.Null(m_Host.m_DBMan.GetUnit(device.m_nUID));

            Remote.ClearRequests();
            // A second delete of the same UID is refused as NVR_ERR_NOT_REGISTERED_UNIT, with no
            // request to the storage.
            Assert.Equal(RES_CODE.NVR_ERR_NOT_REGISTERED_UNIT, Send(REQ_TYPE.DELETE, SUB_REQ_TYPE.STORAGE_ID, Kind(UNIT_TYPE.DEVICE, device.m_nUID)).m_nResCode);
            Assert.Empty(Remote.GetRequests());
        }

        [Fact]
        public void AFailingNetworkDiskDeleteReplyIsAnsweredAndTheServerGoesOn()
        {
            Start();
            Login();
            Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.CREATE_NETWORKDISK, NewNetworkDisk(@"\\nas\a"));

            Task<RequestObj> task = SendHeld(REQ_TYPE.DELETE, SUB_REQ_TYPE.NETWORKDISK_ID, new NetworkDiskInfo { m_strName = "D:", m_nDriveType = DRIVE_TYPE.NETWORKDISK });
            Answer(REQ_TYPE.DELETE, RES_CODE.CONNECT_FAIL);
            // Answered at once; the storage's failure follows to the client.
            Assert.Equal(RES_CODE.SUCCESS, task.Result.m_nResCode);
            // GetResponses gathers the responses under the request's sequence ID; exactly one
            // carries the storage's CONNECT_FAIL.
            Assert.Equal(RES_CODE.CONNECT_FAIL, Client.GetResponses(task.Result.m_nSeqID).Single().m_nResCode);
            // A later read still succeeds, so the host goes on serving after the failing reply.
            Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST, Kind(UNIT_TYPE.USER)).m_nResCode);
        }
        #endregion
    }
}
