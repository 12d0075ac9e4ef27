/*
 * Modal dialog that edits a server's access settings on three tabs: endpoint and token policies
 * through an embedded endpoint control, the trusted and rejected certificate stores on disk, and a
 * per-principal access list shown as a Connect/Browse/Read/Write grid with Allow and Deny columns.
 * The main constructor copies the store identifiers and server configuration from the server
 * manager. The Load handler then fills the certificate list, starts a file watcher that reloads
 * it, and builds the grid columns, the endpoint control and the user list, in that order.
 * Selecting a list item shows that entry's operation bits in the grid, and every grid edit
 * rebuilds those bits into the same entry in AccessControlEntries, keyed by SID. Entries added
 * during the session are also kept in new_acls, which the OK handler checks, together with policy
 * counts, to decide RequireServerRestart, while certificate trust, removal and import change the
 * stores at once.
 */
using System;
using System.Timers;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

using System.ServiceProcess;

using System.IO;
using System.Reflection;
using System.Diagnostics;

using System.Collections.Generic;

using System.Windows.Forms;

using System.Drawing;
using System.Net.NetworkInformation;

using Resources;
using Resources.UserControls;

using Ionic.Zip;

using Opc.Ua;
using Opc.Ua.Security.Certificates;

using Access_Control_Manager;
using Expert_Server_Configuration;
using ServerConfiguration = Opc.Ua.ServerConfiguration;

using Tulpep.ActiveDirectoryObjectPicker;
using ObjectTypes = Tulpep.ActiveDirectoryObjectPicker.ObjectTypes;

using Debugging;

namespace OPCExpert.Modals
{
	/// <summary>
	/// Its fields are the designer-built controls, and its properties hold the values shared
	/// between the handlers and with whoever created the dialog.
	/// </summary>
	public class AuthenticationManagerDialog : System.Windows.Forms.Form
    {
		/// <summary>
		/// Not created by the designer: LoadServerEndPoints builds it during Load, so it is null
		/// before then and the three policy getters use ?. on it.
		/// </summary>
		private Resources.UserControls.UAServerEndpointControl endpoint_control;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_ok;
        private ToolTip toolTip1;
        private TabPage tab_users_groups;
        private GroupBox groupBox2;
        private ListBox lb_user_groups;
        private Button btn_endpoint;
        private Button btn_remove_acl;
        private Button btn_add_user;
        private GroupBox groupBox3;
        private RadioButton rb_default_deny;
        private RadioButton rb_default_allow;
        private DataGridView dgv_access;
        private TabPage tab_certificates;
        private GroupBox groupBox1;
        private RadioButton rb_reject_new;
        private RadioButton rb_trust_new;
        private ListView lv_certificate;
        private Button btn_view;
        private Button btn_trust;
        private Button btn_remove;
        private Button btn_import;
        private TabControl tabControl1;
        private TabPage tab_endpoints;
        private Button btn_refresh;
        private CheckBox cb_prompt_certificate_accepter;
        private Label label1;
        private TextBox textBox1;

        #region private classes:
        /// <summary>
        /// Item type for lb_user_groups, shown through DisplayMember "DisplayName". It wraps one
        /// candidate from any of four sources and carries the SID that keys AccessControlEntries,
        /// new_acls and every duplicate check.
        /// </summary>
        private class ListBoxDisplayObject
        {
            #region public properties:
            public string SID { get; set; }
            public string DisplayName { get; set; }
            public DirectoryObject DirectoryObject { get; set; }
            public X509Certificate2 Certificate { get; set; }
            public UserAccessControlManager.SecurityType SecurityType { get; set; }
            public int Operation { get; set; } = 85;

            #endregion

            #region Public Constructors:
            /// <summary>
            /// Keys a certificate by its serial number, the same key rb_default_deny_CheckedChanged
            /// uses for the application certificate; the text reads like "Name (Host: dnsname),
            /// [serial]".
            /// </summary>
            public ListBoxDisplayObject(X509Certificate2 certificate)
            {
                SecurityType = UserAccessControlManager.SecurityType.Certificate;
                Certificate = certificate;
                DisplayName = string.Format("{0} (Host: {1}), [{2}]", certificate.GetNameInfo(X509NameType.SimpleName, false), certificate.GetNameInfo(X509NameType.DnsName, false), certificate.SerialNumber);
                SID = Certificate.SerialNumber;
            }

            /// <summary>
            /// The display name is the part of the directory path after the last "WORKGROUP/"
            /// marker. For a path ending in "WORKGROUP/PC/user" it is "PC/user", and a path without
            /// the marker is shown whole. Only an empty result falls back to Name, and the SID
            /// comes from a lookup by Name, not from the path.
            /// </summary>
            public ListBoxDisplayObject(DirectoryObject directory_object)
            {
                SecurityType = UserAccessControlManager.SecurityType.WindowsUserAccount;
                DirectoryObject = directory_object;
                DisplayName = string.Format("{0}", DirectoryObject.Path.Split(new string[] { @"WORKGROUP/" }, StringSplitOptions.None).LastOrDefault());
                if (string.IsNullOrEmpty(DisplayName))
                {
                    DisplayName = DirectoryObject.Name;
                }
                SID = UserAccessControlManager.GetSID(DirectoryObject.Name);
            }

            /// <summary>
            /// Used for entries loaded into the list and for combination entries; it keeps the
            /// entry's own SID and operation and shows the raw SID when no friendly name is found.
            /// </summary>
            public ListBoxDisplayObject(AccessControlEntry entry)
            {
                SID = entry.SID;
                Operation = entry.Operation;
                SecurityType = entry.SecurityType;
                DisplayName = UserAccessControlManager.GetUserFriendlyName(entry);
                if (string.IsNullOrEmpty(DisplayName))
                {
                    DisplayName = entry.SID;
                }
            }

            /// <summary>
            /// An anonymous account shows its fixed friendly name and any other shows "username,
            /// [id]". The formatted text always holds the comma and brackets, even with a null
            /// username, so the SID fallback below only applies to an empty anonymous name.
            /// </summary>
            public ListBoxDisplayObject(UserAccount account)
            {
                SID = account.ID;
                Operation = 85;
                SecurityType = UserAccessControlManager.SecurityType.OPCUserAccount;
                if (account is AnonymousUserAccount)
                {
                    DisplayName = AnonymousUserAccount.AnonymousFriendlyName;
                }
                else
                {
                    DisplayName = string.Format("{0}, [{1}]", account.Username, SID);
                }

                if (string.IsNullOrEmpty(DisplayName))
                {
                    DisplayName = SID;
                }
            }

            #endregion
        }
        #endregion

        #region public properties:
        public Access_Control_Manager.UserAccessControlManager UserAccessControlManager { get; set; }
        public X509Certificate2 ExpertCertificate { get; set; }

        public Resources.Resource Resource { get; set; }
        public Resources.Resource RootResource { get; set; }

        public string ServiceDirectory { get; set; }
        /// <summary>
        /// Copied from the server's security configuration by the main constructor; loading the
        /// list, trusting, rejecting, removing and importing all open these two stores.
        /// </summary>
        private CertificateTrustList TrustedCertificates { get; set; }
        private CertificateStoreIdentifier RejectedCertificates { get; set; }

        /// <summary>
        /// Writes both radio buttons. Writing false checks rb_default_deny and raises its
        /// CheckedChanged handler, which adds the application certificate once Load has set
        /// ExpertCertificate.
        /// </summary>
        public bool AllowByDefault
        {
            get { return rb_default_allow.Checked; }
            set
            {
                rb_default_allow.Checked = value;
                rb_default_deny.Checked = !value;
            }
        }

        /// <summary>
        /// Only the trust button is written. Because both buttons share groupBox1, checking it
        /// unchecks rb_reject_new, while writing false just clears it.
        /// </summary>
        public bool AutoAcceptCertificates
        {
            get { return rb_trust_new.Checked; }
            set { rb_trust_new.Checked = value; }
        }

        /// <summary>
        /// The box is enabled only while rb_reject_new is checked, but its value is returned either
        /// way.
        /// </summary>
        public bool PromptCertificateAccepter
        {
            get { return cb_prompt_certificate_accepter.Checked; }
            set { cb_prompt_certificate_accepter.Checked = value; }
        }

        /// <summary>
        /// Working access list keyed by SID. Loaded entries and every addition land here, grid
        /// edits rewrite Operation on the stored entry object, and removal deletes the key. The
        /// Show*Dialog methods skip an SID already present, while AddAccessControlEntries
        /// overwrites it.
        /// </summary>
        public Dictionary<string, AccessControlEntry> AccessControlEntries { get; set; } = new Dictionary<string, AccessControlEntry>();
        /// <summary>
        /// Inside the dialog it is only ever set to true, by removal, by the OK checks and by
        /// GetServerConfiguration; nothing here resets it.
        /// </summary>
        public bool RequireServerRestart { get; set; } = false;
        /// <summary>
        /// The subset of AccessControlEntries added in this session, sharing the same entry
        /// objects. Additions use Dictionary.Add, which throws on a duplicate SID, so every caller
        /// checks AccessControlEntries first.
        /// </summary>
        private Dictionary<string, AccessControlEntry> new_acls { get; set; } = new Dictionary<string, AccessControlEntry>();

        public UserAccountManager UserAccountManager { get; set; }
        public UAServerManager UAServerManager { get; set; }
        public UAServer UAServer { get; set; }
        /// <summary>
        /// Must match the column order made by LoadDataGridViewColumns: operation text at 0, Allow
        /// at 1, Deny at 2.
        /// </summary>
        private int AllowColumnIndex { get; set; } = 1;
        private int DenyColumnIndex { get; set; } = 2;
        private int AllRowIndex { get; set; } = 0;
        /// <summary>
        /// Must match the row order made by AddRows: Connect 0, Browse 1, Read 2, Write 3.
        /// </summary>
        private int ConnectRowIndex { get; set; } = 0;
        private int BrowseRowIndex { get; set; } = 1;
        private int ReadRowIndex { get; set; } = 2;
        private int WriteRowIndex { get; set; } = 3;

        private int Operation { get; set; } = 0;

        /// <summary>
        /// Maps a certificate file path to the viewer process started for it, so the same path is
        /// not opened twice while its process runs; the Exited handler removes the pair.
        /// </summary>
        public Dictionary<string, System.Diagnostics.Process> ProcessDictionary { get; set; } = new Dictionary<string, System.Diagnostics.Process>();
        /// <summary>
        /// Per-SID value that, when present, supplies the Connect row in place of the entry's own
        /// bits; grid edits to Connect refresh only SIDs already held here.
        /// </summary>
        public Dictionary<string, int> ConnectOperations { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// Static, so the last chosen tab carries over to the next dialog opened in the same
        /// process.
        /// </summary>
        public static int PreviouslySelectedIndex { get; set; }
        /// <summary>
        /// Root resource entries keyed by SID, filled by AddRootAccessControlEntries and by the
        /// switch to reject by default.
        /// </summary>
        public Dictionary<string, AccessControlEntry> RootAccessControlList { get; set; } = new Dictionary<string, AccessControlEntry>();

        /// <summary>
        /// The endpoint control is built from this object and GetServerConfiguration writes its new
        /// collections into it.
        /// </summary>
        private ServerConfiguration ServerConfiguration { get; set; }

        #endregion

        #region Designer:
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// LoadCertificateListView replaces this instance with a watcher on the store folder when
        /// that folder exists; until then it has no path and raises no events.
        /// </summary>
        private FileSystemWatcher ServiceDirectoryWatcher { get; set; } = new FileSystemWatcher();
        #endregion

        #region constructors:
        /// <summary>
        /// The other two constructors chain here so the controls exist before any of their
        /// properties are written.
        /// </summary>
        public AuthenticationManagerDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the service directory, auto-accept flag, server configuration and both store
        /// identifiers from the manager's application configuration, and parses the account file.
        /// Writing AutoAcceptCertificates here can already raise the radio button handlers before
        /// the form is shown.
        /// </summary>
        public AuthenticationManagerDialog(Resources.Resource resource, UAServerManager server_manager, UAServer server, string account_manager_path) : this()
        {
            Resource = resource;
            UAServer = server;
            UAServerManager = server_manager;
            ServiceDirectory = server_manager.ServiceDirectory;
            AutoAcceptCertificates = server_manager.ServerCreator.ApplicationConfiguration.SecurityConfiguration.AutoAcceptUntrustedCertificates;
            ServerConfiguration = server_manager.ServerCreator.ApplicationConfiguration.ServerConfiguration;
            UserAccountManager = UserAccountManager.Parse(account_manager_path);
            TrustedCertificates = server_manager.ServerCreator.ApplicationConfiguration.SecurityConfiguration.TrustedPeerCertificates;
            RejectedCertificates = server_manager.ServerCreator.ApplicationConfiguration.SecurityConfiguration.RejectedCertificateStore;
            Text = @"User Acces Control - " + resource.BrowsePath;
        }

        /// <summary>
        /// Seeds the access list from a list and sets the server, account manager and service
        /// directory; ServerConfiguration, the store identifiers, UAServerManager and Resource stay
        /// unset.
        /// </summary>
        public AuthenticationManagerDialog(List<AccessControlEntry> entries, UAServer server, string account_manager_path, string service_directory) : this()
        {
            AddAccessControlEntries(entries);
            UAServer = server;
            UserAccountManager = UserAccountManager.Parse(account_manager_path);
            ServiceDirectory = service_directory;
        }

        /// <summary>
        /// These three getters return the embedded endpoint control's current selections, or null
        /// before Load has created it.
        /// </summary>
        public ServerSecurityPolicyCollection GetServerSecurityPolicyCollection()
        {
            return endpoint_control?.GetServerSecurityPolicies();
        }

        public UserTokenPolicyCollection GetUserTokenPolicies()
        {
            return endpoint_control?.GetUserTokenPolicies();
        }

        public StringCollection GetBaseAddresses()
        {
            return endpoint_control?.GetBaseAddresses();
        }

        /// <summary>
        /// Copies the endpoint control's base addresses, security policies and user token policies
        /// into the ServerConfiguration object and returns that object. A restart is flagged by
        /// count alone: going from 3 security policies to 2 sets RequireServerRestart, while
        /// swapping one policy for another at the same count leaves it unchanged.
        /// </summary>
        public ServerConfiguration GetServerConfiguration()
        {
            // The same object the ServerConfiguration property holds, so the assignments below
            // change what the endpoint dialog later receives too.
            var server_configuration = ServerConfiguration;

            server_configuration.BaseAddresses = new StringCollection(GetBaseAddresses());

            // The count is compared before the collection is replaced, so it is checked against
            // the previous policies.
            var security_policies = new ServerSecurityPolicyCollection(GetServerSecurityPolicyCollection());
            if (security_policies.Count != server_configuration.SecurityPolicies.Count)
            {
                RequireServerRestart = true;
            }
            server_configuration.SecurityPolicies = security_policies;

            var policies = new UserTokenPolicyCollection(GetUserTokenPolicies());
            if (server_configuration.UserTokenPolicies.Count != policies.Count)
            {
                RequireServerRestart = true;
            }
            server_configuration.UserTokenPolicies = policies;

            return server_configuration;
        }
        #endregion

        #region Control Event Handlers:
        /// <summary>
        /// Decides by extension alone, matched exactly and case-sensitively, so "cert.CER" or a
        /// file without an extension returns false; the contents are not inspected here.
        /// </summary>
        private bool IsCertificate(string filename)
        {
            switch (Path.GetExtension(filename))
            {
                case ".pem": { return true; } // unencrypted PEM.
                case ".crt": { return true; } // unencrypted PEM or DER X.509 certificate
                case ".der": { return true; } // unencrypted PEM or DER X.509 certificate
                case ".cer": { return true; } // unencrypted PEM or DER X.509 certificate
                case ".key": { return true; } // private key in PKCS #8 format.    
                case ".p7b": { return true; }
                case ".p7c": { return true; }
                case ".pfx": { return true; }
                case ".p12": { return true; }
                default: { return false; }
            }
        }

        /// <summary>
        /// Walks path and all its subfolders, adding a row for each file with a certificate
        /// extension. A file that fails to load is logged and skipped so the rest still load. A
        /// missing or unreadable folder ends the walk silently.
        /// </summary>
        private void LoadCertificates(string path, bool trusted)
        {
            try
            {
                string[] files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);

                for (int i = 0; i < files.Length; i++)
                {
                    try
                    {
                        if (IsCertificate(files[i]))
                        {
                            AddCertificateItem(files[i], trusted);
                        }
                    }
                    catch (System.Exception e)
                    {
                        LogTrace.WriteError(e.Message);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Builds one row with Subject as its text, Status as sub-item 1 and the full path as
        /// sub-item 2, the indexes the other handlers read. The Tag pairs the parsed certificate
        /// with its bare file name, which btn_trust_Click looks for in the target store.
        /// </summary>
        private void AddCertificateItem(string path, bool trusted)
        {
            // Throws when the file cannot be parsed, for example a private key file;
            // LoadCertificates catches and logs it.
            X509Certificate2 certificate = new X509Certificate2(path);

            ListViewItem item = new ListViewItem(certificate.Subject)
            {
                Tag = new KeyValuePair<X509Certificate2, string>(certificate, Path.GetFileName(path))
            };

            item.SubItems.Add((trusted)?"Trusted":"Rejected");
            item.SubItems.Add(path);

            lv_certificate.Items.Add(item);
        }

        /// <summary>
        /// Re-enables the certificate buttons and labels btn_trust with the opposite of the
        /// selected row's status: a "Trusted" row gets "&amp;Reject" and any other row
        /// "&amp;Trust". btn_trust_Click picks its branch from this label, so the two must stay in
        /// step.
        /// </summary>
        private void SetTrustButtonText()
        {
            if (lv_certificate.SelectedItems.Count > 0)
            {
                EnableButtons(true);
                this.btn_trust.Text = (lv_certificate.SelectedItems[0].SubItems[1].Text == "Trusted")?"&Reject":"&Trust";
            }
        }

        /// <summary>
        /// Trust, remove, import and view are switched together, so import is disabled as well
        /// whenever nothing is selected.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            try
            {
                this.btn_trust.Enabled = enable;
                this.btn_remove.Enabled = enable;
                this.btn_import.Enabled = enable;
                this.btn_view.Enabled = enable;
            }
            catch (System.Exception)
            {                
            }
        }

        /// <summary>
        /// Order matters here. The tab is restored before its handler is attached, so the restore
        /// does not rewrite PreviouslySelectedIndex. Grid columns must exist before index 0 is
        /// selected, because that selection raises SelectedIndexChanged, which adds the rows. Any
        /// exception skips the remaining steps and is only logged.
        /// </summary>
        private void CertificateManager_Load(object sender, System.EventArgs e)
        {
            try
            {
                CenterToParent();

                tabControl1.SelectedIndex = PreviouslySelectedIndex;
                tabControl1.SelectedIndexChanged += TabControl1_SelectedIndexChanged;

                lv_certificate.Columns.Clear();

                // create default columns.
                lv_certificate.Columns.Add(new ColumnHeader() { Text = "Name" });
                lv_certificate.Columns.Add(new ColumnHeader() { Text = "Status" });
                lv_certificate.Columns.Add(new ColumnHeader() { Text = "Path" });

                LoadCertificateListView();

                for (int ii = 0; ii < lv_certificate.Columns.Count; ii++)
                {
                    // A width of -1 sizes each column to its longest item, so this has to follow
                    // LoadCertificateListView.
                    lv_certificate.Columns[ii].Width = -1;
                }

                if (lv_certificate.Items.Count > 0)
                {
                    lv_certificate.Items[0].Selected = true;
                }

                LoadDataGridViewColumns();
                LoadRootResourceACL();

                LoadServerEndPoints();

                // Stays disabled until a list selection that has an entry enables it.
                btn_endpoint.Enabled = false;

                LoadUserListBox();
                if (lb_user_groups.Items.Count > 0)
                {
                    lb_user_groups.SelectedIndex = 0;
                }
                else
                {
                    // With no entries the grid is disabled and greyed.
                    EnableDataGridViewColor(false);
                }

                // The application certificate is read from the server's configuration file only at
                // this point, so rb_default_deny_CheckedChanged has nothing to add before Load
                // reaches it.
                var serverConfiguration = UAServerManager.Server.LoadConfigurationFile();

                ExpertCertificate = serverConfiguration.SecurityConfiguration.ApplicationCertificate.Certificate;

                // The designer leaves rb_reject_new checked and the prompt box disabled; this
                // brings the box in line with the radio buttons.
                CheckCertificateAccepterBox();
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(ex.Message);
            }
        }

		/// <summary>
		/// Keeps the tab index for the next dialog instance.
		/// </summary>
		private void TabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
			//save selected index:
			var sender_control = sender as TabControl;
			if (sender_control != null)
			{
				PreviouslySelectedIndex = sender_control.SelectedIndex;
			}
		}

		/// <summary>
		/// Fills the list once, then watches the folder holding the trusted store so later file
		/// changes reload it. Errors are swallowed, which leaves the list without live updates.
		/// </summary>
		private void LoadCertificateListView()
        {
            try
            {
                RefreshCertificateListView();
                // start watching file changes.

                string service_path = Path.GetDirectoryName(TrustedCertificates.StorePath);
                if (Directory.Exists(service_path))
                {
                    // Watches the parent of the trusted store, including subdirectories. The
                    // rejected store is covered only if it lies under the same parent. Only
                    // Changed events trigger a refresh; a read is no change, as the refresh reads
                    // every certificate.
                    ServiceDirectoryWatcher = new FileSystemWatcher(service_path);
                    ServiceDirectoryWatcher.NotifyFilter = NotifyFilters.CreationTime
                                         | NotifyFilters.LastWrite
                                         | NotifyFilters.FileName
                                         | NotifyFilters.DirectoryName
                                         | NotifyFilters.FileName
                                         | NotifyFilters.Attributes
                                         | NotifyFilters.Size
                                         | NotifyFilters.LastWrite
                                         | NotifyFilters.CreationTime
                                         | NotifyFilters.Security;

                    ServiceDirectoryWatcher.Changed += new FileSystemEventHandler(
                    CertificateFileWatcherChanged);
                    ServiceDirectoryWatcher.Filter = "*.*";
                    ServiceDirectoryWatcher.EnableRaisingEvents = true;
                    ServiceDirectoryWatcher.IncludeSubdirectories = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Watcher events arrive on a worker thread, so the method re-enters itself on the UI
        /// thread through Invoke before it touches the list. Each reload clears the list, which
        /// drops the selection, and lists rejected certificates before trusted ones.
        /// </summary>
        private void RefreshCertificateListView()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(RefreshCertificateListView));
            }
            else
            {
                lv_certificate.Items.Clear();
                LoadCertificates(RejectedCertificates.StorePath, false);
                LoadCertificates(TrustedCertificates.StorePath, true);
            }
        }

        /// <summary>
        /// Every Changed event triggers a full reload, so one file operation that raises several
        /// events reloads several times.
        /// </summary>
        private void CertificateFileWatcherChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                RefreshCertificateListView();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces toolTip1 with a new balloon and shows it for duration milliseconds, 18 px left
        /// of the control's right edge and 36 px above its top; for a 200 px wide button it appears
        /// at (182, -36).
        /// </summary>
        private void ShowBaloonTip(Control control, string text, int duration = 1000)
        {
            toolTip1 = new ToolTip()
            {
                ShowAlways = true,
                IsBalloon = true
            };
            toolTip1.Show(text, control, new Point(control.Width - 18, -36), duration);
        }

        /// <summary>
        /// Docked to fill the Endpoints tab; the policy getters read their values from this
        /// instance.
        /// </summary>
        private void LoadServerEndPoints()
        {
            endpoint_control = new UAServerEndpointControl(ServerConfiguration)
            {
                Dock = DockStyle.Fill
            };
            tab_endpoints.Controls.Add(endpoint_control);
        }

        private void LoadRootResourceACL()
        {
        }

        /// <summary>
        /// Adds a text column for the operation name, then two checkbox columns for Allow and Deny,
        /// at the indexes held in AllowColumnIndex and DenyColumnIndex.
        /// </summary>
        private void LoadDataGridViewColumns()
        {
            dgv_access.RowsDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgv_access.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            var header_column = new DataGridViewTextBoxColumn() { HeaderText = "Operation" };
            header_column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgv_access.Columns.Add(header_column);

            //Allow Column
            var allow_column = new DataGridViewCheckBoxColumn() { HeaderText = "Allow" };
            allow_column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgv_access.Columns.Add(allow_column);

            var deny_column = new DataGridViewCheckBoxColumn() { HeaderText = "Deny" };
            deny_column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgv_access.Columns.Add(deny_column);
        }

        /// <summary>
        /// Shows an entry's bits as Allow and Deny ticks, creating the four rows the first time.
        /// The Connect row comes from ConnectOperations when the SID is held there, otherwise from
        /// the entry; Browse, Read and Write always come from the entry.
        /// </summary>
        private void ShowOperation(AccessControlEntry entry)
        {
            var operation = entry.Operation;

            if (dgv_access.Rows.Count == 0)
            {
                AddRows();
            }

            if (ConnectOperations.TryGetValue(entry.SID, out int parent_operations))
            {
                dgv_access.Rows[ConnectRowIndex].SetValues("Connect", UserAccessControlManager.AccessTypeValues.AllowedConnecting(parent_operations), UserAccessControlManager.AccessTypeValues.DeniedConnecting(parent_operations));
            }
            else
            {
                dgv_access.Rows[ConnectRowIndex].SetValues("Connect", UserAccessControlManager.AccessTypeValues.AllowedConnecting(operation), UserAccessControlManager.AccessTypeValues.DeniedConnecting(operation));
            }

            dgv_access.Rows[BrowseRowIndex].SetValues("Browse", UserAccessControlManager.AccessTypeValues.AllowedBrowsing(operation), UserAccessControlManager.AccessTypeValues.DeniedBrowsing(operation));
            dgv_access.Rows[ReadRowIndex].SetValues("Read", UserAccessControlManager.AccessTypeValues.AllowedReading(operation), UserAccessControlManager.AccessTypeValues.DeniedReading(operation));
            dgv_access.Rows[WriteRowIndex].SetValues("Write", UserAccessControlManager.AccessTypeValues.AllowedWriting(operation), UserAccessControlManager.AccessTypeValues.DeniedWriting(operation));
        }

        /// <summary>
        /// All ticks start unchecked.
        /// </summary>
        private void AddRows()
        {
            dgv_access.Rows.Add("Connect", false, false);
            dgv_access.Rows.Add("Browse", false, false);
            dgv_access.Rows.Add("Read", false, false);
            dgv_access.Rows.Add("Write", false, false);
        }

        /// <summary>
        /// Merges by SID, so a later entry with the same SID replaces an earlier one; a null list
        /// is ignored. Loaded entries do not go into new_acls.
        /// </summary>
        public void AddAccessControlEntries(List<AccessControlEntry> entries)
        {
            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    AccessControlEntries[entry.SID] = entry;
                }
            }
        }

        /// <summary>
        /// The same merge-by-SID rule, applied to the root list.
        /// </summary>
        public void AddRootAccessControlEntries(List<AccessControlEntry> entries)
        {
            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    RootAccessControlList[entry.SID] = entry;
                }
            }
        }

        /// <summary>
        /// Removes the selected item from the list and its SID from AccessControlEntries and
        /// new_acls, then selects whatever moved into its place. With three items, removing index 1
        /// selects the new index 1. Removing index 2 leaves only two items, so the selection
        /// becomes -1 and the grid greys out. The restart flag is set for any removal.
        /// </summary>
        private void RemoveSelectedEntry()
        {
            try
            {
                if (lb_user_groups.SelectedItem is ListBoxDisplayObject displayObject)
                {
                    if (AccessControlEntries.ContainsKey(displayObject.SID))
                    {
                        AccessControlEntries.Remove(displayObject.SID);
                        if (new_acls.ContainsKey(displayObject.SID))
                        {
                            new_acls.Remove(displayObject.SID);
                        }
                    }

                    //select the next item on the list box:
                    int index = lb_user_groups.SelectedIndex;
                    lb_user_groups.Items.Remove(displayObject);
                    if (lb_user_groups.Items.Count > index)
                    {
                        lb_user_groups.SelectedIndex = index;
                    }
                    else
                    {
                        lb_user_groups.SelectedIndex = -1;
                    }
                    RequireServerRestart = true;
                }

            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        private void OnlyEnableConnectGridView(bool enable)
        {
            foreach (DataGridViewRow row in dgv_access.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    if (cell.RowIndex == ConnectRowIndex)
                    {
                        cell.Style.BackColor = enable ? Color.White : Color.Gray;
                        if (!enable)
                        {
                            cell.Selected = false;
                        }
                    }
                    else
                    {
                        cell.Style.BackColor = Color.Gray;
                        cell.Selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Enables or disables the grid and paints every cell white or grey. It returns early when
        /// the grid is already in the requested state, so colours are repainted only on a real
        /// change.
        /// </summary>
        private void EnableDataGridViewColor(bool enable)
        {
            try
            {
                if (dgv_access.Enabled == enable)
                {
                    return; // nothing to do.
                }
                dgv_access.Enabled = enable;
                foreach (DataGridViewRow row in dgv_access.Rows)
                {
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        cell.Style.BackColor = enable ? Color.White : Color.Gray;
                        if (!enable)
                        {
                            cell.Selected = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rewrites only the two Connect bits of operation from one row's ticks and keeps every
        /// other bit. Allow wins: with both cells ticked only ConnectAllowed is set, and with
        /// neither ticked both Connect bits end up cleared. A cell value that is not a bool counts
        /// as unticked.
        /// </summary>
        public int CalculateOperation(DataGridViewRow row, int operation)
        {
		    // The byte value is promoted to int before ~, so the mask keeps every bit above the
		    // low byte as well.
		    operation &= ~(byte)(UserAccessControlManager.AccessType.ConnectDenied | UserAccessControlManager.AccessType.ConnectAllowed);

            var result = false;
            var value = row.Cells[AllowColumnIndex].Value;
            if ((value is bool) && (bool)value)
            {
		        operation |= (byte)(UserAccessControlManager.AccessType.ConnectAllowed);
                result = true;
            }

	        value = row.Cells[DenyColumnIndex].Value;
	        if (!result && (value is bool) && (bool)value)
	        {
		        operation |= (byte)(UserAccessControlManager.AccessType.ConnectDenied);
	        }

            return operation;

        }

        /// <summary>
        /// Builds a fresh value from all four rows starting at 0, so bits the entry held outside
        /// these eight flags are not carried over. In each row a ticked Allow sets the allowed flag
        /// and suppresses Deny. Example: Connect with Allow and Deny both ticked, Read with Deny
        /// ticked, and empty Write and Browse rows give ConnectAllowed | ReadDenied.
        /// </summary>
        public int CalculateOperation()
        {
            //Reset operation to 0
            int _operation = 0;

            bool allow = false;
            // check all connect security
            var value = dgv_access.Rows[ConnectRowIndex].Cells[AllowColumnIndex].Value;
            if ((value is bool) && (bool)value)
            {
                _operation |= (byte)(UserAccessControlManager.AccessType.ConnectAllowed);
                allow = true;
            }

            value = dgv_access.Rows[ConnectRowIndex].Cells[DenyColumnIndex].Value;
            if (!allow && (value is bool) && (bool)value)
            {
                _operation |= (byte)(UserAccessControlManager.AccessType.ConnectDenied);
            }

            allow = false;
            value = dgv_access.Rows[ReadRowIndex].Cells[AllowColumnIndex].Value;
            if ((value is bool) && (bool)value)
            {
		        _operation |= (byte)(UserAccessControlManager.AccessType.ReadAllowed);
                allow = true;
            }

	        value = dgv_access.Rows[ReadRowIndex].Cells[DenyColumnIndex].Value;
	        if (!allow && (value is bool) && (bool)value)
	        {
                _operation |= (byte)(UserAccessControlManager.AccessType.ReadDenied);
            }

            allow = false;
            value = dgv_access.Rows[WriteRowIndex].Cells[AllowColumnIndex].Value;
            if ((value is bool) && (bool)value)
            {
                _operation |= (byte)(UserAccessControlManager.AccessType.WriteAllowed);
                allow = true;
            }

            value = dgv_access.Rows[WriteRowIndex].Cells[DenyColumnIndex].Value;
            if (!allow && (value is bool) && (bool)value)
            {
                _operation |= (byte)(UserAccessControlManager.AccessType.WriteDenied);
            }

            allow = false;
            value = dgv_access.Rows[BrowseRowIndex].Cells[AllowColumnIndex].Value;
            if ((value is bool) && (bool)value)
            {
                _operation |= (byte)(UserAccessControlManager.AccessType.BrowseAllowed);
                allow = true;
            }

            value = dgv_access.Rows[BrowseRowIndex].Cells[DenyColumnIndex].Value;
            if (!allow && (value is bool) && (bool)value)
            {
                _operation |= (byte)(UserAccessControlManager.AccessType.BrowseDenied);
            }

            return _operation;

        }

        /// <summary>
        /// Writes to the console only, unlike the LogTrace calls elsewhere.
        /// </summary>
        private void WriteLog(Exception error)
        {
            Console.WriteLine(error.Message);
        }

        /// <summary>
        /// Adds one list item per loaded entry. An OPC user entry without a username gets one from
        /// the account file at Program.ExpertUserAccountPath, written onto the entry object itself;
        /// an SID missing from that file leaves it null. An exception stops the fill partway and is
        /// swallowed.
        /// </summary>
        private void LoadUserListBox()
        {

            try
            {
                lb_user_groups.DisplayMember = "DisplayName";

                var account_manager = UserAccountManager.Parse(Program.ExpertUserAccountPath);

                foreach (AccessControlEntry entry in AccessControlEntries.Values)
                {
                    if (entry.SecurityType == UserAccessControlManager.SecurityType.OPCUserAccount &&
                        string.IsNullOrEmpty(entry.Username))
                    {
                        if (account_manager != null)
                        {
                            entry.Username = account_manager.GetAccount(entry.SID)?.Username;
                        }
                    }

                    lb_user_groups.Items.Add(new ListBoxDisplayObject(entry));
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Moves the selected certificate between stores, choosing the direction from btn_trust's
        /// label. Trusting deletes it from the rejected store by thumbprint and adds it to the
        /// trusted store if absent, and rejecting does the reverse. The row changes only if a file
        /// with the original file name now exists in the store's "certs" folder, such as
        /// &lt;store&gt;/certs/server.der; otherwise it waits for the watcher or a refresh.
        /// </summary>
        private void btn_trust_Click(object sender, EventArgs e)
        {
            try
            {
                if (lv_certificate.SelectedItems.Count > 0 && lv_certificate.SelectedItems[0].Tag is KeyValuePair<X509Certificate2, string>)
                {
                    KeyValuePair<X509Certificate2, string> certificate = (KeyValuePair<X509Certificate2, string>)lv_certificate.SelectedItems[0].Tag;

                    X509Certificate2 cert = certificate.Key;
                    string certFileName = certificate.Value;

                    // "&Trust" contains "Trust" and "&Reject" does not.
                    if (btn_trust.Text.Contains("Trust"))
                    {
                        //Make sure certificate is not in rejected list
                        var deny = RejectedCertificates.OpenStore();
                        var trust = TrustedCertificates.OpenStore();

                        //Delete cert.
                        deny.Delete(cert.Thumbprint);
                        deny.Close();

                        //If cert. does not exists then add it:
                        if (trust.FindByThumbprint(cert.Thumbprint)?.Result?.Count == 0)
                        {
                            //add cert:
                            trust.Add(cert);
                        }

                        //verify if the certificate was added to trust list
                        if (trust.FindByThumbprint(cert.Thumbprint)?.Result?.Count > 0)
                        {
                            trust.Close();

                            // A store given by location instead of path uses StoreLocation as its
                            // base folder.
                            string storePath = (string.IsNullOrEmpty(TrustedCertificates.StorePath)) ? TrustedCertificates.StoreLocation : TrustedCertificates.StorePath;
                            storePath = Path.Combine(storePath, "certs");
                            string trustedPath = Path.Combine(storePath, certFileName);
                            if (File.Exists(trustedPath))
                            {
                                lv_certificate.SelectedItems[0].SubItems[2].Text = trustedPath;
                                lv_certificate.SelectedItems[0].SubItems[1].Text = (btn_trust.Text.Contains("Trust")) ? "Trusted" : "Rejected";
                            }
                        }
                        else
                        {
                            //something went wrong adding the certificate to the trust list
                            trust.Close();
                        }
                    }
                    else
                    {
                        //Delete cert from trusted list:
                        var trust = TrustedCertificates.OpenStore();
                        trust.Delete(cert.Thumbprint);
                        trust.Close();

                        //add to the denied list:
                        var deny = RejectedCertificates.OpenStore();
                        deny.Add(cert);
                        if (deny.FindByThumbprint(cert.Thumbprint).Result.Count > 0)
                        {
                            deny.Close();

                            string storePath = (string.IsNullOrEmpty(RejectedCertificates.StorePath)) ? RejectedCertificates.StoreLocation : RejectedCertificates.StorePath;
                            storePath = Path.Combine(storePath, "certs");
                            string trustedPath = Path.Combine(storePath, certFileName);
                            if (File.Exists(trustedPath))
                            {
                                lv_certificate.SelectedItems[0].SubItems[2].Text = trustedPath;
                                lv_certificate.SelectedItems[0].SubItems[1].Text = (btn_trust.Text.Contains("Trust")) ? "Trusted" : "Rejected";
                            }
                        }
                        else
                        {
                            deny.Close();
                        }
                    }

                    // Relabels the button from the row's status as it now stands, so a row that
                    // was not updated keeps its previous label.
                    SetTrustButtonText(); // toggle text
                }
            }
            catch (Exception error)
            {
                LogTrace.WriteError(error.Message);
            }
        }

        /// <summary>
        /// Deletes the selected certificate, by thumbprint, from the store named in its Status
        /// column. Store errors are swallowed, and the row is removed only when its recorded file
        /// is gone afterwards, so a failed delete leaves it listed.
        /// </summary>
        private void btn_remove_Click(object sender, EventArgs e)
        {
            if (lv_certificate.SelectedItems.Count > 0 && lv_certificate.SelectedItems[0].Tag is KeyValuePair<X509Certificate2, string>)
            {
                KeyValuePair<X509Certificate2, string> certificate = (KeyValuePair<X509Certificate2, string>)lv_certificate.SelectedItems[0].Tag;
                string certificatePath = lv_certificate.SelectedItems[0].SubItems[2].Text;

                try
                {
                    //Attempt to delete the cert from the correct store directory
                    if (lv_certificate.SelectedItems[0].SubItems[1].Text == "Trusted")
                    {
                        ICertificateStore trust = TrustedCertificates.OpenStore();
                        X509Certificate2Collection cert_collection = trust.FindByThumbprint(certificate.Key.Thumbprint).Result;
                        foreach (var cert in cert_collection)
                        {
                            if (cert.Thumbprint == certificate.Key.Thumbprint)
                            {
                                trust.Delete(certificate.Key.Thumbprint);
                            }
                        }
                        trust.Close();
                    }
                    else
                    {
                        ICertificateStore deny =
                        RejectedCertificates.OpenStore();
                        X509Certificate2Collection cert_collection = deny.FindByThumbprint(certificate.Key.Thumbprint).Result;
                        foreach (var cert in cert_collection)
                        {
                            if (cert.Thumbprint == certificate.Key.Thumbprint)
                            {
                                deny.Delete(certificate.Key.Thumbprint);
                            }
                        }
                        deny.Close();
                    }
                }
                catch (System.Exception)
                {

                }

                if (!File.Exists(certificatePath))
                {
                    lv_certificate.Items.Remove(lv_certificate.SelectedItems[0]);
                }
            }
        }

        /// <summary>
        /// The chosen certificate is added to the trusted store and listed as trusted.
        /// </summary>
        private void btn_import_Click(object sender, EventArgs e)
        {
            try
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.InitialDirectory = Path.Combine(ServiceDirectory, "CertificateStores");

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        // Files with other extensions are ignored without a message.
                        if (IsCertificate(dialog.FileName))
                        {
                            ICertificateStore trust = TrustedCertificates.OpenStore();
                            // Wait blocks until the store add completes, so the row is added only
                            // after a successful add; it shows the chosen source path, not the
                            // copy in the store.
                            trust.Add(new X509Certificate2(dialog.FileName)).Wait();
                            trust.Close();
                            AddCertificateItem(dialog.FileName, true);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void btn_export_Click(object sender, EventArgs e)
        {
            OpenCertificate(lv_certificate.SelectedItems[0].SubItems[2].Text);
        }

        /// <summary>
        /// Grid edits and removals have already changed AccessControlEntries, and certificate moves
        /// the stores; Cancel only sets DialogResult.
        /// </summary>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Flags a restart when a new entry departs from the default: under allow by default any
        /// Denied bit counts, under reject by default any Allowed bit. A new entry holding only
        /// ReadDenied under allow by default flags it, and one holding only ReadAllowed does not.
        /// The scan stops at the first hit, and policy count changes flag it as in
        /// GetServerConfiguration.
        /// </summary>
        private void btn_ok_Click(object sender, EventArgs e)
        {
            if (new_acls.Any())
            {
                // determine if there are significant changes:
                foreach (var entry in new_acls)
                {
                    if (AllowByDefault)
                    {
                        if ((entry.Value.Operation & (byte)(UserAccessControlManager.AccessType.ConnectDenied | UserAccessControlManager.AccessType.ReadDenied | UserAccessControlManager.AccessType.WriteDenied | UserAccessControlManager.AccessType.BrowseDenied)) > 0)
                        {
                            RequireServerRestart = true;
                            break;
                        }
                    }
                    else
                    {
                        if ((entry.Value.Operation & (byte)(UserAccessControlManager.AccessType.ConnectAllowed | UserAccessControlManager.AccessType.ReadAllowed | UserAccessControlManager.AccessType.WriteAllowed | UserAccessControlManager.AccessType.BrowseAllowed)) > 0)
                        {
                            RequireServerRestart = true;
                            break;
                        }
                    }
                }
            }

            var other = new ServerSecurityPolicyCollection(GetServerSecurityPolicyCollection());
            if (other.Count != ServerConfiguration.SecurityPolicies.Count)
            {
                RequireServerRestart = true;
            }

            var compare = new UserTokenPolicyCollection(GetUserTokenPolicies());
            if (ServerConfiguration.UserTokenPolicies.Count != compare.Count)
            {
                RequireServerRestart = true;
            }

            // finalize the changes in the parent control
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// An empty selection disables the four certificate buttons; otherwise SetTrustButtonText
        /// re-enables them.
        /// </summary>
        private void lv_certificate_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lv_certificate.SelectedItems.Count == 0)
            {
                EnableButtons(false);
            }
            else
            {
                SetTrustButtonText();
            }
        }

        private void lv_certificate_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (lv_certificate.SelectedItems.Count > 0)
            {
                OpenCertificate(lv_certificate.SelectedItems[0].SubItems[2].Text);
            }
        }

        /// <summary>
        /// Opens the file through Process.Start, at most once per path at a time; the process
        /// raises Exited so the path can be opened again after it ends. Empty paths and start
        /// errors are ignored.
        /// </summary>
        private void OpenCertificate(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    if (!ProcessDictionary.ContainsKey(path))
                    { 
                        ProcessDictionary[path] = System.Diagnostics.Process.Start(path);
                        ProcessDictionary[path].EnableRaisingEvents = true;
                        ProcessDictionary[path].Exited += CertificateManagerDailog_Exited;
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Exited arrives off the UI thread; the pair is found by its process value and removed.
        /// </summary>
        private void CertificateManagerDailog_Exited(object sender, EventArgs e)
        {
            try
            {
                var proc = sender as Process;
                if (proc != null && ProcessDictionary.ContainsValue(proc))
                {
                    var key = ProcessDictionary.FirstOrDefault(i => i.Value == proc).Key;
                    ProcessDictionary.Remove(key);

                }
            }
            catch (Exception)
            {
            }
        }

        private void rb_reject_new_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void rb_trust_new_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void btn_add_user_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Creates a new entry from the display object's security type and SID and records it in
        /// both new_acls and AccessControlEntries, so callers must check the SID first or Add
        /// throws. For certificates the simple name, DNS name and subject are copied onto the
        /// entry.
        /// </summary>
        private void AddDisplayObjectToAccessControlEntries(ListBoxDisplayObject display_object)
        {
            var sid = display_object.SID;
            AccessControlEntry entry = new AccessControlEntry(display_object.SecurityType, sid);
            new_acls.Add(sid, entry);

            if (display_object.Certificate != null)
            {
                entry.X509SimpleName = display_object.Certificate.GetNameInfo(X509NameType.SimpleName, false);
                entry.X509HostName = display_object.Certificate.GetNameInfo(X509NameType.DnsName, false);
                entry.X509Subject = display_object.Certificate.Subject;
            }

            AccessControlEntries[sid] = entry;
        }

        /// <summary>
        /// Selecting the new item raises SelectedIndexChanged, which enables the grid and shows the
        /// new entry's bits.
        /// </summary>
        private void AddAccessControlEntryToListBox(ListBoxDisplayObject display_object)
        {
            lb_user_groups.Items.Add(display_object);
            lb_user_groups.SelectedIndex = lb_user_groups.Items.IndexOf(display_object);
        }

        /// <summary>
        /// Adds each account picked in the account dialog, skipping SIDs already present, then
        /// returns focus to the list; exceptions are swallowed.
        /// </summary>
        private void ShowExpertUserAccountDialog()
        {
            try
            {
                using (UserAccessControlExpertUserDialog user_account_dialog = new UserAccessControlExpertUserDialog(UserAccountManager))
                {
                    if (user_account_dialog.ShowDialog() == DialogResult.OK)
                    {
                        foreach (var account in user_account_dialog.GetSelectedUserAccounts())
                        {
                            ListBoxDisplayObject display_object = new ListBoxDisplayObject(account);

                            if (!AccessControlEntries.ContainsKey(display_object.SID))
                            {
                                AddDisplayObjectToAccessControlEntries(display_object);
                                AddAccessControlEntryToListBox(display_object);
                            }
                        }
                        lb_user_groups.Focus();
                        lb_user_groups.Select();
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The same flow for certificates picked from the service directory, keyed by serial
        /// number.
        /// </summary>
        private void ShowCertificateDialog()
        {
            try
            {
                using (UserAccessControlCertificateDialog dlg = new UserAccessControlCertificateDialog(ServiceDirectory))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        foreach (X509Certificate2 certificate in dlg.GetCertificates())
                        {
                            ListBoxDisplayObject display_object = new ListBoxDisplayObject(certificate);

                            if (!AccessControlEntries.ContainsKey(display_object.SID))
                            {
                                AddDisplayObjectToAccessControlEntries(display_object);
                                AddAccessControlEntryToListBox(display_object);
                            }
                        }
                        lb_user_groups.Focus();
                        lb_user_groups.Select();
                    }
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Lets the user pick several directory objects of any type from any location, starting in
        /// the joined domain; each is keyed by the SID looked up from its name.
        /// </summary>
        private void ShowWindowsUserDialog()
        {
            try
            {
                using (DirectoryObjectPickerDialog directory_object_picker_dialog = new DirectoryObjectPickerDialog())
                {
                    directory_object_picker_dialog.AllowedObjectTypes = ObjectTypes.All;
                    directory_object_picker_dialog.DefaultObjectTypes = ObjectTypes.All;

                    directory_object_picker_dialog.AllowedLocations = Locations.All;
                    directory_object_picker_dialog.DefaultLocations = Locations.JoinedDomain;
                    directory_object_picker_dialog.MultiSelect = true;
                    directory_object_picker_dialog.ShowAdvancedView = true;

                    if (directory_object_picker_dialog.ShowDialog() == DialogResult.OK)
                    {
                        foreach (var directory_object in directory_object_picker_dialog.SelectedObjects)
                        {
                            ListBoxDisplayObject display_object = new ListBoxDisplayObject(directory_object);

                            if (!AccessControlEntries.ContainsKey(display_object.SID))
                            {
                                AddDisplayObjectToAccessControlEntries(display_object);
                                AddAccessControlEntryToListBox(display_object);
                            }
                        }
                        lb_user_groups.Focus();
                        lb_user_groups.Select();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The dialog gets the current access list and returns one combined entry, which is stored
        /// as returned, Operation included, unless its SID is already listed.
        /// </summary>
        private void ShowCombinationSecurityDialog()
        {
            try
            {
                using (AddCombinationSecurityDialog combination_dialog = new AddCombinationSecurityDialog(UserAccountManager, AccessControlEntries, ServiceDirectory))
                {
                    if (combination_dialog.ShowDialog() == DialogResult.OK)
                    {
                        var entry = combination_dialog.GetAccessControlEntry();
                        var display_object = new ListBoxDisplayObject(entry);

                        if (!AccessControlEntries.ContainsKey(display_object.SID))
                        {
                            new_acls.Add(display_object.SID, entry);
                            AccessControlEntries[display_object.SID] = entry;
                            AddAccessControlEntryToListBox(display_object);
                        }

                        lb_user_groups.Focus();
                        lb_user_groups.Select();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Keeps Allow and Deny exclusive within a row and writes the recalculated bits to the
        /// selected entry. Ticking Allow sets Deny to false, which raises this handler again with
        /// false, so that pass skips the toggle and recalculates once more. Changes in the text
        /// column at index 0 are ignored.
        /// </summary>
        private void dgv_access_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex > 0)     //cell values are true or false:
            {
                DataGridViewCheckBoxCell cell = (DataGridViewCheckBoxCell)dgv_access.Rows[e.RowIndex].Cells[e.ColumnIndex];
                // Convert.ToBoolean turns a null cell value into false.
                var val = Convert.ToBoolean(cell.Value);
                if (val)
                {
                    //toggle the column                
                    if (e.ColumnIndex == AllowColumnIndex)
                    {
                        DataGridViewCheckBoxCell _cell = (DataGridViewCheckBoxCell)dgv_access.Rows[e.RowIndex].Cells[DenyColumnIndex];
                        _cell.Value = !val;
                    }
                    else
                    { 
                        DataGridViewCheckBoxCell _cell = (DataGridViewCheckBoxCell)dgv_access.Rows[e.RowIndex].Cells[AllowColumnIndex];
                        _cell.Value = !val;
                    }
                }
                // Without a selected entry the ticks change only on screen and nothing is stored.
                var displayObject = lb_user_groups.SelectedItem as ListBoxDisplayObject;
                if (displayObject != null && AccessControlEntries.ContainsKey(displayObject.SID))
                {
                    // Recalculates from the whole grid, not only the edited row, and stores the
                    // result through a byte cast.
                    AccessControlEntries[displayObject.SID].Operation = (byte)CalculateOperation();
                    // Only SIDs already held in ConnectOperations are refreshed, and they receive
                    // the full operation value, not just the Connect bits.
                    if (e.RowIndex == ConnectRowIndex)
                    {
                        if (ConnectOperations.TryGetValue(displayObject.SID, out var value))
                        {
                            ConnectOperations[displayObject.SID] = (int)AccessControlEntries[displayObject.SID].Operation;
                        }
                    }
                }
            }
        }    
        #endregion

        /// <summary>
        /// The designer wires the certificate Remove button to this method, which forwards to
        /// btn_remove_Click.
        /// </summary>
        private void btn_remove_Click_1(object sender, EventArgs e)
        {
            btn_remove_Click(sender, e);
        }

        private void btn_import_Click_1(object sender, EventArgs e)
        {
            btn_import_Click(sender, e);
        }

        /// <summary>
        /// Passes nulls, which the double-click handler never reads; it opens the selected row's
        /// file.
        /// </summary>
        private void btn_view_Click(object sender, EventArgs e)
        {
            lv_certificate_MouseDoubleClick(null, null);
        }

        private void dgv_access_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// A checkbox edit otherwise commits only when the cell loses focus; ending the edit here
        /// makes CellValueChanged fire on the click itself.
        /// </summary>
        private void dgv_access_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dgv_access.IsCurrentCellDirty && dgv_access.CurrentCell.ColumnIndex > 0)
            {
                dgv_access.EndEdit();
            }
        }

        private void btn_remove_acl_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Wired to the Remove button under the user list.
        /// </summary>
        private void btn_remove_acl_Click_1(object sender, EventArgs e)
        {
            RemoveSelectedEntry();
        }

        /// <summary>
        /// Opens the endpoint chooser for the selected entry with the server's endpoints and its
        /// default endpoint description. On OK it copies the chosen security policies, message
        /// security modes and transport profiles onto the entry. A null UAServer passes null for
        /// both.
        /// </summary>
        private void btn_endpoint_Click(object sender, EventArgs e)
        {
            var displayObject = lb_user_groups.SelectedItem as ListBoxDisplayObject;
            if (displayObject != null && AccessControlEntries.ContainsKey(displayObject.SID))
            {
                var endpoints = UAServer?.GetEndpoints();
                var user_endpoint = UAServer?.DefaultEndpoint?.Description;

                using (UserAccessControlEndpointDialog endpoint_dailog = new UserAccessControlEndpointDialog(
                    endpoints,
                    user_endpoint,
                    AccessControlEntries[displayObject.SID]))
                {
                    endpoint_dailog.ServerConfiguration = ServerConfiguration;
                    if (endpoint_dailog.ShowDialog() == DialogResult.OK)
                    {
                        AccessControlEntries[displayObject.SID].SecurityPolicy =
                            endpoint_dailog.SecurityPolicies;
                        AccessControlEntries[displayObject.SID].MessageSecurityMode =
                            endpoint_dailog.MessageSecurityModes;
                        AccessControlEntries[displayObject.SID].TransportProfile =
                            endpoint_dailog.TrasnportProfiles;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for the kind of principal first and then opens the matching picker; any other type
        /// does nothing.
        /// </summary>
        private void btn_add_user_Click_1(object sender, EventArgs e)
        {
            using (AddAccessControlEntry add_ace = new AddAccessControlEntry())
            {
                if (add_ace.ShowDialog() == DialogResult.OK)
                {
                    switch (add_ace.SecurityType)
                    {
                        case UserAccessControlManager.SecurityType.Certificate:
                            ShowCertificateDialog();
                            break;
                        case UserAccessControlManager.SecurityType.WindowsUserAccount:
                            ShowWindowsUserDialog();
                            break;
                        case UserAccessControlManager.SecurityType.OPCUserAccount:
                            ShowExpertUserAccountDialog();
                            break;
                        case UserAccessControlManager.SecurityType.Combination:
                            ShowCombinationSecurityDialog();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A selected item whose SID has an entry enables the grid and the Endpoints and Remove
        /// buttons and shows its bits; an item with no entry changes nothing. With no selection the
        /// grid is greyed, but the two buttons keep their state.
        /// </summary>
        private void lb_user_groups_SelectedIndexChanged(object sender, EventArgs e)
        {
            var displayObject = lb_user_groups.SelectedItem as ListBoxDisplayObject;
            if (displayObject != null)
            {
                if (AccessControlEntries.ContainsKey(displayObject.SID))
                {
                    EnableDataGridViewColor(true);
                    ShowOperation(AccessControlEntries[displayObject.SID]);
                    btn_endpoint.Enabled = true;
                    btn_remove_acl.Enabled = true;
                }
            }
            else if (lb_user_groups.SelectedIndex < 0)
            {
                EnableDataGridViewColor(false);
            }
        }

        /// <summary>
        /// Acts only on switching to reject by default, and only once Load has set
        /// ExpertCertificate and Resource is set. The application certificate goes into
        /// RootAccessControlList under its serial number if missing, and for an EServer resource it
        /// is also added to this list as a new entry. Switching back to allow by default removes
        /// neither.
        /// </summary>
        private void rb_default_deny_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_default_deny.Checked)
            {
                if (ExpertCertificate != null && Resource != null)
                {
                    // Must add this certificate to root access control list.
                    if (!RootAccessControlList.ContainsKey(ExpertCertificate.SerialNumber))
                    {
                        RootAccessControlList[ExpertCertificate.SerialNumber] = new CertificateAccessControlEntry(ExpertCertificate);
                    }

                    if ((Resource is EServer))
                    {
                        // check for the eserver certificate.
                        var display_object = new ListBoxDisplayObject(ExpertCertificate);
                        if (!AccessControlEntries.ContainsKey(display_object.SID))
                        {
                            AddDisplayObjectToAccessControlEntries(display_object);
                            AddAccessControlEntryToListBox(display_object);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Delete key does the same as the Remove button.
        /// </summary>
        private void lb_user_groups_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                RemoveSelectedEntry();
            }
        }

        private void tabControl1_TabIndexChanged(object sender, EventArgs e)
        {

        }

        private void lv_certificate_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            lv_certificate_SelectedIndexChanged(sender, e);
        }

        private void lv_certificate_MouseDoubleClick_1(object sender, MouseEventArgs e)
        {
            lv_certificate_MouseDoubleClick(sender, e);
        }

        /// <summary>
        /// F5 reloads both stores into the list.
        /// </summary>
        private void lv_certificate_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                RefreshCertificateListView();
            }
        }

        private void btn_refresh_Click(object sender, EventArgs e)
        {
            RefreshCertificateListView();
        }

        /// <summary>
        /// Both radio handlers act only for the button that became checked, so a single switch
        /// shows one balloon, not two.
        /// </summary>
        private void rb_trust_new_CheckedChanged_1(object sender, EventArgs e)
        {
            var radio_button = sender as RadioButton;
            if (radio_button != null && radio_button.Checked)
            {
                ShowBaloonTip(radio_button, "Changes will be applied after clicking \"OK\"");
                CheckCertificateAccepterBox();

            }
        }

        private void rb_reject_new_CheckedChanged_1(object sender, EventArgs e)
        {
            var radio_button = sender as RadioButton;
            if (radio_button != null && radio_button.Checked)
            {
                ShowBaloonTip(radio_button, "Changes will be applied after clicking \"OK\"");
                CheckCertificateAccepterBox();

            }
        }

        /// <summary>
        /// Prompting applies only while new certificates are rejected, so the box is enabled just
        /// for that choice; its checked value is kept while disabled.
        /// </summary>
        private void CheckCertificateAccepterBox()
        {
            cb_prompt_certificate_accepter.Enabled = rb_reject_new.Checked;
        }

        #region Windows Form Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout, which also wires each control event to the handlers above. The tabs are
        /// added as Endpoints, Certificates, then Users and Groups, giving PreviouslySelectedIndex
        /// the values 0, 1 and 2.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuthenticationManagerDialog));
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_ok = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.rb_default_allow = new System.Windows.Forms.RadioButton();
            this.rb_default_deny = new System.Windows.Forms.RadioButton();
            this.tab_users_groups = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lb_user_groups = new System.Windows.Forms.ListBox();
            this.btn_endpoint = new System.Windows.Forms.Button();
            this.btn_remove_acl = new System.Windows.Forms.Button();
            this.btn_add_user = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.dgv_access = new System.Windows.Forms.DataGridView();
            this.tab_certificates = new System.Windows.Forms.TabPage();
            this.btn_refresh = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cb_prompt_certificate_accepter = new System.Windows.Forms.CheckBox();
            this.rb_reject_new = new System.Windows.Forms.RadioButton();
            this.rb_trust_new = new System.Windows.Forms.RadioButton();
            this.lv_certificate = new System.Windows.Forms.ListView();
            this.btn_view = new System.Windows.Forms.Button();
            this.btn_trust = new System.Windows.Forms.Button();
            this.btn_remove = new System.Windows.Forms.Button();
            this.btn_import = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tab_endpoints = new System.Windows.Forms.TabPage();
            this.tab_users_groups.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_access)).BeginInit();
            this.tab_certificates.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_cancel
            // 
            this.btn_cancel.Location = new System.Drawing.Point(585, 358);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_cancel.TabIndex = 2;
            this.btn_cancel.Text = "&Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // btn_ok
            // 
            this.btn_ok.Location = new System.Drawing.Point(504, 358);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(75, 23);
            this.btn_ok.TabIndex = 1;
            this.btn_ok.Text = "&OK";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // rb_default_allow
            // 
            this.rb_default_allow.AutoSize = true;
            this.rb_default_allow.Checked = true;
            this.rb_default_allow.Location = new System.Drawing.Point(10, 19);
            this.rb_default_allow.Name = "rb_default_allow";
            this.rb_default_allow.Size = new System.Drawing.Size(98, 17);
            this.rb_default_allow.TabIndex = 0;
            this.rb_default_allow.TabStop = true;
            this.rb_default_allow.Text = "&Trust by default";
            this.toolTip1.SetToolTip(this.rb_default_allow, "Trust by default and only reject by exception");
            this.rb_default_allow.UseVisualStyleBackColor = true;
            // 
            // rb_default_deny
            // 
            this.rb_default_deny.AutoSize = true;
            this.rb_default_deny.Location = new System.Drawing.Point(10, 42);
            this.rb_default_deny.Name = "rb_default_deny";
            this.rb_default_deny.Size = new System.Drawing.Size(105, 17);
            this.rb_default_deny.TabIndex = 1;
            this.rb_default_deny.Text = "&Reject by default";
            this.toolTip1.SetToolTip(this.rb_default_deny, "Reject by default and only allow by exception");
            this.rb_default_deny.UseVisualStyleBackColor = true;
            this.rb_default_deny.CheckedChanged += new System.EventHandler(this.rb_default_deny_CheckedChanged);
            // 
            // tab_users_groups
            // 
            this.tab_users_groups.Controls.Add(this.label1);
            this.tab_users_groups.Controls.Add(this.textBox1);
            this.tab_users_groups.Controls.Add(this.groupBox2);
            this.tab_users_groups.Controls.Add(this.groupBox3);
            this.tab_users_groups.Controls.Add(this.dgv_access);
            this.tab_users_groups.Location = new System.Drawing.Point(4, 22);
            this.tab_users_groups.Name = "tab_users_groups";
            this.tab_users_groups.Padding = new System.Windows.Forms.Padding(3);
            this.tab_users_groups.Size = new System.Drawing.Size(640, 314);
            this.tab_users_groups.TabIndex = 0;
            this.tab_users_groups.Text = "Users and Groups";
            this.tab_users_groups.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 280);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Filter:";
            // 
            // textBox1
            // 
            this.textBox1.Enabled = false;
            this.textBox1.Location = new System.Drawing.Point(44, 276);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(433, 20);
            this.textBox1.TabIndex = 3;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lb_user_groups);
            this.groupBox2.Controls.Add(this.btn_endpoint);
            this.groupBox2.Controls.Add(this.btn_remove_acl);
            this.groupBox2.Controls.Add(this.btn_add_user);
            this.groupBox2.Location = new System.Drawing.Point(4, 7);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(473, 146);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Group or user names:";
            // 
            // lb_user_groups
            // 
            this.lb_user_groups.AllowDrop = true;
            this.lb_user_groups.FormattingEnabled = true;
            this.lb_user_groups.Location = new System.Drawing.Point(7, 16);
            this.lb_user_groups.Name = "lb_user_groups";
            this.lb_user_groups.Size = new System.Drawing.Size(460, 95);
            this.lb_user_groups.TabIndex = 0;
            this.lb_user_groups.SelectedIndexChanged += new System.EventHandler(this.lb_user_groups_SelectedIndexChanged);
            this.lb_user_groups.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lb_user_groups_KeyDown);
            // 
            // btn_endpoint
            // 
            this.btn_endpoint.Location = new System.Drawing.Point(311, 117);
            this.btn_endpoint.Name = "btn_endpoint";
            this.btn_endpoint.Size = new System.Drawing.Size(75, 23);
            this.btn_endpoint.TabIndex = 2;
            this.btn_endpoint.Text = "&Endpoints";
            this.btn_endpoint.UseVisualStyleBackColor = true;
            this.btn_endpoint.Click += new System.EventHandler(this.btn_endpoint_Click);
            // 
            // btn_remove_acl
            // 
            this.btn_remove_acl.Enabled = false;
            this.btn_remove_acl.Location = new System.Drawing.Point(392, 117);
            this.btn_remove_acl.Name = "btn_remove_acl";
            this.btn_remove_acl.Size = new System.Drawing.Size(75, 23);
            this.btn_remove_acl.TabIndex = 3;
            this.btn_remove_acl.Text = "&Remove";
            this.btn_remove_acl.UseVisualStyleBackColor = true;
            this.btn_remove_acl.Click += new System.EventHandler(this.btn_remove_acl_Click_1);
            // 
            // btn_add_user
            // 
            this.btn_add_user.Location = new System.Drawing.Point(230, 117);
            this.btn_add_user.Name = "btn_add_user";
            this.btn_add_user.Size = new System.Drawing.Size(75, 23);
            this.btn_add_user.TabIndex = 1;
            this.btn_add_user.Text = "&Add";
            this.btn_add_user.UseVisualStyleBackColor = true;
            this.btn_add_user.Click += new System.EventHandler(this.btn_add_user_Click_1);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.rb_default_deny);
            this.groupBox3.Controls.Add(this.rb_default_allow);
            this.groupBox3.Location = new System.Drawing.Point(483, 7);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(151, 68);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Server Communication";
            // 
            // dgv_access
            // 
            this.dgv_access.AllowUserToAddRows = false;
            this.dgv_access.AllowUserToDeleteRows = false;
            this.dgv_access.AllowUserToResizeColumns = false;
            this.dgv_access.AllowUserToResizeRows = false;
            this.dgv_access.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgv_access.DefaultCellStyle = dataGridViewCellStyle1;
            this.dgv_access.Location = new System.Drawing.Point(6, 159);
            this.dgv_access.Name = "dgv_access";
            this.dgv_access.RowHeadersVisible = false;
            this.dgv_access.Size = new System.Drawing.Size(628, 111);
            this.dgv_access.TabIndex = 2;
            this.dgv_access.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_access_CellContentClick);
            this.dgv_access.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_access_CellValueChanged);
            this.dgv_access.CurrentCellDirtyStateChanged += new System.EventHandler(this.dgv_access_CurrentCellDirtyStateChanged);
            // 
            // tab_certificates
            // 
            this.tab_certificates.Controls.Add(this.btn_refresh);
            this.tab_certificates.Controls.Add(this.groupBox1);
            this.tab_certificates.Controls.Add(this.lv_certificate);
            this.tab_certificates.Controls.Add(this.btn_view);
            this.tab_certificates.Controls.Add(this.btn_trust);
            this.tab_certificates.Controls.Add(this.btn_remove);
            this.tab_certificates.Controls.Add(this.btn_import);
            this.tab_certificates.Location = new System.Drawing.Point(4, 22);
            this.tab_certificates.Name = "tab_certificates";
            this.tab_certificates.Padding = new System.Windows.Forms.Padding(3);
            this.tab_certificates.Size = new System.Drawing.Size(640, 314);
            this.tab_certificates.TabIndex = 1;
            this.tab_certificates.Text = "Certificates";
            this.tab_certificates.UseVisualStyleBackColor = true;
            // 
            // btn_refresh
            // 
            this.btn_refresh.Location = new System.Drawing.Point(559, 285);
            this.btn_refresh.Name = "btn_refresh";
            this.btn_refresh.Size = new System.Drawing.Size(75, 23);
            this.btn_refresh.TabIndex = 6;
            this.btn_refresh.Text = "Re&fresh";
            this.btn_refresh.UseVisualStyleBackColor = true;
            this.btn_refresh.Click += new System.EventHandler(this.btn_refresh_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cb_prompt_certificate_accepter);
            this.groupBox1.Controls.Add(this.rb_reject_new);
            this.groupBox1.Controls.Add(this.rb_trust_new);
            this.groupBox1.Location = new System.Drawing.Point(6, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(318, 95);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "&Default Certificate Handling";
            // 
            // cb_prompt_certificate_accepter
            // 
            this.cb_prompt_certificate_accepter.AutoSize = true;
            this.cb_prompt_certificate_accepter.Enabled = false;
            this.cb_prompt_certificate_accepter.Location = new System.Drawing.Point(32, 67);
            this.cb_prompt_certificate_accepter.Name = "cb_prompt_certificate_accepter";
            this.cb_prompt_certificate_accepter.Size = new System.Drawing.Size(184, 17);
            this.cb_prompt_certificate_accepter.TabIndex = 2;
            this.cb_prompt_certificate_accepter.Text = "&Prompt user to accept certificates";
            this.cb_prompt_certificate_accepter.UseVisualStyleBackColor = true;
            // 
            // rb_reject_new
            // 
            this.rb_reject_new.AutoSize = true;
            this.rb_reject_new.Checked = true;
            this.rb_reject_new.Location = new System.Drawing.Point(12, 43);
            this.rb_reject_new.Name = "rb_reject_new";
            this.rb_reject_new.Size = new System.Drawing.Size(193, 17);
            this.rb_reject_new.TabIndex = 1;
            this.rb_reject_new.TabStop = true;
            this.rb_reject_new.Text = "&Reject new certificates (credentials)";
            this.rb_reject_new.UseVisualStyleBackColor = true;
            this.rb_reject_new.CheckedChanged += new System.EventHandler(this.rb_reject_new_CheckedChanged_1);
            // 
            // rb_trust_new
            // 
            this.rb_trust_new.AutoSize = true;
            this.rb_trust_new.Location = new System.Drawing.Point(12, 20);
            this.rb_trust_new.Name = "rb_trust_new";
            this.rb_trust_new.Size = new System.Drawing.Size(186, 17);
            this.rb_trust_new.TabIndex = 0;
            this.rb_trust_new.Text = "&Trust new certificates (credentials)";
            this.rb_trust_new.UseVisualStyleBackColor = true;
            this.rb_trust_new.CheckedChanged += new System.EventHandler(this.rb_trust_new_CheckedChanged_1);
            // 
            // lv_certificate
            // 
            this.lv_certificate.FullRowSelect = true;
            this.lv_certificate.HideSelection = false;
            this.lv_certificate.Location = new System.Drawing.Point(6, 107);
            this.lv_certificate.Name = "lv_certificate";
            this.lv_certificate.Size = new System.Drawing.Size(628, 172);
            this.lv_certificate.TabIndex = 1;
            this.lv_certificate.UseCompatibleStateImageBehavior = false;
            this.lv_certificate.View = System.Windows.Forms.View.Details;
            this.lv_certificate.SelectedIndexChanged += new System.EventHandler(this.lv_certificate_SelectedIndexChanged_1);
            this.lv_certificate.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lv_certificate_KeyDown);
            this.lv_certificate.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lv_certificate_MouseDoubleClick_1);
            // 
            // btn_view
            // 
            this.btn_view.Location = new System.Drawing.Point(249, 285);
            this.btn_view.Name = "btn_view";
            this.btn_view.Size = new System.Drawing.Size(75, 23);
            this.btn_view.TabIndex = 5;
            this.btn_view.Text = "&View";
            this.btn_view.UseVisualStyleBackColor = true;
            this.btn_view.Click += new System.EventHandler(this.btn_view_Click);
            // 
            // btn_trust
            // 
            this.btn_trust.Location = new System.Drawing.Point(6, 285);
            this.btn_trust.Name = "btn_trust";
            this.btn_trust.Size = new System.Drawing.Size(75, 23);
            this.btn_trust.TabIndex = 2;
            this.btn_trust.Text = "&Trust";
            this.btn_trust.UseVisualStyleBackColor = true;
            this.btn_trust.Click += new System.EventHandler(this.btn_trust_Click);
            // 
            // btn_remove
            // 
            this.btn_remove.Location = new System.Drawing.Point(87, 285);
            this.btn_remove.Name = "btn_remove";
            this.btn_remove.Size = new System.Drawing.Size(75, 23);
            this.btn_remove.TabIndex = 3;
            this.btn_remove.Text = "Re&move";
            this.btn_remove.UseVisualStyleBackColor = true;
            this.btn_remove.Click += new System.EventHandler(this.btn_remove_Click_1);
            // 
            // btn_import
            // 
            this.btn_import.Location = new System.Drawing.Point(168, 285);
            this.btn_import.Name = "btn_import";
            this.btn_import.Size = new System.Drawing.Size(75, 23);
            this.btn_import.TabIndex = 4;
            this.btn_import.Text = "&Import";
            this.btn_import.UseVisualStyleBackColor = true;
            this.btn_import.Click += new System.EventHandler(this.btn_import_Click_1);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tab_endpoints);
            this.tabControl1.Controls.Add(this.tab_certificates);
            this.tabControl1.Controls.Add(this.tab_users_groups);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(648, 340);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.TabIndexChanged += new System.EventHandler(this.tabControl1_TabIndexChanged);
            // 
            // tab_endpoints
            // 
            this.tab_endpoints.Location = new System.Drawing.Point(4, 22);
            this.tab_endpoints.Name = "tab_endpoints";
            this.tab_endpoints.Padding = new System.Windows.Forms.Padding(3);
            this.tab_endpoints.Size = new System.Drawing.Size(640, 314);
            this.tab_endpoints.TabIndex = 2;
            this.tab_endpoints.Text = "Endpoints";
            this.tab_endpoints.UseVisualStyleBackColor = true;
            // 
            // AuthenticationManagerDialog
            // 
            this.AcceptButton = this.btn_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(672, 393);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.btn_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuthenticationManagerDialog";
            this.Text = "Access Control List Configuration";
            this.Load += new System.EventHandler(this.CertificateManager_Load);
            this.tab_users_groups.ResumeLayout(false);
            this.tab_users_groups.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_access)).EndInit();
            this.tab_certificates.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
