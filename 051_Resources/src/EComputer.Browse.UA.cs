using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Opc.Ua;
using Opc.Ua.Client;
using Xi.Client.Base;
using Xi.Contracts.Constants;
using Microsoft.VisualBasic;
using Xi.Common.Support;
using Xi.Contracts.Data;
using Xi.Contracts;
using CommonInterfaces;
using static CommonInterfaces.Utilities;

namespace Resources
{
    public partial class EComputer : Resource, IXmlSerializable
    {
        /// <summary>
        /// Returns true only when a service named "PNRPsvc" is installed and its status is exactly
        /// Running. A stopped, paused or pending service returns false, as does a failed service
        /// lookup. BrowseForXI calls this first and returns an empty list when it is false.
        /// </summary>
        private bool CheckForPNRPServiceRunning()
        {
            ServiceController pnrpservice = null;
            bool result = false;

            try
            {
                Debugging.LogTrace.WriteInfo("Checking for PNRP service installation...");

                // FirstOrDefault gives null when no service has that name, so the not-installed
                // case and the exception case both end in the null branch below.
                pnrpservice = ServiceController.GetServices()
                    .Where(s => s.ServiceName == "PNRPsvc")
                    .FirstOrDefault();
            }
            catch
            {
                result = false;
            }

            // Both a missing service and a lookup that threw arrive here with pnrpservice still
            // null, so both are logged as not installed and return false.
            if (pnrpservice == null)
            {
                Debugging.LogTrace.WriteInfo("PNRP Service is not installed");
                return result = false;
            }
            else
            {
                result = true;

                Debugging.LogTrace.WriteInfo("PNRP Service is installed");

                // Only ServiceControllerStatus.Running passes. Every other status, for example
                // StartPending while the service is still starting, returns false.
                if (pnrpservice.Status == ServiceControllerStatus.Running)
                    Debugging.LogTrace.WriteInfo("PNRP Service is Running");
                else
                {
                    Debugging.LogTrace.WriteInfo("PNRP Service not Running");
                    return result = false;
                }
            }

            return result;
        }

        private List<EServer> BrowseForSQL()
        {
            Debugging.LogTrace.WriteInfo("Browsing for SQL Servers");
            List<EServer> discoveredServers = new List<EServer>();

            return discoveredServers;
        }

        /// <summary>
        /// Offers at most one ExcelServer. It is only offered when CheckForExcel reports an
        /// installed status and Servers does not already hold an ExcelServer. The returned list is
        /// therefore empty or has exactly one element.
        /// </summary>
        private List<EServer> BrowseForExcel()
        {
            Debugging.LogTrace.WriteInfo("Browsing for Excel");

            List<EServer> discoveredServers = new List<EServer>();

            // Installed and InstalledAndRunning are handled the same way. Either status is enough to offer a
            // server.
            switch (CheckForExcel())
            {
                case Interfaces.ExcelStatus.Installed:
                case Interfaces.ExcelStatus.InstalledAndRunning:
                    ExcelServer excelServer = new ExcelServer(this,null);
                    excelServer.AutoReconnect = true;
                    excelServer.DiscoverySource = EServer.ServerDiscoveryType.OPCEnum;
                    // Servers holds the servers this computer already owns. If any of them is an
                    // ExcelServer, the new object is not added and the list comes back empty, even
                    // when the status is InstalledAndRunning, so the same kind is not offered
                    // twice.
                    if (Servers.Find(s => s is ExcelServer) == null)
                    {
                        discoveredServers.Add(excelServer as EServer);
                    }
                    break;
                // NotInstalled leaves the list empty. An ExcelStatus value not named in this
                // switch also falls through with an empty list.
                case Interfaces.ExcelStatus.NotInstalled:
                    break;
            }

            Debugging.LogTrace.WriteInfo("Done browsing for Excel");

            return discoveredServers;
        }

        /// <summary>
        /// Asks each discovery server resolved under the PNRP name "XiDiscoveryServerMesh" for its
        /// servers. Only servers whose host name equals UserFriendlyName, ignoring case, are kept.
        /// A stopped PNRP service or a failed resolution returns an empty list, while a failure at
        /// one discovery server only skips that server.
        /// </summary>
        private List<EServer> BrowseForXI()
        {
            Debugging.LogTrace.WriteInfo("Attempting to browse for .NET Servers...");

            List<string> remoteDiscoveryServers = null;
            List<EServer> discoveredServers = new List<EServer>();

            if (!CheckForPNRPServiceRunning())
            {
                return discoveredServers;
            }

            try
            {
                // Any exception raised while resolving or logging the addresses returns the list,
                // which is still empty at this point.
                remoteDiscoveryServers = PNRPHelper.ResolveServices("XiDiscoveryServerMesh");
                Debugging.LogTrace.WriteInfo(string.Join("\n", remoteDiscoveryServers.ToArray()));
                if (remoteDiscoveryServers != null && remoteDiscoveryServers.Count > 0)
                {
                    // Distinct uses the default ordinal string comparison, so each address is
                    // queried once. For example ["a","b","a"] becomes ["a","b"], but "HOST" and
                    // "host" would both stay.
                    var IPList = remoteDiscoveryServers.Distinct();
                    remoteDiscoveryServers = IPList.ToList();
                }
            }
            catch (Exception)
            {
                return discoveredServers;
            }

            string remoteDiscoveryServer = null;
            foreach (var svrList in remoteDiscoveryServers)
            {
                // Null or empty entries are skipped rather than passed to
                // XiDiscoveryServer.GetServers.
                if (String.IsNullOrEmpty(svrList))
                {
                    continue;
                }
                else
                {
                    remoteDiscoveryServer = svrList;
                }
                try
                {
                    var servers = XiDiscoveryServer.GetServers(remoteDiscoveryServer);
                    // ToUpper on both sides makes the host match case-insensitive, so entries for
                    // other hosts from the same discovery server are dropped. A null HostName
                    // throws here, and the catch below then drops the remaining entries from that
                    // discovery server.
                    foreach (var server in servers.Where(t => t.ServerDescription.HostName.ToUpper() == UserFriendlyName.ToUpper()))
                    {
                        // Each match becomes a new XiServer. No check against Servers is made
                        // here, unlike the spreadsheet browse.
                        XiServer eserver = new XiServer(this, server);

                        discoveredServers.Add(eserver);
                    }
                }
                catch (Exception e)
                {
                }                
            }

            Debugging.LogTrace.WriteInfo("Finished browsing for .NET Servers");

            return discoveredServers;
        }

        /// <summary>
        /// remote local machine browse
        /// </summary>
        /// <returns></returns>
        private List<EServer> BrowseForUA()
        {
            // Runs in three phases. First it reads the discovery server at BrowsePath:4840. Next
            // it adds the fixed endpoint from CreateOpcExpertUAServerDiscoveryUrl. Last it scans
            // the ports taken from the known-server list. check4SpecialPort starts true, which
            // keeps port 4840 in the scan list. It is cleared when the discovery server lists an
            // application of type DiscoveryServer, so that port is not probed again as an ordinary
            // server.
            bool check4SpecialPort = true;
            List<int> openPorts = new List<int>();
            List<EServer> discoveredServers = new List<EServer>();

            List<Uri> discoveryUrls = new List<Uri>()
            {
                new Uri("opc.tcp://" + BrowsePath + ":" + 4840 + "/" + "UADiscovery"),  // get to the wanted server
            };

            foreach (var url in discoveryUrls)
            {
                try
                {
                    // On the local machine, a true result from CheckPortAvailability skips the
                    // discovery query for this URL. UADiscoveryOrRegularServer applies the same
                    // test.
                    if (IsLocal)
                    {
                        List<PortInformation> portsA;
                        if (CommonInterfaces.PortInformation.CheckPortAvailability(url.Port, out portsA))
                        {
                            continue;
                        }
                    }

                    var client_configuration = EndpointConfiguration.Create();
                    client_configuration.OperationTimeout = 30000;

                    // The using block disposes the discovery client on every way out: continue,
                    // break, or an exception caught below.
                    using (var client = DiscoveryClient.Create(url, EndpointConfiguration.Create(new ApplicationConfiguration())))
                    {
                        // 30000 ms gives each call on the transport channel up to 30 seconds
                        // before it times out.
                        client.TransportChannel.OperationTimeout = 30000;

                        // A null filter asks the discovery server for every application it has
                        // registered.
                        var all_apps = client.FindServers(null);

                        // With no applications, continue moves on to the next URL. Because the
                        // list holds only one URL, browsing goes straight to the next phase.
                        if (all_apps == null || all_apps.Count == 0)
                        {
                            continue;
                        }

                        for (int i = 0; i < all_apps.Count; i++)
                        {
                            // Discovery servers are never offered as servers. Their only effect is
                            // to clear check4SpecialPort when they answer on 4840.
                            if (all_apps[i].ApplicationType != ApplicationType.DiscoveryServer)
                            {
                                EServer server = null;
                                // The first discovery URL is the key passed to ServerExists. A
                                // non-null result reuses that existing object, only updating its
                                // DiscoverySource, rather than building a new UAServer.
                                if (!string.IsNullOrEmpty(all_apps[i].DiscoveryUrls.FirstOrDefault()))
                                    if ((server = ServerExists(all_apps[i].DiscoveryUrls.FirstOrDefault())) == null)
                                    {
                                        // The application's URL list is replaced in place with the
                                        // output of ValidateUAServerUrls before UAServer is
                                        // constructed, so the new server only sees validated URLs.
                                        // The reuse branch leaves URLs as they are.
                                        var valid_urls = ValidateUAServerUrls(all_apps[i].DiscoveryUrls);
                                        all_apps[i].DiscoveryUrls.Clear();
                                        all_apps[i].DiscoveryUrls.AddRange(valid_urls);

                                        server = new UAServer(this, all_apps[i]) { DiscoverySource = EServer.ServerDiscoveryType.LocalDiscoveryHost };
                                        ReportBrowsedResource(server);
                                        discoveredServers.Add(server);
                                    }
                                    else
                                    {
                                        server.DiscoverySource = EServer.ServerDiscoveryType.LocalDiscoveryHost;
                                        ReportBrowsedResource(server);
                                        discoveredServers.Add(server);
                                    }
                                else
                                {
                                    // The null-conditional operator keeps the log line from
                                    // throwing while it reports an application that supplied an
                                    // empty first URL.
                                    Debugging.LogTrace.WriteError(string.Format("The discovery server {0} sent an empty url for the server {1}", url, all_apps[i]?.ApplicationName));
                                }
                            }
                            else
                            {
                                if (url.Port == 4840)
                                {
                                    check4SpecialPort = false;
                                }
                            }
                        }

                        // Leaves the URL loop after the first discovery server that returned
                        // applications.
                        break; // we have founded apps. Leave autodicovery loop
                    }
                }
                catch (Exception e)
                {
                    // Connection failures, timeouts and other errors are only logged. Browsing
                    // then continues with the fixed endpoint and the port scan, so an unreachable
                    // discovery server does not end the browse.
                    Debugging.LogTrace.WriteInfo("21121620 - Could not reach the local discovery server. Exception: " + e.Message);
                }
            }

            #region "OPC Expert in the browse list"

            // Discovering OPC Expert-Server
            UriBuilder discoveryurl = CreateOpcExpertUAServerDiscoveryUrl();

            // The fixed endpoint is skipped when any server already found uses the same port as
            // its URL, because the discovery server has already covered it.
            if (!discoveredServers.Exists(s =>
                   new UriBuilder(s.Url).Port == discoveryurl.Port))
            {
                try
                {
                    // No discovery server describes this endpoint, so a description is built by
                    // hand with one URL and a display name.
                    ApplicationDescription opcexpertDescription = new ApplicationDescription();
                    opcexpertDescription.DiscoveryUrls = new StringCollection();
                    opcexpertDescription.DiscoveryUrls.Add(discoveryurl.ToString());
                    opcexpertDescription.ApplicationName = new LocalizedText("OPC Expert");

                    EServer server;
                    if ((server = ServerExists(discoveryurl.ToString())) == null)
                    {
                        server = new UAServer(this, opcexpertDescription) { DiscoverySource = EServer.ServerDiscoveryType.LocalDiscoveryHost };
                        // Locally the endpoint is added without contacting it. For a remote
                        // computer it is added only if DiscoverEndPoints(true) succeeds.
                        if (IsLocal)
                        {
                            ReportBrowsedResource(server);
                            discoveredServers.Add(server);
                        }
                        else if ((server as UAServer).DiscoverEndPoints(true))
                        {
                            ReportBrowsedResource(server);
                            discoveredServers.Add(server);
                        }
                    }
                    else
                    {
                        ReportBrowsedResource(server);
                        discoveredServers.Add(server);
                    }
                }
                catch (SocketException e)
                {
                    // Only a SocketException is caught and logged as a warning here. Other
                    // exception types propagate out of BrowseForUA.
                    Debugging.LogTrace.WriteWarning($"OPC Expert is not running on the {BrowsePath} computer.  This may not be an error if OPC Expert is not intended to be running.");
                }
            }

            #endregion

            // Known servers are read from the OPC_Server_GUIDs resource with the local machine
            // name. Their ProgID strings are URLs that carry a port, and some contain this
            // machine's name, which is later replaced by BrowsePath.
            List <ServerInfo> knownUAServers = CommonInterfaces.Utilities.LoadKnownOPCServers(Resources.Properties.Resources.OPC_Server_GUIDs, Environment.MachineName, true);
            // this portScanListForUA will contain all the port to be checked 
            // we want to make sure we check all the known ports
            Dictionary<int, List<string>> portScanListForUA = new Dictionary<int, List<string>>();
            int scanport = 0;
            foreach (var svr in knownUAServers)
            {
                // Type is a flags value, so the bitwise test keeps entries that have OPC_UA among
                // their types.
                if ((svr.Type & CommonInterfaces.Utilities.ServerType.OPC_UA) == 0)
                    continue; // not a UA server
                
                if (!CommonInterfaces.PortInformation.TryGetPort(svr.ProgID, out scanport))
                    continue;

                // When the discovery server already answered on 4840, that port is left out of the
                // map entirely.
                if (!check4SpecialPort && scanport == 4840)
                    continue;

                if (!portScanListForUA.ContainsKey(scanport))
                    portScanListForUA.Add(scanport, new List<string>()); // this key is a port we need to check, and will likely have a UA server listening on it

                if (svr.ProgID.Contains("UADiscovery"))
                    continue; // not a page for a browseable endpoint
                
                // Candidates are trimmed and stored once per port, so repeated resource entries do
                // not cause repeated probes.
                var progid = svr.ProgID.Trim();
                if (!portScanListForUA[scanport].Contains(progid))
                    portScanListForUA[scanport].Add(progid);
            }

            // On the local machine, the ports of UA servers already found are collected and passed
            // by ref to LocalUAPortScan together with the map. The servers it returns are appended
            // to the list.
            if (IsLocal)
            {
                foreach (var server in discoveredServers)
                {
                    if (server is UAServer uaserver)
                    {
                        var port = 0;
                        if (CommonInterfaces.PortInformation.TryGetPort(uaserver.Url, out port))
                        {
                            openPorts.Add(port); // this port is listed on the port list
                        }
                    }
                }
                var ps = LocalUAPortScan(ref openPorts, portScanListForUA);
                discoveredServers.AddRange(ps);
            }
            else
            {
                Debugging.LogTrace.WriteInfo($"21102701 - Starting port scan on computer: {BrowsePath}");

                // Remotely, only ports that are keys of the map are checked. StartAsyncPortChecks
                // returns the open ones, and that list replaces openPorts.
                var cps = new CommonInterfaces.ComputerPortScan(BrowsePath, portScanListForUA.Keys.ToList());
                openPorts = cps.StartAsyncPortChecks();

                Debugging.LogTrace.WriteInfo($"21102702 - Finished port scan on computer: {BrowsePath} and found {openPorts.Count} ports");

                // An open port is skipped when MatchPorts ties it to the ProgID of a UA server
                // found in this browse or already in Servers. This keeps the same endpoint from
                // being listed twice.
                foreach (var portToScan in openPorts)
                {
                    bool isfound = false;
                    foreach (var fnd in discoveredServers)
                    {
                        if (!(fnd is UAServer))
                            continue;

                        if (CommonInterfaces.PortInformation.MatchPorts(fnd.ProgID,portToScan))
                        {
                            isfound = true;
                            break;
                        }
                    }

                    if (isfound)
                        continue;

                    foreach (var fnd in Servers)
                    {
                        if (!(fnd is UAServer))
                            continue;

                        if (CommonInterfaces.PortInformation.MatchPorts(fnd.ProgID,portToScan))
                        {
                            isfound = true;
                            break;
                        }
                    }

                    if (isfound)
                        continue;

                    // if we put a server at that port, we should trylisting
                    ApplicationDescription description = new ApplicationDescription();
                    description.DiscoveryUrls = new StringCollection();
                    description.DiscoveryUrls.Add(string.Format("opc.tcp://{0}:{1}/", BrowsePath, portToScan));
                    var server = new UAServer(this, description);

                    //If port redirects to a real endpoint and not a discovery server it will be the endpoint"
                    if (server.DiscoverEndPoints(true))
                    {
                        server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                        discoveredServers.Add(server);
                        ReportBrowsedResource(server);
                    }
                    else if (portScanListForUA.TryGetValue(portToScan, out List<string> ScanCandidates))
                    {
                        // we are going to run through all the know addresses of the server we are looking for, replacing the port, path, and name, with the ones we have
                        foreach (var knownendpoint in ScanCandidates)
                        {
                            description = new ApplicationDescription();
                            description.DiscoveryUrls = new StringCollection();

                            var path = knownendpoint.Replace(Environment.MachineName, BrowsePath);
                            description.DiscoveryUrls.Add(path);
                            server = new UAServer(this, description);
                            server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                            if (server.DiscoverEndPoints(true))
                            {
                                discoveredServers.Add(server);
                                ReportBrowsedResource(server);
                                isfound = true;
                                break;
                            }
                        }
                    }                
                }
            }

            // Results appear in order: discovery server entries, then the fixed endpoint, then
            // port-scan finds.
            return discoveredServers;
        }

        /// <summary>
        /// local or remote browse the UA servers on the machine
        /// </summary>
        /// <returns></returns>
        private List<EServer> BrowseForUAOLD()
        {
            // Covers the same three phases as BrowseForUA with a few differences. It opens and
            // closes the client by hand, reads ports by splitting ProgID strings, and reports
            // nothing through ReportBrowsedResource. Locally, it feeds the ports of every found
            // server into LocalUAPortScan, not only those of UA servers.
            var configuration = EndpointConfiguration.Create();
            var appConfiguration = new ApplicationConfiguration();
            configuration.OperationTimeout = 30000;
            bool check4SpecialPort = true;
            List<EServer> discoveredServers = new List<EServer>();
            DiscoveryClient client = null;
            List<Uri> discoveryUrls = new List<Uri>()
        {
            new Uri("opc.tcp://" + BrowsePath + ":" + 4840 + "/" + "UADiscovery"),  // get to the wanted server
        };

            List<int> openPorts = new List<int>(); 
            foreach (var url in discoveryUrls)
            {
                try
                {
                    // The finally block below closes whichever client was last created, whether
                    // FindServers succeeded or threw.
                    client = DiscoveryClient.Create(url, EndpointConfiguration.Create(appConfiguration));
                    client.TransportChannel.OperationTimeout = 30000;
                    var all_apps = client.FindServers(null);
                    // An empty result leaves the loop without the break, so browsing moves on to
                    // the fixed endpoint.
                    if (all_apps.Count > 0)
                    {
                        for (int i = 0; i < all_apps.Count; i++)
                        {
                            if (all_apps[i].ApplicationType != ApplicationType.DiscoveryServer)
                            {
                                EServer server = null;
                                if (!string.IsNullOrEmpty(all_apps[i].DiscoveryUrls.FirstOrDefault()))
                                    if ((server = ServerExists(all_apps[i].DiscoveryUrls.FirstOrDefault())) == null)
                                    {
                                        var valid_urls = ValidateUAServerUrls(all_apps[i].DiscoveryUrls);
                                        all_apps[i].DiscoveryUrls.Clear();
                                        all_apps[i].DiscoveryUrls.AddRange(valid_urls);

                                        server = new UAServer(this, all_apps[i]) { DiscoverySource = EServer.ServerDiscoveryType.LocalDiscoveryHost };
                                        discoveredServers.Add(server);
                                    }
                                    else
                                    {
                                        server.DiscoverySource = EServer.ServerDiscoveryType.LocalDiscoveryHost;
                                        discoveredServers.Add(server);
                                    }
                                else
                                {
                                    Debugging.LogTrace.WriteError(string.Format("The discovery server {0} sent an empty url for the server {1}", url, all_apps[i]?.ApplicationName));
                                }
                            }
                            else
                            {
                                if (url.Port == 4840)
                                {
                                    check4SpecialPort = false;
                                }
                            }
                        }

                        break; // we have founded apps. Leave autodicovery loop
                    }
                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteInfo("21121620 - Could not reach the local discovery server. Exception: " + e.Message);
                }
                finally
                {
                    if (client != null)
                        client.Close();
                }
            } // for

            #region "OPC Expert in the browse list"

            // Discovering OPC Expert-Server
            UriBuilder discoveryurl = CreateOpcExpertUAServerDiscoveryUrl();


            // The count equals zero exactly when no found server shares the fixed endpoint's port,
            // the same test as Exists in BrowseForUA.
            if ((from s in discoveredServers
                 where
                   new UriBuilder(s.Url).Port == discoveryurl.Port
                 select s)

                 .Count() == 0)
            {
                try
                {
                    ApplicationDescription opcexpertDescription = new ApplicationDescription();
                    opcexpertDescription.DiscoveryUrls = new StringCollection();
                    opcexpertDescription.DiscoveryUrls.Add(discoveryurl.ToString());
                    opcexpertDescription.ApplicationName = new LocalizedText("OPC Expert");

                    EServer server;
                    if ((server = ServerExists(discoveryurl.ToString())) == null)
                    {
                        server = new UAServer(this, opcexpertDescription) { DiscoverySource = EServer.ServerDiscoveryType.LocalDiscoveryHost };
                        if (IsLocal)
                            discoveredServers.Add(server);
                        else if ((server as UAServer).DiscoverEndPoints(true))
                        {
                            discoveredServers.Add(server);
                        }
                    }
                    else
                    {
                        discoveredServers.Add(server);
                    }
                }
                catch (SocketException e)
                {
                    Debugging.LogTrace.WriteWarning($"OPC Expert is not running on the {BrowsePath} computer.  This may not be an error if OPC Expert is not intended to be running.");
                }
            }

            #endregion

            var progid_ports = new Dictionary<int, List<string>>();
            var known_servers = CommonInterfaces.Utilities.LoadKnownOPCServers(Resources.Properties.Resources.OPC_Server_GUIDs, Environment.MachineName, true);
            // Only entries flagged OPC_UA remain before the port map is built.
            known_servers = (from s in known_servers where ((s.Type & CommonInterfaces.Utilities.ServerType.OPC_UA) != 0) select s).ToList<CommonInterfaces.Utilities.ServerInfo>();

            // this progid_ports will contain all the port to be checked 
            // we want to make sure we check all the known ports
            foreach (var svr in known_servers)
            {
                var progid_port = svr.ProgID.Split(':');
                progid_port = progid_port[2].Split('/');

                int scanport = -1;
                if (int.TryParse(progid_port[0], out scanport))
                {
                    if (!check4SpecialPort && scanport == 4840)
                        continue;

                    if (!progid_ports.ContainsKey(scanport))
                        progid_ports.Add(scanport, new List<string>()); // this key is a port we need to check, and will likely have a UA server listening on it

                    // The key is already in the map, so a UADiscovery entry still makes its port
                    // scanned without adding a candidate. A repeated trimmed URL is also not added
                    // twice.
                    if (!svr.ProgID.Contains("UADiscovery") && !progid_ports[scanport].Contains(svr.ProgID.Trim()))
                        progid_ports[scanport].Add(svr.ProgID.Trim());
                }
            }

            if (!IsLocal)
            {
                Debugging.LogTrace.WriteInfo($"21102701 - Starting port scan on computer: {BrowsePath}");

                var cps = new CommonInterfaces.ComputerPortScan(BrowsePath, progid_ports.Keys.ToList());
                openPorts = cps.StartAsyncPortChecks();

                Debugging.LogTrace.WriteInfo($"21102702 - Finished port scan on computer: {BrowsePath} and found {openPorts.Count} ports");

                foreach (var port in openPorts)
                {
                    bool isfound = false;
                    foreach (var fnd in discoveredServers)
                    {
                        if (!(fnd is UAServer))
                            continue;

                        // if we put a known server at that port, we don't need to check it
                        var strs = fnd.ProgID.Split(':');
                        strs = strs[2].Split('/');
                        var sc = -1;
                        if (int.TryParse(strs[0], out sc))
                        {
                            if (sc == port)
                            {
                                isfound = true;
                                break;
                            }
                        }
                    }

                    if (isfound)
                        continue;

                    foreach (var fnd in Servers.Where(t => t is UAServer))
                    {
                        // if we put a known server at that port, we don't need to check it
                        var strs = fnd.ProgID.Split(':');
                        strs = strs[2].Split('/');
                        var sc = -1;
                        if (int.TryParse(strs[0], out sc))
                        {
                            if (sc == port)
                            {
                                isfound = true;
                                break;
                            }
                        }
                    }
                    if (isfound)
                        continue;

                    // if we put a server at that port, we should trylisting
                    ApplicationDescription description = new ApplicationDescription();
                    description.DiscoveryUrls = new StringCollection();
                    description.DiscoveryUrls.Add("opc.tcp://" + BrowsePath + ":" + port + "/");
                    var server = new UAServer(this, description);

                    //If port redirects to a real endpoint and not a discovery server it will be the endpoint"
                    if (server.DiscoverEndPoints(true))
                    {
                        server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                        discoveredServers.Add(server);
                        isfound = true;
                    }
                    // Falls back to the known URLs for this port, indexing the map directly. The
                    // scanned ports were taken from this map's keys.
                    if (!isfound && progid_ports.Count() > 0)
                    {
                        // we are going to run through all the know addresses of the server we are looking for, replacing the port, path, and name, with the ones we have
                        foreach (var knownendpoint in progid_ports[port])
                        {
                            description = new ApplicationDescription();
                            description.DiscoveryUrls = new StringCollection();
                            var path = knownendpoint.ToString();
                            path = path.Replace(Environment.MachineName, BrowsePath);
                            description.DiscoveryUrls.Add(path);
                            server = new UAServer(this, description);

                            server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                            if (server.DiscoverEndPoints(true))
                            {
                                discoveredServers.Add(server);
                                isfound = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // run a local port scan on the machine
                foreach(var svr_uri in discoveredServers)
                {
                    // Every found server, UA or not, adds the port of its Url before
                    // LocalUAPortScan runs.
                    var port = new Uri(svr_uri.Url).Port;
                    openPorts.Add(port);
                }
                var ps = LocalUAPortScan(ref openPorts, progid_ports);
                discoveredServers.AddRange(ps);
            }

            return discoveredServers;
        }

        /// <summary>
        /// Check if the browsed computer is running a OPC UA Discovery Server that lists servers
        /// </summary>
        /// <returns></returns>
        private bool UADiscoveryOrRegularServer()
        {
            // Returns true when the discovery server at BrowsePath:4840 lists at least one
            // application. It returns false on a local port-availability hit, an empty answer or
            // any error, and errors are logged. PortScanForUA uses the result to decide whether
            // 4840 stays in the scan list.
            try
            {
                // avoid the crash if not avaialbable 
                List<PortInformation> portsA;
                if (IsLocal && CommonInterfaces.PortInformation.CheckPortAvailability(4840, out portsA))
                    return false; // not even going to check if unavailable

                using (DiscoveryClient client = DiscoveryClient.Create(new Uri("opc.tcp://" + BrowsePath + ":4840/UADiscovery"), EndpointConfiguration.Create(new ApplicationConfiguration())))
                {
                    client.TransportChannel.OperationTimeout = 30000;
                    var apps = client.FindServers(null);
                    // Any listed application counts, including the discovery server itself.
                    if (apps.Count() > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError(24110602, e);
            }
            return false;
        }
        public async Task<List<EServer>> PortScanForUAAsync(List<EServer>servers,List<ServerInfo>known_servers)
        {
            // Runs the synchronous PortScanForUA on a thread-pool thread. The awaited result is
            // the list that method returns.
            return await Task.Run(()=> { return this.PortScanForUA(servers, known_servers); });
        }
        public List<EServer> PortScanForUA(List<EServer>servers,List<ServerInfo>known_servers)
        {
            // Runs only the port-scan phase, using a caller-supplied server list and known-server
            // list. Finds are added to servers, the same list object when the caller passed one,
            // and that list is returned. A null servers becomes a new list, while a null
            // known_servers throws in the foreach below.
            bool check4SpecialPort = true;
            List<int> openPorts = new List<int>();
            
            servers = servers ?? new List<EServer>();
            // The special-port flag comes from a live probe. When a discovery server answers on
            // 4840, that port is left out of the scan.
            check4SpecialPort = !UADiscoveryOrRegularServer();
            Dictionary<int,List<string>> portScanListForUA = new Dictionary<int,List<string>>();

            // we want to make sure we check all the known ports
            int scanport = 0;
            foreach (var svr in known_servers)
            {
                if ((svr.Type & CommonInterfaces.Utilities.ServerType.OPC_UA) == 0)
                    continue; // not a UA server
                
                if (!CommonInterfaces.PortInformation.TryGetPort(svr.ProgID, out scanport))
                    continue;

                if (!check4SpecialPort && scanport == 4840)
                    continue;

                if (!portScanListForUA.ContainsKey(scanport))
                    portScanListForUA.Add(scanport, new List<string>()); // this key is a port we need to check, and will likely have a UA server listening on it

                if (svr.ProgID.Contains("UADiscovery"))
                    continue; // not a page for a browseable endpoint

                var progid = svr.ProgID.Trim();
                if (!portScanListForUA[scanport].Contains(progid))
                    portScanListForUA[scanport].Add(progid);

            }
            if (!IsLocal)
            {
                // run a remote port scan on the machine
                Debugging.LogTrace.WriteInfo($"21102701 - Starting port scan on computer: {BrowsePath}");

                var scansrc = new CommonInterfaces.ComputerPortScan(BrowsePath, portScanListForUA.Keys.ToList());
                openPorts = scansrc.StartAsyncPortChecks();

                Debugging.LogTrace.WriteInfo($"21102702 - Finished port scan on computer: {BrowsePath} and found {openPorts.Count} ports");

                foreach (var port in openPorts)
                {
                    bool isfound = false;

                    // The caller's list and Servers are both checked, so a port already covered by
                    // a UA server in either is not probed again.
                    foreach (var fnd in servers)
                    {
                        if (!(fnd is UAServer))
                            continue;

                        if (CommonInterfaces.PortInformation.MatchPorts(fnd.ProgID,port))
                        {
                            isfound = true;
                            break;
                        }
                    }

                    if (isfound)
                        continue;

                    foreach (var fnd in Servers)
                    {
                        if (!(fnd is UAServer))
                            continue;

                        if (CommonInterfaces.PortInformation.MatchPorts(fnd.ProgID, port))
                        {
                            isfound = true;
                            break;
                        }
                    }
                    if (isfound)
                        continue;

                    // if we put a server at that port, we should trylisting
                    ApplicationDescription description = new ApplicationDescription();
                    description.DiscoveryUrls = new StringCollection();
                    description.DiscoveryUrls.Add(string.Format("opc.tcp://{0}:{1}/", BrowsePath, port));
                    var server = new UAServer(this, description);

                    //If port redirects to a real endpoint and not a discovery server it will be the endpoint"
                    if (server.DiscoverEndPoints(true))
                    {
                        server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                        servers.Add(server);
                        ReportBrowsedResource(server);
                    }
                    else if (portScanListForUA.TryGetValue(port, out List<string>ScanCandidates))
                    {
                        // we are going to run through all the know addresses of the server we are looking for, replacing the port, path, and name, with the ones we have
                        foreach (var knownendpoint in ScanCandidates)
                        {
                            description = new ApplicationDescription();
                            description.DiscoveryUrls = new StringCollection();
                            var path = knownendpoint.Replace(Environment.MachineName, BrowsePath);
                            description.DiscoveryUrls.Add(path);
                            server = new UAServer(this, description);

                            server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                            if (server.DiscoverEndPoints(true))
                            {
                                servers.Add(server);
                                ReportBrowsedResource(server);
                                isfound = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Only UA servers contribute ports here, so non-UA entries in the caller's list do
                // not affect the local scan.
                foreach (var svr_uri in servers)
                {
                    // if the local endpoint is a UAServer (remote) we will keep it 
                    if (!(svr_uri is UAServer))
                        continue;
                    int port = 0;
                    if (PortInformation.TryGetPort(svr_uri.Url, out port))
                    {
                        openPorts.Add(port);
                    }
                }
                var ps = LocalUAPortScan(ref openPorts, portScanListForUA);
                servers.AddRange(ps);
            }
            // The returned list holds the caller's original entries followed by every server this
            // scan added.
            return servers;
        }
    }
}
