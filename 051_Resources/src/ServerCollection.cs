/*
 * Holds an ordered list of servers with a primary and a current one, and picks the next server in
 * rotation after the current one. The first server added becomes both primary and current. Setting
 * CurrentServer notifies PropertyChanged listeners, passing the new server as sender.
 */
namespace Resources
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Ports;
    using System.Linq;

    [Serializable]
    public class ServerCollection : List<EServer>, IEnumerable<EServer>, INotifyPropertyChanged
    {
        private object m_lock = new object();
        public EServer PrimaryServer
        { get; set; }

        private EServer m_currentserver = null;
        public EServer CurrentServer
        {
            get { return m_currentserver; }
            set
            {
                m_currentserver = value;
                if (PropertyChanged != null) PropertyChanged(CurrentServer, new PropertyChangedEventArgs("CurrentServer"));
            }
        }

        /// <summary>
        /// Looks one step past CurrentServer and wraps to the start: with three servers and the
        /// current one at index 2, index 0 is chosen. A current server that is null or not in the
        /// list gives IndexOf -1, so index 0 is chosen. Returns null when that server is
        /// reconnecting, and CurrentServer is not moved in either case. An empty collection makes
        /// the indexer throw.
        /// </summary>
        public EServer Next()
        {
            lock (m_lock)
            {
                int i = IndexOf(CurrentServer);
                EServer next = null;
                i++;
                if (i == this.Count) i = 0;
                next = this[i];
                if (next.IsReconnecting) return null;
                return next;
            }
        }

        /// <summary>
        /// Uses the same rotation as Next, but returns null when the candidate is not connected.
        /// </summary>
        public EServer NextAvailable()
        {
            lock (m_lock)
            {
                int i = IndexOf(CurrentServer);
                EServer next = null;
                i++;
                if (i == Count) i = 0;
                next = this[i];
                if (!next.Connected) return null;
                return next;
            }
        }
        /// <summary>
        /// These hide rather than override the List methods, so adds made through a
        /// List&lt;EServer&gt; reference skip the primary and current setup.
        /// </summary>
        public new void Add(EServer server)
        {
            base.Add(server);
            if (PrimaryServer == null) PrimaryServer = this.FirstOrDefault();
            if (CurrentServer == null) CurrentServer = PrimaryServer;
        }
        public new void AddRange(IEnumerable<EServer> collection)
        {
            base.AddRange(collection);
            if (PrimaryServer == null) PrimaryServer = this.FirstOrDefault();
            if (CurrentServer == null) CurrentServer = PrimaryServer;
        }
        internal List<string> GetHostNames()
        {
            List<string> names = new List<string>();
            foreach (EServer server in this)
            {
                names.Add(server.Computer.BrowsePath);
            }
            return names;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
