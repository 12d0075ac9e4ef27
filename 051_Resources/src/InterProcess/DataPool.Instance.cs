using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Xml.Serialization;
using Debugging;
using Licensing;
using Resources.Extensions;

namespace Resources.InterProcess
{
    /// <summary>
    /// The data pool of the UA server: the tree of computers, servers, branches and items read
    /// from the Server Cache file, addressed by their fully qualified paths (parts joined by
    /// Separator). A path that is not known yet is made by browsing along it. Clients subscribe
    /// through SimulationSubscriptions; the pool subscribes each item once on its own server
    /// (counting the client subscriptions that hold it) and hands the server's data changes to
    /// every client subscription that holds the item.
    /// </summary>
    public partial class DataPool
    {
        public delegate void delAlarmConditionUpdate(EItem alarmitem);

        /// <summary>
        /// Raised when an alarm area or condition item that a client subscribed to changes.
        /// </summary>
        public event delAlarmConditionUpdate AlarmConditionUpdate;

        #region Fields
        private readonly object m_lock = new object();
        private readonly Dictionary<string, string> m_settings;
        private readonly string m_configuration;
        private readonly ENetwork m_network;
        private readonly EComputer m_localcomputer;
        private readonly List<Resource> m_roots = new List<Resource>();
        private readonly ConcurrentDictionary<string, Resource> m_resourceLookup = new ConcurrentDictionary<string, Resource>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<EItem, int> m_refs = new ConcurrentDictionary<EItem, int>();
        private readonly ConcurrentDictionary<string, SimulationSubscription> m_subscriptions = new ConcurrentDictionary<string, SimulationSubscription>();
        private readonly HashSet<ISubscription> m_sourcesubscriptions = new HashSet<ISubscription>();
        private SiteLicenseManager m_sitelicensemanager;
        #endregion

        #region Constructors
        /// <summary>
        /// settings are the plug-in's settings; configuration is the settings file of the
        /// product (ExpertConfiguration), loaded when it exists. The cache file named there is
        /// read relative to the configuration's folder.
        /// </summary>
        public DataPool(Dictionary<string, string> settings, string configuration)
        {
            m_settings = settings ?? new Dictionary<string, string>();
            m_configuration = configuration;
            if (!string.IsNullOrEmpty(configuration) && File.Exists(configuration))
                ExpertConfiguration.LoadFromFile(this, configuration);
            m_network = new ENetwork(null, "Entire Network");
            m_localcomputer = new EComputer(m_network, Environment.MachineName);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The Server Cache file of the data pool (relative to the program's folder).
        /// </summary>
        public static string CachefileName => ExpertConfiguration.ServerOptions.DataPoolCacheFileName;

        /// <summary>
        /// The calculations file (Settings\Calculations.csv).
        /// </summary>
        public static string CSVCacheFile => CsvCalculationFile.GetCSVPath();

        /// <summary>
        /// The full path of the cache file this pool reads.
        /// </summary>
        public string CacheFile
        {
            get
            {
                if (m_settings.TryGetValue("CacheFile", out string file) && !string.IsNullOrEmpty(file)) return file;
                if (Path.IsPathRooted(CachefileName)) return CachefileName;
                string dir = !string.IsNullOrEmpty(m_configuration) ? Path.GetDirectoryName(Path.GetFullPath(m_configuration)) : ExcecutableDirectory;
                return Path.Combine(dir, CachefileName);
            }
        }

        /// <summary>
        /// The site licence of this server, built from its licence information.
        /// </summary>
        public SiteLicenseManager SiteLicenseManager
        {
            get { return m_sitelicensemanager ?? (m_sitelicensemanager = new SiteLicenseManager(LicenseInformation())); }
        }
        #endregion

        #region Paths
        /// <summary>
        /// The identifier of a resource in the pool, e.g. "PC1->Srv.1->BranchA->Tag1".
        /// </summary>
        public static string GetFullyQualifedPath(Resource resource)
        {
            return resource?.GetDatapoolIdentifier(false, Separator);
        }

        /// <summary>
        /// Splits a path at the separator. A path that starts with the separator keeps it as its
        /// first part (a path from the local computer); "&lt;-" at the start marks a network path.
        /// </summary>
        public static List<string> SplitServerPath(string path, string separator)
        {
            var parts = new List<string>();
            if (string.IsNullOrEmpty(path)) return parts;
            if (path.StartsWith("<-"))
            {
                parts.Add("<-");
                path = path.Substring(2);
            }
            else if (path.StartsWith(separator))
            {
                parts.Add(separator);
                path = path.Substring(separator.Length);
            }
            parts.AddRange(path.Split(new[] { separator }, StringSplitOptions.None));
            return parts;
        }

        /// <summary>
        /// Makes a name usable as one part of a path: the separator inside it becomes "-".
        /// </summary>
        public static string ReplaceText(string name)
        {
            return name?.Replace(Separator, "-");
        }
        #endregion

        #region Cache file (static, for the configuration program)
        /// <summary>True when the resource is saved in the data pool's cache file.</summary>
        public static bool CheckForCacheItem(Resource resource)
        {
            string file = CachefileName;
            if (resource == null || !File.Exists(file)) return false;
            string path = GetFullyQualifedPath(resource);
            foreach (var computer in Cache.CacheFileManager.DeSerializeCacheResources(file))
                foreach (var r in computer.EnumerateResources())
                    if (string.Equals(GetFullyQualifedPath(r), path, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        public static bool DeleteCacheItems(List<Resource> resources) => Cache.CacheFileManager.DeleteCacheItems(CachefileName, resources);

        public static List<Resource> ProcessCacheItems(EComputer localcomputer, ENetwork entirenetwork) => Cache.CacheFileManager.ProcessCacheItems(CachefileName, localcomputer, entirenetwork);

        /// <summary>
        /// Writes the calculations to the calculations file; with append false the file is
        /// written anew.
        /// </summary>
        public static bool SaveCSVCacheItems(List<EItem> items, bool append)
        {
            try
            {
                if (!append && File.Exists(CSVCacheFile)) File.Delete(CSVCacheFile);
                CsvCalculationFile.WriteToCSV(CSVCacheFile, items.OfType<EVirtualItem>().ToList());
                return true;
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Could not save the calculations to " + CSVCacheFile + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the calculations file into calculation items under the computer; null when the
        /// file cannot be read.
        /// </summary>
        public static List<Resource> LoadCSVCacheItems(EComputer computer, ENetwork entirenetwork)
        {
            try
            {
                using (var reader = new StreamReader(CSVCacheFile))
                using (var csv = new CsvHelper.CsvReader(reader, System.Globalization.CultureInfo.InvariantCulture))
                {
                    var resources = new List<Resource>();
                    foreach (var record in csv.GetRecords<CsvCalculationFile>().ToList())
                    {
                        var item = new EVirtualItem(computer, new List<Resource>(), record.Name, record.GetDatatype(), record.Formula, null, null, false, false);
                        item.Properties.UpdateRate = record.UpdateRate;
                        resources.Add(item);
                    }
                    return resources;
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Could not read the calculations from " + CSVCacheFile + ": " + e.Message);
                return null;
            }
        }
        #endregion

        #region Connect and browse
        /// <summary>
        /// Loads the cache file into the pool. True when the pool holds resources afterwards.
        /// </summary>
        public bool Connect()
        {
            lock (m_lock)
            {
                if (m_roots.Count == 0) LoadCache();
                return m_roots.Count > 0;
            }
        }

        /// <summary>
        /// Reads the cache file again and adds what is new; returns the number of new resources.
        /// </summary>
        public int ReloadCache()
        {
            lock (m_lock) return LoadCache();
        }

        private int LoadCache()
        {
            int before = m_resourceLookup.Count;
            List<Resource> resources = File.Exists(CacheFile)
                ? Cache.CacheFileManager.ProcessCacheItems(CacheFile, m_localcomputer, m_network)
                : new List<Resource>();
            if (!m_roots.Contains(m_localcomputer)) m_roots.Add(m_localcomputer);
            // the pool's own branch, under which the Datapool plug-in hangs its management methods
            if (!m_roots.Any(r => r is VirtualBranch && r.BrowsePath == VirtualBranch.StandardBranchTypes.Virtual.ToString()))
                m_roots.Add(new VirtualBranch(null, VirtualBranch.StandardBranchTypes.Virtual));
            foreach (var resource in resources)
            {
                if (resource is EComputer && !m_roots.Any(r => r.BrowsePath == resource.BrowsePath))
                    m_roots.Add(resource);
                // the cache builds each server under its computer without listing it there
                if (resource is EServer server && server.Computer != null && !server.Computer.Servers.Contains(server))
                    server.Computer.Servers.Add(server);
                Register(resource);
            }
            foreach (var root in m_roots.ToList()) Register(root);
            return m_resourceLookup.Count - before;
        }

        /// <summary>The top resources (the computers) of the pool.</summary>
        public List<Resource> Browse()
        {
            Connect();
            return m_roots.ToList();
        }

        public List<Resource> Browse(string id)
        {
            Resource resource = GetResourceFromID(id) ?? CreateResource(id, false);
            return resource == null ? new List<Resource>() : Browse(resource);
        }

        /// <summary>
        /// The children of a resource; a server is connected first and a resource is browsed
        /// when it has not been browsed yet (a server's diagnostics branch is there before).
        /// </summary>
        public List<Resource> Browse(Resource resource) => Browse(resource, true);

        /// <summary>
        /// With refresh a computer is browsed again for servers added since.
        /// </summary>
        private List<Resource> Browse(Resource resource, bool refresh)
        {
            if (resource == null) return Browse();
            // requests that come together (a thread each) connect and browse one after the other
            lock (m_lock)
            {
                try
                {
                    if (resource is EServer server && !server.Connected) server.Connect();
                    List<Resource> children = resource.GetChildResources();
                    if (!resource.Browsed || (refresh && resource is EComputer))
                    {
                        var browsed = resource.Browse();
                        children = browsed ?? resource.GetChildResources();
                    }
                    foreach (var child in children) Register(child);
                    return children;
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("The data pool could not browse " + GetFullyQualifedPath(resource) + ": " + e.Message);
                    return new List<Resource>();
                }
            }
        }

        private void Register(Resource resource)
        {
            foreach (var r in resource.EnumerateResources())
            {
                try
                {
                    string path = GetFullyQualifedPath(r);
                    if (!string.IsNullOrEmpty(path)) m_resourceLookup[path] = r;
                }
                catch (Exception e)
                {
                    // a resource without its server or computer has no path in the pool
                    LogTrace.WriteWarning("The data pool left out " + r.UserFriendlyName + ": " + e.Message);
                }
            }
        }
        #endregion

        #region Resources
        public Resource GetResourceFromID(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            m_resourceLookup.TryGetValue(id, out Resource resource);
            return resource;
        }

        public Resource GetResourceFromPath(string path) => GetResourceFromID(path);

        public EItem GetOriginalItem(string id) => GetResourceFromID(id) as EItem;

        public bool ItemExists(string id) => GetResourceFromID(id) is EItem;

        /// <summary>The item of an Xi list entry (its local id is the item's path).</summary>
        public EItem GetItemByTag(Xi.Server.Base.DataListValue value) => GetOriginalItem(value?.InstanceId?.LocalId);

        public bool ItemExistsbyTag(Xi.Server.Base.DataListValue value) => GetItemByTag(value) != null;

        /// <summary>
        /// Finds a resource by browsing along its path from the longest known part of it. With
        /// createchildren the children of the found resource are browsed too.
        /// </summary>
        public Resource CreateResource(string id, bool createchildren = false)
        {
            lock (m_lock)
            {
                Connect();
                Resource found = GetResourceFromID(id);
                var parts = SplitServerPath(id, Separator);
                int known = parts.Count;
                Resource start = found;
                while (start == null && --known > 0)
                    start = GetResourceFromID(string.Join(Separator, parts.Take(known)));
                var level = start == null ? m_roots.ToList() : new List<Resource> { start };
                while (found == null && level.Count > 0)
                {
                    var next = new List<Resource>();
                    foreach (var r in level)
                    {
                        string path = GetFullyQualifedPath(r);
                        if (string.Equals(path, id, StringComparison.OrdinalIgnoreCase)) { found = r; break; }
                        if (MayHold(r, path, id)) next.AddRange(Browse(r, false));
                    }
                    level = next;
                }
                if (found != null && createchildren && !(found is EItem)) Browse(found);
                if (found == null) LogTrace.WriteWarning("The data pool could not find " + id);
                return found;
            }
        }

        /// <summary>
        /// True when the path id can lie below the resource: the servers of the local computer
        /// are named without it, and items are named by their server, not their branch.
        /// </summary>
        private static bool MayHold(Resource resource, string path, string id)
        {
            switch (resource)
            {
                case EItem _: return false;
                case EComputer computer: return computer.IsLocal || id.StartsWith(path + Separator, StringComparison.OrdinalIgnoreCase);
                case EServer _: return id.StartsWith(path + Separator, StringComparison.OrdinalIgnoreCase);
                case EBranch branch: return branch.Server == null || id.StartsWith(GetFullyQualifedPath(branch.Server) + Separator, StringComparison.OrdinalIgnoreCase);
                default: return true;
            }
        }

        public List<Resource> CreateResources(List<string> ids, bool createchildren)
        {
            return ids.Select(id => CreateResource(id, createchildren)).Where(r => r != null).ToList();
        }

        /// <summary>
        /// Takes a resource (and with removechildren everything below it) out of the pool; an
        /// item is unsubscribed from every client subscription first.
        /// </summary>
        public bool DeleteResource(string id, bool removechildren)
        {
            Resource resource = GetResourceFromID(id);
            if (resource == null) return false;
            foreach (var r in removechildren ? resource.EnumerateResources() : new List<Resource> { resource })
            {
                if (r is EItem item)
                    foreach (var sub in m_subscriptions.Values.Where(s => s.Items.Contains(item)).ToList())
                        sub.RemoveItems(new List<EItem> { item });
                m_resourceLookup.TryRemove(GetFullyQualifedPath(r), out _);
            }
            return true;
        }
        #endregion

        #region Subscriptions
        /// <summary>
        /// The client subscription with this handle and name, made on the first call.
        /// </summary>
        public SimulationSubscription GetSubscription(uint clienthandle, string name, int updaterate)
        {
            return m_subscriptions.GetOrAdd(clienthandle + "." + name, key =>
            {
                var sub = new SimulationSubscription(name, updaterate) { Clienthandle = clienthandle };
                sub.ItemsChanged += (items, added) => OnClientItemsChanged(sub, items, added);
                return sub;
            });
        }

        public bool AddItems(SimulationSubscription subscription, List<EItem> items)
        {
            if (subscription == null || items == null) return false;
            return subscription.AddItems(items.Where(i => i != null).ToList());
        }

        public bool RemoveItems(SimulationSubscription subscription, List<EItem> items)
        {
            if (subscription == null || items == null) return false;
            return subscription.RemoveItems(items.Where(i => i != null && subscription.Items.Contains(i)).ToList());
        }

        public List<EItem> EnableItems(SimulationSubscription subscription, List<EItem> items, bool enable)
        {
            return subscription?.EnableItems(items, enable) ?? new List<EItem>();
        }

        public void EnableSubscription(SimulationSubscription subscription, bool enable)
        {
            subscription?.Enable(enable);
        }

        public void RemoveSubscription(SimulationSubscription subscription)
        {
            if (subscription == null) return;
            subscription.Enable(false);
            RemoveItems(subscription, subscription.Items.ToList());
            m_subscriptions.TryRemove(subscription.Clienthandle + "." + subscription.Name, out _);
        }

        /// <summary>
        /// Removes the client's subscriptions (its session closed).
        /// </summary>
        public void Disconnect(List<ISubscription> subscriptions)
        {
            foreach (var sub in subscriptions.OfType<SimulationSubscription>())
                RemoveSubscription(sub);
        }

        /// <summary>
        /// Subscribes an item on its server when the first client subscription takes it, and
        /// unsubscribes it when the last one lets it go.
        /// </summary>
        private void OnClientItemsChanged(SimulationSubscription client, List<EItem> items, bool added)
        {
            var tosubscribe = new List<EItem>();
            var tounsubscribe = new List<EItem>();
            lock (m_lock)
            {
                foreach (var item in items)
                {
                    int count = m_refs.AddOrUpdate(item, added ? 1 : 0, (k, c) => Math.Max(0, c + (added ? 1 : -1)));
                    if (added && count == 1) tosubscribe.Add(item);
                    if (!added && count == 0) { tounsubscribe.Add(item); m_refs.TryRemove(item, out _); }
                }
            }
            foreach (var group in tosubscribe.Where(i => i.Server != null).GroupBy(i => i.Server))
            {
                try
                {
                    if (!group.Key.Connected) group.Key.Connect();
                    int rate = client.UpdateRate;
                    group.Key.SubscribeToItems(group.ToList(), ref rate);
                    foreach (var source in group.Select(i => i.Subscription).Where(s => s != null && !(s is SimulationSubscription)).Distinct())
                        lock (m_sourcesubscriptions)
                            if (m_sourcesubscriptions.Add(source)) source.DataChanged += OnSourceDataChanged;
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("The data pool could not subscribe items on " + group.Key.UserFriendlyName + ": " + e.Message);
                }
            }
            foreach (var group in tounsubscribe.Where(i => i.Server != null).GroupBy(i => i.Server))
            {
                try { group.Key.UnSubscribeToItems(group.ToList(), true); }
                catch (Exception e) { LogTrace.WriteError("The data pool could not unsubscribe items on " + group.Key.UserFriendlyName + ": " + e.Message); }
            }
        }

        /// <summary>
        /// Hands a server's data change to each client subscription holding the changed items.
        /// </summary>
        private void OnSourceDataChanged(object sender, List<EItem> changed)
        {
            foreach (var client in m_subscriptions.Values.ToList())
            {
                var mine = changed.Where(i => client.Items.Contains(i)).ToList();
                if (mine.Count > 0 && client.Enabled) client.OnDataChange(this, mine);
            }
        }
        #endregion

        #region Read, write, properties, history, events
        public List<ItemContainer> ReadItems(List<string> ids)
        {
            return ReadItems(ids.Select(id => GetOriginalItem(id) ?? CreateResource(id) as EItem).Where(i => i != null).ToList(), false);
        }

        /// <summary>
        /// Reads the items from their servers; with cache the values the pool holds are returned
        /// for the items that are subscribed.
        /// </summary>
        public List<ItemContainer> ReadItems(List<EItem> items, bool cache)
        {
            var results = new List<ItemContainer>();
            foreach (var group in items.Where(i => i != null).GroupBy(i => i.Server))
            {
                var fromcache = group.Where(i => group.Key == null || (cache && m_refs.ContainsKey(i))).ToList();
                results.AddRange(fromcache.Select(i => new ItemContainer(i)));
                var toread = group.Except(fromcache).ToList();
                if (toread.Count == 0) continue;
                try
                {
                    if (!group.Key.Connected) group.Key.Connect();
                    results.AddRange(group.Key.ReadItems(toread) ?? new List<ItemContainer>());
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("The data pool could not read items on " + group.Key.UserFriendlyName + ": " + e.Message);
                    results.AddRange(toread.Select(i => new ItemContainer(i, Opc.Ua.StatusCodes.BadCommunicationError)));
                }
            }
            return results;
        }

        /// <summary>
        /// Writes values to the items named by the keys (found or made in the pool).
        /// </summary>
        public List<ItemContainer> WriteItems(Dictionary<string, ItemContainer> itemstowrite)
        {
            var request = new List<ItemContainer>();
            foreach (var kvp in itemstowrite)
            {
                kvp.Value.Item = GetOriginalItem(kvp.Key) ?? CreateResource(kvp.Key) as EItem;
                if (kvp.Value.Item != null) request.Add(kvp.Value);
            }
            return WriteItems(request);
        }

        public List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            var results = new List<ItemContainer>();
            foreach (var group in itemstowrite.Where(c => c?.Item?.Server != null).GroupBy(c => c.Item.Server))
            {
                try
                {
                    if (!group.Key.Connected) group.Key.Connect();
                    results.AddRange(group.Key.WriteItems(group.ToList()) ?? group.ToList());
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("The data pool could not write items on " + group.Key.UserFriendlyName + ": " + e.Message);
                    foreach (var c in group) { c.StatusCode = Opc.Ua.StatusCodes.BadCommunicationError; results.Add(c); }
                }
            }
            return results;
        }

        public void GetItemProperties(List<EItem> items)
        {
            foreach (var group in items.Where(i => i?.Server != null).GroupBy(i => i.Server))
            {
                try { group.Key.GetItemProperties(group.ToList(), true); }
                catch (Exception e) { LogTrace.WriteError("The data pool could not get item properties on " + group.Key.UserFriendlyName + ": " + e.Message); }
            }
        }

        public List<HistoricalValues> HistoryReadItems(List<string> ids, HistoryReadDetails details)
        {
            return HistoryReadItems(ids.Select(id => GetOriginalItem(id) ?? CreateResource(id) as EItem).Where(i => i != null).ToList(), details);
        }

        /// <summary>
        /// Reads the history of the items from their servers (raw, or processed when the details
        /// say so). Items of servers without history are left out.
        /// </summary>
        public List<HistoricalValues> HistoryReadItems(List<EItem> items, HistoryReadDetails details)
        {
            var results = new List<HistoricalValues>();
            foreach (var group in items.Where(i => i?.Server is IHistorical).GroupBy(i => i.Server))
            {
                try
                {
                    if (!group.Key.Connected) group.Key.Connect();
                    var history = group.Key as IHistorical;
                    results.AddRange((details.Processed ? history.HistoryReadProcessed(group.ToList(), details) : history.HistoryReadRaw(group.ToList(), details)) ?? new List<HistoricalValues>());
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("The data pool could not read history on " + group.Key.UserFriendlyName + ": " + e.Message);
                }
            }
            return results;
        }

        /// <summary>
        /// Subscribes to (or leaves) the events of an area; changes of the area's event item
        /// raise AlarmConditionUpdate.
        /// </summary>
        public EItem SubscribeToEvents(EBranch area, bool unsubscribe)
        {
            var server = area?.Server as IAlarmsConditions;
            if (server == null) return null;
            EItem eventitem = server.SubscribeToEvents(area, unsubscribe);
            if (eventitem != null)
            {
                eventitem.PropertyChanged -= OnAlarmItemChanged;
                if (!unsubscribe) eventitem.PropertyChanged += OnAlarmItemChanged;
            }
            return eventitem;
        }

        private void OnAlarmItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is EItem item) AlarmConditionUpdate?.Invoke(item);
        }
        #endregion

        #region Server control
        private EServer FindServer(string serverid) => (GetResourceFromID(serverid) ?? CreateResource(serverid)) as EServer;

        public Tuple<bool, string> ConnectToServer(string serverid, bool reconnect)
        {
            EServer server = FindServer(serverid);
            if (server == null) return Tuple.Create(false, "The server " + serverid + " is not in the data pool.");
            try
            {
                server.AutoReconnect = reconnect;
                if (!server.Connected) server.Connect();
                return Tuple.Create(server.Connected, server.Connected ? "Connected to " + server.UserFriendlyName + "." : "Could not connect to " + server.UserFriendlyName + ".");
            }
            catch (Exception e)
            {
                if (reconnect) server.StartReconnect(server.ReconnectTime);
                return Tuple.Create(false, e.Message);
            }
        }

        public Tuple<bool, string> DisconnectServer(string serverid)
        {
            EServer server = FindServer(serverid);
            if (server == null) return Tuple.Create(false, "The server " + serverid + " is not in the data pool.");
            try
            {
                server.StopReconnect();
                server.Disconnect();
                return Tuple.Create(true, "Disconnected from " + server.UserFriendlyName + ".");
            }
            catch (Exception e) { return Tuple.Create(false, e.Message); }
        }

        /// <summary>
        /// Disconnects the server and connects it again after reconnecttime seconds.
        /// </summary>
        public Tuple<bool, string> ReconnectToServer(string serverid, int reconnecttime)
        {
            EServer server = FindServer(serverid);
            if (server == null) return Tuple.Create(false, "The server " + serverid + " is not in the data pool.");
            try
            {
                if (server.Connected) server.Disconnect();
                server.StartReconnect(reconnecttime);
                return Tuple.Create(true, server.UserFriendlyName + " reconnects in " + reconnecttime + " seconds.");
            }
            catch (Exception e) { return Tuple.Create(false, e.Message); }
        }

        /// <summary>
        /// Disconnects the servers of the pool; without force only those no client uses.
        /// </summary>
        public void CloseServerConnections(bool force)
        {
            foreach (var server in m_resourceLookup.Values.OfType<EServer>().Distinct().Where(s => s.Connected).ToList())
            {
                if (!force && m_refs.Keys.Any(i => i.Server == server)) continue;
                try { server.Disconnect(); }
                catch (Exception e) { LogTrace.WriteError("The data pool could not disconnect " + server.UserFriendlyName + ": " + e.Message); }
            }
        }

        /// <summary>
        /// Ends the processes of the local COM servers in the pool (or the processes named, one
        /// a line, in the file); returns the names of the processes ended.
        /// </summary>
        public string KillAllProcesses(string file)
        {
            var names = new List<string>();
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
                names.AddRange(File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0));
            else
                foreach (var server in m_resourceLookup.Values.OfType<OPCServer>().Distinct().Where(s => s.Computer == null || s.Computer.IsLocal))
                {
                    try
                    {
                        EComputer.GetServerInsatllationInfo(server, out _, out _, out string processname, out _, out _);
                        if (!string.IsNullOrEmpty(processname)) names.Add(processname);
                    }
                    catch (Exception e) { LogTrace.WriteWarning("No process found for " + server.UserFriendlyName + ": " + e.Message); }
                }
            var killed = new List<string>();
            foreach (var name in names.Distinct())
                foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name)))
                {
                    try { process.Kill(); killed.Add(process.ProcessName); }
                    catch (Exception e) { LogTrace.WriteError("Could not end the process " + name + ": " + e.Message); }
                }
            return string.Join(", ", killed);
        }

        /// <summary>
        /// Restarts the service of this UA server after delayseconds, from a separate process
        /// (the service cannot start itself once stopped).
        /// </summary>
        public void RestartService(int delayseconds)
        {
            string service = m_settings.TryGetValue("ServiceName", out string name) && !string.IsNullOrEmpty(name) ? name : EComputer.ExpertServiceName;
            var info = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new ProcessStartInfo("cmd.exe", string.Format("/c timeout /t {0} /nobreak & net stop \"{1}\" & net start \"{1}\"", delayseconds, service))
                : new ProcessStartInfo("/bin/sh", string.Format("-c \"sleep {0}; service '{1}' restart\"", delayseconds, service));
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            Process.Start(info);
        }

        /// <summary>
        /// The local servers of the pool as xmlServer records in XML.
        /// </summary>
        public string GetLocalServerXmlList()
        {
            var servers = m_resourceLookup.Values.OfType<EServer>().Distinct()
                .Where(s => s.Computer == null || s.Computer.IsLocal)
                .Select(ResourceTransformations.CreateXmlServer).Where(x => x != null).ToList();
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(List<xmlServer>)).Serialize(writer, servers);
                return writer.ToString();
            }
        }
        #endregion

        #region Licence
        /// <summary>
        /// The licence information of this computer, checked again.
        /// </summary>
        public LicenseManager.InformationPack LicenseInformation()
        {
            return LicenseManager.GetLicenseInformation(LicenseManager.LoadLicensingFromRegistry());
        }
        #endregion
    }
}
