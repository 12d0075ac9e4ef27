/*
 * A Windows Forms viewer that connects over OPC UA to a server on the host typed in the combo box,
 * subscribes to its Encode and Decode variables, and shows each message as JSON. Every
 * subscription update is an XmlElement whose attributes (Topic, Index, TotalCount, Json,
 * IsProtobuf, Encode, ByteIndex, ByteSize) drive the tree: the topic becomes a chain of branch
 * nodes, and for protobuf messages each metric becomes a branch or leaf under it. Each node's Tag
 * holds a TagProperties whose payload decides which UpdateJsonControls overload fills the text box
 * and the size statistics when the node is selected. The First, Previous, Next and Last menu items
 * pause live display and call the server's GoTo method with a direction, the last ByteIndex and an
 * encode case from the checkboxes. TreeViewNodes mirrors every tree node by its full slash-joined
 * key so lookups skip walking the tree. Connecting runs on a background thread, so the UI writers
 * re-enter themselves through Invoke.
 */
using Google.Protobuf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Opc.Ua;
using Org.Eclipse.Tahu.Protobuf;
using Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Json_Server_Reader
{
    public partial class JsonServerReader : Form
    {
        /// <summary>
        /// Byte position taken from the ByteIndex attribute of the last message shown by
        /// DisplayJsonControls, and sent back as the start point of Previous and Next calls. It
        /// starts at 0, and ProtobufGotoMethodCall does nothing while it is negative.
        /// </summary>
        private long ProtobufByteIndex;
        public UAServer ProtobufServer = null;
        /// <summary>
        /// Set together with GoToMethodItem while browsing the Parsing folder; both must be
        /// non-null before ProtobufGotoMethodCall will call the server method.
        /// </summary>
        public Resource GoToMethodBranch = null;
        public UAItem GoToMethodItem = null;
        /// <summary>
        /// Only assigned by ConnectToIoTServer; the form disconnects it on closing if it reports
        /// Connected.
        /// </summary>
        public UAServer IoTServer = null;

        //================================================================================
        // variables
        //
        // user settings
        //
        #region user settings


        /// <summary>
        /// show formatted JSON.
        /// </summary>
        public bool ShowFormattedJson
        {
            get
            {
                return cb_formatted_json.Checked;
            }
            set
            {
                cb_formatted_json.Checked = value;
            }
        }

        /// <summary>
        /// Reads and writes the checkbox directly; there is no separate backing field, and
        /// DisplayJsonControls uses it to decide whether received messages are shown.
        /// </summary>
        public bool ShowReceivedMessages
        {
            get
            {
                return cb_show_received.Checked;
            }
            set
            {
                cb_show_received.Checked = value;
            }
        }

        public bool ShowSentMessages
        {
            get
            {
                return cb_show_send.Checked;
            }
            set
            {
                cb_show_send.Checked = value;
            }
        }

        /// <summary>
        /// While true, each UpdateJsonControls overload skips the text box and DisplayIndex stops
        /// following the selected node, so a message fetched by a GoTo call stays on screen while
        /// subscription updates keep extending the tree.
        /// </summary>
        public bool Paused { get; set; } = false;

        /// <summary>
        /// Index shown in the "x of y" label: the selected node's MessageCount when not paused, or
        /// the Index attribute of a GoTo reply.
        /// </summary>
        private int DisplayIndex { get; set; }

        /// <summary>
        /// Taken from the TotalCount attribute of the latest subscription update; keeps its
        /// previous value when the attribute does not parse.
        /// </summary>
        private int DisplayTotal { get; set; }

        /// <summary>
        /// Starts at 2 and subtracts one for each checked show box: both checked gives 0, one
        /// checked gives 1, none gives 2. The value is passed unchanged to the GoTo method as its
        /// encode case, and the empty setter discards assignments.
        /// </summary>
        public int EncodeCase
        {
            get
            {
                int encode = 2;
                
                encode -= ShowSentMessages ? 1 : 0;
                encode -= ShowReceivedMessages ? 1 : 0;

                return encode;
            }
            private set { }
        }



        #endregion

        /// <summary>
        /// Keyed by node Name, which is the full slash-joined path; entries are added alongside
        /// tree nodes in PopulateTreeView and cleared with the tree on disconnect.
        /// </summary>
        private Dictionary<string, TreeNode> TreeViewNodes { get; set; } = new Dictionary<string, TreeNode>();

        /// <summary>
        /// Latest Metric seen for each "topic/metric path" key, overwritten on every protobuf
        /// message.
        /// </summary>
        public Dictionary<string, Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric> Metrics { get; set; } = new Dictionary<string, Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric>();

        /// <summary>
        /// Last Payload parsed for each topic.
        /// </summary>
        public Dictionary<string, Payload> TopicPayloads { get; set; } = new Dictionary<string, Payload>();

        /// <summary>
        /// For each intermediate branch key "topic/branch", the metrics of the latest payload whose
        /// names contain that branch path, replaced as a materialized list on every message.
        /// </summary>
        public Dictionary<string, List<Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric>> SubTopicMetrics { get; set; } = new Dictionary<string, List<Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric>>();

        //================================================================================
        // public constructors
        //
        #region public constructors

        public JsonServerReader()
        {

            // Only the controls are built here; no server objects exist until Connect is pressed.
            InitializeComponent();
        }

        #endregion
        //================================================================================
        // private functions
        //
        #region private functions

        private string TrimTopic(string topic)
        {
            // Topics beginning "spBv1.0" keep their first five slash segments, e.g.
            // "spBv1.0/g/t/n/d/x/y" becomes "spBv1.0/g/t/n/d"; any other topic, including an empty
            // one, comes back unchanged.
            return topic.StartsWith("spBv1.0") ? string.Join("/", topic.Split('/').Take(5)) : topic;
        }

        private string GetMetricPath(string path)
        {
            // Drops the first five segments and keeps at most the next three, e.g.
            // "a/b/c/d/e/m1/m2/m3/m4" gives "m1/m2/m3". A key with five or fewer segments gives an
            // empty string, which every Contains filter that uses it then matches.
            return string.Join("/", path.Split('/').Skip(5).Take(3));
        }

        /// <summary>
        /// Only sets the flag and relabels the menu item; the subscription keeps running and the
        /// tree keeps growing.
        /// </summary>
        private void Pause()
        {
            try
            {
                this.Paused = true;
                this.tsm_pause_json.Text = "&Resume";
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// The flag is cleared before UpdateJsonControls runs, otherwise the refresh would be
        /// skipped; it redisplays the selected node's latest data.
        /// </summary>
        private void Unpause()
        {
            try
            {
                this.Paused = false;
                this.UpdateJsonControls();
                this.tsm_pause_json.Text = "&Pause";
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        private void TogglePause()
        {
            try
            {
                if (this.Paused)
                {
                    this.Unpause();
                    return;
                }

                this.Pause();
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// Needs a selected node; without one the click does nothing. The node's Name goes out as
        /// the topic, and TrimTopic shortens it for spBv1.0 keys.
        /// </summary>
        private void First()
        {
            if (this.JsonTreeView.SelectedNode != null)
            {
                this.First(this.JsonTreeView.SelectedNode.Name);
            }
        }
        /// <summary>
        /// Asks for the first message by going backwards from byte index 0.
        /// </summary>
        private void First(string key)
        {
            try
            {
                // pause the viewer when manually requetsing additional messages.
                this.Pause();

                // ask the server to return the appropriate message.
                this.ProtobufGotoMethodCall(false, key, this.EncodeCase, 0);
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// Asks forward from index -1 with no topic filter. The guard in ProtobufGotoMethodCall
        /// checks the stored ProtobufByteIndex, not this argument, so -1 is passed through to the
        /// server.
        /// </summary>
        private void Last()
        {
            try
            {
                // pause the viewer when manually requetsing additional messages.
                this.Pause();

                // ask the server to return the appropriate message.
                this.ProtobufGotoMethodCall(true, "", this.EncodeCase, -1);
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        private void ShowLast()
        {
            try
            {
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// Goes backwards from the position of the last shown message, with an empty topic, so the
        /// request is not limited to the selected node.
        /// </summary>
        private void Previous()
        {
            try
            {
                // pause the viewer when manually requetsing additional messages.
                this.Pause();

                // ask the server to return the appropriate message.
                this.ProtobufGotoMethodCall(false, "", this.EncodeCase, this.ProtobufByteIndex);
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// Same as Previous but with the direction flag set to true.
        /// </summary>
        private void Next()
        {
            try
            {
                // pause the viewer when manually requetsing additional messages.
                this.Pause();

                // ask the server to return the appropriate message.
                string topic = "";
                this.ProtobufGotoMethodCall(true, topic, this.EncodeCase, this.ProtobufByteIndex);
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        private static string GetOPC_URL(string host, string server, int port)
        {
            UriBuilder builder = new UriBuilder(Utils.UriSchemeOpcTcp, host, port, server);
            return builder.ToString();
        }

        /// <summary>
        /// Same URL with this machine's name as host.
        /// </summary>
        private static string GetLocalURL(string server, int port)
        {
            return JsonServerReader.GetOPC_URL(System.Environment.MachineName, server, port);
        }

        /// <summary>
        /// Builds the description for port 57899 and path "IoTServer" and hooks its events; Connect
        /// is not called here.
        /// </summary>
        private void ConnectToIoTServer()
        {
            try
            {
                if (!string.IsNullOrEmpty(this.cmb_host.Text))
                {
                    ApplicationDescription server = new ApplicationDescription();
                    server.DiscoveryUrls = new StringCollection();
                    server.DiscoveryUrls.Add(JsonServerReader.GetOPC_URL(this.cmb_host.Text, "IoTServer", 57899));
                    server.ApplicationName = new Opc.Ua.LocalizedText("OPC Expert IoT UA Server");

                    this.IoTServer = new UAServer(new EComputer((Resource)null, this.cmb_host.Text), server);
                    this.IoTServer.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.IoTServer_PropertyChanged);
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        private void IoTServer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "Example":
                        {
                            break;
                        }

                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// The null-conditional call makes this a no-op when no server was ever created; the field
        /// keeps the old object.
        /// </summary>
        private void DisconnectProtobufServer()
        {
            try
            {
                this.ProtobufServer?.Disconnect();
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// Runs on the background thread started by btn_connect_Click and reads cmb_host, so it
        /// re-enters itself on the UI thread. Invoke blocks until that call finishes, which
        /// guarantees ProtobufServer is set before SubscribeToProtobufItems runs next on the same
        /// thread.
        /// </summary>
        private void ConnectToProtobufServer()
        {
            try
            {
                if (this.cmb_host.InvokeRequired)
                {
                    this.cmb_host.Invoke(new MethodInvoker(delegate ()
                    {
                        this.ConnectToProtobufServer();
                    }));

                    return;
                }

                if (!string.IsNullOrEmpty(this.cmb_host.Text))
                {
                    // Remembers each host typed in the drop-down once.
                    if (!this.cmb_host.Items.Contains(this.cmb_host.Text))
                    {
                        this.cmb_host.Items.Add(this.cmb_host.Text);
                    }

                    // The discovery URL points at port 57898 with path "ProtobufServer" on the
                    // chosen host.
                    ApplicationDescription server = new ApplicationDescription();
                    server.DiscoveryUrls = new StringCollection();
                    server.DiscoveryUrls.Add(JsonServerReader.GetOPC_URL(this.cmb_host.Text, "ProtobufServer", 57898));
                    server.ApplicationName = new Opc.Ua.LocalizedText("OPC Expert Protobuf UA Server");

                    // Each connect creates a fresh UAServer and replaces the previous reference.
                    this.ProtobufServer = new UAServer(new EComputer((Resource)null, this.cmb_host.Text), server);
                    // This handler receives both subscription updates and connection state
                    // changes.
                    this.ProtobufServer.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.ProtobufServer_PropertyChanged);
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// Connects if needed, browses to the root branch matched by name, then to its Parsing
        /// folder, and sorts the folder's items: paths containing Encode or Decode are subscribed,
        /// and a path containing GoTo is kept as the navigation method. The checks run in that
        /// order, so a path containing several of these words is classified by the first match.
        /// </summary>
        private void SubscribeToProtobufItems()
        {
            try
            {
                if (this.ProtobufServer == null)
                {
                    return;
                }

                if (!this.ProtobufServer.Connected)
                {
                    // Connect is tried once; if the server still does not report Connected, the
                    // method ends without subscribing.
                    this.ProtobufServer.Connect();
                }

                // Passed by ref, so the server call may change it.
                int samplingInterval = 1000;
                if (this.ProtobufServer.Connected)
                {
                    // subscribe to all the variables under the 'Parsing' folder.
                    List<Resource> server_children = this.ProtobufServer.Browse();
                    
                    // select the folder with all the OPC variables 
                    UABranch root = server_children.FirstOrDefault(i => i.BrowsePath == "OPC Expert Protobuf Server") as UABranch;
                    // Without the root branch nothing is subscribed and the GoTo fields stay null,
                    // which leaves the menu navigation doing nothing.
                    if (root != null)
                    {
                        // get the Parsing folder which has all the useful OPC methods and variables
                        Resource parsing = root.Browse().FirstOrDefault(i => i.BrowsePath == "Parsing");
                        // If no Parsing child exists, parsing is null and the Browse call below
                        // throws into the outer catch, so nothing is subscribed.
                        List<EItem> items = new List<EItem>();
                        // The foreach casts each child to UAItem, so a child of another type ends
                        // the loop through the outer catch.
                        foreach (UAItem item in parsing.Browse())
                        {
                            if (item.BrowsePath.Contains("Encode"))
                            {
                                items.Add(item);
                            }
                            else if (item.BrowsePath.Contains("Decode"))
                            {
                                items.Add(item);
                            }
                            else if (item.BrowsePath.Contains("GoTo"))
                            {
                                // The method is later called on this branch; the Parsing folder is
                                // used when the item has no parent.
                                this.GoToMethodBranch = item.Parent ?? parsing;
                                this.GoToMethodItem = item;
                            }
                        }

                        // Subscribe to all items in the Protobuf Server.
                        if (this.ProtobufServer.SubscribeToItems(items, ref samplingInterval))
                        {
                            // log subscribed items.
                            foreach (EItem item in items)
                            {
                                // Logging happens only after SubscribeToItems reports success.
                                Console.WriteLine("Successfully subscribed to item \"{0}\"", item.BrowsePath);
                            }
                        }
                    }
                    else
                    {
                        // failed to find root node
                    }
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }






        private void UpdateJsonTextBox(List<EItem> items)
        {
            try
            {
                foreach (EItem item in items)
                {
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// For SubscriptionUpdate the changed items arrive as the sender, not in the event
        /// arguments.
        /// </summary>
        private void ProtobufServer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "SubscriptionUpdate":
                        {
                            if (sender is List<EItem> items)
                            {
                                // update the main window with the latest results.
                                foreach (EItem item in items)
                                {
                                    // Diagnostic items are skipped before any name is checked.
                                    if (item.BrowsePath.Contains("_ExpertDiagnostics"))
                                    {
                                        continue;
                                    }

                                    // Encode and Decode items are handled the same way, and only
                                    // when their value is an XmlElement; other items are ignored.
                                    switch (item.UserFriendlyName)
                                    {
                                        case "Encode":
                                        case "Decode":
                                        {
                                                if (item.Properties.Value is XmlElement element)
                                                {
                                                    // UpdateTreeView moves itself onto the UI thread, so
                                                    // calling it from the subscription thread is
                                                    // expected here.
                                                    this.UpdateTreeView(element);
                                                }

                                                break;
                                        }
                                    }
                                }
                            }

                            break;
                        }

                    case "ServerConnection":
                        {
                            if (this.ProtobufServer != null)
                            {
                                // Button text follows the Connected flag, and the button disabled
                                // during connecting is enabled again.
                                this.Invoke(new MethodInvoker(delegate ()
                                {
                                    this.btn_connect.Text = this.ProtobufServer.Connected ? "&Disconnect" : "&Connect";
                                    this.btn_connect.Enabled = true;
                                }));
                            }

                            break;
                        }

                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// Calls the server's GoTo method with arguments in the order next, protobyte_index,
        /// encode_case, topic, and shows the first returned value when it is an XmlElement.
        /// </summary>
        private void ProtobufGotoMethodCall(bool next, string topic, int encode_case, long protobyte_index)
        {

            try
            {
                if (this.ProtobufServer != null)
                {
                    // Checks the stored field, not the protobyte_index argument.
                    if (this.ProtobufByteIndex >= 0)
                    {
                        if (this.GoToMethodBranch != null && this.GoToMethodItem != null)
                        {
                            // disable next and previous buttons until a response is returned from the server
                            this.DisableButtons();

                            topic = this.TrimTopic(topic);

                            // Menu clicks call this on the UI thread, so the form waits for the
                            // server's reply.
                            XmlElement element = this.ProtobufServer.CallMethod(this.GoToMethodBranch, this.GoToMethodItem, new object[] { next, protobyte_index, encode_case, topic }).FirstOrDefault() as XmlElement;
                            if (element != null)
                            {
                                // Goes straight to DisplayJsonControls, skipping the Paused check
                                // in UpdateJsonControls(XmlElement), so the reply is shown even
                                // though navigation paused the viewer.
                                this.DisplayJsonControls(element);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }

            this.EnableButtons();
        }

        /// <summary>
        /// Re-enters on the UI thread, then stores the total, builds the topic branch, adds metric
        /// nodes, and refreshes the selection. PopulateTreeView(element) must run first because
        /// PopulateTreeviewPayload returns early when the topic has no node yet.
        /// </summary>
        private void UpdateTreeView(XmlElement element)
        {
            try
            {
                if (this.JsonTreeView.InvokeRequired)
                {
                    this.JsonTreeView.Invoke(new MethodInvoker(delegate ()
                    {
                        this.UpdateTreeView(element);
                    }));

                    return;
                }

                if (int.TryParse(element.GetAttribute("TotalCount"), out int val))
                {
                    this.DisplayTotal = val;
                }

                this.PopulateTreeView(element);
                this.PopulateTreeviewPayload(element);

                this.UpdateJsonControls();
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        private void PopulateTreeviewPayload(XmlElement element)
        {
            try
            {
                string topic = element.GetAttribute("Topic");
                // int.Parse throws on a missing or non-numeric Index, and the catch ends the
                // method with nothing added.
                int message_count = int.Parse(element.GetAttribute("Index"));

                if (!this.TreeViewNodes.ContainsKey(topic))
                {
                    return;
                }
                
                // Messages not flagged as protobuf stay as a single topic branch tagged with the
                // element.
                if (bool.TryParse(element.GetAttribute("IsProtobuf"), out bool protobuf_topic) && protobuf_topic)
                {
                    // The Json attribute is parsed with the protobuf JSON parser into a Payload
                    // message.
                    Payload payload = Payload.Parser.ParseJson(element.GetAttribute("Json"));
                    this.TopicPayloads[topic] = payload;

                    foreach (Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric metric in payload.Metrics)
                    {
                        // The name is preferred; without one the alias is used as a decimal
                        // string, and a metric with neither is skipped.
                        string metric_path = metric.Name;
                        if (!metric.HasName)
                        {
                            if (!metric.HasAlias)
                            {
                                continue;
                            }

                            metric_path = metric.Alias.ToString();
                        }

                        string full_metric_path = metric_path;

                        // Example: metric "A/B/C" under topic T splits into branches [A, B] and
                        // leaf name C. The loop handles "A" with key "T/A", then "A/B" with key
                        // "T/A/B", creating each missing branch under the topic node; C is then
                        // added under "T/A/B".
                        if (metric_path.Contains("/"))
                        {
                            List<string> split_path = metric_path.Split('/').ToList();
                            string metric_name = split_path.LastOrDefault();
                            split_path.RemoveAt(split_path.Count() - 1);

                            for (int i = 0; i < split_path.Count(); i++)
                            {
                                string metric_branch_path = string.Join("/", split_path.Take(i + 1));
                                string metric_node_key = string.Format("{0}/{1}", topic, metric_branch_path);

                                if (!this.TreeViewNodes.ContainsKey(metric_node_key))
                                {
                                    // The tag is a deferred Where query over this payload,
                                    // evaluated only when the branch is displayed.
                                    // PopulateTreeView walks every level of the branch path, so
                                    // existing levels on the way (here "T/A" when creating
                                    // "T/A/B") get their tag replaced too.
                                    this.PopulateTreeView(this.TreeViewNodes[topic], metric_branch_path, payload.Metrics.Where(m => m.Name.Contains(metric_branch_path)), topic, message_count);
                                }

                                // Refreshed on every message, even when the branch already exists,
                                // using ToList so the list holds the current metrics.
                                this.SubTopicMetrics[metric_node_key] = payload.Metrics.Where(m => m.Name.Contains(metric_branch_path)).ToList();
                            }

                            string parent_path = string.Join("/", split_path.ToArray());
                            string parent_node_key = string.Format("{0}/{1}", topic, parent_path);

                            // The leaf is added only when its parent branch exists.
                            if (this.TreeViewNodes.ContainsKey(parent_node_key))
                            {
                                // An existing leaf is not recreated; its tag is updated to the
                                // latest metric and message count.
                                this.PopulateTreeView(this.TreeViewNodes[parent_node_key], metric_name, metric, topic, message_count);
                            }
                        }
                        else
                        {
                            if (this.TreeViewNodes.ContainsKey(topic))
                            {
                                // Names without a slash go directly under the topic node.
                                this.PopulateTreeView(this.TreeViewNodes[topic], metric_path, metric, topic, message_count);
                            }
                        }

                        // set icons for metrics.
                        string metric_key = string.Format("{0}/{1}", topic, full_metric_path);
                        // Only leaves get the Item icon; branches keep their BranchClosed or
                        // BranchOpen keys, which the expand and collapse handlers rely on.
                        if (this.TreeViewNodes.ContainsKey(metric_key))
                        {
                            this.TreeViewNodes[metric_key].ImageKey = "Item";
                            this.TreeViewNodes[metric_key].SelectedImageKey = "Item";
                        }

                        this.Metrics[metric_key] = metric;
                    }
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        private void PopulateTreeView(XmlElement element)
        {
            // The topic is the path and the whole element the tag, e.g. topic "a/b/c" creates root
            // "a" and children "a/b" and "a/b/c", all tagged with this element. int.Parse here
            // throws to the caller's catch.
            this.PopulateTreeView(null, element.GetAttribute("Topic"), element, element.GetAttribute("Topic"), int.Parse(element.GetAttribute("Index")));
        }

        /// <summary>
        /// Node names are full keys built from the branch's Name plus the joined path prefix, e.g.
        /// branch "T" and path "A/B" give "T/A" then "T/A/B"; the visible text is only the segment.
        /// </summary>
        private void PopulateTreeView(TreeNode branch, string path, object tag, string topic, int message_count)
        {
            try
            {
                string[] paths = path.Split('/');
                
                string node_name = null;
                if (branch != null)
                {
                    node_name = branch.Name;
                }

                for (int i = 0; i < paths.Count(); i++)
                {
                    string node_path = string.Join("/", paths.ToArray().Take(i + 1).ToArray());

                    if (!string.IsNullOrEmpty(node_name))
                    {
                        node_path = string.Format("{0}/{1}", node_name, node_path);
                    }

                    // Only the first segment of a call with no branch goes into the root
                    // collection; every other level is added below the current branch.
                    if (i == 0 && branch == null)
                    {
                        // add new top-most branch

                        if (!this.JsonTreeView.Nodes.ContainsKey(node_path))
                        {
                            TreeNode node = new TreeNode(paths[i])
                            {
                                Name = node_path,
                                ImageKey = "BranchClosed"
                            };

                            node.Tag = new TagProperties(topic, tag);
                            this.JsonTreeView.Nodes.Add(node);
                            this.TreeViewNodes.Add(node_path, node);
                        }

                        // update branch to the just added node
                        branch = this.JsonTreeView.Nodes[node_path];
                    }
                    else if (branch != null)
                    {
                        // add new branch

                        if (!branch.Nodes.ContainsKey(node_path))
                        {
                            TreeNode node = new TreeNode(paths[i])
                            {
                                Name = node_path,
                                ImageKey = "BranchClosed"
                            };

                            branch.Nodes.Add(node);
                            this.TreeViewNodes.Add(node_path, node);
                        }

                        // update branch to the just added node
                        branch = branch.Nodes[node_path];
                    }

                    // update branch tag so that the right data is returned
                    if (branch != null)
                    {
                        // Every level walked is retagged with the same topic, payload and count,
                        // so after each message all nodes on the topic path point at the latest
                        // element.
                        if (branch.Tag is TagProperties properties)
                        {
                            properties.Topic = topic;
                            properties.Payload = tag;
                            properties.MessageCount = message_count;
                        }
                        else
                        {
                            branch.Tag = new TagProperties(topic, tag) { MessageCount = message_count };
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        private void EnableButtons()
        {
            this.ToggleButtons(true);
        }

        private void DisableButtons()
        {
            this.ToggleButtons(false);
        }

        /// <summary>
        /// Re-enters on the UI thread when needed, and switches all five navigation items together,
        /// including Pause.
        /// </summary>
        private void ToggleButtons(bool enabled)
        {
            try
            {
                if (this.menuStrip1.InvokeRequired)
                {
                    this.menuStrip1.Invoke(new MethodInvoker(delegate ()
                    {
                        this.ToggleButtons(enabled);
                    }));

                    return;
                }

                this.tsm_first_json.Enabled = enabled;
                this.tsm_last_json.Enabled = enabled;
                this.tsm_next_json.Enabled = enabled;
                this.tsm_previous_json.Enabled = enabled;
                this.tsm_pause_json.Enabled = enabled;
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// Does nothing when the Encode attribute does not parse or the message's direction is
        /// hidden by the show checkboxes; in that case ProtobufByteIndex keeps its old value.
        /// </summary>
        private void DisplayJsonControls(XmlElement element)
        {
            if (bool.TryParse(element.GetAttribute("Encode"), out bool encode))
            {
                // verify that the message shpuld be displayed.
                if ((encode && this.ShowSentMessages) || (!encode && this.ShowReceivedMessages))
                {
                    // The position used by the next navigation request is only updated for
                    // messages that are shown.
                    if (long.TryParse(element.GetAttribute("ByteIndex"), out long index))
                    {
                        // update index for controlin next/pvious requests.
                        this.ProtobufByteIndex = index;
                    }

                    string json = element.GetAttribute("Json");
                    if (bool.TryParse(element.GetAttribute("IsProtobuf"), out bool protobuf) & protobuf)
                    {
                        // For protobuf messages the JSON is narrowed to the selected node's
                        // metrics.
                        json = this.GetProtobufJson(json);
                    }

                    this.DisplayJson(json);
                    // Statistics compare the raw Json attribute length with ByteSize, not the
                    // narrowed text; int.Parse throws when ByteSize is missing, and callers catch
                    // it.
                    this.DisplayStatistics(element.GetAttribute("Json").Length, int.Parse(element.GetAttribute("ByteSize")));
                    // Only the field changes here; the count label is rewritten by
                    // UpdateJsonControls().
                    this.DisplayIndex = int.Parse(element.GetAttribute("Index"));
                }
            }
        }

        /// <summary>
        /// With a branch node selected, returns the payload's metrics whose names contain the
        /// node's metric path, newest first, as one Payload's JSON; with a leaf selected, returns
        /// only the newest match, or null when none match. A topic node or an exception, including
        /// no selected node, returns the JSON unchanged.
        /// </summary>
        private string GetProtobufJson(string json)
        {
            try
            {
                if (this.JsonTreeView.SelectedNode.Tag is TagProperties branch_properties && branch_properties.Payload is IEnumerable<Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric> metrics)
                {
                    string path = this.GetMetricPath(this.JsonTreeView.SelectedNode.Name);

                    Payload payload = Payload.Parser.ParseJson(json);
                    return this.MetricCollectionToJson(payload.Metrics.Where(m => m.Name.Contains(path)).OrderByDescending(m => m.Timestamp));
                }

                if (this.JsonTreeView.SelectedNode.Tag is TagProperties leaf_properties && leaf_properties.Payload is Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric)
                {
                    string path = this.GetMetricPath(this.JsonTreeView.SelectedNode.Name);

                    Payload payload = Payload.Parser.ParseJson(json);
                    return payload?.Metrics.Where(m => m.Name.Contains(path)).OrderByDescending(m => m.Timestamp).FirstOrDefault()?.ToString();
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }

            return json;
        }

        /// <summary>
        /// Chooses the display by the tag's payload type: the topic's XmlElement, a branch's metric
        /// collection, or a leaf's single metric.
        /// </summary>
        private void UpdateJsonControls()
        {
            // get properties of the selected node
            if (this.JsonTreeView.SelectedNode != null && this.JsonTreeView.SelectedNode.Tag is TagProperties properties)
            {
                if (!this.Paused)
                {
                    // While not paused the index follows the selected node.
                    this.DisplayIndex = properties.MessageCount;
                }

                this.DisplayTopic(properties.Topic);

                if (properties.Payload is XmlElement element)
                {
                    this.UpdateJsonControls(element);
                }
                else if (properties.Payload is IEnumerable<Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric> metricCollection)
                {
                    this.UpdateJsonControls(metricCollection);
                }
                else if (properties.Payload is Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric metric)
                {
                    this.UpdateJsonControls(metric);
                }

                // update the displayed index.
                this.DisplayCount(this.DisplayIndex.ToString(), this.DisplayTotal.ToString());
            }
        }

        /// <summary>
        /// Google.Protobuf message ToString yields JSON, and ToByteArray gives the binary size it
        /// is compared against.
        /// </summary>
        private void UpdateJsonControls(Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric metric)
        {
            try
            {
                if (!this.Paused)
                {
                    if (metric != null)
                    {
                        // transform Payload into JSON.
                        string json = metric.ToString();

                        // display JSON in text box.
                        this.DisplayJson(json);

                        // display format length and byte length to show compression achived by Protobuf or GZip.
                        int byteArrayLength = metric.ToByteArray().Length;

                        // display statistics regarding compared sizes.
                        this.DisplayStatistics(json.Length, byteArrayLength);
                    }
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        private void UpdateJsonControls(IEnumerable<Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric> metrics)
        {
            try
            {
                if (!this.Paused)
                {
                    // Both the JSON and the byte size are measured on a new Payload wrapping the
                    // collection.
                    Payload payload = this.ConvertMetricCollectionToPayload(metrics);
                    string json = this.MetricCollectionToJson(payload);

                    // display JSON in text box.
                    this.DisplayJson(json);

                    // display format length and byte length to show compression achived by Protobuf or GZip.
                    int byteArrayLength = payload.ToByteArray().Length;

                    // display statistics regarding compared sizes.
                    this.DisplayStatistics(json.Length, byteArrayLength);
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        private Payload ConvertMetricCollectionToPayload(IEnumerable<Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric> metrics)
        {
            Payload payload = new Payload();
            // AddRange enumerates a deferred query here, against the payload captured when the
            // node was tagged.
            payload.Metrics.AddRange(metrics);
            return payload;
        }

        private string MetricCollectionToJson(IEnumerable<Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric> metrics)
        {
            return this.MetricCollectionToJson(this.ConvertMetricCollectionToPayload(metrics));
        }
        /// <summary>
        /// Google.Protobuf messages format themselves as JSON in ToString.
        /// </summary>
        private string MetricCollectionToJson(Payload payload)
        {
            // transform Payload into JSON.
            return payload.ToString();
        }

        /// <summary>
        /// This path honours Paused, unlike ProtobufGotoMethodCall, which calls DisplayJsonControls
        /// directly.
        /// </summary>
        private void UpdateJsonControls(XmlElement element)
        {
            try
            {
                if (!this.Paused)
                {
                    this.DisplayJsonControls(element);
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// Calculates the ratio in which the size of the compressed stream decrease from original size in base 10.
        /// </summary>
        /// <param name="length">The length of the raw message in bytes.</param>
        /// <param name="size">The size of the compressed message.</param>
        /// <returns></returns>
        private decimal LengthRatio(int length, int size)
        {
            // Percentage saved, e.g. length 1000 and size 250 give 100 × 750 / 1000 = 75. Both
            // zero gives 0.
            return ((length == 0) && (size == 0)) ? 0M :
                100M * ((decimal)(length - size) / (decimal)length);
        }

        /// <summary>
        /// Formats the length as a string in bytes, KB and MB.
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        private string LengthFormat(int length)
        {
            // Integer division, so 1500 gives "1 KB (1,500 Bytes)" and 900 gives "900 Bytes";
            // separators follow the current culture.
            int kbytes = length / 1024;
            return kbytes < 1 ? string.Format("{0:n0} Bytes", length) : string.Format("{1:n0} KB ({0:n0} Bytes)", length, kbytes);
        }
        private string TimeFormat(DateTime time)
        {
            // Local date and time followed by the UTC time, all with millisecond precision.
            return string.Format("{0} at {1} ({2} UTC)", time.ToLocalTime().ToString("yyyy-MM-dd"), time.ToLocalTime().ToString("HH:mm:ss.fff"), time.ToUniversalTime().ToString("HH:mm:ss.fff"));
        }

        private string CompressionFormat(int size, decimal ratio)
        {
            int kbytes = size / 1024;
            // The ratio is rounded by N0, e.g. size 250 and ratio 75 give "250 Bytes (75%
            // compression)"; 2048 gives "2 KB (2,048 Bytes) at …".
            return kbytes < 1 ? string.Format("{0:n0} Bytes ({1:N0}% compression)", size, ratio) : string.Format("{2:n0} KB ({0:n0} Bytes) at {1:N0}% compression", size, ratio, kbytes);
        }

        private void DisplayCount(string index, string total)
        {
            try
            {
                if (this.lb_message_count.InvokeRequired)
                {
                    this.lb_message_count.Invoke(new MethodInvoker(delegate ()
                    {
                        this.DisplayCount(index, total);
                    }));

                    return;
                }

                // E.g. index 3 and total 10 show "3 of 10".
                this.lb_message_count.Text = string.Format("{0} of {1}", index, total);
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        private void DisplayTopic(string topic)
        {
            try
            {
                if (this.tb_topic.InvokeRequired)
                {
                    this.tb_topic.Invoke(new MethodInvoker(delegate ()
                    {
                        this.DisplayTopic(topic);
                    }));

                    return;
                }

                this.tb_topic.Text = topic;
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        private void DisplayJson(string json)
        {
            try
            {
                if (this.tb_json.InvokeRequired)
                {
                    this.tb_json.Invoke(new MethodInvoker(delegate ()
                    {
                        this.DisplayJson(json);
                    }));

                    return;
                }

                // The text is reparsed and indented first; text that is not a JSON object throws
                // into the catch and leaves the box unchanged. Functions.FullConvert is then
                // applied only when formatted display is checked.
                json = JsonServerReader.FullFormat(json);
                this.tb_json.Text = this.ShowFormattedJson ? Functions.FullConvert(json) : json;
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        public static string FullFormat(string json)
        {
            // JObject.Parse accepts only a top-level object, and ToString re-emits it indented.
            return JObject.Parse(json).ToString();
        }

        private void DisplayStatistics(int full_length, int byte_length)
        {
            // E.g. 1000 and 250 become "1,000 Bytes" and "250 Bytes (75% compression)".
            this.DisplayStatistics(this.LengthFormat(full_length), this.CompressionFormat(byte_length, this.LengthRatio(full_length, byte_length)));
        }
        private void DisplayStatistics(string full_length, string protobuf_ratio)
        {
            try
            {
                if (this.tb_json.InvokeRequired)
                {
                    this.tb_json.Invoke(new MethodInvoker(delegate ()
                    {
                        this.DisplayStatistics(full_length, protobuf_ratio);
                    }));
                    return;
                }

                this.lb_json_length.Text = full_length;
                this.lb_protobuf_length.Text = protobuf_ratio;
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// One background thread per address runs the reverse DNS lookup, so slow lookups do not
        /// hold each other up; lookup failures are dropped and nothing is added for that address.
        /// </summary>
        private void BrowseProtobufServers()
        {
            try
            {
                foreach (string address in GetARP())
                {
                    Thread thread = new Thread(delegate ()
                    {
                        try
                        {
                            IPHostEntry host = Dns.GetHostEntry(address);

                            this.cmb_host.Invoke(new MethodInvoker(delegate ()
                            {
                                // The upper-cased host name is added without checking for
                                // duplicates.
                                this.cmb_host.Items.Add(host.HostName.Replace(".local", ".local").ToUpper());
                            }));
                        }
                        catch (Exception)
                        {
                            // ignore errors.
                        }
                    });

                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (Exception)
            {
                // ignore errors.
            }
        }

        /// <summary>
        /// Runs "arp -a" with output redirected and keeps lines starting with two spaces that split
        /// into exactly three words, returning the first word as the address; the per-interface
        /// column header splits into more words and is dropped.
        /// </summary>
        private static List<string> GetARP()
        {
            List<string> ARP_Results = new List<string>();

            Process process = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = "arp.exe",
                    CreateNoWindow = true,
                    Arguments = "-a",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                }
            };
            process.Start();

            using (System.IO.StreamReader streamReader = new System.IO.StreamReader(process.StandardOutput.BaseStream, process.StandardOutput.CurrentEncoding))
            {
                string line = "";

                while ((line = streamReader.ReadLine()) != null)
                {
                    if (line.StartsWith("  "))
                    {
                        string[] result = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (result.Length == 3)
                            ARP_Results.Add(result[0]);
                    }
                }

                streamReader.Close();
            }
            return ARP_Results;
        }

        #endregion
        //================================================================================
        // event handlers
        //
        #region event handlers


        private void JsonServerReader_Load(object sender, EventArgs e)
        {
            // These keys must match the ImageKey strings set by PopulateTreeView,
            // PopulateTreeviewPayload and the expand and collapse handlers.
            ImageList imageList = new ImageList();
            imageList.ImageSize = new Size(16, 16);
            imageList.ColorDepth = ColorDepth.Depth32Bit;
            imageList.Images.Add("BranchClosed", Properties.Resources.Branch_Closed__2_);
            imageList.Images.Add("BranchOpen", Properties.Resources.Branch_Open__2_);
            imageList.Images.Add("Item", Properties.Resources.OpcItem);
            this.JsonTreeView.ImageList = imageList;

            this.cmb_host.Text = "localhost";
        }

        private void tsm_first_json_Click(object sender, EventArgs e)
        {
            this.First();
        }

        private void tsm_previous_json_Click(object sender, EventArgs e)
        {
            this.Previous();
        }

        private void tsm_pause_json_Click(object sender, EventArgs e)
        {
            this.TogglePause();
        }

        private void tsm_next_json_Click(object sender, EventArgs e)
        {
            this.Next();
        }

        private void tsm_last_json_Click(object sender, EventArgs e)
        {
            this.Last();
        }

        private void JsonServerReader_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Each server is disconnected only when it exists and reports Connected.
            if (this.ProtobufServer != null && this.ProtobufServer.Connected)
            {
                this.ProtobufServer.Disconnect();
            }

            if (this.IoTServer != null && this.IoTServer.Connected)
            {
                this.IoTServer.Disconnect();
            }
        }

        private void btn_connect_Click(object sender, EventArgs e)
        {
            // The action is chosen by the button's current text, which the ServerConnection
            // handler keeps in step with the connection.
            if(this.btn_connect.Text.Equals("&Connect"))
            {
                // The button and host box stay disabled until the ServerConnection handler
                // re-enables the button.
                this.btn_connect.Enabled = false;
                this.btn_connect.Text = "Connecting...";
                this.cmb_host.Enabled = false;

                Thread thread = new Thread(delegate ()
                {
                    // Same thread and in this order, so subscribing sees the server created by the
                    // connect step.
                    this.ConnectToProtobufServer();
                    this.SubscribeToProtobufItems();
                });

                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                // The button label is left for the ServerConnection handler to change, while the
                // host box is unlocked at once.
                this.DisconnectProtobufServer();
                this.cmb_host.Enabled = true;
                // This removes tree nodes and their TreeViewNodes entries. Metrics, TopicPayloads
                // and SubTopicMetrics keep their entries.
                this.JsonTreeView.Nodes.Clear();
                this.TreeViewNodes.Clear();
            }
        }

        // ================================================================================
        // TopicTreeView
        // 
        #region TopicTreeView


        private void TopicTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {

        }

        private void TopicTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Any selection change redraws the text, topic and count for the new node.
            this.UpdateJsonControls();
        }

        #endregion

        private void JsonTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Only nodes whose icon key contains "Branch" switch icons; leaves keep Item.
            if (e.Node?.ImageKey?.Contains("Branch") ?? false)
            {
                e.Node.ImageKey = "BranchOpen";
                e.Node.SelectedImageKey = "BranchOpen";
            }
        }

        private void JsonTreeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node?.ImageKey?.Contains("Branch") ?? false)
            {
                e.Node.ImageKey = "BranchClosed";
                e.Node.SelectedImageKey = "BranchClosed";
            }
        }

        #endregion
    }
}
