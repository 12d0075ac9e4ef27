/*
 * Toolbar and context-menu click handlers for the main form: each one reads the selected tree
 * node, usually from whichever tree was focused last (LastFocused), casts its Tag to the resource
 * type it expects, and usually shows a modal dialog before acting on that resource. Most handlers
 * end by refreshing the affected node, often the local computer's left-tree node, so the tree
 * reflects what was installed or created. Mimic handlers share one path: AddServer dialog, then
 * InstallMimicServer, then AddMimicDataSourceToCache for non-direct connections, then a refresh.
 * The redundancy handler builds a UAServerCreator, registers it through a UAServerManager found in
 * or added alongside UaServices, and uses the form-level uaconfigupdatequeued flag to choose
 * between restarting and starting that manager.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using CommonInterfaces;
using static CommonInterfaces.Interfaces;
using static CommonInterfaces.Utilities;
using CommonInterfaces.Modals;
using Newtonsoft.Json;
using ExpertModals;
using Expert_Server_Configuration;
using Resources;
using Resources.Extensions;
using Xi.Contracts.Data;
using OPCExpert.Modals;
using Licensing;

namespace OPCExpert
{
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Opc.Ua;
    using System.Runtime.InteropServices;
    using MQTT_Library;
    using Xi.Contracts;
    using System.ServiceProcess;

    public partial class MainForm : Form
    {

        #region Click Event Handlers

        /// <summary>
        /// Archives alarms and conditions for the selected left-tree node, which may be a UA server
        /// or a branch under one. This handler always reads the left tree, unlike the handlers
        /// further down that check LastFocused.
        /// </summary>
        private void TSMI_ArchiveAlarmsAndConditions_Click(object sender, EventArgs e)
        {
            UAServer server = null;
            // Stays null when the server node itself is selected, and is passed on unchanged in
            // that case.
            UABranch uaBranch = null;

            if (tvLeftTree.SelectedNode.Tag is UAServer)
            {
                server = tvLeftTree.SelectedNode.Tag as UAServer;
            }
            else
            {
                // Any Tag that is not a UAServer is treated as a UABranch, and its owning server
                // is used.
                uaBranch = tvLeftTree.SelectedNode.Tag as UABranch;
                server = uaBranch.Server as UAServer;
            }

            try
            {
                // The server turns the areas under the branch (or under itself, when uaBranch is
                // null) into one EItem, which is queued for archiving as a one-element list;
                // failures are only logged.
                EItem eitem = server.ConvertAreasToItems(uaBranch);
                ProcessItemsforArchiving(new List<EItem> { eitem });
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError(ex);
            }

        }

        /// <summary>
        /// Opens an alarms-and-conditions tab for the selected UA server or branch and subscribes
        /// to its events. The server and branch are resolved the same way as in the archive
        /// handler.
        /// </summary>
        private void TSMI_MonitorAlarmsAndConditions_Click(object sender, EventArgs e)
        {
            UAServer server;
            UABranch uaBranch = null;

            if (tvLeftTree.SelectedNode.Tag is UAServer)
            {
                server = tvLeftTree.SelectedNode.Tag as UAServer;
            }
            else
            {
                uaBranch = tvLeftTree.SelectedNode.Tag as UABranch;
                server = uaBranch.Server as UAServer;
            }

            // The tab is created before subscribing, so it still exists when SubscribeToEvents
            // throws; in that case it is left without an EItem in its Tag.
            ListView m_listView = CreateUAAlarmsAndConditionsTab(server);

            try
            {
                EItem eitem = server.SubscribeToEvents(uaBranch);
                // The subscription item is kept in the list view's Tag so later code can reach the
                // subscription through the view.
                m_listView.Tag = eitem;    
            }
            catch (Exception exec)
            {
                Debugging.LogTrace.WriteError(exec);
            }
        }


        /// <summary>
        /// Opens the UA method-call dialog for the UAItem selected in the focused tree.
        /// </summary>
        private void TSB_Call_Click(object sender, EventArgs e)
        {
            UAServer uaServer = null;
            Resource parent = null;
            UAItem uaItem = null;

            if (LastFocused == MainForm.eFocused.LeftTree)
                uaItem = tvLeftTree.SelectedNode.Tag as UAItem;

            else if (LastFocused == MainForm.eFocused.RightTree)
                uaItem = tvRightTree.SelectedNode.Tag as UAItem;

            // Nothing happens when the focused node is not a UAItem, or when neither tree is
            // recorded as focused.
            if (uaItem == null)
                return;

            // The item's parent is handed to the dialog together with the item and its server.
            parent = uaItem.Parent;
            uaServer = uaItem.Server as UAServer;

            // The dialog is opened only for a connected server; on a disconnected server the click
            // does nothing.
            if (!uaServer.Connected) return;

            Modals.UAMethodCall uaMethodViewer = new Modals.UAMethodCall(uaServer, parent, uaItem);
            uaMethodViewer.ShowDialog();
        }

        /// <summary>
        /// Clears the stored credentials of the UA server selected in the focused tree. Any focus
        /// other than the right tree falls back to the left tree.
        /// </summary>
        private void TSB_ClearCredentials_Click(object sender, EventArgs e)
        {
            TreeView tree;
            if (LastFocused == MainForm.eFocused.RightTree)
                tree = tvRightTree;
            else
                tree = tvLeftTree;
            UAServer selectedserver = tree.SelectedNode.Tag as UAServer;

            try
            {
                selectedserver.ClearCredentials();
            }
            catch (Exception ex)
            {
                // The null-conditional keeps this log line from throwing when the selected node
                // was not a UAServer.
                Debugging.LogTrace.WriteError("An error occurred attempting to clear credentials for the UA Server: " + selectedserver?.UserFriendlyName);

                Debugging.LogTrace.WriteError("The error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Removes the selected item from the live view, from its parent's collection and from both
        /// trees. When the selection is a server rather than an item, it hides the server instead.
        /// </summary>
        private void TSMI_Remove_Click(object sender, EventArgs e)
        {
            EItem selectedItem = null;

            if (LastFocused == MainForm.eFocused.LeftTree)
                selectedItem = tvLeftTree.SelectedNode.Tag as EItem;

            else if (LastFocused == MainForm.eFocused.RightTree)
                selectedItem = tvRightTree.SelectedNode.Tag as EItem;

            // The selection is not an EItem, so it is checked as a server next.
            if (selectedItem == null)
            {
                EServer selectedServer = null;

                if (LastFocused == MainForm.eFocused.LeftTree)
                    selectedServer = tvLeftTree.SelectedNode.Tag as EServer;

                else if (LastFocused == MainForm.eFocused.RightTree)
                    selectedServer = tvRightTree.SelectedNode.Tag as EServer;

                if (selectedServer == null) return;

                // Removing a server is delegated to the hide-server handler with the same sender
                // and arguments.
                TSMI_HideServer_Click(sender, e);
                return;
            }

            // Only items that are active or shown in the real-time list are taken out of their
            // subscription and out of that list. Shrinking VirtualListSize together with removing
            // the item from m_Listviews keeps the virtual list size equal to the number of backing
            // items.
            if (selectedItem.Active || (selectedItem.Tag as Nodes).Inlistview)
            {
                selectedItem.Subscription?.RemoveItems(new List<EItem> { selectedItem });
                lvRealTimeItems.VirtualListSize--;
                m_Listviews[lvRealTimeItems].Remove(selectedItem);
                UpdateRowCount();
            }

            // The parent may be a branch or a server; both keep their children in Items, keyed by
            // the item identifier.
            var parent = selectedItem.Parent;

            if (parent is EBranch)
            {
                (parent as EBranch).Items.Remove(selectedItem.GetItemIdentifier());
            }
            else if (parent is EServer)
            {
                (parent as EServer).Items.Remove(selectedItem.GetItemIdentifier());

            }

            (selectedItem.Tag as Nodes).tnLeftTree.Remove();

            (selectedItem.Tag as Nodes).tnRightTree.Remove();
           
        }



        /// <summary>
        /// Sets up a redundant UA server for the selected primary server. It asks for a secondary
        /// host and builds a matching secondary server object, then lets the Redundancy dialog
        /// configure the pair. After that it installs the server (and optionally a Windows service
        /// and a COM front end) and starts or restarts it. Every exception is caught and logged at
        /// the bottom.
        /// </summary>
        private async void TSB_AddRedundantServer_ClickOLD(object sender, EventArgs e)
        {
            try
            {
                TreeView Tree;
                if (LastFocused == MainForm.eFocused.RightTree)
                    Tree = tvRightTree;
                else
                    Tree = tvLeftTree;

                EServer primaryserver = Tree.SelectedNode.Tag as EServer;

                //asking for secondary server computer and hostname
                EServer secondaryserver;
                // The secondary server is built from the primary one, with the host swapped for
                // the name the user enters.
                EComputer secondarycomputer;

                using (RequestStringInput computer_dialog = new RequestStringInput("Enter secondary server computer name or IP Address:"))
                {

                    computer_dialog.Text = "Secondary Computer Name";
                    // Asks again until a non-empty name is entered; cancelling the dialog ends the
                    // whole handler.
                    while (true)
                    {
                        if (computer_dialog.ShowDialog() != DialogResult.OK) return;
                        if (!string.IsNullOrEmpty(computer_dialog.sUserInput)) break;
                        else
                            CustomMessageBox.CustomShowDialog("Please enter a valid computer name.", "Error");
                    }

                    secondarycomputer = new EComputer(null, computer_dialog.sUserInput);

                    if (primaryserver is UAServer)
                    {
                        ApplicationDescription description = new ApplicationDescription();
                        description.DiscoveryUrls = new StringCollection();


                        UriBuilder primarybuilder = new UriBuilder(primaryserver.Url);

                        UriBuilder secondarybuilder = new UriBuilder(primarybuilder.Scheme, secondarycomputer.BrowsePath,
                               primarybuilder.Port, primarybuilder.Path);


                        string secondaryurl = secondarybuilder.ToString();
                        description.DiscoveryUrls.Add(secondaryurl);
                        // The secondary keeps the primary's friendly name, so both show the same
                        // application name.
                        description.ApplicationName = new LocalizedText(primaryserver.UserFriendlyName);

                        //creating secondary UA server
                        secondaryserver = new UAServer(secondarycomputer, description);
                    }

                    else if (primaryserver is OPCServer)
                    {
                        // For classic DA the URL is made by plain text replacement of the primary
                        // computer's browse path with the secondary one. ProgID, class id and
                        // description are copied over, so the secondary points at the same server
                        // type on the other host.
                        Opc.URL ur = new Opc.URL(primaryserver.Url.Replace(primaryserver.Computer.BrowsePath, secondarycomputer.BrowsePath));
                        Opc.Da.Server pserver = new Opc.Da.Server(new OpcCom.Factory(), ur);
                        pserver.sProgId = primaryserver.ProgID;
                        pserver.gClsid = primaryserver.AppID;
                        pserver.Description = (primaryserver.Pointer as Opc.Server)?.Description;
                        //creating secondary OPC server
                        secondaryserver = new OPCServer(secondarycomputer, pserver);
                    }

                    else if (primaryserver is HDAServer)
                    {
                        // HDA follows the same pattern as DA, but with an HDA server object.
                        Opc.URL ur = new Opc.URL(primaryserver.Url.Replace(primaryserver.Computer.BrowsePath, secondarycomputer.BrowsePath));
                        Opc.Hda.Server pserver = new Opc.Hda.Server(new OpcCom.Factory(), ur);
                        pserver.sProgId = primaryserver.ProgID;
                        pserver.gClsid = primaryserver.AppID;
                        pserver.Description = (primaryserver.Pointer as Opc.Server)?.Description;
                        //creating secondary OPC server
                        secondaryserver = new HDAServer(secondarycomputer, pserver);
                    }

                    else
                    {
                        // Any other server type cannot be made redundant; the user is told and
                        // nothing is created.
                        CustomMessageBox.CustomShowDialog(primaryserver.GetType()?.ToString() + " is not implemented for Redundancy.");
                        return;
                    }
                }
                // The dialog gets the local computer, the primary server and a list holding just
                // the one secondary server.
                EComputer localcomputer = m_localcomputer;
                EServer localserver = primaryserver;
                List<EServer> secondaryservers = new List<EServer>();
                secondaryservers.Add(secondaryserver);

                using (OPCExpert.Modals.Redundancy ReduntantWindow = new OPCExpert.Modals.Redundancy(localcomputer, localserver, secondaryservers))
                {
                    if (ReduntantWindow.ShowDialog() == DialogResult.OK)
                    {
                        RedundantServer server = ReduntantWindow.Server;

                        //Checks if another UAServer is using the port number designated by the default port number
                        int porttouse = 57896;
                        int redundantcounter = 1;
                        string nametouse = server.GetOriginalName;
                        bool portused = false;
                        do
                        {
                            portused = false;
                            foreach (var service in UaServices)
                            {
                                int usedport = service.Value.ServerCreator.ServerURL.Port;
                                if (usedport == porttouse)
                                {
                                    porttouse++;
                                    redundantcounter++;
                                    portused = true;
                                }
                            }
                        }
                        while (portused);

                        // The service name comes from the redundant server's original name, and an
                        // existing service with that name stops the setup. That service must be
                        // removed before it can be created again.
                        if (UaServices.ContainsKey(nametouse))
                        {
                            CustomMessageBox.CustomShowDialog(String.Format("Redundant server already exists.  Remove the {0} service and create again to edit.", nametouse));
                            return;
                        }
                        //Adding redundant server to collection of servers around
                        UAServerCreator redundantcreator =
                            new UAServerCreator(
                                nametouse,
                                new UriBuilder("opc.tcp", System.Environment.MachineName.ToLower(), porttouse, "Redundancy").ToString(),
                                    nametouse,
                                    UAServerCreator.ServerType.Redundancy,
                                    ReduntantWindow.RunAsService, null)
                            { AutoStart = true };

                        // The COM identity is derived from the primary's one. The ProgID gets a
                        // .Redundancy suffix, the GUID is freshly generated, and the description
                        // gets a (Redundancy) suffix, so it does not clash with the primary's COM
                        // registration.
                        ServerInfo serverinfo = primaryserver.GetServerCOMInfo();
                        ServerInfo transformedserver = new ServerInfo();
                        transformedserver.ProgID = CommonInterfaces.Utilities.ConvertUrlToProgID(serverinfo.ProgID) + ".Redundancy";
                        transformedserver.GUID = Guid.NewGuid().ToString();
                        transformedserver.Description = serverinfo.Description + " (Redundancy)";
                        redundantcreator.SetComServerInfo(transformedserver);
                        redundantcreator.ComServerInstall = ReduntantWindow.EnableCOMServer;



                        UAServerManager uaredundantservicemanager;
                        {
                            // An existing manager for the service name is reused; otherwise a new
                            // one is built around the creator.
                            if (!UaServices.TryGetValue(redundantcreator.ServiceName, out uaredundantservicemanager))
                            {
                                uaredundantservicemanager = new UAServerManager(redundantcreator);
                            }

                            // Installation and building the cached server happen only the first
                            // time; an installed creator goes straight to saving.
                            if (!redundantcreator.Installed)
                            {

                                //creating the server component to save for later
                                redundantcreator.Install();
                                //Creating a duplicate of the original Computer object in order to do changes to it without affecting the network tree

                                EComputer newcomp = new EComputer(null, server.Computer.BrowsePath);
                                // A separate EComputer is used so the redundancy server list can
                                // be built without touching the computer objects shown in the
                                // network tree.
                                newcomp.Servers.Clear();
                                List<EServer> redundancyservers = new List<EServer>();

                                //if the redundancy is tunneled, we technically have to fetch the remote client servers via the tunneled connection.
                                if (ReduntantWindow.UseTunneledRedundancy)
                                {
                                    foreach (var originalserver in server.Servers)
                                    {

                                        ApplicationDescription description = new ApplicationDescription();
                                        description.DiscoveryUrls = new StringCollection();
                                        UriBuilder uri = new UriBuilder("opc.tcp", originalserver.Computer.BrowsePath, 57888, "opcexpert");
                                        description.DiscoveryUrls.Add(uri.ToString());
                                        description.ApplicationName = new LocalizedText(originalserver.UserFriendlyName);
                                        UAServerMimic uamimic = new UAServerMimic(new EComputer(null, originalserver.Computer.BrowsePath), description, originalserver.GetProgIDIdentifier());
                                        redundancyservers.Add(uamimic);
                                    }
                                }
                                else
                                {
                                    redundancyservers.AddRange(server.Servers);
                                }
                                RedundantServer redundantserver = new RedundantServer(newcomp, server.UserFriendlyName, redundancyservers, server.Options as RedundantServer.RedundantServerOptions);
                                newcomp.Servers.Add(redundantserver);

                                // The redundant server is stored as a cached resource of the
                                // creator so the installed server can load it.
                                redundantcreator.AddCachedResource(new List<Resource> { redundantserver });
                                // Running as a service means stopping the manager, marking both
                                // the creator and the manager as service-based, installing the
                                // service, and raising uaconfigupdatequeued. Because of that flag,
                                // a restart is done further down instead of a start.
                                if (redundantcreator.RunAsService)
                                {
                                    uaredundantservicemanager.Stop();
                                    redundantcreator.RunAsService = true;
                                    uaredundantservicemanager.RunningAsService = true;
                                    redundantcreator.InstallService();
                                    uaconfigupdatequeued = true;
                                }
                            }

                            SaveUAServer(redundantcreator, uaredundantservicemanager);
                        

                        }

                        // After saving, the server is added to the auto-browse file and the
                        // secondary computer is written to the computer cache file.
                        AddServerToAutoBrowseFile(uaredundantservicemanager.Server);

                        //saving servers and computers to file for future use (ex. automatic cache subscription, saving group and item file paths)
                        Cache.CacheFileManager.SaveCacheItems(
                            EComputer.CacheFileName,
                            secondarycomputer);

                        // uaconfigupdatequeued is a form-level flag; when it is set, the manager
                        // is restarted, otherwise it is started.
                        if (uaconfigupdatequeued)
                            await RestartUAServerAsync(uaredundantservicemanager);
                        else
                            await StartUAServerAsync(uaredundantservicemanager);

                        try
                        {
                            //This call will save the redundant server to an XML formatted file
                            AddServerToXMLCache(uaredundantservicemanager.Server);
                        }
                        catch (Exception eee)
                        {
                            // A failure to write the XML cache is logged and also shown as an
                            // error row in the message list view; it does not stop the rest of the
                            // setup.
                            Debugging.LogTrace.WriteError("15120301 - There was an error saving the redundant server. Exception: " + eee.Message);
                            ResourceInfo rmessage = new ResourceInfo(server.UserFriendlyName, server.Computer.UserFriendlyName);
                            rmessage.Source = "OPC Expert";
                            rmessage.Date = DateTime.Now;
                            rmessage.bShowInHex = true;
                            rmessage.Description = "There was an error saving the redundant server." + "Exception: " + eee.Message;
                            rmessage.MessageLevel = ResourceInfo.Level.Error;
                            SendMessageToListView(rmessage);
                        }

                        // The COM front end is installed only when the dialog enabled it. An HDA
                        // primary gets an HDA mimic that points at the new server's URL, and every
                        // other type uses the creator's own COM install.
                        if (redundantcreator.ComServerInstall)
                        {
                            if (primaryserver is HDAServer)
                                InstallMimicServer("localhost", transformedserver, ServerConnectionType.MimicHDA, "", "", uaredundantservicemanager.ServerCreator.ServerURL.ToString());
                            else
                                redundantcreator.InstallComServer();
                        }


                        //major refresh for the computer will get the new values
                        await RefreshNodeAsync((m_localcomputer.Tag as Nodes).tnLeftTree);
                    }
                }
            }
            catch (Exception error)
            {
                Debugging.LogTrace.WriteError(error);
            }
        }

        /// <summary>
        /// Edits an existing mimic. The server comes from the Tag of the Edit Mimic menu item, not
        /// from the tree selection, and a null Tag does nothing.
        /// </summary>
        private void TSMI_EditMimic_Click(object sender, EventArgs e)
        {
            try
            {
                EServer selectedserver = TSMI_EditMimic.Tag as EServer;

                if (selectedserver != null)
                {
                    // A UA server whose URL ends in /opcexpert (case-insensitive) is the expert
                    // server itself, so its connection setup is reopened instead of a mimic
                    // editor.
                    if (selectedserver is UAServer && selectedserver.Url.ToLower().EndsWith("/OpcExpert".ToLower()))
                    {
                        //editing the expert server connections
                        EComputer.InstallExpertServer(true, selectedserver.Url);
                        RefreshNode((m_localcomputer.Tag as Nodes).tnLeftTree);
                        return;
                    }


                    ServerInfo server_info = selectedserver.GetServerCOMInfo();
                    AddServer.ConnectionType conntype = AddServer.ConnectionType.Tunneled;
                    // A mimic with no StartID is treated as a direct connection; one that has a
                    // StartID is treated as tunneled.
                    if (string.IsNullOrEmpty(selectedserver.InstallationInformation.StartID)) { conntype = AddServer.ConnectionType.Direct; }


                    string itemprefix = selectedserver.InstallSettings[ServerInstallationKeys.DataSource];
                    // A stored data source such as ns=2;s=Vendor.Server loses its UA string node
                    // id prefix and is shown as Vendor.Server.
                    if (itemprefix != null && itemprefix.StartsWith("ns=2;s="))
                    {
                        itemprefix = itemprefix.Remove(0, "ns=2;s=".Length);
                    }
                    else if (string.IsNullOrEmpty(itemprefix))
                    {
                        // With no data source, the UA server URL is used as the prefix, except
                        // when it ends with /OpcExpert (case-sensitive here), in which case the
                        // prefix stays empty.
                        string uaurl = selectedserver.InstallSettings[ServerInstallationKeys.UAServerUrl];
                        //expert server does NOT need a prefix.  No other UA server will have its default url end with /OpcExpert
                        if (!uaurl.EndsWith("/OpcExpert"))
                        { itemprefix = uaurl; }
                    }

                    string remoteserver = string.Empty;
                    try
                    {
                        // The remote host is filled in only for URLs that are not opc.tcp. A URL
                        // that Uri cannot parse is ignored, and the remote host stays empty.
                        if (!selectedserver.InstallSettings[ServerInstallationKeys.UAServerUrl].Contains("opc.tcp"))
                        {
                            remoteserver = new Uri(selectedserver.InstallSettings[ServerInstallationKeys.UAServerUrl]).Host;
                        }
                    }
                    catch (Exception) { }

                    AddServer mimicwindow = new AddServer(AddServer.WindowType.EditMimic, conntype, selectedserver.Computer, selectedserver.Computer, server_info, itemprefix, ExpertServerCreator.ServerURL.ToString(), default, remoteserver);

                    try
                    {
                        if (mimicwindow.ShowDialog() == DialogResult.OK)
                        {
                            UpdateTheComDataSourceUrl(mimicwindow.ExpertUAServerurl);
                            // Reinstalling happens only when the dialog changed one of the
                            // compared properties. The old registration is removed first so the
                            // new install does not collide with it.
                            if (MimicPropertiesChanged(selectedserver, server_info, mimicwindow))
                            {
                                TSMI_RemoveServerFromRegistry_Click(selectedserver, null);
                                InstallMimicServer(mimicwindow);

                                // Direct mimics have no tunneled data source, so only non-direct
                                // ones are written to the data source cache.
                                if (conntype != AddServer.ConnectionType.Direct)
                                {
                                    AddMimicDataSourceToCache(mimicwindow.DestinationComputer, server_info, mimicwindow.InstallInformation);
                                }
                                RefreshNode((m_localcomputer.Tag as Nodes).tnLeftTree);
                            }

                        }
                    }
                    finally
                    {
                        // The dialog is created without a using block, so it is disposed here
                        // whether or not the code above throws.
                        mimicwindow?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError(ex);
            }
        }

        /// <summary>
        /// Returns true at the first difference found between the mimic's stored settings and what
        /// the dialog now holds: vendor, description, GUID, COM ProgID, data source ProgID or path,
        /// and install type. It returns false only when all six match.
        /// </summary>
        private bool MimicPropertiesChanged(EServer server, ServerInfo server_info, AddServer dialog)
        {
            if (server_info.Vendor != dialog.ServerInfo.Vendor)
            {
                return true;
            }
            if (server_info.Description != dialog.ServerInfo.Description)
            {
                return true;
            }
            if (server_info.GUID != dialog.ServerInfo.GUID)
            {
                return true;
            }
            if (server_info.ProgID != dialog.ServerInfo.ProgID)
            {
                return true;
            }
            // The server's own ProgID is compared with the data source the dialog points at, not
            // with the mimic's COM ProgID checked just above.
            if (server.ProgID != dialog.DataSourceProgIDorPath)
            {
                return true;
            }
            if (server.InstallType != dialog.Addtype)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a new mimic for the server selected in the focused tree. The expert server is
        /// handled the same way as in the edit handler.
        /// </summary>
        private void TSB_AddMimic_Click(object sender, EventArgs e)
        {
            TreeView Tree;

            if (LastFocused == MainForm.eFocused.RightTree)
                Tree = tvRightTree;
            else
                Tree = tvLeftTree;

            EServer selectedserver = Tree.SelectedNode.Tag as EServer;

            ServerInfo server_info = new ServerInfo();

            if (selectedserver is UAServer && selectedserver.Url.ToLower().EndsWith("/OpcExpert".ToLower()))
            {
                //editing the expert server connections
                EComputer.InstallExpertServer(true, selectedserver.Url);
                RefreshNode((m_localcomputer.Tag as Nodes).tnLeftTree);
                return;
            }

            server_info = selectedserver.GetServerCOMInfo();

            // The mimic identity is derived from the server's COM info and the host it runs on.
            ServerInfo mimic_server_info = TransformServerToMimicServer(server_info, selectedserver.Computer.BrowsePath, true);

            //we need to change the mimic server information to show through the ude interface.
            server_info.Description = mimic_server_info.Description;

            AddServer.ConnectionType conntype = AddServer.ConnectionType.Tunneled;
            // Redundant and Xi servers are reached directly; every other type goes through the
            // tunnel.
            if (selectedserver is RedundantServer)
                conntype = AddServer.ConnectionType.Direct;
            else if (selectedserver is XiServer)
                conntype = AddServer.ConnectionType.Direct;


            using (AddServer mimicwindow = new AddServer(AddServer.WindowType.Mimic, conntype, this.m_localcomputer, selectedserver.Computer, mimic_server_info, server_info.ProgID, ExpertServerCreator.ServerURL.ToString(), server_info, null))
                if (mimicwindow.ShowDialog() == DialogResult.OK)
                {
                    InstallMimicServer(mimicwindow);

                    if (conntype != AddServer.ConnectionType.Direct)
                        AddMimicDataSourceToCache(mimicwindow.DestinationComputer, server_info, mimicwindow.InstallInformation);

                    RefreshNode((m_localcomputer.Tag as Nodes).tnLeftTree);
                }
        }

        /// <summary>
        /// Installs a mimic from the values collected by an AddServer dialog: destination computer,
        /// COM info, install type, start id, item prefix id and UA server URL.
        /// </summary>
        private void InstallMimicServer(AddServer mimicwindow)
        {
            // The configuration file is saved before the mimic is installed.
            UpdateTheComDataSourceUrl(mimicwindow.ExpertUAServerurl);
            InstallMimicServer(mimicwindow.DestinationComputer, mimicwindow.ServerInfo, mimicwindow.Addtype,
                mimicwindow.InstallInformation.StartID, mimicwindow.InstallInformation.ItemPreID, mimicwindow.InstallInformation.UAServerUrl);
        }

        private void UpdateTheComDataSourceUrl(string expertUAServerurl)
        {
            SaveConfigurationFile();
        }

        
        /// <summary>
        /// Creates table-based items on the selected SQL archive server through SQLItemGroupModal,
        /// connecting first if needed. For other selections it only writes an info log entry.
        /// </summary>
        private void TSB_CreateSQLItems_Click(object sender, EventArgs e)
        {
            TreeView Tree;

            if (LastFocused == MainForm.eFocused.RightTree)
                Tree = tvRightTree;
            else
                Tree = tvLeftTree;

            Resource selected = Tree.SelectedNode.Tag as Resource;
            if (selected is SQLArchiveServer)
            {
                if (!(selected as SQLArchiveServer).Connected)
                {
                    (selected as SQLArchiveServer).Connect();
                }

                SQLItemGroupModal dialog = new SQLItemGroupModal(selected as SQLArchiveServer);
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // The table name, name column and value column chosen in the dialog are passed
                    // straight to CreateTableItems, and the node is refreshed so the new items
                    // appear.
                    string tableypeText = dialog.sTableName;
                    string nameText = dialog.sName;
                    string valueText = dialog.sValue;

                    (selected as SQLArchiveServer).CreateTableItems(tableypeText, nameText, valueText);
                    RefreshNode(Tree.SelectedNode);
                }
            }
            else
            {
                Debugging.LogTrace.WriteInfo("18102601 - We only allow this to happen to Datebase branches.");
            }


        }


        /// <summary>
        /// Adds one SQL item with read and write queries to the selected SQL archive server,
        /// connecting first if needed.
        /// </summary>
        private void TSB_CreateSQLItem_Click(object sender, EventArgs e)
        {
            TreeView Tree;

            if (LastFocused == MainForm.eFocused.RightTree)
                Tree = tvRightTree;
            else
                Tree = tvLeftTree;

            Resource selected = Tree.SelectedNode.Tag as Resource;
            if (selected is SQLArchiveServer)
            {
                if (!(selected as SQLArchiveServer).Connected)
                {
                    (selected as SQLArchiveServer).Connect();
                }

                SQLItemModal dialog = new SQLItemModal(selected as SQLArchiveServer);
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    SQLItem sqlitem = new SQLItem(selected, dialog.QueryName);
                    sqlitem.Query = dialog.ReadQuery;
                    sqlitem.WriteQuery = dialog.WriteQuery;
                    (selected as SQLArchiveServer).Items.Add(sqlitem.BrowsePath, sqlitem);
                    // The tree node is added only when AddResourceNode reports success, and the
                    // parent's left-tree node is then expanded so the new item is visible.
                    if (AddResourceNode(sqlitem))
                    {
                        AddTreeNode(sqlitem);
                        (sqlitem.Parent.Tag as Nodes).tnLeftTree.Expand();

                    }
                }
            }
            else
            {
                Debugging.LogTrace.WriteInfo("18102601 - We only allow this to happen to Datebase branches.");
            }


        }

        /// <summary>
        /// Exports every EItem found anywhere under the selected resource to a CSV file, using the
        /// fields chosen in ExportForm.
        /// </summary>
        private void TSB_ExportItems_Click(object sender, EventArgs e)
        {
            TreeView Tree;

            if (LastFocused == MainForm.eFocused.RightTree)
                Tree = tvRightTree;
            else
                Tree = tvLeftTree;

            Resource alltheresources = Tree.SelectedNode.Tag as Resource;
            List<EItem> _InputResources = new List<EItem>();
            // EnumerateResources is filtered to EItem, so branches and servers under the selection
            // are left out of the export.
            foreach (EItem myitem in (alltheresources as Resource).EnumerateResources().Where(t => t is EItem))
            {
                _InputResources.Add(myitem);
            }


            ExportForm EF = new ExportForm(false);
            EF.bBridging = false;
            EF.SetDefault();
            if (EF.ShowDialog() == DialogResult.OK)
            {
                SaveFileDialog opener = new SaveFileDialog();
                opener.Filter = "csv files (*.csv)|*.csv";

                if (opener.ShowDialog() == DialogResult.OK)
                {
                    // The export runs on its own thread so the form stays responsive. As a
                    // background thread, it does not keep the process alive when the application
                    // exits.
                    Thread t = new Thread(() =>
                    {
                        ExportToCSV(_InputResources, opener.FileName, EF.ChosenFields);
                    });
                    t.IsBackground = true;
                    t.Start();

                }
            }


        }
        /// <summary>
        /// Imports servers from a list as mimics on the selected computer: each one is turned into
        /// a mimic identity, installed, and reported in the message view.
        /// </summary>
        private void TSB_ImportServers_Click(object sender, EventArgs e)
        {
            TreeView Tree;

            if (LastFocused == MainForm.eFocused.RightTree)
                Tree = tvRightTree;
            else
                Tree = tvLeftTree;

            EComputer localcomputer = Tree.SelectedNode.Tag as EComputer;

            ImportServers importdialog = new ImportServers(localcomputer, ExpertServerCreator.ServerURL.ToString());
            if (importdialog.ShowDialog() == DialogResult.OK)
            {
                UpdateTheComDataSourceUrl(importdialog.ExpertUAServerurl);
                Dictionary<string, ServerInfo> serverstoinstall = new Dictionary<string, ServerInfo>();
                List<ServerInfo> originalservers = importdialog.ServersToCreate;

                List<ServerInfo> transformedservers = new List<ServerInfo>();

                // transformedservers is filled in the same order as originalservers, so index i of
                // each list refers to the same server.
                foreach (var server in originalservers)
                {
                    transformedservers.Add(CommonInterfaces.Utilities.TransformServerToMimicServer(server, localcomputer.BrowsePath, true));
                }

                for (int i = 0; i < originalservers.Count; i++)
                {
                    // Mimic infos are keyed by the original ProgID. Two imported servers with the
                    // same ProgID make Dictionary.Add throw, and nothing in this handler catches
                    // it.
                    serverstoinstall.Add(originalservers[i].ProgID, transformedservers[i]);
                }

                ResourceQueue serverstoinstallqueue = new ResourceQueue();
                foreach (var server in serverstoinstall)
                {
                    ResourceInfo rs = new ResourceInfo("N/A", "N/A");
                    rs.Source = "OPC Expert";
                    rs.Date = DateTime.Now;
                    // A mimic info that is not Set means the server's COM information was not
                    // found, so that server is reported as an error and not installed.
                    if (!server.Value.Set)
                    {
                        rs.MessageLevel = ResourceInfo.Level.Error;
                        rs.Source = "OPC Expert";
                        rs.ErrorCode = (uint)0x87000000;
                        rs.Description = "Unable to install the \"" + server.Key + "\" server as a mimic on the local computer." + Environment.NewLine +
                            "The server information could not be found.   Suggestion:  Run OPC Expert on the remote computer and copy over the serverguid csv file " +
                            "to the local OPC Expert folder in order to import the server.";
                        serverstoinstallqueue.Enqueue(rs);
                    }
                    else
                    {
                        UriBuilder uriport = null;
                        string startid = server.Key;

                        // The mimic points at the expert server URL with its host replaced by the
                        // selected computer's browse path.
                        uriport = new UriBuilder(ExpertServerCreator.ServerURL);
                        uriport.Host = localcomputer.BrowsePath;
                        // The ProgID becomes a namespace 2 string node id, for example
                        // Vendor.Server.1 becomes ns=2;s=Vendor.Server.1. The same value is used
                        // for both the start id and the item prefix id.
                        startid = new Opc.Ua.NodeId(startid, 2).ToString();
                        string postid = new Opc.Ua.NodeId(server.Key, 2).ToString();
                        InstallMimicServer(localcomputer.BrowsePath, server.Value, ServerConnectionType.MimicDA, startid, postid, uriport.ToString());
                        rs.MessageLevel = ResourceInfo.Level.Information;
                        rs.ErrorCode = (uint)0x87000000;
                        rs.Description = "Successfully installed the " + server.Key + " server as a mimic on the local computer." + Environment.NewLine +
                            "The server is installed as " + server.Value.ProgID + " and is running the service named \"" + server.Value.Description + "\"";
                        serverstoinstallqueue.Enqueue(rs);


                    }
                }
                // Results are queued during the loop and sent to the message view together once
                // all servers are processed, then the local computer node is refreshed.
                SendMessageToListView(serverstoinstallqueue);

                RefreshNode((m_localcomputer.Tag as Nodes).tnLeftTree);
            }
        }

    }
}
#endregion
