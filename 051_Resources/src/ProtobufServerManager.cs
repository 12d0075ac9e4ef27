using CommonInterfaces;
using static CommonInterfaces.Utilities;
using Expert_Server_Configuration;
using Opc.Ua;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml;
using Logging;
using Resources;

namespace Resources
{
    /// <summary>
    /// Class to provide utility methods and properties to connect to the Protobuf UA Server.
    /// </summary>
    public class ProtobufServerManager
    {
        /// <summary>
        /// <see cref="UAServer.DisplayName"/> used to locate installed "OPC Expert Protobuf UA Server" from the <see cref="Expert_Server_Configuration"/> utility.
        /// </summary>
        public static string ServerName { get; private set; } = "OPC Expert Protobuf UA Server";

        /// <summary>
        /// Name of <see cref="UAServer"/> <see cref="UABranch"/> where methods are called.
        /// </summary>
        public static string ServerBranchName { get; set; } = "OPC Expert Protobuf Server";

        /// <summary>
        /// Port number used as part of the URL used to connect to "OPC Expert Protobuf UA Server".
        /// </summary>
        public static int Port { get; private set; } = 57898;

        /// <summary>
        /// Amount of time in milliseconds used when interacting with "OPC Expert Protobuf UA Server" service.
        /// </summary>
        public static int ServiceTimeout { get; set; } = 10000;

        /// <summary>
        /// <see cref="UAServer"/> containing <see cref="Resources"/>. OPC UA Object "Methods" containing "Encode" and "Decode" methods used by <see cref="ProtobufServerManager"/>
        /// </summary>
        public static UAServer Server { get; private set; }

        /// <summary>
        /// Windows service object associated with the <see cref="ServerName"/>, "OPC Expert Protobuf UA Server" service.
        /// </summary>
        public static ServiceController Service { get; private set; }

        /// <summary>
        /// Resource branch used to browse for "Encode" and "Decode" methods associated with the <see cref="Resources"/> Server.
        /// </summary>
        private static Resource MethodsBranch;

        /// <summary>
        /// <see cref="UAServer"/> method <see cref="UAItem"/> used to call <see cref="Resources"/> Encode method. 
        /// </summary>
        private static UAItem EncodeItem;

        /// <summary>
        /// <see cref="UAServer"/> method <see cref="UAItem"/> used to call <see cref="Resources"/> Decode method. 
        /// </summary>
        private static UAItem DecodeItem;

        /// <summary>
        /// Instance of the <see cref="Debugging.LogTracker"/> class.
        /// </summary>
        private static Debugging.LogTracker Logger;

        /// <summary>
        /// Instance number appended to the Resource Manager log file name.
        /// </summary>
        private static string _logger_instanceid = System.Guid.NewGuid().ToString().Substring(0, 8);

        /// <summary>
        /// Simple lock object to synchronize method calls
        /// </summary>
        private static object _method_lock = new object();

        /// <summary>
        /// Simple lock object to synchronize server restarts
        /// </summary>
        private static object _restart_lock = new object();

        /// <summary>
        /// True if method calls are able to be performed.
        /// </summary>
        public static bool Connected
        {
            get
            {
                return Server != null && Server.Connected;
            }
            // The setter is empty; the value is always computed from Server.
            private set { }
        }

        /// <summary>
        /// Connect to the <see cref="Server"/>
        /// </summary>
        /// <returns>
        /// True if able to establish connection to <see cref="Server"/>
        /// </returns>
        public static bool Connect()
        {
            try
            {

                // The service is installed or started before any connection attempt, since the
                // server endpoint only exists while the service runs.
                RunServer();

                // Initialize swallows its own exceptions, so Server can still be null here; the
                // dereference below then throws and is caught, giving false.
                if (Server == null)
                {
                    Initialize();
                }

                // A reconnect is tried before a fresh connect; the second check only calls Connect
                // when the reconnect did not succeed.
                if (!Server.Connected)
                {
                    Server?.StartReconnect(0);
                }

                if (!Server.Connected)
                {
                    Server?.Connect();
                }

                return Connected;
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

            return false;
        }

        /// <summary>
        /// Initializes <see cref="Server"/> field to connect to service.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                // Only the object is built here; no connection is made until Connect or
                // StartReconnect is called.
                WriteLog("Initializing \"{0}\" UAServer", ServerName);

                ApplicationDescription server = new ApplicationDescription();
                server.DiscoveryUrls = new StringCollection();
                server.DiscoveryUrls.Add(GetLocalURL());
                server.ApplicationName = new LocalizedText(ServerName);

                Server = new UAServer(new EComputer(null, Environment.MachineName), server);
                Server.PropertyChanged += Server_PropertyChanged;
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

        }

        private static void Server_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(UAServer.ReconnectState):

                    // Every reconnect state change first makes sure the Windows service is
                    // running, so a reconnect attempt has something to connect to.
                    RunService();

                    // A reconnect state change while disconnected clears the cached method items
                    // and branch, because node handles from the previous session cannot be reused;
                    // Encode and Decode rediscover them on their next call.
                    if (Server != null && !Server.Connected)
                    {
                        EncodeItem = null;
                        DecodeItem = null;
                        MethodsBranch = null;
                    }

                    break;

                case nameof(UAServer.ServerState):
                    break;

                case "ServerConnection":
                    break;
            }
        }

        /// <summary>
        /// Called by <see cref="GetMethodItem(string)"/> to find the method represented by <paramref name="item_id"/>
        /// </summary>
        /// <param name="item_id">
        /// Method name to find
        /// </param>
        /// <param name="item">
        /// When method returns :
        ///     <paramref name="item"/> when the object is found in the <see cref="Server"/> <see cref="UAItem"/> methods collection.
        /// 
        ///     <see cref="null"/> when the object is not found in the <see cref="Server"/> <see cref="UAItem"/> methods collection.
        /// </param>
        /// <returns>
        /// true when <paramref name="item"/> <see cref="Resource"/> object has been set to the found object
        /// 
        /// false when <paramref name="item"/> <see cref="Resource"/> object has been set to the value "null"
        /// </returns>
        private static bool GetMethodItem(string item_id, out UAItem item)
        {
            item = null;

            try
            {
                string key, id;
                bool IsKeyed = false;

                string browse_path = CommonInterfaces.Interfaces.TranslatePathToExpert(Server.Computer.BrowsePath, Server.ProgID, item_id, Server.DirectoryPathSeparator, out key, out id, out IsKeyed);

                ReferenceDescription Description = null;

                // Unkeyed paths are placed in namespace index 2 as string identifiers; keyed paths
                // are parsed as full node id text, so they must already carry their namespace.
                if (!IsKeyed)
                {
                    Description = new ReferenceDescription()
                    {
                        NodeId = new ExpandedNodeId(browse_path, 2),
                        BrowseName = new QualifiedName(browse_path),
                        DisplayName = new LocalizedText(browse_path)
                    };
                }
                else
                {
                    Description = new ReferenceDescription()
                    {
                        NodeId = new ExpandedNodeId(browse_path),
                        BrowseName = new QualifiedName(browse_path),
                        DisplayName = new LocalizedText(browse_path)
                    };
                }

                item = new UAItem(Server, Description);
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

            return item != null;
        }

        public static void RunServer()
        {
            if (Service == null)
            {
                Service = GetProtobufService();
                if (Service != null)
                {
                    WriteLog("Protobuf Server is running as \"{0}\"", Service.ServiceName);
                }
            }

            if (Service == null)
            {
                var manager = new UAServerManager(CreateProtobufServerCreator());

                // When the service directory sits inside an "Expert Resources" folder, the service
                // folder is moved up one level so it sits beside that folder instead of inside it.
                if (Path.GetDirectoryName(manager.ServiceDirectory).EndsWith("Expert Resources"))
                {
                    string path = Path.GetFileName(manager.ServiceDirectory);
                    manager.ServiceDirectory = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(manager.ServiceDirectory)), path);
                }

                manager.ServerCreator.AutoStart = true;

                if (!manager.ServerCreator.Installed)
                {
                    if (manager.ServerCreator.Install())
                    {

                    }
                }

                manager.ServerCreator.RunAsService = true;
                manager.RunningAsService = true;

                // If the service is already installed but was not found by name above, nothing is
                // started here; RunService below does nothing because Service is still null.
                if (!manager.ServerCreator.ServiceInstalled())
                {
                    if (manager.ServerCreator.InstallService())
                    {
                        manager.Start();
                    }
                    else
                    {
                        // Returning skips RunService, since there is no service to start when
                        // installation failed.
                        return;
                    }
                }
            }

            RunService();

        }

        /// <summary>
        /// Confirms service is running.
        /// </summary>
        public static void RunService()
        {
            try
            {
                // Refresh is needed because ServiceController caches Status from when it was
                // created or last refreshed.
                Service?.Refresh();

                // Any state other than Running, including pending states, is first driven to
                // Stopped and then started again; each wait gives up after 2000 ms and throws if
                // the state is not reached, which is logged below.
                if (Service?.Status != ServiceControllerStatus.Running)
                {
                    if (Service?.Status != ServiceControllerStatus.Stopped)
                    {
                        Service?.Stop();
                        Service?.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(2000));
                    }

                    Service?.Start();
                    Service?.Refresh();
                    Service?.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(2000));
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }


        /// <summary>
        /// Configure <see cref="Server"/> for use as a Windows service.
        /// </summary>

        public static UAServerCreator CreateProtobufServerCreator() => new UAServerCreator("OPC Expert Protobuf UA Server", new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), 57898, "ProtobufServer").ToString(), "OPC Expert Protobuf Server", UAServerCreator.ServerType.Custom, false, "Protobuf Server Plugin.dll");

        /// <summary>
        /// Used to create the <see cref="ServerInfo"/> fields so it can be independently installed by the OPC Factory Installer.
        /// </summary>
        /// <returns></returns>
        public static ServerInfo CreateProtobufServerInfo()
        {
            ServerInfo info = new ServerInfo();

            info.Vendor = "Northwind Industrial Software";
            info.Description = "OPC Expert Protobuf DA Server";
            info.ProgID = "OPC.Expert.Protobuf.Server";
            info.GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200718000000";
            info.Type = ServerType.OPCX;

            return info;
        }
        private static void TestEncode()
        {
            XmlDocument document = new XmlDocument();

            XmlElement payload = document.CreateElement("Payload");

            // The same Sparkplug B attributes built here are what Encode sends to the server; each
            // call advances the shared BdSequence counter.
            payload.SetAttribute("Timestamp", SparkplugB.GetTimestamp().ToString());

            #region metric element

            XmlElement metric = document.CreateElement("Metric");

            metric.SetAttribute("Name", "bdSeq");
            metric.SetAttribute("Timestamp", SparkplugB.GetTimestamp().ToString());
            metric.SetAttribute("DataType", ((uint)SparkplugB.DataTypes.UInt64).ToString());
            metric.SetAttribute("Value", (SparkplugB.BdSequence++).ToString());

            payload.AppendChild(metric);

            #endregion

            Encode(payload, "topic");
        }

        /// <summary>
        /// Malformed XML is caught and null is returned without being logged.
        /// </summary>
        public static byte[] Encode(string payload, string topic)
        {
            try
            {
                var document = new XmlDocument();
                document.LoadXml(payload);

                return Encode(document.DocumentElement, topic);
            }
            catch (Exception exception)
            {

            }

            return null;
        }

        /// <summary>
        /// <see cref="UAServer"/> method call thats used to execute the "Encode" method to encode the requested XML Sparkplug B output payload into its equivelant encoded binary Protobuf format.
        /// </summary>
        /// <param name="payload">
        /// An <see cref="XmlElement"/> that represents an XML Spakrplug B output payload
        /// </param>
        /// <param name="topic">
        /// A <see cref="string"/> used as the topic for the <paramref name="payload"/>.
        /// </param>
        /// <returns>
        /// An encoded binary Protobuf payload equivelant to a passed in Sparkplug B output payload
        /// </returns>
        public static byte[] Encode(XmlElement payload, string topic)
        {
            try
            {
                if (EncodeItem == null)
                {
                    InitializeMethodItems();
                }

                // Encode requires a live connection; a null payload, a missing branch or method,
                // or a result that is not a byte array all yield null.
                if (Server.Connected && payload is not null && MethodsBranch is not null && EncodeItem is not null)
                {
                    if (Server.CallMethod(MethodsBranch, EncodeItem,
                        payload,
                        topic).FirstOrDefault() is byte[] output)
                    {

                        return output;
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

            return null;
        }

        /// <summary>
        /// <see cref="UAServer"/> method call that's used to execute the "Decode" method to decode a binary Sparkplug B Protobuf payload into its corresponding XML representation.
        /// </summary>
        /// <param name="payload">
        /// A binary Sparkplug B payload.
        /// </param>
        /// <param name="topic">
        /// A <see cref="string"/> used as the topic for the <paramref name="payload"/> being converted.
        /// </param>
        /// <returns>
        /// A <see cref="XmlElement"/> representation of the <paramref name="payload"/> <see cref="byte[]"/>.
        /// </returns>
        public static XmlElement Decode(byte[] payload, string topic)
        {
            try
            {
                if (DecodeItem == null)
                {
                    InitializeMethodItems();
                }

                // Unlike Encode, Connected is not checked here; a disconnected server surfaces as
                // an exception from CallMethod, which is logged and gives null.
                if (payload is not null && MethodsBranch is not null && DecodeItem is not null)
                {
                    if (Server.CallMethod(MethodsBranch, DecodeItem,
                        payload,
                        topic).FirstOrDefault() is XmlElement output)
                    {
                        return output;
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

            return null;
        }

        /// <summary>
        /// Restarts the service.
        /// </summary>
        public static void Restart()
        {
            try
            {
                // Only concurrent restarts are serialized; Encode and Decode do not take this
                // lock.
                lock (_restart_lock)
                {
                    if (Service == null)
                    {
                        Service = GetProtobufService();
                    }

                    // The server is dropped and every cached method item cleared together, so no
                    // stale item from the old session is called after reconnecting.
                    if (Server != null)
                    {
                        Server.Disconnect();
                        Server = null;

                        MethodsBranch = null;

                        EncodeItem = null;
                        DecodeItem = null;
                    }

                    Service?.Refresh();

                    // Restart never sends a stop or start request itself; it only waits up to
                    // ServiceTimeout for the service to stop and then to run again, so it relies
                    // on the service restarting on its own.
                    if (Service?.Status == ServiceControllerStatus.Running)
                    {
                        Service?.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(ServiceTimeout));
                    }

                    if (Service?.Status == ServiceControllerStatus.Stopped)
                    {
                        WriteLog("\"{0}\" service status stopped", ServerName);
                    }

                    WriteLog("Attempting to restart \"{0}\" service", ServerName);

                    Service?.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(ServiceTimeout));
                    Service?.Refresh();

                    if (Service?.Status == ServiceControllerStatus.Running)
                    {
                        WriteLog("Successfully restarted \"{0}\"", ServerName);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        public static void InitializeMethodItems()
        {
            try
            {
                // The null-coalescing assignments keep an item already found, so only the missing
                // one is looked up; a failed lookup leaves the field null and the next call
                // retries.
                EncodeItem = EncodeItem ?? GetMethodItems("Encode");
                DecodeItem = DecodeItem ?? GetMethodItems("Decode");
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }
        }

        /// <summary>
        /// Called by <see cref="GetMethodItems(string)"/> to find the <see cref="UABranch"/> object named <see cref="ServerBranchName"/> that contains method items.
        /// </summary>
        private static void GetMethodBranch()
        {
            try
            {
                if (Server == null || !Server.Connected)
                {
                    Connect();
                }

                if (Server.Connected)
                {
                    var list = Server.Browse().ToList();

                    foreach (var item in list)
                    {
                        WriteLog("Server Browse returned item \"{0}\"", item.BrowsePath);
                    }

                    UABranch calc_fields_branch = list.FirstOrDefault(i => i.BrowsePath == ServerBranchName) as UABranch;

                    if (calc_fields_branch is not null)
                    {
                        MethodsBranch = calc_fields_branch.Browse().FirstOrDefault(i => i.BrowsePath == "Methods");

                        if (MethodsBranch is not null)
                        {
                            WriteLog("MethodsBranch field set to UABranch \"{0}\"", MethodsBranch.BrowsePath);
                        }
                    }
                    else
                    {
                        WriteLog("Server \"{0}\" did not have a UABranch named \"{1}\"", Server.UserFriendlyName, ServerBranchName);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Return a <see cref="UAItem"/> that represents a <see cref="UAServer"/> method named <paramref name="method_name"/>.
        /// </summary>
        /// <param name="method_name">
        /// <see cref="UAServer"/> method name to find.
        /// </param>
        /// <returns>
        /// <see cref="UAItem"/> representing found method when item is found, otherwise null.
        /// </returns>
        private static UAItem GetMethodItems(string method_name)
        {
            try
            {
                if (MethodsBranch == null)
                {
                    GetMethodBranch();
                }

                if (MethodsBranch == null)
                {
                    // When the "Methods" branch cannot be found the cached server and method items
                    // are dropped and the service is waited on, and null is returned; the next
                    // Encode or Decode call starts discovery again from scratch.
                    Restart();
                }
                else
                {
                    string browse_path = $"{MethodsBranch.BrowsePath}.{method_name}";

                    return MethodsBranch.Browse().FirstOrDefault(i => i.BrowsePath == browse_path) as UAItem;
                }
            }
            catch (Exception exception)
            {
                WriteLog(exception);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Unlike the creator URL, the machine name is not lowercased here.
        /// </summary>
        private static string GetLocalURL() => new UriBuilder("opc.tcp", Environment.MachineName, Port, "ProtobufServer").ToString();
        private static string GetAssemblyPath() => Directory.GetParent(Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path))).FullName;

        /// <summary>
        /// The service is matched by its service name rather than display name, so the installed
        /// service name must equal ServerName exactly.
        /// </summary>
        private static ServiceController GetProtobufService() => ServiceController.GetServices().FirstOrDefault(i => i.ServiceName == ServerName);

        private static void InitializeLogTracker()
        {
            try
            {
                if (Logger == null)
                {
                    Logger = LogManager.GetLogger(_logger_instanceid);
                }
                if (!Logger.Initialized)
                {
                    // The log file name ends with an 8-character random id fixed per process, so
                    // each run writes to its own file.
                    Logger.Initialize($@"Log Files/OPC Expert MQTT Server", $"{typeof(ProtobufServerManager).Name}.{_logger_instanceid}");

                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
        }

        private static void WriteLog(Exception exception)
        {
            try
            {
                InitializeLogTracker();

                // Frame 1 is the method that called WriteLog, so the log line names where the
                // exception was caught.
                var message = $"{new StackTrace().GetFrame(1).GetMethod().Name} - {exception.GetType().Name} : {exception.Message}";
                Logger.WriteError(message);

                Console.WriteLine(message);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private static void WriteLog(string format, params object[] obj)
        {
            try
            {
                InitializeLogTracker();

                // With no arguments the format string is logged as is, so braces in it are not
                // treated as placeholders.
                var msg = obj == null ? format : string.Format(format, obj);

                Logger.WriteInfo(msg);

                Console.WriteLine(msg);
            }
            catch (Exception exception)
            {
                Console.WriteLine($"WriteLog: {exception.Message}");
            }
        }
    }
}
