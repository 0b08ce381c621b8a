/*
 * Exercises how the service handles connecting and disconnecting storages and devices, finding and
 * installing devices, power and storage-service restarts, pass-through requests and network disks.
 * Every test runs against the host from HostTest. It seeds the database through m_DBMan and sends
 * client requests through Client. It then checks two things: what reaches the remote side,
 * recorded by m_RemoteMan, and what comes back as replies and events. Most tests use RestartWith,
 * which starts the service, stops it, writes fixture units, and restarts it. The service therefore
 * loads the fixtures on a warm boot. Afterwards the start's own traffic is cleared, so assertions
 * see only the test's requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommonLib;
using CommonLib.Units;
using Xunit;

namespace DllMstrSysMan.Tests
{
    /// <summary>
    /// Connect / disconnect, find and install devices, restart device power and storage
    /// service, pass-through and network disk connect.
    /// </summary>
    public class ConnectTests : HostTest
    {
        #region Helpers
        /// <summary>A device with one activated camera, written to the database while the service is stopped.</summary>
        private Device InsertDevice(int nIndex, int nStatus)
        {
            // Each device gets its own port, 8000 + nIndex, so D1 uses 8001 and D2 uses 8002; all
            // sit under the local storage and share the given status.
            Device device = new Device { m_strName = "D" + nIndex, m_strAddress = "127.0.0.1", m_nDevicePort = 8000 + nIndex, m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID, m_nStatus = nStatus };
            // The camera below reads device.m_nUID after this request, so the device must be
            // created before the camera is built.
            m_Host.m_DBMan.Request(new RequestDBObj { m_nQryMode = QUERY_MODE.CREATE_DEVICE, m_qryObj = device });
            // Cameras are matched by OID when a device connects.
            Camera camera = new Camera { m_strName = device.m_strName + "-1", m_nParentPID = device.m_nUID, m_bActivated = 1, m_nActivationIndex = nIndex, m_nStatus = nStatus };
            // The first OID byte is the device index, so D1's camera carries 1 and D2's carries 2,
            // keeping the two cameras distinguishable.
            camera.m_byteOID[0] = (byte)nIndex;
            m_Host.m_DBMan.Request(new RequestDBObj { m_nQryMode = QUERY_MODE.CREATE_CAMERA, m_qryObj = camera });
            return device;
        }

        /// <summary>
        /// The first start creates the master and the local storage; fill then writes to the
        /// database and the service starts again (warm boot), with the admin logged in.
        /// </summary>
        private void RestartWith(Action fill)
        {
            // The first start creates the master and local storage records that fill's units are
            // parented to.
            Start();
            // Stopping before fill means the written units are only picked up by the next start's
            // load, not by live handling.
            m_Host.Stop();
            fill();
            // Events raised by the first start would otherwise satisfy later WaitForEvent calls.
            Client.ClearEvents();
            StartAndLogin();
        }

        /// <summary>
        /// Returns the devices in index order, so [0] is D1 and [1] is D2. The list is filled
        /// inside the callback, which runs during RestartWith, before the second start.
        /// </summary>
        private List<Device> StartWithDevices(int nCount, int nStatus = 0)
        {
            List<Device> lstDevice = new List<Device>();
            RestartWith(() =>
            {
                for (int i = 1; i <= nCount; i++)
                {
                    lstDevice.Add(InsertDevice(i, nStatus));
                }
            });
            return lstDevice;
        }

        private void StartAndLogin()
        {
            Start();
            // A failed login here stops the test before any connect is tried.
            Assert.Equal(RES_CODE.SUCCESS, Login().m_nResCode);
            // The start's own connects (and their device reconnects) are answered first.
            Assert.True(m_Host.m_RemoteMan.WaitForReplies(TIMEOUT_MS));
            // Requests recorded during the start are dropped, so WaitForRemote and GetRequests
            // only see what the test itself causes.
            m_Host.m_RemoteMan.ClearRequests();
            Client.ClearEvents();
        }

        private RequestObj SendAndWait(REQ_TYPE nCommand, params BaseObj[] data)
        {
            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = nCommand;
            reqObj.m_lstData.AddRange(data);
            // Blocks up to TIMEOUT_MS and returns whatever reply Client matched to this request,
            // which may be a different command than the one sent.
            return Client.Send(reqObj, TIMEOUT_MS);
        }

        /// <summary>Sends without waiting for a reply; returns the request, which the system answers in place.</summary>
        private RequestObj SendNoWait(REQ_TYPE nCommand, params BaseObj[] data)
        {
            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = nCommand;
            reqObj.m_lstData.AddRange(data);
            // A zero timeout returns at once; callers read m_nResCode or Client.m_nLastResult from
            // the returned request.
            Client.Send(reqObj, 0);
            return reqObj;
        }

        private RequestObj WaitForRemote(REQ_TYPE nCommand)
        {
            // Waits for the first recorded request with this command; the NotNull assert makes a
            // missing request fail here, not as a null dereference later.
            RequestObj reqObj = m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == nCommand, TIMEOUT_MS);
            Assert.NotNull(reqObj);
            return reqObj;
        }

        private void AssertFamily(RequestObj reqObj, Device device)
        {
            // Exactly two items are expected, the device first and then its one camera, matching
            // what InsertDevice creates.
            Assert.Equal(2, reqObj.m_lstData.Count);
            Assert.Equal(device.m_nUID, ((Unit)reqObj.m_lstData[0]).m_nUID);
            Assert.Equal(device.m_nUID, Assert.IsType<Camera>(reqObj.m_lstData[1]).m_nParentPID);
        }
        #endregion

        #region Connect and disconnect
        [Fact]
        public void ConnectStorageConnectsItAndReconnectsItsDevices()
        {
            // Both devices are inserted with status 0 and an activated camera.
            List<Device> lstDevice = StartWithDevices(2);

            // No reply comes: the CONNECT_STORAGE event is the answer.
            SendNoWait(REQ_TYPE.CONNECT_STORAGE);

            EventObj eventObj = Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.CONNECT_STORAGE, TIMEOUT_MS);
            Assert.NotNull(eventObj);
            // The event's first unit is the storage that was connected.
            Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, ((Unit)eventObj.m_lstData[0]).m_nUID);
            // Both devices have an activated camera, so both are reconnected, each with its camera.
            foreach (Device device in lstDevice)
            {
                // Each reconnect is matched by the device's UID, so the test does not depend on
                // the order in which devices are reconnected.
                RequestObj reqObj = m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.SYS_CONNECT_DEV && ((Unit)r.m_lstData[0]).m_nUID == device.m_nUID, TIMEOUT_MS);
                Assert.NotNull(reqObj);
                AssertFamily(reqObj, device);
            }
        }

        [Fact]
        public void ConnectStorageKeepsEachRegisteredDevicesOwnUnits()
        {
            // This test uses no fixtures; the devices are added live through the client while the
            // service runs.
            StartAndLogin();
            // Registered through the storage, which answers each device with its own units.
            for (int i = 1; i <= 2; i++)
            {
                // Each device gets a distinct address and MAC by the trailing digit i, so the two
                // registrations are separate units.
                Device device = new Device { m_strName = "D" + i, m_strDisplayName = "D" + i, m_strModelName = "IPCAM", m_strAddress = "127.0.0.1" + i, m_nDevicePort = 80, m_nAddressType = 1, m_strMACAddress = "00:00:00:00:00:3" + i, m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID };
                Assert.Equal(RES_CODE.SUCCESS, Send(REQ_TYPE.CREATE, SUB_REQ_TYPE.ADD_DEVICE, device).m_nResCode);
            }

            SendNoWait(REQ_TYPE.CONNECT_STORAGE);
            // Waiting for D2's connect and then for all replies ensures both devices' answers have
            // been applied before the tree is read.
            Assert.NotNull(m_Host.m_RemoteMan.WaitForRequest(r => r.m_nCommand == REQ_TYPE.SYS_CONNECT_DEV && ((Unit)r.m_lstData[0]).m_strName == "D2", TIMEOUT_MS));
            Assert.True(m_Host.m_RemoteMan.WaitForReplies(TIMEOUT_MS));

            List<BaseObj> lstTree = Send(REQ_TYPE.GET, SUB_REQ_TYPE.GET_LIST_TREE).m_lstData;
            foreach (string strName in new[] { "D1", "D2" })
            {
                // Looks up each device by name, since its UID was assigned by the service.
                uint nDeviceUID = ((Unit)lstTree.Find(u => ((Unit)u).m_strName == strName)).m_nUID;
                List<BaseObj> lstChild = lstTree.FindAll(u => ((Unit)u).m_nParentPID == nDeviceUID);
                List<Camera> lstCamera = lstChild.OfType<Camera>().ToList();
                // Each device must own cameras named after itself, for example D2-1 and D2-2,
                // which shows one device's units were not merged into the other's.
                Assert.Equal(new[] { strName + "-1", strName + "-2" }, lstCamera.Select(c => c.m_strName).OrderBy(n => n));
                Assert.Single(lstChild.OfType<AlarmIn>());
                Assert.Single(lstChild.OfType<AlarmOut>());
                // Each camera must itself have exactly two children in the tree.
                Assert.All(lstCamera, c => Assert.Equal(2, lstTree.Count(u => ((Unit)u).m_nParentPID == c.m_nUID)));
            }
        }

        [Fact]
        public void ConnectDeviceSendsItsFamilyAndAnswersWithTheDataUpdate()
        {
            // The second device is used so the test does not only pass for the first unit in the
            // database.
            Device device = StartWithDevices(2)[1];

            RequestObj resObj = SendAndWait(REQ_TYPE.CONNECT_DEVICE, new Device { m_nUID = device.m_nUID });

            RequestObj reqObj = WaitForRemote(REQ_TYPE.CONNECT_DEVICE);
            // A client-initiated connect is forwarded as a manual connect, addressed to the
            // device's storage.
            Assert.Equal(SUB_REQ_TYPE.MANUAL_CONNECT, reqObj.m_nSubCommand);
            Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, reqObj.m_nStorageUID);
            AssertFamily(reqObj, device);
            // A zero timeout is enough because SendAndWait has already returned after the reply.
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.CONNECT_DEVICE, 0));
            // The storage's answer is handed on as a data-object update that carries the client's reply.
            Assert.NotNull(resObj);
            Assert.Equal(REQ_TYPE.DATA_UPDATE_OBJECT, resObj.m_nCommand);
            // The reply's m_nParam carries both status bits together; for example, the connecting
            // and used flags are OR-ed and compared as one uint.
            Assert.Equal((uint)(UNIT_STATUS.CONNECTION_ING | UNIT_STATUS.CONNECTION_USED), (uint)resObj.m_nParam);
            Assert.Equal(device.m_nUID, ((Unit)resObj.m_lstData[0]).m_nUID);
        }

        [Fact]
        public void ReconnectDeviceIsAnAutomaticConnect()
        {
            Device device = StartWithDevices(1)[0];

            // Same flow as CONNECT_DEVICE, but the forwarded request is marked as an automatic
            // reconnect.
            RequestObj resObj = SendAndWait(REQ_TYPE.RECONNECT_DEVICE, new Device { m_nUID = device.m_nUID });

            RequestObj reqObj = WaitForRemote(REQ_TYPE.RECONNECT_DEVICE);
            Assert.Equal(SUB_REQ_TYPE.AUTO_RECONNECT, reqObj.m_nSubCommand);
            AssertFamily(reqObj, device);
            Assert.NotNull(resObj);
            Assert.Equal(REQ_TYPE.DATA_UPDATE_OBJECT, resObj.m_nCommand);
        }

        [Fact]
        public void DisconnectDisablesTheUnitAndItsFamily()
        {
            Device device = StartWithDevices(2)[0];

            // The client sends only the UID; the service fills in the rest of the family from its
            // database.
            RequestObj resObj = SendAndWait(REQ_TYPE.DISCONNECT, new Device { m_nUID = device.m_nUID });

            Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, WaitForRemote(REQ_TYPE.DISCONNECT).m_nStorageUID);
            Assert.NotNull(resObj);
            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
            // The reply carries the device and its camera, as the forwarded request does.
            AssertFamily(resObj, device);
            // UID + 1 is this device's camera, created right after it, and both become DISABLE.
            Assert.Equal((int)UNIT_STATUS.DISABLE, m_Host.m_DBMan.GetUnit(device.m_nUID).m_nStatus);
            Assert.Equal((int)UNIT_STATUS.DISABLE, m_Host.m_DBMan.GetUnit(device.m_nUID + 1).m_nStatus);
            // UID + 2 is the second device, inserted next, which keeps status 0 and shows the
            // disconnect touches only this family.
            Assert.Equal(0, m_Host.m_DBMan.GetUnit(device.m_nUID + 2).m_nStatus);
        }

        [Fact]
        public void DisconnectDeviceResetsItsFamilyAndTellsClients()
        {
            // Starting with CONNECTION_USED makes the reset to NONE observable.
            Device device = StartWithDevices(1, (int)UNIT_STATUS.CONNECTION_USED)[0];

            RequestObj resObj = SendAndWait(REQ_TYPE.DISCONNECT_DEVICE, new Device { m_nUID = device.m_nUID });

            Assert.Equal(SUB_REQ_TYPE.MANUAL_CONNECT, WaitForRemote(REQ_TYPE.DISCONNECT_DEVICE).m_nSubCommand);
            Assert.NotNull(resObj);
            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
            EventObj eventObj = Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.DEVICE_STATUS_UPDATE, TIMEOUT_MS);
            Assert.NotNull(eventObj);
            // The status event carries the device and its camera, both reset to NONE.
            Assert.Equal(2, eventObj.m_lstData.Count);
            Assert.All(eventObj.m_lstData, u => Assert.Equal((int)UNIT_STATUS.NONE, ((Unit)u).m_nStatus));
        }

        [Fact]
        public void DisconnectDeviceAfterRegisterSendsItOutOfBandToItsStorage()
        {
            Device device = StartWithDevices(2)[1];

            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = REQ_TYPE.DISCONNECT_DEVICE_AFTER_REGISTER;
            // This command takes the device UID in m_nParam rather than in the data list.
            reqObj.m_nParam = (int)device.m_nUID;
            Client.Send(reqObj, 0);

            // A zero last result shows the send was accepted; the effect is a SET_OUTOFBAND
            // request carrying only the device.
            Assert.Equal(0, Client.m_nLastResult);
            RequestObj outObj = WaitForRemote(REQ_TYPE.SET_OUTOFBAND);
            Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, outObj.m_nStorageUID);
            Assert.Equal(device.m_nUID, Assert.IsType<Device>(Assert.Single(outObj.m_lstData)).m_nUID);
        }

        [Fact]
        public void ConnectDeviceRefusedByTheStorageResetsTheFamily()
        {
            Device device = StartWithDevices(1, (int)UNIT_STATUS.CONNECTION_USED)[0];
            // With auto-reply off, the storage answer is given by the test, so a refusal can be
            // injected.
            m_Host.m_RemoteMan.m_bAutoReply = false;

            RequestObj reqObj = SendNoWait(REQ_TYPE.CONNECT_DEVICE, new Device { m_nUID = device.m_nUID });
            m_Host.m_RemoteMan.Reply(WaitForRemote(REQ_TYPE.CONNECT_DEVICE).Copy(), RES_CODE.CONNECT_FAIL);

            // The failed reply is found among the responses recorded for the original sequence ID.
            RequestObj resObj = Client.GetResponses(reqObj.m_nSeqID).Find(r => r.m_nCommand == REQ_TYPE.CONNECT_DEVICE);
            Assert.NotNull(resObj);
            Assert.Equal(RES_CODE.CONNECT_FAIL, resObj.m_nResCode);
            // The refusal resets the family's status to NONE and tells clients, as a manual
            // disconnect does.
            EventObj eventObj = Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.DEVICE_STATUS_UPDATE, 0);
            Assert.NotNull(eventObj);
            Assert.All(eventObj.m_lstData, u => Assert.Equal((int)UNIT_STATUS.NONE, ((Unit)u).m_nStatus));
        }

        [Fact]
        public void ConnectReplyForANewDeviceWithoutUIDCreatesIt()
        {
            StartAndLogin();

            // A connect reply with no matching request and a device without UID is treated as a
            // new device.
            RequestObj resObj = new RequestObj { m_nCommand = REQ_TYPE.CONNECT_DEVICE };
            resObj.m_lstData.Add(new Device { m_strName = "NEW", m_strAddress = "127.0.0.1", m_nDevicePort = 8001, m_nParentPID = DEF_NETWORK.LOCAL_STORAGE_UID });
            m_Host.m_RemoteMan.Reply(resObj, RES_CODE.SUCCESS);

            Unit created = m_Host.m_DBMan.GetUnits().Find(u => u.m_strName == "NEW");
            Assert.NotNull(created);
            // A nonzero UID shows the service assigned one when it created the unit.
            Assert.NotEqual(0u, created.m_nUID);
            Assert.NotNull(Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.CREATE_UNIT, 0));
        }

        [Fact]
        public void ConnectDisabledDeviceAddsItsFamilyToTheDataSystemInstead()
        {
            // A device stored as DEVICE_DISABLE takes the data-system path instead of a connect.
            Device device = StartWithDevices(1, (int)UNIT_STATUS.DEVICE_DISABLE)[0];

            SendNoWait(REQ_TYPE.CONNECT_DEVICE, new Device { m_nUID = device.m_nUID });

            RequestObj reqObj = WaitForRemote(REQ_TYPE.DATA_ADD_OBJECT);
            // The disabled status is passed to the data system in m_nParam.
            Assert.Equal((int)UNIT_STATUS.DEVICE_DISABLE, (int)reqObj.m_nParam);
            AssertFamily(reqObj, device);
            Assert.DoesNotContain(m_Host.m_RemoteMan.GetRequests(), r => r.m_nCommand == REQ_TYPE.CONNECT_DEVICE);
        }

        [Fact]
        public void ConnectStorageRefusedDisconnectsTheStorage()
        {
            StartAndLogin();
            m_Host.m_RemoteMan.m_bAutoReply = false;

            SendNoWait(REQ_TYPE.CONNECT_STORAGE);
            RequestObj resObj = WaitForRemote(REQ_TYPE.CONNECT_STORAGE).Copy();
            // The sub command marks this reply as the storage's answer to its own connect.
            resObj.m_nSubCommand = SUB_REQ_TYPE.STORAGE_CONNECT;
            m_Host.m_RemoteMan.Reply(resObj, RES_CODE.NOT_CONNECTED);

            // Only the DISABLE bit is checked, so other status bits set by the refusal do not
            // matter.
            Assert.Equal((int)UNIT_STATUS.DISABLE, m_Host.m_DBMan.GetUnit(DEF_NETWORK.LOCAL_STORAGE_UID).m_nStatus & (int)UNIT_STATUS.DISABLE);
            // With the storage disconnected, a fresh login is refused as not connected to the
            // remote side.
            Assert.Equal(RES_CODE.ERR_NOT_CONNECTED_REMOTE, Login().m_nResCode);
        }

        /// <summary>A unit the system doesn't know is refused and nothing goes to the storage.</summary>
        [Fact]
        public void UnknownUnitIsRefusedWithoutRequestToStorage()
        {
            StartWithDevices(1);
            // 999 is not inserted; only D1 (UID from the database) and its camera exist.
            Device unknown = new Device { m_nUID = 999 };

            // Each command reports the unknown unit with its own result code.
            Assert.Equal(RES_CODE.RES_CODE_UNIT_NOT_FOUND, SendNoWait(REQ_TYPE.CONNECT_DEVICE, unknown).m_nResCode);
            Assert.Equal(RES_CODE.NO_SRC_VALUE, SendNoWait(REQ_TYPE.DISCONNECT, unknown).m_nResCode);
            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = REQ_TYPE.DISCONNECT_DEVICE_AFTER_REGISTER;
            reqObj.m_nParam = 999;
            Client.Send(reqObj, 0);
            // Here the refusal shows in the send result, since this command's UID travels in
            // m_nParam.
            Assert.NotEqual(0, Client.m_nLastResult);
            // The power restart always reports success; its result code tells the refusal.
            Assert.Equal(RES_CODE.NVR_ERR_NOT_REGISTERED_UNIT, SendNoWait(REQ_TYPE.RESTART_DEVICE_POWER, unknown).m_nResCode);

            // None of the four refusals produced any request to the storage.
            Assert.Empty(m_Host.m_RemoteMan.GetRequests());
        }
        #endregion

        #region Find and install devices
        [Fact]
        public void AutoScanDeviceAsksEveryStorageToScan()
        {
            StartAndLogin();
            // Only the address is set; it is the scan condition passed on to each storage.
            Device condition = new Device { m_strAddress = "127.0.0.1" };

            RequestObj resObj = SendAndWait(REQ_TYPE.AUTO_SCAN_DEVICE, condition);

            Assert.Equal(0, Client.m_nLastResult);
            // The client gets an immediate synchronous answer; the scan itself goes out separately
            // as REMOTE_AUTOSCAN_DEVICE.
            Assert.True(resObj.m_bSyncResponse);
            RequestObj reqObj = WaitForRemote(REQ_TYPE.REMOTE_AUTOSCAN_DEVICE);
            Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, reqObj.m_nStorageUID);
            Assert.Equal(condition.m_strAddress, Assert.IsType<Device>(Assert.Single(reqObj.m_lstData)).m_strAddress);
        }

        [Fact]
        public void IpInstallDeviceGoesToTheLocalStorageAndItsReplyBack()
        {
            StartAndLogin();

            RequestObj resObj = SendAndWait(REQ_TYPE.IP_INSTALL_DEVICE, new Device { m_strAddress = "127.0.0.1" });

            // The install goes to the local storage, and the storage's reply reaches the client
            // under the same command.
            Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, WaitForRemote(REQ_TYPE.IP_INSTALL_DEVICE).m_nStorageUID);
            Assert.NotNull(resObj);
            Assert.Equal(REQ_TYPE.IP_INSTALL_DEVICE, resObj.m_nCommand);
            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
        }
        #endregion

        #region Restart device power, restart storage service
        [Fact]
        public void RestartDevicePowerGoesToTheDevicesStorage()
        {
            Device device = StartWithDevices(2)[1];

            RequestObj resObj = SendAndWait(REQ_TYPE.RESTART_DEVICE_POWER, new Device { m_nUID = device.m_nUID });

            RequestObj reqObj = WaitForRemote(REQ_TYPE.RESTART_DEVICE_POWER);
            Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, reqObj.m_nStorageUID);
            // The forwarded request carries the full device looked up from the database, so its
            // name is present although the client sent only the UID.
            Assert.Equal(device.m_strName, ((Device)Assert.Single(reqObj.m_lstData)).m_strName);
            Assert.NotNull(resObj);
            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
        }

        [Fact]
        public void StorageServiceRestartGoesToTheLocalStorage()
        {
            StartAndLogin();

            // The restart goes to the local storage, and its answer reaches the client as SUCCESS.
            RequestObj resObj = Send(REQ_TYPE.STORAGE_SERVICE_RESTART, SUB_REQ_TYPE.DEFAULT_SUB_REQ);

            Assert.Equal(DEF_NETWORK.LOCAL_STORAGE_UID, WaitForRemote(REQ_TYPE.STORAGE_SERVICE_RESTART).m_nStorageUID);
            Assert.NotNull(resObj);
            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
        }

        [Fact]
        public void StorageServiceRestartAnsweredDisconnectedClearsTheStorageStatus()
        {
            StartAndLogin();
            // Auto-reply is turned off so the test can answer the restart with
            // STORAGE_DISCONNECTED.
            m_Host.m_RemoteMan.m_bAutoReply = false;

            SendNoWait(REQ_TYPE.STORAGE_SERVICE_RESTART);
            m_Host.m_RemoteMan.Reply(WaitForRemote(REQ_TYPE.STORAGE_SERVICE_RESTART).Copy(), RES_CODE.STORAGE_DISCONNECTED);

            // The disconnected answer becomes a setting-update event whose storage unit has status
            // NONE.
            EventObj eventObj = Client.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.RESPONSE_UPDATE_SETTING && ((Unit)e.m_lstData[0]).m_nUID == DEF_NETWORK.LOCAL_STORAGE_UID, 0);
            Assert.NotNull(eventObj);
            Assert.Equal((int)UNIT_STATUS.NONE, ((Unit)eventObj.m_lstData[0]).m_nStatus);
        }
        #endregion

        #region Pass-through, network disk
        [Fact]
        public void RemotingPassesTheRequestThroughAndTheReplyBack()
        {
            StartAndLogin();

            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = REQ_TYPE.REMOTING;
            reqObj.m_nSubCommand = SUB_REQ_TYPE.STOR_DISK;
            // REMOTING names its target storage explicitly in m_nStorageUID.
            reqObj.m_nStorageUID = DEF_NETWORK.LOCAL_STORAGE_UID;
            RequestObj resObj = Client.Send(reqObj, TIMEOUT_MS);

            // The sub command passes through unchanged, and the storage's reply returns as a
            // REMOTING reply.
            Assert.Equal(SUB_REQ_TYPE.STOR_DISK, WaitForRemote(REQ_TYPE.REMOTING).m_nSubCommand);
            Assert.NotNull(resObj);
            Assert.Equal(REQ_TYPE.REMOTING, resObj.m_nCommand);
            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
        }

        [Fact]
        public void ConnectNetworkDiskTakesTheFirstFreeDriveLetter()
        {
            RestartWith(() =>
            {
                // The storage record is copied and updated while the service is stopped, so the
                // next start sees D: and E: in use.
                StorageServer storage = ((StorageServer)m_Host.m_DBMan.GetUnit(DEF_NETWORK.LOCAL_STORAGE_UID)).Copy();
                storage.m_lstDiskInfo.Add(new DiskInfo { m_strName = "E:", m_nDiskStatus = DISK_STATUS.IN_USE });
                storage.m_lstDiskInfo.Add(new DiskInfo { m_strName = "D:", m_nDiskStatus = DISK_STATUS.IN_USE });
                m_Host.m_DBMan.Request(new RequestDBObj { m_nQryMode = QUERY_MODE.UPDATE_SERVER, m_qryObj = storage });
            });

            // The client asks for Z:, but with D: and E: taken the disk sent to the storage gets
            // F:, while its NAS path is kept.
            RequestObj resObj = SendAndWait(REQ_TYPE.CONNECT_NETWORK_DISK, new NetworkDiskInfo { m_strName = "Z:", nas_path = "//nas/rec" });
            Assert.Equal(RES_CODE.SUCCESS, resObj.m_nResCode);
            NetworkDiskInfo disk = Assert.IsType<NetworkDiskInfo>(Assert.Single(WaitForRemote(REQ_TYPE.CONNECT_NETWORK_DISK).m_lstData));
            Assert.Equal("F:", disk.m_strName);
            Assert.Equal("//nas/rec", disk.nas_path);

            // Not a network disk: refused before anything is sent.
            m_Host.m_RemoteMan.ClearRequests();
            // A plain DiskInfo is not a NetworkDiskInfo and is refused with ERROR_PROCESS.
            SendNoWait(REQ_TYPE.CONNECT_NETWORK_DISK, new DiskInfo());
            Assert.Equal((int)RET_TYPE.ERROR_PROCESS, Client.m_nLastResult);
            Assert.Empty(m_Host.m_RemoteMan.GetRequests());
        }
        #endregion
    }
}
