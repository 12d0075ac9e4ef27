namespace OPCExpert.Modals
{
    partial class AddShortcutServerDialog
    {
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
            this.tb_server_name = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rb_local_connection = new System.Windows.Forms.RadioButton();
            this.rb_tunnel_connection = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.cb_run_as_service = new System.Windows.Forms.CheckBox();
            this.tb_preffix = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tb_url = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_ok = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.cb_run_expert_ua_server_as_service = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tb_server_name
            // 
            this.tb_server_name.Location = new System.Drawing.Point(133, 19);
            this.tb_server_name.MaxLength = 50;
            this.tb_server_name.Name = "tb_server_name";
            this.tb_server_name.Size = new System.Drawing.Size(365, 20);
            this.tb_server_name.TabIndex = 1;
            this.tb_server_name.TextChanged += new System.EventHandler(this.tb_server_name_TextChanged);
            this.tb_server_name.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_server_name_KeyPress);
            this.tb_server_name.Validating += new System.ComponentModel.CancelEventHandler(this.tb_server_name_Validating);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(382, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Enter the Shortcut Server\'s information. Hover over options for more information." +
    "";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Controls.Add(this.cb_run_as_service);
            this.groupBox1.Controls.Add(this.tb_preffix);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.tb_url);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.tb_server_name);
            this.groupBox1.Location = new System.Drawing.Point(12, 37);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(504, 178);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Server appears as:";
            // 
            // rb_local_connection
            // 
            this.rb_local_connection.AutoSize = true;
            this.rb_local_connection.Checked = true;
            this.rb_local_connection.Location = new System.Drawing.Point(7, 43);
            this.rb_local_connection.Name = "rb_local_connection";
            this.rb_local_connection.Size = new System.Drawing.Size(109, 17);
            this.rb_local_connection.TabIndex = 1;
            this.rb_local_connection.TabStop = true;
            this.rb_local_connection.Text = "&Local OPC Expert";
            this.rb_local_connection.UseVisualStyleBackColor = true;
            // 
            // rb_tunnel_connection
            // 
            this.rb_tunnel_connection.AutoSize = true;
            this.rb_tunnel_connection.Location = new System.Drawing.Point(7, 20);
            this.rb_tunnel_connection.Name = "rb_tunnel_connection";
            this.rb_tunnel_connection.Size = new System.Drawing.Size(176, 17);
            this.rb_tunnel_connection.TabIndex = 0;
            this.rb_tunnel_connection.TabStop = true;
            this.rb_tunnel_connection.Text = "&Tunneling (Remote OPC Expert)";
            this.rb_tunnel_connection.UseVisualStyleBackColor = true;

            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Server &name:";
            // 
            // cb_run_as_service
            // 
            this.cb_run_as_service.AutoSize = true;
            this.cb_run_as_service.Checked = true;
            this.cb_run_as_service.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_run_as_service.Location = new System.Drawing.Point(392, 97);
            this.cb_run_as_service.Name = "cb_run_as_service";
            this.cb_run_as_service.Size = new System.Drawing.Size(106, 17);
            this.cb_run_as_service.TabIndex = 6;
            this.cb_run_as_service.Text = "&Run as a service";
            this.cb_run_as_service.UseVisualStyleBackColor = true;
            this.cb_run_as_service.CheckedChanged += new System.EventHandler(this.cb_run_as_service_CheckedChanged);
            // 
            // tb_preffix
            // 
            this.tb_preffix.Location = new System.Drawing.Point(133, 45);
            this.tb_preffix.Name = "tb_preffix";
            this.tb_preffix.Size = new System.Drawing.Size(365, 20);
            this.tb_preffix.TabIndex = 3;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 48);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(36, 13);
            this.label8.TabIndex = 2;
            this.label8.Text = "&Prefix:";
            // 
            // tb_url
            // 
            this.tb_url.Location = new System.Drawing.Point(133, 71);
            this.tb_url.Name = "tb_url";
            this.tb_url.Size = new System.Drawing.Size(365, 20);
            this.tb_url.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 74);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(32, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "&URL:";
            // 
            // btn_cancel
            // 
            this.btn_cancel.Location = new System.Drawing.Point(435, 221);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_cancel.TabIndex = 4;
            this.btn_cancel.Text = "&Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // btn_ok
            // 
            this.btn_ok.Location = new System.Drawing.Point(354, 221);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(75, 23);
            this.btn_ok.TabIndex = 3;
            this.btn_ok.Text = "&OK";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // cb_run_expert_ua_server_as_service
            // 
            this.cb_run_expert_ua_server_as_service.AutoSize = true;
            this.cb_run_expert_ua_server_as_service.Checked = true;
            this.cb_run_expert_ua_server_as_service.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_run_expert_ua_server_as_service.Location = new System.Drawing.Point(12, 227);
            this.cb_run_expert_ua_server_as_service.Name = "cb_run_expert_ua_server_as_service";
            this.cb_run_expert_ua_server_as_service.Size = new System.Drawing.Size(216, 17);
            this.cb_run_expert_ua_server_as_service.TabIndex = 2;
            this.cb_run_expert_ua_server_as_service.Text = "Run OPC Expert UA Server as a service";
            this.cb_run_expert_ua_server_as_service.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rb_local_connection);
            this.groupBox2.Controls.Add(this.rb_tunnel_connection);
            this.groupBox2.Location = new System.Drawing.Point(133, 97);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(249, 75);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Connection Type:";
            // 
            // AddShortcutServerDialog
            // 
            this.AcceptButton = this.btn_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(528, 256);
            this.Controls.Add(this.cb_run_expert_ua_server_as_service);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddShortcutServerDialog";
            this.Text = "Create Shortcut Server";
            this.Load += new System.EventHandler(this.AddShortcutServerDialog_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.TextBox tb_server_name;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox tb_url;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.TextBox tb_preffix;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckBox cb_run_as_service;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.CheckBox cb_run_expert_ua_server_as_service;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rb_local_connection;
        private System.Windows.Forms.RadioButton rb_tunnel_connection;
    }
}
