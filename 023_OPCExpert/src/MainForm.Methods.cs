using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Debugging;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Action = System.Action;
using Nodes = CommonInterfaces.Interfaces.Nodes;
using eIconNames = CommonInterfaces.Interfaces.eIconNames;

namespace OPCExpert
{
    /// <summary>
    /// The message log, the source trees (network, computers, servers, branches, items) and the
    /// resource-to-window updates of the main window.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Fields

        /// <summary>The operating system found at start.</summary>
        private CommonInterfaces.Utilities.OperatingSystemInfo OSInfo;

        /// <summary>Where this executable is; the plug-in servers' folders are made beneath it.</summary>
        private static string assemblydirectory => Program.ExpertLocation;

        /// <summary>The folder the embedded parts are extracted to ("Expert Resources").</summary>
        private static string ExpertResourcesFolder => Program.ResourceFolder;

        /// <summary>The "Right-click to add a computer" hint of the network node.</summary>
        private const string sAddComputerHint = "Right-click to add a computer";

        #endregion

        #region Configuration file

        /// <summary>
        /// The client's configuration lives in Settings\Expert Configuration.xml beside the executable.
        /// It is read once, before the first window is made, so that every part of the constructor sees
        /// the saved options, servers and save files; defaults stay where the file is absent or unreadable.
        /// </summary>
        static MainForm()
        {
            LoadConfigurationFile();
        }

        private static string ConfigurationFilePath => Path.Combine(Program.SettingsFolder, "Expert Configuration.xml");

        private static void LoadConfigurationFile()
        {
            try
            {
                if (!File.Exists(ConfigurationFilePath))
                {
                    // The first start writes the defaults, so that every dialog saves to this file.
                    LogTrace.WriteInfo("No configuration file at \"" + ConfigurationFilePath + "\", it is made with the defaults.");
                    Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationFilePath));
                    ExpertConfiguration.Save(ConfigurationFilePath);
                }
                ExpertConfiguration.LoadFromFile(ConfigurationFilePath, true);
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("The configuration file \"" + ConfigurationFilePath + "\" could not be read: " + ex.Message);
            }
            // The saved servers and save files are kept in this list; a file without the element leaves it null.
            if (ExpertConfiguration.Settings.SaveFiles == null)
                ExpertConfiguration.Settings.SaveFiles = new List<FileName>();
        }

        #endregion

        #region Message log

        /// <summary>
        /// Shows a message in the message log at the bottom of the window (and writes it to the trace
        /// log). Any thread may call it.
        /// </summary>
        private void SendMessageToListView(ResourceInfo info)
        {
            if (info == null) return;
            if (info.Date == default(DateTime)) info.Date = DateTime.Now;
            if (string.IsNullOrEmpty(info.Source)) info.Source = "OPC Expert";
            if (info.Description == null) info.Description = "";

            string line = "[" + info.Source + "] " + (info.ComputerName ?? "N/A") + ": " + info.Description;
            switch (info.MessageLevel)
            {
                case ResourceInfo.Level.Error: LogTrace.WriteError(line); break;
                case ResourceInfo.Level.Warning: LogTrace.WriteWarning(line); break;
                default: LogTrace.WriteInfo(line); break;
            }

            if (Messages == null || Messages.IsDisposed) return;
            try
            {
                // Before the window has a handle there is no UI thread to hand over to; the list is
                // then filled directly (the constructor runs on the UI thread).
                if (Messages.ListView.InvokeRequired && !Messages.ListView.IsHandleCreated) return;
                Messages.AddMessage(info);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException ex)
            {
                LogTrace.WriteWarning("A message could not be shown: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows every message of the queue, oldest first, and empties the queue (a resource's queue
        /// holds the messages not shown yet).
        /// </summary>
        private void SendMessageToListView(ResourceQueue queue)
        {
            if (queue == null) return;
            while (queue.Count > 0)
            {
                ResourceInfo info;
                try { info = queue.Dequeue(); }
                catch (InvalidOperationException) { break; }
                SendMessageToListView(info);
            }
        }

        /// <summary>
        /// Reports an exception that the window caught: the message (with the exception's text and
        /// HRESULT) goes to the message log and the trace log, and, when asked, to a message box.
        /// </summary>
        private void CheckWindowsException(Exception exception, string message, bool bShowMessageBox)
        {
            ResourceInfo info = new ResourceInfo("N/A", Environment.MachineName);
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.MessageLevel = ResourceInfo.Level.Error;
            info.ErrorCode = exception == null ? 0x87000000u : (uint)Marshal.GetHRForException(exception);
            info.Description = exception == null ? message : message + Environment.NewLine + "Exception: " + exception.Message;
            if (exception != null)
                LogTrace.WriteError(message + Environment.NewLine + exception);
            SendMessageToListView(info);

            if (bShowMessageBox && !RunningasService)
                CustomMessageBox.CustomShowDialog(info.Description, "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion

        #region Resources and tree nodes

        /// <summary>
        /// Registers a resource with the window: it joins the resource list, its changes reach
        /// ResourceFormUpdate, and a computer or server joins its parent's list. Returns false when the
        /// resource (or a server with the same identifier on the same computer) is known already.
        /// </summary>
        private bool AddResourceNode(Resource resource)
        {
            if (resource == null) return false;
            lock (m_ResourceList)
            {
                if (m_ResourceList.Contains(resource)) return false;
                if (resource is EServer server && server.Computer != null)
                {
                    string identifier = server.GetIdentifier();
                    if (m_ResourceList.Any(r => r is EServer known && known.Computer == server.Computer && known.GetIdentifier() == identifier))
                        return false;
                }
                m_ResourceList.Add(resource);
            }

            resource.PropertyChanged -= ResourceFormUpdate;
            resource.PropertyChanged += ResourceFormUpdate;

            if (resource is EComputer computer && computer.Parent is ENetwork network && !network.Computers.Contains(computer))
                network.Computers.Add(computer);
            else if (resource is EServer eserver && eserver.Computer != null && !eserver.Computer.Servers.Contains(eserver))
                eserver.Computer.Servers.Add(eserver);
            return true;
        }

        /// <summary>
        /// Shows a resource in both trees under its parent's nodes (the network at the top). A resource
        /// that is shown already only gets its text refreshed.
        /// </summary>
        private void AddTreeNode(Resource resource)
        {
            if (resource == null || RunningasService) return;
            if (tvLeftTree.InvokeRequired)
            {
                tvLeftTree.Invoke(new Action<Resource>(AddTreeNode), resource);
                return;
            }

            Nodes nodes = resource.Tag as Nodes;
            if (nodes?.tnLeftTree != null && (nodes.tnLeftTree.TreeView != null || resource is EServer))
            {
                // Shown already, or a server hidden by View > Servers (ShowServers adds it back).
                ResourceFormUpdate(resource, new PropertyChangedEventArgs("NameRefresh"));
                return;
            }

            TreeNodeCollection left, right;
            Nodes parentnodes = resource.Parent?.Tag as Nodes;
            if (parentnodes?.tnLeftTree != null && parentnodes.tnRightTree != null)
            {
                left = parentnodes.tnLeftTree.Nodes;
                right = parentnodes.tnRightTree.Nodes;
                // The parent's expand placeholder goes once it has a real child.
                RemovePlaceholderNodes(parentnodes.tnLeftTree);
                RemovePlaceholderNodes(parentnodes.tnRightTree);
            }
            else if (resource.Parent == null || resource is ENetwork)
            {
                left = tvLeftTree.Nodes;
                right = tvRightTree.Nodes;
            }
            else
            {
                // The parent is not shown: the resource is shown when the parent is expanded.
                return;
            }

            if (nodes == null)
            {
                nodes = new Nodes();
                resource.Tag = nodes;
            }
            nodes.tnLeftTree = CreateResourceTreeNode(resource);
            nodes.tnRightTree = CreateResourceTreeNode(resource);
            left.Add(nodes.tnLeftTree);
            right.Add(nodes.tnRightTree);

            if (resource is EComputer && parentnodes != null)
                RightClickNodeCheck(resource.Parent);
            SetGUI(resource);
        }

        /// <summary>
        /// Adds a node for the resource under the given node (in the tree that node belongs to) and
        /// returns it. The resource's nodes are updated for that tree.
        /// </summary>
        private TreeNode AddTreeNode(TreeNode parent, Resource resource)
        {
            if (parent == null || resource == null) return null;
            if (parent.TreeView != null && parent.TreeView.InvokeRequired)
                return (TreeNode)parent.TreeView.Invoke(new delTreeNodeResource(AddTreeNode), parent, resource);

            TreeNode node = CreateResourceTreeNode(resource);
            RemovePlaceholderNodes(parent);
            parent.Nodes.Add(node);

            Nodes nodes = resource.Tag as Nodes;
            if (nodes == null)
            {
                nodes = new Nodes();
                resource.Tag = nodes;
            }
            if (parent.TreeView == tvRightTree)
                nodes.tnRightTree = node;
            else
                nodes.tnLeftTree = node;
            if (nodes.tnLeftTree != null && nodes.tnRightTree != null)
                SetGUI(resource);
            return node;
        }

        /// <summary>
        /// A node showing the resource. A resource that can hold others gets an empty placeholder child,
        /// so it shows a plus sign and is browsed when first expanded (tvTreeList_BeforeExpand).
        /// </summary>
        private TreeNode CreateResourceTreeNode(Resource resource)
        {
            TreeNode node = new TreeNode(GetTreeNodeText(resource)) { Tag = resource };
            if (resource is EComputer)
                node.ImageIndex = node.SelectedImageIndex = (int)eIconNames.Computer;
            else if (resource is ENetwork)
                node.ImageIndex = node.SelectedImageIndex = (int)eIconNames.Network;
            if (!(resource is EItem) || resource.HasItems)
                node.Nodes.Add(new TreeNode("") { Tag = new RightClickTreeNode("", null, "") });
            return node;
        }

        /// <summary>The text of a resource's node: a server's display name, else the resource's name (its alias when it uses one).</summary>
        private static string GetTreeNodeText(Resource resource)
        {
            string text = (resource as EServer)?.GuiFriendlyName;
            if (string.IsNullOrEmpty(text)) text = resource.UserFriendlyName;
            return string.IsNullOrEmpty(text) ? resource.BrowsePath ?? "" : text;
        }

        private static void RemovePlaceholderNodes(TreeNode node)
        {
            foreach (TreeNode child in node.Nodes.Cast<TreeNode>().Where(n => n.Tag is RightClickTreeNode placeholder && placeholder.Name == "").ToList())
                child.Remove();
        }

        /// <summary>Removes a node from its tree, with the nodes beneath it.</summary>
        private void RemoveTreeNode(TreeNode node)
        {
            if (node == null) return;
            if (node.TreeView != null && node.TreeView.InvokeRequired)
            {
                node.TreeView.Invoke(new delVoidTreeNode(RemoveTreeNode), node);
                return;
            }
            if (node.Tag is Resource resource && resource.Tag is Nodes nodes)
            {
                if (nodes.tnLeftTree == node) nodes.tnLeftTree = null;
                if (nodes.tnRightTree == node) nodes.tnRightTree = null;
            }
            node.Remove();
        }

        /// <summary>
        /// Builds the top of both trees: the entire network with the local computer beneath it, then the
        /// servers and items kept in the server cache.
        /// </summary>
        private void InitializeTree()
        {
            if (RunningasService && m_localcomputer != null) return;

            if (m_entirenetwork == null)
            {
                m_entirenetwork = new ENetwork(null, "Entire Network");
                AddResourceNode(m_entirenetwork);
                AddTreeNode(m_entirenetwork);
            }
            if (m_localcomputer == null)
            {
                m_localcomputer = new EComputer(m_entirenetwork, Environment.MachineName);
                AddResourceNode(m_localcomputer);
                AddTreeNode(m_localcomputer);
            }

            // The servers of the cache (redundant servers come back as nodes of their own).
            foreach (EServer server in LoadServersFromXmlCache(false))
            {
                if (AddResourceNode(server.Computer)) AddTreeNode(server.Computer);
                if (AddResourceNode(server)) AddTreeNode(server);
            }
            foreach (EComputer computer in m_entirenetwork.Computers.ToList())
            {
                if (AddResourceNode(computer)) AddTreeNode(computer);
                foreach (EServer server in computer.Servers.ToList().Where(ShouldDisplayResource))
                    if (AddResourceNode(server)) AddTreeNode(server);
            }

            Nodes networknodes = m_entirenetwork.Tag as Nodes;
            if (networknodes?.tnLeftTree != null && !RunningasService)
            {
                networknodes.tnLeftTree.Expand();
                networknodes.tnRightTree.Expand();
                tvLeftTree.SelectedNode = (m_localcomputer.Tag as Nodes)?.tnLeftTree;
            }

            ResourceInfo info = new ResourceInfo("N/A", m_localcomputer.UserFriendlyName);
            info.Source = "OPC Expert";
            info.MessageLevel = ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = "Added the local computer \"" + m_localcomputer.UserFriendlyName + "\" with " + m_localcomputer.Servers.Count + " saved server(s).";
            SendMessageToListView(info);
        }

        /// <summary>
        /// Sets up the bridge, archive and forward servers that this client installed (the UA plug-in
        /// servers saved in the configuration) with their tabs, and records the installed plug-in servers
        /// in UaServices. The Datapool server is set up by the constructor.
        /// </summary>
        private void ShowUAServers()
        {
            foreach (FileName saved in LoadUAServers())
            {
                if (saved.ServerType == Expert_Server_Configuration.UAServerCreator.ServerType.DataPool.ToString())
                    continue;
                if (!Enum.TryParse(saved.ServerType, out Expert_Server_Configuration.UAServerCreator.ServerType type))
                    continue;
                switch (type)
                {
                    case Expert_Server_Configuration.UAServerCreator.ServerType.Archive:
                    case Expert_Server_Configuration.UAServerCreator.ServerType.Bridge:
                    case Expert_Server_Configuration.UAServerCreator.ServerType.STORE_FORWARD:
                    case Expert_Server_Configuration.UAServerCreator.ServerType.UaforwardarchivebridgeServer:
                        try
                        {
                            LogTrace.WriteInfo("Showing the " + type + " server \"" + saved.ServiceName + "\"");
                            CreateBridgeServerSetup(saved);
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("The " + type + " server \"" + saved.ServiceName + "\" could not be shown: " + ex);
                        }
                        break;
                    // A plug-in server set up before is one this client installed: its manager is built from its saved entry and its files.
                    case Expert_Server_Configuration.UAServerCreator.ServerType.Custom:
                    case Expert_Server_Configuration.UAServerCreator.ServerType.PerfMon:
                    case Expert_Server_Configuration.UAServerCreator.ServerType.Redundancy:
                        var creator = new Expert_Server_Configuration.UAServerCreator(saved.ServiceName, saved.URL, saved.ServiceDirectory, type, saved.InstalledAsService);
                        if (!creator.Installed) break;
                        creator.Initialize();
                        UaServices[saved.ServiceName] = new Expert_Server_Configuration.UAServerManager(creator);
                        if (saved.ServiceName == "OPC Expert Rest API UA Server") RestApiWebServerCheck(UaServices[saved.ServiceName]);
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the image list of the trees and lists, one image per Interfaces.eIconNames value in its
        /// order (the code picks images by that index) and keyed by its name. An image comes from the
        /// resources under the same name; where the art is missing a blank image keeps the index.
        /// </summary>
        private void LoadIcons()
        {
            imIcons.Images.Clear();
            foreach (eIconNames name in Enum.GetValues(typeof(eIconNames)))
            {
                Image image = null;
                try
                {
                    object art = Properties.Resources.ResourceManager.GetObject(name.ToString(), Properties.Resources.Culture);
                    if (art is Icon icon) image = icon.ToBitmap();
                    else if (art is Image picture) image = picture;
                }
                catch (Exception ex)
                {
                    LogTrace.WriteWarning("The icon " + name + " could not be read: " + ex.Message);
                }
                imIcons.Images.Add(name.ToString(), image ?? new Bitmap(imIcons.ImageSize.Width, imIcons.ImageSize.Height));
            }
            tvLeftTree.ImageList = imIcons;
            tvRightTree.ImageList = imIcons;
        }

        /// <summary>
        /// Only the kinds of server chosen under View > Servers are shown when a computer is browsed,
        /// and a UA server's methods only with View > Servers > OPC UA > Methods; other resources always are.
        /// </summary>
        private bool ShouldDisplayResource(Resource resource)
        {
            if (resource is UAItem method && method.Item.NodeClass == Opc.Ua.NodeClass.Method) return (ServerView & EComputer.BrowseType.UAMethods) != 0;
            if (!(resource is EServer)) return true;
            EComputer.BrowseType kind;
            switch (resource)
            {
                case CSVBundleServer _: kind = EComputer.BrowseType.CSV; break;
                case HDAServer _: kind = EComputer.BrowseType.HDA; break;
                case AEServer _: kind = EComputer.BrowseType.AE; break;
                case OPCServer _: kind = EComputer.BrowseType.DA; break;
                case XiServer _: kind = EComputer.BrowseType.Xi; break;
                case UAServer _: kind = EComputer.BrowseType.UA; break;
                case SQLArchiveServer _: kind = EComputer.BrowseType.SQL; break;
                case MqttServerSubscriber _: kind = EComputer.BrowseType.MQTT; break;
                case RestApiServer _: kind = EComputer.BrowseType.REST; break;
                default: return true;
            }
            return (ServerView & kind) == kind;
        }

        /// <summary>
        /// The network node holds the hint "Right-click to add a computer" while no computer shows
        /// beneath it. Returns true when the resource's node holds such a hint.
        /// </summary>
        private bool RightClickNodeCheck(Resource resource)
        {
            if (RunningasService || !(resource is ENetwork) || !(resource.Tag is Nodes nodes)) return false;
            bool hint = false;
            foreach (TreeNode parent in new[] { nodes.tnLeftTree, nodes.tnRightTree })
            {
                if (parent == null) continue;
                bool hascomputer = parent.Nodes.Cast<TreeNode>().Any(n => n.Tag is EComputer);
                TreeNode existing = parent.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Tag is RightClickTreeNode r && r.Name == sAddComputerHint);
                if (hascomputer)
                {
                    existing?.Remove();
                }
                else
                {
                    if (existing == null)
                    {
                        existing = new TreeNode(sAddComputerHint) { Tag = new RightClickTreeNode(sAddComputerHint, TSMI_AddComputer, nameof(AddComputerNode_Click)) };
                        existing.ImageIndex = existing.SelectedImageIndex = (int)eIconNames.RightClickAdd;
                        existing.ForeColor = SystemColors.GrayText;
                        parent.Nodes.Insert(0, existing);
                    }
                    hint = true;
                }
            }
            return hint;
        }

        /// <summary>Runs RightClickNodeCheck on the UI thread.</summary>
        private void RunRightClickNodeCheck(Resource resource)
        {
            if (tvLeftTree.InvokeRequired)
                tvLeftTree.Invoke(new Action(() => RightClickNodeCheck(resource)));
            else
                RightClickNodeCheck(resource);
        }

        /// <summary>Run by the "Right-click to add a computer" hint node: adds a computer.</summary>
        public void AddComputerNode_Click(object sender, EventArgs e)
        {
            TSB_AddComputer_Click(sender, e);
        }

        /// <summary>Shows a short hint beside a tree node.</summary>
        private void ShowToolTip(TreeNode node, string text)
        {
            if (RunningasService || node?.TreeView == null) return;
            if (node.TreeView.InvokeRequired)
            {
                node.TreeView.BeginInvoke(new Action(() => ShowToolTip(node, text)));
                return;
            }
            Rectangle bounds = node.Bounds;
            TreeNodeToolTip.Show(text, node.TreeView, bounds.Right + 10, bounds.Top, 4000);
        }

        /// <summary>Shows a short note at a point of the window for the given milliseconds.</summary>
        private void SetToolTip(string text, int x, int y, int duration)
        {
            if (RunningasService) return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetToolTip(text, x, y, duration)));
                return;
            }
            m_ToolTip.Show(text, this, x, y, duration);
        }

        /// <summary>The x position (in the window) of the header of the list tab with this name.</summary>
        private int GetTabXLocation(string tabname)
        {
            int index = tabcrtl_ListviewTabs.TabPages.IndexOfKey(tabname);
            if (index < 0) index = tabcrtl_ListviewTabs.TabCount - 1;
            Rectangle header = index >= 0 ? tabcrtl_ListviewTabs.GetTabRect(index) : Rectangle.Empty;
            return PointToClient(tabcrtl_ListviewTabs.PointToScreen(new Point(header.Left + header.Width / 2, 0))).X;
        }

        /// <summary>The y position (in the window) just below the headers of the list tabs.</summary>
        private int GetTabYLocation()
        {
            Rectangle header = tabcrtl_ListviewTabs.TabCount > 0 ? tabcrtl_ListviewTabs.GetTabRect(0) : Rectangle.Empty;
            return PointToClient(tabcrtl_ListviewTabs.PointToScreen(new Point(0, header.Bottom))).Y;
        }

        #endregion

        #region Resource updates

        /// <summary>
        /// The changes of every resource the window shows arrive here (PropertyChanged): messages,
        /// names, states and item values, which are shown in the trees, the lists and the message log.
        /// </summary>
        private void ResourceFormUpdate(object sender, PropertyChangedEventArgs e)
        {
            if (e == null) return;
            try
            {
                // Item values are only noted here; t_GuiUpdate_Tick redraws the lists.
                switch (e.PropertyName)
                {
                    case "SubscriptionUpdate":
                    case "InputSubscriptionUpdate":
                    case "OutputSubscriptionUpdate":
                        {
                            List<EItem> items = sender as List<EItem> ?? (sender is EItem single ? new List<EItem> { single } : null);
                            if (items == null) return;
                            NoteItemUpdates(items, e.PropertyName);
                            if (items.Any(i => i is UAItem || i is AESource || i is DiagnosticItem))
                                RunOnWindow(() => UpdateSubscriptionItems(items));
                            return;
                        }
                    case "ItemOkay":
                    case "WriteValue":
                    case "Archive":
                    case "StopArchive":
                    case "CSVSync":
                    case "CSVSnapshot":
                        if (sender is EItem item) NoteItemUpdates(new List<EItem> { item }, e.PropertyName);
                        return;
                }

                if (e.PropertyName == "ExcelDrop" && sender is ExcelTable table)
                {
                    RunOnWindow(() => ExcelDrop(table));
                    return;
                }

                Resource resource = sender as Resource;
                if (resource == null)
                {
                    LogTrace.WriteInfo("Update \"" + e.PropertyName + "\" from " + (sender?.GetType().Name ?? "null"));
                    return;
                }

                if (e.PropertyName == "MessageInfo")
                {
                    SendMessageToListView(resource.ResourceInfo);
                    return;
                }

                RunOnWindow(() => ApplyResourceUpdate(resource, e.PropertyName));
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An error occurred showing the update \"" + e.PropertyName + "\": " + ex);
            }
        }

        /// <summary>The tree and state changes of ResourceFormUpdate, on the UI thread.</summary>
        private void ApplyResourceUpdate(Resource resource, string property)
        {
            Nodes nodes = resource.Tag as Nodes;
            switch (property)
            {
                case "NameRefresh":
                    if (nodes?.tnLeftTree == null && resource is EServer browsed)
                    {
                        // A server browsed again: the one already shown takes the new name.
                        string identifier = browsed.GetIdentifier();
                        resource = m_ResourceList.OfType<EServer>().FirstOrDefault(s => s != browsed && s.Computer == browsed.Computer && s.GetIdentifier() == identifier) ?? resource;
                        nodes = resource.Tag as Nodes;
                    }
                    if (nodes?.tnLeftTree != null) nodes.tnLeftTree.Text = GetTreeNodeText(resource);
                    if (nodes?.tnRightTree != null) nodes.tnRightTree.Text = GetTreeNodeText(resource);
                    break;
                case "BaseState":
                    BaseStateChange(resource);
                    break;
                case "State":
                case "ServerState":
                case "NetworkGood":
                    if (resource is EComputer computer)
                    {
                        ChangeComputerState(computer);
                        SetGUI(computer);
                    }
                    else if (resource is EServer stateserver)
                    {
                        ChangeServerTreeNodeItemState(stateserver);
                    }
                    else
                    {
                        SetGUI(resource);
                    }
                    break;
                case "NoNetwork":
                    // The computer's state changed to Disconnected just before: ChangeComputerState
                    // reported it.
                    SetGUI(resource);
                    break;
                case "ReconnectState":
                case "ReconnectComplete":
                case "ReconnectServer":
                case "DisconnectServer":
                case "Connected":
                case "ServerConnection":
                case "RedundantServerConnected":
                case "AlternateServerConnection":
                    if (resource is EServer server)
                        ChangeServerTreeNodeItemState(server);
                    else
                        SetGUI(resource);
                    break;
                case "HasItems":
                case "EmptyBranch":
                    if (nodes?.tnLeftTree != null) RemovePlaceholderNodes(nodes.tnLeftTree);
                    if (nodes?.tnRightTree != null) RemovePlaceholderNodes(nodes.tnRightTree);
                    SetGUI(resource);
                    break;
                case "BrowseUpdate":
                    if (nodes?.tnLeftTree != null && nodes.tnLeftTree.IsExpanded) RefreshNode(nodes.tnLeftTree);
                    break;
                case "SetFocus":
                    Activate();
                    break;
                default:
                    if (nodes != null) SetGUI(resource);
                    break;
            }
        }

        /// <summary>Notes items whose row in a list must be drawn again at the next GUI tick.</summary>
        private void NoteItemUpdates(IEnumerable<EItem> items, string property)
        {
            lock (ItemUpdateSet)
            {
                foreach (EItem item in items)
                    if (item != null) ItemUpdateSet.Add(new ItemUpdate { item = item, property = property });
            }
        }

        /// <summary>Runs an action on the UI thread without waiting for it (directly when already there).</summary>
        private void RunOnWindow(Action action)
        {
            if (IsDisposed) return;
            Action guarded = () =>
            {
                try { action(); }
                catch (Exception ex) { LogTrace.WriteError("An error occurred updating the window: " + ex); }
            };
            if (InvokeRequired)
            {
                if (IsHandleCreated) BeginInvoke(guarded);
                return;
            }
            guarded();
        }

        /// <summary>
        /// A server's connection changed: its nodes and those beneath it are greyed while it is not
        /// connected, its icon follows its state and its items in the lists are drawn again.
        /// </summary>
        private void ChangeServerTreeNodeItemState(EServer server)
        {
            if (server == null) return;
            if (InvokeRequired)
            {
                RunOnWindow(() => ChangeServerTreeNodeItemState(server));
                return;
            }
            bool disconnected = !server.Connected &&
                (server.State == EServer.ServerState.Disconnected || server.State == EServer.ServerState.ServerStop);
            ChangeChildNodeStates(server, disconnected);
            SetGUI(server);
            List<EItem> shown = m_Listviews.Values.SelectMany(l => l).Where(i => i.Server == server).ToList();
            if (shown.Count > 0) NoteItemUpdates(shown, "State");
        }

        /// <summary>
        /// A computer stopped answering: it shows as disconnected, and the log says that the client
        /// keeps looking for it (the computer's monitor reports when it is back).
        /// </summary>
        private void LookingForNetwork(EComputer computer)
        {
            if (computer == null) return;
            ResourceInfo info = new ResourceInfo("N/A", computer.UserFriendlyName);
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.MessageLevel = ResourceInfo.Level.Warning;
            info.ErrorCode = 0x87000000;
            info.Description = "Lost the network connection to \"" + computer.UserFriendlyName + "\". OPC Expert keeps looking for it on the network.";
            SendMessageToListView(info);
            RunOnWindow(() =>
            {
                ChangeChildNodeStates(computer, true);
                SetGUI(computer);
            });
        }

        #endregion
    }
}
