/*
 * Exposes a simulated device whose item tree is loaded from an XML cache file and whose reads and
 * writes act on the items held in memory. Initialize takes the file path from
 * ConfigurationSettings and deserializes the file into a temporary instance, whose ReadXml builds
 * the branches and items. The children are then copied over and flattened into two lookups keyed
 * by ItemID for GetChildByID. Subscriptions are PollingSubscription objects pooled by update rate,
 * and WriteItems pushes values into items so those subscriptions can report them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using PlugIn;
using PlugIn.Interfaces;

namespace Simulation_Server
{
    public class SimulationDevice : PlugIn.IDevice, IXmlSerializable
    {
        private const int ResultTypeChanged = unchecked((int)0x80740000);
        private const int ResultReadOnly = unchecked((int)0x80730000);

        private Dictionary<uint, DeviceSubscription> m_subscriptions = new Dictionary<uint, DeviceSubscription>();

        /// <summary>
        /// Each get builds the same fixed Guid; assignments are ignored.
        /// </summary>
        public Guid UniqueID { get { return new Guid("FF424ECF-0A6C-4D77-9492-B0468400497A"); } set { } }
        public bool Connected { get; set; } = false;
        public string Name { get; set; } = "Simulation Device";
        public string NodeID { get; set; }
        private Dictionary<string, IDeviceChild> Children = new Dictionary<string, IDeviceChild>();
        public Dictionary<string, string> ConfigurationSettings { get; set; } = new Dictionary<string, string>();
        public List<IMethods> BaseMethods { get; private set; } = new List<IMethods>();


        public SimulationDevice() { }

        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            DeviceSubscription subscription;

            // A request for a rate already in use returns that subscription and ignores sName, so
            // the name is the first caller's. For example, two calls with rate 1000 get one
            // object. updateRate is passed by ref but never changed here.
            m_subscriptions.TryGetValue((uint)updateRate, out subscription);

            if (subscription == null)
            {
                subscription = new PollingSubscription(sName, updateRate);
                m_subscriptions.Add((uint)updateRate, subscription);
            }

            // Passing active as false leaves an existing subscription running if another caller
            // has already enabled it.
            if (active)
                subscription.Enable(true);



            return subscription;
        }

        public List<IDeviceChild> Browse()
        {
            return (from c in Children.Values select c).ToList<IDeviceChild>();
        }

        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {
            return nodetobrowse.Browse();
        }

        public bool CheckUpdateRate(ref int rate)
        {
            throw new NotImplementedException();
        }


        public bool Connect()
        {
            Connected = true;
            return Connected;
        }

        public void Disconnect()
        {
            Connected = false;
        }

        private Dictionary<string, IDeviceChild> m_simulationhierarchy = new Dictionary<string, IDeviceChild>();
        private Dictionary<string, List<IDeviceChild>> m_ItemPathLookup = new Dictionary<string, List<IDeviceChild>>();

        /// <summary>
        /// nodetype is not consulted. An unknown Identifier yields a ChildReference with nothing
        /// set, while a known one also gets its list of ancestors as BrowsePath.
        /// </summary>
        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            ChildReference reference = new ChildReference();

            IDeviceChild child;
            m_simulationhierarchy.TryGetValue(Identifier, out child);

            if (child == null)            
                return reference;

            reference.TheChild = child;

            List<IDeviceChild> browsepath;
            m_ItemPathLookup.TryGetValue(Identifier, out browsepath);
            reference.BrowsePath = browsepath;


            return reference;


        }

        private List<IDeviceChild> GetItemBrowsePath(IDeviceChild thechild)
        {
            return new List<IDeviceChild>();
        }

        public bool Initialize()
        {
            // The Dictionary indexer throws KeyNotFoundException when the SimulationCache setting
            // is absent. A failed load still returns true.
            string simcache = ConfigurationSettings["SimulationCache"];

            LoadCacheItems(simcache);
            return true;
        }

        private bool LoadCacheItems(string cachefile)
        {
            // A relative cache path is taken relative to the folder holding this assembly, not the
            // working directory.
            if (!Path.IsPathRooted(cachefile))
            {
                string assemblypath = Assembly.GetAssembly(typeof(SimulationDevice)).Location;
                string path = Path.GetDirectoryName(assemblypath);
                cachefile = Path.Combine(path, cachefile);
            }


            SimulationDevice sim = null;
            XmlSerializer serializer = new XmlSerializer(typeof(SimulationDevice));
            try
            {
                // Any load or parse error is swallowed below and leaves sim null, so the method
                // returns false and the current tree is kept.
                var xml = XDocument.Load(cachefile);
                using (TextReader reader = new StringReader(xml.ToString()))
                using (XmlTextReader xmlreader = new XmlTextReader(reader))
                {

                    // CanDeserialize checks the root element against what the serializer expects;
                    // a mismatch also ends with false.
                    if (serializer.CanDeserialize(xmlreader))
                    {
                        sim = (SimulationDevice)serializer.Deserialize(xmlreader);
                    }
                }
            }
            catch (Exception)
            {
            }
            if (sim == null)
                return false;

            Children = sim.Children;
            Name = sim.Name;

            // The lookups are not cleared first, so entries from an earlier load keep priority for
            // repeated IDs.
            AddAllChildrenToLookup(Children.Values.ToList(), new List<IDeviceChild>());
            return true;
        }


        /// <summary>
        /// Walks the tree depth first. browselist holds the ancestors of the current level, and
        /// each child gets its own copy plus itself for its subtree, so siblings never share a
        /// list. For Branch A holding Item B, A is stored with path [] and B with [A]. The first
        /// node seen with an ID wins in both maps.
        /// </summary>
        private void AddAllChildrenToLookup(List<IDeviceChild> children, List<IDeviceChild> browselist)
        {
            foreach (IDeviceChild child in children)
            {
                if(!m_simulationhierarchy.ContainsKey(child.ItemID))
                 m_simulationhierarchy.Add(child.ItemID, child);

                if(!m_ItemPathLookup.ContainsKey(child.ItemID))
                m_ItemPathLookup.Add(child.ItemID, new List<IDeviceChild>(browselist));

                List<IDeviceChild> browsesubset = new List<IDeviceChild>(browselist);
                browsesubset.Add(child);
                List<IDeviceChild> children_ = child.Browse();
                AddAllChildrenToLookup(children_, browsesubset);

            }
        }

        public bool LoadArguments(NameValueCollection appsettings)
        {
            return true;
        }

        /// <summary>
        /// Returns the values held in memory. Each container is built from the item and its current
        /// StatusCode.
        /// </summary>
        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            return items.Select(i => new ItemContainer(i, i.Properties.StatusCode)).ToList();
        }

        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            return items;
        }

        public void AllSessionsClosed()
        {
        }

        public void RemoveChildByID(string itemid)
        {
        }

        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            // Removal is refused while disconnected, which also makes RemoveSubscriptions do
            // nothing then.
            if (!Connected)
                return false;

            PollingSubscription poll = Subscription as PollingSubscription;

            if (poll == null)
                return false;

            

            if (poll.Enabled)
                poll.Enable(false);

            // The rate is the key AddSubscription used, so this drops the pooled entry; a later
            // request for that rate builds a new subscription.
            m_subscriptions.Remove((uint)poll.UpdateRate);

            return true;
        }

        public bool RemoveSubscriptions()
        {
            // Values are copied to a list first because RemoveSubscription deletes from
            // m_subscriptions, and changing a Dictionary while enumerating it throws.
            List<DeviceSubscription> subs = m_subscriptions.Values.ToList();
            foreach (DeviceSubscription sub in subs)
            {
                RemoveSubscription(sub);
            }
            return true;
        }

        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            List<ItemContainer> returnlist = new List<ItemContainer>();
            foreach (ItemContainer container in itemcontainers)
            {
                if (container.Item.Properties.Writeable)
                {
                    // The value's runtime type must equal DataType exactly, with no conversion. An
                    // Int32 5 sent to a Double item is refused with ResultTypeChanged, and a null
                    // Value fails unless DataType is also null.
                    if (container.Item.Properties.DataType == container.Value?.GetType())
                    {
                        ItemProperties values = new ItemProperties();
                        values.Value = container.Value;
                        values.StatusCode = container.StatusCode;
                        values.SourceTimestamp = DateTime.UtcNow;

                        // The caller's StatusCode is stored in the item here. For a
                        // SimulationItem, SetValue then resets ResultID to 0, so the container
                        // comes back with StatusCode 0.
                        container.Item.SetValue(values);
                    }
                    else
                    {
                        container.Item.Properties.ResultID = ResultTypeChanged;
                    }


                }
                else
                {
                    container.Item.Properties.ResultID = ResultReadOnly;
                }

                // Every container is returned whether written or refused; its StatusCode carries
                // the item's ResultID.
                container.StatusCode = (uint)container.Item.Properties.ResultID;
                returnlist.Add(container);
            }
            return returnlist;

        }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs when the XmlSerializer in LoadCacheItems deserializes a device. Top-level Branch
        /// and Item elements go into Children the same way SimulationBranch reads its children,
        /// including the throw on a repeated ItemID.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Name = reader.GetAttribute("Name");

            reader.ReadStartElement();

            if (!reader.IsStartElement())
                return;

            string branchroot = (from o in typeof(SimulationBranch).GetCustomAttributes(typeof(XmlRootAttribute), true) select o as XmlRootAttribute).FirstOrDefault<XmlRootAttribute>().ElementName;
            string itemroot = (from o in typeof(SimulationItem).GetCustomAttributes(typeof(XmlRootAttribute), true) select o as XmlRootAttribute).FirstOrDefault<XmlRootAttribute>().ElementName;
            while (reader.MoveToContent() == XmlNodeType.Element)
            {

                if (reader.LocalName == branchroot)
                {

                    SimulationBranch sim;

                    XmlSerializer serializer = new XmlSerializer(typeof(SimulationBranch));
                    sim = serializer.Deserialize(reader) as SimulationBranch;
                    Children.Add(sim.ItemID, sim);

                    reader.Read();



                }
                else if (reader.LocalName == itemroot)
                {


                    SimulationItem item;

                    XmlSerializer serializer = new XmlSerializer(typeof(SimulationItem));
                    item = serializer.Deserialize(reader) as SimulationItem;
                    Children.Add(item.ItemID, item);

                    reader.Read();
                }
                else
                {
                    reader.Skip();
                }

            }
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<string, IDeviceChild> child in this.Children)
            {

            }
        }
    }
}
