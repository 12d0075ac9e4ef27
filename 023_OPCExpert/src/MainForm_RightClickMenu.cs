/*
 * Builds the main form's right-click context menu in one pass. For each menu item field it sets
 * the Name, the Size, a caption whose ampersand picks the keyboard access key, and usually a Click
 * handler. It then nests child items under parents such as Deep browse, Monitor Computer, Trigger,
 * Logging Level and More..., and at the end adds the top-level entries to cmsRightClick in the
 * order the user sees them. A few parts come from data or other members: one port entry per
 * element of DefaultMonitorPorts, the trend entries through BrowserTrend, and the REST API entries
 * through Initialize_RestApiCommandMenuItems. Several items share one handler and tell themselves
 * apart by their Tag, which holds either a port key or a logging filter choice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Newtonsoft.Json;
using ConfigurationClasses;
using DebuggingTools;
using ExpertModals;
using OpcCom;
using OPCExpert.Modals;
using OPCExpert.Properties;
using Opc.Ua;
using Opc.Ua.Server;
namespace OPCExpert
{
    partial class MainForm : Form
    {
        /// <summary>
        /// Every item touched here is an existing field, so each field must already hold an item
        /// instance before this runs; otherwise the first property assignment on a null field
        /// throws NullReferenceException. Click handlers are attached with +=, which adds to the
        /// event rather than replacing it, and the port loop and AddRange calls append to their
        /// collections. A second call would therefore run each handler twice per click and list
        /// every port and every top-level entry again, so call it once per form.
        /// </summary>
        void CreateRightClickMenu()
        {
            // 
            // TSMI_Reconnect
            // 
            this.TSMI_Reconnect.Name = "TSMI_Reconnect";
            // Top-level entries are given 197 by 22 pixels, the children of More... use 182, and
            // the port entries, the trigger group, the DA browse options and the logging levels
            // use 137.
            this.TSMI_Reconnect.Size = new System.Drawing.Size(197, 22);
            // An ampersand in Text marks the next letter as the access key and underlines it, so
            // this entry answers to C. A literal ampersand has to be written as a doubled
            // ampersand, as in the Archive A&&C caption further down.
            this.TSMI_Reconnect.Text = "Re&connect";
            this.TSMI_Reconnect.Click += new System.EventHandler(this.TSB_Reconnect_Click);
            // 
            // TSMI_Disconnect
            // 
            this.TSMI_Disconnect.Name = "TSMI_Disconnect";
            this.TSMI_Disconnect.Size = new System.Drawing.Size(197, 22);
            // Disco&nnect here and Co&nnect on the next item both use N as their access key in the
            // same top-level menu, so that key alone does not pick out one of them.
            this.TSMI_Disconnect.Text = "Disco&nnect";
            this.TSMI_Disconnect.Click += new System.EventHandler(this.TSB_Disconnect_Click);
            // 
            // TSMI_Connect
            // 
            this.TSMI_Connect.Name = "TSMI_Connect";
            this.TSMI_Connect.Size = new System.Drawing.Size(197, 22);
            this.TSMI_Connect.Text = "Co&nnect";
            this.TSMI_Connect.Click += new System.EventHandler(this.TSB_Connect_Click);
            // 
            // TSMI_ConnectTest
            // 
            this.TSMI_ConnectTest.Name = "TSMI_ConnectTest";
            this.TSMI_ConnectTest.Size = new System.Drawing.Size(197, 22);
            this.TSMI_ConnectTest.Text = "Connect Test";
            // 
            // TSMI_ClearCredentials
            // 
            this.TSMI_ClearCredentials.Name = "TSMI_ClearCredentials";
            this.TSMI_ClearCredentials.Size = new System.Drawing.Size(197, 22);
            this.TSMI_ClearCredentials.Text = "Clear Credentials";
            this.TSMI_ClearCredentials.Click += new System.EventHandler(this.TSB_ClearCredentials_Click);
            // 
            // TSMI_AddMimic
            // 
            this.TSMI_AddMimic.Name = "TSMI_AddMimic";
            this.TSMI_AddMimic.Size = new System.Drawing.Size(197, 22);
            this.TSMI_AddMimic.Text = "Add &Mimic";
            this.TSMI_AddMimic.Click += new System.EventHandler(this.TSB_AddMimic_Click);
            // 
            // TSMI_EditMimic
            // 
            this.TSMI_EditMimic.Name = "TSMI_EditMimic";
            this.TSMI_EditMimic.Size = new System.Drawing.Size(197, 22);
            this.TSMI_EditMimic.Text = "&Edit Mimic";
            this.TSMI_EditMimic.Click += new System.EventHandler(this.TSMI_EditMimic_Click);

            this.TSMI_FixMimic.Name = "TSMI_ReInstallMimic";
            this.TSMI_FixMimic.Size = new System.Drawing.Size(197, 22);
            this.TSMI_FixMimic.Text = "&Fix Mimic";
            this.TSMI_FixMimic.Click += new System.EventHandler(this.TSMI_FixMimic_Click);

            this.TSMI_VerifyMimics.Name = "TSMI_VerifyMimics";
            this.TSMI_VerifyMimics.Size = new System.Drawing.Size(197, 22);
            this.TSMI_VerifyMimics.Text = "&Verify Mimics";
            // Verify Mimics is configured next to the other mimic entries but appears after Add
            // OPC Server. Position on screen comes only from the final list added to
            // cmsRightClick, not from the order in which items are configured in this method.
            this.TSMI_VerifyMimics.Click += new System.EventHandler(this.TSMI_VerifyMimics_Click);
            // 
            // TSMI_AddRedundantServer
            // 
            this.TSMI_AddRedundantServer.Name = "TSMI_AddRedundantServer";
            this.TSMI_AddRedundantServer.Size = new System.Drawing.Size(197, 22);
            this.TSMI_AddRedundantServer.Text = "Add Redund&ant Server";
            this.TSMI_AddRedundantServer.Click += new System.EventHandler(this.TSB_AddRedundantServer_Click);
            // 
            // TSMI_CSVPlaybackWindow
            // 
            this.TSMI_CSVPlaybackWindow.Name = "TSMI_CSVPlaybackWindow";
            this.TSMI_CSVPlaybackWindow.Size = new System.Drawing.Size(197, 22);
            this.TSMI_CSVPlaybackWindow.Text = "Playback Controls";
            // The visible caption is "Playback Controls", not the CSV wording in the field name,
            // so a search for the on-screen text leads to this entry.
            this.TSMI_CSVPlaybackWindow.Click += new System.EventHandler(this.TSMI_CSVPlaybackWindow_Click);
            // 
            // TSMI_StopBrowsing
            // 
            this.TSMI_StopBrowsing.Name = "TSMI_StopBrowsing";
            this.TSMI_StopBrowsing.Size = new System.Drawing.Size(197, 22);
            this.TSMI_StopBrowsing.Text = "&Stop Browsing";
            this.TSMI_StopBrowsing.Click += new System.EventHandler(this.TSMI_StopBrowsing_Click);
            // 
            // TSMI_Diagnostics
            // 
            this.TSMI_Diagnostics.Name = "TSMI_Diagnostics";
            this.TSMI_Diagnostics.Size = new System.Drawing.Size(197, 22);
            // Although captioned "&Ping", this item is not in the top-level list. It is nested
            // under TSMI_PingMenu further down, after the calculation toggle and its separator and
            // before Ping Port.
            this.TSMI_Diagnostics.Text = "&Ping";
            this.TSMI_Diagnostics.Click += new System.EventHandler(this.TSMI_Diagnostics_Click);
            // 
            // TSMI_AddComputer
            // 
            this.TSMI_AddComputer.Name = "TSMI_AddComputer";
            this.TSMI_AddComputer.Size = new System.Drawing.Size(197, 22);
            this.TSMI_AddComputer.Text = "&Add Computer ";
            this.TSMI_AddComputer.Click += new System.EventHandler(this.TSB_AddComputer_Click);
            // ShortcutKeyDisplayString only sets the text printed to the right of the caption.
            // With ShortcutKeys left at None on the next line, the item registers no key of its
            // own, so it does not react to Ctrl+Insert by itself even though the menu shows that
            // shortcut.
            this.TSMI_AddComputer.ShortcutKeyDisplayString = "Ctrl+Insert";
            this.TSMI_AddComputer.ShortcutKeys = ((Keys)(Keys.None));
            // 
            // TSMI_Refresh
            // 
            this.TSMI_Refresh.Name = "TSMI_Refresh";
            this.TSMI_Refresh.Size = new System.Drawing.Size(197, 22);
            this.TSMI_Refresh.Text = "R&ebrowse";
            // The caption reads "Rebrowse" while the field and handler use the word Refresh. Keep
            // this in mind when matching what the user clicked to the code that runs.
            this.TSMI_Refresh.Click += new System.EventHandler(this.TSB_Refresh_Click);


            // 
            // TSMI_BrowseDeep
            //
            this.TSMI_BrowseDeep.Name = "TSMI_BrowseDeep";
            this.TSMI_BrowseDeep.Size = new System.Drawing.Size(197, 22);
            this.TSMI_BrowseDeep.Text = "Dee&p browse";
            // Deep browse has its own Click handler and also opens a submenu. A click on the
            // parent runs the same TSMI_BrowseDeep_Click as the All Subfolders child. Only the All
            // Subfolders and Items child goes to TSMI_BrowseDeepWithItems_Click.
            this.TSMI_BrowseDeep.Click += new System.EventHandler(this.TSMI_BrowseDeep_Click);

            // The two children are attached before their own Name, Size, Text and handlers are
            // set. The collection holds the item objects themselves, so properties assigned
            // afterwards still show on the entries inside the submenu.
            this.TSMI_BrowseDeep.DropDownItems.AddRange(new ToolStripItem[] {
                this.TSMI_BrowseDeepSubfolders,
                this.TSMI_BrowseDeepSubfoldersAndItems });

            // 
            // TSMI_BrowseDeepSubfolders
            // 
            this.TSMI_BrowseDeepSubfolders.Name = "TSMI_BrowseDeepSubfolders";
            this.TSMI_BrowseDeepSubfolders.Size = new System.Drawing.Size(197, 22);
            this.TSMI_BrowseDeepSubfolders.Text = "All Sub&folders";
            this.TSMI_BrowseDeepSubfolders.Click += new System.EventHandler(this.TSMI_BrowseDeep_Click);

            // 
            // TSMI_BrowseDeepSubfoldersAndItems
            // 
            this.TSMI_BrowseDeepSubfoldersAndItems.Name = "TSMI_BrowseDeepSubfoldersAndItems";
            this.TSMI_BrowseDeepSubfoldersAndItems.Size = new System.Drawing.Size(197, 22);
            this.TSMI_BrowseDeepSubfoldersAndItems.Text = "All Subfolders and &Items";
            // This is the only browse entry wired to the WithItems handler. Changing its handler
            // changes what the deeper of the two browse choices does.
            this.TSMI_BrowseDeepSubfoldersAndItems.Click += new System.EventHandler(this.TSMI_BrowseDeepWithItems_Click);

            // 
            // TSMI_Write
            // 
            this.TSMI_Write.Name = "TSMI_Write";
            this.TSMI_Write.Size = new System.Drawing.Size(197, 22);
            this.TSMI_Write.Text = "&Write";
            this.TSMI_Write.Click += new System.EventHandler(this.TSB_Write_Click);
            //
            // TSMI_ExportData
            // 
            this.TSMI_ExportData.Name = "TSMI_ExportData";
            this.TSMI_ExportData.Name = "TSMI_ExportData";
            this.TSMI_ExportData.Size = new System.Drawing.Size(197, 22);
            // The field is called ExportData and the handler exportToolStripMenuItem_Click, but
            // the caption the user sees is "Read History".
            this.TSMI_ExportData.Text = "Read History";
            this.TSMI_ExportData.Click += new System.EventHandler(exportToolStripMenuItem_Click);
            // 
            // TSMI_DeleteComputer
            // 
            this.TSMI_DeleteComputer.Name = "TSMI_DeleteComputer";
            this.TSMI_DeleteComputer.Size = new System.Drawing.Size(197, 22);
            this.TSMI_DeleteComputer.Text = "De&lete Computer";
            // The caption says Delete Computer while the handler is TSB_RemoveComputer_Click. The
            // Remove wording in the handler name matches the handler, not the caption.
            this.TSMI_DeleteComputer.Click += new System.EventHandler(this.TSB_RemoveComputer_Click);
            // 
            // TSMI_Synchronize
            // 
            this.TSMI_Synchronize.Name = "TSMI_Synchronize";
            this.TSMI_Synchronize.Size = new System.Drawing.Size(197, 22);
            this.TSMI_Synchronize.Text = "Synchronize";
            this.TSMI_Synchronize.Click += new System.EventHandler(this.TSB_Synchronize_Click);
            // 
            // TSMI_PingMenu
            // 
            this.TSMI_PingMenu.Name = "TSMI_PingMenu";
            this.TSMI_PingMenu.Size = new System.Drawing.Size(197, 22);
            this.TSMI_PingMenu.Text = "Monitor Computer";
            // The submenu order is the Create Calculation toggle, TSMI_MonitoringCalcSeparator,
            // Ping, Ping Port and Stop monitoring. The separator and TSMI_Diagnostics are written
            // without "this." but refer to the same form fields as the other entries.
            this.TSMI_PingMenu.DropDownItems.AddRange(new ToolStripItem[] {
                this.TSMI_MonitoringCalcToggle,
                TSMI_MonitoringCalcSeparator,
                TSMI_Diagnostics ,  // Ping
                this.TSMI_StartMonitoring,
                this.TSMI_StopMonitoring
            });
            // This handler is attached to the drop-down's Closing event, not to an item, so it
            // runs whenever the Monitor Computer submenu is about to close. Its
            // ToolStripDropDownClosingEventArgs carry the CloseReason and a Cancel flag that can
            // keep the drop-down open.
            this.TSMI_PingMenu.DropDown.Closing += new ToolStripDropDownClosingEventHandler(this.TSMI_PingMenuDropDownClosing);

            // setup monitoring ports
            // initialize the monitoring port options
            foreach (var monitoringPortKVP in DefaultMonitorPorts)
            {
                // Each element of DefaultMonitorPorts yields one entry, with Key as the port and
                // Value as the label. For example, an element with key 8080 and value Web gives
                // the Name TSMI_Monitor_8080 and the caption "Web (port 8080)". Entries appear in
                // the order DefaultMonitorPorts enumerates them.
                var menuItem = new ToolStripMenuItem
                {
                    Name = "TSMI_Monitor_" + monitoringPortKVP.Key.ToString(),
                    Size = new Size(137, 22),
                    Text = string.Format("{0} (port {1})", monitoringPortKVP.Value, monitoringPortKVP.Key),
                };
                // All generated port entries share TSMI_MonitorPort_Click, which receives the
                // clicked entry as its sender. The Tag assigned next stores the port key, so that
                // one handler can tell the entries apart without parsing the caption.
                menuItem.Click += TSMI_MonitorPort_Click;
                menuItem.Tag = monitoringPortKVP.Key;
                // The port entries are appended before TSMI_SpecifyPort, which is added after the
                // loop ends. That places "Other (specify port)" last in the Ping Port submenu.
                this.TSMI_StartMonitoring.DropDownItems.Add(menuItem);
            }
            // 
            // TSMI_StartMonitoring
            // 
            this.TSMI_StartMonitoring.DropDownItems.AddRange(new ToolStripItem[]
            {
                TSMI_SpecifyPort,
            });
            // Name, Size and Text are set after the submenu has been filled. For these properties
            // the order does not matter.
            this.TSMI_StartMonitoring.Name = "TSMI_StartMonitoring";
            this.TSMI_StartMonitoring.Size = new System.Drawing.Size(197, 22);
            // Ping Port has no Click handler of its own. It only opens the list of ports built by
            // the loop above plus the specify-port entry.
            this.TSMI_StartMonitoring.Text = "P&ing Port";
            // 
            // TSMI_SpecifyPort
            // 
            this.TSMI_SpecifyPort.Name = "TSMI_SpecifyPort";
            this.TSMI_SpecifyPort.Size = new System.Drawing.Size(137, 22);
            this.TSMI_SpecifyPort.Text = "O&ther (specify port)";
            // Clicking "Other (specify port)" runs TSMI_SpecifyPort_Click rather than the shared
            // port handler. This entry has no Tag, so it cannot be mistaken for a port entry that
            // carries a key.
            this.TSMI_SpecifyPort.Click += this.TSMI_SpecifyPort_Click;

            // TSMI_MonitoringCalcToggle
            this.TSMI_MonitoringCalcToggle.Name = "TSMI_MonitoringCalcToggle";
            this.TSMI_MonitoringCalcToggle.Size = new System.Drawing.Size(197, 22);
            this.TSMI_MonitoringCalcToggle.Text = "&Create Calculation";
            // The toggle starts checked, and CheckOnClick flips Checked on every click without any
            // Click handler being attached here. The entry therefore carries its state only
            // through its Checked value. Its caption matches TSMI_CreateCalculation's "&Create
            // Calculation", but the two are separate items.
            this.TSMI_MonitoringCalcToggle.Checked = true;
            this.TSMI_MonitoringCalcToggle.CheckOnClick = true;

            // 
            // TSMI_StopMonitoring
            // 
            this.TSMI_StopMonitoring.Name = "TSMI_StopMonitoring";
            this.TSMI_StopMonitoring.Size = new System.Drawing.Size(197, 22);
            this.TSMI_StopMonitoring.Text = "S&top monitoring";
            this.TSMI_StopMonitoring.Click += new System.EventHandler(this.StopMonitoring_Click);

            // 
            // TSMI_AddServer
            // 
            this.TSMI_AddServer.Name = "TSMI_AddServer";
            this.TSMI_AddServer.Size = new System.Drawing.Size(197, 22);
            this.TSMI_AddServer.Text = "&Add OPC Server";
            this.TSMI_AddServer.Click += new System.EventHandler(this.TSB_AddOPCServer_Click);

            
            this.TSMI_PortScanKnownServers.Name = "TSMI_PortScanKnownServers";
            this.TSMI_PortScanKnownServers.Size = new System.Drawing.Size(197, 22);
            this.TSMI_PortScanKnownServers.Text = "&Scan for UA Servers";
            // The field name speaks of a port scan of known servers, while the caption reads "Scan
            // for UA Servers".
            this.TSMI_PortScanKnownServers.Click += new System.EventHandler(this.TSMI_PortScanKnownServers_Click);

            // 
            // TSMI_ImportServers
            // 
            this.TSMI_ImportServers.Name = "TSMI_ImportServers";
            this.TSMI_ImportServers.Size = new System.Drawing.Size(197, 22);
            this.TSMI_ImportServers.Text = "&Import OPC Servers";
            this.TSMI_ImportServers.Click += new System.EventHandler(this.TSB_ImportServers_Click);
            //
            // TSMI_ExportItems
            // 
            this.TSMI_ExportItems.Name = "TSMI_ExportItems";
            this.TSMI_ExportItems.Size = new System.Drawing.Size(197, 22);
            this.TSMI_ExportItems.Text = "&Export Items";
            this.TSMI_ExportItems.Click += new System.EventHandler(this.TSB_ExportItems_Click);
            // 
            // TSMI_CreateSQLItem
            // 
            this.TSMI_CreateSQLItem.Name = "TSMI_CreateSQLItem";
            this.TSMI_CreateSQLItem.Size = new System.Drawing.Size(197, 22);
            this.TSMI_CreateSQLItem.Text = "&Create SQL item";
            this.TSMI_CreateSQLItem.Click += new System.EventHandler(this.TSB_CreateSQLItem_Click);

            this.TSMI_CreateSQLItems.Name = "TSMI_CreateSQLItems";
            this.TSMI_CreateSQLItems.Size = new System.Drawing.Size(197, 22);
            this.TSMI_CreateSQLItems.Text = "Cr&eate SQL items from table";
            // Create SQL item and Create SQL items from table are separate entries with separate
            // handlers. Their access keys differ, C and E, so both can be reached from the
            // keyboard.
            this.TSMI_CreateSQLItems.Click += new System.EventHandler(this.TSB_CreateSQLItems_Click);


            this.TSMI_ImportServersViaMQTT.Name = "TSMI_ImportServersViaMQTT";
            this.TSMI_ImportServersViaMQTT.Size = new System.Drawing.Size(197, 22);
            this.TSMI_ImportServersViaMQTT.Text = "&Import OPC Servers from MQTT Broker";
            this.TSMI_ImportServersViaMQTT.Click += new System.EventHandler(this.TSB_ImportServersViaMQTT_Click);

            // 
            // TSMI_AddItem
            // 
            this.TSMI_AddItem.Name = "TSMI_AddItem";
            this.TSMI_AddItem.Size = new System.Drawing.Size(197, 22);
            this.TSMI_AddItem.Text = "&Add Item";
            // Add Item is handled by TSMI_AddItemToolStripMenuItem_Click, not by a TSB_ handler
            // like the other Add entries above.
            this.TSMI_AddItem.Click += new System.EventHandler(this.TSMI_AddItemToolStripMenuItem_Click);


            // 
            // TSMI_MonitorAlarmsAndConditions
            // 
            this.TSMI_MonitorAlarmsAndConditions.Name = "TSMI_MonitorAlarmsAndConditions";
            this.TSMI_MonitorAlarmsAndConditions.Size = new System.Drawing.Size(197, 22);
            this.TSMI_MonitorAlarmsAndConditions.Text = "&Monitor OPC UA A&C";
            this.TSMI_MonitorAlarmsAndConditions.Click += new System.EventHandler(this.TSMI_MonitorAlarmsAndConditions_Click);

            // 
            // TSMI_ArchiveAlarmsAndConditions
            // 
            this.TSMI_ArchiveAlarmsAndConditions.Name = "TSMI_ArchiveAlarmsAndConditions";
            this.TSMI_ArchiveAlarmsAndConditions.Size = new System.Drawing.Size(197, 22);
            // The doubled ampersand renders as a single one, so the user sees "Archive OPC UA
            // A&C". This caption contains no single ampersand and so defines no access key.
            this.TSMI_ArchiveAlarmsAndConditions.Text = "Archive OPC UA A&&C";
            this.TSMI_ArchiveAlarmsAndConditions.Click += new System.EventHandler(this.TSMI_ArchiveAlarmsAndConditions_Click);

            // Archive has its own Click handler and a two-entry submenu. Both children are set
            // invisible below, so when this method ends the submenu shows no entries until
            // something sets Visible to true.
            this.TSMI_Archive.DropDownItems.AddRange(new ToolStripItem[] {
                   this.TSMI_AddToExistingArchive,
                   this.TSMI_AddToNewArchive });

            // 
            // TSMI_Archive 
            // 
            this.TSMI_Archive.Name = "TSMI_Archive";
            this.TSMI_Archive.Size = new System.Drawing.Size(197, 22);
            this.TSMI_Archive.Text = "&Archive";
            this.TSMI_Archive.Click += new System.EventHandler(this.TSMI_Archive_Click);

            // 
            // TSMI_Remove
            // 
            this.TSMI_Remove.Name = "TSMI_Remove";
            this.TSMI_Remove.Size = new System.Drawing.Size(197, 22);
            this.TSMI_Remove.Text = "Remove from &list";
            this.TSMI_Remove.Click += new System.EventHandler(this.TSMI_Remove_Click);

            // 
            // TSMI_AddToExistingArchive 
            // 
            this.TSMI_AddToExistingArchive.Name = "TSMI_AddToExistingArchive";
            this.TSMI_AddToExistingArchive.Size = new System.Drawing.Size(153, 22);
            this.TSMI_AddToExistingArchive.Text = "Add to e&xisting";
            this.TSMI_AddToExistingArchive.Visible = false;
            // This child starts hidden. Setting Visible here also hides it from keyboard
            // navigation and access-key handling until it is shown.
            this.TSMI_AddToExistingArchive.Click += new System.EventHandler(this.TSMI_AddToExistingArchive_Click);

            // 
            // TSMI_AddToNewArchive 
            // 
            this.TSMI_AddToNewArchive.Name = "TSMI_AddToNewArchive";
            this.TSMI_AddToNewArchive.Size = new System.Drawing.Size(153, 22);
            this.TSMI_AddToNewArchive.Text = "&Create New Archive";
            this.TSMI_AddToNewArchive.Visible = false;
            // Like Add to existing, this child starts hidden. It has its own handler,
            // TSMI_AddToNewArchive_Click.
            this.TSMI_AddToNewArchive.Click += new System.EventHandler(this.TSMI_AddToNewArchive_Click);

            // 
            // TSMI_Trend
            // 
            this.TSMI_Trend.Name = "TSMI_Trend";
            this.TSMI_Trend.Size = new System.Drawing.Size(197, 22);
            this.TSMI_Trend.Text = "&Trend";
            // The click is routed to BrowserTrend.TrendClickEvent, and the next line hands both
            // the Trend item and this form to BrowserTrend.CreateTrendSubMenuItems. Part of the
            // Trend entry's setup therefore happens outside this method, after its Name, Size,
            // Text and handler are in place.
            this.TSMI_Trend.Click += new System.EventHandler(BrowserTrend.TrendClickEvent);

            BrowserTrend.CreateTrendSubMenuItems(this.TSMI_Trend, this);

            // 
            // TSMI_HMI
            // 
            this.TSMI_HMI.Name = "TSMI_HMI";
            this.TSMI_HMI.Size = new System.Drawing.Size(197, 22);
            this.TSMI_HMI.Text = "&HMI";
            this.TSMI_HMI.Click += new System.EventHandler(this.TSMI_HMI_Click);

            //
            // TSMI_ActivateLicense
            // 
            this.TSMI_ActivateLicense.Name = "TSMI_ActivateLicense";
            this.TSMI_ActivateLicense.Size = new System.Drawing.Size(197, 22);
            this.TSMI_ActivateLicense.Text = "&Activate License";
            // Activate License sits near the top of the strip, directly after the DA browse-type
            // menu, in the final list.
            this.TSMI_ActivateLicense.Click += new System.EventHandler(this.TSMI_ActivateLicense_Click);
            
            // 
            // TSMI_More
            // 
            this.TSMI_More.Name = "TSMI_More";
            this.TSMI_More.Size = new System.Drawing.Size(197, 22);
            // More... has no Click handler. It only opens the submenu listed next.
            this.TSMI_More.Text = "&More...";


            // The order of this array is the order of the More... submenu. The Device Read, Cache
            // Read and Delete entries in it are given the F5, F6 and Delete shortcuts further
            // down.
            this.TSMI_More.DropDownItems.AddRange(new ToolStripItem[] {
                this.TSMI_ChangeUpdateRate ,
                this.TSMI_ChangeMaxAge ,
                this.TSMI_Subscribe ,
                this.TSMI_SubscribeToExpertServer ,
                this.TMSI_SubscribeDirectlyToServer ,
                this.TSMI_SubcribeToLocalMimic ,
                this.TSMI_SubcribeFromLocalMimic ,
                this.TSMI_SubscribeToLocalDatapool , 
                this.TSMI_UpdateItemProperties ,                                               
                this.TSMI_Reporting ,
                this.TSMI_Sampling ,
                this.TSMI_ChangeModbusItemTarget ,
                this.TSMI_Unsubscribe ,
                this.TSMI_DeviceRead ,
                this.TSMI_CacheRead ,
                this.TSMI_ExporttoCSV ,
                this.TSMI_Copy ,
                this.TSMI_CopyServerItem ,
                this.TSMI_Delete ,
                this.TSMI_InvertSelection ,
                this.TSMI_SetAlias ,
                this.TSMI_SaveSelectedItems
            });
           
            // 
            // TSMI_Copy 
            // 
            this.TSMI_Copy.DropDownItems.Add(this.TSMI_CopyConfig);
            // Copy keeps its own Click handler and also opens a submenu holding Copy Configuration
            // and the CSV copy. A click on the parent runs copyToolStripMenuItem_Click.
            this.TSMI_Copy.DropDownItems.Add(this.TSMI_CopyCSV);
            // 
            // TSMI_SubscribeToExpertServer 
            //
            this.TSMI_SubscribeToExpertServer.DropDownItems.AddRange(new ToolStripItem[] { this.TSMI_SubscribeToExpertServerHost, this.TSMI_SubscribeToExpertServerRemote } );

            // The second subscribe entry follows the same pattern as the first: a parent whose
            // handler is shared with its Host child, plus a Remote child with a handler of its
            // own.
            this.TMSI_SubscribeDirectlyToServer.DropDownItems.AddRange(new ToolStripItem[] {
                this.TMSI_SubscribeDirectlyToServerHost,
                this.TMSI_SubscribeDirectlyToServerRemote });
            // 
            // TSMI_ChangeUpdateRate 
            // 
            this.TSMI_ChangeUpdateRate.Name = "TSMI_ChangeUpdateRate";
            this.TSMI_ChangeUpdateRate.Size = new System.Drawing.Size(182, 22);
            this.TSMI_ChangeUpdateRate.Text = "Change Update &Rate";
            this.TSMI_ChangeUpdateRate.Click += new System.EventHandler(this.TSB_ChangeUpdateRate_Click);
            // 
            // TSMI_ChangeMaxAge 
            // 
            this.TSMI_ChangeMaxAge.Name = "TSMI_ChangeMaxAge";
            this.TSMI_ChangeMaxAge.Size = new System.Drawing.Size(182, 22);
            this.TSMI_ChangeMaxAge.Text = "Change Max &Age";
            this.TSMI_ChangeMaxAge.Click += new System.EventHandler(this.TSB_ChangeMaxAge_Click);
            // 
            // TSMI_Subscribe
            // 
            this.TSMI_Subscribe.Name = "TSMI_Subscribe";
            this.TSMI_Subscribe.Size = new System.Drawing.Size(182, 22);
            this.TSMI_Subscribe.Text = "&Subscribe";
            this.TSMI_Subscribe.Click += new System.EventHandler(this.TSB_Subscribe_Click);
            // 
            // TSMI_SubscribeToExpertServer
            //
            this.TSMI_SubscribeToExpertServer.Name = "TSMI_SubscribeToExpertServer";
            this.TSMI_SubscribeToExpertServer.Size = new System.Drawing.Size(182, 22);
            this.TSMI_SubscribeToExpertServer.Text = "Subscribe directly to OPC Expert UA Server";
            // This parent and its Host child, set up next, both call
            // TSB_SubscribeToExpertServer_Click, so clicking either runs the same code. Only the
            // Remote child calls a different handler.
            this.TSMI_SubscribeToExpertServer.Click += new System.EventHandler(this.TSB_SubscribeToExpertServer_Click);
            //
            // TSMI_SubscribeToExpertServerHost
            // 
            this.TSMI_SubscribeToExpertServerHost.Name = "TSMI_SubscribeToExpertServer";
            // This Name repeats the parent's value, as do the Remote entry and the three
            // TMSI_SubscribeDirectlyToServer entries below. A search by Name, such as
            // ToolStripItemCollection.Find, returns all of them together rather than one entry.
            this.TSMI_SubscribeToExpertServerHost.Size = new System.Drawing.Size(182, 22);
            this.TSMI_SubscribeToExpertServerHost.Text = "Subscribe directly to OPC Expert UA Server Host";
            this.TSMI_SubscribeToExpertServerHost.Click += new System.EventHandler(this.TSB_SubscribeToExpertServer_Click);
            //
            // TSMI_SubscribeToExpertServerRemote
            //
            this.TSMI_SubscribeToExpertServerRemote.Name = "TSMI_SubscribeToExpertServer";
            this.TSMI_SubscribeToExpertServerRemote.Size = new System.Drawing.Size(182, 22);
            this.TSMI_SubscribeToExpertServerRemote.Text = "Subscribe directly to OPC Expert UA Server Remote";
            // Remote is the only entry in this group wired to
            // TSB_SubscribeToExpertServerRemote_Click.
            this.TSMI_SubscribeToExpertServerRemote.Click += new System.EventHandler(this.TSB_SubscribeToExpertServerRemote_Click);


            // 
            // TMSI_SubscribeDirectlyToServer
            //
            this.TMSI_SubscribeDirectlyToServer.Name = "TSMI_SubscribeToExpertServer";
            this.TMSI_SubscribeDirectlyToServer.Size = new System.Drawing.Size(182, 22);
            this.TMSI_SubscribeDirectlyToServer.Text = "Subscribe through OPC Expert Server";
            // The field name contains "Directly", but the caption reads "Subscribe through OPC
            // Expert Server" and the handler is TSB_SubscribeFromExpertServer_Click. The Host and
            // Remote children below carry the same caption, so all three look identical in the
            // menu.
            this.TMSI_SubscribeDirectlyToServer.Click += new System.EventHandler(this.TSB_SubscribeFromExpertServer_Click);
            //
            // TMSI_SubscribeDirectlyToServerHost
            // 
            this.TMSI_SubscribeDirectlyToServerHost.Name = "TSMI_SubscribeToExpertServer";
            this.TMSI_SubscribeDirectlyToServerHost.Size = new System.Drawing.Size(182, 22);
            this.TMSI_SubscribeDirectlyToServerHost.Text = "Subscribe through OPC Expert Server";
            this.TMSI_SubscribeDirectlyToServerHost.Click += new System.EventHandler(this.TSB_SubscribeFromExpertServer_Click);
            //
            // TMSI_SubscribeDirectlyToServerRemote
            //
            this.TMSI_SubscribeDirectlyToServerRemote.Name = "TSMI_SubscribeToExpertServer";
            this.TMSI_SubscribeDirectlyToServerRemote.Size = new System.Drawing.Size(182, 22);
            this.TMSI_SubscribeDirectlyToServerRemote.Text = "Subscribe through OPC Expert Server";
            // Although its caption matches the two entries above, this child calls
            // TSB_SubscribeFromExpertServerRemote_Click, so it behaves differently from its parent
            // and the Host child.
            this.TMSI_SubscribeDirectlyToServerRemote.Click += new System.EventHandler(this.TSB_SubscribeFromExpertServerRemote_Click);
            //
            // TMSI_SubcribeToLocalMimic
            //
            this.TSMI_SubcribeToLocalMimic.Name = "TMSI_SubcribeToLocalMimic";
            this.TSMI_SubcribeToLocalMimic.Size = new System.Drawing.Size(182, 22);
            this.TSMI_SubcribeToLocalMimic.Text = "Subscribe to local mimic";
            this.TSMI_SubcribeToLocalMimic.Click += new System.EventHandler(this.TSB_SubcribeToLocalMimic_Click);
            //
            // TMSI_SubcribeFromLocalMimic
            //
            this.TSMI_SubcribeFromLocalMimic.Name = "TMSI_SubcribeFromLocalMimic";
            this.TSMI_SubcribeFromLocalMimic.Size = new System.Drawing.Size(182, 22);
            this.TSMI_SubcribeFromLocalMimic.Text = "Subscribe to Mimic Source";
            // The field is TSMI_SubcribeFromLocalMimic, but the caption shown is "Subscribe to
            // Mimic Source" and the handler is TSB_SubcribeFromLocalMimic_Click.
            this.TSMI_SubcribeFromLocalMimic.Click += new System.EventHandler(this.TSB_SubcribeFromLocalMimic_Click);

            //
            // TSMI_SubscribeToLocalDatapool
            //
            this.TSMI_SubscribeToLocalDatapool.Name = "TSMI_SubscribeToLocalDatapool";
            this.TSMI_SubscribeToLocalDatapool.Size = new System.Drawing.Size(182, 22);
            this.TSMI_SubscribeToLocalDatapool.Text = "Subscribe to local OPC Expert UA Server";
            // The field and handler speak of a local datapool, while the caption reads "Subscribe
            // to local OPC Expert UA Server".
            this.TSMI_SubscribeToLocalDatapool.Click += new System.EventHandler(this.TSB_SubscribeToLocalDatapool_Click);



            this.TSMI_UpdateItemProperties.Name = "TSMI_UpdateItemProperties";
            this.TSMI_UpdateItemProperties.Size = new System.Drawing.Size(182, 22);
            this.TSMI_UpdateItemProperties.Text = "Update Item Properties";
            this.TSMI_UpdateItemProperties.Click += new System.EventHandler(this.TSMI_UpdateItemProperties_Click);

            // 
            // TSMI_Reporting 
            // 
            this.TSMI_Reporting.Name = "TSMI_Reporting";
            this.TSMI_Reporting.Size = new System.Drawing.Size(182, 22);
            this.TSMI_Reporting.Text = "&Reporting";
            this.TSMI_Reporting.Click += new System.EventHandler(this.TSB_Reporting_Click);
            // 
            // TSMI_Sampling 
            // 
            this.TSMI_Sampling.Name = "TSMI_Sampling";
            this.TSMI_Sampling.Size = new System.Drawing.Size(182, 22);
            this.TSMI_Sampling.Text = "&Sampling";
            this.TSMI_Sampling.Click += new System.EventHandler(this.TSB_Sampling_Click);
           
            // 
            // TSMI_Call
            // 
            this.TSMI_Call.Name = "TSMI_Call";
            this.TSMI_Call.Size = new System.Drawing.Size(182, 22);
            this.TSMI_Call.Text = "&Call";
            // Call uses the 182 width of the More... entries, but it is listed in the top-level
            // strip at the end of this method, not in the More... submenu.
            this.TSMI_Call.Click += new System.EventHandler(this.TSB_Call_Click);
            // 
            // TSMI_Unsubscribe
            // 
            this.TSMI_Unsubscribe.Name = "TSMI_Unsubscribe";
            this.TSMI_Unsubscribe.Size = new System.Drawing.Size(182, 22);
            this.TSMI_Unsubscribe.Text = "&Unsubscribe";
            this.TSMI_Unsubscribe.Click += new System.EventHandler(this.TSB_Unsubscribe_Click);
            // 
            // TSMI_DeviceRead 
            // 
            this.TSMI_DeviceRead.Name = "TSMI_DeviceRead";
            this.TSMI_DeviceRead.Size = new System.Drawing.Size(182, 22);
            this.TSMI_DeviceRead.Text = "Device R&ead (poll)";
            // F5 is registered as this entry's shortcut and, through ShowShortcutKeys, printed
            // beside the caption. Cache Read below does the same with F6.
            this.TSMI_DeviceRead.ShortcutKeys = Keys.F5;
            this.TSMI_DeviceRead.ShowShortcutKeys = true;
            this.TSMI_DeviceRead.Click += new System.EventHandler(this.TSB_DeviceRead_Poll_Click);
            // 
            // TSMI_CacheRead 
            // 
            this.TSMI_CacheRead.Name = "TSMI_CacheRead";
            this.TSMI_CacheRead.Size = new System.Drawing.Size(182, 22);
            this.TSMI_CacheRead.Text = "Cache R&ead (poll)";
            this.TSMI_CacheRead.ShortcutKeys = Keys.F6;
            this.TSMI_CacheRead.ShowShortcutKeys = true;
            this.TSMI_CacheRead.Click += new System.EventHandler(this.TSB_CacheRead_Poll_Click);
            // TSMI_ExporttoCSV 
            // 
            this.TSMI_ExporttoCSV.Name = "TSMI_ExporttoCSV";
            this.TSMI_ExporttoCSV.Size = new System.Drawing.Size(182, 22);
            this.TSMI_ExporttoCSV.Text = "&Export Item Info";
            // The caption reads "Export Item Info" while the field speaks of CSV. The handler is
            // ExportItemInformation_Click.
            this.TSMI_ExporttoCSV.Click += new System.EventHandler(this.ExportItemInformation_Click);
           
            // TSMI_Copy 
            // 
            this.TSMI_Copy.Name = "TSMI_Copy";
            this.TSMI_Copy.Size = new System.Drawing.Size(182, 22);
            this.TSMI_Copy.Text = "&Copy";
            this.TSMI_Copy.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
             // 
            // TSMI_CopyConfig 
            // 
            this.TSMI_CopyConfig.Name = "TSMI_Copy";
            this.TSMI_CopyConfig.Size = new System.Drawing.Size(182, 22);
            this.TSMI_CopyConfig.Text = "Cop&y Configuration";
            this.TSMI_CopyConfig.Click += new System.EventHandler(this.copyConfigToolStripMenuItem_Click);
            // 
            // TSMI_CopyCSV 
            // 
            this.TSMI_CopyCSV.Name = "TSMI_CopyCSV";
            this.TSMI_CopyCSV.Size = new System.Drawing.Size(182, 22);
            this.TSMI_CopyCSV.Text = "&Copy Item to Clipboard as CSV";
            // This entry is the second child of Copy. It is attached to the submenu before its
            // properties are set here.
            this.TSMI_CopyCSV.Click += new System.EventHandler(this.CopyCSVToolStripMenuItem_Click);
            // 
            // TSMI_CopyServerItem 
            // 
            this.TSMI_CopyServerItem.Name = "TSMI_CopyServerItem";
            this.TSMI_CopyServerItem.Size = new System.Drawing.Size(182, 22);
            this.TSMI_CopyServerItem.Text = "&Copy Item/Server";
            this.TSMI_CopyServerItem.Click += new System.EventHandler(this.CopyServerToolStripMenuItem_Click);
            // 
            // TSMI_PasteServerItem 
            // 
            this.TSMI_PasteServerItem.Name = "TSMI_PasteServerItem";
            this.TSMI_PasteServerItem.Size = new System.Drawing.Size(182, 22);
            this.TSMI_PasteServerItem.Text = "Paste Item/Server";
            // Paste Item/Server uses the 182 width of the More... entries, but it goes into the
            // top-level list, while its counterpart Copy Item/Server sits inside More....
            this.TSMI_PasteServerItem.Click += new System.EventHandler(this.PasteServerToolStripMenuItem_Click);

            // 
            // TSMI_Delete 
            // 
            this.TSMI_Delete.Name = "TSMI_Delete";
            this.TSMI_Delete.Size = new System.Drawing.Size(182, 22);
            this.TSMI_Delete.Text = "&Delete";
            // Keys.Delete is this entry's shortcut and is shown next to its caption.
            this.TSMI_Delete.ShortcutKeys = Keys.Delete;
            this.TSMI_Delete.ShowShortcutKeys = true;
            this.TSMI_Delete.Click += new System.EventHandler(this.TSMI_Delete_Click);
            // 
            // TSMI_DeleteTrigger 
            // 
            this.TSMI_DeleteTrigger.Name = "TSMI_DeleteTrigger";
            this.TSMI_DeleteTrigger.Size = new System.Drawing.Size(182, 22);
            this.TSMI_DeleteTrigger.Text = "Delete &Trigger";
            this.TSMI_DeleteTrigger.Click += new System.EventHandler(this.TSMI_DeleteTrigger_Click);
            // 
            // TSMI_EditTrigger 
            // 
            this.TSMI_EditTrigger.Name = "TSMI_EditTrigger";
            this.TSMI_EditTrigger.Size = new System.Drawing.Size(182, 22);
            this.TSMI_EditTrigger.Text = "&Edit Trigger";
            this.TSMI_EditTrigger.Click += new System.EventHandler(this.TSMI_EditTrigger_Click);
            // 
            // TSMI_EnableTrigger 
            // 
            this.TSMI_EnableTrigger.Name = "TSMI_StartTrigger";
            this.TSMI_EnableTrigger.Size = new System.Drawing.Size(182, 22);
            this.TSMI_EnableTrigger.Text = "E&nable Trigger";
            // The Enable and Disable Trigger entries call TSMI_StartTrigger_Click and
            // TSMI_StopTrigger_Click, and their Names are TSMI_StartTrigger and TSMI_StopTrigger.
            // A search by Name or by handler has to use Start and Stop, not Enable and Disable.
            this.TSMI_EnableTrigger.Click += new System.EventHandler(this.TSMI_StartTrigger_Click);
            // 
            // TSMI_DisableTrigger 
            // 
            this.TSMI_DisableTrigger.Name = "TSMI_StopTrigger";
            this.TSMI_DisableTrigger.Size = new System.Drawing.Size(182, 22);
            this.TSMI_DisableTrigger.Text = "Dis&able Trigger";
            this.TSMI_DisableTrigger.Click += new System.EventHandler(this.TSMI_StopTrigger_Click);
            // 
            // TSMI_SetAlias
            // 
            this.TSMI_SetAlias.Name = "TSMI_SetAlias";
            this.TSMI_SetAlias.Size = new System.Drawing.Size(182, 22);
            this.TSMI_SetAlias.Text = "&Set Alias";
            this.TSMI_SetAlias.Click += new System.EventHandler(this.TSMI_SetAlias_Click);
            // 
            // TSMI_ChangeModbusItemTarget
            //
            this.TSMI_ChangeModbusItemTarget.Name = "TSMI_ChangeModbusItemTarget";
            this.TSMI_ChangeModbusItemTarget.Size = new System.Drawing.Size(182, 22);
            this.TSMI_ChangeModbusItemTarget.Text = "Update Modbus Destination";
            // The caption "Update Modbus Destination" is handled by TSMI_SetSlaveAddress_Click.
            // The field name, the caption and the handler each use different wording.
            this.TSMI_ChangeModbusItemTarget.Click += new System.EventHandler(this.TSMI_SetSlaveAddress_Click);
            //
            // TSMI_ModbusSlaveGenerateCSV
            //
            this.TSMI_ModbusSlaveGenerateCSV.Name = "TSMI_ModbusSlaveGenerateCSV";
            this.TSMI_ModbusSlaveGenerateCSV.Size = new System.Drawing.Size(182, 22);
            this.TSMI_ModbusSlaveGenerateCSV.Text = "Convert to Modbus Slave Server";
            this.TSMI_ModbusSlaveGenerateCSV.Click += new System.EventHandler(this.TSMI_ModbusSlaveGenerateCSV_Click);
            //
            // TSMI_ModbusSlaveGetSourceItem
            //
            this.TSMI_ModbusSlaveGetSourceItem.Name = "TSMI_ModbusSlaveGenerateCSV";
            this.TSMI_ModbusSlaveGetSourceItem.Size = new System.Drawing.Size(182, 22);
            this.TSMI_ModbusSlaveGetSourceItem.Text = "Convert to Modbus Slave Server";
            // This entry has the same Name and caption as TSMI_ModbusSlaveGenerateCSV but its own
            // handler, TSMI_ModbusSlaveGetSourceItem_Click. Only the field and the handler tell
            // the two apart.
            this.TSMI_ModbusSlaveGetSourceItem.Click += new System.EventHandler(this.TSMI_ModbusSlaveGetSourceItem_Click);
            // 
            // TSMI_InvertSelection
            // 
            this.TSMI_InvertSelection.Name = "TSMI_InvertSelection";
            this.TSMI_InvertSelection.Size = new System.Drawing.Size(182, 22);
            this.TSMI_InvertSelection.Text = "&Invert Selected Items";
            this.TSMI_InvertSelection.Click += new System.EventHandler(this.TSMI_InvertSelection_Click);
            // 
            //TSMI_SaveSelectedItems
            // 
            this.TSMI_SaveSelectedItems.Name = "TSMI_SaveSelectedItems";
            this.TSMI_SaveSelectedItems.Size = new System.Drawing.Size(182, 22);
            this.TSMI_SaveSelectedItems.Text = "Sa&ve Selected";
            this.TSMI_SaveSelectedItems.Click += new System.EventHandler(this.TSMI_SaveSelectedItems_Click);

            //
            // TSMI_SubscribeAllEvents
            //
            this.TSMI_SubscribeAllEvents.Name = "TSMI_SubscribeAllEvents";
            this.TSMI_SubscribeAllEvents.Size = new System.Drawing.Size(197, 22);
            this.TSMI_SubscribeAllEvents.Text = "&Subscribe all events";
            // This handler follows a different naming scheme, ts_subscribeAllEvents_Click, from
            // the TSMI_ and TSB_ handlers around it.
            this.TSMI_SubscribeAllEvents.Click += new System.EventHandler(this.ts_subscribeAllEvents_Click);
            //
            // TSMI_CreateMqttTopic
            //
            this.TSMI_CreateMqttTopic.Name = "TSMI_CreateMqttTopic";
            this.TSMI_CreateMqttTopic.Size = new System.Drawing.Size(197, 22);
            this.TSMI_CreateMqttTopic.Text = "&Create new Topic";
            // The handler is attached as a method group, which C# converts to an EventHandler just
            // like the explicit new System.EventHandler(...) form used elsewhere in this method.
            this.TSMI_CreateMqttTopic.Click += TSMI_CreateMqttTopic_click;
            //
            // TSMI_AddToShortcutServer
            //
            this.TSMI_AddToShortcutServer.Name = "TSMI_AddToShortcutServer";
            this.TSMI_AddToShortcutServer.Size = new System.Drawing.Size(197, 22);
            this.TSMI_AddToShortcutServer.Text = "&Create OPC UA Server";
            // Create OPC UA Server, Create OPC DA Server, Create new Topic, Create Local Broker
            // and Create Calculation all start with "&Create" in the same top-level menu, so C
            // alone does not pick one of them.
            this.TSMI_AddToShortcutServer.Click += new System.EventHandler(this.TSMI_CreateShortcutServer_Click);

            //
            // TSMI_AddToDAShortcutServer
            //
            this.TSMI_AddToDAShortcutServer.Name = "TSMI_AddDaShortcutServer";
            this.TSMI_AddToDAShortcutServer.Size = new System.Drawing.Size(197, 22);
            this.TSMI_AddToDAShortcutServer.Text = "&Create OPC DA Server";
            // The field name says AddToDAShortcutServer, while the Name is
            // TSMI_AddDaShortcutServer and the handler is TSMI_CreateDAShortcutServer_Click.
            this.TSMI_AddToDAShortcutServer.Click += new System.EventHandler(this.TSMI_CreateDAShortcutServer_Click);
            //
            // TSMI_ServerConfiguration
            //
            this.TSMI_ServerConfiguration.Name = "TSMI_ServerConfiguration";
            this.TSMI_ServerConfiguration.Size = new System.Drawing.Size(197, 22);
            this.TSMI_ServerConfiguration.Text = "&Configuration";
            this.TSMI_ServerConfiguration.Click += new System.EventHandler(this.TSMI_ServerConfiguration_Click);
            //
            // TSMI_RestartUAServer
            //
            this.TSMI_RestartUAServer.Name = "TSMI_RestartUAServer";
            this.TSMI_RestartUAServer.Size = new System.Drawing.Size(197, 22);
            this.TSMI_RestartUAServer.Text = "Res&tart Server";
            this.TSMI_RestartUAServer.Click += new System.EventHandler(this.TSMI_RestartUAServer_Click);

            // This call runs before the final fill of cmsRightClick. That fill adds
            // TSMI_RestApiCommand_MainMenu, which is not configured anywhere else in this method.
            Initialize_RestApiCommandMenuItems();

            //
            // TSMI_CreateSourceMqttBroker
            //
            this.TSMI_CreateSourceMqttBroker.Name = "TSMI_CreateSourceMqttBroker";
            this.TSMI_CreateSourceMqttBroker.Size = new System.Drawing.Size(197, 22);
            this.TSMI_CreateSourceMqttBroker.Text = "&Create Local Broker";
            this.TSMI_CreateSourceMqttBroker.Click += new System.EventHandler(this.TSMI_CreateSourceMqttBroker_Click);

            //
            // TSMI_RunAsAService
            //
            this.TSMI_RunAsAService.Name = "TSMI_RunAsAService";
            this.TSMI_RunAsAService.Size = new System.Drawing.Size(197, 22);
            this.TSMI_RunAsAService.Text = "&Run As a Service";
            this.TSMI_RunAsAService.Click += new System.EventHandler(this.TSMI_RunAsAService_Click);

            //
            // TSMI_RemoveServerFromOPCEnumBrowse
            //
            this.TSMI_RemoveServerFromOPCEnumBrowse.Name = "TSMI_RemoveServerFromOPCEnumBrowse";
            this.TSMI_RemoveServerFromOPCEnumBrowse.Size = new System.Drawing.Size(197, 22);
            this.TSMI_RemoveServerFromOPCEnumBrowse.Text = "&Hide server";
            // The caption "Hide server" belongs to the field named after removing a server from
            // the OPC enumeration browse. The next two removal entries both use "Remo&ve", so V is
            // a shared access key in the top-level menu.
            this.TSMI_RemoveServerFromOPCEnumBrowse.Click += new System.EventHandler(this.TSMI_RemoveServerFromOPCEnumBrowse_Click);

            //
            // TSMI_RemoveServerFromRegistry
            //
            this.TSMI_RemoveServerFromRegistry.Name = "TSMI_RemoveServerFromRegistry";
            this.TSMI_RemoveServerFromRegistry.Size = new System.Drawing.Size(197, 22);
            this.TSMI_RemoveServerFromRegistry.Text = "Remo&ve Server from Computer";
            this.TSMI_RemoveServerFromRegistry.Click += new System.EventHandler(this.TSMI_RemoveServerFromRegistry_Click);

            //
            // TSMI_RemoveServerFromCache
            //
            this.TSMI_RemoveServerFromCache.Name = "TSMI_RemoveServerFromCache";
            this.TSMI_RemoveServerFromCache.Size = new System.Drawing.Size(197, 22);
            this.TSMI_RemoveServerFromCache.Text = "Remo&ve from OPC Expert Cache file";
            // The three removal entries each have their own handler: hide, remove from the
            // computer, and remove from the cache file.
            this.TSMI_RemoveServerFromCache.Click += new System.EventHandler(this.TSMI_RemoveServerFromCache_Click);

            //
            // TSMI_CreateCalculation
            //
            this.TSMI_CreateCalculation.Name = "TSMI_CreateCalculation";
            this.TSMI_CreateCalculation.Size = new System.Drawing.Size(197, 22);
            this.TSMI_CreateCalculation.Text = "&Create Calculation";
            this.TSMI_CreateCalculation.Click += new System.EventHandler(this.TSMI_CreateCalculation_Click);

            //
            // TSMI_EditCalculation
            //
            this.TSMI_EditCalculation.Name = "TSMI_EditCalculation";
            this.TSMI_EditCalculation.Size = new System.Drawing.Size(197, 22);
            this.TSMI_EditCalculation.Text = "&Edit Calculation";
            this.TSMI_EditCalculation.Click += new System.EventHandler(this.TSMI_EditCalculation_Click);

            //
            // TSMI_RemoveCalculation
            //
            this.TSMI_RemoveCalculation.Name = "TSMI_RemoveCalculation";
            this.TSMI_RemoveCalculation.Size = new System.Drawing.Size(197, 22);
            this.TSMI_RemoveCalculation.Text = "&Delete Calculation";
            // Create, Edit and Delete Calculation are three separate top-level entries with one
            // handler each. They are unrelated to the checkable Create Calculation toggle under
            // Monitor Computer.
            this.TSMI_RemoveCalculation.Click += new System.EventHandler(this.TSMI_RemoveCalculation_Click);


            //
            // TSMI_InitiateFailover
            //
            this.TSMI_InitiateFailover.Name = "TSMI_InitiateFailover";
            this.TSMI_InitiateFailover.Size = new System.Drawing.Size(197, 22);
            this.TSMI_InitiateFailover.Text = "&Initiate failover";
            this.TSMI_InitiateFailover.Click += new System.EventHandler(this.TSMI_InitiateFailover_Click);

            //
            //TSMI_EditItem
            //
            this.TSMI_EditItem.Name = "TSMI_EditItem";
            this.TSMI_EditItem.Size = new System.Drawing.Size(197, 22);
            this.TSMI_EditItem.Text = "&Edit";
            // Edit and Properties both run TSMI_Properties_Click, so they differ only in caption
            // and position. Edit is in the middle of the strip and Properties is its last entry.
            this.TSMI_EditItem.Click += new System.EventHandler(this.TSMI_Properties_Click);

            // 
            // TSMI_Properties
            // 
            this.TSMI_Properties.Name = "TSMI_Properties";
            this.TSMI_Properties.Size = new System.Drawing.Size(197, 22);
            this.TSMI_Properties.Text = "P&roperties";
            this.TSMI_Properties.Click += new System.EventHandler(this.TSMI_Properties_Click);
            // With ShortcutKeys at None, ShowShortcutKeys has no key to display, so no shortcut
            // text appears beside Properties.
            this.TSMI_Properties.ShortcutKeys = ((Keys)(Keys.None));
            this.TSMI_Properties.ShowShortcutKeys = true;

            //
            // TSMI_Trigger
            //
            this.TSMI_Trigger.Name = "TSMI_Trigger";
            // The Trigger submenu order is Create, Delete, Disable, Edit, Enable. A click on the
            // parent runs TSMI_AddTrigger_Click, the same handler as Create Trigger.
            this.TSMI_Trigger.DropDownItems.AddRange(new ToolStripItem[] { this.TSMI_CreateTrigger, this.TSMI_DeleteTrigger, this.TSMI_DisableTrigger, this.TSMI_EditTrigger, this.TSMI_EnableTrigger});
            this.TSMI_Trigger.Size = new System.Drawing.Size(137, 22);
            this.TSMI_Trigger.Text = "&Trigger";
            this.TSMI_Trigger.Click += new System.EventHandler(this.TSMI_AddTrigger_Click);

            //
            //TSMI_CreateTrigger
            //
            this.TSMI_CreateTrigger.Name = "TSMI_CreateTrigger";
            this.TSMI_CreateTrigger.Size = new System.Drawing.Size(137, 22);
            this.TSMI_CreateTrigger.Text = "Create &Trigger";
            this.TSMI_CreateTrigger.Click += new System.EventHandler(this.TSMI_AddTrigger_Click);

            //
            // TSMI_DAConnectTypeMenu
            //
            this.TSMI_DAConnectTypeMenu.Name = "TSMI_DAConnectTypeMenu";
            this.TSMI_DAConnectTypeMenu.Size = new System.Drawing.Size(137, 22);
            this.TSMI_DAConnectTypeMenu.Text = "DA Browse Type";
            this.TSMI_DAConnectTypeMenu.DropDownItems.AddRange(
                new ToolStripItem[]
                {
                });

            //
            // TSMI_DAConnectTypeNoBrowse
            //
            this.TSMI_DAConnectTypeNoBrowse.Name = "TSMI_DAConnectTypeNoBrowse";
            this.TSMI_DAConnectTypeNoBrowse.Size = new System.Drawing.Size(137, 22);
            this.TSMI_DAConnectTypeNoBrowse.Text = "Do &not browse";
            this.TSMI_DAConnectTypeNoBrowse.Checked = false;
            this.TSMI_DAConnectTypeNoBrowse.CheckOnClick = true;
            // All four DA browse options share TSMI_ToggleDAConnectionType_Click, which receives
            // the clicked option as its sender.
            this.TSMI_DAConnectTypeNoBrowse.Click += TSMI_ToggleDAConnectionType_Click;

            //
            // TSMI_DAConnectType100Elements
            //
            this.TSMI_DAConnectType100Elements.Name = "TSMI_DAConnectType100Elements";
            this.TSMI_DAConnectType100Elements.Size = new System.Drawing.Size(137, 22);
            this.TSMI_DAConnectType100Elements.Text = "Browse only &first 100 elements";
            this.TSMI_DAConnectType100Elements.Checked = false;
            this.TSMI_DAConnectType100Elements.CheckOnClick = true;
            this.TSMI_DAConnectType100Elements.Click += TSMI_ToggleDAConnectionType_Click;

            //
            // TSMI_DAConnectTypeStanderd
            //
            this.TSMI_DAConnectTypeStanderd.Name = "TSMI_DAConnectTypeStanderd";
            this.TSMI_DAConnectTypeStanderd.Size = new System.Drawing.Size(137, 22);
            this.TSMI_DAConnectTypeStanderd.Text = "Browse &all elements in groups of 100";
            // Only this option starts checked. CheckOnClick toggles just the clicked entry's own
            // Checked value and nothing in this method clears the other three, so any rule that
            // exactly one option stays checked is not enforced here.
            this.TSMI_DAConnectTypeStanderd.Checked = true;
            this.TSMI_DAConnectTypeStanderd.CheckOnClick = true;
            this.TSMI_DAConnectTypeStanderd.Click += TSMI_ToggleDAConnectionType_Click;

            //
            // TSMI_DAConnectTypeSingleGroup
            //
            this.TSMI_DAConnectTypeSingleGroup.Name = "TSMI_DAConnectTypeSingleGroup";
            this.TSMI_DAConnectTypeSingleGroup.Size = new System.Drawing.Size(137, 22);
            this.TSMI_DAConnectTypeSingleGroup.Text = "Browse all elements in a single &group";
            this.TSMI_DAConnectTypeSingleGroup.Checked = false;
            this.TSMI_DAConnectTypeSingleGroup.CheckOnClick = true;
            this.TSMI_DAConnectTypeSingleGroup.Click += TSMI_ToggleDAConnectionType_Click;

            //
            // TSMI_UserAccessControl
            //
            this.TSMI_UserAccessControl.Name = "TSMI_UserAccessControl";
            this.TSMI_UserAccessControl.Size = new System.Drawing.Size(137, 22);
            this.TSMI_UserAccessControl.Text = "Sec&urity";
            // The caption reads "Security", while the field is TSMI_UserAccessControl and the
            // handler is TSMI_Security_Click.
            this.TSMI_UserAccessControl.Click += new System.EventHandler(this.TSMI_Security_Click);

            //
            // TSMI_ShowJsonTreeViewer
            //
            this.TSMI_ShowJsonTreeViewer.Name = "TSMI_ShowJsonTreeViewer";
            this.TSMI_ShowJsonTreeViewer.Size = new System.Drawing.Size(197, 22);
            this.TSMI_ShowJsonTreeViewer.Text = "O&pen JSON Viewer";
            this.TSMI_ShowJsonTreeViewer.Click += new System.EventHandler(this.TSMI_ShowJsonTreeViewer_Click);

            // 
            // TSMI_MQTT_SubscribeToTopic
            // 
            this.TSMI_MQTT_SubscribeToTopic.Name = "TSMI_MQTT_SubscribeToTopic";
            this.TSMI_MQTT_SubscribeToTopic.Size = new System.Drawing.Size(197, 22);
            this.TSMI_MQTT_SubscribeToTopic.Text = "&Subscribe to topic";
            // Subscribe to topic has its own Click handler and also opens a submenu. The submenu
            // holds Subscribe to all topics and the Sparkplug B entry, both attached below.
            this.TSMI_MQTT_SubscribeToTopic.Click += new System.EventHandler(this.TSMI_MQTT_SubscribeToTopic_Click);

            // 
            // TSMI_MQTT_SubscribeToAllTopics
            // 
            this.TSMI_MQTT_SubscribeToAllTopics.Name = "TSMI_MQTT_SubscribeToAllTopics";
            this.TSMI_MQTT_SubscribeToAllTopics.Size = new System.Drawing.Size(197, 22);
            this.TSMI_MQTT_SubscribeToAllTopics.Text = "Subscribe to &all topics";
            this.TSMI_MQTT_SubscribeToAllTopics.Click += new System.EventHandler(this.TSMI_MQTT_SubscribeToAllTopics_Click);

            // The all-topics entry is attached first and the Sparkplug B entry second, which sets
            // their order in the submenu.
            this.TSMI_MQTT_SubscribeToTopic.DropDownItems.Add(this.TSMI_MQTT_SubscribeToAllTopics);
            
            // 
            // TSMI_MQTT_SubscribeToSpbVTopic
            // 
            this.TSMI_MQTT_SubscribeToSpbVTopic.Name = "TSMI_MQTT_SubscribeToSpbVTopic";
            this.TSMI_MQTT_SubscribeToSpbVTopic.Size = new System.Drawing.Size(197, 22);
            // The caption is built at run time from the Sparkplug B namespace (SparkplugB.Namespace).
            this.TSMI_MQTT_SubscribeToSpbVTopic.Text = string.Format("Subscribe to \"{0}\"", Resources.SparkplugB.Namespace);
            this.TSMI_MQTT_SubscribeToSpbVTopic.Click += new System.EventHandler(this.TSMI_MQTT_SubscribeToSpbVTopic_Click);

            // This entry's caption is fixed when this method runs. A later change to the resource
            // value does not update the caption of a menu that has already been built.
            this.TSMI_MQTT_SubscribeToTopic.DropDownItems.Add(this.TSMI_MQTT_SubscribeToSpbVTopic);

            // 
            // TSMI_MQTT_UnsubscribeFromTopic
            // 
            this.TSMI_MQTT_UnsubscribeFromTopic.Name = "TSMI_MQTT_UnsubscribeFromTopic";
            this.TSMI_MQTT_UnsubscribeFromTopic.Size = new System.Drawing.Size(197, 22);
            this.TSMI_MQTT_UnsubscribeFromTopic.Text = "&Unsubscribe from topic";
            // Unsubscribe from topic mirrors the subscribe entry: it has its own handler plus a
            // single child that unsubscribes from all topics.
            this.TSMI_MQTT_UnsubscribeFromTopic.Click += new System.EventHandler(this.TSMI_MQTT_UnsubscribeFromTopic_Click);

            // 
            // TSMI_MQTT_UnsubscribeToFromAllTopics
            // 
            this.TSMI_MQTT_UnsubscribeToFromAllTopics.Name = "TSMI_MQTT_UnsubscribeToFromAllTopics";
            this.TSMI_MQTT_UnsubscribeToFromAllTopics.Size = new System.Drawing.Size(197, 22);
            this.TSMI_MQTT_UnsubscribeToFromAllTopics.Text = "&Unsubscribe from all topics";
            this.TSMI_MQTT_UnsubscribeToFromAllTopics.Click += new System.EventHandler(this.TSMI_MQTT_UnsubscribeToFromAllTopics_Click);

            this.TSMI_MQTT_UnsubscribeFromTopic.DropDownItems.Add(this.TSMI_MQTT_UnsubscribeToFromAllTopics);

            //
            // TSMI_UninstallDAServer
            //
            this.TSMI_UninstallDAServer.Name = "TSMI_UninstallDAServer";
            this.TSMI_UninstallDAServer.Size = new System.Drawing.Size(137, 22);
            this.TSMI_UninstallDAServer.Text = "Remove &Server from Computer";
            // This caption nearly matches TSMI_RemoveServerFromRegistry's "Remove Server from
            // Computer", but this entry runs TSMI_UninstalledDAServer_Click.
            this.TSMI_UninstallDAServer.Click += new System.EventHandler(this.TSMI_UninstalledDAServer_Click);

            //
            // TSMI_LoggingLevel_Off
            //          
            this.TSMI_LoggingLevel_Off.Name = "TSMI_LoggingLevel_Off";
            this.TSMI_LoggingLevel_Off.Size = new System.Drawing.Size(137, 22);
            this.TSMI_LoggingLevel_Off.Text = "&Off";
            // The Tag stores the Debugging.FilterChoices value, so the shared
            // TSMI_LoggingLevel_DropDownItem_Click handler can read the chosen level from the
            // sender. None of the four level entries needs a handler of its own.
            this.TSMI_LoggingLevel_Off.Tag = Debugging.FilterChoices.Off;
            this.TSMI_LoggingLevel_Off.Click += new System.EventHandler(this.TSMI_LoggingLevel_DropDownItem_Click);

            //
            // TSMI_LoggingLevel_Error
            //
            this.TSMI_LoggingLevel_Error.Name = "TSMI_LoggingLevel_Error";
            this.TSMI_LoggingLevel_Error.Size = new System.Drawing.Size(137, 22);
            this.TSMI_LoggingLevel_Error.Text = "&Low";
            // The captions do not reuse the enum names: Error shows as Low, Warning as Medium and
            // Debug as High, while Off keeps its name. A user picking Medium therefore chooses
            // FilterChoices.Warning.
            this.TSMI_LoggingLevel_Error.Tag = Debugging.FilterChoices.Error;
            this.TSMI_LoggingLevel_Error.Click += new System.EventHandler(this.TSMI_LoggingLevel_DropDownItem_Click);

            //
            // TSMI_LoggingLevel_Warning
            //
            this.TSMI_LoggingLevel_Warning.Name = "TSMI_LoggingLevel_Warning";
            this.TSMI_LoggingLevel_Warning.Size = new System.Drawing.Size(137, 22);
            this.TSMI_LoggingLevel_Warning.Text = "&Medium";
            this.TSMI_LoggingLevel_Warning.Tag = Debugging.FilterChoices.Warning;
            this.TSMI_LoggingLevel_Warning.Click += new System.EventHandler(this.TSMI_LoggingLevel_DropDownItem_Click);

            //
            // TSMI_LoggingLevel_Debug
            //
            this.TSMI_LoggingLevel_Debug.Name = "TSMI_LoggingLevel_Debug";
            this.TSMI_LoggingLevel_Debug.Size = new System.Drawing.Size(137, 22);
            this.TSMI_LoggingLevel_Debug.Text = "&High";
            this.TSMI_LoggingLevel_Debug.Tag = Debugging.FilterChoices.Debug;
            this.TSMI_LoggingLevel_Debug.Click += new System.EventHandler(this.TSMI_LoggingLevel_DropDownItem_Click);

            //
            // TSMI_LoggingLevel
            //
            this.TSMI_LoggingLevel.Name = "TSMI_LoggingLevel";
            this.TSMI_LoggingLevel.Size = new System.Drawing.Size(137, 22);
            this.TSMI_LoggingLevel.Text = "&Logging Level";
            // DropDownOpening fires every time the submenu is about to open, so
            // TSMI_LoggingLevel_DropDownOpening runs on each opening rather than once.
            this.TSMI_LoggingLevel.DropDownOpening += TSMI_LoggingLevel_DropDownOpening;
            // The levels are listed from High down to Off, so the most detailed level is at the
            // top of the submenu.
            this.TSMI_LoggingLevel.DropDownItems.AddRange(
                new ToolStripItem[]
                {
                    TSMI_LoggingLevel_Debug,
                    TSMI_LoggingLevel_Warning,
                    TSMI_LoggingLevel_Error,
                    TSMI_LoggingLevel_Off,
                });


            // 
            // TSMI_EditRestApiServerLicensing
            //
            this.TSMI_EditRestApiServerLicensing.Name = "TSMI_EditRestApiServerLicensing";
            this.TSMI_EditRestApiServerLicensing.Size = new System.Drawing.Size(137, 22);
            this.TSMI_EditRestApiServerLicensing.Text = "Online &Licensing Configuration";
            // This is the last entry configured here. Right after it, cmsRightClick receives the
            // top-level entries, and the order of that list is the order on screen. Entries
            // configured earlier but nested, such as Ping, the port entries or the trigger
            // children, appear only inside their parents.
            this.TSMI_EditRestApiServerLicensing.Click += new System.EventHandler(this.TSMI_EditRestApiServerLicensing_Click);
            //
            // cms_RightClick
            // 
            this.cmsRightClick.Items.AddRange(new ToolStripItem[]
            {
                this.TSMI_Reconnect ,
                this.TSMI_Disconnect ,
                this.TSMI_Connect ,
                this.TSMI_ConnectTest ,
                this.TSMI_DAConnectTypeMenu,
                this.TSMI_ActivateLicense ,
                this.TSMI_AddMimic,
                this.TSMI_EditMimic, 
                this.TSMI_FixMimic,               
                this.TSMI_AddRedundantServer ,
                this.TSMI_StopBrowsing,
                this.TSMI_AddComputer ,
                this.TSMI_Refresh ,
                this.TSMI_BrowseDeep,
                this.TSMI_Write ,
                this.TSMI_ExportData,
                this.TSMI_DeleteComputer ,
                this.TSMI_Synchronize ,
                this.TSMI_PingMenu ,
                this.TSMI_AddServer ,
                this.TSMI_VerifyMimics,                
                this.TSMI_PortScanKnownServers,
                this.TSMI_ImportServers ,
                this.TSMI_ExportItems ,
                this.TSMI_CreateSQLItem ,
                this.TSMI_CreateSQLItems ,
                this.TSMI_ImportServersViaMQTT,
                this.TSMI_MonitorAlarmsAndConditions,
                this.TSMI_ArchiveAlarmsAndConditions,
                this.TSMI_AddItem,
                this.TSMI_Archive ,
                this.TSMI_Call ,
                this.TSMI_Trend ,
                this.TSMI_HMI ,
                this.TSMI_Trigger,
                this.TSMI_ServerConfiguration,
                this.TSMI_PasteServerItem,
                this.TSMI_SubscribeAllEvents ,
                this.TSMI_CreateMqttTopic,
                this.TSMI_CreateSourceMqttBroker,
                this.TSMI_RemoveServerFromOPCEnumBrowse,
                this.TSMI_RemoveServerFromRegistry,
                this.TSMI_RemoveServerFromCache,
                this.TSMI_CreateCalculation,
                this.TSMI_EditCalculation,
                this.TSMI_RemoveCalculation,
                this.TSMI_InitiateFailover,
                this.TSMI_EditItem,
                this.TSMI_CSVPlaybackWindow,
                this.TSMI_ClearCredentials,
                this.TSMI_MQTT_SubscribeToTopic,
                this.TSMI_ShowJsonTreeViewer,
                this.TSMI_AddToShortcutServer,
                this.TSMI_AddToDAShortcutServer,
                this.TSMI_LoggingLevel,
                this.TSMI_RestartUAServer,
                this.TSMI_EditRestApiServerLicensing,
                this.TSMI_RunAsAService,
                this.TSMI_UserAccessControl,
                this.TSMI_RestApiCommand_MainMenu,
                this.TSMI_ModbusSlaveGenerateCSV,
                this.TSMI_MQTT_UnsubscribeFromTopic,
                this.TSMI_UninstallDAServer,
                this.TSMI_More,
                this.TSMI_Properties,
            });                
        }
    }
}
