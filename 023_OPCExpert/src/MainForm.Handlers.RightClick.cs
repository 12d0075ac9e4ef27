using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Debugging;
using OPCExpert.Modals;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Nodes = CommonInterfaces.Interfaces.Nodes;

namespace OPCExpert
{
    /// <summary>
    /// Right-click (cmsRightClick) commands on computers, servers, branches and items of the two
    /// trees and the item lists.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Selection

        /// <summary>The tree that last had the focus (the left tree unless the right one did).</summary>
        private TreeView FocusedTree => LastFocused == eFocused.RightTree ? tvRightTree : tvLeftTree;

        /// <summary>
        /// The resource the command applies to: a resource passed as sender (calls from code), the
        /// first selected row of the focused list, or the selected node of the focused tree.
        /// </summary>
        private Resource GetSelectedResource(object sender = null)
        {
            if (sender is Resource resource) return resource;
            if (LastFocused == eFocused.ItemListView)
            {
                EItem item = GetSelectedItems(eFocused.ItemListView, true).FirstOrDefault() ?? GetSelectedItems(eFocused.ItemListView, false).FirstOrDefault();
                if (item != null) return item;
            }
            return FocusedTree.SelectedNode?.Tag as Resource;
        }

        /// <summary>The selected items, active or not, of the focused list or tree.</summary>
        private List<EItem> GetAllSelectedItems()
        {
            if (LastFocused == eFocused.ItemListView)
                return GetSelectedItems(eFocused.ItemListView, true).Concat(GetSelectedItems(eFocused.ItemListView, false)).Distinct().ToList();
            return GetSelectedItems(LastFocused);
        }

        private void RunWorker(params object[] arguments)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += BackgroundThread_Work;
            worker.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
            worker.RunWorkerAsync(arguments.ToList());
        }

        #endregion

        #region Computers

        /// <summary>Adds a computer, by name or IP address, under the network.</summary>
        private void TSB_AddComputer_Click(object sender, EventArgs e)
        {
            string name;
            using (RequestStringInput input = new RequestStringInput("Enter the computer name or IP address:"))
            {
                input.Text = "Add Computer";
                if (input.ShowDialog() != DialogResult.OK || string.IsNullOrWhiteSpace(input.sUserInput)) return;
                name = input.sUserInput.Trim();
            }
            if (m_ResourceList.Exists(r => r is EComputer && string.Equals(r.BrowsePath, name, StringComparison.OrdinalIgnoreCase)))
            {
                CustomMessageBox.CustomShowDialog("\"" + name + "\" is already in the tree.", "Add Computer");
                return;
            }
            EComputer computer = new EComputer(m_entirenetwork, name);
            if (computer.IsLocal)
            {
                CustomMessageBox.CustomShowDialog("\"" + name + "\" is this computer.", "Add Computer");
                return;
            }
            m_entirenetwork.Computers.Add(computer);
            if (AddResourceNode(computer))
                AddTreeNode(computer);
            WriteEventLog(computer.UserFriendlyName, "Added computer \"{0}\".", name);
        }

        /// <summary>Removes a remote computer, its servers and its cache entries.</summary>
        private void TSB_RemoveComputer_Click(object sender, EventArgs e)
        {
            EComputer computer = GetSelectedResource(sender) as EComputer;
            if (computer == null || computer.IsLocal) return;
            if (computer.Servers.Any(s => s.Connected) &&
                CustomMessageBox.CustomShowDialog("Disconnect all servers on \"" + computer.UserFriendlyName + "\" and delete it?", "OPC Expert",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, null, null, 340) != DialogResult.Yes)
                return;
            computer.StopMonitoring();
            foreach (EServer server in computer.Servers.ToList())
            {
                if (server.Connected)
                {
                    try { server.Disconnect(); } catch (Exception ex) { LogTrace.WriteError(ex); }
                }
                DeleteResource(server);
            }
            DataPool.DeleteCacheItems(new List<Resource> { computer });
            m_entirenetwork.Computers.Remove(computer);
            DeleteResource(computer);
            WriteEventLog(computer.UserFriendlyName, "Deleted computer \"{0}\".", computer.UserFriendlyName);
        }

        /// <summary>Browses the selected node again (F5 in the trees).</summary>
        private void TSB_Refresh_Click(object sender, EventArgs e)
        {
            TreeNode node = FocusedTree.SelectedNode;
            if (node == null) return;
            RefreshNode(node);
        }

        /// <summary>Stops the browse of the selected computer or server.</summary>
        private void TSMI_StopBrowsing_Click(object sender, EventArgs e)
        {
            Resource resource = GetSelectedResource(sender);
            if (resource == null) return;
            m_currently_deep_browsing = false;
            resource.BState = Resource.BaseState.None;
            BaseStateChange(resource);
            WriteEventLog(resource.UserFriendlyName, "Browsing of \"{0}\" was stopped.", resource.UserFriendlyName);
        }

        /// <summary>Pings the computer once and reports the result (an answer adds to its statistics), or why there was none.</summary>
        private void TSMI_Diagnostics_Click(object sender, EventArgs e)
        {
            EComputer computer = GetSelectedResource(sender) as EComputer;
            if (computer == null) return;
            new Thread(() =>
            {
                string result = "";
                System.Net.NetworkInformation.PingReply reply = EComputer.Ping(computer.BrowsePath, ref result);
                bool succeeded = reply?.Status == System.Net.NetworkInformation.IPStatus.Success;
                if (succeeded) computer.PingStats.Add(reply.RoundtripTime);
                WriteEventLog(succeeded ? ResourceInfo.Level.Information : ResourceInfo.Level.Error, computer.UserFriendlyName,
                    "Ping {0}: {1}", computer.BrowsePath, result);
            }) { IsBackground = true }.Start();
        }

        /// <summary>Starts monitoring the computer on the port of the clicked entry.</summary>
        private void TSMI_MonitorPort_Click(object sender, EventArgs e)
        {
            if (!((sender as ToolStripItem)?.Tag is ushort port)) return;
            StartMonitoringComputer(FocusedTree.SelectedNode?.Tag as EComputer, port);
        }

        private void TSMI_SpecifyPort_Click(object sender, EventArgs e)
        {
            EComputer computer = FocusedTree.SelectedNode?.Tag as EComputer;
            if (computer == null) return;
            using (SpecifyPort dialog = new SpecifyPort(computer.UserFriendlyName, computer.MonitorPort))
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;
                StartMonitoringComputer(computer, dialog.iPortNumber);
            }
        }

        private void StartMonitoringComputer(EComputer computer, int port)
        {
            if (computer == null) return;
            computer.MonitorPort = port;
            computer.StartMonitoring();
            WriteEventLog(computer.UserFriendlyName, "Monitoring \"{0}\" on port {1}.", computer.BrowsePath, port);
            // "Create Calculation" ticked: the port state also becomes a calculation of the local
            // OPC Expert UA Server, so it can be subscribed, trended and archived.
            if (!TSMI_MonitoringCalcToggle.Checked) return;
            new Thread(() =>
            {
                UAServer datapool = GetDatapoolServer(Environment.MachineName);
                CsvCalculationFile record = CsvCalculationFile.CreateMonitorCalculation(computer, port);
                if (datapool != null && UAServerCalculationManager.TryAddCalculation(datapool, record, out IList<object> result))
                    WriteEventLog(computer.UserFriendlyName, "Created the calculation \"{0}\".", record.Name);
                else
                    WriteEventError(computer.UserFriendlyName, "The monitoring calculation for \"{0}\" could not be created.", computer.BrowsePath);
            }) { IsBackground = true }.Start();
        }

        private void StopMonitoring_Click(object sender, EventArgs e)
        {
            EComputer computer = FocusedTree.SelectedNode?.Tag as EComputer;
            if (computer == null) return;
            computer.StopMonitoring();
            WriteEventLog(computer.UserFriendlyName, "Stopped monitoring \"{0}\".", computer.BrowsePath);
        }

        /// <summary>The Monitor Computer menu stays open while its check entry is clicked.</summary>
        private void TSMI_PingMenuDropDownClosing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked && TSMI_MonitoringCalcToggle.Selected)
                e.Cancel = true;
        }

        #endregion

        #region Browse

        /// <summary>Dee&amp;p browse / All Subfolders: browses every branch under the node.</summary>
        private void TSMI_BrowseDeep_Click(object sender, EventArgs e)
        {
            DeepBrowse(FocusedTree.SelectedNode, false);
        }

        /// <summary>All Subfolders and Items: browses every branch and also reads the properties of its items.</summary>
        private void TSMI_BrowseDeepWithItems_Click(object sender, EventArgs e)
        {
            DeepBrowse(FocusedTree.SelectedNode, true);
        }

        /// <summary>
        /// Browses the node's branches level by level on a worker thread and adds what they hold
        /// to the trees, as expanding each branch would. Escape or Stop Browsing ends it.
        /// </summary>
        private void DeepBrowse(TreeNode start, bool withItems)
        {
            Resource root = start?.Tag as Resource;
            if (root == null || m_currently_deep_browsing) return;
            m_currently_deep_browsing = true;
            new Thread(() =>
            {
                int branches = 0, items = 0;
                Queue<Resource> pending = new Queue<Resource>();
                pending.Enqueue(root);
                try
                {
                    while (pending.Count > 0 && m_currently_deep_browsing)
                    {
                        Resource level = pending.Dequeue();
                        List<Resource> children = (level.Browse() ?? new List<Resource>()).Where(ShouldDisplayResource).ToList();
                        foreach (Resource child in children)
                        {
                            if (child is EBranch || child is EServer)
                            {
                                branches++;
                                pending.Enqueue(child);
                            }
                            else if (child is EItem)
                                items++;
                            if (AddResourceNode(child)) AddTreeNode(child);
                        }
                        List<EItem> found = children.OfType<EItem>().ToList();
                        if (withItems && found.Count > 0 && found[0].Server != null)
                            found[0].Server.GetItemProperties(found, true);
                    }
                    WriteEventLog(root.UserFriendlyName, "Deep browse of \"{0}\" found {1} branches and {2} items.", root.UserFriendlyName, branches, items);
                }
                catch (Exception ex)
                {
                    WriteEventError(root.UserFriendlyName, "Deep browse of \"{0}\" failed: {1}", root.UserFriendlyName, ex.Message);
                }
                finally
                {
                    m_currently_deep_browsing = false;
                }
            }) { IsBackground = true }.Start();
        }

        #endregion

        #region Servers

        private void TSB_Disconnect_Click(object sender, EventArgs e)
        {
            EServer server = GetSelectedResource(sender) as EServer;
            if (server == null) return;
            RunWorker(new MethodToPerform(Method.DisconnectServer), server);
        }

        private void TSB_Reconnect_Click(object sender, EventArgs e)
        {
            EServer server = GetSelectedResource(sender) as EServer;
            if (server == null) return;
            new Thread(() => ReconnectServer(server, true)) { IsBackground = true }.Start();
        }

        /// <summary>Connect drop-down of a UA or Xi server: connects through the chosen endpoint.</summary>
        private void TS_EndPoint_Click(object sender, EventArgs e)
        {
            object tag = (sender as ToolStripItem)?.Tag;
            if (tag is Opc.Ua.ConfiguredEndpoint endpoint)
            {
                if (FocusedTree.SelectedNode?.Tag is UAServer server)
                    server.DefaultEndpoint = endpoint;
                TSB_Connect_Click(null, e);
            }
            else if (tag is System.ServiceModel.Channels.Binding binding)
            {
                CommonInterfaces.Interfaces.EndPointBindings kind;
                if (binding is System.ServiceModel.NetNamedPipeBinding) kind = CommonInterfaces.Interfaces.EndPointBindings.Netpipe;
                else if (binding is System.ServiceModel.NetTcpBinding) kind = CommonInterfaces.Interfaces.EndPointBindings.Tcp;
                else if (binding is System.ServiceModel.BasicHttpBinding) kind = CommonInterfaces.Interfaces.EndPointBindings.BasicHttp;
                else if (binding is System.ServiceModel.WSHttpBinding) kind = CommonInterfaces.Interfaces.EndPointBindings.WSHttp;
                else kind = CommonInterfaces.Interfaces.EndPointBindings.Auto;
                TSB_Connect_Click(kind, e);
            }
            else
                TSB_Connect_Click(null, e);
        }

        /// <summary>Fetches the endpoints of the UA server again (as ManuallyAddServer does: the worker's end has nothing to do).</summary>
        private void TS_EndPointRefresh_Click(object sender, EventArgs e)
        {
            EServer server = (sender as ToolStripItem)?.Tag as EServer ?? GetSelectedResource() as EServer;
            if (server == null) return;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += BackgroundThread_Work;
            worker.RunWorkerAsync(new List<object> { new MethodToPerform(Method.DiscoverEndPoints), server });
        }

        /// <summary>Offers every endpoint of the UA server; the chosen one is used to connect.</summary>
        private void TS_CustomEndpoint_Click(object sender, EventArgs e)
        {
            UAServer server = FocusedTree.SelectedNode?.Tag as UAServer;
            if (server == null) return;
            List<Opc.Ua.EndpointDescription> endpoints = server.GetEndpoints() ?? new List<Opc.Ua.EndpointDescription>();
            ContextMenuStrip chooser = new ContextMenuStrip();
            foreach (Opc.Ua.EndpointDescription description in endpoints)
            {
                string policy = description.SecurityPolicyUri ?? "";
                policy = policy.Substring(policy.LastIndexOf('#') + 1);
                ToolStripMenuItem choice = new ToolStripMenuItem(description.EndpointUrl + " - " + description.SecurityMode + " - " + policy);
                choice.Click += (o, a) =>
                {
                    server.DefaultEndpoint = new Opc.Ua.ConfiguredEndpoint(null, description);
                    TSB_Connect_Click(null, a);
                };
                chooser.Items.Add(choice);
            }
            if (chooser.Items.Count == 0)
            {
                TS_EndPointRefresh_Click(server, e);
                return;
            }
            chooser.Show(Cursor.Position);
        }

        /// <summary>DA browse type of the connect drop-down, then connect.</summary>
        private void TSMI_ToggleDAConnectionType_Click(object sender, EventArgs e)
        {
            OPCServer server = FocusedTree.SelectedNode?.Tag as OPCServer;
            if (server == null) return;
            if (sender == TSMI_DAConnectTypeNoBrowse) server.BrowseElementLimit = -1;
            else if (sender == TSMI_DAConnectTypeSingleGroup) server.BrowseElementLimit = 1;
            else if (sender == TSMI_DAConnectType100Elements) server.BrowseElementLimit = 2;
            else server.BrowseElementLimit = 0;
            TSB_Connect_Click(null, e);
        }

        private void TSB_AddRedundantServer_Click(object sender, EventArgs e)
        {
            TSB_AddRedundantServer_ClickOLD(sender, e);
        }

        private void TSMI_InitiateFailover_Click(object sender, EventArgs e)
        {
            RedundantServer server = GetSelectedResource(sender) as RedundantServer;
            if (server == null) return;
            new Thread(() =>
            {
                EServer before = server.CurrentServer;
                bool switched = server.InitiateSwitchOver();
                if (switched)
                    WriteEventLog(server.UserFriendlyName, "Failover from \"{0}\" to \"{1}\".", before?.UserFriendlyName, server.CurrentServer?.UserFriendlyName);
                else
                    WriteEventError(server.UserFriendlyName, "Failover of \"{0}\" failed.", server.UserFriendlyName);
                if (server.ResourceInfo.Count > 0) SendMessageToListView(server.ResourceInfo);
            }) { IsBackground = true }.Start();
        }

        /// <summary>Hide server: the DA server's registration is moved away (View &gt; Hidden Servers restores it).</summary>
        private void TSMI_HideServer_Click(object sender, EventArgs e)
        {
            EServer server = GetSelectedResource(sender) as EServer;
            if (server == null) return;
            HideDAServerFromRegistry(server);
            DeleteResource(server);
        }

        private void TSMI_RemoveServerFromOPCEnumBrowse_Click(object sender, EventArgs e)
        {
            TSMI_HideServer_Click(sender, e);
        }

        /// <summary>Remove Server from Computer: the server, its cache entry and its registration go.</summary>
        private void TSMI_RemoveServerFromRegistry_Click(object sender, EventArgs e)
        {
            EServer server = GetSelectedResource(sender) as EServer;
            if (server == null) return;
            if (server.Connected)
            {
                try { server.Disconnect(); } catch (Exception ex) { LogTrace.WriteError(ex); }
            }
            DeleteResource(server);
            DeleteServerFromCache(server);
            RemoveServerFromAutoBrowseFile(server);
            if (server is OPCServer)
                HideDAServerFromRegistry(server);
            // A UA server this client set up (its saved servers) is stopped and its setup undone, so it does not come back at the next start.
            else if (ExpertConfiguration.Settings.SaveFiles.FirstOrDefault(f => f.URL != null && f.URL.ToLower() == server.Url?.ToLower() && !string.IsNullOrEmpty(f.ServiceName)) is FileName saved)
                UninstallPlugin(saved.ServiceName);
            WriteEventLog(server.UserFriendlyName, "Removed \"{0}\" from {1}.", server.UserFriendlyName, server.Computer?.UserFriendlyName);
        }

        /// <summary>Remove from the OPC Expert cache file: the server stays on its computer.</summary>
        private void TSMI_RemoveServerFromCache_Click(object sender, EventArgs e)
        {
            EServer server = GetSelectedResource(sender) as EServer;
            if (server == null) return;
            if (DeleteServerFromCache(server))
            {
                RemoveServerFromAutoBrowseFile(server);
                if (server is XiServer) RemoveServerFromXiCache(server);
                DeleteResource(server);
                WriteEventLog(server.UserFriendlyName, "Removed \"{0}\" from the cache file.", server.UserFriendlyName);
            }
            else
                WriteEventError(server.UserFriendlyName, "\"{0}\" could not be removed from the cache file.", server.UserFriendlyName);
        }

        /// <summary>Creates a local MQTT broker that the selected MQTT client can use as its source.</summary>
        private void TSMI_CreateSourceMqttBroker_Click(object sender, EventArgs e)
        {
            MqttServerSubscriber mqtt = TSMI_CreateSourceMqttBroker.Tag as MqttServerSubscriber ?? GetSelectedResource(sender) as MqttServerSubscriber;
            new Thread(() =>
            {
                try
                {
                    (Expert_Server_Configuration.UAServerManager manager, Expert_Server_Configuration.UAServerCreator creator) = GetServerOptionsSpecific("mqttbroker");
                    if (!UaServices.ContainsKey(manager.ServiceName))
                        UaServices.Add(manager.ServiceName, manager);
                    InstallUAServer(manager);
                    WriteEventLog(mqtt?.UserFriendlyName ?? "OPC Expert", "Created a local MQTT broker at {0}.", creator.ServerURL);
                }
                catch (Exception ex)
                {
                    WriteEventError(mqtt?.UserFriendlyName ?? "OPC Expert", "The local MQTT broker could not be created: {0}", ex.Message);
                }
            }) { IsBackground = true }.Start();
        }

        #endregion

        #region MQTT topics

        private void TSMI_MQTT_SubscribeToTopic_Click(object sender, EventArgs e)
        {
            MqttServerSubscriber server = GetSelectedResource(sender) as MqttServerSubscriber;
            if (server == null) return;
            using (RequestStringInput input = new RequestStringInput("Enter the topic to subscribe to (wildcards + and # are allowed):"))
            {
                input.Text = "Subscribe to topic";
                if (input.ShowDialog() != DialogResult.OK || string.IsNullOrWhiteSpace(input.sUserInput)) return;
                string topic = input.sUserInput.Trim();
                new Thread(() => server.ManualSubscribeToTopic(topic)) { IsBackground = true }.Start();
            }
        }

        private void TSMI_MQTT_SubscribeToAllTopics_Click(object sender, EventArgs e)
        {
            MqttServerSubscriber server = GetSelectedResource(sender) as MqttServerSubscriber;
            if (server == null) return;
            new Thread(() => server.ManualSubscribeToTopic("#")) { IsBackground = true }.Start();
        }

        private void TSMI_MQTT_SubscribeToSpbVTopic_Click(object sender, EventArgs e)
        {
            MqttServerSubscriber server = GetSelectedResource(sender) as MqttServerSubscriber;
            if (server == null) return;
            new Thread(() => server.ManualSubscribeToTopic($"{SparkplugB.Namespace}/#")) { IsBackground = true }.Start();
        }

        /// <summary>The topic entries under "Unsubscribe from topic" carry their topic in Tag.</summary>
        private void TSMI_MQTT_UnsubscribeFromTopic_Click(object sender, EventArgs e)
        {
            string topic = (sender as ToolStripItem)?.Tag as string;
            MqttServerSubscriber server = FocusedTree.SelectedNode?.Tag as MqttServerSubscriber;
            if (server == null || string.IsNullOrEmpty(topic)) return;
            new Thread(() => server.ManualUnsubscribeFromTopic(topic)) { IsBackground = true }.Start();
        }

        private void TSMI_MQTT_UnsubscribeToFromAllTopics_Click(object sender, EventArgs e)
        {
            MqttServerSubscriber server = GetSelectedResource(sender) as MqttServerSubscriber;
            if (server == null) return;
            List<string> topics = server.ManualTopics.ToList();
            new Thread(() => { foreach (string topic in topics) server.ManualUnsubscribeFromTopic(topic); }) { IsBackground = true }.Start();
        }

        /// <summary>Creates a topic on the MQTT publisher, with the items dropped into the dialog.</summary>
        private void TSMI_CreateMqttTopic_click(object sender, EventArgs e)
        {
            MqttServerPublisher server = GetSelectedResource(sender) as MqttServerPublisher;
            if (server == null) return;
            using (AddMqttTopic dialog = new AddMqttTopic(server))
            {
                dialog.deladdItems = (publisher, topic, items) =>
                {
                    if (string.IsNullOrWhiteSpace(topic)) return;
                    if (items.Count == 0)
                        publisher.CreateMQTTItem(topic, topic);
                    foreach (EItem item in items)
                        publisher.CreateMQTTItem(topic, item.UserFriendlyName);
                    WriteEventLog(publisher.UserFriendlyName, "Created topic \"{0}\" with {1} items.", topic, items.Count);
                };
                dialog.ShowDialog();
            }
            if (server.Tag is Nodes nodes) RefreshNode(nodes.tnLeftTree);
        }

        #endregion

        #region Items

        private void TSB_Unsubscribe_Click(object sender, EventArgs e)
        {
            List<EItem> items = GetSelectedItems().Where(i => i.Subscription != null).ToList();
            if (items.Count == 0) return;
            UnsubscribeItems(items);
            lvRealTimeItems.Invalidate();
        }

        /// <summary>Reads the selected items from the device (max age 0).</summary>
        private void TSB_DeviceRead_Poll_Click(object sender, EventArgs e)
        {
            ReadSelectedItems(true);
        }

        /// <summary>Reads the selected items from the server's cache.</summary>
        private void TSB_CacheRead_Poll_Click(object sender, EventArgs e)
        {
            ReadSelectedItems(false);
        }

        private void ReadSelectedItems(bool device)
        {
            List<EItem> items = GetAllSelectedItems();
            if (items.Count == 0) return;
            new Thread(() =>
            {
                foreach (IGrouping<EServer, EItem> group in items.Where(i => i.Server != null).GroupBy(i => i.Server))
                {
                    try
                    {
                        if (device)
                            foreach (EItem item in group) item.Read();
                        else
                            group.Key.ReadItems(group.ToList());
                        WriteEventLog(group.Key.UserFriendlyName, "{0} read of {1} items from {2}.", device ? "Device" : "Cache", group.Count(), group.Key.UserFriendlyName);
                    }
                    catch (Exception ex)
                    {
                        WriteEventError(group.Key.UserFriendlyName, "Read from {0} failed: {1}", group.Key.UserFriendlyName, ex.Message);
                    }
                    if (group.Key.ResourceInfo.Count > 0) SendMessageToListView(group.Key.ResourceInfo);
                }
                BeginInvoke(new MethodInvoker(() => lvRealTimeItems.Invalidate()));
            }) { IsBackground = true }.Start();
        }

        /// <summary>Synchronize: a calculation's inputs are written through to its destination.</summary>
        private void TSB_Synchronize_Click(object sender, EventArgs e)
        {
            List<EVirtualItem> items = GetAllSelectedItems().OfType<EVirtualItem>().ToList();
            if (items.Count == 0) return;
            new Thread(() =>
            {
                foreach (IGrouping<EServer, EVirtualItem> group in items.GroupBy(i => i.Server))
                {
                    if (group.Key is EVirtualServer virtualServer)
                        virtualServer.Synchronize(group.ToList());
                    else if (group.Key is CSVBundleServer csv)
                        csv.Synchronize();
                }
                WriteEventLog("OPC Expert", "Synchronized {0} items.", items.Count);
            }) { IsBackground = true }.Start();
        }

        private void TSMI_SetAlias_Click(object sender, EventArgs e)
        {
            EItem item = GetSelectedResource(sender) as EItem;
            if (item == null) return;
            using (RequestStringInput input = new RequestStringInput("Enter the alias for \"" + item.UserFriendlyName + "\":"))
            {
                input.Text = "Set Alias";
                if (input.ShowDialog() != DialogResult.OK) return;
                item.Alias = input.sUserInput ?? "";
            }
            WriteEventLog(item.UserFriendlyName, "Alias of \"{0}\" set to \"{1}\".", item.UserFriendlyName, item.Alias);
            lvRealTimeItems.Invalidate();
        }

        /// <summary>Edit / Properties: a calculation opens its editor, anything else lists its properties.</summary>
        private void TSMI_Properties_Click(object sender, EventArgs e)
        {
            Resource resource = GetSelectedResource(sender);
            if (resource == null) return;
            if (resource is EVirtualItem virtualItem)
            {
                using (VirtualItemProperties editor = new VirtualItemProperties(virtualItem))
                {
                    editor.delCheckWindowsException = CheckWindowsException;
                    editor.delSubscribeItem = SubscribeItem;
                    if (editor.ShowDialog() == DialogResult.OK)
                        AddNewCalculationItemsToCache(new List<EItem> { virtualItem }, false);
                }
                lvRealTimeItems.Invalidate();
                return;
            }
            CustomMessageBox.CustomShowDialog(DescribeResource(resource), resource.UserFriendlyName + " Properties");
        }

        private static string DescribeResource(Resource resource)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("Name: " + resource.UserFriendlyName);
            text.AppendLine("Type: " + resource.GetResourceTypeString(true));
            text.AppendLine("Browse path: " + resource.BrowsePath);
            if (resource is EComputer computer)
            {
                text.AppendLine("State: " + computer.State);
                text.AppendLine("IP addresses: " + string.Join(", ", computer.IPAddresses.Select(a => a.ToString())));
                if (computer.PingStats.Count > 0)
                    text.AppendLine(string.Format("Ping: {0} replies, min {1} ms, max {2} ms, average {3:0.#} ms, last {4} ms",
                        computer.PingStats.Count, computer.PingStats.Min, computer.PingStats.Max, computer.PingStats.Average, computer.PingStats.Last));
            }
            else if (resource is EServer server)
            {
                text.AppendLine("URL: " + server.Url);
                text.AppendLine("ProgID: " + server.ProgID);
                text.AppendLine("State: " + server.State);
                text.AppendLine("Connected: " + server.Connected);
                text.AppendLine("Computer: " + server.Computer?.UserFriendlyName);
            }
            else if (resource is EItem item && item.Properties != null)
            {
                text.AppendLine("Item ID: " + item.GetItemIdentifier());
                text.AppendLine("Server: " + item.Server?.UserFriendlyName);
                foreach (PropertyInfo property in item.Properties.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.GetIndexParameters().Length > 0) continue;
                    object value;
                    try { value = property.GetValue(item.Properties); } catch { continue; }
                    if (value is System.Collections.ICollection) continue;
                    text.AppendLine(property.Name + ": " + (value is Array array ? string.Join(", ", array.Cast<object>()) : value));
                }
            }
            return text.ToString();
        }

        /// <summary>Add Item: an item is added by its identifier under the selected server or branch.</summary>
        private void TSMI_AddItemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Resource parent = GetSelectedResource(sender);
            if (!(parent is EServer) && !(parent is EBranch)) return;
            if (parent is ModbusMasterServer || parent is ModbusMasterBranch)
            {
                ModbusMasterItem sample = (parent is EServer s ? s.Items.Values : (parent as EBranch).Items.Values).OfType<ModbusMasterItem>().FirstOrDefault();
                if (sample != null)
                {
                    bool sampleOnServer = sample.Server.Items.ContainsKey(sample.BrowsePath);
                    using (AddModbusMasterItem dialog = new AddModbusMasterItem(sample))
                    {
                        dialog.Text = "Add Modbus Item";
                        if (dialog.ShowDialog() != DialogResult.OK) return;
                        // The dialog replaces the item it is given; an added item keeps its sample.
                        if (sampleOnServer && !sample.Server.Items.ContainsKey(sample.BrowsePath)) sample.Server.Items.Add(sample.BrowsePath, sample);
                        if (parent.Tag is Nodes modbusNodes) RefreshNode(modbusNodes.tnLeftTree);
                    }
                    return;
                }
            }
            string itemId;
            using (RequestStringInput input = new RequestStringInput("Enter the item ID to add to \"" + parent.UserFriendlyName + "\":"))
            {
                input.Text = "Add Item";
                if (input.ShowDialog() != DialogResult.OK || string.IsNullOrWhiteSpace(input.sUserInput)) return;
                itemId = input.sUserInput.Trim();
            }
            EItem item;
            EServer owner = parent as EServer ?? (parent as EBranch).Server;
            if (owner is UAServer)
                item = UAServerHelper.CreateItemReference(parent, itemId);
            else if (owner is OPCServer opc)
            {
                OPCItem opcItem = new OPCItem(parent, new Opc.Da.BrowseElement { Name = itemId, ItemName = itemId, IsItem = true });
                if (!opc.Validate(opcItem))
                {
                    WriteEventError(owner.UserFriendlyName, "\"{0}\" is not a valid item of {1}.", itemId, owner.UserFriendlyName);
                    return;
                }
                item = opcItem;
            }
            else if (owner is HDAServer)
                item = new HDAItem(parent, new Opc.Hda.BrowseElement { Name = itemId, ItemName = itemId, IsItem = true });
            else if (owner is RedundantServer redundant)
                item = redundant.CreateItem(itemId);
            else
            {
                WriteEventError(owner.UserFriendlyName, "Items cannot be added by ID to a {0}.", owner.GetResourceTypeString(false));
                return;
            }
            Dictionary<string, EItem> items = parent is EServer server ? server.Items : (parent as EBranch).Items;
            string key = item.GetItemIdentifier();
            if (!items.ContainsKey(key)) items.Add(key, item);
            if (AddResourceNode(item)) AddTreeNode(item);
            WriteEventLog(owner.UserFriendlyName, "Added item \"{0}\" to {1}.", itemId, parent.UserFriendlyName);
        }

        /// <summary>Update Modbus Destination: edits the Modbus address and slave of the item.</summary>
        private void TSMI_SetSlaveAddress_Click(object sender, EventArgs e)
        {
            ModbusMasterItem item = GetSelectedResource(sender) as ModbusMasterItem;
            if (item == null) return;
            using (AddModbusMasterItem dialog = new AddModbusMasterItem(item))
            {
                if (dialog.ShowDialog() == DialogResult.OK && item.Server?.Tag is Nodes nodes)
                    RefreshNode(nodes.tnLeftTree);
            }
        }

        /// <summary>
        /// Read History: the raw history of the selected HDA/UA items over the hours asked for is
        /// read from their server and written to a CSV file (item, timestamp, value, status).
        /// </summary>
        private void exportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<EItem> items = GetAllSelectedItems().Where(i => i.Server is IHistorical).ToList();
            if (items.Count == 0) return;
            double hours;
            using (RequestStringInput input = new RequestStringInput("Read the history of the last how many hours?"))
            {
                input.Text = "Read History";
                if (input.ShowDialog() != DialogResult.OK) return;
                if (!double.TryParse(input.sUserInput, out hours) || hours <= 0)
                {
                    CustomMessageBox.CustomShowDialog("Enter a number of hours greater than 0.", "Read History");
                    return;
                }
            }
            string path;
            using (SaveFileDialog saver = new SaveFileDialog())
            {
                saver.Filter = "CSV files (*.csv)|*.csv";
                saver.FileName = "History.csv";
                if (saver.ShowDialog() != DialogResult.OK) return;
                path = saver.FileName;
            }
            HistoryReadDetails details = new HistoryReadDetails { StartTime = DateTime.Now.AddHours(-hours), EndTime = DateTime.Now, Processed = false, ReturnBounds = false };
            new Thread(() =>
            {
                try
                {
                    StringBuilder csv = new StringBuilder("Item,Timestamp,Value,Status" + Environment.NewLine);
                    int rows = 0;
                    foreach (IGrouping<EServer, EItem> group in items.GroupBy(i => i.Server))
                    {
                        foreach (HistoricalValues history in ((IHistorical)group.Key).HistoryReadRaw(group.ToList(), details) ?? new List<HistoricalValues>())
                        {
                            foreach (ItemContainer update in history.Updates ?? new List<ItemContainer>())
                            {
                                csv.AppendLine(string.Join(",", new[] { history.Item?.GetItemIdentifier(), update.SourceTimeStamp.ToString("o"), Convert.ToString(update.Value), update.StatusCode.ToString() }
                                    .Select(f => "\"" + (f ?? "").Replace("\"", "\"\"") + "\"")));
                                rows++;
                            }
                        }
                    }
                    System.IO.File.WriteAllText(path, csv.ToString());
                    WriteEventLog("OPC Expert", "Wrote {0} historical values of {1} items to \"{2}\".", rows, items.Count, path);
                }
                catch (Exception ex)
                {
                    WriteEventError("OPC Expert", "The history could not be read: {0}", ex.Message);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Add to existing (archive): the selected items join the archive service that runs.</summary>
        private void TSMI_AddToExistingArchive_Click(object sender, EventArgs e)
        {
            List<EItem> items = GetAllSelectedItems();
            if (items.Count == 0) return;
            if (!ArchiveSetupExists())
            {
                TSMI_AddToNewArchive_Click(sender, e);
                return;
            }
            DrapDropToArchive(items, null);
        }

        #endregion

        #region Triggers

        private List<Resources.Action> SupportedTriggerActions(EItem item)
        {
            if (item.Server?.Url != null && item.Server.Url.ToLower().EndsWith("/redundancy"))
                return new List<Resources.Action> { new RedundancyAction() };
            return new List<Resources.Action> { new ExpertAction() };
        }

        /// <summary>
        /// Create Trigger / Edit Trigger: the trigger dialog sets up the item's watchdog. It is shown beside the window,
        /// not modal, so that the output item of its Write action can be dropped on it from the window's tree or list.
        /// </summary>
        private void TSMI_AddTrigger_Click(object sender, EventArgs e)
        {
            EItem item = GetSelectedResource(sender) as EItem;
            if (item == null) return;
            List<Resource> csvServers = m_ResourceList.Where(r => r is CSVBundleServer).ToList();
            ItemWatchDogSetup dialog = new ItemWatchDogSetup(item, ToEmailSection(ExpertConfiguration.EmailSettings), csvServers, SupportedTriggerActions(item));
            dialog.OKClick += (s, a) => WriteEventLog(item.UserFriendlyName, "Trigger set on \"{0}\".", item.UserFriendlyName);
            dialog.CancelClick += (s, a) => { };
            dialog.DefaultEmailClick += (s, a) => SaveConfigurationFile();
            dialog.Show(this);
        }

        /// <summary>The e-mail settings of the configuration in the form the trigger dialog takes.</summary>
        private static ConfigurationClasses.EmailSettingsConfiguration ToEmailSection(EmailSettingsConfiguration settings)
        {
            ConfigurationClasses.EmailSettingsConfiguration section = new ConfigurationClasses.EmailSettingsConfiguration();
            if (settings == null) return section;
            section.ServerHost = settings.ServerHost;
            section.EmailPort = settings.EmailPort;
            section.SendTo = settings.SendTo;
            section.CC = settings.CC;
            section.Subject = settings.Subject;
            section.MessageBody = settings.MessageBody;
            section.SendFrom = settings.SendFrom;
            section.Credentials = settings.Credentials;
            section.SSL = settings.SSL;
            section.Authentication = settings.Authentication;
            return section;
        }

        private void TSMI_EditTrigger_Click(object sender, EventArgs e)
        {
            TSMI_AddTrigger_Click(sender, e);
        }

        private void TSMI_DeleteTrigger_Click(object sender, EventArgs e)
        {
            EItem item = GetSelectedResource(sender) as EItem;
            if (item?.Watchdog == null) return;
            item.StopWatchdog();
            item.Watchdog.Delete();
            item.CreateWatchdog(null, null);
            WriteEventLog(item.UserFriendlyName, "Trigger on \"{0}\" deleted.", item.UserFriendlyName);
        }

        private void TSMI_StartTrigger_Click(object sender, EventArgs e)
        {
            EItem item = GetSelectedResource(sender) as EItem;
            if (item?.Watchdog == null) return;
            item.StartWatchdog();
            WriteEventLog(item.UserFriendlyName, "Trigger on \"{0}\" enabled.", item.UserFriendlyName);
        }

        private void TSMI_StopTrigger_Click(object sender, EventArgs e)
        {
            EItem item = GetSelectedResource(sender) as EItem;
            if (item?.Watchdog == null) return;
            item.StopWatchdog();
            WriteEventLog(item.UserFriendlyName, "Trigger on \"{0}\" disabled.", item.UserFriendlyName);
        }

        #endregion

        #region Calculations

        /// <summary>
        /// Create Calculation: the calculation is added to the Calculations branch of the UA server that finds
        /// its inputs. The formula names the items of one of the client's plug-in servers by their own IDs, which
        /// its host finds (Tag is that UAServer, or it is the one server of the selected items), and the items of
        /// any other server "ProgID->id" (CsvCalculationFile.GetCalculationIdentifier), which the client's data
        /// pool server reaches; on OK that one is set up and started as "-installplugin datapool" does when it
        /// does not run.
        /// </summary>
        private void TSMI_CreateCalculation_Click(object sender, EventArgs e)
        {
            List<Resource> inputs = (TSMI_CreateCalculation.Tag as List<Resource>) ?? GetAllSelectedItems().Cast<Resource>().ToList();
            int rate = ExpertConfiguration.Options.SubscriptionRate;
            UAServer uaServer = TSMI_CreateCalculation.Tag as UAServer;
            if (uaServer == null && inputs.Count > 0 && inputs.All(i => GetResourceServer(i)?.GetIdentifier() == GetResourceServer(inputs[0])?.GetIdentifier()))
                AllowCreateCalculationDialog(inputs[0], out uaServer);
            bool datapool = uaServer == null || !CommonInterfaces.Interfaces.IsExpertURL(uaServer.Url);
            VirtualItemProperties dialog = new VirtualItemProperties(inputs, rate);
            dialog.AddCalculation = (items, record) =>
            {
                if (datapool && !GetServerOptionsSpecific("datapool", true).serverManager.Running) InstallPlugin("datapool", false, false);
                if (datapool) uaServer = GetDatapoolServer(Environment.MachineName);
                if (UAServerCalculationManager.TryAddCalculation(uaServer, record, out IList<object> result))
                {
                    WriteEventLog(uaServer.UserFriendlyName, "Calculation \"{0}\" added to {1}.", record.Name, uaServer.UserFriendlyName);
                    if (uaServer.Tag is Nodes nodes) RefreshNode(nodes.tnLeftTree);
                }
                else
                    WriteEventError(uaServer.UserFriendlyName, "Calculation \"{0}\" could not be added to {1}.", record.Name, uaServer.UserFriendlyName);
            };
            dialog.StartPosition = FormStartPosition.CenterParent;
            dialog.ShowDialog(this);
        }

        /// <summary>Tools &gt; Create Calculation: a new calculation with no inputs chosen yet.</summary>
        private void btn_CreateCalculation_Click(object sender, EventArgs e)
        {
            object tag = TSMI_CreateCalculation.Tag;
            TSMI_CreateCalculation.Tag = new List<Resource>();
            try { TSMI_CreateCalculation_Click(sender, e); }
            finally { TSMI_CreateCalculation.Tag = tag; }
        }

        /// <summary>Edits the formula of a calculation of the OPC Expert UA Server.</summary>
        private void TSMI_EditCalculation_Click(object sender, EventArgs e)
        {
            UAItem item = TSMI_EditCalculation.Tag as UAItem ?? GetSelectedResource(sender) as UAItem;
            if (item == null || !item.HasFormula()) return;
            List<string> inputs = (item.GetInputItems() ?? new string[0]).ToList();
            VirtualItemProperties dialog = new VirtualItemProperties(item, inputs, item.Properties.UpdateRate);
            dialog.Expression = item.HasFormula(true) ?? "";
            dialog.EditCalculationItemMode = true;
            dialog.ApplyCalculationEdit = () =>
            {
                CsvCalculationFile record = CsvCalculationFile.Create(dialog.ItemName, dialog.Expression, dialog.DataType, dialog.UpdateRate, null);
                UAServer server = item.Server as UAServer;
                if (UAServerCalculationManager.TryEditCalculation(item, record, out IList<object> result))
                    WriteEventLog(server.UserFriendlyName, "Calculation \"{0}\" updated.", record.Name);
                else
                    WriteEventError(server.UserFriendlyName, "Calculation \"{0}\" could not be updated.", record.Name);
                if (server.Tag is Nodes nodes) RefreshNode(nodes.tnLeftTree);
            };
            dialog.StartPosition = FormStartPosition.CenterParent;
            dialog.ShowDialog(this);
        }

        private void TSMI_RemoveCalculation_Click(object sender, EventArgs e)
        {
            UAItem item = TSMI_RemoveCalculation.Tag as UAItem ?? GetSelectedResource(sender) as UAItem;
            if (item == null) return;
            if (CustomMessageBox.CustomShowDialog("Delete the calculation \"" + item.UserFriendlyName + "\"?", "OPC Expert",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, null, null, 340) != DialogResult.Yes)
                return;
            new Thread(() =>
            {
                if (UAServerCalculationManager.TryRemoveCalculation(item, out IList<object> result))
                {
                    WriteEventLog(item.Server.UserFriendlyName, "Calculation \"{0}\" deleted.", item.UserFriendlyName);
                    DeleteResource(item);
                }
                else
                    WriteEventError(item.Server.UserFriendlyName, "Calculation \"{0}\" could not be deleted.", item.UserFriendlyName);
            }) { IsBackground = true }.Start();
        }

        #endregion

        #region Subscription spam

        /// <summary>
        /// Group Spam Subscriptions: once key presses pause, the items collected per server are
        /// subscribed in one call each.
        /// </summary>
        private void LastSubscribeTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            m_last_subscribe_spam?.Stop();
            Dictionary<EServer, List<EItem>> pending;
            lock (m_subscribe_spam_lock)
            {
                pending = m_subscribe_spam;
                m_subscribe_spam = new Dictionary<EServer, List<EItem>>();
            }
            foreach (KeyValuePair<EServer, List<EItem>> server in pending)
                RunWorker(new MethodToPerform(Method.SubscribeItems), server.Value.Distinct().ToList(), ExpertConfiguration.Options.SubscriptionRate);
        }

        #endregion
    }
}
