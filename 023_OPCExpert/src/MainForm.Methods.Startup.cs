/*
 * Startup helpers for the main form. They check the installed .NET Framework and end the process
 * when the requirement is not met, and they build the window title from license flags, marshalling
 * onto the UI thread when needed. They choose the localized RTD function name from the culture in
 * the shared configuration, and they normalize and optionally install and save the datapool UA
 * server creator. They also route server-manager property changes to the message list view.
 * Licensing is loaded from the registry, with configuration values as fallback, and handed to the
 * static license manager after its events are wired.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CommonInterfaces;

using Resources;

using Expert_Server_Configuration;

using Microsoft.Win32;

namespace OPCExpert
{
    #region "MainForm"

    public partial class MainForm : Form
    {
        #region Thread Loops

        /// <summary>
        /// Backing store for bsuccessful; the wrapper property below reads and writes it with no
        /// extra logic.
        /// </summary>
        private bool _bsuccessful { get; set; }

        private bool bsuccessful
        {
            get
            {
                return _bsuccessful;
            }
            set
            {
                _bsuccessful = value;
            }
        }

        /// <summary>
        /// Returns true unconditionally; no condition is evaluated.
        /// </summary>
        public bool OPCExpertConversionCheck()
        {
            return true;
        }

        /// <summary>
        /// check if the necassery .NET framework is installed
        /// </summary>
        /// <returns>true if installed, otherwise the application exits</returns>
        static public bool NetFramework48Check()
        {
            // Passed by ref to CheckNetFrameworkVersion; its content is not read afterwards in
            // this method.
            string str = "";
            // On success the method returns true at once; otherwise a modal dialog is shown and
            // the process is terminated.
            if (Interfaces.CheckNetFrameworkVersion(ref str))
            {
                return true;
            }
            else
            {
                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(
                    "This version of OPC Expert requires Microsoft .NET Framework 4.8. Please install this version or use OPC Expert for Microsoft .NET Framework 3.5.");
                // Environment.Exit does not return, so control never reaches the final return from
                // the failure branch.
                System.Environment.Exit(0);
            }
                // Present only to satisfy the bool return type; the success path has already
                // returned.
                return true;
            }

        /// <summary>
        /// Helper to check the installed version of the .NET framework
        /// </summary>
        public static void Check35Or48()
        {
            //check to see if the .net framework is 3.5 or 4.0
            //get the current version of the framework

            int major = System.Environment.Version.Major;
            // A runtime major version of 2 takes the registry-scan path; any other major version
            // is delegated to NetFramework48Check instead.
            bool bfourzero = major == 2;
            if (bfourzero)
            {
                // check to see if the 3.5 framework is installed

                Debugging.LogTrace.WriteInfo("Checking the version of .Net installed on this PC...");

                // Opens the registry key for the .NET Framework entry.

                bool bhasthreefive = false;

                // Any exception during the scan is logged and swallowed, and execution continues
                // to the 3.5 check below with whatever value bhasthreefive had reached.
                try
                {
                    using (RegistryKey ndpNode =
                        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
                    {
                        Debugging.LogTrace.WriteInfo(
                            "Successfully opened \"SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\" Key");

                        // Only subkey names starting with "v" are treated as version entries; for
                        // example a subkey "v3.5" passes this test and also sets bhasthreefive,
                        // because it contains "3.5".
                        foreach (string versionKeyName in ndpNode.GetSubKeyNames())
                        {
                            if (versionKeyName.StartsWith("v"))
                            {
                                Debugging.LogTrace.WriteInfo("Found version: " + versionKeyName);

                                // Substring match, so any "v" entry whose name contains "3.5"
                                // anywhere counts as the required version.
                                if (versionKeyName.Contains("3.5"))
                                {
                                    Debugging.LogTrace.WriteInfo("Successfully parsed out 3.5 version name");
                                    bhasthreefive = true; //this is ok, found the 3.5 version needed to compile against
                                }

                                // Get the version information.
                                RegistryKey versionKey = ndpNode.OpenSubKey(versionKeyName);
                                // Version is cast to string while the other values use ToString; a
                                // missing value falls back to the empty-string default in every
                                // case.
                                string name = (string)versionKey.GetValue("Version", "");
                                string sp = versionKey.GetValue("SP", "").ToString();
                                string install = versionKey.GetValue("Install", "").ToString();
                                string install_path = versionKey.GetValue("InstallPath", "").ToString();
                                Debugging.LogTrace.WriteInfo("    -Full Version: " + name);
                                Debugging.LogTrace.WriteInfo("    -Installed: " + install);
                                Debugging.LogTrace.WriteInfo("    -Service pack installed: " + sp);
                                Debugging.LogTrace.WriteInfo("    -InstallPath: " + install_path);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The full exception text is written to the trace log before any dialog is
                    // shown.
                    Debugging.LogTrace.WriteError(
                        "An error occurred checking .NET framework versions:");
                    Debugging.LogTrace.WriteError("Error is: " + e.ToString());
                    // Only a SecurityException, such as a denied registry read, adds a dialog
                    // asking for administrator rights; other errors are only logged.
                    if (e is System.Security.SecurityException)
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(
                            "OPC Expert encountered an error checking the version of .Net installed on this PC.\nEnsure the logged on user is an administrator.");
                    }
                }


                // Reached after both a normal scan and a swallowed exception; without a 3.5 entry
                // the user is told and the process ends.
                if (!bhasthreefive)
                {
                    Debugging.LogTrace.WriteError("Could not find .NET 3.5 framework");
                    CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(
                        "You need at least the .NET 3.5 framework in order to run OPC Expert.\nPlease download the .NET 3.5 framework from the Microsoft site:\nhttp://www.microsoft.com/en-us/download/details.aspx?id=21");
                    Debugging.LogTrace.WriteInfo("Exiting OPC Expert");
                    //exit the application
                    System.Environment.Exit(0);
                }
            }
            else
            {
                // Non-2 runtimes go through the 4.8 check, which itself exits the process on
                // failure.
                NetFramework48Check();
            }
        }

        /// <summary>
        /// Sets the title of the form
        /// </summary>
        /// <param name="bLicensed">if the product is licensed <paramref name="bLicensedDateExpired"/> is ignored</param>
        /// <param name="bMaintenance">true if the maintenance expired</param>
        /// <param name="bLicensedDateExpired">true if the license expired</param>
        /// <param name="additionalInfo">to display at the frame title</param>
        void SetTitle(bool bLicensed, bool bMaintenance, bool bLicensedDateExpired, string additionalInfo)
        {

            // Set a delegate to Update the Title Bar Information

            if (tvLeftTree.InvokeRequired)
            {
                // Off the UI thread the method re-enters itself through tvLeftTree.Invoke with the
                // same four arguments, so Text is set only on the thread that owns the controls;
                // Invoke waits until that call finishes.
                delvoidboolboolboolstring del = new delvoidboolboolboolstring(SetTitle);
                tvLeftTree.Invoke(del, new object[] { bLicensed, bMaintenance, bLicensedDateExpired, additionalInfo });
            }
            else
            {
                string sVersion = Program.Version;
                // A non-empty suffix gets a " - " separator; for example "x" becomes " - x", while
                // an empty string stays empty.
                if (additionalInfo != "")
                    additionalInfo = " - " + additionalInfo;
                // bLicensed takes precedence: bLicensedDateExpired is consulted only when
                // bLicensed is false, and bMaintenance only when it is true.
                if (bLicensed)
                {
                    if (!bMaintenance)
                        Text = "OPC Expert " + string.Format(" v.{0}", sVersion) + " [Licensed] " + additionalInfo;
                    else
                        Text = "OPC Expert " + string.Format(" v.{0}", sVersion) + " [Licensed] - Annual Maintenance expired " +
                               additionalInfo;
                }
                else if (bLicensedDateExpired)
                {
                    // Example: bLicensed false and bLicensedDateExpired true give the "[Licensed
                    // Expired]" title; both false give the "[Demo]" title.
                    Text = "OPC Expert " + string.Format(" v.{0}", sVersion) + " [Licensed Expired] " +
                           additionalInfo;
                }
                else
                    Text = "OPC Expert " + string.Format(" v.{0} ", sVersion) + "[Demo] " + additionalInfo;
            }


        }

        /// <summary>
        /// Reads the Excel separator settings and selects the localized RTD function name for the configured culture
        /// </summary>
        private void ExcelCheck()
        {
            // When Options is null nothing is read, so ExcelSeparator, ExcelDecimal and sRTDString
            // keep their previous values.
            if (Resources.InterProcess.ExpertConfiguration.Options != null)
            {
                try
                {
                    Debugging.LogTrace.WriteInfo("Getting Excel separator");
                    // The thread's culture is read only for the log line; the culture used for the
                    // lookup is replaced below by the configured ExcelCultureChoice.
                    System.Globalization.CultureInfo lCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                    String CultureName = lCulture.Name;
                    Debugging.LogTrace.WriteInfo("Setting excel separator for: " + CultureName);
                    // Separator and decimal are copied before the culture is constructed, so they
                    // stay updated even if the culture construction below throws.
                    ExcelSeparator = Resources.InterProcess.ExpertConfiguration.Options.ExcelSeparator;
                    ExcelDecimal = Resources.InterProcess.ExpertConfiguration.Options.ExcelDecimal;
                    // CultureInfo throws for an unrecognized value; the exception is caught below,
                    // leaving sRTDString at its previous value.
                    lCulture = new System.Globalization.CultureInfo(Resources.InterProcess.ExpertConfiguration.Options.ExcelCultureChoice);
                    Debugging.LogTrace.WriteInfo("Saving excel separator: \"" + ExcelSeparator + "\"");
                    Debugging.LogTrace.WriteInfo("Settings rtd for culture \"" +
                        Resources.InterProcess.ExpertConfiguration.Options.ExcelCultureChoice.ToString() + "\"");
                    Debugging.LogTrace.WriteInfo("Settings rtd for \"" + lCulture.Name + "\"");
                    // Exact, case-sensitive match on the full culture name; "nl-NL" yields "RTG",
                    // while a neutral name such as "nl" falls through to the default "RTD".
                    switch (lCulture.Name)
                    {
                        // Both Dutch region cultures share one function name.
                        case "nl-NL":
                        case "nl-BE":
                            {
                                sRTDString = "RTG";
                                break;
                            }
                        case "hu-HU":
                            {
                                sRTDString = "VIA";
                                break;
                            }
                        // Italy and Swiss Italian share one name; other Swiss cultures use the
                        // default.
                        case "it-IT":
                        case "it-CH":
                            {
                                sRTDString = "DATITEMPOREALE";
                                break;
                            }
                        case "pl-PL":
                            {
                                sRTDString = "DANE.CZASU.RZECZ";
                                break;
                            }
                        case "ru-RU":
                            {
                                sRTDString = "ДРВ";
                                break;
                            }
                        // Every listed Spanish-region culture plus gl-ES maps to the same name; a
                        // Spanish region not listed here gets the default.
                        case "es-AR":
                        case "es-BO":
                        case "es-CL":
                        case "es-CO":
                        case "es-CR":
                        case "es-DO":
                        case "es-EC":
                        case "es-SV":
                        case "es-GT":
                        case "es-HN":
                        case "es-MX":
                        case "es-NI":
                        case "es-PA":
                        case "es-PY":
                        case "es-PE":
                        case "es-PR":
                        case "es-ES":
                        case "es-UY":
                        case "es-VE":
                        case "gl-ES":
                            {
                                sRTDString = "RDTR";
                                break;
                            }
                        case "tr-TR":
                            {
                                sRTDString = "GZV";
                                break;
                            }
                        // eu-ES and ca-ES each have their own name, distinct from the es-ES entry
                        // above.
                        case "eu-ES":
                            {
                                sRTDString = "DENB.ERR.DAT";
                                break;
                            }
                        case "ca-ES":
                            {
                                sRTDString = "RTDR";
                                break;
                            }
                        // Any culture not listed, including English ones, uses the unlocalized
                        // "RTD".
                        default:
                            {
                                sRTDString = "RTD";
                                break;
                            }
                    }

                    // sRTDString is always assigned by the switch, so this log line reflects the
                    // value just chosen.
                    Debugging.LogTrace.WriteInfo("RTD string: " + sRTDString.ToString());
                }
                catch (Exception ex)
                {
                    // Errors are logged with a fixed code prefix and the exception text, then
                    // swallowed so startup continues.
                    Debugging.LogTrace.WriteError("15112001 - Error retrieving excel version. " + ex);
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Method to setup the OPC Expert Datapool server
        /// </summary>
        /// <param name="creator">the <see cref="Expert_Server_Configuration.UAServerCreator"/> to use</param>
        /// <param name="install">whether to install or not</param>
        /// <param name="save">whether to save or not</param>
        /// <param name="set_com_server">whether to create the com info for the DA server</param>
        private void SetupDataPoolServer(Expert_Server_Configuration.UAServerCreator creator, bool install = true,
            bool save = true, bool set_com_server = true)
        {
            // A relative cache file name is made absolute against Program.ExpertLocation and
            // persisted at once; for example "cache.dat" becomes ExpertLocation combined with
            // "cache.dat". A rooted path is left untouched and nothing is saved.
            if (!Path.IsPathRooted(Resources.InterProcess.ExpertConfiguration.ServerOptions.DataPoolCacheFileName))
            {
                // it's not a rooted path to the cachefile, add it to the working directory.
                string cachepath = Path.Combine(Program.ExpertLocation, Resources.InterProcess.ExpertConfiguration.ServerOptions.DataPoolCacheFileName);
                Resources.InterProcess.ExpertConfiguration.ServerOptions.DataPoolCacheFileName = cachepath;
                SaveConfigurationFile();
            }

            if (creator.ServerURL.Host.ToLower() == "localhost")
            {
                // refactor localhost out of any endpoint urls
                creator.ServerURL = new UriBuilder(creator.ServerURL)
                {
                    Host = Environment.MachineName.ToLower()
                }.Uri;
            }

            // The service directory is forced to the fixed subfolder under ExpertLocation,
            // overwriting whatever the creator carried.
            if (creator.ServiceDirectory != Path.Combine(Program.ExpertLocation, "OPC Expert UA Server"))
            {
                creator.ServiceDirectory = Path.Combine(Program.ExpertLocation, "OPC Expert UA Server");
            }

            // A new creator is built only when ExpertServerCreator is still null. An existing
            // instance is kept as is, so the normalized URL, directory, run-as-service and
            // AutoStart values are copied into it only on first creation.
            ExpertServerCreator = ExpertServerCreator ?? new UAServerCreator(
                "OPC Expert UA Server",
                creator.ServerURL.ToString(),
                creator.ServiceDirectory,
                Expert_Server_Configuration.UAServerCreator.ServerType.DataPool,
                creator.RunAsService
            )
            {
                AutoStart = creator.AutoStart
            };

            // Attaches a fixed DA identity to ExpertServerCreator: vendor, description, ProgID,
            // class GUID and server type.
            if (set_com_server)
            {
                // set com server settings
                Utilities.ServerInfo comInfo = new Utilities.ServerInfo();
                comInfo.Vendor = "Northwind Automation";
                comInfo.Description = "OPC Expert Classic Server";
                comInfo.ProgID = "OPC.Expert.Classic.Server";
                comInfo.GUID = "AAAAAAAA-BBBB-CCCC-DDDD-141126000000";
                comInfo.Type = CommonInterfaces.Utilities.ServerType.DA;
                // Applied to ExpertServerCreator, not to the creator parameter, so the settings
                // land on the shared instance.
                ExpertServerCreator.SetComServerInfo(comInfo);
            }

            // Add the Datapool library.
            AddArguments(ExpertServerCreator, "Datapool.dll");


            // When both flags are set, Install runs before the save step.
            if (install)
            {
                ExpertServerCreator.Install();
            }

            if (save)
            {
                // A fresh UAServerManager wraps the shared creator so that SaveUAServer can
                // persist it.
                UAServerManager manager = new UAServerManager(ExpertServerCreator);
                SaveUAServer(ExpertServerCreator, manager);
            }
        }

        /// <summary>
        /// Handler of the changed properties of <see cref="UAServerManager"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ServermanagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only MessageInfo, MethodResult and ServerManagerMessage produce output; the other
            // listed names and any unlisted name are ignored.
            switch (e.PropertyName)
            {
                case "MessageInfo":
                    {
                        // For MessageInfo the sender is taken as a UAServer and its ResourceInfo
                        // is shown; the other two message cases treat the sender itself as the
                        // ResourceInfo.
                        UAServer server = sender as UAServer;
                        SendMessageToListView(server.ResourceInfo);
                    }
                    break;
                case "BaseState":
                    break;
                case "ServerState":
                    break;
                case "ReconnectState":
                    break;
                case "SubscriptionUpdate":
                    break;
                case "ServerCreatorUpdate":
                    break;
                case "AddItem":
                    break;
                case "RemoveItem":
                    break;
                case "MethodResult":
                    {
                        // The sender is passed as ResourceInfo directly; a sender of another type
                        // arrives as null.
                        SendMessageToListView(sender as ResourceInfo);
                    }
                    break;
                case "ServerManagerMessage":
                    {
                        var resourceinfo = sender as ResourceInfo;
                        SendMessageToListView(resourceinfo);
                    }
                    break;

            }
        }

        /// <summary>
        /// Load and setup the licensing
        /// </summary>
        void LoadAndInitializeLicensing()
        {
            // Die Licensing Information wird aus der Registry gelsen
            Licensing.LicenseManager.InformationPack infoPackage =
                Licensing.LicenseManagerStatic.LoadLicensingFromRegistry();

            // When the registry holds no license key, each non-empty configuration field
            // overwrites the matching package field; empty configuration fields leave the registry
            // values in place.
            if (string.IsNullOrEmpty(infoPackage.LicenseKey))
            {
                if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.LicenceKey))
                    infoPackage.LicenseKey = Resources.InterProcess.ExpertConfiguration.Settings.LicenceKey;
                if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.Company))
                    infoPackage.Company = Resources.InterProcess.ExpertConfiguration.Settings.Company;
                if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.Email))
                    infoPackage.Email = Resources.InterProcess.ExpertConfiguration.Settings.Email;
                if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.Phone))
                    infoPackage.Phone = Resources.InterProcess.ExpertConfiguration.Settings.Phone;
                if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.Name))
                    infoPackage.Name = Resources.InterProcess.ExpertConfiguration.Settings.Name;
                if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.OPCEx))
                    infoPackage.OPCEx = Resources.InterProcess.ExpertConfiguration.Settings.OPCEx;
                if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.OPCExLocation))
                    infoPackage.OPCExLocation = Resources.InterProcess.ExpertConfiguration.Settings.OPCExLocation;
            }

            // Die Licensing Information wird aus der Registry gelsen
            Licensing.LicenseManager.InformationPack infoPackageNoHint =
                Licensing.LicenseManagerStatic.LoadLicensingFromRegistry();

            // This second package is the one handed to Initialize; it is filled by the same rule,
            // except that OPCExLocation is not copied here.
            if (string.IsNullOrEmpty(infoPackageNoHint.LicenseKey))
            {
                if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.LicenceKey))
                    infoPackageNoHint.LicenseKey = Resources.InterProcess.ExpertConfiguration.Settings.LicenceKey;
                if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.Company))
                    infoPackageNoHint.Company = Resources.InterProcess.ExpertConfiguration.Settings.Company;
                if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.Email))
                    infoPackageNoHint.Email = Resources.InterProcess.ExpertConfiguration.Settings.Email;
                if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.Phone))
                    infoPackageNoHint.Phone = Resources.InterProcess.ExpertConfiguration.Settings.Phone;
                if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.Name))
                    infoPackageNoHint.Name = Resources.InterProcess.ExpertConfiguration.Settings.Name;
            }
            // Outside the key check: a non-empty configured OPCEx replaces the registry value even
            // when the registry already had a license key.
            if (!string.IsNullOrEmpty(Resources.InterProcess.ExpertConfiguration.Settings.OPCEx))
                infoPackageNoHint.OPCEx = Resources.InterProcess.ExpertConfiguration.Settings.OPCEx;

            // Event handlers for the licensing events
            Licensing.LicenseManagerStatic.DemoExpired += new Licensing.LicenseManagerStatic.demoexpiredhandler(DemoTimer_Expired);
            // Handlers are attached before Initialize, so any event raised during initialization
            // reaches the form; calling this method again would subscribe each handler a second
            // time.
            Licensing.LicenseManagerStatic.MonthsExpired += new Licensing.LicenseManagerStatic.monthsexpiredhandler(MonthsTimer_Expired);
            Licensing.LicenseManagerStatic.KeyChanged += new Licensing.LicenseManagerStatic.keychangedhandler(LicenseKey_ChangedStatic);

            // The demo timeout, the prepared package and the executing assembly's version are
            // passed to the static license manager.
            Licensing.LicenseManagerStatic.Initialize(m_iDemoTimeOut, infoPackageNoHint, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
        }

        /// <summary>
        /// Handler for written event log entries; no action is taken
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        public static void MyOnEntryWritten(object source, System.Diagnostics.EntryWrittenEventArgs e)
        {
        }

        #endregion
    }

    #endregion
}
