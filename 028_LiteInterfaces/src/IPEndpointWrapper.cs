/*
 * Captures an IP endpoint from a raw address, given as a uint or bytes, and a port, as a value
 * type whose fields are set only by its constructors. Each constructor snapshots the IPAddress
 * classification flags and whether the address is local. A port of 0 yields an unset wrapper with
 * a null Address, the same state as default(IPEndpointWrapper). IsLocalAddress replaces the text
 * of any local address with the IPv4 loopback text. As a result, endpoints on different local
 * addresses report the same Address.
 */
using System.Net;
using System.Net.Sockets;
#pragma warning disable CS1591
namespace LiteInterfaces
{
    public struct IPEndpointWrapper
    {
        private AddressFamily m_ipaddress_address_family;
        private bool m_ipaddress_isipv4mappedtoipv6;
        private bool m_ipaddress_isipv6linklocal;
        private bool m_ipaddress_isipv6multicast;
        private bool m_ipaddress_isipv6sitelocal;
        private bool m_ipaddress_isipv6teredo;
        private string m_address;
        private uint m_port;
        private bool m_is_local;

        static string m_loopback = IPAddress.Loopback.ToString();

        public string Address => m_address;
        public AddressFamily AddressFamily => m_ipaddress_address_family;
        public bool IsIPv4MappedToIPv6 => m_ipaddress_isipv4mappedtoipv6;
        public bool IsIPv6LinkLocal => m_ipaddress_isipv6linklocal;
        public bool IsIPv6Multicast => m_ipaddress_isipv6multicast;
        public bool IsIPv6SiteLocal => m_ipaddress_isipv6sitelocal;
        public bool IsIPv6Teredo => m_ipaddress_isipv6teredo;
        public bool IsSet => !string.IsNullOrEmpty(m_address);
        public uint Port => m_port;
        public bool IsLocal => m_is_local;
        public bool IsRemote => !m_is_local;

        /// <summary>
        /// The uint goes through IPAddress(long), which takes the first octet from the lowest byte,
        /// so 0x0100007F gives 127.0.0.1. The result is always IPv4, so the IPv6 flags end up
        /// false.
        /// </summary>
        public IPEndpointWrapper(uint address, uint port)
        {
            // A port of 0 marks no endpoint, so the address is ignored. Every field must still be
            // assigned, because a struct constructor must set them all.
            if (port > 0)
            {
                var ip_address = new IPAddress(address);

                m_ipaddress_address_family = ip_address.AddressFamily;
                m_ipaddress_isipv4mappedtoipv6 = ip_address.IsIPv4MappedToIPv6;
                m_ipaddress_isipv6linklocal = ip_address.IsIPv6LinkLocal;
                m_ipaddress_isipv6multicast = ip_address.IsIPv6Multicast;
                m_ipaddress_isipv6sitelocal = ip_address.IsIPv6SiteLocal;
                m_ipaddress_isipv6teredo = ip_address.IsIPv6Teredo;
                m_is_local = IsLocalAddress(ip_address, out m_address);
                m_port = port;
            }
            else
            {
                m_ipaddress_address_family = AddressFamily.Unspecified;
                m_ipaddress_isipv4mappedtoipv6 = false;
                m_ipaddress_isipv6linklocal = false;
                m_ipaddress_isipv6multicast = false;
                m_ipaddress_isipv6sitelocal = false;
                m_ipaddress_isipv6teredo = false;
                m_is_local = false;
                m_port = 0;
                m_address = null;
            }
        }

        /// <summary>
        /// A 4-byte array gives IPv4 and a 16-byte array gives IPv6; IPAddress throws
        /// ArgumentException for other lengths.
        /// </summary>
        public IPEndpointWrapper(byte[] address, uint port)
        {
            if (port > 0)
            {
                var ip_address = new IPAddress(address);

                m_ipaddress_address_family = ip_address.AddressFamily;
                m_ipaddress_isipv4mappedtoipv6 = ip_address.IsIPv4MappedToIPv6;
                m_ipaddress_isipv6linklocal = ip_address.IsIPv6LinkLocal;
                m_ipaddress_isipv6multicast = ip_address.IsIPv6Multicast;
                m_ipaddress_isipv6sitelocal = ip_address.IsIPv6SiteLocal;
                m_ipaddress_isipv6teredo = ip_address.IsIPv6Teredo;
                m_is_local = IsLocalAddress(ip_address, out m_address);
                m_port = port;
            }
            else
            {
                m_ipaddress_address_family = AddressFamily.Unspecified;
                m_ipaddress_isipv4mappedtoipv6 = false;
                m_ipaddress_isipv6linklocal = false;
                m_ipaddress_isipv6multicast = false;
                m_ipaddress_isipv6sitelocal = false;
                m_ipaddress_isipv6teredo = false;
                m_is_local = false;
                m_port = 0;
                m_address = null;
            }
        }

        /// <summary>
        /// Returns true and replaces the address with the loopback text for loopback, wildcard
        /// or machine-owned addresses; otherwise the address keeps its own text.
        /// </summary>
        private static bool IsLocalAddress(IPAddress ip, out string address)
        {
            // Default text, which for IPv6 may include a scope such as %3; only local addresses
            // are replaced.
            address = ip.ToString();

            if (IPAddress.IsLoopback(ip))
            {
                address = m_loopback;
                return true;
            }
            // The IPv6 wildcard "::" counts as local; other addresses written with a zero run
            // do not.
            if (address == "::")
            {
                if (ip.AddressFamily == AddressFamily.InterNetworkV6) {
                    address = m_loopback;
                    return true;
                }
            }

            // Matches the IPv4 wildcard and any text containing it. It also matches an address
            // listed as a key in NetworkStatistics.IPAddresses, looked up by exact text.
            if (address.Contains("0.0.0.0") ||
                NetworkStatistics.IPAddresses.ContainsKey(address))
            {
                address = m_loopback;
                return true;
            }
            return false;
        }
    }
}
#pragma warning restore CS1591
