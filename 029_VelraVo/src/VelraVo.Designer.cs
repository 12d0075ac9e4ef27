namespace VelraVo
{
    partial class VelraVo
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lvMessages = new System.Windows.Forms.ListView();
            this.ch_Level = new System.Windows.Forms.ColumnHeader();
            this.ch_Source = new System.Windows.Forms.ColumnHeader();
            this.ch_Time = new System.Windows.Forms.ColumnHeader();
            this.ch_ErrorCode = new System.Windows.Forms.ColumnHeader();
            this.ch_ComputerName = new System.Windows.Forms.ColumnHeader();
            this.ch_Description = new System.Windows.Forms.ColumnHeader();
            this.cmsMessagesRightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.TSMI_MessagesLevel = new System.Windows.Forms.ToolStripMenuItem();
            this.TSMI_MessagesDateTime = new System.Windows.Forms.ToolStripMenuItem();
            this.TSMI_MessagesErrorCode = new System.Windows.Forms.ToolStripMenuItem();
            this.TSMI_MessagesComputerName = new System.Windows.Forms.ToolStripMenuItem();
            this.TSMI_MessagesDescription = new System.Windows.Forms.ToolStripMenuItem();
            this.TSMI_MessagesSource = new System.Windows.Forms.ToolStripMenuItem();
            this.TSMI_ClearMessages = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsMessagesRightClick.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvMessages
            // 
            this.lvMessages.AllowDrop = true;
            this.lvMessages.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ch_Level,
            this.ch_Source,
            this.ch_Time,
            this.ch_ErrorCode,
            this.ch_ComputerName,
            this.ch_Description});
            this.lvMessages.ContextMenuStrip = this.cmsMessagesRightClick;
            this.lvMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvMessages.HideSelection = false;
            this.lvMessages.Location = new System.Drawing.Point(0, 0);
            this.lvMessages.MultiSelect = false;
            this.lvMessages.Name = "lvMessages";
            this.lvMessages.Size = new System.Drawing.Size(800, 450);
            this.lvMessages.TabIndex = 1;
            this.lvMessages.UseCompatibleStateImageBehavior = false;
            this.lvMessages.View = System.Windows.Forms.View.Details;
            this.lvMessages.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvMessages_ColumnClick);
            this.lvMessages.DoubleClick += new System.EventHandler(this.lvMessages_DoubleClick);
            // 
            // ch_Level
            // 
            this.ch_Level.Text = "Level";
            this.ch_Level.Width = 83;
            // 
            // ch_Source
            // 
            this.ch_Source.Text = "Source";
            this.ch_Source.Width = 100;
            // 
            // ch_Time
            // 
            this.ch_Time.Text = "Date/Time";
            this.ch_Time.Width = 180;
            // 
            // ch_ErrorCode
            // 
            this.ch_ErrorCode.Text = "Error Code";
            this.ch_ErrorCode.Width = 100;
            // 
            // ch_ComputerName
            // 
            this.ch_ComputerName.Text = "Computer Name";
            this.ch_ComputerName.Width = 100;
            // 
            // ch_Description
            // 
            this.ch_Description.Text = "Description";
            this.ch_Description.Width = 600;
            // 
            // cmsMessagesRightClick
            // 
            this.cmsMessagesRightClick.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TSMI_MessagesLevel,
            this.TSMI_MessagesDateTime,
            this.TSMI_MessagesErrorCode,
            this.TSMI_MessagesComputerName,
            this.TSMI_MessagesDescription,
            this.TSMI_MessagesSource});
            this.cmsMessagesRightClick.Name = "cmsMessagesRightClick";
            this.cmsMessagesRightClick.Size = new System.Drawing.Size(164, 136);
            this.cmsMessagesRightClick.Opening += new System.ComponentModel.CancelEventHandler(this.cmsMessagesRightClick_Opening);
            // 
            // TSMI_MessagesLevel
            // 
            this.TSMI_MessagesLevel.Checked = true;
            this.TSMI_MessagesLevel.CheckState = System.Windows.Forms.CheckState.Checked;
            this.TSMI_MessagesLevel.Name = "TSMI_MessagesLevel";
            this.TSMI_MessagesLevel.Size = new System.Drawing.Size(163, 22);
            this.TSMI_MessagesLevel.Text = "Level";
            this.TSMI_MessagesLevel.Click += new System.EventHandler(this.ts_Messages_Level_Click);
            // 
            // TSMI_MessagesDateTime
            // 
            this.TSMI_MessagesDateTime.Checked = true;
            this.TSMI_MessagesDateTime.CheckState = System.Windows.Forms.CheckState.Checked;
            this.TSMI_MessagesDateTime.Name = "TSMI_MessagesDateTime";
            this.TSMI_MessagesDateTime.Size = new System.Drawing.Size(163, 22);
            this.TSMI_MessagesDateTime.Text = "Date/Time";
            this.TSMI_MessagesDateTime.Click += new System.EventHandler(this.ts_Messages_DateTime_Click);
            // 
            // TSMI_MessagesErrorCode
            // 
            this.TSMI_MessagesErrorCode.Checked = true;
            this.TSMI_MessagesErrorCode.CheckState = System.Windows.Forms.CheckState.Checked;
            this.TSMI_MessagesErrorCode.Name = "TSMI_MessagesErrorCode";
            this.TSMI_MessagesErrorCode.Size = new System.Drawing.Size(163, 22);
            this.TSMI_MessagesErrorCode.Text = "Error Code";
            this.TSMI_MessagesErrorCode.Click += new System.EventHandler(this.ts_Messages_ErrorCode_Click);
            // 
            // TSMI_MessagesComputerName
            // 
            this.TSMI_MessagesComputerName.Checked = true;
            this.TSMI_MessagesComputerName.CheckState = System.Windows.Forms.CheckState.Checked;
            this.TSMI_MessagesComputerName.Name = "TSMI_MessagesComputerName";
            this.TSMI_MessagesComputerName.Size = new System.Drawing.Size(163, 22);
            this.TSMI_MessagesComputerName.Text = "Computer Name";
            this.TSMI_MessagesComputerName.Click += new System.EventHandler(this.ts_Messages_ComputerName_Click);
            // 
            // TSMI_MessagesDescription
            // 
            this.TSMI_MessagesDescription.Checked = true;
            this.TSMI_MessagesDescription.CheckState = System.Windows.Forms.CheckState.Checked;
            this.TSMI_MessagesDescription.Name = "TSMI_MessagesDescription";
            this.TSMI_MessagesDescription.Size = new System.Drawing.Size(163, 22);
            this.TSMI_MessagesDescription.Text = "Description";
            this.TSMI_MessagesDescription.Click += new System.EventHandler(this.ts_Messages_Description_Click);
            // 
            // TSMI_MessagesSource
            // 
            this.TSMI_MessagesSource.Checked = true;
            this.TSMI_MessagesSource.CheckState = System.Windows.Forms.CheckState.Checked;
            this.TSMI_MessagesSource.Name = "TSMI_MessagesSource";
            this.TSMI_MessagesSource.Size = new System.Drawing.Size(163, 22);
            this.TSMI_MessagesSource.Text = "Source";
            this.TSMI_MessagesSource.Click += new System.EventHandler(this.TSMI_MessagesSource_Click);
            // 
            // TSMI_ClearMessages
            // 
            this.TSMI_ClearMessages.Enabled = false;
            this.TSMI_ClearMessages.Name = "TSMI_ClearMessages";
            this.TSMI_ClearMessages.Size = new System.Drawing.Size(214, 22);
            this.TSMI_ClearMessages.Text = "&Clear Messages";
            this.TSMI_ClearMessages.Click += new System.EventHandler(this.TSMI_ClearMessages_Click);
            // 
            // VelraVo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lvMessages);
            this.Name = "VelraVo";
            this.Size = new System.Drawing.Size(800, 450);
            this.cmsMessagesRightClick.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView lvMessages;
        private System.Windows.Forms.ContextMenuStrip cmsMessagesRightClick;
        private System.Windows.Forms.ToolStripMenuItem TSMI_ClearMessages;
        private System.Windows.Forms.ToolStripMenuItem TSMI_MessagesLevel;
        private System.Windows.Forms.ToolStripMenuItem TSMI_MessagesDateTime;
        private System.Windows.Forms.ToolStripMenuItem TSMI_MessagesErrorCode;
        private System.Windows.Forms.ToolStripMenuItem TSMI_MessagesComputerName;
        private System.Windows.Forms.ToolStripMenuItem TSMI_MessagesDescription;
        private System.Windows.Forms.ColumnHeader ch_Level;
        private System.Windows.Forms.ColumnHeader ch_Time;
        private System.Windows.Forms.ColumnHeader ch_ErrorCode;
        private System.Windows.Forms.ColumnHeader ch_ComputerName;
        private System.Windows.Forms.ColumnHeader ch_Description;
        private System.Windows.Forms.ToolStripMenuItem TSMI_MessagesSource;
        private System.Windows.Forms.ColumnHeader ch_Source;
    }
}
