using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

using CommonInterfaces;
using Debugging;
using Resources.Extensions;

namespace Resources
{
    [Serializable]
    [XmlRoot(ElementName = "Root")]
    public class EVirtualServerBETA : EServer, IBufferedWrite, IXmlSerializable
    {
        // Xml serialization parameters
        public VirtualBranch Calculations { get; set; } = new VirtualBranch(null, "Calculations");
        [field: NonSerialized] public Dictionary<string, WrappedServer> Servers { get; set; } = new Dictionary<string, WrappedServer>();

        private VirtualServerOptions VirtualOptions = new VirtualServerOptions();
        public override ServerOptions Options { get => VirtualOptions; set => VirtualOptions = (VirtualServerOptions)value; }

        #region CTOR and Browsing
        public EVirtualServerBETA() : this(null, null, 1000, 500, 10) { }

        public EVirtualServerBETA(Resource parent, object pointer) : this(parent, pointer, 1000, 500, 10) { }
        public EVirtualServerBETA(Resource _parent, object _pointer, int iSubscribeRate, int iMonitorRate, int iReconnectTime) : base(_parent, _pointer, iSubscribeRate, iMonitorRate, iReconnectTime)
        {
            #region Local CTOR Variables

            if (_pointer is string) UserFriendlyName = (string)_pointer;
            ProgID = UserFriendlyName;
            BrowsePath = UserFriendlyName;
            Url = BrowsePath;
            if (_parent != null) DirectoryPath.AddRange(_parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
            VirtualOptions.Buffer = new BufferSettings(buffercallback);
            #endregion
        }

        #endregion

        #region Datachanged and Subscription Events
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            subscription.DataChanged += SubscriptionDataChanged;
            (subscription as VirtualSubscriptionBETA).InputItemsDataChanged += EVirtualServer_InputItemsDataChanged;
        }

        private void EVirtualServer_InputItemsDataChanged(object sender, List<EItem> ChangedItems)
        {
            OnPropertyChanged(ChangedItems, new System.ComponentModel.PropertyChangedEventArgs("InputSubscriptionUpdate"));
        }

        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            ISubscription temp = new VirtualSubscriptionBETA(this, sName, iUpdateRate);

            foreach (ISubscription sub in Subscriptions.ToList())
            {
                if (sub.Name == sName && sub.UpdateRate == iUpdateRate)
                {
                    bExists = true;
                    temp = sub;
                }
            }

            if (!bExists)
            {
                Subscriptions.Add(temp);
            }
            return temp;
        }
        #endregion

        #region Server Events
        public void AddServer(EServer server, bool input)
        {
            WrappedServer ws;
            WrappedServer.WrappedType wt = input ? WrappedServer.WrappedType.input : WrappedServer.WrappedType.output;
            Servers.TryGetValue(server.Url.ToLower(), out ws);
            if (ws == null)
            {
                Servers.Add(server.Url.ToLower(), new WrappedServer(server, input ? WrappedServer.WrappedType.input : WrappedServer.WrappedType.output));
                server.RunStartSequence = true;
                switch (wt)
                {
                    case WrappedServer.WrappedType.input:
                        server.PropertyChanged += InputServer_PropertyChanged;
                        break;
                    case WrappedServer.WrappedType.output:
                        server.PropertyChanged += OutputServer_PropertyChanged;
                        break;
                }
            }
            else
            {
                if (!ws.Type.HasFlag(wt))
                {
                    ws.Type |= wt;
                    switch (wt)
                    {
                        case WrappedServer.WrappedType.input:
                            server.PropertyChanged += InputServer_PropertyChanged;
                            break;
                        case WrappedServer.WrappedType.output:
                            server.PropertyChanged += OutputServer_PropertyChanged;
                            break;
                    }
                }
            }
        }

        private void InputServer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //No Calculated items are input items.  no need to run if the server is the calculation/unbridge server
            if (sender is EVirtualServer) return;

            if (!Connected) return;

            switch (e.PropertyName)
            {
                case "ServerState":
                    foreach (KeyValuePair<string, EVirtualItem> vitem in FlatItems)
                    {
                        vitem.Value.CheckStatus();
                    }
                    break;
                case "SubscriptionUpdate":
                    List<EItem> items = sender as List<EItem>;
                    List<ItemContainer> updatelist = new List<ItemContainer>();
                    // Adding directly to a list and firing the input items changed event out of the loop.
                    List<EItem> EventItems = new List<EItem>();
                    foreach (EItem item in items)
                    {
                        if (item.Alias == null) continue;
                        if (VirtualItemLookup.TryGetValue(item.Alias, out List<EVirtualItem> vitems))
                        {
                            foreach (EVirtualItem vItem in vitems)
                            {
                                if (!vItem.bBridge) continue;
                                if (vItem.Watchdog.Configured) vItem?.Watchdog.Check(true);

                                if (VirtualOptions.Buffer.Enabled)
                                {
                                    lock (vItem.BufferedValues) vItem.BufferedValues.Enqueue(new ItemVQT(item.Properties.Value, item.Properties.Quality, item.Properties.SourceTimestamp));
                                }
                                else
                                {
                                    if (vItem.Paused)
                                    {
                                        LogTrace.WriteInfo($"Calculated item {vItem.GetOriginalName} is paused.  No operation will take place.");
                                    }
                                    else
                                    {
                                        updatelist.Add(new ItemContainer(vItem, item.Properties.Value, item.Properties.Quality, item.Properties.SourceTimestamp));
                                        EventItems.Add(vItem);
                                    }
                                }
                            }
                        }
                    }
                    if (VirtualOptions.Buffer.Enabled || VirtualOptions.SampleValues)
                    {
                    }
                    else
                    {
                        WriteItems(updatelist);
                        SubscriptionDataChanged(null, EventItems);
                    }

                    // Always fire the input event to refresh all of the items on the calculation server that used this item as input
                    EVirtualServer_InputItemsDataChanged(null, items);
                    break;

                case "CalculationServerInputConnected":

                    break;
                case "ServerConnection":
                    EServer eserver = sender as EServer;

                    Dictionary<string, EItem> writeItems = new Dictionary<string, EItem>();
                    foreach (KeyValuePair<string, EVirtualItem> vitem in FlatItems)
                    {
                        vitem.Value.CheckStatus();
                        if (vitem.Value.DestinationItem is CSVItem)
                            writeItems[(vitem.Value.DestinationItem).GetItemIdentifier()] = vitem.Value.DestinationItem;
                    }

                    if (VirtualOptions.ServerConnectionStatus.SendServerConnectionStatus)
                    {
                        List<EVirtualItem> eitems = new List<EVirtualItem>();
                        foreach (KeyValuePair<string, EItem> pair in eserver.Items)
                        {
                            if (pair.Value.Alias != null && VirtualItemLookup.TryGetValue(pair.Value.Alias, out List<EVirtualItem> veitem))
                            {
                                foreach (EVirtualItem ve in veitem)
                                {
                                    eitems.Add(ve);
                                }
                            }
                        }
                        uint qualitytouse = eserver.Connected ? VirtualOptions.ServerConnectionStatus.ReconnectQuality : VirtualOptions.ServerConnectionStatus.DisconnectQuality;
                        SendConnectionStatusToDestination(eitems, qualitytouse);
                    }
                    break;
                case "MessageInfo":
                    OnPropertyChanged(sender, e);
                    break;
                case "ReconnectState":
                    break;
                case "Done":
                    List<EItem> outputItemList = sender as List<EItem>;
                    foreach (KeyValuePair<string, EVirtualItem> vitem in FlatItems)
                    {
                        vitem.Value.CheckStatus();
                    }
                    break;
                default:
                    System.Console.WriteLine("Property changed for server: " + (sender as EServer).UserFriendlyName);
                    System.Console.WriteLine("On computer: " + (sender as EServer).Computer.UserFriendlyName);
                    System.Console.WriteLine("Property: " + e.PropertyName);
                    System.Console.WriteLine("Server State: " + (sender as EServer).State.ToString());
                    break;
            }
        }

        #region Status Methods
        /// <summary>
        /// Sets either a custom quality code on all pollable items coming from this server
        /// or writes bad out of service or bad non specific to everything when the destination becomes unavailable.
        /// </summary>
        /// <param name="virtualitems"></param>
        /// <param name="qualitytouse"></param>
        private void SendConnectionStatusToDestination(List<EVirtualItem> virtualitems, uint qualitytouse)
        {
            if (VirtualOptions.Buffer.Enabled)
            {
                foreach (EVirtualItem vItem in virtualitems)
                {
                    lock (vItem.BufferedValues) vItem.BufferedValues.Enqueue(new ItemVQT(null, qualitytouse, DateTime.UtcNow));
                }
            }
            else
            {
                List<ItemContainer> updatelist = new List<ItemContainer>();
                foreach (EVirtualItem vItem in virtualitems)
                {
                    updatelist.Add(new ItemContainer(vItem, null, qualitytouse, DateTime.UtcNow));
                }
                WriteItems(updatelist);
            }
        }
        #endregion

        private void OutputServer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is EVirtualServer) return;
            if (!Connected) return;

            switch (e.PropertyName)
            {
                case "ServerState":
                    foreach (KeyValuePair<string, EVirtualItem> vitem in FlatItems)
                    {
                        vitem.Value.CheckStatus();
                    }
                    break;
                case "SubscriptionUpdate":
                    List<EItem> items = sender as List<EItem>;

                    List<EItem> outputItemList = new List<EItem>();
                    foreach (EItem item in items)
                    {
                        if (item.Alias == null) continue;
                        if (OutputVirtualItemLookup.TryGetValue(item.Alias, out List<EVirtualItem> vitems))
                        {
                            foreach (EVirtualItem vitem in vitems)
                            {
                                if (vitem.DestinationItem == item)
                                {
                                    outputItemList.Add(vitem as EItem);
                                    vitem.CheckStatus();
                                }
                            }
                        }
                    }

                    SubscriptionDataChanged(sender, outputItemList);
                    break;

                case "CalculationServerInputConnected":

                    break;
                case "ServerConnection":
                    List<EVirtualItem> cs = new List<EVirtualItem>();
                    EServer server = sender as EServer;
                    if (server.Connected)
                    {
                        System.Diagnostics.Debug.WriteLine("Output Server Connection:" + server.Connected);
                        foreach (KeyValuePair<string, EVirtualItem> vitem in FlatItems)
                        {
                            if (vitem.Value.DestinationItem == null) continue;
                            if ((vitem.Value.DestinationItem.Server == server) && !(vitem.Value.DestinationItem.Server is CSVSArchiveServer))
                            {
                                cs.Add(vitem.Value);
                            }
                            else if ((vitem.Value.DestinationItem.Server == server) && (vitem.Value.DestinationItem.Server is CSVSArchiveServer))
                            {
                                (server as CSVSArchiveServer).WriteConnectionQuality(false);
                            }
                        }
                        Synchronize(cs);
                        OnPropertyChanged(server, e);

                    }
                    break;
                case "MessageInfo":
                    OnPropertyChanged(sender, e);
                    break;
                case "ReconnectState":
                    break;
                case "Done":
                    foreach (KeyValuePair<string, EVirtualItem> vitem in FlatItems)
                    {
                        vitem.Value.CheckStatus();
                    }
                    break;
                default:
                    System.Console.WriteLine("Property changed for server: " + (sender as EServer).UserFriendlyName);
                    System.Console.WriteLine("On computer: " + (sender as EServer).Computer.UserFriendlyName);
                    System.Console.WriteLine("Property: " + e.PropertyName);
                    System.Console.WriteLine("Server State: " + (sender as EServer).State.ToString());
                    break;
            }
        }

        #endregion

        #region Item Reset

        private void ResetVirtualItem(List<EItem> vItems, int irate)
        {
            #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

            Dictionary<ISubscription, List<EItem>> subscriptionDictionary = new Dictionary<ISubscription, List<EItem>>();

            foreach (EVirtualItem item in vItems)
            {
                if (item.BufferedValues == null) item.BufferedValues = new SafeQueue<ItemVQT>();

                if (!subscriptionDictionary.ContainsKey(item.Subscription))
                    subscriptionDictionary.Add(item.Subscription, new List<EItem>());
                if (!subscriptionDictionary[item.Subscription].Contains(item))
                    subscriptionDictionary[item.Subscription].Add(item);

            }

            foreach (KeyValuePair<ISubscription, List<EItem>> pair in subscriptionDictionary)
            {
                try
                {
                    pair.Key.RemoveItems(pair.Value);
                }
                catch (Exception)
                {
                    // Pops up when calculation server is disconnected and updating
                }
            }

            SubscribeToItems(vItems, ref irate);

            #endregion
        }

        #endregion

        #region Threaded Events

        // Synchronize method will wait for all referenced servers to update their items before adding to this one.
        // This allows for subscription with polling of a sort regardless of server capability or connection type
        private void SampleAndSynchronize(List<EVirtualItem> virtualitems)
        {
            #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

            List<ItemContainer> updatelist = new List<ItemContainer>();
            List<EItem> eventList = new List<EItem>();
            HashSet<EItem> inputEvents = new HashSet<EItem>();

            foreach (EVirtualItem vitem in virtualitems)
            {
                if (!vitem.Enabled) continue;

                if (vitem.Paused) continue;

                if (vitem.InputItems.TrueForAll(i => (i is EItem) ? ((EItem)i).Server.Connected : false))
                {
                    foreach (Resource r in vitem.InputItems)
                    {
                        inputEvents.Add(r as EItem);
                    }

                    eventList.Add(vitem);       //EVirtualItem is an EItem as well
                    updatelist.Add(new ItemContainer(vitem, vitem.Properties.Value, vitem.Properties.Quality, vitem.Properties.SourceTimestamp));
                }
            }

            WriteItems(updatelist);

            // Do a blank item mimic with the timestamp and the current status of the first item in the list.
            foreach (EVirtualItem vitem in virtualitems)
            {
                if (!vitem.Enabled || vitem.Paused || vitem.DestinationItem == null) continue;
                EItem firstitem = vitem.InputItems[0] as EItem;

                ItemProperties newprops = vitem.DestinationItem.Properties;
                newprops.SourceTimestamp = firstitem.Properties.SourceTimestamp;
                newprops.Value = firstitem.Properties.Value;
                newprops.Quality = firstitem.Properties.Quality;

                vitem.DestinationItem.SetProperties(newprops);        // This will fire an event for this and any subscribed applications.
            }

            EVirtualServer_InputItemsDataChanged(null, inputEvents.ToList());
            virtualitems.ForEach(v => v.CheckStatus());         // Fire watchdog stuff after write cycle is done but before events
            SubscriptionDataChanged(null, eventList);
            #endregion
        }

        // Synchronize method will wait for all referenced servers to update their items before adding to this one.
        // This allows for subscription with polling of a sort regardless of server capability or connection type
        public void Synchronize(List<EVirtualItem> virtualitems)
        {
            List<ItemContainer> updatelist = new List<ItemContainer>();
            List<EItem> eventList = new List<EItem>();
            HashSet<EItem> inputEvents = new HashSet<EItem>();
            LogTrace.WriteInfo("Entering synchronize, Virtual item count: " + virtualitems.Count().ToString());
            foreach (EVirtualItem vitem in virtualitems)
            {
                if (!vitem.Enabled)
                {
                    continue;
                }
                if (vitem.InputItems.TrueForAll(i => (i is EItem) ? ((EItem)i).Server.Connected : false))
                {
                    foreach (Resource r in vitem.InputItems)
                    {
                        inputEvents.Add(r as EItem);
                    }
                    eventList.Add(vitem);       //EVirtualItem is an EItem as well
                    LogTrace.WriteInfo("item name: " + vitem.UserFriendlyName + "item value: " + vitem.Properties.GetValueAsString() + "item quality: " + vitem.Properties.Quality.ToString()); //debug
                    updatelist.Add(new ItemContainer(vitem, vitem.Properties.Value, vitem.Properties.Quality, vitem.Properties.SourceTimestamp));
                }
            }
            ReadItems(eventList);

            //Watchdog check updates were only put on the output buffered events for server completness. Watchdog doesnt follow the buffer rate.  its at a regular rate i.e. its own item.
            foreach (EVirtualItem vitem in virtualitems)
            {
                if (vitem.Watchdog.Configured) vitem?.Watchdog.Check(true);
            }

            foreach (ItemContainer ic in updatelist)
            {
                LogTrace.WriteInfo("item name: " + ic.Item.UserFriendlyName + "item value: " + ic.Value?.ToString() + "item quality: " + ic.Quality.ToString()); //debug
            }
            WriteItems(updatelist);

            EVirtualServer_InputItemsDataChanged(null, inputEvents.ToList());
            virtualitems.ForEach(v => v.CheckStatus());     // Fire watchdog stuff after write cycle is done but before events
            SubscriptionDataChanged(null, eventList);
        }

        #endregion

        #region Item Collection and Updates

        // Browse the subscription
        public override List<Resource> Browse(Resource rLevel)
        {
            if (!Connected) Connect();
            return Items.Values.Cast<Resource>().ToList();
        }

        public override bool CheckUpdateRate(ref int rate)
        {
            return false;
        }

        public override void Connect()
        {
            #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

            // Added for fullyconnect back in.  Will need to review why this was here in the first place
            Server_PropertyChangedLock = new object();
            Connected = true;
            State = ServerState.Asynchronous;

            // These are in here because currently there isn't a reset signal which then fires before a server connect
            if (Subscriptions.Count > 0) ResetServerEvents();

            foreach (EVirtualItem item in FlatItems.Values)
            {
                item.BufferedValues.MaxSize = VirtualOptions.Buffer.BufferSize;
            }

            VirtualOptions.Buffer.StartBuffering();

            Dictionary<int, List<EVirtualItem>> updategroups = Calculations.ReturnSubscriptionGrouping();
            foreach (KeyValuePair<int, List<EVirtualItem>> updategroup in updategroups)
            {
                List<EVirtualItem> updateitems = updategroup.Value;
                int updaterate = updategroup.Key;
                ISubscription subscription = AddSubscription("Calculations", true, ref updaterate);
                subscription.AddItems(updateitems.Cast<EItem>().ToList());
                subscription.EnableItems(true);
                subscription.DataChanged += Calculation_DataChanged;
                foreach (EVirtualItem vitem in updateitems)
                {
                    vitem.BridgeState = EVirtualItem.eBridgeState.BothConnected;
                    vitem.BridgeStatus = EVirtualItem.eBridgeStatus.GoodGood;
                    if (vitem.Watchdog.Configured) vitem.StartWatchdog();
                }
            }

            BState = BaseState.None;

            #endregion
        }

        private void Calculation_DataChanged(object sender, List<EItem> ChangedItems)
        {
            List<ItemContainer> updatelist = new List<ItemContainer>();
            List<EItem> eventList = new List<EItem>();
            foreach (EItem item in ChangedItems)
            {
                if (item.Watchdog.Configured) item.Watchdog.Check(true);
                eventList.Add(item);
                if (VirtualOptions.Buffer.Enabled)
                {
                    lock (item.BufferedValues) item.BufferedValues.Enqueue(new ItemVQT(item.Properties.Value, item.Properties.Quality, item.Properties.SourceTimestamp));
                }
                else
                {
                    if ((item as EVirtualItem).Paused)
                    {
                        LogTrace.WriteInfo($"Calculated item {item.GetOriginalName} is paused.  No operation will take place.");
                        eventList.Add(item);

                    }
                    else
                        updatelist.Add(new ItemContainer(item, item.Properties.Value, item.Properties.Quality, item.Properties.SourceTimestamp));
                }
            }
            if (VirtualOptions.Buffer.Enabled || VirtualOptions.SampleValues)
            {

            }
            else
            {
                WriteItems(updatelist);
            }
            SubscriptionDataChanged(null, eventList);
        }

        private void ResetServerEvents()
        {
            // These signals are gone due to being connected to an output instead of a temporary buffer.
            // OPC groups are avaiable via appref irrespective of the subscriptionmanager such that we can
            // create a subscription from scratch and shut off the old, then on successful creation, shut down and remove the original subscription
        }

        public override void Disconnect()
        {
            // Adding Stop monitoring in because it may not actually stop monitoring in this method
            VirtualOptions.Buffer.StopBuffering();
            StopMonitoring();
            try
            {
                foreach (ISubscription s in Subscriptions)
                {
                    (s as VirtualSubscriptionBETA).StopSyncReadThread();
                }
                FullyDisconnect();
            }
            catch (Exception)
            {
                LogTrace.WriteError("Error occurred removing shutdown event  " + UserFriendlyName);
            }
            State = ServerState.Disconnected;
            Connected = false;
        }

        #endregion

        #region WrappedBrowse Methods and Support

        public override void ReadItems(List<EItem> items)
        {
            #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

            Dictionary<EServer, List<EItem>> values = new Dictionary<EServer, List<EItem>>();
            foreach (EVirtualItem virtualitem in items)
            {
                foreach (EItem item in virtualitem.InputItems.Where(i => i is EItem))
                {
                    if (!values.ContainsKey(item.Server)) values.Add(item.Server, new List<EItem>());
                    values[item.Server].Add(item);
                }
            }

            // Now read items by server
            foreach (KeyValuePair<EServer, List<EItem>> pair in values)
            {
                pair.Key.ReadItems(pair.Value);
            }

            #endregion
        }

        #region WrappedBrowse Lists & Methods

        internal List<EItem> CreateWrappedItems(EItem wrappeditem)
        {
            #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

            List<EItem> virtualitems = new List<EItem>();

            return virtualitems;

            #endregion
        }

        internal List<EBranch> CreateWrappedBranches(EBranch wrappedbranch)
        {
            #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

            List<EBranch> virtualbranches = new List<EBranch>();

            return virtualbranches;

            #endregion
        }

        #endregion

        #endregion

        #region proxy methods

        public override bool StartMonitoring()
        {
            return true;
        }

        public override bool StopMonitoring()
        {
            return true;
        }
        #endregion

        #region Virtual Actions

        public void FullyDisconnect()
        {
            Connected = false;
            State = ServerState.Disconnected;
            if (Servers != null)
            {
                foreach (var servers in Servers.Values)
                {
                    servers.Server.Disconnect();
                }
            }
        }
        #endregion

        #region Item Actions


        #region Subscription Methods

        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            bool returner = true;
            if (Options.GroupEnable) return _SubscribeToItems(rItems, ref iUpdateRate);
            else
            {
                foreach (EItem item in rItems)
                {
                    returner = _SubscribeToItems(new List<EItem>() { item }, ref iUpdateRate);
                }
                return returner;
            }
        }


        private bool _SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

            if (rItems.Count == 0) return false;
            string sGroupName = iUpdateRate.ToString();
            SubscribeRate = iUpdateRate;
            // From here, we need to convert Virtual Items into Server specific items in a server specific subscription

            // Instead of 1 subscription per ratio, a subscription should exist for each server per ratio
            // synchonization should be taking place on the server level.
            Dictionary<EServer, List<EItem>> destinationDictionary = new Dictionary<EServer, List<EItem>>();
            Dictionary<EServer, List<EItem>> sourceDictionary = new Dictionary<EServer, List<EItem>>();

            // First go through the items and break up the output items into subscriptions
            foreach (EVirtualItem global in rItems)
            {
                if (!global.Enabled) continue;

                // Important - need this here as it does cause a crash if done below this
                if (global.Watchdog.Configured) global.StartWatchdog();

                global.Properties.ResultID = 0;
                foreach (EItem item in global.InputItems.Where(t => t is EItem))
                {
                    item.EnableOnAdd = true;
                    if (!destinationDictionary.ContainsKey(item.Server)) destinationDictionary.Add(item.Server, new List<EItem>());
                    // Dont add duplicates
                    if (!destinationDictionary[item.Server].Contains(item)) destinationDictionary[item.Server].Add(item);
                }

                if (global.DestinationItem != null)
                {
                    // Don't write TrendItems
                    if (global.DestinationItem is TrendItem) continue;
                    global.DestinationItem.EnableOnAdd = true;
                    if (!sourceDictionary.ContainsKey(global.DestinationItem.Server)) sourceDictionary.Add(global.DestinationItem.Server, new List<EItem>());
                    // Dont add duplicates
                    if (!sourceDictionary[global.DestinationItem.Server].Contains(global.DestinationItem)) sourceDictionary[global.DestinationItem.Server].Add(global.DestinationItem);
                }
            }

            if (Options.PollServer && !(Options as VirtualServerOptions).SampleValues)
            {
                foreach (KeyValuePair<EServer, List<EItem>> pair in sourceDictionary)
                {
                    AddServer(pair.Key, false);
                    if (!pair.Key.SubscriptionManager.Active && !pair.Key.IsReconnecting && !pair.Key.StartSequenceInitializing)
                    {
                        pair.Key.StartReconnect(0);
                    }
                }

                foreach (KeyValuePair<EServer, List<EItem>> pair in destinationDictionary)
                {
                    AddServer(pair.Key, true);
                    if (!pair.Key.SubscriptionManager.Active && !pair.Key.IsReconnecting && !pair.Key.StartSequenceInitializing)
                    {
                        pair.Key.StartReconnect(0);
                    }
                }

                foreach (EItem vItem in rItems)
                {
                    Timer timer;
                    bool timerTrigger = false;
                    if (!PollingTimerLookup.TryGetValue(vItem.Properties.UpdateRate, out timer))
                    {
                        timer = new Timer(SubscriptionPollTimerFired, vItem.Properties.UpdateRate, -1, -1);
                        PollingTimerLookup.Add(vItem.Properties.UpdateRate, timer);
                        PollingTimers.Add(timer, new HashSet<EVirtualItem>());
                        timerTrigger = true;
                    }
                    PollingTimers[timer].Add(vItem as EVirtualItem);
                    if (timerTrigger) timer.Change(vItem.Properties.UpdateRate, -1);
                }
            }
            else
            {
                // Now subscribe to output items
                foreach (KeyValuePair<EServer, List<EItem>> pair in sourceDictionary)
                {
                    AddServer(pair.Key, false);
                    pair.Key.SubscriptionManager.AddItems(iUpdateRate, pair.Value);
                    if (!pair.Key.SubscriptionManager.Active && !pair.Key.IsReconnecting && !pair.Key.StartSequenceInitializing)
                    {
                        pair.Key.StartReconnect(0);
                    }
                }

                // Now subscribe to input items
                foreach (KeyValuePair<EServer, List<EItem>> pair in destinationDictionary)
                {
                    AddServer(pair.Key, true);
                    pair.Key.SubscriptionManager.AddItems(iUpdateRate, pair.Value);
                    if (!pair.Key.SubscriptionManager.Active && !pair.Key.IsReconnecting && !pair.Key.StartSequenceInitializing)
                    {
                        pair.Key.StartReconnect(0);
                    }
                }

                // Sample values bypass the subscriptions and use a separate timer instead.
                if ((Options as VirtualServerOptions).SampleValues)
                {
                    foreach (EItem vItem in rItems)
                    {
                        Timer timer;
                        bool timerTrigger = false;
                        if (!PollingTimerLookup.TryGetValue(vItem.Properties.UpdateRate, out timer))
                        {
                            timer = new Timer(SubscriptionPollTimerFired, vItem.Properties.UpdateRate, -1, -1);
                            PollingTimerLookup.Add(vItem.Properties.UpdateRate, timer);
                            PollingTimers.Add(timer, new HashSet<EVirtualItem>());
                            timerTrigger = true;
                        }
                        PollingTimers[timer].Add(vItem as EVirtualItem);
                        if (timerTrigger) timer.Change(vItem.Properties.UpdateRate, -1);
                    }
                }
            }

            foreach (EItem item in rItems)
            {
                item.State = EItem.ItemState.Asynchronous;
                item.Properties.UpdateRate = iUpdateRate;
            }

            try
            {
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            catch (InvalidOperationException)
            {
                // Ensures it never crashes if the list is being read while trying to add to it
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }

            // Flattened lookups so items can always be found fastest without repeating anything
            try
            {
                foreach (EItem item in rItems)
                {
                    if (!FlatItems.ContainsKey(item.BrowsePath)) FlatItems.Add(item.BrowsePath, item as EVirtualItem);

                    foreach (Resource r in (item as EVirtualItem).InputItems)
                    {
                        if (!VirtualItemLookup.ContainsKey(r.Alias)) VirtualItemLookup.Add(r.Alias, new List<EVirtualItem>());
                        if (!VirtualItemLookup[r.Alias].Contains(item as EVirtualItem)) VirtualItemLookup[r.Alias].Add(item as EVirtualItem);
                    }

                    if ((item as EVirtualItem).DestinationItem != null)
                    {
                        if (!OutputVirtualItemLookup.ContainsKey((item as EVirtualItem).DestinationItem.Alias)) OutputVirtualItemLookup.Add((item as EVirtualItem).DestinationItem.Alias, new List<EVirtualItem>());
                        OutputVirtualItemLookup[(item as EVirtualItem).DestinationItem.Alias].Add(item as EVirtualItem);
                        (item as EVirtualItem).DestinationItem.Tag = item;  // Reverse lookup of the virtual item from the destination item
                    }

                }
            }
            catch (InvalidOperationException) { } // ignores a thread access problem, doesnt need to know something successfully synchronizing the input/output subscriptions.
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer == null ? "N/A" : Computer.UserFriendlyName);
            info.Source = GetType().Name;
            if (rItems.Count() == 1)
            {
                info.DestinationComputerName = null;
                info.MessageLevel = ResourceInfo.Level.Information;
                info.ErrorCode = 0x87000000;
                info.Description = "Subscribed to \"" + rItems[0].UserFriendlyName + "\" from " + rItems[0].Server.UserFriendlyName + ", "
                    + "and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                info.Date = DateTime.Now;
            }
            else
            {
                info.DestinationComputerName = null;
                info.MessageLevel = ResourceInfo.Level.Information;
                info.ErrorCode = 0x87000000;
                info.Description = "Subscribed " + rItems.Count().ToString() + " items from " + rItems[0].Server.UserFriendlyName + ", "
                    + "and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                info.Date = DateTime.Now;
            }
            ResourceInfo.EnqueueIfUnique(info);

            #endregion


            return true;
        }

        private void SubscriptionPollTimerFired(object state)
        {
            int timedKey = (int)state;
            Timer timer = PollingTimerLookup[timedKey];
            HashSet<EVirtualItem> vitems = PollingTimers[timer];
            if (VirtualOptions.SampleValues)
            {
                // If enabled will actually stop at every input item and sample the  current state for a regular poll rate
                SampleAndSynchronize(vitems.ToList());
                timer?.Change(timedKey, -1);
            }
            else
            {
                Synchronize(vitems.ToList());
                timer?.Change(timedKey, -1);
            }
        }

        public override void UnSubscribeToItems(List<EItem> rItems, bool bDeleteSubscription)
        {
            #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

            Dictionary<EServer, List<EItem>> inputDictionary = new Dictionary<EServer, List<EItem>>();
            Dictionary<EServer, List<EItem>> outputDictionary = new Dictionary<EServer, List<EItem>>();
            foreach (EVirtualItem vitem in rItems)
            {
                foreach (Resource r in vitem.InputItems.OfType<EItem>())
                {
                    if (!inputDictionary.ContainsKey((r as EItem).Server))
                    {
                        inputDictionary.Add((r as EItem).Server, new List<EItem>());
                    }
                    inputDictionary[(r as EItem).Server].Add(r as EItem);

                    if (VirtualItemLookup.ContainsKey(r.Alias))
                        VirtualItemLookup[r.Alias].Remove(vitem);
                }
                if (vitem.DestinationItem != null && !outputDictionary.ContainsKey(vitem.DestinationItem.Server))
                {
                    outputDictionary.Add(vitem.DestinationItem.Server, new List<EItem>());
                }
                if (vitem.DestinationItem != null) outputDictionary[vitem.DestinationItem.Server].Add(vitem.DestinationItem);
                ActiveItems.Remove(vitem);
            }


            foreach (KeyValuePair<EServer, List<EItem>> pair in inputDictionary)
            {
                // The sever will handle the removal
                pair.Key.UnSubscribeToItems(pair.Value, true);
            }

            foreach (KeyValuePair<EServer, List<EItem>> pair in outputDictionary)
            {
                // The sever will handle the removal
                pair.Key.UnSubscribeToItems(pair.Value, true);
            }


            #endregion
        }

        public override void RemoveSubscription(ISubscription Subscription)
        {
            #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

            if (!(Subscription is VirtualSubscriptionBETA))
            {
                LogTrace.WriteError("Cannot remove subscription from Calculation Server as it is not a calculation subscription");
                return;
            }
            (Subscription as VirtualSubscriptionBETA).Remove();
            Subscriptions.Remove(Subscription);
            ActiveItems = ActiveItems.Except(Subscription.Items).ToList();
            #endregion
        }

        #endregion

        #endregion

        #region BufferedWriting

        private void buffercallback(object state)
        {
            List<EItem> updateItems = FlatItems.Values.Cast<EItem>().ToList();

            WriteItemsBuffered(updateItems);
            SubscriptionDataChanged(null, updateItems);
            VirtualOptions.Buffer.BufferTimer.Change(VirtualOptions.Buffer.BufferWriteRate, -1);
        }

        public bool WriteItemsBuffered(List<EItem> virtualitems)
        {
            List<ItemContainer> updateBuffer = new List<ItemContainer>();
            Dictionary<string, HashSet<EItem>> servers = new Dictionary<string, HashSet<EItem>>();
            // Cycle through once to update the values on each of the output items to our "calculated" items

            foreach (EItem item3 in virtualitems)
            {
                if ((item3 as EVirtualItem).Paused)
                {
                    LogTrace.WriteInfo($"Calculated item {item3.GetOriginalName} is paused.  Values will be buffered but no write operation will take place.");
                    continue;
                }

                if (((EVirtualItem)item3).DestinationItem == null) continue;
                ((EVirtualItem)item3).DestinationItem.BufferedValues.Clear();
                int count = 0;
                lock (item3.BufferedValues)
                {
#if DEBUG

                    Debug.WriteLine($"VirtualItem buffersize before write: {item3.BufferedValues.Count}");
                    LogTrace.WriteInfo($"Item: {item3.BrowsePath} buffersize before write: {item3.BufferedValues.Count}");
#endif
                    foreach (ItemVQT val in item3.BufferedValues)
                    {
                        // This ensures that we only ever update as many values as we should per write call
                        if (count == VirtualOptions.Buffer.UpdatesPerCall)
                        {
                            break;
                        }
                        count++;
                        ((EVirtualItem)item3).DestinationItem.BufferedValues.Enqueue(val);

                        if (!servers.ContainsKey((item3 as EVirtualItem).DestinationItem.Server.Url.ToLower()))
                        {
                            servers.Add((item3 as EVirtualItem).DestinationItem.Server.Url.ToLower(), new HashSet<EItem>());
                        }
                        servers[(item3 as EVirtualItem).DestinationItem.Server.Url.ToLower()].Add((item3 as EVirtualItem).DestinationItem);
                    }
                }
#if DEBUG

                Debug.WriteLine($"Destination buffersize before write: {(item3 as EVirtualItem).DestinationItem.BufferedValues.Count}");
                LogTrace.WriteInfo($"destination Item: {(item3 as EVirtualItem).DestinationItem.BrowsePath} buffersize before write: {(item3 as EVirtualItem).DestinationItem.BufferedValues.Count}");
#endif
            }

            foreach (KeyValuePair<string, HashSet<EItem>> pair in servers)
            {
                if (!Servers.ContainsKey(pair.Key)) continue;
                EServer server = Servers[pair.Key].Server;
                (server as IBufferedWrite)?.WriteItemsBuffered(pair.Value.ToList());
                foreach (var item in pair.Value)
                {
                    if (item.Properties.ResultID == 0)      // Need the error code to do this
                    {
                        if (OutputVirtualItemLookup.TryGetValue(item.Alias, out List<EVirtualItem> outputitems))
                        {
                            foreach (EVirtualItem item2 in outputitems)
                            {
                                while (item.BufferedValues.Count > 0)
                                {
                                    ItemVQT val2 = item.BufferedValues.Dequeue();
                                    ItemVQT val = item2.BufferedValues.Dequeue();
                                    if (Options.SetValueOnSuccessfulylWrite)
                                    {
                                        ItemProperties props = item.Properties;
                                        props.SourceTimestamp = val2.SourceTimeStamp;
                                        props.Value = val2.Value;
                                        props.Quality = val2.Quality;
                                        item2.DestinationItem.SetProperties(props);
                                        (item2 as EItem).SetProperties(props);
                                    }

                                }
                                LogTrace.WriteInfo($"Item: {item2.BrowsePath} buffersize AFTER write: {item2.BufferedValues.Count}");
                                LogTrace.WriteInfo($"Destination Item: {item2.DestinationItem.BrowsePath} buffersize AFTER write: {item2.DestinationItem.BufferedValues.Count}");

                            }
                        }

                    }
                    else
                    {
                        Debug.WriteLine("21060721 - Results " + item.Properties.ResultID.ToString());
                    }
                }
            }
            return true;
        }

        #endregion

        #region These items basically don't exist in this form.

        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            VirtualSubscriptionBETA vb = subscription as VirtualSubscriptionBETA;
            foreach (EVirtualItem vitem in vb.Items)
            {
                // this could have bugs when input/output items are on the same server, worth a start
                foreach (EItem item in vitem.InputItems.Where(t => t is EItem))
                {
                    if (!item.Server.Connected) continue;
                    ISubscription itemsSubscription = item.Subscription;
                    item.Server.RemoveDataChangedEvent(itemsSubscription);
                    itemsSubscription.DataChanged -= vb.InputDataChanged;
                }

                if (vitem.DestinationItem != null)
                {
                    if (!vitem.DestinationItem.Server.Connected) continue;
                    ISubscription itemsSubscription = vitem.DestinationItem.Subscription;
                    vitem.DestinationItem.Server.RemoveDataChangedEvent(itemsSubscription);
                    itemsSubscription.DataChanged -= vb.DestinationDataChanged;
                }
            }
            subscription.DataChanged -= this.SubscriptionDataChanged;
        }

        internal override void ReSubscribeItems()
        {



        }

        public override List<EItem> WriteItems(List<ItemContainer> itemstowrite)
        {
            Dictionary<string, List<ItemContainer>> servers = new Dictionary<string, List<ItemContainer>>();
            // Cycle through once to update the values on each of the output items to our "calculated" items
            foreach (ItemContainer keyPair in itemstowrite)
            {
                EVirtualItem vitem = keyPair.Item as EVirtualItem;

                if ((vitem.Paused))
                {
                    LogTrace.WriteInfo($"Calculated item {vitem.GetOriginalName} is paused.  No operation will take place.");
                    continue;
                }

                object val = vitem.CalculateNew(vitem.InputItems);
                if (vitem.DestinationItem != null)
                {
                    uint quality = vitem.Properties.Quality;
                    DateTime timestamp = vitem.Properties.SourceTimestamp;


                    if (vitem.bBridgewithoutCalculator)
                    {
                        if (keyPair.Quality == VirtualOptions.ServerConnectionStatus.DisconnectQuality || keyPair.Quality == VirtualOptions.ServerConnectionStatus.ReconnectQuality)
                            val = keyPair.Value; // Enforce the container's value for connection status qualities
                        quality = keyPair.Quality;
                        timestamp = keyPair.SourceTimeStamp;
                    }
                    if (!servers.ContainsKey(vitem.DestinationItem.Server.Url.ToLower()))
                    {
                        servers.Add(vitem.DestinationItem.Server.Url.ToLower(), new List<ItemContainer>());
                    }

                    servers[vitem.DestinationItem.Server.Url.ToLower()].Add(new ItemContainer(vitem.DestinationItem, val, quality, timestamp));
                }
                else
                {
                    Debug.WriteLine("No destination item, skipping item " + vitem.GetItemIdentifier());
                    // This change to the properties wont fire an event for the item values automatically; needed to update items with watchdogs when no destination item exists
                    ItemProperties props = vitem.Properties;
                    props.SourceTimestamp = DateTime.Now;
                    props.Value = val;
                    props.Quality = (uint)0xC0;
                    (vitem as EItem).SetProperties(props);           // This will fire an event for this server and any subscribed applications.

                    SubscriptionDataChanged(null, new List<EItem>() { vitem });       // This will fire an event within the virtual server itself so we don't have to wait for the watchdog
                                                                                      // timers to fire an update, or depend on the destination items firing events
                }
                Console.WriteLine($"item update:. Writing {keyPair.Value?.ToString()}");
            }

            // Cycle through and write the now updated items to the destination servers by server
            foreach (KeyValuePair<string, List<ItemContainer>> pair in servers)
            {
                if (!Servers.ContainsKey(pair.Key)) continue;
                EServer server = Servers[pair.Key].Server;
                List<EItem> result;
                System.Diagnostics.Debug.WriteLine("Write Time: " + DateTime.Now.ToString());
                result = server.WriteItems(pair.Value);

                foreach (ItemContainer itemPair in pair.Value)
                {
                    if (itemPair.Item.Properties.ResultID == 0)
                    {
                        if (OutputVirtualItemLookup.TryGetValue(itemPair.Item.Alias, out List<EVirtualItem> virtualitems))
                        {
                            foreach (EVirtualItem vitem in virtualitems)
                            {
                                CheckForBufferClear(itemPair.Item, vitem);
                                if (Options.SetValueOnSuccessfulylWrite)
                                {
                                    ItemProperties props = vitem.DestinationItem.Properties;
                                    props.SourceTimestamp = itemPair.SourceTimeStamp;
                                    props.Value = itemPair.Value;
                                    props.Quality = itemPair.Quality;
                                    vitem.DestinationItem.SetProperties(props);        // This will fire an event for any subscribed application.
                                    (vitem as EItem).SetProperties(props);           // This will fire an event for this server and any subscribed applications.
                                }
                            }
                        }
                    }
                }
            }
            return new List<EItem>();
        }

        private void CheckForBufferClear(EItem item, EVirtualItem eVirtualItem)
        {
            if (eVirtualItem.Archiving)
            {
                if (item.Server is CSVServerOLD)
                {
                    if ((item.Server as CSVServerOLD).Settings.bArchiveTotalLimit && !(item.Server as CSVServerOLD).Settings.bArchiveTotalLimitBuffer)
                    {
                        eVirtualItem.BufferedValues.Clear();
                        eVirtualItem.BridgeWithoutCalculate();
                    }
                }
                else if (item.Server is CSVSArchiveServer)
                {
                    if ((item.Server as CSVSArchiveServer).Settings.bArchiveTotalLimit && !(item.Server as CSVSArchiveServer).Settings.bArchiveTotalLimitBuffer)
                    {
                        eVirtualItem.BufferedValues.Clear();
                        eVirtualItem.BridgeWithoutCalculate();
                    }
                }
            }
        }

        public override bool CheckForDisconnection(uint errorcode)
        {
            // Checks for disconnection on any server the virtual items is using to write its items
            foreach (var server in Servers.Values)
            {
                if (server.Server.CheckForDisconnection(errorcode)) return true;
            }
            return false;
        }


        #endregion

        #region XML Serialization

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

            UserFriendlyName = reader.GetAttribute("Name");
            ProgID = UserFriendlyName;
            BrowsePath = UserFriendlyName;
            Url = BrowsePath;

            Alias = reader.GetAttribute("Alias");
            Parent = Computer = new EComputer(null, "localhost");

            if (reader.IsEmptyElement) return;

            while (reader.Read() && reader.IsStartElement())
            {
                if (reader.Name == "Branch")
                {
                    XmlReader subtree = reader.ReadSubtree();
                    subtree.Read(); // Move to root of subtree, or else you get an Xml error
                    VirtualBranch branch = new VirtualBranch();
                    XmlSerializer deserializer = new XmlSerializer(typeof(VirtualBranch));
                    branch = deserializer.Deserialize(subtree) as VirtualBranch;
                    branch.Parent = this;
                    branch.DirectoryPath.InsertRange(0, this.DirectoryPath);
                    this.Branches.Add(branch.GetIdentifier(), branch);
                    if (branch.GetOriginalName == "Calculations") Calculations = branch;
                }
                if (reader.Name == "Item" && reader.IsStartElement())
                {
                    EVirtualItem item = new EVirtualItem();
                    XmlSerializer deserializer = new XmlSerializer(typeof(EVirtualItem));
                    item = deserializer.Deserialize(reader) as EVirtualItem;
                    item.Parent = this;
                    item.DirectoryPath.InsertRange(0, this.DirectoryPath);
                    this.Items.Add(item.GetItemIdentifier(), item);
                }
            }
            #endregion

            foreach (Resource item in EnumerateResources())
                if (item is EItem)
                {
                    (item as EItem).Server = this;
                    if ((item as EVirtualItem).bBridge)
                        this.FlatItems.Add(item.BrowsePath, item as EVirtualItem);
                }
                else if (item is EBranch) (item as EBranch).Server = this;

            VirtualOptions.Buffer = new BufferSettings(buffercallback);
        }

        public void WriteXml(XmlWriter writer)
        {
            #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

            // Write name of server
            writer.WriteAttributeString("Name", BrowsePath);

            // Write the alias as well
            writer.WriteAttributeString("Alias", Alias);

            // Recursivley write sub branches and then items
            if (Branches.Count == 0)
            {
                // This will only trigger if writing a virtual server that writes the flat list
                foreach (EVirtualItem item in FlatItems.Values)
                {   // Create xml serialzer without with knowledge of types in project using deep reflection
                    XmlSerializer itemSerializer = new XmlSerializer(item.GetType());

                    // Serialize to stream
                    itemSerializer.Serialize(writer, item);
                }
            }
            else
            {
                foreach (KeyValuePair<string, EBranch> pair in Branches)
                {
                    if (pair.Value is DiagnosticBranch) continue;      // If current branch is a diagnostic branch, skip this branch. No need of serializing server internals

                    // Create xml serialzer without with knowledge of types in project using deep reflection
                    XmlSerializer branchSerializer = new XmlSerializer(pair.Value.GetType());

                    // Serialize to stream
                    branchSerializer.Serialize(writer, pair.Value);
                }

                // Write the Items
                foreach (KeyValuePair<string, EItem> pair in Items)
                {
                    // Create xml serialzer without with knowledge of types in project using deep reflection
                    XmlSerializer itemSerializer = new XmlSerializer(pair.Value.GetType());

                    // Serialize to stream
                    itemSerializer.Serialize(writer, pair.Value);
                }
            }
            #endregion

        }

        #endregion

        #region Classes

        #region Virtual Connection Classes

        [Serializable]
        public class CalculatedItems : IXmlSerializable
        {
            #region XML Serialization

            public Dictionary<int, List<EVirtualItem>> ReturnSubscriptionGrouping()
            {
                Dictionary<int, List<EVirtualItem>> returner = new Dictionary<int, List<EVirtualItem>>();

                foreach (EVirtualItem item in Items.Values)
                {
                    // Attach to monitoring, or input signal for calculation if it has one
                    if (!returner.ContainsKey(item.Properties.UpdateRate))
                        returner.Add(item.Properties.UpdateRate, new List<EVirtualItem>());
                    returner[item.Properties.UpdateRate].Add(item);
                }
                return returner;
            }

            public System.Xml.Schema.XmlSchema GetSchema()
            {
                return null;
            }

            public Dictionary<string, EVirtualItem> Items { get; set; } = new Dictionary<string, EVirtualItem>();

            public void ReadXml(XmlReader reader)
            {
                #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

                // Loop through all items and deserialize
                while (reader.Read() && reader.IsStartElement())
                {
                    EVirtualItem item = new EVirtualItem();

                    // Create serializer from item
                    XmlSerializer serializer = new XmlSerializer(typeof(EVirtualItem));

                    // Deserialize to assign to object
                    item = serializer.Deserialize(reader) as EVirtualItem;
                    item.bBridgewithoutCalculator = false; // Unbridge server has this enabled by default for OPC client items, this allows the items to be visual on this with function without the bridging tag
                    // Add to items
                    if (!Items.ContainsKey(item.OriginalExpression.ToLower())) Items.Add(item.OriginalExpression.ToLower(), item);
                }
                #endregion
            }

            public void WriteXml(XmlWriter writer)
            {
                #region Local Resource.CallCounter(System.Reflection.MethodBase.GetCurrentMethod())

                foreach (EVirtualItem item in Items.Values)
                {   // Create xml serialzer without with knowledge of types in project using deep reflection
                    XmlSerializer serializer = new XmlSerializer(item.GetType());

                    // Serialize to stream
                    serializer.Serialize(writer, item);
                }
                #endregion
            }

            #endregion

        }

        #endregion

        #region Virtual Server Options Class

        [Serializable]
        public class VirtualServerOptions : ServerOptions
        {
            public BufferSettings Buffer { get; set; }
            public ServerDisconnectionSettings ServerConnectionStatus { get; set; } = new ServerDisconnectionSettings();

            // Will convert to a sampling method in the options for polling servers
            public bool SampleValues { get; set; } = false;
        }

        [Serializable]
        public class ServerDisconnectionSettings
        {
            public bool SendServerConnectionStatus { get; set; } = false;
            public uint DisconnectQuality { get; set; } = 0x36;
            public uint ReconnectQuality { get; set; } = 0x37;
        }

        #endregion

        #region Buffer Settings Class
        [Serializable]
        public class BufferSettings
        {
            [XmlIgnore][NonSerialized] private Timer m_BufferTimer;
            [XmlIgnore] public Timer BufferTimer { get { return m_BufferTimer; } private set { } }

            [XmlAttribute] public bool Enabled { get; set; } = false;
            [XmlAttribute] public int BufferSize { get; set; } = 10000;
            [XmlAttribute] public int BufferWriteRate { get; set; } = 1000;

            [XmlAttribute] public int UpdatesPerCall { get; set; } = 20;

            public BufferSettings()
            {
            }
            public BufferSettings(TimerCallback callback)
            {
                m_BufferTimer = new Timer(callback);
            }
            //Using callback as a param instead for dependency injection so we don't have to deal with event handling
            public void SetCallback(TimerCallback callback)
            {
                m_BufferTimer = new Timer(callback);
            }

            public void StartBuffering()
            {
                if (Enabled) BufferTimer?.Change(BufferWriteRate, -1);
            }

            public void StopBuffering()
            {
                BufferTimer?.Change(-1, -1);
            }
        }
        #endregion

        #endregion

        public class WrappedServer
        {
            #region CTOR
            public WrappedServer(EServer server, WrappedType input)
            {
                Type = input;
                Server = server;
            }

            #endregion
            #region Public Definitions
            [Flags]
            public enum WrappedType { input = 1, output = 2, both = input | output };
            public WrappedType Type { get; set; }
            public EServer Server { get; set; }

            #endregion
        }
        private object Server_PropertyChangedLock = new object();

        #region Dictionaries
        // All items being subscribed are in flat form, enumerate through all items and find the subscribed items.  Faster to enumerate than extract.
        public Dictionary<string, EVirtualItem> FlatItems = new Dictionary<string, EVirtualItem>();

        // All Items (input or output) with their reference objects
        public Dictionary<string, List<EVirtualItem>> VirtualItemLookup = new Dictionary<string, List<EVirtualItem>>();
        public Dictionary<string, List<EVirtualItem>> OutputVirtualItemLookup = new Dictionary<string, List<EVirtualItem>>();
        private Dictionary<int, Timer> PollingTimerLookup = new Dictionary<int, Timer>();
        private Dictionary<Timer, HashSet<EVirtualItem>> PollingTimers = new Dictionary<Timer, HashSet<EVirtualItem>>();
        #endregion
    }
}
