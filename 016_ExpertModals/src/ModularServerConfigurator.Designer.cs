using System;
using System.Linq;

namespace ExpertModals
{
    public partial class ModularServerConfigurator
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModularServerConfigurator));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.UaTab = new System.Windows.Forms.TabPage();
            this.tb_Configuration = new System.Windows.Forms.TabControl();
            this.tp_ClientConfiguration = new System.Windows.Forms.TabPage();
            this.datagrid_Client = new System.Windows.Forms.DataGridView();
            this.tp_ServerConfiguration = new System.Windows.Forms.TabPage();
            this.datagrid_Server = new System.Windows.Forms.DataGridView();
            this.tp_Trace = new System.Windows.Forms.TabPage();
            this.datagrid_Trace = new System.Windows.Forms.DataGridView();
            this.DaTab = new System.Windows.Forms.TabPage();
            this.cb_GetPropertiesFromUAServerOnCall = new System.Windows.Forms.CheckBox();
            this.cb_Pollitemswhenadding = new System.Windows.Forms.CheckBox();
            this.cb_TreatDeviceReadAsCacheRead = new System.Windows.Forms.CheckBox();
            this.label12 = new System.Windows.Forms.Label();
            this.nud_keepalive = new System.Windows.Forms.NumericUpDown();
            this.cb_RemoveCOMConnectionsCallbackFailure = new System.Windows.Forms.CheckBox();
            this.nud_callbackfailsallowed = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.nud_Connectiontimeout = new System.Windows.Forms.NumericUpDown();
            this.label10 = new System.Windows.Forms.Label();
            this.cb_Throwonenumbrowse = new System.Windows.Forms.CheckBox();
            this.tb_ComConnectionString = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cb_ComMonitorDataSourceServer = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cb_Com_LoggingLevel = new System.Windows.Forms.ComboBox();
            this.tab_service = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btn_showPassword = new System.Windows.Forms.Button();
            this.lb_password = new System.Windows.Forms.Label();
            this.btn_browse = new System.Windows.Forms.Button();
            this.tb_password = new System.Windows.Forms.TextBox();
            this.tb_username = new System.Windows.Forms.TextBox();
            this.rb_account = new System.Windows.Forms.RadioButton();
            this.rb_system = new System.Windows.Forms.RadioButton();
            this.btn_Apply = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.tt_tippy = new System.Windows.Forms.ToolTip(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.tabControl.SuspendLayout();
            this.UaTab.SuspendLayout();
            this.tb_Configuration.SuspendLayout();
            this.tp_ClientConfiguration.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.datagrid_Client)).BeginInit();
            this.tp_ServerConfiguration.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.datagrid_Server)).BeginInit();
            this.tp_Trace.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.datagrid_Trace)).BeginInit();
            this.DaTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_keepalive)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_callbackfailsallowed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Connectiontimeout)).BeginInit();
            this.tab_service.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.UaTab);
            this.tabControl.Controls.Add(this.DaTab);
            this.tabControl.Controls.Add(this.tab_service);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(446, 300);
            this.tabControl.TabIndex = 0;
            // 
            // UaTab
            // 
            this.UaTab.Controls.Add(this.tb_Configuration);
            this.UaTab.Location = new System.Drawing.Point(4, 22);
            this.UaTab.Name = "UaTab";
            this.UaTab.Padding = new System.Windows.Forms.Padding(3);
            this.UaTab.Size = new System.Drawing.Size(438, 274);
            this.UaTab.TabIndex = 0;
            this.UaTab.Text = "UA";
            this.UaTab.UseVisualStyleBackColor = true;
            // 
            // tb_Configuration
            // 
            this.tb_Configuration.Controls.Add(this.tp_ClientConfiguration);
            this.tb_Configuration.Controls.Add(this.tp_ServerConfiguration);
            this.tb_Configuration.Controls.Add(this.tp_Trace);
            this.tb_Configuration.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tb_Configuration.Location = new System.Drawing.Point(3, 3);
            this.tb_Configuration.Name = "tb_Configuration";
            this.tb_Configuration.SelectedIndex = 0;
            this.tb_Configuration.Size = new System.Drawing.Size(432, 268);
            this.tb_Configuration.TabIndex = 1;
            // 
            // tp_ClientConfiguration
            // 
            this.tp_ClientConfiguration.Controls.Add(this.datagrid_Client);
            this.tp_ClientConfiguration.Location = new System.Drawing.Point(4, 22);
            this.tp_ClientConfiguration.Name = "tp_ClientConfiguration";
            this.tp_ClientConfiguration.Padding = new System.Windows.Forms.Padding(3);
            this.tp_ClientConfiguration.Size = new System.Drawing.Size(424, 242);
            this.tp_ClientConfiguration.TabIndex = 0;
            this.tp_ClientConfiguration.Text = "Client";
            this.tp_ClientConfiguration.UseVisualStyleBackColor = true;

            // 
            // datagrid_Client
            // 
            this.datagrid_Client.AllowUserToAddRows = false;
            this.datagrid_Client.AllowUserToDeleteRows = false;
            this.datagrid_Client.AllowUserToResizeColumns = false;
            this.datagrid_Client.AllowUserToResizeRows = false;
            this.datagrid_Client.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.datagrid_Client.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.datagrid_Client.Location = new System.Drawing.Point(0, 0);
            this.datagrid_Client.Name = "datagrid_Client";
            this.datagrid_Client.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.datagrid_Client.Size = new System.Drawing.Size(423, 228);
            this.datagrid_Client.TabIndex = 0;
            // 
            // tp_ServerConfiguration
            // 
            this.tp_ServerConfiguration.Controls.Add(this.datagrid_Server);
            this.tp_ServerConfiguration.Location = new System.Drawing.Point(4, 22);
            this.tp_ServerConfiguration.Name = "tp_ServerConfiguration";
            this.tp_ServerConfiguration.Padding = new System.Windows.Forms.Padding(3);
            this.tp_ServerConfiguration.Size = new System.Drawing.Size(424, 242);
            this.tp_ServerConfiguration.TabIndex = 1;
            this.tp_ServerConfiguration.Text = "Server";
            this.tp_ServerConfiguration.UseVisualStyleBackColor = true;
            // 
            // datagrid_Server
            // 
            this.datagrid_Server.AllowUserToAddRows = false;
            this.datagrid_Server.AllowUserToDeleteRows = false;
            this.datagrid_Server.AllowUserToResizeColumns = false;
            this.datagrid_Server.AllowUserToResizeRows = false;
            this.datagrid_Server.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.datagrid_Server.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.datagrid_Server.Location = new System.Drawing.Point(0, 0);
            this.datagrid_Server.Name = "datagrid_Server";
            this.datagrid_Server.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.datagrid_Server.Size = new System.Drawing.Size(423, 231);
            this.datagrid_Server.TabIndex = 1;

            // 
            // tp_Trace
            // 
            this.tp_Trace.Controls.Add(this.datagrid_Trace);
            this.tp_Trace.Location = new System.Drawing.Point(4, 22);
            this.tp_Trace.Name = "tp_Trace";
            this.tp_Trace.Size = new System.Drawing.Size(424, 242);
            this.tp_Trace.TabIndex = 2;
            this.tp_Trace.Text = "Trace";
            this.tp_Trace.UseVisualStyleBackColor = true;
            // 
            // datagrid_Trace
            // 
            this.datagrid_Trace.AllowUserToAddRows = false;
            this.datagrid_Trace.AllowUserToDeleteRows = false;
            this.datagrid_Trace.AllowUserToResizeColumns = false;
            this.datagrid_Trace.AllowUserToResizeRows = false;
            this.datagrid_Trace.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.datagrid_Trace.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.datagrid_Trace.Location = new System.Drawing.Point(0, 3);
            this.datagrid_Trace.Name = "datagrid_Trace";
            this.datagrid_Trace.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.datagrid_Trace.Size = new System.Drawing.Size(423, 228);
            this.datagrid_Trace.TabIndex = 2;
            // 
            // DaTab
            // 
            this.DaTab.Controls.Add(this.cb_GetPropertiesFromUAServerOnCall);
            this.DaTab.Controls.Add(this.cb_Pollitemswhenadding);
            this.DaTab.Controls.Add(this.cb_TreatDeviceReadAsCacheRead);
            this.DaTab.Controls.Add(this.label12);
            this.DaTab.Controls.Add(this.nud_keepalive);
            this.DaTab.Controls.Add(this.cb_RemoveCOMConnectionsCallbackFailure);
            this.DaTab.Controls.Add(this.nud_callbackfailsallowed);
            this.DaTab.Controls.Add(this.label11);
            this.DaTab.Controls.Add(this.nud_Connectiontimeout);
            this.DaTab.Controls.Add(this.label10);
            this.DaTab.Controls.Add(this.cb_Throwonenumbrowse);
            this.DaTab.Controls.Add(this.tb_ComConnectionString);
            this.DaTab.Controls.Add(this.label4);
            this.DaTab.Controls.Add(this.cb_ComMonitorDataSourceServer);
            this.DaTab.Controls.Add(this.label8);
            this.DaTab.Controls.Add(this.cb_Com_LoggingLevel);
            this.DaTab.Location = new System.Drawing.Point(4, 22);
            this.DaTab.Name = "DaTab";
            this.DaTab.Padding = new System.Windows.Forms.Padding(3);
            this.DaTab.Size = new System.Drawing.Size(438, 274);
            this.DaTab.TabIndex = 1;
            this.DaTab.Text = "DA";
            this.DaTab.UseVisualStyleBackColor = true;
            // 
            // cb_GetPropertiesFromUAServerOnCall
            // 
            this.cb_GetPropertiesFromUAServerOnCall.AutoSize = true;
            this.cb_GetPropertiesFromUAServerOnCall.Location = new System.Drawing.Point(3, 81);
            this.cb_GetPropertiesFromUAServerOnCall.Name = "cb_GetPropertiesFromUAServerOnCall";
            this.cb_GetPropertiesFromUAServerOnCall.Size = new System.Drawing.Size(344, 17);
            this.cb_GetPropertiesFromUAServerOnCall.TabIndex = 4;
            this.cb_GetPropertiesFromUAServerOnCall.Text = "Return properties from UA server when da client requests properties";
            this.cb_GetPropertiesFromUAServerOnCall.UseVisualStyleBackColor = true;
            // 
            // cb_Pollitemswhenadding
            // 
            this.cb_Pollitemswhenadding.AutoSize = true;
            this.cb_Pollitemswhenadding.Checked = true;
            this.cb_Pollitemswhenadding.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_Pollitemswhenadding.Location = new System.Drawing.Point(3, 251);
            this.cb_Pollitemswhenadding.Name = "cb_Pollitemswhenadding";
            this.cb_Pollitemswhenadding.Size = new System.Drawing.Size(134, 17);
            this.cb_Pollitemswhenadding.TabIndex = 11;
            this.cb_Pollitemswhenadding.Text = "Poll items when adding";
            this.cb_Pollitemswhenadding.UseVisualStyleBackColor = true;
            // 
            // cb_TreatDeviceReadAsCacheRead
            // 
            this.cb_TreatDeviceReadAsCacheRead.AutoSize = true;
            this.cb_TreatDeviceReadAsCacheRead.Location = new System.Drawing.Point(3, 233);
            this.cb_TreatDeviceReadAsCacheRead.Name = "cb_TreatDeviceReadAsCacheRead";
            this.cb_TreatDeviceReadAsCacheRead.Size = new System.Drawing.Size(181, 17);
            this.cb_TreatDeviceReadAsCacheRead.TabIndex = 10;
            this.cb_TreatDeviceReadAsCacheRead.Text = "Treat device read as cache read";
            this.cb_TreatDeviceReadAsCacheRead.UseVisualStyleBackColor = true;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(33, 39);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(95, 13);
            this.label12.TabIndex = 44;
            this.label12.Text = "Keep Alive timeout";

            // 
            // nud_keepalive
            // 
            this.nud_keepalive.Increment = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nud_keepalive.Location = new System.Drawing.Point(134, 37);
            this.nud_keepalive.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
            this.nud_keepalive.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nud_keepalive.Name = "nud_keepalive";
            this.nud_keepalive.Size = new System.Drawing.Size(89, 20);
            this.nud_keepalive.TabIndex = 2;
            this.nud_keepalive.Value = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            // 
            // cb_RemoveCOMConnectionsCallbackFailure
            // 
            this.cb_RemoveCOMConnectionsCallbackFailure.AutoSize = true;
            this.cb_RemoveCOMConnectionsCallbackFailure.Checked = true;
            this.cb_RemoveCOMConnectionsCallbackFailure.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_RemoveCOMConnectionsCallbackFailure.Location = new System.Drawing.Point(3, 99);
            this.cb_RemoveCOMConnectionsCallbackFailure.Name = "cb_RemoveCOMConnectionsCallbackFailure";
            this.cb_RemoveCOMConnectionsCallbackFailure.Size = new System.Drawing.Size(321, 17);
            this.cb_RemoveCOMConnectionsCallbackFailure.TabIndex = 5;
            this.cb_RemoveCOMConnectionsCallbackFailure.Text = "Remove COM connections when a callback failure is detected";
            this.cb_RemoveCOMConnectionsCallbackFailure.UseVisualStyleBackColor = true;
            // 
            // nud_callbackfailsallowed
            // 
            this.nud_callbackfailsallowed.Location = new System.Drawing.Point(165, 122);
            this.nud_callbackfailsallowed.Maximum = new decimal(new int[] {
            3600,
            0,
            0,
            0});
            this.nud_callbackfailsallowed.Name = "nud_callbackfailsallowed";
            this.nud_callbackfailsallowed.Size = new System.Drawing.Size(94, 20);
            this.nud_callbackfailsallowed.TabIndex = 6;
            this.nud_callbackfailsallowed.ThousandsSeparator = true;
            this.nud_callbackfailsallowed.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(33, 124);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(126, 13);
            this.label11.TabIndex = 40;
            this.label11.Text = "Callback failures allowed:";
            // 
            // nud_Connectiontimeout
            // 
            this.nud_Connectiontimeout.Location = new System.Drawing.Point(181, 154);
            this.nud_Connectiontimeout.Maximum = new decimal(new int[] {
            35791,
            0,
            0,
            0});
            this.nud_Connectiontimeout.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.nud_Connectiontimeout.Name = "nud_Connectiontimeout";
            this.nud_Connectiontimeout.Size = new System.Drawing.Size(78, 20);
            this.nud_Connectiontimeout.TabIndex = 7;
            this.nud_Connectiontimeout.ThousandsSeparator = true;
            this.tt_tippy.SetToolTip(this.nud_Connectiontimeout, "OPC DA server will disconnect if it does not receive at least 1 update from remot" +
        "e OPC server.  \r\nTo avoid this altogether, subscribe to a heartbeat");
            this.nud_Connectiontimeout.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(3, 157);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(172, 13);
            this.label10.TabIndex = 38;
            this.label10.Text = "COM connection timeout (minutes):";
            this.tt_tippy.SetToolTip(this.label10, "OPC DA server will disconnect if it does not receive at least 1 update from remot" +
        "e OPC server.  \r\nTo avoid this altogether, subscribe to a heartbeat\r\n");
            // 
            // cb_Throwonenumbrowse
            // 
            this.cb_Throwonenumbrowse.AutoSize = true;
            this.cb_Throwonenumbrowse.Location = new System.Drawing.Point(3, 63);
            this.cb_Throwonenumbrowse.Name = "cb_Throwonenumbrowse";
            this.cb_Throwonenumbrowse.Size = new System.Drawing.Size(227, 17);
            this.cb_Throwonenumbrowse.TabIndex = 3;
            this.cb_Throwonenumbrowse.Text = "Throw exception when browse is complete";
            this.cb_Throwonenumbrowse.UseVisualStyleBackColor = true;
            // 
            // tb_ComConnectionString
            // 
            this.tb_ComConnectionString.Location = new System.Drawing.Point(136, 208);
            this.tb_ComConnectionString.Name = "tb_ComConnectionString";
            this.tb_ComConnectionString.Size = new System.Drawing.Size(294, 20);
            this.tb_ComConnectionString.TabIndex = 9;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(36, 211);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(94, 13);
            this.label4.TabIndex = 35;
            this.label4.Text = "Connection String:";
            // 
            // cb_ComMonitorDataSourceServer
            // 
            this.cb_ComMonitorDataSourceServer.AutoSize = true;
            this.cb_ComMonitorDataSourceServer.Checked = true;
            this.cb_ComMonitorDataSourceServer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_ComMonitorDataSourceServer.Location = new System.Drawing.Point(3, 14);
            this.cb_ComMonitorDataSourceServer.Name = "cb_ComMonitorDataSourceServer";
            this.cb_ComMonitorDataSourceServer.Size = new System.Drawing.Size(347, 17);
            this.cb_ComMonitorDataSourceServer.TabIndex = 1;
            this.cb_ComMonitorDataSourceServer.Text = "Monitor connection between the COM server and datasource server";
            this.cb_ComMonitorDataSourceServer.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(57, 184);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(73, 13);
            this.label8.TabIndex = 31;
            this.label8.Text = "Logging level:";
            // 
            // cb_Com_LoggingLevel
            // 
            this.cb_Com_LoggingLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_Com_LoggingLevel.FormattingEnabled = true;
            this.cb_Com_LoggingLevel.Location = new System.Drawing.Point(136, 181);
            this.cb_Com_LoggingLevel.Name = "cb_Com_LoggingLevel";
            this.cb_Com_LoggingLevel.Size = new System.Drawing.Size(100, 21);
            this.cb_Com_LoggingLevel.TabIndex = 8;
            // 
            // tab_service
            // 
            this.tab_service.Controls.Add(this.groupBox1);
            this.tab_service.Location = new System.Drawing.Point(4, 22);
            this.tab_service.Name = "tab_service";
            this.tab_service.Padding = new System.Windows.Forms.Padding(3);
            this.tab_service.Size = new System.Drawing.Size(438, 274);
            this.tab_service.TabIndex = 2;
            this.tab_service.Text = "Service";
            this.tab_service.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btn_showPassword);
            this.groupBox1.Controls.Add(this.lb_password);
            this.groupBox1.Controls.Add(this.btn_browse);
            this.groupBox1.Controls.Add(this.tb_password);
            this.groupBox1.Controls.Add(this.tb_username);
            this.groupBox1.Controls.Add(this.rb_account);
            this.groupBox1.Controls.Add(this.rb_system);
            this.groupBox1.Location = new System.Drawing.Point(8, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(422, 106);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Log on as:";
            // 
            // btn_showPassword
            // 
            this.btn_showPassword.Enabled = false;
            this.btn_showPassword.Location = new System.Drawing.Point(296, 64);
            this.btn_showPassword.Name = "btn_showPassword";
            this.btn_showPassword.Size = new System.Drawing.Size(36, 26);
            this.btn_showPassword.TabIndex = 6;
            this.btn_showPassword.UseVisualStyleBackColor = true;
            this.btn_showPassword.Click += new System.EventHandler(this.btn_showPassword_Click);
            // 
            // lb_password
            // 
            this.lb_password.AutoSize = true;
            this.lb_password.Enabled = false;
            this.lb_password.Location = new System.Drawing.Point(23, 70);
            this.lb_password.Name = "lb_password";
            this.lb_password.Size = new System.Drawing.Size(56, 13);
            this.lb_password.TabIndex = 6;
            this.lb_password.Text = "&Password:";
            // 
            // btn_browse
            // 
            this.btn_browse.Enabled = false;
            this.btn_browse.Location = new System.Drawing.Point(294, 40);
            this.btn_browse.Name = "btn_browse";
            this.btn_browse.Size = new System.Drawing.Size(75, 23);
            this.btn_browse.TabIndex = 5;
            this.btn_browse.Text = "&Browse...";
            this.btn_browse.UseVisualStyleBackColor = true;
            this.btn_browse.Click += new System.EventHandler(this.btn_browse_Click);
            // 
            // tb_password
            // 
            this.tb_password.Enabled = false;
            this.tb_password.Location = new System.Drawing.Point(103, 67);
            this.tb_password.Name = "tb_password";
            this.tb_password.PasswordChar = '•';
            this.tb_password.Size = new System.Drawing.Size(185, 20);
            this.tb_password.TabIndex = 4;
            this.tb_password.TextChanged += new System.EventHandler(this.tb_password_TextChanged);
            // 
            // tb_username
            // 
            this.tb_username.Enabled = false;
            this.tb_username.Location = new System.Drawing.Point(103, 41);
            this.tb_username.Name = "tb_username";
            this.tb_username.Size = new System.Drawing.Size(185, 20);
            this.tb_username.TabIndex = 3;
            // 
            // rb_account
            // 
            this.rb_account.AutoSize = true;
            this.rb_account.Location = new System.Drawing.Point(7, 43);
            this.rb_account.Name = "rb_account";
            this.rb_account.Size = new System.Drawing.Size(90, 17);
            this.rb_account.TabIndex = 2;
            this.rb_account.Text = "&This account:";
            this.rb_account.UseVisualStyleBackColor = true;
            this.rb_account.CheckedChanged += new System.EventHandler(this.rb_account_CheckedChanged);
            // 
            // rb_system
            // 
            this.rb_system.AutoSize = true;
            this.rb_system.Checked = true;
            this.rb_system.Location = new System.Drawing.Point(7, 20);
            this.rb_system.Name = "rb_system";
            this.rb_system.Size = new System.Drawing.Size(130, 17);
            this.rb_system.TabIndex = 1;
            this.rb_system.TabStop = true;
            this.rb_system.Text = "&Local System account";
            this.rb_system.UseVisualStyleBackColor = true;
            // 
            // btn_Apply
            // 
            this.btn_Apply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Apply.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_Apply.Location = new System.Drawing.Point(283, 306);
            this.btn_Apply.Name = "btn_Apply";
            this.btn_Apply.Size = new System.Drawing.Size(75, 23);
            this.btn_Apply.TabIndex = 50;
            this.btn_Apply.Text = "&OK";
            this.btn_Apply.UseVisualStyleBackColor = true;
            this.btn_Apply.Click += new System.EventHandler(this.btn_Apply_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(364, 306);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 51;
            this.btn_Cancel.Text = "&Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // ModularServerConfigurator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(446, 341);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_Apply);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ModularServerConfigurator";
            this.Text = "Server configuration";
            this.Load += new System.EventHandler(this.ModularServerConfigurator_Load);
            this.tabControl.ResumeLayout(false);
            this.UaTab.ResumeLayout(false);
            this.tb_Configuration.ResumeLayout(false);
            this.tp_ClientConfiguration.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.datagrid_Client)).EndInit();
            this.tp_ServerConfiguration.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.datagrid_Server)).EndInit();
            this.tp_Trace.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.datagrid_Trace)).EndInit();
            this.DaTab.ResumeLayout(false);
            this.DaTab.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_keepalive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_callbackfailsallowed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Connectiontimeout)).EndInit();
            this.tab_service.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage UaTab;
        private System.Windows.Forms.TabPage DaTab;
        private System.Windows.Forms.CheckBox cb_Pollitemswhenadding;
        private System.Windows.Forms.CheckBox cb_TreatDeviceReadAsCacheRead;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.NumericUpDown nud_keepalive;
        private System.Windows.Forms.CheckBox cb_RemoveCOMConnectionsCallbackFailure;
        private System.Windows.Forms.NumericUpDown nud_callbackfailsallowed;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown nud_Connectiontimeout;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox cb_Throwonenumbrowse;
        private System.Windows.Forms.TextBox tb_ComConnectionString;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox cb_ComMonitorDataSourceServer;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cb_Com_LoggingLevel;
        private System.Windows.Forms.TabControl tb_Configuration;
        private System.Windows.Forms.TabPage tp_ClientConfiguration;
        private System.Windows.Forms.DataGridView datagrid_Client;
        private System.Windows.Forms.TabPage tp_ServerConfiguration;
        private System.Windows.Forms.DataGridView datagrid_Server;
        private System.Windows.Forms.TabPage tp_Trace;
        private System.Windows.Forms.DataGridView datagrid_Trace;
        private System.Windows.Forms.Button btn_Apply;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.ToolTip tt_tippy;
        private System.Windows.Forms.CheckBox cb_GetPropertiesFromUAServerOnCall;
        private System.Windows.Forms.TabPage tab_service;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rb_account;
        private System.Windows.Forms.RadioButton rb_system;
        private System.Windows.Forms.Button btn_browse;
        private System.Windows.Forms.TextBox tb_password;
        private System.Windows.Forms.TextBox tb_username;
        private System.Windows.Forms.Label lb_password;
        private System.Windows.Forms.Button btn_showPassword;
        private System.Windows.Forms.ImageList imageList1;
    }
}
