/*
 * Collects an OPC UA server's URL, host, port, vendor and description, and can discover servers,
 * list their endpoints and test a connection before the dialog closes. The constructor fills the
 * three combo boxes from a known-server list filtered to UA entries. BuildUrl and CheckURL keep
 * the URL text and the host and port boxes in step, in opposite directions. Browse Computer runs
 * BrowseForUAServers on a worker thread while LiveMessageThread shows a modal progress box, and
 * the results reach the combos through UpdateUAUI. Check endpoints fills m_endpoints and the
 * endpoint list, whose selection decides which sign-in options are enabled for Test. OK validates
 * the fields through GetServerInfo and stores the result in serverinfo, which callers read through
 * ServerInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua;
using Opc.Ua.Client;
using Debugging;
using Ionic.Zip;
using CommonInterfaces.Modals;
using CommonInterfaces;
using static CommonInterfaces.Utilities;
using Resources;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;

namespace OPCExpert
{
    public partial class AddUAServer : System.Windows.Forms.Form
    {
        /// <summary>
        /// Result read by the caller through ServerInfo. btn_Ok_Click replaces it with validated
        /// input, and TestingEndpoints also overwrites it at the start of each test.
        /// </summary>
        ServerInfo serverinfo = new ServerInfo();

        /// <summary>
        /// Computer the dialog was opened for. The constructor uses it for name substitution and
        /// the window title, and TestingEndpoints uses it as the host of the temporary server.
        /// </summary>
        EComputer _Parent;
        /// <summary>
        /// Worker started by the Browse Computer and Test buttons. LiveMessageThread aborts this
        /// thread when the progress box closes with Cancel.
        /// </summary>
        private Thread BrowseThread;
        private Thread EndpointTest;

        /// <summary>
        /// UA entries from the known-server list. They feed the combo boxes, and the first entry's
        /// GUID is quoted as the example URL in the validation messages.
        /// </summary>
        private List<CommonInterfaces.Utilities.ServerInfo> DefaultServers = new List<ServerInfo>();
        /// <summary>
        /// Filled by btn_CheckEndpoints_Click in the same order as the rows of lb_Endpoints, so a
        /// list box index can be used directly as an index into this list.
        /// </summary>
        private List<EndpointDescription> m_endpoints;

        /// <summary>
        /// Re-entry guard for the three combo handlers. Each handler sets SelectedItem on the other
        /// boxes, and without this flag those assignments would run the other handlers in turn.
        /// </summary>
        private bool bupdating = false;
        private bool _live_message_box_cancelled = false;
        /// <summary>
        /// True while the endpoint and authentication groups are shown. btn_More_Click toggles it,
        /// and a successful endpoint check sets it.
        /// </summary>
        private bool bexpanded = false;

        /// <summary>
        /// The setter ignores its value, so outside code can only read the result.
        /// </summary>
        public ServerInfo ServerInfo { get => serverinfo; set { } }

        /// <summary>
        /// Temporary server built by the last test. It is left null when the certificate cannot be
        /// loaded or the connection fails.
        /// </summary>
        public UAServer m_server = null;

        /// <summary>
        /// Progress box shared by the browse and test runs. UpdateProgress writes to it only once
        /// it has been created.
        /// </summary>
        CommonInterfaces.Modals.CustomLiveUpdateBox LiveMessageBox;

        /// <summary>
        /// Builds the default-server list for the given computer, sets the host box and title,
        /// fills the combo boxes, and finally composes a starting URL from the host and the default
        /// port.
        /// </summary>
        public AddUAServer(EComputer _Computer)
        {
            InitializeComponent();
            // Starts collapsed so the hidden endpoint and authentication groups take no space. The
            // expanded height of 695 is set later by the endpoint check or by More.
            this.Size = new Size(530, 265);
            _Parent = _Computer;

            List<ServerInfo> availService = LoadKnownOPCServers(_Computer.BrowsePath, true);
            // The bitwise test keeps an entry whose Type has the UA flag, even when other flags
            // are also set.
            availService = availService.Where(s => (s.Type & ServerType.UA) != 0).ToList();
            // Entries with an empty or null ProgID are dropped, because the URL combo groups and
            // shows servers by ProgID.
            availService.RemoveAll(delegate (ServerInfo s) { return (s.ProgID == "" || s.ProgID == null); });


            // if the computer is not local, update the url information for each service to show that it is not local to Expert
            if (_Parent.IsLocal == false)
            {
                ServerInfo newserver = new ServerInfo();
                List<ServerInfo> procList = new List<ServerInfo>();
                for (int i = 0; i < availService.Count; i++)
                {
                    newserver = availService[i];
                    newserver.ProgID = availService[i].ProgID.Replace(Environment.MachineName, _Parent.UserFriendlyName);
                    newserver.GUID = availService[i].GUID.Replace(Environment.MachineName, _Parent.UserFriendlyName);
                    procList.Add(newserver);
                }

                // Only the rewritten entries become the defaults for a remote computer.
                DefaultServers = procList;
            }
            else
                DefaultServers = availService;


            // Allow the user to enter the computer name where he wants to add the server too, defaults to local.
            if (_Computer.IsLocal == false)
            {
                // For a remote computer, the host box and the window title use the computer's
                // original name.
                this.tb_Computer.Text = _Computer.GetOriginalName;
                this.Text = "Add OPC UA Server to computer " + _Computer.GetOriginalName;
            }
            else
            {
                // For the local computer, the host box and the title use the local NetBIOS name.
                this.tb_Computer.Text = SystemInformation.ComputerName;
                this.Text = "Add OPC UA Server to computer " + SystemInformation.ComputerName;
            }


            // fill comboboxes with known OPC UA servers
            AddKnownServersToComboBoxes();

            // finally, build Uri so that servers can be automatically detected
            BuildUrl();
        }

        /// <summary>
        /// Puts one ServerInfo per distinct Vendor, Description and ProgID into the matching combo
        /// box. GroupBy keeps the first entry of each group, and the designer marks all three
        /// combos as Sorted.
        /// </summary>
        private void AddKnownServersToComboBoxes()
        {
            // vendors
            cmb_Vendor.DisplayMember = "Vendor";
            cmb_Vendor.ValueMember = "Vendor";
            // Objects, not strings, are added here. The selection handlers depend on that: they
            // act only when the selected item is a ServerInfo.
            foreach (ServerInfo serv in DefaultServers.GroupBy(s => s.Vendor).Select(grp => grp.First()))
            {
                this.cmb_Vendor.Items.Add(serv);
            }

            // descriptions
            cmb_Descriptions.DisplayMember = "description";
            cmb_Descriptions.ValueMember = "description";
            foreach (ServerInfo serv in DefaultServers.GroupBy(s => s.Description).Select(grp => grp.First()))
            {
                this.cmb_Descriptions.Items.Add(serv);
            }

            // classID
            cmb_ClassID.DisplayMember = "ProgID";
            cmb_ClassID.ValueMember = "ProgID";
            // The URL combo gets one entry per distinct ProgID, and DisplayMember makes the ProgID
            // its shown text.
            foreach (ServerInfo serv in DefaultServers.GroupBy(s => s.ProgID).Select(grp => grp.First()).ToList())
            {
                this.cmb_ClassID.Items.Add(serv);
            }
        }

        /// <summary>
        /// Parses the URL text back into the form fields. It first rewrites the scheme to match the
        /// chosen radio button, then takes the host from the second colon-separated part and the
        /// port from the third. Any exception, such as text shorter than seven characters for the
        /// first Substring or a URL without a colon, is swallowed and leaves the fields unchanged.
        /// </summary>
        private void CheckURL()
        {
            try
            {
                // Holds the scheme picked by the radio buttons. opc.tcp is the default when
                // neither http nor https is checked.
                string timeout = "opc.tcp";
                string rest = "";
                if (this.rbtn_http.Checked)
                    timeout = "http";
                else if (this.rbtn_https.Checked)
                    timeout = "https";

                // Empty URL text leaves the host and port boxes as they are.
                if (this.cmb_ClassID.Text != "")
                {
                    // The prefixes are tested longest first. "https" must come before "http",
                    // otherwise an https URL would lose only four characters and keep a stray 's'.
                    if (this.cmb_ClassID.Text.Substring(0, 7).ToLower() == "opc.tcp")
                    {
                        rest = this.cmb_ClassID.Text.Remove(0, 7);
                        this.cmb_ClassID.Text = timeout + rest;
                    }
                    else if (this.cmb_ClassID.Text.Substring(0, 5).ToLower() == "https")
                    {
                        rest = this.cmb_ClassID.Text.Remove(0, 5);
                        this.cmb_ClassID.Text = timeout + rest;
                    }
                    else if (this.cmb_ClassID.Text.Substring(0, 4).ToLower() == "http")
                    {
                        rest = this.cmb_ClassID.Text.Remove(0, 4);
                        this.cmb_ClassID.Text = timeout + rest;
                    }

                    string[] parts = this.cmb_ClassID.Text.Split(new char[] { ':' });

                    int port = -1;
                    // Without a third part there is no port, and port stays -1.
                    if (parts.Count() > 2)
                    {
                        if (parts[2].Contains('/'))
                        {
                            // Only the text before the first '/' is the port. "4840/x" gives 4840.
                            var port_and_path = parts[2].Split('/');
                            int.TryParse(port_and_path[0], out port);
                        }
                        else
                        {
                            int.TryParse(parts[2], out port);
                        }
                    }

                    if (port > 65535) port = 65535;

                    // A port that is 0, negative or not parsed clears the port box instead of
                    // showing it.
                    if (port > 0)
                    {
                        this.tb_Port.Text = port.ToString();
                    }
                    else
                        this.tb_Port.Text = "";

                    // The second part keeps the "//" after the scheme, so the slashes are trimmed
                    // off. "//hosta" gives "hosta".
                    this.tb_Computer.Text = parts[1].Trim('/');
                    this.Text = "Add OPC UA Server to computer " + this.tb_Computer.Text;
                }
            }
            catch (Exception)
            {

            }
        }

        private void BuildUrl()
        {
            try
            {
                string timeout = "opc.tcp";
                UriBuilder uri_builder = new UriBuilder();

                if (this.rbtn_http.Checked)
                    timeout = "http";
                else if (this.rbtn_https.Checked)
                    timeout = "https";
                uri_builder.Scheme = timeout;
                uri_builder.Host = this.tb_Computer.Text.ToLower();
                // With an empty port box UriBuilder keeps its default port, and the URL has no
                // port part.
                if (tb_Port.Text != "")
                {
                    int port = 0;
                    // A failed parse leaves 0, which UriBuilder accepts. The port box is kept to
                    // digits by tb_Port_KeyPress and tb_Port_TextChanged.
                    int.TryParse(this.tb_Port.Text, out port);
                    uri_builder.Port = port;
                }

                this.cmb_ClassID.Text = uri_builder.ToString();
                this.Text = "Add OPC UA Server to computer " + this.tb_Computer.Text;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the show and hide icons into imageList1 under the keys "show" and "hide", which
        /// btn_showPassword_Click looks up. The list's 16x16 ImageSize from the designer sets the
        /// size the images are stored at.
        /// </summary>
        private void AddUaServer_Load(object sender, EventArgs e)
        {
            Size size = new Size(28, 28);
            imageList1.Images.Add("show", new Bitmap((Bitmap)OPCExpert.Properties.Resources.show_password.ToBitmap(), size));
            imageList1.Images.Add("hide", new Bitmap((Bitmap)OPCExpert.Properties.Resources.hide_password.ToBitmap(), size));

            // The password starts hidden, so the button first offers "show".
            btn_showPassword.Image = imageList1.Images["show"];
            btn_showPassword.ImageAlign = ContentAlignment.MiddleCenter;
        }
        /// <summary>
        /// Runs on BrowseThread and fills discovery_servers in three stages: the local discovery
        /// server on port 4840, a probe for an OPC Expert UA server, and a port scan of known UA
        /// ports. Progress goes through UpdateProgress to LiveMessageBox. The combined list reaches
        /// the form through UpdateUAUI, which switches to the UI thread.
        /// </summary>
        private void BrowseForUAServers(CommonInterfaces.Modals.CustomLiveUpdateBox liveBox)
        {
            /*--------------------
             * Setup
             *--------------------*/
            EComputer host = new EComputer(null, tb_Computer.Text);
            // Set when the typed host matches this machine's name, ignoring case. It decides
            // between the remote port scan and LocalUAPortScan.
            var isLocal = false;
            var config = EndpointConfiguration.Create();
            // Passed to EndpointConfiguration.Create when each discovery client is built below.
            var appconfig = new ApplicationConfiguration();
            config.OperationTimeout = 30000;


            // Cleared when the discovery server on 4840 lists itself. Port 4840 is then left out
            // of the port scan, because that port is already known to hold the discovery server.
            bool scan_for_expert_UA_server = true;

            // Collects the EServer results from all three stages, in the order they were found.
            List<EServer> discovery_servers = new List<EServer>();

            /*-------------------------
            * Local discovery server
            *-------------------------*/
            DiscoveryClient client = null;
            // Set to -1 when the discovery server cannot be reached, so that no second summary
            // message follows the error message.
            int localUaServers = 0;
            int expertUaServers = 0;
            int portscantotal = 0;
            // Only one discovery URL is listed: port 4840 with the /UADiscovery path on the typed
            // host.
            List<Uri> discoveryUrls = new List<Uri>()
            {
                new Uri("opc.tcp://" + host.BrowsePath + ":4840/UADiscovery")
            };
            List<int> ua_ports = new List<int>();
            if (host.GetOriginalName.ToLower() == Environment.MachineName.ToLower())
                isLocal = true;

            UpdateProgress("Searching local discovery server");
            foreach (var discoveryUrl in discoveryUrls)
            {
                try
                {
                    client = DiscoveryClient.Create(discoveryUrl, EndpointConfiguration.Create(appconfig));
                    client.TransportChannel.OperationTimeout = 30000;
                    // FindServers with null asks for every application the discovery server has
                    // registered.
                    ApplicationDescriptionCollection servers = client.FindServers(null);

                    if (servers.Count > 0)
                    {
                        for (int i = 0; i < servers.Count; i++)
                        {
                            // Entries for discovery servers are skipped. Only a discovery server
                            // reached on port 4840 affects the later scan.
                            if (servers[i].ApplicationType != ApplicationType.DiscoveryServer)
                            {
                                EServer entry = null;
                                // Both sides of the && are needed. An empty first URL
                                // short-circuits, so entry stays null and the final else logs it.
                                // Otherwise ServerExists returns a server the host already knows,
                                // or null when a new one must be made.
                                if(!string.IsNullOrEmpty(servers[i].DiscoveryUrls.FirstOrDefault())&& (entry = host.ServerExists(servers[i].DiscoveryUrls.FirstOrDefault()))==null)
                                {
                                    //The url in the stringcollection can be a mess at time.  Make sure it is not a bad string of urls
                                    var newurlstringcollection = host.ValidateUAServerUrls(servers[i].DiscoveryUrls);
                                    // The reported URL list is swapped for the validated one
                                    // before the UAServer is built from this description.
                                    servers[i].DiscoveryUrls.Clear();
                                    servers[i].DiscoveryUrls.AddRange(newurlstringcollection);
                                    // A new server is tagged as found through the discovery host,
                                    // which separates it from servers found by the port scan.
                                    entry = new UAServer(host, servers[i]) { DiscoverySource = EServer.ServerDiscoveryType.LocalDiscoveryHost };
                                    discovery_servers.Add(entry);
                                    localUaServers++;
                                }
                                else if (entry != null)
                                {
                                    // A known server is reused, and its discovery source is
                                    // overwritten to the discovery host.
                                    entry.DiscoverySource = EServer.ServerDiscoveryType.LocalDiscoveryHost;
                                    discovery_servers.Add(entry);
                                    localUaServers++;
                                }
                                else
                                {
                                    LogTrace.WriteError($"The discovery server {discoveryUrl} sent an empty url for the server {servers[i]?.ApplicationName}");
                                }
                            }
                            else if (discoveryUrl.Port == 4840)
                            {
                                // This is the discovery server itself, found through its standard
                                // port.
                                scan_for_expert_UA_server = false;
                            }

                        }

                        // The first URL that returns any server ends the loop. Later URLs are
                        // tried only when the earlier ones return nothing or fail.
                        break;
                    }
                }
                catch (Exception xcv)
                {
                    UpdateProgress("Could not reach the local discovery server");
                    // Marks failure so that the summary below stays silent.
                    localUaServers = -1;
                    LogTrace.WriteInfo("21121620 - Could not reach the local discovery server. Exception: " + xcv.Message);
                }
                finally
                {
                    // always close the discovery client.
                    if (client != null)
                    {
                        // The client is closed in the finally block, so it is closed on both
                        // success and failure.
                        client.Close();
                    }
                }
            }
            // Nothing more is reported for -1, because the catch above has already shown the
            // failure.
            if (localUaServers == -1)
            {

            }
            else if (localUaServers < 1)
                UpdateProgress("No UA Servers were found though the local discovery server");
            else
                UpdateProgress(localUaServers.ToString() + " UA Servers were found though the local discovery server");

            /*--------------------
            * OPC Expert UA Server
            *-------------------*/
            UriBuilder discoveryurl_uribuilder = host.CreateOpcExpertUAServerDiscoveryUrl();

            UpdateProgress("Scaning for OPC Expert UA servers");
            //Check to see if Expert was found though the UA LDS.
            if (!discovery_servers.Exists(s=> ((new UriBuilder(s.Url)).Port == discoveryurl_uribuilder.Port)))
            {
                // Runs only when no server found so far uses the same port as the OPC Expert
                // discovery URL, so the port found through discovery is not probed a second time.
                try 
                {
                    // A description is built by hand, because this server was not reported by any
                    // discovery server.
                    ApplicationDescription expertapplicationDescription = new ApplicationDescription();
                    expertapplicationDescription.DiscoveryUrls = new StringCollection();
                    expertapplicationDescription.DiscoveryUrls.Add(discoveryurl_uribuilder.ToString());

                    expertapplicationDescription.ApplicationName = new LocalizedText("OPC Expert");
                    EServer expertuaserver;
                    if ((expertuaserver = host.ServerExists(discoveryurl_uribuilder.ToString())) == null)
                    {
                        expertuaserver = new UAServer(host, expertapplicationDescription) { DiscoverySource = EServer.ServerDiscoveryType.LocalDiscoveryHost };
                        // On the local computer the OPC Expert server is added without a probe. A
                        // remote one is added only when DiscoverEndPoints(true) succeeds.
                        if (isLocal)
                        {
                            discovery_servers.Add(expertuaserver);
                            expertUaServers++;
                        }
                        else if (((UAServer)expertuaserver).DiscoverEndPoints(true))
                        {
                            discovery_servers.Add(expertuaserver);
                            expertUaServers++;
                        }
                    }
                    else
                    {
                        // A server the host already knows is added to the results, but it does not
                        // raise the count.
                        discovery_servers.Add(expertuaserver);
                    }


                    if (expertUaServers < 1)
                        UpdateProgress("No OPC Expert UA servers were found");
                    else
                        UpdateProgress(expertUaServers.ToString() + " OPC Expert UA servers were found");


                } catch(SocketException)
                {
                    // A SocketException only means OPC Expert is not listening on that host, so it
                    // is logged as a warning and the scan continues.
                    LogTrace.WriteWarning("OPC Expert is not running on the " + host.BrowsePath + " computer.  This may not be an error if OPC Expert is not intended to be running.");
                    UpdateProgress($"OPC Expert is not running on {host.BrowsePath}");
                }
            }


            /*--------------------
            * Port scan
            *-------------------*/
            Dictionary<int, List<string>> portScanList = new Dictionary<int, List<string>>();
            UpdateProgress("Performing port scan for UA Servers");
            List<CommonInterfaces.Utilities.ServerInfo> possibleUAServers = CommonInterfaces.Utilities.LoadKnownOPCServers(
                Properties.Resources.OPC_Server_GUIDs,
                Environment.MachineName, true);
            possibleUAServers = possibleUAServers.Where(s => (s.Type & ServerType.UA) != 0).ToList();
            foreach (CommonInterfaces.Utilities.ServerInfo serverIn in possibleUAServers)
            {
                string[] parts = serverIn.ProgID.Split(new char[] { ':' });
                if (parts.Count() < 3)
                    continue;

                parts = parts[2].Split(new char[] { '/' });
                int port = -1;
                // Only the text before '/' in the third part is the port. An entry with a port
                // that does not parse is ignored.
                if (int.TryParse(parts[0], out port))
                {
                    if (!scan_for_expert_UA_server && port == 4840)
                    {
                        continue;
                    }

                    // Builds a map from each port to the distinct full URLs seen on it. For
                    // example, two servers on 48010 with different paths give one key with two
                    // URLs. A port whose only URL is a UADiscovery one is still scanned, but it
                    // has no paths to try.
                    if (!portScanList.ContainsKey(port))
                        portScanList.Add(port, new List<string>());

                    if (!serverIn.ProgID.Contains("UADiscovery") && !portScanList[port].Contains(serverIn.ProgID.Trim()))
                        portScanList[port].Add(serverIn.ProgID.Trim());
                }
            }

            // Start the scan for non-local computers, otherwise we can take advantage of LocalList()
            if (!isLocal)
            {
                // On a remote host every candidate port is checked for being open. ua_ports
                // receives only the ports that answered.
                LogTrace.WriteInfo("21102701 - Starting the port scan on computer: " + host.BrowsePath);
                ComputerPortScan portScan = new ComputerPortScan(host.BrowsePath, portScanList.Keys.ToList());
                ua_ports = portScan.StartAsyncPortChecks();
                LogTrace.WriteInfo("21102702 - Finished port scan on computer: " + host.BrowsePath + " and found " + ua_ports.Count.ToString() + " ports");

                // An open port is probed only when neither this run's results nor the host's known
                // servers already have a server on that port.
                foreach (int port in ua_ports)
                {
                    bool bexists = false;

                    //Find the pot in the list of UA Servers.
                    foreach (UAServer uas in discovery_servers)
                    {
                        string[] parts = uas.ProgID.Split(new char[] { ':' });
                        parts = parts[2].Split(new char[] { '/' });
                        int uaport = -1;
                        if (int.TryParse(parts[0], out uaport))
                        {
                            if (uaport == port)
                            {
                                bexists = true;
                                break;
                            }
                        }
                    }

                    if (!bexists)
                    {
                        // Servers already registered on the host also count as existing, so they
                        // are not added twice.
                        foreach (UAServer uaserv in host.Servers.Where(t => t is UAServer))
                        {
                            string[] parts = uaserv.ProgID.Split(new char[] { ':' });
                            parts = parts[2].Split(new char[] { '/' });
                            int uaport = -1;
                            if (int.TryParse(parts[0], out uaport))
                            {
                                if (uaport == port)
                                {
                                    bexists = true;
                                    break;
                                }
                            }
                        }
                    }

                    //Could not find a port in the system that already exists, create the possible URL's and test the port for open http or opc.tcp interfaces.
                    if (!bexists)
                    {

                        //Create the standar port scan url.
                        ApplicationDescription discoveryUrl = new ApplicationDescription();
                        // The bare root URL on the open port is tried first.
                        discoveryUrl.DiscoveryUrls = new StringCollection();
                        discoveryUrl.DiscoveryUrls.Add("opc.tcp://" + host.BrowsePath + ":" + port + "/");

                        UAServer tempUAServer = new UAServer(host, discoveryUrl);

                        // DiscoverEndPoints(true) is the probe. Only a server that answers is
                        // kept, and its count feeds the summary message.
                        if (tempUAServer.DiscoverEndPoints(true))
                        {
                            tempUAServer.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                            discovery_servers.Add(tempUAServer);
                            portscantotal++;
                            bexists = true;
                        }

                        //The standard port scan url did not work, see if there is a url with the other known url paths.
                        if (!bexists)
                        {
                            // When the root URL fails, each known path for this port is tried in
                            // turn. Every open port came from the map's keys, so the lookup by
                            // port finds an entry.
                            if (portScanList.Count() > 0)
                                foreach (string url in portScanList[port])
                                {
                                    discoveryUrl = new ApplicationDescription();
                                    discoveryUrl.DiscoveryUrls = new StringCollection();
                                    string sUrl = url.ToString();
                                    // The table was loaded with the local machine name, so the URL
                                    // is pointed at the target host before the probe.
                                    sUrl = sUrl.Replace(Environment.MachineName, host.BrowsePath);
                                    discoveryUrl.DiscoveryUrls.Add(sUrl);

                                    tempUAServer = new UAServer(host, discoveryUrl);
                                    tempUAServer.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                                    if (tempUAServer.DiscoverEndPoints(true))
                                    {
                                        discovery_servers.Add(tempUAServer);
                                        portscantotal++;
                                        bexists = true;
                                        // The first path that answers is kept and the rest are
                                        // skipped.
                                        break;
                                    }
                                }
                        }
                    }

                }

                
            }
            else  // must be local
            {
                // On the local computer the ports of servers already found are gathered and passed
                // by ref, together with the port map, to LocalUAPortScan. Its extra servers are
                // appended to the results.
                List<EServer> localpotentialUAServers = new List<EServer>();
                foreach (UAServer tempserver in discovery_servers)
                {
                    // Takes the port from each found server's Url, so LocalUAPortScan can skip
                    // ports already covered.
                    int uaport = new Uri(tempserver.Url).Port;
                    ua_ports.Add(uaport);
                }
                localpotentialUAServers = host.LocalUAPortScan(ref ua_ports, portScanList);
                discovery_servers.AddRange(localpotentialUAServers);
            }

            if (portscantotal < 1)
                UpdateProgress("No servers were found though port scan");
            else
                UpdateProgress(portscantotal.ToString() + " servers were found though port scan");




            /* update list of UA servers */
            if (discovery_servers.Count() > 0)
            {
                // Runs only when something was found, because UpdateUAUI selects the first item of
                // the list.
                UpdateUAUI(discovery_servers);


                /*-------------------------
                * Final
                *-------------------------*/
                UpdateProgress("Found " + discovery_servers.Count() + " Servers total, adding Servers to selection", true, "OPC Expert has finished browsing " + host.UserFriendlyName + ", and has found " + discovery_servers.Count().ToString() + " UA Servers");
            }
            else
            {
                UpdateProgress("No servers were discoverd on " + host.UserFriendlyName, true, "OPC Expert has finished browsing, but was unable to find any UA servers on " + host.UserFriendlyName);
            }
        }

        /// <summary>
        /// Replaces the URL and description combos with the discovered servers' Url and Description
        /// strings and disables the vendor box. Invoke moves the call to the UI thread and blocks
        /// the worker until it returns. Because the items are now strings, the combo selection
        /// handlers return early.
        /// </summary>
        private void UpdateUAUI(List<EServer> servers)
        {
            if (this.cmb_ClassID.InvokeRequired)
            {
                this.cmb_ClassID.Invoke((MethodInvoker)delegate () { UpdateUAUI(servers); });
            }
            else
            {
                this.cmb_ClassID.Items.Clear();
                this.cmb_Descriptions.Items.Clear();
                this.cmb_Vendor.Enabled = false;
                foreach (EServer server in servers)
                {

                    this.cmb_ClassID.Items.Add(server.Url);
                    this.cmb_Descriptions.Items.Add(server.Description);
                }

                // Showing the first URL runs CheckURL through TextChanged. The explicit call then
                // makes sure the host and port boxes match it.
                this.cmb_ClassID.Text = this.cmb_ClassID.Items[0].ToString();
                CheckURL();
            }
        }

        /// <summary>
        /// Returns 0 when the port is enabled, otherwise the host's MonitorPortResult. A
        /// SocketException maps to 1 for error code 10061 (the refused case) and to 2 for any other
        /// socket error; any other exception also gives 2.
        /// </summary>
        private int CheckPort(string targetComputer, int testPort)
        {
            int ret = 0;
            bool bEnabled = false;
            int timeout = 10000;
            // A separate EComputer is built for the target name, so the check does not depend on
            // the computer the dialog was opened for.
            EComputer _host = new EComputer(null, targetComputer);

            //for this test timeout is 10 seconds
            try
            {
                string errorText = "";
                // The 10-second timeout is passed to EComputer.CheckPort, which reports through
                // bEnabled whether the port accepted the check.
                _host.CheckPort(testPort, timeout, ref errorText, out bEnabled);
                if (bEnabled)
                    ret = 0;
                else
                {
                    // Callers branch on 0, on 1 and on anything else. Any other MonitorPortResult
                    // value is therefore handled like the unreachable case.
                    ret = _host.MonitorPortResult;
                }
            }
            catch (Exception e)
            {
                if (e is SocketException)
                {
                    if (((SocketException)e).ErrorCode == 10061)
                    {
                        ret = 1; //"Target port is reachible, but port is refusing connection";
                    }
                    else
                    {
                        ret = 2; // "Target computer is not rechible or port closed by firewall.";
                    }

                }
                else ret = 2;

            }

            return ret;
        }

        /// <summary>
        /// Validates the URL, port and host in that order and stops at the first problem with a
        /// message. The out parameter is assigned first because C# requires it on every return
        /// path, including the early false returns.
        /// </summary>
        private bool GetServerInfo(out CommonInterfaces.Utilities.ServerInfo server)
        {
            server = new ServerInfo();
            if (cmb_ClassID.Text == "")
            {
                CustomMessageBox.CustomShowDialog("Please enter a server Url.");
                return false;
            }
            if (tb_Port.Text == "")
            {
                CustomMessageBox.CustomShowDialog("Enter a port for OPC UA server. " +
                    Environment.NewLine + "This port must be between 0 and 65535 (inclusive)");
                return false;
            }
            if (tb_Computer.Text == "")
            {
                CustomMessageBox.CustomShowDialog("Enter a host computer for OPC UA server.");
                return false;
            }

            server.Vendor = cmb_Vendor.Text;
            server.Description = cmb_Descriptions.Text;
            // The full URL is stored in GUID, which is the field the URL combo's entries are
            // matched on.
            server.GUID = cmb_ClassID.Text;
            server.Type = ServerType.UA;

            // if the server is on an external IP address, the URL must be entered fully
            if ((server.Type & (ServerType.UA | ServerType.Xi)) != 0)
            {
                ushort port = 0;
                // ushort.TryParse rejects anything above 65535 or anything that is not a number.
                // For example, "70000" fails here.
                if (!ushort.TryParse(tb_Port.Text, out port))
                {
                    CustomMessageBox.CustomShowDialog("Enter a valid port for OPC UA server. " +
                        Environment.NewLine + "This port must be between 0 and 65535 (inclusive)");
                    return false;
                }

                // check URL + port
                if (Uri.IsWellFormedUriString(server.GUID, UriKind.Absolute) == false)
                {
                    CustomMessageBox.CustomShowDialog("The URL entered is not a properly formatted URL string." +
                        Environment.NewLine + Environment.NewLine + "Please ensure the Url is in the format: http://ComputerName:PortNumber/AbsolutePath" +
                        Environment.NewLine + Environment.NewLine + "Example: " + this.DefaultServers[0].GUID);
                    return false;
                }
            }
            
            return true;
        }


        private void InitializeLiveMessageBox()
        {
            LiveMessageBox = new CustomLiveUpdateBox();
            LiveMessageBox.Text = "Browsing for UA Servers";
        }

        /// <summary>
        /// Does nothing until LiveMessageBox exists. With final set it closes out the box and then,
        /// when text is given, shows that text in a modal dialog.
        /// </summary>
        private void UpdateProgress(string message, bool final = false, string messageBox = null)
        {
            if (LiveMessageBox != null)
            {
                if (final)
                {
                    LiveMessageBox.FinalUpdate(message);
                    if (messageBox != null)
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(messageBox);
                }
                else
                    LiveMessageBox.ProgressUpdate(message);
            }
        }

        /// <summary>
        /// Runs on the calling UI thread. ShowDialog blocks until the progress box closes, and it
        /// keeps handling window messages, so the worker's Invoke calls can still run. Cancel
        /// aborts BrowseThread, while OK, the Stop button, leaves the worker running.
        /// </summary>
        private void LiveMessageThread(CommonInterfaces.Modals.CustomLiveUpdateBox liveMessageBox, System.Threading.Thread main_thread = null)
        {
            try
            {
                DialogResult dlgRet = liveMessageBox.ShowDialog();
                if (dlgRet == DialogResult.OK)
                {
                    // clicked Stop button to stop active task
                }
                else if (dlgRet == DialogResult.Cancel)
                {
                    BrowseThread.Abort();
                }
                if (_live_message_box_cancelled) // message box was cancelled
                {
                    try
                    {
                        
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ShowProgress: " + e.Message);
                    }
                }
            }
            catch (Exception e2)
            {
                Console.WriteLine("ShowProgress: " + e2.Message);
            }
        }

        /// <summary>
        /// Adds one row per endpoint, in list order, so row i stays matched to m_endpoints[i]. For
        /// example, a policy URI ending in "#Basic256Sha256" with mode SignAndEncrypt gives
        /// "Basic256Sha256 - SignAndEncrypt (" followed by the transport profile URI and ")". The
        /// list is not cleared here, because callers clear it first.
        /// </summary>
        private void AddEndpointstoListBox(List<EndpointDescription> endpoints)
        {
            if (endpoints == null || endpoints.Count == 0) return;
            foreach (EndpointDescription ed in endpoints)
            {
                // The policy name is the URI fragment, with its leading '#' removed.
                var uri = new UriBuilder(ed.SecurityPolicyUri);
                string s = uri?.Fragment.TrimStart('#');
                s = s + " - " + ed.SecurityMode;
                s = s + " (" + ed.TransportProfileUri + ")";
                lb_Endpoints.Items.Add(s);
            }
        }

        /// <summary>
        /// Returns null for anonymous. It also returns null when the certificate path is empty or
        /// loading throws, and TestingEndpoints then stops the test with a message.
        /// Without a private key path the certificate file is loaded alone. With one,
        /// TryLoadPfx gets the certificate path and the key path.
        /// </summary>
        private IUserIdentity GetAuthenticationToken()
        {
            IUserIdentity token = null;
            if (rb_Anonymous.Checked)
                return token;
            else if (rb_Usernamepassword.Checked)
            {
                // The username and password boxes are read as they are, with no check for empty
                // text.
                token = new UserIdentity(tb_User.Text, tb_pass.Text);
            }
            else if (rb_Cert.Checked)
            {
                try
                {
                    if (!string.IsNullOrEmpty(tb_Cert.Text))
                    {
                        if (string.IsNullOrEmpty(tb_privatekey.Text))
                        {
                            // Without a key path the certificate file is loaded on its own.
                            token = new UserIdentity(new X509Certificate2(tb_Cert.Text));
                        }
                        else
                        {
                            if (CertificateHelper.TryLoadPfx(tb_Cert.Text, tb_privatekey.Text, out X509Certificate2 authenticationCertificate))
                            {
                                token = new UserIdentity(authenticationCertificate);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any load error is written to the console and the token stays null.
                    Console.WriteLine(e);
                }
            }
            return token;
        }

        /// <summary>
        /// Puts the chosen file path into the given box. For a certificate it also checks whether a
        /// .pfx file already holds its own private key; if so, the private-key box is emptied and
        /// disabled, and if not, it is enabled.
        /// </summary>
        private void TextBoxDialog(TextBox textbox, string filter, string filter_name, string path = null)
        {
            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
                // Without a given path, the dialog's file name starts as the Desktop folder path.
                fileDialog.FileName = string.IsNullOrEmpty(path) ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : path;
                // For example, "Certificates" and "*.der;*.cer" give "Certificates | *.der;*.cer |
                // All files (*.*) | *.*".
                fileDialog.Filter = string.Format("{0} | {1} | All files (*.*) | *.*",
                    filter_name, filter);
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    textbox.Text = fileDialog.FileName;
                    var path_extension = Path.GetExtension(fileDialog.FileName);
                    //check if the selected file contains a certificate
                    if (filter_name.ToLower().Contains("certificates"))
                    {
                        try
                        {
                            // The extension is compared case-sensitively, so only a lowercase
                            // ".pfx" file is checked for a private key.
                            if (path_extension == ".pfx")
                            {
                                //if the certificate containes a private key, it is considered a complete certificate
                                if (CertificateHelper.ContainsPublicAndPrivateKeys(fileDialog.FileName))
                                {
                                    tb_Cert.Text = fileDialog.FileName;
                                    tb_privatekey.Text = string.Empty;
                                    tb_privatekey.Enabled = false;
                                    // Returns early because a certificate with both keys needs no
                                    // separate key file.
                                    return;
                                }
                                else { tb_privatekey.Enabled = true; }
                            }
                        }
                        catch (Exception ex) { }
                    }
                    else if (filter_name.ToLower().Contains("key"))
                    {
                        if (CertificateHelper.TryReadPemFile(fileDialog.FileName, out AsymmetricKeyParameter key))
                        {
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Started on BrowseThread, but the first line moves the whole method onto the UI thread
        /// through Invoke. It validates the fields like GetServerInfo but reports through the
        /// progress box. It then builds a temporary server with the selected endpoint and
        /// credentials and connects. When the connection fails it checks the port and pings the
        /// host to explain why.
        /// </summary>
        private void TestingEndpoints()
        {
            if (cmb_ClassID.InvokeRequired) { Invoke(new MethodInvoker(TestingEndpoints)); return; }

            // A fresh entry is made on every test, so values from an earlier run do not carry
            // over.
            serverinfo = new ServerInfo();

            if (cmb_ClassID.Text == "")
            {
                UpdateProgress("Test aborted: no valid URL was defined", true, "Please enter a server Url.");
                return;
            }
            if (tb_Port.Text == "")
            {
                UpdateProgress("Test aborted: no valid port was defined", true, "Enter a port for OPC UA server. " +
                Environment.NewLine + "This port must be between 0 and 65535 (inclusive)");
                return;
            }
            if (tb_Computer.Text == "")
            {
                UpdateProgress("Test aborted: no host computer was defined", true, "Enter a host computer for OPC UA server.");
                return;
            }

            serverinfo.Vendor = cmb_Vendor.Text;
            serverinfo.Description = cmb_Descriptions.Text;
            serverinfo.GUID = cmb_ClassID.Text;
            serverinfo.Type = ServerType.UA;
            UpdateProgress("Retreived UA Server information for " + serverinfo.GUID);

            // if the server is on an external IP address, the URL must be entered fully
            if ((serverinfo.Type & (ServerType.UA | ServerType.Xi)) != 0)
            {
                ushort port = 0;
                if (!ushort.TryParse(tb_Port.Text, out port))
                {
                    UpdateProgress("Test aborted: no valid port was defined", true, "Enter a valid port for OPC UA server. " +
                        Environment.NewLine + "This port must be between 0 and 65535 (inclusive)");
                    return;
                }

                // check URL + port
                if (Uri.IsWellFormedUriString(serverinfo.GUID, UriKind.Absolute) == false)
                {
                    CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("The URL entered is not a properly formatted URL string." +
                        Environment.NewLine + Environment.NewLine + "Please ensure the Url is in the format: http://ComputerName:PortNumber/AbsolutePath" +
                        Environment.NewLine + Environment.NewLine + "Example: " + this.DefaultServers[0].GUID);
                    return;
                }
            }
            //save temp server
            m_server = SetupTempUaServer(_Parent, serverinfo);
            // btn_Test_Click has already made sure an endpoint row is selected, and rows line up
            // with m_endpoints.
            EndpointDescription ep = m_endpoints[lb_Endpoints.SelectedIndex];
            m_server.DefaultEndpoint = new ConfiguredEndpoint(null, ep);
            IUserIdentity token = GetAuthenticationToken();
            // A null token is expected for anonymous sign-in. With Certificate checked it means
            // the certificate failed to load.
            if (token == null && rb_Cert.Checked)
            {
                m_server = null;
                UpdateProgress("Test aborted: the certificate could not be loaded", true, "The selected certificate could not be loaded.");
                return;
            }
            // Anonymous passes null here.
            m_server.SetCredentials(token);
            UpdateProgress("Created authentication token using endpoint " + ep.EndpointUrl);
            //save test information first
            if (token != null && token.GetIdentityToken() is X509IdentityToken)
            {
                // For a certificate token the certificate and key file paths are saved along with
                // the connection.
                m_server.SaveConnectionInfo(tb_Cert.Text, tb_privatekey.Text, true);
            }
            else
            {
                m_server.SaveConnectionInfo(true);
            }
            UpdateProgress("Saved test credentials for " + serverinfo.GUID);
            try
            {
                // Connect throws on failure. The catch below then works out whether the port, the
                // host or the credentials caused it.
                m_server.Connect();
                UpdateProgress("Succesfully connected to " + serverinfo.GUID + " using endpoint: " + ep.EndpointUrl, true);
            }
            catch (Exception n)
            {
                // The failed server is discarded, so m_server is only set after a successful
                // connection.
                m_server = null; 
                UpdateProgress("Failed to connect to " + serverinfo.GUID + ", atempting to ping port " + tb_Port.Text);
                string targetComputer = tb_Computer.Text;
                // A port that does not parse gives 0.
                int.TryParse(tb_Port.Text, out int port);
                int pingVal = CheckPort(targetComputer, port);

                Debugging.LogTrace.WriteInfo("UA port ping test - pinging port " + port.ToString() + " on " + targetComputer);
                // The port answered, so the failure is put down to the endpoint's credentials.
                if (pingVal == 0)
                {
                    Debugging.LogTrace.WriteInfo("OPC Expert was able to reach port " + port.ToString() + " on computer " + targetComputer + " but not connect to UA Server using specified credentials");
                    UpdateProgress(string.Format("Target port {0} on {1} is listening, but the credentials for endpoint {2} are incorrect",port, targetComputer, ep.EndpointUrl), true);
                }
                else if (pingVal == 1)
                {
                    Debugging.LogTrace.WriteInfo("UA port ping test - OPC Expert reached " + targetComputer + " but port " + port.ToString() + " was activlly refused");
                    // A refused port on this machine is reported as having no local UA server.
                    if (targetComputer.ToLower() == SystemInformation.ComputerName.ToLower())
                        UpdateProgress("There are no local UA servers on target port " + port.ToString(), true);

                    else
                        UpdateProgress("Target port " +port.ToString()+" on " + targetComputer + " is activlly refusing the connection", true);
                    

                }
                else
                {

                    Debugging.LogTrace.WriteInfo("UA port ping test - OPC Expert reached " + targetComputer + " but port " + port.ToString() + " failed to respond");
                    if (targetComputer.ToLower() == SystemInformation.ComputerName.ToLower())
                    {
                        UpdateProgress("There are no local UA servers on target port " + port.ToString(), true);
                    }
                    else
                    {
                        var ErrorMessage = "";
                        try
                        {
                            // Ping shows whether the host is reachable at all. A null reply is
                            // handled through ?. and counted as unreachable.
                            PingReply reply = EComputer.Ping(this.tb_Computer.Text, ref ErrorMessage);
                            if (reply?.Status == IPStatus.Success)
                            {
                                UpdateProgress(string.Format("OPC Expert was able to reach computer {0} on port {1}, but no application is listening on said port.  ", targetComputer, port) +
                                    "Ensure the target application is running.", true);
                            }
                            else
                            {
                                UpdateProgress(string.Format("OPC Expert could not reach computer {0}  on port {1} for any of the following reasons:", targetComputer, port) +

                                    "\r\n- A firewall is blocking communication" +
                                    "\r\n- The computer name (or IP address) is incorrect" +
                                    "\r\n- The port number is incorrect", true);

                            }
                        }
                        catch (Exception)
                        {
                            UpdateProgress(string.Format("OPC Expert could not reach computer {0}  on port {1} for any of the following reasons:", targetComputer, port) +
                                "\r\n- A firewall is blocking communication" +
                                                "\r\n- The computer name (or IP address) is incorrect" +
                                                "\r\n- The port number is incorrect", true);
                        }
                    }

                }


            }

        }
        /// <summary>
        /// Builds a UAServer for the entered URL, named by the description, or by the URL when the
        /// description is empty or "&lt;Use Default&gt;". The URL is set as both the discovery URL
        /// and the server URL, and the endpoints are fetched with DiscoverEndPoints(false).
        /// </summary>
        private UAServer SetupTempUaServer(EComputer host, ServerInfo entry)
        {
            string desc = null;
            if ((entry.Description == "<Use Default>") || (string.IsNullOrEmpty(entry.Description)))
                desc = entry.GUID;
            else
                desc = entry.Description;

            ApplicationDescription discoveryUrl = new ApplicationDescription();
            discoveryUrl.DiscoveryUrls = new StringCollection();
            discoveryUrl.DiscoveryUrls.Add(entry.GUID);
            discoveryUrl.ApplicationName = new LocalizedText(desc);
            UAServer tempUAServer = new UAServer(host, discoveryUrl);
            tempUAServer.SetUrl(entry.GUID);
            //optional: just save endpoints
            tempUAServer.DiscoverEndPoints(false);
            UpdateProgress("Retreved certificate for " + desc);
            return tempUAServer;
        }

        /// <summary>
        /// Setting DialogResult closes the modal form once the handler returns. serverinfo is only
        /// replaced when validation passes.
        /// </summary>
        private void btn_Ok_Click(object sender, EventArgs e)
        {
            ServerInfo _newserver = new ServerInfo();
            if (GetServerInfo(out _newserver) == false)
                return;
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            serverinfo = _newserver;
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            // The designer already gives btn_Cancel a Cancel DialogResult. This line also sets the
            // form's own DialogResult.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// When a known server is picked by URL, this selects its vendor and shows the same
        /// ServerInfo object in the description box.
        /// </summary>
        private void cmb_ClassID_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bupdating == false)
            {
                bupdating = true;

                // After a browse the items are plain strings, so nothing needs to be kept in step.
                if (!(this.cmb_ClassID.SelectedItem is ServerInfo))
                {
                    bupdating = false;
                    return;
                }

                ServerInfo serverv = (ServerInfo)this.cmb_ClassID.SelectedItem;

                this.cmb_Descriptions.Text = "";
                if (this.cmb_Vendor.SelectedItem != null)
                {
                    // The vendor is changed only when it differs. bupdating stops that change from
                    // running the vendor handler, which would rebuild the lists.
                    if (((ServerInfo)this.cmb_Vendor.SelectedItem).Vendor != serverv.Vendor)
                    {
                        foreach (object item in this.cmb_Vendor.Items)
                        {
                            if (((ServerInfo)item).Vendor == serverv.Vendor)
                            {
                                this.cmb_Vendor.SelectedItem = item;
                                break;
                            }
                        }
                    }
                }
                this.cmb_ClassID.SelectedItem = serverv;
                this.cmb_Descriptions.SelectedItem = serverv;
                bupdating = false;
            }
        }

        /// <summary>
        /// Rebuilds the URL and description combos so they hold only UA entries of the chosen
        /// vendor, then selects the first entry in each.
        /// </summary>
        private void cmb_Vendor_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bupdating == false)
            {
                bupdating = true;

                if (!(this.cmb_Vendor.SelectedItem is ServerInfo))
                {
                    bupdating = false;
                    return;
                }

                ServerInfo serv = (ServerInfo)this.cmb_Vendor.SelectedItem;
                this.cmb_ClassID.Items.Clear();
                this.cmb_Descriptions.Items.Clear();
                this.cmb_Descriptions.Text = "";
                this.cmb_ClassID.Text = "";

                ServerType type = ServerType.UA;

                var UAServers =  DefaultServers.Where(s => ((s.Type &type) != 0) && (s.Vendor == serv.Vendor));
                foreach(var server in UAServers)
                {

                    // Each matching server is added to both boxes once. Entries already in the
                    // description box are skipped.
                    if (!this.cmb_Descriptions.Items.Contains(server))
                    {
                        this.cmb_ClassID.Items.Add(server);
                        this.cmb_Descriptions.Items.Add(server);
                    }
                    
                }

                // UAServers is a lazy query, so Count() runs the filter again. Index 0 is selected
                // only when the vendor has any entries.
                if (UAServers.Count() > 0)
                {
                    this.cmb_ClassID.SelectedIndex = 0;
                    this.cmb_Descriptions.SelectedIndex = 0;
                }


                bupdating = false;
            }
        }

        /// <summary>
        /// The mirror of the URL handler: it selects the description's vendor and shows the same
        /// ServerInfo in the URL box.
        /// </summary>
        private void cmb_Descriptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bupdating == false)
            {
                bupdating = true;

                if (!(this.cmb_Descriptions.SelectedItem is ServerInfo))
                {
                    bupdating = false;
                    return;
                }

                ServerInfo server = (ServerInfo)this.cmb_Descriptions.SelectedItem;

                this.cmb_ClassID.Text = "";
                if (this.cmb_Vendor.SelectedItem != null)
                {
                    if (((ServerInfo)this.cmb_Vendor.SelectedItem).Vendor != server.Vendor)
                    {

                        foreach (object item in this.cmb_Vendor.Items)
                        {
                            if (((ServerInfo)item).Vendor == server.Vendor)
                            {
                                this.cmb_Vendor.SelectedItem = item;
                                break;
                            }
                        }
                    }
                }
                this.cmb_ClassID.SelectedItem = server;
                this.cmb_Descriptions.SelectedItem = server;

                bupdating = false;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Retry is what the Back button returns, so the caller can go back to an earlier step.
            this.DialogResult = DialogResult.Retry;
        }

        /// <summary>
        /// The designer wires all three scheme radio buttons to this handler. A switch raises
        /// CheckedChanged on both the old and the new button, and both runs rewrite the URL to the
        /// checked scheme.
        /// </summary>
        private void rbtn_opctcp_CheckedChanged(object sender, EventArgs e)
        {
            CheckURL();
        }

        /// <summary>
        /// Re-reads the host and port from the URL. The shown endpoints belong to the old URL, so
        /// the list is cleared.
        /// </summary>
        private void cmb_ClassID_TextChanged(object sender, EventArgs e)
        {
            CheckURL();
            lb_Endpoints.Items.Clear();
        }

        /// <summary>
        /// Fetches the endpoints of the URL in the combo while a marquee progress box runs on its
        /// own thread. On success it fills m_endpoints and the list box and expands the dialog. On
        /// failure it diagnoses the cause with CheckPort and Ping and shows one message per cause.
        /// </summary>
        private void btn_CheckEndpoints_Click(object sender, EventArgs e)
        {
            // Utils.ParseUri gives null for text it cannot parse, and that case only shows a
            // warning.
            var url = Utils.ParseUri(this.cmb_ClassID.Text);
            EndpointDescriptionCollection endpoints =null;
            EComputer host = new EComputer(null, tb_Computer.Text);
            // The UAServer is built only to supply the client configuration for the discovery
            // client.
            UAServer serv = new UAServer(host, cmb_ClassID.Text);
            DiscoveryClient discoveryClient = null;
            if (url == null)
                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Unable to get endpoints: Invalid UA url", "Endpoint Connection Test", MessageBoxIcon.Warning);
            else
            {
                // create and initialize progress bar modal
                CommonInterfaces.Modals.CustomProgressBar progressBar;
                progressBar = new CommonInterfaces.Modals.CustomProgressBar("Endpoint Connection Test");
                progressBar.StopVisible(false);
                progressBar.CancelVisible(false);
                progressBar.SetLabel("Checking for endpoints on " + tb_Computer.Text + " port " + tb_Port.Text +"...");
                progressBar.SetStyle(ProgressBarStyle.Marquee);
                progressBar.SetLocation(this.Location.X + this.Width / 2, this.Location.Y + this.Height / 2);

                // The progress box runs its modal loop on its own thread, because the UI thread is
                // about to block on GetEndpoints.
                Thread progress_thread = new Thread(new ThreadStart(delegate ()
                {
                    if (!(progressBar.IsDisposed) && !progressBar.Visible)
                        progressBar.ShowDialog();
                    progressBar.BringToFront();
                }));
                progress_thread.Start();

                serv.LoadConfigurationFile();
                try
                {
                    discoveryClient = DiscoveryClient.Create(url, EndpointConfiguration.Create(serv.LoadConfigurationFile()));
                    // Passing null asks the server for all of its endpoints.
                    endpoints = discoveryClient.GetEndpoints(null);
                    
                }
                catch (Exception x)
                {
                    var HREsult = Marshal.GetHRForException(x);
                    // This one HRESULT is treated as a reachable host whose server is not running.
                    // Every other failure goes on to the port check.
                    if (HREsult == -2138963968)
                    {
                        progressBar?.Close();
                        CustomMessageBox.CustomShowDialog("Problem: OPC Expert could not find OPC UA server endpoints\r\n\r\nCause: OPC Expert was able to reach " + tb_Computer.Text + " on port " + tb_Port.Text + ", but the target OPC UA server is not running(firewalls are not a factor)" + "\r\n\r\n", "Endpoint Connection Test",  MessageBoxIcon.Hand);
                    }
                    else
                    {
                        progressBar?.SetLabel("Failed to find endpoints, Diagnosing problem...");
                        int.TryParse(tb_Port.Text, out int port);
                        var testresult = CheckPort(tb_Computer.Text, port);

                        // Result 2 means the port did not respond. A ping then tells apart a host
                        // that cannot be reached from a host where the port is blocked.
                        if (testresult == 2)
                        {
                            var ErrorMessage = "";
                            var response = EComputer.Ping(this.tb_Computer.Text, ref ErrorMessage);
                            progressBar?.Close();
                            if (response == null)
                                CustomMessageBox.CustomShowDialog("Problem: OPC Expert could not find OPC UA server endpoints\r\n\r\nCause: OPC Expert was unable to connect to " + tb_Computer.Text + "\r\n\r\nSuggested action: Use a different computer or port number, or ensure " + tb_Computer.Text + " is running", "Endpoint Connection Test",  MessageBoxIcon.Hand);
                            else 
                                if (response.Status != IPStatus.Success)
                                CustomMessageBox.CustomShowDialog("Problem: OPC Expert could not find OPC UA server endpoints\r\n\r\nCause: OPC Expert was not able to connect to " + tb_Computer.Text + "\r\n\r\nSuggested action: Use a different computer or verify " + tb_Computer.Text + " is reachable", "Endpoint Connection Test",  MessageBoxIcon.Hand);
                            else
                                CustomMessageBox.CustomShowDialog("Problem: OPC Expert could not find OPC UA server endpoints\r\n\r\nCause: OPC Expert was able to connect to " + tb_Computer.Text + " but port "+tb_Port.Text+" was block due to a firewall\r\n\r\nSuggested action: Use a different computer or port number, or allow the specified port though the firewall", "Endpoint Connection Test",  MessageBoxIcon.Hand);

                        }
                        else if (testresult == 1)
                        {
                            progressBar?.Close();
                            CustomMessageBox.CustomShowDialog("Problem: OPC Expert could not find OPC UA server endpoints\r\n\r\nCause: OPC Expert was able to connect to " + tb_Computer.Text + ", but port "+tb_Port.Text+" is activlly refusing\r\n\r\nSuggested action: Use a different computer or port number", "Endpoint Connection Test",  MessageBoxIcon.Hand);

                        }
                        else
                        {
                            progressBar?.Close();
                            CustomMessageBox.CustomShowDialog("Problem: OPC Expert could not find OPC UA server endpoints\r\n\r\nCause: OPC Expert was not able to connect to " + tb_Computer.Text + "\r\n\r\nSuggested action: Use a different computer or verify " + tb_Computer.Text + " is reachable", "Endpoint Connection Test",  MessageBoxIcon.Hand);

                        }

                        
                    }
                   
                    // Returns before the list is filled. The finally block still closes the
                    // progress box and the client.
                    return;
                }
                finally
                {
                    progressBar?.Close();
                    discoveryClient?.Close();
                }


                lb_Endpoints.Items.Clear();
                // Replaced together with the rows added below, so the list index and the
                // m_endpoints index stay matched.
                m_endpoints = endpoints.ToList();
                AddEndpointstoListBox(m_endpoints);
                // Expands to the full height and shows both groups. This has the same effect as
                // pressing More.
                this.Size = new Size(530, 695);
                gb_authentication.Visible = true;
                gb_authentication.Enabled = true;
                gb_endpoints.Visible = true;
                gb_endpoints.Enabled = true;
                btn_More.Text = "&Less";
                bexpanded = true;
            }
        }

        /// <summary>
        /// Creates the progress box before the worker starts, because the worker reports through
        /// LiveMessageBox. The box is then shown modally here until the browse ends or is
        /// cancelled.
        /// </summary>
        private void btn_BrowseComputer_Click(object sender, EventArgs e)
        {
            try
            {
                InitializeLiveMessageBox();

                // start UA browsing thread
                BrowseThread = new System.Threading.Thread
                    (() => BrowseForUAServers(LiveMessageBox)
                 );
                BrowseThread.Start();

                // Show live CustomMessageBox. If user cancels this, discovery thread will stop too
                LiveMessageThread(LiveMessageBox);
            }
            catch (Exception f)
            {
            }
        }

        private void btn_CheckPort_Click(object sender, EventArgs e)
        {
            // Problems are shown in the label next to the port box, not in a dialog.
            if (tb_Port.Text == "")
            {
                lbl_Port.Text = "Enter target port";
                return;
            }
            if (tb_Computer.Text == "")
            {
                lbl_Port.Text = "Enter target computer";
                return;
            }

            string targetComputer = tb_Computer.Text;
            int.TryParse(tb_Port.Text, out int port);
            // The check runs on the UI thread before the progress box exists, with the 10-second
            // timeout inside CheckPort.
            int pingVal = CheckPort(targetComputer, port);
            Debugging.LogTrace.WriteInfo("UA port ping test - pinging port " + port.ToString() + " on " + targetComputer);



            // create and initialize progress bar modal
            CommonInterfaces.Modals.CustomProgressBar progressBar;
            progressBar = new CommonInterfaces.Modals.CustomProgressBar("Port Connection Test");
            progressBar.StopVisible(false);
            progressBar.CancelVisible(false);
            progressBar.SetLabel("Connecting to port port " + tb_Port.Text + " on " + tb_Computer.Text +" ...");
            progressBar.SetStyle(ProgressBarStyle.Marquee);
            progressBar.SetLocation(this.Location.X + this.Width / 2, this.Location.Y + this.Height / 2);
            progressBar.BringToFront();
            // The progress box is shown without blocking on its own thread, and the code below
            // closes it before each message.
            Thread progress_thread = new Thread(new ThreadStart(delegate ()
            {
                if (!(progressBar.IsDisposed) && !progressBar.Visible)
                    progressBar.Show();
            }));
            progress_thread.Start();

            // 0 means listening and 1 means refused. Anything else leads to a ping to tell an
            // unreachable host from a port with nothing listening on it.
            if (pingVal == 0)
            {
                progressBar?.Close();
                Debugging.LogTrace.WriteInfo("Success! OPC Expert was able to reach port " + port.ToString() + " on computer " + targetComputer);
                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Target port " + port.ToString() + " on " + targetComputer + " is listening");
            }
            else if (pingVal == 1)
            {
                progressBar?.Close();
                Debugging.LogTrace.WriteInfo("UA port ping test - OPC Expert reached " + targetComputer + " but port " + port.ToString() + " was activlly refused");
                if (targetComputer.ToLower() == SystemInformation.ComputerName.ToLower())
                    CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("There are no local UA servers on target port " + port.ToString());
                else
                    CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Target port " + port.ToString() + " on " + targetComputer + " is activlly refusing the connection");


            }
            else
            {

                Debugging.LogTrace.WriteInfo("UA port ping test - OPC Expert reached " + targetComputer + " but port " + port.ToString() + " failed to respond");
                // On this machine a silent port simply means no local UA server, so no ping is
                // needed.
                if (targetComputer.ToLower() == SystemInformation.ComputerName.ToLower())
                {
                    progressBar?.Close();
                    CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("There are no local UA servers on target port " + port.ToString());
                }
                else
                {


                    try
                    {
                        
                        progressBar.SetLabel(string.Format("Failed to connect to port {0}, diagnosing problem...", port));
                        var ErrorMessage = "";
                        var response = EComputer.Ping(this.tb_Computer.Text, ref ErrorMessage);
                        progressBar?.Close();
                        if (response?.Status == IPStatus.Success)
                        {
                            
                            CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(string.Format("OPC Expert was able to reach computer {0} on port {1}, but no application is listening on said port.  ", targetComputer, port) +
                                "Ensure the target application is running.");
                        }
                        else
                        {
                            CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(string.Format("OPC Expert could not reach computer {0}  on port {1} for any of the following reasons:", targetComputer, port) +

                                "\r\n- A firewall is blocking communication" +
                                                "\r\n- The computer name (or IP address) is incorrect" );

                        }

                    }
                    catch (Exception)
                    {
                        progressBar?.Close();
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(string.Format("OPC Expert could not reach computer {0}  on port {1} for any of the following reasons:", targetComputer, port) +
                                                "\r\n- A firewall is blocking communication" +
                                                "\r\n- The computer name (or IP address) is incorrect" );
                    }
                }

            }


        }

        /// <summary>
        /// Empties every field and the endpoint details. Disabling the three sign-in radio buttons
        /// runs their EnabledChanged handlers, which also disable the credential fields.
        /// </summary>
        private void btn_Clear_Click(object sender, EventArgs e)
        {
            cmb_ClassID.Text = "";
            cmb_Descriptions.Text = "";
            cmb_Vendor.Text = "";
            tb_Port.Text = "";
            tb_Computer.Text = "";
            lb_Endpoints.Items.Clear();
            tb_User.Text = "";
            tb_pass.Text = "";
            tb_Cert.Text = "";
            tb_privatekey.Text = "";
            lbl_TransProf.Text = "";
            lbl_SecPol.Text = "";
            lbl_SecLevel.Text = "";
            lbl_CertKeySize.Text = "";
            lbl_Epurl.Text = "";
            lbl_MesSecMode.Text = "";
            rb_Anonymous.Enabled = false;
            rb_Usernamepassword.Enabled = false;
            rb_Cert.Enabled = false;
            // The host and port boxes were emptied above, so these checks disable the Browse
            // Computer and Check Port buttons.
            if (tb_Computer.Text == "")
                btn_BrowseComputer.Enabled = false;
            else
                btn_BrowseComputer.Enabled = true;
            if (tb_Port.Text == "")
                btn_CheckPort.Enabled = false;
            else
                btn_CheckPort.Enabled = true;
        }

        /// <summary>
        /// Only digits and control keys such as Backspace get through. Pasted text is not filtered
        /// here, and tb_Port_TextChanged deals with it.
        /// </summary>
        private void tb_Port_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar)
                && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rebuilds the URL only when the Modified flag shows a user edit. Assigning Text from
        /// code, as CheckURL does, clears that flag, so the URL and the host box do not keep
        /// rewriting each other.
        /// </summary>
        private void tb_Computer_TextChanged(object sender, EventArgs e)
        {
            if (((TextBox)sender).Modified)
            {
                BuildUrl();
                lbl_Port.Text = "";
                lbl_Computer.Text = "";
            }
            // Browse Computer needs a host, so it is enabled only while the box has text.
            if (tb_Computer.Text == "")
                btn_BrowseComputer.Enabled = false;
            else
                btn_BrowseComputer.Enabled = true;
        }

        private void tb_Port_TextChanged(object sender, EventArgs e)
        {
            // Handles user edits only, including pasted text. "70000" becomes "65535", while "-5",
            // "abc" or a number too large for int becomes empty. These assignments from code clear
            // Modified, so the nested TextChanged does not clamp again.
            if (((TextBox)sender).Modified)
            {
                lbl_Port.Text = "";
                lbl_Computer.Text = "";
                if (int.TryParse(tb_Port.Text, out int result))
                {
                    if (result < 0)
                        tb_Port.Text = "";
                    if (result > 65535)
                        tb_Port.Text = "65535";
                }
                else
                    tb_Port.Text = "";

                // Brings the URL up to date with the port after clamping.
                BuildUrl();
            }
            if (tb_Port.Text == "")
                btn_CheckPort.Enabled = false;
            else
                btn_CheckPort.Enabled = true;
        }

        /// <summary>
        /// True while the password is masked. Each click of the show button flips it.
        /// </summary>
        bool HidePassword = true;

        private void btn_showPassword_Click(object sender, EventArgs e)
        {
            if (HidePassword)
            {
                // A '\0' password character shows the text in plain form.
                tb_pass.PasswordChar = '\0';
                btn_showPassword.Image = imageList1.Images["hide"];
                btn_showPassword.ImageAlign = ContentAlignment.MiddleCenter;
            }
            else
            {
                // Brings back the mask character the designer set.
                tb_pass.PasswordChar = '•';
                btn_showPassword.Image = imageList1.Images["show"];
                btn_showPassword.ImageAlign = ContentAlignment.MiddleCenter;
            }

            HidePassword = !HidePassword;
        }

        private void btn_Test_Click(object sender, EventArgs e)
        {
            // TestingEndpoints reads m_endpoints at the selected row, so a selection is required
            // first.
            if (lb_Endpoints.SelectedIndex<0)
            {
                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please select an endpoint from the list before trying to test");
                return;
            }
            LiveMessageBox = new CommonInterfaces.Modals.CustomLiveUpdateBox();
            LiveMessageBox.Text = "Testing UA Server endpoint";
            // start UA browsing thread
            BrowseThread = new System.Threading.Thread
                (() => TestingEndpoints()
             );
            // The test runs on BrowseThread, so Cancel in the progress box aborts it just as it
            // does a browse.
            BrowseThread.Start();
            // Blocks here, showing the progress box, until the test finishes or is cancelled.
            LiveMessageThread(LiveMessageBox);
        }

        private void btn_browse_certificate_Click(object sender, EventArgs e)
        {
            // Takes the certificate file formats listed here. A .pfx file is only checked for a
            // private key when it is chosen with the key browser, whose filter lists .pfx.
            TextBoxDialog(tb_Cert,
                "*.der;*.cer;*.crt;*.pem;*.pem.crt", "Certificates");
        }

        private void btn_browse_private_key_Click(object sender, EventArgs e)
        {
            // The "Key" name sends TextBoxDialog to its key branch, and .pfx is allowed here as
            // well.
            TextBoxDialog(tb_privatekey,
                "*.key;*.pem;*.pem.key;*.pfx", "Key");
        }

        /// <summary>
        /// Shows the details of the selected endpoint and enables the sign-in options it offers.
        /// With no row selected all three options are disabled.
        /// </summary>
        private void lb_Endpoints_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (lb_Endpoints.SelectedIndex < 0)
            {
                rb_Anonymous.Enabled = false;
                rb_Usernamepassword.Enabled = false;
                rb_Cert.Enabled = false;
            }
            else
            {
                EndpointDescription ep = m_endpoints[lb_Endpoints.SelectedIndex];
                lbl_Epurl.Text = ep.EndpointUrl;
                // Shows only the policy name from the URI fragment. "...#Basic256Sha256" shows
                // Basic256Sha256.
                lbl_SecPol.Text = (new UriBuilder(ep.SecurityPolicyUri))?.Fragment.TrimStart('#');
                lbl_MesSecMode.Text = ep.SecurityMode.ToString();
                lbl_SecLevel.Text = ep.SecurityLevel.ToString();
                // Shows the last path segment of the transport profile URI. A null URI gives an
                // empty label through the ?. operators.
                string[] sa = ep.TransportProfileUri?.Split('/');
                string TransProf = sa?.LastOrDefault();
                lbl_TransProf.Text = TransProf;
                SetAuthenticationOptions(ep);

            }
        }

        /// <summary>
        /// Enables a radio button for each user token type the endpoint lists, and ignores
        /// IssuedToken. It then checks the first enabled option in the order anonymous, username,
        /// certificate.
        /// </summary>
        private void SetAuthenticationOptions(Opc.Ua.EndpointDescription theendpoint)
        {

            // Everything is reset first, so options from a previously selected endpoint do not
            // stay enabled. Each change of Enabled also switches the related fields through the
            // EnabledChanged handlers.
            rb_Anonymous.Enabled = false;
            rb_Usernamepassword.Enabled = false;
            rb_Cert.Enabled = false;
            foreach (Opc.Ua.UserTokenPolicy policy in theendpoint.UserIdentityTokens)
            {
                switch (policy.TokenType)
                {
                    case Opc.Ua.UserTokenType.Anonymous:
                        {
                            rb_Anonymous.Enabled = true;
                            break;
                        }
                    case Opc.Ua.UserTokenType.UserName:
                        {
                            rb_Usernamepassword.Enabled = true;
                            break;
                        }
                    case Opc.Ua.UserTokenType.Certificate:
                        {
                            rb_Cert.Enabled = true;
                            break;
                        }
                    case Opc.Ua.UserTokenType.IssuedToken:
                        {
                            break;
                        }
                }
            }
            // Anonymous wins when it is offered, so a test needs no credentials by default.
            if (rb_Anonymous.Enabled)
            {
                rb_Anonymous.Checked = true;
            }
            else
            if (rb_Usernamepassword.Enabled)
            {
                rb_Usernamepassword.Checked = true;
            }
            else
            if (rb_Cert.Enabled)
            {
                rb_Cert.Checked = true;
            }

        }

        private void btn_More_Click(object sender, EventArgs e)
        {
            // Collapsing hides and disables both groups, so their fields drop out of the tab
            // order.
            if (bexpanded)
            {
                // less
                this.Size = new Size(530, 250);
                gb_authentication.Visible = false;
                gb_authentication.Enabled = false;
                gb_endpoints.Visible = false;
                gb_endpoints.Enabled = false;
                btn_More.Text = "&More";
                bexpanded = false;
            }
            else
            {
                // more
                this.Size = new Size(530, 695);
                // Expanding first reloads the endpoints for the current URL. The handler does not
                // use its sender or event arguments, so passing null is allowed.
                btn_CheckEndpoints_Click(null, null);
                // The groups are shown even when the endpoint check failed, in which case the list
                // stays empty.
                gb_authentication.Visible = true;
                gb_authentication.Enabled = true;
                gb_endpoints.Visible = true;
                gb_endpoints.Enabled = true;
                btn_More.Text = "&Less";
                bexpanded = true;
            }
        }

        /// <summary>
        /// Keeps the username, password, save-credentials and show-password controls enabled only
        /// while username sign-in is available.
        /// </summary>
        private void rb_Usernamepassword_EnabledChanged(object sender, EventArgs e)
        {
            var val = (sender as RadioButton).Enabled;
            tb_User.Enabled = val;
            tb_pass.Enabled = val;
            cb_SaveCredentials.Enabled = val;
            btn_showPassword.Enabled = val;
        }

        /// <summary>
        /// Keeps the certificate and private key boxes and their browse buttons enabled only while
        /// certificate sign-in is available. TextBoxDialog can still disable the key box after a
        /// .pfx that holds its own key is chosen.
        /// </summary>
        private void rb_Cert_EnabledChanged(object sender, EventArgs e)
        {
            var val = (sender as RadioButton).Enabled;
            tb_Cert.Enabled = val;
            tb_privatekey.Enabled = val;
            btn_browse_certificate.Enabled = val;
            btn_browse_private_key.Enabled = val;
        }
    }
}
