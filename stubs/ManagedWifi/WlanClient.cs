// Stand-in for the Managed Wifi API library (ManagedWifi.dll, namespace NativeWifi), which no
// package registry serves. It holds only the members that melriza calls and does the real work
// through Windows' wlanapi.dll; where that library is missing (any system but Windows), creating a
// WlanClient throws DllNotFoundException.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace NativeWifi
{
    public static class Wlan
    {
        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Dot11Ssid
        {
            public uint SSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] SSID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
            public int dot11BssType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;
            public int dot11PhyType;
            public uint dot11PhyIndex;
            public uint wlanSignalQuality;
            public uint rxRate;
            public uint txRate;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanSecurityAttributes
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool securityEnabled;
            [MarshalAs(UnmanagedType.Bool)]
            public bool oneXEnabled;
            public int dot11AuthAlgorithm;
            public int dot11CipherAlgorithm;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public int wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public WlanAssociationAttributes wlanAssociationAttributes;
            public WlanSecurityAttributes wlanSecurityAttributes;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanAvailableNetwork
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public int dot11BssType;
            public uint numberOfBssids;
            [MarshalAs(UnmanagedType.Bool)]
            public bool networkConnectable;
            public int wlanNotConnectableReason;
            public uint numberOfPhyTypes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public int[] dot11PhyTypes;
            [MarshalAs(UnmanagedType.Bool)]
            public bool morePhyTypes;
            public uint wlanSignalQuality;
            [MarshalAs(UnmanagedType.Bool)]
            public bool securityEnabled;
            public int dot11DefaultAuthAlgorithm;
            public int dot11DefaultCipherAlgorithm;
            public uint flags;
            public uint reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WlanInterfaceInfo
        {
            public Guid interfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string interfaceDescription;
            public WlanInterfaceState isState;
        }

        // Opcode of WlanQueryInterface that returns a WLAN_CONNECTION_ATTRIBUTES.
        internal const int wlan_intf_opcode_current_connection = 7;

        [DllImport("wlanapi.dll")]
        internal static extern int WlanOpenHandle(uint clientVersion, IntPtr reserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanCloseHandle(IntPtr clientHandle, IntPtr reserved);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanEnumInterfaces(IntPtr clientHandle, IntPtr reserved, out IntPtr interfaceList);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanQueryInterface(IntPtr clientHandle, [In] ref Guid interfaceGuid, int opCode, IntPtr reserved, out int dataSize, out IntPtr data, out int opcodeValueType);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanGetAvailableNetworkList(IntPtr clientHandle, [In] ref Guid interfaceGuid, uint flags, IntPtr reserved, out IntPtr availableNetworkList);

        [DllImport("wlanapi.dll")]
        internal static extern void WlanFreeMemory(IntPtr memory);

        internal static void ThrowIfError(int win32error)
        {
            if (win32error != 0)
            {
                throw new Win32Exception(win32error);
            }
        }

        /// <summary>
        /// Reads a WLAN_*_LIST from memory the API handed out (count at 0, items from 8) and frees it.
        /// </summary>
        internal static T[] ReadListAndFree<T>(IntPtr list)
        {
            try
            {
                int count = Marshal.ReadInt32(list, 0);
                int size = Marshal.SizeOf(typeof(T));
                T[] items = new T[count];
                for (int i = 0; i < count; i++)
                {
                    items[i] = (T)Marshal.PtrToStructure(new IntPtr(list.ToInt64() + 8 + (long)i * size), typeof(T));
                }
                return items;
            }
            finally
            {
                WlanFreeMemory(list);
            }
        }
    }

    public class WlanClient
    {
        private readonly IntPtr clientHandle;

        public WlanClient()
        {
            uint negotiatedVersion;
            // Unlike the Managed Wifi API's WlanClient, which also registers here for WLAN
            // notifications that drive its events, this constructor only opens the client handle,
            // so no notifications or events exist.
            Wlan.ThrowIfError(Wlan.WlanOpenHandle(2, IntPtr.Zero, out negotiatedVersion, out clientHandle));
        }

        ~WlanClient()
        {
            // A constructor that failed leaves no handle to close.
            if (clientHandle != IntPtr.Zero)
            {
                Wlan.WlanCloseHandle(clientHandle, IntPtr.Zero);
            }
        }

        public WlanInterface[] Interfaces
        {
            get
            {
                Wlan.WlanInterfaceInfo[] infos = EnumInterfaces();
                WlanInterface[] interfaces = new WlanInterface[infos.Length];
                for (int i = 0; i < infos.Length; i++)
                {
                    interfaces[i] = new WlanInterface(this, infos[i].interfaceGuid);
                }
                return interfaces;
            }
        }

        private Wlan.WlanInterfaceInfo[] EnumInterfaces()
        {
            IntPtr list;
            Wlan.ThrowIfError(Wlan.WlanEnumInterfaces(clientHandle, IntPtr.Zero, out list));
            return Wlan.ReadListAndFree<Wlan.WlanInterfaceInfo>(list);
        }

        public class WlanInterface
        {
            private readonly WlanClient client;
            private Guid interfaceGuid;

            internal WlanInterface(WlanClient client, Guid interfaceGuid)
            {
                this.client = client;
                this.interfaceGuid = interfaceGuid;
            }

            /// <summary>
            /// The adapter whose Id is this interface's GUID in "B" form, or null when none is.
            /// </summary>
            public System.Net.NetworkInformation.NetworkInterface NetworkInterface
            {
                get
                {
                    string id = interfaceGuid.ToString("B");
                    foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (string.Equals(ni.Id, id, StringComparison.OrdinalIgnoreCase))
                        {
                            return ni;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// The connection name of the adapter, as the network widgets know it.
            /// </summary>
            public string InterfaceName
            {
                get
                {
                    System.Net.NetworkInformation.NetworkInterface ni = NetworkInterface;
                    // Gives null when no adapter matches, whereas the library reads
                    // NetworkInterface.Name directly and so throws NullReferenceException in that
                    // case.
                    return ni == null ? null : ni.Name;
                }
            }

            /// <summary>
            /// Read afresh on every call, since callers keep the interface between updates.
            /// </summary>
            public Wlan.WlanInterfaceState InterfaceState
            {
                get
                {
                    foreach (Wlan.WlanInterfaceInfo info in client.EnumInterfaces())
                    {
                        if (info.interfaceGuid == interfaceGuid)
                        {
                            return info.isState;
                        }
                    }
                    // An interface that is no longer listed reads as NotReady here, whereas the
                    // library queries the state through WlanQueryInterface and throws
                    // Win32Exception when that call fails.
                    return Wlan.WlanInterfaceState.NotReady;
                }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    int dataSize;
                    IntPtr data;
                    int opcodeValueType;
                    Wlan.ThrowIfError(Wlan.WlanQueryInterface(client.clientHandle, ref interfaceGuid, Wlan.wlan_intf_opcode_current_connection, IntPtr.Zero, out dataSize, out data, out opcodeValueType));
                    try
                    {
                        return (Wlan.WlanConnectionAttributes)Marshal.PtrToStructure(data, typeof(Wlan.WlanConnectionAttributes));
                    }
                    finally
                    {
                        Wlan.WlanFreeMemory(data);
                    }
                }
            }

            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(uint flags)
            {
                IntPtr list;
                Wlan.ThrowIfError(Wlan.WlanGetAvailableNetworkList(client.clientHandle, ref interfaceGuid, flags, IntPtr.Zero, out list));
                return Wlan.ReadListAndFree<Wlan.WlanAvailableNetwork>(list);
            }
        }
    }
}
