using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading.Tasks;
using Debugging;
using Opc.Ua;
using Resources;
using Resources.InterProcess;
using Resources.ServiceInstallationHelpers;
using System.Collections.Generic;

namespace Expert_Server_Configuration
{
    /// <summary>
    /// Runs the UA server that a <see cref="UAServerCreator"/> describes: starts and stops it as a
    /// Windows service or as a process of the UA server host, and holds the client-side
    /// <see cref="UAServer"/> that connects to it.
    /// </summary>
    public partial class UAServerManager : INotifyPropertyChanged
    {
        /// <summary>When false, certificates of UA servers are accepted without asking the user.</summary>
        public static bool PromptCertificateAccepter { get; set; } = true;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when the server's configuration changed while it runs, so its owner restarts it.</summary>
        public event Action<UAServerManager> RestartUAManager;

        /// <summary>Raised when the server is to run as a service that is not installed yet: the owner installs it under the account given.</summary>
        public event Action<UAServerManager, string, string> InstallAsAServiceUAServerManager;

        private Process m_process;
        private bool m_running;

        public UAServerManager(UAServerCreator creator)
        {
            ServerCreator = creator;
            RunningAsService = creator.RunAsService;
            creator.PropertyChanged += ServerCreator_PropertyChanged;
            Server = CreateServer();
            Server.PropertyChanged += Server_PropertyChanged;
        }

        /// <summary>
        /// A manager for a server that is already known as a client object, e.g. read back from the
        /// server cache. Without a creator one is made from the server's name and URL.
        /// </summary>
        public UAServerManager(UAServer server, UAServerCreator creator, string serviceDirectory)
        {
            ServerCreator = creator ?? new UAServerCreator(server.Description, server.Url, serviceDirectory, UAServerCreator.ServerType.Custom);
            RunningAsService = ServerCreator.RunAsService;
            ServerCreator.PropertyChanged += ServerCreator_PropertyChanged;
            Server = server;
            Server.PropertyChanged += Server_PropertyChanged;
        }

        public UAServerCreator ServerCreator { get; }

        /// <summary>The client for this server, on the local computer.</summary>
        public UAServer Server { get; private set; }

        public string ServiceName => ServerCreator.ServiceName;
        public UAServerCreator.ServerType UAServerType
        {
            get { return ServerCreator.UAServerType; }
            set { ServerCreator.UAServerType = value; }
        }

        public string ServiceDirectory
        {
            get { return ServerCreator.ServiceDirectory; }
            set { ServerCreator.ServiceDirectory = value; }
        }

        public bool AutoStart
        {
            get { return ServerCreator.AutoStart; }
            set { ServerCreator.AutoStart = value; }
        }

        public bool RunningAsService { get; set; }

        /// <summary>True while the service runs, or while the host process that this manager started, or the one its lock file names (started by another manager of the server or by an earlier run of the client), is alive.</summary>
        public bool Running
        {
            get
            {
                bool running = RunningAsService ? GetServiceStatus() == ServiceControllerStatus.Running : m_process?.HasExited == false || GetLockedProcess(Path.Combine(ServerCreator.ServiceDirectory, ServiceName + ".lock"))?.HasExited == false;
                if (running != m_running)
                {
                    m_running = running;
                    OnPropertyChanged(nameof(Running));
                }
                return running;
            }
        }

        private UAServer CreateServer()
        {
            var description = new ApplicationDescription
            {
                ApplicationName = new LocalizedText(ServerCreator.ServiceName),
                DiscoveryUrls = new StringCollection { ServerCreator.ServerURL.ToString() },
            };
            return new UAServer(new EComputer(null, "localhost"), description)
            {
                IsPluginServer = ServerCreator.UAServerType == UAServerCreator.ServerType.Custom,
            };
        }

        private ServiceControllerStatus? GetServiceStatus()
        {
            using (ServiceController sc = CommonInterfaces.Utilities.GetServiceReference(ServiceName))
            {
                return sc?.Status;
            }
        }

        /// <summary>
        /// Starts the server: its service, or the UA server host with this server's .exe.config.
        /// The files are written first when they are missing.
        /// </summary>
        public bool Start()
        {
            if (!ServerCreator.Installed && !ServerCreator.Install()) return false;
            if (RunningAsService)
            {
                if (!ServerCreator.ServiceInstalled())
                {
                    var credentials = ServerCreator.LoadServiceCredentials();
                    InstallAsAServiceUAServerManager?.Invoke(this, credentials.Address, credentials.Password);
                    if (!ServerCreator.ServiceInstalled()) return false;
                }
                using (ServiceController sc = CommonInterfaces.Utilities.GetServiceReference(ServiceName))
                {
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                }
            }
            else if (!Running)
            {
                var info = new ProcessStartInfo(ServerCreator.HostExecutablePath, ServerCreator.GetServiceArguments())
                {
                    WorkingDirectory = Path.GetDirectoryName(ServerCreator.HostExecutablePath),
                    UseShellExecute = false,
                };
                // Mono runs a .NET service program only inside mono-service (ServiceBase.Run refuses otherwise), and the host
                // takes its service branch there; the lock file is the server's own, so that several plug-in servers run at once.
                if (Type.GetType("Mono.Runtime") != null && ServerCreator.HostExecutablePath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    info.Arguments = "\"" + Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe") + "\" \"-l:" +
                        Path.Combine(ServerCreator.ServiceDirectory, ServiceName + ".lock") + "\" \"" + ServerCreator.HostExecutablePath + "\" " + info.Arguments;
                    info.FileName = "mono";
                }
                m_process = Process.Start(info);
                // The host ends itself (exit code 0) to take new settings or to restart (013 ServerSettingsInterface); as a
                // service's manager would, it is started again then. Stop lets it go first.
                m_process.EnableRaisingEvents = true;
                m_process.Exited += Host_Exited;
                // As a service's start waits until it runs (its host serves the plug-in), the host is waited for until it
                // takes connections on the server's address, so that what follows a start (a redundant server over it) finds it.
                for (Stopwatch watch = Stopwatch.StartNew(); !m_process.HasExited && !Listening() && watch.Elapsed < TimeSpan.FromSeconds(30); )
                    System.Threading.Thread.Sleep(100);
            }
            if (Running) LogTrace.WriteInfo("Started " + ServiceName);
            else LogTrace.WriteError(ServiceName + " did not start: its host ended.");
            return Running;
        }

        private void Host_Exited(object sender, EventArgs e)
        {
            if (sender != m_process || m_process.ExitCode != 0) return;
            LogTrace.WriteInfo(ServiceName + " ended: starting it again");
            // mono-service leaves its lock file behind when the host ends itself, and starts no host while it is there.
            string lockfile = Path.Combine(ServerCreator.ServiceDirectory, ServiceName + ".lock");
            if (File.Exists(lockfile)) File.Delete(lockfile);
            Start();
        }

        /// <summary>True when the server's address takes connections (not a connection of the port to itself, which a port of this computer that nothing listens on can make).</summary>
        private bool Listening()
        {
            try
            {
                using (var client = new System.Net.Sockets.TcpClient(ServerCreator.ServerURL.Host, ServerCreator.ServerURL.Port))
                    return !client.Client.LocalEndPoint.Equals(client.Client.RemoteEndPoint);
            }
            catch (System.Net.Sockets.SocketException) { return false; }
        }

        /// <summary>Stops the service or ends the host process, and disconnects the client.</summary>
        public bool Stop()
        {
            if (Server != null && Server.Connected) Server.Disconnect();
            if (RunningAsService)
            {
                using (ServiceController sc = CommonInterfaces.Utilities.GetServiceReference(ServiceName))
                {
                    if (sc != null && sc.Status != ServiceControllerStatus.Stopped)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
            }
            else
            {
                // A host that another manager started (a setup before, another run of the client) is the one its mono-service lock file names.
                string lockfile = Path.Combine(ServerCreator.ServiceDirectory, ServiceName + ".lock");
                Process process = m_process ?? GetLockedProcess(lockfile);
                if (process != null && !process.HasExited)
                {
                    process.Exited -= Host_Exited;
                    process.Kill();
                    process.WaitForExit(10000);
                    if (File.Exists(lockfile)) File.Delete(lockfile);
                }
            }
            LogTrace.WriteInfo("Stopped " + ServiceName);
            return !Running;
        }

        public Task<bool> StopAsync() => Task.Run(() => Stop());

        private static Process GetLockedProcess(string lockfile)
        {
            if (!File.Exists(lockfile) || !int.TryParse(File.ReadAllText(lockfile).Trim(), out int pid)) return null;
            try
            {
                // A process started after the lock was written is not the host that wrote it: the host's id came free and was taken again.
                Process process = Process.GetProcessById(pid);
                return process.StartTime <= File.GetLastWriteTime(lockfile) ? process : null;
            }
            catch (ArgumentException) { return null; }
        }

        /// <summary>True while the client is connected to the server.</summary>
        public bool Connected => Server != null && Server.Connected;

        /// <summary>Connects the client to the server.</summary>
        public void Connect() => Server.Connect();

        public void Disconnect()
        {
            if (Server.Connected) Server.Disconnect();
        }

        /// <summary>The state of the server's Windows service; UNKNOWN when it is not installed.</summary>
        public ServiceStatus ServiceStatus()
        {
            try
            {
                ServiceControllerStatus? status = GetServiceStatus();
                return status.HasValue ? (ServiceStatus)(int)status.Value : Resources.ServiceInstallationHelpers.ServiceStatus.UNKNOWN;
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Unable to read the service state of " + ServiceName + ": " + e.Message);
                return Resources.ServiceInstallationHelpers.ServiceStatus.UNKNOWN;
            }
        }

        /// <summary>
        /// Calls a method of an item or branch of the server. A method of a node is its child named
        /// "<node id>.<method>" in the node's namespace, the way the plug-in server names the children of a node.
        /// </summary>
        public IList<object> CallMethod(Resource target, string method, params object[] arguments)
        {
            ExpandedNodeId node;
            switch (target)
            {
                case UAItem item: node = item.Item.NodeId; break;
                case UABranch branch: node = branch.NodeIdentifier.NodeId; break;
                default: throw new ArgumentException("Only items and branches of the UA server have methods.", nameof(target));
            }
            UAItem methoditem = UAServerHelper.CreateItemReference(target, node.Identifier + "." + method, method, node.NamespaceIndex);
            return Server.CallMethod(target, methoditem, arguments ?? new object[0]);
        }

        /// <summary>The server's changes (state, reconnect countdown, messages) reach the manager's listeners with the server as sender.</summary>
        private void Server_PropertyChanged(object sender, PropertyChangedEventArgs e) => PropertyChanged?.Invoke(sender, e);

        private void ServerCreator_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UAServerCreator.ConfigurationChanged) && ServerCreator.ConfigurationChanged && Running)
            {
                RestartUAManager?.Invoke(this);
            }
        }

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

namespace Resources.ServiceInstallationHelpers
{
    /// <summary>The state of a Windows service, numbered as the service control manager reports it.</summary>
    public enum ServiceStatus
    {
        UNKNOWN = 0,
        STOPPED = 1,
        START_PENDING = 2,
        STOP_PENDING = 3,
        RUNNING = 4,
        CONTINUE_PENDING = 5,
        PAUSE_PENDING = 6,
        PAUSED = 7,
    }
}
