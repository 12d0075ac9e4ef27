/*
 * Turns rows of a bridge export file into server, branch and item resources. CreateServer reads
 * the current header set through a CsvBridgeFile, and CreateServerOld reads the legacy column
 * dictionary. Both take the source or destination side of a row, infer a missing server type from
 * the shape of the progID, normalise the appID, build the matching EServer subclass and tag it as
 * discovered from a CSV file. CheckForBranches then walks a "->"-separated location under that
 * server. It reuses or adds one branch per level in the server's shared Branches collections and
 * returns the chain from root to leaf. CreateItemFromServerType and CreateDiagnosticItem build the
 * leaf items that sit under those servers and branches.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Debugging;
using Opc;
using Resources.Extensions;


using Opc.Ua.Configuration;
using Opc.Ua;
using Xi.Common.Support;
using System.Management;
using Opc.Ua.Security.Certificates;
using System.Runtime.Remoting.Messaging;
using System.CodeDom;
using System.ServiceProcess;
using System.ServiceModel;
using Opc.Ua.Client;
using EasyModbus;

namespace Resources.InterProcess
{
    public partial class Excelxml
    {
        #region ResourceTools

        /// <summary>
        /// Creates a Server resource based on the Core headers (Expert Export Structure)
        /// </summary>
        /// <param name="comp"></param>
        /// <param name="bridgeitem"></param>
        /// <param name="bSourceServer"></param>
        /// <returns></returns>
        private static EServer CreateServer(EComputer comp, Excelxml.CsvBridgeFile bridgeitem, bool bSourceServer)
        {
            // A case below fills target; if it is still null at the end, the method logs "could
            // not be found" and returns null.
            EServer target = null;
            string progID;
            string appID = "";
            string serverAlias = "";
            string serverType = "";

            // The flag picks the Source* or Destination* fields. A non-blank ServerIdentifier URL
            // overrides the progID and the type, and supplies the appID only when the AppID field
            // was blank.
            if (bSourceServer)
            {
                progID = bridgeitem.SourceProgID;
                if (!string.IsNullOrWhiteSpace(bridgeitem.SourceAppID)) appID = bridgeitem.SourceAppID;
                if (!string.IsNullOrWhiteSpace(bridgeitem.SourceServerIdentifier))
                {
                    progID = GetProgIDFromUrl(bridgeitem.SourceServerIdentifier);
                    serverType = GetItemTypeFromUrl(bridgeitem.SourceServerIdentifier,comp);
                    if (string.IsNullOrEmpty(appID)) appID = GetAppIDFromUrl(bridgeitem.SourceServerIdentifier);
                }
                else
                {
                    // Without an identifier URL, the row's item type column, when filled, becomes
                    // the server type.
                    if (!string.IsNullOrWhiteSpace(bridgeitem.SourceItemType)) serverType = bridgeitem.SourceItemType;
                }
                    
                // The alias comes only from the server name column here; a blank one is filled
                // further down from the known-server list or the progID.
                if (!string.IsNullOrWhiteSpace(bridgeitem.SourceServer)) serverAlias = bridgeitem.SourceServer;
            }
            else
            {
                progID = bridgeitem.DestinationProgID;
                if (!string.IsNullOrWhiteSpace(bridgeitem.DestinationAppID)) appID = bridgeitem.DestinationAppID;
                if (!string.IsNullOrWhiteSpace(bridgeitem.DestinationServerIdentifier))
                {
                    progID = GetProgIDFromUrl(bridgeitem.DestinationServerIdentifier);
                    serverType = GetItemTypeFromUrl(bridgeitem.DestinationServerIdentifier,comp);
                    if (string.IsNullOrEmpty(appID)) appID = GetAppIDFromUrl(bridgeitem.DestinationServerIdentifier);
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(bridgeitem.DestinationItemType)) serverType = bridgeitem.DestinationItemType;
                }
                    
                if (!string.IsNullOrWhiteSpace(bridgeitem.DestinationServer)) serverAlias = bridgeitem.DestinationServer;
            }
            if (Uri.IsWellFormedUriString(progID, UriKind.Absolute) && new Uri(progID).Scheme.ToLower() == ("opc.mssql"))
            {
                Uri mssql = new Uri(progID);
                string dbinstance = mssql.Segments[1] + mssql.Segments[2];
                dbinstance = dbinstance.TrimEnd('/');
                dbinstance = dbinstance.Replace('/', '\\');
                string dbname = mssql.Segments[3];
                target = new SQLArchiveServer(comp, dbinstance, dbname, null, false);
            }
            else
            {
                // Types that are already recognised are kept as they are. The OPC XML server type
                // name is rewritten to the key that the switch below expects.
                if (serverType.ToLower() == "resources.csvitem")
                {

                }
                else if (serverType.ToLower() == typeof(MqttItem).FullName.ToLower() )
                {
                     
                }
                else if (serverType.ToLower() == typeof(RestApiItem).FullName.ToLower())
                {

                }
                else if (serverType.ToLower() == typeof(OpcXmlServer).FullName.ToLower()) { serverType = "resources.opcxmlitem"; }
                else if (string.IsNullOrEmpty(serverType) && !string.IsNullOrEmpty(progID) && progID.Contains("->"))
                {
                    // An empty type with "->" in the progID means a mimic. The progID is split
                    // into discovery URL and source name in the mimic case.
                    serverType = typeof(UAItemMimic).FullName;
                }
                else if (string.IsNullOrEmpty(serverType) && !string.IsNullOrEmpty(progID) && progID.Contains(":"))
                {
                    string[] tryMqtt = progID.Split(new char[] { ':' });
                    if (tryMqtt.Count() == 2 && tryMqtt[1].Equals("1883") || tryMqtt[1].Equals("8883"))
                    {
                        serverType = typeof(MqttItem).FullName;
                    }
                }
                else if (appID == "")
                {
                    // IDs shorter than 7 characters are treated as DA IDs. Only IDs
                    // that do not start with "opc.tcp" get a DA type and a class GUID lookup.
                    if (progID.Length < 7 || progID.Substring(0, 7).ToLower() != "opc.tcp")
                    {
                        // A type given in the file is kept; only an empty one is set to DA.
                        if (string.IsNullOrEmpty(serverType)) serverType = "resources.opcitem";

                        try
                        {
                            // Resolves the class GUID from the ProgID on the computer's browse
                            // path. If that throws, the known-server list supplies both the GUID
                            // and the alias.
                            appID = CommonInterfaces.Interfaces.GUIDFromProgID(comp.BrowsePath, progID).ToString();
                        }
                        catch (Exception)
                        {
                            appID = GetGUIDFromKnownServers(progID, comp, out serverAlias).ToString();
                        }
                    }
                }
                // A missing alias is filled from the known-server list and that GUID is discarded.
                // If the lookup throws, the progID itself becomes the alias.
                if (serverAlias == "")
                {
                    try
                    {
                        GetGUIDFromKnownServers(progID, comp, out serverAlias);
                    }
                    catch (Exception)
                    {
                        serverAlias = progID;
                    }
                }

                if (serverType == "")
                {
                    if (RestApiServer.IsRestApiUrl(progID) && (!progID.Contains("443") || RestApiServer.Compatible(progID, comp)))
                    {
                        //if item is pointing to a url with 443 it is more likely opc ua then rest
                        serverType = typeof(RestApiItem).FullName.ToLower();
                    }
                    else if (progID.Length < 7 || progID.Substring(0, 7).ToLower() != "opc.tcp")
                    {
                        serverType = "resources.opcitem";
                    }
                    else
                    {
                        serverType = "resources.uaitem";
                    }
                }
                // Types servers
                if (appID.ToLower() == "n/a" || comp == null)
                    return target;

                // Strips whitespace, quotes and braces so that a value such as "{X}" in quotes
                // becomes a bare X. The DA case then re-adds the braces for the URL and parses the
                // bare value with new Guid, which throws on anything that is not a GUID.
                appID = appID.Trim();
                appID = appID.Trim('\"');

                appID = appID.Replace("{", "");
                appID = appID.Replace("}", "");

                switch (serverType.ToLower())
                {

                    case "resources.opcitem":
                        URL myUrl;
                        myUrl = new URL("opcda://" + comp.BrowsePath + '/' + progID + '/' + "{" + appID + '}');
                        Opc.Da.Server da;
                        da = new Opc.Da.Server(new OpcCom.Factory(), myUrl);
                        da.sProgId = progID;
                        da.Description = serverAlias;
                        da.gClsid = new Guid(appID);
                        target = new OPCServer(comp, da);
                        break;
                    case "resources.SQLItem":
                        break;
                    case "resources.uaitem":
                        Opc.Ua.ApplicationDescription appdesc;
                        appdesc = new Opc.Ua.ApplicationDescription();
                        appdesc.DiscoveryUrls.Add(progID);
                        string alias = serverAlias;
                        if (!(serverAlias.LastIndexOf('(') == -1))
                            alias = serverAlias.Substring(0, serverAlias.LastIndexOf('(') - 1);
                        appdesc.ApplicationName = new Opc.Ua.LocalizedText(alias);
                        target = new UAServer(comp, appdesc);
                        break;
                    case "resources.uaitemmimic":
                        // Splitting on the "->" string gives ["urlA", "urlB"] for
                        // "urlA->urlB". The first part is the discovery URL
                        // and the last part is the name of the source being mimicked.
                        string[] surls = progID.Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
                        // For "urlA->urlB", urlA is the discovery URL and urlB is both the
                        // application name and the mimicked source. A progID without "->" uses the
                        // same string for both.
                        Opc.Ua.ApplicationDescription appmdesc;
                        appmdesc = new Opc.Ua.ApplicationDescription();
                        appmdesc.DiscoveryUrls.Add(surls.FirstOrDefault());
                        appmdesc.ApplicationName = new Opc.Ua.LocalizedText(surls.LastOrDefault());
                        target = new UAServerMimic(comp, appmdesc, surls.LastOrDefault());
                        break;
                    case "resources.csvitem":
                        var csv = new Resources.Drivers.CSVSettings();
                        csv.FilePath = progID;
                        // CSV archives are always read with the US English format setting,
                        // whatever the file's locale.
                        csv.LanguageFormat = "English (United States) [en-US]";
                        target = new CSVSArchiveServer(comp, "", csv);
                        break;
                    case "resources.mqttitem":
                        // Expects host:port. int.Parse throws on a non-numeric port. The server is
                        // kept only if MqttCompatible accepts it; otherwise target stays null and
                        // the method returns null below.
                        string[] connection = progID.Split(new char[] { ':' });
                        if(connection.Count() == 2 )
                        {
                            Dictionary<string, string> da5 = MqttServerSubscriber.GetDefaultOptions(connection[0],int.Parse(connection[1]));
                            var mqttServer = new MqttServerSubscriber(comp, progID, da5);
                            if (mqttServer.MqttCompatible())
                            {
                                target = mqttServer;
                            }
                        }
                        
                        break;
                    case "resources.restapiitem":
                        // The REST options are derived from the URL alone through
                        // GetOriginalOptions.
                        var da4 = RestApiServer.GetOriginalOptions(progID);
                        target = new RestApiServer(comp, progID, da4);
                        break;
                    case "resources.opcxmlitem":
                        target = new OpcXmlServer(comp,progID);
                        break;
                    default:
                        // An unknown type is logged and returns null before any registry check or
                        // discovery tag is applied.
                        LogTrace.WriteError("18011001 - There was an error trying to determine the type of resource. Type: " + serverType);
                        return null;
                }
            }



            if (comp.IsLocal)
            {
                if (comp.ExpertServerRegistryCheck(target))
                {
                }
            }

            // Reached with null when an MQTT progID does not split into exactly two parts or fails
            // the compatibility probe.
            if (target == null)
            {
                LogTrace.WriteError("19032001 - The server could not be found.");
                return null;
            }

            // Every server returned from here is marked as discovered from a CSV file.
            target.DiscoverySource = EServer.ServerDiscoveryType.CSVFile;
            return target;
        }
        /// <summary>
        /// Creates a Server resource based on the Legacy Headers (Depricated)
        /// </summary>
        /// <param name="comp"></param>
        /// <param name="ItemColumns"></param>
        /// <param name="bSourceServer"></param>
        /// <returns></returns>
        private static EServer CreateServerOld(EComputer comp, Dictionary<Excelxml.ExcelColumns.Column, String> ItemColumns, bool bSourceServer)
        {
            // Same flow as CreateServer, but it reads a legacy column dictionary and also handles
            // AE sources, diagnostic rows and Modbus masters.
            EServer target = null;
            string progID;
            string appID = "";
            string serverAlias = "";
            string serverType = "";

            if (bSourceServer)
            {
                // The ProgID column is required and the indexer throws KeyNotFoundException
                // without it. The app ID, alias and type columns are optional.
                progID = ItemColumns[Excelxml.ExcelColumns.Column.SourceProgID];
                if (ItemColumns.ContainsKey(Excelxml.ExcelColumns.Column.SourceAppID)) appID = ItemColumns[Excelxml.ExcelColumns.Column.SourceAppID];
                if (ItemColumns.ContainsKey(Excelxml.ExcelColumns.Column.SourceServerAlias)) serverAlias = ItemColumns[Excelxml.ExcelColumns.Column.SourceServerAlias];
                if (ItemColumns.ContainsKey(Excelxml.ExcelColumns.Column.SourceServerType)) serverType = ItemColumns[Excelxml.ExcelColumns.Column.SourceServerType];
            }
            else
            {
                progID = ItemColumns[Excelxml.ExcelColumns.Column.DestinationProgID];
                if (ItemColumns.ContainsKey(Excelxml.ExcelColumns.Column.DestinationAppID)) appID = ItemColumns[Excelxml.ExcelColumns.Column.DestinationAppID];
                if (ItemColumns.ContainsKey(Excelxml.ExcelColumns.Column.DestinationServerAlias)) serverAlias = ItemColumns[Excelxml.ExcelColumns.Column.DestinationServerAlias];
                if (ItemColumns.ContainsKey(Excelxml.ExcelColumns.Column.DestinationServerType)) serverType = ItemColumns[Excelxml.ExcelColumns.Column.DestinationServerType];
            }

            if (Uri.IsWellFormedUriString(progID, UriKind.Absolute) && new Uri(progID).Scheme.ToLower() == ("opc.mssql"))
            {
                Uri mssql = new Uri(progID);
                string dbinstance = mssql.Segments[1] + mssql.Segments[2];
                dbinstance = dbinstance.TrimEnd('/');
                dbinstance = dbinstance.Replace('/', '\\');
                string dbname = mssql.Segments[3];
                target = new SQLArchiveServer(comp, dbinstance, dbname, null, false);
            }
            else
            {


                if (serverType.ToLower() == "resources.csvitem")
                {

                }
                else if (serverType.ToLower() == typeof(MqttItem).FullName.ToLower())
                {

                }
                else if (serverType.ToLower() == typeof(RestApiItem).FullName.ToLower())
                {

                }
                else if (serverType.ToLower() == "resources.diagnosticitem")
                {
                    // Diagnostic rows drop their type so that the fallback below classifies the
                    // server from its progID.
                    serverType = "";
                }
                else if (string.IsNullOrEmpty(serverType) && !string.IsNullOrEmpty(progID) && progID.Contains("->"))
                {
                    serverType = typeof(UAItemMimic).FullName;
                }
                else if (string.IsNullOrEmpty(serverType) && !string.IsNullOrEmpty(progID) && progID.Contains(":"))
                {
                    string[] tryMqtt = progID.Split(new char[] { ':' });
                    if (tryMqtt.Count() == 2 && tryMqtt[1].Equals("1883") || tryMqtt[1].Equals("8883"))
                    {
                        serverType = typeof(MqttItem).FullName;
                    }
                }
                else if (appID == "" && serverType == "")
                {
                    if (progID.Length >= 8 && progID.Substring(0, 7).ToLower() != "opc.tcp.")
                    {
                        if (serverType.ToLower() != "resources.aesource") serverType = "resources.opcitem";

                        try
                        {
                            // When the CLSID lookup succeeds, the type is cleared again so that
                            // the fallback below chooses it. When it fails, the known-server list
                            // supplies the GUID and alias and the type stays DA.
                            appID = new OpcCom.ServerEnumerator().CLSIDFromProgID(progID, comp.BrowsePath, null).ToString();
                            serverType = "";
                        }
                        catch (Exception)
                        {
                            appID = GetGUIDFromKnownServers(progID, comp, out serverAlias).ToString();
                        }
                    }
                }
                // Unlike CreateServer, a blank alias becomes the progID right away.
                if (serverAlias == "") serverAlias = progID;

                if (serverType == "")
                {
                    if (RestApiServer.IsRestApiUrl(progID) && (!progID.Contains("443") || RestApiServer.Compatible(progID, comp)))
                    {
                        //if item is pointing to a url with 443 it is more likely opc ua then rest
                        serverType = typeof(RestApiItem).FullName.ToLower();
                    }
                    else if (ItemColumns.ContainsKey(bSourceServer ? Excelxml.ExcelColumns.Column.SourceServerAlias : Excelxml.ExcelColumns.Column.DestinationServerAlias) && ItemColumns[bSourceServer ? Excelxml.ExcelColumns.Column.SourceServerAlias : Excelxml.ExcelColumns.Column.DestinationServerAlias].Contains(" via "))
                    {
                        // An alias of the form "Source via Url" marks a mimic. The mimic case
                        // splits that alias into source and URL.
                        serverType = typeof(UAItemMimic).FullName.ToLower();
                    }
                    else if (progID.Length < 8 || progID.Substring(0, 7).ToLower() == "opc.tcp.")
                    {
                        serverType = "resources.opcitem";
                    }
                    else if (Uri.IsWellFormedUriString(progID, UriKind.Absolute))
                    {
                        serverType = "resources.uaitem";
                    }
                    else
                    {
                        serverType = "resources.opcitem";
                    }
                }

                // A still-empty appID is looked up again. The out parameter then overwrites
                // serverAlias, replacing any alias taken from the columns.
                if (appID == "")
                    appID = GetGUIDFromKnownServers(progID, comp, out serverAlias).ToString();
                // Types servers
                if (appID.ToLower() == "n/a" || comp == null)
                    return target;

                appID = appID.Trim();
                appID = appID.Trim('\"');

                appID = appID.Replace("{", "");
                appID = appID.Replace("}", "");

                switch (serverType.ToLower())
                {
                    case "resources.opcitem":
                        URL myUrl;
                        myUrl = new URL("opcda://" + comp.BrowsePath + '/' + progID + '/' + "{" + appID + '}');
                        Opc.Da.Server da;
                        da = new Opc.Da.Server(new OpcCom.Factory(), myUrl);
                        da.sProgId = progID;
                        da.Description = serverAlias;
                        da.gClsid = new Guid(appID);
                        target = new OPCServer(comp, da);
                        break;
                    case "resources.aesource":
                        URL myUrl2;
                        myUrl2 = new URL("opcae://" + comp.BrowsePath + '/' + progID + '/' + "{" + appID + '}');
                        Opc.Ae.Server ae;
                        ae = new Opc.Ae.Server(new OpcCom.Factory(), myUrl2);
                        ae.sProgId = progID;
                        ae.Description = serverAlias;
                        ae.gClsid = new Guid(appID);
                        target = new AEServer(comp, ae);
                        break;
                    case "resources.sqlitem":
                        break;
                    case "resources.uaitem":
                        Opc.Ua.ApplicationDescription appdesc;
                        appdesc = new Opc.Ua.ApplicationDescription();
                        appdesc.DiscoveryUrls.Add(progID);
                        string alias = serverAlias;
                        if (!(serverAlias.LastIndexOf('(') == -1))
                            alias = serverAlias.Substring(0, serverAlias.LastIndexOf('(') - 1);
                        appdesc.ApplicationName = new Opc.Ua.LocalizedText(alias);
                        target = new UAServer(comp, appdesc);
                        break;
                    case "resources.uaitemmimic":
                        string via = serverAlias.Substring(serverAlias.IndexOf("via") + 3).Trim();
                        string source = serverAlias.Substring(0, serverAlias.IndexOf("via")).Trim();
                        Opc.Ua.ApplicationDescription appmdesc;
                        appmdesc = new Opc.Ua.ApplicationDescription();
                        appmdesc.DiscoveryUrls.Add(via);
                        appmdesc.ApplicationName = new Opc.Ua.LocalizedText(via);
                        target = new UAServerMimic(comp, appmdesc, source);
                        break;
                    case "resources.csvitem":
                        var csv = new Resources.Drivers.CSVSettings();
                        csv.FilePath = progID;
                        csv.LanguageFormat = "English (United States) [en-US]";
                        target = new CSVSArchiveServer(comp, "", csv);
                        break;
                    case "resources.mqttitem":
                        string[] connection = progID.Split(new char[] { ':' });
                        if (connection.Count() == 2)
                        {
                            Dictionary<string, string> da5 = MqttServerSubscriber.GetDefaultOptions(connection[0], int.Parse(connection[1]));
                            var mqttServer = new MqttServerSubscriber(comp, progID, da5);
                            if (mqttServer.MqttCompatible())
                            {
                                target = mqttServer;
                            }
                        }

                        break;
                    case "resources.restapiitem":
                        var da4 = RestApiServer.GetOriginalOptions(progID);
                        target = new RestApiServer(comp, progID, da4);
                        break;
                    case "resources.modbusmasteritem":
                        // Each serial port that ParseSerialPorts returns gets a slave connection
                        // at unit address 1. A null list leaves the master without slaves.
                        target = new ModbusMasterServer(comp, progID);
                        List<System.IO.Ports.SerialPort> ports = ParseSerialPorts(null);
                        if (ports != null)
                        {
                            foreach (System.IO.Ports.SerialPort port in ports)
                                (target as ModbusMasterServer).CreateSlaveConnection(port, (byte)1);
                        }
                        break;
                    default:
                        LogTrace.WriteError("18011001 - There was an error trying to determine the type of resource. Type: " + serverType);
                        return null;
                }
            }


            if (comp.IsLocal)
            {
                if (comp.ExpertServerRegistryCheck(target))
                {
                }
            }

            if (target == null)
            {
                LogTrace.WriteError("19032001 - The server could not be found.");
                return null;
            }

            // As in CreateServer, the result is tagged as coming from a CSV file.
            target.DiscoverySource = EServer.ServerDiscoveryType.CSVFile;
            return target;
        }

        /// <summary>
        /// Parses the Itemid to create Branches for the given Spec Created before the CSV format spec.
        /// </summary>
        /// <param name="eServer"></param>
        /// <param name="itemlocation"></param>
        /// <returns></returns>
        private static List<EBranch> CheckForBranches(EServer eServer, string itemlocation, bool NSprifix)
        {
            List<string> Branchstrings = new List<string>();
            // A null server or a location of "n/a", "" or "<root>" yields an empty list with no
            // branches created.
            if (eServer == null || itemlocation.ToLower() == "n/a" || itemlocation.ToLower() == "" || itemlocation == "<root>") return new List<EBranch>();
            List<EBranch> brances = new List<EBranch>();
            bool isSparkplug = false;
            bool isUaDataPool = false;
            // A location containing the MQTT JSON or Sparkplug B namespace switches on the "/"
            // separator for deeper UA data-pool nodes.
            if (itemlocation.Contains(MqttJson.Namespace) || itemlocation.Contains(SparkplugB.Namespace)) isSparkplug = true;
            // "A->B->C" becomes ["A","B","C"], and empty parts from doubled arrows are dropped.
            Branchstrings = itemlocation.Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            if (Branchstrings != null && itemlocation != "\"\"")
            {
                EBranch currentbranch = null;
                //check if the root branch is present... 
                currentbranch = eServer.Branches.Values.FirstOrDefault(b => b.UserFriendlyName == Branchstrings[0]);
                // A UA root named "datapool" switches child NodeIds to the data-pool rules in the
                // loop below.
                if (eServer is UAServer && Branchstrings[0].ToLower() == "datapool") isUaDataPool = true;
                if (currentbranch == null)
                {
                    //create the Root branch...
                    if (eServer is OPCServer)
                    {
                        Opc.Da.BrowseElement te = new Opc.Da.BrowseElement();
                        te.Name = Branchstrings[0];
                        te.ItemName = te.Name;
                        // With the flag set, the DA root item name gets the "ns=2;s=" prefix;
                        // child names built from it inherit that prefix.
                        if (NSprifix) te.ItemName = "ns=2;s=" + te.ItemName;
                        currentbranch = new OPCBranch(eServer, te);
                    }
                    else if (eServer is UAServer)
                    {
                        Opc.Ua.ReferenceDescription ne = new Opc.Ua.ReferenceDescription();
                        // UA roots use the plain name as a string NodeId in namespace index 2.
                        ne.NodeId = new Opc.Ua.ExpandedNodeId(Branchstrings[0], 2);
                        ne.DisplayName = new Opc.Ua.LocalizedText(Branchstrings[0]);
                        currentbranch = new UABranch(eServer, ne);
                    }
                    else if (eServer is UAServerMimic)
                    {
                        Opc.Ua.ReferenceDescription ne = new Opc.Ua.ReferenceDescription();
                        ne.NodeId = new Opc.Ua.ExpandedNodeId(Branchstrings[0], 2);
                        ne.DisplayName = new Opc.Ua.LocalizedText(Branchstrings[0]);
                        // The real UA branch hangs under the mimic's expert server, and the mimic
                        // branch wraps it. Children are later built from that wrapped branch's
                        // path.
                        UABranch expertbranch = new UABranch((eServer as UAServerMimic).TheExpertServer, ne);
                        currentbranch = new Resources.UABranchMimic(eServer, expertbranch);
                    }
                    else if (eServer is MqttServerSubscriber || eServer is MqttServerPublisher)
                    {
                        currentbranch = new MqttBranch(eServer, Branchstrings[0]);
                    }
                    else if (eServer is RestApiServer)
                    {
                        // A REST location may start with the server's own name, which is dropped.
                        // The root name is then prefixed with the computer's browse path, so
                        // "Api->orders" on host "h" gives the root "h->orders".
                        if (Branchstrings.FirstOrDefault() == eServer.UserFriendlyName)
                        {
                            //remove the source from the beginning of the Array.
                            Branchstrings.RemoveAt(0);
                        }
                        string branchname;
                        if (Branchstrings.FirstOrDefault() != eServer.Computer.BrowsePath) branchname = string.Format("{0}->{1}", eServer.Computer.BrowsePath, Branchstrings[0]);
                        else branchname = Branchstrings[0];
                        currentbranch = new RestApiBranch(eServer, branchname, Branchstrings[0]) { FullPath = branchname, UseFullPath = true };
                    }
                    else if (eServer is ModbusMasterServer)
                    {
                        currentbranch = new ModbusMasterBranch(eServer, Branchstrings[0]);
                    }
                    else
                    {
                        LogTrace.WriteError("18011003 - This branch is not being handled for importing. Branchtype: " + eServer.GetType().ToString());
                        return brances;
                    }
                    // The unhandled-type case returns above, so currentbranch is set here.
                    eServer.Branches.Add(currentbranch.GetIdentifier(), currentbranch);

                }
                // The result list runs from root to leaf. The root is removed from the list so
                // that the loop only handles child levels.
                brances.Add(currentbranch);
                Branchstrings.RemoveAt(0);
                //now go through the rest of the strings as long as we have them...
                foreach (string item in Branchstrings)
                {
                    // Each level searches only the current branch's children, so equal names under
                    // different parents stay separate.
                    EBranch found = currentbranch.Branches.Values.ToList().FirstOrDefault(b => b.UserFriendlyName == item);
                    if (found == null)
                    {

                        if (eServer is OPCServer)
                        {
                            Opc.Da.BrowseElement te = new Opc.Da.BrowseElement();
                            te.Name = item;
                            // DA child item names are the parent identifier plus "." plus the
                            // name.
                            te.ItemName = currentbranch.GetIdentifier() + "." + item;
                            found = new OPCBranch(currentbranch, te);
                        }
                        else if (eServer is UAServer)
                        {

                            Opc.Ua.ReferenceDescription ne = new Opc.Ua.ReferenceDescription();

                            if (isUaDataPool)
                            {
                                // Data-pool NodeIds depend on position. A child of "datapool" and
                                // the item at index 1 use the bare name. Index 0 or 2 joins the
                                // parent path with "->". A parent path in the Sparkplug namespace
                                // uses "/", and anything else uses ".". IndexOf returns the first
                                // occurrence, so a repeated name takes the index of its first
                                // occurrence.
                                if (currentbranch.BrowsePath.ToLower() == "datapool")
                                    ne.NodeId = new Opc.Ua.ExpandedNodeId(item, 2);
                                else if (Branchstrings.IndexOf(item) == 1)
                                    if(isSparkplug)
                                        ne.NodeId = new Opc.Ua.ExpandedNodeId(item, 2);
                                    else
                                        ne.NodeId = new Opc.Ua.ExpandedNodeId(item, 2);
                                else if (Branchstrings.IndexOf(item) <= 2)
                                    ne.NodeId = new Opc.Ua.ExpandedNodeId(currentbranch.BrowsePath + "->" + item, 2);
                                else if (isSparkplug && currentbranch.BrowsePath.Contains(SparkplugB.Namespace))
                                    ne.NodeId = new Opc.Ua.ExpandedNodeId(currentbranch.BrowsePath + "/" + item, 2);
                                else
                                    ne.NodeId = new Opc.Ua.ExpandedNodeId(currentbranch.BrowsePath + "." + item, 2);
                                ne.DisplayName = new Opc.Ua.LocalizedText(item);
                                found = new UABranch(currentbranch, ne);
                            }
                            else
                            {
                                // Outside the data pool, each UA child's NodeId is the parent
                                // browse path plus "." plus the name, in namespace 2.
                                ne.NodeId = new Opc.Ua.ExpandedNodeId(currentbranch.BrowsePath + "." + item, 2);
                                ne.DisplayName = new Opc.Ua.LocalizedText(item);
                                found = new UABranch(currentbranch, ne);
                            }

                        }
                        else if (eServer is UAServerMimic)
                        {
                            Opc.Ua.ReferenceDescription ne = new Opc.Ua.ReferenceDescription();
                            // The mimic child's NodeId is built from the wrapped expert branch's
                            // path, not from the mimic branch's own path.
                            ne.NodeId = new Opc.Ua.ExpandedNodeId((currentbranch as Resources.UABranchMimic).expertbranch.BrowsePath + "." + item, 2);
                            ne.DisplayName = new Opc.Ua.LocalizedText(item);
                            UABranch expertbranch = new UABranch((currentbranch as Resources.UABranchMimic).expertbranch, ne);
                            found = new Resources.UABranchMimic(eServer, expertbranch);
                        }
                        else if (eServer is MqttServerSubscriber || eServer is MqttServerPublisher)
                        {
                            // The topic uses the levels up to this item, with "+" inserted after
                            // the first and at most four parts kept. For ["G","N","D"], the topics
                            // are <ns>/G, <ns>/G/+/N and <ns>/G/+/N/D, where <ns> is the Sparkplug
                            // B namespace.
                            List<string> plusTopics = Branchstrings.Take(Branchstrings.IndexOf(item) + 1).ToList();
                            if (plusTopics.Count() > 1)
                            {
                                plusTopics.Insert(1, "+");
                            }
                            if (plusTopics.Count > 4) {
                                plusTopics = plusTopics.Take(4).ToList();
                            }
                            string topic = string.Format("{0}/{1}", SparkplugB.Namespace, string.Join("/", plusTopics.ToArray()));
                            found = new MqttBranch(currentbranch, item) { Topic = topic };
                        }
                        else if (eServer is RestApiServer)
                        {
                            // A REST child joins its parent path with "->", except directly under
                            // the computer path, where only the name is used.
                            string fullpath = string.Format("{0}->{1}", currentbranch.BrowsePath, item);
                            if (currentbranch.BrowsePath == eServer.Computer.BrowsePath)
                                fullpath = item;
                            found = new RestApiBranch(currentbranch, item, fullpath);
                        }
                        else if (eServer is ModbusMasterServer)
                        {
                            found = new ModbusMasterBranch(currentbranch, item);
                        }
                        // For a server type not handled above, found is null and the branches found so far are returned.
                        if (found == null) return brances;
                        // A new child is registered under its identifier before the walk descends
                        // into it.
                        currentbranch.Branches.Add(found.GetIdentifier(), found);
                    }
                    currentbranch = found;
                    brances.Add(currentbranch);
                }
               
            }
            return brances;
        }


        #endregion
        #region ArduinoTools

        /// <summary>
        /// Creates an OpcItem based on a string combining the parent Server type and the ItemID
        /// The items are to be compatible with the return eItem.Properties
        /// </summary>
        /// <param name="servertype"></param>
        /// <param name="parent"></param>
        /// <param name="itemid"></param>
        /// <returns></returns>
        private static EItem CreateItemFromServerType(string servertype, Resource parent, string itemid)
        {
            EItem target = null;
            string itemname = null;
            if(itemid.Contains(separator))
            {
                // The item name is the text after the last separator, or the whole id when there
                // is none.
                itemname = itemid.Substring(itemid.LastIndexOf(separator) + separator.Length);
            } else itemname = itemid;
            if (parent is VirtualBranch)
            {
                DiagnosticItem.DefaultDiagnosticItemTypes requestToken = DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError;
                // Picks the first diagnostic type whose name the item name ends with. When nothing
                // matches, LastKnownError is used.
                foreach (var dit in (DiagnosticItem.DefaultDiagnosticItemTypes[])Enum.GetValues(typeof(DiagnosticItem.DefaultDiagnosticItemTypes)))
                {
                    if (itemname.EndsWith(dit.ToString()))
                    {
                        requestToken = dit;
                        break;
                    }
                }
                // Diagnostic items are not created here; they are fetched from the parent branch's
                // server.
                target = ((EBranch)parent).Server.GetDiagnosticItem((DiagnosticItem.DefaultDiagnosticItemTypes)requestToken);
            }
            else
            {
                //EItem will serve as the template
                //parse the itemid to the correct values.
                switch (servertype)
                {
                    //create an OpcItem from the bridge export file version.
                    case "OPCServer":
                        Opc.Da.BrowseElement element = new Opc.Da.BrowseElement();
                        element.IsItem = true;
                        element.HasChildren = false;
                        // The full id is the DA item name used for access, and the short name is
                        // only the display name.
                        element.ItemName = itemid;
                        element.Name = itemname;
                        target = new OPCItem(parent, element);
                        break;
                    //create an UAItem from the bridge export file version.
                    case "UAServer":
                            // The whole item id serves as NodeId and browse name, and only the
                            // display name uses the short name.
                            Opc.Ua.ReferenceDescription element2 = new Opc.Ua.ReferenceDescription()
                            {
                                NodeId = new Opc.Ua.ExpandedNodeId(itemid),
                                BrowseName = new Opc.Ua.QualifiedName(itemid),
                                DisplayName = new Opc.Ua.LocalizedText(itemname)
                                
                            };
                        target = new UAItem(parent, element2);
                        break;
                        //create an ArduinoItem from the bridge export file version.
                        /* Pin 0 Digital Input Value */
                    case "ArduinoServer":
                            // "Pin 0 Digital Input Value" becomes "0 Digital Input Value", then "0
                            // ", which Convert.ToInt16 reads as pin 0. Pins below 10 get a
                            // zero-padded description such as "Pin 00".
                            itemid = itemid.Replace("Pin ", "");
                            itemid = itemid.Substring(0, 2);
                            int pin = Convert.ToInt16(itemid);
                            ItemProperties prop;
                            prop = new ItemProperties();
                            prop.DataType = typeof(string);
                            if (pin < 10)
                            {
                                prop.Description = "Pin " + 0 + pin.ToString();
                            }
                            else
                            {
                                prop.Description = "Pin " + pin.ToString();
                            }
                        target = new Resources.ArduinoItem(parent, pin, prop);
                        break;
                    case "RedundantServer":
                        Resource resource = null;
                        EServer server = null;
                        if(parent is RedundantServer)
                        {
                            // The item is built first against the currently active server, or the
                            // active branch of a redundant branch, using that server's own type
                            // name.
                            resource = server = ((RedundantServer)parent).Servers.CurrentServer;
                        }
                        else
                        {
                            resource = ((RedundantBranch)parent).CurrentBranch;
                            server = ((RedundantBranch)parent).CurrentBranch.Server;
                        }
                        RedundantServer redserver = null;
                        if (parent is RedundantServer) redserver = (RedundantServer)parent;
                        else redserver = ((EBranch)parent).Server as RedundantServer;

                        List<EItem> items = new List<EItem>();
                        string thisitemid = null;
                        thisitemid = itemid;
                        // Recursive call. The active server's class name must be one of the cases
                        // above, or NotImplementedException is thrown.
                        EItem item = CreateItemFromServerType(server.GetType().Name,resource,thisitemid);

                        item.Properties.DataType = typeof(string);
                        // The redundant server turns the one template item into the wrapped
                        // per-server items that make up the redundant item.
                        items = redserver.CreateWrappedItems(item);
                        target = new RedundantItem(parent, items);
                        break;
                    default:
                        // Any other server type name throws rather than returning null.
                        throw new NotImplementedException("CreateItemFromServerType: " + servertype);
                }

            }
            // Items are forced to the string type and made writeable whatever their source type.
            target.Properties.DataType = typeof(string);
            target.Properties.Writeable = true;

            return target;
        }

        #endregion
        /// <summary>
        /// Resolves the owning server from a server or branch parent; any other parent returns
        /// null. It returns that server's diagnostic item whose type name exactly equals the last
        /// dot-separated part of the id.
        /// </summary>
        private static EItem CreateDiagnosticItem(Resource parent, string itemid)
        {
            EServer server = null;
            if (parent is EServer) server = parent as EServer;
            else if (parent is EBranch) server = (parent as EBranch).Server;
            else return null;
            EItem target;
            // "Dev.Branch.LastKnownError" gives "LastKnownError". Unlike the suffix test in
            // CreateItemFromServerType, this needs an exact name match.
            string dit_name = itemid.Split(new char[]{ '.'}).Last();

            foreach (var dit in (DiagnosticItem.DefaultDiagnosticItemTypes[])Enum.GetValues(typeof(DiagnosticItem.DefaultDiagnosticItemTypes)))
            {
                if (dit_name == dit.ToString())
                {
                    target = server.GetDiagnosticItem((DiagnosticItem.DefaultDiagnosticItemTypes)dit);
                    return target;
                }
            }
            // An id whose last part names no diagnostic type yields null.
            return null;
        }
    }
}
