using System;
using System.Drawing;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Resources;
using static CommonInterfaces.Utilities;

namespace OPCExpert
{
	/// <summary>
	/// Add or edit a mimic: a classic (COM) server registered on the destination computer that
	/// shows a source server through an OPC UA server. Direct mimics read the source's own UA
	/// server; tunneled mimics read it through the OPC Expert UA server (its URL below), starting
	/// at the source's node. OK fills ServerInfo (the mimic's COM identity), Addtype,
	/// DestinationComputer, ExpertUAServerurl, DataSourceProgIDorPath and InstallInformation, which
	/// the caller installs with EComputer.InstallMimicServer.
	/// </summary>
	public class AddServer : Form
	{
		public enum WindowType { Mimic, EditMimic }
		public enum ConnectionType { Direct, Tunneled }

		public ServerInfo ServerInfo { get; private set; }
		public ServerConnectionType Addtype { get; private set; }
		public string DestinationComputer { get; private set; }
		public string ExpertUAServerurl { get; private set; }
		public string DataSourceProgIDorPath { get; private set; }
		public StartupParams InstallInformation { get; private set; }

		private readonly ServerInfo m_info;
		private readonly EComputer m_source;
		private readonly string m_remoteserver;
		private TextBox tb_Destination, tb_ProgID, tb_Description, tb_Vendor, tb_GUID, tb_Url, tb_DataSource;
		private RadioButton rb_Direct, rb_Tunneled;

		/// <param name="windowtype">Add a new mimic or edit an installed one.</param>
		/// <param name="conntype">Direct or tunneled through the OPC Expert UA server.</param>
		/// <param name="destination">The computer the mimic is installed on.</param>
		/// <param name="source">The computer of the source server.</param>
		/// <param name="info">The mimic's COM identity (ProgID, CLSID, description, vendor).</param>
		/// <param name="datasource">The source server's ProgID, or the installed item prefix.</param>
		/// <param name="expertuaserverurl">The OPC Expert UA server's URL.</param>
		/// <param name="original">The source server's own identity, when known.</param>
		/// <param name="remoteserver">The host of the source's UA server, when it is remote.</param>
		public AddServer(WindowType windowtype, ConnectionType conntype, EComputer destination, EComputer source, ServerInfo info,
			string datasource, string expertuaserverurl, ServerInfo original = default, string remoteserver = null)
		{
			m_info = info;
			m_source = source;
			m_remoteserver = remoteserver;
			InitializeComponent();
			Text = windowtype == WindowType.EditMimic ? "Edit Mimic Server" : "Add Mimic Server";
			if (!String.IsNullOrEmpty(original.ProgID))
				Text += " of " + original.ProgID;

			tb_Destination.Text = destination?.BrowsePath ?? "localhost";
			tb_ProgID.Text = info.ProgID;
			tb_Description.Text = info.Description;
			tb_Vendor.Text = info.Vendor;
			tb_GUID.Text = String.IsNullOrEmpty(info.GUID) ? Guid.NewGuid().ToString() : info.GUID;
			tb_Url.Text = expertuaserverurl;
			tb_DataSource.Text = datasource;
			rb_Tunneled.Checked = conntype == ConnectionType.Tunneled;
			rb_Direct.Checked = conntype == ConnectionType.Direct;
			// An installed mimic keeps its identity; only its source may change.
			tb_GUID.ReadOnly = windowtype == WindowType.EditMimic;
		}

		private void InitializeComponent()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(470, 300);
			Icon = Properties.Resources.OpcExpert;
			int y = 12;
			TextBox Row(string label)
			{
				Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
				var tb = new TextBox { Location = new Point(150, y), Width = 308 };
				Controls.Add(tb);
				y += 28;
				return tb;
			}
			tb_Destination = Row("Install on computer:");
			tb_ProgID = Row("Mimic ProgID:");
			tb_Description = Row("Description:");
			tb_Vendor = Row("Vendor:");
			tb_GUID = Row("Class ID:");
			rb_Direct = new RadioButton { Text = "Direct", Location = new Point(150, y), AutoSize = true };
			rb_Tunneled = new RadioButton { Text = "Through the OPC Expert UA Server", Location = new Point(230, y), AutoSize = true };
			Controls.Add(new Label { Text = "Connection:", Location = new Point(12, y + 3), AutoSize = true });
			Controls.Add(rb_Direct);
			Controls.Add(rb_Tunneled);
			y += 28;
			tb_Url = Row("OPC Expert UA Server:");
			tb_DataSource = Row("Data source:");
			rb_Tunneled.CheckedChanged += (s, e) => tb_Url.Enabled = rb_Tunneled.Checked;

			var btn_Ok = new Button { Text = "OK", Location = new Point(302, 265), Size = new Size(75, 25) };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(383, 265), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_Ok.Click += btn_Ok_Click;
			Controls.Add(btn_Ok);
			Controls.Add(btn_Cancel);
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
		}

		private void btn_Ok_Click(object sender, EventArgs e)
		{
			if (String.IsNullOrWhiteSpace(tb_Destination.Text) || String.IsNullOrWhiteSpace(tb_ProgID.Text))
			{
				CustomMessageBox.CustomShowDialog("Please enter the computer and the ProgID of the mimic server.");
				return;
			}
			if (!Guid.TryParse(tb_GUID.Text, out Guid guid))
			{
				CustomMessageBox.CustomShowDialog("The Class ID entered is not a valid GUID.");
				return;
			}
			if (rb_Tunneled.Checked && !Uri.IsWellFormedUriString(tb_Url.Text, UriKind.Absolute))
			{
				CustomMessageBox.CustomShowDialog("Please enter the URL of the OPC Expert UA Server, for example opc.tcp://localhost:62548/OpcExpert");
				return;
			}

			var info = m_info;
			info.ProgID = tb_ProgID.Text.Trim();
			info.Description = tb_Description.Text;
			info.Vendor = tb_Vendor.Text;
			info.GUID = guid.ToString();
			if (info.InstallType == ServerConnectionType.Unknown)
				info.InstallType = ServerConnectionType.MimicDA;
			ServerInfo = info;
			Addtype = info.InstallType;
			DestinationComputer = tb_Destination.Text.Trim();
			ExpertUAServerurl = tb_Url.Text.Trim();
			DataSourceProgIDorPath = tb_DataSource.Text.Trim();

			// A direct mimic has no start ID; a tunneled one starts at its source computer on the
			// OPC Expert UA server. Items are prefixed with the data source's node.
			string startid = rb_Tunneled.Checked ? (String.IsNullOrEmpty(m_remoteserver) ? m_source?.BrowsePath ?? "" : m_remoteserver) : "";
			// A direct mimic whose data source is a UA server URL reads that server itself.
			bool sourceisurl = Uri.IsWellFormedUriString(DataSourceProgIDorPath, UriKind.Absolute);
			string uaurl = !rb_Tunneled.Checked && sourceisurl ? DataSourceProgIDorPath : ExpertUAServerurl;
			string itempreid = String.IsNullOrEmpty(DataSourceProgIDorPath) || sourceisurl ? "" : "ns=2;s=" + DataSourceProgIDorPath;
			InstallInformation = new StartupParams(uaurl, startid, DataSourceProgIDorPath, Addtype, itempreid);
			DialogResult = DialogResult.OK;
		}
	}
}
