using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Debugging;
using Resources.InterProcess;

namespace OPCExpertServer
{
    /// <summary>
    /// The Xi server as the host program starts and stops it: starting hands the server its data pool (made from
    /// the host's appSettings and the product's settings file) and opens the WCF host; the number of connected Xi
    /// clients is reported whenever a client context is made or released.
    /// </summary>
    public class ServerMain
    {
        public delegate void ClientcountChangeEventHandler(int count);

        /// <summary>Raised with the number of connected clients whenever it changes.</summary>
        public event ClientcountChangeEventHandler ClientcountChange;

        private static ServerMain s_running;
        private int m_clients;

        /// <summary>True while the server is started.</summary>
        public bool Initialized { get; private set; }

        public bool OnStartDataServer()
        {
            if (Initialized)
                return true;
            Dictionary<string, string> settings = ConfigurationManager.AppSettings.AllKeys.ToDictionary(k => k, k => ConfigurationManager.AppSettings[k]);
            string configuration = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings", "Expert Configuration.xml");
            ServerWrapper.DataPool = new DataPool(settings, configuration);
            s_running = this;
            Initialized = ServerWrapper.Start();
            LogTrace.WriteInfo("Xi server started: " + Initialized);
            return Initialized;
        }

        public void OnStopDataServer()
        {
            ServerWrapper.Stop();
            Initialized = false;
            if (s_running == this)
                s_running = null;
        }

        /// <summary>Counts a client context made (+1) or released (-1).</summary>
        internal static void ClientCountChanged(int change)
        {
            ServerMain server = s_running;
            if (server == null)
                return;
            int count = Interlocked.Add(ref server.m_clients, change);
            server.ClientcountChange?.Invoke(count);
        }
    }
}
