namespace UaServerConfiguration
{
    partial class ServerConfiguration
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerConfiguration));
            this.tb_Control = new System.Windows.Forms.TabControl();
            this.tab_Tunnel = new System.Windows.Forms.TabPage();
            this.gb_BindingChoice = new System.Windows.Forms.GroupBox();
            this.rb_DesignatedBindingSecurity = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.nud_ReconnectTime = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.rb_DesignatedBinding = new System.Windows.Forms.RadioButton();
            this.rb_Anybinding = new System.Windows.Forms.RadioButton();
            this.gb_location = new System.Windows.Forms.GroupBox();
            this.web_ServerInfo = new CommonInterfaces.TextToHtmlWebControl();
            this.btn_RemoveCachedComputer = new System.Windows.Forms.Button();
            this.btn_Test = new System.Windows.Forms.Button();
            this.btn_AddCacheComputer = new System.Windows.Forms.Button();
            this.lv_CachedComputers = new System.Windows.Forms.ListView();
            this.col_Icon = new System.Windows.Forms.ColumnHeader();
            this.col_Computer = new System.Windows.Forms.ColumnHeader();
            this.col_Port = new System.Windows.Forms.ColumnHeader();
            this.tab_XiGeneral = new System.Windows.Forms.TabPage();
            this.btn_Uasettings = new System.Windows.Forms.Button();
            this.cb_RunUAServerStartSequence = new System.Windows.Forms.CheckBox();
            this.cb_AddItemReconnect = new System.Windows.Forms.CheckBox();
            this.cb_ConnectOnStart = new System.Windows.Forms.CheckBox();
            this.gb_ConnectOnStart = new System.Windows.Forms.GroupBox();
            this.nud_ConnectOnStartDelayTime = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lbl_XiSeparator = new System.Windows.Forms.Label();
            this.cb_savecalculations = new System.Windows.Forms.CheckBox();
            this.cb_GetPropertiesOnUknownBrowse = new System.Windows.Forms.CheckBox();
            this.tb_DatapoolSeparator = new System.Windows.Forms.TextBox();
            this.cb_NoUpdateIfNoValChange = new System.Windows.Forms.CheckBox();
            this.cb_usestaticcache = new System.Windows.Forms.CheckBox();
            this.gb_XiBrowsetype = new System.Windows.Forms.GroupBox();
            this.cb_BrowseXi = new System.Windows.Forms.CheckBox();
            this.cb_XiBrowseSQL = new System.Windows.Forms.CheckBox();
            this.cb_XiBrowseUA = new System.Windows.Forms.CheckBox();
            this.cb_XiBrowseAandE = new System.Windows.Forms.CheckBox();
            this.cb_XiBrowseHDA = new System.Windows.Forms.CheckBox();
            this.cb_XiBrowseDA = new System.Windows.Forms.CheckBox();
            this.tab_Identity = new System.Windows.Forms.TabPage();
            this.gb_RunAsService = new System.Windows.Forms.GroupBox();
            this.cb_runAsService = new System.Windows.Forms.CheckBox();
            this.gb_CallbackCredentials = new System.Windows.Forms.GroupBox();
            this.rb_CallbackCurrentIdentity = new System.Windows.Forms.RadioButton();
            this.rb_CallbackAnonymous = new System.Windows.Forms.RadioButton();
            this.gb_ConnectAs = new System.Windows.Forms.GroupBox();
            this.rb_Currentidentity = new System.Windows.Forms.RadioButton();
            this.rb_SpecificUser = new System.Windows.Forms.RadioButton();
            this.rb_Anonymous = new System.Windows.Forms.RadioButton();
            this.gb_ThisUser = new System.Windows.Forms.GroupBox();
            this.tb_Password = new System.Windows.Forms.TextBox();
            this.tb_User = new System.Windows.Forms.TextBox();
            this.lbl_Username = new System.Windows.Forms.Label();
            this.lbl_Password = new System.Windows.Forms.Label();
            this.tab_Security = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dgv_DataGrid = new System.Windows.Forms.DataGridView();
            this.Enable = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Scheme = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Port = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Security = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Authentication = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.tab_UAServer = new System.Windows.Forms.TabPage();
            this.cb_UAWrappedServerGuid = new System.Windows.Forms.ComboBox();
            this.cb_UAWrappedServerProgid = new System.Windows.Forms.ComboBox();
            this.btn_CompBrowse = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.lnl_UAWrappedServerComputer = new System.Windows.Forms.Label();
            this.tb_UAWrappedServerComputer = new System.Windows.Forms.TextBox();
            this.lbl_UAWrappedServer = new System.Windows.Forms.Label();
            this.tab_COMOptions = new System.Windows.Forms.TabPage();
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
            this.label3 = new System.Windows.Forms.Label();
            this.cb_ComConnectType = new System.Windows.Forms.ComboBox();
            this.cb_ComMonitorDataSourceServer = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cb_Com_LoggingLevel = new System.Windows.Forms.ComboBox();
            this.btn_OK = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.cb_VerifySettings = new System.Windows.Forms.CheckBox();
            this.tt_ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tb_Control.SuspendLayout();
            this.tab_Tunnel.SuspendLayout();
            this.gb_BindingChoice.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ReconnectTime)).BeginInit();
            this.gb_location.SuspendLayout();
            this.tab_XiGeneral.SuspendLayout();
            this.gb_ConnectOnStart.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ConnectOnStartDelayTime)).BeginInit();
            this.gb_XiBrowsetype.SuspendLayout();
            this.tab_Identity.SuspendLayout();
            this.gb_RunAsService.SuspendLayout();
            this.gb_CallbackCredentials.SuspendLayout();
            this.gb_ConnectAs.SuspendLayout();
            this.gb_ThisUser.SuspendLayout();
            this.tab_Security.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_DataGrid)).BeginInit();
            this.tab_UAServer.SuspendLayout();
            this.tab_COMOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_keepalive)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_callbackfailsallowed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Connectiontimeout)).BeginInit();
            this.SuspendLayout();
            // 
            // tb_Control
            // 
            this.tb_Control.Controls.Add(this.tab_Tunnel);
            this.tb_Control.Controls.Add(this.tab_XiGeneral);
            this.tb_Control.Controls.Add(this.tab_Identity);
            this.tb_Control.Controls.Add(this.tab_Security);
            this.tb_Control.Controls.Add(this.tab_UAServer);
            this.tb_Control.Controls.Add(this.tab_COMOptions);
            this.tb_Control.Location = new System.Drawing.Point(3, 3);
            this.tb_Control.Name = "tb_Control";
            this.tb_Control.SelectedIndex = 0;
            this.tb_Control.Size = new System.Drawing.Size(440, 334);
            this.tb_Control.TabIndex = 0;
            // 
            // tab_Tunnel
            // 
            this.tab_Tunnel.Controls.Add(this.gb_BindingChoice);
            this.tab_Tunnel.Controls.Add(this.gb_location);
            this.tab_Tunnel.Location = new System.Drawing.Point(4, 22);
            this.tab_Tunnel.Name = "tab_Tunnel";
            this.tab_Tunnel.Padding = new System.Windows.Forms.Padding(3);
            this.tab_Tunnel.Size = new System.Drawing.Size(432, 308);
            this.tab_Tunnel.TabIndex = 0;
            this.tab_Tunnel.Text = "Tunnel";
            this.tab_Tunnel.UseVisualStyleBackColor = true;
            // 
            // gb_BindingChoice
            // 
            this.gb_BindingChoice.Controls.Add(this.rb_DesignatedBindingSecurity);
            this.gb_BindingChoice.Controls.Add(this.groupBox2);
            this.gb_BindingChoice.Controls.Add(this.rb_DesignatedBinding);
            this.gb_BindingChoice.Controls.Add(this.rb_Anybinding);
            this.gb_BindingChoice.Location = new System.Drawing.Point(6, 228);
            this.gb_BindingChoice.Name = "gb_BindingChoice";
            this.gb_BindingChoice.Size = new System.Drawing.Size(398, 77);
            this.gb_BindingChoice.TabIndex = 1;
            this.gb_BindingChoice.TabStop = false;
            this.gb_BindingChoice.Text = "Binding Choice";
            // 
            // rb_DesignatedBindingSecurity
            // 
            this.rb_DesignatedBindingSecurity.AutoSize = true;
            this.rb_DesignatedBindingSecurity.Location = new System.Drawing.Point(3, 54);
            this.rb_DesignatedBindingSecurity.Name = "rb_DesignatedBindingSecurity";
            this.rb_DesignatedBindingSecurity.Size = new System.Drawing.Size(277, 17);
            this.rb_DesignatedBindingSecurity.TabIndex = 2;
            this.rb_DesignatedBindingSecurity.Text = "On&ly use designated communication port with security";
            this.rb_DesignatedBindingSecurity.UseVisualStyleBackColor = true;
            this.rb_DesignatedBindingSecurity.CheckedChanged += new System.EventHandler(this.radiobutton_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.Color.Transparent;
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.nud_ReconnectTime);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Location = new System.Drawing.Point(297, 19);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(398, 49);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "When tunnelled connections fail:";
            this.groupBox2.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Wait:";
            // 
            // nud_ReconnectTime
            // 
            this.nud_ReconnectTime.Location = new System.Drawing.Point(44, 18);
            this.nud_ReconnectTime.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
            this.nud_ReconnectTime.Name = "nud_ReconnectTime";
            this.nud_ReconnectTime.Size = new System.Drawing.Size(50, 20);
            this.nud_ReconnectTime.TabIndex = 1;
            this.nud_ReconnectTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_ReconnectTime.Value = new decimal(new int[] { 2, 0, 0, 0 });
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(100, 21);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(191, 13);
            this.label9.TabIndex = 2;
            this.label9.Text = "seconds before trying to connect again";
            // 
            // rb_DesignatedBinding
            // 
            this.rb_DesignatedBinding.AutoSize = true;
            this.rb_DesignatedBinding.Location = new System.Drawing.Point(3, 35);
            this.rb_DesignatedBinding.Name = "rb_DesignatedBinding";
            this.rb_DesignatedBinding.Size = new System.Drawing.Size(219, 17);
            this.rb_DesignatedBinding.TabIndex = 1;
            this.rb_DesignatedBinding.Text = "O&nly use designated communication port ";
            this.rb_DesignatedBinding.UseVisualStyleBackColor = true;
            this.rb_DesignatedBinding.CheckedChanged += new System.EventHandler(this.radiobutton_CheckedChanged);
            // 
            // rb_Anybinding
            // 
            this.rb_Anybinding.AutoSize = true;
            this.rb_Anybinding.Checked = true;
            this.rb_Anybinding.Location = new System.Drawing.Point(3, 16);
            this.rb_Anybinding.Name = "rb_Anybinding";
            this.rb_Anybinding.Size = new System.Drawing.Size(209, 17);
            this.rb_Anybinding.TabIndex = 0;
            this.rb_Anybinding.TabStop = true;
            this.rb_Anybinding.Text = "&Use any available communication ports";
            this.rb_Anybinding.UseVisualStyleBackColor = true;
            this.rb_Anybinding.CheckedChanged += new System.EventHandler(this.radiobutton_CheckedChanged);
            // 
            // gb_location
            // 
            this.gb_location.Controls.Add(this.web_ServerInfo);
            this.gb_location.Controls.Add(this.btn_RemoveCachedComputer);
            this.gb_location.Controls.Add(this.btn_Test);
            this.gb_location.Controls.Add(this.btn_AddCacheComputer);
            this.gb_location.Controls.Add(this.lv_CachedComputers);
            this.gb_location.Location = new System.Drawing.Point(6, 6);
            this.gb_location.Name = "gb_location";
            this.gb_location.Size = new System.Drawing.Size(398, 216);
            this.gb_location.TabIndex = 0;
            this.gb_location.TabStop = false;
            this.gb_location.Text = "Location";
            // 
            // web_ServerInfo
            // 
            this.web_ServerInfo.Location = new System.Drawing.Point(9, 123);
            this.web_ServerInfo.MinimumSize = new System.Drawing.Size(20, 20);
            this.web_ServerInfo.Name = "web_ServerInfo";
            this.web_ServerInfo.Size = new System.Drawing.Size(382, 87);
            this.web_ServerInfo.TabIndex = 13;
            // 
            // btn_RemoveCachedComputer
            // 
            this.btn_RemoveCachedComputer.Enabled = false;
            this.btn_RemoveCachedComputer.Location = new System.Drawing.Point(317, 55);
            this.btn_RemoveCachedComputer.Name = "btn_RemoveCachedComputer";
            this.btn_RemoveCachedComputer.Size = new System.Drawing.Size(75, 23);
            this.btn_RemoveCachedComputer.TabIndex = 12;
            this.btn_RemoveCachedComputer.Text = "Remo&ve";
            this.btn_RemoveCachedComputer.UseVisualStyleBackColor = true;
            this.btn_RemoveCachedComputer.Click += new System.EventHandler(this.btn_RemoveCachedComputer_Click);
            // 
            // btn_Test
            // 
            this.btn_Test.Location = new System.Drawing.Point(317, 84);
            this.btn_Test.Name = "btn_Test";
            this.btn_Test.Size = new System.Drawing.Size(75, 23);
            this.btn_Test.TabIndex = 3;
            this.btn_Test.Text = "&Test";
            this.btn_Test.UseVisualStyleBackColor = true;
            this.btn_Test.Click += new System.EventHandler(this.btn_Test_Click);
            // 
            // btn_AddCacheComputer
            // 
            this.btn_AddCacheComputer.Location = new System.Drawing.Point(317, 25);
            this.btn_AddCacheComputer.Name = "btn_AddCacheComputer";
            this.btn_AddCacheComputer.Size = new System.Drawing.Size(75, 23);
            this.btn_AddCacheComputer.TabIndex = 11;
            this.btn_AddCacheComputer.Text = "&Add";
            this.btn_AddCacheComputer.UseVisualStyleBackColor = true;
            this.btn_AddCacheComputer.Click += new System.EventHandler(this.btn_AddCacheComputer_Click);
            // 
            // lv_CachedComputers
            // 
            this.lv_CachedComputers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.col_Icon,
            this.col_Computer,
            this.col_Port});
            this.lv_CachedComputers.FullRowSelect = true;
            this.lv_CachedComputers.HideSelection = false;
            this.lv_CachedComputers.Location = new System.Drawing.Point(9, 19);
            this.lv_CachedComputers.Name = "lv_CachedComputers";
            this.lv_CachedComputers.Size = new System.Drawing.Size(302, 98);
            this.lv_CachedComputers.TabIndex = 10;
            this.lv_CachedComputers.UseCompatibleStateImageBehavior = false;
            this.lv_CachedComputers.View = System.Windows.Forms.View.Details;
            this.lv_CachedComputers.SelectedIndexChanged += new System.EventHandler(this.lv_CachedComputers_SelectedIndexChanged);
            // 
            // col_Icon
            // 
            this.col_Icon.Text = "Status";
            // 
            // col_Computer
            // 
            this.col_Computer.Text = "Computer";
            this.col_Computer.Width = 129;
            // 
            // col_Port
            // 
            this.col_Port.Text = "Port Number";
            this.col_Port.Width = 100;
            // 
            // tab_XiGeneral
            // 
            this.tab_XiGeneral.Controls.Add(this.btn_Uasettings);
            this.tab_XiGeneral.Controls.Add(this.cb_RunUAServerStartSequence);
            this.tab_XiGeneral.Controls.Add(this.cb_AddItemReconnect);
            this.tab_XiGeneral.Controls.Add(this.cb_ConnectOnStart);
            this.tab_XiGeneral.Controls.Add(this.gb_ConnectOnStart);
            this.tab_XiGeneral.Controls.Add(this.lbl_XiSeparator);
            this.tab_XiGeneral.Controls.Add(this.cb_savecalculations);
            this.tab_XiGeneral.Controls.Add(this.cb_GetPropertiesOnUknownBrowse);
            this.tab_XiGeneral.Controls.Add(this.tb_DatapoolSeparator);
            this.tab_XiGeneral.Controls.Add(this.cb_NoUpdateIfNoValChange);
            this.tab_XiGeneral.Controls.Add(this.cb_usestaticcache);
            this.tab_XiGeneral.Controls.Add(this.gb_XiBrowsetype);
            this.tab_XiGeneral.Location = new System.Drawing.Point(4, 22);
            this.tab_XiGeneral.Name = "tab_XiGeneral";
            this.tab_XiGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tab_XiGeneral.Size = new System.Drawing.Size(432, 308);
            this.tab_XiGeneral.TabIndex = 5;
            this.tab_XiGeneral.Text = "General";
            this.tab_XiGeneral.UseVisualStyleBackColor = true;
            // 
            // btn_Uasettings
            // 
            this.btn_Uasettings.Location = new System.Drawing.Point(18, 193);
            this.btn_Uasettings.Name = "btn_Uasettings";
            this.btn_Uasettings.Size = new System.Drawing.Size(75, 23);
            this.btn_Uasettings.TabIndex = 26;
            this.btn_Uasettings.Text = "UA Settings";
            this.btn_Uasettings.UseVisualStyleBackColor = true;
            this.btn_Uasettings.Click += new System.EventHandler(this.Btn_UAsettings_Click);
            // 
            // cb_RunUAServerStartSequence
            // 
            this.cb_RunUAServerStartSequence.AutoSize = true;
            this.cb_RunUAServerStartSequence.Location = new System.Drawing.Point(196, 197);
            this.cb_RunUAServerStartSequence.Name = "cb_RunUAServerStartSequence";
            this.cb_RunUAServerStartSequence.Size = new System.Drawing.Size(143, 17);
            this.cb_RunUAServerStartSequence.TabIndex = 23;
            this.cb_RunUAServerStartSequence.Text = "Keep retrying failed items";
            this.tt_ToolTip.SetToolTip(this.cb_RunUAServerStartSequence, resources.GetString("cb_RunUAServerStartSequence.ToolTip"));
            this.cb_RunUAServerStartSequence.UseVisualStyleBackColor = true;
            // 
            // cb_AddItemReconnect
            // 
            this.cb_AddItemReconnect.AutoSize = true;
            this.cb_AddItemReconnect.Location = new System.Drawing.Point(196, 178);
            this.cb_AddItemReconnect.Name = "cb_AddItemReconnect";
            this.cb_AddItemReconnect.Size = new System.Drawing.Size(184, 17);
            this.cb_AddItemReconnect.TabIndex = 22;
            this.cb_AddItemReconnect.Text = "Reconnect when item fails to add";
            this.cb_AddItemReconnect.UseVisualStyleBackColor = true;
            // 
            // cb_ConnectOnStart
            // 
            this.cb_ConnectOnStart.AutoSize = true;
            this.cb_ConnectOnStart.Location = new System.Drawing.Point(196, 5);
            this.cb_ConnectOnStart.Name = "cb_ConnectOnStart";
            this.cb_ConnectOnStart.Size = new System.Drawing.Size(197, 17);
            this.cb_ConnectOnStart.TabIndex = 16;
            this.cb_ConnectOnStart.Text = "Connect to servers in cache on start";
            this.cb_ConnectOnStart.UseVisualStyleBackColor = true;
            this.cb_ConnectOnStart.CheckedChanged += new System.EventHandler(this.cb_ConnectOnStart_CheckedChanged);
            // 
            // gb_ConnectOnStart
            // 
            this.gb_ConnectOnStart.Controls.Add(this.nud_ConnectOnStartDelayTime);
            this.gb_ConnectOnStart.Controls.Add(this.label6);
            this.gb_ConnectOnStart.Controls.Add(this.label5);
            this.gb_ConnectOnStart.Enabled = false;
            this.gb_ConnectOnStart.Location = new System.Drawing.Point(191, 6);
            this.gb_ConnectOnStart.Name = "gb_ConnectOnStart";
            this.gb_ConnectOnStart.Size = new System.Drawing.Size(206, 63);
            this.gb_ConnectOnStart.TabIndex = 21;
            this.gb_ConnectOnStart.TabStop = false;
            // 
            // nud_ConnectOnStartDelayTime
            // 
            this.nud_ConnectOnStartDelayTime.Location = new System.Drawing.Point(121, 21);
            this.nud_ConnectOnStartDelayTime.Name = "nud_ConnectOnStartDelayTime";
            this.nud_ConnectOnStartDelayTime.Size = new System.Drawing.Size(39, 20);
            this.nud_ConnectOnStartDelayTime.TabIndex = 18;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(21, 44);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(123, 13);
            this.label6.TabIndex = 20;
            this.label6.Text = "seconds on initial startup";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(21, 23);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(95, 13);
            this.label5.TabIndex = 19;
            this.label5.Text = "Delay connections";
            // 
            // lbl_XiSeparator
            // 
            this.lbl_XiSeparator.AutoSize = true;
            this.lbl_XiSeparator.Location = new System.Drawing.Point(11, 174);
            this.lbl_XiSeparator.Name = "lbl_XiSeparator";
            this.lbl_XiSeparator.Size = new System.Drawing.Size(88, 13);
            this.lbl_XiSeparator.TabIndex = 17;
            this.lbl_XiSeparator.Text = "Separator to use:";
            // 
            // cb_savecalculations
            // 
            this.cb_savecalculations.AutoSize = true;
            this.cb_savecalculations.Checked = true;
            this.cb_savecalculations.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_savecalculations.Location = new System.Drawing.Point(196, 125);
            this.cb_savecalculations.Name = "cb_savecalculations";
            this.cb_savecalculations.Size = new System.Drawing.Size(171, 17);
            this.cb_savecalculations.TabIndex = 15;
            this.cb_savecalculations.Text = "Save user defined calculations";
            this.cb_savecalculations.UseVisualStyleBackColor = true;
            // 
            // cb_GetPropertiesOnUknownBrowse
            // 
            this.cb_GetPropertiesOnUknownBrowse.Location = new System.Drawing.Point(196, 142);
            this.cb_GetPropertiesOnUknownBrowse.Name = "cb_GetPropertiesOnUknownBrowse";
            this.cb_GetPropertiesOnUknownBrowse.Size = new System.Drawing.Size(152, 36);
            this.cb_GetPropertiesOnUknownBrowse.TabIndex = 15;
            this.cb_GetPropertiesOnUknownBrowse.Text = "Get item properties when adding an unknown item";
            this.cb_GetPropertiesOnUknownBrowse.UseVisualStyleBackColor = true;
            // 
            // tb_DatapoolSeparator
            // 
            this.tb_DatapoolSeparator.Location = new System.Drawing.Point(114, 171);
            this.tb_DatapoolSeparator.Name = "tb_DatapoolSeparator";
            this.tb_DatapoolSeparator.Size = new System.Drawing.Size(50, 20);
            this.tb_DatapoolSeparator.TabIndex = 13;
            // 
            // cb_NoUpdateIfNoValChange
            // 
            this.cb_NoUpdateIfNoValChange.Location = new System.Drawing.Point(196, 92);
            this.cb_NoUpdateIfNoValChange.Name = "cb_NoUpdateIfNoValChange";
            this.cb_NoUpdateIfNoValChange.Size = new System.Drawing.Size(197, 33);
            this.cb_NoUpdateIfNoValChange.TabIndex = 12;
            this.cb_NoUpdateIfNoValChange.Text = "Only send updates when the value or quality changes (not timestamp)";
            this.cb_NoUpdateIfNoValChange.UseVisualStyleBackColor = true;
            // 
            // cb_usestaticcache
            // 
            this.cb_usestaticcache.AutoSize = true;
            this.cb_usestaticcache.Location = new System.Drawing.Point(196, 75);
            this.cb_usestaticcache.Name = "cb_usestaticcache";
            this.cb_usestaticcache.Size = new System.Drawing.Size(109, 17);
            this.cb_usestaticcache.TabIndex = 2;
            this.cb_usestaticcache.Text = "Use Static Cache";
            this.cb_usestaticcache.UseVisualStyleBackColor = true;
            // 
            // gb_XiBrowsetype
            // 
            this.gb_XiBrowsetype.Controls.Add(this.cb_BrowseXi);
            this.gb_XiBrowsetype.Controls.Add(this.cb_XiBrowseSQL);
            this.gb_XiBrowsetype.Controls.Add(this.cb_XiBrowseUA);
            this.gb_XiBrowsetype.Controls.Add(this.cb_XiBrowseAandE);
            this.gb_XiBrowsetype.Controls.Add(this.cb_XiBrowseHDA);
            this.gb_XiBrowsetype.Controls.Add(this.cb_XiBrowseDA);
            this.gb_XiBrowsetype.Location = new System.Drawing.Point(8, 6);
            this.gb_XiBrowsetype.Name = "gb_XiBrowsetype";
            this.gb_XiBrowsetype.Size = new System.Drawing.Size(177, 159);
            this.gb_XiBrowsetype.TabIndex = 1;
            this.gb_XiBrowsetype.TabStop = false;
            this.gb_XiBrowsetype.Text = "Servers to browse for:";
            // 
            // cb_BrowseXi
            // 
            this.cb_BrowseXi.AutoSize = true;
            this.cb_BrowseXi.Location = new System.Drawing.Point(6, 140);
            this.cb_BrowseXi.Name = "cb_BrowseXi";
            this.cb_BrowseXi.Size = new System.Drawing.Size(95, 17);
            this.cb_BrowseXi.TabIndex = 6;
            this.cb_BrowseXi.Text = "OPC .NET (XI)";
            this.cb_BrowseXi.UseVisualStyleBackColor = true;
            // 
            // cb_XiBrowseSQL
            // 
            this.cb_XiBrowseSQL.AutoSize = true;
            this.cb_XiBrowseSQL.Location = new System.Drawing.Point(6, 117);
            this.cb_XiBrowseSQL.Name = "cb_XiBrowseSQL";
            this.cb_XiBrowseSQL.Size = new System.Drawing.Size(142, 17);
            this.cb_XiBrowseSQL.TabIndex = 5;
            this.cb_XiBrowseSQL.Text = "Microsoft SQL (MS SQL)";
            this.cb_XiBrowseSQL.UseVisualStyleBackColor = true;
            // 
            // cb_XiBrowseUA
            // 
            this.cb_XiBrowseUA.AutoSize = true;
            this.cb_XiBrowseUA.Checked = true;
            this.cb_XiBrowseUA.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_XiBrowseUA.Location = new System.Drawing.Point(6, 92);
            this.cb_XiBrowseUA.Name = "cb_XiBrowseUA";
            this.cb_XiBrowseUA.Size = new System.Drawing.Size(66, 17);
            this.cb_XiBrowseUA.TabIndex = 4;
            this.cb_XiBrowseUA.Text = "OPC UA";
            this.cb_XiBrowseUA.UseVisualStyleBackColor = true;
            // 
            // cb_XiBrowseAandE
            // 
            this.cb_XiBrowseAandE.AutoSize = true;
            this.cb_XiBrowseAandE.Location = new System.Drawing.Point(6, 69);
            this.cb_XiBrowseAandE.Name = "cb_XiBrowseAandE";
            this.cb_XiBrowseAandE.Size = new System.Drawing.Size(137, 17);
            this.cb_XiBrowseAandE.TabIndex = 2;
            this.cb_XiBrowseAandE.Text = "OPC alarms and events";
            this.cb_XiBrowseAandE.UseVisualStyleBackColor = true;
            // 
            // cb_XiBrowseHDA
            // 
            this.cb_XiBrowseHDA.AutoSize = true;
            this.cb_XiBrowseHDA.Location = new System.Drawing.Point(6, 44);
            this.cb_XiBrowseHDA.Name = "cb_XiBrowseHDA";
            this.cb_XiBrowseHDA.Size = new System.Drawing.Size(153, 17);
            this.cb_XiBrowseHDA.TabIndex = 1;
            this.cb_XiBrowseHDA.Text = "OPC historical data access";
            this.cb_XiBrowseHDA.UseVisualStyleBackColor = true;
            // 
            // cb_XiBrowseDA
            // 
            this.cb_XiBrowseDA.AutoSize = true;
            this.cb_XiBrowseDA.Checked = true;
            this.cb_XiBrowseDA.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_XiBrowseDA.Location = new System.Drawing.Point(6, 19);
            this.cb_XiBrowseDA.Name = "cb_XiBrowseDA";
            this.cb_XiBrowseDA.Size = new System.Drawing.Size(109, 17);
            this.cb_XiBrowseDA.TabIndex = 0;
            this.cb_XiBrowseDA.Text = "OPC data access";
            this.cb_XiBrowseDA.UseVisualStyleBackColor = true;
            // 
            // tab_Identity
            // 
            this.tab_Identity.Controls.Add(this.gb_RunAsService);
            this.tab_Identity.Controls.Add(this.gb_CallbackCredentials);
            this.tab_Identity.Controls.Add(this.gb_ConnectAs);
            this.tab_Identity.Location = new System.Drawing.Point(4, 22);
            this.tab_Identity.Name = "tab_Identity";
            this.tab_Identity.Padding = new System.Windows.Forms.Padding(3);
            this.tab_Identity.Size = new System.Drawing.Size(432, 308);
            this.tab_Identity.TabIndex = 1;
            this.tab_Identity.Text = "Identity";
            this.tab_Identity.UseVisualStyleBackColor = true;
            // 
            // gb_RunAsService
            // 
            this.gb_RunAsService.Controls.Add(this.cb_runAsService);
            this.gb_RunAsService.Location = new System.Drawing.Point(223, 82);
            this.gb_RunAsService.Name = "gb_RunAsService";
            this.gb_RunAsService.Size = new System.Drawing.Size(183, 46);
            this.gb_RunAsService.TabIndex = 2;
            this.gb_RunAsService.TabStop = false;
            this.gb_RunAsService.Text = "Run as a Windows Service";
            this.gb_RunAsService.Visible = false;
            // 
            // cb_runAsService
            // 
            this.cb_runAsService.AutoSize = true;
            this.cb_runAsService.Checked = true;
            this.cb_runAsService.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_runAsService.Location = new System.Drawing.Point(6, 19);
            this.cb_runAsService.Name = "cb_runAsService";
            this.cb_runAsService.Size = new System.Drawing.Size(99, 17);
            this.cb_runAsService.TabIndex = 0;
            this.cb_runAsService.Text = "&Run as Service";
            this.cb_runAsService.UseVisualStyleBackColor = true;
            this.cb_runAsService.CheckedChanged += new System.EventHandler(this.cb_runAsService_CheckedChanged);
            // 
            // gb_CallbackCredentials
            // 
            this.gb_CallbackCredentials.Controls.Add(this.rb_CallbackCurrentIdentity);
            this.gb_CallbackCredentials.Controls.Add(this.rb_CallbackAnonymous);
            this.gb_CallbackCredentials.Location = new System.Drawing.Point(223, 6);
            this.gb_CallbackCredentials.Name = "gb_CallbackCredentials";
            this.gb_CallbackCredentials.Size = new System.Drawing.Size(183, 70);
            this.gb_CallbackCredentials.TabIndex = 1;
            this.gb_CallbackCredentials.TabStop = false;
            this.gb_CallbackCredentials.Text = "Reply (Callback) Credentials";
            this.gb_CallbackCredentials.Visible = false;
            // 
            // rb_CallbackCurrentIdentity
            // 
            this.rb_CallbackCurrentIdentity.AutoSize = true;
            this.rb_CallbackCurrentIdentity.Location = new System.Drawing.Point(6, 42);
            this.rb_CallbackCurrentIdentity.Name = "rb_CallbackCurrentIdentity";
            this.rb_CallbackCurrentIdentity.Size = new System.Drawing.Size(96, 17);
            this.rb_CallbackCurrentIdentity.TabIndex = 1;
            this.rb_CallbackCurrentIdentity.Text = "C&urrent Identity";
            this.rb_CallbackCurrentIdentity.UseVisualStyleBackColor = true;
            // 
            // rb_CallbackAnonymous
            // 
            this.rb_CallbackAnonymous.AutoSize = true;
            this.rb_CallbackAnonymous.Checked = true;
            this.rb_CallbackAnonymous.Location = new System.Drawing.Point(6, 19);
            this.rb_CallbackAnonymous.Name = "rb_CallbackAnonymous";
            this.rb_CallbackAnonymous.Size = new System.Drawing.Size(157, 17);
            this.rb_CallbackAnonymous.TabIndex = 0;
            this.rb_CallbackAnonymous.TabStop = true;
            this.rb_CallbackAnonymous.Text = "No cr&edentials (Anonymous)";
            this.rb_CallbackAnonymous.UseVisualStyleBackColor = true;
            // 
            // gb_ConnectAs
            // 
            this.gb_ConnectAs.Controls.Add(this.rb_Currentidentity);
            this.gb_ConnectAs.Controls.Add(this.rb_SpecificUser);
            this.gb_ConnectAs.Controls.Add(this.rb_Anonymous);
            this.gb_ConnectAs.Controls.Add(this.gb_ThisUser);
            this.gb_ConnectAs.Location = new System.Drawing.Point(8, 6);
            this.gb_ConnectAs.Name = "gb_ConnectAs";
            this.gb_ConnectAs.Size = new System.Drawing.Size(209, 152);
            this.gb_ConnectAs.TabIndex = 0;
            this.gb_ConnectAs.TabStop = false;
            this.gb_ConnectAs.Text = "OPC Expert connection credentials";
            // 
            // rb_Currentidentity
            // 
            this.rb_Currentidentity.AutoSize = true;
            this.rb_Currentidentity.Checked = true;
            this.rb_Currentidentity.Location = new System.Drawing.Point(6, 42);
            this.rb_Currentidentity.Name = "rb_Currentidentity";
            this.rb_Currentidentity.Size = new System.Drawing.Size(96, 17);
            this.rb_Currentidentity.TabIndex = 3;
            this.rb_Currentidentity.TabStop = true;
            this.rb_Currentidentity.Text = "Cu&rrent Identity";
            this.rb_Currentidentity.UseVisualStyleBackColor = true;
            // 
            // rb_SpecificUser
            // 
            this.rb_SpecificUser.AutoSize = true;
            this.rb_SpecificUser.Enabled = false;
            this.rb_SpecificUser.Location = new System.Drawing.Point(6, 65);
            this.rb_SpecificUser.Name = "rb_SpecificUser";
            this.rb_SpecificUser.Size = new System.Drawing.Size(88, 17);
            this.rb_SpecificUser.TabIndex = 2;
            this.rb_SpecificUser.Text = "&Specific User";
            this.rb_SpecificUser.UseVisualStyleBackColor = true;
            this.rb_SpecificUser.CheckedChanged += new System.EventHandler(this.rb_ThisUser_CheckedChanged);
            // 
            // rb_Anonymous
            // 
            this.rb_Anonymous.AutoSize = true;
            this.rb_Anonymous.Enabled = false;
            this.rb_Anonymous.Location = new System.Drawing.Point(6, 19);
            this.rb_Anonymous.Name = "rb_Anonymous";
            this.rb_Anonymous.Size = new System.Drawing.Size(157, 17);
            this.rb_Anonymous.TabIndex = 0;
            this.rb_Anonymous.Text = "&No credentials (Anonymous)";
            this.rb_Anonymous.UseVisualStyleBackColor = true;
            // 
            // gb_ThisUser
            // 
            this.gb_ThisUser.Controls.Add(this.tb_Password);
            this.gb_ThisUser.Controls.Add(this.tb_User);
            this.gb_ThisUser.Controls.Add(this.lbl_Username);
            this.gb_ThisUser.Controls.Add(this.lbl_Password);
            this.gb_ThisUser.Enabled = false;
            this.gb_ThisUser.Location = new System.Drawing.Point(6, 65);
            this.gb_ThisUser.Name = "gb_ThisUser";
            this.gb_ThisUser.Size = new System.Drawing.Size(191, 80);
            this.gb_ThisUser.TabIndex = 8;
            this.gb_ThisUser.TabStop = false;
            // 
            // tb_Password
            // 
            this.tb_Password.Location = new System.Drawing.Point(70, 53);
            this.tb_Password.Name = "tb_Password";
            this.tb_Password.Size = new System.Drawing.Size(100, 20);
            this.tb_Password.TabIndex = 7;
            this.tb_Password.UseSystemPasswordChar = true;
            // 
            // tb_User
            // 
            this.tb_User.Location = new System.Drawing.Point(70, 25);
            this.tb_User.Name = "tb_User";
            this.tb_User.Size = new System.Drawing.Size(100, 20);
            this.tb_User.TabIndex = 6;
            // 
            // lbl_Username
            // 
            this.lbl_Username.AutoSize = true;
            this.lbl_Username.Location = new System.Drawing.Point(18, 28);
            this.lbl_Username.Name = "lbl_Username";
            this.lbl_Username.Size = new System.Drawing.Size(29, 13);
            this.lbl_Username.TabIndex = 4;
            this.lbl_Username.Text = "User";
            // 
            // lbl_Password
            // 
            this.lbl_Password.AutoSize = true;
            this.lbl_Password.Location = new System.Drawing.Point(18, 56);
            this.lbl_Password.Name = "lbl_Password";
            this.lbl_Password.Size = new System.Drawing.Size(53, 13);
            this.lbl_Password.TabIndex = 5;
            this.lbl_Password.Text = "Password";
            // 
            // tab_Security
            // 
            this.tab_Security.Controls.Add(this.groupBox1);
            this.tab_Security.Location = new System.Drawing.Point(4, 22);
            this.tab_Security.Name = "tab_Security";
            this.tab_Security.Padding = new System.Windows.Forms.Padding(3);
            this.tab_Security.Size = new System.Drawing.Size(432, 308);
            this.tab_Security.TabIndex = 3;
            this.tab_Security.Text = "Security";
            this.tab_Security.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dgv_DataGrid);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(426, 302);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Advertise the following connections:";
            // 
            // dgv_DataGrid
            // 
            this.dgv_DataGrid.AllowUserToAddRows = false;
            this.dgv_DataGrid.AllowUserToDeleteRows = false;
            this.dgv_DataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_DataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Enable,
            this.Scheme,
            this.Port,
            this.Security,
            this.Authentication});
            this.dgv_DataGrid.GridColor = System.Drawing.SystemColors.ControlLight;
            this.dgv_DataGrid.Location = new System.Drawing.Point(6, 19);
            this.dgv_DataGrid.Name = "dgv_DataGrid";
            this.dgv_DataGrid.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.dgv_DataGrid.RowHeadersVisible = false;
            this.dgv_DataGrid.Size = new System.Drawing.Size(469, 108);
            this.dgv_DataGrid.TabIndex = 5;
            // 
            // Enable
            // 
            this.Enable.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.Enable.HeaderText = "Enable";
            this.Enable.Name = "Enable";
            this.Enable.Width = 46;
            // 
            // Scheme
            // 
            this.Scheme.HeaderText = "Scheme";
            this.Scheme.Name = "Scheme";
            this.Scheme.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // Port
            // 
            this.Port.HeaderText = "Port";
            this.Port.Name = "Port";
            // 
            // Security
            // 
            this.Security.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Security.HeaderText = "Security";
            this.Security.Items.AddRange(new object[] {
            "None",
            "Transport",
            "Transport and Message"});
            this.Security.Name = "Security";
            // 
            // Authentication
            // 
            this.Authentication.HeaderText = "Authentication";
            this.Authentication.Items.AddRange(new object[] {
            "No Security",
            "Windows",
            "X.509 Certificate"});
            this.Authentication.Name = "Authentication";
            // 
            // tab_UAServer
            // 
            this.tab_UAServer.Controls.Add(this.cb_UAWrappedServerGuid);
            this.tab_UAServer.Controls.Add(this.cb_UAWrappedServerProgid);
            this.tab_UAServer.Controls.Add(this.btn_CompBrowse);
            this.tab_UAServer.Controls.Add(this.label2);
            this.tab_UAServer.Controls.Add(this.lnl_UAWrappedServerComputer);
            this.tab_UAServer.Controls.Add(this.tb_UAWrappedServerComputer);
            this.tab_UAServer.Controls.Add(this.lbl_UAWrappedServer);
            this.tab_UAServer.Location = new System.Drawing.Point(4, 22);
            this.tab_UAServer.Name = "tab_UAServer";
            this.tab_UAServer.Padding = new System.Windows.Forms.Padding(3);
            this.tab_UAServer.Size = new System.Drawing.Size(432, 308);
            this.tab_UAServer.TabIndex = 4;
            this.tab_UAServer.Text = "Options";
            this.tab_UAServer.UseVisualStyleBackColor = true;
            // 
            // cb_UAWrappedServerGuid
            // 
            this.cb_UAWrappedServerGuid.FormattingEnabled = true;
            this.cb_UAWrappedServerGuid.Location = new System.Drawing.Point(141, 62);
            this.cb_UAWrappedServerGuid.Name = "cb_UAWrappedServerGuid";
            this.cb_UAWrappedServerGuid.Size = new System.Drawing.Size(151, 21);
            this.cb_UAWrappedServerGuid.TabIndex = 8;
            this.cb_UAWrappedServerGuid.SelectedIndexChanged += new System.EventHandler(this.cb_SelectedIndexChanged);
            this.cb_UAWrappedServerGuid.TextUpdate += new System.EventHandler(this.cb__TextUpdate);
            // 
            // cb_UAWrappedServerProgid
            // 
            this.cb_UAWrappedServerProgid.FormattingEnabled = true;
            this.cb_UAWrappedServerProgid.Location = new System.Drawing.Point(141, 35);
            this.cb_UAWrappedServerProgid.Name = "cb_UAWrappedServerProgid";
            this.cb_UAWrappedServerProgid.Size = new System.Drawing.Size(151, 21);
            this.cb_UAWrappedServerProgid.TabIndex = 7;
            this.cb_UAWrappedServerProgid.SelectedIndexChanged += new System.EventHandler(this.cb_SelectedIndexChanged);
            this.cb_UAWrappedServerProgid.TextUpdate += new System.EventHandler(this.cb__TextUpdate);
            // 
            // btn_CompBrowse
            // 
            this.btn_CompBrowse.Location = new System.Drawing.Point(269, 7);
            this.btn_CompBrowse.Name = "btn_CompBrowse";
            this.btn_CompBrowse.Size = new System.Drawing.Size(51, 23);
            this.btn_CompBrowse.TabIndex = 6;
            this.btn_CompBrowse.Text = "Browse";
            this.btn_CompBrowse.UseVisualStyleBackColor = true;
            this.btn_CompBrowse.Click += new System.EventHandler(this.btn_CompBrowse_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 65);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(113, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "The COM server Guid:";
            // 
            // lnl_UAWrappedServerComputer
            // 
            this.lnl_UAWrappedServerComputer.AutoSize = true;
            this.lnl_UAWrappedServerComputer.Location = new System.Drawing.Point(9, 10);
            this.lnl_UAWrappedServerComputer.Name = "lnl_UAWrappedServerComputer";
            this.lnl_UAWrappedServerComputer.Size = new System.Drawing.Size(84, 13);
            this.lnl_UAWrappedServerComputer.TabIndex = 3;
            this.lnl_UAWrappedServerComputer.Text = "Computer name:";
            // 
            // tb_UAWrappedServerComputer
            // 
            this.tb_UAWrappedServerComputer.Location = new System.Drawing.Point(141, 7);
            this.tb_UAWrappedServerComputer.Name = "tb_UAWrappedServerComputer";
            this.tb_UAWrappedServerComputer.Size = new System.Drawing.Size(122, 20);
            this.tb_UAWrappedServerComputer.TabIndex = 2;
            // 
            // lbl_UAWrappedServer
            // 
            this.lbl_UAWrappedServer.AutoSize = true;
            this.lbl_UAWrappedServer.Location = new System.Drawing.Point(9, 38);
            this.lbl_UAWrappedServer.Name = "lbl_UAWrappedServer";
            this.lbl_UAWrappedServer.Size = new System.Drawing.Size(123, 13);
            this.lbl_UAWrappedServer.TabIndex = 1;
            this.lbl_UAWrappedServer.Text = "The COM server progID:";
            // 
            // tab_COMOptions
            // 
            this.tab_COMOptions.Controls.Add(this.cb_Pollitemswhenadding);
            this.tab_COMOptions.Controls.Add(this.cb_TreatDeviceReadAsCacheRead);
            this.tab_COMOptions.Controls.Add(this.label12);
            this.tab_COMOptions.Controls.Add(this.nud_keepalive);
            this.tab_COMOptions.Controls.Add(this.cb_RemoveCOMConnectionsCallbackFailure);
            this.tab_COMOptions.Controls.Add(this.nud_callbackfailsallowed);
            this.tab_COMOptions.Controls.Add(this.label11);
            this.tab_COMOptions.Controls.Add(this.nud_Connectiontimeout);
            this.tab_COMOptions.Controls.Add(this.label10);
            this.tab_COMOptions.Controls.Add(this.cb_Throwonenumbrowse);
            this.tab_COMOptions.Controls.Add(this.tb_ComConnectionString);
            this.tab_COMOptions.Controls.Add(this.label4);
            this.tab_COMOptions.Controls.Add(this.label3);
            this.tab_COMOptions.Controls.Add(this.cb_ComConnectType);
            this.tab_COMOptions.Controls.Add(this.cb_ComMonitorDataSourceServer);
            this.tab_COMOptions.Controls.Add(this.label8);
            this.tab_COMOptions.Controls.Add(this.cb_Com_LoggingLevel);
            this.tab_COMOptions.Location = new System.Drawing.Point(4, 22);
            this.tab_COMOptions.Name = "tab_COMOptions";
            this.tab_COMOptions.Padding = new System.Windows.Forms.Padding(3);
            this.tab_COMOptions.Size = new System.Drawing.Size(432, 308);
            this.tab_COMOptions.TabIndex = 6;
            this.tab_COMOptions.Text = "Options";
            this.tab_COMOptions.UseVisualStyleBackColor = true;
            // 
            // cb_Pollitemswhenadding
            // 
            this.cb_Pollitemswhenadding.AutoSize = true;
            this.cb_Pollitemswhenadding.Checked = true;
            this.cb_Pollitemswhenadding.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_Pollitemswhenadding.Location = new System.Drawing.Point(11, 291);
            this.cb_Pollitemswhenadding.Name = "cb_Pollitemswhenadding";
            this.cb_Pollitemswhenadding.Size = new System.Drawing.Size(134, 17);
            this.cb_Pollitemswhenadding.TabIndex = 29;
            this.cb_Pollitemswhenadding.Text = "Poll items when adding";
            this.cb_Pollitemswhenadding.UseVisualStyleBackColor = true;
            // 
            // cb_TreatDeviceReadAsCacheRead
            // 
            this.cb_TreatDeviceReadAsCacheRead.AutoSize = true;
            this.cb_TreatDeviceReadAsCacheRead.Location = new System.Drawing.Point(11, 271);
            this.cb_TreatDeviceReadAsCacheRead.Name = "cb_TreatDeviceReadAsCacheRead";
            this.cb_TreatDeviceReadAsCacheRead.Size = new System.Drawing.Size(181, 17);
            this.cb_TreatDeviceReadAsCacheRead.TabIndex = 28;
            this.cb_TreatDeviceReadAsCacheRead.Text = "Treat device read as cache read";
            this.tt_ToolTip.SetToolTip(this.cb_TreatDeviceReadAsCacheRead, resources.GetString("cb_TreatDeviceReadAsCacheRead.ToolTip"));
            this.cb_TreatDeviceReadAsCacheRead.UseVisualStyleBackColor = true;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(42, 45);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(95, 13);
            this.label12.TabIndex = 25;
            this.label12.Text = "Keep Alive timeout";
            // 
            // nud_keepalive
            // 
            this.nud_keepalive.Increment = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nud_keepalive.Location = new System.Drawing.Point(143, 43);
            this.nud_keepalive.Maximum = new decimal(new int[] { 60000, 0, 0, 0 });
            this.nud_keepalive.Minimum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nud_keepalive.Name = "nud_keepalive";
            this.nud_keepalive.Size = new System.Drawing.Size(89, 20);
            this.nud_keepalive.TabIndex = 24;
            this.nud_keepalive.Value = new decimal(new int[] { 5000, 0, 0, 0 });
            // 
            // cb_RemoveCOMConnectionsCallbackFailure
            // 
            this.cb_RemoveCOMConnectionsCallbackFailure.AutoSize = true;
            this.cb_RemoveCOMConnectionsCallbackFailure.Checked = true;
            this.cb_RemoveCOMConnectionsCallbackFailure.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_RemoveCOMConnectionsCallbackFailure.Location = new System.Drawing.Point(11, 92);
            this.cb_RemoveCOMConnectionsCallbackFailure.Name = "cb_RemoveCOMConnectionsCallbackFailure";
            this.cb_RemoveCOMConnectionsCallbackFailure.Size = new System.Drawing.Size(321, 17);
            this.cb_RemoveCOMConnectionsCallbackFailure.TabIndex = 23;
            this.cb_RemoveCOMConnectionsCallbackFailure.Text = "Remove COM connections when a callback failure is detected";
            this.cb_RemoveCOMConnectionsCallbackFailure.UseVisualStyleBackColor = true;
            this.cb_RemoveCOMConnectionsCallbackFailure.CheckedChanged += new System.EventHandler(this.cb_RemoveCOMConnectionsCallbackFailure_CheckedChanged);
            // 
            // nud_callbackfailsallowed
            // 
            this.nud_callbackfailsallowed.Location = new System.Drawing.Point(161, 117);
            this.nud_callbackfailsallowed.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
            this.nud_callbackfailsallowed.Name = "nud_callbackfailsallowed";
            this.nud_callbackfailsallowed.Size = new System.Drawing.Size(94, 20);
            this.nud_callbackfailsallowed.TabIndex = 22;
            this.nud_callbackfailsallowed.ThousandsSeparator = true;
            this.tt_ToolTip.SetToolTip(this.nud_callbackfailsallowed, "The timeout to remove COM connections to the server \r\nin seconds.  These will only be removed if there has been \r\nno signs of life from the connection in this amount of time.");
            this.nud_callbackfailsallowed.Value = new decimal(new int[] { 3, 0, 0, 0 });
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(33, 121);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(126, 13);
            this.label11.TabIndex = 21;
            this.label11.Text = "Callback failures allowed:";
            // 
            // nud_Connectiontimeout
            // 
            this.nud_Connectiontimeout.Location = new System.Drawing.Point(138, 143);
            this.nud_Connectiontimeout.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
            this.nud_Connectiontimeout.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
            this.nud_Connectiontimeout.Name = "nud_Connectiontimeout";
            this.nud_Connectiontimeout.Size = new System.Drawing.Size(94, 20);
            this.nud_Connectiontimeout.TabIndex = 20;
            this.nud_Connectiontimeout.ThousandsSeparator = true;
            this.tt_ToolTip.SetToolTip(this.nud_Connectiontimeout, "The timeout to remove COM connections to the server \r\nin seconds.  These will only be removed if there has been \r\nno signs of life from the connection in this amount of time.");
            this.nud_Connectiontimeout.Value = new decimal(new int[] { 300, 0, 0, 0 });
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(10, 147);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(127, 13);
            this.label10.TabIndex = 19;
            this.label10.Text = "COM connection timeout:";
            // 
            // cb_Throwonenumbrowse
            // 
            this.cb_Throwonenumbrowse.AutoSize = true;
            this.cb_Throwonenumbrowse.Location = new System.Drawing.Point(11, 69);
            this.cb_Throwonenumbrowse.Name = "cb_Throwonenumbrowse";
            this.cb_Throwonenumbrowse.Size = new System.Drawing.Size(227, 17);
            this.cb_Throwonenumbrowse.TabIndex = 17;
            this.cb_Throwonenumbrowse.Text = "Throw exception when browse is complete";
            this.tt_ToolTip.SetToolTip(this.cb_Throwonenumbrowse, resources.GetString("cb_Throwonenumbrowse.ToolTip"));
            this.cb_Throwonenumbrowse.UseVisualStyleBackColor = true;
            // 
            // tb_ComConnectionString
            // 
            this.tb_ComConnectionString.Location = new System.Drawing.Point(138, 236);
            this.tb_ComConnectionString.Name = "tb_ComConnectionString";
            this.tb_ComConnectionString.Size = new System.Drawing.Size(288, 20);
            this.tb_ComConnectionString.TabIndex = 16;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(8, 236);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(94, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "Connection String:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 206);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(68, 13);
            this.label3.TabIndex = 14;
            this.label3.Text = "Connect Via:";
            // 
            // cb_ComConnectType
            // 
            this.cb_ComConnectType.FormattingEnabled = true;
            this.cb_ComConnectType.Items.AddRange(new object[] {
            "XI",
            "UA"});
            this.cb_ComConnectType.Location = new System.Drawing.Point(138, 203);
            this.cb_ComConnectType.Name = "cb_ComConnectType";
            this.cb_ComConnectType.Size = new System.Drawing.Size(100, 21);
            this.cb_ComConnectType.TabIndex = 13;
            // 
            // cb_ComMonitorDataSourceServer
            // 
            this.cb_ComMonitorDataSourceServer.AutoSize = true;
            this.cb_ComMonitorDataSourceServer.Checked = true;
            this.cb_ComMonitorDataSourceServer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_ComMonitorDataSourceServer.Location = new System.Drawing.Point(11, 24);
            this.cb_ComMonitorDataSourceServer.Name = "cb_ComMonitorDataSourceServer";
            this.cb_ComMonitorDataSourceServer.Size = new System.Drawing.Size(347, 17);
            this.cb_ComMonitorDataSourceServer.TabIndex = 12;
            this.cb_ComMonitorDataSourceServer.Text = "Monitor connection between the COM server and datasource server";
            this.cb_ComMonitorDataSourceServer.UseVisualStyleBackColor = true;
            this.cb_ComMonitorDataSourceServer.CheckedChanged += new System.EventHandler(this.cb_ComMonitorDataSourceServer_CheckedChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(8, 179);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(73, 13);
            this.label8.TabIndex = 11;
            this.label8.Text = "Logging level:";
            // 
            // cb_Com_LoggingLevel
            // 
            this.cb_Com_LoggingLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_Com_LoggingLevel.FormattingEnabled = true;
            this.cb_Com_LoggingLevel.Location = new System.Drawing.Point(138, 174);
            this.cb_Com_LoggingLevel.Name = "cb_Com_LoggingLevel";
            this.cb_Com_LoggingLevel.Size = new System.Drawing.Size(100, 21);
            this.cb_Com_LoggingLevel.TabIndex = 10;
            // 
            // btn_OK
            // 
            this.btn_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_OK.Location = new System.Drawing.Point(301, 348);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 4;
            this.btn_OK.Text = "&OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(382, 348);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 5;
            this.btn_Cancel.Text = "&Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // cb_VerifySettings
            // 
            this.cb_VerifySettings.AutoSize = true;
            this.cb_VerifySettings.Enabled = false;
            this.cb_VerifySettings.Location = new System.Drawing.Point(4, 501);
            this.cb_VerifySettings.Name = "cb_VerifySettings";
            this.cb_VerifySettings.Size = new System.Drawing.Size(169, 17);
            this.cb_VerifySettings.TabIndex = 2;
            this.cb_VerifySettings.Text = "&Verify untested settings on exit";
            this.cb_VerifySettings.UseVisualStyleBackColor = true;
            this.cb_VerifySettings.Visible = false;
            // 
            // ServerConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(463, 375);
            this.Controls.Add(this.cb_VerifySettings);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.tb_Control);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServerConfiguration";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Server Configuration";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.tb_Control.ResumeLayout(false);
            this.tab_Tunnel.ResumeLayout(false);
            this.gb_BindingChoice.ResumeLayout(false);
            this.gb_BindingChoice.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ReconnectTime)).EndInit();
            this.gb_location.ResumeLayout(false);
            this.tab_XiGeneral.ResumeLayout(false);
            this.tab_XiGeneral.PerformLayout();
            this.gb_ConnectOnStart.ResumeLayout(false);
            this.gb_ConnectOnStart.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ConnectOnStartDelayTime)).EndInit();
            this.gb_XiBrowsetype.ResumeLayout(false);
            this.gb_XiBrowsetype.PerformLayout();
            this.tab_Identity.ResumeLayout(false);
            this.gb_RunAsService.ResumeLayout(false);
            this.gb_RunAsService.PerformLayout();
            this.gb_CallbackCredentials.ResumeLayout(false);
            this.gb_CallbackCredentials.PerformLayout();
            this.gb_ConnectAs.ResumeLayout(false);
            this.gb_ConnectAs.PerformLayout();
            this.gb_ThisUser.ResumeLayout(false);
            this.gb_ThisUser.PerformLayout();
            this.tab_Security.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_DataGrid)).EndInit();
            this.tab_UAServer.ResumeLayout(false);
            this.tab_UAServer.PerformLayout();
            this.tab_COMOptions.ResumeLayout(false);
            this.tab_COMOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_keepalive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_callbackfailsallowed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Connectiontimeout)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TabControl tb_Control;
        private System.Windows.Forms.TabPage tab_Tunnel;
        private System.Windows.Forms.TabPage tab_Identity;
        private System.Windows.Forms.GroupBox gb_ConnectAs;
        private System.Windows.Forms.RadioButton rb_Anonymous;
        private System.Windows.Forms.RadioButton rb_Currentidentity;
        private System.Windows.Forms.RadioButton rb_SpecificUser;
        private System.Windows.Forms.TextBox tb_Password;
        private System.Windows.Forms.TextBox tb_User;
        private System.Windows.Forms.Label lbl_Password;
        private System.Windows.Forms.Label lbl_Username;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.TabPage tab_Security;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DataGridView dgv_DataGrid;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Enable;
        private System.Windows.Forms.DataGridViewTextBoxColumn Scheme;
        private System.Windows.Forms.DataGridViewTextBoxColumn Port;
        private System.Windows.Forms.DataGridViewComboBoxColumn Security;
        private System.Windows.Forms.DataGridViewComboBoxColumn Authentication;
        private System.Windows.Forms.CheckBox cb_VerifySettings;
        private System.Windows.Forms.GroupBox gb_ThisUser;
        private System.Windows.Forms.GroupBox gb_CallbackCredentials;
        private System.Windows.Forms.RadioButton rb_CallbackCurrentIdentity;
        private System.Windows.Forms.RadioButton rb_CallbackAnonymous;
        private System.Windows.Forms.GroupBox gb_RunAsService;
        private System.Windows.Forms.CheckBox cb_runAsService;
        private System.Windows.Forms.TabPage tab_UAServer;
        private System.Windows.Forms.Label lbl_UAWrappedServer;
        private System.Windows.Forms.Label lnl_UAWrappedServerComputer;
        private System.Windows.Forms.TextBox tb_UAWrappedServerComputer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btn_CompBrowse;
        private System.Windows.Forms.ComboBox cb_UAWrappedServerProgid;
        private System.Windows.Forms.ComboBox cb_UAWrappedServerGuid;
        private System.Windows.Forms.TabPage tab_XiGeneral;
        private System.Windows.Forms.GroupBox gb_XiBrowsetype;
        private System.Windows.Forms.CheckBox cb_XiBrowseSQL;
        private System.Windows.Forms.CheckBox cb_XiBrowseUA;
        private System.Windows.Forms.CheckBox cb_XiBrowseAandE;
        private System.Windows.Forms.CheckBox cb_XiBrowseHDA;
        private System.Windows.Forms.CheckBox cb_XiBrowseDA;
        private System.Windows.Forms.CheckBox cb_usestaticcache;
        private System.Windows.Forms.TabPage tab_COMOptions;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cb_Com_LoggingLevel;
        private System.Windows.Forms.CheckBox cb_ComMonitorDataSourceServer;
        private System.Windows.Forms.TextBox tb_DatapoolSeparator;
        private System.Windows.Forms.CheckBox cb_NoUpdateIfNoValChange;
        private System.Windows.Forms.ToolTip tt_ToolTip;
        private System.Windows.Forms.CheckBox cb_savecalculations;
        private System.Windows.Forms.CheckBox cb_GetPropertiesOnUknownBrowse;
        private System.Windows.Forms.CheckBox cb_ConnectOnStart;
        private System.Windows.Forms.Label lbl_XiSeparator;
        private System.Windows.Forms.TextBox tb_ComConnectionString;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cb_ComConnectType;
        private System.Windows.Forms.GroupBox gb_ConnectOnStart;
        private System.Windows.Forms.NumericUpDown nud_ConnectOnStartDelayTime;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox gb_BindingChoice;
        private System.Windows.Forms.RadioButton rb_DesignatedBindingSecurity;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown nud_ReconnectTime;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.RadioButton rb_DesignatedBinding;
        private System.Windows.Forms.RadioButton rb_Anybinding;
        private System.Windows.Forms.GroupBox gb_location;
        private CommonInterfaces.TextToHtmlWebControl web_ServerInfo;
        private System.Windows.Forms.Button btn_RemoveCachedComputer;
        private System.Windows.Forms.Button btn_Test;
        private System.Windows.Forms.Button btn_AddCacheComputer;
        private System.Windows.Forms.ListView lv_CachedComputers;
        private System.Windows.Forms.ColumnHeader col_Icon;
        private System.Windows.Forms.ColumnHeader col_Computer;
        private System.Windows.Forms.ColumnHeader col_Port;
        private System.Windows.Forms.CheckBox cb_Throwonenumbrowse;
        private System.Windows.Forms.CheckBox cb_AddItemReconnect;
        private System.Windows.Forms.CheckBox cb_RunUAServerStartSequence;
        private System.Windows.Forms.NumericUpDown nud_Connectiontimeout;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox cb_RemoveCOMConnectionsCallbackFailure;
        private System.Windows.Forms.NumericUpDown nud_callbackfailsallowed;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Button btn_Uasettings;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.NumericUpDown nud_keepalive;
        private System.Windows.Forms.CheckBox cb_TreatDeviceReadAsCacheRead;
        private System.Windows.Forms.CheckBox cb_BrowseXi;
        private System.Windows.Forms.CheckBox cb_Pollitemswhenadding;
    }
}
