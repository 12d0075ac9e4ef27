/*
 * Handles the main form's menu actions for UA and DA servers: uninstalling, restarting, editing
 * configuration, opening a JSON tree viewer and installing servers. Menu items carry their target
 * in `Tag`, and the click handlers cast it to pick the right action. Several helpers look up a
 * `UAServerManager` by service name, first in `UaServices` and then among the `m_UAServers` tabs.
 * Configuration edits reload the config file and compare it with the earlier copy, and only a
 * change triggers a restart. Installs pass through a chain of `InstallUAServer` overloads that
 * show a progress bar and end in `OptionsInstallServers`.
 */
using Debugging;
using Expert_Server_Configuration;
using ExpertModals;
using Resources;
using Resources.Modals;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace OPCExpert
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// The server comes from the uninstall item's `Tag`, not from `sender`. If the `Tag` is not
		/// an `EServer`, nothing happens. Otherwise the server is deleted as a resource, removed
		/// from the cache and then hidden in the registry, in that order.
		/// </summary>
		private void TSMI_UninstalledDAServer_Click(object sender, EventArgs e)
		{
			EServer eserver = TSMI_UninstallDAServer.Tag as EServer;
			if (eserver != null)
			{
				DeleteResource(eserver);
				DeleteServerFromCache(eserver);
				HideDAServerFromRegistry(eserver);
			}
		}

		/// <summary>
		/// The registry API has no rename, so the key tree is copied to the new name and only then
		/// deleted. Deleting first would leave nothing to copy. The method returns true whenever
		/// both calls return without throwing.
		/// </summary>
		public bool RenameSubKey(Microsoft.Win32.RegistryKey parentKey, string subKeyName, string newSubKeyName)
		{
			CopyKey(parentKey, subKeyName, newSubKeyName);
			parentKey.DeleteSubKeyTree(subKeyName);
			return true;
		}

		/// <summary>
		/// Success is judged by reopening the subkey afterwards: a null result means it is gone.
		/// `DeleteSubKeyTree` throws an `ArgumentException` when the subkey does not exist, so the
		/// subkey must be present beforehand.
		/// </summary>
		public bool DeleteSubKey(Microsoft.Win32.RegistryKey parentKey, string subKeyName)
		{
			parentKey.DeleteSubKeyTree(subKeyName);
			return parentKey.OpenSubKey(subKeyName, true) == null;
		}

		/// <summary>
		/// The destination is created under the same parent, or opened if it already exists. The
		/// source is opened read-only. The source must exist under `parent`, because `OpenSubKey`
		/// returns null for a missing name.
		/// </summary>
		public bool CopyKey(Microsoft.Win32.RegistryKey parent, string keyNameToCopy, string newKeyName)
		{
			Microsoft.Win32.RegistryKey registryKey = parent.CreateSubKey(newKeyName);
			Microsoft.Win32.RegistryKey registryKey2 = parent.OpenSubKey(keyNameToCopy);
			RecursiveCopyKey(registryKey2, registryKey);
			return true;
		}

		/// <summary>
		/// Copies depth-first: first every value of this key, then each subkey, which is created in
		/// the destination and descended into. Values with the same name in the destination are
		/// overwritten, and values that exist only in the destination are left in place.
		/// </summary>
		private void RecursiveCopyKey(Microsoft.Win32.RegistryKey source, Microsoft.Win32.RegistryKey destination)
		{
			foreach (string name in source.GetValueNames())
			{
				object value = source.GetValue(name);
				// The stored kind is passed to `SetValue` so that, for example, a DWORD stays a
				// DWORD instead of having its kind inferred from the boxed object.
				Microsoft.Win32.RegistryValueKind valueKind = source.GetValueKind(name);
				destination.SetValue(name, value, valueKind);
			}
			foreach (string subKeyName in source.GetSubKeyNames())
			{
				Microsoft.Win32.RegistryKey source2 = source.OpenSubKey(subKeyName);
				Microsoft.Win32.RegistryKey destination2 = destination.CreateSubKey(subKeyName);
				RecursiveCopyKey(source2, destination2);
			}
		}

		/// <summary>
		/// The `Tag` decides what is restarted: a manager alone, a manager and server pair, or a
		/// lone `UAServer`. Each restart runs on the thread pool so the UI thread returns at once.
		/// The try only guards this dispatch, because exceptions thrown inside the started tasks do
		/// not reach this catch.
		/// </summary>
		private void TSMI_RestartUAServer_Click(object sender, EventArgs e)
		{
			try
			{
				ToolStripMenuItem toolStripMenuItem = sender as ToolStripMenuItem;
				if (toolStripMenuItem != null)
				{
					UAServerManager manager = toolStripMenuItem.Tag as UAServerManager;
					if (manager != null)
					{
						System.Threading.Tasks.Task.Run(delegate()
						{
							this.RestartUAManager(manager);
						});
					}
					else if (toolStripMenuItem.Tag is KeyValuePair<UAServerManager, UAServer> keyValuePair)
					{
						// Two independent tasks are started together, so the manager restart and
						// the server restart can run in either order or overlap.
						System.Threading.Tasks.Task.Run(delegate()
						{
							this.RestartUAManager(keyValuePair.Key);
						});
						System.Threading.Tasks.Task.Run(delegate()
						{
							this.RestartUAServer(keyValuePair.Value);
						});
					}
					else
					{
						UAServer server = toolStripMenuItem.Tag as UAServer;
						if (server != null)
						{
							System.Threading.Tasks.Task.Run(delegate()
							{
								this.RestartUAServerFromTag(server);
							});
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Gets the description of the resource's server and uses it as the service name to look
		/// up. `UaServices` is checked by key first, then the server tabs are searched by
		/// `ServiceName`. The item is enabled only when a manager is found that is not already
		/// running as a service. `manager` is set even when false is returned.
		/// </summary>
		private bool Enable_TSMI_InstallServerAsAService(Resource resource, out UAServerManager manager)
		{
			manager = null;
			string text = GetResourceServer(resource)?.Description;
			if (!string.IsNullOrEmpty(text))
			{
				if (UaServices.ContainsKey(text))
				{
					manager = UaServices[text];
				}
				else if (m_UAServers.Any((KeyValuePair<ServerTab, VelraVo.VelraVo> i) => i.Key.ServerManager.ServiceName == text))
				{
					// The `Any` check just above has found a match, so `FirstOrDefault` returns
					// that pair rather than the default pair with a null `Key`.
					manager = m_UAServers.FirstOrDefault((KeyValuePair<ServerTab, VelraVo.VelraVo> i) => i.Key.ServerManager.ServiceName == text).Key.ServerManager;
				}
			}
			return manager != null && !manager.RunningAsService;
		}

		/// <summary>
		/// Uses the same two-step lookup as `Enable_TSMI_InstallServerAsAService`, but the resource
		/// must itself be an `EServer`. Enablement depends on `manager.Running` instead of the
		/// service flag. A missing description returns false with `manager` still null.
		/// </summary>
		private bool Enable_TSMI_ServerConfiguration(Resource resource, out UAServerManager manager)
		{
			manager = null;
			EServer eserver;
			if ((eserver = (resource as EServer)) != null)
			{
				string text = eserver?.Description;
				if (string.IsNullOrEmpty(text))
				{
					return false;
				}
				if (UaServices.ContainsKey(text))
				{
					manager = UaServices[text];
				}
				else if (m_UAServers.Any((KeyValuePair<ServerTab, VelraVo.VelraVo> i) => i.Key.ServerManager.ServiceName == text))
				{
					manager = m_UAServers.FirstOrDefault((KeyValuePair<ServerTab, VelraVo.VelraVo> i) => i.Key.ServerManager.ServiceName == text).Key.ServerManager;
				}
			}
			return manager != null && manager.Running;
		}

		/// <summary>
		/// Two paths exist. For the file UA server, an external tool edits the `ServerCache` file
		/// and the form waits for it to exit. For every other server, the modular configurator
		/// dialog is shown. Either way the config is reloaded afterwards and compared with the copy
		/// loaded first, so a restart happens only when something changed.
		/// </summary>
		private void TSMI_ServerConfiguration_Click(object sender, EventArgs e)
		{
			UAServerManager server;
			if ((server = (TSMI_ServerConfiguration.Tag as UAServerManager)) == null)
			{
				return;
			}
			try
			{
				bool valuesDifferent = false;
				// A service's config sits next to its installed executable; otherwise it is the
				// exe config the server's creator writes in the server's directory.
				string config_file_location = server.RunningAsService ? GetPluginConfigurationFile(server.ServiceName) : server.ServerCreator.ExeConfigLocation;
				System.Configuration.Configuration loaded_config = LoadCustomOptionConfiguration(config_file_location);
				if (server.ServiceName == "OPC Expert File UA Server")
				{
					string fileName = System.IO.Path.Combine(Program.ResourceFolder, "OPC Expert Rules to CSV.exe");
					// If the tool is not in the resource folder, the handler returns without doing
					// anything.
					if (!System.IO.File.Exists(fileName))
					{
						return;
					}
					string server_settings_file = loaded_config.AppSettings.Settings["ServerCache"].Value;
					// `MinValue` records that the settings file did not exist before the tool ran.
					DateTime date_modified = DateTime.MinValue;
					if (System.IO.File.Exists(server_settings_file))
					{
						System.IO.FileInfo fileInfo = new System.IO.FileInfo(server_settings_file);
						date_modified = fileInfo.LastWriteTime;
					}
					using (Process process = new Process())
					{
						process.StartInfo.FileName = fileName;
						process.StartInfo.Arguments = "\""+ server_settings_file + "\"";
						process.Start();
						// The form blocks here until the tool's process exits, so the file and
						// config are only read back after the tool has finished editing them.
						process.WaitForExit();
					}
					System.Configuration.Configuration _configuration2 = LoadCustomOptionConfiguration(config_file_location);
					if (ConfigurationSettingsMatch(loaded_config, _configuration2))
					{
						if (!System.IO.File.Exists(server_settings_file))
						{
							return;
						}
						System.IO.FileInfo fileInfo2 = new System.IO.FileInfo(server_settings_file);
						// With unchanged app settings, a restart still follows if the file's write
						// time moved. For example, written at 10:00 before and 10:05 after leads
						// to a restart. A file that did not exist before, or one with the same
						// time, means no restart.
						if (date_modified == DateTime.MinValue || date_modified == fileInfo2.LastWriteTime)
						{
							return;
						}
					}
					WriteEventLog(server.ServiceName, "Configuration settings successfully saved");
					RestartUAServerAsync(server).LogTraceException(24101003U);
				}
				else
				{
					using (ModularServerConfigurator modularServerConfigurator = new ModularServerConfigurator(server.ServerCreator))
					{
						modularServerConfigurator.StartPosition = FormStartPosition.CenterParent;
						modularServerConfigurator.TopMost = true;
						modularServerConfigurator.Icon = Icon;
						// Only an OK result leads to a comparison. Cancel leaves the server
						// untouched.
						if (modularServerConfigurator.ShowDialog() == DialogResult.OK)
						{
							System.Configuration.Configuration _configuration3 = LoadCustomOptionConfiguration(config_file_location);
							valuesDifferent = (!ConfigurationSettingsMatch(loaded_config, _configuration3));
							if (valuesDifferent)
							{
								WriteEventLog(server.ServiceName, "Configuration settings successfully saved");
								// A service is restarted through service control, while a server
								// the host runs is restarted through the manager's async restart.
								if (server.RunningAsService) RestartService(server.ServiceName);
								else RestartUAServerAsync(server).LogTraceException(24101003U);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				WriteEventLog(server.ServiceName, "An error occurred while installing \"{0}\". Error message: \"{1}\"", new object[]
				{
					server.ServiceName,
					ex.Message
				});
				Debugging.LogTrace.WriteError(ex);
			}
		}

		/// <summary>
		/// Places the config next to the service's executable. For example, an install path of
		/// `C:\S\srv.exe` gives `C:\S\srv.exe.config`.
		/// </summary>
		public static string GetPluginConfigurationFile(string service_name)
		{
			string serviceInstallPath = GetServiceInstallPath(service_name);
			return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(serviceInstallPath), string.Format("{0}.config", System.IO.Path.GetFileName(serviceInstallPath)));
		}

		private System.Configuration.Configuration LoadCustomOptionConfiguration(string config_file_location)
		{
			// OpenExeConfiguration takes the executable path and appends ".config" itself, so the
			// suffix is stripped first. Every occurrence is removed, not just a trailing one. A server
			// the host runs has no executable of its own: its file is opened as it is.
			string filename = config_file_location.Replace(".config", "");
			System.Configuration.Configuration configuration = File.Exists(filename) ? System.Configuration.ConfigurationManager.OpenExeConfiguration(filename) : System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = config_file_location }, System.Configuration.ConfigurationUserLevel.None);
			// When the loaded file names a `PluginConfigLocation`, that file's configuration is
			// used instead. If opening it throws, the configuration loaded first is returned.
			if (configuration.AppSettings.Settings["PluginConfigLocation"] == null || string.IsNullOrEmpty(configuration.AppSettings.Settings["PluginConfigLocation"].Value))
			{
				return configuration;
			}
			string text = configuration.AppSettings.Settings["PluginConfigLocation"].Value;
			try
			{
				// Strips the suffix for the same reason as above. For example,
				// `C:\P\plugin.dll.config` becomes `C:\P\plugin.dll`, and `OpenExeConfiguration`
				// appends `.config` back.
				text = text.Replace(".config", "");
				configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(text);
			}
			catch (Exception)
			{
			}
			return configuration;
		}

		/// <summary>
		/// Compares by exact, case-sensitive string equality over the keys of the first
		/// configuration only, so a key that exists only in the second is not counted as a
		/// difference. The first mismatch returns false immediately.
		/// </summary>
		private bool ConfigurationSettingsMatch(System.Configuration.Configuration configuration1, System.Configuration.Configuration configuration2)
		{
			foreach (string text in configuration1.AppSettings.Settings.AllKeys)
			{
				if (configuration1.AppSettings.Settings[text].Value != configuration2.AppSettings.Settings[text].Value)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Each `Create...ServerInfo` method returns a new object with fixed vendor, description,
		/// ProgID and GUID values, typed as DA. It is paired with a creator through
		/// `SetComServerInfo` when installing.
		/// </summary>
		private CommonInterfaces.Utilities.ServerInfo CreateExpertUAServerInfo()
		{
			return new CommonInterfaces.Utilities.ServerInfo
			{
				Vendor = "PrinoVel",
				Description = "OPC Expert Classic Server",
				ProgID = "OPC.Expert.Classic.Server",
				GUID = "AAAAAAAA-BBBB-CCCC-DDDD-141126000000",
				Type = CommonInterfaces.Utilities.ServerType.DA
			};
		}

		private UAServerCreator CreatePerformanceMonitorServerCreator()
		{
			string text = new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), 57894, "PerformanceMonitor").ToString();
			return new UAServerCreator("OPC Expert PerfMon Server", text, "OPC Expert PerfMon Server", UAServerCreator.ServerType.PerfMon, false, null);
		}

		private CommonInterfaces.Utilities.ServerInfo CreatePerformanceMonitorServerInfo()
		{
			return new CommonInterfaces.Utilities.ServerInfo
			{
				Vendor = "PrinoVel",
				Description = "OPC Expert Performance Monitor DA Server",
				ProgID = "OPC.Expert.PerformanceMonitor.Server",
				GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200715000000",
				Type = CommonInterfaces.Utilities.ServerType.DA
			};
		}

		private UAServerCreator CreateSimulationServerCreator()
		{
			string url = new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), 57896, "Simulation").ToString();
			// Unlike the Rest API and MQTT creators, the plugin is given as a bare file name
			// rather than a path under `Program.ResourceFolder`.
			return new UAServerCreator("OPC Expert Simulation Server", url, "OPC Expert Simulation Server", UAServerCreator.ServerType.Custom, false, "Bridge.dll");
		}

		private CommonInterfaces.Utilities.ServerInfo CreateSimulationServerInfo()
		{
			return new CommonInterfaces.Utilities.ServerInfo
			{
				Vendor = "PrinoVel",
				Description = "OPC Expert Simulation DA Server",
				ProgID = "OPC.Expert.Simulation.Server",
				GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200713000000",
				Type = CommonInterfaces.Utilities.ServerType.DA
			};
		}

		private UAServerCreator CreateRestApiServerCreator()
		{
			string eximFilepath = Path.Combine(Program.ResourceFolder, "OPC Expert Rest API Plugin.dll");
			string url = new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), 57900, "RestApiServer").ToString();
			// The plugin path is resolved under `Program.ResourceFolder`, and the URL is built the
			// same way as the other creators but on its own port and path.
			return new UAServerCreator("OPC Expert Rest API UA Server", url, "OPC Expert Rest API Server", UAServerCreator.ServerType.Custom, false, eximFilepath);
		}

		private CommonInterfaces.Utilities.ServerInfo CreateRestApiServerInfo()
		{
			return new CommonInterfaces.Utilities.ServerInfo
			{
				Vendor = "PrinoVel",
				Description = "OPC Expert Rest API DA Server",
				ProgID = "OPC.Expert.Rest.API.Server",
				GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200722000000",
				Type = CommonInterfaces.Utilities.ServerType.DA
			};
		}

		private UAServerCreator CreateMqttPublisherServerCreator()
		{
			string eximFilepath = Path.Combine(Program.ResourceFolder, "DirectBridgeServer.dll");
			string url = new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), 57883, "MqttPublisher").ToString();
			return new UAServerCreator("OPC Expert MQTT Publisher UA Server", url, "OPC Expert MQTT Publisher Server", UAServerCreator.ServerType.Custom, false, eximFilepath);
		}

		private CommonInterfaces.Utilities.ServerInfo CreateMqttPublisherServerInfo()
		{
			return new CommonInterfaces.Utilities.ServerInfo
			{
				Vendor = "PrinoVel",
				Description = "OPC Expert MQTT Publisher DA Server",
				ProgID = "OPC.Expert.MQTT.Publisher.Server",
				GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200726000000",
				Type = CommonInterfaces.Utilities.ServerType.DA
			};
		}

		/// <summary>
		/// Appends `.config` only when it is missing, so both `x.exe` and `x.exe.config` map to
		/// `x.exe.config`.
		/// </summary>
		private System.Configuration.ExeConfigurationFileMap GetUAServerManagerExeConfigurationFileMap(UAServerManager manager)
		{
			string exeConfigLocation = manager.ServerCreator.ExeConfigLocation;
			return new System.Configuration.ExeConfigurationFileMap
			{
				ExeConfigFilename = (exeConfigLocation.EndsWith(".config") ? exeConfigLocation : (exeConfigLocation + ".config"))
			};
		}

		/// <summary>
		/// Opens the mapped config file first. If that throws, it falls back to locating the
		/// executable and letting `OpenExeConfiguration` find its config. A failure in the fallback
		/// is not caught here and reaches the caller.
		/// </summary>
		private System.Configuration.Configuration GetUAServerManagerConfigurationFile(UAServerManager manager)
		{
			System.Configuration.Configuration configuration;
			try
			{
				System.Configuration.ExeConfigurationFileMap exeConfigurationFileMap = GetUAServerManagerExeConfigurationFileMap(manager);
				configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(exeConfigurationFileMap, System.Configuration.ConfigurationUserLevel.None);
			}
			catch (Exception)
			{
				string text = manager.ServerCreator.ExeConfigLocation.Replace(".config", "");
				if (!File.Exists(text))
				{
					string fileName = Path.GetFileName(text);
					// Moves two levels up and into the `Expert Resources` folder. For example,
					// `C:\A\B\srv.exe` becomes `C:\A\Expert Resources\srv.exe`.
					text = Path.GetDirectoryName(Path.GetDirectoryName(text));
					text = Path.Combine(text, "Expert Resources", fileName);
				}
				if (!File.Exists(text))
				{
					text = Path.Combine(Path.GetDirectoryName(manager.ServerCreator.ServiceDirectory), text);
				}
				configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(text);
			}
			return configuration;
		}

		/// <summary>
		/// The bar is labelled with the number of creators and shown by `ProgressBarThread` on a
		/// background thread, so the calling thread keeps running. The caller owns the returned bar
		/// and must close it.
		/// </summary>
		private CommonInterfaces.Modals.CustomProgressBar InstallUAServerProgressBar(List<UAServerCreator> installs)
		{
			CommonInterfaces.Modals.CustomProgressBar customProgressBar = new CommonInterfaces.Modals.CustomProgressBar("Installing UA Servers & Services");
			customProgressBar.SetTextLabel(string.Format("Installing {0} servers", installs.Count));
			customProgressBar.SetStyle(ProgressBarStyle.Blocks);
			customProgressBar.SetLocation(this);
			customProgressBar.ButtonsVisible(false);
			new Thread(delegate()
			{
				this.ProgressBarThread(customProgressBar, null);
			})
			{
				IsBackground = true
			}.Start();
			return customProgressBar;
		}

		private void InstallUAServer(Dictionary<UAServerManager, UAServerCreator> installs)
		{
			CommonInterfaces.Modals.CustomProgressBar uaserverprocess = null;
			try
			{
				// The bar is created from the dictionary's values, so its count equals the number
				// of managers in the batch.
				uaserverprocess = this.InstallUAServerProgressBar(installs.Values.ToList<UAServerCreator>());
				this.InstallUAServer(installs, uaserverprocess);
				if (uaserverprocess != null)
				{
					uaserverprocess.Close();
				}
			}
			catch (Exception ex)
			{
				// Errors from the whole install chain are logged here and are not rethrown to the
				// caller.
				Debugging.LogTrace.WriteError(ex);
			}
		}

		private void InstallUAServer(Dictionary<UAServerManager, UAServerCreator> installs, CommonInterfaces.Modals.CustomProgressBar progress)
		{
			// Blocks the calling thread until the async install completes. Both async flags are
			// off, so the install itself also runs synchronously.
			CommonInterfaces.AsyncHelpers.RunSync(() => this.InstallUAServerAsync(installs, progress, false, false));
		}

		/// <summary>
		/// Packs the batch into the same event-args type the setup dialog raises under
		/// `UpdateServers`, then hands it to `OptionsInstallServers` with a null sender.
		/// Menu-driven installs therefore take the same path as the dialog.
		/// </summary>
		private async System.Threading.Tasks.Task InstallUAServerAsync(Dictionary<UAServerManager, UAServerCreator> installs, CommonInterfaces.Modals.CustomProgressBar progress = null, bool async = true, bool async_refresh = true)
		{
			ServersSetupDialog.SetupPropertyChangedEventArgs data = new ServersSetupDialog.SetupPropertyChangedEventArgs("UpdateServers", new object[] { installs })
			{
				InstallServers = installs,
				UpdateProgressBar = progress,
				RunAsync = async,
				AsyncRefresh = async_refresh
			};
			await this.OptionsInstallServers(null, data);
		}

		private void InstallUAServer(UAServerCreator server_creator, CommonInterfaces.Utilities.ServerInfo server_info)
		{
			this.InstallUAServer(server_creator.ServiceName, server_creator, server_info);
		}

		private void InstallUAServer(string service_name, UAServerCreator server_creator, CommonInterfaces.Utilities.ServerInfo server_info)
		{
			try
			{
				UAServerManager uaserverManager;
				// An existing manager under this name is reused. A new one is built only when none
				// is registered.
				if (!UaServices.TryGetValue(service_name, out uaserverManager))
				{
					UAServerCreator uaserverCreator = server_creator;
					uaserverCreator.SetComServerInfo(server_info);
					uaserverManager = new UAServerManager(uaserverCreator);
					// Each handler is removed before it is added, so running this twice on the
					// same manager leaves only one subscription per event.
					uaserverManager.RestartUAManager -= this.RestartUAServer;
					uaserverManager.RestartUAManager += this.RestartUAServer;
					uaserverManager.InstallAsAServiceUAServerManager -= this.InstallUAServerManagerAsService;
					uaserverManager.InstallAsAServiceUAServerManager += this.InstallUAServerManagerAsService;
					// The manager is registered under its own `ServiceName`, which is the key
					// later lookups in `UaServices` use.
					UaServices.Add(uaserverManager.ServiceName, uaserverManager);
				}
				this.InstallUAServer(uaserverManager);
			}
			catch (Exception ex)
			{
				Debugging.LogTrace.WriteError(ex);
				WriteEventLog(service_name, "An error occurred while installing \"{0}\". Error message: \"{1}\"", new object[] { service_name, ex.Message });
			}
		}

		private void InstallUAServer(UAServerManager manager)
		{
			// Installs a single server with its own progress bar, built from a one-element list so
			// the label reads `Installing 1 servers`.
			CommonInterfaces.Modals.CustomProgressBar customProgressBar = this.InstallUAServerProgressBar(new List<UAServerCreator>
			{
				manager.ServerCreator
			});
			this.InstallUAServer(manager, customProgressBar);
		}

		/// <summary>
		/// Marks the creator as changed and auto-starting, and copies its `RunAsService` into the
		/// manager. The batch is keyed by manager, so each manager appears once. The bar is closed
		/// here after the batch finishes.
		/// </summary>
		private void InstallUAServer(UAServerManager manager, CommonInterfaces.Modals.CustomProgressBar progressbar)
		{
			manager.ServerCreator.ConfigurationChanged = true;
			manager.ServerCreator.AutoStart = true;
			manager.RunningAsService = manager.ServerCreator.RunAsService;
			Dictionary<UAServerManager, UAServerCreator> dictionary = new Dictionary<UAServerManager, UAServerCreator>();
			// When the Rest API server is installed as a service, the main UA server joins the
			// batch too. The condition `!Running || (Running && !RunningAsService)` reduces to
			// "not already running as a service", and the main server's run-as-service setting is
			// then matched to the Rest API server's.
			if (manager.ServiceName == "OPC Expert Rest API UA Server" && manager.ServerCreator.RunAsService)
			{
				ValueTuple<UAServerManager, UAServerCreator> serverOptionsSpecific = GetServerOptionsSpecific("OPC Expert UA Server", true);
				if (!serverOptionsSpecific.Item1.Running || (serverOptionsSpecific.Item1.Running && !serverOptionsSpecific.Item1.RunningAsService))
				{
					serverOptionsSpecific.Item2.ConfigurationChanged = true;
					serverOptionsSpecific.Item2.AutoStart = true;
					serverOptionsSpecific.Item2.RunAsService = manager.ServerCreator.RunAsService;
					dictionary[serverOptionsSpecific.Item1] = serverOptionsSpecific.Item2;
				}
			}
			// The requested manager is added after the companion server, and any earlier entry for
			// the same manager is overwritten.
			dictionary[manager] = manager.ServerCreator;
			this.InstallUAServer(dictionary, progressbar);
			progressbar.Close();
		}

		/// <summary>
		/// Installs one server step by step. It adds default arguments when none are set and
		/// installs if not yet installed. On success it saves, caches and checks file extraction.
		/// On failure it removes the setup, logs an error and stops. It then optionally installs
		/// the service and starts the server, logging each outcome.
		/// </summary>
		private void InstallUAServerOLD(UAServerManager manager, CommonInterfaces.Modals.CustomProgressBar progressbar = null)
		{
			try
			{
				manager.ServerCreator.AutoStart = true;
				manager.RunningAsService = manager.ServerCreator.RunAsService;
				if (!manager.ServerCreator.Arguments.Any<KeyValuePair<string, string>>())
				{
					AddArguments(manager.ServerCreator, manager.ServerCreator.Plugindllname);
				}
				if (!manager.ServerCreator.Installed)
				{
					WriteEventLog(manager.ServiceName, "Installing \"{0}\"", new object[] { manager.ServiceName });
					manager.ServerCreator.Install();
				}
				if (manager.ServerCreator.Installed)
				{
					SaveUAServer(manager.ServerCreator, manager);
					AddServerToXMLCache(manager.Server);
					this.CheckForFileExtraction(new KeyValuePair<UAServerManager, UAServerCreator>(manager, manager.ServerCreator));
				}
				else
				{
					this.DeleteUAServiceSetup(manager, manager.ServerCreator);
					WriteEventLog(Resources.ResourceInfo.Level.Error, manager.ServiceName, "Failed to install \"{0}\"", new object[] { manager.ServerCreator.ServiceName });
					return;
				}
				if (manager.ServerCreator.RunAsService && !manager.ServerCreator.ServiceInstalled())
				{
					// The manager is stopped before the service is installed, and a failed service
					// install returns without trying to start anything.
					manager.Stop();
					if (manager.ServerCreator.InstallService())
					{
						WriteEventLog(manager.ServiceName, "Successfully installed \"{0}\" as a service", new object[] { manager.ServerCreator.ServiceName });
					}
					else
					{
						WriteEventLog(Resources.ResourceInfo.Level.Error, manager.ServiceName, "Failed to install \"{0}\" as a service.", new object[] { manager.ServerCreator.ServiceName });
						return;
					}
				}
				if (!manager.Running)
				{
					WriteEventLog(manager.ServiceName, "Attempting to start service \"{0}\"", new object[] { manager.ServerCreator.ServiceName });
					this.RestartUAServer(manager);
					// A start is reported as successful when the manager is either running or set
					// to run as a service.
					if (manager.Running || manager.RunningAsService)
					{
						WriteEventLog(manager.ServiceName, "Successfully started service \"{0}\"", new object[] { manager.ServerCreator.ServiceName });
					}
					else
					{
						WriteEventLog(manager.ServiceName, "Could not start service \"{0}\"", new object[] { manager.ServerCreator.ServiceName });
					}
				}
			}
			catch (Exception ex)
			{
				Debugging.LogTrace.WriteError(ex);
				WriteEventLog(manager.ServiceName, "An error occurred while installing \"{0}\". Error message: \"{1}\"", new object[] { manager.ServiceName, ex.Message });
			}
		}

		/// <summary>
		/// The marquee dialog runs `ShowDialog` on its own background thread, so it keeps painting
		/// while this thread builds the viewer. It is centred on the main form, at position X plus
		/// half the width and Y plus half the height. `OpenJsonViewerThread` closes it afterwards.
		/// </summary>
		private void TSMI_ShowJsonTreeViewer_Click(object sender, EventArgs e)
		{
			try
			{
				IJsonTreeViewer jsonTreeViewer = TSMI_ShowJsonTreeViewer.Tag as IJsonTreeViewer;
				if (jsonTreeViewer != null)
				{
					CommonInterfaces.Modals.CustomProgressBar progress = new CommonInterfaces.Modals.CustomProgressBar();
					progress.SetStyle(ProgressBarStyle.Marquee);
					progress.SetLocation(this.Location.X + this.Width / 2, this.Location.Y + this.Height / 2);
					progress.ButtonsVisible(false);
					progress.Text = "MQTT - Json Tree Viewer";
					progress.StatusText = "Initializing json tree viewer dialog...";
					progress.SetStyle(ProgressBarStyle.Marquee);
					Thread progress_thread = new Thread(delegate()
					{
						try
						{
							progress.ShowDialog();
						}
						catch (Exception)
						{
						}
					})
					{
						IsBackground = true
					};
					progress_thread.Start();
					this.OpenJsonViewerThread(jsonTreeViewer, progress, progress_thread);
				}
			}
			catch (Exception arg)
			{
				WriteEventError("JSON Tree View", string.Format("An error occurred when opening the view. Error: {0}", arg), new object[0]);
			}
		}

		/// <summary>
		/// Viewers are cached per source in the static `JsonTreeViewers`, and a new one is created
		/// only when none exists or the cached one is disposed. For an MQTT subscriber, it connects
		/// if needed and subscribes to all topics. The `finally` block closes the progress dialog
		/// whether or not an error occurred.
		/// </summary>
		private async void OpenJsonViewerThread(IJsonTreeViewer server, CommonInterfaces.Modals.CustomProgressBar progress, Thread progress_thread)
		{
			try
			{
				if (!MainForm.JsonTreeViewers.ContainsKey(server) || MainForm.JsonTreeViewers[server].IsDisposed)
				{
					await System.Threading.Tasks.Task.Run(delegate()
					{
						Dictionary<IJsonTreeViewer, JsonTreeViewer> jsonTreeViewers = MainForm.JsonTreeViewers;
						IJsonTreeViewer key = server;
						JsonTreeViewer jsonTreeViewer = new JsonTreeViewer(server);
						jsonTreeViewer.Icon = base.Icon;
						// The title uses the source's ProgID, read through a cast to `EServer`.
						jsonTreeViewer.Text = string.Format("OPC Expert Json Viewer ({0})", (server as EServer).ProgID);
						jsonTreeViewers[key] = jsonTreeViewer;
					});
				}
				JsonTreeViewer jsonTreeViewer2;
				if (MainForm.JsonTreeViewers.TryGetValue(server, out jsonTreeViewer2))
				{
					MqttServerSubscriber mqttServerSubscriber = server as MqttServerSubscriber;
					if (mqttServerSubscriber != null)
					{
						if (!mqttServerSubscriber.Connected)
						{
							progress.SetTextLabel("Connecting to \"" + mqttServerSubscriber.ProgID + "\"...");
							mqttServerSubscriber.Connect();
							if (mqttServerSubscriber.Connected)
							{
								progress.SetTextLabel("Successfully connected to \"" + mqttServerSubscriber.Url + "\"...");
							}
							else
							{
								progress.SetTextLabel("Could not successfully connect to \"" + mqttServerSubscriber.Url + "\"...");
							}
						}
						if (!mqttServerSubscriber.SubscribeToEverything)
						{
							// In MQTT, `#` is the multi-level wildcard that matches every topic,
							// so the viewer receives all messages from the broker.
							mqttServerSubscriber.ManualSubscribeToTopic("#");
						}
					}
					if (jsonTreeViewer2.JsonTreeVIew.ImageList == null)
					{
						jsonTreeViewer2.JsonTreeVIew.ImageList = new ImageList();
						// The images are added in a fixed order: closed branch at index 0, open
						// branch at 1 and item at 2. The list is built only once per viewer, while
						// `ImageList` is still null.
						jsonTreeViewer2.JsonTreeVIew.ImageList.Images.Add(Properties.Resources.Branch_Closed.ToBitmap());
						jsonTreeViewer2.JsonTreeVIew.ImageList.Images.Add(Properties.Resources.Branch_Open.ToBitmap());
						jsonTreeViewer2.JsonTreeVIew.ImageList.Images.Add(Properties.Resources.OpcItem);
						jsonTreeViewer2.JsonTreeVIew.ImageList.ColorDepth = ColorDepth.Depth32Bit;
					}
					// A minimized cached viewer is restored before `Show`, because `Show` alone
					// does not change a minimized window's state.
					if (jsonTreeViewer2.WindowState == FormWindowState.Minimized)
					{
						jsonTreeViewer2.WindowState = FormWindowState.Normal;
					}
					jsonTreeViewer2.Show();
				}
			}
			catch (Exception ex)
			{
				Debugging.LogTrace.WriteError(ex);
			}
			finally
			{
				try
				{
					progress.Close();
					progress_thread.Abort();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Passes false to the overload that takes a flag.
		/// </summary>
		private UAServerCreator CreateMqttBrokerServerCreator()
		{
			return this.CreateMqttBrokerServerCreator(false);
		}
	}
}
