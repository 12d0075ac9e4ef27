namespace Json_Server_Reader
{
    partial class JsonServerReader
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JsonServerReader));
            this.label3 = new System.Windows.Forms.Label();
            this.lb_message_count = new System.Windows.Forms.Label();
            this.lb_protobuf_length = new System.Windows.Forms.Label();
            this.lb_json_length = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tb_json = new System.Windows.Forms.TextBox();
            this.tsm_last_json = new System.Windows.Forms.ToolStripMenuItem();
            this.tb_topic = new System.Windows.Forms.TextBox();
            this.tsm_next_json = new System.Windows.Forms.ToolStripMenuItem();
            this.tsm_previous_json = new System.Windows.Forms.ToolStripMenuItem();
            this.tsm_first_json = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.tsm_pause_json = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.cb_show_received = new System.Windows.Forms.CheckBox();
            this.cb_show_send = new System.Windows.Forms.CheckBox();
            this.cb_formatted_json = new System.Windows.Forms.CheckBox();
            this.gb_settings = new System.Windows.Forms.GroupBox();
            this.JsonTreeView = new System.Windows.Forms.TreeView();
            this.label4 = new System.Windows.Forms.Label();
            this.btn_connect = new System.Windows.Forms.Button();
            this.cmb_host = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.gb_settings.SuspendLayout();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(348, 14);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(37, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "&Topic:";
            // 
            // lb_message_count
            // 
            this.lb_message_count.AutoSize = true;
            this.lb_message_count.Location = new System.Drawing.Point(6, 78);
            this.lb_message_count.Name = "lb_message_count";
            this.lb_message_count.Size = new System.Drawing.Size(0, 13);
            this.lb_message_count.TabIndex = 4;
            // 
            // lb_protobuf_length
            // 
            this.lb_protobuf_length.AutoSize = true;
            this.lb_protobuf_length.Location = new System.Drawing.Point(62, 43);
            this.lb_protobuf_length.Name = "lb_protobuf_length";
            this.lb_protobuf_length.Size = new System.Drawing.Size(10, 13);
            this.lb_protobuf_length.TabIndex = 3;
            this.lb_protobuf_length.Text = " ";
            // 
            // lb_json_length
            // 
            this.lb_json_length.AutoSize = true;
            this.lb_json_length.Location = new System.Drawing.Point(62, 20);
            this.lb_json_length.Name = "lb_json_length";
            this.lb_json_length.Size = new System.Drawing.Size(10, 13);
            this.lb_json_length.TabIndex = 1;
            this.lb_json_length.Text = " ";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 43);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Protobuf:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "JSON:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lb_message_count);
            this.groupBox1.Controls.Add(this.lb_protobuf_length);
            this.groupBox1.Controls.Add(this.lb_json_length);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(523, 37);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(249, 103);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Statistics";
            // 
            // tb_json
            // 
            this.tb_json.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tb_json.Location = new System.Drawing.Point(0, 0);
            this.tb_json.Multiline = true;
            this.tb_json.Name = "tb_json";
            this.tb_json.ReadOnly = true;
            this.tb_json.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tb_json.Size = new System.Drawing.Size(421, 221);
            this.tb_json.TabIndex = 0;
            // 
            // tsm_last_json
            // 
            this.tsm_last_json.Name = "tsm_last_json";
            this.tsm_last_json.Size = new System.Drawing.Size(40, 24);
            this.tsm_last_json.Text = "&Last";
            this.tsm_last_json.Click += new System.EventHandler(this.tsm_last_json_Click);
            // 
            // tb_topic
            // 
            this.tb_topic.Location = new System.Drawing.Point(391, 11);
            this.tb_topic.Name = "tb_topic";
            this.tb_topic.ReadOnly = true;
            this.tb_topic.Size = new System.Drawing.Size(381, 20);
            this.tb_topic.TabIndex = 4;
            // 
            // tsm_next_json
            // 
            this.tsm_next_json.Name = "tsm_next_json";
            this.tsm_next_json.Size = new System.Drawing.Size(44, 24);
            this.tsm_next_json.Text = "&Next";
            this.tsm_next_json.Click += new System.EventHandler(this.tsm_next_json_Click);
            // 
            // tsm_previous_json
            // 
            this.tsm_previous_json.Name = "tsm_previous_json";
            this.tsm_previous_json.Size = new System.Drawing.Size(64, 24);
            this.tsm_previous_json.Text = "P&revious";
            this.tsm_previous_json.Click += new System.EventHandler(this.tsm_previous_json_Click);
            // 
            // tsm_first_json
            // 
            this.tsm_first_json.Name = "tsm_first_json";
            this.tsm_first_json.Size = new System.Drawing.Size(41, 24);
            this.tsm_first_json.Text = "&First";
            this.tsm_first_json.Click += new System.EventHandler(this.tsm_first_json_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsm_first_json,
            this.tsm_previous_json,
            this.tsm_pause_json,
            this.tsm_next_json,
            this.tsm_last_json});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(421, 28);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // tsm_pause_json
            // 
            this.tsm_pause_json.Name = "tsm_pause_json";
            this.tsm_pause_json.Size = new System.Drawing.Size(50, 24);
            this.tsm_pause_json.Text = "&Pause";
            this.tsm_pause_json.Click += new System.EventHandler(this.tsm_pause_json_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(351, 146);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.menuStrip1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tb_json);
            this.splitContainer1.Size = new System.Drawing.Size(421, 253);
            this.splitContainer1.SplitterDistance = 28;
            this.splitContainer1.TabIndex = 10;
            // 
            // cb_show_received
            // 
            this.cb_show_received.AutoSize = true;
            this.cb_show_received.Checked = true;
            this.cb_show_received.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_show_received.Location = new System.Drawing.Point(16, 20);
            this.cb_show_received.Name = "cb_show_received";
            this.cb_show_received.Size = new System.Drawing.Size(128, 17);
            this.cb_show_received.TabIndex = 0;
            this.cb_show_received.Text = "S&how received JSON";
            this.cb_show_received.UseVisualStyleBackColor = true;
            // 
            // cb_show_send
            // 
            this.cb_show_send.AutoSize = true;
            this.cb_show_send.Checked = true;
            this.cb_show_send.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_show_send.Location = new System.Drawing.Point(16, 43);
            this.cb_show_send.Name = "cb_show_send";
            this.cb_show_send.Size = new System.Drawing.Size(107, 17);
            this.cb_show_send.TabIndex = 1;
            this.cb_show_send.Text = "Sho&w sent JSON";
            this.cb_show_send.UseVisualStyleBackColor = true;
            // 
            // cb_formatted_json
            // 
            this.cb_formatted_json.AutoSize = true;
            this.cb_formatted_json.Checked = true;
            this.cb_formatted_json.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_formatted_json.Location = new System.Drawing.Point(16, 66);
            this.cb_formatted_json.Name = "cb_formatted_json";
            this.cb_formatted_json.Size = new System.Drawing.Size(131, 17);
            this.cb_formatted_json.TabIndex = 2;
            this.cb_formatted_json.Text = "Show &formatted JSON";
            this.cb_formatted_json.UseVisualStyleBackColor = true;
            // 
            // gb_settings
            // 
            this.gb_settings.Controls.Add(this.cb_show_received);
            this.gb_settings.Controls.Add(this.cb_show_send);
            this.gb_settings.Controls.Add(this.cb_formatted_json);
            this.gb_settings.Location = new System.Drawing.Point(351, 37);
            this.gb_settings.Name = "gb_settings";
            this.gb_settings.Size = new System.Drawing.Size(166, 103);
            this.gb_settings.TabIndex = 6;
            this.gb_settings.TabStop = false;
            this.gb_settings.Text = "Settings";
            // 
            // JsonTreeView
            // 
            this.JsonTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.JsonTreeView.Location = new System.Drawing.Point(12, 37);
            this.JsonTreeView.Name = "JsonTreeView";
            this.JsonTreeView.Size = new System.Drawing.Size(333, 362);
            this.JsonTreeView.TabIndex = 5;
            this.JsonTreeView.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.JsonTreeView_BeforeCollapse);
            this.JsonTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.JsonTreeView_BeforeExpand);
            this.JsonTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TopicTreeView_AfterSelect);
            this.JsonTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.TopicTreeView_NodeMouseClick);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 14);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(32, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "&Host:";
            // 
            // btn_connect
            // 
            this.btn_connect.Location = new System.Drawing.Point(252, 8);
            this.btn_connect.Name = "btn_connect";
            this.btn_connect.Size = new System.Drawing.Size(90, 23);
            this.btn_connect.TabIndex = 2;
            this.btn_connect.Text = "&Connect";
            this.btn_connect.UseVisualStyleBackColor = true;
            this.btn_connect.Click += new System.EventHandler(this.btn_connect_Click);
            // 
            // cmb_host
            // 
            this.cmb_host.FormattingEnabled = true;
            this.cmb_host.Location = new System.Drawing.Point(47, 10);
            this.cmb_host.Name = "cmb_host";
            this.cmb_host.Size = new System.Drawing.Size(199, 21);
            this.cmb_host.TabIndex = 1;
            // 
            // JsonServerReader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 411);
            this.Controls.Add(this.cmb_host);
            this.Controls.Add(this.btn_connect);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.tb_topic);
            this.Controls.Add(this.gb_settings);
            this.Controls.Add(this.JsonTreeView);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(800, 450);
            this.Name = "JsonServerReader";
            this.Text = "OPC Expert Json Server Reader";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.JsonServerReader_FormClosing);
            this.Load += new System.EventHandler(this.JsonServerReader_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.gb_settings.ResumeLayout(false);
            this.gb_settings.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lb_message_count;
        private System.Windows.Forms.Label lb_protobuf_length;
        private System.Windows.Forms.Label lb_json_length;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox tb_json;
        private System.Windows.Forms.ToolStripMenuItem tsm_last_json;
        private System.Windows.Forms.TextBox tb_topic;
        private System.Windows.Forms.ToolStripMenuItem tsm_next_json;
        private System.Windows.Forms.ToolStripMenuItem tsm_previous_json;
        private System.Windows.Forms.ToolStripMenuItem tsm_first_json;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem tsm_pause_json;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.CheckBox cb_show_received;
        private System.Windows.Forms.CheckBox cb_show_send;
        private System.Windows.Forms.CheckBox cb_formatted_json;
        private System.Windows.Forms.GroupBox gb_settings;
        private System.Windows.Forms.TreeView JsonTreeView;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btn_connect;
        private System.Windows.Forms.ComboBox cmb_host;
    }
}
