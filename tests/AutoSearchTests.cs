using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using Host;
using Xunit;

namespace DllMstrSysMan.Tests
{
    /// <summary>The auto-search answer to a discovery datagram.</summary>
    public class AutoSearchTests : HostTest
    {
        [Fact]
        public void DiscoveryDatagramBringsBackThisServersAddress()
        {
            // The NIC info file names each NIC by its MAC, then its IP; no NIC of this machine has that MAC.
            System.IO.File.WriteAllLines(MSLib.MSInfo.MSInfoManager.NICInfoPath, new[] { "001EC947DBBA|127.0.0.1|127.0.0.1|Test Adapter|0|3|1|0|1000|100|100|3|1" });
            Start();
            List<string> lstAddress = new List<string>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation info in nic.GetIPProperties().UnicastAddresses)
                {
                    lstAddress.Add(info.Address.ToString());
                }
            }
            MasterServer master = (MasterServer)m_Host.m_DBMan.GetUnit(8);

            // Two scans in a row: each one is answered.
            for (int i = 0; i < 2; i++)
            {
                List<DataPacketEx> lstPacket = Discover(TIMEOUT_MS);

                Assert.NotEmpty(lstPacket);
                foreach (DataPacketEx packet in lstPacket)
                {
                    Assert.Equal(RemoteManager.DEFAULT_STORAGE_NAME, Text(packet.m_abytName));
                    Assert.Equal(NVRUtil.GetModelName(), Text(packet.m_abytModel));
                    Assert.Equal(master.m_NetworkInfo.m_nMasterControlPort, packet.m_nPort);
                    Assert.Contains(Text(packet.m_abytIPAddress), lstAddress);
                    Assert.Equal("00:1E:C9:47:DB:BA", Text(packet.m_abytMacAddress));
                }
            }
        }

        [Fact]
        public void MasterWithAKnownNicIsAnsweredWithThatNicOnly()
        {
            m_Host.m_RemoteMan.m_bAutoReply = false;
            Assert.Equal(0, m_Host.Start());
            RequestObj resObj = m_Host.m_RemoteMan.WaitForRequest(r => r.m_nSubCommand == SUB_REQ_TYPE.REGISTER_STORAGE, TIMEOUT_MS).Copy();
            // The local storage answers with its NIC; the master takes it as its first NIC.
            ((StorageServer)resObj.m_lstData[0]).m_NetworkInfo.m_lstNicInfo[0] = new NicInfo { m_strMACAddress = "02:00:00:00:00:01", m_strIPAddress = "127.0.0.1", m_strNIC = "lo" };
            m_Host.m_RemoteMan.Reply(resObj, RES_CODE.SUCCESS);

            // A datagram sent again before the first answer came is answered again: one NIC, however many answers.
            List<DataPacketEx> lstPacket = Discover(TIMEOUT_MS);
            Assert.Single(lstPacket.Select(p => Text(p.m_abytMacAddress) + " " + Text(p.m_abytIPAddress)).Distinct());
            DataPacketEx packet = lstPacket[0];

            Assert.Equal("02:00:00:00:00:01", Text(packet.m_abytMacAddress));
            Assert.Equal("127.0.0.1", Text(packet.m_abytIPAddress));
        }

        [Fact]
        public void NoAnswerAfterStop()
        {
            Start();
            Assert.NotEmpty(Discover(TIMEOUT_MS));
            int nCount = CountDebugLogLines("AutoSearchServer");

            m_Host.Stop();

            Assert.Empty(Discover(1000));
            // The closed socket ends the receive loop with nothing logged.
            Assert.Equal(nCount, CountDebugLogLines("AutoSearchServer"));
        }

        #region Helpers
        /// <summary>
        /// Sends a datagram from 127.0.0.1 and returns the answers got on 127.0.0.1: those that come
        /// together, the first within nTimeoutMs. Until then the datagram is sent again every 250 ms:
        /// another process's listener on the same port may have taken it.
        /// </summary>
        private static List<DataPacketEx> Discover(int nTimeoutMs)
        {
            List<DataPacketEx> lstPacket = new List<DataPacketEx>();
            IPEndPoint server = new IPEndPoint(IPAddress.Loopback, AUTOSCAN.CLIENT_TO_MASTER);
            DateTime tEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
            using (UdpClient rx = new UdpClient(new IPEndPoint(IPAddress.Loopback, AUTOSCAN.MASTER_TO_CLIENT)))
            using (UdpClient tx = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                rx.Client.ReceiveTimeout = 250;
                tx.Send(new byte[] { 0x01 }, 1, server);
                while (true)
                {
                    byte[] abytPacket;
                    try
                    {
                        IPEndPoint from = null;
                        abytPacket = rx.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        if (lstPacket.Count > 0 || DateTime.Now >= tEnd)
                        {
                            break;
                        }
                        tx.Send(new byte[] { 0x01 }, 1, server);
                        continue;
                    }

                    Assert.Equal(Marshal.SizeOf(typeof(DataPacketEx)), abytPacket.Length);
                    DataPacketEx packet = new DataPacketEx();
                    GCHandle handle = GCHandle.Alloc(abytPacket, GCHandleType.Pinned);
                    Marshal.PtrToStructure(handle.AddrOfPinnedObject(), packet);
                    handle.Free();
                    lstPacket.Add(packet);
                }
            }
            return lstPacket;
        }

        private static string Text(byte[] abytField)
        {
            return Encoding.Default.GetString(abytField).TrimEnd('\0');
        }
        #endregion
    }
}
