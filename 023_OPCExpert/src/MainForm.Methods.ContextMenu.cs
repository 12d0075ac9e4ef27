/*
 * Rebuilds the main form's right-click context menu for whatever is currently selected. Every
 * entry is first hidden, and then only the entries that fit the selection are shown, relabelled,
 * checked and given a Tag. A call from a worker thread is re-sent to the UI thread through the
 * tree view's Invoke. A single non-null resource is handled by its kind (network, computer,
 * server, folder, item) and then by its state. Two or more resources go through a pass that
 * gathers flags over the items and shows only the actions that fit the whole set. Many entries
 * store a server, a UAServerManager, a pair or a list in their Tag for their click handlers, and
 * the Connect drop-down is rebuilt as a separate strip on each build.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceModel.Description;

using System.ServiceProcess;
using System.Windows.Forms;
using CommonInterfaces;
using Expert_Server_Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using QRCoder;
using Resources;
using Resources.InterProcess;
using Resources.InterProcess_Resources;
using EItem = Resources.EItem;
using OPCServer = Resources.OPCServer;

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        #region Functions

        #region ContextMenu
        /// <summary>
        /// Returns false when the call had to be marshalled, when the selection holds an XML item,
        /// and on some early exits further down; every other path ends with true. The menu state it
        /// leaves behind lasts until the next call, because visibility, text, checks and Tags are
        /// only ever overwritten here, never restored.
        /// </summary>
        public bool UpdateToolStripAndRightClick(List<Resource> RList)
        {
            // Controls may only be touched on the thread that created them. A call from another
            // thread re-enters this method on the UI thread through Invoke on the tree view and
            // waits for it to finish.
            if (tvLeftTree.InvokeRequired)
            {
                // The delegate points back at this same method, so the UI-thread run does the real
                // work. Its boolean result is discarded, and this call always reports false.
                delboolResourceList dmeth = UpdateToolStripAndRightClick;
                tvLeftTree.Invoke(dmeth, RList);
                return false;
            }

            // Hiding the strip and resetting every entry gives each build a blank start. An entry
            // shown for the previous selection stays hidden unless a branch below turns it on
            // again, so the branches mostly switch entries on and set Visible to false only to
            // override an earlier choice in the same build.
            cmsRightClick.Hide();
            foreach (ToolStripItem tsItem in cmsRightClick.Items)
            {
                // Items hosted on a drop-down also have their own sub-items hidden, one level
                // deep. Sub-items nested deeper keep whatever visibility they already had.
                if (tsItem.IsOnDropDown)
                {
                    ToolStripMenuItem tsmDropDown = tsItem as ToolStripMenuItem;
                    var dropDownItems = tsmDropDown.DropDownItems;
                    foreach (ToolStripItem dropDownItem in dropDownItems)
                    {
                        dropDownItem.Visible = false;
                    }
                }

                tsItem.Visible = false;
            }

            // With the New command disabled, the menu stays fully hidden and true is returned. A
            // null list also ends with everything hidden and true, by skipping the whole block
            // below.
            if (!TSMI_New.Enabled) { return true; }
            if (RList != null)
            {
                // An XML item anywhere in the selection, whether it is alone or among many, ends
                // the build with every entry hidden and a false result.
                if (RList.Exists(r => (r is XMLItem)))
                {
                    return false;
                }
                // The copy commands follow where focus last was, not the resource kind, so here
                // they appear for any selection made in the item list. The multi-selection branch
                // below shows them again regardless of focus.
                if (LastFocused == eFocused.ItemListView)
                {
                    TSMI_Copy.Visible = true;
                    TSMI_CopyConfig.Visible = true;
                    TSMI_CopyCSV.Visible = true;
                }



                // The REST API menus are offered only when every selected resource is an item and
                // the REST API UA service is registered in UaServices.
                if (RList.All(i => i is EItem) && UaServices.ContainsKey(@"OPC Expert Rest API UA Server"))
                {
                    List<EItem> ItemList = RList.Cast<EItem>().ToList();
                    // The items must share one computer, which is checked by comparing each item's
                    // computer BrowsePath with the first item's. For example, two items under the
                    // same computer path pass, while a single item from a second computer keeps
                    // the whole REST API menu hidden.
                    EComputer commonComputer = ItemList.FirstOrDefault().Server.Computer;
                    bool sameComputer = ItemList.All(i => i.Server.Computer.BrowsePath == commonComputer.BrowsePath);
                    if (sameComputer)
                    {
                        // The item list goes into the parent's Tag for the command handlers. The
                        // three URL submenus are filled by the same helper and differ only in the
                        // query prefix passed to it, while the snippet submenus use their own
                        // helper.
                        TSMI_RestApiCommand_MainMenu.Visible = true;
                        TSMI_RestApiCommand_MainMenu.Tag = ItemList;
                        Enable_RestApiCommandMenuItems(ItemList);
                        AddRestApi_UrlMenuSubItems(TSMI_RestApi_Url_ReadMenu, @"read?");
                        AddRestApi_UrlMenuSubItems(TSMI_RestApi_Url_SubscribeMenu, @"subscribe?");
                        AddRestApi_UrlMenuSubItems(TSMI_RestApi_Url_WriteMenu, @"write?");
                        AddRestApi_SnippetMenuSubItems(TSMI_RestApi_Snippet_ReadMenu);
                        AddRestApi_SnippetMenuSubItems(TSMI_RestApi_Snippet_WriteMenu);
                    }
                }

                // This is the single-selection path. It needs a non-null first element and exactly
                // one resource; every other case, including a null first element, falls to the
                // multi-selection branch at the end.
                if (RList[0] != null && RList.Count == 1)
                {
                    // A resource that is not an item and is still being browsed or troubleshot is
                    // given only Stop Browsing. The method then leaves at once, so nothing that
                    // depends on a settled tree is offered.
                    if ((RList[0].BState == Resource.BaseState.Waiting || RList[0].BState == Resource.BaseState.TroubleShooting) &&
                        !(RList[0] is EItem))
                    {
                        TSMI_StopBrowsing.Visible = true;
                        return true;
                    }

                    // Refresh is the default for a single resource. Later branches for
                    // disconnected computers, reconnecting servers and items switch it off again.
                    TSMI_Refresh.Visible = true;
                    // Enable_TSMI_ServerConfiguration decides whether configuration applies to
                    // this resource and passes back its UAServerManager. The entry keeps that
                    // manager in its Tag for the click handler.
                    if (Enable_TSMI_ServerConfiguration(RList[0], out UAServerManager ServerInformation))
                    {
                        TSMI_ServerConfiguration.Enabled = true;
                        TSMI_ServerConfiguration.Visible = true;
                        TSMI_ServerConfiguration.Tag = ServerInformation;
                    }
                    // The authentication check also yields uaServerInfo. It stays in scope and is
                    // read again further down, when a local UA server's Run As a Service entry
                    // needs a manager. The Tag holds a pair of the selected resource and its
                    // manager.
                    if (EnableAuthenticationManager(RList[0], out UAServerManager uaServerInfo))
                    {
                        TSMI_UserAccessControl.Visible = true;
                        TSMI_AuthenticationManager.Visible = true;
                        TSMI_AuthenticationManager.Tag = new KeyValuePair<Resource, UAServerManager>(RList[0], uaServerInfo);
                        // The OPC Expert accounts entry is visible only when the current Windows
                        // identity belongs to the built-in Administrators role.
                        TSMI_OPCExpertAccounts.Visible = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
                        if (RList[0] is EServer server)
                        {
                            // The Run As a Service entry is relabelled from the manager's
                            // RunningAsService flag, and only when the resource is a server. The &
                            // before a letter marks that letter as the menu mnemonic in WinForms
                            // text.
                            if (uaServerInfo.RunningAsService)
                            {
                                TSMI_RunAsAService.Text = @"&Edit Service Credentials";
                            }
                            else
                            {
                                TSMI_RunAsAService.Text = @"&Run As a Service";
                            }
                        }
                    }
                    else
                    {
                        // The Tag is cleared explicitly, so a pair left over from an earlier
                        // selection cannot reach the handler.
                        TSMI_AuthenticationManager.Visible = false;
                        TSMI_AuthenticationManager.Tag = null;
                    }
                    // A negative MaximumShortcutServer means there is no limit. Otherwise shortcut
                    // entries appear only while the count is below the limit: with a limit of 3, a
                    // count of 2 offers them and a count of 3 does not. Each of the two shortcut
                    // kinds then has its own permission check.
                    if (MaximumShortcutServer < 0 || ShortcutServerCount < MaximumShortcutServer)
                    {
                        if (AllowCreateShortcutServer(RList[0]))
                        {
                            TSMI_AddToShortcutServer.Visible = true;
                        }
                        if (AllowCreateDAShortcutServer(RList[0]))
                            TSMI_AddToDAShortcutServer.Visible = true;
                    }

                    // From here the resource's kind selects exactly one branch: network, computer,
                    // server, folder or item. A kind that matches none of them keeps only the
                    // entries set above.
                    if (RList[0] is ENetwork)
                    {
                        TSMI_AddComputer.Visible = true;
                    }
                    else if (RList[0] is EComputer iComputer)
                    {
                        // A computer that is still browsing or troubleshooting stops here with
                        // only the entries chosen so far, and Diagnostics is not offered.
                        if (RList[0].BState == Resource.BaseState.Waiting || RList[0].BState == Resource.BaseState.TroubleShooting) { return true; }
                        TSMI_Diagnostics.Visible = true;
                        // A disconnected computer loses Refresh and can only be deleted.
                        // Properties appears only when ping statistics exist, which the code
                        // detects by Min and Max both differing from -1.
                        if (iComputer.State == EComputer.ComputerState.Disconnected)
                        {
                            TSMI_Refresh.Visible = false;
                            TSMI_DeleteComputer.Visible = true;
                            if (iComputer.PingStats.Min != -1 && iComputer.PingStats.Max != -1)
                            {
                                TSMI_Properties.Visible = true;
                            }
                        }
                        else
                        {
                            // A reachable computer can take new servers and CSV servers. Only a
                            // remote one also gets Delete and the two import entries, and
                            // Properties always appears in this case.
                            TSMI_AddServer.Visible = true;
                            TSMI_NEWCSVServer.Visible = true;
                            if (iComputer.IsLocal == false)
                            {
                                TSMI_DeleteComputer.Visible = true;
                                TSMI_ImportServers.Visible = true;
                                TSMI_ImportServersViaMQTT.Visible = true;
                            }
                            TSMI_Properties.Visible = true;
                        }

                        // Mimic verification belongs to the local computer, which is stored in the
                        // Tag. Remote computers get the ping and monitoring entries instead.
                        if (iComputer.IsLocal == true)
                        {
                            TSMI_VerifyMimics.Visible = true;
                            TSMI_VerifyMimics.Tag = iComputer;
                        }
                        else
                        {
                            TSMI_PingMenu.Visible = true;

                            // While monitoring is running, only Stop is offered. Otherwise Start,
                            // the port and calculation options, and every sub-item of Start are
                            // made visible, because the reset at the top hid those sub-items
                            // together with their parent.
                            if (iComputer.IsMonitoring)
                            {
                                TSMI_StopMonitoring.Visible = true;
                            }
                            else
                            {
                                TSMI_StartMonitoring.Visible = true;
                                TSMI_SpecifyPort.Visible = true;
                                TSMI_MonitoringCalcToggle.Visible = true;
                                TSMI_MonitoringCalcSeparator.Visible = true;
                                foreach (ToolStripMenuItem item in TSMI_StartMonitoring.DropDownItems)
                                {
                                    item.Visible = true;
                                }
                            }
                        }
                        // A non-null server clipboard offers Paste, and the label depends on the
                        // type of its first element. A server gives Paste server. Items give a
                        // count: three items give Paste 3 items, and one gives Paste item.
                        // Anything else gives Paste to Computer.
                        if (_serverClipboard != null)
                        {
                            TSMI_PasteServerItem.Visible = true;
                            if (_serverClipboard[0] is EServer) TSMI_PasteServerItem.Text = @"&Paste server";
                            else if (_serverClipboard[0] is EItem)
                                if (_serverClipboard.Count() > 1)
                                    TSMI_PasteServerItem.Text = @"&Paste " + _serverClipboard.Count().ToString() + @" items";
                                else
                                    TSMI_PasteServerItem.Text = @"&Paste item";
                            else TSMI_PasteServerItem.Text = @"&Paste to Computer";
                        }

                    }
                    else
                    {
                        var item = RList[0];
                        // These are the server entries. eserver and RList[0] are the same object,
                        // which the code below also casts to EServer in several places.
                        if (item is EServer eserver)
                        {
                            TSMI_BrowseDeep.Visible = true;
                            TSMI_BrowseDeepSubfolders.Visible = true;
                            TSMI_BrowseDeepSubfoldersAndItems.Visible = true;
                            TSMI_CopyServerItem.Visible = true;
                            TSMI_CopyServerItem.Text = @"&Copy Server";
                            // REST API licensing is offered only when
                            // AllowEditRestApiServerLicensingMenu allows it for this server, and
                            // the server itself is kept in the Tag.
                            if (AllowEditRestApiServerLicensingMenu(eserver))
                            {
                                TSMI_EditRestApiServerLicensing.Visible = true;
                                TSMI_EditRestApiServerLicensing.Tag = eserver;
                            }

                            // Unlike the computer case, this test also requires a non-empty
                            // clipboard. Items pasted onto a server use the same count-based
                            // labels, and any other clipboard content, a server included, is
                            // labelled Paste to Server.
                            if (_serverClipboard != null && _serverClipboard.Count() > 0)
                            {
                                TSMI_PasteServerItem.Visible = true;
                                if (_serverClipboard[0] is EItem)
                                    if (_serverClipboard.Count() > 1)
                                        TSMI_PasteServerItem.Text = @"&Paste " + _serverClipboard.Count().ToString() +
                                                                    @" items";
                                    else
                                        TSMI_PasteServerItem.Text = @"&Paste item";
                                else TSMI_PasteServerItem.Text = @"&Paste to Server";
                            }
                            TSMI_Remove.Visible = true;
                            // Several independent tests below can switch on Remove From Registry:
                            // a redundant server, a local classic server, a preinstalled DA
                            // server, or a saved UA file. Any one of them is enough, since none of
                            // them switches the entry off again.
                            if (RList[0] is RedundantServer)
                                TSMI_RemoveServerFromRegistry.Visible = true;
                            // Mimic creation and redundant-server creation are offered only for
                            // servers whose install type is PreInstalled.
                            if (((EServer)RList[0]).InstallType == Utilities.ServerConnectionType.PreInstalled)
                            {
                                TSMI_AddMimic.Visible = true;
                                TSMI_AddRedundantServer.Visible = true;

                            }

                            TSMI_Properties.Visible = true;
                            // The Connect submenu is emptied on every server build. The
                            // disconnected path below refills cms_ConnectOptions and attaches it
                            // as Connect's drop-down for this selection.
                            TSMI_Connect.DropDownItems.Clear();

                            if (((EServer)RList[0]).Computer.IsLocal)
                            {
                                // On the local computer, classic OPC DA, HDA and AE servers can be
                                // removed from the registry.
                                if (((RList[0] as EServer) is OPCServer ||
                                    (RList[0] as EServer) is HDAServer) ||
                                    (RList[0] as EServer) is AEServer)
                                {
                                    TSMI_RemoveServerFromRegistry.Visible = true;
                                }

                                // DataPool.CheckForCacheItem decides whether this server has a
                                // cache entry, and Remove From Cache is offered only when it does.
                                if (DataPool.CheckForCacheItem(RList[0]))
                                    TSMI_RemoveServerFromCache.Visible = true;

                                if (PreinstalledDAServer((RList[0] as EServer)))
                                {
                                    TSMI_RemoveServerFromRegistry.Visible = true;
                                }
                            }
                            else
                            {
                                // A remote MQTT subscriber can have a source broker created only
                                // while UaServices has no MQTT UA Broker entry. The subscriber is
                                // carried in the Tag.
                                if (RList[0] is MqttServerSubscriber mqttServer)
                                {
                                    if (!UaServices.ContainsKey(@"OPC Expert MQTT UA Broker"))
                                    {
                                        TSMI_CreateSourceMqttBroker.Visible = true;
                                        TSMI_CreateSourceMqttBroker.Tag = mqttServer;
                                    }
                                }
                            }

                            //EDIT MIMIC
                            if (((EServer)RList[0]).InstallType != Utilities.ServerConnectionType.Standalone)
                            {
                                // Every install type except Standalone has a mimic to edit, and
                                // the server is carried in the Tag.
                                TSMI_EditMimic.Tag = RList[0];
                                TSMI_EditMimic.Visible = true;
                                // This enumerates every installed service on each menu build; where
                                // there is no service manager to ask (Mono), no such service is installed.
                                ServiceController[] services;
                                try { services = ServiceController.GetServices(); }
                                catch (NotImplementedException) { services = new ServiceController[0]; }
                                // Fix Mimic is offered when no installed service has a ServiceName
                                // equal to the server's Description. The string comparison is
                                // ordinal and case-sensitive, so a service whose name differs only
                                // in letter case still counts as missing.
                                if (services.FirstOrDefault(s => s.ServiceName == eserver.Description) == null)
                                {
                                    TSMI_FixMimic.Tag = RList[0];
                                    TSMI_FixMimic.Visible = true;
                                }
                            }

                            // Servers that implement IJsonTreeViewer can open the JSON tree
                            // viewer, which receives the server through the Tag.
                            if (eserver is Resources.Modals.IJsonTreeViewer)
                            {
                                TSMI_ShowJsonTreeViewer.Visible = true;
                                TSMI_ShowJsonTreeViewer.Tag = eserver;
                            }

                            // Connection state picks one of three paths: connected, retrying but
                            // not connected, or disconnected. Only the disconnected path gets a
                            // Connect submenu.
                            if (((EServer)RList[0]).Connected)
                            {
                                TSMI_Disconnect.Visible = true;
                                // The text is set on every build because the reconnecting path
                                // below relabels this same entry as Stop Reconnecting.
                                TSMI_Disconnect.Text = @"Disco&nnect";
                                TSMI_Reconnect.Visible = true;
                                if ((RList[0] as EServer) is AEServer)
                                {
                                    TSMI_SubscribeAllEvents.Visible = true;
                                }
                                else if (RList[0] is Resources.MqttServerPublisher)
                                {
                                } //do nothing as they are always peering a connection even if disconnected
                                else if (RList[0] is MqttServerSubscriber mqttServerSubscriber)
                                {
                                    // The subscription entries apply only when the subscriber is
                                    // not set to subscribe to everything. In MQTT, # is the
                                    // multi-level wildcard that matches every topic, so Subscribe
                                    // to All Topics is hidden once # is subscribed. The Sparkplug
                                    // B entry is hidden once its namespace followed by /# is
                                    // subscribed.
                                    if (!mqttServerSubscriber.SubscribeToEverything)
                                    {
                                        TSMI_MQTT_SubscribeToTopic.Visible = true;
                                        if (!mqttServerSubscriber.SubscribedTopics.Contains("#"))
                                        {
                                            TSMI_MQTT_SubscribeToAllTopics.Visible = true;
                                        }
                                        if (!mqttServerSubscriber.SubscribedTopics.Contains($"{SparkplugB.Namespace}/#"))
                                        {
                                            TSMI_MQTT_SubscribeToSpbVTopic.Visible = true;
                                        }
                                        // Each manually added topic gets its own item under
                                        // Unsubscribe. A topic whose item cannot be created is
                                        // written to the console and skipped, so the rest of the
                                        // menu still builds. Unsubscribe From All appears whenever
                                        // at least one manual topic exists.
                                        if (mqttServerSubscriber.ManualTopics.Any())
                                        {
                                            TSMI_MQTT_UnsubscribeFromTopic.Visible = true;
                                            foreach (var topic in mqttServerSubscriber.ManualTopics)
                                            {
                                                try
                                                {
                                                    TSMI_MQTT_UnsubscribeFromTopic.DropDownItems.Add(CreateMqttUnsubscribeToolStripMenuItem(topic));
                                                }
                                                catch (Exception e)
                                                {
                                                    Console.WriteLine(e.Message);
                                                }
                                            }
                                            TSMI_MQTT_UnsubscribeToFromAllTopics.Visible = true;
                                        }
                                    }

                                    // A connected MQTT subscriber can import servers, with the
                                    // subscriber in the Tag. The same assignment is repeated
                                    // further down for any subscriber that reaches that point,
                                    // connected or not.
                                    TSMI_ImportServersViaMQTT.Tag = mqttServerSubscriber;
                                    TSMI_ImportServersViaMQTT.Visible = true;

                                }
                                else if (RList[0] is CSVBundleServer)
                                {
                                    // The playback window for a CSV bundle server receives the
                                    // server through the Tag.
                                    TSMI_CSVPlaybackWindow.Visible = true;
                                    TSMI_CSVPlaybackWindow.Tag = RList[0];
                                }
                                else if (RList[0] is SQLArchiveServer) { }
                                else if (RList[0] is ExcelServer)
                                {
                                }
                                else if (RList[0] is OPCServer)
                                {
                                    // A connected DA server can add items, export items and pick a
                                    // connect type from the DA Connect Type menu.
                                    TSMI_AddItem.Visible = true;
                                    TSMI_ExportItems.Visible = true;
                                    //DA Connect Type
                                    TSMI_DAConnectTypeMenu.Visible = true;
                                    TSMI_DAConnectTypeNoBrowse.Visible = true;
                                    TSMI_DAConnectTypeStanderd.Visible = true;
                                    TSMI_DAConnectType100Elements.Visible = true;
                                    TSMI_DAConnectTypeSingleGroup.Visible = true;
                                    // BrowseElementLimit decides which connect type is checked,
                                    // and exactly one of the four ever is. -1 means No Browse, 2
                                    // means 100 Elements, 1 means Single Group, and any other
                                    // value, for example 0 or 5, means Standard. All four boxes
                                    // are written, so a check left over from another server does
                                    // not survive.
                                    if ((RList[0] as OPCServer).BrowseElementLimit == -1)
                                    {
                                        TSMI_DAConnectTypeNoBrowse.Checked = true;
                                        TSMI_DAConnectTypeStanderd.Checked = false;
                                        TSMI_DAConnectType100Elements.Checked = false;
                                        TSMI_DAConnectTypeSingleGroup.Checked = false;
                                    }
                                    else if ((RList[0] as OPCServer).BrowseElementLimit == 2)
                                    {
                                        TSMI_DAConnectTypeNoBrowse.Checked = false;
                                        TSMI_DAConnectTypeStanderd.Checked = false;
                                        TSMI_DAConnectType100Elements.Checked = true;
                                        TSMI_DAConnectTypeSingleGroup.Checked = false;
                                    }
                                    else
                                    {
                                        TSMI_DAConnectTypeNoBrowse.Checked = false;
                                        TSMI_DAConnectType100Elements.Checked = false;

                                        if ((RList[0] as OPCServer).BrowseElementLimit == 1)
                                        {
                                            TSMI_DAConnectTypeStanderd.Checked = false;
                                            TSMI_DAConnectTypeSingleGroup.Checked = true;
                                        }
                                        else
                                        {
                                            TSMI_DAConnectTypeStanderd.Checked = true;
                                            TSMI_DAConnectTypeSingleGroup.Checked = false;
                                        }
                                    }

                                }
                                else if (RList[0] is HDAServer)
                                {
                                    TSMI_AddItem.Visible = true;
                                }
                                else if (RList[0] is XiServer)
                                {
                                    // Xi servers can monitor and archive alarms and conditions,
                                    // and they can take new items.
                                    TSMI_MonitorAlarmsAndConditions.Visible = true;
                                    TSMI_ArchiveAlarmsAndConditions.Visible = true;
                                    TSMI_AddItem.Visible = true;
                                }
                                else if (RList[0] is EVirtualServer)
                                {
                                }
                                else if (RList[0] is RedundantServer)
                                {
                                    // Only a connected redundant server offers a manual failover.
                                    TSMI_InitiateFailover.Visible = true;
                                }
                                else if (RList[0] is UAServer uaServer)
                                {
                                    TSMI_MonitorAlarmsAndConditions.Visible = true;
                                    TSMI_ArchiveAlarmsAndConditions.Visible = true;
                                    TSMI_AddItem.Visible = true;
                                    // Run As a Service for a UA server comes from one of two
                                    // sources. If the server reports its running-as-service value
                                    // through the settings method, the entry appears only when the
                                    // server is not already a service, and the Tag holds the
                                    // UAServer. If that value cannot be read and the server is
                                    // local, the Tag holds the UAServerManager from the
                                    // authentication check instead, provided there is one. The
                                    // same Tag can therefore hold either type.
                                    if (uaServer.HasServerSettingsMethod)
                                    {
                                        if (uaServer.ApplicationSettings.RunningAsServiceValue(out bool tester))
                                        {
                                            if (!tester)
                                            {
                                                TSMI_RunAsAService.Enabled = true;
                                                TSMI_RunAsAService.Visible = true;
                                                TSMI_RunAsAService.Tag = uaServer;
                                            }



                                        }
                                        else if (uaServer.Computer.IsLocal)
                                        {
                                            if (uaServerInfo != null) //if this is an owned server and has access (can use service control manager calls)
                                            {
                                                //SERVICE CONFIG
                                                TSMI_RunAsAService.Enabled = true;
                                                TSMI_RunAsAService.Visible = true;
                                                TSMI_RunAsAService.Tag = uaServerInfo;//service controller
                                            }
                                        }
                                        // License activation is offered only for an unlicensed
                                        // server whose Description is exactly OPC Expert UA Server
                                        // and whose URL contains /OpcExpert. Both comparisons are
                                        // case-sensitive, and the whole test sits inside the
                                        // settings-method check.
                                        if (!uaServer.LicenseInformation.Licensed)
                                        {
                                            if (uaServer.Description == "OPC Expert UA Server" &&
                                                uaServer.Url.Contains(@"/OpcExpert"))
                                            {
                                                TSMI_ActivateLicense.Enabled = true;
                                                TSMI_ActivateLicense.Visible = true;
                                                TSMI_ActivateLicense.Tag = uaServer;
                                            }

                                        }
                                    }

                                }
                                else if (RList[0] is ModbusMasterServer)
                                {
                                    // Modbus master servers can take new items.
                                    TSMI_AddItem.Visible = true;
                                }
                            }
                            else if (((EServer)RList[0]).IsReconnecting &&
                                     !((EServer)RList[0]).Connected)
                            {
                                // A server that is retrying but not connected offers Stop
                                // Reconnecting, which is the Disconnect entry under a new label,
                                // and the method returns at once. The MQTT import, credential,
                                // restart, service and logging entries below are therefore not
                                // offered.
                                TSMI_Refresh.Visible = false;
                                TSMI_Disconnect.Visible = true;
                                TSMI_Disconnect.Text = @"S&top Reconnecting";
                                return true;
                            }
                            else
                            {
                                // A disconnected server shows Connect. AE, SQL archive and Excel
                                // servers get no connect options, while DA, Xi and UA servers fill
                                // cms_ConnectOptions.
                                TSMI_Connect.Visible = true;

                                if (item is AEServer)
                                {
                                }
                                else if ((item as EServer) is SQLArchiveServer) { }
                                else if (item is ExcelServer)
                                {
                                }
                                else if (RList[0] is OPCServer)
                                {
                                    // The four connect-type entries are made visible here because
                                    // they also serve as the options of the Connect drop-down.
                                    TSMI_DAConnectTypeNoBrowse.Visible = true;
                                    TSMI_DAConnectTypeStanderd.Visible = true;
                                    TSMI_DAConnectType100Elements.Visible = true;
                                    TSMI_DAConnectTypeSingleGroup.Visible = true;
                                    // cms_ConnectOptions is shared across selections and server
                                    // kinds, so it is cleared before being refilled.
                                    cms_ConnectOptions.Items.Clear();
                                    // The connect type is checked by the same mapping as on the
                                    // connected path: -1 means No Browse, 2 means 100 Elements, 1
                                    // means Single Group, and anything else means Standard.
                                    if ((RList[0] as OPCServer).BrowseElementLimit == -1)
                                    {
                                        TSMI_DAConnectTypeNoBrowse.Checked = true;
                                        TSMI_DAConnectTypeStanderd.Checked = false;
                                        TSMI_DAConnectType100Elements.Checked = false;
                                        TSMI_DAConnectTypeSingleGroup.Checked = false;
                                    }
                                    else if ((RList[0] as OPCServer).BrowseElementLimit == 2)
                                    {
                                        TSMI_DAConnectTypeNoBrowse.Checked = false;
                                        TSMI_DAConnectTypeStanderd.Checked = false;
                                        TSMI_DAConnectType100Elements.Checked = true;
                                        TSMI_DAConnectTypeSingleGroup.Checked = false;
                                    }
                                    else
                                    {
                                        TSMI_DAConnectTypeNoBrowse.Checked = false;
                                        TSMI_DAConnectType100Elements.Checked = false;

                                        if ((RList[0] as OPCServer).BrowseElementLimit == 1)
                                        {
                                            TSMI_DAConnectTypeStanderd.Checked = false;
                                            TSMI_DAConnectTypeSingleGroup.Checked = true;
                                        }
                                        else
                                        {
                                            TSMI_DAConnectTypeStanderd.Checked = true;
                                            TSMI_DAConnectTypeSingleGroup.Checked = false;
                                        }
                                    }


                                    // The order in the drop-down is fixed as Standard, Single
                                    // Group, 100 Elements, No Browse, whichever one is checked.
                                    // The strip then replaces Connect's own drop-down.
                                    cms_ConnectOptions.Items.Add(TSMI_DAConnectTypeStanderd);
                                    cms_ConnectOptions.Items.Add(TSMI_DAConnectTypeSingleGroup);
                                    cms_ConnectOptions.Items.Add(TSMI_DAConnectType100Elements);
                                    cms_ConnectOptions.Items.Add(TSMI_DAConnectTypeNoBrowse);
                                    TSMI_Connect.DropDown = cms_ConnectOptions;
                                }
                                else if (RList[0] is XiServer)
                                {
                                    cms_ConnectOptions.Items.Clear();
                                    bool first = true;
                                    // Each endpoint gets one entry, labelled with the binding's
                                    // type name after the last dot. For example,
                                    // System.ServiceModel.NetTcpBinding gives NetTcpBinding. A
                                    // name with no dot is kept whole, because LastIndexOf returns
                                    // -1 and Substring(0) returns the full string.
                                    foreach (ServiceEndpoint endpoint in (RList[0] as XiServer).GetEndpoints())
                                    {
                                        string identifier = endpoint.Binding.GetType().ToString();
                                        identifier = identifier.Substring(identifier.LastIndexOf('.') + 1);
                                        ToolStripMenuItem menuItem;
                                        // Only the first endpoint returned is marked (Default).
                                        // Each entry keeps its binding in the Tag, and every entry
                                        // is handled by TS_EndPoint_Click.
                                        if (first)
                                        {
                                            menuItem = new ToolStripMenuItem(identifier + @" (Default)", null, TS_EndPoint_Click);
                                            first = false;
                                        }
                                        else
                                            menuItem = new ToolStripMenuItem(identifier, null, TS_EndPoint_Click);
                                        menuItem.Tag = endpoint.Binding;
                                        cms_ConnectOptions.Items.Add(menuItem);
                                        cms_ConnectOptions.ShowImageMargin = false;
                                    }
                                    TSMI_Connect.DropDown = cms_ConnectOptions;

                                }
                                else if (item is UAServer server)
                                {
                                    cms_ConnectOptions.Items.Clear();
                                    var endpoints = server.GetEndpoints();
                                    // The pattern matches a null endpoint list as well as an empty
                                    // one. In either case, or when there is no default endpoint,
                                    // the only option is Refresh, and it carries the server in its
                                    // Tag.
                                    if (endpoints is not { Count: > 0 } || server.DefaultEndpoint == null)
                                    {
                                        var refreshMenuItem = new ToolStripMenuItem("Refresh", null, TS_EndPointRefresh_Click);
                                        refreshMenuItem.Tag = server;
                                        cms_ConnectOptions.Items.Add(refreshMenuItem);
                                    }
                                    else
                                    {
                                        // Default, its single sub-item and Custom all carry the
                                        // same default endpoint in their Tags. The sub-item's text
                                        // is the endpoint followed by the identity's DisplayName,
                                        // or by Anonymous when Identity is null.
                                        ConfiguredEndpoint defaultEndpoint = server.DefaultEndpoint;
                                        var defaultMenuItem = new ToolStripMenuItem("Default", null, TS_EndPoint_Click);
                                        defaultMenuItem.Tag = defaultEndpoint;
                                        string defaultEndpointText = defaultEndpoint?.ToString();
                                        if (((RList[0] as UAServer) as UAServer).Identity == null)
                                            defaultEndpointText += @" - Anonymous";
                                        else
                                            defaultEndpointText = defaultEndpointText + @" - " + ((RList[0] as UAServer) as UAServer).Identity.DisplayName;
                                        var specificIdentityMenuItem = new ToolStripMenuItem(defaultEndpointText, null, TS_EndPoint_Click);
                                        specificIdentityMenuItem.Tag = defaultEndpoint;
                                        defaultMenuItem.DropDownItems.Add(specificIdentityMenuItem);
                                        cms_ConnectOptions.Items.Add(defaultMenuItem);

                                        var customMenuItem = new ToolStripMenuItem("Custom", null, TS_CustomEndpoint_Click);
                                        customMenuItem.Tag = defaultEndpoint;
                                        cms_ConnectOptions.Items.Add(customMenuItem);
                                    }
                                    TSMI_Connect.DropDown = cms_ConnectOptions;
                                }
                            }
                            // This applies to every MQTT subscriber that reaches this point,
                            // whatever its connection state.
                            if (RList[0] is MqttServerSubscriber)
                            {
                                TSMI_ImportServersViaMQTT.Visible = true;
                                TSMI_ImportServersViaMQTT.Tag = RList[0] as MqttServerSubscriber;
                            }

                            //save credentials UAServers
                            UAServer ua_server = RList[0] as UAServer;
                            // UA servers get their credential, registry, restart, service and
                            // logging entries here. The SQL archive entries in the else branch are
                            // reached only for servers that are not UA servers.
                            if (ua_server != null)
                            {
                                // Clear Credentials appears only when the server reports saved
                                // credentials.
                                if (ua_server.HasSavedCredentials)
                                {
                                    TSMI_ClearCredentials.Visible = true;
                                }
                                // A saved file entry whose URL matches the server's URL, with both
                                // lowered before comparing, offers Remove From Registry. An entry
                                // with a null URL never matches, because of the null-conditional
                                // operator.
                                if (ExpertConfiguration.Settings.SaveFiles.Exists(f => f.URL?.ToLower() == ua_server.Url.ToLower()))
                                {
                                    if (ExpertConfiguration.Settings.SaveFiles.Exists(f => f.URL?.ToLower() == ua_server.Url.ToLower()))
                                    {
                                        TSMI_RemoveServerFromRegistry.Visible = true;
                                    }
                                    else if (GetShortcutServer(UaServices, ua_server.ProgID) != null)
                                    {
                                        TSMI_RemoveServerFromRegistry.Visible = true;
                                    }
                                }
                                // Restart can be offered in two ways. A remote server with the
                                // settings method gets it with only the UAServer in the Tag. A
                                // local server needs a UAServerManager in UaServices, found under
                                // the server's Description or, for a server described as
                                // OPCExpertUAServer, under the OPC Expert UA Server key.
                                if (!ua_server.Computer.IsLocal && ua_server.HasServerSettingsMethod)
                                {
                                    //RESTART UA SERVER
                                    TSMI_RestartUAServer.Visible = true;
                                    TSMI_RestartUAServer.Tag = ua_server;
                                }
                                else if (ua_server.Computer.IsLocal &&
                                         (UaServices.TryGetValue(ua_server.Description, out UAServerManager service) ||
                                          (UaServices.TryGetValue("OPC Expert UA Server", out service) && ua_server.Description == "OPCExpertUAServer")
                                         ))// if this is an owned server and has access (can use service control manager calls)
                                {
                                    TSMI_RestartUAServer.Visible = true;
                                    // The local restart Tag is a pair of the manager and the
                                    // server. Run As a Service is tagged with the same manager,
                                    // which replaces any Tag set for it earlier in this build.
                                    TSMI_RestartUAServer.Tag = new KeyValuePair<UAServerManager, UAServer>(service, ua_server);

                                    TSMI_RunAsAService.Enabled = true;
                                    TSMI_RunAsAService.Visible = true;
                                    TSMI_RunAsAService.Tag = service;//service controller
                                }

                                // The logging-level choices need a live connection and the
                                // settings method. The server is kept in the parent's Tag for the
                                // four level entries.
                                if (ua_server.Connected && ua_server.HasServerSettingsMethod)
                                {
                                    TSMI_LoggingLevel.Visible = true;
                                    TSMI_LoggingLevel_Error.Visible = true;
                                    TSMI_LoggingLevel_Warning.Visible = true;
                                    TSMI_LoggingLevel_Debug.Visible = true;
                                    TSMI_LoggingLevel_Off.Visible = true;
                                    TSMI_LoggingLevel.Tag = ua_server;
                                }
                            }
                            else if (RList[0] is SQLArchiveServer)
                            {
                                // SQL archive servers that are not UA servers can create SQL
                                // items, either one at a time or several at once.
                                TSMI_CreateSQLItem.Visible = true;
                                TSMI_CreateSQLItems.Visible = true;
                            }
                        }
                        else if (RList[0] is EBranch branch)
                        {
                            if ((RList[0].BState == Resource.BaseState.Waiting || RList[0].BState == Resource.BaseState.TroubleShooting) &&
                                !(RList[0] is EItem))
                            {
                                return false;
                            }

                            // Folders can be browsed deeply to three depths and can show their
                            // Properties. What else they offer depends on the protocol.
                            TSMI_BrowseDeep.Visible = true;
                            TSMI_BrowseDeepSubfolders.Visible = true;
                            TSMI_BrowseDeepSubfoldersAndItems.Visible = true;
                            TSMI_Properties.Visible = true;
                            if (RList[0] is OPCBranch)
                            {
                                // OPC DA folders can take new items and export items, just as a
                                // connected DA server can.
                                TSMI_AddItem.Visible = true;
                                TSMI_ExportItems.Visible = true;
                            }
                            else if (RList[0] is UABranch uABranch)
                            {
                                // A UA folder whose node identifier has HasNotifier as its
                                // reference type offers alarm monitoring and archiving.
                                if (uABranch.NodeIdentifier.ReferenceTypeId == ReferenceTypeIds.HasNotifier)
                                {
                                    TSMI_MonitorAlarmsAndConditions.Visible = true;
                                    TSMI_ArchiveAlarmsAndConditions.Visible = true;
                                }
                                // AllowCreateCalculationDialog decides whether a calculation can
                                // be created here and passes back the UAServer that the entry
                                // keeps in its Tag.
                                if (AllowCreateCalculationDialog(uABranch, out UAServer uaServer))
                                {
                                    TSMI_CreateCalculation.Enabled = true;
                                    TSMI_CreateCalculation.Visible = true;
                                    TSMI_CreateCalculation.Tag = uaServer;
                                }
                            }
                            else if (RList[0] is ModbusMasterBranch)
                            {

                                TSMI_AddItem.Visible = true;
                            }
                        }
                        else if (RList[0] is EItem)
                        {
                            // Virtual items and CSV items cannot be archived or copied from here.
                            if (!(RList[0] is EVirtualItem) && !(RList[0] is CSVItem))
                            {
                                TSMI_Archive.Visible = true;
                                TSMI_CopyServerItem.Visible = true;
                                TSMI_CopyServerItem.Text = @"&Copy Item";
                            }

                            // In the item list view the selection tools appear. From the tree, the
                            // item can be removed instead.
                            if (LastFocused == eFocused.ItemListView)
                            {
                                TSMI_More.Visible = true;
                                TSMI_InvertSelection.Visible = true;
                                TSMI_SaveSelectedItems.Visible = true;

                            }
                            else
                                TSMI_Remove.Visible = true;

                            TSMI_SetAlias.Visible = true;
                            //Trigger
                            if (((EItem)RList[0]).Server.Url
                                .EndsWith(@"/Redundancy", StringComparison.OrdinalIgnoreCase))
                            {
                                // Items on a server whose URL ends in /Redundancy, ignoring case,
                                // use the UA item's RemoteWatchdog instead of the local Watchdog.
                                // If it is active, Disable, Delete and Edit are offered. Otherwise
                                // only Create is offered, and that includes an item that is not a
                                // UAItem.
                                if (RList[0] is UAItem remoteItem && remoteItem.RemoteWatchdog.Active)
                                {
                                    TSMI_Trigger.Visible = true;
                                    TSMI_DisableTrigger.Visible = true;
                                    TSMI_DeleteTrigger.Visible = true;
                                    TSMI_EditTrigger.Visible = true;

                                }
                                else
                                {
                                    TSMI_Trigger.Visible = true;
                                    TSMI_CreateTrigger.Visible = true;
                                }
                            }
                            else if (((EItem)RList[0]).Watchdog
                                .Active)
                            {
                                // Outside the redundancy case the local Watchdog decides. An
                                // active watchdog can be disabled, deleted or edited.
                                TSMI_Trigger.Visible = true;
                                TSMI_DisableTrigger.Visible = true;
                                TSMI_DeleteTrigger.Visible = true;
                                TSMI_EditTrigger.Visible = true;
                            }
                            else if (((EItem)RList[0]).Watchdog
                                .Actions == null || ((EItem)RList[0]).Watchdog
                                .Triggers == null)
                            {
                                // A watchdog missing its Actions or its Triggers counts as having
                                // no trigger. Create is offered only while the item itself is
                                // active, so an inactive item without a trigger gets no trigger
                                // menu at all.
                                if (((EItem)RList[0]).Active)
                                {
                                    TSMI_Trigger.Visible = true;
                                    TSMI_CreateTrigger.Visible = true;
                                }
                            }
                            else
                            {
                                // A complete but inactive trigger can be edited, deleted or
                                // enabled again.
                                TSMI_Trigger.Visible = true;
                                TSMI_EditTrigger.Visible = true;
                                TSMI_DeleteTrigger.Visible = true;
                                if (!((EItem)RList[0]).Watchdog.Active)
                                    TSMI_EnableTrigger.Visible = true;
                            }

                            //Trending
                            ExpertModals.BrowserTrend.EnableTrendToolStripMenuItem(TSMI_Trend, RList.Cast<EItem>().ToList());

                            //HMI
                            EnableHmiMenu(TSMI_HMI, RList.Cast<EItem>().ToList());

                            // Reads need the item to be in any state except Disconnected, and
                            // Unsubscribe needs the item to be active.
                            if (((EItem)RList[0]).State != EItem.ItemState
                                .Disconnected)
                            {
                                TSMI_DeviceRead.Visible = true;
                                TSMI_CacheRead.Visible = true;
                            }
                            if (((EItem)RList[0]).Active)
                            {
                                TSMI_Unsubscribe.Visible = true;
                            }

                            // Exporting data, changing the Modbus target and updating properties
                            // depend on the item's protocol, and only the first matching kind
                            // applies.
                            if (RList[0] is HDAItem || RList[0] is UAItem)
                                TSMI_ExportData.Visible = true;
                            else if (RList[0] is ModbusMasterItem modbusMasterItem)
                                TSMI_ChangeModbusItemTarget.Visible = true;
                            else if (RList[0] is OPCItem)
                                TSMI_UpdateItemProperties.Visible = true;

                            // Virtual items are handled here. One that writes into a destination
                            // item cannot be trended or shown on the HMI, which overrides whatever
                            // the helpers above decided.
                            if (RList[0] is EVirtualItem eVirtualItem)
                            {
                                if (eVirtualItem.DestinationItem != null)
                                {
                                    TSMI_Trend.Visible = false;
                                    TSMI_HMI.Visible = false;
                                }

                                TSMI_EditItem.Visible = true;
                                TSMI_Synchronize.Visible = true;
                                TSMI_Delete.Visible = true;

                                // A manually polled virtual item offers Subscribe and Device Read,
                                // and any other state offers Unsubscribe. Refresh is withdrawn for
                                // virtual items.
                                if (eVirtualItem.State == EItem.ItemState.ManualPoll)
                                {
                                    TSMI_Subscribe.Visible = true;
                                    TSMI_DeviceRead.Visible = true;
                                }
                                else
                                {
                                    TSMI_Unsubscribe.Visible = true;
                                }
                                TSMI_ChangeUpdateRate.Visible = true;
                                TSMI_ChangeMaxAge.Visible = true;
                                TSMI_Refresh.Visible = false;
                                TSMI_Properties.Visible = true;
                            }
                            else if (RList[0] is XMLItem)
                            {
                                TSMI_Properties.Visible = true;
                                TSMI_Delete.Visible = true;
                                TSMI_Refresh.Visible = false;
                            }
                            else
                            {
                                // With an archive setup, both Add to Existing and Add to New
                                // appear. Without one, only Add to New appears.
                                if (ArchiveSetupExists())
                                {
                                    TSMI_AddToExistingArchive.Visible = true;
                                    TSMI_AddToNewArchive.Visible = true;
                                }
                                else
                                    TSMI_AddToNewArchive.Visible = true;
                                TSMI_Properties.Visible = true;
                                // Calculation creation follows the same permission check used for
                                // folders, and the UAServer it passes back is kept in the Tag.
                                if (AllowCreateCalculationDialog((EItem)RList[0], out UAServer uaServer))
                                {
                                    TSMI_CreateCalculation.Enabled = true;
                                    TSMI_CreateCalculation.Visible = true;
                                    TSMI_CreateCalculation.Tag = uaServer;
                                }
                                TSMI_Refresh.Visible = false;
                                TSMI_Delete.Visible = true;
                                // When the item's server is reconnecting, the build stops here
                                // with false. Write, the state-dependent entries and every item
                                // entry below are not offered.
                                if (((EItem)RList[0]).Server.State == EServer.ServerState.Reconnecting)
                                {
                                    TSMI_Refresh.Visible = false;
                                    return false;
                                }
                                // Write is shown by default. The state switch can withdraw it for
                                // subscribed items in the list view.
                                TSMI_Write.Visible = true;
                                // Subscribed items, synchronous or asynchronous, can unsubscribe.
                                // In the list view they also get update-rate and max-age changes.
                                // Write is hidden when the WriteOnlyToWriteable option is on and
                                // the item's properties say it is not writeable.
                                switch (((EItem)RList[0]).State)
                                {
                                    case EItem
                                        .ItemState.Synchronous:
                                    case EItem
                                        .ItemState.Asynchronous:
                                        if (LastFocused == eFocused.ItemListView)
                                        {
                                            TSMI_Unsubscribe.Visible = true;
                                            TSMI_ChangeUpdateRate.Visible = true;
                                            TSMI_ChangeMaxAge.Visible = true;
                                            if (ExpertConfiguration.Options.WriteOnlyToWriteable && !((EItem)RList[0]).Properties.Writeable)
                                            {
                                                TSMI_Write.Visible = false;
                                            }
                                            else
                                            {
                                                TSMI_Write.Visible = true;
                                            }
                                        }
                                        else
                                        {
                                            TSMI_Unsubscribe.Visible = true;
                                        }
                                        TSMI_More.Visible = true;
                                        break;
                                    // Manually polled, failed and disconnected items get Subscribe
                                    // instead. More appears for all four listed states, and any
                                    // other state adds nothing here.
                                    case EItem
                                        .ItemState.ManualPoll:
                                    case EItem
                                        .ItemState.Fail:
                                        TSMI_Subscribe.Visible = true;
                                        TSMI_More.Visible = true;

                                        break;
                                    case EItem.ItemState.Disconnected:
                                        TSMI_Subscribe.Visible = true;
                                        TSMI_More.Visible = true;
                                        break;
                                }
                            }
                            // For UA items, a formula turns Create Calculation into Edit and
                            // Remove, and both of those carry the item in their Tags.
                            if (RList[0] is UAItem uaItem)
                            {
                                if (uaItem.HasFormula())
                                {
                                    TSMI_CreateCalculation.Visible = false;
                                    TSMI_EditCalculation.Visible = true;
                                    TSMI_EditCalculation.Tag = uaItem;
                                    TSMI_RemoveCalculation.Visible = true;
                                    TSMI_RemoveCalculation.Tag = uaItem;
                                }
                                // A Method node is called rather than read, so Call replaces
                                // Subscribe, export, archive, trend, HMI, calculation and More,
                                // overriding the choices above. Any other node class gets
                                // reporting, sampling, device read and property update.
                                if (uaItem.Item.NodeClass == NodeClass.Method)
                                {
                                    TSMI_Call.Visible = true;
                                    TSMI_Subscribe.Visible = false;
                                    TSMI_ExportData.Visible = false;
                                    TSMI_Archive.Visible = false;
                                    TSMI_Trend.Visible = false;
                                    TSMI_HMI.Visible = false;
                                    TSMI_CreateCalculation.Visible = false;
                                    TSMI_More.Visible = false;
                                }
                                else
                                {
                                    TSMI_Reporting.Visible = true;
                                    TSMI_Sampling.Visible = true;
                                    TSMI_DeviceRead.Visible = true;
                                    TSMI_UpdateItemProperties.Visible = true;
                                }
                            }

                            // The Modbus slave entries need an active item and a Modbus Slave
                            // service in UaServices. Get Source Item also requires every selected
                            // item's server ProgID to equal the slave server's ProgID.
                            if (((EItem)RList[0]).Active && UaServices.ContainsKey(@"OPC Expert Modbus Slave UA Server"))
                            {
                                TSMI_ModbusSlaveGenerateCSV.Visible = true;

                                if (RList.All(i => (i as EItem).Server.ProgID == @"OPC.Expert.Modbus.Slave.Server"))
                                    TSMI_ModbusSlaveGetSourceItem.Visible = true;
                            }

                            // The subscribe-through entries depend on whether the item's server
                            // URL is an OPC Expert URL. For a remote server, the choice is between
                            // this machine and the remote computer. This machine is labelled with
                            // its name plus (Localhost), for example PLANT1 (Localhost), and the
                            // remote computer is labelled with its BrowsePath.
                            if (Interfaces.IsExpertURL(((EItem)RList[0]).Server.Url))
                            {


                                TMSI_SubscribeDirectlyToServer.Visible = true;
                                if (!((EItem)RList[0]).Server.Computer.IsLocal)
                                {
                                    // A remote item on an Expert server can also be subscribed
                                    // through the local data pool.
                                    TSMI_SubscribeToLocalDatapool.Visible = true;
                                    TSMI_SubscribeToExpertServer.Text = @"Subscribe through OPC Expert UA Server on... ";
                                    TMSI_SubscribeDirectlyToServerHost.Text = Environment.MachineName + @" (Localhost)";
                                    TMSI_SubscribeDirectlyToServerRemote.Text = ((EItem)RList[0]).Server.Computer.BrowsePath;
                                    TMSI_SubscribeDirectlyToServerHost.Visible = true;
                                    TMSI_SubscribeDirectlyToServerRemote.Visible = true;
                                }
                                else
                                {
                                    // For a local server the host and remote choices are hidden,
                                    // and the parent entry acts on its own.
                                    TMSI_SubscribeDirectlyToServerHost.Visible = false;
                                    TMSI_SubscribeDirectlyToServerRemote.Visible = false;
                                    TMSI_SubscribeDirectlyToServer.Text = @"Subscribe through OPC Expert UA Server";

                                }
                            }
                            else
                            {
                                // A server without an OPC Expert URL offers subscription through
                                // the Expert UA Server instead. The host and remote choices follow
                                // the same local and remote rule as above.
                                TSMI_SubscribeToExpertServer.Visible = true;
                                if (!((EItem)RList[0]).Server.Computer.IsLocal)
                                {
                                    TSMI_SubscribeToExpertServer.Text = @"Subscribe directly to OPC Expert UA Server on... ";
                                    TSMI_SubscribeToExpertServerHost.Text = Environment.MachineName + @" (Localhost)";
                                    TSMI_SubscribeToExpertServerRemote.Text = ((EItem)RList[0]).Server.Computer.BrowsePath;
                                    TSMI_SubscribeToExpertServerHost.Visible = true;
                                    TSMI_SubscribeToExpertServerRemote.Visible = true;
                                }
                                else
                                {
                                    TSMI_SubscribeToExpertServerHost.Visible = false;
                                    TSMI_SubscribeToExpertServerRemote.Visible = false;
                                    TSMI_SubscribeToExpertServer.Text = @"Subscribe directly to OPC Expert UA Server";

                                }

                            }
                            // Any install type except Standalone offers a subscription through the
                            // local mimic.
                            if (((EItem)RList[0]).Server.InstallType != Utilities.ServerConnectionType.Standalone)
                                TSMI_SubcribeFromLocalMimic.Visible = true;
                        }
                    }
                }
                else
                {
                    // This is the multi-selection path, which is also taken when the first element
                    // is null. Export to CSV is always available. The flags start at their most
                    // permissive archive and trend values, and each item narrows them.
                    TSMI_ExporttoCSV.Visible = true;
                    bool archivable = true, isExpert = false, mixedList = false, trendable = true, connectable = false, disconnectable = false, mimicable = false, localable = false, remoteable = false;

                    // Modbus slave entries for a selection in which every resource is an item and
                    // the Modbus Slave service is registered. Get Source Item requires every
                    // server to be the slave server.
                    if (RList.All(i => i is EItem) && UaServices.ContainsKey(@"OPC Expert Modbus Slave UA Server"))
                    {
                        TSMI_ModbusSlaveGenerateCSV.Visible = true;

                        if (RList.All(i => (i as EItem).Server.ProgID == @"OPC.Expert.Modbus.Slave.Server"))
                            TSMI_ModbusSlaveGetSourceItem.Visible = true;
                    }

                    // Only items are inspected. For example, two active UA items and one inactive
                    // OPC item set both disconnectable and connectable, so Subscribe and
                    // Unsubscribe both appear.
                    foreach (EItem testItem in RList.Where(e => e is EItem))
                    {
                        // A virtual item clears archivable, and one with a destination item also
                        // clears trendable. Once cleared, neither flag is set again, so a single
                        // such item decides for the whole selection.
                        if (testItem is EVirtualItem)
                        {
                            archivable = false;
                            if ((testItem as EVirtualItem).DestinationItem != null) { trendable = false; }
                        }
                        // Export Data, Update Properties and Synchronize each appear as soon as
                        // any one item of a suitable kind is present.
                        if (testItem is HDAItem || testItem is UAItem)
                            TSMI_ExportData.Visible = true;
                        if (testItem is OPCItem || testItem is UAItem)
                            TSMI_UpdateItemProperties.Visible = true;
                        if (testItem is EVirtualItem)
                        {
                            TSMI_Synchronize.Visible = true;
                        }
                        isExpert = true;
                        if (testItem.Active)
                            disconnectable = true;
                        else
                            connectable = true;

                        // localable records that at least one item sits on an OPC Expert URL, and
                        // remoteable records that at least one does not.
                        if (Interfaces.IsExpertURL(testItem.Server.Url))
                            localable = true;
                        else
                            remoteable = true;

                        // A single item on a server with a non-Standalone install type is enough
                        // to offer the mimic subscription.
                        if (testItem.Server.InstallType != Utilities.ServerConnectionType.Standalone)
                            mimicable = true;
                    }


                    if (disconnectable)
                    {
                        TSMI_Unsubscribe.Visible = true;
                    }
                    if (connectable)
                    {
                        TSMI_Subscribe.Visible = true;
                    }
                    if (isExpert && mixedList)
                    {
                    }
                    else
                    {
                        if (mixedList && !isExpert)
                        {

                            TSMI_Synchronize.Visible = true;
                        }
                        else
                        {
                            // Reads and archive entries follow, with Archive itself limited to
                            // selections that contain no virtual items.
                            TSMI_DeviceRead.Visible = true;
                            TSMI_CacheRead.Visible = true;
                            if (archivable)
                                TSMI_Archive.Visible = true;
                            if (ArchiveSetupExists())
                            {
                                TSMI_AddToExistingArchive.Visible = true;
                                TSMI_AddToNewArchive.Visible = true;
                            }
                            else
                                TSMI_AddToNewArchive.Visible = true;
                            // Trend and HMI are offered only when no selected virtual item writes
                            // into a destination item.
                            if (trendable)
                            {
                                ExpertModals.BrowserTrend.EnableTrendToolStripMenuItem(TSMI_Trend, RList.Cast<EItem>().ToList());
                                EnableHmiMenu(TSMI_HMI, RList.Cast<EItem>().ToList());

                            }
                            // A subscribe-through entry appears only when every item is on the
                            // same side. All non-Expert URLs give Subscribe to Expert Server, all
                            // Expert URLs give Subscribe Directly, and a mix offers neither.
                            if (remoteable && !localable)
                                TSMI_SubscribeToExpertServer.Visible = true;
                            else if (!remoteable && localable)
                                TMSI_SubscribeDirectlyToServer.Visible = true;
                            if (mimicable)
                                TSMI_SubcribeFromLocalMimic.Visible = true;
                        }
                    }
                    // These entries appear for every multi-selection, whatever kinds of resources
                    // it contains.
                    TSMI_More.Visible = true;
                    TSMI_Properties.Visible = true;
                    TSMI_Copy.Visible = true;
                    TSMI_CopyConfig.Visible = true;
                    TSMI_CopyCSV.Visible = true;
                    TSMI_InvertSelection.Visible = true;
                    TSMI_SaveSelectedItems.Visible = true;
                    TSMI_Delete.Visible = true;

                    TSMI_ChangeUpdateRate.Visible = true;
                    TSMI_ChangeMaxAge.Visible = true;
                    // Refresh does not apply to a multi-selection and stays hidden.
                    TSMI_Refresh.Visible = false;
                    //ACL
                    if (RList.All(i => i is EItem))
                    {
                        // Access control and calculation creation require every selected resource
                        // to be an item. AllowAccessControl decides whether the access-control
                        // entries appear.
                        if (AllowAccessControl(RList))
                        {
                            TSMI_UserAccessControl.Visible = true;
                            TSMI_ACLAuthorization.Visible = true;
                        }
                        TSMI_CreateCalculation.Enabled = true;
                        TSMI_CreateCalculation.Visible = true;
                        // Unlike the single-item case, where the Tag holds a UAServer, this Tag
                        // holds the whole selected list.
                        TSMI_CreateCalculation.Tag = RList;
                    }

                    // Copy Items needs a selection made up only of items, none of them virtual.
                    if (RList.All(i => i is EItem) && RList.FindAll(i => (i is EVirtualItem)).Count() == 0)
                    {
                        TSMI_CopyServerItem.Visible = true;
                        TSMI_CopyServerItem.Text = @"&Copy Items";
                    }
                }
            }
            // Every path that reaches the end reports true, including a null selection, which
            // leaves the menu fully hidden.
            return true;
        }
        #endregion

        #endregion
    }
}
