/*
 * Resolves, installs, uninstalls, configures and starts the bundled OPC UA servers for the main
 * form. GetServerOptionsSpecific looks up each server by display name or short alias. It prefers
 * an entry already in UaServices; otherwise it builds a default UAServerManager once, under
 * m_default_ua_managers_lock, and stores it in DefaultUAManagersLookUp. GetServerOptions gathers
 * these servers and the shortcut servers into a manager-to-creator dictionary, which
 * LoadingServerOptions hands to the options window. OptionsInstallServers reacts to change events
 * from the options window, the setup dialog or a command-line setup and runs the requested
 * uninstalls and installs. It then calls CompletePluginServerInstallationProcess, which configures
 * and starts the servers, removes any reinstalls and refreshes the list before closing or
 * reloading the calling UI.
 */
using Access_Control_Manager;
using CommonInterfaces;
using static CommonInterfaces.Utilities;
using ServerType = CommonInterfaces.Utilities.ServerType;
using Debugging;
using ExpertModals;
using Expert_Server_Configuration;
using Licensing;
using Logging;
using Newtonsoft.Json;
using Opc.Ua.Security.Certificates;
using QRCoder;
using Resources;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace OPCExpert
{
    public partial class MainForm : Form
    {
        #region Server List Options

        /// <summary>
        /// Reads its settings according to the sender. Options supplies only its UAServerSettings.
        /// A ServersSetupDialog whose setup arguments carry a server dictionary supplies the full
        /// set of flags; without them it supplies only its Servers. Any other sender with setup
        /// arguments takes the single-setup path, which also sizes the progress bar.
        /// </summary>
        private async Task OptionsInstallServers(object sender, System.ComponentModel.PropertyChangedEventArgs data)
        {
            // These defaults apply when the sender and arguments match none of the branches below.
            // In that case servers, installs and control stay null and are passed on unchanged.
            bool async = true;
            bool command_line_install = false;
            bool close_dialog = false;
            bool async_restart = false;
            bool test_connection = true;
            IUpdateProgressBar control = null;
            Dictionary<UAServerManager, UAServerCreator> servers = null;
            Dictionary<UAServerManager, UAServerCreator> installs = null;
            if (sender is Options options)
            {
                servers = options.UAServerSettings;
            }
            else if (sender is ServersSetupDialog server_options)
            {
                if (data is ServersSetupDialog.SetupPropertyChangedEventArgs setup && setup.Arguments[0] is Dictionary<UAServerManager, UAServerCreator> dictionary)
                {
                    async = setup.RunAsync;
                    servers = dictionary;
                    control = setup.UpdateProgressBar;
                    close_dialog = setup.CloseDialog;
                    async_restart = setup.AsyncRefresh;
                    installs = setup.InstallServers;
                    test_connection = setup.TestConnection;
                    // In this branch uninstalls run before installs, and both always run with
                    // async set to true. setup.RunAsync only reaches the later completion steps.
                    await SetupUninstallServers(setup.UninstallServers, control, true);
                    await SetupInstallServers(setup.InstallServers, control, true);
                }
                else
                {
                    // Without setup arguments the dialog's own Servers list is used, and nothing
                    // is installed or uninstalled at this point.
                    servers = server_options.Servers;
                }
            }
            else if (data is ServersSetupDialog.SetupPropertyChangedEventArgs single_setup)
            {
                if ((single_setup.Arguments[0] is Dictionary<UAServerManager, UAServerCreator> single_dictionary))
                {
                    servers = single_dictionary;
                }
                // LastOrDefault takes the final argument. A bool there marks a command-line
                // install, which forces synchronous work (async = false) and makes the completion
                // step stop right after the servers are started.
                if ((single_setup.Arguments.LastOrDefault() is bool installed_from_command_line))
                {
                    command_line_install = installed_from_command_line;
                    async = !command_line_install;
                }
                else
                {
                    async = single_setup.RunAsync;
                }
                installs = single_setup.InstallServers;
                test_connection = single_setup.TestConnection;
                control = single_setup.UpdateProgressBar;
                // Progress steps are one per install and per uninstall, two per changed
                // configuration, two more per change when any install is pending, and one extra if
                // anything changed. Example: 1 install, 0 uninstalls and 2 changed servers give
                // 1+0+2+2+4+1 = 10 steps.
                int changes = servers.Where(i => i.Value.ConfigurationChanged).Count();
                int count = 0;
                count += single_setup.InstallServers.Count;
                count += single_setup.UninstallServers.Count;
                count += changes;
                count += changes;
                count += (single_setup.InstallServers.Count > 0) ? changes * 2 : 0;
                count += (changes > 0) ? 1 : 0;
                control?.StartProgressBar(count);
                // Here installs run before uninstalls, the reverse of the dialog branch, using the
                // async flag worked out above.
                await SetupInstallServers(single_setup.InstallServers, control, async);
                await SetupUninstallServers(single_setup.UninstallServers, control, async);
            }
            // Errors from the completion step are logged and not rethrown, so whoever awaits this
            // handler never sees them.
            try
            {
                await CompletePluginServerInstallationProcess(servers, installs, control, async, async_restart, close_dialog, command_line_install, test_connection, data);
            }
            catch (Exception error)
            {
                LogTrace.WriteError(error);
            }
        }

        #region Server List Options

        /// <summary>
        /// Finishes an install request after the uninstalls and installs have run. SetupServers is
        /// called first with true, and StartUpServers follows, so servers are configured before
        /// they start. The later steps (reinstall check, refresh, progress-bar stop and UI ending)
        /// run only for non-command-line requests.
        /// </summary>
        private async Task CompletePluginServerInstallationProcess(Dictionary<UAServerManager, UAServerCreator> servers, Dictionary<UAServerManager, UAServerCreator> installs, IUpdateProgressBar control = null, bool async = true, bool async_restart = false, bool close_control = false, bool command_line_install = false, bool test_connection = true, System.ComponentModel.PropertyChangedEventArgs property_change_args = null)
        {
            await SetupServers(servers, true, control, async);
            await StartUpServers(servers, control, async);
            // A command-line install ends here after logging one line per server. It does no
            // connection test, refresh, progress-bar stop or dialog handling.
            if (command_line_install)
            {
                foreach (var server in servers)
                {
                    LogTrace.WriteImportantInfo($"Finished installing \"{server.Value.ServiceName}\" from command line");
                }
                return;
            }
            // FindUAServerManagerReinstallsAsync examines the newly installed servers, and
            // whatever it returns is uninstalled. When test_connection is false, this check is
            // skipped entirely.
            if (test_connection)
            {
                var reinstalls = await FindUAServerManagerReinstallsAsync(installs, control, async);
                if (reinstalls.Any())
                {
                    await SetupUninstallServers(reinstalls, control, async);
                }
            }
            // async_restart, not async, decides how the refresh runs, so a refresh can be
            // synchronous even when the installs were not.
            await RefreshServers(servers, control, async_restart);
            control?.StopProgressBar();
            // At most one UI ending runs. The control is closed when close_control is set and the
            // control is a Form. Otherwise the modular dialog callback runs if the setup arguments
            // supply one. Otherwise the setup dialog reloads its grid and saves its state. Errors
            // here are only logged.
            try
            {
                if (close_control && control is Form form)
                {
                    form?.Close();
                }
                else if (property_change_args is ServersSetupDialog.SetupPropertyChangedEventArgs setup && setup.OpenModularDialog != null)
                {
                    setup.OpenModularDialog?.Invoke(setup.ModularServerConfigurator);
                }
                else if (control is ServersSetupDialog dialog)
                {
                    dialog.LoadDataGridView(dialog.Servers);
                    dialog.SaveState();
                }
            }
            catch (Exception error)
            {
                LogTrace.WriteError(error);
            }
        }
        /// <summary>
        /// Fills result with the pairs needed for one service name. Only the exact Rest API display
        /// name, compared case-insensitively, also adds the data pool server first; the aliases
        /// "rest" and "restapi" do not. Returns true only when the requested service itself
        /// resolves, so a Rest API request can leave the data pool entry in result and still return
        /// false. Exceptions are logged and give false; a null service_name fails on ToLower and
        /// takes this route.
        /// </summary>
        private bool TryGetServerOptionsSpecific(string service_name, out Dictionary<UAServerManager, UAServerCreator> result, bool pre_install = true)
        {
            result = new Dictionary<UAServerManager, UAServerCreator>();
            try
            {
                if (service_name.ToLower() == "OPC Expert Rest API UA Server".ToLower())
                {
                    var preresult = GetServerOptionsSpecific("OPC Expert UA Server", pre_install);
                    if (preresult.Item1 != null && preresult.Item2 != null)
                    {
                        result.Add(preresult.Item1, preresult.Item2);
                    }
                }

                var extra_result = GetServerOptionsSpecific(service_name, pre_install);
                if (extra_result.Item1 != null && extra_result.Item2 != null)
                {
                    result.Add(extra_result.Item1, extra_result.Item2);
                    return true;
                }
            }
            catch (Exception error)
            {
                Debugging.LogTrace.WriteError(error);
            }
            return false;
        }

        /// <summary>
        /// Maps a display name or alias to a (manager, creator) pair. Each branch first checks
        /// UaServices. If there is no entry, it builds a default manager once under the lock and
        /// then returns the pair from DefaultUAManagersLookUp. A name matching no branch returns
        /// (null, null).
        /// </summary>
        private (UAServerManager serverManager, UAServerCreator serverCreator) GetServerOptionsSpecific(string service_name, bool pre_install = true)
        {
            // Lowering service_name here makes every comparison below case-insensitive. For
            // example, "DataPool" and "OPC EXPERT UA SERVER" both reach the first branch.
            service_name = service_name.ToLower();
            if (service_name == "OPC Expert UA Server".ToLower() || service_name == "datapool")
            {
                // For the data pool, the returned pair uses ExpertServerCreator rather than the
                // manager's own ServerCreator, as every other branch does.
                if (UaServices.TryGetValue("OPC Expert UA Server", out UAServerManager out_manager))
                {
                    return (out_manager, ExpertServerCreator);
                }
                // Checking ContainsKey inside the lock means each default is created at most once
                // per name, even when several threads call in. Later calls fall through to the
                // TryGetValue after the lock.
                lock (m_default_ua_managers_lock)
                {
                    if (!DefaultUAManagersLookUp.ContainsKey("OPC Expert UA Server"))
                    {
                        // When ExpertServerCreator is unset, the settings come from the first
                        // saved server whose ServerType is DataPool, keeping its URL, service
                        // directory, service flag and AutoStart. All three flags passed to
                        // SetupDataPoolServer are pre_install.
                        if (ExpertServerCreator == null)
                        {
                            var option = LoadUAServers().FirstOrDefault(f => f.ServerType == UAServerCreator.ServerType.DataPool.ToString());
                            if (option != null)
                            {
                                Debugging.LogTrace.WriteImportantInfo("Successfully loaded \"OPC Expert UA Server\"");
                                var manager = new UAServerCreator("OPC Expert UA Server", option.URL, option.ServiceDirectory, UAServerCreator.ServerType.DataPool, option.InstalledAsService)
                                {
                                    AutoStart = option.AutoStart
                                };
                                SetupDataPoolServer(manager, pre_install, pre_install, pre_install);
                            }
                            else
                            {
                                // Nothing saved yet (a fresh install): the default data pool server at the address of the server options.
                                SetupDataPoolServer(new UAServerCreator("OPC Expert UA Server", ExpertConfiguration.ServerOptions.FullUrl(), "OPC Expert UA Server", UAServerCreator.ServerType.DataPool), pre_install, pre_install, pre_install);
                            }
                        }
                        // The creator is read back from ExpertServerCreator after the setup calls
                        // above, and its COM server identity is then set to these fixed values.
                        var creator = ExpertServerCreator;
                        creator.SetComServerInfo(new ServerInfo
                        {
                            Vendor = "PrinoVel",
                            Description = "OPC Expert Classic Server",
                            ProgID = "OPC.Expert.Classic.Server",
                            GUID = "AAAAAAAA-BBBB-CCCC-DDDD-141126000000",
                            Type = ServerType.DA
                        });
                        // Stored under the display name, which the TryGetValue below and every
                        // later call use as the key.
                        DefaultUAManagersLookUp.Add("OPC Expert UA Server", new UAServerManager(creator));
                    }
                }

                if (DefaultUAManagersLookUp.TryGetValue("OPC Expert UA Server", out out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
            }
            else if (service_name == "OPC Expert File UA Server".ToLower() || service_name == "fileserver")
            {
                if (UaServices.TryGetValue("OPC Expert File UA Server", out UAServerManager out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
                lock (m_default_ua_managers_lock)
                {
                    if (!DefaultUAManagersLookUp.ContainsKey("OPC Expert File UA Server"))
                    {
                        ServerInfo file_server_com_info = new ServerInfo
                        {
                            Vendor = "PrinoVel",
                            Description = "OPC Expert File DA Server",
                            ProgID = "OPC.Expert.File.Server",
                            GUID = $"AAAAAAAA-BBBB-CCCC-DDDD-200714000000",
                            Type = ServerType.DA
                        };
                        string url = new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), 57895, "FileServer").ToString();
                        var creator = new UAServerCreator($"OPC Expert File UA Server", url, "OPC Expert File Server", UAServerCreator.ServerType.Custom, false, "OPC Expert File Server Plugin.dll");
                        creator.SetComServerInfo(file_server_com_info);
                        AddArguments(creator, "OPC Expert File Server Plugin.dll");
                        DefaultUAManagersLookUp.Add("OPC Expert File UA Server", new UAServerManager(creator));
                    }
                }

                if (DefaultUAManagersLookUp.TryGetValue("OPC Expert File UA Server", out out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
            }
            else if (service_name == "OPC Expert PerfMon Server".ToLower() || service_name == "perfmon" || service_name == "performancemonitor")
            {
                // The performance monitor server takes both its creator and its COM info from
                // factory methods, and AddArguments is not called for it.
                if (UaServices.TryGetValue("OPC Expert PerfMon Server", out UAServerManager out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
                lock (m_default_ua_managers_lock)
                {
                    if (!DefaultUAManagersLookUp.ContainsKey("OPC Expert PerfMon Server"))
                    {
                        ServerInfo perfmon_server_info = CreatePerformanceMonitorServerInfo();
                        var creator = CreatePerformanceMonitorServerCreator();
                        creator.SetComServerInfo(perfmon_server_info);
                        DefaultUAManagersLookUp.Add("OPC Expert PerfMon Server", new UAServerManager(creator));
                    }
                }

                if (DefaultUAManagersLookUp.TryGetValue("OPC Expert PerfMon Server", out out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
            }
            else if (service_name == "OPC Expert Simulation Server".ToLower() || service_name == "simulation")
            {
                if (UaServices.TryGetValue("OPC Expert Simulation Server", out UAServerManager out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
                lock (m_default_ua_managers_lock)
                {
                    if (!DefaultUAManagersLookUp.ContainsKey("OPC Expert Simulation Server"))
                    {
                        ServerInfo simulation_server_info = CreateSimulationServerInfo();
                        // The simulation server gets "Bridge.dll" as its plugin argument.
                        var creator = CreateSimulationServerCreator();
                        creator.SetComServerInfo(simulation_server_info);
                        AddArguments(creator, "Bridge.dll");
                        DefaultUAManagersLookUp.Add("OPC Expert Simulation Server", new UAServerManager(creator));
                    }
                }
                if (DefaultUAManagersLookUp.TryGetValue("OPC Expert Simulation Server", out out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
            }
            else if (service_name == "SelvaRo OPC UA Server".ToLower() || service_name == "nova" || service_name == "selvaro")
            {
                if (UaServices.TryGetValue("SelvaRo OPC UA Server", out UAServerManager out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
                lock (m_default_ua_managers_lock)
                {
                    if (!DefaultUAManagersLookUp.ContainsKey("SelvaRo OPC UA Server"))
                    {
                        // Same pattern as the file server, on port 59888 with path "SelvaRo".
                        string url = new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), 59888, "SelvaRo").ToString();
                        var creator = new UAServerCreator($"SelvaRo OPC UA Server", url, "SelvaRo OPC UA Server", UAServerCreator.ServerType.Custom, false, "SelvaRo.dll");
                        // COM info comes from _KnownServers, matched by ProgID ignoring case. When
                        // _KnownServers is null, no COM info is set on the creator.
                        if (_KnownServers != null)
                        {
                            ServerInfo nova_server_info = _KnownServers.FirstOrDefault(s => s.ProgID.ToLower() == "SelvaRo.OPC.DA.Server".ToLower());
                            creator.SetComServerInfo(nova_server_info);
                        }
                        AddArguments(creator, "SelvaRo.dll");
                        DefaultUAManagersLookUp.Add("SelvaRo OPC UA Server", new UAServerManager(creator));
                    }
                }

                if (DefaultUAManagersLookUp.TryGetValue("SelvaRo OPC UA Server", out out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
            }
            else if (service_name == "OPC Expert MQTT UA Broker".ToLower() || service_name == "mqtt" || service_name == "broker" || service_name == "mqttbroker")
            {
                if (UaServices.TryGetValue("OPC Expert MQTT UA Broker", out UAServerManager out_manager))
                {
                    // An existing service entry whose COM info is not yet set gets the default
                    // filled in before it is returned. The Rest API, both Modbus and publisher
                    // branches do the same, but the file, performance monitor, simulation and
                    // SelvaRo branches do not.
                    if (!out_manager.ServerCreator.ComServerInfo.Set)
                    {
                        out_manager.ServerCreator.SetComServerInfo(CreateMqttBrokerServerInfo());
                    }
                    return (out_manager, out_manager.ServerCreator);
                }
                lock (m_default_ua_managers_lock)
                {
                    if (!DefaultUAManagersLookUp.ContainsKey("OPC Expert MQTT UA Broker"))
                    {
                        var creator = CreateMqttBrokerServerCreator();
                        ServerInfo broker_server_info = CreateMqttBrokerServerInfo();
                        creator.SetComServerInfo(broker_server_info);
                        AddArguments(creator, "MQTT Broker Plugin.dll");
                        DefaultUAManagersLookUp.Add("OPC Expert MQTT UA Broker", new UAServerManager(creator));
                    }
                }

                if (DefaultUAManagersLookUp.TryGetValue("OPC Expert MQTT UA Broker", out out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
            }
            else if (service_name == "OPC Expert Rest API UA Server".ToLower() || service_name == "rest" || service_name == "restapi")
            {
                if (UaServices.TryGetValue("OPC Expert Rest API UA Server", out UAServerManager out_manager))
                {
                    if (!out_manager.ServerCreator.ComServerInfo.Set)
                    {
                        out_manager.ServerCreator.SetComServerInfo(CreateRestApiServerInfo());
                    }
                    return (out_manager, out_manager.ServerCreator);
                }
                lock (m_default_ua_managers_lock)
                {
                    if (!DefaultUAManagersLookUp.ContainsKey("OPC Expert Rest API UA Server"))
                    {
                        var creator = CreateRestApiServerCreator();
                        ServerInfo restapi_server_info = CreateRestApiServerInfo();
                        creator.SetComServerInfo(restapi_server_info);
                        AddArguments(creator, "OPC Expert Rest API Plugin.dll");
                        DefaultUAManagersLookUp.Add("OPC Expert Rest API UA Server", new UAServerManager(creator));
                    }
                }

                if (DefaultUAManagersLookUp.TryGetValue("OPC Expert Rest API UA Server", out out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
            }
            else if (service_name == "OPC Expert Modbus Slave UA Server".ToLower() || service_name == "modbus")
            {
                if (UaServices.TryGetValue("OPC Expert Modbus Slave UA Server", out UAServerManager out_manager))
                {
                    if (!out_manager.ServerCreator.ComServerInfo.Set)
                    {
                        out_manager.ServerCreator.SetComServerInfo(CreateModbusSlaveServerInfo());
                    }
                    return (out_manager, out_manager.ServerCreator);
                }
                lock (m_default_ua_managers_lock)
                {
                    if (!DefaultUAManagersLookUp.ContainsKey("OPC Expert Modbus Slave UA Server"))
                    {
                        var creator = CreateModbusSlaveServerCreator();
                        ServerInfo modbusslave_server_info = CreateModbusSlaveServerInfo();
                        creator.SetComServerInfo(modbusslave_server_info);
                        AddArguments(creator, "OPC Expert Modbus Slave Plugin Server.dll");
                        DefaultUAManagersLookUp.Add("OPC Expert Modbus Slave UA Server", new UAServerManager(creator));
                    }
                }

                if (DefaultUAManagersLookUp.TryGetValue("OPC Expert Modbus Slave UA Server", out out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
            }
            else if (service_name == "OPC Expert Modbus Master UA Server".ToLower() || service_name == "modbus")
            {
                if (UaServices.TryGetValue("OPC Expert Modbus Master UA Server", out UAServerManager out_manager))
                {
                    if (!out_manager.ServerCreator.ComServerInfo.Set)
                    {
                        out_manager.ServerCreator.SetComServerInfo(CreateModbusMasterServerInfo());
                    }
                    return (out_manager, out_manager.ServerCreator);
                }
                lock (m_default_ua_managers_lock)
                {
                    if (!DefaultUAManagersLookUp.ContainsKey("OPC Expert Modbus Master UA Server"))
                    {
                        var creator = CreateModbusMasterServerCreator();
                        ServerInfo modbusmaster_server_info = CreateModbusMasterServerInfo();
                        creator.SetComServerInfo(modbusmaster_server_info);
                        AddArguments(creator, "OPC Expert Modbus Master Plugin Server.dll");
                        DefaultUAManagersLookUp.Add("OPC Expert Modbus Master UA Server", new UAServerManager(creator));
                    }
                }

                if (DefaultUAManagersLookUp.TryGetValue("OPC Expert Modbus Master UA Server", out out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
            }
            else if (service_name == "OPC Expert MQTT Publisher UA Server".ToLower() || service_name == "publisher")
            {
                if (UaServices.TryGetValue("OPC Expert MQTT Publisher UA Server", out UAServerManager out_manager))
                {
                    if (!out_manager.ServerCreator.ComServerInfo.Set)
                    {
                        out_manager.ServerCreator.SetComServerInfo(CreateMqttPublisherServerInfo());
                    }
                    return (out_manager, out_manager.ServerCreator);
                }
                lock (m_default_ua_managers_lock)
                {
                    if (!DefaultUAManagersLookUp.ContainsKey("OPC Expert MQTT Publisher UA Server"))
                    {
                        var creator = CreateMqttPublisherServerCreator();
                        ServerInfo publisher_server_info = CreateMqttPublisherServerInfo();
                        creator.SetComServerInfo(publisher_server_info);
                        // The publisher is configured with "DirectBridgeServer.dll" as its plugin
                        // argument.
                        AddArguments(creator, "DirectBridgeServer.dll");
                        DefaultUAManagersLookUp.Add("OPC Expert MQTT Publisher UA Server", new UAServerManager(creator));
                    }
                }

                if (DefaultUAManagersLookUp.TryGetValue("OPC Expert MQTT Publisher UA Server", out out_manager))
                {
                    return (out_manager, out_manager.ServerCreator);
                }
            }
            // Reached for any name or alias that no branch matches.
            return (null, null);
        }
        #endregion

        /// <summary>
        /// Builds the complete server list on the UI thread. When called from another thread it
        /// re-enters itself through Invoke and returns that call's result. The progress bar
        /// advances after each of the nine named servers and once after the whole shortcut group,
        /// ten steps in all. Dictionary.Add throws on a null or repeated key, and the exception
        /// reaches the caller.
        /// </summary>
        private Dictionary<UAServerManager, UAServerCreator> GetServerOptions(IUpdateProgressBar options = null)
        {
            if (InvokeRequired)
            {
                return (Dictionary<UAServerManager, UAServerCreator>)Invoke(new Func<Dictionary<UAServerManager, UAServerCreator>>(delegate ()
                {
                    return GetServerOptions(options);
                }));
            }

            Dictionary<UAServerManager, UAServerCreator> servers = new Dictionary<UAServerManager, UAServerCreator>();

            var existing = GetServerOptionsSpecific("OPC Expert UA Server", true);
            servers.Add(existing.Item1, existing.Item2);
            options?.UpdateProgressBar();

            var existing2 = GetServerOptionsSpecific("OPC Expert File UA Server", true);
            servers.Add(existing2.Item1, existing2.Item2);
            options?.UpdateProgressBar();

            var existing3 = GetServerOptionsSpecific("OPC Expert PerfMon Server", true);
            servers.Add(existing3.Item1, existing3.Item2);
            options?.UpdateProgressBar();

            var existing4 = GetServerOptionsSpecific("OPC Expert Simulation Server", true);
            servers.Add(existing4.Item1, existing4.Item2);
            options?.UpdateProgressBar();

            var existing4_2 = GetServerOptionsSpecific("SelvaRo OPC UA Server", true);
            servers.Add(existing4_2.Item1, existing4_2.Item2);
            options?.UpdateProgressBar();

            var existing5 = GetServerOptionsSpecific("OPC Expert MQTT UA Broker", true);
            servers.Add(existing5.Item1, existing5.Item2);
            options?.UpdateProgressBar();

            var existing6 = GetServerOptionsSpecific("OPC Expert Rest API UA Server", true);
            servers.Add(existing6.Item1, existing6.Item2);
            options?.UpdateProgressBar();

            // Shortcut servers are added with their own creators, and a single progress step
            // covers the whole group.
            foreach (var existing_shortcut in ShortcutServerList.Values)
            {
                servers.Add(existing_shortcut, existing_shortcut.ServerCreator);
            }
            options?.UpdateProgressBar();

            var existing7 = GetServerOptionsSpecific("OPC Expert Modbus Slave UA Server", true);
            servers.Add(existing7.Item1, existing7.Item2);
            options?.UpdateProgressBar();

            var existing8 = GetServerOptionsSpecific("OPC Expert Modbus Master UA Server", true);
            servers.Add(existing8.Item1, existing8.Item2);
            options?.UpdateProgressBar();

            // Removing each handler before adding it keeps exactly one subscription, even though
            // this runs every time the options load. Only managers in DefaultUAManagersLookUp are
            // wired here, not those taken from UaServices or the shortcut list.
            foreach (var manager in DefaultUAManagersLookUp)
            {
                manager.Value.RestartUAManager -= RestartUAServer;
                manager.Value.RestartUAManager += RestartUAServer;
                manager.Value.InstallAsAServiceUAServerManager -= InstallUAServerManagerAsService;
                manager.Value.InstallAsAServiceUAServerManager += InstallUAServerManagerAsService;
            }
            return servers;
        }
        private void LoadingServerOptionsOLD()
        {
        }

        /// <summary>
        /// Starts the options load with 9 + the number of shortcut servers as its step count,
        /// builds the list and hands it to ExpertOptions. Any failure, including one raised through
        /// the Invoke path, is logged as a warning with its numeric prefix and does not propagate.
        /// </summary>
        private void LoadingServerOptions()
        {
            try
            {
                ExpertOptions.StartServerLoad(9 + ShortcutServerList.Count());
                var servers = GetServerOptions(ExpertOptions);

                ExpertOptions.SetUaServers(servers);
            }
            catch (Exception error)
            {
                LogTrace.WriteWarning($"23092804 - Unable to load server options. Error: {error}");
            }
        }
        #endregion
    }
}
