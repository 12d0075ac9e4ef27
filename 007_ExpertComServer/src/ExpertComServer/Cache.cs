using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using Opc;
using Opc.Da;

namespace ExpertComServer
{
    /// <summary>
    /// The address space and cache shared by every server instance of the process: the browse tree the devices fill
    /// (branches and items under their browse paths), the link of each item id to the device that serves it, cache
    /// reads and item properties through those devices, the server status and localized texts, and the timer that
    /// drives the update of every active subscription.
    /// </summary>
    public class Cache : IDisposable
    {
        /// <summary>One node of the browse tree.</summary>
        private class Element
        {
            public string Name;
            public string BrowsePath;
            public string ID;
            public bool IsItem;
            public Type DataType;
            public IDevice Device;
            public List<string> Children = new List<string>();
        }

        private const int UpdatePeriod = 50;

        private readonly object m_lock = new object();
        private readonly string m_instanceId;
        private readonly bool m_supportsCOM;
        private string m_separator = "->";
        private DateTime m_startTime = DateTime.Now;
        private readonly Dictionary<string, Element> m_elements = new Dictionary<string, Element>();
        private readonly List<string> m_root = new List<string>();
        private readonly Dictionary<string, string> m_branchIDs = new Dictionary<string, string>();
        private readonly Dictionary<string, IDevice> m_items = new Dictionary<string, IDevice>();
        private readonly List<Subscription> m_subscriptions = new List<Subscription>();
        private Timer m_updateTimer;
        private bool m_disposed;

        public Cache(string instanceId, bool supportsCOM)
        {
            m_instanceId = instanceId;
            m_supportsCOM = supportsCOM;
        }

        /// <summary>
        /// The install folder: the folder above the one holding the entry executable (which lives in "Expert
        /// Resources"), ending with a separator so that Directory.GetParent gives the folder itself.
        /// </summary>
        public static string ExpertLocation
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly();
                string folder = entry != null ? Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(entry.CodeBase).Path))
                                              : AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, '/');
                string install = Directory.GetParent(folder)?.FullName ?? folder;
                return install.EndsWith(Path.DirectorySeparatorChar.ToString()) ? install : install + Path.DirectorySeparatorChar;
            }
        }

        public string[] SupportedLocales { get; } = new string[] { "en-US" };

        /// <summary>The device of the system items (the _ClassicSystemItems branch and the system simulation items).</summary>
        public IDevice SimulationDevice { get; private set; }

        public void Initialize()
        {
            lock (m_lock)
            {
                m_startTime = DateTime.Now;
                if (m_updateTimer == null)
                    m_updateTimer = new Timer(OnUpdate, null, UpdatePeriod, UpdatePeriod);
            }
        }

        public void SetSeparator(string separator)
        {
            lock (m_lock)
                m_separator = string.IsNullOrEmpty(separator) ? "->" : separator;
        }

        /// <summary>Creates the simulation device once, with the current separator, and lets it build its branch.</summary>
        public void InitializesimulationDevice()
        {
            lock (m_lock)
            {
                if (SimulationDevice != null)
                    return;
                SimulationDevice = new ExpertComServer.SimulationDevice(m_separator);
            }
            SimulationDevice.Initialize(this);
        }

        #region Status and texts
        public ServerStatus GetStatus()
        {
            ServerStatus status = new ServerStatus();
            status.VendorInfo = "OPC Expert Classic Server";
            status.ProductVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            status.ServerState = (SimulationDevice != null && SimulationDevice.m_initialized) ? serverState.running : serverState.noConfig;
            status.StatusInfo = status.ServerState.ToString();
            status.StartTime = m_startTime;
            return status;
        }

        /// <summary>The localized text of a name from the assembly's string table, or the name itself when it has none.</summary>
        public string GetString(string name, string locale)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            try
            {
                ResourceManager strings = new ResourceManager("ExpertComServer.Strings", typeof(Cache).Assembly);
                string text = strings.GetString(name, string.IsNullOrEmpty(locale) ? CultureInfo.InvariantCulture : new CultureInfo(locale));
                return text ?? name;
            }
            catch (MissingManifestResourceException)
            {
                return name;
            }
        }
        #endregion

        #region Address space
        /// <summary>Links an item id to the device that serves it.</summary>
        public void AddItem(string itemID, IDevice device)
        {
            if (string.IsNullOrEmpty(itemID))
                return;
            lock (m_lock)
                m_items[itemID] = device;
        }

        public void AddItemAndLink(IDevice device, string name, string browseID, string itemID)
        {
            AddItem(itemID, device);
            AddItemToAddressSpace(device, name, browseID, itemID);
        }

        /// <summary>
        /// Places an item in the browse tree. The browse id is the item's own path when it equals the item id, and
        /// otherwise the path of the branch that holds it.
        /// </summary>
        public void AddItemToAddressSpace(IDevice device, string name, string browseID, string itemID)
        {
            lock (m_lock)
            {
                string parent = browseID == itemID ? ParentOf(browseID) : browseID;
                string path = string.IsNullOrEmpty(parent) ? name : parent + m_separator + name;
                Place(new Element() { Name = name, BrowsePath = path, ID = itemID, IsItem = true, Device = device }, parent);
            }
        }

        public void AddBranchAndLink(IDevice device, string name, string browseID, string branchID)
        {
            AddBranchToAddressSpace(device, name, browseID, branchID);
        }

        /// <summary>Adds a branch under its own browse path; its name is the last part of the path.</summary>
        public void AddBranchAndLink(string browsePath)
        {
            AddBranchToAddressSpace(null, NameOf(browsePath), browsePath, browsePath);
        }

        public void AddBranchToAddressSpace(IDevice device, string name, string browseID, string branchID)
        {
            lock (m_lock)
            {
                Place(new Element() { Name = name ?? NameOf(browseID), BrowsePath = browseID, ID = branchID ?? browseID, IsItem = false, Device = device }, ParentOf(browseID));
                if (!string.IsNullOrEmpty(branchID))
                    m_branchIDs[branchID] = browseID;
            }
        }

        /// <summary>Removes the item under this path (or with this id) from the tree and drops its device link.</summary>
        public void RemoveItemAndLink(string browsePath)
        {
            lock (m_lock)
            {
                Element element;
                if (!m_elements.TryGetValue(browsePath, out element))
                    element = m_elements.Values.FirstOrDefault(e => e.ID == browsePath);
                m_items.Remove(element?.ID ?? browsePath);
                if (element == null)
                    return;
                m_elements.Remove(element.BrowsePath);
                ChildrenOf(ParentOf(element.BrowsePath)).Remove(element.BrowsePath);
            }
        }

        public void UpdateItemDatatype(string itemID, Type datatype)
        {
            lock (m_lock)
            {
                foreach (Element element in m_elements.Values.Where(e => e.IsItem && e.ID == itemID))
                    element.DataType = datatype;
            }
        }

        public bool IsValidItem(string itemID)
        {
            if (string.IsNullOrEmpty(itemID))
                return false;
            lock (m_lock)
            {
                if (m_items.ContainsKey(itemID))
                    return true;
            }
            return SimulationDevice != null && SimulationDevice.IsKnownItem(itemID);
        }

        private void Place(Element element, string parent)
        {
            Element old;
            if (m_elements.TryGetValue(element.BrowsePath, out old))
            {
                element.Children = old.Children;
                foreach (List<string> siblings in m_elements.Values.Select(e => e.Children).Concat(new[] { m_root }))
                    siblings.Remove(element.BrowsePath);
            }
            m_elements[element.BrowsePath] = element;
            List<string> children = ChildrenOf(parent);
            if (!children.Contains(element.BrowsePath))
                children.Add(element.BrowsePath);
        }

        private List<string> ChildrenOf(string parent)
        {
            if (string.IsNullOrEmpty(parent))
                return m_root;
            Element branch;
            if (!m_elements.TryGetValue(parent, out branch))
            {
                branch = new Element() { Name = NameOf(parent), BrowsePath = parent, ID = parent };
                m_elements[parent] = branch;
                List<string> above = ChildrenOf(ParentOf(parent));
                if (!above.Contains(parent))
                    above.Add(parent);
            }
            return branch.Children;
        }

        private string ParentOf(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            int index = path.LastIndexOf(m_separator, StringComparison.Ordinal);
            return index < 0 ? null : path.Substring(0, index);
        }

        private string NameOf(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            int index = path.LastIndexOf(m_separator, StringComparison.Ordinal);
            return index < 0 ? path : path.Substring(index + m_separator.Length);
        }

        private IDevice DeviceOf(string itemID, IDevice device)
        {
            IDevice linked;
            lock (m_lock)
                m_items.TryGetValue(itemID ?? string.Empty, out linked);
            if (SimulationDevice != null && SimulationDevice.IsKnownItem(itemID))
                return SimulationDevice;
            return linked ?? device;
        }

        /// <summary>
        /// The elements below a branch (the root when the id is empty) that pass the filters. When more than
        /// MaxElementsReturned pass, the rest are returned by later calls with the position handed back.
        /// </summary>
        public BrowseElement[] Browse(IDevice device, ItemIdentifier itemID, BrowseFilters filters, ref Opc.Da.BrowsePosition position)
        {
            filters = filters ?? new BrowseFilters();
            List<Element> elements;
            lock (m_lock)
            {
                string path = itemID?.ItemName;
                List<string> children;
                if (string.IsNullOrEmpty(path))
                    children = m_root;
                else
                {
                    string browsePath;
                    if (m_branchIDs.TryGetValue(path, out browsePath))
                        path = browsePath;
                    Element branch;
                    if (!m_elements.TryGetValue(path, out branch))
                        throw new ResultIDException(ResultID.Da.E_UNKNOWN_ITEM_NAME);
                    if (branch.IsItem)
                        throw new ResultIDException(ResultID.E_INVALIDARG);
                    children = branch.Children;
                }

                Regex match = string.IsNullOrEmpty(filters.ElementNameFilter) ? null
                    : new Regex("^" + Regex.Escape(filters.ElementNameFilter).Replace("\\*", ".*").Replace("\\?", ".").Replace("\\#", "[0-9]") + "$");
                elements = children.Select(c => m_elements[c])
                    .Where(e => filters.BrowseFilter == browseFilter.all
                             || (filters.BrowseFilter == browseFilter.item) == e.IsItem)
                    .Where(e => match == null || match.IsMatch(e.Name ?? string.Empty))
                    .ToList();
            }

            int start = (position as BrowsePosition)?.Index ?? 0;
            int count = elements.Count - start;
            if (filters.MaxElementsReturned > 0 && count > filters.MaxElementsReturned)
            {
                count = filters.MaxElementsReturned;
                BrowsePosition next = new BrowsePosition(itemID, filters);
                next.Index = start + count;
                position = next;
            }
            else
                position = null;

            List<BrowseElement> results = new List<BrowseElement>();
            foreach (Element e in elements.Skip(start).Take(Math.Max(count, 0)))
            {
                BrowseElement element = new BrowseElement();
                element.Name = e.Name;
                element.ItemName = e.ID;
                element.IsItem = e.IsItem;
                element.HasChildren = !e.IsItem && (e.Children.Count > 0 || e.Device != null);
                if (e.IsItem && (filters.ReturnAllProperties || (filters.PropertyIDs != null && filters.PropertyIDs.Length > 0)))
                {
                    IDevice owner = DeviceOf(e.ID, e.Device ?? device);
                    ItemPropertyCollection properties = filters.ReturnAllProperties
                        ? owner.GetAvailableProperties(e.ID, filters.ReturnPropertyValues)
                        : owner.GetAvailableProperties(e.ID, filters.PropertyIDs, filters.ReturnPropertyValues);
                    element.Properties = properties == null ? new ItemProperty[0] : (ItemProperty[])properties.ToArray(typeof(ItemProperty));
                }
                results.Add(element);
            }
            return results.ToArray();
        }
        #endregion

        #region Reads and properties
        /// <summary>Reads the cached values of the items from the devices that serve them.</summary>
        public List<ItemValueResult> Read(IDevice device, List<Item> items)
        {
            List<ItemValueResult> results = new List<ItemValueResult>(items.Count);
            foreach (Item item in items)
            {
                ItemValueResult result;
                if (item == null || string.IsNullOrEmpty(item.ItemName))
                    result = new ItemValueResult(item?.ItemName, ResultID.Da.E_INVALID_ITEM_NAME);
                else
                    result = DeviceOf(item.ItemName, device).Read(null, item.ItemName, Property.VALUE);
                result.ItemName = item?.ItemName;
                result.ItemPath = item?.ItemPath;
                result.ClientHandle = item?.ClientHandle;
                result.ServerHandle = item?.ServerHandle;
                results.Add(result);
            }
            return results;
        }

        public ItemPropertyCollection GetProperties(IDevice device, ItemIdentifier itemID, PropertyID[] propertyIDs, bool returnValues)
        {
            if (itemID == null || string.IsNullOrEmpty(itemID.ItemName))
                return new ItemPropertyCollection(itemID, ResultID.Da.E_INVALID_ITEM_NAME);
            IDevice owner = DeviceOf(itemID.ItemName, device);
            ItemPropertyCollection properties = (propertyIDs == null || propertyIDs.Length == 0)
                ? owner.GetAvailableProperties(itemID.ItemName, returnValues)
                : owner.GetAvailableProperties(itemID.ItemName, propertyIDs, returnValues);
            if (properties != null)
                properties.ItemPath = itemID.ItemPath;
            return properties;
        }

        /// <summary>Fetches the properties of the items from the data source first, then answers them as GetProperties does.</summary>
        public List<ItemPropertyCollection> GetPropertiesFromServer(IDevice device, List<ItemIdentifier> itemIDs, PropertyID[] propertyIDs, bool returnValues)
        {
            if (itemIDs == null || itemIDs.Count == 0)
                return new List<ItemPropertyCollection>();
            (device as DataSourceDevice)?.GetAvailablePropertiesFromServer(itemIDs);
            return itemIDs.Select(i => GetProperties(device, i, propertyIDs, returnValues)).ToList();
        }
        #endregion

        #region Subscriptions
        /// <summary>Adds a subscription to those the update timer drives.</summary>
        public void ActivateSubscription(Subscription subscription)
        {
            lock (m_subscriptions)
                if (!m_subscriptions.Contains(subscription))
                    m_subscriptions.Add(subscription);
        }

        /// <summary>Stops driving the updates of a subscription.</summary>
        public void DeactivateSubscription(Subscription subscription)
        {
            lock (m_subscriptions)
                m_subscriptions.Remove(subscription);
        }

        private void OnUpdate(object state)
        {
            Subscription[] subscriptions;
            lock (m_subscriptions)
                subscriptions = m_subscriptions.ToArray();
            long ticks = DateTime.Now.Ticks;
            foreach (Subscription subscription in subscriptions)
            {
                try
                {
                    subscription.Update(ticks, UpdatePeriod);
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteError("Updating subscription failed: " + ex.Message);
                }
            }
        }
        #endregion

        public void Dispose()
        {
            lock (m_lock)
            {
                if (m_disposed)
                    return;
                m_disposed = true;
                m_updateTimer?.Dispose();
                m_updateTimer = null;
            }
            (SimulationDevice as ExpertComServer.SimulationDevice)?.Dispose();
        }
    }
}
