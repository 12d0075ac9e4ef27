using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Debugging;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;

namespace Expert_Server_Configuration
{
    /// <summary>
    /// The items of the server: its virtual items (bridges and calculations) with the original items
    /// they read and write, and the store and forwards that send the archived values of an archive
    /// server on to a forward server. The virtual items name their original items by alias; both are
    /// kept in the service directory, the originals in "Server Cache.xml", the virtual items in
    /// "Server Cache - VirtualItems.xml" and the store and forwards in <see cref="StoreAndForward.Filename"/>.
    /// </summary>
    public partial class UAServerCreator
    {
        /// <summary>The browse path prefix of a forward item, the item that sends an archived value on to a forward server.</summary>
        public const string ForwardItemPrefix = "Forward item.";
        /// <summary>The browse path prefix of a calculation.</summary>
        public const string CalculationPrefix = "_Calculations--";
        /// <summary>The branch of the virtual server that holds the calculations.</summary>
        public const string CalculationsBranchName = "Calculations";

        private Dictionary<string, StoreAndForward> m_storeandforwards = new Dictionary<string, StoreAndForward>();
        /// <summary>The original items of the server cache file, as last read or written.</summary>
        private List<EItem> m_cacheditems = new List<EItem>();
        /// <summary>Aliases handed out by <see cref="GetAlias"/> and the items they went to.</summary>
        private readonly Dictionary<string, EItem> m_issuedaliases = new Dictionary<string, EItem>();
        private string m_aliasprefix = "";
        private long m_aliascounter = 0;

        /// <summary>Each forward item and the archive item (source to CSV archive) that stores its values.</summary>
        public Dictionary<EVirtualItem, EVirtualItem> VirtualItemlookup { get; } = new Dictionary<EVirtualItem, EVirtualItem>();

        /// <summary>Identifier of each forward item and the identifier of its archive item in <see cref="VirtualServer"/>.</summary>
        public Dictionary<string, string> StoreandForwardLookup { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Identifier of each bridge (or forward item) that has a reverse bridge, and the identifier of
        /// that reverse bridge: the item that reads the bridge's destination and writes its source.
        /// </summary>
        public Dictionary<string, string> BiDirectionalItems
        {
            get
            {
                var output = new Dictionary<string, string>();
                if (VirtualServer == null) ReLoadFromFile();
                List<EVirtualItem> reverses = VirtualServer.FlatItems.Values.ToList();
                foreach (EVirtualItem item in reverses.Concat(m_forwarditems))
                {
                    EVirtualItem reverse = FindReverse(item, reverses);
                    if (reverse != null) output[item.GetItemIdentifier()] = reverse.GetItemIdentifier();
                }
                return output;
            }
        }

        private List<EVirtualItem> m_forwarditems = new List<EVirtualItem>();

        public string StoreAndForwardPath => Path.Combine(ServiceDirectory, StoreAndForward.Filename);
        public string CustomOptionsPath => Path.Combine(ServiceDirectory, "CustomOptions.xml");

        #region Names and aliases

        /// <summary>
        /// Names a virtual item the way the server publishes it. A bridge (one input and a destination)
        /// is named after both its ends with their aliases, "bridging A(1) to B(2)", and that name is its
        /// ID; one that writes to a forward server is published under "Forward item." (the forward items
        /// of a store and forward take their archive item's ID there). Any other item is a calculation
        /// under "_Calculations--" and keeps its name.
        /// </summary>
        public static void SetVirtualItemName(EVirtualItem virtualitem, ServerType type)
        {
            if (virtualitem == null) return;
            EItem input = virtualitem.InputItems.OfType<EItem>().FirstOrDefault();
            EItem destination = virtualitem.DestinationItem;
            if (virtualitem.InputItems.Count == 1 && input != null && destination != null && virtualitem.IsBridge)
            {
                string name = "bridging " + input.GetOriginalName + "(" + input.Alias + ")";
                name += " to " + destination.GetOriginalName + "(" + destination.Alias + ")";
                string prefix = destination.Server is IForward ? ForwardItemPrefix : "";
                virtualitem.UpdateName(name, prefix + name);
            }
            else
            {
                virtualitem.UpdateName(virtualitem.GetOriginalName, CalculationPrefix + virtualitem.GetOriginalName);
            }
        }

        /// <summary>
        /// The alias under which the item is stored in this server. An item already known to the server
        /// (the same item of the same server) gets the alias it is known by; an item with an alias that no
        /// other item uses keeps it; any other item gets the next free alias.
        /// </summary>
        public string GetAlias(EItem item)
        {
            if (item == null) return null;
            List<EItem> originals = GetOriginalItems().Where(i => !ReferenceEquals(i, item) && !string.IsNullOrEmpty(i.Alias)).ToList();
            List<EItem> cached = m_cacheditems.Where(i => !string.IsNullOrEmpty(i.Alias)).ToList();
            // An alias is free for the item when no other item of the server holds it and it was not
            // handed to another item.
            Func<string, bool> free = alias => !originals.Any(i => i.Alias == alias && !IsSameItem(i, item)) &&
                (!m_issuedaliases.TryGetValue(alias, out EItem holder) || IsSameItem(holder, item));

            EItem same = originals.Concat(cached).FirstOrDefault(i => IsSameItem(i, item) && free(i.Alias));
            if (same != null) return Issue(same.Alias, item);
            if (!string.IsNullOrEmpty(item.Alias) && free(item.Alias) && !cached.Any(i => i.Alias == item.Alias && !IsSameItem(i, item)))
                return Issue(item.Alias, item);

            // A new alias is also kept clear of the cached items and of the forward servers' items.
            var reserved = new HashSet<string>(originals.Concat(cached).Concat(GetForwardTargets()).Select(i => i.Alias).Where(a => a != null));
            string next;
            do
            {
                next = m_aliasprefix + (++m_aliascounter).ToString();
            } while (reserved.Contains(next) || m_issuedaliases.ContainsKey(next));
            return Issue(next, item);
        }

        private string Issue(string alias, EItem item)
        {
            m_issuedaliases[alias] = item;
            return alias;
        }

        /// <summary>
        /// Makes new aliases continue after the given one, e.g. after "Item 12" the next is "Item 13".
        /// Used when items are added to an archive that already holds aliases.
        /// </summary>
        public void SetAliasStart(string startvalue)
        {
            if (string.IsNullOrEmpty(startvalue)) return;
            int digits = startvalue.Length;
            while (digits > 0 && char.IsDigit(startvalue[digits - 1])) digits--;
            m_aliasprefix = startvalue.Substring(0, digits);
            m_aliascounter = digits < startvalue.Length && long.TryParse(startvalue.Substring(digits), out long number) ? number : 0;
        }

        /// <summary>The same item on the same server of the same computer.</summary>
        private static bool IsSameItem(EItem a, EItem b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null || a.GetType() != b.GetType()) return false;
            string ida = a is SQLItem ? a.BrowsePath : a.GetItemIdentifier();
            string idb = b is SQLItem ? b.BrowsePath : b.GetItemIdentifier();
            if (ida == null || ida != idb) return false;
            if (ReferenceEquals(a.Server, b.Server)) return true;
            // Servers are told apart by their URL, as the data transfer engine keys them.
            if (a.Server == null || b.Server == null || a.Server.GetType() != b.Server.GetType()) return false;
            return string.Equals(a.Server.Url, b.Server.Url, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(a.Server.Computer?.BrowsePath, b.Server.Computer?.BrowsePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gives every input and the destination of the item an alias of this server, and points the
        /// item's expression, input aliases and destination alias at them.
        /// </summary>
        private void SetAliases(EVirtualItem virtualitem)
        {
            foreach (EItem input in virtualitem.InputItems.OfType<EItem>())
            {
                string old = input.Alias;
                input.Alias = GetAlias(input);
                if (!string.IsNullOrEmpty(old) && old != input.Alias && virtualitem.OriginalExpression != null)
                    virtualitem.OriginalExpression = virtualitem.OriginalExpression.Replace("Alias(\"" + old + "\")", "Alias(\"" + input.Alias + "\")");
            }
            if (virtualitem.DestinationItem != null)
            {
                virtualitem.DestinationItem.Alias = GetAlias(virtualitem.DestinationItem);
                virtualitem.DestinationAlias = virtualitem.DestinationItem.Alias;
            }
            EItem single = virtualitem.InputItems.OfType<EItem>().FirstOrDefault();
            // A bridge names its one input by alias, so that the item links to it again when read back.
            if (virtualitem.InputItems.Count == 1 && single != null && virtualitem.DestinationItem != null &&
                EVirtualItem.ReturnAliasesFromExpression(virtualitem.OriginalExpression).Count == 0)
            {
                virtualitem.OriginalExpression = "Alias(\"" + single.Alias + "\")";
            }
            virtualitem.InputAliases = virtualitem.InputItems.OfType<EItem>().Select(i => i.Alias).Distinct().ToList();
            virtualitem.ItemType = virtualitem.GetExpressionType();
        }

        #endregion

        #region Virtual items

        /// <summary>
        /// The original items of the server: the inputs and destinations of its virtual items.
        /// </summary>
        public List<EItem> GetOriginalItems()
        {
            if (VirtualServer == null) ReLoadFromFile();
            var output = new List<EItem>();
            foreach (EVirtualItem item in VirtualServer.FlatItems.Values.Concat(VirtualServer.Calculations.Values))
            {
                foreach (EItem input in item.InputItems.OfType<EItem>())
                    if (!output.Contains(input)) output.Add(input);
                if (item.DestinationItem != null && !output.Contains(item.DestinationItem)) output.Add(item.DestinationItem);
            }
            return output;
        }

        /// <summary>
        /// Adds virtual items to the server and saves it. With a store and forward URL the items are
        /// forward items (a source to an item of the forward server at that URL): each gets an archive
        /// item that stores the source's values in the CSV archive of this server, and the store and
        /// forward sends them on (see <see cref="VirtualItemlookup"/>).
        /// </summary>
        public void AddItems(List<EVirtualItem> virtualitems, string storeandforwardurl = null)
        {
            if (virtualitems == null || virtualitems.Count == 0) return;
            if (VirtualServer == null) ReLoadFromFile();
            if (!string.IsNullOrEmpty(storeandforwardurl))
            {
                AddForwardItems(virtualitems, storeandforwardurl);
                SaveStoreAndForwards();
            }
            else
            {
                foreach (EVirtualItem item in virtualitems) AddToVirtualServer(item);
            }
            SaveSetup();
            ConfigurationChanged = true;
        }

        /// <summary>Adds the bridges and calculations of a virtual server (e.g. one read from an XML import).</summary>
        public void AddItems(DataTransferEngine virtualserver, string storeandforwardurl)
        {
            if (virtualserver == null) return;
            AddItems(virtualserver.FlatItems.Values.Concat(virtualserver.Calculations.Values).ToList(), storeandforwardurl);
        }

        private void AddToVirtualServer(EVirtualItem item)
        {
            // An item added again (e.g. renamed by new aliases) leaves no entry under its old identifier.
            RemoveFromVirtualServer(item.GetItemIdentifier(), item);
            SetAliases(item);
            SetVirtualItemName(item, UAServerType);
            item.Server = VirtualServer;
            string key = item.GetItemIdentifier();
            if (item.IsBridge)
            {
                VirtualServer.FlatItems[key] = item;
                VirtualServer.Items[key] = item;
            }
            else
            {
                VirtualServer.Calculations[key] = item;
                GetCalculationsBranch().Items[key] = item;
            }
        }

        private EBranch GetCalculationsBranch()
        {
            if (!VirtualServer.Branches.TryGetValue(CalculationsBranchName, out EBranch branch))
            {
                branch = new VirtualBranch(VirtualServer, CalculationsBranchName, CalculationsBranchName, true) { Server = VirtualServer };
                VirtualServer.Branches.Add(CalculationsBranchName, branch);
            }
            return branch;
        }

        /// <summary>Removes virtual items, or forward items with their archive items, and saves the server.</summary>
        public void RemoveItems(List<EVirtualItem> virtualitems)
        {
            if (virtualitems == null || virtualitems.Count == 0) return;
            if (VirtualServer == null) ReLoadFromFile();
            foreach (EVirtualItem item in virtualitems)
            {
                string key = item.GetItemIdentifier();
                if (StoreandForwardLookup.TryGetValue(key, out string archivekey))
                {
                    foreach (StoreAndForward store in m_storeandforwards.Values)
                        store.ForwardServer?.Items.Remove(item.DestinationItem?.Alias ?? "");
                    StoreandForwardLookup.Remove(key);
                    foreach (EVirtualItem forward in VirtualItemlookup.Keys.Where(f => f.GetItemIdentifier() == key).ToList()) VirtualItemlookup.Remove(forward);
                    m_forwarditems.RemoveAll(f => f.GetItemIdentifier() == key);
                    RemoveFromVirtualServer(archivekey, null);
                }
                RemoveFromVirtualServer(key, item);
            }
            SaveStoreAndForwards();
            SaveSetup();
            ConfigurationChanged = true;
        }

        private void RemoveFromVirtualServer(string key, EVirtualItem item)
        {
            VirtualServer.FlatItems.Remove(key);
            VirtualServer.Calculations.Remove(key);
            VirtualServer.Items.Remove(key);
            if (VirtualServer.Branches.TryGetValue(CalculationsBranchName, out EBranch branch)) branch.Items.Remove(key);
            if (item == null) return;
            foreach (var pair in VirtualServer.FlatItems.Where(p => ReferenceEquals(p.Value, item)).ToList()) VirtualServer.FlatItems.Remove(pair.Key);
            foreach (var pair in VirtualServer.Calculations.Where(p => ReferenceEquals(p.Value, item)).ToList()) VirtualServer.Calculations.Remove(pair.Key);
            foreach (var pair in VirtualServer.Items.Where(p => ReferenceEquals(p.Value, item)).ToList()) VirtualServer.Items.Remove(pair.Key);
            if (branch != null)
                foreach (var pair in branch.Items.Where(p => ReferenceEquals(p.Value, item)).ToList()) branch.Items.Remove(pair.Key);
        }

        /// <summary>
        /// Saves changed virtual items (rate, enabled, paused, direction). A changed forward
        /// item passes its settings to its archive item; an item not yet in the server is added.
        /// </summary>
        public void UpdateItems(List<EVirtualItem> virtualitems)
        {
            if (virtualitems == null || virtualitems.Count == 0) return;
            if (VirtualServer == null) ReLoadFromFile();
            foreach (EVirtualItem item in virtualitems)
            {
                string key = item.GetItemIdentifier();
                if (StoreandForwardLookup.TryGetValue(key, out string archivekey) && VirtualServer.FlatItems.TryGetValue(archivekey, out EVirtualItem archiveitem))
                {
                    if (!ReferenceEquals(archiveitem, item)) CopySettings(item, archiveitem);
                    continue;
                }
                EVirtualItem existing = FindItem(key);
                if (existing != null && !ReferenceEquals(existing, item)) RemoveFromVirtualServer(key, existing);
                AddToVirtualServer(item);
            }
            SaveSetup();
            ConfigurationChanged = true;
        }

        private EVirtualItem FindItem(string key)
        {
            if (VirtualServer.FlatItems.TryGetValue(key, out EVirtualItem item)) return item;
            VirtualServer.Calculations.TryGetValue(key, out item);
            return item;
        }

        private static void CopySettings(EVirtualItem from, EVirtualItem to)
        {
            to.Properties.UpdateRate = from.Properties.UpdateRate;
            to.SetEnabled(from.Enabled);
            to.SetPaused(from.Paused);
            to.DataDirection = from.DataDirection;
        }

        /// <summary>
        /// The reverse bridge of a bridge or forward item: the item that reads the bridge's destination
        /// and writes its source. Null when there is none.
        /// </summary>
        public EVirtualItem GetBidirectionalItem(EVirtualItem virtualitem)
        {
            if (VirtualServer == null) ReLoadFromFile();
            return FindReverse(virtualitem, VirtualServer.FlatItems.Values.ToList());
        }

        private static EVirtualItem FindReverse(EVirtualItem virtualitem, List<EVirtualItem> candidates)
        {
            EItem input = virtualitem?.InputItems.OfType<EItem>().FirstOrDefault();
            EItem destination = virtualitem?.DestinationItem;
            if (input == null || destination == null) return null;
            return candidates.FirstOrDefault(r => !ReferenceEquals(r, virtualitem) && r.DestinationItem != null &&
                IsSameItem(r.InputItems.OfType<EItem>().FirstOrDefault(), destination) && IsSameItem(r.DestinationItem, input));
        }

        /// <summary>The item as the item list of a server tab shows it.</summary>
        public ItemInformation GetItemInformation(EVirtualItem virtualitem) => new ItemInformation(virtualitem);

        #endregion

        #region Store and forward

        /// <summary>The store and forwards of this server, keyed by the URL of their forward server.</summary>
        public Dictionary<string, StoreAndForward> GetStoreAndForwards()
        {
            if (VirtualServer == null) ReLoadFromFile();
            return m_storeandforwards;
        }

        /// <summary>Replaces a store and forward (e.g. with new forward server settings) and saves them.</summary>
        public void UpdateStoreAndForward(StoreAndForward storeandforward, string name)
        {
            if (VirtualServer == null) ReLoadFromFile();
            if (name != null) m_storeandforwards.Remove(name);
            foreach (EItem item in storeandforward.ForwardServer.Items.Values) item.Server = storeandforward.ForwardServer;
            m_storeandforwards[storeandforward.Url ?? name] = storeandforward;
            SaveStoreAndForwards();
            ConfigurationChanged = true;
        }

        /// <summary>
        /// The forward items: for each archive item whose CSV item a store and forward sends on, the item
        /// from the archived source to the forward server's item. Their archive items are in
        /// <see cref="VirtualItemlookup"/> and <see cref="StoreandForwardLookup"/>.
        /// </summary>
        public List<EVirtualItem> GetForwardVirtualItems()
        {
            if (VirtualServer == null) ReLoadFromFile();
            VirtualItemlookup.Clear();
            StoreandForwardLookup.Clear();
            m_forwarditems = new List<EVirtualItem>();
            foreach (StoreAndForward store in m_storeandforwards.Values.Where(s => s.ForwardServer != null))
            {
                foreach (EVirtualItem archiveitem in VirtualServer.FlatItems.Values.ToList())
                {
                    EItem source = archiveitem.InputItems.OfType<EItem>().FirstOrDefault();
                    string alias = archiveitem.DestinationItem?.Alias;
                    if (source == null || alias == null || !store.ForwardServer.Items.TryGetValue(alias, out EItem target)) continue;
                    EVirtualItem forward = CreateForwardItem(source, target, archiveitem);
                    Link(forward, archiveitem);
                }
            }
            return m_forwarditems.ToList();
        }

        private EVirtualItem CreateForwardItem(EItem source, EItem target, EVirtualItem archiveitem)
        {
            var forward = new EVirtualItem(VirtualServer, new List<Resource> { source }, "", archiveitem.Properties.DataType, null, null, target, false, false);
            // The forward item holds the store and forward's own item, so that its server is the forward server.
            forward.DestinationItem = target;
            forward.OriginalExpression = "Alias(\"" + source.Alias + "\")";
            forward.InputAliases = new List<string> { source.Alias };
            forward.DestinationAlias = target.Alias;
            forward.ItemType = forward.GetExpressionType();
            CopySettings(archiveitem, forward);
            NameForwardItem(forward, archiveitem);
            return forward;
        }

        /// <summary>
        /// A forward item is named as a bridge, and its ID is its archive item's under "Forward item.",
        /// so that the ID without the prefix finds the archive item.
        /// </summary>
        private void NameForwardItem(EVirtualItem forward, EVirtualItem archiveitem)
        {
            SetVirtualItemName(forward, UAServerType);
            forward.UpdateName(forward.GetOriginalName, ForwardItemPrefix + archiveitem.GetItemIdentifier());
        }

        private void Link(EVirtualItem forward, EVirtualItem archiveitem)
        {
            VirtualItemlookup[forward] = archiveitem;
            StoreandForwardLookup[forward.GetItemIdentifier()] = archiveitem.GetItemIdentifier();
            m_forwarditems.RemoveAll(f => f.GetItemIdentifier() == forward.GetItemIdentifier());
            m_forwarditems.Add(forward);
        }

        /// <summary>
        /// Adds forward items to the store and forward whose forward server has the URL (a new one when
        /// none has). Each source gets a CSV item in the CSV archive server of this server, written by an
        /// archive item; the forward server's item takes the CSV item's alias, which is how the store and
        /// forward matches archived lines to it.
        /// </summary>
        private void AddForwardItems(List<EVirtualItem> forwarditems, string storeandforwardurl)
        {
            CSVSArchiveServer archiveserver = GetOriginalItems().Select(i => i.Server).OfType<CSVSArchiveServer>().FirstOrDefault();
            if (archiveserver == null)
            {
                LogTrace.WriteError("Unable to add forward items to " + ServiceName + ": it has no CSV archive to store them in.");
                return;
            }
            if (m_forwarditems.Count == 0) GetForwardVirtualItems();
            StoreAndForward store = m_storeandforwards.FirstOrDefault(s => string.Equals(s.Key, storeandforwardurl, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(s.Value.Url, storeandforwardurl, StringComparison.OrdinalIgnoreCase)).Value;
            foreach (EVirtualItem forward in forwarditems)
            {
                EItem source = forward.InputItems.OfType<EItem>().FirstOrDefault();
                EItem target = forward.DestinationItem;
                if (source == null || target == null) continue;
                if (store == null)
                {
                    store = new StoreAndForward(archiveserver.GetOriginalName, this, target.Server);
                    m_storeandforwards[store.Url ?? storeandforwardurl] = store;
                }
                source.Alias = GetAlias(source);

                // A source already forwarded to the same item keeps its archive item.
                EVirtualItem known = m_forwarditems.FirstOrDefault(f => IsSameItem(f.InputItems.OfType<EItem>().FirstOrDefault(), source) && IsSameItem(f.DestinationItem, target));
                if (known != null && VirtualItemlookup.TryGetValue(known, out EVirtualItem knownarchive))
                {
                    VirtualItemlookup[forward] = knownarchive;
                    continue;
                }

                string id = source.Server.Computer?.BrowsePath + "." + source.Server.ProgID + "." + source.GetItemIdentifier();
                var csvitem = new CSVItem(archiveserver, source.UserFriendlyName, id, new ItemProperties { DataType = source.Properties.DataType });
                csvitem.Alias = GetAlias(csvitem);
                var archiveitem = new EVirtualItem(VirtualServer, new List<Resource> { source }, "", source.Properties.DataType, null, null, csvitem, false, false);
                CopySettings(forward, archiveitem);
                AddToVirtualServer(archiveitem);

                target.Alias = csvitem.Alias;
                target.Server = store.ForwardServer;
                store.ForwardServer.Items[target.Alias] = target;

                forward.OriginalExpression = "Alias(\"" + source.Alias + "\")";
                forward.ItemType = forward.GetExpressionType();
                NameForwardItem(forward, archiveitem);
                VirtualItemlookup[forward] = archiveitem;
                Link(CreateForwardItem(archiveitem.InputItems.OfType<EItem>().First(), target, archiveitem), archiveitem);
            }
        }

        private IEnumerable<EItem> GetForwardTargets() => m_storeandforwards.Values.Where(s => s.ForwardServer != null).SelectMany(s => s.ForwardServer.Items.Values);

        private void LoadStoreAndForwards()
        {
            m_storeandforwards = new Dictionary<string, StoreAndForward>();
            m_forwarditems = new List<EVirtualItem>();
            VirtualItemlookup.Clear();
            StoreandForwardLookup.Clear();
            if (!File.Exists(StoreAndForwardPath)) return;
            foreach (StoreAndForward store in StoreAndForward.LoadFromFile(StoreAndForwardPath).Where(s => s?.ForwardServer != null))
            {
                foreach (EItem item in store.ForwardServer.Items.Values) item.Server = store.ForwardServer;
                m_storeandforwards[store.Url ?? store.ForwardServer.GetOriginalName] = store;
            }
        }

        private void SaveStoreAndForwards()
        {
            if (m_storeandforwards.Count == 0 && !File.Exists(StoreAndForwardPath)) return;
            Directory.CreateDirectory(ServiceDirectory);
            StoreAndForward.SerializeToFile(ServiceDirectory, m_storeandforwards.Values.ToList());
        }

        #endregion

        #region Server files

        /// <summary>
        /// Writes the original items to the server cache and the virtual items to their file. The cache
        /// holds, for each computer, a copy of each server of the originals with only those items, so
        /// that the items browsed beside them are not stored.
        /// </summary>
        public void SaveSetup()
        {
            Directory.CreateDirectory(ServiceDirectory);
            List<EItem> originals = GetOriginalItems().Where(i => i.Server?.Computer != null && !(i.Server is DataTransferEngine) && i.GetItemIdentifier() != null).ToList();
            if (originals.Count > 0)
                global::Cache.CacheFileManager.SerializeCacheResources(ServerCachePath, CreateCacheResources(originals), true);
            global::Cache.CacheFileManager.UpdateItems(VirtualServer, VirtualItemsPath);
            LoadCachedItems();
        }

        private static List<Resource> CreateCacheResources(List<EItem> originals)
        {
            var computers = new Dictionary<string, EComputer>(StringComparer.OrdinalIgnoreCase);
            var holders = new Dictionary<string, EServer>(StringComparer.OrdinalIgnoreCase);
            foreach (EItem original in originals)
            {
                // One holder per server, whichever object of it an item holds (the reloaded bridges hold the cache's).
                string server = original.Server.Computer.BrowsePath + "\0" + original.Server.GetIdentifier();
                if (!holders.TryGetValue(server, out EServer holder))
                {
                    holder = CopyServer(original.Server);
                    if (holder == null)
                    {
                        // A server that cannot be copied is stored as it is, with its computer.
                        holder = original.Server;
                        computers[holder.Computer.BrowsePath + "\0" + holders.Count] = holder.Computer;
                    }
                    else
                    {
                        string name = original.Server.Computer.BrowsePath;
                        if (!computers.TryGetValue(name, out EComputer computer)) computers[name] = computer = new EComputer(null, name);
                        holder.Computer = computer;
                        computer.Servers.Add(holder);
                    }
                    holders[server] = holder;
                }
                holder.Items[original.GetItemIdentifier()] = original;
            }
            return computers.Values.Distinct().Cast<Resource>().ToList();
        }

        /// <summary>A copy of the server, through its XML form, without items and branches.</summary>
        private static EServer CopyServer(EServer server)
        {
            try
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(server.GetType());
                using (var writer = new StringWriter())
                {
                    serializer.Serialize(writer, server);
                    using (var reader = new StringReader(writer.ToString()))
                    {
                        var copy = serializer.Deserialize(reader) as EServer;
                        copy?.Items.Clear();
                        copy?.Branches.Clear();
                        return copy;
                    }
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Could not copy the server " + server.UserFriendlyName + " for the server cache: " + e.Message);
                return null;
            }
        }

        /// <summary>Adds servers, branches or items (e.g. a redundant server the plug-in runs) to the server cache.</summary>
        public void AddCachedResource(List<Resource> resources)
        {
            Directory.CreateDirectory(ServiceDirectory);
            global::Cache.CacheFileManager.SerializeCacheResources(ServerCachePath, resources.ToList(), false);
            LoadCachedItems();
            ConfigurationChanged = true;
        }

        private void LoadCachedItems()
        {
            m_cacheditems = global::Cache.CacheFileManager.DeSerializeCacheResources(ServerCachePath)
                .Where(c => c != null).SelectMany(c => c.Servers).SelectMany(s => s.Items.Values).ToList();
        }

        /// <summary>Writes all the files of the server again with its current settings.</summary>
        public bool UpdateConfiguration() => Install();

        /// <summary>
        /// Takes the options of one of the servers of this server (or of the virtual server itself) and
        /// saves them, so the server runs with them at its next start.
        /// </summary>
        public void UpdateClientConfiguration(EServer server)
        {
            if (server == null) return;
            if (VirtualServer == null) ReLoadFromFile();
            string identifier = server.GetIdentifier();
            EServer held = ReferenceEquals(server, VirtualServer) ? VirtualServer :
                GetAllServerOptions().Keys.FirstOrDefault(s => ReferenceEquals(s, server) || s.GetIdentifier() == identifier);
            if (held == null) return;
            if (!ReferenceEquals(held, server))
            {
                held.Options = server.Options;
                held.SubscribeRate = server.SubscribeRate;
                held.ReconnectTime = server.ReconnectTime;
            }
            OptionsConfiguration options = GetServerOptions(held);
            options.SubscriptionRate = server.SubscribeRate;
            options.ReconnectTime = server.ReconnectTime;
            options.ServerSleepRate = server.ServerSleepRate;
            options.ServerRespondRate = server.ServerRespondRate;
            options.VerifyOnWrite = server.VerifyOnWrite;
            options.VerifyWriteTime = server.VerifyWriteTime;
            SaveServerOptions();
            SaveSetup();
            ConfigurationChanged = true;
        }

        /// <summary>The server's own options page (XML), or null when the server has none saved.</summary>
        public string LoadCustomOptionConfig() => File.Exists(CustomOptionsPath) ? File.ReadAllText(CustomOptionsPath) : null;

        public void SaveCustomOptionConfig(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return;
            Directory.CreateDirectory(ServiceDirectory);
            File.WriteAllText(CustomOptionsPath, xml);
        }

        /// <summary>Sets the endpoints, security and user token policies of the server and saves its UA configuration.</summary>
        public void SetServerConfiguration(Opc.Ua.ServerConfiguration serverconfiguration)
        {
            if (ApplicationConfiguration == null) Initialize();
            if (ApplicationConfiguration == null) return;
            ApplicationConfiguration.ServerConfiguration = serverconfiguration;
            Directory.CreateDirectory(ServiceDirectory);
            ApplicationConfiguration.SaveToFile(ConfigurationPath);
            ConfigurationChanged = true;
        }

        #endregion
    }
}
