using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Expert_Server_Configuration;
using ExpertModals;
using Opc.Ua;

namespace UAForwardTab
{
    /// <summary>
    /// UAForwardTab
    /// </summary>
    public partial class UAForwardTab : UserControl, ServerTab
    {
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.tabcontrol_forward = new System.Windows.Forms.TabControl();
            this.tab_forward = new System.Windows.Forms.TabPage();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tab_items = new System.Windows.Forms.TabPage();
            this.lv_VirtualBridge = new System.Windows.Forms.ListView();
            this.Col_Type = new System.Windows.Forms.ColumnHeader();
            this.col_Status = new System.Windows.Forms.ColumnHeader();
            this.col_Alarm = new System.Windows.Forms.ColumnHeader();
            this.col_rownumber = new System.Windows.Forms.ColumnHeader();
            this.col_Sourcecomputer = new System.Windows.Forms.ColumnHeader();
            this.col_Destinationcomputer = new System.Windows.Forms.ColumnHeader();
            this.col_Sourceserver = new System.Windows.Forms.ColumnHeader();
            this.col_Destinationserver = new System.Windows.Forms.ColumnHeader();
            this.col_sourceitemID = new System.Windows.Forms.ColumnHeader();
            this.col_DestinationItemID = new System.Windows.Forms.ColumnHeader();
            this.col_Sourceitem = new System.Windows.Forms.ColumnHeader();
            this.col_destinationitem = new System.Windows.Forms.ColumnHeader();
            this.col_Sourcevalue = new System.Windows.Forms.ColumnHeader();
            this.col_destinationvalue = new System.Windows.Forms.ColumnHeader();
            this.col_Sourcetimestamp = new System.Windows.Forms.ColumnHeader();
            this.col_Destinationtimestamp = new System.Windows.Forms.ColumnHeader();
            this.col_Sourcequality = new System.Windows.Forms.ColumnHeader();
            this.col_Destinationquality = new System.Windows.Forms.ColumnHeader();
            this.col_Updaterate = new System.Windows.Forms.ColumnHeader();
            this.col_sourcedatatype = new System.Windows.Forms.ColumnHeader();
            this.col_destinationdatatype = new System.Windows.Forms.ColumnHeader();
            this.col_Enabled = new System.Windows.Forms.ColumnHeader();
            this.col_Paused = new System.Windows.Forms.ColumnHeader();
            this.col_Archive = new System.Windows.Forms.ColumnHeader();
            this.col_bufferqueuesize = new System.Windows.Forms.ColumnHeader();
            this.col_direction = new System.Windows.Forms.ColumnHeader();
            this.cms_RightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.changeUpdateRateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.synchronizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unpauseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshStatusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readHistoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.trendToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pauseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.directionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pollToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sourceItemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.destinationItemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.subscribeToInputsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.triggerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addTriggerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeTriggerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editTriggerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.inverseSelectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveSelectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imIcons = new System.Windows.Forms.ImageList(this.components);
            this.tab_summary = new System.Windows.Forms.TabPage();
            this.lv_SummaryList = new System.Windows.Forms.ListView();
            this.col_Property = new System.Windows.Forms.ColumnHeader();
            this.col_Source = new System.Windows.Forms.ColumnHeader();
            this.col_Destination = new System.Windows.Forms.ColumnHeader();
            this.col_Total = new System.Windows.Forms.ColumnHeader();
            this.gb_ServiceStatus = new System.Windows.Forms.GroupBox();
            this.cb_Autopublish = new System.Windows.Forms.CheckBox();
            this.btn_Start = new System.Windows.Forms.Button();
            this.lbl_Configuration = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.lbl_ServiceRuntimeStatus = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.btn_Publish = new System.Windows.Forms.Button();
            this.lbl_ServerStatus = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.createCalculationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.installAsAWindowsServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uninstallWindowsServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openservicestoolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.oPCServerOptionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TSMI_editsettings = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.showAllColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.windowRefreshRateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openMQTTViewerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serverToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.operationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startToolstripmenuitem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.t_GuiTimer = new System.Windows.Forms.Timer(this.components);
            this.deleteMeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.columnrightclickmenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ColumnSort = new System.Windows.Forms.ToolStripMenuItem();
            this.ColumnEnableUpdates = new System.Windows.Forms.ToolStripMenuItem();
            this.ColumnDisableUpdates = new System.Windows.Forms.ToolStripMenuItem();
            this.tabcontrol_forward.SuspendLayout();
            this.tab_forward.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tab_items.SuspendLayout();
            this.cms_RightClick.SuspendLayout();
            this.tab_summary.SuspendLayout();
            this.gb_ServiceStatus.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.columnrightclickmenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabcontrol_forward
            // 
            this.tabcontrol_forward.Controls.Add(this.tab_forward);
            this.tabcontrol_forward.Location = new System.Drawing.Point(0, 0);
            this.tabcontrol_forward.Name = "tabcontrol_forward";
            this.tabcontrol_forward.SelectedIndex = 0;
            this.tabcontrol_forward.Size = new System.Drawing.Size(800, 450);
            this.tabcontrol_forward.TabIndex = 0;
            // 
            // tab_forward
            // 
            this.tab_forward.Controls.Add(this.tabControl1);
            this.tab_forward.Controls.Add(this.panel1);
            this.tab_forward.Controls.Add(this.menuStrip1);
            this.tab_forward.Location = new System.Drawing.Point(4, 22);
            this.tab_forward.Name = "tab_forward";
            this.tab_forward.Padding = new System.Windows.Forms.Padding(3);
            this.tab_forward.Size = new System.Drawing.Size(792, 424);
            this.tab_forward.TabIndex = 0;
            this.tab_forward.Text = "Bridge";
            this.tab_forward.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tab_items);
            this.tabControl1.Controls.Add(this.tab_summary);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(3, 27);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(786, 394);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged1);
            // 
            // tab_items
            // 
            this.tab_items.Controls.Add(this.lv_VirtualBridge);
            this.tab_items.Location = new System.Drawing.Point(4, 22);
            this.tab_items.Name = "tab_items";
            this.tab_items.Padding = new System.Windows.Forms.Padding(3);
            this.tab_items.Size = new System.Drawing.Size(778, 368);
            this.tab_items.TabIndex = 0;
            this.tab_items.Text = "Items";
            this.tab_items.UseVisualStyleBackColor = true;
            // 
            // lv_VirtualBridge
            // 
            this.lv_VirtualBridge.AllowDrop = true;
            this.lv_VirtualBridge.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Col_Type,
            this.col_Status,
            this.col_Alarm,
            this.col_rownumber,
            this.col_Sourcecomputer,
            this.col_Destinationcomputer,
            this.col_Sourceserver,
            this.col_Destinationserver,
            this.col_sourceitemID,
            this.col_DestinationItemID,
            this.col_Sourceitem,
            this.col_destinationitem,
            this.col_Sourcevalue,
            this.col_destinationvalue,
            this.col_Sourcetimestamp,
            this.col_Destinationtimestamp,
            this.col_Sourcequality,
            this.col_Destinationquality,
            this.col_Updaterate,
            this.col_sourcedatatype,
            this.col_destinationdatatype,
            this.col_Enabled,
            this.col_Paused,
            this.col_Archive,
            this.col_bufferqueuesize,
            this.col_direction});
            this.lv_VirtualBridge.ContextMenuStrip = this.cms_RightClick;
            this.lv_VirtualBridge.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lv_VirtualBridge.FullRowSelect = true;
            this.lv_VirtualBridge.HideSelection = false;
            this.lv_VirtualBridge.Location = new System.Drawing.Point(3, 3);
            this.lv_VirtualBridge.Name = "lv_VirtualBridge";
            this.lv_VirtualBridge.Size = new System.Drawing.Size(772, 362);
            this.lv_VirtualBridge.SmallImageList = this.imIcons;
            this.lv_VirtualBridge.TabIndex = 0;
            this.lv_VirtualBridge.UseCompatibleStateImageBehavior = false;
            this.lv_VirtualBridge.View = System.Windows.Forms.View.Details;
            this.lv_VirtualBridge.VirtualMode = true;
            this.lv_VirtualBridge.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lv_VirtualBridge_ColumnClick);
            this.lv_VirtualBridge.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lv_VirtualBridge_ItemDrag);
            this.lv_VirtualBridge.SelectedIndexChanged += new System.EventHandler(this.lv_VirtualBridge_SelectedIndexChanged);
            this.lv_VirtualBridge.SizeChanged += new System.EventHandler(this.lv_VirtualBridge_SizeChanged);
            this.lv_VirtualBridge.DragDrop += new System.Windows.Forms.DragEventHandler(this.lv_VirtualBridge_DragDrop);
            this.lv_VirtualBridge.DragEnter += new System.Windows.Forms.DragEventHandler(this.lv_VirtualBridge_DragEnter);
            this.lv_VirtualBridge.DragOver += new System.Windows.Forms.DragEventHandler(this.lv_VirtualBridge_DragOver);
            this.lv_VirtualBridge.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.lv_VirtualBridge_GiveFeedback);
            this.lv_VirtualBridge.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.lv_VirtualBridge_QueryContinueDrag);
            this.lv_VirtualBridge.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lv_VirtualBridge_KeyUp);
            this.lv_VirtualBridge.Leave += new System.EventHandler(this.lv_VirtualBridge_Leave);
            // 
            // Col_Type
            // 
            this.Col_Type.Text = "Type";
            // 
            // col_Status
            // 
            this.col_Status.Text = "Status";
            // 
            // col_Alarm
            // 
            this.col_Alarm.DisplayIndex = 25;
            this.col_Alarm.Text = "Alarm";
            // 
            // col_rownumber
            // 
            this.col_rownumber.Text = "#";
            this.col_rownumber.Width = 30;
            // 
            // col_Sourcecomputer
            // 
            this.col_Sourcecomputer.DisplayIndex = 21;
            this.col_Sourcecomputer.Text = "Computer";
            this.col_Sourcecomputer.Width = 106;
            // 
            // col_Destinationcomputer
            // 
            this.col_Destinationcomputer.DisplayIndex = 22;
            this.col_Destinationcomputer.Text = "Destination Computer";
            this.col_Destinationcomputer.Width = 125;
            // 
            // col_Sourceserver
            // 
            this.col_Sourceserver.DisplayIndex = 23;
            this.col_Sourceserver.Text = "Server";
            this.col_Sourceserver.Width = 71;
            // 
            // col_Destinationserver
            // 
            this.col_Destinationserver.DisplayIndex = 24;
            this.col_Destinationserver.Text = "Destination Server";
            // 
            // col_sourceitemID
            // 
            this.col_sourceitemID.DisplayIndex = 4;
            this.col_sourceitemID.Text = "Item ID";
            // 
            // col_DestinationItemID
            // 
            this.col_DestinationItemID.DisplayIndex = 5;
            this.col_DestinationItemID.Text = "Destination Item ID";
            // 
            // col_Sourceitem
            // 
            this.col_Sourceitem.DisplayIndex = 6;
            this.col_Sourceitem.Text = "Item Name";
            // 
            // col_destinationitem
            // 
            this.col_destinationitem.DisplayIndex = 7;
            this.col_destinationitem.Text = "Destination Item Name";
            // 
            // col_Sourcevalue
            // 
            this.col_Sourcevalue.DisplayIndex = 8;
            this.col_Sourcevalue.Text = "Value";
            // 
            // col_destinationvalue
            // 
            this.col_destinationvalue.DisplayIndex = 9;
            this.col_destinationvalue.Text = "Destination Value";
            // 
            // col_Sourcetimestamp
            // 
            this.col_Sourcetimestamp.DisplayIndex = 10;
            this.col_Sourcetimestamp.Text = "TimeStamp";
            // 
            // col_Destinationtimestamp
            // 
            this.col_Destinationtimestamp.DisplayIndex = 11;
            this.col_Destinationtimestamp.Text = "Destination TimeStamp";
            // 
            // col_Sourcequality
            // 
            this.col_Sourcequality.DisplayIndex = 12;
            this.col_Sourcequality.Text = "Quality";
            // 
            // col_Destinationquality
            // 
            this.col_Destinationquality.DisplayIndex = 13;
            this.col_Destinationquality.Text = "Destination Quality";
            // 
            // col_Updaterate
            // 
            this.col_Updaterate.DisplayIndex = 14;
            this.col_Updaterate.Text = "Update Rate";
            // 
            // col_sourcedatatype
            // 
            this.col_sourcedatatype.DisplayIndex = 15;
            this.col_sourcedatatype.Text = "Data Type";
            // 
            // col_destinationdatatype
            // 
            this.col_destinationdatatype.DisplayIndex = 16;
            this.col_destinationdatatype.Text = "Destination Data Type";
            // 
            // col_Enabled
            // 
            this.col_Enabled.DisplayIndex = 17;
            this.col_Enabled.Text = "Enabled";
            // 
            // col_Paused
            // 
            this.col_Paused.DisplayIndex = 18;
            this.col_Paused.Text = "Paused";
            // 
            // col_Archive
            // 
            this.col_Archive.DisplayIndex = 19;
            this.col_Archive.Text = "Archive Name";
            // 
            // col_bufferqueuesize
            // 
            this.col_bufferqueuesize.DisplayIndex = 20;
            this.col_bufferqueuesize.Text = "Buffer Queue Size";
            this.col_bufferqueuesize.Width = 0;
            // 
            // col_direction
            // 
            this.col_direction.DisplayIndex = 2;
            this.col_direction.Text = "Direction";
            // 
            // cms_RightClick
            // 
            this.cms_RightClick.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editToolStripMenuItem,
            this.changeUpdateRateToolStripMenuItem,
            this.synchronizeToolStripMenuItem,
            this.unpauseToolStripMenuItem,
            this.refreshStatusToolStripMenuItem,
            this.readHistoryToolStripMenuItem,
            this.trendToolStripMenuItem,
            this.disableToolStripMenuItem,
            this.enableToolStripMenuItem,
            this.pauseToolStripMenuItem,
            this.directionToolStripMenuItem,
            this.pollToolStripMenuItem,
            this.subscribeToInputsToolStripMenuItem,
            this.triggerToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.inverseSelectionToolStripMenuItem,
            this.saveSelectionToolStripMenuItem});
            this.cms_RightClick.Name = "cms_RightClick";
            this.cms_RightClick.Size = new System.Drawing.Size(183, 378);
            this.cms_RightClick.Opening += new System.ComponentModel.CancelEventHandler(this.cms_RightClick_Opening);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.editToolStripMenuItem.Text = "Edit";
            this.editToolStripMenuItem.Visible = false;
            this.editToolStripMenuItem.Click += new System.EventHandler(this.editToolStripMenuItem_Click);
            // 
            // changeUpdateRateToolStripMenuItem
            // 
            this.changeUpdateRateToolStripMenuItem.Name = "changeUpdateRateToolStripMenuItem";
            this.changeUpdateRateToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.changeUpdateRateToolStripMenuItem.Text = "Change Update Rate";
            this.changeUpdateRateToolStripMenuItem.Click += new System.EventHandler(this.changeUpdateRateToolStripMenuItem_Click);
            // 
            // synchronizeToolStripMenuItem
            // 
            this.synchronizeToolStripMenuItem.Name = "synchronizeToolStripMenuItem";
            this.synchronizeToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.synchronizeToolStripMenuItem.Text = "Synchronize";
            this.synchronizeToolStripMenuItem.Click += new System.EventHandler(this.synchronizeToolStripMenuItem_Click);
            // 
            // unpauseToolStripMenuItem
            // 
            this.unpauseToolStripMenuItem.Name = "unpauseToolStripMenuItem";
            this.unpauseToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.unpauseToolStripMenuItem.Text = "Resume";
            this.unpauseToolStripMenuItem.Click += new System.EventHandler(this.unpauseToolStripMenuItem_Click);
            // 
            // refreshStatusToolStripMenuItem
            // 
            this.refreshStatusToolStripMenuItem.Name = "refreshStatusToolStripMenuItem";
            this.refreshStatusToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.refreshStatusToolStripMenuItem.Text = "Refresh Status";
            this.refreshStatusToolStripMenuItem.Click += new System.EventHandler(this.refreshStatusToolStripMenuItem_Click);
            // 
            // readHistoryToolStripMenuItem
            // 
            this.readHistoryToolStripMenuItem.Name = "readHistoryToolStripMenuItem";
            this.readHistoryToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.readHistoryToolStripMenuItem.Text = "Read History";
            this.readHistoryToolStripMenuItem.Visible = false;
            this.readHistoryToolStripMenuItem.Click += new System.EventHandler(this.readHistoryToolStripMenuItem_Click);
            // 
            // trendToolStripMenuItem
            // 
            this.trendToolStripMenuItem.Name = "trendToolStripMenuItem";
            this.trendToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.trendToolStripMenuItem.Text = "Trend";
            this.trendToolStripMenuItem.Click += new System.EventHandler(this.trendToolStripMenuItem_Click);
            // 
            // disableToolStripMenuItem
            // 
            this.disableToolStripMenuItem.Name = "disableToolStripMenuItem";
            this.disableToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.disableToolStripMenuItem.Text = "Disable";
            this.disableToolStripMenuItem.Visible = false;
            this.disableToolStripMenuItem.Click += new System.EventHandler(this.disableToolStripMenuItem_Click);
            // 
            // enableToolStripMenuItem
            // 
            this.enableToolStripMenuItem.Name = "enableToolStripMenuItem";
            this.enableToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.enableToolStripMenuItem.Text = "Enable";
            this.enableToolStripMenuItem.Visible = false;
            this.enableToolStripMenuItem.Click += new System.EventHandler(this.enableToolStripMenuItem_Click);
            // 
            // pauseToolStripMenuItem
            // 
            this.pauseToolStripMenuItem.Name = "pauseToolStripMenuItem";
            this.pauseToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.pauseToolStripMenuItem.Text = "Pause";
            this.pauseToolStripMenuItem.Click += new System.EventHandler(this.pauseToolStripMenuItem_Click);
            // 
            // directionToolStripMenuItem
            // 
            this.directionToolStripMenuItem.CheckOnClick = true;
            this.directionToolStripMenuItem.Name = "directionToolStripMenuItem";
            this.directionToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.directionToolStripMenuItem.Text = "Bi-Directional";
            this.directionToolStripMenuItem.Click += new System.EventHandler(this.directionToolStripMenuItem_Click);
            // 
            // pollToolStripMenuItem
            // 
            this.pollToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sourceItemToolStripMenuItem,
            this.destinationItemToolStripMenuItem});
            this.pollToolStripMenuItem.Name = "pollToolStripMenuItem";
            this.pollToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.pollToolStripMenuItem.Text = "Poll";
            // 
            // sourceItemToolStripMenuItem
            // 
            this.sourceItemToolStripMenuItem.Name = "sourceItemToolStripMenuItem";
            this.sourceItemToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
            this.sourceItemToolStripMenuItem.Text = "Source Item";
            this.sourceItemToolStripMenuItem.Click += new System.EventHandler(this.pollsourceItemToolStripMenuItem_Click);
            // 
            // destinationItemToolStripMenuItem
            // 
            this.destinationItemToolStripMenuItem.Name = "destinationItemToolStripMenuItem";
            this.destinationItemToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
            this.destinationItemToolStripMenuItem.Text = "Destination Item";
            this.destinationItemToolStripMenuItem.Click += new System.EventHandler(this.polldestinationItemToolStripMenuItem_Click);
            // 
            // subscribeToInputsToolStripMenuItem
            // 
            this.subscribeToInputsToolStripMenuItem.Name = "subscribeToInputsToolStripMenuItem";
            this.subscribeToInputsToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.subscribeToInputsToolStripMenuItem.Text = "Subscribe to Inputs";
            this.subscribeToInputsToolStripMenuItem.Click += new System.EventHandler(this.subscribeToInputsToolStripMenuItem_Click);
            // 
            // triggerToolStripMenuItem
            // 
            this.triggerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addTriggerToolStripMenuItem,
            this.removeTriggerToolStripMenuItem,
            this.editTriggerToolStripMenuItem});
            this.triggerToolStripMenuItem.Name = "triggerToolStripMenuItem";
            this.triggerToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.triggerToolStripMenuItem.Text = "Trigger";
            // 
            // addTriggerToolStripMenuItem
            // 
            this.addTriggerToolStripMenuItem.Name = "addTriggerToolStripMenuItem";
            this.addTriggerToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.addTriggerToolStripMenuItem.Text = "Add Trigger";
            this.addTriggerToolStripMenuItem.Click += new System.EventHandler(this.addTriggerToolStripMenuItem_Click);
            // 
            // removeTriggerToolStripMenuItem
            // 
            this.removeTriggerToolStripMenuItem.Name = "removeTriggerToolStripMenuItem";
            this.removeTriggerToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.removeTriggerToolStripMenuItem.Text = "Remove Trigger";
            this.removeTriggerToolStripMenuItem.Click += new System.EventHandler(this.removeTriggerToolStripMenuItem_Click);
            // 
            // editTriggerToolStripMenuItem
            // 
            this.editTriggerToolStripMenuItem.Name = "editTriggerToolStripMenuItem";
            this.editTriggerToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.editTriggerToolStripMenuItem.Text = "Edit Trigger";
            this.editTriggerToolStripMenuItem.Click += new System.EventHandler(this.editTriggerToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // inverseSelectionToolStripMenuItem
            // 
            this.inverseSelectionToolStripMenuItem.Name = "inverseSelectionToolStripMenuItem";
            this.inverseSelectionToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.inverseSelectionToolStripMenuItem.Text = "Inverse Selection";
            this.inverseSelectionToolStripMenuItem.Click += new System.EventHandler(this.inverseSelectionToolStripMenuItem_Click);
            // 
            // saveSelectionToolStripMenuItem
            // 
            this.saveSelectionToolStripMenuItem.Name = "saveSelectionToolStripMenuItem";
            this.saveSelectionToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.saveSelectionToolStripMenuItem.Text = "Save Selected Items";
            this.saveSelectionToolStripMenuItem.Click += new System.EventHandler(this.saveSelectionToolStripMenuItem_Click);
            // 
            // imIcons
            // 
            this.imIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.imIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // tab_summary
            // 
            this.tab_summary.Controls.Add(this.lv_SummaryList);
            this.tab_summary.Controls.Add(this.gb_ServiceStatus);
            this.tab_summary.Location = new System.Drawing.Point(4, 22);
            this.tab_summary.Name = "tab_summary";
            this.tab_summary.Padding = new System.Windows.Forms.Padding(3);
            this.tab_summary.Size = new System.Drawing.Size(778, 368);
            this.tab_summary.TabIndex = 1;
            this.tab_summary.Text = "Summary";
            this.tab_summary.UseVisualStyleBackColor = true;
            // 
            // lv_SummaryList
            // 
            this.lv_SummaryList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.col_Property,
            this.col_Source,
            this.col_Destination,
            this.col_Total});
            this.lv_SummaryList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lv_SummaryList.FullRowSelect = true;
            this.lv_SummaryList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lv_SummaryList.HideSelection = false;
            this.lv_SummaryList.Location = new System.Drawing.Point(3, 83);
            this.lv_SummaryList.Name = "lv_SummaryList";
            this.lv_SummaryList.Size = new System.Drawing.Size(772, 282);
            this.lv_SummaryList.TabIndex = 4;
            this.lv_SummaryList.UseCompatibleStateImageBehavior = false;
            this.lv_SummaryList.View = System.Windows.Forms.View.Details;
            this.lv_SummaryList.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.lv_SummaryList_ColumnWidthChanging);
            // 
            // col_Property
            // 
            this.col_Property.Text = "Property";
            this.col_Property.Width = 266;
            // 
            // col_Source
            // 
            this.col_Source.Text = "Source";
            this.col_Source.Width = 145;
            // 
            // col_Destination
            // 
            this.col_Destination.Text = "Destination";
            this.col_Destination.Width = 145;
            // 
            // col_Total
            // 
            this.col_Total.Text = "Total";
            this.col_Total.Width = 145;
            // 
            // gb_ServiceStatus
            // 
            this.gb_ServiceStatus.Controls.Add(this.cb_Autopublish);
            this.gb_ServiceStatus.Controls.Add(this.btn_Start);
            this.gb_ServiceStatus.Controls.Add(this.lbl_Configuration);
            this.gb_ServiceStatus.Controls.Add(this.label8);
            this.gb_ServiceStatus.Controls.Add(this.lbl_ServiceRuntimeStatus);
            this.gb_ServiceStatus.Controls.Add(this.label10);
            this.gb_ServiceStatus.Controls.Add(this.textBox1);
            this.gb_ServiceStatus.Controls.Add(this.label11);
            this.gb_ServiceStatus.Controls.Add(this.textBox2);
            this.gb_ServiceStatus.Controls.Add(this.label12);
            this.gb_ServiceStatus.Controls.Add(this.label13);
            this.gb_ServiceStatus.Controls.Add(this.textBox3);
            this.gb_ServiceStatus.Controls.Add(this.btn_Publish);
            this.gb_ServiceStatus.Controls.Add(this.lbl_ServerStatus);
            this.gb_ServiceStatus.Controls.Add(this.label15);
            this.gb_ServiceStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.gb_ServiceStatus.Location = new System.Drawing.Point(3, 3);
            this.gb_ServiceStatus.Name = "gb_ServiceStatus";
            this.gb_ServiceStatus.Size = new System.Drawing.Size(772, 80);
            this.gb_ServiceStatus.TabIndex = 3;
            this.gb_ServiceStatus.TabStop = false;
            this.gb_ServiceStatus.Text = "Service Status";
            // 
            // cb_Autopublish
            // 
            this.cb_Autopublish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cb_Autopublish.AutoSize = true;
            this.cb_Autopublish.Checked = true;
            this.cb_Autopublish.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_Autopublish.Location = new System.Drawing.Point(599, 56);
            this.cb_Autopublish.Name = "cb_Autopublish";
            this.cb_Autopublish.Size = new System.Drawing.Size(167, 17);
            this.cb_Autopublish.TabIndex = 25;
            this.cb_Autopublish.Text = "Auto publish new items added";
            this.cb_Autopublish.UseVisualStyleBackColor = true;
            // 
            // btn_Start
            // 
            this.btn_Start.Enabled = false;
            this.btn_Start.Location = new System.Drawing.Point(6, 20);
            this.btn_Start.Name = "btn_Start";
            this.btn_Start.Size = new System.Drawing.Size(75, 23);
            this.btn_Start.TabIndex = 24;
            this.btn_Start.Text = "Start";
            this.btn_Start.UseVisualStyleBackColor = true;
            this.btn_Start.Click += new System.EventHandler(this.btn_Start_Click);
            // 
            // lbl_Configuration
            // 
            this.lbl_Configuration.AutoSize = true;
            this.lbl_Configuration.Location = new System.Drawing.Point(204, 57);
            this.lbl_Configuration.Name = "lbl_Configuration";
            this.lbl_Configuration.Size = new System.Drawing.Size(108, 13);
            this.lbl_Configuration.TabIndex = 23;
            this.lbl_Configuration.Text = "Not Windows service";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(119, 57);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(72, 13);
            this.label8.TabIndex = 22;
            this.label8.Text = "Configuration:";
            // 
            // lbl_ServiceRuntimeStatus
            // 
            this.lbl_ServiceRuntimeStatus.AutoSize = true;
            this.lbl_ServiceRuntimeStatus.Location = new System.Drawing.Point(204, 39);
            this.lbl_ServiceRuntimeStatus.Name = "lbl_ServiceRuntimeStatus";
            this.lbl_ServiceRuntimeStatus.Size = new System.Drawing.Size(47, 13);
            this.lbl_ServiceRuntimeStatus.TabIndex = 21;
            this.lbl_ServiceRuntimeStatus.Text = "Stopped";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(119, 39);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(80, 13);
            this.label10.TabIndex = 20;
            this.label10.Text = "Runtime status:";
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.Location = new System.Drawing.Point(744, 57);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(22, 20);
            this.textBox1.TabIndex = 19;
            this.textBox1.Visible = false;
            // 
            // label11
            // 
            this.label11.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(652, 60);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(86, 13);
            this.label11.TabIndex = 18;
            this.label11.Text = "Server Directory:";
            this.label11.Visible = false;
            // 
            // textBox2
            // 
            this.textBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox2.Location = new System.Drawing.Point(744, 36);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(22, 20);
            this.textBox2.TabIndex = 17;
            this.textBox2.Visible = false;
            // 
            // label12
            // 
            this.label12.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(652, 39);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(66, 13);
            this.label12.TabIndex = 16;
            this.label12.Text = "Server URL:";
            this.label12.Visible = false;
            // 
            // label13
            // 
            this.label13.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(652, 17);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(77, 13);
            this.label13.TabIndex = 15;
            this.label13.Text = "Service Name:";
            this.label13.Visible = false;
            // 
            // textBox3
            // 
            this.textBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox3.Location = new System.Drawing.Point(744, 13);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(22, 20);
            this.textBox3.TabIndex = 14;
            this.textBox3.Visible = false;
            // 
            // btn_Publish
            // 
            this.btn_Publish.Enabled = false;
            this.btn_Publish.Location = new System.Drawing.Point(6, 49);
            this.btn_Publish.Name = "btn_Publish";
            this.btn_Publish.Size = new System.Drawing.Size(75, 23);
            this.btn_Publish.TabIndex = 1;
            this.btn_Publish.Text = "Publish";
            this.btn_Publish.UseVisualStyleBackColor = true;
            this.btn_Publish.Click += new System.EventHandler(this.btn_Publish_Click);
            // 
            // lbl_ServerStatus
            // 
            this.lbl_ServerStatus.AutoSize = true;
            this.lbl_ServerStatus.Location = new System.Drawing.Point(204, 20);
            this.lbl_ServerStatus.Name = "lbl_ServerStatus";
            this.lbl_ServerStatus.Size = new System.Drawing.Size(79, 13);
            this.lbl_ServerStatus.TabIndex = 8;
            this.lbl_ServerStatus.Text = "Not Connected";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(119, 20);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(33, 13);
            this.label15.TabIndex = 7;
            this.label15.Text = "View:";
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(6, 111);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(784, 313);
            this.panel1.TabIndex = 6;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.serverToolStripMenuItem,
            this.viewToolStripMenuItem1,
            this.serverToolStripMenuItem1});
            this.menuStrip1.Location = new System.Drawing.Point(3, 3);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(786, 24);
            this.menuStrip1.TabIndex = 5;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.closeToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "F&ile";
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.closeToolStripMenuItem.Text = "Close and Delete";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // serverToolStripMenuItem
            // 
            this.serverToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator2,
            this.createCalculationToolStripMenuItem,
            this.installAsAWindowsServiceToolStripMenuItem,
            this.uninstallWindowsServiceToolStripMenuItem,
            this.openservicestoolStripMenuItem1,
            this.toolStripSeparator1,
            this.oPCServerOptionsToolStripMenuItem,
            this.TSMI_editsettings});
            this.serverToolStripMenuItem.Name = "serverToolStripMenuItem";
            this.serverToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.serverToolStripMenuItem.Text = "Too&ls";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(217, 6);
            // 
            // createCalculationToolStripMenuItem
            // 
            this.createCalculationToolStripMenuItem.Name = "createCalculationToolStripMenuItem";
            this.createCalculationToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.createCalculationToolStripMenuItem.Text = "Create calculation";
            this.createCalculationToolStripMenuItem.Click += new System.EventHandler(this.createCalculationToolStripMenuItem_Click);
            // 
            // installAsAWindowsServiceToolStripMenuItem
            // 
            this.installAsAWindowsServiceToolStripMenuItem.Name = "installAsAWindowsServiceToolStripMenuItem";
            this.installAsAWindowsServiceToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.installAsAWindowsServiceToolStripMenuItem.Text = "Install as a Windows Service";
            this.installAsAWindowsServiceToolStripMenuItem.Click += new System.EventHandler(this.installAsAWindowsServiceToolStripMenuItem_Click);
            // 
            // uninstallWindowsServiceToolStripMenuItem
            // 
            this.uninstallWindowsServiceToolStripMenuItem.Name = "uninstallWindowsServiceToolStripMenuItem";
            this.uninstallWindowsServiceToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.uninstallWindowsServiceToolStripMenuItem.Text = "Uninstall Windows Service";
            this.uninstallWindowsServiceToolStripMenuItem.Click += new System.EventHandler(this.uninstallWindowsServiceToolStripMenuItem_Click);
            // 
            // openservicestoolStripMenuItem1
            // 
            this.openservicestoolStripMenuItem1.Name = "openservicestoolStripMenuItem1";
            this.openservicestoolStripMenuItem1.Size = new System.Drawing.Size(220, 22);
            this.openservicestoolStripMenuItem1.Text = "Open Services";
            this.openservicestoolStripMenuItem1.Click += new System.EventHandler(this.openservicestoolStripMenuItem1_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(217, 6);
            // 
            // oPCServerOptionsToolStripMenuItem
            // 
            this.oPCServerOptionsToolStripMenuItem.Name = "oPCServerOptionsToolStripMenuItem";
            this.oPCServerOptionsToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.oPCServerOptionsToolStripMenuItem.Text = "OPC Server Options";
            this.oPCServerOptionsToolStripMenuItem.Visible = false;
            this.oPCServerOptionsToolStripMenuItem.Click += new System.EventHandler(this.oPCServerOptionsToolStripMenuItem_Click);
            // 
            // TSMI_editsettings
            // 
            this.TSMI_editsettings.Name = "TSMI_editsettings";
            this.TSMI_editsettings.Size = new System.Drawing.Size(220, 22);
            this.TSMI_editsettings.Text = "Edit Archive Settings";
            this.TSMI_editsettings.Click += new System.EventHandler(this.TSMI_editsettings_Click);
            // 
            // viewToolStripMenuItem1
            // 
            this.viewToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showAllColumnsToolStripMenuItem,
            this.windowRefreshRateToolStripMenuItem,
            this.openMQTTViewerToolStripMenuItem,
            this.toggleUpdatesToolStripMenuItem});
            this.viewToolStripMenuItem1.Name = "viewToolStripMenuItem1";
            this.viewToolStripMenuItem1.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem1.Text = "View";
            // 
            // showAllColumnsToolStripMenuItem
            // 
            this.showAllColumnsToolStripMenuItem.Name = "showAllColumnsToolStripMenuItem";
            this.showAllColumnsToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.showAllColumnsToolStripMenuItem.Text = "Show All Columns";
            this.showAllColumnsToolStripMenuItem.Click += new System.EventHandler(this.showAllColumnsToolStripMenuItem_Click);
            // 
            // windowRefreshRateToolStripMenuItem
            // 
            this.windowRefreshRateToolStripMenuItem.Name = "windowRefreshRateToolStripMenuItem";
            this.windowRefreshRateToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.windowRefreshRateToolStripMenuItem.Text = "Window Refresh Rate";
            this.windowRefreshRateToolStripMenuItem.Click += new System.EventHandler(this.windowRefreshRateToolStripMenuItem_Click);
            // 
            // openMQTTViewerToolStripMenuItem
            // 
            this.openMQTTViewerToolStripMenuItem.Name = "openMQTTViewerToolStripMenuItem";
            this.openMQTTViewerToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.openMQTTViewerToolStripMenuItem.Text = "Open &MQTT Viewer";
            this.openMQTTViewerToolStripMenuItem.Click += new System.EventHandler(this.openMQTTViewerToolStripMenuItem_Click);
            // 
            // toggleUpdatesToolStripMenuItem
            // 
            this.toggleUpdatesToolStripMenuItem.Name = "toggleUpdatesToolStripMenuItem";
            this.toggleUpdatesToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.toggleUpdatesToolStripMenuItem.Text = "Toggle Updates";
            this.toggleUpdatesToolStripMenuItem.Click += new System.EventHandler(this.toggleUpdatesToolStripMenuItem_Click);
            // 
            // serverToolStripMenuItem1
            // 
            this.serverToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewToolStripMenuItem,
            this.operationToolStripMenuItem});
            this.serverToolStripMenuItem1.Name = "serverToolStripMenuItem1";
            this.serverToolStripMenuItem1.Size = new System.Drawing.Size(88, 20);
            this.serverToolStripMenuItem1.Text = "&Bridge Server";
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectToolStripMenuItem,
            this.disconnectToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            this.connectToolStripMenuItem.Size = new System.Drawing.Size(133, 22);
            this.connectToolStripMenuItem.Text = "Connect";
            this.connectToolStripMenuItem.Click += new System.EventHandler(this.connectToolStripMenuItem_Click);
            // 
            // disconnectToolStripMenuItem
            // 
            this.disconnectToolStripMenuItem.Enabled = false;
            this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            this.disconnectToolStripMenuItem.Size = new System.Drawing.Size(133, 22);
            this.disconnectToolStripMenuItem.Text = "Disconnect";
            this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.disconnectToolStripMenuItem_Click);
            // 
            // operationToolStripMenuItem
            // 
            this.operationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startToolstripmenuitem,
            this.stopToolStripMenuItem});
            this.operationToolStripMenuItem.Name = "operationToolStripMenuItem";
            this.operationToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
            this.operationToolStripMenuItem.Text = "Operation";
            // 
            // startToolstripmenuitem
            // 
            this.startToolstripmenuitem.Name = "startToolstripmenuitem";
            this.startToolstripmenuitem.Size = new System.Drawing.Size(98, 22);
            this.startToolstripmenuitem.Text = "Start";
            this.startToolstripmenuitem.Click += new System.EventHandler(this.startToolstripmenuitem_Click);
            // 
            // stopToolStripMenuItem
            // 
            this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
            this.stopToolStripMenuItem.Size = new System.Drawing.Size(98, 22);
            this.stopToolStripMenuItem.Text = "Stop";
            this.stopToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
            // 
            // t_GuiTimer
            // 
            this.t_GuiTimer.Interval = 1000;
            this.t_GuiTimer.Tick += new System.EventHandler(this.t_GuiTimer_Tick);
            // 
            // deleteMeToolStripMenuItem
            // 
            this.deleteMeToolStripMenuItem.Name = "deleteMeToolStripMenuItem";
            this.deleteMeToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            // 
            // columnrightclickmenu
            // 
            this.columnrightclickmenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ColumnSort,
            this.ColumnEnableUpdates,
            this.ColumnDisableUpdates});
            this.columnrightclickmenu.Name = "columnrightclickmenu";
            this.columnrightclickmenu.Size = new System.Drawing.Size(159, 70);
            // 
            // ColumnSort
            // 
            this.ColumnSort.Name = "ColumnSort";
            this.ColumnSort.Size = new System.Drawing.Size(158, 22);
            this.ColumnSort.Text = "Sort";
            this.ColumnSort.Click += new System.EventHandler(this.ColumnSort_Click);
            // 
            // ColumnEnableUpdates
            // 
            this.ColumnEnableUpdates.Name = "ColumnEnableUpdates";
            this.ColumnEnableUpdates.Size = new System.Drawing.Size(158, 22);
            this.ColumnEnableUpdates.Text = "Enable Updates";
            this.ColumnEnableUpdates.Click += new System.EventHandler(this.ColumnEnableUpdates_Click);
            // 
            // ColumnDisableUpdates
            // 
            this.ColumnDisableUpdates.Name = "ColumnDisableUpdates";
            this.ColumnDisableUpdates.Size = new System.Drawing.Size(158, 22);
            this.ColumnDisableUpdates.Text = "Disable Updates";
            this.ColumnDisableUpdates.Click += new System.EventHandler(this.ColumnDisableUpdates_Click);
            // 
            // UAForwardTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabcontrol_forward);
            this.Name = "UAForwardTab";
            this.Size = new System.Drawing.Size(800, 450);
            this.tabcontrol_forward.ResumeLayout(false);
            this.tab_forward.ResumeLayout(false);
            this.tab_forward.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tab_items.ResumeLayout(false);
            this.cms_RightClick.ResumeLayout(false);
            this.tab_summary.ResumeLayout(false);
            this.gb_ServiceStatus.ResumeLayout(false);
            this.gb_ServiceStatus.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.columnrightclickmenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabControl tabcontrol_forward;
        private System.Windows.Forms.TabPage tab_forward;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tab_items;
        private System.Windows.Forms.ListView lv_VirtualBridge;
        private System.Windows.Forms.ColumnHeader Col_Type;
        private System.Windows.Forms.ColumnHeader col_Status;
        private System.Windows.Forms.ColumnHeader col_Alarm;
        private System.Windows.Forms.ColumnHeader col_rownumber;
        private System.Windows.Forms.ColumnHeader col_Sourcecomputer;
        private System.Windows.Forms.ColumnHeader col_Destinationcomputer;
        private System.Windows.Forms.ColumnHeader col_Sourceserver;
        private System.Windows.Forms.ColumnHeader col_Destinationserver;
        private System.Windows.Forms.ColumnHeader col_sourceitemID;
        private System.Windows.Forms.ColumnHeader col_DestinationItemID;
        private System.Windows.Forms.ColumnHeader col_Sourceitem;
        private System.Windows.Forms.ColumnHeader col_destinationitem;
        private System.Windows.Forms.ColumnHeader col_Sourcevalue;
        private System.Windows.Forms.ColumnHeader col_destinationvalue;
        private System.Windows.Forms.ColumnHeader col_Sourcetimestamp;
        private System.Windows.Forms.ColumnHeader col_Destinationtimestamp;
        private System.Windows.Forms.ColumnHeader col_Sourcequality;
        private System.Windows.Forms.ColumnHeader col_Destinationquality;
        private System.Windows.Forms.ColumnHeader col_Updaterate;
        private System.Windows.Forms.ColumnHeader col_sourcedatatype;
        private System.Windows.Forms.ColumnHeader col_destinationdatatype;
        private System.Windows.Forms.ColumnHeader col_Enabled;
        private System.Windows.Forms.ColumnHeader col_Paused;
        private System.Windows.Forms.ColumnHeader col_Archive;
        private System.Windows.Forms.ColumnHeader col_bufferqueuesize;
        private System.Windows.Forms.ColumnHeader col_direction;
        private System.Windows.Forms.ContextMenuStrip cms_RightClick;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem changeUpdateRateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem synchronizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem unpauseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem refreshStatusToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem readHistoryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem trendToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem enableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pauseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem directionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pollToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sourceItemToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem destinationItemToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem subscribeToInputsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem triggerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addTriggerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeTriggerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editTriggerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem inverseSelectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveSelectionToolStripMenuItem;
        private System.Windows.Forms.ImageList imIcons;
        private System.Windows.Forms.TabPage tab_summary;
        private System.Windows.Forms.ListView lv_SummaryList;
        private System.Windows.Forms.ColumnHeader col_Property;
        private System.Windows.Forms.ColumnHeader col_Source;
        private System.Windows.Forms.ColumnHeader col_Destination;
        private System.Windows.Forms.ColumnHeader col_Total;
        private System.Windows.Forms.GroupBox gb_ServiceStatus;
        private System.Windows.Forms.CheckBox cb_Autopublish;
        private System.Windows.Forms.Button btn_Start;
        private System.Windows.Forms.Label lbl_Configuration;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label lbl_ServiceRuntimeStatus;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.Button btn_Publish;
        private System.Windows.Forms.Label lbl_ServerStatus;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem serverToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem createCalculationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem installAsAWindowsServiceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem uninstallWindowsServiceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openservicestoolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem oPCServerOptionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem TSMI_editsettings;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem showAllColumnsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem windowRefreshRateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openMQTTViewerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toggleUpdatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem serverToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem operationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem startToolstripmenuitem;
        private System.Windows.Forms.ToolStripMenuItem stopToolStripMenuItem;
        private System.Windows.Forms.Timer t_GuiTimer;
        private System.Windows.Forms.ToolStripMenuItem deleteMeToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip columnrightclickmenu;
        private System.Windows.Forms.ToolStripMenuItem ColumnSort;
        private System.Windows.Forms.ToolStripMenuItem ColumnEnableUpdates;
        private System.Windows.Forms.ToolStripMenuItem ColumnDisableUpdates;
    }
}
