using System.Collections.Generic;
using System.Linq;

namespace Resources.InterProcess
{
    /// <summary>
    /// The pool the programs of one process share, and the view of it the client shows for the Xi
    /// server: this computer with its servers, and the playback servers (those that replay archives).
    /// </summary>
    public partial class DataPool
    {
        private static DataPool s_shared;
        private static EComputer s_playbackcomputer;

        /// <summary>The pool of this process, created on first use from the Server Cache file.</summary>
        public static DataPool Shared => s_shared ?? (s_shared = new DataPool(null, null));

        /// <summary>The servers of the pool that replay archived data (IPlayback).</summary>
        public static List<EServer> GetPlaybackServers()
        {
            return Shared.Browse().OfType<EComputer>().SelectMany(c => c.Servers).Where(s => s is IPlayback).Distinct().ToList();
        }

        /// <summary>[0] this computer with its servers, [1] the computer holding the playback servers.</summary>
        public static List<Resource> GetHierarchy()
        {
            Shared.Connect();
            s_playbackcomputer = s_playbackcomputer ?? new EComputer(Shared.m_network, "Playback");
            foreach (EServer server in GetPlaybackServers().Where(s => !s_playbackcomputer.Servers.Contains(s)))
                s_playbackcomputer.Servers.Add(server);
            return new List<Resource> { Shared.m_localcomputer, s_playbackcomputer };
        }
    }
}
