namespace OPCExpert.Modals
{
    partial class AddCombinationSecurityDialog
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
            this.gb_certifiate = new System.Windows.Forms.GroupBox();
            this.btn_add_certificate = new System.Windows.Forms.Button();
            this.lv_certificates = new System.Windows.Forms.ListView();
            this.cb_certificate_enable = new System.Windows.Forms.CheckBox();
            this.gb_windows_user = new System.Windows.Forms.GroupBox();
            this.lb_windows_user = new System.Windows.Forms.ListBox();
            this.cb_windows_user_enable = new System.Windows.Forms.CheckBox();
            this.gb_expert_user = new System.Windows.Forms.GroupBox();
            this.btn_add_opc_expert_user = new System.Windows.Forms.Button();
            this.lb_expert_user = new System.Windows.Forms.ListBox();
            this.cb_opc_expert_user_enable = new System.Windows.Forms.CheckBox();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_ok = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tb_sid = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tb_description = new System.Windows.Forms.TextBox();
            this.tb_name = new System.Windows.Forms.TextBox();
            this.btn_edit_expert_user = new System.Windows.Forms.Button();
            this.gb_certifiate.SuspendLayout();
            this.gb_windows_user.SuspendLayout();
            this.gb_expert_user.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb_certifiate
            // 
            this.gb_certifiate.Controls.Add(this.btn_add_certificate);
            this.gb_certifiate.Controls.Add(this.lv_certificates);
            this.gb_certifiate.Controls.Add(this.cb_certificate_enable);
            this.gb_certifiate.Location = new System.Drawing.Point(12, 129);
            this.gb_certifiate.Name = "gb_certifiate";
            this.gb_certifiate.Size = new System.Drawing.Size(445, 155);
            this.gb_certifiate.TabIndex = 1;
            this.gb_certifiate.TabStop = false;
            // 
            // btn_add_certificate
            // 
            this.btn_add_certificate.Enabled = false;
            this.btn_add_certificate.Location = new System.Drawing.Point(361, 122);
            this.btn_add_certificate.Name = "btn_add_certificate";
            this.btn_add_certificate.Size = new System.Drawing.Size(75, 23);
            this.btn_add_certificate.TabIndex = 2;
            this.btn_add_certificate.Text = "A&dd";
            this.btn_add_certificate.UseVisualStyleBackColor = true;
            this.btn_add_certificate.Click += new System.EventHandler(this.btn_add_certificate_Click);
            // 
            // lv_certificates
            // 
            this.lv_certificates.Enabled = false;
            this.lv_certificates.FullRowSelect = true;
            this.lv_certificates.HideSelection = false;
            this.lv_certificates.Location = new System.Drawing.Point(6, 19);
            this.lv_certificates.Name = "lv_certificates";
            this.lv_certificates.Size = new System.Drawing.Size(430, 97);
            this.lv_certificates.TabIndex = 1;
            this.lv_certificates.UseCompatibleStateImageBehavior = false;
            this.lv_certificates.View = System.Windows.Forms.View.Details;
            this.lv_certificates.SelectedIndexChanged += new System.EventHandler(this.lv_certificates_SelectedIndexChanged);
            // 
            // cb_certificate_enable
            // 
            this.cb_certificate_enable.AutoSize = true;
            this.cb_certificate_enable.Location = new System.Drawing.Point(6, -1);
            this.cb_certificate_enable.Name = "cb_certificate_enable";
            this.cb_certificate_enable.Size = new System.Drawing.Size(73, 17);
            this.cb_certificate_enable.TabIndex = 0;
            this.cb_certificate_enable.Text = "C&ertificate";
            this.cb_certificate_enable.UseVisualStyleBackColor = true;
            this.cb_certificate_enable.CheckedChanged += new System.EventHandler(this.cb_certificate_enable_CheckedChanged);
            // 
            // gb_windows_user
            // 
            this.gb_windows_user.Controls.Add(this.lb_windows_user);
            this.gb_windows_user.Controls.Add(this.cb_windows_user_enable);
            this.gb_windows_user.Location = new System.Drawing.Point(12, 290);
            this.gb_windows_user.Name = "gb_windows_user";
            this.gb_windows_user.Size = new System.Drawing.Size(444, 133);
            this.gb_windows_user.TabIndex = 2;
            this.gb_windows_user.TabStop = false;
            // 
            // lb_windows_user
            // 
            this.lb_windows_user.Enabled = false;
            this.lb_windows_user.FormattingEnabled = true;
            this.lb_windows_user.Location = new System.Drawing.Point(6, 21);
            this.lb_windows_user.Name = "lb_windows_user";
            this.lb_windows_user.Size = new System.Drawing.Size(430, 95);
            this.lb_windows_user.TabIndex = 0;
            this.lb_windows_user.SelectedIndexChanged += new System.EventHandler(this.lb_windows_user_SelectedIndexChanged);
            // 
            // cb_windows_user_enable
            // 
            this.cb_windows_user_enable.AutoSize = true;
            this.cb_windows_user_enable.Location = new System.Drawing.Point(6, 0);
            this.cb_windows_user_enable.Name = "cb_windows_user_enable";
            this.cb_windows_user_enable.Size = new System.Drawing.Size(138, 17);
            this.cb_windows_user_enable.TabIndex = 1;
            this.cb_windows_user_enable.Text = "&Windows User Account";
            this.cb_windows_user_enable.UseVisualStyleBackColor = true;
            this.cb_windows_user_enable.CheckedChanged += new System.EventHandler(this.cb_windows_user_enable_CheckedChanged);
            // 
            // gb_expert_user
            // 
            this.gb_expert_user.Controls.Add(this.btn_edit_expert_user);
            this.gb_expert_user.Controls.Add(this.btn_add_opc_expert_user);
            this.gb_expert_user.Controls.Add(this.lb_expert_user);
            this.gb_expert_user.Controls.Add(this.cb_opc_expert_user_enable);
            this.gb_expert_user.Location = new System.Drawing.Point(12, 429);
            this.gb_expert_user.Name = "gb_expert_user";
            this.gb_expert_user.Size = new System.Drawing.Size(444, 163);
            this.gb_expert_user.TabIndex = 3;
            this.gb_expert_user.TabStop = false;
            // 
            // btn_add_opc_expert_user
            // 
            this.btn_add_opc_expert_user.Enabled = false;
            this.btn_add_opc_expert_user.Location = new System.Drawing.Point(282, 128);
            this.btn_add_opc_expert_user.Name = "btn_add_opc_expert_user";
            this.btn_add_opc_expert_user.Size = new System.Drawing.Size(75, 23);
            this.btn_add_opc_expert_user.TabIndex = 2;
            this.btn_add_opc_expert_user.Text = "A&dd";
            this.btn_add_opc_expert_user.UseVisualStyleBackColor = true;
            this.btn_add_opc_expert_user.Click += new System.EventHandler(this.btn_add_opc_expert_user_Click);
            // 
            // lb_expert_user
            // 
            this.lb_expert_user.Enabled = false;
            this.lb_expert_user.FormattingEnabled = true;
            this.lb_expert_user.Location = new System.Drawing.Point(6, 23);
            this.lb_expert_user.Name = "lb_expert_user";
            this.lb_expert_user.Size = new System.Drawing.Size(430, 95);
            this.lb_expert_user.TabIndex = 1;
            this.lb_expert_user.SelectedIndexChanged += new System.EventHandler(this.lb_expert_user_SelectedIndexChanged);
            this.lb_expert_user.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lb_expert_user_MouseDoubleClick);
            // 
            // cb_opc_expert_user_enable
            // 
            this.cb_opc_expert_user_enable.AutoSize = true;
            this.cb_opc_expert_user_enable.Location = new System.Drawing.Point(6, 0);
            this.cb_opc_expert_user_enable.Name = "cb_opc_expert_user_enable";
            this.cb_opc_expert_user_enable.Size = new System.Drawing.Size(149, 17);
            this.cb_opc_expert_user_enable.TabIndex = 0;
            this.cb_opc_expert_user_enable.Text = "O&PC Expert User Account";
            this.cb_opc_expert_user_enable.UseVisualStyleBackColor = true;
            this.cb_opc_expert_user_enable.CheckedChanged += new System.EventHandler(this.cb_opc_expert_user_enable_CheckedChanged);
            // 
            // btn_cancel
            // 
            this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_cancel.Location = new System.Drawing.Point(382, 598);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_cancel.TabIndex = 5;
            this.btn_cancel.Text = "&Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // btn_ok
            // 
            this.btn_ok.Location = new System.Drawing.Point(301, 598);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(75, 23);
            this.btn_ok.TabIndex = 4;
            this.btn_ok.Text = "&OK";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.tb_sid);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.tb_description);
            this.groupBox1.Controls.Add(this.tb_name);
            this.groupBox1.Location = new System.Drawing.Point(12, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(444, 110);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Properties";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 74);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(28, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "S&ID:";
            // 
            // tb_sid
            // 
            this.tb_sid.Location = new System.Drawing.Point(100, 71);
            this.tb_sid.Name = "tb_sid";
            this.tb_sid.ReadOnly = true;
            this.tb_sid.Size = new System.Drawing.Size(336, 20);
            this.tb_sid.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 48);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(63, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "&Description:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "&Name:";
            // 
            // tb_description
            // 
            this.tb_description.Location = new System.Drawing.Point(100, 45);
            this.tb_description.Name = "tb_description";
            this.tb_description.Size = new System.Drawing.Size(336, 20);
            this.tb_description.TabIndex = 3;
            // 
            // tb_name
            // 
            this.tb_name.Location = new System.Drawing.Point(100, 19);
            this.tb_name.Name = "tb_name";
            this.tb_name.Size = new System.Drawing.Size(336, 20);
            this.tb_name.TabIndex = 1;
            this.tb_name.TextChanged += new System.EventHandler(this.tb_name_TextChanged);
            // 
            // btn_edit_expert_user
            // 
            this.btn_edit_expert_user.Enabled = false;
            this.btn_edit_expert_user.Location = new System.Drawing.Point(363, 128);
            this.btn_edit_expert_user.Name = "btn_edit_expert_user";
            this.btn_edit_expert_user.Size = new System.Drawing.Size(75, 23);
            this.btn_edit_expert_user.TabIndex = 3;
            this.btn_edit_expert_user.Text = "&Edit";
            this.btn_edit_expert_user.UseVisualStyleBackColor = true;
            this.btn_edit_expert_user.Click += new System.EventHandler(this.btn_edit_expert_user_Click);
            // 
            // AddCombinationSecurityDialog
            // 
            this.AcceptButton = this.btn_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_cancel;
            this.ClientSize = new System.Drawing.Size(468, 633);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.gb_expert_user);
            this.Controls.Add(this.gb_windows_user);
            this.Controls.Add(this.gb_certifiate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddCombinationSecurityDialog";
            this.ShowIcon = false;
            this.Text = "Add Combination Security";
            this.Load += new System.EventHandler(this.AddCombinationSecurityDialog_Load);
            this.gb_certifiate.ResumeLayout(false);
            this.gb_certifiate.PerformLayout();
            this.gb_windows_user.ResumeLayout(false);
            this.gb_windows_user.PerformLayout();
            this.gb_expert_user.ResumeLayout(false);
            this.gb_expert_user.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

    #endregion

        private System.Windows.Forms.GroupBox gb_certifiate;
        private System.Windows.Forms.CheckBox cb_certificate_enable;
        private System.Windows.Forms.GroupBox gb_windows_user;
        private System.Windows.Forms.CheckBox cb_windows_user_enable;
        private System.Windows.Forms.GroupBox gb_expert_user;
        private System.Windows.Forms.CheckBox cb_opc_expert_user_enable;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.ListBox lb_windows_user;
        private System.Windows.Forms.ListBox lb_expert_user;
        private System.Windows.Forms.ListView lv_certificates;
        private System.Windows.Forms.Button btn_add_certificate;
        private System.Windows.Forms.Button btn_add_opc_expert_user;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tb_sid;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tb_description;
        private System.Windows.Forms.TextBox tb_name;
        private System.Windows.Forms.Button btn_edit_expert_user;
        private class ListBoxItem
        {
            public string DisplayName { get; set; }

            public string SID { get; set; }

            public object Tag { get; set; }

            public ListBoxItem(string name, string sid)
            {
                DisplayName = name;
                SID = sid;
            }
        }
    }
}
