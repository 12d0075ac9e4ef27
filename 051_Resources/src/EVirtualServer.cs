using CommonInterfaces;
using DebuggingTools;
using LiteInterfaces;
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Resources
{
    /// <summary>
    /// A virtual server with no OPC connection of its own: its subscriptions mirror subscriptions
    /// held by the real servers in Servers, and its items are activated or deactivated as those
    /// servers connect and disconnect.
    /// </summary>
    [Serializable]
    public class EVirtualServer : EServer
    {
        /// <summary>
        /// List of all non virtual EServers these virtual items use for their inputs and destinations.
        /// </summary>
        public List<EServer> Servers => _Servers;

        /// <summary>
        /// List of all non virtual EServers these virtual items use for their inputs and destinations.
        /// </summary>
        private List<EServer> _Servers { get; set; }

        /// <summary>
        /// Chains to the full constructor with a subscribe rate of 1000, a monitor rate of 500 and
        /// a reconnect time of 10.
        /// </summary>
        public EVirtualServer(Resource parent, Object pointer) : this(parent, pointer, 1000, 500, 10)
        {

        }

        /// <summary>
        /// Serializes the reactivation pass in Server_PropertyChanged. Connect replaces this
        /// object, so a pass that is still running under the old lock does not block a pass under
        /// the new one.
        /// </summary>
        object Server_PropertyChangedLock = new object();

        /// <summary>
        /// Set to true to enable a group of input items to read their values before synchronization with destination items.
        /// </summary>
        bool m_groupenable { get; set; } = true;

        public EVirtualServer(Resource _parent, Object _pointer, int iSubscribeRate, int iMonitorRate, int iReconnectTime)
            : base(_parent, _pointer, iSubscribeRate, iMonitorRate, iReconnectTime)
        {
            // Created before any AddServer call, because AddServer reads and appends to this list.
            _Servers = new List<EServer>();

            // A non-string pointer leaves UserFriendlyName as the base constructor set it, and the
            // names below then copy that value.
            if (_pointer is string) UserFriendlyName = (string)_pointer;
            // ProgID, BrowsePath, GuiFriendlyName and Url all take the same name, because there is
            // no real program id or address to use.
            ProgID = UserFriendlyName;
            BrowsePath = UserFriendlyName;
            GuiFriendlyName = UserFriendlyName;
            Url = BrowsePath;
            // The directory path is the parent's path followed by this server's own entry. A null
            // parent gives a single-entry path.
            if (_parent != null)
                this.DirectoryPath.AddRange(_parent.DirectoryPath);
            this.DirectoryPath.Add(new BrowseObject(this.GetType(), UserFriendlyName));
        }

        /// <summary>
        /// If the subscription object is not a virtual subscription, then it will pass the buck onto the base method otherwise attach the connecivity monitoring
        /// towards the input items events and the connectivity monitoring to the value change events for the virtual items.
        /// </summary>
        /// <param name="subscription"></param>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            // Listen for DC related to CalcServerSubscriptions Mirrorred Subscription.
            //
            subscription.DataChanged += new DataChange(SubscriptionDataChanged);

            // Listen to Data Change on source items in the subscription and update input flag and int for TABLE tags
            //
            (subscription as VirtualSubscription).InputItemsDataChanged += new DataChange(EVirtualServer_InputItemsDataChanged);
        }

        /// <summary>
        /// Raised by the virtual subscription when its source items change. It is forwarded with
        /// the changed item list as sender, so listeners get the items instead of this server.
        /// </summary>
        private void EVirtualServer_InputItemsDataChanged(object sender, List<EItem> ChangedItems)
        {
            // Update UI and monitoring of each item representing a change occurred.
            //
            OnPropertyChanged(ChangedItems, new PropertyChangedEventArgs("InputSubscriptionUpdate"));
        }

        /// <summary>
        /// Adds a subscription, note: This operates on this EServer type CalculationServer which is not a real OPC server!
        /// that accordingly this subscription is only a Mirrored subscription which is monitored to update all items in the
        /// Mirrored subscription which are virtual where the mirrored subscription in turn has an association to a subscription
        /// in another EServer object which can legitmately subscribe to an OPC server.
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="active"></param>
        /// <param name="iUpdateRate"></param>
        /// <param name="bExists"></param>
        /// <returns></returns>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            // Create the subscription and add it to manage it.
            //
            ISubscription subscription = new VirtualSubscription(this, sName, iUpdateRate);

            // Cycle through all subscriptions this calcserver has and see if the subscription already exists.
            //
            foreach (ISubscription current in Subscriptions.Values)
            {
                // Compare the subscription names.
                //
                if (current.Name == sName && current.UpdateRate == iUpdateRate)
                {
                    // Indicate we found the subscription was added before and we set it to the variable
                    //
                    bExists = true;
                    // When several stored subscriptions match, the last one found wins. The
                    // freshly constructed VirtualSubscription is then dropped without being added.
                    subscription = current;
                }
            }

            // Determine whether we found the subscription we need to add here, add it and indicate whether its active, if yes, add a subscription in every other server thats on
            // the same specified update rate.
            if (!bExists)
            {
                // The dictionary is keyed by name only. A subscription with the same name but a
                // different rate is not added, yet the new object is still returned.
                Subscriptions.TryAdd(subscription.Name, subscription);
            }
            return subscription;
        }


        /// <summary>
        /// Connects the real server first if needed, so that its AddSubscription runs against a
        /// live connection. iUpdateRate and bExists come back as that server sets them.
        /// </summary>
        public ISubscription AddInnerSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists, EServer server)
        {
            // Create the subscription and add it to manage it.
            //
            if (!server.Connected)
                server.Connect();

            ISubscription subscription = server.AddSubscription(sName, active, ref iUpdateRate, ref bExists);

            return subscription;
        }

        /// <summary>
        /// Safe to call repeatedly. The list check stops duplicate entries.
        /// </summary>
        public void AddServer(EServer server)
        {
            // Check to append this server to this.Servers such that they are managed by this EServer as inputs or destinations.
            //
            if (!_Servers.Contains(server))
                _Servers.Add(server);

            // Removing the handlers before adding them keeps exactly one subscription per server.
            // Without this, each call would add another handler and every event would run once
            // more.
            server.PropertyChanged -= new PropertyChangedEventHandler(Server_PropertyChanged);
            server.Computer.PropertyChanged -= new PropertyChangedEventHandler(Computer_PropertyChanged);

            server.PropertyChanged += new PropertyChangedEventHandler(Server_PropertyChanged);
            server.Computer.PropertyChanged += new PropertyChangedEventHandler(Computer_PropertyChanged);
        }

        /// <summary>
        /// Reset only the selected item
        /// 
        /// This function will know if any items are not connected either by the tag or input item server, or indeed if the item is not subscribed anymore
        /// because it has been completed as a bridge or it has been that the item has been disconnected or de-activated.
        /// 
        /// Note a calcomponent is either a bridge (condition) or callback component.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Server_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These locals are shared by several switch cases, so they are declared once at the
            // top of the method.
            Dictionary<int, List<EItem>> ItemsToReactivate;
            bool all_input_items_connected;
            int key;
            List<CSVItem> items;
            EServer server;
            List<EItem> inputitems;

            // Events from other virtual servers are ignored, because only real servers drive
            // reactivation here.
            if (sender is EVirtualServer)
                return;

            switch (e.PropertyName)
            {
                // Server state changes are passed on to this server's own listeners unchanged.
                case "ServerState":
                    OnPropertyChanged(sender, e);
                    break;

                // Subscription updates are ignored here because they happen often and need no
                // action.
                case "SubscriptionUpdate":
                    return;

                // Sent when a real server has connected. Each virtual item whose inputs and
                // destination are all connected and resubscribed is queued for resubscription,
                // grouped by update rate. Every other item is deactivated.
                case "CalculationServerInputConnected":

                    // Holding the lock stops two connect notifications from queueing and
                    // resubscribing the same items at once.
                    lock (Server_PropertyChangedLock)
                    {
                        // Create dictionary for items to be re-subscribed in groups
                        //
                        ItemsToReactivate = new Dictionary<int, List<EItem>>();

                        // Enumerate the subscriptions to obtain it's items
                        //
                        foreach (VirtualSubscription subscription in Subscriptions.Values)
                        {
                            // Enumerate the items
                            //
                            foreach (EVirtualItem virtualItem in subscription.Items.ToList().Where(t => t is EVirtualItem))
                            {
                                // Validate all inner items are connected & resubscribed
                                //
                                all_input_items_connected = false;

                                //
                                // Check the inputs are all connected
                                //
                                foreach (EItem input in virtualItem.InputItems.Where(t => t is EItem))
                                {
                                    // Despite its name, all_input_items_connected is set to true
                                    // when an input is NOT ready. True means the item has to be
                                    // deactivated.
                                    if (!input.Server.Connected || !input.Server.FinishedResubscribing)
                                        all_input_items_connected = true;
                                }

                                //
                                // Check the destination items is connected either.
                                //
                                if (virtualItem.DestinationItem != null && !(virtualItem.DestinationItem is TrendItem))
                                {
                                    // Trend destinations are not checked, so a trend item's own
                                    // server never blocks reactivation.
                                    if (!virtualItem.DestinationItem.Server.Connected || !virtualItem.DestinationItem.Server.FinishedResubscribing)
                                        all_input_items_connected = true;
                                }

                                // Every input and the destination are ready, so the item may be
                                // reactivated.
                                if (!all_input_items_connected)
                                {
                                    // Reactivate the items
                                    //
                                    key = virtualItem.Properties.UpdateRate;

                                    // Check to reactivate the item
                                    //
                                    if ((virtualItem.Active == false && virtualItem.Enabled)
                                        || (virtualItem.Active == false && virtualItem.DestinationItem != null
                                        && (virtualItem.DestinationItem is CSVItem || virtualItem.DestinationItem is SQLItem)))
                                    {
                                        // Check we instantiated the list in dictionary for the given rate
                                        //
                                        if (!ItemsToReactivate.ContainsKey(key)) ItemsToReactivate.Add(key, new List<EItem>());

                                        // Check to append the virtual item to the list in dictionary for the given rate
                                        //
                                        if (!ItemsToReactivate[key].Contains(virtualItem)) ItemsToReactivate[key].Add(virtualItem);
                                    }
                                    else
                                    {
                                        // Check just before the item needs to reactivate that it's anly ever only in this order if the item is in a fail state
                                        //
                                        virtualItem.CheckStatus();
                                    }
                                }
                                else
                                {
                                    // The input or destination item is not connected or subscribed therefore deactivating the virtual item which is dependant on those inputs
                                    //

                                    // Check to deactivate the item
                                    //
                                    if (virtualItem.Active == true) virtualItem.Active = false;

                                    // Check just before the item needs to deactivate that it's anly ever only in this order if the item is in a fail state
                                    //
                                    virtualItem.CheckStatus();
                                }
                            }
                        }

                        // Cycle through the dictionary 
                        //
                        foreach (KeyValuePair<int, List<EItem>> itemset in ItemsToReactivate)
                        {
                            // A failure in one rate group is logged and does not stop the
                            // remaining groups from being resubscribed.
                            try
                            {
                                // key is set here only to record which rate group is being
                                // processed.
                                key = itemset.Key;
                                // Re-subscribe the items
                                //
                                ResetVirtualItem(itemset.Value, itemset.Key);
                            }
                            catch (Exception)
                            {
                                // To see if items needed to be returned
                                //
                                Debugging.LogTrace.WriteError($"16092701 - There was a problem trying to subscribe to the item: {itemset.Value.Count()}");
                            }
                        }
                    }
                    // The connect handling ends here. Items that were not queued have already been
                    // deactivated or had their status checked.
                    break;

                // Sent when a real server connects or disconnects. It first records the change on
                // CSV destinations, then deactivates any virtual item that has a disconnected
                // input or destination. Nothing is resubscribed here.
                case "ServerConnection":
                    // items is not used in this branch. The CSV destinations are collected into
                    // inputitems instead.
                    items = new List<CSVItem>();
                    // sender is a real server here, because a virtual server sender was rejected
                    // at the top of the method.
                    server = (sender as EServer);
                    inputitems = new List<EItem>();
                    // add items to fire off record of eServer connectivity
                    foreach (ISubscription isub in server.Subscriptions.Values)
                    {
                        // Real items point back to their virtual item through Tag. Only virtual
                        // items with a CSV destination are collected.
                        foreach (EItem item in isub.Items)
                        {
                            // Tag is a virtual item only for real items that feed a virtual item,
                            // so other items are skipped.
                            if (item.Tag is EVirtualItem && (item.Tag as EVirtualItem).DestinationItem != null && (item.Tag as EVirtualItem).DestinationItem is CSVItem)
                            {
                                // The list holds CSV destination items, even though it is named
                                // inputitems.
                                inputitems.Add((item.Tag as EVirtualItem).DestinationItem as CSVItem);
                            }
                        }
                    }
                    // The recording settings of the first item's server are applied to the whole
                    // list, so this assumes all these CSV items share one server.
                    if (inputitems.Count() > 0)
                    {
                        // The disconnect flag is the inverse of Connected: a connect event pushes
                        // false and a disconnect event pushes true.
                        if ((inputitems[0].Server as CSVBundleServer).RecordExpertDisconnections)
                            (inputitems[0].Server as CSVBundleServer).PushData(!server.Connected, inputitems);
                    }
                    // This check looks only at Connected, not FinishedResubscribing, because the
                    // server may not have resubscribed yet.
                    foreach (VirtualSubscription subscription in Subscriptions.Values)
                    {
                        // Enumerate the items
                        //
                        foreach (EVirtualItem virtualItem in subscription.Items.ToList().Where(t => t is EVirtualItem))
                        {
                            /// Validate all inner items are connected & resubscribed
                            ///
                            all_input_items_connected = false;

                            //
                            // Check the inputs are all connected
                            //
                            foreach (EItem input in virtualItem.InputItems.Where(t => t is EItem))
                            {
                                // One disconnected input is enough to mark the item for
                                // deactivation.
                                if (!input.Server.Connected)
                                    all_input_items_connected = true;
                            }

                            //
                            // Check the destination items is connected either.
                            //
                            if (virtualItem.DestinationItem != null && !(virtualItem.DestinationItem is TrendItem))
                            {
                                // Trend destinations were excluded by the condition above, so only
                                // real destination servers are checked here.
                                if (!virtualItem.DestinationItem.Server.Connected)
                                    all_input_items_connected = true;
                            }

                            // All inputs and the destination are connected. Items that are
                            // inactive but enabled are left alone here and wait for the
                            // input-connected event to reactivate them.
                            if (!all_input_items_connected)
                            {
                                // Reactivate the items
                                //
                                key = virtualItem.Properties.UpdateRate;

                                // Check to reactivate the item
                                //
                                if ((virtualItem.Active == false && virtualItem.Enabled))
                                {
                                }
                                else
                                {
                                    // Check just before the item needs to reactivate that it's anly ever only in this order if the item is in a fail state
                                    //
                                    virtualItem.CheckStatus();
                                }
                            }
                            else
                            {
                                // The input or destination item is not connected or subscribed therefore deactivating the virtual item which is dependant on those inputs
                                //

                                // Check to deactivate the item
                                //
                                if (virtualItem.Active)
                                {
                                    // The item is only deactivated here. CheckStatus below then
                                    // updates its reported state.
                                    virtualItem.Active = false;
                                }

                                // Check just before the item needs to deactivate that it's anly ever only in this order if the item is in a fail state
                                //
                                virtualItem.CheckStatus();
                            }
                        }
                    }
                    // The connection handling ends here. This branch never resubscribes anything.
                    break;

                // Message info is forwarded to this server's own listeners unchanged.
                case "MessageInfo":
                    OnPropertyChanged(sender, e);
                    break;

                // Reconnect state changes are ignored here.
                case "ReconnectState":
                    break;

                // Any other property name is only written to the console. The casts assume sender
                // is an EServer, and a null Computer would throw here.
                default:
                        Console.WriteLine("Property changed for server: " + (sender as EServer).UserFriendlyName);
                        Console.WriteLine("On computer: " + (sender as EServer).Computer.UserFriendlyName);
                        Console.WriteLine("Property: " + e.PropertyName);
                        Console.WriteLine("Server State: " + (sender as EServer).State.ToString());
                    break;
            }
        }

        /// <summary>
        /// Network state changes on the computer are received but take no action yet. The handler
        /// exists so that AddServer has a target to attach.
        /// </summary>
        void Computer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NoNetwork": break;
                case "NetworkGood": break;
            }
        }


        /// <summary>
        /// This function will simple resubscribe the setof virtual items 
        /// </summary>
        /// <param name="vItems"></param>
        /// <param name="irate"></param>
        void ResetVirtualItem(List<EItem> vItems, int irate)
        {
            // Groups the items by their own virtual subscription, so that each subscription
            // removes its items in one call.
            Dictionary<ISubscription, List<EItem>> subscriptioneniums = new Dictionary<ISubscription, List<EItem>>();

            // Cycle through items agregating them into their associated subcriptoins
            //
            foreach (EVirtualItem virtualItem in vItems)
            {
                // Instantiate the buffered values to restore the subscription
                // so as to allow any pending reads in the buffer after a SUBSCRIPTION
                // generally speaking for the rest of the time the buffer is in a constant read
                // and write gobbling input items read from a VITEM's DoReadIput.
                //
                if (virtualItem.BufferedValues == null)
                    virtualItem.BufferedValues = new CommonInterfaces.SafeQueue<ItemVQT>();

                // Check to add the subscription to the dictionary.
                //
                if (!subscriptioneniums.ContainsKey(virtualItem.Subscription))
                    subscriptioneniums.Add(virtualItem.Subscription, new List<EItem>());

                // Add the item to the list
                //
                if (!subscriptioneniums[virtualItem.Subscription].Contains(virtualItem))
                    subscriptioneniums[virtualItem.Subscription].Add(virtualItem);
            }

            // Cleanup the item
            //
            foreach (KeyValuePair<ISubscription, List<EItem>> keypair in subscriptioneniums)
            {
                // A failure to remove items is ignored, so the items are still resubscribed below.
                try
                {
                    // The items are removed from their current subscription before
                    // SubscribeToItems adds them again. Without this they could end up subscribed
                    // twice.
                    keypair.Key.RemoveItems(keypair.Value);
                }
                catch (Exception) { }
            }

            // Re-subscribe the item
            //
            SubscribeToItems(vItems, ref irate);
        }


        /// <summary>
        /// Obtains all input items to read the values from the given list of virtual items, then resets the item propeties and attempts to to write.
        /// </summary>
        /// <param name="_VItems"></param>
        public void Synchronize(List<EVirtualItem> _VItems)
        {
            // Values read from the sources are grouped by destination server, so that each server
            // receives a single write call.
            Dictionary<EServer, List<ItemContainer>> ItemsToBeWritten = new Dictionary<EServer, List<ItemContainer>>();
            // Only the first input of each virtual item is read. A virtual item with no inputs
            // would throw here.
            Dictionary<ISubscription, List<EItem>> ItemsToBeRead = new Dictionary<ISubscription, List<EItem>>();

            // Create a lookup dictionary for the input items
            foreach (EVirtualItem vItem in _VItems.ToList())
            {
                // Input items are grouped by their own inner subscription, so that each
                // subscription does one read.
                if (ItemsToBeRead.ContainsKey((vItem.InputItems[0] as EItem).Subscription))
                    ItemsToBeRead[(vItem.InputItems[0] as EItem).Subscription].Add(vItem.InputItems[0] as EItem);
                else
                    ItemsToBeRead.Add((vItem.InputItems[0] as EItem).Subscription, new List<EItem> { vItem.InputItems[0] as EItem });
            }

            // Read the values at the desired sources
            foreach (KeyValuePair<ISubscription, List<EItem>> kvp in ItemsToBeRead)
            {
                // The read has to finish before the loop below, because the loop copies the values
                // that were just read.
                kvp.Key.ReadItems(kvp.Value);

                // Each input's Tag has to be its virtual item with a non-null destination, or the
                // following lines throw.
                foreach (EItem item in kvp.Value)
                {
                    // Create a lookup dictionary for each item write...
                    ItemContainer itemcontainer = new ItemContainer((item.Tag as EVirtualItem).DestinationItem, item.Properties.Value, item.Properties.GetQuality(), item.Properties.SourceTimestamp);

                    // If the server key exists then append to its list otherwise add it to the server key.
                    if (ItemsToBeWritten.ContainsKey((item.Tag as EVirtualItem).DestinationItem.Server))
                        ItemsToBeWritten[(item.Tag as EVirtualItem).DestinationItem.Server].Add(itemcontainer);
                    else
                        ItemsToBeWritten.Add((item.Tag as EVirtualItem).DestinationItem.Server, new List<ItemContainer> { itemcontainer });

                    // SQL destinations also get the value copied onto the virtual item itself,
                    // along with the destination's properties.
                    if ((item.Tag as EVirtualItem).DestinationItem is SQLItem)
                    {
                        (item.Tag as EVirtualItem).Properties.SourceTimestamp = item.Properties.SourceTimestamp;
                        (item.Tag as EVirtualItem).Properties.Value = item.Properties.Value;
                        (item.Tag as EVirtualItem).Properties.SetQuality(item.Properties.GetQuality());
                        (item.Tag as EVirtualItem).SetProperties((item.Tag as EVirtualItem).DestinationItem.Properties);
                    }
                }
            }

            // Write the values at the desired sources
            foreach (KeyValuePair<EServer, List<ItemContainer>> kvp in ItemsToBeWritten)
            {
                // Each server receives all of its writes in one call. Archiving is then checked
                // per item against Good quality.
                kvp.Key.WriteItems(kvp.Value);
                foreach (ItemContainer itemcontainer in kvp.Value)
                {
                    // The quality is compared by its numeric bits against the OPC Good quality
                    // bits. Any other quality leaves the buffer untouched.
                    if ((long)itemcontainer.Item.Properties.GetQuality() == (int)Opc.Da.Quality.Good.QualityBits)
                    {
                        // After a good write, an archiving item drops its buffered values and
                        // bridges the current value without recalculating.
                        if ((itemcontainer.Item.Tag as EVirtualItem).Archiving)
                        {
                            (itemcontainer.Item.Tag as EVirtualItem).BufferedValues.Clear();
                            (itemcontainer.Item.Tag as EVirtualItem).BridgeWithoutCalculate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Because we intercept item changes from sparse external server subscriptions, we can make the propogation mechanism faster as we can change many items at once.
        /// </summary>
        /// <param name="vSub"></param>
        /// <param name="innersubscription"></param>
        /// <param name="inneritems"></param>
        internal void AddInnerDataChangedEvent(VirtualSubscription vSub, ISubscription innersubscription, List<EItem> inneritems)
        {
            // These log lines only record the number of inner items.
            Debugging.LogTrace.WriteInfo("AddInnerDataChangedEvent: " + inneritems.Count().ToString());
            Debugging.LogTrace.WriteInfo("18121220.1 - " + inneritems.Count().ToString());
            foreach (EItem item in inneritems)
            {
                // Items on disconnected servers get no handlers. They are attached again when the
                // connection is reset.
                if (!item.Server.Connected)
                {
                    continue;
                }

                Debugging.LogTrace.WriteInfo("innersubscription: " + inneritems.Count().ToString());
                // Each connected item asks its own server to listen to the inner subscription.
                // This happens once per item, even when several items share the subscription.
                item.Server.AddDataChangedEvent(innersubscription);


                // The virtual value is placed only on the destination item. Its change event then
                // travels back here and sets the inner item bit.
                if ((item.Tag as EVirtualItem).DestinationItem == item)
                {
                    // We only want to put the virtual value onto the destination item, then when the destination item
                    // property chanaged event gets thrown upstairs, we will propogate it back here and set the inner
                    // item bit too.
                    //
                    innersubscription.DataChanged -= vSub.DestinationDataChanged;
                    // Removing the handler before adding it keeps exactly one destination handler
                    // per inner subscription.
                    innersubscription.DataChanged += vSub.DestinationDataChanged;
                }
                else
                {
                    // We only want to catch this on input items if we able to subscribe these together into
                    // a single subscription.
                    //
                    Debugging.LogTrace.WriteInfo("bAggregate: " + inneritems.Count().ToString());
                    // An aggregating subscription handles input changes itself, so the per-input
                    // handler is attached only when aggregation is off.
                    if (!vSub.bAggregate)
                    {
                        Debugging.LogTrace.WriteInfo("InputDataChanged: " + inneritems.Count().ToString());
                        // The remove-then-add pair keeps exactly one input handler when several
                        // items share this inner subscription.
                        innersubscription.DataChanged -= vSub.InputDataChanged;
                        innersubscription.DataChanged += vSub.InputDataChanged;
                    }
                }
            }
        }

        /// <summary>
        /// This will browse the loaded Expert components
        /// </summary>
        /// <param name="rLevel"></param>
        /// <returns></returns>
        public override List<Resource> Browse(Resource rLevel)
        {
            // Connecting resets the virtual server, so browsing returns the items as they stand
            // after that reset.
            if (!Connected) Connect();

            // Add each Loaded Expert Component.
            //
            return Items.Values.Cast<Resource>().ToList();
        }

        /// <summary>
        /// Always returns false and leaves rate unchanged, so no rate is ever accepted or adjusted
        /// here.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            return false;
        }

        /// <summary>
        /// Connecting only sets flags and rebuilds events, because there is no real server behind
        /// this one.
        /// </summary>
        public override void Connect()
        {
            // A new lock object is made on each connect. A reactivation pass still holding the old
            // object is not blocked by this.
            Server_PropertyChangedLock = new object();

            // The server is marked connected and asynchronous before ResetServerEvents runs,
            // because that step re-enables items on this server.
            Connected = true;
            State = EServer.ServerState.Asynchronous;

            // Resubscribe all the items
            if (Subscriptions.Count > 0)
                ResetServerEvents();

            // The base state is cleared last, after the events have been rebuilt.
            BState = Resource.BaseState.None;
        }


        /// <summary>
        /// Essentially, this function must figure out is there was a subscription that did connect fully and reattach their events after creating a dictionary of
        /// all the relating servers for the the subscription that failed to connect hopefully the FAILED subscription having created means its almost funbctionally
        /// complete or fully. if the subscription has a value.
        /// </summary>
        private void ResetServerEvents()
        {
            // Holds the virtual items that have neither inputs nor a destination. These are
            // re-enabled directly at the end.
            Dictionary<VirtualSubscription, List<EItem>> ItemsToBeReset = new Dictionary<VirtualSubscription, List<EItem>>();

            // Cycle through the subscriptions and add all itmes to a dictionary that will require a subscription reset.
            // Also from that list of items, identify their associated sources from which we may need to reset the subscriptions
            // subscribed for the inner items.
            //
            foreach (VirtualSubscription subscription in Subscriptions.Values)
            {
                // Collects the real servers behind each subscription's items, so that AddServer
                // can reattach their handlers once per server.
                Dictionary<EServer, List<EItem>> InnerItemsToBeReset = new Dictionary<EServer, List<EItem>>();

                // only bother yourself with virtual items which leads to more composite types,
                //
                foreach (EVirtualItem item in subscription.Items.Where(t => t is EVirtualItem))
                {
                    // Add its own self as we can't be a traditional EItem as a bridge always resets itself regardless as its a mirror.
                    // Add the item virtual item whereby neither an input item or a destination item was connected and can't be associated with another server anyway.
                    //
                    if (item.InputItems.Count() == 0 && item.DestinationItem == null)
                    {
                        // Create the dictionary key for the item
                        //
                        if (!ItemsToBeReset.ContainsKey(subscription))
                            ItemsToBeReset.Add(subscription, new List<EItem> { item });
                        else
                            ItemsToBeReset[subscription].Add(item);
                    }

                    // Iterate the items with the inner subscription sources and add the server, its instance and subscription and list of items to the lookup
                    // dictionary
                    //
                    foreach (EItem refitem in item.InputItems.Where(t => t is EItem))
                    {
                        // Each input's server becomes a key, and each input item is listed only
                        // once.
                        if (!InnerItemsToBeReset.ContainsKey(refitem.Server))
                            InnerItemsToBeReset.Add(refitem.Server, new List<EItem>());

                        // Contains keeps an input item from being listed twice when several
                        // virtual items share it.
                        if (!InnerItemsToBeReset[refitem.Server].Contains(refitem))
                            InnerItemsToBeReset[refitem.Server].Add(refitem);
                    }

                    // Check to agregate the destination item to see if it exists in another server and if its object type is a certain output type.
                    if (item.DestinationItem != null && !(item.DestinationItem is TrendItem))
                    {
                        // Trend destinations were excluded by the condition above, so only real
                        // destination servers get their handlers reattached.
                        if (!InnerItemsToBeReset.ContainsKey(item.DestinationItem.Server))
                            InnerItemsToBeReset.Add(item.DestinationItem.Server, new List<EItem>());

                        // A destination shared by several virtual items is listed only once.
                        if (!InnerItemsToBeReset[item.DestinationItem.Server].Contains(item.DestinationItem))
                            InnerItemsToBeReset[item.DestinationItem.Server].Add(item.DestinationItem);
                    }
                }

                // Check to liase with all the servers and re-establish their subcriptions monitoring
                //
                foreach (KeyValuePair<EServer, List<EItem>> itemgroup in InnerItemsToBeReset)
                    AddServer(itemgroup.Key);
            }

            // Cycle through all active items where those also are virtual.
            //
            foreach (EVirtualItem item in ActiveItems.Where(t => t is EVirtualItem).ToList())
            {
                // Every active virtual item is marked inactive and disconnected. It is reactivated
                // when its real servers report input connected.
                item.Active = false;
                item.State = EItem.ItemState.Disconnected;
            }

            // Reset each of those items in the lookup
            //
            foreach (KeyValuePair<VirtualSubscription, List<EItem>> itemgroup in ItemsToBeReset)
            {
                // Only items with no inputs and no destination are enabled here, because there is
                // no server event to bring them back.
                itemgroup.Key.EnableItems(itemgroup.Value, true);
            }
        }

        public override void Disconnect()
        {
            // StopMonitoring does nothing and always returns true.
            StopMonitoring();

            try
            {
                // The real servers are disconnected on a background thread, so this call does not
                // wait for them. A background thread does not keep the process alive.
                Thread _threadListener = new Thread(this.FullyDisconnect);
                _threadListener.IsBackground = true;
                _threadListener.Start();
            }
            catch (Exception) { Debugging.LogTrace.WriteError("Error occurred removing shutdown event  " + UserFriendlyName); }

            // The state and the Connected flag change at once, before the background disconnect of
            // the real servers has finished.
            State = EServer.ServerState.Disconnected;
            Connected = false;
        }

        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            // Items are grouped by their virtual subscription, so that each subscription reads
            // once. An item outside a virtual subscription gives a null key, and adding that key
            // throws.
            Dictionary<VirtualSubscription, List<EItem>> itemlookup = new Dictionary<VirtualSubscription, List<EItem>>();

            // Cycle through the items reading their values
            foreach (EItem item in lItems.ToList())
            {
                if (!itemlookup.ContainsKey(item.Subscription as VirtualSubscription))
                    itemlookup.Add(item.Subscription as VirtualSubscription, new List<EItem>());

                itemlookup[item.Subscription as VirtualSubscription].Add(item);
            }

            foreach (KeyValuePair<VirtualSubscription, List<EItem>> kvp in itemlookup)
            {
                // Values are read through each virtual subscription into the items.
                kvp.Key.ReadItems(kvp.Value);
            }

            // This list is never filled, so callers always receive an empty list.
            List<ItemContainer> containers = new List<ItemContainer>();

            foreach (KeyValuePair<string, EItem> item in Items)
            {
            }
            return containers;
        }


        /// <summary>
        /// This will also create the item expert objects needed to be created for Canning to occur with the EItem Properties class representing it's value.
        /// </summary>
        /// <param name="wrappeditem"></param>
        /// <returns></returns>
        internal List<EItem> CreateWrappedItems(EItem wrappeditem)
        {
            List<EItem> temp = new List<EItem>();
            return temp;
        }

        /// <summary>
        /// Always returns an empty list, so no wrapped branches are created.
        /// </summary>
        internal List<EBranch> CreateWrappedBranches(EBranch wrappedbranch)
        {
            List<EBranch> temp = new List<EBranch>();
            return temp;
        }

        /// <summary>
        /// Removes Subscription from the CalculationServer.
        /// </summary>
        /// <param name="Subscription">Name of the Subscription</param>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            // Only virtual subscriptions can be removed. Any other kind is logged and ignored.
            if (!(Subscription is VirtualSubscription))
            {
                Debugging.LogTrace.WriteError("Cannot remove subscription from Calculation Server as it is not a calculation subscription");
                return;
            }
            (Subscription as VirtualSubscription).Remove();
            // The subscription is removed by name. A name that is not present is ignored.
            ISubscription temp;
            Subscriptions.TryRemove(Subscription.Name, out temp);

            // The items of the removed subscription no longer count as active.
            ActiveItems = ActiveItems.Except(Subscription.Items).ToList();
        }

        /// <summary>
        /// Starts Monitoring the CalculationServer Subscription by passing all active calculation Expert tags into the cache update thread.
        /// </summary>
        /// <returns>Has it started successfully?</returns>
        public override bool StartMonitoring()
        {
            // Always reports success, because there is no cache thread to start.
            return true;
        }

        /// <summary>
        /// Stops Monitoring the CalculationServer Subscription by flagging off the cache update thread to stop.
        /// </summary>
        /// <returns>Has it stopped succesfully?</returns>
        public override bool StopMonitoring()
        {
            // Always reports success, because there is no cache thread to stop.
            return true;
        }


        /// <summary>
        /// Disconnects each of the server sources and marks this server as disconnected.
        /// </summary>
        public void FullyDisconnect()
        {
            // Disconnects every real server this virtual server uses, including servers that other
            // resources may also use.
            foreach (EServer server in Servers)
            {
                server.Disconnect();
            }
            // The state is set again here, because Disconnect has already set it before this
            // thread finishes.
            Connected = false;
            State = EServer.ServerState.Disconnected;
        }

        /// <summary>
        /// Subscribes to the list of the given items with a rate.
        /// </summary>
        /// <param name="rItems"></param>
        /// <param name="iUpdateRate"></param>
        /// <returns></returns>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            // With grouping off, each item is subscribed on its own, and only the last result is
            // returned. Earlier failures are not reported.
            bool bSuccess = true;
            // With grouping on, all items go through one call.
            if (Options.GroupEnable) return _SubscribeToItems(rItems, ref iUpdateRate);
            else
            {
                Debugging.LogTrace.WriteInfo("17083101 - Subscribing " + rItems.Count.ToString() + " items.");
                foreach (EItem item in rItems)
                {
                    Debugging.LogTrace.WriteInfo("17083102 - Subscribing " + item.UserFriendlyName);
                    bSuccess = _SubscribeToItems(new List<EItem> { item }, ref iUpdateRate);
                }
                return bSuccess;
            }
        }
        private bool _SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            // During startup, the items are handed to the subscription manager under a rate group
            // named after the rate.
            if (RunStartSequence)
            {
                // initialitems is not used.
                List<EItem> initialitems = new List<EItem>();
                AddItemsToSubscriptionManager(iUpdateRate.ToString(), iUpdateRate, rItems.ToList());
                InitiateStartSequence();
                return true;
            }
            else
            {
                // Subscriptions are named after the rate, so a rate of 500 joins the subscription
                // named "500".
                bool bExists = false;
                string rategroupname = iUpdateRate.ToString();
                VirtualSubscription mastersubscription = AddSubscription(rategroupname, true, ref iUpdateRate, ref bExists) as VirtualSubscription;
                if (mastersubscription == null)
                {
                    Debugging.LogTrace.WriteError("14112702 - Subscription was null returned.");
                    return false;
                }
                // The server's subscribe rate follows the rate of the most recent subscription.
                SubscribeRate = iUpdateRate;

                // Reset destination items only on the first item associated with a destination as other destinations could be reading the items.
                //
                bool onceonly = false;
                // Every item in rItems has to be a virtual item, or the foreach cast throws.
                foreach (EVirtualItem item in rItems)
                {
                    // We don't need to/should not update 3 times.
                    //
                    if (item.InputItems.Count() > 0 && item.InputItems[0] is HDAItem && item.DestinationItem != null && item.DestinationItem is TrendItem)
                    {
                        (item.DestinationItem as TrendItem).ClearTrend();
                    }
                    // Only the first item in the list refreshes an XML destination. Later XML
                    // destinations are not refreshed.
                    if (!onceonly)
                    {
                        onceonly = true;
                        if (item.DestinationItem != null && item.DestinationItem is XMLItem)
                        {
                            (item.DestinationItem as XMLItem).Server.Disconnect();
                            (item.DestinationItem as XMLItem).Server.Browse();
                        }

                    }

                }

                // Add the items to the subscription
                Debugging.LogTrace.WriteInfo("17083103 - Adding to the subscription: " + rItems.Count.ToString() + " items. Item 1 is " + rItems[0].UserFriendlyName);
                // An empty rItems throws here, because the log line above reads rItems[0].
                mastersubscription.AddItems(rItems);
                // Handlers are attached only when the subscription is new, so they are never
                // attached twice.
                if (!bExists) AddDataChangedEvent(mastersubscription);

                // Items are enabled after they are added, because the subscription can only enable
                // items it already holds.
                mastersubscription.EnableItems(rItems, true);

                // Set all items in the subscription in a fail state to Asynchronous
                //
                for (int i = rItems.Count - 1; i >= 0; i--)
                {
                    // Failed items are reset to asynchronous. The loop below then sets every item
                    // to asynchronous anyway.
                    if (rItems[i].State == EItem.ItemState.Fail)
                        rItems[i].State = EItem.ItemState.Asynchronous;
                }

                // Replace the items in the global item list with EItem objects as they are considered the instantiated objects throughout this plugin
                foreach (EItem item in rItems)
                {
                    // The item takes the rate that was actually used, which can differ from what
                    // was requested.
                    item.State = EItem.ItemState.Asynchronous;
                    item.Properties.UpdateRate = iUpdateRate;

                    // Items are stored by identifier, and a duplicate identifier keeps the item
                    // that is already stored.
                    if (!Items.ContainsKey(item.GetItemIdentifier()))
                    {
                        Items.Add(item.GetItemIdentifier(), item);
                    }
                }

                // Add the items to the active items
                try { ActiveItems.AddRange(rItems.Except(ActiveItems)); }
                catch (InvalidOperationException)
                {
                    // The add is retried once if it fails with InvalidOperationException. A second
                    // failure escapes to the caller.
                    ActiveItems.AddRange(rItems.Except(ActiveItems));
                }

                // Create the message info to server understanding what goes on with subscriptions
                //
                ResourceInfo message = new ResourceInfo(UserFriendlyName, Computer == null ? "N/A" : Computer.UserFriendlyName);
                message.Source = GetType().Name;
                // One item is described by name, and several by count. Both use the first item's
                // server name.
                if (rItems.Count() == 1)
                {
                    message.DestinationComputerName = null;
                    message.MessageLevel = Resources.ResourceInfo.Level.Information;
                    // Both messages carry the same error code.
                    message.ErrorCode = (uint)0x87000000;
                    message.Description = "Subscribed to \"" + rItems[0].UserFriendlyName + "\" from " + rItems[0].Server.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                    message.Date = DateTime.Now;
                }
                else
                {
                    message.DestinationComputerName = null;
                    message.MessageLevel = Resources.ResourceInfo.Level.Information;
                    message.ErrorCode = (uint)0x87000000;
                    message.Description = "Subscribed " + rItems.Count().ToString() + " items from " + rItems[0].Server.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                    message.Date = DateTime.Now;
                }
                // The message is queued only if an identical one is not already waiting.
                this.ResourceInfo.EnqueueIfUnique(message);

                return true;
            }
        }


        /// <summary>
        /// Removes Each of the EServer:OPCDaAuto:DataChanged Events. This will remove only 1 subscription at a time, under CalculationServer this is uncallable!
        /// </summary>
        /// <param name="subscription"></param>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            // Every item in the subscription has to be a virtual item, or the loop throws.
            VirtualSubscription vsub = subscription as VirtualSubscription;
            foreach (EVirtualItem item in vsub.Items)
            {
                foreach (EItem input in item.InputItems.Where(t => t is EItem))
                {
                    // Disconnected sources are skipped, so their handlers stay attached.
                    if (!input.Server.Connected)
                    {
                        continue;
                    }


                    // Each input's handler is removed from its own inner subscription.
                    var innersub = input.Subscription;

                    input.Server.RemoveDataChangedEvent(innersub);
                    innersub.DataChanged -= (subscription as VirtualSubscription).InputDataChanged;
                }
                // Trend destinations are not excluded here, unlike in the other checks.
                if (item.DestinationItem != null)
                {
                    // A disconnected destination is skipped. continue also moves on to the next
                    // virtual item.
                    if (!item.DestinationItem.Server.Connected)
                    {
                        continue;
                    }

                    var innersub = item.DestinationItem.Subscription;

                    item.DestinationItem.Server.RemoveDataChangedEvent(innersub);
                    innersub.DataChanged -= (subscription as VirtualSubscription).DestinationDataChanged;
                }
            }
            // The mirror handler is detached last.
            subscription.DataChanged -= new DataChange(SubscriptionDataChanged);
        }

        /// <summary>
        /// Calculation expert3 Server subscriptions have nothing to consider regarding items ending ubscribing as they are mirrored only and infact things
        /// are all index debpendant accordingly and connectivity monitoring anyway is completely irrelevant and we are retrieving values directly from the
        /// items own conditions.
        /// </summary>
        internal override void ReSubscribeItems()
        {
        }

        /// <summary>
        /// Reports a disconnection if any real server behind this one reports one for the error
        /// code. With no servers it returns false.
        /// </summary>
        public override bool CheckForDisconnection(uint errorcode)
        {
            foreach (EServer eserver in Servers)
            {
                if (eserver.CheckForDisconnection(errorcode))
                    return true;
            }
            return false;
        }
    }
}
