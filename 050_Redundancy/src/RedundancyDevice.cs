using Resources;
using PlugIn;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ItemContainer = PlugIn.ItemContainer;

namespace Redundancy
{
    /// <summary>
    /// The Redundancy plug-in's device: serves the redundant server that the client saved in the service's server
    /// cache ("Server Cache.xml" in its ServiceDirectory, or the ServerCache setting). The redundant server connects
    /// its servers and fails over between them; its branches and items are served as they are browsed, items enabled
    /// in a subscription are subscribed at the redundant server, and its values reach them.
    /// </summary>
    public class RedundancyDevice : IDevice
    {
        private readonly Dictionary<uint, DeviceSubscription> m_subscriptions = new Dictionary<uint, DeviceSubscription>();
        private readonly Dictionary<string, IDeviceChild> m_children = new Dictionary<string, IDeviceChild>();
        /// <summary>Every node created so far, by ItemID, with the nodes above it.</summary>
        private readonly Dictionary<string, ChildReference> m_lookup = new Dictionary<string, ChildReference>();

        public Guid UniqueID { get { return new Guid("9C1E4B7A-58D3-4F26-A0E2-7B3D5C810050"); } set { } }
        public string Name { get; set; } = "Redundancy";
        public string NodeID { get; set; }
        public bool Connected { get; set; }
        public Dictionary<string, string> ConfigurationSettings { get; set; } = new Dictionary<string, string>();
        /// <summary>The redundant server of the service's cache.</summary>
        public EServer Server { get; private set; }

        public bool LoadArguments(NameValueCollection appsettings)
        {
            return true;
        }

        public bool Initialize()
        {
            if (!ConfigurationSettings.TryGetValue("ServerCache", out string cache))
                cache = Path.Combine(ConfigurationSettings.TryGetValue("ServiceDirectory", out string directory) ? directory : AppDomain.CurrentDomain.BaseDirectory, "Server Cache.xml");
            Server = global::Cache.CacheFileManager.DeSerializeCacheResources(cache).Where(c => c != null).SelectMany(c => c.Servers).OfType<RedundantServer>().FirstOrDefault();
            if (Server == null) return false;
            Name = Server.UserFriendlyName;
            Server.PropertyChanged += Server_PropertyChanged;
            return true;
        }

        public bool Connect()
        {
            // a cache without a redundant server (Initialize failed) leaves nothing to connect
            if (Server == null) return false;
            if (!Server.Connected) Server.Connect();
            Connected = Server.Connected;
            return Connected;
        }

        public void Disconnect()
        {
            Server?.Disconnect();
            Connected = false;
        }

        public List<IDeviceChild> Browse()
        {
            return AddChildren(null, Server.Browse(Server), m_children);
        }

        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {
            return nodetobrowse.Browse();
        }

        /// <summary>
        /// The browsed branches and items of the redundant server become nodes of the parent (the device or a branch);
        /// nodes already there are kept with their values and subscriptions.
        /// </summary>
        internal List<IDeviceChild> AddChildren(RedundancyBranch parent, List<Resource> resources, Dictionary<string, IDeviceChild> children)
        {
            List<IDeviceChild> browsepath = parent == null ? new List<IDeviceChild>() : m_lookup[parent.ItemID].BrowsePath.Concat(new[] { parent }).ToList();
            foreach (Resource resource in resources ?? new List<Resource>())
            {
                IDeviceChild child;
                if (resource is EBranch branch) child = new RedundancyBranch(this, branch);
                else if (resource is EItem item) child = new RedundancyItem(item);
                else continue;
                if (children.ContainsKey(child.ItemID)) continue;
                children.Add(child.ItemID, child);
                m_lookup[child.ItemID] = new ChildReference { TheChild = child, BrowsePath = browsepath };
            }
            return children.Values.ToList();
        }

        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            return m_lookup.TryGetValue(Identifier, out ChildReference reference) ? reference : new ChildReference();
        }

        public void RemoveChildByID(string itemid)
        {
            m_lookup.Remove(itemid);
        }

        public bool CheckUpdateRate(ref int rate)
        {
            return Server.CheckUpdateRate(ref rate);
        }

        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            if (!m_subscriptions.TryGetValue((uint)updateRate, out DeviceSubscription subscription))
            {
                var polling = new PollingSubscription(sName, updateRate);
                polling.DataRequested += Subscription_DataRequested;
                m_subscriptions.Add((uint)updateRate, polling);
                subscription = polling;
            }
            if (active) subscription.Enable(true);
            return subscription;
        }

        /// <summary>Items enabled in a subscription are subscribed at the redundant server at its rate, removed ones are unsubscribed.</summary>
        private void Subscription_DataRequested(object sender, List<IDeviceItem> items)
        {
            var subscription = (PollingSubscription)sender;
            List<EItem> added = items.OfType<RedundancyItem>().Where(i => subscription.Items.ContainsKey(i.ItemID)).Select(i => i.EItem).ToList();
            List<EItem> removed = items.OfType<RedundancyItem>().Where(i => !subscription.Items.ContainsKey(i.ItemID)).Select(i => i.EItem).ToList();
            int rate = subscription.UpdateRate;
            if (added.Any()) Server.SubscribeToItems(added, ref rate);
            if (removed.Any()) Server.UnSubscribeToItems(removed, false);
        }

        /// <summary>The values the redundant server reports reach its items' nodes.</summary>
        private void Server_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "SubscriptionUpdate" || !(sender is List<EItem> items)) return;
            foreach (RedundancyItem node in m_lookup.Values.Select(r => r.TheChild).OfType<RedundancyItem>().Where(n => items.Contains(n.EItem)).ToList())
                node.SetValue(node.EItem.Properties);
        }

        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            Subscription.Enable(false);
            Subscription.RemoveItems(Subscription.Items.Values.ToList());
            return m_subscriptions.Remove((uint)Subscription.UpdateRate);
        }

        /// <summary>A device read reads the items at the redundant server; each item takes the read's status.</summary>
        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            List<RedundancyItem> nodes = items.OfType<RedundancyItem>().ToList();
            List<Resources.ItemContainer> results = Server.ReadItems(nodes.Select(i => i.EItem).ToList());
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].SetValue(nodes[i].EItem.Properties);
                nodes[i].Properties.StatusCode = results[i].StatusCode.Code;
            }
            return items.Select(i => new ItemContainer(i, i.Properties.StatusCode)).ToList();
        }

        /// <summary>Writes go to the redundant server; each container takes its result.</summary>
        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            foreach (ItemContainer container in itemcontainers)
            {
                if (!(container.Item is RedundancyItem node)) continue;
                var write = new Resources.ItemContainer(node.EItem, container.Value, container.StatusCode, container.SourceTimeStamp);
                Resources.ItemContainer result = Server.WriteItems(new List<Resources.ItemContainer> { write }).FirstOrDefault();
                container.StatusCode = result == null ? Opc.Ua.StatusCodes.BadCommunicationError : result.StatusCode.Code;
                node.Properties.ResultID = unchecked((int)container.StatusCode);
            }
            return itemcontainers;
        }

        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            List<RedundancyItem> nodes = items.OfType<RedundancyItem>().ToList();
            Server.GetItemProperties(nodes.Select(i => i.EItem).ToList(), true);
            foreach (RedundancyItem node in nodes) node.SetValue(node.EItem.Properties);
            return items;
        }

        public void AllSessionsClosed()
        {
        }
    }
}
