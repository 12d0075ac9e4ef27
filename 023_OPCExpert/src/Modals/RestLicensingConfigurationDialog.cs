using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace OPCExpert
{
	/// <summary>
	/// Online Licensing Configuration of a REST API server (display only): the licensing
	/// server's computer, update rate and last update, its clients and its licence containers, as
	/// its licensing API reports them. Each client or container is shown one row, one column per
	/// field of its JSON object.
	/// </summary>
	public class RestLicensingConfigurationDialog : Form
	{
		public DateTime LastUpdateTime { get { return m_lastupdate; } set { m_lastupdate = value; lb_LastUpdate.Text = "Last update: " + value.ToString("yyyy-MM-dd HH:mm:ss"); } }
		public int UpdateRate { get { return m_updaterate; } set { m_updaterate = value; lb_UpdateRate.Text = "Update rate: " + value; } }
		public string ComputerName { get { return lb_Computer.Tag as string; } set { lb_Computer.Tag = value; lb_Computer.Text = "Computer: " + value; } }

		private DateTime m_lastupdate;
		private int m_updaterate;
		private readonly Label lb_Computer, lb_UpdateRate, lb_LastUpdate;
		private readonly ListView lv_Clients, lv_Containers;

		public RestLicensingConfigurationDialog()
		{
			Text = "Online Licensing Configuration";
			StartPosition = FormStartPosition.CenterParent;
			Size = new Size(760, 520);
			Icon = Properties.Resources.OpcExpert;

			var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30, Padding = new Padding(6) };
			lb_Computer = new Label { AutoSize = true, Margin = new Padding(0, 0, 30, 0) };
			lb_UpdateRate = new Label { AutoSize = true, Margin = new Padding(0, 0, 30, 0) };
			lb_LastUpdate = new Label { AutoSize = true };
			top.Controls.AddRange(new Control[] { lb_Computer, lb_UpdateRate, lb_LastUpdate });
			var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
			var gb_Clients = new GroupBox { Text = "Clients", Dock = DockStyle.Fill };
			var gb_Containers = new GroupBox { Text = "License Containers", Dock = DockStyle.Fill };
			lv_Clients = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
			lv_Containers = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
			gb_Clients.Controls.Add(lv_Clients);
			gb_Containers.Controls.Add(lv_Containers);
			split.Panel1.Controls.Add(gb_Clients);
			split.Panel2.Controls.Add(gb_Containers);
			var btn_Close = new Button { Text = "Close", Dock = DockStyle.Bottom, Height = 28, DialogResult = DialogResult.OK };
			Controls.Add(split);
			Controls.Add(top);
			Controls.Add(btn_Close);
			AcceptButton = CancelButton = btn_Close;
		}

		public void AddClient(object client) { AddRow(lv_Clients, client); }

		public void AddLicenseContainer(object container) { AddRow(lv_Containers, container); }

		/// <summary>Adds the object as a row, adding a column for each field not seen before.</summary>
		private static void AddRow(ListView lv, object value)
		{
			JToken token = value as JToken ?? (value == null ? JValue.CreateNull() : JToken.FromObject(value));
			var fields = token is JObject o ? o.Properties().Select(p => new KeyValuePair<string, string>(p.Name, TokenText(p.Value))).ToList()
				: new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Value", TokenText(token)) };
			foreach (var field in fields)
				if (!lv.Columns.ContainsKey(field.Key))
					lv.Columns.Add(field.Key, field.Key, 120);
			var texts = new string[lv.Columns.Count];
			foreach (var field in fields)
				texts[lv.Columns.IndexOfKey(field.Key)] = field.Value;
			lv.Items.Add(new ListViewItem(texts.Select(t => t ?? "").ToArray()));
		}

		private static string TokenText(JToken token)
		{
			return token == null ? "" : token.Type == JTokenType.Object || token.Type == JTokenType.Array ? token.ToString(Newtonsoft.Json.Formatting.None) : token.ToString();
		}
	}
}
