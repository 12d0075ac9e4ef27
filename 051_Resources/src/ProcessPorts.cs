using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CommonInterfaces;
using Debugging;

namespace Resources
{
    /// <summary>
    /// A local port and the process that holds it.
    /// </summary>
    public class ProcessPort
    {
        public string ProcessName { get; set; }
        public int ProcessId { get; set; }
        public int PortNumber { get; set; }
        public string Protocol { get; set; }
    }

    /// <summary>
    /// The map of local ports to processes, read from netstat each time it is asked for
    /// ("netstat -a -n -o" on Windows, "netstat -a -n -p" elsewhere).
    /// </summary>
    public static class ProcessPorts
    {
        public static List<ProcessPort> ProcessPortMap => GetProcessPorts();

        private static List<ProcessPort> GetProcessPorts()
        {
            var ports = new List<ProcessPort>();
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            string output;
            try { output = NetStat.Run(windows ? "-a -n -o" : "-a -n -p"); }
            catch (Exception e)
            {
                LogTrace.WriteWarning("netstat could not be run: " + e.Message);
                return ports;
            }
            foreach (string line in output.Split('\n'))
            {
                string[] columns = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length < 4) continue;
                string protocol = columns[0].ToUpperInvariant();
                if (!protocol.StartsWith("TCP") && !protocol.StartsWith("UDP")) continue;
                // Windows: Proto Local Foreign [State] PID; elsewhere: Proto Recv-Q Send-Q Local Foreign [State] PID/Program
                string local = windows ? columns[1] : columns.Length > 3 ? columns[3] : "";
                string owner = columns[columns.Length - 1];
                int slash = owner.IndexOf('/');
                if (!int.TryParse(slash < 0 ? owner : owner.Substring(0, slash), out int pid)) continue;
                if (!int.TryParse(local.Substring(local.LastIndexOf(':') + 1), out int port)) continue;
                string name = slash >= 0 ? owner.Substring(slash + 1) : null;
                if (name == null)
                {
                    try { name = Process.GetProcessById(pid).ProcessName; }
                    catch (Exception) { name = ""; }
                }
                ports.Add(new ProcessPort { ProcessName = name, ProcessId = pid, PortNumber = port, Protocol = protocol });
            }
            return ports;
        }
    }
}
