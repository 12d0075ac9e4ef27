using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using static CommonInterfaces.Utilities;

namespace OPCExpert
{
	/// <summary>
	/// Publish to (PublisherServer) or subscribe from Amazon Web Services IoT Core over MQTT: the
	/// account's device data endpoint, TLS on port 8883, the thing's client id and its client
	/// certificate. A certificate and private key in PEM form (as AWS hands them out) are joined
	/// into one .pfx under Settings\Certificates, which the MQTT connection loads. After OK,
	/// ServerInfo holds the server's options (ProgID "endpoint:port").
	/// </summary>
	public class AddAmazonServer : Form
	{
		/// <summary>True for a publisher, false for a subscriber.</summary>
		public bool PublisherServer { get; set; }
		public ServerInfo ServerInfo { get; private set; }

		private readonly TextBox tb_Endpoint, tb_ClientID, tb_Certificate, tb_Key, tb_Topic;
		private readonly NumericUpDown num_Port;

		public AddAmazonServer()
		{
			Text = "Amazon Web Services IoT";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(520, 230);
			Icon = Properties.Resources.OpcExpert;

			int y = 12;
			TextBox Row(string label, bool browse, string filter = null)
			{
				Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
				var tb = new TextBox { Location = new Point(140, y), Width = browse ? 328 : 368 };
				Controls.Add(tb);
				if (browse)
				{
					var btn = new Button { Text = "...", Location = new Point(474, y - 1), Size = new Size(34, 23) };
					btn.Click += (s, e) =>
					{
						using (var dlg = new OpenFileDialog { Filter = filter })
							if (dlg.ShowDialog(this) == DialogResult.OK) tb.Text = dlg.FileName;
					};
					Controls.Add(btn);
				}
				y += 28;
				return tb;
			}
			tb_Endpoint = Row("Endpoint:", false);
			Controls.Add(new Label { Text = "Port:", Location = new Point(12, y + 3), AutoSize = true });
			num_Port = new NumericUpDown { Location = new Point(140, y), Width = 80, Minimum = 1, Maximum = 65535, Value = 8883 };
			Controls.Add(num_Port);
			y += 28;
			tb_ClientID = Row("Client ID (thing):", false);
			tb_Certificate = Row("Certificate:", true, "Certificates (*.pem.crt;*.crt;*.pem;*.pfx)|*.pem.crt;*.crt;*.pem;*.pfx|All files (*.*)|*.*");
			tb_Key = Row("Private key (PEM):", true, "Private keys (*.pem.key;*.key;*.pem)|*.pem.key;*.key;*.pem|All files (*.*)|*.*");
			tb_Topic = Row("Topic:", false);
			tb_Endpoint.Text = "";
			tb_ClientID.Text = Environment.MachineName;
			tb_Topic.Text = "opcexpert/" + Environment.MachineName;

			var btn_Ok = new Button { Text = "OK", Location = new Point(352, 195), Size = new Size(75, 25) };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(433, 195), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_Ok.Click += btn_Ok_Click;
			Controls.Add(btn_Ok);
			Controls.Add(btn_Cancel);
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
			Load += (s, e) => Text = PublisherServer ? "Publish to Amazon Web Services IoT" : "Subscribe to Amazon Web Services IoT";
		}

		/// <summary>Joins a PEM certificate and its PEM private key into a .pfx (no password).</summary>
		public static void WritePfx(string certificatePem, string keyPem, string pfxPath)
		{
			Org.BouncyCastle.X509.X509Certificate certificate;
			using (var reader = new StreamReader(certificatePem))
				certificate = (Org.BouncyCastle.X509.X509Certificate)new PemReader(reader).ReadObject();
			AsymmetricKeyParameter key;
			using (var reader = new StreamReader(keyPem))
			{
				object read = new PemReader(reader).ReadObject();
				key = read is AsymmetricCipherKeyPair pair ? pair.Private : (AsymmetricKeyParameter)read;
			}
			var store = new Pkcs12StoreBuilder().Build();
			store.SetKeyEntry("certificate", new AsymmetricKeyEntry(key), new[] { new X509CertificateEntry(certificate) });
			Directory.CreateDirectory(Path.GetDirectoryName(pfxPath));
			using (var stream = File.Create(pfxPath))
				store.Save(stream, new char[0], new SecureRandom());
		}

		private void btn_Ok_Click(object sender, EventArgs e)
		{
			string endpoint = tb_Endpoint.Text.Trim();
			if (String.IsNullOrEmpty(endpoint) || Uri.CheckHostName(endpoint) == UriHostNameType.Unknown)
			{
				CustomMessageBox.CustomShowDialog("Please enter the device data endpoint, for example abc123-ats.iot.us-east-1.amazonaws.com");
				return;
			}
			if (String.IsNullOrWhiteSpace(tb_ClientID.Text) || !File.Exists(tb_Certificate.Text))
			{
				CustomMessageBox.CustomShowDialog("Please enter the client id and choose the thing's certificate.");
				return;
			}
			string certificate = tb_Certificate.Text;
			if (!certificate.EndsWith(".pfx", StringComparison.OrdinalIgnoreCase))
			{
				if (!File.Exists(tb_Key.Text))
				{
					CustomMessageBox.CustomShowDialog("Please choose the certificate's private key.");
					return;
				}
				try
				{
					string name = tb_ClientID.Text.Trim();
					foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
					string pfx = Path.Combine(Program.SettingsFolder, "Certificates", name + ".pfx");
					WritePfx(tb_Certificate.Text, tb_Key.Text, pfx);
					certificate = pfx;
				}
				catch (Exception ex)
				{
					CustomMessageBox.CustomShowDialog("The certificate and key could not be read: " + ex.Message);
					return;
				}
			}
			var options = new Dictionary<string, string>
			{
				{ "URL", endpoint },
				{ "Port", ((int)num_Port.Value).ToString() },
				{ "TLS", "true" },
				{ "Certificate", certificate },
				{ "ClientID", tb_ClientID.Text.Trim() },
				{ "DefaultTopic", tb_Topic.Text.Trim() },
				{ "Label", "AWS IoT" },
				{ "SparkplugBFormat", "false" }
			};
			ServerInfo = new ServerInfo
			{
				ProgID = endpoint + ":" + (int)num_Port.Value,
				Description = "AWS IoT " + endpoint,
				Vendor = "Amazon Web Services",
				GUID = endpoint,
				Type = PublisherServer ? ServerType.MQTTPublisher : ServerType.MQTTSubscriber,
				NewOptions = options,
				Options = String.Join(Environment.NewLine, options.Select(o => o.Key + ":" + o.Value)) + Environment.NewLine
			};
			DialogResult = DialogResult.OK;
		}
	}
}
