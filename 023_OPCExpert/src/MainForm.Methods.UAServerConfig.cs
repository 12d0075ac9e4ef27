/*
 * Keeps the saved list of UA server entries in the Expert configuration up to date, rebuilds
 * server setup tabs from those entries, and handles the main item lists and both tree views. When
 * loading, the saved entries are read first. Server folders under the Expert location that no
 * entry claims are then found by scanning for their cache files and added as extra entries.
 * Scanning a folder can also rewrite its archive file paths and delete its client configuration.
 * The rest of the file fills the list views and can subscribe the shown items. It also turns tree
 * key and mouse events into subscribe, call, refresh, delete and find actions.
 */
using CommonInterfaces;
using CommonInterfaces.Modals;
using Debugging;
using Expert_Server_Configuration;
using Microsoft.Win32;
using Opc.Ua;
using Opc.Ua.Client;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Writes one server's settings into the saved configuration list and saves the file at
        /// once, whether an entry was updated or added.
        /// </summary>
        private void SaveUAServer(UAServerCreator uaservercreator, UAServerManager servermanager)
        {
            string saveUrl = "";
            if (servermanager.Server.Url.Contains(Dns.GetHostName().ToLower() + ":57888"))
                saveUrl = servermanager.Server.Url.Replace(Dns.GetHostName().ToLower() + ":57888", "localhost:57888");
            else
                saveUrl = servermanager.Server.Url;

            // The lookup ignores case and skips entries with a null URL, so an entry that differs
            // only in case is updated rather than duplicated.
            var servercache = ExpertConfiguration.Settings.SaveFiles.FirstOrDefault(f=>f.URL?.ToLower() == saveUrl.ToLower());
            if (servercache != null)
            {
                servercache.URL = saveUrl;
                servercache.ServiceName = uaservercreator.ServiceName;
                servercache.ServiceDirectory = uaservercreator.ServiceDirectory;
                servercache.InstalledAsService = uaservercreator.RunAsService;
                servercache.ServerType = uaservercreator.UAServerType.ToString();
                servercache.AutoStart = uaservercreator.AutoStart;
                servercache.DAServerProgID = uaservercreator.ComServerInfo.ProgID;
                SaveConfigurationFile();
            }
            else
            {
                // No saved entry has this URL, so a new entry is appended to the settings list.
                var filename = new FileName();
                filename.URL = saveUrl;
                filename.ServiceName = uaservercreator.ServiceName;
                filename.ServiceDirectory = uaservercreator.ServiceDirectory;   
                filename.InstalledAsService = uaservercreator.RunAsService;
                filename.AutoStart = servermanager.AutoStart;
                filename.DAServerProgID = uaservercreator.ComServerInfo.ProgID;
                filename.ServerType = uaservercreator.UAServerType.ToString();
                ExpertConfiguration.Settings.SaveFiles.Add(filename);
                SaveConfigurationFile();
            }
        }



        /// <summary>
        /// Removes the entry for a server from the saved configuration, or only turns off its auto
        /// start when it is a data pool server. The file is saved in every case, even when no entry
        /// matches.
        /// </summary>
        private void DeleteUAServerFromConfig(UAServerCreator serverCreator)
        {
            // The loop counts every entry it visits and stops at the first match, so index holds
            // the matching entry's position when bDelete is set.
            int index = -1;
            bool bDelete = false;
            foreach (var f in ExpertConfiguration.Settings.SaveFiles)
            {
                index++;
                // This comparison is exact and case-sensitive, unlike the lookup in SaveUAServer.
                // The URL is saved as SaveUAServer saves it (this machine's data pool port under "localhost").
                if (f.URL == serverCreator.ServerURL.ToString().Replace(Dns.GetHostName().ToLower() + ":57888", "localhost:57888"))
                {
                    // Data pool entries stay in the list, so the server is still known on the next
                    // load but is not started.
                    if (serverCreator.UAServerType == UAServerCreator.ServerType.DataPool)
                    {
                        //Disable autostart instead of deleting a datapool server;
                        f.AutoStart = false;
                        break;
                    }
                    else
                    {
                        bDelete = true;
                        break;
                    }
                }
            }
            // The removal happens after the foreach ends, because changing a List<T> while it is
            // being enumerated throws InvalidOperationException.
            if (bDelete)
                ExpertConfiguration.Settings.SaveFiles.RemoveAt(index);
            SaveConfigurationFile();
        }

        /// <summary>
        /// Builds the list of servers to restore at startup: first the saved entries with both a
        /// URL and a service name, then any orphaned server folders found on disk. If anything
        /// throws, the error is logged and whatever was collected so far is returned.
        /// </summary>
        private List<FileName> LoadUAServers()
        {
            List<FileName> uaservers = new List<FileName>();
            try
            {
                foreach (var f in ExpertConfiguration.Settings.SaveFiles)
                {
                    if (!String.IsNullOrEmpty(f.URL))
                    {
                        if (!String.IsNullOrEmpty(f.ServiceName))
                        {
                            // An archive entry whose folder is not "ExpertLocation\ServiceName"
                            // but still exists is treated as a possible move of the Expert. The
                            // user chooses whether to point the entry at the new location or keep
                            // the old path.
                            LogTrace.WriteInfo("Attempting to load a bridge server with following information:");
                            LogTrace.WriteInfo(string.Format("Service name: {0},  URL: {1}", f.ServiceName, f.URL));
                            //Based on a user question -  changing the location of the OPC Expert shouldnt start up the archive server but prompt the user instead
                            if (f.ServerType == UAServerCreator.ServerType.Archive.ToString() && !f.ServiceDirectory.Equals(Path.Combine(Program.ExpertLocation, f.ServiceName)) && Directory.Exists(f.ServiceDirectory))
                            {
                                string message = string.Format("OPC Expert detected an archive has been setup with this version.  Did you move this OPC Expert to a new location?" + Environment.NewLine +
                                                                "Select \"Yes\" to update the archive path to this Experts location.  " + Environment.NewLine +
                                                                "Otherwise select \"No\" to keep the original archive path.");
                                if (CustomMessageBox.CustomShowDialog(message, "OPC Expert", MessageBoxButtons.YesNo, MessageBoxIcon.Question, null, null, 340) == DialogResult.Yes)
                                {
                                    // The returned type is ignored here. The call is made for its
                                    // side effect: rewriting the archive file paths in the old
                                    // folder's cache file and deleting the client configuration
                                    // there.
                                    GetOrphanServerType(f.ServiceDirectory);
                                    f.ServiceDirectory = Path.Combine(assemblydirectory, f.ServiceName);
                                    SaveConfigurationFile();
                                }
                            }
                            // The entry is added whether or not the user accepted the path change.
                            uaservers.Add(f);
                        }
                    }
                }

                // Orphans are checked against the saved entries just collected, so a folder that
                // an entry already claims is not added twice.
                foreach (FileName orphanedserver in GetOrphanedUAServers(uaservers))
                {
                    uaservers.Add(orphanedserver);
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteImportantInfo("21100502 - Exception loading ua servers. Error: " + ex.Message);
            }
            return uaservers;
        }


        /// <summary>
        /// Finds server folders directly under the Expert location that hold a "Server Cache -
        /// VirtualItems.xml" file but have no saved entry. For each one it builds an entry with
        /// auto start off, and it returns only bridge and archive servers.
        /// </summary>
        private List<FileName> GetOrphanedUAServers(List<FileName> existingservers)
        {
            List<FileName> orphanedServers = new List<FileName>();
            // Only the top level of subfolders is searched, not deeper ones.
            var servercachedirectories = Directory.GetDirectories(Program.ExpertLocation);

            foreach (var directory in servercachedirectories)
            {
                foreach (var file in Directory.GetFiles(directory, "*.xml"))
                {
                    //Found an orphaned directory that is being used in the list of existing servers
                    if (file.EndsWith("Server Cache - VirtualItems.xml"))
                    {
                        // This check compares the raw folder path exactly as a string. The check
                        // further down uses the full path, so both forms of a saved directory are
                        // caught.
                        if (existingservers.Exists(s => s.ServiceDirectory == directory))
                        {
                            continue;
                        }

                        FileName omfserver = new FileName();
                        omfserver.AutoStart = false;
                        // The service name is the folder's own name, for example "Bridge1" for
                        // "…\Bridge1\Server Cache - VirtualItems.xml".
                        omfserver.ServiceName = Path.GetFileName(Path.GetDirectoryName(file));
                        omfserver.ServiceDirectory = Path.GetFullPath(Path.GetDirectoryName(file));

                        var orphanedpath = Path.GetDirectoryName(file);
                        // Finding the type can rewrite the folder's cache file and delete its
                        // client configuration, so just scanning for orphans changes files on
                        // disk.
                        var serverType = GetOrphanServerType(omfserver.ServiceDirectory);
                        omfserver.ServerType = serverType.ToString();
                        // Bridge and archive orphans get a fixed URL on this machine: port 57889
                        // for bridge and 57890 for archive. The other known types are logged and
                        // skipped, and any unknown value is skipped without a log entry.
                        switch (serverType)
                        {
                            case UAServerCreator.ServerType.Bridge:
                                omfserver.URL = new UriBuilder("opc.tcp", Environment.MachineName, 57889, "/opcexpertbridgeserver").ToString();
                                break;
                            case UAServerCreator.ServerType.Archive:
                                omfserver.URL = new UriBuilder("opc.tcp", Environment.MachineName, 57890, "/opcexpertarchiveserver").ToString();
                                break;
                            case UAServerCreator.ServerType.DataPool:
                            case UAServerCreator.ServerType.Redundancy:
                            case UAServerCreator.ServerType.PerfMon:
                            case UAServerCreator.ServerType.Custom:
                                LogTrace.WriteError(String.Format("Found an orphaned server of type:{0}.  This type is unsupported and will be skipped.", serverType.ToString()));
                                continue;
                            default:
                                continue;
                        }

                        if (!existingservers.Exists(s => s.ServiceDirectory == omfserver.ServiceDirectory))
                            orphanedServers.Add(omfserver);
                    }

                }
                
            }
            



           
            return orphanedServers;
        }

        /// <summary>
        /// Moves a CSV archive's file path into the given folder when its current path does not
        /// start with that folder. For example, with folder "C:\Expert\Arc1", a path under
        /// "D:\Old\Arc1" is reset to "C:\Expert\Arc1" plus the archive's original name. It returns
        /// true only when the path was changed. StartsWith here is a case-sensitive comparison.
        /// </summary>
        private bool UpdateFileLocations(string servercachedirectory, CSVSArchiveServer server)
        {
            if (!server.Url.StartsWith(servercachedirectory))
            {
                server.UpdateFilePath(Path.Combine(servercachedirectory, server.GetOriginalName));
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the folder's "Server Cache.xml" files to decide the server type. It starts from
        /// Bridge and switches to Archive as soon as any CSV or SQL archive server appears. While
        /// reading, it moves CSV archive paths into this folder and saves the cache again.
        /// </summary>
        private UAServerCreator.ServerType GetOrphanServerType(string servercachedirectory)
        {
            UAServerCreator.ServerType orphanServerType = UAServerCreator.ServerType.Bridge;
            bool updateDatabaseFilePaths = false;

            // Only names ending in "Server Cache.xml" are read, so "Server Cache -
            // VirtualItems.xml" is not deserialized here.
            foreach (var file in Directory.GetFiles(servercachedirectory, "*.xml"))
            {
                
                //Update the file paths to the new directory.
                if (file.EndsWith("Server Cache.xml"))
                {
                    var computers = Cache.CacheFileManager.DeSerializeCacheResources(file);
                    foreach (var comp in computers)
                    {
                        foreach (var s in comp.Servers)
                        {
                            if (s is CSVSArchiveServer)
                            {
                                orphanServerType = UAServerCreator.ServerType.Archive;
                                // Each archive whose path changes causes the whole cache file to
                                // be deleted and written again from every computer in it. A file
                                // with several moved archives is therefore rewritten once per
                                // move.
                                if (UpdateFileLocations(servercachedirectory, s as CSVSArchiveServer))
                                {
                                    updateDatabaseFilePaths = true;
                                    File.Delete(file);
                                    Cache.CacheFileManager.SerializeCacheResources(file, computers.Cast<Resource>().ToList(), true);
                                }
                            }
                            else if (s is SQLArchiveServer)
                                orphanServerType = UAServerCreator.ServerType.Archive;
                        }
                    }
                }
            }

            //Delete the client config since we cant guarantee allowing the Expert use the same port
            if (updateDatabaseFilePaths)
            {
                // Only runs when at least one archive path was moved. It removes the first xml
                // file whose name ends with "ClientConfiguration.xml", if there is one.
                var clientconfig = Directory.GetFiles(servercachedirectory, "*.xml").FirstOrDefault(f => f.EndsWith("ClientConfiguration.xml"));
                if (clientconfig != null)
                    File.Delete(clientconfig);
            }

            return orphanServerType;
        }

        /// <summary>
        /// Rebuilds the setup tab for one saved server entry and registers it in the main window.
        /// It adds it to the tab control, saves it back to the configuration, and shows a tooltip.
        /// It does nothing when the program runs as a service.
        /// </summary>
        private void CreateBridgeServerSetup(FileName serverinfo)
        {
            if (RunningasService)
                return;

            // The UAServer is built only from the saved service name and URL, which are used as
            // the application name and discovery URL.
            var computer = new EComputer(null, Environment.MachineName);
            UAServer server;
            ApplicationDescription application = new ApplicationDescription();
            application.ApplicationName = serverinfo.ServiceName; ;
            application.DiscoveryUrls.Add(serverinfo.URL);
            server = new UAServer(computer, application);

            // A missing folder is only logged, so no tab is created and no tooltip is shown.
            if (!System.IO.Directory.Exists(serverinfo.ServiceDirectory))
            {
                LogTrace.WriteWarning("The directory for the bridge server cannot be found!");
            }
            else
            {
                // When a tab for this server already exists, no new one is built, but the tooltip
                // below still points at the existing tab.
                var bridgeserver = CheckIfBridgeSetupExists(server);
                if (bridgeserver == null)
                {
                    UAServerManager uaservermanager = null;
                    ServerTab uaservertab = null;
                    try
                    {
                        uaservermanager = new UAServerManager(server, null, serverinfo.ServiceDirectory);
                        uaservermanager.ServiceDirectory = serverinfo.ServiceDirectory;
                        uaservermanager.RunningAsService = serverinfo.InstalledAsService;
                        // Enum.Parse throws for a type name that is not a member of ServerType.
                        // The catch below then reports the error and leaves without creating a
                        // tab.
                        uaservermanager.UAServerType = (UAServerCreator.ServerType)Enum.Parse(typeof(UAServerCreator.ServerType), serverinfo.ServerType);
                        // The saved type names the plug-in the server was set up with (the bridge plug-in for bridge and archive servers).
                        uaservermanager.ServerCreator.Plugindllname = UAServerCreator.GetPluginDll(uaservermanager.UAServerType);
                        CheckForFileExtraction(uaservermanager.ServerCreator);
                        uaservermanager.ServerCreator.AutoStart = serverinfo.AutoStart;
                        // A store-and-forward file in the service folder selects the forward tab;
                        // otherwise the normal UA server tab is used.
                        if (File.Exists(Path.Combine(serverinfo.ServiceDirectory, StoreAndForward.Filename)))
                            uaservertab = new UAForwardTab.UAForwardTab(uaservermanager);
                        else
                            uaservertab = new UAServerTab.UAServerTab(uaservermanager);
                    }
                    catch (Exception ex)
                    {
                        // Errors go both to the trace log and, as an error row, to the message
                        // list, and the method then stops.
                        LogTrace.WriteError("An error occurred opening the bridge setup:" + ex.ToString());
                        ResourceInfo resourceerror = new ResourceInfo();
                        resourceerror.Source = "OPC Expert";
                        resourceerror.MessageLevel = ResourceInfo.Level.Error;
                        resourceerror.Description = "An error occurred opening the bridge setup: " + ex.Message;
                        SendMessageToListView(resourceerror);
                        return;
                    }
                   
                    uaservertab.TabPropertyUpdate += UAServerTab_PropertyChanged;
                    if (uaservertab is UAServerTab.UAServerTab)
                        (uaservertab as UAServerTab.UAServerTab).DropCursor = _DropCursor;
                    else if (uaservertab is UAForwardTab.UAForwardTab)
                        (uaservertab as UAForwardTab.UAForwardTab).DropCursor = _DropCursor;

                    VelraVo.VelraVo newlookingwindow = new VelraVo.VelraVo();
                    // The new window is stored against its tab so the two can be found from each
                    // other later.
                    m_UAServers.Add(uaservertab, newlookingwindow);
                    bridgeserver = uaservertab;

                    newlookingwindow.Dock = DockStyle.Fill;
                    spMainContainer.Panel2.Controls.Add(newlookingwindow);

                    newlookingwindow.ListView.SmallImageList = imIcons;
                    newlookingwindow.AddDataSource(uaservertab);

                    //must do this after registering the message view control.
                    bridgeserver.InitializeManagers();


                    // Saving here also writes the entry for servers that came from the orphan
                    // scan, so they become saved entries.
                    SaveUAServer(uaservertab.ServerCreator, uaservertab.ServerManager);
                    tabcrtl_ListviewTabs.TabPages.Add(uaservertab.TabPage);
                    tabcrtl_ListviewTabs.SelectTab(uaservertab.TabPage);
                }
                // The tooltip is shown for 2000 ms at the tab's header position.
                SetToolTip("New Bridges have been added", GetTabXLocation(bridgeserver.TabPage.Name), GetTabYLocation(), 2000);
            }
        }


        #region Utility Methods
        /// <summary>
        /// Shows the items in the matching list view and, when bSubscribe is set, subscribes them
        /// all through the first item's server. The list must not be empty and the items are
        /// expected to share that server. On success the rate the server settled on becomes the
        /// global option; otherwise it is handed back through iRate.
        /// </summary>
        private void SubscribeItemsAndAddToListView(List<EItem> items, ref int iRate, bool bSubscribe)
        {
            int iSubscribeRate = iRate;
            List<EItem> NonArchivedItems = new List<EItem>();
            ListView listview = null;
            // Plain items are always shown. Virtual items are shown only when their destination is
            // not a trend item.
            NonArchivedItems.AddRange(items.Where(i => !(i is EVirtualItem)));
            foreach (var item in items.Where(i => i is EVirtualItem))
            {
                if ((item as EVirtualItem).Archiving)
                {
                    // The target list view is set for each virtual item, so the last one decides
                    // the list for the whole batch. With no virtual items, the real-time list is
                    // used.
                    listview = CreateArchiveListview((item as EVirtualItem).DestinationItem.Server);
                }
                else
                {
                    listview = CreateCalculationListview(item.Server);
                }
                if (!((item as EVirtualItem).DestinationItem is TrendItem))
                {
                    NonArchivedItems.Add(item);
                }
            }

            if (listview == null)
                listview = lvRealTimeItems;

            if (NonArchivedItems.Count() > 0)
            {
                AddListViewItems(listview, NonArchivedItems.ToList());
                EnsureListViewVisible(listview);
            }

            //Subscribe items
            if (bSubscribe)
            {
                try
                {
                    // SubscribeToItems may change the rate it is given. A true result stores that
                    // rate as the default, and a false result writes it back to the caller
                    // instead.
                    if (items[0].Server.SubscribeToItems(items, ref iSubscribeRate))
                    {
                        ExpertConfiguration.Options.SubscriptionRate = iSubscribeRate;
                    }
                    else
                    {
                        iRate = iSubscribeRate;
                    }

                }
                catch (Exception e)
                {
                    ResourceInfo resourceinfo = new ResourceInfo(items[0].Server.UserFriendlyName, items[0].Server.Computer == null ? "N/A" : items[0].Server.Computer.UserFriendlyName);
                    resourceinfo.Source = "OPC Expert";
                    resourceinfo.MessageLevel = ResourceInfo.Level.Information;
                    // The HRESULT of the exception is kept as the error code. The message names
                    // the item when there is one item, and gives the count when there are more.
                    resourceinfo.ErrorCode = (uint)Marshal.GetHRForException(e);
                    if (items.Count == 1)
                        resourceinfo.Description = "The item \"" + items[0].GetItemIdentifier() + "\" failed to subscribe because: " + e.Message;
                    else
                        resourceinfo.Description = items.Count().ToString() + " items failed to subscribe because: " + e.Message;
                    resourceinfo.Date = DateTime.Now;

                    ResourceQueue queueResources = new ResourceQueue();
                    queueResources.Enqueue(resourceinfo);
                    SendMessageToListView(queueResources);
                }

                // Messages the server collected during subscription are forwarded even when no
                // exception was thrown.
                if (items.Count() != 0 && items[0].Server.ResourceInfo.Count > 0)
                    SendMessageToListView(items[0].Server.ResourceInfo);
            }

            // The alarms and events tab is added only the first time an AE source appears, so it
            // is never added twice.
            if (items.Any(i => i is AESource) && !tabcrtl_ListviewTabs.TabPages.Contains(tab_ListViewAEItems))
                AddAETAB();
            UpdateRowCount();
        }


        /// <summary>
        /// Adds the items to the list view.
        /// </summary>
        /// <param name="items">The items.</param>
        private void AddItemsToListView(List<EItem> items)
        {
            // Uses the same list view choice as SubscribeItemsAndAddToListView but never
            // subscribes, so it only shows the items and updates the row count.
            List<EItem> NonArchivedItems = new List<EItem>();
            ListView listview = null;
            NonArchivedItems.AddRange(items.Where(i => !(i is EVirtualItem)));
            foreach (var item in items.Where(i => i is EVirtualItem))
            {
                if ((item as EVirtualItem).Archiving)
                {
                    listview = CreateArchiveListview((item as EVirtualItem).DestinationItem.Server);
                }
                else
                {
                    listview = CreateCalculationListview(item.Server);
                }
                if (!((item as EVirtualItem).DestinationItem is TrendItem))
                {
                    NonArchivedItems.Add(item);
                }
            }

            if (listview == null)
                listview = lvRealTimeItems;

            if (NonArchivedItems.Count() > 0)
            {
                AddListViewItems(listview, NonArchivedItems.ToList());
                EnsureListViewVisible(listview);
            }

            if (items.Any(i => i is AESource) && !tabcrtl_ListviewTabs.TabPages.Contains(tab_ListViewAEItems))
                AddAETAB();
            UpdateRowCount();
        }

        private void AddAETAB()
        {
            // Called from worker threads as well. Invoke runs this same method again on the UI
            // thread, which then takes the else branch.
            if (tabcrtl_ListviewTabs.InvokeRequired)
            {
                delvoidvoid del = new delvoidvoid(AddAETAB);
                tabcrtl_ListviewTabs.Invoke(del);
            }
            else
            {
                tabcrtl_ListviewTabs.TabPages.Add(tab_ListViewAEItems);
                tabcrtl_ListviewTabs.SelectTab(tab_ListViewAEItems);
            }
        }
        #endregion

        #region Tree View Events
        /// <summary>
        /// F5 refreshes the selected node. Delete removes the selected resource in a way that
        /// depends on its type, and the order of the checks below decides which branch wins.
        /// </summary>
        private void tvTreeList_KeyUp(object sender, KeyEventArgs e)
        {
            TreeView tree = sender as TreeView;
            if (tree.SelectedNode == null)
                return;
            Resource resource = tree.SelectedNode.Tag as Resource;
            if (e.KeyCode == Keys.F5)
            {
                RefreshNode(tree.SelectedNode);
            }
            else if (e.KeyCode == Keys.Delete)
            {
                // Only remote computers can be removed. Pressing Delete on the local computer node
                // does nothing.
                if (resource is EComputer && !((resource as EComputer).IsLocal))
                {
                    TSB_RemoveComputer_Click(sender, null);
                }
                else if (resource is RedundantServer)
                {
                    // Confirmation is asked only for a connected redundant server; a disconnected
                    // one is deleted without asking.
                    if ((resource as RedundantServer).Connected)
                    {
                        if ((CustomMessageBox.CustomShowDialog("Are you sure you want to delete the selected Redundant Server?", "OPC Expert", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, null, null, 340) != DialogResult.Yes))
                            return;
                    }
                    // The resource's own delete runs on a new thread while the tree entry and
                    // cache entry are removed at once on the UI thread.
                    new Thread(resource.Delete).Start();
                    DeleteResource(resource);

                    DeleteServerFromCache((resource as EServer));
                }
                else if (resource is EItem)
                {
                    TSMI_Remove_Click(null, null);
                }
                else if (resource is EServer && (resource as EServer).Computer.IsLocal)
                {
                    // On this computer, a server that is not an OPCServer is removed from the
                    // registry. A server found in the data pool cache is removed from the cache. A
                    // UAServer is removed from the registry, with errors only logged. Any other
                    // server asks before it is uninstalled.
                    if (!(resource is OPCServer))
                    {
                        TSMI_RemoveServerFromRegistry_Click((resource as EServer), null);
                    }
                    else if (DataPool.CheckForCacheItem(resource))
                    {
                        TSMI_RemoveServerFromCache_Click((resource as EServer), null);
                    }
                    else if (resource is UAServer)
                    {
                        try
                        {
                            TSMI_RemoveServerFromRegistry_Click((resource as EServer), null);
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("Could not delete server " + resource.UserFriendlyName + Environment.NewLine + "Exception: " + ex?.ToString());
                        }
                    }
                    else if (CustomMessageBox.CustomShowDialog("Do you want OPC Expert to uninstall \"" + resource.UserFriendlyName + "\" from this computer?" +
                                     "\n\nRestore this server by selecting (View -> Hidden servers) from the main menu", "Delete " + resource.UserFriendlyName + "?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        TSMI_RemoveServerFromRegistry_Click((resource as EServer), null);
                    }
                }
                else if (resource is EServer && !(resource as EServer).Computer.IsLocal)
                {
                    // On a remote computer, the same choice is made without any prompt, and
                    // everything except cached servers is removed from the registry.
                    if (!(resource is OPCServer))
                    {
                        TSMI_RemoveServerFromRegistry_Click((resource as EServer), null);
                    }
                    else if (DataPool.CheckForCacheItem(resource))
                        TSMI_RemoveServerFromCache_Click((resource as EServer), null);
                    else
                        TSMI_RemoveServerFromRegistry_Click((resource as EServer), null);
                }
            }
        }

        /// <summary>
        /// Right and Return act on enabled nodes: they call method nodes, subscribe inactive items,
        /// run menu nodes, or expand and refresh containers. F3 repeats the last search and Ctrl+F
        /// opens a new find window.
        /// </summary>
        private void tvTreeList_KeyDown(object sender, KeyEventArgs e)
        {
            TreeView tree = sender as TreeView;
            if (tree.SelectedNode == null)
                return;

            Resource resource = tree.SelectedNode.Tag as Resource;

            if ((e.KeyCode == Keys.Right || e.KeyCode == Keys.Return) && tree.SelectedNode.ForeColor != SystemColors.GrayText)
            {
                // For a UA method node, Right only moves down the tree, while Return calls the
                // method.
                if ((resource as UAItem)?.Item.NodeClass == NodeClass.Method)
                {
                    if (e.KeyCode == Keys.Right)
                    {
                        TreeView node = sender as TreeView;
                        if (node.SelectedNode.NextVisibleNode != null)
                            tree.SelectedNode = tree.SelectedNode.NextVisibleNode;
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        return;
                    }
                    else
                        TSB_Call_Click(null, null);
                }
                else if (resource is EItem eitem)
                {
                    // Only inactive items are subscribed. Active ones just move the selection
                    // down.
                    if (!eitem.Active)
                    {
                        if (resource is OPCItem item)
                        {
                            try
                            {
                                (item.Server as OPCServer).Validate(resource as OPCItem);
                            }
                            catch (Exception ex)
                            {
                                LogTrace.WriteError(ex);
                            }
                        }
                        // With spam avoidance on, items are grouped per server and the timer is
                        // restarted. It therefore elapses only after the timeout has passed since
                        // the last key press, so a run of presses becomes one batch.
                        if ( AvoidSpamSubscriptions )
                        {
                            // managing the timer
                            if ( m_last_subscribe_spam == null )
                            {
                                // The timer is created once and reused for every later key press.
                                m_last_subscribe_spam = new System.Timers.Timer( AvoidSpamSubscriptionsTimeout );
                                m_last_subscribe_spam.Elapsed += new System.Timers.ElapsedEventHandler( LastSubscribeTimer );
                            }

                            m_last_subscribe_spam?.Stop( );
                            m_last_subscribe_spam?.Start( );

                            // adding the item to the list
                            lock ( m_subscribe_spam_lock )
                            {
                                // The lock is needed because a System.Timers.Timer raises Elapsed
                                // on a thread pool thread while key presses add items on the UI
                                // thread.
                                if ( !m_subscribe_spam.ContainsKey( eitem.Server ) )
                                {
                                    m_subscribe_spam[ eitem.Server ] = new List<EItem>( );
                                }
                                
                                m_subscribe_spam[ eitem.Server ].Add(eitem);
                                
                                
                            }
                        }
                        else
                        {
                            // The subscription runs on a background worker so the UI does not wait
                            // on the server. The argument list is the method to run, the items,
                            // and the rate.
                            var s = new System.ComponentModel.BackgroundWorker();
                            s.DoWork += BackgroundThread_Work;
                            s.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                            var o = new List<object>();
                            o.Add(new MethodToPerform(Method.SubscribeItems));
                            o.Add(new List<EItem>() { resource as EItem });
                            o.Add(ExpertConfiguration.Options.SubscriptionRate);
                            s.RunWorkerAsync(o);
                        }
                    }
                    // Moving to the next visible node lets a held or repeated key walk down the
                    // tree. Handled and SuppressKeyPress stop the TreeView from also expanding or
                    // collapsing the node.
                    TreeView node = sender as TreeView;
                    if (node.SelectedNode.NextVisibleNode != null)
                        tree.SelectedNode = tree.SelectedNode.NextVisibleNode;
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }
                else if (e.KeyCode == Keys.Return && CheckForRightClickTreeNode(tree.SelectedNode.Tag))
                {
                    // Return on a menu node has already run its function through reflection, so
                    // nothing else is done.
                    return;
                }
                else
                {
                    if (tree.SelectedNode.ForeColor == SystemColors.GrayText)
                    {
                        return;
                    }

                    // An expanded node moves the selection down. A node without children that is
                    // not an item or menu node is refreshed to load them. A collapsed node with
                    // children is expanded.
                    if (tree.SelectedNode.IsExpanded)
                        tree.SelectedNode = tree.SelectedNode.NextVisibleNode;
                    else if (tree.SelectedNode.FirstNode == null)
                    {
                        if (!(resource is EItem) && !(tree.SelectedNode.Tag is RightClickTreeNode))
                            RefreshNode(tree.SelectedNode);
                        else if (tree.SelectedNode.Tag is RightClickTreeNode)
                        {
                            // A menu node with no next sibling hands the selection to its parent's
                            // next sibling.
                            if (tree.SelectedNode.NextNode != null)
                                tree.SelectedNode = tree.SelectedNode.NextNode;
                            else
                                tree.SelectedNode = tree.SelectedNode.Parent.NextNode;
                        }
                    }
                    else
                        tree.SelectedNode.Expand();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }

            }
            else if (e.KeyCode == Keys.F3)
            {
                // With no find window open, the search value passed is null.
                SearchForAnItem(m_FindModal?.sSearchValue);
            }
            else if (e.KeyCode == Keys.F && e.Control == true)
            {
                // Only one find window is kept. An older one is closed before the new one starts
                // from the selected node.
                if (m_FindModal != null)
                    m_FindModal.Close();
                m_FindModal = new FindModal();
                m_FindModal.PropertyChanged += ResourceFormUpdate;
                try
                {
                    m_FindModal._SearchNode = tree.SelectedNode;
                }
                catch (Exception) { }//Cant' think of when this would ever throw an exception

                var x = lvRealTimeItems.Bounds.X;
                var y = lvRealTimeItems.Bounds.Y;
                Point p = new Point(x, y);
                m_FindModal.Show();
                // Location is set after Show, placing the window at the real-time list's position
                // in screen coordinates.
                m_FindModal.Location = lvRealTimeItems.PointToScreen(p);
            }
        }

        /// <summary>
        /// Grayed-out nodes can never become the selection, whether by keys or by mouse.
        /// </summary>
        private void tvTreeList_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.ForeColor == SystemColors.GrayText)
            {
                e.Cancel = true;
            }
        }

        private void tvTreeList_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node != null)
            {
                // The toolbar and context menu are updated only when one of the two trees has
                // focus. A selection change made in code while neither has focus is ignored.
                if (tvLeftTree.Focused)
                    LastFocused = eFocused.LeftTree;
                else if (tvRightTree.Focused)
                    LastFocused = eFocused.RightTree;
                else return;

                List<Resource> loResources = new List<Resource>();
                loResources.Add(e.Node.Tag as Resource);
                UpdateToolStripAndRightClick(loResources);
            }
        }

        private void tvTreeList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Right and middle clicks are ignored, and so are double clicks that arrive while a
            // node is being expanded.
            if (e.Button != MouseButtons.Left || bExpanding)
                return;
            TreeView tree = sender as TreeView;
            // A tree with no selected node has nothing to act on.
            if (tree.SelectedNode == null)
                return;
            int iRate = ExpertConfiguration.Options.SubscriptionRate;
            // Double-clicking an item subscribes it, a method node calls it, and any other node
            // is refreshed.
            if (tree.SelectedNode.Tag is UAItem && (tree.SelectedNode.Tag as UAItem).Item.NodeClass == NodeClass.Method)
            {
                TSB_Call_Click(null, null);
            }
            else if (tree.SelectedNode.Tag is EItem && !(tree.SelectedNode.Tag is SQLItem))
            {
                // SQL items are not subscribed this way; a double click on one refreshes the node
                // instead.
                var s = new System.ComponentModel.BackgroundWorker();
                s.DoWork += BackgroundThread_Work;
                s.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                var o = new List<object>();
                o.Add(new MethodToPerform(Method.SubscribeItems));
                o.Add(new List<EItem>() { tree.SelectedNode.Tag as EItem });
                o.Add(ExpertConfiguration.Options.SubscriptionRate);
                s.RunWorkerAsync(o);
            }
            else
                RefreshNode(tree.SelectedNode);
            // Records which tree was used last, so later toolbar actions work on that tree.
            LastFocused = tree == tvLeftTree ? eFocused.LeftTree : eFocused.RightTree;
        }

        /// <summary>
        /// A menu node runs the method whose name it holds, passing two null arguments, and the
        /// method returns true. Type.GetMethod(string) finds only public methods, so the name must
        /// match a public method of this form.
        /// </summary>
        private bool CheckForRightClickTreeNode(object oObj)
        {
            if (oObj is RightClickTreeNode)
            {
                RightClickTreeNode rightclicknode = oObj as RightClickTreeNode;
                System.Type thisType = this.GetType();
                MethodInfo theMethod = thisType.GetMethod(rightclicknode.FunctionName);
                theMethod.Invoke(this, new object[] { null, null });
                return true;
            }
            else return false;
        }

        /// <summary>
        /// A click selects the clicked node, so a right click also moves the selection. Context
        /// menu actions then apply to that node. Clicks on grayed-out nodes change nothing.
        /// </summary>
        private void tvTreeList_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeView tree = sender as TreeView;
            if (e.Node.ForeColor == SystemColors.GrayText)
                return;
            tree.SelectedNode = e.Node;
        }
        #endregion

    }

}
