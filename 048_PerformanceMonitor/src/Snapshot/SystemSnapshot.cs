using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace Snapshot
{
    /// <summary>
    /// Facts about the operating system taken at one moment (OS version, machine name, processors,
    /// drives, network interfaces), and the differences between two such moments; the "OS Changes"
    /// item reports them.
    /// </summary>
    public class SystemSnapshot
    {
        public Dictionary<string, string> Facts { get; } = new Dictionary<string, string>();

        public static SystemSnapshot Take()
        {
            SystemSnapshot snapshot = new SystemSnapshot();
            snapshot.Facts["OS Version"] = Environment.OSVersion.VersionString;
            snapshot.Facts["Machine Name"] = Environment.MachineName;
            snapshot.Facts["Processor Count"] = Environment.ProcessorCount.ToString();
            foreach (string drive in Environment.GetLogicalDrives())
                snapshot.Facts["Drive " + drive] = "present";
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                snapshot.Facts["Network Interface " + ni.Name] = ni.OperationalStatus.ToString();
            return snapshot;
        }

        /// <summary>
        /// One line per fact that was added, removed or changed since the earlier snapshot, for
        /// example "Network Interface eth0: Up -> Down".
        /// </summary>
        public List<string> ChangesSince(SystemSnapshot earlier)
        {
            List<string> changes = new List<string>();
            foreach (var fact in Facts)
            {
                if (!earlier.Facts.TryGetValue(fact.Key, out string before))
                    changes.Add(fact.Key + ": added (" + fact.Value + ")");
                else if (before != fact.Value)
                    changes.Add(fact.Key + ": " + before + " -> " + fact.Value);
            }
            foreach (var fact in earlier.Facts.Where(f => !Facts.ContainsKey(f.Key)))
                changes.Add(fact.Key + ": removed");
            return changes;
        }
    }
}
