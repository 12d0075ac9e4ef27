/*
 * Imports a CSV file of computers, servers and items into the main form, and exports list-view
 * items back to CSV. ParseCSVFile hands the file to Excelxml.ParseCSVFile and stops with an error
 * message if parsing fails. If the result holds a virtual server, its items go to a single bridge
 * tab. Otherwise it registers computers and servers, groups items by server and update rate, and
 * then either builds an archive or fills the list views and subscribes. ContinuetoSubscribe
 * repeats subscription passes until nothing fails, and the menu handler runs the import on a
 * background thread beside a progress dialog. The code relies on form state: m_localcomputer must
 * be set before import, and _CSVItemBuffer, _OrderAddedCounter, bCustomSubscribeFromArguments and
 * sFullSaveFilePath are shared with the rest of the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using System.Configuration.Install;
using ExpertModals;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using System.Drawing.Imaging;
using CommonInterfaces;
using Nevron.Chart;
using Opc.Ua;
using System.Data;
using CommonInterfaces.Modals;
using Licensing;
using System.IO;
namespace OPCExpert
{
    public partial class MainForm : Form
    {
        private System.Windows.Forms.ColumnHeader ComputerName;
        private System.Windows.Forms.ColumnHeader Value;

        /// <summary>
        /// ParseCSVFile refuses to run while this is null, uses its UserFriendlyName to tag
        /// messages, and passes it to the parser together with m_entirenetwork as the context for
        /// the new resources.
        /// </summary>
        EComputer m_localcomputer { get; set; }
        ENetwork m_entirenetwork { get; set; }
        /// <summary>
        /// When true, the import menu handler skips the thread that shows the progress dialog, but
        /// it still parses the file on a background thread.
        /// </summary>
        private bool RunningasService;
        /// <summary>
        /// Every early exit (not initialised, parser exception, null result, declined bridge
        /// replacement) closes the progress bar first when one was given, so callers may pass null
        /// or a live bar. bToArchive is only read in the non-bridge branch, where it chooses
        /// between building an archive and filling the list views.
        /// </summary>
        private void ParseCSVFile(string filename, CommonInterfaces.Modals.CustomProgressBar openThreadProgressBar, bool bToArchive)
        {
            // Import needs the local computer as the parser's context, so without it the method
            // reports an error and returns before touching any other state.
            if (m_localcomputer == null)
            {
                string errorDescription = "Problem: OPC Expert is unable to process file " + filename +
                               Environment.NewLine + "Cause: OPC Expert was not fully initialized" + Environment.NewLine +
                               "Suggested Action: Wait for OPC Expert to finish setting up any " +
                               "Bridge/Archive servers, then try again";
                var message = new ResourceInfo("N/A", "N/A");
                message.Source = "OPC Expert";
                message.MessageLevel = ResourceInfo.Level.Error;
                message.Description = errorDescription;
                message.ErrorCode = 2147483657;
                SendMessageToListView(message);
                Debugging.LogTrace.WriteError("CSV import aborted - \"m_localcomputer\" was null");
                if (openThreadProgressBar != null)
                    openThreadProgressBar.Close();
                return;
            }

            // Only filled in the list-view branch, where it is rebuilt from the parsed resources
            // before being handed to the background worker.
            List<EItem> listEItems = new List<EItem>();
            var message2 = new ResourceInfo("N/A", "N/A");
            message2.Source = "OPC Expert";
            message2.Date = DateTime.Now;
            message2.MessageLevel = ResourceInfo.Level.Information;
            message2.ComputerName = m_localcomputer.UserFriendlyName;
            message2.ErrorCode = 2264924160;
            message2.Description = "Attempting to open file \"" + Path.GetFileName(filename) + "\"";
            SendMessageToListView(message2);
            // Progress label updates sit in their own try blocks, so a failure on the progress
            // dialog is only logged and never stops the import. The same pattern repeats before
            // each later step.
            try
            {
                if (openThreadProgressBar != null)openThreadProgressBar.SetLabel("Searching for CSV File: " + filename);
            }
            catch
                (Exception ex)
            {
                Debugging.LogTrace.WriteImportantInfo("21102610 " + ex.Message);
            }
            List<ResourceInfo> infolist;
            List<ResourceInfo> infoUnexpectedExceptionlist;
            int iItemCount = 0;
            EVirtualServer virtualserver = null;
            // Groups items as server, then update rate, then item identifier. For example, two
            // items on server S at 1000 ms and one at 500 ms give S → {1000: {id1, id2}, 500:
            // {id3}}. The same identifier at two different rates is kept in both groups.
            Dictionary<EServer, Dictionary<int, Dictionary<string, EItem>>> dServertoItems = new Dictionary<EServer, Dictionary<int, Dictionary<string, EItem>>>();
            (m_localcomputer.Servers.FirstOrDefault(s => s is EVirtualServer) as EVirtualServer)?.Items.Clear();
            EComputer computer = m_localcomputer;
            ENetwork network = m_entirenetwork;
            List<Resource> resources = new List<Resource>();
            try
            {
                if (openThreadProgressBar != null)openThreadProgressBar.SetLabel("Reading CSV File: " + filename);
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteImportantInfo("21102610 " + ex.Message);
            }
            // infolist collects per-line parse failures and infoUnexpectedExceptionlist collects
            // other problems; both are only read on the success paths below. ArgumentNullException
            // must be caught before ArgumentException because it derives from it.
            try
            {
                resources = Excelxml.ParseCSVFile(computer, network, filename, out infolist, out infoUnexpectedExceptionlist, openThreadProgressBar);
            }
            catch (MissingFieldException ex)
            {
                string errorDescription = ex.Message;
                var errMessage = new ResourceInfo("N/A", "N/A");
                errMessage.Source = "OPC Expert";
                errMessage.MessageLevel = ResourceInfo.Level.Error;
                errMessage.Description = errorDescription;
                errMessage.ErrorCode = 2147483657;
                SendMessageToListView(errMessage);
                Debugging.LogTrace.WriteError(22042701, ex);
                if (openThreadProgressBar != null)
                    openThreadProgressBar.Close();
                return;
            }
            catch (ArgumentNullException ex)
            {
                string errorDescription = string.Format("An error occurred loading the csv file:{0}{1}{0}The errors were: {2}",
                                                   Environment.NewLine + Environment.NewLine,
                                                   filename, ex.Message);
                var errMessage = new ResourceInfo("N/A", "N/A");
                errMessage.Source = "OPC Expert";
                errMessage.MessageLevel = ResourceInfo.Level.Error;
                errMessage.Description = errorDescription;
                errMessage.ErrorCode = 2147483657;
                SendMessageToListView(errMessage);
                Debugging.LogTrace.WriteError(22042702, ex);
                if (openThreadProgressBar != null)
                    openThreadProgressBar.Close();
                return;
            }
            catch (ArgumentException ex)
            {
                string errorDescription = "Problem: OPC Expert is unable to process file " + filename +
                               Environment.NewLine + "Cause: " + filename +
                               " is unable to be processed due to an unsuported encoding type" +
                               Environment.NewLine +
                               "Suggested Action: Ensure the file is saved with encoding UTF-8 without BOM";
                var errMessage = new ResourceInfo("N/A", "N/A");
                errMessage.Source = "OPC Expert";
                errMessage.MessageLevel = ResourceInfo.Level.Error;
                errMessage.Description = errorDescription;
                errMessage.ErrorCode = 2147483657;
                SendMessageToListView(errMessage);
                Debugging.LogTrace.WriteError(22042702, ex);
                if (openThreadProgressBar != null)
                    openThreadProgressBar.Close();
                return;
            }
            catch (Exception ex)
            {
                string errorDescription = string.Format
                    ("An error occurred loading the csv file:{0}" + Environment.NewLine + 
                     "The data in the file is corrupt." +
                     Environment.NewLine + "Check logging for more information.",
                     filename);
                var errMessage = new ResourceInfo("N/A", "N/A");
                errMessage.Source = "OPC Expert";
                errMessage.MessageLevel = ResourceInfo.Level.Error;
                errMessage.Description = errorDescription;
                errMessage.ErrorCode = 2147483657;
                SendMessageToListView(errMessage);
                Debugging.LogTrace.WriteError("22042703 - " + ex.Message);
                if (openThreadProgressBar != null)
                    openThreadProgressBar.Close();
                return;
            }
            // A null list with no exception is reported the same way as the catch-all case, but
            // under its own log entry.
            if (resources == null)
            {
                string errorDescription = string.Format
                    ("An error occurred loading the csv file:{0}" + Environment.NewLine + 
                     "The data in the file is corrupt." +
                     Environment.NewLine + "Check logging for more information.",
                     filename);
                var errMessage = new ResourceInfo("N/A", "N/A");
                errMessage.Source = "OPC Expert";
                errMessage.MessageLevel = ResourceInfo.Level.Error;
                errMessage.Description = errorDescription;
                errMessage.ErrorCode = 2147483657;
                SendMessageToListView(errMessage);
                Debugging.LogTrace.WriteError("24012401 - The data in the file is corrupt.");
                if (openThreadProgressBar != null)
                    openThreadProgressBar.Close();
                return;
            }
            // Only the first virtual server among the resources is taken. Its presence switches
            // the whole import to bridge mode, and bToArchive is not consulted in this branch.
            if ((virtualserver = resources.FirstOrDefault(r => r is EVirtualServer) as EVirtualServer) != null)
            {
                try
                {
                    if (openThreadProgressBar != null)openThreadProgressBar.SetLabel("Setting up: Found Bridge items...");
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteImportantInfo("21102610 " + ex.Message);
                }
                // m_UAServers maps server tabs to their message lists. When no bridge tab exists,
                // FirstOrDefault returns a default KeyValuePair whose Key is null, which is what
                // the null check below relies on.
                Expert_Server_Configuration.ServerTab bridgecontrol = m_UAServers.Where(s =>
                        s.Key.ServerCreator.UAServerType == Expert_Server_Configuration.UAServerCreator.ServerType.Bridge).
                    FirstOrDefault().Key;
                try
                {
                    if (openThreadProgressBar != null)openThreadProgressBar.SetLabel(
                            "Setting up: Creating Bridge tab...");
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteImportantInfo("21102610 " + ex.Message);
                }
                // A missing bridge tab is simply created. An existing one needs the user's
                // confirmation, because the new setup replaces it.
                if ( bridgecontrol == null)
                {
                    bridgecontrol = CreateBridgeControl();
                }
                else
                {
                    // The progress bar is closed before the confirmation dialog. If the user
                    // answers No, the method returns with the existing bridge left in place and
                    // none of the parsed items applied.
                    if (openThreadProgressBar != null)
                        openThreadProgressBar.Close();
                    if (CustomMessageBox.CustomShowDialog("A bridge setup already exists.  Loading a new setup will delete the existing setup.  \n\nDo you want to continue?","Warning",MessageBoxButtons.YesNo,MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                    {
                        return;
                    }
                    // The old bridge is torn down in this order: uninstalled, removed from the
                    // saved configuration, and its tab closed. Only then is a fresh bridge control
                    // created.
                    bridgecontrol.DeleteAndUninstall();
                    DeleteUAServerFromConfig(bridgecontrol.ServerCreator);
                    CloseUAServerTab(bridgecontrol);
                    bridgecontrol = CreateBridgeControl();
                }
                try
                {
                    if (openThreadProgressBar != null)openThreadProgressBar.SetLabel("Setting up: Adding Bridge items to Bridge Tab...");
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteImportantInfo("21102610 " + ex.Message);
                }
                // The parsed virtual server is detached from its computer, so only the bridge tab
                // holds its items and the server does not remain among the computer's ordinary
                // servers.
                virtualserver.Computer.Servers.Remove(virtualserver);
                // Cast throws InvalidCastException if any value in the virtual server's item
                // collection is not an EVirtualItem.
                bridgecontrol.AddItems(virtualserver.Items.Values.Cast<EVirtualItem>().ToList(),null);
                if (openThreadProgressBar != null)
                    openThreadProgressBar.Close();
                // In bridge mode, parse failures and summaries go to the bridge tab's own message
                // list instead of the main message list view.
                VelraVo.VelraVo bridgeMessageList = m_UAServers[bridgecontrol];
                foreach (var item in infolist)
                {
                    bridgeMessageList.AddMessage(item);
                }
                // Adds one summary error counting the failed lines, for example "Failed to parse 3
                // items from the csv file: tags.csv".
                if (infolist.Count() > 0)
                {
                    string errorDescription = "Failed to parse " + infolist.Count().ToString() +
                                                       " items from the csv file: " + filename;
                    var errMessage = new ResourceInfo("N/A", "N/A");
                    errMessage.Source = "OPC Expert";
                    errMessage.MessageLevel = ResourceInfo.Level.Error;
                    errMessage.Description = errorDescription;
                    errMessage.ErrorCode = 2147483657;
                    bridgeMessageList.AddMessage(errMessage);
                    // The message is added only if a file named after the import with a
                    // "_Clean.csv" suffix exists in the current working directory. For example,
                    // importing D:\in\tags.csv checks for tags_Clean.csv there.
                    if (System.IO.File.Exists(Environment.CurrentDirectory + "\\" +
                                    System.IO.Path.GetFileNameWithoutExtension(filename) +
                                    "_Clean.csv"))
                    {
                        errorDescription = "OPC Expert created a csv file called \"" +
                                                               System.IO.Path.GetFileNameWithoutExtension(filename) +
                                                               "_Clean.csv\" containing all of the successfully imported items.";
                        errMessage = new ResourceInfo("N/A", "N/A");
                        errMessage.Source = "OPC Expert";
                        errMessage.Date = DateTime.Now;
                        errMessage.MessageLevel = ResourceInfo.Level.Information;
                        errMessage.Description = errorDescription;
                        Debugging.LogTrace.WriteInfo(Path.GetFileNameWithoutExtension(filename) +
                                                     "_Clean.csv was created");
                        bridgeMessageList.AddMessage(errMessage);
                    }
                }
                foreach (var item in infoUnexpectedExceptionlist)
                {
                    bridgeMessageList.AddMessage(item);
                }
                // Each server referenced by the bridge's virtual server is written to the XML
                // cache, just as ordinary servers are in the other branch.
                foreach (EServer server in virtualserver.Servers)
                {
                    AddServerToXMLCache(server);
                }
            }
            else
            {
                // Non-bridge import: every resource is registered in turn, and items are grouped
                // into dServertoItems for the archive or subscription step that follows.
                var Unacknowledgedvitems = new List<EItem>();
                // Starts at 1 so the label reads "Resource1 of 12" for the first of twelve
                // resources. The counter only advances when SetLabel did not throw.
                int iOrigResourceCount = 1;
                int iTotalResourceCount = resources.Count();
                foreach (Resource resource in resources)
                {
                    try
                    {
                        if (openThreadProgressBar != null)openThreadProgressBar.SetLabel("Setting up and adding items to Resource List... (Resource" + iOrigResourceCount.ToString() + " of " + iTotalResourceCount.ToString() + ")" );
                        iOrigResourceCount++;
                    }
                    catch (Exception ex)
                    {
                        Debugging.LogTrace.WriteImportantInfo("21102610 " + ex.Message);
                    }
                    // Plain computers and servers get a resource node and a tree node directly.
                    // Virtual servers are excluded here and handled through the servers they
                    // contain.
                    if (resource is EComputer ||
                         resource is EServer)
                    {
                        if (!(resource is EVirtualItem) &&
                            !(resource is EVirtualServer))
                        {
                            AddResourceNode(resource);
                            AddTreeNode(resource);
                        }

                        EVirtualServer virtualserverInsideloop = resource as EVirtualServer;// the cast will be null when resources item is not of this type
                        if (virtualserverInsideloop != null)
                        {
                            // Each server inside a virtual server is registered with its computer.
                            // A tree node is added only when AddResourceNode returns true. The
                            // server is then reconnected, its options set and its definition
                            // cached.
                            foreach (EServer virtualserver_server in virtualserverInsideloop.Servers)
                            {
                                if (AddResourceNode(virtualserver_server.Computer))
                                    AddTreeNode(virtualserver_server.Computer);
                                if (AddResourceNode(virtualserver_server))
                                    AddTreeNode(virtualserver_server);
                                virtualserver_server.StartReconnect(0);
                                SetupOptions(virtualserver_server);
                                AddServerToXMLCache(virtualserver_server);
                            }
                        }
                        else if (resource is EServer)
                        {
                            // An ordinary parsed server is cached. Its nodes were already added
                            // above.
                            AddServerToXMLCache(resource as EServer);
                        }
                    }

                    EItem eitem = resource as EItem;//the cast will be null when resource item is not of this type

                    // Item handling: count it, default its update rate and order, group it, flag
                    // duplicates, then buffer or set it aside depending on Active.
                    if (eitem != null)
                    {
                        // The count is taken before any skip. Calculations already present and
                        // duplicate identifiers are still counted in the "imported" totals shown
                        // later.
                        iItemCount++;
                        if (!dServertoItems.ContainsKey(eitem.Server))//allow mulitple Updaterates per eserver

                        {
                            
                            // One outer entry per server. The rate buckets below are added lazily.
                            dServertoItems.Add(eitem.Server, new Dictionary<int, Dictionary<string, EItem>>());

                        }

                        EVirtualItem virtualitemInsideLoop = resource as EVirtualItem;
                        // A calculation item already present in the list views leaves the loop
                        // here. It is not grouped, buffered or subscribed, but the list-view
                        // branch still collects it from resources.
                        if (virtualitemInsideLoop != null)
                        {
                            if (isCalculationAlreadyInListViews(virtualitemInsideLoop.UserFriendlyName, virtualitemInsideLoop.InputItems, virtualitemInsideLoop.DestinationItem, virtualitemInsideLoop.OriginalExpression, false))
                            {
                                continue;
                            }
                        }
                        // An update rate of -1 means none was given, and it is replaced by the
                        // configured subscription rate. This must happen before grouping, because
                        // the rate is the bucket key.
                        if (eitem.Properties.UpdateRate == -1)
                        {
                            eitem.Properties.UpdateRate = ExpertConfiguration.Options.SubscriptionRate;
                        }
                        // Items without an order get the next value of the form-wide counter. If
                        // the counter is at 41, this item gets 42. Interlocked keeps the numbering
                        // unique even when other threads add items.
                        if (eitem.Properties.NaturalOrder == -1)
                            eitem.Properties.NaturalOrder = Interlocked.Increment(ref _OrderAddedCounter);
                        string itemid = eitem.GetItemIdentifier();
                        if (!dServertoItems[eitem.Server].ContainsKey(eitem.Properties.UpdateRate))
                        {
                            dServertoItems[eitem.Server].Add(eitem.Properties.UpdateRate,new Dictionary<string, EItem>());
                        }
                        // The bucket always exists after the step above. The first item with a
                        // given identifier in a server and rate is kept, and later ones only
                        // produce an information message.
                        if (dServertoItems[eitem.Server].TryGetValue(eitem.Properties.UpdateRate, out Dictionary<string, EItem> dta))
                        {
                            if (dta.ContainsKey(itemid))
                            {
                                ResourceInfo message1 = new ResourceInfo("N/A", "N/A");
                                message1.Source = "OPC Expert";
                                message1.MessageLevel = ResourceInfo.Level.Information;
                                message1.ErrorCode = 2264924160;
                                message1.Description = string.Format("Duplicate item found: \"{0}\" from the csv file: {1}", itemid, filename);
                                ResourceQueue messagequeue = new ResourceQueue();
                                messagequeue.Enqueue(message1);
                                SendMessageToListView(messagequeue);
                            }
                            else
                            {
                                dServertoItems[eitem.Server][eitem.Properties.UpdateRate].Add(itemid, eitem);
                            }
                        }
                        
                        // Inactive items are set aside. Active ones are buffered once under a key
                        // that combines identifier, computer and server.
                        if (!eitem.Active)
                        {
                            Unacknowledgedvitems.Add(eitem);
                        }
                        else
                        {
                            // For example, "Tank1.Level : PLANT-PC : Server1". A second active
                            // item with the same key is not added again.
                            if(!_CSVItemBuffer.ContainsKey(eitem.GetItemIdentifier() + " : " + eitem.Server.Computer.UserFriendlyName + " : " + eitem.Server.UserFriendlyName))
                                _CSVItemBuffer.Add(eitem.GetItemIdentifier() + " : " + eitem.Server.Computer.UserFriendlyName + " : " + eitem.Server.UserFriendlyName,eitem);
                        }
                        // Items of this type also get their own resource and tree nodes, in
                        // addition to being grouped.
                        if (resource is ModbusMasterItem)
                        {
                            AddResourceNode(resource);
                            AddTreeNode(resource);
                        }
                    }
                }

                foreach (ResourceInfo item in infolist)//display failed items from the csv file.
                {
                    SendMessageToListView(item);
                }
                // A single summary error follows the individual failure messages when at least one
                // line failed.
                if (infolist.Count() > 0)
                {
                    string errorDescription = "Failed to parse " + infolist.Count().ToString() +
                                                       " items from the csv file: " + filename;
                    var errMessage = new ResourceInfo("N/A", "N/A");
                    errMessage.Source = "OPC Expert";
                    errMessage.MessageLevel = ResourceInfo.Level.Error;
                    errMessage.Description = errorDescription;
                    errMessage.ErrorCode = 2147483657;
                    SendMessageToListView(errMessage);
                }
                foreach (ResourceInfo item in infoUnexpectedExceptionlist)
                {
                    SendMessageToListView(item);
                }
                // Assumes one header line and one line per counted or failed item. With 10 items
                // counted and 2 failures, it reports "13 lines found", "1 header line", "2 Lines
                // could not be import" and "10 items imported".
                var message3 = new ResourceInfo("N/A", "N/A");
                message3.Source = "OPC Expert";
                message3.MessageLevel = ResourceInfo.Level.Information;
                message3.ErrorCode = 2264924160;
                message3.ComputerName = m_localcomputer.UserFriendlyName;
                message3.Description = "Successfully opened file \"" + Path.GetFileName(filename) + 
                                                    "\" and imported " + iItemCount.ToString() + " items from csv file" +
                                                    Environment.NewLine + Environment.NewLine + 
                                                    string.Format("{0}  lines found in CSV file" , iItemCount + infolist.Count + 1) +
                                                    Environment.NewLine + "1 header line" + Environment.NewLine;
                // Adds a singular or plural line about failed lines, and adds nothing when there
                // were no failures.
                if (infolist.Count > 0)
                    if (infolist.Count == 1)
                        message3.Description +=
                            string.Format(infolist.Count.ToString() +
                                          " Line could not be import (see above for specific errors)" +
                                          Environment.NewLine);
                    else
                        message3.Description +=
                            string.Format(infolist.Count.ToString() +
                                          " Lines could not be import (see above for specific errors)" +
                                          Environment.NewLine);

                message3.Description += string.Format("================================================" + Environment.NewLine + "{0} items imported", iItemCount);
                var message3queue = new ResourceQueue();
                message3queue.Enqueue(message3);
                SendMessageToListView(message3queue);

                //To Archive
                if (bToArchive)
                {
                    List<EItem> vitems = new List<EItem>();
                    foreach (var server_kvp in dServertoItems)
                    {
                        foreach (var updaterate_kvp in server_kvp.Value)
                        {
                            vitems.AddRange(updaterate_kvp.Value.Values);
                        }
                    }
                    SetUpNewArchive(vitems);
                }
                else // To Listview
                {
                    // List-view path: the progress bar is closed first, then every parsed item is
                    // collected directly from resources rather than from the grouped dictionary.
                    if (openThreadProgressBar != null) openThreadProgressBar.Close();
                    listEItems = new List<EItem>();
                    foreach (Resource resource in resources)
                    {
                        EItem eitem = resource as EItem;//the cast will be null when resource item is not of this type
                        if (eitem != null)
                        {
                            // Inactive items are shown in the list view with the manual-poll state
                            // instead of being subscribed.
                            if(!eitem.Active)
                                eitem.State = EItem.ItemState.ManualPoll;
                            listEItems.Add(eitem);
                        }
                    }
                    // The list views are filled on a background worker. The subscription loop
                    // below starts without waiting for it, and no completion handler is attached.
                    BackgroundWorker workeradditemstothelistviews = new BackgroundWorker();
                    workeradditemstothelistviews.DoWork += (ender, x) =>
                    {
                        AddItemsToListView(listEItems);
                    };
                    workeradditemstothelistviews.RunWorkerAsync();

                    foreach (var Data in dServertoItems)
                    {
                        foreach (var ItemGroup in Data.Value)
                        {
                            int UpdateRateValue = ItemGroup.Key;
                            List<EItem> ListofItems = ItemGroup.Value.Values.ToList();
                            // Only active items of the group are subscribed. Whether the group is
                            // subscribed at all depends on EnableOnAdd across all of its items,
                            // inactive ones included.
                            ListofItems.RemoveAll(x => x.Active == false);
                            bool bShouldResourceBeMonitored = false;
                            foreach (var item in ItemGroup.Value.Values.ToList())
                            {
                                if (item.EnableOnAdd == true)
                                {
                                    bShouldResourceBeMonitored = true;
                                    break;
                                }
                            }

                            if (bShouldResourceBeMonitored)
                            {
                                // The custom-subscribe flag is consumed by the first group that
                                // qualifies. Every later group takes the normal
                                // subscription-manager path.
                                if (bCustomSubscribeFromArguments)
                                {
                                    bCustomSubscribeFromArguments = false;//Run it once then reset it.
                                    AddResourceNode(Data.Key);
                                    CustomSubscribeToItems(ListofItems);
                                }
                                else
                                {
                                    // Normal path: the server's node is added, a start sequence is
                                    // requested, the group is registered with the subscription
                                    // manager under its rate as the name, and an immediate
                                    // reconnect is started.
                                    AddResourceNode(Data.Key);
                                    Data.Key.RunStartSequence = true;
                                    Data.Key.AddItemsToSubscriptionManager(UpdateRateValue.ToString(),UpdateRateValue, ListofItems);
                                    Debugging.LogTrace.WriteInfo("24041803 - Starting connection call for " + Data.Key.UserFriendlyName);
                                    Data.Key.StartReconnect(0);
                                }
                            }
                        }
                    }
                    
                    // After a list-view import, the CSV becomes the current save file, so the
                    // title bar shows its name and the path is stored in the configuration.
                    sFullSaveFilePath = filename;
                    SetTitle(LicenseManagerStatic.Licensed, LicenseManagerStatic.MaintenanceExpired,
                        LicenseManagerStatic.LicensedDateExpired, Path.GetFileName(sFullSaveFilePath));
                    AddSavedFileToConfig(sFullSaveFilePath);
                }
            }
        }

        #region ContinuetoCSVSubscribe

        /// <summary>
        /// Retry loop keyed by server and update rate. Each pass tries every group, collects what
        /// failed into FailedServersAndItems, and makes that the next pass's input. The caller's
        /// dictionary is modified in place and is empty when the method returns.
        /// </summary>
        private void ContinuetoSubscribe(Dictionary<EServer, Dictionary<int, List<EItem>>> ServersAndItems)
        {
            bool _Loop = true;
            Dictionary<EServer, Dictionary<int, List<EItem>>> FailedServersAndItems = new Dictionary<EServer, Dictionary<int, List<EItem>>>();
            // Holds the same inner dictionaries as the input. It is refreshed together with
            // ServersAndItems at the end of each pass.
            Dictionary<EServer, Dictionary<int, List<EItem>>> originalDict = new Dictionary<EServer, Dictionary<int, List<EItem>>>();
            foreach (var ServerAndItem in ServersAndItems)
            {
                originalDict.Add(ServerAndItem.Key, ServerAndItem.Value);
            }
            do
            {
                try
                {
                    foreach (var ServerAndItem in ServersAndItems)
                    {
                        foreach (var ItemGroup in ServerAndItem.Value)
                        {
                            bool ServerIsConnected = true;
                            // A virtual server counts as connected only when every server it
                            // contains is connected, so a virtual server with no contained servers
                            // counts as connected. Any other server uses its own Connected flag.
                            if (ServerAndItem.Key is EVirtualServer)
                            {
                                foreach (EServer subserver in (ServerAndItem.Key as EVirtualServer).Servers)
                                {
                                    if (!subserver.Connected)
                                        ServerIsConnected = false;
                                }
                            }
                            else
                            {
                                if (!ServerAndItem.Key.Connected)
                                    ServerIsConnected = false;
                            }
                            if (ServerIsConnected)
                            {
                                // The rate is passed by reference, so SubscribeToItems may change
                                // it. The changed value is not used after the call.
                                int overRidingUpdate = ItemGroup.Key;
                                bool subscribesuccess =
                                    ServerAndItem.Key.SubscribeToItems(ItemGroup.Value, ref overRidingUpdate);
                                // Compares the number of rate groups now under this server with
                                // the number recorded in originalDict. A mismatch is logged, and
                                // the recorded groups are then searched for this group's items.
                                if (!(ServerAndItem.Value.Count() ==
                                      originalDict[ServerAndItem.Key].Count()))
                                {
                                    Debugging.LogTrace.WriteInfo(
                                        "16060702 - There was an error trying to subscribe to the items");
                                    foreach (KeyValuePair<int, List<EItem>> groupandeitem in originalDict[
                                        ServerAndItem.Key])
                                    {
                                        foreach (EItem item in groupandeitem.Value)
                                        {
                                            // Only items that belong to the group being processed
                                            // are considered. Items from other groups are handled
                                            // when their own group comes up.
                                            if(!ItemGroup.Value.Contains(item))
                                                continue;
                                            // An item counts as failed when it should be enabled
                                            // on add but did not end up enabled. It is queued
                                            // again under the same server and rate.
                                            if (!item.Enabled && item.EnableOnAdd)
                                            {
                                                if (FailedServersAndItems.ContainsKey(ServerAndItem.Key))
                                                {
                                                    if (FailedServersAndItems[ServerAndItem.Key]
                                                        .ContainsKey(ItemGroup.Key))
                                                        FailedServersAndItems[ServerAndItem.Key][ItemGroup.Key].Add(item);
                                                    else
                                                        FailedServersAndItems[ServerAndItem.Key].Add(ItemGroup.Key,
                                                            new List<EItem>() { item });
                                                }
                                                else
                                                {
                                                    FailedServersAndItems.Add(ServerAndItem.Key,
                                                        new Dictionary<int, List<EItem>>()
                                                        { { ItemGroup.Key, new List<EItem>() { item } } });
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (EItem item in ItemGroup.Value)
                                    {
                                        if (!item.Enabled && item.EnableOnAdd)
                                        {
                                            if (FailedServersAndItems.ContainsKey(ServerAndItem.Key))
                                            {
                                                if (FailedServersAndItems[ServerAndItem.Key].ContainsKey(ItemGroup.Key))
                                                    FailedServersAndItems[ServerAndItem.Key][ItemGroup.Key].Add(item);
                                                else
                                                    FailedServersAndItems[ServerAndItem.Key].Add(ItemGroup.Key,
                                                        new List<EItem>() { item });
                                            }
                                            else
                                            {
                                                FailedServersAndItems.Add(ServerAndItem.Key,
                                                    new Dictionary<int, List<EItem>>()
                                                        { { ItemGroup.Key, new List<EItem>() { item } } });
                                            }
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // When the server is not connected, every item in the group is
                                // queued for the next pass, whether or not it is meant to be
                                // enabled on add.
                                foreach (var item in ItemGroup.Value)
                                {
                                    if (FailedServersAndItems.ContainsKey(ServerAndItem.Key))
                                    {
                                        if (FailedServersAndItems[ServerAndItem.Key].ContainsKey(ItemGroup.Key))
                                            FailedServersAndItems[ServerAndItem.Key][ItemGroup.Key].Add(item);
                                        else
                                            FailedServersAndItems[ServerAndItem.Key].Add(ItemGroup.Key,
                                                new List<EItem>() { item });
                                    }
                                    else
                                    {
                                        FailedServersAndItems.Add(ServerAndItem.Key,
                                            new Dictionary<int, List<EItem>>()
                                                { { ItemGroup.Key, new List<EItem>() { item } } });
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteError(
                        "There was a problem trying to subscribe from a CSV file. Exception: " + e.Message);
                }
                finally
                {

                    Thread.Sleep(100); //added to check if the thread loop is causing high cpu usage.
                    // The finally block runs even when a pass threw. The next pass therefore holds
                    // only what was recorded as failed before the exception. Both dictionaries
                    // then take the failed groups.
                    ServersAndItems.Clear();
                    originalDict.Clear();
                    foreach (var ServerAndItem in FailedServersAndItems)
                    {
                        ServersAndItems.Add(ServerAndItem.Key, ServerAndItem.Value);
                        originalDict.Add(ServerAndItem.Key, ServerAndItem.Value);
                    }

                    FailedServersAndItems.Clear();
                    // The loop ends only when a pass records no failures. While a server stays
                    // disconnected, its items are retried every pass.
                    if (ServersAndItems.Count() == 0)
                        _Loop = false;
                }
            } while (_Loop);
        }

        #endregion

        private void ParseXMLFile(string FilePath)
        { }
        
        private EItem CheckForXMLItem(string sSourcePath, string sSourceSeperator, string sSourceProgID, string sSourceDescription ,EServer eServ, EBranch eBranch, string itemname, string itemlocation, string itemID, int updaterate, string sAlias, string sDatatype, string sItemType)
        {
            return null;
        }

        /// <summary>
        /// Lets the user pick a .csv file. It then starts one thread to show the progress dialog,
        /// unless running as a service, and a background thread that parses into the list views
        /// (bToArchive false) and closes the progress bar.
        /// </summary>
        private void importCSVToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var opener = new OpenFileDialog())
            {
                opener.Filter = "CSV files (*.csv)|*.csv";
                if (opener.ShowDialog() == DialogResult.OK)
                {
                    string filename = Path.GetFileName(opener.FileName);
                    CustomProgressBar openThreadProgressBar = new CustomProgressBar();
                    openThreadProgressBar.StopVisible(false);
                    openThreadProgressBar.CancelVisible(false);
                    // Places the progress window's corner at the form's location offset by half
                    // the form's width and height.
                    openThreadProgressBar.SetLocation(Location.X + (this.Width / 2), Location.Y + (this.Height / 2));
                    openThreadProgressBar.Text = "Opening: " + filename;
                    openThreadProgressBar.StatusText = "Creating all saved connections...";
                    openThreadProgressBar.SetStyle(ProgressBarStyle.Marquee);
                    if (!RunningasService)
                    {
                        Thread thddialogbox = new Thread(() => { openThreadProgressBarShowDialog(openThreadProgressBar); });
                        thddialogbox.Start();
                    }
                    // The full path goes to the parser, while only the file name is used in the
                    // progress title. Because the thread is a background thread, it does not keep
                    // the process alive on exit.
                    Thread thd = new Thread(new ThreadStart(() => { ParseCSVFile(opener.FileName, openThreadProgressBar, false); CloseProgressBar(openThreadProgressBar); }));
                    thd.IsBackground = true;
                    thd.Start();
                }
            }
        }

        /// <summary>
        /// Writes the given items to a CSV file with the chosen columns, reports success in the
        /// message list, and makes the file the current save file when its path changed.
        /// </summary>
        private void ExportToCSV(List<EItem> items, string filename, List<Excelxml.ExcelColumns.Column> columns)
        {
            // An empty list writes nothing, posts no message and leaves the save path unchanged.
            if (items.Count == 0) return;
            ResourceInfo message1;
            try
            {
                // When every item is virtual, the bridge export is used. A mixed or plain list
                // goes through the ordinary export.
                if (items.TrueForAll(i => i is EVirtualItem))
                {
                    Excelxml.ExportToCSVBridge(columns, items, filename, true);
                }
                else
                {
                    Excelxml.ExportToCSV(columns, items, filename);
                }
            }
            catch (Exception e)
            {
                // The error is shown to the user and then rethrown, so the caller sees the failure
                // and no success message is posted.
                CustomMessageBox.CustomShowDialog(e.Message);
                throw;
            }
            message1 = new ResourceInfo("N/A", "N/A");
            message1.Source = "OPC Expert";
            message1.Date = DateTime.Now;
            message1.MessageLevel = ResourceInfo.Level.Information;
            message1.Description = "OPC Expert created a csv file called \"" + filename +
                                   "\" containing all of the items in the listview.";
            SendMessageToListView(message1);
            // The configuration and title are updated only when the export went to a different
            // file than the current save path.
            if (sFullSaveFilePath != filename)
            {
                sFullSaveFilePath = filename;
                AddSavedFileToConfig(sFullSaveFilePath);
                SetTitle(LicenseManagerStatic.Licensed, LicenseManagerStatic.MaintenanceExpired,
                    LicenseManagerStatic.LicensedDateExpired, Path.GetFileName(sFullSaveFilePath));
            }
        }
       
    }
}
