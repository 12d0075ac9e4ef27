/*
 * Forwards archived CSV data to a forward server, both as catch-up history and as live lines.
 * Initialize builds a CSVSimulator from the archive server's settings, gives the forward client
 * request delegates, reconciles items with the saved configuration and subscribes to live lines.
 * History requests seek and read the CSV and persist the last message number seen, so a restart
 * can resume from it. Live lines are recorded per alias and passed to the forward client, and the
 * accepted items are raised through LiveUpdate. Instances are stored as XML under one Root
 * element.
 */
using Resources;
using Resources.Drivers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Resources.InterProcess
{
    public class StoreAndForward : IXmlSerializable
    {
        /// <summary>
        /// Timing and size settings written as the Options element. The initializer defaults stay
        /// in place when the XML omits a value.
        /// </summary>
        [XmlRoot(ElementName = "Options")]
        public class StoreAndForwardOptions
        {
            public int LiveUpdateRate { get; set; } = 1000;
            public int CheckForNewItems { get; set; } = 10000;

            /// <summary>
            /// Limits the update items sent per update.
            /// </summary>
            public int SizePerUpdate { get; set; } = 0;
        }

        CSVSimulator csvreader;
        UAServer LiveDataArchiveServer;
        IForward ForwardClient;
        /// <summary>
        /// Must also implement IForward, because Initialize and ReloadForwardClientItems reach the
        /// forward client through that cast.
        /// </summary>
        public EServer ForwardServer;
        public string ConfigurationFilePath;
        public string ArchiveDirectory;
        public string CsvDataBaseName;
        public static string Filename = "StoreandForward.xml";
        public string Url { get { return ForwardServer?.Url; } }
        /// <summary>
        /// Last message number forwarded. It is loaded from the message-number file at start,
        /// updated by each history block and saved after every history request.
        /// </summary>
        int m_messagenumber = 0;
        public StoreAndForwardOptions Options { get; set; } = new StoreAndForwardOptions();

        [NonSerialized]
        dHistoryRequest HistoryRequest;
        [NonSerialized]
        dRealtimeRequest RealtimeRequest;
        [NonSerialized]
        dRequestLastMessage LastMessageRequest;
        /// <summary>
        /// Latest raw line for each alias. OnRealtimeRequest returns this same dictionary instance.
        /// </summary>
        Dictionary<string, string> m_lastrealtimevalues = new Dictionary<string, string>();
        /// <summary>
        /// Invoked without a null check, so it must be assigned before live lines or a disconnect
        /// arrive.
        /// </summary>
        public dliveUpdate LiveUpdate;
        private Expert_Server_Configuration.UAServerCreator m_servercreator;
        private CSVSArchiveServer m_csvarchiveserver;
        /// <summary>
        /// Fresh copies of all saved instances from StoreandForward.xml, refreshed on each item
        /// reload. It is read only to decide whether an alias is new.
        /// </summary>
        List<StoreAndForward> m_storelist;

        public StoreAndForward()
        {

        }
        /// <summary>
        /// Only stores names and paths. If the forward server does not implement IForward,
        /// ForwardClient stays null and Initialize fails when it first uses it.
        /// </summary>
        public StoreAndForward(string databasename, Expert_Server_Configuration.UAServerCreator servercreator, object forwardclient)
        {
            this.CsvDataBaseName = databasename;
            this.ConfigurationFilePath = servercreator.ServiceDirectory;
            ForwardServer = forwardclient as EServer;
            ForwardClient = ForwardServer as IForward;
            ArchiveDirectory = servercreator.ServiceDirectory;
        }
        /// <summary>
        /// This method sets up the csv archive reader from the archive setup of the server creator.
        /// It registers the request methods and events, reloads the forward items and initializes the forward client.
        /// </summary>
        /// <param name="serverCreator"></param>
        /// <param name="archiveserver"></param>
        public void Initialize(Expert_Server_Configuration.UAServerCreator serverCreator,CSVSArchiveServer archiveserver)
        {
            // Set again here because instances loaded through ReadXml have ForwardServer but no
            // ForwardClient.
            ForwardClient = ForwardServer as IForward;
            if (serverCreator == null)
            {
                throw new System.IO.DirectoryNotFoundException("Unable to find the archive setup: " + CsvDataBaseName);
            }
            ArchiveDirectory = serverCreator.ServiceDirectory;
            // Requires a CSVSArchiveServer among the creator's servers. With none, FirstOrDefault
            // yields a pair with a null Key, and reading Settings throws.
            var server = serverCreator.GetAllServerOptions().Where(s => s.Key is CSVSArchiveServer).FirstOrDefault().Key; //Get the Csv Archive server;
            var options = (server as CSVSArchiveServer).Settings; // A CSV server keeps its settings in Settings, not in Options.
            csvreader = new CSVSimulator(options);

            // The delegate fields start null, so += just assigns these handlers. The forward
            // client then receives them together with RealtimeUpdate, which routes its pushes into
            // LiveUpdate.
            HistoryRequest += OnHistoryRequest;
            LastMessageRequest += OnLastMessageRequest;
            RealtimeRequest += OnRealtimeRequest;

            csvreader.Initialize(null);
            //Realtime Client to send new line updates
            ForwardClient.SetRequestMethods(HistoryRequest, RealtimeRequest, LastMessageRequest,RealtimeUpdate);

            ForwardServer.PropertyChanged += ForwardServer_PropertyChanged;

            Dictionary<string, EItem> originalitemdictionary = GetOriginalItems(serverCreator);
            //dataset server url may differ from the loaded one through the file, so we must create a new servercreator.
            m_servercreator = new Expert_Server_Configuration.UAServerCreator(serverCreator.ServiceName, serverCreator.ServerURL.ToString(), serverCreator.ServiceDirectory, serverCreator.UAServerType, serverCreator.RunAsService, serverCreator.Plugindllname);
            m_servercreator.Initialize();
            // Needs the m_servercreator built just above. It also fills m_storelist, which the
            // new-item check in SendLiveUpdate reads.
            ReloadForwardClientItems();
            //Register for Updates from CSV Archive Server.
            m_csvarchiveserver = archiveserver;
            m_csvarchiveserver.LiveLineUpdate += M_csvarchiveserver_LiveLineUpdate;
            //Set the last known message with value, eventually read from file.
            m_messagenumber = LoadMessageNumber(serverCreator.ServiceDirectory);
            ForwardClient.Initialize(originalitemdictionary, m_messagenumber);

        }

        /// <summary>
        /// When the forward server's connection state turns to disconnected, every item of that
        /// server is pushed through LiveUpdate.
        /// </summary>
        private void ForwardServer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "ServerConnection":
                    var serv = sender as EServer;
                    if(!serv.Connected) //Wehen the server disconnects we want to update all the items.
                        LiveUpdate(this,serv.Items.Values.ToList());
                    break;
            }
        }

        private void RealtimeUpdate(List<EItem> updateitems)
        {
            LiveUpdate(this, updateitems );

        }

        private Dictionary<string, string> OnRealtimeRequest()
        {
            return m_lastrealtimevalues;
        }

        private void M_csvarchiveserver_LiveLineUpdate(object sender, List<string> lineupdatelist)
        {
            SendLiveUpdate(lineupdatelist);
        }

        /// <summary>
        /// Every line is queued and forwarded, including group lines whose alias is "*". The alias
        /// checks only decide whether its last value is recorded. For a line "Tank1,12.5,..." the
        /// alias is Tank1. If no saved instance knows Tank1, the items are reloaded. If this server
        /// still lacks it, the line is forwarded but not stored as a last value.
        /// </summary>
        private void SendLiveUpdate(List<string> lineupdatelist)
        {
            //Send the real time updates to the client.
            List<EItem> updatelist = new List<EItem>();
            List<ItemContainer> responselist = new List<ItemContainer>();
            Queue<string> updates = new Queue<string>();
            foreach (var updateline in lineupdatelist)
            {
                updates.Enqueue(updateline);
                string alias = updateline.Split(',')[0];
                if (alias == "*") continue;//We are receiving a Rawline with no UAItem (Groups).
                if (CheckForNewItem(alias))
                {
                    ReloadForwardClientItems();
                    if (!ForwardServer.Items.ContainsKey(alias))
                    {
                        continue;
                    }
                }
                m_lastrealtimevalues[alias] = updateline;
            }
            // The forward client is called only when lines arrived. Only responses with a good OPC
            // UA status are raised to listeners.
            if(lineupdatelist.Count>0)
                responselist = ForwardClient.LiveUpdate(updates);

            foreach (var response in responselist)
            {
                if (Opc.Ua.StatusCode.IsGood(response.StatusCode))
                {
                    updatelist.Add(response.Item);
                }
            }
            if (updatelist.Count > 0)
                LiveUpdate(this, updatelist);
        }

        /// <summary>
        /// Each step has its own try, so a failing forward client does not stop the CSV reader from
        /// being disposed. Errors are logged and not rethrown.
        /// </summary>
        public void UninItialize()
        {
            try
            {
                ForwardClient.UnInitialize();
            }
            catch (Exception err)
            {
                Debugging.LogTrace.WriteError(string.Format("Forwardclient had an error disconnecting: {0}", err));
            }

            try
            {
                csvreader.Dispose();
            }
            catch (Exception err)
            {
                Debugging.LogTrace.WriteError(string.Format("csvreader had an error disconnecting: {0}", err));
            }

        }

        /// <summary>
        /// This should not need a file if the simualtor starts reading from the first record, if the file is null it starts fro the first, however request when -1 wants the last record still.
        /// </summary>
        /// <returns></returns>
        private int LoadMessageNumber(string serviceDirectory)
        {
            // Reads "<original name> - messagenumber.txt" in the service directory. A missing file
            // or non-integer text gives 0, and int.Parse accepts surrounding whitespace such as a
            // trailing line break.
            int output;
            string filepath = System.IO.Path.Combine(serviceDirectory,ForwardServer.GetOriginalName+" - messagenumber.txt");
            if (System.IO.File.Exists(filepath))
            {
                string text = System.IO.File.ReadAllText(filepath);
                try
                {
                    output = int.Parse(text);
                }
                catch (Exception err)
                {
                    output = 0;
                }
               
            }
            else
                return 0;
            return output;
        }
        private void SaveMessageNumber()
        {
            // Uses the same file name as LoadMessageNumber. m_servercreator was built with the
            // same service directory, so the number written here is the one read at the next
            // start.
            string filepath = System.IO.Path.Combine(m_servercreator.ServiceDirectory, ForwardServer.GetOriginalName + " - messagenumber.txt");
            System.IO.File.WriteAllText(filepath, m_messagenumber.ToString());
        }
        /// <summary>
        /// Gets the items as they are configured on the archive server from the Archive Setup Object server.Items. 
        /// Returns the key value pair <Aliasname,OriginalItem>;
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, EItem> GetOriginalItems(Expert_Server_Configuration.UAServerCreator servercreator)
        {
            // Maps each virtual item's destination alias to its first input item. A repeated alias
            // keeps the last item, null InputItems gives a null value, and an empty input list
            // makes First throw.
            Dictionary<string, EItem> Output = new Dictionary<string, EItem>();
            foreach(var item in servercreator.GetVirtualItems())
            {
                Output[item.DestinationItem.Alias] = item.InputItems?.First() as EItem;

            }
            return Output;
        }

        /// <summary>
        /// Responds with the last message sent from the archive perspective.
        /// </summary>
        /// <returns></returns>
        private long OnLastMessageRequest()
        {
            return m_messagenumber;
        }


        /// <summary>
        /// A new request seeks the reader to startmessage; a continued request reads on from the
        /// current position. A missing CSV file reinitializes the reader and returns an empty
        /// queue, and any other seek error also returns one. An empty queue is what ends
        /// CSVClient's copy loop.
        /// </summary>
        private Queue<string> OnHistoryRequest(int startmessage, int endmessage, int blocksize, bool continuerequest)
        {
            Queue<string> queue = new Queue<string>();
            try
            {
                if (!continuerequest)
                    csvreader.SeekToUpdate(startmessage);
            }
            catch(System.IO.FileNotFoundException)
            {
                csvreader.Initialize(null);
                return queue;

            }
            catch (Exception err)
            {
                return queue;
            }
            queue = GetHistory(endmessage,blocksize);
            //Now to sort/set the startmessage.
                for (int i = queue.Count-1; i >= 0;i--)
                {

                    string item = queue.ElementAtOrDefault(i);
                    if (string.IsNullOrEmpty(item))
                        continue;
                    string[] itempart = item.Split(',');
                    // The scan goes from the end of the block to find the newest line whose
                    // second-to-last field is a message number. For example, "A,1.5,37,x" splits
                    // into four parts, and index 2 gives 37. Empty entries and lines with "*"
                    // there are skipped, and a non-numeric field throws FormatException to the
                    // caller.
                    string messagestring = itempart[itempart.Length-2];
                    if (messagestring == "*")
                    {
                        continue;

                    }
                    else
                    {
                        m_messagenumber = int.Parse(messagestring);
                        break;

                    }
                  }

            // Saved after every request, including empty blocks, so the file holds the latest
            // number seen.
            SaveMessageNumber();
            return queue;
        }

        /// <summary>
        /// Returns up to blocksize raw lines from the reader's current position. The end message
        /// does not bound the read.
        /// </summary>
        private Queue<string> GetHistory(int endmessage,int blocksize)
        {
            //This now sends the variable blocksize. Will still load at the most the parent objects blocksize.
            Queue<string> output = csvreader.ReadRawUpdates(blocksize);
            return output;
        }

        private struct historyPack
        {
            public historyPack(int startmessage, int endmessage, int blocksize)
            {
                Startmessage = startmessage;
                Endmessage = endmessage;
                Blocksize = blocksize;
            }

            public int Startmessage { get; }
            public int Endmessage { get; }
            public int Blocksize { get; }
        }
        /// <summary>
        /// Reads blocks on a thread-pool thread. Only a non-empty block ending with a null entry
        /// stops the loop, and each other non-empty block is followed by a one-second pause.
        /// </summary>
        private void StartHistorySend(int startmessage,int endmessage, int blocksize)
        {

            historyPack pack = new historyPack(startmessage, endmessage, blocksize);
            System.Threading.ThreadPool.QueueUserWorkItem(HistorySend, pack);
        }
        private void HistorySend(object state)
        {
            var historypack = (historyPack)state;
            bool lastupdate = false;
            while (true)
            {
                var data = csvreader.ReadRawUpdates(historypack.Blocksize);
                if (data != null && data.Count > 0)
                {
                    if (data.Last() == null) lastupdate = true;
                    if (lastupdate) return;
                    System.Threading.Thread.Sleep(1000); //Forward Client should be collecting data to send to the clients.
                }

            }
        }
        /// <summary>
        /// Checks if loaded items have new aliases of items that are in the current store and forward. If not reloads items from file.
        /// </summary>
        /// <param name="alias"></param>
        /// <returns></returns>
        private bool CheckForNewItem(string alias)
        {
            // An alias counts as new when none of the saved instances lists it. With an empty
            // store list, every alias is new and triggers a reload.
            foreach(var store in m_storelist)
            {
                if(store.ForwardServer.Items.ContainsKey(alias))
                {
                    return false;
                }
            }
            return true;

        }
        /// <summary>
        /// This methods reloads items from the ServerCreator file, if new items were added and the Store and Forward has been configured in the UAArchive file.
        /// </summary>
        private void ReloadForwardClientItems()
        {
            // Re-reads the creator and StoreandForward.xml, then picks the saved instance with
            // this forward server's URL. Without a match nothing changes.
            m_servercreator.ReLoadFromFile();
            Dictionary<string, EItem> originalitemdictionary = GetOriginalItems(m_servercreator);

            m_storelist = LoadFromFile(System.IO.Path.Combine(m_servercreator.ServiceDirectory, StoreAndForward.Filename));
            StoreAndForward storeandforward = m_storelist.FirstOrDefault(s => s.ForwardServer.Url == ForwardServer.Url);
            if (storeandforward == null)
                return;
            //Reload Forwardclient with newly added items.
            Dictionary<EItem, EItem> newitemsdictionary = new Dictionary<EItem, EItem>();
            // Items that the saved copy has and the live server lacks are rebound to the live
            // server and paired with their original item by alias. An alias missing from the
            // virtual items throws KeyNotFoundException.
            foreach (var item in storeandforward.ForwardServer.Items)
            {
                if (!ForwardServer.Items.ContainsKey(item.Key))
                {
                    item.Value.Server = ForwardServer;
                    newitemsdictionary.Add(item.Value, originalitemdictionary[item.Key]);
                }
            }
            (ForwardServer as IForward).NewItems(newitemsdictionary);
        }

        /// <summary>
        /// Enum.Parse throws when the stored server type name is not a ServerType member. No plugin
        /// name is passed.
        /// </summary>
        private Expert_Server_Configuration.UAServerCreator LoadServerCreator(FileName filename)
        {
            var servercreator = new Expert_Server_Configuration.UAServerCreator(filename.ServiceName, filename.URL, filename.ServiceDirectory,
                  (Expert_Server_Configuration.UAServerCreator.ServerType)Enum.Parse(typeof(Expert_Server_Configuration.UAServerCreator.ServerType),
                      filename.ServerType), filename.InstalledAsService, null)
            { AutoStart = filename.AutoStart };
            return servercreator;
        }

        #region IXmlSerializable methods
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads both attributes, then each child element with its own serializer: Options, the
        /// forward server whose Type attribute picks the concrete class, and ServerOptions.
        /// ServerOptions is assigned onto ForwardServer, so it must follow the Server element,
        /// which is the order WriteXml writes.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            this.ConfigurationFilePath = reader.GetAttribute("ConfigurationFilePath");
            this.CsvDataBaseName = reader.GetAttribute("CsvDataBaseName");
            while (reader.Read() && reader.IsStartElement())
            {
                if (reader.Name == "Options")
                {
                    var serializer = new XmlSerializer(typeof(StoreAndForwardOptions));
                    var o = serializer.Deserialize(reader.ReadSubtree());
                    Options = o as StoreAndForwardOptions;
                }
                if (reader.Name == "Server")
                {
                    var type = EComputer.GetServerType(reader.GetAttribute("Type"));
                    var serializer = new XmlSerializer(type);
                    ForwardServer = serializer.Deserialize(reader.ReadSubtree()) as EServer;
                    string computername = null;
                    //Loadup the correct computer object name.
                    if (ForwardServer is SQLArchiveServer)
                        computername = new Uri((ForwardServer as SQLArchiveServer).Url)?.Host;
                    else if (ForwardServer is MYSQLArchiveServer)
                        computername = new Uri((ForwardServer as MYSQLArchiveServer).Url)?.Host;
                    else
                        computername = "localhost";
                    ForwardServer.Computer = new EComputer(null,computername);

                }
                if (reader.Name == typeof(ServerOptions).Name)
                {
                    var serializer = new XmlSerializer(typeof(ServerOptions));
                    var o = serializer.Deserialize(reader.ReadSubtree());
                    ForwardServer.Options = o as ServerOptions;
                }

            }
        }

        /// <summary>
        /// Writes attributes and children in the order ReadXml reads them back.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("ConfigurationFilePath", ConfigurationFilePath);
            writer.WriteAttributeString("CsvDataBaseName", CsvDataBaseName);
            XmlSerializer serializer = new XmlSerializer(Options.GetType());
            serializer.Serialize(writer, Options);

            serializer = new XmlSerializer(ForwardServer.GetType());
            serializer.Serialize(writer, ForwardServer);

            //Lets make sure the server options is installed correctly depending on the type of connection.
            serializer = new XmlSerializer(typeof(ServerOptions));
            // A SQL server with no credentials location gets the path of its connection settings
            // file under ConfigurationFilePath, if that file exists. This changes the live
            // options, not only the XML.
            if (ForwardServer is SQLArchiveServer && string.IsNullOrEmpty((ForwardServer.Options as SQLArchiveServer.SqlArchiveServerOptions).CredentialsLocation))
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(ConfigurationFilePath,(ForwardServer as SQLArchiveServer).GetConnectionSettingsFileName())))
                {
                    (ForwardServer.Options as SQLArchiveServer.SqlArchiveServerOptions).CredentialsLocation = System.IO.Path.Combine(ConfigurationFilePath, (ForwardServer as SQLArchiveServer).GetConnectionSettingsFileName());
                }

            }
            serializer.Serialize(writer, ForwardServer.Options);
        }

        /// <summary>
        /// Serializes each instance into its own document, copies its root under one Root element
        /// and overwrites StoreandForward.xml in the directory. An empty list writes an empty Root.
        /// </summary>
        public static void SerializeToFile(string directorypath, List<StoreAndForward> storeAndForwards)
        {
            var _doc = new XDocument(new XElement("Root"));
            var filename = System.IO.Path.Combine(directorypath, Filename);
            foreach (var forward in storeAndForwards)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(StoreAndForward));
                var temp = new XDocument();
                using (XmlWriter writer = temp.CreateWriter())
                {
                    serializer.Serialize(writer, forward);
                }

                _doc.Root.Add(XElement.Parse(temp.ToString()));

            }
            _doc.Save(filename);
        }

        /// <summary>
        /// Collects the instances stored under StoreAndForward elements. A missing or unreadable
        /// file, or any failure while reading, is swallowed, and the list holds only what was read
        /// before it.
        /// </summary>
        public static List<StoreAndForward> LoadFromFile(string configurationFilePath)
        {
            List<StoreAndForward> output = new List<StoreAndForward>();
            var serializer = new XmlSerializer(typeof(StoreAndForward));
            try
            {


                var xdoc = XDocument.Load(configurationFilePath);
                using (var reader = xdoc.CreateReader())
                {
                    while (reader.Read() && reader.IsStartElement())
                    {
                        if (reader.Name == "StoreAndForward")
                        {
                            var o = serializer.Deserialize(reader.ReadSubtree()) as StoreAndForward;
                            output.Add(o);
                        }
                    }
                }
            }
            catch (Exception err)
            {
            }
            return output;
        }



        #endregion
    }
}
