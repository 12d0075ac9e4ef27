/*
 * Runs a modal dialog that finds the OPC servers listed by a remote OPC Expert instance and lets
 * the user pick which ones to import. Opening the form starts a chain of background workers. The
 * first worker checks the port and connects a UA client to the remote host. When it completes, a
 * second worker browses either the Local Server Information branch or, in MQTT mode, the
 * SparkplugB topics under the broker's host:port branches. The found ServerInfo objects fill the
 * list box. Closing with OK copies the selected ones into ServersToCreate, unless one already
 * exists locally.
 */
using CommonInterfaces;
using CommonInterfaces.Modals;
using Debugging;
using Opc.Ua;
using Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net.Mime;
using System.Windows.Forms;

namespace OPCExpert.Modals
{
	/// <summary>
	/// All workers report their text through worker_ProgressChanged, so every status line ends up
	/// in the HTML message pane on the UI thread.
	/// </summary>
	public class ImportServers : Form
	{
		/// <summary>
		/// Computer being imported from; its BrowsePath replaces the host part of the configured UA
		/// server URL.
		/// </summary>
		EComputer m_host;
		/// <summary>
		/// UA client for the remote OPC Expert; rebuilt by UpdateUAServer and disconnected when the
		/// form closes.
		/// </summary>
		UAServer m_server;
		/// <summary>
		/// Replaced by a new worker for each phase (connect, then browse), so it only ever refers
		/// to the latest phase.
		/// </summary>
		BackgroundWorker m_worker;
		/// <summary>
		/// Filled in FormClosing, and only when the dialog result is OK.
		/// </summary>
		List<Utilities.ServerInfo> m_serverstocreate = new List<Utilities.ServerInfo>();
		/// <summary>
		/// Filled only by the MQTT parse, keyed by the ServerInfo it created, with the branch that
		/// produced it; assigning to an existing key overwrites it.
		/// </summary>
		public Dictionary<Utilities.ServerInfo, EBranch> UAServerResources { get; set; } = new  Dictionary<Utilities.ServerInfo, EBranch>();

		/// <summary>
		/// The checkbox starts checked and is hidden in InitializeComponent, so unless other code
		/// changes it this returns true.
		/// </summary>
		public bool InstallShortcutAsService 
		{
			get 
			{
				return cb_install_ua_as_service.Checked;
			}
		}

		public List<Utilities.ServerInfo> ServersToCreate
		{
			get
			{
				return m_serverstocreate;
			}
			internal set
			{
			}
		}

		/// <summary>
		/// Reflects any URL chosen in the Advanced dialog, not only the one passed to the
		/// constructor.
		/// </summary>
		public string ExpertUAServerurl
		{
			get
			{
				return m_expertuaserverurl;
			}
		}

		private string m_expertuaserverurl;
		/// <summary>
		/// Chooses BrowseToServersMQTT over BrowseToServers once the connection phase completes.
		/// </summary>
		private bool m_mqttmode;
		/// <summary>
		/// A negative value means either of the two fixed ports in BrowseToServersMQTT's filter is
		/// accepted.
		/// </summary>
		private int m_mqtt_port;

		private ListBox lb_RemoteServers;
		private Button btn_SelectAll;
		private Button btn_OK;
		private Button btn_Cancel;
		private Button btn_Retry;
		private ProgressBar pb_Progress;
		private Label label1;
		private TextToHtmlWebControl web_HtmlMessage;
		private Button btn_Advanced;
		private CheckBox cb_install_ua_as_service;
		private IContainer components = null;

		/// <summary>
		/// Builds the client for the host and starts the connect worker right away, so no separate
		/// call is needed to begin the import.
		/// </summary>
		public ImportServers(EComputer host, string ExpertUAserverUrl)
		{
			InitializeComponent();
			m_host = host;
			m_expertuaserverurl = ExpertUAserverUrl;
			this.Text = "Import OPC servers from computer \"" + host.BrowsePath + "\"";
			this.lb_RemoteServers.DisplayMember = "ProgID";
			this.m_server = CheckForUAServer(m_host);
			this.StartImport();
		}

		/// <summary>
		/// Sets the MQTT fields after the chained constructor has already started the connect
		/// worker.
		/// </summary>
		public ImportServers(EComputer host, string ExpertUAserverUrl, bool MQTTMode, int port) : this(host, ExpertUAserverUrl)
		{
			m_mqttmode = MQTTMode;
			m_mqtt_port = port;
		}

		/// <summary>
		/// The progress bar and list box share screen space, so bringing the bar to the front hides
		/// the list while the workers run.
		/// </summary>
		void StartImport()
		{
			pb_Progress.Enabled = true;
			pb_Progress.Style = ProgressBarStyle.Marquee;
			pb_Progress.MarqueeAnimationSpeed = 10;
			pb_Progress.BringToFront();
			btn_SelectAll.Enabled = false;
			btn_Retry.Enabled = false;

			// Hooks up only the connect phase; its completion handler decides which browse worker
			// follows.
			m_worker = new BackgroundWorker();
			m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ConnectToRemoteComputerCompleted);
			m_worker.DoWork += new DoWorkEventHandler(this.ConnectToRemoteComputer);
			m_worker.WorkerReportsProgress = true;
			m_worker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
			m_worker.WorkerSupportsCancellation = true;
			m_worker.RunWorkerAsync();
		}

		/// <summary>
		/// Calls the Select all handler directly, so after each import finishes every found server
		/// starts selected while the button reads "Select &amp;all".
		/// </summary>
		void StopImport()
		{
			pb_Progress.Style = ProgressBarStyle.Continuous;
			lb_RemoteServers.BringToFront();
			btn_SelectAll.Enabled = true;
			this.btn_SelectAll_Click(null, null);
			btn_Retry.Enabled = true;
		}

		Resources.UAServer CheckForUAServer(Resources.EComputer host)
		{
			Uri serveruri = new Uri(m_expertuaserverurl);
			string hosturl = new UriBuilder(serveruri.Scheme, host.BrowsePath, serveruri.Port, serveruri.AbsolutePath).ToString();

			ApplicationDescription ep = new ApplicationDescription();
			ep.DiscoveryUrls = new StringCollection();
			ep.DiscoveryUrls.Add(hosturl.ToString());
			ep.ApplicationName = new LocalizedText("OPC Expert");
			Resources.UAServer server = new Resources.UAServer(host, ep);
			return server;
		}

		/// <summary>
		/// Builds the same URL as CheckForUAServer, but first disconnects any connected client,
		/// then replaces m_server with a new one.
		/// </summary>
		private void UpdateUAServer()
		{
			if (m_server?.Connected ?? false)
				m_server.Disconnect();

			Uri serveruri = new Uri(m_expertuaserverurl);
			string hosturl = new UriBuilder(serveruri.Scheme, m_host.BrowsePath, serveruri.Port, serveruri.AbsolutePath).ToString();

			ApplicationDescription ep = new ApplicationDescription();
			ep.DiscoveryUrls = new StringCollection();
			ep.DiscoveryUrls.Add(hosturl.ToString());
			ep.ApplicationName = new LocalizedText("OPC Expert");
			m_server = new Resources.UAServer(this.m_host, ep);
		}

		/// <summary>
		/// Does not look at e.Error; it branches only on whether the connect worker left m_server
		/// connected.
		/// </summary>
		void ConnectToRemoteComputerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (m_server.Connected && m_mqttmode)
			{
				//browse for OPC Expert
				m_worker = new BackgroundWorker();
				m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BrowseToServersCompleted);
				m_worker.DoWork += new DoWorkEventHandler(this.BrowseToServersMQTT);
				m_worker.WorkerReportsProgress = true;
				m_worker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
				m_worker.WorkerSupportsCancellation = true;
				m_worker.RunWorkerAsync();
			}
			else if(m_server.Connected)
			{
				//browse for OPC Expert
				m_worker = new BackgroundWorker();
				m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BrowseToServersCompleted);
				m_worker.DoWork += new DoWorkEventHandler(this.BrowseToServers);
				m_worker.WorkerReportsProgress = true;
				m_worker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
				m_worker.WorkerSupportsCancellation = true;
				m_worker.RunWorkerAsync();
			}
			else
				StopImport();
		}

		/// <summary>
		/// A null result, from an error, a failed branch lookup or a swallowed parse exception,
		/// simply leaves the list box empty.
		/// </summary>
		void BrowseToServersCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			List<Utilities.ServerInfo> serverinfos = null;
			if (e.Error != null)
				web_HtmlMessage.AddToWindow("The browse failed with error: " + e.Error.Message);
			else
				serverinfos = e.Result as List<Utilities.ServerInfo>;

			if (serverinfos != null)
			{
				foreach (Utilities.ServerInfo serverinfo in serverinfos)
				{
					lb_RemoteServers.Items.Add(serverinfo);
				}
			}

			// stop import and fill items
			StopImport();
		}

		void BrowseToServersMethodCall(object sender, DoWorkEventArgs e)
		{

		}
		/// <summary>
		/// Walks Datapool, then _ExpertSystem, then Local Server Information, reporting 25, 50 and
		/// 100 percent along the way.
		/// </summary>
		void BrowseToServers(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;

			string message = "";
			message = "Attempting to browse OPC Expert on " + m_host.GetResourceTypeString(false) + " " + m_host.BrowsePath + "... ";
			
			List<Resources.Resource> rootnodes = m_server.Browse();
			Resources.Resource datapoolitem = rootnodes.FirstOrDefault(b => b.UserFriendlyName == "Datapool");
			if (datapoolitem == null)
			{
				// Takes the next queued entry from the server's ResourceInfo; the null-conditional
				// keeps the message when that entry is null.
				message = "The browse did not return the requested element." + Environment.NewLine + "Error returned by server: " + m_server.ResourceInfo.Dequeue()?.ToString();
				worker.ReportProgress(100, message);
				return;
			}

			message = "Browsed OPC Expert on computer " + m_host.BrowsePath + Environment.NewLine + "Browsing " + datapoolitem.UserFriendlyName + "...";
			worker.ReportProgress(25, message);

			rootnodes = datapoolitem.Browse();
			Resources.Resource lsiitem = rootnodes.FirstOrDefault(b => b.UserFriendlyName == "_ExpertSystem");
			if (lsiitem == null)
			{
				message = "The browse did not return the requested element." + Environment.NewLine + "Error returned by server: " + m_server.ResourceInfo.Dequeue()?.ToString();
				worker.ReportProgress(100, message);
				return;
			}

			message = "Browsed Datapool!" + Environment.NewLine + "Searching for OPC servers on computer " + m_host.BrowsePath + "...";
			worker.ReportProgress(50, message);

			rootnodes = lsiitem.Browse();
			// If no such branch exists, lsinodes is null, the Browse inside the parse throws, and
			// the empty catch leaves e.Result unset.
			Resources.Resource lsinodes = rootnodes.FirstOrDefault(r => r is EBranch && r.UserFriendlyName == "Local Server Information");

			try
			{
				List<Utilities.ServerInfo> serverinfos = ParseLocalServerInformation(m_server, lsinodes);
				e.Result = serverinfos;
				worker.ReportProgress(100, "Found " + serverinfos.Count.ToString() + " servers!");
			}
			catch(Exception)
			{ }
		}
		/// <summary>
		/// Path is datapool, then the node named after the host, then branches named "host:port",
		/// then each branch ending in the SparkplugB namespace, whose child branches are parsed
		/// into servers.
		/// </summary>
		void BrowseToServersMQTT(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			string message = "";
			message = "Attempting to browse OPC Expert on " + m_host.GetResourceTypeString(false) + " " + m_host.BrowsePath + "... ";


			List<Resources.Resource> rootnodes = m_server.Browse();
			// Matched case-insensitively, unlike the plain browse, which requires "Datapool"
			// exactly.
			Resources.Resource mqttModalItem = rootnodes.FirstOrDefault(b => b.UserFriendlyName.ToLower() == "datapool");
			if (mqttModalItem == null)
			{
				message = "The browse did not return the requested element." + Environment.NewLine + "Error returned by server: " + m_server.ResourceInfo.Dequeue().ErrorCode.ToString();
				worker.ReportProgress(100, message);
				return;
			}

			message = "Browsed OPC Expert on computer " + m_host.BrowsePath + Environment.NewLine + "Browsing " + mqttModalItem.UserFriendlyName + "...";
			worker.ReportProgress(25, message);

			rootnodes = mqttModalItem.Browse();

			Resources.Resource computer_node = rootnodes.FirstOrDefault(b => b.UserFriendlyName.ToLower() == m_host.BrowsePath.ToLower());
			if (computer_node == null)
			{
				message = "The browse did not return the requested element." + Environment.NewLine + "Error returned by server: " + m_server.ResourceInfo.Dequeue().ErrorCode.ToString()
					+ $"{Environment.NewLine}Suggested action: Ensure that OPC Expert UA server is running and initialized on " + m_host.BrowsePath;
				worker.ReportProgress(100, message);
				return;
			}

			message = "Browsed Datapool!" + Environment.NewLine + "Searching for MQTT servers on computer " + m_host.BrowsePath + "...";
			worker.ReportProgress(50, message);

			rootnodes = computer_node.Browse();
			// For host "PLANT1" and m_mqtt_port -1, only branches named "plant1:1883" or
			// "plant1:8883" pass; with port 5000 only "plant1:5000" passes.
			IEnumerable<Resources.Resource> protocols = rootnodes.Where(i =>
				{
					if (i is EBranch)
					{
						if (m_mqtt_port < 0)
						{
							return i.UserFriendlyName.ToLower() == $"{m_host.BrowsePath.ToLower()}:{1883}"
							|| i.UserFriendlyName.ToLower() == $"{m_host.BrowsePath.ToLower()}:{8883}";
						}
						else
							return i.UserFriendlyName.ToLower() == $"{m_host.BrowsePath.ToLower()}:{this.m_mqtt_port}";
					}
					else
						return false;
				});

			var temp_mqttinfos = new List<Utilities.ServerInfo>();
			// protocols is a lazy query, so Count() runs the filter here and again in the loop
			// below.
			if (protocols == null || protocols.Count() == 0)
			{
				message = "The browse did not return the requested element." + Environment.NewLine + "Error returned by server: " + m_server.ResourceInfo.Dequeue().ErrorCode.ToString()
					+ $"{Environment.NewLine}Suggested action: Ensure that OPC Expert MQTT Broker is running and initialized on " + m_host.BrowsePath;
				worker.ReportProgress(100, message);
				return;
			}

			message = "Browsed MQTT servers on computer " + m_host.BrowsePath + Environment.NewLine;
			worker.ReportProgress(50, message);

			message = "Browsing for " + SparkplugB.Namespace + "...";
			worker.ReportProgress(50, message);

			// A protocol branch without the SparkplugB namespace is reported but does not stop the
			// others from being searched.
			foreach (var item in protocols)
			{
				Resources.Resource sparkplugb = item.Browse().FirstOrDefault(r => r is EBranch && r.UserFriendlyName.ToLower().EndsWith(SparkplugB.Namespace.ToLower()));
				if (sparkplugb == null)
				{
					message = $"The browse did not return the topic {SparkplugB.Namespace}." + Environment.NewLine + "Cause: " + m_server.ResourceInfo.Dequeue().ErrorCode.ToString() 
						+ $"{Environment.NewLine}Suggested action:" +
						$"{Environment.NewLine} - Ensure that OPC Expert Broker is receiveing data via SparkplugB or a topic with a protocol prefix of \"{SparkplugB.Namespace}\""
						+ $"{Environment.NewLine} - Retry Server import";
					worker.ReportProgress(100, message);
				}
				else
				{
					message = "Browsed " + SparkplugB.Namespace + " on computer " + m_host.BrowsePath + Environment.NewLine + "Searching subroute for servers...";
					worker.ReportProgress(25, message);
					try
					{
						List<Resources.Resource> indi_rootnodes = sparkplugb.Browse();
						foreach (Resources.Resource inner_item in indi_rootnodes)
						{
							if (inner_item is EBranch)
							{
								// The same list is passed in and returned, so servers from every
								// branch accumulate in it.
								temp_mqttinfos = ParseLocalServerInformationviaMQTT(m_server, inner_item, true, temp_mqttinfos);
							}
						}
					}
					catch (Exception buex)
					{
						LogTrace.WriteError(buex );
					}
				}
			}

			// Set even when empty, so the completion handler gets a list and adds nothing.
			e.Result = temp_mqttinfos;
			if (temp_mqttinfos.Count < 1)
			{
				message = "The browse did not return any server topics under " + SparkplugB.Namespace + Environment.NewLine +
					$"Suggested action: - Ensure that OPC Expert Broker is receiveing data via SparkplugB or a topic with a protocol prefix of \"{SparkplugB.Namespace}\""
					+ $"{Environment.NewLine} - Retry Server import";
				worker.ReportProgress(100, message);
			}
			else if (temp_mqttinfos.Count == 1)
				worker.ReportProgress(100, "Found 1 server through MQTT!");
			else
				worker.ReportProgress(100, "Found " + temp_mqttinfos.Count.ToString() + " servers through MQTT!");
		}

		/// <summary>
		/// For each child of the given branch, reads all its items in one ReadItems call, then
		/// takes AppID, Description, InstallType and ProgID by name. The Cast throws if a child is
		/// not an EItem. A missing name gives a null item, and Enum.Parse throws on unknown text.
		/// Either exception leaves this method, and BrowseToServers swallows it.
		/// </summary>
		List<Utilities.ServerInfo> ParseLocalServerInformation(Resources.UAServer uaserver, Resources.Resource localserverinfo)
		{
			List<Utilities.ServerInfo> serverinfos = new List<Utilities.ServerInfo>();
			List<Resources.Resource> servernodes = localserverinfo.Browse();
			foreach (Resources.Resource serverresource in servernodes)
			{
				Utilities.ServerInfo serverinfo = new Utilities.ServerInfo();

				List<Resources.Resource> nodeitems = serverresource.Browse();
				uaserver.ReadItems(nodeitems.Cast<Resources.EItem>().ToList());
				Resources.EItem item = nodeitems.FirstOrDefault(i => i.UserFriendlyName == "AppID") as Resources.EItem;
				serverinfo.GUID = item.Properties.Value.ToString();
				item = nodeitems.FirstOrDefault(i => i.UserFriendlyName == "Description") as Resources.EItem;
				serverinfo.Description = item.Properties.Value.ToString();
				item = nodeitems.FirstOrDefault(i => i.UserFriendlyName == "InstallType") as Resources.EItem;
				serverinfo.InstallType = (Utilities.ServerConnectionType)Enum.Parse(typeof(Utilities.ServerConnectionType), item.Properties.Value.ToString());
				item = nodeitems.FirstOrDefault(i => i.UserFriendlyName == "ProgID") as Resources.EItem;
				serverinfo.ProgID = item.Properties.Value.ToString();
				serverinfos.Add(serverinfo);
			}
			return serverinfos;
		}

		/// <summary>
		/// Called from the worker thread, it re-runs itself on the UI thread through Invoke, which
		/// blocks the worker until that finishes. "Entire Network" is expanded recursively. Any
		/// other node has its children turned into ServerInfo objects; children the helper rejects
		/// are skipped.
		/// </summary>
		List<Utilities.ServerInfo> ParseLocalServerInformationviaMQTT(Resources.UAServer uaserver, Resources.Resource computer_node, bool isSparkPlug, List<Utilities.ServerInfo> serverinfos)
		{
			if (this.InvokeRequired)
			{
				return Invoke(new Func<List<Utilities.ServerInfo>>(() => 
				{ return ParseLocalServerInformationviaMQTT(uaserver, computer_node, isSparkPlug, serverinfos); })) as List<Utilities.ServerInfo>;
			}
			else if(computer_node.UserFriendlyName == "Entire Network")
			{
				foreach (var item in computer_node.Browse())
				{
					serverinfos = ParseLocalServerInformationviaMQTT(uaserver, item, isSparkPlug, serverinfos);
				}
				return serverinfos;
			}
			else
			{
				List<Resources.Resource> nodemessage = computer_node.Browse();

				foreach (Resources.Resource serverstringnode in nodemessage)
				{
					if (Resources.UAShortcutServerHelper.CreateSparkplugBServerInfo(serverstringnode as UABranch, out Utilities.ServerInfo mimicserverinfo))
					{
						serverinfos.Add(mimicserverinfo);
						// Remembers which branch each server came from, keyed by the ServerInfo
						// just created.
						this.UAServerResources[mimicserverinfo] = serverstringnode as EBranch;
					}
					else
						continue;
				}
				return serverinfos;
			}
		}

		/// <summary>
		/// Pings the host and probes the port taken from the client's URL before connecting. A
		/// closed port ends the worker with the diagnosis text and no connect attempt, so the
		/// completion handler sees a disconnected client and stops.
		/// </summary>
		void ConnectToRemoteComputer(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;

			string message = "";
			int delay_ms = 5000;
			int port = new Uri(this.m_server.Url).Port;
			message = "Attempting to import OPC servers from computer " + m_host.BrowsePath +
				Environment.NewLine + "Checking port " + port.ToString() + " on computer " + m_host.BrowsePath + "...";
			worker.ReportProgress(0, message);

			string details = "";
			bool isPortOpen = false;
			details = m_host.DiagnoseConnection(Resources.EComputer.Diagnosis.Ping | Resources.EComputer.Diagnosis.Port, port, ref isPortOpen);

			if (isPortOpen)
			{
				message = "Port " + port.ToString() + " is active!" +
					Environment.NewLine + "Attempting connection to OPC Expert on computer " + m_host.BrowsePath + "...";
				worker.ReportProgress(50, message);
			}
			else
			{
				message = details;
				worker.ReportProgress(100, message);
				return;
			}

			m_server.Connect();
			if (m_server.Connected)
				message = "Connected to OPC Expert on computer " + m_host.BrowsePath + "!";
			else
				message = "Connect failed with error: " + Environment.NewLine + m_server.ResourceInfo.Dequeue().Description;
			worker.ReportProgress(100, message);
		}

		/// <summary>
		/// Runs on the UI thread for every worker; both branches write the same console line, and
		/// any exception from the HTML pane is swallowed.
		/// </summary>
		void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			string message = e.UserState.ToString();
			try 
			{ 
				if(message.Contains("<p>"))
				{
					Console.WriteLine(message);
				}
				else
				{
					Console.WriteLine(message);
				}
				
				web_HtmlMessage.AddToWindow(message);
				// Aligns the body's bottom with the view so the newest message stays visible.
				web_HtmlMessage.Document.Body.ScrollIntoView(false);
			}
			catch (FormatException)
			{ }
			catch (Exception)
			{}
		}

		/// <summary>
		/// The button's own text holds the toggle state; the "&amp;" marks the keyboard mnemonic,
		/// so the texts must match exactly for the toggle to work.
		/// </summary>
		private void btn_SelectAll_Click(object sender, EventArgs e)
		{
			if (btn_SelectAll.Text == "Select &all")
			{
				for (int i = 0; i < lb_RemoteServers.Items.Count; i++)
					lb_RemoteServers.SetSelected(i, true);
				btn_SelectAll.Text = "Deselect &all";
			}
			else
			{
				for (int i = 0; i < lb_RemoteServers.Items.Count; i++)
					lb_RemoteServers.SetSelected(i, false);
				btn_SelectAll.Text = "Select &all";
			}
		}

		private void btn_OK_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// OK and Cancel set DialogResult through their button properties, so only an OK close
		/// collects servers.
		/// </summary>
		private void ImportServers_FormClosing(object sender, FormClosingEventArgs e)
		{
			// retrieve the servers to be created
			if (DialogResult == DialogResult.OK)
			{
				foreach (Utilities.ServerInfo serverinfo in lb_RemoteServers.SelectedItems)
				{
					// Only the converted copy is checked for an existing mimic server; the
					// original ServerInfo is what gets added.
					var serverinfo_clone = Utilities.TransformServerToMimicServer(serverinfo, m_host.BrowsePath, true);
					if (Utilities.CheckForMimicServerExists(serverinfo_clone))
					{
						CustomMessageBox.CustomShowDialog($"The server \"{ serverinfo.Description}\" already exists on this computer.");
						// Drops servers gathered so far and cancels the close, so the user can
						// change the selection and press OK again without duplicates.
						m_serverstocreate = new List<Utilities.ServerInfo>();
						e.Cancel = true;
						return;
					}
					else
						m_serverstocreate.Add(serverinfo);
				}
			}
			// Runs on every close that is not cancelled above, whatever the dialog result.
			try
			{
				if (m_server.Connected)
					m_server.Disconnect();
			}
			catch (Exception ex)
			{
				LogTrace.WriteError(ex);
			}
		}

		/// <summary>
		/// Resetting the button text makes StopImport select every found server again after the new
		/// run.
		/// </summary>
		private void btn_Retry_Click(object sender, EventArgs e)
		{
			this.web_HtmlMessage.ResetText();
			this.btn_SelectAll.Text = "Select &all";
			this.lb_RemoteServers.Items.Clear();
			this.btn_Retry.Enabled = false;
			StartImport();
		}

		/// <summary>
		/// Shows each item as "Description (ProgID)", e.g. "Simulator (Sim.Server.1)".
		/// </summary>
		private void lb_RemoteServers_Format(object sender, ListControlConvertEventArgs e)
		{
			var info = (Utilities.ServerInfo)e.ListItem;
			var datastring = info.Description + " (" + info.ProgID + ")";
			e.Value = datastring;
		}

		/// <summary>
		/// Swaps in a client for the new URL but does not start an import; the new URL takes effect
		/// on the next Retry.
		/// </summary>
		private void Btn_Advanced_Click(object sender, EventArgs e)
		{
			UrlSelector selector = new UrlSelector(this.m_expertuaserverurl);
			if(selector.ShowDialog() == DialogResult.OK)
			{
				this.m_expertuaserverurl = selector.TheExpertUaUrl.ToString();
				this.UpdateUAServer();
				this.web_HtmlMessage.AddToWindow($"The remote OPC Expert UA Server url has been updated to: {this.m_expertuaserverurl}");
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The progress bar (y 306 to 335) lies inside the list box area (y 228 to 336), which is
		/// why StartImport and StopImport use BringToFront to switch between them.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ImportServers));
			this.lb_RemoteServers = new ListBox();
			this.btn_SelectAll = new Button();
			this.btn_OK = new Button();
			this.btn_Cancel = new Button();
			this.btn_Retry = new Button();
			this.pb_Progress = new ProgressBar();
			this.label1 = new Label();
			this.web_HtmlMessage = new TextToHtmlWebControl();
			this.btn_Advanced = new Button();
			this.cb_install_ua_as_service = new CheckBox();
			this.SuspendLayout();
			// 
			// lb_RemoteServers
			// 
			this.lb_RemoteServers.FormattingEnabled = true;
			this.lb_RemoteServers.HorizontalScrollbar = true;
			this.lb_RemoteServers.Location = new Point(12, 228);
			this.lb_RemoteServers.Name = "lb_RemoteServers";
			this.lb_RemoteServers.SelectionMode = SelectionMode.MultiSimple;
			this.lb_RemoteServers.Size = new Size(379, 108);
			this.lb_RemoteServers.Sorted = true;
			this.lb_RemoteServers.TabIndex = 4;
			this.lb_RemoteServers.Format += new ListControlConvertEventHandler(this.lb_RemoteServers_Format);
			// 
			// btn_SelectAll
			// 
			this.btn_SelectAll.Enabled = false;
			this.btn_SelectAll.Location = new Point(397, 228);
			this.btn_SelectAll.Name = "btn_SelectAll";
			this.btn_SelectAll.Size = new Size(79, 23);
			this.btn_SelectAll.TabIndex = 5;
			this.btn_SelectAll.Text = "Select &all";
			this.btn_SelectAll.UseVisualStyleBackColor = true;
			this.btn_SelectAll.Click += new EventHandler(this.btn_SelectAll_Click);
			// 
			// btn_OK
			// 
			this.btn_OK.DialogResult = DialogResult.OK;
			this.btn_OK.Location = new Point(312, 349);
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.Size = new Size(79, 23);
			this.btn_OK.TabIndex = 6;
			this.btn_OK.Text = "&OK";
			this.btn_OK.UseVisualStyleBackColor = true;
			this.btn_OK.Click += new EventHandler(this.btn_OK_Click);
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.DialogResult = DialogResult.Cancel;
			this.btn_Cancel.Location = new Point(397, 349);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new Size(79, 23);
			this.btn_Cancel.TabIndex = 7;
			this.btn_Cancel.Text = "&Cancel";
			this.btn_Cancel.UseVisualStyleBackColor = true;
			// 
			// btn_Retry
			// 
			this.btn_Retry.Location = new Point(397, 12);
			this.btn_Retry.Name = "btn_Retry";
			this.btn_Retry.Size = new Size(79, 23);
			this.btn_Retry.TabIndex = 2;
			this.btn_Retry.Text = "&Retry import";
			this.btn_Retry.UseVisualStyleBackColor = true;
			this.btn_Retry.Click += new EventHandler(this.btn_Retry_Click);
			// 
			// pb_Progress
			// 
			this.pb_Progress.Location = new Point(12, 306);
			this.pb_Progress.Name = "pb_Progress";
			this.pb_Progress.Size = new Size(379, 29);
			this.pb_Progress.Style = ProgressBarStyle.Marquee;
			this.pb_Progress.TabIndex = 6;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 209);
			this.label1.Name = "label1";
			this.label1.Size = new Size(145, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Select OPC servers to import:";
			// 
			// web_HtmlMessage
			// 
			this.web_HtmlMessage.Location = new Point(12, 12);
			this.web_HtmlMessage.MinimumSize = new Size(20, 20);
			this.web_HtmlMessage.Name = "web_HtmlMessage";
			this.web_HtmlMessage.Size = new Size(379, 192);
			this.web_HtmlMessage.TabIndex = 1;
			this.web_HtmlMessage.TabStop = false;
			// 
			// btn_Advanced
			// 
			this.btn_Advanced.Location = new Point(397, 41);
			this.btn_Advanced.Name = "btn_Advanced";
			this.btn_Advanced.Size = new Size(79, 23);
			this.btn_Advanced.TabIndex = 3;
			this.btn_Advanced.Text = "Ad&vanced";
			this.btn_Advanced.UseVisualStyleBackColor = true;
			this.btn_Advanced.Click += new EventHandler(this.Btn_Advanced_Click);
			// 
			// cb_install_ua_as_service
			// 
			this.cb_install_ua_as_service.AutoSize = true;
			this.cb_install_ua_as_service.Checked = true;
			this.cb_install_ua_as_service.CheckState = CheckState.Checked;
			this.cb_install_ua_as_service.Location = new Point(12, 355);
			this.cb_install_ua_as_service.Name = "cb_install_ua_as_service";
			this.cb_install_ua_as_service.Size = new Size(156, 17);
			this.cb_install_ua_as_service.TabIndex = 8;
			this.cb_install_ua_as_service.Text = "&Install UA Server as service";
			this.cb_install_ua_as_service.UseVisualStyleBackColor = true;
			this.cb_install_ua_as_service.Visible = false;
			// 
			// ImportServers
			// 
			this.AcceptButton = this.btn_OK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btn_Cancel;
			this.ClientSize = new Size(482, 384);
			this.Controls.Add(this.cb_install_ua_as_service);
			this.Controls.Add(this.btn_Advanced);
			this.Controls.Add(this.lb_RemoteServers);
			this.Controls.Add(this.web_HtmlMessage);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pb_Progress);
			this.Controls.Add(this.btn_Retry);
			this.Controls.Add(this.btn_Cancel);
			this.Controls.Add(this.btn_OK);
			this.Controls.Add(this.btn_SelectAll);
			this.FormBorderStyle = FormBorderStyle.Fixed3D;
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImportServers";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "ImportServers";
			this.FormClosing += new FormClosingEventHandler(this.ImportServers_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}//end <class>
}//end <namespace>
