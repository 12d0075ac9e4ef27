/*
 * Configures where item data goes and the services behind it, all within the main window. For a
 * list of source items it builds an MQTT, Azure or REST API publisher and keeps it in
 * AutoAddDatabase. With new archiving on, each item is wrapped as a destination item and routed
 * through the archive virtual server tab; otherwise the items are bridged straight to the
 * publisher. Other helpers add an MQTT subscriber, install the default REST API UA server and pick
 * an endpoint from the shared RestApiEndpoints list, gather selected items for trending, and
 * extract WebView2 libraries. Others resolve a UA server manager for a resource and edit that
 * server's access control through a dialog.
 */
using CommonInterfaces;
using static CommonInterfaces.Interfaces;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;
using ServerType = CommonInterfaces.Utilities.ServerType;
using Debugging;
using ExpertModals;
using Expert_Server_Configuration;
using Ionic.Zip;
using Licensing;
using Opc.Ua;
using OPCExpert.Modals;
using Resources;
using static Resources.DataTransferEngine;
using Resources.Extensions;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        #region Private Unmanaged Methods
        /// <summary>
        /// Builds an MQTT publisher from the ProgID and NewOptions of server_info and leaves it in
        /// AutoAddDatabase. With new archiving on, each source item becomes an MqttItem on a second
        /// publisher, is paired with its source as a virtual item, and lands on the archive server
        /// tab with buffering enabled. With new archiving off, the items are bridged directly to
        /// the first publisher.
        /// </summary>
        private void SetUpNewMqttPublisherWithNewOptions(EComputer sParentComp, List<EItem> items, ServerInfo server_info)
        {
            var publisher = new MqttServerPublisher(sParentComp, server_info.ProgID, server_info.NewOptions);
            // Assigned before the branch, so both archiving modes leave this publisher as
            // AutoAddDatabase.
            AutoAddDatabase = publisher;

            if (ExpertConfiguration.Options.UseNewArchiving)
            {
                // A second publisher with the same parent, ProgID and options owns the destination
                // items made for the archive server, so the publisher kept in AutoAddDatabase gets
                // none of them.
                var newPublisher = new MqttServerPublisher(publisher.Parent, publisher.ProgID, server_info.NewOptions);
                var autoSetupMatlab = false;
                List<EVirtualItem> newItemsForArchiveServer = new List<EVirtualItem>();

                foreach (EItem itemToAdd in items)
                {
                    // The identifier joins the computer browse path, server ProgID and item
                    // identifier with dots. For example, "Site/PC1", "Srv.1" and "Tank.Level" give
                    // "Site/PC1.Srv.1.Tank.Level".
                    string checkForDummy = $"{itemToAdd.Server.Computer.BrowsePath}.{itemToAdd.Server.ProgID}.{itemToAdd.GetItemIdentifier()}";
                    // The destination copies the source's data type and status-code flag and keeps
                    // a reference to the source item. Its alias falls back to UserFriendlyName
                    // when the source has no alias.
                    MqttItem newItem = new MqttItem(newPublisher, checkForDummy, new ItemProperties() { DataType = itemToAdd.Properties.DataType, UseStatusCode = itemToAdd.Properties.UseStatusCode }, itemToAdd) { Alias = itemToAdd.Alias == null ? itemToAdd.UserFriendlyName : itemToAdd.Alias };

                    // The virtual item pairs the source item with its MQTT destination; the
                    // archive server works on these pairs.
                    EVirtualItem mainNew = CreateVirtualItem(itemToAdd, newItem);
                    newItemsForArchiveServer.Add(mainNew);
                }

                // All pairs are added in a single call, after the loop has built the full list.
                AddItemsToServerTab(UAServerCreator.ServerType.Archive, newItemsForArchiveServer);

                // The archive tab is looked up after the add, and buffering is switched on in its
                // live virtual server options.
                var tab = CheckIfServerSetupExists(UAServerCreator.ServerType.Archive);
                (tab.ServerCreator.VirtualServer.Options as VirtualServerOptions).Buffer.Enabled = true;

                // When set, polling and sampling are turned on both in the options read from the
                // tab's file and in the live virtual server options.
                if (autoSetupMatlab)
                {
                    OptionsConfiguration opts = tab.GetVirtualServerOptionsFromFile();
                    opts.PollServer = autoSetupMatlab;
                    (tab.ServerCreator.VirtualServer.Options as VirtualServerOptions).SampleValues = autoSetupMatlab;
                    (tab.ServerCreator.VirtualServer.Options as VirtualServerOptions).PollServer = autoSetupMatlab;
                }

                // Pushes the changed live options, including the buffer setting, to the tab's
                // virtual server.
                tab.UpdateOptions(tab.ServerCreator.VirtualServer);
            }
            else
                BridgeArchiveItemsToServer(publisher, items);
        }

        /// <summary>
        /// Variant that reuses the first archive tab or creates one, then builds a CSV archive from
        /// a CSVArchive modal configured in code with a fixed name and the items. With new
        /// archiving on, it fills a second MQTT publisher's Items directly instead of going through
        /// the tab. It then links the CSV archive, the archive server creator and that publisher in
        /// a StoreAndForward.
        /// </summary>
        private void SetUpNewMqttPublisherWithNewOptionsNEW(EComputer sParentComp, List<EItem> items, ServerInfo server_info)
        {
            CSVSArchiveServer csvArchive = null;
            bool addedNewTab = false;

            // Takes the first tab whose creator is of the Archive type; the key list is copied
            // before searching.
            var previousServer = m_UAServers.Keys.ToList().FirstOrDefault(serv => serv.ServerCreator.UAServerType == UAServerCreator.ServerType.Archive);
            if (previousServer == null)
            {
                previousServer = CreateArchiveControl();
                addedNewTab = true;
            }

            // The modal is never shown here: its filename and items are set in code, and
            // DisplayExample runs before CreateCsvArchive reads it.
            CSVArchive modal = new CSVArchive();
            modal.CSVFilename = "OPC Expert Archive Server";
            modal.Items = items;

            modal.DisplayExample();
            csvArchive = CreateCsvArchive(modal, items, null);

            var publisher = new MqttServerPublisher(sParentComp, server_info.ProgID, server_info.NewOptions);
            AutoAddDatabase = publisher;

            if (ExpertConfiguration.Options.UseNewArchiving)
            {
                var newPublisher = new MqttServerPublisher(publisher.Parent, publisher.ProgID, server_info.NewOptions);
                var autoSetupMatlab = false;

                for (int i = 0; i < items.Count; i++)
                {
                    string checkForDummy = $"{items[i].Server.Computer.BrowsePath}.{items[i].Server.ProgID}.{items[i].GetItemIdentifier()}";
                    MqttItem newItem = new MqttItem(newPublisher, checkForDummy, new ItemProperties() { DataType = items[i].Properties.DataType, UseStatusCode = items[i].Properties.UseStatusCode }, items[i]) { Alias = items[i].Alias == null ? items[i].UserFriendlyName : items[i].Alias };
                    // The alias set on the line above is replaced by the DestinationAlias of the
                    // archive server's flat item at the same index. This pairs items[i] with the
                    // i-th flat item, so ElementAt throws if the archive server holds fewer flat
                    // items than there are items.
                    newItem.Alias = previousServer.ServerCreator.VirtualServer.FlatItems.ElementAt(i).Value.DestinationAlias;
                    // Each destination is stored in the publisher under its own identifier string.
                    newPublisher.Items.Add(newItem.GetItemIdentifier(), newItem);
                }

                string executablePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                Resources.InterProcess.IForward forwardMode = newPublisher;
                // StoreAndForward gets the CSV archive's name, the archive server's creator, and
                // the publisher through its IForward interface as the forward target.
                StoreAndForward storeAndForward = new StoreAndForward(csvArchive.GetOriginalName, previousServer.ServerCreator, forwardMode);
            }
            else
                BridgeArchiveItemsToServer(publisher, items);
        }

        /// <summary>
        /// Same flow as the MQTT publisher setup, but with an Azure server. Each AzureItem copies
        /// only the data type, with no status-code flag and no source reference. Every virtual item
        /// is also marked for archiving.
        /// </summary>
        private void SetUpNewAzureServerWithNewOptions(EComputer sParentComp, List<EItem> items, ServerInfo serverInfo)
        {
            var publisher = new AzureServer(sParentComp, serverInfo.ProgID, serverInfo.NewOptions);
            AutoAddDatabase = publisher;

            if (ExpertConfiguration.Options.UseNewArchiving)
            {
                var newPublisher = new AzureServer(publisher.Parent, publisher.ProgID, serverInfo.NewOptions);
                var autoSetupMatlab = false;
                List<EVirtualItem> newItemsForArchiveServer = new List<EVirtualItem>();

                foreach (EItem itemToAdd in items)
                {
                    string checkForDummy = $"{itemToAdd.Server.Computer.BrowsePath}.{itemToAdd.Server.ProgID}.{itemToAdd.GetItemIdentifier()}";
                    AzureItem newItem = new AzureItem(newPublisher, checkForDummy, new ItemProperties() { DataType = itemToAdd.Properties.DataType }) { Alias = itemToAdd.Alias == null ? itemToAdd.UserFriendlyName : itemToAdd.Alias };

                    EVirtualItem mainNew = CreateVirtualItem(itemToAdd, newItem);
                    // Only this Azure path sets Archiving on the virtual item itself.
                    mainNew.Archiving = true;

                    newItemsForArchiveServer.Add(mainNew);
                }

                AddItemsToServerTab(UAServerCreator.ServerType.Archive, newItemsForArchiveServer);

                var tab = CheckIfServerSetupExists(UAServerCreator.ServerType.Archive);
                (tab.ServerCreator.VirtualServer.Options as VirtualServerOptions).Buffer.Enabled = true;

                if (autoSetupMatlab)
                {
                    OptionsConfiguration opts = tab.GetVirtualServerOptionsFromFile();
                    opts.PollServer = autoSetupMatlab;
                    (tab.ServerCreator.VirtualServer.Options as VirtualServerOptions).SampleValues = autoSetupMatlab;
                    (tab.ServerCreator.VirtualServer.Options as VirtualServerOptions).PollServer = autoSetupMatlab;
                }

                tab.UpdateOptions(tab.ServerCreator.VirtualServer);
            }
            else
                BridgeArchiveItemsToServer(publisher, items);
        }

        /// <summary>
        /// Adds an MQTT subscriber server to the computer unless the options mark it as UDP or a
        /// subscriber with the same ProgID is already there. The optional progress bar only gets a
        /// label.
        /// </summary>
        private void SetUpMqttSubscriberWithNewOptions(EComputer computer,
            ServerInfo server_info,
            CustomProgressBar pBar = null)
        {
            try
            {
                // bool.TryParse ignores case, so "IsUDP" = "True" returns early, while a value
                // such as "yes" fails to parse and setup goes on.
                if (server_info.NewOptions.TryGetValue("IsUDP", out string isUpdValue))
                {
                    if (bool.TryParse(isUpdValue, out bool isUDP)
                        && isUDP == true)
                        return;
                }
                // The ProgID match uses string.Equals, which is ordinal and case-sensitive. Any
                // existing MqttServerSubscriber with the same ProgID blocks a second one.
                if (!computer.Servers.Where(s => s is MqttServerSubscriber && s.ProgID.Equals(server_info.ProgID)).Any())
                {
                    pBar?.SetLabel("Setting up MQTT subscriber...");
                    // Carries over the options and ProgID of server_info but forces the type to
                    // MQTTSubscriber, so the subscriber is created even when the caller described
                    // a publisher.
                    var newInfo = (new ServerInfo()
                    {
                        Options = server_info.Options,
                        NewOptions = server_info.NewOptions,
                        Type = ServerType.MQTTSubscriber,
                        ProgID = server_info.ProgID
                    });

                    var item = CreateServerFromServerInfo(computer,
                        newInfo
                    );

                    // Marked as a manual add before ManuallyAddServer receives it.
                    item.DiscoverySource = EServer.ServerDiscoveryType.ManualAdd;

                    ManuallyAddServer(computer, item);

                    if (item.Tag is Nodes node)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures go only to the console and are swallowed, so the caller cannot tell
                // whether a subscriber was added.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as the MQTT publisher setup with a REST API server. Each RestApiItem copies
        /// the data type and status-code flag but keeps no reference to the source item.
        /// </summary>
        private void SetUpRestApiPublisherWithNewOptions(EComputer computer, List<EItem> items, ServerInfo serverInfo)
        {
            var publisher = new RestApiServer(computer, serverInfo.ProgID, serverInfo.NewOptions);
            AutoAddDatabase = publisher;

            if (ExpertConfiguration.Options.UseNewArchiving)
            {
                var newPublisher = new RestApiServer(publisher.Parent, publisher.ProgID, serverInfo.NewOptions);
                var autoSetupMatlab = false;
                List<EVirtualItem> newItemsForArchiveServer = new List<EVirtualItem>();

                foreach (var itemToAdd in items)
                {
                    string checkForDummy = $"{itemToAdd.Server.Computer.BrowsePath}.{itemToAdd.Server.ProgID}.{itemToAdd.GetItemIdentifier()}";
                    ItemProperties props = new ItemProperties() { DataType = itemToAdd.Properties.DataType, UseStatusCode = itemToAdd.Properties.UseStatusCode };
                    RestApiItem newItem = new RestApiItem(newPublisher, checkForDummy, props)
                    {
                        Alias = itemToAdd.Alias == null ? itemToAdd.UserFriendlyName : itemToAdd.Alias,
                    };

                    EVirtualItem mainNew = CreateVirtualItem(itemToAdd, newItem);

                    newItemsForArchiveServer.Add(mainNew);
                }

                AddItemsToServerTab(UAServerCreator.ServerType.Archive, newItemsForArchiveServer);

                var tab = CheckIfServerSetupExists(UAServerCreator.ServerType.Archive);
                (tab.ServerCreator.VirtualServer.Options as VirtualServerOptions).Buffer.Enabled = true;

                if (autoSetupMatlab)
                {
                    OptionsConfiguration opts = tab.GetVirtualServerOptionsFromFile();
                    opts.PollServer = autoSetupMatlab;
                    (tab.ServerCreator.VirtualServer.Options as VirtualServerOptions).SampleValues = autoSetupMatlab;
                    (tab.ServerCreator.VirtualServer.Options as VirtualServerOptions).PollServer = autoSetupMatlab;
                }

                tab.UpdateOptions(tab.ServerCreator.VirtualServer);
            }
            else
                BridgeArchiveItemsToServer(publisher, items);
        }

        /// <summary>
        /// Returns the shared list itself, so a caller that changes it changes what
        /// InstallRestApiServerDefault reads.
        /// </summary>
        private List<string> GetRestApiEndpoints()
        {
            return RestApiEndpoints;
        }

        /// <summary>
        /// Installs the default REST API UA server when its service is not yet known, then reads
        /// its endpoints and offers its machine certificate to the root store. It returns one
        /// endpoint chosen by preference, or null when no endpoints are known.
        /// </summary>
        private string InstallRestApiServerDefault()
        {
            var options = GetServerOptionsSpecific("OPC Expert Rest API UA Server", true);

            // Install only runs when UaServices has no entry under the service name; an already
            // known service skips straight to endpoint lookup.
            if (!UaServices.ContainsKey(options.serverManager.ServiceName))
            {
                if (ServiceIsInstalled(options.serverManager.ServiceName))
                {
                }

                var creator = options.serverCreator;
                var version = Environment.OSVersion;
                // Only on Windows NT 6.1 (Windows 7 / Server 2008 R2) are these fixed creator
                // arguments written: port 57080 for HTTP, no HTTPS, set timeouts, debug mode,
                // service directory, certificate auto-accept, no request logging and unsubscribe
                // after timeout.
                if (version.Platform == PlatformID.Win32NT &&
                    version.Version.Major == 6 &&
                    version.Version.Minor == 1)
                {
                    creator.Arguments["HttpPort"] = "57080";
                    creator.Arguments["HttpsPort"] = "None";
                    creator.Arguments["SubscriptionTimeout"] = "120000";
                    creator.Arguments["ReadRequestTimeout"] = "30000";
                    creator.Arguments["WriteRequestTimeout"] = "30000";
                    creator.Arguments["BrowseRequestTimeout"] = "30000";
                    creator.Arguments["APIDebugMode"] = "true";
                    creator.Arguments["ServiceDirectory"] = creator.ServiceDirectory;
                    creator.Arguments["AcceptCertificatesByDefault"] = "true";
                    creator.Arguments["LogHttpRequest"] = "false";
                    creator.Arguments["UnsubscribeAfterTimeout"] = "true";
                }
                // The server runs as a Windows service except under a debugger, where it runs
                // in-process so it can be debugged. Mono has no service manager to install it in (the install fails and
                // the server never starts): there its host runs it.
                creator.RunAsService = !Debugger.IsAttached && Type.GetType("Mono.Runtime") == null;

                // The install waits for the servers, and its refresh for this (the window's) thread: it runs on a thread of
                // its own, and the window answers until it ends.
                var install = System.Threading.Tasks.Task.Run(() => InstallUAServer(options.serverManager));
                // The loop checks only IsCompleted, so it ends on success, fault or cancellation
                // alike. It pumps window messages and sleeps 50 ms between checks.
                while (!install.IsCompleted) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
            }

            // Looked up again after a possible install, so both a fresh install and an existing
            // service reach the endpoint and certificate steps.
            if (UaServices.TryGetValue(options.serverManager.ServiceName, out UAServerManager manager))
            {
                // Endpoints are read from the manager's configuration file only while the shared
                // list is empty, so later calls reuse what the first call collected.
                if (!RestApiEndpoints.Any())
                {
                    var configuration = GetUAServerManagerConfigurationFile(manager);

                    if (RestApiServer.GetEndPoints(configuration, manager, out List<RestApiServer> restServers))
                    {
                        foreach (var retServer in restServers)
                        {
                            RestApiEndpoints.AddRange(retServer.APIEndpoints);
                        }
                    }
                }

                // The service's private machine certificate store is a fixed relative path under
                // its service directory.
                var serviceCert = Path.Combine(manager.ServiceDirectory, @"CertificateStores/MachineDefault/private");
                if (Directory.Exists(serviceCert))
                {
                    DirectoryInfo di = new DirectoryInfo(serviceCert);
                    foreach (var file in di.GetFiles())
                    {
                        // The extension comparison is case-sensitive, so only files ending exactly
                        // in ".pfx" are loaded.
                        if (Path.GetExtension(file.Name) == ".pfx")
                        {
                            // Loaded without a password into the machine key set, exportable and
                            // persisted, before being offered to the root store.
                            var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(file.FullName, (string)null, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.MachineKeySet | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.PersistKeySet);
                            if (CertificateHelper.TryInstallCertificateToRootStore(certificate))
                            {

                            }
                            else
                            {

                            }
                            // Only the first .pfx file found is handled, whether or not the
                            // root-store install succeeded.
                            break;
                        }
                    }
                }
            }

            var endpoint = RestApiEndpoints.FirstOrDefault(i => !i.ToLower().Contains("localhost"));
            if (string.IsNullOrEmpty(endpoint))
            {
                endpoint = RestApiEndpoints.FirstOrDefault(i => i.ToLower().Contains(Environment.MachineName.ToLower()));
            }

            if (string.IsNullOrEmpty(endpoint))
            {
                endpoint = RestApiEndpoints.FirstOrDefault(i => !i.ToLower().Contains("169.254"));
            }
            if (string.IsNullOrEmpty(endpoint))
            {
                // Returns null when the list is empty.
                endpoint = RestApiEndpoints.FirstOrDefault();
            }

            return endpoint;
        }

        /// <summary>
        /// Closes the right-click menu and collects the items to trend from whichever control last
        /// had focus. From list views it takes the selected rows of the focused one, otherwise the
        /// selected node of the left or right tree. Duplicates are dropped by Contains.
        /// </summary>
        private List<EItem> GetItemsForTrending()
        {
            cmsRightClick.Close(ToolStripDropDownCloseReason.ItemClicked);
            var checkForDups = new List<EItem>();

            if (LastFocused == eFocused.ItemListView)
            {
                try
                {
                    foreach (var listView in m_Listviews)
                    {
                        if (listView.Key.Focused)
                        {
                            foreach (int selectedIndex in listView.Key.SelectedIndices)
                            {
                                // m_Listviews maps each list view to its item list, and a row's
                                // selected index is used directly as the position in that list.
                                var item = m_Listviews[listView.Key][selectedIndex];
                                // Contains uses the items' Equals, so an item selected twice is
                                // added once.
                                if (!checkForDups.Contains(item))
                                    checkForDups.Add(item);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // On error the items gathered before the failure are still returned.
                    LogTrace.WriteError("18092010 - There was an error creating a trend. Exception: " + e.Message);
                }
            }
            else if (LastFocused == eFocused.LeftTree)
            {
                // A node whose Tag is not an EItem yields null, and that null is added as the
                // single entry.
                var item = tvLeftTree.SelectedNode.Tag as EItem;

                if (!checkForDups.Contains(item))
                    checkForDups.Add(item);
            }
            else
            {
                var item = tvRightTree.SelectedNode.Tag as EItem;

                if (!checkForDups.Contains(item))
                    checkForDups.Add(item);
            }

            return checkForDups;
        }

        /// <summary>
        /// Writes WebView2Loader.dll into the resource folder when it is missing, or always when
        /// opposite is set. The x64 resource is used only on a 64-bit OS with opposite unset;
        /// otherwise the x86 resource goes to the same path. For example, opposite = true on a
        /// 64-bit OS overwrites the file with the x86 build.
        /// </summary>
        private void ExtractWebView2LoaderDll(bool opposite = false)
        {
            var resourceFolder = Program.ResourceFolder;
            var fileName = @"WebView2Loader.dll";
            var path64bit = Path.Combine(resourceFolder, fileName);

            LogTrace.WriteImportantInfo($"Attempting to extract \"{fileName}\"");

            if (!File.Exists(path64bit) || opposite)
            {
                LogTrace.WriteImportantInfo($"WebView Resource: \"{path64bit}\" does not exist.");
                if (!opposite && Environment.Is64BitOperatingSystem)
                {
                    LogTrace.WriteImportantInfo($"Attempting to extract (x64) version of \"{fileName}\"");

                    // Success is judged only by whether a file exists at the path ExtractResource
                    // returns; the outcome is logged and not returned.
                    if (File.Exists(Program.ExtractResource("WebView2Loader_x64", path64bit)))
                    {
                        LogTrace.WriteImportantInfo($"Successfully extracted (x64) version of \"{fileName}\"");
                    }
                    else
                    {
                        LogTrace.WriteImportantInfo($"Did not successfully extract (x64) version of \"{fileName}\"");
                    }

                    LogTrace.WriteImportantInfo($"Finished extracting (x64) version of \"{fileName}\"");
                }
                else
                {
                    LogTrace.WriteImportantInfo($"Attempting to extract (x86) version of \"{fileName}\"");

                    if (File.Exists(Program.ExtractResource("WebView2Loader_x86", path64bit)))
                    {
                        LogTrace.WriteImportantInfo($"Successfully extracted (x86) version of \"{fileName}\"");
                    }
                    else
                    {
                        LogTrace.WriteImportantInfo($"Did not successfully extract (x86) version of \"{fileName}\"");
                    }

                    LogTrace.WriteImportantInfo($"Finished extracting (x86) version of \"{fileName}\"");
                }
            }
            else
            {
                LogTrace.WriteImportantInfo($"Resource file \"{path64bit}\" already exists.");
            }

            LogTrace.WriteImportantInfo("Finished extracting WebView2 dlls");
        }

        /// <summary>
        /// Extracts one embedded resource to the given path only when no file is there, so an
        /// existing file is never overwritten. The outcome is logged but not returned.
        /// </summary>
        private void ExtractWebView2ControlResource(string resource, string path)
        {
            LogTrace.WriteImportantInfo($"Attempting to extract \"{path}\"");

            if (!File.Exists(path))
            {
                LogTrace.WriteImportantInfo($"Attempting to extract resource \"{resource}\"");
                if (File.Exists(Program.ExtractResource(resource, path)))
                {
                    LogTrace.WriteImportantInfo($"Successfully extracted resource \"{resource}\"");
                }
                else
                {
                    LogTrace.WriteImportantInfo($"Could not successfully extract resource \"{resource}\"");
                }

                LogTrace.WriteImportantInfo($"Finished extracting resource \"{resource}\"");
            }
            else
            {
                LogTrace.WriteImportantInfo($"File already exists. File: \"{path}\"");
            }

            LogTrace.WriteImportantInfo($"Finished extracting \"{path}\"");
        }

        /// <summary>
        /// Extracts the loader first, then the Core, WinForms and Wpf assemblies into the resource
        /// folder. Any exception is swallowed, so the extractions after a failing step are skipped
        /// without notice.
        /// </summary>
        private void InstallWebView2ControlResources()
        {
            try
            {
                ExtractWebView2LoaderDll();

                var resourceFolder = Program.ResourceFolder;
                ExtractWebView2ControlResource("Microsoft_Web_WebView2_Core", Path.Combine(resourceFolder, "Microsoft.Web.WebView2.Core.dll"));
                ExtractWebView2ControlResource("Microsoft_Web_WebView2_WinForms", Path.Combine(resourceFolder, "Microsoft.Web.WebView2.WinForms.dll"));
                ExtractWebView2ControlResource("Microsoft_Web_WebView2_Wpf", Path.Combine(resourceFolder, "Microsoft.Web.WebView2.Wpf.dll"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds the UA server manager for a resource's server and returns whether one was found. A
        /// remote server returns false with no manager. Otherwise the server's Description is the
        /// key, tried in this order: as a UaServices key, as a ServiceName among the server tabs,
        /// and against UaServices service names with spaces removed.
        /// </summary>
        private bool EnableAuthenticationManager(Resource resource, out UAServerManager manager)
        {
            manager = null;

            try
            {
                var server = GetResourceServer(resource);
                // A null server makes this comparison null, not false, so it falls through to the
                // key check, which then returns false.
                if (server?.Computer.IsLocal == false)
                {
                    if (server is UAServer uaServer && uaServer.HasServerSettingsMethod)
                    {

                    }
                    return false;
                }

                // Either a null server or an empty Description ends the lookup with false.
                var key = server?.Description;
                if (string.IsNullOrEmpty(key))
                    return false;

                if (UaServices.TryGetValue(key, out manager))
                {
                    return true;
                }
                else if (m_UAServers.Any(i => i.Key.ServerManager.ServiceName == key))
                {
                    manager = m_UAServers.FirstOrDefault(i => i.Key.ServerManager.ServiceName == key).Key.ServerManager;
                    return true;
                }
                else
                {
                    // Space-stripped match: a service named "OPC Expert Rest API UA Server"
                    // matches the key "OPCExpertRestAPIUAServer". No match leaves manager null.
                    manager = UaServices.FirstOrDefault(i => i.Value.ServiceName.Replace(" ", string.Empty) == key).Value;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the result then depends only on whether a manager was
                // assigned before the failure.
                LogTrace.WriteError(ex);
            }

            return manager != null;
        }

        /// <summary>
        /// Reads a resource and UA server manager pair from the Authentication Manager item's Tag,
        /// loads the access control file, and shows the authentication dialog for that resource. On
        /// OK it applies the certificate, default-access and entry changes, saves them, and
        /// restarts the server when needed.
        /// </summary>
        private void TSMI_Security_Click(object sender, EventArgs e)
        {
            // Nothing happens unless the Tag holds exactly this pair type.
            if (TSMI_AuthenticationManager.Tag is KeyValuePair<Resource, UAServerManager> kvp)
            {
                try
                {
                    var server = GetResourceServer(kvp.Key) as UAServer;
                    // Only resources whose server is a UAServer can be edited.
                    if (server == null)
                        return;

                    var manager = kvp.Value;

                    if (!manager.ServerCreator.Arguments.ContainsKey("ACLFileLocation"))
                    {
                        // Without a configured location, the ACL file defaults to
                        // AccessControl.xml in the service directory, and that argument stays on
                        // the creator afterwards.
                        manager.ServerCreator.Arguments["ACLFileLocation"] = Path.Combine(manager.ServerCreator.ServiceDirectory, "AccessControl.xml");
                    }

                    // If the file cannot be parsed, no dialog is shown.
                    if (Access_Control_Manager.UserAccessControlManager.Parse(manager.ServerCreator.Arguments["ACLFileLocation"], out var accessControl))
                    {
                        var uaServerManager = kvp.Value;

                        using (OPCExpert.Modals.AuthenticationManagerDialog dialog = new OPCExpert.Modals.AuthenticationManagerDialog(kvp.Key, uaServerManager, server, accessControl.UserAccessControl?.UserAccountFilePath))
                        {
                            dialog.UserAccessControlManager = accessControl;
                            // The dialog gets the entries for this resource's browse path and,
                            // separately, the root entries.
                            dialog.AddAccessControlEntries(accessControl.GetUserAccessControlList(kvp.Key.BrowsePath));
                            dialog.AddRootAccessControlEntries(accessControl.GetRootAccessControlList());
                            dialog.ServiceDirectory = manager.ServiceDirectory;
                            dialog.UserAccountManager = Access_Control_Manager.UserAccountManager.Parse(accessControl.UserAccessControl?.UserAccountFilePath);
                            dialog.AllowByDefault = accessControl.UserAccessControl.Options.AllowAll;
                            dialog.PromptCertificateAccepter = UAServerManager.PromptCertificateAccepter;
                            dialog.ConnectOperations = accessControl.UserAccessControl.GetConnectPermissions();

                            if (dialog.ShowDialog() == DialogResult.OK)
                            {
                                // A changed auto-accept setting is saved straight to the
                                // application configuration file and logged to the event log. It
                                // also forces a restart, since the server reads this setting from
                                // that file.
                                if (dialog.AutoAcceptCertificates != uaServerManager.ServerCreator.ApplicationConfiguration.SecurityConfiguration.AutoAcceptUntrustedCertificates)
                                {
                                    uaServerManager.ServerCreator.ApplicationConfiguration.SecurityConfiguration.AutoAcceptUntrustedCertificates = dialog.AutoAcceptCertificates;
                                    uaServerManager.ServerCreator.ApplicationConfiguration.SaveToFile(uaServerManager.ServerCreator.ApplicationConfiguration.SourceFilePath);
                                    dialog.RequireServerRestart = true;
                                    WriteEventLog(uaServerManager.ServiceName, "Server security property has been updated, certificates will now be automatically {0}", dialog.AutoAcceptCertificates ? "accepted" : "rejected");
                                }

                                // Access control is switched on whenever the dialog is confirmed.
                                accessControl.UserAccessControl.Options.Enabled = true;
                                // Only a switch from allow-all to deny-by-default forces a
                                // restart; the reverse is saved without one.
                                if (accessControl.UserAccessControl.Options.AllowAll != dialog.AllowByDefault)
                                {
                                    if (!dialog.AllowByDefault)
                                    {
                                        // Have to restart just for case that User Access Control is not enabled already
                                        dialog.RequireServerRestart = true;
                                    }
                                }

                                accessControl.UserAccessControl.Options.AllowAll = dialog.AllowByDefault;
                                accessControl.UserAccessControl.Options.ServiceDirectory = uaServerManager.ServiceDirectory;

                                // The certificate store paths are copied from the server's
                                // security configuration, so the ACL options match the stores the
                                // server uses.
                                accessControl.UserAccessControl.Options.RejectedCertificateStorePath = uaServerManager.ServerCreator.ApplicationConfiguration.SecurityConfiguration.RejectedCertificateStore.StorePath;
                                accessControl.UserAccessControl.Options.TrustedCertificateStorePath = uaServerManager.ServerCreator.ApplicationConfiguration.SecurityConfiguration.TrustedPeerCertificates.StorePath;

                                // The options set above reach disk only when there are entries,
                                // root entries, or a pending restart; otherwise nothing is
                                // written.
                                if (dialog.AccessControlEntries.Any() || dialog.RootAccessControlList.Any() || dialog.RequireServerRestart)
                                {
                                    var resourceInformation = ReverseStackResourcePaths(kvp.Key);
                                    // For a server, or a resource one level deep, only that
                                    // resource's entries are written. Deeper resources also
                                    // rewrite the root list.
                                    if (kvp.Key is EServer || resourceInformation.Count == 1)
                                    {
                                        accessControl.WriteUserAccessControl(resourceInformation, dialog.AccessControlEntries);
                                    }
                                    else
                                    {
                                        accessControl.WriteUserAccessControl(resourceInformation, dialog.AccessControlEntries);
                                        accessControl.WriteRootAccessControlList(dialog.RootAccessControlList);
                                    }

                                    LogTrace.WriteImportantInfo($"Attempting to save changes to Access Control cache file \"{accessControl.ServerCachePath}\"");
                                    accessControl.SaveXml();
                                    LogTrace.WriteImportantInfo($"Successfully saved changes to Access Control cache file \"{accessControl.ServerCachePath}\"");

                                    // The dialog's server configuration is applied to the creator
                                    // only after the XML is saved.
                                    uaServerManager.ServerCreator.SetServerConfiguration(dialog.GetServerConfiguration());
                                }
                                else
                                {
                                    LogTrace.WriteImportantInfo("No changes in Access Control, file won't be saved (or overwritten)");
                                }

                                // Set on the UAServerManager type itself, so the choice holds for
                                // every manager, not only this one.
                                UAServerManager.PromptCertificateAccepter = dialog.PromptCertificateAccepter;

                                if (dialog.RequireServerRestart)
                                {
                                    // A restart happens only when the certificate change, the
                                    // default-access change, or the dialog has flagged one.
                                    RestartUAServerAsync(uaServerManager);
                                }
                            }
                            else
                            {
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading or applying the settings is written to the event
                    // log under the access control manager's name, along with the resource's
                    // friendly name.
                    WriteEventLog(nameof(Access_Control_Manager.UserAccessControlManager), "An error occurred while reading the Access Control Options for \"{0}\", Error Message: {1}", kvp.Key.UserFriendlyName, ex.Message);
                }
            }
        }
        #endregion
    }
}
