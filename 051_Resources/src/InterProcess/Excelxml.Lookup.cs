/*
 * Builds or finds item objects under a server or branch from one row of column values, and defines
 * the column catalogue that such rows are read against. ExcelColumns maps header text to Column
 * values and supplies fixed column sets for bridge and regular item sheets, and ExcelItemSetup
 * holds one row's values keyed by Column. CheckForItem takes a dictionary of that shape and picks
 * the source or destination side. It works out the item type from an explicit server-type column
 * or from the parent's runtime type, then returns the item already registered under the ID or
 * builds a new one. The URL helpers split server URLs into ProgID, AppID and item-type strings,
 * the known-server helpers translate between ProgID and GUID, and ItemMap and CsvBridgeFile are
 * record shapes for CsvHelper.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using Opc.Ua;
using Resources.Extensions;

namespace Resources.InterProcess
{
    public partial class Excelxml
    {
        #region HelperMethods

        /// <summary>
        /// Returns the item registered under the row's item ID in the parent's Items, or creates
        /// one whose concrete class is chosen by the server-type string. bSource selects the
        /// Source* columns when true and the Destination* columns when false. An existing item is
        /// returned without its data type or alias being touched; only the update rate is applied
        /// to it. The parent is expected to be an EServer or an EBranch, because the lookup casts
        /// it to one of the two.
        /// </summary>
        private static EItem CheckForItem(Resource parent, Dictionary<ExcelColumns.Column, string> ItemColumns, Boolean bSource)
        {
            // Stays null when neither the lookup nor any creation branch below produces an item.
            EItem ret = null;
            string Name = "";
            string id = "";

            //new fields

            string updateRate = "";
            string alias = "";
            string datatype = "";
            string serverType = "";
            string query = "";
            string tablename = ""; 
            bool enableOnAdd = true;

            // The source side reads more columns than the destination side: query, table name and
            // the enable-on-add flag are taken only from source rows.
            if (bSource)
            {

                // This is the one read not guarded by ContainsKey, so a row without an item ID
                // column throws KeyNotFoundException here.
                id = ItemColumns[ExcelColumns.Column.SourceItemID];
                if (ItemColumns.ContainsKey(ExcelColumns.Column.SourceItemName))
                    Name = ItemColumns[ExcelColumns.Column.SourceItemName];

                if (ItemColumns.ContainsKey(ExcelColumns.Column.UpdateRate))
                    updateRate = ItemColumns[ExcelColumns.Column.UpdateRate];
                if (ItemColumns.ContainsKey(ExcelColumns.Column.SourceItemAlias))
                    alias = ItemColumns[ExcelColumns.Column.SourceItemAlias];
                if (ItemColumns.ContainsKey(ExcelColumns.Column.SourceDataType))
                {
                    datatype = ItemColumns[ExcelColumns.Column.SourceDataType];
                    // Short type names get the namespace prepended, so "Int32" becomes
                    // "System.Int32" for the later Type.GetType call. The test is Contains rather
                    // than StartsWith, so any value that already holds "System." anywhere is left
                    // as it is.
                    if (!datatype.Contains("System."))
                        datatype = "System." + datatype;
                }

                if (ItemColumns.ContainsKey(ExcelColumns.Column.SourceServerType))
                    serverType = ItemColumns[ExcelColumns.Column.SourceServerType];

                if (ItemColumns.ContainsKey(ExcelColumns.Column.Query))
                    query = ItemColumns[ExcelColumns.Column.Query];

                if (ItemColumns.ContainsKey(ExcelColumns.Column.TableName))
                    tablename = ItemColumns[ExcelColumns.Column.TableName];

                if (ItemColumns.ContainsKey(ExcelColumns.Column.EnableOnAdd))
                    enableOnAdd = ItemColumns[ExcelColumns.Column.EnableOnAdd].ToLower() == "true" ? true : false;
            }
            else
            {
                // Destination rows share the single UpdateRate column with source rows; there is
                // no destination-specific rate.
                id = ItemColumns[ExcelColumns.Column.DestinationItemID];
                if (ItemColumns.ContainsKey(ExcelColumns.Column.DestinationItemName))
                    Name = ItemColumns[ExcelColumns.Column.DestinationItemName];

                if (ItemColumns.ContainsKey(ExcelColumns.Column.UpdateRate))
                    updateRate = ItemColumns[ExcelColumns.Column.UpdateRate];
                if (ItemColumns.ContainsKey(ExcelColumns.Column.DestinationItemAlias))
                    alias = ItemColumns[ExcelColumns.Column.DestinationItemAlias];
                if (ItemColumns.ContainsKey(ExcelColumns.Column.DestinationDataType))
                {
                    datatype = ItemColumns[ExcelColumns.Column.DestinationDataType];
                    if (!datatype.Contains("System."))
                        datatype = "System." + datatype;
                }



                if (ItemColumns.ContainsKey(ExcelColumns.Column.DestinationServerType))
                    serverType = ItemColumns[ExcelColumns.Column.DestinationServerType];
            }


            // With no name column, or an empty one, the item ID doubles as the display name.
            if (Name == "")
                Name = id;

            // An empty server type, or one holding just two double-quote characters, is inferred
            // from the parent's runtime type. The first matching test wins, and any parent not
            // matched falls through to "resources.uaitem".
            if (serverType == "" || serverType == "\"\"") // Try to get it from server type
            {
                if ((parent is OPCServer) || (parent is OPCBranch))
                {
                    // This string and "resources.uaitem" are lowercase literals; the class-based
                    // cases use the type's FullName, which the creation branches below compare
                    // after ToLower.
                    serverType = "resources.opcitem";
                }
                else if ((parent is MqttServerSubscriber) || (parent is MqttServerSubscriber)
                    || (parent is MqttBranch))
                {
                    serverType = typeof(MqttItem).FullName;
                }
                else if ((parent is RestApiServer) || (parent is RestApiBranch))
                {
                    serverType = typeof(RestApiItem).FullName;
                }
                else if (parent is UAServerMimic)
                {
                    serverType = typeof(UAItemMimic).FullName;
                }
                else if (parent is SQLArchiveServer || parent is MYSQLArchiveServer || parent is SQLiteArchiveServer)
                {
                    serverType = typeof(SQLItem).FullName;
                }
                else if ((parent is OpcXmlServer) || (parent is OpcXmlBranch))
                {
                    serverType = typeof(OpcXmlItem).FullName;
                }
                else if ((parent is ModbusMasterServer) || (parent is ModbusMasterBranch))
                {
                    serverType = typeof(ModbusMasterItem).FullName;
                }
                else
                {
                    serverType = "resources.uaitem";
                }

            }

            // If the parent is neither an EServer nor an EBranch, the as-cast on the else side
            // yields null and the call throws NullReferenceException.
            if (parent is EServer)
                (parent as EServer).Items.TryGetValue(id, out ret);
            else
                (parent as EBranch).Items.TryGetValue(id, out ret);

            // Every comparison below lowercases the server type first, so "Resources.OPCItem" and
            // "resources.opcitem" select the same branch.
            if (ret == null)    // Item doesn't exist yet. We need to add it
            {
                // OPC DA items are described by a leaf browse element: no children, marked as an
                // item, with the ID as ItemName and the display name as Name.
                if (serverType.ToLower() == "resources.opcitem")
                {
                    Opc.Da.BrowseElement be = new Opc.Da.BrowseElement();

                    be.HasChildren = false;
                    be.IsItem = true;
                    be.ItemName = id;
                    be.Name = Name;
                    be.Properties = null;
                    ret = new OPCItem(parent, be);
                }
                else if (serverType.ToLower() == "resources.opcxmlitem")
                {
                    Opc.Da.BrowseElement be = new Opc.Da.BrowseElement();
                    be.HasChildren = false;
                    be.IsItem = true;
                    be.ItemName = id;
                    be.Name = Name;
                    be.Properties = null;
                    ret = new OpcXmlItem(parent, be);
                }


                    // This begins a new if-chain rather than continuing the one above. A server
                    // type handled above is therefore tested again against every case here, and a
                    // match here would replace ret.
                    if (serverType.ToLower() == "resources.aesource")
                {
                    Opc.Ae.BrowseElement be = new Opc.Ae.BrowseElement();

                    // For alarm-and-event sources the ID serves as both the name and the qualified
                    // name, and the node is typed as a source.
                    be.Name = id;
                    be.QualifiedName = id;
                    be.NodeType = Opc.Ae.BrowseType.Source;
                    ret = new AESource(parent, be);
                }
                else if (serverType.ToLower() == "resources.diagnosticitem")
                {
                }


                    else if (serverType.ToLower() == typeof(SQLItem).FullName.ToLower())
                {
                    // SQL items get an empty third argument and fresh properties. Their data type
                    // comes from Type.GetType, which returns null for a name it cannot resolve.
                    ret = new SQLItem(parent, Name, id, "", new ItemProperties());
                    ret.Properties.DataType = System.Type.GetType(datatype);
                    ret.Alias = alias;
                }
                else if (serverType.ToLower() == "resources.uaitem")
                {
                    // The ID string is parsed as the node ID and also used as the browse name, so
                    // it must be in a form ExpandedNodeId accepts, for example "ns=2;s=Tag1".
                    var rd = new ReferenceDescription
                    {
                        NodeId = new ExpandedNodeId(id),
                        BrowseName = new QualifiedName(id),
                        DisplayName = new LocalizedText(Name)
                    };

                    ret = new UAItem(parent, rd);
                }
                else if (serverType.ToLower() == typeof(UAItemMimic).FullName.ToLower())
                {

                    var rd = new ReferenceDescription
                    {
                        NodeId = new ExpandedNodeId(id),
                        BrowseName = new QualifiedName(id),
                        DisplayName = new LocalizedText(Name)
                    };
                    // The mimic wraps a plain UAItem that belongs to the parent's TheExpertServer
                    // rather than to the mimic itself, so the parent must be a UAServerMimic.
                    UAItem ua_attrib = new UAItem((parent as UAServerMimic).TheExpertServer, rd);

                    ret = new UAItemMimic(parent, ua_attrib as UAItem);


                }
                else if (serverType.ToLower() == "resources.redundantitem")
                {
                    // A redundant item is assembled from wrapped items. First a placeholder item
                    // of the parent's own server type is created for the ID with data type String,
                    // then the RedundantServer parent expands it into the list that the
                    // RedundantItem receives.
                    List<EItem> listItems = new List<EItem>();

                    string redundantItem = null;
                    redundantItem = id;

                    EItem dummy = CreateItemFromServerType(parent.GetType().Name, parent, redundantItem);
                    dummy.Properties.DataType = typeof(String);
                    listItems = (parent as RedundantServer).CreateWrappedItems(dummy);

                    ret = new RedundantItem(parent, listItems);

                }
                else if (serverType.ToLower() == "resources.csvitem")
                {
                    ret = new CSVItem(parent, Name, id, new ItemProperties() { DataType = System.Type.GetType(datatype) });
                    ret.Alias = alias;
                }
                else if (serverType.ToLower() == "resources.mqttitem" || serverType.ToLower().Equals("mqtt"))
                {
                    // The name is derived from the MQTT ID only when the SourceItemName column is
                    // missing entirely, not when it is present but empty. Destination rows, which
                    // never carry that column, always take this path.
                    if (!ItemColumns.ContainsKey(ExcelColumns.Column.SourceItemName))
                    {
                        Name = MqttItem.GetMqttItemName(id);
                    }
                    ret = MqttItem.ExmlMqttItem(parent, id, Name, Type.GetType(datatype));
                }
                else if (serverType.ToLower() == typeof(RestApiItem).FullName.ToLower())
                {
                    // REST items keep the row's name as their Description rather than as a
                    // separate name.
                    ret = new RestApiItem(parent, id, new ItemProperties() { Description = Name });
                }
                else if (serverType.ToLower() == typeof(OpcXmlItem).FullName.ToLower())
                {
                    Opc.Da.BrowseElement be = new Opc.Da.BrowseElement()
                    {
                        HasChildren = false,
                        IsItem = true,
                        ItemName = id,
                        Name = Name,
                        Properties = null,
                    };
                    ret = new OpcXmlItem(parent, be);
                }
                else if (serverType.ToLower() == typeof(ModbusMasterItem).FullName.ToLower())
                {
                    // A Modbus item is built only when the Port, ModbusAddress and
                    // backend-interface columns are all present. Without any one of them ret stays
                    // null.
                    if(ItemColumns.ContainsKey(ExcelColumns.Column.Port) &&
                       ItemColumns.ContainsKey(ExcelColumns.Column.ModbusAddress) &&
                       ItemColumns.ContainsKey(ExcelColumns.Column.ModbusBackendInterfacee))
                    {
                        int port;
                        // A purely numeric port goes to the constructor together with the
                        // SourceItemID column, which is read directly whichever side bSource
                        // selects.
                        if (int.TryParse(ItemColumns[ExcelColumns.Column.Port],out port))
                        {
                            ret = new ModbusMasterItem(parent, ItemColumns[ExcelColumns.Column.ModbusAddress], ItemColumns[ExcelColumns.Column.ModbusBackendInterfacee], ItemColumns[ExcelColumns.Column.SourceItemID]);
                            (ret as ModbusMasterItem).UpdateName(Name);
                        }
                        else
                        {
                            // A non-numeric port is read as "name:slave". For "abc:5" the port is
                            // "abc" and the slave ID is 5. For "abc:300" the slave does not fit in
                            // a byte, and for plain "abc" there is no second part, so both fall
                            // back to slave ID 1.
                            string[] splitPort = ItemColumns[ExcelColumns.Column.Port].Split(':');
                            byte slaveID;
                            if (splitPort.Length == 2 && byte.TryParse(splitPort[1],out slaveID))
                            {
                                ret = new ModbusMasterItem(parent, ItemColumns[ExcelColumns.Column.ModbusAddress], ItemColumns[ExcelColumns.Column.ModbusBackendInterfacee], splitPort[0],slaveID);
                            }
                            else
                            {
                                ret = new ModbusMasterItem(parent, ItemColumns[ExcelColumns.Column.ModbusAddress], ItemColumns[ExcelColumns.Column.ModbusBackendInterfacee], splitPort[0], 1);
                            }
                            (ret as ModbusMasterItem).UpdateName(Name);

                        }
                    }


                    // The source data type text, in any letter case, sets one mode flag: single,
                    // float or double set UseDecimalType, string sets ForceString, and bool or
                    // boolean set ForceBool. Any other value sets none of them.
                    if(ItemColumns.ContainsKey(ExcelColumns.Column.SourceDataType) && 
                       (ItemColumns[ExcelColumns.Column.SourceDataType].ToLower() == "single" ||
                        ItemColumns[ExcelColumns.Column.SourceDataType].ToLower() == "float" ||
                        ItemColumns[ExcelColumns.Column.SourceDataType].ToLower() == "double"))
                        (ret as ModbusMasterItem).UseDecimalType = true;
                    else if (ItemColumns.ContainsKey(ExcelColumns.Column.SourceDataType) &&
                             ItemColumns[ExcelColumns.Column.SourceDataType].ToLower() == "string")
                        (ret as ModbusMasterItem).ForceString = true;
                    else if (ItemColumns.ContainsKey(ExcelColumns.Column.SourceDataType) &&
                            (ItemColumns[ExcelColumns.Column.SourceDataType].ToLower() == "bool" ||
                             ItemColumns[ExcelColumns.Column.SourceDataType].ToLower() == "boolean"))
                        (ret as ModbusMasterItem).ForceBool = true;

                    // Only this Modbus branch registers the new item in the parent's Items, keyed
                    // by GetItemIdentifier, and marks the parent as having items. Dictionary.Add
                    // throws if that key is already present.
                    if (parent is EServer)
                        (parent as EServer).Items.Add(ret.GetItemIdentifier(), ret);
                    if (parent is EBranch)
                        (parent as EBranch).Items.Add(ret.GetItemIdentifier(), ret);
                    parent.HasItems = true;
                }

                // For a newly created item, a non-empty data type or alias from the row overrides
                // whatever the constructor set.
                if (datatype != "")
                    ret.Properties.DataType = System.Type.GetType(datatype);
                if (alias != "")
                    ret.Alias = alias;
            }


            // Applies to found and new items alike. int.Parse throws on non-numeric text, and any
            // rate under 100 is replaced by 1000, so "50" gives 1000 while "250" stays 250.
            if (!String.IsNullOrEmpty(updateRate))
            {
                ret.Properties.UpdateRate = int.Parse(updateRate);

                if (ret.Properties.UpdateRate < 100)
                    ret.Properties.UpdateRate = 1000;
            }


            return ret;
        }

        /// <summary>
        /// Looks up a ProgID, ignoring letter case, in the known OPC server list loaded for the
        /// computer's friendly name. It returns that server's GUID and passes its Description out
        /// through ufn.
        /// </summary>
        private static Guid GetGUIDFromKnownServers(string progID, EComputer computer, out string ufn)

        {
            // Any exception, whether from loading the list, a null ProgID or a GUID string that
            // cannot be parsed, is swallowed and leads to the empty result below.
            try
            {
                List<CommonInterfaces.Utilities.ServerInfo> serverInfo = CommonInterfaces.Utilities.LoadKnownOPCServers(computer.UserFriendlyName, true);
                int index = serverInfo.FindIndex(x => x.ProgID.ToLower() == progID.ToLower());
                if (index >= 0)
                {
                    ufn = serverInfo[index].Description;
                    return new Guid(serverInfo[index].GUID);
                }

            }
            catch (Exception) { }

            // The failure result is Guid.Empty with an empty description, so callers test for an
            // empty GUID rather than catching.
            ufn = "";
            return new Guid();
        }

        /// <summary>
        /// The reverse lookup from GUID to ProgID; it returns null when there is no match or when
        /// anything throws.
        /// </summary>
        private static string GetProgIDFromKnownServers(string Guid, EComputer computer)
        {
            try
            {
                List<CommonInterfaces.Utilities.ServerInfo> serverInfo = CommonInterfaces.Utilities.LoadKnownOPCServers(computer.UserFriendlyName, true);
                // GUIDs are compared as lowercased strings, not as Guid values, so a form with
                // braces and one without them do not match.
                int index = serverInfo.FindIndex(x => x.GUID.ToLower() == Guid.ToLower());
                if (index >= 0)
                {
                    CommonInterfaces.Utilities.ServerInfo info = serverInfo[index];
                    return info.ProgID;
                }

            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Reduces a server URL to the identifier string used for that kind of server. For the
        /// COM-style schemes this is the first path segment, for MQTT it is host:port, and for the
        /// UA mimic and OPC XML schemes it is the URL rewritten with its prefix changed or removed.
        /// Any other URL is returned unchanged.
        /// </summary>
        private static string GetProgIDFromUrl(string url)
        {
            string progid = "";
            // UriBuilder parses the URL before any scheme test, so its parsing runs for every
            // input, including URLs that end up returned unchanged.
            UriBuilder ub = new UriBuilder(url);
            string host = ub.Host;
            string scheme = ub.Scheme;

            if (url.ToLower().StartsWith("opcda")
                || url.ToLower().StartsWith("opchda")
                || url.ToLower().StartsWith("opcae")
                || url.ToLower().StartsWith("modbusmaster"))
            {
                try
                {
                    // Opc.URL splits off the path, and its first "/"-separated segment is taken as
                    // the ProgID. If parsing throws, the whole URL is returned instead.
                    Opc.URL res = new Opc.URL(url);
                    progid = res.Path.Split('/').First();
                    return progid;
                }
                catch (Exception) { return url; }
            }
            else if (url.ToLower().StartsWith("opc.uamimic")) // do this here because Opc.URL does not know this scheme
            {
                System.Text.RegularExpressions.Regex regex;

                regex = new System.Text.RegularExpressions.Regex("opc.uamimic");
                // Only the first occurrence is replaced, turning the mimic scheme into the regular
                // "opc.tcp" one.
                return regex.Replace(url, "opc.tcp", 1); 

            }
            else if (url.ToLower().StartsWith("mqtt"))
                return ub.Host + ":" + ub.Port.ToString();
			else if (url.ToLower().StartsWith("opcxml."))
			{
				System.Text.RegularExpressions.Regex regex;

				regex = new System.Text.RegularExpressions.Regex("opcxml.");
				// Strips the first "opcxml." prefix, leaving the underlying endpoint URL.
				return regex.Replace(url, "", 1);

			}
			else return url;
        }

        /// <summary>
        /// Companion to GetProgIDFromUrl that takes the last path segment instead of the first. It
        /// returns the segment only when it parses as a GUID, and otherwise returns an empty
        /// string, including for every non-COM scheme and on parse errors.
        /// </summary>
        private static string GetAppIDFromUrl(string url)
        {
            string appid = "";
            UriBuilder ub = new UriBuilder(url);
            string host = ub.Host;
            string scheme = ub.Scheme;

            if (url.ToLower().StartsWith("opcda")
                || url.ToLower().StartsWith("opchda")
                || url.ToLower().StartsWith("opcae")
                || url.ToLower().StartsWith("modbusmaster"))
            {
                try
                {
                    Opc.URL res = new Opc.URL(url);
                    appid = res.Path.Split('/').Last();
                    Guid g;
                    if (Guid.TryParse(appid, out g))
                        return appid;
                    return "";
                }
                catch (Exception) { return ""; }
            }
            else return "";

        }

        /// <summary>
        /// Maps a server URL to the server-type string that CheckForItem's creation branches
        /// compare against, by testing the lowercased URL's prefix in a fixed order. A URL that
        /// matches nothing, including a REST URL that fails the compatibility test, is treated as
        /// OPC DA.
        /// </summary>
        private static string GetItemTypeFromUrl(string url, EComputer computer = null)
        {
            string lu = url.ToLower();
            // With no computer given, the local machine is used, which matters only for the REST
            // compatibility check.
            if (computer == null)
                computer = new EComputer(null, Environment.MachineName);

            if (lu.StartsWith("opcda"))
                return "resources.opcitem";
            else if (lu.StartsWith("opc.tcp"))
                return "resources.uaitem";
            else if (lu.StartsWith("opchda"))
                return "resources.hdaitem";
            else if (lu.StartsWith("opcae"))
                return "resources.aesource";
            else if (lu.StartsWith("opc.uamimic"))
                return "resources.uaitemmimic";
            else if (lu.StartsWith("opc.mssql"))
                return "resources.sqlitem";
            else if (lu.StartsWith("AAA"))
                return "resources.csvitem";
            else if (lu.StartsWith("mqtt"))
                return typeof(MqttItem).FullName;
            else if (lu.StartsWith("modbusmaster"))
                return "resources.modbusmasteritem";
            else if (lu.StartsWith("opcxml."))
                return "resources.opcxmlitem";
            else if (RestApiServer.IsRestApiUrl(url) && (!url.Contains("443") || RestApiServer.Compatible(url, computer)))
            {
                return typeof(RestApiItem).FullName;
            }
            return "resources.opcitem";
        }

        #endregion

        #region Namespaces & statics

        /// <summary>
        /// ns and ss name the same SpreadsheetML namespace, and x is the Excel-specific namespace
        /// of the XML spreadsheet format.
        /// </summary>
        private static XNamespace ns = XNamespace.Get("urn:schemas-microsoft-com:office:spreadsheet");
        private static XNamespace ss = XNamespace.Get("urn:schemas-microsoft-com:office:spreadsheet");
        private static XNamespace x = XNamespace.Get("urn:schemas-microsoft-com:office:excel");
        /// <summary>
        /// Static, so its entries are shared by all callers and persist for the life of the
        /// process.
        /// </summary>
        private static Dictionary<string, Resource> LocationParents = new Dictionary<string, Resource>();
        private static string separator = "->";

        #endregion
        #region sub classes
        /// <summary>
        /// Column catalogue for spreadsheet and CSV import and export: maps header text to Column
        /// values and provides the predefined column sets.
        /// </summary>
        public sealed class ExcelColumns
        {
            readonly string name;
            readonly int value;
            public int Index { get { return value; } }
            public string Name { get { return name; } }

            // field count
            public static int Size
            {
                // Counts the type's public fields through reflection; the throwaway instance
                // exists only to reach GetType, and non-public fields are not counted.
                get
                { return new ExcelColumns(-1, "Size indicator").GetType().GetFields().Length; }
            }


            private ExcelColumns(int value, String name)
            {
                this.name = name;
                this.value = value;
            }



            /// <summary>
            /// The values are explicit and not in declaration order, and 12 and 19 are not
            /// assigned. Code that uses these numbers as indexes has to allow for those gaps.
            /// </summary>
            public enum Column
            {
                SourceComputer = 0,
                SourceServerAlias = 2,
                SourceProgID = 4,
                SourceAppID = 6,
                SourceItemName = 10,
                SourceItemAlias = 23,
                SourceItemID = 21,
                SourceDataType = 17,
                SourceServerType = 25,
                SourceItemLocation = 8,
                Expression = 20,
                UpdateRate = 13,
                DestinationComputer = 1,
                DestinationServerAlias = 3,
                DestinationProgID = 5,
                DestinationAppID = 7,
                DestinationItemName = 11,
                DestinationItemAlias = 24,
                DestinationItemID = 22,
                DestinationServerType = 18,
                DestinationDataType = 26,
                DestinationItemLocation = 9,
                CalculationName = 27,
                Value = 14,
                Quality = 15,
                Timestamp = 16,
                InputItem = 28,
                Query = 29,
                TableName = 30,
                EnableOnAdd = 31,
                Unknown = 32,
                Empty = 33,
                InputAliases = 34,
                SubscriptionState = 35,
                ServerState = 36,
                Port = 37,
                ModbusBackendInterfacee = 38,
                ModbusAddress = 39,
				SourceServerIdentifier = 40,
				DestinationServerIdentifier = 41,
                SourceMaxAge = 42,
                DestinationMaxAge = 43,
			}

            /// <summary>
            /// Header text to column. Several headers map to the same column, for example "Source
            /// Server" and "Source Server Name". The dictionary uses the default case-sensitive
            /// string comparer, and Unknown and Empty have no header.
            /// </summary>
            public static Dictionary<String, Column> Mappings = new Dictionary<String, Column>()
            {
                {"Source Computer", Column.SourceComputer },
                {"Destination Computer", Column.DestinationComputer },
                {"Source Server Name", Column.SourceServerAlias },
                {"Source Server", Column.SourceServerAlias },
                {"Destination Server Name", Column.DestinationServerAlias },
                {"Destination Server", Column.DestinationServerAlias },
                {"Source ProgID", Column.SourceProgID },
                {"Destination ProgID", Column.DestinationProgID },
                {"Source AppID", Column.SourceAppID },
                {"Destination AppID", Column.DestinationAppID },
                {"Source Item Location", Column.SourceItemLocation },
                {"Destination Item Location", Column.DestinationItemLocation },
                {"Source Item Name", Column.SourceItemName },
                {"Destination Item Name", Column.DestinationItemName },
                {"Source Item", Column.SourceItemName },
                {"Destination Item", Column.DestinationItemName },
                {"Update Rate", Column.UpdateRate },
                {"Value", Column.Value },
                {"Quality", Column.Quality },
                {"Timestamp", Column.Timestamp },
                {"Source Server Type", Column.SourceServerType },
                {"Destination Server Type", Column.DestinationServerType },
                {"Expression", Column.Expression },
                {"Source Item ID", Column.SourceItemID },
                {"Destination Item ID", Column.DestinationItemID },
                {"Source Item Alias", Column.SourceItemAlias },
                {"Destination Item Alias", Column.DestinationItemAlias },
                {"Source DataType", Column.SourceDataType },
                {"Destination DataType", Column.DestinationDataType },
                {"Calculation Name", Column.CalculationName },
                {"Input Aliases", Column.InputAliases },
                {"Input Item", Column.InputItem },
                { "Query", Column.Query},
				{ "TableName", Column.TableName},
                { "EnableOnAdd", Column.EnableOnAdd},
                { "Subscription State",Column.SubscriptionState  },
                { "Server State", Column.ServerState },
                { "Port", Column.Port },
                { "Modbus Backend Interface", Column.ModbusBackendInterfacee },
                { "Modbus Address", Column.ModbusAddress },
				{"Source Server Identifier", Column.SourceServerIdentifier },
				{"Destination Server Identifier", Column.DestinationServerIdentifier },
                {"Source Max Age", Column.SourceMaxAge },
                {"Destination Max Age", Column.DestinationMaxAge },
			};

            public static List<Column> BridgeColumns
            {
                // Each access builds a new list, so a caller can change what it receives without
                // affecting other callers.
                get => new List<Column>()
                {
                    Column.SourceComputer, Column.SourceServerAlias, Column.SourceProgID, Column.SourceAppID, Column.SourceItemName, Column.SourceItemAlias, Column.SourceItemID, Column.SourceItemLocation ,Column.SourceServerType, Column.SourceDataType, Column.Expression, Column.UpdateRate ,
                    Column.DestinationComputer, Column.DestinationServerAlias, Column.DestinationProgID, Column.DestinationAppID, Column.DestinationItemName, Column.DestinationItemAlias, Column.DestinationItemID, Column.DestinationItemLocation ,Column.DestinationServerType, Column.DestinationDataType,
                    Column.CalculationName, Column.InputAliases, Column.Value, Column.Quality, Column.Timestamp, Column.InputItem, Column.Query, Column.TableName, Column.EnableOnAdd
                };
                // The setter is private and discards its value, so the list cannot be replaced;
                // the same holds for the other column-set properties below.
                private set { }
            }

            public static List<Column> NewBridgeColumns
            {
                // The two columns a new bridge row is listed with: the destination server and the
                // item on it.
                get => new List<Column>()
                {
                    Column.DestinationProgID, Column.DestinationItemID

                };
                private set { }
            }

            public static List<Column> RegularItemColumns
            {
                // The full set of columns for a regular item sheet, including live value, quality,
                // timestamp and state columns.
                get => new List<Column>()
                {
                    Column.SourceComputer, Column.SourceServerAlias, Column.SourceProgID, Column.SourceAppID, Column.SourceItemLocation, Column.SourceItemName, Column.UpdateRate ,Column.SourceServerType
                    , Column.Value, Column.Quality, Column.Timestamp, Column.SourceItemID, Column.SourceItemAlias, Column.SourceDataType, Column.Query, Column.TableName, Column.EnableOnAdd, Column.ServerState, Column.SubscriptionState
                };
                private set { }
            }

            public static List<Column> RegularItemColumnsNew
            {
                // The two columns a new regular item row is listed with: the source server and the
                // item on it.
                get => new List<Column>()
                {
                  Column.SourceProgID, Column.SourceItemID
                };
                private set { }
            }

            public static List<Column> RegularItemColumnsDefaultSaveConfig
            {
                // Regular item columns for the default save layout. It identifies the server by
                // SourceServerIdentifier rather than by computer and ProgID, and adds a max-age
                // column.
                get => new List<Column>()
                {
                    Column.SourceServerIdentifier, Column.SourceItemID, Column.SourceServerAlias, Column.SourceItemName , Column.SourceDataType, Column.SourceItemLocation, Column.UpdateRate, Column.SourceMaxAge
                };
                private set { }
            }

            public static List<Column> BridgeItemColumnsDefaultSaveConfig
            {
                // Bridge columns for the default save layout: computer, ProgID, AppID, item, type
                // and data type for each side, without expression, value or calculation columns.
                get => new List<Column>()
                {
                    Column.SourceComputer, Column.SourceProgID, Column.SourceAppID, Column.SourceItemID, Column.SourceItemName, Column.SourceServerType, Column.SourceDataType ,Column.DestinationComputer,
                    Column.DestinationProgID, Column.DestinationAppID, Column.DestinationItemID, Column.DestinationItemName, Column.DestinationServerType, Column.DestinationDataType
                };
                private set { }
            }


            public override String ToString() { return name; }
        };




        /// <summary>
        /// Holds one parsed row keyed by Column, together with error and warning state.
        /// </summary>
        public class ExcelItemSetup
        {
            /// <summary>
            /// These flags are separate from the message strings: setting a message does not raise
            /// its flag, and raising a flag does not set a message.
            /// </summary>
            public bool ErrorOccurred;
            public bool WarningOccurred;
            public Dictionary<ExcelColumns.Column, string> ItemColumns;


            public ExcelItemSetup()
            {
                ItemColumns = new Dictionary<ExcelColumns.Column, string>();
            }
            public string Errors { get; private set; }
            public string Warnings { get; private set; }
            /// <summary>
            /// Replaces any earlier error text rather than appending to it; SetWarningString does
            /// the same for warnings.
            /// </summary>
            public void SetErrorString(string serror)
            {
                Errors = serror;
            }
            public void SetWarningString(string swarning)
            {
                Warnings = swarning;
            }


        }

        /// <summary>
        /// Record for one row of a CsvHelper-read mapping table that pairs an input text with an
        /// output text.
        /// </summary>
        public class ItemMap
        {
            public enum eDescriptor { Prefix, Suffix, Replace }

            /// <summary>
            /// Optional lets the Computer header be missing from the file without CsvHelper failing
            /// the read.
            /// </summary>
            [CsvHelper.Configuration.Attributes.Optional]
            public string Computer { get; set; }
            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Server Prog ID")]
            public string ServerProgID { get; set; }
            /// <summary>
            /// When the Descriptor column is absent, Replace is used.
            /// </summary>
            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.DefaultAttribute(eDescriptor.Replace)]
            public eDescriptor Descriptor { get; set; }
            /// <summary>
            /// Input and Output carry no Optional attribute, so CsvHelper treats their headers as
            /// required.
            /// </summary>
            public string Input { get; set; }
            public string Output { get; set; }
        }

        public partial class CsvBridgeFile
        {
            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Source Computer")]
            public string SourceComputer { get; set; }
            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Source ProgID", "Source ProgID", "Source Prog ID")]
            public string SourceProgID { get; set; }
            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Source Server Identifier", "Source ServerIdentifier", "Source Server ID")]
            public string SourceServerIdentifier { get; set; }
            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Source Item ID")]
            public string SourceItemID { get; set; }

        }

        #endregion
    }
}
