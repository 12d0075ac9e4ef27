/*
 * Resolves REST item identifiers into OPC UA servers, items and branches, reads values, properties
 * and history from those servers, and shapes the results into JSON-ready objects. Identifier
 * parsing caches its results per computer, and servers and computers are created once and reused
 * from shared dictionaries. Requests group items by their server, connect on demand and call that
 * server once per group. A subscription timestamp map records which items a client has already
 * received. Server property-change events copy fresh properties back into the cached REST and
 * server items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PlugIn;
using Opc.Ua;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Timers;
using Owin;
using System.ComponentModel;
using System.Diagnostics;
using Opc.Ua.Security.Certificates;
using System.Web.Http;
using System.Web.Http.Controllers;
using Resources;
using Resources.Extensions;
using CommonInterfaces;
using System.Xml.Serialization;
using System.Net.Security;
using System.Xml.Schema;
using Licensing;
using QRCoder;
using System.Drawing;
using System.Web.Http.Dispatcher;
using Newtonsoft.Json;
using HistoryReadDetails = Opc.Ua.HistoryReadDetails;


namespace OPC_Expert_Rest_API_Plugin_Server
{
    public partial class RestDevice : IDevice, IXmlSerializable
    {
        /// <summary>
        /// Picks the items whose subscription identifier has no entry in
        /// EItemSubscriptionTimestamps, keyed by BrowsePath. If two items share a BrowsePath, the
        /// later one wins. Timestamps are added by GetEItemUpdate and GetEItemProperties, so items
        /// returned by those no longer count as unsubscribed.
        /// </summary>
        private Dictionary<string, EItem> GetUnsubscribedItems(List<EItem> items)
        {
            Dictionary<string, EItem> unsubscribe_collection = new Dictionary<string, EItem>();

            foreach (EItem item in items)
            {
                if (UnsubscribedItem(item))
                {
                    unsubscribe_collection[item.BrowsePath] = item;
                }
            }

            return unsubscribe_collection;
        }

        /// <summary>
        /// Same filter as the list overload, for a loose set of items.
        /// </summary>
        private Dictionary<string, EItem> GetUnsubscribedItems(params EItem[] items)
        {
            Dictionary<string, EItem> unsubscribe_collection = new Dictionary<string, EItem>();

            foreach (EItem item in items)
            {
                if (UnsubscribedItem(item))
                {
                    unsubscribe_collection[item.BrowsePath] = item;
                }
            }

            return unsubscribe_collection;
        }

        private bool UnsubscribedItem(EItem item)
        {
            return !EItemSubscriptionTimestamps.ContainsKey(item.GetSubscriptionIdentifier());
        }

        /// <summary>
        /// Splits a raw id into computer, server and item path, and caches the split per computer.
        /// The cache key is the computer plus the raw id, so a later call with the same id returns
        /// the first result even if a different server is passed. Returns false only for a new id
        /// that has no separator, no server and no diagnostics marker; otherwise true, with the out
        /// values coming from the cache.
        /// </summary>
        private bool ReferenceCheckItemIdentifier(string computer, string server, String id, String separator, out string ecomputer, out string eserver, out String item_id)
        {
            ecomputer = computer;
            eserver = server;

            item_id = id;

            bool hit = false;

            // The three caches are created together, so later lookups on any of them can index by
            // computer safely.
            if (!ItemIdentifiers.ContainsKey(computer))
            {
                ItemIdentifiers[computer] = new Dictionary<string, string>();
                ServerIdentifiers[computer] = new Dictionary<string, string>();
                ComputerIdentifiers[computer] = new Dictionary<string, string>();
            }

            if (!ItemIdentifiers[computer].ContainsKey(id))
            {
                // At most three chunks are produced. With separator "|", "PC1|srv|a|b" gives
                // "PC1", "srv" and "a|b".
                String[] tokens = id.Split(new string[] { separator }, 3, StringSplitOptions.None);
                int current_index = 0;

                // The server is not known and the id has no separator. Only diagnostics ids are
                // accepted here.
                if (String.IsNullOrEmpty(eserver) && tokens.Length < 2)
                {
                    hit = id.ToLower().Contains("._expertdiagnostics");

                    if (!hit)
                    {
                        return false;
                    }

                    // The split is case-insensitive. Chunk 0, the text before the marker, becomes
                    // the server, and the whole id becomes the path. For example,
                    // "srvX._ExpertDiagnostics.Y" gives server "srvX" and the full string as the
                    // path.
                    tokens = Regex.Split(id, Regex.Escape("._expertdiagnostics"), RegexOptions.IgnoreCase);

                    tokens[1] = id;    // add the whole string back into the 'id' collection
                }
                else if (tokens.Length < 2)
                {
                    // With a server given, an id without a separator is the path on that server.
                    tokens = new string[] { eserver, id };
                }
                else if (tokens.Length > 2)    // In case the id has a separator contained in it, more than 2 chunks will form.  The next if check tries to decipher whether this is a valid opc expert id or not. 
                {
                    // The chunks are treated as server plus a path that itself contains the
                    // separator in two cases: when chunk 1 is a node id, or when a remote
                    // computer's id starts with a different opc.tcp URL. For example,
                    // "srv|ns=2;s=A|B" gives server "srv" and path "ns=2;s=A|B". Otherwise, chunk
                    // 0 is taken as the computer.
                    if ((IsRemote(computer) && tokens[0] != computer && tokens[0].Contains("opc.tcp://")) || tokens[1].StartsWith("ns="))
                    {
                        tokens[1] = string.Join(separator, tokens[1], tokens[2]);
                    }
                    else
                    {
                        // current_index moves past the computer chunk, so the server and path come
                        // from chunks 1 and 2.
                        ecomputer = tokens[current_index++];
                    }

                }

                // With one chunk (the server was given), the caller's server is kept and chunk 0
                // is the path.
                eserver = tokens.Length > 1 ? tokens[current_index++] : eserver;

                String path = tokens[current_index];

                if (eserver.ToLower().StartsWith("opc.tcp://") && Interfaces.IsExpertURL(eserver))
                {
                    // Expert server paths that are not already node ids become string node ids in
                    // namespace 2, where the plug-in host keeps its items: path "Tag1" gives
                    // "ns=2;s=Tag1". Diagnostics ids (hit) are left as they are.
                    if (!hit && !path.StartsWith("ns=2;s="))
                    {
                        path = "ns=2;s=" + path;
                    }
                }

                item_id = path;

                // The result, server and computer are cached per computer for the item id.
                ItemIdentifiers[computer][id] = item_id;

                ServerIdentifiers[computer][id] = eserver;

                ComputerIdentifiers[computer][id] = ecomputer;
            }

            // These three lookups also serve ids cached by earlier calls, when the parsing block
            // above was skipped.
            if (ItemIdentifiers[computer].ContainsKey(id))
            {
                item_id = ItemIdentifiers[computer][id];
            }

            if (ServerIdentifiers[computer].ContainsKey(id))
            {
                eserver = ServerIdentifiers[computer][id];
            }

            if (ComputerIdentifiers[computer].ContainsKey(id))
            {
                ecomputer = ComputerIdentifiers[computer][id];
            }

            return true;
        }

        /// <summary>
        /// Collects items from each named branch into the caller's dictionary and returns that same
        /// dictionary. Branches are created once and kept in BranchLookUp, even when creation
        /// yields null; a null entry is skipped on every later call. A branch is browsed only when
        /// it has no items yet. Keys already in the dictionary keep their first value.
        /// </summary>
        private Dictionary<String, EItem> GetEItemsFromBranches(String computer, String server, List<String> branches, Dictionary<String, EItem> items)
        {
            foreach (String branch in branches)
            {
                if (!BranchLookUp.ContainsKey(branch))
                {
                    BranchLookUp[branch] = CreateReferenceBranch(computer, server, branch);
                }

                if (BranchLookUp.TryGetValue(branch, out EBranch ref_branch) && ref_branch != null)
                {
                    if (!ref_branch.HasItems)
                    {
                        ref_branch.Browse();
                    }

                    foreach (KeyValuePair<String, EItem> item in ref_branch.Items)
                    {
                        if (!items.ContainsKey(item.Key))
                        {
                            items[item.Key] = item.Value;
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Looks up identifiers first, then paths. A path whose text is already a key from the
        /// identifier pass is skipped. Only identifier hits are registered as RestItem children,
        /// under their BrowsePath, and only once.
        /// </summary>
        private Dictionary<String, EItem> GetEItems(List<string> identifiers, List<string> paths, string computer, String separator, String server = null)
        {
            Dictionary<String, EItem> items = new Dictionary<String, EItem>();

            foreach (String identifier in identifiers)
            {
                if (GetEItemByIdentifier(identifier, computer, server, separator, out var item))
                {
                    items[identifier] = item;

                    if (!ChildrenHierarchy.ContainsKey(item.BrowsePath))
                    {
                        ChildrenHierarchy[item.BrowsePath] = new RestItem(this, item, item.BrowsePath, item.UserFriendlyName);
                    }
                }
            }

            foreach (String path in paths)
            {
                if (items.ContainsKey(path))
                {
                    continue;
                }

                if (GetEItemByPath(computer, path, separator, out EItem item))
                {
                    items[path] = item;
                }
            }

            return items;
        }

        /// <summary>
        /// Groups items by their owning server and fetches properties once per server. It returns
        /// the same dictionary it was given.
        /// </summary>
        private Dictionary<string, EItem> GetItemPropertiesFromServer(Dictionary<string, EItem> items, bool values)
        {
            foreach (IGrouping<EServer, KeyValuePair<String, EItem>> group in items.GroupBy(i => i.Value.Server))
            {
                List<EItem> removed_item_properties = group.ConcreteSelectValuesToList();

                GetItemPropertiesFromServer(group.Key, removed_item_properties, values);
            }

            return items;
        }

        /// <summary>
        /// Connects first if needed. A failed fetch is only logged, and the same list is returned
        /// either way.
        /// </summary>
        private List<EItem> GetItemPropertiesFromServer(EServer server, List<EItem> items, bool values)
        {
            if (!server.Connected)
            {
                server.Connect();
            }

            Utilities.WriteLog($"Attempting to grab item properties for {items.Count} item(s) from {server.Url}");

            if (server.GetItemProperties(items, values))
            {
                Utilities.WriteLog($"Successfully grabbed item properties for {items.Count} item(s) from {server.Url}");
            }
            else
                Utilities.WriteLog($"Did not successfully grabb item properties for {items.Count} item(s) from {server.Url}");

            return items;
        }

        /// <summary>
        /// Builds one value/quality/timestamp entry per item, with its ID set to the caller's key.
        /// It stamps the item's subscription time, which removes the item from the
        /// GetUnsubscribedItems results.
        /// </summary>
        private object GetEItemUpdate(Dictionary<string, EItem> items)
        {
            List<Object> eitem_update = new List<Object>();

            foreach (KeyValuePair<String, EItem> kvp in items)
            {
                JItemVQT item_update = new JItemVQT(kvp.Value);

                item_update.ID = kvp.Key;

                eitem_update.Add(item_update);

                EItemSubscriptionTimestamps[kvp.Value.GetSubscriptionIdentifier()] = DateTime.Now;
            }

            return eitem_update;
        }

        /// <summary>
        /// The ID is replaced with the caller's identifier, so the response echoes what was asked
        /// for rather than the parsed item's own ID.
        /// </summary>
        private JItem GetEItemProperties(EItem item, String identifier)
        {
            JItem eitem = JItem.Parse(item);

            if (eitem.ID != identifier)
            {
                eitem.ID = identifier;
            }

            EItemSubscriptionTimestamps[item.GetSubscriptionIdentifier()] = DateTime.Now;

            return eitem;
        }

        /// <summary>
        /// In value-only mode, entries keep the ID built from the item, and no subscription
        /// timestamps are recorded. In full mode, each entry goes through GetEItemProperties, which
        /// sets the ID and stamps the timestamp.
        /// </summary>
        private object GetEItemsProperties(String computer, Dictionary<String, EItem> items, bool value_only = false)
        {
            if (value_only)
            {
                List<JItemVQT> eitem_collection = new List<JItemVQT>();

                foreach (KeyValuePair<String, EItem> kvp in items)
                {
                    eitem_collection.Add(new JItemVQT(kvp.Value));
                }

                return eitem_collection;
            }

            List<Object> collection = new List<Object>();

            foreach (KeyValuePair<String, EItem> kvp in items)
            {
                collection.Add(GetEItemProperties(kvp.Value, kvp.Key));
            }

            return collection;
        }

        /// <summary>
        /// Writes the request parameters to the important-info log. Details types other than
        /// processed and raw/modified get only the header and item lines.
        /// </summary>
        private void LogHistoryReadDetails(Dictionary<String, EItem> items, HistoryReadDetails details)
        {
            if (details == null)
            {
                return;
            }

            Utilities.WriteImportantInfo(details.GetType().Name + " parameters:");

            foreach (KeyValuePair<String, EItem> item in items)
            {
                Utilities.WriteImportantInfo("HistoryRead on item: \"" + item.Key + "\"");
            }

            if (details is ReadProcessedDetails progress_view)
            {
                Utilities.WriteImportantInfo(string.Format("{0}: {1}", "StartTime", progress_view.StartTime));
                Utilities.WriteImportantInfo(string.Format("{0}: {1}", "EndTime", progress_view.EndTime));
                Utilities.WriteImportantInfo(string.Format("{0}: {1}", "ProcessingInterval", progress_view.ProcessingInterval));
                Utilities.WriteImportantInfo(string.Format("{0}: {1}", "UseServerCapabilitiesDefaults", progress_view.AggregateConfiguration.UseServerCapabilitiesDefaults));
                Utilities.WriteImportantInfo(string.Format("{0}: {1}", "UseSlopedExtrapolation", progress_view.AggregateConfiguration.UseSlopedExtrapolation));

                foreach (NodeId id in progress_view.AggregateType)
                {
                    Utilities.WriteImportantInfo(string.Format("{0}: {1}", "AggregateType", id.Identifier));
                }
            }
            else if (details is ReadRawModifiedDetails raw_modified_details)
            {
                Utilities.WriteImportantInfo(string.Format("{0}: {1}", "StartTime", raw_modified_details.StartTime));
                Utilities.WriteImportantInfo(string.Format("{0}: {1}", "EndTime", raw_modified_details.EndTime));
                Utilities.WriteImportantInfo(string.Format("{0}: {1}", "ReturnBounds", raw_modified_details.ReturnBounds));
                Utilities.WriteImportantInfo(string.Format("{0}: {1}", "IsReadModified", raw_modified_details.IsReadModified));
                Utilities.WriteImportantInfo(string.Format("{0} (max): {1}", "NumValuesPerNode", raw_modified_details.NumValuesPerNode));
            }
        }

        /// <summary>
        /// Sends one history read per server. Groups whose server is not a UAServer are skipped,
        /// and a null response adds nothing. Properties are fetched without values before the read.
        /// The results from all servers are returned in one flat list, in group order.
        /// </summary>
        private List<JHistoricalValues> HistoryReadRequest(Dictionary<String, EItem> items, HistoryReadDetails details)
        {
            List<JHistoricalValues> history_read_results = new List<JHistoricalValues>();

            foreach (IGrouping<EServer, KeyValuePair<String, EItem>> group in items.GroupBy(item => item.Value.Server))
            {

                if (group.Key is UAServer server)
                {
                    if (!server.Connected)
                    {
                        server.Connect();
                    }

                    List<EItem> eitems = group.ConcreteSelectValuesToList();

                    server.GetItemProperties(eitems, false);

                    var history_reads_response = server.HistoryRead(eitems, details, null);

                    if (history_reads_response != null)
                    {
                        foreach (HistoricalValues history_read in history_reads_response)
                        {
                            history_read_results.Add(new JHistoricalValues(history_read));
                        }
                    }
                }
            }

            return history_read_results;
        }

        /// <summary>
        /// Times are converted to UTC. The processing interval comes from GetMaxInterval over the
        /// UTC range and max. The aggregate number becomes a numeric NodeId in the default
        /// namespace.
        /// </summary>
        private ReadProcessedDetails CreateReadProcessedDetails(DateTime start, DateTime? end, DateTime? at, int max, uint aggregate, bool slope_extrapolation)
        {
            ReadProcessedDetails details = new ReadProcessedDetails();

            details.StartTime = start.ToUniversalTime();

            details.EndTime = end.Value.ToUniversalTime();

            details.ProcessingInterval = (double)GetMaxInterval(details.StartTime, details.EndTime, max);

            details.AggregateConfiguration.UseServerCapabilitiesDefaults = true;

            details.AggregateConfiguration.UseSlopedExtrapolation = slope_extrapolation;

            NodeId id = new NodeId(aggregate);

            details.AggregateType.Add(id);

            return details;
        }

        /// <summary>
        /// Raw, unmodified history is requested. NumValuesPerNode is set to max only when values
        /// are limited; otherwise it keeps its default.
        /// </summary>
        private ReadRawModifiedDetails CreateReadRawDetails(DateTime start, DateTime? end, DateTime? at, int max, bool return_bounds, bool unlimited_values)
        {
            ReadRawModifiedDetails details = new ReadRawModifiedDetails();

            details.StartTime = start.ToUniversalTime();

            details.EndTime = end.Value.ToUniversalTime();

            details.ReturnBounds = return_bounds;
            
            details.IsReadModified = false;

            if (!unlimited_values)
            {
                details.NumValuesPerNode = (uint)max;
            }

            return details;
        }

        /// <summary>
        /// Selects between the processed and raw builds with the same settings as
        /// CreateReadProcessedDetails and CreateReadRawDetails. use_slope_interpolation sets
        /// UseSlopedExtrapolation.
        /// </summary>
        private HistoryReadDetails CreateHistoryReadDetails(DateTime start, DateTime? end, DateTime? at, bool processed, int max, uint aggregate, bool unlimited_values, long span, bool return_bounds, bool use_slope_interpolation)
        {
            HistoryReadDetails hr_details;

            if (processed)
            {
                ReadProcessedDetails progress_view = new ReadProcessedDetails();

                progress_view.StartTime = start.ToUniversalTime();

                progress_view.EndTime = end.Value.ToUniversalTime();

                progress_view.ProcessingInterval = (double)GetMaxInterval(progress_view.StartTime, progress_view.EndTime, max);

                progress_view.AggregateConfiguration.UseServerCapabilitiesDefaults = true;

                progress_view.AggregateConfiguration.UseSlopedExtrapolation = use_slope_interpolation;

                NodeId id = new NodeId(aggregate);

                progress_view.AggregateType.Add(id);

                hr_details = progress_view;
            }
            else
            {
                ReadRawModifiedDetails raw_details = new ReadRawModifiedDetails();
                raw_details.StartTime = start.ToUniversalTime();

                raw_details.EndTime = end.Value.ToUniversalTime();

                raw_details.ReturnBounds = return_bounds;

                raw_details.IsReadModified = false;

                if (!unlimited_values)
                    raw_details.NumValuesPerNode = (uint)max;

                hr_details = raw_details;
            }

            return hr_details;
        }

        /// <summary>
        /// When a local request names a path that starts with an opc.tcp URL whose host is remote,
        /// the host and separator are prefixed to the path. This gives the path the computer-first
        /// form that ReferenceCheckItemIdentifier splits into three chunks. If the first chunk
        /// fails to parse as an absolute URI, the error is logged and the path is returned
        /// unchanged.
        /// </summary>
        private String RemoteMimicIdentifierCheck(String computer, String item_path, String separator)
        {
            if (IsLocal(computer) && item_path.StartsWith("opc.tcp://"))
            {
                try
                {
                    String[] pieces = item_path.Split(new string[] { separator }, StringSplitOptions.None);

                    String url = pieces[0];

                    String remote_host = new System.Uri(url, UriKind.Absolute).Host;

                    if (IsRemote(remote_host))
                    {
                        return remote_host + separator + item_path;
                    }
                }
                catch (Exception e)
                {
                    Utilities.WriteLog(e);
                }
            }

            return item_path;
        }

        private static UriBuilder DataPoolDiscoveryURI(string computer_name)
        {
            return new UriBuilder("opc.tcp", computer_name, 57888, "opcexpert");
        }

        private static UriBuilder ArchiveServerDiscoveryURI(string computer_name)
        {
            return new UriBuilder("opc.tcp", computer_name, 57890, "opcexpertarchiveserver");
        }

        /// <summary>
        /// Creates an EComputer once per name and keeps returning it. It is added back to
        /// ResourcesList if it has been removed from there.
        /// </summary>
        private EComputer ReferenceCheckComputer(String computer)
        {
            if (!ComputerCollection.ContainsKey(computer))
            {
                EComputer ecomputer = new EComputer(null, computer);

                ResourcesList.Add(ecomputer);

                ComputerCollection[computer] = ecomputer;

                // The local computer is also reachable under "localhost", unless that key is
                // already taken.
                if (IsLocal(computer) && !ComputerCollection.ContainsKey("localhost"))
                {
                    ComputerCollection["localhost"] = ecomputer;
                }
            }

            if (!ResourcesList.Contains(ComputerCollection[computer]))
            {
                ResourcesList.Add(ComputerCollection[computer]);
            }

            return ComputerCollection[computer];
        }

        private UAServer ReferenceCheckUAServer(String computer, String server)
        {
            EComputer ecomputer = ReferenceCheckComputer(computer);

            return ReferenceCheckUAServer(ecomputer, server);
        }

        /// <summary>
        /// Server keys are lowercased, so URLs differing only in case share one UAServer.
        /// </summary>
        private UAServer ReferenceCheckUAServer(EComputer computer, String server)
        {
            server = server.ToLower();

            if (!UAServersCollection.ContainsKey(server))
            {
                ApplicationDescription description = new ApplicationDescription()
                {
                    DiscoveryUrls = new StringCollection(),

                    ApplicationName = new LocalizedText(server)
                };

                description.DiscoveryUrls.Add(server);

                var ua_server = new UAServer(computer, description);
                ua_server.ServerSleepRate = 5000;

                // A datapool URL maps to the shared LocalDatapoolServer, and the freshly built
                // instance is dropped without an event handler.
                if (ua_server.IsDatapool())
                {
                    ua_server = LocalDatapoolServer;
                }
                else
                {
                    // Removing the handler before adding it keeps exactly one subscription on this
                    // instance.
                    ua_server.PropertyChanged -= OnPropertyChanged;
                    ua_server.PropertyChanged += OnPropertyChanged;
                }

                UAServersCollection[server] = ua_server;
            }

            UAServer uaserver = UAServersCollection[server];

            // Every returned server has an item container in AllExpertServers, which
            // OnPropertyChanged looks up.
            if (!AllExpertServers.ContainsKey(uaserver))
            {
                AllExpertServers[uaserver] = new Dictionary<string, EItem>();
            }

            return uaserver;
        }

        /// <summary>
        /// Handles only "SubscriptionUpdate" events whose sender is a list of items. Each item's
        /// new properties are copied into the matching RestItem, and into either the
        /// AllExpertServerItems entry or the per-server container. An exception is logged and ends
        /// processing of the rest of that batch.
        /// </summary>
        private void OnPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "SubscriptionUpdate":
                        if (sender is List<EItem> items)
                        {
                            foreach (EItem item in items)
                            {
                                string item_path = item.BrowsePath;

                                // This check is case-sensitive, unlike the diagnostics test in
                                // ReferenceCheckItemIdentifier.
                                if (item_path.Contains("_expertdiagnostics")) continue;


                                Console.WriteLine("Received update for " + item_path);
                                // replace the original properties with these properties
                                if (ChildrenHierarchy.TryGetValue(item_path, out var child) && child is RestItem rest_item)
                                {
                                    rest_item.SetProperties(item.Properties);
                                }

                                if (AllExpertServerItems.TryGetValue(item_path, out var ref_item))
                                {
                                    ref_item.SetProperties(item.Properties);
                                }
                                else
                                {
                                    if (item.Server is UAServer server && AllExpertServers.TryGetValue(server, out var item_container))
                                    {
                                        if (item_container.TryGetValue(item_path, out var ref_item2))
                                        {
                                            ref_item2.SetProperties(item.Properties);
                                        }
                                    }
                                }
                            }
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }

        #region Containers

        private Dictionary<String, EItem> ReferenceCheckComputerItemsCollection(EComputer computer)
        {
            // A null computer, an empty BrowsePath or a local computer all map to the local
            // machine's collection.
            return ReferenceCheckComputerItemsCollection(string.IsNullOrEmpty(computer?.BrowsePath) || computer.IsLocal ? LocalMachineName : computer.BrowsePath);
        }

        private Dictionary<String, EItem> ReferenceCheckComputerItemsCollection(String computer)
        {
            // Both "localhost" and the " (This Computer)" display suffix normalize to the same
            // key, so one machine gets one collection.
            if (computer == "localhost")
            {
                computer = LocalMachineName;
            }
            else if (computer.Contains(" (This Computer)"))
            {
                computer = computer.Replace(" (This Computer)", string.Empty);
            }

            if (!ItemCollection.ContainsKey(computer))
            {
                // The lock covers only the assignment, not the ContainsKey check before it.
                lock (computer_collection_lock)
                {
                    ItemCollection[computer] = new Dictionary<string, EItem>();
                }
            }

            return ItemCollection[computer];
        }

        /// <summary>
        /// Returns all descendants, with a parent's direct children first and then each branch's
        /// subtree in turn. For example, A with children B (a branch) and C, where B has D, gives
        /// B, C, D.
        /// </summary>
        private List<Resource> DeepBrowse(Resource parent)
        {
            List<Resource> resource_collection = new List<Resource>();

            var children = parent.Browse();

            resource_collection.AddRange(children);

            foreach (Resource resource in children)
            {
                if (resource is EBranch branch)
                {
                    var sub_resource_collection = DeepBrowse(branch);

                    resource_collection.AddRange(sub_resource_collection);
                }

            }

            return resource_collection;
        }

        private List<JResource> CreateBrowseResourceCollection(List<Resource> resources, bool deep, int max_count)
        {
            return Utilities.CreateResourceContainer(resources, deep, max_count);
        }

        /// <summary>
        /// Reads values once per server. The lock on the server object covers only the connect
        /// step. An exception is logged and skips the remaining server groups. The same dictionary
        /// is returned.
        /// </summary>
        private Dictionary<String, EItem> ReadItems(Dictionary<String, EItem> items)
        {
            try
            {
                Utilities.WriteLog($"Polling {items.Count} item(s)");

                foreach (IGrouping<EServer, KeyValuePair<String, EItem>> group in items.GroupBy(i => i.Value.Server))
                {
                    lock (group.Key) if (!group.Key.Connected) group.Key.Connect();

                    List<EItem> server_items = group.ConcreteSelectValuesToList();

                    Utilities.WriteLog($"Attempting to read {server_items.Count} item(s) from {group.Key.BrowsePath}");

                    group.Key.ReadItems(server_items);

                    Utilities.WriteLog($"Finished reading {server_items.Count} item(s) from {group.Key.BrowsePath}");
                }

                Utilities.WriteLog($"Finished polling {items.Count} item(s)");
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return items;
        }

        /// <summary>
        /// Fetches properties including values. Unlike ReadItems, the connect step here is not
        /// locked.
        /// </summary>
        private Dictionary<String, EItem> GetItemProperties(Dictionary<String, EItem> items)
        {
            try
            {
                foreach (IGrouping<EServer, KeyValuePair<String, EItem>> group in items.GroupBy(i => i.Value.Server))
                {
                    if (!group.Key.Connected) group.Key.Connect();

                    List<EItem> selected_items = group.ConcreteSelectValuesToList();

                    Utilities.WriteLog($"Attempting to get item properties for {selected_items.Count} item(s) from {group.Key.BrowsePath}");

                    group.Key.GetItemProperties(selected_items, true);

                    Utilities.WriteLog($"Finished getting item properties for {selected_items.Count} item(s) from {group.Key.BrowsePath}");
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return items;
        }

        #endregion

        #region Service Interface

        #region Expert

        /// <summary>
        /// After authentication succeeds, it returns a fixed message string regardless of method or
        /// args.
        /// </summary>
        public object ExpertRequest(HttpRequestContext context, string method, List<string> args)
        {
            if (!HandleHttpRequestContext(context, out string username))
            {
                return AutheticationFailed;
            }


            return "This has not been implimented yet";
        }

        #endregion

        #region QR Control

        /// <summary>
        /// Renders text as a QR bitmap, with pixels per module and the given error-correction level
        /// and version, and returns the image as a byte array. On failure, it returns the exception
        /// in API debug mode and null otherwise.
        /// </summary>
        public Object QrRequest(HttpRequestContext context, String text, QRCodeGenerator.ECCLevel level, int pixels, int version)
        {
            if (!HandleHttpRequestContext(context, out string username))
            {
                return AutheticationFailed;
            }

            try
            {
                QRCodeGenerator qrGenerator = new QRCodeGenerator();
                QRCodeData qrCodeData = qrGenerator.CreateQrCode(text, level, false, false, QRCodeGenerator.EciMode.Default, version);
                QRCode qrCode = new QRCode(qrCodeData);
                Bitmap qrCodeImage = qrCode.GetGraphic(pixels);

                var converter = new ImageConverter();
                return converter.ConvertTo(qrCodeImage, typeof(byte[]));
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);

                if (APIDebugMode)
                {
                    return ex;
                }
            }

            return null;
        }

        #endregion

        #region Archive Control

        /// <summary>
        /// Returns null once authentication succeeds.
        /// </summary>
        public Object ArchiveBrowse(HttpRequestContext context, String path, bool deep, String separator, String browse_type)
        {
            if (!HandleHttpRequestContext(context, out string username))
            {
                return AutheticationFailed;
            }

            return null;
        }

        /// <summary>
        /// Looks identifiers up only among the RestItem children. An entry is added only in
        /// values-only mode, holding the item's current Value. Unknown identifiers are left out.
        /// Authentication happens inside the try block, so its exceptions follow the same
        /// debug-mode rule.
        /// </summary>
        public Object ArchiveRead(HttpRequestContext context, List<String> identifiers, bool values_only = false)
        {
            try
            {
                if (!HandleHttpRequestContext(context, out string username))
                {
                    return AutheticationFailed;
                }

                Dictionary<String, Object> results = new Dictionary<string, object>();

                foreach (String identifier in identifiers)
                {
                    // do a look up on the local hierarchy on nodeid first
                    RestItem ri = null;

                    if (ChildrenHierarchy.TryGetValue(identifier, out var child) && child is RestItem rest_item)
                    {
                        ri = rest_item;
                    }

                    if (ri != null)
                    {
                        if (values_only)
                        {
                            results[identifier] = ri.Properties.Value;
                        }
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);

                if (APIDebugMode)
                {
                    return ex;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true once authentication succeeds, without reading the collection.
        /// </summary>
        public Object ArchiveWrite(HttpRequestContext context, List<Dictionary<String, Object>> collection)
        {
            if (!HandleHttpRequestContext(context, out string username))
            {
                return AutheticationFailed;
            }

            return true;
        }

        public string GetArchiveLoggerPath()
        {
            // The current directory is used only when no ServiceDirectory setting exists and a
            // debugger is attached. In every other case, the ServiceDirectory setting is used.
            string logger_path = !(ConfigurationSettings.ContainsKey("ServiceDirectory") || !Debugger.IsAttached) ? Directory.GetCurrentDirectory() : (String)ConfigurationSettings["ServiceDirectory"];

            logger_path = Path.Combine(logger_path, "Archive");

            // The Archive folder is created on first use, so callers can write into the returned
            // path directly.
            if (!Directory.Exists(logger_path))
            {
                Directory.CreateDirectory(logger_path);
            }

            return logger_path;
        }
        #endregion

        #endregion
    }
}
