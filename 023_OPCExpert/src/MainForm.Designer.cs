namespace OPCExpert
{
  public partial class MainForm : System.Windows.Forms.Form
  {
    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources =
        new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.spMainContainer = new System.Windows.Forms.SplitContainer();
      this.spTopWindows = new System.Windows.Forms.SplitContainer();
      this.tvLeftTree = new OPCExpert.BufferedTreeView();
      this.cmsRightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.imIcons = new System.Windows.Forms.ImageList(this.components);
      this.spList_Bridge = new System.Windows.Forms.SplitContainer();
      this.tabcrtl_ListviewTabs = new System.Windows.Forms.TabControl();
      this.tab_ListViewItems = new System.Windows.Forms.TabPage();
      this.lvRealTimeItems = new System.Windows.Forms.ListView();
      this.m_Icon = new System.Windows.Forms.ColumnHeader();
      this.Status = new System.Windows.Forms.ColumnHeader();
      this.Alarm = new System.Windows.Forms.ColumnHeader();
      this.ComputerName = new System.Windows.Forms.ColumnHeader();
      this.ServerName = new System.Windows.Forms.ColumnHeader();
      this.Item_ID = new System.Windows.Forms.ColumnHeader();
      this.Item_Name = new System.Windows.Forms.ColumnHeader();
      this.Value = new System.Windows.Forms.ColumnHeader();
      this.TimeStamp_Source = new System.Windows.Forms.ColumnHeader();
      this.Quality = new System.Windows.Forms.ColumnHeader();
      this.Update_Rate = new System.Windows.Forms.ColumnHeader();
      this.Data_Type = new System.Windows.Forms.ColumnHeader();
      this.Update_Count = new System.Windows.Forms.ColumnHeader();
      this.Natural_Order = new System.Windows.Forms.ColumnHeader();
      this.tab_ListViewAEItems = new System.Windows.Forms.TabPage();
      this.cms_ACrightclick = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.severityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.severityallToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.severityhighToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.severitymediumToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.severitylowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.conditionTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.allToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
      this.dialogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.alarmsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.limitAlarmsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.discreteAlarmsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.addCommentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.acknowledgeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.confirmToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.enableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.disableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.lvAEItems = new System.Windows.Forms.ListView();
      this.col_eventtime = new System.Windows.Forms.ColumnHeader();
      this.col_Severity = new System.Windows.Forms.ColumnHeader();
      this.col_source = new System.Windows.Forms.ColumnHeader();
      this.col_condition = new System.Windows.Forms.ColumnHeader();
      this.col_message = new System.Windows.Forms.ColumnHeader();
      this.col_AckReq = new System.Windows.Forms.ColumnHeader();
      this.colEventType = new System.Windows.Forms.ColumnHeader();
      this.colEventCategory = new System.Windows.Forms.ColumnHeader();
      this.colSubConditionName = new System.Windows.Forms.ColumnHeader();
      this.colNewState = new System.Windows.Forms.ColumnHeader();
      this.colQuality = new System.Windows.Forms.ColumnHeader();
      this.colActorID = new System.Windows.Forms.ColumnHeader();
      this.colActiveTime = new System.Windows.Forms.ColumnHeader();
      this.colChangeMask = new System.Windows.Forms.ColumnHeader();
      this.colClientHandle = new System.Windows.Forms.ColumnHeader();
      this.colCookie = new System.Windows.Forms.ColumnHeader();
      this.colAttributes = new System.Windows.Forms.ColumnHeader();
      this.tvRightTree = new OPCExpert.BufferedTreeView();
      this.Messages = new VelraVo.VelraVo();
      this.cms_AEItems = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.TSMI_AEDelete = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_AEClearAll = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_AEProperties = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ExporttoCSV = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Copy = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_CopyConfig = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_CopyCSV = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_CopyServerItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_PasteServerItem = new System.Windows.Forms.ToolStripMenuItem();
      this.cmsColumnRightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.TSMI_Type = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Status = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Computer = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_OPCServer = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ItemLocation = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Item = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Value = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Timestamp = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Quality = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_UpdateRate = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_DataType = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_UpdateCount = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_NaturalOrder = new System.Windows.Forms.ToolStripMenuItem();
      this.MenuStrip = new System.Windows.Forms.MenuStrip();
      this.TSMI_File = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_New = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Open = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_FileRecent = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Save = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_SaveAs = new System.Windows.Forms.ToolStripMenuItem();
      this.importExportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.importCSVToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.exportCSVToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.importCSVToArchiveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.customFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Exit = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_View = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Bridge = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ExpertServer = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
      this.clearMessagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.debugWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.fixMimicsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.groupSpamSubscriptionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.hiddenServersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.positionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_PositionAttopOfScreen = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Center = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_PositionAtbottomOfScreen = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_PositionAtlleftOfScreen = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_PositionAtTherightOfScreen = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ServersToShow = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ViewAll = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.TSMI_ShowCSVServers = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ShowDAServers = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ShowHDAServers = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ShowAandEServers = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ShowXiServers = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ShowUAServers = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ShowUAMethods = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ShowSQLServers = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ShowMQTTServers = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_MQTT_PROPERTIES = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ShowRESTServers = new System.Windows.Forms.ToolStripMenuItem();
      this.systemTrayIconToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.windowRefreshRateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.windowSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Makewide = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_MakeShort = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Tools = new System.Windows.Forms.ToolStripMenuItem();
      this.addMimicToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.accountManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.certificateGeneratorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.createCalculationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.cSVEditorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.expertTabControlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Historian = new System.Windows.Forms.ToolStripMenuItem();
      this.loggingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.LoggingLevelHigh = new System.Windows.Forms.ToolStripMenuItem();
      this.LoggingLevelMedium = new System.Windows.Forms.ToolStripMenuItem();
      this.LoggingLevelLow = new System.Windows.Forms.ToolStripMenuItem();
      this.LoggingLevelNone = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_recommended_setup = new System.Windows.Forms.ToolStripMenuItem();
      this.runToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
      this.TSMI_install_mqtt_broker = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_install_perfmon_server = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_install_simulation_server = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_install_ua_server = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_install_system_tray = new System.Windows.Forms.ToolStripMenuItem();
      this.serversServicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.windowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.controlPanelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
      this.dCOMConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.localUsersAndGroupsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.registryEditorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.resourceMonitorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.runToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
      this.servicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.showDesktopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.taskManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.defenderFirewallToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.zipLogFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.moreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.connectToSQLDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_CreateSQLDatabase = new System.Windows.Forms.ToolStripMenuItem();
      this.importTrendToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.mqttPublisherSetupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_NetworkAnalysis = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_PortScan = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ClientAnalyzer = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ServerAnalyzer = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_ResourceTestingTool = new System.Windows.Forms.ToolStripMenuItem();
      this.shortcutTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Snapshot = new System.Windows.Forms.ToolStripMenuItem();
      this.sQLItemImportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.translateConfigFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Options = new System.Windows.Forms.ToolStripMenuItem();
      this.rescueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_undoRescue = new System.Windows.Forms.ToolStripMenuItem();
      this.tunnelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.testToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI__Help = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Activation = new System.Windows.Forms.ToolStripMenuItem();
      this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.commandLineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Help = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI__OnlineHelp = new System.Windows.Forms.ToolStripMenuItem();
      this.systemInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.TSMI__About = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_Default = new System.Windows.Forms.ToolStripMenuItem();
      this.helpProvider1 = new System.Windows.Forms.HelpProvider();
      this.tt_Tips = new System.Windows.Forms.ToolTip(this.components);
      this.cmsXmlServerRightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.TSMI_EditXmlServer = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_DeleteXmlServer = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_EraseAllData = new System.Windows.Forms.ToolStripMenuItem();
      this.TSMI_TakeDataSnapshot = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.t_GuiUpdate = new System.Windows.Forms.Timer(this.components);
      this.cms_BridgeClose = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.lbl_RowCount = new System.Windows.Forms.Label();
      this.aCFileConverterTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      ((System.ComponentModel.ISupportInitialize)(this.spMainContainer)).BeginInit();
      this.spMainContainer.Panel1.SuspendLayout();
      this.spMainContainer.Panel2.SuspendLayout();
      this.spMainContainer.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.spTopWindows)).BeginInit();
      this.spTopWindows.Panel1.SuspendLayout();
      this.spTopWindows.Panel2.SuspendLayout();
      this.spTopWindows.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.spList_Bridge)).BeginInit();
      this.spList_Bridge.Panel1.SuspendLayout();
      this.spList_Bridge.Panel2.SuspendLayout();
      this.spList_Bridge.SuspendLayout();
      this.tabcrtl_ListviewTabs.SuspendLayout();
      this.tab_ListViewItems.SuspendLayout();
      this.tab_ListViewAEItems.SuspendLayout();
      this.cms_ACrightclick.SuspendLayout();
      this.cms_AEItems.SuspendLayout();
      this.cmsColumnRightClick.SuspendLayout();
      this.MenuStrip.SuspendLayout();
      this.cmsXmlServerRightClick.SuspendLayout();
      this.cms_BridgeClose.SuspendLayout();
      this.SuspendLayout();
      // 
      // spMainContainer
      // 
      this.spMainContainer.Anchor =
        ((System.Windows.Forms.AnchorStyles)
         ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
           | System.Windows.Forms.AnchorStyles.Right)));
      this.spMainContainer.Location = new System.Drawing.Point(0, 27);
      this.spMainContainer.Name = "spMainContainer";
      this.spMainContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // spMainContainer.Panel1
      // 
      this.spMainContainer.Panel1.Controls.Add(this.spTopWindows);
      // 
      // spMainContainer.Panel2
      // 
      this.spMainContainer.Panel2.Controls.Add(this.Messages);
      this.spMainContainer.Size = new System.Drawing.Size(1005, 510);
      this.spMainContainer.SplitterDistance = 349;
      this.spMainContainer.TabIndex = 4;
      // 
      // spTopWindows
      // 
      this.spTopWindows.Dock = System.Windows.Forms.DockStyle.Fill;
      this.spTopWindows.Location = new System.Drawing.Point(0, 0);
      this.spTopWindows.Name = "spTopWindows";
      // 
      // spTopWindows.Panel1
      // 
      this.spTopWindows.Panel1.BackColor = System.Drawing.SystemColors.Control;
      this.spTopWindows.Panel1.Controls.Add(this.tvLeftTree);
      this.spTopWindows.Panel1.ForeColor = System.Drawing.SystemColors.ControlText;
      // 
      // spTopWindows.Panel2
      // 
      this.spTopWindows.Panel2.Controls.Add(this.spList_Bridge);
      this.spTopWindows.Size = new System.Drawing.Size(1005, 349);
      this.spTopWindows.SplitterDistance = 270;
      this.spTopWindows.TabIndex = 4;
      // 
      // tvLeftTree
      // 
      this.tvLeftTree.AllowDrop = true;
      this.tvLeftTree.ContextMenuStrip = this.cmsRightClick;
      this.tvLeftTree.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tvLeftTree.HideSelection = false;
      this.tvLeftTree.ImageIndex = 0;
      this.tvLeftTree.ImageList = this.imIcons;
      this.tvLeftTree.Location = new System.Drawing.Point(0, 0);
      this.tvLeftTree.Name = "tvLeftTree";
      this.tvLeftTree.SelectedImageIndex = 0;
      this.tvLeftTree.Size = new System.Drawing.Size(270, 349);
      this.tvLeftTree.TabIndex = 2;
      this.tvLeftTree.AfterCollapse += (obj, ev) => this.tvLeftTree_AfterCollapse(obj, ev);
      this.tvLeftTree.BeforeExpand += (obj, ev) => this.tvTreeList_BeforeExpand(obj, ev);
      this.tvLeftTree.AfterExpand += (obj, ev) => this.tvTreeList_AfterExpand(obj, ev);
      this.tvLeftTree.ItemDrag += (obj, ev) => this.tvTreeList_ItemDrag(obj, ev);
      this.tvLeftTree.BeforeSelect += (obj, ev) => this.tvTreeList_BeforeSelect(obj, ev);
      this.tvLeftTree.AfterSelect += (obj, ev) => this.tvTreeList_AfterSelect(obj, ev);
      this.tvLeftTree.NodeMouseClick += (obj, ev) => this.tvTreeList_NodeMouseClick(obj, ev);
      this.tvLeftTree.DragDrop += (obj, ev) => this.tvTreeList_DragDrop(obj, ev);
      this.tvLeftTree.DragOver += (obj, ev) => this.tvTreeList_DragOver(obj, ev);
      this.tvLeftTree.DragLeave += (obj, ev) => this.tvTreeList_DragLeave(obj, ev);
      this.tvLeftTree.GiveFeedback += (obj, ev) => this.tvTreeList_GiveFeedback(obj, ev);
      this.tvLeftTree.QueryContinueDrag += (obj, ev) => this.tvTreeList_QueryContinueDrag(obj, ev);
      this.tvLeftTree.Enter += (obj, ev) => this.tvTreeList_Enter(obj, ev);
      this.tvLeftTree.KeyDown += (obj, ev) => this.tvTreeList_KeyDown(obj, ev);
      this.tvLeftTree.KeyUp += (obj, ev) => this.tvTreeList_KeyUp(obj, ev);
      this.tvLeftTree.Leave += (obj, ev) => this.tvTreeList_Leave(obj, ev);
      this.tvLeftTree.MouseDoubleClick += (obj, ev) => this.tvTreeList_MouseDoubleClick(obj, ev);
      this.tvLeftTree.MouseUp += (obj, ev) => this.tvLeftTree_MouseUp(obj, ev);
      // 
      // cmsRightClick
      // 
      this.cmsRightClick.Name = "cmsRightClick";
      this.cmsRightClick.Size = new System.Drawing.Size(61, 4);
      this.cmsRightClick.Opening += (obj, ev) => this.cmsRightClick_Opening(obj, ev);
      // 
      // imIcons
      // 
      this.imIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
      this.imIcons.ImageSize = new System.Drawing.Size(16, 16);
      this.imIcons.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // spList_Bridge
      // 
      this.spList_Bridge.Dock = System.Windows.Forms.DockStyle.Fill;
      this.spList_Bridge.Location = new System.Drawing.Point(0, 0);
      this.spList_Bridge.Name = "spList_Bridge";
      // 
      // spList_Bridge.Panel1
      // 
      this.spList_Bridge.Panel1.Controls.Add(this.tabcrtl_ListviewTabs);
      // 
      // spList_Bridge.Panel2
      // 
      this.spList_Bridge.Panel2.Controls.Add(this.tvRightTree);
      this.spList_Bridge.Panel2MinSize = 0;
      this.spList_Bridge.Size = new System.Drawing.Size(731, 349);
      this.spList_Bridge.SplitterDistance = 702;
      this.spList_Bridge.TabIndex = 5;
      this.spList_Bridge.SplitterMoved += (obj, ev) => this.spList_Bridge_SplitterMoved(obj, ev);
      // 
      // tabcrtl_ListviewTabs
      // 
      this.tabcrtl_ListviewTabs.Controls.Add(this.tab_ListViewItems);
      this.tabcrtl_ListviewTabs.Controls.Add(this.tab_ListViewAEItems);
      this.tabcrtl_ListviewTabs.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabcrtl_ListviewTabs.Location = new System.Drawing.Point(0, 0);
      this.tabcrtl_ListviewTabs.Name = "tabcrtl_ListviewTabs";
      this.tabcrtl_ListviewTabs.SelectedIndex = 0;
      this.tabcrtl_ListviewTabs.Size = new System.Drawing.Size(702, 349);
      this.tabcrtl_ListviewTabs.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
      this.tabcrtl_ListviewTabs.TabIndex = 3;
      this.tabcrtl_ListviewTabs.Selected += (obj, ev) => this.tabcrtl_ListviewTabs_Selected(obj, ev);
      this.tabcrtl_ListviewTabs.Leave += (obj, ev) => this.tabcrtl_ListviewTabs_Leave(obj, ev);
      this.tabcrtl_ListviewTabs.MouseClick += (obj, ev) => this.tabcrtl_ListviewTabs_MouseClick(obj, ev);
      // 
      // tab_ListViewItems
      // 
      this.tab_ListViewItems.Controls.Add(this.lvRealTimeItems);
      this.tab_ListViewItems.Location = new System.Drawing.Point(4, 22);
      this.tab_ListViewItems.Name = "tab_ListViewItems";
      this.tab_ListViewItems.Padding = new System.Windows.Forms.Padding(3);
      this.tab_ListViewItems.Size = new System.Drawing.Size(694, 323);
      this.tab_ListViewItems.TabIndex = 0;
      this.tab_ListViewItems.Text = "Realtime Data";
      this.tab_ListViewItems.UseVisualStyleBackColor = true;
      // 
      // lvRealTimeItems
      // 
      this.lvRealTimeItems.AllowDrop = true;
      this.lvRealTimeItems.Columns.AddRange(
        new System.Windows.Forms.ColumnHeader[]
          {
            this.m_Icon, this.Status, this.Alarm, this.ComputerName, this.ServerName, this.Item_ID,
            this.Item_Name, this.Value, this.TimeStamp_Source, this.Quality, this.Update_Rate,
            this.Data_Type, this.Update_Count, this.Natural_Order
          });
      this.lvRealTimeItems.ContextMenuStrip = this.cmsRightClick;
      this.lvRealTimeItems.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lvRealTimeItems.FullRowSelect = true;
      this.lvRealTimeItems.HideSelection = false;
      this.lvRealTimeItems.Location = new System.Drawing.Point(3, 3);
      this.lvRealTimeItems.Name = "lvRealTimeItems";
      this.lvRealTimeItems.Size = new System.Drawing.Size(688, 317);
      this.lvRealTimeItems.SmallImageList = this.imIcons;
      this.lvRealTimeItems.TabIndex = 2;
      this.lvRealTimeItems.UseCompatibleStateImageBehavior = false;
      this.lvRealTimeItems.View = System.Windows.Forms.View.Details;
      this.lvRealTimeItems.VirtualMode = true;
      this.lvRealTimeItems.ColumnClick += (obj, ev) => this.lvSubscribedItems_ColumnClick(obj, ev);
      this.lvRealTimeItems.ItemDrag += (obj, ev) => this.lvSubscribedItems_ItemDrag(obj, ev);
      this.lvRealTimeItems.RetrieveVirtualItem += (obj, ev) => this.lv_RetrieveVirtualListViewItem(obj, ev);
      this.lvRealTimeItems.SearchForVirtualItem += (obj, ev) => this.lv_SearchForVirtualListViewItem(obj, ev);
      this.lvRealTimeItems.SelectedIndexChanged += (obj, ev) => this.lvRealTimeItems_SelectedIndexChanged(obj, ev);
      this.lvRealTimeItems.DragDrop += (obj, ev) => this.lvRealTimeItems_DragDrop(obj, ev);
      this.lvRealTimeItems.DragEnter += (obj, ev) => this.lvRealTimeItems_DragEnter(obj, ev);
      this.lvRealTimeItems.DragOver += (obj, ev) => this.lvSubscribedItems_DragOver(obj, ev);
      this.lvRealTimeItems.DragLeave += (obj, ev) => this.lvSubscribedItems_DragLeave(obj, ev);
      this.lvRealTimeItems.GiveFeedback += (obj, ev) => this.lvSubscribedItems_GiveFeedback(obj, ev);
      this.lvRealTimeItems.QueryContinueDrag += (obj, ev) => this.lvSubscribedItems_QueryContinueDrag(obj, ev);
      this.lvRealTimeItems.KeyDown += (obj, ev) => this.ListView_KeyDown(obj, ev);
      this.lvRealTimeItems.MouseDoubleClick += (obj, ev) => this.lvSubscribedItems_MouseDoubleClick(obj, ev);
      this.lvRealTimeItems.MouseUp += (obj, ev) => this.lvSubscribedItems_MouseUp(obj, ev);
      // 
      // m_Icon
      // 
      this.m_Icon.Text = "Type";
      this.m_Icon.Width = 40;
      // 
      // Status
      // 
      this.Status.Text = "Status";
      this.Status.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.Status.Width = 69;
      // 
      // Alarm
      // 
      this.Alarm.Text = "Alarm";
      this.Alarm.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.Alarm.Width = 0;
      // 
      // ComputerName
      // 
      this.ComputerName.Text = "Computer";
      this.ComputerName.Width = 106;
      // 
      // ServerName
      // 
      this.ServerName.Text = "OPC Server";
      this.ServerName.Width = 75;
      // 
      // Item_ID
      // 
      this.Item_ID.Text = "Item ID";
      this.Item_ID.Width = 73;
      // 
      // Item_Name
      // 
      this.Item_Name.Text = "Item Name";
      this.Item_Name.Width = 68;
      // 
      // Value
      // 
      this.Value.Text = "Value";
      this.Value.Width = 57;
      // 
      // TimeStamp_Source
      // 
      this.TimeStamp_Source.Text = "TimeStamp";
      this.TimeStamp_Source.Width = 0;
      // 
      // Quality
      // 
      this.Quality.Text = "Quality";
      this.Quality.Width = 65;
      // 
      // Update_Rate
      // 
      this.Update_Rate.Text = "Update Rate";
      this.Update_Rate.Width = 0;
      // 
      // Data_Type
      // 
      this.Data_Type.Text = "Data Type";
      this.Data_Type.Width = 87;
      // 
      // Update_Count
      // 
      this.Update_Count.Text = "Update Count";
      this.Update_Count.Width = 45;
      // 
      // Natural_Order
      // 
      this.Natural_Order.Text = "#";
      this.Natural_Order.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.Natural_Order.Width = 63;
      // 
      // tab_ListViewAEItems
      // 
      this.tab_ListViewAEItems.ContextMenuStrip = this.cms_ACrightclick;
      this.tab_ListViewAEItems.Controls.Add(this.lvAEItems);
      this.tab_ListViewAEItems.Location = new System.Drawing.Point(4, 22);
      this.tab_ListViewAEItems.Name = "tab_ListViewAEItems";
      this.tab_ListViewAEItems.Padding = new System.Windows.Forms.Padding(3);
      this.tab_ListViewAEItems.Size = new System.Drawing.Size(694, 323);
      this.tab_ListViewAEItems.TabIndex = 1;
      this.tab_ListViewAEItems.Text = "Alarms & Events";
      this.tab_ListViewAEItems.UseVisualStyleBackColor = true;
      // 
      // cms_ACrightclick
      // 
      this.cms_ACrightclick.Items.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.severityToolStripMenuItem, this.conditionTypeToolStripMenuItem, this.viewToolStripMenuItem,
            this.addCommentToolStripMenuItem, this.acknowledgeToolStripMenuItem, this.confirmToolStripMenuItem,
            this.enableToolStripMenuItem, this.disableToolStripMenuItem
          });
      this.cms_ACrightclick.Name = "cms_ACrightclick";
      this.cms_ACrightclick.Size = new System.Drawing.Size(155, 180);
      // 
      // severityToolStripMenuItem
      // 
      this.severityToolStripMenuItem.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.severityallToolStripMenuItem, this.severityhighToolStripMenuItem, this.severitymediumToolStripMenuItem,
            this.severitylowToolStripMenuItem
          });
      this.severityToolStripMenuItem.Name = "severityToolStripMenuItem";
      this.severityToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
      this.severityToolStripMenuItem.Text = "Severity";
      // 
      // severityallToolStripMenuItem
      // 
      this.severityallToolStripMenuItem.Checked = true;
      this.severityallToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
      this.severityallToolStripMenuItem.Name = "severityallToolStripMenuItem";
      this.severityallToolStripMenuItem.Size = new System.Drawing.Size(119, 22);
      this.severityallToolStripMenuItem.Tag = Opc.Ua.EventSeverity.Min;
      this.severityallToolStripMenuItem.Text = "All";
      this.severityallToolStripMenuItem.Click += new System.EventHandler(this.SeverityToolStripMenuItem_Click);
      // 
      // severityhighToolStripMenuItem
      // 
      this.severityhighToolStripMenuItem.Name = "severityhighToolStripMenuItem";
      this.severityhighToolStripMenuItem.Size = new System.Drawing.Size(119, 22);
      this.severityhighToolStripMenuItem.Tag = Opc.Ua.EventSeverity.High;
      this.severityhighToolStripMenuItem.Text = "High";
      this.severityhighToolStripMenuItem.Click += new System.EventHandler(this.SeverityToolStripMenuItem_Click);
      // 
      // severitymediumToolStripMenuItem
      // 
      this.severitymediumToolStripMenuItem.Name = "severitymediumToolStripMenuItem";
      this.severitymediumToolStripMenuItem.Size = new System.Drawing.Size(119, 22);
      this.severitymediumToolStripMenuItem.Tag = Opc.Ua.EventSeverity.Medium;
      this.severitymediumToolStripMenuItem.Text = "Medium";
      this.severitymediumToolStripMenuItem.Click += new System.EventHandler(this.SeverityToolStripMenuItem_Click);
      // 
      // severitylowToolStripMenuItem
      // 
      this.severitylowToolStripMenuItem.Name = "severitylowToolStripMenuItem";
      this.severitylowToolStripMenuItem.Size = new System.Drawing.Size(119, 22);
      this.severitylowToolStripMenuItem.Tag = Opc.Ua.EventSeverity.Low;
      this.severitylowToolStripMenuItem.Text = "Low";
      this.severitylowToolStripMenuItem.Click += new System.EventHandler(this.SeverityToolStripMenuItem_Click);
      // 
      // conditionTypeToolStripMenuItem
      // 
      this.conditionTypeToolStripMenuItem.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.allToolStripMenuItem1, this.dialogToolStripMenuItem, this.alarmsToolStripMenuItem,
            this.limitAlarmsToolStripMenuItem, this.discreteAlarmsToolStripMenuItem
          });
      this.conditionTypeToolStripMenuItem.Name = "conditionTypeToolStripMenuItem";
      this.conditionTypeToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
      this.conditionTypeToolStripMenuItem.Text = "Condition Type";
      // 
      // allToolStripMenuItem1
      // 
      this.allToolStripMenuItem1.Checked = true;
      this.allToolStripMenuItem1.CheckState = System.Windows.Forms.CheckState.Checked;
      this.allToolStripMenuItem1.Name = "allToolStripMenuItem1";
      this.allToolStripMenuItem1.Size = new System.Drawing.Size(156, 22);
      this.allToolStripMenuItem1.Text = "All";
      // 
      // dialogToolStripMenuItem
      // 
      this.dialogToolStripMenuItem.Name = "dialogToolStripMenuItem";
      this.dialogToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
      this.dialogToolStripMenuItem.Text = "Dialog";
      // 
      // alarmsToolStripMenuItem
      // 
      this.alarmsToolStripMenuItem.Name = "alarmsToolStripMenuItem";
      this.alarmsToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
      this.alarmsToolStripMenuItem.Text = "Alarms";
      // 
      // limitAlarmsToolStripMenuItem
      // 
      this.limitAlarmsToolStripMenuItem.Name = "limitAlarmsToolStripMenuItem";
      this.limitAlarmsToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
      this.limitAlarmsToolStripMenuItem.Text = "Limit Alarms";
      // 
      // discreteAlarmsToolStripMenuItem
      // 
      this.discreteAlarmsToolStripMenuItem.Name = "discreteAlarmsToolStripMenuItem";
      this.discreteAlarmsToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
      this.discreteAlarmsToolStripMenuItem.Text = "Discrete Alarms";
      // 
      // viewToolStripMenuItem
      // 
      this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
      this.viewToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
      this.viewToolStripMenuItem.Text = "View";
      this.viewToolStripMenuItem.Click += new System.EventHandler(this.viewToolStripMenuItem_Click);
      // 
      // addCommentToolStripMenuItem
      // 
      this.addCommentToolStripMenuItem.Name = "addCommentToolStripMenuItem";
      this.addCommentToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
      this.addCommentToolStripMenuItem.Text = "Add Comment";
      this.addCommentToolStripMenuItem.Click += new System.EventHandler(this.addCommentToolStripMenuItem_Click);
      // 
      // acknowledgeToolStripMenuItem
      // 
      this.acknowledgeToolStripMenuItem.Name = "acknowledgeToolStripMenuItem";
      this.acknowledgeToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
      this.acknowledgeToolStripMenuItem.Text = "Acknowledge";
      this.acknowledgeToolStripMenuItem.Click += new System.EventHandler(this.acknowledgeToolStripMenuItem_Click);
      // 
      // confirmToolStripMenuItem
      // 
      this.confirmToolStripMenuItem.Name = "confirmToolStripMenuItem";
      this.confirmToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
      this.confirmToolStripMenuItem.Text = "Confirm";
      this.confirmToolStripMenuItem.Click += new System.EventHandler(this.confirmToolStripMenuItem_Click);
      // 
      // enableToolStripMenuItem
      // 
      this.enableToolStripMenuItem.Name = "enableToolStripMenuItem";
      this.enableToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
      this.enableToolStripMenuItem.Text = "Enable";
      this.enableToolStripMenuItem.Click += new System.EventHandler(this.enableToolStripMenuItem_Click);
      // 
      // disableToolStripMenuItem
      // 
      this.disableToolStripMenuItem.Name = "disableToolStripMenuItem";
      this.disableToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
      this.disableToolStripMenuItem.Text = "Disable";
      this.disableToolStripMenuItem.Click += new System.EventHandler(this.disableToolStripMenuItem_Click);
      // 
      // lvAEItems
      // 
      this.lvAEItems.Columns.AddRange(
        new System.Windows.Forms.ColumnHeader[]
          {
            this.col_eventtime, this.col_Severity, this.col_source, this.col_condition, this.col_message,
            this.col_AckReq, this.colEventType, this.colEventCategory, this.colSubConditionName, this.colNewState,
            this.colQuality, this.colActorID, this.colActiveTime, this.colChangeMask, this.colClientHandle,
            this.colCookie, this.colAttributes
          });
      this.lvAEItems.ContextMenuStrip = this.cms_ACrightclick;
      this.lvAEItems.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lvAEItems.FullRowSelect = true;
      this.lvAEItems.HideSelection = false;
      this.lvAEItems.Location = new System.Drawing.Point(3, 3);
      this.lvAEItems.Name = "lvAEItems";
      this.lvAEItems.Size = new System.Drawing.Size(688, 317);
      this.lvAEItems.TabIndex = 4;
      this.lvAEItems.UseCompatibleStateImageBehavior = false;
      this.lvAEItems.View = System.Windows.Forms.View.Details;
      this.lvAEItems.SelectedIndexChanged += (obj, ev) => this.lvRealTimeItems_SelectedIndexChanged(obj, ev);
      // 
      // col_eventtime
      // 
      this.col_eventtime.Text = "Event Time";
      this.col_eventtime.Width = 89;
      // 
      // col_Severity
      // 
      this.col_Severity.Text = "Severity";
      this.col_Severity.Width = 52;
      // 
      // col_source
      // 
      this.col_source.Text = "Source";
      this.col_source.Width = 116;
      // 
      // col_condition
      // 
      this.col_condition.Text = "Condition";
      this.col_condition.Width = 70;
      // 
      // col_message
      // 
      this.col_message.Text = "Message";
      this.col_message.Width = 230;
      // 
      // col_AckReq
      // 
      this.col_AckReq.Text = "Ack Req";
      this.col_AckReq.Width = 55;
      // 
      // colEventType
      // 
      this.colEventType.Text = "EventType";
      this.colEventType.Width = 71;
      // 
      // colEventCategory
      // 
      this.colEventCategory.Text = "EventCategory";
      // 
      // colSubConditionName
      // 
      this.colSubConditionName.Text = "SubConditionName";
      // 
      // colNewState
      // 
      this.colNewState.Text = "NewState";
      // 
      // colQuality
      // 
      this.colQuality.Text = "Quality";
      // 
      // colActorID
      // 
      this.colActorID.Text = "ActorID";
      // 
      // colActiveTime
      // 
      this.colActiveTime.Text = "ActiveTime";
      // 
      // colChangeMask
      // 
      this.colChangeMask.Text = "ChangeMask";
      // 
      // colClientHandle
      // 
      this.colClientHandle.Text = "ClientHandle";
      // 
      // colCookie
      // 
      this.colCookie.Text = "Cookie";
      // 
      // colAttributes
      // 
      this.colAttributes.Text = "Attributes";
      // 
      // tvRightTree
      // 
      this.tvRightTree.AllowDrop = true;
      this.tvRightTree.ContextMenuStrip = this.cmsRightClick;
      this.tvRightTree.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tvRightTree.HideSelection = false;
      this.tvRightTree.ImageIndex = 0;
      this.tvRightTree.ImageList = this.imIcons;
      this.tvRightTree.Location = new System.Drawing.Point(0, 0);
      this.tvRightTree.Name = "tvRightTree";
      this.tvRightTree.SelectedImageIndex = 0;
      this.tvRightTree.Size = new System.Drawing.Size(25, 349);
      this.tvRightTree.TabIndex = 19;
      this.tvRightTree.AfterCollapse += (obj, ev) => this.tvLeftTree_AfterCollapse(obj, ev);
      this.tvRightTree.BeforeExpand += (obj, ev) => this.tvTreeList_BeforeExpand(obj, ev);
      this.tvRightTree.AfterExpand += (obj, ev) => this.tvTreeList_AfterExpand(obj, ev);
      this.tvRightTree.ItemDrag += (obj, ev) => this.tvTreeList_ItemDrag(obj, ev);
      this.tvRightTree.BeforeSelect += (obj, ev) => this.tvTreeList_BeforeSelect(obj, ev);
      this.tvRightTree.AfterSelect += (obj, ev) => this.tvTreeList_AfterSelect(obj, ev);
      this.tvRightTree.NodeMouseClick += (obj, ev) => this.tvTreeList_NodeMouseClick(obj, ev);
      this.tvRightTree.SizeChanged += (sender, e) => this.tvRightTree_SizeChanged(sender, e);
      this.tvRightTree.DragDrop += (obj, ev) => this.tvTreeList_DragDrop(obj, ev);
      this.tvRightTree.DragOver += (obj, ev) => this.tvTreeList_DragOver(obj, ev);
      this.tvRightTree.DragLeave += (obj, ev) => this.tvTreeList_DragLeave(obj, ev);
      this.tvRightTree.GiveFeedback += (obj, ev) => this.tvTreeList_GiveFeedback(obj, ev);
      this.tvRightTree.QueryContinueDrag += (obj, ev) => this.tvTreeList_QueryContinueDrag(obj, ev);
      this.tvRightTree.Enter += (obj, ev) => this.tvTreeList_Enter(obj, ev);
      this.tvRightTree.KeyDown += (obj, ev) => this.tvTreeList_KeyDown(obj, ev);
      this.tvRightTree.Leave += (obj, ev) => this.tvTreeList_Leave(obj, ev);
      this.tvRightTree.MouseDoubleClick += (obj, ev) => this.tvTreeList_MouseDoubleClick(obj, ev);
      // 
      // Messages
      // 
      this.Messages.Dock = System.Windows.Forms.DockStyle.Fill;
      this.Messages.Location = new System.Drawing.Point(0, 0);
      this.Messages.Name = "Messages";
      this.Messages.Size = new System.Drawing.Size(1005, 157);
      this.Messages.TabIndex = 8;
      this.tt_Tips.SetToolTip(this.Messages, "double-click any row for a detailed description");
      this.Messages.DragOver += (obj, ev) => this.lvMessages_DragOver(obj, ev);
      // 
      // cms_AEItems
      // 
      this.cms_AEItems.Items.AddRange(
        new System.Windows.Forms.ToolStripItem[] { this.TSMI_AEDelete, this.TSMI_AEClearAll, this.TSMI_AEProperties });
      this.cms_AEItems.Name = "contextMenuStrip1";
      this.cms_AEItems.Size = new System.Drawing.Size(128, 70);
      this.cms_AEItems.Opening += (obj, ev) => this.cms_AEItems_Opening(obj, ev);
      // 
      // TSMI_AEDelete
      // 
      this.TSMI_AEDelete.Name = "TSMI_AEDelete";
      this.TSMI_AEDelete.Size = new System.Drawing.Size(127, 22);
      this.TSMI_AEDelete.Text = "Delete";
      this.TSMI_AEDelete.Click += (obj, ev) => this.ts_AEDelete_Click(obj, ev);
      // 
      // TSMI_AEClearAll
      // 
      this.TSMI_AEClearAll.Name = "TSMI_AEClearAll";
      this.TSMI_AEClearAll.Size = new System.Drawing.Size(127, 22);
      this.TSMI_AEClearAll.Text = "Clear All";
      this.TSMI_AEClearAll.Click += (obj, ev) => this.ts_AEClearAll_Click(obj, ev);
      // 
      // TSMI_AEProperties
      // 
      this.TSMI_AEProperties.Name = "TSMI_AEProperties";
      this.TSMI_AEProperties.Size = new System.Drawing.Size(127, 22);
      this.TSMI_AEProperties.Text = "Properties";
      this.TSMI_AEProperties.Click += (obj, ev) => this.ts_AEProperties_Click(obj, ev);
      // 
      // TSMI_ExporttoCSV
      // 
      this.TSMI_ExporttoCSV.Name = "TSMI_ExporttoCSV";
      this.TSMI_ExporttoCSV.Size = new System.Drawing.Size(32, 19);
      // 
      // TSMI_Copy
      // 
      this.TSMI_Copy.Name = "TSMI_Copy";
      this.TSMI_Copy.Size = new System.Drawing.Size(32, 19);
      // 
      // TSMI_CopyConfig
      // 
      this.TSMI_CopyConfig.Name = "TSMI_CopyConfig";
      this.TSMI_CopyConfig.Size = new System.Drawing.Size(32, 19);
      // 
      // TSMI_CopyCSV
      // 
      this.TSMI_CopyCSV.Name = "TSMI_CopyCSV";
      this.TSMI_CopyCSV.Size = new System.Drawing.Size(32, 19);
      // 
      // TSMI_CopyServerItem
      // 
      this.TSMI_CopyServerItem.Name = "TSMI_CopyServerItem";
      this.TSMI_CopyServerItem.Size = new System.Drawing.Size(32, 19);
      // 
      // TSMI_PasteServerItem
      // 
      this.TSMI_PasteServerItem.Name = "TSMI_PasteServerItem";
      this.TSMI_PasteServerItem.Size = new System.Drawing.Size(32, 19);
      // 
      // cmsColumnRightClick
      // 
      this.cmsColumnRightClick.Items.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.TSMI_Type, this.TSMI_Status, this.TSMI_Computer, this.TSMI_OPCServer, this.TSMI_ItemLocation,
            this.TSMI_Item, this.TSMI_Value, this.TSMI_Timestamp, this.TSMI_Quality, this.TSMI_UpdateRate,
            this.TSMI_DataType, this.TSMI_UpdateCount, this.TSMI_NaturalOrder
          });
      this.cmsColumnRightClick.Name = "cmsColumnRightClick";
      this.cmsColumnRightClick.Size = new System.Drawing.Size(149, 290);
      this.cmsColumnRightClick.Opening += (obj, ev) => this.cmsColumnRightClick_Opening(obj, ev);
      // 
      // TSMI_Type
      // 
      this.TSMI_Type.Checked = true;
      this.TSMI_Type.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_Type.Name = "TSMI_Type";
      this.TSMI_Type.Size = new System.Drawing.Size(148, 22);
      this.TSMI_Type.Text = "Type";
      this.TSMI_Type.Click += (obj, ev) => this.ts_Type_Click(obj, ev);
      // 
      // TSMI_Status
      // 
      this.TSMI_Status.Checked = true;
      this.TSMI_Status.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_Status.Name = "TSMI_Status";
      this.TSMI_Status.Size = new System.Drawing.Size(148, 22);
      this.TSMI_Status.Text = "Status";
      this.TSMI_Status.Click += (obj, ev) => this.ts_Status_Click(obj, ev);
      // 
      // TSMI_Computer
      // 
      this.TSMI_Computer.Checked = true;
      this.TSMI_Computer.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_Computer.Name = "TSMI_Computer";
      this.TSMI_Computer.Size = new System.Drawing.Size(148, 22);
      this.TSMI_Computer.Text = "Computer";
      this.TSMI_Computer.Click += (obj, ev) => this.ts_Computer_Click(obj, ev);
      // 
      // TSMI_OPCServer
      // 
      this.TSMI_OPCServer.Checked = true;
      this.TSMI_OPCServer.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_OPCServer.Name = "TSMI_OPCServer";
      this.TSMI_OPCServer.Size = new System.Drawing.Size(148, 22);
      this.TSMI_OPCServer.Text = "OPC Server";
      this.TSMI_OPCServer.Click += (obj, ev) => this.ts_OPCServer_Click(obj, ev);
      // 
      // TSMI_ItemLocation
      // 
      this.TSMI_ItemLocation.Checked = true;
      this.TSMI_ItemLocation.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_ItemLocation.Name = "TSMI_ItemLocation";
      this.TSMI_ItemLocation.Size = new System.Drawing.Size(148, 22);
      this.TSMI_ItemLocation.Text = "Item Location";
      this.TSMI_ItemLocation.Click += (obj, ev) => this.ts_ItemLocation_Click(obj, ev);
      // 
      // TSMI_Item
      // 
      this.TSMI_Item.Checked = true;
      this.TSMI_Item.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_Item.Name = "TSMI_Item";
      this.TSMI_Item.Size = new System.Drawing.Size(148, 22);
      this.TSMI_Item.Text = "Item";
      this.TSMI_Item.Click += (obj, ev) => this.ts_Item_Click(obj, ev);
      // 
      // TSMI_Value
      // 
      this.TSMI_Value.Checked = true;
      this.TSMI_Value.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_Value.Name = "TSMI_Value";
      this.TSMI_Value.Size = new System.Drawing.Size(148, 22);
      this.TSMI_Value.Text = "Value";
      this.TSMI_Value.Click += (obj, ev) => this.ts_Value_Click(obj, ev);
      // 
      // TSMI_Timestamp
      // 
      this.TSMI_Timestamp.Checked = true;
      this.TSMI_Timestamp.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_Timestamp.Name = "TSMI_Timestamp";
      this.TSMI_Timestamp.Size = new System.Drawing.Size(148, 22);
      this.TSMI_Timestamp.Text = "Timestamp";
      this.TSMI_Timestamp.Click += (obj, ev) => this.ts_Timestamp_Click(obj, ev);
      // 
      // TSMI_Quality
      // 
      this.TSMI_Quality.Checked = true;
      this.TSMI_Quality.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_Quality.Name = "TSMI_Quality";
      this.TSMI_Quality.Size = new System.Drawing.Size(148, 22);
      this.TSMI_Quality.Text = "Quality";
      this.TSMI_Quality.Click += (obj, ev) => this.ts_Quality_Click(obj, ev);
      // 
      // TSMI_UpdateRate
      // 
      this.TSMI_UpdateRate.Checked = true;
      this.TSMI_UpdateRate.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_UpdateRate.Name = "TSMI_UpdateRate";
      this.TSMI_UpdateRate.Size = new System.Drawing.Size(148, 22);
      this.TSMI_UpdateRate.Text = "Update Rate";
      this.TSMI_UpdateRate.Click += (obj, ev) => this.ts_UpdateRate_Click(obj, ev);
      // 
      // TSMI_DataType
      // 
      this.TSMI_DataType.Checked = true;
      this.TSMI_DataType.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_DataType.Name = "TSMI_DataType";
      this.TSMI_DataType.Size = new System.Drawing.Size(148, 22);
      this.TSMI_DataType.Text = "Data Type";
      this.TSMI_DataType.Click += (obj, ev) => this.ts_DataType_Click(obj, ev);
      // 
      // TSMI_UpdateCount
      // 
      this.TSMI_UpdateCount.Checked = true;
      this.TSMI_UpdateCount.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_UpdateCount.Name = "TSMI_UpdateCount";
      this.TSMI_UpdateCount.Size = new System.Drawing.Size(148, 22);
      this.TSMI_UpdateCount.Text = "Update Count";
      this.TSMI_UpdateCount.Click += (obj, ev) => this.ts_UpdateCount_Click(obj, ev);
      // 
      // TSMI_NaturalOrder
      // 
      this.TSMI_NaturalOrder.Checked = true;
      this.TSMI_NaturalOrder.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_NaturalOrder.Name = "TSMI_NaturalOrder";
      this.TSMI_NaturalOrder.Size = new System.Drawing.Size(148, 22);
      this.TSMI_NaturalOrder.Text = "Natural Order";
      this.TSMI_NaturalOrder.Click += (obj, ev) => this.TSMI_NaturalOrder_Click(obj, ev);
      // 
      // MenuStrip
      // 
      this.MenuStrip.Items.AddRange(
        new System.Windows.Forms.ToolStripItem[] { this.TSMI_File, this.TSMI_View, this.TSMI_Tools, this.TSMI__Help });
      this.MenuStrip.Location = new System.Drawing.Point(0, 0);
      this.MenuStrip.Name = "MenuStrip";
      this.MenuStrip.Size = new System.Drawing.Size(1005, 24);
      this.MenuStrip.TabIndex = 2;
      this.MenuStrip.Text = "menuStrip1";
      // 
      // TSMI_File
      // 
      this.TSMI_File.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.TSMI_New, this.TSMI_Open, this.TSMI_FileRecent, this.TSMI_Save, this.TSMI_SaveAs,
            this.importExportToolStripMenuItem, this.TSMI_Exit
          });
      this.TSMI_File.Name = "TSMI_File";
      this.TSMI_File.Size = new System.Drawing.Size(37, 20);
      this.TSMI_File.Text = "&File";
      // 
      // TSMI_New
      // 
      this.TSMI_New.Name = "TSMI_New";
      this.TSMI_New.ShortcutKeys =
        ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
      this.TSMI_New.Size = new System.Drawing.Size(195, 22);
      this.TSMI_New.Text = "&New";
      this.TSMI_New.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
      // 
      // TSMI_Open
      // 
      this.TSMI_Open.Name = "TSMI_Open";
      this.TSMI_Open.ShortcutKeys =
        ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
      this.TSMI_Open.Size = new System.Drawing.Size(195, 22);
      this.TSMI_Open.Text = "&Open...";
      this.TSMI_Open.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
      // 
      // TSMI_FileRecent
      // 
      this.TSMI_FileRecent.Name = "TSMI_FileRecent";
      this.TSMI_FileRecent.Size = new System.Drawing.Size(195, 22);
      this.TSMI_FileRecent.Text = "&Recent";
      this.TSMI_FileRecent.Visible = false;
      this.TSMI_FileRecent.DropDownItemClicked +=
        (obj, ev) => this.FileRecent_DropDownItemClicked(obj, ev);
      // 
      // TSMI_Save
      // 
      this.TSMI_Save.Name = "TSMI_Save";
      this.TSMI_Save.ShortcutKeys =
        ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
      this.TSMI_Save.Size = new System.Drawing.Size(195, 22);
      this.TSMI_Save.Text = "&Save";
      this.TSMI_Save.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
      // 
      // TSMI_SaveAs
      // 
      this.TSMI_SaveAs.Name = "TSMI_SaveAs";
      this.TSMI_SaveAs.ShortcutKeys =
        ((System.Windows.Forms.Keys)(
          ((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) | System.Windows.Forms.Keys.S)));
      this.TSMI_SaveAs.Size = new System.Drawing.Size(195, 22);
      this.TSMI_SaveAs.Text = "Save &As...";
      this.TSMI_SaveAs.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
      // 
      // importExportToolStripMenuItem
      // 
      this.importExportToolStripMenuItem.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.importCSVToolStripMenuItem, this.exportCSVToolStripMenuItem, this.importCSVToArchiveToolStripMenuItem,
            this.customFileToolStripMenuItem
          });
      this.importExportToolStripMenuItem.Name = "importExportToolStripMenuItem";
      this.importExportToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
      this.importExportToolStripMenuItem.Text = "&Import/Export";
      // 
      // importCSVToolStripMenuItem
      // 
      this.importCSVToolStripMenuItem.Name = "importCSVToolStripMenuItem";
      this.importCSVToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
      this.importCSVToolStripMenuItem.Text = "&Import CSV";
      this.importCSVToolStripMenuItem.Click += new System.EventHandler(this.importCSVToolStripMenuItem_Click);
      // 
      // exportCSVToolStripMenuItem
      // 
      this.exportCSVToolStripMenuItem.Name = "exportCSVToolStripMenuItem";
      this.exportCSVToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
      this.exportCSVToolStripMenuItem.Text = "&Export CSV";
      this.exportCSVToolStripMenuItem.Click += new System.EventHandler(this.exportCSVToolStripMenuItem_Click);
      // 
      // importCSVToArchiveToolStripMenuItem
      // 
      this.importCSVToArchiveToolStripMenuItem.Name = "importCSVToArchiveToolStripMenuItem";
      this.importCSVToArchiveToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
      this.importCSVToArchiveToolStripMenuItem.Text = "Import CSV to Archive";
      this.importCSVToArchiveToolStripMenuItem.Visible = false;
      this.importCSVToArchiveToolStripMenuItem.Click += new System.EventHandler(this.importCSVToArchiveToolStripMenuItem_Click);
      // 
      // customFileToolStripMenuItem
      // 
      this.customFileToolStripMenuItem.Name = "customFileToolStripMenuItem";
      this.customFileToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
      this.customFileToolStripMenuItem.Text = "&Custom File";
      this.customFileToolStripMenuItem.Click += new System.EventHandler(this.customFileToolStripMenuItem_Click);
      // 
      // TSMI_Exit
      // 
      this.TSMI_Exit.Name = "TSMI_Exit";
      this.TSMI_Exit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.Alt)));
      this.TSMI_Exit.Size = new System.Drawing.Size(195, 22);
      this.TSMI_Exit.Text = "E&xit";
      this.TSMI_Exit.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
      // 
      // TSMI_View
      // 
      this.TSMI_View.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.TSMI_Bridge, this.TSMI_ExpertServer, this.toolStripMenuItem2, this.clearMessagesToolStripMenuItem,
            this.debugWindowToolStripMenuItem, this.fixMimicsToolStripMenuItem, this.groupSpamSubscriptionsToolStripMenuItem,
            this.hiddenServersToolStripMenuItem, this.positionToolStripMenuItem, this.TSMI_ServersToShow, this.systemTrayIconToolStripMenuItem,
            this.windowRefreshRateToolStripMenuItem, this.windowSizeToolStripMenuItem
          });
      this.TSMI_View.Name = "TSMI_View";
      this.TSMI_View.Size = new System.Drawing.Size(44, 20);
      this.TSMI_View.Text = "&View";
      // 
      // TSMI_Bridge
      // 
      this.TSMI_Bridge.Name = "TSMI_Bridge";
      this.TSMI_Bridge.ShortcutKeys = ((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.F11));
      this.TSMI_Bridge.Size = new System.Drawing.Size(215, 22);
      this.TSMI_Bridge.Text = "&Right-Hand Tree";
      this.TSMI_Bridge.Click += new System.EventHandler(this.TSMI_Bridge_Click);
      // 
      // TSMI_ExpertServer
      // 
      this.TSMI_ExpertServer.Name = "TSMI_ExpertServer";
      this.TSMI_ExpertServer.ShortcutKeys =
        ((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.E));
      this.TSMI_ExpertServer.Size = new System.Drawing.Size(215, 22);
      this.TSMI_ExpertServer.Text = "Expert Server Setup";
      this.TSMI_ExpertServer.Visible = false;
      this.TSMI_ExpertServer.Click += new System.EventHandler(this.TSMI_ExpertServer_Click);
      // 
      // toolStripMenuItem2
      // 
      this.toolStripMenuItem2.Name = "toolStripMenuItem2";
      this.toolStripMenuItem2.Size = new System.Drawing.Size(212, 6);
      // 
      // clearMessagesToolStripMenuItem
      // 
      this.clearMessagesToolStripMenuItem.Name = "clearMessagesToolStripMenuItem";
      this.clearMessagesToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
      this.clearMessagesToolStripMenuItem.Text = "Clear Messages";
      this.clearMessagesToolStripMenuItem.Click += new System.EventHandler(this.clearMessagesToolStripMenuItem_Click);
      // 
      // debugWindowToolStripMenuItem
      // 
      this.debugWindowToolStripMenuItem.CheckOnClick = true;
      this.debugWindowToolStripMenuItem.Name = "debugWindowToolStripMenuItem";
      this.debugWindowToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
      this.debugWindowToolStripMenuItem.Text = "&Debug Window";
      this.debugWindowToolStripMenuItem.Click += new System.EventHandler(this.debugWindowToolStripMenuItem_Click);
      // 
      // fixMimicsToolStripMenuItem
      // 
      this.fixMimicsToolStripMenuItem.Name = "fixMimicsToolStripMenuItem";
      this.fixMimicsToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
      this.fixMimicsToolStripMenuItem.Text = "&Fix Mimics";
      this.fixMimicsToolStripMenuItem.Click += new System.EventHandler(this.fixMimicsToolStripMenuItem_Click);
      // 
      // groupSpamSubscriptionsToolStripMenuItem
      // 
      this.groupSpamSubscriptionsToolStripMenuItem.CheckOnClick = true;
      this.groupSpamSubscriptionsToolStripMenuItem.Name = "groupSpamSubscriptionsToolStripMenuItem";
      this.groupSpamSubscriptionsToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
      this.groupSpamSubscriptionsToolStripMenuItem.Text = "&Group Spam Subscriptions";
      this.groupSpamSubscriptionsToolStripMenuItem.Click += new System.EventHandler(this.groupSpamSubscriptionsToolStripMenuItem_Click);
      // 
      // hiddenServersToolStripMenuItem
      // 
      this.hiddenServersToolStripMenuItem.Name = "hiddenServersToolStripMenuItem";
      this.hiddenServersToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
      this.hiddenServersToolStripMenuItem.Text = "&Hidden Servers";
      this.hiddenServersToolStripMenuItem.Click += new System.EventHandler(this.hiddenServersToolStripMenuItem_Click);
      // 
      // positionToolStripMenuItem
      // 
      this.positionToolStripMenuItem.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.TSMI_PositionAttopOfScreen, this.TSMI_Center, this.TSMI_PositionAtbottomOfScreen,
            this.TSMI_PositionAtlleftOfScreen, this.TSMI_PositionAtTherightOfScreen
          });
      this.positionToolStripMenuItem.Name = "positionToolStripMenuItem";
      this.positionToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
      this.positionToolStripMenuItem.Text = "&Position";
      this.positionToolStripMenuItem.Click += new System.EventHandler(this.positionToolStripMenuItem_Click);
      // 
      // TSMI_PositionAttopOfScreen
      // 
      this.TSMI_PositionAttopOfScreen.Name = "TSMI_PositionAttopOfScreen";
      this.TSMI_PositionAttopOfScreen.ShortcutKeys =
        ((System.Windows.Forms.Keys)
         (
           (((System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.MButton) | System.Windows.Forms.Keys.Space)
            | System.Windows.Forms.Keys.Alt)));
      this.TSMI_PositionAttopOfScreen.Size = new System.Drawing.Size(287, 22);
      this.TSMI_PositionAttopOfScreen.Text = "Position at &top of screen";
      this.TSMI_PositionAttopOfScreen.Click += new System.EventHandler(this.positionAttopOfScreenToolStripMenuItem_Click);
      // 
      // TSMI_Center
      // 
      this.TSMI_Center.Name = "TSMI_Center";
      this.TSMI_Center.ShortcutKeys = ((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.F11));
      this.TSMI_Center.Size = new System.Drawing.Size(287, 22);
      this.TSMI_Center.Text = "C&enter";
      this.TSMI_Center.Click += new System.EventHandler(this.centerToolStripMenuItem_Click);
      // 
      // TSMI_PositionAtbottomOfScreen
      // 
      this.TSMI_PositionAtbottomOfScreen.Name = "TSMI_PositionAtbottomOfScreen";
      this.TSMI_PositionAtbottomOfScreen.ShortcutKeys =
        ((System.Windows.Forms.Keys)
         (
           (((System.Windows.Forms.Keys.Back | System.Windows.Forms.Keys.Space) | System.Windows.Forms.Keys.Alt)
            | System.Windows.Forms.Keys.Space)));
      this.TSMI_PositionAtbottomOfScreen.Size = new System.Drawing.Size(287, 22);
      this.TSMI_PositionAtbottomOfScreen.Text = "Position at &bottom of screen";
      this.TSMI_PositionAtbottomOfScreen.Click += new System.EventHandler(this.positionAtbottomOfScreenToolStripMenuItem_Click);
      // 
      // TSMI_PositionAtlleftOfScreen
      // 
      this.TSMI_PositionAtlleftOfScreen.Name = "TSMI_PositionAtlleftOfScreen";
      this.TSMI_PositionAtlleftOfScreen.ShortcutKeys =
        ((System.Windows.Forms.Keys)
         (
           (((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.MButton) | System.Windows.Forms.Keys.Space)
            | System.Windows.Forms.Keys.Alt)));
      this.TSMI_PositionAtlleftOfScreen.Size = new System.Drawing.Size(287, 22);
      this.TSMI_PositionAtlleftOfScreen.Text = "Position at &left of screen";
      this.TSMI_PositionAtlleftOfScreen.Click += new System.EventHandler(this.positionAtlleftOfScreenToolStripMenuItem_Click);
      // 
      // TSMI_PositionAtTherightOfScreen
      // 
      this.TSMI_PositionAtTherightOfScreen.Name = "TSMI_PositionAtTherightOfScreen";
      this.TSMI_PositionAtTherightOfScreen.ShortcutKeys =
        ((System.Windows.Forms.Keys)
         (
           ((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.RButton) | System.Windows.Forms.Keys.MButton)
             | System.Windows.Forms.Keys.Space) | System.Windows.Forms.Keys.Alt)));
      this.TSMI_PositionAtTherightOfScreen.Size = new System.Drawing.Size(287, 22);
      this.TSMI_PositionAtTherightOfScreen.Text = "Position at the &right of screen";
      this.TSMI_PositionAtTherightOfScreen.Click += new System.EventHandler(this.positionAtTherightOfScreenToolStripMenuItem_Click);
      // 
      // TSMI_ServersToShow
      // 
      this.TSMI_ServersToShow.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.TSMI_ViewAll, this.toolStripSeparator2, this.TSMI_ShowCSVServers, this.TSMI_ShowDAServers,
            this.TSMI_ShowHDAServers, this.TSMI_ShowAandEServers, this.TSMI_ShowXiServers, this.TSMI_ShowUAServers,
            this.TSMI_ShowSQLServers, this.TSMI_ShowMQTTServers, this.TSMI_ShowRESTServers
          });
      this.TSMI_ServersToShow.Name = "TSMI_ServersToShow";
      this.TSMI_ServersToShow.Size = new System.Drawing.Size(215, 22);
      this.TSMI_ServersToShow.Text = "&Servers";
      this.TSMI_ServersToShow.Click += new System.EventHandler(this.TSMI_ServersToShow_Click);
      // 
      // TSMI_ViewAll
      // 
      this.TSMI_ViewAll.Name = "TSMI_ViewAll";
      this.TSMI_ViewAll.Size = new System.Drawing.Size(217, 22);
      this.TSMI_ViewAll.Text = "View All";
      this.TSMI_ViewAll.Click += new System.EventHandler(this.TSMI_ViewAll_Click);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(214, 6);
      // 
      // TSMI_ShowCSVServers
      // 
      this.TSMI_ShowCSVServers.CheckOnClick = true;
      this.TSMI_ShowCSVServers.Name = "TSMI_ShowCSVServers";
      this.TSMI_ShowCSVServers.Size = new System.Drawing.Size(217, 22);
      this.TSMI_ShowCSVServers.Text = "CSV ";
      this.TSMI_ShowCSVServers.Visible = false;
      this.TSMI_ShowCSVServers.Click += new System.EventHandler(this.TSMI_ShowCSVServers_Click);
      // 
      // TSMI_ShowDAServers
      // 
      this.TSMI_ShowDAServers.CheckOnClick = true;
      this.TSMI_ShowDAServers.Name = "TSMI_ShowDAServers";
      this.TSMI_ShowDAServers.Size = new System.Drawing.Size(217, 22);
      this.TSMI_ShowDAServers.Text = "OPC Data Access";
      this.TSMI_ShowDAServers.Click += new System.EventHandler(this.TSMI_ShowDAServers_Click);
      // 
      // TSMI_ShowHDAServers
      // 
      this.TSMI_ShowHDAServers.CheckOnClick = true;
      this.TSMI_ShowHDAServers.Name = "TSMI_ShowHDAServers";
      this.TSMI_ShowHDAServers.Size = new System.Drawing.Size(217, 22);
      this.TSMI_ShowHDAServers.Text = "OPC Historical Data Access";
      this.TSMI_ShowHDAServers.Click += new System.EventHandler(this.TSMI_ShowHDAServers_Click);
      // 
      // TSMI_ShowAandEServers
      // 
      this.TSMI_ShowAandEServers.CheckOnClick = true;
      this.TSMI_ShowAandEServers.Name = "TSMI_ShowAandEServers";
      this.TSMI_ShowAandEServers.Size = new System.Drawing.Size(217, 22);
      this.TSMI_ShowAandEServers.Text = "OPC Alarms and Events";
      this.TSMI_ShowAandEServers.Click += new System.EventHandler(this.TSMI_ShowAandEServers_Click);
      // 
      // TSMI_ShowXiServers
      // 
      this.TSMI_ShowXiServers.CheckOnClick = true;
      this.TSMI_ShowXiServers.Name = "TSMI_ShowXiServers";
      this.TSMI_ShowXiServers.Size = new System.Drawing.Size(217, 22);
      this.TSMI_ShowXiServers.Text = "OPC .NET (OPC Xi)";
      this.TSMI_ShowXiServers.Click += new System.EventHandler(this.TSMI_ShowXiServers_Click);
      // 
      // TSMI_ShowUAServers
      // 
      this.TSMI_ShowUAServers.CheckOnClick = true;
      this.TSMI_ShowUAServers.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[] { this.TSMI_ShowUAMethods });
      this.TSMI_ShowUAServers.Name = "TSMI_ShowUAServers";
      this.TSMI_ShowUAServers.Size = new System.Drawing.Size(217, 22);
      this.TSMI_ShowUAServers.Text = "OPC UA ";
      this.TSMI_ShowUAServers.Click += new System.EventHandler(this.TSMI_ShowUaServers_Click);
      // 
      // TSMI_ShowUAMethods
      // 
      this.TSMI_ShowUAMethods.CheckOnClick = true;
      this.TSMI_ShowUAMethods.Name = "TSMI_ShowUAMethods";
      this.TSMI_ShowUAMethods.Size = new System.Drawing.Size(121, 22);
      this.TSMI_ShowUAMethods.Text = "Methods";
      this.TSMI_ShowUAMethods.Click += new System.EventHandler(this.TSMI_ShowUAMethods_Click);
      // 
      // TSMI_ShowSQLServers
      // 
      this.TSMI_ShowSQLServers.CheckOnClick = true;
      this.TSMI_ShowSQLServers.Name = "TSMI_ShowSQLServers";
      this.TSMI_ShowSQLServers.Size = new System.Drawing.Size(217, 22);
      this.TSMI_ShowSQLServers.Text = "Microsoft SQL (MS SQL)";
      this.TSMI_ShowSQLServers.Click += new System.EventHandler(this.TSMI_ShowSQLServer_Click);
      // 
      // TSMI_ShowMQTTServers
      // 
      this.TSMI_ShowMQTTServers.CheckOnClick = true;
      this.TSMI_ShowMQTTServers.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[] { this.TSMI_MQTT_PROPERTIES });
      this.TSMI_ShowMQTTServers.Name = "TSMI_ShowMQTTServers";
      this.TSMI_ShowMQTTServers.Size = new System.Drawing.Size(217, 22);
      this.TSMI_ShowMQTTServers.Text = "MQTT";
      this.TSMI_ShowMQTTServers.Click += new System.EventHandler(this.TSMI_ShowMQTTServers_Click);
      // 
      // TSMI_MQTT_PROPERTIES
      // 
      this.TSMI_MQTT_PROPERTIES.CheckOnClick = true;
      this.TSMI_MQTT_PROPERTIES.Name = "TSMI_MQTT_PROPERTIES";
      this.TSMI_MQTT_PROPERTIES.Size = new System.Drawing.Size(132, 22);
      this.TSMI_MQTT_PROPERTIES.Text = "_&Properties";
      this.TSMI_MQTT_PROPERTIES.Click += new System.EventHandler(this.propertiesToolStripMenuItem_Click);
      // 
      // TSMI_ShowRESTServers
      // 
      this.TSMI_ShowRESTServers.CheckOnClick = true;
      this.TSMI_ShowRESTServers.Name = "TSMI_ShowRESTServers";
      this.TSMI_ShowRESTServers.Size = new System.Drawing.Size(217, 22);
      this.TSMI_ShowRESTServers.Text = "REST API";
      this.TSMI_ShowRESTServers.Click += new System.EventHandler(this.TSMI_ShowRestApiServer_Click);
      // 
      // systemTrayIconToolStripMenuItem
      // 
      this.systemTrayIconToolStripMenuItem.Name = "systemTrayIconToolStripMenuItem";
      this.systemTrayIconToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
      this.systemTrayIconToolStripMenuItem.Text = "S&ystem Tray Icon";
      this.systemTrayIconToolStripMenuItem.Click += new System.EventHandler(this.systemTrayIconToolStripMenuItem_Click);
      // 
      // windowRefreshRateToolStripMenuItem
      // 
      this.windowRefreshRateToolStripMenuItem.Name = "windowRefreshRateToolStripMenuItem";
      this.windowRefreshRateToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
      this.windowRefreshRateToolStripMenuItem.Text = "&Window Refresh Rate";
      this.windowRefreshRateToolStripMenuItem.Click += new System.EventHandler(this.windowRefreshRateToolStripMenuItem_Click);
      // 
      // windowSizeToolStripMenuItem
      // 
      this.windowSizeToolStripMenuItem.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[] { this.TSMI_Makewide, this.TSMI_MakeShort });
      this.windowSizeToolStripMenuItem.Name = "windowSizeToolStripMenuItem";
      this.windowSizeToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
      this.windowSizeToolStripMenuItem.Text = "Window Si&ze";
      this.windowSizeToolStripMenuItem.Click += new System.EventHandler(this.windowSizeToolStripMenuItem_Click);
      // 
      // TSMI_Makewide
      // 
      this.TSMI_Makewide.Name = "TSMI_Makewide";
      this.TSMI_Makewide.ShortcutKeys =
        ((System.Windows.Forms.Keys)
         (
           ((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.RButton) | System.Windows.Forms.Keys.Space)
           | System.Windows.Forms.Keys.Alt));
      this.TSMI_Makewide.Size = new System.Drawing.Size(186, 22);
      this.TSMI_Makewide.Text = "Make &Wide ";
      this.TSMI_Makewide.Click += new System.EventHandler(this.makewideToolStripMenuItem_Click);
      // 
      // TSMI_MakeShort
      // 
      this.TSMI_MakeShort.Name = "TSMI_MakeShort";
      this.TSMI_MakeShort.ShortcutKeys =
        ((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.F12 | System.Windows.Forms.Keys.Alt));
      this.TSMI_MakeShort.Size = new System.Drawing.Size(186, 22);
      this.TSMI_MakeShort.Text = "Make &Short";
      this.TSMI_MakeShort.Click += new System.EventHandler(this.makeShortToolStripMenuItem_Click);
      // 
      // TSMI_Tools
      // 
      this.TSMI_Tools.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.addMimicToolStripMenuItem, this.accountManagerToolStripMenuItem, this.certificateGeneratorToolStripMenuItem,
            this.createCalculationToolStripMenuItem, this.cSVEditorToolStripMenuItem, this.expertTabControlToolStripMenuItem,
            this.TSMI_Historian, this.loggingToolStripMenuItem, this.TSMI_recommended_setup, this.serversServicesToolStripMenuItem,
            this.windowsToolStripMenuItem, this.zipLogFilesToolStripMenuItem, this.moreToolStripMenuItem, this.TSMI_Options,
            this.rescueToolStripMenuItem, this.tunnelToolStripMenuItem, this.testToolStripMenuItem
          });
      this.TSMI_Tools.Name = "TSMI_Tools";
      this.TSMI_Tools.Size = new System.Drawing.Size(46, 20);
      this.TSMI_Tools.Text = "&Tools";
      // 
      // addMimicToolStripMenuItem
      // 
      this.addMimicToolStripMenuItem.Name = "addMimicToolStripMenuItem";
      this.addMimicToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.addMimicToolStripMenuItem.Text = "Add &Mimic";
      this.addMimicToolStripMenuItem.Click += new System.EventHandler(this.addMimicToolStripMenuItem_Click);
      // 
      // accountManagerToolStripMenuItem
      // 
      this.accountManagerToolStripMenuItem.Name = "accountManagerToolStripMenuItem";
      this.accountManagerToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.accountManagerToolStripMenuItem.Text = "Account &Manager";
      this.accountManagerToolStripMenuItem.Click += new System.EventHandler(this.accountManagerToolStripMenuItem_Click);
      // 
      // certificateGeneratorToolStripMenuItem
      // 
      this.certificateGeneratorToolStripMenuItem.Name = "certificateGeneratorToolStripMenuItem";
      this.certificateGeneratorToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.certificateGeneratorToolStripMenuItem.Text = "Certificate &Generator";
      this.certificateGeneratorToolStripMenuItem.Click += new System.EventHandler(this.certificateGeneratorToolStripMenuItem_Click);
      // 
      // createCalculationToolStripMenuItem
      // 
      this.createCalculationToolStripMenuItem.Name = "createCalculationToolStripMenuItem";
      this.createCalculationToolStripMenuItem.ShortcutKeys =
        ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) | System.Windows.Forms.Keys.C)));
      this.createCalculationToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.createCalculationToolStripMenuItem.Text = "&Create Calculation";
      this.createCalculationToolStripMenuItem.Click += new System.EventHandler(this.btn_CreateCalculation_Click);
      // 
      // cSVEditorToolStripMenuItem
      // 
      this.cSVEditorToolStripMenuItem.Name = "cSVEditorToolStripMenuItem";
      this.cSVEditorToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.cSVEditorToolStripMenuItem.Text = "CS&V Editor";
      this.cSVEditorToolStripMenuItem.Click += new System.EventHandler(this.cSVEditorToolStripMenuItem_Click);
      // 
      // expertTabControlToolStripMenuItem
      // 
      this.expertTabControlToolStripMenuItem.Name = "expertTabControlToolStripMenuItem";
      this.expertTabControlToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.expertTabControlToolStripMenuItem.Text = "Expert server calculations";
      this.expertTabControlToolStripMenuItem.Visible = false;
      this.expertTabControlToolStripMenuItem.Click += new System.EventHandler(this.expertTabControlToolStripMenuItem_Click);
      // 
      // TSMI_Historian
      // 
      this.TSMI_Historian.Enabled = false;
      this.TSMI_Historian.Name = "TSMI_Historian";
      this.TSMI_Historian.Size = new System.Drawing.Size(245, 22);
      this.TSMI_Historian.Text = "&Historian";
      this.TSMI_Historian.Visible = false;
      this.TSMI_Historian.Click += new System.EventHandler(this.Historian_Click);
      // 
      // loggingToolStripMenuItem
      // 
      this.loggingToolStripMenuItem.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.LoggingLevelHigh, this.LoggingLevelMedium, this.LoggingLevelLow, this.LoggingLevelNone
          });
      this.loggingToolStripMenuItem.Name = "loggingToolStripMenuItem";
      this.loggingToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.loggingToolStripMenuItem.Text = "&Logging";
      // 
      // LoggingLevelHigh
      // 
      this.LoggingLevelHigh.Name = "LoggingLevelHigh";
      this.LoggingLevelHigh.ShortcutKeys =
        ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) | System.Windows.Forms.Keys.H)));
      this.LoggingLevelHigh.Size = new System.Drawing.Size(175, 22);
      this.LoggingLevelHigh.Text = "&High";
      this.LoggingLevelHigh.Click += new System.EventHandler(this.LoggingLevelHigh_Click);
      // 
      // LoggingLevelMedium
      // 
      this.LoggingLevelMedium.Name = "LoggingLevelMedium";
      this.LoggingLevelMedium.Size = new System.Drawing.Size(175, 22);
      this.LoggingLevelMedium.Text = "&Medium";
      this.LoggingLevelMedium.ToolTipText =
        "All errors and warnings are logged.  Also includes more detailed information for troubleshooting purposes.";
      this.LoggingLevelMedium.Click += new System.EventHandler(this.LoggingLevelMedium_Click);
      // 
      // LoggingLevelLow
      // 
      this.LoggingLevelLow.Checked = true;
      this.LoggingLevelLow.CheckState = System.Windows.Forms.CheckState.Checked;
      this.LoggingLevelLow.Name = "LoggingLevelLow";
      this.LoggingLevelLow.ShortcutKeys =
        ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) | System.Windows.Forms.Keys.L)));
      this.LoggingLevelLow.Size = new System.Drawing.Size(175, 22);
      this.LoggingLevelLow.Text = "Lo&w";
      this.LoggingLevelLow.ToolTipText =
        "Warnings AND errors are recorded in the OPC Expert Logfile\r\n";
      this.LoggingLevelLow.Click += new System.EventHandler(this.LoggingLevelLow_Click);
      // 
      // LoggingLevelNone
      // 
      this.LoggingLevelNone.Name = "LoggingLevelNone";
      this.LoggingLevelNone.Size = new System.Drawing.Size(175, 22);
      this.LoggingLevelNone.Text = "&None";
      this.LoggingLevelNone.ToolTipText = "Only Errors are Recorded in the OPC Expert Logfile";
      this.LoggingLevelNone.Click += new System.EventHandler(this.LoggingLevelNone_Click);
      // 
      // TSMI_recommended_setup
      // 
      this.TSMI_recommended_setup.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.runToolStripMenuItem, this.toolStripMenuItem1,
            this.TSMI_install_mqtt_broker, this.TSMI_install_perfmon_server,
            this.TSMI_install_simulation_server, this.TSMI_install_ua_server,
            this.TSMI_install_system_tray
          });
      this.TSMI_recommended_setup.Name = "TSMI_recommended_setup";
      this.TSMI_recommended_setup.Size = new System.Drawing.Size(245, 22);
      this.TSMI_recommended_setup.Text = "&Recommended Setup";
      this.TSMI_recommended_setup.DropDownOpening += new System.EventHandler(this.TSMI_recommended_setup_DropDownOpening);
      this.TSMI_recommended_setup.Click += new System.EventHandler(this.defaultSetupToolStripMenuItem_Click);
      // 
      // runToolStripMenuItem
      // 
      this.runToolStripMenuItem.Name = "runToolStripMenuItem";
      this.runToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
      this.runToolStripMenuItem.Text = "&Run...";
      this.runToolStripMenuItem.Click += new System.EventHandler(this.runToolStripMenuItem_Click);
      // 
      // toolStripMenuItem1
      // 
      this.toolStripMenuItem1.Name = "toolStripMenuItem1";
      this.toolStripMenuItem1.Size = new System.Drawing.Size(226, 6);
      // 
      // TSMI_install_mqtt_broker
      // 
      this.TSMI_install_mqtt_broker.Checked = true;
      this.TSMI_install_mqtt_broker.CheckOnClick = true;
      this.TSMI_install_mqtt_broker.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_install_mqtt_broker.Name = "TSMI_install_mqtt_broker";
      this.TSMI_install_mqtt_broker.Size = new System.Drawing.Size(229, 22);
      this.TSMI_install_mqtt_broker.Text = "OPC Expert &MQTT UA Broker";
      this.TSMI_install_mqtt_broker.Click += new System.EventHandler(this.TSMI_install_mqtt_broker_Click);
      // 
      // TSMI_install_perfmon_server
      // 
      this.TSMI_install_perfmon_server.Checked = true;
      this.TSMI_install_perfmon_server.CheckOnClick = true;
      this.TSMI_install_perfmon_server.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_install_perfmon_server.Name = "TSMI_install_perfmon_server";
      this.TSMI_install_perfmon_server.Size = new System.Drawing.Size(229, 22);
      this.TSMI_install_perfmon_server.Text = "OPC Expert &PerfMon Server";
      this.TSMI_install_perfmon_server.Click += new System.EventHandler(this.TSMI_install_perfmon_server_Click);
      // 
      // TSMI_install_simulation_server
      // 
      this.TSMI_install_simulation_server.Checked = true;
      this.TSMI_install_simulation_server.CheckOnClick = true;
      this.TSMI_install_simulation_server.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_install_simulation_server.Name = "TSMI_install_simulation_server";
      this.TSMI_install_simulation_server.Size = new System.Drawing.Size(229, 22);
      this.TSMI_install_simulation_server.Text = "OPC Expert &Simulation Server";
      this.TSMI_install_simulation_server.Click += new System.EventHandler(this.TSMI_install_simulation_server_Click);
      // 
      // TSMI_install_ua_server
      // 
      this.TSMI_install_ua_server.Checked = true;
      this.TSMI_install_ua_server.CheckOnClick = true;
      this.TSMI_install_ua_server.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_install_ua_server.Name = "TSMI_install_ua_server";
      this.TSMI_install_ua_server.Size = new System.Drawing.Size(229, 22);
      this.TSMI_install_ua_server.Text = "OPC Expert &UA Server";
      this.TSMI_install_ua_server.Click += new System.EventHandler(this.TSMI_install_ua_server_Click);
      // 
      // TSMI_install_system_tray
      // 
      this.TSMI_install_system_tray.Checked = true;
      this.TSMI_install_system_tray.CheckOnClick = true;
      this.TSMI_install_system_tray.CheckState = System.Windows.Forms.CheckState.Checked;
      this.TSMI_install_system_tray.Name = "TSMI_install_system_tray";
      this.TSMI_install_system_tray.Size = new System.Drawing.Size(229, 22);
      this.TSMI_install_system_tray.Text = "OPC Expert System &Tray";
      this.TSMI_install_system_tray.Click += new System.EventHandler(this.TSMI_install_system_tray_Click);
      // 
      // serversServicesToolStripMenuItem
      // 
      this.serversServicesToolStripMenuItem.Name = "serversServicesToolStripMenuItem";
      this.serversServicesToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.serversServicesToolStripMenuItem.Text = "S&ervers && Services";
      this.serversServicesToolStripMenuItem.Click += new System.EventHandler(this.serversServicesToolStripMenuItem_Click);
      // 
      // windowsToolStripMenuItem
      // 
      this.windowsToolStripMenuItem.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.controlPanelToolStripMenuItem, this.toolStripMenuItem3, this.dCOMConfigurationToolStripMenuItem,
            this.localUsersAndGroupsToolStripMenuItem, this.registryEditorToolStripMenuItem, this.resourceMonitorToolStripMenuItem,
            this.runToolStripMenuItem1, this.servicesToolStripMenuItem, this.showDesktopToolStripMenuItem, this.taskManagerToolStripMenuItem,
            this.defenderFirewallToolStripMenuItem
          });
      this.windowsToolStripMenuItem.Name = "windowsToolStripMenuItem";
      this.windowsToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.windowsToolStripMenuItem.Text = "&Windows";
      // 
      // controlPanelToolStripMenuItem
      // 
      this.controlPanelToolStripMenuItem.Name = "controlPanelToolStripMenuItem";
      this.controlPanelToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
      this.controlPanelToolStripMenuItem.Text = "&Control Panel";
      this.controlPanelToolStripMenuItem.Click += new System.EventHandler(this.controlPanelToolStripMenuItem_Click);
      // 
      // toolStripMenuItem3
      // 
      this.toolStripMenuItem3.Name = "toolStripMenuItem3";
      this.toolStripMenuItem3.Size = new System.Drawing.Size(214, 6);
      // 
      // dCOMConfigurationToolStripMenuItem
      // 
      this.dCOMConfigurationToolStripMenuItem.Name = "dCOMConfigurationToolStripMenuItem";
      this.dCOMConfigurationToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
      this.dCOMConfigurationToolStripMenuItem.Text = "&DCOM Configuration";
      this.dCOMConfigurationToolStripMenuItem.Click += new System.EventHandler(this.dCOMConfigurationToolStripMenuItem_Click);
      // 
      // localUsersAndGroupsToolStripMenuItem
      // 
      this.localUsersAndGroupsToolStripMenuItem.Name = "localUsersAndGroupsToolStripMenuItem";
      this.localUsersAndGroupsToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
      this.localUsersAndGroupsToolStripMenuItem.Text = "Local &Users and Groups";
      this.localUsersAndGroupsToolStripMenuItem.Click += new System.EventHandler(this.localUsersAndGroupsToolStripMenuItem_Click);
      // 
      // registryEditorToolStripMenuItem
      // 
      this.registryEditorToolStripMenuItem.Name = "registryEditorToolStripMenuItem";
      this.registryEditorToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
      this.registryEditorToolStripMenuItem.Text = "Registry &Editor";
      this.registryEditorToolStripMenuItem.Click += new System.EventHandler(this.registryEditorToolStripMenuItem_Click);
      // 
      // resourceMonitorToolStripMenuItem
      // 
      this.resourceMonitorToolStripMenuItem.Name = "resourceMonitorToolStripMenuItem";
      this.resourceMonitorToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
      this.resourceMonitorToolStripMenuItem.Text = "&Resource Monitor";
      this.resourceMonitorToolStripMenuItem.Visible = false;
      this.resourceMonitorToolStripMenuItem.Click += new System.EventHandler(this.resourceMonitorToolStripMenuItem_Click);
      // 
      // runToolStripMenuItem1
      // 
      this.runToolStripMenuItem1.Name = "runToolStripMenuItem1";
      this.runToolStripMenuItem1.Size = new System.Drawing.Size(217, 22);
      this.runToolStripMenuItem1.Text = "R&un";
      this.runToolStripMenuItem1.Click += new System.EventHandler(this.runToolStripMenuItem1_Click);
      // 
      // servicesToolStripMenuItem
      // 
      this.servicesToolStripMenuItem.Name = "servicesToolStripMenuItem";
      this.servicesToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
      this.servicesToolStripMenuItem.Text = "&Services";
      this.servicesToolStripMenuItem.Click += new System.EventHandler(this.servicesToolStripMenuItem_Click);
      // 
      // showDesktopToolStripMenuItem
      // 
      this.showDesktopToolStripMenuItem.Name = "showDesktopToolStripMenuItem";
      this.showDesktopToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
      this.showDesktopToolStripMenuItem.Text = "S&how Desktop";
      this.showDesktopToolStripMenuItem.Click += new System.EventHandler(this.showDesktopToolStripMenuItem_Click);
      // 
      // taskManagerToolStripMenuItem
      // 
      this.taskManagerToolStripMenuItem.Name = "taskManagerToolStripMenuItem";
      this.taskManagerToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
      this.taskManagerToolStripMenuItem.Text = "&Task Manager";
      this.taskManagerToolStripMenuItem.Click += new System.EventHandler(this.taskManagerToolStripMenuItem_Click);
      // 
      // defenderFirewallToolStripMenuItem
      // 
      this.defenderFirewallToolStripMenuItem.Name = "defenderFirewallToolStripMenuItem";
      this.defenderFirewallToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
      this.defenderFirewallToolStripMenuItem.Text = "Windows Defender &Firewall";
      this.defenderFirewallToolStripMenuItem.Click += new System.EventHandler(this.defenderFirewallToolStripMenuItem_Click);
      // 
      // zipLogFilesToolStripMenuItem
      // 
      this.zipLogFilesToolStripMenuItem.Name = "zipLogFilesToolStripMenuItem";
      this.zipLogFilesToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.zipLogFilesToolStripMenuItem.Text = "&Zip Log Files";
      this.zipLogFilesToolStripMenuItem.Click += new System.EventHandler(this.zipLogFilesToolStripMenuItem_Click);
      // 
      // moreToolStripMenuItem
      // 
      this.moreToolStripMenuItem.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.connectToSQLDatabaseToolStripMenuItem,
            this.TSMI_CreateSQLDatabase,
            this.importTrendToolStripMenuItem,
            this.mqttPublisherSetupToolStripMenuItem,
            this.TSMI_NetworkAnalysis,
            this.TSMI_ResourceTestingTool,
            this.shortcutTestToolStripMenuItem,
            this.TSMI_Snapshot,
            this.sQLItemImportToolStripMenuItem,
            this.translateConfigFilesToolStripMenuItem,
            this.aCFileConverterTestToolStripMenuItem
          });
      this.moreToolStripMenuItem.Name = "moreToolStripMenuItem";
      this.moreToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.moreToolStripMenuItem.Text = "More";
      // 
      // connectToSQLDatabaseToolStripMenuItem
      // 
      this.connectToSQLDatabaseToolStripMenuItem.Name = "connectToSQLDatabaseToolStripMenuItem";
      this.connectToSQLDatabaseToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
      this.connectToSQLDatabaseToolStripMenuItem.Text = "Connect to SQL Database";
      this.connectToSQLDatabaseToolStripMenuItem.Visible = false;
      this.connectToSQLDatabaseToolStripMenuItem.Click += new System.EventHandler(this.connectToSQLDatabaseToolStripMenuItem_Click);
      // 
      // TSMI_CreateSQLDatabase
      // 
      this.TSMI_CreateSQLDatabase.Name = "TSMI_CreateSQLDatabase";
      this.TSMI_CreateSQLDatabase.Size = new System.Drawing.Size(208, 22);
      this.TSMI_CreateSQLDatabase.Text = "Create SQL Database";
      this.TSMI_CreateSQLDatabase.Visible = false;
      this.TSMI_CreateSQLDatabase.Click += new System.EventHandler(this.TSMI_CreateSQLDatabase_Click);
      // 
      // importTrendToolStripMenuItem
      // 
      this.importTrendToolStripMenuItem.Name = "importTrendToolStripMenuItem";
      this.importTrendToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
      this.importTrendToolStripMenuItem.Text = "&Import Trend";
      this.importTrendToolStripMenuItem.Visible = false;
      this.importTrendToolStripMenuItem.Click += new System.EventHandler(this.importTrendToolStripMenuItem_Click);
      // 
      // mqttPublisherSetupToolStripMenuItem
      // 
      this.mqttPublisherSetupToolStripMenuItem.Name = "mqttPublisherSetupToolStripMenuItem";
      this.mqttPublisherSetupToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
      this.mqttPublisherSetupToolStripMenuItem.Text = "Mqtt Publisher setup";
      this.mqttPublisherSetupToolStripMenuItem.Click += new System.EventHandler(this.mqttPublisherSetupToolStripMenuItem_Click);
      // 
      // TSMI_NetworkAnalysis
      // 
      this.TSMI_NetworkAnalysis.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[] { this.TSMI_PortScan, this.TSMI_ClientAnalyzer, this.TSMI_ServerAnalyzer });
      this.TSMI_NetworkAnalysis.Name = "TSMI_NetworkAnalysis";
      this.TSMI_NetworkAnalysis.Size = new System.Drawing.Size(208, 22);
      this.TSMI_NetworkAnalysis.Text = "&Network Analysis";
      // 
      // TSMI_PortScan
      // 
      this.TSMI_PortScan.Name = "TSMI_PortScan";
      this.TSMI_PortScan.Size = new System.Drawing.Size(202, 22);
      this.TSMI_PortScan.Text = "&Port Scan";
      this.TSMI_PortScan.Click += new System.EventHandler(this.portScanToolStripMenuItem_Click);
      // 
      // TSMI_ClientAnalyzer
      // 
      this.TSMI_ClientAnalyzer.Name = "TSMI_ClientAnalyzer";
      this.TSMI_ClientAnalyzer.ShortcutKeys =
        ((System.Windows.Forms.Keys)
         (
           ((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) | System.Windows.Forms.Keys.C)
           | System.Windows.Forms.Keys.Alt));
      this.TSMI_ClientAnalyzer.Size = new System.Drawing.Size(202, 22);
      this.TSMI_ClientAnalyzer.Text = "Client";
      this.TSMI_ClientAnalyzer.Click += new System.EventHandler(this.clientToolStripMenuItem_Click);
      // 
      // TSMI_ServerAnalyzer
      // 
      this.TSMI_ServerAnalyzer.Name = "TSMI_ServerAnalyzer";
      this.TSMI_ServerAnalyzer.ShortcutKeys =
        ((System.Windows.Forms.Keys)
         (
           ((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) | System.Windows.Forms.Keys.S)
           | System.Windows.Forms.Keys.Alt));
      this.TSMI_ServerAnalyzer.Size = new System.Drawing.Size(202, 22);
      this.TSMI_ServerAnalyzer.Text = "Server";
      this.TSMI_ServerAnalyzer.Click += new System.EventHandler(this.serverToolStripMenuItem_Click);
      // 
      // TSMI_ResourceTestingTool
      // 
      this.TSMI_ResourceTestingTool.Name = "TSMI_ResourceTestingTool";
      this.TSMI_ResourceTestingTool.Size = new System.Drawing.Size(208, 22);
      this.TSMI_ResourceTestingTool.Text = "Resource Testing Tool";
      this.TSMI_ResourceTestingTool.Click += new System.EventHandler(this.TSMI_ResourceTestingTool_Click);
      // 
      // shortcutTestToolStripMenuItem
      // 
      this.shortcutTestToolStripMenuItem.Name = "shortcutTestToolStripMenuItem";
      this.shortcutTestToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
      this.shortcutTestToolStripMenuItem.Text = "ShortcutTest";
      this.shortcutTestToolStripMenuItem.Click += new System.EventHandler(this.shortcutTestToolStripMenuItem_Click);
      // 
      // TSMI_Snapshot
      // 
      this.TSMI_Snapshot.Name = "TSMI_Snapshot";
      this.TSMI_Snapshot.Size = new System.Drawing.Size(208, 22);
      this.TSMI_Snapshot.Text = "&Snapshot of OPC settings";
      this.TSMI_Snapshot.Click += new System.EventHandler(this.snapshotToolStripMenuItem_Click);
      // 
      // sQLItemImportToolStripMenuItem
      // 
      this.sQLItemImportToolStripMenuItem.Name = "sQLItemImportToolStripMenuItem";
      this.sQLItemImportToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
      this.sQLItemImportToolStripMenuItem.Text = "S&QL Item Import";
      this.sQLItemImportToolStripMenuItem.Click += new System.EventHandler(this.sQLItemImportToolStripMenuItem_Click);
      // 
      // translateConfigFilesToolStripMenuItem
      // 
      this.translateConfigFilesToolStripMenuItem.Name = "translateConfigFilesToolStripMenuItem";
      this.translateConfigFilesToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
      this.translateConfigFilesToolStripMenuItem.Text = "&Translate Config Files";
      this.translateConfigFilesToolStripMenuItem.Click += new System.EventHandler(this.translateConfigFilestranslateConfigFilesToolStripMenuItem_Click);
      // 
      // TSMI_Options
      // 
      this.TSMI_Options.Name = "TSMI_Options";
      this.TSMI_Options.Size = new System.Drawing.Size(245, 22);
      this.TSMI_Options.Text = "&Options...";
      this.TSMI_Options.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
      // 
      // rescueToolStripMenuItem
      // 
      this.rescueToolStripMenuItem.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[] { this.TSMI_undoRescue });
      this.rescueToolStripMenuItem.Name = "rescueToolStripMenuItem";
      this.rescueToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.rescueToolStripMenuItem.Text = "R&escue";
      this.rescueToolStripMenuItem.Visible = false;
      this.rescueToolStripMenuItem.Click += new System.EventHandler(this.rescueToolStripMenuItem_Click);
      // 
      // TSMI_undoRescue
      // 
      this.TSMI_undoRescue.Enabled = false;
      this.TSMI_undoRescue.Name = "TSMI_undoRescue";
      this.TSMI_undoRescue.Size = new System.Drawing.Size(140, 22);
      this.TSMI_undoRescue.Text = "&Undo rescue";
      this.TSMI_undoRescue.Click += new System.EventHandler(this.undoRescueToolStripMenuItem_Click);
      // 
      // tunnelToolStripMenuItem
      // 
      this.tunnelToolStripMenuItem.Name = "tunnelToolStripMenuItem";
      this.tunnelToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.tunnelToolStripMenuItem.Text = "&Tunnel";
      this.tunnelToolStripMenuItem.Visible = false;
      // 
      // testToolStripMenuItem
      // 
      this.testToolStripMenuItem.Name = "testToolStripMenuItem";
      this.testToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
      this.testToolStripMenuItem.Text = "test";
      this.testToolStripMenuItem.Visible = false;
      this.testToolStripMenuItem.Click += new System.EventHandler(this.testToolStripMenuItem_Click);
      // 
      // TSMI__Help
      // 
      this.TSMI__Help.DropDownItems.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.TSMI_Activation, this.checkForUpdatesToolStripMenuItem, this.commandLineToolStripMenuItem,
            this.TSMI_Help, this.TSMI__OnlineHelp, this.systemInformationToolStripMenuItem, this.toolStripSeparator1,
            this.TSMI__About
          });
      this.TSMI__Help.Name = "TSMI__Help";
      this.TSMI__Help.Size = new System.Drawing.Size(44, 20);
      this.TSMI__Help.Text = "&Help";
      // 
      // TSMI_Activation
      // 
      this.TSMI_Activation.Name = "TSMI_Activation";
      this.TSMI_Activation.Size = new System.Drawing.Size(178, 22);
      this.TSMI_Activation.Text = "Ac&tivation";
      this.TSMI_Activation.Click += new System.EventHandler(this.activationToolStripMenuItem_Click);
      // 
      // checkForUpdatesToolStripMenuItem
      // 
      this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
      this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(178, 22);
      this.checkForUpdatesToolStripMenuItem.Text = "C&heck for Updates";
      this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
      // 
      // commandLineToolStripMenuItem
      // 
      this.commandLineToolStripMenuItem.Name = "commandLineToolStripMenuItem";
      this.commandLineToolStripMenuItem.Size = new System.Drawing.Size(178, 22);
      this.commandLineToolStripMenuItem.Text = "&Command-line";
      this.commandLineToolStripMenuItem.Click += new System.EventHandler(this.commandLineToolStripMenuItem_Click);
      // 
      // TSMI_Help
      // 
      this.TSMI_Help.Name = "TSMI_Help";
      this.TSMI_Help.ShortcutKeys = ((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.F1));
      this.TSMI_Help.Size = new System.Drawing.Size(178, 22);
      this.TSMI_Help.Text = "Co&ntents";
      this.TSMI_Help.Click += new System.EventHandler(this.TSMI_Help_Click);
      // 
      // TSMI__OnlineHelp
      // 
      this.TSMI__OnlineHelp.Name = "TSMI__OnlineHelp";
      this.TSMI__OnlineHelp.Size = new System.Drawing.Size(178, 22);
      this.TSMI__OnlineHelp.Text = "&Online Help";
      this.TSMI__OnlineHelp.Click += new System.EventHandler(this.TSMI__OnlineHelp_Click);
      // 
      // systemInformationToolStripMenuItem
      // 
      this.systemInformationToolStripMenuItem.Name = "systemInformationToolStripMenuItem";
      this.systemInformationToolStripMenuItem.Size = new System.Drawing.Size(178, 22);
      this.systemInformationToolStripMenuItem.Text = "&System Information";
      this.systemInformationToolStripMenuItem.Click += new System.EventHandler(this.systemInformationToolStripMenuItem_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(175, 6);
      // 
      // TSMI__About
      // 
      this.TSMI__About.Name = "TSMI__About";
      this.TSMI__About.Size = new System.Drawing.Size(178, 22);
      this.TSMI__About.Text = "&About OPC Expert";
      this.TSMI__About.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
      // 
      // TSMI_Default
      // 
      this.TSMI_Default.Name = "TSMI_Default";
      this.TSMI_Default.Size = new System.Drawing.Size(186, 22);
      this.TSMI_Default.Text = "Default (chosen by server)";
      this.TSMI_Default.Click += new System.EventHandler(this.TSB_Connect_Click);
      // 
      // tt_Tips
      // 
      this.tt_Tips.IsBalloon = true;
      // 
      // cmsXmlServerRightClick
      // 
      this.cmsXmlServerRightClick.Items.AddRange(
        new System.Windows.Forms.ToolStripItem[]
          {
            this.TSMI_EditXmlServer, this.TSMI_DeleteXmlServer,
            this.TSMI_EraseAllData, this.TSMI_TakeDataSnapshot
          });
      this.cmsXmlServerRightClick.Name = "cmsXmlServerRightClick";
      this.cmsXmlServerRightClick.Size = new System.Drawing.Size(177, 92);
      // 
      // TSMI_EditXmlServer
      // 
      this.TSMI_EditXmlServer.Name = "TSMI_EditXmlServer";
      this.TSMI_EditXmlServer.Size = new System.Drawing.Size(176, 22);
      this.TSMI_EditXmlServer.Text = "Edit";
      this.TSMI_EditXmlServer.Click += new System.EventHandler(this.TSMI_EditXmlServer_Click);
      // 
      // TSMI_DeleteXmlServer
      // 
      this.TSMI_DeleteXmlServer.Name = "TSMI_DeleteXmlServer";
      this.TSMI_DeleteXmlServer.Size = new System.Drawing.Size(176, 22);
      this.TSMI_DeleteXmlServer.Text = "Delete";
      this.TSMI_DeleteXmlServer.Click += new System.EventHandler(this.TSMI_DeleteXmlServer_Click);
      // 
      // TSMI_EraseAllData
      // 
      this.TSMI_EraseAllData.Name = "TSMI_EraseAllData";
      this.TSMI_EraseAllData.Size = new System.Drawing.Size(176, 22);
      this.TSMI_EraseAllData.Text = "Erase All Data";
      this.TSMI_EraseAllData.Click += new System.EventHandler(this.TSMI_EraseAllData_Click);
      // 
      // TSMI_TakeDataSnapshot
      // 
      this.TSMI_TakeDataSnapshot.Name = "TSMI_TakeDataSnapshot";
      this.TSMI_TakeDataSnapshot.Size = new System.Drawing.Size(176, 22);
      this.TSMI_TakeDataSnapshot.Text = "Take Data Snapshot";
      this.TSMI_TakeDataSnapshot.Click += new System.EventHandler(this.TSMI_TakeDataSnapshot_Click);
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(149, 6);
      // 
      // t_GuiUpdate
      // 
      this.t_GuiUpdate.Tick += new System.EventHandler(this.t_GuiUpdate_Tick);
      // 
      // cms_BridgeClose
      // 
      this.cms_BridgeClose.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.closeToolStripMenuItem });
      this.cms_BridgeClose.Name = "cms_BridgeClose";
      this.cms_BridgeClose.Size = new System.Drawing.Size(104, 26);
      // 
      // closeToolStripMenuItem
      // 
      this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
      this.closeToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
      this.closeToolStripMenuItem.Text = "Close";
      this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
      // 
      // lbl_RowCount
      // 
      this.lbl_RowCount.Anchor =
        ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.lbl_RowCount.Location = new System.Drawing.Point(847, 31);
      this.lbl_RowCount.Name = "lbl_RowCount";
      this.lbl_RowCount.Size = new System.Drawing.Size(122, 13);
      this.lbl_RowCount.TabIndex = 5;
      this.lbl_RowCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // aCFileConverterTestToolStripMenuItem
      // 
      this.aCFileConverterTestToolStripMenuItem.Name = "aCFileConverterTestToolStripMenuItem";
      this.aCFileConverterTestToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
      this.aCFileConverterTestToolStripMenuItem.Text = "A&C File Converter Test";
      this.aCFileConverterTestToolStripMenuItem.Click += new System.EventHandler(this.aCFileConverterTestToolStripMenuItem_Click);
      // 
      // MainForm
      // 
      this.AllowDrop = true;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(1005, 537);
      this.Controls.Add(this.lbl_RowCount);
      this.Controls.Add(this.MenuStrip);
      this.Controls.Add(this.spMainContainer);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.KeyPreview = true;
      this.MainMenuStrip = this.MenuStrip;
      this.MinimumSize = new System.Drawing.Size(100, 100);
      this.Name = "MainForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "OPC Expert";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
      this.Load += new System.EventHandler(this.MainForm_Load);
      this.Shown += new System.EventHandler(this.MainForm_Shown);
      this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MainForm_DragDrop);
      this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MainForm_DragEnter);
      this.DragOver += new System.Windows.Forms.DragEventHandler(this.MainForm_DragOver);
      this.DragLeave += new System.EventHandler(this.MainForm_DragLeave);
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
      this.spMainContainer.Panel1.ResumeLayout(false);
      this.spMainContainer.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.spMainContainer)).EndInit();
      this.spMainContainer.ResumeLayout(false);
      this.spTopWindows.Panel1.ResumeLayout(false);
      this.spTopWindows.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.spTopWindows)).EndInit();
      this.spTopWindows.ResumeLayout(false);
      this.spList_Bridge.Panel1.ResumeLayout(false);
      this.spList_Bridge.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.spList_Bridge)).EndInit();
      this.spList_Bridge.ResumeLayout(false);
      this.tabcrtl_ListviewTabs.ResumeLayout(false);
      this.tab_ListViewItems.ResumeLayout(false);
      this.tab_ListViewAEItems.ResumeLayout(false);
      this.cms_ACrightclick.ResumeLayout(false);
      this.cms_AEItems.ResumeLayout(false);
      this.cmsColumnRightClick.ResumeLayout(false);
      this.MenuStrip.ResumeLayout(false);
      this.MenuStrip.PerformLayout();
      this.cmsXmlServerRightClick.ResumeLayout(false);
      this.cms_BridgeClose.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion

    private System.Windows.Forms.SplitContainer spMainContainer;
    private System.Windows.Forms.SplitContainer spTopWindows;
    private System.Windows.Forms.ContextMenuStrip cmsRightClick;
    private System.Windows.Forms.ImageList imIcons;
    private System.Windows.Forms.SplitContainer spList_Bridge;
    private System.Windows.Forms.TabControl tabcrtl_ListviewTabs;
    private System.Windows.Forms.TabPage tab_ListViewItems;
    private System.Windows.Forms.ListView lvRealTimeItems;
    private System.Windows.Forms.ColumnHeader m_Icon;
    private System.Windows.Forms.ColumnHeader Status;
    private System.Windows.Forms.ColumnHeader Alarm;
    private System.Windows.Forms.ColumnHeader ServerName;
    private System.Windows.Forms.ColumnHeader Item_ID;
    private System.Windows.Forms.ColumnHeader Item_Name;
    private System.Windows.Forms.ColumnHeader TimeStamp_Source;
    private System.Windows.Forms.ColumnHeader Quality;
    private System.Windows.Forms.ColumnHeader Update_Rate;
    private System.Windows.Forms.ColumnHeader Data_Type;
    private System.Windows.Forms.ColumnHeader Update_Count;
    private System.Windows.Forms.ColumnHeader Natural_Order;
    private System.Windows.Forms.TabPage tab_ListViewAEItems;
    private System.Windows.Forms.ContextMenuStrip cms_ACrightclick;
    private System.Windows.Forms.ToolStripMenuItem severityToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem severityallToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem severityhighToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem severitymediumToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem severitylowToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem conditionTypeToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem allToolStripMenuItem1;
    private System.Windows.Forms.ToolStripMenuItem dialogToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem alarmsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem limitAlarmsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem discreteAlarmsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem addCommentToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem acknowledgeToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem confirmToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem enableToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem disableToolStripMenuItem;
    private System.Windows.Forms.ListView lvAEItems;
    private System.Windows.Forms.ColumnHeader col_eventtime;
    private System.Windows.Forms.ColumnHeader col_Severity;
    private System.Windows.Forms.ColumnHeader col_source;
    private System.Windows.Forms.ColumnHeader col_condition;
    private System.Windows.Forms.ColumnHeader col_message;
    private System.Windows.Forms.ColumnHeader col_AckReq;
    private System.Windows.Forms.ColumnHeader colEventType;
    private System.Windows.Forms.ColumnHeader colEventCategory;
    private System.Windows.Forms.ColumnHeader colSubConditionName;
    private System.Windows.Forms.ColumnHeader colNewState;
    private System.Windows.Forms.ColumnHeader colQuality;
    private System.Windows.Forms.ColumnHeader colActorID;
    private System.Windows.Forms.ColumnHeader colActiveTime;
    private System.Windows.Forms.ColumnHeader colChangeMask;
    private System.Windows.Forms.ColumnHeader colClientHandle;
    private System.Windows.Forms.ColumnHeader colCookie;
    private System.Windows.Forms.ColumnHeader colAttributes;
    private VelraVo.VelraVo Messages;
    private System.Windows.Forms.ContextMenuStrip cms_AEItems;
    private System.Windows.Forms.ToolStripMenuItem TSMI_AEDelete;
    private System.Windows.Forms.ToolStripMenuItem TSMI_AEClearAll;
    private System.Windows.Forms.ToolStripMenuItem TSMI_AEProperties;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ExporttoCSV;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Copy;
    private System.Windows.Forms.ToolStripMenuItem TSMI_CopyConfig;
    private System.Windows.Forms.ToolStripMenuItem TSMI_CopyCSV;
    private System.Windows.Forms.ToolStripMenuItem TSMI_CopyServerItem;
    private System.Windows.Forms.ToolStripMenuItem TSMI_PasteServerItem;
    private System.Windows.Forms.ContextMenuStrip cmsColumnRightClick;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Type;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Status;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Computer;
    private System.Windows.Forms.ToolStripMenuItem TSMI_OPCServer;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ItemLocation;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Item;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Value;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Timestamp;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Quality;
    private System.Windows.Forms.ToolStripMenuItem TSMI_UpdateRate;
    private System.Windows.Forms.ToolStripMenuItem TSMI_DataType;
    private System.Windows.Forms.ToolStripMenuItem TSMI_UpdateCount;
    private System.Windows.Forms.ToolStripMenuItem TSMI_NaturalOrder;
    private System.Windows.Forms.MenuStrip MenuStrip;
    private System.Windows.Forms.ToolStripMenuItem TSMI_File;
    private System.Windows.Forms.ToolStripMenuItem TSMI_New;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Open;
    private System.Windows.Forms.ToolStripMenuItem TSMI_FileRecent;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Save;
    private System.Windows.Forms.ToolStripMenuItem TSMI_SaveAs;
    private System.Windows.Forms.ToolStripMenuItem importExportToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem importCSVToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem exportCSVToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem importCSVToArchiveToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem customFileToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Exit;
    private System.Windows.Forms.ToolStripMenuItem TSMI_View;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Bridge;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ExpertServer;
    private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
    private System.Windows.Forms.ToolStripMenuItem clearMessagesToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem debugWindowToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem fixMimicsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem groupSpamSubscriptionsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem hiddenServersToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem positionToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem TSMI_PositionAttopOfScreen;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Center;
    private System.Windows.Forms.ToolStripMenuItem TSMI_PositionAtbottomOfScreen;
    private System.Windows.Forms.ToolStripMenuItem TSMI_PositionAtlleftOfScreen;
    private System.Windows.Forms.ToolStripMenuItem TSMI_PositionAtTherightOfScreen;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ServersToShow;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ViewAll;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ShowCSVServers;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ShowDAServers;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ShowHDAServers;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ShowAandEServers;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ShowXiServers;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ShowUAServers;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ShowUAMethods;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ShowSQLServers;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ShowMQTTServers;
    private System.Windows.Forms.ToolStripMenuItem TSMI_MQTT_PROPERTIES;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ShowRESTServers;
    private System.Windows.Forms.ToolStripMenuItem systemTrayIconToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem windowRefreshRateToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem windowSizeToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Makewide;
    private System.Windows.Forms.ToolStripMenuItem TSMI_MakeShort;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Tools;
    private System.Windows.Forms.ToolStripMenuItem addMimicToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem accountManagerToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem certificateGeneratorToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem createCalculationToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem cSVEditorToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem expertTabControlToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Historian;
    private System.Windows.Forms.ToolStripMenuItem loggingToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem LoggingLevelHigh;
    private System.Windows.Forms.ToolStripMenuItem LoggingLevelMedium;
    private System.Windows.Forms.ToolStripMenuItem LoggingLevelLow;
    private System.Windows.Forms.ToolStripMenuItem LoggingLevelNone;
    private System.Windows.Forms.ToolStripMenuItem TSMI_recommended_setup;
    private System.Windows.Forms.ToolStripMenuItem runToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
    private System.Windows.Forms.ToolStripMenuItem TSMI_install_mqtt_broker;
    private System.Windows.Forms.ToolStripMenuItem TSMI_install_perfmon_server;
    private System.Windows.Forms.ToolStripMenuItem TSMI_install_simulation_server;
    private System.Windows.Forms.ToolStripMenuItem TSMI_install_ua_server;
    private System.Windows.Forms.ToolStripMenuItem TSMI_install_system_tray;
    private System.Windows.Forms.ToolStripMenuItem serversServicesToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem windowsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem controlPanelToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
    private System.Windows.Forms.ToolStripMenuItem dCOMConfigurationToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem localUsersAndGroupsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem registryEditorToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem resourceMonitorToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem runToolStripMenuItem1;
    private System.Windows.Forms.ToolStripMenuItem servicesToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem showDesktopToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem taskManagerToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem defenderFirewallToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem zipLogFilesToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem moreToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem connectToSQLDatabaseToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem TSMI_CreateSQLDatabase;
    private System.Windows.Forms.ToolStripMenuItem importTrendToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem mqttPublisherSetupToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem TSMI_NetworkAnalysis;
    private System.Windows.Forms.ToolStripMenuItem TSMI_PortScan;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ClientAnalyzer;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ServerAnalyzer;
    private System.Windows.Forms.ToolStripMenuItem TSMI_ResourceTestingTool;
    private System.Windows.Forms.ToolStripMenuItem shortcutTestToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Snapshot;
    private System.Windows.Forms.ToolStripMenuItem sQLItemImportToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem translateConfigFilesToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Options;
    private System.Windows.Forms.ToolStripMenuItem rescueToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem TSMI_undoRescue;
    private System.Windows.Forms.ToolStripMenuItem tunnelToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem testToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem TSMI__Help;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Activation;
    private System.Windows.Forms.ToolStripMenuItem checkForUpdatesToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem commandLineToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Help;
    private System.Windows.Forms.ToolStripMenuItem TSMI__OnlineHelp;
    private System.Windows.Forms.ToolStripMenuItem systemInformationToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripMenuItem TSMI__About;
    private System.Windows.Forms.ToolStripMenuItem TSMI_Default;
    private System.Windows.Forms.HelpProvider helpProvider1;
    private System.Windows.Forms.ToolTip tt_Tips;
    private System.Windows.Forms.ContextMenuStrip cmsXmlServerRightClick;
    private System.Windows.Forms.ToolStripMenuItem TSMI_EditXmlServer;
    private System.Windows.Forms.ToolStripMenuItem TSMI_DeleteXmlServer;
    private System.Windows.Forms.ToolStripMenuItem TSMI_EraseAllData;
    private System.Windows.Forms.ToolStripMenuItem TSMI_TakeDataSnapshot;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    private System.Windows.Forms.Timer t_GuiUpdate;
    private System.Windows.Forms.ContextMenuStrip cms_BridgeClose;
    private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
    private System.Windows.Forms.Label lbl_RowCount;
    private System.Windows.Forms.ToolStripMenuItem aCFileConverterTestToolStripMenuItem;
  }
}
