namespace OPCExpert
{
    partial class Activation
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Activation));
            this.rbtn_UserHasNoKey = new System.Windows.Forms.RadioButton();
            this.btn_Explain = new System.Windows.Forms.Button();
            this.btn_OK = new System.Windows.Forms.Button();
            this.lbl_Message = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.gb_online_licensing = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.rb_www_opcexpert_com = new System.Windows.Forms.RadioButton();
            this.gb_online_computer = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tb_online_licensing_computer = new System.Windows.Forms.TextBox();
            this.rb_online_computer = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.tb_purchase_code = new System.Windows.Forms.TextBox();
            this.rb_online_licensing = new System.Windows.Forms.RadioButton();
            this.cb_USB = new System.Windows.Forms.CheckBox();
            this.gp_has_activation_key = new System.Windows.Forms.GroupBox();
            this.rbtn_UserHasKey = new System.Windows.Forms.RadioButton();
            this.tb_ActivationKey = new System.Windows.Forms.TextBox();
            this.gp_site_license = new System.Windows.Forms.GroupBox();
            this.rb_sitelicense = new System.Windows.Forms.RadioButton();
            this.tb_HostnameSiteLicense = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.btn_RemoveKey = new System.Windows.Forms.Button();
            this.btn_VerifyLicense = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tb_CompanyName = new System.Windows.Forms.TextBox();
            this.tb_Phone = new System.Windows.Forms.TextBox();
            this.tb_Email = new System.Windows.Forms.TextBox();
            this.tb_Name = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btn_show_eaf = new System.Windows.Forms.Button();
            this.btn_copy_eaf = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.gb_online_licensing.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.gb_online_computer.SuspendLayout();
            this.gp_has_activation_key.SuspendLayout();
            this.gp_site_license.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // rbtn_UserHasNoKey
            // 
            this.rbtn_UserHasNoKey.AutoSize = true;
            this.rbtn_UserHasNoKey.Checked = true;
            this.rbtn_UserHasNoKey.Location = new System.Drawing.Point(12, 19);
            this.rbtn_UserHasNoKey.Name = "rbtn_UserHasNoKey";
            this.rbtn_UserHasNoKey.Size = new System.Drawing.Size(372, 17);
            this.rbtn_UserHasNoKey.TabIndex = 0;
            this.rbtn_UserHasNoKey.TabStop = true;
            this.rbtn_UserHasNoKey.Text = "I &do not have an Activation Key yet and must create one for this computer";
            this.rbtn_UserHasNoKey.UseVisualStyleBackColor = true;
            this.rbtn_UserHasNoKey.CheckedChanged += new System.EventHandler(this.rbtn_UserHasNoKey_CheckedChanged);
            this.rbtn_UserHasNoKey.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Activation_KeyDown);
            // 
            // btn_Explain
            // 
            this.btn_Explain.Location = new System.Drawing.Point(12, 520);
            this.btn_Explain.Name = "btn_Explain";
            this.btn_Explain.Size = new System.Drawing.Size(75, 23);
            this.btn_Explain.TabIndex = 4;
            this.btn_Explain.Text = "&Explain";
            this.btn_Explain.UseVisualStyleBackColor = true;
            this.btn_Explain.Visible = false;
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(264, 520);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 5;
            this.btn_OK.Text = "&OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // lbl_Message
            // 
            this.lbl_Message.Location = new System.Drawing.Point(12, 9);
            this.lbl_Message.Name = "lbl_Message";
            this.lbl_Message.Size = new System.Drawing.Size(408, 35);
            this.lbl_Message.TabIndex = 0;
            this.lbl_Message.Text = "This copy of OPC Expert is NOT activated. Select the appropriate option below to activate OPC Expert and enable all features:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.gb_online_licensing);
            this.groupBox1.Controls.Add(this.rbtn_UserHasNoKey);
            this.groupBox1.Controls.Add(this.cb_USB);
            this.groupBox1.Controls.Add(this.gp_has_activation_key);
            this.groupBox1.Controls.Add(this.gp_site_license);
            this.groupBox1.Controls.Add(this.btn_RemoveKey);
            this.groupBox1.Controls.Add(this.btn_VerifyLicense);
            this.groupBox1.Location = new System.Drawing.Point(12, 182);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(408, 332);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "License Options";
            // 
            // gb_online_licensing
            // 
            this.gb_online_licensing.BackColor = System.Drawing.SystemColors.Control;
            this.gb_online_licensing.Controls.Add(this.groupBox4);
            this.gb_online_licensing.Controls.Add(this.gb_online_computer);
            this.gb_online_licensing.Controls.Add(this.label6);
            this.gb_online_licensing.Controls.Add(this.tb_purchase_code);
            this.gb_online_licensing.Controls.Add(this.rb_online_licensing);
            this.gb_online_licensing.Location = new System.Drawing.Point(6, 182);
            this.gb_online_licensing.Name = "gb_online_licensing";
            this.gb_online_licensing.Size = new System.Drawing.Size(396, 113);
            this.gb_online_licensing.TabIndex = 3;
            this.gb_online_licensing.TabStop = false;
            this.gb_online_licensing.Text = "                                              ";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.rb_www_opcexpert_com);
            this.groupBox4.Location = new System.Drawing.Point(11, 18);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(379, 18);
            this.groupBox4.TabIndex = 6;
            this.groupBox4.TabStop = false;
            // 
            // rb_www_opcexpert_com
            // 
            this.rb_www_opcexpert_com.AutoSize = true;
            this.rb_www_opcexpert_com.Checked = true;
            this.rb_www_opcexpert_com.Location = new System.Drawing.Point(6, 1);
            this.rb_www_opcexpert_com.Name = "rb_www_opcexpert_com";
            this.rb_www_opcexpert_com.Size = new System.Drawing.Size(170, 17);
            this.rb_www_opcexpert_com.TabIndex = 1;
            this.rb_www_opcexpert_com.TabStop = true;
            this.rb_www_opcexpert_com.Text = "Website (www.productsite.example)";
            this.rb_www_opcexpert_com.UseVisualStyleBackColor = true;
            this.rb_www_opcexpert_com.CheckedChanged += new System.EventHandler(this.rb_www_opcexpert_com_CheckedChanged_1);
            // 
            // gb_online_computer
            // 
            this.gb_online_computer.Controls.Add(this.label7);
            this.gb_online_computer.Controls.Add(this.tb_online_licensing_computer);
            this.gb_online_computer.Controls.Add(this.rb_online_computer);
            this.gb_online_computer.Location = new System.Drawing.Point(11, 37);
            this.gb_online_computer.Name = "gb_online_computer";
            this.gb_online_computer.Size = new System.Drawing.Size(379, 44);
            this.gb_online_computer.TabIndex = 3;
            this.gb_online_computer.TabStop = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Enabled = false;
            this.label7.Location = new System.Drawing.Point(21, 22);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(61, 13);
            this.label7.TabIndex = 5;
            this.label7.Text = "&IP Address:";
            // 
            // tb_online_licensing_computer
            // 
            this.tb_online_licensing_computer.Enabled = false;
            this.tb_online_licensing_computer.Location = new System.Drawing.Point(110, 18);
            this.tb_online_licensing_computer.Name = "tb_online_licensing_computer";
            this.tb_online_licensing_computer.Size = new System.Drawing.Size(209, 20);
            this.tb_online_licensing_computer.TabIndex = 3;
            // 
            // rb_online_computer
            // 
            this.rb_online_computer.AutoSize = true;
            this.rb_online_computer.Location = new System.Drawing.Point(6, 0);
            this.rb_online_computer.Name = "rb_online_computer";
            this.rb_online_computer.Size = new System.Drawing.Size(73, 17);
            this.rb_online_computer.TabIndex = 2;
            this.rb_online_computer.Text = "Computer:";
            this.rb_online_computer.UseVisualStyleBackColor = true;
            this.rb_online_computer.CheckedChanged += new System.EventHandler(this.rb_online_computer_CheckedChanged_1);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Enabled = false;
            this.label6.Location = new System.Drawing.Point(17, 91);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(83, 13);
            this.label6.TabIndex = 4;
            this.label6.Text = "&Purchase Code:";
            // 
            // tb_purchase_code
            // 
            this.tb_purchase_code.Enabled = false;
            this.tb_purchase_code.Location = new System.Drawing.Point(121, 87);
            this.tb_purchase_code.Name = "tb_purchase_code";
            this.tb_purchase_code.Size = new System.Drawing.Size(209, 20);
            this.tb_purchase_code.TabIndex = 5;
            // 
            // rb_online_licensing
            // 
            this.rb_online_licensing.AutoSize = true;
            this.rb_online_licensing.Location = new System.Drawing.Point(6, 0);
            this.rb_online_licensing.Name = "rb_online_licensing";
            this.rb_online_licensing.Size = new System.Drawing.Size(143, 17);
            this.rb_online_licensing.TabIndex = 0;
            this.rb_online_licensing.Text = "I have an O&nline License";
            this.rb_online_licensing.UseVisualStyleBackColor = true;
            this.rb_online_licensing.CheckedChanged += new System.EventHandler(this.rb_online_licensing_CheckedChanged);
            // 
            // cb_USB
            // 
            this.cb_USB.AutoSize = true;
            this.cb_USB.Location = new System.Drawing.Point(6, 309);
            this.cb_USB.Name = "cb_USB";
            this.cb_USB.Size = new System.Drawing.Size(48, 17);
            this.cb_USB.TabIndex = 4;
            this.cb_USB.Text = "USB";
            this.cb_USB.UseVisualStyleBackColor = true;
            this.cb_USB.Visible = false;
            // 
            // gp_has_activation_key
            // 
            this.gp_has_activation_key.Controls.Add(this.rbtn_UserHasKey);
            this.gp_has_activation_key.Controls.Add(this.tb_ActivationKey);
            this.gp_has_activation_key.Location = new System.Drawing.Point(6, 42);
            this.gp_has_activation_key.Name = "gp_has_activation_key";
            this.gp_has_activation_key.Size = new System.Drawing.Size(396, 81);
            this.gp_has_activation_key.TabIndex = 1;
            this.gp_has_activation_key.TabStop = false;
            // 
            // rbtn_UserHasKey
            // 
            this.rbtn_UserHasKey.AutoSize = true;
            this.rbtn_UserHasKey.Location = new System.Drawing.Point(6, -1);
            this.rbtn_UserHasKey.Name = "rbtn_UserHasKey";
            this.rbtn_UserHasKey.Size = new System.Drawing.Size(178, 17);
            this.rbtn_UserHasKey.TabIndex = 0;
            this.rbtn_UserHasKey.Text = "I &already have an Activation Key";
            this.rbtn_UserHasKey.UseVisualStyleBackColor = true;
            this.rbtn_UserHasKey.CheckedChanged += new System.EventHandler(this.rbtn_UserHasKey_CheckedChanged_1);
            this.rbtn_UserHasKey.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Activation_KeyDown);
            // 
            // tb_ActivationKey
            // 
            this.tb_ActivationKey.Enabled = false;
            this.tb_ActivationKey.Location = new System.Drawing.Point(6, 22);
            this.tb_ActivationKey.Multiline = true;
            this.tb_ActivationKey.Name = "tb_ActivationKey";
            this.tb_ActivationKey.Size = new System.Drawing.Size(384, 51);
            this.tb_ActivationKey.TabIndex = 1;
            this.tb_ActivationKey.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Activation_KeyDown);
            // 
            // gp_site_license
            // 
            this.gp_site_license.Controls.Add(this.rb_sitelicense);
            this.gp_site_license.Controls.Add(this.tb_HostnameSiteLicense);
            this.gp_site_license.Controls.Add(this.label5);
            this.gp_site_license.Location = new System.Drawing.Point(6, 129);
            this.gp_site_license.Name = "gp_site_license";
            this.gp_site_license.Size = new System.Drawing.Size(396, 47);
            this.gp_site_license.TabIndex = 2;
            this.gp_site_license.TabStop = false;
            // 
            // rb_sitelicense
            // 
            this.rb_sitelicense.AutoSize = true;
            this.rb_sitelicense.Location = new System.Drawing.Point(6, 0);
            this.rb_sitelicense.Name = "rb_sitelicense";
            this.rb_sitelicense.Size = new System.Drawing.Size(125, 17);
            this.rb_sitelicense.TabIndex = 0;
            this.rb_sitelicense.Text = "I &have a Site License";
            this.rb_sitelicense.UseVisualStyleBackColor = true;
            this.rb_sitelicense.CheckedChanged += new System.EventHandler(this.rb_sitelicense_CheckedChanged_1);
            // 
            // tb_HostnameSiteLicense
            // 
            this.tb_HostnameSiteLicense.Enabled = false;
            this.tb_HostnameSiteLicense.Location = new System.Drawing.Point(121, 19);
            this.tb_HostnameSiteLicense.Name = "tb_HostnameSiteLicense";
            this.tb_HostnameSiteLicense.Size = new System.Drawing.Size(209, 20);
            this.tb_HostnameSiteLicense.TabIndex = 2;
            this.tb_HostnameSiteLicense.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_HostnameSiteLicense_KeyPress);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Enabled = false;
            this.label5.Location = new System.Drawing.Point(20, 22);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(95, 13);
            this.label5.TabIndex = 1;
            this.label5.Text = "License Computer:";
            // 
            // btn_RemoveKey
            // 
            this.btn_RemoveKey.Location = new System.Drawing.Point(302, 301);
            this.btn_RemoveKey.Name = "btn_RemoveKey";
            this.btn_RemoveKey.Size = new System.Drawing.Size(100, 23);
            this.btn_RemoveKey.TabIndex = 6;
            this.btn_RemoveKey.Text = "&Remove License";
            this.btn_RemoveKey.UseVisualStyleBackColor = true;
            this.btn_RemoveKey.Click += new System.EventHandler(this.btn_RemoveKey_Click);
            // 
            // btn_VerifyLicense
            // 
            this.btn_VerifyLicense.Enabled = false;
            this.btn_VerifyLicense.Location = new System.Drawing.Point(196, 301);
            this.btn_VerifyLicense.Name = "btn_VerifyLicense";
            this.btn_VerifyLicense.Size = new System.Drawing.Size(100, 23);
            this.btn_VerifyLicense.TabIndex = 5;
            this.btn_VerifyLicense.Text = "&Verify License";
            this.btn_VerifyLicense.UseVisualStyleBackColor = true;
            this.btn_VerifyLicense.Click += new System.EventHandler(this.btn_VerifyLicense_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(345, 520);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 6;
            this.btn_Cancel.Text = "&Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.tb_CompanyName);
            this.groupBox2.Controls.Add(this.tb_Phone);
            this.groupBox2.Controls.Add(this.tb_Email);
            this.groupBox2.Controls.Add(this.tb_Name);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(12, 47);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(408, 129);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Information:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(14, 71);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(35, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "&Email:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 97);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "&Phone:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 45);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Co&mpany Name:";
            // 
            // tb_CompanyName
            // 
            this.tb_CompanyName.Location = new System.Drawing.Point(109, 41);
            this.tb_CompanyName.Name = "tb_CompanyName";
            this.tb_CompanyName.Size = new System.Drawing.Size(290, 20);
            this.tb_CompanyName.TabIndex = 3;
            this.tb_CompanyName.Text = "Your company name";
            // 
            // tb_Phone
            // 
            this.tb_Phone.Location = new System.Drawing.Point(109, 93);
            this.tb_Phone.Name = "tb_Phone";
            this.tb_Phone.Size = new System.Drawing.Size(290, 20);
            this.tb_Phone.TabIndex = 7;
            this.tb_Phone.Text = "Your phone number";
            // 
            // tb_Email
            // 
            this.tb_Email.Location = new System.Drawing.Point(109, 67);
            this.tb_Email.Name = "tb_Email";
            this.tb_Email.Size = new System.Drawing.Size(290, 20);
            this.tb_Email.TabIndex = 5;
            this.tb_Email.Text = "Your email address";
            // 
            // tb_Name
            // 
            this.tb_Name.Location = new System.Drawing.Point(109, 15);
            this.tb_Name.Name = "tb_Name";
            this.tb_Name.Size = new System.Drawing.Size(290, 20);
            this.tb_Name.TabIndex = 1;
            this.tb_Name.Text = "Your name";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Name:";
            // 
            // btn_show_eaf
            // 
            this.btn_show_eaf.Location = new System.Drawing.Point(12, 520);
            this.btn_show_eaf.Name = "btn_show_eaf";
            this.btn_show_eaf.Size = new System.Drawing.Size(75, 23);
            this.btn_show_eaf.TabIndex = 3;
            this.btn_show_eaf.Text = "&QR Code";
            this.btn_show_eaf.UseVisualStyleBackColor = true;
            this.btn_show_eaf.Click += new System.EventHandler(this.btn_show_eaf_Click);
            // 
            // btn_copy_eaf
            // 
            this.btn_copy_eaf.Location = new System.Drawing.Point(94, 520);
            this.btn_copy_eaf.Name = "btn_copy_eaf";
            this.btn_copy_eaf.Size = new System.Drawing.Size(75, 23);
            this.btn_copy_eaf.TabIndex = 4;
            this.btn_copy_eaf.Text = "Copy &EAF";
            this.btn_copy_eaf.UseVisualStyleBackColor = true;
            this.btn_copy_eaf.Click += new System.EventHandler(this.btn_copy_eaf_Click);
            // 
            // Activation
            // 
            this.AcceptButton = this.btn_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(432, 555);
            this.Controls.Add(this.btn_copy_eaf);
            this.Controls.Add(this.btn_show_eaf);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.lbl_Message);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.btn_Explain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Activation";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "OPC Expert Activation";
            this.Load += new System.EventHandler(this.Activation_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Activation_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gb_online_licensing.ResumeLayout(false);
            this.gb_online_licensing.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.gb_online_computer.ResumeLayout(false);
            this.gb_online_computer.PerformLayout();
            this.gp_has_activation_key.ResumeLayout(false);
            this.gp_has_activation_key.PerformLayout();
            this.gp_site_license.ResumeLayout(false);
            this.gp_site_license.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RadioButton rbtn_UserHasNoKey;
        private System.Windows.Forms.Button btn_Explain;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.Label lbl_Message;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.RadioButton rbtn_UserHasKey;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tb_HostnameSiteLicense;
        private System.Windows.Forms.RadioButton rb_sitelicense;
        private System.Windows.Forms.TextBox tb_ActivationKey;
        private System.Windows.Forms.Button btn_VerifyLicense;
        private System.Windows.Forms.Button btn_RemoveKey;
        private System.Windows.Forms.CheckBox cb_USB;
        private System.Windows.Forms.GroupBox gp_has_activation_key;
        private System.Windows.Forms.GroupBox gp_site_license;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tb_CompanyName;
        private System.Windows.Forms.TextBox tb_Phone;
        private System.Windows.Forms.TextBox tb_Email;
        private System.Windows.Forms.TextBox tb_Name;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btn_show_eaf;
        private System.Windows.Forms.Button btn_copy_eaf;
        private System.Windows.Forms.GroupBox gb_online_licensing;
        private System.Windows.Forms.TextBox tb_online_licensing_computer;
        private System.Windows.Forms.RadioButton rb_online_computer;
        private System.Windows.Forms.RadioButton rb_www_opcexpert_com;
        private System.Windows.Forms.RadioButton rb_online_licensing;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tb_purchase_code;
        private System.Windows.Forms.GroupBox gb_online_computer;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox groupBox4;
    }
}
