/*
 * Fills a NicInfo list with this machine's non-loopback network interfaces, each with its name,
 * colon-separated MAC address and first IPv4 address.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using CommonLib;

namespace DllMstrSysMan.Network
{
    /// <summary>
    /// This machine's network interfaces, as NicInfo entries (name, IPv4 address, MAC as
    /// "00:11:22:33:44:55").
    /// </summary>
    internal class SystemInfo
    {
        public void GetNicInfoList(ref List<NicInfo> lstNic)
        {
            // The list is passed by ref, so a null argument is replaced with a new list. An
            // existing list is cleared, not appended to.
            if (lstNic == null)
            {
                lstNic = new List<NicInfo>();
            }
            lstNic.Clear();
            foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only loopback is skipped; interfaces that are down are still listed.
                if (card.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                NicInfo nic = new NicInfo();
                nic.m_strNIC = card.Name;
                // Each MAC byte becomes two uppercase hex digits joined by colons, e.g. bytes 00
                // 1A 2B give 00:1A:2B. An interface with no physical address yields an empty
                // string.
                nic.m_strMACAddress = string.Join(":", System.Array.ConvertAll(card.GetPhysicalAddress().GetAddressBytes(), b => b.ToString("X2")));
                // Takes only the first IPv4 address. An interface with none leaves m_strIPAddress
                // at NicInfo's default.
                foreach (UnicastIPAddressInformation uipInfo in card.GetIPProperties().UnicastAddresses)
                {
                    if (uipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        nic.m_strIPAddress = uipInfo.Address.ToString();
                        break;
                    }
                }
                lstNic.Add(nic);
            }
        }
    }
}
