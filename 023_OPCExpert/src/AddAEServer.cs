/*
 * Builds a dialog where the user picks or types an OPC alarms-and-events server on the local
 * machine, and hands it back as a ServerInfo. The constructor loads the known servers, keeps those
 * with the AE flag and a non-empty GUID, and fills the vendor, description, class ID and ProgID
 * combo boxes from that list. The four selection handlers keep those boxes on the same ServerInfo
 * entry. They share the bupdating flag, so selections they set themselves do not re-enter another
 * handler. OK checks the typed text, builds a new ServerInfo and sets DialogResult; Back returns
 * Retry and Cancel returns Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;

namespace OPCExpert
{
	public partial class AddAEServer : Form
	{
		/// <summary>
		/// a public property of server information
		/// </summary>
		private ServerInfo serverinfo;
		/// <summary>
		/// Stays null unless OK passed validation, so read it only when the dialog returned
		/// DialogResult.OK.
		/// </summary>
		public ServerInfo ServerInfo
		{
			get
			{
				return serverinfo;
			}
			set
			{
			}
		}
		/// <summary>
		/// Filtered AE server list that feeds every combo box; the vendor handler reads it again to
		/// refill the other three boxes.
		/// </summary>
		List<ServerInfo> DefaultServers = new List<ServerInfo>();
		/// <summary>
		/// Guard against re-entry: while a handler changes SelectedItem on other boxes, their own
		/// SelectedIndexChanged handlers see true and return without doing anything.
		/// </summary>
		bool bupdating = false;

		public AddAEServer()
		{
			InitializeComponent();

			List<ServerInfo> AE_Servers = LoadKnownOPCServers(Environment.MachineName, true);
			// Type is tested as a bit flag, so a server also flagged for other types is kept; only
			// entries without the AE bit are dropped.
			AE_Servers = AE_Servers.Where(s => (s.Type & ServerType.AE) != 0).ToList();
			// Entries without a class ID are removed so the class ID box, which OK requires,
			// offers no empty choice.
			AE_Servers.RemoveAll(s => String.IsNullOrEmpty(s.GUID));
			DefaultServers = AE_Servers;
			AddKnownServersToComboBoxes();
		}




		private void btn_Ok_Click(object sender, EventArgs e)
		{
			ServerInfo info = new ServerInfo();
			// Checks run in order: class ID first, then ProgID only while that box is enabled; a
			// failed check shows a message and leaves the dialog open.
			if (String.IsNullOrEmpty(cmb_ClassID.Text))
			{
				CustomMessageBox.CustomShowDialog(String.Format("Please enter a ClassID or server Url."));
			}
			else if (String.IsNullOrEmpty(cmb_ProgID.Text) && cmb_ProgID.Enabled)
			{
				CustomMessageBox.CustomShowDialog(String.Format("Please enter a valid ProgID."));
			}
			else
			{
				ServerInfo temp = new ServerInfo();
				temp.Vendor = cmb_Vendor.Text;
				temp.Description = cmb_Descriptions.Text;
				temp.ProgID = cmb_ProgID.Text;
				temp.GUID = cmb_ClassID.Text;
				temp.Type = ServerType.AE;
				//verify the format of the type is correct:
				try
				{
					if (temp.Type == ServerType.AE)
					{
						// The Guid constructor throws FormatException for text that is not a
						// recognised GUID form, e.g. "abc"; the parsed value is discarded because
						// the text itself goes into the result.
						Guid temp2 = new Guid(cmb_ClassID.Text);
					}
				}
				catch (FormatException ex)
				{
					CustomMessageBox.CustomShowDialog(String.Format("The AppID entered is not of the correct format: {0}", ex.Message));
					return;//don't accept the dialog
				}

				info = temp;

				//verify the url address is correctly formatted.
				if ((info.Type & (ServerType.UA | ServerType.Xi)) != 0)
				{
					if (!Uri.IsWellFormedUriString(info.GUID, UriKind.Absolute))
					{
						CustomMessageBox.CustomShowDialog(String.Format("The URL entered is not a properly formatted URL string.{0}{0}Please ensure the Url is in the format: http://ComputerName:PortNumber/AbsolutePath{0}{0}Example: {1}", Environment.NewLine, DefaultServers[0].GUID));
						return;//don't accept the dialog
					}
				}
				//assure the OK was pressed.
				this.DialogResult = DialogResult.OK;
				// Setting DialogResult on a modal form closes it after this handler returns, so
				// serverinfo is filled by the time ShowDialog returns.
				serverinfo = info;
			}
		}

		private void btn_Cancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void AddDAServer_Load(object sender, EventArgs e)
		{

		}

		private void AddKnownServersToComboBoxes()
		{
			//Vendor
			cmb_Vendor.DisplayMember = "Vendor";
			// Grouping by Vendor and taking the first of each group adds one ServerInfo per
			// vendor; the box shows its Vendor property.
			cmb_Vendor.ValueMember = "Vendor";
			//remove duplicates before adding
			foreach (ServerInfo info in from s in (List<ServerInfo>)DefaultServers
										group s by s.Vendor into grp
										select grp.First())
			{
				cmb_Vendor.Items.Add(info);
			}

			//Descriptions
			cmb_Descriptions.DisplayMember = "description";
			cmb_Descriptions.ValueMember = "description";
			//remove duplicates before adding
			foreach (ServerInfo info in from s in (List<ServerInfo>)DefaultServers
										group s by s.Description into grp
										select grp.First())
			{
				cmb_Descriptions.Items.Add(info);
			}

			//class ID
			cmb_ClassID.DisplayMember = "GUID";
			cmb_ClassID.ValueMember = "GUID";
			//remove duplicates before adding
			foreach (ServerInfo info in from s in (List<ServerInfo>)DefaultServers
										group s by s.GUID into grp
										select grp.First())
			{
				cmb_ClassID.Items.Add(info);
			}

			//progID
			cmb_ProgID.DisplayMember = "ProgID";
			cmb_ProgID.ValueMember = "ProgID";
			//remove duplicates before adding
			foreach (ServerInfo info in from s in (List<ServerInfo>)DefaultServers
										group s by s.ProgID into grp
										select grp.First())
			{
				cmb_ProgID.Items.Add(info);
			}
		}

		private void cmb_ProgID_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!bupdating)
			{
				bupdating = true;
				if (cmb_ProgID.SelectedItem is ServerInfo)
				{
					ServerInfo serv = (ServerInfo)cmb_ProgID.SelectedItem;
					cmb_ClassID.Text = "";
					cmb_Descriptions.Text = "";

					// If a different vendor is selected, the vendor box is moved to serv's vendor;
					// bupdating is set, so the vendor handler does not run and the lists are not
					// refilled.
					if (cmb_Vendor.SelectedItem != null && ((ServerInfo)cmb_Vendor.SelectedItem).Vendor != serv.Vendor)
					{
						foreach (var item in cmb_Vendor.Items)
						{
							if (((ServerInfo)item).Vendor == serv.Vendor)
							{
								cmb_Vendor.SelectedItem = item;
								break;
							}
						}
					}
					// serv is found only where this box holds that entry; e.g. a ProgID shared by
					// two servers appears once, as whichever server came first in its group.
					cmb_ClassID.SelectedItem = serv;
					cmb_Descriptions.SelectedItem = serv;
				}
				bupdating = false;
			}
		}

		private void cmb_ClassID_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!bupdating)
			{
				bupdating = true;
				if (cmb_ClassID.SelectedItem is ServerInfo)
				{
					ServerInfo serv = (ServerInfo)cmb_ClassID.SelectedItem;
					cmb_ProgID.Text = "";
					cmb_Descriptions.Text = "";

					if (cmb_Vendor.SelectedItem != null && ((ServerInfo)cmb_Vendor.SelectedItem).Vendor != serv.Vendor)
					{
						foreach (var item in cmb_Vendor.Items)
						{
							if (((ServerInfo)item).Vendor == serv.Vendor)
							{
								cmb_Vendor.SelectedItem = item;
								break;
							}
						}
					}
					cmb_ClassID.SelectedItem = serv;
					cmb_Descriptions.SelectedItem = serv;
					cmb_ProgID.SelectedItem = serv;
				}
				bupdating = false;
			}
		}

		private void cmb_Vendor_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!bupdating)
			{
				bupdating = true;
				if (cmb_Vendor.SelectedItem is ServerInfo)
				{
					ServerInfo serv = (ServerInfo)cmb_Vendor.SelectedItem;
					// Choosing a vendor narrows the other three boxes to that vendor's AE servers,
					// replacing the deduplicated lists built at startup.
					cmb_ClassID.Items.Clear();
					cmb_ProgID.Items.Clear();
					cmb_Descriptions.Items.Clear();
					cmb_ProgID.Text = "";
					cmb_Descriptions.Text = "";
					cmb_ClassID.Text = "";

					ServerType t = ServerType.AE;
					IEnumerable<ServerInfo> matched = DefaultServers.Where(s => (s.Type & t) != 0 && s.Vendor == serv.Vendor);
					foreach (ServerInfo info in matched)
					{
						// All three boxes receive the same items, so checking one box is enough to
						// avoid adding an entry twice.
						if (!cmb_Descriptions.Items.Contains(info))
						{
							cmb_ClassID.Items.Add(info);
							cmb_Descriptions.Items.Add(info);
							cmb_ProgID.Items.Add(info);
						}
					}

					// matched is a lazy query, and Count() runs it again; when a vendor has
					// exactly one AE server, all three boxes select index 0 at once.
					if (matched.Count() == 1)
					{
						cmb_ClassID.SelectedIndex = 0;
						cmb_Descriptions.SelectedIndex = 0;
						cmb_ProgID.SelectedIndex = 0;
					}
				}
				bupdating = false;
			}
		}

		private void cmb_Descriptions_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!bupdating)
			{
				bupdating = true;
				if (cmb_Descriptions.SelectedItem is ServerInfo)
				{
					ServerInfo serv = (ServerInfo)cmb_Descriptions.SelectedItem;
					cmb_ProgID.Text = "";
					cmb_ClassID.Text = "";
					if (cmb_Vendor.SelectedItem != null && ((ServerInfo)cmb_Vendor.SelectedItem).Vendor != serv.Vendor)
					{
						foreach (var item in cmb_Vendor.Items)
						{
							if (((ServerInfo)item).Vendor == serv.Vendor)
							{
								cmb_Vendor.SelectedItem = item;
								break;
							}
						}
					}
					cmb_ClassID.SelectedItem = serv;
					cmb_Descriptions.SelectedItem = serv;
					cmb_ProgID.SelectedItem = serv;
				}
				bupdating = false;
			}
		}

		private void button1_Click(object sender, EventArgs e)
		{
			// Back closes the dialog with Retry, a result the caller can tell apart from OK and
			// Cancel.
			this.DialogResult = DialogResult.Retry;
		}
	}
}
