namespace ExpertModals
{
    partial class MqttBrokerTabControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.tab_control = new System.Windows.Forms.TabControl();
            this.tab_options = new System.Windows.Forms.TabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tb_Password = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.tb_Username = new System.Windows.Forms.TextBox();
            this.btn_certificate_browse = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.tb_certificate_path = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cb_retain_topics_disk = new System.Windows.Forms.CheckBox();
            this.cb_retain_packet_disk = new System.Windows.Forms.CheckBox();
            this.cmb_tls_port = new System.Windows.Forms.ComboBox();
            this.cb_accept_certificates = new System.Windows.Forms.CheckBox();
            this.cmb_tcp_port = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.gb_store_forward = new System.Windows.Forms.GroupBox();
            this.num_burst_rate = new System.Windows.Forms.NumericUpDown();
            this.label10 = new System.Windows.Forms.Label();
            this.cb_store_and_forward = new System.Windows.Forms.CheckBox();
            this.tab_advanced = new System.Windows.Forms.TabPage();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.cb_populate_items = new System.Windows.Forms.CheckBox();
            this.cb_add_prefix = new System.Windows.Forms.CheckBox();
            this.cb_publish_diagnostics = new System.Windows.Forms.CheckBox();
            this.tb_topic_prefix = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.num_streamread_timeout = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.num_connection_timeout = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.num_qos_timeout = new System.Windows.Forms.NumericUpDown();
            this.num_streamwrite_timeout = new System.Windows.Forms.NumericUpDown();
            this.tab_source = new System.Windows.Forms.TabPage();
            this.btn_add_source_broker = new System.Windows.Forms.Button();
            this.btn_edit_source_broker = new System.Windows.Forms.Button();
            this.btn_delete_source_broker = new System.Windows.Forms.Button();
            this.lb_source_brokers = new System.Windows.Forms.ListBox();
            this.tab_destination = new System.Windows.Forms.TabPage();
            this.btn_add_destination_broker = new System.Windows.Forms.Button();
            this.btn_edit_destination_broker = new System.Windows.Forms.Button();
            this.btn_delete_destination_broker = new System.Windows.Forms.Button();
            this.lb_destination_brokers = new System.Windows.Forms.ListBox();
            this.tab_control.SuspendLayout();
            this.tab_options.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.gb_store_forward.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.num_burst_rate)).BeginInit();
            this.tab_advanced.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.num_streamread_timeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.num_connection_timeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.num_qos_timeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.num_streamwrite_timeout)).BeginInit();
            this.tab_source.SuspendLayout();
            this.tab_destination.SuspendLayout();
            this.SuspendLayout();
            // 
            // tab_control
            // 
            this.tab_control.Controls.Add(this.tab_options);
            this.tab_control.Controls.Add(this.tabPage2);
            this.tab_control.Controls.Add(this.tab_advanced);
            this.tab_control.Controls.Add(this.tab_source);
            this.tab_control.Controls.Add(this.tab_destination);
            this.tab_control.Location = new System.Drawing.Point(5, 6);
            this.tab_control.Name = "tab_control";
            this.tab_control.SelectedIndex = 0;
            this.tab_control.Size = new System.Drawing.Size(553, 241);
            this.tab_control.TabIndex = 0;
            this.tab_control.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tab_control_MouseDoubleClick);
            // 
            // tab_options
            // 
            this.tab_options.Controls.Add(this.groupBox3);
            this.tab_options.Controls.Add(this.groupBox2);
            this.tab_options.Location = new System.Drawing.Point(4, 22);
            this.tab_options.Name = "tab_options";
            this.tab_options.Padding = new System.Windows.Forms.Padding(3);
            this.tab_options.Size = new System.Drawing.Size(545, 215);
            this.tab_options.TabIndex = 0;
            this.tab_options.Text = "Options";
            this.tab_options.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.tb_Password);
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.tb_Username);
            this.groupBox3.Controls.Add(this.btn_certificate_browse);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.tb_certificate_path);
            this.groupBox3.Location = new System.Drawing.Point(6, 109);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(533, 100);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Authentication";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 22);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(58, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "&Username:";
            // 
            // tb_Password
            // 
            this.tb_Password.Location = new System.Drawing.Point(69, 45);
            this.tb_Password.Name = "tb_Password";
            this.tb_Password.Size = new System.Drawing.Size(257, 20);
            this.tb_Password.TabIndex = 3;
            this.tb_Password.UseSystemPasswordChar = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(6, 48);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(56, 13);
            this.label9.TabIndex = 2;
            this.label9.Text = "&Password:";
            // 
            // tb_Username
            // 
            this.tb_Username.Location = new System.Drawing.Point(69, 19);
            this.tb_Username.Name = "tb_Username";
            this.tb_Username.Size = new System.Drawing.Size(257, 20);
            this.tb_Username.TabIndex = 1;
            // 
            // btn_certificate_browse
            // 
            this.btn_certificate_browse.Enabled = false;
            this.btn_certificate_browse.Location = new System.Drawing.Point(482, 69);
            this.btn_certificate_browse.Name = "btn_certificate_browse";
            this.btn_certificate_browse.Size = new System.Drawing.Size(37, 23);
            this.btn_certificate_browse.TabIndex = 6;
            this.btn_certificate_browse.Text = "...";
            this.btn_certificate_browse.UseVisualStyleBackColor = true;
            this.btn_certificate_browse.Click += new System.EventHandler(this.btn_certificate_browse_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 74);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(57, 13);
            this.label7.TabIndex = 4;
            this.label7.Text = "Certi&ficate:";
            // 
            // tb_certificate_path
            // 
            this.tb_certificate_path.Location = new System.Drawing.Point(69, 71);
            this.tb_certificate_path.Name = "tb_certificate_path";
            this.tb_certificate_path.Size = new System.Drawing.Size(407, 20);
            this.tb_certificate_path.TabIndex = 5;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.cb_retain_topics_disk);
            this.groupBox2.Controls.Add(this.cb_retain_packet_disk);
            this.groupBox2.Controls.Add(this.cmb_tls_port);
            this.groupBox2.Controls.Add(this.cb_accept_certificates);
            this.groupBox2.Controls.Add(this.cmb_tcp_port);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Location = new System.Drawing.Point(6, 9);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(374, 94);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Connection";
            // 
            // cb_retain_topics_disk
            // 
            this.cb_retain_topics_disk.AutoSize = true;
            this.cb_retain_topics_disk.Location = new System.Drawing.Point(204, 63);
            this.cb_retain_topics_disk.Name = "cb_retain_topics_disk";
            this.cb_retain_topics_disk.Size = new System.Drawing.Size(122, 17);
            this.cb_retain_topics_disk.TabIndex = 6;
            this.cb_retain_topics_disk.Text = "Retain &topics to disk";
            this.cb_retain_topics_disk.UseVisualStyleBackColor = true;
            // 
            // cb_retain_packet_disk
            // 
            this.cb_retain_packet_disk.AutoSize = true;
            this.cb_retain_packet_disk.Location = new System.Drawing.Point(204, 40);
            this.cb_retain_packet_disk.Name = "cb_retain_packet_disk";
            this.cb_retain_packet_disk.Size = new System.Drawing.Size(127, 17);
            this.cb_retain_packet_disk.TabIndex = 5;
            this.cb_retain_packet_disk.Text = "R&etain packet to disk";
            this.cb_retain_packet_disk.UseVisualStyleBackColor = true;
            // 
            // cmb_tls_port
            // 
            this.cmb_tls_port.FormattingEnabled = true;
            this.cmb_tls_port.Location = new System.Drawing.Point(64, 46);
            this.cmb_tls_port.Name = "cmb_tls_port";
            this.cmb_tls_port.Size = new System.Drawing.Size(107, 21);
            this.cmb_tls_port.TabIndex = 4;
            this.cmb_tls_port.TextChanged += new System.EventHandler(this.cmb_tls_port_TextChanged);
            // 
            // cb_accept_certificates
            // 
            this.cb_accept_certificates.AutoSize = true;
            this.cb_accept_certificates.Location = new System.Drawing.Point(204, 17);
            this.cb_accept_certificates.Name = "cb_accept_certificates";
            this.cb_accept_certificates.Size = new System.Drawing.Size(161, 17);
            this.cb_accept_certificates.TabIndex = 2;
            this.cb_accept_certificates.Text = "&Auto accept new certificates";
            this.cb_accept_certificates.UseVisualStyleBackColor = true;
            // 
            // cmb_tcp_port
            // 
            this.cmb_tcp_port.FormattingEnabled = true;
            this.cmb_tcp_port.Location = new System.Drawing.Point(64, 19);
            this.cmb_tcp_port.Name = "cmb_tcp_port";
            this.cmb_tcp_port.Size = new System.Drawing.Size(107, 21);
            this.cmb_tcp_port.TabIndex = 1;
            this.cmb_tcp_port.TextChanged += new System.EventHandler(this.cmb_tcp_port_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 22);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(52, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "TCP port:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 49);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(51, 13);
            this.label5.TabIndex = 3;
            this.label5.Text = "TLS port:";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.gb_store_forward);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(545, 215);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Buffer";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // gb_store_forward
            // 
            this.gb_store_forward.Controls.Add(this.num_burst_rate);
            this.gb_store_forward.Controls.Add(this.label10);
            this.gb_store_forward.Controls.Add(this.cb_store_and_forward);
            this.gb_store_forward.Location = new System.Drawing.Point(6, 9);
            this.gb_store_forward.Name = "gb_store_forward";
            this.gb_store_forward.Size = new System.Drawing.Size(267, 83);
            this.gb_store_forward.TabIndex = 0;
            this.gb_store_forward.TabStop = false;
            this.gb_store_forward.Text = "                                  ";
            // 
            // num_burst_rate
            // 
            this.num_burst_rate.Location = new System.Drawing.Point(176, 18);
            this.num_burst_rate.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.num_burst_rate.Name = "num_burst_rate";
            this.num_burst_rate.Size = new System.Drawing.Size(77, 20);
            this.num_burst_rate.TabIndex = 2;
            this.num_burst_rate.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 20);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(164, 13);
            this.label10.TabIndex = 1;
            this.label10.Text = "&Burst rate (messages per second)";
            // 
            // cb_store_and_forward
            // 
            this.cb_store_and_forward.AutoSize = true;
            this.cb_store_and_forward.Checked = true;
            this.cb_store_and_forward.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_store_and_forward.Location = new System.Drawing.Point(6, 0);
            this.cb_store_and_forward.Name = "cb_store_and_forward";
            this.cb_store_and_forward.Size = new System.Drawing.Size(110, 17);
            this.cb_store_and_forward.TabIndex = 0;
            this.cb_store_and_forward.Text = "&Store and forward";
            this.cb_store_and_forward.UseVisualStyleBackColor = true;
            this.cb_store_and_forward.CheckedChanged += new System.EventHandler(this.cb_store_and_forward_CheckedChanged);
            // 
            // tab_advanced
            // 
            this.tab_advanced.Controls.Add(this.groupBox4);
            this.tab_advanced.Controls.Add(this.groupBox1);
            this.tab_advanced.Location = new System.Drawing.Point(4, 22);
            this.tab_advanced.Name = "tab_advanced";
            this.tab_advanced.Padding = new System.Windows.Forms.Padding(3);
            this.tab_advanced.Size = new System.Drawing.Size(545, 215);
            this.tab_advanced.TabIndex = 2;
            this.tab_advanced.Text = "Advanced";
            this.tab_advanced.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.cb_populate_items);
            this.groupBox4.Controls.Add(this.cb_add_prefix);
            this.groupBox4.Controls.Add(this.cb_publish_diagnostics);
            this.groupBox4.Controls.Add(this.tb_topic_prefix);
            this.groupBox4.Location = new System.Drawing.Point(310, 6);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(229, 138);
            this.groupBox4.TabIndex = 0;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Advanced";
            // 
            // cb_populate_items
            // 
            this.cb_populate_items.AutoSize = true;
            this.cb_populate_items.Location = new System.Drawing.Point(6, 65);
            this.cb_populate_items.Name = "cb_populate_items";
            this.cb_populate_items.Size = new System.Drawing.Size(121, 17);
            this.cb_populate_items.TabIndex = 3;
            this.cb_populate_items.Text = "&Populate OPC Items";
            this.cb_populate_items.UseVisualStyleBackColor = true;
            // 
            // cb_add_prefix
            // 
            this.cb_add_prefix.AutoSize = true;
            this.cb_add_prefix.Location = new System.Drawing.Point(6, 19);
            this.cb_add_prefix.Name = "cb_add_prefix";
            this.cb_add_prefix.Size = new System.Drawing.Size(99, 17);
            this.cb_add_prefix.TabIndex = 0;
            this.cb_add_prefix.Text = "&Add topic prefix";
            this.cb_add_prefix.UseVisualStyleBackColor = true;
            // 
            // cb_publish_diagnostics
            // 
            this.cb_publish_diagnostics.AutoSize = true;
            this.cb_publish_diagnostics.Location = new System.Drawing.Point(6, 42);
            this.cb_publish_diagnostics.Name = "cb_publish_diagnostics";
            this.cb_publish_diagnostics.Size = new System.Drawing.Size(152, 17);
            this.cb_publish_diagnostics.TabIndex = 2;
            this.cb_publish_diagnostics.Text = "&Publish diagnostics ($SYS)";
            this.cb_publish_diagnostics.UseVisualStyleBackColor = true;
            // 
            // tb_topic_prefix
            // 
            this.tb_topic_prefix.Location = new System.Drawing.Point(111, 18);
            this.tb_topic_prefix.Name = "tb_topic_prefix";
            this.tb_topic_prefix.Size = new System.Drawing.Size(112, 20);
            this.tb_topic_prefix.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.num_streamread_timeout);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.num_connection_timeout);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.num_qos_timeout);
            this.groupBox1.Controls.Add(this.num_streamwrite_timeout);
            this.groupBox1.Location = new System.Drawing.Point(6, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(297, 138);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Timeouts";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 103);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(163, 13);
            this.label6.TabIndex = 6;
            this.label6.Text = "Streamrea&d timeout (milliseconds)";
            // 
            // num_streamread_timeout
            // 
            this.num_streamread_timeout.Location = new System.Drawing.Point(204, 101);
            this.num_streamread_timeout.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.num_streamread_timeout.Name = "num_streamread_timeout";
            this.num_streamread_timeout.Size = new System.Drawing.Size(77, 20);
            this.num_streamread_timeout.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 51);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(163, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Con&nection timeout (milliseconds)";
            // 
            // num_connection_timeout
            // 
            this.num_connection_timeout.Location = new System.Drawing.Point(204, 49);
            this.num_connection_timeout.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.num_connection_timeout.Name = "num_connection_timeout";
            this.num_connection_timeout.Size = new System.Drawing.Size(77, 20);
            this.num_connection_timeout.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 77);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(164, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "St&reamwrite timeout (milliseconds)";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.CausesValidation = false;
            this.label1.Location = new System.Drawing.Point(6, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(192, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Quality of Service timeout (milliseconds)";
            // 
            // num_qos_timeout
            // 
            this.num_qos_timeout.Location = new System.Drawing.Point(204, 23);
            this.num_qos_timeout.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.num_qos_timeout.Name = "num_qos_timeout";
            this.num_qos_timeout.Size = new System.Drawing.Size(77, 20);
            this.num_qos_timeout.TabIndex = 1;
            // 
            // num_streamwrite_timeout
            // 
            this.num_streamwrite_timeout.Location = new System.Drawing.Point(204, 75);
            this.num_streamwrite_timeout.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.num_streamwrite_timeout.Name = "num_streamwrite_timeout";
            this.num_streamwrite_timeout.Size = new System.Drawing.Size(77, 20);
            this.num_streamwrite_timeout.TabIndex = 5;
            // 
            // tab_source
            // 
            this.tab_source.Controls.Add(this.btn_add_source_broker);
            this.tab_source.Controls.Add(this.btn_edit_source_broker);
            this.tab_source.Controls.Add(this.btn_delete_source_broker);
            this.tab_source.Controls.Add(this.lb_source_brokers);
            this.tab_source.Location = new System.Drawing.Point(4, 22);
            this.tab_source.Name = "tab_source";
            this.tab_source.Padding = new System.Windows.Forms.Padding(3);
            this.tab_source.Size = new System.Drawing.Size(545, 215);
            this.tab_source.TabIndex = 3;
            this.tab_source.Text = "Source Brokers";
            this.tab_source.UseVisualStyleBackColor = true;
            // 
            // btn_add_source_broker
            // 
            this.btn_add_source_broker.Location = new System.Drawing.Point(140, 172);
            this.btn_add_source_broker.Name = "btn_add_source_broker";
            this.btn_add_source_broker.Size = new System.Drawing.Size(75, 23);
            this.btn_add_source_broker.TabIndex = 1;
            this.btn_add_source_broker.Text = "&Add";
            this.btn_add_source_broker.UseVisualStyleBackColor = true;
            this.btn_add_source_broker.Click += new System.EventHandler(this.btn_add_source_broker_Click);
            // 
            // btn_edit_source_broker
            // 
            this.btn_edit_source_broker.Location = new System.Drawing.Point(221, 172);
            this.btn_edit_source_broker.Name = "btn_edit_source_broker";
            this.btn_edit_source_broker.Size = new System.Drawing.Size(75, 23);
            this.btn_edit_source_broker.TabIndex = 2;
            this.btn_edit_source_broker.Text = "&Edit";
            this.btn_edit_source_broker.UseVisualStyleBackColor = true;
            this.btn_edit_source_broker.Click += new System.EventHandler(this.btn_edit_source_broker_Click);
            // 
            // btn_delete_source_broker
            // 
            this.btn_delete_source_broker.Location = new System.Drawing.Point(302, 172);
            this.btn_delete_source_broker.Name = "btn_delete_source_broker";
            this.btn_delete_source_broker.Size = new System.Drawing.Size(75, 23);
            this.btn_delete_source_broker.TabIndex = 3;
            this.btn_delete_source_broker.Text = "&Delete";
            this.btn_delete_source_broker.UseVisualStyleBackColor = true;
            this.btn_delete_source_broker.Click += new System.EventHandler(this.btn_delete_source_broker_Click);
            // 
            // lb_source_brokers
            // 
            this.lb_source_brokers.FormattingEnabled = true;
            this.lb_source_brokers.Location = new System.Drawing.Point(6, 6);
            this.lb_source_brokers.Name = "lb_source_brokers";
            this.lb_source_brokers.Size = new System.Drawing.Size(371, 160);
            this.lb_source_brokers.TabIndex = 0;
            this.lb_source_brokers.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lb_source_brokers_MouseDoubleClick);
            // 
            // tab_destination
            // 
            this.tab_destination.Controls.Add(this.btn_add_destination_broker);
            this.tab_destination.Controls.Add(this.btn_edit_destination_broker);
            this.tab_destination.Controls.Add(this.btn_delete_destination_broker);
            this.tab_destination.Controls.Add(this.lb_destination_brokers);
            this.tab_destination.Location = new System.Drawing.Point(4, 22);
            this.tab_destination.Name = "tab_destination";
            this.tab_destination.Padding = new System.Windows.Forms.Padding(3);
            this.tab_destination.Size = new System.Drawing.Size(545, 215);
            this.tab_destination.TabIndex = 4;
            this.tab_destination.Text = "Destination Brokers";
            this.tab_destination.UseVisualStyleBackColor = true;
            // 
            // btn_add_destination_broker
            // 
            this.btn_add_destination_broker.Location = new System.Drawing.Point(140, 172);
            this.btn_add_destination_broker.Name = "btn_add_destination_broker";
            this.btn_add_destination_broker.Size = new System.Drawing.Size(75, 23);
            this.btn_add_destination_broker.TabIndex = 1;
            this.btn_add_destination_broker.Text = "&Add";
            this.btn_add_destination_broker.UseVisualStyleBackColor = true;
            this.btn_add_destination_broker.Click += new System.EventHandler(this.btn_add_destination_broker_Click);
            // 
            // btn_edit_destination_broker
            // 
            this.btn_edit_destination_broker.Location = new System.Drawing.Point(221, 172);
            this.btn_edit_destination_broker.Name = "btn_edit_destination_broker";
            this.btn_edit_destination_broker.Size = new System.Drawing.Size(75, 23);
            this.btn_edit_destination_broker.TabIndex = 2;
            this.btn_edit_destination_broker.Text = "&Edit";
            this.btn_edit_destination_broker.UseVisualStyleBackColor = true;
            this.btn_edit_destination_broker.Click += new System.EventHandler(this.btn_edit_destination_broker_Click);
            // 
            // btn_delete_destination_broker
            // 
            this.btn_delete_destination_broker.Location = new System.Drawing.Point(302, 172);
            this.btn_delete_destination_broker.Name = "btn_delete_destination_broker";
            this.btn_delete_destination_broker.Size = new System.Drawing.Size(75, 23);
            this.btn_delete_destination_broker.TabIndex = 3;
            this.btn_delete_destination_broker.Text = "&Delete";
            this.btn_delete_destination_broker.UseVisualStyleBackColor = true;
            this.btn_delete_destination_broker.Click += new System.EventHandler(this.btn_delete_destination_broker_Click);
            // 
            // lb_destination_brokers
            // 
            this.lb_destination_brokers.FormattingEnabled = true;
            this.lb_destination_brokers.Location = new System.Drawing.Point(6, 6);
            this.lb_destination_brokers.Name = "lb_destination_brokers";
            this.lb_destination_brokers.Size = new System.Drawing.Size(371, 160);
            this.lb_destination_brokers.TabIndex = 0;
            this.lb_destination_brokers.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lb_destination_brokers_MouseDoubleClick);
            // 
            // MqttBrokerTabControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tab_control);
            this.Name = "MqttBrokerTabControl";
            this.Size = new System.Drawing.Size(561, 251);
            this.Load += new System.EventHandler(this.MqttBrokerTabControl_Load);
            this.tab_control.ResumeLayout(false);
            this.tab_options.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.gb_store_forward.ResumeLayout(false);
            this.gb_store_forward.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.num_burst_rate)).EndInit();
            this.tab_advanced.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.num_streamread_timeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.num_connection_timeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.num_qos_timeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.num_streamwrite_timeout)).EndInit();
            this.tab_source.ResumeLayout(false);
            this.tab_destination.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tab_control;
        private System.Windows.Forms.TabPage tab_options;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox tb_Password;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tb_Username;
        private System.Windows.Forms.Button btn_certificate_browse;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tb_certificate_path;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox cb_retain_topics_disk;
        private System.Windows.Forms.CheckBox cb_retain_packet_disk;
        private System.Windows.Forms.ComboBox cmb_tls_port;
        private System.Windows.Forms.CheckBox cb_accept_certificates;
        private System.Windows.Forms.ComboBox cmb_tcp_port;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.GroupBox gb_store_forward;
        private System.Windows.Forms.NumericUpDown num_burst_rate;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox cb_store_and_forward;
        private System.Windows.Forms.TabPage tab_advanced;
        private System.Windows.Forms.CheckBox cb_publish_diagnostics;
        private System.Windows.Forms.CheckBox cb_add_prefix;
        private System.Windows.Forms.TextBox tb_topic_prefix;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown num_streamread_timeout;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown num_connection_timeout;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown num_qos_timeout;
        private System.Windows.Forms.NumericUpDown num_streamwrite_timeout;
        private System.Windows.Forms.TabPage tab_source;
        private System.Windows.Forms.Button btn_add_source_broker;
        private System.Windows.Forms.Button btn_edit_source_broker;
        private System.Windows.Forms.Button btn_delete_source_broker;
        private System.Windows.Forms.ListBox lb_source_brokers;
        private System.Windows.Forms.TabPage tab_destination;
        private System.Windows.Forms.Button btn_add_destination_broker;
        private System.Windows.Forms.Button btn_edit_destination_broker;
        private System.Windows.Forms.Button btn_delete_destination_broker;
        private System.Windows.Forms.ListBox lb_destination_brokers;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.CheckBox cb_populate_items;
    }
}
