using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace ComputerSnapshot
{
    /// <summary>
    /// A snapshot of one computer for the calculator's "snapshot" function: a tree of its name,
    /// addresses and ping result, and for this machine its operating system, start time and
    /// processor count. An unknown host throws from the address lookup.
    /// </summary>
    public class Snapshot
    {
        public Snapshot(string computer)
        {
            Computer = computer;
        }

        public string Computer { get; }

        public TreeNode GetSnapShot()
        {
            TreeNode root = new TreeNode(Computer) { Name = "Computer" };

            IPAddress[] addresses = Dns.GetHostAddresses(Computer);
            TreeNode addressNode = root.Nodes.Add("Addresses", "Addresses");
            foreach (IPAddress address in addresses)
                addressNode.Nodes.Add(address.ToString());

            using (Ping ping = new Ping())
            {
                PingReply reply = ping.Send(Computer, 1000);
                root.Nodes.Add("Ping", "Ping: " + reply.Status + (reply.Status == IPStatus.Success ? " (" + reply.RoundtripTime + " ms)" : ""));
            }

            bool local = Computer.Equals("localhost", StringComparison.OrdinalIgnoreCase) || Computer.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || addresses.Any(IPAddress.IsLoopback);
            if (local)
            {
                root.Nodes.Add("OperatingSystem", "Operating system: " + Environment.OSVersion);
                root.Nodes.Add("Started", "Started: " + (DateTime.Now - TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue)).ToString());
                root.Nodes.Add("Processors", "Processors: " + Environment.ProcessorCount);
            }
            return root;
        }
    }
}
