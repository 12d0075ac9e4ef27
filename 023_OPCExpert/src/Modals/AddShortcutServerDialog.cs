/*
 * Builds the settings for a new shortcut server from a Resource and checks the chosen name before
 * the dialog closes with OK. The two-argument constructor stores the resource and a dictionary of
 * UA server managers. On Load, LoadDefaults picks a loader by the resource's runtime type, fills
 * the name, ProgID, description and URL, cleans the name, and sets up the expert-server checkbox.
 * Most public properties read and write form controls directly, so after ShowDialog they return
 * whatever the user left in the form. OK checks the name for emptiness and for clashes with
 * Windows services and with the dictionary's keys.
 */
using Expert_Server_Configuration;
using Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;

namespace OPCExpert.Modals
{
    public partial class AddShortcutServerDialog : Form
    {
        /// <summary>
        /// These four values are not bound to any control: only the Load methods fill them, and the
        /// user cannot edit them.
        /// </summary>
        public string ServerVendor { get; set; }
        public string ServerProgID { get; set; }
        public string Computer { get; set; }
        public string ServerDescription { get; set; }
        /// <summary>
        /// Any value a caller sets before showing the dialog is run through FixSpecialCharacters on
        /// Load. If the resource matches one of the loader types, the value is overwritten.
        /// </summary>
        public string ServiceName
        {
            get
            {
                return tb_server_name.Text;
            }

            set
            {
                tb_server_name.Text = value;
            }
        }

        public string Prefix
        {
            get
            {
                return tb_preffix.Text;
            }

            set
            {
                tb_preffix.Text = value;
            }
        }

        public bool RunAsService
        {
            get
            {
                return cb_run_as_service.Checked;

            }

            set
            {
                cb_run_as_service.Checked = value;
            }
        }

        /// <summary>
        /// The designer checks this box by default, and Load hides it. While it is hidden,
        /// cb_run_as_service_CheckedChanged keeps it equal to RunAsService.
        /// </summary>
        public bool RunExpertAsAService
        {
            get
            {
                return cb_run_expert_ua_server_as_service.Checked;
            }

            set
            {
                cb_run_expert_ua_server_as_service.Checked = value;
            }
        }

        public string URL
        {
            get
            {
                return tb_url.Text;
            }

            set
            {
                tb_url.Text = value;
            }
        }

        /// <summary>
        /// LoadDefaults replaces 58900 with the helper's port before any URL is built, so this
        /// default is only seen if Port is read before Load.
        /// </summary>
        public int Port { get; set; } = 58900;

        public bool Tunneling
        {
            get
            {

                return rb_tunnel_connection.Checked;

            }

            set
            {
                rb_tunnel_connection.Checked = value;
            }
        }

        public Resource Resource { get; set; }

        /// <summary>
        /// Keyed by service name. It supplies the port, the DataPool expert server and the
        /// name-clash check in btn_ok_Click. Only the two-argument constructor sets it.
        /// </summary>
        private Dictionary<String, UAServerManager> UAManagers { get; set; }

        /// <summary>
        /// A caller may set this before showing the dialog. Otherwise LoadDefaults takes the first
        /// manager whose type is DataPool.
        /// </summary>
        public UAServerManager ExpertServer { get; set; }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        public AddShortcutServerDialog()
        {
            InitializeComponent();
        }

        public AddShortcutServerDialog(Resource resource, Dictionary<String, UAServerManager> services) : this()
        {
            Resource = resource;
            UAManagers = services;
        }

        /// <summary>
        /// OnlyTunneling, give the option to create the short cut server using opc ua tunneling, no matter what is the state of opc expert ua server
        /// </summary>
        private void OnlyTunneling()
        {
            // Clears the expert-server option and locks it, so a shortcut that can only tunnel
            // never requests that server as a service.
            cb_run_expert_ua_server_as_service.Checked = false;
            cb_run_expert_ua_server_as_service.Enabled = false;
        }

        /// <summary>
        /// A UA branch whose name starts with "opc.tcp" and whose server ProgID ends with
        /// "/opcexpert" (case-insensitive) goes to the datapool loader instead. For other branches
        /// on a local computer, branch "Tags" gives "OPC - Tags". On remote computer "PLC1" it
        /// gives "OPC - Tags (PLC1)".
        /// </summary>
        private void LoadWithBranch(EBranch branch)
        {
            if (branch is UABranch)
            {
                if (branch.UserFriendlyName.StartsWith("opc.tcp") && branch.Server.ProgID.ToLower().EndsWith("/OpcExpert".ToLower()))
                {
                    LoadWithUAServerBranchFromDatapool(branch as UABranch);

                    return;
                }
            }

            // Tunneling is offered only for a remote computer. On a remote computer, the local
            // option is disabled when the ProgID ends with "/opcexpert".
            rb_tunnel_connection.Enabled = !branch.Server.Computer.IsLocal;

            if (!branch.Server.Computer.IsLocal)
            {
                rb_local_connection.Enabled = !branch.Server.ProgID.ToLower().EndsWith("/OpcExpert".ToLower());
            }

            Computer = branch.Server.Computer.BrowsePath;
            ServerVendor = "Northwind Automation Group";
            ServiceName = branch.Server.Computer.IsLocal ?
                string.Format("OPC - {0}", (object)branch.UserFriendlyName) :
                string.Format("OPC - {0} ({1})", branch.UserFriendlyName, branch.Server.Computer.BrowsePath);
            ServerDescription = string.Format("{0} ({1})", branch.UserFriendlyName, branch.Server.Description);
            ServerProgID = string.Format("OPC.Expert.Shortcut.Server.{0}.{1}", branch.Server.ProgID, Resource.UserFriendlyName);
            URL = new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), Port).ToString();
        }

        /// <summary>
        /// The service name comes from the helper. The ProgID suffix is the branch's friendly name
        /// alone, with no resource name appended.
        /// </summary>
        private void LoadWithUAServerBranchFromDatapool(UABranch branch)
        {
            rb_tunnel_connection.Enabled = !branch.Server.Computer.IsLocal;

            if (!branch.Server.Computer.IsLocal)
            {
                rb_local_connection.Enabled = !branch.Server.ProgID.ToLower().EndsWith("/OpcExpert".ToLower());
            }

            String path = branch.UserFriendlyName;
            Computer = branch.Server.Computer.BrowsePath;
            ServerVendor = "Northwind Automation Group";
            ServiceName = UAShortcutServerHelper.GetServiceName(branch);
            ServerDescription = branch.UserFriendlyName;
            ServerProgID = string.Format("OPC.Expert.Shortcut.Server.{0}", path);
            URL = new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), Port).ToString();
        }

        /// <summary>
        /// The server's Description stands in for the path in the service name and the ProgID.
        /// </summary>
        private void LoadWithUAServer(UAServer uaserver)
        {
            rb_tunnel_connection.Enabled = !uaserver.Computer.IsLocal;

            if (!uaserver.Computer.IsLocal)
            {
                rb_local_connection.Enabled = !uaserver.ProgID.ToLower().EndsWith("/OpcExpert".ToLower());
            }

            String path = uaserver.Description;
            Computer = uaserver.Computer.BrowsePath;
            ServerVendor = "Northwind Automation Group";

            ServiceName = uaserver.Computer.IsLocal ?
                  string.Format("OPC - {0}", (object)path) : string.Format("OPC - {0} ({1})", path, uaserver.Computer.BrowsePath);
            ServerDescription = uaserver.Description;
            ServerProgID = string.Format("OPC.Expert.Shortcut.Server.{0}", path);
            URL = new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), Port).ToString();

        }

        private void LoadWithEServer(EServer server)
        {
            rb_tunnel_connection.Enabled = !server.Computer.IsLocal;

            if (!server.Computer.IsLocal)
            {
                // This suffix check is "opcexpert" with no leading slash.
                rb_local_connection.Enabled = !server.ProgID.ToLower().EndsWith("opcexpert");
            }


            String path = server.ProgID;

            if (server is OpcXmlServer)
            {
                Uri url = new Uri(server.ProgID);

                path = url.Host.ToUpper() + url.PathAndQuery.Replace("/", "_") + url.Fragment;

                // Each trimming step runs only while the path is longer than 50, the MaxLength of
                // the name box.
                if (path.Length > 50)
                {
                    path = path.Replace("http://", string.Empty);
                }

                if (path.Length > 50)
                {
                    path = path.Replace(".asmx", string.Empty);
                }

                // XML servers are forced to a local connection, and their service name has no "OPC
                // - " prefix.
                rb_tunnel_connection.Enabled = false;
                rb_local_connection.Checked = true;

                Computer = server.Computer.BrowsePath;
                ServerVendor = "Northwind Automation Group";
                ServiceName = path ?? "";
                ServerDescription = server.Description;
                ServerProgID = "OPC.Expert.Shortcut.Server." + path;
                URL = new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), Port).ToString();

                return;
            }

            Computer = server.Computer.BrowsePath;
            ServerVendor = "Northwind Automation Group";
            // For example, ProgID "Vendor.Server.1" on the local computer gives "OPC -
            // Vendor.Server.1".
            ServiceName = server.Computer.IsLocal ? "OPC - " + path
                : string.Format("OPC - {0} ({1})", path, server.Computer.BrowsePath);
            ServerDescription = server.Description;
            ServerProgID = "OPC.Expert.Shortcut.Server." + path;
            URL = new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), Port).ToString();

        }

        private void LoadDefaults()
        {
            // The port must be set first, because every loader builds URL from Port.
            Port = UAShortcutServerHelper.GetShortcutServerPort(UAManagers);

            if (Resource != null)
            {
                // The first matching type wins. A resource of none of these types leaves the
                // fields as they were.
                var branch = Resource as EBranch;

                if (branch != null)
                {
                    LoadWithBranch(branch);

                } else
                {
                    var uaserver = Resource as UAServer;

                    if (uaserver != null)
                    {
                        LoadWithUAServer(uaserver);
                    } else
                    {
                        var server = Resource as EServer;

                        if (server != null) LoadWithEServer(server);
                    }
                }
            }

            // This runs after every loader, and also when Resource is null.
            ServiceName = UAShortcutServerHelper.FixSpecialCharacters(ServiceName);

            #region EnableDisable Run as service checkbox for opc ua expert server
            // The local option is disabled only by a loader for a remote server whose ProgID has
            // the expert suffix. In that case only tunneling remains.
            if (rb_local_connection.Enabled)
            {
                //Looking for opc ua expert server
                if (ExpertServer == null)
                {
                    ExpertServer = UAManagers.Values.FirstOrDefault(i => i.UAServerType == UAServerCreator.ServerType.DataPool);
                }

                if (ExpertServer != null)
                {
                    // An expert server that is already running as a service keeps the box locked
                    // in its current state. Otherwise the box is unlocked and forced on.
                    if (ExpertServer.Running && ExpertServer.RunningAsService)
                    {
                        cb_run_expert_ua_server_as_service.Enabled = false;
                    }
                    else
                    {
                        cb_run_expert_ua_server_as_service.Enabled = true;
                        RunExpertAsAService = true;

                    }

                    cb_run_expert_ua_server_as_service.Text = string.Format("Run \"{0}\" as a service", ExpertServer.ServiceName);
                }
            }
            else
            {
                OnlyTunneling();
            }
            #endregion EnableDisable Run as service checkbox for opc ua expert server
        }

        /// <summary>
        /// Finds the server that owns the resource: an EServer is returned as it is, and an EBranch
        /// or EItem gives its Server. Any other type gives null.
        /// </summary>
        public EServer GetResourceServer(Resource resource)
        {
            var branch = resource as EServer;

            if (branch != null)
            {
                return branch;
            }

            var series = resource as EBranch;
            if (series != null)
            {
                return series.Server;
            }

            var item = resource as EItem;
            if (item != null)
            {
                return item.Server;
            }

            return null;
        }

        /// <summary>
        /// Removes " (This Computer)", splits on "-&gt;" and the resource's separator, drops
        /// segments equal to the server's computer path or ProgID, and joins the rest with "/".
        /// With computer "PC1" and ProgID "Srv.1", "PC1-&gt;Srv.1-&gt;Area-&gt;Tag" becomes
        /// "Area/Tag". Without a server, the string is returned unsplit.
        /// </summary>
        private string GetTrimmedPath(Resource resource, string shortcut_path)
        {
            shortcut_path = shortcut_path.Replace(" (This Computer)", String.Empty);

            String[] items = shortcut_path.Split(new String[] { "->", resource.DirectoryPathSeparator }, StringSplitOptions.None);

            List<String> pathItems = new List<string>();

            EServer server = GetResourceServer(resource);

            if (server == null) return shortcut_path;

            for (int i = 0; i < items.Count(); i++)
            {
                if (items[i].Equals(server.Computer.BrowsePath) || items[i].Equals(server.ProgID)) continue;

                pathItems.Add(items[i]);
            }

            return string.Join("/", pathItems.ToArray());
        }

        private void AddShortcutServerDialog_Load(object sender, EventArgs e)
        {
            this.CenterToParent();

            // Defaults are loaded here rather than in the constructor, so Resource and
            // ExpertServer set after construction still take effect.
            LoadDefaults();

            tb_url.Enabled = false;

            this.Icon = OPCExpert.Properties.Resources.OpcExpert;
            // The box is hidden after LoadDefaults has configured it. From then on its value
            // follows cb_run_as_service.
            this.cb_run_expert_ua_server_as_service.Visible = false;
            
        }

        /// <summary>
        /// The checks run in this order: empty name, then an existing Windows service (only when
        /// running as a service), then a dictionary key. A failure shows a balloon and returns
        /// without setting DialogResult, so the modal dialog stays open.
        /// </summary>
        private void btn_ok_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tb_server_name.Text))
            {
                tb_server_name.Select();
                ShowBaloonTip(tb_server_name, "Server name cannot be empty.");
                return;
            }

            if (cb_run_as_service.Checked)
            {
                ServiceController service = null;
                // Mono lists no services (NotImplementedException): the name is checked against the client's servers below.
                try { service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == tb_server_name.Text); }
                catch (NotImplementedException) { }
                if (service != null)
                {
                    tb_server_name.Select();
                    ShowBaloonTip(tb_server_name, string.Format("The server name \"{0}\" is already in use.", tb_server_name.Text));
                    return;
                }
            }

            // This check runs whether or not the server runs as a service. It compares ordinally,
            // so names differing only in case pass.
            if(UAManagers.ContainsKey(tb_server_name.Text))
            {
                tb_server_name.Select();
                ShowBaloonTip(tb_server_name, string.Format("The server name \"{0}\" is already in use.", tb_server_name.Text));
                return;
            }

            this.DialogResult = DialogResult.OK;
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void ShowBaloonTip(Control control, string text)
        {
            // Each call replaces the field with a new ToolTip. It shows for 10 seconds, 30 pixels
            // in from the right edge and 32 pixels above the control.
            toolTip1 = new ToolTip();
            toolTip1.ShowAlways = true;
            toolTip1.IsBalloon = true;
            toolTip1.Show(text, control, new Point(control.Width - 30, -32), 10000);
        }

        private void tb_server_name_TextChanged(object sender, EventArgs e)
        {
        }

        private void tb_server_name_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only printable ASCII 33 to 126 is checked, so space, backspace and other control
            // keys always pass. Setting Handled drops the keystroke.
            if (e.KeyChar > 32 && e.KeyChar < 127)
            {
                if (e.KeyChar.ToString().IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
                {
                    ShowBaloonTip(tb_server_name, String.Format("Server name cannot contain any of the following characters: \\ / : * ? \" < >"));
                    e.Handled = true;
                }
            }
        }

        private void tb_server_name_Validating(object sender, CancelEventArgs e)
        {
            try
            {
                // Pasted text skips the KeyPress filter, so this check catches invalid file-name
                // characters and keeps focus in the box until they are removed.
                if (tb_server_name.Text.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception)
            {
                e.Cancel = true;
            }
        }

        private void cb_run_as_service_CheckedChanged(object sender, EventArgs e)
        {
            // The mirror applies only while the expert checkbox is hidden, as it is after Load.
            if (!cb_run_expert_ua_server_as_service.Visible)
            {
                cb_run_expert_ua_server_as_service.Checked = cb_run_as_service.Checked;
            }
        }
    }
}
