using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CommonInterfaces
{
    /// <summary>
    /// Provides helpful methods geared towards determining and parsing
    /// network port information.
    /// </summary>
    public class NetworkInformation
    {
        /// <summary>
        /// Find a list of machine Url endpoints that can be used to connect
        /// to a service. These endpoints are for the scheme (localhost:PORT)
        /// and for Network IPv4 endpoints that are enabled (machine IP:PORT)
        /// and for the machine name (machine_name:PORT)
        /// </summary>
        /// <returns>list of machine Url endpoints</returns>
        public static List<string> GetUrlSchemeEndpoints()
        {
            // The loopback names and the machine name are always present, even when the address or
            // DNS lookups below fail.
            List<string> strings = new List<string>
            {
                "localhost",
                "127.0.0.1",
                Environment.MachineName,
            };

            // A failure in the interface or DNS lookups is swallowed, and the caller gets whatever
            // was collected before it.
            try
            {
                // An address already in the list is skipped, so no entry appears twice.
                foreach (string endpoint in GetIPv4Endpoints())
                    if(!strings.Contains(endpoint))
                        strings.Add(endpoint);

                // The DNS host name is added only when it differs from the machine name ignoring
                // case. For example, "PC1" against "pc1" adds nothing.
                string host_p = Dns.GetHostName();
                if (host_p.ToLower() != Environment.MachineName.ToLower())
                    strings.Add(host_p);
            }catch(Exception e) { }
            return strings;
        }

        /// <summary>
        /// Collect Wifi and Ethernet IPv4 endpoints.
        /// </summary>
        public static List<string> GetIPv4Endpoints()
        {
            return GetNetworkEndpoints(true, false);
        }

        /// <summary>
        /// Collect Wifi and Ethernet IPv6 endpoints.
        /// </summary>
        public static List<string> GetIPv6Endpoints()
        {
            return GetNetworkEndpoints(false, true);
        }

        /// <summary>
        /// Only wireless and Ethernet interfaces are read, so loopback and tunnel adapters never
        /// contribute. A null or empty family list returns an empty list without querying the
        /// interfaces.
        /// </summary>
        public static List<string> GetNetworkEndpoints(params AddressFamily[] args)
        {
            List<string> output = new List<string>();

            if (args == null || args.Length == 0)
                return output;

            NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            for (int i = 0; i < allNetworkInterfaces.Length; i++)
            {
                NetworkInterface networkInterface = allNetworkInterfaces[i];
                if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                    continue;

                // An interface can yield several addresses, and no duplicates are removed across
                // interfaces.
                foreach (var unicast in networkInterface.GetIPProperties().UnicastAddresses)
                    if(args.Contains(unicast.Address.AddressFamily))
                        output.Add(unicast.Address.ToString());
            }

            return output;
        }


        /// <summary>
        /// Get all known network endpoints for both Ethernet and Wifi.
        /// These are addresses that can be used to connect to the current service.
        /// </summary>
        public static List<string> GetNetworkEndpoints(bool IPv4 = true, bool IPv6 = true)
        {
            // With both flags false the array is empty, so the call below returns an empty list.
            List<AddressFamily> args = new List<AddressFamily>();

            if(IPv4)
                args.Add(AddressFamily.InterNetwork);
            if(IPv6)
                args.Add(AddressFamily.InterNetworkV6);

            return GetNetworkEndpoints(args.ToArray());
        }

        public static string GetHostNameFromUrl(Uri uri)
        {
            return uri.Host;
        }

        /// <summary>
        /// new Uri throws on null, relative or malformed text, so this has no failure-free path.
        /// </summary>
        public static string GetHostNameFromUrl(string url)
        {
            return GetHostNameFromUrl(new Uri(url));
        }

        public static string ReplaceHost(string url, string host)
        {
            return ReplaceHost(new UriBuilder(url), host);
        }

        /// <summary>
        /// The caller's builder is changed in place and keeps the new host afterwards.
        /// </summary>
        public static string ReplaceHost(UriBuilder builder, string host)
        {
            builder.Host = host;
            return builder.Uri.ToString();
        }

        /// <summary>
        /// Get a message for a provided <see cref="IPStatus"/> value. This can be used by the
        /// <see cref="Ping"/> class response message in order to translate the status of a 
        /// response into a friendly message.
        /// </summary>
        public static String GetIPStatusMessage(IPStatus status)
        {
            // Any status without its own message, including values not listed here, falls through
            // to the empty string.
            switch (status)
            {
                case IPStatus.BadDestination:
                    return "The ICMP echo request failed because the destination IP address cannot receive ICMP echo requests.";
                case IPStatus.BadHeader:
                    return "The ICMP echo request failed because the header is invalid.";
                case IPStatus.BadOption:
                    return "The ICMP echo request failed because it contains an invalid option.";
                case IPStatus.BadRoute:
                    return "The ICMP echo request failed because there is no valid route between the source and destination computers.";
                case IPStatus.DestinationHostUnreachable:
                    return "The ICMP echo request failed because the destination computer is not reachable.";
                case IPStatus.DestinationNetworkUnreachable:
                    return "The ICMP echo request failed because the network that contains the destination computer is not reachable.";
                case IPStatus.DestinationPortUnreachable:
                    return "The ICMP echo request failed because the port on the destination computer is not available.";
                case IPStatus.DestinationProtocolUnreachable:
                    return "The ICMP echo request failed because the destination computer that is specified in an ICMP echo message is not reachable, because it does not support the packet's protocol. This value applies only to IPv4.";
                case IPStatus.DestinationUnreachable:
                    return "The ICMP echo request failed because the destination computer that is specified in an ICMP echo message is not reachable; the exact cause of problem is unknown.";
                case IPStatus.HardwareError:
                    return "The ICMP echo request failed because of a hardware error.";
                case IPStatus.IcmpError:
                    return "The ICMP echo request failed because of an ICMP protocol error.";
                case IPStatus.NoResources:
                    return "The ICMP echo request failed because of insufficient network resources.";
                case IPStatus.Success:
                    return "The ICMP echo request succeeded; an ICMP echo reply was received.";
                case IPStatus.TimedOut:
                    return "The ICMP echo Reply was not received within the allotted time.";
                case IPStatus.TimeExceeded:
                    return "The ICMP echo request failed because its Time to Live (TTL) value reached zero, causing the forwarding node (router or gateway) to discard the packet.";
                // These statuses are recognised but have no message, so they return "" like
                // unknown values.
                case IPStatus.PacketTooBig:
                case IPStatus.TtlExpired:
                case IPStatus.TtlReassemblyTimeExceeded:
                case IPStatus.ParameterProblem:
                case IPStatus.SourceQuench:
                case IPStatus.UnrecognizedNextHeader:
                    break;
            }

            return "";
        }
    }
}
