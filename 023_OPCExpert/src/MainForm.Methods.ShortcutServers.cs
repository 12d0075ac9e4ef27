#define DISABLEMDNS

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Xml.Linq;
using System.Threading;
using Xi.Contracts.Constants;
using Opc.Ua;
using Opc.Ua.Configuration;
using Image = System.Drawing.Image;
using Application = System.Windows.Forms.Application;
using Control = System.Windows.Forms.Control;
using System.Configuration;
using System.ServiceModel;
using DebuggingTools;
using Debugging;
using System.Collections.Concurrent;
using Task = System.Threading.Tasks.Task;
using Expert_Server_Configuration;
using Licensing;
using CommonInterfaces;
using CommonInterfaces.Modals;
using ExpertModals;
using Resources;
using Resources.InterProcess_Resources;
using Resources.Extensions;

#if DISABLEMDNS
using System.Net.Sockets;
using System.Net;
#endif

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        #region Service and Plugins/ Opc Datasource/ Simulation etc..

        private void TSMI_RunAsAService_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item)
            {
                if (item.Tag is UAServerManager manager)
                {
                    try
                    {
                        using (var dialog = new UserAccountPicker(manager.Server.Computer.IsLocal))
                        {
                            dialog.Text = manager.ServiceName;

                            if (manager.RunningAsService)
                            {
                                string user = Utilities.GetServiceControllerStartNameFromRegistry(manager.ServiceName);
                                if (!string.IsNullOrEmpty(user) && user != "LocalSystem")
                                {
                                    dialog.UserName = user;
                                }
                            }

                            if (dialog.ShowDialog() == DialogResult.OK)
                            {
                                if (manager.ServiceName == "OPC Expert Rest API UA Server")
                                {
                                    if (UaServices.TryGetValue("OPC Expert UA Server", out UAServerManager deps) && !deps.ServerCreator.RunAsService)
                                    {
                                        InstallUAServerManagerAsService(deps, dialog);
                                    }
                                }

                                InstallUAServerManagerAsService(manager, dialog);
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        WriteEventLog(ResourceInfo.Level.Error, manager.ServiceName, "An error occurred while running {0} as a service. Error: {1}", manager.ServiceName, error.Message);
                    }
                }
                else if (item.Tag is UAServer server)
                {
                    try
                    {
                        using (var dialog = new UserAccountPicker())
                        {
                            dialog.Text = server.Description;

                            server.ApplicationSettings.RunningAsServiceValue(out bool runningAsService);

                            if (dialog.ShowDialog() == DialogResult.OK)
                            {
                                string username = dialog.LocalSystem ? null : dialog.UserName;
                                string password = dialog.LocalSystem ? null : dialog.Password;

                                if (server.Description == "OPC Expert Rest API UA Server")
                                {
                                    Task.Run(() => { InstallRemoteDatapoolAsAService(server, username, password); });
                                }

                                InstallRemoteUAServerAsAService(server, username, password);
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        WriteEventLog(ResourceInfo.Level.Error, server.Description, $"An error occurred while setting up {server.Description} as a service. Error: {error}");
                    }
                }
            }
        }

        private void InstallRemoteDatapoolAsAService(UAServer server, string username, string password)
        {
            try
            {
                if (Resources.InterProcess.UAServerHelper.FetchDatapool(server.Computer, out UAServer dp))
                {
                    dp.InstallAsAService(username, password, out string error);
                }
            }
            catch (Exception)
            {
            }
        }
        private void InstallRemoteUAServerAsAService(UAServer server, string username, string password)
        {
            if(server.InstallAsAService(username, password, out string error))
            {
                WriteEventLog(server.Description, $"Successfully sent service install request to {server.Description} (on {server.Computer.BrowsePath}) as a service.");
            }
            else
            {
                WriteEventLog(server.Description, $"Could not successfully send service install request to {server.Description} (on {server.Computer.BrowsePath}) as a service. Error: {error}");
            }
        }
        private void InstallUAServerManagerAsService(UAServerManager manager, UserAccountPicker dialog)
        {
            if (dialog.LocalSystem)
            {
                InstallUAServerManagerAsService(manager, null, null);
            }
            else
            {
                InstallUAServerManagerAsService(manager, dialog.UserName, dialog.Password);
            }
        }
        private async void InstallUAServerManagerAsService(UAServerManager manager, string username, string password)
        {
            try
            {
                var servers = GetServerOptions();
                if (servers.TryGetValue(manager, out UAServerCreator creator))
                {
                    servers = new Dictionary<UAServerManager, UAServerCreator>() { { manager, creator } };
                    creator.SetUserAccount(username, password);
                    creator.RunAsService = true;
                    creator.AutoStart = true;
                    creator.ConfigurationChanged = true;

                    var data = new ServersSetupDialog.SetupPropertyChangedEventArgs("UpdateServers", servers)
                    {
                        InstallServers = servers,
                        AsyncRefresh = true
                    };
                    await OptionsInstallServers(null, data);
                }
            }
            catch (Exception error)
            {
                Debugging.LogTrace.WriteError(error);
            }
        }
        private bool AllowCreateDAShortcutServer(Resource resource)
        {
            return resource is UABranch branch && (branch.Server as UAServer).IsDatapool() && !branch.UserFriendlyName.ToLower().Contains("expertdiagnostics");
        }
        private bool AllowCreateShortcutServer(Resource resource)
        {
            if (resource is EServer server)
            {
                if (server is UAServerMimic)
                {
                    return false;
                }

                return true;
            }
            else if (resource is EBranch branch)
            {
                if (branch.UserFriendlyName.ToLower().Contains("expertdiagnostics"))
                {
                    return false;
                }
                else if (!AllowCreateShortcutServer(branch.Server))
                {
                    return false;
                }
                else
                    return true;
            }

            return false;
        }
        private Dictionary<string, UAServerManager> GetShortcutServers(Dictionary<string, UAServerManager> servers)
        {
            return servers.Values.Where(i => i.ServerCreator.Plugindllname == "Shortcut Server Plugin.dll").ToDictionary(i => i.ServiceName);
        }
        private UAServerManager GetShortcutServer(Dictionary<string, UAServerManager> servers, string prog_id)
        {
            return GetShortcutServers(servers).Where(i => i.Value.ServerCreator.ServerURL.ToString() == prog_id).FirstOrDefault().Value;
        }
        private void TSMI_CreateShortcutServer_Click(object sender, EventArgs e)
        {
            try
            {
                TreeView tree;
                if (LastFocused == eFocused.RightTree)
                {
                    tree = tvRightTree;
                }
                else
                {
                    tree = tvLeftTree;
                }

                object init = tree.SelectedNode.Tag;
                if (init is Resource resource)
                {
                    using (var dialog = new Modals.AddShortcutServerDialog(resource, UaServices))
                    {
                        dialog.Tunneling = resource is EBranch ? !(resource as EBranch).Server.Computer.IsLocal : !(resource as EServer).Computer.IsLocal;

                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            CustomProgressBar progress_bar = new CustomProgressBar();
                            progress_bar.Text = $"{dialog.ServiceName} setup";
                            progress_bar.SetLabel($"Creating OPC UA Server \"{dialog.ServiceName}\"");
                            progress_bar.SetStyle(ProgressBarStyle.Marquee);
                            progress_bar.SetLocation(Location.X + Width / 2, Location.Y + Height / 2);
                            progress_bar.ButtonsVisible(false);
                            // Under Mono every window shares one X connection: the progress window's message loop on its own
                            // thread takes the events this window waits for while its message list scrolls (the set-up's
                            // messages), and both hang. There the set-up runs without a progress window.
                            if (Type.GetType("Mono.Runtime") != null) { progress_bar.Dispose(); progress_bar = null; }

                            Thread thread = new Thread(() => { CreateShortcutServerThread(dialog, resource, progress_bar); })
                            {
                                IsBackground = true
                            };

                            Thread progressBarThread = new Thread(() => { ProgressBarThread(progress_bar, null); })
                            {
                                IsBackground = true
                            };

                            progressBarThread.Start();
                            thread.Start();
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
            }
        }
        private void TSMI_CreateDAShortcutServer_Click(object sender, EventArgs e)
        {
            try
            {
                TreeView tree;
                if (LastFocused == eFocused.RightTree)
                {
                    tree = tvRightTree;
                }
                else
                {
                    tree = tvLeftTree;
                }

                if (tree.SelectedNode.Tag is EBranch branch)
                {
                    EServer server = branch.Server;
                    string id = GetServerIdentifier(branch.GetIdentifier(), server.DirectoryPathSeparator);
                    NodeId server_id = new NodeId(id);

                    string shortcut_prog_id = server_id.Identifier + ".Shortcut";
                    Utilities.ServerInfo server_info = server.GetServerCOMInfo();
                    server_info.Description = branch.UserFriendlyName;
                    server_info.ProgID = shortcut_prog_id;

                    Utilities.ServerInfo info = Utilities.TransformServerToMimicServer(server_info, server.Computer.BrowsePath, true);
                    server_info.Description = "Opc Da ";

                    AddServer.ConnectionType type = AddServer.ConnectionType.Tunneled;
                    if (server is RedundantServer)
                    {
                        type = AddServer.ConnectionType.Direct;
                    }
                    else if (server is XiServer)
                    {
                        type = AddServer.ConnectionType.Direct;
                    }
                    else if (server.IsDatapool() && server.Computer.IsLocal)
                    {
                        type = AddServer.ConnectionType.Direct;
                    }

                    using (AddServer mimicwindow = new AddServer(AddServer.WindowType.Mimic, type, m_localcomputer, server.Computer, info, server_info.ProgID, ExpertServerCreator.ServerURL.ToString()))
                    {
                        if (mimicwindow.ShowDialog() == DialogResult.OK)
                        {
                            UpdateTheComDataSourceUrl(mimicwindow.ExpertUAServerurl);

                            string id_name = CreateShortcutID(branch, server, mimicwindow);
                            string node_id = new NodeId(server_id.Identifier.ToString(), 2).ToString();

                            InstallMimicServer(mimicwindow.DestinationComputer, mimicwindow.ServerInfo, mimicwindow.Addtype, id_name, node_id, mimicwindow.ExpertUAServerurl);

                            if (type != AddServer.ConnectionType.Direct)
                            {
                                RefreshNode((m_localcomputer.Tag as Interfaces.Nodes).tnLeftTree);
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
            }
        }

        #region Helper Method To Create Shortcut Server
        private string GetServerIdentifier(string branchid, string separator)
        {
            string ret_val = branchid.Split(new string[] { separator }, StringSplitOptions.None).First();
            return ret_val;
        }

        private static string CreateShortcutID(EBranch thebranch, EServer theserver, AddServer mimicwindow)
        {
            if (theserver.IsDatapool())
            {
                return thebranch.GetIdentifier();
            }
            return new NodeId(mimicwindow.InstallInformation.StartID + "->" + thebranch.GetIdentifier(), 2).ToString();
        }
        private Dictionary<UAServerManager, UAServerCreator> GetShortcutServerInstalls(UAServerManager manager)
        {
            Dictionary<UAServerManager, UAServerCreator> dependancies = new Dictionary<UAServerManager, UAServerCreator>();
            if (manager.ServerCreator.RunAsService)
            {
                if (UaServices.TryGetValue("OPC Expert UA Server", out UAServerManager d) && (!d.Running || !d.RunningAsService))
                {
                    d.ServerCreator.RunAsService = manager.ServerCreator.RunAsService;
                    dependancies[d] = d.ServerCreator;
                }
            }

            dependancies[manager] = manager.ServerCreator;
            foreach (var i in dependancies)
            {
                i.Value.ConfigurationChanged = true;
                i.Value.Installed = false;
                i.Value.AutoStart = true;
                i.Value.ComServerInstall = false;
            }

            return dependancies;
        }
        private NodeDataSource SetupShortcutServer(UAServerManager manager, Resource resource, bool tunneling, string prefix)
        {
            AddArguments(manager.ServerCreator, "Shortcut Server Plugin.dll");
            manager.PropertyChanged += ServermanagerPropertyChanged;
            manager.InstallAsAServiceUAServerManager += InstallUAServerManagerAsService;

            string computer = System.Environment.MachineName;
            string datapool_identifier = string.Empty;
            string user_friendly_name = resource.UserFriendlyName;

            if (resource is EServer server)
            {
                if (tunneling && !server.Computer.IsLocal)
                {
                    computer = server.Computer.BrowsePath;
                    if (!server.IsDatapool())
                    {
                        datapool_identifier = server.GetDatapoolIdentifier(true, "->");
                    }
                }
                else
                {
                    if (!server.IsDatapool())
                    {
                        datapool_identifier = server.GetDatapoolIdentifier(true, "->");
                    }
                }

                user_friendly_name = server.ProgID;
            }
            else if (resource is EBranch branch)
            {
                if (tunneling && !branch.Server.Computer.IsLocal)
                {
                    computer = branch.Server.Computer.BrowsePath;
                    datapool_identifier = branch.GetDatapoolIdentifier(true, "->");
                }
                else
                {
                    datapool_identifier = branch.GetDatapoolIdentifier(true, "->");
                }
            }
            else throw new NotSupportedException();
            

            var server_properties = Resources.InterProcess.UAServerHelper.CreateDatapool(computer);
            var nds = new NodeDataSource(user_friendly_name, datapool_identifier, server_properties.Url);

            System.IO.Directory.CreateDirectory(manager.ServiceDirectory);
            UaServices[manager.ServiceName] = manager;
            ShortcutServerList[manager.ServiceName] = manager;
            ShortcutServerPortsUsed.Add(manager.ServerCreator.ServerURL.Port);
            ShortcutServerCount++;

            return nds;
        }
        private void CreateShortcutServerThread(Modals.AddShortcutServerDialog dialog, Resource resource, CustomProgressBar progressbar)
        {
            CreateShortcutServerThread(dialog.ServiceName, dialog.URL, dialog.ServerVendor, dialog.ServerProgID, dialog.ServerDescription, dialog.RunAsService, dialog.Tunneling, dialog.Prefix, resource, progressbar);
        }
        private void CreateShortcutServerThread(string service_name, string url, string vendor, string prog_id, string description, bool run_as_service, bool tunneling, string preffix, Resource resource, CustomProgressBar progressbar)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(() =>
                    {
                        CreateShortcutServerThread(service_name, url, vendor, prog_id, description, run_as_service, tunneling, preffix, resource, progressbar);
                    }));
                    return;
                }

                var to_be_installed = new Dictionary<UAServerManager, UAServerCreator>();

                //Create the serverInfo
                var shortcutServerInfo = Resources.UAShortcutServerHelper.CreateServerInfo(vendor, prog_id, description);

                //Create the server manager
                var manager = Resources.UAShortcutServerHelper.CreateServerManager(service_name, url, shortcutServerInfo, run_as_service);

                //Does a bunch of changes and configurations
                var data_source = SetupShortcutServer(manager, resource, tunneling, preffix);

                //Creates the ConfigurationFile needed for the shortcut server
                Resources.UAShortcutServerHelper.CreateConfigurationFile(manager, data_source);

                var dependencies = GetShortcutServerInstalls(manager);
                foreach (var i in dependencies)
                {
                    to_be_installed.Add(i.Key, i.Value);
                }
                
                // The install waits for the servers, and its refresh for this (the window's) thread: it runs on a thread of its own.
                Task.Run(() => InstallUAServer(to_be_installed, progressbar)).LogTraceException();
            }
            catch (Exception error)
            {
                WriteEventLog(ResourceInfo.Level.Error, service_name, "An error occurred while installing \"{0}\", ERROR: {1}", service_name, error.Message);
            }
        }

        private void InstallShortcutServerCreator(UAServerCreator creator, UAServerManager manager, CustomProgressBar progressbar = null)
        {
        }
        private void StartShortcutServer(UAServerManager manager, CustomProgressBar progressbar = null)
        {
        }

        #endregion

        #endregion
        #region MessageHandlers/ Error handling and Transport

        private void WriteEventError(string user_friendly_name, string format, params object[] obj)
        {
            WriteEventLog(ResourceInfo.Level.Error, user_friendly_name, format, obj);
        }
        private void WriteEventLog(string user_friendly_name, string format, params object[] obj)
        {
            WriteEventLog(ResourceInfo.Level.Information, user_friendly_name, format, obj);
        }
        private void WriteEventLog(ResourceInfo.Level info_level, string user_friendly_name, string format, params object[] obj)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() =>
                {
                    WriteEventLog(info_level, user_friendly_name, format, obj);
                }));
                return;
            }

            string message = obj == null ? format : string.Format(format, obj);
            // Send Message //
            string node_computer = m_localcomputer != null ? m_localcomputer.UserFriendlyName : new EComputer(null, Environment.MachineName).UserFriendlyName;
            ResourceInfo info = new ResourceInfo(user_friendly_name, node_computer)
            {
                Source = GetType().Name,
                MessageLevel = info_level,
                ErrorCode = 2264924160,
                Description = message
            };
            SendMessageToListView(info);
        }

        #endregion

        private void WaitForDatapool(int timeout = 8 * 1000)
        {
            try
            {
                if (UaServices.TryGetValue("OPC Expert UA Server", out UAServerManager manager))
                {
                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                    sw.Start();
                    while (sw.Elapsed < TimeSpan.FromMilliseconds(timeout))
                    {
                        if (manager.Running)
                        {
                            return;
                        }
                        Thread.Sleep(500);
                    }
                }
            }
            catch (Exception) { }
        }
        private bool CheckEndpointAvailability(UAServerManager manager, out string error)
        {
            bool http = true;
            bool https = true;

            error = "";

            try
            {
                var configuration = GetUAServerManagerConfigurationFile(manager);
                string host_name = manager.ServerCreator.ServerURL.Host;
                if (configuration.AppSettings.Settings.AllKeys.Contains("HttpsPort"))
                {
                    int port = -1;
                    if (ushort.TryParse(configuration.AppSettings.Settings["HttpsPort"].Value, out ushort _port))
                    {
                        port = _port;
                    }
                    else if (configuration.AppSettings.Settings["HttpsPort"].Value == "Any")
                    {
                        port = 57443;
                    }
                    else if (configuration.AppSettings.Settings["HttpsPort"].Value == "None")
                    {
                        https = true;
                    }

                    if (port >= 0)
                    {
                        using (TcpClient tcClnt = new TcpClient(host_name, port))
                        {
                            error += $"port {port} is currently unavailable on host \"{host_name}\"";
                            https = false;
                        }
                    }
                }

                if (configuration.AppSettings.Settings.AllKeys.Contains("HttpPort"))
                {
                    int port = -1;

                    if (ushort.TryParse(configuration.AppSettings.Settings["HttpPort"].Value, out ushort _port))
                    {
                        port = _port;
                    }
                    else if (configuration.AppSettings.Settings["HttpPort"].Value == "Any")
                    {
                        port = 57080;
                    }
                    else if (configuration.AppSettings.Settings["HttpPort"].Value == "None")
                    {
                        http = true;
                    }

                    if (port >= 0)
                    {
                        using (TcpClient tcClnt = new TcpClient(host_name, port))
                        {
                            error += $"{(string.IsNullOrEmpty(error) ? string.Empty : ", and ")}port {port} is currently unavailable on host \"{host_name}\"";
                            http = false;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            return http || https;
        }
        private ushort GetRestApiServerPort(Configuration file, out bool ssl)
        {
            ushort port = 57443;
            ssl = true;

            if (file.AppSettings.Settings.AllKeys.Contains("HttpsPort"))
            {
                if (ushort.TryParse(file.AppSettings.Settings["HttpsPort"].Value, out ushort _port))
                {
                    port = _port;
                }
            }
            else if (file.AppSettings.Settings.AllKeys.Contains("HttpPort"))
            {
                if (ushort.TryParse(file.AppSettings.Settings["HttpPort"].Value, out ushort _port))
                {
                    port = _port;
                    ssl = false;
                }
            }

            return port;
        }
        private string GetRestApiWebServerEndpoint(UAServerManager manager, bool secure = true)
        {
            bool ssl = true;
            ushort port = 57443;
            string url;

            var configuration = GetUAServerManagerConfigurationFile(manager);
            port = GetRestApiServerPort(configuration, out ssl);
            if (!secure && ssl)
            {
                // The insecure endpoint is the HTTP one: HttpPort, 57080 by default.
                ssl = false;
                port = ushort.TryParse(configuration.AppSettings.Settings["HttpPort"]?.Value, out ushort http) ? http : (ushort)57080;
            }
            url = $"{(ssl ? "https" : "http")}://{manager.ServerCreator.ServerURL.Host}";
            if (port != 80 && port != 443)
            {
                url += $":{port}";
            }

            return url;
        }
        /// <summary>
        /// The web endpoint of the client's Rest API server, which the trend page is read from: set up
        /// and started as "-installplugin rest" does when it does not run, after the data pool server
        /// it reads every item through ("-installplugin datapool"). Under Mono the server serves
        /// HTTP only (its HTTPS binding needs Windows), so there the endpoint is the HTTP one.
        /// </summary>
        private string GetTrendWebServerEndpoint()
        {
            if (!GetServerOptionsSpecific("datapool", true).serverManager.Running) InstallPlugin("datapool", false, false);
            var (manager, creator) = GetServerOptionsSpecific("OPC Expert Rest API UA Server", true);
            if (!manager.Running) InstallPlugin("rest", false, false);
            return GetRestApiWebServerEndpoint(manager, Type.GetType("Mono.Runtime") == null);
        }
        private void RestApiWebServerCheck(UAServerManager manager)
        {
            try
            {
                var config = GetUAServerManagerConfigurationFile(manager);
                var rest_api_servers = RestApiServer.GetRestApiServerFromConfiguration(config, manager);
                foreach (var rest_api_server in rest_api_servers)
                {
                    rest_api_server.Connect();
                    string endpoint = rest_api_server.Url;

                    if (rest_api_server.Connected)
                    {
                        var port = new Uri(endpoint).Port;
                        if (rest_api_server != null && port != 57080 && port != 57443)
                        {
                            AddServerToXMLCache(rest_api_server);
                        }

                        WriteEventLog(manager.ServiceName, "Rest API web server successfully hosted on endpoint {0}", endpoint);
                        RestApiEndpoints.AddRange(rest_api_server.APIEndpoints);
                        RestApiEndpoints = RestApiEndpoints.Distinct().ToList();
                    }
                    else
                    {
                        WriteEventLog(ResourceInfo.Level.Error, manager.ServiceName, "Could not reach Rest API web server on endpoint {0}", endpoint);
                        RestApiEndpoints.Add(endpoint);
                    }
                    rest_api_server.Disconnect();
                }
            }
            catch(Exception error)
            {
                Debugging.LogTrace.WriteError($"An error occurred during Rest API endpoint check for {manager.ServiceName}. Error: {error}");
            }
        }


        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        public static object RestApiGetDefaultValue(Type type)
        {
            if (type == typeof(string))
            {
                return "OPC Expert is AWESOME!";
            }
            else if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        private string GetDefaultRestApiEndpoint()
        {
            var data = RestApiEndpoints.Where(i => i.ToLower().Contains(Environment.MachineName.ToLower()));
            string url = data.FirstOrDefault(i => i.Contains("http://") || i.Contains("57080"));
            if (url != null)
                return url;

            return RestApiEndpoints.FirstOrDefault(i => i.Contains("http://") || i.Contains("57080"));
        }
        private string GetRestApiStringFromSelectedItems(string command, List<EItem> items = null, string endpoint = null, bool secure = false)
        {
            if (string.IsNullOrEmpty(endpoint) && RestApiEndpoints.Any())
            {
                endpoint = "https://localhost";
                RestApiEndpoints.Sort();

                string machine = EComputer.MachineName;

                for (int i = 0; i < RestApiEndpoints.Count; i++)
                {
                    endpoint = RestApiEndpoints[i];
                    if (!endpoint.Contains("127.0.0.1") && !endpoint.ToLower().Contains(machine))
                    {
                        if (secure && endpoint.Contains("https://"))
                        {
                            break;
                        }
                        else if (!secure && endpoint.Contains("http://")) 
                        {
                            break;
                        }
                    }
                }

                string ip = GetLocalIPAddress();

                if (endpoint.Contains("127.0.0.1"))
                {
                    endpoint = endpoint.ToLower().Replace("127.0.0.1", ip);
                }
                else if (endpoint.ToLower().Contains(machine))
                {
                    endpoint = endpoint.Replace(machine, ip);
                }
                else if (endpoint.Contains("localhost"))
                {
                    endpoint = endpoint.Replace("localhost", ip);
                }
            }


            if (items == null || items.Count == 0)
            {
                items = GetSelectedItems();
            }

            return Resources.RestAPI.GetRestEndpoint(endpoint, command, items);
        }

        private void InitializeToolStripMenuItem(ToolStripMenuItem item, string name, string text, EventHandler handler = null)
        {
            item = item ?? new ToolStripMenuItem();
            item.Name = name;
            item.Size = new System.Drawing.Size(197, 22);
            item.Text = text;
            item.Visible = true;
            item.Enabled = true;
            if (handler != null)
            {
                item.Click += handler;
            }
        }
        private void RestApiHttpsMenuItemClosingEventHandler(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
            {
                e.Cancel = true;
            }
        }
        private void RestApiHttpsMenuItemClickEventHandler(object sender, EventArgs args)
        {
            if (sender is ToolStripMenuItem item)
            {
                if (item.Name == nameof(TSMI_RestAPISnippetHttpNonSecure))
                {
                    TSMI_RestAPISnippetHttpSecure.Checked = false;
                    TSMI_RestAPISnippetHttpNonSecure.Checked = true;
                    RestApiSnippetHttps = false;
                }
                else
                {
                    TSMI_RestAPISnippetHttpSecure.Checked = true;
                    TSMI_RestAPISnippetHttpNonSecure.Checked = false;
                    RestApiSnippetHttps = true;
                }
            }
        }
    }
}
