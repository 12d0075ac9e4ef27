/*
 * Records values from source servers into CSV archive files, with an XML header beside them at the
 * archive's path plus ".oea" that lists the settings, computers, servers, subscriptions, branches
 * and items. Connect either reads that header for playback or builds a file manager, resumes the
 * MessageID from the newest rows and opens a StreamWriter. WriteItemsUpdate turns each batch into
 * rows under CSVWriteDocumentLock, changing files by size, on every batch, or by a minute timer
 * through NewFile, and then echoes the written items to their subscriptions. Bridged items (those
 * whose Tag is an EVirtualItem) that join a subscription rebuild the header, and LoadCacheFile
 * reads it back. History reads go through CSVSimulator over the same files.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Cache;
using CommonInterfaces;
using static CommonInterfaces.Interfaces;
using Debugging;
using Opc.Ae;
using Opc.Ua;
using Resources.Drivers;
using Resources.Extensions;
using Resources.InterProcess;
using Timer = System.Threading.Timer;
using Resources;

namespace Resources
{
    /// <summary>
    /// Object to define and represent an OPC server used in OPC Expert
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Server")]
    public partial class CSVBundleServer : EServer, IHistorical, IXmlSerializable
    {
        /// <summary>
        /// Timer that is used for the process of making a new file.
        /// </summary>
        [NonSerialized]
        private Timer _FileNameTimer;

        /// <summary>
        /// The CSV settings for this server.
        /// </summary>
        public CSVSettings Settings;

        /// <summary>
        /// A boolean to check if items should be synchronized when they are enabled. 
        /// </summary>
        public bool EnableOnAdd = true;

        /// <summary>
        /// Whether a source server's disconnection and reconnection are archived (PushData, qualities 54 and 55).
        /// </summary>
        public bool RecordExpertDisconnections { get; set; } = true;

        /// <summary>
        /// The list of branches that the server is using.
        /// </summary>
        public List<XMLBranch> _GroupedBranches = new List<XMLBranch>();

        /// <summary>
        /// A boolean for whether this server should have a modifiable tree.
        /// If true, each branch will have a grouped item, or it will have no branches.
        /// If false, all branches below this level will be groups and not modifiable.
        /// </summary>
        public bool bGroupingConfiguration = true;

        /// <summary>
        /// The setat timestamps that this server is using.
        /// </summary>
        public DateTime SetatTime = new DateTime(1990, 1, 1, 1, 1, 1, 1);
        private bool bPollValues = false; // currently not used.
        /// <summary>
        /// A boolean to check if the csv server has read the device at least once.
        /// </summary>
        private bool bDeviceRead = false;

        /// <summary>
        /// For timed files this is the time in milliseconds before the next file is created.
        /// </summary>
        private int iDaytimeinMilliseconds = 0;

        /// <summary>
        /// The file manager for this CSV Server.
        /// </summary>
        [NonSerialized] private FileManager m_filemanager;
        /// <summary>
        /// The filemanager for this CSV bundle.
        /// </summary>
        internal FileManager FileManager
        {
            // Null until Connect builds the manager while recording; a playback Connect returns
            // before building one, so members that use it (snapshots, resets, file switches) need
            // a recording connect first.
            get { return m_filemanager; }
            private set { }
        }

        /// <summary>
        /// An int for the limit of a file in MB.
        /// </summary>
        private int iLimitSize = 0;

        /// <summary>
        /// A boolean to check if the minute timer is enabled.
        /// </summary>
        private bool bMinuteTimerEnabled = false;

        /// <summary>
        /// A lock to prevent a file created on a timer from being written to by the write method.
        /// </summary>
        private object m_writelock = new object();
        /// <summary>
        /// A lock to lock the streamwrtier while writing to the file.
        /// </summary>
        protected object CSVWriteDocumentLock = new object();

        /// <summary>
        /// Actual Csv text writing document.
        /// </summary>
        [NonSerialized] StreamWriter CSVWriteDocument;

        /// <summary>
        /// Integer to assign alias when adding items to the header file.
        /// </summary>
        int m_ItemAliasCount = 1;

        /// <summary>
        /// The MessageID column of the archive rows: counts the rows written, in order, on from the archive's last row.
        /// </summary>
        protected int m_messageid = 0;

        /// <summary>
        /// A timer zone to convert the PC time to UTC.
        /// </summary>
        System.TimeZone localZone = System.TimeZone.CurrentTimeZone;

        /// <summary>
        /// A boolean to set if the archive file is being moved or not.
        /// Prevents it from trying to move multiple times.
        /// </summary>
        private bool bMovingFile = false;

        /// <summary>
        /// The archive path from the settings serves as browse path, URL and ProgID, so the server
        /// is located by its file. A string pointer becomes both display names. The directory path
        /// copies the parent's path when there is a parent and then appends this server's own
        /// entry, even when there is no parent.
        /// </summary>
        public CSVBundleServer(Resource parent, object pointer, CSVSettings settings)
            : base(parent, pointer)
        {

            // Kept as given until LoadCacheFile or ReadXml replaces the whole object with settings
            // read from a header or from XML.
            this.Settings = settings;
            if (pointer is string)
            {
                this.UserFriendlyName = (string) pointer;
                this.GuiFriendlyName = UserFriendlyName;
            }

            BrowsePath = Settings.FilePath;

            if (parent != null)
                DirectoryPath.AddRange(parent.DirectoryPath);

            DirectoryPath.Add(new BrowseObject(this.GetType(), UserFriendlyName));
            Url = settings.FilePath;
            ProgID = settings.FilePath;
        }

        /// <summary>
        /// Leaves Settings null; ReadXml fills it, so ReadXml must run before any member that reads
        /// Settings, such as Connect or the header builders.
        /// </summary>
        protected CSVBundleServer()
            : base(null, null)
        {
        }

        protected override void CreateSystemItems(VirtualBranch.StandardBranchTypes branch)
        {
            // Runs before the lookup below, which expects a branch keyed by the name of the enum
            // value passed in.
            base.CreateSystemItems(branch);
            var b = Branches[branch.ToString()] as VirtualBranch;

            // The LastKnownError item is added only when missing, so repeated calls leave a single
            // one; it is a read-only string item that starts out as "N/A".
            if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError) == null)
            {
                var itemProperties = new ItemProperties()
                {
                    DataType = typeof(string),
                    Description = "Shows the last known error encountered by the server",
                    Validated = true,
                    Writeable = false
                };

                var diags = new DiagnosticItem(b,
                                               DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError,
                                               DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError.ToString(),
                                               itemProperties, true);
                diags.ForceWrite("N/A");
                // Stored under its item identifier in the branch's item collection.
                b.Items.Add(diags.GetItemIdentifier(), diags);
            }
        }

        /// <inheritdoc />
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            {
                // A subscription is reused only when both its name and its update rate match; one
                // with the same name and another rate is not counted as existing.
                CSVSubscription sub = null;
                LogTrace.WriteMethodLog(true, "AddSubscription to the " + UserFriendlyName + " Server");
                try
                {
                    foreach (CSVSubscription s in Subscriptions.Values)
                        if (s.Name == sName && s.UpdateRate == iUpdateRate)
                        {
                            bExists = true;
                            sub = s;
                        }

                    if (!bExists)
                    {
                        try
                        {
                            ISubscription serversub = null;
                            // The source subscription handed over is null, so the new CSV
                            // subscription is built with only this archive, the name and the rate,
                            // and AddDataChangedEvent later hooks just its own DataChanged.
                            sub = new CSVSubscription(this, (SimulationSubscription) serversub, sName,
                                                      iUpdateRate);
                        }
                        catch (Exception x)
                        {
                            LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + x.ToString());
                        }

                        // The rate the new subscription settled on is handed back to the caller
                        // through the ref parameter, so SubscribeToItems stores the same rate on
                        // its items.
                        iUpdateRate = sub.UpdateRate;
                    }
                }
                catch (Exception e)
                {
                    // A failure while searching or creating marks the server failed through
                    // CheckException and gives null, which SubscribeToItems checks before going
                    // on.
                    CheckException(e, false);
                    LogTrace.WriteMethodLog(false, "AddSubscription to the " + UserFriendlyName + " Server");
                    return null;
                }

                if (!bExists)
                {
                    // Stored under its name. The handler below is attached only on this path, so a
                    // reused subscription never gets it a second time and a joining batch rebuilds
                    // the header once.
                    Subscriptions.TryAdd(sub.Name, sub);
                    // The header lists the bridged items the archive records as they join it, as CSVReadServer's subscriptions do.
                    sub.Items.CollectionChanged += (sender, e) =>
                    {
                        List<EItem> joined = e.NewItems.OfType<EItem>().ToList();
                        // A batch made only of plain items leaves the header alone; a single
                        // bridged item in the batch rebuilds the header for every item of the
                        // batch.
                        if (!joined.Any(i => i.Tag is EVirtualItem)) return;
                        // A header that can't be built (an alias that is no integer under integer names) is logged, and the
                        // bridge's inputs keep their own aliases, which it finds them by.
                        Dictionary<EItem, string> inputs = InputAliases(joined);
                        try { AddItemsToHeader(joined); }
                        catch (Exception x)
                        {
                            LogTrace.WriteError("Could not add the items to the header of " + UserFriendlyName + ", exception: " + x.Message);
                            foreach (var input in inputs) input.Key.Alias = input.Value;
                        }
                    };
                }

                // Runs for both a found and a new subscription, with the caller's active flag.
                sub.Enable(active);

                LogTrace.WriteMethodLog(false, "AddSubscription to the " + UserFriendlyName + " Server");
                return sub;
            }
        }
        /// <summary>
        /// Starts the snapshot of the archive file.
        /// </summary>
        /// <param name="SnapName">The desired name of the snapshot file.</param>
        /// <param name="iWaitTime">Time in minutes before forcing shutdown if locked.</param>
        public void StartSnapShot(string SnapName, int iWaitTime)
        {
            try
            {
                // Before Connect has built the file manager this call fails, and that failure,
                // like any failure inside the snapshot itself, is only logged.
                m_filemanager.StartSnapShot(SnapName, iWaitTime);
            }
            catch (Exception x)
            {
                LogTrace.WriteError(
                    "18010601 - There was an exception trying to Start the snapshot of the archive.");
            }
        }

        /// <summary>The first inputs of the bridged items (this archive's and those given) with their own aliases.</summary>
        private Dictionary<EItem, string> InputAliases(List<EItem> items) => EnumerateResources().OfType<EItem>().Concat(items)
            .Select(i => (i.Tag as EVirtualItem)?.InputItems[0] as EItem).Where(i => i != null).Distinct().ToDictionary(i => i, i => i.Alias);

        /// <summary>
        /// Adds items to the header on the oea file.
        /// </summary>
        /// <param name="items">A list of items to add to the file.</param>
        /// <returns>True once complete.</returns>
        public object AddItemsToHeader(List<EItem> items)
        {
            // Holds the writer lock for the whole rebuild, so WriteItemsUpdate and NewFile can't
            // write a batch while the header and, for the custom layout, the open file change.
            lock (CSVWriteDocumentLock)
            {
                // The .oea header is written first because LoadCacheFile at the end reads the new
                // header back; swapping the order would reload the old header.
                CreateHeaderFile(items);
                // Only the custom layout has a fixed column line, so only it needs a fresh file
                // whose columns match the new item list; the other layouts keep the current file.
                if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.Custom &&
                    m_filemanager != null)
                {
                    // Builds the column line: items named Flow and Temp give
                    // "TimeStamp,Flow,Temp," and the trailing comma is cut to
                    // "TimeStamp,Flow,Temp". With no items the line becomes "TimeStamp".
                    string timestamp = "TimeStamp,";
                    foreach (var i in items)
                    {
                        timestamp += i.UserFriendlyName + ",";
                    }

                    timestamp = timestamp.Remove(timestamp.Length - 1, 1);
                    Settings.HeaderFormat.SetFormat(timestamp, items.Count + 1);
                    m_filemanager.SetFormat(timestamp, items.Count - 1);
                    string filename = "";
                    try
                    {
                        // At the licence limit on read series the server turns Reconnecting and
                        // gives false, without opening a file or reloading the header;
                        // WriteItemsUpdate then refuses batches until the state changes.
                        filename = m_filemanager.AddNewFile();
                    }
                    catch (ExpertException x)
                    {
                        if (x.InnerHResult == ExpertException.LICENSE_ERROR_TO_MANY_READ_SERIES)
                        {
                            if (State != ServerState.Reconnecting)
                                State = ServerState.Reconnecting;
                            return false;
                        }
                    }

                    // Called after AddNewFile, as the other file switches in NewFile and
                    // WriteItemsUpdate also do.
                    m_filemanager.CheckForNextFile();
                    LogTrace.WriteError("18060103 - Closing the file: " +
                                        ((FileStream) CSVWriteDocument.BaseStream).Name);
                    CSVWriteDocument?.Close();
                    // Opened in append mode, so a file that already exists under that name is
                    // continued, not cleared.
                    CSVWriteDocument = new StreamWriter(filename, true);
                }

                // Reloads the header just written, adding branches, items and subscriptions that
                // aren't present yet. The caller gets the loaded resource list as an object, not
                // true.
                return LoadCacheFile();
            }
        }
        ///<inheritdoc />
        public override void RemoveSubscription(ISubscription Subscription)
        {
            try
            {
                // Remove the subscription that was passed according to name. Since subscriptions have unique names, this will be safe.
                {
                    ISubscription sub;
                    // Removal is by name only; the subscription's handlers and items are left as
                    // they are.
                    Subscriptions.TryRemove(Subscription.Name, out sub);
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("2013093001 - Caught an error trying to remove the subscription from " +
                                    UserFriendlyName + ". Exception: " + e.Message);
            }
        }

        ///<inheritdoc />
        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Checks the server status.
        /// </summary>
        /// <returns>If connected will return running, else will return failed.</returns>
        public override Opc.Da.ServerStatus CheckServerStatus()
        {
            //Create a new server status.
            Opc.Da.ServerStatus returnValues = new Opc.Da.ServerStatus();

            //Check to see if the server is connected by checking if the writer has been set.
            if (CSVWriteDocument == null)
                returnValues.ServerState = Opc.Da.serverState.failed;
            else
                returnValues.ServerState = Opc.Da.serverState.running;

            //Return the values.
            return returnValues;
        }

        ///<inheritdoc />
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            #region Active editing to allow for subscriptions to be in an active state.

            // Items that are already active are taken out of the caller's own list, which is
            // changed in place; only inactive items go on to be subscribed, which is why
            // ReSubscribeItems clears Active first.
            List<EItem> TempItems = new List<EItem>();
            foreach (EItem item in rItems) if (item.Active) TempItems.Add(item);
            foreach (EItem item in TempItems) rItems.Remove(item);

            #endregion Active editing to allow for subscriptions to be in an active state.

            // Nothing left to subscribe gives false, and no subscription is found or created.
            if (rItems.Count == 0)
                return false;

            //Special case for external calls where update rate is unknown
            if (rItems[0].Subscription != null)
                iUpdateRate = rItems[0].Subscription.UpdateRate;

            // The subscription is named by its rate, so every item subscribed at 1000 ms shares
            // the subscription named "1000".
            string UpdateRateString = iUpdateRate.ToString();
            bool bExists = false;

            // Finds or makes the subscription; bExists reports which one happened and decides
            // below whether the data-changed handlers are hooked.
            ISubscription sub = AddSubscription(UpdateRateString, true, ref iUpdateRate, ref bExists);
            //Only add our new transfer method if it's a new subscription, otherwise we'd get multiple everythings.

            if (!bExists)
            {
                AddDataChangedEvent(sub);
            }

            // Null means AddSubscription failed and has already reported the failure.
            if (sub == null)
                return false;

            // save the old sub update rate.
            SubscribeRate = iUpdateRate;
            //Add items that are not in an active state.
            sub.AddItems(rItems);
            // Enabling may fail some items; the loop below drops those set to Fail, so they get no
            // state, no rate and no mention in the message.
            sub.EnableItems(rItems, true);

            //Remove items only in a passive state
            for (int i = rItems.Count - 1; i >= 0; i--)
            {
                if (rItems[i].State == EItem.ItemState.Fail)
                    rItems.RemoveAt(i);
            }

            // When every item failed, nothing counts as subscribed and no message is queued.
            if (rItems.Count == 0)
                return false;

            bool bAsync = false;
            bool bSync = false;

            foreach (var item in rItems)
            {
                // Each item takes its state from the server's: Asynchronous on an asynchronous
                // server, Synchronous otherwise. The two flags record which branch ran, for the
                // message below.
                if (State == ServerState.Asynchronous)
                {
                    item.State = EItem.ItemState.Asynchronous;
                    bAsync = true;
                }
                else
                {
                    item.State = EItem.ItemState.Synchronous;
                    bSync = true;
                }

                item.Properties.UpdateRate = iUpdateRate;
            }

            try
            {
                // Except leaves out items that are already active, so none is listed twice. If
                // another thread changes the collection during the enumeration,
                // InvalidOperationException is caught and the add is tried once more; a second
                // failure goes to the caller.
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            catch (System.InvalidOperationException)
            {
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }

            if (State == ServerState.Asynchronous)
            {
                LogTrace.WriteInfo("Refreshing subscription on " + UserFriendlyName + " Server");
                try
                {
                    // Refresh failures are swallowed so the subscription still counts as made and
                    // the message below is still queued.
                    sub.Refresh();
                    LogTrace.WriteInfo("Finished Refreshing subscription on " + UserFriendlyName + " Server");
                }
                catch (Exception)
                {
                }
            }

            // Builds one status message: Information with the success code when the callbacks are
            // asynchronous, Warning when they are not.
            var resource = new ResourceInfo(UserFriendlyName, "N/A");
            resource.Source = this.GetType().Name;

            // A single item is named in the text; several are counted, and with several the
            // message is Information only when some item went asynchronous and none synchronous.
            if (rItems.Count() == 1)
            {
                resource.DestinationComputerName = null;
                if (bAsync)
                {
                    resource.MessageLevel = Resources.ResourceInfo.Level.Information;
                    resource.ErrorCode = 2264924160u;
                    resource.Description = "Subscribed to \"" + rItems[0].UserFriendlyName + "\" from " +
                                           rItems[0].Server.UserFriendlyName +
                                           ", and receiving updates (asynchronous callbacks) as fast as once every " +
                                           iUpdateRate.ToString() + " milliseconds.";
                }
                else
                {
                    resource.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    resource.Description = "OPC Expert tried to subscribe to item \"" + rItems[0].UserFriendlyName +
                                           "\" from \"" + rItems[0].Server.UserFriendlyName +
                                           "\" but failed to receive callbacks." + Environment.NewLine +
                                           " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }

                resource.Date = DateTime.Now;
            }
            else
            {
                resource.DestinationComputerName = null;
                if (bAsync && !bSync)
                {
                    resource.MessageLevel = Resources.ResourceInfo.Level.Information;
                    resource.ErrorCode = 2264924160u;
                    resource.Description = "Subscribed " + rItems.Count().ToString() + " items from " +
                                           rItems[0].Server.UserFriendlyName +
                                           ", and receiving updates (asynchronous callbacks) as fast as once every " +
                                           iUpdateRate.ToString() + " milliseconds.";
                }
                else
                {
                    resource.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    resource.Description = "OPC Expert tried to subscribe " + rItems.Count().ToString() +
                                           " items from \"" + rItems[0].Server.UserFriendlyName +
                                           "\" but failed to receive callbacks." + Environment.NewLine +
                                           " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }

                resource.Date = DateTime.Now;
            }

            ResourceInfo.EnqueueIfUnique(resource);

            LogTrace.WriteInfo("Finished Subscribing to items on the " + UserFriendlyName + " Server");
            return true;
        }

        ///<inheritdoc />
        public override bool StopMonitoring()
        {
            LogTrace.WriteInfo("Shutting down the monitoring of " + UserFriendlyName + " server.");

            // Cleared first; the join below then waits up to one second for the thread to end
            // before aborting it, and ServerThread is set to null only when it had to be aborted.
            IsMonitoring = false;
            if (ServerThread != null)
            {
                if (ServerThread.IsAlive)
                {
                    if (!ServerThread.Join(1000))
                    {
                        //It wasn't joined after 1 second, so stop it manually.
                        LogTrace.WriteError("Waited 1 seconds to stop monitoring thread on the " + UserFriendlyName +
                                            " server");
                        LogTrace.WriteError("Aborting thread...");

                        ServerThread.Abort();
                        ServerThread = null;
                    }
                }
            }

            LogTrace.WriteInfo("Monitoring has been successfully stopped on the " + UserFriendlyName + " server.");
            return true;
        }

        /// <summary>
        /// For each bridged item in every subscription, builds a container holding the current
        /// value of the item's first input, the first quality when the connection was lost and the
        /// second when it came back, and the local time now. Containers are grouped by the item's
        /// server and each server gets one WriteItems call. The loop casts every subscribed item to
        /// CSVItem, so any other item type throws InvalidCastException.
        /// </summary>
        public void PushData(bool bLostConnection)
        {
            Dictionary<EServer, List<ItemContainer>> DuplicateUpdates = new Dictionary<EServer, List<ItemContainer>>();

            foreach (ISubscription subscription in Subscriptions.Values)
            {
                foreach (CSVItem item in subscription.Items)
                {
                    if (!(item.Tag is EVirtualItem))
                    {
                        continue;
                    }

                    // Grouping by server means two items on one server share one list and one
                    // WriteItems call.
                    if (DuplicateUpdates.ContainsKey(item.Server))
                    {
                        DuplicateUpdates[item.Server].Add(new ItemContainer(item,
                                                                            ((item.Tag as EVirtualItem).InputItems[0]
                                                                                as EItem).Properties.Value,
                                                                            (uint)
                                                                            (bLostConnection
                                                                                 ? 54
                                                                                 : 55),
                                                                            DateTime.Now));
                    }
                    else
                    {
                        DuplicateUpdates.Add(item.Server, new List<ItemContainer>()
                                                              {
                                                                  new ItemContainer(item,
                                                                                    ((item.Tag as EVirtualItem)
                                                                                        .InputItems[0] as EItem)
                                                                                   .Properties.Value,
                                                                                    (uint)
                                                                                    (bLostConnection
                                                                                         ? 54
                                                                                         : 55),
                                                                                    DateTime.Now)
                                                              });
                    }
                }
            }

            foreach (var kvp in DuplicateUpdates)
            {
                kvp.Key.WriteItems(kvp.Value);
            }
        }
        /// <summary>
        /// Same grouping, values and qualities as the overload above, but over the given list
        /// instead of the subscriptions; every member of the list must be a CSVItem.
        /// </summary>
        public void PushData(bool bLostConnection, List<EItem> _items)
        {
            Dictionary<EServer, List<ItemContainer>> DuplicateUpdates = new Dictionary<EServer, List<ItemContainer>>();

            foreach (CSVItem item in _items)
            {
                if (!(item.Tag is EVirtualItem))
                {
                    continue;
                }

                if (DuplicateUpdates.ContainsKey(item.Server))
                {
                    DuplicateUpdates[item.Server].Add(new ItemContainer(item,
                                                                        ((item.Tag as EVirtualItem).InputItems[0]
                                                                            as EItem).Properties.Value,
                                                                        (uint)
                                                                        (bLostConnection
                                                                             ? 54
                                                                             : 55),
                                                                        DateTime.Now));
                }
                else
                {
                    DuplicateUpdates.Add(item.Server, new List<ItemContainer>()
                                                          {
                                                              new ItemContainer(item,
                                                                                ((item.Tag as EVirtualItem)
                                                                                    .InputItems[0] as EItem)
                                                                               .Properties.Value,
                                                                                (uint)
                                                                                (bLostConnection
                                                                                     ? 54
                                                                                     : 55),
                                                                                DateTime.Now)
                                                          }
                                      );
                }
            }

            foreach (var kvp in DuplicateUpdates)
            {
                kvp.Key.WriteItems(kvp.Value);
            }
        }

        ///<inheritdoc />
        public override void Disconnect()
        {
            // Runs first, while the subscriptions still hold their items and are enabled, so the
            // disconnection values go out before anything is shut down.
            PushData(true);

            foreach (var ServersubscriptionItem in Subscriptions.Values)
            {
                // Each subscription is disabled but kept, so DoneConnect and ReSubscribeItems
                // still find it in Subscriptions after a later Connect.
                ServersubscriptionItem.Enable(false);
            }

            #region Stop monitoring the server

            StopMonitoring();

            #endregion Stop monitoring the server

            if (CSVWriteDocument != null)
            {
                try
                {
                    // Closing flushes rows still buffered; the writer is then null, which
                    // CheckServerStatus reports as failed.
                    CSVWriteDocument.Close();
                    CSVWriteDocument = null;
                }
                catch (Exception e)
                {
                    LogTrace.WriteError(
                        "Caught an exception in the database disconnect method. Exception: " + e.Message);
                }
            }

            // The state changes only after the file is closed and monitoring is stopped.
            State = ServerState.Disconnected;
            Connected = false;
        }

        ///<inheritdoc />
        public override bool StartMonitoring()
        {
            LogTrace.WriteInfo("Starting Monitoring for the " + UserFriendlyName + " server");
            try
            {
                // A thread is made only when none exists or the last one has ended, so a second
                // call while one runs starts nothing new but still reports success.
                if (ServerThread == null)
                {
                    ServerThread = new Thread(Monitor);
                    ServerThread.Start();
                }
                else if (ServerThread != null && (ServerThread as Thread).IsAlive == false)
                {
                    ServerThread = new Thread(Monitor);
                    ServerThread.Start();
                }
            }
            catch (Exception ex)
            {
                // A thread that can't be started leaves IsMonitoring false and gives false; it is
                // set true only on success.
                IsMonitoring = false;
                LogTrace.WriteError("An error occurred starting the monitoring of the " + UserFriendlyName +
                                    " server.  The error was: " + Environment.NewLine
                                    + ex.ToString());
                return false;
            }

            IsMonitoring = true;
            LogTrace.WriteInfo("Finished starting monitoring for the " + UserFriendlyName + " server");
            return true;
        }

        ///<inheritdoc />
        public override List<Resource> Browse(Resource rLevel)
        {
            List<Resource> returnedChildren = new List<Resource>();

            // Browsing connects first when not connected.
            if (!Connected)
                Connect();
            if (!HasItems)
                HasItems = true;

            // Whatever level is passed, the result is this server's own branches followed by its
            // items.
            var resources =
                Branches.Values.Cast<Resource>().Concat(Items.Values.Cast<Resource>())
                        .ToList<Resource>();
            return resources;
        }

        public override List<Resource> GetChildResources()
        {
            List<Resource> resources = new List<Resource>();

            resources = base.GetChildResources();

            return resources;
        }

        ///<inheritdoc />
        public override void Connect()
        {
            // Cleared at the start; DoneConnect sets it true at the end of either path.
            Connected = false;
            // A playback server reads its archive's header (its settings and items) and opens no file to write: its
            // simulator reads the archive's files (CSVBundleServer.Playback).
            if (Settings.Mode == Mode.Playback)
            {
                LoadCacheFile();
                // LoadCacheFile replaces Settings with the settings read from the header, whose
                // mode may differ, so playback mode is set again afterwards.
                Settings.Mode = Mode.Playback;
                DoneConnect();
                return;
            }

            // A manager already initialized by an earlier connect is replaced by a new one on the
            // current Settings.FilePath, so a reconnect, or a path changed through UpdateFilePath,
            // works with a fresh manager.
            if (m_filemanager == null || m_filemanager.Initialized)
                m_filemanager = new FileManager(Settings.FilePath, Settings);
            // After initializing, the files are read newest first, each giving the last positive
            // integer in the last column of its rows; the first file that has one decides. A
            // newest file ending with the row "000002,3.5,192,...,42" resumes at 42, so the next
            // row written is 43. A newest file without such rows falls back to the file before it,
            // and no ids anywhere give 0. Each file is read in full while it is searched.
            m_filemanager.Initialize(false);
            // The MessageID goes on from the archive's last row: its readers (CSVSimulator.SeekToUpdate
            // for the store and forward) seek by it across files and restarts.
            m_messageid = m_filemanager.Files.AsEnumerable().Reverse().Select(f => File.ReadLines(f.File)
                .Select(l => int.TryParse(l.Split(',').Last(), out int id) ? id : 0).LastOrDefault(id => id > 0)).FirstOrDefault(id => id > 0);

            try
            {
                // The manager's current file is continued when it gives one; otherwise a new file
                // is added. Append mode keeps the rows already in it.
                string filename = m_filemanager.GetCurrentFile() ?? m_filemanager.AddNewFile();
                if (CSVWriteDocument != null)
                    CSVWriteDocument.Close();
                CSVWriteDocument = new StreamWriter(filename, true);
            }
            catch (FileNotFoundException ex)
            {
            }

            // Reached also when the file could not be found, so the server still ends up
            // connected, with CheckServerStatus then reporting on the writer.
            DoneConnect();
        }

        /// <summary>
        /// Loads cache file into the array, and then returns it.
        /// </summary>
        /// <returns>The list of resources created.</returns>
        private List<Resource> LoadCacheFile()
        {
            // A path containing ".oea" is used as the header itself; any other path gets it
            // appended, so "Archives\Plant" reads "Archives\Plant.oea".
            string CachePath = Settings.FilePath;
            if (CachePath.Contains(".oea"))
            {
                // The settings from the header replace the current object entirely. A missing
                // header throws FileNotFoundException from File.ReadAllText here, before
                // LoadCSVItems' own not-found check is reached.
                Settings = LoadCSVOptions(Settings.FilePath);
            }
            else
            {
                Settings = LoadCSVOptions(Settings.FilePath + ".oea");
            }

            // The path recorded in the header is overwritten with the path this server was given,
            // so the path in use wins over whatever the header holds.
            Settings.FilePath = CachePath;

            List<xmlComputer> computers = new List<xmlComputer>();
            if (CachePath.Contains(".oea"))
            {
                computers = LoadCSVItems(CachePath);
            }
            else
            {
                computers = LoadCSVItems(CachePath + ".oea");
            }

            // Collects the resources made here; it is shared with CreateCSVChildResources for the
            // branches and returned as the result.
            List<Resource> alreadyAddedResources = new List<Resource>();
            foreach (var computer in computers)
            {
                // This will get us to OPCServer level
                foreach (var server in computer.Servers)
                {
                    //Creates all branches underneath this server.
                    foreach (var branch in server.Branches)
                    {
                        EBranch returnBranch = ResourceTransformations.CreateCSVChildResources(this, branch,
                                                                                               alreadyAddedResources);
                        // A branch already present keeps its own items and gains only those whose
                        // keys it lacks, so reading the header again after items join adds them
                        // without duplicates.
                        if (!Branches.ContainsKey(returnBranch.GetIdentifier()))
                        {
                            Branches.Add(returnBranch.GetIdentifier(), returnBranch);
                        }
                        else
                        {
                            EBranch existingbranch = Branches[returnBranch.GetIdentifier()];
                            foreach (var item in returnBranch.Items)
                            {
                                if (!existingbranch.Items.ContainsKey(item.Key))
                                    existingbranch.Items.Add(item.Key, item.Value);
                            }
                        }
                    }

                    // Creates all items that are not in subsriptions or folders (Not uncommon)
                    foreach (var item in server.Items)
                    {
                        ItemProperties itemProperties = new ItemProperties();
                        // The data type is resolved by name with Type.GetType, which gives null
                        // for a name it can't resolve. UseStatusCode is false when the parameter
                        // is absent, and bool.Parse throws FormatException when it is neither true
                        // nor false.
                        itemProperties.DataType = Type.GetType(item.Parameters[xmlItem.ParameterConstants.DataType]);
                        itemProperties.UseStatusCode = item.Parameters.ContainsKey(xmlItem.ParameterConstants.UseStatusCode) && bool.Parse(item.Parameters[xmlItem.ParameterConstants.UseStatusCode]);
                        itemProperties.Validated = true;
                        itemProperties.Writeable = false;

                        CSVItem returnItem = new CSVItem(this, item.Parameters[xmlItem.ParameterConstants.Name],
                                                         item.Parameters[xmlItem.ParameterConstants.ID], itemProperties);
                        // The alias from the header is what the default layout's rows carry in
                        // their first column.
                        returnItem.Alias = item.Parameters[xmlItem.ParameterConstants.Alias];

                        // An item loaded before (the header is read again as items join the archive) stays.
                        if (Items.ContainsKey(returnItem.GetItemIdentifier())) continue;
                        Items.Add(returnItem.GetItemIdentifier(), returnItem);
                        alreadyAddedResources.Add(returnItem);
                    }

                    // Creates all make believe subscriptions and the items underneath it.
                    foreach (var subscription in server.Subscriptions)
                    {
                        // The rate is read with Int32.Parse, so a rate in the header that isn't a
                        // number throws and stops the whole load.
                        CSVSubscription CSVSubscription = new CSVSubscription(this,
                                                                              subscription.Parameters[
                                                                                  xmlSubscription.ParameterConstants.
                                                                                      Name],
                                                                              Int32.Parse(
                                                                                  subscription.Parameters[
                                                                                      xmlSubscription.ParameterConstants.
                                                                                          UpdateRate]));

                        CSVSubscription.Alias = subscription.Parameters[xmlSubscription.ParameterConstants.Alias];
                        foreach (var item in subscription.Items)
                        {
                            ItemProperties itemProperties = new ItemProperties();
                            itemProperties.DataType = Type.GetType(item.Parameters[xmlItem.ParameterConstants.DataType]);
                            itemProperties.UseStatusCode = item.Parameters.ContainsKey(xmlItem.ParameterConstants.UseStatusCode) && bool.Parse(item.Parameters[xmlItem.ParameterConstants.UseStatusCode]);
                            itemProperties.Validated = true;
                            itemProperties.Writeable = false;

                            CSVItem returnItem = new CSVItem(this, item.Parameters[xmlItem.ParameterConstants.Name],
                                                             item.Parameters[xmlItem.ParameterConstants.ID],
                                                             itemProperties);
                            returnItem.Alias = item.Parameters[xmlItem.ParameterConstants.Alias];

                            CSVSubscription.Items.Add(returnItem);
                            // Each item is linked to its subscription both ways: listed in its
                            // Items and pointing back through Subscription.
                            returnItem.Subscription = CSVSubscription;
                        }

                        // Added only when no subscription has the same name and rate, so reading
                        // the header again doesn't duplicate subscriptions; a subscription built
                        // here for an existing pair is dropped together with its items.
                        bool bAlreadyExists = false;
                        foreach (CSVSubscription subtovalidate in this.Subscriptions.Values)
                            if (subtovalidate.Name == CSVSubscription.Name &&
                                subtovalidate.UpdateRate == CSVSubscription.UpdateRate)
                            {
                                bAlreadyExists = true;
                            }

                        if (!bAlreadyExists)
                        {
                            Subscriptions.TryAdd(CSVSubscription.Name, CSVSubscription);
                        }
                    }
                }
            }

            return alreadyAddedResources;
        }
        /// <summary>
        /// Check up the update rate for this server.
        /// </summary>
        /// <param name="rate">The new update rate you would like to change.</param>
        /// <returns>The server update rate you are allowed.</returns>
        public override bool CheckUpdateRate(ref int rate)
        {
            // Every requested rate is accepted and left unchanged.
            return true;
        }

        /// <summary>
        /// Checks the given exception to determine what action to take
        /// </summary>
        /// <param name="e">Exception</param>
        /// <param name="bSendMessage"></param>
        /// <returns></returns>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            // Every exception marks the base state failed before it is classified.
            BState = BaseState.Fail;
            LogTrace.WriteError(
                "Caught exception, and currently in server.cs CheckException method. Exception : " + Environment.NewLine +
                Environment.NewLine + e.ToString());

            ResourceInfo resource = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            resource.Source = GetType().Name;
            resource.MessageLevel = Resources.ResourceInfo.Level.Error;
            // The exception's HRESULT becomes the message's error code, and it decides the branch
            // below.
            resource.ErrorCode = (uint) System.Runtime.InteropServices.Marshal.GetHRForException(e);
            Console.WriteLine(resource.ErrorCode);
            // Only this code has its message queued and logged here; every other exception is
            // described by the base class and that description is returned straight away.
            if (resource.ErrorCode == 0x80070003) // Path not found
            {
                resource.Description = e.Message;
            }
            else
            {
                resource.Description = base.CheckException(e, bSendMessage);
                return resource.Description;
            }

            ResourceInfo.EnqueueIfUnique(resource);

            LogTrace.WriteError("CSVBundleServer.cs CheckException method defines this error as: " + Environment.NewLine +
                                resource.Description);
            return resource.Description;
        }

        /// <summary>
        /// Checks the given exception to determine what action to take.
        /// </summary>
        /// <param name="sreason">Reason this server is shutting down.</param>
        protected override void ServerShutdown(string sreason)
        {
            // Queues and sends the shutdown notice and writes it to the CSV log before
            // disconnecting.
            ResourceInfo resource = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            resource.Source = this.GetType().Name;
            resource.MessageLevel = Resources.ResourceInfo.Level.Information;
            resource.ErrorCode = 2264924160u;
            resource.Description = "Received a disconnection request (shutdown event) from " + UserFriendlyName +
                                   " on " + Computer.UserFriendlyName + ".  Server says: \"" + sreason + "\"";
            ResourceInfo.EnqueueIfUnique(resource);

            SendMessage();

            LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " +
                              UserFriendlyName + ":500:" + resource.Description);
            // Disconnect runs on its own thread, but the join makes the caller wait until it is
            // done.
            var reconnect = new Thread(() => { this.Disconnect(); });
            reconnect.Start();
            reconnect.Join();

            SendMessage(); //Not sure why we do it twice.

            // Set after Disconnect, which leaves the server Disconnected, so the final state here
            // is Reconnecting.
            State = Resources.EServer.ServerState.Reconnecting;
        }

        /// <inheritdoc />
        internal override void ReSubscribeItems()
        {
            LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);

            // Cleared while the subscriptions are rebuilt and set again at the end, followed by
            // the CalculationServerInputConnected notice.
            FinishedResubscribing = false;
            Dictionary<ISubscription, List<EItem>> SubscriptionsAndItems =
                new Dictionary<ISubscription, List<EItem>>();

            // Each subscription and a copy of its item list are taken before ClearSubscriptions
            // runs.
            foreach (var s in Subscriptions.Values)
            {
                LogTrace.WriteInfo("ReSubscribeItems on Server: " + s.Name);
                SubscriptionsAndItems.Add(s, new List<EItem>(s.Items));
            }

            ClearSubscriptions();

            foreach (KeyValuePair<ISubscription, List<EItem>> kvp in SubscriptionsAndItems)
            {
                int updaterate = kvp.Key.UpdateRate;
                // The items are marked inactive because SubscribeToItems drops active items from
                // the list it is given. The old rate is reused, so each group lands in a
                // subscription named by that same rate.
                kvp.Key.Items.ForEach(t => t.Active = false);
                // A copy is passed because SubscribeToItems removes entries from the list it
                // receives.
                SubscribeToItems(kvp.Key.Items.ToList(), ref updaterate);
            }

            FinishedResubscribing = true;
            OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CalculationServerInputConnected"));
        }

        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            //When we disconnect, our virtual servers actually either go look on the other servers they are attached to for updates,
            //Or they stop checking them for updates entirely -- flag them as offline, etc.
            //So no reason to remove them.
            if (State == ServerState.Asynchronous)
            {
                // Reverses AddDataChangedEvent: the archive's handler comes off the subscription,
                // and when there is a source subscription, the CSV subscription's OnDataChange
                // comes off it too. Outside the asynchronous state nothing is unhooked. A failure
                // goes to CheckException.
                try
                {
                    subscription.DataChanged -= this.SubscriptionDataChanged;
                    if ((subscription as CSVSubscription).Subscription != null)
                        (subscription as CSVSubscription).Subscription.DataChanged -=
                            (subscription as CSVSubscription).OnDataChange;
                }
                catch (Exception e)
                {
                    CheckException(e, false);
                }
            }
        }

        /// <summary>
        /// Called on a timer to push values to design value and other attached servers.
        /// </summary>
        public void Synchronize()
        {
            // Groups the bridged items of every subscription by their virtual server, so each
            // server's Synchronize gets all of its items in one call.
            Dictionary<EVirtualServer, List<EVirtualItem>> items = new Dictionary<EVirtualServer, List<EVirtualItem>>();
            foreach (ISubscription sub in Subscriptions.Values)
            {
                foreach (EItem item in sub.Items)
                {
                    EVirtualItem eitem = item.Tag as EVirtualItem;
                    if (eitem != null)
                    {
                        if (!items.ContainsKey(eitem.Server as EVirtualServer))
                            items.Add(eitem.Server as EVirtualServer, new List<EVirtualItem>());

                        items[eitem.Server as EVirtualServer].Add(eitem);
                    }
                }
            }

            foreach (var cal in items)
            {
                // A server that fails is logged and the remaining servers still synchronize.
                try
                {
                    cal.Key.Synchronize(cal.Value);
                }
                catch (Exception e)
                {
                    LogTrace.WriteError(
                        "18071201 - There was a problem trying to sychronize the CSV file. Exception: " +
                        e.Message);
                }
            }
        }

        /// <summary>
        /// Updates the file path for this csv server.
        /// </summary>
        /// <param name="newfilepath">The new file path.</param>
        public void UpdateFilePath(string newfilepath)
        {
            // The last path segment becomes both display names: "Archives\Plant" gives "Plant".
            // Only the names, URL, browse path and settings change; the open writer and the file
            // manager keep the old path until Connect builds new ones.
            var directoryToUse = new DirectoryInfo(newfilepath).Name;
            UserFriendlyName = directoryToUse;
            GuiFriendlyName = directoryToUse;
            Url = newfilepath;
            BrowsePath = newfilepath;
            Settings.FilePath = newfilepath;
        }

        /// <summary>
        /// Removes an item from the passed header file branch passed.
        /// </summary>
        /// <param name="_branch">The branch to recurse through.</param>
        /// <param name="xmlitem">The item to remove.</param>
        /// <param name="bFound">First call this funciton to false.</param>
        public static void RemoveItemfromBranch(xmlBranch _branch, xmlItem xmlitem, ref bool bFound)
        {
            // Compares the ID parameters. Every match at this level is removed, and the loop runs
            // over a copy so the removal doesn't disturb it.
            foreach (var item in _branch.Items.ToList())
            {
                if (item.Parameters["ID"] == xmlitem.Parameters["ID"])
                {
                    bFound = true;
                    _branch.Items.Remove(item);
                }
            }

            // Sub-branches are searched only when nothing matched here, and the search stops at
            // the first sub-branch that found one, so matches in later siblings stay. A caller
            // passing bFound as true gets only this level checked.
            if (!bFound)
            {
                foreach (xmlBranch branch in _branch.Branches)
                {
                    RemoveItemfromBranch(branch, xmlitem, ref bFound);
                    if (bFound)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates an archive file in the location specified by filename.
        /// </summary>
        /// <param name="sfilename">The filename and location of where to save the archive.</param>
        /// <param name="Settings">The settings of how to create the archive.</param>
        /// <param name="Values">The values to save to the file.</param>
        /// <param name="items">The items to create the file with.</param>
        public static void CreateKnownArchiveFile(string sfilename, CSVSettings Settings,
            List<SubscriptionUpdateCollection> Values, List<EItem> items)
        {
        }

        /// <summary>
        /// Called by the readpollmanager to check for a disconnection.
        /// </summary>
        /// <param name="e">Exception to check.</param>
        /// <returns>The return code.</returns>
        public override bool CheckForDisconnection(Exception e)
        {
            throw new NotImplementedException();
        }

        ///<inheritdoc />
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            LogTrace.WriteInfo("Adding DataChanged event to the " + UserFriendlyName + " Server");
            CSVSubscription sub = subscription as CSVSubscription;
            // Chains the events: the source subscription's DataChanged feeds the CSV
            // subscription's OnDataChange, and that subscription's DataChanged feeds this server's
            // SubscriptionDataChanged. A subscription without a source gets only the second link.
            try
            {
                if (sub.Subscription != null) sub.Subscription.DataChanged += sub.OnDataChange;
                sub.DataChanged += SubscriptionDataChanged;
            }
            catch (Exception e)
            {
                // A failure goes to CheckException, which marks the server failed, and the closing
                // log line is skipped.
                CheckException(e, false);
                return;
            }

            LogTrace.WriteInfo("Finished DataChanged event to the " + UserFriendlyName + " Server");
        }

        internal override void SubscriptionDataChanged(object sender, List<EItem> ChangedItems)
        {
            base.SubscriptionDataChanged(sender, ChangedItems);
        }

        /// <summary>
        /// Called by the subscription for the SubscriptionDataChanged event, passed to the CSVServer
        /// </summary>
        /// <param name="sender">Thing that is sending the event.</param>
        /// <param name="ChangedItems">The changed items</param>
        private void Serversub_DataChanged(object sender, List<EItem> ChangedItems)
        {
            throw new NotImplementedException();
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
        }

        [System.Runtime.Serialization.OnSerializing]
        private void CleanObject(System.Runtime.Serialization.StreamingContext context)
        {
            // Pointer is cleared while the object is serialized, so the open writer isn't part of
            // it.
            Pointer = null;
        }

        [System.Runtime.Serialization.OnSerialized]
        private void RestoreObject(System.Runtime.Serialization.StreamingContext context)
        {
            // After serializing, Pointer is set to the current writer, which is null while
            // disconnected.
            Pointer = CSVWriteDocument;
        }

        /// <summary>
        /// Creates
        /// </summary>
        /// <param name="items">Items to create header text for.</param>
        /// <returns>Xml string to be inserted for the arcive.</returns>
        private string CreateXMLHeaderText(List<EItem> items)
        {
            // Stays empty unless the finished document can be turned into text.
            string returns = "";

            // The header root holds the serialized CSVSettings first and then one Computer element
            // per computer; LoadCSVOptions later finds the settings by their element name.
            XDocument XMLCacheDocument = new XDocument(new XElement("Setup"));
            XDocument settingDocument = new XDocument();

            XmlSerializer ser = new XmlSerializer(Settings.GetType());
            using (var writer = settingDocument.CreateWriter())
                ser.Serialize(writer, Settings);
            XMLCacheDocument.Root.Add(XElement.Parse(settingDocument.ToString()));

            // 1st Sort the way we are going to send items in order of computer || opcserver || subscription
            XElement Computer = null;
            XElement Server = null;

            // alreadyAddedResources collects what goes into the header; AlreadyCached keeps the
            // bridges already in the archive, whose inputs need subscriptions on servers that are
            // new to the document.
            List<Resource> alreadyAddedResources = new List<Resource>();
            List<EVirtualItem> AlreadyCached = new List<EVirtualItem>();
            // The bridged items' inputs take the archive's aliases only while the header is built: the bridge finds them by their own.
            Dictionary<EItem, string> inputaliases = InputAliases(items);

            // The counter restarts and climbs to the largest integer alias already in the archive,
            // so new aliases follow on: aliases "000003" and "000007" leave 7, and the next item
            // gets "000008".
            m_ItemAliasCount = 0;
            foreach (var resource in EnumerateResources().Where(r => r is EItem))
            {
                var eitem = resource as EItem;
                // A bridge is listed through its first input, which takes the bridge's alias for
                // the header; the inputs' own aliases come back from inputaliases once the
                // structure is built.
                if (resource.Tag is EVirtualItem)
                {
                    AlreadyCached.Add(resource.Tag as EVirtualItem);
                    eitem = (resource.Tag as EVirtualItem).InputItems[0] as EItem;
                    eitem.Alias = resource.Alias;
                    alreadyAddedResources.Add(eitem);
                }

                if (this.Settings.NameFormat == ItemNameFormat.Integer)
                {
                    // Under integer names every alias must parse as an integer; anything else
                    // makes int.Parse throw out of the header build, which the subscription
                    // handler catches and logs.
                    if (int.Parse(eitem.Alias) > m_ItemAliasCount)
                        m_ItemAliasCount = int.Parse(eitem.Alias);
                }
            }

            foreach (var item in items)
            {
                // New items follow the same substitution: a bridge's first input takes the
                // bridge's alias.
                EItem itemtoadd = item;
                if (item.Tag is EVirtualItem)
                {
                    itemtoadd = (item.Tag as EVirtualItem).InputItems[0] as EItem;
                    itemtoadd.Alias = item.Alias;
                }

                // Added only when no listed resource has that alias. The list holds the item
                // itself, so the alias SetAlias gives it next still shows in the header.
                if (!alreadyAddedResources.Exists(e => (e.Alias == itemtoadd.Alias)))
                {
                    alreadyAddedResources.Add(itemtoadd);
                }

                // A bridged item keeps the alias the bridge gave it, which its archive rows carry.
                if (!(item.Tag is EVirtualItem)) SetAlias(itemtoadd);
            }

            // Turns the resources into the computer, server, subscription, branch and item
            // structure; the inputs' own aliases are put back right after it is built.
            List<xmlComputer> ComputerStructure = ResourceTransformations.GetCacheItemsFromResources(alreadyAddedResources);
            foreach (var input in inputaliases) input.Key.Alias = input.Value;

            foreach (var computer in ComputerStructure)
            {
                if (computer.IsNull) continue;

                // The document starts with only the settings, so these look-ups merge computers
                // and servers that repeat in the structure.
                if (!XMLCacheDocument.Root
                        .Elements(xmlComputer.ParameterConstants.Computer)
                        .Attributes(xmlComputer.ParameterConstants.Name)
                        .ToList()
                        .Exists(x => x.Value == computer.Parameters[xmlComputer.ParameterConstants.Name]))
                    XMLCacheDocument.Root.Add(new XElement(xmlComputer.ParameterConstants.Computer,
                                                           new XAttribute(xmlComputer.ParameterConstants.Name,
                                                                          computer.Parameters[
                                                                              xmlComputer.ParameterConstants.Name])));

                Computer = XMLCacheDocument.Root.Elements(xmlComputer.ParameterConstants.Computer)
                                           .FirstOrDefault(
                                               x =>
                                               x.Attributes(xmlComputer.ParameterConstants.Name).FirstOrDefault().Value ==
                                               computer.Parameters[xmlComputer.ParameterConstants.Name]);

                foreach (var server in computer.Servers)
                {
                    // Check if the subscriptions and virtual subscriptions already exist
                    // This allows for updating the header file with any additional items added.
                    // Also allows for adding items if items were already written to a header file
                    // But never added when the server was made.  Will need to recreate servers
                    // Not uncommon for people though, thinking that they are concatenating the file.
                    if (!Computer.Elements(xmlServer.ParameterConstants.Server)
                                 .GetServeridentifiers()
                                 .ToList()
                                 .Exists(x => (x.ToLower() == server.GetIdentifier.ToLower())))
                    {
                        // Only for a server not yet in the document: each cached bridge whose
                        // input belongs to that server adds the input's subscription to the
                        // server's structure before its element is made.
                        foreach (var itemstocreatewatchdogsfor in AlreadyCached.Where(
                            b => (b.InputItems.First() as EItem).Server.GetIdentifier() == server.GetIdentifier))
                        {
                            ResourceTransformations.AddSubscriptions(server,
                                                                     itemstocreatewatchdogsfor.InputItems.First() as EItem);
                        }

                        // The server element is made from the structure, including any
                        // subscriptions just added, and placed under the computer.
                        var servertowritex = CacheFileManager.CreateXmlElementServer(server, false);
                        Computer.Add(servertowritex);
                    }

                    // Found again by identifier, ignoring case, whether it was just added or
                    // already present.
                    Server = Computer.Elements(xmlServer.ParameterConstants.Server).FirstOrDefault(
                        x => x.GetServeridentifier().ToLower() == server.GetIdentifier.ToLower());

                    foreach (var _sub in server.Subscriptions)
                    {
                        XElement sub = null;
                        // A subscription is written only when the server element has none by that
                        // name; its items go with it, each with its parameters as attributes and
                        // its watchdog as a child element.
                        sub = Server.Elements(xmlSubscription.ParameterConstants.Subscription).FirstOrDefault(
                            x => x.Attribute(xmlSubscription.ParameterConstants.Name).Value ==
                                _sub.Parameters[xmlSubscription.ParameterConstants.Name]);

                        if (sub == null)
                        {
                            sub = new XElement(xmlSubscription.ParameterConstants.Subscription);
                            foreach (var parameter in _sub.Parameters)
                                sub.Add(new XAttribute(parameter.Key, parameter.Value));

                            Server.Add(sub);

                            foreach (var item in _sub.Items)
                            {
                                var temp =
                                    sub.Elements(xmlItem.ParameterConstants.Item).FirstOrDefault(
                                        x => x.Attribute(xmlItem.ParameterConstants.ID).Value ==
                                            item.Parameters[xmlItem.ParameterConstants.ID]);
                                if (temp == null)
                                {
                                    var temp2 = new XElement(xmlItem.ParameterConstants.Item);
                                    foreach (var parameter in item.Parameters)
                                        temp2.Add(new XAttribute(parameter.Key, parameter.Value));
                                    if (!string.IsNullOrEmpty(item.Watchdog))
                                    {
                                        temp2.Add(XElement.Parse(item.Watchdog));
                                    }

                                    sub.Add(temp2);
                                }
                                else
                                {
                                    // An item already present keeps its element: its attributes
                                    // are overwritten, and its watchdog is replaced, or removed
                                    // when the item has none.
                                    foreach (var parameter in item.Parameters)
                                        temp.SetAttributeValue(parameter.Key, parameter.Value);

                                    if (!string.IsNullOrEmpty(item.Watchdog))
                                    {
                                        if (temp.Element(xmlItem.ParameterConstants.WatchDog) != null)
                                            temp.Element(xmlItem.ParameterConstants.WatchDog).Remove();

                                        temp.Add(XElement.Parse(item.Watchdog));
                                    }
                                    else if (temp.Element(xmlItem.ParameterConstants.WatchDog) != null)
                                        temp.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                                }
                            }
                        }
                        else
                        {
                            LogTrace.WriteError("16071101 - This should not happen.");
                        }
                    }

                    // Items directly under the server follow the same rule, matched by ID: added
                    // when new, otherwise attributes overwritten and the watchdog replaced or
                    // removed.
                    foreach (var item in server.Items)
                    {
                        var temp =
                            Server.Elements(xmlItem.ParameterConstants.Item).FirstOrDefault(
                                x =>
                                x.Attribute(xmlItem.ParameterConstants.ID).Value ==
                                item.Parameters[xmlItem.ParameterConstants.ID]);
                        if (temp == null)
                        {
                            var temp2 = new XElement(xmlItem.ParameterConstants.Item);
                            foreach (var parameter in item.Parameters)
                                temp2.Add(new XAttribute(parameter.Key, parameter.Value));
                            if (!string.IsNullOrEmpty(item.Watchdog))
                            {
                                temp2.Add(XElement.Parse(item.Watchdog));
                            }

                            Server.Add(temp2);
                        }
                        else
                        {
                            foreach (var parameter in item.Parameters)
                                temp.SetAttributeValue(parameter.Key, parameter.Value);

                            if (!string.IsNullOrEmpty(item.Watchdog))
                            {
                                if (temp.Element(xmlItem.ParameterConstants.WatchDog) != null)
                                    temp.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                                temp.Add(XElement.Parse(item.Watchdog));
                            }
                            else if (temp.Element(xmlItem.ParameterConstants.WatchDog) != null)
                                temp.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                        }
                    }

                    // Branches are matched by ID; a new one gets its parameters as attributes, and
                    // AddAllBranches then fills either the new or the found element from the
                    // structure.
                    foreach (var branch in server.Branches)
                    {
                        XElement branchtoadd = null;
                        if (!Server.Elements(xmlBranch.ParameterConstants.Branch)
                                   .Attributes(xmlBranch.ParameterConstants.ID)
                                   .ToList()
                                   .Exists(
                                       x => x.Value == branch.Parameters[xmlBranch.ParameterConstants.ID]))
                        {
                            branchtoadd = new XElement(xmlBranch.ParameterConstants.Branch);
                            foreach (var parameter in branch.Parameters)
                                branchtoadd.Add(new XAttribute(parameter.Key, parameter.Value));
                            Server.Add(branchtoadd);
                        }
                        else
                            branchtoadd = Server.Elements(xmlBranch.ParameterConstants.Branch)
                                                .First(x => x.Attribute(xmlBranch.ParameterConstants.ID).Value ==
                                                            branch.Parameters[
                                                                xmlBranch.ParameterConstants.ID]);

                        CacheFileManager.AddAllBranches(branchtoadd, branch);
                    }
                }
            }

            // The rows carry each item's quality as its archive item gives it (GetQuality): a UA status code where the
            // item uses status codes, else a classic quality. The header says which, so that playback reads them so.
            foreach (EItem item in EnumerateResources().OfType<EItem>().Concat(items))
                foreach (XElement listed in XMLCacheDocument.Descendants(xmlItem.ParameterConstants.Item).Where(x => (string)x.Attribute(xmlItem.ParameterConstants.Alias) == item.Alias))
                    listed.SetAttributeValue(xmlItem.ParameterConstants.UseStatusCode, item.Properties.UseStatusCode);

            // An item that no source subscription lists (an archive's own item, a bridge whose source has none) sits
            // only under its server or branch: it is listed as well under the archive's subscription that records it,
            // with the alias its rows carry, as AddSubscriptions lists the others, since playback reads subscriptions.
            foreach (EItem item in items.Where(i => i.Subscription != null))
            {
                // Items that are already under a subscription somewhere in the document, or not in
                // the document at all, are skipped.
                string alias = item.Alias;
                List<XElement> listed = XMLCacheDocument.Descendants(xmlItem.ParameterConstants.Item)
                    .Where(x => (string)x.Attribute(xmlItem.ParameterConstants.Alias) == alias).ToList();
                if (listed.Count == 0 || listed.Any(x => x.Parent.Name == xmlSubscription.ParameterConstants.Subscription)) continue;
                // The server element above the first listed copy owns the subscription. An
                // existing one is matched by the subscription's alias; otherwise a new element is
                // made from the subscription's type name, name, alias and rate.
                XElement owner = listed[0].Ancestors(xmlServer.ParameterConstants.Server).First();
                XElement sub = owner.Elements(xmlSubscription.ParameterConstants.Subscription)
                    .FirstOrDefault(x => (string)x.Attribute(xmlSubscription.ParameterConstants.Alias) == item.Subscription.Alias);
                if (sub == null)
                    owner.Add(sub = new XElement(xmlSubscription.ParameterConstants.Subscription,
                        new XAttribute(xmlSubscription.ParameterConstants.Type, item.Subscription.GetType().Name),
                        new XAttribute(xmlSubscription.ParameterConstants.Name, item.Subscription.Name),
                        new XAttribute(xmlSubscription.ParameterConstants.Alias, item.Subscription.Alias),
                        new XAttribute(xmlSubscription.ParameterConstants.UpdateRate, item.Subscription.UpdateRate)));
                // A copy of the listed element is added, so the item stays under its server or
                // branch as well.
                sub.Add(new XElement(listed[0]));
            }

            try
            {
                // A failure here leaves the empty string, and CreateHeaderFile writes that as the
                // header.
                returns = XMLCacheDocument.ToString();
            }
            catch (Exception exception)
            {
            }

            return returns;
        }

        /// <summary>
        /// Sets the item alias according to the settings of the item names.
        /// </summary>
        /// <param name="item"></param>
        private bool SetAlias(EItem item)
        {
            // Matches any run of six digits anywhere in the alias, so both "000012" and
            // "Line1234567" are kept.
            Regex oRegex = new Regex(@"\d{6}");
            switch (Settings.NameFormat)
            {
                case ItemNameFormat.Integer:
                    #region Integer

                    // A null or non-matching alias gets the next counter value padded to six
                    // digits: count 7 gives "000008". The counter is the one CreateXMLHeaderText
                    // raised to the archive's largest alias.
                    if (item.Alias == null)
                    {
                        m_ItemAliasCount++;
                        item.Alias = m_ItemAliasCount.ToString("D6");
                    }
                    else if (!oRegex.IsMatch(item.Alias))
                    {
                        m_ItemAliasCount++;
                        item.Alias = m_ItemAliasCount.ToString("D6");
                    }

                    #endregion Integer

                    break;
                case ItemNameFormat.Userfriendly:
                    #region Friendly name

                    // Friendly and browse-path names replace whatever alias the item had.
                    item.Alias = item.UserFriendlyName;

                    #endregion
                    break;
                case ItemNameFormat.BrowsePath:
                    #region Browse path

                    item.Alias = item.BrowsePath;

                    #endregion
                    break;
            }

            // Every path returns true; a format not listed leaves the alias unchanged.
            return true;
        }

        /// <summary>
        /// Creates the Expert CSV Files folder where archives are stored.
        /// </summary>
        private void CreateArchiveFolder()
        {
            // Creates the base folder under the executable's directory and then one named after
            // the server, each only when it is missing.
            string executableDirectory = DataPool.ExcecutableDirectory;
            string folderPath = Path.Combine(executableDirectory,
                                             "Expert CSV Files");

            //Create the Archive folder if it does not exist.
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);

            folderPath = Path.Combine(executableDirectory,
                                      "Expert CSV Files\\" + UserFriendlyName);

            //Create the Archive folder if it does not exist.
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
        }

        /// <summary>
        /// Creates the oea file with the header information.
        /// </summary>
        /// <param name="items">The items to create the header for.</param>
        private void CreateHeaderFile(List<EItem> items)
        {
            // Built outside the try, so an error while building the text reaches the caller, while
            // errors writing the file are only logged.
            string filetext = CreateXMLHeaderText(items);
            try
            {
                // The header is the archive's path with ".oea" added, where LoadCacheFile and the
                // archive's readers (playback, 023's saved archive) look for it.
                string fileLocation = Settings.FilePath.Contains(".oea") ? Settings.FilePath : Settings.FilePath + ".oea";

                //Create the Server Specific folder if it does not exist.
                Directory.CreateDirectory(Path.GetDirectoryName(fileLocation));
                //Write the text to the file.
                File.WriteAllText(fileLocation, filetext);
            }
            catch (Exception e)
            {
                LogTrace.WriteError(
                    "17061501 - OPC Expert failed saving the archive file \"" + UserFriendlyName +
                    "\".  Error is: " + Environment.NewLine + e.ToString());
            }
        }

        /// <summary>
        /// Starts the timer for creating a new archive based off of time
        /// </summary>
        public void StartDayTimer()
        {
            //Only used for the time limited archive type.
            if (Settings.FileChoice == FileChoices.CreateNewTimeLimit)
            {
                // Only the time-limit choice starts the timer. It fires once after a minute, and
                // MinuteTimer re-arms it each time.
                bMinuteTimerEnabled = true;

                // One minute, 60000 ms, also used by MinuteTimer as the period it keeps.
                iDaytimeinMilliseconds = (int) new TimeSpan(0, 0, 1, 0).TotalMilliseconds;

                // A period of -1 makes the timer fire only once per arming; the server itself is
                // passed as the state.
                _FileNameTimer = new Timer(MinuteTimer, this, iDaytimeinMilliseconds, -1);
            }
        }

        /// <summary>
        /// Stops the Time Archive timer
        /// </summary>
        public void StopDayTimer()
        {
            // Clearing the flag makes the next tick return before re-arming, so the timer stops
            // firing after that tick.
            bMinuteTimerEnabled = false;
        }

        /// <summary>
        /// Called when connecting to the csv is done.
        /// </summary>
        private void DoneConnect()
        {
            // Queues and sends the connected message before the state changes.
            ResourceInfo resource = new ResourceInfo(UserFriendlyName, "N/A");
            resource.Source = this.GetType().Name;
            resource.Description = "Connected to " + UserFriendlyName + " database";
            resource.ErrorCode = 2264924160u;
            resource.MessageLevel = Resources.ResourceInfo.Level.Information;
            ResourceInfo.EnqueueIfUnique(resource);

            SendMessage();

            BState = BaseState.None;

            // Monitoring starts here only when AutoMonitorServer is set.
            if (AutoMonitorServer)
                StartMonitoring();

            // The state comes from the settings, and it decides whether WriteItemsUpdate accepts
            // batches, which it refuses while Reconnecting or Disconnected.
            State = Settings.StartState;
            Connected = true;

            foreach (var s in Subscriptions.Values)
            {
                // Every subscribed item is set Asynchronous with good quality, and each bridge
                // checks its status again.
                foreach (var item in s.Items)
                {
                    if (item.State != EItem.ItemState.Asynchronous)
                        item.State = EItem.ItemState.Asynchronous;
                    item.Properties.SetQuality((uint)Opc.Da.Quality.Good.QualityBits);
                    (item.Tag as EVirtualItem)?.CheckStatus();
                }
            }

            FinishedResubscribing = true;
            // Items queued while connecting (as the DataTransferEngine queues them) are subscribed now.
            if (RunStartSequence) InitiateStartSequence();
            LogTrace.WriteError("The CSV Server is done connecting.");
        }

        /// <summary>
        /// Called on a 1 minute timer to determine if the CSV file should be changed.
        /// </summary>
        /// <param name="oResource"></param>
        private void MinuteTimer(object oResource)
        {
            // A stopped timer returns here without re-arming.
            if (!bMinuteTimerEnabled)
                return;

            DateTime Stop = DateTime.Now;
            bool bFileChange = false;

            // The settings count days from 1 for Sunday, so iStartDay 1 becomes 0, Sunday's
            // DayOfWeek; monthly mode compares the same number with the day of the month.
            int iLookingFor = Settings.iStartDay - 1; //Sundays have dayofweek of 0

            int iDayOfWeek = 0;

            // Minute switches on every tick, hour when the minute equals iMinute, day when both
            // hour and minute match, and week when the weekday matches as well.
            switch (Settings.shourdayweekmonth.ToLower())
            {
                case "minute":
                    bFileChange = true;
                    break;
                case "hour":
                    if (DateTime.Now.Minute == Settings.iMinute)
                        bFileChange = true;
                    break;
                case "day":
                    if (DateTime.Now.Hour == Settings.iHour && DateTime.Now.Minute == Settings.iMinute)
                        bFileChange = true;
                    break;

                case "week":
                    iDayOfWeek = (int) DateTime.Now.DayOfWeek;
                    if (iLookingFor == iDayOfWeek)
                    {
                        if (DateTime.Now.Hour == Settings.iHour && DateTime.Now.Minute == Settings.iMinute)
                            bFileChange = true;
                    } // Done if Day of Week

                    break;
                case "monthly":
                    {
                        // A day number past today's matches only on the month's last day: looking
                        // for 30 in a 28-day month switches on the 28th at iHour and iMinute. A
                        // number below today's doesn't match that day.
                        iDayOfWeek = DateTime.Now.Day; // Doesn't matter day of the month
                        int _iDaysInMonth = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);
                        bool bDayMatches = false;

                        if (iLookingFor == iDayOfWeek)
                            bDayMatches = true;
                        else if (iLookingFor > iDayOfWeek)
                            bDayMatches = iDayOfWeek == _iDaysInMonth;

                        if (bDayMatches)
                        {
                            if (DateTime.Now.Hour == Settings.iHour && DateTime.Now.Minute == Settings.iMinute)
                                bFileChange = true;
                        }
                        break;
                    } // End of Monthly
            } //End of switchs

            // NewFile runs on the timer's thread-pool thread and takes the writer lock itself.
            if (bFileChange) NewFile();

            //Find out how long it took, so we can make the next archive even.
            TimeSpan d = DateTime.Now - Stop;
            // Subtracts the time spent from the minute; a d1 below zero is raised by whole minutes
            // until it isn't. Spending 70000 ms gives -10000, then 50000 ms until the next tick.
            int d1 = (int) (iDaytimeinMilliseconds - d.TotalMilliseconds);
            if (d1 < 0)
            {
                LogTrace.WriteError(
                    "17062901 - The time it took to create the new file took longer than it should.");
            }

            //round to nearest minute to start the timer.
            bool Endloop = false;
            do
            {
                if (d1 < 0)
                {
                    Endloop = true;
                    d1 += iDaytimeinMilliseconds;
                }
                else
                    Endloop = false;
            } while (Endloop);
            // Re-armed once more; the null check covers a timer that was never made.
            _FileNameTimer?.Change(d1, -1);
        }

        /// <summary>
        /// Creates a new csv file if this server wants to.
        /// </summary>
        /// <returns>True if it created the new file.</returns>
        private bool NewFile()
        {
            // The old writer is closed and the new one opened under the lock, so no batch lands in
            // a closed writer or the wrong file.
            lock (CSVWriteDocumentLock)
            {
                try
                {
                    CSVWriteDocument?.Close();

                    if (CSVWriteDocument != null)
                        LogTrace.WriteInfo("19091901 - Closed the connection to " +
                                           ((FileStream) CSVWriteDocument.BaseStream).Name);
                    else
                        LogTrace.WriteInfo("19091901.1 - CSVDocument is null");
                }
                catch (Exception x)
                {
                    LogTrace.WriteError(
                        "19091902 - There was an error trying to close the file. Exception: " + x.Message);
                }

                string filename = "";
                try
                {
                    // At the licence limit the server turns Reconnecting and returns with the old
                    // writer already closed; WriteItemsUpdate refuses batches in that state.
                    filename = m_filemanager.AddNewFile();
                }
                catch (ExpertException x)
                {
                    if (x.InnerHResult == ExpertException.LICENSE_ERROR_TO_MANY_READ_SERIES)
                    {
                        if (State != ServerState.Reconnecting)
                            State = ServerState.Reconnecting;
                        return false;
                    }
                }

                m_filemanager.CheckForNextFile();

                // Sometimes we will get an exception when there is an issue with the file.  If that happens it is likely
                // The user will want to begin a fresh archive without many values in it, so we want to still be able to 
                // create new archive files.
                CSVWriteDocument = new StreamWriter(filename, true);
            }

            // Outside the lock, each subscription's current values are written as one batch, so
            // the new file starts with a full picture; WriteItemsUpdate takes the lock again for
            // each batch.
            foreach (var s in Subscriptions.Values)
            {
                List<ItemContainer> refreshvalues = new List<ItemContainer>();
                foreach (EItem item in s.Items)
                {
                    refreshvalues.Add(new ItemContainer(item, item.Properties.Value, item.Properties.GetQuality(),
                                                        item.Properties.SourceTimestamp));
                }

                WriteItemsUpdate(refreshvalues);
            }

            return true;
        }

        /// <summary>
        /// The thread that checks for new values. Not currently used.
        /// </summary>
        private void Monitor()
        {
        }

        /// <summary>
        /// Gets the time in UTC
        /// </summary>
        /// <param name="Settings">The CSV Settings of the time precision.</param>
        /// <param name="time">The time to convert.</param>
        /// <returns>Time in UTC</returns>
        private static string GetUTCTime(CSVSettings Settings, DateTime time)
        {
            // Converted with the machine's current time zone and formatted without any zone
            // marker, so readers need the settings to know which time a row holds.
            var utctime = TimeZone.CurrentTimeZone.ToUniversalTime(time);
            string ftime;
            switch (Settings.ItemTime)
            {
                // Milliseconds gives three fraction digits, Microseconds six and Nanoseconds
                // seven, the finest a DateTime holds; any other choice gives whole seconds.
                case TimeChoice.Milliseconds:
                    //Print seconds at .123 level
                    ftime = utctime.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    break;
                case TimeChoice.Microseconds:
                    //Print microseconds at .123456 level
                    ftime = utctime.ToString("yyyy-MM-ddTHH:mm:ss.ffffff");
                    break;
                case TimeChoice.Nanoseconds:
                    //Print Ticks at .1234567 level.
                    ftime = utctime.ToString("yyyy-MM-ddTHH:mm:ss.fffffff");
                    break;
                default:
                    ftime = utctime.ToString("yyyy-MM-ddTHH:mm:ss");
                    break;
            }

            return ftime;
        }
        /// <summary>
        /// Gets the passed time into Local time or UTC.
        /// </summary>
        /// <param name="Settings">The csv settings with preferences.</param>
        /// <param name="time">The time to convert.</param>
        /// <returns></returns>
        protected static string GetItemTime(CSVSettings Settings, DateTime time)
        {
            // Local output formats the given time as it is, with the same precision choices;
            // otherwise GetUTCTime converts first.
            if (Settings.ItemTimeLocal)
            {
                string ftime;
                switch (Settings.ItemTime)
                {
                    case TimeChoice.Milliseconds:
                        //Print seconds at .123 level
                        ftime = time.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                        break;
                    case TimeChoice.Microseconds:
                        //Print microseconds at .123456 level
                        ftime = time.ToString("yyyy-MM-ddTHH:mm:ss.ffffff");
                        break;
                    case TimeChoice.Nanoseconds:
                        //Print Ticks at .1234567 level.
                        ftime = time.ToString("yyyy-MM-ddTHH:mm:ss.fffffff");
                        break;
                    default:
                        ftime = time.ToString("yyyy-MM-ddTHH:mm:ss");
                        break;
                }

                return ftime;
            }
            else
                return GetUTCTime(Settings, time);

        }

        /// <inheritdoc />
        public virtual bool WriteItemsUpdate(List<ItemContainer> ItemValues)
        { 
            // Batches are dropped with false while reconnecting or disconnected; this is how a
            // licence stop or a failed write halts recording until the state changes.
            if (State == ServerState.Reconnecting || State == ServerState.Disconnected) return false;

            // The thread's culture is saved here and restored after the write, so forcing en-US
            // for the numbers doesn't stay on the caller's thread.
            var system_cultures = Thread.CurrentThread.CurrentCulture;
            // Locking prevents new files from being created to add values to the new files.
            // Locking also prevents write items from writing to the wrong file during the create a file process.
            lock (CSVWriteDocumentLock)
            {
                // Forcing english from Germany was giving us Doubles with ','  we don't want that
                try
                {
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                }
                catch
                {
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                }

                // Get the things we want to save to the csv file in a line.
                List<CSVItem> liststosavecsv = new List<CSVItem>();

                // Sometimes we want to print out the entire subscription, even if we don't have an update _on_ the entire subscription.
                // We won't have a value returned to us, so we need to get a good value before writing it.
                List<ItemContainer> itemstogetGoodValue = new List<ItemContainer>();

                // Determine how to print out the values -- Sub refresh, Or Original values determined by client refresh rate.
                if (Settings.bPollValues)
                {
                    // Poll mode writes whole subscriptions: every distinct VirtualSubscription of
                    // the updated items, then each of its bridges whose destination is in this
                    // archive, with value, source time and quality copied from the first input.
                    // Updates for other item types are skipped, and each CSV update's item must
                    // carry a bridge.
                    List<VirtualSubscription> ItemsToWrite = new List<VirtualSubscription>();

                    foreach (var update in ItemValues)
                    {
                        if (!(update.Item is CSVItem))
                        {
                            continue;
                        }

                        var subscription = (update.Item.Tag as EVirtualItem).Subscription as VirtualSubscription;

                        // I know this is slow, but it does not happen frequently.
                        // Maybe a HashSet is needed in the future.
                        if (!ItemsToWrite.Contains(subscription))
                            ItemsToWrite.Add(subscription);
                    }

                    // This bool shows if we have added items in the subscription that we don't have a value of in the update.
                    bool typechangenecessary = false;

                    // Well we have to go get the status of the subscriptions in their entirety.
                    foreach (var Subscription in ItemsToWrite)
                    {
                        foreach (EVirtualItem item in Subscription.Items)
                        {
                            if (item.DestinationItem.Server == this)
                            {
                                CSVItem theitemtodoparse = item.DestinationItem as CSVItem;
                                theitemtodoparse.Properties.Value = (item.InputItems[0] as EItem).Properties.Value;
                                theitemtodoparse.Properties.SourceTimestamp = (item.InputItems[0] as EItem).Properties.SourceTimestamp;
                                theitemtodoparse.Properties.SetQuality((item.InputItems[0] as EItem).Properties.GetQuality());
                                liststosavecsv.Add(theitemtodoparse);
                            }
                        }
                    }
                }
                else
                {
                    foreach (var update in ItemValues)
                    {
                        if (!(update.Item is CSVItem))
                        {
                            continue;
                        }

                        if (update.Value is List<ItemVQT> values)
                        {
                            foreach (ItemVQT NewItemVqt in values)
                            {
                                var TempEitem = update.Item as CSVItem;
                                TempEitem.Properties.Value = (object)NewItemVqt.Value;
                                TempEitem.Properties.SourceTimestamp = NewItemVqt.SourceTimeStamp;
                                TempEitem.Properties.SetQuality(NewItemVqt.StatusCode);
                                liststosavecsv.Add(TempEitem);
                            }

                        }
                        else // It's just a regular value only from a device.  Or an event.
                        {
                            // A plain update copies its value, source time and status onto the
                            // item, which is then listed for writing; updates for other item types
                            // are skipped.
                            CSVItem TempEitem = update.Item as CSVItem;
                            TempEitem.Properties.Value = update.Value;
                            TempEitem.Properties.SourceTimestamp = update.SourceTimeStamp;
                            TempEitem.Properties.SetQuality(update.StatusCode);
                            liststosavecsv.Add(TempEitem);
                        }
                    }
                }

                try
                {
                    // We need to make sure that we are not over the limit size (if set)
                        // before we write to the file, since it seems to save the values until we close for a little bit.
                    switch (Settings.FileChoice)
                    {
                        #region CreateNewSizeLimit

                        case FileChoices.OverwriteFile:
                            break;
                        case FileChoices.CreateNewSizeLimit:
                        case FileChoices.UseItemFileSearching:
                            lock (CSVWriteDocumentLock) 
                            {
                                #region Size limit and use YYMMDD

                                // This works to determine if we have reached our size limit.
                                // This did not use to work because the csv files would save after awhile, and it 
                                // was thinking there was more room, and wouldn't create a new file.
                                // We have to make sure everything is flushed to the file before we check the length.
                                try
                                {
                                    bool bCreateNewFile = false;
                                    // Flushed first so the length counts buffered rows. The file
                                    // changes once it has reached iSizeLimit megabytes: 5 gives 5
                                    // × 1048576 = 5242880 bytes, and a file of that size or more
                                    // is replaced before this batch is written.
                                    CSVWriteDocument.Flush();
                                    var legth = (int) CSVWriteDocument.BaseStream.Length;
                                    if (legth >= (Settings.iSizeLimit * (1048576)))
                                    {
                                        bCreateNewFile = true;
                                    }

                                    if (bCreateNewFile)
                                    {
                                        string newfile = "";
                                        try
                                        {
                                            newfile = m_filemanager.AddNewFile();
                                        }
                                        catch (ExpertException x)
                                        {
                                            // 2264924179 is LICENSE_ERROR_TO_MANY_READ_SERIES
                                            if (x.InnerHResult == ExpertException.LICENSE_ERROR_TO_MANY_READ_SERIES)
                                            {
                                                if (State != ServerState.Reconnecting)
                                                    State = ServerState.Reconnecting;
                                                return false;
                                            }
                                        }

                                        m_filemanager.CheckForNextFile();

                                        LogTrace.WriteError("18060103 - Closing the file: " +
                                                            ((FileStream) CSVWriteDocument.BaseStream).Name);

                                        CSVWriteDocument?.Close();
                                        CSVWriteDocument =
                                            new StreamWriter(newfile, true);
                                    }

                                    // Custom rows are the write time followed by each value in
                                    // list order, strings in double quotes, matching the column
                                    // line AddItemsToHeader wrote.
                                    if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.Custom)
                                    {
                                        string line = GetItemTime(Settings, DateTime.Now) + ",";
                                        foreach (var temp in liststosavecsv)
                                        {
                                            string tempstring = temp.Properties.GetValueAsString();
                                            if (temp.Properties.DataType == typeof(string))
                                            {
                                                tempstring = "\"" + tempstring + "\"";
                                            }

                                            line += tempstring + ",";
                                        }

                                        line = line.Remove(line.Length - 1, 1);
                                        CSVWriteDocument.WriteLine(line);
                                    }
                                    else
                                    {
                                        // We need to make sure we have a first item that is an item.
                                        // Sometimes we get the first item as an eventnotification.
                                        CSVWriteDocument.WriteLine("*," + liststosavecsv[0].Subscription.Alias +
                                                                   "," +
                                                                   "," + GetItemTime(Settings, DateTime.Now) + "," + ++m_messageid);
                                        // Other layouts start with a marker row: "*", the first
                                        // item's subscription alias, an empty field, the write
                                        // time and a MessageID. Each item then gets its own row
                                        // with the next MessageID, so from 42 two items write 43
                                        // for the marker and 44 and 45 for their rows.
                                        foreach (var citem in liststosavecsv)
                                        {
                                            // Alarm events write time, severity, source,
                                            // condition, message, acknowledgement and MessageID;
                                            // the AE layout leaves out the item name, which the
                                            // others put first.
                                            if (citem.Properties.Value is EventNotification)
                                            {
                                                var evnotification = citem.Properties.Value as EventNotification;
                                                if (Settings.HeaderFormat.Format ==
                                                    FileManager.HeaderFormats.HeaderFormat.OneFilePerItemAE)
                                                    // If It's a special AE value (typeTest.l3b) we will print out another AE format.
                                                {
                                                    CSVWriteDocument.WriteLine(
                                                        GetItemTime(Settings, evnotification.Time) + "," +
                                                        evnotification.Severity + 
                                                        "," +
                                                        evnotification.SourceID + "," + evnotification.ConditionName +
                                                        "," +
                                                        evnotification.Message + "," + evnotification.AckRequired + "," + ++m_messageid);
                                                }
                                                else
                                                {
                                                    CSVWriteDocument.WriteLine(citem.UserFriendlyName + "," +
                                                                               GetItemTime(Settings,
                                                                                           evnotification.Time) +
                                                                               "," +
                                                                               evnotification.Severity + "," +
                                                                               evnotification.SourceID + "," +
                                                                               evnotification.ConditionName + "," +
                                                                               evnotification.Message + "," +
                                                                               evnotification.AckRequired + "," + ++m_messageid);
                                                }
                                            }
                                            else
                                            {
                                                string tempstring = citem.Properties.GetValueAsString();
                                                if (citem.Properties.DataType == typeof(string))
                                                {
                                                    tempstring = "\"" + tempstring + "\"";
                                                }

                                                // Values write value, quality, source time and
                                                // MessageID; the one-file-per-item layout leaves out
                                                // the alias, which every other layout puts first.
                                                // String values are quoted.
                                                if (Settings.HeaderFormat.Format ==
                                                    FileManager.HeaderFormats.HeaderFormat.OneFilePerItem)
                                                {
                                                    CSVWriteDocument.WriteLine(tempstring + "," +
                                                                               citem.Properties.GetQuality() +
                                                                               "," +
                                                                               GetItemTime(Settings, citem.Properties.SourceTimestamp) + "," + ++m_messageid);
                                                }
                                                else
                                                {
                                                    CSVWriteDocument.WriteLine(citem.Alias + "," +
                                                                               tempstring + "," +
                                                                               citem.Properties.GetQuality() +
                                                                               "," +
                                                                               GetItemTime(Settings, citem.Properties.SourceTimestamp) + "," + ++m_messageid);
                                                }
                                            }
                                        }
                                    }

                                    // Flushed after every batch, so the rows reach the file and
                                    // the next size check sees them.
                                    CSVWriteDocument.Flush();
                                }
                                catch (Exception e)
                                {
                                    // A failed write marks the listed items Fail and rethrows to
                                    // the outer handler, which also sets their quality and turns
                                    // the server Reconnecting.
                                    foreach (var TempCsv in liststosavecsv)
                                    {
                                        if (TempCsv.State != EItem.ItemState.Fail)
                                            TempCsv.State = EItem.ItemState.Fail;
                                    }

                                    LogTrace.WriteError(
                                        "15012301 - There was an error trying to write to a csv file. Exception: " +
                                        e.Message);
                                    throw e;
                                }

                                #endregion Size limit and use YYMMDD
                            }
                            break;
                        #endregion CreateNewSizeLimit

                        #region CreateNewEveryTime
                        // Every batch gets a new file: a file is added, and the writer is closed
                        // and reopened on it before the rows go in.
                        case FileChoices.CreateNewEveryTime:
                            lock (CSVWriteDocumentLock)
                            {
                                #region create new file every minute
                                // Please don't tell me this is the only way to do it...
                                // I'd love to hear suggestions
                                // Answer: it's not, but I already fixed this and am afraid to break it
                                // by changing it again...
                                try
                                {
                                    string newfile = "";
                                    try
                                    {
                                        newfile = m_filemanager.AddNewFile();
                                    }
                                    catch (ExpertException x)
                                    {
                                        if (x.InnerHResult ==
                                            ExpertException.LICENSE_ERROR_TO_MANY_READ_SERIES)
                                        {
                                            if (State != ServerState.Reconnecting)
                                                State = ServerState.Reconnecting;
                                            return false;
                                        }
                                    }

                                    m_filemanager.CheckForNextFile();

                                    CSVWriteDocument?.Close();
                                    CSVWriteDocument = new StreamWriter(newfile, true);

                                    if (!File.Exists(newfile))
                                    {
                                        throw new FileNotFoundException("The csv file has been deleted");
                                    }

                                    if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.Custom)
                                    {
                                        string line = GetItemTime(Settings, DateTime.Now) + ",";
                                        foreach (var temp in liststosavecsv)
                                        {
                                            string tempstring = temp.Properties.GetValueAsString();
                                            if (temp.Properties.DataType == typeof(string))
                                            {
                                                tempstring = "\"" + tempstring + "\"";
                                            }

                                            line += tempstring + ",";
                                        }

                                        line = line.Remove(line.Length - 1, 1);
                                        CSVWriteDocument.WriteLine(line);
                                    }
                                    else
                                    {
                                        // We need to make sure we have a first item that is an item.
                                        // Sometimes we get the first item as an eventnotification.
                                        CSVWriteDocument.WriteLine("*, " + liststosavecsv[0].Subscription.Alias + ",," +
                                                                   GetItemTime(Settings, DateTime.Now) + "," + ++m_messageid);
                                        // Same row layouts and MessageID numbering as the
                                        // size-limit case.
                                        foreach (var citem in liststosavecsv)
                                        {
                                            if (citem.Properties.Value is EventNotification)
                                            {
                                                var evnotification = citem.Properties.Value as EventNotification;
                                                if (Settings.HeaderFormat.Format ==
                                                    FileManager.HeaderFormats.HeaderFormat.OneFilePerItemAE)
                                                    // If It's a special AE value (typeTest.l3b) we will print out another AE format.
                                                {
                                                    CSVWriteDocument.WriteLine(
                                                        GetItemTime(Settings, evnotification.Time) + "," +
                                                        evnotification.Severity + ","
                                                        +
                                                        evnotification.SourceID + "," + evnotification.ConditionName +
                                                        "," +
                                                        evnotification.Message + "," + evnotification.AckRequired + "," + ++m_messageid);
                                                }
                                                else
                                                {
                                                    CSVWriteDocument.WriteLine(citem.UserFriendlyName + "," +
                                                                               GetItemTime(Settings,
                                                                                           evnotification.Time) +
                                                                               "," +
                                                                               evnotification.Severity + "," +
                                                                               evnotification.SourceID + "," +
                                                                               evnotification.ConditionName + "," +
                                                                               evnotification.Message + "," +
                                                                               evnotification.AckRequired + "," + ++m_messageid);
                                                }
                                            }
                                            else
                                            {
                                                string tempstring = citem.Properties.GetValueAsString();
                                                if (citem.Properties.DataType == typeof(string))
                                                {
                                                    tempstring = "\"" + tempstring + "\"";
                                                }

                                                if (Settings.HeaderFormat.Format ==
                                                    FileManager.HeaderFormats.HeaderFormat.OneFilePerItem)
                                                {
                                                    CSVWriteDocument.WriteLine(tempstring + "," +
                                                                               citem.Properties.GetQuality() +
                                                                               "," +
                                                                               GetItemTime(Settings, citem.Properties.SourceTimestamp) + "," + ++m_messageid);
                                                }
                                                else
                                                {
                                                    CSVWriteDocument.WriteLine(citem.Alias + "," +
                                                                               tempstring + "," +
                                                                               citem.Properties.GetQuality() +
                                                                               "," +
                                                                               GetItemTime(Settings, citem.Properties.SourceTimestamp) + "," + ++m_messageid);
                                                }
                                            }
                                        }
                                    }

                                    CSVWriteDocument.Flush();
                                }
                                catch (Exception e)
                                {
                                    foreach (var TempCsv in liststosavecsv)
                                    {
                                        if (TempCsv.State != EItem.ItemState.Fail)
                                            TempCsv.State = EItem.ItemState.Fail;
                                    }

                                    LogTrace.WriteError(
                                        "15012301 - There was an error trying to write to a csv file. Exception: " +
                                        e.Message);
                                    throw e;
                                }
                                #endregion create new file every minute
                            }
                            break;
                        #endregion 

                        #region AppendFile or CreatenewTimeLimit

                        // These write to the open file with no switch; time-limit files change in
                        // MinuteTimer through NewFile.
                        case FileChoices.AppendFile:
                        case FileChoices.CreateNewTimeLimit:
                            // For the append file, and create new every time limit we will just write the file.
                            // Any handling of the amount of time will be done somewhere else.
                            lock (CSVWriteDocumentLock)
                            {
                                #region create new file every day or week or month
                                try
                                {
                                    if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.Custom)
                                    {
                                        string line = GetItemTime(Settings, DateTime.Now) + ",";


                                        foreach (var temp in liststosavecsv)
                                        {
                                            string tempstring = temp.Properties.GetValueAsString();
                                            if (temp.Properties.DataType == typeof(string))
                                            {
                                                tempstring = "\"" + tempstring + "\"";
                                            }

                                            line += tempstring + ",";
                                        }

                                        line = line.Remove(line.Length - 1, 1);
                                        CSVWriteDocument.WriteLine(line);
                                    }
                                    else
                                    {
                                        // We need to make sure we have a first item that is an item.
                                        // Sometimes we get the first item as an eventnotification.
                                        CSVWriteDocument.WriteLine("*, " + liststosavecsv[0].Subscription.Alias + ",," +
                                                                   GetItemTime(Settings, DateTime.Now) + "," + ++m_messageid);
                                        foreach (var citem in liststosavecsv)
                                        {
                                            if (citem.Properties.Value is EventNotification)
                                            {
                                                var evnotification = citem.Properties.Value as EventNotification;
                                                if (Settings.HeaderFormat.Format ==
                                                    FileManager.HeaderFormats.HeaderFormat.OneFilePerItemAE)
                                                    // If It's a special AE value (typeTest.l3b) we will print out another AE format.
                                                {
                                                    CSVWriteDocument.WriteLine(
                                                        GetItemTime(Settings, evnotification.Time) + "," 
                                                        +
                                                        evnotification.Severity + "," +
                                                        evnotification.SourceID + "," + evnotification.ConditionName +
                                                        "," +
                                                        evnotification.Message + "," + evnotification.AckRequired + "," + ++m_messageid);
                                                }
                                                else
                                                {
                                                    CSVWriteDocument.WriteLine(citem.UserFriendlyName + "," +
                                                                               GetItemTime(Settings,
                                                                                           evnotification.Time) +
                                                                               "," +
                                                                               evnotification.Severity + "," +
                                                                               evnotification.SourceID + "," +
                                                                               evnotification.ConditionName + "," +
                                                                               evnotification.Message + "," +
                                                                               evnotification.AckRequired + "," + ++m_messageid);
                                                }
                                            }
                                            else
                                            {
                                                string tempstring = citem.Properties.GetValueAsString();
                                                if (citem.Properties.DataType == typeof(string))
                                                {
                                                    tempstring = "\"" + tempstring + "\"";
                                                }

                                                if (Settings.HeaderFormat.Format ==
                                                    FileManager.HeaderFormats.HeaderFormat.OneFilePerItem)
                                                {
                                                    CSVWriteDocument.WriteLine(tempstring + "," +
                                                                               citem.Properties.GetQuality() +
                                                                               "," +
                                                                               GetItemTime(Settings, citem.Properties.SourceTimestamp) + "," + ++m_messageid);
                                                }
                                                else
                                                {
                                                    CSVWriteDocument.WriteLine(citem.Alias + "," +
                                                                               tempstring + "," +
                                                                               citem.Properties.GetQuality() +
                                                                               "," +
                                                                               GetItemTime(Settings, citem.Properties.SourceTimestamp) + "," + ++m_messageid);
                                                }
                                            }
                                        }
                                    }

                                    CSVWriteDocument.Flush();
                                }
                                catch (Exception e)
                                {
                                    foreach (var TempCsv in liststosavecsv)
                                    {
                                        if (TempCsv.State != EItem.ItemState.Fail)
                                            TempCsv.State = EItem.ItemState.Fail;
                                    }

                                    LogTrace.WriteError(
                                        "15012301 - There was an error trying to write to a csv file. Exception: " +
                                        e.Message);
                                    throw e;
                                }

                                #endregion create new file every day or week or month

                            }
                            break;
                        #endregion
                        // Any other choice throws, and the outer catch handles it like a failed
                        // write.
                        default: throw new NotImplementedException(
                            "17021402 - " + Settings.FileChoice.ToString() +
                            " filechoice has not yet been implemented!" +
                            Environment.StackTrace);
                    }
                }
                catch (Exception e)
                {
                    // Every CSV item in the batch is set Fail with quality 8. A message is then
                    // queued and sent, and the server turns Reconnecting unless it is already
                    // Disconnected, which stops later batches at the top.
                    foreach (var item in ItemValues)
                    {
                        if (!(item.Item is CSVItem))
                        {
                            continue;
                        }

                        CSVItem temp = item.Item as CSVItem;
                        if (temp.State != EItem.ItemState.Fail)
                            temp.State = EItem.ItemState.Fail;
                        if (temp.Properties.GetQuality() != 8u)
                            temp.Properties.SetQuality(8u);
                    }

                    LogTrace.WriteError("17021403 - There was an error trying to write to a csv file. Exception: " +
                                        e.Message);
                    ResourceInfo resource = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                    resource.Source = this.GetType().Name;
                    resource.MessageLevel = Resources.ResourceInfo.Level.Information;
                    resource.ErrorCode = 2264924160u;
                    resource.ComputerName = Computer.UserFriendlyName;
                    resource.Description = " 17021403 - There was an error trying to write to " + UserFriendlyName +
                                           ".csv file. Exception: " + e.Message;
                    resource.Date = DateTime.Now;

                    ResourceInfo.EnqueueIfUnique(resource);

                    SendMessage();

                    if (State != ServerState.Disconnected)
                        State = ServerState.Reconnecting;
                }

                // Restored after a normal write and after a handled failure alike.
                Thread.CurrentThread.CurrentCulture = system_cultures;

                // The listed items are echoed to their subscriptions even after a handled failure,
                // then carrying the Fail state.
                SendLiveUpdates(liststosavecsv);
            }
            return true;
        }

        private void SendLiveUpdates(List<CSVItem> updateditems)
        {
            // Groups by subscription in a HashSet, so an item listed twice is reported once, then
            // raises each subscription's OnDataChange with a null sender. Every listed item needs
            // a subscription for the grouping.
            Dictionary<ISubscription, HashSet<EItem>> Updates = new Dictionary<ISubscription, HashSet<EItem>>();
            foreach (var item in updateditems)
            {
                if (!Updates.ContainsKey(item.Subscription))
                    Updates.Add(item.Subscription, new HashSet<EItem>());

                Updates[item.Subscription].Add(item);
            }

            foreach (var su in Updates)
            {
                (su.Key as CSVSubscription).OnDataChange(null, su.Value.ToList());
            }
        }

        /// <summary>
        /// Loads cache items from the oea file passed.
        /// </summary>
        /// <param name="headerfile">The location of the oea file.</param>
        public static List<xmlComputer> LoadCSVItems(string headerfile)
        {
            #region  Load Cache file
            // The header must exist; a missing one throws here with a message naming the archive
            // header.
            if (!File.Exists(headerfile))
                throw new FileNotFoundException(
                    "Unable to find the Archive Header file.  Cannot open the Archive.");

            string filetoloadfrom = File.ReadAllText(headerfile);

            XDocument XMLCacheDocument = XDocument.Parse(filetoloadfrom);

            List<xmlComputer> items = LoadCacheitems(XMLCacheDocument);
            return items;

            #endregion  Load Cache file
        }

        /// <summary>
        /// Builds one xmlComputer per Computer element under the root, with the servers
        /// ResourceTransformations reads from each Server element; the settings and any other root
        /// children are ignored.
        /// </summary>
        private static List<xmlComputer> LoadCacheitems(XDocument XMLCacheDocument)
        {
            List<xmlComputer> items = new List<xmlComputer>();

            foreach (XElement computer in XMLCacheDocument.Root.Elements(xmlComputer.ParameterConstants.Computer)
                                                          .ToList())
            {
                xmlComputer _computer = new xmlComputer();
                string sname = computer.Attribute(xmlComputer.ParameterConstants.Name).Value;
                if (sname == null) continue;
                _computer.Parameters.Add(xmlComputer.ParameterConstants.Name, sname);

                //Create each server
                foreach (var server in computer.Elements(xmlServer.ParameterConstants.Server).ToList())
                {
                    //Creates all branches underneath this server.
                    xmlServer _server = ResourceTransformations.GetXmlCSVServer(server);
                    _computer.Servers.Add(_server);
                }

                if (sname != null)
                    items.Add(_computer);
            }

            return items;
        }

        /// <summary>
        /// Loads the settings portion of the oea file. Which contains how to store the csv file.
        /// </summary>
        /// <param name="headerfile">Filename/Path of the oea file.</param>
        /// <returns>The csv file settings.</returns>
        public static CSVSettings LoadCSVOptions(string headerfile)
        {
            // The first CSVSettings element anywhere in the header is deserialized; the whole file
            // is read and parsed on each call.
            string filetoloadfrom = File.ReadAllText(headerfile);

            XDocument XMLCacheDocument = XDocument.Parse(filetoloadfrom);

            XElement settings = XMLCacheDocument.Descendants("CSVSettings").FirstOrDefault();

            CSVSettings Settings = new CSVSettings();
            XmlSerializer settingssers = new XmlSerializer(Settings.GetType());

            XmlReader reader = settings.CreateReader();

            Settings = settingssers.Deserialize(reader) as CSVSettings;
            reader.Close();
            return Settings;
        }

        public void ResetFileManager()
        {
            // Needs a file manager, so it works only after a recording Connect.
            m_filemanager.ResetToStart();
        }

        #region IXmlSerializable Members

        /// <summary>
        /// A method that should not be called.
        /// </summary>
        /// <returns>Nothing, will throw exception first</returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads in this CSVFile from xml. Including all of the branches and items that it contains.
        /// </summary>
        /// <param name="reader">The Xml reader to read from.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Reads what WriteXml writes, in the same order: attributes, then CSVSettings, then
            // Branch elements, then Item elements. The Type attribute is read but not applied.
            string stype = reader.GetAttribute("Type");
            string sURL = reader.GetAttribute("URL");
            string sAlias = reader.GetAttribute("Alias");
            Url = sURL;
            Alias = sAlias;
            UserFriendlyName = reader.GetAttribute("Name");
            GuiFriendlyName = reader.GetAttribute("Name");

            Settings = new CSVSettings();
            XmlSerializer settingssers = new XmlSerializer(Settings.GetType());
            // Moves to the CSVSettings child and deserializes it into the new settings object.
            reader.ReadToDescendant(typeof(CSVSettings).Name);
            Settings = settingssers.Deserialize(reader) as CSVSettings;
            reader.ReadStartElement();

            // No element after the settings means no branches or items are read.
            if (!reader.IsStartElement())
                return;

            if (reader.LocalName == "Branch")
            {
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Branch")
                {
                    //Create a branch reference, and read into it's fields.
                    CSVBranch branch = new CSVBranch();
                    branch.ReadXml(reader);

                    Branches.Add(branch.GetIdentifier(), branch);

                    reader.ReadStartElement();
                }
            }

            if (reader.LocalName == "Item")
            {
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Item")
                {
                    //Create an item reference, and read into it's fields.
                    CSVItem item = new CSVItem();
                    item.ReadXml(reader);

                    Items.Add(item.GetItemIdentifier(), item);
                    // Items read here are tied to this server as both server and parent; branches
                    // get no such link here.
                    item.Server = this;
                    item.Parent = this;
                    reader.ReadStartElement();
                }
            }
        }

        /// <summary>
        /// Writes all fields in this item to XML, currently writes branches and items to XML
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // The settings are serialized under their own root element, followed by each branch
            // and then each item with a serializer for its runtime type, the order ReadXml
            // expects.
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("URL", Url);
            writer.WriteAttributeString("Alias", Alias);

            XmlSerializer ser = new XmlSerializer(Settings.GetType());
            ser.Serialize(writer, Settings);

            foreach (var kvp in Branches)
            {
                ser = new XmlSerializer(kvp.Value.GetType());
                ser.Serialize(writer, kvp.Value);
            }

            foreach (var kvp in Items)
            {
                ser = new XmlSerializer(kvp.Value.GetType());
                ser.Serialize(writer, kvp.Value);
            }
        }

        #endregion
        #region IHistorical

        /// <inheritdoc />
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            throw new NotImplementedException();
        }

        ///<inheritdoc />
        public override bool CheckForDisconnection(uint errorcode)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public List<HistoricalValues> HistoryReadProcessed(List<EItem> Items, HistoryReadDetails details)
        {
            // Each read builds a new CSVSimulator over the current settings; processed reads pass
            // true and raw reads pass false, and that flag is the only difference between the two.
            return new CSVSimulator(Settings).HistoryFileRead(Items, details, true);
        }

        /// <inheritdoc />
        public List<HistoricalValues> HistoryReadRaw(List<EItem> Items, HistoryReadDetails details)
        {
            return new CSVSimulator(Settings).HistoryFileRead(Items, details, false);
        }

        #endregion
    }
}
