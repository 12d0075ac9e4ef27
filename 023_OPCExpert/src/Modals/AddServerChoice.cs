using System;
using System.Drawing;
using System.Windows.Forms;

namespace OPCExpert
{
	/// <summary>
	/// First step of "Add OPC Server": the operator picks the kind of server to add, and the caller
	/// opens that kind's dialog (AddDAServer, AddUAServer, AddHDAServer ...).
	/// </summary>
	public class AddServerChoice : Form
	{
		public bool bDA { get { return rb_DA.Checked; } }
		public bool bUA { get { return rb_UA.Checked; } }
		public bool bHDA { get { return rb_HDA.Checked; } }
		public bool bAE { get { return rb_AE.Checked; } }
		public bool bModbus { get { return rb_Modbus.Checked; } }
		public bool bMQTTSubscriber { get { return rb_MQTT.Checked; } }
		public bool bAmazonWebServices { get { return rb_Amazon.Checked; } }
		public bool bRestApi { get { return rb_RestApi.Checked; } }
		public bool bOpcDaXml { get { return rb_OpcDaXml.Checked; } }

		private RadioButton rb_DA, rb_UA, rb_HDA, rb_AE, rb_Modbus, rb_MQTT, rb_Amazon, rb_RestApi, rb_OpcDaXml;

		public AddServerChoice()
		{
			Text = "Add Server";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(300, 330);
			Icon = Properties.Resources.OpcExpert;

			var gb = new GroupBox { Text = "Type of server to add", Location = new Point(12, 12), Size = new Size(276, 270) };
			int y = 22;
			RadioButton Add(string text)
			{
				var rb = new RadioButton { Text = text, Location = new Point(15, y), AutoSize = true };
				y += 26;
				gb.Controls.Add(rb);
				return rb;
			}
			rb_DA = Add("OPC DA (Classic)");
			rb_UA = Add("OPC UA");
			rb_HDA = Add("OPC HDA (Historical)");
			rb_AE = Add("OPC A&&E (Alarms && Events)");
			rb_OpcDaXml = Add("OPC XML-DA");
			rb_Modbus = Add("Modbus Master");
			rb_MQTT = Add("MQTT Subscriber");
			rb_Amazon = Add("Amazon Web Services (MQTT)");
			rb_RestApi = Add("REST API");
			rb_DA.Checked = true;

			var btn_Ok = new Button { Text = "OK", Location = new Point(132, 292), Size = new Size(75, 25), DialogResult = DialogResult.OK };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(213, 292), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			Controls.Add(gb);
			Controls.Add(btn_Ok);
			Controls.Add(btn_Cancel);
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
		}
	}
}
