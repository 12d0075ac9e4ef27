/*
 * Collects MQTT broker settings for a new publisher or subscriber connection and turns them into a
 * ServerInfo whose Options string holds one "Key:value" line per setting. The constructors seed
 * state: the parent computer and publisher flag, or an existing subscriber's URL, credentials,
 * port and TLS flag. The Load handler fills the combo boxes and QoS defaults, and many change
 * handlers keep dependent controls and the sample topic in step. The two test buttons run a broker
 * probe on a worker thread while a second thread shows a modal progress bar, then turn the
 * broker's reply into a readable diagnosis. Ctrl+O, Ctrl+S and dropping an .xml file load or save
 * the control values in an XML file kept in a Dialogs folder beside the assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using static CommonInterfaces.Utilities;
using System.IO;
using System.Xml;
using System.Reflection;
using CommonInterfaces.Modals;

namespace OPCExpert
{
	public partial class AddMqttServer : Form
	{
		/// <summary>
		/// Computer node passed to the add constructor and used as the owner of every
		/// MqttServerPublisher built for a test; the edit constructor leaves it null.
		/// </summary>
		private Resources.EComputer _Parent;
		/// <summary>
		/// Exposes the result stored by btn_Ok_Click. It is null until OK succeeds, and assignments
		/// through the setter are discarded.
		/// </summary>
		public ServerInfo ServerInfo
		{
			get { return serverinfo; }
			set { }
		}
		/// <summary>
		/// Set only by the edit constructor. Load tests it for null to choose between the
		/// new-server branch and the edit branch.
		/// </summary>
		private Resources.EServer _CurrentServer;
		/// <summary>
		/// Each test click replaces this with a fresh bar from InitializeProgressBar.
		/// UpdateProgressBarStatus does nothing while it is null.
		/// </summary>
		private CustomProgressBar ProgressBar;
		/// <summary>
		/// Filled by the add constructor with known servers of the matching MQTT type.
		/// </summary>
		private List<ServerInfo> DefaultServers = new List<ServerInfo>();
		private ServerInfo serverinfo;
		/// <summary>
		/// Decides the ServerType written by GetServerOptions and, in Load, which publisher-only
		/// controls are enabled.
		/// </summary>
		private bool bPublisher = false;
		private bool bupdating = false;
		/// <summary>
		/// Shared by the test worker threads and the ShowProgress thread. A worker sets it true
		/// when it throws and false when it finishes normally, and ShowProgress reads it after the
		/// progress dialog closes to decide whether to abort the worker.
		/// </summary>
		private bool _progress_bar_cancelled = false;

		/// <summary>
		/// InitializeComponent runs first because every later step, including
		/// AddKnownServersToComboBoxes, relies on the controls existing.
		/// </summary>
		public AddMqttServer(Resources.EComputer _Computer, bool _bPublisher)
		{
			InitializeComponent();
			_Parent = _Computer;
			bPublisher = _bPublisher;
			// The known server list is loaded for the computer's BrowsePath. The two filters below
			// keep only entries whose Type matches the publisher flag and whose GUID is not empty.
			List<ServerInfo> servers = CommonInterfaces.Utilities.LoadKnownOPCServers(CommonInterfaces.Utilities.GetKnownServers(), _Computer.BrowsePath);
			//filter by publisher or subscriber
			if (_bPublisher)
				servers = servers.Where(s => s.Type == ServerType.MQTTPublisher).ToList();
			else
				servers = servers.Where(s => s.Type == ServerType.MQTTSubscriber).ToList();

			//Removing unsupported servers
			servers.RemoveAll(s => string.IsNullOrEmpty(s.GUID));
			DefaultServers = servers;
			AddKnownServersToComboBoxes();
		}


		#region Edit

		/// <summary>
		/// Edit path. Only an MqttServerSubscriber fills the Properties tab; any other EServer
		/// leaves the designer defaults. _Parent stays null and bPublisher stays false.
		/// </summary>
		public AddMqttServer(Resources.EServer _serv)
		{
			InitializeComponent();
			_CurrentServer = _serv;

			if (_CurrentServer is Resources.MqttServerSubscriber)
			{
				//fill this parameters with current server setup
				Resources.MqttServerSubscriber temp_server = _CurrentServer as Resources.MqttServerSubscriber;
				cmb_URL.Text = temp_server.Url;
				tb_Password.Text = temp_server.Password;
				tb_Username.Text = temp_server.Username;
				// The port goes in as plain text. No list items exist yet, and the edit branch of
				// Load does not add any.
				cmb_port.Text = temp_server.Port.ToString();
				cb_TLS.Checked = temp_server.TLS;
			}
		}

		#endregion

		/// <summary>
		/// With an empty URL the handler only shows a message. DialogResult stays unset and btn_Ok
		/// has no DialogResult of its own, so the dialog stays open for correction.
		/// </summary>
		private void btn_Ok_Click(object sender, EventArgs e)
		{
			ServerInfo info = new ServerInfo();
			if (string.IsNullOrEmpty(cmb_URL.Text))
			{
				MessageBox.Show("Please enter a server Url.");
			}
			else
			{
				// GetServerOptions reads SelectedItem of the three QoS boxes, which Load has
				// already set, so it can be called safely from here.
				info = GetServerOptions();
				// Setting DialogResult closes the modal form only after this handler returns, so
				// serverinfo is stored before the caller can read ServerInfo.
				DialogResult = DialogResult.OK;
				serverinfo = info;
			}
		}

		private void btn_Cancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		#region Form Loaded Event
		/// <summary>
		/// Both branches add the QoS items "0", "1" and "2" and select one. Only the new-server
		/// branch fills the URL and port lists and maps stored QoS defaults onto the boxes.
		/// </summary>
		private void AddDAServer_Load(object sender, EventArgs e)
		{
			if (_CurrentServer == null)
			{
				// Setting the prefix raises tb_preffix_TextChanged, which syncs the SparkplugB box
				// and the group field and rebuilds the sample topic.
				tb_preffix.Text = "spBv1.0/";
				// Topic creation, subscriber writing and item naming are enabled only when the
				// dialog was opened for a publisher.
				gb_topic_creation.Enabled = bPublisher;
				cb_enable_subscriber_write.Enabled = bPublisher;
				gb_item_property.Enabled = bPublisher;
				cmb_URL.Select();
				// With this box disabled, checkBox1_CheckedChanged always keeps the three buffer
				// numbers disabled, whatever the check state; the Buffer group is also disabled in
				// the designer.
				cb_enable_buffer.Enabled = false;
				cb_TLS.Checked = false;
				//default demo Node
				cmb_URL.Items.Add("test.mosquitto.org");
				// cmb_URL is Sorted, so these entries appear alphabetically, not in the order they
				// are added. Choosing one raises cmb_URL_SelectedIndexChanged, which may preset
				// the port and credentials.
				cmb_URL.Items.Add("MQTT");
				//default global IP address
				cmb_URL.Items.Add("203.0.113.10");
				cmb_URL.Items.Add("203.0.113.20");

				cmb_port.Items.Add("1883");
				cmb_port.Items.Add("1885");
				cmb_port.Items.Add("8883");
				// Index 0 is "1883". Selecting it raises cmb_port_SelectedIndexChanged, which
				// clears TLS because the text is not "8883".
				cmb_port.SelectedIndex = 0;

				//QoS setup
				//Birth certificate QoS
				cb_qos_birth.Items.Add("0");
				cb_qos_birth.Items.Add("1");
				cb_qos_birth.Items.Add("2");
				// Stored values 0, 2 and 4 select the list entries "0", "1" and "2"; any other
				// value selects "1". For example, a stored 2 shows as "1".
				switch(Resources.MQTT.BirthCertificateQoS)
				{
					case 0: { cb_qos_birth.SelectedItem = "0"; break; }
					case 2: { cb_qos_birth.SelectedItem = "1"; break; }
					case 4: { cb_qos_birth.SelectedItem = "2"; break; }
					default: { cb_qos_birth.SelectedItem = "1"; break; }
				}

				//Publish QoS
				cb_qos_publish.Items.Add("0");
				cb_qos_publish.Items.Add("1");
				cb_qos_publish.Items.Add("2");
				// Publish QoS uses the same mapping as the birth certificate: 0, 2 and 4 become
				// "0", "1" and "2", and anything else becomes "1".
				switch(Resources.MQTT.PublishQoS)
				{
					case 0: { cb_qos_publish.SelectedItem = "0"; break; }
					case 2: { cb_qos_publish.SelectedItem = "1"; break; }
					case 4: { cb_qos_publish.SelectedItem = "2"; break; }
					default: { cb_qos_publish.SelectedItem = "1"; break; }
				}

				//Subscribe QoS
				cb_qos_subscribe.Items.Add("0");
				cb_qos_subscribe.Items.Add("1");
				cb_qos_subscribe.Items.Add("2");
				// Subscribe QoS maps 0, 1 and 2 directly, with "1" as the fallback. The selection
				// raises cb_qos_subscribe_SelectedIndexChanged, which flashes a one-second
				// tooltip.
				switch(Resources.MQTT.SubscribeQoS)
				{
					case 0: { cb_qos_subscribe.SelectedItem = "0"; break; }
					case 1: { cb_qos_subscribe.SelectedItem = "1"; break; }
					case 2: { cb_qos_subscribe.SelectedItem = "2"; break; }
					default: { cb_qos_subscribe.SelectedItem = "1"; break; }
				}
			}
			else
			{
				// After the edit constructor bPublisher is false, so these negated assignments
				// leave the publisher-only controls enabled in edit mode.
				gb_topic_creation.Enabled = !bPublisher;
				cb_enable_subscriber_write.Enabled = !bPublisher;
				gb_item_property.Enabled = !bPublisher;
				cmb_URL.Select();
				cb_enable_buffer.Enabled = false;
				// Without a trailing slash the prefix splits into one segment, so
				// tb_preffix_TextChanged leaves the group field untouched.
				tb_preffix.Text = "spBv1.0";

				//QoS setup
				//Birth certificate QoS
				cb_qos_birth.Items.Add("0");
				cb_qos_birth.Items.Add("1");
				cb_qos_birth.Items.Add("2");

				//Publish QoS
				cb_qos_publish.Items.Add("0");
				cb_qos_publish.Items.Add("1");
				cb_qos_publish.Items.Add("2");

				//Subscribe QoS
				cb_qos_subscribe.Items.Add("0");
				cb_qos_subscribe.Items.Add("1");
				cb_qos_subscribe.Items.Add("2");
				// Edit mode always starts the three QoS boxes at "1"; the stored Resources.MQTT
				// defaults are not read here.
				cb_qos_birth.SelectedItem = "1";
				cb_qos_publish.SelectedItem = "1";
				cb_qos_subscribe.SelectedItem = "1";
			}
			///////////////////////////// Tool Tips

			toolTip1.SetToolTip(nud_buffer_total, "Number of data updates (per item) OPC Expert stores in case of disconnection from MQTT broker." + Environment.NewLine +
				"For example, when storing 10,000 updates, arriving at 1 update per second, OPC Expert stores" + Environment.NewLine +
				"almost 3 hours of data per item without any data loss.");
			toolTip1.SetToolTip(nud_update_rate, "OPC Expert use this rate to ensure it does not overwhelm MQTT servers For example, when this rate is" + Environment.NewLine +
				"1 second and an item updates 10 times per second, OPC Expert sends 10 updates only once per second." + Environment.NewLine +
				"When an item updates once every 15 seconds, OPC Expert sends one update every 15 seconds.");
			// This tooltip's figures follow from dividing the buffer by the batch size: 10,000
			// buffered updates sent 20 per call takes 500 calls.
			toolTip1.SetToolTip(nud_data_per, "Number of updates to send with each call when catching up from lost connections." + Environment.NewLine +
				"For example, when this option is set to 20 and OPC Expert has 10,000 updates to send," + Environment.NewLine +
				"OPC Expert will catch up after 500 updates (almost 10 minutes by default)." + Environment.NewLine + Environment.NewLine +
				"This number affects all items. Therefore, when 5 items have 10,000 updates in the buffer," + Environment.NewLine +
				"OPC Expert will still take only 500 updates to catch up. Keep this number low to ensure " + Environment.NewLine +
				"MQTT updates remain small and efficient.");
		}


		#endregion

		private void AddKnownServersToComboBoxes()
		{ }

		private void cmb_ClassID_SelectedIndexChanged(object sender, EventArgs e)
		{ }

		private void cmb_Vendor_SelectedIndexChanged(object sender, EventArgs e)
		{ }

		private void cmb_Descriptions_SelectedIndexChanged(object sender, EventArgs e)
		{ }

		/// <summary>
		/// Back closes the modal form with Retry, a result distinct from OK and Cancel, so the
		/// caller can tell the three outcomes apart.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Retry;
		}

		/// <summary>
		/// Every test gets a new marquee bar. It is placed at the middle point of this form: for a
		/// form at (100,100) that is 600 wide and 330 high, that point is (400,265).
		/// </summary>
		private void InitializeProgressBar()
		{
			ProgressBar = new CustomProgressBar();
			ProgressBar.Text = "Connecting to MQTT Broker";
			ProgressBar.SetStyle(ProgressBarStyle.Marquee);
			ProgressBar.SetLocation(Location.X + Width / 2, Location.Y + Height / 2);
		}

		/// <summary>
		/// Connection test. The port is recovered from the Options text: each line is split on ':',
		/// and the first line whose key is "port" in any case gives its second part. So "Port:1883"
		/// yields "1883", and no such line yields "N/A".
		/// </summary>
		private void btn_connect_test_Click(object sender, EventArgs e)
		{
			ServerInfo server_info = GetServerOptions();
			var lines = from string s in server_info.Options.Split(new string[] { Environment.NewLine }, StringSplitOptions.None) select s.Split(':');
			var linesWithPort = lines.Where(c => c[0].ToLower() == "port");
			string port = linesWithPort.Any() ? linesWithPort.First()[1] : "N/A";
			UpdateProgressBarStatus("Checking port " + port + " on computer \"" + server_info.ProgID + "\"");
			// This instance is used here only to log a failure to start the threads;
			// ConnectionTestThread builds its own from the same ServerInfo.
			Resources.MqttServerPublisher test_server = new Resources.MqttServerPublisher(_Parent, server_info, server_info.Options);

			try
			{
				InitializeProgressBar();

				// One thread does the network work. The other blocks in the progress bar's
				// ShowDialog and can abort the worker afterwards. Unlike the topic test, neither
				// thread is marked as background.
				Thread connection_thread = new Thread(() => { ConnectionTestThread(server_info, ProgressBar, test_server); });
				Thread t = new Thread(() => { ShowProgress(ProgressBar, connection_thread); });
				// The progress thread starts first so the dialog can create its handle; the worker
				// later polls IsHandleCreated before it closes the bar.
				t.Start();
				connection_thread.Start();
			}
			catch (Exception ex)
			{
				test_server.WriteLog("btn_connect_test_Click: " + ex.Message);
			}
		}

		/// <summary>
		/// ShowDialog returns when the bar is closed, by the worker or by the user. The worker's
		/// state is judged only after that, through the shared flag.
		/// </summary>
		private void ShowProgress(CustomProgressBar pBar, Thread test_thread)
		{
			pBar.ShowDialog();
			if (_progress_bar_cancelled)
			{
				try
				{
					// Abort is attempted only when the worker reported failure. Any exception it
					// raises is written to the console and swallowed.
					test_thread.Abort();
					Console.WriteLine(DateTime.Now.ToString() + " | AddMqttServer: Test thread aborted");
				}
				catch (Exception ex)
				{
					Console.WriteLine("ShowProgress: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Runs ConnectionTest and sorts the result into three tiers: the port answered and the
		/// message names the host, the port answered without naming it, or the port did not answer.
		/// The last tier falls back to an ICMP ping. The chosen text is shown in a message box
		/// centred on the form, and the test connection is then dropped.
		/// </summary>
		private void ConnectionTestThread(ServerInfo server_info, CustomProgressBar progress_bar, Resources.MqttServerPublisher test_server)
		{
			try
			{
				var lines = from string s in server_info.Options.Split(new string[] { Environment.NewLine }, StringSplitOptions.None) select s.Split(':');
				var linesWithPort = lines.Where(c => c[0].ToLower() == "port");
				string port = linesWithPort.Any() ? linesWithPort.First()[1] : "N/A";
				UpdateProgressBarStatus("Checking port " + port + " on computer \"" + server_info.ProgID + "\"");

				// This replaces the parameter, so the catch block below logs through this instance
				// once construction has succeeded.
				test_server = new Resources.MqttServerPublisher(_Parent, server_info, server_info.Options);
				// ConnectionTest fills ConnectMessage and PortPingSuccess, which drive every
				// branch below.
				test_server.ConnectionTest();
				UpdateProgressBarStatus("Received response from \"" + server_info.ProgID + "\" on port " + port + ". Checking if server supports MQTT...");
				string response = test_server.ConnectMessage;
				CustomMessageBox message_box;

				if (test_server.PortPingSuccess)
				{
					// A message that contains the host name is treated as a broker reply. The
					// specific "Connection Refused, ..." phrases are tested before the bare
					// "Connection Refused" because the bare phrase matches all of them. An
					// unmatched reply with three or more colon-separated parts keeps only the
					// third: "a:b:c:d" gives "c". Unmatched messages in the other branch are shown
					// unchanged.
					if (response.Contains(server_info.ProgID))
					{
						// test server responded with MQTT message of op code 32 (Connection acknowledgement)
						if (response.Contains("Connection Refused, unacceptable protocol version"))
							response = "Problem: OPC Expert received a response from MQTT broker but the connection was refused\n\nCause: The Server does not support the level of the MQTT protocol requested by the Client\n\nRecommended action: Ensure broker supports MQTT 3.1.1 (protocol level 4)";
						else if (response.Contains("Connection Refused, indentifier rejected"))
							response = "Problem: OPC Expert received a response from MQTT broker but the connection was refused\n\nCause: The Client identifier is correct UTF-8 but not allower by the Server\n\nRecommended action: Ensure broker allows UTF-8 encoding";
						else if (response.Contains("Connection Refused, Server unavailable"))
							response = "Problem: OPC Expert received a response from MQTT broker but the connection was refused\n\nCause: The Network Connection has been made but the MQTT service is unavailable\n\nRecommended action: Ensure broker is available for connections";
						else if (response.Contains("Connection Refused, bad username or password"))
							response = "Problem: OPC Expert received a response from MQTT broker but the connection was refused\n\nCause: The data in the username or password field/s is/are malformed\n\nRecommended action: Ensure username and/or password are correct";
						else if (response.Contains("Connection Refused"))
							response = "Problem: OPC Expert received a response from MQTT broker but the connection was refused\n\nCause: The Client is not authorized to connect\n\nRecommended action: Ensure username and/or password are correct.";
						else if (response.Contains("Connection accepted"))
							response = "Connection was accepted and authorized by \"" + server_info.ProgID + "\" on port " + port;
						else
							response = response.Split(':').Count()>2?response.Split(':')[2]:response;
					}
					else
					{
						//test server did not respond with a test code
						//Server is MQTT compliant but no MQTT broker is running
						if (response.Contains("No connection could be made because the target machine actively refused it"))
							response = "Problem: OPC Expert was able to reach \"" + server_info.ProgID + "\" but no application is listening to port " + port + "\n\nCause: Either MQTT broker is not running on \"" + server_info.ProgID + "\", or MQTT broker is not listening to port " + port + "\n\nRecommended action: Ensure MQTT broker is running on \"" + server_info.ProgID + "\"  and configure it to listen to port " + port;
						else if (response.Contains("Unable to read data from the transport connection") || response.Contains("Application does not speak MQTT"))
							response = "Problem: OPC Expert was able to reach \"" + server_info.ProgID + "\" on port " + port+ ", but could not communicate properly\n\nCause: The MQTT broker(application) on \"" + server_info.ProgID + "\" and port " + port + " may or may not be MQTT compliant. \"" + server_info.ProgID + "\" may also not support TLS\n\nRecommended action: Ensure the MQTT broker properly supports MQTT";
						else if (response.Contains("The remote certificate is invalid according to the validation procedure"))
							response = "Problem: OPC Expert received a response from MQTT broker but encountered a security problem\n\nCause: Opc Expert does not recognize MQTT broker's certificate\n\nRecommended action: Ensure the broker is recognized by Opc Expert";
						else if (response.Contains("Unable to write data to the transport connection: An existing connection was forcibly closed by the remote host"))
							response = "Problem: OPC Expert was able to reach \"" + server_info.ProgID + "\" on port " + port + ", but could not communicate properly\n\nCause: The MQTT broker(application) on \"" + server_info.ProgID + "\" and port " + port + " may or may not be MQTT compliant. \"" + server_info.ProgID + "\" may also not support TLS\n\nRecommended action: Ensure the MQTT broker properly supports MQTT";
					}
				}
				//test server did not respond
				//Server does not support MQTT | Port could be closed | Firewall could be blocking
				else
				{
					//tried to send a ping
					try
					{
						// The ping tells an unreachable host apart from a reachable host whose
						// port is closed or filtered.
						Ping ping = new Ping();
						// This removes every leading copy of the stream prefix, so the progress
						// label shows only the error text.
						response = TrimStart(response, "MqttNetworkStream: Initialize: ");
						response = response +", attempting to ping \"" + server_info.ProgID + "\"";
						UpdateProgressBarStatus(response);
						PingReply pr = ping.Send(server_info.ProgID);
						// Only the TimedOut text contains the phrase tested below. Every other
						// status, Success included, therefore produces the "reachable but blocked
						// on this port" diagnosis.
						string ping_response = GetIPStatusMessage(pr.Status);

						if (ping_response.Contains("The ICMP echo Reply was not received within the allotted time"))
							response = "Problem: OPC Expert could not reach \"" + server_info.ProgID + "\" on port " + port + "\n\nCause: Either IP address and port combination is incorrect or a firewall is blocking communication\n\nRecommended action: Ensure the IP address and/or port number are correct and firewalls are deactivated";
						else
							response = "Problem: OPC Expert was able to reach \"" + server_info.ProgID + "\" but was unable to communicate on port " + port + "\n\nCause: A firewall is probably blocking communication to \"" + server_info.ProgID + "\" on port " + port + "\n\nRecommended action: Ensure to open(allow) communication to \"" + server_info.ProgID + "\" on port " + port;
					}
					catch (Exception) // exception is most likely caused by an incorrect IP address and/or port combination
					{
						response = "Problem: OPC Expert could not reach \"" + server_info.ProgID + "\" on port " + port + "\n\nCause: Either IP address and port combination is incorrect or a firewall is blocking communication\n\nRecommended action: Ensure the IP address and/or port number are correct and firewalls are deactivated";
					}
				}
				// pause imported to allow _progress_bar_cancelled flag to update before closing progress bar
				progress_bar.SetMax();
				// The bar can be closed properly only after ShowDialog on the other thread has
				// created its handle. Polling every 100 ms stops a fast test from closing it
				// before it appears.
				while (!progress_bar.IsHandleCreated)
					Thread.Sleep(100);
				// The flag is cleared before Close because this thread still has to show the
				// result and disconnect; a true flag would make ShowProgress abort it.
				_progress_bar_cancelled = false;
				progress_bar.Close();
				progress_bar.bCanceled = false;
				progress_bar.DialogResult = DialogResult.OK;
				message_box = new CustomMessageBox(response, "Connection test");
				message_box.StartPosition = FormStartPosition.Manual;
				// This centres the result box on the form. With the form at X 100 and 600 wide,
				// and the box 400 wide, X is 100 + (600 - 400) / 2 = 200.
				message_box.Location = new Point(Location.X + (Width - message_box.Width) / 2, Location.Y + (Height - message_box.Height) / 2);

				message_box.ShowDialog();
				// The test connection stays open until the user dismisses the result box.
				test_server.ConnectionTestDisconnect();
			}
			catch (Exception ex)
			{
				// Setting the flag before Close makes ShowProgress abort this thread once its
				// ShowDialog returns.
				_progress_bar_cancelled = true;
				progress_bar.Close();
				Console.WriteLine(ex.Message);
				test_server.WriteLog("ConnectionTestThread: " + ex.Message);
			}
		}
		/// <summary>
		/// Maps a ping status to descriptive text. The grouped statuses at the end, and any status
		/// not listed, return an empty string; callers only search the result for the timeout
		/// phrase.
		/// </summary>
		private string GetIPStatusMessage(IPStatus status)
		{
			switch (status)
			{
				case IPStatus.BadDestination:
					{
						return "The ICMP echo request failed because the destination IP address cannot receive ICMP echo requests.";
					}
				case IPStatus.BadHeader:
					{
						return "The ICMP echo request failed because the header is invalid.";
					}
				case IPStatus.BadOption:
					{
						return "The ICMP echo request failed because it contains an invalid option.";
					}
				case IPStatus.BadRoute:
					{
						return "The ICMP echo request failed because there is no valid route between the source and destination computers.";
					}
				case IPStatus.DestinationHostUnreachable:
					{
						return "The ICMP echo request failed because the destination computer is not reachable.";
					}
				case IPStatus.DestinationNetworkUnreachable:
					{
						return "The ICMP echo request failed because the network that contains the destination computer is not reachable.";
					}
				case IPStatus.DestinationPortUnreachable:
					{
						return "The ICMP echo request failed because the port on the destination computer is not available.";
					}
				case IPStatus.DestinationProtocolUnreachable:
					{
						return "The ICMP echo request failed because the destination computer that is specified in an ICMP echo message is not reachable, because it does not support the packet's protocol. This value applies only to IPv4.";
					}
				case IPStatus.DestinationUnreachable:
					{
						return "The ICMP echo request failed because the destination computer that is specified in an ICMP echo message is not reachable; the exact cause of problem is unknown.";
					}
				case IPStatus.HardwareError:
					{
						return "The ICMP echo request failed because of a hardware error.";
					}
				case IPStatus.IcmpError:
					{
						return "The ICMP echo request failed because of an ICMP protocol error.";
					}
				case IPStatus.NoResources:
					{
						return "The ICMP echo request failed because of insufficient network resources.";
					}
				case IPStatus.Success:
					{
						return "The ICMP echo request succeeded; an ICMP echo reply was received.";
					}
				case IPStatus.TimedOut:
					{
						return "The ICMP echo Reply was not received within the allotted time.";
					}
				case IPStatus.TimeExceeded:
					{
						return "The ICMP echo request failed because its Time to Live (TTL) value reached zero, causing the forwarding node (router or gateway) to discard the packet.";
					}
				case IPStatus.PacketTooBig:
				case IPStatus.TtlExpired:
				case IPStatus.TtlReassemblyTimeExceeded:
				case IPStatus.ParameterProblem:
				case IPStatus.SourceQuench:
				case IPStatus.UnrecognizedNextHeader:
					{
						return "";
					}
			}
			return "";
		}

		/// <summary>
		/// Builds the Options string in a fixed order, one "Key:value" line per setting, each
		/// ending in Environment.NewLine. Text fields are left out when empty, and optional groups
		/// are left out when switched off. Times are converted to milliseconds, and the same string
		/// is parsed by OptionsToDictionary into NewOptions.
		/// </summary>
		public ServerInfo GetServerOptions()
		{			
			ServerInfo info = new ServerInfo();
			// ProgID holds the raw URL text; the tests use it as the host name to connect to and
			// ping, and quote it in their messages.
			info.ProgID = cmb_URL.Text;
			string options = "";
			options += "URL:" + cmb_URL.Text + Environment.NewLine;
			options += cb_TLS.Checked ? "TLS:true" : "TLS:false";
			options += Environment.NewLine;
			options += "Port:" + cmb_port.Text + Environment.NewLine;

			if (!string.IsNullOrEmpty(tb_Username.Text))
			{
				options += "Username:" + tb_Username.Text + Environment.NewLine;
			}

			if (!string.IsNullOrEmpty(tb_Password.Text))
			{
				options += "Password:" + tb_Password.Text + Environment.NewLine;
			}

			// The certificate path is written only while its box is checked, even if the text box
			// already holds a path.
			if (cb_certificate.Checked)
			{
				options += "Certificate:" + tb_certificate.Text + Environment.NewLine;
			}

			if (!string.IsNullOrEmpty(tb_label.Text))
			{
				options += "Label:" + tb_label.Text + Environment.NewLine;
			}

			options += "TopicIncludeComputer:" + cb_include_computer.Checked.ToString() + Environment.NewLine;
			options += "TopicIncludeServer:" + cb_include_server.Checked.ToString() + Environment.NewLine;
			options += "TopicIncludeBranches:" + cb_include_branches.Checked.ToString() + Environment.NewLine;

			if (!string.IsNullOrEmpty(tb_preffix.Text))
			{
				options += "TopicPrefix:" + tb_preffix.Text + Environment.NewLine;
			}

			if (!string.IsNullOrEmpty(tb_suffix.Text))
			{
				options += "TopicSuffix:" + tb_suffix.Text + Environment.NewLine;
			}
			options += "EnableWriting:" + cb_enable_subscriber_write.Checked.ToString() + Environment.NewLine;
			options += "SparkplugBFormat:" + cb_sparkplugb.Checked.ToString() + Environment.NewLine;

			// Item name flags are written only when true, so a false value shows up as a missing
			// key.
			if (cb_item_computer_name.Checked)
			{
				options += "ItemComputerName:" + cb_item_computer_name.Checked.ToString() + Environment.NewLine;
			}
			 if ( cb_item_server_name.Checked)
			{
				options += "ItemServerName:" + cb_item_server_name.Checked.ToString() + Environment.NewLine;
			}
			options += "ItemUseName:" + rb_item_use_name.Checked.ToString() + Environment.NewLine;
			options += "PingPeriodically:" + cb_verify_periodically.Checked.ToString() + Environment.NewLine;

			// Seconds become milliseconds only when periodic checks are on: a last-contact value
			// of 10 is written as "10000".
			if (cb_verify_periodically.Checked)
			{
				options += "LastContactTimeout:" + (num_last_contact.Value*1000).ToString() + Environment.NewLine;
				options += "PingRequestTimeout:" + (num_ping_timeout.Value*1000).ToString() + Environment.NewLine;
			}

			options += "IdleReconnect:" + cb_idle_reconnect.Checked.ToString() + Environment.NewLine;

			if (cb_idle_reconnect.Checked)
			{
				options += "IdleTimeout:" + (num_idle_timeout.Value*1000).ToString() + Environment.NewLine;
			}

			// Max item age is always written, in milliseconds, even though its control starts
			// disabled: 60 minutes becomes 60 * 60 * 1000 = 3600000.
			options += "MaxItemAge:" + (num_max_item_age.Value*60*1000).ToString() + Environment.NewLine;

			if(!string.IsNullOrEmpty(tb_clientID.Text))
			{
				options += "ClientID:" + tb_clientID.Text + Environment.NewLine;
			}

			// SelectedItem must be non-null in all three QoS boxes, so this method depends on Load
			// having selected them.
			options += "PublishQoS:" + cb_qos_publish.SelectedItem.ToString() + Environment.NewLine;
			options += "BirthCertificateQoS:" + cb_qos_birth.SelectedItem.ToString() + Environment.NewLine;
			options += "SubscribeQoS:" + cb_qos_subscribe.SelectedItem.ToString() + Environment.NewLine;
			// Keep alive is written in minutes, unscaled, within the designer range of 0 to 1092.
			options += "KeepAlive:" + nud_keep_alive.Value.ToString() + Environment.NewLine;
			info.Options = options;
			info.NewOptions = OptionsToDictionary(options);

			if(bPublisher)
				info.Type = ServerType.MQTTPublisher;
			else
				info.Type = ServerType.MQTTSubscriber;
			
			return info;
		}

		/// <summary>
		/// Topic test. It parses the options the same way as the connection test, but both threads
		/// are background threads, so they do not keep the process alive once the application
		/// exits.
		/// </summary>
		private void btn_topic_test_Click(object sender, EventArgs e)
		{
			ServerInfo server_info = GetServerOptions();
			var lines = from string s in server_info.Options.Split(new string[] { Environment.NewLine }, StringSplitOptions.None) select s.Split(':');
			var linesWithPort = lines.Where(c => c[0].ToLower() == "port");
			string port = linesWithPort.Any() ? linesWithPort.First()[1] : "N/A";
			UpdateProgressBarStatus("Checking port " + port + " on computer \"" + server_info.ProgID + "\"");

			Resources.MqttServerPublisher test_server = new Resources.MqttServerPublisher(_Parent, server_info,server_info.Options);

			try
			{
				InitializeProgressBar();

				Thread topic_thread = new Thread(() => { CreateNewTopicThread(server_info, ProgressBar,test_server); });
				topic_thread.IsBackground = true;
				Thread t = new Thread(() => { ShowProgress(ProgressBar,topic_thread); });
				t.IsBackground = true;
				t.Start();
				topic_thread.Start();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}
		/// <summary>
		/// Called from the worker threads. It forwards the text to the current bar and does nothing
		/// before any bar exists.
		/// </summary>
		private void UpdateProgressBarStatus(string message)
		{
			if (ProgressBar != null)
			{
				ProgressBar.SetLabel(message);
			}
		}

		/// <summary>
		/// Repeats the connection diagnosis. If the test client is then Connected, it subscribes to
		/// a fixed test topic, publishes the current time, and waits for the same text to come back
		/// through PingMessage. When not connected, the connection diagnosis is shown as the
		/// result.
		/// </summary>
		private void CreateNewTopicThread(ServerInfo server_info, CustomProgressBar progress_bar,Resources.MqttServerPublisher test_server)
		{
			try
			{
				var lines = from string s in server_info.Options.Split(new string[] { Environment.NewLine }, StringSplitOptions.None) select s.Split(':');
				var linesWithPort = lines.Where(c => c[0].ToLower() == "port");
				string port = linesWithPort.Any() ? linesWithPort.First()[1] : "N/A";
				UpdateProgressBarStatus("Checking port " + port + " on computer \"" + server_info.ProgID + "\"");

				test_server = new Resources.MqttServerPublisher(_Parent, server_info, server_info.Options);
				test_server.ConnectionTest();
				UpdateProgressBarStatus("Received response from \"" + server_info.ProgID + "\" on port " + port + ". Checking if server supports MQTT...");
				string response = test_server.ConnectMessage;
				CustomMessageBox message_box;

				if (test_server.PortPingSuccess)
				{
					if (response.Contains(server_info.ProgID))
					{
						// test server responded with MQTT message of op code 32 (Connection acknowledgement)
						if (response.Contains("Connection Refused, unacceptable protocol version"))
							response = "Problem: OPC Expert received a response from MQTT broker but the connection was refused\n\nCause: The Server does not support the level of the MQTT protocol requested by the Client\n\nRecommended action: Ensure broker supports MQTT 3.1.1 (protocol level 4)";
						else if (response.Contains("Connection Refused, indentifier rejected"))
							response = "Problem: OPC Expert received a response from MQTT broker but the connection was refused\n\nCause: The Client identifier is correct UTF-8 but not allower by the Server\n\nRecommended action: Ensure broker allows UTF-8 encoding";
						else if (response.Contains("Connection Refused, Server unavailable"))
							response = "Problem: OPC Expert received a response from MQTT broker but the connection was refused\n\nCause: The Network Connection has been made but the MQTT service is unavailable\n\nRecommended action: Ensure broker is available for connections";
						else if (response.Contains("Connection Refused, bad username or password"))
							response = "Problem: OPC Expert received a response from MQTT broker but the connection was refused\n\nCause: The data in the username or password field/s is/are malformed\n\nRecommended action: Ensure username and/or password are correct";
						else if (response.Contains("Connection Refused"))
							response = "Problem: OPC Expert received a response from MQTT broker but the connection was refused\n\nCause: The Client is not authorized to connect\n\nRecommended action: Ensure username and/or password are correct.";
						else if (response.Contains("Connection accepted"))
							response = "Connection was accepted and authorized by \"" + server_info.ProgID + "\" on port " + port;
						else
							response = response.Split(':').Count() > 2 ? response.Split(':')[2] : response;
					}
					else
					{
						//test server did not respond with a test code
						//Server is MQTT compliant but no MQTT broker is running
						if (response.Contains("No connection could be made because the target machine actively refused it"))
							response = "Problem: OPC Expert was able to reach \"" + server_info.ProgID + "\" but no application is listening to port " + port+ "\n\nCause: Either MQTT broker is not running on \"" + server_info.ProgID + "\", or MQTT broker is not listening to port " + port + "\n\nRecommended action: Ensure MQTT broker is running on \"" + server_info.ProgID + "\"  and configure it to listen to port " + port;
						else if (response.Contains("Unable to read data from the transport connection") || response.Contains("Application does not speak MQTT"))
							response = "Problem: OPC Expert was able to reach \"" + server_info.ProgID + "\" on port " + port + ", but could not communicate properly\n\nCause: The MQTT broker(application) on \"" + server_info.ProgID + "\" and port " + port + " may or may not be MQTT compliant. \"" + server_info.ProgID + "\" may also not support TLS\n\nRecommended action: Ensure the MQTT broker properly supports MQTT";
						else if (response.Contains("The remote certificate is invalid according to the validation procedure"))
							response = "Problem: OPC Expert received a response from MQTT broker but encountered a security problem\n\nCause: Opc Expert does not recognize MQTT broker's certificate\n\nRecommended action: Ensure the broker is recognized by Opc Expert";
						else if (response.Contains("Unable to write data to the transport connection: An existing connection was forcibly closed by the remote host"))
							response = "Problem: OPC Expert was able to reach \"" + server_info.ProgID + "\" on port " + port + ", but could not communicate properly\n\nCause: The MQTT broker(application) on \"" + server_info.ProgID + "\" and port " + port + " may or may not be MQTT compliant. \"" + server_info.ProgID + "\" may also not support TLS\n\nRecommended action: Ensure the MQTT broker properly supports MQTT";
					}
				}
				//test server did not respond
				//Server does not support MQTT | Port could be closed | Firewall could be blocking
				else
				{
					//tried to send a ping
					try
					{
						Ping ping = new Ping();
						response = TrimStart(response, "MqttNetworkStream: Initialize: ");
						response = response + ", attempting to ping \"" + server_info.ProgID + "\"";
						UpdateProgressBarStatus(response);
						PingReply pr = ping.Send(server_info.ProgID);
						string ping_response = GetIPStatusMessage(pr.Status);

						if (ping_response.Contains("The ICMP echo Reply was not received within the allotted time"))
							response = "Problem: OPC Expert could not reach \"" + server_info.ProgID + "\" on port " + port + "\n\nCause: Either IP address and port combination is incorrect or a firewall is blocking communication\n\nRecommended action: Ensure the IP address and/or port number are correct and firewalls are deactivated";
						else
							response = "Problem: OPC Expert was able to reach \"" + server_info.ProgID + "\" but was unable to communicate on port " + port + "\n\nCause: A firewall is probably blocking communication to \"" + server_info.ProgID + "\" on port " + port + "\n\nRecommended action: Ensure to open(allow) communication to \"" + server_info.ProgID + "\" on port " + port;
					}
					catch (Exception) // exception is most likely caused by an incorrect IP address and/or port combination
					{
						response = "Problem: OPC Expert could not reach \"" + server_info.ProgID + "\" on port " + port + "\n\nCause: Either IP address and port combination is incorrect or a firewall is blocking communication\n\nRecommended action: Ensure the IP address and/or port number are correct and firewalls are deactivated";
					}
				}




				// Connected, not PortPingSuccess, decides whether the publish round trip is tried,
				// so a refused MQTT connection skips it.
				if (test_server.Connected)
				{
					UpdateProgressBarStatus(response);
					string topic = "CreateTopicTest";

					// InitializeWCF updates ConnectMessage, and the two checks below inspect that
					// message for the helper process being missing or unreachable.
					test_server.InitializeWCF();
					if (test_server.ConnectMessage.Contains("Unable to find process \"OPC Expert SparkplugB Server\""))
					{
						response = "Problem: Unable to find process \"OPC Expert SparkplugB Server\"\n\nCause: OPC Expert SparkplugB process is not running\n\nRecommended action: Ensure OPC Expert SparkplugB process is running";
					}
					else if (test_server.ConnectMessage.Contains("Unable to communicate with \"OPC Expert SparkplugB Server\""))
					{
						response = "Problem: Unable to communicate with \"OPC Expert SparkplugB Server\"\n\nRecommended action: Ensure OPC Expert SparkplugB process is running correctly";
					}
					else
					{
						UpdateProgressBarStatus("Connection accepted: Subscribing to test topic...");
						test_server.SubscribeToTopic(topic);
						UpdateProgressBarStatus("Connection accepted: Publishing to broker...");
						// The current time serves as a payload that differs from run to run, so an
						// equality match with PingMessage shows this publish came back rather than
						// an older one.
						string payload = DateTime.Now.ToString();
						if (!test_server.Publish(topic, Resources.MQTT.SparkplugB.StringEncode(payload)))
						{
							UpdateProgressBarStatus("Error: Could not publish to broker");
							response = "Error: Could not publish to \"" + server_info.ProgID + "\"";
						}
						else
						{
							// The loop allows 5000 ms in 500 ms sleeps, so about ten checks at
							// most. The comparison after the loop separates an arrival from a
							// timeout.
							Stopwatch sw = new Stopwatch();
							sw.Start();

							//wait a maximuim of 5 seconds for the Ping Message to be equal to the payload
							while (test_server.PingMessage != payload && sw.Elapsed < TimeSpan.FromMilliseconds(5000))
								Thread.Sleep(500);
							if (test_server.PingMessage == payload)
								response = "Topic test successful: Published message was sent and received to test topic";
							else
								response = "Topic test unsuccessful: Publish test timed out, message was sent but not received within 5 seconds";
						}
					}
				}
				// As in the connection test, the bar is closed only once its handle exists, and
				// the flag is cleared so ShowProgress will not abort this thread while it shows
				// the result.
				while (!progress_bar.IsHandleCreated)
					Thread.Sleep(100);
				progress_bar.bCanceled = false;
				_progress_bar_cancelled = false;
				progress_bar.Close();
				progress_bar.DialogResult = DialogResult.OK;
				message_box = new CustomMessageBox(response, "Create topic test");
				message_box.StartPosition = FormStartPosition.Manual;
				message_box.Location = new Point(Location.X + (Width - message_box.Width) / 2, Location.Y + (Height - message_box.Height) / 2);

				message_box.ShowDialog();
				test_server.ConnectionTestDisconnect();
			}
			catch (Exception ex)
			{
				// A failure marks the flag so ShowProgress aborts this thread after the bar
				// closes. Unlike the connection test, nothing is logged through test_server.
				_progress_bar_cancelled = true;
				progress_bar.Close();
				Console.WriteLine("CreateNewTopicThread: "+ex.Message);
			}
		}
		/// <summary>
		/// Removes repeated leading copies: trimming "ab " from "ab ab x" gives "x". An empty
		/// trimString returns the input at once, because StartsWith("") is always true and the loop
		/// would never end.
		/// </summary>
		private string TrimStart(string target, string trimString)
		{
			if (string.IsNullOrEmpty(trimString)) return target;

			string result = target;
			while (result.StartsWith(trimString))
			{
				result = result.Substring(trimString.Length);
			}

			return result;
		}

		private void rb_anonymous_CheckedChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The dialog starts in the folder of the current path when that folder exists, on the
		/// desktop when the box is empty, and otherwise in the dialog's default folder. The text
		/// changes only when the user confirms a file.
		/// </summary>
		private void btn_certificate_browse_Click(object sender, EventArgs e)
		{
			using (var openFileDialog = new OpenFileDialog())
			{
				if (!string.IsNullOrEmpty(tb_certificate.Text))
				{
					string path = System.IO.Path.GetDirectoryName(tb_certificate.Text);
					if (System.IO.Directory.Exists(path))
					{
						openFileDialog.InitialDirectory = path;
					}
				}
				else
				{
					openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				openFileDialog.Filter = "Certificates (*.der,*.cer)|*.der;*.cer";

				if (openFileDialog.ShowDialog() == DialogResult.OK)
				{
					tb_certificate.Text = openFileDialog.FileName;
				}
			}
		}

		private void rb_certificate_CheckedChanged(object sender, EventArgs e)
		{
		}

		private void rb_user_pass_CheckedChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The TLS box follows the chosen port: "8883" checks it and any other entry clears it.
		/// That in turn raises cb_TLS_CheckedChanged, which enables or disables the certificate
		/// controls.
		/// </summary>
		private void cmb_port_SelectedIndexChanged(object sender, EventArgs e)
		{
			//when port is 8883 MQClient will always use TLS for secure communication
			cb_TLS.Checked = cmb_port.Text == "8883";
		}

		/// <summary>
		/// This runs on both check and uncheck. An empty path is filled from
		/// MqttNetworkStream.GetExpertCertificate either way, so a default path is always offered.
		/// </summary>
		private void checkBox2_CheckedChanged(object sender, EventArgs e)
		{

			btn_certificate_browse.Enabled = cb_certificate.Checked;
			tb_certificate.Enabled = cb_certificate.Checked;

			if(string.IsNullOrEmpty(tb_certificate.Text))
			{
				tb_certificate.Text = Resources.MqttNetworkStream.GetExpertCertificate();
			}
		}

		/// <summary>
		/// Both test buttons are enabled only while the URL text is non-empty.
		/// </summary>
		private void cmb_URL_SelectedIndexChanged(object sender, EventArgs e)
		{
			btn_connect_test.Enabled = !string.IsNullOrEmpty(cmb_URL.Text);
			btn_topic_test.Enabled = !string.IsNullOrEmpty(cmb_URL.Text);

			// The two entries matched here get port 1883, TLS and certificate off, and a fixed
			// user name and password filled in.
			if (cmb_URL.Text == "MQTT" || cmb_URL.Text == "203.0.113.20")
			{
				cb_TLS.Checked = false;
				cb_certificate.Checked = false;
				//user name and password
				cmb_port.Text = "1883";
				tb_Username.Text = "demo_user";
				tb_Password.Text = "YOUR_PASSWORD";
			}
			else
			{
				// Choosing any other entry clears only those exact preset values, so credentials
				// the user typed are kept.
				tb_Username.Text = tb_Username.Text == "demo_user"?"":tb_Username.Text;
				tb_Password.Text = tb_Password.Text == "YOUR_PASSWORD"?"":tb_Password.Text;
			}
			// This entry only changes the port; its credentials are handled by the else branch
			// above.
			if(cmb_URL.Text== "203.0.113.10")
			{
				cmb_port.Text = "1885";
				
			}
		}

		/// <summary>
		/// The label follows every URL edit and overwrites a typed label, so any label restore must
		/// come after the URL is set.
		/// </summary>
		private void cmb_URL_TextChanged(object sender, EventArgs e)
		{
			tb_label.Text = cmb_URL.Text;
		}

		/// <summary>
		/// Each buffer number is enabled only when the box is both enabled and checked. Because
		/// Load disables the box, they stay disabled in both modes.
		/// </summary>
		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			nud_buffer_total.Enabled = cb_enable_buffer.Enabled&&cb_enable_buffer.Checked;
			nud_data_per.Enabled = cb_enable_buffer.Enabled && cb_enable_buffer.Checked;
			nud_update_rate.Enabled = cb_enable_buffer.Enabled && cb_enable_buffer.Checked;
		}

		/// <summary>
		/// The certificate controls follow TLS without looking at cb_certificate, so turning TLS on
		/// also enables the path box and browse button while the certificate box is unchecked.
		/// </summary>
		private void cb_TLS_CheckedChanged(object sender, EventArgs e)
		{
			tb_certificate.Enabled = cb_TLS.Checked;
			btn_certificate_browse.Enabled = cb_TLS.Checked;
			cb_certificate.Enabled = cb_TLS.Checked;
		}

		private void tb_Username_TextChanged(object sender, EventArgs e)
		{

		}

		private void tb_Password_TextChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// The password mask is toggled, and the button caption names the action the next click
		/// will take.
		/// </summary>
		private void btn_show_password_Click(object sender, EventArgs e)
		{
			tb_Password.UseSystemPasswordChar = !tb_Password.UseSystemPasswordChar;
			btn_show_password.Text = tb_Password.UseSystemPasswordChar ? "Show Pass&word" : "Hide Pass&word";
		}

		private void tb_suffix_TextChanged(object sender, EventArgs e)
		{
			UpdateSampleTopic();
		}

		/// <summary>
		/// The SparkplugB box follows whether the prefix starts with the namespace, and the second
		/// path segment is copied to the group: "x/plant1/y" sets the group to "plant1". These
		/// assignments can re-enter this handler through cb_sparkplugb_CheckedChanged and
		/// tb_group_TextChanged, which may rewrite the prefix. The cascade stops once the text
		/// stops changing, because TextChanged fires only for a new value.
		/// </summary>
		private void tb_preffix_TextChanged(object sender, EventArgs e)
		{
			if(tb_preffix.Text.StartsWith(Resources.MQTT.SparkplugB.Namespace))
			{
				cb_sparkplugb.Checked = true;
			}
			else
			{
				cb_sparkplugb.Checked = false;
			}
			string[] preffixes = tb_preffix.Text.Split('/');
			if(preffixes.Count()>1)
			{
				tb_group.Text = preffixes[1];
			}
			UpdateSampleTopic();
		}

		private void cb_include_computer_CheckedChanged(object sender, EventArgs e)
		{
			UpdateSampleTopic();
		}

		private void cb_include_server_CheckedChanged(object sender, EventArgs e)
		{
			UpdateSampleTopic();

		}

		private void cb_include_branches_CheckedChanged(object sender, EventArgs e)
		{
			UpdateSampleTopic();

		}
		/// <summary>
		/// The prefix is first brought into line with the SparkplugB box, then the computer name,
		/// "ServerName", "Branch/SubBranch" and the suffix are appended, each joined with a single
		/// slash. For example, prefix "a/grp" with SparkplugB off, everything included and machine
		/// PC1 gives "a/grp/PC1/ServerName/Branch/SubBranch". Inserting "+" as the third segment
		/// then gives "a/grp/+/PC1/ServerName/Branch/SubBranch". Writing tb_preffix here raises
		/// tb_preffix_TextChanged, which calls this method again.
		/// </summary>
		private void UpdateSampleTopic()
		{
			if(!cb_sparkplugb.Checked)
			{
				if(tb_preffix.Text.StartsWith(Resources.MQTT.SparkplugB.Namespace + "/"))
				{
					// Replace removes every copy of the namespace followed by a slash, not only
					// the leading one.
					tb_preffix.Text = tb_preffix.Text.Replace(Resources.MQTT.SparkplugB.Namespace + "/", "");
				}
				else if(tb_preffix.Text.StartsWith(Resources.MQTT.SparkplugB.Namespace))
				{
					tb_preffix.Text = tb_preffix.Text.Replace(Resources.MQTT.SparkplugB.Namespace, "");
				}
			}
			else if(cb_sparkplugb.Checked && !tb_preffix.Text.StartsWith(Resources.MQTT.SparkplugB.Namespace))
			{
				// A prefix that already starts with "/" gets the bare namespace, so "/grp" becomes
				// the namespace followed by "/grp" without a double slash.
				string prefix = tb_preffix.Text.StartsWith("/")?Resources.MQTT.SparkplugB.Namespace: Resources.MQTT.SparkplugB.Namespace + "/";
				tb_preffix.Text = tb_preffix.Text.Insert(0, prefix);
			}

			string sample = tb_preffix.Text;

			if(cb_include_computer.Checked)
			{
				if (sample.Length>0)
				{
					sample += sample[sample.Length - 1] == '/' ? "" :"/";
				}
				sample += Environment.MachineName;
			}

			if (cb_include_server.Checked)
			{
				if (sample.Length>0)
				{
					sample += sample[sample.Length - 1] == '/' ? "" :"/";
				}
				sample += "ServerName";
			}

			if (cb_include_branches.Checked)
			{
				if (sample.Length>0)
				{
					sample += sample[sample.Length - 1] == '/' ? "" :"/";
				}
				sample += "Branch/SubBranch";
			}

			if(!string.IsNullOrEmpty(tb_suffix.Text))
			{
				if (sample.Length>0)
				{
					sample += sample[sample.Length - 1] == '/' ? "" :"/";
				}
				sample += tb_suffix.Text;
			}
			// With fewer than two segments nothing is inserted. With exactly two segments, "+"
			// goes at the end.
			List<string> subtopics = sample.Split('/').ToList();
			if (subtopics.Count >= 2)
				subtopics.Insert(2, "+");
			tb_sample_topic.Text = string.Join("/", subtopics.ToArray());
		}

		private void cb_sparkplugb_CheckedChanged(object sender, EventArgs e)
		{
			UpdateSampleTopic();
		}

		/// <summary>
		/// The designer starts this box checked, so the labels and the two timeouts start enabled.
		/// </summary>
		private void cb_verify_periodically_CheckedChanged(object sender, EventArgs e)
		{
			bool _enable = cb_verify_periodically.Checked;
			label16.Enabled = _enable;
			label17.Enabled = _enable;
			label18.Enabled = _enable;
			label19.Enabled = _enable;
			num_last_contact.Enabled = _enable;
			num_ping_timeout.Enabled = _enable;
		}

		private void cb_idle_reconnect_CheckedChanged(object sender, EventArgs e)
		{
			// The idle timeout can be edited only while idle reconnect is on; GetServerOptions
			// likewise writes IdleTimeout only in that case.
			num_idle_timeout.Enabled = cb_idle_reconnect.Checked;
		}

		private void rb_auto_reconnect_CheckedChanged(object sender, EventArgs e)
		{
		}

		private void num_idle_timeout_ValueChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The two radios share a group box, so exactly one is checked, and this handler and the
		/// next one always reach the same result. The name options apply only in item name mode.
		/// </summary>
		private void rb_item_use_id_CheckedChanged(object sender, EventArgs e)
		{
			cb_item_computer_name.Enabled = !rb_item_use_id.Checked;
			cb_item_server_name.Enabled = !rb_item_use_id.Checked;
		}

		private void rb_item_use_name_CheckedChanged(object sender, EventArgs e)
		{
			cb_item_computer_name.Enabled = rb_item_use_name.Checked;
			cb_item_server_name.Enabled = rb_item_use_name.Checked;
		}

		/// <summary>
		/// Shows the delivery meaning of the chosen subscribe QoS for one second next to the box.
		/// </summary>
		private void cb_qos_subscribe_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(cb_qos_subscribe.SelectedItem.ToString() == "0")
			{
				toolTip1.Show("At most once", cb_qos_subscribe,1000);
			}
			else if(cb_qos_subscribe.SelectedItem.ToString() == "1")
			{
				toolTip1.Show("Atleast once", cb_qos_subscribe, 1000);
			}
			else if(cb_qos_subscribe.SelectedItem.ToString() == "2")
			{
				toolTip1.Show("Exactly once", cb_qos_subscribe, 1000);
			}

		}

		/// <summary>
		/// Writes the group into the second segment of the prefix. For example, "ns/old/x" with
		/// group "g" becomes "ns/g/x". An empty prefix ignores the group entirely.
		/// </summary>
		private void tb_group_TextChanged(object sender, EventArgs e)
		{
			if(!string.IsNullOrEmpty(tb_preffix.Text))
			{
				List<string> prefix = tb_preffix.Text.Split('/').ToList();
				if(prefix.Count()==1)
				{
					tb_preffix.Text +=tb_preffix.Text[tb_preffix.Text.Length-1] =='/'?"" :"/";
					tb_preffix.Text += tb_group.Text;
				}
				else if(prefix.Count()>1)
				{
					prefix[1] = tb_group.Text;
					tb_preffix.Text = string.Join("/", prefix.ToArray());
				}
				UpdateSampleTopic();
			}
		}

		private void rb_basic_spb_CheckedChanged(object sender, EventArgs e)
		{
			EnableOptions();
		}

		private void rb_azure_iothub_CheckedChanged(object sender, EventArgs e)
		{
			EnableOptions();
		}

		private void EnableOptions()
		{
		}

		/// <summary>
		/// KeyPreview is on in the designer, so these shortcuts work whichever control has focus.
		/// The modifier test is exact, so Ctrl+Shift+O does not match. A missing file gives null,
		/// and ProcessXML then does nothing.
		/// </summary>
		private void AddMqttServer_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Modifiers == Keys.Control && e.KeyCode == Keys.O)
			{
				ProcessXML(OpenDialogXml());
			}
			else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.S)
			{
				SaveXML();
			}
		}

		private void AddMqttServer_DragEnter(object sender, DragEventArgs e)
		{
		}

		private void AddMqttServer_DragDrop(object sender, DragEventArgs e)
		{
		}

		private void AddMqttServer_DragOver(object sender, DragEventArgs e)
		{
		}

		private void tab_control_DragEnter(object sender, DragEventArgs e)
		{
			// Any offered effect is accepted on entry; DragOver then narrows it to Link for XML
			// files.
			e.Effect = e.AllowedEffect;
		}

		private void tab_control_DragDrop(object sender, DragEventArgs e)
		{
			// Only Link, which DragOver sets for XML files, triggers a load. The first dropped
			// file is parsed with XmlResolver null, so references to outside resources are not
			// fetched, and any error is written to the console.
			if (e.Effect == DragDropEffects.Link)
			{
				try
				{
					var files = ((string[])e.Data.GetData(DataFormats.FileDrop)).ToList();
					XmlDocument document = new XmlDocument();
					document.XmlResolver = null;
					document.Load(files.FirstOrDefault());
					ProcessXML(document);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
				}
			}
		}

		private void tab_control_DragOver(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				var files = ((string[])e.Data.GetData(DataFormats.FileDrop)).ToList();
				var file = files.FirstOrDefault();
				// Only the first dropped file is checked, and the comparison is case-sensitive, so
				// ".XML" is not accepted.
				string ext = Path.GetExtension(file);
				if (ext == ".xml")
				{
					e.Effect = DragDropEffects.Link;
				}
			}
		}

		/// <summary>
		/// Saves the control values to "&lt;assembly folder&gt;/Dialogs/AddMqttServer.xml",
		/// creating the folder if needed. An existing file has its dialog element replaced. If that
		/// file fails to parse, OpenXmlDocument returns null, ProcessDialogXmlElement returns null,
		/// and nothing is written.
		/// </summary>
		private void SaveXML()
		{
			try
			{
				string path = "";
				if (!Path.IsPathRooted(path))
				{
					// CodeBase is a file URI. UriBuilder.Path gives its escaped path, and
					// UnescapeDataString turns sequences such as %20 back into spaces before the
					// folder is taken.
					string codeBase = Assembly.GetExecutingAssembly().CodeBase;
					UriBuilder uri = new UriBuilder(codeBase);
					string executableDirectoryPath = Uri.UnescapeDataString(uri.Path);
					string upper_directory = Path.GetDirectoryName(executableDirectoryPath);
					path = Path.Combine(upper_directory, path);
				}
				path = Path.Combine(path, "Dialogs");
				Directory.CreateDirectory(path);
				path = Path.Combine(path, this.GetType().Name + ".xml");
				XmlDocument document = null;
				if (File.Exists(path))
				{
					document = OpenXmlDocument(path);
				}
				else
				{
					document = CreateDialogDocument();
				}
				document = ProcessDialogXmlElement(document);
				if (document != null)
				{
					document.Save(path);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
		}
		/// <summary>
		/// Creates a document whose single root element is named after the form type, which is the
		/// name ProcessXML searches for.
		/// </summary>
		private XmlDocument CreateDialogDocument()
		{
			XmlDocument document = new XmlDocument();
			XmlElement dialog_element = document.CreateElement(this.GetType().Name);
			document.AppendChild(dialog_element);
			return document;
		}

		/// <summary>
		/// Rebuilds the saved element with one Tab element per tab page, named by the tab caption
		/// and holding one element per control. Unlike GetServerOptions, every field is written
		/// whatever its enabled state, with times in milliseconds. Loading ignores the Tab names
		/// and dispatches on the property element names.
		/// </summary>
		private XmlDocument ProcessDialogXmlElement(XmlDocument document)
		{
			try
			{
				XmlNodeList dialog_elements = document.GetElementsByTagName(this.GetType().Name);

				if (dialog_elements.Count > 0)
				{
					XmlElement e = (XmlElement)dialog_elements[0];
					// The old element is removed first because a document can have only one root
					// element, and appending a second one would throw.
					document.RemoveChild(e);
				}
				XmlElement dialog_element = document.CreateElement(this.GetType().Name);
				//Create XML tree with current data settings
				XmlElement tab = document.CreateElement("Tab");
				tab.SetAttribute("Name", tab_properties.Text);
				XmlElement property = document.CreateElement("URL");
				property.SetAttribute("Text", cmb_URL.Text);
				tab.AppendChild(property);
				property = document.CreateElement("TLS");
				property.SetAttribute("Checked", cb_TLS.Checked.ToString());
				tab.AppendChild(property);
				property = document.CreateElement("Port");
				property.SetAttribute("Text", cmb_port.Text);
				tab.AppendChild(property);
				property = document.CreateElement("Username");
				property.SetAttribute("Text", tb_Username.Text);
				tab.AppendChild(property);
				property = document.CreateElement("Password");
				property.SetAttribute("Text", tb_Password.Text);
				tab.AppendChild(property);
				property = document.CreateElement("Certificate");
				property.SetAttribute("Text", tb_certificate.Text);
				tab.AppendChild(property);
				// URL is written before Label in this tab, so on load cmb_URL_TextChanged
				// overwrites the label first and the saved label is then restored.
				dialog_element.AppendChild(tab);

				tab = document.CreateElement("Tab");
				tab.SetAttribute("Name", tab_options.Text);
				property = document.CreateElement("Label");
				property.SetAttribute("Text", tb_label.Text);
				tab.AppendChild(property);
				property = document.CreateElement("EnableWriting");
				property.SetAttribute("Checked", cb_enable_subscriber_write.Checked.ToString());
				tab.AppendChild(property);
				property = document.CreateElement("ClientID");
				property.SetAttribute("Text", tb_clientID.Text);
				tab.AppendChild(property);
				property = document.CreateElement("KeepAlive");
				property.SetAttribute("Value", nud_keep_alive.Value.ToString());
				tab.AppendChild(property);
				dialog_element.AppendChild(tab);

				tab = document.CreateElement("Tab");
				tab.SetAttribute("Name", tab_topic_creation.Text);
				property = document.CreateElement("TopicPrefix");
				property.SetAttribute("Text", tb_preffix.Text);
				tab.AppendChild(property);
				property = document.CreateElement("TopicSuffix");
				property.SetAttribute("Text", tb_suffix.Text);
				tab.AppendChild(property);
				property = document.CreateElement("TopicIncludeComputer");
					property.SetAttribute("Checked", cb_include_computer.Checked.ToString());
				tab.AppendChild(property);
				property = document.CreateElement("TopicIncludeServer");
				property.SetAttribute("Checked", cb_include_server.Checked.ToString());
				tab.AppendChild(property);
				property = document.CreateElement("TopicIncludeBranches");
				property.SetAttribute("Checked", cb_include_branches.Checked.ToString());
				tab.AppendChild(property);
				property = document.CreateElement("SparkplugBFormat");
				property.SetAttribute("Checked", cb_sparkplugb.Checked.ToString());
				tab.AppendChild(property);
				dialog_element.AppendChild(tab);

				tab = document.CreateElement("Tab");
				tab.SetAttribute("Name", tab_metric.Text);
				property = document.CreateElement("ItemComputerName");
				property.SetAttribute("Checked", cb_item_computer_name.Checked.ToString());
				tab.AppendChild(property);
				property = document.CreateElement("ItemServerName");
				property.SetAttribute("Checked", cb_item_server_name.Checked.ToString());
				tab.AppendChild(property);
				property = document.CreateElement("ItemUseName");
				property.SetAttribute("Checked", rb_item_use_name.Checked.ToString());
				tab.AppendChild(property);
				property = document.CreateElement("MaxItemAge");
				// Minutes are stored as milliseconds, so 60 becomes 3600000; ControlSwitch divides
				// by 60000 to get back 60.
				property.SetAttribute("Value", (num_max_item_age.Value * 60 * 1000).ToString());
				tab.AppendChild(property);
				dialog_element.AppendChild(tab);

				tab = document.CreateElement("Tab");
				tab.SetAttribute("Name", tab_network.Text);
				property = document.CreateElement("PingPeriodically");
				property.SetAttribute("Checked", cb_verify_periodically.Checked.ToString());
				tab.AppendChild(property);
				property = document.CreateElement("LastContactTimeout");
				property.SetAttribute("Value", (num_last_contact.Value * 1000).ToString());
				tab.AppendChild(property);
				property = document.CreateElement("PingRequestTimeout");
				property.SetAttribute("Value", (num_ping_timeout.Value * 1000).ToString());
				tab.AppendChild(property);
				property = document.CreateElement("IdleReconnect");
				property.SetAttribute("Checked", cb_idle_reconnect.Checked.ToString());
				tab.AppendChild(property);
				property = document.CreateElement("IdleTimeout");
				property.SetAttribute("Value", (num_idle_timeout.Value * 1000).ToString());
				tab.AppendChild(property);
				dialog_element.AppendChild(tab);

				tab = document.CreateElement("Tab");
				// Spaces are removed from the caption, so "Quality of Service" is stored as
				// "QualityofService".
				tab.SetAttribute("Name", string.Join("", tab_qos.Text.Split(' ')));
				property = document.CreateElement("PublishQoS");
				property.SetAttribute("Value", cb_qos_publish.SelectedItem.ToString());
				tab.AppendChild(property);
				property = document.CreateElement("BirthCertificateQoS");
				property.SetAttribute("Value", cb_qos_birth.SelectedItem.ToString());
				tab.AppendChild(property);
				property = document.CreateElement("SubscribeQoS");
				property.SetAttribute("Value", cb_qos_subscribe.SelectedItem.ToString());
				tab.AppendChild(property);
				dialog_element.AppendChild(tab);

				
				document.AppendChild(dialog_element);

				return document;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			return document;
		}

		/// <summary>
		/// Looks in the same Dialogs folder as SaveXML and creates it as a side effect. It returns
		/// null when the file is missing or cannot be read.
		/// </summary>
		private XmlDocument OpenDialogXml()
		{
			try
			{
				string path = "";
				if (!Path.IsPathRooted(path))
				{
					string codeBase = Assembly.GetExecutingAssembly().CodeBase;
					UriBuilder uri = new UriBuilder(codeBase);
					string executableDirectoryPath = Uri.UnescapeDataString(uri.Path);
					string upper_directory = Path.GetDirectoryName(executableDirectoryPath);
					path = Path.Combine(upper_directory, path);
				}
				path = Path.Combine(path, "Dialogs");
				Directory.CreateDirectory(path);
				path = Path.Combine(path, this.GetType().Name + ".xml");
				if (File.Exists(path))
				{
					return OpenXmlDocument(path);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			return null;
		}

		/// <summary>
		/// With XmlResolver set to null, no outside DTDs or entities named in the file are loaded.
		/// A parse error returns null.
		/// </summary>
		private XmlDocument OpenXmlDocument(string path)
		{
			try
			{
				XmlDocument document = new XmlDocument();
				document.XmlResolver = null;
				document.Load(path);
				return document;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			return null;
		}

		/// <summary>
		/// Uses the first element named after the form type anywhere in the document and applies
		/// every grandchild, one per control, through ControlSwitch. Each child is cast to
		/// XmlElement, so a comment or text node among them throws and, caught here, stops the
		/// remaining properties.
		/// </summary>
		private void ProcessXML(XmlDocument document)
		{
			try
			{
				if (document == null)
				{
					return;
				}
				XmlNodeList dialog_elements = document.GetElementsByTagName(this.GetType().Name);
				if (dialog_elements == null || dialog_elements.Count == 0)
				{
					return;
				}
				foreach (XmlElement property in (XmlElement)dialog_elements[0])
				{
					foreach (XmlElement node in property.ChildNodes)
					{
						 ControlSwitch((XmlElement)node);
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// Dispatches on the element name and ignores unknown names. Text that fails to parse as a
		/// bool or a decimal leaves the control unchanged. The try block sits around each property,
		/// so one out-of-range value is logged without halting the rest; a KeepAlive of 2000, for
		/// example, exceeds the maximum of 1092 and throws.
		/// </summary>
		private void ControlSwitch(XmlElement property)
		{
			try
			{
				bool value;
				switch (property.Name)
				{
					case "URL":
						{
							// Setting the URL raises cmb_URL_TextChanged and overwrites the label,
							// which the later Label element restores.
							cmb_URL.Text = property.GetAttribute("Text");
							break;
						}
					case "TLS":
						{
							if(bool.TryParse(property.GetAttribute("Checked"),out value))
							{
								cb_TLS.Checked = value;
							}
							break;
						}
					case "Port":
						{
							cmb_port.Text = property.GetAttribute("Text");
							break;
						}
					case "Username":
						{
							tb_Username.Text = property.GetAttribute("Text");
							break;
						}
					case "Password":
						{
							tb_Password.Text = property.GetAttribute("Text");
							break;
						}
					case "Certificate":
						{
							tb_certificate.Text = property.GetAttribute("Text");
							break;
						}
					case "Label":
						{
							tb_label.Text = property.GetAttribute("Text");
							break;
						}

					case "EnableWriting":
						{
							if (bool.TryParse(property.GetAttribute("Checked"), out value))
							{
								cb_enable_subscriber_write.Checked = value;
							}
							break;
						}
					case "ClientID":
						{
							tb_clientID.Text = property.GetAttribute("Text");
							break;
						}
					case "KeepAlive":
						{
							decimal nud;
							if(decimal.TryParse(property.GetAttribute("Value"),out nud))
							{
								nud_keep_alive.Value = nud;
							}
							break;
						}
					case "TopicPrefix":
						{
							// Setting the prefix raises tb_preffix_TextChanged, which may flip the
							// SparkplugB box and change the group. The later SparkplugBFormat
							// element then sets the box, which may add or strip the namespace
							// again.
							tb_preffix.Text = property.GetAttribute("Text");
							break;
						}
					case "TopicSuffix":
						{
							tb_suffix.Text = property.GetAttribute("Text");
							break;
						}
					case "TopicIncludeComputer":
						{
							if (bool.TryParse(property.GetAttribute("Checked"), out value))
							{
								cb_include_computer.Checked = value;
							}
							break;
						}
					case "TopicIncludeServer":
						{
							if (bool.TryParse(property.GetAttribute("Checked"), out value))
							{
								cb_include_server.Checked = value;
							}
							break;
						}
					case "TopicIncludeBranches":
						{
							if (bool.TryParse(property.GetAttribute("Checked"), out value))
							{
								cb_include_branches.Checked = value;
							}
							break;
						}
					case "SparkplugBFormat":
						{
							if (bool.TryParse(property.GetAttribute("Checked"), out value))
							{
								cb_sparkplugb.Checked = value;
							}
							break;
						}
					case "ItemComputerName":
						{
							if (bool.TryParse(property.GetAttribute("Checked"), out value))
							{
								cb_item_computer_name.Checked = value;
							}
							break;
						}
					case "ItemServerName":
						{
							if (bool.TryParse(property.GetAttribute("Checked"), out value))
							{
								cb_item_server_name.Checked = value;
							}
							break;
						}
					case "ItemUseName":
						{
							if (bool.TryParse(property.GetAttribute("Checked"), out value))
							{
								// Both radios are set explicitly so the item ID choice is restored
								// along with the name choice.
								rb_item_use_name.Checked = value;
								rb_item_use_id.Checked = !value;
							}
							break;
						}
					case "MaxItemAge":
						{
							decimal nud;
							if (decimal.TryParse(property.GetAttribute("Value"), out nud))
							{
								// The stored milliseconds go back to minutes: 3600000 / 60000 =
								// 60.
								num_max_item_age.Value = nud / 60000;
							}
							break;
						}
					case "PingPeriodically":
						{
							if (bool.TryParse(property.GetAttribute("Checked"), out value))
							{
								cb_verify_periodically.Checked = value;
							}
							break;
						}
					case "LastContactTimeout":
						{
							decimal nud;
							if (decimal.TryParse(property.GetAttribute("Value"), out nud))
							{
								// The stored milliseconds go back to seconds: 10000 / 1000 = 10.
								num_last_contact.Value = nud /1000;
							}
							break;
						}
					case "PingRequestTimeout":
						{
							decimal nud;
							if (decimal.TryParse(property.GetAttribute("Value"), out nud))
							{
								num_ping_timeout.Value = nud/1000;
							}
							break;
						}
					case "IdleReconnect":
						{
							if (bool.TryParse(property.GetAttribute("Checked"), out value))
							{
								cb_idle_reconnect.Checked = value;
							}
							break;
						}
					case "IdleTimeout":
						{
							decimal nud;
							if (decimal.TryParse(property.GetAttribute("Value"), out nud))
							{
								num_idle_timeout.Value = nud/1000;
							}
							break;
						}
					case "PublishQoS":
						{
							// The items are the strings "0", "1" and "2", so a matching attribute
							// string selects the same entry.
							cb_qos_publish.SelectedItem = property.GetAttribute("Value");
							break;
						}
					case "BirthCertificateQoS":
						{
							cb_qos_birth.SelectedItem = property.GetAttribute("Value");
							break;
						}
					case "SubscribeQoS":
						{
							cb_qos_subscribe.SelectedItem = property.GetAttribute("Value");
							break;
						}
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex);
			}
		}
	}
}
