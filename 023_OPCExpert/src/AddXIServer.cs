/*
 * A dialog that builds a ServerInfo for an Xi server from a vendor, a description and a URL, with
 * its combo boxes prefilled from the known servers found on localhost. The constructor loads the
 * known OPC servers, keeps only the Xi entries that have a non-empty GUID, and fills the three
 * combo boxes with one entry per distinct vendor, description and GUID. Picking an entry in any
 * combo box makes the others follow, and bupdating stops the handlers from re-entering each other
 * while they change selections. OK requires an absolute, well-formed URI before it sets
 * DialogResult to OK and stores the result that ServerInfo returns; Back sets Retry instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace OPCExpert
{
	/// <summary>
	/// Form to add an Xi server.
	/// </summary>
	public partial class AddXIServer : Form
	{
		/// <summary>
		/// Returns the server information.
		/// </summary>
		public CommonInterfaces.Utilities.ServerInfo ServerInfo
		{
			// Returns null until OK has succeeded, and so stays null after Cancel or Back.
			get 
			{
                return serverinfo;
			}

            // Assigned values are discarded; the field is filled only by btn_Ok_Click.
            set
            {

            }
		}
       
        /// <summary>
        /// Filled once in the constructor; it is the source for rebuilding the class-ID and
        /// description lists when the vendor changes, and for the example URL in the error message.
        /// </summary>
        private List<CommonInterfaces.Utilities.ServerInfo> DefaultServers = new List<CommonInterfaces.Utilities.ServerInfo>();
        private CommonInterfaces.Utilities.ServerInfo serverinfo;

        /// <summary>
        /// Set while a handler changes the selections of the other combo boxes, so the
        /// SelectedIndexChanged events this raises return at once instead of cascading.
        /// </summary>
        bool bupdating = false;

		/// <summary>
		/// Constructor
		/// </summary>
		public AddXIServer()
        {
            InitializeComponent();

            List<CommonInterfaces.Utilities.ServerInfo> servers = CommonInterfaces.Utilities.LoadKnownOPCServers("localhost", true);
            servers = servers.Where(s => s.Type == CommonInterfaces.Utilities.ServerType.Xi).ToList();
            // Entries without a GUID are dropped because the GUID holds the URL shown in the
            // class-ID box and offered as the example.
            servers.RemoveAll(s => string.IsNullOrEmpty(s.GUID));
            DefaultServers = servers;
            AddKnownServersToComboBoxes();
        }

		/// <summary>
		/// Creates the server information based on the user input.
		/// </summary>
		private void btn_Ok_Click(object sender, System.EventArgs e)
		{
			CommonInterfaces.Utilities.ServerInfo serverInfo = new CommonInterfaces.Utilities.ServerInfo();
            // The URL is typed into the class-ID box; if it is empty, a message is shown and
            // DialogResult is left unset, so the form stays open.
            if (string.IsNullOrEmpty(cmb_ClassID.Text))
            {
                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a server Url.");
            }
            else
            {
                // store the settings.
                serverInfo = new CommonInterfaces.Utilities.ServerInfo()
                {
                    Vendor = cmb_Vendor.Text,
                    Description = cmb_Descriptions.Text,
                    GUID = cmb_ClassID.Text,
                    Type = CommonInterfaces.Utilities.ServerType.Xi
                };

                // Type has just been set to Xi, so this check always passes here.
                if ((serverInfo.Type & CommonInterfaces.Utilities.ServerType.Xi) != 0)
                {
                    if (!Uri.IsWellFormedUriString(serverInfo.GUID, UriKind.Absolute))
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(
                            "The URL entered is not a properly formatted URL string." +
                            Environment.NewLine +
                            Environment.NewLine +
                            "Please ensure the Url is in the format: http://ComputerName:PortNumber/AbsolutePath" +
                            (DefaultServers.Count > 0
                                ? Environment.NewLine +
                                  Environment.NewLine +
                                  "Example: " + DefaultServers[0].GUID
                                : ""));
                        // Returning here keeps the dialog open and leaves serverinfo unchanged.
                        return;
                    }
                }
                // btn_Ok has no DialogResult in the designer, so the form closes only when this
                // line runs, even when the Enter key triggers it as the AcceptButton.
                this.DialogResult = DialogResult.OK;
                this.serverinfo = serverInfo;
            }
        
		}

		/// <summary>
		/// Closes the form.
		/// </summary>
		private void btn_Cancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void AddDAServer_Load(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// GroupBy followed by First keeps the first server seen for each key, so each list shows
		/// distinct values while each entry is still a whole ServerInfo. Example: two servers from
		/// one vendor give a single vendor entry.
		/// </summary>
		private void AddKnownServersToComboBoxes()
		{
			// populate the combo boxes.
            cmb_Vendor.DisplayMember = "Vendor";
            cmb_Vendor.ValueMember = "Vendor";

			foreach (CommonInterfaces.Utilities.ServerInfo info in DefaultServers.GroupBy(s => s.Vendor).Select(grp => grp.First()))
			{
                cmb_Vendor.Items.Add(info);
			}

            cmb_Descriptions.DisplayMember = "description";
            cmb_Descriptions.ValueMember = "description";

			foreach (CommonInterfaces.Utilities.ServerInfo info in DefaultServers.GroupBy(s => s.Description).Select(grp => grp.First()))
			{
                cmb_Descriptions.Items.Add(info);
			}

            cmb_ClassID.DisplayMember = "GUID";
            cmb_ClassID.ValueMember = "GUID";

			foreach (CommonInterfaces.Utilities.ServerInfo info in DefaultServers.GroupBy(s => s.GUID).Select(grp => grp.First()))
			{
                cmb_ClassID.Items.Add(info);
			}
		}

        private void cmb_ClassID_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!bupdating)
            {
                // Returns when no ServerInfo is selected, for example when the user has only typed
                // text into the box.
                if (!(cmb_ClassID.SelectedItem is CommonInterfaces.Utilities.ServerInfo))
                    return;

                bupdating = true;

                CommonInterfaces.Utilities.ServerInfo server = (CommonInterfaces.Utilities.ServerInfo)cmb_ClassID.SelectedItem;
                cmb_Descriptions.Text = "";

                // The vendor box is switched only when a different vendor is already selected; if
                // no vendor is selected, it is left blank.
                if (cmb_Vendor.SelectedItem != null && ((CommonInterfaces.Utilities.ServerInfo)cmb_Vendor.SelectedItem).Vendor != server.Vendor)
                {
                    foreach (object o in cmb_Vendor.Items)
                    {
                        if (((CommonInterfaces.Utilities.ServerInfo)o).Vendor == server.Vendor)
                        {
                            // This raises cmb_Vendor_SelectedIndexChanged, which returns at once
                            // because bupdating is true, so the lists are not rebuilt.
                            cmb_Vendor.SelectedItem = o;
                            break;
                        }
                    }
                }

                // Both boxes end on the same ServerInfo object, which is what keeps them in step.
                cmb_ClassID.SelectedItem = server;
                cmb_Descriptions.SelectedItem = server;

                bupdating = false;
            }
        }

        private void cmb_Vendor_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!bupdating)
            {
                if (!(cmb_Vendor.SelectedItem is CommonInterfaces.Utilities.ServerInfo))
                    return;

                bupdating = true;

                CommonInterfaces.Utilities.ServerInfo serv = (CommonInterfaces.Utilities.ServerInfo)cmb_Vendor.SelectedItem;

                // A vendor change replaces the full lists built in the constructor with only that
                // vendor's Xi servers from DefaultServers.
                cmb_ClassID.Items.Clear();
                cmb_Descriptions.Items.Clear();
                cmb_Descriptions.Text = "";
                cmb_ClassID.Text = "";

                CommonInterfaces.Utilities.ServerType type = CommonInterfaces.Utilities.ServerType.Xi;
                IEnumerable<CommonInterfaces.Utilities.ServerInfo> servers =
                    DefaultServers.Where(s => ((s.Type & type) != 0 && s.Vendor == serv.Vendor));

                foreach (CommonInterfaces.Utilities.ServerInfo info in servers)
                {
                    // Both lists receive the same objects in the same order, so their indexes line
                    // up.
                    if (!cmb_Descriptions.Items.Contains(info))
                    {
                        cmb_ClassID.Items.Add(info);
                        cmb_Descriptions.Items.Add(info);
                    }
                }

                // Example: a vendor with exactly one Xi server has it selected in both boxes
                // automatically; with two or more, both boxes stay empty for the user to choose.
                if (servers.Count() == 1)
                {
                    cmb_ClassID.SelectedIndex = 0;
                    cmb_Descriptions.SelectedIndex = 0;
                }

                bupdating = false;
            }
        }

        private void cmb_Descriptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!bupdating)
            {
                if (!(cmb_Descriptions.SelectedItem is CommonInterfaces.Utilities.ServerInfo))
                    return;

                bupdating = true;

                CommonInterfaces.Utilities.ServerInfo serv = (CommonInterfaces.Utilities.ServerInfo)cmb_Descriptions.SelectedItem;

                // The URL box is cleared before the matching entry is selected again.
                cmb_ClassID.Text = "";

                if (cmb_Vendor.SelectedItem != null && ((CommonInterfaces.Utilities.ServerInfo)cmb_Vendor.SelectedItem).Vendor != serv.Vendor)
                {
                    foreach (object o in cmb_Vendor.Items)
                    {
                        if (((CommonInterfaces.Utilities.ServerInfo)o).Vendor == serv.Vendor)
                        {
                            cmb_Vendor.SelectedItem = o;
                            break;
                        }
                    }
                }

                cmb_ClassID.SelectedItem = serv;
                cmb_Descriptions.SelectedItem = serv;

                bupdating = false;
            }
        }
        private void button1_Click(object sender, EventArgs e)
        {
            // Retry lets the caller tell Back apart from Cancel; button1 has no DialogResult in
            // the designer, so this line is what closes the form.
            this.DialogResult = DialogResult.Retry;
        }
	}
}
