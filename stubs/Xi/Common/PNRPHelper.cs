// Stand-in for the Xi SDK's PNRP helper (Xi.Common.Support): resolves the peer names under which Xi discovery
// servers announce themselves. Peer Name Resolution is a Windows network service that does not exist here.
using System;
using System.Collections.Generic;

namespace Xi.Common.Support
{
    public static class PNRPHelper
    {
        /// <summary>Host addresses of the peers registered under the name; PNRP is not available on this platform.</summary>
        public static List<string> ResolveServices(string peerName)
        {
            throw new PlatformNotSupportedException("Peer Name Resolution Protocol is not available to resolve " + peerName + ".");
        }
    }
}
