/*
 * Builds OPC UA server, branch and item references for the product's servers on a given computer.
 * Each server is identified by its application name, which GetUriBuilder maps to a fixed opc.tcp
 * port and path; the Create methods put that endpoint into an ApplicationDescription as its only
 * discovery URL and wrap it, with the computer, in a UAServer. Branch and item references turn a
 * path into a NodeId, parsed in full when it starts with "ns=" and otherwise taken as a string
 * identifier in namespace 2. GetUAServer picks the server for an identifier by its prefix.
 */
using Expert_Server_Configuration;
using Opc.Ua;
using Resources;
using System;

namespace Resources.InterProcess
{
    /// <summary>
    /// Holds only static members; every call builds new objects and none keeps state between calls.
    /// </summary>
    public class UAServerHelper
    {
        /// <summary>
        /// Namespace index for item paths without an "ns=" prefix; it is an int constant but
        /// converts implicitly to the ushort parameter of CreateItemReference.
        /// </summary>
        public const int ItemNamespace = 2;
        /// <summary>
        /// Namespace index for branch paths without an "ns=" prefix; equal to ItemNamespace, so
        /// branches and items land in the same namespace by default.
        /// </summary>
        public const int BranchNamespace = 2;

        /// <summary>
        /// Constructs the URL for the archive server on given machine.
        /// </summary>
        public static string GetArchiveServerEndpoint(string computer)
        {
            // Unlike the Create methods this returns only the endpoint string, or null if the name
            // were missing from GetUriBuilder.
            return  GetEndpoint(computer, "OPC Expert Archive Server");
        }

        /// <summary>
        /// Constructs the UAServer reference for the simulation server on given machine.
        /// </summary>
        public static UAServer CreateSimulationServer(string computer)
        {
            // Like every string-taking Create overload here, wraps the host name in a new
            // EComputer, passing null as its first argument, and delegates to the EComputer
            // overload.
            return CreateSimulationServer(new EComputer(null, computer));
        }
        /// <summary>
        /// Constructs the UAServer reference for the simulation server on given machine.
        /// </summary>
        public static UAServer CreateSimulationServer(EComputer computer)
        {
            // Each Create method passes the same literal as application name and as the
            // GetEndpoint key, so the two must stay identical and match a case in GetUriBuilder,
            // otherwise the discovery URL added is null.
            var applicationDescription = new ApplicationDescription
            {
                DiscoveryUrls = new StringCollection(),
                ApplicationName = new LocalizedText("OPC Expert Simulation Server")
            };
            applicationDescription.DiscoveryUrls.Add(GetEndpoint(computer.BrowsePath, "OPC Expert Simulation Server"));
            var uaSimulationServer = new UAServer(computer, applicationDescription);
            return uaSimulationServer;
        }

        /// <summary>
        /// Constructs the UAServer reference for the Datapool Server on given machine.
        /// </summary>
        public static UAServer CreateDatapool(string computer)
        {
            return CreateDatapool(new EComputer(null, computer));
        }
        /// <summary>
        /// Constructs the UAServer reference for the Datapool Server on given machine.
        /// </summary>
        public static UAServer CreateDatapool(EComputer computer)
        {
            var applicationDescription = new ApplicationDescription
            {
                DiscoveryUrls = new StringCollection(),
                ApplicationName = new LocalizedText("OPC Expert UA Server")
            };
            applicationDescription.DiscoveryUrls.Add(GetEndpoint(computer.BrowsePath, "OPC Expert UA Server"));
            var uaSimulationServer = new UAServer(computer, applicationDescription);
            return uaSimulationServer;
        }

        public static bool FetchDatapool(EComputer computer, out UAServer datapool)
        {
            // Looks among the computer's known servers for a ProgID ending in "/OpcExpert", the
            // path the datapool endpoint uses; a match that is not a UAServer becomes null through
            // the as cast.
            datapool = computer.Servers.Find(i => i.ProgID.EndsWith("/OpcExpert")) as UAServer;
            if (datapool == null)
            {
                // Only when the first search fails is the computer browsed and the search
                // repeated; datapool stays null if there is still no match, and the method returns
                // false.
                computer.Browse();
                datapool = computer.Servers.Find(i => i.ProgID.EndsWith("/OpcExpert")) as UAServer;
            }
            return datapool != null;
        }

        /// <summary>
        /// Constructs the UAServer reference for the Mqtt broker on given machine.
        /// </summary>
        public static UAServer CreateMqttBrokerServer(string computer)
        {
            return CreateMqttBrokerServer(new EComputer(null, computer));
        }
        /// <summary>
        /// Constructs the UAServer reference for the Mqtt broker on given machine.
        /// </summary>
        public static UAServer CreateMqttBrokerServer(EComputer computer)
        {
            var applicationDescription = new ApplicationDescription
            {
                DiscoveryUrls = new StringCollection(),
                ApplicationName = new LocalizedText("OPC Expert MQTT UA Broker")
            };
            applicationDescription.DiscoveryUrls.Add(GetEndpoint(computer.BrowsePath, "OPC Expert MQTT UA Broker"));
            var uaMqttClient = new UAServer(computer, applicationDescription);
            return uaMqttClient;
        }
        /// <summary>
        /// Constructs the UAServer reference for the Rest API on given machine.
        /// </summary>
        public static UAServer CreateRestApiUAServer(string computer)
        {
            return CreateRestApiUAServer(new EComputer(null, computer));
        }
        /// <summary>
        /// Constructs the UAServer reference for the Rest API on given machine.
        /// </summary>
        public static UAServer CreateRestApiUAServer(EComputer computer)
        {
            var applicationDescription = new ApplicationDescription
            {
                DiscoveryUrls = new StringCollection(),
                ApplicationName = new LocalizedText("OPC Expert Rest API UA Server")
            };
            applicationDescription.DiscoveryUrls.Add(GetEndpoint(computer.BrowsePath, "OPC Expert Rest API UA Server"));
            var uaMqttClient = new UAServer(computer, applicationDescription);
            return uaMqttClient;
        }
        /// <summary>
        /// Constructs the UAServer reference for the SelvaRo server on given machine.
        /// </summary>
        public static UAServer CreateSelvaRoServer(string computer)
        {
            return CreateSelvaRoServer(new EComputer(null, computer));
        }
        /// <summary>
        /// Constructs the UAServer reference for the SelvaRo.
        /// </summary>
        public static UAServer CreateSelvaRoServer(EComputer computer)
        {
            var applicationDescription = new ApplicationDescription
            {
                DiscoveryUrls = new StringCollection(),
                ApplicationName = new LocalizedText("SelvaRo OPC UA Server")
            };
            // This name maps to port 59888, outside the 578xx range the other names in
            // GetUriBuilder use.
            applicationDescription.DiscoveryUrls.Add(GetEndpoint(computer.BrowsePath, "SelvaRo OPC UA Server"));
            var uaMqttClient = new UAServer(computer, applicationDescription);
            return uaMqttClient;
        }
        /// <summary>
        /// Constructs the UAServer reference for the Modbus Slave Server on given machine.
        /// </summary>
        public static UAServer CreateModbusSlaveServer(string computer)
        {
            return CreateModbusSlaveServer(new EComputer(null, computer));
        }
        /// <summary>
        /// Constructs the UAServer reference for the Modbus Slave Server on given machine.
        /// </summary>
        public static UAServer CreateModbusSlaveServer(EComputer computer)
        {
            var applicationDescription = new ApplicationDescription
            {
                DiscoveryUrls = new StringCollection(),
                ApplicationName = new LocalizedText("OPC Expert Modbus Slave UA Server")
            };
            applicationDescription.DiscoveryUrls.Add(GetEndpoint(computer.BrowsePath, "OPC Expert Modbus Slave UA Server"));
            var uaMqttClient = new UAServer(computer, applicationDescription);
            return uaMqttClient;
        }
        /// <summary>
        /// Constructs the UAServer reference for the Modbus Master Server on given machine.
        /// </summary>
        public static UAServer CreateModbusMasterServer(string computer)
        {
            return CreateModbusMasterServer(new EComputer(null, computer));
        }
        /// <summary>
        /// Constructs the UAServer reference for the Modbus Master Server on given machine.
        /// </summary>
        public static UAServer CreateModbusMasterServer(EComputer computer)
        {
            var applicationDescription = new ApplicationDescription
            {
                DiscoveryUrls = new StringCollection(),
                ApplicationName = new LocalizedText("OPC Expert Modbus Master UA Server")
            };
            applicationDescription.DiscoveryUrls.Add(GetEndpoint(computer.BrowsePath, "OPC Expert Modbus Master UA Server"));
            var uaMqttClient = new UAServer(computer, applicationDescription);
            return uaMqttClient;
        }

        /// <summary>
        /// Matching is exact and case-sensitive on the full application name; a name with no case,
        /// including null, falls through and returns null. The File, PerfMon and MQTT Publisher
        /// names have no Create method in this class and are reached only through GetEndpoint or
        /// CreateServerReference.
        /// </summary>
        public static UriBuilder GetUriBuilder(string computer, string server)
        {
            switch (server)
            {
                case "OPC Expert Rest API UA Server":
                    return new UriBuilder("opc.tcp", computer, 57900, "RestApiServer");
                case "OPC Expert UA Server":
                    return new UriBuilder("opc.tcp", computer, 57888, "/OpcExpert");
                case "SelvaRo OPC UA Server":
                    return new UriBuilder("opc.tcp", computer, 59888, "SelvaRo");
                case "OPC Expert MQTT UA Broker":
                    return new UriBuilder("opc.tcp", computer, 57897, "MQTTBroker");
                case "OPC Expert Archive Server":
                    return new UriBuilder("opc.tcp", computer, 57890, "/opcexpertarchiveserver");
                case "OPC Expert Simulation Server":
                    return new UriBuilder("opc.tcp", computer, 57896, "Simulation");
                case "OPC Expert File UA Server":
                    return new UriBuilder("opc.tcp", computer, 57895, "FileServer");
                case "OPC Expert PerfMon Server":
                    return new UriBuilder("opc.tcp", computer, 57894, "PerformanceMonitor");
                case "OPC Expert Modbus Slave UA Server":
                    return new UriBuilder("opc.tcp", computer, 57902, "ModbusSlaveServer");
                case "OPC Expert Modbus Master UA Server":
                    return new UriBuilder("opc.tcp", computer, 57903, "ModbusMasterServer");
                case "OPC Expert MQTT Publisher UA Server":
                    return new UriBuilder("opc.tcp", computer, 57883, "MqttPublisher");
            }
            return null;
        }
        public static string GetEndpoint(string computer, string server)
        {
            // The null-conditional passes a null builder through, so an unknown server name yields
            // null rather than throwing; CreateServerReference(UAServerManager) tests for that.
            return GetUriBuilder(computer, server)?.ToString();
        }

        public static UABranch CreateBranchReference(Resource parent, string path)
        {
            // With a single path argument the path also serves as browse and display name.
            return CreateBranchReference(parent, path, path);
        }
        public static UABranch CreateBranchReference(Resource parent, string path, string name)
        {
            return CreateBranchReference(parent, path, name, BranchNamespace);
        }
        public static UABranch CreateBranchReference(Resource parent, string path, string name, ushort namespaceindex)
        {
            // A null name falls back to the path; an empty name is kept as it is.
            name = name ?? path;
            ReferenceDescription desc;
            // The length check keeps Substring from throwing on paths shorter than three
            // characters; e.g. "ns=3;s=Tank" is handed whole to ExpandedNodeId, which reads
            // namespace 3 from the text, while "Tank" becomes a string identifier in
            // namespaceindex. A null path throws NullReferenceException here.
            if (path.Length > 2 && path.Substring(0, 3) == "ns=")
            {
                desc = new ReferenceDescription()
                {
                    NodeId = new ExpandedNodeId(path),
                    BrowseName = new QualifiedName(name),
                    DisplayName = new LocalizedText(name)
                };
            }
            else
            {
                desc = new ReferenceDescription()
                {
                    NodeId = new ExpandedNodeId(path, namespaceindex),
                    BrowseName = new QualifiedName(name),
                    DisplayName = new LocalizedText(name)
                };
            }
            var branch = new UABranch(parent, desc);
            return branch;
        }

        public static UAItem CreateItemReference(Resource parent, string path)
        {
            return CreateItemReference(parent, path, path);
        }
        public static UAItem CreateItemReference(Resource parent, string path, string name)
        {
            return CreateItemReference(parent, path, name, ItemNamespace);
        }
        public static UAItem CreateItemReference(Resource parent, string path, string name, ushort namespaceindex)
        {
            name = name ?? path;
            ReferenceDescription desc;
            // Unlike CreateBranchReference, a path with an "ns=" prefix takes its browse and
            // display names from the path itself, so the name argument has effect only for
            // unprefixed paths.
            if (path.Length > 2 && path.Substring(0, 3) == "ns=")
            {
                desc = new ReferenceDescription()
                {
                    NodeId = new ExpandedNodeId(path),
                    BrowseName = new QualifiedName(path),
                    DisplayName = new LocalizedText(path)
                };
            }
            else
            {
                desc = new ReferenceDescription()
                {
                    NodeId = new ExpandedNodeId(path, namespaceindex),
                    BrowseName = new QualifiedName(name),
                    DisplayName = new LocalizedText(name)
                };
            }
            var item = new UAItem(parent, desc);
            return item;
        }
        /// <summary>
        /// Case is ignored by lowering the identifier, so "OPCSystemObjects.x" also matches; a null
        /// identifier throws NullReferenceException. Each call builds a new reference on the local
        /// machine name rather than reusing one.
        /// </summary>
        public static UAServer GetUAServer(string identifer)
        {

            // Identifiers under the system object and command trees go to the SelvaRo server on
            // the local machine; all others go to the local datapool.
            if (identifer.ToLower().StartsWith("opcsystemobjects") || identifer.ToLower().StartsWith("opcsystemcommands"))
            {
                return CreateSelvaRoServer(Environment.MachineName);
            }
            else
            {
                return CreateDatapool(Environment.MachineName);
            }
        }

        /// <summary>
        /// Creates the UA server for the given node
        /// </summary>
        public static UAServer CreateServerReference(string computer, string server)
        {
            return CreateServerReference(new EComputer(null, computer), server);
        }
        /// <summary>
        /// Creates the UA server for the given node
        /// </summary>
        public static UAServer CreateServerReference(EComputer computer, string server)
        {
            var applicationDescription = new ApplicationDescription
            {
                DiscoveryUrls = new StringCollection(),
                ApplicationName = new LocalizedText(server)
            };
            // For a name GetUriBuilder does not list, GetEndpoint returns null and that null is
            // what is added here; only the UAServerManager overload falls back to another URL.
            applicationDescription.DiscoveryUrls.Add(GetEndpoint(computer.BrowsePath, server));
            var uaServer = new UAServer(computer, applicationDescription);
            return uaServer;
        }
        /// <summary>
        /// Creates the UA server for the given node
        /// </summary>
        public static UAServer CreateServerReference(UAServerManager manager)
        {
            // The manager's service name is tried first as a known application name, with the host
            // taken from the computer of the manager's current server.
            var server = GetEndpoint(manager.Server.Computer.BrowsePath, manager.ServiceName);

            // Unknown service names fall back to the URL held by the manager's server creator, so
            // servers outside the GetUriBuilder table still get an endpoint; ServerCreator and its
            // ServerURL must then be non-null.
            if (string.IsNullOrEmpty(server))
            {
                server = manager.ServerCreator.ServerURL.ToString();
            }

            ApplicationDescription applicationDescription = new ApplicationDescription
            {
                DiscoveryUrls = new StringCollection(),
                ApplicationName = new LocalizedText(manager.ServiceName)
            };
            applicationDescription.DiscoveryUrls.Add(server);
            // The new reference reuses the manager's existing computer object instead of creating
            // an EComputer.
            var uaServer = new UAServer(manager.Server.Computer, applicationDescription);
            return uaServer;
        }
    }
}
