/*
 * Connects a source item to a destination item by building a virtual item that takes the source as
 * its input and writes to the destination, and it also manages the UA server tabs that host these
 * items. BridgeItems first moves the call onto the UI thread. It then confirms alarm-and-event
 * sources or resolves a UA method's argument type, and warns about differing data types. After
 * that it picks one of three routes: a bridge server tab, an archive server tab, or a virtual
 * server held in m_ResourceList. Server tabs are created on demand, each paired with a VelraVo
 * window in m_UAServers, the shared map that every lookup, close and export helper here reads.
 * Tabs report back through UAServerTab_PropertyChanged, which saves or deletes their
 * configuration, removes closed servers, or exports item lists to CSV.
 */
using Debugging;
using Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using CommonInterfaces;
using System.Threading;
using Resources.InterProcess;
using Expert_Server_Configuration;
using CommonInterfaces.Modals;
using static Resources.DataTransferEngine;
using static Resources.InterProcess.Excelxml;
using System.CodeDom;
using System.Xml.Linq;
using ConfigurationClasses;
using VelraVo;
using Opc.Ua;
using UAServerTab;
using UAForwardTab;
using Opc.Ua.Client;
using OPCExpert.Modals;
using static Resources.EServer;


namespace OPCExpert
{
    partial class MainForm
    {
        /// <summary>
        /// Called when the user clicks on a standard bridge item.
        /// </summary>
        /// <param name="rSource">
        /// The source item.
        /// </param>
        /// <param name="rDestination">
        /// The destination item.
        /// </param>
        /// <param name="bSubscribe">
        /// Passed on to the created virtual item.
        /// </param>
        /// <returns>returns Virtual Item since ListView is marshalled in this case</returns>
        private EVirtualItem BridgeItems(EItem rSource, EItem rDestination, bool bSubscribe)
        {
            // item stays null until one of the routes below creates a virtual item, so every early
            // exit that returns item returns null.
            EVirtualItem item = null;
            // Off the UI thread the method calls itself again through the list view's Invoke and
            // returns the marshalled result. The rest of the body therefore runs only on the UI
            // thread, where the dialogs and tab creation below happen.
            if (lvRealTimeItems.InvokeRequired)
            {
                var d = new delitemResourceResourceBool(BridgeItems);
                item = lvRealTimeItems.Invoke(d, new object[] { rSource, rDestination, bSubscribe }) as EVirtualItem;
                return item;
            }
            //Check for alarm's and event and popup a form for messages

            if (rSource is AESource && !(rDestination is CSVItem || rDestination is SQLItem))
            {
                // An alarm-and-event source bridged to anything other than a CSV or SQL item must
                // be confirmed in this dialog. Cancel returns null and nothing is created.
                AandEBridgeModal modal = new AandEBridgeModal(rSource as AESource);
                if (modal.ShowDialog() == DialogResult.Cancel)
                {
                    return null;
                }
            }
            else
            {
                // For a UA destination that is a method node, the destination's data type is
                // replaced by the type of the method's input argument, before the type warning
                // below compares it with the source.
                var uaitem = rDestination as UAItem;
                if (uaitem != null && uaitem.Item.NodeClass == NodeClass.Method)
                {
                    var resources = uaitem.Browse();
                    // The child whose lower-cased browse path contains the given text is
                    // preferred; otherwise the first browsed child is used. It is read from the
                    // server so that its Value holds the argument list.
                    var d = resources.FirstOrDefault(r => r.BrowsePath.ToLower().Contains("10162")) as EItem ?? resources.FirstOrDefault() as EItem;
                    uaitem.Server.ReadItems(new List<EItem> { d });
                    // A value that is not a list, or an empty list, leaves the destination's data
                    // type unchanged.
                    var value = d?.Properties.Value as System.Collections.IList;
                    if (value != null)
                    {
                        // Two or more arguments are refused with a message and null. Exactly one
                        // argument sets the type, so a single Double argument makes the
                        // destination's DataType the matching system type.
                        if (value.Count > 1)
                        {
                            System.Windows.Forms.MessageBox.Show("Methods with multiple arguments are currently not supported for bridging.");
                            return null;
                        }
                        else if (value.Count == 1)
                        {
                            var arg = (value[0] as ExtensionObject).Body as Argument;
                            // The argument's DataType NodeId is mapped to a .NET type by the OPC
                            // UA stack's built-in type lookup.
                            var type = Opc.Ua.DataTypes.GetSystemType(arg.DataType, new EncodeableFactory());
                            rDestination.Properties.DataType = type;
                        }
                    }
                }
            }
            // The type warning applies only while the option is on, and never to SQL, XML or CSV
            // destinations.
            if (ExpertConfiguration.Options.WarnDataTypes && !(rDestination is SQLItem || rDestination is XMLItem || rDestination is CSVItem))
            {
                MessageBoxChecker val = new MessageBoxChecker();
                // The checker dialog is shown only when the two data types differ. Cancel returns
                // item, which is still null here.
                if (rSource.Properties.DataType != rDestination.Properties.DataType && val.Show("You are trying to bridge two different DataTypes: " + rSource.Properties.DataType + " and " + rDestination.Properties.DataType + Environment.NewLine + "This could result in a loss of data or error writing to destination item." + Environment.NewLine + "Would you like to continue?", "Warning!", MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                {
                    return item;
                }
                // The checker's flag is written back into the option, so this value decides
                // whether later bridges warn at all.
                ExpertConfiguration.Options.WarnDataTypes = (bool)val.bWarn;
            }
            // flag marks the file and database sinks (CSV, SQL, XML), which skip the bridge-server
            // route.
            var flag = rDestination is CSVItem || rDestination is SQLItem || rDestination is XMLItem;
            // With new archiving on, CSV and XML destinations go to the archive server tab. SQL
            // destinations always take the virtual-server route further down.
            if (flag && ExpertConfiguration.Options.UseNewArchiving && !(rDestination is SQLItem))
            {
                EVirtualItem item2 = CreateVirtualItem(rSource, rDestination);
                AddItemsToServerTab(UAServerCreator.ServerType.Archive, new List<EVirtualItem> { item2 });
                return item2;
            }
            // Any destination that is not CSV, SQL or XML is hosted on the bridge server tab.
            // AddItemsToServerTab creates that tab on first use.
            if (!flag)
            {
                EVirtualItem item3 = CreateVirtualItem(rSource, rDestination);
                AddItemsToServerTab(UAServerCreator.ServerType.Bridge, new List<EVirtualItem> { item3 });
                // The bridge tab is looked up again by type so that its server can be started and
                // its options changed.
                var thebridge = CheckIfServerSetupExists(UAServerCreator.ServerType.Bridge);
                // A bridge server that does not run yet is started, so that the bridge copies.
                if (!thebridge.ServerManager.Running) thebridge.Start();
                // For an MQTT destination, buffering is switched on in the virtual server's
                // options, and the changed options are pushed to the server through UpdateOptions.
                if (rDestination is MqttItem)
                {
                    (thebridge.ServerCreator.VirtualServer.Options as VirtualServerOptions).Buffer.Enabled = true;
                    thebridge.UpdateOptions((EServer)thebridge.ServerCreator.VirtualServer);
                }
                return item3;
            }
            // This is the virtual-server route. The bridge name joins the names of every directory
            // path element of each side; a source path "A","B" and a destination path "C" give "AB
            // --> C".
            string text = "";
            foreach (BrowseObject directoryPath in ((EItem)rSource).DirectoryPath)
            {
                text += directoryPath.Name;
            }
            string text2 = "";
            foreach (BrowseObject directoryPath2 in ((EItem)rDestination).DirectoryPath)
            {
                text2 += directoryPath2.Name;
            }
            string bridgename = text + " --> " + text2;
            // A CSV destination is named by the source's browse path instead.
            if (rDestination is CSVItem)
            {
                bridgename = rSource.BrowsePath;
            }
            bool logArrays = false;
            int index = 0;
            string text3;
            // A source without an alias is given its user-friendly name as its alias, which
            // changes the source item itself.
            if (rSource.Alias == null)
            {
                text3 = (logArrays ? ("Array(\"" + rSource.UserFriendlyName + "\", " + index + ")") : null);
                rSource.Alias = rSource.UserFriendlyName;
            }
            else
            {
                text3 = (logArrays ? ("Array(\"" + rSource.Alias + "\", " + index + ")") : null);
            }
            // CSV and SQL destinations get a virtual server named after the destination's own
            // server, so each file or database server has its own. XML destinations reaching this
            // point use "Bridge Server".
            string sVirtualServer = "_System";
            if (rDestination is CSVItem || rDestination is SQLItem)
            {
                sVirtualServer = ((EItem)rDestination).Server.UserFriendlyName;
            }
            else
            {
                sVirtualServer = "Bridge Server";
            }
            EVirtualServer vs = null;
            // The virtual server is found by type and name in m_ResourceList. When it is missing,
            // it is created on the local computer and added as a resource node, so later bridges
            // to the same sink reuse it.
            var ind = this.m_ResourceList.FindIndex((Resource t) => t is EVirtualServer && t.UserFriendlyName == sVirtualServer);
            if (ind == -1)
            {
                vs = new EVirtualServer(this.m_localcomputer, sVirtualServer);
                this.AddResourceNode(vs);
            }
            else vs = this.m_ResourceList[this.m_ResourceList.FindIndex((Resource t) => t is EVirtualServer && t.UserFriendlyName == sVirtualServer)] as EVirtualServer;
           
            // A bridge with the same virtual server, name, inputs, destination and alias
            // expression is refused with a message, and the method returns null.
            if (isCalculationAlreadyInListView(vs, bridgename, new List<Resource>() { rSource }, rDestination, text3))
            {
                CustomMessageBox.CustomShowDialog("The bridge \"" + bridgename + "\" is already created.", "OPC Expert", MessageBoxButtons.OK);
                return item;
            }
            List<Resource> inputs = new List<Resource>
            {
                rSource
            };
            // The update rate is the source's own rate unless that is -1, which falls back to the
            // subscription rate option. A source at 500 gives 500; a source at -1 with the option
            // at 1000 gives 1000.
            int num = -1;
            if (rSource.Properties.UpdateRate != -1)
            {
                num = rSource.Properties.UpdateRate;
            }
            else
            {
                num = ExpertConfiguration.Options.SubscriptionRate;
            }
            EVirtualServer server3 = vs;
            // Both calls mark the item as a bridge and use the destination's data type; only a CSV
            // destination is also flagged for archiving.
            if (rDestination is CSVItem)
            {
                item = CreateVirtualItem((Resource)server3, bSubscribe, (Type)rDestination.Properties.DataType, rDestination, inputs, bridgename, text3, (string)null, num, isBridge: true, Archive: true);
            }
            else
            {
                item = CreateVirtualItem((Resource)server3, bSubscribe, (Type)rDestination.Properties.DataType, rDestination, inputs, bridgename, text3, (string)null, num, true);
            }
            return item;

        }
        /// <summary>
        /// A helper method to create a bridging virtual item.
        /// </summary>
        /// <param name="rSource"></param>
        /// <param name="rDestination"></param>
        /// <returns></returns>
        private EVirtualItem CreateVirtualItem(EItem rSource, EItem rDestination)
        {
            // Each call creates its own DataTransferEngine named "Bridge Server" on "localhost" to
            // own the new virtual item.
            var virtualserver = new DataTransferEngine(new EComputer(null,"localhost"), "Bridge Server");
            // The title shows original names and aliases. Source "Tank1" with alias "T1" and
            // destination "Out" with no alias give "bridging Tank1(T1) to Out()", because a null
            // alias concatenates as empty.
            string title = "bridging " + rSource?.GetOriginalName + "(" + rSource?.Alias + ")";
            title += " to " + rDestination?.GetOriginalName + "(" + rDestination?.Alias + ")";
            List<Resource> inputs = new List<Resource> { rSource };
            var virtualitem = new EVirtualItem(virtualserver, inputs, title, rDestination.Properties.DataType, null, null, rDestination);
            // The name follows the bridge server type's rule, including for items sent to the
            // archive tab.
            UAServerCreator.SetVirtualItemName(virtualitem, UAServerCreator.ServerType.Bridge);
            // The item copies the source's update rate and is enabled and unpaused, so it runs as
            // soon as a tab hosts it.
            virtualitem.Properties.UpdateRate = rSource.Properties.UpdateRate;
            virtualitem.SetEnabled(true);
            virtualitem.SetPaused(false);
            return virtualitem;
        }

        /// <summary>
        /// Returns the existing tab of the requested type, or creates one. Whether an archive or a
        /// bridge tab is created follows the first item's Archiving flag, not tabtype, so the list
        /// needs at least one item when no tab exists yet.
        /// </summary>
        private ServerTab AddItemsToServerTab(UAServerCreator.ServerType tabtype, List<EVirtualItem> virtualitems)
        {
            var bridgetab = CheckIfServerSetupExists(tabtype);
            if (bridgetab == null)
            {
                if (virtualitems.First().Archiving)
                    bridgetab = CreateArchiveControl();
                else
                    bridgetab = CreateBridgeControl();
            }

            bridgetab.AddItems(virtualitems, null);
            return bridgetab;
        }

        private UAServerTab.UAServerTab CreateBridgeControl()
        {
            UriBuilder serverurl = new UriBuilder("opc.tcp", Environment.MachineName, 57889, "/opcexpertbridgeserver");
            // get the location where we we will copy the PKI's and configuration - we choose a local application settings for that particular user
            string directory = Program.ExpertLocation;
            directory = "OPC Expert" + " " + "Bridge Server";
            UAServerTab.UAServerTab newbridgetab = null;

             // All construction happens inside Invoke on the split container. Invoke waits for the
             // delegate to finish, so newbridgetab is already set when it is returned below.
             spMainContainer.Invoke(new MethodInvoker(() =>
             {
                 //creates plug for expert,pki and configurations which are all needed
                 var UaConfiguration = new UAServerCreator("OPC Expert Bridge Server", serverurl.ToString(), directory, UAServerCreator.ServerType.Bridge);
                 CheckForFileExtraction(UaConfiguration);
                 newbridgetab = new UAServerTab.UAServerTab(UaConfiguration);
                 newbridgetab.DropCursor = _DropCursor;
                 newbridgetab.TabPropertyUpdate += UAServerTab_PropertyChanged;
                 //Create a Message Window that we can talk to interprocess
                 VelraVo.VelraVo uawindow = new VelraVo.VelraVo();
                 // Registering the tab with its window is what lets CloseUAServerTab, the lookup
                 // helpers and StopPluginServers find it later.
                 m_UAServers.Add(newbridgetab, uawindow);
                 uawindow.Dock = DockStyle.Fill;
                 spMainContainer.Panel2.Controls.Add(uawindow);
                 uawindow.ListView.SmallImageList = imIcons;
                 // The window's list shows a single "Computer Name" column at index 0.
                 uawindow.SetColumns(new Dictionary<string, int>
                 {
                        { "Computer Name", 0 }
                 });
                 uawindow.AddDataSource(newbridgetab);
                 uawindow.BringToFront();

                 // Managers are initialised before ServerManager is passed to SaveUAServer and its
                 // Server is read below.
                 newbridgetab.InitializeManagers();

                 SaveUAServer(newbridgetab.ServerCreator, newbridgetab.ServerManager);
                 AddServerToAutoBrowseFile(newbridgetab.ServerManager.Server);
                 // Only when a local computer exists and the view's flags include UA browsing is
                 // the new server attached to that computer and shown in the resource list and
                 // tree.
                 if (m_localcomputer != null && (ServerView & EComputer.BrowseType.UA) != 0)
                 {
                     EServer server = newbridgetab.ServerManager.Server;
                     server.Computer = m_localcomputer;
                     server.Parent = m_localcomputer;
                     m_localcomputer.Servers.Add(server);
                     AddResourceNode(server);
                     AddTreeNode(server);
                 }


                 // The new tab is added last and selected, so it becomes the visible tab.
                 this.tabcrtl_ListviewTabs.TabPages.Add(newbridgetab.TabPage);
                 this.tabcrtl_ListviewTabs.SelectTab(newbridgetab.TabPage);
             }));
            return newbridgetab;
        }

        private ServerTab CreateArchiveControl()
        {   
            // The archive server uses port 57890 with its own path; CreateForwardArchiveControl
            // builds the same URL and server name.
            UriBuilder serverurl = new UriBuilder("opc.tcp", Environment.MachineName, 57890, "/opcexpertarchiveserver");

            // get the location where we we will copy the PKI's and configuration - we choose a local application settings for that particular user
            string directory = Program.ExpertLocation;
            string servername = "OPC Expert" + " " + "Archive Server";

            directory = "OPC Expert" + " " + "Archive Server";
            UAServerCreator UaConfiguration = new UAServerCreator(servername,serverurl.ToString(), directory, UAServerCreator.ServerType.Archive);
            // The tab starts the host itself: the host and the plug-in are written where it looks for them.
            CheckForFileExtraction(UaConfiguration);
            UAServerTab.UAServerTab newarchivetab = new UAServerTab.UAServerTab(UaConfiguration);
            newarchivetab.DropCursor = _DropCursor;

            newarchivetab.TabPropertyUpdate += UAServerTab_PropertyChanged;
            //Create a Message Window that we can talk to interprocess
            VelraVo.VelraVo uawindow = new VelraVo.VelraVo();
            // Unlike the bridge control, this tab and its window are created and registered on the
            // calling thread. Only the control-tree changes below go through Invoke.
            m_UAServers.Add(newarchivetab, uawindow);
            
            uawindow.Dock = DockStyle.Fill;
 
            // Invoke blocks until the window is attached, the managers are initialised, the
            // configuration is saved and the tab is selected.
            spMainContainer.Invoke(new MethodInvoker(() =>
            {
                this.spMainContainer.Panel2.Controls.Add(uawindow);
                uawindow.ListView.SmallImageList = imIcons;

                uawindow.AddDataSource(newarchivetab);
               uawindow.BringToFront();

                newarchivetab.InitializeManagers();

                SaveUAServer(newarchivetab.ServerCreator, newarchivetab.ServerManager);
                AddServerToAutoBrowseFile(newarchivetab.ServerManager.Server);
                this.tabcrtl_ListviewTabs.TabPages.Add(newarchivetab.TabPage);
                this.tabcrtl_ListviewTabs.SelectTab(newarchivetab.TabPage);
            }));
            return newarchivetab;
        }

        /// <summary>
        /// Builds an archive-type server on the same URL, hosted in a UAForwardTab, and does not
        /// call CheckForFileExtraction first. Otherwise it follows the same registration steps as
        /// CreateArchiveControl.
        /// </summary>
        private ServerTab CreateForwardArchiveControl()
        {
            UriBuilder serverurl = new UriBuilder("opc.tcp", Environment.MachineName, 57890, "/opcexpertarchiveserver");
            // get the location where we we will copy the PKI's and configuration - we choose a local application settings for that particular user
            string directory = Program.ExpertLocation;
            string servername = "OPC Expert" + " " + "Archive Server";
           
            directory = "OPC Expert" + " " + "Archive Server";
            UAServerCreator UaConfiguration = new UAServerCreator(servername, serverurl.ToString(), directory, UAServerCreator.ServerType.Archive);
            UAForwardTab.UAForwardTab newarchivetab = new UAForwardTab.UAForwardTab(UaConfiguration);
            newarchivetab.DropCursor = _DropCursor;

            newarchivetab.TabPropertyUpdate += UAServerTab_PropertyChanged;
            //Create a Message Window that we can talk to interprocess
            VelraVo.VelraVo uawindow = new VelraVo.VelraVo();
            // The forward tab is registered like any other, so archive-type lookups below can
            // return it as well.
            m_UAServers.Add(newarchivetab, uawindow);

            uawindow.Dock = DockStyle.Fill;


            spMainContainer.Invoke(new MethodInvoker(() =>
            {
                this.spMainContainer.Panel2.Controls.Add(uawindow);
                uawindow.ListView.SmallImageList = imIcons;

                uawindow.AddDataSource(newarchivetab);
                uawindow.BringToFront();

                newarchivetab.InitializeManagers();

                SaveUAServer(newarchivetab.ServerCreator, newarchivetab.ServerManager);
                AddServerToAutoBrowseFile(newarchivetab.ServerManager.Server);
                this.tabcrtl_ListviewTabs.TabPages.Add(newarchivetab.TabPage);
                this.tabcrtl_ListviewTabs.SelectTab(newarchivetab.TabPage);
            }));
            return newarchivetab;
        }

  
        /// <summary>
        /// Event Handler for Bridge tab changes. Upates the changes to the configuration.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UAServerTab_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // An event name that is not a BridgePropertyChangedEvents value makes Enum.Parse
            // throw. A valid name with no case below throws NotImplementedException at default.
            // Depending on the code, the sender is a tab, an item list, a row-count string or drag
            // arguments.
            BridgePropertyChangedEvents changecode = (BridgePropertyChangedEvents)Enum.Parse(typeof(BridgePropertyChangedEvents), e.PropertyName);

            // theUAtab is used only by the name, server and close codes, which need a ServerTab as
            // the sender.
            ServerTab theUAtab = sender as ServerTab;
            switch (changecode)
            {
                case BridgePropertyChangedEvents.NameChange:
                    // Both name and server changes rewrite the tab's stored configuration.
                    SaveUAServer(theUAtab.ServerCreator, theUAtab.ServerManager);

                    break;
                case BridgePropertyChangedEvents.ServerChange:
                    SaveUAServer(theUAtab.ServerCreator, theUAtab.ServerManager);

                    break;
                // Closing removes the tab's configuration and cached server. It then deletes the
                // local computer's server whose URL matches case-insensitively, and finally
                // removes the tab and its window.
                case BridgePropertyChangedEvents.Closed:
                    DeleteUAServerFromConfig(theUAtab.ServerCreator);
                    DeleteServerFromCache(theUAtab.ServerManager.Server);
                    if (m_localcomputer.Servers.Exists((s) => s.Url.ToLower() == theUAtab.ServerCreator.ServerURL.ToString().ToLower()))
                    {
                        var servertoremove = m_localcomputer?.Servers.FirstOrDefault((s) => s.Url.ToLower() == theUAtab.ServerCreator.ServerURL.ToString().ToLower());
                        DeleteResource(servertoremove);
                    }
                    CloseUAServerTab(theUAtab);
                    break;

                case BridgePropertyChangedEvents.MessageRecieved:

                    break;
                case BridgePropertyChangedEvents.Cursor:
                    // Resets the form cursor to the default once the tab signals the end of a
                    // cursor change.
                    this.Cursor = DefaultCursor;
                    break;
                case BridgePropertyChangedEvents.SourceItemSubscription:
                    //exporting CSV to create buildfiles for later import and eventual optimization
                    CreateCSVAndImport(sender);
                    break;
                case BridgePropertyChangedEvents.BothItemSubscription:

                    break;
                case BridgePropertyChangedEvents.BiDirectionalBridgeItems:
                    // The bridge item infos are written to the temporary CSV with the default
                    // bridge columns; unlike the source subscription case, the file is not loaded
                    // afterwards.
                    string csvfilepath = "tempcsvfile.csv";
                    List<ExcelColumns.Column> columns = ExcelColumns.BridgeItemColumnsDefaultSaveConfig;
                    if (sender is List<Expert_Server_Configuration.ItemInformation>)
                    {
                        List<Expert_Server_Configuration.ItemInformation> iteminfolist = sender as List<Expert_Server_Configuration.ItemInformation>;
                        ExportToCSVNew(columns, iteminfolist, ExportType.bridge, csvfilepath);
                    }
                    break;
                case BridgePropertyChangedEvents.SelectedIndexUpdate:
                    // The tab sends its row-count text as the sender.
                    if (sender is string)
                        lbl_RowCount.Text = sender.ToString();


                    break;
                case BridgePropertyChangedEvents.SelectedItemsExport:
                    SaveSelectedTabItems(sender);

                    break;
                case BridgePropertyChangedEvents.DragDropFile:
                    // A file dropped on a tab is passed to the form's own drop handler with a null
                    // sender.
                    if(sender is DragEventArgs)
                        MainForm_DragDrop(null, sender as DragEventArgs);
                    break;
                default:
                    throw (new NotImplementedException(e.PropertyName));
            }


        }

        /// <summary>
        /// Writes the sent items to tempcsvfile.csv, which resolves against the current directory,
        /// and then imports that file with LoadFile. An EItem list gains location and server-type
        /// columns and goes through ExportToCSV; any other sender is treated as an item-info list.
        /// </summary>
        private void CreateCSVAndImport(object sender)
        {
            string csvfilepath = "tempcsvfile.csv";
            List<ExcelColumns.Column> columns = new List<ExcelColumns.Column>();
            columns.Add(ExcelColumns.Column.SourceComputer);
            columns.Add(ExcelColumns.Column.SourceProgID);
            columns.Add(ExcelColumns.Column.SourceItemID);
            columns.Add(ExcelColumns.Column.SourceItemName);
            columns.Add(ExcelColumns.Column.SourceDataType);
            if (sender is List<EItem>)
            {
                columns.Add(ExcelColumns.Column.SourceItemLocation);
                columns.Add(ExcelColumns.Column.SourceServerType);
                List<EItem> itemlist = sender as List<EItem>;
                Excelxml.ExportToCSV(columns, itemlist, csvfilepath);
            }
            else
            {
                List<Expert_Server_Configuration.ItemInformation> iteminfoList = sender as List<Expert_Server_Configuration.ItemInformation>;
                ExportType exporttype = ExportType.both;// "input and destination";
                // When an archive tab is open and at least one item's destination ProgID differs
                // from its source ProgID (ignoring case), only inputs are exported. Two items, one
                // matching and one not, therefore give inputonly.
                if (ArchiveSetupExists() && !iteminfoList.All(x => x.DestinationServerProgID.ToLower() == x.SourceServerProgID.ToLower()))
                    exporttype = ExportType.inputonly;// input only

                ExportToCSVNew(columns, iteminfoList, exporttype, csvfilepath);
            }
            LoadFile(csvfilepath);
        }
        /// <summary>
        /// Asks for a target file and finds the server tab whose page is selected. It writes that
        /// tab's items on a background thread and queues a success message to the list view.
        /// </summary>
        private void SaveSelectedTabItems(object sender)
        {
            try
            {
                List<ExcelColumns.Column> columns = new List<ExcelColumns.Column>
                {
                    ExcelColumns.Column.SourceComputer,
                    ExcelColumns.Column.SourceProgID,
                    ExcelColumns.Column.SourceAppID,
                    ExcelColumns.Column.SourceItemID,
                    ExcelColumns.Column.SourceItemName,
                    ExcelColumns.Column.SourceServerType,
                    ExcelColumns.Column.SourceDataType
                };
                TabPage selectedtab = tabcrtl_ListviewTabs.SelectedTab;
                bool showarchive = true;
                string filepath = "";
                ServerTab thebridge = null;
                SaveFileDialog sf = new SaveFileDialog
                {
                    Filter = "OPC Expert CSV savefile(.csv)|*.csv" + "|OPC Expert Save Files(.OEX)|*." + sOpcExpertSaveExt,
                    AddExtension = true,
                    SupportMultiDottedExtensions = false,
                    FileName = sOpcExpertFileName,
                    InitialDirectory = Directory.GetCurrentDirectory()
                };
                // Cancelling the dialog returns without writing anything.
                if (sf.ShowDialog() == DialogResult.OK)
                {
                    filepath = sf.FileName;
                }
                else
                    return;
                //Bridge Tab
                thebridge = m_UAServers.Keys.ToList().FirstOrDefault(b => b.TabPage == selectedtab);

                // Both branches end with the default bridge save columns, whatever the list above
                // holds.
                columns = ExcelColumns.BridgeItemColumnsDefaultSaveConfig;
                // When the selected page belongs to no registered server tab, nothing is written
                // and no message is sent.
                if (thebridge != null)
                {
                    // showarchive is true when the tab has no archive setup. inputonly export is
                    // chosen only for tabs with an archive setup whose items have differing
                    // ProgIDs.
                    showarchive = !thebridge.ArchiveSetup();
                    if (showarchive)
                        columns = ExcelColumns.BridgeItemColumnsDefaultSaveConfig;

                    if (sender is List<EItem>)
                    {
                        List<EItem> itemlist = sender as List<EItem>;
                        // The export runs on a background thread, so the dialog returns at once
                        // and the process can exit without waiting for it. The success message
                        // below is queued right after the thread starts.
                        Thread t = new Thread(() => { Excelxml.ExportToCSV(columns, itemlist, filepath); });
                        t.IsBackground = true;
                        t.Start();
                    }
                    else
                    {
                        List<Expert_Server_Configuration.ItemInformation> iteminfolist = sender as List<Expert_Server_Configuration.ItemInformation>;
                        ExportType exportType = ExportType.both;// "input and destination";
                        if (!showarchive && !iteminfolist.All(x => x.DestinationServerProgID.ToLower() == x.SourceServerProgID.ToLower()))
                            exportType = ExportType.inputonly;// input only

                        Thread t = new Thread(() => { ExportToCSVNew(columns, iteminfolist, exportType, filepath); });
                        t.IsBackground = true;
                        t.Start();

                    }

                    ResourceInfo res = new ResourceInfo("N/A", "N/A");
                    res.Source = "OPC Expert";
                    res.MessageLevel = ResourceInfo.Level.Information;
                    res.ErrorCode = 0x87000000u;
                    res.DestinationComputerName = null;
                    res.Description = "Saved \"" + Path.GetFileName(filepath) + "\" successfully!";
                    res.Date = DateTime.Now;
                    ResourceQueue message = new ResourceQueue();
                    message.Enqueue(res);
                    SendMessageToListView(message);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the dialog and setup land here; exceptions thrown inside the
                // export threads are raised on those threads instead.
                CheckWindowsException(ex, "Internal error 24032003 - OPC Expert failed saving selected tab items", false);
                LogTrace.WriteError(("Internal error 24032003- OPC Expert failed saving selected tab items. \r\n  Error is: " + Environment.NewLine + ex.ToString()));
            }

        }
        /// <summary>
        /// closes the tab and removes it from the m_UAServers dictionary
        /// </summary>
        /// <param name="thebridge"></param>
        private void CloseUAServerTab(ServerTab thebridge)
        {
            // Off the UI thread the call is re-run through the tab control's Invoke, which waits
            // for it to finish.
            if (tabcrtl_ListviewTabs.InvokeRequired)
            {
                var d = new delvoidServerTab(CloseUAServerTab);
                tabcrtl_ListviewTabs.Invoke(d, new object[] { thebridge });
            }
            else
            {
                // The window is looked up by tab, so an unregistered tab makes the indexer throw
                // KeyNotFoundException before anything is removed.
                VelraVo.VelraVo uawindow = m_UAServers[thebridge];
                spMainContainer.Panel2.Controls.Remove(uawindow);
                this.tabcrtl_ListviewTabs.TabPages.Remove(thebridge.TabPage);
                // Dropping the entry keeps m_UAServers in step with the visible tabs.
                m_UAServers.Remove(thebridge);
            }
        }
        private void StopPluginServers()
        {
            foreach (var item in m_UAServers)
            {
                // Each registered tab is closed; the map itself is not changed here.
                item.Key.Close();
            }

        }

       
        /// <summary>
        /// returns true if it finds any ArchiveServer tabs open
        /// </summary>
        /// <returns></returns>
        private bool ArchiveSetupExists()
        {
            // Archive-type tabs include forward archive tabs, since both are created with the
            // Archive server type.
            return (m_UAServers.Keys.ToList().Exists((serv) => serv.ServerCreator.UAServerType == UAServerCreator.ServerType.Archive));
        }
        /// <summary>
        /// returns the first server tab of the given type if it exists
        /// </summary>
        /// <returns></returns>
        private ServerTab CheckIfServerSetupExists(UAServerCreator.ServerType tabtype)
        {
            // Returns null when no tab has the type. When several tabs share a type, such as an
            // archive tab and a forward archive tab, the one returned follows the dictionary's
            // enumeration order.
            return m_UAServers.Keys.FirstOrDefault((serv) => serv.ServerCreator.UAServerType == tabtype);
        }

        private ServerTab CheckIfBridgeSetupExists(UAServer uaserver)
        {
            // Matches by exact, case-sensitive URL. With no match, FirstOrDefault yields the
            // default pair, whose Key is null.
            return m_UAServers.FirstOrDefault((b) => b.Key.ServerManager.Server?.Url == uaserver.Url).Key;
        }
    }
}
