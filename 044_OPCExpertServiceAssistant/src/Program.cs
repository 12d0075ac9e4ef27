/*
 * Runs a system-tray assistant: the static constructor chooses a timestamped log file, and Main
 * wires assembly resolution, the tray icon and its menu, a ServiceAssistantDialog, timers and WMI
 * watchers before entering a form-less message loop. WMI process and service events are handed to
 * the shared Assistant dialog, which holds the service list. Each time the tray menu opens it is
 * rebuilt from Assistant.ServiceItems, and m_service_items keeps one menu item per service entry.
 * A loading timer cycles m_state through three busy values to animate the icon until UpdateState
 * sets Good or Attention; while busy, the menu and double-click are blocked. Logging goes through
 * WriteLine, which appends to LogPath and echoes to the console.
 */
using LiteInterfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Resources;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Security.Principal;
using System.ServiceProcess;
using LiteInterfaces.Controls;
using LiteInterfaces.Interfaces;
using LiteInterfaces.WCF;
using OPC_Expert_Service_Assistant.Properties;

namespace OPC_Expert_Service_Assistant
{
    static class Program
    {
        #region WCF Server

        /// <summary>
        /// Created once by InitializeWcfServer; keeping the reference keeps its UpdateReceived and
        /// CommandReceived handlers attached for the life of the process.
        /// </summary>
        private static AssistantWcfServer m_wcf_client = null;
        private static int m_wcf_port = 50888;

        #endregion

        #region Members

        public static NotifyIcon NotificationIcon 
        { 
            get; 
            set; 
        }
        public static ServiceAssistantDialog Assistant
        {
            get;
            set;
        }
        /// <summary>
        /// Flipped on each refresh tick so the tray text is rebuilt on every second tick only. It
        /// is volatile because System.Timers.Timer raises Elapsed on thread-pool threads.
        /// </summary>
        private static volatile bool m_text_refresh = false;
        public static string CurrentDirectory
        {
            get;
            set;
        }
        private static Icon m_opc_setup_icon = null;
        /// <summary>
        /// Path of the client executable. When it changes, the setter also caches that file's
        /// assembly version, and GetNotificationText shows it in the tray text.
        /// </summary>
        public static string OpcExpertPath
        {
            get
            {
                return m_expert_path;
            }
            set
            {
                // The version is re-read only when the path changes to an existing file. If the
                // file is missing or reading fails, the catcher absorbs the error and
                // m_expert_assembly_version keeps its earlier value, or stays null.
                if (m_expert_path != value)
                {
                    ExceptionCatcher.TryCatch(() =>
                    {
                        if(File.Exists(value))
                        {
                            m_expert_assembly_version = AssemblyName.GetAssemblyName(value).Version;
                        }
                    });
                }
                m_expert_path = value;
            }
        }
        public static string OpcExpertSetupPath
        {
            get;
            set;
        }
        public static State CurrentState
        {
            get
            {
                return m_state;
            }
        }
        /// <summary>
        /// The icon starts in Good. LoadingThread_Elapsed and UpdateState both write this field,
        /// and IsBusy reads it to block menu opening and double-clicks.
        /// </summary>
        private static State m_state = State.Good;
        /// <summary>
        /// Time each busy icon frame is shown; a full Busy1-Busy2-Busy3 cycle takes 750 ms.
        /// </summary>
        private static int m_loading_interval_ms = 250;
        /// <summary>
        /// Null whenever no busy animation is running. StopLoadingState always sets it back to
        /// null, which lets StartLoadingState create a fresh timer.
        /// </summary>
        private static System.Timers.Timer m_loading_thread = null;
        private static KeyboardListener m_keyboard_listener = null; 
        private static System.Timers.Timer m_refresh_timer = null;
        private static FileSystemWatcher m_file_watcher = null;
        private static Process m_current_process = null;
        private static string m_log_file = null;
        private static ManagementEventWatcher m_process_watcher = null;
        private static ManagementEventWatcher m_service_creation_watcher = null;
        private static ManagementEventWatcher m_service_modification_watcher = null;
        private static ManagementEventWatcher m_service_deletion_watcher = null;
        private static readonly object m_stream_lock = new object();
        /// <summary>
        /// Set to true by M_file_watcher_Deleted when the deleted path equals LogPath.
        /// </summary>
        private static bool m_log_file_delete = false;
        /// <summary>
        /// If this folder exists when the menu is built, the Clean Up Programming entry and its
        /// separator are shown. CleanUpProgrammingDebug deletes the folder's contents.
        /// </summary>
        private static string m_debug_folder = @"C:\Users\example.user\source\repos\OPC Expert 4.8\OPCExpert\bin\Debug";
        /// <summary>
        /// Interval in milliseconds for the refresh timer. Main reads it once, so later changes do
        /// not affect the running timer.
        /// </summary>
        public static int RefreshRate
        {
            get;
            set;
        } = 1000;
        public static bool VsDebuggerExists
        {
            get;
            private set;
        } = ServiceWatcher.VsJitDebuggerExists();
        /// <summary>
        /// Looks up the current process on first access and returns the same cached Process object
        /// after that.
        /// </summary>
        public static Process CurrentProcess
        {
            get
            {
                m_current_process = m_current_process ?? Process.GetCurrentProcess();
                return m_current_process;
            }
        }
        public static string LogPath
        {
            get
            {
                return m_log_file;
            }
            // Setting the path also derives LogDirectory. WriteToFile relies on this to recreate
            // the folder before every write.
            private set
            {
                m_log_file = value;
                LogDirectory = Path.GetDirectoryName(m_log_file);
            }
        }
        public static string LogDirectory
        {
            get;
            private set;
        }

        /// <summary>
        /// Both bitmaps are drawn once by the static constructor with DrawCircle.
        /// </summary>
        public static Image GreenCircle { get; private set; }
        public static Image RedCircle { get; private set; }
        #endregion 

        #region Event Drivers
        private static string m_expert_path;
        private static Version m_expert_assembly_version;
        #endregion

        #region Fields
        /// <summary>
        /// Runs before the first statement of Main. It fixes LogPath, which every WriteLog and
        /// WriteError call needs, and which InitializeLogFileWatcher uses to pick the folder it
        /// watches.
        /// </summary>
        static Program()
        {
            // When another process with this executable's name is running, WinForms is asked to
            // exit. The rest of the constructor still runs.
            if (IsAssistantRunning())
            {
                System.Windows.Forms.Application.Exit();
            }
            string name = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
            string directory = AppContext.BaseDirectory;
            // GetDirectoryName on a path ending in a separator only strips that separator. For
            // example, "D:\Apps\Assistant\" becomes "D:\Apps\Assistant".
            if (directory.EndsWith("\\"))
            {
                directory = Path.GetDirectoryName(directory);
            }
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // A copy run from under the Desktop logs beside itself. Any other copy logs one folder
            // up. For example, with base "D:\Apps\Assistant" and name "Assistant", the log goes to
            // "D:\Apps\Log Files\Assistant\<timestamp> - Assistant.txt".
            if (directory.ToLower().Contains(path.ToLower()))
            {
                // This branch does not create the folder here. WriteToFile creates LogDirectory
                // before its first write.
                LogPath = Path.Combine(AppContext.BaseDirectory, "Log Files", name, string.Format("{0:yyyyMMdd-HHmmss} - {1}.txt", DateTime.Now, name));
            }
            else
            {
                directory = Path.GetDirectoryName(directory);
                directory = Path.Combine(directory, "Log Files", name);
                Directory.CreateDirectory(directory);
                LogPath = Path.Combine(directory, string.Format("{0:yyyyMMdd-HHmmss} - {1}.txt", DateTime.Now, name));
            }
            GreenCircle = DrawCircle(Color.LightGreen);
            RedCircle = DrawCircle(Color.Red);
        }
        /// <summary>
        /// Holds the System Information dialog while it is shown. SystemInformationClick drops it
        /// once it is no longer visible.
        /// </summary>
        private static PropertyValueDialog m_properties_dialog = null;
        private static readonly object m_item_lock = new object();
        /// <summary>
        /// Always true, so opening the menu calls PopulateContextMenu for a full rebuild, and
        /// ServiceCreated and ServiceDeleted return before touching menu items.
        /// </summary>
        private static readonly bool RepopulateMode = true;
        #region Menu Items

        private static ToolStripMenuItem m_start_opc_expert = null;
        private static ToolStripMenuItem m_opc_expert_setup = null;
        private static ToolStripMenuItem m_assistant_menu = null;
        private static ToolStripMenuItem m_enable_start_up = null;
        private static ToolStripSeparator m_first_separator = null;

        private static ToolStripMenuItem m_clean_data_diode = null;
        private static ToolStripMenuItem m_kill_all_services = null;
        private static ToolStripMenuItem m_uninstall_all_services = null;
        private static ToolStripSeparator m_second_separator = null;

        private static ToolStripMenuItem m_no_services_installed = null;
        private static ToolStripSeparator m_third_separator = null;

        private static ToolStripMenuItem m_system_information = null;
        private static ToolStripMenuItem m_windows_tools = null;
        private static ToolStripSeparator m_fourth_separator = null;
        private static ToolStripMenuItem m_clean_up_programming = null;
        private static ToolStripSeparator m_fifth_separator = null;
        private static ToolStripMenuItem m_exit = null;
        /// <summary>
        /// These array initializers run while the menu item fields are still null, so every slot
        /// starts as null. CreateStaticMenuItems fills each slot, and it must run before the arrays
        /// are handed to AddRange.
        /// </summary>
        private static ToolStripItem[] m_first_menu = new ToolStripItem[]
        {
            m_start_opc_expert,
            m_opc_expert_setup,
            m_assistant_menu,
            m_enable_start_up,
            m_first_separator
        };
        private static ToolStripItem[] m_second_menu = new ToolStripItem[]
        {
            m_clean_data_diode,
            m_kill_all_services,
            m_uninstall_all_services,
            m_second_separator
        };
        private static ToolStripItem[] m_bottom_menu = new ToolStripItem[]
        {
            m_third_separator,
            m_system_information,
            m_windows_tools,
            m_fourth_separator,
            m_clean_up_programming,
            m_fifth_separator,
            m_exit
        };
        #endregion
        /// <summary>
        /// Maps each service list entry to its tray menu item, so repeated menu rebuilds reuse the
        /// same item and its event subscriptions. ServiceDeleted removes entries.
        /// </summary>
        private static Dictionary<ServiceListViewItem, ServiceToolStripMenuItem> m_service_items = new Dictionary<ServiceListViewItem, ServiceToolStripMenuItem>();
        #endregion

        #region Application Functions
        /// <summary>
        /// The order of setup matters. The resolve handler is attached first so that later assembly
        /// loads can come from embedded resources. The setup path is found before
        /// InitializeNotifyIcon because finding it loads the icon used by the setup menu item. The
        /// tray icon must exist before StartLoadingState, because UpdateState sets its Icon. The
        /// Assistant must exist before PopulateContextMenu, which reads its Text and ServiceItems.
        /// Any exception is logged, and Main then returns.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                WriteLog("{0} started", AppDomain.CurrentDomain.FriendlyName);
                MacAddressTests();
                CleanUpSystemTray();
                InitializeLogFileWatcher();
                CurrentDirectory = GetCurrentDirectory();
                OpcExpertSetupPath = GetOpcExpertSetupPath(CurrentDirectory);
                OpcExpertPath = GetOpcExpertPath(CurrentDirectory);
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                InitializeNotifyIcon();
                StartLoadingState();
                Assistant = InitializeAssistant();
                Assistant.PreLoad();
                PopulateContextMenu();
                InitializeRefreshTimer(RefreshRate);
                InitializeKeyboardListener();
                // Mono's WMI event watcher throws from its finalizer even when its constructor
                // failed, which ends the process; it exists only on Windows.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    ListenForProcesses();
                    ServiceCreationEventListener();
                    ServiceModifiedEventListener();
                    ServiceDeletedEventListener();
                }
                // A failure here is absorbed so that startup still reaches the message loop.
                ExceptionCatcher.TryCatch(() => Windows.RemovePhantomIcons());
                // Stops the busy animation started before the Assistant was built and shows the
                // normal icon.
                StopLoadingState();
                UpdateState(State.Good);
                InitializeWcfServer();
                // Runs the message loop without a main form. It keeps running until
                // Application.Exit or Environment.Exit, for example from the Exit menu item or
                // CleanShutDown.
                System.Windows.Forms.Application.Run();
            }
            catch (Exception e)
            {
                WriteError(e);
            }

        }

        /// <summary>
        /// Removes the tray icon so it does not linger after the process ends.
        /// </summary>
        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            CloseNotificationIcon();
        }
        /// <summary>
        /// Tries three sources in turn for an assembly the runtime cannot find: an embedded
        /// resource with the simple name, a DLL with that name in the working directory, and
        /// finally LoadFrom on the name with dots and spaces replaced by underscores. For "Foo.Bar,
        /// Version=..., Culture=neutral" these are resource "Foo.Bar", file "Foo.Bar.dll", then
        /// "Foo_Bar". Any exception is logged and the handler returns null.
        /// </summary>
        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // The full display name is cut at its first comma to get the simple name. A bare
                // name has its ".dll" removed instead.
                string resource = (args.Name.Contains(",")) ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", string.Empty);
                string filename = resource + ".dll";
                // Returning null for serializer and satellite resource assemblies reports them as
                // not found, without searching the embedded resources.
                if (resource.Contains("XmlSerializers")
                    || resource.ToLower().Contains(".resources"))
                {
                    return null;
                }
                // As is
                byte[] buffer = ExtractResource(resource);
                if (buffer != null)
                {
                    return Assembly.Load(buffer);
                }
                // Local Directory
                if (File.Exists(filename))
                {
                    return System.Reflection.Assembly.LoadFrom(filename);
                }
                // single dll ILRepack
                resource = resource.Replace(".", "_");
                resource = resource.Replace(" ", "_");
                if (!string.IsNullOrEmpty(resource))
                {
                    return Assembly.LoadFrom(resource);
                }
        
                WriteError(
                    "Assembly resolve path returned was empty from assembly argument name \"{0}\"",
                    args.Name);
            }
            catch (Exception e)
            {
                WriteError(e);
            }

            return null;
        }
        /// <summary>
        /// Returns the bytes stored under that name in the project resources. It returns null when
        /// the entry is missing or empty, or when reading or casting it throws; that last case is
        /// also logged.
        /// </summary>
        private static byte[] ExtractResource(string resource)
        {
            byte[] buffer;
            

            ResourceManager manager = new ResourceManager("OPC_Expert_Service_Assistant.Properties.Resources", Assembly.GetExecutingAssembly());

            try
            {
                buffer = (byte[])manager.GetObject(resource);
            }
            catch (Exception e)
            {
                WriteError("An error occured while extracting resource \"{0}\"", resource);
                WriteError(e);
                return null;
            }

            if (buffer == null || buffer.Length == 0)
            {
                return null;
            }
            return buffer;
        }
        /// <summary>
        /// Matches other processes by this executable's file name without extension and leaves out
        /// the current process ID. A renamed copy therefore does not count as running.
        /// </summary>
        private static bool IsAssistantRunning()
        {
            // Check for existing
            Process[] known = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location));
            int currentId = Process.GetCurrentProcess().Id;
            return known.Where(i => i.Id != currentId).Any();
        }
        private static string GetCurrentDirectory()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
            string directory = Uri.UnescapeDataString(uri.Path);
            if (Path.GetPathRoot(directory) == directory)
            {
                return directory;
            }
            else
            {
                return Path.GetDirectoryName(directory);
            }
        }
        /// <summary>
        /// Looks in the parent of the given directory, then under Program Files (x86), then under
        /// plain Program Files. If none of these exist it returns the last candidate, so
        /// File.Exists checks elsewhere disable the launch item.
        /// </summary>
        private static string GetOpcExpertPath(string directory)
        {
            string upPath = Path.Combine(Path.GetDirectoryName(directory), "OPC Expert.exe");
            if (File.Exists(upPath))
            {
                return upPath;
            }
            string installPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            installPath = Path.Combine(installPath, "OPC Expert", "OPC Expert.exe");
            if (File.Exists(installPath))
            {
                return installPath;
            }
            else
            {
                // Removing " (x86)" turns the 32-bit Program Files path, which a 32-bit process
                // receives, into the 64-bit one.
                installPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)", string.Empty);
                installPath = Path.Combine(installPath, "OPC Expert", "OPC Expert.exe");
                if(File.Exists(installPath))
                {
                    return installPath;
                }
            }
            // Take a best guess
            return installPath;
        }
        /// <summary>
        /// Unlike the client search, this looks inside the directory itself, in its Expert
        /// Resources subfolder, before trying the install folders. When a candidate exists, its
        /// icon is loaded as a side effect.
        /// </summary>
        private static string GetOpcExpertSetupPath(string directory)
        {
            string upPath = Path.Combine(directory, "Expert Resources", "OPC Expert Setup.exe");
            if (File.Exists(upPath))
            {
                return GetOpcExpertSetupIcon(upPath);
            }
            string installPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            installPath = Path.Combine(installPath, "OPC Expert", "Expert Resources", "OPC Expert Setup.exe");
            if (File.Exists(installPath))
            {
                return GetOpcExpertSetupIcon(installPath);
            }
            else
            {
                installPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)", string.Empty);
                installPath = Path.Combine(installPath, "OPC Expert", "Expert Resources", "OPC Expert Setup.exe");
                if (File.Exists(installPath))
                {
                    return GetOpcExpertSetupIcon(installPath);
                }

            }
            // Take a best guess
            return installPath;
        }
        /// <summary>
        /// Loads the file's shell icon for the setup menu item and returns the path unchanged. If
        /// loading fails, m_opc_setup_icon stays null and the menu item has no image.
        /// </summary>
        private static string GetOpcExpertSetupIcon(string path)
        {
            try
            {
                m_opc_setup_icon = Icon.ExtractAssociatedIcon(path);
            }
            catch (Exception)
            {
                
            }
            return path;
        }
        /// <summary>
        /// Kills every process named "OPC Expert System Tray" except this one. Each kill is
        /// attempted on its own, so one failure does not stop the rest.
        /// </summary>
        private static void CleanUpSystemTray()
        {
            try
            {
                Process[] otherClients = Process.GetProcessesByName("OPC Expert System Tray");
                int currentId = Process.GetCurrentProcess().Id;
                foreach (Process other in otherClients)
                {
                    try
                    {
                        if (other.Id == currentId)
                        {
                            continue;
                        }
                        other.Kill();
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The relative name resolves against the working directory. An existing file is reused as
        /// it is, not overwritten. The name is returned even when writing it failed, with the error
        /// logged.
        /// </summary>
        public static string ExtractConsole()
        {
            string file = "ConsoleAttachment.exe";
            if(File.Exists(file))
            {
                return file;
            }
            try
            {
                File.WriteAllBytes(file, global::OPC_Expert_Service_Assistant.Properties.Resources.ConsoleAttachment);
            }
            catch (Exception e)
            {
                WriteError(e);
            }
            return file;
        }
        #region Menu Functions
        private static void MacAddressTests()
        {
        }
        #endregion
        /// <summary>
        /// Shows the busy icon, kills running client processes, and runs the uninstall-all and
        /// kill-all menu handlers, which PerformClick invokes synchronously. It then deletes every
        /// subfolder and file in the debug folder, ignoring each failed deletion. The icon ends as
        /// Good, or as Attention if anything outside the per-item deletes throws.
        /// </summary>
        private static void CleanUpProgrammingDebug()
        {
            try
            {
                StartLoadingState();
                foreach (Process other in Process.GetProcessesByName("OPC Expert"))
                {
                    other.Kill();
                }
                m_uninstall_all_services.PerformClick();
                m_kill_all_services.PerformClick();

                string directory = m_debug_folder;
                DirectoryInfo dirInfo = new DirectoryInfo(directory);
                foreach (DirectoryInfo di in dirInfo.GetDirectories())
                {
                    try
                    {
                        Directory.Delete(di.FullName, true);
                    }
                    catch (Exception)
                    {

                    }
                }
                foreach (FileInfo fi in dirInfo.GetFiles())
                {
                    try
                    {
                        File.Delete(fi.FullName);
                    }
                    catch (Exception)
                    {

                    }
                }
                UpdateState(State.Good);
            }
            catch (Exception e)
            {
                WriteError(e);
                UpdateState(State.Attention);
            }
        }
        /// <summary>
        /// Elapsed fires on thread-pool threads, so the handlers must not assume they run on the UI
        /// thread.
        /// </summary>
        private static void InitializeRefreshTimer(int rate)
        {
            m_refresh_timer = new System.Timers.Timer();
            m_refresh_timer.Elapsed += M_refresh_timer_Elapsed;
            m_refresh_timer.Interval = rate;
            m_refresh_timer.Enabled = true;
            m_refresh_timer.Start();
        }

        /// <summary>
        /// Each tick refreshes the open dialog and then the tray text. Exceptions are logged so
        /// that a failed tick does not affect the next one.
        /// </summary>
        private static void M_refresh_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                RefreshAssistantDialog();
                RefreshTextInformation();
            }
            catch (Exception catchAll)
            {
                WriteError(catchAll);
            }

        }
        private static void RefreshAssistantDialog()
        {
            // No refresh work is done while the dialog is hidden or minimized.
            if (!Assistant.Visible || Assistant.WindowState == FormWindowState.Minimized)
            {
                return;
            }
            Assistant.RefreshValuesThreadWorkers();
        }

        private static void RefreshTextInformation()
        {
            if (NotificationIcon == null)
            {
                return;
            }
       
            // With the default 1000 ms rate, the tray text is rebuilt every 2000 ms.
            m_text_refresh = !m_text_refresh;

            if (!m_text_refresh)
            {
                // Skip every other refresh for icon text
                return;
            }
            // Locking on the icon keeps overlapping timer callbacks from writing its text at the
            // same time.
            lock (NotificationIcon)
            {
                SetNotifyIconText(NotificationIcon, GetNotificationText());
            }
        }
        /// <summary>
        /// Builds one line each for the client version (when known), machine name, user name and
        /// every local IP address. If any step throws, the text falls back to "OPC Expert".
        /// </summary>
        private static string GetNotificationText()
        {
            try
            {
                StringBuilder text = new StringBuilder();
                if (m_expert_assembly_version != null)
                {
                    text.AppendLine("OPC Expert v." + VersionString(m_expert_assembly_version));
                }

                text.AppendLine("Computer: " + Environment.MachineName);
                text.AppendLine("Username: " + Path.GetFileName(WindowsIdentity.GetCurrent().Name));

                foreach (var ipAddress in LiteInterfaces.Networking.NetworkHelper.GetLocalIPAddressesViaDNS())
                {
                    text.AppendLine(string.Format("IP Address: {0}", ipAddress));
                }
                return text.ToString();
            }
            catch (Exception)
            {

            }
            return "OPC Expert";
        }
        /// <summary>
        /// Treats Build as days counted from the start of year 2000, and Revision as half the
        /// seconds since midnight. For example, Revision 21600 gives 43200 seconds, which is hour
        /// "12" and minute "00". The third field is the year offset from 2000, unpadded, followed
        /// by the two-digit month, so year offset 5 and month 3 give "503".
        /// </summary>
        private static string VersionString(Version version)
        {
            // Returns Major.Minor.YYMM.Day.Hour.Minute
            DateTime buildDate = new DateTime(2000, 1, 1);
            buildDate = buildDate.AddDays(version.Build);
            DateTime buildTime = buildDate.AddSeconds(version.Revision * 2);
            return string.Format("{0}.{1}.{2}.{3:00}.{4:00}.{5:00}",
                version.Major,
                version.Minor,
                (buildTime.Year - 2000).ToString() + buildTime.Month.ToString("00"),
                buildTime.Day,
                buildTime.Hour,
                buildTime.Minute);
        }
        private static void GetSelectedFiles()
        {
        }
        private static void InitializeLogFileWatcher()
        {
            try
            {
                // Three GetDirectoryName calls climb from the log file, past its name folder and
                // the "Log Files" folder, to the folder that holds "Log Files". That folder is
                // watched together with all its subfolders.
                string directory = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(LogPath)));
                WriteLog("Initializing directory watch for \"{0}\"", directory);
                m_file_watcher = new FileSystemWatcher(directory);

                m_file_watcher.NotifyFilter = NotifyFilters.FileName
                                             | NotifyFilters.DirectoryName
                                             | NotifyFilters.Attributes
                                             | NotifyFilters.Size
                                             | NotifyFilters.LastWrite
                                             | NotifyFilters.LastAccess
                                             | NotifyFilters.CreationTime
                                             | NotifyFilters.Security;
                m_file_watcher.Deleted += M_file_watcher_Deleted;
                m_file_watcher.Changed += M_file_watcher_Changed;
                m_file_watcher.Filter = "*.*";
                m_file_watcher.EnableRaisingEvents = true;
                m_file_watcher.IncludeSubdirectories = true;
            }
            catch (Exception e)
            {
                WriteError(e);
            }
        }

        private static void M_file_watcher_Changed(object sender, FileSystemEventArgs e)
        {
            
        }

        /// <summary>
        /// Deleting one of three items, "Log Files", "Settings\Server Cache.xml" or "OPC
        /// Expert.exe.config", makes the handler check whether the other two still exist. If either
        /// is also missing, the process shuts down. Deleting a single item while the other two
        /// remain keeps it running.
        /// </summary>
        private static void M_file_watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                string directory = Path.GetDirectoryName(e.FullPath);
                // e.Name is relative to the watched folder, so only its last part is used to pick
                // the case.
                string name = Path.GetFileName(e.Name);
                switch (name)
                {
                    case "Log Files":
                        string cache = Path.Combine(directory, $@"Settings\Server Cache.xml");
                        if (!File.Exists(cache))
                        {
                            CleanShutDown();
                        }
                        else
                        {
                            string config = Path.Combine(directory, "OPC Expert.exe.config");
                            if (!File.Exists(config))
                            {
                                CleanShutDown();
                            }
                        }
                        break;
                    case "Server Cache.xml":
                        // The cache file sits in Settings, so its parent folder is where the
                        // config and "Log Files" are looked for.
                        string exeConfig = Path.Combine(Path.GetDirectoryName(directory), "OPC Expert.exe.config");
                        if (File.Exists(exeConfig))
                        {
                            string logs = Path.Combine(Path.GetDirectoryName(directory), "Log Files");
                            if (!Directory.Exists(logs))
                            {
                                CleanShutDown();
                            }
                        }
                        else
                        {
                            CleanShutDown();
                        }
                        break;
                    case "OPC Expert.exe.config":
                        string serverCache = Path.Combine(directory, "Settings", "Server Cache.xml");
                        if (!File.Exists(serverCache))
                        {
                            CleanShutDown();
                        }
                        else
                        {
                            string logs = Path.Combine(directory, "Log Files");
                            if (!Directory.Exists(logs))
                            {
                                CleanShutDown();
                            }
                        }
                        break;
                    case "Expert Resources":
                        break;
                    default:
                        if (e.FullPath == LogPath 
                        || name == LogPath)
                        {
                            m_log_file_delete = true;
                        }
                        break;
                }
                
            }
            catch (Exception ex)
            {
                WriteError(ex);
            }
        }

        /// <summary>
        /// The tray icon is disposed before exiting so that no stale icon is left in the tray.
        /// </summary>
        private static void CleanShutDown()
        {
            CloseNotificationIcon();
            Environment.Exit(0);
        }

        private static void ListenForProcesses()
        {
            try
            {
                // Win32_ProcessStartTrace raises one event for each new process.
                // ProcessWatch_EventArrived receives it on a WMI thread.
                m_process_watcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_ProcessStartTrace"));

                //Register for the event.
                m_process_watcher.EventArrived += ProcessWatch_EventArrived;
                m_process_watcher.Start();
            }
            catch (Exception e)
            {
                // As with the service watchers: without WMI (Mono) startup goes on without it.
                m_process_watcher = null;
                WriteError(e);
            }
        }
        private static void ServiceDeletedEventListener()
        {
            try
            {
                // "WITHIN 1" makes WMI poll for service deletions every second, so an event can
                // arrive up to a second after the change.
                m_service_deletion_watcher = new System.Management.ManagementEventWatcher("SELECT * FROM __InstanceDeletionEvent  WITHIN 1 WHERE TargetInstance ISA \"Win32_Service\"");
                m_service_deletion_watcher.EventArrived += ServiceDeletetionWatcher_EventArrived;
                m_service_deletion_watcher.Start();
            }
            catch (Exception e)
            {
                m_service_deletion_watcher = null;
                WriteError(e);
            }
        }
        private static void ServiceModifiedEventListener()
        {
            try
            {
                m_service_modification_watcher = new System.Management.ManagementEventWatcher("SELECT * FROM __InstanceModificationEvent  WITHIN 1 WHERE TargetInstance ISA \"Win32_Service\"");
                m_service_modification_watcher.EventArrived += ServiceModificationWatcher_EventArrived;
                m_service_modification_watcher.Start();
            }
            catch (Exception e)
            {
                m_service_modification_watcher = null;
                WriteError(e);
            }
        }
        private static void ServiceCreationEventListener()
        {
            try
            {
                m_service_creation_watcher = new System.Management.ManagementEventWatcher("SELECT * FROM __InstanceCreationEvent  WITHIN 1 WHERE TargetInstance ISA \"Win32_Service\"");
                m_service_creation_watcher.EventArrived += ServiceCreationWatcher_EventArrived;
                m_service_creation_watcher.Start();
            }
            catch (Exception e)
            {
                m_service_creation_watcher = null;
                WriteError(e);
            }
        }
        /// <summary>
        /// Picks a name from the new Win32_Service instance, trying Name, then DisplayName, then
        /// Description, and gives up if all are empty. It then gets a ServiceController and the
        /// install path and hands both to the Assistant. Errors are logged.
        /// </summary>
        private static void ServiceCreationWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // Extract the new service instance from the event
                using (System.Management.ManagementBaseObject target = e.NewEvent.GetPropertyValue("TargetInstance") as System.Management.ManagementBaseObject)
                {
                    if (target == null)
                    {
                        return;
                    }
                    string name = target.Properties["Name"].Value?.ToString();
                    if (string.IsNullOrEmpty(name))
                    {
                        name = target.Properties["DisplayName"].Value?.ToString();
                    }
                    if (string.IsNullOrEmpty(name))
                    {
                        name = target.Properties["Description"].Value?.ToString();
                    }
                    if (string.IsNullOrEmpty(name))
                    {
                        return;
                    }
                    ServiceController controller = null;
                    try
                    {
                        controller = new ServiceController(name);
                        // Reading ServiceName makes the controller look the service up, so a
                        // lookup failure is raised and logged here.
                        string serviceName = controller.ServiceName;
                    }
                    catch (Exception e2)
                    {
                        WriteError(e2);
                    }
                    if (controller == null)
                    {
                        foreach (var service in ServiceController.GetServices())
                        {
                            if (service.ServiceName == name)
                            {
                                controller = service;
                                break;
                            }
                            controller.Dispose();
                        }
                    }
                    if (controller == null)
                    {
                        controller.Dispose();
                    }
                    else
                    {
                        // The WMI PathName is preferred. If it is empty, the install path is
                        // looked up by service name.
                        string path = target.Properties["PathName"].Value?.ToString();
                        if (string.IsNullOrEmpty(path))
                        {
                            path = ServiceHelper.GetServiceInstallPath(controller.ServiceName);
                        }
                        Assistant.AddService(controller, path);
                    }
                }
            }
            catch (Exception e1)
            {
                WriteError(e1);
            }
        }

        /// <summary>
        /// Uses the same Name, DisplayName, Description fallback as the creation handler, logs the
        /// event, and passes only the name to the Assistant.
        /// </summary>
        private static void ServiceDeletetionWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // Extract the service instance from the event
                using (System.Management.ManagementBaseObject target = e.NewEvent.GetPropertyValue("TargetInstance") as System.Management.ManagementBaseObject)
                {
                    if (target == null)
                    {
                        return;
                    }
                    string name = target.Properties["Name"].Value?.ToString();
                    if (string.IsNullOrEmpty(name))
                    {
                        name = target.Properties["DisplayName"].Value?.ToString();
                    }
                    if (string.IsNullOrEmpty(name))
                    {
                        name = target.Properties["Description"].Value?.ToString();
                    }
                    if (string.IsNullOrEmpty(name))
                    {
                        return;
                    }
                    WriteLog("Service deletion event for \"{0}\"", name);
                    Assistant.ServiceDeleted(name);
                }
            }
            catch (Exception e2)
            {
                WriteError(e2);
            }
        }

        private static void ServiceModificationWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // Extract the service instance from the event
                using (System.Management.ManagementBaseObject target = e.NewEvent.GetPropertyValue("TargetInstance") as System.Management.ManagementBaseObject)
                {
                    if (target == null)
                    {
                        return;
                    }
                    // The WMI object is disposed when this using block ends, so
                    // ServiceModification must take what it needs during the call.
                    Assistant.ServiceModification(target);
                }
            }
            catch (Exception e2)
            {
                WriteError(e2);
            }
        }

        /// <summary>
        /// Sorts each new process: a conhost.exe goes to console-attachment checking with its
        /// parent's ID, a child of a watched service is added as a child process, and anything else
        /// is added with its name. A parent ID that is not boxed as uint causes conhost events to
        /// be dropped, and other processes to be added as plain processes.
        /// </summary>
        private static void ProcessWatch_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                using (e.NewEvent)
                {
                    uint processId;
                    string processName;
                    // PropertyValue for "ProcessID" may be either uint or uint64. One is x32 environment, the other in x64
                    object rawValue = e.NewEvent.Properties["ProcessID"].Value;
                    if (rawValue is uint)
                    {
                        processId = (uint)rawValue;
                    }
                    else
                    {
                        // A non-uint value, such as a 64-bit boxed number, is converted through
                        // its string form. A value above the uint range makes Parse throw, and the
                        // event is then logged and skipped.
                        processId = UInt32.Parse(e.NewEvent.Properties["ProcessID"].Value.ToString());
                    }
                    // For an unsigned ID this check only catches zero.
                    if (processId <= 0)
                    {
                        return;
                    }

                    processName = e.NewEvent.Properties["ProcessName"].Value as string;
                    if (processName == null)
                    {
                        processName = e.NewEvent.Properties["ProcessName"].Value.ToString();
                    }
                    if(processName == "conhost.exe")
                    {
                        rawValue = e.NewEvent.Properties["ParentProcessID"].Value;
                        uint parentProcess;
                        if (rawValue is uint)
                        {
                            parentProcess = (uint)rawValue;
                        }
                        else
                        {
                            return;
                        }
                        Assistant.CheckConsoleApplication((int)parentProcess, (int)processId);
                        return;
                    }

                    rawValue = e.NewEvent.Properties["ParentProcessID"].Value;
                    if(rawValue is uint)
                    {
                        uint parentProcessId = (uint)rawValue;
                        if (Assistant.CheckIfChildProcessOfService((int)parentProcessId))
                        {
                            Assistant.AddChildProcess((int)processId);
                            return;
                        }
                    }

                    Assistant.AddProcess((int)processId, processName);
                }
            }
            catch (Exception e1)
            {
                WriteError(e1);
            }
        }


        /// <summary>
        /// The listener is created once. Removing each handler before adding it keeps repeated
        /// calls from subscribing twice.
        /// </summary>
        private static void InitializeKeyboardListener()
        {
            m_keyboard_listener = m_keyboard_listener ?? new KeyboardListener();
            m_keyboard_listener.KeyDown -= M_keyboard_listener_KeyDown;
            m_keyboard_listener.KeyDown += M_keyboard_listener_KeyDown;
            m_keyboard_listener.KeyUp -= M_keyboard_listener_KeyUp;
            m_keyboard_listener.KeyUp += M_keyboard_listener_KeyUp;

        }

        private static void M_keyboard_listener_KeyUp(object sender, RawKeyEventArgs args)
        {
            try
            {
                KeyboardListener listener = (KeyboardListener)sender;
            }
            catch (Exception e)
            {
                WriteError(e);
            }
        }

        private static void M_keyboard_listener_KeyDown(object sender, RawKeyEventArgs args)
        {
            try
            {
                KeyboardListener listener = (KeyboardListener)sender;
            }
            catch (Exception e)
            {
                WriteError(e);
            }
        }
        /// <summary>
        /// Advances and displays the next busy frame on each 250 ms tick.
        /// </summary>
        private static void LoadingThread_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                m_state = NextLoadingState(m_state);
                UpdateState(m_state);
            }
            catch (Exception e12)
            {
                WriteError(e12);
            }
        }

        /// <summary>
        /// Cycles Busy1 to Busy2 to Busy3 and back to Busy1. Good, Attention and any other value
        /// also map to Busy1, so the first tick after StartLoadingState shows the first frame.
        /// </summary>
        private static State NextLoadingState(State state)
        {
            switch (state)
            {
                case State.Busy1:
                    return State.Busy2;
                case State.Busy2:
                    return State.Busy3;
                case State.Busy3:
                default:
                    return State.Busy1;
            }
        }

        /// <summary>
        /// Does nothing while an enabled timer exists, so nested busy sections do not stack timers.
        /// The icon changes only at the first tick, 250 ms after the start.
        /// </summary>
        public static void StartLoadingState()
        {
            try
            {
                if (m_loading_thread != null &&
                    m_loading_thread.Enabled)
                {
                    return;
                }
                m_loading_thread = new System.Timers.Timer();
                m_loading_thread.Interval = m_loading_interval_ms;
                m_loading_thread.Elapsed += LoadingThread_Elapsed;
                m_loading_thread.Enabled = true;
                m_loading_thread.Start();
            }
            catch (Exception e)
            {
                WriteError(e);
            }
        }
        public static void StopLoadingState()
        {
            if (m_loading_thread == null)
            {
                return;
            }
            try
            {
                m_loading_thread.Enabled = false;
                m_loading_thread.Close();
                m_loading_thread.Dispose();
            }
            catch (Exception e)
            {
                WriteError(e);
            }
            finally
            {
                // Cleared in finally so that a later StartLoadingState builds a new timer even
                // when closing this one threw.
                m_loading_thread = null;
            }
        }
        /// <summary>
        /// Records the state and swaps the icon. Good and Attention also stop the animation timer;
        /// the busy states only change the image. If the tray icon has already been disposed and
        /// cleared, the resulting exception is logged.
        /// </summary>
        public static void UpdateState(State state)
        {
            try
            {
                m_state = state;
                switch (state)
                {
                    case State.Good:
                        {
                            StopLoadingState();
                            NotificationIcon.Icon = Resources.OpcExpert;
                            break;
                        }
                    case State.Attention:
                        {
                            StopLoadingState();
                            NotificationIcon.Icon = Resources.OPC_Expert_System_Tray_Attention;
                            break;
                        }
                    case State.Busy1:
                        {
                            NotificationIcon.Icon = Resources.OPC_Expert_System_Tray_Busy_1_of_3;
                            break;
                        }
                    case State.Busy2:
                        {
                            NotificationIcon.Icon = Resources.OPC_Expert_System_Tray_Busy_3_of_3;
                            break;
                        }
                    case State.Busy3:
                        {
                            NotificationIcon.Icon = Resources.OPC_Expert_System_Tray_Busy_2_of_3;
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                WriteError(e);
            }
        }
        /// <summary>
        /// Only the three animation frames count as busy. Good and Attention do not.
        /// </summary>
        public static bool IsBusy()
        {
            switch(m_state)
            {
                case State.Busy1:
                case State.Busy2:
                case State.Busy3:
                    return true;

            }
            return false;
        }

        public static bool CheckIfStartUp()
        {
            return RegistryHelper.CheckIfStartUp(System.Reflection.Assembly.GetExecutingAssembly());
        }
        /// <summary>
        /// Registers or removes this executable under its assembly name, using the current
        /// executable path. A failure is logged, not thrown.
        /// </summary>
        public static void SetStartup(bool enable)
        {
            Exception e;
            if (!ExceptionCatcher.TryCatch(() => RegistryHelper.SetStartup(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, System.Windows.Forms.Application.ExecutablePath, enable), out e))
            {
                WriteError(e);
            }
        }


        /// <summary>
        /// Recreates the Assistant if it has been disposed, because the box takes its title from
        /// Assistant.Text. Each box disposes itself when it closes or loses focus.
        /// </summary>
        public static void PopUpMessage(string message)
        {
            try
            {
                if (Assistant.IsDisposed)
                {
                    InitializeAssistant();
                }
                PopUpMessageBox messageBox = new PopUpMessageBox(Assistant.Text, message);
                messageBox.Icon = Resources.OpcExpert;
                messageBox.FormClosed += Popup_Box_FormClosed;
                messageBox.LostFocus += Popup_Box_LostFocus;
                messageBox.Show();
            }
            catch (Exception e)
            {
                WriteError(e);
            }
        }

        /// <summary>
        /// Losing focus disposes the box at once, so it disappears as soon as the user clicks
        /// elsewhere.
        /// </summary>
        private static void Popup_Box_LostFocus(object sender, EventArgs e)
        {
            // Treat this as closed
            Popup_Box_FormClosed(sender, null);
        }

        /// <summary>
        /// Only the sender is used, so the null event arguments from the focus handler are
        /// harmless.
        /// </summary>
        private static void Popup_Box_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                PopUpMessageBox messageBox = sender as PopUpMessageBox;
                if (messageBox != null)
                {
                    messageBox.Dispose();
                    messageBox = null;
                }
            }
            catch (Exception e1)
            {
                WriteError(e1);
            }
        }
        #endregion

        #region NotifyIcon
        /// <summary>
        /// Static menu items are created first, because the arrays added below hold them. The
        /// 32-bit ImageList receives service icons later from GetServiceMenuItem. The registry
        /// balloon setting is only logged.
        /// </summary>
        private static void InitializeNotifyIcon()
        {
            CreateStaticMenuItems();
            NotificationIcon = new NotifyIcon()
            {
                Visible = true,
                Icon = Resources.OpcExpert,
                BalloonTipTitle = "OPC Expert",
                BalloonTipText = "OPC Expert Assistant",
                ContextMenuStrip = new ContextMenuStrip()
            };
            SetNotifyIconText(NotificationIcon, GetNotificationText());
            NotificationIcon.ContextMenuStrip.ImageList = new ImageList()
            {
                ColorDepth = ColorDepth.Depth32Bit
            };
            AttachNotificationEvents();
            NotificationIcon.ContextMenuStrip.Items.AddRange(m_first_menu);
            NotificationIcon.ContextMenuStrip.Items.AddRange(m_second_menu);
            NotificationIcon.ContextMenuStrip.Items.Add(m_no_services_installed);
            NotificationIcon.ContextMenuStrip.Items.AddRange(m_bottom_menu);
            try
            {
                if (RegistryHelper.EnabledNotificationIconBalloonToolTip())
                {
                    WriteLog("{0} BalloonTip enabled", typeof(NotifyIcon).Name);
                }
                else
                {
                    WriteLog("{0} BalloonTip NOT enabled", typeof(NotifyIcon).Name);
                }
            }
            catch (Exception e)
            {
                WriteError(e);
            }
        }

        private static void AttachNotificationEvents()
        {
            NotificationIcon.DoubleClick += NotificationIcon_DoubleClick;
            NotificationIcon.MouseClick += NotificationIcon_MouseClick;
            NotificationIcon.MouseMove += NotificationIcon_MouseMove;
            NotificationIcon.ContextMenuStrip.Opening += ContextMenuStrip_Opening;
        }

        /// <summary>
        /// Creates each fixed menu item, attaches its click action and puts it into its slot in the
        /// three arrays. PopulateContextMenu reuses these same objects every time the menu opens.
        /// </summary>
        private static void CreateStaticMenuItems()
        {
            m_start_opc_expert = new ToolStripMenuItem("Start OPC Expert")
            {
                ToolTipText = "Open OPC Expert Client Application",
                Image = global::OPC_Expert_Service_Assistant.Properties.Resources.OpcExpert.ToBitmap()
            };
            m_start_opc_expert.Click += (s, e) =>
            {
                Process.Start(OpcExpertPath);
            };
            m_assistant_menu = new ToolStripMenuItem("Service Assistant");
            m_assistant_menu.Click += (s, e) =>
            {
                ToggleAssistantShow();
            };
            m_opc_expert_setup = new ToolStripMenuItem("OPC Expert Setup")
            {
                ToolTipText = "Open OPC Expert Client Application",
                Image = m_opc_setup_icon?.ToBitmap()
            };
            m_opc_expert_setup.Click += (s, e) =>
            {
                // The client path is passed in quotes so that a path with spaces, such as
                // "C:\Program Files\OPC Expert\OPC Expert.exe", reaches the setup program as one
                // argument.
                Process.Start(OpcExpertSetupPath, "\"" + OpcExpertPath + "\"");
            };
            m_enable_start_up = new ToolStripMenuItem("Enable On Startup");
            m_enable_start_up.Click += (s, e) =>
            {
                // The action follows the current label: "Enable on Startup" registers the program
                // and "Disable on Startup" removes it. The label itself changes only the next time
                // the menu is rebuilt.
                SetStartup(m_enable_start_up.Text.ToLower().Contains("enable"));
            };
            m_first_menu[0] = m_start_opc_expert;
            m_first_menu[1] = m_opc_expert_setup;
            m_first_menu[2] = m_assistant_menu;
            m_first_menu[3] = m_enable_start_up;
            m_first_separator = new ToolStripSeparator();
            m_first_menu[4] = m_first_separator;

            m_clean_data_diode = new ToolStripMenuItem("Clean Data Diode");
            m_clean_data_diode.Click += (s, e) =>
            {
                Assistant.CleanDataDiode();
            };
            m_kill_all_services = new ToolStripMenuItem("Kill All Services");
            m_kill_all_services.Click += (s, e) =>
            {
                Assistant.KillAllServices();
            };
            m_uninstall_all_services = new ToolStripMenuItem("Uninstall All Services");
            m_uninstall_all_services.Click += (s, e) =>
            {
                try
                {
                    Assistant.UninstallAllServices();
                }
                catch (Exception catchAll)
                {
                    WriteLog(catchAll);
                }
            };
            m_second_menu[0] = m_clean_data_diode;
            m_second_menu[1] = m_kill_all_services;
            m_second_menu[2] = m_uninstall_all_services;
            m_second_separator = new ToolStripSeparator();
            m_second_menu[3] = m_second_separator;

            m_no_services_installed = new ToolStripMenuItem("No services found")
            {
                Enabled = false
            };
            m_system_information = new ToolStripMenuItem("System Information");
            m_system_information.Click += SystemInformationClick;
            m_windows_tools = new ToolStripMenuItem("Windows Tools");
            m_windows_tools.DropDownItems.Add(CreateWindowsToolMenuItem(LiteInterfaces.Windows.Application.TaskManager));
            m_windows_tools.DropDownItems.Add("-"); // Separator
            m_windows_tools.DropDownItems.Add(CreateWindowsToolMenuItem(LiteInterfaces.Windows.Application.Command));
            m_windows_tools.DropDownItems.Add(CreateWindowsToolMenuItem(LiteInterfaces.Windows.Application.EventViewer));
            m_windows_tools.DropDownItems.Add(CreateWindowsToolMenuItem(LiteInterfaces.Windows.Application.MMC));
            m_windows_tools.DropDownItems.Add(CreateWindowsToolMenuItem(LiteInterfaces.Windows.Application.NotepadPlusPlus));
            m_windows_tools.DropDownItems.Add(CreateWindowsToolMenuItem(LiteInterfaces.Windows.Application.PowerShell));
            m_windows_tools.DropDownItems.Add(CreateWindowsToolMenuItem(LiteInterfaces.Windows.Application.RegistryEditor));
            m_windows_tools.DropDownItems.Add(CreateWindowsToolMenuItem(LiteInterfaces.Windows.Application.ResourceMonitor));
            m_windows_tools.DropDownItems.Add(CreateWindowsToolMenuItem(LiteInterfaces.Windows.Application.ServiceManager));

            // Visibility is fixed when the item is created, from whether the debug folder exists
            // at that moment.
            m_clean_up_programming = new ToolStripMenuItem("Clean Up Programming")
            {
                Visible = Directory.Exists(m_debug_folder)
            };
            m_clean_up_programming.Click += (s, e) =>
            {
                CleanUpProgrammingDebug();
                CleanUpProgrammingDebug();
            };
            m_fifth_separator = new ToolStripSeparator()
            {
                Visible = Directory.Exists(m_debug_folder)
            };
            m_exit = new ToolStripMenuItem("Exit");
            m_exit.Click += (s, e) =>
            {
                CloseNotificationIcon();
                Environment.Exit(0);
            };
            m_third_separator = new ToolStripSeparator();
            m_bottom_menu[0] = m_third_separator;
            m_bottom_menu[1] = m_system_information;
            m_bottom_menu[2] = m_windows_tools;
            m_fourth_separator = new ToolStripSeparator();
            m_bottom_menu[3] = m_fourth_separator;
            m_bottom_menu[4] = m_clean_up_programming;
            m_bottom_menu[5] = m_fifth_separator;
            m_bottom_menu[6] = m_exit;
        }

        /// <summary>
        /// Rebuilds the whole menu in this order: first block, then either the disabled "No
        /// services found" entry or the service block, then the bottom block. The kill and
        /// uninstall group is shown only when some service is uninstallable. Services whose entries
        /// are disposed give null and are left out.
        /// </summary>
        private static void PopulateContextMenu()
        {
            NotificationIcon.ContextMenuStrip.Items.Clear();
            NotificationIcon.ContextMenuStrip.Items.AddRange(m_first_menu);

            // These items are enabled only when their executables exist. The double-click handler
            // reads m_start_opc_expert.Enabled to choose between launching the client and showing
            // the dialog.
            m_start_opc_expert.Enabled = File.Exists(OpcExpertPath);
            m_opc_expert_setup.Enabled = File.Exists(OpcExpertSetupPath);
            if (CheckIfStartUp())
            {
                m_enable_start_up.Text = "Disable on Startup";
                m_enable_start_up.ToolTipText = $"Disable {Assistant.Text} from Startup";
            }
            else
            {
                m_enable_start_up.Text = "Enable on Startup";
                m_enable_start_up.ToolTipText = $"Enable {Assistant.Text} from Startup";
            }
            m_clean_data_diode.Visible = true;
            if (Assistant.ServiceItems.Count == 0)
            {
                NotificationIcon.ContextMenuStrip.Items.Add(m_no_services_installed);
            }
            else
            {
                if (Assistant.ServiceItems.Any(i => i.Value.ServiceWatcher.Uninstallable))
                {
                    NotificationIcon.ContextMenuStrip.Items.AddRange(m_second_menu);
                }
                foreach (var item in Assistant.ServiceItems)
                {
                    var menuItem = GetServiceMenuItem(item.Value);
                    if (menuItem != null)
                    {
                        menuItem.UpdateDropDownItems();
                        NotificationIcon.ContextMenuStrip.Items.Add(menuItem);
                    }
                }
            }
            NotificationIcon.ContextMenuStrip.Items.AddRange(m_bottom_menu);

        }
        /// <summary>
        /// Updates visibility and labels on the existing items instead of rebuilding them. It is
        /// reached only when RepopulateMode is false. Unlike the rebuild, it hides the launch items
        /// when their files are missing, rather than disabling them.
        /// </summary>
        private static void UpdateContextMenu()
        {
            m_start_opc_expert.Visible = File.Exists(OpcExpertPath);
            m_opc_expert_setup.Visible = File.Exists(OpcExpertSetupPath);
            m_assistant_menu.Visible = true;
            if (CheckIfStartUp())
            {
                m_enable_start_up.Text = "Disable on Startup";
                m_enable_start_up.ToolTipText = $"Disable {Assistant.Text} from Startup";
            }
            else
            {
                m_enable_start_up.Text = "Enable on Startup";
                m_enable_start_up.ToolTipText = $"Enable {Assistant.Text} from Startup";
            }
            m_clean_data_diode.Visible = Assistant.HasDataDiode();
            if (Assistant.ServiceItems.Count == 0)
            {
                m_kill_all_services.Visible = false;
                m_uninstall_all_services.Visible = false;
                m_second_separator.Visible = false;
                m_no_services_installed.Visible = true;
            }
            else
            {
                // Lazy but updating kill and uninstall button will happen when the respective service is updated
                var uninstallable = Assistant.ServiceItems.Any(i => i.Value.ServiceWatcher.Uninstallable);
                m_kill_all_services.Visible = uninstallable;
                m_uninstall_all_services.Visible = uninstallable;
                m_second_separator.Visible = uninstallable;
                foreach (var item in Assistant.ServiceItems)
                {
                    var menuItem = GetServiceMenuItem(item.Value);
                    menuItem.UpdateDropDownItems();
                    menuItem.Visible = true;
                }
            }
        }

        /// <summary>
        /// Returns null for a null or disposed entry or watcher. Otherwise it creates and caches a
        /// menu item on first request, subscribing the watcher's not-found and deleted events just
        /// that once. When the item has no image, the watcher's icon is appended to the shared
        /// ImageList and its index is used; for example, with three images already present the new
        /// one gets index 3.
        /// </summary>
        private static ServiceToolStripMenuItem GetServiceMenuItem(ServiceListViewItem item)
        {
            try
            { 
                if (item == null
                || item.Disposed
                || item.ServiceWatcher.Disposed)
                {
                    return null;
                }
                if (!m_service_items.ContainsKey(item))
                {
                    m_service_items[item] = new ServiceToolStripMenuItem(Assistant, item);
                    item.ServiceWatcher.ServiceNotFound += ServiceDeleted;
                    item.ServiceWatcher.ServiceDeleted += ServiceDeleted;
                }

                var result = m_service_items[item];

                if(result.Image == null 
                && item.ServiceWatcher.Icon != null)
                {
                    try
                    {
                        var imageList = NotificationIcon.ContextMenuStrip.ImageList;
                        imageList.Images.Add(item.ServiceWatcher.Icon.ToBitmap());
                        result.ImageIndex = imageList.Images.Count -1;
                    }
                    catch (Exception e)
                    {
                        WriteError(e);
                    }
                }
                return result;
            }
            catch (Exception e3)
            {
                WriteError(e3);
            }
            return null;
        }
        private static void ServiceMarkedForDeletion(ServiceWatcher service)
        {
        }
        /// <summary>
        /// While RepopulateMode is true this does nothing, because the menu is rebuilt every time
        /// it opens.
        /// </summary>
        private static void ServiceCreated(ServiceWatcher service)
        {
            try
            {
                if(RepopulateMode)
                {
                    return;
                }
                PopulateContextMenu();
            }
            catch (Exception e)
            {
                WriteError(e);
            }
        }
        /// <summary>
        /// Drops the cached menu item, so the next rebuild creates a fresh one if the service
        /// returns. With RepopulateMode true it stops there, and the next rebuild leaves the
        /// service out.
        /// </summary>
        private static void ServiceDeleted(ServiceWatcher service)
        {
            try
            {
                if (m_service_items.ContainsKey(service.ServiceListViewItem))
                {
                    var menuItem = m_service_items[service.ServiceListViewItem];
                    m_service_items.Remove(service.ServiceListViewItem);
                }
                if (RepopulateMode)
                {
                    return;
                }
                ToolStripMenuItem remove = GetServiceMenuItem(service.ServiceListViewItem);
                NotificationIcon.ContextMenuStrip.Items.Remove(remove);
            }
            catch (Exception e)
            {
                WriteError(e);
            }

        }

        /// <summary>
        /// A dialog that is no longer visible is forgotten and rebuilt with the current system
        /// properties. ShowDialog blocks until the dialog closes, so the next click rebuilds it.
        /// After an error the field is reset.
        /// </summary>
        private static void SystemInformationClick(object sender, EventArgs e)
        {
            try
            {
                if (m_properties_dialog?.Visible == false)
                {
                    m_properties_dialog = null;
                }
                if (m_properties_dialog == null)
                {
                    m_properties_dialog = new PropertyValueDialog();
                    m_properties_dialog.Text = "(" + Environment.MachineName + ") System Information";
                    foreach (KeyValuePair<string, string> pair in LiteInterfaces.Expert.GetSystemProperties())
                    {
                        m_properties_dialog.Add(pair.Key, pair.Value);
                    }
                    m_properties_dialog.ShowDialog();
                }
            }
            catch (Exception catchAll)
            {
                WriteError(catchAll);
                m_properties_dialog = null;
            }
        }

        private static ToolStripMenuItem CreateWindowsToolMenuItem(LiteInterfaces.Windows.Application application)
        {
            // Each item's lambda captures its own application value, and the Tag keeps the same
            // value.
            ToolStripMenuItem tool = new ToolStripMenuItem() { Tag = application };
            tool.Click += (s, e) =>
            {
                LiteInterfaces.Windows.Run(application);
            };
            tool.Text = LiteInterfaces.Windows.Description(application);
            return tool;
        }
        /// <summary>
        /// Assigns the Assistant property itself as well as returning it. That lets PopUpMessage
        /// and ToggleAssistantShow recreate a disposed dialog just by calling it. ServiceCreated is
        /// removed before being added so that it is attached once.
        /// </summary>
        private static ServiceAssistantDialog InitializeAssistant()
        {
            Assistant = new ServiceAssistantDialog()
            {
                ShowInTaskbar = false,
            };
            Assistant.ServiceCreated -= ServiceCreated;
            Assistant.ServiceCreated += ServiceCreated;
            return Assistant;
        }
        /// <summary>
        /// Works as a three-way toggle: show and restore the dialog when it is not loaded, hidden
        /// or minimized; bring it to the front when it is visible but not focused; minimize it when
        /// it already has focus.
        /// </summary>
        private static void ToggleAssistantShow()
        {
            if (Assistant.IsDisposed)
            {
                InitializeAssistant();
            }
            if (!Assistant.Loaded
                || !Assistant.Visible
                || Assistant.WindowState == FormWindowState.Minimized)
            {

                Assistant.Visible = true;
                Assistant.WindowState = FormWindowState.Normal;
                Assistant.Show();
            }
            else if (!Assistant.Focused)
            {
                // TopMost is switched on only long enough to bring the dialog in front of other
                // windows, then restored to its previous value.
                bool tempType = Assistant.TopMost;
                Assistant.TopMost = true;
                Assistant.Focus();
                Assistant.Select();
                Assistant.TopMost = tempType;
            }
            else
            {
                Assistant.WindowState = FormWindowState.Minimized;
            }
        }

        private static void NotificationIcon_MouseMove(object sender, MouseEventArgs e)
        {


        }

        /// <summary>
        /// Cancels opening while busy. Otherwise it rebuilds or updates the items so the menu
        /// reflects the current services.
        /// </summary>
        private static void ContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsBusy())
            {
                e.Cancel = true;
            }
            else if(RepopulateMode)
            {
                PopulateContextMenu();
            }
            else
            {
                UpdateContextMenu();
            }
        }


        private static void NotificationIcon_MouseClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Launches the client when its executable was found at the last menu rebuild, and shows or
        /// toggles the dialog otherwise. Nothing happens while busy.
        /// </summary>
        private static void NotificationIcon_DoubleClick(object sender, EventArgs e)
        {
            if (IsBusy())
            {
                return;
            }
            if (m_start_opc_expert.Enabled)
            {
                m_start_opc_expert.PerformClick();
            }
            else
            {
                ToggleAssistantShow();
            }
        }

        /// <summary>
        /// Hides the icon before disposing it and then clears the property. Later calls find it
        /// null, and the resulting exception is logged.
        /// </summary>
        private static void CloseNotificationIcon()
        {
            try
            {
                NotificationIcon.Visible = false;
                NotificationIcon.Dispose();
                NotificationIcon = null;
            }
            catch (Exception e)
            {
                WriteError(e);
            }
        }
        #endregion

        #region NotifyIcon BalloonTip Text Refresh
        /// <summary>
        /// Writes the NotifyIcon's private text field through reflection, which skips the length
        /// check in the public Text setter, so the multi-line tooltip with several IP addresses can
        /// be set. If the icon is already in the tray, its private UpdateIcon is invoked so the
        /// shell shows the new text.
        /// </summary>
        private static void SetNotifyIconText(NotifyIcon icon, string text)
        {
            Type t = icon.GetType();
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic;
            t.GetField("text", bindingFlags).SetValue(icon, text);
            // Mono's NotifyIcon has no "added" field; it reads the stored text when it shows the tip.
            if (t.GetField("added", bindingFlags)?.GetValue(icon) is bool added && added)
            {
                t.GetMethod("UpdateIcon", bindingFlags).Invoke(icon, new object[] { true });
            }
        }
        #endregion
        private static Bitmap DrawCircle(Color color)
        {
            // A 20-pixel circle inset by 6 pixels on each side is centred in the 32-pixel square,
            // since 6 + 20 + 6 = 32.
            var bmp = new Bitmap(32, 32);
            using (Graphics graph = Graphics.FromImage(bmp))
            using(Brush brush = new SolidBrush(color))
            {
                graph.FillEllipse(brush, 6, 6, 20, 20); 
            }
            return bmp;
        }

        /// <summary>
        /// Creates the server on first use only. Each handler is removed before being added so that
        /// repeated calls do not attach it twice. A failure is logged and startup continues.
        /// </summary>
        private static void InitializeWcfServer()
        {
            try
            {
                m_wcf_client = m_wcf_client ?? new AssistantWcfServer("localhost", 49810);
                m_wcf_client.UpdateReceived -= WcfUpdate;
                m_wcf_client.UpdateReceived += WcfUpdate;
                m_wcf_client.CommandReceived -= WcfCommand;
                m_wcf_client.CommandReceived += WcfCommand;
            }
            catch (Exception e)
            {
                WriteError(e);
            }


        }
        private static object WcfUpdate(string json)
        {
            return null;
        }
        /// <summary>
        /// Logs the command name and argument count and returns null. A null argument array throws,
        /// and the exception is logged.
        /// </summary>
        private static object WcfCommand(string command, params object[] args)
        {
            try
            {
                WriteLog("{0} args: {1}", command, args.Length);
            }
            catch (Exception e)
            {
                WriteError(e);
            }
            return null;
        }

        #region "ILogger" Members
        public static void WriteWarning(object value)
        {
            WriteLine(ILoggerEvents.Warning, value);
        }

        /// <summary>
        /// The format overloads call string.Format before logging, so a format string with
        /// placeholders that do not match its arguments throws to the caller.
        /// </summary>
        public static void WriteWarning(string format, params object[] args)
        {
            WriteLine(ILoggerEvents.Warning, string.Format(format, args));
        }

        public static void WriteError(object value)
        {
            WriteLine(ILoggerEvents.Error, value);
        }

        public static void WriteError(string format, params object[] args)
        {
            WriteLine(ILoggerEvents.Error, string.Format(format, args));
        }
        public static void WriteError(Exception value)
        {
            WriteLine(ILoggerEvents.Error, value);
        }

        public static void WriteLog(object value)
        {
            WriteLine(ILoggerEvents.Info, value);
        }

        public static void WriteLog(string format, params object[] args)
        {
            WriteLine(ILoggerEvents.Info, string.Format(format, args));
        }

        private static void WriteLine(ILoggerEvents type, object value)
        {
            // Produces lines shaped like "yyyy-MM-dd HH:mm:ss:ffff|Error|message", with the
            // ILoggerEvents name in the middle field.
            string console = string.Format("{0:yyyy-MM-dd HH:mm:ss:ffff}|{1}|{2}", DateTime.Now, type, value);
            WriteToFile(console);
            Console.WriteLine(console);
        }

        /// <summary>
        /// Recreates the log folder if it was deleted, and opens and closes the file for every
        /// message. Sharing read, write and delete access lets other processes read the log while
        /// it is written, or remove it.
        /// </summary>
        private static void WriteToFile(string message)
        {
            Directory.CreateDirectory(LogDirectory);
            using (StreamWriter output = new StreamWriter(new FileStream(
                LogPath,
                FileMode.Append,
                FileAccess.Write,
                FileShare.ReadWrite | FileShare.Delete)))
            {
                output.WriteLine(message);
            }
        }
        #endregion

        /// <summary>
        /// Good and Attention are resting states that stop the animation. Busy1 to Busy3 are the
        /// animation frames that IsBusy treats as busy.
        /// </summary>
        public enum State
        {
            Good,
            Attention,
            Busy1,
            Busy2,
            Busy3
        }

    }

}
