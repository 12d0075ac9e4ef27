using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace LiteInterfaces
{
    /// <summary>Facts about this computer shown in the tray tools' System Information window.</summary>
    public static class Expert
    {
        public static Dictionary<string, string> GetSystemProperties()
        {
            var properties = new Dictionary<string, string>
            {
                ["Computer Name"] = Environment.MachineName,
                ["Domain"] = Environment.UserDomainName,
                ["User Name"] = Environment.UserName,
                ["Operating System"] = Environment.OSVersion.VersionString,
                ["64-bit Operating System"] = Environment.Is64BitOperatingSystem.ToString(),
                ["64-bit Process"] = Environment.Is64BitProcess.ToString(),
                ["Processor Count"] = Environment.ProcessorCount.ToString(),
                ["CLR Version"] = Environment.Version.ToString(),
                ["System Directory"] = Environment.SystemDirectory,
                ["Up Time"] = TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue).ToString(@"d\.hh\:mm\:ss"),
            };
            int i = 0;
            foreach (IPAddress address in Networking.NetworkHelper.GetLocalIPAddressesViaDNS().Where(a => a.AddressFamily == AddressFamily.InterNetwork))
                properties["IP Address " + ++i] = address.ToString();
            return properties;
        }
    }
}
