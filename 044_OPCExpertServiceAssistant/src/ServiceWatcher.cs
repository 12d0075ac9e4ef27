/*
 * Watches one Windows service through its ServiceController and acts on it for the UI. The
 * constructor sorts the service into a well-known name (OpcEnum, UALDS), a plugin server or a COM
 * server, and resolves its executable path. It then starts one background thread for each of the
 * seven ServiceControllerStatus values. Each thread blocks until the service reaches its status
 * and raises StatusChanged when that status differs from the last one reported. Assigning the
 * Process property registers the service's process in the static ProcessInstances map and hooks
 * Exited, so the reference clears itself when the process ends. The worker loops share the Enabled
 * flag, and Disable or Dispose clears it and aborts the threads; logging is forwarded to Program.
 */
using LiteInterfaces.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LiteInterfaces;
using OPC_Expert_Service_Assistant.Controls;

namespace OPC_Expert_Service_Assistant
{
    /// <summary>
    /// Implements ILogger by forwarding every call to Program's static writers. IDisposable aborts
    /// the watcher threads, kills the tracked processes and disposes the controller.
    /// </summary>
    public class ServiceWatcher
        : IDisposable,
          ILogger
    {
        #region Delegates

        /// <summary>
        /// Invoked from the background wait threads, never from the UI thread, so handlers that
        /// touch controls must marshal themselves.
        /// </summary>
        public delegate void ServiceWatcherStatusChanged(ServiceWatcher service, ServiceControllerStatus status);
        /// <summary>
        /// Type of ServiceNotFound, which a wait thread raises once it learns the service no longer
        /// exists.
        /// </summary>
        public delegate void ServiceWatcherMarkedForDeletion(ServiceWatcher service);
        public delegate void ServiceWatcherInstanceCreation(ServiceWatcher service);
        public delegate void ServiceWatcherInstanceDeleted(ServiceWatcher service);
        public delegate void ServiceWatcherDisposing(ServiceWatcher service);

        #endregion

        #region Events

        /// <summary>
        /// These are settable delegate properties rather than events, so assigning one replaces any
        /// earlier handler instead of adding to it.
        /// </summary>
        public ServiceWatcherStatusChanged StatusChanged { get; set; }
        public ServiceWatcherMarkedForDeletion ServiceNotFound { get; set; }
        public ServiceWatcherInstanceDeleted ServiceDeleted { get; set; }
        /// <summary>
        /// Raised by the public Dispose before any resource is released, so handlers can still read
        /// the watcher's state.
        /// </summary>
        public ServiceWatcherDisposing Disposing { get; set; }

        #endregion

        #region Public Static

        /// <summary>
        /// Set by the constructor when the service name matches; a later watcher for the same name
        /// overwrites the earlier one.
        /// </summary>
        public static ServiceWatcher OpcEnum { get; private set; } = null;
        public static ServiceWatcher UALDS { get; private set; } = null;
        /// <summary>
        /// Services named here get Uninstallable = false, and the constructor's switch does not run
        /// server detection for them.
        /// </summary>
        public static HashSet<string> ServiceExceptions { get; } = new HashSet<string> { "OpcEnum", "UALDS" };

        // Thread delta, default 1 second
        // underlying service controller responds at 100-150ms
        public static int ServiceUpdateRate { get; set; } = 1000;
        /// <summary>
        /// CheckProcessResponse reads this once, when its loop starts, so later changes do not
        /// reach a running thread. ServiceUpdateRate, in contrast, is read on every pass of the
        /// status loops.
        /// </summary>
        public static int ProcessUpdateRate { get; set; } = 1000;

        /// <summary>
        /// Static and shared by all watchers: maps a process ID to the watcher that owns it. The
        /// Process setter adds and removes entries, and it can run from an Exited callback on a
        /// thread-pool thread.
        /// </summary>
        public static Dictionary<int, ServiceWatcher> ProcessInstances { get; set; } = new Dictionary<int, ServiceWatcher>();

        /// <summary>
        /// DetectServer tries the plugin container first and the COM container only if that failed,
        /// so at most one of these is true.
        /// </summary>
        public bool IsComserver => m_com != null;
        public bool IsPluginServer => m_plugin != null;

        public PluginServerContainer PluginServerContainer => m_plugin;
        public ComServerContainer ComServerContainer => m_com;

        public ListeningPortListViewItemCollection ListeningPortCollection { get; private set; }
        public TcpConnectionListViewItemCollection TcpConnectionCollection { get; private set; }
        public NetworkActivityListViewItemCollection NetworkActivityCollection { get; private set; }
        /// <summary>
        /// Returned by ProcessCpuUsage when no process is tracked.
        /// </summary>
        public const string ProcessCpuNotAvaiable = "N/A";

        /// <summary>
        /// Starts as true and keeps the last ping result; clearing Process does not reset it.
        /// </summary>
        public bool ProcessIsResponding => m_process_responding;
        public bool Enabled { get; set; } = true;

        public Dictionary<int, Process> ChildProcesses { get; set; } = new Dictionary<int, Process>();

        /// <summary>
        /// Starts as the controller status read in the constructor, then holds the last status a
        /// wait thread reported.
        /// </summary>
        public ServiceControllerStatus PreviousServiceStatus => m_previous_status;

        public ServiceControllerStatus ServiceStatus => Controller.Status;

        #endregion

        #region Public

        /// <summary>
        /// Volatile because several wait threads write it and other threads read it.
        /// </summary>
        private volatile ServiceControllerStatus m_previous_status = ServiceControllerStatus.Stopped;

        public ServiceController Controller { get; private set; } = null;

        public ServiceListViewItem ServiceListViewItem { get; set; } = null;

        public Icon Icon { get; set; } = null;

        /// <summary>
        /// Reads Process.Modules directly, so it throws NullReferenceException while Process is
        /// null.
        /// </summary>
        public ProcessModuleCollection ProcessModuleCollection => Process.Modules;


        /// <summary>
        /// The setter keeps ProcessInstances, the Exited hook and the CPU baseline in step with the
        /// tracked process.
        /// </summary>
        public Process Process
        {
            get => m_process;

            set
            {
                // The old process's map entry is removed here, before m_process is overwritten,
                // because the ID is read from the old object.
                if (value == null)
                {
                    m_process_response_instance = null;

                    if (m_process != null)
                    {
                        ProcessInstances.Remove(m_process.Id);
                    }
                }
                else
                {
                    // Assigning the same instance again skips the registration.
                    if (m_process != value)
                    {
                        // Fetches a separate Process object for the same ID, which the response
                        // thread pings under its lock.
                        m_process_response_instance = Process.GetProcessById(value.Id);
                        // Removing first guarantees only one handler, even if the same Process
                        // object is assigned, cleared and assigned again.
                        value.Exited -= Process_Exited;
                        value.Exited += Process_Exited; // do not dispose
                        // Exited is raised only while EnableRaisingEvents is true.
                        value.EnableRaisingEvents = true;
                        // Sets the baseline for the first ProcessCpuUsage call, which therefore
                        // averages over the whole lifetime. Example: started 10000 ms ago, 2000 ms
                        // of CPU, 4 cores gives 2000/(4*10000)*100 = 5.
                        m_process_previous_start_time = value.StartTime.ToUniversalTime();
                        m_process_previous_processor_time = value.TotalProcessorTime;
                        // Overwrites any watcher already registered under this ID.
                        ProcessInstances[value.Id] = this;
                    }
                }

                // Assigned last so that the null branch above can still read the old process's ID.
                m_process = value;
            }
        }

        /// <summary>
        /// Within this class the name Console resolves to this Process property, not to
        /// System.Console. Console_Exited sets it back to null, which lets OpenConsole start a new
        /// one.
        /// </summary>
        public Process Console
        {
            get => m_console;

            set
            {
                // A null value is stored without hooking anything.
                if (value != null)
                {
                    if (m_console != value)
                    {
                        value.Exited -= Console_Exited;
                        value.Exited += Console_Exited; // do not dispose
                        value.EnableRaisingEvents = true;
                    }
                }

                m_console = value;
            }
        }

        /// <summary>
        /// Within this class the name Debugger resolves to this property, not to
        /// System.Diagnostics.Debugger. Debugger_Exited clears it once the debugger process ends.
        /// </summary>
        public Process Debugger
        {
            get => m_debugger;

            set
            {
                if (value != null)
                {
                    if (m_debugger != value)
                    {
                        value.Exited -= Debugger_Exited;
                        value.Exited += Debugger_Exited; // do not dispose
                        value.EnableRaisingEvents = true;
                    }
                }

                m_debugger = value;
            }
        }

        /// <summary>
        /// Becomes true once Dispose(bool) has run, even when one of its steps failed.
        /// </summary>
        public bool Disposed => m_disposed;

        #endregion

        #region Private

        // thread lock against process object
        // until it exits or is disposed
        private readonly object m_process_response_lock = new object();
        private readonly object m_process_lock = new object();

        /// <summary>
        /// Holds one thread per status, so each status has exactly one waiter. Disable replaces it
        /// with an empty dictionary and Dispose sets it to null.
        /// </summary>
        private Dictionary<
            ServiceControllerStatus,
            Thread
            > m_service_status_threads = new Dictionary<
                ServiceControllerStatus,
                Thread
                >();

        private Thread m_process_response_thread = null;
        /// <summary>
        /// Processor time at the last CPU sample; together with the next field it forms the
        /// baseline that ProcessCpuUsage subtracts.
        /// </summary>
        private TimeSpan m_process_previous_processor_time;
        /// <summary>
        /// Holds the process start time until the first ProcessCpuUsage call, and the time of the
        /// last sample after that.
        /// </summary>
        private DateTime m_process_previous_start_time;
        private Process m_process = null;
        /// <summary>
        /// Second handle for the same process, used only for the responsiveness pings; the Process
        /// setter sets it to null when Process is cleared.
        /// </summary>
        private Process m_process_response_instance = null;
        private bool m_process_responding = true;
        private PerformanceCounter m_cpu_tracker = null;
        private Thread m_process_cpu_thread = null;
        /// <summary>
        /// Filled by SetExecutablePath and cleared by Dispose; OpenFileLocation recomputes it when
        /// it is empty.
        /// </summary>
        private string m_service_file_location = null;
        private Process m_console = null;
        private Process m_debugger = null;
        private bool m_disposed = false;

        private string m_service_name = null;
        /// <summary>
        /// Set by a wait thread when the controller reports that the service does not exist;
        /// nothing resets it.
        /// </summary>
        private bool m_marked_for_deletion = false;

        public string ServiceName => m_service_name;
        public bool MarkedForDeletion => m_marked_for_deletion;
        /// <summary>
        /// True only while Uninstall is running; its finally block always resets it.
        /// </summary>
        public bool Uninstalling { get; private set; } = false;
        public bool Uninstallable { get; private set; }
        public string ExecutablePath => m_service_file_location;

        private PluginServerContainer m_plugin = null;
        private ComServerContainer m_com = null;

        #endregion

        #region Constructors

        /// <summary>
        /// The order matters. Name and status are read first because DetectServer logs ServiceName,
        /// and detection runs before SetExecutablePath because the path trimming checks
        /// IsComserver. The threads start before the list collections are created, so a
        /// StatusChanged handler can run while those collections are still null.
        /// </summary>
        public ServiceWatcher(
            ServiceController service
            )
        {
            Controller = service;
            m_service_name = Controller.ServiceName;
            m_previous_status = Controller.Status;
            Uninstallable = !ServiceExceptions.Contains(m_service_name);

            // OpcEnum and UALDS skip detection, so they are never plugin or COM servers.
            switch (m_service_name)
            {
                case "OpcEnum":
                    OpcEnum = this;
                    break;

                case "UALDS":
                    UALDS = this;
                    break;

                default:
                    DetectServer();
                    break;
            }

            // Process is still null in a new watcher, so the path here comes from ServiceHelper,
            // not from a running module.
            SetExecutablePath();

            // Every thread is created before any starts; the loop below starts them all.
            CreateServiceStatusWaitThread(ServiceControllerStatus.StartPending);
            CreateServiceStatusWaitThread(ServiceControllerStatus.Running);
            CreateServiceStatusWaitThread(ServiceControllerStatus.StopPending);
            CreateServiceStatusWaitThread(ServiceControllerStatus.Stopped);
            CreateServiceStatusWaitThread(ServiceControllerStatus.PausePending);
            CreateServiceStatusWaitThread(ServiceControllerStatus.Paused);
            CreateServiceStatusWaitThread(ServiceControllerStatus.ContinuePending);

            // start status threads
            foreach (var thread in m_service_status_threads)
            {
                thread.Value.Start();
            }

            ListeningPortCollection = new ListeningPortListViewItemCollection(this);
            TcpConnectionCollection = new TcpConnectionListViewItemCollection(this);
            NetworkActivityCollection = new NetworkActivityListViewItemCollection(this);
        }

        ~ServiceWatcher()
        {
            Dispose();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Prefers the main module file of the running process. Otherwise it asks ServiceHelper for
        /// the registered path, and for a COM server whose path is not an existing file it trims
        /// that path with ComServerHelper.
        /// </summary>
        private void SetExecutablePath()
        {
            if (Process != null)
            {
                m_service_file_location = Process.MainModule.FileName;
                return;
            }

            m_service_file_location = ServiceHelper.GetExecutablePath(m_service_name);

            if (IsComserver == true && File.Exists(m_service_file_location) == false)
            {
                m_service_file_location = ComServerHelper.TrimMimicExecutablePath(
                    m_service_file_location);
            }
        }

        /// <summary>
        /// A container constructor that throws means "not this kind of server", and the exception
        /// is dropped. The finally blocks log the result whichever way it goes.
        /// </summary>
        private void DetectServer()
        {
            // plugin server
            try
            {
                m_plugin = new PluginServerContainer(Controller);
            }
            catch
            { }
            finally
            {
                WriteLog($"\"{ServiceName}\" is{(IsPluginServer ? "" : " NOT")} a valid plugin server.");
            }

            if (m_plugin == null)
            {
                // com server
                try
                {
                    m_com = new ComServerContainer(Controller);
                }
                catch
                { }
                finally
                {
                    WriteLog($"\"{ServiceName}\" is{(IsComserver ? "" : " NOT")} a valid com server.");
                }
            }
        }

        /// <summary>
        /// Only creates the thread; the lambda captures this call's status, so each thread waits
        /// for its own value. IsBackground keeps these threads from holding the application open.
        /// </summary>
        private void CreateServiceStatusWaitThread(
            ServiceControllerStatus status
            )
        {
            m_service_status_threads[status] = new Thread
                (() => { WaitForStatusThread(status); }) { IsBackground = true };
        }

        /// <summary>
        /// Loops on one status: it blocks until the service reaches it, reports a change, sleeps
        /// ServiceUpdateRate ms and repeats while Enabled. Any exception ends the thread, because
        /// the catches sit outside the loop.
        /// </summary>
        private void WaitForStatusThread(
            ServiceControllerStatus status
            )
        {
            try
            {
                // A thread blocked in WaitForStatus does not see Enabled until its status comes
                // around again, so Disable and Dispose abort the threads instead of waiting for
                // them.
                do
                {
                    if (Controller != null)
                    {
                        // No timeout is given, so this blocks until the service reaches the
                        // status. If the service is already in that status, it returns at once.
                        Controller.WaitForStatus(status);

                        // service status changed
                        if (m_previous_status != status)
                        {
                            // Recorded before invoking, so handlers see the new value through
                            // PreviousServiceStatus.
                            m_previous_status = status;
                            StatusChanged?.Invoke(this, status);
                        }
                    }

                    // size of time it takes
                    // windows to update its status
                    Thread.Sleep(ServiceUpdateRate);
                }
                while (Enabled == true);
            }
            catch (System.InvalidOperationException error)
            {
                // Matches the exception's message text. Any other InvalidOperationException is
                // swallowed here and the thread ends without a log entry.
                string message = error.Message;

                // > The specified service does not exist as an installed service.
                if (message.Contains("The specified service does not exist as an installed service") == true
                    // Cannot open [ServiceName] service on computer
                    // This may occur if the service no longer exists.
                    || message.StartsWith("Cannot open") && message.Contains("service on computer") == true)
                {
                    WriteLog($"Service \"{ServiceName}\" detected deletion");
                    // Only this thread's loop ends here; the other status threads keep running
                    // until they hit the same error.
                    m_marked_for_deletion = true;
                    ServiceNotFound?.Invoke(this);
                }
            }
            catch (ThreadAbortException error)
            {
                // Service is being uninstalled
                if (Enabled == true)
                {
                    // Disable clears Enabled before aborting, so its aborts stay silent. Dispose
                    // aborts before it clears Enabled, so an abort from Dispose can log this
                    // warning.
                    WriteWarning($"ServiceWatcher for \"{ServiceName}\": {error.Message}");
                }
            }
            catch (Exception error)
            {
                // Any other failure is logged, and this status is no longer watched.
                WriteError(error);
            }
        }

        private void CreateProcessResponseCheckThread()
        {
            m_process_response_thread = new Thread(CheckProcessResponse) { IsBackground = true };
            m_process_response_thread.Start();
        }

        /// <summary>
        /// Pings the responsiveness copy every ProcessUpdateRate ms while Enabled. When no process
        /// is tracked, it only sleeps, and ProcessIsResponding keeps its last value.
        /// </summary>
        private void CheckProcessResponse()
        {
            try
            {
                int update_time = ProcessUpdateRate;

                do
                {
                    if (m_process_response_instance != null)
                    {
                        // The ping may wait up to 10000 ms, so one pass can take that long plus
                        // update_time.
                        lock (m_process_response_lock)
                        {
                            // ping
                            m_process_responding = ProcessHelper.RespondingWithinMilliseconds(
                                m_process_response_instance, 10000);
                        }
                    }

                    Thread.Sleep(update_time);
                }
                while (Enabled == true);
            }
            catch (ThreadAbortException)
            {
                // do nothing
            }
            catch (Exception error)
            {
                WriteError(error);
            }
        }

        /// <summary>
        /// Process raises Exited on a thread-pool thread. ProcessName on an exited process can
        /// throw, which is caught and logged, and the finally clears Process in every case.
        /// Clearing Process also removes the ProcessInstances entry.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            try
            {
                Process process = sender as Process;

                if (process != null)
                {
                    WriteLog($"Process \"{process.ProcessName}\" exited");
                }
            }
            catch (Exception error)
            {
                WriteError(error);
            }
            finally
            {
                Process = null;
            }
        }

        /// <summary>
        /// Clearing the reference lets OpenConsole, which returns early while a console is set,
        /// start a new one.
        /// </summary>
        private void Console_Exited(object sender, EventArgs e)
        {
            try
            {
                Console = null;
            }
            catch (Exception error)
            {
                WriteError(error);
            }
        }

        private void Debugger_Exited(object sender, EventArgs e)
        {
            try
            {
                Debugger = null;
            }
            catch (Exception error)
            {
                WriteError(error);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each collection takes its ListView only once; a second call throws ArgumentException
        /// before the collection is touched.
        /// </summary>
        public void SetNetworkActivityListView(ListView listview)
        {
            if (NetworkActivityCollection.ListView != null)
            {
                throw new ArgumentException(
                    $"ListView instance can only be set once.");
            }

            NetworkActivityCollection.SetListView(listview);
        }

        public void SetTcpConnectionListView(ListView listview)
        {
            if (TcpConnectionCollection.ListView != null)
            {
                throw new ArgumentException(
                    $"ListView instance can only be set once.");
            }

            TcpConnectionCollection.SetListView(listview);
        }

        public void SetListeningPortListView(ListView listview)
        {
            if (ListeningPortCollection.ListView != null)
            {
                throw new ArgumentException(
                    $"ListView instance can only be set once.");
            }

            ListeningPortCollection.SetListView(listview);
        }

        /// <summary>
        /// Clears Enabled first so the loops end at their next check, then aborts the status
        /// threads. The empty dictionary left behind gives Dispose no status threads to abort
        /// later. The process response thread is not aborted here and stops after its current
        /// sleep.
        /// </summary>
        public void Disable()
        {
            Enabled = false;

            try
            {
                // dispose of threads
                foreach (KeyValuePair<ServiceControllerStatus, Thread> thread in
                        m_service_status_threads.ToList())
                {
                    DisposeThread(thread.Value);
                }
            }
            catch (Exception error)
            {
                WriteError(error);
            }
            finally
            {
                m_service_status_threads.Clear();
                m_service_status_threads = new Dictionary<ServiceControllerStatus, Thread>();
            }
        }

        /// <summary>
        /// Plugin and COM servers uninstall through their containers. Other services have their
        /// process killed on a thread pool without waiting, then are removed through ServiceHelper
        /// with the value 60. Afterwards a process matching the service name is killed if found,
        /// and errors at any step are logged, not thrown.
        /// </summary>
        public void Uninstall()
        {
            Uninstalling = true;

            try
            {
                WriteLog($"Attempting to uninstall \"{ServiceName}\"");

                if (IsPluginServer == true)
                {
                    m_plugin.Uninstall();
                }
                else if (IsComserver == true)
                {
                    m_com.Uninstall();
                }
                else
                {
                    if (m_process != null)
                    {
                        // Not awaited, so removing the service can begin while the kill is still
                        // under way.
                        KillAsync();
                    }

                    if (ServiceHelper.UninstallService(ServiceName, 60))
                    {
                        WriteLog($"Successfully uninstalled \"{ServiceName}\"");
                    }
                    else
                    {
                        WriteError($"Could not successfully uninstall \"{ServiceName}\"");
                    }
                }

                // just in case
                ProcessHelper.TryKillProcess(ServiceName, out Process p);

                WriteLog($"Finished uninstalling \"{ServiceName}\"");
            }
            catch (Exception error)
            {
                WriteError(error);
            }
            finally
            {
                Uninstalling = false;
            }
        }

        /// <summary>
        /// Each step has its own catch, so a failed Stop, for example on a service that is already
        /// stopped, still leads to the wait and the start. WaitForStatus has no timeout and can
        /// block forever if the service never stops. The Start in finally has no catch, so its
        /// exception reaches the caller.
        /// </summary>
        public void Restart()
        {
            try
            {
                Controller.Stop();
            }
            catch (Exception error)
            {
                WriteError(error);
            }

            try
            {
                Controller.WaitForStatus(ServiceControllerStatus.Stopped);
            }
            catch (Exception error)
            {
                WriteError(error);
            }
            finally
            {
                Controller.Start();
            }
        }

        /// <summary>
        /// Errors are logged, not thrown, so callers cannot tell whether the start succeeded.
        /// </summary>
        public void Start()
        {
            try
            {
                Controller.Start();
            }
            catch (Exception error)
            {
                WriteError(error);
            }
        }

        public void Stop()
        {
            try
            {
                Controller.Stop();
            }
            catch (Exception error)
            {
                WriteError(error);
            }
        }

        /// <summary>
        /// Killing the tracked process raises Exited, which clears Process through Process_Exited.
        /// </summary>
        public void Kill()
        {
            try
            {
                if (Process != null)
                {
                    WriteLog($"Killing process ID: {Process.Id} Name: {Process.ProcessName}");
                    Process.Kill();
                }
                else
                {
                    // forces process instance update
                    var status = ServiceStatus;
                }
            }
            catch (Exception error)
            {
                WriteError(error);
            }
        }

        /// <summary>
        /// Fire and forget: the returned work is not exposed, and errors are logged inside Kill.
        /// </summary>
        public void KillAsync()
        {
            Task.Run(Kill);
        }

        /// <summary>
        /// The path is recomputed when it is empty, for example after Dispose cleared it.
        /// Explorer's /select argument opens the folder with the file highlighted.
        /// </summary>
        public void OpenFileLocation()
        {
            if (string.IsNullOrEmpty(m_service_file_location))
            {
                SetExecutablePath();
            }

            WriteLog($"Opening windows explorer for \"{m_service_file_location}\"");

            try
            {
                Process.Start(
                    "explorer.exe",
                    $"/select, \"{m_service_file_location}\"");
            }
            catch (Exception error)
            {
                WriteError(error);
            }
        }

        /// <summary>
        /// Asks ServiceHelper by service name on every call; the Process property is not changed.
        /// </summary>
        public int GetProcessID()
        {
            return ServiceHelper.GetProcessID(ServiceName);
        }

        public void OpenConfiguration()
        {
        }

        /// <summary>
        /// Returns CPU use since the previous call as a whole percentage over all cores. Example:
        /// 500 ms of CPU in 1000 ms on 4 cores gives 500/(4*1000)*100 = 12.5, truncated to 12,
        /// giving "12". Every call moves the baseline, so two callers would each see only part of
        /// the interval.
        /// </summary>
        public string ProcessCpuUsage()
        {
            if (m_process == null)
            {
                return ProcessCpuNotAvaiable;
            }

            DateTime time = DateTime.UtcNow;
            TimeSpan cpu = m_process.TotalProcessorTime;

            // get delta
            double cpu_change = (cpu - m_process_previous_processor_time).TotalMilliseconds;
            double time_change = (time - m_process_previous_start_time).TotalMilliseconds;

            int process_cpu_usage = (int)((cpu_change / (Environment.ProcessorCount * time_change)) * 100);

            m_process_previous_processor_time = cpu;
            m_process_previous_start_time = time;

            // D2 pads to at least two digits, so 5 becomes "05".
            return process_cpu_usage.ToString("D2");
        }

        /// <summary>
        /// Starts a console only while a process is tracked and no console is open. It passes the
        /// current log path from the static PluginServerContainer.GetLogCurrentPath, and if that
        /// path is empty it returns without starting anything.
        /// </summary>
        public void OpenConsole()
        {
            try
            {
                if (m_process == null)
                {
                    return;
                }

                if (m_console != null)
                {
                    return;
                }

                string console = Program.ExtractConsole();
                string log_path = PluginServerContainer.GetLogCurrentPath();

                if (string.IsNullOrEmpty(log_path))
                {
                    return;
                }

                Console = Process.Start(
                    console,
                    $"\"{log_path}\"");
            }
            catch (Exception error)
            {
                WriteError(error);
            }
        }

        /// <summary>
        /// Starts vsjitdebugger with "-p" and the tracked process ID. A failed start, such as a
        /// missing executable, is logged. A second call starts another debugger, and Debugger then
        /// points at the newest one.
        /// </summary>
        public void OpenDebugger()
        {
            try
            {
                if (m_process == null)
                {
                    return;
                }

                var startInfo = new ProcessStartInfo
                {
                    FileName = @"vsjitdebugger",
                    Arguments = $"-p {m_process.Id}"
                };

                Debugger = Process.Start(startInfo);
            }
            catch (Exception error)
            {
                WriteError(error);
            }
        }

        /// <summary>
        /// No try here: ServiceHelper exceptions reach the caller, or the awaiting task in
        /// DisableServiceAsync.
        /// </summary>
        public void DisableService()
        {
            ServiceHelper.SetStartMode(
                ServiceName, ServiceStartMode.Disabled);
        }

        /// <summary>
        /// Always sets Automatic; any earlier start mode is not restored.
        /// </summary>
        public void EnableService()
        {
            ServiceHelper.SetStartMode(
                ServiceName, ServiceStartMode.Automatic);
        }

        /// <summary>
        /// Acts only for the one named service. It reads the directory through ServiceListViewItem
        /// and its watcher's PluginServerContainer, so both must be set, or a
        /// NullReferenceException follows. It removes the topic cache file and the whole Packets
        /// directory with everything inside it.
        /// </summary>
        public void CleanUpCache()
        {
            if (ServiceName == "OPC Expert MQTT UA Broker")
            {
                var location = ServiceListViewItem.ServiceWatcher.PluginServerContainer.ServiceDirectory;

                // clear device topic discovery cache
                string file = Path.Combine(location, "BrokerDeviceTopics.xml");
                if (File.Exists(file) == true)
                {
                    File.Delete(file);
                }

                // clear .cache of messages being held back
                // and waiting to be resent upon next connection
                // if the device never comes back online such as
                // in a modification scenario, the file will keep
                // getting larger and larger, till the observer demands
                // console halt, because of memory exhaustion
                string path = Path.Combine(location, "Packets");
                if (Directory.Exists(path) == true)
                {
                    Directory.Delete(path, true);
                }
            }
        }

        #endregion

        #region Public Async

        /// <summary>
        /// Each async wrapper runs the blocking call on the thread pool. Start and Stop log their
        /// own errors, while exceptions from Restart's final Start and from the start-mode calls
        /// surface when awaited.
        /// </summary>
        public async Task StopAsync()
        {
            await Task.Run(Stop);
        }

        public async Task StartAsync()
        {
            await Task.Run(Start);
        }

        public async Task RestartAsync()
        {
            await Task.Run(Restart);
        }

        public async Task DisableServiceAsync()
        {
            await Task.Run(DisableService);
        }

        public async Task EnableServiceAsync()
        {
            await Task.Run(EnableService);
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// The dispose helpers below swallow every exception. Nulling the parameter changes only
        /// the local copy, so the caller's field still holds its reference.
        /// </summary>
        private static void DisposeIcon(Icon icon)
        {
            try
            {
                icon?.Dispose();
            }
            catch (Exception)
            { }
            finally
            {
                icon = null;
            }
        }

        /// <summary>
        /// Aborts only live threads; a null or finished thread is ignored.
        /// </summary>
        private static void DisposeThread(Thread thread)
        {
            try
            {
                if (thread != null && thread.IsAlive)
                {
                    thread.Abort();
                }
            }
            catch (Exception)
            { }
            finally
            {
                thread = null;
            }
        }

        /// <summary>
        /// Kills before disposing, so disposing a watcher ends the service process and any console
        /// or debugger it started.
        /// </summary>
        private static void DisposeProcess(Process process)
        {
            try
            {
                if (process != null)
                {
                    process.Kill();
                    process.Dispose();
                }
            }
            catch (Exception)
            { }
            finally
            {
                process = null;
            }
        }

        private static void DisposeServiceController(ServiceController controller)
        {
            try
            {
                controller?.Dispose();
            }
            catch (Exception)
            { }
            finally
            {
                controller = null;
            }
        }

        private static void DisposePerformanceCounter(PerformanceCounter counter)
        {
            try
            {
                counter?.Dispose();
            }
            catch (Exception)
            { }
            finally
            {
                counter = null;
            }
        }

        private static void DisposeManagementObject(ManagementObject management)
        {
            try
            {
                management?.Dispose();
            }
            catch (Exception)
            { }
            finally
            {
                management = null;
            }
        }

        /// <summary>
        /// Pending states get "-ing" words, for example StopPending becomes "Stopping"; every other
        /// value uses its enum name, such as "Running".
        /// </summary>
        public static string GetUserfriendlyStatus(
            ServiceControllerStatus status
            )
        {
            switch (status)
            {
                case ServiceControllerStatus.StartPending:
                    return "Starting";
                case ServiceControllerStatus.StopPending:
                    return "Stopping";
                case ServiceControllerStatus.PausePending:
                    return "Pausing";
                case ServiceControllerStatus.ContinuePending:
                    return "Continuing";

                case ServiceControllerStatus.Stopped:
                case ServiceControllerStatus.Paused:
                case ServiceControllerStatus.Running:
                default:
                    return status.ToString();
            }
        }

        /// <summary>
        /// White text only for Stopped, where it sits on the red background from
        /// GetStatusBackColor.
        /// </summary>
        public static Color GetStatusForeColor(
            ServiceControllerStatus status
            )
        {
            switch (status)
            {
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.StopPending:
                case ServiceControllerStatus.PausePending:
                case ServiceControllerStatus.ContinuePending:
                case ServiceControllerStatus.Running:
                case ServiceControllerStatus.Paused:
                    return Color.Black;
                case ServiceControllerStatus.Stopped:
                    return Color.White;
            }

            return Color.Black;
        }

        /// <summary>
        /// Any value outside the seven statuses gets a white background.
        /// </summary>
        public static Color GetStatusBackColor(
            ServiceControllerStatus status
            )
        {
            switch (status)
            {
                case ServiceControllerStatus.StartPending:
                    return Color.GreenYellow;
                case ServiceControllerStatus.StopPending:
                    return Color.Orange;
                case ServiceControllerStatus.PausePending:
                    return Color.YellowGreen;
                case ServiceControllerStatus.ContinuePending:
                    return Color.LightSkyBlue;

                case ServiceControllerStatus.Running:
                    return Color.LightGreen;
                case ServiceControllerStatus.Stopped:
                    return Color.Red;
                case ServiceControllerStatus.Paused:
                    return Color.Yellow;
            }

            return Color.White;
        }

        /// <summary>
        /// Static cache shared by all watchers; any watcher's Dispose resets it, so the next call
        /// checks again.
        /// </summary>
        private static bool? m_vs_debugger_exists = null;
        public static bool VsJitDebuggerExists()
        {
            // ??= assigns only while the field is null, so the check runs once until the next
            // reset.
            return m_vs_debugger_exists ??= Windows.VsJitDebuggerExists();
        }

        /// <summary>
        /// Uses case-sensitive substring matches. Example: a path containing "opcualds" matches,
        /// but "OPCUALDS" does not. A null path throws NullReferenceException.
        /// </summary>
        public static bool CheckProcessPath(
            string path
            )
        {
            if (path.Contains(@"OPC Expert") == true)
            {
                return true;
            }

            if (path.Contains(@"Expert Resources") == true)
            {
                return true;
            }

            if (path.Contains(@"SelvaRo OPC UA Server") == true)
            {
                return true;
            }

            if (path.Contains(@"SelvaRo OPC DA Server") == true)
            {
                return true;
            }

            if (path.Contains(@"AutomationService") == true)
            {
                return true;
            }

            if (path.Contains(@"opcualds") == true)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region ILogger

        /// <summary>
        /// Every ILogger member forwards unchanged to Program's static methods of the same name.
        /// </summary>
        public void WriteWarning(object value)
        {
            Program.WriteWarning(value);
        }

        public void WriteWarning(string format, params object[] args)
        {
            Program.WriteWarning(format, args);
        }

        public void WriteError(object value)
        {
            Program.WriteError(value);
        }

        public void WriteError(string format, params object[] args)
        {
            Program.WriteError(format, args);
        }

        public void WriteError(Exception value)
        {
            Program.WriteError(value);
        }

        public void WriteLog(object value)
        {
            Program.WriteLog(value);
        }

        public void WriteLog(string format, params object[] args)
        {
            Program.WriteLog(format, args);
        }

        #endregion

        #region IDisposable Pattern

        /// <summary>
        /// Disposing is invoked before the m_disposed check. On a second call it is already null,
        /// because the first Dispose(true) cleared it, so nothing is raised.
        /// </summary>
        public void Dispose()
        {
            Disposing?.Invoke(this);
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources in order: status threads, response thread, tracked processes,
        /// counter, console, debugger and controller, then clears the delegates and the icon and
        /// list item. An exception in any step jumps to the single catch and skips the steps after
        /// it.
        /// </summary>
        protected virtual void Dispose(
            bool disposing
            )
        {
            if (m_disposed == true)
            {
                return;
            }

            if (disposing == true)
            {
                try
                {
                    if (m_service_status_threads != null)
                    {
                        foreach (KeyValuePair<ServiceControllerStatus, Thread> thread in
                            m_service_status_threads.ToList())
                        {
                            DisposeThread(thread.Value);
                        }

                        m_service_status_threads.Clear();
                        m_service_status_threads = null;
                    }

                    DisposeThread(m_process_response_thread);

                    // Killing the process raises Exited, and Process_Exited then clears Process
                    // and removes its ProcessInstances entry.
                    DisposeProcess(m_process);
                    DisposeProcess(m_process_response_instance);

                    DisposePerformanceCounter(m_cpu_tracker);
                    DisposeThread(m_process_cpu_thread);

                    m_service_file_location = null;

                    DisposeProcess(m_console);
                    DisposeProcess(m_debugger);
                    DisposeProcess(m_console);

                    DisposeServiceController(Controller);

                    // Resets the static cache for every watcher, not just this one.
                    m_vs_debugger_exists = null;

                    // Cleared after the threads are aborted, so a status thread's abort handler
                    // may still see Enabled as true.
                    Enabled = false;

                    // Delegates
                    StatusChanged = null;
                    ServiceNotFound = null;
                    Disposing = null;

                    // custom dispose method
                    DisposeIcon(Icon);

                    try
                    {
                        // custom dispose method
                        ServiceListViewItem?.Dispose();
                    }
                    catch (Exception)
                    { }
                    finally
                    {
                        ServiceListViewItem = null;
                    }
                }
                catch (Exception error)
                {
                    WriteError(error);
                }
            }

            // Set even after a caught failure, so later calls return at the check above.
            m_disposed = true;
        }

        #endregion
    }
}
