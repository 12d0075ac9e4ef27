/*
 * Part of the main form that finds OPC UA servers on a computer and shows them, and that also
 * handles several menu actions. A UA browse merges servers already on the computer, matching
 * entries from the data-pool cache file, a discovery-server query and a known-port scan. These
 * paths share one dictionary keyed by server identifier, which is guarded by locking on the
 * dictionary itself. Each found server passes through EComputerBrowseReport to
 * CheckServerExistanceThenAddToListView, which adds it to the computer under
 * m_browse_computer_lock and then to the list view. The other members launch an HMI page through
 * the REST API server, open the REST licensing dialog, send a WCF command to the system tray, and
 * build the creator and manager for a redundancy server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Resources;

using CommonInterfaces;
using static CommonInterfaces.Utilities;
using ServerType = CommonInterfaces.Utilities.ServerType;

using Debugging;
using LiteInterfaces.WCF;
using System.ServiceModel;
using System.Data;
using Opc.Ua.Client;
using System.ComponentModel;
using Resources.Extensions;
using ExpertModals.Modals;
using Resources.InterProcess;
using Licensing;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Expert_Server_Configuration;

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Builds an HMI page for the selected items and opens it in a browser. Every failure,
        /// including the ones thrown on purpose below, ends in the empty outer catch, so a failed
        /// click gives no message and no log entry.
        /// </summary>
        private void TSMI_HMI_Click(object sender, EventArgs e)
        {
            try
            {
                List<EItem> server_items = GetSelectedItems();

                // Work existing or install new
                if (!server_items.TryGetRestApiEndpoint(out string rest_endpoint))
                {
                    // Runs only when none of the selected items yields a REST endpoint, so the
                    // endpoint of the newly installed default server is used from here on.
                    rest_endpoint = InstallRestApiServerDefault();
                }

                // Prime the servers to ensure that we have the most up to data tags/items
                var server_groups = server_items.GroupBy(i => i.Server);
                foreach (var server_group in server_groups)
                {
                    try
                    {
                        // The boolean result is discarded. Each server group has its own catch, so
                        // one server that fails to refresh its item properties does not stop the
                        // other groups or the upload.
                        bool _ = server_group.Key.GetItemProperties(server_group.ToList(), false);
                    }
                    catch (Exception) { }
                }

                // Each item is wrapped for JSON and tagged with its data-pool identifier, so the
                // server can tie each entry back to a live data point.
                var items = new List<JItem>();
                foreach (var item in server_items)
                {
                    var item_wrapper = JItem.Parse(item);
                    item_wrapper.ID = item.GetDatapoolIdentifier();
                    items.Add(item_wrapper);
                }
                // A new GUID on every click gives every upload a distinct file under the Items
                // folder, so earlier uploads are never overwritten.
                string file_name = Path.Combine("Items", System.Guid.NewGuid().ToString() + ".json");
                string endpoint = rest_endpoint.AddApiCommand("file?");
                endpoint = endpoint.AddApiParameter("name", file_name);

                // Send the item listing to the server for this computer
                string json_items = items.JsonParse();
                var json_library = RestWebClient.PostRequestStatic(endpoint, json_items);
                
                // Get the file back and use that for creation
                if (!json_library.JData.TryCastTo(out Dictionary<string, string> admin_data))
                {
                    // Thrown when the response data is not a string dictionary. The outer catch
                    // swallows it, so no browser is opened.
                    throw new ArgumentException();
                }

                // Generate the URL endpoint
                string url = rest_endpoint.AddApiCommand("hmi?");
                // Uses the file name that the server returned, not the one that was sent. If the
                // "FileName" key is missing, the indexer throws and the click ends silently.
                url = url.AddApiParameter("file", admin_data["FileName"]);
                                
                // Attempt to determine the default browser
                string browser_path = InternetBrowserInterfaces.GetSystemDefaultBrowser();
                // Checks the default browser before launching. If it is not acceptable, the URL is
                // passed to a program chosen from the .html handlers instead.
                bool is_browser_supported = InternetBrowserInterfaces.AcceptableBrowser(browser_path);
                
                // Invoke the default browser
                if (is_browser_supported)
                {
                    Process.Start(url);
                }
                // If the default browser is not using the HTTP protocol (aka Google), lets find right application and invoke it
                else
                {
                    try
                    {
                        // Only the first handler that passes AcceptableBrowser is started. If none
                        // passes, or the lookup throws, nothing is opened.
                        var system_acceptable_browsers = InternetBrowserInterfaces.RecommendedPrograms(".html");
                        foreach (var browser in system_acceptable_browsers)
                        {
                            if (InternetBrowserInterfaces.AcceptableBrowser(browser))
                            {
                                // The URL is quoted so that the program receives it as a single
                                // argument.
                                Process.Start(browser, "\"" + url + "\"");
                                return;
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception)
            {
                
            }
        }

        #region Browser and Tree Control Routines

        /// <summary>
        /// Returns the UA servers gathered in the shared dictionary. Servers from the cache file
        /// and from the known-port scan are reported to the list view but are not added to that
        /// dictionary here. The discovery-server scan runs in the background and is not awaited, so
        /// the returned list holds only what it had added by the time the port scan finished.
        /// </summary>
        private async Task<List<EServer>> BrowseAndPublishUAServersAsync(EComputer computer)
        {
            var servers_dict = new Dictionary<string, EServer>();
            // Both values are captured before any change so that the pool minimum can be restored
            // after the scans, on the error path as well.
            ThreadPool.GetMinThreads(out int minimum_workers, out int min_completion_port_threads);
            ThreadPool.GetAvailableThreads(out int available_threads, out int available_completion_port_threads);
            // Collect the UA servers already known to the computer
            try
            {
                foreach (EServer server in computer.Servers)
                {
                    if (server is UAServer ua_server)
                    {
                        if (!servers_dict.ContainsKey(ua_server.GetIdentifier()))
                        {
                            servers_dict.Add(ua_server.GetIdentifier(), ua_server);
                        }
                    }
                }

                // Known server entries are kept only if they are UA servers whose ProgID is not
                // already an identifier in the dictionary. This list is what the port scan probes.
                var known_ports = LoadKnownOPCServers().Where(
                    (ServerInfo s) => s.Type.HasFlag(ServerType.UA) &&
                        !servers_dict.ContainsKey(s.ProgID)).ToList();

                // Cached entries are shown without a network probe. The cache can hold servers of
                // other computers, hence the browse-path filter below.
                var chached_servers = computer.BrowseCacheForServers(ExpertConfiguration.ServerOptions.DataPoolCacheFileName);
                foreach (var cacheserver in chached_servers)
                {
                    if (cacheserver is UAServer)
                    {
                        // The comparison ignores case, so "host1" and "HOST1" count as the same
                        // computer.
                        if (computer.BrowsePath.ToUpper() != cacheserver.Computer.BrowsePath.ToUpper())
                        {
                            continue;
                        }
                        CheckServerExistanceThenAddToListView(computer, cacheserver);
                    }
                }

                List<Task> port_scan_threads = new List<Task>();
                // Port 4840 is the standard OPC UA discovery port.
                if (!computer.IsLocal || !PortInformation.CheckPortAvailability(4840, out List<PortInformation> _))
                {
                    // Query the discovery server when the computer is remote or the discovery port is in use
                    ScanLocalDiscoveryServerTask(computer, servers_dict);
                }
                
                // Local and remote computers get the same known-port scan. Only the discovery
                // query above depends on whether the computer is local.
                if (computer.IsLocal)
                {
                    port_scan_threads.Add(
                        ScanKnownPortAndPopulateAsync(computer, known_ports, servers_dict)
                        );
                }
                else
                {
                    port_scan_threads.Add(
                        ScanKnownPortAndPopulateAsync(computer, known_ports, servers_dict)
                        );
                }
                
                // Raise the minimum thread count when the port scans need more threads
                try
                {
                    // With the single scan task listed, this is 1. If the pool minimum were 0 and
                    // 20 threads were available, the minimum would become 1. The value is capped
                    // at the available thread count.
                    int needed_threads = port_scan_threads.Count;
                    if (minimum_workers < needed_threads)
                    {
                        needed_threads = needed_threads > available_threads ? available_threads : needed_threads;
                        ThreadPool.SetMinThreads(needed_threads, min_completion_port_threads);
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError($"An error occurred when setting the ThreadPool minimum thread count. Error: {ex}");
                }

                // Wait for all listed port scans
                await Task.WhenAll(port_scan_threads);

                
            }
            catch (Exception ex)
            {
                // The error is shown as an information-level entry in the list view and is also
                // written to the trace log.
                var message = new ResourceInfo("N/A", computer.UserFriendlyName)
                {
                    Source = "OPC Expert",
                    MessageLevel = ResourceInfo.Level.Information,
                    ErrorCode = 0x87000000,
                    Description = $"Unable to complete UA Browse",
                    Date = DateTime.Now,
                    DestinationComputerName = null
                };
                
                LogTrace.WriteError($"Unable to complete UA Browse. Error: {ex}");

                ResourceQueue queue = new ResourceQueue();
                queue.Enqueue(message);
                SendMessageToListView(queue);
            }

            // Restores the minimum captured at entry, whether or not the browse failed.
            try { ThreadPool.SetMinThreads(minimum_workers, min_completion_port_threads); }
            catch (Exception ex) { LogTrace.WriteError(ex); }

            // The lock matches the one taken by the discovery task, which may still be adding
            // entries.
            lock (servers_dict)
                return servers_dict.Values.ToList();
        }

        /// <summary>
        /// Fire-and-forget. The task is not returned, and the inner method catches and logs its own
        /// errors.
        /// </summary>
        private void ScanLocalDiscoveryServerTask(EComputer computer, Dictionary<string, EServer> servers)
        {
            Task.Run(() =>
            {
                ScanLocalDiscoveryServerInner(computer, servers);
            });
        }

        /// <summary>
        /// Pulls servers one at a time from the computer's UA discovery until BrowseForUASingle
        /// returns null. Each new server is stored, marked and reported right away instead of after
        /// the whole browse.
        /// </summary>
        private void ScanLocalDiscoveryServerInner(EComputer computer, Dictionary<string, EServer> servers)
        {
            try
            {
                // Removing the handler before adding it keeps a single subscription, because
                // several browse paths register the same handler on the same computer.
                computer.PropertyChanged -= new PropertyChangedEventHandler(EComputerBrowseReport);
                computer.PropertyChanged += new PropertyChangedEventHandler(EComputerBrowseReport);

                EServer browse_server;
                // The shared dictionary is passed in, and the loop ends only when the browse
                // returns null.
                while ((browse_server = computer.BrowseForUASingle(servers)) != null)
                {
                    string id = browse_server.GetIdentifier();
                    // A server already in the dictionary is skipped and not reported again.
                    if (servers.ContainsKey(id))
                    {
                        continue;
                    }

                    // cache it; the port scan and the caller read the dictionary on other threads
                    lock (servers)
                        servers.Add(id, browse_server);

                    // Notify visual state we have a live one in the bunch
                    if (computer.State != EComputer.ComputerState.ServerArePresent)
                    {
                        computer.State = EComputer.ComputerState.ServerArePresent;
                    }
                    
                    // We have the verified discovery source
                    if (browse_server.DiscoverySource == EServer.ServerDiscoveryType.Unknown)
                    {
                        browse_server.DiscoverySource = EServer.ServerDiscoveryType.ComputerBrowse;
                    }

                    // Immediately report
                    EComputerBrowseReport(browse_server, new PropertyChangedEventArgs("BrowseReport"));
                }
            }
            catch (Exception ex) 
            {
                LogTrace.WriteError(ex); 
            }
        }

        /// <summary>
        /// Wraps the blocking scan in a task so that the caller can await it together with other
        /// work.
        /// </summary>
        private Task ScanKnownPortAndPopulateAsync(EComputer computer, 
            List<ServerInfo> information, Dictionary<string, EServer> servers)
        {
            return Task.Run(() => ScanKnownPortAndPopulate(computer, information, servers));
        }

        /// <summary>
        /// Probes the known UA ports of the computer and reports each server it finds. Errors are
        /// logged rather than rethrown, so the awaiting caller always completes normally.
        /// </summary>
        private void ScanKnownPortAndPopulate(EComputer computer, 
            List<ServerInfo> information, Dictionary<string, EServer> servers)
        {
            try
            {
                computer.PropertyChanged -= new PropertyChangedEventHandler(EComputerBrowseReport);
                computer.PropertyChanged += new PropertyChangedEventHandler(EComputerBrowseReport);

                // A snapshot taken under the lock lets the scan run without holding the lock while
                // the discovery task writes to the dictionary.
                List<EServer> known_servers;
                lock (servers)
                    known_servers = servers.Values.ToList();
                // Result blocks this pool thread until the scan finishes.
                var discovered_servers = computer
                    .PortScanForUAAsync(known_servers, information)
                    .Result;

                // Immediately report
                foreach (var server in discovered_servers)
                {
                    // Servers found here go to the list view but are not added to the shared
                    // dictionary.
                    EComputerBrowseReport(server, new PropertyChangedEventArgs("BrowseReport"));
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(24110133, ex);
            }
        }

        /// <summary>
        /// Adds the server to the computer's Servers collection only if no entry with the same
        /// identifier, ignoring case, and the same runtime type exists. The server is passed to the
        /// list view in every case. The whole step runs under m_browse_computer_lock because
        /// several browse tasks call it at the same time.
        /// </summary>
        private void CheckServerExistanceThenAddToListView(EComputer computer, EServer server)
        {
            try
            {
                string id = server.GetIdentifier();
                lock (m_browse_computer_lock)
                {
                    // Matching on both the identifier and the exact type lets two servers of
                    // different kinds share an identifier as separate entries.
                    var server_collection = computer.Servers.FirstOrDefault(
                            (EServer s) => s.GetIdentifier().ToLower() == id.ToLower() && 
                                s.GetType() == server.GetType());

                    if (server_collection == null)
                    {
                        computer.Servers.Add(server);
                    }
                    
                    // Else they are already there
                    AddServerToListViewAsync(computer, server);
                }
            }
            catch (Exception ex) { LogTrace.WriteError(24110129, ex); }
        }

        /// <summary>
        /// Runs one browse of the given type and blocks until it ends, reporting each server as it
        /// is collected. On failure the error is logged and the servers collected so far are
        /// returned, which is none if the browse call itself threw.
        /// </summary>
        private List<EServer> BrowseEComputerAsynchronously(EComputer computer, EComputer.BrowseType type)
        {
            List<EServer> servers = new List<EServer>();

            try
            {
                // Register our callback if not already registered...
                computer.PropertyChanged -= new PropertyChangedEventHandler(EComputerBrowseReport);
                computer.PropertyChanged += new PropertyChangedEventHandler(EComputerBrowseReport);

                // Result blocks the calling thread for the whole browse.
                var discovered_servers = computer
                        .BrowseSpecificAsync(type)
                        .Result;

                // Immediately report
                foreach (var server in discovered_servers)
                {
                    // Results that are not EServer instances are dropped, and they are not
                    // reported either.
                    if (server is EServer eserver)
                    {
                        servers.Add(eserver);
                        EComputerBrowseReport(eserver, new PropertyChangedEventArgs("BrowseReport"));
                    }
                }
            }
            catch (Exception ex) { LogTrace.WriteError(24110821, ex); }

            // The found servers are returned and each is also reported through EComputerBrowseReport.
            return servers;
        }

        /// <summary>
        /// Serves both as the computer's PropertyChanged handler and as a direct call from the
        /// browse methods. Only the "BrowseReport" property is acted on, and the sender may be a
        /// single server or a list of servers.
        /// </summary>
        private void EComputerBrowseReport(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Any other property name, or any other sender type, falls through and does
                // nothing.
                switch (e.PropertyName)
                {
                    case "BrowseReport":
                        if (sender is EServer server)
                        {
                            CheckServerExistanceThenAddToListView(server.Computer, server);
                        }
                        else if (sender is List<EServer> servers)
                        {
                            foreach (EServer each_server in servers)
                            {
                                CheckServerExistanceThenAddToListView(each_server.Computer, each_server);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex) { LogTrace.WriteError(24110830, ex); }
        }
        #endregion

        #region Tree View Management
        /// <summary>
        /// Runs four start-up steps in a fixed order: load the UA servers, build the tree, apply
        /// the server view, and check for a service error. Each step has its own try/catch that
        /// logs and writes an event error, so a failure in one step does not stop the later ones.
        /// </summary>
        private void InitializaMainFormParts()
        {
            #region Load DataBase Settings
            try
            {
                LogTrace.WriteInfo("Attempting to load OPC Servers from FileName collection in " +
                    typeof(ExpertConfiguration).Name + " file");

                ShowUAServers();

                LogTrace.WriteInfo("Finished loading OPC Servers from FileName collection in " +
                    typeof(ExpertConfiguration).Name + " file");
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(ex);
                WriteEventError("OPC Expert",
                    "An error occured when loading OPC Servers from FileName collection in " +
                    typeof(ExpertConfiguration).Name + " file");
            }
            #endregion

            // Initialize the tree view
            #region Initialize TreeView
            try
            {
                LogTrace.WriteInfo("Attempting to initialize " +
                    typeof(TreeView).Name + " Control");

                InitializeTree();

                LogTrace.WriteInfo("Finished initializing " +
                    typeof(TreeView).Name + " Control");
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(ex);
                WriteEventError("OPC Expert",
                    "An error occured when initializing " +
                    typeof(TreeView).Name + " Control");
            }
            #endregion

            // Filter the currently shown servers
            #region Filter Server View
            try
            {
                LogTrace.WriteInfo("Attempting setup " +
                    typeof(TreeView).Name + " Control server-view/filter");

                ShowServers(ServerView);

                LogTrace.WriteInfo("Finished setting up " +
                    typeof(TreeView).Name + " Control server-view/filter");
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(ex);
                WriteEventError("OPC Expert",
                    "An error occured when setting up " +
                    typeof(TreeView).Name + " Control server-view/filter");
            }
            #endregion

            #region Check For Service Error
            try
            {
                LogTrace.WriteInfo("Attempting to check for service error");
                
                // See if there is a service error in the collection
                CheckForServiceError(true);
                
                LogTrace.WriteInfo("Finished checking for service error");
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(ex);
                WriteEventError("OPC Expert",
                    "An error occured when checking for service error");
            }
            #endregion
        }
        #endregion

        #region SYSTEM TRAY: purpose is to pass configuration information to the 
        /// <summary>
        /// Sends a test "run" command to the system-tray WCF server.
        /// </summary>
        private void wCFTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The client is created once and reused. Both catch blocks reset it to null so
                // that the next click builds a new one.
                m_system_tray_wcf = m_system_tray_wcf ?? AssistantWcfServer.CreateClient();
                m_system_tray_wcf.Command("run", "arg1", DateTime.Now);
                // A new handler is subscribed on every click, after the command is sent, and it
                // always returns null.
                m_system_tray_wcf.CommandReceived += delegate (string s, object[] er)
                {
                    return null;
                };
            }
            catch (CommunicationObjectFaultedException ex)
            {
                m_system_tray_wcf = null;
                LogTrace.WriteError(ex);
            }
            catch (Exception ex)
            {
                m_system_tray_wcf = null;
                LogTrace.WriteError(ex);
            }
        }
        #endregion

        /// <summary>
        /// The menu item's Tag holds the selected resource, which decides the URL used to read
        /// licensing data. Any failure, including a missing or mistyped field in the dynamic
        /// response, is caught and logged.
        /// </summary>
        private void TSMI_EditRestApiServerLicensing_Click(object sender, EventArgs e)
        {
            try
            {
                UriBuilder url = null;
                if (TSMI_EditRestApiServerLicensing.Tag is UAServer selected_ua)
                {
                    url = new UriBuilder(selected_ua.Url);
                    url = new UriBuilder("http://" + url.Host + ":57080");
                }
                else if (TSMI_EditRestApiServerLicensing.Tag is RestApiServer selected_rest_api)
                {
                    url = new UriBuilder(selected_rest_api.Url);
                }
                if (url == null)
                {
                    return;
                }
                // When the Tag is neither kind of server, the method has already returned, so a
                // URL is always set here.
                var data = Licensing.LicensingRestApi.ReadServerInformation(url.ToString(), null);
                dynamic library = data.JData;
                
                using (var frm_edit = new RestLicensingConfigurationDialog())
                {
                    frm_edit.Text = "Online Licensing Configuration (" + url.Host + ")";
                    // The explicit casts on dynamic members throw at run time if a field is absent
                    // or has another type.
                    frm_edit.LastUpdateTime = (DateTime)library.LastUpdateTime;
                    frm_edit.UpdateRate = (int)library.UpdateRate;
                    frm_edit.ComputerName = (string)library.ComputerName;

                    foreach (var client in library.Clients)
                    {
                        frm_edit.AddClient(client);
                    }
                    foreach (var license_container in library.LicenseContainers)
                    {
                        frm_edit.AddLicenseContainer(license_container);
                    }
                    
                    if (frm_edit.ShowDialog() == DialogResult.OK)
                    {
                        // not currently supported
                    }
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(24101502, ex);
            }
        }

        /// <summary>
        /// Decides whether the licensing menu applies. It is true for a RestApiServer, or for a
        /// UAServer whose Url ends with "RestApiServer" (case-sensitive), and false for everything
        /// else, including null.
        /// </summary>
        private bool AllowEditRestApiServerLicensingMenu(Resource resource)
        {
            if (resource is RestApiServer)
            {
                return true;
            }
            else if (resource is UAServer ua_server && ua_server.Url.EndsWith("RestApiServer"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the first port, counting up from the given start, that no creator in UaServices
        /// uses. Only UaServices is checked, not ports held by other programs.
        /// </summary>
        private int GetRedundantServerPort(int port = 57896)
        {
            int iter = 1;
            bool repeat = false;
            // Passes repeat until one full pass finds no clash, since a bumped port may match a
            // service already checked. With services on 57897 and 57896 in that order, the first
            // pass gives 57897, the second gives 57898, and the third finds no clash.
            do
            {
                repeat = false;
                foreach (var service_pair in UaServices)
                {
                    var creator = service_pair.Value.ServerCreator;
                    int service_port = creator.ServerURL.Port;
                    if (service_port == port)
                    {
                        port += 1;
                        iter += 1;
                        repeat = true;
                    }
                }
            }
            while (repeat);
            return port;
        }
        /// <summary>
        /// Builds a creator for an auto-starting redundancy server on this machine, with COM
        /// registration details derived from the primary server.
        /// </summary>
        private UAServerCreator CreateRedundantServerCreator
            (EServer primary, string service_name, int port, bool run_as_service, bool enable_com)
        {
            var rd_url = new UriBuilder(
                "opc.tcp",
                Environment.MachineName.ToLower(),
                port, "Redundancy").ToString();
            var new_creator = new UAServerCreator(service_name, rd_url, service_name, 
                UAServerCreator.ServerType.Redundancy, run_as_service, null)
            {
                AutoStart = true,
                ComServerInstall = enable_com
            };

            // Custom tagging for redundancy server
            var com_info = primary.GetServerCOMInfo();
            // A new GUID is generated on each call, so every redundancy creator gets its own COM
            // identity. The ProgID and description carry a Redundancy suffix that marks them apart
            // from the primary.
            var com_info_clone = new ServerInfo()
            {
                ProgID = ConvertUrlToProgID(com_info.ProgID) + ".Redundancy",
                GUID = System.Guid.NewGuid().ToString(),
                Description = com_info.Description + " (Redundancy)"
            };
            new_creator.SetComServerInfo(com_info_clone);
            return new_creator;
        }

        /// <summary>
        /// Returns the manager already registered under the creator's service name, or a new
        /// manager. A new manager is not stored in UaServices here.
        /// </summary>
        private UAServerManager CreateRedundantServerManager(UAServerCreator creator)
        {
            if (!UaServices.TryGetValue(creator.ServiceName, out var manager))
            {
                manager = new UAServerManager(creator);
            }
            return manager;
        }
    }
}
