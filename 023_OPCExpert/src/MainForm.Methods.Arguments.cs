/*
 * Turns the program's startup arguments into actions on the main form. ProcessArguments first
 * groups the raw words into a command-to-values map, then runs each command through one switch.
 * Some commands only set form fields or flags that later startup reads. Others change and save the
 * configuration, install or remove servers and plugins, and then end the process. Errors from
 * every command are gathered into one HTML list and shown in a help dialog. Computers collected by
 * -hosts or -hostfile are passed on to a snapshot dialog. The three InstallPlugin methods form a
 * chain: the long overload falls back to InstallPluginOLD when the named service is not already
 * known.
 */
#region IMPORTS
#region SYSTEM IMPORTS
using CommonInterfaces;
using Expert_Server_Configuration;
using Resources;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
#endregion

using CommonInterfaces.Modals;
using ComServer;
using Debugging;
using ExpertModals;
using Ionic.Zip;
using LiteInterfaces;
using Licensing;
using Snapshot;
using static CommonInterfaces.Utilities;
using ServerType = CommonInterfaces.Utilities.ServerType;
using static Resources.EComputer;
using static Resources.Extensions.Extensions;
#endregion

namespace OPCExpert
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Processes the command line arguments given at startup.
		/// </summary>
		/// <param name="args">The command line arguments.</param>
		private void ProcessArguments(string[] args)
		{
			// Paired with the closing WriteMethodLog at the end of the method, which is skipped
			// whenever a command exits the process or returns early.
			LogTrace.WriteMethodLog(true, "Load arguments: ");

			// Accumulates one HTML list item per problem; it is later spliced into the help page
			// inside a <ul>.
			string sError = "";
			bool bShowHelp = false;
			bool bValidCommand = true;
			// Shared by -hosts and -hostfile, so both commands add to one list of computers.
			List<string> computers = new List<string>();

			// These are only recorded while the commands run and are read once at the end, when
			// the snapshot dialog is built.
			bool exporthtml = false; bool comparexml = false; string comparepath = ""; bool baseline = false;

			string cmd;
			Dictionary<string, List<string>> argumentValues = new Dictionary<string, List<string>>();
			// args must hold at least one element. The original spelling is kept in
			// processedCommand for messages, while cmd is lower-cased for matching.
			cmd = args[0];
			string processedCommand = cmd.ToString();
			cmd = cmd.ToLower();

			// A single argument that names an existing file is taken as a save file to open (for
			// example, when a file is double-clicked). It is turned into a synthetic "savefile"
			// command with that path as its only value.
			if (args.Length == 1 && File.Exists(args[0]))
			{
				cmd = "savefile";
				argumentValues.Add(cmd, new List<string>() { args[0] });
			}
			else
			{
				// Anything else must begin with a switch prefix. Otherwise nothing is executed,
				// and only the help page with this error is shown.
				if (!(cmd.StartsWith("-") || cmd.StartsWith("/")))
				{
					sError = sError + "<li>Could not recognize the command: \"" + processedCommand + "\"</li>";
					bShowHelp = true;
					bValidCommand = false;
				}
				else
				{
					// Drops the one-character prefix, so "-Hosts" and "/hosts" both become
					// "hosts".
					cmd = cmd.Remove(0, 1);
					argumentValues.Add(cmd, new List<string>());

					// A later word starting with '-' or '/' begins the next command (a '/' word naming an existing
					// file or folder stays a value: a path under Mono); the other words are kept in order as the
					// values of the command before them. "-hosts a b -baseline" gives argumentValues["hosts"] = { "a", "b" } and
					// argumentValues["baseline"] = { }.
					List<string> commands = args.ToList();
					// The first word has already been registered as a command, so only the
					// remaining words are scanned.
					commands.RemoveAt(0);

					foreach (string arg in commands)
					{
						// If a command is repeated, the indexer replaces its earlier value list,
						// so only the values of its last occurrence survive, and it still runs
						// once.
						if (arg.StartsWith("-") || (arg.StartsWith("/") && !File.Exists(arg) && !Directory.Exists(arg)))
							argumentValues[cmd = arg.Remove(0, 1).ToLower()] = new List<string>();
						else
							argumentValues[cmd].Add(arg);
					}
				}
			}

			// Each command is handled in turn, in the order given.
			foreach (string command in bValidCommand ? argumentValues.Keys.ToList() : new List<string>())
			{
				cmd = command;
				// Recovers the word as the user typed it, prefix and case included, for error
				// messages. The synthetic "savefile" has no such word, so the key itself is used.
				processedCommand = args.FirstOrDefault(a => (a.StartsWith("-") || a.StartsWith("/")) && a.Remove(0, 1).ToLower() == command) ?? command;
				try
				{
					switch (cmd)
					{
						#region COM Server Interfaces
						case "createeaf":
							try
							{
								// Needs at least six values: index 0 is passed last, indices 1–4
								// go as strings, and index 5 must parse as a Boolean. Too few
								// values or a bad Boolean lands in the catch below.
								string createeaf = LicenseManagerStatic.SetActivationInformation(argumentValues[cmd][1], argumentValues[cmd][2], argumentValues[cmd][3], argumentValues[cmd][4], Program.Version, Boolean.Parse(argumentValues[cmd][5]), argumentValues[cmd][0], null);
								Console.WriteLine("ExpertEAF-" + createeaf);
								// The process ends with code 1 on success as on failure, so no
								// later command runs.
								Environment.Exit(1);
							}
							catch (Exception eaf)
							{
								CustomMessageBox.CustomShowDialog("Failed to find activation information. Exception: " + eaf.Message);
								Environment.Exit(1);
								return;
							}
							break;
						#endregion

						#region Startup Modes
						// Changes the options only in memory for this run; unlike the "set..."
						// commands below, nothing is saved here.
						case "noprompt":
							LogTrace.WriteImportantInfo("CommandLine: Turning OFF ExpertConfiguration StartupWarning");
							BShowUserIsAdministrator = false;
							ExpertConfiguration.Options.StartupWarning = false;
							break;
						// Each "set..." command writes the configuration file and exits with code
						// 0, so any commands after it are never processed.
						case "setnoprompt":
							BShowUserIsAdministrator = false;
							LogTrace.WriteImportantInfo("CommandLine: Turning OFF ExpertConfiguration StartupWarning");
							LogTrace.WriteImportantInfo("CommandLine: Turning ON ExpertConfiguration StartupAdminWarning");
							LogTrace.WriteImportantInfo("CommandLine: Turning ON ExpertConfiguration StartupVersionWarning");
							LogTrace.WriteImportantInfo("CommandLine: Turning ON ExpertConfiguration StartupLocationWarning");
							ExpertConfiguration.Options.StartupWarning = false;
							ExpertConfiguration.Options.StartupAdminWarning = true;
							ExpertConfiguration.Options.StartupVersionWarning = true;
							ExpertConfiguration.Options.StartupLocationWarning = true;
							SaveConfigurationFile();
							Environment.Exit(0);
							break;

						case "setnoadminprompt":
							LogTrace.WriteImportantInfo("CommandLine: Turning OFF ExpertConfiguration StartupAdminWarning");
							ExpertConfiguration.Options.StartupAdminWarning = false;
							SaveConfigurationFile();
							Environment.Exit(0);
							break;

						case "setnoversionprompt":
							LogTrace.WriteImportantInfo("CommandLine: Turning OFF ExpertConfiguration StartupVersionWarning");
							ExpertConfiguration.Options.StartupVersionWarning = false;
							SaveConfigurationFile();
							Environment.Exit(0);
							break;

						case "setnolocationprompt":
							LogTrace.WriteImportantInfo("CommandLine: Turning OFF ExpertConfiguration StartupLocationWarning");
							ExpertConfiguration.Options.StartupLocationWarning = false;
							SaveConfigurationFile();
							Environment.Exit(0);
							break;

						case "setversionnumber":
							// With no value, or more than one, nothing is set and processing
							// simply goes on to the next command.
							if (argumentValues[cmd].Count == 1)
							{
								LogTrace.WriteImportantInfo("CommandLine: Setting ExpertConfiguration VersionNumber to " + argumentValues[cmd][0]);
								ExpertConfiguration.Options.VersionNumber = argumentValues[cmd][0];
								SaveConfigurationFile();
								Environment.Exit(0);
							}
							break;

						case "startminimized":
							this.bStartMinimized = true;
							break;

						case "disablesystemtray":
						case "nosystemtray":
							this.BRunSystemTray = false;
							break;
						#endregion

						#region SaveFile Commands
						case "customsubscribe":
							// The flag is set even when the path count is wrong; in that case only
							// the error and help page follow.
							this.bCustomSubscribeFromArguments = true;
							if (argumentValues[cmd].Count == 1)
							{
								this.bLoadingFromFile = true;
								this.sSaveFilePath = argumentValues[cmd][0];
							}
							else
							{
								LogTrace.WriteError("There was an input error to load a savefile path. There should be one file path, there is " + argumentValues[cmd].Count.ToString());
								sError = sError + "<li>The SaveFile argument can only have 1 file name, but OPC Expert detected " + argumentValues[cmd].Count.ToString() + " names.</li>";
								bShowHelp = true;
							}
							break;
						case "savefile":
							// Exactly one path is accepted. The path is not checked here; it is
							// stored for the form to open later.
							if (argumentValues[cmd].Count == 1)
							{
								this.bLoadingFromFile = true;
								this.sSaveFilePath = argumentValues[cmd][0];
							}
							else
							{
								LogTrace.WriteError("There was an input error to load a savefile path. There should be one file path, there is " + argumentValues[cmd].Count.ToString());
								sError = sError + "<li>The SaveFile argument can only have 1 file name, but OPC Expert detected " + argumentValues[cmd].Count.ToString() + " names.</li>";
								bShowHelp = true;
							}
							break;

						case "newfile":
							this.bForceNewfile = true;
							break;

						case "service":
							LogTrace.WriteInfo("Service has started up");
							RunningasService = true;
							EnableGUIServiceOptions = true;
							// The save-file value is optional. A path that does not exist is
							// ignored without an error, and the service still starts with no file.
							string SaveFilePath = argumentValues[cmd].FirstOrDefault();
							if (SaveFilePath != null && File.Exists(SaveFilePath))
							{
								this.bLoadingFromFile = true;
								this.sSaveFilePath = SaveFilePath;
							}
							break;

						case "guiservice":
							LogTrace.WriteInfo("Service options are avalible");
							EnableGUIServiceOptions = true;
							break;

						case "hosts":
							int i = 0;
							while (i < argumentValues[cmd].Count)
							{
								computers.Add(argumentValues[cmd][i]);
								i++;
							}
							// The check is on the shared list, so an empty -hosts still passes if
							// -hostfile already added names before it.
							if (computers.Count() == 0)
							{
								LogTrace.WriteError("There should be at least one computer input.");
								sError += "<li>You must specify at least 1 computer name to create a Snapshot.</li>";
								bShowHelp = true;
							}
							break;

						case "hostfile":
							if (argumentValues[cmd].Count == 1)
							{
								try
								{
									// Every line of the file becomes one computer name, blank
									// lines included. A read failure is reported with the same
									// message as an empty file.
									string[] arrLine = System.IO.File.ReadAllLines(argumentValues[cmd][0]);
									foreach (string s in arrLine) computers.Add(s);

									if (computers.Count() < 1)
									{
										LogTrace.WriteError("There should be at least one computer input.");
										sError += "<li>You must specify at least 1 computer name to create a Snapshot.</li>";
										bShowHelp = true;
									}
								} catch (System.Exception exc)
								{
									LogTrace.WriteError("There should be at least one computer input. Exception: " + exc.Message);
									sError += "<li>You must specify at least 1 computer name to create a Snapshot.</li>";
									bShowHelp = true;
								}
							}
							else
							{
								LogTrace.WriteError("There was an input error to load a HostFile path. There should be one file path, there is " + argumentValues[cmd].Count().ToString());
								sError = sError + "<li>The HostFile argument can only have 1 file name, but OPC Expert detected " + argumentValues[cmd].Count().ToString() + " names.</li>";
								bShowHelp = true;
							}
							break;

						case "comparexml":
							if (argumentValues[cmd].Count == 1)
							{
								// This only records the path. The comparison happens only if
								// computers were also given (-hosts or -hostfile).
								comparexml = true; comparepath = argumentValues[cmd][0];
							}
							else
							{
								LogTrace.WriteError("There was an input error to load a CompareXML path. There should be one file path, there is " + argumentValues[cmd].Count().ToString());
								sError = sError + "<li>The CompareXML argument can only have 1 file name, but OPC Expert detected " + argumentValues[cmd].Count().ToString() + " names.</li>";
								bShowHelp = true;
							}
							break;

						case "exporthtml":
							exporthtml = true;
							break;

						case "baseline":
							baseline = true;
							break;
						#endregion

						#region Help
						case "?":
						case "help":
							bShowHelp = true;
							break;
						#endregion

						#region Command Line Options
						case "embedding":
							// Started by COM as an out-of-process server. A class factory built
							// from the same arguments is registered for the fixed CLSID below, as
							// a local server that many clients can share.
							RunningAsCOMServer = true;
							Console.WriteLine("Registering class object to COM...");
							var guid = new Guid("AAAAAAAA-BBBB-CCCC-DDDD-141126000000");
							// The registration cookie is stored in the _cookie field; the returned
							// HRESULT is kept in hr.
							uint hr = CommonInterfaces.Utilities.ComAPI.CoRegisterClassObject(
								ref guid,
								new MyClassFactory(args),
								(uint)CommonInterfaces.Utilities.ComAPI.CLSCTX.CLSCTX_LOCAL_SERVER,
								(uint)CommonInterfaces.Utilities.ComAPI.REGCLS.REGCLS_MULTIPLEUSE,
								out _cookie);
							break;
						#endregion

						#region OPCEnum Commands
						case "fixmimics": // Fixes Mimic Servers
							FixAllKnownServers(null, null);
							ShutdownThread();
							break;
						case "installmimic":
							ShutdownThread();
							break;
						case "uninstallmimic":
							// Marks the process as running from the command line for code that
							// reads this environment variable.
							Environment.SetEnvironmentVariable("RunningInCommandLine", true.ToString());
							if (argumentValues[cmd].Count == 1)
							{
								// One-value form: the value is matched exactly against the
								// Description of each DA server found on the local machine.
								string UninstallMimicServerDescription = argumentValues[cmd][0];
								ServerInfo UninstallMimicServerInfo = new ServerInfo();
								EComputer ec_uninstall = new EComputer(null, Environment.MachineName);
								ec_uninstall.BrowseSpecific(EComputer.BrowseType.DA);
								foreach (var item in ec_uninstall.Servers)
								{
									if (item.Description == UninstallMimicServerDescription)
									{
										UninstallMimicServerInfo = item.GetServerCOMInfo();
										// The execute location is the host part of the UA server
										// URL saved in that server's install settings.
										string executeLocationUninstall = new Uri(item.InstallSettings[ServerInstallationKeys.UAServerUrl]).Host;
										bool uninstalled = UninstallMimicServer(true, executeLocationUninstall, UninstallMimicServerInfo, UninstallMimicServerInfo.InstallType);
										if (uninstalled)
										{
											// After a successful uninstall of a non-DCOM install,
											// the OpcEnum Windows service is stopped if it is
											// running. Any failure there is ignored.
											if (item.InstallType != ServerConnectionType.Dcom)
											{
												try
												{
													var serviceController = new System.ServiceProcess.ServiceController("OpcEnum");
													if (serviceController != null && serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running)
													{
														serviceController?.Stop();
													}
												}
												catch (Exception)
												{
												}
											}
										}
										ShutdownThread();
										// Leaves only the foreach after the first match. If no
										// description matches, nothing is uninstalled and
										// ShutdownThread is not called.
										break;
									}
								}
							}
							else if (argumentValues[cmd].Count == 5)
							{
								// Five-value form, in order: host, server GUID, ProgID,
								// description, and connection type. The type must match a
								// ServerConnectionType member name exactly, or Enum.Parse throws
								// into the outer catch.
								string executeLocation = argumentValues[cmd][0];
								string ServerGuid = argumentValues[cmd][1];
								Guid guidUnInstall = new Guid(ServerGuid);

								string UninstallMimicServerProgID = argumentValues[cmd][2];
								string UninstallMimicServerDescription = argumentValues[cmd][3];
								string UninstallConnectionType = argumentValues[cmd][4];

								ServerConnectionType UninstallType = (ServerConnectionType)Enum.Parse(typeof(ServerConnectionType), UninstallConnectionType);


								ServerInfo UninstallMimicServerInfo = new ServerInfo();
								UninstallMimicServerInfo.GUID = guidUnInstall.ToString();

								// The server passed to the uninstall is looked up among the local
								// known OPC servers by GUID, compared as the GUID's string form.
								List<ServerInfo> servers = LoadKnownOPCServers(Environment.MachineName, true);
								var currentServer = servers.FirstOrDefault(s => s.GUID == guidUnInstall.ToString());
								if (String.IsNullOrEmpty(currentServer.GUID))
								{
									UninstallMimicServerInfo.ProgID = "";
									UninstallMimicServerInfo.Type = ServerType.DA;
									UninstallMimicServerInfo.Vendor = "";
								}
								bool uninstalled = UninstallMimicServer(true, executeLocation, currentServer, UninstallType);
								ShutdownThread();
							}
							else
							{
								LogTrace.WriteError("Could not recognize the command: \"" + processedCommand + "\"");
								sError = sError + "<li>Arguments for the mimic installation were not specified correctly.</li>";
								sError = sError + "<li>Arguments should be in the form of: host guid url/progid serverdescription Installtype(MimicDirectUAServer)</li>";
								bShowHelp = true;
							}
							break;
						#endregion

						#region Plugin Installation
						case "installplugin":
							// The flag is cleared again at the end of this case only for a
							// non-service install, which continues into the UI.
							Environment.SetEnvironmentVariable("RunningInCommandLine", true.ToString());
							int argsCount = argumentValues[cmd].Count;
							string servicename = null;
							string serviceurl = null;
							string dlllocation = null;
							string installasservice = Boolean.TrueString;
							string installdaserver = Boolean.FalseString;
							string daserverprogid = null;
							string showconfigure = Boolean.FalseString;
							bool hitkeypairs = false;
							bool useQuickInstall = false;

							string service_username = null;
							string service_password = null;

							foreach (string keypair in argumentValues[cmd])
							{
								// Splits at the first '=' only, so a value may itself contain '='.
								// A word with no '=' yields the whole word as both key and value;
								// it is ignored unless it happens to equal one of the keys.
								string[] split = keypair.Split(new string[] { "=" }, 2, StringSplitOptions.None);
								// Keys are matched case-insensitively; values are kept exactly as
								// given.
								string key = split.FirstOrDefault().ToLower();
								string value = split.LastOrDefault();
								switch (key)
								{
									case "servicename":
									case "name":
										hitkeypairs = true;
										servicename = value; break;
									case "url":
										hitkeypairs = true;
										serviceurl = value; break;
									case "dll":
										hitkeypairs = true;
										dlllocation = value; break;
									case "installasservice":
									case "runasservice":
									case "service":
										hitkeypairs = true;
										installasservice = value; break;
									case "installdaserver":
									case "da":
										hitkeypairs = true;
										installdaserver = value; break;
									case "progid":
										hitkeypairs = true;
										daserverprogid = value; break;
									case "showconfigure":
										hitkeypairs = true;
										showconfigure = value; break;
									case "username":
									case "user":
										hitkeypairs = true;
										service_username = value; break;
									case "password":
									case "pass":
										hitkeypairs = true;
										service_password = value; break;
									default:
										break;
								}
							}

							// When no name key was given, a first value that is not a key=value
							// pair is looked up as a known server. Its ServiceName is used only if
							// both parts of the lookup result are non-null.
							if (String.IsNullOrEmpty(servicename))
							{
								string svrName = argumentValues[cmd][0];
								if (!svrName.Contains("="))
								{
									// if the key position is not set
									// and the first position isn't a key pair = true
									// then continue to find first servicename for specified;
									var serverFound = GetServerOptionsSpecific(svrName, false);
									if (serverFound.Item1 != null && serverFound.Item2 != null)
									{
										// found then set
										servicename = serverFound.Item1.ServiceName;
									}
								}
							}

							if (hitkeypairs)
							{
								// Don't need to test this as it is correct...
							}
							else
							{
								// Positional form, used only when no key was recognised. One value
								// means quick install under that name, as a service, without a DA
								// server. Three values give name, service flag and DA flag, and
								// five add user and password. Two values end ProcessArguments at
								// once, with no help page and no snapshot.
								if (argsCount < 6)
								{
									if (argsCount == 1)
									{
										useQuickInstall = true;
										servicename = argumentValues[cmd][0];
										installasservice = bool.TrueString;
										installdaserver = bool.FalseString;
									}
									else if (argsCount >= 3)
									{
										useQuickInstall = true;
										servicename = argumentValues[cmd][0];
										installasservice = argumentValues[cmd][1];
										installdaserver = argumentValues[cmd][2];
										if (argsCount > 3)
										{
											service_username = argumentValues[cmd][3];
											service_password = argumentValues[cmd][4];
										}
									}
									else
									{
										// command missing...
										return;
									}
								}
								else
								{
									// The long positional form reads indices 0–6, so it needs
									// seven values. Nine values add user and password.
									servicename = argumentValues[cmd][0];
									serviceurl = argumentValues[cmd][1];
									dlllocation = argumentValues[cmd][2];
									installasservice = argumentValues[cmd][3];
									installdaserver = argumentValues[cmd][4];
									daserverprogid = argumentValues[cmd][5];
									showconfigure = argumentValues[cmd][6];

									if (argsCount >= 8)
									{
										service_username = argumentValues[cmd][7];
										service_password = argumentValues[cmd][8];
									}
								}
							}

							bool InstallAsService;
							// A flag that does not parse as a Boolean (for example "yes") ends
							// ProcessArguments silently, skipping all later commands.
							if (!Boolean.TryParse(installasservice, out InstallAsService)) return;

							bool UseAsDAServerViewer;
							if (!Boolean.TryParse(installdaserver, out UseAsDAServerViewer)) return;

							// The quick form only updates an already known server. The long form
							// can also create a new plugin server through InstallPluginOLD.
							if (useQuickInstall)
							{
								InstallPlugin(servicename, InstallAsService, UseAsDAServerViewer, service_username, service_password);
							}
							else
							{
								bool showEditOptions;
								if (!Boolean.TryParse(showconfigure, out showEditOptions)) return;
								InstallPlugin(servicename, serviceurl, dlllocation, InstallAsService, UseAsDAServerViewer, showEditOptions, daserverprogid, service_username, service_password);
							}

							// Plugin URLs ending in this suffix also switch the display to
							// description-first and turn off the startup location warning. These
							// options are saved to the configuration file.
							if (!String.IsNullOrEmpty(serviceurl) && serviceurl.ToLower().EndsWith("examplelabs"))
							{
								BShowDescriptionFirst = true;
								ExpertConfiguration.Options.UseGuiFriendlyName = true;
								ExpertConfiguration.Options.StartupLocationWarning = false;
								SaveConfigurationFile();
							}
							// The process is shut down only after a service install. A non-service
							// install goes on into the UI, where message boxes show again.
							if (InstallAsService) ShutdownThread();
							else Environment.SetEnvironmentVariable("RunningInCommandLine", null);
							break;

						case "uninstallplugin":
							string uninstallplugin_servicename = null;

							// Only the "servicename" key is recognised here. Without it the first
							// value is used as the name, which is null when the command has no
							// values.
							foreach (string keypair in argumentValues[cmd])
							{
								string[] split = keypair.Split(new string[] { "=" }, 2, StringSplitOptions.None);
								string key = split.FirstOrDefault().ToLower();
								string value = split.LastOrDefault();
								switch (key)
								{
									case "servicename":
										uninstallplugin_servicename = value; break;
								}
							}
							if (String.IsNullOrEmpty(uninstallplugin_servicename))
							{
								uninstallplugin_servicename = argumentValues[cmd].FirstOrDefault();
							}

							UninstallPlugin(uninstallplugin_servicename);
							ShutdownThread();
							break;
						#endregion

						#region OPC Installation
						case "uninstallserver": // Uninstalls COM OPC Interfaces
							UninstallCOMServer();
							ShutdownThread();
							break;
						case "installrtdserver": // Install OPC Expert OPC RTD Server
							InstallRTDServer();
							ShutdownThread();
							break;
						case "uninstallrtdserver":
							UninstallRTDServer();
							ShutdownThread();
							break;
						case "expertalarm":
							// Shows the alarm window modally, then exits with code 1 once it
							// closes.
							ExpertAlarm ExpertAlarmForm;
							ExpertAlarmForm = new ExpertAlarm("Expert ALARM");
							ExpertAlarmForm.ShowDialog();
							Environment.Exit(1);
							break;
						#endregion

						#region OPC Installation
						case "installopc":
						case "enableopcfeatures":
						case "enableessentialopcfeatures":
							// Registers the OPC interfaces, then re-checks them on localhost,
							// where a failed check counts as false. The process exits with code 1
							// whatever the outcome.
							bool status = RegisterOPCInterfaces();
							EComputer ecOpcServer = new EComputer(null, "localhost");
							try
							{
								status = ecOpcServer.CheckOPCInterfaces();
							}
							catch (Exception)
							{
								status = false;
							}
							Environment.Exit(1);
							break;
						case "uninstallopc":
							// Checks and then unregisters the OPC interfaces on localhost. Any
							// exception is ignored, and the process exits with code 1 either way.
							EComputer ec = new EComputer(null, "localhost");
							try
							{
								bool currentStatus = ec.CheckOPCInterfaces();
								ec.UnRegisterOPCInterfaces();
							}
							catch (Exception)
							{

							}
							Environment.Exit(1);
							break;
						#endregion

						#region DescriptionFirst
						case "descriptionfirst":
						case "dfirst":
							// Applies to this run only; setdescriptionfirst below also saves
							// UseGuiFriendlyName and exits.
							this.BShowDescriptionFirst = true;
							break;
						case "setdescriptionfirst":
						case "setdfirst":
							this.BShowDescriptionFirst = true;
							ExpertConfiguration.Options.UseGuiFriendlyName = true;

							SaveConfigurationFile();
							Environment.Exit(0);
							break;
						#endregion

						#region Ending Uninstlal
						case "cleanup":
							if (args.Count() > 1)
							{
								// Reads args[1] directly rather than the command's values. The
								// folder that contains that path is deleted recursively, together
								// with all of its contents.
								string cleanup = System.IO.Path.GetDirectoryName(args[1].Trim(' '));
								System.Windows.Forms.MessageBox.Show(cmd, cleanup);
								System.Windows.Forms.MessageBox.Show(cmd, cleanup);
								if (System.IO.Directory.Exists(cleanup))
								{
									System.IO.Directory.Delete(cleanup, true);

									System.Windows.Forms.MessageBox.Show("completed");
								}
							}

							break;
						// Both spellings reach the same call. The first value is required, or the
						// lookup throws into the outer catch.
						case "deleteramainingfiles":
						case "deleteremainingfiles":
							DeleteRemainingSetupFiles(argumentValues[cmd][0]);
							break;
						#endregion

						case "debugloglevel":
							SetLoggingLevel(FilterChoices.Debug.ToString(), false);
							break;

						default:
							LogTrace.WriteError("Could not recognize the command: \"" + processedCommand + "\"");
							sError = sError + "<li>Could not recognize the command: \"" + processedCommand + "\"</li>";
							bShowHelp = true;
							break;
					} // ends the switch statement...
				}
				catch (Exception e)
				{
					// Any exception thrown by a command is reported as an unrecognised command.
					// Processing then continues with the next command.
					LogTrace.WriteError("There was an error with the input command. Exception: " + e.Message.ToString());
					LogTrace.WriteError("Could not reconginze the command: \"" + processedCommand + "\"");
					sError = sError + "<li>Could not recogninze the command: \"" + processedCommand + "\"</li>";
					bShowHelp = true;
				}
			}

			// Reached for -help or after any error. With no errors (plain -help) the error HTML
			// stays empty, so only the help content appears. The process always exits with code 1
			// after the dialog closes.
			if (bShowHelp)
			{
				string finalHTML = "";
				if (sError != "")
				{
					finalHTML = "<p>OPC Expert could not properly execute given the following command line arguments:<br />";
					finalHTML = finalHTML + String.Join(" ", args);
					finalHTML = finalHTML + "</p>";
					finalHTML = finalHTML + "<p>OPC Expert did not understand the following arguments:</p>";
					finalHTML = finalHTML + "<ul>";
					finalHTML = finalHTML + sError;
					finalHTML = finalHTML + "</ul>";
				}
				HTMLForm help = new HTMLForm();
				help.sErrors = finalHTML;
				help.ShowDialog();
				Environment.Exit(1);
			}

			// Runs only when no command ended the process. Computers from -hosts and -hostfile,
			// together with the -exporthtml, -comparexml and -baseline settings, go to one modal
			// snapshot dialog.
			if (computers.Count() > 0)
			{
				DisplaySnapShot ds = new DisplaySnapShot(computers, exporthtml, comparexml, comparepath, true, baseline);
				ds.ShowDialog();
			}
			LogTrace.WriteMethodLog(false, "Load arguments: ");
		}

		/// <summary>
		/// Quick install for a server that is already known by name. If the name is not found, only
		/// an error is logged, with no fallback.
		/// </summary>
		private void InstallPlugin(string servicename, bool installasservice, bool installdaserver, string username = "", string password = "")
		{
			if (TryGetServerOptionsSpecific(servicename, out Dictionary<UAServerManager, UAServerCreator> servers, false))
			{
				foreach (var srv in servers)
				{
					// Each entry's creator is marked as changed and not installed, so the install
					// step below treats it as needing installation. User and password are applied
					// only when both are non-empty.
					srv.Value.ConfigurationChanged = true;
					srv.Value.Installed = false;
					srv.Value.RunAsService = installasservice;
					srv.Value.AutoStart = true;
					if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
					{
						srv.Value.SetUserAccount(username, password);
					}
				}

				// The DA server flag is applied only to the last entry in the dictionary's
				// enumeration order.
				var firstServer = servers.LastOrDefault();
				firstServer.Value.ComServerInstall = installdaserver;

				// The changes are handed to OptionsInstallServers as an "UpdateServers"
				// property-change event with a null sender, with the same dictionary also set as
				// InstallServers.
				var e = new ExpertModals.ServersSetupDialog.SetupPropertyChangedEventArgs("UpdateServers", servers, true) { InstallServers = servers };
				OptionsInstallServers(null, e);
			}
			else
			{
				LogTrace.WriteError("Could not find service \"" + servicename + "\"");
			}
		}

		/// <summary>
		/// Updates a known server like the quick overload, and also applies URL, plugin DLL and DA
		/// ProgID overrides. If the server is not found, it creates a new one through
		/// InstallPluginOLD.
		/// </summary>
		private void InstallPlugin(string servicename, string serviceurl, string dlllocation, bool installasservice, bool installdaserver, bool showconfigure, string daserverprogid = "", string username = "", string password = "")
		{
			if (TryGetServerOptionsSpecific(servicename, out Dictionary<UAServerManager, UAServerCreator> servers, false))
			{
				foreach (var srv in servers)
				{
					srv.Value.ConfigurationChanged = true;
					srv.Value.Installed = false;
					srv.Value.RunAsService = installasservice;
					srv.Value.AutoStart = true;
					if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
					{
						srv.Value.SetUserAccount(username, password);
					}
				}

				var firstServer = servers.LastOrDefault();
				firstServer.Value.ComServerInstall = installdaserver;

				if (!String.IsNullOrEmpty(serviceurl))
				{
					// UriBuilder also accepts a value with no scheme, such as a bare host name.
					firstServer.Value.ServerURL = new UriBuilder(serviceurl).Uri;
				}

				if (!String.IsNullOrEmpty(dlllocation))
				{

					// A relative DLL path is resolved against the executable's folder. For
					// example, "plugins\x.dll" gives Plugindllname "x.dll" and ServiceDirectory
					// "<exe folder>\plugins".
					if (!Path.IsPathRooted(dlllocation))
					{
						string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
						firstServer.Value.Plugindllname = Path.GetFileName(dlllocation);
						firstServer.Value.ServiceDirectory = Path.Combine(exeDir, Path.GetDirectoryName(dlllocation));
					}
					else
					{
						firstServer.Value.Plugindllname = Path.GetFileName(dlllocation);
						firstServer.Value.ServiceDirectory = Path.GetDirectoryName(dlllocation);
					}
				}

				if (installdaserver && !String.IsNullOrEmpty(daserverprogid))
				{
					// The ProgID is changed on a ServerInfo taken from ComServerInfo and then
					// written back through SetComServerInfo. It is applied only when the DA flag
					// is set and a ProgID was given.
					ServerInfo info = firstServer.Value.ComServerInfo;
					info.ProgID = daserverprogid;
					firstServer.Value.SetComServerInfo(info);
				}

				var e = new ExpertModals.ServersSetupDialog.SetupPropertyChangedEventArgs("UpdateServers", servers, true) { InstallServers = servers };
				OptionsInstallServers(null, e);
			}
			else
			{
				InstallPluginOLD(servicename, serviceurl, dlllocation, installasservice, installdaserver, showconfigure, daserverprogid, username, password);
			}
		}

		/// <summary>
		/// Builds a new Custom-type UA server from scratch, installs it, and then saves, registers
		/// and starts it.
		/// </summary>
		private void InstallPluginOLD(string servicename, string serviceurl, string dlllocation, bool installasservice, bool installdaserver, bool showconfigure, string daserverprogid = "", string service_username = "", string service_password = "")
		{
			string directory = Path.GetDirectoryName(dlllocation);
			string file = Path.GetFileName(dlllocation);

			UAServerCreator serverCreator = new UAServerCreator(servicename, serviceurl, directory, UAServerCreator.ServerType.Custom, installasservice, file); // plugin only sets the type as custom.
			serverCreator.RunAsService = installasservice; // set whether running as service or not
			serverCreator.AutoStart = true; // tell the service to automatically start the server when the service starts

			if (!String.IsNullOrEmpty(service_username) && !String.IsNullOrEmpty(service_password))
			{
				serverCreator.SetUserAccount(service_username, service_password);
			}
			// DLL extraction and argument setup run before Install, so the install sees the final
			// files and command arguments. The Windows service is created only for a service
			// install.
			CheckForPluginDllExtraction(serverCreator);
			AddArguments(serverCreator, file);
			serverCreator.Install();
			if (installasservice)
				serverCreator.InstallService();

			if (installdaserver && !String.IsNullOrEmpty(daserverprogid))
			{

				List<ServerInfo> servers = LoadKnownOPCServers(Environment.MachineName, true);
				// If no ProgID matches, info is default, and the mimic install receives that value.
				ServerInfo info = servers.FirstOrDefault(s => s.ProgID.ToLower() == daserverprogid.ToLower());
				InstallMimicServer("localhost", info, ServerConnectionType.MimicDA, "", "", serverCreator.ServerURL.ToString());
			}
			// The manager wraps the creator. It is saved, added to the XML cache and written to
			// the configuration file before the server is started.
			UAServerManager server = new UAServerManager(serverCreator);
			SaveUAServer(serverCreator, server);
			AddServerToXMLCache(server.Server);
			SaveConfigurationFile();

			// A failure to start the server is ignored; the server stays saved and installed.
			try
			{
				StartUAServer(server);
			}
			catch (Exception)
			{
			}
		}
	}
}
