/*
 * Dialog for building a new redundant server from a primary and secondary servers, or for editing
 * an existing one. The first constructor fills the list view with clones of the given servers and
 * suggests a name. The second shows the existing server's members, coloured by state and role. The
 * user can drag servers in from a tree view, remove them with Delete, pick a failover mode and
 * options, and press OK. Apply then either creates a RedundantServer from the Servers list or
 * writes name, promote flag and mode back to the existing one, which the caller reads through
 * Server and NewServer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Resources;
using Resources.Extensions;

namespace OPCExpert.Modals
{
    public partial class Redundancy : System.Windows.Forms.Form
    {
        /// <summary>
        /// Null until OK creates a server in create mode; in modify mode it is the server passed to
        /// the constructor.
        /// </summary>
        public RedundantServer Server { get { return server; } }
        public bool NewServer { get { return newserver; } }

        /// <summary>
        /// Member list used only when creating; drag-drop and Delete keep it in step with the list
        /// view by object reference.
        /// </summary>
        List<EServer> Servers = new List<EServer>();
        
        RedundantServer server = null;
        bool newserver = true;
        Resources.Resource parent = null;
        /// <summary>
        /// Only wraps the checkbox; Apply does not copy this or the two properties below into the
        /// options object.
        /// </summary>
        public bool RunAsService
        {
            get { return this.cb_RunRedundancyasService.Checked; }
            set { this.cb_RunRedundancyasService.Checked = value; }
        }
        public bool EnableCOMServer
        {
            get { return cb_Enableredundancydaserver.Checked;}
            set { cb_Enableredundancydaserver.Checked = value;}
        }
        public bool UseTunneledRedundancy
        {
            get { return cb_UseTunneledRedundancy.Checked; }
            set { cb_UseTunneledRedundancy.Checked = value; }
        }

        public Redundancy(Resources.Resource parent, EServer primaryserver, List<EServer> Secondayservers)
        {
            InitializeComponent();
            newserver = true;
            
            // The primary goes at index 0 so SetName uses its ProgID identifier and it stays first
            // in the member order.
            var allservers = new List<EServer>(Secondayservers);
            allservers.Insert(0, primaryserver);
            tb_RedundantServerName.Text =  SetName(allservers);

            // Snapshot of the primary's subscriptions, copied into the clone below; TryAdd skips
            // keys the clone already holds.
            var subcriptioncollection = new ConcurrentDictionary<string, Resources.ISubscription>(primaryserver.Subscriptions);
            this.parent = parent;
            var newprimary = (EServer)primaryserver.Clone();

            foreach (var item in subcriptioncollection)
            {
                newprimary.Subscriptions.TryAdd(item.Key, item.Value);
            }

            // The cloned primary is added first, then a clone of each secondary, so the list view
            // shows the primary on top.
            Servers.Add(newprimary);
            foreach (EServer secint in Secondayservers)
                Servers.Add((EServer)secint.Clone());

            foreach (EServer server in Servers)
                AddServerToListView(server);
        }
        public Redundancy(Resources.RedundantServer redundantserver)
        {
            InitializeComponent();
            Text = "Modify Redundant Server";
            tb_RedundantServerName.Text = redundantserver.UserFriendlyName;
            // The options are cast to RedundantServerOptions; a mode other than these three leaves
            // the designer default, Hot, checked.
            switch ((redundantserver.Options as RedundantServer.RedundantServerOptions).FailoverMode)
            {
                case RedundantServer.FailOverMode.Hot: rb_FailHot.Checked = true; break;
                case RedundantServer.FailOverMode.Warm: rb_FailWarm.Checked = true; break;
                case RedundantServer.FailOverMode.Cold: rb_FailCold.Checked = true; break;
            }
            cb_PromotePrimary.Checked = (redundantserver.Options as RedundantServer.RedundantServerOptions).PromoteToPrimary;
            // Servers stays empty in this mode; rows are built straight from the existing server's
            // members.
            foreach(EServer server in redundantserver.Servers)
            {
                ListViewItem item = AddServerToListView(server);
                // A red background marks any member whose state is not Asynchronous.
                if(server.State != EServer.ServerState.Asynchronous)
                {
                    item.BackColor = Color.Red;
                }
                // The primary is drawn blue; a different active member, after a switch-over, is
                // drawn orange.
                if (server == redundantserver.PrimaryServer)
                {
                    item.ForeColor = Color.DeepSkyBlue;
                }
                else if(redundantserver.PrimaryServer != redundantserver.CurrentServer && server == redundantserver.CurrentServer)
                {
                    item.ForeColor = Color.DarkOrange;
                }
            }
            this.server = redundantserver;
            this.newserver = false;
            // The designer also keeps this button hidden, so enabling it does not make it visible.
            if (server.Connected)
                btn_FailoverNow.Enabled = true;
        }
        /// <summary>
        /// With Xi servers the name is fixed; otherwise it is "OPC " plus the first server's ProgID
        /// identifier, e.g. "OPC Foo" for identifier "Foo".
        /// </summary>
        static string SetName(List<EServer>servers)
        {
            string name = "";
            if(servers.Exists(s=>s is XiServer))
            {
                name = "Redundant Xi Server";
            }
            else if(servers.Exists(s=>s is UAServer))
            {
                name =$"OPC {servers.First().GetProgIDIdentifier()}";
            }
            else
            {
                name = $"OPC {servers.First().GetProgIDIdentifier()}";
            }
            return name;

        }

        /// <summary>
        /// Columns follow the designer order: name, computer, ProgID, AppID, state. The EServer is
        /// kept in Tag so Delete can find it again.
        /// </summary>
        ListViewItem AddServerToListView(EServer server)
        {
            ListViewItem item = new ListViewItem(server.UserFriendlyName);
            item.SubItems.Add(server.Computer.UserFriendlyName);
            item.SubItems.Add(server.ProgID);
            item.SubItems.Add(server.AppID.ToString());
            item.SubItems.Add(server.State.ToString());
            item.Tag = server;
            lv_Servers.Items.Add(item);
            return item;
        }
        /// <summary>
        /// Accepts only a dragged TreeNode whose Tag is an EServer, shown as a copy; anything else
        /// gets the No cursor and no effect.
        /// </summary>
        private void lv_Servers_DragOver(object sender, DragEventArgs e)
        {
            System.Windows.Forms.TreeNode childnode = null;
            if (e.Data.GetDataPresent(typeof(System.Windows.Forms.TreeNode).ToString(), false))
            {
                childnode = (System.Windows.Forms.TreeNode)e.Data.GetData(typeof(System.Windows.Forms.TreeNode));
                if (childnode.Tag is EServer)
                {
                    Cursor = Cursors.Default;
                    e.Effect = DragDropEffects.Copy;
                    return;
                }
            }
            Cursor = Cursors.No;
            e.Effect = DragDropEffects.None;
        }
        /// <summary>
        /// Adds the node's EServer object itself, not a clone as the constructor does.
        /// </summary>
        private void lv_Servers_DragDrop(object sender, DragEventArgs e)
        {
            TreeNode childnode = (System.Windows.Forms.TreeNode)e.Data.GetData(typeof(System.Windows.Forms.TreeNode));
            EServer dragged = childnode.Tag as EServer;
            var item = AddServerToListView(dragged);
            this.Servers.Add(dragged);

        }
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        private void btn_Apply_Click(object sender, EventArgs e)
        {
            // Each radio button's Tag holds its FailOverMode from the designer, so the checked one
            // gives the mode directly.
            var failovermodebutton = this.gb_FailoverMode.Controls.OfType<RadioButton>().FirstOrDefault(r => r.Checked);
            RedundantServer.FailOverMode newfailover = (RedundantServer.FailOverMode)failovermodebutton.Tag;
            RedundantServer.RedundantServerOptions options = new RedundantServer.RedundantServerOptions()
            {
                FailoverMode = newfailover,
                PromoteToPrimary = cb_PromotePrimary.Checked,
                RetryCallsOnSecondary = cb_RetryFailedCalls.Checked,
                DelayConnect = (int)nud_startupdelay.Value
            };
            

            // The options object is only used here; in modify mode retry and start-up delay are
            // not written back.
            if (newserver)
            {
                server = new RedundantServer(parent, tb_RedundantServerName.Text, Servers, options);
            }
            else
            {
                (server.Options as RedundantServer.RedundantServerOptions).PromoteToPrimary = cb_PromotePrimary.Checked;
                server.SetName(tb_RedundantServerName.Text);
                // UpdateMode runs only when the mode really changed.
                if (((server.Options as RedundantServer.RedundantServerOptions).FailoverMode != newfailover))
                    server.UpdateMode(newfailover);
            }

            Close();
        }

        private void btn_FailoverNow_Click(object sender, EventArgs e)
        {
            if (server.InitiateSwitchOver())
            {
                RefreshForm();
            }
        }

        void RefreshForm()
        {
        }

        private void btn_Trigger_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Fires when Cold is checked and when it is unchecked, so choosing Cold clears the promote
        /// flag and leaving Cold sets it again.
        /// </summary>
        private void rb_FailCold_CheckedChanged(object sender, EventArgs e)
        {
            this.cb_PromotePrimary.Checked = !(sender as RadioButton).Checked;
        }

        private void lv_Servers_KeyUp(object sender, KeyEventArgs e)
        {
            switch(e.KeyCode)
            {
                case Keys.Delete:
                    {
                        // Each selected row is removed from both Servers and the list view,
                        // keeping the two in step.
                        foreach(ListViewItem item in lv_Servers.SelectedItems)
                        {
                            Servers.Remove(item.Tag as EServer);
                            lv_Servers.Items.Remove(item);
                        }

                    }
                    break;
            }
        }

        private void tb_RedundantServerName_TextChanged(object sender, EventArgs e)
        {
            // Setting Text raises this handler again, so a cut like "Ab-c" to "Abc" is followed by
            // a second pass that applies the length check.
            if(!tb_RedundantServerName.Text.All(c=>char.IsLetterOrDigit(c)|| char.IsWhiteSpace(c) ))
            {
                tb_RedundantServerName.Text = System.Text.RegularExpressions.Regex.Replace(tb_RedundantServerName.Text, "[^0-9a-zA-Z ]", "");
                // Assigning Text resets the caret, so it is moved back to the end to let typing go
                // on.
                tb_RedundantServerName.SelectionStart = tb_RedundantServerName.Text.Length;
            }
            else if(tb_RedundantServerName.Text.Length>30)
            {
                // Names longer than 30 characters are cut to the first 30.
                tb_RedundantServerName.Text = tb_RedundantServerName.Text.Substring(0, 30);
                tb_RedundantServerName.SelectionStart = tb_RedundantServerName.Text.Length;
            }

        }

        private void cb_UseTunneledRedundancy_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void Redundancy_Load(object sender, EventArgs e)
        {
            this.CenterToParent();
        }

    }
}
