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
    /// iphlpapi; elsewhere (Mono on Linux) the owner-PID tables are built from /proc/net in the
    /// same layout, so the readers above work unchanged. The owner-module tables exist only on
    /// Windows.
    /// </summary>
    public static class PInvoke
    {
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
            if (tableClass != TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL && tableClass != TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_LISTENER
                && tableClass != TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_CONNECTIONS)
                return ERROR_NOT_SUPPORTED;

            bool v6 = ulAf == NetworkInterfaceEnum.AF_INET6.InterfaceValue;
            var rows = ReadProcNet(v6 ? "tcp6" : "tcp", bSort).Where(r =>
                tableClass == TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL
                || (tableClass == TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_LISTENER) == (r.State == 2));
            object[] table = v6
                ? rows.Select(r => (object)new MIB_TCP6ROW_OWNER_PID
                {
                    localAddr = r.Local, LocalScopeID = 0, localPort = PortBytes(r.LocalPort),
                    remoteAddr = r.Remote, RemoteScopeID = 0, remotePort = PortBytes(r.RemotePort),
                    state = (System.Net.NetworkInformation.TcpState)r.State, dwOwningPid = r.Pid,
                }).ToArray()
                : rows.Select(r => (object)new MIB_TCPROW_OWNER_PID
                {
                    state = (System.Net.NetworkInformation.TcpState)r.State,
                    localAddr = BitConverter.ToUInt32(r.Local, 0), localPort = PortBytes(r.LocalPort),
                    remoteAddr = BitConverter.ToUInt32(r.Remote, 0), remotePort = PortBytes(r.RemotePort),
                    dwOwningPid = r.Pid,
                }).ToArray();
            return WriteTable(pTcpTable, ref dwOutBufLen, table, v6 ? typeof(MIB_TCP6ROW_OWNER_PID) : typeof(MIB_TCPROW_OWNER_PID));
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
            if (tableClass != UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID)
                return ERROR_NOT_SUPPORTED;

            bool v6 = ulAf == NetworkInterfaceEnum.AF_INET6.InterfaceValue;
            var rows = ReadProcNet(v6 ? "udp6" : "udp", bSort);
            object[] table = v6
                ? rows.Select(r => (object)new MIB_UDP6ROW_OWNER_PID { localAddr = r.Local, LocalScopeID = 0, localPort = PortBytes(r.LocalPort), dwOwningPid = r.Pid }).ToArray()
                : rows.Select(r => (object)new MIB_UDPROW_OWNER_PID { localAddr = r.Local.Concat(new byte[12]).ToArray(), localPort = PortBytes(r.LocalPort), dwOwningPid = r.Pid }).ToArray();
            int size = pUdpTable == IntPtr.Zero ? 0 : s_udp_size;
            uint error = WriteTable(pUdpTable, ref size, table, v6 ? typeof(MIB_UDP6ROW_OWNER_PID) : typeof(MIB_UDPROW_OWNER_PID));
            s_udp_size = size;
            dwOutBufLen = size;
            return error;
        }

        [ThreadStatic]
        private static int s_udp_size;

        /// <summary>
        /// The table layout: the entry count, then the rows from offset 4 (the owner-PID rows
        /// hold 4-byte fields only). Too small a buffer gives ERROR_INSUFFICIENT_BUFFER and the
        /// size needed.
        /// </summary>
        private static uint WriteTable(IntPtr buffer, ref int size, object[] rows, Type rowtype)
        {
            int rowsize = Marshal.SizeOf(rowtype);
            int needed = 4 + rows.Length * rowsize;
            if (buffer == IntPtr.Zero || size < needed)
            {
                size = needed;
                return ERROR_INSUFFICIENT_BUFFER;
            }
            Marshal.WriteInt32(buffer, rows.Length);
            for (int i = 0; i < rows.Length; i++)
                Marshal.StructureToPtr(rows[i], (IntPtr)((long)buffer + 4 + (long)i * rowsize), false);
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
