using Debugging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CommonInterfaces
{
    /// <summary>
    /// This structure represents a <c>netstat</c> line as an object. The line
    /// consists of the following parameters: 
    /// <list type="bullet">
    /// <item><term><see cref="Protocol"/></term><description>Protocol such as TCP or UDP.</description></item>
    /// <item><term><see cref="LocalAddress"/></term><description>Represents localized IP address and port.</description></item>
    /// <item><term><see cref="ForeignAddress"/></term><description>Represents foreign IP address and port.</description></item>
    /// <item><term><see cref="State"/></term><description>State of the current socket</description></item>
    /// <item><term><see cref="ProcessID"/></term><description>Program Data ID, this is a systematic value provided by Windows.</description></item>
    /// </list>
    /// </summary>
    public struct PortInformation
    {
        /// <summary>
        /// The process is cached so the Exited handler is attached only once. Because this is a
        /// struct, values set by Initialize and InitializeProcess stay on the instance the call was
        /// made on, and earlier copies keep their old values.
        /// </summary>
        private Process m_process;

        /// <summary>
        /// Stores the IP address found. This is typically the 
        /// local address.
        /// </summary>
        public IPAddress IPAddress { get; private set; }

        /// <summary>
        /// Protocol value found during the <c>netstat -aon</c> command.
        /// This string is the term TCP or UDP.
        /// </summary>
        public string Protocol { get; private set; }

        /// <summary>
        /// Local Address as found by <c>netstat</c>. This string is a sequence
        /// which has a structure such as: X.X.X.X:PORT
        /// </summary>
        public string LocalAddress { get; private set; }

        /// <summary>
        /// Foreign Address as found by <c>netstat</c>. This string is a sequence
        /// which has a structure such as: X.X.X.X:PORT. However, in practice this
        /// address is typically: <c>*:*</c>
        /// </summary>
        public string ForeignAddress { get; private set; }

        /// <summary>
        /// The port associated with this port information object.
        /// This is called from the initialization of the <c>netstat</c> parsing.
        /// It should be consistent with the <see cref="LocalAddress"/> and
        /// <see cref="ForeignAddress"/>.
        /// </summary>
        public int Port { get; private set; }


        /// <summary>
        /// Process data ID as found by Windows. This ID is not consistent
        /// and the ID is shared across all similar processes. To be confident
        /// in identifying the function of the process use the <see cref="ProcessName"/>
        /// property.
        /// </summary>
        public int ProcessID { get; private set; }

        /// <summary>
        /// Name of the executable running or associated with the current process.
        /// This string is parsed by using the <see cref="ProcessID"/> and then
        /// locating the process in the collection of known running processes. This
        /// string is then used to identify the process as <c>name.exe</c> or <c>name.dll</c>
        /// etc.
        /// </summary>
        public string ProcessName { get; private set; }

        /// <summary>
        /// State of the process as found by <c>netstat</c>
        /// </summary>
        public string State { get; private set; }

        /// <summary>
        /// Check if the current PortInformation structure is active.
        /// This value is calculated by seeing if the process is found,
        /// if the process exited, or not.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Initialize this port information based upon found values of
        /// LocalAddress ProcessID etc. This will set the internal values
        /// and try to initialize the internal process by calling <see cref="InitializeProcess"/>
        /// </summary>
        private void Initialize()
        {
            // If the process name is undefined, try to initialize
            // it by using the previously defined process ID.
            if (String.IsNullOrEmpty(ProcessName))
                ProcessName = LookupProcessName(ProcessID);

            // Lastly, if the local address doesn't have a defined IP Address parse it.
            if (!String.IsNullOrEmpty(LocalAddress))
            {
                try
                {
                    int port_colon = LocalAddress.LastIndexOf(':');
                    string local_a = (port_colon < 0 ? LocalAddress : LocalAddress.Substring(0, port_colon)).Trim('[', ']');
                    IPAddress = IPAddress ?? IPAddress.Parse(local_a);
                }
                catch (Exception e)
                {
                    LogTrace.WriteError(String.Format("An error occurred when parsing PortInformation IPAddress(local): \"{0}\". ERROR: {1}", LocalAddress, e));
                    throw e;
                }
            }


            // Try to initialize the process.
            InitializeProcess();
        }

        /// <summary>
        /// Initialize the internal process data structure.
        /// </summary>
        private void InitializeProcess()
        {
            // The lookup throws when no process has the ID, for example ID -1 or a process that
            // has already ended. That failure leaves m_process and IsActive unchanged.
            try
            {
                if (m_process == null)
                {
                    m_process = Process.GetProcessById(ProcessID);
                    m_process.Exited += Process_Exited;
                }

                IsActive = m_process != null;
            }catch(Exception e)
            {

            }

        }

        private void Process_Exited(object sender, EventArgs e)
        {
            // Once the process has exited it can no longer be a valid
            // port information, this is only valid as long as there is a 
            // process listening to the provided port.
            IsActive = false;
        }

        /// <summary>
        /// This runs Initialize first, so an unparsable LocalAddress throws here. An empty one
        /// leaves IPAddress null for the check below.
        /// </summary>
        public bool IsLoopBack()
        {
            // Try to initialize this port information just in case
            Initialize();
            return IPAddress.IsLoopback(IPAddress);
        }

        /// <summary>
        /// Get the endpoint found/associated with this port information.
        /// </summary>
        public string GetEndpoint()
        {
            // Try to initialize this port information just in case
            Initialize();

            // Convert the IPv4 or IPv6 to a string and check results.
            string ip_endpoint = IPAddress.ToString();

            // IPv6 Loopback, special URI formatting (wrap brackets around the IP)
            if (ip_endpoint == "::1" && IPAddress.AddressFamily == AddressFamily.InterNetworkV6)
                return String.Format("[{0}]:{1}", ip_endpoint, Port);
            // IPv6 any address, this means that we are listing to the network interfaces found
            // after getting this endpoint all application connections reference this as well as the
            // network interfaces.
            else if (ip_endpoint == "::")
            {
                return String.Format("127.0.0.1:{0}", Port);

            }

            return String.Format("{0}:{1}", ip_endpoint, Port);
        }

        /// <summary>
        /// Get the process found during the initialization.
        /// This code verifies that the port information has a valid
        /// process or not. Returns null if the process cannot be found
        /// in the system.
        /// </summary>
        public Process GetProcess()
        {
            // Try to Initialize the process
            InitializeProcess();

            // This is null when the process could not be found.
            return m_process;
        }

        /// <summary>
        /// The columns follow netstat -aon order: protocol, local address, foreign address, state,
        /// PID. The port is stored as given and not read from the line. A line with fewer than four
        /// fields throws, which the TryParse callers turn into false.
        /// </summary>
        private static PortInformation Parse(int port, string[] split)
        {
            PortInformation information = new PortInformation();
            information.Protocol = split[0];
            information.Port = port;
            information.LocalAddress = split[1];
            information.ForeignAddress = split[2];
            information.State = split[3];
            information.ProcessID = split.Length < 5 ? -1 : int.Parse(split[4]);
            return information;
        }

        private static PortInformation Parse(string[] split)
        {
            string port_ = split[1].Split(':').LastOrDefault().ToString();
            return Parse(int.Parse(port_), split);
        }

        /// <summary>
        /// Attempt to create a port information from the provided line. It may
        /// fail if there is no parsable portion found.
        /// </summary>
        private static bool TryParse(string line, out PortInformation information)
        {
            // Removing empty entries collapses netstat's space padding into one field per column.
            // Only spaces act as separators.
            string[] split = line.Split(new string[] {" "}, StringSplitOptions.RemoveEmptyEntries);
            // On failure the out value is a default struct, so callers must check the return value
            // before using it.
            information = new PortInformation();
            try
            {
                information = Parse(split);
            }catch(Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Attempt to create a port information from the provided line. It may
        /// fail if there is no parsable portion found.
        /// </summary>
        private static bool TryParse(int port, string line, out PortInformation information)
        {
            string[] split = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            return TryParse(port, split, out information);
        }

        private static bool TryParse(int port, string[] split, out PortInformation information)
        {
            // On failure the out value is a default struct, so callers must check the return value
            // before using it.
            information = new PortInformation();
            try
            {
                information = Parse(port, split);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Attempt to retrieve a process name by the provided ID.
        /// </summary>
        private static string LookupProcessName(int id)
        {
            // A missing, ended or invalid ID, such as -1, gives null instead of an exception.
            try
            {
                return Process.GetProcessById(id).ProcessName;
            }
            catch(Exception e) { }

            return null;
        }

        private static NetworkInterface GetNetwork(string address)
        {
            return null;
        }

        /// <summary>
        /// Attempt to parse a URL for a port. This method attempts to use the
        /// Uri class in order to identify a port. This method acts the same
        /// as <see cref="TryGetPort"/> however it will throw the exception
        /// instead of returning False.
        /// </summary>
        public static int GetPort(string url)
        {
            return new Uri(url).Port;
        }

        /// <summary>
        /// Attempt to parse a URL for a port. This method attempts to use the
        /// Uri class in order to identify a port. This method accepts a nullable
        /// url which will return False.
        /// </summary>
        public static bool TryGetPort(string url, out int port)
        {
            // The port stays -1 whenever the URL cannot be parsed.
            port = -1;
            try
            {
                port = GetPort(url);
                return true;
            }catch(Exception e) { }
            return false;
        }

        /// <summary>
        /// Check if the url has a matching port with the port found.. This method uses
        /// the Uri class in order to parse the URL and fetch a port. If the port number
        /// is found and if it matches this method returns True, else False.
        /// </summary>
        public static bool MatchPorts(string url, int port_found)
        {
            // Empty URLs and negative ports never match.
            if (String.IsNullOrEmpty(url))
                return false;

            if (port_found < 0)
                return false;

            int port;
            if(TryGetPort(url, out port))
                return port == port_found;
            else
            {
                // Check the URL in the format https://8080/ or http://8080/
                string[] strings = url.Split(':');
                // This is reached only when Uri rejects the string. The part of the third
                // colon-separated piece before its first slash is tried as the port, so
                // "x:y:8080/z" yields 8080.
                if(strings.Length > 2)
                {
                    // Check again but pop of the first host if it fails.
                    strings = strings[2].Split('/');
                    // A missing or non-numeric piece ends in false.
                    if(int.TryParse(strings.FirstOrDefault(), out port))
                        return port == port_found;
                }
            }

            return false;
        }

        /// <summary>
        /// The lines of <c>netstat -aon</c>. Where the machine has no Windows netstat (Mono on Linux), the same
        /// lines (protocol, local and foreign address, state, PID) are made from its connection table (028).
        /// </summary>
        private static string[] NetStatLines()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return NetStat.Run("-aon").Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Func<LiteInterfaces.IPEndpointWrapper, string> address = a => a.Address == null ? "0.0.0.0" : a.Address.Contains(":") ? "[" + a.Address + "]" : a.Address;
            using (var table = new LiteInterfaces.NetworkStatistics.IPHelperWrapper())
                return table.GetAllConnections().Select(c => c.Protocol == LiteInterfaces.NetworkStatistics.ProtocolType.TCP
                    ? String.Format("TCP {0}:{1} {2}:{3} {4} {5}", address(c.LocalIPAddress), c.LocalPort, address(c.RemoteIPAddress), c.RemotePort ?? 0,
                        c.State == TcpState.Listen ? "LISTENING" : c.State.ToString().ToUpper(), c.ProcessID)
                    : String.Format("UDP {0}:{1} *:* {2}", address(c.LocalIPAddress), c.LocalPort, c.ProcessID)).ToArray();
        }

        /// <summary>
        /// Get a list of port information values found via <c>netstat -aon</c>. If a
        /// port is provided, the process list is filtered by the provided port.
        /// </summary>
        /// <remarks>
        /// This method calls <see cref="NetStat.Run(string, bool)"/> with arguments <c>-aon</c>
        /// and has <see cref="bool"/> wait_for_exist as <contract>true</contract>. 
        /// This will always select all local addresses and not report on wifi and ethernet
        /// bound addresses.
        /// </remarks>
        public static Dictionary<int, List<PortInformation>> GetPortInformationByProcess(int port = -1)
        {
            // Entries are grouped by ProcessID, and lines without a PID column share the key -1.
            Dictionary<int, List<PortInformation>> dpidInformation = new Dictionary<int, List<PortInformation>>();

            // netstat output is split on the platform newline, and blank lines are dropped.
            string[] strings = NetStatLines();

            // A negative port means no filter, and every parsable line is kept.
            bool open = port < 0;
            for (int i = 0; i < strings.Count(); i++)
            {
                string line = strings[i];
                // The title and column header are skipped only at their usual positions. If they
                // appear elsewhere, they still fail to parse below and are dropped.
                if (i == 0 && line == "Active Connections")
                {

                }
                else if (i == 1 && line.StartsWith("  Proto  Local Address"))
                {

                }
                else
                {
                    // The filter is a substring test on the whole line, so port 80 also takes
                    // lines containing ":8080" or a foreign address ending in ":80".
                    if (open || line.Contains(String.Format(":{0}", port)))
                    {
                        if (open)
                        {
                            PortInformation information;
                            // Unfiltered lines read their own port from the local address.
                            if (TryParse(line.Trim(), out information))
                            {
                                if (!dpidInformation.ContainsKey(information.ProcessID))
                                    dpidInformation[information.ProcessID] = new List<PortInformation>();
                                dpidInformation[information.ProcessID].Add(information);
                            }
                        }
                        else
                        {
                            PortInformation information;
                            // Filtered lines store the requested port, not the one shown on the
                            // line.
                            if (TryParse(port, line.Trim(), out information))
                            {
                                if (!dpidInformation.ContainsKey(information.ProcessID))
                                    dpidInformation[information.ProcessID] = new List<PortInformation>();
                                dpidInformation[information.ProcessID].Add(information);
                            }
                        }

                    }
                }
            }

            return dpidInformation;
        }

        /// <summary>
        /// Get a list of port information values found via <c>netstat -aon</c>. If a
        /// port is provided, the process list is filtered by the provided port.
        /// </summary>
        /// <remarks>
        /// This method calls <see cref="NetStat.Run(string, bool)"/> with arguments <c>-aon</c>
        /// and has <see cref="bool"/> wait_for_exist as <contract>true</contract>. 
        /// This will always select all local addresses and not report on wifi and ethernet
        /// bound addresses.
        /// </remarks>
        public static List<PortInformation> GetPortInformation(int port = -1)
        {
            // A port below 1 keeps every line, and each entry then stores that port. With the
            // default -1, every entry's Port is -1.
            List<PortInformation> collection = new List<PortInformation>();

            string[] strings = NetStatLines();
            for (int i = 0; i < strings.Count(); i++)
            {
                string line = strings[i];
                if (i == 0 && line == "Active Connections")
                {

                }
                else if (i == 1 && line.StartsWith("  Proto  Local Address"))
                {

                }
                else
                {
                    // Port is less than one so it considers to include all registered open ports.
                    // The port is a valid ushort so that the port can appropreately be found
                    // in the result processing.
                    if (port < 1 || line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries)
                        .Skip(1).Take(2).Any(a => a.EndsWith(String.Format(":{0}", port))))
                    {
                        // Lines that fail to parse, such as headers in an unexpected position, are
                        // silently dropped.
                        PortInformation information;
                        if(TryParse(port, line.Trim(), out information))
                            collection.Add(information);
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// Check if a port is being used.
        /// </summary>
        /// <returns>Port is allowed to be used if true, else false.</returns>
        public static bool CheckPortAvailability(int port, out List<PortInformation> collection)
        {
            collection = new List<PortInformation>();

            // A netstat failure reports the port as unavailable. The ushort cast wraps large
            // values, e.g. 65536 becomes 0, which lists every entry.
            try
            {
                // Get a list of registered ports for checking whether or not
                // the port the user is trying to open is locked.
                collection = GetPortInformation((ushort)port);
            }
            catch (Exception e)
            {
                return false;
            }

            // If the collection has a process running on the Port then return false.
            foreach (PortInformation information in collection)
            {
                // Any returned entry in the LISTENING state makes the port unavailable.
                // Lowercasing makes this check ignore case.
                if (information.State.ToLower().Contains("listening"))
                    return false;
                // An entry whose local address has the port and whose PID is above zero also
                // counts as taken. Entries with PID 0 or -1 do not.
                if (information.LocalAddress.EndsWith(String.Format(":{0}", port)) &&
                    information.ProcessID > 0)
                {
                    return false;
                }
            }

            // True only when netstat ran and no entry qualified.
            return true;
        }

        /// <summary>
        /// Get a list of running applications using the port. This function
        /// does not verify the action or such. It literally just returns application names
        /// and applies no functionality or such.
        /// </summary>
        public static List<string> GetApplications(int port)
        {
            // A PID that cannot be looked up adds null as a name, and it is added only once.
            List<string> strings = new List<string>();

            // Get a list of registered ports for checking whether or not
            // the port the user is trying to open is locked.
            List<PortInformation> port_entries = GetPortInformation((ushort)port);
            
            // Find matching applications using the provided port.
            foreach (PortInformation information in port_entries)
            {
                string process_name = LookupProcessName(information.ProcessID);
                if (!strings.Contains(process_name))
                    strings.Add(process_name);
            }

            return strings;
        }

        /// <summary>
        /// Check if the desired port is running a specific process. If <paramref name="exact"/> is true
        /// this function will check if the process name found equals the process name. Else it will
        /// check if the process name found <see cref="string.Contains(string)"/> the process
        /// name or not.
        /// </summary>
        public static bool ApplicationRunning(int port, string process_name, bool exact = true)
        {
            List<PortInformation> information_list = GetPortInformation((ushort)port);
            foreach (PortInformation information in information_list)
            {
                // Process.ProcessName has no ".exe" extension, and both comparisons are
                // case-sensitive.
                string process_found = LookupProcessName(information.ProcessID);
                if (exact)
                {
                    if (process_found == process_name)
                        return true;
                }
                else if (process_found != null && process_found.Contains(process_name))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches by PID across all entries returned for the port, including those whose port
        /// appears only on the foreign address.
        /// </summary>
        public static bool ApplicationRunning(int port, int process_id)
        {
            // Get a list of registered ports for checking whether or not
            // the port the user wants running.
            List<PortInformation> information_list = GetPortInformation((ushort)port);
            foreach (PortInformation information in information_list)
                if (information.ProcessID == process_id)
                    return true;

            return false;
        }

        private static Dictionary<string, NetworkInterface> n_interfaces =
            new Dictionary<string, NetworkInterface>();

        /// <summary>
        /// Check if the port is in use or not via the <see cref="IPGlobalProperties"/>
        /// class. The port is considered taken if it is found as an active TCP
        /// or UDP listener.
        /// </summary>
        /// <param name="port">port to check</param>
        /// <param name="tcp">check tcp listeners</param>
        /// <param name="udp">check udp listeners</param>
        /// <returns>Returns whether or not the port is already been taken.</returns>
        public static bool CheckPortAvailability(int port, bool tcp = true, bool udp = false)
        {
            // Get a list of all the registered local address tuples (IP, Port) combinations
            // being used on the current machine by either TCP or UDP as a distinction.
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            // Unlike the netstat-based overload, true here means the port is taken. Only listeners
            // are checked, on any local address.
            if (tcp)
            {
                IPEndPoint[] endpoints = properties.GetActiveTcpListeners();
                foreach (IPEndPoint endpoint in endpoints)
                    if (endpoint.Port == port)
                        return true;
            }
            if (udp)
            {
                IPEndPoint[] endpoints = properties.GetActiveUdpListeners();
                foreach (IPEndPoint endpoint in endpoints)
                    if (endpoint.Port == port)
                        return true;
            }

            return false;
        }

        public static bool HasApplicationRunning(int port)
        {
            // Any netstat line matching the port text counts, whether or not its process can still
            // be found.
            return GetPortInformation((ushort)port).Any();
        }

        public static List<int> LocalPortScan(List<int> ports)
        {
            List<int> port_scan_results = new List<int>();
            // netstat runs once per port. The list is copied before the loop, and an exception,
            // including a null list, ends the scan with the ports found so far.
            try
            {
                foreach(int port in ports.ToList())
                    if (HasApplicationRunning(port))
                        port_scan_results.Add(port);
            }catch(Exception e) { }
            return port_scan_results;
        }
    }
}
