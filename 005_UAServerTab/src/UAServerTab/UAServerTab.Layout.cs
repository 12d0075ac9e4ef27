using System;
using System.Windows.Forms;

namespace UAServerTab
{
    /// <summary>
    /// The controls the tab's handlers work with and that UAServerTab.Designer.cs (a layout of another
    /// version) lacks: the server and item menus, the service fields, Publish and Start, the icons and
    /// the GUI timer. They join the designer's list (lv_VirtualBridge).
    /// </summary>
    public partial class UAServerTab
    {
        private ToolStripMenuItem startToolstripmenuitem;
        private ToolStripMenuItem stopToolStripMenuItem;
        private ToolStripMenuItem connectToolStripMenuItem;
        private ToolStripMenuItem disconnectToolStripMenuItem;
        private ToolStripMenuItem oPCServerOptionsToolStripMenuItem;
        private ToolStripMenuItem installAsAWindowsServiceToolStripMenuItem;
        private ToolStripMenuItem uninstallWindowsServiceToolStripMenuItem;
        private ToolStripMenuItem openservicestoolStripMenuItem1;
        private ToolStripMenuItem destinationServerSettingsToolStripMenuItem;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem enableToolStripMenuItem;
        private ToolStripMenuItem disableToolStripMenuItem;
        private ToolStripMenuItem pauseToolStripMenuItem;
        private ToolStripMenuItem unpauseToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripMenuItem changeUpdateRateToolStripMenuItem;
        private ToolStripMenuItem synchronizeToolStripMenuItem;
        private ToolStripMenuItem refreshStatusToolStripMenuItem;
        private ToolStripMenuItem readHistoryToolStripMenuItem;
        private ToolStripMenuItem trendToolStripMenuItem;
        private ToolStripMenuItem addTriggerToolStripMenuItem;
        private ToolStripMenuItem removeTriggerToolStripMenuItem;
        private ToolStripMenuItem editTriggerToolStripMenuItem;
        private ToolStripMenuItem createCalculationToolStripMenuItem;
        private ToolStripMenuItem showAllColumnsToolStripMenuItem;
        private ToolStripMenuItem serverToolStripMenuItem;
        private ContextMenuStrip cms_RightClick;
        private ImageList imIcons;
        private Timer t_GuiTimer;
        private FlowLayoutPanel p_Service;
        private TextBox tb_Servicename;
        private TextBox tb_ServiceDirectory;
        private TextBox tb_url;
        private Button btn_Start;
        private Button btn_Publish;

        private void InitializeLayout()
        {
            imIcons = new ImageList(components ?? (components = new System.ComponentModel.Container())) { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new System.Drawing.Size(16, 16) };
            t_GuiTimer = new Timer(components) { Interval = 500 };
            t_GuiTimer.Tick += t_GuiTimer_Tick;
            serverToolStripMenuItem = new ToolStripMenuItem("Server");
            startToolstripmenuitem = new ToolStripMenuItem("Start", null, startToolstripmenuitem_Click) { Name = "startToolstripmenuitem" };
            stopToolStripMenuItem = new ToolStripMenuItem("Stop", null, stopToolStripMenuItem_Click) { Name = "stopToolStripMenuItem" };
            connectToolStripMenuItem = new ToolStripMenuItem("Connect", null, connectToolStripMenuItem_Click) { Name = "connectToolStripMenuItem" };
            disconnectToolStripMenuItem = new ToolStripMenuItem("Disconnect", null, disconnectToolStripMenuItem_Click) { Name = "disconnectToolStripMenuItem" };
            oPCServerOptionsToolStripMenuItem = new ToolStripMenuItem("OPC Server Options", null, oPCServerOptionsToolStripMenuItem_Click) { Name = "oPCServerOptionsToolStripMenuItem" };
            installAsAWindowsServiceToolStripMenuItem = new ToolStripMenuItem("Install as a Windows Service", null, installAsAWindowsServiceToolStripMenuItem_Click) { Name = "installAsAWindowsServiceToolStripMenuItem" };
            uninstallWindowsServiceToolStripMenuItem = new ToolStripMenuItem("Uninstall Windows Service", null, uninstallWindowsServiceToolStripMenuItem_Click) { Name = "uninstallWindowsServiceToolStripMenuItem" };
            openservicestoolStripMenuItem1 = new ToolStripMenuItem("Open Services", null, openservicestoolStripMenuItem1_Click) { Name = "openservicestoolStripMenuItem1" };
            destinationServerSettingsToolStripMenuItem = new ToolStripMenuItem("Destination Server Settings", null, destinationServerSettingsToolStripMenuItem_Click) { Name = "destinationServerSettingsToolStripMenuItem" };
            closeToolStripMenuItem = new ToolStripMenuItem("Close", null, closeToolStripMenuItem_Click) { Name = "closeToolStripMenuItem" };
            serverToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { startToolstripmenuitem, stopToolStripMenuItem, connectToolStripMenuItem, disconnectToolStripMenuItem, oPCServerOptionsToolStripMenuItem, installAsAWindowsServiceToolStripMenuItem, uninstallWindowsServiceToolStripMenuItem, openservicestoolStripMenuItem1, destinationServerSettingsToolStripMenuItem, closeToolStripMenuItem });
            cms_RightClick = new ContextMenuStrip(components);
            editToolStripMenuItem = new ToolStripMenuItem("Edit", null, editToolStripMenuItem_Click) { Name = "editToolStripMenuItem" };
            enableToolStripMenuItem = new ToolStripMenuItem("Enable", null, enableToolStripMenuItem_Click) { Name = "enableToolStripMenuItem" };
            disableToolStripMenuItem = new ToolStripMenuItem("Disable", null, disableToolStripMenuItem_Click) { Name = "disableToolStripMenuItem" };
            pauseToolStripMenuItem = new ToolStripMenuItem("Pause", null, pauseToolStripMenuItem_Click) { Name = "pauseToolStripMenuItem" };
            unpauseToolStripMenuItem = new ToolStripMenuItem("Unpause", null, unpauseToolStripMenuItem_Click) { Name = "unpauseToolStripMenuItem" };
            deleteToolStripMenuItem = new ToolStripMenuItem("Delete", null, deleteToolStripMenuItem_Click) { Name = "deleteToolStripMenuItem" };
            changeUpdateRateToolStripMenuItem = new ToolStripMenuItem("Change Update Rate", null, changeUpdateRateToolStripMenuItem_Click) { Name = "changeUpdateRateToolStripMenuItem" };
            synchronizeToolStripMenuItem = new ToolStripMenuItem("Synchronize", null, synchronizeToolStripMenuItem_Click) { Name = "synchronizeToolStripMenuItem" };
            refreshStatusToolStripMenuItem = new ToolStripMenuItem("Refresh Status", null, refreshStatusToolStripMenuItem_Click) { Name = "refreshStatusToolStripMenuItem" };
            readHistoryToolStripMenuItem = new ToolStripMenuItem("Read History", null, readHistoryToolStripMenuItem_Click) { Name = "readHistoryToolStripMenuItem" };
            trendToolStripMenuItem = new ToolStripMenuItem("Trend") { Name = "trendToolStripMenuItem", Visible = false };
            addTriggerToolStripMenuItem = new ToolStripMenuItem("Add Trigger", null, addTriggerToolStripMenuItem_Click) { Name = "addTriggerToolStripMenuItem" };
            removeTriggerToolStripMenuItem = new ToolStripMenuItem("Remove Trigger", null, removeTriggerToolStripMenuItem_Click) { Name = "removeTriggerToolStripMenuItem" };
            editTriggerToolStripMenuItem = new ToolStripMenuItem("Edit Trigger", null, editTriggerToolStripMenuItem_Click) { Name = "editTriggerToolStripMenuItem" };
            createCalculationToolStripMenuItem = new ToolStripMenuItem("Create Calculation", null, createCalculationToolStripMenuItem_Click) { Name = "createCalculationToolStripMenuItem" };
            showAllColumnsToolStripMenuItem = new ToolStripMenuItem("Show All Columns", null, showAllColumnsToolStripMenuItem_Click) { Name = "showAllColumnsToolStripMenuItem" };
            cms_RightClick.Items.AddRange(new ToolStripItem[] { editToolStripMenuItem, enableToolStripMenuItem, disableToolStripMenuItem, pauseToolStripMenuItem, unpauseToolStripMenuItem, deleteToolStripMenuItem, changeUpdateRateToolStripMenuItem, synchronizeToolStripMenuItem, refreshStatusToolStripMenuItem, readHistoryToolStripMenuItem, trendToolStripMenuItem, addTriggerToolStripMenuItem, removeTriggerToolStripMenuItem, editTriggerToolStripMenuItem, createCalculationToolStripMenuItem, showAllColumnsToolStripMenuItem });
            cms_RightClick.Opening += cms_RightClick_Opening;
            menStrpBridgeEditCut.Items.Insert(0, serverToolStripMenuItem);
            cutBridge_MenuItem.DropDown = cms_RightClick;
            tb_Servicename = new TextBox { Name = "tb_Servicename", Width = 200 };
            tb_ServiceDirectory = new TextBox { Name = "tb_ServiceDirectory", Width = 300 };
            tb_ServiceDirectory.MouseDoubleClick += tb_ServiceDirectory_MouseDoubleClick;
            tb_url = new TextBox { Name = "tb_url", Width = 300, ReadOnly = true };
            btn_Start = new Button { Name = "btn_Start", Text = "Start", AutoSize = true };
            btn_Start.Click += btn_Start_Click;
            btn_Publish = new Button { Name = "btn_Publish", Text = "Publish", AutoSize = true, Enabled = false };
            btn_Publish.Click += btn_Publish_Click;
            p_Service = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
            p_Service.Controls.AddRange(new Control[] { new Label { Text = "Service name", AutoSize = true }, tb_Servicename,
                new Label { Text = "Service directory", AutoSize = true }, tb_ServiceDirectory, new Label { Text = "URL", AutoSize = true }, tb_url, btn_Start, btn_Publish });
            splitBridge.Panel2.Controls.Add(p_Service);
            lv_VirtualBridge.BringToFront();
            lv_VirtualBridge.VirtualMode = true;
            lv_VirtualBridge.SmallImageList = imIcons;
            lv_VirtualBridge.ContextMenuStrip = cms_RightClick;
            lv_VirtualBridge.AllowDrop = true;
            lv_VirtualBridge.RetrieveVirtualItem += lv_VirtualBridge_RetrieveVirtualItem;
            lv_VirtualBridge.ColumnClick += lv_VirtualBridge_ColumnClick;
            lv_VirtualBridge.KeyUp += lv_VirtualBridge_KeyUp;
            lv_VirtualBridge.ItemDrag += lv_VirtualBridge_ItemDrag;
            lv_VirtualBridge.DragEnter += lv_VirtualBridge_DragEnter;
            lv_VirtualBridge.DragDrop += lv_VirtualBridge_DragDrop;
            lv_VirtualBridge.GiveFeedback += lv_VirtualBridge_GiveFeedback;
            lv_VirtualBridge.SelectedIndexChanged += lv_VirtualBridge_SelectedIndexChanged;
            t_GuiTimer.Start();
        }
    }
}
