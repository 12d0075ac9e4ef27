/*
 * Discovers servers hosted on this computer for the EComputer resource from several sources: an
 * OPC UA discovery server, a scan of local listening ports for UA endpoints, a saved cache file, a
 * folder of CSV bundles, the COM OpcEnum service for DA servers, and a probe of MQTT ports. Most
 * paths consult the Servers collection, directly or through ServerExists, to reuse or skip servers
 * already known. UA servers found by BrowseForUASingle and the async port scan go through
 * ReportBrowsedResource, which starts endpoint discovery and raises a BrowseReport property
 * change. The synchronous worker methods share _LocalUAPortScanServersFound and
 * _LocalUAPortScanServersLeftToScan, adding each server found and decrementing the counter once
 * per call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CommonInterfaces;
using Debugging;
using Opc.Ua;
using Resources.Drivers;
using static Resources.Drivers.FileManager.HeaderFormats;
using Resources.Extensions;
using Resources.InterProcess;

namespace Resources
{
    /// <summary>
    /// Computer on the network that might host servers. If IsLocal is true, this
    /// should be the local computer.
    /// </summary>
    public partial class EComputer : Resource
    {
        #region Discovery

        /// <summary>
        /// Browses for Single UA servers under an established connection. <see cref="BrowseForOpcUAServers"/>
        /// </summary>
        /// <param name="existing_servers"></param>
        public EServer BrowseForUASingle(Dictionary<string, EServer> existing_servers)
        {
            EndpointConfiguration configuration = EndpointConfiguration.Create();
            ApplicationConfiguration application_configuration = new ApplicationConfiguration();
            configuration.OperationTimeout = 30000;

            // convert the existing server collection to local server urls
            List<EServer> r = new List<EServer>();
            // Only one candidate is probed: the UADiscovery endpoint on port 4840 of the host
            // named by BrowsePath. The loop body therefore runs at most once, and the break below
            // ends it after a reachable discovery server answers.
            var uris = new List<Uri> { new Uri(string.Format(@"opc.tcp://{0}:4840/UADiscovery", BrowsePath)) };
            List<int> found_ports = new List<int>();
            foreach (Uri uri in uris)
            {
                try
                {
                    // The client is disposed when the block ends. Any failure to connect or query
                    // lands in the catch below, which only logs at info level, so an absent
                    // discovery server still lets the method go on to check the program's own UA
                    // server.
                    using (DiscoveryClient k = DiscoveryClient.Create(uri, EndpointConfiguration.Create(application_configuration)))
                    {
                        k.TransportChannel.OperationTimeout = 30000;
                        // Passing null asks for every application registered with the discovery
                        // server, without a server URI filter.
                        ApplicationDescriptionCollection v = k.FindServers(null);

                        // With no registrations, continue skips the break. As the URI list holds
                        // one entry, control moves straight to the own-server check.
                        if (v.Count == 0)
                        {
                            continue;
                        }

                        for (int m = 0; m < v.Count; m++)
                        {
                            ApplicationDescription description = v[m];
                            // The discovery server lists itself among the results; it is skipped
                            // so only real servers are considered.
                            if (description.ApplicationType == ApplicationType.DiscoveryServer) continue;
                            EServer svr = null;
                            bool is_new;
                            // A server counts as new only when its first discovery URL is
                            // non-empty and ServerExists finds no UA or Xi server with the same
                            // path and port. An empty or missing first URL leaves svr null and
                            // is_new false, which drops to the error log below.
                            if (!String.IsNullOrEmpty(description.DiscoveryUrls.FirstOrDefault()))
                            {
                                svr = ServerExists(description.DiscoveryUrls.FirstOrDefault());
                                is_new = svr == null;
                            }
                            else
                                is_new = false;

                            if (is_new)
                            {
                                // Host names that do not match BrowsePath are rewritten before the
                                // UAServer is built, so the new server is created from the
                                // corrected URL list rather than the one sent by the discovery
                                // server.
                                List<string> url = ValidateUAServerUrls(description.DiscoveryUrls);
                                description.DiscoveryUrls.Clear();
                                description.DiscoveryUrls.AddRange(url);
                                svr = new UAServer(this, description) { DiscoverySource = EServer.ServerDiscoveryType.LocalDiscoveryHost };
                                // A server absent from both existing_servers and Servers, matched
                                // by GetIdentifier, ends the method at once, so one call returns
                                // at most one such server. Servers already known to either
                                // collection are still reported and collected in r, which later
                                // decides whether the own-server check runs.
                                if (!existing_servers.ContainsKey(svr.GetIdentifier()) && Servers.FindIndex(t => t.GetIdentifier() == svr.GetIdentifier()) == -1)
                                {
                                    ReportBrowsedResource(svr);
                                    return svr;
                                }
                                ReportBrowsedResource(svr);
                                r.Add(svr);
                            }
                            else if (svr != null)
                            {
                                // An existing server is retagged as found through the discovery
                                // host. When it is unknown to both collections it is returned
                                // without being reported, unlike the new-server branch.
                                svr.DiscoverySource = EServer.ServerDiscoveryType.LocalDiscoveryHost;
                                if (!existing_servers.ContainsKey(svr.GetIdentifier()) && Servers.FindIndex(t => t.GetIdentifier() == svr.GetIdentifier()) == -1)
                                {
                                    return svr;
                                }
                                else
                                {
                                    ReportBrowsedResource(svr);
                                    r.Add(svr);
                                }
                            }
                            else
                            {
                                // Reached only when the first discovery URL is null or empty. The
                                // entry is logged and the loop continues with the next
                                // description.
                                LogTrace.WriteError($"The discovery server {uri} sent an empty url for the server {description?.ApplicationName}");
                            }
                        }

                        // Leaves the URI loop once the first reachable discovery server's list has
                        // been processed.
                        break;
                    }
                }
                catch (Exception err)
                {
                    //this is debug only as you don't need a discovery server running to browse for local UA servers
                    LogTrace.WriteInfo("21121620 - Could not reach the local discovery server. Exception: " + err.Message);
                }
            }
            UriBuilder discoveryurl = CreateOpcExpertUAServerDiscoveryUrl();
            // The program's own UA server is checked only when no server already collected in r
            // uses the same port as its discovery URL. r holds only servers known beforehand,
            // since a server unknown to both collections would already have been returned.
            if (!r.Exists(s => new UriBuilder(s.Url).Port == discoveryurl.Port))
            {
                //check our own server
                try
                {
                    // A minimal description carrying only the discovery URL and a name lets a
                    // UAServer be built for the program's own server without asking a discovery
                    // server about it.
                    ApplicationDescription description = new ApplicationDescription();
                    description.DiscoveryUrls = new StringCollection();
                    description.DiscoveryUrls.Add(discoveryurl.ToString());
                    description.ApplicationName = new LocalizedText("OPC Expert");
                    EServer ouruaserver = ServerExists(discoveryurl.ToString());
                    if (ouruaserver == null)
                    {
                        ouruaserver = new UAServer(this, description) { DiscoverySource = EServer.ServerDiscoveryType.LocalDiscoveryHost};
                        // On the local computer the own server is accepted without contacting it.
                        // On a remote computer DiscoverEndPoints(true) must succeed first; on
                        // failure nothing is added and the method falls through to return null.
                        if (IsLocal)
                        {
                            if (!existing_servers.ContainsKey(ouruaserver.GetIdentifier()) && Servers.FindIndex(t => t.GetIdentifier() == ouruaserver.GetIdentifier()) == -1)
                            {
                                ReportBrowsedResource(ouruaserver);
                                return ouruaserver;
                            }
                            else
                            {
                                ReportBrowsedResource(ouruaserver);
                                r.Add(ouruaserver);
                            }
                        }
                        else
                        {
                            if ((ouruaserver as UAServer).DiscoverEndPoints(true))
                            {
                                if (!existing_servers.ContainsKey(ouruaserver.GetIdentifier()) && (Servers.FindIndex(t => t.GetIdentifier() == ouruaserver.GetIdentifier()) == -1))
                                {
                                    ReportBrowsedResource(ouruaserver);
                                    return ouruaserver;
                                }
                                else
                                {
                                    ReportBrowsedResource(ouruaserver);
                                    r.Add(ouruaserver);
                                }
                            }
                        }
                    }
                    else
                    {
                        // An already known own server follows the same rule as the other branches:
                        // it is reported and returned if unknown to both collections, otherwise it
                        // is reported and added to r.
                        if (!existing_servers.ContainsKey(ouruaserver.GetIdentifier()) && Servers.FindIndex(t => t.GetIdentifier() == ouruaserver.GetIdentifier()) == -1)
                        {
                            ReportBrowsedResource(ouruaserver);
                            return ouruaserver;
                        }
                        else
                        {
                            ReportBrowsedResource(ouruaserver);
                            r.Add(ouruaserver);
                        }
                    }
                }
                catch (SocketException)
                {
                    // Only socket errors are turned into this warning; any other exception from
                    // this block propagates to the caller.
                    LogTrace.WriteWarning("OPC Expert is not running on the " + BrowsePath + " computer. This may not be an error if OPC Expert is not intended to be running.");
                }
            }
            // Null means no server unknown to both existing_servers and Servers was found, whether
            // or not known servers were reported on the way.
            return null;
        }

        /// <summary>
        /// Reports a browsed server to listeners through a BrowseReport property change, and
        /// ignores any resource that is not an EServer. For UA servers, endpoint discovery is
        /// started without being awaited, so the report is not held up by network traffic. When
        /// CheckForCachedServer finds a cached copy, the notification is sent for the server
        /// returned by ProgressServerCheck instead of svr.
        /// </summary>
        void ReportBrowsedResource(Resource resource)
        {
            if(resource is EServer svr)
            {
                if(svr is UAServer asUA)
                {
                    //async this to get information about it
                    asUA.DiscoverEndPointsAsync(true);
                }
                
                //get the cached version of the server if it already exists              
                if(CheckForCachedServer(svr, svr.GetBrowseType(), out EServer cachedServer) is true)
                {
                    //this is so updates to the value in the UI are up to date
                    EServer prg = ProgressServerCheck(svr);
                    OnPropertyChanged(prg, new PropertyChangedEventArgs("BrowseReport"));
                }
                else
                {
                    OnPropertyChanged(svr, new PropertyChangedEventArgs("BrowseReport"));
                }
                
            }
        }

        /// <summary>
        /// Performs a local UA port scan to find servers that are advertised on the machine. Returns
        /// a list of UA servers found.
        /// </summary>
        /// <param name="_PortsFound">List of ports found on the computer. This will be used to eliminate
        /// duplicates during OPC COM browsing.</param>
        public List<EServer> LocalUAPortScan(ref List<int> _PortsFound, Dictionary<int, List<String>> _KnownPorts)
        {
            // Blocks the caller until the async scan finishes. Ports recorded during the scan are
            // added to the list object passed in, so the caller sees them afterwards. The known
            // ports map decides which of those ports are probed for UA.
            return LocalUAPortScanAsync(_PortsFound, _KnownPorts).Result;
        }

        /// <summary>
        /// Works in two phases. First it walks every process's open ports and queues local
        /// listening ports that have not been seen yet and are not already used by a cached UA
        /// server. Then it probes only the queued ports that are keys of known_ports, one at a
        /// time, collecting every UA server whose endpoints respond.
        /// </summary>
        private async Task<List<EServer>> LocalUAPortScanAsync(List<int> ports_found, Dictionary<int, List<String>> known_ports)
        {
            try
            {
                // Create a list to store all the EServer objects we find
                List<EServer> discovered_servers = new List<EServer>();

                // Create a list to store the ports we find that need scanning
                List<PortInformation> port_information = new List<PortInformation>();

                // Get a list of all the process Ids and open ports on this machine
                Dictionary<int, List<PortInformation>> open_port_information = PortInformation.GetPortInformationByProcess(-1);

                // Get an enumeration of all the UAServers in the casche
                var current_uaservers = Servers.Where(u => u is UAServer);

                // Call GetProcesses to get all currently active processes on the system
                Process[] processes = Process.GetProcesses();

                foreach (Process process in processes)
                {
                    // Get all this process's open ports
                    if (open_port_information.TryGetValue(process.Id, out List<PortInformation> open_ports) is true)
                    {
                        // Lets go thorough each port
                        foreach (PortInformation portinfo in open_ports)
                        {
                            try
                            {
                                // invalid port or we've already processed this port
                                if (portinfo.Port <= 0 || ports_found.Contains(portinfo.Port))
                                    continue;

                                // Only store local address ports
                                if (portinfo.LocalAddress.Contains(String.Format(":{0}", portinfo.Port)))
                                {
                                    // Store this port so we don't process it again from another process
                                    ports_found.Add(portinfo.Port);
                                    // A UA server on this port has not already been added to the cache, add this port to the list to test for a UA server
                                    if (!current_uaservers.Any(s => portinfo.Port == PortInformation.GetPort(s.ProgID)))
                                    {
                                        port_information.Add(portinfo);
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                // A bad entry is logged and skipped, and the scan of the remaining
                                // ports carries on.
                                LogTrace.WriteError("22061991 - There was a problem parsing a port in UA Browse. Error: " + err.ToString());
                            }
                        }
                    }
                }

                // Ports queued above but absent from known_ports are never contacted, though they
                // remain in ports_found.
                foreach (var port in port_information)
                {
                    // Look in the list of known ports to make sure this is something we need to check
                    if (!known_ports.ContainsKey(port.Port))
                        continue;

                    try
                    {
                        // in this case the list will always contain the base url, so the known port added above will be checked
                        var endpoint = port.GetEndpoint().Replace("0.0.0.0",System.Environment.MachineName);
                        // Create an application description to fool the server into thinking its talking to a discovery url
                        ApplicationDescription description = new ApplicationDescription
                        {
                            DiscoveryUrls = new StringCollection
                            {
                                "opc.tcp://" + endpoint + "/"
                            }
                        };
                        UAServer server = new UAServer(this, description);

                        // try to discover the endpoints directly on the port which will leave everything in the UA server set correctly
                        var additional_ports = known_ports[port.Port].ToList();
                        // The strings mapped to this port are passed as fallback port numbers.
                        // Each probe is awaited before the next port is tried, so the ports are
                        // checked in sequence.
                        var servers = await UADiscoveryCheckAsync(server, additional_ports);
                        discovered_servers.AddRange(servers);
                    }
                    catch (Exception err)
                    {
                        // One failing port is logged with its address and does not stop the
                        // others.
                        LogTrace.WriteError(string.Format("22061001 - There was a problem parsing a port in UA Browse. For: {0} Error: {1}", port.IPAddress, err));
                    }
                }

                return discovered_servers;

            }
            catch (Exception err)
            {
                // Errors outside the per-port handlers, such as while reading the process or port
                // tables, end the scan with an empty list instead of an exception.
                LogTrace.WriteError("22070601 - There was an exception while doing a local UA port scan. Exception: " + err.Message);
                return new List<EServer>();
            }
        }

        /// <summary>
        /// Waits a fixed five seconds, then interrupts each thread that is still alive. Interrupt
        /// only takes effect on a thread that is blocked in a wait, sleep or join, or that later
        /// enters one. Errors for a single thread are ignored, and any exception, including a
        /// thread abort during the wait, just ends the method.
        /// </summary>
        private void KillScanThreads(List<Thread> _Threads)
        {
            //Threads take up to 1 second to die, so sleeping for 5 seconds should kill all threads
            //But we don't want them waiting around 
            try
            {
                System.Threading.Thread.Sleep(5000);
                foreach (Thread t in _Threads)
                {
                    try
                    {
                        if (t.IsAlive)
                        {
                            t.Interrupt();
                        }
                    }
                    catch (Exception)
                    {
                        //if it is already dead, you can't kill it
                    }
                }
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception)
            {
                return;
            }
        }

        private async Task<List<EServer>> UADiscoveryCheckAsync(UAServer server, List<string> additional_ports)
        {
            var results = new List<EServer>();
            try
            {
                if (await server.DiscoverEndPointsAsync(true))
                {
                    //Add our newly discovered server to the list of discovered servers
                    server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                    results.Add(server);
                    ReportBrowsedResource(server);
                    return results;
                }

                if (additional_ports.Any())
                {
                    foreach (string port in additional_ports)
                    {
                        if (int.TryParse(port, out int uport))
                        {
                            // The fallback URL keeps everything from server.Url except the port.
                            // Because server is reassigned below, each later fallback is built
                            // from the Url of the server created in the previous attempt.
                            UriBuilder url = new UriBuilder(server.Url) { Port = uport };
                            //Wasn't successful, create new good servers based on endpoints
                            ApplicationDescription description = new ApplicationDescription
                            {
                                DiscoveryUrls = new StringCollection
                            {
                                url.ToString()
                            }
                            };
                            server = new UAServer(this, description);
                            if (await server.DiscoverEndPointsAsync(true))
                            {
                                server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                                results.Add(server);
                                ReportBrowsedResource(server);
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception is logged with its code, and the servers gathered so far are still
                // returned.
                LogTrace.WriteError(24110135, err);
            }
            return results;
        }

        /// <summary>
        /// Synchronous probe that records successes in _LocalUAPortScanServersFound instead of
        /// returning them. Here the fallback list holds full discovery URLs, and the fallback loop
        /// stops at the first one that answers. The finally block decrements
        /// _LocalUAPortScanServersLeftToScan on every exit path, including the early return on a
        /// thread abort, so the counter drops by one per call whatever the outcome.
        /// </summary>
        private  void UADiscoveryCheck(UAServer server, List<string> sAdditional)
        {
            try
            {
                try
                {
                    bool result = false;
                    var endpoints = server.DiscoverEndPoints(true);
                    if (endpoints)
                    {
                        result = true;
                        //Add our newly discovered server to the list of discovered servers
                        server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                        _LocalUAPortScanServersFound.Add(server);
                        ApplicationDescription description = new ApplicationDescription();
                        description.DiscoveryUrls = new StringCollection();
                    }

                    // Fallbacks are tried only when the direct probe failed and at least one URL
                    // was supplied.
                    if (!result && sAdditional.Count() != 0)
                    {
                        foreach (string url in sAdditional)
                        {
                            //Wasn't successful, created new good servers based on endpoints
                            ApplicationDescription description = new ApplicationDescription
                            {
                                DiscoveryUrls = new StringCollection
                                {
                                    url
                                }
                            };
                            // Each fallback replaces server, so after the loop the variable refers
                            // to the last server tried.
                            server = new UAServer(this, description);
                            endpoints = server.DiscoverEndPoints(true);
                            if (endpoints)
                            {
                                result = true;
                                server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                                _LocalUAPortScanServersFound.Add(server);
                                break; // Don't try anymore ports
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception)
                {
                    //nothing to do here
                }
            }
            finally
            {
                _LocalUAPortScanServersLeftToScan--;
            }
        }

        /// <summary>
        /// Worker function for the BackGroundWorker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UACheckBackgroundThread_Work(object sender, DoWorkEventArgs e)
        {
            // The argument must be a List<object> whose first element is the server to probe. The
            // same list becomes the result, so the completion handler receives its input back. A
            // failed cast here happens outside the try below.
            List<object> args = (List<object>)e.Argument;
            e.Result = args;

            try
            {
                // A null or non-UAServer first element raises an exception inside the try, which
                // is swallowed like any discovery failure.
                UAServer Server = args[0] as UAServer;
                Server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;

                //Right now we are going to assume that if the UA server exists, its valid, even if we can't connect to it
                if (Server.DiscoverEndPoints(true))
                    _LocalUAPortScanServersFound.Add(Server);
            }
            catch (Exception)
            {
            }
            // Runs after the try whether discovery succeeded, failed or threw, so each completed
            // work item lowers the remaining count by one.
            _LocalUAPortScanServersLeftToScan--;
        }

        #endregion

        #region CacheLoading

        /// <summary>
        /// Browses a saved Cache file for a list of servers found on the system
        /// </summary>
        /// <returns></returns>
        public List<EServer> BrowseCacheForServers(string cachefilename)
        {
            // Cache items are read into a throwaway localhost computer and network. Every server
            // whose computer name matches this BrowsePath ignoring case, for example Plant-PC and
            // PLANT-PC, is re-parented to this computer and marked as coming from the cache file.
            // Servers for other computers are dropped.
            List<EServer> servers_found = new List<EServer>();

            var objects_read = Cache.CacheFileManager.ProcessCacheItems(cachefilename, new EComputer((Resource)null, "localhost"), new ENetwork(null, "Entire Network"));
            var existing = objects_read.Where(r => r is EServer).ToList();

            foreach (EServer s in existing)
            {
                if (s.Computer.BrowsePath.ToUpper() == BrowsePath.ToUpper())
                {
                    s.DiscoverySource = EServer.ServerDiscoveryType.CacheFile;
                    s.Parent = this;
                    s.Computer = this;
                    servers_found.Add(s);
                }
            }
            
            return servers_found;

        }
        #endregion

        #region Xml

        public List<string> ValidateUAServerUrls(StringCollection discoveryUrls)
        {
            var processed_urls = new List<string>(discoveryUrls.Count);
            bool warned = false;
            foreach (var url in discoveryUrls)
            {
                var original_url = new Uri(url);
                string updated_url;
                if (original_url.Host.ToLower() != BrowsePath.ToLower() && !IsLocal)
                {
                    LogTrace.WriteWarning("The discovery url for the UA Server host name is incorrect: " + original_url.Host + " instead of: " + BrowsePath);
                    if (!warned)
                    {
                        warned = true;
                        string why = string.Format("OPC Expert encountered a problem with the discovery url for the server \"{0}\" The computer name in the url returned from the " +
                             "UA discovery server running on the \"{1}\" computer does not match the computer name in OPC Expert.{2}{2}Computer name in OPC Expert: {3}" +
                             "{2}Computer name from the UA discovery server: {4}{2}{2}OPC Expert will automatically update the discovery url with \"{1}\"", url, BrowsePath, Environment.NewLine, BrowsePath, original_url.Host);

                        // Raise hint info to task pane
                        var st_fr = new ResourceInfo(url, this.BrowsePath);
                        st_fr.Source = this.GetType().Name;
                        st_fr.MessageLevel = Resources.ResourceInfo.Level.Warning;
                        st_fr.Description = why;
                        LogTrace.WriteWarning(why);

                        this.ResourceInfo.Enqueue(st_fr);
                    }
                    // Only the local path is carried over, so any query or fragment in the
                    // original URL is lost.
                    updated_url = new UriBuilder(original_url.Scheme, this.BrowsePath, original_url.Port, original_url.LocalPath).Uri.AbsoluteUri;
                }
                else
                    updated_url = url;
                processed_urls.Add(updated_url);
            }


            return processed_urls.ToList();
        }

        public EServer ServerExists(string serverurl)
        {
            foreach (EServer s in Servers.Where(s => s is UAServer || s is XiServer))
            {
                var uri2 = new Uri(serverurl);
                var uri = new Uri(s.Url);
                // Ignore the scheme, just check the path and port
                if (uri.LocalPath.ToLower() == uri2.LocalPath.ToLower() && uri.Port == uri2.Port)
                    return s;
            }
            return null;
        }

        /// <summary>
        /// Runs only for the local computer. Each subfolder of the Expert CSV Files folder beside
        /// the executable that holds exactly one .oea file is a bundle named after that file. An
        /// existing playback CSVBundleServer with that name is reused; otherwise a new one is
        /// created in Playback mode. Subfolders with no .oea file or with several are skipped, and
        /// errors for one bundle are ignored.
        /// </summary>
        private List<EServer> BrowseForCSVServers()
        {
            var servers_discovered = new List<EServer>();

            if (IsLocal)
            {
                var csv_directory = $@"{DataPool.ExcecutableDirectory}\Expert CSV Files";

                if (!Directory.Exists(csv_directory))
                    return servers_discovered;

                try
                {
                    foreach (var file in Directory.GetDirectories(csv_directory))
                    {
                        var subdirfiles = Directory.GetFiles(file, "*.oea");
                        if (subdirfiles.Count() == 1)
                        {
                            var sName = Path.GetFileNameWithoutExtension(subdirfiles[0]);
                            // We may have already created a CSV server from a saved file
                            CSVBundleServer csv = null;
                            if (!Servers.Exists(t => t is CSVBundleServer && (t as CSVBundleServer).UserFriendlyName == sName && (t as CSVBundleServer).Settings.Mode == Drivers.Mode.Playback))
                            {
                                CSVSettings s = new CSVSettings();
                                s.FilePath = subdirfiles[0];
                                s.Mode = Drivers.Mode.Playback;
                                csv = new CSVBundleServer(this, sName, s);
                            }
                            else
                            {
                                csv = Servers.First(t => t is CSVBundleServer && (t as CSVBundleServer).UserFriendlyName == sName && (t as CSVBundleServer).Settings.Mode == Drivers.Mode.Playback) as CSVBundleServer;
                            }

                            try
                            {
                                // The bundle is connected so its header can be read, and it is
                                // kept only when the header format is not Custom. If Connect or
                                // the header check throws, Disconnect is not reached for this
                                // bundle.
                                csv.Connect();

                                if (csv.Settings.HeaderFormat.Format != HeaderFormat.Custom)
                                    servers_discovered.Add(csv);

                                csv.Disconnect();
                            }
                            catch (Exception)
                            {
                                //nothing to do here
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //nothing to do here
                }
            }
            return servers_discovered;
        }
        /// <summary>
        /// Asks OpcEnum, through OpcCom.ServerEnumerator, for the Data Access 2.0 servers on this
        /// computer. It sorts them by description and turns each into an OPCServer, or reuses the
        /// matching known server.
        /// </summary>
        private List<EServer> BrowseForDAServers()
        {
            LogTrace.WriteMethodLog(true, "BrowseForDAServers: " + UserFriendlyName);

            List<EServer> servers_discovered = new List<EServer>();

            Opc.Server[] opc_servers = null;
            var specification = Opc.Specification.COM_DA_20;
            Opc.IDiscovery opc_enum = null;
            try
            {
                opc_enum = new OpcCom.ServerEnumerator();

                opc_servers = new Opc.Server[] { };

            }
            catch (Exception err)
            {
                throw err;
            }
            try
            {
                // The local computer's friendly name carries a " (This Computer)" suffix, which
                // must be removed before the name is usable as a host name.
                LogTrace.WriteInfo("Grabbing all " + specification.Description + " servers located on " + UserFriendlyName + " via OpcEnum...");
                // EnumerateServers sometimes finds servers whose ProgID/ClassID don't wan't to exist
                if (IsLocal)
                {
                    //must remove the (This Computer) from the computer name
                    opc_servers = opc_enum.GetAvailableServers(specification, UserFriendlyName.Replace(" (This Computer)", ""), null);
                }
                else
                {
                    opc_servers = opc_enum.GetAvailableServers(specification, UserFriendlyName, null);
                }

                // Two filters drop entries with an empty ProgID and entries with no class id.
                opc_servers = opc_servers.Where(t => t.sProgId != "").ToList<Opc.Server>().ToArray();
                opc_servers = opc_servers.Where(t => {return t.gClsid!=null;  }).ToList<Opc.Server>().ToArray(); 

                LogTrace.WriteInfo("21080910 - DA Servers Found: " + opc_servers.Count().ToString());

                LogTrace.WriteInfo("Finished grabbing all " + specification.Description + " servers located on " + UserFriendlyName + " via OpcEnum");
            }
            catch (Exception err)
            {
                uint hresult = 0;
                // For one specific HRESULT, the code looks for "0x" in the message, reads the
                // eight characters after it as a hexadecimal value, and rethrows an
                // InvalidCastException carrying the message and that value as its HResult. For
                // example, a message containing 0x1234ABCD yields 0x1234ABCD; values above
                // int.MaxValue wrap to negative in the cast in an unchecked context. When "0x" is
                // not found after the first character, or the digits do not parse, the original
                // exception is rethrown.
                if (Marshal.GetHRForException(err) == -2147467262)
                {
                    int idx = err.Message.IndexOf("0x", 0);
                    if (idx > 0)
                    {
                        string hrstring = err.Message.Substring(idx + 2, 8);
                        try
                        {
                            hresult = Convert.ToUInt32(hrstring, 16);
                            err = new InvalidCastException(err.Message, (int)hresult);
                        }
                        catch
                        {
                            hresult = 2147500034u;
                        }
                    }
                    else
                    {
                        hresult = 2147500034u;
                    }
                }
                throw err;
            }

            // Ordering by description gives the found servers a stable listing order.
            IOrderedEnumerable<Opc.Server> servers_ordered = opc_servers.OrderBy(serv => serv.Description);

            EServer exist;

            foreach (Opc.Server s in servers_ordered)
            {
                // Unknown servers become new OPCServer objects tagged with the COM DA 2.0
                // specification and the OpcEnum source, then passed to ExpertServerRegistryCheck.
                // Known servers are only retagged and included again.
                if ((exist = ServerExists(s)) == null)
                {
                    LogTrace.WriteInfo("DA Server: " + s.sProgId);
                    EServer server = new OPCServer(this, s);
                    servers_discovered.Add(server);
                    if (!server.Specifications.Contains(specification))
                        server.Specifications.Add(specification);
                    server.DiscoverySource = EServer.ServerDiscoveryType.OPCEnum;

                    ExpertServerRegistryCheck(server);
                }
                else
                {
                    exist.DiscoverySource = EServer.ServerDiscoveryType.OPCEnum;
                    servers_discovered.Add(exist);
                }
            }
            LogTrace.WriteMethodLog(false, "BrowseForDAServers: " + UserFriendlyName);
            return servers_discovered;
        }

        /// <summary>
        /// Probes ports 1883 and 8883, the standard MQTT ports, with a local port scan on this
        /// computer or a remote scan otherwise. An open port is skipped when any known
        /// MqttServerSubscriber uses that port, whatever its host. Otherwise a subscriber for
        /// BrowsePath:port is tried and kept only if MqttCompatible accepts it.
        /// </summary>
        private List<EServer> BrowseForMQTTServers()
        {
            LogTrace.WriteMethodLog(true, $"BrowseForMQTTServers: {UserFriendlyName}");
            List<EServer> servers_discovered = new List<EServer>();
            List<int> default_ports = new List<int> { 1883, 8883 };
            List<int> open_ports = new List<int>();

            // The scanning process might take a while, start the process over in a seperate thread and then loop to look
            LogTrace.WriteInfo($"21112301 - Starting port scan on computer: {BrowsePath}");
            if (IsLocal)
            {
                open_ports = PortInformation.LocalPortScan(default_ports);
            }
            else
            {
                ComputerPortScan portscan = new ComputerPortScan(BrowsePath, default_ports.ToList());
                open_ports = portscan.StartAsyncPortChecks();
            }

            LogTrace.WriteInfo($"21112302 - Finished port scan on computer: {BrowsePath} and found {open_ports.Count} ports");

            // The results are ready for us, see if we got any successful connections
            foreach (int port in open_ports)
            {
                bool exists = false;

                foreach (var s in Servers)
                {
                    // This should only match servers publishing on our OPC Expert MQTT hierachy
                    if (s is MqttServerSubscriber mqtt)
                    {
                        if (mqtt.Port == port)
                        {
                            exists = true;
                            break;
                        }
                    }
                }
                if (exists == false)
                { 
                    Dictionary<string,string> options = MqttServerSubscriber.GetDefaultOptions(BrowsePath, port);
                    MqttServerSubscriber mqtt_subscriber = new MqttServerSubscriber(this, $"{BrowsePath}:{port}", options) { DiscoverySource = EServer.ServerDiscoveryType.PortScan };

                    // A subscriber that fails the compatibility check is discarded and not added
                    // to the results.
                    if (mqtt_subscriber.MqttCompatible())
                    {
                        servers_discovered.Add(mqtt_subscriber);
                        exists = true;
                    }
                }

                // Reached only on the local computer when the port was neither known nor accepted
                // under BrowsePath. A second attempt uses the host name that
                // ExpertConfiguration.UrlHostnameCheck returns for BrowsePath.
                if (exists == false && IsLocal)
                {
                    //if UseBrowsePath is facing an overlapping name the root (so a domain name or ip address) it needs to 
                    //be replaced with localhost for the scan to detect locally correctly
                    var name = ExpertConfiguration.UrlHostnameCheck(BrowsePath);
                    // Check with localhost is required
                    Dictionary<string, string> options = MqttServerSubscriber.GetDefaultOptions(name, port);
                    MqttServerSubscriber mqtt_subscriber = new MqttServerSubscriber(this, $"{name}:{port}", options) { DiscoverySource = EServer.ServerDiscoveryType.PortScan };

                    if (mqtt_subscriber.MqttCompatible())
                    {
                        servers_discovered.Add(mqtt_subscriber);
                        exists = true;
                    }

                }

            }
            // The list holds only newly created subscribers; ports that matched known MQTT servers
            // contribute nothing.
            return servers_discovered;
        }
        #endregion
    }
}
