/*
 * Builds a resource tree of network, computer, server, branches and item from spreadsheet rows
 * (ExcelItemSetup) and CSV bridge rows (CsvBridgeFile). Every node it finds or creates is
 * registered in the caller's foundresources dictionary, so later rows that name the same computer,
 * server, branch or item reuse the existing node instead of building a new one. Computers are
 * keyed by lowercased name, branches and items by BrowsePath. Servers are keyed by ProgID on the
 * spreadsheet paths and by their lowercased BrowsePath on the CSV path. CreateServer turns a CSV
 * record into a concrete server type from its ProgID, identifier URL and type columns. All rows of
 * one import must share the same dictionary and ENetwork for this reuse to work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resources.Extensions;

namespace Resources.InterProcess
{
    public partial class Excelxml
    {
        /// <summary>
        /// Builds or reuses the source-side item for one spreadsheet row and returns it. Returns
        /// null when the row has no SourceItemID or when CreateServerOld yields no server. Missing
        /// columns are filled into set.ItemColumns in place as it goes (ProgID, server type, item
        /// location, item name), so later steps and callers see the derived values. New computers
        /// are also appended to entireNetwork.Computers.
        /// </summary>
        private static EItem CreateItem(ExcelItemSetup set, ref Dictionary<String, Resource> foundresources, ENetwork entireNetwork)
        {
            string sComputer = "";
            string sProgID = "";
            string sServerName = "";
            string sGUID = "";
            if(set.ItemColumns.ContainsKey(ExcelColumns.Column.SourceItemID) == false) return null;
            // A row of the save columns names its server by its identifier, which gives the ProgID.
            if(!set.ItemColumns.ContainsKey(ExcelColumns.Column.SourceProgID) && set.ItemColumns.TryGetValue(ExcelColumns.Column.SourceServerIdentifier, out string identifier))
                set.ItemColumns[ExcelColumns.Column.SourceProgID] = GetProgIDFromUrl(identifier);
            // The server type is inferred only when it is absent. A ProgID of the form host:port
            // whose port part is 1883 or 8883 is taken as an MQTT broker. For example,
            // "broker:1883" splits into "broker" and "1883" and is typed MqttItem.
            if(set.ItemColumns.ContainsKey(ExcelColumns.Column.SourceServerType) == false && set.ItemColumns.ContainsKey(ExcelColumns.Column.SourceProgID))
            {
                if(set.ItemColumns[ExcelColumns.Column.SourceProgID].Contains<char>(':'))
                {
                    var strings = set.ItemColumns[ExcelColumns.Column.SourceProgID].Split(':');
                    // The 1883 test requires exactly two parts. The 8883 test only looks at the
                    // second part, whatever the number of parts.
                    if((strings.Count() == 2 && strings[1].Equals("1883")) || strings[1].Equals("8883"))
                    {
                        set.ItemColumns[ExcelColumns.Column.SourceServerType] = typeof(MqttItem).FullName;
                    }
                }
            }
            // The computer is chosen in this order: an explicit SourceComputer column, then the
            // host of an MQTT ProgID, then the host of a ProgID that parses as an absolute URI,
            // then localhost.
            if(set.ItemColumns.ContainsKey(ExcelColumns.Column.SourceComputer) == true)
            {
                sComputer = set.ItemColumns[ExcelColumns.Column.SourceComputer];
            }
            else if(set.ItemColumns.ContainsKey(ExcelColumns.Column.SourceServerType) && set.ItemColumns[ExcelColumns.Column.SourceServerType].ToLower() == typeof(MqttItem).FullName.ToLower() && set.ItemColumns.ContainsKey(ExcelColumns.Column.SourceProgID))
            {
                // For MQTT the computer is the text before the first ':', so "broker:1883" gives
                // "broker".
                sComputer = set.ItemColumns[ExcelColumns.Column.SourceProgID].Split(':').FirstOrDefault();

            }
            else
            {
                string pathFromServer;
                Uri uri;
                if(set.ItemColumns.TryGetValue(ExcelColumns.Column.SourceProgID, out pathFromServer) && Uri.TryCreate(pathFromServer, UriKind.RelativeOrAbsolute, out uri) && uri.IsAbsoluteUri)
                {
                    sComputer = uri.Host;
                }
                else
                {
                    sComputer = "localhost";
                }
            }
            // Any casing of "localhost" is replaced by the machine name, so local rows and rows
            // that name this machine share one computer entry.
            if(sComputer.ToLower() == "localhost")
            {
                sComputer = Environment.MachineName;
            }
            // Read with the indexer rather than TryGetValue, so the row is expected to carry a
            // SourceProgID, directly or from the identifier step above.
            sProgID = set.ItemColumns[ExcelColumns.Column.SourceProgID];
            sServerName = set.ItemColumns[ExcelColumns.Column.SourceServerAlias];
            Resource parent = null;
            // Computers are looked up by lowercased name, so "HOST1" and "host1" map to the same
            // EComputer.
            foundresources.TryGetValue(sComputer.ToLower(), out Resource computerResource);
            EComputer comp = computerResource as EComputer;
            if(comp == null)
            {
                comp = new EComputer(entireNetwork, sComputer);
                entireNetwork.Computers.Add(comp);
                foundresources.Add(sComputer.ToLower(), comp);
            }
            // Four lookups are tried in order, and the first non-null result wins. The ProgID is
            // passed first in the third argument and then in the fourth, each time against the
            // shared dictionary and against the computer.
            var s = FindEServer(foundresources, sComputer, sProgID, null);
            if(s == null)
            {
                s = FindEServer(comp, sComputer, sProgID, null);
            }        
            if (s == null)
            {
                s = FindEServer(comp, sComputer, null, sProgID);
            }
            if (s == null)
            {
                s = FindEServer(foundresources, sComputer, null, sProgID);
            }
            if (s == null)
            {
                // Only when every lookup fails is a new source server built; a null result aborts
                // the row. Virtual servers are registered in the dictionary but are not added to
                // the computer's server list and do not change its state.
                s = CreateServerOld(comp, set.ItemColumns, true);
                if (s == null)
                    return null;
                if(!(s is EVirtualServer))
                {
                    comp.Servers.Add(s);
                    if(comp.State != EComputer.ComputerState.ServerArePresent) comp.State = EComputer.ComputerState.ServerArePresent;
                }
                // This key is the ProgID exactly as written, unlike the lowercased computer key. A
                // later row must spell the ProgID the same way to hit it through this dictionary.
                foundresources.Add(sProgID, s);
            }
            parent = s;
            // A row resolved to a REST API server is typed as a RestApiItem when it carries no
            // type, which also affects the location and name defaults below.
            if(s is RestApiServer && !set.ItemColumns.ContainsKey(ExcelColumns.Column.SourceServerType))
            {
                set.ItemColumns[ExcelColumns.Column.SourceServerType] = typeof(RestApiItem).FullName;
            }           
            // When no location is given, MQTT rows derive one from the item ID through
            // MqttItem.ItemIDToLocation. REST rows are left without a location, so their item
            // hangs directly under the server.
            if(!set.ItemColumns.ContainsKey(ExcelColumns.Column.SourceItemLocation))
            {
                if(set.ItemColumns.TryGetValue(ExcelColumns.Column.SourceServerType, out var sourceType))
                {
                    if(sourceType.ToLower() == typeof(MqttItem).FullName.ToLower())
                    {
                        if(set.ItemColumns.ContainsKey(ExcelColumns.Column.SourceItemID))
                        {
                            set.ItemColumns[ExcelColumns.Column.SourceItemLocation] = MqttItem.ItemIDToLocation(set.ItemColumns[ExcelColumns.Column.SourceItemID]);
                        }
                    }
                    if(sourceType.ToLower() == typeof(RestApiItem).FullName.ToLower())
                    {
                        //no change for restapi
                    }
                }                
            }
            // Each branch on the location path is registered by BrowsePath if new, and parent ends
            // on the deepest branch, which becomes the item's parent.
            if(set.ItemColumns.ContainsKey(ExcelColumns.Column.SourceItemLocation))
            {
                var branches = CheckForBranches(s, set.ItemColumns[ExcelColumns.Column.SourceItemLocation], false);
                foreach(var branch in branches)
                {
                    if(foundresources.ContainsKey(branch.BrowsePath) == false)
                        foundresources.Add(branch.BrowsePath, branch);
                    // parent is the server only on the first pass, so for a Modbus master only the
                    // first branch returned is added to its Branches map, keyed by the branch
                    // identifier.
                    if(parent is ModbusMasterServer && !(parent as ModbusMasterServer).Branches.ContainsKey(branch.GetIdentifier()))
                        (parent as ModbusMasterServer).Branches.Add(branch.GetIdentifier(), branch);
                    parent = branch;
                }
            }
            // A missing item name is derived from the item ID through
            // RestApiItem.GetItemSourceName, whatever the server type.
            if(!set.ItemColumns.ContainsKey(ExcelColumns.Column.SourceItemName))
            {
                if(set.ItemColumns.TryGetValue(ExcelColumns.Column.SourceItemID, out var id))
                {
                    set.ItemColumns[ExcelColumns.Column.SourceItemName] = RestApiItem.GetItemSourceName(id);
                }
            }
            // The third argument is true on this source path and false on the destination paths.
            var newitem = CheckForItem(parent, set.ItemColumns, true);
            newitem.Active = true;
            newitem.Enabled = true;
            // Only the exact value "0" deactivates the subscription; any other value, including an
            // empty one, keeps the item active.
            if(set.ItemColumns.ContainsKey(ExcelColumns.Column.SubscriptionState))
            {
                var subType = "1";
                set.ItemColumns.TryGetValue(ExcelColumns.Column.SubscriptionState, out subType);
                if(subType == "0")
                    newitem.Active = false;
                else
                    newitem.Active = true;
            }
            // Likewise only "0" in the server-state column disables the item; the item is enabled
            // otherwise.
            if(set.ItemColumns.ContainsKey(ExcelColumns.Column.ServerState))
            {
                string serverType = "1";
                set.ItemColumns.TryGetValue(ExcelColumns.Column.ServerState, out serverType);
                newitem.Enabled = true;
                if(serverType == "0")
                    newitem.Enabled = false;
            }
            // If an item with the same browse path was already registered, for example when the
            // same source row appears twice, the registered item is returned.
            if(!foundresources.ContainsKey(newitem.BrowsePath))
                foundresources.Add(newitem.BrowsePath, newitem);
            else
                return foundresources[newitem.BrowsePath] as EItem;
            return newitem;

        }

        /// <summary>
        /// Builds or reuses the destination item for one spreadsheet row, or returns null when
        /// DestinationItemID is missing or no server can be created. Unlike the source path it
        /// fills in no columns and searches for the server only by its exact ProgID key.
        /// </summary>
        private static EItem CreateDestinationItem(ExcelItemSetup set, ref Dictionary<String, Resource> foundresources, ENetwork entirenetwork)
        {
            string sComputer = "";
            string sProgID = "";
            string sGUID = "";

            if(set.ItemColumns.ContainsKey(ExcelColumns.Column.DestinationItemID) == false) return null;
            string id = set.ItemColumns[ExcelColumns.Column.DestinationItemID];            
            // An absent or empty DestinationComputer falls back to LOCALHOST and then to the
            // machine name; the ProgID host is not consulted on this path.
            if(set.ItemColumns.ContainsKey(ExcelColumns.Column.DestinationComputer) == true)
                sComputer = set.ItemColumns[ExcelColumns.Column.DestinationComputer];
            if(set.ItemColumns.ContainsKey(ExcelColumns.Column.DestinationProgID) == true)
                sProgID = set.ItemColumns[ExcelColumns.Column.DestinationProgID];
            
            if (sComputer == "") sComputer = "LOCALHOST";
            if(sComputer.ToLower() == "localhost")
            {
                sComputer = System.Environment.MachineName;
            }
            sGUID = id;
            Resource parent = null;

            // The direct cast expects anything stored under the lowercased computer name to be an
            // EComputer.
            foundresources.TryGetValue(sComputer.ToLower(), out Resource res);

            EComputer comp = null;
            if(res != null) comp = (EComputer)res;
            
            if (comp == null)
            {
                comp = new EComputer(entirenetwork, sComputer);
                entirenetwork.Computers.Add(comp);
                foundresources.Add(sComputer.ToLower(), comp);
            }
            // The server is found only by the raw DestinationProgID key, which is empty when the
            // column is absent, and is created with the destination flag when not found.
            foundresources.TryGetValue(sProgID, out Resource re);
            EServer server = null;
            if(re != null) server = (EServer)re;
            
            if (server == null)
            {
                server = CreateServerOld(comp, set.ItemColumns, false);
                if(server == null)
                    return null;
                if(server is EVirtualServer == false)
                {
                    if(comp.State != EComputer.ComputerState.ServerArePresent) comp.State = EComputer.ComputerState.ServerArePresent;
                    comp.Servers.Add(server);
                }
                foundresources.Add(sProgID, server);
            }
            parent = server;

            // The branch walk matches the source path but skips the Modbus branch registration,
            // and its result is not cached.
            if(set.ItemColumns.ContainsKey(ExcelColumns.Column.DestinationItemLocation))
            {
                var branches = CheckForBranches(server, set.ItemColumns[ExcelColumns.Column.DestinationItemLocation], false);
                foreach(var branch in branches)
                {
                    if(foundresources.ContainsKey(branch.BrowsePath) == false)
                        foundresources.Add(branch.BrowsePath, branch);
                    parent = branch;
                }
            }
            set.ItemColumns.TryGetValue(ExcelColumns.Column.Query, out string query);
            set.ItemColumns.TryGetValue(ExcelColumns.Column.TableName, out string table);
            set.ItemColumns.TryGetValue(ExcelColumns.Column.EnableOnAdd, out string EnableOnAdd);
            set.ItemColumns.TryGetValue(ExcelColumns.Column.DestinationItemAlias, out string GUID);
            if(query == null) query = "";
            if(table == null) table = "";
            if(EnableOnAdd == null) EnableOnAdd = "true";
            GUID = GUID == null ? "" : GUID;
            var newitem = CheckForItem(parent, set.ItemColumns, false);
            // An item already registered under the same browse path is returned, as in the CSV
            // overload below.
            if(!foundresources.ContainsKey(newitem.BrowsePath))
                foundresources.Add(newitem.BrowsePath, newitem);
            else
                return foundresources[newitem.BrowsePath] as EItem;
            return newitem;

        }

        /// <summary>
        /// Builds or reuses the destination item for one CSV bridge row. It returns null when
        /// DestinationItemID is blank or no server can be created. It may rewrite
        /// bridgeitem.DestinationItemLocation, and it caches branch parents in LocationParents so
        /// repeated locations skip the branch walk.
        /// </summary>
        private static EItem CreateDestinationItem(CsvBridgeFile bridgeitem, ref Dictionary<String, Resource> foundresources, ENetwork entirenetwork)
        {
            string sComputer = "";
            string sProgID = "";
            string sGUID = "";

            if(string.IsNullOrWhiteSpace(bridgeitem.DestinationItemID)) return null;
            string itemID = bridgeitem.DestinationItemID;
            if(!string.IsNullOrWhiteSpace(bridgeitem.DestinationProgID))
                sProgID = bridgeitem.DestinationProgID;
            // Here the MQTT host comes first and the URI host of the ProgID second; an explicit
            // DestinationComputer is used only when the ProgID is not an absolute URI. This order
            // differs from the spreadsheet paths.
            if(!string.IsNullOrWhiteSpace(bridgeitem.DestinationServer) && bridgeitem.DestinationServer.ToLower() == typeof(MqttItem).FullName.ToLower()
                && !string.IsNullOrWhiteSpace(bridgeitem.DestinationProgID))
            {
                sComputer = (bridgeitem.DestinationProgID).Split(':').FirstOrDefault();
            }
            else
            {
                if(!string.IsNullOrWhiteSpace(bridgeitem.DestinationProgID) && Uri.TryCreate(bridgeitem.DestinationProgID, UriKind.RelativeOrAbsolute, out var uri) && uri.IsAbsoluteUri)
                {
                    sComputer = uri.Host;
                }
                else if(!string.IsNullOrWhiteSpace(bridgeitem.DestinationComputer))
                {
                    sComputer = bridgeitem.DestinationComputer;
                }
                else sComputer = Environment.MachineName;
            }
            if(sComputer == "") sComputer = "LOCALHOST";
            if(sComputer.ToLower() == "localhost")
            {
                sComputer = Environment.MachineName;
            }
            // A server identifier overrides both values. The ProgID comes from GetProgIDFromUrl,
            // and the computer becomes the identifier's host when UriBuilder can parse it. When
            // UriBuilder throws, the computer is set to "localhost".
            if(!string.IsNullOrWhiteSpace(bridgeitem.DestinationServerIdentifier))
            {
                sProgID = GetProgIDFromUrl(bridgeitem.DestinationServerIdentifier);
                try
                {
                    UriBuilder uriBuilder = new UriBuilder(bridgeitem.DestinationServerIdentifier);
                    // Only the text before any ':' in the host is kept, and an empty host leaves
                    // the computer chosen above.
                    var uriHost = uriBuilder.Host.Split(':')[0];
                    if(!string.IsNullOrEmpty(uriHost))
                        sComputer = uriHost;
                }
                catch(Exception e)
                {
                    // Default to localhost if uri wasn't given.
                    sComputer = "localhost";
                }
            }            
            sGUID = itemID;
            Resource parent = null;

            foundresources.TryGetValue(sComputer.ToLower(), out Resource res);

            EComputer comp = null;
            if(res != null) comp = (EComputer)res;

            if(comp == null)
            {
                comp = new EComputer(entirenetwork, sComputer);
                entirenetwork.Computers.Add(comp);
                foundresources.Add(sComputer.ToLower(), comp);
            }
            // With no ProgID from any column, a known AppID is resolved to a ProgID through the
            // servers known to this computer.
            if(string.IsNullOrEmpty(sProgID) && !string.IsNullOrEmpty(bridgeitem.DestinationAppID))
                sProgID = GetProgIDFromKnownServers(bridgeitem.DestinationAppID, comp);

            foundresources.TryGetValue(sComputer.ToLower() + "->" + sProgID.Split(new string[] { "->" }, StringSplitOptions.None).First().ToLower(), out Resource re);
            EServer server = null;
            if(re != null) server = (EServer)re;

            if(server == null)
            {
                server = CreateServer(comp, bridgeitem, false);
                if(server == null)
                    return null;
                if(server is EVirtualServer == false)
                {
                    if(comp.State != EComputer.ComputerState.ServerArePresent) comp.State = EComputer.ComputerState.ServerArePresent;
                    comp.Servers.Add(server);
                }
                // New servers are stored under their lowercased BrowsePath with the indexer, so an
                // existing entry with that key is replaced instead of causing a duplicate-key
                // exception.
                foundresources[server.BrowsePath.ToLower()] = server;
            }
            parent = server;

            // REST items never use a location, so any given location is cleared before the
            // defaults below.
            if(!string.IsNullOrEmpty(bridgeitem.DestinationItemType) && bridgeitem.DestinationItemType.ToLower() == typeof(RestApiItem).FullName.ToLower())
                bridgeitem.DestinationItemLocation = "";
            if(string.IsNullOrWhiteSpace(bridgeitem.DestinationItemLocation))
            {
                // An item ID containing "._expertdiagnostics." in any casing is placed under the
                // fixed "_ExpertDiagnostics" branch. Otherwise MQTT items derive their location
                // from the item ID.
                if(bridgeitem.DestinationItemID.ToLower().Contains("._expertdiagnostics."))
                {
                    bridgeitem.DestinationItemLocation = "_ExpertDiagnostics";
                }
                else if(!string.IsNullOrWhiteSpace(bridgeitem.DestinationItemType))
                {
                    if(bridgeitem.DestinationItemType.ToLower() == typeof(MqttItem).FullName.ToLower())
                    {
                        if(!string.IsNullOrWhiteSpace(bridgeitem.DestinationItemID))
                        {
                            bridgeitem.DestinationItemLocation = MqttItem.ItemIDToLocation(bridgeitem.DestinationItemID);
                        }
                    }
                    if(bridgeitem.DestinationItemType.ToLower() == typeof(RestApiItem).FullName.ToLower())
                    {
                        //no change for restapi
                    }
                }
            }            
            // LocationParents caches the deepest branch per lowercased computer, server identifier
            // and location, the location keeping its case. A hit reuses that branch and skips
            // CheckForBranches. A blank location leaves the server as parent.
            if(!string.IsNullOrWhiteSpace(bridgeitem.DestinationItemLocation))
                if(LocationParents.ContainsKey(sComputer.ToLower() + server.GetIdentifier() + bridgeitem.DestinationItemLocation))
                {                    
                    parent = LocationParents[sComputer.ToLower() + server.GetIdentifier() + bridgeitem.DestinationItemLocation];
                }
                else
                {
                    // Item IDs that use the OPC UA string node-id form in namespace 2 ("ns=2;s=")
                    // ask CheckForBranches for namespace-qualified branches.
                    bool useNS = bridgeitem.DestinationItemID.Contains("ns=2;s=");
                    var branches = CheckForBranches(server, bridgeitem.DestinationItemLocation, useNS);
                    foreach(var branch in branches)
                    {
                        if(foundresources.ContainsKey(branch.BrowsePath) == false)
                            foundresources.Add(branch.BrowsePath, branch);
                        parent = branch;
                    }
                    // Stores the deepest branch, or the server when the walk returns no branches,
                    // for later rows with the same key.
                    LocationParents[sComputer.ToLower() + server.GetIdentifier() + bridgeitem.DestinationItemLocation] = parent;
                }
            // As in the other paths, an item whose BrowsePath is already registered is dropped in
            // favour of the registered one.
            var newitem = CheckForItemBridge(parent, bridgeitem, false);
            if(!foundresources.ContainsKey(newitem.BrowsePath))
                foundresources.Add(newitem.BrowsePath, newitem);
            else
                return foundresources[newitem.BrowsePath] as EItem;
            return newitem;

        }

        /// <summary>
        /// Public entry point that builds a server from the source-side columns of a CSV record.
        /// </summary>
        public static EServer CreateServerFromCSVRecord(EComputer comp, CsvFile csvItem)
        {
            return CreateServer(comp, csvItem, true);
        }

        /// <summary>
        /// Returns a new, unregistered server for the source or destination side of a CSV record,
        /// or null. First it settles three values: the ProgID, the type string and the GUID. An
        /// opc.mssql ProgID builds an SQL archive server at once. Otherwise the type is inferred
        /// when missing and a matching server object is built by the switch. Every server returned
        /// is tagged as discovered from a CSV file; the caller adds it to the computer and the
        /// dictionary.
        /// </summary>
        private static EServer CreateServer(EComputer comp, CsvFile csvItem, bool bSourceServer)
        {
            EServer s = null;
            string progID;
            string GUID = "";
            string servername = "";
            string server_type_str = "";
            // A server identifier URL takes priority, supplying the ProgID and type and filling in
            // the GUID only when no AppID was given.
            if(bSourceServer)
            {
                progID = csvItem.SourceProgID;
                if(!string.IsNullOrWhiteSpace(csvItem.SourceAppID))
                    GUID = csvItem.SourceAppID;
                if(!string.IsNullOrWhiteSpace(csvItem.SourceServerIdentifier))
                {
                    progID = GetProgIDFromUrl(csvItem.SourceServerIdentifier);
                    server_type_str = GetItemTypeFromUrl(csvItem.SourceServerIdentifier, comp);
                    if(string.IsNullOrEmpty(GUID))
                        GUID = GetAppIDFromUrl(csvItem.SourceServerIdentifier);
                }
                else
                {
                    if(!string.IsNullOrWhiteSpace(csvItem.SourceServerType))
                        server_type_str = csvItem.SourceServerType;
                }
                if(!string.IsNullOrWhiteSpace(csvItem.SourceServer))
                    servername = csvItem.SourceServer;
            }
            else
            {
                progID = csvItem.DestinationProgID;
                if(!string.IsNullOrWhiteSpace(csvItem.DestinationAppID))                
                    GUID = csvItem.DestinationAppID;
                if(!string.IsNullOrWhiteSpace(csvItem.DestinationServerIdentifier))
                {
                    progID = GetProgIDFromUrl(csvItem.DestinationServerIdentifier);
                    server_type_str = GetItemTypeFromUrl(csvItem.DestinationServerIdentifier, comp);
                    if(string.IsNullOrEmpty(GUID))
                        GUID = GetAppIDFromUrl(csvItem.DestinationServerIdentifier);
                }
                else
                {
                    // On the destination side, the type comes from DestinationItemType rather than
                    // a server-type column.
                    if(!string.IsNullOrWhiteSpace(csvItem.DestinationItemType))
                        server_type_str = csvItem.DestinationItemType;
                }
                if(!string.IsNullOrWhiteSpace(csvItem.DestinationServer))
                    servername = csvItem.DestinationServer;
            }
            if(Uri.IsWellFormedUriString(progID, UriKind.Absolute) && ((new Uri(progID)).Scheme).ToLower() == "opc.mssql")
            {
                Uri uri = new Uri(progID);
                string server = uri.Segments[1] + uri.Segments[2];
                server = server.TrimEnd('/');
                server = server.Replace('/', '\\');
                var database = uri.Segments[3];
                s = new SQLArchiveServer(comp, server, database, null, false);                
            }
            else
            {
                // Types named in these empty branches are kept as given and skip the inference
                // steps that follow.
                if (server_type_str.ToLower() == "resources.csvitem")
                {
                }
                else if(server_type_str.ToLower() == typeof(MqttItem).FullName.ToLower())
                {
                }
                else if(server_type_str.ToLower() == typeof(RestApiItem).FullName.ToLower())
                {
                }
                else if(server_type_str.ToLower() == typeof(ModbusMasterItem).FullName.ToLower())
                {
                }
                else if(server_type_str.ToLower() == typeof(OpcXmlItem).FullName.ToLower())
                {
                }
                else if((String.IsNullOrEmpty(server_type_str) || server_type_str == typeof(UAItemMimic).FullName.ToLower()) && !String.IsNullOrEmpty(progID) && progID.Contains("->"))
                {
                    server_type_str = typeof(UAItemMimic).FullName;
                }
                else if(String.IsNullOrEmpty(server_type_str) && !String.IsNullOrEmpty(progID) && progID.Contains(':'))
                {
                    // Same host:port rule as for spreadsheet rows. A port other than 1883 or 8883
                    // leaves the type empty for the defaults below.
                    var uriParts = progID.Split(':');
                    if((uriParts.Count() == 2 && uriParts[1].Equals("1883")) || uriParts[1].Equals("8883"))
                    {
                        server_type_str = typeof(MqttItem).FullName;
                    }
                }
                else if (GUID == "")
                {
                    // ProgIDs that do not start with opc.tcp are taken as classic COM ProgIDs.
                    // Classic COM ProgIDs default to the OPC DA type and get their CLSID
                    // from the registry, with the known-servers list as a fallback.
                    if (!progID.StartsWith("opc.tcp", StringComparison.OrdinalIgnoreCase))
                    {
                        if(String.IsNullOrEmpty(server_type_str)) server_type_str = "resources.opcitem";
                        try{
                            GUID = CommonInterfaces.Interfaces.GUIDFromProgID(comp.BrowsePath, progID).ToString();
                        }
                        catch(Exception)
                        {
                            GUID = GetGUIDFromKnownServers(progID, comp, out servername).ToString();
                        }
                    }
                }
                // With no name from the record, the known-servers list supplies one. If that call
                // throws, the ProgID itself is used as the name.
                if(servername == "")
                {
                    try {
                        GetGUIDFromKnownServers(progID, comp, out servername);
                    }
                    catch(Exception)
                    {
                        servername = progID;
                    }
                }                

                // Default type for an empty one. A REST API URL becomes a REST item unless it
                // contains "443" and is not Compatible with the computer. Other non-opc.tcp
                // ProgIDs become OPC DA, and opc.tcp ProgIDs become OPC UA.
                if (server_type_str == "")
                {
                    if(RestApiServer.IsRestApiUrl(progID) && (!progID.Contains("443") || RestApiServer.Compatible(progID, comp)))
                    {
                        server_type_str = typeof(RestApiItem).FullName.ToLower();
                    }
                    else if (!progID.StartsWith("opc.tcp", StringComparison.OrdinalIgnoreCase))
                    {
                        server_type_str = "resources.opcitem";
                    }
                    else
                    {
                        server_type_str = "resources.uaitem";
                    }
                }
                
                // s is still null at this point, so a GUID of "n/a" in any casing, or a null
                // computer, returns null without logging.
                if (GUID.ToLower() == "n/a" || comp == null)
                    return s;
                // Whitespace, surrounding quotes and braces are stripped, so ' "{X}" ' becomes
                // 'X'. Braces are added back where a URL needs them.
                GUID = GUID.Trim();
                GUID = GUID.Trim('"');
                GUID = GUID.Replace("{", "");
                GUID = GUID.Replace("}", "");
                switch (server_type_str.ToLower())
                {
                    case "resources.opcitem":
                        Opc.URL serverurl = new Opc.URL("opcda://" + comp.BrowsePath + "/" + progID + "/{" + GUID + "}");
                        Opc.Da.Server server = new Opc.Da.Server(new OpcCom.Factory(), serverurl);
                        server.sProgId = progID;
                        server.Description = servername;
                        server.gClsid = new Guid(GUID);
                        s = new OPCServer(comp, server);
                        break;
                    case "resources.aesource":
                        Opc.URL aeserverurl = new Opc.URL("opcae://" + comp.BrowsePath + "/" + progID + "/{" + GUID + "}");
                        Opc.Ae.Server aeserver = new Opc.Ae.Server(new OpcCom.Factory(), aeserverurl);
                        aeserver.sProgId = progID;
                        aeserver.Description = servername;
                        aeserver.gClsid = new Guid(GUID);
                        s = new AEServer(comp, aeserver);
                        break;

                    // No server is built for SQL items, so s stays null and is logged as not found
                    // below.
                    case "resources.sqlitem":
                        break;
                    case "resources.uaitem":
                        Opc.Ua.ApplicationDescription uaserver = new Opc.Ua.ApplicationDescription();
                        uaserver.DiscoveryUrls.Add(progID);
                        string alias = servername;
                        // The alias drops the last parenthesised part and the character before it.
                        // For example, "Server A (host1)" gives "Server A".
                        if(servername.LastIndexOf('(') != -1)
                            alias = servername.Substring(0, servername.LastIndexOf('(') - 1);
                        uaserver.ApplicationName = new Opc.Ua.LocalizedText(alias);
                        s = new UAServer(comp, uaserver);
                        break;
                    case "resources.uaitemmimic":
                        string progid = "";
                        string servername2 = "";
                        // A name of the form "X via Y" gives the endpoint Y and the mimicked
                        // server name X. Without "via", the ProgID is split on the string "->",
                        // and the opc.uamimic scheme is swapped for opc.tcp.
                        if(servername.IndexOf("via") != -1)
                        {
                            progid = servername.Substring(servername.IndexOf("via") + 3).Trim();
                            servername2 = servername.Substring(0, servername.IndexOf("via")).Trim();
                        }
                        else
                        {
                            var server_tmp_strings = progID.Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
                            progid = server_tmp_strings[0].Replace("opc.uamimic", "opc.tcp");
                            servername2 = server_tmp_strings[1];
                        }                            
                        Opc.Ua.ApplicationDescription uaserver2 = new Opc.Ua.ApplicationDescription();
                        uaserver2.DiscoveryUrls.Add(progid);
                        // The application name is the endpoint; the mimicked server name is passed
                        // separately to UAServerMimic.
                        uaserver2.ApplicationName = new Opc.Ua.LocalizedText(progid);
                        s = new UAServerMimic(comp, uaserver2, servername2);
                        break;
                    case "resources.csvitem":
                        Resources.Drivers.CSVSettings csvserver = new Resources.Drivers.CSVSettings();
                        csvserver.FilePath = progID;
                        // Every CSV archive server is built with the same fixed language format,
                        // and its file path is the ProgID.
                        csvserver.LanguageFormat = "English (United States) [en-US]";
                        s = new CSVSArchiveServer(comp, "", csvserver);
                        break;
                    case "resources.mqttitem":
                        var uriParts = progID.Split(':');
                        // Only a ProgID with exactly one ':' builds a subscriber. Anything else
                        // leaves s null, and a non-numeric port makes int.Parse throw.
                        if(uriParts.Count() == 2)
                        {
                            Dictionary<string, string> opts = MqttServerSubscriber.GetDefaultOptions(uriParts[0], int.Parse(uriParts[1]));
                            s = new MqttServerSubscriber(comp, progID, opts);
                        }
                        break;
                    case "resources.restapiitem":                            
                        Dictionary<string, string> options = RestApiServer.GetOriginalOptions(progID);
                        s = new RestApiServer(comp, progID, options);
                        break;
                    case "resources.opcxmlitem":
                        s = new OpcXmlServer(comp, progID);
                        break;
                    case "resources.modbusmasteritem":
                        s = new ModbusMasterServer(comp, progID);
                        // A slave connection is created on the new Modbus master for each serial
                        // port that ParseSerialPorts returns.
                        var tmp_ports = ParseSerialPorts(null);
                        if(tmp_ports != null)
                        {
                            foreach(var port in tmp_ports)
                                (s as ModbusMasterServer).CreateSlaveConnection(port, 1);
                        }
                        break;
                    // An unrecognised type string is logged and returns null.
                    default:
                        Debugging.LogTrace.WriteError("18011001 - There was an error trying to determine the type of resource. Type: " + server_type_str);
                        return null;
                }
            }
            // For local computers, ExpertServerRegistryCheck is called with the server, and its
            // result is not used.
            if (comp.IsLocal)
            {
                if (comp.ExpertServerRegistryCheck(s))
                { }
            }
            // Reached for the SQL type and for MQTT ProgIDs without a port, among others.
            if(s == null)
            {
                Debugging.LogTrace.WriteError("19032001 - The server could not be found.");
                return null;
            }
            s.DiscoverySource = EServer.ServerDiscoveryType.CSVFile;
            return s;
        }
    }
}
