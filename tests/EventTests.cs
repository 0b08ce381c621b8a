/*
 * Drives the host through a scripted storage connection and checks how it handles storage and
 * device events and video-info replies. StartWithCamera writes a device, an active camera and
 * three of its videos into the database and restarts the host. It then answers the storage connect
 * by hand and clears the events and requests that the start produced. Each test then injects an
 * event with SendEvent or an unrequested reply with Reply. It checks what Client received, what
 * the host stored (StoredUnit, Sources) and which requests it queued at m_RemoteMan. Because later
 * requests are never answered, a timeout of 0 in WaitForRequest only finds requests the host
 * already queued synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommonLib;
using CommonLib.Units;
using Xunit;

namespace DllMstrSysMan.Tests
{
    /// <summary>Storage and device events, video-info replies.</summary>
    public class EventTests : HostTest
    {
        /// <summary>
        /// Set by StartWithCamera; tests read their m_nUID as the stored UID, so Store must run
        /// before any UID is used.
        /// </summary>
        private Device m_Device;
        private Camera m_Camera;
        /// <summary>
        /// Only m_Video1 and m_Video10 are written again after creation, so later changes to
        /// m_Video2 are never stored.
        /// </summary>
        private Video m_Video1, m_Video2, m_Video10;

        #region Helpers
        /// <summary>OIDs of one camera share bytes 0-7; byte 8 is the stream (GetSecondVideoUID, GetTenthVideoUID).</summary>
        private static byte[] Oid(byte nKind, byte nStream)
        {
            // Example: Oid(0xC0, 0) for the camera and Oid(0xC0, 10) for the tenth video differ
            // only in byte 8.
            return new byte[] { nKind, 1, 2, 3, 4, 5, 6, 7, nStream, 0 };
        }

        /// <summary>
        /// Returns the same instance that was sent, so callers keep the object whose m_nUID the
        /// create request produced.
        /// </summary>
        private T Store<T>(QUERY_MODE nMode, T unit) where T : Unit
        {
            // Any non-zero result fails the test during setup instead of surfacing as a confusing
            // assertion later.
            Assert.Equal(0, m_Host.m_DBMan.Request(new RequestDBObj { m_nQryMode = nMode, m_qryObj = unit }));
            return unit;
        }

        /// <summary>
        /// Starts once (master, local storage), stores an ONVIF device with one active camera and its
        /// 1st, 2nd and 10th video (every source on the 1st, profile P1), runs fill on them before
        /// they are stored, starts again and answers the storage connect by hand; later requests
        /// stay unanswered.
        /// </summary>
        private void StartWithCamera(Action fill = null)
        {
            // The host is started and stopped so the family below is written while no connection
            // is live; the restart at the end then begins with it already stored.
            Start();
            m_Host.Stop();

            // Depths 1, 2 and 3 follow the parent chain: local storage, then device, then camera,
            // then videos.
            m_Device = Store(QUERY_MODE.CREATE_DEVICE, new Device { m_strName = "dev", m_strModelName = "ONVIF", m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID, m_nDepthP = 1, m_byteOID = Oid(0xD0, 0) });
            m_Camera = Store(QUERY_MODE.CREATE_CAMERA, new Camera { m_strName = "cam", m_nParentPID = m_Device.m_nUID, m_nDepthP = 2, m_bActivated = 1, m_nActivationIndex = 1, m_byteOID = Oid(0xC0, 0) });
            m_Video1 = Store(QUERY_MODE.CREATE_CAMERA, new Video { m_strName = "v1", m_nParentPID = m_Camera.m_nUID, m_nDepthP = 3, m_byteOID = Oid(0xC0, 1) });
            m_Video2 = Store(QUERY_MODE.CREATE_CAMERA, new Video { m_strName = "v2", m_nParentPID = m_Camera.m_nUID, m_nDepthP = 3, m_byteOID = Oid(0xC0, 2) });
            m_Video10 = Store(QUERY_MODE.CREATE_CAMERA, new Video { m_strName = "v10", m_nParentPID = m_Camera.m_nUID, m_nDepthP = 3, m_byteOID = Oid(0xC0, 10) });
            // Must follow the creates, because the source fields need m_Video1's UID.
            m_Video1.m_VideoGetInfo.m_strProfileToken = "P1";
            // Order matches Sources: live, live 2, record, record 2, mobile; all five start on the
            // first video.
            m_Camera.m_nLiveVideoSourceUID = m_Camera.m_nLiveVideoSource2UID = m_Camera.m_nRecordVideoSourceUID
                = m_Camera.m_nRecordVideoSource2UID = m_Camera.m_nMobileVideoSourceUID = m_Video1.m_nUID;
            // fill runs after the defaults and before the updates, so anything it overrides (for
            // example record source 2 moved to the tenth video) is what gets stored.
            if (fill != null)
            {
                fill();
            }
            // The camera update stores the source UIDs; the two video updates store profile
            // tokens, P1 for the first video and whatever fill set for the tenth.
            Store(QUERY_MODE.UPDATE_CAMERA, m_Camera);
            Store(QUERY_MODE.UPDATE_CAMERA, m_Video1);
            Store(QUERY_MODE.UPDATE_CAMERA, m_Video10);

            // With auto reply off, the host's requests queue up unanswered, so tests can inspect
            // them and reply only where they choose.
            m_Host.m_RemoteMan.m_bAutoReply = false;
            Assert.Equal(0, m_Host.Start());
            // If the host never asks to connect within TIMEOUT_MS, the wait returns nothing and
            // the Copy call below fails.
            RequestObj connect = m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.CONNECT_STORAGE, TIMEOUT_MS);
            Assert.Equal(0, m_Host.m_RemoteMan.Reply(connect.Copy(), RES_CODE.SUCCESS));
            // A successful connect must reach clients as UPDATE_CSCONNECTED before the setup is
            // considered done.
            Assert.Contains(Client.GetEvents(), e => e.m_nSubCommand == SUB_EVENT_TYPE.UPDATE_CSCONNECTED);
            // Both queues are cleared so each test sees only what its own event or reply causes.
            Client.ClearEvents();
            m_Host.m_RemoteMan.ClearRequests();
        }

        /// <summary>The device family as the storage reports it.</summary>
        private BaseObj[] Family()
        {
            // Copies keep the fields untouched when the host alters what it receives; index 4 is
            // the tenth video, which one test marks enabled.
            return new BaseObj[] { m_Device.Copy(), m_Camera.Copy(), m_Video1.Copy(), m_Video2.Copy(), m_Video10.Copy() };
        }

        private void SendEvent(EVENT_TYPE nCommand, SUB_EVENT_TYPE nSubCommand, uint nUID, int nParam, params BaseObj[] data)
        {
            // nUID and nParam mean different things per event (camera UID, record flags, drive
            // index, temperature); data is empty when no objects are passed.
            EventObj eventObj = new EventObj { m_nCommand = nCommand, m_nSubCommand = nSubCommand, m_nUID = nUID, m_nParam = nParam };
            eventObj.m_lstData.AddRange(data);
            Assert.Equal(0, m_Host.m_RemoteMan.SendEvent(eventObj));
        }

        private void Reply(REQ_TYPE nCommand, SUB_REQ_TYPE nSubCommand, params BaseObj[] data)
        {
            RequestObj resObj = new RequestObj { m_nCommand = nCommand, m_nSubCommand = nSubCommand };
            resObj.m_lstData.AddRange(data);
            // The result is not asserted: the reply answers no queued request, and the tests judge
            // it only by its effects.
            m_Host.m_RemoteMan.Reply(resObj, RES_CODE.SUCCESS);
        }

        private List<EventObj> Events(EVENT_TYPE nCommand)
        {
            // FindAll keeps arrival order, which the tests index into and compare as sequences.
            return Client.GetEvents().FindAll(e => e.m_nCommand == nCommand);
        }

        private T StoredUnit<T>(Unit unit) where T : Unit
        {
            // Reads the database manager's unit by UID and fails unless it has the expected type.
            return Assert.IsType<T>(m_Host.m_DBMan.GetUnit(unit.m_nUID));
        }

        private static uint[] Sources(Camera camera)
        {
            // Same order as the assignment in StartWithCamera, so expected arrays read live, live
            // 2, record, record 2, mobile.
            return new[] { camera.m_nLiveVideoSourceUID, camera.m_nLiveVideoSource2UID, camera.m_nRecordVideoSourceUID, camera.m_nRecordVideoSource2UID, camera.m_nMobileVideoSourceUID };
        }

        private static uint[] UIDs(EventObj eventObj)
        {
            // Cast throws if the event carries anything that is not a Unit.
            return eventObj.m_lstData.Cast<Unit>().Select(u => u.m_nUID).ToArray();
        }
        #endregion

        #region Storage and device events
        [Fact]
        public void ConnectDeviceEventMarksDeviceConnectedAndReachesClients()
        {
            Device ioBox = null;
            // The I/O box is created inside fill so it is stored before the restart; it has its
            // own OID and no cameras beneath it.
            StartWithCamera(() => ioBox = Store(QUERY_MODE.CREATE_DEVICE, new Device { m_strName = "io", m_strModelName = "IO-BOX", m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID, m_nDepthP = 1, m_byteOID = Oid(0xD1, 0) }));

            // UID 0 with the whole family listed in the data.
            SendEvent(EVENT_TYPE.CONNECT_DEVICE, 0, 0, 0, Family());

            EventObj connected = Assert.Single(Events(EVENT_TYPE.CONNECT_DEVICE));
            Assert.Equal(new[] { m_Device.m_nUID, m_Camera.m_nUID, m_Video1.m_nUID, m_Video2.m_nUID, m_Video10.m_nUID }, UIDs(connected));
            // Only the device, the first item, is checked for CONNECTION_USED.
            Assert.Equal((int)UNIT_STATUS.CONNECTION_USED, ((Unit)connected.m_lstData[0]).m_nStatus);
            // The UNIT_CHANGE request lists the camera and its three videos but not the device
            // itself.
            RequestObj changed = m_Host.m_RemoteMan.WaitForRequest(r => r.m_nSubCommand == SUB_REQ_TYPE.UNIT_CHANGE, 0);
            Assert.Equal(new[] { m_Camera.m_nUID, m_Video1.m_nUID, m_Video2.m_nUID, m_Video10.m_nUID }, changed.m_lstData.Cast<Unit>().Select(u => u.m_nUID));

            // A device without cameras (an I/O box) is marked connected as well.
            Client.ClearEvents();
            // A device sent alone, with nothing beneath it, still comes back as exactly one
            // connected unit.
            SendEvent(EVENT_TYPE.CONNECT_DEVICE, 0, 0, 0, ioBox.Copy());
            Unit ioConnected = (Unit)Assert.Single(Assert.Single(Events(EVENT_TYPE.CONNECT_DEVICE)).m_lstData);
            Assert.Equal(ioBox.m_nUID, ioConnected.m_nUID);
            Assert.Equal((int)UNIT_STATUS.CONNECTION_USED, ioConnected.m_nStatus);
        }

        [Fact]
        public void RecordStartStopCompleteReachTheirHandlersAndClientsAsCameraUpdates()
        {
            StartWithCamera();

            // Both flags in one event; the check masks to the two record bits because other status
            // bits may also be set.
            SendEvent(EVENT_TYPE.RECORD_START, 0, m_Camera.m_nUID, (int)(RECORD_TYPE.CONTI | RECORD_TYPE.MOTION));
            Camera camera = (Camera)Events(EVENT_TYPE.UPDATE_OBJECT)[0].m_lstData[0];
            Assert.Equal((int)(UNIT_STATUS.RECORD_CONT | UNIT_STATUS.RECORD_MOT), camera.m_nStatus & (int)(UNIT_STATUS.RECORD_CONT | UNIT_STATUS.RECORD_MOT));

            // Stopping MOTION clears only RECORD_MOT, leaving RECORD_CONT from the start event.
            SendEvent(EVENT_TYPE.RECORD_STOP, 0, m_Camera.m_nUID, (int)RECORD_TYPE.MOTION);
            camera = (Camera)Events(EVENT_TYPE.UPDATE_OBJECT)[1].m_lstData[0];
            Assert.Equal((int)UNIT_STATUS.RECORD_CONT, camera.m_nStatus & (int)(UNIT_STATUS.RECORD_CONT | UNIT_STATUS.RECORD_MOT));

            // The fail code from nParam lands in m_nRecordFailStatus, not in the status bits.
            SendEvent(EVENT_TYPE.RECORD_COMPLETE, 0, m_Camera.m_nUID, (int)RECORD_SUB_FAIL.UNKNOWN_FAIL);
            camera = (Camera)Events(EVENT_TYPE.UPDATE_OBJECT)[2].m_lstData[0];
            Assert.Equal((int)RECORD_SUB_FAIL.UNKNOWN_FAIL, camera.m_nRecordFailStatus);

            List<EventObj> updates = Events(EVENT_TYPE.UPDATE_OBJECT);
            // Every forwarded update uses STORAGE_INFO, and m_nParam holds the original event type
            // in arrival order.
            Assert.All(updates, e => Assert.Equal(SUB_EVENT_TYPE.STORAGE_INFO, e.m_nSubCommand));
            Assert.Equal(new[] { (int)EVENT_TYPE.RECORD_START, (int)EVENT_TYPE.RECORD_STOP, (int)EVENT_TYPE.RECORD_COMPLETE }, updates.Select(e => e.m_nParam));
        }

        [Fact]
        public void RecordEventForUnknownCameraIsNotForwarded()
        {
            StartWithCamera();

            // 999 is not a stored UID, so clients receive nothing.
            SendEvent(EVENT_TYPE.RECORD_START, 0, 999, (int)RECORD_TYPE.CONTI);

            Assert.Empty(Client.GetEvents());
        }

        [Fact]
        public void DeviceOnlyDisconnectAndConnectFailMarkTheWholeFamilyFromTheList()
        {
            StartWithCamera();

            // Only the device is sent, yet the forwarded list holds all five units: the host adds
            // the camera and videos from its own tree.
            SendEvent(EVENT_TYPE.DISCONNECT_DEVICE, 0, 0, 0, m_Device.Copy());
            EventObj disconnected = Assert.Single(Events(EVENT_TYPE.DISCONNECT_DEVICE));
            Assert.Equal(new[] { m_Device.m_nUID, m_Camera.m_nUID, m_Video1.m_nUID, m_Video2.m_nUID, m_Video10.m_nUID }, UIDs(disconnected));
            Assert.All(disconnected.m_lstData, u => Assert.Equal((int)UNIT_STATUS.CONNECTION_NONE, ((Unit)u).m_nStatus));

            // Connect fail expands the same way, marking all five units DEVICE_DISABLE.
            SendEvent(EVENT_TYPE.CONNECT_FAIL, 0, 0, 0, m_Device.Copy());
            EventObj failed = Assert.Single(Events(EVENT_TYPE.CONNECT_FAIL));
            Assert.Equal(5, failed.m_lstData.Count);
            Assert.All(failed.m_lstData, u => Assert.Equal((int)UNIT_STATUS.DEVICE_DISABLE, ((Unit)u).m_nStatus));
        }

        [Fact]
        public void ConnectFailListingTheFamilyMarksTheDeviceDisabledInTheList()
        {
            StartWithCamera();

            SendEvent(EVENT_TYPE.CONNECT_FAIL, 0, 0, 0, Family());

            Assert.Equal(5, Assert.Single(Events(EVENT_TYPE.CONNECT_FAIL)).m_lstData.Count);
            // A client logging in afterwards still sees the device disabled in the tree list, so
            // the status was kept by the host, not only forwarded.
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
            Unit listed = (Unit)Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST_TREE).m_lstData.Find(u => ((Unit)u).m_nUID == m_Device.m_nUID);
            Assert.Equal((int)UNIT_STATUS.DEVICE_DISABLE, listed.m_nStatus);
        }

        [Fact]
        public void DeleteObjectEventRemovesTheDeviceFamilyFoundByOID()
        {
            StartWithCamera();

            // An OID matching no stored unit removes nothing and reaches no client.
            SendEvent(EVENT_TYPE.DELETE_OBJECT, 0, 0, 0, new Device { m_byteOID = Oid(0xDF, 0) });
            Assert.Empty(Client.GetEvents());

            Device reported = m_Device.Copy();
            // UID zeroed so the host can find the family only through the OID.
            reported.m_nUID = 0;
            SendEvent(EVENT_TYPE.DELETE_OBJECT, 0, 0, 0, reported);

            // Removal runs children first: tenth, second and first video, then camera, then
            // device, the reverse of creation.
            Assert.Equal(new[] { m_Video10.m_nUID, m_Video2.m_nUID, m_Video1.m_nUID, m_Camera.m_nUID, m_Device.m_nUID }, Events(EVENT_TYPE.REMOVE_UNIT).SelectMany(UIDs));
            // Family UIDs are the largest stored ones, so no unit at or above the device's UID may
            // remain.
            Assert.DoesNotContain(m_Host.m_DBMan.GetUnits(), u => u.m_nUID >= m_Device.m_nUID);
            // The host sends REMOVE_UNIT to clients in place of the delete event.
            Assert.Empty(Events(EVENT_TYPE.DELETE_OBJECT));
        }

        [Fact]
        public void ConnectStorageEventConnectsTheStorageAndReachesClients()
        {
            StartWithCamera();

            // The local storage unit as the host stores it, sent back as the connecting storage.
            SendEvent(EVENT_TYPE.CONNECT_STORAGE, 0, 0, 0, ((StorageServer)m_Host.m_DBMan.GetUnit(DEF_NETWORK.LOCAL_STORAGE_UID)).Copy());

            // Clients get two CONNECT_STORAGE events: the plain one with the storage marked
            // CONNECTION_USED, and one with STOR_SERVER_START.
            EventObj forwarded = Assert.Single(Events(EVENT_TYPE.CONNECT_STORAGE), e => e.m_nSubCommand == SUB_EVENT_TYPE.SUB_EVENT_NONE);
            Assert.Equal((int)UNIT_STATUS.CONNECTION_USED, ((Unit)forwarded.m_lstData[0]).m_nStatus & (int)UNIT_STATUS.CONNECTION_USED);
            Assert.Contains(Events(EVENT_TYPE.CONNECT_STORAGE), e => e.m_nSubCommand == SUB_EVENT_TYPE.STOR_SERVER_START);
            // Connecting the storage also queues SYS_CONNECT_DEV right away.
            Assert.NotNull(m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.SYS_CONNECT_DEV, 0));
        }

        [Fact]
        public void DisconnectStorageEventResetsItsFamilyAndIsNotForwarded()
        {
            StartWithCamera();

            // Only the storage UID is given; no objects are attached.
            SendEvent(EVENT_TYPE.DISCONNECT_STORAGE, 0, DEF_NETWORK.LOCAL_STORAGE_UID, 0);

            List<uint> lstReset = Events(EVENT_TYPE.RESPONSE_UPDATE_SETTING).SelectMany(UIDs).ToList();
            // Only the first four resets are pinned: storage, device, camera, first video.
            Assert.Equal(new[] { DEF_NETWORK.LOCAL_STORAGE_UID, m_Device.m_nUID, m_Camera.m_nUID, m_Video1.m_nUID }, lstReset.Take(4));
            // Each reset reports status 0, so every earlier status flag is cleared.
            Assert.All(Events(EVENT_TYPE.RESPONSE_UPDATE_SETTING), e => Assert.Equal(0, ((Unit)e.m_lstData[0]).m_nStatus));
            Assert.Empty(Events(EVENT_TYPE.DISCONNECT_STORAGE));
        }

        [Fact]
        public void UpdateObjectEventTakesTheCameraByOIDAndSendsDeviceChanged()
        {
            StartWithCamera();
            // UID zeroed and name changed, so the host must find the camera by OID and take the
            // new name.
            Camera reported = m_Camera.Copy();
            reported.m_nUID = 0;
            reported.m_strName = "renamed";

            SendEvent(EVENT_TYPE.UPDATE_OBJECT, 0, 0, 0, reported);

            // The change reaches clients as DEVICE_CHANGED with the stored UID restored, while the
            // raw UPDATE_OBJECT is not forwarded.
            Camera changed = (Camera)Assert.Single(Events(EVENT_TYPE.DEVICE_CHANGED)).m_lstData[0];
            Assert.Equal(m_Camera.m_nUID, changed.m_nUID);
            Assert.Equal("renamed", changed.m_strName);
            Assert.Empty(Events(EVENT_TYPE.UPDATE_OBJECT));
        }

        [Fact]
        public void CameraRecordDiskEventSendsCameraConfigAndIsForwarded()
        {
            StartWithCamera();

            // nParam carries the drive index.
            SendEvent(EVENT_TYPE.CAMERA_RECORD_DISK, 0, m_Camera.m_nUID, (int)DRIVE_INDEX.DRI_D);

            // Clients get both a CAMERA_CONFIG_CHANGED under the CAMERA_RECORD_DISK subcommand and
            // the original event.
            EventObj changed = Assert.Single(Events(EVENT_TYPE.CAMERA_CONFIG_CHANGED));
            Assert.Equal(SUB_EVENT_TYPE.CAMERA_RECORD_DISK, changed.m_nSubCommand);
            Assert.Equal(m_Camera.m_nUID, ((Unit)changed.m_lstData[0]).m_nUID);
            Assert.Single(Events(EVENT_TYPE.CAMERA_RECORD_DISK));
        }

        [Fact]
        public void ReconnectNotifyReconnectsTheOnvifDevice()
        {
            StartWithCamera();

            // The device UID alone is enough; the request below carries the five family units.
            SendEvent(EVENT_TYPE.CORE_RECONNECT_NOTIFY, 0, m_Device.m_nUID, 0);

            RequestObj reconnect = m_Host.m_RemoteMan.WaitForRequest(r => r.m_nSubCommand == SUB_REQ_TYPE.DEVICE_RECONNECT, 0);
            Assert.Equal(REQ_TYPE.SET, reconnect.m_nCommand);
            Assert.Equal(5, reconnect.m_lstData.Count);
            Assert.Single(Events(EVENT_TYPE.CORE_RECONNECT_NOTIFY));
        }

        [Fact]
        public void HddTemperatureIsNotForwardedWithoutDiskErrorsInTheSystemLog()
        {
            StartWithCamera();

            // A temperature of 60 arrives with no disk errors in the system log, and nothing
            // reaches clients.
            SendEvent(EVENT_TYPE.HDD_TEMPERATURE, 0, 0, 60);

            Assert.Empty(Client.GetEvents());
        }

        [Fact]
        public void EventsReachClientsOnlyWhileTheServiceRuns()
        {
            StartWithCamera();

            // An event stamped in local time reaches clients in UTC.
            string strOldTZ = Environment.GetEnvironmentVariable("TZ");
            // On Linux, .NET reads the local zone from TZ; ClearCachedData makes
            // TimeZoneInfo.Local pick up the change.
            Environment.SetEnvironmentVariable("TZ", "EST5EDT");
            TimeZoneInfo.ClearCachedData();
            try
            {
                EventObj eventObj = new EventObj { m_nCommand = EVENT_TYPE.MONITOR_STATUS, m_nUID = m_Camera.m_nUID, m_tEvent = new DateTime(2026, 1, 10, 12, 0, 0, DateTimeKind.Local) };
                Assert.Equal(0, m_Host.m_RemoteMan.SendEvent(eventObj));
            }
            finally
            {
                // Restored in finally so later tests never run in the altered zone, even if
                // sending throws.
                Environment.SetEnvironmentVariable("TZ", strOldTZ);
                TimeZoneInfo.ClearCachedData();
            }
            // Noon in EST5EDT outside daylight time is UTC minus five hours, so clients see 17:00
            // UTC.
            Assert.Equal(new DateTime(2026, 1, 10, 17, 0, 0, DateTimeKind.Utc), Assert.Single(Events(EVENT_TYPE.MONITOR_STATUS)).m_tEvent);

            // Once stopped, the same event reaches no client.
            m_Host.Stop();
            Client.ClearEvents();
            SendEvent(EVENT_TYPE.MONITOR_STATUS, 0, m_Camera.m_nUID, 0);
            Assert.Empty(Client.GetEvents());
        }
        #endregion

        #region Video-info replies
        [Fact]
        public void VideoInfoReplyWithNewProfileRepointsTheCameraSources()
        {
            StartWithCamera();

            // The first video's token changes from P1 to P2.
            Reply(REQ_TYPE.GET, SUB_REQ_TYPE.GET_VIDEO_INFO, new VideoGetInfo { m_nUID = m_Video1.m_nUID, m_strProfileToken = "P2", m_nCodecCount = 1 });

            Camera camera = StoredUnit<Camera>(m_Camera);
            // Every source had been on the first video; now live, record and record 2 move to the
            // second, live 2 and mobile to the tenth.
            Assert.Equal(new[] { m_Video2.m_nUID, m_Video10.m_nUID, m_Video2.m_nUID, m_Video2.m_nUID, m_Video10.m_nUID }, Sources(camera));
            Assert.Equal(VIDEO_SOURCE.SECOND_VIDEO, camera.m_LiveVideoSource);
            Assert.Equal(VIDEO_SOURCE.TENTH_VIDEO, camera.m_MobileVideoSource);
            Assert.Equal("P2", StoredUnit<Video>(m_Video1).m_VideoGetInfo.m_strProfileToken);
            // One LIVE_VIDEO_PROFILE_CHANGED event per moved source is not assumed; the test pins
            // the count at four.
            Assert.Equal(4, Events(EVENT_TYPE.LIVE_VIDEO_PROFILE_CHANGED).Count);
            // The video update is announced before the codec update.
            Assert.Equal(new[] { SUB_EVENT_TYPE.MSTR_UPDATED_VIDEO, SUB_EVENT_TYPE.MSTR_UPDATED_CODEC }, Events(EVENT_TYPE.MSTR_UPDATED_UNIT).Select(e => e.m_nSubCommand).ToArray());
            Assert.NotNull(m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.REQUEST_RELOADPROFILE, 0));
        }

        [Fact]
        public void FirstProfileReportOfEachVideoIsStoredWithoutRepointing()
        {
            StartWithCamera();
            // First moves the sources off the first video, then keeps that layout to compare
            // against.
            Reply(REQ_TYPE.GET, SUB_REQ_TYPE.GET_VIDEO_INFO, new VideoGetInfo { m_nUID = m_Video1.m_nUID, m_strProfileToken = "P2", m_nCodecCount = 1 });
            uint[] arrSources = Sources(StoredUnit<Camera>(m_Camera));
            Client.ClearEvents();

            // The second video was never updated after creation and the tenth kept its default
            // token, so these are their first reported profiles.
            Reply(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SET_VIDEO_INFO,
                new VideoGetInfo { m_nUID = m_Video2.m_nUID, m_strProfileToken = "Q2", m_nCodecCount = 1 },
                new VideoGetInfo { m_nUID = m_Video10.m_nUID, m_strProfileToken = "Q10", m_nCodecCount = 1 });

            Assert.Equal("Q2", StoredUnit<Video>(m_Video2).m_VideoGetInfo.m_strProfileToken);
            Assert.Equal("Q10", StoredUnit<Video>(m_Video10).m_VideoGetInfo.m_strProfileToken);
            // Storing a first profile leaves every source where it was.
            Assert.Equal(arrSources, Sources(StoredUnit<Camera>(m_Camera)));
            Assert.Empty(Events(EVENT_TYPE.LIVE_VIDEO_PROFILE_CHANGED));
            // One codec update per reported video.
            Assert.Equal(2, Events(EVENT_TYPE.MSTR_UPDATED_UNIT).Count(e => e.m_nSubCommand == SUB_EVENT_TYPE.MSTR_UPDATED_CODEC));
        }

        [Fact]
        public void VideoInfoReplyMovingOnlyRecordSource2StoresAndAnnouncesTheCamera()
        {
            StartWithCamera(() =>
            {
                // Record source 2 starts on the tenth video with a stored token, so the reply
                // below is a change and not a first report.
                m_Camera.m_nRecordVideoSource2UID = m_Video10.m_nUID;
                m_Video10.m_VideoGetInfo.m_strProfileToken = "Q10";
            });

            // The tenth video's token changes from Q10 to Q11.
            Reply(REQ_TYPE.GET, SUB_REQ_TYPE.GET_VIDEO_INFO, new VideoGetInfo { m_nUID = m_Video10.m_nUID, m_strProfileToken = "Q11", m_nCodecCount = 1 });

            Camera camera = StoredUnit<Camera>(m_Camera);
            // Only record source 2 moves, to the second video; the other four stay on the first.
            Assert.Equal(new[] { m_Video1.m_nUID, m_Video1.m_nUID, m_Video1.m_nUID, m_Video2.m_nUID, m_Video1.m_nUID }, Sources(camera));
            Assert.Equal(VIDEO_SOURCE.SECOND_VIDEO, camera.m_RecordVideoSource2);
            // The camera, not the video, is announced as MSTR_UPDATED_VIDEO.
            Assert.Equal(m_Camera.m_nUID, ((Unit)Assert.Single(Events(EVENT_TYPE.MSTR_UPDATED_UNIT), e => e.m_nSubCommand == SUB_EVENT_TYPE.MSTR_UPDATED_VIDEO).m_lstData[0]).m_nUID);
            Assert.NotNull(m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.REQUEST_RELOADPROFILE, 0));
        }

        [Fact]
        public void ConnectReplyWithTheRecordSource2VideoEnabledRepointsAndStoresIt()
        {
            // Record source 2 is on the tenth video, whose token stays at its default.
            StartWithCamera(() => m_Camera.m_nRecordVideoSource2UID = m_Video10.m_nUID);
            BaseObj[] family = Family();
            ((Unit)family[4]).m_nStatus = (int)UNIT_STATUS.ENABLE;

            Reply(REQ_TYPE.CONNECT_DEVICE, SUB_REQ_TYPE.DEFAULT_SUB_REQ, family);

            Camera camera = StoredUnit<Camera>(m_Camera);
            // After the connect reply, record source 2 is on the second video and the other
            // sources are unchanged.
            Assert.Equal(new[] { m_Video1.m_nUID, m_Video1.m_nUID, m_Video1.m_nUID, m_Video2.m_nUID, m_Video1.m_nUID }, Sources(camera));
        }

        [Fact]
        public void VideoInfoForUnknownVideoChangesNothing()
        {
            StartWithCamera();

            // 999 matches no video, so nothing is stored or sent.
            Reply(REQ_TYPE.GET, SUB_REQ_TYPE.GET_VIDEO_INFO, new VideoGetInfo { m_nUID = 999, m_strProfileToken = "P2", m_nCodecCount = 1 });

            Assert.Empty(Client.GetEvents());
            Assert.Equal("P1", StoredUnit<Video>(m_Video1).m_VideoGetInfo.m_strProfileToken);
        }

        [Fact]
        public void VideoInfoUpdateEventRepointsTheCameraSourcesAndIsNotForwarded()
        {
            StartWithCamera();

            // Same token change as the GET_VIDEO_INFO reply, but delivered as an UPDATE_OBJECT
            // event with the VIDEO_INFO_UPDATE subcommand.
            SendEvent(EVENT_TYPE.UPDATE_OBJECT, SUB_EVENT_TYPE.VIDEO_INFO_UPDATE, 0, 0, new VideoGetInfo { m_nUID = m_Video1.m_nUID, m_strProfileToken = "P2", m_nCodecCount = 1 });

            // Live source moves to the second video, as with the reply.
            Assert.Equal(m_Video2.m_nUID, StoredUnit<Camera>(m_Camera).m_nLiveVideoSourceUID);
            Assert.Equal("P2", StoredUnit<Video>(m_Video1).m_VideoGetInfo.m_strProfileToken);
            Assert.Empty(Events(EVENT_TYPE.UPDATE_OBJECT));
        }

        [Fact]
        public void SetCameraReplyReplacesListedCameraAndVideoKeepingTheRecordStatus()
        {
            StartWithCamera();
            // Continuous recording is started first, so the stored camera holds RECORD_CONT before
            // the reply replaces it.
            SendEvent(EVENT_TYPE.RECORD_START, 0, m_Camera.m_nUID, (int)RECORD_TYPE.CONTI);
            Client.ClearEvents();
            Camera camera = m_Camera.Copy();
            camera.m_strName = "cam-new";
            Video video = m_Video1.Copy();
            video.m_strName = "v1-new";

            // A camera the master does not hold is not taken.
            Reply(REQ_TYPE.UPDATE, SUB_REQ_TYPE.SET_CAMERA, camera, video, new Camera { m_nUID = 4343, m_strName = "ghost" });

            Camera stored = StoredUnit<Camera>(m_Camera);
            Assert.Equal("cam-new", stored.m_strName);
            // The record bit set by the start event survives the replacement.
            Assert.Equal((int)UNIT_STATUS.RECORD_CONT, stored.m_nStatus & (int)UNIT_STATUS.RECORD_CONT);
            Assert.Equal("v1-new", StoredUnit<Video>(m_Video1).m_strName);
            // Clients get one EVT_UPDATE_DEVICE listing only the camera and video the master
            // holds; the unit with UID 4343 is absent.
            Assert.Equal(new[] { m_Camera.m_nUID, m_Video1.m_nUID }, UIDs(Assert.Single(Events(EVENT_TYPE.EVT_UPDATE_DEVICE))));
        }
        #endregion
    }
}
