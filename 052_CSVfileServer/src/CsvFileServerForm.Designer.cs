namespace CSVfileServer
{
    partial class CsvFileServerForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CsvFileServerForm));
            this.fileMenuStep = new System.Windows.Forms.MenuStrip();
            this.ftsmFile = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveConfigFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmGenerateConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.btnCreateNewRule = new System.Windows.Forms.ToolStripMenuItem();
            this.addReferenceFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openTreeViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setAsActiveConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gbConfig = new System.Windows.Forms.GroupBox();
            this.tbDescription = new System.Windows.Forms.TextBox();
            this.listBoxRules = new System.Windows.Forms.ListBox();
            this.btnDeleteRule = new System.Windows.Forms.Button();
            this.btnCreateRule = new System.Windows.Forms.Button();
            this.btnMoveDown = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.btnMoveUp = new System.Windows.Forms.Button();
            this.tbReference = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.dataListView = new System.Windows.Forms.ListView();
            this.lvContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.fitColumnsToViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fixedColumnWidthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.lbRulesContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.editRuleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setActiveReferenceFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuStep.SuspendLayout();
            this.gbConfig.SuspendLayout();
            this.lvContextMenu.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.lbRulesContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // fileMenuStep
            // 
            this.fileMenuStep.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ftsmFile,
            this.tsmGenerateConfig,
            this.helpToolStripMenuItem});
            this.fileMenuStep.Location = new System.Drawing.Point(0, 0);
            this.fileMenuStep.Name = "fileMenuStep";
            this.fileMenuStep.Size = new System.Drawing.Size(896, 24);
            this.fileMenuStep.TabIndex = 0;
            this.fileMenuStep.Text = "menuStrip1";
            // 
            // ftsmFile
            // 
            this.ftsmFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.openToolStripMenuItem,
            this.saveConfigFileToolStripMenuItem,
            this.saveAsToolStripMenuItem});
            this.ftsmFile.Name = "ftsmFile";
            this.ftsmFile.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.ftsmFile.Size = new System.Drawing.Size(37, 20);
            this.ftsmFile.Text = "&File";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+N";
            this.newToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.newToolStripMenuItem.Text = "&New";
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.openToolStripMenuItem.Text = "&Open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // saveConfigFileToolStripMenuItem
            // 
            this.saveConfigFileToolStripMenuItem.Name = "saveConfigFileToolStripMenuItem";
            this.saveConfigFileToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+S";
            this.saveConfigFileToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.saveConfigFileToolStripMenuItem.Text = "&Save";
            this.saveConfigFileToolStripMenuItem.Click += new System.EventHandler(this.saveConfigFileToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+Shift+S";
            this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.saveAsToolStripMenuItem.Text = "Save &As";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // tsmGenerateConfig
            // 
            this.tsmGenerateConfig.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnCreateNewRule,
            this.addReferenceFileToolStripMenuItem,
            this.openTreeViewToolStripMenuItem,
            this.setAsActiveConfigurationToolStripMenuItem,
            this.setActiveReferenceFileToolStripMenuItem});
            this.tsmGenerateConfig.Name = "tsmGenerateConfig";
            this.tsmGenerateConfig.Size = new System.Drawing.Size(46, 20);
            this.tsmGenerateConfig.Text = "&Tools";
            // 
            // btnCreateNewRule
            // 
            this.btnCreateNewRule.Name = "btnCreateNewRule";
            this.btnCreateNewRule.Size = new System.Drawing.Size(219, 22);
            this.btnCreateNewRule.Text = "&Create New Rule";
            this.btnCreateNewRule.Click += new System.EventHandler(this.btnDeclareRules_Click);
            // 
            // addReferenceFileToolStripMenuItem
            // 
            this.addReferenceFileToolStripMenuItem.Enabled = false;
            this.addReferenceFileToolStripMenuItem.Name = "addReferenceFileToolStripMenuItem";
            this.addReferenceFileToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.addReferenceFileToolStripMenuItem.Text = "Add &Reference file";
            this.addReferenceFileToolStripMenuItem.Click += new System.EventHandler(this.addReferenceFileToolStripMenuItem_Click);
            // 
            // openTreeViewToolStripMenuItem
            // 
            this.openTreeViewToolStripMenuItem.Name = "openTreeViewToolStripMenuItem";
            this.openTreeViewToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.openTreeViewToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.openTreeViewToolStripMenuItem.Text = "&Open TreeView";
            this.openTreeViewToolStripMenuItem.Click += new System.EventHandler(this.openTreeViewToolStripMenuItem_Click);
            // 
            // setAsActiveConfigurationToolStripMenuItem
            // 
            this.setAsActiveConfigurationToolStripMenuItem.Name = "setAsActiveConfigurationToolStripMenuItem";
            this.setAsActiveConfigurationToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.setAsActiveConfigurationToolStripMenuItem.Text = "&Set As Active Configuration";
            this.setAsActiveConfigurationToolStripMenuItem.Click += new System.EventHandler(this.setAsActiveConfigurationToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.aboutToolStripMenuItem.Text = "&About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // gbConfig
            // 
            this.gbConfig.Controls.Add(this.tbDescription);
            this.gbConfig.Controls.Add(this.listBoxRules);
            this.gbConfig.Controls.Add(this.btnDeleteRule);
            this.gbConfig.Controls.Add(this.btnCreateRule);
            this.gbConfig.Controls.Add(this.btnMoveDown);
            this.gbConfig.Controls.Add(this.btnMoveUp);
            this.gbConfig.Location = new System.Drawing.Point(12, 28);
            this.gbConfig.Name = "gbConfig";
            this.gbConfig.Size = new System.Drawing.Size(254, 355);
            this.gbConfig.TabIndex = 1;
            this.gbConfig.TabStop = false;
            this.gbConfig.Text = "Configuration";
            // 
            // tbDescription
            // 
            this.tbDescription.Location = new System.Drawing.Point(7, 292);
            this.tbDescription.Multiline = true;
            this.tbDescription.Name = "tbDescription";
            this.tbDescription.ReadOnly = true;
            this.tbDescription.Size = new System.Drawing.Size(241, 51);
            this.tbDescription.TabIndex = 5;
            // 
            // listBoxRules
            // 
            this.listBoxRules.FormattingEnabled = true;
            this.listBoxRules.Location = new System.Drawing.Point(7, 19);
            this.listBoxRules.Name = "listBoxRules";
            this.listBoxRules.Size = new System.Drawing.Size(241, 238);
            this.listBoxRules.TabIndex = 0;
            this.toolTip1.SetToolTip(this.listBoxRules, "Container for list of rules");
            this.listBoxRules.SelectedIndexChanged += new System.EventHandler(this.listBoxRules_SelectedIndexChanged);
            this.listBoxRules.DragDrop += new System.Windows.Forms.DragEventHandler(this.listBoxRules_DragDrop);
            this.listBoxRules.DragOver += new System.Windows.Forms.DragEventHandler(this.listBoxRules_DragOver);
            this.listBoxRules.DoubleClick += new System.EventHandler(this.listBoxRules_DoubleClick);
            this.listBoxRules.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBoxRules_KeyDown);
            this.listBoxRules.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBoxRules_MouseDown);
            // 
            // btnDeleteRule
            // 
            this.btnDeleteRule.Location = new System.Drawing.Point(173, 263);
            this.btnDeleteRule.Name = "btnDeleteRule";
            this.btnDeleteRule.Size = new System.Drawing.Size(75, 23);
            this.btnDeleteRule.TabIndex = 4;
            this.btnDeleteRule.Text = "&Delete";
            this.toolTip1.SetToolTip(this.btnDeleteRule, "Delete selected rule");
            this.btnDeleteRule.UseVisualStyleBackColor = true;
            this.btnDeleteRule.Click += new System.EventHandler(this.btnDeleteRule_Click);
            // 
            // btnCreateRule
            // 
            this.btnCreateRule.Location = new System.Drawing.Point(92, 263);
            this.btnCreateRule.Name = "btnCreateRule";
            this.btnCreateRule.Size = new System.Drawing.Size(75, 23);
            this.btnCreateRule.TabIndex = 3;
            this.btnCreateRule.Text = "C&reate";
            this.toolTip1.SetToolTip(this.btnCreateRule, "Create a new rule");
            this.btnCreateRule.UseVisualStyleBackColor = true;
            this.btnCreateRule.Click += new System.EventHandler(this.btnCreateRule_Click);
            // 
            // btnMoveDown
            // 
            this.btnMoveDown.Enabled = false;
            this.btnMoveDown.ImageList = this.imageList1;
            this.btnMoveDown.Location = new System.Drawing.Point(37, 263);
            this.btnMoveDown.Name = "btnMoveDown";
            this.btnMoveDown.Size = new System.Drawing.Size(24, 23);
            this.btnMoveDown.TabIndex = 2;
            this.toolTip1.SetToolTip(this.btnMoveDown, "Move selected rule on position down");
            this.btnMoveDown.UseVisualStyleBackColor = true;
            this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // btnMoveUp
            // 
            this.btnMoveUp.Enabled = false;
            this.btnMoveUp.ImageList = this.imageList1;
            this.btnMoveUp.Location = new System.Drawing.Point(7, 263);
            this.btnMoveUp.Name = "btnMoveUp";
            this.btnMoveUp.Size = new System.Drawing.Size(24, 23);
            this.btnMoveUp.TabIndex = 1;
            this.toolTip1.SetToolTip(this.btnMoveUp, "Move selected rule on position up");
            this.btnMoveUp.UseVisualStyleBackColor = true;
            this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
            // 
            // tbReference
            // 
            this.tbReference.AllowDrop = true;
            this.tbReference.Enabled = false;
            this.tbReference.Location = new System.Drawing.Point(18, 404);
            this.tbReference.Name = "tbReference";
            this.tbReference.Size = new System.Drawing.Size(242, 20);
            this.tbReference.TabIndex = 4;
            this.toolTip1.SetToolTip(this.tbReference, "Reference file name");
            this.tbReference.DragDrop += new System.Windows.Forms.DragEventHandler(this.tbReference_DragDrop);
            this.tbReference.DragEnter += new System.Windows.Forms.DragEventHandler(this.tbReference_DragEnter);
            this.tbReference.DragOver += new System.Windows.Forms.DragEventHandler(this.tbReference_DragOver);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Enabled = false;
            this.label5.Location = new System.Drawing.Point(15, 388);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(79, 13);
            this.label5.TabIndex = 3;
            this.label5.Text = "R&eference File:";
            // 
            // dataListView
            // 
            this.dataListView.AllowColumnReorder = true;
            this.dataListView.AllowDrop = true;
            this.dataListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataListView.AutoArrange = false;
            this.dataListView.BackColor = System.Drawing.SystemColors.Window;
            this.dataListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.dataListView.ContextMenuStrip = this.lvContextMenu;
            this.dataListView.FullRowSelect = true;
            this.dataListView.GridLines = true;
            this.dataListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.dataListView.HideSelection = false;
            this.dataListView.LabelEdit = true;
            this.dataListView.Location = new System.Drawing.Point(272, 28);
            this.dataListView.Name = "dataListView";
            this.dataListView.Size = new System.Drawing.Size(612, 410);
            this.dataListView.TabIndex = 2;
            this.dataListView.UseCompatibleStateImageBehavior = false;
            this.dataListView.View = System.Windows.Forms.View.Details;
            this.dataListView.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView1_DragDrop);
            this.dataListView.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView1_DragEnter);
            this.dataListView.DragOver += new System.Windows.Forms.DragEventHandler(this.listView1_DragOver);
            // 
            // lvContextMenu
            // 
            this.lvContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fitColumnsToViewToolStripMenuItem,
            this.fixedColumnWidthToolStripMenuItem});
            this.lvContextMenu.Name = "listViewContextMenu";
            this.lvContextMenu.Size = new System.Drawing.Size(184, 48);
            // 
            // fitColumnsToViewToolStripMenuItem
            // 
            this.fitColumnsToViewToolStripMenuItem.Name = "fitColumnsToViewToolStripMenuItem";
            this.fitColumnsToViewToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.fitColumnsToViewToolStripMenuItem.Text = "&Fit Columns to View";
            this.fitColumnsToViewToolStripMenuItem.Click += new System.EventHandler(this.fitColumnsToViewToolStripMenuItem_Click);
            // 
            // fixedColumnWidthToolStripMenuItem
            // 
            this.fixedColumnWidthToolStripMenuItem.Name = "fixedColumnWidthToolStripMenuItem";
            this.fixedColumnWidthToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.fixedColumnWidthToolStripMenuItem.Text = "F&ixed Column Width";
            this.fixedColumnWidthToolStripMenuItem.Click += new System.EventHandler(this.fixedColumnWidthToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 452);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(896, 22);
            this.statusStrip1.TabIndex = 5;
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(137, 17);
            this.statusLabel.Text = "Open or drop file to start";
            // 
            // lbRulesContextMenu
            // 
            this.lbRulesContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editRuleToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.insertToolStripMenuItem,
            this.moveupToolStripMenuItem,
            this.moveDownToolStripMenuItem});
            this.lbRulesContextMenu.Name = "lbRulesContextMenu";
            this.lbRulesContextMenu.Size = new System.Drawing.Size(138, 114);
            // 
            // editRuleToolStripMenuItem
            // 
            this.editRuleToolStripMenuItem.Name = "editRuleToolStripMenuItem";
            this.editRuleToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.editRuleToolStripMenuItem.Text = "&Edit ";
            this.editRuleToolStripMenuItem.Click += new System.EventHandler(this.editRuleToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.deleteToolStripMenuItem.Text = "&Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // insertToolStripMenuItem
            // 
            this.insertToolStripMenuItem.Enabled = false;
            this.insertToolStripMenuItem.Name = "insertToolStripMenuItem";
            this.insertToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.insertToolStripMenuItem.Text = "&Insert";
            // 
            // moveupToolStripMenuItem
            // 
            this.moveupToolStripMenuItem.Name = "moveupToolStripMenuItem";
            this.moveupToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.moveupToolStripMenuItem.Text = "Move &up";
            // 
            // moveDownToolStripMenuItem
            // 
            this.moveDownToolStripMenuItem.Name = "moveDownToolStripMenuItem";
            this.moveDownToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.moveDownToolStripMenuItem.Text = "Move d&own";
            // 
            // setActiveReferenceFileToolStripMenuItem
            // 
            this.setActiveReferenceFileToolStripMenuItem.Name = "setActiveReferenceFileToolStripMenuItem";
            this.setActiveReferenceFileToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.setActiveReferenceFileToolStripMenuItem.Text = "S&et Active Reference file";
            this.setActiveReferenceFileToolStripMenuItem.Click += new System.EventHandler(this.setActiveReferenceFileToolStripMenuItem_Click);
            // 
            // CsvFileServerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(896, 474);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.dataListView);
            this.Controls.Add(this.gbConfig);
            this.Controls.Add(this.fileMenuStep);
            this.Controls.Add(this.tbReference);
            this.Controls.Add(this.label5);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = this.fileMenuStep;
            this.MinimumSize = new System.Drawing.Size(456, 513);
            this.Name = "CsvFileServerForm";
            this.Text = " OPC Expert File Server Configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CsvFileServerForm_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CsvFileServerForm_KeyDown);
            this.fileMenuStep.ResumeLayout(false);
            this.fileMenuStep.PerformLayout();
            this.gbConfig.ResumeLayout(false);
            this.gbConfig.PerformLayout();
            this.lvContextMenu.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.lbRulesContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip fileMenuStep;
        private System.Windows.Forms.ToolStripMenuItem ftsmFile;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.GroupBox gbConfig;
        private System.Windows.Forms.ListView dataListView;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripMenuItem tsmGenerateConfig;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.ContextMenuStrip lvContextMenu;
        private System.Windows.Forms.ToolStripMenuItem fitColumnsToViewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem btnCreateNewRule;
        private System.Windows.Forms.ToolStripMenuItem saveConfigFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.TextBox tbReference;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ToolStripMenuItem addReferenceFileToolStripMenuItem;
        private System.Windows.Forms.Button btnMoveDown;
        private System.Windows.Forms.Button btnMoveUp;
        private System.Windows.Forms.Button btnDeleteRule;
        private System.Windows.Forms.Button btnCreateRule;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ListBox listBoxRules;
        private System.Windows.Forms.TextBox tbDescription;
        private System.Windows.Forms.ContextMenuStrip lbRulesContextMenu;
        private System.Windows.Forms.ToolStripMenuItem editRuleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem insertToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveupToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveDownToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openTreeViewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fixedColumnWidthToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setAsActiveConfigurationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setActiveReferenceFileToolStripMenuItem;
    }
}
