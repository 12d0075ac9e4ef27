using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;
using CommonInterfaces;
using Debugging;
using Expert_Server_Configuration;
using Microsoft.Win32;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Resources.InterProcess_Resources;

namespace OPCExpert
{
    /// <summary>
    /// The OPC UA plug-in servers that this client installs and hosts: their arguments, start, restart,
    /// removal and the files they need.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Arguments

        /// <summary>
        /// Gives a plug-in server its plug-in library and the appSettings that the plug-in reads through
        /// its arguments (written into the server's .exe.config by UAServerCreator.Install): the logging
        /// level, its cache files and, for the Datapool, where the client's configuration is.
        /// </summary>
        private void AddArguments(UAServerCreator creator, string plugin)
        {
            if (creator == null) return;
            // File names on Windows ignore case: a name that differs only in case ("Datapool.dll") keeps the creator's file name.
            if (!string.IsNullOrEmpty(plugin) && !string.Equals(plugin, creator.Plugindllname, StringComparison.OrdinalIgnoreCase))
                creator.Plugindllname = plugin;

            Dictionary<string, string> arguments = creator.Arguments;
            arguments["LoggingLevel"] = ExpertConfiguration.Options.LoggingChoice ?? LogTrace.LoggingLevel.ToString();
            arguments["RunAsService"] = creator.RunAsService.ToString();
            arguments["ServerCache"] = creator.ServerCachePath;

            switch ((Path.GetFileName(creator.Plugindllname) ?? "").ToLowerInvariant())
            {
                case "datapool.dll":
                    // The Datapool reads the client's own configuration (licence and options).
                    arguments["PluginConfigLocation"] = ConfigurationFilePath;
                    break;
                case "bridge.dll":
                case "directbridgeserver.dll":
                    arguments["BridgeCache"] = creator.VirtualItemsPath;
                    arguments["ServerFileLocation"] = creator.ServerCachePath;
                    arguments["ItemFileLocation"] = creator.VirtualItemsPath;
                    break;
                case "selvaro.dll":
                    // The keys SelvaRo's LoadArguments reads; the machine's automation service is looked for on this computer.
                    arguments["Separator"] = "->";
                    arguments["HostName"] = "localhost";
                    arguments["DisplayName"] = creator.ServiceName;
                    arguments["ArrayAsString"] = "true";
                    arguments["Delimiter"] = ";";
                    arguments["AllowWrites"] = "true";
                    arguments["CoreHeartBeatTimeOut"] = "5000";
                    break;
                case "mqtt broker plugin.dll":
                    arguments["PluginConfigLocation"] = Path.Combine(creator.ServiceDirectory, "MQTT Broker Configuration.xml");
                    break;
                case "opc expert rest api plugin.dll":
                    arguments["RestApiServerCache"] = Path.Combine(creator.ServiceDirectory, "Rest Api Server Cache.xml");
                    break;
                case "opc expert modbus slave plugin server.dll":
                    arguments["ServerCache"] = Path.Combine(Program.ExpertLocation, "OPC Expert Modbus Slave Server", "OPC Expert Modbus Slave items.csv");
                    break;
                case "opc expert file server plugin.dll":
                    arguments["ServerCache"] = Path.Combine(creator.ServiceDirectory, "ActiveRules.xml");
                    break;
            }
        }

        #endregion

        #region Start and restart

        /// <summary>Starts a plug-in server (its service or its host process) and connects to it; the Rest API server's web endpoints are then known, if none are yet.</summary>
        private bool StartUAServer(UAServerManager manager)
        {
            if (manager == null) return false;
            bool started = false;
            try
            {
                WriteEventLog(manager.ServiceName, "Starting \"{0}\"", manager.ServiceName);
                CheckForFileExtraction(manager.ServerCreator);
                started = manager.Start();
                if (started)
                {
                    WriteEventLog(manager.ServiceName, "Started \"{0}\"", manager.ServiceName);
                    if (manager.ServiceName == "OPC Expert Rest API UA Server" && !RestApiEndpoints.Any()) RestApiWebServerCheck(manager);
                    ReconnectServer(manager.Server);
                }
                else
                {
                    WriteEventLog(ResourceInfo.Level.Error, manager.ServiceName, "\"{0}\" did not start", manager.ServiceName);
                }
            }
            catch (Exception ex)
            {
                WriteEventLog(ResourceInfo.Level.Error, manager.ServiceName, "\"{0}\" could not be started. Error: {1}", manager.ServiceName, ex.Message);
                LogTrace.WriteError(ex);
            }
            return started;
        }

        private Task<bool> StartUAServerAsync(UAServerManager manager)
        {
            return Task.Run(() => StartUAServer(manager));
        }

        /// <summary>
        /// Stops and starts a plug-in server so that it reads its changed configuration (its files are
        /// written again first), then connects to it again. Also the handler of the manager's
        /// RestartUAManager event.
        /// </summary>
        private void RestartUAServer(UAServerManager manager)
        {
            if (manager == null) return;
            try
            {
                WriteEventLog(manager.ServiceName, "Restarting \"{0}\"", manager.ServiceName);
                manager.Stop();
                if (manager.ServerCreator.ConfigurationChanged || !manager.ServerCreator.Installed)
                    manager.ServerCreator.Install();
                StartUAServer(manager);
            }
            catch (Exception ex)
            {
                WriteEventLog(ResourceInfo.Level.Error, manager.ServiceName, "\"{0}\" could not be restarted. Error: {1}", manager.ServiceName, ex.Message);
                LogTrace.WriteError(ex);
            }
        }

        private Task RestartUAServerAsync(UAServerManager manager)
        {
            return Task.Run(() => RestartUAServer(manager));
        }

        /// <summary>Restart Server on a server this client hosts: the server is restarted and its node browsed again.</summary>
        private void RestartUAManager(UAServerManager manager)
        {
            RestartUAServer(manager);
            if (manager?.Server?.Tag is CommonInterfaces.Interfaces.Nodes nodes && nodes.tnLeftTree != null)
                RefreshNode(nodes.tnLeftTree);
        }

        /// <summary>The client's connection to a UA server is closed and opened again.</summary>
        private void RestartUAServer(UAServer server)
        {
            if (server == null) return;
            // The shown server (if any) is the one whose state the window follows.
            UAServer shown = m_ResourceList.OfType<UAServer>().FirstOrDefault(s => string.Equals(s.Url, server.Url, StringComparison.OrdinalIgnoreCase)) ?? server;
            ReconnectServer(shown);
        }

        /// <summary>
        /// Restart Server on a remote OPC Expert UA server: the server restarts itself through its
        /// server-settings method.
        /// </summary>
        private void RestartUAServerFromTag(UAServer server)
        {
            if (server == null) return;
            string name = server.UserFriendlyName;
            try
            {
                WriteEventLog(name, "Asking \"{0}\" on {1} to restart", name, server.Computer?.UserFriendlyName);
                if (UAServerSettingsMethodManager.Restart(server))
                {
                    WriteEventLog(name, "\"{0}\" is restarting", name);
                    ReconnectServer(server);
                }
                else
                {
                    WriteEventLog(ResourceInfo.Level.Error, name, "\"{0}\" did not accept the restart", name);
                }
            }
            catch (Exception ex)
            {
                WriteEventLog(ResourceInfo.Level.Error, name, "\"{0}\" could not be restarted. Error: {1}", name, ex.Message);
            }
        }

        private void ReconnectServer(EServer server)
        {
            if (server == null) return;
            try
            {
                if (server.Connected) server.Disconnect();
                server.StartReconnect(0);
            }
            catch (Exception ex)
            {
                LogTrace.WriteWarning("Could not reconnect to " + server.UserFriendlyName + ": " + ex.Message);
            }
        }

        /// <summary>Restarts a Windows service (a plug-in server installed as a service).</summary>
        private void RestartService(string servicename)
        {
            try
            {
                using (ServiceController service = Utilities.GetServiceReference(servicename))
                {
                    if (service == null)
                    {
                        WriteEventLog(ResourceInfo.Level.Error, servicename, "The service \"{0}\" is not installed", servicename);
                        return;
                    }
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    WriteEventLog(servicename, "Restarted the service \"{0}\"", servicename);
                }
            }
            catch (Exception ex)
            {
                WriteEventLog(ResourceInfo.Level.Error, servicename, "The service \"{0}\" could not be restarted. Error: {1}", servicename, ex.Message);
            }
        }

        /// <summary>The program a Windows service runs (its ImagePath without the arguments); null when it is not installed.</summary>
        public static string GetServiceInstallPath(string service_name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + service_name))
            {
                string image = key?.GetValue("ImagePath") as string;
                if (string.IsNullOrEmpty(image)) return null;
                image = Environment.ExpandEnvironmentVariables(image.Trim());
                if (image.StartsWith("\""))
                    return image.Substring(1, image.IndexOf('"', 1) - 1);
                int exe = image.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                return exe >= 0 ? image.Substring(0, exe + 4) : image;
            }
        }

        #endregion

        #region Datapool

        /// <summary>
        /// The OPC Expert UA Server (the Datapool) of a computer, as shown in the tree: the one found
        /// there already, else a new reference that joins the computer's servers.
        /// </summary>
        private UAServer GetDatapoolServer(string computername)
        {
            if (string.IsNullOrEmpty(computername)) computername = Environment.MachineName;
            EComputer computer = FindComputer(computername);

            UAServer datapool = computer.Servers.OfType<UAServer>().FirstOrDefault(s =>
                (s.Url ?? "").EndsWith("/OpcExpert", StringComparison.OrdinalIgnoreCase) || s.Description == "OPC Expert UA Server");
            if (datapool != null) return datapool;

            datapool = UAServerHelper.CreateDatapool(computer);
            datapool.Parent = computer;
            if (AddResourceNode(datapool))
                AddTreeNode(datapool);
            return datapool;
        }

        /// <summary>The computer of that name or address in the tree (the local one for this machine), added when missing.</summary>
        private EComputer FindComputer(string computername)
        {
            if (m_localcomputer != null &&
                (EComputer.IsLocalNameOrIp(computername) || string.Equals(computername, m_localcomputer.BrowsePath, StringComparison.OrdinalIgnoreCase)))
                return m_localcomputer;
            EComputer computer = m_ResourceList.OfType<EComputer>().FirstOrDefault(c =>
                string.Equals(c.BrowsePath, computername, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(c.UserFriendlyName, computername, StringComparison.OrdinalIgnoreCase));
            if (computer != null) return computer;

            computer = new EComputer(m_entirenetwork, computername);
            if (AddResourceNode(computer))
                AddTreeNode(computer);
            return computer;
        }

        #endregion

        #region Server creators

        /// <summary>The OPC Expert MQTT UA Broker: the MQTT broker plug-in hosted as an OPC UA server.</summary>
        private UAServerCreator CreateMqttBrokerServerCreator(bool runAsService)
        {
            string url = new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), LiteInterfaces.ExpertMqttBrokerServer.Port, LiteInterfaces.ExpertMqttBrokerServer.EndPathURL).ToString();
            return new UAServerCreator(LiteInterfaces.ExpertMqttBrokerServer.ServiceName, url, LiteInterfaces.ExpertMqttBrokerServer.Directory,
                UAServerCreator.ServerType.Custom, runAsService, LiteInterfaces.ExpertMqttBrokerServer.DllName);
        }

        #endregion

        #region Setup and removal

        /// <summary>
        /// A plug-in server needs its plug-in library in its service folder: when it is only among the
        /// extracted parts it is copied there.
        /// </summary>
        private void CheckForPluginDllExtraction(UAServerCreator creator)
        {
            if (creator == null || string.IsNullOrEmpty(creator.Plugindllname)) return;
            try
            {
                Directory.CreateDirectory(creator.ServiceDirectory);
                string target = Path.Combine(creator.ServiceDirectory, Path.GetFileName(creator.Plugindllname));
                if (File.Exists(target)) return;
                string source = Path.IsPathRooted(creator.Plugindllname) ? creator.Plugindllname : Path.Combine(Program.ResourceFolder, Path.GetFileName(creator.Plugindllname));
                if (File.Exists(source))
                {
                    File.Copy(source, target);
                    LogTrace.WriteInfo("Copied \"" + source + "\" to \"" + target + "\"");
                    ExtractReferencedParts(target, Path.GetDirectoryName(creator.HostExecutablePath));
                }
                else
                {
                    LogTrace.WriteWarning("The plug-in \"" + creator.Plugindllname + "\" of " + creator.ServiceName + " is not among the extracted parts.");
                }
            }
            catch (Exception ex)
            {
                WriteEventLog(ResourceInfo.Level.Error, creator.ServiceName, "The plug-in of \"{0}\" could not be copied. Error: {1}", creator.ServiceName, ex.Message);
            }
        }

        /// <summary>
        /// Writes the files a plug-in server starts with where they are missing: its plug-in library,
        /// the UA server host beside the client, and the sample files it ships with.
        /// </summary>
        private void CheckForFileExtraction(UAServerCreator creator)
        {
            if (creator == null) return;
            try
            {
                if (!File.Exists(creator.HostExecutablePath))
                {
                    Program.ExtractResource("OPC_Expert_UA_Server", creator.HostExecutablePath);
                    ExtractReferencedParts(creator.HostExecutablePath, Path.GetDirectoryName(creator.HostExecutablePath));
                }
                switch ((Path.GetFileName(creator.Plugindllname) ?? "").ToLowerInvariant())
                {
                    case "opc expert file server plugin.dll":
                        string rules = Path.Combine(creator.ServiceDirectory, "ActiveRules.xml");
                        if (!File.Exists(rules)) Program.ExtractResource("ActiveRules", rules);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("The files of " + creator.ServiceName + " could not be written: " + ex.Message);
            }
            CheckForPluginDllExtraction(creator);
        }

        /// <summary>
        /// The host, and a plug-in it loads, find the libraries they reference in their own folder or the host's (the
        /// host resolves assemblies from its own folder): those found in neither are written beside the host from the
        /// embedded parts, named as Program.WriteOutDlls names them, and so are the libraries those parts reference.
        /// The resources of the parts are read through System.Resources.Extensions, which no reference names.
        /// </summary>
        private static void ExtractReferencedParts(string assemblypath, string hostfolder)
        {
            string folder = Path.GetDirectoryName(assemblypath);
            AssemblyName name = AssemblyName.GetAssemblyName(assemblypath);
            Assembly assembly = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies().FirstOrDefault(a => a.FullName == name.FullName) ?? Assembly.ReflectionOnlyLoadFrom(assemblypath);
            foreach (string reference in assembly.GetReferencedAssemblies().Select(r => r.Name).Concat(new[] { "System.Resources.Extensions" }))
            {
                string file = reference + ".dll";
                if (File.Exists(Path.Combine(folder, file)) || File.Exists(Path.Combine(hostfolder, file))) continue;
                string written = Program.ExtractResource(reference.Replace(".", "_").Replace(" ", "_"), Path.Combine(hostfolder, file));
                if (written != null) ExtractReferencedParts(written, hostfolder);
            }
        }

        private void CheckForFileExtraction(KeyValuePair<UAServerManager, UAServerCreator> server)
        {
            CheckForFileExtraction(server.Value ?? server.Key?.ServerCreator);
        }

        /// <summary>
        /// Undoes the setup of a plug-in server: it is stopped, its service, COM server and files are
        /// removed, and it leaves the configuration and this client's lists.
        /// </summary>
        private void DeleteUAServiceSetup(UAServerManager manager, UAServerCreator creator)
        {
            creator = creator ?? manager?.ServerCreator;
            if (creator == null) return;
            try
            {
                manager?.Stop();
                creator.UnInstall();
                DeleteUAServerFromConfig(creator);
                // SetupServer added it to the server cache, from which the next start reconnects to it.
                if (manager != null) DeleteServerFromCache(manager.Server);
                UaServices.Remove(creator.ServiceName);
                lock (m_default_ua_managers_lock)
                    DefaultUAManagersLookUp.Remove(creator.ServiceName);
                WriteEventLog(creator.ServiceName, "Removed the setup of \"{0}\"", creator.ServiceName);
            }
            catch (Exception ex)
            {
                WriteEventLog(ResourceInfo.Level.Error, creator.ServiceName, "The setup of \"{0}\" could not be removed. Error: {1}", creator.ServiceName, ex.Message);
            }
        }

        private Task DeleteUAServiceSetupAsync(UAServerManager manager, UAServerCreator creator)
        {
            return Task.Run(() => DeleteUAServiceSetup(manager, creator));
        }

        /// <summary>
        /// "-uninstallplugin [service]": removes a plug-in server set up by "-installplugin" (all the
        /// custom ones when no name is given).
        /// </summary>
        private void UninstallPlugin(string servicename)
        {
            // The short names "-installplugin" takes (mqtt, broker …) name the same server here.
            if (!string.IsNullOrEmpty(servicename))
                servicename = GetServerOptionsSpecific(servicename, false).serverCreator?.ServiceName ?? servicename;
            foreach (FileName saved in LoadUAServers().ToList())
            {
                bool match = string.IsNullOrEmpty(servicename)
                    ? saved.ServerType == UAServerCreator.ServerType.Custom.ToString()
                    : string.Equals(saved.ServiceName, servicename, StringComparison.OrdinalIgnoreCase);
                if (!match) continue;
                Enum.TryParse(saved.ServerType, out UAServerCreator.ServerType type);
                UAServerCreator creator = new UAServerCreator(saved.ServiceName, saved.URL, saved.ServiceDirectory, type, saved.InstalledAsService);
                DeleteUAServiceSetup(new UAServerManager(creator), creator);
            }
        }

        /// <summary>"-uninstallserver": removes the COM (OPC DA) servers of the plug-in servers this client set up.</summary>
        private void UninstallCOMServer()
        {
            foreach (FileName saved in LoadUAServers())
            {
                Enum.TryParse(saved.ServerType, out UAServerCreator.ServerType type);
                UAServerCreator creator = new UAServerCreator(saved.ServiceName, saved.URL, saved.ServiceDirectory, type, saved.InstalledAsService);
                try
                {
                    if (creator.ComServerInstalled() && creator.UnInstallComServer())
                        WriteEventLog(saved.ServiceName, "Removed the COM server of \"{0}\"", saved.ServiceName);
                }
                catch (Exception ex)
                {
                    WriteEventLog(ResourceInfo.Level.Error, saved.ServiceName, "The COM server of \"{0}\" could not be removed. Error: {1}", saved.ServiceName, ex.Message);
                }
            }
        }

        #endregion
    }
}
