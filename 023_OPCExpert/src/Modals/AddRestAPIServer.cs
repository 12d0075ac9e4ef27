/*
 * Shows a modal dialog that collects the settings for one REST API server entry and returns them
 * as a ServerInfo whose NewOptions dictionary holds string keys and values. The Publisher flag
 * must be set before the form loads, because Load reads it once to pick a mode. Publisher mode
 * locks the port, SSL, test, timeout and request controls and fills the attribute grid. Subscriber
 * mode offers a list of ports and disables the grid. GetServerOptions turns the controls into
 * options for both the OK button and the connection test. The test runs on a worker thread while a
 * second thread shows a marquee progress dialog; the worker closes that dialog and reports a
 * diagnosis built from a TCP probe and an ICMP ping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;

using CommonInterfaces;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;

using Debugging;
using Resources;

namespace OPCExpert.Modals
{
	public class AddRestAPIServer : Form
	{
		/// <summary>
		/// Backing field for ServerInfo; it stays unset until the OK handler finishes without an
		/// exception, so callers should read it only after DialogResult.OK.
		/// </summary>
		private ServerInfo serverinfo;
		/// <summary>
		/// Assigned only by the parameterised constructor; with the parameterless one it stays
		/// null, the URL list gets no BrowsePath entry and the connection test hands null to
		/// RestApiServer.
		/// </summary>
		private EComputer Computer;
		/// <summary>
		/// Replaced on every connection test and then shared by the UI thread, the worker thread
		/// and the thread that shows the dialog.
		/// </summary>
		private CustomProgressBar ProgressBar;
		/// <summary>
		/// Read by ShowProgress after the progress dialog closes, to decide whether to abort the
		/// test thread.
		/// </summary>
		private bool _progress_bar_cancelled = false;
		object gb_attributes;
		private System.ComponentModel.IContainer components = null;
		private Button btn_ok;
		private Button btn_cancel;
		private TabControl tab_options;
		private TabPage tab_properties;
		private ComboBox cmb_port;
		private Label lb_port;
		private Label lb_computer;
		private ComboBox cmb_URL;
		private TabPage tab_advance_options;
		private GroupBox gb_options;
		private NumericUpDown nud_buffer_total;
		private Label label9;
		private Label label8;
		private Label label10;
		private NumericUpDown nud_data_per;
		private NumericUpDown nud_update_rate;
		private CheckBox cb_enable_buffer;
		private GroupBox groupBox1;
		private GroupBox gb_test_connection;
		private Button btn_publish_test;
		private Button btn_connect_test;
		private TabPage tabPage1;
		private GroupBox gb_request;
		private CheckBox cb_ssl;
		private CheckBox cb_async_write;
		private CheckBox cb_async_read;
		private GroupBox groupBox2;
		private Label label3;
		private Button btn_certificate_browse;
		private TextBox tb_certificate;
		private ToolTip toolTip1;
		private TabPage tabPage2;
		private GroupBox gb_timeouts;
		private Label label6;
		private NumericUpDown nud_write_timeout;
		private Label label5;
		private NumericUpDown nud_read_timeout;
		private Label label4;
		private NumericUpDown nud_browse_timeout;
		private NumericUpDown nud_ping_frequency;
		private Label label1;
		private Label label2;
		private NumericUpDown nud_ping_timeout;
		private CheckBox cb_read_report_by_exception;
		private TabPage tabPage3;
		private CheckBox cb_user_fenvovo_attributes;
		private DataGridView dgv_attributes;
		private DataGridViewCheckBoxColumn col_checkbox;
		private DataGridViewTextBoxColumn col_attribute_fixed;
		private DataGridViewTextBoxColumn col_json_attribute;

		public ServerInfo ServerInfo
		{
			get { return serverinfo; }
			set { serverinfo = value; }
		}

		/// <summary>
		/// Read in Load to choose the layout and again in GetServerOptions, so it must not change
		/// while the dialog is open.
		/// </summary>
		public bool Publisher { get; set; } = false;

		/// <summary>
		/// Passes straight through to the checkbox; changing the value raises CheckedChanged, which
		/// greys out or restores the attribute grid.
		/// </summary>
		public bool UseFenvovoAttribute
		{
			get { return cb_user_fenvovo_attributes.Checked; }
			set { cb_user_fenvovo_attributes.Checked = value; }
		}

		public string DefaultEndPoint { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public AddRestAPIServer()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public AddRestAPIServer(EComputer parent)
			: this()
		{
			// Chained through this() so the controls exist before Computer is stored.
			Computer = parent;
		}

		private void AddRestAPIServer_Load(object sender, EventArgs e)
		{
			try
			{
				this.Icon = Properties.Resources.OpcExpert;

				if (Computer != null)
				{
					cmb_URL.Items.Add(Computer.BrowsePath);
					cmb_URL.SelectedIndex = 0;
				}

				if (Publisher)
				{
					this.cmb_port.Enabled = false;
					this.cb_ssl.Enabled = false;

					// cmb_URL is sorted, so when BrowsePath was added above, SelectedIndex 0
					// selects whichever of the two entries sorts first, not necessarily the one
					// just added.
					this.cmb_URL.Items.Add((string.IsNullOrEmpty(DefaultEndPoint)) ? "http://" + System.Environment.MachineName + ":57080" : DefaultEndPoint);
					this.cmb_URL.SelectedIndex = 0;

					this.gb_test_connection.Enabled = false;

					// The certificate controls are enabled by hand here because tb_certificate
					// starts disabled in the designer and cb_ssl, whose handler normally toggles
					// them, is disabled in this mode.
					this.groupBox2.Enabled = true;
					this.tb_certificate.Enabled = true;
					this.btn_certificate_browse.Enabled = true;

					this.gb_options.Enabled = false;
					this.gb_timeouts.Enabled = false;
					this.gb_request.Enabled = false;

					// The grid is filled only here, and GetAttributes is only reached in publisher
					// mode, so the empty grid in subscriber mode is never read.
					PopulateDataGridView();
				}
				else
				{
					// The suggestions are integers, but later code reads cmb_port.Text, so a port
					// the user types is used the same way.
					this.cmb_port.Items.Add(80);
					this.cmb_port.Items.Add(443);
					this.cmb_port.Items.Add(57080);
					this.cmb_port.Items.Add(57443);
					// Writes 57080 into the edit box rather than selecting a list item, so the 443
					// check in cmb_port_SelectedIndexChanged is not triggered.
					cmb_port.SelectedText = "57080";
					this.cb_user_fenvovo_attributes.Enabled = false;
					this.dgv_attributes.Enabled = false;
				}

				this.CenterToParent();
			}
			catch (Exception ex)
			{
				LogTrace.WriteError(ex);
			}
		}

		/// <summary>
		/// btn_ok has no designer DialogResult, so the form stays open after a failed validation;
		/// assigning DialogResult.OK below is what closes the modal form.
		/// </summary>
		private void btn_ok_Click(object sender, EventArgs e)
		{
			try
			{
				ServerInfo information = default;

				// Validate
				if (string.IsNullOrEmpty(this.cmb_URL.Text))
				{
					CustomMessageBox.CustomShowDialog("Please enter a URL");
					return;
				}

				// An exception here is logged and the dialog stays open with ServerInfo unchanged;
				// for example, a publisher URL that is not absolute makes the Uri constructor
				// throw.
				information = GetServerOptions();

				this.DialogResult = DialogResult.OK;
				this.ServerInfo = information;
			}
			catch (Exception ex)
			{
				LogTrace.WriteError(ex);
			}
		}

		/// <summary>
		/// Builds a new ServerInfo on every call from the current control values and changes
		/// nothing on the form, so the OK handler and the connection test can both call it.
		/// </summary>
		private ServerInfo GetServerOptions()
		{
			ServerInfo information = new ServerInfo();
			information.NewOptions = new Dictionary<string, string>();

			// Server
			information.NewOptions["HostAddress"] = this.cmb_URL.Text;
			// When no certificate is entered, GetCertificatePath supplies the first .pfx file in
			// the machine default store, or null; a missing store folder makes GetFiles throw.
			information.NewOptions["CertificatePath"] = (string.IsNullOrEmpty(tb_certificate.Text)) ? GetCertificatePath() : tb_certificate.Text;
			if (Publisher)
			{
				information.ProgID = new Uri(cmb_URL.Text).ToString();
				information.NewOptions["URL"] = information.ProgID;
			}
			else
			{
				information.ProgID = string.Format("{0}://{1}:{2}",
					((this.cb_ssl.Checked) ? "https" : "http"),
					this.cmb_URL.Text,
					this.cmb_port.Text
					).ToLower();
				information.NewOptions["URL"] = information.ProgID;
				information.NewOptions["Port"] = this.cmb_port.Text;
				information.NewOptions["SSL"] = this.cb_ssl.Checked.ToString();

				information.NewOptions["PingFrequency"] = nud_ping_frequency.Value.ToString();
				information.NewOptions["PingTimeout"] = nud_ping_timeout.Value.ToString();

				information.NewOptions["WriteAsync"] = cb_async_write.Checked.ToString();
				information.NewOptions["ReadAsync"] = cb_async_read.Checked.ToString();

				information.NewOptions["BrowseTimeout"] = nud_browse_timeout.Value.ToString();
				information.NewOptions["ReadTimeout"] = nud_read_timeout.Value.ToString();
				information.NewOptions["WriteTimeout"] = nud_write_timeout.Value.ToString();

				information.NewOptions["ReadByException"] = cb_read_report_by_exception.Checked.ToString();
			}

			if (Publisher)
			{
				// With Fenvovo attributes, no "<Name>Attribute" keys are written at all. Otherwise
				// every grid row writes one.
				if (cb_user_fenvovo_attributes.Checked)
				{
					// In this branch only ServiceType marks the attribute scheme; no per-attribute
					// keys are added.
					information.NewOptions["ServiceType"] = RestApiServer.Type.FenvovoPublisher.ToString();
				}
				else
				{
					GetAttributes(information);
					information.NewOptions["ServiceType"] = RestApiServer.Type.Publisher.ToString();
				}
			}
			else
			{
				information.NewOptions["ServiceType"] = RestApiServer.Type.Subscriber.ToString();
			}

			// The type is set after all options, so every return path carries RestAPI.
			information.Type = ServerType.RestAPI;
			return information;
		}

		/// <summary>
		/// Puts the progress dialog at this form's top-left corner plus half its size; a form at
		/// (100,200) that is 496x288 gives (348,344).
		/// </summary>
		private void InitializeProgressBar()
		{
			ProgressBar = new CustomProgressBar();
			ProgressBar.SetStyle(ProgressBarStyle.Marquee);
			ProgressBar.SetLocation(this.Location.X + this.Width / 2, this.Location.Y + this.Height / 2);
		}

		/// <summary>
		/// Called from the worker thread; when InvokeRequired is true, the label update is
		/// marshalled to the thread that owns the progress dialog.
		/// </summary>
		private void UpdateProgressBarStatus(string message)
		{
			if (ProgressBar.InvokeRequired)
			{
				ProgressBar.Invoke(new MethodInvoker(() =>
				{
					ProgressBar.SetLabel(message);
				}));
			}
			else
			{
				if (ProgressBar != null)
				{
					ProgressBar.SetLabel(message);
				}
			}
		}

		/// <summary>
		/// Runs on its own thread; ShowDialog blocks that thread until the worker thread closes the
		/// dialog, and only after that is the cancel flag checked.
		/// </summary>
		private void ShowProgress(CustomProgressBar pBar, Thread test_thread)
		{
			DialogResult dr = pBar.ShowDialog();
			if (dr == DialogResult.OK)
			{

			}
			else if (dr == DialogResult.Cancel)
			{

			}

			// Stop the thread
			if (_progress_bar_cancelled)
			{
				try
				{
					test_thread.Abort();
					Console.WriteLine("{0} | AddAzureServer: Test thread aborted", DateTime.Now.ToString());
				}
				catch (Exception ex)
				{
					LogTrace.WriteError(ex);
				}
			}
		}

		/// <summary>
		/// Returns the first file that CertificateHelper.IsPfx accepts by name, in the order
		/// GetFiles lists them, or null when none matches.
		/// </summary>
		private string GetCertificatePath()
		{
			string path = Path.Combine(Program.ResourceFolder, @"CertificateStores\MachineDefault\private");
			DirectoryInfo info = new DirectoryInfo(path);

			foreach (FileInfo fileInfo in info.GetFiles())
			{
				if (CertificateHelper.IsPfx(fileInfo.Name))
				{
					return fileInfo.FullName;
				}
			}

			return null;
		}

		/// <summary>
		/// Picking 443 switches SSL on; picking any other port leaves the checkbox as it was, so
		/// choosing 80 afterwards does not clear it.
		/// </summary>
		private void cmb_port_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.cmb_port.Text == 443.ToString())
			{
				this.cb_ssl.Checked = true;
			}
		}

		/// <summary>
		/// The options are read on the UI thread before any thread starts, because the worker must
		/// not touch the form's controls; the dialog thread starts first so the dialog usually
		/// exists by the time the worker finishes.
		/// </summary>
		private void btn_connect_test_Click(object sender, EventArgs e)
		{
			try
			{
				InitializeProgressBar();

				// Get the parameters
				ServerInfo server_options = GetServerOptions();

				// Start the thread
				Thread connection_thread = new Thread(() => RestApiConnectionTestThread(ProgressBar, server_options));
				Thread t1 = new Thread(() => ShowProgress(ProgressBar, connection_thread));
				t1.Start();
				connection_thread.Start();
			}
			catch (Exception ex)
			{
				LogTrace.WriteError(ex);
				CustomMessageBox.CustomShowDialog(ex.Message);
			}
		}

		/// <summary>
		/// Returns true when a TCP connection opens, then disposes it at once; only SocketException
		/// is caught, so other errors, such as a port out of range, reach the caller.
		/// </summary>
		public static bool PortPing(string hostUri, int portNumber)
		{
			try
			{
				using (var client = new TcpClient(hostUri, portNumber))
				{
					return true;
				}
			}
			catch (SocketException)
			{
				CustomMessageBox.CustomShowDialog("Error pinging host:'" + hostUri + ":" + portNumber.ToString() + "'");
				return false;
			}
		}

		/// <summary>
		/// The order of steps is connect, diagnose on failure, close the progress dialog,
		/// disconnect, then show the result, so the message box never appears under the still-open
		/// progress dialog.
		/// </summary>
		private void RestApiConnectionTestThread(CustomProgressBar progress_bar, ServerInfo server_info)
		{
			bool progress_closed = false;
			try
			{
				string message = server_info.ProgID;
				// Needs the Port and HostAddress keys, which only the subscriber branch of
				// GetServerOptions writes; a missing key throws into the catch below.
				UpdateProgressBarStatus("Checking port " + server_info.NewOptions["Port"] + " on computer \"" + server_info.NewOptions["HostAddress"] + "\"");
				RestApiServer api_test = new RestApiServer(Computer, server_info.ProgID, server_info.NewOptions);
				api_test.Connect();
				if (api_test.Connected)
				{
					message = string.Format("Connection was successful and authorized by \"{0}\" on port {1}", server_info.NewOptions["HostAddress"], server_info.NewOptions["Port"]);
				}
				else
				{
					UpdateProgressBarStatus(string.Format("Attempting to ping \"{0}\" on port {1}", server_info.NewOptions["HostAddress"], server_info.NewOptions["Port"]));
					// Convert.ToInt32 throws on port text that is not numeric, and the outer catch
					// then shows that exception message.
					if (PortPing(server_info.NewOptions["HostAddress"], Convert.ToInt32(server_info.NewOptions["Port"])))
					{
						message = "Problem: OPC Expert was able to reach \"" + server_info.NewOptions["HostAddress"] + "\" but no application is listening on port " + server_info.NewOptions["Port"]
							+ "\n\nCause: Either a Restful API Server is not running on \"" + server_info.NewOptions["HostAddress"] + "\", or a Restful API Server is not listening to port " + server_info.NewOptions["Port"]
							+ "\n\nRecommended action: Ensure a Restful API Server is running on \"" + server_info.NewOptions["HostAddress"] + "\" and configure it to listen to port " + server_info.NewOptions["Port"];
					}
					else
					{
						// Reached when the TCP probe fails; the ICMP ping then separates an
						// unreachable host from a blocked port.
						message = PingTest(server_info.NewOptions["HostAddress"], server_info.NewOptions["Port"]);
					}
				}

				// Polls every 100 ms until the dialog's window handle exists, so that Close acts
				// on a dialog that is already shown rather than one still being created.
				progress_bar.SetMax();
				while (!progress_bar.IsHandleCreated) Thread.Sleep(100);
				progress_bar.Close();
				progress_closed = true;
				// Marks a normal finish for the progress dialog; the dialog thread is still
				// blocked in ShowDialog until Close takes effect.
				progress_bar.bCanceled = false;
				progress_bar.DialogResult = DialogResult.OK;

				api_test.Disconnect();

				// Passing this as owner ties the result box to the dialog even though the call
				// comes from the worker thread.
				CustomMessageBox.CustomShowDialog(message, "Connection test", this);
			}
			catch (Exception ex)
			{
				LogTrace.WriteError(ex);
				// Closing the progress dialog or showing the message can throw in turn, and this
				// inner catch keeps that from escaping the thread.
				try
				{
					// progress_closed stops a second Close when the exception came after the
					// dialog was already closed, for example from Disconnect.
					if (!progress_closed)
					{
						while (!progress_bar.IsHandleCreated) Thread.Sleep(100);
						progress_bar.Close();
					}

					CustomMessageBox.CustomShowDialog(ex.Message, "Connection test", this);
				}
				catch (Exception inner)
				{
					LogTrace.WriteError(inner);
				}
			}
		}

		/// <summary>
		/// Creates a new ToolTip on each call and replaces toolTip1; the balloon appears 30 px in
		/// from the control's right edge and 32 px above its top, for 10000 ms.
		/// </summary>
		private void ShowBaloonTip(Control control, string text)
		{
			this.toolTip1 = new System.Windows.Forms.ToolTip();
			this.toolTip1.ShowAlways = true;
			this.toolTip1.IsBalloon = true;
			this.toolTip1.Show(text, control, new System.Drawing.Point(control.Width - 30, -32), 10000);
		}

		/// <summary>
		/// Tells only a timeout apart from every other outcome; any exception, such as a host name
		/// that cannot be resolved, gives the same text as a timeout.
		/// </summary>
		public string PingTest(string url, string port)
		{
			string test_results;
			try
			{
				Ping request = new Ping();
				PingReply reply = request.Send(url);
				string status = GetIPStatusMessage(reply.Status);

				// Matches the TimedOut text from GetIPStatusMessage without its final period, so
				// the two strings must be kept in step.
				if (status.Contains("The ICMP echo Reply was not received within the allotted time"))
				{
					test_results = "Problem: OPC Expert could not reach \"" + url + "\" on port " + port
						+ "\n\nCause: Either IP address and port combination is incorrect or a firewall is blocking communication"
						+ "\n\nRecommended action: Ensure the IP address and/or port number are correct and firewalls are deactivated";
				}
				else
				{
					test_results = "Problem: OPC Expert was able to reach \"" + url + "\" but was unable to communicate on port " + port
						+ "\n\nCause: A firewall is probably blocking communication to \"" + url + "\" on port " + port
						+ "\n\nRecommended action: Ensure to open(allow) communication to \"" + url + "\" on port " + port;
				}

			}
			catch (Exception)
			{
				test_results = "Problem: OPC Expert could not reach \"" + url + "\" on port " + port
						+ "\n\nCause: Either IP address and port combination is incorrect or a firewall is blocking communication"
						+ "\n\nRecommended action: Ensure the IP address and/or port number are correct and firewalls are deactivated";
			}

			return test_results;
		}

		/// <summary>
		/// Statuses not listed here, such as PacketTooBig, return an empty string, which PingTest
		/// treats as "reached but blocked on the port".
		/// </summary>
		private string GetIPStatusMessage(IPStatus status)
		{
			switch (status)
			{
				case IPStatus.BadDestination:
					return "The ICMP echo request failed because the destination IP address cannot receive ICMP echo requests.";

				case IPStatus.BadHeader:
					return "The ICMP echo request failed because the header is invalid.";

				case IPStatus.BadOption:
					return "The ICMP echo request failed because it contains an invalid option.";

				case IPStatus.BadRoute:
					return "The ICMP echo request failed because there is no valid route between the source and destination computers.";

				case IPStatus.DestinationHostUnreachable:
					return "The ICMP echo request failed because the destination computer is not reachable.";

				case IPStatus.DestinationNetworkUnreachable:
					return "The ICMP echo request failed because the network that contains the destination computer is not reachable.";

				case IPStatus.DestinationPortUnreachable:
					return "The ICMP echo request failed because the port on the destination computer is not available.";

				case IPStatus.DestinationProtocolUnreachable:
					return "The ICMP echo request failed because the destination computer that is specified in an ICMP echo message is not reachable, because it does not support the packet's protocol. This value applies only to IPv4.";

				case IPStatus.DestinationUnreachable:
					return "The ICMP echo request failed because the destination computer that is specified in an ICMP echo message is not reachable; the exact cause of problem is unknown.";

				case IPStatus.HardwareError:
					return "The ICMP echo request failed because of a hardware error.";

				case IPStatus.IcmpError:
					return "The ICMP echo request failed because of an ICMP protocol error.";

				case IPStatus.NoResources:
					return "The ICMP echo request failed because of insufficient network resources.";

				case IPStatus.Success:
					return "The ICMP echo request succeeded; an ICMP echo reply was received.";

				case IPStatus.TimedOut:
					return "The ICMP echo Reply was not received within the allotted time.";

				case IPStatus.TimeExceeded:
					return "The ICMP echo request failed because its Time to Live (TTL) value reached zero, causing the forwarding node (router or gateway) to discard the packet.";
			}
			return "";
		}

		private void btn_publish_test_Click(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Starts in the folder of the current certificate path when that folder exists, or on the
		/// desktop when the box is empty; a file is accepted only if
		/// CertificateHelper.IsCertificate approves it, and otherwise the text is left unchanged
		/// and a balloon tip is shown.
		/// </summary>
		private void btn_certificate_browse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog open = new OpenFileDialog())
			{
				if (!string.IsNullOrEmpty(tb_certificate.Text))
				{
					string path = Path.GetDirectoryName(tb_certificate.Text);
					if (Directory.Exists(path))
					{
						open.InitialDirectory = path;
					}
				}
				else
				{
					open.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}

				open.Filter = "Certificates (*.der,*.cer,*.crt,*.pem)|*.der;*.cer;*.crt|All files (*.*)|*.*";
				if (open.ShowDialog() == DialogResult.OK)
				{
					if (CertificateHelper.IsCertificate(open.FileName))
					{
						tb_certificate.Text = open.FileName;
					}
					else
					{
						ShowBaloonTip(tb_certificate, "File selected is not a valid X509Certificate extension");
					}
				}
			}
		}

		/// <summary>
		/// Also runs when choosing port 443 checks SSL in code; in publisher mode cb_ssl is
		/// disabled, so the certificate controls keep the state Load gave them.
		/// </summary>
		private void cb_ssl_CheckedChanged(object sender, EventArgs e)
		{
			tb_certificate.Enabled = this.cb_ssl.Checked;
			btn_certificate_browse.Enabled = this.cb_ssl.Checked;
		}

		/// <summary>
		/// When checked, the grid is greyed out and GetServerOptions skips it in favour of the
		/// FenvovoPublisher service type.
		/// </summary>
		private void cb_user_fenvovo_attributes_CheckedChanged(object sender, EventArgs e)
		{
			if (cb_user_fenvovo_attributes.Checked)
			{
			}

			EnableDataGridView(!cb_user_fenvovo_attributes.Checked);
		}

		/// <summary>
		/// Greys the header cells and the first three cells of each row with LightGray when
		/// disabled; Color.Empty hands those cells back to the grid's default colours. Each row
		/// must have at least the three designer columns.
		/// </summary>
		private void EnableDataGridView(bool enable)
		{
			dgv_attributes.Enabled = enable;
			Color bgcolor = (enable) ? Color.Empty : Color.LightGray;
			for (int c = 0; c < dgv_attributes.Columns.Count; c++)
			{
				DataGridViewColumn column = dgv_attributes.Columns[c];
				column.HeaderCell.Style.BackColor = bgcolor;
			}

			for (int r = 0; r < dgv_attributes.Rows.Count; r++)
			{
				DataGridViewRow row = dgv_attributes.Rows[r];
				row.Cells[0].Style.BackColor = bgcolor;
				row.Cells[1].Style.BackColor = bgcolor;
				row.Cells[2].Style.BackColor = bgcolor;
			}
		}

		private void SetFenvovoAttributes()
		{
			SetDataGridViewRow(false, "Alias", "");
			SetDataGridViewRow(false, "Datatype", "");
			SetDataGridViewRow(false, "Description", "");
			SetDataGridViewRow(true, "ItemID", "ID");
			SetDataGridViewRow(false, "Name", "");
			SetDataGridViewRow(false, "Path", "");
			SetDataGridViewRow(true, "Quality", "q");
			SetDataGridViewRow(true, "SourceTimestamp", "t");
			SetDataGridViewRow(false, "ServerTimestamp", "");
			SetDataGridViewRow(true, "Value", "v");
			SetDataGridViewRow(false, "Writeable", "");
		}

		/// <summary>
		/// Adds eleven rows, with ItemID, Quality, SourceTimestamp and Value enabled by default;
		/// ItemID maps to "ID" and every other row maps to its own name. Called once from Load,
		/// since a second call would add duplicate rows.
		/// </summary>
		private void PopulateDataGridView()
		{
			AddDataGridViewRow(false, "Alias", "Alias");
			AddDataGridViewRow(false, "Datatype", "Datatype");
			AddDataGridViewRow(false, "Description", "Description");
			AddDataGridViewRow(true, "ItemID", "ID");
			AddDataGridViewRow(false, "Name", "Name");
			AddDataGridViewRow(false, "Path", "Path");
			AddDataGridViewRow(true, "Quality", "Quality");
			AddDataGridViewRow(true, "SourceTimestamp", "SourceTimestamp");
			AddDataGridViewRow(false, "ServerTimestamp", "ServerTimestamp");
			AddDataGridViewRow(true, "Value", "Value");
			AddDataGridViewRow(false, "Writeable", "Writeable");

		}

		/// <summary>
		/// The array order must match the column order: enable checkbox, fixed item attribute, JSON
		/// attribute.
		/// </summary>
		private void AddDataGridViewRow(bool enabled, string name, string attribute)
		{
			this.dgv_attributes.Rows.Add(new object[] { enabled, name, attribute });
		}

		private void SetDataGridViewRow(bool enabled, string name, string attribute)
		{
			for (int r = 0; r < dgv_attributes.Rows.Count; r++)
			{
				DataGridViewRow row = dgv_attributes.Rows[r];
				string attribute_value = row.Cells[1].Value as string;
				if (attribute_value != null && attribute_value == name)
				{
					row.Cells[0].Value = enabled;
					row.Cells[1].Value = name;
					row.Cells[2].Value = attribute;
				}
			}
		}

		/// <summary>
		/// Writes one key per row, named after the item attribute plus "Attribute"; for example, a
		/// checked Quality row gives NewOptions["QualityAttribute"] = "Quality", and an unchecked
		/// row stores an empty string.
		/// </summary>
		private void GetAttributes(ServerInfo information)
		{
			for (int r = 0; r < dgv_attributes.Rows.Count; r++)
			{
				DataGridViewRow row = dgv_attributes.Rows[r];

				// The type test treats a check cell that does not hold a bool as unchecked,
				// instead of failing on the cast.
				if (row.Cells[0].Value is bool && (bool)row.Cells[0].Value == true)
				{
					information.NewOptions[row.Cells[1].Value as string + "Attribute"] = row.Cells[2].Value.ToString();
				}
				else
				{
					information.NewOptions[row.Cells[1].Value as string + "Attribute"] = string.Empty;
				}
			}
		}

		/// <summary>
		/// Disposes the designer container, which owns toolTip1 as created in InitializeComponent,
		/// before the base form's own cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the five tabs and their controls; the starting states matter to the code above:
		/// tb_certificate, the buffer group and the Publish button start disabled, and every
		/// timeout box accepts 1000 to 100000.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btn_ok = new System.Windows.Forms.Button();
			this.btn_cancel = new System.Windows.Forms.Button();
			this.tab_options = new System.Windows.Forms.TabControl();
			this.tab_properties = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.btn_certificate_browse = new System.Windows.Forms.Button();
			this.tb_certificate = new System.Windows.Forms.TextBox();
			this.gb_test_connection = new System.Windows.Forms.GroupBox();
			this.btn_publish_test = new System.Windows.Forms.Button();
			this.btn_connect_test = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.cb_ssl = new System.Windows.Forms.CheckBox();
			this.cmb_URL = new System.Windows.Forms.ComboBox();
			this.cmb_port = new System.Windows.Forms.ComboBox();
			this.lb_computer = new System.Windows.Forms.Label();
			this.lb_port = new System.Windows.Forms.Label();
			this.tab_advance_options = new System.Windows.Forms.TabPage();
			this.gb_options = new System.Windows.Forms.GroupBox();
			this.nud_buffer_total = new System.Windows.Forms.NumericUpDown();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.nud_data_per = new System.Windows.Forms.NumericUpDown();
			this.nud_update_rate = new System.Windows.Forms.NumericUpDown();
			this.cb_enable_buffer = new System.Windows.Forms.CheckBox();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.gb_request = new System.Windows.Forms.GroupBox();
			this.cb_read_report_by_exception = new System.Windows.Forms.CheckBox();
			this.cb_async_write = new System.Windows.Forms.CheckBox();
			this.cb_async_read = new System.Windows.Forms.CheckBox();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.gb_timeouts = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.nud_write_timeout = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.nud_read_timeout = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.nud_browse_timeout = new System.Windows.Forms.NumericUpDown();
			this.nud_ping_frequency = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.nud_ping_timeout = new System.Windows.Forms.NumericUpDown();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.dgv_attributes = new System.Windows.Forms.DataGridView();
			this.col_checkbox = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.col_attribute_fixed = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.col_json_attribute = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.cb_user_fenvovo_attributes = new System.Windows.Forms.CheckBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.tab_options.SuspendLayout();
			this.tab_properties.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.gb_test_connection.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.tab_advance_options.SuspendLayout();
			this.gb_options.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_buffer_total)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_data_per)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_update_rate)).BeginInit();
			this.tabPage1.SuspendLayout();
			this.gb_request.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.gb_timeouts.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_write_timeout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_read_timeout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_browse_timeout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_ping_frequency)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_ping_timeout)).BeginInit();
			this.tabPage3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgv_attributes)).BeginInit();
			this.SuspendLayout();
			// 
			// btn_ok
			// 
			this.btn_ok.Location = new System.Drawing.Point(312, 214);
			this.btn_ok.Name = "btn_ok";
			this.btn_ok.Size = new System.Drawing.Size(75, 23);
			this.btn_ok.TabIndex = 1;
			this.btn_ok.Text = "&OK";
			this.btn_ok.UseVisualStyleBackColor = true;
			this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
			// 
			// btn_cancel
			// 
			this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btn_cancel.Location = new System.Drawing.Point(393, 214);
			this.btn_cancel.Name = "btn_cancel";
			this.btn_cancel.Size = new System.Drawing.Size(75, 23);
			this.btn_cancel.TabIndex = 2;
			this.btn_cancel.Text = "&Cancel";
			this.btn_cancel.UseVisualStyleBackColor = true;
			// 
			// tab_options
			// 
			this.tab_options.Controls.Add(this.tab_properties);
			this.tab_options.Controls.Add(this.tab_advance_options);
			this.tab_options.Controls.Add(this.tabPage1);
			this.tab_options.Controls.Add(this.tabPage2);
			this.tab_options.Controls.Add(this.tabPage3);
			this.tab_options.Location = new System.Drawing.Point(12, 12);
			this.tab_options.Name = "tab_options";
			this.tab_options.SelectedIndex = 0;
			this.tab_options.Size = new System.Drawing.Size(456, 196);
			this.tab_options.TabIndex = 0;
			// 
			// tab_properties
			// 
			this.tab_properties.Controls.Add(this.groupBox2);
			this.tab_properties.Controls.Add(this.gb_test_connection);
			this.tab_properties.Controls.Add(this.groupBox1);
			this.tab_properties.Location = new System.Drawing.Point(4, 22);
			this.tab_properties.Name = "tab_properties";
			this.tab_properties.Padding = new System.Windows.Forms.Padding(3);
			this.tab_properties.Size = new System.Drawing.Size(448, 170);
			this.tab_properties.TabIndex = 0;
			this.tab_properties.Text = "Properties";
			this.tab_properties.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.btn_certificate_browse);
			this.groupBox2.Controls.Add(this.tb_certificate);
			this.groupBox2.Location = new System.Drawing.Point(3, 108);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(438, 55);
			this.groupBox2.TabIndex = 2;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Authentication";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(6, 23);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(57, 13);
			this.label3.TabIndex = 0;
			this.label3.Text = "C&ertificate:";
			// 
			// btn_certificate_browse
			// 
			this.btn_certificate_browse.Location = new System.Drawing.Point(377, 18);
			this.btn_certificate_browse.Name = "btn_certificate_browse";
			this.btn_certificate_browse.Size = new System.Drawing.Size(55, 23);
			this.btn_certificate_browse.TabIndex = 2;
			this.btn_certificate_browse.Text = "...";
			this.btn_certificate_browse.UseVisualStyleBackColor = true;
			this.btn_certificate_browse.Click += new System.EventHandler(this.btn_certificate_browse_Click);
			// 
			// tb_certificate
			// 
			this.tb_certificate.Enabled = false;
			this.tb_certificate.Location = new System.Drawing.Point(69, 20);
			this.tb_certificate.Name = "tb_certificate";
			this.tb_certificate.Size = new System.Drawing.Size(302, 20);
			this.tb_certificate.TabIndex = 1;
			// 
			// gb_test_connection
			// 
			this.gb_test_connection.Controls.Add(this.btn_publish_test);
			this.gb_test_connection.Controls.Add(this.btn_connect_test);
			this.gb_test_connection.Location = new System.Drawing.Point(320, 9);
			this.gb_test_connection.Name = "gb_test_connection";
			this.gb_test_connection.Size = new System.Drawing.Size(121, 93);
			this.gb_test_connection.TabIndex = 1;
			this.gb_test_connection.TabStop = false;
			this.gb_test_connection.Text = "Test";
			// 
			// btn_publish_test
			// 
			this.btn_publish_test.Enabled = false;
			this.btn_publish_test.Location = new System.Drawing.Point(6, 48);
			this.btn_publish_test.Name = "btn_publish_test";
			this.btn_publish_test.Size = new System.Drawing.Size(109, 23);
			this.btn_publish_test.TabIndex = 1;
			this.btn_publish_test.Text = "&Publish";
			this.btn_publish_test.UseVisualStyleBackColor = true;
			this.btn_publish_test.Click += new System.EventHandler(this.btn_publish_test_Click);
			// 
			// btn_connect_test
			// 
			this.btn_connect_test.Location = new System.Drawing.Point(6, 19);
			this.btn_connect_test.Name = "btn_connect_test";
			this.btn_connect_test.Size = new System.Drawing.Size(109, 23);
			this.btn_connect_test.TabIndex = 0;
			this.btn_connect_test.Text = "Co&nnection";
			this.btn_connect_test.UseVisualStyleBackColor = true;
			this.btn_connect_test.Click += new System.EventHandler(this.btn_connect_test_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.cb_ssl);
			this.groupBox1.Controls.Add(this.cmb_URL);
			this.groupBox1.Controls.Add(this.cmb_port);
			this.groupBox1.Controls.Add(this.lb_computer);
			this.groupBox1.Controls.Add(this.lb_port);
			this.groupBox1.Location = new System.Drawing.Point(3, 9);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(311, 93);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "HTTP Server";
			// 
			// cb_ssl
			// 
			this.cb_ssl.AutoSize = true;
			this.cb_ssl.Location = new System.Drawing.Point(170, 53);
			this.cb_ssl.Name = "cb_ssl";
			this.cb_ssl.Size = new System.Drawing.Size(46, 17);
			this.cb_ssl.TabIndex = 4;
			this.cb_ssl.Text = "&SSL";
			this.cb_ssl.UseVisualStyleBackColor = true;
			this.cb_ssl.CheckedChanged += new System.EventHandler(this.cb_ssl_CheckedChanged);
			// 
			// cmb_URL
			// 
			this.cmb_URL.AllowDrop = true;
			this.cmb_URL.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.cmb_URL.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cmb_URL.FormattingEnabled = true;
			this.cmb_URL.Location = new System.Drawing.Point(44, 24);
			this.cmb_URL.Name = "cmb_URL";
			this.cmb_URL.Size = new System.Drawing.Size(240, 21);
			this.cmb_URL.Sorted = true;
			this.cmb_URL.TabIndex = 1;
			// 
			// cmb_port
			// 
			this.cmb_port.FormattingEnabled = true;
			this.cmb_port.Location = new System.Drawing.Point(44, 51);
			this.cmb_port.Name = "cmb_port";
			this.cmb_port.Size = new System.Drawing.Size(120, 21);
			this.cmb_port.TabIndex = 3;
			this.cmb_port.SelectedIndexChanged += new System.EventHandler(this.cmb_port_SelectedIndexChanged);
			// 
			// lb_computer
			// 
			this.lb_computer.AutoSize = true;
			this.lb_computer.Location = new System.Drawing.Point(6, 27);
			this.lb_computer.Name = "lb_computer";
			this.lb_computer.Size = new System.Drawing.Size(32, 13);
			this.lb_computer.TabIndex = 0;
			this.lb_computer.Text = "&URL:";
			// 
			// lb_port
			// 
			this.lb_port.AutoSize = true;
			this.lb_port.Location = new System.Drawing.Point(6, 53);
			this.lb_port.Name = "lb_port";
			this.lb_port.Size = new System.Drawing.Size(29, 13);
			this.lb_port.TabIndex = 2;
			this.lb_port.Text = "&Port:";
			// 
			// tab_advance_options
			// 
			this.tab_advance_options.Controls.Add(this.gb_options);
			this.tab_advance_options.Location = new System.Drawing.Point(4, 22);
			this.tab_advance_options.Name = "tab_advance_options";
			this.tab_advance_options.Padding = new System.Windows.Forms.Padding(3);
			this.tab_advance_options.Size = new System.Drawing.Size(448, 170);
			this.tab_advance_options.TabIndex = 1;
			this.tab_advance_options.Text = "Options";
			this.tab_advance_options.UseVisualStyleBackColor = true;
			// 
			// gb_options
			// 
			this.gb_options.Controls.Add(this.nud_buffer_total);
			this.gb_options.Controls.Add(this.label9);
			this.gb_options.Controls.Add(this.label8);
			this.gb_options.Controls.Add(this.label10);
			this.gb_options.Controls.Add(this.nud_data_per);
			this.gb_options.Controls.Add(this.nud_update_rate);
			this.gb_options.Controls.Add(this.cb_enable_buffer);
			this.gb_options.Enabled = false;
			this.gb_options.Location = new System.Drawing.Point(6, 6);
			this.gb_options.Name = "gb_options";
			this.gb_options.Size = new System.Drawing.Size(346, 128);
			this.gb_options.TabIndex = 2;
			this.gb_options.TabStop = false;
			this.gb_options.Text = "&Buffer";
			// 
			// nud_buffer_total
			// 
			this.nud_buffer_total.Enabled = false;
			this.nud_buffer_total.Location = new System.Drawing.Point(261, 45);
			this.nud_buffer_total.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.nud_buffer_total.Name = "nud_buffer_total";
			this.nud_buffer_total.Size = new System.Drawing.Size(74, 20);
			this.nud_buffer_total.TabIndex = 2;
			this.nud_buffer_total.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_buffer_total.Value = new decimal(new int[] { 10000, 0, 0, 0 });
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(12, 49);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(185, 13);
			this.label9.TabIndex = 1;
			this.label9.Text = "&Number of updates to buffer (per item)";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(12, 101);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(203, 13);
			this.label8.TabIndex = 5;
			this.label8.Text = "&Maximum number of data updates per call";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(12, 75);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(243, 13);
			this.label10.TabIndex = 3;
			this.label10.Text = "&Fastest update rate to MQTT Broker (milliseconds)";
			// 
			// nud_data_per
			// 
			this.nud_data_per.Enabled = false;
			this.nud_data_per.Location = new System.Drawing.Point(261, 97);
			this.nud_data_per.Name = "nud_data_per";
			this.nud_data_per.Size = new System.Drawing.Size(74, 20);
			this.nud_data_per.TabIndex = 6;
			this.nud_data_per.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_data_per.Value = new decimal(new int[] { 20, 0, 0, 0 });
			// 
			// nud_update_rate
			// 
			this.nud_update_rate.Enabled = false;
			this.nud_update_rate.Location = new System.Drawing.Point(261, 71);
			this.nud_update_rate.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.nud_update_rate.Name = "nud_update_rate";
			this.nud_update_rate.Size = new System.Drawing.Size(74, 20);
			this.nud_update_rate.TabIndex = 4;
			this.nud_update_rate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_update_rate.Value = new decimal(new int[] { 1000, 0, 0, 0 });
			// 
			// cb_enable_buffer
			// 
			this.cb_enable_buffer.AutoSize = true;
			this.cb_enable_buffer.Checked = true;
			this.cb_enable_buffer.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_enable_buffer.Location = new System.Drawing.Point(15, 19);
			this.cb_enable_buffer.Name = "cb_enable_buffer";
			this.cb_enable_buffer.Size = new System.Drawing.Size(184, 17);
			this.cb_enable_buffer.TabIndex = 0;
			this.cb_enable_buffer.Text = "Buffer data during disconnections";
			this.cb_enable_buffer.UseVisualStyleBackColor = true;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.gb_request);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(448, 170);
			this.tabPage1.TabIndex = 2;
			this.tabPage1.Text = "Requests";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// gb_request
			// 
			this.gb_request.Controls.Add(this.cb_read_report_by_exception);
			this.gb_request.Controls.Add(this.cb_async_write);
			this.gb_request.Controls.Add(this.cb_async_read);
			this.gb_request.Location = new System.Drawing.Point(6, 6);
			this.gb_request.Name = "gb_request";
			this.gb_request.Size = new System.Drawing.Size(278, 96);
			this.gb_request.TabIndex = 0;
			this.gb_request.TabStop = false;
			this.gb_request.Text = "Requests";
			// 
			// cb_read_report_by_exception
			// 
			this.cb_read_report_by_exception.AutoSize = true;
			this.cb_read_report_by_exception.Checked = true;
			this.cb_read_report_by_exception.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_read_report_by_exception.Location = new System.Drawing.Point(6, 65);
			this.cb_read_report_by_exception.Name = "cb_read_report_by_exception";
			this.cb_read_report_by_exception.Size = new System.Drawing.Size(194, 17);
			this.cb_read_report_by_exception.TabIndex = 2;
			this.cb_read_report_by_exception.Text = "Report by &Exception Read Request";
			this.cb_read_report_by_exception.UseVisualStyleBackColor = true;
			// 
			// cb_async_write
			// 
			this.cb_async_write.AutoSize = true;
			this.cb_async_write.Location = new System.Drawing.Point(6, 19);
			this.cb_async_write.Name = "cb_async_write";
			this.cb_async_write.Size = new System.Drawing.Size(169, 17);
			this.cb_async_write.TabIndex = 0;
			this.cb_async_write.Text = "Asynchronous &Write Requests";
			this.cb_async_write.UseVisualStyleBackColor = true;
			// 
			// cb_async_read
			// 
			this.cb_async_read.AutoSize = true;
			this.cb_async_read.Location = new System.Drawing.Point(6, 42);
			this.cb_async_read.Name = "cb_async_read";
			this.cb_async_read.Size = new System.Drawing.Size(165, 17);
			this.cb_async_read.TabIndex = 1;
			this.cb_async_read.Text = "Asynchronous &Read Request";
			this.cb_async_read.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.gb_timeouts);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(448, 170);
			this.tabPage2.TabIndex = 3;
			this.tabPage2.Text = "Timeouts";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// gb_timeouts
			// 
			this.gb_timeouts.Controls.Add(this.label6);
			this.gb_timeouts.Controls.Add(this.nud_write_timeout);
			this.gb_timeouts.Controls.Add(this.label5);
			this.gb_timeouts.Controls.Add(this.nud_read_timeout);
			this.gb_timeouts.Controls.Add(this.label4);
			this.gb_timeouts.Controls.Add(this.nud_browse_timeout);
			this.gb_timeouts.Controls.Add(this.nud_ping_frequency);
			this.gb_timeouts.Controls.Add(this.label1);
			this.gb_timeouts.Controls.Add(this.label2);
			this.gb_timeouts.Controls.Add(this.nud_ping_timeout);
			this.gb_timeouts.Location = new System.Drawing.Point(6, 6);
			this.gb_timeouts.Name = "gb_timeouts";
			this.gb_timeouts.Size = new System.Drawing.Size(365, 158);
			this.gb_timeouts.TabIndex = 0;
			this.gb_timeouts.TabStop = false;
			this.gb_timeouts.Text = "Timeouts:";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(6, 131);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(172, 13);
			this.label6.TabIndex = 8;
			this.label6.Text = "Write request timeout (milliseconds)";
			// 
			// nud_write_timeout
			// 
			this.nud_write_timeout.Location = new System.Drawing.Point(193, 129);
			this.nud_write_timeout.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.nud_write_timeout.Minimum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.nud_write_timeout.Name = "nud_write_timeout";
			this.nud_write_timeout.Size = new System.Drawing.Size(74, 20);
			this.nud_write_timeout.TabIndex = 9;
			this.nud_write_timeout.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_write_timeout.Value = new decimal(new int[] { 10000, 0, 0, 0 });
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(6, 105);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(173, 13);
			this.label5.TabIndex = 6;
			this.label5.Text = "Read request timeout (milliseconds)";
			// 
			// nud_read_timeout
			// 
			this.nud_read_timeout.Location = new System.Drawing.Point(193, 103);
			this.nud_read_timeout.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.nud_read_timeout.Minimum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.nud_read_timeout.Name = "nud_read_timeout";
			this.nud_read_timeout.Size = new System.Drawing.Size(74, 20);
			this.nud_read_timeout.TabIndex = 7;
			this.nud_read_timeout.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_read_timeout.Value = new decimal(new int[] { 10000, 0, 0, 0 });
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 79);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(182, 13);
			this.label4.TabIndex = 4;
			this.label4.Text = "Browse request timeout (milliseconds)";
			// 
			// nud_browse_timeout
			// 
			this.nud_browse_timeout.Location = new System.Drawing.Point(193, 77);
			this.nud_browse_timeout.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.nud_browse_timeout.Minimum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.nud_browse_timeout.Name = "nud_browse_timeout";
			this.nud_browse_timeout.Size = new System.Drawing.Size(74, 20);
			this.nud_browse_timeout.TabIndex = 5;
			this.nud_browse_timeout.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_browse_timeout.Value = new decimal(new int[] { 20000, 0, 0, 0 });
			// 
			// nud_ping_frequency
			// 
			this.nud_ping_frequency.Location = new System.Drawing.Point(193, 25);
			this.nud_ping_frequency.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.nud_ping_frequency.Minimum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.nud_ping_frequency.Name = "nud_ping_frequency";
			this.nud_ping_frequency.Size = new System.Drawing.Size(74, 20);
			this.nud_ping_frequency.TabIndex = 1;
			this.nud_ping_frequency.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_ping_frequency.Value = new decimal(new int[] { 5000, 0, 0, 0 });
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(181, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Ping request frequency (milliseconds)";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 53);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(176, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Ping response timeout (milliseconds)";
			// 
			// nud_ping_timeout
			// 
			this.nud_ping_timeout.Location = new System.Drawing.Point(193, 51);
			this.nud_ping_timeout.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.nud_ping_timeout.Minimum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.nud_ping_timeout.Name = "nud_ping_timeout";
			this.nud_ping_timeout.Size = new System.Drawing.Size(74, 20);
			this.nud_ping_timeout.TabIndex = 3;
			this.nud_ping_timeout.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_ping_timeout.Value = new decimal(new int[] { 2000, 0, 0, 0 });
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.dgv_attributes);
			this.tabPage3.Controls.Add(this.cb_user_fenvovo_attributes);
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage3.Size = new System.Drawing.Size(448, 170);
			this.tabPage3.TabIndex = 4;
			this.tabPage3.Text = "Attributes";
			this.tabPage3.UseVisualStyleBackColor = true;
			// 
			// dgv_attributes
			// 
			this.dgv_attributes.AllowUserToAddRows = false;
			this.dgv_attributes.AllowUserToDeleteRows = false;
			this.dgv_attributes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dgv_attributes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.col_checkbox,
				this.col_attribute_fixed,
				this.col_json_attribute});
			this.dgv_attributes.Location = new System.Drawing.Point(3, 29);
			this.dgv_attributes.Name = "dgv_attributes";
			this.dgv_attributes.RowHeadersVisible = false;
			this.dgv_attributes.Size = new System.Drawing.Size(442, 135);
			this.dgv_attributes.TabIndex = 1;
			// 
			// col_checkbox
			// 
			this.col_checkbox.HeaderText = "Enable";
			this.col_checkbox.Name = "col_checkbox";
			this.col_checkbox.Width = 50;
			// 
			// col_attribute_fixed
			// 
			this.col_attribute_fixed.HeaderText = "Item Attribute";
			this.col_attribute_fixed.Name = "col_attribute_fixed";
			this.col_attribute_fixed.ReadOnly = true;
			this.col_attribute_fixed.Width = 185;
			// 
			// col_json_attribute
			// 
			this.col_json_attribute.HeaderText = "Json Attribute";
			this.col_json_attribute.Name = "col_json_attribute";
			this.col_json_attribute.Width = 185;
			// 
			// cb_user_fenvovo_attributes
			// 
			this.cb_user_fenvovo_attributes.AutoSize = true;
			this.cb_user_fenvovo_attributes.Location = new System.Drawing.Point(6, 6);
			this.cb_user_fenvovo_attributes.Name = "cb_user_fenvovo_attributes";
			this.cb_user_fenvovo_attributes.Size = new System.Drawing.Size(115, 17);
			this.cb_user_fenvovo_attributes.TabIndex = 0;
			this.cb_user_fenvovo_attributes.Text = "&Fenvovo Attributes";
			this.cb_user_fenvovo_attributes.UseVisualStyleBackColor = true;
			this.cb_user_fenvovo_attributes.CheckedChanged += new System.EventHandler(this.cb_user_fenvovo_attributes_CheckedChanged);
			// 
			// AddRestAPIServer
			// 
			this.AcceptButton = this.btn_ok;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btn_cancel;
			this.ClientSize = new System.Drawing.Size(480, 249);
			this.Controls.Add(this.tab_options);
			this.Controls.Add(this.btn_ok);
			this.Controls.Add(this.btn_cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddRestAPIServer";
			this.Text = "Add OPC Rest API Server";
			this.Load += new System.EventHandler(this.AddRestAPIServer_Load);
			this.tab_options.ResumeLayout(false);
			this.tab_properties.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.gb_test_connection.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.tab_advance_options.ResumeLayout(false);
			this.gb_options.ResumeLayout(false);
			this.gb_options.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_buffer_total)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_data_per)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_update_rate)).EndInit();
			this.tabPage1.ResumeLayout(false);
			this.gb_request.ResumeLayout(false);
			this.gb_request.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			this.gb_timeouts.ResumeLayout(false);
			this.gb_timeouts.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_write_timeout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_read_timeout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_browse_timeout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_ping_frequency)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_ping_timeout)).EndInit();
			this.tabPage3.ResumeLayout(false);
			this.tabPage3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgv_attributes)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
