using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Management;
using Resources.InterProcess;
using CommonInterfaces;

namespace Auto_Update_Dialog
{
    public partial class AutoUpdateDialog : Form
    {
        /// <summary>
        /// Path the user picked: either the new executable itself or a .zip that contains it. The
        /// constructor, the browse dialog and drag-and-drop all set it, and the text box's
        /// TextChanged handler sets it again on every text change.
        /// </summary>
        string SourceExpertPath { get; set; }
        /// <summary>
        /// Where zip extraction writes the executable. The getter always rebuilds the path from
        /// TempFolder and the setter discards any value, so it cannot drift from where
        /// StartUnzipFileNew extracts. Callers use it instead of SourceExpertPath only while
        /// ExtractedExpertSource is true.
        /// </summary>
        string ExtractedSourceExpertPath 
        {
            get 
            {
                return Path.Combine(TempFolder,"OPC Expert.exe");
            }
            set{} 
        }

        /// <summary>
        /// Static, so every instance and the static helpers share one destination. It starts as a
        /// folder under the ProgramFiles environment variable and is reassigned by the destination
        /// text box and its browse button. Most steps combine it with the fixed executable name to
        /// get the installed file's path.
        /// </summary>
        static string ExpertDesinationDirectory { get; set; } = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "OPC Expert");
        /// <summary>
        /// Together with FullySuccesfulUpdate, this decides whether StartAutoUpdateProcess starts
        /// the newly installed executable and exits, instead of showing a summary box.
        /// </summary>
        bool OpenExpertOnCompleteInstall { get; set; } = true;
        /// <summary>
        /// When true, Load presses Start programmatically and RunUpdate skips the version prompts.
        /// Each closing message box also ends the process once it is dismissed.
        /// </summary>
        bool CompleteAutoInstall { get; set; } = true;
        /// <summary>
        /// Set only when StartUnzipFileNew has extracted the main executable into TempFolder, and
        /// cleared whenever a non-zip source is entered. It switches CheckVersion, the move step
        /// and the failure message between SourceExpertPath and ExtractedSourceExpertPath.
        /// </summary>
        bool ExtractedExpertSource { get; set; } = false;
        /// <summary>
        /// Thread of the latest extraction. RunUpdate joins it, so an update never starts while
        /// files are still being written to the temp folder.
        /// </summary>
        Thread UnzipThread { get; set; }

        /// <summary>
        /// Null until GetLogPath first creates it. MoveLogFolder later repoints it into the
        /// destination folder, so entries written after that land there.
        /// </summary>
        static string LogPath { get; set; } = null;

        /// <summary>
        /// A relative folder name, so it resolves against the process's current directory: an
        /// executable named Updater.exe gets "Updater Temp". Extraction writes here, and
        /// RemoveTempFolder deletes it after a successful run.
        /// </summary>
        string TempFolder { get; set; } = $"{Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName)} Temp";

        HashSet<string> UninstalledServices { get; set; } = new HashSet<string>();
        HashSet<string> KnownDeleteFiles { get; set; } = new HashSet<string>() { "OPC Expert.exe", "Expert Resources", "Log Files", "Server Cache.xml", "OPC Expert.pdb", "OPC Expert.exe.config", "OPC_Server_GUIDs.csv", "Interop.IWshRuntimeLibrary.dll" };
        /// <summary>
        /// Folder names that BackUpClean copies into the backup instead of moving, so these folders
        /// stay in the destination.
        /// </summary>
        HashSet<string> KnownCopyFiles { get; set; } = new HashSet<string>() { "OPC Expert Archive Server", "OPC Expert Bridge Server", "OPC Expert Simulation Server", "OPC Expert MQTT Broker", "OPC Expert File Server" };
        /// <summary>
        /// Names that are never backed up. PopulateListView shows them gray and unchecked, and
        /// lv_files_ItemChecked refuses to check them. The log folder among them is deleted by
        /// BackUpClean after the backup.
        /// </summary>
        HashSet<string> NoBackUpFiles { get; set; } = new HashSet<string>() { "General OPC Files", "Log Files" };
        /// <summary>
        /// Set to true when StartAutoUpdateProcess begins. Any step that records a failure sets it
        /// back to false, which adds a warning to the summary and prevents the automatic launch of
        /// the new executable.
        /// </summary>
        bool FullySuccesfulUpdate { get; set; } = false;

        /// <summary>
        /// Snapshot of the checked items' Tags (full paths), taken before the list view is cleared.
        /// DisplaySavedCheckedListViewFiles uses it to restore the user's choices after the list is
        /// refilled.
        /// </summary>
        List<string> PreviousCheckedFiles { get; set; }

        /// <summary>
        /// The AssemblyResolve handler is added before InitializeComponent. Any dependency that
        /// fails normal probing is then looked for among this assembly's embedded resources.
        /// </summary>
        public AutoUpdateDialog()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                String resourceName = new AssemblyName(args.Name).Name + ".dll";
                string resource = Array.Find(GetType().Assembly.GetManifestResourceNames(), element => element.EndsWith(resourceName));
                if (resource == null)
                {
                    // Returning null leaves resolution to the runtime, which then reports the load
                    // failure as usual.
                    return null;
                }

                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                {
                    // The resource's bytes are loaded as an in-memory assembly image, so no copy
                    // of the dependency is written to disk.
                    byte[] assemblyData = new byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };
            InitializeComponent();
        }

        object pending_lock = new object();
        bool UninstallingService { get; set; } = false;
        HashSet<string> PendingUninstallServices { get; set; } = new HashSet<string>();

        /// <summary>
        /// Off by default, so PopulateListView lists this setup executable by name only, without
        /// computing and showing its version.
        /// </summary>
        bool ShowExpertUpdateVersionOnListView { get; set; } = false;
        /// <summary>
        /// Kept true in this class, so RegularUpdateProcess reinstalls the saved services whatever
        /// cb_reinstall shows. That checkbox starts disabled.
        /// </summary>
        bool ReinstallExpertServicesAfterUpdate { get; set; } = true;
        /// <summary>
        /// Cache from account name to password, filled while reinstalling services. A password read
        /// from one service's credential file can then be reused for later services that run under
        /// the same account.
        /// </summary>
        Dictionary<string, string> ServiceCredentials { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Only the first argument is inspected. A path becomes the source and is written to the
        /// text box, which fires tb_file_location_TextChanged before the form is shown. An integer
        /// is treated as a process id to end. With no arguments, an executable beside this program
        /// is looked for. Errors are logged, never shown.
        /// </summary>
        public AutoUpdateDialog(string[] args) : this()
        {
            try
            {
                if (args.Any())
                {
                    // The executable-name test runs before the .zip test. A path that contains
                    // that name anywhere, even one ending in .zip, therefore takes this branch.
                    if (args[0].Contains("OPC Expert.exe"))
                    {
                        SourceExpertPath = args[0];
                        tb_file_location.Text = SourceExpertPath;
                    }
                    else if (args[0].EndsWith(".zip"))
                    {
                        SourceExpertPath = args[0];
                        // The TextChanged handler this triggers starts extraction. No window
                        // handle exists yet inside the constructor, so StartUnZipFile waits for
                        // the handle before it starts the thread.
                        tb_file_location.Text = SourceExpertPath;
                    }                    

                    else if (int.TryParse(args[0], out int process_id))
                    {
                        try
                        {
                            Process.GetProcessById(process_id).Kill();
                        }
                        catch (Exception ex)
                        {
                            WriteLog(ex.Message);
                        }
                    }
                }
                else
                {
                    // With no arguments, the source defaults to an executable in this program's
                    // own folder, if one is there.
                    LoadAssemblyExpert();
                }
            }
            catch(Exception ex)
            {
                WriteLog(ex);
            }
        }
        
        /// <summary>
        /// Runs once the form is created. It centers the window and fills the destination box,
        /// whose TextChanged handler lists the destination folder. It then puts a build-derived
        /// version in the title, ends the process if the required .NET Framework is absent, and in
        /// automatic mode starts setup at once.
        /// </summary>
        private void AutoUpdateDialog_Load(object sender, EventArgs e)
        {
            try
            {
                CenterToScreen();

                lv_files.ListViewItemSorter = new ListViewItemComparer();
                // Assigning the text triggers tb_destination_TextChanged, which normalizes
                // ExpertDesinationDirectory and calls PopulateListView.
                tb_destination.Text = ExpertDesinationDirectory;

                var date = DateTime.Now;
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                // The version's Build part counts days from a fixed base date, and Revision counts
                // two-second steps since midnight, which is why Revision is doubled. The title
                // reads Major.Minor, a dot, the year offset and the month, then a dot and the day.
                // Only month and day are zero-padded, so year offset 7, month 11 and day 4 give
                // "Major.Minor.711.04".
                var temp_date = new DateTime(2000, 01, 01).AddDays(version.Build);
                var BuildDateTime = temp_date.AddSeconds(version.Revision * 2);
                string diplay_version = version.Major + "." + version.Minor + "." + (BuildDateTime.Year - 2000) + BuildDateTime.Month.ToString("00") + "." + BuildDateTime.Day.ToString("00");

                this.Text = $"OPC Expert Setup v.{diplay_version}";

                // A failed check ends the process with exit code 0 before any setup step runs, and
                // so does an error while reading the registry. The error box uses the names
                // CheckNetFrameworkVersion filled in; any name it could not determine stays empty.
                if(!CheckNetFrameworkVersion(out string error_message, out string target_framework, out string installed_framework))
                {
                    string message = $"{AppDomain.CurrentDomain.FriendlyName} requires Microsoft {target_framework}.\nThis computer currently has Microsoft {installed_framework} installed\n\nDownload Microsoft {installed_framework} from:";
                    string link = @"https://go.microsoft.com/fwlink/?linkid=2088631";
                    CustomMessageBox.Show(this, ".NET Framework Error", message, link, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(0);
                }


                if (CompleteAutoInstall)
                {
                    // Automatic mode starts setup immediately, without user interaction. RunUpdate
                    // first waits for any extraction the constructor started.
                    btn_ok_Click(null,null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        private void cb_retain_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The button's caption doubles as its state. Only the start caption launches setup; any
        /// other caption, such as the finish caption set after a run, closes the form. The update
        /// runs on the thread pool so the form keeps processing messages while the worker marshals
        /// UI changes back to it.
        /// </summary>
        private void btn_ok_Click(object sender, EventArgs e)
        {
            try
            {
                if (btn_process.Text != "&Start Setup")
                {
                    Close();
                    return;
                }

                Task.Run(() =>
                {
                    RunUpdate();
                });
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Choosing a file writes the text box, and its TextChanged handler does the rest: it
        /// enables Start, decides the move option and, for a zip, extracts.
        /// </summary>
        private void btn_browse_Click(object sender, EventArgs e)
        {
            using(OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "OPC Expert | OPC Expert.exe | All files (*.*)|*.*";
                if (!string.IsNullOrEmpty(tb_file_location.Text))
                {
                    ofd.FileName = tb_file_location.Text;
                }

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    SourceExpertPath = ofd.FileName;
                    tb_file_location.Text = SourceExpertPath;
                }

            }
        }

        /// <summary>
        /// Central handler for any change of source. The text becomes SourceExpertPath, and Start
        /// is enabled for any non-empty text. The move option is disabled when the source already
        /// is the installed executable. Then a zip is extracted or the destination listing is
        /// refreshed.
        /// </summary>
        private void tb_file_location_TextChanged(object sender, EventArgs e)
        {
            try
            {
                SourceExpertPath = tb_file_location.Text;
                if (!string.IsNullOrEmpty(SourceExpertPath) && !SourceExpertPath.EndsWith("OPC Expert.exe"))
                {
                }
                btn_process.Enabled = !string.IsNullOrEmpty(SourceExpertPath);


                // string.Equals here is ordinal and case-sensitive. A source typed with different
                // letter case than the destination path therefore counts as a different file and
                // leaves the move option on.
                if (!string.IsNullOrEmpty(SourceExpertPath) && !string.IsNullOrEmpty(ExpertDesinationDirectory) && SourceExpertPath.Equals(Path.Combine(ExpertDesinationDirectory, "OPC Expert.exe")))
                {
                    cb_move_to_folder.Enabled = false;
                    cb_move_to_folder.Checked = false;
                }
                else
                {
                    cb_move_to_folder.Enabled = true;
                    cb_move_to_folder.Checked = true;
                }

                // The text box never yields null, so an empty entry reaches this test as an empty
                // string and takes the listing branch.
                if (SourceExpertPath.EndsWith(".zip"))
                {
                    StartUnZipFile();
                }
                else
                {
                    // Clearing the flag makes later steps read SourceExpertPath again instead of a
                    // copy an earlier zip left in the temp folder.
                    ExtractedExpertSource = false;
                    PopulateListView(ExpertDesinationDirectory);
                }

            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Any allowed effect is accepted on entry. tb_file_location_DragOver then narrows file
        /// drops to Link, the only effect DragDrop acts on.
        /// </summary>
        private void tb_file_location_DragEnter(object sender, DragEventArgs e)
        {
            if (btn_process.Text != "Finish")
            {
                e.Effect = e.AllowedEffect;
            }
        }

        private void tb_file_location_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                // Only a Link drop is handled, and of several dropped files only the first path is
                // used. Writing it to the text box fires the usual TextChanged processing.
                if (e.Effect == DragDropEffects.Link)
                {
                    var file_paths = (string[])e.Data.GetData(DataFormats.FileDrop, false);

                    if (file_paths.Any())
                    {
                        tb_file_location.Text = file_paths.FirstOrDefault();
                    }
                }
            }
            catch(Exception ex)
            {
                WriteLog(ex);
            }
        }

        private void tb_file_location_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Link;
            }
        }

        /// <summary>
        /// The dialog opens at the current destination, or at the ProgramFiles folder when the box
        /// is empty. A chosen folder is stored and written back to the box, whose TextChanged
        /// handler refreshes the listing.
        /// </summary>
        private void tb_browse_destination_Click(object sender, EventArgs e)
        {
            try
            {
                using (FolderBrowserDialog fbd = new FolderBrowserDialog())
                {
                    fbd.SelectedPath = string.IsNullOrEmpty(tb_destination.Text) ? Environment.GetEnvironmentVariable("ProgramFiles") : tb_destination.Text;
                    if (fbd.ShowDialog() == DialogResult.OK)
                    {
                        ExpertDesinationDirectory = fbd.SelectedPath;
                        tb_destination.Text = ExpertDesinationDirectory;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        private void btn_browse_rescue_Click(object sender, EventArgs e)
        {
            try
            {

            }
            catch(Exception ex)
            {
                WriteLog(ex);
            }
        }

        private void tb_destination_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // A value with an extension is treated as a file and reduced to its folder, so
                // "C:\Apps\Tool\Tool.exe" becomes "C:\Apps\Tool". A folder whose name contains a
                // dot, such as "C:\Apps\v1.2", is treated the same way and becomes "C:\Apps".
                ExpertDesinationDirectory = Path.GetExtension(tb_destination.Text) == "" ? (tb_destination.Text) : Path.GetDirectoryName(tb_destination.Text);


                // Same rule as in tb_file_location_TextChanged. When the source already sits at
                // the destination path, the move option is unchecked and locked.
                if(!string.IsNullOrEmpty(SourceExpertPath) && !string.IsNullOrEmpty(ExpertDesinationDirectory) && SourceExpertPath.Equals(Path.Combine(ExpertDesinationDirectory, "OPC Expert.exe")))
                {
                    cb_move_to_folder.Enabled = false;
                    cb_move_to_folder.Checked = false;
                }
                else
                {
                    cb_move_to_folder.Enabled = true;
                    cb_move_to_folder.Checked = true;
                }

                PopulateListView(ExpertDesinationDirectory);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        private void AutoUpdateDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
            }
            catch(Exception ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Service rows and existing backup folders are informational, so they are deselected as
        /// soon as they are selected.
        /// </summary>
        private void lv_files_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if(e.IsSelected && (e.Item.Text.Contains("Reinstall service \"") || e.Item.Text.StartsWith("OPC Expert Backup")))
            {
                e.Item.Selected = false;
            }
        }

        private void lv_files_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Unchecking inside the handler keeps service rows, backup folders and NoBackUpFiles
            // names out of GetCheckedFiles, whatever the user clicks. The test uses the item text,
            // which for files and folders is the bare name.
            if (e.Item.Text.Contains("Reinstall service \"") || e.Item.Text.StartsWith("OPC Expert Backup"))
            {
                e.Item.Checked = false;
            }
            else if (NoBackUpFiles.Contains(e.Item.Text))
            {
                e.Item.Checked = false;
            }
        }

        private void lv_files_KeyDown(object sender, KeyEventArgs e)
        {
            // F5 rebuilds the listing from disk. This also replaces any status rows currently
            // shown.
            if (e.KeyCode == Keys.F5)
            {
                PopulateListView(ExpertDesinationDirectory);
            }
        }
        #region Run Update

        void RunUpdate()
        {
            // In automatic mode the version prompt is skipped, so a same-version or older source
            // is installed without asking. A running extraction is awaited first.
            UnzipThread?.Join();
            // CheckVersion may prompt on the UI thread through Invoke. It returns false on any
            // error, which skips the update without a message.
            if (CompleteAutoInstall || CheckVersion())
            {
                // The checked paths are read now, before StartAutoUpdateProcess switches the list
                // view to status rows and clears its items.
                var checked_files = GetCheckedFiles();

                StartAutoUpdateProcess(checked_files);
            }
        }
        #endregion

        #region AutoUpdate Process
        /// <summary>
        /// Drives one update. It switches the UI to progress mode and runs RegularUpdateProcess. It
        /// then either reports a failed executable move and stops, or finishes cleanup and launches
        /// the new executable or shows a summary. Any exception that escapes the outer block is
        /// logged and handed to ExitOnError, which ends the process.
        /// </summary>
        void StartAutoUpdateProcess(List<string> checked_files)
        {

            try
            {

                StartProgressBar();
                ButtonProcessing();
                SetUpListViewForUpdateProcess();
                var application_name = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);

                // Reset before the steps run, so only failures of this run can clear it.
                FullySuccesfulUpdate = true;

                bool failed_move = false;
                try
                {
                    RegularUpdateProcess(checked_files);
                }
                catch(Exception ex)
                {
                    // Only the exception that RegularUpdateProcess throws when the executable move
                    // fails carries this text. Any other exception from the update steps is
                    // swallowed here, and the run continues to the finishing steps as if it had
                    // succeeded. Changing that exception's message would break this match.
                    if (ex.Message.Contains("Unable to move"))
                    {
                        FullySuccesfulUpdate = false;
                        failed_move = true;
                    }
                }

                
                // On a failed move the method returns before RemoveTempFolder and MoveLogFolder.
                // The temp folder and log location stay as they were, and the button and progress
                // bar are not reset.
                if (failed_move)
                {
                    var original_source_path = Path.Combine(ExpertDesinationDirectory, "OPC Expert.exe");
                    var updated_source_path = !ExtractedExpertSource ? SourceExpertPath : ExtractedSourceExpertPath;
                    var title = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
                    var message = string.Format("Could not successfully update {0}. Unable to move file \"{1}\" to \"{2}\"", application_name, updated_source_path, original_source_path);

                    // Invoke blocks this worker until the box is dismissed. In automatic mode,
                    // dismissing it ends the process.
                    this.Invoke((MethodInvoker)(() =>
                    {
                        Hide();
                        if (CustomMessageBox.Show(this, title, message,MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK)
                        {
                            if (CompleteAutoInstall)
                            {
                                Environment.Exit(0);
                            }
                        }
                    }));
                    return;

                }

                // Finishing order: remove the extraction folder, run ZipExpertLogFiles, move the
                // log folder under the destination (which repoints LogPath), then mark the button
                // finished and stop the progress bar.
                RemoveTempFolder();
                ZipExpertLogFiles();
                MoveLogFolder();
                ButtonFinished();
                StopProgressBar();

                var success_message = string.Format("{0} has successfully updated: \n\n  • OPC Expert (OPC client application)\n\n", application_name);
                if (!FullySuccesfulUpdate)
                {
                    success_message += "\n\nHowever, there was at least one error.";

                }
                else if (CompleteAutoInstall)
                {
                    if (OpenExpertOnCompleteInstall)
                    {
                    }
                    else
                    {
                    }
                }

                // After a clean run with launching enabled, the installed executable is started
                // with -DeleteRemainingFiles and the source's folder, and this process exits. If
                // the installed file does not exist, nothing happens here: no message appears and
                // the process keeps running.
                if (OpenExpertOnCompleteInstall && FullySuccesfulUpdate)
                {
                    string original_source_path = Path.Combine(ExpertDesinationDirectory, "OPC Expert.exe");
                    if (File.Exists(original_source_path))
                    {
                        // For a zip source this passes the folder that contains the archive, since
                        // SourceExpertPath still names the zip.
                        Process.Start(original_source_path, "-DeleteRemainingFiles \"" + Path.GetDirectoryName(SourceExpertPath) + "\"");
                        Environment.Exit(0);
                    }

                }
                else
                {
                    // Otherwise the form is hidden and the summary is shown. Only automatic mode
                    // exits after the box is closed.
                    this.Invoke((MethodInvoker)(() =>
                    {
                        Hide();
                        if (CustomMessageBox.Show(this, application_name, success_message, MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK)
                        {
                            if (CompleteAutoInstall)
                            {
                                Environment.Exit(0);
                            }
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
                ExitOnError(e);
            }
        }

        /// <summary>
        /// Last-resort handler. The error box shows the exception's full text, a failure to show it
        /// is ignored, and the finally block ends the process with exit code 0 in every case.
        /// </summary>
        void ExitOnError(Exception error)
        {
            try
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    Hide();

                    string title = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
                    string message = $"A critical error ocurred during the update. Error: {error}";
                    CustomMessageBox.Show(this, title, message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }));
            }
            catch(Exception)
            { 
            }
            finally
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Runs the update steps in a fixed order. Tray and service processes are stopped, and
        /// service configurations and accounts are captured, before BackUpClean moves anything out
        /// of the destination. The new executable must be in place before the run-as-administrator
        /// setting, the shortcut and the service reinstall, because all of them point at the
        /// destination path.
        /// </summary>
        void RegularUpdateProcess(List<string> checked_files)
        {
            Dictionary<ServiceController, string> configurations = new Dictionary<ServiceController, string>();
            Dictionary<ServiceController, string> usernames = new Dictionary<ServiceController, string>();

            // Tray processes are killed without status rows or error reports before the services
            // are touched.
            KillSystemTray();

            if (cb_stop_processes.Checked)
            {
            }

            // Returns each service's configuration file contents keyed by its ServiceController,
            // and through usernames the account each service ran under. ReInstallExpertServices
            // consumes both at the end.
            configurations = UninstallExpertServices(out usernames);

            // Moves the checked items out of the destination before the new executable arrives, so
            // the old files end up in the backup folder instead of being overwritten.
            BackUpClean(checked_files);


            if (cb_move_to_folder.Checked)
            {
                // The exception text begins with "Unable to move", which StartAutoUpdateProcess
                // matches to show the move-failure message, and the remaining steps are skipped.
                // MoveOPCExpertToDestinationDirectory also returns false when the source already
                // is the destination executable, but the source handlers uncheck this option in
                // that case.
                if (!MoveOPCExpertToDestinationDirectory())
                {
                    throw new Exception("Unable to move OPC Expert to \"" + ExpertDesinationDirectory + "\"");
                }

            }

            if (cb_set_as_admin.Checked)
            {
                SetToRunAsAdministrator();
            }


            if (cb_add_desktop_shortcut.Checked)
            {
                CreateOPCExpertDesktopShortcut();
            }

            if (cb_reinstall.Checked)
            {
            }

            if (cb_move_to_folder.Checked)
            {
            }

            // The rescue executable comes from this program's embedded resources, so this step
            // works even when the zip did not contain it.
            if (cb_rescue_move.Checked)
            {
                ExtractOPCRescueToProgramFiles();
                SetRescueToRunAsAdministrator();
            }

            if (cb_rescue_shortcut.Checked)
            {
                CreateOPCRescueDesktopShortcut();
            }

            // Reinstallation comes last because the services are registered against the executable
            // now in the destination folder.
            if (ReinstallExpertServicesAfterUpdate)
            {
                ReInstallExpertServices(configurations, usernames);
            }
        }

        #endregion
        /// <summary>
        /// Starts a copy of this setup program from the default install folder and passes the
        /// current process id. The new instance's constructor treats a numeric argument as a
        /// process to kill, so it ends this one.
        /// </summary>
        void StartNewUpdateDialog()
        {
            try
            {
                string opc_expert_folder = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "OPC Expert");
                Process this_process = Process.GetCurrentProcess();
                string new_file_source = Path.Combine(opc_expert_folder, this_process.ProcessName + ".exe");

                if (File.Exists(new_file_source))
                {
                    Process.Start(new_file_source, this_process.Id.ToString());
                }
            }
            catch(Exception ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Compares the assembly version of the new executable (the extracted copy for a zip) with
        /// the installed one. If there is no installed file, or the source is newer, it returns
        /// true without asking. An equal version asks about resetting and an older source asks
        /// about downgrading; each continues only on Yes. Any exception, such as a file that is not
        /// a .NET assembly, is logged and returns false, so the update does not start.
        /// </summary>
        bool CheckVersion()
        {
            try
            {
                if (string.IsNullOrEmpty(SourceExpertPath) && !File.Exists(SourceExpertPath) && ExtractedExpertSource && !File.Exists(ExtractedSourceExpertPath))
                {
                    return false;
                }

                string original_source_path = Path.Combine(ExpertDesinationDirectory, "OPC Expert.exe");
                string file_path = !ExtractedExpertSource ? SourceExpertPath : ExtractedSourceExpertPath;

                if (File.Exists(original_source_path))
                {
                    var assembly_version = System.Reflection.AssemblyName.GetAssemblyName(file_path).Version;
                    var destination_version = System.Reflection.AssemblyName.GetAssemblyName(original_source_path).Version;

                    DialogResult result = DialogResult.No;
                    if (destination_version == assembly_version)
                    {
                        // The prompt runs on the UI thread through Invoke, which blocks until it
                        // returns, so result is set before it is read.
                        this.Invoke((MethodInvoker)(() =>
                        {
                            result = CustomMessageBox.Show("Version check", "You are going to update OPC Expert with the same version.\n\n Do you want to reset OPC Expert to an original state?", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                        }));
                        return result == DialogResult.Yes;
                    }
                    else if (destination_version > assembly_version)
                    {
                        this.Invoke((MethodInvoker)(() =>
                        {
                            result = CustomMessageBox.Show("Version check", "You are going to update a new version of OPC Expert with an older version.\n\n Do you want to revert to an older OPC Expert version?", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                        }));
                        return result == DialogResult.Yes;
                    }
                    else
                    {
                        return true;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
            return false;
        }

        /// <summary>
        /// Same comparison as CheckVersion, but prompting with the standard MessageBox owned by
        /// this form.
        /// </summary>
        bool CheckVersionOLD()
        {
            try
            {
                if (string.IsNullOrEmpty(SourceExpertPath) && !File.Exists(SourceExpertPath) && ExtractedExpertSource && !File.Exists(ExtractedSourceExpertPath))
                {
                    return false;
                }

                string original_source_path = Path.Combine(ExpertDesinationDirectory, "OPC Expert.exe");
                string file_path = !ExtractedExpertSource ? SourceExpertPath : ExtractedSourceExpertPath;

                if (File.Exists(original_source_path))
                {
                    var assembly_version = System.Reflection.AssemblyName.GetAssemblyName(file_path).Version;
                    var destination_version = System.Reflection.AssemblyName.GetAssemblyName(original_source_path).Version;

                    DialogResult result = DialogResult.No;
                    if(destination_version == assembly_version)
                    {
                        this.Invoke((MethodInvoker)(() =>
                        {
                            result = MessageBox.Show(this, "You are going to update OPC Expert with the same version.\n\n Do you want to reset OPC Expert to an original state?", "Version check", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                        }));
                        return result == DialogResult.Yes;
                    }
                    else if (destination_version > assembly_version)
                    {
                        this.Invoke((MethodInvoker)(() =>
                        {
                            result = MessageBox.Show(this, "You are going to update a new version of OPC Expert with an older version.\n\n Do you want to revert to an older OPC Expert version?", "Version check", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                        }));
                        return result == DialogResult.Yes;
                    }
                    else
                    {
                        return true;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
            return false;
        }

        #region BackUp
        /// <summary>
        /// Moves the checked destination items into a new backup folder whose name carries a
        /// timestamp to the second, then deletes the destination's log folder. Folders named in
        /// KnownCopyFiles are copied instead, and existing backup folders are skipped. A failure on
        /// one item is only logged, so the rest continue.
        /// </summary>
        void BackUpClean(List<string> files)
        {
            try
            {
                // A null list (GetCheckedFiles failed) or an empty one returns at once, without
                // the log-folder cleanup and without the closing status row.
                if (files == null || !files.Any())
                {
                    return;
                }


                UpdateStatus("Attempting to create backup directory");

                // Uses the same file-or-folder rule as tb_destination_TextChanged, so a value with
                // an extension is reduced to its folder.
                string destination = Path.GetExtension(ExpertDesinationDirectory) == "" ? ExpertDesinationDirectory : Path.GetDirectoryName(ExpertDesinationDirectory);
                string backUpZipPath = Path.Combine(destination, string.Format("OPC Expert Backup {0}", DateTime.Now.ToString("yyyy-MM-dd @ HH-mm-ss")));

                // CreateDirectory does nothing if the folder exists, so two runs within the same
                // second share one backup folder.
                Directory.CreateDirectory(backUpZipPath);
                if (Directory.Exists(backUpZipPath))
                {
                    foreach (var path in files.Where(i => !NoBackUpFiles.Contains(i)))
                    {
                        UpdateStatus("- Attempting to move \"{0}\"", path);
                        string new_path = Path.Combine(backUpZipPath, Path.GetFileName(path));
                        string name = Path.GetFileName(path);
                        // An item counts as a folder when it has no extension or has the directory
                        // attribute. For a path with an extension, File.GetAttributes runs outside
                        // the per-item try. A path that has disappeared since listing therefore
                        // ends the whole loop through the outer catch and also skips the
                        // log-folder cleanup.
                        if (string.IsNullOrEmpty(Path.GetExtension(path)) || (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            try
                            {
                                // These folders are copied recursively into a folder of the same
                                // name inside the backup.
                                if (KnownCopyFiles.Contains(name))
                                {
                                    string copy_file = Path.Combine(backUpZipPath, name);
                                    Directory.CreateDirectory(copy_file);
                                    CopyFilesRecursively(path, copy_file);
                                }
                                else if (!name.StartsWith("OPC Expert Backup"))
                                {
                                    Directory.Move(path, new_path);
                                    if (Directory.Exists(new_path))
                                    {
                                        UpdateStatus("- Successfully move \"{0}\" to backup directory", Path.GetFileName(new_path));
                                    }
                                    else
                                    {
                                        UpdateStatus("- Could not move \"{0}\" to backup directory", Path.GetFileName(new_path));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteLog(ex.Message);
                            }
                        }
                        else
                        {
                            try
                            {
                                File.Move(path, new_path);
                                if (File.Exists(new_path))
                                {
                                    UpdateStatus("- Successfully move \"{0}\" to backup directory", Path.GetFileName(new_path));
                                }
                                else
                                {
                                    UpdateStatus("- Could not move \"{0}\" to backup directory", Path.GetFileName(new_path));
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteLog(ex.Message);
                            }
                        }
                    }
                }
                // The relative name is resolved against the destination by CleanFiles, so the
                // destination's log folder is deleted rather than backed up.
                CleanFiles(new List<string>() { "Log Files" });
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message);
            }
            UpdateStatus("- Finished creating backup directory");
        }

        /// <summary>
        /// Mirrors the tree by text substitution. Every subfolder is created first, then each file
        /// is copied to the path obtained by replacing sourcePath with targetPath, overwriting any
        /// existing file. With source "C:\D\X" and target "C:\B\X", "C:\D\X\sub\a.txt" is copied to
        /// "C:\B\X\sub\a.txt".
        /// </summary>
        static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            //Now Create all of the directories
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
            }

            //Copy all the files & Replaces any files with the same name
            foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
            }
        }

        /// <summary>
        /// Zip-based backup. Folders (paths without an extension) and files are added to a new
        /// archive through the ZipFile helpers and saved in destination_directory as a .zip with a
        /// timestamp to the minute. Items named in NoBackUpFiles are left out, and any exception
        /// becomes a status row instead of stopping the update.
        /// </summary>
        void BackUpFiles(List<string> files, string destination_directory)
        {
            try
            {
                UpdateStatus("Attempting to create backup zip file");
                // The folder count leaves out NoBackUpFiles names but the file count does not.
                // Whether an item counts as a folder or a file depends only on whether its path
                // has an extension.
                UpdateStatus("- Backing up {0} folder(s) and {1} file(s)", files.Where(i => !NoBackUpFiles.Contains(i) && string.IsNullOrEmpty(Path.GetExtension(i))).Count(), files.Where(i => !string.IsNullOrEmpty(Path.GetExtension(i))).Count());
                object zip = ZipFile.CreateZipFile();
                if (zip != null)
                {

                    foreach (var path in files.Where(i => !NoBackUpFiles.Contains(Path.GetFileName(i))))

                    {
                        //Check to see if path is a folder or is a file
                        if (string.IsNullOrEmpty(Path.GetExtension(path)))
                        {
                            UpdateStatus("- Adding directory \"{0}\" to backup zip file", path);
                            ZipFile.AddDirectory(zip, path);
                        }
                        else
                        {
                            UpdateStatus("- Adding file \"{0}\" to backup zip file", path);
                            ZipFile.AddFile(zip, path);
                        }
                    }

                    string backup_zip_path = Path.Combine(destination_directory, string.Format("OPC Expert Backup {0}.zip", DateTime.Now.ToString("yyyy-MM-dd @ HH-mm")));
                    UpdateStatus("- Attempting to save backup zip file \"{0}\"", backup_zip_path);
                    ZipFile.Save(zip, backup_zip_path);
                    if (File.Exists(backup_zip_path))
                    {
                        UpdateStatus("- Successfully saved back up zip file \"{0}\"", backup_zip_path);
                    }
                    else
                    {
                        UpdateStatus("- Could not save back up zip file \"{0}\"", true, backup_zip_path);
                    }
                    ZipFile.Dispose(zip);
                }
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message);
            }
            UpdateStatus("- Finished creating backup zip file");
        }

        /// <summary>
        /// Deletes the listed entries relative to the destination folder. Names without an
        /// extension are deleted recursively as folders, the rest as files. When the destination
        /// does not exist it is created and nothing is deleted. A failure on one entry is logged as
        /// a red row and the loop continues; only a failure outside the loop clears
        /// FullySuccesfulUpdate.
        /// </summary>
        void CleanFiles(List<string> files)
        {
            if (files == null)
            {
                return;
            }

            List<string> undeleted_paths = new List<string>();
            string destination = Path.GetExtension(ExpertDesinationDirectory) == "" ? ExpertDesinationDirectory : Path.GetDirectoryName(ExpertDesinationDirectory);

            UpdateStatus("Attempting to clean folder \"{0}\" ...", destination);
            UpdateStatus("- Cleaning {0} folder(s) and {1} file(s)", files.Where(i => string.IsNullOrEmpty(Path.GetExtension(i))).Count(), files.Where(i => !string.IsNullOrEmpty(Path.GetExtension(i))).Count());
            try
            {
                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory(destination);
                }
                else
                {
                    foreach (var path in files)
                    {
                        string delete_path = path;
                        if (string.IsNullOrEmpty(Path.GetExtension(delete_path)))
                        {
                            string name = Path.GetFileName(delete_path);
                            UpdateStatus("- Attempting to delete \"{0}\"", name);
                            // Relative folder names are anchored at the destination. File paths
                            // are passed to File.Delete as given, so a relative file name resolves
                            // against the current directory.
                            if (!Path.IsPathRooted(delete_path))
                            {
                                delete_path = Path.Combine(destination, delete_path);
                            }
                            try
                            {
                                // Existence is checked afterwards to report the outcome.
                                // Directory.Delete on a folder that does not exist throws, and the
                                // catch reports that in red.
                                Directory.Delete(delete_path, true);

                                if (Directory.Exists(delete_path))
                                {
                                    UpdateStatus("- Could not delete folder \"{0}\"", name);
                                }
                                else
                                {
                                    UpdateStatus("- Succesfully deleted folder \"{0}\"", name);
                                }
                            }
                            catch (Exception ex)
                            {
                                this.WriteLog(ex);
                                UpdateStatus("- Could not delete folder \"{0}\". Error: \"{1}\"", true, name, ex.Message);
                            }
                        }
                        else
                        {
                            string name = Path.GetFileName(delete_path);
                            UpdateStatus("- Attempting to delete \"{0}\"", name);
                            try
                            {
                                // File.Delete does not throw when the file is absent from an
                                // existing folder, so such an entry is reported as deleted.
                                File.Delete(delete_path);

                                if (File.Exists(delete_path))
                                {
                                    UpdateStatus("- Could not delete file \"{0}\"", name);
                                }
                                else
                                {
                                    UpdateStatus("- Successfully deleted \"{0}\"", name);
                                }
                            }
                            catch (Exception ex)
                            {
                                this.WriteLog(ex);
                                UpdateStatus("- Could not delete file \"{0}\". Error: \"{1}\"", true, name, ex.Message);
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                FullySuccesfulUpdate = false;
                this.WriteLog(ex);
            }
            UpdateStatus("- Finished cleaning folder \"{0}\"", destination);
        }

        /// <summary>
        /// Moves every subfolder and file from the source executable's folder into directory_path.
        /// Files whose full path contains this process's name are left behind. Each failed move is
        /// logged and skipped.
        /// </summary>
        void MoveRetainedFiles(string directory_path)
        {
            try
            {
                DirectoryInfo assembly_directory = new DirectoryInfo(Path.GetDirectoryName(SourceExpertPath));
                foreach (var subDirectory in assembly_directory.GetDirectories())
                {
                    try
                    {
                        var new_directory = Path.Combine(directory_path, Path.GetFileName(subDirectory.FullName));
                        Directory.Move(subDirectory.FullName, new_directory);
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.Message);
                    }
                }
                foreach (var subFiles in assembly_directory.GetFiles().Where(f => !f.FullName.Contains(Process.GetCurrentProcess().ProcessName)))
                {
                    try
                    {
                        var new_path = Path.Combine(directory_path, Path.GetFileName(subFiles.FullName));
                        File.Move(subFiles.FullName, new_path);
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }
        #endregion

        #region Label Hightlighting

        /// <summary>
        /// Collects the Tag (full path) of every checked item except service rows, marshalling to
        /// the UI thread when called from a worker. An item without a Tag fails on ToString and is
        /// logged and skipped. A failure outside the loop returns null.
        /// </summary>
        List<string> GetCheckedFiles()
        {
            try
            {
                List<string> files = new List<string>();
                // Invoke runs the loop on the UI thread and waits, so files is complete before it
                // is returned.
                if (lv_files.InvokeRequired)
                {
                    lv_files.Invoke((MethodInvoker)(() =>
                    {
                        foreach (ListViewItem item in lv_files.Items)
                        {
                            try
                            {
                                if (item.Text.Contains("Reinstall service \""))
                                {
                                    continue;
                                }

                                if (item.Checked)
                                {
                                    files.Add(item.Tag.ToString());
                                }
                            }
                            catch(Exception ex)
                            {
                                WriteLog(ex);
                            }
                        }
                    }));
                }
                else
                {
                    foreach (ListViewItem item in lv_files.Items)
                    {
                        try
                        {
                            if (item.Text.Contains("Reinstall service \""))
                            {
                                continue;
                            }

                            if (item.Checked)
                            {
                                files.Add(item.Tag.ToString());
                            }
                        }
                        catch(Exception ex)
                        {
                            WriteLog(ex);
                        }
                    }
                }
                return files;
            }
            catch (Exception ex)
            {
                UpdateStatus("Error retreiving checked file list, \"{0}\"", ex.Message);
                this.WriteLog(ex);
            }
            return null;
        }

        /// <summary>
        /// Stores the currently checked paths. Callers do this before clearing the list view.
        /// </summary>
        void SaveCheckedListViewFiles()
        {
            try
            {
                PreviousCheckedFiles = GetCheckedFiles();
            }
            catch(Exception ex)
            {
                WriteLog(ex);
            }
        }
        /// <summary>
        /// Restores check marks by matching each item's Tag against the saved paths, then clears
        /// the snapshot so a second call does nothing. An empty snapshot leaves the defaults
        /// PopulateListView set. Items without a Tag, such as service rows, keep their state.
        /// </summary>
        void DisplaySavedCheckedListViewFiles()
        {
            try
            {
                if (PreviousCheckedFiles != null)
                {
                    foreach (var item in lv_files.Items.OfType<ListViewItem>())
                    {
                        if (item.Tag != null && PreviousCheckedFiles.Any())
                        {
                            // Setting Checked raises lv_files_ItemChecked, which still unchecks
                            // items that may never be checked.
                            item.Checked = PreviousCheckedFiles.Contains(item.Tag.ToString());
                        }
                    }
                    PreviousCheckedFiles.Clear();
                }
            }
            catch(Exception ex)
            {
                WriteLog(ex);
            }
        }
        /// <summary>
        /// Prepares the list view before it is refilled: it removes the sorter, items and columns
        /// and adds a single column. It always goes through Invoke. When already on the UI thread,
        /// as when StartUnzipFileNew calls it inside its own Invoke, Control.Invoke runs the
        /// delegate directly.
        /// </summary>
        void SetUpListViewForDeleteFileList()
        {
            lv_files.Invoke((MethodInvoker)(() =>
            {
                // Checked paths are saved before the list is cleared while it still shows files, so
                // DisplaySavedCheckedListViewFiles can restore them after repopulating.
                if (lv_files.CheckBoxes)
                {
                    SaveCheckedListViewFiles();
                }
                lv_files.Items.Clear();

                // PopulateListView later restores the sorter and checkboxes, so the next listing
                // can be checked again.
                lv_files.ListViewItemSorter = null;
                lv_files.CheckBoxes = false;
                lv_files.Items.Clear();
                lv_files.Columns.Clear();
                lv_files.Columns.Add("Backup these files and folders", -2);
            }));
        }
        /// <summary>
        /// Switches the list view to a single status column for UpdateStatus rows. From a worker
        /// thread it saves check marks, clears the items and turns off sorting and checkboxes. The
        /// column is rebuilt only when the first column is not already the status column. On the UI
        /// thread, existing rows survive unless the column has to be rebuilt.
        /// </summary>
        void SetUpListViewForUpdateProcess()
        {
            if (lv_files.InvokeRequired)
            {
                lv_files.Invoke((MethodInvoker)(() =>
                {
                    if (lv_files.CheckBoxes)
                    {
                        SaveCheckedListViewFiles();
                    }
                    lv_files.Items.Clear();

                    lv_files.ListViewItemSorter = null;
                    lv_files.CheckBoxes = false;
                    // When there are no columns at all, none is added, because this test needs an
                    // existing first column.
                    if (lv_files.Columns.Count > 0 && lv_files.Columns[0].Text != "Task")
                    {
                        lv_files.Items.Clear();
                        lv_files.Columns.Clear();
                        lv_files.Columns.Add("Task", -2);
                    }
                }));
            }
            else
            {
                lv_files.ListViewItemSorter = null;
                lv_files.CheckBoxes = false;
                if (lv_files.Columns.Count > 0 && lv_files.Columns[0].Text != "Task")
                {
                    lv_files.Items.Clear();
                    lv_files.Columns.Clear();
                    lv_files.Columns.Add("Task", -2);
                }
            }
        }
        /// <summary>
        /// Rebuilds the checkable listing of path: files first, then folders, then one gray row per
        /// installed service. Items to be backed up are checked and inserted at the top.
        /// NoBackUpFiles names and existing backup folders are appended unchecked in gray. The
        /// ListViewItemComparer assigned first is in effect for the display order. A null, empty or
        /// absent path leaves the list untouched.
        /// </summary>
        void PopulateListView(string path)
        {
            try
            {
                if (String.IsNullOrEmpty(path) || !Directory.Exists(path))
                {
                    return;
                }

                lv_files.ListViewItemSorter = new ListViewItemComparer();
                lv_files.CheckBoxes = true;
                lv_files.Items.Clear();

                DirectoryInfo expert_directory = new DirectoryInfo(path);

                // Retrieving all files in destination folder path
                foreach (var subFiles in expert_directory.GetFiles())
                {
                    ListViewItem item = new ListViewItem(subFiles.Name);
                    // The Tag holds the full path, which GetCheckedFiles returns and BackUpClean
                    // moves.
                    item.Tag = subFiles.FullName;
                    if (subFiles.Name == "OPC Expert.exe")
                    {
                        // When the source is the installed executable itself it is not listed, so
                        // it cannot be moved into the backup.
                        if (SourceExpertPath == Path.Combine(ExpertDesinationDirectory, "OPC Expert.exe"))
                        {
                            continue;
                        }
                    }
                    else if (subFiles.Name == AppDomain.CurrentDomain.FriendlyName)
                    {
                        // This setup program is not listed when it runs from the destination
                        // folder, which keeps it out of the backup.
                        if (ExpertDesinationDirectory == GetAssemblyFolder())
                        {
                            continue;
                        }
                        // Uses the same version formula as AutoUpdateDialog_Load to label the
                        // entry.
                        if (ShowExpertUpdateVersionOnListView)
                        {
                            var assembly_version = System.Reflection.AssemblyName.GetAssemblyName(subFiles.FullName).Version;
                            var temp_date = new DateTime(2000, 01, 01).AddDays(assembly_version.Build);
                            var BuildDateTime = temp_date.AddSeconds(assembly_version.Revision * 2);
                            string diplay_version = assembly_version.Major + "." + assembly_version.Minor + "." + (BuildDateTime.Year - 2000) + BuildDateTime.Month.ToString("00") + "." + BuildDateTime.Day.ToString("00");
                            item.Text = string.Format("{0} (v.{1})", subFiles.Name, diplay_version);
                            item.Checked = true;
                            lv_files.Items.Insert(0, item);
                            continue;
                        }
                    }

                    if (!NoBackUpFiles.Contains(subFiles.Name))
                    {
                        item.Checked = true;
                        lv_files.Items.Insert(0,item);
                    }
                    else
                    {
                        item.Checked = false;
                        item.ForeColor = System.Drawing.Color.Gray;
                        lv_files.Items.Add(item);
                    }

                }
                // Retrieving all directories in destination folder path
                foreach (var subDirectory in expert_directory.GetDirectories())
                {
                    string directory_name = Path.GetFileName(subDirectory.FullName);
                    ListViewItem item = new ListViewItem(directory_name);
                    item.Tag = subDirectory.FullName;
                    if (subDirectory.Name.StartsWith("OPC Expert Backup"))
                    {
                        item.Checked = false;
                        item.ForeColor = System.Drawing.Color.Gray;
                        lv_files.Items.Add(item);
                    }
                    else if (!NoBackUpFiles.Contains(subDirectory.Name))
                    {
                        item.Checked = true;
                        lv_files.Items.Insert(0, item);
                    }
                    else
                    {
                        item.Checked = false;
                        item.ForeColor = System.Drawing.Color.Gray;
                        lv_files.Items.Add(item);
                    }
                }

                // Service rows have no Tag. GetCheckedFiles skips them by their text, and the
                // check handlers keep them unchecked.
                foreach (var service_controller in UpdateFunctions.GetExpertControllers())
                {
                    var item = new ListViewItem(string.Format("Reinstall service \"{0}\"", service_controller.ServiceName));
                    item.ForeColor = System.Drawing.Color.Gray;
                    item.Checked = false;
                    lv_files.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }

        }


        #endregion

        #region Buttons and Progress

        /// <summary>
        /// Control.Invoke blocks the caller until the UI thread has applied the change. Called on
        /// the UI thread, it runs directly.
        /// </summary>
        void ToggleButtonProcess(bool result)
        {
            try
            {
                btn_process.Invoke((MethodInvoker)(() =>
                {
                    btn_process.Enabled = result;
                }));
            }
            catch (Exception e)
            {
                this.WriteLog(e);
            }
        }

        /// <summary>
        /// Checks both rescue options. Used once the zip turns out to contain the rescue
        /// executable.
        /// </summary>
        void ToggleRescueCheckBoxes(bool result)
        {
            try
            {
                cb_rescue_move.Invoke((MethodInvoker)(() =>
                {
                    cb_rescue_move.Checked = result;
                }));

                cb_rescue_shortcut.Invoke((MethodInvoker)(() =>
                {
                    cb_rescue_shortcut.Checked = result;
                }));
            }
            catch (Exception e)
            {
                this.WriteLog(e);
            }
        }

        /// <summary>
        /// ChangeButtonProcessText itself disables the button, so the enable call must come after
        /// it. In ButtonFinished, this order is what leaves the finished button enabled.
        /// </summary>
        void ButtonProcessing()
        {
            ChangeButtonProcessText("Processing...");
            ToggleButtonProcessEnable(false);
        }
        void ButtonFinished()
        {
            ChangeButtonProcessText("&Finish");
            ToggleButtonProcessEnable(true);
        }
        void ToggleButtonProcessEnable(bool result)
        {
            try
            {
                btn_process.Invoke((MethodInvoker)(() =>
                {
                    btn_process.Enabled = result;
                }));
            }
            catch (Exception e)
            {
                this.WriteLog(e);
            }
        }
        void ChangeButtonProcessText(string text)
        {
            try
            {
                btn_process.Invoke((MethodInvoker)(() =>
                {
                    btn_process.Text = text;
                    btn_process.Enabled = false;
                }));
            }
            catch (Exception e)
            {
                this.WriteLog(e);
            }
        }
        /// <summary>
        /// From a worker, the change is posted with BeginInvoke and does not wait. The bar shows a
        /// marquee animation until StopProgressBar.
        /// </summary>
        void StartProgressBar()
        {
            if (ss_strip1.InvokeRequired)
            {
                ss_strip1.BeginInvoke((MethodInvoker)(() =>
                {
                    tsp_progress_bar.Style = ProgressBarStyle.Marquee;
                    tsp_progress_bar.MarqueeAnimationSpeed = 100;
                }));
            }
            else
            {
                tsp_progress_bar.Style = ProgressBarStyle.Marquee;
                tsp_progress_bar.MarqueeAnimationSpeed = 100;
            }

        }
        /// <summary>
        /// Returns the bar to block style at zero. Invoke waits for the UI thread.
        /// </summary>
        void StopProgressBar()
        {
            ss_strip1.Invoke((MethodInvoker)(() =>
            {
                tsp_progress_bar.Style = ProgressBarStyle.Blocks;
                tsp_progress_bar.Value = 0;
            }));
        }

        /// <summary>
        /// Alternates the caption between the update and finish captions. btn_ok_Click closes the
        /// form for either one, since only the setup caption starts a run.
        /// </summary>
        void ToggleProcessButton()
        {
            btn_process.Invoke((MethodInvoker)(() =>
            {
                btn_process.Text = btn_process.Text == "&Start Update" ? "&Finish" : "&Start Update";
                btn_process.Enabled = true;
            }));
        }

        #endregion


        #region OPC Expert Tasks

        /// <summary>
        /// Looks for the executable with the exact expected file name in this program's folder. If
        /// found, it writes the path to the source box so TextChanged sets it up. A failure is only
        /// logged.
        /// </summary>
        void LoadAssemblyExpert()
        {
            try
            {
                DirectoryInfo assembly_directory = new DirectoryInfo(GetAssemblyFolder());

                var expert_files = assembly_directory.GetFiles().Where(i => Path.GetFileName(i.FullName).Equals("OPC Expert.exe"));
                if (expert_files != null && expert_files.Any())
                {
                    if (File.Exists(expert_files.FirstOrDefault().FullName))
                    {
                        tb_file_location.Text = expert_files.FirstOrDefault().FullName;
                    }
                }
            }
            catch(Exception ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Converts the assembly's CodeBase URI into a local folder path, decoding percent escapes
        /// such as %20 back to spaces.
        /// </summary>
        string GetAssemblyFolder()
        {
            return Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
        }

        /// <summary>
        /// Maps a framework display name to the smallest registry Release value that counts as that
        /// version. Unknown names return -1, which any Release value passes in
        /// CheckNetFrameworkVersion.
        /// </summary>
        int ConvertFrameworkNameToValue(string framework)
        {
            switch (framework)
            {
                case ".NET Framework 4.5":
                    return 378389;
                case ".NET Framework 4.5.1":
                    return 378675;
                    case ".NET Framework 4.5.2":
                    return 379893;
                case ".NET Framework 4.6":
                    return 393295; // or 393297
                case ".NET Framework 4.6.1":
                    return 394254; // or 394271
                case ".NET Framework 4.6.2":
                    return 394802; // or 394806
                case ".NET Framework 4.7":
                    return 460798; // or 460805
                case ".NET Framework 4.7.1":
                    return 461308; // or 461310
                case ".NET Framework 4.7.2":
                    return 461808; // or 461814
                case ".NET Framework 4.8":
                    return 528040; // or 528049 or 528372 or 528449
                case ".NET Framework 4.8.1":
                    return 533320; // or 533325
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Reverse mapping, used only for the message text. Several Release values map to one name,
        /// and an unknown value yields an empty name.
        /// </summary>
        string ConvertValueToFrameworkName(int framework)
        {
            switch (framework)
            {
                case 378389:
                    return ".NET Framework 4.5";
                case 378675:
                    return ".NET Framework 4.5.1";
                case 378758:
                    return ".NET Framework 4.5.1";
                case 379893:
                    return ".NET Framework 4.5.2";
                case 393295: // or 393297
                    return ".NET Framework 4.6";
                case 393297: // or 393297
                    return ".NET Framework 4.6";
                case 394254: // or 394271
                    return ".NET Framework 4.6.1";
                case 394271: // or 394271
                    return ".NET Framework 4.6.1";
                case 394802: // or 394806
                    return ".NET Framework 4.6.2";
                case 394806: // or 394806
                    return ".NET Framework 4.6.2";
                case 460798: // or 460805
                    return ".NET Framework 4.7";
                case 460805: // or 460805
                    return ".NET Framework 4.7";
                case 461308: // or 461310
                    return ".NET Framework 4.7.1";
                case 461310: // or 461310
                    return ".NET Framework 4.7.1";
                case 461808: // or 461814
                    return ".NET Framework 4.7.2";
                case 461814: // or 461814
                    return ".NET Framework 4.7.2";
                case 528040: // or 528049 or 528372 or 528449
                    return ".NET Framework 4.8";
                case 528049: // or 528049 or 528372 or 528449
                    return ".NET Framework 4.8";
                case 528372: // or 528049 or 528372 or 528449
                    return ".NET Framework 4.8";
                case 528449: // or 528049 or 528372 or 528449
                    return ".NET Framework 4.8";
                case 533320: // or 533325
                    return ".NET Framework 4.8.1";
                case 533325: // or 533325
                    return ".NET Framework 4.8.1";
                default:
                    return "";
            }
        }


        /// <summary>
        /// Checks whether the .NET Framework this application targets, or a later one, is installed
        /// </summary>
        public bool CheckNetFrameworkVersion(out string error, out string target_framework, out string installed_framework)
        {
            // All outputs are set to empty strings first, so callers can use them on every return
            // path.
            error = "";
            target_framework = "";
            installed_framework = "";
            try
            {
                // Read the target framework of this application
                var framework_name = Assembly.GetExecutingAssembly()
                .GetCustomAttributes(typeof(TargetFrameworkAttribute), false)
                .SingleOrDefault();

                // Without the attribute this is null, and the next line throws into the catch, so
                // the check fails.
                var target_name = framework_name as TargetFrameworkAttribute;
                target_framework = target_name.FrameworkDisplayName;
                int min_required_framework_value = ConvertFrameworkNameToValue(target_framework);

                // Write to the log the framework required to run
                WriteLog("\"{0}\" requires {1} to run", Assembly.GetExecutingAssembly().GetName().Name, target_name.FrameworkDisplayName);

                // Retrieve the Full/Client .NET Frameworks,  4.5 and greater
                string subkey = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full";

                // OpenSubKey returns null for an absent key. The resulting exception is caught,
                // and the check fails with error text.
                using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(subkey))
                {

                    WriteLog("Successfully opened {0} key", subkey);
                    string current_framework_version = ndpKey.GetValue("Version") as string;

                    if (current_framework_version != null)
                    {
                        WriteLog("Computer \"{0}\" has .NET Framework {1} installed"
                            , Environment.MachineName, current_framework_version);
                    }

                    // A Release value that is absent or not a 32-bit integer counts as not
                    // installed. For example, a target needing 461808 passes on a machine
                    // reporting 528040, since 528040 >= 461808.
                    if (ndpKey.GetValue("Release") is int releaseKey)
                    {
                        // The name is filled before the comparison, so a failing check can still
                        // report what is installed.
                        installed_framework = ConvertValueToFrameworkName(releaseKey);
                        // Checking the version using >= enables forward compatibility.
                        if (releaseKey >= min_required_framework_value)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        WriteLog("\"{0}\" does not have {1} installed", Environment.MachineName, target_name.FrameworkDisplayName);
                    }
                }

            }
            catch (Exception e)
            {
                WriteLog("An error occurred when checking for.NET framework versions:");
                this.WriteLog(e);
                error += "An error occurred when checking for.NET framework versions: " + e.Message;

            }
            return false;
        }

        /// <summary>
        /// Finds the running process behind a service through WMI. The service name is escaped for
        /// the WMI object path: backslashes are doubled and quotes get a backslash, so "a'b"
        /// becomes "a\'b". ProcessId arrives as a boxed uint and must be unboxed as uint before the
        /// int conversion. Stopped services and any failure return null.
        /// </summary>
        Process GetProcessFromServiceController(ServiceController controller)
        {
            try
            {
                if (controller.Status != ServiceControllerStatus.Stopped)
                {
                    ManagementObject service = new ManagementObject("Win32_service.Name='" + controller.ServiceName.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
                    object obj_id = service.GetPropertyValue("ProcessId");
                    int id = (int)(uint)obj_id;
                    return Process.GetProcessById(id);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public string GetProcessOwner(int id)
        {
            string query = "Select * From Win32_Process Where ProcessID = " + id;

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection processList = searcher.Get();
            foreach (ManagementObject obj in processList)
            {
                string[] args = new string[] { string.Empty, string.Empty };
                int returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", args));
                if (returnVal == 0)
                {
                    return args[1] + "\\" + args[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Copies every value of the service's registry key into a dictionary as strings. An absent
        /// key gives an empty dictionary. Non-string values keep only their ToString text, so a
        /// multi-string value becomes its array type name.
        /// </summary>
        static Dictionary<string, string> GetServiceControllerProperties(ServiceController controller)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            using (RegistryKey service_registry_key = Registry.LocalMachine.OpenSubKey(string.Format(@"SYSTEM\CurrentControlSet\services\{0}", controller.ServiceName)))
            {
                if (service_registry_key != null)
                {
                    // Loop through the value entries and store the values
                    foreach (string name in service_registry_key.GetValueNames())
                    {
                        var value = service_registry_key.GetValue(name);
                        properties[name] = value == null ? null : value.ToString();
                    }
                }
            }
            return properties;
        }

        /// <summary>
        /// Reads the account the service runs under from the registry's ObjectName value. An absent
        /// key or value throws inside the try and yields "LocalSystem".
        /// </summary>
        string GetServiceControllerStartName(ServiceController controller)
        {
            try
            {
                using (RegistryKey service_registry_key = Registry.LocalMachine.OpenSubKey(string.Format(@"SYSTEM\CurrentControlSet\services\{0}", controller.ServiceName)))
                {
                    return service_registry_key.GetValue("ObjectName").ToString();
                }
            }
            catch (Exception)
            {
                return "LocalSystem";
            }
        }

        string GetServiceUsername(ServiceController controller)
        {
            try
            {
                return GetServiceControllerStartName(controller);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the Settings folder beside the given path: "C:\A\B" becomes "C:\A\Settings".
        /// </summary>
        string GetSettingsDirectoryPath(string directory)
        {
            directory = Path.GetDirectoryName(directory);
            directory = Path.Combine(directory, "Settings");
            return directory;
        }

        /// <summary>
        /// Reinstalls each service whose configuration was saved before uninstalling. Each
        /// configuration is loaded into the static ExpertConfiguration.Settings and its SaveFiles
        /// entries are scanned. DA entries are only remembered; the entry matching the controller's
        /// name is installed through ExpertCommandLine.InstallPlugin with its URL, plugin path, DA
        /// flag and account. ExpertCommandLine.FixMimics then runs once against the installed
        /// executable. Failures are logged per configuration and do not clear FullySuccesfulUpdate.
        /// </summary>
        void ReInstallExpertServices(Dictionary<ServiceController, string> configurations, Dictionary<ServiceController,string> usernames)
        {
            try
            {
                UpdateStatus("Attempting to reinstall OPC Expert services");
                string destination = Path.Combine(ExpertDesinationDirectory, "OPC Expert.exe");


                // Without the installed executable nothing can be reinstalled, and FixMimics is
                // skipped too.
                if (!File.Exists(destination))
                {
                    return;
                }

                List<string> not_da_services = new List<string>();
                // da_services keeps growing across all configurations as they are scanned. An
                // entry's DA flag is therefore true only when its DA counterpart appeared in an
                // earlier entry or configuration.
                List<string> da_services = new List<string>();

                // Only reinstall services that were uninstalled
                foreach (var configuration in configurations)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(configuration.Value))
                        {
                            WriteLog("Cannot reinstall service \"" + configuration.Key.ServiceName + "\" because the configuration file was empty / or did not exist");
                            continue;
                        }
                        // Settings is overwritten by each load, so it is read immediately
                        // afterwards.
                        ExpertConfiguration.LoadFromContent(configuration.Value);
                        var controller = configuration.Key;
                        var critical = ExpertConfiguration.Settings;
                        for (int i = 0; i < critical.SaveFiles.Count; i++)
                        {
                            var file = critical.SaveFiles[i];

                            if(IsDAService(file.ServiceName))
                            {
                                da_services.Add(file.ServiceName);
                                continue;
                            }

                            // Only the entry for this controller's own service is installed from
                            // this configuration.
                            if (file.ServiceName != controller.ServiceName)
                            {
                                continue;
                            }

                            UpdateStatus(string.Format("Attempting to reinstall {0}", file.ServiceName));

                            string service_name = file.ServiceName;
                            string url = file.URL;
                            string dll_path = GetDLLPath(file.ServiceName);
                            // Flags are passed as bool.ToString text, "True" or "False".
                            string install_as_service = true.ToString();
                            string install_opc_da = da_services.Contains(GetDAServiceName(file.ServiceName)).ToString();
                            string custom_da_progid = file.DAServerProgID;
                            string repair_unsubscribe = false.ToString();
                            // An empty ProgID falls back to the mapped DA name, which is null for
                            // services without a DA counterpart.
                            if (string.IsNullOrEmpty(custom_da_progid))
                            {
                                custom_da_progid = GetDAServiceName(file.ServiceName);
                            }
                            string username = "LocalSystem";
                            string password = null;
                            bool has_password = false;
                            // The account captured before uninstalling replaces the LocalSystem
                            // default.
                            if (usernames.ContainsKey(controller))
                            {
                                username = usernames[controller];
                            }


                            // For any other account a password is looked up. If ServiceCredentials
                            // lacks the account, the credentials file in the Settings folder
                            // beside the service directory is parsed. When it has both an address
                            // and a password, they replace the account. Entries with a key path
                            // are left alone. Otherwise a password whose address matches the
                            // account is cached. The cache is consulted last, so later services
                            // under the same account reuse it.
                            if (username != "LocalSystem")
                            {

                                if (!ServiceCredentials.ContainsKey(username))
                                {
                                    string directory_backup = GetSettingsDirectoryPath(file.ServiceDirectory);
                                    string serverCredsFile = ServerCredentials.GetFileName(file.URL);
                                    serverCredsFile = Path.Combine(directory_backup, serverCredsFile);
                                    if (ServerCredentials.TryParse(serverCredsFile, out CommonInterfaces.ServerCredentials serverCreds))
                                    {
                                        if (!string.IsNullOrEmpty(serverCreds.Address) && !string.IsNullOrEmpty(serverCreds.Password))
                                        {
                                            has_password = true;
                                            username = serverCreds.Address;
                                            password = serverCreds.Password;
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(serverCreds.PublicKeyPath) || !string.IsNullOrEmpty(serverCreds.PrivateKeyPath))
                                            {
                                            }
                                            else
                                            {
                                                if (username == serverCreds.Address)
                                                {
                                                    ServiceCredentials[username] = serverCreds.Password;
                                                }
                                                else
                                                {

                                                }
                                            }
                                        }
                                    }
                                }

                                if (!has_password && ServiceCredentials.ContainsKey(username))
                                {
                                    has_password = true;
                                    password = ServiceCredentials[username];
                                }
                            }

                            // "SYSTEM" is used only in the status text; InstallPlugin still
                            // receives LocalSystem.
                            string reinstall_name = username == "LocalSystem" ? "SYSTEM" : username;



                            UpdateStatus(String.Format(@"Reinstalling {0} as {1}", file.ServiceName, reinstall_name));

                            bool reinstalled_service = true;
                            bool install_command_success = ExpertCommandLine.InstallPlugin(destination, service_name, url, dll_path, install_as_service, install_opc_da, custom_da_progid, repair_unsubscribe, username, password);
                            // Success is reported when the command says so or when a service with
                            // that name now exists, so either check is enough.
                            var service_controller = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == file.ServiceName);
                            if (install_command_success || service_controller != null)
                            {

                                UpdateStatus(String.Format("Successfully installed {0} as a serivce", file.ServiceName));
                            }
                            else
                            {
                                UpdateStatus(String.Format("Could not successfully install {0} as a serivce", file.ServiceName));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex);
                    }
                }
                UpdateStatus("Attempting to fix OPC Expert mimics");
                ExpertCommandLine.FixMimics(destination);
                UpdateStatus("Finished fixing OPC Expert mimics");
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Fixed list of service names treated as DA services. ReInstallExpertServices records
        /// these instead of installing them.
        /// </summary>
        bool IsDAService(string service_name)
        {
            switch (service_name)
            {
                case "OPC Expert Classic Server":
                case "OPC Expert Rest API DA Server":
                case "OPC Expert MQTT DA Broker":
                case "OPC Expert Simulation DA Server":
                case "OPC Expert File DA Server":
                case "OPC Expert Modbus Slave DA Server":
                case "SelvaRo OPC DA Server":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps a UA service name to its DA counterpart. Names without one, including the one case
        /// that breaks out explicitly, return null.
        /// </summary>
        string GetDAServiceName(string service_name)
        {
            switch (service_name)
            {
                case "OPC Expert UA Server":
                    return "OPC Expert Classic Server";
                case "OPC Expert Rest API UA Server":
                    return "OPC Expert Rest API DA Server";
                case "OPC Expert MQTT UA Broker":
                    return "OPC Expert MQTT DA Broker";
                case "OPC Expert Simulation Server":
                    return "OPC Expert Simulation DA Server";
                case "OPC Expert File Server":
                    return "OPC Expert File DA Server";
                case "SelvaRo OPC UA Server":
                    return "SelvaRo OPC DA Server";

                case "OPC Expert PerfMon Server":
                    break;
                case "OPC Expert Modbus Slave UA Server":
                    return "OPC Expert Modbus Slave DA Server";
            }
            return null;
        }

        /// <summary>
        /// Plugin path, relative to the install folder, for each known service. Unknown names get
        /// null.
        /// </summary>
        string GetDLLPath(string service_name)
        {
            switch (service_name)
            {
                case "OPC Expert UA Server":
                    return "Datapool.dll";
                case "OPC Expert Rest API UA Server":
                    return Path.Combine("OPC Expert Rest API Server", "OPC Expert Rest API Plugin.dll");
                case "OPC Expert MQTT UA Broker":
                    return Path.Combine("OPC Expert MQTT Broker", "MQTT Broker Plugin.dll");
                case "OPC Expert Simulation Server":
                    return Path.Combine("OPC Expert Simulation Server", "Bridge.dll");
                case "OPC Expert File Server":
                    return Path.Combine("FileServer", "File Server.dll");
                case "SelvaRo OPC UA Server":
                    return "SelvaRo.dll";

                case "OPC Expert PerfMon Server":
                    break;
            }
            return null;
        }
        void ReInstallExpertService(CriticalSettingsConfiguration critical, ServiceController controller, string path)
        {
            try
            {
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Stops the service if it is running, then uninstalls it, escalating at each step.
        /// Stopping tries UpdateFunctions.StopService, then starts "sc stop" without waiting, and
        /// kills the service process if the status does not read Stopped. Uninstalling tries
        /// UpdateFunctions.UninstallService, then runs "sc delete". If the service is still
        /// registered, it force-kills every process with the service's image name and checks again.
        /// Outcomes are status rows, and exceptions are logged.
        /// </summary>
        void UninstallSingleService(ServiceController service)
        {
            if (service.Status != ServiceControllerStatus.Stopped)
            {


                UpdateStatus("- Attempting to stop service \"{0}\"", service.ServiceName);
                try
                {
                    if (UpdateFunctions.StopService(service))
                    {
                        UpdateStatus("- Successfully stopped service \"{0}\"", service.ServiceName);

                    }
                    else
                    {
                        // Double quotes are stripped from the name so they cannot break the quoted
                        // sc argument.
                        Process.Start(@"sc", $"stop \"{service.ServiceName.Replace("\"", string.Empty)}\"");

                        if (service.Status == ServiceControllerStatus.Stopped)
                        {
                            UpdateStatus("- Successfully stopped service \"{0}\"", service.ServiceName);
                        }
                        else
                        {
                            UpdateStatus("- Could not stop service \"{0}\"", true, service.ServiceName);
                            KillSingleProcess(service);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception leads to a kill only when a process is still found for the
                    // service.
                    if (UpdateFunctions.GetProcessByService(service) != null)
                    {
                        UpdateStatus("- Could not stop service \"{0}\". Error message: {1}", true, service.ServiceName, ex.Message);
                        KillSingleProcess(service);
                    }
                }
                UpdateStatus("- Finished stopping service \"{0}\"", service.ServiceName);
            }

            try
            {
                UpdateStatus("Attempting to uninstall service \"{0}\"", service.ServiceName);
                if (UpdateFunctions.UninstallService(service, LogPath))
                {
                    UpdateStatus("- Successfully uninstalled service \"{0}\"", service.ServiceName);

                }
                else
                {
                    using (Process process = new Process())
                    {
                        // Stop the process from opening a new window
                        process.StartInfo.UseShellExecute = false;

                        // Setup executable and parameters
                        process.StartInfo.FileName = "sc";
                        // UseShellExecute false with CreateNoWindow runs sc without a window, and
                        // WaitForExit lets the following check see its result.
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.Arguments = $"delete \"{service.ServiceName.Replace("\"", string.Empty)}\"";
                        process.Start();
                        process.WaitForExit();
                    }

                    if (!UpdateFunctions.ServiceInstalled(service.ServiceName))
                    {
                        UpdateStatus("- Successfully uninstalled service \"{0}\"", service.ServiceName);
                    }

                    else
                    {
                        using (Process process = new Process())
                        {
                            // Stop the process from opening a new window
                            process.StartInfo.UseShellExecute = false;

                            // Setup executable and parameters
                            process.StartInfo.FileName = "taskkill";
                            process.StartInfo.CreateNoWindow = true;
                            // taskkill -F -IM terminates every process with that image name, not
                            // only this service's. No further delete is issued before the second
                            // check.
                            process.StartInfo.Arguments = $"-F -IM \"{Path.GetFileName(UpdateFunctions.GetServiceInstallPath(service.ServiceName))}\"";
                            process.Start();
                            process.WaitForExit();
                        }
                        if (!UpdateFunctions.ServiceInstalled(service.ServiceName))
                        {
                            UpdateStatus("- Successfully uninstalled service \"{0}\"", service.ServiceName);
                        }
                        else
                        {

                            UpdateStatus("- Could not uninstall service \"{0}\"", true, service.ServiceName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }

            UpdateStatus("- Finished uninstalling service \"{0}\"", service.ServiceName);
        }

        /// <summary>
        /// Uninstalls the services one after another. An empty sequence only adds a status row.
        /// </summary>
        void UninstallServices(IEnumerable<ServiceController> services)
        {
            try
            {
                if(services.Count() == 0)
                {
                    UpdateStatus("- No services installed");
                    return;
                }

                foreach (ServiceController service in services)
                {
                        UninstallSingleService(service);

                }
            }
            catch(Exception ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Captures what ReInstallExpertServices will need before anything is removed. First it
        /// records the account of every service while they are still registered, then it kills the
        /// application's processes and reads each service's configuration file. Finally it
        /// uninstalls all the services.
        /// </summary>
        Dictionary<ServiceController, string> UninstallExpertServices(out Dictionary<ServiceController, string> usernames)
        {
            Dictionary<ServiceController, string> configurations = new Dictionary<ServiceController, string>();
            usernames = new Dictionary<ServiceController, string>();
            try
            {
                var services = UpdateFunctions.GetExpertControllers().ToList();
                foreach(ServiceController service in services)
                {
                    usernames[service] = GetServiceUsername(service);
                }
                KillExpertProcesses();

                UpdateStatus("Attempting to uninstall OPC Expert services");
                foreach (var service in services)
                {
                    // The configuration path is derived from the install path. A leading quote is
                    // removed and the file name dropped. One more level is dropped when the folder
                    // is the resources folder tested below. Then Settings and the configuration
                    // file name are appended. Any exception in this loop skips UninstallServices
                    // for every service.
                    var service_path = UpdateFunctions.GetServiceInstallPath(service.ServiceName);
                    if (service_path.StartsWith(@""""))
                    {
                        service_path = service_path.Remove(0,1);
                    }
                    service_path = Path.GetDirectoryName(service_path);
                    if (service_path.EndsWith("Expert Resources"))
                    {
                        service_path = Path.GetDirectoryName(service_path);
                    }
                    service_path = Path.Combine(service_path, "Settings", "Expert Configuration.xml");
                    // Only existing files are read. A service without one is still uninstalled,
                    // but it gets no configuration entry and so is not reinstalled.
                    if (File.Exists(service_path))
                    {
                        WriteLog("Configuration file exists, attempting to read contents from \"" + service_path + "\"");
                        try
                        {
                            configurations[service] = File.ReadAllText(service_path);
                            WriteLog("Successfully read contents from \"" + service_path + "\"");
                        }
                        catch (Exception ex)
                        {
                            WriteLog(string.Format("An error occured while reading contents from \"{0}\". Error: {1}",service_path,ex));
                        }
                        WriteLog("Finished reading contents from \"" + service_path + "\"");
                    }
                }
                UninstallServices(services);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
            UpdateStatus("- Finished uninstalling OPC Expert services");
            return configurations;
        }
        /// <summary>
        /// Older variant that stops each service, records successful uninstalls in
        /// UninstalledServices and clears FullySuccesfulUpdate on failure. A service that cannot be
        /// stopped is killed and skipped.
        /// </summary>
        void UninstallExpertServicesOLD()
        {
            try
            {
                UpdateStatus("Attempting to uninstall OPC Expert services...");
                int count = 0;
                foreach (var service in UpdateFunctions.GetExpertControllers())
                {
                    var service_name = service.ServiceName;
                    var service_directory = UpdateFunctions.GetServiceInstallPath(service_name);
                    UpdateStatus("- Attempting to uninstall service \"{0}\"", service_name);
                    count++;
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        if (!UpdateFunctions.StopService(service_name))
                        {
                            UpdateStatus("- Could not stop service \"{0}\"", true, service_name);
                            UpdateStatus("- Attemping to kill \"{0}\"", true, service_name);
                            try
                            {
                                if (UpdateFunctions.KillService(service_name))
                                {
                                    UpdateStatus("- Succesfullly killed \"{0}\"", service_name);
                                }
                                else
                                {
                                    UpdateStatus("- Failed to kill \"{0}\"", true, service_name);
                                }
                            }
                            catch (Exception ex)
                            {
                                this.WriteLog(ex);
                                UpdateStatus("- Failed to kill \"{0}\"", true, service_name);
                            }
                            continue;
                        }
                    }

                    if (UpdateFunctions.UninstallService(service, LogPath))
                    {
                        UninstalledServices.Add(service_name);
                        UpdateStatus("- Succesfully uninstalled service \"{0}\"", service_name);
                    }
                    else
                    {
                        FullySuccesfulUpdate = false;
                        UpdateStatus("- Could not uninstall service \"{0}\"", true, service_name);

                    }
                }
                if (count == 0)
                {
                    UpdateStatus("- No services installed");
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
            UpdateStatus("- Finished uninstalling OPC Expert services");
        }

        /// <summary>
        /// Applies the run-as-administrator setting to the installed executable in the destination.
        /// </summary>
        void SetToRunAsAdministrator()
        {
            try
            {
                SetToRunFileAsAdministrator(Path.Combine(ExpertDesinationDirectory, "OPC Expert.exe"));
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }
        /// <summary>
        /// Targets the rescue executable at the fixed Program Files location that
        /// ExtractOPCRescueToProgramFiles writes to.
        /// </summary>
        void SetRescueToRunAsAdministrator()
        {
            try
            {
                string move_to_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "OPC Rescue");
                move_to_folder = Path.Combine(move_to_folder, "OPC Rescue.exe");
                SetToRunFileAsAdministrator(move_to_folder);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }
        /// <summary>
        /// A target that does not exist is skipped without its own status line. An exception adds a
        /// red row and clears FullySuccesfulUpdate, while a false result from
        /// UpdateFunctions.SetRunAsAdministrator is only reported.
        /// </summary>
        void SetToRunFileAsAdministrator(string target_file)
        {
            try
            {
                UpdateStatus("Attempting to set \"{0}\" to run as administrator", Path.GetFileName(target_file));
                if (File.Exists(target_file))
                {
                    if (UpdateFunctions.SetRunAsAdministrator(target_file))
                    {
                        UpdateStatus("- Successfully \"{0}\" to run as administrator", Path.GetFileName(target_file));

                    }
                    else
                    {
                        UpdateStatus("- Could not set \"{0}\" to run as administrator", Path.GetFileName(target_file));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + " Path: \"{0}\"", target_file);
                UpdateStatus("- Unable to set to run as administrator", true, Path.GetFileName(target_file));
                FullySuccesfulUpdate = false;
            }
            UpdateStatus("- Finished setting to run as administrator", Path.GetFileName(target_file));
        }

        /// <summary>
        /// Creates a desktop shortcut named after the target file on the all-users desktop folder
        /// from UpdateFunctions.GetCommonDesktopFolder. An older shortcut of the same name is
        /// deleted first, and the result is judged by checking the .lnk file afterwards. A target
        /// that does not exist only adds a status row; an exception adds a red row and clears
        /// FullySuccesfulUpdate.
        /// </summary>
        void CreateDesktopShortcut(string target_file)
        {
            try
            {
                UpdateStatus("Attempting to create Desktop shortcut for \"{0}\"...", Path.GetFileName(target_file));
                if (string.IsNullOrEmpty(target_file))
                {
                    return;
                }

                string shortcut_name = Path.GetFileNameWithoutExtension(target_file);
                string desktop_file_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), shortcut_name + ".lnk");
                string common_down_loads_folder = UpdateFunctions.GetCommonDesktopFolder();
                string public_desktop_file_path = Path.Combine(common_down_loads_folder, shortcut_name + ".lnk");

                if (File.Exists(target_file))
                {
                    if (File.Exists(public_desktop_file_path))
                    {
                        UpdateStatus("- Attempting to delete existing Desktop shortcut for \"{0}\"", Path.GetFileName(target_file));
                        File.Delete(public_desktop_file_path);

                        if (!File.Exists(public_desktop_file_path))
                        {
                            UpdateStatus("- Successfully deleted existing Desktop shortcut");
                        }
                        else
                        {

                            UpdateStatus("- Could not delete existing Desktop shortcut", true);
                        }
                    }

                    // CreateShortcut logs its own failures without throwing, so success is judged
                    // by the file check below.
                    CreateShortcut(shortcut_name, common_down_loads_folder, target_file);

                    if (File.Exists(public_desktop_file_path))
                    {
                        UpdateStatus("- Desktop shortcut created for \"{0}\"", target_file);

                    }
                    else
                    {
                        UpdateStatus("- Unable to create Desktop shortcut for \"{0}\"", target_file);

                    }
                }
                else
                {
                    UpdateStatus("- Unable to create desktop shortcut, target file does not exist \"{0}\"", target_file);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
                UpdateStatus("- Unable to create desktop shortcut", true);
                FullySuccesfulUpdate = false;

            }
            UpdateStatus("- Finished creating desktop shortcut");
        }

        /// <summary>
        /// Shortcut to the rescue executable at its fixed Program Files path.
        /// </summary>
        void CreateOPCRescueDesktopShortcut()
        {
            string move_to_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "OPC Rescue");
            move_to_folder = Path.Combine(move_to_folder, "OPC Rescue.exe");
            CreateDesktopShortcut(move_to_folder);
        }
        /// <summary>
        /// When the move option is off, the shortcut targets SourceExpertPath itself, which for a
        /// zip source is the archive path.
        /// </summary>
        void CreateOPCExpertDesktopShortcut()
        {
            CreateDesktopShortcut(cb_move_to_folder.Checked ? Path.Combine(ExpertDesinationDirectory, "OPC Expert.exe") : SourceExpertPath);
        }
        /// <summary>
        /// Older variant of MoveLogFolder without status rows.
        /// </summary>
        void MoveLogFolderOLD()
        {
            if (string.IsNullOrEmpty(LogPath))
            {
                LogPath = GetLogPath();
            }
            string log_destination = Path.GetDirectoryName(CreateMovingLogPath(ExpertDesinationDirectory));

            if (DirectoryMove(Path.GetDirectoryName(LogPath), log_destination))
            {
                LogPath = Path.Combine(log_destination, Path.GetFileName(LogPath));
            }
            else
            {
                FullySuccesfulUpdate = false;
                UpdateStatus("Unable to move \"Log Files\" to destination folder", true);
            }
        }
        /// <summary>
        /// Moves the folder holding the log file to a Log Files folder under the destination and
        /// repoints LogPath there. With destination "C:\P\App", the target folder is "C:\P\App\Log
        /// Files". WriteLog opens and closes the file for each entry, so no handle stays open on
        /// the old folder during the move.
        /// </summary>
        void MoveLogFolder()
        {
            if (string.IsNullOrEmpty(LogPath))
            {
                LogPath = GetLogPath();
            }
            string log_destination = Path.GetDirectoryName(CreateMovingLogPath(ExpertDesinationDirectory));
            UpdateStatus("Attempting to move \"{0}\" to \"{1}\"", LogPath, log_destination);
            if (DirectoryMove(Path.GetDirectoryName(LogPath), log_destination))
            {
                LogPath = Path.Combine(log_destination, Path.GetFileName(LogPath));
                UpdateStatus("- Successfully moved \"{0}\" to \"{1}\"", LogPath, log_destination);
            }
            else
            {
                FullySuccesfulUpdate = false;
                UpdateStatus("- Unable to move \"{0}\" to \"{1}\"", true, LogPath, log_destination);

            }
            UpdateStatus("- Finished moving \"{0}\"", Path.GetFileName(LogPath));
        }
        /// <summary>
        /// Deletes the relative extraction folder with its contents. When the folder does not
        /// exist, nothing is reported.
        /// </summary>
        void RemoveTempFolder()
        {
            try
            {
                if (!Directory.Exists(this.TempFolder))
                {
                    return;
                }
                UpdateStatus("Attempting to delete temporary folder");
                Directory.Delete(this.TempFolder, true);
                UpdateStatus("- Succesfully deleted temporary folder");
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
                UpdateStatus("Could not delete \"{0}\"", true, TempFolder);
            }
        }
        /// <summary>
        /// Writes the rescue executable from this program's embedded resources into its own folder
        /// under Program Files. An existing file there is kept, not overwritten. Status rows name
        /// the parent folder, not the exact file path.
        /// </summary>
        void ExtractOPCRescueToProgramFiles()
        {
            string file_name = "OPC Rescue.exe";
            string folder_name = Path.GetFileNameWithoutExtension(file_name);
            try
            {
                string move_to_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), folder_name);
                if (!Directory.Exists(move_to_folder))
                {
                    Directory.CreateDirectory(move_to_folder);
                }

                string file_path = Path.Combine(move_to_folder, file_name);
                if (File.Exists(file_path))
                {
                    UpdateStatus("- File already exists \"{0}\"", file_path);
                }
                else
                {
                    File.WriteAllBytes(file_path, Properties.Resources.OPC_Rescue);
                    if (File.Exists(file_path))
                    {
                        UpdateStatus("- Successfully extracted \"{0}\" to \"{1}\"", folder_name, Path.GetDirectoryName(move_to_folder));
                    }
                    else
                    {
                        UpdateStatus("- Could not successfully extract \"{0}\" to \"{1}\"", folder_name, Path.GetDirectoryName(move_to_folder));
                    }
                }



            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
                UpdateStatus("- Unable to move \"{0}\" ", true,file_name);
            }
            UpdateStatus("- Finished moving \"{0}\" to destination folder", file_name);
        }


        /// <summary>
        /// Finds a loose rescue executable and moves it to its Program Files folder. The first
        /// candidate is in this program's folder. Path.Combine returns a rooted second argument
        /// unchanged, so once that copy is found the destination test checks the same file.
        /// Otherwise the temp folder, the source's folder and finally this program's folder are
        /// tried. If the Program Files folder cannot be created, the destination or this program's
        /// folder is used. If the target already exists, the source copy is deleted instead of
        /// moved.
        /// </summary>
        void MoveOPCRescueToProgramFiles()
        {
            string file_name = "OPC Rescue.exe";
            try
            {
                string file_path = file_name;
                if (File.Exists(Path.Combine(GetAssemblyFolder(), file_name)))
                {
                    file_path = Path.Combine(GetAssemblyFolder(), file_name);
                }
                if (!string.IsNullOrEmpty(ExpertDesinationDirectory) && File.Exists(Path.Combine(ExpertDesinationDirectory, file_path)))
                {
                    file_path = Path.Combine(ExpertDesinationDirectory, file_path);
                }
                else if (ExtractedExpertSource && File.Exists(Path.Combine(TempFolder, file_path)))
                {
                    file_path = Path.Combine(TempFolder, file_name);
                }
                else if (!string.IsNullOrEmpty(SourceExpertPath))
                {
                    file_path = Path.Combine(Path.GetDirectoryName(SourceExpertPath), file_name);
                }
                else
                {
                    file_path = Path.Combine(GetAssemblyFolder(), file_name);
                }

                string file_name_no_ext = Path.GetFileName(file_path);
                UpdateStatus("Attempting to move \"{0}\" to Program Files folder...", file_name_no_ext);


                if (!File.Exists(file_path))
                {
                    UpdateStatus("- File \"{0}\" does not exist", file_path);
                    return;
                }

                string move_to_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Path.GetFileNameWithoutExtension(file_path));
                if (!Directory.Exists(move_to_folder))
                {
                    Directory.CreateDirectory(move_to_folder);
                }

                if (!Directory.Exists(move_to_folder))
                {
                    if (!string.IsNullOrEmpty(ExpertDesinationDirectory))
                    {
                        move_to_folder = ExpertDesinationDirectory;
                    }
                    else
                    {
                        move_to_folder = GetAssemblyFolder();
                    }
                }

                string file_destination = Path.Combine(move_to_folder, "OPC Rescue.exe");

                if (File.Exists(file_destination))
                {
                    UpdateStatus("- File already exists \"{0}\"", file_destination);
                    try
                    {
                        File.Delete(file_path);
                    }
                    catch (Exception ex)
                    {
                        this.WriteLog(ex);
                        UpdateStatus("- Could not delete source file \"{0}\"", true, file_path);
                    }
                }
                else
                {
                    File.Move(file_path, file_destination);
                    UpdateStatus("- Successfully moved \"{0}\" to \"{1}\"", file_name_no_ext, Path.GetDirectoryName(move_to_folder));
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
                UpdateStatus("- Unable to move \"{0}\" ", true, file_name);
            }
            UpdateStatus("- Finished moving \"{0}\" to destination folder", file_name);
        }


        /// <summary>
        /// Moves ReadMe.txt and the new executable (the extracted copy for a zip) into the
        /// destination. Returns false without doing anything when the source already is the
        /// installed executable.
        /// </summary>
        bool MoveOPCExpertToDestinationDirectory()
        {
            if (SourceExpertPath != Path.Combine(ExpertDesinationDirectory, "OPC Expert.exe"))
            {
                MoveReadMeFile(ExpertDesinationDirectory, !ExtractedExpertSource ? SourceExpertPath : ExtractedSourceExpertPath);
                return MoveToDestiantionDirectory(ExpertDesinationDirectory, !ExtractedExpertSource ? SourceExpertPath : ExtractedSourceExpertPath);
            }
            return false;
        }
        /// <summary>
        /// Moves one file into directory_path, creating the folder and deleting any file of the
        /// same name first. Returns true only when the file exists at the target afterwards. A null
        /// or empty source returns false, and a failed move adds a red row and clears
        /// FullySuccesfulUpdate.
        /// </summary>
        bool MoveToDestiantionDirectory(string directory_path, string source_path)
        {
            bool return_value = false;
            try
            {
                if (string.IsNullOrEmpty(source_path))
                {
                    return return_value;
                }
                string file_name = Path.GetFileName(source_path);
                UpdateStatus("Attempting to move \"{1}\" to destination folder \"{0}\"...", directory_path, file_name);
                Directory.CreateDirectory(directory_path);

                if (File.Exists(source_path))
                {
                    string directory_file_path = Path.Combine(directory_path, file_name);
                    try
                    {
                        if (File.Exists(directory_file_path))
                        {
                            File.Delete(directory_file_path);
                        }
                        File.Move(source_path, directory_file_path);

                        if (File.Exists(directory_file_path))
                        {
                            return_value = true;
                            UpdateStatus("- Moved \"{0}\" to \"{1}\"", file_name, directory_file_path);

                        }
                        else
                        {
                            UpdateStatus("- Unable to move \"{0}\" to \"{1}\"", true, file_name, directory_file_path);
                        }
                    }
                    catch (Exception ex)
                    {
                        UpdateStatus("- Unable to move \"{0}\" to \"{1}\"", true, file_name, directory_file_path);

                        this.WriteLog(ex);
                        FullySuccesfulUpdate = false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
                return_value = false;
            }
            UpdateStatus("- Finished moving files to destination folder");
            return return_value;
        }

        /// <summary>
        /// Copying counterpart of MoveToDestiantionDirectory. It overwrites the target, leaves the
        /// source in place and clears FullySuccesfulUpdate when the copy throws.
        /// </summary>
        void CopyToDestinationDirectory(string directory_path, string source_path)
        {
            try
            {
                if (string.IsNullOrEmpty(source_path))
                {
                    return;
                }
                UpdateStatus("Attempting to copy files to destination folder \"{0}\"...", directory_path);
                Directory.CreateDirectory(directory_path);
                if (File.Exists(source_path))
                {
                    string directory_file_path = Path.Combine(directory_path, Path.GetFileName(source_path));
                    try
                    {
                        File.Copy(source_path, directory_file_path, true);

                        if (File.Exists(directory_file_path))
                        {
                            UpdateStatus("- Copied \"{0}\" to \"{1}\"", source_path, directory_file_path);

                        }
                        else
                        {
                            UpdateStatus("- Unable to copy \"{0}\" to \"{1}\"", true, source_path, directory_file_path);
                        }
                    }
                    catch (Exception ex)
                    {
                        UpdateStatus("- Unable to copy \"{0}\" to \"{1}\"", true, source_path, directory_file_path);

                        this.WriteLog(ex);
                        FullySuccesfulUpdate = false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
            UpdateStatus("- Finished copying files to destination folder");
        }

        /// <summary>
        /// Copies the source into the default install folder and moves the other items beside the
        /// source there through MoveRetainedFiles. It then points the static
        /// ExpertDesinationDirectory at the copied file's path, not at a folder. Any exception,
        /// including File.Copy meeting an existing target without the overwrite flag, ends the
        /// method with only a log entry.
        /// </summary>
        void CopyExpertProgramFilesFolder()
        {
            try
            {
                if (string.IsNullOrEmpty(SourceExpertPath))
                {
                    return;
                }
                var base_destination_folder = Environment.GetEnvironmentVariable("ProgramFiles");

                var destination_folder = Path.Combine(base_destination_folder, "OPC Expert");
                Directory.CreateDirectory(destination_folder);

                var destination_folder_file = Path.Combine(destination_folder, Path.GetFileName(SourceExpertPath));
                if (File.Exists(destination_folder_file))
                {
                    File.Copy(SourceExpertPath, destination_folder_file);
                }
                MoveRetainedFiles(destination_folder);
                ExpertDesinationDirectory = Path.Combine(destination_folder, Path.GetFileName(SourceExpertPath));
                File.Copy(SourceExpertPath, ExpertDesinationDirectory);
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
        }

        /// <summary>
        /// Takes ReadMe.txt from the folder of source_path and moves it into directory_path,
        /// replacing any existing one. A source folder without a ReadMe is ignored.
        /// </summary>
        void MoveReadMeFile(string directory_path, string source_path)
        {
            try
            {
                if (string.IsNullOrEmpty(source_path))
                {
                    return;
                }
                source_path = Path.Combine(Path.GetDirectoryName(source_path), "ReadMe.txt");

                if (File.Exists(source_path))
                {
                    string readme_path = Path.Combine(directory_path, "ReadMe.txt");
                    if (File.Exists(readme_path))
                    {
                        File.Delete(readme_path);
                    }
                    File.Move(source_path, readme_path);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
        }

        /// <summary>
        /// Removes the value named assembly_path from the current user's Run key and from its
        /// StartupApproved counterpart. Callers pass a process name, so only values with exactly
        /// that name are removed. An absent key makes OpenSubKey return null, and the resulting
        /// exception is only logged.
        /// </summary>
        void RemoveSystemTrayFromStartUp(string assembly_path)
        {
            try
            {

                using (RegistryKey sw = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (sw.GetValue(assembly_path) != null)
                        sw.DeleteValue(assembly_path);
                }

                using (RegistryKey sw = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run", true))
                {
                    if (sw.GetValue(assembly_path) != null)
                        sw.DeleteValue(assembly_path);
                }
                UpdateStatus("- Remove \"{0}\" from Startup folder", Path.GetFileName(assembly_path));
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
        }
        #region Kill Processes
        /// <summary>
        /// Kills each process in turn, disabling its service's startup when it runs as a service.
        /// </summary>
        void KillProcesses(IEnumerable<Process> processes)
        {
            try
            {
                foreach (var process in processes)
                {
                    KillSingleProcess(process);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
        }

        /// <summary>
        /// Kills only the first running process that matches the name. If none is found, nothing
        /// happens.
        /// </summary>
        void KillSingleProcess(string process_name)
        {
            KillSingleProcess(UpdateFunctions.GetRunningProcesses(process_name,true).FirstOrDefault());
        }

        /// <summary>
        /// Older variant that kills by process id without touching service startup.
        /// </summary>
        void KillSingleProcessOLD(Process process)
        {
            if (process == null)
            {
                return;
            }
            try
            {
                UpdateStatus("- Attemping to kill \"{0}\" , Process ID #{1}", process.ProcessName, process.Id);
                if (process.ProcessName == "OPC Expert System Tray")
                {
                    RemoveSystemTrayFromStartUp(process.ProcessName);
                }
                if (UpdateFunctions.KillSingleProcess(process.Id))
                {
                    UpdateStatus("- Succesfully killed \"{0}\"", process.ProcessName);
                }
                else
                {
                    UpdateStatus("- Could not successfully kill \"{0}\"", true, process.ProcessName);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
        }
        void KillSingleProcess(Process process)
        {
            KillSingleProcess(process, true);
        }
        /// <summary>
        /// Before killing, the tray process is removed from startup. When disable is true and the
        /// process is a service, its services are set to disabled. Failures are reported, not
        /// thrown.
        /// </summary>
        void KillSingleProcess(Process process, bool disable)
        {
            if (process == null)
            {
                return;
            }
            try
            {
                UpdateStatus("- Attemping to kill \"{0}\" , Process ID #{1}", process.ProcessName, process.Id);
                if (process.ProcessName == "OPC Expert System Tray")
                {
                    RemoveSystemTrayFromStartUp(process.ProcessName);
                }
                if (disable && UpdateFunctions.IsService(process.Id))
                {
                    DisableServiceStartUp(process);
                }
                if (UpdateFunctions.KillSingleProcess(process))
                {
                    UpdateStatus("- Succesfully killed \"{0}\"", process.ProcessName);
                }
                else
                {
                    UpdateStatus("- Could not successfully kill \"{0}\"", true, process.ProcessName);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
        }

        /// <summary>
        /// Resolves the service's process through UpdateFunctions and kills it, disabling the
        /// service's startup.
        /// </summary>
        void KillSingleProcess(ServiceController service)
        {
            try
            {
                KillSingleProcess(UpdateFunctions.GetProcessByService(service));
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
        }
        #endregion
        /// <summary>
        /// Kills every process that UpdateFunctions reports as belonging to the application,
        /// reporting each one through KillSingleProcess.
        /// </summary>
        void KillExpertProcesses()
        {
            UpdateStatus("Attempting to kill OPC Expert processes");
            try
            {
                var expert_processes = UpdateFunctions.GetExpertProcesses();
                KillProcesses(expert_processes);
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
            UpdateStatus("- Finished killing OPC Expert processes");
        }
        /// <summary>
        /// Older variant that kills by name and clears FullySuccesfulUpdate when a kill fails.
        /// </summary>
        void KillExpertProcessesOLD()
        {
            try
            {
                UpdateStatus("Attempting to kill OPC Expert processes...");
                var expert_processes = UpdateFunctions.GetExpertProcesses();

                if (expert_processes.Count() == 0)
                {
                    UpdateStatus("- No processes running");
                }
                else
                {
                    var names = expert_processes.Select(s => s.ProcessName);
                    foreach (var name in names)
                    {
                        try
                        {
                            if (name == "OPC Expert System Tray")
                            {
                                RemoveSystemTrayFromStartUp(name);
                            }
                            if (UpdateFunctions.KillSingleProcess(name))
                            {
                                UpdateStatus("- Killed process \"{0}\"", name);
                            }
                            else
                            {
                                FullySuccesfulUpdate = false;
                                UpdateStatus("- Unable to kill process \"{0}\"", true, name);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.WriteLog(ex);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
            UpdateStatus("- Finished killing OPC Expert processes...");
        }

        /// <summary>
        /// Sets every service found under the process's name to the disabled start type and reports
        /// each result.
        /// </summary>
        void DisableServiceStartUp(Process process)
        {
            try
            {
                var services = UpdateFunctions.GetServiceControllers(process.ProcessName);
                foreach (var service in services)
                {
                    UpdateStatus("- Process is running as a service under the name \"{0}\"", service.ServiceName);
                    UpdateStatus("- Attempting to change service \"{0}\" start up type to disabled", service.ServiceName);
                    if (UpdateFunctions.DisableService(service))
                    {
                        UpdateStatus("- Changed process's service \"{0}\" start up type to disabled", service.ServiceName);
                    }
                    else
                    {
                        UpdateStatus("- Could not change process's service \"{0}\" start up type to disabled", true, service.ServiceName);
                    }

                    UpdateStatus("- Finished changing service \"{0}\" start up type to disabled", service.ServiceName);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
        }

        /// <summary>
        /// Kills every tray process without status rows. The try surrounds the whole loop, so the
        /// first failure leaves the remaining processes running.
        /// </summary>
        void KillSystemTray()
        {
            try
            {
                var running_processes = Process.GetProcessesByName("OPC Expert System Tray");
                foreach (var run_process in running_processes)
                {
                    run_process.Kill();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        bool StartUnZipFile()
        {
            // Extraction reports through the form, so it starts once the form's handle exists.
            if (!IsHandleCreated)
            {
                // The handler removes itself before retrying, so it fires only once and the second
                // call finds the handle created.
                EventHandler on_handle_created = null;
                on_handle_created = (sender, e) =>
                {
                    HandleCreated -= on_handle_created;
                    StartUnZipFile();
                };
                HandleCreated += on_handle_created;
                return false;
            }
            // A background thread does not keep the process alive at exit. Storing it lets
            // RunUpdate join it. Both paths return false.
            Thread unzip_thread = new Thread(() => StartUnzipFileNew()) 
            {
                IsBackground = true
            };
            UnzipThread = unzip_thread;
            unzip_thread.Start();
            return false;
        }

        /// <summary>
        /// Extraction worker. It disables Start, shows progress and switches the list view to
        /// status rows, then loads the Ionic.Zip library from raw bytes and drives it by
        /// reflection. Only .exe entries whose names are in valid_file_names are extracted into
        /// TempFolder. The main executable sets ExtractedExpertSource, and the rescue executable
        /// checks both rescue options. On success the listing is rebuilt with the earlier check
        /// marks restored, and Start is enabled only when no error occurred.
        /// </summary>
        private void StartUnzipFileNew()
        {
            ToggleButtonProcess(false);
            StartProgressBar();
            SetUpListViewForUpdateProcess();
            UpdateStatus("Attempting to extract source expert file \"{0}\"", Path.GetFileName(SourceExpertPath));
            List<string> valid_file_names = new List<string>() { "OPC Expert.exe", "OPC Rescue.exe" };
            try
            {
                Assembly assembly = Assembly.Load(Program.GetZipAssemblyRaw());
                {
                    Type zip_file_type = assembly.GetType("Ionic.Zip.ZipFile");
                    Type zip_entry_type = assembly.GetType("Ionic.Zip.ZipEntry");

                    // Methods are bound by exact signatures: the static Read(string),
                    // SelectEntries(string), and ZipEntry.Extract(string), which takes the target
                    // folder.
                    MethodInfo zip_file_read = zip_file_type.GetMethod("Read", BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(string) }, null);
                    MethodInfo zip_file_dispose = zip_file_type.GetMethod("Dispose");
                    MethodInfo zip_file_select = zip_file_type.GetMethod("SelectEntries", BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(string) }, null);
                    MethodInfo zip_entry_extract = zip_entry_type.GetMethod("Extract", BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(string) }, null);

                    object zip_file = null;
                    bool error_occured = false;
                    try
                    {
                        // A source file that does not exist leaves zip_file null, which is
                        // reported below as a null read.
                        if (File.Exists(SourceExpertPath))
                        {
                            zip_file = zip_file_read.Invoke(null, new object[] { SourceExpertPath });
                        }
                    }
                    catch(Exception ex)
                    {
                        WriteLog(ex);
                        UpdateStatus("- An error occurred when reading zip file \"{0}\"", SourceExpertPath);
                        UpdateStatus("- Error message: {0}", true, ex.Message);
                        error_occured = true;
                    }

                    if (error_occured)
                    {
                    }
                    else if (zip_file == null)
                    {
                        error_occured = true;
                        UpdateStatus("- Zip file read returned null", true);

                    }
                    else
                    {
                        // The selection text "name = *.exe" picks all executable entries. An
                        // archive with none is treated as an error.
                        var dlls_selected = zip_file_select.Invoke(zip_file, new object[] { "name = *.exe" }) as System.Collections.ICollection;
                        if (dlls_selected.Count == 0)
                        {
                            UpdateStatus("- Zip file does not contain \"OPC Expert.exe\"");
                            UpdateStatus("- Zip file does not contain \"OPC Rescue.exe\"");
                            error_occured = true;
                        }
                        else
                        {
                            string source_name = Path.GetFileName(SourceExpertPath);
                            foreach (var expert_dll in dlls_selected)
                            {
                                var property_type = zip_entry_type.GetProperty("FileName");
                                if (property_type == null)
                                {
                                    continue;
                                }

                                string file_name = (string)property_type.GetValue(expert_dll, null);
                                if (valid_file_names.Contains(file_name))
                                {
                                    string expert_dll_path = Path.Combine(TempFolder, file_name);
                                    // A file left by a previous extraction is deleted first, so
                                    // Extract never meets an existing file.
                                    if (File.Exists(expert_dll_path))
                                    {
                                        File.Delete(expert_dll_path);
                                    }

                                    try
                                    {
                                        zip_entry_extract.Invoke(expert_dll, new object[] { TempFolder });
                                    }
                                    catch (Exception ex)
                                    {
                                        this.WriteLog(ex);
                                        UpdateStatus("- An error occurred when extracting file \"{0}\"", file_name);
                                        UpdateStatus("- Error message: {0}", ex.Message);
                                        error_occured = true;
                                        // The first failed extraction stops the loop and marks the
                                        // whole extraction as failed.
                                        break;
                                    }

                                    if (File.Exists(expert_dll_path))
                                    {
                                        UpdateStatus("- Succesfully extracted \"{0}\" from \"{1}\"", file_name, source_name);
                                        if (file_name == "OPC Expert.exe")
                                        {
                                            ExtractedExpertSource = true;
                                        }
                                        else if (file_name == "OPC Rescue.exe")
                                        {
                                            ToggleRescueCheckBoxes(true);
                                        }
                                    }
                                    else
                                    {
                                        UpdateStatus("- Did not succesfully extract \"{0}\" from \"{1}\"", file_name, source_name);
                                    }
                                }

                            }
                            if (!error_occured)
                            {
                                zip_file_dispose.Invoke(zip_file, null);
                            }
                        }

                    }

                    // The button reflects the outcome immediately; ToggleButtonProcess sets it
                    // again after the progress bar stops.
                    btn_process.Invoke((MethodInvoker)(() =>
                    {
                        btn_process.Enabled = !error_occured;
                    }));
                    if (error_occured)
                    {
                        UpdateStatus("- Failed extracting zip file \"{0}\"", true, Path.GetFileName(SourceExpertPath));
                    }
                    else
                    {
                        UpdateStatus("- Finished extracting zip file \"{0}\"", Path.GetFileName(SourceExpertPath));
                        // Runs on the UI thread, so the nested Invoke inside
                        // SetUpListViewForDeleteFileList executes directly.
                        lv_files.Invoke((MethodInvoker)(() =>
                        {
                            SetUpListViewForDeleteFileList();
                            PopulateListView(ExpertDesinationDirectory);
                            DisplaySavedCheckedListViewFiles();
                        }));
                    }
                    StopProgressBar();
                    ToggleButtonProcess(!error_occured);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
        }

        void ZipExpertLogFiles()
        {
            try
            {
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
        }

        /// <summary>
        /// Creates a .lnk file through the Windows Script Host interop assembly, which is loaded
        /// from raw bytes and used only by reflection. CreateShortcut on a WshShellClass instance
        /// returns an IWshShortcut; its TargetPath is set, and Save writes the file. Errors are
        /// logged and not rethrown, so callers check for the file.
        /// </summary>
        static void CreateShortcut(string shortcutName, string shortcutPath, string targetFileLocation)
        {
            try
            {
                string shortcutLocation = Path.Combine(shortcutPath, shortcutName + ".lnk");

                Assembly assembly = Assembly.Load(Program.GetIWshRuntimeRaw());
                {
                    Type wshShellType = assembly.GetType("IWshRuntimeLibrary.WshShellClass");
                    Type shellLinkType = assembly.GetType("IWshRuntimeLibrary.IWshShortcut");
                    MethodInfo createShortcutFunc = wshShellType.GetMethod("CreateShortcut");
                    MethodInfo saveFunc = shellLinkType.GetMethod("Save");
                    
                    ConstructorInfo shellConstructor = wshShellType.GetConstructor(Type.EmptyTypes);
                    ConstructorInfo linkConstructor = wshShellType.GetConstructor(Type.EmptyTypes);
                    object wshShell = shellConstructor.Invoke(new object[] { });
                    object windowsShortcut = linkConstructor.Invoke(new object[] { });
                    windowsShortcut = createShortcutFunc.Invoke(wshShell, new object[] { shortcutLocation });
                    
                    var targetPathProp = shellLinkType.GetProperty("TargetPath");
                    targetPathProp.SetValue(windowsShortcut, targetFileLocation, null);
                    saveFunc.Invoke(windowsShortcut, null);
                    
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message);
            }
        }

        /// <summary>
        /// Builds the log file path under the destination's Log Files folder. A relative
        /// destination is anchored at this assembly's folder, so "Out" becomes that folder plus
        /// "Out\Log Files" and the fixed log file name.
        /// </summary>
        static string CreateMovingLogPath(string destination)
        {
            string destination_folder = destination;
            if (!Path.IsPathRooted(destination_folder))
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;

                UriBuilder uri = new UriBuilder(codeBase);
                string uri_path = Uri.UnescapeDataString(uri.Path);
                string path = Path.GetDirectoryName(uri_path);
                string append = path + @"\";
                destination_folder = Path.Combine(path, destination_folder);
            }
            destination_folder = Path.Combine(destination_folder, "Log Files");
            return Path.Combine(destination_folder, "OPC Expert Update.log");
        }

        /// <summary>
        /// Creates the log path once through UpdateFunctions.CreateLogPath and caches it in the
        /// static LogPath. After MoveLogFolder reassigns LogPath, the moved path is returned.
        /// </summary>
        static string GetLogPath()
        {
            if (string.IsNullOrEmpty(LogPath))
            {
                LogPath = UpdateFunctions.CreateLogPath("OPC Expert Update.log", new[] { "Log Files" });
            }
            return LogPath;
        }

        /// <summary>
        /// Moves a folder and its contents, returning false only when an exception escapes. A
        /// source that does not exist counts as done. When the destination exists, the folders are
        /// merged: files replace ones of the same name, subfolders are moved across, a name clash
        /// is only printed to the console, and the source is deleted only once empty. Otherwise
        /// Directory.Move moves the folder whole; it cannot cross volumes, and that case returns
        /// false.
        /// </summary>
        static bool DirectoryMove(string source, string destination)
        {
            try
            {
                if (!Directory.Exists(source))
                {
                    return true;
                }

                if (Directory.Exists(destination))
                {
                    DirectoryInfo assembly_directory = new DirectoryInfo(source);
                    foreach (var subFiles in assembly_directory.GetFiles())
                    {
                        try
                        {
                            var new_path = Path.Combine(destination, Path.GetFileName(subFiles.FullName));
                            if (File.Exists(new_path))
                            {
                                File.Delete(new_path);
                            }
                            File.Move(subFiles.FullName, new_path);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }

                    foreach (var dir in assembly_directory.GetDirectories())
                    {
                        try
                        {
                            Directory.Move(dir.FullName, Path.Combine(destination, Path.GetFileName(dir.FullName)));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }

                    if (!assembly_directory.GetFiles().Any() && !assembly_directory.GetDirectories().Any())
                    {
                        Directory.Delete(source);
                    }
                }
                else
                {
                    Directory.Move(source, destination);
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a black status row. The text is not used as a format string in this overload.
        /// </summary>
        void UpdateStatus(string format)
        {
            UpdateStatus(format, false);
        }
        /// <summary>
        /// Posts the row with BeginInvoke, so a worker never waits for the UI thread. The row is
        /// red for errors and is scrolled into view, then the same text is written to the log.
        /// WriteLog treats the text as a format string with no arguments, so text with literal
        /// braces makes string.Format throw there, and the entry reaches only the console.
        /// </summary>
        void UpdateStatus(string format, bool error)
        {
            lv_files.BeginInvoke((MethodInvoker)(() =>
            {
                lv_files.Items.Add(new ListViewItem(format) { ForeColor = error ? System.Drawing.Color.Red : System.Drawing.Color.Black });
                lv_files.Items[lv_files.Items.Count - 1].EnsureVisible();
            }));
            WriteLog(format);
        }

        /// <summary>
        /// With arguments, the text is formatted first. A call with exactly one bool after the
        /// format picks the (string, bool) overload instead.
        /// </summary>
        void UpdateStatus(string format, params object[] obj)
        {
            UpdateStatus(obj == null ? format : string.Format(format, obj), false);
        }
        void UpdateStatus(string format, bool error, params object[] obj)
        {
            UpdateStatus(obj == null ? format : string.Format(format, obj), error);
        }


        /// <summary>
        /// Logs the calling method's name with the exception message only. Called from
        /// PopulateListView, the entry reads "PopulateListView (Function) : " followed by the
        /// message. Frame 1 is the method that called this one.
        /// </summary>
        public void WriteLog(Exception exception)
        {
            WriteLog(new StackTrace().GetFrame(1).GetMethod().Name + " (Function) : {0}", exception.Message);
        }

        /// <summary>
        /// Appends one timestamped line to the log file, creating its folder as needed, and echoes
        /// it to the console. The file is opened and closed for each entry with
        /// FileShare.ReadWrite, so the UI thread and workers can log in turn. Any failure,
        /// including a bad format string, is printed to the console and the entry is dropped.
        /// </summary>
        public static void WriteLog(string format, params object[] obj)
        {
            try
            {
                // Only an explicit null argument array skips formatting. A params call with no
                // arguments passes an empty array, so formatting still runs.
                string message = obj == null ? format : string.Format(format, obj);
                string log_path = GetLogPath();
                string log_directory = Path.GetDirectoryName(log_path);
                if (!Directory.Exists(log_directory))
                {
                    Directory.CreateDirectory(log_directory);
                }

                // LogPath is used directly because GetLogPath has just made sure it is set.
                using (FileStream file_stream = new FileStream(LogPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (StreamWriter writer = new StreamWriter(file_stream))
                    {
                        string entry = DateTime.Now.ToString() + " | " + message;
                        writer.WriteLine(entry);
                        Console.WriteLine(entry);
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
