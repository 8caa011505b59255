/*
 * Tests NetworkInfo against the machine's own loopback adapter and a local TCP listener. It covers
 * adapter lookup by name and by index, network type and IPv4 text, TCP reachability, address
 * checks and name resolution, and how signal strength and MAC addresses are formatted for display.
 * The field initializer gives every test a fresh NetworkInfo.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Xunit;

namespace melriza.Tests
{
    public class NetworkInfoTests
    {
        private readonly NetworkInfo networkinfo = new NetworkInfo();

        [Fact]
        public void LoopbackAdapterIsFoundByNameAndDescribed()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            // GetInterfaceID must return this index in GetAllNetworkInterfaces' order. The test
            // fails at once when there is no loopback adapter.
            int index = nics.ToList().FindIndex(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            Assert.True(index >= 0);
            string name = nics[index].Name;

            NetworkInterface ni = networkinfo.GetInterface(name);
            Assert.Equal(name, ni.Name);
            Assert.Equal(index, networkinfo.GetInterfaceID(name));
            Assert.Equal("loopback", networkinfo.GetNetworkType(ni));
            Assert.Equal("127.0.0.1", networkinfo.GetIPV4(ni));

            // An unknown name gives null from GetInterface and -1 from GetInterfaceID.
            Assert.Null(networkinfo.GetInterface("no such adapter"));
            Assert.Equal(-1, networkinfo.GetInterfaceID("no such adapter"));
        }

        [Fact]
        public void TcpCheckSucceedsOnlyWhenSomethingListens()
        {
            // Port 0 lets the system choose a free port, which is then read back from
            // LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.True(networkinfo.SubmitTcpUpdateRequestIP("127.0.0.1", port));
            }
            finally
            {
                listener.Stop();
            }
            // After Stop nothing listens on the port, so the same check must now fail.
            Assert.False(networkinfo.SubmitTcpUpdateRequestIP("127.0.0.1", port));
        }

        [Fact]
        public void AddressesAreValidatedAndResolved()
        {
            Assert.True(networkinfo.ValidIP("127.0.0.1"));
            Assert.False(networkinfo.ValidIP("not set"));
            Assert.True(IPAddress.IsLoopback(IPAddress.Parse(networkinfo.HostnameToAddressString("localhost"))));
        }

        [Fact]
        public void SignalAndMacAreFormattedForDisplay()
        {
            // For a signal of 72, the expected bar has 15 of its 20 marks filled.
            Assert.Equal("IIIIIIIIIIIIIII.....", networkinfo.GetSignalString(72));
            Assert.Equal("00:1A:2B:3C:4D:5E", networkinfo.GetMACString("001A2B3C4D5E"));
            // Six hex digits, fewer than the twelve of a full MAC address, are expected back
            // unchanged and without colons.
            Assert.Equal("001A2B", networkinfo.GetMACString("001A2B"));
        }
    }
}
