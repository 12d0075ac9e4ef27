namespace Expert_Server_Configuration
{
    partial class ServerConfiguration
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerConfiguration));
            this.tb_Control = new System.Windows.Forms.TabControl();
            this.tab_General = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.nud_ReconnectTime = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.gb_location = new System.Windows.Forms.GroupBox();
            this.btn_DefaultPort = new System.Windows.Forms.Button();
            this.mtb_PortNumber = new System.Windows.Forms.MaskedTextBox();
            this.lbl_Port = new System.Windows.Forms.Label();
            this.lbl_Hostname = new System.Windows.Forms.Label();
            this.tb_hostname = new System.Windows.Forms.TextBox();
            this.tab_Identity = new System.Windows.Forms.TabPage();
            this.gb_ConnectAs = new System.Windows.Forms.GroupBox();
            this.tb_Password = new System.Windows.Forms.TextBox();
            this.tb_User = new System.Windows.Forms.TextBox();
            this.lbl_Password = new System.Windows.Forms.Label();
            this.lbl_Username = new System.Windows.Forms.Label();
            this.rb_LaunchingUser = new System.Windows.Forms.RadioButton();
            this.rb_ThisUser = new System.Windows.Forms.RadioButton();
            this.rb_InteractiveUser = new System.Windows.Forms.RadioButton();
            this.rb_Anonymous = new System.Windows.Forms.RadioButton();
            this.tab_Connection = new System.Windows.Forms.TabPage();
            this.gb_Uncertain = new System.Windows.Forms.GroupBox();
            this.pServerMonitor = new System.Windows.Forms.Panel();
            this.nud_ServerRespondRate = new System.Windows.Forms.NumericUpDown();
            this.nud_ServerSleepRate = new System.Windows.Forms.NumericUpDown();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.cbServerMonitor = new System.Windows.Forms.CheckBox();
            this.btn_Test = new System.Windows.Forms.Button();
            this.btn_OK = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_startstop = new System.Windows.Forms.Button();
            this.gb_Status = new System.Windows.Forms.GroupBox();
            this.tb_ServerInfo = new System.Windows.Forms.TextBox();
            this.tt_Helper = new System.Windows.Forms.ToolTip(this.components);
            this.tb_Control.SuspendLayout();
            this.tab_General.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ReconnectTime)).BeginInit();
            this.gb_location.SuspendLayout();
            this.tab_Identity.SuspendLayout();
            this.gb_ConnectAs.SuspendLayout();
            this.tab_Connection.SuspendLayout();
            this.pServerMonitor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ServerRespondRate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ServerSleepRate)).BeginInit();
            this.gb_Status.SuspendLayout();
            this.SuspendLayout();
            // 
            // tb_Control
            // 
            this.tb_Control.Controls.Add(this.tab_General);
            this.tb_Control.Controls.Add(this.tab_Identity);
            this.tb_Control.Controls.Add(this.tab_Connection);
            this.tb_Control.Location = new System.Drawing.Point(0, 0);
            this.tb_Control.Name = "tb_Control";
            this.tb_Control.SelectedIndex = 0;
            this.tb_Control.Size = new System.Drawing.Size(420, 174);
            this.tb_Control.TabIndex = 0;
            // 
            // tab_General
            // 
            this.tab_General.Controls.Add(this.groupBox2);
            this.tab_General.Controls.Add(this.gb_location);
            this.tab_General.Location = new System.Drawing.Point(4, 22);
            this.tab_General.Name = "tab_General";
            this.tab_General.Padding = new System.Windows.Forms.Padding(3);
            this.tab_General.Size = new System.Drawing.Size(412, 148);
            this.tab_General.TabIndex = 0;
            this.tab_General.Text = "General";
            this.tab_General.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.Color.Transparent;
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.nud_ReconnectTime);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Location = new System.Drawing.Point(8, 94);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(372, 50);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "When tunnelled connections fail:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Wait:";
            // 
            // nud_ReconnectTime
            // 
            this.nud_ReconnectTime.Location = new System.Drawing.Point(44, 18);
            this.nud_ReconnectTime.Maximum = new decimal(new int[] {
            3600,
            0,
            0,
            0});
            this.nud_ReconnectTime.Name = "nud_ReconnectTime";
            this.nud_ReconnectTime.Size = new System.Drawing.Size(50, 20);
            this.nud_ReconnectTime.TabIndex = 7;
            this.nud_ReconnectTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_ReconnectTime.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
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
            // gb_location
            // 
            this.gb_location.Controls.Add(this.btn_DefaultPort);
            this.gb_location.Controls.Add(this.mtb_PortNumber);
            this.gb_location.Controls.Add(this.lbl_Port);
            this.gb_location.Controls.Add(this.lbl_Hostname);
            this.gb_location.Controls.Add(this.tb_hostname);
            this.gb_location.Location = new System.Drawing.Point(8, 6);
            this.gb_location.Name = "gb_location";
            this.gb_location.Size = new System.Drawing.Size(372, 82);
            this.gb_location.TabIndex = 0;
            this.gb_location.TabStop = false;
            this.gb_location.Text = "Location";
            // 
            // btn_DefaultPort
            // 
            this.btn_DefaultPort.Location = new System.Drawing.Point(264, 47);
            this.btn_DefaultPort.Name = "btn_DefaultPort";
            this.btn_DefaultPort.Size = new System.Drawing.Size(71, 23);
            this.btn_DefaultPort.TabIndex = 7;
            this.btn_DefaultPort.Text = "Default Port";
            this.btn_DefaultPort.UseVisualStyleBackColor = true;
            this.btn_DefaultPort.Visible = false;
            this.btn_DefaultPort.Click += new System.EventHandler(this.btn_DefaultPort_Click);
            // 
            // mtb_PortNumber
            // 
            this.mtb_PortNumber.Enabled = false;
            this.mtb_PortNumber.Location = new System.Drawing.Point(158, 50);
            this.mtb_PortNumber.Mask = "00000";
            this.mtb_PortNumber.Name = "mtb_PortNumber";
            this.mtb_PortNumber.PromptChar = ' ';
            this.mtb_PortNumber.Size = new System.Drawing.Size(100, 20);
            this.mtb_PortNumber.TabIndex = 6;
            this.mtb_PortNumber.Text = "60080";
            this.mtb_PortNumber.ValidatingType = typeof(int);
            // 
            // lbl_Port
            // 
            this.lbl_Port.AutoSize = true;
            this.lbl_Port.Location = new System.Drawing.Point(6, 53);
            this.lbl_Port.Name = "lbl_Port";
            this.lbl_Port.Size = new System.Drawing.Size(66, 13);
            this.lbl_Port.TabIndex = 4;
            this.lbl_Port.Text = "Port Number";
            // 
            // lbl_Hostname
            // 
            this.lbl_Hostname.AutoSize = true;
            this.lbl_Hostname.Location = new System.Drawing.Point(6, 27);
            this.lbl_Hostname.Name = "lbl_Hostname";
            this.lbl_Hostname.Size = new System.Drawing.Size(146, 13);
            this.lbl_Hostname.TabIndex = 2;
            this.lbl_Hostname.Text = "Computer name or IP address";
            // 
            // tb_hostname
            // 
            this.tb_hostname.Location = new System.Drawing.Point(158, 24);
            this.tb_hostname.Name = "tb_hostname";
            this.tb_hostname.Size = new System.Drawing.Size(100, 20);
            this.tb_hostname.TabIndex = 1;
            this.tb_hostname.Text = "localhost";
            // 
            // tab_Identity
            // 
            this.tab_Identity.Controls.Add(this.gb_ConnectAs);
            this.tab_Identity.Location = new System.Drawing.Point(4, 22);
            this.tab_Identity.Name = "tab_Identity";
            this.tab_Identity.Padding = new System.Windows.Forms.Padding(3);
            this.tab_Identity.Size = new System.Drawing.Size(412, 191);
            this.tab_Identity.TabIndex = 1;
            this.tab_Identity.Text = "Identity";
            this.tab_Identity.UseVisualStyleBackColor = true;
            // 
            // gb_ConnectAs
            // 
            this.gb_ConnectAs.Controls.Add(this.tb_Password);
            this.gb_ConnectAs.Controls.Add(this.tb_User);
            this.gb_ConnectAs.Controls.Add(this.lbl_Password);
            this.gb_ConnectAs.Controls.Add(this.lbl_Username);
            this.gb_ConnectAs.Controls.Add(this.rb_LaunchingUser);
            this.gb_ConnectAs.Controls.Add(this.rb_ThisUser);
            this.gb_ConnectAs.Controls.Add(this.rb_InteractiveUser);
            this.gb_ConnectAs.Controls.Add(this.rb_Anonymous);
            this.gb_ConnectAs.Location = new System.Drawing.Point(8, 6);
            this.gb_ConnectAs.Name = "gb_ConnectAs";
            this.gb_ConnectAs.Size = new System.Drawing.Size(277, 175);
            this.gb_ConnectAs.TabIndex = 0;
            this.gb_ConnectAs.TabStop = false;
            this.gb_ConnectAs.Text = "Connect to OPC Expert as";
            // 
            // tb_Password
            // 
            this.tb_Password.Location = new System.Drawing.Point(122, 140);
            this.tb_Password.Name = "tb_Password";
            this.tb_Password.Size = new System.Drawing.Size(100, 20);
            this.tb_Password.TabIndex = 7;
            this.tb_Password.UseSystemPasswordChar = true;
            // 
            // tb_User
            // 
            this.tb_User.Location = new System.Drawing.Point(122, 112);
            this.tb_User.Name = "tb_User";
            this.tb_User.Size = new System.Drawing.Size(100, 20);
            this.tb_User.TabIndex = 6;
            // 
            // lbl_Password
            // 
            this.lbl_Password.AutoSize = true;
            this.lbl_Password.Location = new System.Drawing.Point(70, 143);
            this.lbl_Password.Name = "lbl_Password";
            this.lbl_Password.Size = new System.Drawing.Size(53, 13);
            this.lbl_Password.TabIndex = 5;
            this.lbl_Password.Text = "Password";
            // 
            // lbl_Username
            // 
            this.lbl_Username.AutoSize = true;
            this.lbl_Username.Location = new System.Drawing.Point(70, 115);
            this.lbl_Username.Name = "lbl_Username";
            this.lbl_Username.Size = new System.Drawing.Size(29, 13);
            this.lbl_Username.TabIndex = 4;
            this.lbl_Username.Text = "User";
            // 
            // rb_LaunchingUser
            // 
            this.rb_LaunchingUser.AutoSize = true;
            this.rb_LaunchingUser.Checked = true;
            this.rb_LaunchingUser.Location = new System.Drawing.Point(20, 65);
            this.rb_LaunchingUser.Name = "rb_LaunchingUser";
            this.rb_LaunchingUser.Size = new System.Drawing.Size(100, 17);
            this.rb_LaunchingUser.TabIndex = 3;
            this.rb_LaunchingUser.TabStop = true;
            this.rb_LaunchingUser.Text = "Launching User";
            this.rb_LaunchingUser.UseVisualStyleBackColor = true;
            // 
            // rb_ThisUser
            // 
            this.rb_ThisUser.AutoSize = true;
            this.rb_ThisUser.Location = new System.Drawing.Point(20, 88);
            this.rb_ThisUser.Name = "rb_ThisUser";
            this.rb_ThisUser.Size = new System.Drawing.Size(73, 17);
            this.rb_ThisUser.TabIndex = 2;
            this.rb_ThisUser.Text = "This User:";
            this.rb_ThisUser.UseVisualStyleBackColor = true;
            // 
            // rb_InteractiveUser
            // 
            this.rb_InteractiveUser.AutoSize = true;
            this.rb_InteractiveUser.Location = new System.Drawing.Point(20, 42);
            this.rb_InteractiveUser.Name = "rb_InteractiveUser";
            this.rb_InteractiveUser.Size = new System.Drawing.Size(100, 17);
            this.rb_InteractiveUser.TabIndex = 1;
            this.rb_InteractiveUser.Text = "Interactive User";
            this.rb_InteractiveUser.UseVisualStyleBackColor = true;
            // 
            // rb_Anonymous
            // 
            this.rb_Anonymous.AutoSize = true;
            this.rb_Anonymous.Location = new System.Drawing.Point(20, 19);
            this.rb_Anonymous.Name = "rb_Anonymous";
            this.rb_Anonymous.Size = new System.Drawing.Size(80, 17);
            this.rb_Anonymous.TabIndex = 0;
            this.rb_Anonymous.Text = "Anonymous";
            this.rb_Anonymous.UseVisualStyleBackColor = true;
            // 
            // tab_Connection
            // 
            this.tab_Connection.Controls.Add(this.gb_Uncertain);
            this.tab_Connection.Controls.Add(this.pServerMonitor);
            this.tab_Connection.Controls.Add(this.cbServerMonitor);
            this.tab_Connection.Location = new System.Drawing.Point(4, 22);
            this.tab_Connection.Name = "tab_Connection";
            this.tab_Connection.Padding = new System.Windows.Forms.Padding(3);
            this.tab_Connection.Size = new System.Drawing.Size(412, 191);
            this.tab_Connection.TabIndex = 2;
            this.tab_Connection.Text = "Connection";
            this.tab_Connection.UseVisualStyleBackColor = true;
            // 
            // gb_Uncertain
            // 
            this.gb_Uncertain.Location = new System.Drawing.Point(8, 82);
            this.gb_Uncertain.Name = "gb_Uncertain";
            this.gb_Uncertain.Size = new System.Drawing.Size(200, 100);
            this.gb_Uncertain.TabIndex = 9;
            this.gb_Uncertain.TabStop = false;
            this.gb_Uncertain.Text = "Quality";
            this.gb_Uncertain.Visible = false;
            // 
            // pServerMonitor
            // 
            this.pServerMonitor.BackColor = System.Drawing.Color.Transparent;
            this.pServerMonitor.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pServerMonitor.Controls.Add(this.nud_ServerRespondRate);
            this.pServerMonitor.Controls.Add(this.nud_ServerSleepRate);
            this.pServerMonitor.Controls.Add(this.label12);
            this.pServerMonitor.Controls.Add(this.label13);
            this.pServerMonitor.Controls.Add(this.label14);
            this.pServerMonitor.Controls.Add(this.label15);
            this.pServerMonitor.Location = new System.Drawing.Point(232, 109);
            this.pServerMonitor.Name = "pServerMonitor";
            this.pServerMonitor.Size = new System.Drawing.Size(296, 55);
            this.pServerMonitor.TabIndex = 8;
            this.pServerMonitor.Visible = false;
            // 
            // nud_ServerRespondRate
            // 
            this.nud_ServerRespondRate.Location = new System.Drawing.Point(60, 29);
            this.nud_ServerRespondRate.Maximum = new decimal(new int[] {
            600000,
            0,
            0,
            0});
            this.nud_ServerRespondRate.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nud_ServerRespondRate.Name = "nud_ServerRespondRate";
            this.nud_ServerRespondRate.Size = new System.Drawing.Size(69, 20);
            this.nud_ServerRespondRate.TabIndex = 8;
            this.nud_ServerRespondRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_ServerRespondRate.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // nud_ServerSleepRate
            // 
            this.nud_ServerSleepRate.Location = new System.Drawing.Point(157, 5);
            this.nud_ServerSleepRate.Maximum = new decimal(new int[] {
            600000,
            0,
            0,
            0});
            this.nud_ServerSleepRate.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nud_ServerSleepRate.Name = "nud_ServerSleepRate";
            this.nud_ServerSleepRate.Size = new System.Drawing.Size(70, 20);
            this.nud_ServerSleepRate.TabIndex = 7;
            this.nud_ServerSleepRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_ServerSleepRate.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(130, 33);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(163, 13);
            this.label12.TabIndex = 5;
            this.label12.Text = "milliseconds for server to respond";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.BackColor = System.Drawing.Color.White;
            this.label13.Location = new System.Drawing.Point(3, 30);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(56, 13);
            this.label13.TabIndex = 3;
            this.label13.Text = "Wait up to\r\n";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(229, 7);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(63, 13);
            this.label14.TabIndex = 2;
            this.label14.Text = "milliseconds";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(3, 7);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(153, 13);
            this.label15.TabIndex = 0;
            this.label15.Text = "Check server availability every ";
            // 
            // cbServerMonitor
            // 
            this.cbServerMonitor.AutoSize = true;
            this.cbServerMonitor.Checked = true;
            this.cbServerMonitor.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbServerMonitor.Location = new System.Drawing.Point(210, 86);
            this.cbServerMonitor.Name = "cbServerMonitor";
            this.cbServerMonitor.Size = new System.Drawing.Size(220, 17);
            this.cbServerMonitor.TabIndex = 7;
            this.cbServerMonitor.Text = "Check OPC server availability periodically";
            this.cbServerMonitor.UseVisualStyleBackColor = true;
            this.cbServerMonitor.Visible = false;
            // 
            // btn_Test
            // 
            this.btn_Test.Enabled = false;
            this.btn_Test.Location = new System.Drawing.Point(4, 145);
            this.btn_Test.Name = "btn_Test";
            this.btn_Test.Size = new System.Drawing.Size(75, 23);
            this.btn_Test.TabIndex = 1;
            this.btn_Test.Text = "Test";
            this.tt_Helper.SetToolTip(this.btn_Test, "Tests the connection between the OPC Expert server and OPC Expert.");
            this.btn_Test.UseVisualStyleBackColor = true;
            this.btn_Test.Click += new System.EventHandler(this.btn_Test_Click);
            // 
            // btn_OK
            // 
            this.btn_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_OK.Location = new System.Drawing.Point(264, 331);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 2;
            this.btn_OK.Text = "OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(345, 331);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 3;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // btn_startstop
            // 
            this.btn_startstop.Location = new System.Drawing.Point(85, 145);
            this.btn_startstop.Name = "btn_startstop";
            this.btn_startstop.Size = new System.Drawing.Size(75, 23);
            this.btn_startstop.TabIndex = 4;
            this.btn_startstop.Text = "Start";
            this.btn_startstop.UseVisualStyleBackColor = true;
            this.btn_startstop.Visible = false;
            this.btn_startstop.Click += new System.EventHandler(this.btn_startstop_Click);
            // 
            // gb_Status
            // 
            this.gb_Status.Controls.Add(this.tb_ServerInfo);
            this.gb_Status.Controls.Add(this.btn_Test);
            this.gb_Status.Controls.Add(this.btn_startstop);
            this.gb_Status.Location = new System.Drawing.Point(4, 180);
            this.gb_Status.Name = "gb_Status";
            this.gb_Status.Size = new System.Drawing.Size(242, 174);
            this.gb_Status.TabIndex = 2;
            this.gb_Status.TabStop = false;
            this.gb_Status.Text = "Status:";
            // 
            // tb_ServerInfo
            // 
            this.tb_ServerInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tb_ServerInfo.Location = new System.Drawing.Point(6, 20);
            this.tb_ServerInfo.Multiline = true;
            this.tb_ServerInfo.Name = "tb_ServerInfo";
            this.tb_ServerInfo.ReadOnly = true;
            this.tb_ServerInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tb_ServerInfo.Size = new System.Drawing.Size(230, 119);
            this.tb_ServerInfo.TabIndex = 5;
            // 
            // ServerConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(423, 361);
            this.Controls.Add(this.gb_Status);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.tb_Control);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServerConfiguration";
            this.Text = "Server Configuration";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.tb_Control.ResumeLayout(false);
            this.tab_General.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ReconnectTime)).EndInit();
            this.gb_location.ResumeLayout(false);
            this.gb_location.PerformLayout();
            this.tab_Identity.ResumeLayout(false);
            this.gb_ConnectAs.ResumeLayout(false);
            this.gb_ConnectAs.PerformLayout();
            this.tab_Connection.ResumeLayout(false);
            this.tab_Connection.PerformLayout();
            this.pServerMonitor.ResumeLayout(false);
            this.pServerMonitor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ServerRespondRate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ServerSleepRate)).EndInit();
            this.gb_Status.ResumeLayout(false);
            this.gb_Status.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tb_Control;
        private System.Windows.Forms.TabPage tab_General;
        private System.Windows.Forms.TabPage tab_Identity;
        private System.Windows.Forms.Label lbl_Hostname;
        private System.Windows.Forms.TextBox tb_hostname;
        private System.Windows.Forms.GroupBox gb_location;
        private System.Windows.Forms.MaskedTextBox mtb_PortNumber;
        private System.Windows.Forms.Label lbl_Port;
        private System.Windows.Forms.GroupBox gb_ConnectAs;
        private System.Windows.Forms.RadioButton rb_Anonymous;
        private System.Windows.Forms.RadioButton rb_LaunchingUser;
        private System.Windows.Forms.RadioButton rb_ThisUser;
        private System.Windows.Forms.RadioButton rb_InteractiveUser;

        private System.Windows.Forms.TextBox tb_Password;
        private System.Windows.Forms.TextBox tb_User;
        private System.Windows.Forms.Label lbl_Password;
        private System.Windows.Forms.Label lbl_Username;
        private System.Windows.Forms.TabPage tab_Connection;
        private System.Windows.Forms.Panel pServerMonitor;
        private System.Windows.Forms.NumericUpDown nud_ServerRespondRate;
        private System.Windows.Forms.NumericUpDown nud_ServerSleepRate;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.CheckBox cbServerMonitor;
        private System.Windows.Forms.GroupBox gb_Uncertain;
        private System.Windows.Forms.Button btn_Test;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Button btn_startstop;
        private System.Windows.Forms.GroupBox gb_Status;
        private System.Windows.Forms.ToolTip tt_Helper;
        private System.Windows.Forms.TextBox tb_ServerInfo;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.NumericUpDown nud_ReconnectTime;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btn_DefaultPort;
    }
}
