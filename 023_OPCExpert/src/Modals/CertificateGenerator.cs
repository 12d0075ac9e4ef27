using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Expert_Server_Configuration;
using Opc.Ua;
using Opc.Ua.Security.Certificates;

namespace OPCExpert
{
	/// <summary>
	/// Tools > Certificate Generator: makes a new self-signed application certificate for one of
	/// the installed OPC UA servers (Servers), from the server's application configuration
	/// (subject, application URI, host names) with the key size, hash and lifetime chosen, and
	/// puts it in the server's own certificate store (public part in certs\, with its private key
	/// in private\). The server uses it after its next restart.
	/// </summary>
	public class CertificateGenerator : Form
	{
		/// <summary>The installed OPC UA servers by service name.</summary>
		public Dictionary<string, UAServerManager> Servers
		{
			get { return m_servers; }
			set
			{
				m_servers = value ?? new Dictionary<string, UAServerManager>();
				cmb_Server.Items.Clear();
				cmb_Server.Items.AddRange(m_servers.Keys.OrderBy(k => k).Cast<object>().ToArray());
				if (cmb_Server.Items.Count > 0)
					cmb_Server.SelectedIndex = 0;
			}
		}
		public Action<string, string, object[]> WriteEventLog;
		public Action<string, string, object[]> WriteEventError;

		private Dictionary<string, UAServerManager> m_servers = new Dictionary<string, UAServerManager>();
		private readonly ComboBox cmb_Server, cmb_KeySize, cmb_Hash;
		private readonly TextBox tb_Subject, tb_Uri, tb_Store;
		private readonly NumericUpDown num_Months;

		public CertificateGenerator()
		{
			Text = "Certificate Generator";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(500, 250);
			Icon = Properties.Resources.OpcExpert;

			int y = 12;
			T Row<T>(string label, T control) where T : Control
			{
				Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
				control.Location = new Point(130, y);
				if (control.Width < 100) control.Width = 100;
				Controls.Add(control);
				y += 28;
				return control;
			}
			cmb_Server = Row("Server:", new ComboBox { Width = 358, DropDownStyle = ComboBoxStyle.DropDownList });
			tb_Subject = Row("Subject name:", new TextBox { Width = 358 });
			tb_Uri = Row("Application URI:", new TextBox { Width = 358 });
			tb_Store = Row("Certificate store:", new TextBox { Width = 358, ReadOnly = true });
			cmb_KeySize = Row("Key size:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
			cmb_KeySize.Items.AddRange(new object[] { "1024", "2048", "3072", "4096" });
			cmb_KeySize.SelectedItem = CertificateFactory.DefaultKeySize.ToString();
			if (cmb_KeySize.SelectedIndex < 0) cmb_KeySize.SelectedItem = "2048";
			cmb_Hash = Row("Hash:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
			cmb_Hash.Items.AddRange(new object[] { "SHA256", "SHA384", "SHA512" });
			cmb_Hash.SelectedIndex = 0;
			num_Months = Row("Valid for (months):", new NumericUpDown { Minimum = 1, Maximum = 1200, Value = 300 });
			cmb_Server.SelectedIndexChanged += (s, e) => ShowServer();

			var btn_Create = new Button { Text = "Create", Location = new Point(332, 215), Size = new Size(75, 25) };
			var btn_Close = new Button { Text = "Close", Location = new Point(413, 215), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_Create.Click += btn_Create_Click;
			Controls.Add(btn_Create);
			Controls.Add(btn_Close);
			CancelButton = btn_Close;
		}

		private ApplicationConfiguration SelectedConfiguration
		{
			get
			{
				string name = cmb_Server.SelectedItem as string;
				return name != null && m_servers.TryGetValue(name, out var manager) ? manager?.ServerCreator?.ApplicationConfiguration : null;
			}
		}

		private void ShowServer()
		{
			var config = SelectedConfiguration;
			tb_Subject.Text = config?.SecurityConfiguration?.ApplicationCertificate?.SubjectName ?? (config == null ? "" : "CN=" + config.ApplicationName);
			tb_Uri.Text = config?.ApplicationUri ?? "";
			tb_Store.Text = config?.SecurityConfiguration?.ApplicationCertificate?.StorePath ?? "";
		}

		private void btn_Create_Click(object sender, EventArgs e)
		{
			var config = SelectedConfiguration;
			string server = cmb_Server.SelectedItem as string;
			if (config == null || String.IsNullOrEmpty(tb_Store.Text))
			{
				CustomMessageBox.CustomShowDialog("The server's configuration names no certificate store.");
				return;
			}
			try
			{
				Cursor = Cursors.WaitCursor;
				X509Certificate2 certificate = Create(config, tb_Subject.Text, tb_Uri.Text, ushort.Parse(cmb_KeySize.SelectedItem.ToString()),
					new HashAlgorithmName(cmb_Hash.SelectedItem.ToString()), (int)num_Months.Value);
				string privatefile = Store(tb_Store.Text, certificate);
				config.SecurityConfiguration.ApplicationCertificate.SubjectName = tb_Subject.Text;
				config.SecurityConfiguration.ApplicationCertificate.Thumbprint = certificate.Thumbprint;
				config.SecurityConfiguration.ApplicationCertificate.Certificate = certificate;
				WriteEventLog?.Invoke(server, "Created the certificate {0} ({1}) in {2}", new object[] { certificate.Subject, certificate.Thumbprint, privatefile });
				CustomMessageBox.CustomShowDialog("Created the certificate " + certificate.Subject + Environment.NewLine + "Thumbprint " + certificate.Thumbprint +
					Environment.NewLine + Environment.NewLine + "Restart " + server + " to use it.");
			}
			catch (Exception ex)
			{
				WriteEventError?.Invoke(server, "The certificate could not be created: {0}", new object[] { ex.Message });
				CustomMessageBox.CustomShowDialog("The certificate could not be created: " + ex.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>A self-signed application certificate with the server's URI and host names.</summary>
		public static X509Certificate2 Create(ApplicationConfiguration config, string subject, string applicationUri, ushort keySize, HashAlgorithmName hash, int months)
		{
			IList<string> domains = config.GetServerDomainNames();
			if (domains.Count == 0)
				domains = new List<string> { System.Net.Dns.GetHostName() };
			DateTime notBefore = DateTime.UtcNow.AddDays(-1);
			return CertificateBuilder.Create(subject)
				.AddExtension(new X509SubjectAltNameExtension(applicationUri, domains))
				.SetNotBefore(notBefore)
				.SetNotAfter(notBefore.AddMonths(months))
				.SetHashAlgorithm(hash)
				.SetRSAKeySize(keySize)
				.CreateForRSA();
		}

		/// <summary>Adds the certificate to the store and writes its private key beside it; returns that file.</summary>
		public static string Store(string storePath, X509Certificate2 certificate)
		{
			using (ICertificateStore store = new DirectoryCertificateStore(storePath))
				store.Add(certificate).Wait();
			string folder = Path.Combine(Utils.GetAbsoluteDirectoryPath(storePath, true, false, true), "private");
			Directory.CreateDirectory(folder);
			string name = (certificate.GetNameInfo(X509NameType.SimpleName, false) ?? "cert") + " [" + certificate.Thumbprint + "].pfx";
			foreach (char c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			string file = Path.Combine(folder, name);
			File.WriteAllBytes(file, certificate.Export(X509ContentType.Pfx));
			return file;
		}
	}
}
