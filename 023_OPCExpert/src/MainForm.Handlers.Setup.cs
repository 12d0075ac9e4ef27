/*
 * Handles the main form's setup menu commands. These check whether the program runs from Program
 * Files and launch the separate setup executable, manage the per-user auto-start registry entry,
 * and poll a version endpoint to download and start a newer package. They also import SQL items
 * through a temporary CSV file, open Windows tools, and configure the UA server managers. The
 * server helpers form a pipeline over a dictionary from each UAServerManager to the
 * UAServerCreator that holds its wanted settings: UAServerManagerParamsAsDictionary builds it,
 * SetupInstallServers installs what is missing, SetupServers applies changed settings, and
 * StartUpServers and RefreshServers restart changed servers and refresh the local computer's tree
 * node. They share the form's UaServices map and ExpertServerCreator, and the setup, import and
 * servers commands show a progress window run from another thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using CommonInterfaces;
using static CommonInterfaces.Interfaces;
using CommonInterfaces.Modals;
using Debugging;
using Expert_Server_Configuration;
using ExpertModals;
using Ionic.Zip;
using Resources;
using CustomMessageBox = CommonInterfaces.Modals.CustomMessageBox;
using CustomProgressBar = CommonInterfaces.Modals.CustomProgressBar;

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        //---------------------------------RECOMMENDED---------------------------------//

        #region Recommended Settings UI Components

        private void RunRecommendedSetup(bool override_setup, string expert_path = "")
        {
            try
            {
                // In a 32-bit process ProgramFiles gives the "Program Files (x86)" folder;
                // stripping " (x86)" gives the plain "Program Files" folder in both process types,
                // so only a copy under the 64-bit folder passes the case-sensitive StartsWith
                // check below.
                var expected_path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)", "");

                // Without override_setup, a copy outside that folder only offers to launch the
                // setup executable, and the method returns whatever the user answers; the
                // recommended setup itself runs only with override_setup or from the expected
                // folder.
                if (!override_setup &&
                    !Assembly.GetExecutingAssembly().Location.StartsWith(expected_path))
                {
                    var message = "OPC Expert is currently running outside of the default folder, would you like to run \"OPC Expert Setup.exe\"";

                    // expert_path is passed on unchanged and defaults to an empty string, in which
                    // case the setup receives a quoted empty argument ("").
                    if (CustomMessageBox.CustomShowDialog(message, "OPC Expert Setup Manager", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        RunOPCExpertUpdate(expert_path);
                    }

                    return;
                }

                // create progress bar
                var progress_bar = new CustomProgressBar();
                // A marquee bar shows activity without a percentage, and the window is placed at
                // the centre of this form.
                progress_bar.SetStyle(ProgressBarStyle.Marquee);
                progress_bar.SetLocation(Location.X + Width / 2, Location.Y + Height / 2);
                progress_bar.ButtonsVisible(false);
                progress_bar.Text = "Setup Manager";

                // Both are background threads, so they do not keep the process alive once the form
                // closes; the progress-bar thread is given the setup thread object and is started
                // before it.
                var setup_thread = new Thread(() => RecommendedSetupThread(progress_bar)) { IsBackground = true };
                var progress_bar_thread = new Thread(() => ProgressBarThread(progress_bar, setup_thread)) { IsBackground = true };

                progress_bar_thread.Start();
                setup_thread.Start();
            }
            catch (Exception error)
            {
                // Only exceptions raised here on the calling thread reach this catch, where they
                // are logged to the trace and to the event log; exceptions inside the two started
                // threads never come here.
                LogTrace.WriteError(error);

                WriteEventLog("Setup Manager", "An error occurred during default setup. Error: \"{0}\"", error.Message);
            }
        }

        /// <summary>
        /// Starts the setup executable with expert_path as one quoted argument, so a path
        /// containing spaces stays a single argument. When update_exe_path is null or empty, the
        /// copy in the resource folder is used. If that file is absent it is extracted from the
        /// embedded resource, and a missing resource leaves the path null so nothing starts. Every
        /// exception, including a failed Process.Start, is swallowed, so the caller gets no sign of
        /// failure.
        /// </summary>
        private void RunOPCExpertUpdate(string expert_path, string update_exe_path = null)
        {
            try
            {
                if (string.IsNullOrEmpty(update_exe_path))
                {
                    update_exe_path = Path.Combine(Program.ResourceFolder, "OPC Expert Setup.exe");
                }

                if (!File.Exists(update_exe_path))
                {
                    // ExtractResource returns null for a missing resource but returns a full path
                    // even when its write failed, which is why existence is checked again before
                    // starting.
                    update_exe_path = Program.ExtractResource("OPC_Expert_Setup", update_exe_path, false);
                }

                if (!string.IsNullOrEmpty(update_exe_path) && File.Exists(update_exe_path))
                {
                    Process.Start((update_exe_path), string.Format("\"{0}\"", expert_path));
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs the recommended setup in place, skipping the Program Files location check.
        /// </summary>
        private void TSMI_Override_Run_Click(object sender, EventArgs e)
        {
            RunRecommendedSetup(true);
        }

        /// <summary>
        /// Starts the setup executable and passes it this executable's own path.
        /// </summary>
        private void TSMI_Run_Setup_EXE_Click(object sender, EventArgs e)
        {
            RunOPCExpertUpdate(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Keeps the Recommended Setup drop-down open after an item is clicked, so several of its
        /// check items can be toggled in one visit; every other close reason closes it as usual.
        /// </summary>
        private void TSMI_recommended_setup_DropDown_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked) e.Cancel = true;
        }

        private void TSMI_install_mqtt_broker_Click(object sender, EventArgs e)
        {
        }

        private void TSMI_install_perfmon_server_Click(object sender, EventArgs e)
        {
        }

        private void TSMI_install_simulation_server_Click(object sender, EventArgs e)
        {
        }

        private void TSMI_install_ua_server_Click(object sender, EventArgs e)
        {
        }

        private void TSMI_install_system_tray_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Pre-ticks each component that is not yet present. A server counts as present only when
        /// IsServerInstalled holds for its name; the UA server uses ExpertServerCreator's service
        /// name. The system-tray app counts as present when the per-user Run key has a value named
        /// "OPC Expert System Tray".
        /// </summary>
        private void TSMI_recommended_setup_DropDownOpening(object sender, EventArgs e)
        {
            TSMI_install_ua_server.Checked = !IsServerInstalled(ExpertServerCreator.ServiceName);
            TSMI_install_simulation_server.Checked = !IsServerInstalled("OPC Expert Simulation Server");
            TSMI_install_mqtt_broker.Checked = !IsServerInstalled("OPC Expert MQTT UA Broker");
            TSMI_install_perfmon_server.Checked = !IsServerInstalled("OPC Expert PerfMon Server");
            TSMI_install_system_tray.Checked = !CheckIfStartUp("OPC Expert System Tray");
        }

        /// <summary>
        /// Returns true only when UaServices holds a manager under server_name whose creator is
        /// marked Installed, whose manager reports Running, and whose service name is registered
        /// with the service control manager; an unknown name returns false.
        /// </summary>
        private bool IsServerInstalled(string server_name)
        {
            if (UaServices.TryGetValue(server_name, out UAServerManager uaServiceManager)
                && uaServiceManager.ServerCreator.Installed)
            {
                return uaServiceManager.ServerCreator.Installed
                                        && uaServiceManager.Running
                                        && ServiceIsInstalled(uaServiceManager.ServiceName);
            }

            return false;
        }

        /// <summary>
        /// Names are compared with ==, so the match is exact and case-sensitive, and is made
        /// against each service's key name, not its display name.
        /// </summary>
        private bool ServiceIsInstalled(string name)
        {
            // Where there is no service manager to ask (Mono), no such service is installed.
            try { return ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == name) != null; }
            catch (NotImplementedException) { return false; }
        }

        /// <summary>
        /// The status is refreshed before it is read. Reading the status of a name with no such
        /// service throws, and that, like any other failure, returns false.
        /// </summary>
        private bool ServiceIsRunning(string name)
        {
            try
            {
                ServiceController sc = new ServiceController(name);
                sc.Refresh();
                return sc?.Status == ServiceControllerStatus.Running;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the current user's Run key holds a value named process. If the key is
        /// missing, OpenSubKey returns null, the call on it throws, and the result is false.
        /// </summary>
        private bool CheckIfStartUp(string process)
        {
            try
            {
                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                return registryKey.GetValue(process) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds or removes a per-user auto-start entry. Install writes executable_path as the Run
        /// value named assembly_name; if a value with that name already exists, nothing at all
        /// changes. Uninstall deletes the value. In both directions the value of the same name
        /// under Explorer\StartupApproved\Run is deleted too. Every exception is swallowed, so a
        /// missing key ends the method silently.
        /// </summary>
        public static void InstallToStartUp(bool install, string assembly_name, string executable_path = null)
        {
            try
            {
                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    using (RegistryKey approved = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\Run", true))
                    {
                        if (install)
                        {
                            var value = registryKey.GetValue(assembly_name);
                            if (value != null)
                            {
                                return;
                            }

                            // Removing the StartupApproved value before writing means the new Run
                            // entry starts with no stored approval state for that name.
                            if (approved.GetValue(assembly_name) != null)
                            {
                                approved.DeleteValue(assembly_name);
                            }

                            registryKey.SetValue(assembly_name, executable_path);
                            LogTrace.WriteImportantInfo(string.Format("Added {0} to StartUp applications", assembly_name));
                        }
                        else
                        {
                            // DeleteValue throws when assembly_name is absent; the catch below
                            // swallows that, and the StartupApproved cleanup and the log line are
                            // then skipped.
                            registryKey.DeleteValue(assembly_name);

                            if (approved.GetValue(assembly_name) != null)
                            {
                                approved.DeleteValue(assembly_name);
                            }

                            LogTrace.WriteImportantInfo(string.Format("Removed {0} from StartUp applications", assembly_name));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Fetches a JSON map from the version endpoint, expecting "VersionNumber" as four
        /// dot-separated integers and "DownloadURL". A newer version prompts to download the zip
        /// package, unpack "OPC Expert Setup.exe" next to it and start it; an equal or older
        /// version is reported as up to date. A body that does not parse as a string map shows
        /// nothing. A missing key, or a version with fewer than four numeric parts, throws into the
        /// general catch, which shows the error dialog.
        /// </summary>
        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // SecurityProtocol is process-wide, so this also restricts every later
                // HttpWebRequest and WebClient connection in the process to TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                System.Net.HttpWebRequest request = WebRequest.Create("https://updates.example/version") as System.Net.HttpWebRequest;



                using (WebResponse response = request.GetResponse())
                {
                
                    using (System.IO.StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        var result = sr.ReadToEnd();

                        if (result.JsonTryParseTo<Dictionary<string, string>>(out var map))
                        {
                            var version_numbers = map["VersionNumber"].Split('.');

                            var download_url = map["DownloadURL"];
                            // An empty DownloadURL falls back to the fixed package address.
                            if (string.IsNullOrEmpty(download_url))
                            {
                                download_url = "https://updates.example/downloads/package.zip";
                            }

                            var current_version = Assembly.GetExecutingAssembly().GetName().Version;
                            var new_version = new Version(int.Parse(version_numbers[0]),
                                                         int.Parse(version_numbers[1]),
                                                         int.Parse(version_numbers[2]),
                                                         int.Parse(version_numbers[3]));

                            if (new_version > current_version)
                            {
                                // Build counts days after 1 January 2000 and Revision counts
                                // two-second steps; for example, Build 366 with Revision 21600
                                // gives 2001-01-01 12:00:00.
                                var date = new DateTime(2000, 1, 1);
                                date = date.AddDays(new_version.Build);
                                var convertedDate_1 = date.AddSeconds(new_version.Revision * 2);

                                date = new DateTime(2000, 1, 1);
                                date = date.AddDays(current_version.Build);
                                var convertedDate_2 = date.AddSeconds(current_version.Revision * 2);

                                var _new_version = new_version.Major + "." + new_version.Minor + "." + (convertedDate_1.Year - 2000) + (convertedDate_1.Month).ToString("00") + "." + (convertedDate_1.Day).ToString("00");
                                var _current_version = current_version.Major + "." + current_version.Minor + "." + (convertedDate_2.Year - 2000) + (convertedDate_2.Month).ToString("00") + "." + (convertedDate_2.Day).ToString("00");

                                var message = $"A new version of OPC Expert (v.{_new_version}) is available, which is more recent than this version of OPC Expert (v.{_current_version}).\n\n" +
                                              $"Would you like to automatically download and update ?";

                                // The dialog is modal over this form, and on Yes the download
                                // below runs synchronously on the UI thread, so the form does not
                                // respond until DownloadFile returns.
                                if (CustomMessageBox.CustomShowDialog(message, "OPC Expert Update", MessageBoxButtons.YesNo, MessageBoxIcon.None, this, this.Icon, 340) == DialogResult.Yes)
                                {
                                    using (WebClient client = new WebClient())
                                    {
                                        WriteEventLog("Setup Manager", "Attempting to download OPC Expert v.{0}", _new_version);

                                        // The zip goes into the current directory, which
                                        // Program.Run points at the install folder during startup;
                                        // DownloadFile replaces an existing file of that name.
                                        string zip_path = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "OPC Expert.zip");

                                        client.DownloadFile(download_url, zip_path);

                                        if (File.Exists(zip_path))
                                        {
                                            WriteEventLog("Setup Manager", "Successfully downloaded OPC Expert v.{0}", _new_version);

                                            using (ZipFile zip = new ZipFile(zip_path))
                                            {
                                                // DotNetZip's FileName includes any folder path, so
                                                // only an entry at the top level of the archive with
                                                // exactly this name matches.
                                                var entry = zip.Where(i => i.FileName == $"OPC Expert Setup.exe").FirstOrDefault();
                                                if (entry != null)
                                                {
                                                    string setup_file = Path.GetDirectoryName(zip_path);

                                                    try
                                                    {
                                                        // OverwriteSilently replaces a setup file left by an
                                                        // earlier download. If extraction fails, a setup
                                                        // file already at that place still passes the
                                                        // File.Exists check below; otherwise the embedded
                                                        // setup is used.
                                                        entry.Extract(setup_file, ExtractExistingFileAction.OverwriteSilently);
                                                    }
                                                    catch (Exception)
                                                    {
                                                        WriteEventLog("Setup Manager", "Failed to extract \"{0}\", will run \"{0}\" from local resource directory", entry.FileName);
                                                    }

                                                    setup_file = Path.Combine(setup_file, entry.FileName);

                                                    if (File.Exists(setup_file))
                                                    {
                                                        // In every branch the setup receives the zip path as
                                                        // its argument, not this executable's path.
                                                        RunOPCExpertUpdate(zip_path, setup_file);
                                                    }
                                                    else
                                                    {
                                                        RunOPCExpertUpdate(zip_path);
                                                    }
                                                }
                                                else
                                                {
                                                    RunOPCExpertUpdate(zip_path);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            WriteEventLog("Setup Manager", "Failed to download OPC Expert v.{0}", _new_version);
                                        }
                                    }
                                }
                            }
                            else if (new_version == current_version)
                            {
                                var message = "This version of OPC Expert is currently up to date.";
                                CustomMessageBox.CustomShowDialog(message, "Setup Manager", this, this.Icon);
                            }
                            else
                            {
                                var message = "This version of OPC Expert is currently up to date.";
                                CustomMessageBox.CustomShowDialog(message, "Setup Manager", this, this.Icon);
                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // HTTP and network failures, including a failed DownloadFile, arrive here; parsing
                // and other errors go to the general catch below, which shows the same message.
                LogTrace.WriteError(ex);
                var message = $"An error occurred while requesting an update (Error: {ex.Message}). Please contact PrinoVel with this error code.";

                CustomMessageBox.CustomShowDialog(message, "Web Error", MessageBoxButtons.OK, MessageBoxIcon.Error, this, this.Icon, 340);                
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(ex);
                var message = $"An error occurred while requesting an update (Error: {ex.Message}). Please contact PrinoVel with this error code.";

                CustomMessageBox.CustomShowDialog(message, "Web Error", MessageBoxButtons.OK, MessageBoxIcon.Error, this, this.Icon, 340);               
            }
        }
        #region Import SQL Items

        /// <summary>
        /// Prompts the user and then opens a dialog to import CSV items from a specifed SQL database
        /// </summary>
        /// <param name="sender">The class calling the event</param>
        /// <param name="e">The event parameters</param>
        private void sQLItemImportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Prompts the user for SQL Connection credentials
            try
            {
                using (SQLArchive sqlPrompt = new SQLArchive(SQLArchive.SQLTYPE.MSSQL, true))
                {
                    DialogResult result = sqlPrompt.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        // Create a tempfile to save out the results of the SQL Query
                        string _login = "";
                        bool _isAuthenticated = false;

                        // The query result comes back as one string, and the login and
                        // authentication flags are filled by reference; an empty string means
                        // there is nothing to import.
                        string queryResultString = SQLArchiveServer.ReturnDatabaseItems(sqlPrompt.SetConnectionString(), sqlPrompt.DatabaseName, ref _login, ref _isAuthenticated);
                        if (queryResultString != "")
                        {
                            DateTime timeNow = DateTime.Now;
                            // The relative name puts the file in the current directory. Hour,
                            // minute and second are not padded, so 9:05:07 gives
                            // TempSQLImportFile957.csv, and different times can give the same
                            // name: 1:15:07 and 11:05:07 both give ...1157.csv. In that case
                            // WriteAllLines replaces the earlier file.
                            string sFileTempName = @"TempSQLImportFile" + timeNow.Hour.ToString() + timeNow.Minute.ToString() + timeNow.Second.ToString() + ".csv";
                            // The whole result string is written as a single entry followed by a
                            // line break; any line breaks it contains are kept as they are.
                            File.WriteAllLines(sFileTempName, new List<string>() { queryResultString }.ToArray());

                            CustomProgressBar openThreadProgressBar = new CustomProgressBar();

                            openThreadProgressBar.StopVisible(false);
                            openThreadProgressBar.CancelVisible(false);
                            openThreadProgressBar.SetLocation(Location.X + Width / 2, Location.Y + Height / 2);

                            string filename = Path.GetFileName(sFileTempName);

                            openThreadProgressBar.Text = "Opening SQL Tables from" + sqlPrompt.DatabaseName;
                            openThreadProgressBar.StatusText = "Creating all saved connections...";
                            openThreadProgressBar.SetStyle(ProgressBarStyle.Marquee);

                            // The progress window is shown on its own foreground thread only in
                            // interactive runs; when running as a service, no window is shown, but
                            // the same bar object is still handed to the threads below.
                            if (!RunningasService)
                            {
                                var openThreadProgressBarThread = new Thread(() =>
                                {
                                    openThreadProgressBarShowDialog(openThreadProgressBar);
                                });
                                openThreadProgressBarThread.Start();
                            }
                   
                            var deleteThread = new Thread(() => DeleteTempFile(sFileTempName, openThreadProgressBar));
                            deleteThread.IsBackground = true;
                            deleteThread.Start();

                            // parse out the .CSV file to add the items
                            var backgroundWorkerThread = new Thread(() => ParseCSVFile(sFileTempName, openThreadProgressBar, false));
                            backgroundWorkerThread.IsBackground = true;
                            backgroundWorkerThread.Start();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures in the prompt, the query, the file write or the thread start-up are
                // logged with a fixed code; exceptions inside the started threads do not reach
                // this catch.
                LogTrace.WriteError(string.Format("22121601 - There was an error trying to import from SQL. Exception: {0}", exception));
            }
        }

        private void DeleteTempFile(string sFileTempName, CustomProgressBar openThreadProgressBar)
        {
            while (openThreadProgressBar != null) Thread.Sleep(1000);
            File.Delete(sFileTempName);
        }
        #endregion


        #region Windows Settings
        /// <summary>
        /// Creates an instance of COM Configuration and brings it to the front of all applications
        /// </summary>
        /// <param name="sender">The class that started the event</param>
        /// <param name="e">Any information being sent along with the event of the sender</param>
        private void dCOMConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowsApplications.Run(WindowsApplications.Application.DCOMConfig);
        }
        /// <summary>
        /// Creates an instance of Windows Defender Firewall and brings it to the front of all applications
        /// </summary>
        /// <param name="sender">The class that started the event</param>
        /// <param name="e">Any information being sent along with the event of the sender</param>
        private void defenderFirewallToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowsApplications.Run(WindowsApplications.Application.FirewallSettings);
        }
        /// <summary>
        /// Creates an instance of Resource Monitor and brings it to the front of all applications
        /// </summary>
        /// <param name="sender">The class that started the event</param>
        /// <param name="e">Any information being sent along with the event of the sender</param>
        private void resourceMonitorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowsApplications.Run(WindowsApplications.Application.ResourceMonitor);
        }
        /// <summary>
        /// Creates an instance of Registry Editor and brings it to the front of all applications
        /// </summary>
        /// <param name="sender">The class that started the event</param>
        /// <param name="e">Any information being sent along with the event of the sender</param>
        private void registryEditorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowsApplications.Run(WindowsApplications.Application.RegistryEditor);
        }
        /// <summary>
        /// Creates an instance of Local Users and Groups and brings it to the front of all applications
        /// </summary>
        /// <param name="sender">The class that started the event</param>
        /// <param name="e">Any information being sent along with the event of the sender</param>
        private void localUsersAndGroupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowsApplications.Run(WindowsApplications.Application.LocalUsersAndGroups);
        }
        /// <summary>
        /// Creates an instance of Task Manager and brings it to the front of all applications
        /// </summary>
        /// <param name="sender">The class that started the event</param>
        /// <param name="e">Any information being sent along with the event of the sender</param>
        private void taskManagerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowsApplications.Run(WindowsApplications.Application.TaskManager);
        }
        /// <summary>
        /// Creates an instance of Services and brings it to the front of all applications
        /// </summary>
        /// <param name="sender">The class that started the event</param>
        /// <param name="e">Any information being sent along with the event of the sender</param>
        private void servicesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowsApplications.Run(WindowsApplications.Application.Services);
        }
        /// <summary>
        /// Creates an instance of Windows Control Panel and brings it to the front of all applications
        /// </summary>
        /// <param name="sender">The class that started the event</param>
        /// <param name="e">Any information being sent along with the event of the sender</param>
        private void controlPanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowsApplications.Run(WindowsApplications.Application.ControlPanel);
        }
        /// <summary>
        /// Creates an instance of Windows Run Dialog and brings it to the front of all applications
        /// </summary>
        /// <param name="sender">The class that started the event</param>
        /// <param name="e">Any information being sent along with the event of the sender</param>
        private void runToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            WindowsApplications.Run(WindowsApplications.Application.Run);
        }
        /// <summary>
        /// Creates an instance of Windows Show Desktop and brings it to the front of all applications
        /// </summary>
        /// <param name="sender">The class that started the event</param>
        /// <param name="e">Any information being sent along with the event of the sender</param>
        private void showDesktopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowsApplications.Run(WindowsApplications.Application.ShowDesktop);
        }
        #endregion
        #region Servers & Services Setup

        /// <summary>
        /// Calls itself again on the UI thread when raised from another thread, so the rest always
        /// runs on the form's thread; Invoke waits until that call finishes.
        /// </summary>
        private void serversServicesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => { serversServicesToolStripMenuItem_Click(sender, e); }));
                return;
            }

            CustomProgressBar progress_bar = null;
            try
            {
                // Only the first opening gets a loading window. The flag is set here and never
                // cleared, so later openings pass a null progress bar to the dialog.
                if (!m_serversetup_dialog_first_call)
                {
                    m_serversetup_dialog_first_call = true;

                    progress_bar = new CustomProgressBar("OPC Expert Servers & Services");
                    progress_bar.SetLabel("Loading OPC Expert Servers && Services...");
                    progress_bar.SetStyle(ProgressBarStyle.Marquee);
                    progress_bar.SetLocation(this);
                    progress_bar.ButtonsVisible(false);

                    // The dialog below sets the window's label and closes it from this thread, which hands those calls to
                    // the window's own thread only once the window is shown there; before, they would touch it here.
                    var shown = new ManualResetEventSlim();
                    progress_bar.Shown += (s, a) => shown.Set();
                    new Thread(() => { ProgressBarThread(progress_bar); }) { IsBackground = true }.Start();
                    // Waits at most 30 seconds for the window to appear; after a timeout the code
                    // carries on regardless.
                    shown.Wait(TimeSpan.FromSeconds(30));
                }

                var options = GetServerOptions();

                using (ServersSetupDialog serversetup_dialog = new ServersSetupDialog(options, progress_bar))
                {
                    serversetup_dialog.PropertyChanged += OptionsUpdate;
                    serversetup_dialog.SetLocation(this);

                    // The dialog is owned by the Options form when that form raised the command,
                    // and by the main form otherwise; the main form is activated first in both
                    // cases.
                    var owner = (IWin32Window)this;
                    Activate();
                    if (sender is Options options_form)
                    {
                        owner = options_form;
                    }

                    // The dialog result is not acted on; changes reach the form through the
                    // OptionsUpdate handler attached to PropertyChanged above.
                    if (serversetup_dialog.ShowDialog(owner) == DialogResult.OK)
                    {
                        // no-op.
                    }
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteWarning(string.Format("Unable to open {0} form. Error: {1}", typeof(ServersSetupDialog).Name, ex));
            }
            finally
            {
                // Closes the loading window on every exit path, including exceptions; on later
                // openings progress_bar is null and nothing happens.
                progress_bar?.Close();
            }
        }

        /// <summary>
        /// Pairs each distinct manager with the creator the later steps will use, calling
        /// Initialize on each creator as it is added. A duplicate manager is skipped, and null or
        /// empty input gives an empty dictionary. For the manager whose service is "OPC Expert UA
        /// Server", the form's shared ExpertServerCreator replaces the manager's own creator.
        /// RunAsService, AutoStart and ConfigurationChanged are first copied into it, so those
        /// three flags carry over.
        /// </summary>
        private Dictionary<UAServerManager, UAServerCreator> UAServerManagerParamsAsDictionary(UAServerManager[] managers)
        {
            Dictionary<UAServerManager, UAServerCreator> options = new Dictionary<UAServerManager, UAServerCreator>();

            if (managers == null
                || managers.Length == 0)
            {
                return options;
            }

            foreach (UAServerManager manager in managers)
            {
                if (!options.ContainsKey(manager))
                {
                    var serverCreator = manager.ServerCreator;

                    if (manager.ServiceName == "OPC Expert UA Server")
                    {
                        ExpertServerCreator.RunAsService = serverCreator.RunAsService;
                        ExpertServerCreator.AutoStart = serverCreator.AutoStart;
                        ExpertServerCreator.ConfigurationChanged = serverCreator.ConfigurationChanged;
                        serverCreator = ExpertServerCreator;
                    }

                    serverCreator.Initialize();

                    options.Add(manager, serverCreator);
                }
            }

            return options;
        }

        /// <summary>
        /// Applies each server whose ConfigurationChanged flag is set, one at a time in dictionary
        /// order, awaiting each before the next; unchanged servers get no progress step. When
        /// control asks for a restart, the bar is sized for every entry, changed or not. With save
        /// set, the configuration file is written once after all servers are done.
        /// </summary>
        private async Task SetupServers(Dictionary<UAServerManager, UAServerCreator> servers, bool save = false, IUpdateProgressBar control = null, bool async = true)
        {
            if (control?.RestartProgress == true)
            {
                control?.StartProgressBar(servers.Count);
            }

            foreach (KeyValuePair<UAServerManager, UAServerCreator> uaserver in servers)
            {
                if (!uaserver.Value.ConfigurationChanged)
                {
                    continue;
                }

                control?.UpdateProgressBar($"Setting up \"{uaserver.Value.ServiceName}\"");
                LogTrace.WriteImportantInfo($"Setting up \"{uaserver.Value.ServiceName}\"");
                await SetupServer(uaserver.Key, uaserver.Value, async);
            }

            if (save)
            {
                SaveConfigurationFile();
            }
        }

        /// <summary>
        /// Brings one server in line with its creator's flags. For an installed creator, it
        /// registers and saves the manager, adds its server to the XML cache, then installs or
        /// removes the Windows service and COM server to match RunAsService and ComServerInstall.
        /// For a creator not installed, it deletes the service setup and removes the COM server and
        /// service registrations the flags do not ask for. async selects the awaitable or blocking
        /// form of the stop and service steps.
        /// </summary>
        private async Task SetupServer(UAServerManager manager, UAServerCreator creator, bool async)
        {
            if (creator.Installed)
            {
                // This server is stopped first. If its endpoint check then fails, the creator is
                // marked not installed, the error is logged, and none of the later steps run.
                if (creator.ServiceName == "OPC Expert Rest API UA Server")
                {
                    if (async)
                    {
                        await manager.StopAsync();
                    }
                    else
                    {
                        manager.Stop();
                    }

                    if (!CheckEndpointAvailability(manager, out string error))
                    {
                        creator.Installed = false;
                        WriteEventLog(ResourceInfo.Level.Error, creator.ServiceName, "Unable to start {0}, {1}", creator.ServiceName, error);
                        LogTrace.WriteError("Unable to start " + creator.ServiceName + ". ERROR: " + error);

                        return;
                    }
                }

                // Arguments are generated only when the creator has none, so existing arguments
                // are kept.
                if (!manager.ServerCreator.Arguments.Any())
                {
                    AddArguments(manager.ServerCreator, manager.ServerCreator.Plugindllname);
                }

                // Removing before adding leaves exactly one subscription however often this runs
                // for the same manager; removing a handler that is not attached does nothing.
                manager.RestartUAManager -= RestartUAServer;
                manager.RestartUAManager += RestartUAServer;

                manager.InstallAsAServiceUAServerManager -= InstallUAServerManagerAsService;
                manager.InstallAsAServiceUAServerManager += InstallUAServerManagerAsService;

                SaveUAServer(creator, manager);
                // Adds or replaces the manager under its service name; IsServerInstalled looks
                // managers up in this map.
                UaServices[creator.ServiceName] = manager;

                try
                {
                    AddServerToXMLCache(manager.Server);
                }
                catch (Exception xml_error)
                {
                    LogTrace.WriteError($"Unable to save {creator.ServiceName} to XML Cache: Error: {xml_error}");
                    WriteEventLog(ResourceInfo.Level.Error, creator.ServiceName, "Unable to save {0} to XML Cache: Error: {1}", creator.ServiceName, xml_error);
                    // A cache failure stops here, after the manager is already saved and
                    // registered, so the service and COM registrations stay as they were.
                    return;
                }

                CheckForFileExtraction(creator);

                // The manager is stopped before the service is installed; when RunAsService is
                // false, an existing service is uninstalled instead.
                if (creator.RunAsService)
                {
                    if (async)
                    {
                        await manager.StopAsync();
                        await OptionsInstallServiceAsync(manager, creator);
                    }
                    else
                    {
                        manager.Stop();
                        OptionsInstallService(manager, creator);
                    }
                }
                else if (creator.ServiceInstalled())
                {
                    if (async)
                    {
                        await OptionsUninstallServiceAsync(manager, creator);
                    }
                    else
                    {
                        OptionsUninstallService(manager, creator);
                    }
                }

                if (creator.ComServerInstall)
                {
                    OptionsInstallComServer(manager, creator);
                }
                else if (creator.ComServerInstalled())
                {
                    OptionsUninstallComServer(manager, creator);
                }

                // Set last, after the service and COM steps have finished.
                manager.RunningAsService = creator.RunAsService;
            }
            else
            {
                // DeleteUAServiceSetupAsync is awaited whatever async says; the later service and
                // COM removals in this branch always use the blocking calls.
                await DeleteUAServiceSetupAsync(manager, creator);

                if (!creator.ComServerInstall)
                {
                    OptionsUninstallComServer(manager, creator);
                }

                if (!creator.RunAsService)
                {
                    OptionsUninstallService(manager, creator);
                    manager.RunningAsService = creator.RunAsService;
                }
            }
        }

        /// <summary>
        /// Refreshes the local computer's tree node once, and only when at least one server
        /// changed; async_restart picks the awaitable or blocking refresh.
        /// </summary>
        private async Task RefreshServers(Dictionary<UAServerManager, UAServerCreator> servers, IUpdateProgressBar control = null, bool async_restart = true)
        {
            if (servers.Any(i => i.Value.ConfigurationChanged))
            {
                control?.UpdateProgressBar($"Refreshing \"{m_localcomputer.UserFriendlyName}\"");
                LogTrace.WriteImportantInfo($"Refreshing \"{m_localcomputer.UserFriendlyName}\"");

                if (async_restart)
                {
                    await RefreshNodeAsync((m_localcomputer.Tag as Nodes).tnLeftTree);
                }
                else
                {
                    RefreshNode((m_localcomputer.Tag as Nodes).tnLeftTree);
                }
            }
        }

        /// <summary>
        /// Restarts each server whose configuration changed and whose creator is installed,
        /// awaiting each in turn. Null or empty input returns at once, before any progress bar is
        /// started.
        /// </summary>
        private async Task StartUpServers(Dictionary<UAServerManager, UAServerCreator> servers, IUpdateProgressBar control = null, bool async = true)
        {
            if (servers == null
                || servers.Count == 0)
            {
                return;
            }

            if (control?.RestartProgress == true)
            {
                control?.StartProgressBar(servers.Count);
            }

            foreach (KeyValuePair<UAServerManager, UAServerCreator> kvp in servers)
            {
                // Only start servers that have actually changed
                if (kvp.Value.ConfigurationChanged
                    && kvp.Value.Installed)
                {
                    control?.UpdateProgressBar($"Starting up \"{kvp.Value.ServiceName}\"");
                    LogTrace.WriteImportantInfo($"Starting up \"{kvp.Value.ServiceName}\"");
                    if (async)
                    {
                        await RestartUAServerAsync(kvp.Key);
                    }
                    else
                    {
                        RestartUAServer(kvp.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Restarts the changed servers first and then refreshes the tree, both in their awaitable
        /// forms.
        /// </summary>
        private async Task StartUpAndRefreshServers(Dictionary<UAServerManager, UAServerCreator> servers, IUpdateProgressBar control = null, bool async_restart = true)
        {
            await StartUpServers(servers, control);

            await RefreshServers(servers, control);
        }

        /// <summary>
        /// Calls Install on each creator not yet installed, one at a time; a failure for one server
        /// is logged, and the loop goes on with the next.
        /// </summary>
        private async Task SetupInstallServers(Dictionary<UAServerManager, UAServerCreator> servers, IUpdateProgressBar control = null, bool async = true)
        {
            void SetupServerInstall(UAServerManager manager, UAServerCreator creator)
            {
                try
                {
                    if (!creator.Installed)
                    {
                        creator.Install();
                    }
                }
                catch (Exception error)
                {
                    LogTrace.WriteError($"An error occurred during server installation for \"{manager.ServiceName}\". Error: {error}");
                }
            };

            // Runs the same install step on a thread-pool thread, so the awaiting caller's thread
            // stays free while Install runs.
            async Task SetupServerInstallAsync(UAServerManager manager, UAServerCreator creator) 
            {
                await Task.Run(() =>
                {
                    try
                    {
                        SetupServerInstall(manager, creator);

                    }
                    catch (Exception e)
                    {
                        LogTrace.WriteError(e);
                    }
                });
            };

            try {

                // The bar is sized for every server, and every entry gets a progress step,
                // including servers already installed.
                if (control?.RestartProgress == true)
                {
                    control?.StartProgressBar(servers.Count);
                }

                foreach (KeyValuePair<UAServerManager, UAServerCreator> keypair in servers)
                {
                    control?.UpdateProgressBar($"Attempting to setup \"{keypair.Value.ServiceName}\"");
                    LogTrace.WriteImportantInfo($"Attempting to setup \"{keypair.Value.ServiceName}\"");
                    if (async)
                    {
                        await SetupServerInstallAsync(keypair.Key, keypair.Value);
                    }
                    else
                    {
                        SetupServerInstall(keypair.Key, keypair.Value);
                    }
                }
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred during server-setup installation. Error: {error}");
            }
        }
        #endregion
    }

}
