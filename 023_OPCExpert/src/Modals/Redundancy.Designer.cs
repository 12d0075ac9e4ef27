namespace OPCExpert.Modals
{
    partial class Redundancy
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Redundancy));
            this.lv_Servers = new System.Windows.Forms.ListView();
            this.col_Name = new System.Windows.Forms.ColumnHeader();
            this.col_Computer = new System.Windows.Forms.ColumnHeader();
            this.col_ProgID = new System.Windows.Forms.ColumnHeader();
            this.col_GUID = new System.Windows.Forms.ColumnHeader();
            this.col_Status = new System.Windows.Forms.ColumnHeader();
            this.btn_Apply = new System.Windows.Forms.Button();
            this.btn_FailoverNow = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.gb_FailoverMode = new System.Windows.Forms.GroupBox();
            this.rb_FailCold = new System.Windows.Forms.RadioButton();
            this.rb_FailWarm = new System.Windows.Forms.RadioButton();
            this.rb_FailHot = new System.Windows.Forms.RadioButton();
            this.cb_PromotePrimary = new System.Windows.Forms.CheckBox();
            this.tb_RedundantServerName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cb_RunRedundancyasService = new System.Windows.Forms.CheckBox();
            this.cb_Enableredundancydaserver = new System.Windows.Forms.CheckBox();
            this.cb_UseTunneledRedundancy = new System.Windows.Forms.CheckBox();
            this.cb_RetryFailedCalls = new System.Windows.Forms.CheckBox();
            this.nud_startupdelay = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.gb_FailoverMode.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_startupdelay)).BeginInit();
            this.SuspendLayout();
            // 
            // lv_Servers
            // 
            this.lv_Servers.AllowDrop = true;
            this.lv_Servers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.col_Name,
            this.col_Computer,
            this.col_ProgID,
            this.col_GUID,
            this.col_Status});
            this.lv_Servers.FullRowSelect = true;
            this.lv_Servers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lv_Servers.HideSelection = false;
            this.lv_Servers.Location = new System.Drawing.Point(12, 34);
            this.lv_Servers.Name = "lv_Servers";
            this.lv_Servers.ShowGroups = false;
            this.lv_Servers.Size = new System.Drawing.Size(680, 112);
            this.lv_Servers.TabIndex = 2;
            this.lv_Servers.UseCompatibleStateImageBehavior = false;
            this.lv_Servers.View = System.Windows.Forms.View.Details;
            this.lv_Servers.DragDrop += new System.Windows.Forms.DragEventHandler(this.lv_Servers_DragDrop);
            this.lv_Servers.DragOver += new System.Windows.Forms.DragEventHandler(this.lv_Servers_DragOver);
            this.lv_Servers.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lv_Servers_KeyUp);
            // 
            // col_Name
            // 
            this.col_Name.Text = "Name";
            this.col_Name.Width = 200;
            // 
            // col_Computer
            // 
            this.col_Computer.Text = "Computer";
            // 
            // col_ProgID
            // 
            this.col_ProgID.Text = "Prog ID";
            this.col_ProgID.Width = 150;
            // 
            // col_GUID
            // 
            this.col_GUID.Text = "GUID";
            this.col_GUID.Width = 200;
            // 
            // col_Status
            // 
            this.col_Status.Text = "Status";
            this.col_Status.Width = 100;
            // 
            // btn_Apply
            // 
            this.btn_Apply.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_Apply.Location = new System.Drawing.Point(536, 207);
            this.btn_Apply.Name = "btn_Apply";
            this.btn_Apply.Size = new System.Drawing.Size(75, 23);
            this.btn_Apply.TabIndex = 13;
            this.btn_Apply.Text = "&OK";
            this.btn_Apply.UseVisualStyleBackColor = true;
            this.btn_Apply.Click += new System.EventHandler(this.btn_Apply_Click);
            // 
            // btn_FailoverNow
            // 
            this.btn_FailoverNow.Enabled = false;
            this.btn_FailoverNow.Location = new System.Drawing.Point(446, 207);
            this.btn_FailoverNow.Name = "btn_FailoverNow";
            this.btn_FailoverNow.Size = new System.Drawing.Size(84, 23);
            this.btn_FailoverNow.TabIndex = 12;
            this.btn_FailoverNow.Text = "Failover Now";
            this.btn_FailoverNow.UseVisualStyleBackColor = true;
            this.btn_FailoverNow.Visible = false;
            this.btn_FailoverNow.Click += new System.EventHandler(this.btn_FailoverNow_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(617, 207);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 14;
            this.btn_Cancel.Text = "&Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // gb_FailoverMode
            // 
            this.gb_FailoverMode.Controls.Add(this.rb_FailCold);
            this.gb_FailoverMode.Controls.Add(this.rb_FailWarm);
            this.gb_FailoverMode.Controls.Add(this.rb_FailHot);
            this.gb_FailoverMode.Location = new System.Drawing.Point(12, 152);
            this.gb_FailoverMode.Name = "gb_FailoverMode";
            this.gb_FailoverMode.Size = new System.Drawing.Size(163, 44);
            this.gb_FailoverMode.TabIndex = 3;
            this.gb_FailoverMode.TabStop = false;
            this.gb_FailoverMode.Text = "Failover Mode";
            // 
            // rb_FailCold
            // 
            this.rb_FailCold.AutoSize = true;
            this.rb_FailCold.Location = new System.Drawing.Point(111, 16);
            this.rb_FailCold.Name = "rb_FailCold";
            this.rb_FailCold.Size = new System.Drawing.Size(46, 17);
            this.rb_FailCold.TabIndex = 2;
            this.rb_FailCold.Tag = Resources.RedundantServer.FailOverMode.Cold;
            this.rb_FailCold.Text = "&Cold";
            this.rb_FailCold.UseVisualStyleBackColor = true;
            this.rb_FailCold.CheckedChanged += new System.EventHandler(this.rb_FailCold_CheckedChanged);
            // 
            // rb_FailWarm
            // 
            this.rb_FailWarm.AutoSize = true;
            this.rb_FailWarm.Location = new System.Drawing.Point(55, 16);
            this.rb_FailWarm.Name = "rb_FailWarm";
            this.rb_FailWarm.Size = new System.Drawing.Size(53, 17);
            this.rb_FailWarm.TabIndex = 1;
            this.rb_FailWarm.Tag = Resources.RedundantServer.FailOverMode.Warm;
            this.rb_FailWarm.Text = "&Warm";
            this.rb_FailWarm.UseVisualStyleBackColor = true;
            // 
            // rb_FailHot
            // 
            this.rb_FailHot.AutoSize = true;
            this.rb_FailHot.Checked = true;
            this.rb_FailHot.Location = new System.Drawing.Point(10, 16);
            this.rb_FailHot.Name = "rb_FailHot";
            this.rb_FailHot.Size = new System.Drawing.Size(42, 17);
            this.rb_FailHot.TabIndex = 0;
            this.rb_FailHot.TabStop = true;
            this.rb_FailHot.Tag = Resources.RedundantServer.FailOverMode.Hot;
            this.rb_FailHot.Text = "&Hot";
            this.rb_FailHot.UseVisualStyleBackColor = true;
            // 
            // cb_PromotePrimary
            // 
            this.cb_PromotePrimary.AutoSize = true;
            this.cb_PromotePrimary.Checked = true;
            this.cb_PromotePrimary.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_PromotePrimary.Location = new System.Drawing.Point(328, 180);
            this.cb_PromotePrimary.Name = "cb_PromotePrimary";
            this.cb_PromotePrimary.Size = new System.Drawing.Size(327, 17);
            this.cb_PromotePrimary.TabIndex = 8;
            this.cb_PromotePrimary.Text = "Promote standby to primary status when primary OPC server fails";
            this.cb_PromotePrimary.UseVisualStyleBackColor = true;
            this.cb_PromotePrimary.Visible = false;
            // 
            // tb_RedundantServerName
            // 
            this.tb_RedundantServerName.Location = new System.Drawing.Point(143, 8);
            this.tb_RedundantServerName.Name = "tb_RedundantServerName";
            this.tb_RedundantServerName.Size = new System.Drawing.Size(342, 20);
            this.tb_RedundantServerName.TabIndex = 1;
            this.tb_RedundantServerName.TextChanged += new System.EventHandler(this.tb_RedundantServerName_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Redundant Server &Name:";
            // 
            // cb_RunRedundancyasService
            // 
            this.cb_RunRedundancyasService.AutoSize = true;
            this.cb_RunRedundancyasService.Checked = true;
            this.cb_RunRedundancyasService.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_RunRedundancyasService.Location = new System.Drawing.Point(181, 159);
            this.cb_RunRedundancyasService.Name = "cb_RunRedundancyasService";
            this.cb_RunRedundancyasService.Size = new System.Drawing.Size(144, 17);
            this.cb_RunRedundancyasService.TabIndex = 4;
            this.cb_RunRedundancyasService.Text = "&Run as Windows service";
            this.cb_RunRedundancyasService.UseVisualStyleBackColor = true;
            // 
            // cb_Enableredundancydaserver
            // 
            this.cb_Enableredundancydaserver.AutoSize = true;
            this.cb_Enableredundancydaserver.Checked = true;
            this.cb_Enableredundancydaserver.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_Enableredundancydaserver.Location = new System.Drawing.Point(181, 180);
            this.cb_Enableredundancydaserver.Name = "cb_Enableredundancydaserver";
            this.cb_Enableredundancydaserver.Size = new System.Drawing.Size(134, 17);
            this.cb_Enableredundancydaserver.TabIndex = 7;
            this.cb_Enableredundancydaserver.Text = "&Enable OPC DA server";
            this.cb_Enableredundancydaserver.UseVisualStyleBackColor = true;
            // 
            // cb_UseTunneledRedundancy
            // 
            this.cb_UseTunneledRedundancy.AutoSize = true;
            this.cb_UseTunneledRedundancy.Checked = true;
            this.cb_UseTunneledRedundancy.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_UseTunneledRedundancy.Location = new System.Drawing.Point(328, 159);
            this.cb_UseTunneledRedundancy.Name = "cb_UseTunneledRedundancy";
            this.cb_UseTunneledRedundancy.Size = new System.Drawing.Size(157, 17);
            this.cb_UseTunneledRedundancy.TabIndex = 5;
            this.cb_UseTunneledRedundancy.Text = "&Use Tunneled Redundancy";
            this.cb_UseTunneledRedundancy.UseVisualStyleBackColor = true;
            this.cb_UseTunneledRedundancy.CheckedChanged += new System.EventHandler(this.cb_UseTunneledRedundancy_CheckedChanged);
            // 
            // cb_RetryFailedCalls
            // 
            this.cb_RetryFailedCalls.AutoSize = true;
            this.cb_RetryFailedCalls.Location = new System.Drawing.Point(181, 201);
            this.cb_RetryFailedCalls.Name = "cb_RetryFailedCalls";
            this.cb_RetryFailedCalls.Size = new System.Drawing.Size(170, 17);
            this.cb_RetryFailedCalls.TabIndex = 11;
            this.cb_RetryFailedCalls.Text = "Retry failed calls on secondary";
            this.cb_RetryFailedCalls.UseVisualStyleBackColor = true;
            this.cb_RetryFailedCalls.Visible = false;
            // 
            // nud_startupdelay
            // 
            this.nud_startupdelay.Location = new System.Drawing.Point(93, 202);
            this.nud_startupdelay.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nud_startupdelay.Name = "nud_startupdelay";
            this.nud_startupdelay.Size = new System.Drawing.Size(42, 20);
            this.nud_startupdelay.TabIndex = 10;
            this.nud_startupdelay.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 206);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Start up delay:";
            // 
            // Redundancy
            // 
            this.AcceptButton = this.btn_Apply;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(704, 242);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.nud_startupdelay);
            this.Controls.Add(this.cb_RetryFailedCalls);
            this.Controls.Add(this.cb_UseTunneledRedundancy);
            this.Controls.Add(this.cb_Enableredundancydaserver);
            this.Controls.Add(this.cb_RunRedundancyasService);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tb_RedundantServerName);
            this.Controls.Add(this.cb_PromotePrimary);
            this.Controls.Add(this.gb_FailoverMode);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_FailoverNow);
            this.Controls.Add(this.btn_Apply);
            this.Controls.Add(this.lv_Servers);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Redundancy";
            this.Text = "Redundancy";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Redundancy_Load);
            this.gb_FailoverMode.ResumeLayout(false);
            this.gb_FailoverMode.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_startupdelay)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListView lv_Servers;
        private System.Windows.Forms.ColumnHeader col_Name;
        private System.Windows.Forms.ColumnHeader col_ProgID;
        private System.Windows.Forms.ColumnHeader col_GUID;
        private System.Windows.Forms.ColumnHeader col_Status;
        private System.Windows.Forms.Button btn_Apply;
        private System.Windows.Forms.Button btn_FailoverNow;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.GroupBox gb_FailoverMode;
        private System.Windows.Forms.RadioButton rb_FailCold;
        private System.Windows.Forms.RadioButton rb_FailWarm;
        private System.Windows.Forms.RadioButton rb_FailHot;
        private System.Windows.Forms.CheckBox cb_PromotePrimary;
        private System.Windows.Forms.TextBox tb_RedundantServerName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ColumnHeader col_Computer;
        private System.Windows.Forms.CheckBox cb_RunRedundancyasService;
        private System.Windows.Forms.CheckBox cb_Enableredundancydaserver;
        private System.Windows.Forms.CheckBox cb_UseTunneledRedundancy;
        private System.Windows.Forms.CheckBox cb_RetryFailedCalls;
        private System.Windows.Forms.NumericUpDown nud_startupdelay;
        private System.Windows.Forms.Label label2;
    }
}
