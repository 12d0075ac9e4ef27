/*
 * Process-wide registry that maps a local port and address to the ServiceWatcher listening there,
 * held in a two-level dictionary. The listening-port collection fills it, and TryGetValue matches
 * a connection's remote port against the stored ports to find the watched service on the other
 * end.
 */
using static LiteInterfaces.NetworkStatistics;
using System;
using System.Collections.Generic;

namespace OPC_Expert_Service_Assistant.Controls
{
    public class ListeningPortServices
    {
        public ServiceWatcher this[uint port, string address]
        {
            get
            {
                // Returns null when either the port or the address is unknown.
                return m_watchers.ContainsKey(port) && m_watchers[port].ContainsKey(address)
                    ? m_watchers[port][address]
                    : null;
            }
            set
            {
                // Creates the inner table when the first address for a port arrives.
                if (!m_watchers.ContainsKey(port))
                {
                    m_watchers[port] = new Dictionary<string, ServiceWatcher>();
                }

                m_watchers[port][address] = value;
            }
        }

        public ServiceWatcher this[NetworkConnectionWrapper listener]
        {
            set => this[listener.LocalPort, listener.LocalIPAddress.Address] = value;
        }

        public static ListeningPortServices Instances { get; set; } = new ListeningPortServices();

        private Dictionary<uint, Dictionary<string, ServiceWatcher>> m_watchers = new();

        public ListeningPortServices()
        {
        }

        /// <summary>
        /// The address is not compared: if port 5000 is stored for two addresses, the first
        /// non-null watcher in enumeration order is returned. A connection without a remote port,
        /// or any exception while enumerating, gives false.
        /// </summary>
        public bool TryGetValue(NetworkConnectionWrapper listener, out ServiceWatcher watcher)
        {
            watcher = null;

            if (!listener.RemotePort.HasValue)
            {
                return false;
            }

            if (!m_watchers.ContainsKey(listener.RemotePort.Value))
            {
                return false;
            }

            try
            {
                foreach (var item in m_watchers[listener.RemotePort.Value])
                {
                    if (item.Value != null)
                    {
                        watcher = item.Value;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return watcher != null;
        }
    }
}
