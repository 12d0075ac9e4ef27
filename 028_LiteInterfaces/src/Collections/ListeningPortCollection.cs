/*
 * Takes a snapshot of the machine's active TCP listeners and groups them by port into sets of
 * address strings, so callers can ask whether a port or an exact address and port pair is
 * listening. The constructor fills the snapshot, and Refresh rebuilds it from scratch, so the
 * answers are only as current as the last Refresh. Reading the indexer for an unknown port inserts
 * an empty set, after which ContainsPort reports true for that port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;


namespace LiteInterfaces.Collections
{
    public class ListeningPortCollection
    {
        //[Port][IP address]
        private Dictionary<int, HashSet<string>> port_collection = new Dictionary<int, HashSet<string>>();
        public HashSet<string> this[int port]
        {
            get
            {
                if(!port_collection.ContainsKey(port))
                {
                    port_collection[port] = new HashSet<string>();
                }
                return port_collection[port];
            }
            set
            {
                port_collection[port] = value;
            }
        }
        public ListeningPortCollection()
        {
            Refresh();
        }

        public void Refresh()
        {
            port_collection.Clear();
            port_collection = new Dictionary<int, HashSet<string>>();
            IPEndPoint[] activeEndpoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            foreach(IPEndPoint e in activeEndpoints)
            {
                // Going through the indexer creates the port's set on its first address; a
                // repeated address for the same port collapses in the HashSet.
                this[e.Port].Add(e.Address.ToString());
            }
        }

        public bool ContainsPort(int port)
        {
            return port_collection.ContainsKey(port);
        }

        public bool ContainsEndpoint(string address, int port)
        {
            return port_collection.TryGetValue(port, out HashSet<string> ips) && ips.Contains(address);
        }
    }
}
