using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Resources;
using static CommonInterfaces.Utilities;

namespace OPCExpert
{
	/// <summary>
	/// Publish (or subscribe) to an Azure IoT hub as a device, from the device's connection
	/// string: natively through the hub's device client (NativeAzure), or over MQTT to the hub
	/// (TLS on port 8883, the device id as client id, a SAS token as password). The payload
	/// fields are chosen below; "Store and forward" sets the local file the values are kept in
	/// while the hub can't be reached. After OK, ServerInfo holds the server's options.
	/// </summary>
	public class AddAzureServer : Form
	{
		public ServerInfo ServerInfo { get; private set; }
		public bool NativeAzure { get { return rb_Native.Checked; } }
		public CSVArchive CSVSArchiveDialog { get; private set; }

		private readonly EComputer m_computer;
		private readonly bool m_publisher;
		private readonly TextBox tb_Primary, tb_Secondary;
		private readonly RadioButton rb_Native, rb_Mqtt;
		private readonly CheckBox[] cb_Fields;
		private static readonly string[] FieldKeys = { "bName", "bValue", "bQuality", "bSourceTimestamp", "bServerTimestamp", "bAlias", "bItemID", "bPath", "bDatatype", "bDescription", "bWriteable" };
		private static readonly string[] FieldNames = { "Name", "Value", "Quality", "Source time", "Server time", "Alias", "Item ID", "Path", "Data type", "Description", "Writeable" };

		public AddAzureServer(EComputer computer, bool publisher)
		{
			m_computer = computer;
			m_publisher = publisher;
			Text = publisher ? "Publish to Azure IoT Hub" : "Subscribe to Azure IoT Hub";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(540, 330);
			Icon = Properties.Resources.OpcExpert;

			Controls.Add(new Label { Text = "Device connection string:", Location = new Point(12, 12), AutoSize = true });
			tb_Primary = new TextBox { Location = new Point(12, 32), Width = 516 };
			Controls.Add(new Label { Text = "Secondary connection string (optional):", Location = new Point(12, 60), AutoSize = true });
			tb_Secondary = new TextBox { Location = new Point(12, 80), Width = 516 };
			rb_Native = new RadioButton { Text = "Azure device client", Location = new Point(12, 112), AutoSize = true, Checked = true };
			rb_Mqtt = new RadioButton { Text = "MQTT (port 8883)", Location = new Point(180, 112), AutoSize = true };
			var gb = new GroupBox { Text = "Payload", Location = new Point(12, 140), Size = new Size(516, 110), Enabled = publisher };
			cb_Fields = new CheckBox[FieldKeys.Length];
			for (int i = 0; i < FieldKeys.Length; i++)
			{
				cb_Fields[i] = new CheckBox { Text = FieldNames[i], Location = new Point(12 + (i % 4) * 125, 22 + (i / 4) * 26), AutoSize = true, Checked = i < 4 };
				gb.Controls.Add(cb_Fields[i]);
			}
			var btn_Test = new Button { Text = "Test", Location = new Point(12, 295), Size = new Size(75, 25) };
			var btn_Store = new Button { Text = "Store and forward...", Location = new Point(93, 295), Size = new Size(130, 25), Enabled = publisher };
			var btn_Ok = new Button { Text = "OK", Location = new Point(372, 295), Size = new Size(75, 25) };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(453, 295), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_Test.Click += (s, e) =>
			{
				Cursor = Cursors.WaitCursor;
				bool connected;
				// The hub's client throws when it can't open the connection: that is a failed test.
				try { connected = AzureIoT.Connect(tb_Primary.Text.Trim(), 10000); }
				catch (Exception) { connected = false; }
				Cursor = Cursors.Default;
				CustomMessageBox.CustomShowDialog(connected ? "Connected to the IoT hub." : "Could not connect to the IoT hub with this connection string.");
			};
			btn_Store.Click += (s, e) =>
			{
				var csv = CSVSArchiveDialog ?? new CSVArchive { CSVFilename = "Azure Store and Forward" };
				if (csv.ShowDialog(this) == DialogResult.OK)
					CSVSArchiveDialog = csv;
			};
			btn_Ok.Click += btn_Ok_Click;
			Controls.AddRange(new Control[] { tb_Primary, tb_Secondary, rb_Native, rb_Mqtt, gb, btn_Test, btn_Store, btn_Ok, btn_Cancel });
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
		}

		private void btn_Ok_Click(object sender, EventArgs e)
		{
			string connection = tb_Primary.Text.Trim();
			Dictionary<string, string> parts = null;
			try { parts = AzureIoT.ParseConnectionString(connection); }
			catch (Exception) { }
			if (parts == null || !parts.ContainsKey("HostName") || !parts.ContainsKey("DeviceId") || !parts.ContainsKey("SharedAccessKey"))
			{
				CustomMessageBox.CustomShowDialog("Please enter the device connection string: HostName=<hub>.azure-devices.net;DeviceId=<device>;SharedAccessKey=<key>");
				return;
			}
			string host = parts["HostName"], device = parts["DeviceId"];
			var options = new Dictionary<string, string>
			{
				{ "URL", host },
				{ "PrimaryConnectionString", connection }
			};
			if (!String.IsNullOrWhiteSpace(tb_Secondary.Text))
				options["SecondaryConnectionString"] = tb_Secondary.Text.Trim();
			for (int i = 0; i < FieldKeys.Length; i++)
				options[FieldKeys[i]] = cb_Fields[i].Checked.ToString();
			if (rb_Mqtt.Checked)
			{
				// The hub's MQTT interface: the device id is the client id, the user name names the
				// hub and device, and a SAS token made from the device key is the password.
				options["Port"] = "8883";
				options["TLS"] = "true";
				options["ClientID"] = device;
				options["Username"] = host + "/" + device + "/?api-version=2021-04-12";
				options["Password"] = AzureIoT.GenerateSasToken(connection);
				options["DefaultTopic"] = AzureIoT.GenerateTopic(device);
				options["SparkplugBFormat"] = "false";
			}
			ServerInfo = new ServerInfo
			{
				ProgID = host,
				Description = "Azure IoT Hub " + AzureIoT.GetHubName(host) + " (" + device + ")",
				Vendor = "Microsoft",
				GUID = host,
				Type = m_publisher ? ServerType.MQTTPublisher : ServerType.MQTTSubscriber,
				NewOptions = options,
				Options = String.Join(Environment.NewLine, options.Select(o => o.Key + ":" + o.Value)) + Environment.NewLine
			};
			DialogResult = DialogResult.OK;
		}
	}
}
