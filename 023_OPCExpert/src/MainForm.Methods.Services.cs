/*
 * Handles service setup and context-menu work for the main form. Each server is handled as a
 * UAServerManager paired with its UAServerCreator. The uninstall pass stops and removes each pair
 * and flags its creator as changed. The reinstall check then visits only flagged, installed pairs
 * and tries to connect to each one. Pairs that are not running or do not answer are switched to
 * in-process, auto-start settings and returned for the caller to reinstall. Other handlers install
 * or remove services and COM registrations, set and show a server's logging level, run remote
 * license activation, reinstall broken mimic servers, zip the log folder and open the CSV editor,
 * and many catch their own exceptions and report them through LogTrace or the event log.
 */
using CommonInterfaces;
using static CommonInterfaces.Interfaces;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;
using Debugging;
using Expert_Server_Configuration;
using ExpertModals;
using Licensing;
using LiteInterfaces;
using OPCExpert.Modals;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Resources.InterProcess_Resources;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace OPCExpert
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Uninstall
        /// <summary>
        /// Uninstalls the given servers
        /// </summary>
        private async Task SetupUninstallServers(Dictionary<UAServerManager, UAServerCreator> servers, CommonInterfaces.IUpdateProgressBar control = null, bool async = true)
        {
            // Each pair's own errors are caught inside SetupServerUninstall, so one failed server
            // does not stop the loop. This outer catch only sees failures from the progress
            // control or from walking the dictionary.
            try
            {
                // A null or empty dictionary returns before the progress bar is touched.
                if (servers == null || servers.Count == 0) return;
                // The bar is restarted only when the control asks for it through RestartProgress.
                // It is sized to servers.Count because the loop below makes one UpdateProgressBar
                // call per server; three servers give three steps.
                if (control != null && control.RestartProgress) control?.StartProgressBar(servers.Count);
                foreach (KeyValuePair<UAServerManager, UAServerCreator> keypair in servers)
                {
                    control?.UpdateProgressBar($"Uninstalling \"{keypair.Value.ServiceName}\"");
                    LogTrace.WriteImportantInfo($"Uninstalling \"{keypair.Value.ServiceName}\"");
                    // Both modes handle servers one at a time, because each uninstall finishes
                    // before the next starts. The async mode runs each one on the thread pool
                    // while awaiting, and the sync mode runs it on the calling thread.
                    if (async)
                    {
                        await SetupServerUninstallAsync(keypair.Key, keypair.Value);
                    }
                    else
                    {
                        SetupServerUninstall(keypair.Key, keypair.Value);
                    }
                }
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred during server-setup uninstallation. Error: {error}");
            }
        }
        /// <summary>
        /// Stops the manager before the creator uninstalls, then sets ConfigurationChanged.
        /// FindUAServerManagerReinstallsAsync skips any creator without that flag.
        /// </summary>
        private void SetupServerUninstall(UAServerManager manager, UAServerCreator creator)
        {
            try
            {
                manager.Stop();
                creator.UnInstall();
                // The flag is reached only if Stop and UnInstall both returned without throwing.
                // If Stop throws, UnInstall is skipped and the flag keeps its previous value.
                creator.ConfigurationChanged = true;
                // Only the service with exactly this name has its stored AutoStart entry cleared.
                // Every other service keeps its configuration entry unchanged.
                if (manager.ServiceName == "OPC Expert UA Server")
                {
                    FileName fileName;
                    if (ExpertConfiguration.Settings.TryGetFileNameByServiceName(manager.ServiceName
                            , out fileName))
                    {
                        fileName.AutoStart = false;
                        // The configuration is saved only when the lookup found an entry for the
                        // service name. With no match, nothing is written.
                        ExpertConfiguration.Save();
                    }
                }
            }
            catch (Exception error)
            {
                // Any exception from the steps above is logged with the service name and
                // swallowed, so the caller always sees this method complete.
                LogTrace.WriteError($"An error occurred during server uninstallation for \"{manager.ServiceName}\". Error: {error}");
            }
        }
        /// <summary>
        /// Moves the blocking stop and uninstall off the calling thread. Exceptions are already
        /// caught inside, so the task does not fault from them.
        /// </summary>
        private async Task SetupServerUninstallAsync(UAServerManager manager, UAServerCreator creator)
        {
            await Task.Run(() => SetupServerUninstall(manager, creator));
        }
        /// <summary>
        /// Builds a server reference from the manager and discovers its endpoints. It then retries
        /// Connect every half second until it succeeds or the timeout, in milliseconds, runs out.
        /// The stopwatch starts before discovery, so discovery time counts against the timeout.
        /// With the default 10000 ms, that leaves at most about 20 connect attempts.
        /// </summary>
        private bool UAServerManagerConnectionCheck(UAServerManager manager, UAServerCreator creator, double timeout = 10000d)
        {
            try
            {
                System.Diagnostics.Stopwatch w = new System.Diagnostics.Stopwatch();
                w.Start();
                UAServer server = UAServerHelper.CreateServerReference(manager);
                server.DiscoverEndPoints(true);
                List<Opc.Ua.EndpointDescription> endpoints = server.GetEndpoints();
                // The first discovered endpoint becomes the default. With no endpoints,
                // DefaultEndpoint is left as it was and each Connect attempt depends on that.
                if (endpoints.Any()) server.DefaultEndpoint = new Opc.Ua.ConfiguredEndpoint(null, endpoints.FirstOrDefault());
                while (w.Elapsed < TimeSpan.FromMilliseconds(timeout) && !server.Connected)
                {
                    try
                    {
                        server.Connect();
                        // Breaking right after a success skips the half-second sleep below.
                        if (server.Connected) break;
                    }
                    catch (Exception error)
                    {
                        // A failed attempt goes to the console, not LogTrace, and the loop carries
                        // on to the next try.
                        Console.WriteLine(error);
                    }
                    Thread.Sleep(500); //0.5 seconds
                }
                // Returns the connection state when the loop ends. This is false when the timeout
                // passed without a successful Connect.
                return server.Connected;
            }
            catch (Exception Error)
            {
                // A failure while creating the reference or discovering endpoints is logged and
                // treated the same as a server that never connected.
                LogTrace.WriteError(Error);
                return false;
            }
        }
        private async Task<bool> UAServerManagerConnectionCheckAsync(UAServerManager manager, UAServerCreator creator)
        {
            // Runs the check on the thread pool with a fixed 10-second timeout.
            return await Task.Run(() => UAServerManagerConnectionCheck(manager,creator, 10000d));
        }
        /// <summary>
        /// Returns the pairs that must be reinstalled to run in-process. Their creators are changed
        /// in place, so the returned values are the same objects as in the input dictionary. The
        /// result is never null: an empty or null input gives an empty dictionary.
        /// </summary>
        private async Task<Dictionary<UAServerManager,UAServerCreator>> FindUAServerManagerReinstallsAsync(Dictionary<UAServerManager, UAServerCreator> servers
            , CommonInterfaces.IUpdateProgressBar control = null, bool async = true)
        {
            // Keep these servers to reinstall...
            Dictionary<UAServerManager, UAServerCreator> reinstalls = new Dictionary<UAServerManager, UAServerCreator>();
            // The progress bar is not restarted for empty input.
            if (servers == null || servers.Count == 0) return reinstalls;
            if (control != null && control.RestartProgress) control?.StartProgressBar(servers.Count);
            foreach (KeyValuePair<UAServerManager, UAServerCreator> kvp in servers)
            {
                // Unflagged pairs are skipped without a progress update, so the bar may stop short
                // of its full count.
                if (!kvp.Value.ConfigurationChanged) continue;
                if (kvp.Value.Installed)
                {
                    control?.UpdateProgressBar($"Attempting to connect to \"{kvp.Key.ServiceName}\"");
                    LogTrace.WriteImportantInfo($"Attempting to connect to \"{kvp.Key.ServiceName}\"");
                    // A server that is neither running nor running as a service gets no connection
                    // attempt and goes straight to the in-process fallback.
                    if (!kvp.Key.Running && !kvp.Key.RunningAsService)
                    {
                        control?.UpdateProgressBar($"Server \"{kvp.Key.ServiceName}\" is not running... ");
                        LogTrace.WriteImportantInfo($"Server \"{kvp.Key.ServiceName}\" is not running... ");
                        WriteEventError(kvp.Key.ServiceName
                            , $"OPC Expert could not successfully install \"{kvp.Key.ServiceName}\" as a service.  OPC Expert will run this server in-proc (inside OPC Expert's process).");
                        // The fallback sets RunAsService false and AutoStart true, and keeps
                        // ConfigurationChanged set so the pair still counts as changed.
                        kvp.Value.RunAsService = false;
                        kvp.Value.AutoStart = true;
                        kvp.Value.ConfigurationChanged = true;
                        // Indexer assignment overwrites rather than throwing on a repeated key.
                        // Keys taken from a dictionary are unique anyway.
                        reinstalls[kvp.Key] = kvp.Value;
                        continue;
                    }
                    else
                    {
                        // Because && binds tighter than ||, this reads as (async and the awaited
                        // check) or (not async and the blocking check). Only one of the two checks
                        // ever runs.
                        if (async && await UAServerManagerConnectionCheckAsync(kvp.Key, kvp.Value)
                            || !async && UAServerManagerConnectionCheck(kvp.Key, kvp.Value))
                        {
                            control?.UpdateProgressBar($"Successfully connected to \"{kvp.Key.ServiceName}\"");
                            LogTrace.WriteImportantInfo($"Successfully connected to \"{kvp.Key.ServiceName}\"");
                            // A server that answers needs no change and is left out of the result.
                            continue;
                        }
                        else
                        {
                            control?.UpdateProgressBar($"Could not connect to \"{kvp.Key.ServiceName}\"");
                            LogTrace.WriteImportantInfo($"Could not connect to \"{kvp.Key.ServiceName}\"");
                            WriteEventError(kvp.Key.ServiceName
                                , $"OPC Expert could not successfully install \"{kvp.Key.ServiceName}\" as a service.  OPC Expert will run this server in-proc (inside OPC Expert's process).");
                            // Same in-process fallback as for a server that is not running.
                            kvp.Value.RunAsService = false;
                            kvp.Value.AutoStart = true;
                            kvp.Value.ConfigurationChanged = true;
                            reinstalls[kvp.Key] = kvp.Value;
                            continue;
                        }
                    }
                }
                else
                {
                    // Servers that are not installed have nothing to reinstall.
                    continue;
                }
            }
            return reinstalls;
        }
        #endregion

        /// <summary>
        /// Uses whichever control LastFocused records.
        /// </summary>
        private System.Collections.Generic.List<EItem> GetSelectedItems() { return GetSelectedItems(LastFocused); }
        /// <summary>
        /// The item list a command acts on: the focused one, or, while no list has the focus (the open menu may hold
        /// it under Mono), the list the menu was opened on.
        /// </summary>
        private bool IsListInUse(ListView list) => list.Focused ||
            LastFocused == eFocused.ItemListView && list == cmsRightClick.SourceControl && !m_Listviews.Keys.Any(l => l.Focused);
        /// <summary>
        /// Collects the EItems selected in the control named by focus. The active filter applies
        /// only to list views: with active true only items whose Active is true are added, and with
        /// false only inactive ones. Tree branches return at most the one selected node's item and
        /// ignore the filter.
        /// </summary>
        private System.Collections.Generic.List<EItem> GetSelectedItems(eFocused focus, bool active = true)
        {
            System.Collections.Generic.List<EItem> selected = new System.Collections.Generic.List<EItem>();
            EItem Item;
            switch (focus)
            {
                case eFocused.ItemListView:
                    foreach (KeyValuePair<ListView, System.Collections.Generic.List<EItem>> lists in m_Listviews)
                    {
                        // Only the list view in use adds items, so a selection in another list
                        // is ignored.
                        if (!IsListInUse(lists.Key)) continue;
                        // Each selected index is used directly into the list's EItem collection. A
                        // list view's rows must therefore stay in the same order as that
                        // collection; otherwise the wrong item, or an out-of-range error, results.
                        foreach (int i in lists.Key.SelectedIndices)
                        {
                            Item = lists.Value[i];
                            if (active == Item.Active) selected.Add(Item);
                        }
                    }
                    break;
                case eFocused.LeftTree:
                    // A missing selection or a Tag that is not an EItem leaves the result empty.
                    EItem LeftItem = tvLeftTree.SelectedNode?.Tag as EItem;
                    if (LeftItem != null) selected.Add(LeftItem);
                    break;
                case eFocused.RightTree:
                // Any focus value other than the item list or left tree reads the right tree.
                default:
                    EItem RightItem = tvRightTree.SelectedNode?.Tag as EItem;
                    if (RightItem != null) selected.Add(RightItem);
                    break;
            }
            return selected;
        }

        /// <summary>
        /// Zips the "Log Files" folder beside the executing assembly into a timestamped zip in the
        /// same folder and reports the result to the event log.
        /// </summary>
        private void zipLogFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Starts as the bare folder name so the catch message still names a folder if
            // resolving the full path throws.
            string logDirPath = "Log Files";
            try
            {
                string applicationDirPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                logDirPath = Path.Combine(applicationDirPath, logDirPath);
                if (Directory.Exists(logDirPath) == false)
                {
                    WriteEventError("Zip", "Directory did not exists \"{0}\"", logDirPath);
                    return;
                }

                // The zip library's DLL is extracted into the resource folder when it is not
                // already there. This happens before any Ionic.Zip type is used below.
                string resurrecur = Path.Combine(Program.ResourceFolder, "Ionic.Zip.Reduced.dll");
                try
                {
                    if (File.Exists(resurrecur) == false)
                    {
                        Program.ExtractResource("Ionic_Zip_Reduced", resurrecur);
                    }
                }
                catch (Exception error)
                {
                    // An extraction failure is only logged; zipping is still attempted, and any
                    // failure from it lands in the outer catch.
                    LogTrace.WriteError("An error occurred when extracting \"{0}\". Error: {1}", resurrecur, error);
                }

                // The name carries the time to the second in the pattern "yyyy-MM-dd @ HH-mm-ss".
                // Two zips made in the same second get the same file name.
                string zipDirPath = Path.Combine(applicationDirPath, "Log Files - "
                    + System.DateTime.Now.ToString("yyyy-MM-dd @ HH-mm-ss") + ".zip");
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipDirPath))
                {
                    zip.AddDirectory(logDirPath);
                    zip.Save();
                }
                // Checks that Save really left a file on disk before reporting success.
                if (File.Exists(zipDirPath) == false)
                {
                    WriteEventError("Zip", "Could not successfully zip \"{0}\"", logDirPath);
                    return;
                }
                
                WriteEventLog("Zip", "Successfully created zip file \"{0}\"", zipDirPath);
            }
            catch (Exception error)
            {
                // Errors go to both the trace log and the event log.
                LogTrace.WriteError("An error occurred when creating zip file for \"{0}\". Error: {1}", logDirPath, error);
                WriteEventError("Zip", "An error occurred when creating zip file for \"{0}\". Error: {1}", logDirPath, error);
            }
        }

        #region COM Servers
        /// <summary>
        /// Forwards the pair's key and value to the two-argument overload.
        /// </summary>
        private void OptionsInstallService(KeyValuePair<UAServerManager, UAServerCreator> server)
        {
            OptionsInstallService(server.Key, server.Value);
        }
        /// <summary>
        /// Installs the service
        /// </summary>
        private void OptionsInstallService(UAServerManager manager, UAServerCreator creator)
        {
            
            WriteEventLog("Options", "Attempting to setup {0} as a service", manager.ServiceName);
            // InstallService reports success as a bool, and the result only selects which message
            // is logged. Exceptions are not caught here and reach the caller.
            if (creator.InstallService())
            {
                WriteEventLog("Options", "Successfully finished setting up {0} as a service", manager.ServiceName);
            }
            else
            {
                WriteEventLog(ResourceInfo.Level.Error, "Options", "Could not successfully setup {0} as a service", manager.ServiceName);
            }
        }
        private async Task OptionsInstallServiceAsync(UAServerManager manager, UAServerCreator creator)
        {
            await AsyncHelpers.RunAsync(() => 
            { 
                OptionsInstallService(manager, creator);
            });
        }
        private void OptionsUninstallService(KeyValuePair<UAServerManager, UAServerCreator> server)
        {
            OptionsUninstallService(server.Key, server.Value);
        }
        /// <summary>
        /// Uninstalls the service
        /// </summary>
        private void OptionsUninstallService(UAServerManager manager, UAServerCreator creator)
        {
            WriteEventLog("Options", "Attempting to remove {0} as a service", manager.ServiceName);
            // UnInstallService's bool result only chooses between the success and error messages.
            if (creator.UnInstallService())
            {
                WriteEventLog("Options", "Successfully removed {0} as a service", manager.ServiceName);
            }
            else
            {
                WriteEventLog(ResourceInfo.Level.Error, "Options", "Could not successfully remove {0} as a service", manager.ServiceName);
            }
        }
        private async Task OptionsUninstallServiceAsync(UAServerManager manager, UAServerCreator creator)
        {
            await AsyncHelpers.RunAsync(() =>
            {
                OptionsUninstallService(manager, creator);
            });
        }
        private void OptionsInstallComServer(KeyValuePair<UAServerManager, UAServerCreator> server)
        {
            OptionsInstallComServer(server.Key, server.Value);
        }
        /// <summary>
        /// Installs the COM server
        /// </summary>
        private void OptionsInstallComServer(UAServerManager manager, UAServerCreator creator)
        {
            // When ComServerInfo.Set is false, the COM server install still runs but nothing is
            // logged and its result is ignored.
            if (creator.ComServerInfo.Set)
            {
                // The suffix names the service mode in the messages. With RunAsService true, the
                // log reads "Attempting to setup <description> as a service".
                string Log = creator.RunAsService? " as a service" : string.Empty;
                WriteEventLog("Options", "Attempting to setup {0}{1}", creator.ComServerInfo.Description, Log);
                if (creator.InstallComServer())
                {
                    WriteEventLog("Options", "Successfully finished setting up {0}{1}", creator.ComServerInfo.Description, Log);
                }
                else
                {
                    WriteEventLog(ResourceInfo.Level.Error, "Options", "Could not successfully setup {0}{1}", creator.ComServerInfo.Description, Log);
                }
            }
            else
            {
                creator.InstallComServer();
            }
        }
        private void OptionsUninstallComServer(KeyValuePair<UAServerManager, UAServerCreator> server)
        {
            OptionsUninstallComServer(server.Key, server.Value);
        }
        /// <summary>
        /// Uninstalls the COM server
        /// </summary>
        private void OptionsUninstallComServer(UAServerManager manager, UAServerCreator creator)
        {
            // Unlike the install path, removal logs whether or not ComServerInfo.Set is true.
            WriteEventLog("Options", "Attempting to remove {0}", creator.ComServerInfo.Description);
            if (creator.UnInstallComServer())
            {
                WriteEventLog("Options", "Successfully removed {0}", creator.ComServerInfo.Description);
            }
            else
            {
                WriteEventLog(ResourceInfo.Level.Error, "Options", "Could not successfully remove {0}", creator.ComServerInfo.Description);
            }
        }
        #endregion

        #region Levels
        /// <summary>
        /// The clicked item's Tag holds the chosen FilterChoices value, and TSMI_LoggingLevel.Tag
        /// picks the target. A UAServer is changed through its remote application settings. A
        /// manager and server pair is changed through its local option file, followed by a restart.
        /// Both paths read the level back and report success only if it matches the choice.
        /// </summary>
        private void TSMI_LoggingLevel_DropDownItem_Click(object sender, EventArgs e)
        {
            if (sender is System.Windows.Forms.ToolStripMenuItem menu && menu.Tag is FilterChoices)
            {
                FilterChoices choice = (FilterChoices)menu.Tag;
                if (this.TSMI_LoggingLevel.Tag is UAServer)
                {
                    UAServer server = this.TSMI_LoggingLevel.Tag as UAServer;
                    if (server != null)
                    {
                        try
                        {
                            WriteEventLog(server.Description, $"Setting logging level to \"{choice}\" for \"{server.Description}\"");
                            NameValueCollection configuration = UAServerSettingsMethodManager.GetApplicationSettings(server);
                            configuration["LoggingLevel"] = choice.ToString();
                            // The returned collection replaces the local one, so the check below
                            // looks at what the set call gave back.
                            configuration = UAServerSettingsMethodManager.SetApplicationSettings(server, configuration);
                            // The host ends before it answers, to take the new settings (013 ServerSettingsInterface), and what
                            // runs it starts it again: the level is read back from it once it serves again.
                            if (configuration["LoggingLevel"] == null && server.Connected) server.Disconnect();
                            // Polls once a second, for up to 60 seconds, until the settings read
                            // back include LoggingLevel. If the set call already returned it, the
                            // loop body never runs.
                            for (var watch = System.Diagnostics.Stopwatch.StartNew(); configuration["LoggingLevel"] == null && watch.Elapsed < TimeSpan.FromSeconds(60); Thread.Sleep(1000))
                                configuration = UAServerSettingsMethodManager.GetApplicationSettings(server);
                            // Enum.TryParse fails on a null value, so a server that never answered
                            // in time is reported as not set. A server that returned another level
                            // is reported the same way.
                            if (Enum.TryParse<FilterChoices>(configuration["LoggingLevel"], out FilterChoices result)
                                && result == choice)
                            {
                                WriteEventLog(server.Description, $"Successfully set logging level to \"{choice}\" for \"{server.Description}\"");
                            }
                            else
                            {
                                WriteEventLog(server.Description, $"Could not set logging level to \"{choice}\" for \"{server.Description}\"");
                            }
                        }
                        catch (Exception error)
                        {
                            LogTrace.WriteError($"An error occurred while setting logging settings for \"{server.Description}\". Error: {error}");
                            WriteEventError(server.Description, $"An error occurred while setting logging settings for \"{server.Description}\". Error: {error}");
                        }
                    }
                }
                else if (this.TSMI_LoggingLevel.Tag is KeyValuePair<UAServerManager, UAServer>)
                {
                    KeyValuePair<UAServerManager, UAServer> pair = (KeyValuePair<UAServerManager, UAServer>)this.TSMI_LoggingLevel.Tag;
                    try
                    {
                        WriteEventLog(pair.Key.ServiceName, $"Setting logging level to \"{choice}\" for \"{pair.Key.ServiceName}\"");
                        // If the option file has no LoggingLevel key, the indexer returns null and
                        // the access throws, which ends in the catch below with an error logged.
                        System.Configuration.Configuration configuration = pair.Key.ServerCreator.LoadCustomOptionConfiguration();
                        configuration.AppSettings.Settings["LoggingLevel"].Value = choice.ToString();
                        // The file is saved before the restart so it already holds the new level
                        // when RestartUAServer runs.
                        configuration.Save();
                        this.RestartUAServer(pair.Key);
                        // The file is reloaded from disk to confirm what was written, rather than
                        // trusting the in-memory copy.
                        configuration = pair.Key.ServerCreator.LoadCustomOptionConfiguration();
                        if (Enum.TryParse<FilterChoices>(configuration.AppSettings.Settings["LoggingLevel"].Value, out FilterChoices result)
                            && result == choice)
                        {
                            WriteEventLog(pair.Key.ServiceName, $"Successfully set logging level to \"{choice}\" for \"{pair.Key.ServiceName}\"");
                        }
                        else
                        {
                            WriteEventLog(pair.Key.ServiceName, $"Could not set logging level to \"{choice}\" for \"{pair.Key.ServiceName}\"");
                        }
                    }
                    catch (Exception error)
                    {
                        LogTrace.WriteError($"An error occurred while setting logging settings for \"{pair.Key.ServiceName}\". Error: {error}");
                        WriteEventError(pair.Key.ServiceName, $"An error occurred while setting logging settings for \"{pair.Key.ServiceName}\". Error: {error}");
                    }
                }
            }
        }
        /// <summary>
        /// Before the submenu shows, all four level items are unchecked and the one matching the
        /// target's current level is checked. The server branch reads the target from
        /// TSMI_LoggingLevel.Tag, while the pair branch reads it from the sender's Tag.
        /// </summary>
        private void TSMI_LoggingLevel_DropDownOpening(object sender, EventArgs e)
        {
            if (this.TSMI_LoggingLevel.Tag is UAServer)
            {
                UAServer server = this.TSMI_LoggingLevel.Tag as UAServer;
                if (server != null)
                {
                    try
                    {
                        this.TSMI_LoggingLevel_Off.Checked = false;
                        this.TSMI_LoggingLevel_Warning.Checked = false;
                        this.TSMI_LoggingLevel_Debug.Checked = false;
                        this.TSMI_LoggingLevel_Error.Checked = false;
                        NameValueCollection configuration = UAServerSettingsMethodManager.GetApplicationSettings(server);
                        // A parsed Off, or any member other than Warning, Debug or Error, checks
                        // Off.
                        if (Enum.TryParse<FilterChoices>(configuration["LoggingLevel"], out FilterChoices choice))
                        {
                            switch (choice)
                            {
                                case FilterChoices.Warning:
                                    this.TSMI_LoggingLevel_Warning.Checked = true;
                                    break;
                                case FilterChoices.Debug:
                                    this.TSMI_LoggingLevel_Debug.Checked = true;
                                    break;
                                case FilterChoices.Error:
                                    this.TSMI_LoggingLevel_Error.Checked = true;
                                    break;
                                case FilterChoices.Off:
                                default:
                                    this.TSMI_LoggingLevel_Off.Checked = true;
                                    break;
                            }
                        }
                        else
                        {
                            // A missing or unparseable level checks Debug. For example, a null
                            // LoggingLevel falls here.
                            this.TSMI_LoggingLevel_Debug.Checked = true;
                        }
                    }
                    catch (Exception error)
                    {
                        LogTrace.WriteError($"An error occurred while setting logging settings for \"{server.Description}\". Error: {error}");
                        WriteEventError(server.Description, $"An error occurred while setting logging settings for \"{server.Description}\". Error: {error}");
                    }
                }
            }
            else if (sender is ToolStripMenuItem menu && menu.Tag is KeyValuePair<UAServerManager, UAServer>)
            {
                KeyValuePair<UAServerManager, UAServer> pair = (KeyValuePair<UAServerManager, UAServer>)menu.Tag;
                try
                {
                    this.TSMI_LoggingLevel_Off.Checked = false;
                    this.TSMI_LoggingLevel_Warning.Checked = false;
                    this.TSMI_LoggingLevel_Debug.Checked = false;
                    this.TSMI_LoggingLevel_Error.Checked = false;
                    System.Configuration.Configuration configuration = pair.Key.ServerCreator.LoadCustomOptionConfiguration();
                    // Same mapping as the server branch, but read from the local option file. A
                    // missing key throws and is only logged here, not sent to the event log.
                    if (Enum.TryParse<FilterChoices>(configuration.AppSettings.Settings["LoggingLevel"].Value, out FilterChoices choice))
                    {
                        switch (choice)
                        {
                            case FilterChoices.Warning:
                                this.TSMI_LoggingLevel_Warning.Checked = true;
                                break;
                            case FilterChoices.Debug:
                                this.TSMI_LoggingLevel_Debug.Checked = true;
                                break;
                            case FilterChoices.Error:
                                this.TSMI_LoggingLevel_Error.Checked = true;
                                break;
                            case FilterChoices.Off:
                            default:
                                this.TSMI_LoggingLevel_Off.Checked = true;
                                break;
                        }
                    }
                    else
                    {
                        this.TSMI_LoggingLevel_Debug.Checked = true;
                    }
                }
                catch (Exception error)
                {
                    LogTrace.WriteError($"An error occurred while checking for {pair.Key.ServiceName}'s logging settings. Error: {error}");
                }
            }
        }
        private void TSMI_LoggingLevel_Click(object sender, EventArgs e)
        {
            
        }
        #endregion

        #region License
        /// <summary>
        /// Returns true as soon as any of the five fields differs between the two packs, and false
        /// only when all match.
        /// </summary>
        private bool LicenseInformationHasChanges(LicenseManager.InformationPack temp1, LicenseManager.InformationPack temp2)
        {
            if (temp1.LicenseKey != temp2.LicenseKey) return true;
            if (temp1.Name != temp2.Name) return true;
            if (temp1.Company != temp2.Company) return true;
            if (temp1.Email != temp2.Email) return true;
            if (temp1.Phone != temp2.Phone) return true;
            return false;
        }
        private void TSMI_ActivateLicense_Click(object sender, EventArgs e)
        {
            UAServer server = default(UAServer);
            try
            {
                // The pattern assigns server from the menu Tag inside the condition, so the catch
                // below can still see it.
                if (sender is ToolStripMenuItem menu && ((server = menu.Tag as UAServer) != null))
                {
                    #region Local
                    if (server.Computer.IsLocal)
                    {
                        // A local server reuses the main activation handler, passing null sender
                        // and arguments.
                        activationToolStripMenuItem_Click(null, null);
                        return;
                    }
                    #endregion

                    #region Remote
                    // The activation file's key is passed back to ActivateOpcExpert unchanged,
                    // together with the edited pack.
                    KeyValuePair<string, LicenseManager.InformationPack> actfile = UAServerSettingsMethodManager.GetExpertActivationFile(server);
                    LicenseManager.InformationPack temppack = actfile.Value;
                    using (Activation Modal = new Activation(actfile.Key, temppack))
                    {
                        Modal.Text = server.Description + " (on " + server.Computer.BrowsePath + ") Activation";
                        if (Modal.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // Changes are measured before the copy below. After the copy, temppack
                            // would already hold the dialog's values and the comparison would find
                            // nothing.
                            bool UpdateKey = LicenseInformationHasChanges(temppack, Modal.NewPack);
                            temppack.Name = Modal.NewPack.Name;
                            temppack.Company = Modal.NewPack.Company;
                            temppack.Email = Modal.NewPack.Email;
                            temppack.Phone = Modal.NewPack.Phone;
                            temppack.LicenseKey = Modal.NewPack.LicenseKey;
                            // With an activation key, the server is activated remotely. Without
                            // one and without a site license, the file is written back only when a
                            // field changed. With a site license and no key, nothing is sent.
                            if (Modal.HasActivationKey)
                            {
                                WriteEventLog("Licensing", "Attempting to activate \"" + server.Description + "\" on \"" + server.Computer.BrowsePath + "\"");
                                if (UAServerSettingsMethodManager.ActivateOpcExpert(server, actfile.Key, temppack))
                                {
                                    WriteEventLog("Licensing", "Successfully activated \"" + server.Description
                                                + "\" on \"" + server.Computer.BrowsePath + "\"");
                                }
                                else
                                {
                                    WriteEventError("Licensing", "Did not successfully activate \"" + server.Description
                                                + "\" on \"" + server.Computer.BrowsePath + "\"");
                                }
                            }
                            else if (!Modal.HasSiteLicense)
                            {
                                if (UpdateKey)
                                {
                                    UAServerSettingsMethodManager.SetExpertActivationFile(server, temppack);
                                }
                            }
                        }
                    }
                    #endregion

                }
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred during activation process. Error: {error}");
            }
        }
        #endregion

        #region Mimic Servers
        /// <summary>
        /// Reinstalls one broken mimic server. It uses the server's stored install settings, or
        /// looks them up by the COM GUID when there are none, strips the node-id prefix from the
        /// start id, and passes the UA server URL and item prefix to InstallMimicServer. Errors are
        /// logged to the event log, the progress label and the trace log.
        /// </summary>
        private void FixMimicServer(EServer server, ServerInfo information, CustomProgressBar progress_bar = null)
        {
            try
            {
                progress_bar?.SetLabel("Attempting to install \"" + server.Description + "\"...");
                WriteEventLog("Mimic", "Attempting to install \"" + server.Description + "\"");
                Dictionary<ServerInstallationKeys, string> appsettings = server.InstallSettings;
                // new Guid throws on a malformed GUID string, which ends in the catch below.
                if (appsettings.Count == 0) appsettings = EComputer.GetServerInstallArguments(new Guid(information.GUID));
                string startid = server.InstallationInformation.StartID;
                // Strips the prefix, so "ns=2;s=Tags" becomes "Tags". Any other start id is kept
                // as is.
                if (startid.StartsWith("ns=2;s=")) startid = startid.Remove(0, "ns=2;s=".Length);
                UriBuilder builder = null;
                string guid = startid;
                // A pre-installed server returns here without the finished message, leaving the
                // progress label at "Attempting to install".
                if (server.InstallationInformation.InstallType == ServerConnectionType.PreInstalled) return;
                else
                {
                    // UriBuilder parses the stored URL and throws on one it cannot parse; its
                    // string form is passed on below.
                    builder = new UriBuilder(server.InstallationInformation.UAServerUrl);
                }
                InstallMimicServer(server.Computer.BrowsePath, information, server.InstallType, guid, server.InstallationInformation.ItemPreID, builder.ToString());
                progress_bar?.SetLabel("Finished installing \"" + server.Description + "\"...");
                WriteEventLog("Mimic", "Finished installing \"" + server.Description + "\"");
            }
            catch (Exception error)
            {
                WriteEventError("Mimic", "An error occurred while installing \"" + server.Description + "\"");
                progress_bar?.SetLabel("An error occurred while installing \"" + server.Description + "\"");
                LogTrace.WriteError($"An error occurred when fixing [{information.InstallType}] \"{information.ProgID}\" [ProgID]  \"{information.GUID}\" [GUID]. Error: {error}");
            }
        }
        /// <summary>
        /// Defaults to the local machine by its machine name, then reinstalls each broken mimic the
        /// computer reports, one after another. Each server's own errors are handled inside
        /// FixMimicServer.
        /// </summary>
        private void FixAllKnownServers(EComputer computer = null, CustomProgressBar progress_bar = null)
        {
            try
            {
                computer = computer ?? new EComputer(null, Environment.MachineName);
                List<EServer> possible_mimics = computer.GetBrokenMimics();
                foreach (EServer server in possible_mimics)
                {
                    FixMimicServer(server, server.GetServerCOMInfo(), progress_bar);
                }
            }
            catch (Exception) { }
            finally
            {
                // The progress bar is closed in every case, including when listing the broken
                // mimics fails.
                progress_bar?.Close();
            }
        }
        private void fixMimicsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred during fix for all mimics servers. Error: {error}");
            }
        }
        /// <summary>
        /// Removes the mimic's registry entry first by calling that handler with the server as
        /// sender, then reinstalls it. Its left-tree node is then removed and the computer's node
        /// refreshed, so the tree is rebuilt from the new state.
        /// </summary>
        private void TSMI_FixMimic_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menu && menu.Tag is EServer server)
            {
                try
                {
                    // The sender must be the EServer itself, because that is what the removal
                    // handler receives here.
                    TSMI_RemoveServerFromRegistry_Click(server, null);
                    FixMimicServer(server, server.GetServerCOMInfo(), null);
                    if (server.Tag is CommonInterfaces.Interfaces.Nodes nodes)
                    {
                        RemoveTreeNode(nodes.tnLeftTree);
                        if (server.Computer.Tag is CommonInterfaces.Interfaces.Nodes computerNodes)
                        {
                            RefreshNode(computerNodes.tnLeftTree);
                        }
                    }
                }
                catch (Exception error)
                {
                    WriteEventError("Reinstall Mimic", $"An error occurred during reinstalling of mimic \"{server.UserFriendlyName}\". Error: {error}");
                }
            }
        }
        /// <summary>
        /// Fixes every broken mimic on the computer held in the menu Tag, then refreshes that
        /// computer's left-tree node so the results show.
        /// </summary>
        private void TSMI_VerifyMimics_Click(object sender, EventArgs e)
        {
            try
            {
                if (sender is ToolStripMenuItem menu && menu.Tag is EComputer computer)
                {
                    FixAllKnownServers(computer, null);
                    if (computer.Tag is CommonInterfaces.Interfaces.Nodes nodes)
                    {
                        RefreshNode(nodes.tnLeftTree);
                    }
                }
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when fixing mimic servers. Error: {error}");
            }
        }
        #endregion

        #region csv editor
        private void cSVEditorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Each click opens a new editor. It is kept in CsvEditorDialogCollection and shown
                // modelessly, so the main form stays usable while it is open.
                CsvEditorDialog modal = new CsvEditorDialog();
                this.CsvEditorDialogCollection.Add(modal);
                modal.Show();
            }
            catch (Exception error) { LogTrace.WriteError($"An error occurred while opening {typeof(CsvEditorDialog).Name}. Error: {error}"); }
        }
        #endregion

        #region Menu Helpers
        /// <summary>
        /// Shows the menu and every item in its drop-down, and stores the selected items in the
        /// menu's Tag for the click handlers to read.
        /// </summary>
        private void EnableHmiMenu(ToolStripMenuItem menu, List<EItem> items)
        {
            menu.Visible = true;
            foreach (ToolStripItem stripitem in menu.DropDownItems) stripitem.Visible = true;
            menu.Tag = items;
        }
        #endregion

    }
}
