namespace ExpertModals
{
    partial class UserAccountPicker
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserAccountPicker));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btn_showPassword = new System.Windows.Forms.Button();
            this.lb_password = new System.Windows.Forms.Label();
            this.tb_Password = new System.Windows.Forms.TextBox();
            this.tb_Username = new System.Windows.Forms.TextBox();
            this.rb_UserAccount = new System.Windows.Forms.RadioButton();
            this.rb_LocalSystem = new System.Windows.Forms.RadioButton();
            this.btn_okay = new System.Windows.Forms.Button();
            this.bnt_Cancel = new System.Windows.Forms.Button();
            this.tt_tippy = new System.Windows.Forms.ToolTip(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btn_showPassword);
            this.groupBox1.Controls.Add(this.lb_password);
            this.groupBox1.Controls.Add(this.tb_Password);
            this.groupBox1.Controls.Add(this.tb_Username);
            this.groupBox1.Controls.Add(this.rb_UserAccount);
            this.groupBox1.Controls.Add(this.rb_LocalSystem);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(328, 115);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // btn_showPassword
            // 
            this.btn_showPassword.Enabled = false;
            this.btn_showPassword.Location = new System.Drawing.Point(286, 67);
            this.btn_showPassword.Name = "btn_showPassword";
            this.btn_showPassword.Size = new System.Drawing.Size(36, 22);
            this.btn_showPassword.TabIndex = 5;
            this.btn_showPassword.UseVisualStyleBackColor = true;
            this.btn_showPassword.Click += new System.EventHandler(this.btn_showPassword_Click);
            // 
            // lb_password
            // 
            this.lb_password.AutoSize = true;
            this.lb_password.Enabled = false;
            this.lb_password.Location = new System.Drawing.Point(22, 72);
            this.lb_password.Name = "lb_password";
            this.lb_password.Size = new System.Drawing.Size(56, 13);
            this.lb_password.TabIndex = 3;
            this.lb_password.Text = "&Password:";
            // 
            // tb_Password
            // 
            this.tb_Password.Enabled = false;
            this.tb_Password.Location = new System.Drawing.Point(103, 68);
            this.tb_Password.Name = "tb_Password";
            this.tb_Password.PasswordChar = '*';
            this.tb_Password.Size = new System.Drawing.Size(177, 20);
            this.tb_Password.TabIndex = 4;
            this.tb_Password.TextChanged += new System.EventHandler(this.tb_Password_TextChanged);
            // 
            // tb_Username
            // 
            this.tb_Username.Enabled = false;
            this.tb_Username.Location = new System.Drawing.Point(103, 42);
            this.tb_Username.Name = "tb_Username";
            this.tb_Username.Size = new System.Drawing.Size(177, 20);
            this.tb_Username.TabIndex = 2;
            // 
            // rb_UserAccount
            // 
            this.rb_UserAccount.AutoSize = true;
            this.rb_UserAccount.Location = new System.Drawing.Point(6, 44);
            this.rb_UserAccount.Name = "rb_UserAccount";
            this.rb_UserAccount.Size = new System.Drawing.Size(91, 17);
            this.rb_UserAccount.TabIndex = 1;
            this.rb_UserAccount.TabStop = true;
            this.rb_UserAccount.Text = "&This Account:";
            this.rb_UserAccount.UseVisualStyleBackColor = true;
            this.rb_UserAccount.CheckedChanged += new System.EventHandler(this.rb_UserAccount_CheckedChanged);
            // 
            // rb_LocalSystem
            // 
            this.rb_LocalSystem.AutoSize = true;
            this.rb_LocalSystem.Checked = true;
            this.rb_LocalSystem.Location = new System.Drawing.Point(6, 19);
            this.rb_LocalSystem.Name = "rb_LocalSystem";
            this.rb_LocalSystem.Size = new System.Drawing.Size(131, 17);
            this.rb_LocalSystem.TabIndex = 0;
            this.rb_LocalSystem.TabStop = true;
            this.rb_LocalSystem.Text = "&Local System Account";
            this.rb_LocalSystem.UseVisualStyleBackColor = true;
            // 
            // btn_okay
            // 
            this.btn_okay.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_okay.Location = new System.Drawing.Point(184, 133);
            this.btn_okay.Name = "btn_okay";
            this.btn_okay.Size = new System.Drawing.Size(75, 23);
            this.btn_okay.TabIndex = 1;
            this.btn_okay.Text = "OK";
            this.btn_okay.UseVisualStyleBackColor = true;
            this.btn_okay.Click += new System.EventHandler(this.btn_okay_Click);
            // 
            // bnt_Cancel
            // 
            this.bnt_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bnt_Cancel.Location = new System.Drawing.Point(265, 133);
            this.bnt_Cancel.Name = "bnt_Cancel";
            this.bnt_Cancel.Size = new System.Drawing.Size(75, 23);
            this.bnt_Cancel.TabIndex = 2;
            this.bnt_Cancel.Text = "Cancel";
            this.bnt_Cancel.UseVisualStyleBackColor = true;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // UserAccountPicker
            // 
            this.AcceptButton = this.btn_okay;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bnt_Cancel;
            this.ClientSize = new System.Drawing.Size(352, 168);
            this.Controls.Add(this.bnt_Cancel);
            this.Controls.Add(this.btn_okay);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserAccountPicker";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "UserAccountPicker";
            this.Load += new System.EventHandler(this.UserAccountPicker_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rb_UserAccount;
        private System.Windows.Forms.RadioButton rb_LocalSystem;
        private System.Windows.Forms.TextBox tb_Password;
        private System.Windows.Forms.TextBox tb_Username;
        private System.Windows.Forms.Button btn_okay;
        private System.Windows.Forms.Button bnt_Cancel;
        private System.Windows.Forms.ToolTip tt_tippy;
        private System.Windows.Forms.Label lb_password;
        private System.Windows.Forms.Button btn_showPassword;
        private System.Windows.Forms.ImageList imageList1;
    }
}
