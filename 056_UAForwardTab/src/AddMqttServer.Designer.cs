namespace OPCExpert
{
	partial class AddMqttServer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
			this.btn_Cancel = new System.Windows.Forms.Button();
			this.btn_Ok = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.tb_Password = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tb_Username = new System.Windows.Forms.TextBox();
			this.lb_computer = new System.Windows.Forms.Label();
			this.cmb_URL = new System.Windows.Forms.ComboBox();
			this.cb_TLS = new System.Windows.Forms.CheckBox();
			this.lb_port = new System.Windows.Forms.Label();
			this.tab_control = new System.Windows.Forms.TabControl();
			this.tab_properties = new System.Windows.Forms.TabPage();
			this.label1 = new System.Windows.Forms.Label();
			this.cmb_port = new System.Windows.Forms.ComboBox();
			this.gb_test_connection = new System.Windows.Forms.GroupBox();
			this.btn_topic_test = new System.Windows.Forms.Button();
			this.btn_connect_test = new System.Windows.Forms.Button();
			this.gb_authenticate = new System.Windows.Forms.GroupBox();
			this.btn_show_password = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.cb_certificate = new System.Windows.Forms.CheckBox();
			this.btn_certificate_browse = new System.Windows.Forms.Button();
			this.tb_certificate = new System.Windows.Forms.TextBox();
			this.tab_options = new System.Windows.Forms.TabPage();
			this.cb_enable_subscriber_write = new System.Windows.Forms.CheckBox();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.label25 = new System.Windows.Forms.Label();
			this.nud_keep_alive = new System.Windows.Forms.NumericUpDown();
			this.lb_client_id = new System.Windows.Forms.Label();
			this.tb_clientID = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tb_label = new System.Windows.Forms.TextBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.nud_buffer_total = new System.Windows.Forms.NumericUpDown();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.nud_data_per = new System.Windows.Forms.NumericUpDown();
			this.nud_update_rate = new System.Windows.Forms.NumericUpDown();
			this.cb_enable_buffer = new System.Windows.Forms.CheckBox();
			this.tab_topic_creation = new System.Windows.Forms.TabPage();
			this.gb_topic_creation = new System.Windows.Forms.GroupBox();
			this.label26 = new System.Windows.Forms.Label();
			this.tb_group = new System.Windows.Forms.TextBox();
			this.cb_sparkplugb = new System.Windows.Forms.CheckBox();
			this.label13 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.tb_sample_topic = new System.Windows.Forms.TextBox();
			this.cb_include_branches = new System.Windows.Forms.CheckBox();
			this.cb_include_server = new System.Windows.Forms.CheckBox();
			this.cb_include_computer = new System.Windows.Forms.CheckBox();
			this.tb_suffix = new System.Windows.Forms.TextBox();
			this.tb_preffix = new System.Windows.Forms.TextBox();
			this.tab_metric = new System.Windows.Forms.TabPage();
			this.num_max_item_age = new System.Windows.Forms.NumericUpDown();
			this.label15 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.gb_item_property = new System.Windows.Forms.GroupBox();
			this.label14 = new System.Windows.Forms.Label();
			this.cb_item_server_name = new System.Windows.Forms.CheckBox();
			this.cb_item_computer_name = new System.Windows.Forms.CheckBox();
			this.rb_item_use_name = new System.Windows.Forms.RadioButton();
			this.rb_item_use_id = new System.Windows.Forms.RadioButton();
			this.tab_network = new System.Windows.Forms.TabPage();
			this.lb_seconds = new System.Windows.Forms.Label();
			this.num_idle_timeout = new System.Windows.Forms.NumericUpDown();
			this.cb_idle_reconnect = new System.Windows.Forms.CheckBox();
			this.gb_verify_periodically = new System.Windows.Forms.GroupBox();
			this.num_ping_timeout = new System.Windows.Forms.NumericUpDown();
			this.label19 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.num_last_contact = new System.Windows.Forms.NumericUpDown();
			this.label16 = new System.Windows.Forms.Label();
			this.cb_verify_periodically = new System.Windows.Forms.CheckBox();
			this.tab_qos = new System.Windows.Forms.TabPage();
			this.gb_qos = new System.Windows.Forms.GroupBox();
			this.cb_qos_publish = new System.Windows.Forms.ComboBox();
			this.cb_qos_subscribe = new System.Windows.Forms.ComboBox();
			this.label22 = new System.Windows.Forms.Label();
			this.label23 = new System.Windows.Forms.Label();
			this.label24 = new System.Windows.Forms.Label();
			this.cb_qos_birth = new System.Windows.Forms.ComboBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.tab_control.SuspendLayout();
			this.tab_properties.SuspendLayout();
			this.gb_test_connection.SuspendLayout();
			this.gb_authenticate.SuspendLayout();
			this.tab_options.SuspendLayout();
			this.groupBox6.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_keep_alive)).BeginInit();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_buffer_total)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_data_per)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_update_rate)).BeginInit();
			this.tab_topic_creation.SuspendLayout();
			this.gb_topic_creation.SuspendLayout();
			this.tab_metric.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.num_max_item_age)).BeginInit();
			this.gb_item_property.SuspendLayout();
			this.tab_network.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.num_idle_timeout)).BeginInit();
			this.gb_verify_periodically.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.num_ping_timeout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.num_last_contact)).BeginInit();
			this.tab_qos.SuspendLayout();
			this.gb_qos.SuspendLayout();
			this.SuspendLayout();
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btn_Cancel.Location = new System.Drawing.Point(505, 268);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
			this.btn_Cancel.TabIndex = 3;
			this.btn_Cancel.Text = "&Cancel";
			this.btn_Cancel.UseVisualStyleBackColor = true;
			this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
			// 
			// btn_Ok
			// 
			this.btn_Ok.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btn_Ok.Location = new System.Drawing.Point(343, 268);
			this.btn_Ok.Name = "btn_Ok";
			this.btn_Ok.Size = new System.Drawing.Size(75, 23);
			this.btn_Ok.TabIndex = 1;
			this.btn_Ok.Text = "&OK";
			this.btn_Ok.UseVisualStyleBackColor = true;
			this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
			// 
			// button1
			// 
			this.button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.button1.Location = new System.Drawing.Point(424, 268);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "&Back";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// tb_Password
			// 
			this.tb_Password.Location = new System.Drawing.Point(293, 25);
			this.tb_Password.Name = "tb_Password";
			this.tb_Password.Size = new System.Drawing.Size(134, 20);
			this.tb_Password.TabIndex = 3;
			this.tb_Password.UseSystemPasswordChar = true;
			this.tb_Password.TextChanged += new System.EventHandler(this.tb_Password_TextChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(231, 28);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(56, 13);
			this.label6.TabIndex = 2;
			this.label6.Text = "&Password:";
			// 
			// tb_Username
			// 
			this.tb_Username.Location = new System.Drawing.Point(89, 25);
			this.tb_Username.Name = "tb_Username";
			this.tb_Username.Size = new System.Drawing.Size(134, 20);
			this.tb_Username.TabIndex = 1;
			this.tb_Username.TextChanged += new System.EventHandler(this.tb_Username_TextChanged);
			// 
			// lb_computer
			// 
			this.lb_computer.AutoSize = true;
			this.lb_computer.Location = new System.Drawing.Point(10, 40);
			this.lb_computer.Name = "lb_computer";
			this.lb_computer.Size = new System.Drawing.Size(55, 13);
			this.lb_computer.TabIndex = 1;
			this.lb_computer.Text = "C&omputer:";
			// 
			// cmb_URL
			// 
			this.cmb_URL.AllowDrop = true;
			this.cmb_URL.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.cmb_URL.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cmb_URL.FormattingEnabled = true;
			this.cmb_URL.Location = new System.Drawing.Point(66, 37);
			this.cmb_URL.Name = "cmb_URL";
			this.cmb_URL.Size = new System.Drawing.Size(292, 21);
			this.cmb_URL.Sorted = true;
			this.cmb_URL.TabIndex = 2;
			this.toolTip1.SetToolTip(this.cmb_URL, "Enter MQTT broker (server) IP address or server name");
			this.cmb_URL.SelectedIndexChanged += new System.EventHandler(this.cmb_URL_SelectedIndexChanged);
			this.cmb_URL.TextChanged += new System.EventHandler(this.cmb_URL_TextChanged);
			// 
			// cb_TLS
			// 
			this.cb_TLS.AutoSize = true;
			this.cb_TLS.Location = new System.Drawing.Point(154, 68);
			this.cb_TLS.Name = "cb_TLS";
			this.cb_TLS.Size = new System.Drawing.Size(46, 17);
			this.cb_TLS.TabIndex = 5;
			this.cb_TLS.Text = "T&LS";
			this.toolTip1.SetToolTip(this.cb_TLS, "Use TLS encryption for additional communication security");
			this.cb_TLS.UseVisualStyleBackColor = true;
			this.cb_TLS.CheckedChanged += new System.EventHandler(this.cb_TLS_CheckedChanged);
			// 
			// lb_port
			// 
			this.lb_port.AutoSize = true;
			this.lb_port.Location = new System.Drawing.Point(31, 67);
			this.lb_port.Name = "lb_port";
			this.lb_port.Size = new System.Drawing.Size(29, 13);
			this.lb_port.TabIndex = 3;
			this.lb_port.Text = "&Port:";
			// 
			// tab_control
			// 
			this.tab_control.AllowDrop = true;
			this.tab_control.Controls.Add(this.tab_properties);
			this.tab_control.Controls.Add(this.tab_options);
			this.tab_control.Controls.Add(this.tab_topic_creation);
			this.tab_control.Controls.Add(this.tab_metric);
			this.tab_control.Controls.Add(this.tab_network);
			this.tab_control.Controls.Add(this.tab_qos);
			this.tab_control.Location = new System.Drawing.Point(12, 12);
			this.tab_control.Name = "tab_control";
			this.tab_control.SelectedIndex = 0;
			this.tab_control.Size = new System.Drawing.Size(568, 245);
			this.tab_control.TabIndex = 0;
			this.tab_control.DragDrop += new System.Windows.Forms.DragEventHandler(this.tab_control_DragDrop);
			this.tab_control.DragEnter += new System.Windows.Forms.DragEventHandler(this.tab_control_DragEnter);
			this.tab_control.DragOver += new System.Windows.Forms.DragEventHandler(this.tab_control_DragOver);
			// 
			// tab_properties
			// 
			this.tab_properties.Controls.Add(this.label1);
			this.tab_properties.Controls.Add(this.cmb_port);
			this.tab_properties.Controls.Add(this.gb_test_connection);
			this.tab_properties.Controls.Add(this.gb_authenticate);
			this.tab_properties.Controls.Add(this.lb_port);
			this.tab_properties.Controls.Add(this.cb_TLS);
			this.tab_properties.Controls.Add(this.lb_computer);
			this.tab_properties.Controls.Add(this.cmb_URL);
			this.tab_properties.Location = new System.Drawing.Point(4, 22);
			this.tab_properties.Name = "tab_properties";
			this.tab_properties.Padding = new System.Windows.Forms.Padding(3);
			this.tab_properties.Size = new System.Drawing.Size(560, 219);
			this.tab_properties.TabIndex = 0;
			this.tab_properties.Text = "Properties";
			this.tab_properties.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(372, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Enter the MQTT broker's information. Hover over options for more information.";
			// 
			// cmb_port
			// 
			this.cmb_port.FormattingEnabled = true;
			this.cmb_port.Location = new System.Drawing.Point(66, 64);
			this.cmb_port.Name = "cmb_port";
			this.cmb_port.Size = new System.Drawing.Size(82, 21);
			this.cmb_port.TabIndex = 4;
			this.toolTip1.SetToolTip(this.cmb_port, "Default MQTT ports are 1883 (not secure) and 8883 (uses TLS security by default)");
			this.cmb_port.SelectedIndexChanged += new System.EventHandler(this.cmb_port_SelectedIndexChanged);
			// 
			// gb_test_connection
			// 
			this.gb_test_connection.Controls.Add(this.btn_topic_test);
			this.gb_test_connection.Controls.Add(this.btn_connect_test);
			this.gb_test_connection.Location = new System.Drawing.Point(363, 31);
			this.gb_test_connection.Name = "gb_test_connection";
			this.gb_test_connection.Size = new System.Drawing.Size(186, 54);
			this.gb_test_connection.TabIndex = 6;
			this.gb_test_connection.TabStop = false;
			this.gb_test_connection.Text = "Test";
			// 
			// btn_topic_test
			// 
			this.btn_topic_test.Location = new System.Drawing.Point(95, 19);
			this.btn_topic_test.Name = "btn_topic_test";
			this.btn_topic_test.Size = new System.Drawing.Size(83, 23);
			this.btn_topic_test.TabIndex = 1;
			this.btn_topic_test.Text = "Create &Topic";
			this.toolTip1.SetToolTip(this.btn_topic_test, "Click to test creating a topic. This help determine MQTT broker update permissions");
			this.btn_topic_test.UseVisualStyleBackColor = true;
			this.btn_topic_test.Click += new System.EventHandler(this.btn_topic_test_Click);
			// 
			// btn_connect_test
			// 
			this.btn_connect_test.Location = new System.Drawing.Point(6, 19);
			this.btn_connect_test.Name = "btn_connect_test";
			this.btn_connect_test.Size = new System.Drawing.Size(83, 23);
			this.btn_connect_test.TabIndex = 0;
			this.btn_connect_test.Text = "&Connection";
			this.toolTip1.SetToolTip(this.btn_connect_test, "Click to test MQTT connection. This helps determine MQTT broker availability and connection settings. ");
			this.btn_connect_test.UseVisualStyleBackColor = true;
			this.btn_connect_test.Click += new System.EventHandler(this.btn_connect_test_Click);
			// 
			// gb_authenticate
			// 
			this.gb_authenticate.Controls.Add(this.btn_show_password);
			this.gb_authenticate.Controls.Add(this.label5);
			this.gb_authenticate.Controls.Add(this.cb_certificate);
			this.gb_authenticate.Controls.Add(this.btn_certificate_browse);
			this.gb_authenticate.Controls.Add(this.tb_certificate);
			this.gb_authenticate.Controls.Add(this.tb_Password);
			this.gb_authenticate.Controls.Add(this.label6);
			this.gb_authenticate.Controls.Add(this.tb_Username);
			this.gb_authenticate.Location = new System.Drawing.Point(8, 131);
			this.gb_authenticate.Name = "gb_authenticate";
			this.gb_authenticate.Size = new System.Drawing.Size(546, 82);
			this.gb_authenticate.TabIndex = 7;
			this.gb_authenticate.TabStop = false;
			this.gb_authenticate.Text = "Authentication Settings";
			// 
			// btn_show_password
			// 
			this.btn_show_password.Location = new System.Drawing.Point(434, 23);
			this.btn_show_password.Name = "btn_show_password";
			this.btn_show_password.Size = new System.Drawing.Size(102, 23);
			this.btn_show_password.TabIndex = 4;
			this.btn_show_password.Text = "Show Pass&word";
			this.toolTip1.SetToolTip(this.btn_show_password, "Show password");
			this.btn_show_password.UseVisualStyleBackColor = true;
			this.btn_show_password.Click += new System.EventHandler(this.btn_show_password_Click);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(25, 29);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(58, 13);
			this.label5.TabIndex = 0;
			this.label5.Text = "&Username:";
			// 
			// cb_certificate
			// 
			this.cb_certificate.AutoSize = true;
			this.cb_certificate.Enabled = false;
			this.cb_certificate.Location = new System.Drawing.Point(7, 54);
			this.cb_certificate.Name = "cb_certificate";
			this.cb_certificate.Size = new System.Drawing.Size(76, 17);
			this.cb_certificate.TabIndex = 5;
			this.cb_certificate.Text = "&Certificate:";
			this.cb_certificate.UseVisualStyleBackColor = true;
			this.cb_certificate.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
			// 
			// btn_certificate_browse
			// 
			this.btn_certificate_browse.Enabled = false;
			this.btn_certificate_browse.Location = new System.Drawing.Point(434, 50);
			this.btn_certificate_browse.Name = "btn_certificate_browse";
			this.btn_certificate_browse.Size = new System.Drawing.Size(37, 23);
			this.btn_certificate_browse.TabIndex = 7;
			this.btn_certificate_browse.Text = "...";
			this.toolTip1.SetToolTip(this.btn_certificate_browse, "Browse certificate");
			this.btn_certificate_browse.UseVisualStyleBackColor = true;
			this.btn_certificate_browse.Click += new System.EventHandler(this.btn_certificate_browse_Click);
			// 
			// tb_certificate
			// 
			this.tb_certificate.Enabled = false;
			this.tb_certificate.Location = new System.Drawing.Point(89, 52);
			this.tb_certificate.Name = "tb_certificate";
			this.tb_certificate.Size = new System.Drawing.Size(338, 20);
			this.tb_certificate.TabIndex = 6;
			// 
			// tab_options
			// 
			this.tab_options.Controls.Add(this.cb_enable_subscriber_write);
			this.tab_options.Controls.Add(this.groupBox6);
			this.tab_options.Controls.Add(this.lb_client_id);
			this.tab_options.Controls.Add(this.tb_clientID);
			this.tab_options.Controls.Add(this.label2);
			this.tab_options.Controls.Add(this.tb_label);
			this.tab_options.Controls.Add(this.groupBox3);
			this.tab_options.Location = new System.Drawing.Point(4, 22);
			this.tab_options.Name = "tab_options";
			this.tab_options.Padding = new System.Windows.Forms.Padding(3);
			this.tab_options.Size = new System.Drawing.Size(560, 219);
			this.tab_options.TabIndex = 1;
			this.tab_options.Text = "Options";
			this.tab_options.UseVisualStyleBackColor = true;
			// 
			// cb_enable_subscriber_write
			// 
			this.cb_enable_subscriber_write.AutoSize = true;
			this.cb_enable_subscriber_write.Checked = true;
			this.cb_enable_subscriber_write.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_enable_subscriber_write.Location = new System.Drawing.Point(9, 190);
			this.cb_enable_subscriber_write.Name = "cb_enable_subscriber_write";
			this.cb_enable_subscriber_write.Size = new System.Drawing.Size(223, 17);
			this.cb_enable_subscriber_write.TabIndex = 6;
			this.cb_enable_subscriber_write.Text = "&Enable subscribers to write to data source";
			this.cb_enable_subscriber_write.UseVisualStyleBackColor = true;
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.label25);
			this.groupBox6.Controls.Add(this.nud_keep_alive);
			this.groupBox6.Location = new System.Drawing.Point(358, 6);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(194, 54);
			this.groupBox6.TabIndex = 1;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Connection period";
			// 
			// label25
			// 
			this.label25.AutoSize = true;
			this.label25.Location = new System.Drawing.Point(6, 23);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(102, 13);
			this.label25.TabIndex = 0;
			this.label25.Text = "&Keep alive (minutes)";
			// 
			// nud_keep_alive
			// 
			this.nud_keep_alive.Location = new System.Drawing.Point(114, 21);
			this.nud_keep_alive.Maximum = new decimal(new int[] { 1092, 0, 0, 0 });
			this.nud_keep_alive.Name = "nud_keep_alive";
			this.nud_keep_alive.Size = new System.Drawing.Size(74, 20);
			this.nud_keep_alive.TabIndex = 1;
			this.nud_keep_alive.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip1.SetToolTip(this.nud_keep_alive, "The maximum keep alive time is 18 hours 12 minutes ");
			this.nud_keep_alive.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// lb_client_id
			// 
			this.lb_client_id.AutoSize = true;
			this.lb_client_id.Location = new System.Drawing.Point(6, 167);
			this.lb_client_id.Name = "lb_client_id";
			this.lb_client_id.Size = new System.Drawing.Size(50, 13);
			this.lb_client_id.TabIndex = 4;
			this.lb_client_id.Text = "Cl&ient ID:";
			// 
			// tb_clientID
			// 
			this.tb_clientID.Location = new System.Drawing.Point(63, 164);
			this.tb_clientID.Name = "tb_clientID";
			this.tb_clientID.Size = new System.Drawing.Size(278, 20);
			this.tb_clientID.TabIndex = 5;
			this.toolTip1.SetToolTip(this.tb_clientID, "OPC Expert automatically creates a unique Client ID when this parameter is left blank");
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 142);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(36, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "&Label:";
			// 
			// tb_label
			// 
			this.tb_label.Location = new System.Drawing.Point(63, 139);
			this.tb_label.Name = "tb_label";
			this.tb_label.Size = new System.Drawing.Size(278, 20);
			this.tb_label.TabIndex = 3;
			this.toolTip1.SetToolTip(this.tb_label, " OPC Expert shows this label in view tree");
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.nud_buffer_total);
			this.groupBox3.Controls.Add(this.label9);
			this.groupBox3.Controls.Add(this.label8);
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Controls.Add(this.nud_data_per);
			this.groupBox3.Controls.Add(this.nud_update_rate);
			this.groupBox3.Controls.Add(this.cb_enable_buffer);
			this.groupBox3.Enabled = false;
			this.groupBox3.Location = new System.Drawing.Point(6, 6);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(346, 127);
			this.groupBox3.TabIndex = 0;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "&Buffer";
			// 
			// nud_buffer_total
			// 
			this.nud_buffer_total.Enabled = false;
			this.nud_buffer_total.Location = new System.Drawing.Point(261, 45);
			this.nud_buffer_total.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.nud_buffer_total.Name = "nud_buffer_total";
			this.nud_buffer_total.Size = new System.Drawing.Size(74, 20);
			this.nud_buffer_total.TabIndex = 2;
			this.nud_buffer_total.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_buffer_total.Value = new decimal(new int[] { 10000, 0, 0, 0 });
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(12, 49);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(185, 13);
			this.label9.TabIndex = 1;
			this.label9.Text = "&Number of updates to buffer (per item)";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(12, 101);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(203, 13);
			this.label8.TabIndex = 5;
			this.label8.Text = "&Maximum number of data updates per call";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 75);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(243, 13);
			this.label3.TabIndex = 3;
			this.label3.Text = "&Fastest update rate to MQTT Broker (milliseconds)";
			// 
			// nud_data_per
			// 
			this.nud_data_per.Enabled = false;
			this.nud_data_per.Location = new System.Drawing.Point(261, 97);
			this.nud_data_per.Name = "nud_data_per";
			this.nud_data_per.Size = new System.Drawing.Size(74, 20);
			this.nud_data_per.TabIndex = 6;
			this.nud_data_per.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_data_per.Value = new decimal(new int[] { 20, 0, 0, 0 });
			// 
			// nud_update_rate
			// 
			this.nud_update_rate.Enabled = false;
			this.nud_update_rate.Location = new System.Drawing.Point(261, 71);
			this.nud_update_rate.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.nud_update_rate.Name = "nud_update_rate";
			this.nud_update_rate.Size = new System.Drawing.Size(74, 20);
			this.nud_update_rate.TabIndex = 4;
			this.nud_update_rate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_update_rate.Value = new decimal(new int[] { 1000, 0, 0, 0 });
			// 
			// cb_enable_buffer
			// 
			this.cb_enable_buffer.AutoSize = true;
			this.cb_enable_buffer.Checked = true;
			this.cb_enable_buffer.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_enable_buffer.Location = new System.Drawing.Point(15, 19);
			this.cb_enable_buffer.Name = "cb_enable_buffer";
			this.cb_enable_buffer.Size = new System.Drawing.Size(184, 17);
			this.cb_enable_buffer.TabIndex = 0;
			this.cb_enable_buffer.Text = "Buffer data during disconnections";
			this.toolTip1.SetToolTip(this.cb_enable_buffer, "Enable buffering data");
			this.cb_enable_buffer.UseVisualStyleBackColor = true;
			this.cb_enable_buffer.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// tab_topic_creation
			// 
			this.tab_topic_creation.Controls.Add(this.gb_topic_creation);
			this.tab_topic_creation.Location = new System.Drawing.Point(4, 22);
			this.tab_topic_creation.Name = "tab_topic_creation";
			this.tab_topic_creation.Padding = new System.Windows.Forms.Padding(3);
			this.tab_topic_creation.Size = new System.Drawing.Size(560, 219);
			this.tab_topic_creation.TabIndex = 2;
			this.tab_topic_creation.Text = "Topic";
			this.tab_topic_creation.UseVisualStyleBackColor = true;
			// 
			// gb_topic_creation
			// 
			this.gb_topic_creation.Controls.Add(this.label26);
			this.gb_topic_creation.Controls.Add(this.tb_group);
			this.gb_topic_creation.Controls.Add(this.cb_sparkplugb);
			this.gb_topic_creation.Controls.Add(this.label13);
			this.gb_topic_creation.Controls.Add(this.label12);
			this.gb_topic_creation.Controls.Add(this.label11);
			this.gb_topic_creation.Controls.Add(this.tb_sample_topic);
			this.gb_topic_creation.Controls.Add(this.cb_include_branches);
			this.gb_topic_creation.Controls.Add(this.cb_include_server);
			this.gb_topic_creation.Controls.Add(this.cb_include_computer);
			this.gb_topic_creation.Controls.Add(this.tb_suffix);
			this.gb_topic_creation.Controls.Add(this.tb_preffix);
			this.gb_topic_creation.Location = new System.Drawing.Point(6, 6);
			this.gb_topic_creation.Name = "gb_topic_creation";
			this.gb_topic_creation.Size = new System.Drawing.Size(546, 207);
			this.gb_topic_creation.TabIndex = 0;
			this.gb_topic_creation.TabStop = false;
			this.gb_topic_creation.Text = "Topic creation";
			// 
			// label26
			// 
			this.label26.AutoSize = true;
			this.label26.Location = new System.Drawing.Point(12, 75);
			this.label26.Name = "label26";
			this.label26.Size = new System.Drawing.Size(39, 13);
			this.label26.TabIndex = 11;
			this.label26.Text = "&Group:";
			// 
			// tb_group
			// 
			this.tb_group.Location = new System.Drawing.Point(60, 72);
			this.tb_group.Name = "tb_group";
			this.tb_group.Size = new System.Drawing.Size(247, 20);
			this.tb_group.TabIndex = 10;
			this.toolTip1.SetToolTip(this.tb_group, "The default Group ID will be the same as the Node ID");
			this.tb_group.TextChanged += new System.EventHandler(this.tb_group_TextChanged);
			// 
			// cb_sparkplugb
			// 
			this.cb_sparkplugb.AutoSize = true;
			this.cb_sparkplugb.Checked = true;
			this.cb_sparkplugb.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_sparkplugb.Location = new System.Drawing.Point(402, 147);
			this.cb_sparkplugb.Name = "cb_sparkplugb";
			this.cb_sparkplugb.Size = new System.Drawing.Size(113, 17);
			this.cb_sparkplugb.TabIndex = 7;
			this.cb_sparkplugb.Text = "Spar&kplugB format";
			this.cb_sparkplugb.UseVisualStyleBackColor = true;
			this.cb_sparkplugb.CheckedChanged += new System.EventHandler(this.cb_sparkplugb_CheckedChanged);
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(12, 173);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(71, 13);
			this.label13.TabIndex = 8;
			this.label13.Text = "Sample topic:";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(12, 48);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(36, 13);
			this.label12.TabIndex = 2;
			this.label12.Text = "S&uffix:";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(12, 22);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(36, 13);
			this.label11.TabIndex = 0;
			this.label11.Text = "P&refix:";
			// 
			// tb_sample_topic
			// 
			this.tb_sample_topic.Location = new System.Drawing.Point(89, 170);
			this.tb_sample_topic.Name = "tb_sample_topic";
			this.tb_sample_topic.ReadOnly = true;
			this.tb_sample_topic.Size = new System.Drawing.Size(451, 20);
			this.tb_sample_topic.TabIndex = 9;
			this.toolTip1.SetToolTip(this.tb_sample_topic, "\"spBv1.0/group_id/message_type/node_id/device_id\"");
			// 
			// cb_include_branches
			// 
			this.cb_include_branches.AutoSize = true;
			this.cb_include_branches.Checked = true;
			this.cb_include_branches.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_include_branches.Location = new System.Drawing.Point(15, 144);
			this.cb_include_branches.Name = "cb_include_branches";
			this.cb_include_branches.Size = new System.Drawing.Size(108, 17);
			this.cb_include_branches.TabIndex = 6;
			this.cb_include_branches.Text = "Include &branches";
			this.cb_include_branches.UseVisualStyleBackColor = true;
			this.cb_include_branches.CheckedChanged += new System.EventHandler(this.cb_include_branches_CheckedChanged);
			// 
			// cb_include_server
			// 
			this.cb_include_server.AutoSize = true;
			this.cb_include_server.Checked = true;
			this.cb_include_server.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_include_server.Location = new System.Drawing.Point(15, 121);
			this.cb_include_server.Name = "cb_include_server";
			this.cb_include_server.Size = new System.Drawing.Size(214, 17);
			this.cb_include_server.TabIndex = 5;
			this.cb_include_server.Text = "Include s&ource server name (Device ID)";
			this.cb_include_server.UseVisualStyleBackColor = true;
			this.cb_include_server.CheckedChanged += new System.EventHandler(this.cb_include_server_CheckedChanged);
			// 
			// cb_include_computer
			// 
			this.cb_include_computer.AutoSize = true;
			this.cb_include_computer.Checked = true;
			this.cb_include_computer.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_include_computer.Location = new System.Drawing.Point(15, 98);
			this.cb_include_computer.Name = "cb_include_computer";
			this.cb_include_computer.Size = new System.Drawing.Size(186, 17);
			this.cb_include_computer.TabIndex = 4;
			this.cb_include_computer.Text = "Include &computer name (Node ID)";
			this.cb_include_computer.UseVisualStyleBackColor = true;
			this.cb_include_computer.CheckedChanged += new System.EventHandler(this.cb_include_computer_CheckedChanged);
			// 
			// tb_suffix
			// 
			this.tb_suffix.Location = new System.Drawing.Point(60, 45);
			this.tb_suffix.Name = "tb_suffix";
			this.tb_suffix.Size = new System.Drawing.Size(247, 20);
			this.tb_suffix.TabIndex = 3;
			this.tb_suffix.TextChanged += new System.EventHandler(this.tb_suffix_TextChanged);
			// 
			// tb_preffix
			// 
			this.tb_preffix.Location = new System.Drawing.Point(60, 19);
			this.tb_preffix.Name = "tb_preffix";
			this.tb_preffix.Size = new System.Drawing.Size(247, 20);
			this.tb_preffix.TabIndex = 1;
			this.tb_preffix.TextChanged += new System.EventHandler(this.tb_preffix_TextChanged);
			// 
			// tab_metric
			// 
			this.tab_metric.Controls.Add(this.num_max_item_age);
			this.tab_metric.Controls.Add(this.label15);
			this.tab_metric.Controls.Add(this.label10);
			this.tab_metric.Controls.Add(this.gb_item_property);
			this.tab_metric.Location = new System.Drawing.Point(4, 22);
			this.tab_metric.Name = "tab_metric";
			this.tab_metric.Padding = new System.Windows.Forms.Padding(3);
			this.tab_metric.Size = new System.Drawing.Size(560, 219);
			this.tab_metric.TabIndex = 3;
			this.tab_metric.Text = "Metric";
			this.tab_metric.UseVisualStyleBackColor = true;
			// 
			// num_max_item_age
			// 
			this.num_max_item_age.Enabled = false;
			this.num_max_item_age.Location = new System.Drawing.Point(107, 141);
			this.num_max_item_age.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.num_max_item_age.Name = "num_max_item_age";
			this.num_max_item_age.Size = new System.Drawing.Size(74, 20);
			this.num_max_item_age.TabIndex = 12;
			this.num_max_item_age.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.num_max_item_age.Value = new decimal(new int[] { 60, 0, 0, 0 });
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.Enabled = false;
			this.label15.Location = new System.Drawing.Point(187, 143);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(43, 13);
			this.label15.TabIndex = 3;
			this.label15.Text = "minutes";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Enabled = false;
			this.label10.Location = new System.Drawing.Point(7, 143);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(94, 13);
			this.label10.TabIndex = 1;
			this.label10.Text = "&Maximum item age";
			// 
			// gb_item_property
			// 
			this.gb_item_property.Controls.Add(this.label14);
			this.gb_item_property.Controls.Add(this.cb_item_server_name);
			this.gb_item_property.Controls.Add(this.cb_item_computer_name);
			this.gb_item_property.Controls.Add(this.rb_item_use_name);
			this.gb_item_property.Controls.Add(this.rb_item_use_id);
			this.gb_item_property.Location = new System.Drawing.Point(6, 6);
			this.gb_item_property.Name = "gb_item_property";
			this.gb_item_property.Size = new System.Drawing.Size(319, 128);
			this.gb_item_property.TabIndex = 0;
			this.gb_item_property.TabStop = false;
			this.gb_item_property.Text = "Item property";
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(6, 16);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(274, 13);
			this.label14.TabIndex = 0;
			this.label14.Text = "Name metric (property) includes the following information:";
			// 
			// cb_item_server_name
			// 
			this.cb_item_server_name.AutoSize = true;
			this.cb_item_server_name.Location = new System.Drawing.Point(9, 101);
			this.cb_item_server_name.Name = "cb_item_server_name";
			this.cb_item_server_name.Size = new System.Drawing.Size(109, 17);
			this.cb_item_server_name.TabIndex = 2;
			this.cb_item_server_name.Text = "O&PC server name";
			this.cb_item_server_name.UseVisualStyleBackColor = true;
			// 
			// cb_item_computer_name
			// 
			this.cb_item_computer_name.AutoSize = true;
			this.cb_item_computer_name.Location = new System.Drawing.Point(9, 78);
			this.cb_item_computer_name.Name = "cb_item_computer_name";
			this.cb_item_computer_name.Size = new System.Drawing.Size(100, 17);
			this.cb_item_computer_name.TabIndex = 1;
			this.cb_item_computer_name.Text = "&Computer name";
			this.cb_item_computer_name.UseVisualStyleBackColor = true;
			// 
			// rb_item_use_name
			// 
			this.rb_item_use_name.AutoSize = true;
			this.rb_item_use_name.Checked = true;
			this.rb_item_use_name.Location = new System.Drawing.Point(9, 55);
			this.rb_item_use_name.Name = "rb_item_use_name";
			this.rb_item_use_name.Size = new System.Drawing.Size(74, 17);
			this.rb_item_use_name.TabIndex = 4;
			this.rb_item_use_name.TabStop = true;
			this.rb_item_use_name.Text = "Item &name";
			this.rb_item_use_name.UseVisualStyleBackColor = true;
			this.rb_item_use_name.CheckedChanged += new System.EventHandler(this.rb_item_use_name_CheckedChanged);
			// 
			// rb_item_use_id
			// 
			this.rb_item_use_id.AutoSize = true;
			this.rb_item_use_id.Location = new System.Drawing.Point(9, 32);
			this.rb_item_use_id.Name = "rb_item_use_id";
			this.rb_item_use_id.Size = new System.Drawing.Size(59, 17);
			this.rb_item_use_id.TabIndex = 3;
			this.rb_item_use_id.Text = "Item I&D";
			this.rb_item_use_id.UseVisualStyleBackColor = true;
			this.rb_item_use_id.CheckedChanged += new System.EventHandler(this.rb_item_use_id_CheckedChanged);
			// 
			// tab_network
			// 
			this.tab_network.Controls.Add(this.lb_seconds);
			this.tab_network.Controls.Add(this.num_idle_timeout);
			this.tab_network.Controls.Add(this.cb_idle_reconnect);
			this.tab_network.Controls.Add(this.gb_verify_periodically);
			this.tab_network.Location = new System.Drawing.Point(4, 22);
			this.tab_network.Name = "tab_network";
			this.tab_network.Padding = new System.Windows.Forms.Padding(3);
			this.tab_network.Size = new System.Drawing.Size(560, 219);
			this.tab_network.TabIndex = 4;
			this.tab_network.Text = "Network";
			this.tab_network.UseVisualStyleBackColor = true;
			// 
			// lb_seconds
			// 
			this.lb_seconds.AutoSize = true;
			this.lb_seconds.Location = new System.Drawing.Point(465, 90);
			this.lb_seconds.Name = "lb_seconds";
			this.lb_seconds.Size = new System.Drawing.Size(47, 13);
			this.lb_seconds.TabIndex = 12;
			this.lb_seconds.Text = "seconds";
			// 
			// num_idle_timeout
			// 
			this.num_idle_timeout.Enabled = false;
			this.num_idle_timeout.Location = new System.Drawing.Point(385, 88);
			this.num_idle_timeout.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.num_idle_timeout.Name = "num_idle_timeout";
			this.num_idle_timeout.Size = new System.Drawing.Size(74, 20);
			this.num_idle_timeout.TabIndex = 13;
			this.num_idle_timeout.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.num_idle_timeout.Value = new decimal(new int[] { 120, 0, 0, 0 });
			this.num_idle_timeout.ValueChanged += new System.EventHandler(this.num_idle_timeout_ValueChanged);
			// 
			// cb_idle_reconnect
			// 
			this.cb_idle_reconnect.AutoSize = true;
			this.cb_idle_reconnect.Location = new System.Drawing.Point(6, 89);
			this.cb_idle_reconnect.Name = "cb_idle_reconnect";
			this.cb_idle_reconnect.Size = new System.Drawing.Size(383, 17);
			this.cb_idle_reconnect.TabIndex = 3;
			this.cb_idle_reconnect.Text = "&Reconnect when OPC Expert does not receive data updates from broker in ";
			this.cb_idle_reconnect.UseVisualStyleBackColor = true;
			this.cb_idle_reconnect.CheckedChanged += new System.EventHandler(this.cb_idle_reconnect_CheckedChanged);
			// 
			// gb_verify_periodically
			// 
			this.gb_verify_periodically.Controls.Add(this.num_ping_timeout);
			this.gb_verify_periodically.Controls.Add(this.label19);
			this.gb_verify_periodically.Controls.Add(this.label18);
			this.gb_verify_periodically.Controls.Add(this.label17);
			this.gb_verify_periodically.Controls.Add(this.num_last_contact);
			this.gb_verify_periodically.Controls.Add(this.label16);
			this.gb_verify_periodically.Controls.Add(this.cb_verify_periodically);
			this.gb_verify_periodically.Location = new System.Drawing.Point(6, 6);
			this.gb_verify_periodically.Name = "gb_verify_periodically";
			this.gb_verify_periodically.Size = new System.Drawing.Size(396, 77);
			this.gb_verify_periodically.TabIndex = 1;
			this.gb_verify_periodically.TabStop = false;
			this.gb_verify_periodically.Text = "                                                                        ";
			// 
			// num_ping_timeout
			// 
			this.num_ping_timeout.Location = new System.Drawing.Point(63, 48);
			this.num_ping_timeout.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.num_ping_timeout.Name = "num_ping_timeout";
			this.num_ping_timeout.Size = new System.Drawing.Size(74, 20);
			this.num_ping_timeout.TabIndex = 11;
			this.num_ping_timeout.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.num_ping_timeout.Value = new decimal(new int[] { 4, 0, 0, 0 });
			// 
			// label19
			// 
			this.label19.AutoSize = true;
			this.label19.Location = new System.Drawing.Point(143, 50);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(147, 13);
			this.label19.TabIndex = 10;
			this.label19.Text = "seconds for server to respond";
			// 
			// label18
			// 
			this.label18.AutoSize = true;
			this.label18.Location = new System.Drawing.Point(6, 50);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(59, 13);
			this.label18.TabIndex = 9;
			this.label18.Text = "&Wait up to ";
			// 
			// label17
			// 
			this.label17.AutoSize = true;
			this.label17.Location = new System.Drawing.Point(223, 25);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(47, 13);
			this.label17.TabIndex = 8;
			this.label17.Text = "seconds";
			// 
			// num_last_contact
			// 
			this.num_last_contact.Location = new System.Drawing.Point(143, 23);
			this.num_last_contact.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.num_last_contact.Name = "num_last_contact";
			this.num_last_contact.Size = new System.Drawing.Size(74, 20);
			this.num_last_contact.TabIndex = 7;
			this.num_last_contact.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.num_last_contact.Value = new decimal(new int[] { 10, 0, 0, 0 });
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.Location = new System.Drawing.Point(6, 25);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(131, 13);
			this.label16.TabIndex = 2;
			this.label16.Text = "C&heck at least once every";
			// 
			// cb_verify_periodically
			// 
			this.cb_verify_periodically.AutoSize = true;
			this.cb_verify_periodically.Checked = true;
			this.cb_verify_periodically.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_verify_periodically.Location = new System.Drawing.Point(6, 0);
			this.cb_verify_periodically.Name = "cb_verify_periodically";
			this.cb_verify_periodically.Size = new System.Drawing.Size(225, 17);
			this.cb_verify_periodically.TabIndex = 0;
			this.cb_verify_periodically.Text = "&Verify MQTT broker availability periodically";
			this.cb_verify_periodically.UseVisualStyleBackColor = true;
			this.cb_verify_periodically.CheckedChanged += new System.EventHandler(this.cb_verify_periodically_CheckedChanged);
			// 
			// tab_qos
			// 
			this.tab_qos.Controls.Add(this.gb_qos);
			this.tab_qos.Location = new System.Drawing.Point(4, 22);
			this.tab_qos.Name = "tab_qos";
			this.tab_qos.Padding = new System.Windows.Forms.Padding(3);
			this.tab_qos.Size = new System.Drawing.Size(560, 219);
			this.tab_qos.TabIndex = 5;
			this.tab_qos.Text = "Quality of Service";
			this.tab_qos.UseVisualStyleBackColor = true;
			// 
			// gb_qos
			// 
			this.gb_qos.Controls.Add(this.cb_qos_publish);
			this.gb_qos.Controls.Add(this.cb_qos_subscribe);
			this.gb_qos.Controls.Add(this.label22);
			this.gb_qos.Controls.Add(this.label23);
			this.gb_qos.Controls.Add(this.label24);
			this.gb_qos.Controls.Add(this.cb_qos_birth);
			this.gb_qos.Location = new System.Drawing.Point(6, 6);
			this.gb_qos.Name = "gb_qos";
			this.gb_qos.Size = new System.Drawing.Size(154, 110);
			this.gb_qos.TabIndex = 6;
			this.gb_qos.TabStop = false;
			this.gb_qos.Text = "Services";
			// 
			// cb_qos_publish
			// 
			this.cb_qos_publish.FormattingEnabled = true;
			this.cb_qos_publish.Location = new System.Drawing.Point(94, 22);
			this.cb_qos_publish.Name = "cb_qos_publish";
			this.cb_qos_publish.Size = new System.Drawing.Size(51, 21);
			this.cb_qos_publish.TabIndex = 0;
			// 
			// cb_qos_subscribe
			// 
			this.cb_qos_subscribe.FormattingEnabled = true;
			this.cb_qos_subscribe.Location = new System.Drawing.Point(94, 75);
			this.cb_qos_subscribe.Name = "cb_qos_subscribe";
			this.cb_qos_subscribe.Size = new System.Drawing.Size(51, 21);
			this.cb_qos_subscribe.TabIndex = 4;
			this.cb_qos_subscribe.SelectedIndexChanged += new System.EventHandler(this.cb_qos_subscribe_SelectedIndexChanged);
			// 
			// label22
			// 
			this.label22.AutoSize = true;
			this.label22.Location = new System.Drawing.Point(6, 25);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(58, 13);
			this.label22.TabIndex = 1;
			this.label22.Text = "Publishing:";
			// 
			// label23
			// 
			this.label23.AutoSize = true;
			this.label23.Location = new System.Drawing.Point(6, 78);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(65, 13);
			this.label23.TabIndex = 2;
			this.label23.Text = "Subscribing:";
			// 
			// label24
			// 
			this.label24.AutoSize = true;
			this.label24.Location = new System.Drawing.Point(6, 51);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(80, 13);
			this.label24.TabIndex = 3;
			this.label24.Text = "Birth certificate:";
			// 
			// cb_qos_birth
			// 
			this.cb_qos_birth.FormattingEnabled = true;
			this.cb_qos_birth.Location = new System.Drawing.Point(94, 48);
			this.cb_qos_birth.Name = "cb_qos_birth";
			this.cb_qos_birth.Size = new System.Drawing.Size(51, 21);
			this.cb_qos_birth.TabIndex = 5;
			// 
			// AddMqttServer
			// 
			this.AcceptButton = this.btn_Ok;
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(592, 303);
			this.Controls.Add(this.tab_control);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.btn_Cancel);
			this.Controls.Add(this.btn_Ok);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.Name = "AddMqttServer";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add MQTT Server";
			this.Load += new System.EventHandler(this.AddDAServer_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.AddMqttServer_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.AddMqttServer_DragEnter);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.AddMqttServer_DragOver);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AddMqttServer_KeyDown);
			this.tab_control.ResumeLayout(false);
			this.tab_properties.ResumeLayout(false);
			this.tab_properties.PerformLayout();
			this.gb_test_connection.ResumeLayout(false);
			this.gb_authenticate.ResumeLayout(false);
			this.gb_authenticate.PerformLayout();
			this.tab_options.ResumeLayout(false);
			this.tab_options.PerformLayout();
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_keep_alive)).EndInit();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_buffer_total)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_data_per)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_update_rate)).EndInit();
			this.tab_topic_creation.ResumeLayout(false);
			this.gb_topic_creation.ResumeLayout(false);
			this.gb_topic_creation.PerformLayout();
			this.tab_metric.ResumeLayout(false);
			this.tab_metric.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.num_max_item_age)).EndInit();
			this.gb_item_property.ResumeLayout(false);
			this.gb_item_property.PerformLayout();
			this.tab_network.ResumeLayout(false);
			this.tab_network.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.num_idle_timeout)).EndInit();
			this.gb_verify_periodically.ResumeLayout(false);
			this.gb_verify_periodically.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.num_ping_timeout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.num_last_contact)).EndInit();
			this.tab_qos.ResumeLayout(false);
			this.gb_qos.ResumeLayout(false);
			this.gb_qos.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Button btn_Cancel;
		private System.Windows.Forms.Button btn_Ok;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TextBox tb_Password;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox tb_Username;
		private System.Windows.Forms.Label lb_computer;
		private System.Windows.Forms.ComboBox cmb_URL;
		private System.Windows.Forms.CheckBox cb_TLS;
		private System.Windows.Forms.Label lb_port;
		private System.Windows.Forms.TabControl tab_control;
		private System.Windows.Forms.TabPage tab_properties;
		private System.Windows.Forms.GroupBox gb_test_connection;
		private System.Windows.Forms.Button btn_topic_test;
		private System.Windows.Forms.Button btn_connect_test;
		private System.Windows.Forms.GroupBox gb_authenticate;
		private System.Windows.Forms.TextBox tb_certificate;
		private System.Windows.Forms.TabPage tab_options;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown nud_data_per;
		private System.Windows.Forms.NumericUpDown nud_update_rate;
		private System.Windows.Forms.CheckBox cb_enable_buffer;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.NumericUpDown nud_buffer_total;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Button btn_certificate_browse;
		private System.Windows.Forms.ComboBox cmb_port;
		private System.Windows.Forms.CheckBox cb_certificate;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tb_label;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button btn_show_password;
		private System.Windows.Forms.TabPage tab_topic_creation;
		private System.Windows.Forms.GroupBox gb_topic_creation;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox tb_sample_topic;
		private System.Windows.Forms.CheckBox cb_include_branches;
		private System.Windows.Forms.CheckBox cb_include_server;
		private System.Windows.Forms.CheckBox cb_include_computer;
		private System.Windows.Forms.TextBox tb_suffix;
		private System.Windows.Forms.TextBox tb_preffix;
		private System.Windows.Forms.TabPage tab_metric;
		private System.Windows.Forms.GroupBox gb_item_property;
		private System.Windows.Forms.CheckBox cb_item_server_name;
		private System.Windows.Forms.CheckBox cb_item_computer_name;
		private System.Windows.Forms.RadioButton rb_item_use_name;
		private System.Windows.Forms.RadioButton rb_item_use_id;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.CheckBox cb_sparkplugb;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.TabPage tab_network;
		private System.Windows.Forms.CheckBox cb_verify_periodically;
		private System.Windows.Forms.GroupBox gb_verify_periodically;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label lb_seconds;
		private System.Windows.Forms.NumericUpDown num_idle_timeout;
		private System.Windows.Forms.CheckBox cb_idle_reconnect;
		private System.Windows.Forms.NumericUpDown num_ping_timeout;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.NumericUpDown num_last_contact;
		private System.Windows.Forms.NumericUpDown num_max_item_age;
		private System.Windows.Forms.TabPage tab_qos;
		private System.Windows.Forms.ComboBox cb_qos_subscribe;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.ComboBox cb_qos_publish;
		private System.Windows.Forms.ComboBox cb_qos_birth;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Label lb_client_id;
		private System.Windows.Forms.TextBox tb_clientID;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.NumericUpDown nud_keep_alive;
		private System.Windows.Forms.GroupBox gb_qos;
		private System.Windows.Forms.CheckBox cb_enable_subscriber_write;
		private System.Windows.Forms.Label label26;
		private System.Windows.Forms.TextBox tb_group;
		private System.Windows.Forms.Label label1;
	}
}
