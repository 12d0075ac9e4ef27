namespace OPCExpert
{
  partial class HiddenServers
  {
    private System.Windows.Forms.ListBox lb_Servers;
    private System.Windows.Forms.Button btn_Exit;
    private System.Windows.Forms.Button btn_RestoreServer;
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HiddenServers));
      this.lb_Servers = new System.Windows.Forms.ListBox();
      this.btn_Exit = new System.Windows.Forms.Button();
      this.btn_RestoreServer = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lb_Servers
      // 
      this.lb_Servers.FormattingEnabled = true;
      this.lb_Servers.Location = new System.Drawing.Point(0, 0);
      this.lb_Servers.Name = "lb_Servers";
      this.lb_Servers.Size = new System.Drawing.Size(355, 212);
      this.lb_Servers.TabIndex = 0;
      this.lb_Servers.SelectedIndexChanged += new System.EventHandler(this.lb_Servers_SelectedIndexChanged);
      this.lb_Servers.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lb_Servers_KeyUp);
      // 
      // btn_Exit
      // 
      this.btn_Exit.Location = new System.Drawing.Point(268, 218);
      this.btn_Exit.Name = "btn_Exit";
      this.btn_Exit.Size = new System.Drawing.Size(75, 23);
      this.btn_Exit.TabIndex = 2;
      this.btn_Exit.Text = "&Exit";
      this.btn_Exit.UseVisualStyleBackColor = true;
      this.btn_Exit.Click += new System.EventHandler(this.btn_Exit_Click);
      // 
      // btn_RestoreServer
      // 
      this.btn_RestoreServer.Enabled = false;
      this.btn_RestoreServer.Location = new System.Drawing.Point(176, 218);
      this.btn_RestoreServer.Name = "btn_RestoreServer";
      this.btn_RestoreServer.Size = new System.Drawing.Size(86, 23);
      this.btn_RestoreServer.TabIndex = 1;
      this.btn_RestoreServer.Text = "&Restore Server";
      this.btn_RestoreServer.UseVisualStyleBackColor = true;
      this.btn_RestoreServer.Click += new System.EventHandler(this.btn_RestoreServer_Click);
      // 
      // HiddenServers
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(355, 246);
      this.Controls.Add(this.btn_RestoreServer);
      this.Controls.Add(this.btn_Exit);
      this.Controls.Add(this.lb_Servers);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "HiddenServers";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Hidden Servers";
      this.ResumeLayout(false);
    }
  }
}
