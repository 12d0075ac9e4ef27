using System;
using System.Configuration;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;
namespace CalreLor.BridgeMasterControlPanel
{
    /// <summary>
    /// Configuration Data Object
    /// Class that stores the Configuration Data read from the registry or other configuration file
    /// ReadSettings() sets the dataValid flag upon intitialization
    /// </summary>
    public class ConfigData
    {
        private bool dataValid;

        /// <summary>
        /// this property stores the number of services in the list of services stored.
        /// </summary>
        public int ServiceCount;
        
        /// <summary>
        /// This is a list of the names of the services that we need to manage. 
        /// </summary>
        public string[] ServiceName;

        /// <summary>
        /// This is a list of delays that needs to be waited after a particular service has been stopped. 
        /// This property contains the number of milliseconds to wait after stopping a service. 
        /// </summary>
        public int[] Delay;

        /// <summary>
        /// This a list of boolean indicates if the particular service is available or not. 
        /// </summary>
        public bool[] AvailableService;


        /// <summary>
        /// The interval to update the display. 
        /// </summary>
        public int UpdateRate;

        /// <summary>
        /// The delay to wait, once all services have been stopped. typically this is one second or 1000 ms. 
        /// </summary>
        public int DelayAfterAllStopped;

        /// <summary>
        /// The full path to the database file. 
        /// </summary>
        public string DatabasePath;

        /// <summary>
        /// Property stores the location of the executuables. 
        /// </summary>
        public string ExecutablePath;

        /// <summary>
        /// The configurator application for the driver.
        /// </summary>
        public string ConfigApp;

        /// <summary>
        /// The path to the destination directory for the log file. This should be obtaine from the registry. 
        /// if we cannot load the value from the registry, it should be set to the defauld folder. If we cannot 
        /// create the folder, then this should be set to the current folder. 
        /// </summary>
        public string DestinationPath;

        public static string ProductReleaseNumber = "";

        /// <summary>
        /// The maximum number of services that can be configured. 
        /// </summary>
        private const int MaxServices = 10;

        private const int MaxExecutables = 2;

        /// <summary>
        /// The number of available executables. Should range from zero to 2
        /// </summary>
        public int ExeCount;

        /// <summary>
        /// This is the list of failover / failsafe applications.
        /// </summary>
        public string[] ExeName;

        /// <summary>
        /// This is the path where these exes are located. 
        /// </summary>
        public string[] ExePath;
        

        /// <summary>
        /// this is the delay associated wtih starting these executables
        /// </summary>
        public int[] ExeDelay;

        /// <summary>
        /// this is the availability of an executable. If zero, we disregard the executable. 
        /// </summary>
        public bool[] AvailableExe;

        /// <summary>
        /// Constructor object that initializes the class variables and invokes the readSettings to read the configuration data
        /// from the registry
        /// </summary>
        public ConfigData()
        {
            // these values specify how many services we can track. 
            ServiceName = new string[MaxServices];
            Delay = new int[MaxServices];
            AvailableService = new bool[MaxServices];

            // This will hold how many services are actually available
            ServiceCount = 0;

            ExeName = new string[MaxExecutables];
            ExePath = new string[MaxExecutables];
            ExeDelay = new int[MaxExecutables];
            AvailableExe = new bool[MaxExecutables];
            ExeCount = 0;
            ReadSettings();
        }

        /// <summary>
        /// This loads the data from the configuration file and the registry. 
        /// </summary>
        public void ReadSettings()
        {
            int idx = 0;
            int k = 0;
            ServiceCount = 0;
            bool paths_setup = false;

            try
            {
                ProductReleaseNumber = Convert.ToString(ConfigFileManager.ReadSetting("ProductReleaseNumber"));
            }
            catch
            {
                ProductReleaseNumber = "";
            }

            for (idx = 0; idx < MaxServices; idx++)
            {
                try
                {
                    k = idx + 1;
                    // Entries are packed. A name found under key ServiceN goes into the next free
                    // slot, ServiceName[ServiceCount], not slot N-1. So if Service1 and Service3
                    // exist but Service2 does not, the array holds Service1 and Service3 at
                    // indexes 0 and 1, and ServiceCount is 2. Index by position up to
                    // ServiceCount, never by key number.
                    ServiceName[ServiceCount] = Convert.ToString(ConfigFileManager.ReadSetting("Service" + k.ToString()));
                    if (ServiceName[ServiceCount] != null)
                    {
                        // If DelayN is missing, Convert.ToInt32 of null gives 0, so the service is
                        // kept with no wait. If DelayN is not a number, the exception skips the
                        // increment and the service is dropped, even though its name was already
                        // written into the slot.
                        Delay[ServiceCount] = Convert.ToInt32(ConfigFileManager.ReadSetting("Delay" + k.ToString()));
                        AvailableService[ServiceCount] = true;
                        ServiceCount++;
                    }
                    else
                    {
                        // This writes the slot the next found service will overwrite. Entries at
                        // or above ServiceCount can therefore hold a stale false or a leftover
                        // name from an earlier ReadSettings call, since ServiceCount is reset but
                        // the arrays are not cleared.
                        AvailableService[ServiceCount] = false;
                    }
                }
                catch
                {
                    AvailableService[ServiceCount] = false;
                }
            }
            idx = 0;
            k = 0;

            for (idx = 0; idx < MaxExecutables; idx++)
            {
                // read the exes locations
                // for this to work these need to be stored in the config file
                try
                {
                    k = idx + 1;
                    // ExeCount is not reset at the top of ReadSettings, unlike ServiceCount. A
                    // second call starts packing at the old count, and once it reaches
                    // MaxExecutables the index throws and every entry is marked unavailable by the
                    // catch.
                    ExeName[ExeCount] = Convert.ToString(ConfigFileManager.ReadSetting("Exe" + k.ToString()));
                    if (ExeName[ExeCount] != null)
                    {
                        try
                        {
                            // Attempts to load and override the Exepath with the registry information
                            // This is typically an empty string. So we will 
                            // load the Exepath from the ExeXX variable of the Service. 
                            String exe_path = Exe_Path;
                            if(exe_path.Length > 0) 
                            {
                                ExePath[ExeCount] = exe_path;
                            }
                            else
                            {
                                ExePath[ExeCount] = Convert.ToString(ConfigFileManager.ReadSetting("ExePath" + k.ToString()));
                            }
                        }
                        catch
                        {
                        }
                        // As with services, a missing ExeDelayN gives 0. A non-numeric one throws
                        // here, after the name and path were written, so the exe is not counted.
                        ExeDelay[ExeCount] = Convert.ToInt32(ConfigFileManager.ReadSetting("ExeDelay" + k.ToString()));
                        AvailableExe[ExeCount] = true;
                        ExeCount++;
                    }
                    else
                    {
                        AvailableExe[ExeCount] = false;
                    }
                }
                catch
                {
                    AvailableExe[ExeCount] = false;
                }
            }

            // updaterate would store the number of seconds between consecutive checks 
            // for each service. 
            try
            {
                // The fallback reuses MaxServices, which happens to be 10. Changing the service
                // limit would also change this default.
                UpdateRate = Convert.ToInt32(ConfigFileManager.ReadSetting("UpdateRate"));
            }
            catch
            {
                UpdateRate = MaxServices;
            }
            // if we did not set the updaterate, the set the default to 10 seconds. 
            if (UpdateRate <= 0) {
                UpdateRate = MaxServices;
            }


            // delay after all services have stopped, we should wait about a second
            // before we attempt to start them back up. 
            try
            {
                // Values of 0 or below, or a missing key, fall back to 1000 ms.
                DelayAfterAllStopped = Convert.ToInt32(ConfigFileManager.ReadSetting("DelayAfterAllStopped"));
            }
            catch
            {
                DelayAfterAllStopped = 1000;
            }
            if (DelayAfterAllStopped <= 0) {
                DelayAfterAllStopped = 1000;
            }

            // config app is where we will find our configuration executable to run. 
            try
            {
                ConfigApp = Convert.ToString(ConfigFileManager.ReadSetting("ConfigApp"));
            }
            catch
            {
                // This fallback applies only when reading throws. A missing key gives null from
                // Convert.ToString, not this name.
                ConfigApp = "BridgeMasterConfigurator.exe";
            }
            
            // get the path to the database. 
            try
            {
                // The order of sources is: registry DatabasePath, then the config file, then
                // ..\Config\ relative to the current working directory, then a folder dialog.
                // paths_setup marks that the registry must be rewritten with the chosen value.
                DatabasePath = this.Database_Path;
                if (!Directory.Exists(DatabasePath))
                {
                    paths_setup = true;
                    DatabasePath = Convert.ToString(ConfigFileManager.ReadSetting("DatabasePath"));
                }
            }
            catch
            {
                // This is a relative path, so whether it exists depends on the process's current
                // directory, not on the executable's location.
                DatabasePath = "..\\Config\\";
                paths_setup = true;
            }
        
            if(!Directory.Exists(DatabasePath)) {
                DatabasePath = "..\\Config\\";
                paths_setup = true;
            }
            if (!Directory.Exists(DatabasePath))
            {
                FolderBrowserDialog f = new FolderBrowserDialog();
                f.Description = "Please select the folder where BridgeMaster Configuration Files exist";
                f.SelectedPath = @"C:\Program Files\CalreLor\BridgeMaster\Config";
                
                // If the dialog is cancelled, DatabasePath stays a folder that does not exist.
                // With paths_setup already true, that value is still written to the registry
                // below.
                if (f.ShowDialog() == DialogResult.OK)
                {
                    DatabasePath = f.SelectedPath;
                    if (DatabasePath.Length > 0) {
                        // A trailing backslash is required because callers are expected to append
                        // file names directly to this path.
                        if (!DatabasePath[DatabasePath.Length - 1].Equals('\\'))
                        {
                            DatabasePath = DatabasePath + "\\";
                        }
                    }
                    ConfigFileManager.WriteSetting("DatabasePath", DatabasePath);
                    paths_setup = true;
                }
            }
            else
            {
                if (DatabasePath.Length > 0)
                {
                    if (!DatabasePath[DatabasePath.Length- 1].Equals('\\'))
                    {
                        DatabasePath = DatabasePath + "\\";
                        // The config file is rewritten only when a backslash had to be added. A
                        // folder that already ends in one is not copied into the config file.
                        ConfigFileManager.WriteSetting("DatabasePath", DatabasePath);
                        paths_setup = true;
                    }
                }
            }

            if (paths_setup)
            {
                this.Database_Path = DatabasePath;
            }

            // Get the Path to the executables. 
            try
            {
                // This uses the same registry value, ExePath, that overrides per-exe paths above.
                // paths_setup carries over from the database step, so a database fix-up also
                // rewrites ExePath in the registry.
                ExecutablePath = this.Exe_Path;
                if (!Directory.Exists(ExecutablePath))
                {
                    paths_setup = true;
                    ExecutablePath = Convert.ToString(ConfigFileManager.ReadSetting("ExecutablePath"));
                }
            }
            catch
            {
                // Unlike the database fallback, this path is not re-checked against a relative
                // default. A missing folder goes straight to the dialog.
                ExecutablePath = @"C:\Program Files\CalreLor\BridgeMaster\";
                paths_setup = true;
            }

            if (!Directory.Exists(ExecutablePath))
            {
                FolderBrowserDialog f = new FolderBrowserDialog();
                f.Description = "Please select the folder where the BridgeMaster executables exist!";
                f.SelectedPath = @"C:\Program Files\CalreLor\BridgeMaster";
                // On cancel, ExecutablePath keeps a folder that does not exist, and it is still
                // written to the registry if paths_setup is true.
                if (f.ShowDialog() == DialogResult.OK)
                {
                    ExecutablePath = f.SelectedPath;
                    if (ExecutablePath.Length > 0) {
                        if (!ExecutablePath[ExecutablePath.Length - 1].Equals('\\'))
                        {
                            ExecutablePath = ExecutablePath + "\\";
                        }
                    }
                    ConfigFileManager.WriteSetting("ExecutablePath", ExecutablePath);
                }
            }
            else
            {
                if (ExecutablePath.Length > 0)
                {
                    if (!ExecutablePath[ExecutablePath.Length - 1].Equals('\\'))
                    {
                        ExecutablePath = ExecutablePath + "\\";
                        ConfigFileManager.WriteSetting("ExecutablePath", ExecutablePath);
                    }
                }

            }
            
            if (paths_setup)
            {
                this.Exe_Path = ExecutablePath;
            }
          
            // get the Destination Path now we will attempt to get the path from the Registry. 
            // we are testing for if the startuplogdirectory is set, we will set this to the 
            // logfile path, and unset this registry item. 
            try
            {
                // Registry ErrorLogDirectory takes priority. StartupLogDirectory is used only when
                // it is empty, and the deployment value is copied into ErrorLogDirectory so that
                // later runs find it there.
                String StartupLogDirectoryPath = "";
                DestinationPath = LogFilePath;
                DestinationPath = DestinationPath.Trim();
                StartupLogDirectoryPath = StartupLogDirectory;
                StartupLogDirectoryPath = StartupLogDirectoryPath.Trim();


                // make sure we always see the Main logfilepath if it's set. 
                if (DestinationPath == "")
                {
                    if (StartupLogDirectoryPath.Length > 0)
                    {
                        // transfer the logfile path over enabling us to see it. 
                        LogFilePath = StartupLogDirectoryPath;
                        DestinationPath = StartupLogDirectoryPath;
                    }


                    // This is reached even when both values were empty. CreateDirectory("") throws
                    // and the catch keeps DestinationPath empty, which the ApplicationBase
                    // fallback below then replaces.
                    if (!Directory.Exists(DestinationPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(DestinationPath);
                        }
                        catch
                        {
                            DestinationPath = "";
                        }
                    }
                }
                // The value is cleared whenever it was set, even if ErrorLogDirectory already
                // existed and the startup value went unused. It is consumed only once.
                if (StartupLogDirectoryPath.Length > 0)
                {
                    StartupLogDirectory = "";
                }

            }
            catch
            {
                try
                {
                    // object from the app setttings file. Loads the path to debug. 
                    DestinationPath = ConfigurationManager.AppSettings["LogFilePath"].ToString();
                }
                catch
                {
                }

                // if we could not get the path, then we need to create this folder. 
                // destination path is assumed if we could not get a valid path from the
                // application config settings manager. 
                if (!Directory.Exists(DestinationPath))
                {
                    try
                    {
                        Directory.CreateDirectory(DestinationPath);
                    }
                    catch
                    {
                        DestinationPath = "";
                    }
                }
            }
            DestinationPath = DestinationPath.Trim(); // cleanup. 
            if (DestinationPath == "")
            { // we attempt to set this as a fall back, in this case we are herding the logs
                // into the current directory. 
                DestinationPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Logs";
            }
            if (!Directory.Exists(DestinationPath))
            {
                try
                {
                    Directory.CreateDirectory(DestinationPath);
                }
                catch
                {
                    // If even the fallback folder cannot be created, DestinationPath ends as "".
                    // Users of it must handle an empty log folder.
                    DestinationPath = "";
                }
            }

            // Set unconditionally at the end of ReadSettings. Every read above swallows its own
            // exceptions and falls back to a default, so this flag never reports a failed setting,
            // a cancelled folder dialog or an empty DestinationPath.
            dataValid = true; // assume any evaluation of exceptions and configuration file are to be dealt with earlier. 
        }

        /// <summary>
        /// This property retrieves the database path stored in the DatabasePath value of the registry key 
        /// SOFTWARE>CALRELOR>BRIDGEMASTER.
        /// </summary>
        public string Database_Path
        {
            get
            {
                try
                {
                    // CreateSubKey opens the key, or creates it if it is absent, and asks for
                    // write access under HKLM. Without elevation this can throw, and the getter
                    // then returns "" as if no value were stored. The other registry properties
                    // behave the same way.
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"Software\CalreLor\BridgeMaster");
                    string pathName = Convert.ToString(regKey.GetValue("DatabasePath", ""));
                    regKey.Close();
                    return pathName;
                }
                catch
                {
                    return ("");
                }
            }
            // Write failures are silently ignored, so a failed write cannot be told apart from a
            // successful one. The same applies to all the setters below.
            set
            {
                try
                {
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"Software\CalreLor\BridgeMaster");
                    regKey.SetValue("DatabasePath", value);
                    regKey.Close();
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// This property retreives the boolean value stored in the registry key
        /// CALRELOR>BRIDGEMASTERSERVICE>OPTIONS.
        /// </summary>
        public bool RunAsService
        {

            get
            {
 
                try
                {
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalreLor\BridgeMasterService\Options\");
                    // The default 0 converts to false. A stored string value that is not "True" or
                    // "False" throws, which also yields false.
                    bool bObject = Convert.ToBoolean(regKey.GetValue("RunAsService", 0));
                    regKey.Close();
                    return bObject;
                }
                catch
                {
                    return (false);
                }
            }

        }

        /// <summary>
        /// This determines where the Executables resides. This is not the same path as 
        /// the Application Base, in fact one is the executable or installation path
        /// while this is a configuration folder path. 
        /// </summary>
        public string Exe_Path 
        {

            get
            {
                try
                {
                    // This is the same key as Database_Path, written in a different case. Registry
                    // paths are case-insensitive, so both refer to one key.
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalreLor\BridgeMaster");
                    string pathName = Convert.ToString(regKey.GetValue("ExePath", ""));
                    regKey.Close();
                    return pathName;
                }
                catch
                {
                    return ("");
                }
            }
            set
            {
                try
                {
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalreLor\BridgeMaster");
                    regKey.SetValue("ExePath", value);
                    regKey.Close();
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// This property retrieves the LogFile Path from the registry key 
        /// CALRELOR>BRIDGEMASTERSERVICE>OPTIONS. We can use this location
        /// for our destination path. 
        /// </summary>
        public string LogFilePath
        {
            get
            {

                try
                {
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalreLor\BridgeMasterService\Options");
                    string LogfilePath = Convert.ToString(regKey.GetValue("ErrorLogDirectory", ""));
                    regKey.Close();
                    return LogfilePath;
                }
                catch
                {
                    return ("");
                }
            }
            set
            {
                try
                {
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalreLor\BridgeMasterService\Options");
                    regKey.SetValue("ErrorLogDirectory", value);
                    regKey.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// This property retrieves the CurrentLogFile string value from the registry key
        /// CALRELOR>BRIDGEMASTERSERVICE>OPTIONS. This value would detail the current logfile
        /// that BridgeMaster is currently writing to. 
        /// </summary>
        public string CurrentLogFile
        {
            get
            {


                try
                {
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalreLor\BridgeMasterService\Options");
                    string LogfilePath = Convert.ToString(regKey.GetValue("CurrentLogFile", ""));
                    regKey.Close();
                    return LogfilePath;
                }
                catch
                {
                    return ("");
                }
            }
            set
            {
                try
                {
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalreLor\BridgeMasterService\Options");
                    regKey.SetValue("CurrentLogFile", value);
                    regKey.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Property returns either the contents of the RuntimeConfigFile Key in the registry
        /// or it sets this value. This was a string property that is would be a name of a file. 
        /// </summary>
        public string RuntimeConfigFile
        {
            get
            {

                try
                {
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalreLor\BridgeMasterService\Options");
                    string LogfilePath = Convert.ToString(regKey.GetValue("RuntimeConfigFile", ""));
                    regKey.Close();
                    return LogfilePath;
                }
                catch
                {
                    return ("");
                }
            }
            set
            {
                try
                {
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalreLor\BridgeMasterService\Options");
                    regKey.SetValue("RuntimeConfigFile", value);
                    regKey.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Property that gets or sets the StartupLogDirectory element from the 
        /// SOFTWARE\CalreLor\BridgeMasterService\Options registry element. 
        /// This element was added for easing deployment of the BridgeMaster software. 
        /// We remove the entry later. To insure this is called only once. 
        /// </summary>
        public string StartupLogDirectory
        {
            get
            {
                try
                {
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalreLor\BridgeMasterService\Options");
                    string LogfilePath = Convert.ToString(regKey.GetValue("StartupLogDirectory", ""));
                    regKey.Close();
                    return LogfilePath;
                }
                catch
                {
                    return ("");
                }
            }
            set
            {
                try
                {
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalreLor\BridgeMasterService\Options");
                    regKey.SetValue("StartupLogDirectory", value);
                    regKey.Close();
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Public method that returns whether the CONFIGDATA read correctly. 
        /// </summary>
        /// <returns>bool</returns>
        public bool IsDataValid()
        {
            return (dataValid);
        }

    }
}
