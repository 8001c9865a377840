using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Management;

namespace LorviVio.Licensing
{
    #region Unmanaged API

    /// <summary>
    /// Provides the configuration information of the network adapter.
    /// </summary>
    class NetworkIdentification
    {
        #region Unmanaged Structs
        /// <summary>
        /// Custom structure that represents configuration information about a
        /// network adapter.
        /// </summary>
        /// <remarks>
        /// This is a C-compatible definition of IP_ADDR_STRING defined in
        /// IPTypes.h found in the Platform SDK.  Also at this url:
        /// http://msdn.microsoft.com/library/en-us/iphlp/iphlp/ip_addr_string.asp
        /// </remarks>
        public struct IP_ADDR_STRING
        {
            /// <summary>
            /// Links to the next entry of the same kind in the native buffer; zero ends the list.
            /// </summary>
            public IntPtr Next;
            public IP_ADDRESS_STRING IpAddress;
            public IP_ADDRESS_STRING IpMask;
            public Int32 Context;
        }

        /// <summary>
        /// Custom structure that represents configuration information about a
        /// network adapter.
        /// </summary>
        /// <remarks>
        /// This is a C-compatible definition of IP_ADAPTER_INFO defined in
        /// IPTypes.h found in the Platform SDK.  Also at this url:
        /// http://msdn.microsoft.com/library/en-us/iphlp/iphlp/ip_adapter_info_str.asp
        /// </remarks>
        public struct IP_ADAPTER_INFO
        {
            public IntPtr Next;
            public Int32 ComboIndex;
            /// <summary>
            /// Field order and fixed sizes must match the native layout byte for byte, since any
            /// change shifts every later field when PtrToStructure copies a record.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string AdapterName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
            public string AdapterDescription;
            public UInt32 AddressLength;
            /// <summary>
            /// Only the first AddressLength of these 8 bytes hold the hardware address.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] Address;
            public Int32 Index;
            public UInt32 Type;
            public UInt32 DhcpEnabled;
            public IntPtr CurrentIpAddress;
            public IP_ADDR_STRING IpAddressList;
            public IP_ADDR_STRING GatewayList;
            public IP_ADDR_STRING DhcpServer;
            public bool HaveWins;
            public IP_ADDR_STRING PrimaryWinsServer;
            public IP_ADDR_STRING SecondaryWinsServer;
            public Int32 LeaseObtained;
            public Int32 LeaseExpires;
        }

        /// <summary>
        /// Custom structure that represents configuration information about
        /// an IPv4 address of a network adapter.
        /// </summary>
        /// <remarks>
        /// This is a C-compatible definition of IP_ADDRESS_STRING defined in
        /// IPTypes.h found in the Platform SDK.  Also at this url:
        /// http://msdn.microsoft.com/library/en-us/iphlp/iphlp/ip_address_string_str.asp
        /// </remarks>
        public struct IP_ADDRESS_STRING
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Address;
        }
        #endregion

        #region Unmanaged API Definitions
        // Import GetAdaptersInfo from iphlpapi.dll.
        [DllImport("iphlpapi.dll", CharSet = CharSet.Ansi)]
        public static extern int GetAdaptersInfo(
            IntPtr pAdapterInfo, ref Int64 pBufOutLen);
        #endregion

        // Message buffer if insufficient memory for GetAdaptersInfo to
        // return adapter info.
        const int ERROR_BUFFER_OVERFLOW = 111;

        // Memory allocation stuff
        const int MAX_ADAPTER_NAME_LENGTH = 256;
        const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
        const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;

        // MIB IF_TYPE Enumeration constants
        // http://msdn.microsoft.com/library/en-us/iphlp/iphlp/mib_ifrow_str.asp
        const int MIB_IF_TYPE_OTHER = 1;
        const int MIB_IF_TYPE_ETHERNET = 6;
        const int MIB_IF_TYPE_TOKENRING = 9;
        const int MIB_IF_TYPE_FDDI = 15;
        const int MIB_IF_TYPE_PPP = 23;
        const int MIB_IF_TYPE_LOOPBACK = 24;
        const int MIB_IF_TYPE_SLIP = 28;

        /// <summary>
        /// Filled once by the static constructor; the property hands out this same list, not a
        /// copy.
        /// </summary>
        private static List<string> macAddresses;

        public static List<string> MACAddresses
        {
            get { return macAddresses; }
        }

        // Initialize the class with the list of available MAC addresses.
        static NetworkIdentification()
        {
            macAddresses = new List<string>();

            // The first call has room for one record only. When more are needed, the call returns
            // ERROR_BUFFER_OVERFLOW and writes the required size into structSize.
            long structSize = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
            IntPtr pArray = Marshal.AllocHGlobal(new IntPtr(structSize));

            int ret = GetAdaptersInfo(pArray, ref structSize);

            if (ret == ERROR_BUFFER_OVERFLOW)
            {
                // The second call uses the size the first call reported; any other result falls
                // through to the throw below.
                pArray = Marshal.ReAllocHGlobal(pArray, new IntPtr(structSize));
                ret = GetAdaptersInfo(pArray, ref structSize);
            }

            if (ret == 0)
            {
                IntPtr pEntry = pArray;

                // Adapters whose description contains "wide area network", "virtual" or "isatap",
                // and adapters whose address bytes are all zero, are skipped.
                do
                {
                    // Retrieve adapter info from the memory we allocated
                    IP_ADAPTER_INFO entry = (IP_ADAPTER_INFO) Marshal.PtrToStructure(pEntry, typeof(IP_ADAPTER_INFO));

                    // Add this adapter's MAC address to the list
                    if (!entry.AdapterDescription.ToLower().Contains("wide area network")
                        && !entry.AdapterDescription.ToLower().Contains("virtual")
                        && !entry.AdapterDescription.ToLower().Contains("isatap")
                        && Array.Exists(entry.Address, b => b != 0))
                    {
                        // Format MAC address
                        string mac = string.Empty;
                        // Each byte becomes two lowercase hex digits with no separator: bytes 00
                        // 1A 2B 3C 4D 5E with AddressLength 6 give "001a2b3c4d5e".
                        for (int i = 0; i < entry.AddressLength; i++)
                        {
                            // Create MAC address string
                            mac += string.Format("{0:X2}", entry.Address[i]).ToLower();
                        }

                        // prevent duplicates
                        if (!macAddresses.Contains(mac))
                            macAddresses.Add(mac);
                    }

                    // Next points into pArray itself, so the buffer can only be freed after the
                    // walk ends.
                    pEntry = entry.Next;
                } while (pEntry != IntPtr.Zero);

                Marshal.FreeHGlobal(pArray);
            }
            else
            {
                // Free allocated memory and throw exception
                Marshal.FreeHGlobal(pArray);
                // Thrown from a static constructor, this reaches callers as a
                // TypeInitializationException, and the type then stays unusable for the rest of
                // the process.
                throw new InvalidOperationException("GetAdaptersInfo failed: " + ret);
            }
        }
    }

    #endregion
}
