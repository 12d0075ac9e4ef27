/*
 * Keeps a set of EServer objects with no duplicates; adding reports whether the server was new,
 * and removing takes it out of the set.
 */
using CommonInterfaces;
using DebuggingTools;
using Licensing;
using System.Collections.Generic;
using System.ComponentModel;

namespace Resources
{
    public class VirtualServerManager
    {
        // Events
        private event PropertyChangedEventHandler ChangeOccurred;
        /// <summary>
        /// A HashSet keeps each server once, so adding the same instance twice leaves one entry.
        /// </summary>
        private HashSet<EServer> Servers = new HashSet<EServer>();
        public VirtualServerManager(EVirtualServer virtualserver)
        {
        }
        /// <summary>
        /// Returns false when the server is already held and true when it was added now.
        /// </summary>
        public bool AddServer(EServer server)
        {
            // Lets cache our record of eserver
            //
            return Servers.Add(server);
        }
        public void RemoveServer(EServer server)
        {
            // A server that is not in the set is simply ignored.
            Servers.Remove(server);
        }
        public void Start()
        {
            
        }
    }
}
