using System;
using System.Collections.Generic;
using System.Linq;
using Resources;
using static CommonInterfaces.Utilities;

namespace OPCExpert
{
	/// <summary>
	/// The members of the MQTT publisher/subscriber dialog that the archive, data diode and MQTT
	/// tools use: the known servers handed in, the items to publish, the data diode (one-way UDP)
	/// mode, the store and forward file settings, the computer the publisher runs on, and the
	/// options as a dictionary for the MQTT server classes.
	/// </summary>
	public partial class AddMqttServer
	{
		/// <summary>The items the publisher will publish.</summary>
		public List<EItem> PublisherInputItems { get; set; } = new List<EItem>();
		/// <summary>Publish one way over UDP through a data diode; no subscriber answers.</summary>
		public bool DataDiodeMode { get; set; }
		/// <summary>Store and forward file settings, when the operator set them.</summary>
		public CSVArchive CSVSArchiveDialog { get; set; }
		/// <summary>The computer the publisher runs on.</summary>
		public string sComputerName { get { return _Parent?.BrowsePath ?? Environment.MachineName; } }

		/// <summary>Opens the dialog offering the given known MQTT servers of the role.</summary>
		public AddMqttServer(EComputer computer, bool publisher, List<ServerInfo> knownservers)
		{
			InitializeComponent();
			_Parent = computer;
			bPublisher = publisher;
			DefaultServers = (knownservers ?? new List<ServerInfo>())
				.Where(s => s.Type == (publisher ? ServerType.MQTTPublisher : ServerType.MQTTSubscriber) && !String.IsNullOrEmpty(s.GUID)).ToList();
			AddKnownServersToComboBoxes();
		}

		/// <summary>
		/// Edits a running server's broker settings (the forward tab's MQTT publisher): the fields
		/// start from its settings, and the connection test runs on the given computer, or on the
		/// server's own when none is given.
		/// </summary>
		public AddMqttServer(EServer server, EComputer computer) : this(server)
		{
			_Parent = computer ?? server?.Computer;
			if (server is MqttServerPublisher publisher)
			{
				cmb_URL.Text = publisher.Url;
				tb_Password.Text = publisher.Password;
				tb_Username.Text = publisher.Username;
				cmb_port.Text = publisher.Port.ToString();
				cb_TLS.Checked = publisher.TLS;
			}
		}

		/// <summary>Sets up the controls as showing the dialog does, so the options can be read without showing it.</summary>
		public void Initialize()
		{
			AddDAServer_Load(this, EventArgs.Empty);
		}

		/// <summary>
		/// The "Key:Value" option lines as a dictionary (the text itself under
		/// "OriginalStringOptions"), with IsUDP set in data diode mode.
		/// </summary>
		private Dictionary<string, string> OptionsToDictionary(string options)
		{
			var dictionary = new Dictionary<string, string> { { "OriginalStringOptions", options } };
			foreach (string line in options.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = line.IndexOf(':');
				if (colon > 0)
					dictionary[line.Substring(0, colon)] = line.Substring(colon + 1);
			}
			if (DataDiodeMode)
				dictionary["IsUDP"] = "true";
			return dictionary;
		}
	}
}
