/*
 * Collects a named access-control combination built from at least two of three credential sources:
 * a certificate file from the service's certificate folder, a Windows account found through WMI,
 * and an account held by UserAccountManager. On load the three lists are filled, each source that
 * has items is ticked with its first entry selected, and in add mode the name, description and SID
 * boxes get defaults. The OK button checks the name, the SID's uniqueness and that two or more
 * sources are ticked before closing with DialogResult.OK. GetAccessControlEntry then builds the
 * entry from the same controls, so the checkbox states and list selections are the shared state
 * every method reads.
 */
using Access_Control_Manager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace OPCExpert.Modals
{
    public partial class AddCombinationSecurityDialog : Form
    {
        #region Data Members

        /// <summary>
        /// Reads and writes the checkbox directly, so assigning it in code also fires
        /// cb_certificate_enable_CheckedChanged and enables or disables the certificate list and
        /// its Add button.
        /// </summary>
        private bool CertificateEnabled { get => cb_certificate_enable.Checked; set => cb_certificate_enable.Checked = value; }

        private bool WindowsUserEnabled { get => cb_windows_user_enable.Checked; set => cb_windows_user_enable.Checked = value; }

        private bool ExpertUserEnabled { get => cb_opc_expert_user_enable.Checked; set => cb_opc_expert_user_enable.Checked = value; }

        public UserAccountManager UserAccountManager { get; set; }

        /// <summary>
        /// Existing entries keyed by SID; GetUniqueID and the OK check both test new SIDs against
        /// these keys.
        /// </summary>
        public Dictionary<string, AccessControlEntry> AccessControlEntries { get; set; } = new Dictionary<string, AccessControlEntry>();

        public string ServiceDirectory { get; set; }

        public bool EditMode { get; set; } = false;

        /// <summary>
        /// Replaced by a new ToolTip on each ShowTreeNodeToolTip call.
        /// </summary>
        private ToolTip TreeNodeToolTip = new ToolTip();

        #endregion Data Members

        #region Constructor

        /// <summary>
        /// InitializeComponent must run first because the checkbox-backed properties and every
        /// handler touch the designer controls.
        /// </summary>
        public AddCombinationSecurityDialog(UserAccountManager account_manager, Dictionary<string, AccessControlEntry> entries, string service_directory)
        {
            InitializeComponent();
            UserAccountManager = account_manager;
            AccessControlEntries = entries;
            // The stored value is the certificate folder, not the service root: a
            // service_directory of "X" gives "X\CertificateStores\UA Applications\certs", which
            // Load scans, the file dialog opens in and ImportCertificate copies into.
            ServiceDirectory = string.Format("{0}\\CertificateStores\\UA Applications\\certs", service_directory);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Returns null when fewer than two sources are ticked; otherwise each unticked source, or
        /// a ticked one with nothing selected, contributes null to its field.
        /// </summary>
        public AccessControlEntry GetAccessControlEntry()
        {
            var type = GetCombinationType();

            if (type != UserAccessControlManager.CombinationType.Invalid)
            {
                // The SID comes from the read-only SID box, which CreateDefaults fills with a GUID
                // in add mode.
                return new AccessControlEntry(UserAccessControlManager.SecurityType.Combination, tb_sid.Text)
                {
                    CombinationType = type,
                    CombinationName = tb_name.Text,
                    CombinationDescription = tb_description.Text,
                    Certificate = GetCertificateSerialNumber(),
                    WindowsUserAccount = GetWindowsUserAccount(),
                    ExpertUserID = GetExpertUserID()
                };
            }

            return null;
        }

        /// <summary>
        /// Uses only the first selected row, and only if its Tag holds an X509Certificate2; the
        /// serial number, not the file, identifies the certificate in the entry.
        /// </summary>
        private string GetCertificateSerialNumber()
        {
            if (CertificateEnabled && lv_certificates.SelectedItems.Count > 0 &&
                lv_certificates.SelectedItems[0].Tag is X509Certificate2 certificate)
            {
                return certificate.SerialNumber;
            }

            return null;
        }

        private string GetWindowsUserAccount()
        {
            // For Windows accounts the ListBoxItem SID is the WMI SID string.
            if (WindowsUserEnabled && lb_windows_user.SelectedItem is ListBoxItem item)
            {
                return item.SID;
            }

            return null;
        }

        private string GetExpertUserID()
        {
            // For expert users the ListBoxItem SID holds the account ID from UserAccountManager.
            if (ExpertUserEnabled && lb_expert_user.SelectedItem is ListBoxItem item)
            {
                return item.SID;
            }

            return null;
        }

        private string GetSID()
        {
            var type = GetCombinationType();

            if (type != UserAccessControlManager.CombinationType.Invalid)
            {
                return GetSID(type);
            }

            return string.Empty;
        }

        private string GetSID(UserAccessControlManager.CombinationType type)
        {
            string certificate_sid = null;
            if (CertificateEnabled && lv_certificates.SelectedItems.Count > 0 && lv_certificates.SelectedItems[0].Tag is X509Certificate2 certificate)
            {
                certificate_sid = certificate.SerialNumber;
            }

            string windows_user_sid = null;
            if (WindowsUserEnabled && lb_windows_user.SelectedItem is ListBoxItem wUser)
            {
                windows_user_sid = wUser.SID;
            }

            string experted_user_sid = null;
            if (ExpertUserEnabled && lb_expert_user.SelectedItem is ListBoxItem eUser)
            {
                experted_user_sid = eUser.SID;
            }

            return null;
        }

        /// <summary>
        /// Maps the three ticked states to a combination type. For example, certificate and expert
        /// user ticked but Windows user unticked reaches the inner else-if and gives
        /// CertificateOPCExpertUserAccount, while any single ticked source, or none, falls through
        /// to Invalid.
        /// </summary>
        private UserAccessControlManager.CombinationType GetCombinationType()
        {
            if (CertificateEnabled && WindowsUserEnabled && ExpertUserEnabled)
            {
                return UserAccessControlManager.CombinationType.All;
            }
            else
            {
                if (CertificateEnabled)
                {
                    if (WindowsUserEnabled)
                    {
                        return UserAccessControlManager.CombinationType.CertificateWindowsUserAccount;
                    }
                    else if (ExpertUserEnabled)
                    {
                        return UserAccessControlManager.CombinationType.CertificateOPCExpertUserAccount;
                    }
                }
                else if (WindowsUserEnabled && ExpertUserEnabled)
                {
                    return UserAccessControlManager.CombinationType.WindowsUserAccountOPCExpertUserAccount;
                }

                return UserAccessControlManager.CombinationType.Invalid;
            }
        }

        /// <summary>
        /// The file is copied into the certificate folder under its own file name, and the row is
        /// built from the copy, not the picked file.
        /// </summary>
        private void ImportCertificate(string path)
        {
            string id = Path.Combine(ServiceDirectory, Path.GetFileName(path));
            // File.Copy without overwrite throws when a file of that name already exists; the
            // exception reaches btn_add_certificate_Click, whose catch swallows it, so no row is
            // added.
            File.Copy(path, id);

            if (File.Exists(id))
            {
                lv_certificates.Items.Add(new UserAccessControlCertificateDialog.CertificateListViewItem(id));
                // Clears the old selection so the new last row is the only one selected and
                // GetCertificateSerialNumber picks it up.
                lv_certificates.SelectedItems.Clear();
                lv_certificates.Items[lv_certificates.Items.Count - 1].Selected = true;
            }
        }

        private void AddListViewHeaders()
        {
            //certificate list view
            lv_certificates.Columns.Add("Name");
            lv_certificates.Columns.Add("Computer");
            lv_certificates.Columns.Add("Serial #");

            //certificate list view
            for (int i = 0; i < lv_certificates.Columns.Count; i++)
            {
                // Splits the list width evenly with 2 pixels off each column; a 430-pixel list
                // with 3 columns gives 430 / 3 = 143, minus 2, so 141 per column.
                lv_certificates.Columns[i].Width = (lv_certificates.Width / lv_certificates.Columns.Count) - 2;
            }
        }

        /// <summary>
        /// Only used in add mode; the SID comes from GetUniqueID so it cannot clash with a key
        /// already in AccessControlEntries.
        /// </summary>
        private void CreateDefaults()
        {
            string name = "Combination name";
            string description = string.Empty;

            tb_name.Text = name;
            tb_description.Text = description;
            tb_sid.Text = GetUniqueID();
        }

        /// <summary>
        /// Draws GUIDs until one is not a key of AccessControlEntries, so the result is always
        /// unused at the time of the call.
        /// </summary>
        public string GetUniqueID()
        {
            // The likelyhood of a GUID conflict is extremely low, looping is just a 'just in case' check
            string id;
            do
            {
                id = Guid.NewGuid().ToString();
            }
            while (AccessControlEntries.ContainsKey(id));

            return id;
        }


        private void ShowTreeNodeToolTip(Control control, string text, int duration = 3000)
        {
            try
            {
                TreeNodeToolTip = new ToolTip();
                TreeNodeToolTip.ShowAlways = true;
                TreeNodeToolTip.IsBalloon = true;
                TreeNodeToolTip.UseFading = true;

                // Calculate the management information icon size + the height of the text by 'x' number of new lines
                int font_size = 16;
                int number_of_lines = text.Split('\n').Length;
                int height = 2 + font_size + (font_size * number_of_lines);

                // Then adjust the point to the adjusted size
                TreeNodeToolTip.Show(text, control, new Point(control.Bounds.X + control.Bounds.Width - 10, control.Bounds.Y - height), duration);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Acts only when exactly one list item is selected and its Tag is a UserAccount. The
        /// account object is changed in place and saved through UserAccountManager.Save, and only
        /// if the user confirms with a non-empty username and password.
        /// </summary>
        private void EditExpertUser()
        {
            try
            {
                //get selected Account item
                if (lb_expert_user.SelectedItems.Count == 1 &&
                    lb_expert_user.SelectedItems[0] is ListBoxItem item &&
                    item.Tag is UserAccount account)
                {
                    using (var dlg = new AddOPCExpertUserAccount(UserAccountManager))
                    {
                        dlg.EditMode = true;
                        dlg.EnableUsernameTextbox = true;
                        dlg.Username = account.Username;
                        dlg.Description = account.Description;
                        dlg.Password = account.Password;

                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            if (!string.IsNullOrEmpty(dlg.Username) && !string.IsNullOrEmpty(dlg.Password))
                            {
                                account.Username = dlg.Username;
                                account.Description = dlg.Description;
                                account.Password = dlg.Password;

                                UserAccountManager.Save();

                                var index = lb_expert_user.SelectedIndex;

                                // The list item is replaced rather than edited because the ListBox
                                // does not redraw a new DisplayName by itself; reselecting the
                                // same index keeps GetExpertUserID pointing at the edited account.
                                lb_expert_user.Items.RemoveAt(index);
                                lb_expert_user.Items.Insert(index, new ListBoxItem(account.Username, account.ID) { Tag = account });
                                lb_expert_user.SelectedIndex = index;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Methods

        #region Private Methods

        #endregion Private Methods

        #region Event Handlers

        
        /// <summary>
        /// Checks run in order and the first failure shows a balloon and leaves the dialog open.
        /// The SID check guards against a key already in AccessControlEntries, which can happen
        /// when EditMode skips CreateDefaults.
        /// </summary>
        private void btn_ok_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tb_name.Text))
            {
                ShowTreeNodeToolTip(tb_name, "Combination name cannot be empty");
                return;
            }

            if (AccessControlEntries.ContainsKey(tb_sid.Text))
            {
                ShowTreeNodeToolTip(tb_name, "User Access Control manager already contains the combination name");
                return;
            }

            var count = 0;

            //increment a count for every option that is checked
            if (CertificateEnabled)
            {
                ++count;
            }

            if (WindowsUserEnabled)
            {
                ++count;
            }

            if (ExpertUserEnabled)
            {
                ++count;
            }

            //if less than 2 user combinations are selected, warn the user that they have not enough combinations selected
            if (count < 2)
            {
                ShowTreeNodeToolTip(btn_ok, "Invalid input: Atleast two options must be selected to create a combination.");
                return;
            }

            //ready to save
            DialogResult = DialogResult.OK;
            Close();
        }

        //Checkbox Enable/Disable Controls functionality
        private void cb_certificate_enable_CheckedChanged(object sender, EventArgs e)
        {
            // The chained assignment sets both the list and the Add button from the one checkbox.
            lv_certificates.Enabled = btn_add_certificate.Enabled = cb_certificate_enable.Checked;
        }

        private void cb_windows_user_enable_CheckedChanged(object sender, EventArgs e)
        {
            lb_windows_user.Enabled = cb_windows_user_enable.Checked;
        }

        private void cb_opc_expert_user_enable_CheckedChanged(object sender, EventArgs e)
        {
            lb_expert_user.Enabled = btn_add_opc_expert_user.Enabled = cb_opc_expert_user_enable.Checked;
        }

        /// <summary>
        /// Any exception stops the rest of loading silently, leaving the later lists empty and, in
        /// add mode, the defaults unset.
        /// </summary>
        private void AddCombinationSecurityDialog_Load(object sender, EventArgs e)
        {
            try
            {
                Icon = Properties.Resources.OpcExpert;
                CenterToParent();

                lb_windows_user.DisplayMember = "DisplayName";
                lb_expert_user.DisplayMember = "DisplayName";

                // Headers must exist before certificate rows are added so the rows' sub-items line
                // up with the Name, Computer and Serial # columns.
                AddListViewHeaders();

                if (!string.IsNullOrEmpty(ServiceDirectory))
                {
                    foreach (var certificate in UserAccessControlCertificateDialog.GetCertificatesFromDirectory(new DirectoryInfo(ServiceDirectory)))
                    {
                        lv_certificates.Items.Add(new UserAccessControlCertificateDialog.CertificateListViewItem(certificate));
                    }
                }

                // Ticks a source only when its list has items; setting the property fires the
                // CheckedChanged handler, which enables the matching controls.
                CertificateEnabled = lv_certificates.Items.Count > 0;

                if (CertificateEnabled)
                {
                    lv_certificates.Items[0].Selected = true;
                }

                //add items from the list of windows users
                var Win_searcher = new ManagementObjectSearcher(new SelectQuery("Win32_UserAccount"));
                foreach (ManagementObject queryObj in Win_searcher.Get())
                {
                    // Tag keeps the WMI object, while GetWindowsUserAccount reads only the SID
                    // string.
                    lb_windows_user.Items.Add(new ListBoxItem(queryObj["Name"].ToString(), queryObj["SID"].ToString()) { Tag = queryObj });
                }

                WindowsUserEnabled = lb_windows_user.Items.Count > 0;

                if (WindowsUserEnabled)
                {
                    lb_windows_user.SelectedIndex = 0;
                }

                //add items from the list of opc expert users
                foreach (var user in UserAccountManager?.GetUserAccounts())
                {
                    lb_expert_user.Items.Add(new ListBoxItem(user.Username, user.ID) { Tag = user });
                }

                // Run after the expert list is filled, so the checkbox reflects whether any
                // account exists.
                ExpertUserEnabled = lb_expert_user.Items.Count > 0;

                if (ExpertUserEnabled)
                {
                    lb_expert_user.SelectedIndex = 0;
                }

                //is this add or edit mode?
                if (!EditMode)
                {
                    CreateDefaults();
                }
            }
            catch (Exception)
            {
            }
        }

        private void btn_add_opc_expert_user_Click(object sender, EventArgs e)
        {
            try
            {
                using (var dlg = new AddOPCExpertUserAccount(UserAccountManager))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        if (!string.IsNullOrEmpty(dlg.Username) && !string.IsNullOrEmpty(dlg.Password))
                        {
                            // The new account is created in UserAccountManager and saved there
                            // immediately, even if this dialog is later cancelled.
                            var account = UserAccountManager.AddAccount(dlg.Username, dlg.Password, dlg.Description);
                            lb_expert_user.Items.Add(new ListBoxItem(account.Username, account.ID) { Tag = account });

                            UserAccountManager?.Save();

                            // Selecting the new last entry makes it the one GetExpertUserID
                            // returns.
                            lb_expert_user.SelectedIndex = lb_expert_user.Items.Count - 1;         //Select the last entry in the list
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void btn_add_certificate_Click(object sender, EventArgs e)
        {
            try
            {
                using (var dlg = new OpenFileDialog())
                {
                    dlg.InitialDirectory = ServiceDirectory;
                    dlg.Filter = "CERT|*.cert |CRT|*.crt|DER|*.der|All files|*.*";

                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        ImportCertificate(dlg.FileName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void lv_certificates_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void lb_windows_user_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void lb_expert_user_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The Edit button follows the selection; EditExpertUser still checks for exactly one
            // selected item.
            btn_edit_expert_user.Enabled = lb_expert_user.SelectedIndices.Count > 0;
        }

        private void tb_name_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Same result as pressing Escape, since btn_cancel is the form's CancelButton.
        /// </summary>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Double-clicking an expert user edits it the same way as the Edit button.
        /// </summary>
        private void lb_expert_user_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            EditExpertUser();
        }

        private void btn_edit_expert_user_Click(object sender, EventArgs e)
        {
            EditExpertUser();
        }

        #endregion Event Handlers

    }
}
