/*
 * Connects an Xi server's data lists to items in a shared DataPool. Each DataList is paired with a
 * SimulationSubscription from the pool, and that pairing is stored in the subscriptions
 * dictionary, which almost every method reads or changes. A list has to be defined through
 * OnDefineList before entries are added, enabled, read or removed, because those calls look up its
 * subscription. Pool items are linked back to list entries through the item's Tag, which
 * CreateItemFromDataListValue sets. When a subscription raises DataChanged, SubscriptionChanged
 * copies quality, value and timestamp into the matching entries and pushes them to each list's
 * OnDataChange callback. Browsing walks the pool's resource tree by name and turns each resource
 * into ObjectAttributes.
 */
#define TRACE
#undef DEBUG_LOCKS
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.ServiceModel;

using Xi.Contracts;
using Xi.Contracts.Constants;
using Xi.Contracts.Data;
using Xi.Server.Base;

using Resources;
using Resources.Extensions;
using Resources.InterProcess;

using Debugging;
using CommonInterfaces;

namespace OPCExpertServer
{
    /// <summary>
    /// The ExpertDriver connects the Xi server lists and
    /// subscriptions to the items held in the data pool.
    /// </summary>
    class ExpertDriver : iDriver
    {
        private Client m_client = null;
        /// <summary>
        /// The pool that every read, write, browse and subscription call goes through. The
        /// constructor connects it once, so it is live for the driver's whole lifetime.
        /// </summary>
        DataPool ExpertDataPool = null;
        public bool Initializing { get; private set; }
        /// <summary>
        /// Maps each DataList to its pool subscription. One subscription can serve several lists.
        /// That is why removals check ContainsValue before a subscription is dropped from the pool.
        /// </summary>
        SafeDictionary<DataList, SimulationSubscription> subscriptions = new SafeDictionary<DataList, SimulationSubscription>();

        /// <summary>
        /// Gives the folder of the running assembly, derived from its CodeBase URI rather than from
        /// the current working directory.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                // in .net framework

                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                // CodeBase is a file URI. UriBuilder.Path gives its path part with escapes still
                // in place, and UnescapeDataString turns sequences such as %20 back into spaces.
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                // GetDirectoryName returns null for a root path. In that case the unescaped path
                // itself is returned instead of null.
                if (Path.GetDirectoryName(path) == null)
                    return path;
                return Path.GetDirectoryName(path);
            }
        }
        /// <summary>
        /// Connecting the pool here means that building the driver is enough to open the pool
        /// connection. Nothing else in the class calls Connect.
        /// </summary>
        public ExpertDriver(Client client, DataPool expertdatapool)
        {
            // WriteMethodLog is called with true on entry and false on exit, so the log shows
            // matching start and end lines for each call.
            LogTrace.WriteMethodLog(true, "ExpertDriver constructor");
            m_client = client;
            this.ExpertDataPool = expertdatapool;
            this.ExpertDataPool.Connect();
            LogTrace.WriteMethodLog(false, "ExpertDriver constructor");
        }
        /// <summary>
        /// Finds the list entry a pool item belongs to. It returns the first entry, across every
        /// list in the dictionary, that is the object stored in the item's Tag. The cost grows with
        /// the number of lists times their entries, and the search runs once per changed item.
        /// </summary>
        private DataListValue GetDataListValueFromItem(SimulationSubscription sub, EItem item)
        {
            //Finding the server alias is an expensive opertion
            if (subscriptions.ContainsValue(sub))
            {
                foreach (KeyValuePair<DataList, SimulationSubscription> kvp in subscriptions)
                {
                    // Holds the list's own integrity lock while enumerating its entries, so that
                    // the dictionary is not changed underneath the foreach.
                    lock (((ListRoot)kvp.Key)._DictionaryIntegrityLock)
                    {
                        //Linq does not return the item by reference, which we want..
                        foreach (KeyValuePair<uint, ValueRoot> m in (Dictionary<uint, ValueRoot>)kvp.Key)
                        {
                            // Tag is set to the DataListValue when the item is created, so this
                            // finds that exact entry object. An item whose Tag is not in any list
                            // gives null.
                            if (((Resource)item).Tag == m.Value)
                                return m.Value as DataListValue;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Event handler for a subscription's DataChanged. The sender must be the
        /// SimulationSubscription that changed, and Items holds the pool items whose values moved.
        /// </summary>
        void SubscriptionChanged(object sender, List<EItem> Items)
        {
            var subscription = sender as SimulationSubscription;
            // Holds each list that uses this subscription once, even when the dictionary pairs
            // several lists with the same subscription.
            var lists = new List<DataList>();
            if (Items.Count == 0)
            {
                // An empty change set only logs a warning. No list is called back.
                LogTrace.WriteWarning("Subscriptionchanged: No items changed sent. "+subscription.Name);
            }
            else
            {
                foreach (KeyValuePair<DataList, SimulationSubscription> kvp in subscriptions)
                {
                    // Compares by reference, so only lists mapped to this exact subscription
                    // object are collected.
                    if (kvp.Value == subscription)
                        if (!lists.Contains(kvp.Key))
                            lists.Add(kvp.Key);
                }

                // Each list gets its own array that holds only the entries belonging to that list.
                foreach (var dlb in lists)
                {
                    var changed = new List<DataListValue>();
                    for (int r = 0; r < Items.Count; r++)
                    {
                        // An item's Tag refers to one entry, so only the list holding that entry
                        // receives the item. Other lists that share the subscription skip it at
                        // the ContainsValue check below.
                        var dlv = GetDataListValueFromItem(subscription, Items[r]);
                        if ((dlv == null) || (!dlb.ContainsValue(dlv)))
                        {
                            continue;
                        }
                        // The quality byte from the item becomes the high part of the Xi status
                        // code, with the other parts zero. The entry keeps that code for later
                        // reads of the list.
                        uint status = (uint)XiStatusCode.MakeStatusCode((byte)Items[r].Properties.GetQuality(), 0, 0);
                        dlv.StatusCode = status;
                        var itemValue = Items[r].Properties.Value;
                        // Updates the entry's cached value, status and source timestamp before the
                        // batch is sent. ServerAlias, StatusCode, TimeStamp and Value are then
                        // read back from it when the batch is built.
                        dlv.OnDataChangeObject(dlv.StatusCode, Items[r].Properties.SourceTimestamp, itemValue);
                        changed.Add(dlv);
                    }
                    // Lists with no matching entries in this change set get no callback.
                    if (changed.Count == 0)
                        continue;
                    // The arrays are sized to exactly the changed entries. Slot c holds the c-th
                    // changed entry's server alias, status, timestamp and value.
                    var dataValues = new DataValueArraysWithAlias(0, 0, changed.Count);
                    for (int c = 0; c < changed.Count; c++)
                        dataValues.SetObject(c, changed[c].ServerAlias, changed[c].StatusCode, changed[c].TimeStamp, changed[c].Value);
                    //remove nulls (ie failed reads)
                    (dataValues.ObjectValues).ToList().RemoveAll(d => d == null);

                    if ((dataValues.ObjectValues).Count() > 0)
                    {
                        try
                        {
                            // Pushes the batch to the client through the list's callback. Failures
                            // of the client channel are caught below.
                            dlb.OnDataChange(0, 0, dataValues);
                        }
                        catch (CommunicationObjectAbortedException)
                        {
                            LogTrace.WriteError("Callback failed.  CommunicationObjectAbortedException occurred.  Stopping all communication for connection.");
                            // Returning here also skips any remaining lists for this change event.
                            // The handler stays attached, so later events still try their
                            // callbacks.
                            return; //stop execution of Callback and stop running
                        }
                        catch (ObjectDisposedException)
                        {
                            LogTrace.WriteError("Callback failed.  ObjectDisposedException occurred.  Stopping all communication for connection.");
                            return; //stop execution of Callback and stop running
                        }
                        catch (CommunicationException)
                        {
                            LogTrace.WriteError("Callback failed.  CommunicationObjectAbortedException occurred.  Stopping all communication for connection.");
                            return; //stop execution of Callback and stop running
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Converts each resource in order, so the attributes line up with the browse result.
        /// </summary>
        private List<Xi.Contracts.Data.ObjectAttributes> GetAttributesFromResources(List<Resources.Resource> resources)
        {
            List<Xi.Contracts.Data.ObjectAttributes> objectAttributesList = new List<Xi.Contracts.Data.ObjectAttributes>();
            foreach (Resources.Resource resource in resources)
            {
                objectAttributesList.Add(GetAttributesFromResource(resource));
            }
            return objectAttributesList;
        }
        /// <summary>
        /// Only EItems are leaves, carry a data type and can be writable. Every other resource is a
        /// readable branch that cannot be written.
        /// </summary>
        private Xi.Contracts.Data.ObjectAttributes GetAttributesFromResource(Resources.Resource resource)
        {
            Xi.Contracts.Data.ObjectAttributes objectAttributes = new Xi.Contracts.Data.ObjectAttributes();
            objectAttributes.IsLeaf = (resource is EItem);
            objectAttributes.IsReadable = true;
            objectAttributes.IsWritable = resource is EItem ? (resource as EItem).Properties.Writeable : false;
            if (resource is EItem)
            {
                objectAttributes.DataTypeId = new TypeId((resource as EItem).Properties.DataType);
            }
            // The name must match what GetResourceFromPath compares against, so a client that
            // sends back browsed names can resolve the same resources.
            objectAttributes.Name = this.GetName(resource);
            objectAttributes.Description = GetDescriptionForAttribute(resource);
            objectAttributes.Roles = new List<TypeId>();
            // Exactly one role is added, so First() on the next line is that role. Its Namespace
            // is replaced with the pool's separator.
            objectAttributes.Roles.Add((resource is EItem) ? ObjectRoleIds.OpcLeafRoleId : ObjectRoleIds.OpcBranchRoleId);
            objectAttributes.Roles.First().Namespace = DataPool.Separator;
            // Only the local id is set: the resource's fully qualified pool path. System and
            // ResourceType are null.
            objectAttributes.InstanceId = new InstanceId((string)null, (string)null,
                Resources.InterProcess.DataPool.GetFullyQualifedPath(resource));
            return objectAttributes;
        }

        /// <summary>
        /// Computers are named by BrowsePath, servers by ProgID identifier and everything else by
        /// friendly name. Path lookups depend on these same names, so changing one rule changes how
        /// paths resolve.
        /// </summary>
        private string GetName(Resources.Resource resource)
        {
            string name = "";

            if (resource is EComputer)
                name = resource.BrowsePath;
            else if (resource is EServer)
                name = (resource as EServer).GetProgIDIdentifier();
            else
                name = resource.UserFriendlyName;
            return name;
        }
        /// <summary>
        /// Network, computer, server and branch resources get a fixed text for their kind. Items
        /// get their own description, and anything else gets an empty string.
        /// </summary>
        private string GetDescriptionForAttribute(Resources.Resource resource)
        {
            string description = "";

            if (resource is ENetwork)
                description = "A browseable Workgroup on the network";
            else if (resource is EComputer)
                description = "A browseable Computer in the workgroup";
            else if (resource is EServer)
                description = "A browseable Server on the computer";
            else if (resource is EBranch)
                description = "A browseable Branch on the server";
            else if (resource is EItem)
                description = (resource as EItem).Properties.Description;
            return description;
        }
        /// <summary>
        /// The resource a path names: after the driver's element, each element is the name a browse
        /// gave (GetName) one level further down the pool; a level is browsed again only when the
        /// name is not among its children. Null when a level has no such name.
        /// </summary>
        private Resource GetResourceFromPath(ObjectPath path)
        {
            Resource resource = null;
            // The first element names the driver, so it is skipped. A path holding only the driver
            // element never enters the loop and yields null.
            foreach (string name in path.Elements.Skip(1))
            {
                Resource parent = resource;
                // The top level is searched in a fresh pool browse. Deeper levels search the
                // parent's already loaded children first and call the pool's Browse on the parent
                // only when the name is missing there.
                resource = (parent == null ? ExpertDataPool.Browse() : parent.GetChildResources()).FirstOrDefault(r => GetName(r) == name)
                    ?? (parent == null ? null : ExpertDataPool.Browse(parent).FirstOrDefault(r => GetName(r) == name));
                if (resource == null)
                    break;
            }
            return resource;
        }
        /// <summary>
        /// Joins the elements with dots and strips a leading driver prefix. For example,
        /// ["//","Expert","Net","PC1"] builds ".//.Expert.Net.PC1", which becomes "Net.PC1". An
        /// empty element list leaves spath null, so Replace throws.
        /// </summary>
        private string GetPathFromObjectPath(ObjectPath opath)
        {
            string spath = null;
            //the driver name at the start of the path is removed below
            opath.Elements.ForEach(t => spath = spath + "." + t);
            spath = spath.Replace(".//.Expert.", "");
            return spath;
        }

        /// <summary>
        /// Browses one level below the given path. A path with only the driver element lists the
        /// pool's top level; any longer path is resolved to a resource first.
        /// </summary>
        private List<Xi.Contracts.Data.ObjectAttributes> Browse(Xi.Contracts.Data.ObjectPath path)
        {
            List<Resources.Resource> resources = new List<Resources.Resource>();
            if (path.Elements.Count == 1)
                //find all branches of this driver
                resources = ExpertDataPool.Browse();
            else
            {
                //Assume the first element in the path is the driver
                var resource = GetResourceFromPath(path);
                // browsePath is the same list object as path.Elements, so RemoveAt also drops the
                // driver element from the caller's ObjectPath. GetResourceFromPath runs before
                // this and still sees the full path.
                List<string> browsePath = path.Elements;
                browsePath.RemoveAt(0);
                // An unresolved path logs each element and ends the browse with
                // NotImplementedException. No attributes are returned.
                if (resource == null)
                {
                    LogTrace.WriteWarning("Unable to find resource with path: ");
                    path.Elements.ForEach(p => LogTrace.WriteWarning(p));
                    LogTrace.WriteWarning("Creating resource..");
                    throw new NotImplementedException("UnknownBrowse not supported in this version of the XI Server");
                }

                // An item has no children, so browsing it returns the item's own attributes.
                if (resource is EItem)
                {
                    //To browse a single item is not correct, so
                    resources.Add(resource);
                }
                else
                {
                    try
                    {
                        // A pool browse failure is written to the console and rethrown to the
                        // caller.
                        resources = ExpertDataPool.Browse(resource);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("An error occurred browsing " + ex.Message);
                        throw ex;
                    }
                }
            }

            //Remove SampleServers from the browsed list..
            var sserver = resources.Where(s => s is OPCServer).ToList().FirstOrDefault(s => s.UserFriendlyName.Contains("OPCSample"));
            if (sserver != null)
                resources.Remove(sserver);

            var objectAttributesList = GetAttributesFromResources(resources);
            return objectAttributesList;
        }

        private void ServerRemoveSubscriptions(List<ISubscription> list)
        {
            ExpertDataPool.Disconnect(list);
        }
        /// <summary>
        /// Creates or fetches the pool item for the entry's local id and stores the entry in its
        /// Tag. GetItemByTag and GetDataListValueFromItem later rely on that link. A null result
        /// means the pool could not make an item for that id.
        /// </summary>
        private EItem CreateItemFromDataListValue(DataListValue dlv)
        {
            EItem item = ExpertDataPool.CreateResource(dlv.InstanceId.LocalId) as EItem;
            if (item != null)
                item.Tag = dlv;
            return item;
        }
        private EItem GetItemFromDataListValue(DataListValue dlv)
        {
            EItem item = ExpertDataPool.GetItemByTag(dlv);
            return item;
        }
        /*
         * Writes a value to an item
         */
        public List<AliasResult> OnWriteValues(Dictionary<DataListValue, object> writevalues)
        {
            LogTrace.WriteMethodLog(true, "OnWriteValues");

            //Get all the items for the keys.
            Dictionary<EItem, object> items = new Dictionary<EItem, object>();
            foreach (KeyValuePair<DataListValue, object> kvp in writevalues)
            {
                EItem item = GetItemFromDataListValue(kvp.Key);
                if (item == null)
                    throw new ArgumentException("Item doesn't exist: " + kvp.Key.InstanceId.ToString());
                items.Add(item, kvp.Value);
            }

            // Only the entries that failed are answered, with the pool's status code.
            List<ItemContainer> written = ExpertDataPool.WriteItems(items.Select(kv => new ItemContainer(kv.Key, kv.Value, 0u, DateTime.Now)).ToList());
            // Results are returned only for failures. An entry with no returned container gets a
            // fixed failure code, and one whose code has the top bit set gets that code. For
            // example, codes 0x00000000 and 0x80000000 yield a single AliasResult for the second
            // entry. An empty list means every write succeeded.
            return writevalues.Keys.Select(dlv => new { dlv, c = written.FirstOrDefault(w => w.Item == GetItemFromDataListValue(dlv)) })
                .Where(x => x.c == null || (x.c.StatusCode.Code & 0x80000000u) != 0)
                .Select(x => new AliasResult(x.c == null ? 0x80004005u : x.c.StatusCode.Code, x.dlv.ClientAlias, x.dlv.ServerAlias)).ToList();
        }
        /*
         * Driver Method that is used by the server to poll a collection of data from the underlying device.
         */
        struct ItemDataListContainer
        {
            public EItem Item;
            public DataListValue DLV;
            public ItemDataListContainer(EItem item, DataListValue dlv)
            {
                Item = item;
                DLV = dlv;
            }
        }
        /// <summary>
        /// Reads the listed entries synchronously from the pool. It writes the values into each
        /// entry and also returns them in an array with one slot per requested entry.
        /// </summary>
        public DataValueArraysWithAlias OnReadData(DataList list, List<DataListValue> serverAliases)
        {
            string elist = "";
            serverAliases.ForEach(d => elist = elist + d.InstanceId.ElementId + ", ");
            LogTrace.WriteMethodLog(true, "OnReadData: " + list.UpdateRate.ToString() + " - " + elist);


            var dataValues = new DataValueArraysWithAlias(0, 0, serverAliases.Count());
            List<ItemDataListContainer> itemcs = new List<ItemDataListContainer>();
            // An empty request returns the empty array without touching the pool.
            if (serverAliases.Count == 0)
                return dataValues;
            List<EItem> items = new List<EItem>();

            foreach (DataListValue dlv in serverAliases)
            {
                Console.WriteLine("Sub: " + subscriptions[list].Name + "Reading: " + dlv.InstanceId.LocalId);
                // Existence is checked by local id, but the item is then fetched by Tag. The entry
                // must therefore have been added through OnAddDataObjectsToList, which sets that
                // Tag.
                if (!ExpertDataPool.ItemExists(dlv.InstanceId.LocalId))
                    throw new ArgumentException("Item doesn't exist: " + dlv.InstanceId.ToString());
                items.Add(GetItemFromDataListValue(dlv));
            }

            var results = ExpertDataPool.ReadItems(items, false);

            //For every item, check for the item in the cache;
            //Set the return result in the DataList.
            if (results.Count() != items.Count())
            {
                Console.WriteLine("An error occurred reading an item");
            }
            else {
                // Pairs results with entries by index. This relies on ReadItems returning results
                // in the same order as the items passed to it.
                for (int j = 0; j < serverAliases.Count(); j++)
                    itemcs.Add(new ItemDataListContainer(results[j].Item, serverAliases[j]));

                int i = 0;
                foreach (var itemc in itemcs)
                {
                    // Every successful read gets the same status, built from fixed arguments. The
                    // item's own quality is not used on this path, unlike in SubscriptionChanged.
                    byte highpart = XiStatusCode.MakeStatusByte(48, 0);

                    itemc.DLV.StatusCode = (uint)XiStatusCode.MakeStatusCode(highpart, 0, 0);
                    var itemValue = itemc.Item.Properties.Value;
                    DateTime timestamp = itemc.Item.Properties.SourceTimestamp;

                    // The entry's cache and slot i of the result get the same status, timestamp
                    // and value, so a later callback and this reply agree.
                    itemc.DLV.OnDataChangeObject(itemc.DLV.StatusCode, timestamp, itemValue);
                    dataValues.SetObject(i, itemc.DLV.ServerAlias, itemc.DLV.StatusCode, timestamp, itemValue);
                    i++;
                }
            }
            LogTrace.WriteMethodLog(false, "OnReadData: " + list.UpdateRate.ToString() + " - " + elist);
            
            return dataValues;
        }
        /*
        * Driver Method to add a new DataList to the current context  
        * The xiServer Code takes the generic list passed in and converts it 
        * in to a integration ListRoot list used by the driver.
        * The driver is then to add the list to its own internal container
        * */
        public bool OnDefineList(DataList list, uint updateRate, uint bufferingRate)
        {
            lock (this)
            {
                LogTrace.WriteMethodLog(true, "OnDefineList: " + list.UpdateRate.ToString());


                string UpdateRateResolution = updateRate.ToString();
                SimulationSubscription subscription = ExpertDataPool.GetSubscription(list.ServerId, UpdateRateResolution, (int)updateRate);
                subscriptions.Add(list, subscription);

                LogTrace.WriteMethodLog(false, "OnDefineList: " + list.UpdateRate.ToString());
                return true;
            }
        }
        public ModifyListAttrsResult OnModifyListAttributes( DataList list, uint? updateRate, uint? bufferingRate, FilterSet filterSet)
        {
            //The change in update rate causes the subscription to be re-added
            lock (this)
            {
                var result = new ModifyListAttrsResult();
                //Quick escape if no change is required
                if (!updateRate.HasValue || (list.UpdateRate == updateRate)) return result;

                //Get the subscription that's currently in the dictionary for this list
                subscriptions.TryGetValue(list, out SimulationSubscription sub);

                int ur = (int)updateRate.Value;

                //Look up the subscription, maybe it exists
                var subscription = ExpertDataPool.GetSubscription(list.ServerId, updateRate.ToString(), ur);

                //Allow the callback to continue
                if (list.Enabled)
                {
                    // Removing the handler before adding it keeps it attached once, even when the
                    // subscription already served another enabled list.
                    subscription.DataChanged -= SubscriptionChanged;
                    subscription.DataChanged += SubscriptionChanged;
                }
                // The mapping is replaced before the ContainsValue check. The old subscription is
                // then dropped from the pool only when no other list still maps to it.
                subscriptions[list] = subscription;

                //Add all the items from the old subscription to the new.
                var items = sub.Items.ToList();
                if (!subscriptions.ContainsValue(sub))
                    ExpertDataPool.RemoveSubscription(sub);
                // Adds the moved items to the new subscription. Only items that were enabled are
                // enabled again, and the subscription's enabled state then follows the list's.
                ExpertDataPool.AddItems(subscription, items);
                ExpertDataPool.EnableItems(subscription, items.Where(i => i.Enabled).ToList(),true);
                ExpertDataPool.EnableSubscription(subscription, list.Enabled);

                // Reports the rate the pool's subscription actually has, which can differ from the
                // rate requested.
                result.RevisedUpdateRate = (uint)subscription.UpdateRate;
                return result;
            }
        }

        /// <summary>
        /// A null list means every list the driver holds. Removal only drops the driver's mappings
        /// and any subscription no longer used; it does not touch the lists themselves.
        /// </summary>
        public bool RemoveListsFromContext(List<ListRoot> removedLists)
        {
            string ulist = "";
            if (removedLists != null)
                removedLists.ForEach(l => ulist = ulist + ", " + l.UpdateRate.ToString());
            else
            {
                removedLists = new List<ListRoot>();
                // The keys are copied into a new list, so removing mappings later does not change
                // the collection being iterated.
                removedLists.AddRange(subscriptions.Keys.Cast<ListRoot>().ToList());
            }
            LogTrace.WriteMethodLog(true, "RemoveListsFromContext: " + ulist);

            //Unsubscribe the list so it stops getting data
            //AND
            //Remove the list.
            List<ISubscription> subs = new List<ISubscription>();
            SimulationSubscription s;
            // Collects the subscriptions of the lists being removed before their mappings are
            // deleted, because they can no longer be looked up afterwards.
            foreach (DataList list in removedLists)
            {
                if (subscriptions.TryGetValue(list, out s))
                {
                    subs.Add(s);
                }
            }
            removedLists.ForEach(l => subscriptions.Remove(l as DataList));
            // A subscription is removed from the pool once no remaining list uses it.
            foreach (SimulationSubscription rs in subs.Distinct().Cast<SimulationSubscription>())
                if (!subscriptions.ContainsValue(rs))
                    ExpertDataPool.RemoveSubscription(rs);

            LogTrace.WriteMethodLog(false, "RemoveListsFromContext: " + ulist);
            return true;
        }

        /*
         * Driver Method: Add new DataObjects to the current context
         * Part of a DataList - The Attribute List
         * */
        /// <summary>
        /// Adds DataObjects to the DataList
        /// </summary>
        /// <param name="list"></param>
        /// <param name="dataListEntries"></param>
        /// <returns></returns>
        public List<AddDataObjectResult> OnAddDataObjectsToList(DataList list, List<ValueRoot> dataListEntries)
        {
            lock (this)
            {
                try
                {
                    string dlist = "";
                    dataListEntries.ForEach(d => dlist = dlist + d.InstanceId.LocalId + ", ");
                    LogTrace.WriteMethodLog(true, "OnAddDataObjectsToList: " + dlist);
                    List<AddDataObjectResult> adoList = new List<AddDataObjectResult>();
                    List<ValueRoot> normalList = new List<ValueRoot>(dataListEntries.Count);
                    SimulationSubscription subscription = null;

                    List<EItem> itemstoadd = new List<EItem>();

                    // The subscription comes from OnDefineList. The Items.Contains check below
                    // needs it to be there.
                    subscriptions.TryGetValue(list, out subscription);
                    foreach (DataListValue dlv in dataListEntries.Cast<DataListValue>())
                    {
                        //itemsExpert are shared by different DataLists with different UpdateRates
                        EItem item = CreateItemFromDataListValue(dlv);
                        if (item == null)
                            throw new NotImplementedException("Item doesn't exist, cannot create: " + dlv.InstanceId.LocalId);

                        //If the item exists elsewhere in the DataPool, subscribed to another list, don't go any further
                        //Don't add the item twice
                        if (itemstoadd.Contains(item) || subscription.Items.Contains(item)) continue;

                        itemstoadd.Add(item);
                    }
                    bool result = ExpertDataPool.AddItems(subscription, itemstoadd);

                    //Return the status of each item to the client.
                    foreach (DataListValue dlv in dataListEntries)
                    {
                        // Finds the queued item whose Tag is this entry. Entries with no such item
                        // are left out of the reply, so the reply can be shorter than the request.
                        EItem item = itemstoadd.FirstOrDefault(e => e.Tag == dlv);
                        if (item == null) continue;
                        AddDataObjectResult ado = null;
                        // An item that is neither active nor enabled after the add counts as
                        // failed. Its error code is taken from the next queued ResourceInfo, or a
                        // fixed failure code is used when the queue is empty.
                        if (!item.Active && !item.Enabled)
                        {
                            //The value did not exist when the Add call was issued
                            ResourceInfo ri = new ResourceInfo(item.Server.UserFriendlyName, item.Server.Computer.UserFriendlyName);
                            uint resultCode = 0;
                            if (item.ResourceInfo.Count > 0)
                            {
                                // Dequeue consumes that error info, so a later add of the same
                                // item reads the next queued entry, if any.
                                ri = item.ResourceInfo.Dequeue();
                                resultCode = ri.ErrorCode;
                            }
                            else
                                resultCode = 2147500037;

                            ado = new AddDataObjectResult(
                                resultCode,
                                dlv.ClientAlias,
                                dlv.ServerAlias, //ServerAlias should remain the same, so that Item Ids can be matched on the client?
                                new TypeId(item.Properties.DataType),
                                true,
                                item.Properties.Writeable
                                );
                        }
                        else
                        {
                            // A successful add reports code 0. Both branches keep the client's and
                            // server's aliases and report the item's data type and whether it can
                            // be written.
                            ado = new AddDataObjectResult(
                                0,
                                dlv.ClientAlias,
                                dlv.ServerAlias, //ServerAlias should remain the same, so that Item Ids can be matched on the client?
                                new TypeId(item.Properties.DataType),
                                true,
                                item.Properties.Writeable
                                );
                        }
                        adoList.Add(ado);
                    }
                    LogTrace.WriteMethodLog(false, "OnAddDataObjectsToList: " + dlist);
                    return adoList;
                }
                catch (Exception ex)
                {
                    // The error is logged with its full text and then rethrown to the caller.
                    LogTrace.WriteError("OnAddDataObjectsToList: an error occurred: " + ex.ToString());
                    throw ex;
                }
            }
        }

        /*
 * Driver Method to Enable or Disable an item in a list
 * Part of a DataList - Not the same as Enabling the list
 * */
        /// <summary>
        /// Mandatory override
        /// </summary>
        /// <param name="list"></param>
        /// <param name="datavalues"></param>
        /// <param name="enableUpdating"></param>
        /// <returns></returns>
        public List<AliasResult> OnEnableListElementUpdating(DataList list, List<DataListValue> datavalues, bool enableUpdating)
        {
            lock (this)
            {
                try
                {
                    string elist = "";
                    datavalues.ForEach(d => elist = elist + d.InstanceId.LocalId + ", ");
                    LogTrace.WriteMethodLog(true, "OnEnableListElementUpdating: " + elist + " - " + enableUpdating);

                    List<EItem> items = new List<EItem>();
                    // The UpdatingEnabled flag is set entry by entry while existence is checked.
                    // An entry missing later in the batch throws after earlier flags have changed,
                    // but before the pool is called.
                    foreach (DataListValue dlv_ in datavalues)
                    {
                        //Get the item from the expert data pool, these are the items
                        //that are subscribed to the same update rate collection
                        if (!ExpertDataPool.ItemExistsbyTag(dlv_))
                            throw new ArgumentException("Item doesn't exist: " + dlv_.InstanceId.ToString());
                        dlv_.UpdatingEnabled = enableUpdating;
                        items.Add(GetItemFromDataListValue(dlv_));
                    }

                    //If the subscription to this item is being disabled
                    //We need to remove it from the cache and unsubscribe it
                    ExpertDataPool.EnableItems(subscriptions[list], items, enableUpdating);
                    LogTrace.WriteMethodLog(false, "OnEnableListElementUpdating: " + elist + " - " + enableUpdating);
                    // No per-entry errors are reported. An empty result stands for success.
                    return new List<AliasResult>();
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("OnEnableListElementUpdating: an error occurred: " + ex.ToString());
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Mandatory override
        /// </summary>
        /// <param name="list"></param>
        /// <param name="enableUpdating"></param>
        /// <returns></returns>
        public bool OnEnableListUpdating(DataList list, bool enableUpdating)
        {
            lock (this)
            {
                try
                {
                    LogTrace.WriteMethodLog(true, "OnEnableListUpdating: " + list.ServerId + list.UpdateRate.ToString() + " - " + enableUpdating);
                    subscriptions.TryGetValue(list, out SimulationSubscription subscription);
                    // A list with no subscription, or a request for the state the subscription
                    // already has, returns false and changes nothing.
                    if (subscription == null) return false;
                    if (subscription.Enabled == enableUpdating)
                        return false;

                    // A subscription that still feeds another enabled list stays enabled.
                    if (!enableUpdating && subscriptions.Keys.Cast<DataList>().Any(l => l != list && subscriptions[l] == subscription && l.Enabled))
                        return true;
                    ExpertDataPool.EnableSubscription(subscription, enableUpdating);
                    // The handler is attached only while the subscription is enabled, so disabled
                    // lists receive no change callbacks.
                    if (enableUpdating)  //if the datalist changed to true
                        subscription.DataChanged += SubscriptionChanged;
                    else
                        subscription.DataChanged -= SubscriptionChanged;

                    LogTrace.WriteMethodLog(false, "OnEnableListUpdating: " + list.UpdateRate.ToString() + " - " + enableUpdating);
                    // Reports whether the pool actually applied the requested state.
                    return subscription.Enabled == enableUpdating;
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("OnEnableListUpdating: An error occurred: " + ex.ToString());
                    throw ex;
                }

            }
        }
        /// <summary>
        /// Mandatory override
        /// </summary>
        /// <param name="list"></param>
        /// <param name="listAliasResult"></param>
        /// <param name="dataListEntries"></param>
        /// <returns></returns>
        public uint OnRemoveDataObjectsFromList(DataList list, List<AliasResult> listAliasResult, List<ValueRoot> dataListEntries)
        {
            lock (this)
            {
                string elist = "";
                dataListEntries.ForEach(d => elist = elist + d.InstanceId.LocalId + ", ");
                LogTrace.WriteMethodLog(true, "OnRemoveDataObjectsFromList: " + list.UpdateRate.ToString() + " - " + elist);

                try
                {
                    List<AliasResult> results = new List<AliasResult>();
                    SimulationSubscription subscription = null;
                    List<EItem> itemstoremove = new List<EItem>();

                    // Every entry is checked before anything is removed, so one missing entry
                    // throws before the pool is changed.
                    foreach (DataListValue dlv in dataListEntries)
                    {
                        //itemsExpert are shared by different DataLists with different UpdateRates
                        if (!ExpertDataPool.ItemExistsbyTag(dlv))
                            throw new ArgumentException("Item does not exist: " + dlv.InstanceId.ToString());
                        itemstoremove.Add(GetItemFromDataListValue(dlv));
                    }

                    // The items are removed only from this list's subscription. Another list's
                    // subscription that holds the same items keeps them.
                    subscriptions.TryGetValue(list, out subscription);
                    bool result = ExpertDataPool.RemoveItems(subscription, itemstoremove);
                }

                catch (Exception ex)
                {
                    LogTrace.WriteError("OnRemoveDataObjectsFromList: an error occurred: " + ex.ToString());
                    throw ex;
                }
                LogTrace.WriteMethodLog(false, "OnRemoveDataObjectsFromList: " + list.UpdateRate.ToString() + " - " + elist);

                // Returns 0 once the removal call has finished. listAliasResult is left as it was
                // passed in.
                return 0;
            }
        }
        /// <summary>
        /// Refreshes the system items in the list's subscription through SystemSimulationDriver.
        /// Other items are left as they are. The list must have been defined so that a subscription
        /// is found.
        /// </summary>
        public uint OnTouchList(DataList list)
        {
            SimulationSubscription subscription;
            subscriptions.TryGetValue(list, out subscription);
            foreach (EItem item in subscription.Items)
            {
                if (SystemSimulationDriver.IsSystemItem(item))
                    SystemSimulationDriver.Refresh(item);
            }
            return 0;
        }

        public bool OnAsyncReadData(DataList list, List<DataListValue> serverAliases)
        {
            List<string> itemstoread = new List<string>();   
            serverAliases.ForEach(s => itemstoread.Add(s.InstanceId.LocalId));

            List<SimulationSubscription> subs = new List<SimulationSubscription>();
            throw new NotImplementedException("OnAsyncReadData not implemented");
        }

        /// <summary>
        /// Disconnects every subscription the driver holds through the pool. The
        /// list-to-subscription mappings stay in the dictionary.
        /// </summary>
        public void OnReleaseResources()
        {
            LogTrace.WriteMethodLog(true, "ExpertDriver.OnReleaseResources()");
            List<ISubscription> subs = new List<ISubscription>();
            foreach (var kvp in subscriptions)
                subs.Add(kvp.Value);
            ServerRemoveSubscriptions(subscriptions.Values.Cast<ISubscription>().ToList());
            LogTrace.WriteMethodLog(false, "ExpertDriver.OnReleaseResources()");
        }
        public List<AlarmSummary> OnGetAlarmSummary(InstanceId eventSourceId)
        {
            throw new NotImplementedException();
        }
        public void OnClientKeepAlive()
        {
        }
        /// <summary>
        /// Reports a fixed Operational status with the current local time in a single-element list.
        /// The pool's state is not consulted.
        /// </summary>
        public List<ServerStatus> OnStatus()
        {
            ServerStatus ServerStatus = new ServerStatus();
            ServerStatus.CurrentTime = System.DateTime.Now;
            ServerStatus.Info = "Operational";
            ServerStatus.ServerName = "OPC Expert Server";
            ServerStatus.ServerState = ServerState.Operational;
            ServerStatus.ServerType = 2;
            return new List<ServerStatus>() { ServerStatus };
        }
        public List<RequestedString> OnLookupResultCodes(List<uint> resultCodes)
        {
            throw new NotImplementedException();
        }
        public List<ObjectAttributes> OnFindObjects(FindCriteria findCriteria, uint numberToReturn)
        {
            List<ObjectAttributes> objectAttributesList = new List<ObjectAttributes>();

            // The null-conditional operators let this log line run before the null check below.
            LogTrace.WriteMethodLog(true, "Onfindobjects: " + findCriteria?.StartingPath?.ToString());

            // A null criteria is treated as a continuation browse request, which throws
            // NotImplementedException.
            if (findCriteria == null)
            {
                Trace.WriteLine("Client requested a continuation browse");
                throw new NotImplementedException("OPC Expert Xi Server does not currently support a continuation browse.  Please specify a starting path.");
            }
            else if (findCriteria.StartingPath.Elements.Count == 1) //if this is an array root equivalent
            {
                //find all branches of this driver
                List<Resources.Resource> results = ExpertDataPool.Browse();
                objectAttributesList.AddRange(GetAttributesFromResources(results));
            }
            else
            {
                objectAttributesList.AddRange(Browse(findCriteria.StartingPath));
            }

            LogTrace.WriteMethodLog(false, "Onfindobjects: " + findCriteria.StartingPath?.ToString());
            return objectAttributesList;
        }
        public List<Xi.Contracts.Data.TypeAttributes> OnFindTypes(FindCriteria findCriteria, uint numberToReturn)
        {
            throw new NotImplementedException();
        }

        public StandardMib OnGetStandardMib()
        {
            throw new NotImplementedException();
        }

        public DataValueArrays OnGetVendorMib(List<InstanceId> vendorMibInstanceIds)
        {
            throw new NotImplementedException();
        }
        public void OnValidateOpenEndpointSecurity(EndpointEntry<ListRoot> endpointEntry)
        {
            throw new NotImplementedException();
        }
    }
}
