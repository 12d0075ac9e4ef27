namespace OPC_Expert_Service_Assistant
{
    partial class ServiceAssistantDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceAssistantDialog));
            this.lv_assistant = new System.Windows.Forms.ListView();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fitColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cleanUpSystemTrayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cleanUpTempFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.killAllServicesToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.uninstallAllServicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uninstallAllServices48ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeAllServicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi_webclient = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dockToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.currentLocationToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.testToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.topRightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bottomLeftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bottomRightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.consoleToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.networkActivityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.windowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.controlPanelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.commandPromptToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dCOMConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.localUsersAndGroupsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.registryEditorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.servicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showDesktopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.taskManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.windowsDefenderFirewallToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.servicesContextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.endTaskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.debugToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileLocationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.consoleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.modulesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.credentialsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uninstallServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.progress_bar = new System.Windows.Forms.ToolStripProgressBar();
            this.tssl_firewall = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.listview_services = new System.Windows.Forms.ListView();
            this.ProcessNameColumn = new System.Windows.Forms.ColumnHeader();
            this.ServiceNameColumn = new System.Windows.Forms.ColumnHeader();
            this.ServiceStatusColumn = new System.Windows.Forms.ColumnHeader();
            this.ServiceStartUpType = new System.Windows.Forms.ColumnHeader();
            this.ProcessIDColumn = new System.Windows.Forms.ColumnHeader();
            this.ProcessStatusColumn = new System.Windows.Forms.ColumnHeader();
            this.ProcessUsernameColumn = new System.Windows.Forms.ColumnHeader();
            this.ProcessCPUColumn = new System.Windows.Forms.ColumnHeader();
            this.ProcessThreadsColumn = new System.Windows.Forms.ColumnHeader();
            this.ProcessTimeColumn = new System.Windows.Forms.ColumnHeader();
            this.IconColumn = new System.Windows.Forms.ColumnHeader();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.listview_tcp_connections = new System.Windows.Forms.ListView();
            this.TcpProcessColumn = new System.Windows.Forms.ColumnHeader();
            this.TcpProcessIDColumn = new System.Windows.Forms.ColumnHeader();
            this.TcpProtocolColumn = new System.Windows.Forms.ColumnHeader();
            this.TcpConnectionTypeColumn = new System.Windows.Forms.ColumnHeader();
            this.TcpSourceAddressColumn = new System.Windows.Forms.ColumnHeader();
            this.TcpSourcePortColumn = new System.Windows.Forms.ColumnHeader();
            this.TcpDestinationAddressColumn = new System.Windows.Forms.ColumnHeader();
            this.TcpDestinationPortColumn = new System.Windows.Forms.ColumnHeader();
            this.TcpStateColumn = new System.Windows.Forms.ColumnHeader();
            this.TcpRuntimeColumn = new System.Windows.Forms.ColumnHeader();
            this.TcpTimestampColumn = new System.Windows.Forms.ColumnHeader();
            this.listview_listening_ports = new System.Windows.Forms.ListView();
            this.ProcessNameColumn1 = new System.Windows.Forms.ColumnHeader();
            this.ProcessIDColumn1 = new System.Windows.Forms.ColumnHeader();
            this.ProtocolColumn = new System.Windows.Forms.ColumnHeader();
            this.AddressColumn = new System.Windows.Forms.ColumnHeader();
            this.PortColumn = new System.Windows.Forms.ColumnHeader();
            this.ListeningStateColumn = new System.Windows.Forms.ColumnHeader();
            this.ListeningRunTimeColumn = new System.Windows.Forms.ColumnHeader();
            this.ListeningTimestampColumn = new System.Windows.Forms.ColumnHeader();
            this.connectionsContextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.clearToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.listeningContextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.clearToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1.SuspendLayout();
            this.servicesContextMenuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.connectionsContextMenuStrip1.SuspendLayout();
            this.listeningContextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lv_assistant
            // 
            this.lv_assistant.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lv_assistant.HideSelection = false;
            this.lv_assistant.Location = new System.Drawing.Point(0, 24);
            this.lv_assistant.Name = "lv_assistant";
            this.lv_assistant.Size = new System.Drawing.Size(878, 168);
            this.lv_assistant.TabIndex = 0;
            this.lv_assistant.UseCompatibleStateImageBehavior = false;
            this.lv_assistant.View = System.Windows.Forms.View.Details;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.optionsToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.windowsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(878, 24);
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fitColumnsToolStripMenuItem,
            this.clearToolStripMenuItem,
            this.loadToolStripMenuItem});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.optionsToolStripMenuItem.Text = "&Options";
            // 
            // fitColumnsToolStripMenuItem
            // 
            this.fitColumnsToolStripMenuItem.Name = "fitColumnsToolStripMenuItem";
            this.fitColumnsToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
            this.fitColumnsToolStripMenuItem.Text = "&Fit Columns";
            this.fitColumnsToolStripMenuItem.Click += new System.EventHandler(this.fitColumnsToolStripMenuItem_Click_1);
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
            this.clearToolStripMenuItem.Text = "&Clear";
            this.clearToolStripMenuItem.Click += new System.EventHandler(this.clearToolStripMenuItem_Click);
            // 
            // loadToolStripMenuItem
            // 
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            this.loadToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
            this.loadToolStripMenuItem.Text = "&Load";
            this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cleanUpSystemTrayToolStripMenuItem,
            this.cleanUpTempFolderToolStripMenuItem,
            this.killAllServicesToolStripMenuItem1,
            this.uninstallAllServicesToolStripMenuItem,
            this.uninstallAllServices48ToolStripMenuItem,
            this.removeAllServicesToolStripMenuItem,
            this.tsmi_webclient});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.toolsToolStripMenuItem.Text = "&Tools";
            this.toolsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.toolsToolStripMenuItem_DropDownOpening);
            // 
            // cleanUpSystemTrayToolStripMenuItem
            // 
            this.cleanUpSystemTrayToolStripMenuItem.Name = "cleanUpSystemTrayToolStripMenuItem";
            this.cleanUpSystemTrayToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.cleanUpSystemTrayToolStripMenuItem.Text = "Clean &Up System Tray";
            this.cleanUpSystemTrayToolStripMenuItem.Click += new System.EventHandler(this.cleanUpSystemTrayToolStripMenuItem_Click);
            // 
            // cleanUpTempFolderToolStripMenuItem
            // 
            this.cleanUpTempFolderToolStripMenuItem.Name = "cleanUpTempFolderToolStripMenuItem";
            this.cleanUpTempFolderToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.cleanUpTempFolderToolStripMenuItem.Text = "&Clean Up Temp Folder";
            this.cleanUpTempFolderToolStripMenuItem.Click += new System.EventHandler(this.cleanUpTempFolderToolStripMenuItem_Click);
            // 
            // killAllServicesToolStripMenuItem1
            // 
            this.killAllServicesToolStripMenuItem1.Name = "killAllServicesToolStripMenuItem1";
            this.killAllServicesToolStripMenuItem1.Size = new System.Drawing.Size(205, 22);
            this.killAllServicesToolStripMenuItem1.Text = "&Kill All Services";
            this.killAllServicesToolStripMenuItem1.Click += new System.EventHandler(this.killAllServicesToolStripMenuItem1_Click);
            // 
            // uninstallAllServicesToolStripMenuItem
            // 
            this.uninstallAllServicesToolStripMenuItem.Name = "uninstallAllServicesToolStripMenuItem";
            this.uninstallAllServicesToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.uninstallAllServicesToolStripMenuItem.Text = "&Uninstall All Services";
            this.uninstallAllServicesToolStripMenuItem.Click += new System.EventHandler(this.uninstallAllServicesToolStripMenuItem_Click);
            // 
            // uninstallAllServices48ToolStripMenuItem
            // 
            this.uninstallAllServices48ToolStripMenuItem.Name = "uninstallAllServices48ToolStripMenuItem";
            this.uninstallAllServices48ToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.uninstallAllServices48ToolStripMenuItem.Text = "Uninstall All Services (48)";
            this.uninstallAllServices48ToolStripMenuItem.Click += new System.EventHandler(this.uninstallAllServices48ToolStripMenuItem_Click);
            // 
            // removeAllServicesToolStripMenuItem
            // 
            this.removeAllServicesToolStripMenuItem.Name = "removeAllServicesToolStripMenuItem";
            this.removeAllServicesToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.removeAllServicesToolStripMenuItem.Text = "&Remove All Services";
            this.removeAllServicesToolStripMenuItem.Click += new System.EventHandler(this.removeAllServicesToolStripMenuItem_Click);
            // 
            // tsmi_webclient
            // 
            this.tsmi_webclient.Name = "tsmi_webclient";
            this.tsmi_webclient.Size = new System.Drawing.Size(205, 22);
            this.tsmi_webclient.Text = "&Web Client";
            this.tsmi_webclient.Click += new System.EventHandler(this.tsmi_webclient_Click_1);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dockToolStripMenuItem1,
            this.consoleToolStripMenuItem1,
            this.networkActivityToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "&View";
            this.viewToolStripMenuItem.DropDownOpening += new System.EventHandler(this.viewToolStripMenuItem_DropDownOpening);
            // 
            // dockToolStripMenuItem1
            // 
            this.dockToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.currentLocationToolStripMenuItem1,
            this.testToolStripMenuItem1,
            this.topRightToolStripMenuItem,
            this.bottomLeftToolStripMenuItem,
            this.bottomRightToolStripMenuItem});
            this.dockToolStripMenuItem1.Name = "dockToolStripMenuItem1";
            this.dockToolStripMenuItem1.Size = new System.Drawing.Size(162, 22);
            this.dockToolStripMenuItem1.Text = "&Dock";
            // 
            // currentLocationToolStripMenuItem1
            // 
            this.currentLocationToolStripMenuItem1.CheckOnClick = true;
            this.currentLocationToolStripMenuItem1.Name = "currentLocationToolStripMenuItem1";
            this.currentLocationToolStripMenuItem1.Size = new System.Drawing.Size(163, 22);
            this.currentLocationToolStripMenuItem1.Text = "&Current Location";
            this.currentLocationToolStripMenuItem1.Click += new System.EventHandler(this.currentLocationToolStripMenuItem1_Click_1);
            // 
            // testToolStripMenuItem1
            // 
            this.testToolStripMenuItem1.CheckOnClick = true;
            this.testToolStripMenuItem1.Name = "testToolStripMenuItem1";
            this.testToolStripMenuItem1.Size = new System.Drawing.Size(163, 22);
            this.testToolStripMenuItem1.Text = "Top &Left";
            this.testToolStripMenuItem1.Click += new System.EventHandler(this.testToolStripMenuItem1_Click);
            // 
            // topRightToolStripMenuItem
            // 
            this.topRightToolStripMenuItem.CheckOnClick = true;
            this.topRightToolStripMenuItem.Name = "topRightToolStripMenuItem";
            this.topRightToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.topRightToolStripMenuItem.Text = "&Top Right";
            this.topRightToolStripMenuItem.Click += new System.EventHandler(this.topRightToolStripMenuItem_Click_1);
            // 
            // bottomLeftToolStripMenuItem
            // 
            this.bottomLeftToolStripMenuItem.CheckOnClick = true;
            this.bottomLeftToolStripMenuItem.Name = "bottomLeftToolStripMenuItem";
            this.bottomLeftToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.bottomLeftToolStripMenuItem.Text = "&Bottom Left";
            this.bottomLeftToolStripMenuItem.Click += new System.EventHandler(this.bottomLeftToolStripMenuItem_Click_1);
            // 
            // bottomRightToolStripMenuItem
            // 
            this.bottomRightToolStripMenuItem.CheckOnClick = true;
            this.bottomRightToolStripMenuItem.Name = "bottomRightToolStripMenuItem";
            this.bottomRightToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.bottomRightToolStripMenuItem.Text = "Bottom &Right";
            this.bottomRightToolStripMenuItem.Click += new System.EventHandler(this.bottomRightToolStripMenuItem_Click_1);
            // 
            // consoleToolStripMenuItem1
            // 
            this.consoleToolStripMenuItem1.Name = "consoleToolStripMenuItem1";
            this.consoleToolStripMenuItem1.Size = new System.Drawing.Size(162, 22);
            this.consoleToolStripMenuItem1.Text = "&Console";
            this.consoleToolStripMenuItem1.Click += new System.EventHandler(this.consoleToolStripMenuItem1_Click);
            // 
            // networkActivityToolStripMenuItem
            // 
            this.networkActivityToolStripMenuItem.CheckOnClick = true;
            this.networkActivityToolStripMenuItem.Name = "networkActivityToolStripMenuItem";
            this.networkActivityToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.networkActivityToolStripMenuItem.Text = "&Network Activity";
            this.networkActivityToolStripMenuItem.Click += new System.EventHandler(this.networkActivityToolStripMenuItem_Click);
            // 
            // windowsToolStripMenuItem
            // 
            this.windowsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.controlPanelToolStripMenuItem,
            this.toolStripMenuItem3,
            this.commandPromptToolStripMenuItem,
            this.dCOMConfigurationToolStripMenuItem,
            this.localUsersAndGroupsToolStripMenuItem,
            this.registryEditorToolStripMenuItem,
            this.servicesToolStripMenuItem,
            this.showDesktopToolStripMenuItem,
            this.taskManagerToolStripMenuItem,
            this.windowsDefenderFirewallToolStripMenuItem});
            this.windowsToolStripMenuItem.Name = "windowsToolStripMenuItem";
            this.windowsToolStripMenuItem.Size = new System.Drawing.Size(68, 20);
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
            // commandPromptToolStripMenuItem
            // 
            this.commandPromptToolStripMenuItem.Name = "commandPromptToolStripMenuItem";
            this.commandPromptToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.commandPromptToolStripMenuItem.Text = "&Command Prompt";
            this.commandPromptToolStripMenuItem.Click += new System.EventHandler(this.commandPromptToolStripMenuItem_Click);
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
            this.localUsersAndGroupsToolStripMenuItem.Text = "&Local Users and Groups";
            this.localUsersAndGroupsToolStripMenuItem.Click += new System.EventHandler(this.localUsersAndGroupsToolStripMenuItem_Click);
            // 
            // registryEditorToolStripMenuItem
            // 
            this.registryEditorToolStripMenuItem.Name = "registryEditorToolStripMenuItem";
            this.registryEditorToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.registryEditorToolStripMenuItem.Text = "&Registry Editor";
            this.registryEditorToolStripMenuItem.Click += new System.EventHandler(this.registryEditorToolStripMenuItem_Click);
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
            // windowsDefenderFirewallToolStripMenuItem
            // 
            this.windowsDefenderFirewallToolStripMenuItem.Name = "windowsDefenderFirewallToolStripMenuItem";
            this.windowsDefenderFirewallToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.windowsDefenderFirewallToolStripMenuItem.Text = "&Windows Defender Firewall";
            this.windowsDefenderFirewallToolStripMenuItem.Click += new System.EventHandler(this.windowsDefenderFirewallToolStripMenuItem_Click);
            // 
            // servicesContextMenuStrip1
            // 
            this.servicesContextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.endTaskToolStripMenuItem,
            this.debugToolStripMenuItem,
            this.disableToolStripMenuItem,
            this.openFileLocationToolStripMenuItem,
            this.moreToolStripMenuItem,
            this.toolStripMenuItem1,
            this.startToolStripMenuItem,
            this.stopToolStripMenuItem,
            this.restartToolStripMenuItem,
            this.uninstallServiceToolStripMenuItem,
            this.toolStripMenuItem2,
            this.propertiesToolStripMenuItem});
            this.servicesContextMenuStrip1.Name = "contextMenuStrip1";
            this.servicesContextMenuStrip1.Size = new System.Drawing.Size(174, 236);
            // 
            // endTaskToolStripMenuItem
            // 
            this.endTaskToolStripMenuItem.Name = "endTaskToolStripMenuItem";
            this.endTaskToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.endTaskToolStripMenuItem.Text = "&End Task";
            this.endTaskToolStripMenuItem.Click += new System.EventHandler(this.endTaskToolStripMenuItem_Click);
            // 
            // debugToolStripMenuItem
            // 
            this.debugToolStripMenuItem.Name = "debugToolStripMenuItem";
            this.debugToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.debugToolStripMenuItem.Text = "&Debug";
            this.debugToolStripMenuItem.Click += new System.EventHandler(this.debugToolStripMenuItem_Click);
            // 
            // disableToolStripMenuItem
            // 
            this.disableToolStripMenuItem.Name = "disableToolStripMenuItem";
            this.disableToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.disableToolStripMenuItem.Text = "&Disable";
            this.disableToolStripMenuItem.Click += new System.EventHandler(this.disableToolStripMenuItem_Click);
            // 
            // openFileLocationToolStripMenuItem
            // 
            this.openFileLocationToolStripMenuItem.Name = "openFileLocationToolStripMenuItem";
            this.openFileLocationToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.openFileLocationToolStripMenuItem.Text = "&Open File Location";
            this.openFileLocationToolStripMenuItem.Click += new System.EventHandler(this.openFileLocationToolStripMenuItem_Click);
            // 
            // moreToolStripMenuItem
            // 
            this.moreToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.consoleToolStripMenuItem,
            this.modulesToolStripMenuItem,
            this.credentialsToolStripMenuItem});
            this.moreToolStripMenuItem.Name = "moreToolStripMenuItem";
            this.moreToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.moreToolStripMenuItem.Text = "More";
            // 
            // consoleToolStripMenuItem
            // 
            this.consoleToolStripMenuItem.Name = "consoleToolStripMenuItem";
            this.consoleToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.consoleToolStripMenuItem.Text = "&Console";
            this.consoleToolStripMenuItem.Click += new System.EventHandler(this.consoleToolStripMenuItem_Click_1);
            // 
            // modulesToolStripMenuItem
            // 
            this.modulesToolStripMenuItem.Name = "modulesToolStripMenuItem";
            this.modulesToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.modulesToolStripMenuItem.Text = "Show &Modules";
            this.modulesToolStripMenuItem.Click += new System.EventHandler(this.modulesToolStripMenuItem_Click_1);
            // 
            // credentialsToolStripMenuItem
            // 
            this.credentialsToolStripMenuItem.Name = "credentialsToolStripMenuItem";
            this.credentialsToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.credentialsToolStripMenuItem.Text = "S&et Credentials";
            this.credentialsToolStripMenuItem.Click += new System.EventHandler(this.credentialsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(170, 6);
            // 
            // startToolStripMenuItem
            // 
            this.startToolStripMenuItem.Name = "startToolStripMenuItem";
            this.startToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.startToolStripMenuItem.Text = "St&art";
            this.startToolStripMenuItem.Click += new System.EventHandler(this.startToolStripMenuItem_Click);
            // 
            // stopToolStripMenuItem
            // 
            this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
            this.stopToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.stopToolStripMenuItem.Text = "S&top";
            this.stopToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
            // 
            // restartToolStripMenuItem
            // 
            this.restartToolStripMenuItem.Name = "restartToolStripMenuItem";
            this.restartToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.restartToolStripMenuItem.Text = "&Restart";
            this.restartToolStripMenuItem.Click += new System.EventHandler(this.restartToolStripMenuItem_Click);
            // 
            // uninstallServiceToolStripMenuItem
            // 
            this.uninstallServiceToolStripMenuItem.Name = "uninstallServiceToolStripMenuItem";
            this.uninstallServiceToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.uninstallServiceToolStripMenuItem.Text = "&Uninstall";
            this.uninstallServiceToolStripMenuItem.Click += new System.EventHandler(this.uninstallServiceToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(170, 6);
            // 
            // propertiesToolStripMenuItem
            // 
            this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
            this.propertiesToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.propertiesToolStripMenuItem.Text = "&Properties";
            this.propertiesToolStripMenuItem.Click += new System.EventHandler(this.propertiesToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.progress_bar,
            this.tssl_firewall,
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel2});
            this.statusStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.statusStrip1.Location = new System.Drawing.Point(0, 170);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(878, 22);
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // progress_bar
            // 
            this.progress_bar.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.progress_bar.Name = "progress_bar";
            this.progress_bar.Size = new System.Drawing.Size(100, 16);
            // 
            // tssl_firewall
            // 
            this.tssl_firewall.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.tssl_firewall.Name = "tssl_firewall";
            this.tssl_firewall.Size = new System.Drawing.Size(47, 17);
            this.tssl_firewall.Text = "Firewall";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // listview_services
            // 
            this.listview_services.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ProcessNameColumn,
            this.ServiceNameColumn,
            this.ServiceStatusColumn,
            this.ServiceStartUpType,
            this.ProcessIDColumn,
            this.ProcessStatusColumn,
            this.ProcessUsernameColumn,
            this.ProcessCPUColumn,
            this.ProcessThreadsColumn,
            this.ProcessTimeColumn,
            this.IconColumn});
            this.listview_services.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listview_services.FullRowSelect = true;
            this.listview_services.HideSelection = false;
            this.listview_services.Location = new System.Drawing.Point(0, 0);
            this.listview_services.Name = "listview_services";
            this.listview_services.OwnerDraw = true;
            this.listview_services.Size = new System.Drawing.Size(878, 65);
            this.listview_services.TabIndex = 1;
            this.listview_services.UseCompatibleStateImageBehavior = false;
            this.listview_services.View = System.Windows.Forms.View.Details;
            this.listview_services.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.listview_ColumnWidthChanging);
            this.listview_services.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.listview_services_DrawColumnHeader);
            this.listview_services.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.listview_services_DrawItem);
            this.listview_services.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.listview_services_DrawSubItem);
            this.listview_services.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.listview_RetrieveVirtualItem);
            this.listview_services.SelectedIndexChanged += new System.EventHandler(this.listview_SelectedIndexChanged);
            this.listview_services.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listview_MouseClick);
            this.listview_services.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listview_services_MouseDoubleClick);
            this.listview_services.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listview_MouseUp);
            // 
            // ProcessNameColumn
            // 
            this.ProcessNameColumn.DisplayIndex = 4;
            this.ProcessNameColumn.Text = "Process Name";
            this.ProcessNameColumn.Width = 85;
            // 
            // ServiceNameColumn
            // 
            this.ServiceNameColumn.Text = "Service Name";
            this.ServiceNameColumn.Width = 161;
            // 
            // ServiceStatusColumn
            // 
            this.ServiceStatusColumn.Text = "Service Status";
            this.ServiceStatusColumn.Width = 61;
            // 
            // ServiceStartUpType
            // 
            this.ServiceStartUpType.Text = "Startup Type";
            // 
            // ProcessIDColumn
            // 
            this.ProcessIDColumn.DisplayIndex = 5;
            this.ProcessIDColumn.Text = "PID";
            this.ProcessIDColumn.Width = 55;
            // 
            // ProcessStatusColumn
            // 
            this.ProcessStatusColumn.DisplayIndex = 6;
            this.ProcessStatusColumn.Text = "Process Status";
            this.ProcessStatusColumn.Width = 86;
            // 
            // ProcessUsernameColumn
            // 
            this.ProcessUsernameColumn.DisplayIndex = 7;
            this.ProcessUsernameColumn.Text = "Username";
            this.ProcessUsernameColumn.Width = 77;
            // 
            // ProcessCPUColumn
            // 
            this.ProcessCPUColumn.DisplayIndex = 8;
            this.ProcessCPUColumn.Text = "CPU";
            this.ProcessCPUColumn.Width = 34;
            // 
            // ProcessThreadsColumn
            // 
            this.ProcessThreadsColumn.DisplayIndex = 9;
            this.ProcessThreadsColumn.Text = "Threads";
            // 
            // ProcessTimeColumn
            // 
            this.ProcessTimeColumn.DisplayIndex = 10;
            this.ProcessTimeColumn.Text = "Run Time";
            this.ProcessTimeColumn.Width = 89;
            // 
            // IconColumn
            // 
            this.IconColumn.DisplayIndex = 0;
            this.IconColumn.Text = "";
            this.IconColumn.Width = 16;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.listview_services);
            this.splitContainer1.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.splitContainer1.Size = new System.Drawing.Size(878, 146);
            this.splitContainer1.SplitterDistance = 65;
            this.splitContainer1.TabIndex = 4;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.listview_tcp_connections);
            this.splitContainer2.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.listview_listening_ports);
            this.splitContainer2.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.splitContainer2.Size = new System.Drawing.Size(878, 77);
            this.splitContainer2.SplitterDistance = 37;
            this.splitContainer2.TabIndex = 1;
            // 
            // listview_tcp_connections
            // 
            this.listview_tcp_connections.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.TcpProcessColumn,
            this.TcpProcessIDColumn,
            this.TcpProtocolColumn,
            this.TcpConnectionTypeColumn,
            this.TcpSourceAddressColumn,
            this.TcpSourcePortColumn,
            this.TcpDestinationAddressColumn,
            this.TcpDestinationPortColumn,
            this.TcpStateColumn,
            this.TcpRuntimeColumn,
            this.TcpTimestampColumn});
            this.listview_tcp_connections.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listview_tcp_connections.FullRowSelect = true;
            this.listview_tcp_connections.HideSelection = false;
            this.listview_tcp_connections.Location = new System.Drawing.Point(0, 0);
            this.listview_tcp_connections.Name = "listview_tcp_connections";
            this.listview_tcp_connections.OwnerDraw = true;
            this.listview_tcp_connections.Size = new System.Drawing.Size(878, 37);
            this.listview_tcp_connections.TabIndex = 0;
            this.listview_tcp_connections.UseCompatibleStateImageBehavior = false;
            this.listview_tcp_connections.View = System.Windows.Forms.View.Details;
            this.listview_tcp_connections.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.listview_tcp_connections_DrawColumnHeader);
            this.listview_tcp_connections.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.listview_tcp_connections_DrawItem);
            this.listview_tcp_connections.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.listview_tcp_connections_DrawSubItem);
            this.listview_tcp_connections.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listview_tcp_connections_MouseClick);
            // 
            // TcpProcessColumn
            // 
            this.TcpProcessColumn.Text = "Process Name";
            this.TcpProcessColumn.Width = 134;
            // 
            // TcpProcessIDColumn
            // 
            this.TcpProcessIDColumn.Text = "PID";
            this.TcpProcessIDColumn.Width = 51;
            // 
            // TcpProtocolColumn
            // 
            this.TcpProtocolColumn.Text = "Protocol";
            this.TcpProtocolColumn.Width = 65;
            // 
            // TcpConnectionTypeColumn
            // 
            this.TcpConnectionTypeColumn.Text = "Connection";
            this.TcpConnectionTypeColumn.Width = 96;
            // 
            // TcpSourceAddressColumn
            // 
            this.TcpSourceAddressColumn.Text = "Source Address";
            this.TcpSourceAddressColumn.Width = 112;
            // 
            // TcpSourcePortColumn
            // 
            this.TcpSourcePortColumn.Text = "Source Port";
            this.TcpSourcePortColumn.Width = 68;
            // 
            // TcpDestinationAddressColumn
            // 
            this.TcpDestinationAddressColumn.Text = "Destination Address";
            this.TcpDestinationAddressColumn.Width = 118;
            // 
            // TcpDestinationPortColumn
            // 
            this.TcpDestinationPortColumn.Text = "Destination Port";
            this.TcpDestinationPortColumn.Width = 87;
            // 
            // TcpStateColumn
            // 
            this.TcpStateColumn.Text = "State";
            this.TcpStateColumn.Width = 82;
            // 
            // TcpRuntimeColumn
            // 
            this.TcpRuntimeColumn.Text = "Run Time";
            // 
            // TcpTimestampColumn
            // 
            this.TcpTimestampColumn.Text = "Timestamp";
            this.TcpTimestampColumn.Width = 77;
            // 
            // listview_listening_ports
            // 
            this.listview_listening_ports.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ProcessNameColumn1,
            this.ProcessIDColumn1,
            this.ProtocolColumn,
            this.AddressColumn,
            this.PortColumn,
            this.ListeningStateColumn,
            this.ListeningRunTimeColumn,
            this.ListeningTimestampColumn});
            this.listview_listening_ports.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listview_listening_ports.FullRowSelect = true;
            this.listview_listening_ports.HideSelection = false;
            this.listview_listening_ports.Location = new System.Drawing.Point(0, 0);
            this.listview_listening_ports.Name = "listview_listening_ports";
            this.listview_listening_ports.OwnerDraw = true;
            this.listview_listening_ports.Size = new System.Drawing.Size(878, 36);
            this.listview_listening_ports.TabIndex = 0;
            this.listview_listening_ports.UseCompatibleStateImageBehavior = false;
            this.listview_listening_ports.View = System.Windows.Forms.View.Details;
            this.listview_listening_ports.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.listview_listening_ports_DrawColumnHeader);
            this.listview_listening_ports.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.listview_listening_ports_DrawItem);
            this.listview_listening_ports.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.listview_listening_ports_DrawSubItem);
            this.listview_listening_ports.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listview_listening_ports_MouseClick);
            // 
            // ProcessNameColumn1
            // 
            this.ProcessNameColumn1.Text = "Process Name";
            this.ProcessNameColumn1.Width = 134;
            // 
            // ProcessIDColumn1
            // 
            this.ProcessIDColumn1.Text = "PID";
            this.ProcessIDColumn1.Width = 53;
            // 
            // ProtocolColumn
            // 
            this.ProtocolColumn.Text = "Protocol";
            this.ProtocolColumn.Width = 66;
            // 
            // AddressColumn
            // 
            this.AddressColumn.Text = "Address";
            this.AddressColumn.Width = 110;
            // 
            // PortColumn
            // 
            this.PortColumn.Text = "Port";
            // 
            // ListeningStateColumn
            // 
            this.ListeningStateColumn.Text = "State";
            this.ListeningStateColumn.Width = 80;
            // 
            // ListeningRunTimeColumn
            // 
            this.ListeningRunTimeColumn.Text = "Run Time";
            // 
            // ListeningTimestampColumn
            // 
            this.ListeningTimestampColumn.Text = "Timestamp";
            this.ListeningTimestampColumn.Width = 72;
            // 
            // connectionsContextMenuStrip1
            // 
            this.connectionsContextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearToolStripMenuItem1});
            this.connectionsContextMenuStrip1.Name = "connectionsContextMenuStrip1";
            this.connectionsContextMenuStrip1.Size = new System.Drawing.Size(102, 26);
            // 
            // clearToolStripMenuItem1
            // 
            this.clearToolStripMenuItem1.Name = "clearToolStripMenuItem1";
            this.clearToolStripMenuItem1.Size = new System.Drawing.Size(101, 22);
            this.clearToolStripMenuItem1.Text = "&Clear";
            this.clearToolStripMenuItem1.Click += new System.EventHandler(this.clearToolStripMenuItem1_Click);
            // 
            // listeningContextMenuStrip1
            // 
            this.listeningContextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearToolStripMenuItem2});
            this.listeningContextMenuStrip1.Name = "listeningContextMenuStrip1";
            this.listeningContextMenuStrip1.Size = new System.Drawing.Size(102, 26);
            // 
            // clearToolStripMenuItem2
            // 
            this.clearToolStripMenuItem2.Name = "clearToolStripMenuItem2";
            this.clearToolStripMenuItem2.Size = new System.Drawing.Size(101, 22);
            this.clearToolStripMenuItem2.Text = "&Clear";
            this.clearToolStripMenuItem2.Click += new System.EventHandler(this.clearToolStripMenuItem2_Click);
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(0, 17);
            // 
            // ServiceAssistantDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(878, 192);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.lv_assistant);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "ServiceAssistantDialog";
            this.Text = "OPC Expert Assistant";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ServiceAssistantDialog_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ServiceAssistantDialog_FormClosed);
            this.Load += new System.EventHandler(this.ServiceAssistantDialog_Load);
            this.Resize += new System.EventHandler(this.ServiceAssistantDialog_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.servicesContextMenuStrip1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.connectionsContextMenuStrip1.ResumeLayout(false);
            this.listeningContextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView lv_assistant;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ContextMenuStrip servicesContextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem endTaskToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem startToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stopToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem restartToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem uninstallServiceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem debugToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openFileLocationToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cleanUpTempFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem windowsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem controlPanelToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem dCOMConfigurationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem localUsersAndGroupsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem registryEditorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem servicesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showDesktopToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem taskManagerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem windowsDefenderFirewallToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem killAllServicesToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fitColumnsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem uninstallAllServicesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripProgressBar progress_bar;
        private System.Windows.Forms.ListView listview_services;
        private System.Windows.Forms.ColumnHeader ProcessNameColumn;
        private System.Windows.Forms.ColumnHeader ServiceNameColumn;
        private System.Windows.Forms.ColumnHeader ServiceStatusColumn;
        private System.Windows.Forms.ColumnHeader ServiceStartUpType;
        private System.Windows.Forms.ColumnHeader ProcessIDColumn;
        private System.Windows.Forms.ColumnHeader ProcessStatusColumn;
        private System.Windows.Forms.ColumnHeader ProcessUsernameColumn;
        private System.Windows.Forms.ColumnHeader ProcessCPUColumn;
        private System.Windows.Forms.ColumnHeader ProcessThreadsColumn;
        private System.Windows.Forms.ColumnHeader ProcessTimeColumn;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ListView listview_listening_ports;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem networkActivityToolStripMenuItem;
        private System.Windows.Forms.ColumnHeader ProcessNameColumn1;
        private System.Windows.Forms.ColumnHeader ProcessIDColumn1;
        private System.Windows.Forms.ColumnHeader ProtocolColumn;
        private System.Windows.Forms.ColumnHeader PortColumn;
        private System.Windows.Forms.ColumnHeader AddressColumn;
        private System.Windows.Forms.ToolStripMenuItem dockToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem testToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem currentLocationToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem topRightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bottomLeftToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bottomRightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem consoleToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem removeAllServicesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem uninstallAllServices48ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cleanUpSystemTrayToolStripMenuItem;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.ListView listview_tcp_connections;
        private System.Windows.Forms.ColumnHeader TcpProcessColumn;
        private System.Windows.Forms.ColumnHeader TcpProcessIDColumn;
        private System.Windows.Forms.ColumnHeader TcpSourceAddressColumn;
        private System.Windows.Forms.ColumnHeader TcpSourcePortColumn;
        private System.Windows.Forms.ColumnHeader TcpDestinationAddressColumn;
        private System.Windows.Forms.ColumnHeader TcpDestinationPortColumn;
        private System.Windows.Forms.ColumnHeader TcpProtocolColumn;
        private System.Windows.Forms.ColumnHeader TcpStateColumn;
        private System.Windows.Forms.ColumnHeader ListeningStateColumn;
        private System.Windows.Forms.ContextMenuStrip connectionsContextMenuStrip1;
        private System.Windows.Forms.ContextMenuStrip listeningContextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem2;
        private System.Windows.Forms.ColumnHeader TcpTimestampColumn;
        private System.Windows.Forms.ColumnHeader ListeningTimestampColumn;
        private System.Windows.Forms.ToolStripMenuItem loadToolStripMenuItem;
        private System.Windows.Forms.ColumnHeader IconColumn;
        private System.Windows.Forms.ColumnHeader TcpConnectionTypeColumn;
        private System.Windows.Forms.ToolStripMenuItem commandPromptToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel tssl_firewall;
        private System.Windows.Forms.ToolStripMenuItem tsmi_webclient;
        private System.Windows.Forms.ColumnHeader TcpRuntimeColumn;
        private System.Windows.Forms.ColumnHeader ListeningRunTimeColumn;
        private System.Windows.Forms.ToolStripMenuItem moreToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem modulesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem credentialsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem consoleToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
    }
}
