using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Expert_Server_Configuration;
using PlugIn;
using PlugIn.Interfaces;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using ItemContainer = PlugIn.ItemContainer;
using ItemProperties = PlugIn.ItemProperties;

namespace Bridge
{
    /// <summary>
    /// The bridge plug-in's device: one node per bridge and calculation of the server (kept by its own
    /// <see cref="DataTransferEngine"/>, loaded from the server files the <see cref="UAServerCreator"/> of
    /// the service writes), one "Setup Information" folder per server it uses, and the server methods,
    /// each under the ID of its class name. The device is named after the service (DeviceName).
    /// </summary>
    public class BridgeDevice : IDevice, IMethods
    {
        /// <summary>The IDs of the device's own methods (the names of their classes, as the bridge client calls them).</summary>
        public enum SystemItems { BMAddItems, BMAddForwardItems, BMRemoveItems, BMRemoveForwardItems, BMChangeDirection, BMChangeForwardDirection,
            BMChangeUpdateRate, BMChangeForwardUpdateRate, BMChangeItemUpdateStatus, BMPauseBridging, BMPollSourceItems, BMGetCSVData, ReturnAllItems, ReturnSummaryItems,
            ReturnAllForwardItems, GetForwardItems }

        private const string SetupInformation = "Setup Information";

        /// <summary>The bridges, calculations, forward items and setup folders, keyed by ID.</summary>
        public Dictionary<string, IDeviceChild> m_thevirtualhierarchy = new Dictionary<string, IDeviceChild>();
        /// <summary>The forward item nodes of each store and forward, keyed by the store and forward's URL.</summary>
        public Dictionary<string, List<IDeviceChild>> storeandforwardpack = new Dictionary<string, List<IDeviceChild>>();
        /// <summary>Each forward item's ID and the ID of the archive item (source to CSV archive) that stores its values.</summary>
        public Dictionary<string, string> forwardtocsvlinker = new Dictionary<string, string>();

        public UAServerCreator ServerCreator { get; private set; }

        private DataTransferEngine m_engine;
        private readonly Dictionary<string, IDeviceMethod> m_methods = new Dictionary<string, IDeviceMethod>();
        private readonly List<PollingSubscription> m_subscriptions = new List<PollingSubscription>();
        private readonly object m_lock = new object();
        private readonly List<StoreAndForward> m_stores = new List<StoreAndForward>();

        public Guid UniqueID { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string NodeID { get; set; }
        public bool Connected { get; set; }
        public Dictionary<string, string> ConfigurationSettings { get; set; } = new Dictionary<string, string>();

        public BridgeDevice() { }

        public bool LoadArguments(NameValueCollection appsettings)
        {
            string directory = Setting(appsettings, "ServiceDirectory");
            Name = Setting(appsettings, "DeviceName") ?? Name;
            if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(Name)) return false;
            ServerCreator = new UAServerCreator(Name, "opc.tcp://" + Environment.MachineName, directory, UAServerCreator.ServerType.Bridge);
            return true;
        }

        private string Setting(NameValueCollection appsettings, string key)
        {
            if (ConfigurationSettings != null && ConfigurationSettings.TryGetValue(key, out string value)) return value;
            return appsettings?[key];
        }

        /// <summary>Loads the server files: the creator's copy for the setup, and this device's own engine that runs the items.</summary>
        public bool Initialize()
        {
            if (ServerCreator == null) return false;
            bool loaded = ServerCreator.Initialize();
            string url = ServerCreator.ApplicationConfiguration?.ServerConfiguration?.BaseAddresses?.FirstOrDefault();
            if (url != null) ServerCreator.ServerURL = new Uri(url);
            m_engine = File.Exists(ServerCreator.VirtualItemsPath) ? Cache.CacheFileManager.LoadFile(ServerCreator.ServerCachePath, ServerCreator.VirtualItemsPath) : null;
            if (m_engine == null) m_engine = new DataTransferEngine(new EComputer(null, "localhost"), Name);
            m_engine.PropertyChanged += Engine_PropertyChanged;
            CreateMethods();
            lock (m_lock) SynchronizeHierarchy();
            CreateSetupItems();
            return loaded;
        }

        private void CreateMethods()
        {
            AddMethod(new BMAddItems("Add Items", SystemItems.BMAddItems.ToStringCached(), m_engine, ServerCreator, Describe("Adds bridges: the source computers (XML) and the virtual items (XML)")));
            AddMethod(new BMAddForwardItems("Add Forward Items", SystemItems.BMAddForwardItems.ToStringCached(), m_engine, ServerCreator, Describe("Adds store and forward items to the forward server at the URL")));
            AddMethod(new BMRemoveItems("Remove Items", SystemItems.BMRemoveItems.ToStringCached(), m_engine, this, Describe("Removes the bridges of the XML list of IDs")));
            AddMethod(new BMRemoveForwardItems("Remove Forward Items", SystemItems.BMRemoveForwardItems.ToStringCached(), m_engine, this, Describe("Removes the forward items of the XML list of IDs")));
            AddMethod(new BMChangeDirection("Change Direction", SystemItems.BMChangeDirection.ToStringCached(), m_engine, ServerCreator, Describe("Changes the direction of the bridges")));
            AddMethod(new BMChangeForwardDirection("Change Forward Direction", SystemItems.BMChangeForwardDirection.ToStringCached(), this, m_engine, ServerCreator, Describe("Starts or stops the reverse of forward items")));
            AddMethod(new BMChangeUpdateRate("Change Update Rate", SystemItems.BMChangeUpdateRate.ToStringCached(), m_engine, this, Describe("Subscribes the bridges again at the update rate")));
            AddMethod(new BMChangeForwardUpdateRate("Change Forward Update Rate", SystemItems.BMChangeForwardUpdateRate.ToStringCached(), m_engine, ServerCreator, this, Describe("Subscribes the forward items again at the update rate")));
            AddMethod(new BMChangeItemUpdateStatus("Change Item Update Status", SystemItems.BMChangeItemUpdateStatus.ToStringCached(), m_engine, this, ServerCreator, Describe("Turns the ItemInformation updates of the items on or off")));
            AddMethod(new BMPauseBridging("Pause Bridging", SystemItems.BMPauseBridging.ToStringCached(), m_engine, Describe("Pauses or resumes the bridges")));
            AddMethod(new BMPollSourceItems("Poll Source Items", SystemItems.BMPollSourceItems.ToStringCached(), m_engine, ServerCreator, Describe("Reads the sources or destinations of the items")));
            AddMethod(new BMGetCSVData("Get CSV Data", SystemItems.BMGetCSVData.ToStringCached(), ServerCreator, Describe("The virtual items as CSV")));
            AddMethod(new ReturnAllItems("Return All Items", SystemItems.ReturnAllItems.ToStringCached(), m_engine, this, Describe("The IDs of the items (Items) or setup items (Options)")));
            AddMethod(new ReturnSummaryItems("Return Summary Items", SystemItems.ReturnSummaryItems.ToStringCached(), m_engine, this, Describe("The IDs of the summary items")));
            AddMethod(new ReturnAllForwardItems("Return All Forward Items", SystemItems.ReturnAllForwardItems.ToStringCached(), m_engine, this, Describe("The IDs of the forward items")));
            AddMethod(new GetForwardItems("Get Forward Items", SystemItems.GetForwardItems.ToStringCached(), m_engine, this, Describe("The IDs of the forward items of a store and forward")));
        }

        private static ItemProperties Describe(string description) => new ItemProperties { DataType = typeof(string), Value = "", Writeable = false, Description = description };

        private void AddMethod(IDeviceMethod method) => m_methods[method.ItemID] = method;

        /// <summary>
        /// Adds a node for each item of the engine and each forward item that has none, fills the
        /// store and forward lookups, and marks the nodes of items that left the engine for deletion.
        /// </summary>
        private void SynchronizeHierarchy()
        {
            List<EVirtualItem> items = m_engine.FlatItems.Values.Concat(m_engine.Calculations.Values).Distinct().ToList();
            foreach (EVirtualItem item in items)
            {
                if (!m_thevirtualhierarchy.ContainsKey(item.GetItemIdentifier())) AddItemNode(item);
            }
            List<EVirtualItem> forwarditems = ServerCreator.GetForwardVirtualItems();
            foreach (EVirtualItem forward in forwarditems)
            {
                if (!m_thevirtualhierarchy.ContainsKey(forward.BrowsePath)) AddItemNode(forward, forward.BrowsePath);
                if (ServerCreator.StoreandForwardLookup.TryGetValue(forward.GetItemIdentifier(), out string archiveid)) forwardtocsvlinker[forward.BrowsePath] = archiveid;
            }
            storeandforwardpack.Clear();
            foreach (KeyValuePair<string, StoreAndForward> store in ServerCreator.GetStoreAndForwards())
            {
                storeandforwardpack[store.Key] = forwarditems.Where(f => store.Value.ForwardServer != null && ReferenceEquals(f.DestinationItem?.Server, store.Value.ForwardServer))
                    .Select(f => m_thevirtualhierarchy[f.BrowsePath]).ToList();
            }
        }

        private void AddItemNode(EVirtualItem item, string id = null)
        {
            var node = new BridgeItem(m_engine, item);
            m_thevirtualhierarchy[id ?? node.ItemID] = node;
        }

        /// <summary>One "Setup Information" folder for each server of the bridge, with its writable options.</summary>
        private void CreateSetupItems()
        {
            string[] options = { "VerifyOnWrite", "VerifyWriteTime", "ServerRespondRate", "AutoReconnectServer", "ReconnectTime", "ServerCallbackReconnect", "ServerMonitor", "PollServer",
                "InitialSyncRead", "GroupEnable", "NetworkTimeout", "NetworkMonitor", "ServerSleepRate", "NetworkFailures", "NetworkCheckRate", "SubscriptionRate", "WriteOnlyToWriteable" };
            foreach (KeyValuePair<EServer, OptionsConfiguration> server in ServerCreator.GetAllServerOptions())
            {
                string id = SetupInformation + "." + server.Key.GetIdentifier();
                var folder = new BridgeBranch(SetupInformation + " " + server.Key.UserFriendlyName, id);
                foreach (string option in options)
                {
                    object value = typeof(OptionsConfiguration).GetProperty(option)?.GetValue(server.Value);
                    if (value == null) continue;
                    var item = new OptionItem(option, id + "." + option, server.Value, new ItemProperties { DataType = value.GetType(), Value = value, Writeable = true, Description = option });
                    item.OptionsUpdate += (sender, e) => ServerCreator.SaveServerOptions();
                    folder.Children[item.ItemID] = item;
                }
                m_thevirtualhierarchy[id] = folder;
            }
        }

        /// <summary>Passes the values the engine bridged or calculated on to the item nodes.</summary>
        private void Engine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "SubscriptionUpdate" || !(sender is List<EItem> items)) return;
            foreach (EItem item in items)
            {
                if (item is EVirtualItem && m_thevirtualhierarchy.TryGetValue(item.GetItemIdentifier(), out IDeviceChild node) && node is BridgeItem bridge)
                    bridge.SetValue(item.Properties);
            }
        }

        public bool Connect()
        {
            if (m_engine == null) return false;
            m_engine.Connect();
            foreach (IGrouping<int, EVirtualItem> group in m_engine.FlatItems.Values.Where(i => i.Enabled).GroupBy(i => i.Properties.UpdateRate).ToList())
            {
                int rate = group.Key;
                List<EVirtualItem> items = group.ToList();
                foreach (EVirtualItem item in items)
                {
                    item.InputItems.ForEach(i => i.Tag = item);
                    if (item.DestinationItem != null) item.DestinationItem.Tag = item;
                }
                if (!m_engine.SubscribeToItems(items.Cast<EItem>().ToList(), ref rate)) continue;
                foreach (EVirtualItem item in items)
                {
                    if (item.DestinationItem != null && !m_engine.Servers.ContainsKey(item.DestinationItem.Server.Url.ToLower())) m_engine.AddServer(item.DestinationItem.Server, false);
                    foreach (EItem input in item.InputItems.OfType<EItem>())
                        if (!m_engine.Servers.ContainsKey(input.Server.Url.ToLower())) m_engine.AddServer(input.Server, true);
                }
            }
            StartStoreAndForwards();
            Connected = true;
            return true;
        }

        /// <summary>
        /// Starts each store and forward on the engine's CSV archive: the lines it archives go to the
        /// forward server, and the values sent there to the nodes of its forward items.
        /// </summary>
        private void StartStoreAndForwards()
        {
            CSVSArchiveServer archive = m_engine.Servers.Values.Select(w => w.Server).OfType<CSVSArchiveServer>().FirstOrDefault();
            if (archive == null) return;
            foreach (StoreAndForward store in ServerCreator.GetStoreAndForwards().Values.Where(s => s.ForwardServer != null))
            {
                store.LiveUpdate = Store_LiveUpdate;
                store.Initialize(ServerCreator, archive);
                m_stores.Add(store);
            }
        }

        private void Store_LiveUpdate(StoreAndForward store, List<EItem> items)
        {
            lock (m_lock)
            {
                if (!storeandforwardpack.TryGetValue(store.Url ?? "", out List<IDeviceChild> nodes)) return;
                foreach (BridgeItem node in nodes.OfType<BridgeItem>())
                    if (node.Item is EVirtualItem forward && items.Contains(forward.DestinationItem)) node.SetValue(forward.DestinationItem.Properties);
            }
        }

        public void Disconnect()
        {
            m_stores.ForEach(s => s.UninItialize());
            m_stores.Clear();
            RemoveSubscriptions();
            m_engine?.Disconnect();
            Connected = false;
        }

        public List<IDeviceChild> Browse()
        {
            lock (m_lock) return m_methods.Values.Cast<IDeviceChild>().Concat(m_thevirtualhierarchy.Values).ToList();
        }

        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse) => nodetobrowse == null ? Browse() : nodetobrowse.Browse();

        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            var reference = new ChildReference();
            if (Identifier == null) return reference;
            lock (m_lock)
            {
                if (m_methods.TryGetValue(Identifier, out IDeviceMethod method))
                {
                    reference.TheChild = method;
                    return reference;
                }
                foreach (IDeviceChild child in m_thevirtualhierarchy.Values.Concat(m_methods.Values))
                {
                    if (Find(child, Identifier, reference.BrowsePath, out IDeviceChild found))
                    {
                        reference.TheChild = found;
                        return reference;
                    }
                }
            }
            return reference;
        }

        /// <summary>Searches the node and its children; the path holds the parents of the node found.</summary>
        private static bool Find(IDeviceChild node, string identifier, List<IDeviceChild> path, out IDeviceChild found)
        {
            found = null;
            if (node.ItemID == identifier)
            {
                found = node;
                return true;
            }
            if (node.Children == null) return false;
            path.Add(node);
            foreach (IDeviceChild child in node.Children.Values)
            {
                if (Find(child, identifier, path, out found)) return true;
            }
            path.RemoveAt(path.Count - 1);
            return false;
        }

        public void RemoveChildByID(string itemid)
        {
            lock (m_lock) m_thevirtualhierarchy.Remove(itemid);
        }

        public bool CheckUpdateRate(ref int rate) => rate > 0;

        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            if (updateRate <= 0) updateRate = 1000;
            var subscription = new PollingSubscription(sName, updateRate, this) { UpdateRate = updateRate };
            lock (m_subscriptions) m_subscriptions.Add(subscription);
            subscription.Enable(active);
            subscription.Enabled = active;
            return subscription;
        }

        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            if (!(Subscription is PollingSubscription subscription)) return false;
            subscription.Enable(false);
            subscription.RemoveItems(subscription.Items.Values.ToList());
            lock (m_subscriptions) return m_subscriptions.Remove(subscription);
        }

        public bool RemoveSubscriptions()
        {
            foreach (PollingSubscription subscription in m_subscriptions.ToList()) RemoveSubscription(subscription);
            return true;
        }

        /// <summary>True when a subscription other than the one given holds the item.</summary>
        public bool ExistsInOtherSubscriptions(PollingSubscription subscription, IDeviceItem item)
        {
            lock (m_subscriptions) return m_subscriptions.Any(s => !ReferenceEquals(s, subscription) && s.Items.ContainsKey(item.ItemID));
        }

        /// <summary>Starts the calculators of the calculations among the items (calculations run only while subscribed).</summary>
        public void StartVirtualItemCalculators(List<IDeviceItem> items) => m_engine.StartVirtualItemCalculator(CalculationIDs(items));

        public void StopVirtualItemCalculators(List<IDeviceItem> items) => m_engine.StopVirtualItemCalculator(CalculationIDs(items));

        private List<string> CalculationIDs(List<IDeviceItem> items) =>
            items.OfType<BridgeItem>().Select(b => b.Item as EVirtualItem).Where(v => v != null && !v.IsBridge).Select(v => v.GetItemIdentifier()).ToList();

        /// <summary>Turns the ItemInformation updates of the item on or off; turned on, the item publishes its information at once.</summary>
        public void EnableItemInformationUpdates(string itemid, bool enable)
        {
            if (!(GetChildByID(itemid, ChildType.Item).TheChild is BridgeItem node) || !(node.Item is EVirtualItem item)) return;
            item.CurrentItemInformation.UpdatesEnabled = enable;
            if (enable) node.ForceUpdateItemInformation();
        }

        /// <summary>Sets which ItemInformation members each item publishes (one status an item) and turns its updates on.</summary>
        public void EnableItemInformationUpdates(List<string> itemids, List<ItemInformationStatus> statuses)
        {
            for (int i = 0; i < itemids.Count && i < statuses.Count; i++)
            {
                if (!(GetChildByID(itemids[i], ChildType.Item).TheChild is BridgeItem node) || !(node.Item is EVirtualItem item)) continue;
                item.CurrentItemInformation.EnabledMembers = statuses[i];
                item.CurrentItemInformation.UpdatesEnabled = true;
                node.ForceUpdateItemInformation();
            }
        }

        /// <summary>
        /// Runs a method of the device, then brings the nodes up to the engine: new items get nodes, and
        /// removed items are marked for deletion and leave the server files.
        /// </summary>
        public List<object> CallMethod(IDeviceMethod themethod, List<object> inputarguments)
        {
            List<object> output = themethod.Call(inputarguments);
            lock (m_lock)
            {
                List<EVirtualItem> removed = (themethod as BMRemoveItems)?.VirtualItems ?? (themethod as BMRemoveForwardItems)?.VirtualItems;
                if (removed != null && removed.Count > 0)
                {
                    foreach (EVirtualItem item in removed)
                    {
                        if (m_thevirtualhierarchy.TryGetValue(item.GetItemIdentifier(), out IDeviceChild node))
                            (node as BridgeItem)?.GetAttributeItem(BridgeAttribute.AttributeItems.MarkForDeletion)?.SetValue(true);
                    }
                    ServerCreator.RemoveItems(removed.ToList());
                }
                SynchronizeHierarchy();
            }
            return output;
        }

        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            var output = new List<ItemContainer>();
            foreach (IDeviceItem item in items)
            {
                IDeviceItem node = GetChildByID(item.ItemID, ChildType.Item).TheChild as IDeviceItem;
                if (node == null)
                    output.Add(new ItemContainer(item, 0x80340000u)); // BadNodeIdUnknown
                else
                    output.Add(new ItemContainer(item, node.Properties.Value, node.Properties.StatusCode, node.Properties.SourceTimestamp));
            }
            return output;
        }

        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            foreach (ItemContainer container in itemcontainers)
            {
                IDeviceItem node = GetChildByID(container.Item.ItemID, ChildType.Item).TheChild as IDeviceItem;
                if (node == null)
                {
                    container.StatusCode = 0x80340000u; // BadNodeIdUnknown
                    continue;
                }
                if (!node.Properties.Writeable)
                {
                    container.StatusCode = 0x80730000u; // BadWriteNotSupported
                    continue;
                }
                node.SetValue(new ItemProperties { Value = container.Value, StatusCode = 0, SourceTimestamp = DateTime.UtcNow });
                container.StatusCode = 0;
            }
            return itemcontainers;
        }

        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items) => items.Select(i => GetChildByID(i.ItemID, ChildType.Item).TheChild as IDeviceItem ?? i).ToList();

        public void AllSessionsClosed()
        {
        }
    }
}
