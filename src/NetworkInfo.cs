/*
 * Reads adapter details through System.Net.NetworkInformation and the NativeWifi WLAN wrapper and
 * turns them into display strings, and also resolves host names and probes a TCP port. Callers
 * first find an adapter by name with GetInterface or GetWirelessInterface, then pass it to the
 * getters, which return null, "----" or an error text when the adapter or data is missing. The
 * class keeps no state: each lookup enumerates the adapters again. Wireless signal display chains
 * GetWirelessSSID, GetWirelessLanSignalStrength and GetSignalString, and SubmitTcpUpdateRequestDNS
 * resolves a host before handing off to SubmitTcpUpdateRequestIP.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using NativeWifi;

namespace melriza 
{
    public class NetworkInfo
    {

       

        /// <summary>
        /// The checks run in order and the first match wins. Name and description tests come before
        /// the type tests, so a Wi-Fi adapter whose description contains "miniport" is reported as
        /// "miniport", not "wireless". The text matches ignore case because both sides are
        /// lowercased.
        /// </summary>
        public string GetNetworkType(NetworkInterface ni)
        {
            if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) return "loopback";
            if (ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel) return "tunnel";
            if (ni.Name.ToLower().Contains("bluetooth")) return "bluetooth";
            if (ni.Name.ToLower().Contains("vmware")) return "vmware";
            if (ni.Description.ToLower().Contains("bridge")) return "bridge";
            if (ni.Description.ToLower().Contains("miniport")) return "miniport";
            if (ni.Description.ToLower().Contains("tap-windows")) return "openvpn tap";
            if (IsWirelessAdapter(ni)) return "wireless";
            if (IsWiredAdapter(ni)) return "wired";
            return "other";



        }


        //gets the official wired interfaces
        public bool IsWiredAdapter(NetworkInterface ni)
        {
            // Only these three Ethernet types count as wired; every other type, such as token ring
            // or modem, falls through to false.
            switch (ni.NetworkInterfaceType) {
                case NetworkInterfaceType.FastEthernetT: return true;
                case NetworkInterfaceType.Ethernet: return true;
                case NetworkInterfaceType.GigabitEthernet: return true;
                default: return false;
            }
        }


        //gets the official wireless interfaces
        public bool IsWirelessAdapter(NetworkInterface ni)
        {
            switch (ni.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Wireless80211: return true;
                default: return false;
            }
        }

        
        /// <summary>
        /// A linear search over a fresh enumeration, with an exact, case-sensitive match on Name;
        /// null when no adapter has that name.
        /// </summary>
        public NetworkInterface GetInterface(string name)
        {
            NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            for (int index = 0; index < nics.Length; ++index)
            {
                if (name == nics[index].Name) 
                {
                    return nics[index];
                }
            }
            return null;
        }

        /// <summary>
        /// The result is a position in the array returned by this call's enumeration. It only lines
        /// up with another enumeration if the adapter order has not changed in between. -1 means
        /// not found.
        /// </summary>
        public int GetInterfaceID(string name)
        {
            NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            
            for(int index = 0; index < nics.Length; ++index) 
            {
                if (name == nics[index].Name) 
                {
                    return index;
                }
            }
            return -1;
        }


        
        public WlanClient.WlanInterface GetWirelessInterface(string name) 
        {
            // A new WlanClient is created on every call and matched on InterfaceName; null when no
            // WLAN interface has that name.
            WlanClient wc = new WlanClient();
            foreach (WlanClient.WlanInterface wi in wc.Interfaces)
            {
                if (name == wi.InterfaceName)
                {
                    return wi;
                }
            }
            return null;
        }



        public bool WirelessIsConnected(WlanClient.WlanInterface wi)
        {
            // Only the Connected state yields true; associating, disconnected and every other
            // state give false.
            if (wi.InterfaceState == NativeWifi.Wlan.WlanInterfaceState.Connected) return true;
            return false;
        }


        public string GetWirelessIPV4(WlanClient.WlanInterface wi)
        {
            // The interface is unwrapped to its NetworkInterface so the usual IPv4 lookup and its
            // "----" fallback apply.
            if (wi == null) return "Wireless Network Error";
            return GetIPV4(wi.NetworkInterface);
        }


        public string GetWirelessSSID(WlanClient.WlanInterface wi)
        {
            if (wi == null) return "----";

            // Only the first SSIDLength bytes of the SSID buffer are decoded, as ASCII, so any
            // byte above 127 shows up as '?'.
            NativeWifi.Wlan.Dot11Ssid ssid = wi.CurrentConnection.wlanAssociationAttributes.dot11Ssid;
            return new string(Encoding.ASCII.GetChars(ssid.SSID, 0, (int)ssid.SSIDLength));
         
        }



        public double GetWirelessLanSignalStrength(WlanClient.WlanInterface wi, string SSID) 
        {
            // The first entry whose decoded name equals SSID supplies wlanSignalQuality, a 0-100
            // percentage. A missing network returns 0, the same as no signal.
            NativeWifi.Wlan.WlanAvailableNetwork[] list = wi.GetAvailableNetworkList(0);
            foreach (NativeWifi.Wlan.WlanAvailableNetwork net in list)
            {
                string networkName = new string(Encoding.ASCII.GetChars(net.dot11Ssid.SSID, 0, (int)net.dot11Ssid.SSIDLength));
                if (networkName == SSID) {
                    return net.wlanSignalQuality;
                }
            }
            return 0;
        }

        public string GetSignalString(double signal) 
        {
            // One bar is added per 5 points or part of 5, so 72 gives 15 and 3 gives 1. A quality
            // of zero or below produces no bars.
            string s = "";
            for (double d = signal; d > 0; d -= 5) 
            {
                s += "I";
            }
            // Pads with one dot per whole 5 points still missing up to 100, so together with the
            // bars a 0-100 quality gives a 20-character gauge; e.g. 72 gives 15 bars and 5 dots.
            for (; signal <= 95; signal += 5) 
            {
                s += ".";
            }
            return s;
        }




        public string GetMACString(string mac) 
        {
            string str = mac;
            // PhysicalAddress.ToString yields 12 hex digits for a 6-byte address, so
            // "001A2B3C4D5E" becomes "00:1A:2B:3C:4D:5E". Any other length is returned unchanged.
            if (mac.Length == 12) 
            {
                str = mac.Substring(0, 2) + ":" + mac.Substring(2, 2) + ":" + mac.Substring(4, 2) + ":" + mac.Substring(6, 2) + ":" + mac.Substring(8, 2) + ":" + mac.Substring(10, 2);
            }
            return str;
        }

        public bool IsValidMAC(NetworkInterface ni) 
        {
            if (ni == null) return false;
            // Adapters such as loopback report an empty physical address, which fails the 12-digit
            // test.
            if (ni.GetPhysicalAddress().ToString().Length == 12) return true;
            return false;
        }

        public string GetMAC(NetworkInterface ni) 
        {
            if (ni == null) return null;

            // The result is raw hex with no separators; GetMACString adds the colons.
            string str = ni.GetPhysicalAddress().ToString();
            return str;
        }



        public string GetSpeed(NetworkInterface ni) 
        {
            if (ni == null) return null;
            // Speed is in bits per second, and integer division truncates to whole Mbit/s:
            // 1,000,000,000 gives "1000" and 54,500,000 gives "54".
            return (ni.Speed / 1000000L).ToString();
        }

        public string GetIPV4(NetworkInterface ni) 
        {
            if (ni == null) return "Network Error";
            String ip = "";
            if (ni.Supports(NetworkInterfaceComponent.IPv4))
            {
                foreach (UnicastIPAddressInformation unicast in ni.GetIPProperties().UnicastAddresses)
                {
                    // An address counts as IPv4 when its text contains a dot, and the first one
                    // found is used.
                    if (unicast.Address.ToString().Contains('.'))
                    {
                        ip = unicast.Address.ToString();
                        break;
                    }
                }
            }
            // A missing adapter gives "Network Error", while an adapter without IPv4 support or
            // without an IPv4 address gives "----".
            return (ip != "" ? ip : "----");
        }


        public string GetIPV6(NetworkInterface ni)
        {
            if (ni == null) return null;

            if (ni.Supports(NetworkInterfaceComponent.IPv6))
            {
                foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                {
                    if (!ip.Address.ToString().Contains('.'))
                    {
                        return ip.Address.ToString();
                    }
                }
            }
            return "----";
        }


        public string GetDNSServers(NetworkInterface ni) 
        {
            if (ni == null) return null;

            string str = "";
            // Each address is followed by a space, so the result ends with a trailing space, or is
            // an empty string when there are no servers. The DHCP, WINS and gateway getters below
            // build their strings the same way.
            foreach (IPAddress ip in ni.GetIPProperties().DnsAddresses)
            {
                str += ip.ToString() + " ";
            }
            return str;		
        }

        public string GetDHCPServers(NetworkInterface ni) 
        {
            if (ni == null) return null;

            string str = "";

            foreach (IPAddress ip in ni.GetIPProperties().DhcpServerAddresses)
            {
                str += ip.ToString() + " ";
            }

            return str;
        }

        public string GetWINSServers(NetworkInterface ni) 
        {
            if (ni == null) return null;

            string str = "";

            foreach (IPAddress ip in ni.GetIPProperties().WinsServersAddresses)
            {
                str += ip.ToString() + " ";
            }

            return str;

        }
        public string GetGateway(NetworkInterface ni) 
        {
            if (ni == null) return null;

            string str = "";

            foreach (GatewayIPAddressInformation ip in ni.GetIPProperties().GatewayAddresses)
            {
                str += ip.Address.ToString() + " ";
            }
            return str;	
        }


        public IPAddress HostnameToAddress(string host) 
        {
            IPAddress a = null;
            try
            {
                // Only the first resolved address is kept, and it may be IPv4 or IPv6. Any
                // exception, such as an unknown host or a network failure, leaves the result null.
                a = Dns.GetHostEntry(host).AddressList[0];
            }
            catch
            {
                //do nothing
            }
            return a;
        }

        public string HostnameToAddressString(string host) 
        {
            IPAddress ip = HostnameToAddress(host);
            // A failed resolution passes through as null rather than as an error text.
            if (ip != null) return ip.ToString();
            return null;
        }
        public bool ValidIP(string address) 
        {
            try
            {
                // IPAddress.Parse throws on malformed input and never returns null, so the catch
                // is the only way to get false.
                IPAddress ip = IPAddress.Parse(address);
                if (ip != null) return true;
                return false;
            }
            catch {
                return false;
            }
        }

        public bool SubmitTcpUpdateRequestDNS(string targethost, int targetport) 
        {
            // The resolved address is turned back into text so that the IP variant parses it
            // again.
            string targetip = HostnameToAddressString(targethost);
            if (targetip == null) return false;
            return SubmitTcpUpdateRequestIP(targetip, targetport);
        }

        public bool SubmitTcpUpdateRequestIP(string targetip, int targetport) 
        {
            // True means only that the TCP handshake completed with a blocking Connect. No data is
            // sent, and the socket is closed right away. A parse error, refusal, timeout or any
            // other exception returns false.
            bool result = false;
            Socket tcpUpdateClientSocket = null;
            try
            {
                //turn the string ip target address into an ip address
                IPEndPoint targetipendpoint = new IPEndPoint(IPAddress.Parse(targetip), targetport);

                //create the tcp socket
                tcpUpdateClientSocket = new Socket(targetipendpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                //connect it to the server
                tcpUpdateClientSocket.Connect(targetipendpoint);
                result = true;

            }
            catch
            {
                //do nothing
            }
            if (tcpUpdateClientSocket != null) tcpUpdateClientSocket.Close();
            return result;
        }

    }
}
