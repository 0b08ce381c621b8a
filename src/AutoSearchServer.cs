/*
 * Answers network discovery scans over UDP. DoWork binds a receive socket on the CLIENT_TO_MASTER
 * port and posts an asynchronous receive. Each datagram that arrives, whose content is never read,
 * makes ReceiveDataPacket call OnResponseOfScan with the sender's IP and then post the next
 * receive. OnResponseOfScan picks which local addresses and MACs to report by matching the
 * client's address prefix against local unicast addresses. SendSingleNICInfo packs model, unit
 * name, MAC, IP and ports into a DataPacketEx, marshals it to bytes and sends it from a
 * broadcast-enabled socket. SysCtrl must be set before the first datagram arrives, and RequestStop
 * closes both sockets to end the loop.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.IO;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;


using MSLib;
using MSLib.MSInfo;

namespace DllMstrSysMan
{
    /// <summary>
    /// Owns two UDP sockets. The receive socket takes scan requests; the send socket has broadcast
    /// enabled for replies. Both are created in the constructor and closed by RequestStop or by the
    /// finalizer.
    /// </summary>
    class AutoSearchServer
    {
        private const int DATA_PACKET_SIZE = 1024;
        private const byte SCAN = 0x01;

        /// <summary>
        /// OnResponseOfScan and SendSingleNICInfo both use this field. It has no getter and stays
        /// null until the SysCtrl setter runs, so a scan answered before that fails in
        /// ReceiveDataPacket's general catch.
        /// </summary>
        private SystemControl m_sysCtrl;

        private Socket m_RecvSock = null;
        private Socket m_SendSock = null;

        public SystemControl SysCtrl
        {
            set
            {
                m_sysCtrl = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AutoSearchServer()
        {
            m_RecvSock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // ReuseAddress lets the bind in DoWork succeed while another socket already holds the
            // same port.
            m_RecvSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

            m_SendSock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Sending to IPAddress.Broadcast needs this option set, or SendTo fails.
            m_SendSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
        }

        /// <summary>
        /// The finalizer closes both sockets even if RequestStop has already closed them.
        /// </summary>
        ~AutoSearchServer()
        {
            m_RecvSock.Close();
            m_SendSock.Close();
        }

        /// <summary>
        /// 쓰레드 결과 처리 함수
        /// </summary>
        public void DoWork()
        {
            // IPAddress.Any binds on every local IPv4 address. epRemote is only a placeholder that
            // the completed receive overwrites with the sender's endpoint.
            IPEndPoint iep = new IPEndPoint(IPAddress.Any, AUTOSCAN.CLIENT_TO_MASTER);
            EndPoint epRemote = iep;

            try
            {
                // If Bind or BeginReceiveFrom throws a SocketException, it is logged and no
                // receive is posted, so no scan gets answered.
                m_RecvSock.Bind(iep);
                byte[] byteData = new byte[DATA_PACKET_SIZE];
                // The buffer travels as the async state. The call returns at once, and
                // ReceiveDataPacket runs on another thread when a datagram arrives.
                m_RecvSock.BeginReceiveFrom(byteData, 0, DATA_PACKET_SIZE, SocketFlags.None, ref epRemote, new AsyncCallback(ReceiveDataPacket), byteData);
            }
            catch (SocketException se)
            {
                NVRUtil.OutputDebugString(2, this, se.ToString());

                // Only the abort case closes the receive socket here. Other socket errors are
                // logged and DoWork simply returns.
                if (se.SocketErrorCode == SocketError.OperationAborted && se.NativeErrorCode == 995)
                {
                    m_RecvSock.Close();
                    return;
                }
            }
        }

        /// <summary>
        /// 데이터를 읽고 처리한다.
        /// </summary>
        /// <param name="iar"></param>
        private void ReceiveDataPacket(IAsyncResult iar)
        {
            byte[] byteData = (byte[])iar.AsyncState;

            // A fresh endpoint object receives the sender's address from EndReceiveFrom.
            IPEndPoint iep = new IPEndPoint(IPAddress.Any, AUTOSCAN.CLIENT_TO_MASTER);
            EndPoint epRemote = iep;

            try
            {
                // Completes the pending receive and writes the sender into epRemote. The byte
                // count and the data are ignored, so any datagram on this port counts as a scan
                // request.
                m_RecvSock.EndReceiveFrom(iar, ref epRemote);

                string clientIP = ((IPEndPoint)epRemote).Address.ToString();           
               
                // Failures inside its try block are logged there. The lines before that try (reply
                // address, master server lookup) can still throw, and that lands in the general
                // catch below.
                OnResponseOfScan(clientIP);

                // only one client
                byteData = new byte[DATA_PACKET_SIZE];
                // The next receive is posted only after the reply is sent, so requests are handled
                // one at a time. After any other error than the abort or the closed socket, the next
                // receive is posted too, so one bad datagram does not end the answering.
                m_RecvSock.BeginReceiveFrom(byteData, 0, DATA_PACKET_SIZE, SocketFlags.None, ref epRemote, new AsyncCallback(ReceiveDataPacket), byteData);
            }
            catch (SocketException se)
            {
                NVRUtil.OutputDebugString(2, this, se.ToString());

                if (se.SocketErrorCode == SocketError.OperationAborted && se.NativeErrorCode == 995)
                {
                    m_RecvSock.Close();
                    return;
                }
                ReceiveNextDataPacket();
            }
            catch (ObjectDisposedException)
            {
                // RequestStop closed the socket: the receive loop ends with nothing logged.
            }
            catch (Exception)
            {
                // Any non-socket failure, such as a bad reply address or a null SystemControl,
                // also reposts the receive, so answering goes on.
                ReceiveNextDataPacket();
            }
        }

        /// <summary>
        /// Posts the next receive after a failed one; a closed socket ends the receive loop.
        /// </summary>
        private void ReceiveNextDataPacket()
        {
            // Fresh buffer and endpoint are built because the failed call's ones are not in scope
            // here.
            byte[] byteData = new byte[DATA_PACKET_SIZE];
            EndPoint epRemote = new IPEndPoint(IPAddress.Any, AUTOSCAN.CLIENT_TO_MASTER);

            try
            {
                m_RecvSock.BeginReceiveFrom(byteData, 0, DATA_PACKET_SIZE, SocketFlags.None, ref epRemote, new AsyncCallback(ReceiveDataPacket), byteData);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure is logged. With no receive pending, the loop stops here.
                NVRUtil.OutputDebugString(2, this, ex.ToString());
            }
        }

        /// <summary>
        /// Chooses what to report. If the first stored NIC entry has a real MAC, that entry alone
        /// is sent. Otherwise local adapters sharing the client's first three octets are tried,
        /// then those sharing the first two, and if neither matches, every adapter is sent.
        /// </summary>
        private void OnResponseOfScan(string ip)
         {
            IPEndPoint iep = null;

             // Replies are broadcast on the master-to-client port rather than sent to the
             // requester's address, unless the settings name the reply address.
             string strReplyAddr = MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "AutoScanReplyAddress");
             iep = new IPEndPoint(strReplyAddr == "" ? IPAddress.Broadcast : IPAddress.Parse(strReplyAddr), AUTOSCAN.MASTER_TO_CLIENT);
            MasterServer _ms = m_sysCtrl.GetMasterServerFromObjlist();

            string strMacAddr = "";
            string strIPAddr = "";

            try
            {
                //Searching의 대상이 되는 서버의 ip가 위치한 Network Class를 찾고,
                //ip의 네트워크 Class와 동일한 NIC를 찾아서 네트워크 정보를 보낸다.
                NetworkInterface[] Interfaces = NetworkInterface.GetAllNetworkInterfaces();

                //Nic Num이 여러개인 경우에 Mac Address가 00:00:00:00:00:00으로 나오기 때문에...
                //조사해 본 바로는 Onboard가 2개인 서버인 경우에는 꽂은 순서대로  enumerate 되니까 이것을 사용하고
                //애드온 보드를 하나 인경우는 Onboard의 Mac Address가 생략되고 나옴..................

                List<string> lstMacAddress = GetMacAddressListFromNICInfo();
                
                // An all-zero MAC in the stored info triggers the search of live adapters below.
                // Any other value is sent as stored. An empty NIC list throws here and is logged
                // by the catch.
                if (_ms.m_NetworkInfo.m_lstNicInfo[0].m_strMACAddress == "00:00:00:00:00:00" )
                {
                    if (Interfaces != null && Interfaces.Length > 0)
                    {
                        bool bLocalHost = false;
                        foreach (NetworkInterface card in Interfaces)
                        {
                            if (card.OperationalStatus == OperationalStatus.Up)
                            {
                                
                                foreach (UnicastIPAddressInformation uipInfo in card.GetIPProperties().UnicastAddresses)
                                {
                                    // An adapter address without dots, such as an IPv6 one, gives
                                    // "" here and never equals an IPv4 client's prefix.
                                    string clientNetID = GetNetIDToThirdDot(ip);
                                    string nicNetID = GetNetIDToThirdDot(uipInfo.Address.ToString());

                                    if (clientNetID == nicNetID)
                                    {
                                        string strchkMAC = ConvertToMACAddressFormat(card.GetPhysicalAddress().ToString());

                                        // When the NIC info file lists MACs and this adapter's MAC
                                        // is not among them, the last listed MAC is reported
                                        // instead. The second pass below takes the first listed
                                        // one.
                                        if (lstMacAddress == null || lstMacAddress.Count == 0 || lstMacAddress.Contains(strchkMAC))
                                        {
                                            strMacAddr = strchkMAC;
                                        }
                                        else
                                        {
                                            strMacAddr = lstMacAddress[lstMacAddress.Count - 1];
                                        }

                                        strIPAddr = uipInfo.Address.ToString();                                        

                                        bLocalHost = true;

                                        SendSingleNICInfo(strMacAddr, strIPAddr, iep);
                                    }
                                }
                            }
                        }

                        //루프백으로 걸린 경우??
                        if (!bLocalHost)
                        {
                            string clientNetID = "";
                            string nicNetID = "";
                            bool bDefaultCheck = false;
                            foreach (NetworkInterface card in Interfaces)
                            {
                                if (card.OperationalStatus == OperationalStatus.Up)
                                {
                                    
                                    foreach (UnicastIPAddressInformation uipInfo in card.GetIPProperties().UnicastAddresses)
                                    {
                                        clientNetID = GetNetIDToSecondDot(ip);
                                        nicNetID = GetNetIDToSecondDot(uipInfo.Address.ToString());

                                        if (clientNetID == nicNetID)
                                        {
                                            string strchkMAC = ConvertToMACAddressFormat(card.GetPhysicalAddress().ToString());

                                            if (lstMacAddress == null || lstMacAddress.Count == 0 || lstMacAddress.Contains(strchkMAC))
                                            {
                                                strMacAddr = strchkMAC;
                                            }
                                            else
                                            {
                                                strMacAddr = lstMacAddress[0];
                                            }
                                            strIPAddr = uipInfo.Address.ToString();                                            
                                            
                                            bDefaultCheck = true;                                            

                                            //루프백이면 송신을 제외 시킨다..
                                            //ex) ifconfig 설정시 172.16.68.1/255.255.255.255 loop라는 이름으로 나온다..
                                            if (strIPAddr != "127.0.0.1")
                                            {
                                                SendSingleNICInfo(strMacAddr, strIPAddr, iep);
                                            }
                                        }
                                    }
                                }
                            }

                            // Neither pass found a matching address, so every up adapter is
                            // reported.
                            if (!bDefaultCheck)
                            {
                                SendAllNicInfo(Interfaces, iep);                               
                            }
                        }
                    }
                }
                else
                {
                    // The stored IP is sent with the stored MAC; live adapters are not consulted.
                    strMacAddr = _ms.m_NetworkInfo.m_lstNicInfo[0].m_strMACAddress;
                    strIPAddr = _ms.m_NetworkInfo.m_lstNicInfo[0].m_strIPAddress;

                    // NIC가 1개인 경우 해당 NIC 정보로만 전송한다..
                    SendSingleNICInfo(strMacAddr, strIPAddr, iep);
                }
            }
            catch (Exception ex)
            {
                NVRUtil.OutputDebugString(2, this, ex.ToString());
            }
        }

        /// <summary>
        /// 단일 NIC를 보낸다..
        /// </summary>
        /// <param name="strMacAddr"></param>
        /// <param name="strIPAddr"></param>
        /// <param name="iepSend"></param>
        private void SendSingleNICInfo(string strMacAddr, string strIPAddr, IPEndPoint iepSend)
        {            
            // Nothing is sent when the local storage unit is not found. The name and HTTP port
            // come from that unit, and the control port comes from the master server.
            try
            {
                DataPacketEx res = new DataPacketEx();

                //Port
                //config의 Port 설정 정보에 따라 Port를 설정
                StorageServer st = m_sysCtrl.GetUnitFromObjlist(CommonLib.DEF_NETWORK.LOCAL_STORAGE_UID) as StorageServer;
                MasterServer _ms = m_sysCtrl.GetMasterServerFromObjlist();
                if (st != null)
                {
                    string strModelName = NVRUtil.GetModelName();
                    // Each string is copied as Default-encoded bytes into a fixed array in the
                    // packet. A string longer than its array makes BlockCopy throw, which is
                    // logged, and no reply is sent.
                    Buffer.BlockCopy(Encoding.Default.GetBytes(strModelName), 0, res.m_abytModel, 0, Encoding.Default.GetByteCount(strModelName));
                    Buffer.BlockCopy(Encoding.Default.GetBytes(st.m_strName), 0, res.m_abytName, 0, Encoding.Default.GetByteCount(st.m_strName));
                    Buffer.BlockCopy(Encoding.Default.GetBytes(strMacAddr), 0, res.m_abytMacAddress, 0, Encoding.Default.GetByteCount(strMacAddr));
                    Buffer.BlockCopy(Encoding.Default.GetBytes(strIPAddr), 0, res.m_abytIPAddress, 0, Encoding.Default.GetByteCount(strIPAddr));
                    // Both ports are cast to ushort to fit the packet fields.
                    res.m_nPort = (ushort)_ms.m_NetworkInfo.m_nMasterControlPort;
                    res.m_nHTTPPort = (ushort)st.m_NetworkInfo.m_nHTTPPort;

                    // Marshal.SizeOf gives the unmanaged size of DataPacketEx, so the buffer holds
                    // exactly one marshalled packet.
                    byte[] txData = new byte[Marshal.SizeOf(res)];
                    ConvertResponse2RawData(res, ref txData);
                    // Each call sends one datagram, so callers that match several addresses send
                    // several.
                    m_SendSock.SendTo(txData, iepSend);
                    NVRUtil.OutputDebugString(3, this, string.Format("[AutoSearchServer.OnResponseOfScan] model[{0}] name[{1}] mac[{2}] ip[{3}] port[{4}] http_port[{5}]", strModelName, st.m_strName, strMacAddr, strIPAddr, _ms.m_NetworkInfo.m_nMasterControlPort, st.m_NetworkInfo.m_nHTTPPort));
                }

            }
            catch (Exception ex)
            {
                NVRUtil.OutputDebugString(2, this, ex.ToString());
            }
        }

        /// <summary>
        /// 모든 NIC를 보낸다..
        /// </summary>
        /// <param name="Interfaces"></param>
        /// <param name="iepSend"></param>
        private void SendAllNicInfo(NetworkInterface[] Interfaces, IPEndPoint iepSend)
        {
            try
            {
                NVRUtil.OutputDebugString(3, this, string.Format("[AutoSearchServer.OnResponseOfScan] SendAllNicInfo ---"));
                MasterServer _ms = m_sysCtrl.GetMasterServerFromObjlist();

                string strMac = "";
                string strIP = "";

                List<string> lstMacAddress = GetMacAddressListFromNICInfo();

                foreach (NetworkInterface card in Interfaces)
                {
                    if (card.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (UnicastIPAddressInformation uipInfo in card.GetIPProperties().UnicastAddresses)
                        {
                            string strchkMAC = ConvertToMACAddressFormat(card.GetPhysicalAddress().ToString());
                           
                            if (lstMacAddress == null || lstMacAddress.Count == 0 || lstMacAddress.Contains(strchkMAC))
                            {
                                strMac = strchkMAC;
                            }
                            else
                            {                                
                                strMac = lstMacAddress[lstMacAddress.Count - 1];
                            }

                            strIP = uipInfo.Address.ToString();

                            if (strIP == "0.0.0.0" || strMac == "")
                            {
                                NVRUtil.OutputDebugString(3, this, string.Format("[AutoSearchServer.OnResponseOfScan] skip mac[{0}] ip[{1}] port[{2}]", strMac, strIP, _ms.m_NetworkInfo.m_nMasterControlPort));
                                continue;
                            }

                            SendSingleNICInfo(strMac, strIP, iepSend);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NVRUtil.OutputDebugString(2, this, ex.ToString());
            }
        }

        /// <summary>
        /// 두번째 .까지의 네트워크 ID를 구한다
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private string GetNetIDToSecondDot(string ip)
        {
            int nFirstDot = 0;
            int nSecondDot = 0;

            nFirstDot = ip.IndexOf(".");
            nSecondDot = ip.IndexOf(".", nFirstDot + 1, ip.Length - (nFirstDot + 1));

            if (nSecondDot > 0)
            {
                return ip.Substring(0, nSecondDot);
            }

            return "";
        }

        /// <summary>
        /// 세번째 .까지의 네트워크 ID를 구한다
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private string GetNetIDToThirdDot(string ip)
        {
            int nFirstDot = 0;
            int nSecondDot = 0;
            int nThirdDot = 0;

            nFirstDot = ip.IndexOf(".");
            nSecondDot = ip.IndexOf(".", nFirstDot + 1, ip.Length - (nFirstDot + 1));
            nThirdDot = ip.IndexOf(".", nSecondDot + 1, ip.Length - (nSecondDot + 1));

            if (nThirdDot > 0)
            {
                return ip.Substring(0, nThirdDot);
            }

            return "";
        }

        /// <summary>
        /// Returns MACs in file order, so the callers' "first" and "last" picks follow the order of
        /// lines in the NIC info file.
        /// </summary>
        List<string> GetMacAddressListFromNICInfo()
        {
            List<string> lstMac = new List<string>();
            try
            {
                string[] _arrLine = File.ReadAllLines(MSInfoManager.NICInfoPath);
                if (_arrLine.Length > 0)
                {
                    //001EC947DBBA|10.0.2.172|10.0.2.1|Intel(R) Gigabit 4P PT Quad Port Server Adapter #3|0|3|1|0|1000|100|100|3|1
                    //AC220B9A1634|10.0.3.184|10.0.3.1|Intel(R) 82567LM Gigabit Network Connection|0|3|1|0|1000|0|0|3|1
                    string[] _arrInfos;
                    foreach (string _strLine in _arrLine)
                    {
                        _arrInfos = _strLine.Split(new char[] { '|' });
                        // Lines with two or fewer fields are skipped; the first field is the MAC,
                        // kept in the colon form the adapters' MACs are compared in. A missing or
                        // unreadable file gives an empty list, which makes callers use the adapter's own MAC.
                        if (_arrInfos.Length > 2)
                        {
                            lstMac.Add(ConvertToMACAddressFormat(_arrInfos[0]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NVRUtil.OutputDebugString(string.Format("GetMacAddressListFromNICInfo() Exception - {0}", ex.ToString()));
            }

            return lstMac;
        }
        
        /// <summary>
        /// 소켓을 닫는다.
        /// </summary>
        public void RequestStop()
        {
            // Closing the receive socket completes the pending receive with an error. Every catch
            // in ReceiveDataPacket then ends the loop, because a new BeginReceiveFrom on the
            // closed socket throws ObjectDisposedException, which is ignored.
            m_RecvSock.Close();
            m_SendSock.Close();            
        }

        #region byte[] 배열로 구조체 변환하는 함수들
        
        /// <summary>
        /// Buffer -> Object 변환
        /// </summary>
        /// <param name="abytDataPacket"></param>
        /// <returns></returns>
        private DataPacketEx GetDataPacketFromBytes(byte[] abytDataPacket)
        {
            // The array is pinned so its address stays fixed while PtrToStructure reads it, and it
            // must hold at least the marshalled size of DataPacketEx.
            DataPacketEx dpAns = new DataPacketEx();

            object obj = dpAns;

            unsafe
            {
                fixed (byte* fixedBuffer = abytDataPacket)
                {
                    Marshal.PtrToStructure((IntPtr)fixedBuffer, obj);
                }
            }
            return dpAns;
        }
        
        /// <summary>
        /// Object -> Buffer 변환
        /// </summary>
        /// <param name="response"></param>
        /// <param name="abytBuffer"></param>
        private unsafe void ConvertResponse2RawData(object response, ref byte[] abytBuffer)
        {
            // abytBuffer must be at least Marshal.SizeOf of the object; SendSingleNICInfo
            // allocates it at exactly that size.
            fixed (byte* fixedBuffer = abytBuffer)
            {
                Marshal.StructureToPtr(response, (IntPtr)fixedBuffer, true);
            }
            return;            
        }
        
        #endregion
        /// <summary>
        /// Alpha 문자가 존재하는 IPv6 여부를 판단한다.
        /// 해당 ipv6가 Link Local IPv6 (fe80:...)에 대한 요구사항 추가됨.
        /// </summary>
        /// <param name="strAddr"></param>
        /// <returns></returns>
        private bool HasAlpha(string strAddr)
        {            
            foreach (char ch in strAddr)
            {
                if ((ch > 0x60 && ch < 0x7B) || (ch > 0x40 && ch < 0x5B))
                {
                    return true;
                }
            }
            return false;
        }

         /// <summary>
        /// "001EC9520488"을 "00:1E:C9:52:04:88" 형태로 바꿔준다
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private string ConvertToMACAddressFormat(string source)
        {
            if (source == null || source.Length < 1)
                return "";
            
            int nDivOffset = 0; //구분자 ':'으로 인한 offset          

            // The loop bound shrinks by one per colon inserted. Example: "001EC9" gets a colon at
            // 2, giving "00:1EC9", then at 5, giving "00:1E:C9", and stops at i = 6. Null or empty
            // input gives "".
            for (int i = 2; i < source.Length - nDivOffset; i = i + 2)
            {
                source = source.Insert(i + nDivOffset, ":"); //구분자 추가
                nDivOffset++;
            }

            return source;
        }
    }
}
