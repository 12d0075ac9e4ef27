namespace Expert_Service
{
		using ConfigurationClasses;
		using Debugging;
		using System;
		using System.Collections.Generic;
		using System.ComponentModel;
		using System.Configuration;
		using System.Diagnostics;
		using System.IO;
		using System.Linq;
		using System.Reflection;
		using System.ServiceProcess;
		using System.Threading;
		using System.Xml.Serialization;
	using System.Security.Principal;

		/// <summary>
		/// Windows service that starts the Expert process, polls for it to exit and restarts it
		/// after RestartTime seconds. It reloads its settings when its .config file is written.
		/// </summary>
		public class ExpertService : ServiceBase
		{
				#region Members

				/// <summary>
				/// Flag used for when to turn off the restart thread
				/// </summary>
				private bool bCheckProcess = false;

				/// <summary>
				/// Bool to signal the watchers we are shutting down, stops restarting
				/// </summary>
				private bool bStopping = false;

				/// <summary>
				/// Our instance of OPCExpert
				/// </summary>
				Process pExpert;

				/// <summary>
				/// Used for monitoring our configuration file
				/// </summary>
				System.IO.FileSystemWatcher FileWatcher;

				/// <summary>
				/// Configuration elements
				/// </summary>
				string sExpertPath = "";
				string sSaveFileLocation = "";
				int iRestartTime = 10;
				bool bRestartExpert = true;

				/// <summary>
				/// Our configuration settings class
				/// </summary>
				Configuration Config = null;
				ServiceConfiguration ServiceConfig = null;

				private System.ComponentModel.IContainer components = null;

				#endregion

				/// <summary>
				/// Used for the service installer
				/// </summary>
		public static string WorkingDirectory {
						get {
								// The path is run through UriBuilder and unescaped. If it has no
								// directory part, the path itself is returned.
								var executableLocation = Assembly.GetExecutingAssembly().Location;
								var uriBuilder = new UriBuilder(executableLocation);
								string directoryLocation = Uri.UnescapeDataString(uriBuilder.Path);

								if (Path.GetDirectoryName(directoryLocation) == null)
										return directoryLocation;
								else
										return Path.GetDirectoryName(directoryLocation);
						}
				}
		
		#region Properties
				/// <summary>
				/// Gets the location of the executable consisting of the logic to kick off and watch the Expert process
				/// </summary>
				private static string ExpertLocation {
						get {
								// CodeBase is a file URI, so it is unescaped before use. For a
								// path other than a root, the directory holding the entry
								// executable is returned.
								var codeBase = Assembly.GetEntryAssembly().CodeBase;
								var uriBuilder = new UriBuilder(codeBase);
								string codeBasePath = Uri.UnescapeDataString(uriBuilder.Path);

								if (Path.GetPathRoot(codeBasePath) == codeBasePath)
										return codeBasePath;
								else
										return Path.GetDirectoryName(codeBasePath);
						}
				}
				#endregion Properties

		#region "Initialization"
				/// <summary>
				/// Default constructor which calls the parameter constructor 
				/// with args as null
				/// </summary>
				public ExpertService() : this(null)
				{
						// FileInfo on that directory takes its parent, e.g. exe in C:\App\Bin
						// gives logs under C:\App\Log Files\OPC Expert Service.
						string directory = new FileInfo(ExpertLocation).Directory.FullName;
						directory = Path.Combine(directory, "Log Files\\OPC Expert Service");

						Debugging.LogTrace.Initialize(directory, "OPC Expert Service");
				}

				public ExpertService(string[] args)
				{
						// Runs through this(null) before LogTrace.Initialize in the parameterless
						// constructor.
						LogTrace.WriteInfo("Arguments");
						if (args != null) {
								foreach (string item in args) {
										LogTrace.WriteInfo(item);
								}
						}

						CanStop = true;
						CanShutdown = true;
						CanPauseAndContinue = true;
						InitializeComponent();
				}
				#endregion

				#region Service Overrides
				/// <summary>
				/// Configuration file was changed
				/// </summary>
				private void FileWatcher_Changed(object sender, FileSystemEventArgs e)
				{
						//we should stop listening for them here
						FileWatcher.EnableRaisingEvents = false;

						LogTrace.WriteInfo("Configuration File has changed.");
						LogTrace.WriteInfo("Reading in updated values...");
						// Only the save file, restart flag and restart time are applied here. A
						// changed ExpertPath takes effect only on the next OnStart.
						LoadConfigurationFile();

						//update our save file location
						if (sSaveFileLocation != ServiceConfig.SaveFile) {
								sSaveFileLocation = ServiceConfig.SaveFile;
						}

						if (bRestartExpert != ServiceConfig.RestartExpert) {
								bRestartExpert = ServiceConfig.RestartExpert;
								LogTrace.WriteInfo("The user has changed the restart of Opc Expert.  This value is now: " + bRestartExpert.ToString());
						}

						//update our new restart time
						if (iRestartTime != ServiceConfig.RestartTime) {
								iRestartTime = ServiceConfig.RestartTime;
								LogTrace.WriteInfo("The user has changed the restart time of Opc Expert.  This value is now: " + iRestartTime.ToString() + " seconds.");
						}

						LogTrace.WriteInfo("Done updating values");

						//start our file watcher back up
						FileWatcher.EnableRaisingEvents = true;
				}

				/// <summary>
				/// Loads in our service's configuration file
				/// </summary>
				private void LoadConfigurationFile()
				{
						//loads in the configuration file
						LogTrace.WriteInfo("Attempting to load configuration file...");
						LogTrace.WriteInfo("Loading from: " + Assembly.GetExecutingAssembly().Location);

						//get our configuration file
						try {
								// Opens the .config that belongs to the service executable. The
								// watcher below watches the same file.
								Config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
						}
						catch (Exception e) {
								LogTrace.WriteError("An error occurred opening the configuration file.");
								LogTrace.WriteError("Windows specifies the error as: " + Environment.NewLine + e.ToString());
								LogTrace.WriteError("The service will now stop");

								//cannot continue
								Stop();
								return;
						}

						//see if we have a file
						if (!Config.HasFile) { //is our file instantiated
								LogTrace.WriteError("No configuration file found");

								//no file, create it
								ServiceConfiguration configclass = new ServiceConfiguration();
								// The section is added before saving, so the new file holds the
								// default values.
								Config.Sections.Add("ServiceConfiguration", configclass);
								SaveConfigurationFile(false);

								ServiceConfig = Config.GetSection("ServiceConfiguration") as ServiceConfiguration;
						}
						else {
								//load our section
								LogTrace.WriteInfo("Configuration file was found.  Attempting to load the service section");

								try {
										// The "as" cast gives null if the section is of another
										// type.
										ServiceConfig = Config.GetSection("ServiceConfiguration") as ServiceConfiguration;
								}
								catch (Exception e) {
										LogTrace.WriteError("An error occurred trying to read in our custom section from the configuration file.");
										LogTrace.WriteError("Windows specifies the error as: " + Environment.NewLine + e.ToString());
										LogTrace.WriteError("The service will now stop");
										Stop();
								}
						}
				}

				/// <summary>
				/// Services start event.  First thing we do is load the arguments and 
				/// the configuration values.  If we get in here and we dont have a config file
				/// but we DO have an argument, then create our config file with the arguments
				/// then proceed as normal.
				/// </summary>
				protected override void OnStart(string[] args)
				{
						LogTrace.WriteInfo("Entering OnStart");

						FileWatcher = new System.IO.FileSystemWatcher();

						//load in our configuration file
						LogTrace.WriteInfo("Started OPC Expert service: " + System.DateTime.Now.ToString());
						LogTrace.WriteInfo("Running as: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToString());
						LoadConfigurationFile();
						if (ServiceConfig == null) {
								LogTrace.WriteError("The service configuration could not be loaded.  The service will now stop");
								Stop();
								return;
						}

						//check our arguments
						if (args != null && args.Length >= 3) {
								//use our custom constructor path
								LogTrace.WriteInfo("Onstart Called with these arguments: ");
								foreach (string s in args) {
										LogTrace.WriteInfo("   Argument: " + s);
								}

								//load in our app path to the service
								LogTrace.WriteInfo("   Expert Path" + args[0]);
								LogTrace.WriteInfo("   Savefile: " + args[1]);
								LogTrace.WriteInfo("   RestartTimeout: " + args[2]);

								sExpertPath = args[0];
								sSaveFileLocation = args[1];

								try {
										iRestartTime = Convert.ToInt16(args[2]);
								}
								catch {
										// A restart time that is not numeric is stored as -1 and
										// written to the configuration.
										iRestartTime = -1;
								}

								//save our new  config
								LogTrace.WriteInfo("Saving new arguments to configuration file...");
								ServiceConfig.ExpertPath = sExpertPath;
								ServiceConfig.SaveFile = sSaveFileLocation;
								ServiceConfig.RestartTime = iRestartTime;
								SaveConfigurationFile(false);
						}
						else {
								//go through and get values from our saved file
								LogTrace.WriteInfo("   No Arguments");
								LogTrace.WriteInfo("Loading these values from save file:");
								LogTrace.WriteInfo("Expert path: " + ServiceConfig.ExpertPath);
								LogTrace.WriteInfo("Expert save file: " + ServiceConfig.SaveFile);
								LogTrace.WriteInfo("Expert restart time: " + ServiceConfig.RestartTime.ToString());

								sExpertPath = ServiceConfig.ExpertPath;
								sSaveFileLocation = ServiceConfig.SaveFile;
								iRestartTime = ServiceConfig.RestartTime;
								bRestartExpert = ServiceConfig.RestartExpert;
						}

						//start expert
						try {
								string[] startArguments = null;

								// The save file is passed only if it exists. It is quoted so paths
								// with spaces stay one argument.
								if (File.Exists(sSaveFileLocation))
										startArguments = new string[] { "-service", "\"" + sSaveFileLocation + "\"" };
								else
										startArguments = new string[] { "-service" };

								LogTrace.WriteInfo("Set up argument list");
								LogTrace.WriteInfo("ArgList: " + string.Join(" ", startArguments));
								LogTrace.WriteInfo("18102201 - Attempting to start the Expert Process.");
								pExpert = new Process();
								if (sExpertPath.StartsWith("file:///")){
										sExpertPath = sExpertPath.Remove(0, 8);
										LogTrace.WriteInfo("New updated Expert path: " + sExpertPath);
								}
								pExpert.StartInfo = new ProcessStartInfo(sExpertPath, string.Join(" ", startArguments));
								pExpert.Start();

								LogTrace.WriteInfo("Started OPC Expert successfully");
						}
						catch (Exception e) {
								// Returning here means neither the watcher nor the watch thread is
								// set up.
								bCheckProcess = false;
								LogTrace.WriteError("Unable to start Opc Expert.  Error is: " + e.ToString());
								return;
						}

						//set up our file watcher
						FileWatcher = new System.IO.FileSystemWatcher();

						FileWatcher.Changed += new FileSystemEventHandler(FileWatcher_Changed);

						//look at our configuration file for changes
						FileWatcher.Path = Path.GetDirectoryName(Config.FilePath);
						FileWatcher.Filter = Path.GetFileName(Config.FilePath);
						// Only LastWrite changes raise Changed.
						FileWatcher.NotifyFilter = NotifyFilters.LastWrite;
						FileWatcher.EnableRaisingEvents = true; //start


						//watch expert if it exits
						try {
								pExpert.EnableRaisingEvents = true;
						}
						catch (Exception e) {
								LogTrace.WriteError("Error occurred Enabling the events " + e.ToString());
						}


						try {
								ParameterizedThreadStart ts = new ParameterizedThreadStart(ExpertWatch);
								Thread thr = new Thread(ts);
								// A background thread does not keep the service process alive once
								// the service ends.
								thr.IsBackground = true;
								thr.Start(pExpert);
						}
						catch (Exception ex) {
								LogTrace.WriteError("Error occurred setting up event for Expert exited " + ex.ToString());
						}

						LogTrace.WriteInfo("Leaving OnStart");
				}

				/// <summary>
				/// Thread to monitor if expert is shutting down.
				/// </summary>
				/// <param name="obj"></param>
				private void ExpertWatch(object obj)
				{
						LogTrace.WriteMethodLog(true, "Expert watch thread");

						while (true) {

								try {
										// Matches any process named "OPC Expert", not only the one
										// started here, and polls once per second.
										while(Process.GetProcessesByName("OPC Expert").Count() > 0)
										{
											Thread.Sleep(1000);
										}

										LogTrace.WriteError("Expert has exited");
										pExpert_Exited(null, null);
										if (!bRestartExpert)
												return;
								}
								catch (Exception ex) {
										LogTrace.WriteError("An exception occurred:" + ex.ToString());
										
										// After an exception the thread ends and Expert is no
										// longer watched.
										return;
								}

						}
				}

				/// <summary>
				/// 16032510 - Saves anyone configuration file for for this service
				/// </summary>
				private void SaveConfigurationFile(bool bNew)
				{
						// The watcher is turned off during the save so the service's own write
						// does not trigger a reload. bNew forces a full save.
						LogTrace.WriteInfo("Saving the configuration file...");

						//stop listening for it here
						if (FileWatcher != null)
								FileWatcher.EnableRaisingEvents = false;

						//save our config somewhere
						try {
								if (bNew)
										Config.Save(ConfigurationSaveMode.Minimal, true);
								else
										Config.Save();

								LogTrace.WriteInfo("configuration file saved successfully...");
						}
						catch (Exception e) {
								LogTrace.WriteError("An error occurred saving the configuration file.  The error was: " + e.ToString());
						}

						//start our file watcher back up
						if (FileWatcher != null)
								FileWatcher.EnableRaisingEvents = true;
				}

				/// <summary>
				/// OPCExpert closed this means we will shut down
				/// if the user chooses to.
				/// </summary>
				private void pExpert_Exited(object sender, EventArgs e)
				{
						LogTrace.WriteInfo("Detected a shutdown by Expert");
						if (bRestartExpert) {
								LogTrace.WriteInfo("Waiting " + iRestartTime.ToString() + " seconds before attempting restart...");

								// Converts seconds to milliseconds, e.g. 60 gives 60000. This
								// blocks the watch thread for the whole delay.
								Thread.Sleep(iRestartTime * 1000);

								//restart expert
								LogTrace.WriteInfo("Attempting to restart Expert...");

								try {
										// Reuses the same Process object, so the restart gets the
										// path and arguments set in OnStart.
										pExpert.Start();
								}
								catch (Exception ex) {
										LogTrace.WriteError("An error occurred trying to restart Opc Expert." + System.Environment.NewLine +
												"The error was:" + System.Environment.NewLine + ex.ToString());
								}
						}
						else {
								LogTrace.WriteInfo("This service is set to not restart Expert (Restart timeout is " + iRestartTime.ToString() + ")");
								LogTrace.WriteInfo("The service will now stop");

								// OnStop is called directly rather than Stop, so the service
								// controller gets no stop request from here.
								OnStop();
						}
				}

				/// <summary>
				/// Service is stopping.  If we dont have the WatchThread in limbo 
				/// shut it down before stopping
				/// </summary>
				protected override void OnStop()
				{
						LogTrace.WriteInfo("Received a shutdown notification");

						LogTrace.WriteInfo("The Expert service will now shutdown...");
				}


				protected override void OnCustomCommand(int command)
				{
						// No custom command codes are handled.
						base.OnCustomCommand(command);

						switch (command) {
								default:
										break;
						}
				}
			#endregion //Service overrides

				protected override void Dispose(bool disposing)
				{
						if (disposing && (components != null))
						{
								components.Dispose();
						}
						base.Dispose(disposing);
				}

				private void InitializeComponent()
				{
						//
						// ExpertService
						//
						this.ServiceName = "OPC Expert Service";

				}
		}


}
