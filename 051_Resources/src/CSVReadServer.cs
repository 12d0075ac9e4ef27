/*
 * Records item values into CSV files and keeps beside them an XML header file (".oea") that holds
 * the CSV settings and the computers, servers, branches, subscriptions and items being archived.
 * Connect builds a FileManager, reloads settings and resources from the header through
 * LoadCacheFile, opens an appending StreamWriter on the current file, and DoneConnect marks the
 * subscribed items asynchronous. Incoming values reach WriteItemsUpdate, which copies them onto
 * CSVItems, writes lines in the chosen header format, rolls files over according to
 * Settings.FileChoice and then raises live updates. Adding items to a subscription rewrites the
 * header and reloads it, and MinuteTimer starts time-based new files. CSVWriteDocumentLock guards
 * the shared writer on every path that replaces it or writes to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SQLite;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Linq;
using Opc.Da;

using System.Threading;
using Resources;
using System.Xml.Linq;
using Resources.InterProcess;
using Resources.Drivers;
using System.Text.RegularExpressions;
using Resources.Extensions;
using System.Security.Cryptography;

namespace Resources
{
    /// <summary>
    /// Serialized through IXmlSerializable under a "Server" element: ReadXml and WriteXml carry the
    /// name, URL, alias, settings, branches and items. The writer, the timer and the file manager
    /// are marked NonSerialized and are rebuilt by Connect rather than restored.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Server")]
    public class CSVReadServer : EServer, IHistorical, IXmlSerializable
    {


        /// <summary>
        /// One-shot timer created by StartDayTimer with an infinite period; MinuteTimer re-arms it
        /// with Change at the end of each run, so the cycle continues only as long as MinuteTimer
        /// keeps reaching that call.
        /// </summary>
        [NonSerialized]
        private Timer _FileNameTimer;
        /// <summary>
        /// Replaced by LoadCacheFile with the CSVSettings stored in the header file, so anything
        /// here other than FilePath lasts only until the next Connect or header reload.
        /// </summary>
        public CSVSettings Settings;
        public bool EnableOnAdd = true;
        public List<XMLBranch> _GroupedBranches = new List<XMLBranch>();
        public bool bGroupingConfiguration = true;
        public DateTime SetatTime = new DateTime(1990, 01, 01, 01, 01, 01, 01);
        private bool bPollValues = false;
        private bool bDeviceRead = false;

        /// <summary>
        /// Period of the rotation check in milliseconds. StartDayTimer sets it to one minute
        /// (60000), and MinuteTimer subtracts its own running time from it so that the next tick
        /// stays on the same minute grid.
        /// </summary>
        private int iDaytimeinMilliseconds = 0;
        [NonSerialized]
        private FileManager m_filemanager;
        [NonSerialized]
        private StreamWriter CSVWriteDocument;
        /// <summary>
        /// Exposes m_filemanager for reading; Connect assigns the field directly.
        /// </summary>
        internal FileManager FileManager
        {
            get { return m_filemanager; }
            private set { }
        }



        private int iLimitSize = 0;
        /// <summary>
        /// Checked first in MinuteTimer. StopDayTimer clears it, and the next tick then returns
        /// before the re-arming Change call, so the one-shot timer does not fire again.
        /// </summary>
        private bool bMinuteTimerEnabled = false;
        private object m_writelock = new object();

        /// <summary>
        /// Serializes writer creation, rollover and writing across AddItemsToHeader, NewFile and
        /// WriteItemsUpdate. WriteItemsUpdate takes it again inside its own locked block, which
        /// works because a monitor can be re-entered by the thread that already holds it.
        /// </summary>
        private object CSVWriteDocumentLock = new object();
        /// <summary>
        /// Highest integer alias found so far. CreateXMLHeaderText resets it to 0 and raises it to
        /// the largest existing alias, and SetAlias increments it for each new one; with existing
        /// aliases "000003" and "000007" it becomes 7 and the next new item gets "000008".
        /// </summary>
        private int m_ItemAliasCount = 1;
        private TimeZone localZone = TimeZone.CurrentTimeZone;
        private bool bMovingFile = false;


        /// <summary>
        /// A string pointer becomes the display name, and BrowsePath, Url and ProgID all take the
        /// settings file path. DirectoryPath copies the parent's path and appends an entry for this
        /// server, giving its position in the resource tree.
        /// </summary>
        public CSVReadServer(Resource parent, object pointer, CSVSettings settings)
            : base(parent, pointer)
        {
            Settings = settings;
            if (pointer is string)
                UserFriendlyName = (string)pointer;
            BrowsePath = Settings.FilePath;
            if (parent != null)
                DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
            Url = settings.FilePath;
            ProgID = settings.FilePath;
        }

        /// <summary>
        /// Empty Constructor so we use the Serializer Class
        /// </summary>
        private CSVReadServer()
            : base(null, null)
        {

        }

        /// <summary>
        /// Runs the base creation first so that the system branch exists, then adds the
        /// LastKnownError diagnostic only when none is registered yet, so repeated calls do not add
        /// a second one. The item is a read-only string whose first value "N/A" is set with
        /// ForceWrite.
        /// </summary>
        protected override void CreateSystemItems(VirtualBranch.StandardBranchTypes branch)
        {

            base.CreateSystemItems(branch);
            // The "as" cast yields null when the branch under that key is not a VirtualBranch.
            VirtualBranch systembranch = (Branches[branch.ToString()] as VirtualBranch);


            if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError) == null)
            {
                //Create the Last Known Error        

                ItemProperties lastKnownErrorIP = new ItemProperties();
                lastKnownErrorIP.DataType = typeof(string);
                lastKnownErrorIP.Description = "Shows the last known error encountered by the server";
                lastKnownErrorIP.Validated = true;
                lastKnownErrorIP.Writeable = false;
                DiagnosticItem lastKnownError = new DiagnosticItem(systembranch, DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError, DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError.ToString(), lastKnownErrorIP, true);
                lastKnownError.ForceWrite("N/A");
                systembranch.Items.Add(lastKnownError.GetItemIdentifier(), lastKnownError);


            }

        }

        /// <summary>
        /// Reuses a subscription only when both the name and the update rate match; otherwise it
        /// creates a CSVSubscription with no inner simulation subscription. New subscriptions are
        /// stored by name and get Items_CollectionChanged attached, so later item additions rewrite
        /// the header. Existing and new subscriptions are both enabled or disabled according to
        /// active. A failure in the outer block returns null after CheckException.
        /// </summary>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            CSVSubscription subscription = null;


            Debugging.LogTrace.WriteMethodLog(true, "AddSubscription to the " + UserFriendlyName + " Server");
            try
            {

                // The loop does not stop at the first match, so when several subscriptions match,
                // the last one enumerated is returned.
                foreach (CSVSubscription subitem in Subscriptions.Values)
                    if (subitem.Name == sName && subitem.UpdateRate == iUpdateRate)
                    {
                        bExists = true;
                        subscription = subitem;
                    }

                if (!bExists)
                {

                    try
                    {
                        SimulationSubscription sub = null;
                        // If construction throws, the error is logged and subscription stays null,
                        // so reading its UpdateRate below throws and the outer catch returns null.
                        subscription = new CSVSubscription(this, sub, sName, iUpdateRate);

                    }
                    catch (Exception er)
                    {
                        Debugging.LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + er.ToString());

                    }


                    // Hands the subscription's effective rate back to the caller through the ref
                    // parameter.
                    iUpdateRate = subscription.UpdateRate;
                }

            }
            catch (Exception ex)
            {
                CheckException(ex, false);
                Debugging.LogTrace.WriteMethodLog(false, "AddSubscription to the " + UserFriendlyName + " Server");
                return null;
            }
            if (!bExists)
            {
                // TryAdd is keyed by name only. When a subscription with the same name but a
                // different rate is already stored, the new one is not added to the dictionary but
                // is still hooked, enabled and returned.
                Subscriptions.TryAdd(subscription.Name,subscription);
                subscription.Items.CollectionChanged += Items_CollectionChanged;
            }

            subscription.Enable(active);
            Debugging.LogTrace.WriteMethodLog(false, "AddSubscription to the " + UserFriendlyName + " Server");
            return subscription;
        }
        /// <summary>
        /// Delegates to the file manager. Any failure, including a call made before Connect has
        /// created the file manager, is logged and not rethrown.
        /// </summary>
        public void StartSnapShot(string SnapName, int iWaitTime)
        {
            try
            {
                m_filemanager.StartSnapShot(SnapName, iWaitTime);

            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("18010601 - There was an exception trying to Start the snapshot of the archive.");
            }
        }

        /// <summary>
        /// Rewrites the header file, and for the Custom header format also rebuilds the column
        /// line, passes it to the settings and the file manager and moves to a new file so that the
        /// columns in the file match. The whole sequence runs under the writer lock. It returns
        /// LoadCacheFile's resource list, or false when AddNewFile fails with 0x87000013, in which
        /// case the server moves to Reconnecting.
        /// </summary>
        public object AddItemsToHeader(List<EItem> items)
        {
            lock (CSVWriteDocumentLock)
            {
                CreateHeaderFile(items);
                //we need to retest custom strings here if we are added  more items
                if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.Custom && m_filemanager != null)
                {

                    // Builds the column list from the items passed in: for items "A" and "B" the
                    // loop gives "TimeStamp,A,B," and the Remove call drops the trailing comma.
                    string strFormat = "TimeStamp,";
                    foreach (EItem i in items)
                    {
                        strFormat += i.UserFriendlyName + ",";
                    }
                    strFormat = strFormat.Remove(strFormat.Length - 1, 1);

                    // The two calls receive different counts: with two items the settings get 3
                    // and the file manager gets 1.
                    Settings.HeaderFormat.SetFormat(strFormat, items.Count + 1);
                    m_filemanager.SetFormat(strFormat, items.Count - 1);

                    //now startup the new file so it wites the new format
                    string strLogFile = "";
                    try
                    {
                        // Only the 0x87000013 case is handled here; other ExpertException codes
                        // are caught and leave strLogFile empty.
                        strLogFile = m_filemanager.AddNewFile();
                    }
                    catch (ExpertException ex)
                    {
                        if (ex.InnerHResult == 0x87000013)
                        {
                            if (State != ServerState.Reconnecting)
                                State = ServerState.Reconnecting;
                            return false;
                        }
                    }
                    m_filemanager.CheckForNextFile();
                    // The old file's name is read from the writer's stream before Close, then an
                    // appending writer is opened on the new file.
                    Debugging.LogTrace.WriteError("18060103 - Closing the file: " + ((FileStream)CSVWriteDocument.BaseStream).Name);
                    CSVWriteDocument?.Close();
                    CSVWriteDocument = new StreamWriter(strLogFile, true);
                }
                // Reloads the header so that newly written items appear in Items and the branches;
                // LoadCacheFile skips items that are already present.
                return LoadCacheFile();
            }

        }
        /// <summary>
        /// Handles changes to a CSVSubscription's item list, and only additions do anything. The
        /// first item of the sender list decides the case: if its Tag is not an EVirtualItem
        /// nothing happens. Otherwise, when the subscription of the virtual item's first input has
        /// the same alias as the CSV item's subscription, items already in that subscription are
        /// excluded; otherwise the whole list is taken. A non-empty result is passed to
        /// AddItemsToHeader.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {

                case NotifyCollectionChangedAction.Add:

                    // The sender is expected to be the SafeList<EItem> that raised the event.
                    SafeList<EItem> list = sender as SafeList<EItem>;


                    EItem testitem = list.FirstOrDefault();
                    ISubscription sub = testitem?.Subscription;

                    if (!(list.FirstOrDefault().Tag is EVirtualItem))
                    {
                        break;                        
                    }

                    ISubscription subitem = (((list.FirstOrDefault().Tag as EVirtualItem).InputItems[0]) as EItem).Subscription;
                    List<EItem> newitems = null;


                    if (subitem.Alias == sub.Alias)
                       newitems = list.Except(sub.Items);
                    else
                        newitems = list.ToList();




                    Debugging.LogTrace.WriteInfo("Items_CollectionChanged for the csv" + newitems.Count().ToString());

                    if (newitems.Count > 0)
                    {
                        AddItemsToHeader(newitems);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Removes only the dictionary entry under the subscription's name; the subscription is not
        /// disabled here and its Items handler stays attached. Errors are logged rather than
        /// thrown.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            try
            {
                ISubscription todelete;
                Subscriptions.TryRemove(Subscription.Name, out todelete);
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("2013093001 - Caught an error trying to remove the subscription from " + UserFriendlyName + ". Exception: " + ex.Message);

            }

        }

        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {

            throw new NotImplementedException();
        }

        /// <summary>
        /// The reported state depends only on whether a CSV writer is open.
        /// </summary>
        public override ServerStatus CheckServerStatus()
        {
            ServerStatus rstatus = new ServerStatus();

            if (CSVWriteDocument == null)
                rstatus.ServerState = serverState.failed;
            else
                rstatus.ServerState = serverState.running;

            return rstatus;

        }

        /// <summary>
        /// Removes from the caller's list every item whose Active flag is already set, subscribes
        /// the rest under a subscription named after the update rate (1000 ms gives "1000", one
        /// subscription per rate), enables them and drops the ones that failed. Survivors take
        /// their state from the server, join ActiveItems and are refreshed when the server is
        /// asynchronous. One summary message is queued. It returns false when nothing is left to
        /// subscribe.
        /// </summary>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {

            // Collects the items whose Active flag is true; these are taken out of rItems.
            // ReSubscribeItems clears Active first so that its items get through this step.
            List<EItem> inactiveitems = new List<EItem>();
            foreach (EItem i in rItems)
                if (i.Active)
                    inactiveitems.Add(i);

            foreach (EItem i in inactiveitems)
                rItems.Remove(i);
            if (rItems.Count == 0)
                return false;


            // An item that already belongs to a subscription brings that subscription's rate,
            // overriding the rate passed in.
            if (rItems[0].Subscription != null)
                iUpdateRate = rItems[0].Subscription.UpdateRate;
            string name = iUpdateRate.ToString();

            bool bExists = false;
            ISubscription sub = this.AddSubscription(name, true, ref iUpdateRate, ref bExists);
            // DataChanged handlers are attached only to a newly created subscription, so reusing
            // one does not attach them twice.
            if (!bExists)
                this.AddDataChangedEvent(sub);

            if (sub == null)
                return false;


            //Add the items 
            SubscribeRate = iUpdateRate;
            sub.AddItems(rItems);
            sub.EnableItems(rItems, true);


            //remove any failed items added
            for (int i = rItems.Count - 1; i >= 0; i--)
            {
                //Added this code so when the Item adds don't work this doesn't crash.
                //Should probably check to see if all the items failed and not do the other work if that's the case.
                if (rItems[i].State == EItem.ItemState.Fail)
                    rItems.RemoveAt(i);

            }
            if (rItems.Count == 0)
                return false;

            bool bFirstAsync = false;
            bool bFirstSync = false;
            //then once all that is done mark all the items that we added to this subscription as Asynchronous since this server does not poll!
            foreach (EItem item in rItems)
            {
                // Item state follows the server state: only an Asynchronous server gives
                // Asynchronous items, and every other state gives Synchronous. The two flags
                // choose the message text below.
                if (State == ServerState.Asynchronous)
                {
                    item.State = EItem.ItemState.Asynchronous;
                    bFirstAsync = true;
                }
                else
                {
                    item.State = EItem.ItemState.Synchronous;
                    bFirstSync = true;
                }

                item.Properties.UpdateRate = iUpdateRate;
            }


            try
            {
                // Except keeps items already in ActiveItems from being added twice. The single
                // retry covers the InvalidOperationException raised when ActiveItems changes while
                // it is being enumerated.
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            catch (System.InvalidOperationException IEx)
            {
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            //once we added the item and enabled it, go ahead and manually do a full refresh, this unsures that all items are True. (Fixes last error of not being set to known on the server correctly
            if (State == ServerState.Asynchronous)
            {
                Debugging.LogTrace.WriteInfo("Refreshing subscription on " + UserFriendlyName + " Server");
                try
                {
                    sub.Refresh();
                    Debugging.LogTrace.WriteInfo("Finished Refreshing subscription on " + UserFriendlyName + " Server");
                }
                catch (Exception ex)
                {
                    //There was a problem refreshing the subscription.
                    //I've seen this when one of the items has a bad ID. 
                }
            }
            ResourceInfo ri = new ResourceInfo(UserFriendlyName, "N/A");
            ri.Source = GetType().Name;

            // With one item the message depends only on bFirstAsync. With several, the success
            // text needs at least one asynchronous item and no synchronous one; otherwise the
            // warning is queued.
            if (rItems.Count() == 1)
            {
                ri.DestinationComputerName = null;
                if (bFirstAsync)
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                    ri.ErrorCode = 0x87000000;
                    ri.Description = "Subscribed to \"" + rItems[0].UserFriendlyName + "\" from " + rItems[0].Server.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate + " milliseconds.";
                }
                else
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    ri.Description = "OPC Expert tried to subscribe to item \"" + rItems[0].UserFriendlyName + "\" from \"" + rItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                ri.Date = DateTime.Now;
            }
            else
            {
                ri.DestinationComputerName = null;
                if (bFirstAsync == true && bFirstSync == false)
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                    ri.ErrorCode = 0x87000000;
                    ri.Description = "Subscribed " + rItems.Count().ToString() + " items from " + rItems[0].Server.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate + " milliseconds.";
                }
                else
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    ri.Description = "OPC Expert tried to subscribe " + rItems.Count().ToString() + " items from \"" + rItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                ri.Date = DateTime.Now;

            }
            // Queued through EnqueueIfUnique, so an identical pending message is not queued twice.
            ResourceInfo.EnqueueIfUnique(ri);

            Debugging.LogTrace.WriteInfo("Finished Subscribing to items on the " + UserFriendlyName + " Server");
            return true;
        }

        /// <summary>
        /// Clears IsMonitoring, then gives the monitoring thread one second to finish; if it is
        /// still alive, the thread is aborted and the reference dropped. A thread that ends in time
        /// keeps its reference, which StartMonitoring replaces because it is no longer alive. The
        /// method returns true in every case.
        /// </summary>
        public override bool StopMonitoring()
        {
            Debugging.LogTrace.WriteInfo("Shutting down the monitoring of " + UserFriendlyName + " server.");
            IsMonitoring = false;

            if (ServerThread != null && ServerThread.IsAlive)
            {
                if (!ServerThread.Join(1000))
                {
                    Debugging.LogTrace.WriteError("Waited 1 seconds to stop monitoring thread on the " + UserFriendlyName + " server");
                    Debugging.LogTrace.WriteError("Aborting thread...");
                    ServerThread.Abort();
                    ServerThread = null;
                }
            }

            Debugging.LogTrace.WriteInfo("Monitoring has been successfully stopped on the " + UserFriendlyName + " server.");
            return true;
        }

        /// <summary>
        /// For every item in every subscription that has a Tag, forwards the current value of the
        /// virtual item's first input, with status 54 when the connection is lost and 55 otherwise
        /// and the current time. The values are grouped by item.Server so that each server receives
        /// a single WriteItems call. The foreach casts each item to CSVItem, and the Tag must be an
        /// EVirtualItem.
        /// </summary>
        public void PushData(bool bLostConnection)
        {

            Dictionary<EServer, List<ItemContainer>> i_serverItemValues = new Dictionary<EServer, List<ItemContainer>>();
            foreach (ISubscription isub in Subscriptions.Values)
            {
                foreach (CSVItem item in isub.Items)
                {
                    if (item.Tag == null)
                        continue;


                    if (i_serverItemValues.ContainsKey(item.Server))
                    {
                        i_serverItemValues[item.Server].Add(new ItemContainer(item, ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.Value, bLostConnection ? 54u : 55u, DateTime.Now));
                    }
                    else
                    {
                        i_serverItemValues.Add(item.Server, new List<ItemContainer> { new ItemContainer(item, ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.Value, bLostConnection ? 54u : 55u, DateTime.Now) });
                    }
                }
            }
            foreach (KeyValuePair<EServer, List<ItemContainer>> kvp in i_serverItemValues)
            {

                kvp.Key.WriteItems(kvp.Value);
            }
        }
        /// <summary>
        /// Same as the other overload, but only for the given items; each must be a CSVItem and
        /// tagged items need an EVirtualItem Tag.
        /// </summary>
        public void PushData(bool bLostConnection, List<EItem> _items)
        {
            Dictionary<EServer, List<ItemContainer>> i_serverItemValues = new Dictionary<EServer, List<ItemContainer>>();
            foreach (CSVItem item in _items)
            {
                if (item.Tag == null)
                    continue;

                if (i_serverItemValues.ContainsKey(item.Server))
                {
                    i_serverItemValues[item.Server].Add(new ItemContainer(item, ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.Value, bLostConnection ? 54u : 55u, DateTime.Now));
                }
                else
                {
                    i_serverItemValues.Add(item.Server, new List<ItemContainer> { new ItemContainer(item, ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.Value, bLostConnection ? 54u : 55u, DateTime.Now) });
                }
            }
            foreach (KeyValuePair<EServer, List<ItemContainer>> kvp in i_serverItemValues)
            {

                kvp.Key.WriteItems(kvp.Value);
            }

        }

        /// <summary>
        /// The order matters: known values are pushed out with the lost-connection status while the
        /// subscriptions still hold their items, then the subscriptions are disabled, the
        /// monitoring thread is stopped and the writer is closed and cleared. With State set to
        /// Disconnected, WriteItemsUpdate returns false at once, and CheckServerStatus reports
        /// failed.
        /// </summary>
        public override void Disconnect()
        {
            //before shutting down, push the known values out as bad.
            PushData(true);

            foreach (ISubscription sub in Subscriptions.Values)
            {
                sub.Enable(false);
            }

            StopMonitoring();

            if (CSVWriteDocument != null)
            {

                try
                {
                    CSVWriteDocument.Close();
                    CSVWriteDocument = null;
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteError("Caught an exception in the database disconnect method. Exception: " + ex.Message);
                }
            }
            State = ServerState.Disconnected;
            Connected = false;
        }
        /// <summary>
        /// Starts a thread on Monitor only when there is none or the previous one has ended; a
        /// running thread is left alone. IsMonitoring becomes true only after the start succeeded,
        /// and false when starting threw.
        /// </summary>
        public override bool StartMonitoring()
        {



            Debugging.LogTrace.WriteInfo("Starting Monitoring for the " + UserFriendlyName + " server");



            try
            {
                if (ServerThread == null)
                {
                    ServerThread = new Thread(new ThreadStart(Monitor));
                    ServerThread.Start();
                }
                else if (ServerThread != null && !ServerThread.IsAlive)
                {
                    ServerThread = new Thread(new ThreadStart(Monitor));
                    ServerThread.Start();
                }




            }
            catch (Exception ex)
            {
                IsMonitoring = false;
                Debugging.LogTrace.WriteError("An error occurred starting the monitoring of the " + UserFriendlyName + " server.  The error was: " + Environment.NewLine + ex.ToString());
                return false;
            }

            IsMonitoring = true;
            Debugging.LogTrace.WriteInfo("Finished starting monitoring for the " + UserFriendlyName + " server");


            return true;
        }
        /// <summary>
        /// Connects on demand and marks the server as having items, then returns all of this
        /// server's branches followed by all of its items as one list.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {

            List<Resource> rBrowseObjects = new List<Resource>();


            if (!Connected)
                Connect();
            if (!HasItems)
                HasItems = true;


            return Branches.Values.Cast<Resource>().Concat(Items.Values.Cast<Resource>()).ToList();
        }

        public override List<Resource> GetChildResources()
        {
            return base.GetChildResources();
        }

        /// <summary>
        /// Builds a new FileManager when none exists or when the current one is already
        /// initialized, so a reconnect gets a fresh one. The header is loaded first; a missing
        /// header file throws out of Connect, since that call is outside the try. For
        /// CreateNewEveryTime with an empty file manager no file is opened here, because
        /// WriteItemsUpdate opens one per update. A FileNotFoundException while opening is ignored,
        /// other errors are logged, and DoneConnect runs in either case.
        /// </summary>
        public override void Connect()
        {
            Connected = false;

            if (m_filemanager == null || m_filemanager.Initialized)
                m_filemanager = new FileManager(Settings.FilePath, Settings);

            bool bOpen = true;
            List<Resource> citems = null;
            // Also replaces Settings with the header's copy, so every later step in Connect reads
            // the stored settings.
            citems = LoadCacheFile();
            if (Settings.FileChoice == FileChoices.CreateNewEveryTime && m_filemanager.IsEmpty)
                bOpen = false;

            m_filemanager.Initialize(bOpen);
            // Positions the file manager before GetCurrentFile is asked for the file to append to.
            m_filemanager.MoveFileIndexToEnd();
            try
            {
                if (bOpen)
                {
                    string filename = m_filemanager.GetCurrentFile();
                    if (CSVWriteDocument != null)
                        CSVWriteDocument.Close();
                    // Opening with append set to true adds to an existing file or creates a new
                    // one.
                    CSVWriteDocument = new StreamWriter(filename, true);
                }
            }
            catch (FileNotFoundException fe)
            {
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("16081202 - There was an error trying to open the csv file. Exception: " + ex.Message);
            }

            DoneConnect();
        }

        /// <summary>
        /// Derives the header path: FilePath is used as is when it contains ".oea", otherwise
        /// ".oea" is appended ("C:\\Data\\Line1" gives "C:\\Data\\Line1.oea"). Settings are
        /// replaced by the header's CSVSettings, then FilePath is put back so that later calls
        /// derive the same path. Branches, items and subscriptions are rebuilt from the header's
        /// computers and servers, skipping anything already present, and the newly created items
        /// are returned.
        /// </summary>
        private List<Resource> LoadCacheFile()
        {


            string sfile = Settings.FilePath;
            if (sfile.Contains(".oea"))
            {
                Settings = LoadCSVOptions(Settings.FilePath);

            }
            else
            {
                Settings = LoadCSVOptions(Settings.FilePath + ".oea");
            }
            // The header's stored FilePath is discarded in favour of the path this server was
            // opened with.
            Settings.FilePath = sfile;

            //go ahead and load the Item cache into this instance of CSVReader.
            List<xmlComputer> xmlcomps = new List<xmlComputer>();
            if (sfile.Contains(".oea"))
            {
                xmlcomps = LoadCSVItems(sfile);
            }
            else
            {
                xmlcomps = LoadCSVItems(sfile + ".oea");
            }

            List<Resource> resItems = new List<Resource>();
            foreach (xmlComputer comp in xmlcomps)
            {

                foreach (xmlServer ser in comp.Servers) //should only be one server
                {
                    foreach (xmlBranch b in ser.Branches)
                    {
                        // CreateCSVChildResources receives resItems, so items created inside
                        // branches are added to the returned list along with the top-level items
                        // below.
                        EBranch br = ResourceTransformations.CreateCSVChildResources(this, b, resItems);
                        // A branch that already exists is not replaced; only item keys it lacks
                        // are copied into it from the freshly built branch.
                        if (!Branches.ContainsKey(br.GetIdentifier()))
                        {
                            Branches.Add(br.GetIdentifier(), br);
                        }
                        else
                        {
                            EBranch tempbr = Branches[br.GetIdentifier()];
                            foreach (KeyValuePair<string, EItem> kvp in br.Items)
                            {
                                if (!tempbr.Items.ContainsKey(kvp.Key))
                                    tempbr.Items.Add(kvp.Key, kvp.Value);
                            }
                        }


                    }

                    foreach (xmlItem item in ser.Items)
                    {
                        ItemProperties itemProperties = new ItemProperties();
                        // Type.GetType resolves the stored type name and yields null for a name it
                        // cannot find.
                        itemProperties.DataType = Type.GetType(item.Parameters[xmlItem.ParameterConstants.DataType]);
                        itemProperties.Validated = true;
                        itemProperties.Writeable = false;
                        CSVItem csvitem = new CSVItem(this, item.Parameters[xmlItem.ParameterConstants.Name], item.Parameters[xmlItem.ParameterConstants.ID], itemProperties)
                        { Alias = item.Parameters[xmlItem.ParameterConstants.Alias] };
                        // An item loaded before (on reconnect, or when items join the header) stays.
                        if (Items.ContainsKey(csvitem.GetItemIdentifier())) continue;
                        Items.Add(csvitem.GetItemIdentifier(), csvitem);
                        resItems.Add(csvitem);
                    }
                    foreach (xmlSubscription xmlsub in ser.Subscriptions)
                    {

                        // Int32.Parse throws a FormatException for a non-numeric rate, which
                        // aborts the whole load.
                        CSVSubscription sub = new CSVSubscription(this, xmlsub.Parameters[xmlSubscription.ParameterConstants.Name], Int32.Parse(xmlsub.Parameters[xmlSubscription.ParameterConstants.UpdateRate])) { Alias = xmlsub.Parameters[xmlSubscription.ParameterConstants.Alias] };
                        foreach (xmlItem item in xmlsub.Items)
                        {

                            ItemProperties itemProperties = new ItemProperties();
                            itemProperties.DataType = Type.GetType(item.Parameters[xmlItem.ParameterConstants.DataType]);
                            itemProperties.Validated = true;
                            itemProperties.Writeable = false;
                            CSVItem csvitem = new CSVItem((Resource)this, item.Parameters[xmlItem.ParameterConstants.Name], item.Parameters[xmlItem.ParameterConstants.ID], itemProperties)
                            { Alias = item.Parameters[xmlItem.ParameterConstants.Alias] };

                            // Subscription items are new CSVItem objects built here; they are not
                            // the ones stored in Items above.
                            sub.Items.Add(csvitem);
                            csvitem.Subscription = sub;
                        }
                        // A subscription with the same name and rate as a stored one is discarded
                        // together with the items just built for it; a different rate under the
                        // same name is also rejected by the name-keyed TryAdd.
                        bool bExists = false;
                        foreach (CSVSubscription subitem in Subscriptions.Values)
                            if (subitem.Name == sub.Name && subitem.UpdateRate == sub.UpdateRate)
                            {
                                bExists = true;
                            }
                        if (!bExists)
                        {
                            Subscriptions.TryAdd(sub.Name, sub);
                        }
                    }
                }
            }
            return resItems;


        }

        /// <summary>
        /// Every requested rate is accepted unchanged.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            return true;
        }

        /// <summary>
        /// Marks the server failed, logs the exception and builds an error message whose code comes
        /// from Marshal.GetHRForException. For 0x80070003 the exception text becomes the
        /// description and the message is queued here. For any other code the base class handles it
        /// and its description is returned, and this message is not queued.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            BState = Resource.BaseState.Fail;
            Debugging.LogTrace.WriteError("Caught exception, and currently in server.cs CheckException method. Exception : " + Environment.NewLine + Environment.NewLine + e.ToString());
            ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            ri.Source = this.GetType().Name;
            ri.MessageLevel = Resources.ResourceInfo.Level.Error;

            ri.ErrorCode = (uint)Marshal.GetHRForException(e);
            Console.WriteLine(ri.ErrorCode);
            switch (ri.ErrorCode)
            {
                case 0x80070003:
                    //This Catch is for an error where we try to access a path that does not readily exist. either due to a typo, or it simply doesn't exist.

                    ri.Description = e.Message;
                    break;


                default:
                    ri.Description = base.CheckException(e, bSendMessage);
                    return ri.Description;
            }

            ResourceInfo.EnqueueIfUnique(ri);
            Debugging.LogTrace.WriteError("CSVReadServer.cs CheckException method defines this error as: " + Environment.NewLine + ri.Description);
            return ri.Description;

        }

        /// <summary>
        /// Queues and sends the shutdown notice and writes a CSV log line. Disconnect runs on its
        /// own thread, but Join blocks until it has finished. The second SendMessage sends what
        /// Disconnect queued, and State ends as Reconnecting, overriding the Disconnected state
        /// that Disconnect set.
        /// </summary>
        protected override void ServerShutdown(string sreason)
        {
            ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            ri.Source = this.GetType().Name;
            ri.MessageLevel = Resources.ResourceInfo.Level.Information;
            ri.ErrorCode = 0x87000000;
            ri.Description = "Received a disconnection request (shutdown event) from " + UserFriendlyName + " on " + Computer.UserFriendlyName + ".  Server says: \"" + sreason + "\"";
            ResourceInfo.EnqueueIfUnique(ri);
            SendMessage();

            Debugging.LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " + UserFriendlyName + ":500:" + ri.Description);

            Thread tDisconnect = new Thread(() =>
            {
                Disconnect();
            });
            tDisconnect.Start();
            tDisconnect.Join();

            SendMessage();
            State = ServerState.Reconnecting;

        }

        /// <summary>
        /// Pairs each subscription with a copy of its items before ClearSubscriptions. Each old
        /// subscription's items then have Active cleared, because SubscribeToItems drops items
        /// whose Active flag is set, and are subscribed again at the old rate.
        /// FinishedResubscribing is false while this runs, and the property-change notice follows
        /// once it is true.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            Debugging.LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);

            FinishedResubscribing = false;
            Dictionary<ISubscription, List<EItem>> toadd = new Dictionary<ISubscription, List<EItem>>();
            foreach (ISubscription subscription in Subscriptions.Values)
            {
                Debugging.LogTrace.WriteInfo("ReSubscribeItems on Server: " + subscription.Name);

                toadd.Add(subscription, new List<EItem>(subscription.Items));

            }

            ClearSubscriptions();

            foreach (KeyValuePair<ISubscription, List<EItem>> item in toadd)
            {
                int ur = item.Key.UpdateRate;
                item.Key.Items.ForEach(t => t.Active = false);
                SubscribeToItems(item.Key.Items.ToList(), ref ur);
            }

            FinishedResubscribing = true;
            OnPropertyChanged(this, new PropertyChangedEventArgs("CalculationServerInputConnected"));
        }

        /// <summary>
        /// Undoes AddDataChangedEvent, but only while the server is Asynchronous; in other states
        /// both handlers stay attached. Errors go to CheckException.
        /// </summary>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            if (State == ServerState.Asynchronous)
            {
                try
                {
                    subscription.DataChanged -= SubscriptionDataChanged;
                    if ((subscription as CSVSubscription).Subscription != null)
                        (subscription as CSVSubscription).Subscription.DataChanged -= (subscription as CSVSubscription).OnDataChange;
                }
                catch (Exception ex)
                {
                    CheckException(ex, false);
                }
            }
        }

        /// <summary>
        /// Collects the virtual items found in the Tags of all subscription items, grouped by their
        /// virtual server, and asks each server to synchronize its group. A failure for one server
        /// is logged and the remaining servers still run.
        /// </summary>
        public void Synchronize()
        {
            Dictionary<EVirtualServer, List<EVirtualItem>> itemdata = new Dictionary<EVirtualServer, List<EVirtualItem>>();

            foreach (ISubscription subscription in Subscriptions.Values)
            {
                foreach (EItem item in subscription.Items)
                {
                    EVirtualItem vitem = item.Tag as EVirtualItem;
                    if (vitem != null)
                    {
                        if (!itemdata.ContainsKey(vitem.Server as EVirtualServer))
                            itemdata.Add(vitem.Server as EVirtualServer, new List<EVirtualItem>());
                        itemdata[vitem.Server as EVirtualServer].Add(vitem);
                    }
                }

            }
            foreach (KeyValuePair<EVirtualServer, List<EVirtualItem>> list in itemdata)
            {

                try
                {
                    list.Key.Synchronize(list.Value);
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteError("18071201 - There was a problem trying to sychronize the CSV file. Exception: " + ex.Message);

                }





            }
        }

        /// <summary>
        /// The display name becomes the last path segment: "C:\\Data\\Line1" gives "Line1". The
        /// open writer and the file manager are not touched, so the new path is used from the next
        /// Connect on; CreateHeaderFile also uses the new name for its folder.
        /// </summary>
        public void UpdateFilePath(string newfilepath)
        {
            string userfriendlyname = new DirectoryInfo(newfilepath).Name;
            UserFriendlyName = userfriendlyname;
            Url = newfilepath;
            BrowsePath = newfilepath;
            Settings.FilePath = (newfilepath);
        }

        /// <summary>
        /// Removes from this branch every item whose "ID" parameter equals that of xmlitem;
        /// iterating over a ToList copy allows removing while looping. Only when nothing matched
        /// here does it search the sub-branches depth first, and it stops after the first
        /// sub-branch tree that found one. Callers should pass bFound as false: with true, this
        /// branch is still cleaned but no sub-branch is searched.
        /// </summary>
        public static void RemoveItemfromBranch(xmlBranch _branch, xmlItem xmlitem, ref bool bFound)
        {

            foreach (xmlItem item in _branch.Items.ToList())
            {
                if (item.Parameters["ID"] == xmlitem.Parameters["ID"])
                {
                    bFound = true;
                    _branch.Items.Remove(item);
                }
            }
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

        public static void CreateKnownArchiveFile(string sfilename, CSVSettings Settings, List<SubscriptionUpdateCollection> Values, List<EItem> items)
        {


        }
        public override bool CheckForDisconnection(Exception e)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// When the CSV subscription wraps an inner subscription, that subscription's DataChanged
        /// is routed to the CSV subscription's OnDataChange, and the CSV subscription's DataChanged
        /// is routed to this server's handler. A subscription that is not a CSVSubscription fails
        /// inside the try and is reported through CheckException before returning.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            Debugging.LogTrace.WriteInfo("Adding DataChanged event to the " + UserFriendlyName + " Server");

            CSVSubscription subitem = subscription as CSVSubscription;
            try
            {
                if (subitem.Subscription != null)
                    subitem.Subscription.DataChanged += subitem.OnDataChange;
                subscription.DataChanged += SubscriptionDataChanged;
            }
            catch (Exception ex)
            {
                CheckException(ex, false);
                return;
            }

            Debugging.LogTrace.WriteInfo("Finished DataChanged event to the " + UserFriendlyName + " Server");
        }

        internal override void SubscriptionDataChanged(object sender, List<EItem> ChangedItems)
        {
            base.SubscriptionDataChanged(sender, ChangedItems);
        }

        #region XmlSerialization

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
        }

        /// <summary>
        /// Pointer is cleared before serialization and set to the CSV writer afterwards, which
        /// keeps the writer out of the serialized data. The value restored is the writer, whatever
        /// Pointer held before.
        /// </summary>
        [OnSerializing]
        private void CleanObject(StreamingContext context)
        {
            Pointer = null;
        }

        [OnSerialized]
        private void RestoreObject(StreamingContext context)
        {
            Pointer = CSVWriteDocument;
        }

        /// <summary>
        /// Builds the header XML: a "Setup" root holding the serialized settings, then one Computer
        /// element per computer, each with Server elements that contain subscriptions with their
        /// items, server-level items and branches. The items described are the first inputs of
        /// every existing virtual-tagged item of this server plus the items passed in. Existing
        /// elements are matched by name or ID and updated, not duplicated. The result is empty if
        /// converting to text fails.
        /// </summary>
        private string CreateXMLHeaderText(List<EItem> items)
        {
            string strOutput = "";
            XDocument hdoc = new System.Xml.Linq.XDocument(
                       new XElement("Setup"));

            // Settings are serialized into a separate document and parsed into the root;
            // LoadCSVOptions later finds them by the "CSVSettings" element name.
            XDocument docOptions = new XDocument();
            XmlSerializer sOptions = new XmlSerializer(Settings.GetType());
            using (XmlWriter writerOptions = docOptions.CreateWriter())
            {
                sOptions.Serialize(writerOptions, Settings);
            }
            hdoc.Root.Add(XElement.Parse(docOptions.ToString()));


            XElement server = null;
            XElement sub = null;
            List<Resource> rItems = new List<Resource>();
            List<EVirtualItem> VItems = new List<EVirtualItem>();
            // The counter is rebuilt from the current aliases (Integer name format only), so new
            // aliases continue above the largest one; Int32.Parse throws for a non-numeric alias.
            m_ItemAliasCount = 0;
            foreach (Resource r in EnumerateResources().Where(r => r is EItem))
            {
                EItem item = r as EItem;
                if (r.Tag is EVirtualItem)
                {
                    VItems.Add(r.Tag as EVirtualItem);
                    item = (r.Tag as EVirtualItem).InputItems[0] as EItem;
                    // The header describes each source item under the alias of its CSV
                    // counterpart, and this line writes that alias onto the source item itself.
                    item.Alias = r.Alias;
                    rItems.Add(item);
                }
                if (Settings.NameFormat == ItemNameFormat.Integer)
                {
                    if (System.Int32.Parse(item.Alias) > m_ItemAliasCount)
                        m_ItemAliasCount = System.Int32.Parse(item.Alias);
                }
            }
            foreach (EItem item in items)
            {
                EItem itemtoadd = item;
                if (item.Tag is EVirtualItem)
                {
                    itemtoadd = (item.Tag as EVirtualItem).InputItems[0] as EItem;
                    itemtoadd.Alias = item.Alias;
                }
                // Items are unique by alias in the header list. SetAlias still runs for every
                // item, and the list holds the same object, so an alias assigned after the Add is
                // the one written out.
                if (!rItems.Exists(e => e.Alias == itemtoadd.Alias))
                {
                    rItems.Add(itemtoadd);
                }
                SetAlias(itemtoadd);
            }



            List<xmlComputer> xmlcomps = ResourceTransformations.GetCacheItemsFromResources(rItems);

            foreach (xmlComputer computer in xmlcomps)
            {
                // Computers flagged IsNull get no element.
                if (computer.IsNull)
                    continue;

                // A Computer element is added once per name and then looked up again, so later
                // servers of the same computer go under the same element.
                if (hdoc.Root.Elements(xmlComputer.ParameterConstants.Computer).Attributes(xmlComputer.ParameterConstants.Name).ToList().Exists(x => x.Value == computer.Parameters[xmlComputer.ParameterConstants.Name]) == false)
                {
                    hdoc.Root.Add(new XElement(xmlComputer.ParameterConstants.Computer, new XAttribute(xmlComputer.ParameterConstants.Name, computer.Parameters[xmlComputer.ParameterConstants.Name])));
                }

                XElement selectcomp = hdoc.Root.Elements(xmlComputer.ParameterConstants.Computer).FirstOrDefault(x => x.Attributes(xmlComputer.ParameterConstants.Name).FirstOrDefault().Value == computer.Parameters[xmlComputer.ParameterConstants.Name]);
                foreach (xmlServer _server in computer.Servers)
                {
                    // Server identifiers are compared case-insensitively. Before a new Server
                    // element is created, the subscriptions of every virtual item whose first
                    // input belongs to that server are added to the server description, so
                    // CreateXmlElementServer writes them too.
                    if (selectcomp.Elements(xmlServer.ParameterConstants.Server).GetServeridentifiers().ToList().Exists(x => x.ToLower() == _server.GetIdentifier.ToLower()) == false)
                    {
                        //need to add subscriptions and their items for this item
                        foreach (EVirtualItem vitem in VItems.Where(b => (b.InputItems.First() as EItem).Server.GetIdentifier() == _server.GetIdentifier))
                        {
                            ResourceTransformations.AddSubscriptions(_server, vitem.InputItems.First() as EItem);
                        }
                        server = Cache.CacheFileManager.CreateXmlElementServer(_server, false);
                        selectcomp.Add(server);
                    }

                    // Despite its name, sub holds the Server element under which subscriptions,
                    // items and branches are added.
                    sub = selectcomp.Elements(xmlServer.ParameterConstants.Server).FirstOrDefault(x => x.GetServeridentifier().ToLower() == _server.GetIdentifier.ToLower());

                    foreach (xmlSubscription _sub in _server.Subscriptions)
                    {
                        XElement _xsub = null;
                        // Subscriptions are matched by their Name attribute. A new one gets all
                        // its parameters as attributes plus its items; when one already exists,
                        // its items are left unmerged and an error is logged.
                        _xsub = sub.Elements(xmlSubscription.ParameterConstants.Subscription).FirstOrDefault(x => x.Attribute(xmlSubscription.ParameterConstants.Name).Value == _sub.Parameters[xmlSubscription.ParameterConstants.Name]);
                        if (_xsub == null)
                        {
                            _xsub = new XElement(xmlSubscription.ParameterConstants.Subscription);
                            foreach (KeyValuePair<string, string> attribParams in _sub.Parameters)
                                _xsub.Add(new XAttribute(attribParams.Key, attribParams.Value));

                            sub.Add(_xsub);
                            foreach (xmlItem item in _sub.Items)
                            {
                                XElement _xitem = _xsub.Elements(xmlItem.ParameterConstants.Item).FirstOrDefault(x => x.Attribute(xmlItem.ParameterConstants.ID).Value == item.Parameters[xmlItem.ParameterConstants.ID]);
                                if (_xitem == null)
                                {

                                    _xitem = new XElement(xmlItem.ParameterConstants.Item);
                                    foreach (KeyValuePair<string, string> attribParams in item.Parameters)
                                        _xitem.Add(new XAttribute(attribParams.Key, attribParams.Value));

                                    // The watchdog text is parsed as an XML element, and
                                    // XElement.Parse throws for text that is not well formed.
                                    if (!string.IsNullOrEmpty(item.Watchdog))
                                        _xitem.Add(XElement.Parse(item.Watchdog));

                                    _xsub.Add(_xitem);
                                }
                                else
                                {
                                    // For an existing item the attributes are overwritten and the
                                    // WatchDog child is replaced, or removed when the item no
                                    // longer has one, so the element mirrors the current item.
                                    foreach (KeyValuePair<string, string> attribParams in item.Parameters)
                                        _xitem.SetAttributeValue(attribParams.Key, attribParams.Value);
                                    if (!string.IsNullOrEmpty(item.Watchdog))
                                    {
                                        if (_xitem.Element(xmlItem.ParameterConstants.WatchDog) != null)
                                            _xitem.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                                        _xitem.Add(XElement.Parse(item.Watchdog));
                                    }
                                    else if (_xitem.Element(xmlItem.ParameterConstants.WatchDog) != null)
                                        _xitem.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                                }

                            }
                        }
                        else
                        {
                            //something wrong here because this should not happen.
                            Debugging.LogTrace.WriteError("16071101 - This should not happen.");
                        }
                    }

                    // Server-level items are matched by ID: new ones are appended, and existing
                    // ones are updated in the same way as subscription items.
                    foreach (xmlItem item in _server.Items)
                    {
                        //two items can have the same display name, but Name ID ALIAS SUBSCRIPTION USEFRIENDLY NAME must be unique

                        XElement _xitem = sub.Elements(xmlItem.ParameterConstants.Item).FirstOrDefault(x => x.Attribute(xmlItem.ParameterConstants.ID).Value == item.Parameters[xmlItem.ParameterConstants.ID]);
                        if (_xitem == null)
                        {

                            _xitem = new XElement(xmlItem.ParameterConstants.Item);
                            foreach (KeyValuePair<string, string> attribParams in item.Parameters)
                                _xitem.Add(new XAttribute(attribParams.Key, attribParams.Value));

                            if (!string.IsNullOrEmpty(item.Watchdog))
                                _xitem.Add(XElement.Parse(item.Watchdog));

                            sub.Add(_xitem);
                        }
                        else
                        {
                            foreach (KeyValuePair<string, string> attribParams in item.Parameters)
                                _xitem.SetAttributeValue(attribParams.Key, attribParams.Value);
                            if (!string.IsNullOrEmpty(item.Watchdog))
                            {
                                if (_xitem.Element(xmlItem.ParameterConstants.WatchDog) != null)
                                    _xitem.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                                _xitem.Add(XElement.Parse(item.Watchdog));
                            }
                            else if (_xitem.Element(xmlItem.ParameterConstants.WatchDog) != null)
                                _xitem.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                        }

                    }


                    // Branches are matched by ID; AddAllBranches then fills the matched or new
                    // element with the branch's nested content.
                    foreach (xmlBranch branch in _server.Branches)
                    {
                        XElement xbranch = null;
                        if (!sub.Elements(xmlBranch.ParameterConstants.Branch).Attributes(xmlBranch.ParameterConstants.ID).ToList().Exists(x => x.Value == branch.Parameters[xmlBranch.ParameterConstants.ID]))
                        {
                            xbranch = new XElement(xmlBranch.ParameterConstants.Branch);
                            foreach (KeyValuePair<string, string> attribParams in branch.Parameters)
                                xbranch.Add(new XAttribute(attribParams.Key, attribParams.Value));
                            sub.Add(xbranch);
                        }
                        else
                            xbranch = sub.Elements(xmlBranch.ParameterConstants.Branch).First(x => x.Attribute(xmlBranch.ParameterConstants.ID).Value == branch.Parameters[xmlBranch.ParameterConstants.ID]);

                        Cache.CacheFileManager.AddAllBranches(xbranch, branch);
                    }
                }
            }
            try
            {
                strOutput = hdoc.ToString();
            }
            catch (Exception e)
            {
            }
            return strOutput;
        }

        /// <summary>
        /// Integer format: a null alias, or one without six consecutive digits, gets the next
        /// counter value padded to six digits (counter 7 gives "000008"). The pattern is not
        /// anchored, so "A1234567" is kept. Userfriendly and BrowsePath overwrite the alias on
        /// every call, and any other format leaves it unchanged. The return value is true in every
        /// case.
        /// </summary>
        private bool SetAlias(EItem item)
        {
            Regex regex = new Regex(@"\d{6}");
            switch (Settings.NameFormat)
            {

                case (ItemNameFormat.Integer):
                    if (item.Alias == null)
                    {
                        m_ItemAliasCount++;
                        item.Alias = (m_ItemAliasCount).ToString("D6");

                    }
                    else if (!regex.IsMatch(item.Alias))
                    {
                        m_ItemAliasCount++;
                        item.Alias = (m_ItemAliasCount).ToString("D6");
                    }
                    break;
                case (ItemNameFormat.Userfriendly):
                    item.Alias = item.UserFriendlyName;
                    break;
                case (ItemNameFormat.BrowsePath):
                    item.Alias = item.BrowsePath;
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Creates a fixed folder under the executable directory, then a subfolder named after
        /// UserFriendlyName; each level is created only when it is missing.
        /// </summary>
        private void CreateArchiveFolder()
        {
            string directory = DataPool.ExcecutableDirectory;
            directory = Path.Combine(directory, "Expert CSV Files");
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            directory = Path.Combine(directory, UserFriendlyName);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }
        /// <summary>
        /// Writes the header to "&lt;UserFriendlyName&gt;.oea" in a per-server folder under the
        /// executable directory, replacing any previous content. LoadCacheFile reads from
        /// Settings.FilePath instead, so both refer to the same file only when that path points
        /// into this folder. The XML is built before the try, so errors while building it
        /// propagate, while file errors are only logged.
        /// </summary>
        private void CreateHeaderFile(List<EItem> items)
        {
            string text = CreateXMLHeaderText(items);
            try
            {
                string directory = DataPool.ExcecutableDirectory;
                directory = Path.Combine(directory, "Expert CSV Files");
                directory = Path.Combine(directory, UserFriendlyName);
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
                string strDatabaseFilename = Path.Combine(directory, UserFriendlyName + ".oea");
                File.WriteAllText(strDatabaseFilename, text);
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("17061501 - OPC Expert failed saving the archive file \"" + UserFriendlyName + "\".  Error is: " + Environment.NewLine + e.ToString());

            }

        }
        /// <summary>
        /// Applies only to CreateNewTimeLimit. The first tick comes one minute later, and
        /// MinuteTimer then re-arms the timer for each following minute.
        /// </summary>
        public void StartDayTimer()
        {
            if (Settings.FileChoice == FileChoices.CreateNewTimeLimit)
            {
                //initially set this timer to run one minute from now, it will be corrected in the method we call
                bMinuteTimerEnabled = true;
                iDaytimeinMilliseconds = (int)new TimeSpan(0, 0, 1, 0).TotalMilliseconds;
                _FileNameTimer = new Timer(MinuteTimer, this, iDaytimeinMilliseconds, Timeout.Infinite);

            }
        }
        public void StopDayTimer()
        {
            bMinuteTimerEnabled = false;
        }
        /// <summary>
        /// Queues the "connected" message, clears BState, starts monitoring if configured, takes
        /// State from Settings.StartState and sets Connected. Every subscribed item is then forced
        /// to Asynchronous with quality 192, and virtual items recheck their status.
        /// FinishedResubscribing is set before the start sequence runs.
        /// </summary>
        private void DoneConnect()
        {
            ResourceInfo ri = new ResourceInfo(UserFriendlyName, "N/A");
            ri.Source = this.GetType().Name;
            ri.Description = "Connected to " + UserFriendlyName + " database";
            ri.ErrorCode = 0x87000000;
            ri.MessageLevel = Resources.ResourceInfo.Level.Information;
            ResourceInfo.EnqueueIfUnique(ri);
            SendMessage();
            BState = BaseState.None;

            if (AutoMonitorServer)
                StartMonitoring();

            // State comes from the stored settings, so whether WriteItemsUpdate accepts writes
            // after connecting depends on this start state.
            State = Settings.StartState;

            Connected = true;

            foreach (ISubscription sub in Subscriptions.Values)
            {
                foreach (EItem item in sub.Items)
                {
                    if (item.State != EItem.ItemState.Asynchronous)
                        item.State = EItem.ItemState.Asynchronous;
                    //this is to fix a possible issue on clients on when the first item doesn't get properly updated due to the resubscribing.
                    //by setting its quality to 192, this should cause the client gui to process this update, and not lose the first full updated, since
                    //some clients compare the previous client cache to the new client cache and then updates there gui.
                    item.Properties.SetQuality(192); 
                    (item.Tag as EVirtualItem)?.CheckStatus();
                }
            }
            FinishedResubscribing = true;
            // Items queued while connecting (as the DataTransferEngine queues them) are subscribed now.
            if (RunStartSequence) InitiateStartSequence();
            Debugging.LogTrace.WriteError("The CSV Server is done connecting.");
        }
        /// <summary>
        /// Checks once a minute whether a new file is due. "minute" matches every tick; "hour"
        /// matches when the minute equals iMinute; "day" needs both iHour and iMinute. "week" also
        /// needs the weekday to equal iStartDay - 1, since DayOfWeek counts Sunday as 0, so
        /// iStartDay 1 means Sunday. "monthly" matches on day iStartDay - 1, or on the last day
        /// when that day is past the month's length. Any other value never matches.
        /// </summary>
        private void MinuteTimer(object oResource)
        {
            if (!bMinuteTimerEnabled)
                return;
            DateTime dtStart = DateTime.Now;
            bool bMatch = false;
            int iDay = Settings.iStartDay - 1;     //This needs to -1, because CSV file doesn't let you select 0 for Sunday, its was getting shifted.
            int iToday = 0;
            //we need to keep checking this every 60 seconds, till its true.
            switch (Settings.shourdayweekmonth.ToLower())
            {
                case "minute":
                    bMatch = true;
                    break;
                case "hour":
                    if ((DateTime.Now.Minute == Settings.iMinute))
                        bMatch = true;
                    break;
                case "day":
                    if (DateTime.Now.Hour == Settings.iHour ? (DateTime.Now.Minute == Settings.iMinute) : false)
                        bMatch = true;
                    break;
                case "week":
                    iToday = (int)DateTime.Now.DayOfWeek;
                    if (iDay == iToday)
                    {
                        if (DateTime.Now.Hour == Settings.iHour ? (DateTime.Now.Minute == Settings.iMinute) : false)
                            bMatch = true;
                    }
                    break;
                case "monthly":
                    iToday = DateTime.Now.Day;
                    int iMonth = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);
                    // Example: iStartDay 31 gives iDay 30; in a 28-day February the 28th matches
                    // because 30 > 28 and 28 is the last day, while in a 30-day month the 30th
                    // matches directly.
                    if (iDay == iToday ? true : (iDay > iToday ? iToday == iMonth : false))
                    {
                        if (DateTime.Now.Hour == Settings.iHour ? (DateTime.Now.Minute == Settings.iMinute) : false)
                            bMatch = true;
                    }
                    break;
                default:
                    break;
            }
            if (bMatch)
                NewFile();
            // The next delay is the period minus the time this run took: a 1.5 s NewFile leaves
            // 58500 ms.
            TimeSpan tsLength = DateTime.Now - dtStart;
            int iTimerMillie = (int)(iDaytimeinMilliseconds - tsLength.TotalMilliseconds);
            if (iTimerMillie < 0)
            {
                Debugging.LogTrace.WriteError("17062901 - The time it took to create the new file took longer than it should.");

            }
            // Adds whole periods until the delay is no longer negative: after 130 s of work,
            // -70000 becomes -10000 and then 50000, so the ticks stay on the original minute grid.
            bool bFail = false;
            do
            {
                if (iTimerMillie < 0)
                {
                    bFail = true;
                    iTimerMillie += iDaytimeinMilliseconds;
                }
                else
                    bFail = false;
            } while (bFail);
            // The null-conditional covers a timer that StartDayTimer never created.
            _FileNameTimer?.Change(iTimerMillie, Timeout.Infinite);

        }
        /// <summary>
        /// Under the writer lock it closes the current file, asks the file manager for the next one
        /// and opens an appending writer on it; 0x87000013 from AddNewFile moves the server to
        /// Reconnecting and returns false. Outside the lock, each subscription's current values,
        /// qualities and source timestamps are written through WriteItemsUpdate, so the new file
        /// starts with a full snapshot.
        /// </summary>
        private bool NewFile()
        {
            //create a new file

            lock (CSVWriteDocumentLock)
            {
                try
                {
                    CSVWriteDocument?.Close();
                    if (CSVWriteDocument != null)
                        Debugging.LogTrace.WriteInfo("19091901 - Closed the connection to " + ((FileStream)CSVWriteDocument.BaseStream).Name);
                    else
                        Debugging.LogTrace.WriteInfo("19091901.1 - CSVDocument is null");
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteError("19091902 - There was an error trying to close the file. Exception: " + ex.Message);

                }

                string strLogFile = "";
                try
                {
                    strLogFile = m_filemanager.AddNewFile();
                }
                catch (ExpertException ex)
                {
                    if (ex.InnerHResult == 0x87000013)
                    {
                        if (State != ServerState.Reconnecting)
                            State = ServerState.Reconnecting;
                        return false;
                    }
                }
                m_filemanager.CheckForNextFile();


                CSVWriteDocument = new StreamWriter(strLogFile, true);
            }

            foreach (ISubscription sub in Subscriptions.Values)
            {
                List<ItemContainer> values = new List<ItemContainer>();
                foreach (EItem item in sub.Items)
                {
                    values.Add(new ItemContainer(item, item.Properties.Value, item.Properties.GetQuality(), item.Properties.SourceTimestamp));

                }
                WriteItemsUpdate(values);
            }

            return true;
        }

        private void Monitor()
        {
        }

        /// <summary>
        /// Converts local time to UTC through TimeZone.CurrentTimeZone, then formats with 3, 6 or 7
        /// fractional digits for milliseconds, microseconds and nanoseconds, and whole seconds
        /// otherwise. Seven digits is the full 100 ns tick precision of DateTime, and no zone
        /// suffix is written.
        /// </summary>
        private static string GetUTCTime(CSVSettings Settings, DateTime time)
        {
            DateTime utcTime = System.TimeZone.CurrentTimeZone.ToUniversalTime(time);

            switch (Settings.ItemTime)
            {
                case (CommonInterfaces.Interfaces.TimeChoice.Milliseconds):
                    return utcTime.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                case (CommonInterfaces.Interfaces.TimeChoice.Microseconds):
                    return utcTime.ToString("yyyy-MM-ddTHH:mm:ss.ffffff");
                case (CommonInterfaces.Interfaces.TimeChoice.Nanoseconds):
                    return utcTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffff");
                default:
                    return utcTime.ToString("yyyy-MM-ddTHH:mm:ss");

            }
        }
        /// <summary>
        /// Uses the same patterns as GetUTCTime, on local time when ItemTimeLocal is set and on UTC
        /// otherwise; no zone designator is written, so a reader needs the setting to interpret the
        /// times.
        /// </summary>
        private static string GetItemTime(CSVSettings Settings, DateTime time)
        {
            if (Settings.ItemTimeLocal)
            {
                switch (Settings.ItemTime)
                {
                    case (CommonInterfaces.Interfaces.TimeChoice.Milliseconds):
                        return time.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    case (CommonInterfaces.Interfaces.TimeChoice.Microseconds):
                        return time.ToString("yyyy-MM-ddTHH:mm:ss.ffffff");
                    case (CommonInterfaces.Interfaces.TimeChoice.Nanoseconds):
                        return time.ToString("yyyy-MM-ddTHH:mm:ss.fffffff");
                    default:
                        return time.ToString("yyyy-MM-ddTHH:mm:ss");
                }
            }
            else
                return GetUTCTime(Settings, time);
        }

        /// <summary>
        /// Returns false at once while Reconnecting or Disconnected. Otherwise, under the writer
        /// lock, it copies the incoming values onto the CSV items, writes them as
        /// Settings.FileChoice and the header format require, and on any failure marks the items
        /// failed with quality 0x08, queues a message and moves to Reconnecting. It then restores
        /// the thread culture and raises live updates for the items that changed. It returns true
        /// even after a write failure.
        /// </summary>
        public bool WriteItemsUpdate(List<ItemContainer> ItemValues)
        {
            if (State == ServerState.Reconnecting || State == ServerState.Disconnected)
                return false;
            System.Globalization.CultureInfo myCIintl;
            myCIintl = Thread.CurrentThread.CurrentCulture;

            lock (CSVWriteDocumentLock)
            {
                try
                {
                    // The en-US culture gives "." decimal separators, so values do not bring
                    // commas into the comma-separated lines, and ":" time separators in the custom
                    // date patterns.
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                }
                catch
                {
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                }


                List<CSVItem> changedItemValues = new List<CSVItem>();
                // In polling mode the container values are not used. The virtual subscriptions
                // behind the incoming CSV items are collected once each, and every virtual item of
                // those subscriptions whose destination is this server gets its first input's
                // value, timestamp and quality. One update therefore writes the whole
                // subscription.
                if (Settings.bPollValues)
                {
                    List<VirtualSubscription> updatedpolls = new List<VirtualSubscription>();
                    foreach (ItemContainer i_item in ItemValues)
                    {
                        if (!(i_item.Item is CSVItem))
                            continue;

                        // The item's Tag must be an EVirtualItem whose subscription is a
                        // VirtualSubscription.
                        VirtualSubscription sub = (i_item.Item.Tag as EVirtualItem).Subscription as VirtualSubscription;
                        if (!updatedpolls.Contains(sub))
                            updatedpolls.Add(sub);
                    }

                    foreach (VirtualSubscription sub in updatedpolls)
                    {
                        foreach (EVirtualItem item in sub.Items)
                        {
                            if (item.DestinationItem.Server == this)
                            {
                                var citem = item.DestinationItem as CSVItem;
                                citem.Properties.Value = (item.InputItems[0] as EItem).Properties.Value;
                                citem.Properties.SourceTimestamp = (item.InputItems[0] as EItem).Properties.SourceTimestamp;
                                citem.Properties.SetQuality((item.InputItems[0] as EItem).Properties.GetQuality());
                                changedItemValues.Add(citem);
                            }
                        }
                    }

                }
                else
                {
                    // Each container's value, timestamp and status are copied onto its CSV item. A
                    // List<ItemVQT> value adds one entry per VQT in order, so the same item can
                    // appear more than once.
                    foreach (ItemContainer container in ItemValues)
                    {
                        // The test is true only when the item is a CSVItem; other items are
                        // skipped.
                        if (!(container.Item as CSVItem is CSVItem))
                            continue;
                        if (container.Value is List<ItemVQT>)
                        {
                            foreach (ItemVQT vqt in container.Value as List<ItemVQT>)
                            {
                                var citem = container.Item as CSVItem;
                                citem.Properties.Value = vqt.Value;
                                citem.Properties.SourceTimestamp = vqt.SourceTimeStamp;
                                citem.Properties.SetQuality(vqt.StatusCode);
                                changedItemValues.Add(citem);
                            }
                        }
                        else
                        {
                            var citem = container.Item as CSVItem;
                            citem.Properties.Value = container.Value;
                            citem.Properties.SourceTimestamp = container.SourceTimeStamp;
                            citem.Properties.SetQuality(container.StatusCode);
                            changedItemValues.Add(citem);
                        }
                    }
                }


                try
                {



                    switch (Settings.FileChoice)
                    {
                        case (FileChoices.OverwriteFile):
                            break;
                        // Flushes, then compares the file length with iSizeLimit megabytes: an
                        // iSizeLimit of 5 means 5 * 1024 * 1024 = 5242880 bytes. When the file has
                        // reached that size, the writer moves to a new file before this update is
                        // written.
                        case (FileChoices.CreateNewSizeLimit):
                        case (FileChoices.UseItemFileSearching):
                            //This filechoice is for the one csv file per item idea that I have.
                            //I'm currently resurrecting the original constructed custom strings and creating new file methods.
                            //This should allow us to effectively have all the effect header files as one file, test the size,
                            //and create new files as needed.
                            //simple piece of code that should create a new file in this scenario.

                            lock (CSVWriteDocumentLock)
                            {
                                try
                                {
                                    bool bCreateNewCSV = false;

                                    CSVWriteDocument.Flush();

                                    int iLength = (int)CSVWriteDocument.BaseStream.Length;
                                    if (iLength >= Settings.iSizeLimit * 1024 * 1024)
                                    {
                                        //close the old file, and start a new file
                                        bCreateNewCSV = true;
                                    }

                                    if (bCreateNewCSV)
                                    {
                                        string file = "";
                                        try
                                        {
                                            file = m_filemanager.AddNewFile();
                                        }
                                        catch (ExpertException ex)
                                        {
                                            if (ex.InnerHResult == 0x87000013)
                                            {
                                                if (State != ServerState.Reconnecting)
                                                    State = ServerState.Reconnecting;
                                                return false;
                                            }
                                        }
                                        m_filemanager.CheckForNextFile();
                                        Debugging.LogTrace.WriteError("18060103 - Closing the file: " + ((FileStream)CSVWriteDocument.BaseStream).Name);
                                        CSVWriteDocument?.Close();
                                        CSVWriteDocument = new StreamWriter(file, true);
                                    }

                                    // Custom format writes one row: the current time, then each
                                    // value in list order, with string values in double quotes;
                                    // values 1.5 and on give "<time>,1.5,\"on\"".
                                    if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.Custom)
                                    {
                                   
                                        string strAllValues = GetItemTime(Settings, DateTime.Now) + ",";                                        
                                        foreach (CSVItem item in changedItemValues)
                                        {
                                            string strValue =  item.Properties.GetValueAsString();
                                            if (item.Properties.DataType == typeof(string))
                                            {
                                                strValue = "\"" + strValue + "\"";
                                            }
                                            strAllValues += strValue + ",";

                                        }
                                        strAllValues = strAllValues.Remove(strAllValues.Length - 1, 1);
                                        CSVWriteDocument.WriteLine(strAllValues);
                                    }
                                    else
                                    {                                        
                                        // Other formats write a marker line with the first item's
                                        // subscription alias and the current time, then one line
                                        // per item. Events write time, severity, source,
                                        // condition, message and acknowledge flag, prefixed by the
                                        // item name unless the format is OneFilePerItemAE. Plain
                                        // values write value, quality and source time, prefixed by
                                        // the alias unless the format is OneFilePerItem. An empty
                                        // list fails on the index and ends up in the failure
                                        // handling.
                                        CSVWriteDocument.WriteLine("*," + changedItemValues[0].Subscription.Alias + ",," + GetItemTime(Settings, DateTime.Now));                                        
                                        foreach (CSVItem item in changedItemValues)
                                        {
                                            if (item.Properties.Value is Opc.Ae.EventNotification)
                                            {
                                                Opc.Ae.EventNotification ev = item.Properties.Value as Opc.Ae.EventNotification;
                                                if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.OneFilePerItemAE)
                                                    CSVWriteDocument.WriteLine(GetItemTime(Settings, ev.Time) + "," + ev.Severity.ToString() + "," + ev.SourceID + "," + ev.ConditionName + "," + ev.Message + "," + ev.AckRequired.ToString());
                                                else
                                                    CSVWriteDocument.WriteLine(item.UserFriendlyName + "," + GetItemTime(Settings, ev.Time) + "," + ev.Severity.ToString() + "," + ev.SourceID + "," + ev.ConditionName + "," + ev.Message + "," + ev.AckRequired.ToString());
                                            }
                                            else
                                            {
                                                string strValue = item.Properties.GetValueAsString();
                                                if (item.Properties.DataType == typeof(string))
                                                {
                                                    strValue = "\"" + strValue + "\"";
                                                }
                                                if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.OneFilePerItem)
                                                    CSVWriteDocument.WriteLine(strValue + "," + item.Properties.GetQuality().ToString() + "," + GetItemTime(Settings, item.Properties.SourceTimestamp));
                                                else
                                                    CSVWriteDocument.WriteLine(item.Alias + "," + strValue + "," + item.Properties.GetQuality().ToString() + "," + GetItemTime(Settings, item.Properties.SourceTimestamp));
                                            }
                                        }

                                    }
                                    CSVWriteDocument.Flush();
                                    
                                }
                                catch (Exception e)
                                {
                                    //Fail the item since were having problems writing to it 
                                    
                                    foreach (CSVItem item in changedItemValues)
                                    {
                                        if (item.State != EItem.ItemState.Fail)
                                            item.State = EItem.ItemState.Fail;
                                    }

                                    Debugging.LogTrace.WriteError("15012301 - There was an error trying to write to a csv file. Exception: " + e.Message);
                                    throw e;
                                }
                            }
                            break;

                        // Every update goes to its own new file from AddNewFile, with the previous
                        // writer closed first; the line formats match the size-limit case.
                        case (FileChoices.CreateNewEveryTime):                           
                            lock (CSVWriteDocumentLock)
                            {
                                try
                                {                                  
                                    string strLogFile = "";
                                    try
                                    {
                                        strLogFile = m_filemanager.AddNewFile();
                                    }
                                    catch (ExpertException ex)
                                    {
                                        if (ex.InnerHResult == 0x87000013)
                                        {
                                            if (State != ServerState.Reconnecting)
                                                State = ServerState.Reconnecting;
                                            return false;
                                        }

                                    }
                                    m_filemanager.CheckForNextFile();
                                    CSVWriteDocument?.Close();
                                    CSVWriteDocument = new StreamWriter(strLogFile, true);
                                    if (!File.Exists(strLogFile))
                                    {
                                        throw new FileNotFoundException("The csv file has been deleted");
                                    }
                                    if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.Custom)
                                    {
                                        string strAllValues = GetItemTime(Settings, DateTime.Now) + ",";                                        
                                        foreach (CSVItem item in changedItemValues)
                                        {
                                            string strValue = item.Properties.GetValueAsString();
                                            if (item.Properties.DataType == typeof(string))
                                            {
                                                strValue = "\"" + strValue + "\"";
                                            }
                                            strAllValues += strValue + ",";

                                        }
                                        strAllValues = strAllValues.Remove(strAllValues.Length - 1, 1);
                                        CSVWriteDocument.WriteLine(strAllValues);
                                    }
                                    else
                                    {


                                        CSVWriteDocument.WriteLine("*, " + changedItemValues[0].Subscription.Alias + ",," + GetItemTime(Settings, DateTime.Now));

                                        foreach (CSVItem item in changedItemValues)
                                        {
                                            if (item.Properties.Value is Opc.Ae.EventNotification)
                                            {
                                                Opc.Ae.EventNotification ev = item.Properties.Value as Opc.Ae.EventNotification;
                                                if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.OneFilePerItemAE)
                                                    CSVWriteDocument.WriteLine(GetItemTime(Settings, ev.Time) + "," + ev.Severity.ToString() + "," + ev.SourceID + "," + ev.ConditionName + "," + ev.Message + "," + ev.AckRequired.ToString());
                                                else
                                                    CSVWriteDocument.WriteLine(item.UserFriendlyName + "," + GetItemTime(Settings, ev.Time) + "," + ev.Severity.ToString() + "," + ev.SourceID + "," + ev.ConditionName + "," + ev.Message + "," + ev.AckRequired.ToString());
                                            }
                                            else
                                            {
                                                string strValue = item.Properties.GetValueAsString();
                                                if (item.Properties.DataType == typeof(string))
                                                {
                                                    strValue = "\"" + strValue + "\"";
                                                }

                                                if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.OneFilePerItem)
                                                    CSVWriteDocument.WriteLine(strValue + "," + item.Properties.GetQuality().ToString() + "," + GetItemTime(Settings, item.Properties.SourceTimestamp));
                                                else
                                                    CSVWriteDocument.WriteLine(item.Alias + "," + strValue + "," + item.Properties.GetQuality().ToString() + "," + GetItemTime(Settings, item.Properties.SourceTimestamp));
                                            }
                                        }
                                    }
                                    CSVWriteDocument.Flush();
                                }
                                catch (Exception e)
                                {
                                    //Fail the item since were having problems writing to it 
                                                                        
                                    foreach (CSVItem item in changedItemValues)
                                    {
                                        if (item.State != EItem.ItemState.Fail)
                                            item.State = EItem.ItemState.Fail;
                                    }

                                    Debugging.LogTrace.WriteError("15012301 - There was an error trying to write to a csv file. Exception: " + e.Message);
                                    throw e;
                                }
                            }
                            break;

                        // Appends to the writer already open; for CreateNewTimeLimit the file
                        // switch happens separately in NewFile, driven by MinuteTimer.
                        case (FileChoices.AppendFile):
                        case (FileChoices.CreateNewTimeLimit):

                            lock (CSVWriteDocumentLock)
                            {
                                try
                                {
                                    if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.Custom)
                                    {
                                    
                                        string strAllValues = GetItemTime(Settings, DateTime.Now) + ",";                                        
                                        foreach (CSVItem item in changedItemValues)
                                        {
                                            string strValue = item.Properties.GetValueAsString();
                                            if (item.Properties.DataType == typeof(string))
                                            {
                                                strValue = "\"" + strValue + "\"";
                                            }
                                            strAllValues += strValue + ",";

                                        }
                                        strAllValues = strAllValues.Remove(strAllValues.Length - 1, 1);
                                        CSVWriteDocument.WriteLine(strAllValues);

                                    }
                                    else
                                    {
                                        
                                        CSVWriteDocument.WriteLine("*, " + changedItemValues[0].Subscription.Alias + ",," + GetItemTime(Settings, DateTime.Now));

                                        foreach (CSVItem item in changedItemValues)
                                        {
                                            if (item.Properties.Value is Opc.Ae.EventNotification)
                                            {
                                                Opc.Ae.EventNotification ev = item.Properties.Value as Opc.Ae.EventNotification;
                                                if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.OneFilePerItemAE)
                                                    CSVWriteDocument.WriteLine(GetItemTime(Settings, ev.Time) + "," + ev.Severity.ToString() + "," + ev.SourceID + "," + ev.ConditionName + "," + ev.Message + "," + ev.AckRequired.ToString());
                                                else
                                                    CSVWriteDocument.WriteLine(item.UserFriendlyName + "," + GetItemTime(Settings, ev.Time) + "," + ev.Severity.ToString() + "," + ev.SourceID + "," + ev.ConditionName + "," + ev.Message + "," + ev.AckRequired.ToString());
                                            }
                                            else
                                            {
                                                string strValue = item.Properties.GetValueAsString();
                                                if (item.Properties.DataType == typeof(string))
                                                {
                                                    strValue = "\"" + strValue + "\"";
                                                }
                                                if (Settings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.OneFilePerItem)
                                                    CSVWriteDocument.WriteLine(strValue + "," + item.Properties.GetQuality().ToString() + "," + GetItemTime(Settings, item.Properties.SourceTimestamp));
                                                else
                                                    CSVWriteDocument.WriteLine(item.Alias + "," + strValue + "," + item.Properties.GetQuality().ToString() + "," + GetItemTime(Settings, item.Properties.SourceTimestamp));
                                            }
                                        }
                                    }
                                    CSVWriteDocument.Flush();
                                }
                                catch (Exception e)
                                {

                                    //Fail the item since were having problems writing to it 
                                    foreach (CSVItem item in changedItemValues)
                                    {
                                        if (item.State != EItem.ItemState.Fail)
                                            item.State = EItem.ItemState.Fail;
                                    }
                                    Debugging.LogTrace.WriteError("15012301 - There was an error trying to write to a csv file. Exception: " + e.Message);
                                    throw e;
                                }
                            }
                            break;
                        default:
                            // An unknown choice throws and is handled by the outer catch in the
                            // same way as a write failure.
                            throw new NotImplementedException("17021402 - " + Settings.FileChoice.ToString() + " filechoice has not yet been implemented!" + Environment.StackTrace);
                    }
                }
                catch (Exception ex)
                {

                    // Every CSV item in the input is marked failed with quality 0x08, not only the
                    // ones that changed, and the server goes to Reconnecting unless it is already
                    // Disconnected.
                    foreach (ItemContainer container in ItemValues)
                    {
                        if (!(container.Item as CSVItem is CSVItem))
                            continue;

                        CSVItem citem = container.Item as CSVItem;
                        if (citem.State != EItem.ItemState.Fail)
                            citem.State = EItem.ItemState.Fail;

                        if (citem.Properties.GetQuality() != 0x08)
                            citem.Properties.SetQuality(0x08);
                    }
                    Debugging.LogTrace.WriteError("17021403 - There was an error trying to write to a csv file. Exception: " + ex.Message);

                    ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                    ri.Source = this.GetType().Name;
                    ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                    ri.ErrorCode = 0x87000000;
                    ri.ComputerName = Computer.UserFriendlyName;
                    ri.Description = " 17021403 - There was an error trying to write to " + UserFriendlyName + ".csv file. Exception: " + ex.Message;
                    ri.Date = DateTime.Now;
                    ResourceInfo.EnqueueIfUnique(ri);
                    SendMessage();

                    if (State != ServerState.Disconnected)
                        State = ServerState.Reconnecting;
                }
                Thread.CurrentThread.CurrentCulture = myCIintl;

                //ok now that we've written our items, lest send the new items to whatever UI host opened this document.
                SendLiveUpdates(changedItemValues);
            }

            return true;
        }

        /// <summary>
        /// Groups the items by subscription; the HashSet sends an item only once even when several
        /// VQTs added it. Each subscription then gets one OnDataChange call with a null sender.
        /// </summary>
        private void SendLiveUpdates(List<CSVItem> updateditems)
        {
            Dictionary<ISubscription, HashSet<EItem>> itemstobesent = new Dictionary<ISubscription, HashSet<EItem>>();
            foreach (CSVItem item in updateditems)
            {
                if (!itemstobesent.ContainsKey(item.Subscription))
                    itemstobesent.Add(item.Subscription, new HashSet<EItem>());
                itemstobesent[item.Subscription].Add(item);
            }
            foreach (KeyValuePair<ISubscription, HashSet<EItem>> kvp in itemstobesent)
            {
                (kvp.Key as CSVSubscription).OnDataChange(null, kvp.Value.ToList());
            }
        }

        /// <summary>
        /// Throws FileNotFoundException when the header file is missing; otherwise the whole file
        /// is parsed and its Computer elements are converted.
        /// </summary>
        public static List<xmlComputer> LoadCSVItems(string headerfile)
        {

            if (!File.Exists(headerfile))
                throw new FileNotFoundException("Unable to find the Archive Header file.  Cannot open the Archive.");
            string allText = File.ReadAllText(headerfile);
            XDocument XMLCacheDocument = XDocument.Parse(allText);
            List<xmlComputer> retComputers = LoadCacheitems(XMLCacheDocument);
            return retComputers;
        }
        /// <summary>
        /// Each Computer element under the root becomes an xmlComputer named by its Name attribute,
        /// and each of its Server elements is converted by GetXmlCSVServer.
        /// </summary>
        private static List<xmlComputer> LoadCacheitems(XDocument XMLCacheDocument)
        {
            List<xmlComputer> computers = new List<xmlComputer>();
            foreach (XElement xcomputer in XMLCacheDocument.Root.Elements(xmlComputer.ParameterConstants.Computer).ToList())
            {

                xmlComputer computer = new xmlComputer();
                string iname = xcomputer.Attribute(xmlComputer.ParameterConstants.Name).Value;
                if (iname == null)
                    continue;

                computer.Parameters.Add(xmlComputer.ParameterConstants.Name, iname);



                foreach (XElement server in xcomputer.Elements(xmlServer.ParameterConstants.Server).ToList())
                {

                    xmlServer s = ResourceTransformations.GetXmlCSVServer(server);

                    computer.Servers.Add(s);
                }
                computers.Add(computer);
            }
            return computers;
        }

        /// <summary>
        /// Deserializes the first CSVSettings element found anywhere in the header.
        /// File.ReadAllText throws when the file is missing, and the header must contain that
        /// element for the reader to be created.
        /// </summary>
        public static CSVSettings LoadCSVOptions(string headerfile)
        {
            String allText = File.ReadAllText(headerfile);
            XDocument XMLCacheDocument = XDocument.Parse(allText);
            XElement xOption = XMLCacheDocument.Descendants("CSVSettings").FirstOrDefault();

            CSVSettings Setting = new CSVSettings();
            XmlSerializer serial = new XmlSerializer(Setting.GetType());
            XmlReader reader = xOption.CreateReader();


            Setting = serial.Deserialize(reader) as CSVSettings;
            reader.Close();


            return Setting;
        }

        public void ResetFileManager()
        {
            // Returns the file manager to its start position; it needs the file manager that
            // Connect creates.
            m_filemanager.ResetToStart();

        }
        #endregion

        #region IXmlSerializable Serialization Methods
        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads the Name, URL and Alias attributes, then moves to the CSVSettings descendant and
        /// deserializes it. After that come all Branch elements, then all Item elements, so
        /// branches must come before items in the XML. Each item is linked to this server as both
        /// Server and Parent.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            string sType = reader.GetAttribute("Type");
            string sURL = reader.GetAttribute("URL");
            string sAlias = reader.GetAttribute("Alias");

            Url = sURL;
            Alias = sAlias;
            UserFriendlyName = reader.GetAttribute("Name");

            Settings = new CSVSettings();
            XmlSerializer serial = new XmlSerializer(Settings.GetType());

            reader.ReadToDescendant(typeof(CSVSettings).Name);
            Settings = serial.Deserialize(reader) as CSVSettings;

            reader.ReadStartElement();

            if (!reader.IsStartElement())
                return;

            if (reader.LocalName == "Branch")
            {

                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == ("Branch"))
                {
                    CSVBranch branch = new CSVBranch();
                    branch.ReadXml(reader);
                    Branches.Add(((EBranch)branch).GetIdentifier(), (EBranch)branch);
                    reader.ReadStartElement();
                }
            }

            if (reader.LocalName == "Item")
            {
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == ("Item"))
                {
                    CSVItem item = new CSVItem();
                    item.ReadXml(reader);
                    Items.Add(item.GetItemIdentifier(), (EItem)item);
                    item.Server = this;
                    item.Parent = this;

                    reader.ReadStartElement();
                }
            }
        }


        /// <summary>
        /// Writes the Type, Name, URL and Alias attributes, then the settings, every branch and
        /// every item, each serialized by its runtime type; ReadXml reads them back in this order.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("URL", Url);
            writer.WriteAttributeString("Alias", Alias);

            XmlSerializer serial = new XmlSerializer(Settings.GetType());
            serial.Serialize(writer, Settings);


            foreach (KeyValuePair<string, EBranch> branch in Branches)
            {
                serial = new XmlSerializer(branch.Value.GetType());
                serial.Serialize(writer, branch.Value);
            }

            foreach (KeyValuePair<string, EItem> item in Items)
            {
                serial = new XmlSerializer(item.Value.GetType());
                serial.Serialize(writer, item.Value);
            }
        }
        #endregion

        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            throw new NotImplementedException();
        }

        public override bool CheckForDisconnection(uint errorcode)
        {
            throw new NotImplementedException();
        }

        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The archive's history of the items, read from its files by a CSVSimulator.
        /// </summary>
        public List<HistoricalValues> HistoryReadProcessed(List<EItem> Items, HistoryReadDetails details)
        {
            // Processed and raw reads share HistoryFileRead and differ only in the last flag, true
            // here. Each call builds a new CSVSimulator from the current Settings.
            return new CSVSimulator(Settings).HistoryFileRead(Items, details, true);
        }

        public List<HistoricalValues> HistoryReadRaw(List<EItem> Items, HistoryReadDetails details)
        {
            // The raw read passes false as the last flag; it also uses a new CSVSimulator built
            // from the current Settings.
            return new CSVSimulator(Settings).HistoryFileRead(Items, details, false);
        }
    }
}
