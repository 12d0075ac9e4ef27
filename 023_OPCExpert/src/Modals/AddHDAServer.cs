using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;

namespace OPCExpert
{
	/// <summary>
	/// Add an OPC HDA server by vendor, description, ProgID or class ID, offered from the known OPC
	/// servers list; the same form as AddAEServer for the HDA type. OK fills ServerInfo, Back
	/// returns Retry so the caller shows the server type choice again.
	/// </summary>
	public class AddHDAServer : Form
	{
		private ServerInfo serverinfo;
		/// <summary>This stays empty unless OK passes validation.</summary>
		public ServerInfo ServerInfo { get { return serverinfo; } set { } }

		private readonly List<ServerInfo> DefaultServers;
		private bool bupdating = false;
		private ComboBox cmb_Vendor, cmb_Descriptions, cmb_ProgID, cmb_ClassID;

		public AddHDAServer()
		{
			Text = "Add OPC HDA Server";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(430, 175);
			Icon = Properties.Resources.OpcExpert;

			int y = 12;
			ComboBox Row(string label)
			{
				Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
				var cmb = new ComboBox { Location = new Point(100, y), Width = 318 };
				Controls.Add(cmb);
				y += 30;
				return cmb;
			}
			cmb_Vendor = Row("Vendor:");
			cmb_Descriptions = Row("Description:");
			cmb_ProgID = Row("ProgID:");
			cmb_ClassID = Row("Class ID:");

			var btn_Back = new Button { Text = "< Back", Location = new Point(181, 140), Size = new Size(75, 25) };
			var btn_Ok = new Button { Text = "OK", Location = new Point(262, 140), Size = new Size(75, 25) };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(343, 140), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_Back.Click += (s, e) => DialogResult = DialogResult.Retry;
			btn_Ok.Click += btn_Ok_Click;
			Controls.AddRange(new Control[] { btn_Back, btn_Ok, btn_Cancel });
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;

			// Only entries with the HDA flag and a class ID are offered.
			DefaultServers = LoadKnownOPCServers(Environment.MachineName, true)
				.Where(s => (s.Type & ServerType.HDA) != 0 && !String.IsNullOrEmpty(s.GUID)).ToList();
			foreach (var grp in DefaultServers.GroupBy(s => s.Vendor))
				cmb_Vendor.Items.Add(new VendorEntry(grp.Key));
			FillLists(DefaultServers);

			cmb_Vendor.SelectedIndexChanged += (s, e) =>
			{
				if (bupdating || !(cmb_Vendor.SelectedItem is VendorEntry v)) return;
				bupdating = true;
				cmb_Descriptions.Text = cmb_ProgID.Text = cmb_ClassID.Text = "";
				var matched = DefaultServers.Where(si => si.Vendor == v.Vendor).ToList();
				FillLists(matched);
				if (matched.Count == 1)
					Select(matched[0]);
				bupdating = false;
			};
			foreach (var cmb in new[] { cmb_Descriptions, cmb_ProgID, cmb_ClassID })
			{
				var c = cmb;
				c.SelectedIndexChanged += (s, e) =>
				{
					if (bupdating || !(c.SelectedItem is ServerEntry se)) return;
					bupdating = true;
					Select(se.Info);
					bupdating = false;
				};
			}
		}

		private void FillLists(List<ServerInfo> servers)
		{
			cmb_Descriptions.Items.Clear();
			cmb_ProgID.Items.Clear();
			cmb_ClassID.Items.Clear();
			foreach (var s in servers)
			{
				cmb_Descriptions.Items.Add(new ServerEntry(s, s.Description));
				cmb_ProgID.Items.Add(new ServerEntry(s, s.ProgID));
				cmb_ClassID.Items.Add(new ServerEntry(s, s.GUID));
			}
		}

		private void Select(ServerInfo s)
		{
			cmb_Descriptions.Text = s.Description;
			cmb_ProgID.Text = s.ProgID;
			cmb_ClassID.Text = s.GUID;
			if (!(cmb_Vendor.SelectedItem is VendorEntry v) || v.Vendor != s.Vendor)
				cmb_Vendor.Text = s.Vendor;
		}

		private void btn_Ok_Click(object sender, EventArgs e)
		{
			if (String.IsNullOrEmpty(cmb_ClassID.Text))
			{
				CustomMessageBox.CustomShowDialog("Please enter a ClassID.");
				return;
			}
			if (String.IsNullOrEmpty(cmb_ProgID.Text))
			{
				CustomMessageBox.CustomShowDialog("Please enter a valid ProgID.");
				return;
			}
			try
			{
				new Guid(cmb_ClassID.Text);
			}
			catch (FormatException ex)
			{
				CustomMessageBox.CustomShowDialog(String.Format("The AppID entered is not of the correct format: {0}", ex.Message));
				return;
			}
			serverinfo = new ServerInfo
			{
				Vendor = cmb_Vendor.Text,
				Description = cmb_Descriptions.Text,
				ProgID = cmb_ProgID.Text,
				GUID = cmb_ClassID.Text,
				Type = ServerType.HDA
			};
			DialogResult = DialogResult.OK;
		}

		private class VendorEntry
		{
			public readonly string Vendor;
			public VendorEntry(string vendor) { Vendor = vendor; }
			public override string ToString() { return Vendor ?? ""; }
		}

		private class ServerEntry
		{
			public readonly ServerInfo Info;
			private readonly string text;
			public ServerEntry(ServerInfo info, string shown) { Info = info; text = shown; }
			public override string ToString() { return text ?? ""; }
		}
	}
}
