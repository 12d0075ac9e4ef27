/*
 * Bridges and calculates values between external servers: each virtual item reads input items on
 * wrapped source servers and writes a copied or computed value to a destination item on another
 * wrapped server. Subscribing wraps the input and destination servers in Servers, keyed by
 * lowercased URL, and hooks their PropertyChanged events. It also fills FlatItems,
 * VirtualItemLookup and OutputVirtualItemLookup, which the event handlers use to map an updated
 * source or destination item back to its virtual items. Values then reach destinations through
 * direct writes on input updates, per-rate polling timers that synchronize or sample, or a buffer
 * timer that drains queued value, quality and timestamp entries. Calculated items run on
 * subscriptions named Calculations, grouped by update rate and started either on Connect or by
 * StartVirtualItemCalculator, depending on DisableCalculationsOnIdle, and the engine loads and
 * saves its branches and items as XML.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Debugging;
using Opc.Da;
using Opc.Ua;
using Resources.Extensions;
using CommonInterfaces;

namespace Resources
{
    /// <summary>
    /// Represents a server that allows connecting to multiple subscription servers where each of those subscriptions
    /// on the same source server initiate a secondary server connection as calculations are done between all the watched items.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Root")]
    public partial class DataTransferEngine : EServer, IBufferedWrite, IXmlSerializable
    {
        #region Private & Public Properties

        /// <summary>
        /// Flag used to determine if it should disable/enable calculations on system idle or on a Start/Stop Watchdog message respectively.
        /// <para>Default is True</para>
        /// </summary>
        public bool DisableCalculationsOnIdle { get; set; } = true;

        /// <summary>
        /// Contains the dictionary of wrapped servers to handle branching
        /// </summary>
        [field: NonSerialized] public Dictionary<string, WrappedServer> Servers { get; set; } = new Dictionary<string, WrappedServer>();


        /// <summary>
        /// The virtual server options that are used with this server
        /// </summary>
        public override ServerOptions Options
        {
            // The getter hands out the same VirtualServerOptions instance the handlers read, so
            // changes made through Options take effect here. The setter casts, so assigning a
            // plain ServerOptions throws InvalidCastException. A replacement must also carry a
            // Buffer, because Connect, Disconnect and the update handlers dereference
            // VirtualOptions.Buffer without a null check.
            get => (ServerOptions)VirtualOptions;
            set => VirtualOptions = (VirtualServerOptions)value;
        }
        /// <summary>
        /// The virtual server options that are used with this server
        /// </summary>
        private VirtualServerOptions VirtualOptions = new VirtualServerOptions();
        /// <summary>
        /// A dictionary for all flattened virtual items used on this server
        /// </summary>
        public Dictionary<string, EVirtualItem> FlatItems = new Dictionary<string, EVirtualItem>();
        /// <summary>
        /// A dictionary for all calculated virtual items that run on the watchdog timer
        /// </summary>
        public Dictionary<string, EVirtualItem> Calculations = new Dictionary<string, EVirtualItem>();
        /// <summary>
        /// A dictionary that correlates from the input item's identifier to a virtual item that has it as an input
        /// </summary>
        public Dictionary<string, List<EVirtualItem>> VirtualItemLookup = new Dictionary<string, List<EVirtualItem>>();

        /// <summary>
        /// A dictionary that correlates from the output item's identifier to a virtual item that has it as an output
        /// </summary>
        public Dictionary<string, List<EVirtualItem>> OutputVirtualItemLookup = new Dictionary<string, List<EVirtualItem>>();
        /// <summary>
        /// A list of items that are pending update which need a data push through the scanline
        /// </summary>
        public Dictionary<string, EItem> ItemUpdateQueue = new Dictionary<string, EItem>();

        /// <summary>
        /// Correlates an update rate to the polling timer that runs at that rate
        /// </summary>
        [NonSerialized]
        private Dictionary<int, Timer> PollingTimerLookup = new Dictionary<int, Timer>();

        /// <summary>
        /// Correlates a polling timer to the virtual items it polls
        /// </summary>
        [NonSerialized]
        private Dictionary<Timer, HashSet<EVirtualItem>> PollingTimers = new Dictionary<Timer, HashSet<EVirtualItem>>();

        private object Server_PropertyChangedLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the DataTransferEngine which takes no parameters
        /// </summary>
        public DataTransferEngine() : this(null, null, 1000, 500, 10)
        {
        }

        /// <summary>
        /// Constructor for the DataTransferEngine which takes a parent and a pointer object (this should resolve to the name of the server) 
        /// </summary>
        public DataTransferEngine(Resource parent, object pointer) : this(parent, pointer, 1000, 500, 10)
        {
        }

        /// <summary>
        /// Constructor for the DataTransferEngine which takes a parent and a pointer object, the subscription rate, the monitor rate and the reconnect time. 
        /// Pointer here should be converted to the name of the server (or branch to connect to). The subscribe rate and reconnect rate can be changed later
        /// </summary>
        public DataTransferEngine(Resource _parent, object _pointer, int iSubscribeRate, int iMonitorRate, int iReconnectTime) : base(_parent, _pointer, iSubscribeRate, iMonitorRate, iReconnectTime)
        {
            // When the pointer is not a string, UserFriendlyName keeps whatever the base
            // constructor left. That name is then copied into ProgID, BrowsePath and Url, the same
            // way ReadXml sets all four from the Name attribute.
            if (_pointer is string) UserFriendlyName = (string)_pointer;
            ProgID = UserFriendlyName;
            BrowsePath = UserFriendlyName;
            Url = BrowsePath;
            if (_parent != null)
            {
                // The directory path is the parent's full path followed by one entry for this
                // engine, so resources nested under it can prefix this path, as ReadXml does with
                // InsertRange.
                DirectoryPath.AddRange(_parent.DirectoryPath);
            }
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));

            // The buffer timer is created bound to buffercallback but not started. A Timer built
            // from only a callback does not fire until Change is called, which StartBuffering does
            // in Connect only when buffering is enabled.
            VirtualOptions.Buffer = new BufferSettings(buffercallback);
        }

        #endregion

        #region EServerBase Implementations

        /// <summary>
        /// Hooks events for a subscription
        /// </summary>
        /// <param name="subscription"></param>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            // Both handlers are attached in this order. The cast uses as, so a subscription that
            // is not a VirtualSubscriptionBETA throws NullReferenceException after DataChanged has
            // already been hooked.
            subscription.DataChanged += SubscriptionDataChanged;
            (subscription as VirtualSubscriptionBETA).InputItemsDataChanged += EVirtualServer_InputItemsDataChanged;
        }
        /// <summary>
        /// Reports input-side changes to this engine's own listeners as InputSubscriptionUpdate,
        /// with the changed list as the sender. Callers pass the raw input items, not the virtual
        /// items that use them.
        /// </summary>
        private void EVirtualServer_InputItemsDataChanged(object sender, List<EItem> ChangedItems)
        {
            OnPropertyChanged(ChangedItems, new PropertyChangedEventArgs("InputSubscriptionUpdate"));
        }

        /// <summary>
        /// Counterpart for the destination side, raised as OutputSubscriptionUpdate with the
        /// destination items as the sender. The polling timer raises it after each non-sampling
        /// synchronize.
        /// </summary>
        private void EVirtualServer_OutputItemsDataChanged(object sender, List<EItem> ChangedItems)
        {
            OnPropertyChanged(ChangedItems, new PropertyChangedEventArgs("OutputSubscriptionUpdate"));
        }
        /// <summary>
        /// Gets or creates a subscription that can be used to add items to and monitor changes
        /// </summary>
        /// <param name="name">Name of the subscription</param>
        /// <param name="active">Whether the subscription is active or not</param>
        /// <param name="update_rate">The update rate in milliseconds</param>
        public override ISubscription AddSubscription(string name, bool active, ref int update_rate, ref bool exists)
        {
            // A stored subscription is reused only when both its name and its update rate match.
            // On a match, exists is set to true, and if several match, the loop keeps the last
            // one. The method never sets exists to false, so callers must initialize it to false,
            // as every caller in this class does.
            ISubscription sub = null;
            foreach (ISubscription isub in Subscriptions.Values)
            {
                if (isub.Name == name && isub.UpdateRate == update_rate)
                {
                    exists = true;
                    sub = isub;
                }
            }
            sub = sub ?? new VirtualSubscriptionBETA(this, name, update_rate);
            if (exists)
            { }
            else
            {
                // Only a newly created subscription is registered, keyed by its name. A reused one
                // is already in Subscriptions.
                Subscriptions.TryAdd(sub.Name, sub);
            }
            return sub;
        }
        /// <summary>
        /// This method will check to see if the server is already wrapped.  If it is not, it will wrap the server within the DataTransferEngine
        /// </summary>
        /// <param name="server">Server being wrapped</param>
        /// <param name="input">Whether it is an input to the virtual server or not</param>
        public void AddServer(EServer server, bool input)
        {
            // Servers is keyed by the server URL in lower case. WriteItems, ForceWrite and
            // WriteItemsBuffered build the same key from a destination item's server, so two
            // servers whose URLs differ only in case share one wrapper.
            WrappedServer ws;
            WrappedServer.WrappedType st = input ? WrappedServer.WrappedType.input : WrappedServer.WrappedType.output;
            Servers.TryGetValue(server.Url.ToLower(), out ws);
            if (ws == null)
            {
                Servers.Add(server.Url.ToLower(), new WrappedServer(server, st));
                // A newly wrapped server is flagged to run its start sequence. It gets one
                // PropertyChanged handler, for the role it was added with.
                server.RunStartSequence = true;
                switch (st)
                {
                    case WrappedServer.WrappedType.input:
                        server.PropertyChanged += InputServer_PropertyChanged;
                        break;
                    case WrappedServer.WrappedType.output:
                        server.PropertyChanged += OutputServer_PropertyChanged;
                        break;
                }
            }
            else if (!ws.Type.HasFlag(st))
            {
                // The role flags are merged so each handler is hooked at most once per server.
                // Example: a server first wrapped as input has Type 1. A later call with input
                // false finds HasFlag(output) false, sets Type to 1 | 2 = 3 (both) and also hooks
                // OutputServer_PropertyChanged. A further call for either role finds the flag
                // already set and does nothing.
                ws.Type |= st;
                switch (st)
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
        #region EVENTS
       
        /// <summary>
        /// This event will be called from any of the input servers connected to it
        /// </summary>
        /// <param name="sender">The server that was sent</param>
        /// <param name="e">The event args</param>
        private void InputServer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This is forwarding an event from itself which should not do anything since it's a subscription
            if (sender is EVirtualServer) return;
            // Events from wrapped input servers are ignored while this engine is disconnected, so
            // input traffic before Connect or after Disconnect never reaches the destinations.
            if (!Connected) return;

            // The meaning of sender depends on the property name. For SubscriptionUpdate and Done
            // it is the list of updated input items; for ServerConnection and the default branch
            // it is the input server itself.
            switch (e.PropertyName)
            {
                // Any state change of an input server makes every flattened virtual item
                // re-evaluate its status, since one server can feed many of them.
                case "ServerState":
                    // get updated server state from input server
                    foreach (KeyValuePair<string, EVirtualItem> kvp in FlatItems)
                    {
                        // set the connection status of all virtual servers calculated
                        kvp.Value.CheckStatus();
                    }
                    break;
                case "SubscriptionUpdate":
                    // When receiving a subscription update, we know that it will be called via a subscriptions DataChanged or via a Sync Read Update Thread, 
                    // in either case this will give me a List<EItem> sender and so I cast it back to check the items inside
                    List<EItem> subscribedinputitems = sender as List<EItem>;
                    // wcitems collects the writes to send to destinations, and items collects the
                    // virtual items to report to this engine's subscribers. Both are used only on
                    // the unbuffered, unsampled path below.
                    var wcitems = new List<ItemContainer>();
                    var items = new List<EItem>();
                    foreach (EItem inputitem in subscribedinputitems)
                    {
                        // Input items without an alias are skipped because VirtualItemLookup is
                        // keyed by alias. One input alias can feed several virtual items, and each
                        // of them is handled in turn.
                        if (inputitem.Alias == null) continue;
                        // Get out the virtual item via a lookup on what bridge or calculation items contain this item as an InputItem
                        if (VirtualItemLookup.TryGetValue(inputitem.Alias, out List<EVirtualItem> relitems))
                        {
                            foreach (EVirtualItem virtualitem in relitems)
                            {
                                if (virtualitem.Watchdog.Configured)
                                {
                                    // While this may seem like ridiculous in this case, there are purposeful reasons to hook up a Watchdog to an item's input item.
                                    // For instance, a 1 sec watchdog is attached to a velocity item from an encoder in Scanline.  This watchdog comes into play when
                                    // there is a lot of noise on the velocity item, in great enough numbers where it never receives data change at a 1 sec interval.  
                                    // This way the watchdog ensures sending updates in this case.
                                    virtualitem.Watchdog.Check(true);
                                }
                                // The branches are checked in priority order. With buffering on,
                                // the value is queued even for a paused item, and
                                // WriteItemsBuffered later skips paused items without clearing
                                // their queue. Only without buffering does Paused stop the update
                                // here.
                                if (VirtualOptions.Buffer.Enabled)
                                {
                                    // we put the update in the buffer for the virtual item
                                    lock (virtualitem.BufferedValues)
                                    {
                                        // The queue is locked because the buffer timer thread
                                        // copies from the same BufferedValues under the same lock
                                        // in WriteItemsBuffered. Each entry keeps the input's
                                        // value, quality and source timestamp, so the buffer
                                        // carries every change and not only the latest one.
                                        virtualitem.BufferedValues.Enqueue(new ItemVQT(inputitem.Properties.Value,
                                            inputitem.Properties.GetQuality(), inputitem.Properties.SourceTimestamp));
                                    }
                                }
                                else if (virtualitem.Paused)
                                {
                                    // no write operation should take place while paused is true - values will not be maintained
                                    LogTrace.WriteInfo($"Calculated item {virtualitem.GetOriginalName} is paused.  No operation will take place.");
                                    // This brings the time stamp updated for other applications even though no new write is taking place
                                    if (virtualitem.IsBridge && !virtualitem.Properties.Validated)
                                    {
                                        // A paused bridge whose properties are not validated takes
                                        // the input's properties and is reported to subscribers.
                                        // Nothing is added to wcitems, so its destination is not
                                        // written.
                                        virtualitem.SetProperties(inputitem.Properties);
                                        items.Add(virtualitem);
                                    }
                                }
                                else
                                {
                                    // With WaitForSubscribeToSynchronize on, a virtual item whose
                                    // destination is not yet enabled is skipped by continue. Only
                                    // this virtual item is skipped; the others fed by the same
                                    // input are still processed.
                                    if (VirtualOptions.WaitForSubscribeToSynchronize)
                                    {
                                        // dest item must be enabled (a subscription must be present and enabled)
                                        if (!virtualitem.DestinationItem.Enabled)
                                        {
                                            LogTrace.WriteInfo($"Option {"WaitForSubscribeToSynchronize"} is set and item {virtualitem.DestinationItem.BrowsePath} has not yet subscribed.  No write operation will take place.");
                                            continue;
                                        }
                                    }
                                    // ConfirmNewUpdate decides whether the destination needs a
                                    // write. When it returns false, the virtual item is neither
                                    // written nor reported for this update.
                                    if (ConfirmNewUpdate(inputitem, virtualitem))
                                    {
                                        // The container holds the virtual item, not its
                                        // destination: WriteItems maps it to the destination and
                                        // recalculates the value from the inputs. The input's
                                        // status code is copied in, so WriteItems can recognize
                                        // the special connection qualities, and its post-write
                                        // check sees the input's status.
                                        wcitems.Add(new ItemContainer(virtualitem, inputitem.Properties.Value, inputitem.Properties.GetQuality(), inputitem.Properties.SourceTimestamp)
                                        { StatusCode = inputitem.Properties.StatusCode });
                                        items.Add(virtualitem);
                                    }
                                }
                            }
                        }
                    }
                    // When buffering or sampling is on, the buffer timer or the polling timer
                    // writes later, so nothing is written or reported here. The input change
                    // itself is still forwarded below.
                    if (VirtualOptions.Buffer.Enabled || VirtualOptions.SampleValues)
                    {
                        // Do nothing, buffering will collect and cause the best case but check first
                    }
                    else
                    {
                        // Writes are sent first. Then the virtual items that passed
                        // ConfirmNewUpdate, plus any paused bridges that took new properties, are
                        // reported to subscribers.
                        WriteItems(wcitems);
                        SubscriptionDataChanged(null, items);
                    }
                    // The raw input list is forwarded on every SubscriptionUpdate, whichever path
                    // the values took, including inputs that have no alias or feed no virtual
                    // item.
                    EVirtualServer_InputItemsDataChanged(null, subscribedinputitems);
                    break;
                case "CalculationServerInputConnected": // must have this here
                    break;
                case "ServerConnection":
                    {
                        // This event comes from input servers and is run when there is either a good or bad connection with the input server
                        EServer tempserver = sender as EServer;
                        Dictionary<string, EItem> csvemptyitems = new Dictionary<string, EItem>();
                        // Every flattened virtual item re-checks its status first, because a
                        // connection change on one input server can alter the status of many of
                        // them.
                        foreach (KeyValuePair<string, EVirtualItem> kvp in FlatItems)
                        {
                            kvp.Value.CheckStatus();
                            if (kvp.Value.DestinationItem is CSVItem) csvemptyitems[kvp.Value.DestinationItem.GetItemIdentifier()] = kvp.Value.DestinationItem;
                        }
                        List<EVirtualItem> vValues = new List<EVirtualItem>();
                        // All items of the reporting server are scanned, not only changed ones.
                        // Each aliased item maps to the virtual items it feeds, and all of those
                        // are collected for the status write and the report below.
                        foreach (KeyValuePair<string, EItem> kvp in tempserver.Items)
                        {
                            if (kvp.Value.Alias != null && VirtualItemLookup.TryGetValue(kvp.Value.Alias, out List<EVirtualItem> valueList))
                            {
                                foreach (EVirtualItem value in valueList)
                                {
                                    // On a disconnect, the virtual item's value is recalculated
                                    // from inputs that may now be null, zero or of bad quality. On
                                    // a reconnect the item is only collected.
                                    if (!tempserver.Connected)
                                    {
                                        // Been disconnected from the input server, calculate a new value with potentially null or 0s or even bad quality in
                                        // the input values
                                        value.CalculateNew(value.InputItems);
                                    }
                                    vValues.Add(value);
                                }
                            }
                        }
                        // The quality sent is 0x80000000 plus the configured number. With the
                        // defaults, a reconnect gives 0x80000000 + 55 = 0x80000037 and a
                        // disconnect gives 0x80000000 + 54 = 0x80000036. WriteItems and ForceWrite
                        // compare against the same sums through GetStatusCodeForSpecialQuality.
                        if (VirtualOptions.ServerConnectionStatus.SendServerConnectionStatus)
                        {
                            // This sends the connect or disconnect qualities to the output servers, providing an indication of the server state
                            uint qualitytouse = tempserver.Connected
                                ? new StatusCode(0x80000000 + VirtualOptions.ServerConnectionStatus.ReconnectQuality).Code
                                : new StatusCode(0x80000000 + VirtualOptions.ServerConnectionStatus.DisconnectQuality).Code;
                            SendConnectionStatusToDestination(vValues, qualitytouse);
                        }

                        // Subscribers hear of every item on the input server and then of every
                        // virtual item those items feed, whether or not a connection status was
                        // written.
                        EVirtualServer_InputItemsDataChanged(null, tempserver.Items.Values.ToList());
                        SubscriptionDataChanged(null, vValues.Cast<EItem>().ToList());
                        break;
                    }
                case "MessageInfo": // must have this here
                    // Message events from input servers are re-raised unchanged, keeping the input
                    // server as the sender.
                    OnPropertyChanged(sender, e);
                    break;
                case "ReconnectState":
                    break;
                // Done from an input server only makes every flattened virtual item re-check its
                // status.
                case "Done":
                    List<EItem> subitems = sender as List<EItem>;
                    foreach (KeyValuePair<string, EVirtualItem> kvp in FlatItems)
                    {
                        kvp.Value.CheckStatus();
                    }
                    break;
                default:
                    // Unhandled property names are written to the console. This branch expects
                    // sender to be an EServer that has a Computer.
                    Console.WriteLine("Property changed for server: " + (sender as EServer).UserFriendlyName);
                    Console.WriteLine("On computer: " + (sender as EServer).Computer.UserFriendlyName);
                    Console.WriteLine("Property: " + e.PropertyName);
                    Console.WriteLine("Server State: " + (sender as EServer).State.ToString());
                    break;
            }
        }
        /// <summary>
        /// Confirms there is a new update and that overwrite is enabled or the values are different and changed
        /// </summary>
        /// <param name="inputitem">The input item updating</param>
        /// <param name="virtualitem">The virtual item updating whose destination item should be updated</param>
        /// <returns>True if the destination items should be updated</returns>
        private bool ConfirmNewUpdate(EItem inputitem, EVirtualItem virtualitem)
        {
            // Items other than plain bridges are recalculated and compared as strings with the
            // destination's current value. Example: a result of 5 against a destination holding 5
            // gives "5" == "5", so no write. A missing destination is compared against null.
            // WriteItems later calls CalculateNew again for the same item.
            if (virtualitem.ItemType != EVirtualItem.ExpressionType.BridgeNoCalculation)
            {
                object substitutedExpression = virtualitem.CalculateNew(virtualitem.InputItems);
                return ItemProperties.ConvertValueToString(substitutedExpression) != (virtualitem.DestinationItem?.Properties.GetValueAsString());
            }
            else
            {
                // A plain bridge writes whenever the input string differs from the destination.
                // When they match, the input server's SuccessfulConnections diagnostic item is
                // compared with the count kept in the wrapper. Example: tracker 0 and diagnostic
                // "1" differ, so the tracker becomes 1 and the unchanged value is written once
                // more; the next identical value finds "1" == "1" and is dropped. The diagnostic
                // value must be a boxed int for the cast.
                if (inputitem.Properties.GetValueAsString() == (virtualitem.DestinationItem?.Properties.GetValueAsString()))
                {
                    var item = inputitem.Server.GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.SuccessfulConnections);
                    if (item.Properties.GetValueAsString() == (this.Servers[inputitem.Server.Url.ToLower()].SessionCountTracker.ToString()))
                        return false;
                    else
                        this.Servers[inputitem.Server.Url.ToLower()].SessionCountTracker = (int)(item.Properties.Value);
                }
                return true;
            }
        }


        #region SERVER QUALITY HANDLING

        /// <summary>
        /// This function is to send the defined server connection status to the referenced virtual items which are bridges
        /// </summary>
        /// <param name="virtualitems">Virtual items to send the server connection quality</param>
        /// <param name="qualitytouse">The quality to send</param>
        public void SendConnectionStatusToDestination(List<EVirtualItem> virtualitems, uint qualitytouse)
        {
            // Nothing happens unless some wrapped server whose Type is exactly output (not both)
            // is a CSVSArchiveServer. With buffering on, every given virtual item gets an entry
            // with a null value, this quality and the current UTC time queued. Without buffering,
            // only items whose destination is a CSVItem are written, through ForceWrite.
            if (Servers.Where(s => s.Value.Type == WrappedServer.WrappedType.output).Any(ss => ss.Value.Server is CSVSArchiveServer))
            {
                if (VirtualOptions.Buffer.Enabled)
                {
                    foreach (EVirtualItem virtualitem in virtualitems)
                    {
                        lock (virtualitem.BufferedValues)
                        {
                            virtualitem.BufferedValues.Enqueue(new ItemVQT(null, qualitytouse, DateTime.UtcNow));
                        }
                    }
                }
                else
                {
                    List<ItemContainer> items = new List<ItemContainer>();
                    foreach (EVirtualItem virtualitem in virtualitems)
                    {
                        if (virtualitem.DestinationItem is CSVItem)
                        {
                            // A disconnect repeats the destination's last value with this quality
                            // and a timestamp moved forward by the time since that value's system
                            // timestamp. Example: source timestamp 10:00:00, system timestamp
                            // 10:00:05 and now 10:01:05 give 10:01:00, then passed through
                            // ToUniversalTime. A destination with no source timestamp yet is
                            // skipped. Any other quality writes a null value stamped with the
                            // current UTC time.
                            if (qualitytouse == new StatusCode(0x80000000 + VirtualOptions.ServerConnectionStatus.DisconnectQuality).Code)
                            {
                                DateTime datetouse = virtualitem.DestinationItem.Properties.SourceTimestamp;
                                if (virtualitem.DestinationItem.Properties.SourceTimestamp != default(DateTime))
                                {
                                    DateTime newdatetouse = virtualitem.DestinationItem.Properties.SourceTimestamp + (DateTime.Now - virtualitem.DestinationItem.Properties.SourceSystemTimestamp);
                                    items.Add(new ItemContainer(virtualitem, virtualitem.DestinationItem.Properties.Value, qualitytouse, newdatetouse.ToUniversalTime()));
                                }
                            }
                            else
                            {
                                items.Add(new ItemContainer(virtualitem, null, qualitytouse, DateTime.UtcNow));
                            }
                        }
                    }
                    // ForceWrite applies its disconnect branch to these containers. For a bridge
                    // without calculator carrying the disconnect code, it writes the container's
                    // value and timestamp with the destination's current quality. An empty list
                    // makes no call.
                    if (items.Count > 0)
                        ForceWrite(items);
                }
            }
        }

        #endregion
        /// <summary>
        /// This event will be called from any of the output servers which is connected to this server
        /// </summary>
        /// <param name="sender">The server that was sent</param>
        /// <param name="e">The event args</param>
        private void OutputServer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This is forwarding an event from itself which should not do anything since it's a subscription
            if (sender is EVirtualServer) return;
            // Output-side events are also ignored while this engine is disconnected.
            if (!Connected) return;

            switch (e.PropertyName)
            {
                // A state change of a destination server makes every flattened virtual item
                // re-check its status, the same as on the input side.
                case "ServerState":
                    // get updated server state from input server
                    foreach (KeyValuePair<string, EVirtualItem> kvp in FlatItems)
                    {
                        kvp.Value.CheckStatus();
                    }
                    break;
                case "SubscriptionUpdate":
                    // When receiving a subscription update, we know that it will be called via a subscriptions DataChanged or via a Sync Read Update Thread, 
                    // in either case this will give me a List<EItem> sender and so I cast it back to check the items inside
                    List<EItem> subscribeditems = sender as List<EItem>;
                    // The sender is the list of updated destination items. Each is mapped by alias
                    // through OutputVirtualItemLookup, and only virtual items whose
                    // DestinationItem is that same item (compared with ==) are re-checked and
                    // reported.
                    List<EItem> subitems = new List<EItem>();
                    foreach (EItem inputitem in subscribeditems)
                    {
                        if (inputitem.Alias == null) continue;
                        // Get out the virtual item via a lookup on what bridge or calculation items contain this item as an InputItem
                        if (OutputVirtualItemLookup.TryGetValue(inputitem.Alias, out List<EVirtualItem> relitems))
                        {
                            foreach (EVirtualItem virtualitem in relitems)
                            {
                                if (virtualitem.DestinationItem == inputitem)
                                {
                                    subitems.Add(virtualitem);
                                    virtualitem.CheckStatus();
                                }
                            }
                        }
                    }
                    // Subscribers get the destination items as OutputSubscriptionUpdate, then the
                    // matching virtual items through SubscriptionDataChanged, with the original
                    // list as the sender.
                    EVirtualServer_OutputItemsDataChanged(null, subscribeditems);
                    SubscriptionDataChanged(sender, subitems);
                    break;
                case "CalculationServerInputConnected":
                    break;
                // Servers other than UA (the SQL archives) raise their connection change as Connected.
                case "Connected":
                case "ServerConnection":
                    // Only a connect acts here. Virtual items whose destination is on the
                    // connected server are collected, unless that server is a CSVSArchiveServer or
                    // the item's direction is Secondary. They are synchronized at once unless
                    // WaitForSubscribeToSynchronize defers this to the Done event. A disconnect of
                    // a destination server does nothing here.
                    List<EVirtualItem> outputvalues = new List<EVirtualItem>();
                    EServer is_enabled = sender as EServer;
                    if (is_enabled.Connected)
                    {
                        System.Diagnostics.Debug.WriteLine("Output Server Connection:" + (is_enabled.Connected));
                        foreach (KeyValuePair<string, EVirtualItem> kvp in FlatItems)
                        {
                            if (kvp.Value.DestinationItem == null) continue;
                            // The is test binds tighter than ==, so this reads as (Server is
                            // CSVSArchiveServer) == false.
                            if (kvp.Value.DestinationItem.Server == is_enabled && kvp.Value.DestinationItem.Server is CSVSArchiveServer == false)
                            {
                               if (kvp.Value.DataDirection != EVirtualItem.Direction.Secondary) outputvalues.Add(kvp.Value);
                            }
                        }
                        // The connect event is re-raised to this engine's listeners before the
                        // synchronize, with the destination server as the sender.
                        OnPropertyChanged(is_enabled, e);
                        if (!VirtualOptions.WaitForSubscribeToSynchronize)
                            Synchronize(outputvalues, false);
                    }
                    break;
                case "MessageInfo": // must have this here
                    OnPropertyChanged(sender, e);
                    break;
                case "ReconnectState":
                    break;
                case "Done":
                    foreach (KeyValuePair<string, EVirtualItem> kvp in FlatItems)
                    {
                        kvp.Value.CheckStatus();
                    }
                    // With WaitForSubscribeToSynchronize on, Done is where deferred
                    // synchronization happens. The sender is the list of destination items that
                    // finished subscribing; each is mapped back to its virtual items, which are
                    // written without forcing. A list with no matching items writes nothing.
                    if (VirtualOptions.WaitForSubscribeToSynchronize)
                    {
                        List<EVirtualItem> itemstosynch = new List<EVirtualItem>();
                        foreach (EItem inputitem in sender as List<EItem>)
                        {
                            if (inputitem.Alias == null) continue;
                            // Get out the virtual item via a lookup on what bridge or calculation items contain this item as an InputItem
                            if (OutputVirtualItemLookup.TryGetValue(inputitem.Alias, out List<EVirtualItem> relitems))
                            {
                                foreach (EVirtualItem virtualitem in relitems)
                                {
                                    if (virtualitem.DestinationItem == inputitem)
                                    {
                                        itemstosynch.Add(virtualitem);
                                        virtualitem.CheckStatus();
                                    }
                                }
                            }
                        }
                        if (itemstosynch.Count > 0)
                            Synchronize(itemstosynch, false);
                    }
                    break;
                // Live updates from destination servers need no action here.
                case "LiveUpdate":
                    break;
                default:
                    Console.WriteLine("Property changed for server: " + (sender as EServer).UserFriendlyName);
                    Console.WriteLine("On computer: " + (sender as EServer).Computer.UserFriendlyName);
                    Console.WriteLine("Property: " + e.PropertyName);
                    Console.WriteLine("Server State: " + (sender as EServer).State.ToString());
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Resets all virtual items and subscribes to them based on their subscription rate in milliseconds
        /// </summary>
        /// <param name="vItems">List of virtual items to reset</param>
        /// <param name="irate">The subscription update rate in milliseconds</param>
        private void ResetVirtualItem(List<EItem> vItems, int irate)
        {
            // Groups the virtual items by their subscription so each subscription removes its own
            // items in one call, then subscribes the whole list again at irate. A missing buffer
            // queue is created first. Exceptions from RemoveItems are swallowed, so the
            // resubscribe still happens. Every element must be an EVirtualItem, or the foreach
            // cast throws InvalidCastException.
            Dictionary<ISubscription, List<EItem>> kvitems = new Dictionary<ISubscription, List<EItem>>();
            foreach (EVirtualItem witem in vItems)
            {
                if (witem.BufferedValues == null) witem.BufferedValues = new SafeQueue<ItemVQT>();
                if (!kvitems.ContainsKey(witem.Subscription))
                    kvitems.Add(witem.Subscription, new List<EItem>());
                if (!kvitems[witem.Subscription].Contains(witem))
                    kvitems[witem.Subscription].Add(witem);
            }
            foreach (KeyValuePair<ISubscription, List<EItem>> kvp in kvitems)
            {
                try
                {
                    kvp.Key.RemoveItems(kvp.Value);
                }
                catch (Exception) { }
            }
            SubscribeToItems(vItems, ref irate);
        }

        /// <summary>
        /// Reads the items for each virtual item in the list
        /// </summary>
        /// <param name="virtualitems">Virtual items to sample</param>
        public void SampleAndSynchronize(List<EVirtualItem> virtualitems)
        {
            // Used by the polling timer when SampleValues is on. An item is sampled only when it
            // is enabled, not paused, and every input is an EItem on a connected server; an item
            // with no inputs passes that test trivially. The value is calculated here, although
            // WriteItems calculates it again from the same inputs before writing.
            List<ItemContainer> items = new List<ItemContainer>();
            List<EItem> tosend = new List<EItem>();
            HashSet<EItem> updateDataVariables = new HashSet<EItem>();
            foreach (EVirtualItem witem in virtualitems)
            {
                if (!witem.Enabled) continue;
                if (witem.Paused) continue;
                if (!witem.InputItems.TrueForAll(i => (i as EItem)?.Server.Connected ?? false)) continue;
                foreach (EItem tempitem in witem.InputItems)
                {
                    updateDataVariables.Add(tempitem as EItem);
                }
                tosend.Add(witem);
                object substitutedExpression = witem.CalculateNew(witem.InputItems);
                items.Add(new ItemContainer(witem, substitutedExpression, witem.Properties.GetQuality(),
                    witem.Properties.SourceTimestamp));
            }
            var returneditems = WriteItems(items);
            // WriteItems returns the same list it was given, so it.Item is the virtual item. For
            // each container with a good status, the destination takes the first input's timestamp
            // and value, and the later SetQuality call with the container's status code is the one
            // that remains. This step needs at least one input on every written item.
            if (Options.SetValueOnSuccessfulylWrite)
            {
                foreach (var it in returneditems)
                {
                    if (StatusCode.IsGood(it.StatusCode))
                    {
                        EVirtualItem ei = (it.Item as EVirtualItem);
                        EItem inputItem = (ei.InputItems[0] as EItem);
                        ItemProperties prop = ei.DestinationItem.Properties;
                        prop.SourceTimestamp = inputItem.Properties.SourceTimestamp;
                        prop.Value = inputItem.Properties.Value;
                        prop.SetQuality(inputItem.Properties.GetQuality());
                        prop.SetQuality(it.StatusCode);
                        ei.DestinationItem.SetProperties(prop);
                    }
                }
            }
            // Statuses are re-checked for every item passed in, including skipped ones, but only
            // the items actually written are reported.
            virtualitems.ForEach(v => v.CheckStatus());
            SubscriptionDataChanged(null, tosend);
        }
        /// <summary>
        /// Reads the items for each virtual item in the list
        /// </summary>
        /// <param name="virtualitems">Virtual items to sample</param>
        public void Synchronize(List<EVirtualItem> virtualitems, bool forcewrite)
        {
            // Called on an output connect, on Done, and by the polling timer. Two progress
            // messages are queued with EnqueueIfUnique and sent; the second only when some item
            // qualifies. Unlike sampling, paused items are not filtered here: WriteItems skips
            // them later, while ForceWrite writes them.
            List<ItemContainer> items = new List<ItemContainer>();
            List<EItem> tosend = new List<EItem>();
            HashSet<EItem> updateDataVariables = new HashSet<EItem>();
            // A null Computer is reported as N/A rather than dereferenced.
            ResourceInfo info = new ResourceInfo(this.UserFriendlyName, this.Computer == null ? "N/A" : this.Computer.UserFriendlyName);
            info.Source = this.GetType().Name;
            info.DestinationComputerName = null;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = $"Synchronizing {virtualitems.Count} items...";
            info.Date = DateTime.Now;
            this.ResourceInfo.EnqueueIfUnique(info);
            SendMessage();
            LogTrace.WriteInfo("Entering synchronize, Virtual item count: " + virtualitems.Count());
            foreach (EVirtualItem witem in virtualitems)
            {
                if (!witem.Enabled) continue;
                // An item is skipped when any input is not an EItem or is on a disconnected
                // server. A null input fails the same way, through ?? false.
                if (!witem.InputItems.TrueForAll(i => (i as EItem)?.Server.Connected ?? false))
                {
                    continue;
                }
                foreach (var inItem in witem.InputItems)
                {
                    updateDataVariables.Add(inItem as EItem);
                }
                tosend.Add(witem);
                // The container captures the virtual item's current value, but WriteItems and
                // ForceWrite both recompute the value with CalculateNew. What reaches the
                // destination therefore reflects the inputs at write time, after the read below.
                items.Add(new ItemContainer(witem, witem.Properties.Value, witem.Properties.GetQuality(), witem.Properties.SourceTimestamp));
            }
            // When nothing qualifies, the method ends here. The first message has already been
            // sent, and no watchdog check, write or event follows.
            if (tosend.Count == 0) return;
            info = new ResourceInfo(this.UserFriendlyName, this.Computer == null ? "N/A" : this.Computer.UserFriendlyName);
            info.Source = this.GetType().Name;
            info.DestinationComputerName = null;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = $"Reading {tosend.Count} items...";
            info.Date = DateTime.Now;
            this.ResourceInfo.EnqueueIfUnique(info);
            SendMessage();
            // Asks each input server to read this batch's inputs. ReadItems discards the
            // per-server results and returns an empty list.
            ReadItems(tosend);
            foreach (EVirtualItem witem in virtualitems)
            {
                // Every virtual item passed in, including skipped ones, has its configured
                // watchdog checked.
                if (witem.Watchdog.Configured)
                    witem.Watchdog.Check(true);
            }
            // forcewrite selects ForceWrite, which has no pause check and keeps the destination's
            // quality for the disconnect code. Otherwise WriteItems is used.
            if (forcewrite)
                ForceWrite(items);
            else
                WriteItems(items);
           
            // Subscribers see each input item once, because the HashSet collapsed inputs shared by
            // several virtual items.
            EVirtualServer_InputItemsDataChanged(null, updateDataVariables.ToList());
            virtualitems.ForEach(v => v.CheckStatus());
            SubscriptionDataChanged(null, tosend);
        }

        /// <summary>
        /// Browsing connects on demand and returns only the engine's top-level Items, whatever
        /// rLevel is passed.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            if (!Connected)
                Connect();

            return Items.Values.Cast<Resource>().ToList();
        }

        /// <summary>
        /// Always reports false and leaves rate as it was given.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            return false;
        }

        public override void Connect()
        {
            // The lock object is replaced, and Connected and the state are set before any other
            // step. From this point the input and output handlers stop ignoring events.
            Server_PropertyChangedLock = new object();
            Connected = true;
            State = ServerState.Asynchronous;
            // If we already have a previously set up subscription just reset the events and poll states
            if (Subscriptions.Count > 0)
            {
                ResetServerEvents();
            }
            // Every flattened item's queue is capped at BufferSize (default 10000). This step
            // needs every item in FlatItems to already have a BufferedValues queue.
            foreach (EVirtualItem eVirtualItem in FlatItems.Values)
            {
                eVirtualItem.BufferedValues.MaxSize = VirtualOptions.Buffer.BufferSize;
            }

            // StartBuffering arms the buffer timer only when buffering is enabled. Otherwise the
            // timer stays idle and values flow through direct writes.
            VirtualOptions.Buffer.StartBuffering();
            //*********************CALCULATIONS INITIALIZE
            if (DisableCalculationsOnIdle)
            {
                // debug breakpoint 
            }
            else
            {
                // With DisableCalculationsOnIdle false, calculations start at connect. They are
                // grouped by update rate, and each group goes into the Calculations subscription
                // for its rate. Example: rates 1000, 1000 and 500 give two groups, so
                // AddSubscription is asked once for 1000 and once for 500. With the default of
                // true, nothing starts here and StartVirtualItemCalculator starts them per
                // identifier.
                var grouping = ReturnSubscriptionGrouping();
                foreach (var update_rate in grouping)
                {
                    List<EVirtualItem> calculatedValues = update_rate.Value;
                    int rate = update_rate.Key;
                    // Add a new data change event from the server and the scheduled data change event
                    bool exists = false;
                    ISubscription subscription = AddSubscription("Calculations", true, ref rate, ref exists);
                    subscription.AddItems(calculatedValues.Cast<EItem>().ToList());
                    subscription.EnableItems(true);
                    subscription.DataChanged += Calculation_DataChanged;
                    foreach (EVirtualItem cal in calculatedValues)
                    {
                        // Each calculated item is marked both connected and good, and its watchdog
                        // starts when configured. StartVirtualItemCalculator applies the same
                        // steps.
                        cal.BridgeState = EVirtualItem.eBridgeState.BothConnected;
                        cal.BridgeStatus = EVirtualItem.eBridgeStatus.GoodGood;
                        if (cal.Watchdog.Configured)
                        {
                            cal.StartWatchdog();
                        }
                    }
                }
            }
            BState = BaseState.None;
        }


        /// <summary>
        /// Callback for subscription update rate timer to fire as an event.  Will invoke the calculation triggers and scan line updates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="items"></param>
        private void Calculation_DataChanged(object sender, List<EItem> items)
        {
            // Handles updates from the Calculations subscriptions and the initial pass from
            // DoInitialCalculations. Every item is reported to subscribers at the end, including
            // paused items and items without a destination, because each is added to litems before
            // those checks. Items that are not EVirtualItem still get containers, which WriteItems
            // logs and drops.
            List<ItemContainer> witems = new List<ItemContainer>();
            List<EItem> litems = new List<EItem>();
            foreach (EItem item in items)
            {
                if (item.Watchdog.Configured)
                {
                    item.Watchdog.Check(true);
                }

                litems.Add(item);
                // With buffering on, the current value is queued under the same lock the buffer
                // timer uses. The pause and destination checks then happen later, in
                // WriteItemsBuffered.
                if (VirtualOptions.Buffer.Enabled)
                {
                    lock (item.BufferedValues)
                    {
                        item.BufferedValues.Enqueue(new ItemVQT(item.Properties.Value, item.Properties.GetQuality(), item.Properties.SourceTimestamp));
                    }
                }
                else
                {
                    EVirtualItem vitem = item as EVirtualItem;
                    if (vitem != null)
                    {
                        if (vitem.Paused)
                        {
                            LogTrace.WriteInfo($"Calculated item {item.GetOriginalName} is paused.  No operation will take place.");
                            continue;
                        }
                        else if (vitem.DestinationItem == null)
                        {
                            LogTrace.WriteInfo($"Calculated destination item {item.GetOriginalName} is empty.  No write operation will take place.");
                            continue;
                        }
                    }
                    witems.Add(new ItemContainer(item, item.Properties.Value, item.Properties.GetQuality(), item.Properties.SourceTimestamp));
                }
            }
            // Sampling or buffering writes later, so only the direct path writes here. Reporting
            // happens either way.
            if (VirtualOptions.Buffer.Enabled || VirtualOptions.SampleValues)
            {
                // Do nothing, buffering will collect and cause the best case but check first
            }
            else
            {
                WriteItems(witems);
            }
            SubscriptionDataChanged(null, litems);
        }

        /// <summary>
        /// Returns subscription grouping based on update rate and the list of virtual items
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, List<EVirtualItem>> ReturnSubscriptionGrouping()
        {
            // Groups all calculations by their update rate. Example: items at 1000, 500 and 1000
            // ms give {1000: [first, third], 500: [second]}, each list in the order the dictionary
            // enumerates its values.
            Dictionary<int, List<EVirtualItem>> startCalculations = new Dictionary<int, List<EVirtualItem>>();
            foreach (EVirtualItem virtualitem in Calculations.Values)
            {
                if (!startCalculations.ContainsKey(virtualitem.Properties.UpdateRate))
                {
                    startCalculations.Add(virtualitem.Properties.UpdateRate, new List<EVirtualItem>());
                }
                startCalculations[virtualitem.Properties.UpdateRate].Add(virtualitem);
            }

            return startCalculations;
        }

        private void ResetServerEvents()
        {
        }


        public override void Disconnect()
        {
            // The buffer timer is stopped first, so no new buffered pass starts, although a
            // callback already running is not waited for. Each subscription is cast to
            // VirtualSubscriptionBETA. Any other kind throws inside the try, which logs the error
            // and skips FullyDisconnect; the state and Connected flag are still cleared below.
            VirtualOptions.Buffer.StopBuffering();
            StopMonitoring();
            try
            {
                foreach (ISubscription sub in Subscriptions.Values)
                {
                    (sub as VirtualSubscriptionBETA).StopSyncReadThread();
                }
                FullyDisconnect();
            }
            catch (Exception)
            {
                LogTrace.WriteError("Error occurred removing shutdown event  " + this.UserFriendlyName);
            }
            State = ServerState.Disconnected;
            Connected = false;
        }

        public override List<ItemContainer> ReadItems(List<EItem> items)
        {
            // The inputs of every virtual item are grouped by server so each server gets one
            // ReadItems call. Inputs are not deduplicated, so an input shared by two virtual items
            // appears twice in its server's list. Non-virtual items and non-EItem inputs are
            // ignored. The per-server results are not used, and an empty list is returned.
            Dictionary<EServer, List<EItem>> tempitems = new Dictionary<EServer, List<EItem>>();
            var asItems = new List<ItemContainer>(); // for items to update
            foreach (EVirtualItem item in items.OfType<EVirtualItem>())
            {
                foreach (Resource resource in item.InputItems)
                {
                    if (resource is EItem rItem)
                    {
                        if (!tempitems.ContainsKey(rItem.Server))
                        {
                            tempitems.Add(rItem.Server, new List<EItem>());
                        }
                        tempitems[rItem.Server].Add(rItem);
                    }
                }
            }
            foreach (KeyValuePair<EServer, List<EItem>> kvp in tempitems)
            {
                List<ItemContainer> ws = kvp.Key.ReadItems(kvp.Value);
                foreach (var scanlineItem in ws)
                {
                    // hopefully the update will take place via a subscription event, in this way we would not have to update here
                }
            }
            return asItems;
        }

        public void ReadSourceItems(List<EItem> items, string item)
        {
            // The string selects the side: exactly "Input" reads every EItem input, and any other
            // value reads the destination items. Each element is cast to EVirtualItem, and the
            // destination side needs a non-null DestinationItem. One ReadItems call is made per
            // server, and the results are not kept.
            Dictionary<EServer, List<EItem>> tempitems = new Dictionary<EServer, List<EItem>>();
            foreach (EVirtualItem appItem in items)
            {
                if (item == "Input")
                {
                    foreach (EItem resource in appItem.InputItems.Where(i => i is EItem))
                    {
                        if (!tempitems.ContainsKey(resource.Server))
                            tempitems.Add(resource.Server, new List<EItem>());
                        tempitems[resource.Server].Add(resource);
                    }
                }
                else
                {
                    if (!tempitems.ContainsKey(appItem.DestinationItem.Server))
                        tempitems.Add(appItem.DestinationItem.Server, new List<EItem>());
                    tempitems[appItem.DestinationItem.Server].Add(appItem.DestinationItem);

                }
            }
            foreach (KeyValuePair<EServer, List<EItem>> kvp in tempitems)
            {
                kvp.Key.ReadItems(kvp.Value);
            }
        }


        internal List<EItem> CreateWrappedItems(EItem wrappeditem)
        {
            List<EItem> wrappeditems = new List<EItem>();

            return wrappeditems;
        }

        internal List<EBranch> CreateWrappedBranches(EBranch wrappedbranch)
        {
            List<EBranch> wrappedbranches = new List<EBranch>();

            return wrappedbranches;
        }

        public override void RemoveSubscription(ISubscription Subscription)
        {
            // Only virtual subscriptions are removed. The subscription's own Remove runs first,
            // then it is dropped from Subscriptions by name and its items are taken out of
            // ActiveItems. Any other subscription type is only logged.
            if (!(Subscription is VirtualSubscriptionBETA))
            {
                LogTrace.WriteError("Cannot remove subscription from Calculation Server as it is not a calculation subscription");
            }
            else
            {
                (Subscription as VirtualSubscriptionBETA).Remove();
                ISubscription sub;
                Subscriptions.TryRemove(Subscription.Name, out sub);
                ActiveItems = ActiveItems.Except(Subscription.Items).ToList();
            }
        }

        public override bool StartMonitoring()
        {
            // nothing to do here, Monitoring is done on connect and known to the servers
            return true;
        }

        public override bool StopMonitoring()
        {
            // nothing to do here, Monitoring is done on disconnect and known to the servers
            return true;
        }

        #endregion

        #region VirtualServer specific methods

        public void FullyDisconnect()
        {
            // Marks this engine disconnected before disconnecting every wrapped server, input and
            // output alike. The wrappers stay in Servers with their PropertyChanged handlers, so a
            // later subscribe finds them in AddServer and does not hook the handlers again.
            Connected = false;
            State = ServerState.Disconnected;
            if (Servers != null)
            {
                foreach (WrappedServer server in Servers.Values)
                {
                    server.Server.Disconnect();
                }
            }
        }
        
        /// <summary>
        /// This function subscribes to the items for the specified update rate and will also wrap the necessary servers needed for callbacks
        /// </summary>
        /// <param name="rItems">List of items to subscribe to</param>
        /// <param name="iUpdateRate">Update rate in milliseconds to subscribe to</param>
        /// <returns>True if successful</returns>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            // With GroupEnable on, all items go through one call. Otherwise each item is
            // subscribed alone and the last call's result is returned. Because _SubscribeToItems
            // returns false only for an empty list, this path returns true whenever it completes,
            // including for an empty rItems, where the loop never runs.
            bool success = true;
            if (Options.GroupEnable)
                return _SubscribeToItems(rItems, ref iUpdateRate);
            else
            {
                foreach (var it in rItems)
                {
                    success = _SubscribeToItems(new List<EItem>() { it }, ref iUpdateRate);
                }
                return success;
            }
        }
        private bool _SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            bool bRV;
            // An empty list changes nothing and reports false. Otherwise SubscribeRate is
            // overwritten with this call's rate before any item is processed.
            if (rItems.Count == 0)
            {
                bRV = false;
            }
            else
            {
                string strUpdateRate = iUpdateRate.ToString();
                SubscribeRate = iUpdateRate;

                // This dictionary will contain the server for the item and the items for the server
                Dictionary<EServer, List<EItem>> serverMap = new Dictionary<EServer, List<EItem>>();
                // Three maps are built per server. serverMap holds input items, serverReadMap
                // holds destination items, and serverResultMap holds both and feeds the
                // subscription managers. An item is added only while it is not yet enabled, so an
                // item already subscribed, such as an input shared with an earlier virtual item,
                // is not added again.
                Dictionary<EServer, List<EItem>> serverReadMap = new Dictionary<EServer, List<EItem>>();
                Dictionary<EServer, List<EItem>> serverResultMap = new Dictionary<EServer, List<EItem>>();

                // This maps into each input server's subscription manager
                foreach (EVirtualItem item in rItems)
                {
                    // If it's not visible then don't add them just yet
                    if (!item.Enabled)
                    {
                        // A disabled virtual item is left out of every map, so this call neither
                        // wraps nor subscribes its inputs or its destination.
                        continue;
                    }
                    if (item.Watchdog.Configured)
                        item.StartWatchdog();
                    item.Properties.ResultID = 0; // clear errors
                    if (item.DestinationItem != null)
                    {
                        item.DestinationItem.EnableOnAdd = true;
                        // add the server to the server subscription map if not added
                        if (!serverResultMap.ContainsKey(item.DestinationItem.Server)) serverResultMap.Add(item.DestinationItem.Server, new List<EItem>());
                        // add the item if the item is not already added
                        if (!serverResultMap[item.DestinationItem.Server].Contains(item.DestinationItem) && !item.DestinationItem.Enabled) serverResultMap[item.DestinationItem.Server].Add(item.DestinationItem);

                        // add the server to the server read/write map if not added
                        if (!serverReadMap.ContainsKey(item.DestinationItem.Server)) serverReadMap.Add(item.DestinationItem.Server, new List<EItem>());
                        // add the item if the item is not already added
                        if (!serverReadMap[item.DestinationItem.Server].Contains(item.DestinationItem) && !item.DestinationItem.Enabled) serverReadMap[item.DestinationItem.Server].Add(item.DestinationItem);

                    }
                    // Only inputs that are EItem are mapped. Whether an input is already enabled
                    // is read from the instance its server holds under the same identifier, so the
                    // input must be in its server's Items, or the indexer throws
                    // KeyNotFoundException.
                    foreach (EItem inputitem in item.InputItems.Where(t => t is EItem))
                    {
                        inputitem.EnableOnAdd = true;
                        // add the server to the server subscription map if not added
                        if (!serverResultMap.ContainsKey(inputitem.Server)) serverResultMap.Add(inputitem.Server, new List<EItem>());
                        // add the item if the item is not already added
                        if (!serverResultMap[inputitem.Server].Contains(inputitem) && !inputitem.Server.Items[inputitem.GetItemIdentifier()].Enabled) serverResultMap[inputitem.Server].Add(inputitem);

                        // add the server to the server read/write map if not added
                        if (!serverMap.ContainsKey(inputitem.Server)) serverMap.Add(inputitem.Server, new List<EItem>());
                        // add the item if the item is not already added
                        if (!serverMap[inputitem.Server].Contains(inputitem) && !inputitem.Server.Items[inputitem.GetItemIdentifier()].Enabled) serverMap[inputitem.Server].Add(inputitem);
                    }
                }
                // In polling mode (PollServer on, SampleValues off), servers are wrapped and
                // started, but no items are added to their subscription managers; the per-rate
                // timers below drive Synchronize, which reads inputs and writes destinations.
                // StartReconnect(0) runs only when a server's subscription manager is inactive and
                // the server is neither reconnecting nor starting.
                if (Options.PollServer && !(Options as VirtualServerOptions).SampleValues)
                {
                    // this is for synchronize method to poll write server
                    foreach (KeyValuePair<EServer, List<EItem>> kvp in serverReadMap)
                    {
                        // Destination servers are wrapped as output, so their events reach
                        // OutputServer_PropertyChanged.
                        AddServer(kvp.Key, false);
                        if (!kvp.Key.SubscriptionManager.Active && !kvp.Key.IsReconnecting && !kvp.Key.StartSequenceInitializing)
                        {
                            kvp.Key.StartReconnect(0);
                        }
                    }
                    // this is for our sync read thread to poll the read servers
                    foreach (KeyValuePair<EServer, List<EItem>> kvp in serverMap)
                    {

                        // Input servers are wrapped as input. A server that is both a destination
                        // and a source ends up with Type both.
                        AddServer(kvp.Key, true);
                        if (!kvp.Key.SubscriptionManager.Active && !kvp.Key.IsReconnecting && !kvp.Key.StartSequenceInitializing)
                        {
                            kvp.Key.StartReconnect(0);
                        }
                    }
                    // this is for our all items and to get them added to this server subscription result and to start things up
                    foreach (EItem witem in rItems)
                    {
                        // One one-shot timer serves each distinct rate. It is keyed by the item's
                        // own UpdateRate, before the loop further down overwrites that with
                        // iUpdateRate. A new timer is created disabled, with the rate as its
                        // state, and armed once; SubscriptionPollTimerFired re-arms it after each
                        // run, so runs at one rate never overlap. Example: items at 1000, 1000 and
                        // 250 ms give two timers.
                        Timer t;
                        bool isnew = false;
                        if (!PollingTimerLookup.TryGetValue(witem.Properties.UpdateRate, out t))
                        {
                            t = new Timer(SubscriptionPollTimerFired, witem.Properties.UpdateRate, -1, -1);
                            PollingTimerLookup.Add(witem.Properties.UpdateRate, t);
                            PollingTimers.Add(t, new HashSet<EVirtualItem>());
                            isnew = true;
                        }
                        // The HashSet ignores an item added twice to the same timer.
                        PollingTimers[t].Add(witem as EVirtualItem);
                        // First time called, start the timer at the item's update rate
                        if (isnew)
                            t.Change(witem.Properties.UpdateRate, -1);
                    }
                }
                else
                {
                    // this is  to get all our servers in our wrapped servers setup
                    foreach (KeyValuePair<EServer, List<EItem>> kvp in serverReadMap)
                    {
                        // Without polling, servers are wrapped in the same roles, and the
                        // not-yet-enabled items are handed to each server's subscription manager.
                        AddServer(kvp.Key, false);
                    }
                    // this is for our sync read thread to poll the read servers
                    foreach (KeyValuePair<EServer, List<EItem>> kvp in serverMap)
                    {
                        AddServer(kvp.Key, true);
                    }
                    // this is for our all items and to get them added to this server subscription result and to start things up
                    foreach (KeyValuePair<EServer, List<EItem>> kvp in serverResultMap)
                    {
                        // A server whose items were all enabled already stays wrapped but gets no
                        // new items and is not restarted here.
                        if (kvp.Value.Count == 0) continue;
                        // The subscription is named by the rate as a string, so 1000 ms gives
                        // "1000".
                        kvp.Key.AddItemsToSubscriptionManager(iUpdateRate.ToString(), iUpdateRate, kvp.Value);
                        if (!kvp.Key.SubscriptionManager.Active && !kvp.Key.IsReconnecting && !kvp.Key.StartSequenceInitializing)
                        {
                            kvp.Key.StartReconnect(0);
                        }
                    }
                    // This is used for the exact InServer servers and values to be captured
                    if ((Options as VirtualServerOptions).SampleValues)
                    {
                        foreach (EItem witem in rItems)
                        {
                            Timer t;
                            bool isnew = false;
                            if (!PollingTimerLookup.TryGetValue(witem.Properties.UpdateRate, out t))
                            {
                                t = new Timer(SubscriptionPollTimerFired, witem.Properties.UpdateRate, -1, -1);
                                PollingTimerLookup.Add(witem.Properties.UpdateRate, t);
                                PollingTimers.Add(t, new HashSet<EVirtualItem>());
                                isnew = true;
                            }
                            PollingTimers[t].Add(witem as EVirtualItem);
                            // First time called, start the timer at the item's update rate
                            if (isnew)
                                t.Change(witem.Properties.UpdateRate, -1);
                        }
                    }
                }
                bRV = true;
                foreach (EItem item in rItems)
                {
                    // Every item passed in is marked asynchronous and enabled, and its update rate
                    // is set to iUpdateRate.
                    item.State = EItem.ItemState.Asynchronous;
                    item.Enabled = true;
                    item.Properties.UpdateRate = iUpdateRate;
                }
                try
                {
                    // Only items not yet in ActiveItems are appended. A List throws
                    // InvalidOperationException when it is modified while being enumerated, and
                    // the catch makes one second attempt.
                    ActiveItems.AddRange(rItems.Except(ActiveItems));
                }
                catch (InvalidOperationException)
                {
                    ActiveItems.AddRange(rItems.Except(ActiveItems));
                }
                try
                {
                    foreach (var item in rItems)
                    {
                        // The lookups the event handlers depend on are filled here: FlatItems by
                        // BrowsePath (the first entry wins), VirtualItemLookup by each input's
                        // alias without duplicates, and OutputVirtualItemLookup by the
                        // destination's alias. Inputs need a non-null alias, because a null
                        // dictionary key throws ArgumentNullException, which the catch below does
                        // not handle.
                        if (!FlatItems.ContainsKey(item.BrowsePath))
                            FlatItems.Add(item.BrowsePath, item as EVirtualItem);
                        foreach (var inputitem in (item as EVirtualItem).InputItems)
                        {
                            if (!VirtualItemLookup.ContainsKey(inputitem.Alias))
                                VirtualItemLookup.Add(inputitem.Alias, new List<EVirtualItem>());

                            if (!VirtualItemLookup[inputitem.Alias].Contains(item as EVirtualItem))
                                VirtualItemLookup[inputitem.Alias].Add(item as EVirtualItem);
                        }

                        // Only items with a destination enter OutputVirtualItemLookup, and the
                        // destination's Tag is set to point back to the virtual item that writes
                        // it.
                        if ((item as EVirtualItem).DestinationItem != null)
                        {
                            if (!OutputVirtualItemLookup.ContainsKey((item as EVirtualItem).DestinationItem.Alias))
                                OutputVirtualItemLookup.Add((item as EVirtualItem).DestinationItem.Alias,
                                    new List<EVirtualItem>());

                            OutputVirtualItemLookup[(item as EVirtualItem).DestinationItem.Alias]
                                .Add(item as EVirtualItem);

                            (item as EVirtualItem).DestinationItem.Tag = item;
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                }
                // A summary message is queued. For one item it names the item; for several it
                // gives the count. Both forms name the first item's server and the rate.
                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer == null ? "N/A" : Computer.UserFriendlyName);
                info.Source = GetType().Name;
                if (rItems.Count() == 1)
                {
                    info.DestinationComputerName = null;
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    info.Description = "Subscribed to \"" + rItems[0].UserFriendlyName + "\" from " + rItems[0].Server.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                    info.Date = DateTime.Now;
                }
                else
                {
                    info.DestinationComputerName = null;
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    info.Description = "Subscribed " + rItems.Count().ToString() + " items from " + rItems[0].Server.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                    info.Date = DateTime.Now;
                }
                this.ResourceInfo.EnqueueIfUnique(info);
            }
            return bRV;
        }


        private void SubscriptionPollTimerFired(object state)
        {
            // The timer state is the update rate, which finds the timer and its item set. The set
            // is copied with ToList before the work, and the timer is re-armed only after the work
            // ends, so the period runs from the end of one pass. Example: at 1000 ms with a 300 ms
            // pass, passes start about 1300 ms apart.
            int updaterate = (int)state;
            System.Threading.Timer t = PollingTimerLookup[updaterate];
            HashSet<EVirtualItem> items = PollingTimers[t];
            if (VirtualOptions.SampleValues)
            {
                SampleAndSynchronize(items.ToList());
                t?.Change(updaterate, -1);
            }
            else
            {
                // Without sampling, a non-forced Synchronize runs, and then subscribers hear of
                // every destination item in the set as OutputSubscriptionUpdate.
                Synchronize(items.ToList(), false);
                var itemstoupdate = new List<EItem>();
                foreach (var witem in items)
                {
                    if (witem.DestinationItem != null)
                        itemstoupdate.Add(witem.DestinationItem);
                }
                EVirtualServer_OutputItemsDataChanged(null, itemstoupdate);
                t?.Change(updaterate, -1);
            }
        }

        /// <summary>
        /// Disconnect the specified items
        /// </summary>
        /// <param name="rItems">List of items to disconnect</param>
        public override void UnSubscribeToItems(List<EItem> rItems, bool bDeleteSubscription)
        {
            // Input and destination items are grouped by server and unsubscribed with one call per
            // server, always passing true. Each virtual item is removed from the VirtualItemLookup
            // list of each input, leaving the key in place. It is then removed from ActiveItems
            // and disabled. FlatItems and OutputVirtualItemLookup are not changed here.
            Dictionary<EServer, List<EItem>> serverreaditems = new Dictionary<EServer, List<EItem>>();
            Dictionary<EServer, List<EItem>> serverwriteitems = new Dictionary<EServer, List<EItem>>();
            foreach (EVirtualItem item in rItems)
            {
                foreach (EItem resource in item.InputItems.OfType<EItem>())
                {
                    if (!serverreaditems.ContainsKey(resource.Server))
                    {
                        serverreaditems.Add(resource.Server, new List<EItem>());
                    }
                    serverreaditems[resource.Server].Add(resource);
                    if (VirtualItemLookup.ContainsKey(resource.Alias))
                        VirtualItemLookup[resource.Alias].Remove(item);
                }
                if (item.DestinationItem != null && !serverwriteitems.ContainsKey(item.DestinationItem.Server))
                {
                    serverwriteitems.Add(item.DestinationItem.Server, new List<EItem>());
                }
                if (item.DestinationItem != null) serverwriteitems[item.DestinationItem.Server].Add(item.DestinationItem);
                ActiveItems.Remove(item);
                item.Enabled = false;
            }
            foreach (KeyValuePair<EServer, List<EItem>> kvp in serverreaditems)
            {
                kvp.Key.UnSubscribeToItems(kvp.Value, true);
            }
            foreach (KeyValuePair<EServer, List<EItem>> kvp in serverwriteitems)
            {
                kvp.Key.UnSubscribeToItems(kvp.Value, true);
            }
        }
        #region Methods to be run from EVirtualSubscriptionBETA
        public void StopVirtualItemCalculator(List<string> identifiers)
        {
            // The guard lets the body run only when DisableCalculationsOnIdle is true and
            // identifiers is non-null and non-empty. With identifiers null the left operand is
            // already true, so || short-circuits and Count is never read. Example: flag false with
            // three identifiers gives !(false) = true, so nothing stops.
            if (!(DisableCalculationsOnIdle && identifiers != null) || identifiers.Count == 0)
            {
                // debug breakpoint 
            }
            else
            {
                // For each rate group, the Calculations subscription for that rate is fetched or
                // created. Its items are disabled and then removed, and any configured watchdogs
                // are stopped.
                var grouping = SelectSubscriptionGrouping(identifiers);
                foreach (var update_rate in grouping)
                {
                    List<EVirtualItem> calculatedValues = update_rate.Value;
                    int rate = update_rate.Key;
                    bool check = false;
                    // Add a new data change event from the server and the scheduled data change event
                    ISubscription subscription = AddSubscription("Calculations", true, ref rate, ref check);
                    subscription.EnableItems(calculatedValues.Cast<EItem>().ToList(), false);
                    subscription.RemoveItems(calculatedValues.Cast<EItem>().ToList());
                    foreach (EVirtualItem cal in calculatedValues)
                    {
                        if (cal.Watchdog.Configured)
                        {
                            cal.StopWatchdog();
                        }
                    }
                }
            }
        }
        public void StartVirtualItemCalculator(List<string> identifiers)
        {
            // Same guard as StopVirtualItemCalculator: calculations start per identifier only when
            // DisableCalculationsOnIdle is true.
            if (!(DisableCalculationsOnIdle && identifiers != null) || identifiers.Count == 0)
            {
                // debug breakpoint 
            }
            else
            {
                var grouping = SelectSubscriptionGrouping(identifiers);
                foreach (var update_rate in grouping)
                {
                    List<EVirtualItem> calculatedValues = update_rate.Value;
                    int rate = update_rate.Key;
                    // Add a new data change event from the server and the scheduled data change event
                    bool check = false;
                    ISubscription subscription = AddSubscription("Calculations", true, ref rate, ref check);
                    subscription.AddItems(calculatedValues.Cast<EItem>().ToList());
                    subscription.EnableItems(true);
                    // The handler is removed before it is added, so starting the same rate group
                    // more than once leaves a single Calculation_DataChanged subscription.
                    subscription.DataChanged -= Calculation_DataChanged;
                    subscription.DataChanged += Calculation_DataChanged;
                    foreach (EVirtualItem cal in calculatedValues)
                    {
                        cal.BridgeState = EVirtualItem.eBridgeState.BothConnected;
                        cal.BridgeStatus = EVirtualItem.eBridgeStatus.GoodGood;
                        if (cal.Watchdog.Configured)
                        {
                            cal.StartWatchdog();
                        }
                    }
                }
            }

        }

        Dictionary<int, List<EVirtualItem>> SelectSubscriptionGrouping(List<string> identifiers)
        {
            // Each identifier is first tried as a Calculations key, which ReadXml makes the
            // BrowsePath. If that fails, the values are scanned for a matching GetItemIdentifier.
            // Unknown identifiers are skipped, and a repeated identifier is added once. Example:
            // ["Flow", "Flow", "Unknown"] with Flow at 500 ms gives {500: [Flow]}.
            Dictionary<int, List<EVirtualItem>> startCalculations = new Dictionary<int, List<EVirtualItem>>();
            foreach (var itemID in identifiers)
            {
                if (!Calculations.TryGetValue(itemID, out EVirtualItem virtualitem))
                {
                    foreach (var item in Calculations.Values)
                    {
                        if (item.GetItemIdentifier() == itemID)
                        {
                            virtualitem = item;
                            break;
                        }
                    }
                }
                // TryGetValue sets virtualitem to null on a miss, so it stays null when the scan
                // also finds nothing.
                if (virtualitem is null) continue;
                if (!startCalculations.ContainsKey(virtualitem.Properties.UpdateRate))
                {
                    startCalculations.Add(virtualitem.Properties.UpdateRate, new List<EVirtualItem>());
                }
                if (!startCalculations[virtualitem.Properties.UpdateRate].Contains(virtualitem))
                {
                    startCalculations[virtualitem.Properties.UpdateRate].Add((virtualitem));
                }
            }

            return startCalculations;
        }

        public void DoInitialCalculations()
        {
            // Calculates every calculation once and passes the changed ones through
            // Calculation_DataChanged as if the subscription had fired, so the buffering and
            // sampling settings apply as usual. Any exception is logged and not rethrown.
            try
            {
                List<EItem> litems = EVirtualItemCalculate(Calculations.Values.ToList());
                if (litems.Any())
                {
                    Calculation_DataChanged(this, litems);
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(ex);
            }

        }
        #endregion

        #region Calculated Items 

        /// <summary>
        /// This functions calculates a list of items and returns a list of items that had an update in their value to write to the destination
        /// </summary>
        /// <param name="items">List of items to calculate new values for</param>
        /// <returns>List of items that require an update</returns>
        public List<EItem> EVirtualItemCalculate(List<EVirtualItem> items)
        {
            // Collects, in input order, the items whose single-item calculation reported a change.
            var updatedItems = new List<EItem>();
            foreach (EVirtualItem item in items)
            {
                if (EVirtualItemCalculate(item))
                {
                    updatedItems.Add(item);
                }
            }
            return updatedItems;
        }
        /// <summary>
        /// Calculates a value for an item and returns true if it should be updated otherwise it returns false
        /// </summary>
        /// <param name="item">The item to calculate a new value for</param>
        /// <returns>True if there is an update available otherwise false</returns>
        public bool EVirtualItemCalculate(EVirtualItem item)
        {
            // don't update if it's not a calculated item (e.g. bridge)
            if (item.ItemType != EVirtualItem.ExpressionType.CalculationWithTimer) return false;

            // The previous value is captured before the inputs are examined, so the comparison
            // below is against the value from before this call.
            var oldValue = item.Properties.Value;
            foreach (EItem it in item.InputItems.OfType<EItem>())
            {
                // A calculation is skipped while any input value is null or an empty string.
                if (string.IsNullOrEmpty(it.Properties.Value?.ToString()))
                {
                    return false;
                }
            }

            // Values are compared by their string form, so a change of type alone is not an
            // update. Example: an old value "12" and a new int 12 both give "12", so nothing
            // changes. On a change, the timestamp becomes DateTime.Now, the quality is set to 192,
            // and true is returned.
            object substitutedExpression = item.CalculateNew(item.InputItems);
            if (substitutedExpression?.ToString() != oldValue?.ToString())
            {
                ItemProperties prop = item.Properties;
                prop.SourceTimestamp = DateTime.Now;
                prop.Value = substitutedExpression;
                prop.SetQuality(192);
                item.SetProperties(prop);
                return true;
            }
            return false;
        }

        #endregion

        #endregion
        private void buffercallback(object state)
        {
            // Runs on the buffer timer. Every flattened item is offered to WriteItemsBuffered,
            // which skips paused items and items without a destination; all of them are then
            // reported. The timer is re-armed as one-shot after the work, so with BufferWriteRate
            // 1000 each pass starts 1000 ms after the previous one ends.
            List<EItem> written = FlatItems.Values.Cast<EItem>().ToList();
            WriteItemsBuffered(written);
            LogTrace.WriteInfo("buffercallback 2");
            SubscriptionDataChanged(null, written);
            VirtualOptions.Buffer.BufferTimer.Change(VirtualOptions.Buffer.BufferWriteRate, -1);
        }

        #region IBufferedWrite Methods
        
        /// <summary>
        /// Drains at most UpdatesPerCall queued values per virtual item on each call. Values are
        /// copied, not removed, into the destination's queue. They leave the virtual item's queue
        /// only after a write whose destination ResultID is 0, so values from a failed write are
        /// copied again on the next call. Each element must be an EVirtualItem.
        /// </summary>
        public bool WriteItemsBuffered(List<EItem> virtualitems)
        {
            List<ItemContainer> items = new List<ItemContainer>();
            Dictionary<string, HashSet<EItem>> servermap = new Dictionary<string, HashSet<EItem>>();
            Dictionary<EItem, ItemVQT> lastvqt = new Dictionary<EItem, ItemVQT>();
            foreach (EItem witem in virtualitems)
            {
                if ((witem as EVirtualItem).Paused)
                {
                    LogTrace.WriteInfo($"Calculated item {witem.GetOriginalName} is paused.  Values will be buffered but no write operation will take place.");
                    continue;
                }
                if ((witem as EVirtualItem).DestinationItem == null) continue;
                (witem as EVirtualItem).DestinationItem.BufferedValues.Clear();
                // The destination queue was just cleared, so it holds only this call's batch, and
                // the counter stops the copy at UpdatesPerCall. Example: with 45 queued and
                // UpdatesPerCall 20, the first 20 are copied and 25 wait for later calls. With 0,
                // the first check matches and nothing is copied; a negative value never matches,
                // so everything is copied.
                int countertemp = 0;
                lock (witem.BufferedValues)
                {
                    // dump in the destination items buffer and let the other (i.e. this) code handle the rest in the faster loop
                    // this will let us minimize the lock length of time while we handle the other stuff afterwards
                    LogTrace.WriteInfo(
                        $"Item: {witem.BrowsePath} buffersize before write: {witem.BufferedValues.Count}");
                    foreach (ItemVQT value in witem.BufferedValues)
                    {
                        if (countertemp == VirtualOptions.Buffer.UpdatesPerCall) break;
                        countertemp++;
                        (witem as EVirtualItem).DestinationItem.BufferedValues.Enqueue(value);
                        if (!servermap.ContainsKey((witem as EVirtualItem).DestinationItem.Server.Url.ToLower()))
                        {
                            servermap.Add((witem as EVirtualItem).DestinationItem.Server.Url.ToLower(),
                                new HashSet<EItem>());
                        }

                        // lastvqt keeps only the last copied value per destination. Servers
                        // without buffered writes receive just that value.
                        lastvqt[(witem as EVirtualItem).DestinationItem] = value;
                        servermap[(witem as EVirtualItem).DestinationItem.Server.Url.ToLower()].Add(
                            (witem as EVirtualItem).DestinationItem);
                    }
                }
                LogTrace.WriteInfo(
                    $"destination Item: {(witem as EVirtualItem).DestinationItem.BrowsePath} buffersize before write: {(witem as EVirtualItem).DestinationItem.BufferedValues.Count}");
            }

            foreach (KeyValuePair<string, HashSet<EItem>> kvp in servermap)
            {
                // The key comes from the destination URL lowered the same way AddServer stores it;
                // a destination whose server was never wrapped has no entry here and is skipped.
                if (!Servers.ContainsKey(kvp.Key)) continue;
                EServer s = Servers[kvp.Key].Server;
                // A server implementing IBufferedWrite gets the destination items, whose queues
                // carry the whole batch. Any other server gets one container per destination,
                // built from its last copied value, so intermediate values are not written to it.
                if (s is IBufferedWrite write)
                    (s as IBufferedWrite)?.WriteItemsBuffered(kvp.Value.ToList());
                else
                {
                    List<ItemContainer> ws = new List<ItemContainer>();
                    foreach (EItem item in kvp.Value)
                    {
                        ItemVQT vqt = lastvqt[item];
                        ItemContainer container = new ItemContainer(item, vqt.Value, vqt.StatusCode, vqt.SourceTimeStamp, vqt.ServerTimeStamp);
                        ws.Add(container);
                    }
                    s.WriteItems(ws);
                }
                foreach (var it in kvp.Value)
                {
                    // ResultID 0 counts as success, matching _SubscribeToItems, which resets it to
                    // 0 to clear errors. Each virtual item writing to this destination then
                    // dequeues one entry for each entry left in the destination's queue, so
                    // exactly the written batch leaves its queue. When several virtual items share
                    // a destination, the first one empties the destination's queue and the later
                    // ones dequeue nothing.
                    if (it.Properties.ResultID == 0)
                    {
                        if (OutputVirtualItemLookup.TryGetValue(it.Alias, out List<EVirtualItem> valueList))
                        {
                            foreach (EVirtualItem vItem in valueList)
                            {
                                while (it.BufferedValues.Count > 0)
                                {
                                    ItemVQT itemPropOne = it.BufferedValues.Dequeue();
                                    ItemVQT itemPropTwo = vItem.BufferedValues.Dequeue();
                                    // With SetValueOnSuccessfulylWrite on, each dequeued pair sets
                                    // both the destination and the virtual item from the
                                    // destination's entry, so both end up holding the last value
                                    // of the batch.
                                    if (Options.SetValueOnSuccessfulylWrite)
                                    {
                                        ItemProperties prop = it.Properties;
                                        prop.SourceTimestamp = itemPropOne.SourceTimeStamp;
                                        prop.Value = itemPropOne.Value;
                                        prop.SetQuality(itemPropOne.StatusCode);
                                        vItem.DestinationItem.SetProperties(prop);
                                        vItem.SetProperties(prop);
                                    }
                                }

                                LogTrace.WriteInfo($"Item: {vItem.BrowsePath} buffersize AFTER write: {vItem.BufferedValues.Count}");
                                LogTrace.WriteInfo($"Destination Item: {vItem.DestinationItem.BrowsePath} buffersize AFTER write: {vItem.DestinationItem.BufferedValues.Count}");
                            }
                        }
                    }
                    else
                    {
                        // A non-zero ResultID leaves the virtual item's queue untouched, so the
                        // same values are copied into the destination's queue again on the next
                        // call.
                        Debug.WriteLine("21060721 - Results " + it.Properties.ResultID.ToString());
                    }
                }
            }

            return true;
        }

        #endregion

        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            // This function removes the subscription data changed events for the input items and output items of the items in the subscription
            // and the data changed event of the subscription itself
            VirtualSubscriptionBETA sub = subscription as VirtualSubscriptionBETA;
            // Each item of the subscription must be an EVirtualItem. Inputs on disconnected
            // servers are skipped. For the others, the input server detaches its own handler from
            // the input's subscription, and this subscription's InputDataChanged is removed from
            // it. The destination is handled the same way with DestinationDataChanged, and this
            // engine's SubscriptionDataChanged is detached last.
            foreach (EVirtualItem it in sub.Items)
            {
                foreach (EItem item in it.InputItems.Where(t => t is EItem))
                {
                    if (!item.Server.Connected) continue;
                    ISubscription s = item.Subscription;
                    item.Server.RemoveDataChangedEvent(s);
                    s.DataChanged -= (subscription as VirtualSubscriptionBETA).InputDataChanged;
                }
                if (it.DestinationItem != null)
                {
                    // continue moves to the next virtual item. Since the destination is the last
                    // step, only its own unhooking is skipped.
                    if (!it.DestinationItem.Server.Connected) continue;
                    ISubscription s = it.DestinationItem.Subscription;
                    it.DestinationItem.Server.RemoveDataChangedEvent(s);
                    s.DataChanged -= (subscription as VirtualSubscriptionBETA).DestinationDataChanged;
                }
            }

            subscription.DataChanged -= SubscriptionDataChanged;
        }

        internal override void ReSubscribeItems()
        {
        }

        #region MethodImplementations
        /// <summary>
        /// Containers must hold virtual items: paused ones are skipped, and other kinds are logged
        /// and dropped. For ordinary items the container's value is not used. It is recalculated
        /// with CalculateNew, and the quality and source timestamp come from the virtual item's
        /// properties. Containers are grouped by the destination server's lowercased URL, with one
        /// WriteItems call per server.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            Dictionary<string, List<ItemContainer>> serveritems = new Dictionary<string, List<ItemContainer>>();
            foreach (var witem in itemstowrite)
            {
                if (witem.Item is EVirtualItem it)
                {
                    if (it.Paused)
                    {
                        LogTrace.WriteInfo($"Calculated item {it.GetOriginalName} is paused.  No operation will take place.");
                        continue;
                    }
                }
                else
                {
                    LogTrace.WriteError($"The item to write to is null ({witem?.Item?.BrowsePath}).");
                    continue;
                }
                object substitutedExpression = it.CalculateNew(it.InputItems);
                if (it.DestinationItem != null)
                {
                    uint quality = it.Properties.GetQuality();
                    var sourcetimestamp = it.Properties.SourceTimestamp;
                    // For a bridge without calculator, a container whose status equals the special
                    // disconnect or reconnect code keeps its own value, quality and timestamp
                    // instead of a recalculated value. Example: with DisconnectQuality 54 the code
                    // is 0x80000036.
                    if(it.bBridgewithoutCalculator)
                    {
                        if (witem.StatusCode == GetStatusCodeForSpecialQuality(VirtualOptions.ServerConnectionStatus.DisconnectQuality) || witem.StatusCode == GetStatusCodeForSpecialQuality(VirtualOptions.ServerConnectionStatus.ReconnectQuality))
                        {
                            substitutedExpression = witem.Value;
                            quality = witem.StatusCode.Code;
                            sourcetimestamp = witem.SourceTimeStamp;
                        }
                    }
                    
                    if (!serveritems.ContainsKey(it.DestinationItem.Server.Url.ToLower()))
                    {
                        serveritems.Add(it.DestinationItem.Server.Url.ToLower(), new List<ItemContainer>());
                    }
                    // StatusCode is copied from the incoming container, and this copied status is
                    // what the post-write check below tests with StatusCode.IsGood.
                    serveritems[it.DestinationItem.Server.Url.ToLower()].Add(new ItemContainer(
                        it.DestinationItem, 
                        substitutedExpression,
                        quality,
                        sourcetimestamp)
                        {
                            StatusCode = witem.StatusCode
                        });
                }
                else
                {
                    // Without a destination, the virtual item keeps the calculated value itself,
                    // stamped now with quality 192, and is reported at once.
                    Debug.WriteLine("No destination item, skipping item " + it.GetItemIdentifier());
                    ItemProperties temp = it.Properties;
                    temp.SourceTimestamp = DateTime.Now;
                    temp.Value = substitutedExpression;
                    temp.SetQuality(192);
                    it.SetProperties(temp);
                    SubscriptionDataChanged(null, new List<EItem>() { it });
                }
            }
            foreach (KeyValuePair<string, List<ItemContainer>> kvp in serveritems)
            {
                // A destination server that was never wrapped through AddServer has no entry, and
                // its writes are skipped without a message.
                if (!Servers.ContainsKey(kvp.Key))
                {
                    continue;
                }
                EServer s = Servers[kvp.Key].Server;
                List<ItemContainer> itemswritten = s.WriteItems(kvp.Value);
                foreach (var it in kvp.Value)
                {
                    if (StatusCode.IsGood(it.StatusCode))
                    {
                        // For each good container, every virtual item mapped to the destination's
                        // alias may clear its buffer. It takes the written value when
                        // SetValueOnSuccessfulylWrite is on. The update is also forwarded as a
                        // data stream entry when the destination server is a CSVSArchiveServer.
                        if (OutputVirtualItemLookup.TryGetValue(it.Item.Alias, out List<EVirtualItem> valueList))
                        {
                            foreach (var vItem in valueList)
                            {
                                CheckForBufferClear(it.Item, vItem);
                                if (Options.SetValueOnSuccessfulylWrite)
                                {
                                    ItemProperties prop = vItem.DestinationItem.Properties;
                                    prop.SourceTimestamp = it.SourceTimeStamp;
                                    prop.Value = it.Value;
                                    prop.SetQuality(it.StatusCode);
                                    vItem.DestinationItem.SetProperties(prop);
                                    vItem.SetProperties(prop);

                                    //forcing unequal quality sets to raise data updates until write statuses are revisited
                                    if (vItem.DestinationItem is UAItem && (vItem.DestinationItem as UAItem).Item.NodeClass == NodeClass.Method)
                                    {
                                        OutputServer_PropertyChanged(new List<EItem>() {vItem.DestinationItem}, new PropertyChangedEventArgs("SubscriptionUpdate"));
                                    }
                                    
                                }

                                //Archive to csv files.
                                AddUpdateToDataStream(s, it);
                            }
                        }
                    }
                    else
                    {
                        // A container whose carried status is not good is only logged, and nothing
                        // is mirrored back.
                        LogTrace.WriteInfo("21121010 - There was an error writing. The result ID is not successful.");
                    }
                } 
            }
            // The list passed in is returned unchanged. SampleAndSynchronize relies on this to
            // reach the virtual items through it.Item.
            return itemstowrite;
        }

        private void AddUpdateToDataStream(EServer csvarchiveserver, ItemContainer itemcontainer)
        {
            // Only CSVSArchiveServer destinations produce a stream entry. The container becomes
            // one CSV update string in a one-element queue keyed by that server, raised as
            // DataStreamUpdate with the dictionary as the sender. Other servers are ignored.
            if (csvarchiveserver is CSVSArchiveServer)
            {
                CSVSArchiveServer server = (csvarchiveserver as CSVSArchiveServer);
                var updates = server?.ConvertToCsvUpdate(itemcontainer);
                var allupdates = new Dictionary<CSVSArchiveServer, SafeQueue<string>>();
                SafeQueue<string> temp = new SafeQueue<string>();
                temp.Enqueue(updates);
                allupdates[csvarchiveserver as CSVSArchiveServer] = temp;
                OnPropertyChanged(allupdates, new PropertyChangedEventArgs("DataStreamUpdate"));
            }
        }

        internal uint GetStatusCodeForSpecialQuality(uint disconnectQuality)
        {
            // Both special qualities go through this sum, despite the parameter name. Example: 55
            // gives 0x80000000 + 55 = 0x80000037.
            return new StatusCode(0x80000000 + disconnectQuality).Code;
        }

        private List<EItem> ForceWrite(List<ItemContainer> itemstowrite)
        {
            // Same mapping as WriteItems but without the pause and type checks, so every container
            // must hold an EVirtualItem, and paused items are written. It always returns a new
            // empty list and, unlike WriteItems, sends nothing to the data stream.
            Dictionary<string, List<ItemContainer>> serveritems = new Dictionary<string, List<ItemContainer>>();
            foreach (ItemContainer witem in itemstowrite)
            {
                EVirtualItem item = witem.Item as EVirtualItem;
                object substitutedExpression = item.CalculateNew(item.InputItems);
                if (item.DestinationItem != null)
                {
                    uint quality = item.Properties.GetQuality();
                    var sourcetimestamp = item.Properties.SourceTimestamp;
                    if (item.bBridgewithoutCalculator)
                    {
                        // For a bridge without calculator carrying a special code, the container's
                        // value and timestamp are kept. For the disconnect code, the quality
                        // argument reverts to the destination's current quality, while StatusCode
                        // below still carries the special code.
                        if (witem.GetQuality() == GetStatusCodeForSpecialQuality(VirtualOptions.ServerConnectionStatus.DisconnectQuality) || witem.GetQuality() == GetStatusCodeForSpecialQuality(VirtualOptions.ServerConnectionStatus.ReconnectQuality))
                        {
                            substitutedExpression = witem.Value;
                            quality = witem.StatusCode.Code;
                            sourcetimestamp = witem.SourceTimeStamp;
                            if (witem.GetQuality() == GetStatusCodeForSpecialQuality(VirtualOptions.ServerConnectionStatus.DisconnectQuality))
                            {
                                quality = item.DestinationItem.Properties.GetQuality();
                            }
                        }
                    }

                    if (!serveritems.ContainsKey(item.DestinationItem.Server.Url.ToLower()))
                    {
                        serveritems.Add(item.DestinationItem.Server.Url.ToLower(), new List<ItemContainer>());
                    }
                    serveritems[item.DestinationItem.Server.Url.ToLower()].Add(new ItemContainer(
                        item.DestinationItem, 
                        substitutedExpression,
                        quality,
                        sourcetimestamp)
                        {
                           StatusCode = witem.StatusCode
                        });
                    
                }
                else
                {
                    Debug.WriteLine("No destination item, skipping item " + item.GetItemIdentifier());
                    ItemProperties temp = item.Properties;
                    temp.SourceTimestamp = DateTime.Now;
                    temp.Value = substitutedExpression;
                    temp.SetQuality(192);
                    item.SetProperties(temp);
                    SubscriptionDataChanged(null, new List<EItem>() {item});
                }
            }
            foreach (KeyValuePair<string, List<ItemContainer>> kvp in serveritems)
            {
                if (!Servers.ContainsKey(kvp.Key))
                {
                    continue;
                }
                EServer s = Servers[kvp.Key].Server;
                s.WriteItems(kvp.Value);
                foreach(var it in kvp.Value)
                {
                    if (StatusCode.IsGood(it.StatusCode))
                    {
                        if (OutputVirtualItemLookup.TryGetValue(it.Item.Alias, out List<EVirtualItem> valueList))
                        {
                            foreach (var vItem in valueList)
                            {
                                CheckForBufferClear(it.Item, vItem);
                                // Mirroring back to the destination and the virtual item is
                                // skipped when the container reports IsSpecialQuality, so
                                // connection status writes leave the stored values as they are.
                                if (Options.SetValueOnSuccessfulylWrite && !it.IsSpecialQuality())
                                {
                                    ItemProperties prop = vItem.DestinationItem.Properties;
                                    prop.SourceTimestamp = it.SourceTimeStamp;
                                    prop.Value = it.Value;
                                    prop.SetQuality(it.StatusCode);
                                    vItem.DestinationItem.SetProperties(prop);
                                    vItem.SetProperties(prop);

                                    //forcing unequal quality sets to raise data updates until write statuses are revisited
                                    if (vItem.DestinationItem is UAItem && (vItem.DestinationItem as UAItem).Item.NodeClass == NodeClass.Method)
                                    {
                                        OutputServer_PropertyChanged(new List<EItem>() {vItem.DestinationItem}, new PropertyChangedEventArgs("SubscriptionUpdate"));
                                    }
                                    
                                }
                            }
                        }
                    }
                } 
            }
            return new List<EItem>();
        }

        private void CheckForBufferClear(EItem it, EVirtualItem eVirtualItem)
        {
            // Only archiving virtual items are affected. The server is a CSVBundleServer or a
            // CSVSArchiveServer, and if it has bArchiveTotalLimit on and bArchiveTotalLimitBuffer
            // off, the virtual item's queued values are discarded and BridgeWithoutCalculate is
            // called on it.
            if (eVirtualItem.Archiving)
            {
                if (it.Server is CSVBundleServer csvs)
                {
                    if (csvs.Settings.bArchiveTotalLimit && !csvs.Settings.bArchiveTotalLimitBuffer)
                    {
                        eVirtualItem.BufferedValues.Clear();
                        eVirtualItem.BridgeWithoutCalculate();
                    }
                }
                else if (it.Server is CSVSArchiveServer csvsdb)
                {
                    if (csvsdb.Settings.bArchiveTotalLimit && !csvsdb.Settings.bArchiveTotalLimitBuffer)
                    {
                        eVirtualItem.BufferedValues.Clear();
                        eVirtualItem.BridgeWithoutCalculate();
                    }
                }
            }
        }

        public override bool CheckForDisconnection(uint errorcode)
        {
            // Returns true as soon as any wrapped server, input or output, treats the code as a
            // disconnection. With no wrapped servers it returns false.
            foreach (WrappedServer ws in Servers.Values)
            {
                if (ws.Server.CheckForDisconnection(errorcode))
                    return true;
            }
            return false;
        }
        #endregion
        #region IXmlSerializable

        /// <summary>
        /// Returning null here is the usual value for IXmlSerializable.GetSchema.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema() { return null; }
        public void ReadXml(XmlReader reader)
        {

            // The Name attribute sets all four names, as the constructor does. A new local
            // computer becomes both Parent and Computer.
            UserFriendlyName = reader.GetAttribute("Name");
            ProgID = UserFriendlyName;
            BrowsePath = UserFriendlyName;
            Url = BrowsePath;
            Alias = reader.GetAttribute("Alias");
            Parent = Computer = new EComputer(null, "localhost");

            // An empty element ends reading here and keeps the buffer settings made by the
            // constructor.
            if (reader.IsEmptyElement) return;


            while (reader.Read())
            {
                // Child elements are read until the first non-start node. A Branch is deserialized
                // from its own subtree, and an Item directly from the reader. Each gets this
                // engine as its parent and this engine's path in front of its own.
                if (!reader.IsStartElement()) break;
                if (reader.Name == "Branch")
                {
                    XmlReader subreader = reader.ReadSubtree();
                    subreader.Read();
                    VirtualBranch branch = new VirtualBranch();
                    XmlSerializer xmlser = new XmlSerializer(typeof(VirtualBranch));
                    branch = xmlser.Deserialize(subreader) as VirtualBranch;
                    branch.Parent = this;
                    branch.DirectoryPath.InsertRange(0, DirectoryPath);
                    Branches.Add(branch.GetIdentifier(), branch);
                }
                if (reader.Name == "Item" && reader.IsStartElement())
                {
                    EVirtualItem item = new EVirtualItem();
                    XmlSerializer xmlser = new XmlSerializer(typeof(EVirtualItem));
                    item = xmlser.Deserialize(reader) as EVirtualItem;
                    item.Parent = this;
                    item.DirectoryPath.InsertRange(0, DirectoryPath);
                    Items.Add(item.GetItemIdentifier(), item);
                }
            }
            // Every loaded item is bound to this engine and sorted by type: bridge items go to
            // FlatItems and all others to Calculations, both keyed by BrowsePath. A repeated
            // BrowsePath throws ArgumentException from Add.
            foreach (Resource resource in EnumerateResources())
            {
                if (resource is EItem)
                {
                    (resource as EItem).Server = this;
                    if (IsBridgeItem(resource as EVirtualItem))
                        FlatItems.Add(resource.BrowsePath, resource as EVirtualItem);
                    else
                        Calculations.Add(resource.BrowsePath, resource as EVirtualItem);
                }
                else if (resource is EBranch)
                    (resource as EBranch).Server = this;
            }
            // A new BufferSettings is built with its default values (disabled, size 10000, write
            // rate 1000 ms, 20 values per call) and a new timer bound to buffercallback.
            VirtualOptions.Buffer = new BufferSettings(buffercallback);
        }
        private bool IsBridgeItem(EVirtualItem virtualitem)
        {
            // Both bridge kinds count as bridges. Any other ExpressionType is sorted into
            // Calculations by ReadXml.
            return virtualitem.ItemType == EVirtualItem.ExpressionType.BridgeNoCalculation || virtualitem.ItemType == EVirtualItem.ExpressionType.BridgeWithCalculation;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", BrowsePath);
            writer.WriteAttributeString("Alias", Alias);
            // With no branches, or only one branch keyed Calculations, the branches are written
            // followed by the flattened bridge items. Otherwise the branches are followed by the
            // top-level Items. Diagnostic branches are never written, and each object is
            // serialized with a serializer for its runtime type.
            if (Branches.Count == 0 || (Branches.Count == 1 && Branches.FirstOrDefault().Key == "Calculations"))
            {
                foreach (KeyValuePair<string, EBranch> kvp in Branches)
                {
                    if (kvp.Value is DiagnosticBranch) continue;
                    XmlSerializer xmlser = new XmlSerializer(kvp.Value.GetType());
                    xmlser.Serialize(writer, kvp.Value);
                }
                foreach (EVirtualItem kvp in FlatItems.Values)
                {
                    XmlSerializer xmlser = new XmlSerializer(kvp.GetType());
                    xmlser.Serialize(writer, kvp);
                }
            }
            else
            {
                foreach (KeyValuePair<string, EBranch> kvp in Branches)
                {
                    if (kvp.Value is DiagnosticBranch) continue;
                    XmlSerializer xmlser = new XmlSerializer(kvp.Value.GetType());
                    xmlser.Serialize(writer, kvp.Value);
                }
                foreach (KeyValuePair<string, EItem> kvp in Items)
                {
                    XmlSerializer xmlser = new XmlSerializer(kvp.Value.GetType());
                    xmlser.Serialize(writer, kvp.Value);
                }
            }
        }

        [Serializable]
        public partial class CalculatedItems : IXmlSerializable
        {
            /// <summary>
            /// Items is keyed by the lowercased OriginalExpression, so expressions that differ only
            /// in case count as one.
            /// </summary>
            public Dictionary<string, EVirtualItem> Items { get; set; } = new Dictionary<string, EVirtualItem>();
            /// <summary>
            /// Same grouping by update rate as the engine's own ReturnSubscriptionGrouping, applied
            /// to this collection's items.
            /// </summary>
            public Dictionary<int, List<EVirtualItem>> ReturnSubscriptionGrouping()
            {
                var startCalculations = new Dictionary<int, List<EVirtualItem>>();
                foreach (EVirtualItem virtualitem in Items.Values)
                {
                    if (!startCalculations.ContainsKey(virtualitem.Properties.UpdateRate))
                        startCalculations.Add(virtualitem.Properties.UpdateRate, new List<EVirtualItem>());
                    startCalculations[virtualitem.Properties.UpdateRate].Add(virtualitem);
                }
                return startCalculations;
            }

            public System.Xml.Schema.XmlSchema GetSchema() { return null; }
            public void ReadXml(System.Xml.XmlReader reader)
            {
                // Reads sibling elements until a non-start node. A repeated expression keeps the
                // first item read.
                while (reader.Read())
                {
                    if (!reader.IsStartElement()) break;
                    EVirtualItem item = new EVirtualItem();
                    XmlSerializer xmlser = new XmlSerializer(typeof(EVirtualItem));
                    item = xmlser.Deserialize(reader) as EVirtualItem;
                    if (!Items.ContainsKey(item.OriginalExpression.ToLower()))
                        Items.Add(item.OriginalExpression.ToLower(), item);
                }
            }

            public void WriteXml(System.Xml.XmlWriter writer)
            {
                foreach (EVirtualItem kvp in Items.Values)
                {
                    var xmlser = new XmlSerializer(kvp.GetType());
                    xmlser.Serialize(writer, kvp);
                }
            }
        }
        public class WrappedServer
        {
            /// <summary>
            /// The roles are flags: both equals input | output (3), which AddServer builds when a
            /// server is wrapped in its second role.
            /// </summary>
            [Flags]
            public enum WrappedType
            {
                input = 1,
                output = 2,
                both = 3
            }

            /// <summary>
            /// Last seen SuccessfulConnections count of the wrapped server, starting at 0.
            /// ConfirmNewUpdate compares against it and stores the new count when the two differ.
            /// </summary>
            public int SessionCountTracker { get; internal set; } = 0;
            public WrappedServer(EServer server, WrappedType input)
            {
                Type = input;
                Server = server;
            }
            public WrappedType Type { get; set; }
            public EServer Server { get; set; }
        }

        [Serializable]
        public class VirtualServerOptions : ServerOptions
        {
            /// <summary>
            /// No default is given, so Buffer is null until a constructor or ReadXml assigns a
            /// BufferSettings.
            /// </summary>
            public BufferSettings Buffer { get; set; }
            public ServerDisconnectionSettings ServerConnectionStatus { get; set; } = new ServerDisconnectionSettings();
            /// <summary>
            /// SampleValues makes the polling timers sample instead of synchronizing and stops
            /// direct writes from input and calculation updates. WaitForSubscribeToSynchronize
            /// defers output synchronization to the Done event and holds back writes to
            /// destinations that are not yet enabled.
            /// </summary>
            public bool SampleValues { get; set; } = false;
            public bool WaitForSubscribeToSynchronize { get; set; } = false;
        }

        [Serializable]
        public class ServerDisconnectionSettings
        {
            public bool SendServerConnectionStatus { get; set; } = true;
            /// <summary>
            /// These numbers are added to 0x80000000 to form the special status codes, giving
            /// 0x80000036 and 0x80000037 with the defaults.
            /// </summary>
            public uint DisconnectQuality { get; set; } = 54;
            public uint ReconnectQuality { get; set; } = 55;
        }
        [Serializable]
        public class BufferSettings
        {
            /// <summary>
            /// The timer field is excluded from both binary and XML serialization, and it stays
            /// null after the parameterless constructor.
            /// </summary>
            [NonSerialized]
            [XmlIgnore]
            private Timer m_BufferTimer;
            /// <summary>
            /// The setter discards its value, so the timer can be replaced only through a
            /// constructor or SetCallback.
            /// </summary>
            [XmlIgnore]
            public Timer BufferTimer { get { return m_BufferTimer; } private set { } }
            [XmlAttribute]
            public bool Enabled { get; set; } = false;
            /// <summary>
            /// Caps each flattened item's queue when Connect runs.
            /// </summary>
            [XmlAttribute]
            public int BufferSize { get; set; } = 10000;
            /// <summary>
            /// Delay in milliseconds from the end of one buffered pass to the start of the next.
            /// </summary>
            [XmlAttribute]
            public int BufferWriteRate { get; set; } = 1000;
            /// <summary>
            /// Maximum number of values copied per virtual item on each buffered pass.
            /// </summary>
            [XmlAttribute]
            public int UpdatesPerCall { get; set; } = 20;

            /// <summary>
            /// The parameterless constructor leaves the timer null, so StartBuffering and
            /// StopBuffering do nothing until SetCallback is called.
            /// </summary>
            public BufferSettings()
            { }
            public BufferSettings(System.Threading.TimerCallback callback)
            {
                m_BufferTimer = new Timer(callback);
            }

            public void SetCallback(System.Threading.TimerCallback callback)
            {
                // Replaces the timer with a new one bound to the callback; the new timer is not
                // started.
                m_BufferTimer = new Timer(callback);
            }
            public void StartBuffering()
            {
                // Arms a single fire after BufferWriteRate milliseconds. The period of -1 makes it
                // one-shot, and buffercallback re-arms it.
                if (Enabled)
                    BufferTimer?.Change(BufferWriteRate, -1);
            }

            public void StopBuffering()
            {
                // A due time and period of -1 disable the timer; a callback already running is not
                // waited for.
                BufferTimer?.Change(-1, -1);
            }
        }

        #endregion
    }
}
