using Opc.Ua;
using PlugIn;
using Resources;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ItemContainer = PlugIn.ItemContainer;

namespace Shortcut_Server_Plugin
{
    /// <summary>
    /// The shortcut server's device: mirrors one branch of a source server, reached through the Datapool UA server
    /// named by the service's ShortcutConfiguration.xml (written by the app when the shortcut server is created).
    /// Branches are browsed lazily from the source, items are subscribed at the source when a client subscribes to
    /// them, and writes are forwarded to the source.
    /// </summary>
    public class ShortcutDevice : IDevice
    {
        public static string PathSeparator { get; set; } = "->";

        public Guid UniqueID { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = "Shortcut Server";
        public string NodeID { get; set; }
        public bool Connected { get; set; }
        public Dictionary<string, string> ConfigurationSettings { get; set; } = new Dictionary<string, string>();

        /// <summary>The mirrored branch: its name, its Datapool identifier and the Datapool's URL.</summary>
        public NodeDataSource DataSource { get; private set; }
        public UAServer Source { get; private set; }

        private ShortcutBranch Root;
        private readonly SubscriptionCollection Subscriptions = new SubscriptionCollection();
        /// <summary>Every node created so far, by ItemID, with the nodes above it.</summary>
        private readonly Dictionary<string, ChildReference> Lookup = new Dictionary<string, ChildReference>();

        public bool LoadArguments(NameValueCollection appsettings)
        {
            string directory = ConfigurationSettings.TryGetValue("ServiceDirectory", out string dir) ? dir : appsettings?["ServiceDirectory"];
            string path = Path.Combine(directory ?? AppDomain.CurrentDomain.BaseDirectory, "ShortcutConfiguration.xml");
            if (!File.Exists(path)) return false;

            DataSource = NodeDataSource.ParseFromFile(path);
            if (!string.IsNullOrEmpty(DataSource.Name)) Name = DataSource.Name;
            return true;
        }

        public bool Initialize()
        {
            if (DataSource == null) return false;

            var url = new Uri(DataSource.Server);
            var description = new ApplicationDescription { DiscoveryUrls = new Opc.Ua.StringCollection(), ApplicationName = new LocalizedText("OPC Expert UA Server") };
            description.DiscoveryUrls.Add(DataSource.Server);
            Source = new UAServer(new EComputer(null, url.Host), description);
            Source.PropertyChanged += Source_PropertyChanged;

            // A Datapool path ("ProgID->Branch") is a string identifier in namespace 2, as ShortcutItem takes it.
            if (!NodeId.TryParse(DataSource.Path, out NodeId node)) node = new NodeId(DataSource.Path, 2);
            var branch = new UABranch(Source, UAServer.CreateReferenceDescription(node.NamespaceIndex, node.Identifier.ToString(), DataSource.Name));
            Root = new ShortcutBranch(this, this, branch, DataSource.Name, DataSource.Path);
            return true;
        }

        public bool Connect()
        {
            if (!Source.Connected) Source.Connect();
            Connected = Source.Connected;
            return Connected;
        }

        public void Disconnect()
        {
            Source?.Disconnect();
            Connected = false;
        }

        public List<IDeviceChild> Browse() => Root.Browse();

        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse) => nodetobrowse.Browse();

        /// <summary>
        /// Turns browsed source resources into shortcut nodes of the parent (the device or a branch); nodes already
        /// there are kept, so their values and subscriptions survive a new browse.
        /// </summary>
        public void PopulateChildrenCollection(object parent, List<Resource> children, Dictionary<string, IDeviceChild> collection)
        {
            List<IDeviceChild> browsepath = new List<IDeviceChild>();
            if (parent is ShortcutBranch parentbranch && Lookup.TryGetValue(parentbranch.ItemID, out ChildReference reference))
                browsepath = reference.BrowsePath.Concat(new[] { parentbranch }).ToList();

            foreach (Resource resource in children)
            {
                IDeviceChild child;
                if (resource is EBranch branch)
                    child = new ShortcutBranch(this, parent, branch, branch.UserFriendlyName, ShortcutBranch.GetIdentifier(branch, null));
                else if (resource is EItem item)
                    child = new ShortcutItem(parent, item, ShortcutItem.GetIdentifier(item, null), item.UserFriendlyName);
                else continue;

                if (collection.ContainsKey(child.ItemID)) continue;
                collection.Add(child.ItemID, child);
                Lookup[child.ItemID] = new ChildReference { TheChild = child, BrowsePath = browsepath };
            }
        }

        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            return Lookup.TryGetValue(Identifier, out ChildReference reference) ? reference : new ChildReference();
        }

        public List<ChildReference> GetChildrenByID(List<string> Identifiers, ChildType nodetype)
        {
            return Identifiers.Select(i => GetChildByID(i, nodetype)).ToList();
        }

        public void RemoveChildByID(string itemid)
        {
            Lookup.Remove(itemid);
        }

        public bool CheckUpdateRate(ref int rate) => Source.CheckUpdateRate(ref rate);

        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            if (!Subscriptions.TryGetValue((uint)updateRate, out DeviceSubscription subscription))
            {
                var shortcut = new ShortcutDeviceSubscription(sName, updateRate);
                shortcut.DataRequested += Subscription_DataRequested;
                Subscriptions.Add((uint)updateRate, shortcut);
                subscription = shortcut;
            }
            if (active) subscription.Enable(true);
            return subscription;
        }

        /// <summary>
        /// Items added to a subscription are subscribed at the source at its rate; items removed from it are
        /// unsubscribed there.
        /// </summary>
        private void Subscription_DataRequested(object sender, List<IDeviceItem> items)
        {
            var subscription = (ShortcutDeviceSubscription)sender;
            var added = items.OfType<ShortcutItem>().Where(i => subscription.Items.ContainsKey(i.ItemID)).Select(i => i.EItem).ToList();
            var removed = items.OfType<ShortcutItem>().Where(i => !subscription.Items.ContainsKey(i.ItemID)).Select(i => i.EItem).ToList();
            int rate = subscription.UpdateRate;
            if (added.Any()) Source.SubscribeToItems(added, ref rate);
            if (removed.Any()) Source.UnSubscribeToItems(removed, false);
        }

        /// <summary>Values the source reports for subscribed items are handed to their shortcut items.</summary>
        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "SubscriptionUpdate" || !(sender is List<EItem> items)) return;

            foreach (EItem item in items)
                foreach (ShortcutItem shortcut in Lookup.Values.Select(r => r.TheChild).OfType<ShortcutItem>().Where(s => s.EItem == item))
                    shortcut.UpdateItemProperties(item);
        }

        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            Subscription.Enable(false);
            Subscription.RemoveItems(Subscription.Items.Values.ToList());
            return Subscriptions.Remove((uint)Subscription.UpdateRate);
        }

        public bool RemoveSubscriptions()
        {
            foreach (DeviceSubscription subscription in Subscriptions.Values.ToList())
                RemoveSubscription(subscription);
            return true;
        }

        /// <summary>A device read reads the source items and takes their values.</summary>
        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            var shortcuts = items.OfType<ShortcutItem>().ToList();
            Source.ReadItems(shortcuts.Select(i => i.EItem).ToList());
            foreach (ShortcutItem item in shortcuts)
                item.UpdateItemProperties(item.EItem);
            return items.Select(i => new ItemContainer(i, i.Properties.Value, i.Properties.StatusCode, i.Properties.SourceTimestamp)).ToList();
        }

        /// <summary>Writes go to the source items; each container takes the source's result.</summary>
        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            foreach (ItemContainer container in itemcontainers)
            {
                if (!(container.Item is ShortcutItem item)) continue;
                if (!item.Properties.Writeable)
                {
                    container.StatusCode = 0x80730000;
                    continue;
                }
                Resources.ItemContainer result = Source.WriteItems(new List<Resources.ItemContainer> { item.ConvertToResourceItemContainer(container) }).FirstOrDefault();
                container.StatusCode = result == null ? StatusCodes.BadCommunicationError : result.StatusCode.Code;
                item.Properties.ResultID = unchecked((int)container.StatusCode);
            }
            return itemcontainers;
        }

        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            var shortcuts = items.OfType<ShortcutItem>().ToList();
            Source.GetItemProperties(shortcuts.Select(i => i.EItem).ToList(), true);
            foreach (ShortcutItem item in shortcuts)
                item.UpdateItemProperties(item.EItem);
            return items;
        }

        public void AllSessionsClosed()
        {
        }
    }
}
