namespace Auto_Update_Dialog
{
    partial class AutoUpdateDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoUpdateDialog));
            this.btn_process = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cb_rescue_shortcut = new System.Windows.Forms.CheckBox();
            this.cb_rescue_move = new System.Windows.Forms.CheckBox();
            this.cb_reinstall = new System.Windows.Forms.CheckBox();
            this.cb_add_desktop_shortcut = new System.Windows.Forms.CheckBox();
            this.cb_set_as_admin = new System.Windows.Forms.CheckBox();
            this.cb_move_to_folder = new System.Windows.Forms.CheckBox();
            this.cb_stop_processes = new System.Windows.Forms.CheckBox();
            this.cb_uninstall_services = new System.Windows.Forms.CheckBox();
            this.tb_file_location = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btn_browse_source = new System.Windows.Forms.Button();
            this.tb_browse_destination = new System.Windows.Forms.Button();
            this.tb_destination = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lv_files = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.ss_strip1 = new System.Windows.Forms.StatusStrip();
            this.tsp_progress_bar = new System.Windows.Forms.ToolStripProgressBar();
            this.groupBox1.SuspendLayout();
            this.ss_strip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_process
            // 
            this.btn_process.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_process.Enabled = false;
            this.btn_process.Location = new System.Drawing.Point(657, 352);
            this.btn_process.Name = "btn_process";
            this.btn_process.Size = new System.Drawing.Size(99, 25);
            this.btn_process.TabIndex = 8;
            this.btn_process.Text = "&Start Setup";
            this.btn_process.UseVisualStyleBackColor = true;
            this.btn_process.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cb_rescue_shortcut);
            this.groupBox1.Controls.Add(this.cb_rescue_move);
            this.groupBox1.Controls.Add(this.cb_reinstall);
            this.groupBox1.Controls.Add(this.cb_add_desktop_shortcut);
            this.groupBox1.Controls.Add(this.cb_set_as_admin);
            this.groupBox1.Controls.Add(this.cb_move_to_folder);
            this.groupBox1.Controls.Add(this.cb_stop_processes);
            this.groupBox1.Controls.Add(this.cb_uninstall_services);
            this.groupBox1.Location = new System.Drawing.Point(12, 64);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(217, 282);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Options";
            // 
            // cb_rescue_shortcut
            // 
            this.cb_rescue_shortcut.AutoSize = true;
            this.cb_rescue_shortcut.Checked = true;
            this.cb_rescue_shortcut.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_rescue_shortcut.Location = new System.Drawing.Point(15, 178);
            this.cb_rescue_shortcut.Name = "cb_rescue_shortcut";
            this.cb_rescue_shortcut.Size = new System.Drawing.Size(189, 17);
            this.cb_rescue_shortcut.TabIndex = 7;
            this.cb_rescue_shortcut.Text = "A&dd OPC Rescue desktop shorcut";
            this.cb_rescue_shortcut.UseVisualStyleBackColor = true;
            // 
            // cb_rescue_move
            // 
            this.cb_rescue_move.AutoSize = true;
            this.cb_rescue_move.Checked = true;
            this.cb_rescue_move.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_rescue_move.Location = new System.Drawing.Point(15, 156);
            this.cb_rescue_move.Name = "cb_rescue_move";
            this.cb_rescue_move.Size = new System.Drawing.Size(196, 17);
            this.cb_rescue_move.TabIndex = 6;
            this.cb_rescue_move.Text = "M&ove OPC Rescue to Program Files";
            this.cb_rescue_move.UseVisualStyleBackColor = true;
            // 
            // cb_reinstall
            // 
            this.cb_reinstall.AutoSize = true;
            this.cb_reinstall.Enabled = false;
            this.cb_reinstall.Location = new System.Drawing.Point(15, 134);
            this.cb_reinstall.Name = "cb_reinstall";
            this.cb_reinstall.Size = new System.Drawing.Size(108, 17);
            this.cb_reinstall.TabIndex = 5;
            this.cb_reinstall.Text = "&Reinstall services";
            this.cb_reinstall.UseVisualStyleBackColor = true;
            // 
            // cb_add_desktop_shortcut
            // 
            this.cb_add_desktop_shortcut.AutoSize = true;
            this.cb_add_desktop_shortcut.Checked = true;
            this.cb_add_desktop_shortcut.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_add_desktop_shortcut.Location = new System.Drawing.Point(15, 112);
            this.cb_add_desktop_shortcut.Name = "cb_add_desktop_shortcut";
            this.cb_add_desktop_shortcut.Size = new System.Drawing.Size(185, 17);
            this.cb_add_desktop_shortcut.TabIndex = 4;
            this.cb_add_desktop_shortcut.Text = "&Add OPC Expert desktop shortcut";
            this.cb_add_desktop_shortcut.UseVisualStyleBackColor = true;
            // 
            // cb_set_as_admin
            // 
            this.cb_set_as_admin.AutoSize = true;
            this.cb_set_as_admin.Checked = true;
            this.cb_set_as_admin.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_set_as_admin.Location = new System.Drawing.Point(15, 90);
            this.cb_set_as_admin.Name = "cb_set_as_admin";
            this.cb_set_as_admin.Size = new System.Drawing.Size(148, 17);
            this.cb_set_as_admin.TabIndex = 3;
            this.cb_set_as_admin.Text = "Set to &run as administrator";
            this.cb_set_as_admin.UseVisualStyleBackColor = true;
            // 
            // cb_move_to_folder
            // 
            this.cb_move_to_folder.AutoSize = true;
            this.cb_move_to_folder.Checked = true;
            this.cb_move_to_folder.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_move_to_folder.Location = new System.Drawing.Point(15, 68);
            this.cb_move_to_folder.Name = "cb_move_to_folder";
            this.cb_move_to_folder.Size = new System.Drawing.Size(152, 17);
            this.cb_move_to_folder.TabIndex = 2;
            this.cb_move_to_folder.Text = "&Move to OPC Expert folder";
            this.cb_move_to_folder.UseVisualStyleBackColor = true;
            // 
            // cb_stop_processes
            // 
            this.cb_stop_processes.AutoSize = true;
            this.cb_stop_processes.Checked = true;
            this.cb_stop_processes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_stop_processes.Location = new System.Drawing.Point(15, 24);
            this.cb_stop_processes.Name = "cb_stop_processes";
            this.cb_stop_processes.Size = new System.Drawing.Size(157, 17);
            this.cb_stop_processes.TabIndex = 0;
            this.cb_stop_processes.Text = "&Stop OPC Expert processes";
            this.cb_stop_processes.UseVisualStyleBackColor = true;
            // 
            // cb_uninstall_services
            // 
            this.cb_uninstall_services.AutoSize = true;
            this.cb_uninstall_services.Checked = true;
            this.cb_uninstall_services.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_uninstall_services.Location = new System.Drawing.Point(15, 46);
            this.cb_uninstall_services.Name = "cb_uninstall_services";
            this.cb_uninstall_services.Size = new System.Drawing.Size(166, 17);
            this.cb_uninstall_services.TabIndex = 1;
            this.cb_uninstall_services.Text = "&Uninstall OPC Expert services";
            this.cb_uninstall_services.UseVisualStyleBackColor = true;
            // 
            // tb_file_location
            // 
            this.tb_file_location.AllowDrop = true;
            this.tb_file_location.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.tb_file_location.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.tb_file_location.Location = new System.Drawing.Point(130, 12);
            this.tb_file_location.Name = "tb_file_location";
            this.tb_file_location.Size = new System.Drawing.Size(581, 20);
            this.tb_file_location.TabIndex = 1;
            this.tb_file_location.TextChanged += new System.EventHandler(this.tb_file_location_TextChanged);
            this.tb_file_location.DragDrop += new System.Windows.Forms.DragEventHandler(this.tb_file_location_DragDrop);
            this.tb_file_location.DragEnter += new System.Windows.Forms.DragEventHandler(this.tb_file_location_DragEnter);
            this.tb_file_location.DragOver += new System.Windows.Forms.DragEventHandler(this.tb_file_location_DragOver);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(24, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Source file location:";
            // 
            // btn_browse_source
            // 
            this.btn_browse_source.Location = new System.Drawing.Point(717, 10);
            this.btn_browse_source.Name = "btn_browse_source";
            this.btn_browse_source.Size = new System.Drawing.Size(39, 23);
            this.btn_browse_source.TabIndex = 2;
            this.btn_browse_source.Text = "...";
            this.btn_browse_source.UseVisualStyleBackColor = true;
            this.btn_browse_source.Click += new System.EventHandler(this.btn_browse_Click);
            // 
            // tb_browse_destination
            // 
            this.tb_browse_destination.Location = new System.Drawing.Point(717, 36);
            this.tb_browse_destination.Name = "tb_browse_destination";
            this.tb_browse_destination.Size = new System.Drawing.Size(39, 23);
            this.tb_browse_destination.TabIndex = 5;
            this.tb_browse_destination.Text = "...";
            this.tb_browse_destination.UseVisualStyleBackColor = true;
            this.tb_browse_destination.Click += new System.EventHandler(this.tb_browse_destination_Click);
            // 
            // tb_destination
            // 
            this.tb_destination.Location = new System.Drawing.Point(130, 38);
            this.tb_destination.Name = "tb_destination";
            this.tb_destination.Size = new System.Drawing.Size(581, 20);
            this.tb_destination.TabIndex = 4;
            this.tb_destination.TextChanged += new System.EventHandler(this.tb_destination_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(24, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(92, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Destination folder:";
            // 
            // lv_files
            // 
            this.lv_files.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lv_files.CheckBoxes = true;
            this.lv_files.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lv_files.GridLines = true;
            this.lv_files.HideSelection = false;
            this.lv_files.Location = new System.Drawing.Point(235, 74);
            this.lv_files.Name = "lv_files";
            this.lv_files.Size = new System.Drawing.Size(521, 272);
            this.lv_files.TabIndex = 7;
            this.lv_files.UseCompatibleStateImageBehavior = false;
            this.lv_files.View = System.Windows.Forms.View.Details;
            this.lv_files.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lv_files_ItemChecked);
            this.lv_files.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lv_files_ItemSelectionChanged);
            this.lv_files.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lv_files_KeyDown);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Remove these files and folders from destination folder";
            this.columnHeader1.Width = 517;
            // 
            // ss_strip1
            // 
            this.ss_strip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsp_progress_bar});
            this.ss_strip1.Location = new System.Drawing.Point(0, 380);
            this.ss_strip1.Name = "ss_strip1";
            this.ss_strip1.Size = new System.Drawing.Size(768, 22);
            this.ss_strip1.TabIndex = 9;
            this.ss_strip1.Text = "statusStrip1";
            // 
            // tsp_progress_bar
            // 
            this.tsp_progress_bar.Name = "tsp_progress_bar";
            this.tsp_progress_bar.Size = new System.Drawing.Size(160, 16);
            // 
            // AutoUpdateDialog
            // 
            this.AcceptButton = this.btn_process;
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(768, 402);
            this.Controls.Add(this.ss_strip1);
            this.Controls.Add(this.lv_files);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tb_browse_destination);
            this.Controls.Add(this.tb_destination);
            this.Controls.Add(this.btn_browse_source);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tb_file_location);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btn_process);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(784, 1080);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(784, 441);
            this.Name = "AutoUpdateDialog";
            this.Text = "OPC Expert Setup";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AutoUpdateDialog_FormClosing);
            this.Load += new System.EventHandler(this.AutoUpdateDialog_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ss_strip1.ResumeLayout(false);
            this.ss_strip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Button btn_process;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox cb_reinstall;
        private System.Windows.Forms.CheckBox cb_add_desktop_shortcut;
        private System.Windows.Forms.CheckBox cb_set_as_admin;
        private System.Windows.Forms.CheckBox cb_move_to_folder;
        private System.Windows.Forms.CheckBox cb_stop_processes;
        private System.Windows.Forms.CheckBox cb_uninstall_services;
        private System.Windows.Forms.TextBox tb_file_location;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btn_browse_source;
        private System.Windows.Forms.Button tb_browse_destination;
        private System.Windows.Forms.TextBox tb_destination;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListView lv_files;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.CheckBox cb_rescue_shortcut;
        private System.Windows.Forms.CheckBox cb_rescue_move;
        private System.Windows.Forms.StatusStrip ss_strip1;
        private System.Windows.Forms.ToolStripProgressBar tsp_progress_bar;
    }
}
