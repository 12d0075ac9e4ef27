namespace OPCExpert
{
    partial class AddUAServer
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddUAServer));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbtn_opctcp = new System.Windows.Forms.RadioButton();
            this.rbtn_https = new System.Windows.Forms.RadioButton();
            this.rbtn_http = new System.Windows.Forms.RadioButton();
            this.cmb_Descriptions = new System.Windows.Forms.ComboBox();
            this.lb_URL = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.cmb_ClassID = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmb_Vendor = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_Ok = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.tb_Port = new System.Windows.Forms.TextBox();
            this.btn_CheckPort = new System.Windows.Forms.Button();
            this.tb_Computer = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btn_BrowseComputer = new System.Windows.Forms.Button();
            this.btn_CheckEndpoints = new System.Windows.Forms.Button();
            this.btn_Clear = new System.Windows.Forms.Button();
            this.lbl_Computer = new System.Windows.Forms.Label();
            this.lbl_Port = new System.Windows.Forms.Label();
            this.btn_More = new System.Windows.Forms.Button();
            this.btn_Test = new System.Windows.Forms.Button();
            this.gb_authentication = new System.Windows.Forms.GroupBox();
            this.btn_showPassword = new System.Windows.Forms.Button();
            this.btn_browse_certificate = new System.Windows.Forms.Button();
            this.btn_browse_private_key = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.cb_SaveCredentials = new System.Windows.Forms.CheckBox();
            this.tb_privatekey = new System.Windows.Forms.TextBox();
            this.tb_Cert = new System.Windows.Forms.TextBox();
            this.tb_pass = new System.Windows.Forms.TextBox();
            this.tb_User = new System.Windows.Forms.TextBox();
            this.rb_Cert = new System.Windows.Forms.RadioButton();
            this.rb_Usernamepassword = new System.Windows.Forms.RadioButton();
            this.rb_Anonymous = new System.Windows.Forms.RadioButton();
            this.gb_endpoints = new System.Windows.Forms.GroupBox();
            this.lbl_TransProf = new System.Windows.Forms.Label();
            this.lb_Endpoints = new System.Windows.Forms.ListBox();
            this.lbl_CertKeySize = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lbl_SecLevel = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.lbl_MesSecMode = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.lbl_SecPol = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.lbl_Epurl = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.groupBox1.SuspendLayout();
            this.gb_authentication.SuspendLayout();
            this.gb_endpoints.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbtn_opctcp);
            this.groupBox1.Controls.Add(this.rbtn_https);
            this.groupBox1.Controls.Add(this.rbtn_http);
            this.groupBox1.Location = new System.Drawing.Point(401, 61);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(88, 95);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Type";
            // 
            // rbtn_opctcp
            // 
            this.rbtn_opctcp.AutoSize = true;
            this.rbtn_opctcp.Checked = true;
            this.rbtn_opctcp.Location = new System.Drawing.Point(6, 65);
            this.rbtn_opctcp.Name = "rbtn_opctcp";
            this.rbtn_opctcp.Size = new System.Drawing.Size(61, 17);
            this.rbtn_opctcp.TabIndex = 7;
            this.rbtn_opctcp.TabStop = true;
            this.rbtn_opctcp.Text = "&opc.tcp";
            this.rbtn_opctcp.UseVisualStyleBackColor = true;
            this.rbtn_opctcp.CheckedChanged += new System.EventHandler(this.rbtn_opctcp_CheckedChanged);
            // 
            // rbtn_https
            // 
            this.rbtn_https.AutoSize = true;
            this.rbtn_https.Location = new System.Drawing.Point(6, 42);
            this.rbtn_https.Name = "rbtn_https";
            this.rbtn_https.Size = new System.Drawing.Size(48, 17);
            this.rbtn_https.TabIndex = 6;
            this.rbtn_https.TabStop = true;
            this.rbtn_https.Text = "http&s";
            this.rbtn_https.UseVisualStyleBackColor = true;
            this.rbtn_https.CheckedChanged += new System.EventHandler(this.rbtn_opctcp_CheckedChanged);
            // 
            // rbtn_http
            // 
            this.rbtn_http.AutoSize = true;
            this.rbtn_http.Location = new System.Drawing.Point(6, 19);
            this.rbtn_http.Name = "rbtn_http";
            this.rbtn_http.Size = new System.Drawing.Size(43, 17);
            this.rbtn_http.TabIndex = 5;
            this.rbtn_http.TabStop = true;
            this.rbtn_http.Text = "&http";
            this.rbtn_http.UseVisualStyleBackColor = true;
            this.rbtn_http.CheckedChanged += new System.EventHandler(this.rbtn_opctcp_CheckedChanged);
            // 
            // cmb_Descriptions
            // 
            this.cmb_Descriptions.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.cmb_Descriptions.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cmb_Descriptions.FormattingEnabled = true;
            this.cmb_Descriptions.ItemHeight = 13;
            this.cmb_Descriptions.Items.AddRange(new object[] {
            "<Use Default>"});
            this.cmb_Descriptions.Location = new System.Drawing.Point(81, 135);
            this.cmb_Descriptions.Name = "cmb_Descriptions";
            this.cmb_Descriptions.Size = new System.Drawing.Size(203, 21);
            this.cmb_Descriptions.Sorted = true;
            this.cmb_Descriptions.TabIndex = 4;
            this.cmb_Descriptions.Text = "<Use Default>";
            this.cmb_Descriptions.SelectedIndexChanged += new System.EventHandler(this.cmb_Descriptions_SelectedIndexChanged);
            // 
            // lb_URL
            // 
            this.lb_URL.AutoSize = true;
            this.lb_URL.Location = new System.Drawing.Point(9, 33);
            this.lb_URL.Name = "lb_URL";
            this.lb_URL.Size = new System.Drawing.Size(32, 13);
            this.lb_URL.TabIndex = 1;
            this.lb_URL.Text = "&URL:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(9, 139);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(63, 13);
            this.label6.TabIndex = 7;
            this.label6.Text = "D&escription:";
            // 
            // cmb_ClassID
            // 
            this.cmb_ClassID.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.cmb_ClassID.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cmb_ClassID.FormattingEnabled = true;
            this.cmb_ClassID.Location = new System.Drawing.Point(81, 29);
            this.cmb_ClassID.Name = "cmb_ClassID";
            this.cmb_ClassID.Size = new System.Drawing.Size(310, 21);
            this.cmb_ClassID.Sorted = true;
            this.cmb_ClassID.TabIndex = 0;
            this.cmb_ClassID.SelectedIndexChanged += new System.EventHandler(this.cmb_ClassID_SelectedIndexChanged);
            this.cmb_ClassID.TextChanged += new System.EventHandler(this.cmb_ClassID_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 111);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "&Vendor:";
            // 
            // cmb_Vendor
            // 
            this.cmb_Vendor.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.cmb_Vendor.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cmb_Vendor.FormattingEnabled = true;
            this.cmb_Vendor.ItemHeight = 13;
            this.cmb_Vendor.Location = new System.Drawing.Point(81, 108);
            this.cmb_Vendor.Name = "cmb_Vendor";
            this.cmb_Vendor.Size = new System.Drawing.Size(203, 21);
            this.cmb_Vendor.Sorted = true;
            this.cmb_Vendor.TabIndex = 3;
            this.cmb_Vendor.SelectedIndexChanged += new System.EventHandler(this.cmb_Vendor_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(12, 9);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(366, 20);
            this.label4.TabIndex = 0;
            this.label4.Text = "Enter the OPC server's information. Hover over options for more information.";
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(433, 621);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 14;
            this.btn_Cancel.Text = "&Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // btn_Ok
            // 
            this.btn_Ok.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btn_Ok.Location = new System.Drawing.Point(271, 621);
            this.btn_Ok.Name = "btn_Ok";
            this.btn_Ok.Size = new System.Drawing.Size(75, 23);
            this.btn_Ok.TabIndex = 12;
            this.btn_Ok.Text = "&OK";
            this.btn_Ok.UseVisualStyleBackColor = true;
            this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
            // 
            // button1
            // 
            this.button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button1.Location = new System.Drawing.Point(352, 621);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 13;
            this.button1.Text = "&Back";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 85);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "&Port:";
            // 
            // tb_Port
            // 
            this.tb_Port.Location = new System.Drawing.Point(81, 82);
            this.tb_Port.Name = "tb_Port";
            this.tb_Port.Size = new System.Drawing.Size(203, 20);
            this.tb_Port.TabIndex = 2;
            this.tb_Port.Text = "57888";
            this.tb_Port.TextChanged += new System.EventHandler(this.tb_Port_TextChanged);
            this.tb_Port.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_Port_KeyPress);
            // 
            // btn_CheckPort
            // 
            this.btn_CheckPort.Location = new System.Drawing.Point(290, 80);
            this.btn_CheckPort.Name = "btn_CheckPort";
            this.btn_CheckPort.Size = new System.Drawing.Size(74, 23);
            this.btn_CheckPort.TabIndex = 9;
            this.btn_CheckPort.Text = "Check Port";
            this.btn_CheckPort.UseVisualStyleBackColor = true;
            this.btn_CheckPort.Click += new System.EventHandler(this.btn_CheckPort_Click);
            // 
            // tb_Computer
            // 
            this.tb_Computer.Location = new System.Drawing.Point(81, 56);
            this.tb_Computer.Name = "tb_Computer";
            this.tb_Computer.Size = new System.Drawing.Size(203, 20);
            this.tb_Computer.TabIndex = 1;
            this.tb_Computer.TextChanged += new System.EventHandler(this.tb_Computer_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 59);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 13);
            this.label3.TabIndex = 15;
            this.label3.Text = "&Computer/IP:";
            // 
            // btn_BrowseComputer
            // 
            this.btn_BrowseComputer.Location = new System.Drawing.Point(290, 53);
            this.btn_BrowseComputer.Name = "btn_BrowseComputer";
            this.btn_BrowseComputer.Size = new System.Drawing.Size(101, 23);
            this.btn_BrowseComputer.TabIndex = 8;
            this.btn_BrowseComputer.Text = "Browse Computer";
            this.btn_BrowseComputer.UseVisualStyleBackColor = true;
            this.btn_BrowseComputer.Click += new System.EventHandler(this.btn_BrowseComputer_Click);
            // 
            // btn_CheckEndpoints
            // 
            this.btn_CheckEndpoints.Location = new System.Drawing.Point(397, 28);
            this.btn_CheckEndpoints.Name = "btn_CheckEndpoints";
            this.btn_CheckEndpoints.Size = new System.Drawing.Size(105, 23);
            this.btn_CheckEndpoints.TabIndex = 10;
            this.btn_CheckEndpoints.Text = "Check endpoints";
            this.btn_CheckEndpoints.UseVisualStyleBackColor = true;
            this.btn_CheckEndpoints.Click += new System.EventHandler(this.btn_CheckEndpoints_Click);
            // 
            // btn_Clear
            // 
            this.btn_Clear.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btn_Clear.Location = new System.Drawing.Point(190, 621);
            this.btn_Clear.Name = "btn_Clear";
            this.btn_Clear.Size = new System.Drawing.Size(75, 23);
            this.btn_Clear.TabIndex = 11;
            this.btn_Clear.Text = "C&lear";
            this.btn_Clear.UseVisualStyleBackColor = true;
            this.btn_Clear.Click += new System.EventHandler(this.btn_Clear_Click);
            // 
            // lbl_Computer
            // 
            this.lbl_Computer.AutoSize = true;
            this.lbl_Computer.Location = new System.Drawing.Point(395, 58);
            this.lbl_Computer.Name = "lbl_Computer";
            this.lbl_Computer.Size = new System.Drawing.Size(0, 13);
            this.lbl_Computer.TabIndex = 19;
            // 
            // lbl_Port
            // 
            this.lbl_Port.AutoSize = true;
            this.lbl_Port.Location = new System.Drawing.Point(365, 85);
            this.lbl_Port.Name = "lbl_Port";
            this.lbl_Port.Size = new System.Drawing.Size(0, 13);
            this.lbl_Port.TabIndex = 20;
            // 
            // btn_More
            // 
            this.btn_More.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btn_More.Location = new System.Drawing.Point(109, 621);
            this.btn_More.Name = "btn_More";
            this.btn_More.Size = new System.Drawing.Size(75, 23);
            this.btn_More.TabIndex = 21;
            this.btn_More.Text = "&More";
            this.btn_More.UseVisualStyleBackColor = true;
            this.btn_More.Click += new System.EventHandler(this.btn_More_Click);
            // 
            // btn_Test
            // 
            this.btn_Test.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btn_Test.Location = new System.Drawing.Point(28, 621);
            this.btn_Test.Name = "btn_Test";
            this.btn_Test.Size = new System.Drawing.Size(75, 23);
            this.btn_Test.TabIndex = 22;
            this.btn_Test.Text = "&Test";
            this.btn_Test.UseVisualStyleBackColor = true;
            this.btn_Test.Click += new System.EventHandler(this.btn_Test_Click);
            // 
            // gb_authentication
            // 
            this.gb_authentication.Controls.Add(this.btn_showPassword);
            this.gb_authentication.Controls.Add(this.btn_browse_certificate);
            this.gb_authentication.Controls.Add(this.btn_browse_private_key);
            this.gb_authentication.Controls.Add(this.label8);
            this.gb_authentication.Controls.Add(this.label7);
            this.gb_authentication.Controls.Add(this.cb_SaveCredentials);
            this.gb_authentication.Controls.Add(this.tb_privatekey);
            this.gb_authentication.Controls.Add(this.tb_Cert);
            this.gb_authentication.Controls.Add(this.tb_pass);
            this.gb_authentication.Controls.Add(this.tb_User);
            this.gb_authentication.Controls.Add(this.rb_Cert);
            this.gb_authentication.Controls.Add(this.rb_Usernamepassword);
            this.gb_authentication.Controls.Add(this.rb_Anonymous);
            this.gb_authentication.Enabled = false;
            this.gb_authentication.Location = new System.Drawing.Point(12, 430);
            this.gb_authentication.Name = "gb_authentication";
            this.gb_authentication.Size = new System.Drawing.Size(452, 180);
            this.gb_authentication.TabIndex = 24;
            this.gb_authentication.TabStop = false;
            this.gb_authentication.Text = "Authentication Settings";
            this.gb_authentication.Visible = false;
            // 
            // btn_showPassword
            // 
            this.btn_showPassword.Enabled = false;
            this.btn_showPassword.Location = new System.Drawing.Point(340, 80);
            this.btn_showPassword.Name = "btn_showPassword";
            this.btn_showPassword.Size = new System.Drawing.Size(36, 20);
            this.btn_showPassword.TabIndex = 12;
            this.btn_showPassword.UseVisualStyleBackColor = true;
            this.btn_showPassword.Click += new System.EventHandler(this.btn_showPassword_Click);
            // 
            // btn_browse_certificate
            // 
            this.btn_browse_certificate.Enabled = false;
            this.btn_browse_certificate.Location = new System.Drawing.Point(407, 117);
            this.btn_browse_certificate.Name = "btn_browse_certificate";
            this.btn_browse_certificate.Size = new System.Drawing.Size(37, 23);
            this.btn_browse_certificate.TabIndex = 9;
            this.btn_browse_certificate.Text = "...";
            this.btn_browse_certificate.UseVisualStyleBackColor = true;
            this.btn_browse_certificate.Click += new System.EventHandler(this.btn_browse_certificate_Click);
            // 
            // btn_browse_private_key
            // 
            this.btn_browse_private_key.Enabled = false;
            this.btn_browse_private_key.Location = new System.Drawing.Point(407, 143);
            this.btn_browse_private_key.Name = "btn_browse_private_key";
            this.btn_browse_private_key.Size = new System.Drawing.Size(37, 23);
            this.btn_browse_private_key.TabIndex = 11;
            this.btn_browse_private_key.Text = "...";
            this.btn_browse_private_key.UseVisualStyleBackColor = true;
            this.btn_browse_private_key.Click += new System.EventHandler(this.btn_browse_private_key_Click);
            // 
            // label8
            // 
            this.label8.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label8.Location = new System.Drawing.Point(8, 108);
            this.label8.Margin = new System.Windows.Forms.Padding(5);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(436, 2);
            this.label8.TabIndex = 6;
            // 
            // label7
            // 
            this.label7.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label7.Location = new System.Drawing.Point(8, 44);
            this.label7.Margin = new System.Windows.Forms.Padding(5);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(436, 2);
            this.label7.TabIndex = 1;
            // 
            // cb_SaveCredentials
            // 
            this.cb_SaveCredentials.AutoSize = true;
            this.cb_SaveCredentials.Checked = true;
            this.cb_SaveCredentials.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_SaveCredentials.Enabled = false;
            this.cb_SaveCredentials.Location = new System.Drawing.Point(340, 57);
            this.cb_SaveCredentials.Name = "cb_SaveCredentials";
            this.cb_SaveCredentials.Size = new System.Drawing.Size(106, 17);
            this.cb_SaveCredentials.TabIndex = 5;
            this.cb_SaveCredentials.Text = "Sa&ve Credentials";
            this.cb_SaveCredentials.UseVisualStyleBackColor = true;
            // 
            // tb_privatekey
            // 
            this.tb_privatekey.Enabled = false;
            this.tb_privatekey.Location = new System.Drawing.Point(108, 144);
            this.tb_privatekey.Name = "tb_privatekey";
            this.tb_privatekey.Size = new System.Drawing.Size(293, 20);
            this.tb_privatekey.TabIndex = 10;
            // 
            // tb_Cert
            // 
            this.tb_Cert.Enabled = false;
            this.tb_Cert.Location = new System.Drawing.Point(108, 118);
            this.tb_Cert.Name = "tb_Cert";
            this.tb_Cert.Size = new System.Drawing.Size(293, 20);
            this.tb_Cert.TabIndex = 8;
            // 
            // tb_pass
            // 
            this.tb_pass.Enabled = false;
            this.tb_pass.Location = new System.Drawing.Point(108, 80);
            this.tb_pass.Name = "tb_pass";
            this.tb_pass.PasswordChar = '•';
            this.tb_pass.Size = new System.Drawing.Size(226, 20);
            this.tb_pass.TabIndex = 4;
            // 
            // tb_User
            // 
            this.tb_User.Enabled = false;
            this.tb_User.Location = new System.Drawing.Point(108, 54);
            this.tb_User.Name = "tb_User";
            this.tb_User.Size = new System.Drawing.Size(226, 20);
            this.tb_User.TabIndex = 3;
            // 
            // rb_Cert
            // 
            this.rb_Cert.AutoSize = true;
            this.rb_Cert.Enabled = false;
            this.rb_Cert.Location = new System.Drawing.Point(13, 118);
            this.rb_Cert.Name = "rb_Cert";
            this.rb_Cert.Size = new System.Drawing.Size(79, 43);
            this.rb_Cert.TabIndex = 7;
            this.rb_Cert.Text = "C&ertificate\r\n\r\nPrivate Key";
            this.rb_Cert.UseVisualStyleBackColor = true;
            this.rb_Cert.EnabledChanged += new System.EventHandler(this.rb_Cert_EnabledChanged);
            // 
            // rb_Usernamepassword
            // 
            this.rb_Usernamepassword.AutoSize = true;
            this.rb_Usernamepassword.Enabled = false;
            this.rb_Usernamepassword.Location = new System.Drawing.Point(13, 54);
            this.rb_Usernamepassword.Name = "rb_Usernamepassword";
            this.rb_Usernamepassword.Size = new System.Drawing.Size(73, 43);
            this.rb_Usernamepassword.TabIndex = 2;
            this.rb_Usernamepassword.Text = "&Username\r\n\r\nPassword\r\n";
            this.rb_Usernamepassword.UseVisualStyleBackColor = true;
            this.rb_Usernamepassword.EnabledChanged += new System.EventHandler(this.rb_Usernamepassword_EnabledChanged);
            // 
            // rb_Anonymous
            // 
            this.rb_Anonymous.AutoSize = true;
            this.rb_Anonymous.Checked = true;
            this.rb_Anonymous.Enabled = false;
            this.rb_Anonymous.Location = new System.Drawing.Point(13, 19);
            this.rb_Anonymous.Name = "rb_Anonymous";
            this.rb_Anonymous.Size = new System.Drawing.Size(80, 17);
            this.rb_Anonymous.TabIndex = 0;
            this.rb_Anonymous.TabStop = true;
            this.rb_Anonymous.Text = "&Anonymous";
            this.rb_Anonymous.UseVisualStyleBackColor = true;
            // 
            // gb_endpoints
            // 
            this.gb_endpoints.Controls.Add(this.lbl_TransProf);
            this.gb_endpoints.Controls.Add(this.lb_Endpoints);
            this.gb_endpoints.Controls.Add(this.lbl_CertKeySize);
            this.gb_endpoints.Controls.Add(this.label5);
            this.gb_endpoints.Controls.Add(this.lbl_SecLevel);
            this.gb_endpoints.Controls.Add(this.label9);
            this.gb_endpoints.Controls.Add(this.lbl_MesSecMode);
            this.gb_endpoints.Controls.Add(this.label10);
            this.gb_endpoints.Controls.Add(this.lbl_SecPol);
            this.gb_endpoints.Controls.Add(this.label11);
            this.gb_endpoints.Controls.Add(this.lbl_Epurl);
            this.gb_endpoints.Controls.Add(this.label12);
            this.gb_endpoints.Controls.Add(this.label13);
            this.gb_endpoints.Enabled = false;
            this.gb_endpoints.Location = new System.Drawing.Point(12, 164);
            this.gb_endpoints.Name = "gb_endpoints";
            this.gb_endpoints.Size = new System.Drawing.Size(452, 260);
            this.gb_endpoints.TabIndex = 23;
            this.gb_endpoints.TabStop = false;
            this.gb_endpoints.Text = "Endpoint Description";
            this.gb_endpoints.Visible = false;
            // 
            // lbl_TransProf
            // 
            this.lbl_TransProf.AutoSize = true;
            this.lbl_TransProf.Location = new System.Drawing.Point(135, 224);
            this.lbl_TransProf.Name = "lbl_TransProf";
            this.lbl_TransProf.Size = new System.Drawing.Size(0, 13);
            this.lbl_TransProf.TabIndex = 10;
            // 
            // lb_Endpoints
            // 
            this.lb_Endpoints.FormattingEnabled = true;
            this.lb_Endpoints.HorizontalScrollbar = true;
            this.lb_Endpoints.Location = new System.Drawing.Point(6, 19);
            this.lb_Endpoints.Name = "lb_Endpoints";
            this.lb_Endpoints.Size = new System.Drawing.Size(439, 134);
            this.lb_Endpoints.TabIndex = 0;
            this.lb_Endpoints.SelectedIndexChanged += new System.EventHandler(this.lb_Endpoints_SelectedIndexChanged);
            // 
            // lbl_CertKeySize
            // 
            this.lbl_CertKeySize.AutoSize = true;
            this.lbl_CertKeySize.Location = new System.Drawing.Point(135, 240);
            this.lbl_CertKeySize.Name = "lbl_CertKeySize";
            this.lbl_CertKeySize.Size = new System.Drawing.Size(0, 13);
            this.lbl_CertKeySize.TabIndex = 12;
            this.lbl_CertKeySize.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 160);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(77, 13);
            this.label5.TabIndex = 1;
            this.label5.Text = "Endpoint URL:";
            // 
            // lbl_SecLevel
            // 
            this.lbl_SecLevel.AutoSize = true;
            this.lbl_SecLevel.Location = new System.Drawing.Point(135, 208);
            this.lbl_SecLevel.Name = "lbl_SecLevel";
            this.lbl_SecLevel.Size = new System.Drawing.Size(0, 13);
            this.lbl_SecLevel.TabIndex = 8;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(6, 176);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(79, 13);
            this.label9.TabIndex = 3;
            this.label9.Text = "Security Policy:";
            // 
            // lbl_MesSecMode
            // 
            this.lbl_MesSecMode.AutoSize = true;
            this.lbl_MesSecMode.Location = new System.Drawing.Point(135, 192);
            this.lbl_MesSecMode.Name = "lbl_MesSecMode";
            this.lbl_MesSecMode.Size = new System.Drawing.Size(0, 13);
            this.lbl_MesSecMode.TabIndex = 6;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 192);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(124, 13);
            this.label10.TabIndex = 5;
            this.label10.Text = "Message Security Mode:";
            // 
            // lbl_SecPol
            // 
            this.lbl_SecPol.AutoSize = true;
            this.lbl_SecPol.Location = new System.Drawing.Point(135, 176);
            this.lbl_SecPol.Name = "lbl_SecPol";
            this.lbl_SecPol.Size = new System.Drawing.Size(0, 13);
            this.lbl_SecPol.TabIndex = 4;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(6, 208);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(77, 13);
            this.label11.TabIndex = 7;
            this.label11.Text = "Security Level:";
            // 
            // lbl_Epurl
            // 
            this.lbl_Epurl.AutoSize = true;
            this.lbl_Epurl.Location = new System.Drawing.Point(135, 160);
            this.lbl_Epurl.Name = "lbl_Epurl";
            this.lbl_Epurl.Size = new System.Drawing.Size(0, 13);
            this.lbl_Epurl.TabIndex = 2;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(6, 240);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(101, 13);
            this.label12.TabIndex = 11;
            this.label12.Text = "Certificate Key Size:";
            this.label12.Visible = false;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(6, 224);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(87, 13);
            this.label13.TabIndex = 9;
            this.label13.Text = "Transport Profile:";
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // AddUAServer
            // 
            this.AcceptButton = this.btn_Ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(514, 656);
            this.Controls.Add(this.gb_authentication);
            this.Controls.Add(this.gb_endpoints);
            this.Controls.Add(this.btn_Test);
            this.Controls.Add(this.btn_More);
            this.Controls.Add(this.lbl_Port);
            this.Controls.Add(this.lbl_Computer);
            this.Controls.Add(this.btn_Clear);
            this.Controls.Add(this.btn_CheckEndpoints);
            this.Controls.Add(this.btn_BrowseComputer);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tb_Computer);
            this.Controls.Add(this.btn_CheckPort);
            this.Controls.Add(this.tb_Port);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lb_URL);
            this.Controls.Add(this.cmb_Descriptions);
            this.Controls.Add(this.cmb_ClassID);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_Ok);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmb_Vendor);
            this.Controls.Add(this.label4);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddUAServer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add OPC UA Server";
            this.Load += new System.EventHandler(this.AddUaServer_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gb_authentication.ResumeLayout(false);
            this.gb_authentication.PerformLayout();
            this.gb_endpoints.ResumeLayout(false);
            this.gb_endpoints.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox cmb_Descriptions;
        private System.Windows.Forms.Label lb_URL;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cmb_ClassID;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmb_Vendor;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Button btn_Ok;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbtn_opctcp;
        private System.Windows.Forms.RadioButton rbtn_https;
        private System.Windows.Forms.RadioButton rbtn_http;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tb_Port;
        private System.Windows.Forms.Button btn_CheckPort;
        private System.Windows.Forms.TextBox tb_Computer;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btn_BrowseComputer;
        private System.Windows.Forms.Button btn_CheckEndpoints;
        private System.Windows.Forms.Button btn_Clear;
        private System.Windows.Forms.Label lbl_Computer;
        private System.Windows.Forms.Label lbl_Port;
        private System.Windows.Forms.Button btn_More;
        private System.Windows.Forms.Button btn_Test;
        private System.Windows.Forms.GroupBox gb_authentication;
        private System.Windows.Forms.Button btn_showPassword;
        private System.Windows.Forms.Button btn_browse_certificate;
        private System.Windows.Forms.Button btn_browse_private_key;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox cb_SaveCredentials;
        private System.Windows.Forms.TextBox tb_privatekey;
        private System.Windows.Forms.TextBox tb_Cert;
        private System.Windows.Forms.TextBox tb_pass;
        private System.Windows.Forms.TextBox tb_User;
        private System.Windows.Forms.RadioButton rb_Cert;
        private System.Windows.Forms.RadioButton rb_Usernamepassword;
        private System.Windows.Forms.RadioButton rb_Anonymous;
        private System.Windows.Forms.GroupBox gb_endpoints;
        private System.Windows.Forms.Label lbl_TransProf;
        private System.Windows.Forms.ListBox lb_Endpoints;
        private System.Windows.Forms.Label lbl_CertKeySize;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lbl_SecLevel;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label lbl_MesSecMode;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label lbl_SecPol;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label lbl_Epurl;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.ImageList imageList1;
    }
}
