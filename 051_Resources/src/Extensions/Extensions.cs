/*
 * Extension methods that turn the resource model (computers, servers, branches, items) into
 * identifier strings, readable property dumps and server descriptors, plus enum-flag helpers and a
 * converter from stored credentials to an OPC UA user identity. GetDatapoolIdentifier builds a
 * path by recursing from an item or branch up to its server and computer, joining the parts with
 * the separator. It picks each part through GetIdentifier, GetItemIdentifier, GetProgIDIdentifier
 * and IsDatapool. GetPropertiesAsString dispatches on the runtime type and joins "Name: value "
 * pairs built by NameValuePairAsString. Four static concurrent dictionaries cache enum-to-string
 * results, shared by every thread for the life of the process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using CommonInterfaces;
using static CommonInterfaces.Utilities;
using Opc.Ua;
using Resources.InterProcess;
using Column = Resources.InterProcess.Excelxml.ExcelColumns.Column;
using ParameterConstants = Resources.InterProcess.xmlServer.ParameterConstants;
using ServerType = CommonInterfaces.Utilities.ServerType;

namespace Resources.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Builds one pair followed by a trailing space, so successive pairs can be concatenated
        /// directly. With quotes the value is wrapped in double quotes: name "Alias" and value
        /// Pump1 give Alias: "Pump1" followed by a space. A null value interpolates as empty text.
        /// </summary>
        private static string NameValuePairAsString(string name, object value, bool quotes = false)
        {
            if (quotes) return $@"{name}: ""{value}"" ";
            return $@"{name}: {value} ";
        }

        /// <summary>
        /// Gets the OPC identifier for a resource.
        /// </summary>
        /// <returns>The identifier base on resource type.</returns>
        /// <param name="resource">Resource.</param>
        /// <param name="localized">Localized.</param>
        /// <param name="separator"></param>
        public static string GetDatapoolIdentifier(this Resource resource, bool localized = true, string separator = "->")
        {
            // Cases are tested top to bottom. Computers end the recursion with their BrowsePath;
            // the server, branch and item cases below build on it.
            switch (resource)
            {
                case EComputer computer:
                    return computer.BrowsePath;
                case EServer server:
                    switch (server)
                    {
                        case MqttServerSubscriber _:
                            // MQTT subscribers are identified by their URL alone, whatever the
                            // locality.
                            if (localized || server.Computer.IsLocal) return server.Url;
                            return server.Url;
                        case HDAServer _:
                        case AEServer _:
                            var u = new Uri(server.Url);
                            var serverRoot = new UriBuilder(u.Scheme, u.Segments[1].Trim(new char[] {'/'}))
                                .ToString().Trim(new char[] {'/'});
                            // When localized is set, or the computer is local, the bare root is
                            // returned. Otherwise it is prefixed with the computer BrowsePath and
                            // the separator.
                            if (localized || server.Computer.IsLocal) return serverRoot;
                            return server.Computer.BrowsePath + separator + serverRoot;
                        default:
                            // The local form uses GetProgIDIdentifier, while the remote form uses
                            // GetIdentifier, and the two can differ. For example, a CSV bundle
                            // server gives its UserFriendlyName locally but its URL with ".oea"
                            // remotely.
                            if (localized || server.Computer.IsLocal)
                            {
                                return server.GetProgIDIdentifier();
                            }

                            return server.Computer.BrowsePath + separator + server.GetIdentifier();
                    }
                case EBranch branch:
                    if (branch.Server.IsDatapool()) return branch.BrowsePath;
                    return branch.Server.GetDatapoolIdentifier(localized, separator) + separator + branch.GetIdentifier();
                case EItem item:
                    // This check runs before any type-specific handling. A browse path containing
                    // that marker is returned directly with every "Forward item." text removed,
                    // with no server prefix.
                    if (item.BrowsePath.Contains("ns=3;s=Forward item.bridging"))
                        return item.BrowsePath.Replace("Forward item.", string.Empty);
                    switch (item)
                    {
                        case RestApiItem _:
                            // REST API items carry their own complete path in ApiBrowsePath and
                            // skip the server prefix.
                            return ((RestApiItem) item).ApiBrowsePath;
                        default:
                            if (item.Server.IsDatapool()) return item.BrowsePath;
                            // Same pattern as for branches, but the last part comes from
                            // GetItemIdentifier, which prefers a non-empty BrowsePathAlias.
                            return item.Server.GetDatapoolIdentifier(localized, separator) + separator + item.GetItemIdentifier();
                    }

                default:
                    // A resource of any other type yields an empty string rather than an
                    // exception.
                    return string.Empty;
            }
        }


        /// <summary>
        /// Returns the type of resource.
        /// </summary>
        /// <returns>The schema.</returns>
        private static string GetSchema(Resource resource)
        {
            // Branch and item are the only two schemas. Any other resource throws
            // NotImplementedException naming its type, and a null resource fails on GetType.
            if (resource is EBranch) return "branch";
            if (resource is EItem) return "item";

            throw new NotImplementedException("Resource type " + resource.GetType().Name + " is not supported.");
        }

        /// <summary>
        /// Writes nine pairs in a fixed order. DataType is read with a null-conditional, so a
        /// missing type prints an empty value instead of throwing.
        /// </summary>
        public static string GetPropertiesAsString(this ItemProperties properties, bool quotes = false)
        {
            var result = string.Empty;
            result += NameValuePairAsString(nameof(properties.Value), properties.GetValueAsString(), quotes);
            result += NameValuePairAsString(nameof(properties.UseStatusCode), properties.UseStatusCode, quotes);
            result += NameValuePairAsString(nameof(properties.StatusCode), properties.GetQuality(), quotes);
            result += NameValuePairAsString(nameof(properties.DataType), properties.DataType?.Name, quotes);
            result += NameValuePairAsString(nameof(properties.ResultID), properties.ResultID, quotes);
            result += NameValuePairAsString(nameof(properties.ServerTimestamp), properties.ServerTimestamp, quotes);
            result += NameValuePairAsString(nameof(properties.SourceTimestamp), properties.SourceTimestamp, quotes);
            result += NameValuePairAsString(nameof(properties.Writeable), properties.Writeable, quotes);
            result += NameValuePairAsString(nameof(properties.Description), properties.Description, quotes);

            return result;
        }

        /// <summary>
        /// Converts the public properties of a resource.
        /// </summary>
        /// <returns>The public properties of the resource as a string.</returns>
        public static string GetPropertiesAsString(this object instance, bool quotes = false)
        {
            var result = string.Empty;

            // Type patterns are tried in order, so an object matching several cases uses the first
            // one. A null instance matches none and reaches the default case, where GetType
            // throws.
            switch (instance)
            {
                case Resource resource:
                    result += NameValuePairAsString(nameof(resource.Alias), resource.Alias, quotes);
                    result += NameValuePairAsString(nameof(resource.BrowsePath), resource.BrowsePath, quotes);
                    result += NameValuePairAsString(nameof(resource.BrowsePathAlias), resource.BrowsePathAlias, quotes);
                    result += NameValuePairAsString(nameof(resource.UserFriendlyName), resource.UserFriendlyName, quotes);
                    result += NameValuePairAsString(nameof(resource.BState), resource.BState, quotes);

                    // Adds type-specific pairs after the five common ones. A Resource that is not
                    // a server, branch or item gets only the common five.
                    switch (resource)
                    {
                        case EServer _:
                            var server = resource as EServer;
                            result += NameValuePairAsString(nameof(server.Url), server.Url, quotes);
                            result += NameValuePairAsString(nameof(server.ProgID), server.ProgID, quotes);
                            result += NameValuePairAsString(nameof(server.State), server.State, quotes);
                            break;
                        case EBranch _:
                            var branch = resource as EBranch;
                            // Branches report counts of child branches and items, not their
                            // contents, so the output stays short for large trees.
                            result += NameValuePairAsString(nameof(branch.Branches), branch.Branches.Count, quotes);
                            result += NameValuePairAsString(nameof(branch.HasItems), branch.HasItems, quotes);
                            result += NameValuePairAsString(nameof(branch.Items), branch.Items.Count, quotes);
                            break;
                        case EItem _:
                            var item = resource as EItem;
                            // The quotes flag is not passed on here, so the nested item properties
                            // always print unquoted.
                            result += item.Properties.GetPropertiesAsString();
                            break;
                    }

                    break;
                case ItemContainer container:
                    // Container.Item is dereferenced directly, so a container without an item
                    // throws here.
                    result += NameValuePairAsString(nameof(container.Item), container.Item.BrowsePath, quotes);
                    result += NameValuePairAsString(nameof(container.Value), container.GetValueAsString(), quotes);
                    result += NameValuePairAsString(nameof(container.StatusCode), container.GetQuality(), quotes);
                    result += NameValuePairAsString(nameof(container.QualitySpecified), container.QualitySpecified,
                        quotes);
                    result += NameValuePairAsString(nameof(container.ServerTimeStamp), container.ServerTimeStamp,
                        quotes);
                    result += NameValuePairAsString(nameof(container.ServerTimestampSpecified),
                        container.ServerTimestampSpecified, quotes);
                    result += NameValuePairAsString(nameof(container.SourceTimeStamp), container.SourceTimeStamp,
                        quotes);
                    result += NameValuePairAsString(nameof(container.SourceTimestampSpecified),
                        container.SourceTimestampSpecified, quotes);
                    break;
                case ItemProperties container:
                    // As with items, quotes is not forwarded, so these pairs print unquoted.
                    result += container.GetPropertiesAsString();
                    break;
                case ISubscription container:
                    result += NameValuePairAsString(nameof(container.Name), container.Name, quotes);
                    result += NameValuePairAsString(nameof(container.Alias), container.Alias, quotes);
                    result += NameValuePairAsString(nameof(container.Enabled), container.Enabled, quotes);
                    result += NameValuePairAsString(nameof(container.UpdateRate), container.UpdateRate, quotes);
                    result += NameValuePairAsString(nameof(container.Items), container.Items.Count, quotes);
                    break;
                default:
                    // Reflection fallback for other objects. A property is printed only if it has
                    // a public setter (GetSetMethod(true) also finds non-public setters, which are
                    // then rejected) and a value type. Reference types such as strings are
                    // skipped: public int Count { get; set; } = 3 yields "Count: 3 ", while a
                    // string Name is omitted.
                    var type = instance.GetType();
                    var props = type.GetProperties();
                    foreach (var prop in props)
                    {
                        var setMethod = prop.GetSetMethod(true);
                        if (setMethod == null || !setMethod.IsPublic) continue;
                        if (!prop.PropertyType.IsValueType && !prop.PropertyType.IsEnum) continue;
                        result += NameValuePairAsString(prop.Name, prop.GetValue(instance), quotes);
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Maps each column to a spaced display label. Any value not listed falls back to the enum
        /// member name through ToString.
        /// </summary>
        public static string ToFriendlyString(this Column me)
        {
            switch (me)
            {
                case Column.SourceComputer:
                    return "Source Computer";
                case Column.DestinationComputer:
                    return "Destination Computer";
                case Column.SourceServerAlias:
                    return "Source Server Name";
                case Column.DestinationServerAlias:
                    return "Destination Server Name";
                case Column.SourceProgID:
                    return "Source ProgID";
                case Column.DestinationProgID:
                    return "Destination ProgID";
                case Column.SourceAppID:
                    return "Source AppID";
                case Column.DestinationAppID:
                    return "Destination AppID";
                case Column.SourceItemLocation:
                    return "Source Item Location";
                case Column.DestinationItemLocation:
                    return "Destination Item Location";
                case Column.SourceItemName:
                    return "Source Item Name";
                case Column.DestinationItemName:
                    return "Destination Item Name";
                case Column.UpdateRate:
                    return "Update Rate";
                case Column.Value:
                    return "Value";
                case Column.Quality:
                    return "Quality";
                case Column.Timestamp:
                    return "Time Stamp";
                case Column.SourceServerType:
                    return "Source Server Type";
                case Column.DestinationServerType:
                    return "Destination Server Type";
                case Column.Expression:
                    return "Expression";
                case Column.SourceItemID:
                    return "Source Item ID";
                case Column.DestinationItemID:
                    return "Destination Item ID";
                case Column.SourceItemAlias:
                    return "Source Item Alias";
                case Column.DestinationItemAlias:
                    return "Destination Item Alias";
                case Column.SourceDataType:
                    return "Source DataType";
                case Column.DestinationDataType:
                    return "Destination DataType";
                case Column.CalculationName:
                    return "Calculation Name";
                case Column.InputItem:
                    return "Input Item";
                case Column.SubscriptionState:
                    return "Subscription State";
                case Column.ServerState:
                    return "Server State";
                case Column.SourceServerIdentifier:
                    return "Source Server Identifier";
                case Column.DestinationServerIdentifier:
                    return "Destination Server Identifier";
                case Column.SourceMaxAge:
                    return "Source Max Age";
                case Column.DestinationMaxAge:
                    return "Destination Max Age";
                default:
                    return me.ToString();
            }
        }

        /// <summary>
        /// Deferred LINQ projection: GetServeridentifier runs for each element only as the result
        /// is enumerated.
        /// </summary>
        public static IEnumerable<string> GetServeridentifiers(this IEnumerable<XElement> xservlist) =>
            from xserv in xservlist
            select GetServeridentifier(xserv);

        public static string
            GetServeridentifier(
                this XElement xserv)
        {
            // The Type attribute text is compared case-sensitively with class names via nameof to
            // pick the identifying attribute. URL is used for Xi, UA, SQL archive, CSV archive,
            // MQTT, REST and CSV bundle servers. Name is used for redundant, virtual and data
            // transfer servers, GUID for OPC, and ProgID for Arduino and any unlisted type. A
            // missing Type or chosen attribute throws on .Value.
            if (xserv.Attribute(ParameterConstants.Type).Value == nameof(XiServer)
                || xserv.Attribute(ParameterConstants.Type).Value == nameof(UAServer))
                return xserv.Attribute(ParameterConstants.URL).Value;
            if (xserv.Attribute(ParameterConstants.Type).Value == nameof(ArduinoServer))
                return xserv.Attribute(ParameterConstants.ProgID).Value;
            if (xserv.Attribute(ParameterConstants.Type).Value == nameof(SQLArchiveServer))
                return xserv.Attribute(ParameterConstants.URL).Value;
            if (xserv.Attribute(ParameterConstants.Type).Value == nameof(RedundantServer))
                return xserv.Attribute(ParameterConstants.Name).Value;
            if (xserv.Attribute(ParameterConstants.Type).Value == nameof(EVirtualServer))
                return xserv.Attribute(ParameterConstants.Name).Value;
            if (xserv.Attribute(ParameterConstants.Type).Value == nameof(DataTransferEngine))
                return xserv.Attribute(ParameterConstants.Name).Value;
            if (xserv.Attribute(ParameterConstants.Type).Value == nameof(CSVSArchiveServer))
                return xserv.Attribute(ParameterConstants.URL).Value;
            if (xserv.Attribute(ParameterConstants.Type).Value == nameof(MqttServerPublisher))
                return xserv.Attribute(ParameterConstants.URL).Value;
            if (xserv.Attribute(ParameterConstants.Type).Value == nameof(MqttServerSubscriber))
                return xserv.Attribute(ParameterConstants.URL).Value;
            if (xserv.Attribute(ParameterConstants.Type).Value == nameof(RestApiServer))
                return xserv.Attribute(ParameterConstants.URL).Value;
            if (xserv.Attribute(ParameterConstants.Type).Value == nameof(CSVBundleServer))
                return xserv.Attribute(ParameterConstants.URL).Value;
            if (xserv.Attribute(ParameterConstants.Type).Value == nameof(OPCServer))
                return xserv.Attribute(ParameterConstants.GUID).Value;
            return xserv.Attribute(ParameterConstants.ProgID).Value;
        }

        /// <summary>
        /// Called with instance syntax, Enum's own instance HasFlag binds first, so this version
        /// runs only when called as a static method. A null variable gives false, and a null value
        /// throws. Enum.IsDefined throws if value's type differs from variable's and returns false
        /// for an undefined value, which also throws here. Then every bit of value must be set:
        /// 0110 with 0010 gives true, 0110 with 0011 gives false.
        /// </summary>
        public static bool HasFlag(this Enum variable, Enum value)
        {
            if (variable == null)
                return false;

            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // If enum value is undefined and not a bit field value fail
            if (!Enum.IsDefined(variable.GetType(), value))
            {
                throw new ArgumentException(
                    string.Format(
                        "Enumeration type mismatch.  The flag is of type '{0}', was expecting '{1}'.",
                        value.GetType(),
                        variable.GetType()));
            }

            // The ulong conversion throws OverflowException for a negative underlying value.
            ulong value2 = Convert.ToUInt64(value);
            return (Convert.ToUInt64(variable) & value2) == value2;
        }

        public static bool IsSpecialQuality(this ItemContainer container)
        {
            // Rebuilds an OPC UA StatusCode from the container's raw code. The result is true only
            // when the code is Bad and its FlagBits, cast to int, is a defined SpecialQuality
            // member.
            var sc = new StatusCode(container.StatusCode.Code);
            return StatusCode.IsBad(sc) && Enum.IsDefined(typeof(CSVSArchiveServer.SpecialQuality), (int) sc.FlagBits);
        }

        public static string GetIdentifier(this EBranch resource)
        {
            // OPC branches use BranchID and UA branches use the string form of their NodeId.
            // Redundant and all other branches fall back to BrowsePath.
            switch (resource)
            {
                case OPCBranch opcBranch:
                    return opcBranch.BranchID;
                case UABranch uaBranch:
                    return uaBranch.NodeIdentifier.NodeId.ToString();
                case RedundantBranch redundantBranch:
                    return redundantBranch.BrowsePath;
                default:
                    return resource.BrowsePath;
            }
        }

        public static string GetItemIdentifier(this EItem item)
        {
            // A non-empty BrowsePathAlias wins over every type-specific identifier, including a UA
            // NodeId.
            if (!string.IsNullOrEmpty(item.BrowsePathAlias))
            {
                return item.BrowsePathAlias;
            }

            switch (item)
            {
                case UAItem uaItem:
                    return uaItem.Item.NodeId.ToString();
                case ExcelItem excelItem:
                    return excelItem.ID;
                case SQLItem sqlItem:
                    return sqlItem.Alias;
                default:
                    return item.BrowsePath;
            }
        }

        public static string GetIdentifier(this EServer serv)
        {
            // Checks run in order and the first match wins, so placement matters wherever one
            // class derives from another.
            if (serv is UAServer server) return server.Url;
            if (serv is OPCServer oPCServer) return oPCServer.ProgID;
            if (serv is XiServer xiServer) return xiServer.Url;
            if (serv is UAServerMimic mimic)
                return mimic.Description; // needs to be here so we can discern between Mimic and UA server (at this time they have just the opc.tcp and desciption.
            if (serv is MqttServerPublisher) return serv.Url;
            if (serv is MqttServerSubscriber) return serv.Url;
            if (serv is AzureServer) return serv.Url;
            if (serv is ArduinoServer ardServer) return ardServer.ProgID;
            if (serv is RedundantServer redServer) return redServer.ProgID;
            if (serv is EVirtualServer virtServer) return virtServer.UserFriendlyName;
            if (serv is DataTransferEngine dteServer) return dteServer.UserFriendlyName;
            // CSV archive servers are excluded here so they reach the plain-URL branch below
            // without the ".oea" suffix.
            if (serv is CSVBundleServer csv && !(serv is CSVSArchiveServer))
            {
                // The suffix is added unless ".oea" already appears anywhere in the URL (Contains,
                // not EndsWith). "C:\data\plant" becomes "C:\data\plant.oea", while
                // "C:\data\plant.oea" is unchanged.
                if (csv.Url.Contains(".oea")) return csv.Url;
                return csv.Url + ".oea";
            }

            if (serv is CSVReadServer)
            {
                if (serv.Url.Contains(".oea")) return serv.Url;
                return serv.Url + ".oea";
            }

            if (serv is CSVSArchiveServer)
            {
                return serv.Url;
            }

            // Fallback for unlisted types. The null-conditional returns null when ProgID is null.
            return serv.ProgID?.ToString();
        }

        public static ServerInfo GetServerCOMInfo(this EServer server)
        {
            // The comparison text is lower-cased before EndsWith, which is case-sensitive, so only
            // a UA URL ending in the lower-case form matches and gets the fixed descriptor below.
            if (server is UAServer && server.Url.EndsWith("/OpcExpert".ToLower()))
            {
                return new ServerInfo
                {
                    ProgID = "OPC.Expert.Classic.Server",
                    GUID = "AAAAAAAA-BBBB-CCCC-DDDD-141126000000",
                    Description = "OPC Expert Classic Server",
                    Type = ServerType.RTFilter,
                    Vendor = "Sample Automation Vendor"
                };
            }

            // Otherwise the descriptor is copied from the server, with AppID rendered as text.
            var info = new ServerInfo
            {
                GUID = server.AppID.ToString(),
                ProgID = server.ProgID,
                Description = server.Description,
                InstallType = server.InstallType
            };
            // Vendor is set only for non-standalone installs or redundant servers; otherwise it
            // keeps the default value of ServerInfo.
            if (server.InstallType != ServerConnectionType.Standalone || server is RedundantServer)
                info.Vendor = "Sample Automation Vendor";

            // Type is taken from the first matching class of these five. Any other server leaves
            // Type at its default value.
            if (server is UAServer) info.Type = ServerType.UA;
            else if (server is XiServer) info.Type = ServerType.Xi;
            else if (server is OPCServer) info.Type = ServerType.RTFilter;
            else if (server is RedundantServer) info.Type = ServerType.Redundant;
            else if (server is HDAServer) info.Type = ServerType.Historical;


            return info;
        }

        public static string GetProcessName(this EServer server)
        {
            // The AppID is wrapped in braces before each registry-style lookup on the computer,
            // and surrounding double quotes are stripped from the returned path.
            var localPath = server.Computer.GetLocalPath("{" + server.AppID + "}");
            localPath = localPath.TrimStart('"').TrimEnd('"');
            var process = "";
            // With no local path, the in-process location is tried. A non-empty in-process
            // location leaves the process name empty. When that is empty too, the executable is
            // resolved through the service name lookup and GetServerExe.
            if (string.IsNullOrEmpty(localPath))
            {
                localPath = server.Computer.GetInProcLocation("{" + server.AppID + "}");
                if (localPath != "")
                {
                    var appid = server.Computer.GetAppID("{" + server.AppID + "}");
                }
                else
                {
                    localPath = server.Computer.GetServiceName("{" + server.AppID + "}");
                    var appid = server.Computer.GetAppID("{" + server.AppID + "}");
                    process = server.Computer.GetServerExe(appid);
                }
            }
            else
            {
                // For a local server path the process name is just the file name: a path ending in
                // "\bin\srv.exe" gives "srv.exe".
                process = Path.GetFileName(localPath);

                var appid = server.Computer.GetAppID("{" + server.AppID + "}");
            }


            return process;
        }

        /// <summary>
        /// Gets the Servers identifer. Should be the URL or Alias
        /// </summary>
        /// <returns>The identifier.</returns>
        /// <param name="serv">Serve.</param>
        public static string GetProgIDIdentifier(this EServer serv)
        {
            // Checks run in order and the first match wins. CSV bundle and CSV read servers use
            // UserFriendlyName, UA and Xi servers use their URL, and everything else uses ProgID.
            if (serv is UAServer) return serv.Url;
            if (serv is XiServer xiServer) return xiServer.Url;
            if (serv is ArduinoServer ardServer) return ardServer.ProgID;
            if (serv is RedundantServer) return serv.ProgID;
            if (serv is CSVBundleServer || serv is CSVReadServer) return serv.UserFriendlyName;
            if (serv is SQLArchiveServer sqlServer) return serv.ProgID.ToString();
            return serv.ProgID.ToString();
        }

        public static bool IsDatapool(this EServer server)
        {
            // True only for a UA server whose Description equals the first text exactly, or equals
            // the compact form after lower-casing. A null Description fails on ToLower once the
            // first comparison is false.
            return server is UAServer uaServer && (uaServer.Description == "OPC Expert UA Server" ||
                                                   uaServer.Description.ToLower() == "opcexpertuaserver");
        }

        public static bool IsExpertPlugin(this EServer server)
        {
            // Delegates entirely to Interfaces.IsExpertURL on the server URL.
            return Interfaces.IsExpertURL(server.Url);
        }

        public static EComputer.BrowseType GetBrowseType(this EServer server)
        {
            // The first matching class decides the browse type. Unmatched servers get
            // BrowseType.All.
            if (server is AEServer) return EComputer.BrowseType.AE;
            if (server is CSVBundleServer) return EComputer.BrowseType.CSV;
            if (server is OPCServer) return EComputer.BrowseType.DA;
            if (server is HDAServer) return EComputer.BrowseType.HDA;
            if (server is UAServer) return EComputer.BrowseType.UA;
            if (server is XiServer) return EComputer.BrowseType.Xi;
            if (server is MqttServerSubscriber) return EComputer.BrowseType.MQTT;
            if (server is RestApiServer) return EComputer.BrowseType.REST;
            if (server is OpcXmlServer) return EComputer.BrowseType.XMLDA;
            return EComputer.BrowseType.All;
        }

        public static bool IsThis(this EComputer computer, string identifier)
        {
            // An identifier that parses as an IP address is compared, in normalized string form,
            // against each address the computer resolves. Any other identifier must equal
            // BrowsePath exactly, case included. An IP with no match falls through to false.
            if (IPAddress.TryParse(identifier, out var ip))
            {
                var list = computer.ResolveIPAddresses();
                foreach (var ref_ip in list)
                {
                    if (ref_ip.ToString() == ip.ToString()) return true;
                }
            }
            else
            {
                return computer.BrowsePath == identifier;
            }

            return false;
        }


        /// <summary>
        /// One cache per enum type, filled lazily by GetOrAdd, so repeated calls reuse the stored
        /// string instead of calling ToString again. Under contention the factory may run more than
        /// once, but only one value is stored per key.
        /// </summary>
        private static readonly ConcurrentDictionary<EVirtualItem.eBridgeStatus, string> _eBridgeStatuscache =
            new ConcurrentDictionary<EVirtualItem.eBridgeStatus, string>();

        private static readonly ConcurrentDictionary<EVirtualItem.eBridgeState, string> _eBridgeStatecache =
            new ConcurrentDictionary<EVirtualItem.eBridgeState, string>();

        private static readonly ConcurrentDictionary<EVirtualItem.Direction, string> _EVirtualItem_Directioncache =
            new ConcurrentDictionary<EVirtualItem.Direction, string>();

        private static readonly ConcurrentDictionary<EVirtualItem.ExpressionType, string>
            _EVirtualItem_ExpressionTypecache =
                new ConcurrentDictionary<EVirtualItem.ExpressionType, string>();

        public static string ToStringCached(this EVirtualItem.eBridgeStatus value)
        {
            return _eBridgeStatuscache.GetOrAdd(value, v => v.ToString());
        }

        public static string ToStringCached(this EVirtualItem.eBridgeState value)
        {
            return _eBridgeStatecache.GetOrAdd(value, v => v.ToString());
        }

        public static string ToStringCached(this EVirtualItem.Direction value)
        {
            return _EVirtualItem_Directioncache.GetOrAdd(value, v => v.ToString());
        }

        public static string ToStringCached(this EVirtualItem.ExpressionType value)
        {
            return _EVirtualItem_ExpressionTypecache.GetOrAdd(value, v => v.ToString());
        }

        /// <summary>
        /// Throws ArgumentException when T is not an enum or, if withFlags is set, lacks
        /// FlagsAttribute. Every caller in this class passes true.
        /// </summary>
        private static void CheckIsEnum<T>(bool withFlags)
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException($"Type '{typeof(T).FullName}' is not an enum");

            if (withFlags && !Attribute.IsDefined(typeof(T), typeof(FlagsAttribute)))
                throw new ArgumentException($"Type '{typeof(T).FullName}' doesn't have the 'Flags' attribute");
        }

        /// <summary>
        /// True when any bit of flag is set, unlike HasFlag above, which needs all of them. Value
        /// 0101 with flag 0110 gives 0100, so the result is true. A zero flag is never reported
        /// set.
        /// </summary>
        public static bool IsFlagSet<T>(this T value, T flag) where T : struct
        {
            CheckIsEnum<T>(true);
            // Conversion to long throws OverflowException for a ulong-backed value above
            // long.MaxValue.
            long lValue = Convert.ToInt64(value);
            long lFlag = Convert.ToInt64(flag);
            return (lValue & lFlag) != 0;
        }

        public static IEnumerable<T> GetFlags<T>(this T value) where T : struct
        {
            CheckIsEnum<T>(true);
            // Because this is an iterator, CheckIsEnum runs only when enumeration starts, not at
            // the call. Each declared member sharing a bit with value is yielded, so composite
            // members appear too and zero-valued members never do.
            foreach (T flag in Enum.GetValues(typeof(T)).Cast<T>())
            {
                if (value.IsFlagSet(flag))
                    yield return flag;
            }
        }

        public static T SetFlags<T>(this T value, T flags, bool on) where T : struct
        {
            CheckIsEnum<T>(true);
            long lValue = Convert.ToInt64(value);
            long lFlag = Convert.ToInt64(flags);
            // Setting ORs the bits in, clearing ANDs with their complement. For value 0011 and
            // flags 0110, on gives 0111 and off gives 0001. The result is converted back to T
            // through Enum.ToObject.
            if (on)
            {
                lValue |= lFlag;
            }
            else
            {
                lValue &= (~lFlag);
            }

            return (T) Enum.ToObject(typeof(T), lValue);
        }

        public static T SetFlags<T>(this T value, T flags) where T : struct
        {
            return value.SetFlags(flags, true);
        }

        public static T ClearFlags<T>(this T value, T flags) where T : struct
        {
            return value.SetFlags(flags, false);
        }

        public static T CombineFlags<T>(this IEnumerable<T> flags) where T : struct
        {
            CheckIsEnum<T>(true);
            // Starting from zero means an empty sequence yields the zero value of T.
            long lValue = 0;
            foreach (T flag in flags)
            {
                long lFlag = Convert.ToInt64(flag);
                lValue |= lFlag;
            }

            return (T) Enum.ToObject(typeof(T), lValue);
        }

        public static string GetValueAsString(this ItemVQT item)
        {
            return item.GetValueAsString();
        }

        /// <summary>
        /// Search through we a dictionary item exists and returns its key
        /// </summary>
        /// <param name="dictionary">The dictionary to search through</param>
        /// <param name="item">The EItem we want the key for</param>
        /// <param name="key">The resulting key</param>
        public static bool TryGetKeyOf(this SafeDictionary<uint, EItem> dictionary, EItem item, out uint key)
        {
            // Linear scan comparing values with ==; the first matching pair in enumeration order
            // supplies the key. On failure key is 0, so callers must check the return value, since
            // 0 can also be a real key.
            key = 0;
            foreach (var pair in dictionary)
            {
                if (pair.Value == item)
                {
                    key = pair.Key;
                    return true;
                }
            }

            return false;
        }

        public static bool Match(this List<EServer> collection, EServer server, out EServer result)
        {
            result = null;
            foreach (var _server in collection)
            {
                // The identifier match is case-insensitive: two UA servers whose URLs differ only
                // in case match. The runtime types must also be identical, so a UA server and a Xi
                // server with the same URL do not. The first hit ends the loop.
                if (_server.GetProgIDIdentifier().ToLower() == server.GetProgIDIdentifier().ToLower())
                {
                    if (_server.GetType() == server.GetType())
                    {
                        result = _server;
                        break;
                    }
                }
            }

            return result != null;
        }

        public static bool HasCsvServerOLD(this List<EServer> collection, CSVBundleServer server)
        {
            // Convenience overload that discards the matched server.
            return collection.HasCsvServerOLD(server, out _);
        }

        public static bool HasCsvServerOLD(this List<EServer> collection, CSVBundleServer server, out EServer result)
        {
            result = null;
            // A null collection throws NullReferenceException explicitly before any comparison.
            if (collection == null)
            {
                throw new NullReferenceException();
            }

            foreach (var _server in collection)
            {
                if (_server.GetProgIDIdentifier().ToLower() != server.GetProgIDIdentifier().ToLower()) continue;

                if (!(_server is CSVBundleServer _csv)) continue;

                // Beyond the identifier, a match needs the same Settings (compared with ==), the
                // same AppID and the same exact type. Only CSVBundleServer entries can match.
                if (_csv.Settings == server.Settings)
                {
                    if (_server.AppID == server.AppID && _server.GetType() == server.GetType())
                    {
                        result = _server;
                        return true;
                    }
                }
            }

            return false;
        }

        public static UserIdentity GetUserIdentity(this ServerCredentials credentials)
        {
            X509Certificate2 x509 = null;
            // Username and password credentials use Address as the user name.
            switch (credentials.Type)
            {
                case ServerCredentials.CredentialType.UsernamePassword:
                    return new UserIdentity(credentials.Address, credentials.Password);
                case ServerCredentials.CredentialType.Certificate:
                    // With no private key path, a PFX file at PublicKeyPath is tried first, then a
                    // plain certificate load. With a private key path, both files are loaded as a
                    // pair. A failed load breaks out to the parameterless identity below.
                    if (string.IsNullOrEmpty(credentials.PrivateKeyPath))
                    {
                        if (CertificateHelper.IsPfx(credentials.PublicKeyPath) &&
                            CertificateHelper.TryLoadPfxCertificate(credentials.PublicKeyPath, out var _pkcs12Certificate))
                        {
                            return new UserIdentity(_pkcs12Certificate);
                        }

                        if (CertificateHelper.TryLoadCertificate(credentials.PublicKeyPath, ref x509))
                        {
                            return new UserIdentity(x509);
                        }
                    }
                    else
                    {
                        if (CertificateHelper.TryLoadPfx(credentials.PublicKeyPath, credentials.PrivateKeyPath,
                            out var _pfxCertificate))
                        {
                            return new UserIdentity(_pfxCertificate);
                        }
                    }

                    break;
                default:
                    // For any other type, the stored data decides the case: username and password
                    // take precedence over certificate paths. When neither is present, the
                    // parameterless UserIdentity is returned.
                    if (credentials.HasUsernamePassword()) goto case ServerCredentials.CredentialType.UsernamePassword;
                    if (credentials.HasCertificatePaths()) goto case ServerCredentials.CredentialType.Certificate;
                    break;
            }

            return new UserIdentity();
        }
    }
}
