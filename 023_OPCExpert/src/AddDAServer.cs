/*
 * A dialog for entering an OPC DA server to add under a computer, either typed in or picked from
 * the DA servers known on the local machine. The constructor loads those known servers into
 * DefaultServers and fills the four combo boxes with one entry per distinct vendor, description,
 * class ID and ProgID; each entry is the ServerInfo object itself, not a string. Picking an entry
 * in one combo narrows or syncs the others to matching servers. The shared bupdating flag stops
 * the handlers from re-entering one another while they change selections and text. OK checks the
 * entry against the parent computer's servers and, only if every check passes, stores it in
 * ServerInfo and ends the dialog with OK. Back and Cancel end it with Retry and Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CommonInterfaces;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;
using Debugging;
using Resources;


namespace OPCExpert
{
    public partial class AddDAServer : Form
    {
        // Members required to track the parent computer
        private EComputer _Parent;

        /// <summary>
        /// Read by the caller after the dialog returns OK.
        /// </summary>
        public ServerInfo ServerInfo
        {
            get
            {
                // Holds only what btn_Ok_Click assigned after all its checks passed; before that
                // it is the field's default value.
                return serverinfo;
            }

            set
            {               
            }
        }

        // Server Information
        private ServerInfo serverinfo;
        /// <summary>
        /// The pick list for every combo box and the source that each selection handler filters
        /// when it rebuilds the lists; after construction it only holds entries flagged DA with a
        /// non-empty GUID.
        /// </summary>
        private List<ServerInfo> DefaultServers = new List<ServerInfo>();

        // trying to stop event loops
        private bool bupdating = false;


        /// <summary>
        /// The computer passed in is kept so that OK can reject servers it already has and name its
        /// BrowsePath in the messages.
        /// </summary>
        public AddDAServer(EComputer _Computer)
        {
            InitializeComponent();

            // Known servers are read for this machine, whatever computer is passed in.
            List<ServerInfo> _DA = Utilities.LoadKnownOPCServers(System.Environment.MachineName, true);
            _DA = _DA.Where(s => s.Type.HasFlag(ServerType.DA)).ToList();
            // Dropping blank GUIDs keeps empty entries out of the ClassID list and out of the GUID
            // matching in cmb_ProgID_SelectedIndexChanged.
            _DA.RemoveAll(s => string.IsNullOrEmpty(s.GUID));
            DefaultServers = _DA;

            _Parent = _Computer;

            // Runs after DefaultServers is set, because it reads that list to fill the combos.
            AddKnownServersToComboBoxes();
            
        }


        // User has clicked OK. Validate the entry.
        private void btn_Ok_Click(object sender, EventArgs e)
        {
            // initial setup
            ServerInfo _tmpinfo = new ServerInfo();

            // Check that a ProgID is specified
            if (string.IsNullOrEmpty(cmb_ProgID.Text) && cmb_ProgID.Enabled)
            {
                // Each failed check returns without setting DialogResult, and the OK button
                // carries no DialogResult of its own, so the dialog stays open for the user to
                // correct the entry.
                CustomMessageBox.CustomShowDialog("Please enter a valid ProgID.");
                return;
            }

            // Unlike the ProgID check, this one applies whether or not the combo is enabled.
            if (string.IsNullOrEmpty(cmb_ClassID.Text))
            {
                CustomMessageBox.CustomShowDialog("Please enter a ClassID or server Url.");
                return;
            }

            #region SETUP SERVER INFORMATION

            // setup the info
            _tmpinfo = new ServerInfo()
            {
                Vendor = cmb_Vendor.Text,
                Description = cmb_Descriptions.Text,
                ProgID = cmb_ProgID.Text,
                GUID = cmb_ClassID.Text,
                Type = ServerType.DA
            };

            // Do some initial error checking
            // Check that the AppID is correct so UA Expert doesnt crash when browsing
            try
            {
                // Type was just set to DA, so this always runs. The Guid constructor throws
                // FormatException for text that is not a GUID in one of its accepted layouts, for
                // example with or without braces and hyphens. The parsed value is discarded and
                // only the text is stored.
                if (_tmpinfo.Type == ServerType.DA) new Guid(cmb_ClassID.Text);
            }
            catch (FormatException ex)
            {
                CustomMessageBox.CustomShowDialog("The AppID entered is not of the correct format: " + ex.Message);
                return;
            }

            // Initial check - if the server is an Opc UA or Xi Integrator server, then the URL must be valid
            if (_tmpinfo.Type.HasFlag(ServerType.UA) || _tmpinfo.Type.HasFlag(ServerType.Xi))
            {
                Uri url = null;
                if (!System.Uri.IsWellFormedUriString(_tmpinfo.GUID, UriKind.Absolute))
                {
                    CustomMessageBox.CustomShowDialog("The URL entered is not a properly formatted URL string." + System.Environment.NewLine + System.Environment.NewLine +
                            "Please ensure the Url is in the format: http://ComputerName:PortNumber/AbsolutePath" + System.Environment.NewLine + System.Environment.NewLine + "Example: " + DefaultServers[0].GUID);
                    return;
                }
            }

            // First check against our servers
            // check ProgID Is Valid
            List<EServer> ValidServer = _Parent.Servers.Where(x => x.ProgID.ToLower() == _tmpinfo.ProgID.ToLower()).ToList();
            // ProgIDs are compared after ToLower, so "Vendor.Server.1" and "vendor.server.1" count
            // as the same server on the parent computer.
            if (ValidServer.Count() > 0)
            {
                CustomMessageBox.CustomShowDialog("The ProgID enetred is identical to an already discovered server on " + _Parent.BrowsePath + ".");
                return;
            }

            // checkAppID
            ValidServer = _Parent.Servers.Where(x => x.AppID.ToString() == _tmpinfo.GUID).ToList();
            // Here the match is exact text: the string form of each existing AppID against the
            // ClassID text as typed.
            if (ValidServer.Count() > 0)
            {
                CustomMessageBox.CustomShowDialog("The entered AppID " + _tmpinfo.GUID + " is identical the appID of server" + ValidServer.First().ProgID + " on " + _Parent.BrowsePath + ".");
                return;
            }

            #endregion


            // Ok
            DialogResult = DialogResult.OK;
            // Set in the same handler as DialogResult; the form closes only after the handler
            // returns, so the caller reads the new value once the dialog has returned OK.
            serverinfo = _tmpinfo;

        }

        // user has clicked cancel
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it.
            DialogResult = DialogResult.Cancel;
        }


        // form is loading
        private void AddDAServer_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Each combo gets the first server of each group sharing that combo's field. For example,
        /// three servers from one vendor give one vendor entry, taken from whichever comes first in
        /// DefaultServers. Because the combos are Sorted, the display order is alphabetical, not
        /// list order. Items are added without clearing first, so callers must clear the lists
        /// beforehand or entries will repeat.
        /// </summary>
        private void AddKnownServersToComboBoxes()
        {
            cmb_Vendor.DisplayMember = "Vendor";
            cmb_Vendor.ValueMember = "Vendor";
            foreach (ServerInfo s in DefaultServers.GroupBy(s => s.Vendor)
                                 .Select(grp => grp.First()))
            {
                cmb_Vendor.Items.Add(s);
            }


            cmb_Descriptions.DisplayMember = "description";
            cmb_Descriptions.ValueMember = "description";
            foreach (ServerInfo s in DefaultServers.GroupBy(s => s.Description)
                                 .Select(grp => grp.First()))
            {
                cmb_Descriptions.Items.Add(s);
            }

            cmb_ClassID.DisplayMember = "GUID";
            cmb_ClassID.ValueMember = "GUID";
            foreach (ServerInfo s in DefaultServers.GroupBy(s => s.GUID)
                                 .Select(grp => grp.First()))
            {
                cmb_ClassID.Items.Add(s);
            }

            cmb_ProgID.DisplayMember = "ProgID";
            cmb_ProgID.ValueMember = "ProgID";
            foreach (ServerInfo s in DefaultServers.GroupBy(s => s.ProgID)
                                 .Select(grp => grp.First()))
            {
                cmb_ProgID.Items.Add(s);
            }

        }

        private void cmb_ProgID_SelectedIndexChanged(object sender, EventArgs e)
        {
            // bupdating is true while any handler is changing selections. A SelectedIndexChanged
            // raised by those changes returns here at once instead of rebuilding lists mid-update.
            if (!bupdating)
            {
                bupdating = true;
                LogTrace.WriteInfo("Entering select ProgID change method");
                // Completely clear the lists so they contain no non matching items 
                if (!(cmb_ProgID.SelectedItem is ServerInfo))
                {
                    // Typed text or a non-ServerInfo entry leaves the other combos untouched. The
                    // guard must be reset on this early exit, or every later selection would be
                    // ignored.
                    bupdating = false;
                    return;
                }
                // The selection is captured before the lists are cleared, because clearing
                // cmb_ProgID drops its own selected item.
                ServerInfo serv = (ServerInfo)cmb_ProgID.SelectedItem;

                cmb_ProgID.Items.Clear();
                cmb_ClassID.Items.Clear();
                cmb_Descriptions.Items.Clear();

                // Selecting the matching vendor entry while bupdating is still true means
                // cmb_Vendor_SelectedIndexChanged returns early and does not wipe the three lists.
                if (cmb_Vendor.SelectedItem != null && ((ServerInfo)cmb_Vendor.SelectedItem).Vendor != serv.Vendor)
                {

                    foreach (Object i in cmb_Vendor.Items)
                    {
                        if (((ServerInfo)i).Vendor == serv.Vendor)
                        {
                            LogTrace.WriteInfo("Updating Vendor");
                            cmb_Vendor.SelectedItem = i;
                            break;
                        }
                    }
                }

                ServerType type = ServerType.DA;
                LogTrace.WriteInfo("Updating Vendor");
                // add all items back in
                IEnumerable<ServerInfo> _serverinfos = DefaultServers.Where(s => s.Type.HasFlag(type) && s.GUID == serv.GUID);

                // The rebuilt lists keep only DA servers that share the chosen server's GUID. serv
                // itself is one of them, because it came from DefaultServers, so the SelectedItem
                // assignments below find it.
                foreach (ServerInfo item in _serverinfos)
                {
                    if (!cmb_ClassID.Items.Contains(item))
                    {
                        // class 
                        cmb_ClassID.Items.Add(item);
                        LogTrace.WriteInfo("Added class IDs");
                        // progids
                        cmb_ProgID.Items.Add(item);
                        LogTrace.WriteInfo("Added Prog IDs");
                        // descriptions
                        cmb_Descriptions.Items.Add(item);
                        LogTrace.WriteInfo("Added Server Descriptions");
                    }
                }

                // Text is set as well, because the vendor search above only runs when a different
                // vendor was already selected.
                cmb_Vendor.Text = serv.Vendor;
                cmb_ClassID.SelectedItem = serv;
                LogTrace.WriteInfo("Set ClassIDs");
                cmb_Descriptions.SelectedItem = serv;
                LogTrace.WriteInfo("Set Description");
                cmb_ProgID.SelectedItem = serv;
                LogTrace.WriteInfo("Set Server ProgIDs");
                bupdating = false;
                LogTrace.WriteInfo("Exiting select ProgID change method");
            }
        }

        /// <summary>
        /// Unlike the ProgID and description handlers, this one does not rebuild any list; it only
        /// points the other combos at the chosen server.
        /// </summary>
        private void cmb_ClassID_SelectedIndexChanged(object sender, EventArgs e)
        {
            //only allow this method to run if not called from another event
            if (!bupdating)
            {
                bupdating = true;
                LogTrace.WriteInfo("Entering select classID change method");
                if (!(cmb_ClassID.SelectedItem is ServerInfo))
                {
                    bupdating = false;
                    return;
                }
                ServerInfo serv = (ServerInfo)cmb_ClassID.SelectedItem;

                #region FIND VENDOR
                // vendor
                if (cmb_Vendor.SelectedItem != null && ((ServerInfo)cmb_Vendor.SelectedItem).Vendor != serv.Vendor)
                {

                    foreach (Object i in cmb_Vendor.Items)
                    {
                        if (((ServerInfo)i).Vendor == serv.Vendor)
                        {
                            LogTrace.WriteInfo("Updating Vendor");
                            cmb_Vendor.SelectedItem = i;
                            break;
                        }
                    }
                }
                #endregion
                cmb_Vendor.Text = serv.Vendor;
                cmb_ClassID.SelectedItem = serv;
                LogTrace.WriteInfo("Set ClassIDs");
                cmb_Descriptions.SelectedItem = serv;
                LogTrace.WriteInfo("Set Description");
                cmb_ProgID.SelectedItem = serv;
                LogTrace.WriteInfo("Set Server ProgIDs");
                bupdating = false;
                LogTrace.WriteInfo("Exiting select classID change method");
            }
        }

        private void cmb_Vendor_SelectedIndexChanged(object sender, EventArgs e)
        {
            //only allow this method to run if not called from another event
            if (!bupdating)
            {
                bupdating = true;
                LogTrace.WriteInfo("Entering select Vendor change method");
                if (!(cmb_Vendor.SelectedItem is ServerInfo))
                {
                    bupdating = false;
                    return;
                }
                // Picking a vendor resets the other three fields and refills their lists with only
                // that vendor's DA servers.
                ServerInfo serv = (ServerInfo)cmb_Vendor.SelectedItem;

                // clear all items
                cmb_ClassID.Items.Clear();
                cmb_ProgID.Items.Clear();
                cmb_Descriptions.Items.Clear();
                cmb_ProgID.Text = "";
                cmb_Descriptions.Text = "";
                cmb_ClassID.Text = "";
                ServerType type = ServerType.DA;
                LogTrace.WriteInfo("Updating Vendor");
                // add all items back in
                IEnumerable<ServerInfo> _serverinfos = DefaultServers.Where(s => s.Type.HasFlag(type) &&s.Vendor == serv.Vendor);

                foreach (ServerInfo item in _serverinfos)
                {
                    // The same object goes into all three lists, so checking one list is enough to
                    // keep duplicates out of all of them.
                    if (!cmb_Descriptions.Items.Contains(item))
                    {
                        // class 
                        cmb_ClassID.Items.Add(item);
                        LogTrace.WriteInfo("Added class IDs");
                        // descriptions
                        cmb_Descriptions.Items.Add(item);
                        LogTrace.WriteInfo("Added Server Descriptions");
                        // progids
                        cmb_ProgID.Items.Add(item);
                        LogTrace.WriteInfo("Added Server ProgIDs");
                    }
                }

                // A vendor with a single server gets every field filled in at once. With two or
                // more, the lists are narrowed but nothing is selected. Count() counts the matches
                // in DefaultServers, and each of the three lists then holds one item, so index 0
                // is that server.
                if (_serverinfos.Count() == 1) // only one progid object and one class iD
                {
                    cmb_ClassID.SelectedIndex = 0;
                    cmb_Descriptions.SelectedIndex = 0;
                    cmb_ProgID.SelectedIndex = 0;
                }
                bupdating = false;
                LogTrace.WriteInfo("Exiting select Vendor change method");
            }
        }

        /// <summary>
        /// This works like the ProgID handler, but it filters on Description instead of GUID.
        /// </summary>
        private void cmb_Descriptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            //only allow this method to run if not called from another event
            if (!bupdating)
            {
                bupdating = true;
                LogTrace.WriteInfo("Entering select description change method");
                // Completely clear the lists so they contain no non matching items 
                if (!(cmb_Descriptions.SelectedItem is ServerInfo))
                {
                    bupdating = false;
                    return;
                }
                ServerInfo serv = (ServerInfo)cmb_Descriptions.SelectedItem;
                cmb_ProgID.Items.Clear();
                cmb_ClassID.Items.Clear();
                cmb_Descriptions.Items.Clear();

                ServerType type = ServerType.DA;
                // Only the description list is rebuilt here. The vendor combo is synced
                // afterwards, still under the guard.
                LogTrace.WriteInfo("Updating Vendor");
                // add all items back in
                IEnumerable<ServerInfo> _serverinfos = DefaultServers.Where(s => s.Type.HasFlag(type) && s.Description == serv.Description);

                foreach (ServerInfo item in _serverinfos)
                {
                    if (!cmb_ProgID.Items.Contains(item))
                    {
                        // class 
                        cmb_ClassID.Items.Add(item);
                        LogTrace.WriteInfo("Added class IDs");
                        // descriptions
                        cmb_Descriptions.Items.Add(item);
                        LogTrace.WriteInfo("Added Server Descriptions");
                        // progids
                        cmb_ProgID.Items.Add(item);
                        LogTrace.WriteInfo("Added Server ProgIDs");
                    }
                }

                // update vendor
                if (cmb_Vendor.SelectedItem != null && ((ServerInfo)cmb_Vendor.SelectedItem).Vendor != serv.Vendor)
                {

                    foreach (Object i in cmb_Vendor.Items)
                    {
                        if (((ServerInfo)i).Vendor == serv.Vendor)
                        {
                            LogTrace.WriteInfo("Updating Vendor");
                            cmb_Vendor.SelectedItem = i;
                            break;
                        }
                    }
                }

                cmb_Vendor.Text = serv.Vendor;
                cmb_ClassID.SelectedItem = serv;
                LogTrace.WriteInfo("Set ClassIDs");
                cmb_Descriptions.SelectedItem = serv;
                LogTrace.WriteInfo("Set Description");
                cmb_ProgID.SelectedItem = serv;
                LogTrace.WriteInfo("Set Server ProgIDs");
                bupdating = false;
                LogTrace.WriteInfo("Exiting select description change method");
            }
        }

        /// <summary>
        /// Retry is how the Back button is reported to the caller.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Retry;
        }

        private void cmb_Vendor_TextChanged(object sender, EventArgs e)
        {
            // Only clearing the vendor text resets the form; typing a vendor name does nothing
            // here. Setting cmb_Vendor.Text inside the block raises TextChanged again, and
            // bupdating makes that nested call skip.
            if (cmb_Vendor.Text == "" && !bupdating)
            {
                bupdating = true;
                cmb_ClassID.Text = "";
                cmb_ProgID.Text = "";
                cmb_Descriptions.Text = "";
                cmb_Vendor.Text = "";
                // Lists are cleared before AddKnownServersToComboBoxes runs, because that method
                // only appends. Clearing also removes the designer's "<Use Default>" description
                // entry, which is not added back.
                cmb_Vendor.Items.Clear();
                cmb_ClassID.Items.Clear();
                cmb_ProgID.Items.Clear();
                cmb_Descriptions.Items.Clear();
                AddKnownServersToComboBoxes();
                bupdating = false;
            }
        }

        private void cmb_Descriptions_TextChanged(object sender, EventArgs e)
        {

        }

        private void cmb_ProgID_TextChanged(object sender, EventArgs e)
        {

        }

        private void cmb_ClassID_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// This does the same reset as clearing the vendor text. The guard is set first so that
        /// emptying cmb_Vendor.Text does not start cmb_Vendor_TextChanged's own reset on top of
        /// this one.
        /// </summary>
        private void btn_clear_Click(object sender, EventArgs e)
        {
            bupdating = true;
            cmb_ClassID.Text = "";
            cmb_ProgID.Text = "";
            cmb_Descriptions.Text = "";
            cmb_Vendor.Text = "";
            cmb_Vendor.Items.Clear();
            cmb_ClassID.Items.Clear();
            cmb_ProgID.Items.Clear();
            cmb_Descriptions.Items.Clear();
            AddKnownServersToComboBoxes();
            bupdating = false;
        }
    }
}
