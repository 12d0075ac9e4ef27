namespace UAServerTab
{
    partial class UAServerTab
    {
        #region Windows Form Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitInterface = new System.Windows.Forms.SplitContainer();
            this.menStrpMessages = new System.Windows.Forms.MenuStrip();
            this.menItmMessages = new System.Windows.Forms.ToolStripMenuItem();
            this.menItmClearAllMessages = new System.Windows.Forms.ToolStripMenuItem();
            this.menItmClearMessage = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip2 = new System.Windows.Forms.StatusStrip();
            this.tlStrpLbl_ServerStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.lbl_ServerStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.splitBridge = new System.Windows.Forms.SplitContainer();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tlStrpLbl_LastFileLoaded = new System.Windows.Forms.ToolStripStatusLabel();
            this.lbl_LastFileLoaded = new System.Windows.Forms.ToolStripStatusLabel();
            this.menStrpBridgeEditCut = new System.Windows.Forms.MenuStrip();
            this.cutBridge_MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lbl_ServerName = new System.Windows.Forms.Label();
            this.lbl_ServerHeading = new System.Windows.Forms.Label();
            this.lv_VirtualBridge = new System.Windows.Forms.ListView();
            this.AlarmColumn = new System.Windows.Forms.ColumnHeader();
            this.SourceAccessResultColumn = new System.Windows.Forms.ColumnHeader();
            this.DestAccessResultColumn = new System.Windows.Forms.ColumnHeader();
            this.SourceComputerColumn = new System.Windows.Forms.ColumnHeader();
            this.DestinationComputerColumn = new System.Windows.Forms.ColumnHeader();
            this.SourceServerColumn = new System.Windows.Forms.ColumnHeader();
            this.DestinationServerColumn = new System.Windows.Forms.ColumnHeader();
            this.SourceItemIDColumn = new System.Windows.Forms.ColumnHeader();
            this.DestinationItemIDColumn = new System.Windows.Forms.ColumnHeader();
            this.SourceItemNameColumn = new System.Windows.Forms.ColumnHeader();
            this.DestinationItemNameColumn = new System.Windows.Forms.ColumnHeader();
            this.SourceItemValueColumn = new System.Windows.Forms.ColumnHeader();
            this.DestinationItemValueColumn = new System.Windows.Forms.ColumnHeader();
            this.SourceItemTimestampColumn = new System.Windows.Forms.ColumnHeader();
            this.DestinationItemTimestampColumn = new System.Windows.Forms.ColumnHeader();
            this.SourceItemQualityColumn = new System.Windows.Forms.ColumnHeader();
            this.DestinationItemQualityColumn = new System.Windows.Forms.ColumnHeader();
            this.UpdateRateColumn = new System.Windows.Forms.ColumnHeader();
            this.SourceDataTypeColumn = new System.Windows.Forms.ColumnHeader();
            this.DestinationDataTypeColumn = new System.Windows.Forms.ColumnHeader();
            this.EnabledColumn = new System.Windows.Forms.ColumnHeader();
            this.MarkedForDeletionColumn = new System.Windows.Forms.ColumnHeader();
            this.PausedColumn = new System.Windows.Forms.ColumnHeader();
            this.ExpressionColumn = new System.Windows.Forms.ColumnHeader();
            this.SourceAlias = new System.Windows.Forms.ColumnHeader();
            this.DestAlias = new System.Windows.Forms.ColumnHeader();
            this.ItemType = new System.Windows.Forms.ColumnHeader();
            this.menStrpBridgeTopCutCopyPaste = new System.Windows.Forms.MenuStrip();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.menItmShowListView = new System.Windows.Forms.ToolStripMenuItem();
            this.menItmShowTreeView = new System.Windows.Forms.ToolStripMenuItem();
            this.splitInterface.Panel1.SuspendLayout();
            this.splitInterface.Panel2.SuspendLayout();
            this.splitInterface.SuspendLayout();
            this.menStrpMessages.SuspendLayout();
            this.statusStrip2.SuspendLayout();
            this.splitBridge.Panel1.SuspendLayout();
            this.splitBridge.Panel2.SuspendLayout();
            this.splitBridge.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.menStrpBridgeEditCut.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitInterface
            // 
            this.splitInterface.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitInterface.Location = new System.Drawing.Point(0, 24);
            this.splitInterface.Name = "splitInterface";
            this.splitInterface.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitInterface.Panel1
            // 
            this.splitInterface.Panel1.Controls.Add(this.menStrpMessages);
            this.splitInterface.Panel1.Controls.Add(this.statusStrip2);
            this.splitInterface.Panel1.Controls.Add(this.splitBridge);
            // 
            // splitInterface.Panel2
            // 
            this.splitInterface.Panel2.Controls.Add(this.lbl_ServerName);
            this.splitInterface.Panel2.Controls.Add(this.lbl_ServerHeading);
            this.splitInterface.Size = new System.Drawing.Size(1253, 664);
            this.splitInterface.SplitterDistance = 628;
            this.splitInterface.TabIndex = 6;
            // 
            // menStrpMessages
            // 
            this.menStrpMessages.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menStrpMessages.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menItmMessages});
            this.menStrpMessages.Location = new System.Drawing.Point(0, 0);
            this.menStrpMessages.Name = "menStrpMessages";
            this.menStrpMessages.Size = new System.Drawing.Size(1253, 28);
            this.menStrpMessages.TabIndex = 8;
            this.menStrpMessages.Text = "menuStrip1";
            // 
            // menItmMessages
            // 
            this.menItmMessages.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menItmClearAllMessages,
            this.menItmClearMessage});
            this.menItmMessages.Name = "menItmMessages";
            this.menItmMessages.Size = new System.Drawing.Size(53, 26);
            this.menItmMessages.Text = "Edit";
            this.menItmMessages.DropDownOpening += new System.EventHandler(this.menuItemMessages_DropDownOpening);
            // 
            // menItmClearAllMessages
            // 
            this.menItmClearAllMessages.Name = "menItmClearAllMessages";
            this.menItmClearAllMessages.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.menItmClearAllMessages.Size = new System.Drawing.Size(183, 26);
            this.menItmClearAllMessages.Text = "Clear All";
            this.menItmClearAllMessages.Click += new System.EventHandler(this.btn_ClearMessagesClick);
            // 
            // menItmClearMessage
            // 
            this.menItmClearMessage.Name = "menItmClearMessage";
            this.menItmClearMessage.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Control)
                        | System.Windows.Forms.Keys.C)));
            this.menItmClearMessage.Size = new System.Drawing.Size(183, 26);
            this.menItmClearMessage.Text = "Clear Message";
            this.menItmClearMessage.Click += new System.EventHandler(this.menuItemClearMessages_Click);
            // 
            // statusStrip2
            // 
            this.statusStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tlStrpLbl_ServerStatus,
            this.lbl_ServerStatus});
            this.statusStrip2.Location = new System.Drawing.Point(0, 608);
            this.statusStrip2.Name = "statusStrip2";
            this.statusStrip2.Size = new System.Drawing.Size(1253, 20);
            this.statusStrip2.TabIndex = 7;
            this.statusStrip2.Text = "statusStrip1";
            // 
            // tlStrpLbl_ServerStatus
            // 
            this.tlStrpLbl_ServerStatus.Name = "tlStrpLbl_ServerStatus";
            this.tlStrpLbl_ServerStatus.Size = new System.Drawing.Size(53, 15);
            this.tlStrpLbl_ServerStatus.Text = "Status:";
            this.tlStrpLbl_ServerStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl_ServerStatus
            // 
            this.lbl_ServerStatus.ForeColor = System.Drawing.Color.Red;
            this.lbl_ServerStatus.Name = "lbl_ServerStatus";
            this.lbl_ServerStatus.Size = new System.Drawing.Size(0, 15);
            this.lbl_ServerStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // splitBridge
            // 
            this.splitBridge.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitBridge.Location = new System.Drawing.Point(0, 28);
            this.splitBridge.Name = "splitBridge";
            this.splitBridge.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitBridge.Panel1
            // 
            this.splitBridge.Panel1.Controls.Add(this.statusStrip1);
            // 
            // splitBridge.Panel2
            // 
            this.splitBridge.Panel2.Controls.Add(this.menStrpBridgeEditCut);
            this.splitBridge.Panel2.Controls.Add(this.lv_VirtualBridge);
            this.splitBridge.Size = new System.Drawing.Size(1253, 580);
            this.splitBridge.SplitterDistance = 366;
            this.splitBridge.TabIndex = 5;
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tlStrpLbl_LastFileLoaded,
            this.lbl_LastFileLoaded});
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1253, 20);
            this.statusStrip1.TabIndex = 6;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tlStrpLbl_LastFileLoaded
            // 
            this.tlStrpLbl_LastFileLoaded.Name = "tlStrpLbl_LastFileLoaded";
            this.tlStrpLbl_LastFileLoaded.Size = new System.Drawing.Size(112, 15);
            this.tlStrpLbl_LastFileLoaded.Text = "Last file loaded:";
            this.tlStrpLbl_LastFileLoaded.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl_LastFileLoaded
            // 
            this.lbl_LastFileLoaded.ForeColor = System.Drawing.Color.Red;
            this.lbl_LastFileLoaded.Name = "lbl_LastFileLoaded";
            this.lbl_LastFileLoaded.Size = new System.Drawing.Size(0, 15);
            this.lbl_LastFileLoaded.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // menStrpBridgeEditCut
            // 
            this.menStrpBridgeEditCut.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menStrpBridgeEditCut.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cutBridge_MenuItem});
            this.menStrpBridgeEditCut.Location = new System.Drawing.Point(0, 0);
            this.menStrpBridgeEditCut.Name = "menStrpBridgeEditCut";
            this.menStrpBridgeEditCut.Size = new System.Drawing.Size(1253, 28);
            this.menStrpBridgeEditCut.TabIndex = 1;
            this.menStrpBridgeEditCut.Text = "menuStrip1";
            // 
            // cutBridge_MenuItem
            // 
            this.cutBridge_MenuItem.Name = "cutBridge_MenuItem";
            this.cutBridge_MenuItem.Size = new System.Drawing.Size(53, 26);
            this.cutBridge_MenuItem.Text = "Edit";
            this.cutBridge_MenuItem.DropDownOpening += new System.EventHandler(this.cutBridge_MenuItem_DropDownOpening);
            // 
            // lbl_ServerName
            // 
            this.lbl_ServerName.AutoSize = true;
            this.lbl_ServerName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_ServerName.ForeColor = System.Drawing.Color.Red;
            this.lbl_ServerName.Location = new System.Drawing.Point(237, 6);
            this.lbl_ServerName.Name = "lbl_ServerName";
            this.lbl_ServerName.Size = new System.Drawing.Size(0, 19);
            this.lbl_ServerName.TabIndex = 1;
            this.lbl_ServerName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl_ServerHeading
            // 
            this.lbl_ServerHeading.AutoSize = true;
            this.lbl_ServerHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_ServerHeading.Location = new System.Drawing.Point(8, 6);
            this.lbl_ServerHeading.Name = "lbl_ServerHeading";
            this.lbl_ServerHeading.Size = new System.Drawing.Size(0, 19);
            this.lbl_ServerHeading.TabIndex = 0;
            this.lbl_ServerHeading.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lv_VirtualBridge
            // 
            this.lv_VirtualBridge.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lv_VirtualBridge.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.AlarmColumn,
            this.SourceAccessResultColumn,
            this.DestAccessResultColumn,
            this.SourceComputerColumn,
            this.DestinationComputerColumn,
            this.SourceServerColumn,
            this.DestinationServerColumn,
            this.SourceItemIDColumn,
            this.DestinationItemIDColumn,
            this.SourceItemNameColumn,
            this.DestinationItemNameColumn,
            this.SourceItemValueColumn,
            this.DestinationItemValueColumn,
            this.SourceItemTimestampColumn,
            this.DestinationItemTimestampColumn,
            this.SourceItemQualityColumn,
            this.DestinationItemQualityColumn,
            this.UpdateRateColumn,
            this.SourceDataTypeColumn,
            this.DestinationDataTypeColumn,
            this.EnabledColumn,
            this.MarkedForDeletionColumn,
            this.PausedColumn,
            this.ExpressionColumn,
            this.SourceAlias,
            this.DestAlias,
            this.ItemType});
            this.lv_VirtualBridge.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lv_VirtualBridge.FullRowSelect = true;
            this.lv_VirtualBridge.GridLines = true;
            this.lv_VirtualBridge.Location = new System.Drawing.Point(0, 28);
            this.lv_VirtualBridge.Name = "lv_VirtualBridge";
            this.lv_VirtualBridge.Size = new System.Drawing.Size(1253, 182);
            this.lv_VirtualBridge.TabIndex = 3;
            this.lv_VirtualBridge.UseCompatibleStateImageBehavior = false;
            this.lv_VirtualBridge.View = System.Windows.Forms.View.Details;
            // 
            // AlarmColumn
            // 
            this.AlarmColumn.Text = "Alarm";
            // 
            // SourceAccessResultColumn
            // 
            this.SourceAccessResultColumn.Text = "Source Status";
            // 
            // DestAccessResultColumn
            // 
            this.DestAccessResultColumn.Text = "Destination Status";
            // 
            // SourceComputerColumn
            // 
            this.SourceComputerColumn.Text = "SourceComputer";
            this.SourceComputerColumn.Width = 160;
            // 
            // DestinationComputerColumn
            // 
            this.DestinationComputerColumn.Text = "DestinationComputer";
            this.DestinationComputerColumn.Width = 160;
            // 
            // SourceServerColumn
            // 
            this.SourceServerColumn.Text = "SourceServer";
            this.SourceServerColumn.Width = 140;
            // 
            // DestinationServerColumn
            // 
            this.DestinationServerColumn.Text = "DestinationServer";
            this.DestinationServerColumn.Width = 140;
            // 
            // SourceItemIDColumn
            // 
            this.SourceItemIDColumn.Text = "SourceItemID";
            this.SourceItemIDColumn.Width = 200;
            // 
            // DestinationItemIDColumn
            // 
            this.DestinationItemIDColumn.Text = "DestinationItemID";
            this.DestinationItemIDColumn.Width = 200;
            // 
            // SourceItemNameColumn
            // 
            this.SourceItemNameColumn.Text = "SourceItemName";
            this.SourceItemNameColumn.Width = 175;
            // 
            // DestinationItemNameColumn
            // 
            this.DestinationItemNameColumn.Text = "DestinationItemName";
            this.DestinationItemNameColumn.Width = 175;
            // 
            // SourceItemValueColumn
            // 
            this.SourceItemValueColumn.Text = "SourceValue";
            this.SourceItemValueColumn.Width = 100;
            // 
            // DestinationItemValueColumn
            // 
            this.DestinationItemValueColumn.Text = "DestinationValue";
            this.DestinationItemValueColumn.Width = 100;
            // 
            // SourceItemTimestampColumn
            // 
            this.SourceItemTimestampColumn.Text = "SourceTimeStamp";
            // 
            // DestinationItemTimestampColumn
            // 
            this.DestinationItemTimestampColumn.Text = "DestinationTimeStamp";
            // 
            // SourceItemQualityColumn
            // 
            this.SourceItemQualityColumn.Text = "SourceQuality";
            this.SourceItemQualityColumn.Width = 160;
            // 
            // DestinationItemQualityColumn
            // 
            this.DestinationItemQualityColumn.Text = "DestinationQuality";
            this.DestinationItemQualityColumn.Width = 160;
            // 
            // UpdateRateColumn
            // 
            this.UpdateRateColumn.Text = "UpdateRate";
            // 
            // SourceDataTypeColumn
            // 
            this.SourceDataTypeColumn.Text = "SourceDataType";
            this.SourceDataTypeColumn.Width = 160;
            // 
            // DestinationDataTypeColumn
            // 
            this.DestinationDataTypeColumn.Text = "DestinationDataType";
            this.DestinationDataTypeColumn.Width = 160;
            // 
            // EnabledColumn
            // 
            this.EnabledColumn.Text = "Enabled";
            this.EnabledColumn.Width = 100;
            // 
            // MarkedForDeletionColumn
            // 
            this.MarkedForDeletionColumn.Text = "Deleted";
            // 
            // PausedColumn
            // 
            this.PausedColumn.Text = "Paused";
            // 
            // ExpressionColumn
            // 
            this.ExpressionColumn.Text = "Expression";
            // 
            // SourceAlias
            // 
            this.SourceAlias.Text = "SourceAlias";
            // 
            // DestAlias
            // 
            this.DestAlias.Text = "DestAlias";
            // 
            // ItemType
            // 
            this.ItemType.Text = "ItemType";
            // 
            // menStrpBridgeTopCutCopyPaste
            // 
            this.menStrpBridgeTopCutCopyPaste.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menStrpBridgeTopCutCopyPaste.Location = new System.Drawing.Point(0, 0);
            this.menStrpBridgeTopCutCopyPaste.Name = "menStrpBridgeTopCutCopyPaste";
            this.menStrpBridgeTopCutCopyPaste.Size = new System.Drawing.Size(0, 0);
            this.menStrpBridgeTopCutCopyPaste.TabIndex = 1;
            this.menStrpBridgeTopCutCopyPaste.Text = "menuStrip1";
            // 
            // menuStrip1
            // 
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menItmShowListView,
            this.menItmShowTreeView});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1253, 24);
            this.menuStrip1.TabIndex = 7;
            this.menuStrip1.Visible = false;
            // 
            // menItmShowListView
            // 
            this.menItmShowListView.Checked = true;
            this.menItmShowListView.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menItmShowListView.Name = "menItmShowListView";
            this.menItmShowListView.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Control)
                        | System.Windows.Forms.Keys.L)));
            this.menItmShowListView.Size = new System.Drawing.Size(150, 29);
            this.menItmShowListView.Text = "List View";
            this.menItmShowListView.Click += new System.EventHandler(this.menItmShowListView_Click);
            // 
            // menItmShowTreeView
            // 
            this.menItmShowTreeView.Name = "menItmShowTreeView";
            this.menItmShowTreeView.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Control)
                        | System.Windows.Forms.Keys.T)));
            this.menItmShowTreeView.Size = new System.Drawing.Size(148, 29);
            this.menItmShowTreeView.Text = "Tree/IOI View";
            this.menItmShowTreeView.Click += new System.EventHandler(this.menItmShowTreeView_Click);
            // 
            // UAServerTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.splitInterface);
            this.Name = "UAServerTab";
            this.Size = new System.Drawing.Size(1253, 664);
            this.splitInterface.Panel1.ResumeLayout(false);
            this.splitInterface.Panel1.PerformLayout();
            this.splitInterface.Panel2.ResumeLayout(false);
            this.splitInterface.Panel2.PerformLayout();
            this.splitInterface.ResumeLayout(false);
            this.menStrpMessages.ResumeLayout(false);
            this.menStrpMessages.PerformLayout();
            this.statusStrip2.ResumeLayout(false);
            this.statusStrip2.PerformLayout();
            this.splitBridge.Panel1.ResumeLayout(false);
            this.splitBridge.Panel1.PerformLayout();
            this.splitBridge.Panel2.ResumeLayout(false);
            this.splitBridge.Panel2.PerformLayout();
            this.splitBridge.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menStrpBridgeEditCut.ResumeLayout(false);
            this.menStrpBridgeEditCut.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.SplitContainer splitInterface;
        private System.Windows.Forms.SplitContainer splitBridge;
        private System.Windows.Forms.Label lbl_ServerHeading;
        private System.Windows.Forms.MenuStrip menStrpBridgeTopCutCopyPaste;
        private System.Windows.Forms.Label lbl_ServerName;
        private System.Windows.Forms.MenuStrip menStrpBridgeEditCut;
        private System.Windows.Forms.ToolStripMenuItem cutBridge_MenuItem;
        private System.Windows.Forms.ColumnHeader AlarmColumn;
        private System.Windows.Forms.ColumnHeader SourceComputerColumn;
        private System.Windows.Forms.ColumnHeader DestinationComputerColumn;
        private System.Windows.Forms.ColumnHeader SourceServerColumn;
        private System.Windows.Forms.ColumnHeader DestinationServerColumn;
        private System.Windows.Forms.ColumnHeader SourceItemIDColumn;
        private System.Windows.Forms.ColumnHeader DestinationItemIDColumn;
        private System.Windows.Forms.ColumnHeader SourceItemValueColumn;
        private System.Windows.Forms.ColumnHeader DestinationItemValueColumn;
        private System.Windows.Forms.ColumnHeader SourceItemTimestampColumn;
        private System.Windows.Forms.ColumnHeader DestinationItemTimestampColumn;
        private System.Windows.Forms.ColumnHeader SourceItemQualityColumn;
        private System.Windows.Forms.ColumnHeader DestinationItemQualityColumn;
        private System.Windows.Forms.ColumnHeader UpdateRateColumn;
        private System.Windows.Forms.ColumnHeader SourceItemNameColumn;
        private System.Windows.Forms.ColumnHeader DestinationItemNameColumn;
        private System.Windows.Forms.ColumnHeader SourceDataTypeColumn;
        private System.Windows.Forms.ColumnHeader DestinationDataTypeColumn;
        private System.Windows.Forms.ColumnHeader EnabledColumn;
        private System.Windows.Forms.ColumnHeader MarkedForDeletionColumn;
        private System.Windows.Forms.ColumnHeader PausedColumn;
        private System.Windows.Forms.ColumnHeader ExpressionColumn;
        private System.Windows.Forms.ListView lv_VirtualBridge;
        private System.Windows.Forms.ColumnHeader SourceAccessResultColumn;
        private System.Windows.Forms.ColumnHeader DestAccessResultColumn;
        private System.Windows.Forms.StatusStrip statusStrip2;
        private System.Windows.Forms.ToolStripStatusLabel tlStrpLbl_ServerStatus;
        private System.Windows.Forms.ToolStripStatusLabel lbl_ServerStatus;
        private System.Windows.Forms.ColumnHeader SourceAlias;
        private System.Windows.Forms.ColumnHeader DestAlias;
        private System.Windows.Forms.MenuStrip menStrpMessages;
        private System.Windows.Forms.ToolStripMenuItem menItmMessages;
        private System.Windows.Forms.ToolStripMenuItem menItmClearAllMessages;
        private System.Windows.Forms.ToolStripMenuItem menItmClearMessage;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel tlStrpLbl_LastFileLoaded;
        private System.Windows.Forms.ToolStripStatusLabel lbl_LastFileLoaded;
        private System.Windows.Forms.ColumnHeader ItemType;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem menItmShowListView;
        private System.Windows.Forms.ToolStripMenuItem menItmShowTreeView;
    }
}
