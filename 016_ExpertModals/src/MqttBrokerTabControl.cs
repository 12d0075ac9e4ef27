/*
 * Edits an MQTT broker configuration through the tab pages built in the designer part, and turns
 * it into XML and back. Loading converts an XDocument to an XmlDocument and passes it through
 * ApplyConfiguration and ApplyExpertConfiguration, which push each element's Value attribute into
 * the control-backed properties. Saving reads those same properties through
 * GetConfigurationProperties and GetExpertConfigurationProperties into an MQTTBroker root that
 * holds a Configuration element and an ExpertConfiguration element. Source and destination brokers
 * are kept as whole XmlElements wrapped in ListBoxBrokerObject items, added or replaced through
 * the AddMqttServer dialog and copied into the output document on save. Many methods catch every
 * exception and log it through LogTrace instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Xml.Linq;
using System.Xml;
using CommonInterfaces.Modals;
using System.IO;
using Debugging;

namespace ExpertModals
{
    public partial class MqttBrokerTabControl : UserControl
    {
        #region Member Variables
        /// <summary>
        /// List item that pairs the text shown in a broker list box (ToString returns Text) with
        /// that broker's XML element, so saving and editing can get the element back from the item.
        /// </summary>
        private class ListBoxBrokerObject
        {
            public string Text { get; set; }
            public XmlElement BrokerElement { get; set; } 

            /// <summary>
            /// This portion has been added since the we must not allow the creation of blank Broker servers.
            /// Brokers must be properly configured on the GUI level
            /// </summary>
            public bool HasElement { get; set; }
            /// <summary>
            /// HasElement is fixed here from the element. GetListBoxBrokers skips items where it is
            /// false, and LoadBrokerToListBox never creates such an item because it returns early
            /// on a null element.
            /// </summary>
            public ListBoxBrokerObject(string text, XmlElement element)
            {
                Text = text;
                BrokerElement = element;
                HasElement = element != null;
            }
            public override string ToString()
            {
                return Text;
            }
        }
        #endregion

        #region Static Properties
        /// <summary>
        /// Fixed size and caption exposed as static values; nothing in this class assigns them
        /// after their initial values.
        /// </summary>
        public static Size FormSize { get; private set; } = new Size(585, 357);
        public static String FormTitle { get; private set; } = "OPC Expert MQTT Broker";
        #endregion

        #region Accessor Properties
        /// <summary>
        /// The XDocument constructor sets this to the loaded document's InnerXml; the parameterless
        /// constructor leaves it null.
        /// </summary>
        public string XmlOriginalString { get; set; }
        /// <summary>
        /// Returns -1 for anything that does not parse as an int, including an empty box.
        /// SaveConfiguration treats a negative value as its signal to offer the default port (the TLS
        /// port's only while TLS is on).
        /// </summary>
        public int TcpPort { get { int result; if (int.TryParse(cmb_tcp_port.Text, out result)) { return result; } else return -1; } set { cmb_tcp_port.Text = value.ToString(); } }      
        /// <summary>
        /// Uses the same parse rule as TcpPort: any text that is not an int, including an empty
        /// box, reads as -1.
        /// </summary>
        public int TlsPort { get { int result; if (int.TryParse(cmb_tls_port.Text, out result)) { return result; } else return -1; } set { cmb_tls_port.Text = value.ToString(); } }      
        /// <summary>
        /// TLS has no backing field. It is on exactly when the TLS port box holds any text, so TLS
        /// and TlsPort share one piece of state.
        /// </summary>
        public bool TLS {
            get
            {
                return !String.IsNullOrEmpty(cmb_tls_port.Text);
            }
            set
            {
                if(value)
                {
                    if(String.IsNullOrEmpty(cmb_tls_port.Text))
                    {
                        // Turning TLS on keeps a port already typed and fills in 8883 only when
                        // the box is empty.
                        cmb_tls_port.Text = "8883";
                    }
                }
                else
                {
                    // Turning TLS off clears the port box, which TlsPort then reads as -1.
                    cmb_tls_port.Text = "";
                }
            }
        }
        /// <summary>
        /// Like TLS, this is derived rather than stored: it is true only when both the username and
        /// the password boxes are non-empty. Setting it to true changes nothing; setting it to
        /// false wipes both boxes.
        /// </summary>
        public bool PasswordRequired { 
            get
            {
                return (!String.IsNullOrEmpty(tb_Username.Text)) && (!String.IsNullOrEmpty(tb_Password.Text));
            }
            set
            {
                if(!value)
                {
                    tb_Username.Text = tb_Password.Text = "";
                }
            }
        }
        /// <summary>
        /// Plain auto-property with no control behind it; GetConfigurationProperties writes its
        /// value out.
        /// </summary>
        public bool PublishDiagnostics { get; set; }
        public String Username { get { return tb_Username.Text; } set { tb_Username.Text = value; } }
        public String Password { get { return tb_Password.Text; } set { tb_Password.Text = value; } }
        public String CertificatePath { get { return tb_certificate_path.Text; } set { tb_certificate_path.Text = value; } }
        public bool AutoAcceptNewCertificates { get { return cb_accept_certificates.Checked; } set { cb_accept_certificates.Checked = value; } }
        public bool RetainPacketsToDisk { get { return cb_retain_packet_disk.Checked; } set { cb_retain_packet_disk.Checked = value; } }
        public bool WriteTopicsToDisk { get { return cb_retain_topics_disk.Checked; } set { cb_retain_topics_disk.Checked = value; } }
        /// <summary>
        /// The NumericUpDown-backed setters throw ArgumentOutOfRangeException outside the control's
        /// Minimum and Maximum: 0 to 1000000 for the timeouts and 0 to 1000 for the burst rate. The
        /// getters truncate the decimal value to int.
        /// </summary>
        public int QualityOfServiceSTimeout { get { return (int)num_qos_timeout.Value; } set { num_qos_timeout.Value = value; } }
        public int ConnectionTimeout { get { return (int)num_connection_timeout.Value; } set { num_connection_timeout.Value = value; } }
        public bool StoreAndForward { get { return cb_store_and_forward.Checked; } set { cb_store_and_forward.Checked = value; } }
        public int BurstRate { get { return (int)num_burst_rate.Value; } set { num_burst_rate.Value = value; } }
        public bool AddPrefix { get { return cb_add_prefix.Checked; } set { cb_add_prefix.Checked = value; } }
        public string TopicPrefix { get { return tb_topic_prefix.Text; } set { tb_topic_prefix.Text = value; } }
        public bool PopulateItems { get { return cb_populate_items.Checked; } set { cb_populate_items.Checked = value; } }
        public int StreamWriteTimeout { get { return (int)num_streamwrite_timeout.Value; } set { num_streamwrite_timeout.Value = value; } }
        public int StreamReadTimeout { get { return (int)num_streamread_timeout.Value; } set { num_streamread_timeout.Value = value; } }
        /// <summary>
        /// The Load handler is the only reader of these two flags, so they must be set before the
        /// control is first loaded to have any effect.
        /// </summary>
        public bool EnableDestinationBrokers { get; set; } = true;
        public bool EnableSourceBrokers { get; set; } = true;
        #endregion

        #region Constructor
        /// <summary>
        /// The other constructors chain here, so the designer fields exist before any
        /// control-backed property is read or set.
        /// </summary>
        public MqttBrokerTabControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Reads the file into an XDocument and passes it on to the XDocument constructor.
        /// </summary>
        public MqttBrokerTabControl(string path) : this(XDocument.Load(path))
        {
        }
        /// <summary>
        /// Load the broker configuration from the xml file
        /// </summary>
        /// <param name="xdoc"></param>
        public MqttBrokerTabControl(XDocument xdoc):this()
        {
            // convert the document to xml document since we are dealing with old code
            XmlDocument doc = new XmlDocument();
            // XmlDocument.Load reads from XDocument.CreateReader, which copies the whole tree into
            // the XmlDocument form that the Apply methods take.
            using(var xmlreader = xdoc.CreateReader())
            {
                doc.Load(xmlreader);
            }
            if (doc == null)
                return;
            XmlOriginalString = doc.InnerXml;
            // Only the children of the document's first node are examined. Children named
            // Configuration or ExpertConfiguration are applied in document order, and any other
            // name is ignored. This matches the layout SaveConfiguration writes: an MQTTBroker
            // root with those two children.
            foreach(XmlElement element in doc.FirstChild.ChildNodes)
            {
                if(element.Name == "Configuration")
                {
                    ApplyConfiguration(element);
                } else if(element.Name == "ExpertConfiguration")
                {
                    ApplyExpertConfiguration(element);
                }
            }
        }
        #endregion

        #region Control Handlers Implementations
        /// <summary>
        /// Enables or disables every control on the source and destination tabs according to the
        /// two Enable flags. It then offers the standard ports as drop-down choices without
        /// changing the text already typed.
        /// </summary>
        private void MqttBrokerTabControl_Load(object sender, EventArgs e)
        {
            foreach(Control c in tab_source.Controls)
            {
                c.Enabled = EnableSourceBrokers;
            }
            foreach (Control c in tab_destination.Controls)
            {
                c.Enabled = EnableDestinationBrokers;
            }
            cmb_tcp_port.Items.Add("1883");
            cmb_tls_port.Items.Add("8883");
        }
        private void btn_add_source_broker_Click(object sender, EventArgs e)
        {
            try
            {
                using (AddMqttServer frm = new AddMqttServer())
                {
                    // With bPublisher false the dialog is opened for a source broker; the
                    // destination add handler differs only in setting bPublisher to true.
                    frm.DestinationSourceBroker = true;
                    frm.bPublisher = false;
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        // On OK the dialog's element is appended to the list. If that element has
                        // no non-empty URL child, LoadBrokerToListBox adds nothing.
                        LoadSourceBroker(frm.BrokerElement);
                    }
                }
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
        }

        /// <summary>
        /// Opens the dialog on the selected source broker's element; on OK the list item is
        /// replaced in place.
        /// </summary>
        private void btn_edit_source_broker_Click(object sender, EventArgs e)
        {
            try
            {
                EditSourceBroker(GetSelectedSourceBroker());
            }
            catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
        }

        private void btn_delete_source_broker_Click(object sender, EventArgs e)
        {
            try
            {
                // With nothing selected, SelectedIndex is -1 and RemoveAt throws
                // ArgumentOutOfRangeException; the catch logs it and the list stays unchanged.
                // Deleting only drops the list item, and the broker leaves the XML the next time
                // the configuration is written.
                lb_source_brokers.Items.RemoveAt(lb_source_brokers.SelectedIndex);
            }
            catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
        }

        private void btn_add_destination_broker_Click(object sender, EventArgs e)
        {
            try
            {
                using (AddMqttServer frm = new AddMqttServer() { bPublisher = true })
                {
                    frm.DestinationSourceBroker = true;
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        LoadDestinationBroker(frm.BrokerElement);
                    }
                }
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
        }

        private void btn_edit_destination_broker_Click(object sender, EventArgs e)
        {
            try
            {
                EditDestinationBroker(GetSelectedDestinationBroker());
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(ex);
            }
        }

        private void btn_delete_destination_broker_Click(object sender, EventArgs e)
        {
            try
            {
                // Behaves like the source delete: with no selection the exception is logged and
                // the list is unchanged.
                lb_destination_brokers.Items.RemoveAt(lb_destination_brokers.SelectedIndex);
            }
            catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Builds the path of BrokerConfiguration.xml inside an "OPC Expert MQTT Broker" folder
        /// beside this assembly. For example, an assembly at C:\App\Expert.dll gives C:\App\OPC
        /// Expert MQTT Broker\BrokerConfiguration.xml. If any step throws, the error is logged and
        /// null is returned.
        /// </summary>
        private string GetBrokerConfigurationPath()
        {
            String path;
            String folder;
            try
            {
                // CodeBase is a file URI, so it passes through UriBuilder and UnescapeDataString,
                // which turn escapes such as %20 back into a plain local path.
                path = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(path);

                path = Uri.UnescapeDataString(uri.Path);
                folder = Path.GetDirectoryName(path);
               
                
                String dir = folder + "\\";
                String datafolder = Path.Combine(folder, "OPC Expert MQTT Broker");
                path = Path.Combine(datafolder, "BrokerConfiguration.xml");


                return path;
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
            return null;
        }
        /// <summary>
        /// Retrieve the current brokers configurations
        /// </summary>
        /// <returns>The current broker configuration document</returns>
        private XmlDocument GetBrokerConfigurationDocument()
        {
            // Loads the file named by GetBrokerConfigurationPath. A null path, or a missing or
            // malformed file, ends in the catch, and the method then returns null.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(GetBrokerConfigurationPath());
                return doc;
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
            return null;
        }
        /// <summary>
        /// Applies the children of a Configuration element: each child's name selects a property,
        /// and its Value attribute supplies the text.
        /// </summary>
        private void ApplyConfiguration(XmlElement element)
        {
            try
            {
                foreach (XmlElement e in element.ChildNodes)
                {
                    // GetAttribute returns an empty string when Value is absent. Numeric and
                    // boolean entries then fail TryParse and keep their current value, while
                    // string entries such as Username are set to empty.
                    String value = e.GetAttribute("Value");
                    switch (e.Name)
                    {
                        case "TcpPort": { int val; if (int.TryParse(value, out val)) TcpPort = val; break; }
                        // In a file saved with TLS off, TlsPort is "-1", which first sets the box
                        // to "-1". The later TLS element, "False", then clears the box, so TLS
                        // stays off after loading. This works only because TLS comes after
                        // TlsPort.
                        case "TlsPort": { int val; if (int.TryParse(value, out val)) TlsPort = val; break; }
                        case "TLS": { bool TLspub; if (bool.TryParse(value, out TLspub)) TLS = TLspub; break; }
                        case "Enabled": { bool enabled; if (bool.TryParse(value, out enabled)) { } break; }
                        case "CertificatePath": CertificatePath = value; break;
                        case "PasswordRequired": { bool val2; if (bool.TryParse(value, out val2)) PasswordRequired = val2; break; }
                        case "Username": Username = value; break;
                        case "Password": Password = value; break;
                        // A value that parses but is out of range, such as 2000000, makes the
                        // NumericUpDown setter throw. The catch below then skips every remaining
                        // child of this element.
                        case "QualityOfServiceTimeout": { int val2; if (int.TryParse(value, out val2)) QualityOfServiceSTimeout = val2; break; }
                        case "RetainPacketsToDisk": { bool val2; if (bool.TryParse(value, out val2)) RetainPacketsToDisk = val2; break; }
                        case "StreamReadTimeout": { int val2; if (int.TryParse(value, out val2)) StreamReadTimeout = val2; break; }
                        case "StreamWriteTimeout": { int val2; if (int.TryParse(value, out val2)) StreamWriteTimeout = val2; break; }
                        case "ConnectionTimeout": { int val2; if (int.TryParse(value, out val2)) ConnectionTimeout = val2; break; }
                        case "AutoAcceptNewCertificates": { bool val2; if (bool.TryParse(value, out val2)) AutoAcceptNewCertificates = val2; break; }
                    }
                }
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
        }
        /// <summary>
        /// Applies an ExpertConfiguration element the same way, except that SourceBroker and
        /// DestinationBroker children are added to the broker lists as whole elements that still
        /// belong to the loaded document.
        /// </summary>
        private void ApplyExpertConfiguration(XmlElement element)
        {
            try
            {
                foreach (XmlElement e in element.ChildNodes)
                {
                    String value = e.GetAttribute("Value");
                    switch (e.Name)
                    {
                        case "StoreAndForward":
                            { bool val2; if (bool.TryParse(value, out val2)) StoreAndForward = val2; break; }

                        case "AddPrefix":
                            { bool val2; if (bool.TryParse(value, out val2)) AddPrefix = val2; break; }

                        case "TopicPrefix":
                            TopicPrefix = value; break;

                        case "WriteTopicsToDisk":
                            { bool val2; if (bool.TryParse(value, out val2)) WriteTopicsToDisk = val2; break; }

                        // A burst rate above 1000 throws in the NumericUpDown setter, and the
                        // catch then skips the remaining children, including any broker elements
                        // that follow.
                        case "BurstRate":
                            { int val2; if (int.TryParse(value, out val2)) BurstRate = val2; break; }

                        case "PopulateItems":
                            { bool val2; if (bool.TryParse(value, out val2)) PopulateItems = val2; break; }

                        case "SourceBroker":
                            LoadSourceBroker(e);
                            break;

                        case "DestinationBroker":
                            LoadDestinationBroker(e);
                            break;
                    }
                }
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
        }
        /// <summary>
        /// Gets the xml document of the currnet configuration
        /// </summary>
        /// <returns></returns>
        public XmlDocument GetXmlDocument()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement element = doc.CreateElement("MQTTBroker");

                // Configuration goes before ExpertConfiguration, which is the same layout
                // SaveConfiguration writes and the XDocument constructor reads.
                element.AppendChild(AddConfigurationXml(doc));
                element.AppendChild(AddExpertConfigurationXml(doc));

                doc.AppendChild(element);

                return doc;
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
            return null;
        }
        /// <summary>
        /// Converts the GUI to an XML string document
        /// </summary>
        /// <returns></returns>
        public string GetXmlConfiguration()
        {
            try
            {
                // The null-conditional operator yields null when GetXmlDocument failed and
                // returned null itself.
                return GetXmlDocument()?.OuterXml;
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
            return null;
        }

        /// <summary>
        /// Save the GUI settings to a file
        /// </summary>
        /// <param name="path">File to save the settings to</param>
        public void SaveConfiguration(string path)
        {
            try
            {
                // Validation runs before anything is built, so returning here leaves any existing
                // file at path untouched.
                if (TcpPort < 0)
                {
                    var result = CustomMessageBox.CustomShowDialog("TCP Port must be a valid intiger between 0 to 65535. MQTT uses port 1883 by default for TCP connections, press \"OK\" if you want to use the default port.", "Invalid TCP port", MessageBoxButtons.OKCancel, MessageBoxIcon.Error, maximum_width: 340);
                    if (result == DialogResult.OK)
                        TcpPort = 1883;
                    else
                        return;
                }
                // The TLS port is checked only while TLS is on: TLS off is an empty TLS port box,
                // which TlsPort reads as -1 and the document keeps with TLS False.
                if (TLS && TlsPort < 0)
                {
                    var result = CustomMessageBox.CustomShowDialog("TLS Port must be a valid intiger between 0 to 65535. MQTT uses port 8883 by default for TCP connections, press \"OK\" if you want to use the default port.", "Invalid TLS port", MessageBoxButtons.OK, MessageBoxIcon.Error, maximum_width: 340);
                    if (result == DialogResult.OK)
                        TlsPort = 8883;
                    else
                        return;
                }
                // Builds the same structure as GetXmlDocument: an MQTTBroker root with
                // Configuration and then ExpertConfiguration.
                XmlDocument doc = new XmlDocument();
                XmlElement element = doc.CreateElement("MQTTBroker");

                element.AppendChild(AddConfigurationXml(doc));
                element.AppendChild(AddExpertConfigurationXml(doc));

                doc.AppendChild(element);

                // Save overwrites the file. An I/O failure is logged and not rethrown, so the
                // caller gets no sign that nothing was written.
                doc.Save(path);

            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
        }
        /// <summary>
        /// These four overloads choose the list box. A selected_index of -1 means append; any other
        /// value replaces the item at that index.
        /// </summary>
        private void LoadSourceBroker(XmlElement element)
        {
            LoadBrokerToListBox(lb_source_brokers, element, -1);
        }
        private void LoadSourceBroker(XmlElement element, int selected_index)
        {
            LoadBrokerToListBox(lb_source_brokers, element, selected_index);
        }
        private void LoadDestinationBroker(XmlElement element)
        {
            LoadBrokerToListBox(lb_destination_brokers, element, -1);
        }
        private void LoadDestinationBroker(XmlElement element, int selected_index)
        {
            LoadBrokerToListBox(lb_destination_brokers, element, selected_index);
        }
        /// <summary>
        /// The display text is the Value of the first child named URL. If there is no such child,
        /// or its Value is empty, the element is not listed and no message is shown.
        /// </summary>
        private void LoadBrokerToListBox(ListBox listbox, XmlElement element,int selected_index)
        {
            try
            {
                if (element == null)
                    return;
                String display = "";
                foreach (XmlElement child in element.ChildNodes)
                {
                    if (child.Name == "URL")
                    {
                        display = child.GetAttribute("Value");
                        break;
                    }
                }
                if (!String.IsNullOrEmpty(display))
                {
                    // IN case of modifiation, simply replace at index
                    if (selected_index >= 0)
                    {
                        // Removing and then inserting at the same index keeps an edited broker in
                        // its place. For example, editing item 2 of 4 leaves it as item 2, now
                        // showing the new URL text and holding the new element.
                        listbox.Items.RemoveAt(selected_index);
                        listbox.Items.Insert(selected_index, new ListBoxBrokerObject(display, element));
                    }
                    else
                    {
                        listbox.Items.Add(new ListBoxBrokerObject(display, element));
                    }
                }
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
        }
        /// <summary>
        /// Turns the configuration dictionary into one child element per entry, each holding its
        /// text in a Value attribute, which is the form ApplyConfiguration reads. If an exception
        /// occurs, the element built so far is still returned.
        /// </summary>
        private XmlElement AddConfigurationXml(XmlDocument document)
        {
            XmlElement element = document.CreateElement("Configuration");
            try
            {
                foreach (var x in GetConfigurationProperties())
                {
                    XmlElement i = document.CreateElement(x.Key);
                    i.SetAttribute("Value", x.Value);
                    element.AppendChild(i);
                }
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
            return element;
        }
        /// <summary>
        /// Writes the expert settings the same way, then appends every source broker followed by
        /// every destination broker.
        /// </summary>
        private XmlElement AddExpertConfigurationXml(XmlDocument document)
        {
            XmlElement element = document.CreateElement("ExpertConfiguration");
            try
            {
                foreach (var x in GetExpertConfigurationProperties())
                {
                    XmlElement i = document.CreateElement(x.Key);
                    i.SetAttribute("Value", x.Value);
                    element.AppendChild(i);
                }
                foreach(var i in GetSourceBrokers())
                {
                    // Each broker element belongs to the document it was loaded from or created
                    // in, and AppendChild rejects nodes from another document, so each one is
                    // deep-copied into this document first. The list items keep their own
                    // elements.
                    var covert = (XmlElement)document.ImportNode(i, true);
                    element.AppendChild(covert);
                }
                foreach (var i in GetDestinationBrokers())
                {
                    var covert = (XmlElement)document.ImportNode(i, true);
                    element.AppendChild(covert);
                }
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
            return element;
        }
        /// <summary>
        /// Retrieve the configuration for the broker
        /// </summary>
        /// <returns>The configuration dictionary</returns>
        private Dictionary<String, String> GetConfigurationProperties()
        {
            Dictionary<String, String> properties = new Dictionary<string, string>();
            try
            {
                // Booleans are written as "True" or "False" by ToString, which bool.TryParse reads
                // back on load. PasswordRequired is derived from Username and Password, which are
                // written after it so that loading it as False does not clear them.
                properties["TcpPort"] = TcpPort.ToString();
                // Must stay before the TLS entry: with TLS off, this writes "-1", and the TLS
                // entry that follows is what empties the box again on load.
                properties["TlsPort"] = TlsPort.ToString();
                properties["QualityOfServiceTimeout"] = QualityOfServiceSTimeout.ToString();
                properties["TLS"] = TLS.ToString();
                properties["PasswordRequired"] = PasswordRequired.ToString();
                properties["Username"] = Username;
                properties["Password"] = Password;
                properties["RetainPacketsToDisk"] = RetainPacketsToDisk.ToString();
                properties["PublishDiagnostics"] = PublishDiagnostics.ToString();
                properties["CertificatePath"] = CertificatePath?.ToString();
                properties["AutoAcceptNewCertificates"] = AutoAcceptNewCertificates.ToString();
                properties["StreamReadTimeout"] = StreamReadTimeout.ToString();
                properties["StreamWriteTimeout"] = StreamWriteTimeout.ToString();
                properties["ConnectionTimeout"] = ConnectionTimeout.ToString();
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
            return properties;
        }
        private Dictionary<string, string> GetExpertConfigurationProperties()
        {
            Dictionary<String, String> dictionary = new Dictionary<string, string>();
            try
            {
                dictionary["StoreAndForward"] = StoreAndForward.ToString();
                dictionary["AddPrefix"] = AddPrefix.ToString();
                dictionary["TopicPrefix"] = TopicPrefix.ToString();
                dictionary["WriteTopicsToDisk"] = WriteTopicsToDisk.ToString();
                dictionary["BurstRate"] = BurstRate.ToString();
                dictionary["PopulateItems"] = PopulateItems.ToString();
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
            return dictionary;
        }

        private IEnumerable<XmlElement> GetSourceBrokers()
        {
            return GetListBoxBrokers(lb_source_brokers.Items);
        }
        private IEnumerable<XmlElement> GetDestinationBrokers()
        {
            return GetListBoxBrokers(lb_destination_brokers.Items);
        }
        /// <summary>
        /// Collects, in list order, the element of each item whose HasElement is true; that order
        /// is the order the brokers appear in in the saved XML.
        /// </summary>
        private IEnumerable<XmlElement> GetListBoxBrokers(ListBox.ObjectCollection collection)
        {
            List<XmlElement> list = new List<XmlElement>();
            try
            {
                foreach (var i in collection)
                {
                    var obj = i as ListBoxBrokerObject;
                    if (!obj.HasElement)
                        continue;
                    list.Add(obj.BrokerElement);
                }
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
            return list;
        }

        private XmlElement GetSelectedSourceBroker()
        {
            return GetSelectedBroker(lb_source_brokers);
        }
        private XmlElement GetSelectedDestinationBroker()
        {
            return GetSelectedBroker(lb_destination_brokers);
        }
        /// <summary>
        /// Returns the selected item's element, or null when nothing is selected.
        /// </summary>
        private XmlElement GetSelectedBroker(ListBox listbox)
        {
            try
            {
                var obj = listbox.SelectedItem as ListBoxBrokerObject;
                if (obj != null)
                {
                    return obj.BrokerElement;
                }
            } catch(Exception ex)
            {
                LogTrace.WriteError(ex);
            }
            return null;
        }
        #endregion

        #region Design Handlers
        /// <summary>
        /// These handlers are empty; port text is checked only in SaveConfiguration.
        /// </summary>
        private void cmb_tcp_port_TextChanged(object sender, EventArgs e)
        {

        }

        private void cmb_tls_port_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The designer creates this button disabled. When it is enabled, a chosen file replaces
        /// the certificate path, and Cancel leaves the path unchanged.
        /// </summary>
        private void btn_certificate_browse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog open = new OpenFileDialog())
            {
                if(open.ShowDialog() == DialogResult.OK)
                {
                    CertificatePath = open.FileName;
                }
            }
        }

        /// <summary>
        /// Setting StoreAndForward from XML also raises this event when the value changes, so the
        /// group follows loaded settings as well as clicks.
        /// </summary>
        private void cb_store_and_forward_CheckedChanged(object sender, EventArgs e)
        {
            gb_store_forward.Enabled = cb_store_and_forward.Checked;
        }
        /// <summary>
        /// The dialog receives the broker element. On OK the returned element replaces the item at
        /// the list's current SelectedIndex.
        /// </summary>
        private void EditSourceBroker(XmlElement element)
        {
            using(var frm = new AddMqttServer(element))
            {
                frm.DestinationSourceBroker = true;
                frm.bPublisher = false;
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    LoadSourceBroker(frm.BrokerElement, lb_source_brokers.SelectedIndex);
                }
            }
        }
        private void EditDestinationBroker(XmlElement element)
        {
            using (var frm = new AddMqttServer(element) { bPublisher = true }) {
                frm.DestinationSourceBroker = true;

                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    LoadDestinationBroker(frm.BrokerElement , lb_destination_brokers.SelectedIndex);
                }
            }
        }
        /// <summary>
        /// IndexFromPoint returns -1 for a click below the last item, and that click is ignored;
        /// otherwise the clicked broker opens for editing.
        /// </summary>
        private void lb_source_brokers_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var index = lb_source_brokers.IndexFromPoint(e.Location);
            if (index == -1)
                return;
            var obj = lb_source_brokers.Items[index] as ListBoxBrokerObject;
            EditSourceBroker(obj.BrokerElement);
        }
        #endregion

        private void tab_control_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Destination version of the source double-click handler, using the same -1 check.
        /// </summary>
        private void lb_destination_brokers_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var index = lb_destination_brokers.IndexFromPoint(e.Location);
            if (index == -1)
                return;
            var obj = lb_destination_brokers.Items[index] as ListBoxBrokerObject;
            EditDestinationBroker(obj.BrokerElement);
        }
    }
}
