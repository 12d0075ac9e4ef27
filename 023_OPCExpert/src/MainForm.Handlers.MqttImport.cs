/*
 * Handlers on the main form for importing servers over MQTT and for opening CSV playback windows.
 * The import handler works out a target computer, and an MQTT port if there is one, from the
 * selected tree node or the clicked menu item. It then shows the import dialog. For each server
 * the user picks, it builds either a UA shortcut server (manager, mapper node, configuration file)
 * or a DA mimic server that points at the UA server URL, and then refreshes the local computer's
 * left tree node. The playback handlers keep one window per server in m_Playbackcontrols: an entry
 * is added when a window opens and removed when it closes.
 */
using static CommonInterfaces.Utilities;
using Debugging;
using Expert_Server_Configuration;
using Opc.Ua;
using OPCExpert.Modals;
using Resources;
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using UaServerConfiguration.Modals;

namespace OPCExpert
{
    public partial class MainForm : Form
    {

        #region MQTT Import Server
        private void TSB_ImportServersViaMQTT_Click(object sender, EventArgs e)
        {
            TreeView SelectedTree;
            // Only right-tree focus selects the right tree; any other focus state falls back to
            // the left tree.
            if (LastFocused == eFocused.RightTree) SelectedTree = tvRightTree; else SelectedTree = tvLeftTree;


            //Build up a base physical Computer for DA shortcuts
            EComputer bp = SelectedTree.SelectedNode.Tag as EComputer;
            // Stays -1 unless an MQTT subscriber supplies a port, and is passed to the dialog
            // unchanged.
            int port = -1;
            EComputer mC;
            // Sources are tried in order: an EComputer node tag, an MqttServerSubscriber node tag,
            // an MqttServerSubscriber on the clicked menu item, and finally the node's EServer.
            if (bp != null) mC = bp;
            else
            {
                //if importing from mqtt, get the tag
                MqttServerSubscriber bp2 = SelectedTree.SelectedNode.Tag as MqttServerSubscriber;
                if (bp2 != null)
                {
                    mC = bp2.Computer;
                    port = bp2.Port;
                }
                else
                {
                    //see if its a right click coming from the leftplaceholder
                    ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
                    MqttServerSubscriber bp3;
                    if (tsmi != null && (bp3 = tsmi.Tag as MqttServerSubscriber) != null)
                    {
                        //MQTT
                        mC = bp3.Computer;
                        port = bp3.Port;
                    }
                    else
                    {
                        //DA
                        mC = (SelectedTree.SelectedNode.Tag as EServer).Computer;
                    }
                }
            }

            // The dialog receives the resolved computer, the current server URL, the port from
            // above and a fixed true flag; the using block disposes it on every path.
            using (ImportServers importServers = new ImportServers(mC, ExpertServerCreator.ServerURL.ToString(), true, port))
            {
                if (importServers.ShowDialog() == DialogResult.OK)
                {
                    // The UA server URL chosen in the dialog is applied before any server is
                    // installed.
                    UpdateTheComDataSourceUrl(importServers.ExpertUAServerurl);

                    List<CommonInterfaces.Utilities.ServerInfo> serversToInstall = importServers.ServersToCreate;

                    Dictionary<UAServerManager, UAServerCreator> fixedEntries = new Dictionary<UAServerManager, UAServerCreator>();

                    for (int i = 0; i < serversToInstall.Count(); i++)
                    {
                        CommonInterfaces.Utilities.ServerInfo server = serversToInstall[i];
                        switch (server.Type)
                        {
                            case CommonInterfaces.Utilities.ServerType.UA:
                                string ProgIdName = server.ProgID;
                                string serviceName = server.NewOptions["ServiceName"];
                                bool runAsService = importServers.InstallShortcutAsService;
                                bool includeOptions = false;
                                EBranch eBranch = importServers.UAServerResources[server];
                                // The switch has already picked the UA branch, so changing the
                                // type to DA here only affects the ServerInfo passed on to the
                                // manager and helpers below.
                                server.Type = CommonInterfaces.Utilities.ServerType.DA;

                                UAServerManager manager = UAShortcutServerHelper.CreateServerManager(serviceName, ProgIdName, server, runAsService);
                                //create mapper node
                                NodeDataSource mapperNode = SetupShortcutServer(manager, eBranch, includeOptions, string.Empty);
                                // The Namespace option is converted with FixNamespaceCsv and
                                // stored after the mapper node is built but before the
                                // configuration file is written from the manager.
                                manager.ServerCreator.Arguments["NamespaceArray"] = UAShortcutServerHelper.FixNamespaceCsv(server.NewOptions["Namespace"]);
                                UAShortcutServerHelper.CreateConfigurationFile(manager, mapperNode);

                                Dictionary<UAServerManager, UAServerCreator> shortcutServers = GetShortcutServerInstalls(manager);
                                foreach (var s in shortcutServers)
                                {
                                    // Dictionary.Add throws if a later iteration yields a manager
                                    // key that is already present.
                                    fixedEntries.Add(s.Key, s.Value);
                                }
                                break;
                            case CommonInterfaces.Utilities.ServerType.DA:
                                EBranch iri = importServers.UAServerResources[server];
                                string branchplaceholderidentifier = GetServerIdentifier(iri.GetIdentifier(), iri.Server.DirectoryPathSeparator);
                                NodeId mtp = new NodeId(branchplaceholderidentifier);
                                string serverplaceholderidentifier = iri.GetIdentifier();

                                string opcexperturl = importServers.ExpertUAServerurl;
                                // This builds a string NodeId in namespace index 2; an identifier
                                // of "A/B" prints as "ns=2;s=A/B".
                                string nodeIdname = new NodeId(mtp.Identifier.ToString(), 2).ToString();

                                // If the computer already has a server with this ProgID, the
                                // parent branch's friendly name is appended, so "X.Srv" under
                                // "Plant" becomes "X.Srv.Plant". The new name is not checked
                                // again.
                                if (mC.Servers.Any(x => x.ProgID == server.ProgID))
                                {
                                    server.ProgID += "." + importServers.UAServerResources[server].Parent.UserFriendlyName;
                                }

                                InstallMimicServer(mC.BrowsePath, server, ServerConnectionType.MimicDA, serverplaceholderidentifier, nodeIdname, opcexperturl);

                                Dictionary<UAServerManager, UAServerCreator> items;
                                TryGetServerOptionsSpecific("OPC Expert UA Server", out items, true);
                                break;
                        }
                    }

                    //Refresh the tree
                    RefreshNode((m_localcomputer.Tag as CommonInterfaces.Interfaces.Nodes).tnLeftTree);
                }
            }
        }
        #endregion

        #region CSVPlayback
        private void TSMI_CSVPlaybackWindow_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
            EServer server = tsmi.Tag as EServer;

            // Only one playback window is kept per server; clicking again raises and focuses the
            // existing window instead of opening a new one.
            if (!m_Playbackcontrols.ContainsKey(server))
            {
                PlaybackControl pbc = new PlaybackControl(server);
                // Closing the window runs the handler below, which removes the dictionary entry so
                // the next click can open a fresh window.
                pbc.FormClosed += CSVPlaybackWindow_FormClosed;
                m_Playbackcontrols[server] = pbc;
                pbc.Show();
            }
            else
            {
                m_Playbackcontrols[server].BringToFront();
                m_Playbackcontrols[server].Focus();
            }
        }
        private void CSVPlaybackWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            LogTrace.WriteMethodLog(true, "CSVPlaybackWindow_FormClosed for server:" + (sender as PlaybackControl).PlaybackServer.UserFriendlyName);
            // Removal uses PlaybackServer as the key, so it only works if that property is the
            // same EServer object stored as the key when the window was opened.
            m_Playbackcontrols.Remove((sender as PlaybackControl).PlaybackServer);
            LogTrace.WriteMethodLog(false, "CSVPlaybackWindow_FormClosed for server:" + (sender as PlaybackControl).PlaybackServer.UserFriendlyName);
        }
        #endregion

    }
}
