using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace LiteInterfaces.Networking
{
    public static class NetworkHelper
    {
        /// <summary>The addresses of a host name, or the address itself when it is one.</summary>
        public static IPAddress[] ResolveIPAddresses(string host)
        {
            if (IPAddress.TryParse(host, out IPAddress address))
                return new[] { address };
            return Dns.GetHostAddresses(host);
        }

        /// <summary>The addresses DNS gives for this computer's host name.</summary>
        public static IPAddress[] GetLocalIPAddressesViaDNS()
        {
            return Dns.GetHostEntry(Dns.GetHostName()).AddressList;
        }

        /// <summary>The unicast addresses of this computer's network interfaces.</summary>
        public static IPAddress[] GetLocalIPAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(u => u.Address)).ToArray();
        }

        /// <summary>
        /// True for an empty name, ".", localhost, this computer's name and any of its addresses,
        /// loopback included.
        /// </summary>
        public static bool IsLocalNameOrIp(string nameorip)
        {
            if (string.IsNullOrWhiteSpace(nameorip))
                return true;
            string name = nameorip.Trim();
            if (name == "." || name.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                || name.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                return true;
            try
            {
                if (name.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
                    return true;
                var local = GetLocalIPAddresses();
                return ResolveIPAddresses(name).Any(a => IPAddress.IsLoopback(a) || local.Contains(a));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
