/*
 * Adds servers to the computer nodes of the left and right trees, either by scanning a computer
 * for the ports of known UA servers or through a chain of modal dialogs, one per server type. The
 * Add Server button shows a type-choice dialog and then the dialog for the chosen type. The result
 * is turned into an EServer by CreateServerFromServerInfo, or, for Modbus and some UA choices,
 * built directly. ManuallyAddServer then registers each new server on its computer, in the tree,
 * in the resource monitor, in the view filter and in the XML cache. Slow work such as the port
 * scan and endpoint discovery runs on BackgroundWorker instances. AddListViewProperties gives a
 * list view the shared virtual-mode columns, menus and event handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonInterfaces;
using Debugging;
using ExpertModals;
using OPCExpert.Modals;
using Resources;
using Resources.Drivers;
using Resources.Extensions;
using Xi.Contracts.Data;
using Opc.Ua;
using static CommonInterfaces.Interfaces;
using static CommonInterfaces.Utilities;

namespace OPCExpert
{
    /// <summary>The form that contains the opc client tree and opc client listviews</summary>
    public partial class MainForm : Form
    {
        #region public methods

        /// <summary>
        ///     collects the ports of the known UA servers and scans the selected computer for them in the background
        /// </summary>
        /// <param name="sender">the sender of the message that clicked on the toolstrip option</param>
        /// <param name="e">the event that was just posted</param>
        public void TSMI_PortScanKnownServers_Click(object sender, EventArgs e)
        {
            // The tree that last had focus decides which tree's selected node is used; anything
            // other than the right tree falls back to the left one.
            TreeView selectedTree;
            if (LastFocused == eFocused.RightTree)
                selectedTree = tvRightTree;
            else
                selectedTree = tvLeftTree;

            // A node whose Tag is a Resource is used as is; otherwise the parent's Tag is taken,
            // so a child node of a computer resolves to that computer.
            var compNode = selectedTree.SelectedNode.Tag is Resource
                ? selectedTree.SelectedNode.Tag as Resource
                : selectedTree.SelectedNode.Parent.Tag as Resource;

            // The scan runs only when the resolved resource is an EComputer; for any other
            // resource the click does nothing.
            if (compNode is EComputer)
            {
                // Known servers are loaded for the local machine name, and only the entries whose
                // Type has the UA bit set are kept for the port list.
                var knownServers = Utilities.LoadKnownOPCServers(Utilities.GetKnownServers(), Environment.MachineName, true)
                    .ToList();
                var uaKnownServers = knownServers.Where(s => (s.Type & ServerType.UA) != 0).ToList();
                var portsToScan = new List<int>();

                foreach (var serv in uaKnownServers)
                {
                    var domainSplit = serv.ProgID.Split(':');
                    if (domainSplit.Length < 3)
                        continue;
                    // Splitting the third part on '/' leaves the port text first, so "4840/path"
                    // yields "4840".
                    domainSplit = domainSplit[2].Split('/');

                    var portStr = -1;
                    // Port text that is not a whole number fails TryParse and is ignored.
                    if (int.TryParse(domainSplit[0], out portStr))
                    {
                        // Each port is added once, so several servers that share a port cause one
                        // scan of it.
                        if (!portsToScan.Contains(portStr))
                            portsToScan.Add(portStr);
                    }
                }

                //need to do some threading here so that we can get the app started
                /* spawn as new thread */
                var backgroundThread = new BackgroundWorker();
                // The completion handler is attached here so that scan results can be handled when
                // the worker finishes.
                backgroundThread.DoWork += BackgroundThread_Work;
                backgroundThread.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                // The list is passed to BackgroundThread_Work as the DoWork argument: first the
                // method selector, then the selected tree node holding the computer, then the port
                // list.
                var paramList = new List<object>();
                paramList.Add(new MethodToPerform(Method.AsyncPortScanComputer));
                paramList.Add(selectedTree.SelectedNode); /*selected tree node with Computer Object*/
                paramList.Add(portsToScan);
                // RunWorkerAsync returns at once, so the click handler ends while the scan is
                // still running.
                backgroundThread.RunWorkerAsync(paramList);
            }
        }

        /// <summary>
        /// Lets the user add one server of a chosen type to the selected computer. A choice dialog
        /// picks the type, the matching dialog collects the details, and the result is added to the
        /// computer unless a server with the same identifier already exists.
        /// </summary>
        public void TSB_AddOPCServer_Click(object sender, EventArgs e)
        {
            TreeView selectedTree;
            if (LastFocused == eFocused.RightTree)
                selectedTree = tvRightTree;
            else
                selectedTree = tvLeftTree;

            // As in the port scan, the computer comes from the selected node or its parent.
            // Dialogs that take an EComputer receive null when the resource is not a computer.
            var compNode = selectedTree.SelectedNode.Tag is Resource
                ? selectedTree.SelectedNode.Tag as Resource
                : selectedTree.SelectedNode.Parent.Tag as Resource;

            var bDA = false;
            var bUA = false;
            var bHDA = false;
            var bAE = false;
            var bModbus = false;
            var bMQTTSubscriber = false;
            var bAmazonWebServices = false;
            var bRestApi = false;
            var bOpcDaXml = false;
            // bDone controls the loop below. Every handled OK or Cancel result sets it to false;
            // any other dialog result leaves it true, and the type-choice dialog is shown again.
            var bDone = true;

            var bAddServer = false;
            var siServerInfo = default(ServerInfo);
            // Each pass shows the choice dialog first, so a repeated pass lets the user pick a
            // different server type.
            do
            {
                using (var frmAddServerChoice = new AddServerChoice())
                {
                    if (frmAddServerChoice.ShowDialog() == DialogResult.OK)
                    {
                        bDA = frmAddServerChoice.bDA;
                        bUA = frmAddServerChoice.bUA;
                        bHDA = frmAddServerChoice.bHDA;
                        bAE = frmAddServerChoice.bAE;
                        bModbus = frmAddServerChoice.bModbus;
                        bMQTTSubscriber = frmAddServerChoice.bMQTTSubscriber;
                        bAmazonWebServices = frmAddServerChoice.bAmazonWebServices;
                        bRestApi = frmAddServerChoice.bRestApi;
                        bOpcDaXml = frmAddServerChoice.bOpcDaXml;
                    }
                    else
                    {
                        // Closing the choice dialog with anything but OK leaves the method without
                        // adding a server.
                        return;
                    }
                }

                // Only the first set flag in this chain is used, checked in the order DA, UA, HDA,
                // AE, Modbus, Amazon, REST, MQTT subscriber, DA XML.
                if (bDA)
                {
                    var frmAddDAServer = new AddDAServer(compNode as EComputer);
                    var result = frmAddDAServer.ShowDialog();
                    // On OK the dialog's ServerInfo is kept so that the block after the loop can
                    // build the server from it.
                    if (result == DialogResult.OK)
                    {
                        bDone = false;
                        bAddServer = true;
                        siServerInfo = frmAddDAServer.ServerInfo;
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        bDone = false;
                    }
                }
                else if (bUA)
                {
                    var frmAddUAServer = new AddUAServer(compNode as EComputer);
                    var result = frmAddUAServer.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        bDone = false;
                        bAddServer = true;
                        siServerInfo = frmAddUAServer.ServerInfo;


                        // If the UA dialog already built a server object, it is added to the
                        // computer and reported to the list view at once, without waiting for the
                        // block after the loop.
                        if (frmAddUAServer.m_server != null)
                        {
                            frmAddUAServer.m_server.DiscoverySource = EServer.ServerDiscoveryType.ManualAdd;
                            ManuallyAddServer(compNode as EComputer, frmAddUAServer.m_server);

                            ResourceInfo resInfo = new ResourceInfo("N/A", compNode.UserFriendlyName);
                            resInfo.Source = "OPC Expert";
                            resInfo.MessageLevel = ResourceInfo.Level.Information;
                            resInfo.ErrorCode = 0x87000000;
                            resInfo.Description = "Added " + frmAddUAServer.m_server.UserFriendlyName + " to " +
                                                  (compNode.Tag as Nodes).tnLeftTree.Text;

                            ResourceQueue rq = new ResourceQueue();
                            rq.Enqueue(resInfo);
                            SendMessageToListView(rq);
                        }
                        else
                        {
                            // Without a prebuilt server, the computer is looked up again from the
                            // ServerInfo GUID, which for UA entries holds the endpoint URL.
                            compNode = FindProperComputer(frmAddUAServer.ServerInfo.GUID, false, true);
                        }
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        bDone = false;
                    }
                }
                else if (bHDA)
                {
                    var frmAddHDAServer = new AddHDAServer();
                    var result = frmAddHDAServer.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        bDone = false;
                        bAddServer = true;
                        siServerInfo = frmAddHDAServer.ServerInfo;
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        bDone = false;
                    }
                }
                else if (bAE)
                {
                    var frmAddAEServer = new AddAEServer();
                    var result = frmAddAEServer.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        bDone = false;
                        bAddServer = true;
                        siServerInfo = frmAddAEServer.ServerInfo;
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        bDone = false;
                    }
                }
                else if (bModbus)
                {
                    // The ProgIDs of the computer's existing Modbus master servers are collected
                    // and handed to the dialog. The computer needs at least one IP address,
                    // because First throws on an empty sequence.
                    var exModbusServers = new List<string>();

                    foreach (var s in (compNode as EComputer).Servers.Where(s => s is ModbusMasterServer))
                        exModbusServers.Add((s as ModbusMasterServer).ProgID);

                    /* a host wasn't found, so we need to show the modbus modal here */
                    var frmAddModbusServer = new AddModbusMasterServer(exModbusServers,
                        (compNode as EComputer).IPAddresses.First());
                    // The Modbus branch never sets bAddServer. The server is added inside this
                    // branch, and the block after the loop is skipped.
                    var result = frmAddModbusServer.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        bDone = false;
                        // A candidate server is built from the name entered in the dialog only to
                        // compare its identifier with those of the computer's existing servers. If
                        // a match exists, nothing is added.
                        var mServ = new ModbusMasterServer(compNode as EComputer, frmAddModbusServer.ServerName);

                        /* http://stackoverflow.com/questions/4093219/check-if-element-exists-already-in-an-observablecollec */
                        if ((compNode as EComputer).Servers.Where(s => s.GetIdentifier()
                            .Equals(mServ.GetIdentifier())).Any())
                        {
                        }
                        else
                        {
                            // The dialog fills in the remaining Modbus settings through the ref
                            // parameter before the server is attached to the computer.
                            frmAddModbusServer.PopulateModbusMasterServer(ref mServ);
                            mServ.DiscoverySource = EServer.ServerDiscoveryType.ManualAdd;
                            ManuallyAddServer(compNode as EComputer, mServ);

                            var resInfo = new ResourceInfo("N/A", compNode.UserFriendlyName);
                            resInfo.Source = "OPC Expert";
                            resInfo.MessageLevel = ResourceInfo.Level.Information;
                            resInfo.ErrorCode = 0x87000000;
                            resInfo.Description = "Added " + mServ.UserFriendlyName + " to " +
                                                  (compNode.Tag as Nodes).tnLeftTree.Text;

                            var rq = new ResourceQueue();
                            rq.Enqueue(resInfo);
                            SendMessageToListView(rq);
                        }
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        bDone = false;
                    }
                    siServerInfo = new ServerInfo {Type = ServerType.Modbus};
                }
                else if (bAmazonWebServices)
                {
                    using (var addAmazonServer = new AddAmazonServer())
                    {
                        addAmazonServer.PublisherServer = false;
                        var result = addAmazonServer.ShowDialog();
                        if (result == DialogResult.OK)
                        {
                            bDone = false;
                            bAddServer = true;
                            siServerInfo = addAmazonServer.ServerInfo;
                            // The host is the text before the first ':' of the ProgID;
                            // "hostA:8883" gives "hostA". The server then goes to the computer
                            // found for that host rather than the selected one.
                            var hostNameOrIp = siServerInfo.ProgID.Split(':').FirstOrDefault();
                            compNode = FindProperComputer(hostNameOrIp, true, false);
                        }
                        else if (result == DialogResult.Cancel)
                        {
                            bDone = false;
                        }
                    }
                }
                else if (bRestApi)
                {
                    using (var addRestServer = new AddRestAPIServer(compNode as EComputer))
                    {
                        if (addRestServer.ShowDialog() == DialogResult.OK)
                        {
                            bDone = false;
                            bAddServer = true;
                            siServerInfo = addRestServer.ServerInfo;
                            // For REST servers the host comes from the "HostAddress" option. The
                            // else branch also ends the loop for any non-OK result, not only
                            // Cancel.
                            compNode = FindProperComputer(siServerInfo.NewOptions["HostAddress"], true, false);
                        }
                        else
                        {
                            bDone = false;
                        }
                    }
                }
                else if (bMQTTSubscriber)
                {
                    // The MQTT dialog receives the known servers loaded for this computer's browse
                    // path along with the computer itself.
                    using (var addMqttServer = new AddMqttServer(compNode as EComputer, false,
                        Utilities.LoadKnownOPCServers((compNode as EComputer).BrowsePath, true)))
                    {
                        var result = addMqttServer.ShowDialog();
                        if (result == DialogResult.OK)
                        {
                            bDone = false;
                            bAddServer = true;
                            siServerInfo = addMqttServer.ServerInfo;
                            // As with the Amazon servers, the text before the first ':' of the
                            // ProgID picks the computer the subscriber is attached to.
                            var hostNameOrIp = addMqttServer.ServerInfo.ProgID.Split(':').FirstOrDefault();
                            compNode = FindProperComputer(hostNameOrIp, true, false);
                        }
                        else if (result == DialogResult.Cancel)
                        {
                            bDone = false;
                        }
                    }
                }
                else if (bOpcDaXml)
                {
                    using (var addXmlServer = new AddOpcDaXmlServer(compNode as EComputer))
                    {
                        var result = addXmlServer.ShowDialog();
                        if (result == DialogResult.OK)
                        {
                            bDone = false;
                            bAddServer = true;
                            siServerInfo = addXmlServer.ServerInfo;
                            // The DA XML ProgID must be an absolute URI; its Host part selects the
                            // computer, and a malformed value makes the Uri constructor throw.
                            var hostNameOrIp = new Uri(addXmlServer.ServerInfo.ProgID).Host;
                            compNode = FindProperComputer(hostNameOrIp, true, false);
                        }
                        else if (result == DialogResult.Cancel)
                        {
                            bDone = false;
                        }
                    }
                }
                else
                {
                    // When no flag is set, the loop ends and an error is logged, so no server is
                    // added.
                    bDone = false;
                    LogTrace.WriteError("21030830 - The server trying to be added is an unknown server.");
                }
            } while (bDone);

            /* if the user has finished the modal, create a new server object and populate the tree and the resource monitor */
            if (bAddServer)
            {
                /* http://stackoverflow.com/questions/11010010/treeview-scroll-to-node */
                if (LastFocused == eFocused.RightTree)
                    tvRightTree.SelectedNode.EnsureVisible();
                else
                    tvLeftTree.SelectedNode.EnsureVisible();

                // The server is built for the computer chosen above, which for several types may
                // differ from the tree's selected computer.
                var rServ = CreateServerFromServerInfo(compNode as EComputer, siServerInfo);
                rServ.DiscoverySource = EServer.ServerDiscoveryType.ManualAdd;
                // Identifiers are compared after ToLower, so "ABC" and "abc" count as the same
                // server. A match produces a warning in the list view and a log entry instead of
                // an addition.
                if ((compNode as EComputer).Servers
                    .Any(s => s.GetIdentifier().ToLower().Equals(rServ.GetIdentifier().ToLower())))
                {
                    var resInfo = new ResourceInfo("N/A", compNode.UserFriendlyName);
                    resInfo.Source = "OPC Expert";
                    resInfo.MessageLevel = ResourceInfo.Level.Warning;
                    resInfo.ErrorCode = 0x87000000;
                    resInfo.Description = "Unable to add " + rServ.UserFriendlyName + " to " +
                                          (compNode.Tag as Nodes).tnLeftTree.Text +
                                          "\r\nA server with the same information as " + rServ.UserFriendlyName +
                                          " has already been browsed on " + (compNode.Tag as Nodes).tnLeftTree.Text;

                    var rq = new ResourceQueue();
                    rq.Enqueue(resInfo);
                    SendMessageToListView(rq);
                    LogTrace.WriteInfo("Unable to add " + rServ.UserFriendlyName + " to " +
                                       (compNode as EComputer).BrowsePath +
                                       " as a server with the same credentials already exists");
                }
                else
                {
                    // A new identifier is registered through ManuallyAddServer and then reported
                    // to the list view as an information message.
                    ManuallyAddServer(compNode as EComputer, rServ);

                    var resInfo = new ResourceInfo("N/A", compNode.UserFriendlyName);
                    resInfo.Source = "OPC Expert";
                    resInfo.MessageLevel = ResourceInfo.Level.Information;
                    resInfo.ErrorCode = 0x87000000;
                    resInfo.Description = "Added " + rServ.UserFriendlyName + " to " +
                                          (compNode.Tag as Nodes).tnLeftTree.Text;

                    var rq = new ResourceQueue();
                    rq.Enqueue(resInfo);
                    SendMessageToListView(rq);
                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Attaches an already built server to a computer. In order, it adds the server to the
        /// computer's Servers collection, hooks up its resource node and tree node, marks the
        /// computer as having servers and updates the view filter. It then starts endpoint
        /// discovery for UA and Xi servers, writes the XML cache, and finally expands the
        /// computer's left-tree node if it has children.
        /// </summary>
        private void ManuallyAddServer(EComputer _Comp, EServer rServ)
        {
            /* add the server to the computer */
            _Comp.Servers.Add(rServ);

            /* Adds hte ResourceEventHandler to the Server's Subscriptions.Items_ItemAdded */
            AddResourceNode(rServ);

            /* add a treenode to the computer node */
            AddTreeNode((Resource) rServ);

            /* if the server is found on the computer, then we need to show the server when clicking it */
            if (_Comp.State != EComputer.ComputerState.ServerArePresent)
                _Comp.State = EComputer.ComputerState.ServerArePresent;

            /* show the server type (sync) */
            ShowServerType(rServ);

            /* if the server is a UA or a Xi server, then we need to go and populate the end point and then see if the server is still there */
            if (rServ is XiServer || rServ is UAServer)
            {
                /* need to do some threading here so that we can get the app started */
                var backgroundThread = new BackgroundWorker();
                // Only DoWork is attached here, so discovery results are handled inside
                // BackgroundThread_Work itself.
                backgroundThread.DoWork += BackgroundThread_Work;
                // The argument list holds the DiscoverEndPoints selector followed by the server
                // whose endpoints are looked up.
                var paramList = new List<object>();
                paramList.Add(new MethodToPerform(Method.DiscoverEndPoints));
                paramList.Add(rServ);
                backgroundThread.RunWorkerAsync(paramList);

                AddServerToXMLCache(rServ);
            }

            /* add to our XML file, if needed */
            AddServerToXMLCache(rServ);

            /* goes and expands (if need be) to see changes */
            if ((_Comp.Tag as Nodes).tnLeftTree.FirstNode != null)
            {
                (_Comp.Tag as Nodes).tnLeftTree.EnsureVisible();
                (_Comp.Tag as Nodes).tnLeftTree.Expand();
            }
        }

        /// <summary>
        /// Builds the EServer that matches serverInfo.Type, and for the COM-based types it fills in
        /// a missing ProgID or CLSID first. Types with no case, and _ALL, throw
        /// NotImplementedException. The Redundant case returns null.
        /// </summary>
        private EServer CreateServerFromServerInfo(EComputer host, ServerInfo serverInfo)
        {
            EServer server = null;

            switch (serverInfo.Type)
            {
                // Each single DA version and the listed combinations of version flags all lead to
                // the same OPC DA server setup.
                case ServerType.DA1:
                case ServerType.DA2:
                case ServerType.DA1 | ServerType.DA2:
                case ServerType.DA3:
                case ServerType.DA2 | ServerType.DA3:
                case ServerType.DA:
                    // "localhost" in the stored GUID text is replaced with the host's name, and
                    // the value is normalised to the braced "B" format, for example
                    // "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}".
                    serverInfo.GUID = new Guid(serverInfo.GUID.ToString().Replace("localhost", host.UserFriendlyName))
                        .ToString("B");

                    var DA = Guid.Empty;
                    /* http://msdn.microsoft.com/en-us/library/hh873194.aspx */
                    if (serverInfo.ProgID == "")
                    {
                        // With an empty ProgID, the ProgID is read back from the CLSID through
                        // ProgIDFromCLSID.
                        var guid = new Guid(serverInfo.GUID);
                        Interfaces.ProgIDFromCLSID(ref guid, out var ProgID);
                        serverInfo.ProgID = ProgID;
                    }

                    // With no GUID, the CLSID is resolved from the ProgID on the host named by
                    // UserFriendlyName. throwOnError is true, so a lookup failure is caught and
                    // logged, and DA stays Guid.Empty.
                    if (string.IsNullOrEmpty(serverInfo.GUID))
                        try
                        {
                            // Type.GetTypeFromProgID with a server name looks up the class
                            // registration on that machine rather than locally.
                            var ComType = Type.GetTypeFromProgID(serverInfo.ProgID, host.UserFriendlyName, true);
                            DA = ComType.GUID;
                            serverInfo.GUID = DA.ToString();
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("14112401 - " + ex.Message);
                        }
                    else
                        DA = new Guid(serverInfo.GUID);

                    // The braces are stripped because the URL below adds its own around the GUID.
                    serverInfo.GUID = serverInfo.GUID.TrimEnd('}');
                    serverInfo.GUID = serverInfo.GUID.TrimStart('{');

                    var _DAURL = new Opc.URL("opcda://" + host.BrowsePath + "/" + serverInfo.ProgID + "/{" +
                                             serverInfo.GUID + "}");
                    var _DAServer = new Opc.Da.Server(new OpcCom.Factory(), _DAURL);
                    _DAServer.sProgId = serverInfo.ProgID;
                    _DAServer.gClsid = DA;
                    _DAServer.Description = serverInfo.Description;
                    server = new OPCServer(host, _DAServer);
                    break;
                case ServerType.AE:
                    serverInfo.GUID = new Guid(serverInfo.GUID.ToString().Replace("localhost", host.UserFriendlyName))
                        .ToString("B");

                    var AE = Guid.Empty;
                    /* http://msdn.microsoft.com/en-us/library/hh873194.aspx */
                    if (serverInfo.ProgID == "")
                    {
                        var guid = new Guid(serverInfo.GUID);
                        Interfaces.ProgIDFromCLSID(ref guid, out var ProgID);
                        serverInfo.ProgID = ProgID;
                    }

                    if (string.IsNullOrEmpty(serverInfo.GUID))
                        try
                        {
                            var ComType = Type.GetTypeFromProgID(serverInfo.ProgID, host.UserFriendlyName, true);
                            AE = ComType.GUID;
                            serverInfo.GUID = AE.ToString();
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("14112401 - " + ex.Message);
                        }
                    else
                        AE = new Guid(serverInfo.GUID);

                    serverInfo.GUID = serverInfo.GUID.TrimEnd('}');
                    serverInfo.GUID = serverInfo.GUID.TrimStart('{');

                    var _AEURL = new Opc.URL("opcae://" + host.BrowsePath + "/" + serverInfo.ProgID + "/{" +
                                             serverInfo.GUID + "}");
                    var _AEServer = new Opc.Ae.Server(new OpcCom.Factory(), _AEURL);
                    _AEServer.sProgId = serverInfo.ProgID;
                    _AEServer.gClsid = AE;
                    server = new AEServer(host, _AEServer);
                    break;
                case ServerType.HDA:
                    serverInfo.GUID = new Guid(serverInfo.GUID.ToString().Replace("localhost", host.UserFriendlyName))
                        .ToString("B");

                    var HDA = Guid.Empty;
                    /* http://msdn.microsoft.com/en-us/library/hh873194.aspx */
                    if (serverInfo.ProgID == "")
                    {
                        var guid = new Guid(serverInfo.GUID);
                        Interfaces.ProgIDFromCLSID(ref guid, out var ProgID);
                        serverInfo.ProgID = ProgID;
                    }

                    if (string.IsNullOrEmpty(serverInfo.GUID))
                        try
                        {
                            var ComType = Type.GetTypeFromProgID(serverInfo.ProgID, host.UserFriendlyName, true);
                            HDA = ComType.GUID;
                            serverInfo.GUID = HDA.ToString();
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("14112401 - " + ex.Message);
                        }
                    else
                        HDA = new Guid(serverInfo.GUID);

                    // HDA does not strip braces from serverInfo.GUID. It formats the parsed Guid
                    // instead, and Guid.ToString() gives the unbraced form, so the URL still has
                    // one pair of braces.
                    var _HDAURL = new Opc.URL("opchda://" + host.BrowsePath + "/" + serverInfo.ProgID + "/{" +
                                              HDA.ToString() + "}");
                    var _HDAServer = new Opc.Server(new OpcCom.Factory(), _HDAURL);
                    _HDAServer.sProgId = serverInfo.ProgID;
                    _HDAServer.gClsid = HDA;
                    _HDAServer.Description = serverInfo.Description;
                    server = new HDAServer(host, _HDAServer);
                    break;
                case ServerType.DAXML:
                    server = new OpcXmlServer(host, serverInfo.ProgID);
                    break;
                case ServerType.UA:
                    //this will indirectly add itself to the XML cache through DiscoverServerEndPoints in the AddServer function
                    server = SetupUaServer(host, serverInfo);
                    break;
                case ServerType.Xi:
                    // For Xi, "localhost" in the discovery URL is replaced with the host's browse
                    // path before the server is set up.
                    serverInfo.GUID = serverInfo.GUID.Replace("localhost", host.BrowsePath);
                    server = SetupXiServer(host, serverInfo);
                    break;
                case ServerType.Modbus:
                    // The Modbus server is named from host.ToString(), not from the ServerInfo.
                    server = new ModbusMasterServer(host, host.ToString());
                    break;
                case ServerType.Redundant:
                    break;
                case ServerType.SQL:
                    var sqlServ = new SQLArchiveServer(host, serverInfo.ProgID, serverInfo.GUID, null, true);
                    server = sqlServ;
                    break;
                case ServerType.MQTTPublisher:
                    var mqttPubServ = new MqttServerPublisher(host, serverInfo.ProgID, serverInfo.NewOptions);
                    server = mqttPubServ;
                    break;
                case ServerType.MQTTSubscriber:
                    var mqttSubServ = new MqttServerSubscriber(host, serverInfo.ProgID, serverInfo.NewOptions);
                    server = mqttSubServ;
                    break;
                case ServerType.RestAPI:
                    server = new RestApiServer(host, serverInfo.ProgID, serverInfo.NewOptions);
                    break;
                case ServerType.CSV:
                    var resCsvSettings = new CSVSettings {FilePath = serverInfo.ProgID};
                    server = new CSVBundleServer(host, Path.GetFileNameWithoutExtension(serverInfo.ProgID),
                        resCsvSettings);
                    break;
                // _ALL is a combination, not a concrete type, so it shares the throwing default
                // case.
                case ServerType._ALL:
                default:
                    throw new NotImplementedException(serverInfo.Type + " isn't implemented");
            }

            return server;
        }

        /// <summary>
        /// Builds a UA server whose discovery URL and endpoint URL both come from entry.GUID.
        /// </summary>
        private EServer SetupUaServer(EComputer host, ServerInfo entry)
        {
            string serverName = null;
            // The placeholder "<Use Default>" or an empty description falls back to the URL as the
            // display name.
            if (entry.Description == "<Use Default>" || string.IsNullOrEmpty(entry.Description))
                serverName = entry.GUID;
            else
                serverName = entry.Description;

            var appDescription = new ApplicationDescription();
            appDescription.DiscoveryUrls = new StringCollection();
            // The URL becomes the only discovery URL of the application description the UAServer
            // is created from.
            appDescription.DiscoveryUrls.Add(entry.GUID);
            appDescription.ApplicationName = new LocalizedText(serverName);

            var resOpcServer = new UAServer(host, appDescription);
            resOpcServer.SetUrl(entry.GUID);

            return resOpcServer;
        }

        /// <summary>
        /// Builds an Xi server from a ServerEntry whose discovery URL is entry.GUID. The display
        /// name follows the same "&lt;Use Default&gt;" fallback as SetupUaServer.
        /// </summary>
        private EServer SetupXiServer(EComputer host, ServerInfo entry)
        {
            var sEntry = new ServerEntry();
            sEntry.ServerDescription = new ServerDescription();
            if (entry.Description == "<Use Default>" || string.IsNullOrEmpty(entry.Description))
                sEntry.ServerDescription.ServerName = entry.GUID;
            else
                sEntry.ServerDescription.ServerName = entry.Description;
            sEntry.ServerDescription.ServerDiscoveryUrl = entry.GUID;

            var s = new XiServer(host, sEntry);

            return s;
        }

        /// <summary>
        /// Makes sure the new server's kind is included in the tree filter. It sets the matching
        /// BrowseType bit and checks the matching menu item, so a newly added server is not hidden
        /// by the current view.
        /// </summary>
        private void ShowServerType(EServer server)
        {
            if (server is UAServer)
            {
                // Testing before OR-ing leaves the other bits untouched; OR-ing an already set bit
                // would change nothing anyway.
                if ((ServerView & EComputer.BrowseType.UA) == 0)
                    ServerView |= EComputer.BrowseType.UA;
                TSMI_ShowUAServers.Checked = true;
            }
            else if (server is XiServer)
            {
                if ((ServerView & EComputer.BrowseType.Xi) == 0)
                    ServerView |= EComputer.BrowseType.Xi;
                TSMI_ShowXiServers.Checked = true;
            }
            else if (server is OPCServer)
            {
                if ((ServerView & EComputer.BrowseType.DA) == 0)
                    ServerView |= EComputer.BrowseType.DA;
                TSMI_ShowDAServers.Checked = true;
            }
            else if (server is AEServer)
            {
                if ((ServerView & EComputer.BrowseType.AE) == 0)
                    ServerView |= EComputer.BrowseType.AE;
                TSMI_ShowAandEServers.Checked = true;
            }
            else if (server is HDAServer)
            {
                if ((ServerView & EComputer.BrowseType.HDA) == 0)
                    ServerView |= EComputer.BrowseType.HDA;
                TSMI_ShowHDAServers.Checked = true;
            }
            else if (server is SQLArchiveServer)
            {
                if ((ServerView & EComputer.BrowseType.SQL) == 0)
                    ServerView |= EComputer.BrowseType.SQL;
                TSMI_ShowSQLServers.Checked = true;
            }
            else if (server is CSVBundleServer)
            {
                if ((ServerView & EComputer.BrowseType.CSV) == 0)
                    ServerView |= EComputer.BrowseType.CSV;
                TSMI_ShowCSVServers.Checked = true;
            }
            else if (server is MqttServerSubscriber)
            {
                if ((ServerView & EComputer.BrowseType.MQTT) == 0)
                    ServerView |= EComputer.BrowseType.MQTT;
                TSMI_ShowMQTTServers.Checked = true;
            }


            // ShowServers runs for every server, including kinds with no branch above such as REST
            // or Modbus, for which ServerView is passed on unchanged.
            ShowServers(ServerView);
        }

        /* You need to add the events into more than one function, so I'm putting in its own function to simply it all */
        private void AddListViewProperties(ListView destination)
        {
            // When running as a service there is no visible list view to configure, so nothing is
            // changed.
            if (RunningasService)
                return;

            destination.AllowDrop = true;
            /* Connect up the icon columns and settings */
            var trigger = (ColumnHeader) Alarm.Clone();
            trigger.Text = "Trigger";

            // Every column is a clone of a template header, so each list view gets its own header
            // objects instead of sharing the template ones.
            destination.Columns.AddRange(new[]
            {
                (ColumnHeader) m_Icon.Clone(),
                (ColumnHeader) Status.Clone(),
                trigger,
                (ColumnHeader) ComputerName.Clone(),
                (ColumnHeader) ServerName.Clone(),
                (ColumnHeader) Item_ID.Clone(),
                (ColumnHeader) Item_Name.Clone(),
                (ColumnHeader) Value.Clone(),
                (ColumnHeader) TimeStamp_Source.Clone(),
                (ColumnHeader) Quality.Clone(),
                (ColumnHeader) Update_Rate.Clone(),
                (ColumnHeader) Data_Type.Clone(),
                (ColumnHeader) Update_Count.Clone()
            });

            destination.ContextMenuStrip = cmsRightClick;
            destination.Dock = DockStyle.Fill;
            destination.FullRowSelect = true;
            destination.Location = new Point(3, 3);
            destination.Name = destination.Name;
            destination.Size = new Size(688, 296);
            destination.SmallImageList = imIcons;
            destination.TabIndex = 2;
            destination.UseCompatibleStateImageBehavior = false;
            destination.View = View.Details;
            // In virtual mode the list view holds no items itself. Rows are requested through
            // RetrieveVirtualItem, and VirtualListSize starts at 0 until rows are available.
            destination.VirtualMode = true;
            destination.VirtualListSize = 0;
            destination.RetrieveVirtualItem += lv_RetrieveVirtualListViewItem;
            destination.SearchForVirtualItem += lv_SearchForVirtualListViewItem;
            destination.DragEnter += lvRealTimeItems_DragEnter;
            destination.DragOver += lvSubscribedItems_DragOver;
            destination.DragLeave += lvSubscribedItems_DragLeave;
            destination.MouseDoubleClick += lvSubscribedItems_MouseDoubleClick;
            destination.KeyDown += ListView_KeyDown;

            // DoubleBuffered is a protected Control property, so reflection is used to turn it on
            // for a list view created outside its own class, which cuts flicker on frequent
            // updates.
            destination.GetType().GetProperty("DoubleBuffered",
                    BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(destination, true, null);
        }

        #endregion
    }
}
