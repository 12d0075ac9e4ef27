using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resources.Drivers;

namespace Resources
{
    /// <summary>
    /// Playback of a CSV archive (Settings.Mode Playback, Settings.FilePath the archive's .oea header):
    /// the server hands each control on to a CSVSimulator, which replays the archive's files into the
    /// server's items.
    /// </summary>
    public partial class CSVBundleServer : IPlayback
    {
        [NonSerialized] private CSVSimulator m_simulator;

        /// <summary>
        /// The simulator, made on first use: it
        /// replays into this server's items, loaded from the header when the server holds none yet.
        /// </summary>
        private CSVSimulator Simulator
        {
            get
            {
                if (m_simulator == null)
                {
                    // The archive's files are in the folder named as its header without ".oea" (as 023 opens a saved archive).
                    if (Settings.Mode == Mode.Playback)
                        m_filemanager = new FileManager(Path.ChangeExtension(Settings.FilePath, null), Settings);

                    List<EItem> items = PlaybackItems();
                    if (items.Count == 0)
                    {
                        // LoadCacheFile takes the archive's own settings from the header; playback keeps its own.
                        CSVSettings settings = Settings;
                        LoadCacheFile();
                        Settings = settings;
                        items = PlaybackItems();
                    }

                    m_simulator = new CSVSimulator(this);
                    m_simulator.Initialize(items);
                }
                return m_simulator;
            }
        }

        /// <summary>
        /// The server's items, then its subscriptions' items; one that the header lists both under its server and under
        /// a subscription counts once, as the one the server lists (a browse of it shows).
        /// </summary>
        private List<EItem> PlaybackItems()
        {
            return EnumerateResources().OfType<EItem>()
                                       .Concat(Subscriptions.Values.SelectMany(s => s.Items))
                                       .GroupBy(i => new { i.UserFriendlyName, i.Alias, i.BrowsePath }).Select(g => g.First()).ToList();
        }

        /// <summary>
        /// The archive's server, item count and first update.
        /// </summary>
        public CSVSimulator.HeaderInformation HeaderInformation
        {
            get { return Simulator.HeaderInfo; }
        }

        /// <inheritdoc />
        public bool Running
        {
            get { return Simulator.Running; }
            set
            {
                if (value) StartSimulation();
                else StopSimulation();
            }
        }

        /// <inheritdoc />
        public void StartSimulation()
        {
            Simulator.StartSimulation();
        }

        /// <inheritdoc />
        public void StopSimulation()
        {
            Simulator.StopSimulation();
        }

        /// <summary>
        /// Back to the start of the archive, with its first update ready to play.
        /// </summary>
        public void Reset()
        {
            Simulator.ResetToStart(true);
        }

        /// <inheritdoc />
        public void Seek(DateTime time)
        {
            Simulator.SeekToTime(time);
        }
    }
}
