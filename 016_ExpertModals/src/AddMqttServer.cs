using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace ExpertModals
{
    /// <summary>
    /// Adds or edits one broker of the MQTT broker plug-in (MqttBrokerTabControl). The broker is
    /// kept as an XML element: SourceBroker, or DestinationBroker when bPublisher is set, with one
    /// child per setting holding its Value attribute (URL, Port, TLS, Username, Password, ClientID).
    /// </summary>
    internal class AddMqttServer : Form
    {
        private static readonly string[] Settings = { "URL", "Port", "TLS", "Username", "Password", "ClientID" };

        private readonly TextBox tb_URL = new TextBox();
        private readonly TextBox tb_Port = new TextBox { Text = "1883" };
        private readonly CheckBox cb_TLS = new CheckBox { Text = "Use TLS", AutoSize = true };
        private readonly TextBox tb_Username = new TextBox();
        private readonly TextBox tb_Password = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox tb_ClientID = new TextBox();
        private readonly Button btn_OK = new Button { Text = "&OK" };
        private readonly Button btn_Cancel = new Button { Text = "&Cancel", DialogResult = DialogResult.Cancel };

        /// <summary>
        /// True for a destination (publishing) broker, false for a source broker.
        /// </summary>
        public bool bPublisher { get; set; }

        /// <summary>
        /// Set when the broker is one of the broker plug-in's source or destination brokers.
        /// </summary>
        public bool DestinationSourceBroker { get; set; }

        /// <summary>
        /// The broker as entered, set when the dialog closes with OK.
        /// </summary>
        public XmlElement BrokerElement { get; private set; }

        public AddMqttServer()
        {
            Text = "MQTT Broker";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(330, 240);

            Control[] inputs = { tb_URL, tb_Port, cb_TLS, tb_Username, tb_Password, tb_ClientID };
            string[] labels = { "URL:", "Port:", "", "Username:", "Password:", "Client ID:" };
            for (int i = 0; i < inputs.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], Location = new Point(12, 15 + i * 30), AutoSize = true });
                inputs[i].Location = new Point(90, 12 + i * 30);
                if (!(inputs[i] is CheckBox)) inputs[i].Width = 225;
                Controls.Add(inputs[i]);
            }
            btn_OK.Location = new Point(159, 200);
            btn_Cancel.Location = new Point(240, 200);
            btn_OK.Click += btn_OK_Click;
            Controls.Add(btn_OK);
            Controls.Add(btn_Cancel);
            AcceptButton = btn_OK;
            CancelButton = btn_Cancel;
            Shown += (s, e) => Text = (bPublisher ? "Destination" : "Source") + " MQTT Broker";
        }

        /// <summary>
        /// Opens the dialog on an existing broker element.
        /// </summary>
        public AddMqttServer(XmlElement element) : this()
        {
            if (element == null)
                return;
            foreach (XmlNode node in element.ChildNodes)
            {
                if (!(node is XmlElement child))
                    continue;
                string value = child.GetAttribute("Value");
                switch (child.Name)
                {
                    case "URL": tb_URL.Text = value; break;
                    case "Port": tb_Port.Text = value; break;
                    case "TLS": cb_TLS.Checked = bool.TryParse(value, out bool tls) && tls; break;
                    case "Username": tb_Username.Text = value; break;
                    case "Password": tb_Password.Text = value; break;
                    case "ClientID": tb_ClientID.Text = value; break;
                }
            }
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tb_URL.Text))
            {
                MessageBox.Show(this, "Enter the URL of the broker.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!int.TryParse(tb_Port.Text, out int port) || port < 0 || port > 65535)
            {
                MessageBox.Show(this, "The port must be a number between 0 and 65535.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            XmlDocument doc = new XmlDocument();
            XmlElement element = doc.CreateElement(bPublisher ? "DestinationBroker" : "SourceBroker");
            string[] values = { tb_URL.Text.Trim(), port.ToString(), cb_TLS.Checked.ToString(), tb_Username.Text, tb_Password.Text, tb_ClientID.Text };
            for (int i = 0; i < Settings.Length; i++)
            {
                XmlElement child = doc.CreateElement(Settings[i]);
                child.SetAttribute("Value", values[i]);
                element.AppendChild(child);
            }
            doc.AppendChild(element);
            BrokerElement = element;
            DialogResult = DialogResult.OK;
        }
    }
}
