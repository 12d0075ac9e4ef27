using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CsvClassLibrary;
using PlugIn;
using OpenSourceRule = CsvClassLibrary.Rules.OpenSourceRule;

namespace OPC_Expert_File_Server_Plugin
{
    /// <summary>
    /// The File Server's device. Its ServerCache setting names the active rules (ActiveRules.xml, as "Rules to CSV"
    /// writes them with their reference XML file): the rules turn the data file into rows, the rows become item XML as
    /// "Rules to CSV" makes its reference file of them, and the reference file's items are joined to them as
    /// CSVfileServer joins them. Branches and items are served from that XML; when the data file changes (the open
    /// rule's file watcher or polling) the items take its new values, which the subscriptions report.
    /// </summary>
    public class FileDevice : IDevice
    {
        private const int ResultTypeChanged = unchecked((int)0x80740000);
        private const int ResultReadOnly = unchecked((int)0x80730000);

        /// <summary>One subscription per update rate, shared by every caller asking for that rate.</summary>
        private readonly Dictionary<uint, DeviceSubscription> m_subscriptions = new Dictionary<uint, DeviceSubscription>();
        private readonly Dictionary<string, IDeviceChild> m_children = new Dictionary<string, IDeviceChild>();
        /// <summary>Every branch and item by ItemID, with the branches above it.</summary>
        private readonly Dictionary<string, ChildReference> m_lookup = new Dictionary<string, ChildReference>();
        private CsvConfiguration m_configuration;
        private FileSystemWatcher m_watcher;
        private System.Timers.Timer m_polltimer;

        public Guid UniqueID { get { return new Guid("6B0F3C51-2E7A-4F0B-9C1D-36D0A8E5F200"); } set { } }
        public string Name { get; set; } = "File Server";
        public string NodeID { get; set; }
        public bool Connected { get; set; }
        public Dictionary<string, string> ConfigurationSettings { get; set; } = new Dictionary<string, string>();

        public bool LoadArguments(NameValueCollection appsettings)
        {
            return true;
        }

        /// <summary>Reads the active rules, builds the branches and items, and starts following the data file.</summary>
        public bool Initialize()
        {
            ConfigurationSettings.TryGetValue("ServerCache", out string rules);
            m_configuration = File.Exists(rules) ? CsvConfigurationManager.ReadConfigFile(rules) : null;
            if (m_configuration == null) return false;
            AddChildren(LoadElements(), m_children, new List<IDeviceChild>());
            FollowDataFile(m_configuration.Rules.OfType<OpenSourceRule>().FirstOrDefault());
            return true;
        }

        /// <summary>The branches and items the rules make of the data file, then those only the reference file holds.</summary>
        private List<XElement> LoadElements()
        {
            List<List<string>> rows = CsvRuleManager.ApplyRuleCollection(m_configuration.Rules, false);
            if (rows.Count > 0) rows[0] = CsvConfigurationManager.OpcHeaders(rows[0]);
            List<XElement> elements = GenerateXML.GenerateXDocument(CsvConfigurationManager.GenerateCsvData(rows)).Root.Elements().ToList();
            if (File.Exists(m_configuration.ReferenceFile))
            {
                var reference = XDocument.Load(m_configuration.ReferenceFile).Root.Elements();
                elements.AddRange(reference.Where(r => !elements.Any(e => e.Name == r.Name && Key(e) == Key(r))).ToList());
            }
            return elements;
        }

        private static string Key(XElement element)
        {
            return (string)element.Attribute(AttributeTypes.ItemID) ?? (string)element.Attribute(AttributeTypes.Name);
        }

        private void AddChildren(IEnumerable<XElement> elements, Dictionary<string, IDeviceChild> children, List<IDeviceChild> browsepath)
        {
            foreach (XElement element in elements)
            {
                string id = Key(element);
                if (id == null || children.ContainsKey(id)) continue;
                IDeviceChild child = element.Name.LocalName == ElementTypes.Branch
                    ? (IDeviceChild)new FileBranch(id, (string)element.Attribute(AttributeTypes.Name))
                    : new FileItem(element);
                children.Add(id, child);
                m_lookup[id] = new ChildReference { TheChild = child, BrowsePath = browsepath };
                if (child is FileBranch) AddChildren(element.Elements(), child.Children, browsepath.Concat(new[] { child }).ToList());
            }
        }

        /// <summary>Watches or polls the data file as its open rule says.</summary>
        private void FollowDataFile(OpenSourceRule open)
        {
            if (open == null) return;
            if (open.UseFileWatcher)
            {
                string file = open.GetFile();
                bool exact = open.Filter == OpenSourceRule.FilterType.Exact && file != null;
                m_watcher = new FileSystemWatcher(exact ? Path.GetDirectoryName(file) : open.PathRootCheck(open.Path ?? ""), exact ? Path.GetFileName(file) : "*" + open.Extension);
                m_watcher.Changed += (sender, e) => ReloadValues();
                m_watcher.Created += (sender, e) => ReloadValues();
                // An editor that saves through a new file renames it to the data file's name.
                m_watcher.Renamed += (sender, e) => ReloadValues();
                m_watcher.EnableRaisingEvents = true;
            }
            if (open.UseFilePolling && open.FilePollingInterval > 0)
            {
                m_polltimer = new System.Timers.Timer(open.FilePollingInterval);
                m_polltimer.Elapsed += (sender, e) => ReloadValues();
                m_polltimer.Start();
            }
        }

        /// <summary>The items take the values the data file holds now.</summary>
        private void ReloadValues()
        {
            try
            {
                foreach (XElement element in LoadElements().SelectMany(e => e.DescendantsAndSelf()).Where(e => e.Name.LocalName == ElementTypes.Item))
                {
                    if (m_lookup.TryGetValue(Key(element), out ChildReference reference) && reference.TheChild is FileItem item)
                        item.SetText((string)element.Attribute(AttributeTypes.Value));
                }
            }
            catch (IOException)
            {
                // The file is still being written; the change that ends the writing reads it again.
            }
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

        public List<IDeviceChild> Browse()
        {
            return m_children.Values.ToList();
        }

        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {
            return nodetobrowse.Browse();
        }

        /// <summary>An unknown identifier gives an empty reference.</summary>
        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            return m_lookup.TryGetValue(Identifier, out ChildReference reference) ? reference : new ChildReference();
        }

        public void RemoveChildByID(string itemid)
        {
        }

        public bool CheckUpdateRate(ref int rate)
        {
            return true;
        }

        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            if (!m_subscriptions.TryGetValue((uint)updateRate, out DeviceSubscription subscription))
            {
                var file = new FileSubscription(sName, updateRate);
                // Items added to a subscription wait for their first update: they are given their value again.
                file.DataChanged += (sender, items) => { foreach (FileItem item in items.OfType<FileItem>().Where(i => i.Properties.StatusCode == 0x80AD0000)) item.SetText(item.Text); };
                subscription = file;
                m_subscriptions.Add((uint)updateRate, subscription);
            }
            if (active) subscription.Enable(true);
            return subscription;
        }

        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            Subscription.Enable(false);
            return m_subscriptions.Remove((uint)Subscription.UpdateRate);
        }

        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            return items.Select(i => new ItemContainer(i, i.Properties.StatusCode)).ToList();
        }

        /// <summary>A writeable item takes a value of its own type; others are refused with the item's ResultID.</summary>
        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            foreach (ItemContainer container in itemcontainers)
            {
                ItemProperties properties = container.Item.Properties;
                if (!properties.Writeable)
                    properties.ResultID = ResultReadOnly;
                else if (properties.DataType != container.Value?.GetType())
                    properties.ResultID = ResultTypeChanged;
                else
                    container.Item.SetValue(new ItemProperties { Value = container.Value, StatusCode = container.StatusCode, SourceTimestamp = DateTime.UtcNow });
                container.StatusCode = (uint)properties.ResultID;
            }
            return itemcontainers;
        }

        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            return items;
        }

        public void AllSessionsClosed()
        {
        }
    }
}
