namespace SparkplugBServer
{
    partial class SparkplugBServer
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
            this.components = new System.ComponentModel.Container();
            this.lbl_status = new System.Windows.Forms.Label();
            this.lb_log = new System.Windows.Forms.ListBox();
            this.timer_parent = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lbl_status
            // 
            this.lbl_status.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbl_status.Location = new System.Drawing.Point(0, 0);
            this.lbl_status.Name = "lbl_status";
            this.lbl_status.Padding = new System.Windows.Forms.Padding(4);
            this.lbl_status.Size = new System.Drawing.Size(584, 24);
            this.lbl_status.TabIndex = 0;
            this.lbl_status.Text = "Starting";
            // 
            // lb_log
            // 
            this.lb_log.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lb_log.FormattingEnabled = true;
            this.lb_log.IntegralHeight = false;
            this.lb_log.Location = new System.Drawing.Point(0, 24);
            this.lb_log.Name = "lb_log";
            this.lb_log.Size = new System.Drawing.Size(584, 237);
            this.lb_log.TabIndex = 1;
            // 
            // timer_parent
            // 
            this.timer_parent.Interval = 2000;
            this.timer_parent.Tick += new System.EventHandler(this.timer_parent_Tick);
            // 
            // SparkplugBServer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 261);
            this.Controls.Add(this.lb_log);
            this.Controls.Add(this.lbl_status);
            this.Name = "SparkplugBServer";
            this.Text = "OPC Expert SparkplugB Server";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SparkplugBServer_FormClosed);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lbl_status;
        private System.Windows.Forms.ListBox lb_log;
        private System.Windows.Forms.Timer timer_parent;
    }
}
