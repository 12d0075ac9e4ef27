/*
 * Reads the system's TCP and UDP endpoint tables for IPv4 and IPv6 through GetExtendedTcpTable and
 * GetExtendedUdpTable, and turns each native row into a NetworkConnectionWrapper. IPHelperWrapper
 * asks for the needed buffer size, fills a native buffer, copies the row count and each row out
 * through the sequential-layout MIB structs, and frees the buffer before returning. Each wrapper
 * constructor decodes network-order ports and addresses, builds a Key string and classifies the
 * row through DetermineConnectionType. That classification shares the static ListeningPorts
 * collection. TCP listener rows add their local endpoint to it, and a TCP connection counts as
 * incoming only if its local endpoint is already there, so listeners must be wrapped before the
 * connections they serve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.Collections;
using System.Reflection;
using System.Net.NetworkInformation;
using LiteInterfaces;
using LiteInterfaces.Collections;

namespace LiteInterfaces
{
    /// <summary>
    /// Holds process-wide static state, the host address map and the listening-port collection,
    /// alongside the nested interop types and wrappers. Static field initializers run in textual
    /// order on first use of the class, so the DNS lookup finishes before ListeningPorts is
    /// created.
    /// </summary>
    public class NetworkStatistics
    {
        /// <summary>
        /// Filled once, when the type initializes, by a DNS lookup of the local host name. An
        /// exception there, such as a failed lookup, surfaces as a TypeInitializationException on
        /// every later use of NetworkStatistics.
        /// </summary>
        public static Dictionary<string, IPAddress> IPAddresses = GetIPAddresses();

        /// <summary>
        /// Shared by every wrapper. DetermineConnectionType adds each TCP listener's local address
        /// under its port here and later tests connection endpoints against it. Being static, it is
        /// the same collection for all IPHelperWrapper instances and threads.
        /// </summary>
        public static ListeningPortCollection ListeningPorts = new ListeningPortCollection();

        private static Dictionary<string, IPAddress> GetIPAddresses()
        {
            Dictionary<string, IPAddress> output = new Dictionary<string, IPAddress>();
            var entry = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in entry.AddressList)
            {
                // The indexer assignment is used rather than Add, so an address listed twice in
                // the host entry overwrites its earlier entry instead of throwing; keys are the
                // IPAddress.ToString text.
                output[ip.ToString()] = ip;
            }

            return output;
        }

        

        /// <summary>
        /// Wraps the address-family number passed to both table calls: 2 selects IPv4 rows and 23,
        /// the Windows AF_INET6 value, selects IPv6 rows.
        /// </summary>
        public struct NetworkInterfaceEnum
        {
            public static readonly NetworkInterfaceEnum AF_INET = new NetworkInterfaceEnum(2);

            public static readonly NetworkInterfaceEnum AF_INET6 = new NetworkInterfaceEnum(23);

            /// <summary>
            /// Yields IPv4 first and then IPv6, as a fresh enumerator on each read of the property.
            /// </summary>
            public static IEnumerable<NetworkInterfaceEnum> AllInterfaces
            {
                get
                {
                    yield return AF_INET;
                    yield return AF_INET6;
                }
            }

            /// <summary>
            /// Passed unchanged as the address-family argument of GetExtendedTcpTable and
            /// GetExtendedUdpTable.
            /// </summary>
            public int InterfaceValue { get; }

            /// <summary>
            /// Accepts any int. In this file it is called only for the two static instances above.
            /// </summary>
            public NetworkInterfaceEnum(int value)
            {
                this.InterfaceValue = value;
            }

            /// <summary>
            /// Compares only against the IPv4 value, so every other number, including an unexpected
            /// one, prints as "IPv6". GetUserFriendlyLocalAddress and GetUserFriendlyRemoteAddress
            /// put this text into their loopback labels.
            /// </summary>
            public override string ToString()
            {
                return (this.InterfaceValue == AF_INET.InterfaceValue) ? "IPv4" : "IPv6";
            }
        }

        public interface INetworkConnection
        {
            INetworkConnectionType Type { get; }
            
            // Endpoint
            string LocalIPAddress { get; }

            byte[] LocalAddress { get; }

            uint LocalPort { get; }

            uint ProcessID { get; }

            NetworkInterfaceEnum Interface { get; }

            ProtocolType Protocol { get; }
        }

        /// <summary>
        /// DetermineConnectionType returns only Unknown, TcpListener, TcpIncomingConnection,
        /// TcpOutgoingConnection and UdpListener. TcpConnection and UdpConnection reach a wrapper
        /// only through SetConnectionType.
        /// </summary>
        public enum INetworkConnectionType
        {
            Unknown = 0,
            TcpListener = 1,
            TcpIncomingConnection = 2,
            TcpOutgoingConnection = 3,
            TcpConnection = 4,
            UdpListener = 5,
            UdpConnection = 6,
        }

        public interface ITCPNetworkConnection : INetworkConnection
        {
            string RemoteIPAddress { get; }
            TcpState? State { get; }

            byte[] RemoteAddress { get; }

            uint RemotePort { get; }

            uint LocalScopeID { get; }
            uint RemoteScopeID { get; }
        }

        public enum ProtocolType
        {
            TCP = 0,
            UDP = 1,
        }

        /// <summary>
        /// The implicit values 0 through 8, in this order, are what the TCP table call receives as
        /// its table class, so the members must not be reordered. TCP_TABLE_OWNER_PID_ALL is 5 and
        /// TCP_TABLE_OWNER_MODULE_ALL is 8, the two used here.
        /// </summary>
        public enum TCP_TABLE_CLASS
        {
            TCP_TABLE_BASIC_LISTENER,
            TCP_TABLE_BASIC_CONNECTIONS,
            TCP_TABLE_BASIC_ALL,
            TCP_TABLE_OWNER_PID_LISTENER,
            TCP_TABLE_OWNER_PID_CONNECTIONS,
            TCP_TABLE_OWNER_PID_ALL,
            TCP_TABLE_OWNER_MODULE_LISTENER,
            TCP_TABLE_OWNER_MODULE_CONNECTIONS,
            TCP_TABLE_OWNER_MODULE_ALL
        }

        /// <summary>
        /// By position UDP_TABLE_OWNER_PID is 1 and UDP_TABLE_OWNER_MODULE is 2. Reordering the
        /// members would change which table the UDP call returns.
        /// </summary>
        public enum UDP_TABLE_CLASS
        {
            UDP_TABLE_BASIC,
            UDP_TABLE_OWNER_PID,
            UDP_TABLE_OWNER_MODULE
        }

        /// <summary>
        /// Mirrors the head of the native table: a 4-byte row count followed by the rows. Because
        /// of SizeConst = 1, PtrToStructure copies only the first row, so the readers take the
        /// count from dwNumEntries and walk the real rows themselves, starting at the Table field's
        /// offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_TCPTABLE_OWNER_PID
        {
            /// <summary>
            /// Read by reflection and then unboxed in GetTcp, GetUdp and the List readers. The name
            /// must stay dwNumEntries and the type must stay exactly uint.
            /// </summary>
            public uint dwNumEntries;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
            public MIB_TCPROW_OWNER_PID[] Table;

        }

        /// <summary>
        /// Twelve bytes: the address, the port and the owner process, four bytes each.
        /// Marshal.SizeOf of this layout is the stride GetUdp uses between rows, so the field order
        /// and sizes must match the native row.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_UDPROW_OWNER_PID : INetworkStatisticRow
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] localAddr;

            /// <summary>
            /// Holds the port in network byte order in its first two bytes. ConvertByte swaps those
            /// two bytes and reads all four as a uint, so a port of 53 arrives as 0x00, 0x35 and
            /// comes out as 53 on a little-endian host.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] localPort;

            public uint dwOwningPid;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_UDPTABLE_OWNER_PID
        {
            public uint dwNumEntries;
            
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
            public MIB_UDPROW_OWNER_PID[] Table;
        }

        /// <summary>
        /// Twenty-eight bytes: a 16-byte address, the scope ID, the port and the owner process. The
        /// wrappers keep the scope ID as LocalScopeID.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_UDP6ROW_OWNER_PID : INetworkStatisticRow
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] localAddr;

            public uint LocalScopeID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] localPort;

            public uint dwOwningPid;
        }


        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_UDP6TABLE_OWNER_PID
        {
            public uint dwNumEntries;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
            public MIB_UDP6ROW_OWNER_PID[] Table;
        }

        /// <summary>
        /// Twenty-four bytes, six 4-byte fields, with the state first. In the IPv6 row the state
        /// comes after the remote endpoint instead, and each layout must match its own native row
        /// field for field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_TCPROW_OWNER_PID : INetworkStatisticRow
        {
            public TcpState state;

            /// <summary>
            /// The four network-order address bytes read as one uint. The wrapper recovers the
            /// bytes with BitConverter.GetBytes.
            /// </summary>
            public uint localAddr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] localPort;

            public uint remoteAddr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] remotePort;

            public uint dwOwningPid;
        }

        /// <summary>
        /// Fifty-six bytes: 16 + 4 + 4 for the local side, the same again for the remote side, then
        /// the state and the owner process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_TCP6ROW_OWNER_PID : INetworkStatisticRow
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] localAddr;

            public uint LocalScopeID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] localPort;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] remoteAddr;

            public uint RemoteScopeID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] remotePort;

            public TcpState state;

            public uint dwOwningPid;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_TCP6TABLE_OWNER_PID
        {
            public uint dwNumEntries;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
            public MIB_TCP6ROW_OWNER_PID[] Table;
        }

        /// <summary>
        /// The module row contains ulong fields, so it is 8-byte aligned. The marshaler therefore
        /// places Table at offset 8, not 4, after the count, and the readers use Marshal.OffsetOf
        /// to pick up this difference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_TCPTABLE_OWNER_MODULE
        {
            public uint dwNumEntries;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
            public MIB_TCPROW_OWNER_MODULE[] Table;
        }

        /// <summary>
        /// The first 24 bytes match MIB_TCPROW_OWNER_PID. The timestamp follows at offset 24, then
        /// 16 ulongs (128 bytes) of module info, for 160 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_TCPROW_OWNER_MODULE : INetworkStatisticRow
        {
            public TcpState state;

            public uint localAddr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] localPort;

            public uint remoteAddr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] remotePort;

            public uint dwOwningPid;

            /// <summary>
            /// Read by CreateTimestamp as a FILETIME tick count through DateTime.FromFileTime.
            /// </summary>
            public ulong liCreateTimestamp;
            
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public ulong[] OwningModuleInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_TCP6TABLE_OWNER_MODULE
        {
            public uint dwNumEntries;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
            public MIB_TCP6ROW_OWNER_MODULE[] Table;
        }

        /// <summary>
        /// The first 56 bytes hold the same fields as MIB_TCP6ROW_OWNER_PID. The timestamp follows
        /// at offset 56, then 128 bytes of module info, for 192 bytes in total.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_TCP6ROW_OWNER_MODULE : INetworkStatisticRow
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] localAddr;

            public uint LocalScopeID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] localPort;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] remoteAddr;

            public uint RemoteScopeID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] remotePort;

            public TcpState state;

            public uint dwOwningPid;

            public ulong liCreateTimestamp;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public ulong[] OwningModuleInfo;
        }

        /// <summary>
        /// Here Table is a single row instead of a one-element array. GetUdp needs only its offset,
        /// 8 because of the row's ulong fields, and reads every row itself.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_UDPTABLE_OWNER_MODULE
        {
            public uint dwNumEntries;

            public MIB_UDPROW_OWNER_MODULE Table;
        }

        /// <summary>
        /// The first three 4-byte fields end at byte 12, and the padding field brings that to 16 so
        /// the timestamp starts on an 8-byte boundary. SpecificPortBind then sits at 24, and the
        /// module info is aligned to 32, for 160 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_UDPROW_OWNER_MODULE : INetworkStatisticRow
        {
            public uint localAddr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] localPort;

            public uint dwOwningPid;

            // Padding
            uint padding;
            // (8 byte aligned)
            public ulong liCreateTimestamp;

            /// <summary>
            /// A native int flag. The module constructors map any nonzero value to true.
            /// </summary>
            public int SpecificPortBind;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public ulong[] OwningModuleInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_UDP6TABLE_OWNER_MODULE
        {
            public uint dwNumEntries;

            public MIB_UDP6ROW_OWNER_MODULE Table;
        }

        /// <summary>
        /// The fields before the padding take 16 + 4 + 4 + 4 = 28 bytes, and the padding brings
        /// this to 32 for the timestamp. SpecificPortBind then sits at 40 and the module info at
        /// 48, for 176 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_UDP6ROW_OWNER_MODULE : INetworkStatisticRow
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] localAddr;

            public uint LocalScopeID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] localPort;

            public uint dwOwningPid;

            // Padding
            uint padding;
            // (8 byte aligned)
            public ulong liCreateTimestamp;

            public int SpecificPortBind;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public ulong[] OwningModuleInfo;
        }

        /// <summary>
        /// Holds no per-instance state. Each reader allocates, fills and frees its own native
        /// buffer within a single call, so instances are cheap and Dispose has nothing to release.
        /// </summary>
        public class IPHelperWrapper : IDisposable
        {
            /// <summary>
            /// Reading both static fields forces the NetworkStatistics type initializer to run now.
            /// The DNS lookup, and any failure in it, then happens at construction rather than
            /// during the first classification.
            /// </summary>
            public IPHelperWrapper()
            {
                // Initialize it
                var ip_addresses = NetworkStatistics.IPAddresses;
                var listen_ports = NetworkStatistics.ListeningPorts;
            }

            private NetworkStatistics.MIB_TCPROW_OWNER_PID[] GET_TCP_PID_ALL_IPV4()
            {
                // This should provide `MIB_TCPTABLE_OWNER_PID` and `MIB_TCPROW_OWNER_PID`
                return this.GET_TCP_PID_All<NetworkStatistics.MIB_TCPROW_OWNER_PID, NetworkStatistics.MIB_TCPTABLE_OWNER_PID>(NetworkInterfaceEnum.AF_INET);
            }

            private NetworkStatistics.MIB_TCP6ROW_OWNER_PID[] GET_TCP_PID_ALL_IPV6()
            {
                // This should provide `MIB_TCP6TABLE_OWNER_PID` with `MIB_TCP6ROW_OWNER_PID`
                return this.GET_TCP_PID_All<NetworkStatistics.MIB_TCP6ROW_OWNER_PID, NetworkStatistics.MIB_TCP6TABLE_OWNER_PID>(NetworkInterfaceEnum.AF_INET6);
            }

            /// <summary>
            /// Row and Table must be a matching row and table pair for the same address family.
            /// Nothing checks the pairing, and a wrong pair reads rows with the wrong stride.
            /// </summary>
            private Row[] GET_TCP_PID_All<Row, Table>(NetworkInterfaceEnum version)
            {
                return this.GetTcp<Row, Table>(version, TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL);
            }

            private Row[] GET_TCP_MODULE_ALL<Row, Table>(NetworkInterfaceEnum version)
            {
                return this.GetTcp<Row, Table>(version, TCP_TABLE_CLASS.TCP_TABLE_OWNER_MODULE_ALL);
            }

            /// <summary>
            /// Uses two calls. The first passes no buffer and only learns the needed byte count in
            /// size, and the second fills a buffer of that size. The rows are then copied out one
            /// by one with pointer arithmetic, because Table marshals only one row. Table must
            /// declare a public uint dwNumEntries and a field named Table, or the reflection and
            /// OffsetOf lookups fail.
            /// </summary>
            private Row[] GetTcp<Row, Table>(NetworkInterfaceEnum version, TCP_TABLE_CLASS type)
            {
                // Returned as is on a native error, so callers get an empty array instead of an
                // exception.
                Row[] output = new Row[0];
                //Get memory size
                int size = 0;

                // Table is only a type parameter, so the count field is found by reflection.
                // GetField returns null if no public field has this name, and f.GetValue below
                // then throws a NullReferenceException.
                FieldInfo f = typeof(Table).GetField("dwNumEntries");
                // The result of this call is not checked: with a zero pointer the call reports a
                // too-small buffer while writing the required length into size.
                PInvoke.GetExtendedTcpTable(IntPtr.Zero,
                    ref size,
                    bSort: true,
                    version.InterfaceValue,
                    type,
                    reserved: 0
                    );


                // Allocated outside the try but freed in its finally, so every way out, including
                // the early error return, releases the buffer.
                IntPtr tcpTableRecordsPtr = Marshal.AllocHGlobal(size);
                try
                {
                    // bSort asks for the table in sorted order. Any nonzero result, for example
                    // when the table has grown past size since the first call, returns the empty
                    // array with no retry.
                    uint error = PInvoke.GetExtendedTcpTable(tcpTableRecordsPtr,
                        ref size,
                        bSort: true,
                        version.InterfaceValue,
                        type,
                        reserved: 0
                        );

                    if (error != 0)
                    {
                        return output;
                    }

                    // Copies the count and, because of SizeConst = 1, only the first row.
                    Table table = (Table)Marshal.PtrToStructure(tcpTableRecordsPtr, typeof(Table));
                    int rowStructSize = Marshal.SizeOf(typeof(Row));
                    // An unboxing cast, which throws InvalidCastException unless dwNumEntries is
                    // exactly uint.
                    uint numEntries = (uint)f.GetValue(table);

                    output = new Row[numEntries];

                    // The rows start at the marshaled offset of the Table field: 4 for the PID
                    // tables and 8 for the module tables. For example, three IPv4 PID rows of 24
                    // bytes are read at buffer+4, +28 and +52.
                    IntPtr rowPtr = (IntPtr)((long)tcpTableRecordsPtr + (long)Marshal.OffsetOf(typeof(Table), "Table"));
                    for (int i = 0; i < (uint)numEntries; i++)
                    {
                        output[i] = (Row)Marshal.PtrToStructure(rowPtr, typeof(Row));
                        // Steps by the marshal size of Row, which must equal the native row size
                        // for each read to stay aligned on a row.
                        rowPtr = (IntPtr)((long)rowPtr + rowStructSize);   //next entry
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(tcpTableRecordsPtr);
                }

                return output;
            }

            private NetworkStatistics.MIB_UDPROW_OWNER_PID[] GET_UDP_PID_ALL_IPV4()
            {
                return this.GET_UDP_PID_All<NetworkStatistics.MIB_UDPROW_OWNER_PID, NetworkStatistics.MIB_UDPTABLE_OWNER_PID>(NetworkInterfaceEnum.AF_INET);
            }
            
            private NetworkStatistics.MIB_UDP6ROW_OWNER_PID[] GET_UDP_PID_ALL_IPV6()
            {
                return this.GET_UDP_PID_All<NetworkStatistics.MIB_UDP6ROW_OWNER_PID, NetworkStatistics.MIB_UDP6TABLE_OWNER_PID>(NetworkInterfaceEnum.AF_INET6);
            }

            private Row[] GET_UDP_PID_All<Row, Table>(NetworkInterfaceEnum version)
            {
                return this.GetUdp<Row, Table>(version, UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID);
            }

            private Row[] GET_UDP_MODULE_ALL<Row, Table>(NetworkInterfaceEnum version)
            {
                return this.GetUdp<Row, Table>(version, UDP_TABLE_CLASS.UDP_TABLE_OWNER_MODULE);
            }

            /// <summary>
            /// Mirrors GetTcp step for step, including the size query, the empty array returned on
            /// any nonzero result and the free in the finally, but calls the UDP table function.
            /// </summary>
            private Row[] GetUdp<Row, Table>(NetworkInterfaceEnum version, UDP_TABLE_CLASS type)
            {
                Row[] output = new Row[0];
                //Get memory size
                int size = 0;

                FieldInfo f = typeof(Table).GetField("dwNumEntries");
                PInvoke.GetExtendedUdpTable(IntPtr.Zero,
                    out size,
                    bSort: true,
                    version.InterfaceValue,
                    type,
                    reserved: 0
                    );


                IntPtr udpTableRecordsPtr = Marshal.AllocHGlobal(size);
                try
                {
                    uint error = PInvoke.GetExtendedUdpTable(udpTableRecordsPtr,
                        out size,
                        bSort: true,
                        version.InterfaceValue,
                        type,
                        reserved: 0
                        );

                    if (error != 0)
                    {
                        return output;
                    }

                    Table table = (Table)Marshal.PtrToStructure(udpTableRecordsPtr, typeof(Table));
                    int rowStructSize = Marshal.SizeOf(typeof(Row));
                    uint numEntries = (uint)f.GetValue(table);

                    output = new Row[numEntries];

                    // MIB_UDPTABLE_OWNER_MODULE declares Table as one struct, not an array, but
                    // OffsetOf still gives where the first row begins, so the same walk works for
                    // every UDP table pair.
                    IntPtr rowPtr = (IntPtr)((long)udpTableRecordsPtr + (long)Marshal.OffsetOf(typeof(Table), "Table"));
                    for (int i = 0; i < (uint)numEntries; i++)
                    {
                        Row row = (Row)Marshal.PtrToStructure(rowPtr, typeof(Row));

                        output[i] = row;

                        rowPtr = (IntPtr)((long)rowPtr + rowStructSize);   //next entry
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(udpTableRecordsPtr);
                }

                return output;
            }

            /// <summary>
            /// Reads four tables in the order TCP IPv4, TCP IPv6, UDP IPv4, UDP IPv6, and appends
            /// each one's rows as it arrives. A table that fails to read adds nothing. Because
            /// wrapping a TCP listener records it in ListeningPorts, a TCP connection is compared
            /// only against listeners classified before it.
            /// </summary>
            public List<NetworkConnectionWrapper> GetAllConnections()
            {
                List<NetworkConnectionWrapper> output = new List<NetworkConnectionWrapper>();

                output.AddRows(GET_TCP_PID_ALL_IPV4());
                output.AddRows(GET_TCP_PID_ALL_IPV6());
                output.AddRows(GET_UDP_PID_ALL_IPV4());
                output.AddRows(GET_UDP_PID_ALL_IPV6());

                return output;
            }

            /// <summary>
            /// Uses the same four tables and the same order as GetAllConnections, but with the
            /// owner-module row types, so each wrapper carries IsModule true, the create timestamp
            /// and the module info.
            /// </summary>
            public List<NetworkConnectionWrapper> GetAllModules()
            {
                List<NetworkConnectionWrapper> output = new List<NetworkConnectionWrapper>();

                output.AddRows(GET_TCP_IPV4_MODULES());
                output.AddRows(GET_TCP_IPV6_MODULES());
                output.AddRows(GET_UDP_IPV4_MODULES());
                output.AddRows(GET_UDP_IPV6_MODULES());

                return output;
            }

            private NetworkStatistics.MIB_TCPROW_OWNER_MODULE[] GET_TCP_IPV4_MODULES()
            {
                return this.GET_TCP_MODULE_ALL<NetworkStatistics.MIB_TCPROW_OWNER_MODULE, NetworkStatistics.MIB_TCPTABLE_OWNER_MODULE>(NetworkInterfaceEnum.AF_INET);
            }

            private NetworkStatistics.MIB_TCP6ROW_OWNER_MODULE[] GET_TCP_IPV6_MODULES()
            {
                return this.GET_TCP_MODULE_ALL<NetworkStatistics.MIB_TCP6ROW_OWNER_MODULE, NetworkStatistics.MIB_TCP6TABLE_OWNER_MODULE>(NetworkInterfaceEnum.AF_INET6);
            }

            private NetworkStatistics.MIB_UDPROW_OWNER_MODULE[] GET_UDP_IPV4_MODULES()
            {
                return this.GET_UDP_MODULE_ALL<NetworkStatistics.MIB_UDPROW_OWNER_MODULE, NetworkStatistics.MIB_UDPTABLE_OWNER_MODULE>(NetworkInterfaceEnum.AF_INET);
            }

            private NetworkStatistics.MIB_UDP6ROW_OWNER_MODULE[] GET_UDP_IPV6_MODULES()
            {
                return this.GET_UDP_MODULE_ALL<NetworkStatistics.MIB_UDP6ROW_OWNER_MODULE, NetworkStatistics.MIB_UDP6TABLE_OWNER_MODULE>(NetworkInterfaceEnum.AF_INET6);
            }

            /// <summary>
            /// Reads the TCP module table for the given family with the concrete module types
            /// instead of going through the generic GetTcp path, and frees the buffer in finally.
            /// </summary>
            private List<NetworkStatistics.MIB_TCPROW_OWNER_MODULE> GetTcpModulesOriginal(NetworkInterfaceEnum type)
            {
                int dwSize = 0;

                PInvoke.GetExtendedTcpTable(IntPtr.Zero, ref dwSize, bSort: true, type.InterfaceValue, TCP_TABLE_CLASS.TCP_TABLE_OWNER_MODULE_ALL, 0);

                IntPtr pTcpTable = Marshal.AllocHGlobal(dwSize);

                try
                {
                    uint dwRetValue = PInvoke.GetExtendedTcpTable(pTcpTable, ref dwSize, bSort: true, type.InterfaceValue, TCP_TABLE_CLASS.TCP_TABLE_OWNER_MODULE_ALL, 0);
                    if (dwRetValue != 0)
                    {
                        return new List<NetworkStatistics.MIB_TCPROW_OWNER_MODULE>();
                    }

                    NetworkStatistics.MIB_TCPTABLE_OWNER_MODULE tcpTable = (NetworkStatistics.MIB_TCPTABLE_OWNER_MODULE)Marshal.PtrToStructure(pTcpTable, typeof(NetworkStatistics.MIB_TCPTABLE_OWNER_MODULE));

                    NetworkStatistics.MIB_TCPROW_OWNER_MODULE[] tcpRows = new NetworkStatistics.MIB_TCPROW_OWNER_MODULE[tcpTable.dwNumEntries];
                    // OffsetOf yields 8 here, because the module row's ulong fields force 8-byte
                    // alignment after the 4-byte count.
                    IntPtr ptrTemp = (IntPtr)((long)pTcpTable + (long)Marshal.OffsetOf(typeof(NetworkStatistics.MIB_TCPTABLE_OWNER_MODULE), "Table"));
                    for (int i = 0; i < tcpTable.dwNumEntries; i++)
                    {
                        var rowOwnerModule = (NetworkStatistics.MIB_TCPROW_OWNER_MODULE)Marshal.PtrToStructure(ptrTemp, typeof(NetworkStatistics.MIB_TCPROW_OWNER_MODULE));
                        tcpRows[i] = rowOwnerModule;

                        // Steps by Marshal.SizeOf of the row just read. Every module row has the
                        // same layout, so this is the same 160 bytes each time.
                        ptrTemp = (IntPtr)((long)ptrTemp + Marshal.SizeOf(rowOwnerModule));   //next entry
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pTcpTable);
                }

                return new List<NetworkStatistics.MIB_TCPROW_OWNER_MODULE>();
            }

            /// <summary>
            /// Swaps the first two bytes in place, then reads the first four bytes as a uint in
            /// host byte order. A port stored as 0x01, 0xBB, 0, 0 becomes 0xBB, 0x01, 0, 0, which a
            /// little-endian host reads as 0x01BB = 443. The array passed in is changed, so callers
            /// pass a Clone of address arrays to keep the stored bytes as received.
            /// </summary>
            public static uint ConvertByte(byte[] array)
            {
                Array.Reverse(array, 0, 2);

                return BitConverter.ToUInt32(array, 0);
            }

            /// <summary>
            /// The inverse of ConvertByte on a little-endian host. For 443, GetBytes gives 0xBB,
            /// 0x01, 0, 0, and the swap turns it into 0x01, 0xBB, 0, 0, the network-order port
            /// layout.
            /// </summary>
            public static byte[] ConvertUInt(uint value)
            {
                byte[] byteArray = BitConverter.GetBytes(value);
                Array.Reverse(byteArray, 0, 2);

                return byteArray;
            }

            /// <summary>
            /// The same two-call read as GetTcp, fixed to TCP_TABLE_OWNER_PID_ALL and returning a
            /// List. An error result gives an empty list.
            /// </summary>
            List<Row> GetTcpAllOriginal<Row, Table>(NetworkInterfaceEnum version)
            {
                int dwSize = 0;

                FieldInfo f = typeof(Table).GetField("dwNumEntries");
                PInvoke.GetExtendedTcpTable(IntPtr.Zero, ref dwSize, bSort: true, version.InterfaceValue, TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL, 0);
                IntPtr ptrTable = Marshal.AllocHGlobal(dwSize);
                Row[] rows;

                try
                {
                    uint dwRetValue = PInvoke.GetExtendedTcpTable(ptrTable, ref dwSize, bSort: true, version.InterfaceValue, TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL, 0);
                    if (dwRetValue != 0)
                    {
                        return new List<Row>();
                    }

                    Table pTcpTable = (Table)Marshal.PtrToStructure(ptrTable, typeof(Table));
                    int structSize = Marshal.SizeOf(typeof(Row));

                    uint dwLoop = (uint)f.GetValue(pTcpTable);
                    rows = new Row[dwLoop];
                    // Skips only the 4-byte count instead of asking OffsetOf. This matches the PID
                    // tables that this method requests, whose rows need no padding after
                    // dwNumEntries.
                    IntPtr ptrTemp = ptrTable + 4;

                    for (int i = 0; i < dwLoop; i++)
                    {
                        Row row = (Row)Marshal.PtrToStructure(ptrTemp, typeof(Row));
                        //Capture the data to the new object

                        rows[i] = row;

                        ptrTemp = (IntPtr)((long)ptrTemp + structSize);   //next entry
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrTable);
                }

                if (rows == null)
                {
                    return new List<Row>();
                }

                List<Row> rowsOutput = rows.ToList();

                return rowsOutput;
            }

            /// <summary>
            /// The UDP counterpart of GetTcpAllOriginal, fixed to UDP_TABLE_OWNER_PID. It uses the
            /// same early empty return on error and frees the buffer in finally.
            /// </summary>
            private List<Row> GetUdpAllOriginal<Row, Table>(NetworkInterfaceEnum version)
            {
                int dwSize = 0;

                FieldInfo f = typeof(Table).GetField("dwNumEntries");
                PInvoke.GetExtendedUdpTable(IntPtr.Zero, out dwSize, bSort: true, version.InterfaceValue, UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID, reserved: 0);


                IntPtr ptrTable = Marshal.AllocHGlobal(dwSize);
                Row[] rows;

                try
                {
                    uint dwRetValue = PInvoke.GetExtendedUdpTable(ptrTable, out dwSize, bSort: true, version.InterfaceValue, UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID, reserved: 0);
                    if (dwRetValue != 0)
                    {
                        return new List<Row>();
                    }

                    //struct containing UDP entries
                    Table pUdpTable = (Table)Marshal.PtrToStructure(ptrTable, typeof(Table));
                    int structSize = Marshal.SizeOf(typeof(Row));


                    uint dwLoop = (uint)f.GetValue(pUdpTable);
                    rows = new Row[dwLoop];
                    // As in GetTcpAllOriginal, the PID rows begin directly after the 4-byte count.
                    IntPtr ptrTemp = ptrTable + 4;

                    for (int i = 0; i < dwLoop; i++)
                    {
                        Row row = (Row)Marshal.PtrToStructure(ptrTemp, typeof(Row));

                        rows[i] = row;

                        ptrTemp = (IntPtr)((long)ptrTemp + structSize);   //next entry
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrTable);
                }


                if (rows == null)
                {
                    return new List<Row>();
                }

                List<Row> rowsOutput = rows.ToList();

                return rowsOutput;
            }


            #region Destructors // Disposal
            /// <summary>
            /// Only calls Dispose, which only suppresses finalization. No native memory outlives a
            /// reader call, so there is nothing to free here.
            /// </summary>
            ~IPHelperWrapper()
            {
                Dispose();
            }

            public void Dispose()
            {
                GC.SuppressFinalize(this);
            }
            #endregion
        }

        /// <summary>
        /// A mutable struct built from one native row by the matching constructor, each of which
        /// assigns every field. Copies are independent, so SetConnectionType and the cached
        /// friendly text affect only the instance they are called on, not another copy such as one
        /// held in a list.
        /// </summary>
        public struct NetworkConnectionWrapper
        {
            /// <summary>
            /// Joins the process ID, the protocol name and the local address and port with dots,
            /// and for TCP rows the remote address and port as well. Rows with equal values produce
            /// equal Keys.
            /// </summary>
            public string Key { get; private set; }

            INetworkConnectionType m_connection_type;

            uint m_local_address_uint;

            uint m_local_port_uint;

            NetworkInterfaceEnum m_inferface;

            uint m_process_id;

            ProtocolType m_protocol;

            /// <summary>
            /// Null for UDP rows, which have no remote endpoint.
            /// </summary>
            uint? m_remote_address_uint;

            uint? m_remote_port_uint;

            bool m_module;

            /// <summary>
            /// For IPv4 TCP rows and the IPv4 UDP module row it is rebuilt from the uint. For the
            /// other rows it is the array the marshaler produced.
            /// </summary>
            byte[] m_local_address_byte;

            /// <summary>
            /// The same array that was handed to ConvertByte, so its first two bytes end up
            /// swapped.
            /// </summary>
            byte[] m_local_port_byte;

            byte[] m_remote_address_byte;

            byte[] m_remote_port_byte;

            TcpState? m_tcp_state;

            uint? m_tcp6_local_scope_id;

            uint? m_tcp6_remote_scope_id;

            /// <summary>
            /// A lazily filled cache for GetUserFriendlyLocalAddress, null until the first call on
            /// this instance.
            /// </summary>
            string m_local_ipaddress_userfriendly;

            string m_remote_ipaddress_userfriendly;

            IPEndpointWrapper m_local_ipaddress_wrapper;

            IPEndpointWrapper m_remote_ipaddress_wrapper;

            ulong[] m_owning_module_info;

            ulong m_li_create_timestamp;

            DateTime m_li_create_timestamp_datetime;

            /// <summary>
            /// Set only by the two UDP module constructors; null for every other row.
            /// </summary>
            bool? m_specific_port_bind;

            public byte[] LocalAddress { get { return this.m_local_address_byte; } }

            public uint LocalPort { get { return this.m_local_port_uint; } }

            public uint ProcessID { get { return this.m_process_id; } }

            public NetworkInterfaceEnum Interface { get { return this.m_inferface; } }

            public ProtocolType Protocol { get { return this.m_protocol; } }

            public INetworkConnectionType ConnectionType { get { return this.m_connection_type; } }

            public IPEndpointWrapper LocalIPAddress { get { return this.m_local_ipaddress_wrapper; } }

            public IPEndpointWrapper RemoteIPAddress { get { return this.m_remote_ipaddress_wrapper; } }
            
            public TcpState? State { get { return this.m_tcp_state; } }

            public byte[] RemoteAddress { get { return this.m_remote_address_byte; } }

            public uint? RemotePort { get { return this.m_remote_port_uint; } }

            public uint? LocalScopeID { get { return this.m_tcp6_local_scope_id; } }
            public uint? RemoteScopeID { get { return this.m_tcp6_remote_scope_id; } }

            public bool IsModule { get { return this.m_module; } }

            public ulong[] OwningModuleInfo { get { return this.m_owning_module_info; } }

            /// <summary>
            /// DateTime.FromFileTime treats the value as 100-nanosecond ticks from the FILETIME
            /// epoch and converts the result to local time. Non-module rows hold 0, which gives the
            /// epoch itself. A value above long.MaxValue turns negative in the cast and makes
            /// FromFileTime throw.
            /// </summary>
            public DateTime CreateTimestamp { get { return DateTime.FromFileTime((long)this.m_li_create_timestamp); } }

            public bool? SpecificPortBind { get { return this.m_specific_port_bind; } }

            /// <summary>
            /// The ports come from ConvertByte and the address bytes from the network-order uint.
            /// The Key is built first, and DetermineConnectionType runs last because it reads the
            /// finished endpoint wrappers and may add this row to ListeningPorts.
            /// </summary>
            public NetworkConnectionWrapper(MIB_TCPROW_OWNER_PID connection)
            {
                this.m_inferface = NetworkInterfaceEnum.AF_INET;

                this.m_protocol = ProtocolType.TCP;

                this.m_tcp_state = connection.state;
                this.m_process_id = connection.dwOwningPid;
                this.m_tcp6_local_scope_id = null;
                this.m_tcp6_remote_scope_id = null;
                this.m_module = false;
                this.m_owning_module_info = null;
                this.m_li_create_timestamp = 0;
                this.m_li_create_timestamp_datetime = default(DateTime);
                this.m_specific_port_bind = null;

                this.m_local_address_uint = connection.localAddr;
                // The network-order uint is copied byte for byte, so the byte array holds the
                // plain dotted-quad order.
                this.m_local_address_byte = BitConverter.GetBytes(this.m_local_address_uint);
                this.m_local_port_byte = connection.localPort;
                this.m_local_port_uint = IPHelperWrapper.ConvertByte(this.m_local_port_byte);
                this.m_remote_address_uint = connection.remoteAddr;
                this.m_remote_address_byte = BitConverter.GetBytes(this.m_remote_address_uint.Value);
                this.m_remote_port_byte = connection.remotePort;
                this.m_remote_port_uint = IPHelperWrapper.ConvertByte(this.m_remote_port_byte);
                
                this.m_local_ipaddress_wrapper = new IPEndpointWrapper(connection.localAddr, this.m_local_port_uint);
                this.m_remote_ipaddress_wrapper = new IPEndpointWrapper(connection.remoteAddr, this.m_remote_port_uint.Value);

                this.m_local_ipaddress_userfriendly = null;
                this.m_remote_ipaddress_userfriendly = null;

                // For example, process 4321 on local port 443 gives "4321.TCP.", the local
                // address, ".443.", the remote address, a dot and the remote port. The protocol
                // prints as its enum name.
                this.Key = $"{this.m_process_id}.{this.m_protocol}.{this.m_local_ipaddress_wrapper.Address}.{this.m_local_port_uint}.{this.m_remote_ipaddress_wrapper.Address}.{this.m_remote_port_uint}";

                this.m_connection_type = NetworkConnectionWrapper.DetermineConnectionType(this.m_protocol, this.m_local_ipaddress_wrapper, this.m_remote_ipaddress_wrapper);
            }

            /// <summary>
            /// Keeps the 16 marshaled address bytes and both scope IDs. Each uint address field
            /// holds only the first four bytes, with the first two swapped, read from a Clone so
            /// the stored array stays in network order.
            /// </summary>
            public NetworkConnectionWrapper(MIB_TCP6ROW_OWNER_PID connection)
            {
                this.m_inferface = NetworkInterfaceEnum.AF_INET6;

                this.m_protocol = ProtocolType.TCP;

                this.m_tcp_state = connection.state;
                this.m_process_id = connection.dwOwningPid;
                this.m_tcp6_local_scope_id = connection.LocalScopeID;
                this.m_tcp6_remote_scope_id = connection.RemoteScopeID;
                this.m_module = false;
                this.m_owning_module_info = null;
                this.m_li_create_timestamp = 0;
                this.m_li_create_timestamp_datetime = default(DateTime);
                this.m_specific_port_bind = null;

                this.m_local_address_byte = connection.localAddr;
                this.m_local_address_uint = IPHelperWrapper.ConvertByte((byte[])this.m_local_address_byte.Clone());
                this.m_local_port_byte = connection.localPort;
                this.m_local_port_uint = IPHelperWrapper.ConvertByte(this.m_local_port_byte);
                this.m_remote_address_byte = connection.remoteAddr;
                this.m_remote_address_uint = IPHelperWrapper.ConvertByte((byte[])this.m_remote_address_byte.Clone());
                this.m_remote_port_byte = connection.remotePort;
                this.m_remote_port_uint = IPHelperWrapper.ConvertByte(this.m_remote_port_byte);

                this.m_local_ipaddress_wrapper = new IPEndpointWrapper(connection.localAddr, this.m_local_port_uint);
                this.m_remote_ipaddress_wrapper = new IPEndpointWrapper(connection.remoteAddr, this.m_remote_port_uint.Value);

                this.m_local_ipaddress_userfriendly = null;
                this.m_remote_ipaddress_userfriendly = null;

                this.Key = $"{this.m_process_id}.{this.m_protocol}.{this.m_local_ipaddress_wrapper.Address}.{this.m_local_port_uint}.{this.m_remote_ipaddress_wrapper.Address}.{this.m_remote_port_uint}";

                this.m_connection_type = NetworkConnectionWrapper.DetermineConnectionType(this.m_protocol, this.m_local_ipaddress_wrapper, this.m_remote_ipaddress_wrapper);
            }

            /// <summary>
            /// A UDP row has no remote endpoint, so the remote fields are null, the remote wrapper
            /// is default and the Key ends at the local port. Classification runs before the Key
            /// here, the reverse of the TCP constructors, but neither step reads the other's
            /// result.
            /// </summary>
            public NetworkConnectionWrapper(MIB_UDPROW_OWNER_PID connection)
            {
                this.m_inferface = NetworkInterfaceEnum.AF_INET;

                this.m_protocol = ProtocolType.UDP;

                this.m_tcp_state = null;
                this.m_process_id = connection.dwOwningPid;
                this.m_tcp6_local_scope_id = null;
                this.m_tcp6_remote_scope_id = null;
                this.m_module = false;
                this.m_owning_module_info = null;
                this.m_li_create_timestamp = 0;
                this.m_li_create_timestamp_datetime = default(DateTime);
                this.m_specific_port_bind = null;

                this.m_local_address_byte = connection.localAddr;
                // This row marshals the address as four bytes, so the uint is taken from a clone
                // with its first two bytes swapped, leaving the stored array untouched.
                this.m_local_address_uint = IPHelperWrapper.ConvertByte((byte[])this.m_local_address_byte.Clone());
                this.m_local_port_byte = connection.localPort;
                this.m_local_port_uint = IPHelperWrapper.ConvertByte(this.m_local_port_byte);
                this.m_remote_address_byte = null;
                this.m_remote_address_uint = null;
                this.m_remote_port_byte = null;
                this.m_remote_port_uint = null;

                this.m_local_ipaddress_wrapper = new IPEndpointWrapper(connection.localAddr, this.m_local_port_uint);
                this.m_remote_ipaddress_wrapper = default(IPEndpointWrapper);

                this.m_local_ipaddress_userfriendly = null;
                this.m_remote_ipaddress_userfriendly = null;

                this.m_connection_type = NetworkConnectionWrapper.DetermineConnectionType(this.m_protocol, this.m_local_ipaddress_wrapper, this.m_remote_ipaddress_wrapper);

                this.Key = $"{this.m_process_id}.{this.m_protocol}.{this.m_local_ipaddress_wrapper.Address}.{this.m_local_port_uint}";
            }

            /// <summary>
            /// Like the IPv4 UDP constructor, plus the local scope ID; RemoteScopeID stays null.
            /// </summary>
            public NetworkConnectionWrapper(MIB_UDP6ROW_OWNER_PID connection)
            {
                this.m_inferface = NetworkInterfaceEnum.AF_INET6;

                this.m_protocol = ProtocolType.UDP;

                this.m_tcp_state = null;
                this.m_process_id = connection.dwOwningPid;
                this.m_tcp6_local_scope_id = connection.LocalScopeID;
                this.m_tcp6_remote_scope_id = null;
                this.m_module = false;
                this.m_owning_module_info = null;
                this.m_li_create_timestamp = 0;
                this.m_li_create_timestamp_datetime = default(DateTime);
                this.m_specific_port_bind = null;

                this.m_local_address_byte = connection.localAddr;
                this.m_local_address_uint = IPHelperWrapper.ConvertByte((byte[])this.m_local_address_byte.Clone());
                this.m_local_port_byte = connection.localPort;
                this.m_local_port_uint = IPHelperWrapper.ConvertByte(this.m_local_port_byte);
                this.m_remote_address_uint = null;
                this.m_remote_address_byte = null;
                this.m_remote_port_byte = null;
                this.m_remote_port_uint = null;
                
                this.m_local_ipaddress_wrapper = new IPEndpointWrapper(connection.localAddr, this.m_local_port_uint);
                this.m_remote_ipaddress_wrapper = default(IPEndpointWrapper);

                this.m_local_ipaddress_userfriendly = null;
                this.m_remote_ipaddress_userfriendly = null;
                
                this.m_connection_type = NetworkConnectionWrapper.DetermineConnectionType(this.m_protocol, this.m_local_ipaddress_wrapper, this.m_remote_ipaddress_wrapper);

                this.Key = $"{this.m_process_id}.{this.m_protocol}.{this.m_local_ipaddress_wrapper.Address}.{this.m_local_port_uint}";
            }

            /// <summary>
            /// Decodes the row as the IPv4 PID constructor does and adds the module data: IsModule
            /// true, the raw timestamp and the module info array. The wrapper shares the row's
            /// array reference rather than copying it.
            /// </summary>
            public NetworkConnectionWrapper(MIB_TCPROW_OWNER_MODULE connection)
            {
                this.m_inferface = NetworkInterfaceEnum.AF_INET;

                this.m_protocol = ProtocolType.TCP;

                this.m_tcp_state = connection.state;
                this.m_process_id = connection.dwOwningPid;
                this.m_tcp6_local_scope_id = null;
                this.m_tcp6_remote_scope_id = null;
                this.m_module = true;
                this.m_owning_module_info = connection.OwningModuleInfo;
                this.m_li_create_timestamp = connection.liCreateTimestamp;
                this.m_li_create_timestamp_datetime = default(DateTime);
                this.m_specific_port_bind = null;

                this.m_local_address_uint = connection.localAddr;
                this.m_local_address_byte = BitConverter.GetBytes(this.m_local_address_uint);
                this.m_local_port_byte = connection.localPort;
                this.m_local_port_uint = IPHelperWrapper.ConvertByte(this.m_local_port_byte);
                this.m_remote_address_uint = connection.remoteAddr;
                this.m_remote_address_byte = BitConverter.GetBytes(this.m_remote_address_uint.Value);
                this.m_remote_port_byte = connection.remotePort;
                this.m_remote_port_uint = IPHelperWrapper.ConvertByte(this.m_remote_port_byte);

                this.m_local_ipaddress_wrapper = new IPEndpointWrapper(connection.localAddr, this.m_local_port_uint);
                this.m_remote_ipaddress_wrapper = new IPEndpointWrapper(connection.remoteAddr, this.m_remote_port_uint.Value);

                this.m_local_ipaddress_userfriendly = null;
                this.m_remote_ipaddress_userfriendly = null;

                this.Key = $"{this.m_process_id}.{this.m_protocol}.{this.m_local_ipaddress_wrapper.Address}.{this.m_local_port_uint}.{this.m_remote_ipaddress_wrapper.Address}.{this.m_remote_port_uint}";

                this.m_connection_type = NetworkConnectionWrapper.DetermineConnectionType(this.m_protocol, this.m_local_ipaddress_wrapper, this.m_remote_ipaddress_wrapper);
            }

            /// <summary>
            /// Decodes the row as the IPv6 PID constructor does, plus the module flag, timestamp
            /// and module info.
            /// </summary>
            public NetworkConnectionWrapper(MIB_TCP6ROW_OWNER_MODULE connection)
            {
                this.m_inferface = NetworkInterfaceEnum.AF_INET6;

                this.m_protocol = ProtocolType.TCP;

                this.m_tcp_state = connection.state;
                this.m_process_id = connection.dwOwningPid;
                this.m_tcp6_local_scope_id = connection.LocalScopeID;
                this.m_tcp6_remote_scope_id = connection.RemoteScopeID;
                this.m_module = true;
                this.m_owning_module_info = connection.OwningModuleInfo;
                this.m_li_create_timestamp = connection.liCreateTimestamp;
                this.m_li_create_timestamp_datetime = default(DateTime);
                this.m_specific_port_bind = null;

                this.m_local_address_byte = connection.localAddr;
                this.m_local_address_uint = IPHelperWrapper.ConvertByte((byte[])this.m_local_address_byte.Clone());
                this.m_local_port_byte = connection.localPort;
                this.m_local_port_uint = IPHelperWrapper.ConvertByte(this.m_local_port_byte);
                this.m_remote_address_byte = connection.remoteAddr;
                this.m_remote_address_uint = IPHelperWrapper.ConvertByte((byte[])this.m_remote_address_byte.Clone());
                this.m_remote_port_byte = connection.remotePort;
                this.m_remote_port_uint = IPHelperWrapper.ConvertByte(this.m_remote_port_byte);

                this.m_local_ipaddress_wrapper = new IPEndpointWrapper(connection.localAddr, this.m_local_port_uint);
                this.m_remote_ipaddress_wrapper = new IPEndpointWrapper(connection.remoteAddr, this.m_remote_port_uint.Value);
                
                this.m_local_ipaddress_userfriendly = null;
                this.m_remote_ipaddress_userfriendly = null;

                this.Key = $"{this.m_process_id}.{this.m_protocol}.{this.m_local_ipaddress_wrapper.Address}.{this.m_local_port_uint}.{this.m_remote_ipaddress_wrapper.Address}.{this.m_remote_port_uint}";

                this.m_connection_type = NetworkConnectionWrapper.DetermineConnectionType(this.m_protocol, this.m_local_ipaddress_wrapper, this.m_remote_ipaddress_wrapper);
            }

            public NetworkConnectionWrapper(MIB_UDPROW_OWNER_MODULE connection)
            {
                this.m_inferface = NetworkInterfaceEnum.AF_INET;

                this.m_protocol = ProtocolType.UDP;

                this.m_tcp_state = null;
                this.m_process_id = connection.dwOwningPid;
                this.m_tcp6_local_scope_id = null;
                this.m_tcp6_remote_scope_id = null;
                this.m_module = true;
                this.m_owning_module_info = connection.OwningModuleInfo;
                this.m_li_create_timestamp = connection.liCreateTimestamp;
                this.m_li_create_timestamp_datetime = default(DateTime);
                // Any nonzero native flag becomes true and 0 becomes false. Only the module
                // constructors assign a non-null value here.
                this.m_specific_port_bind = (connection.SpecificPortBind != 0);

                this.m_local_address_uint = connection.localAddr;
                this.m_local_address_byte = BitConverter.GetBytes(this.m_local_address_uint);
                this.m_local_port_byte = connection.localPort;
                this.m_local_port_uint = IPHelperWrapper.ConvertByte(this.m_local_port_byte);
                this.m_remote_address_byte = null;
                this.m_remote_address_uint = null;
                this.m_remote_port_byte = null;
                this.m_remote_port_uint = null;

                this.m_local_ipaddress_wrapper = new IPEndpointWrapper(connection.localAddr, this.m_local_port_uint);
                this.m_remote_ipaddress_wrapper = default(IPEndpointWrapper);

                this.m_local_ipaddress_userfriendly = null;
                this.m_remote_ipaddress_userfriendly = null;
                
                this.m_connection_type = NetworkConnectionWrapper.DetermineConnectionType(this.m_protocol, this.m_local_ipaddress_wrapper, this.m_remote_ipaddress_wrapper);

                this.Key = $"{this.m_process_id}.{this.m_protocol}.{this.m_local_ipaddress_wrapper.Address}.{this.m_local_port_uint}";
            }

            /// <summary>
            /// Decodes the row as the IPv6 UDP constructor does, plus the module flag, timestamp,
            /// module info and SpecificPortBind.
            /// </summary>
            public NetworkConnectionWrapper(MIB_UDP6ROW_OWNER_MODULE connection)
            {
                this.m_inferface = NetworkInterfaceEnum.AF_INET6;

                this.m_protocol = ProtocolType.UDP;

                this.m_tcp_state = null;
                this.m_process_id = connection.dwOwningPid;
                this.m_tcp6_local_scope_id = connection.LocalScopeID;
                this.m_tcp6_remote_scope_id = null;
                this.m_module = true;
                this.m_owning_module_info = connection.OwningModuleInfo;
                this.m_li_create_timestamp = connection.liCreateTimestamp;
                this.m_li_create_timestamp_datetime = default(DateTime);
                this.m_specific_port_bind = (connection.SpecificPortBind != 0);

                this.m_local_address_byte = connection.localAddr;
                this.m_local_address_uint = IPHelperWrapper.ConvertByte((byte[])this.m_local_address_byte.Clone());
                this.m_local_port_byte = connection.localPort;
                this.m_local_port_uint = IPHelperWrapper.ConvertByte(this.m_local_port_byte);
                this.m_remote_address_uint = null;
                this.m_remote_address_byte = null;
                this.m_remote_port_byte = null;
                this.m_remote_port_uint = null;

                this.m_local_ipaddress_wrapper = new IPEndpointWrapper(connection.localAddr, this.m_local_port_uint);
                this.m_remote_ipaddress_wrapper = default(IPEndpointWrapper);

                this.m_local_ipaddress_userfriendly = null;
                this.m_remote_ipaddress_userfriendly = null;
                
                this.m_connection_type = NetworkConnectionWrapper.DetermineConnectionType(this.m_protocol, this.m_local_ipaddress_wrapper, this.m_remote_ipaddress_wrapper);

                this.Key = $"{this.m_process_id}.{this.m_protocol}.{this.m_local_ipaddress_wrapper.Address}.{this.m_local_port_uint}";
            }



            /// <summary>
            /// Computes the text on the first call and caches it in this struct instance.
            /// IsNullOrEmpty treats an empty result as unset, so an empty address text is
            /// recomputed on every call. Only the exact text "::1" is relabeled; any other address,
            /// IPv4 loopback included, is returned as its address text.
            /// </summary>
            public string GetUserFriendlyLocalAddress()
            {
                if (string.IsNullOrEmpty(this.m_local_ipaddress_userfriendly))
                {
                    // The IPv6 loopback address text "::1" is shown as "<family> Loopback", for
                    // example "IPv6 Loopback".
                    if (this.LocalIPAddress.Address == "::1")
                    {
                        this.m_local_ipaddress_userfriendly = $"{this.Interface} Loopback";
                    }
                    else
                    {
                        this.m_local_ipaddress_userfriendly = this.LocalIPAddress.Address;
                    }
                }

                return m_local_ipaddress_userfriendly;
            }

            /// <summary>
            /// Applies the same caching and the same "::1" rule as the local version, this time to
            /// the remote endpoint wrapper.
            /// </summary>
            public string GetUserFriendlyRemoteAddress()
            {
                if (string.IsNullOrEmpty(this.m_remote_ipaddress_userfriendly))
                {
                    if (this.RemoteIPAddress.Address == "::1")
                    {
                        this.m_remote_ipaddress_userfriendly = $"{this.Interface} Loopback";
                    }
                    else
                    {
                        this.m_remote_ipaddress_userfriendly = this.RemoteIPAddress.Address;
                    }
                }

                return m_remote_ipaddress_userfriendly;
            }

            /// <summary>
            /// Replaces the classification the constructor chose, for example with TcpConnection or
            /// UdpConnection, without touching ListeningPorts.
            /// </summary>
            public void SetConnectionType(INetworkConnectionType type)
            {
                this.m_connection_type = type;
            }

            /// <summary>
            /// Classifies by protocol and by whether the remote endpoint is set, with a side
            /// effect: each TCP listener's local address is added under its port to the static
            /// ListeningPorts. A TCP row whose remote side is a remote peer counts as incoming only
            /// if its local address and port are already recorded there. For example, a listener on
            /// port 80 wrapped first, then a remote peer on local port 80, gives
            /// TcpIncomingConnection; in the reverse order the second row gives
            /// TcpOutgoingConnection.
            /// </summary>
            public static INetworkConnectionType DetermineConnectionType(ProtocolType protocol, IPEndpointWrapper local, IPEndpointWrapper remote)
            {
                if (protocol == ProtocolType.UDP && !remote.IsSet)
                {
                    // UDP Listeners
                    return INetworkConnectionType.UdpListener;
                }
                else if (protocol == ProtocolType.TCP)
                {
                    if (!remote.IsSet)
                    {
                        // TCP Listeners
                        NetworkStatistics.ListeningPorts[(int)local.Port].Add(local.Address);

                        // Any TCP row whose remote endpoint is unset counts as a listener,
                        // whatever its TcpState says.
                        return INetworkConnectionType.TcpListener;
                    }
                    else if (remote.IsRemote && NetworkStatistics.ListeningPorts.ContainsEndpoint(local.Address, (int)local.Port))
                    {
                        // Incoming Connections

                        return INetworkConnectionType.TcpIncomingConnection;
                    }
                    else
                    {
                        // Outgoing Connections

                        return INetworkConnectionType.TcpOutgoingConnection;
                    }
                }

                // Reached for UDP rows whose remote endpoint is set.
                return INetworkConnectionType.Unknown;
            }

            public static List<NetworkConnectionWrapper> Wrap(INetworkStatisticRow[] array)
            {
                return new List<NetworkConnectionWrapper>();
            }
        }
    }
}
