using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using CommonInterfaces;
using CommonInterfaces.Modals;
using Access_Control_Manager;
using static CommonInterfaces.Utilities;
using Debugging;
using Expert_Server_Configuration;
using Microsoft.Win32;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;

namespace OPCExpert
{
    /// <summary>
    /// Smaller helpers of the main window: servers and their resources, the client service, the
    /// known-servers list, logging and setup files.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Servers and resources

        /// <summary>The server a resource belongs to (the server itself for a server).</summary>
        private EServer GetResourceServer(Resource resource)
        {
            switch (resource)
            {
                case EServer server: return server;
                case EItem item: return item.Server;
                case EBranch branch: return branch.Server;
                default: return null;
            }
        }

        /// <summary>A DA server that came registered on this computer (not one OPC Expert installed).</summary>
        private bool PreinstalledDAServer(EServer server)
        {
            return server is OPCServer && server.InstallType == Utilities.ServerConnectionType.PreInstalled;
        }

        /// <summary>
        /// Hide server: the DA server's class registration is moved to OPC Expert's own registry key, so
        /// that server browsers no longer list it; View &gt; Hidden Servers moves it back.
        /// </summary>
        private bool HideDAServerFromRegistry(EServer server)
        {
            if (server == null) return false;
            string clsid = server.AppID.ToString("B").ToUpperInvariant();
            bool hidden = false;
            foreach (string classes in new[] { "CLSID", @"WOW6432Node\CLSID" })
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(classes + "\\" + clsid))
                {
                    if (key == null) continue;
                }
                hidden = EComputer.CopyAndMoveKey(classes + "\\" + clsid, @"SOFTWARE\OPC Expert\Registry changes\" + clsid,
                    RegistryHive.ClassesRoot, RegistryHive.LocalMachine, true);
                break;
            }

            ResourceInfo info = new ResourceInfo(server.UserFriendlyName, server.Computer?.UserFriendlyName ?? "N/A");
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.MessageLevel = hidden ? ResourceInfo.Level.Information : ResourceInfo.Level.Error;
            info.ErrorCode = 0x87000000;
            info.Description = hidden
                ? "\"" + server.UserFriendlyName + "\" is hidden. Restore it with View > Hidden Servers."
                : "\"" + server.UserFriendlyName + "\" could not be hidden: its registration " + clsid + " was not found or could not be moved.";
            SendMessageToListView(info);
            return hidden;
        }

        /// <summary>
        /// User access control applies to items of one server that this client hosts (a local OPC
        /// Expert plug-in server with an access control list).
        /// </summary>
        private bool AllowAccessControl(List<Resource> resources)
        {
            if (resources == null || resources.Count == 0) return false;
            List<EServer> servers = resources.Select(GetResourceServer).Distinct().ToList();
            return servers.Count == 1 && servers[0] != null && EnableAuthenticationManager(resources[0], out UAServerManager manager) && manager != null;
        }

        /// <summary>
        /// The path of a resource inside its server, as the access control list keeps it: the resource
        /// at the bottom, the branch below the server at the top.
        /// </summary>
        private SecurityResourceInformationCollection ReverseStackResourcePaths(Resource resource)
        {
            var stack = new SecurityResourceInformationCollection();
            for (Resource current = resource; current != null && !(current is EServer) && !(current is EComputer); current = current.Parent)
            {
                string id;
                switch (current)
                {
                    case UAItem uaitem: id = uaitem.Item?.NodeId?.Identifier?.ToString() ?? uaitem.BrowsePath; break;
                    case UABranch uabranch: id = uabranch.NodeIdentifier?.NodeId?.Identifier?.ToString() ?? uabranch.BrowsePath; break;
                    default: id = current.BrowsePath; break;
                }
                stack.Push(new SecurityResourceInformation { Type = current.GetType().Name, Name = current.UserFriendlyName, ID = id });
            }
            return stack;
        }

        /// <summary>
        /// Calculations are created in an OPC Expert plug-in server that this client hosts: true when the
        /// resource belongs to one (the server is handed out).
        /// </summary>
        private bool AllowCreateCalculationDialog(Resource resource, out UAServer server)
        {
            server = GetResourceServer(resource) as UAServer;
            if (server == null || server.Computer == null || !server.Computer.IsLocal) return false;
            string url = server.Url;
            if (string.IsNullOrEmpty(url)) return false;
            IEnumerable<UAServerManager> managers = UaServices.Values.Concat(ShortcutServerList.Values);
            lock (m_default_ua_managers_lock)
                managers = managers.Concat(DefaultUAManagersLookUp.Values).ToList();
            bool owned = managers.Any(m => m?.ServerCreator?.ServerURL != null &&
                string.Equals(m.ServerCreator.ServerURL.AbsolutePath.TrimEnd('/'), new Uri(url).AbsolutePath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase) &&
                m.ServerCreator.ServerURL.Port == new Uri(url).Port);
            if (!owned) server = null;
            return owned;
        }

        /// <summary>The browse of a DA server or branch ended: the message says which DA browse interface was used.</summary>
        private void DABrowseStragityFinishMessage(Resource resource, ref ResourceInfo info)
        {
            if (info == null || info.MessageLevel == ResourceInfo.Level.Error) return;
            bool da2 = DA2BrowseEnabled(resource) || (resource is OPCServer server && server.Options.OPCBrowse20);
            info.Description += da2 ? " (OPC DA 2.0 browse)" : " (OPC DA 3.0 browse)";
        }

        /// <summary>Stop monitoring: the computer and its servers stop being watched and reconnected.</summary>
        private void StopMonitoringComputer(EComputer computer)
        {
            if (computer == null) return;
            foreach (EServer server in computer.Servers.ToList())
            {
                try
                {
                    server.StopReconnect();
                    server.StopMonitoring();
                }
                catch (Exception ex)
                {
                    LogTrace.WriteWarning("Could not stop monitoring " + server.UserFriendlyName + ": " + ex.Message);
                }
            }
            computer.StopMonitoring();

            ResourceInfo info = new ResourceInfo("N/A", computer.UserFriendlyName);
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.MessageLevel = ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = "Stopped monitoring \"" + computer.UserFriendlyName + "\" and its servers.";
            SendMessageToListView(info);
        }

        /// <summary>Re-creates the watchdog triggers of an item read back from the cache.</summary>
        private void ReInitializeTrigger(EItem item)
        {
            try
            {
                item?.ReInitializeTrigger();
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("The triggers of " + item?.UserFriendlyName + " could not be set up again: " + ex.Message);
            }
        }

        /// <summary>The "Unsubscribe from topic" entry of one manually subscribed MQTT topic.</summary>
        private ToolStripMenuItem CreateMqttUnsubscribeToolStripMenuItem(string topic)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(topic) { Name = "TSMI_MQTT_Unsubscribe_" + topic, Tag = topic };
            item.Click += TSMI_MQTT_UnsubscribeFromTopic_Click;
            return item;
        }

        /// <summary>The OPC DA (COM) server that presents the MQTT broker to OPC classic clients.</summary>
        private ServerInfo CreateMqttBrokerServerInfo()
        {
            return new ServerInfo
            {
                Vendor = "Northwind Automation",
                Description = LiteInterfaces.ExpertMqttBrokerServer.Description,
                ProgID = LiteInterfaces.ExpertMqttBrokerServer.ProgID,
                GUID = LiteInterfaces.ExpertMqttBrokerServer.GUID,
                Type = Utilities.ServerType.DA
            };
        }

        /// <summary>
        /// Servers found by a browse join the list of known servers (used to fill the server dialogs),
        /// each once.
        /// </summary>
        private void AddServerToKnownListThread(List<EServer> servers)
        {
            if (servers == null) return;
            lock (oKnownServerLock)
            {
                if (_KnownServers == null) _KnownServers = new List<ServerInfo>();
                foreach (EServer server in servers.ToList())
                {
                    try
                    {
                        ServerInfo info = server.GetServerCOMInfo();
                        if (string.IsNullOrEmpty(info.ProgID)) continue;
                        if (_KnownServers.Any(k => string.Equals(k.ProgID, info.ProgID, StringComparison.OrdinalIgnoreCase))) continue;
                        _KnownServers.Add(info);
                    }
                    catch (Exception ex)
                    {
                        LogTrace.WriteWarning("Could not add " + server.UserFriendlyName + " to the known servers: " + ex.Message);
                    }
                }
            }
        }

        #endregion

        #region Client service

        /// <summary>
        /// The client service ("OPC Expert Service") is installed but not running: the user is told so
        /// (in the message log, and in a message box when asked).
        /// </summary>
        private void CheckForServiceError(bool bShowMessage)
        {
            if (!Utilities.CheckServiceInstallation(EComputer.ExpertServiceName)) return;
            using (ServiceController service = Utilities.GetServiceReference(EComputer.ExpertServiceName))
            {
                if (service == null || service.Status == ServiceControllerStatus.Running || service.Status == ServiceControllerStatus.StartPending)
                    return;
                ResourceInfo info = new ResourceInfo("N/A", Environment.MachineName);
                info.Source = "OPC Expert";
                info.Date = DateTime.Now;
                info.MessageLevel = ResourceInfo.Level.Warning;
                info.ErrorCode = 0x87000000;
                info.Description = "The service \"" + EComputer.ExpertServiceName + "\" is installed but " + service.Status.ToString().ToLower() + ".";
                SendMessageToListView(info);
                if (bShowMessage && !RunningasService && Environment.UserInteractive)
                    LogTrace.WriteWarning(info.Description);
            }
        }

        /// <summary>
        /// Run as the service: this client ends when the service is stopped (checked every few seconds).
        /// </summary>
        private void MonitorServiceState()
        {
            while (!SafeShutdown)
            {
                Thread.Sleep(5000);
                try
                {
                    ExpertService?.Refresh();
                    if (ExpertService == null || ExpertService.Status == ServiceControllerStatus.Stopped || ExpertService.Status == ServiceControllerStatus.StopPending)
                    {
                        LogTrace.WriteImportantInfo("The service \"" + EComputer.ExpertServiceName + "\" stopped; OPC Expert closes.");
                        ShutdownThread();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("The service state could not be read: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Starts OPC Expert again with the current save file (as administrator when asked) and ends this
        /// instance.
        /// </summary>
        private void RestartExpert(bool asadministrator)
        {
            try
            {
                string exe = Assembly.GetExecutingAssembly().Location;
                ProcessStartInfo start = new ProcessStartInfo(exe)
                {
                    Arguments = string.IsNullOrEmpty(sFullSaveFilePath) ? "" : "-savefile \"" + sFullSaveFilePath + "\"",
                    WorkingDirectory = Path.GetDirectoryName(exe),
                    UseShellExecute = true,
                };
                if (asadministrator) start.Verb = "runas";
                Process.Start(start);
                ShutdownThread();
            }
            catch (Exception ex)
            {
                CheckWindowsException(ex, "OPC Expert could not be restarted.", true);
            }
        }

        #endregion

        #region Logging and setup files

        /// <summary>Sets the level of the client's trace log (and keeps it in the options when asked).</summary>
        private void SetLoggingLevel(string level, bool save)
        {
            if (!Enum.TryParse(level, true, out FilterChoices choice))
            {
                LogTrace.WriteWarning("Unknown logging level \"" + level + "\"");
                return;
            }
            LogTrace.ChangeLoggingLevel(choice);
            ExpertConfiguration.Options.LoggingChoice = choice.ToString();
            LogTrace.WriteImportantInfo("Logging level set to " + choice);
            if (save) SaveConfigurationFile();
        }

        /// <summary>True when this user may create and write files in the folder.</summary>
        private bool PermissionOnDir(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) return false;
            try
            {
                string probe = Path.Combine(path, "OPC Expert permission check " + Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return true;
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                LogTrace.WriteWarning("No write access to \"" + path + "\": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// "-deleteremainingfiles &lt;folder&gt;": removes what an uninstall left of OPC Expert in the folder
        /// (the extracted parts, logs and plug-in server folders); the settings stay.
        /// </summary>
        private void DeleteRemainingSetupFiles(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return;
            foreach (string name in new[] { "Expert Resources", "Log Files" })
            {
                string path = Path.Combine(folder, name);
                try
                {
                    if (Directory.Exists(path)) Directory.Delete(path, true);
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("Could not delete \"" + path + "\": " + ex.Message);
                }
            }
            foreach (string server in Directory.GetDirectories(folder).Where(d => Path.GetFileName(d).StartsWith("OPC Expert ", StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    Directory.Delete(server, true);
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("Could not delete \"" + server + "\": " + ex.Message);
                }
            }
        }

        #endregion
    }
}
