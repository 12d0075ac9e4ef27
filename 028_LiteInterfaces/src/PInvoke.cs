using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using static LiteInterfaces.NetworkStatistics;

namespace LiteInterfaces
{
    /// <summary>
    /// Native calls of the connection table and COM. On Windows the tables come from
    /// iphlpapi; elsewhere (Mono on Linux) the owner-PID and owner-module tables are built from
    /// /proc/net in the same layout, so the readers above work unchanged (no module data there).
    /// </summary>
    public static class PInvoke
    {
        /// <summary>A console control handler (SetConsoleCtrlHandler): gets the CTRL_* event, returns true when handled.</summary>
        public delegate bool HandlerRoutine(uint dwCtrlType);

        public const uint NO_ERROR = 0;
        public const uint ERROR_NOT_SUPPORTED = 50;
        public const uint ERROR_INSUFFICIENT_BUFFER = 122;

        [DllImport("iphlpapi.dll", EntryPoint = "GetExtendedTcpTable", SetLastError = true)]
        private static extern uint NativeGetExtendedTcpTable(IntPtr pTcpTable, ref int dwOutBufLen, bool sort, int ipVersion, TCP_TABLE_CLASS tblClass, uint reserved);

        [DllImport("iphlpapi.dll", EntryPoint = "GetExtendedUdpTable", SetLastError = true)]
        private static extern uint NativeGetExtendedUdpTable(IntPtr pUdpTable, ref int dwOutBufLen, bool sort, int ipVersion, UDP_TABLE_CLASS tblClass, uint reserved);

        [DllImport("ole32.dll")]
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Error)]
        public static extern int ProgIDFromCLSID([In] ref Guid clsid, [MarshalAs(UnmanagedType.LPWStr)] out string lplpszProgID);

        [DllImport("libc", EntryPoint = "readlink", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static uint GetExtendedTcpTable(IntPtr pTcpTable, ref int dwOutBufLen, bool bSort, int ulAf, TCP_TABLE_CLASS tableClass, uint reserved)
        {
            if (IsWindows)
                return NativeGetExtendedTcpTable(pTcpTable, ref dwOutBufLen, bSort, ulAf, tableClass, reserved);
            bool module;
            switch (tableClass)
            {
                case TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL:
                case TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_LISTENER:
                case TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_CONNECTIONS:
                    module = false;
                    break;
                case TCP_TABLE_CLASS.TCP_TABLE_OWNER_MODULE_ALL:
                case TCP_TABLE_CLASS.TCP_TABLE_OWNER_MODULE_LISTENER:
                case TCP_TABLE_CLASS.TCP_TABLE_OWNER_MODULE_CONNECTIONS:
                    module = true;
                    break;
                default:
                    return ERROR_NOT_SUPPORTED;
            }
            bool listener = tableClass == TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_LISTENER || tableClass == TCP_TABLE_CLASS.TCP_TABLE_OWNER_MODULE_LISTENER;
            bool connections = tableClass == TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_CONNECTIONS || tableClass == TCP_TABLE_CLASS.TCP_TABLE_OWNER_MODULE_CONNECTIONS;

            bool v6 = ulAf == NetworkInterfaceEnum.AF_INET6.InterfaceValue;
            var rows = Snapshot((v6 ? "tcp6" : "tcp") + tableClass, v6 ? "tcp6" : "tcp", bSort, pTcpTable == IntPtr.Zero)
                .Where(r => !(listener || connections) || listener == (r.State == 2));
            object[] table;
            Type tabletype;
            if (v6 && module)
            {
                table = rows.Select(r => (object)new MIB_TCP6ROW_OWNER_MODULE
                {
                    localAddr = r.Local, LocalScopeID = 0, localPort = PortBytes(r.LocalPort),
                    remoteAddr = r.Remote, RemoteScopeID = 0, remotePort = PortBytes(r.RemotePort),
                    state = (System.Net.NetworkInformation.TcpState)r.State, dwOwningPid = r.Pid,
                    liCreateTimestamp = r.Created, OwningModuleInfo = new ulong[16],
                }).ToArray();
                tabletype = typeof(MIB_TCP6TABLE_OWNER_MODULE);
            }
            else if (v6)
            {
                table = rows.Select(r => (object)new MIB_TCP6ROW_OWNER_PID
                {
                    localAddr = r.Local, LocalScopeID = 0, localPort = PortBytes(r.LocalPort),
                    remoteAddr = r.Remote, RemoteScopeID = 0, remotePort = PortBytes(r.RemotePort),
                    state = (System.Net.NetworkInformation.TcpState)r.State, dwOwningPid = r.Pid,
                }).ToArray();
                tabletype = typeof(MIB_TCP6TABLE_OWNER_PID);
            }
            else if (module)
            {
                table = rows.Select(r => (object)new MIB_TCPROW_OWNER_MODULE
                {
                    state = (System.Net.NetworkInformation.TcpState)r.State,
                    localAddr = BitConverter.ToUInt32(r.Local, 0), localPort = PortBytes(r.LocalPort),
                    remoteAddr = BitConverter.ToUInt32(r.Remote, 0), remotePort = PortBytes(r.RemotePort),
                    dwOwningPid = r.Pid, liCreateTimestamp = r.Created, OwningModuleInfo = new ulong[16],
                }).ToArray();
                tabletype = typeof(MIB_TCPTABLE_OWNER_MODULE);
            }
            else
            {
                table = rows.Select(r => (object)new MIB_TCPROW_OWNER_PID
                {
                    state = (System.Net.NetworkInformation.TcpState)r.State,
                    localAddr = BitConverter.ToUInt32(r.Local, 0), localPort = PortBytes(r.LocalPort),
                    remoteAddr = BitConverter.ToUInt32(r.Remote, 0), remotePort = PortBytes(r.RemotePort),
                    dwOwningPid = r.Pid,
                }).ToArray();
                tabletype = typeof(MIB_TCPTABLE_OWNER_PID);
            }
            return WriteTable(pTcpTable, ref dwOutBufLen, table, tabletype);
        }

        public static uint GetExtendedUdpTable(IntPtr pUdpTable, out int dwOutBufLen, bool bSort, int ulAf, UDP_TABLE_CLASS tableClass, uint reserved)
        {
            dwOutBufLen = 0;
            if (IsWindows)
            {
                // The first call asks for the size with an empty buffer; the second passes the
                // size it was given back, which the table readers keep in their own variable.
                dwOutBufLen = pUdpTable == IntPtr.Zero ? 0 : s_udp_size;
                uint result = NativeGetExtendedUdpTable(pUdpTable, ref dwOutBufLen, bSort, ulAf, tableClass, reserved);
                s_udp_size = dwOutBufLen;
                return result;
            }
            if (tableClass != UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID && tableClass != UDP_TABLE_CLASS.UDP_TABLE_OWNER_MODULE)
                return ERROR_NOT_SUPPORTED;
            bool module = tableClass == UDP_TABLE_CLASS.UDP_TABLE_OWNER_MODULE;

            bool v6 = ulAf == NetworkInterfaceEnum.AF_INET6.InterfaceValue;
            var rows = Snapshot((v6 ? "udp6" : "udp") + tableClass, v6 ? "udp6" : "udp", bSort, pUdpTable == IntPtr.Zero);
            object[] table;
            Type tabletype;
            if (v6 && module)
            {
                table = rows.Select(r => (object)new MIB_UDP6ROW_OWNER_MODULE { localAddr = r.Local, LocalScopeID = 0, localPort = PortBytes(r.LocalPort), dwOwningPid = r.Pid, liCreateTimestamp = r.Created, OwningModuleInfo = new ulong[16] }).ToArray();
                tabletype = typeof(MIB_UDP6TABLE_OWNER_MODULE);
            }
            else if (v6)
            {
                table = rows.Select(r => (object)new MIB_UDP6ROW_OWNER_PID { localAddr = r.Local, LocalScopeID = 0, localPort = PortBytes(r.LocalPort), dwOwningPid = r.Pid }).ToArray();
                tabletype = typeof(MIB_UDP6TABLE_OWNER_PID);
            }
            else if (module)
            {
                table = rows.Select(r => (object)new MIB_UDPROW_OWNER_MODULE { localAddr = BitConverter.ToUInt32(r.Local, 0), localPort = PortBytes(r.LocalPort), dwOwningPid = r.Pid, liCreateTimestamp = r.Created, OwningModuleInfo = new ulong[16] }).ToArray();
                tabletype = typeof(MIB_UDPTABLE_OWNER_MODULE);
            }
            else
            {
                table = rows.Select(r => (object)new MIB_UDPROW_OWNER_PID { localAddr = r.Local, localPort = PortBytes(r.LocalPort), dwOwningPid = r.Pid }).ToArray();
                tabletype = typeof(MIB_UDPTABLE_OWNER_PID);
            }
            int size = pUdpTable == IntPtr.Zero ? 0 : s_udp_size;
            uint error = WriteTable(pUdpTable, ref size, table, tabletype);
            s_udp_size = size;
            dwOutBufLen = size;
            return error;
        }

        [ThreadStatic]
        private static int s_udp_size;

        [ThreadStatic]
        private static Dictionary<string, List<ProcNetRow>> s_snapshots;

        /// <summary>
        /// The size query (no buffer) and the fill call that follows it see one reading of the
        /// table: the query reads it and keeps it for the fill call. Sockets opened between the
        /// two calls (other processes, other threads) would otherwise make the table outgrow the
        /// buffer sized for it, and the readers give back no rows at all then.
        /// </summary>
        private static List<ProcNetRow> Snapshot(string key, string table, bool sort, bool sizequery)
        {
            s_snapshots = s_snapshots ?? new Dictionary<string, List<ProcNetRow>>();
            if (!sizequery && s_snapshots.TryGetValue(key, out List<ProcNetRow> kept))
            {
                s_snapshots.Remove(key);
                return kept;
            }
            List<ProcNetRow> rows = ReadProcNet(table, sort);
            if (sizequery)
                s_snapshots[key] = rows;
            return rows;
        }

        /// <summary>
        /// The table layout: the entry count, then the rows from where the table struct places
        /// its Table field (4, or 8 for the module rows, which hold 8-byte fields). Too small a
        /// buffer gives ERROR_INSUFFICIENT_BUFFER and the size needed.
        /// </summary>
        private static uint WriteTable(IntPtr buffer, ref int size, object[] rows, Type tabletype)
        {
            Type rowtype = tabletype.GetField("Table").FieldType;
            rowtype = rowtype.IsArray ? rowtype.GetElementType() : rowtype;
            int rowsize = Marshal.SizeOf(rowtype);
            int offset = (int)Marshal.OffsetOf(tabletype, "Table");
            int needed = offset + rows.Length * rowsize;
            if (buffer == IntPtr.Zero || size < needed)
            {
                size = needed;
                return ERROR_INSUFFICIENT_BUFFER;
            }
            Marshal.WriteInt32(buffer, rows.Length);
            for (int i = 0; i < rows.Length; i++)
                Marshal.StructureToPtr(rows[i], (IntPtr)((long)buffer + offset + (long)i * rowsize), false);
            return NO_ERROR;
        }

        /// <summary>Ports are kept in network order in the first two of four bytes.</summary>
        private static byte[] PortBytes(int port) => new byte[] { (byte)(port >> 8), (byte)(port & 0xFF), 0, 0 };

        private struct ProcNetRow
        {
            public byte[] Local;
            public int LocalPort;
            public byte[] Remote;
            public int RemotePort;
            public int State;
            public uint Pid;
            /// <summary>No socket creation time is kept; its process's start (FILETIME) is the nearest.</summary>
            public ulong Created;
        }

        // /proc/net/tcp state numbers to the MIB_TCP_STATE values.
        private static readonly Dictionary<int, int> s_states = new Dictionary<int, int>
        {
            { 0x01, 5 }, { 0x02, 3 }, { 0x03, 4 }, { 0x04, 6 }, { 0x05, 7 }, { 0x06, 11 },
            { 0x07, 1 }, { 0x08, 8 }, { 0x09, 10 }, { 0x0A, 2 }, { 0x0B, 9 },
        };

        private static List<ProcNetRow> ReadProcNet(string table, bool sort)
        {
            var rows = new List<ProcNetRow>();
            string path = "/proc/net/" + table;
            if (!File.Exists(path))
                return rows;
            Dictionary<string, uint> owners = SocketOwners();
            var starts = new Dictionary<uint, ulong>();
            foreach (string line in File.ReadAllLines(path).Skip(1))
            {
                string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 10)
                    continue;
                ParseEndpoint(f[1], out byte[] local, out int localport);
                ParseEndpoint(f[2], out byte[] remote, out int remoteport);
                int state = int.Parse(f[3], NumberStyles.HexNumber);
                owners.TryGetValue(f[9], out uint pid);
                rows.Add(new ProcNetRow
                {
                    Local = local, LocalPort = localport, Remote = remote, RemotePort = remoteport,
                    State = table.StartsWith("tcp") ? (s_states.TryGetValue(state, out int s) ? s : 0) : 0,
                    Pid = pid,
                    Created = starts.TryGetValue(pid, out ulong start) ? start : (starts[pid] = ProcessStart(pid)),
                });
            }
            if (sort)
                rows = rows.OrderBy(r => new System.Net.IPAddress(r.Local).ToString()).ThenBy(r => r.LocalPort).ToList();
            return rows;
        }

        /// <summary>
        /// "0100007F:1F90": each group of eight hex digits is one 32-bit word of the address as
        /// the kernel keeps it in memory, then the port.
        /// </summary>
        private static void ParseEndpoint(string text, out byte[] address, out int port)
        {
            string[] parts = text.Split(':');
            var bytes = new List<byte>();
            for (int i = 0; i < parts[0].Length; i += 8)
                bytes.AddRange(BitConverter.GetBytes(uint.Parse(parts[0].Substring(i, 8), NumberStyles.HexNumber)));
            address = bytes.ToArray();
            port = int.Parse(parts[1], NumberStyles.HexNumber);
        }

        private static ulong ProcessStart(uint pid)
        {
            try
            {
                using (var process = System.Diagnostics.Process.GetProcessById((int)pid))
                    return (ulong)process.StartTime.ToFileTime();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>Socket inode to the id of a process that holds it (/proc/[pid]/fd).</summary>
        private static Dictionary<string, uint> SocketOwners()
        {
            var owners = new Dictionary<string, uint>();
            var buffer = new byte[256];
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                if (!uint.TryParse(Path.GetFileName(dir), out uint pid))
                    continue;
                string[] fds;
                try { fds = Directory.GetFiles(Path.Combine(dir, "fd")); }
                catch (Exception) { continue; }
                foreach (string fd in fds)
                {
                    int n = readlink(fd, buffer, buffer.Length);
                    if (n <= 0)
                        continue;
                    string target = Encoding.ASCII.GetString(buffer, 0, n);
                    if (target.StartsWith("socket:["))
                        owners[target.Substring(8, target.Length - 9)] = pid;
                }
            }
            return owners;
        }
    }
}
