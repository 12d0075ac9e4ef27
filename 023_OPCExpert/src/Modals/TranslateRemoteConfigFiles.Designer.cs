namespace OPCExpert.Modals
{
    partial class TranslateRemoteConfigFiles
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
            this.pbr_progress = new System.Windows.Forms.ProgressBar();
            this.btn_OpenFile = new System.Windows.Forms.Button();
            this.btn_OpenFolder = new System.Windows.Forms.Button();
            this.lbl_Update = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pbr_progress
            // 
            this.pbr_progress.Location = new System.Drawing.Point(12, 99);
            this.pbr_progress.Name = "pbr_progress";
            this.pbr_progress.Size = new System.Drawing.Size(283, 23);
            this.pbr_progress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pbr_progress.TabIndex = 0;
            this.pbr_progress.Visible = false;
            // 
            // btn_OpenFile
            // 
            this.btn_OpenFile.Location = new System.Drawing.Point(139, 70);
            this.btn_OpenFile.Name = "btn_OpenFile";
            this.btn_OpenFile.Size = new System.Drawing.Size(75, 23);
            this.btn_OpenFile.TabIndex = 1;
            this.btn_OpenFile.Text = "&Open File";
            this.btn_OpenFile.UseVisualStyleBackColor = true;
            this.btn_OpenFile.Click += new System.EventHandler(this.btn_OpenFile_Click);
            // 
            // btn_OpenFolder
            // 
            this.btn_OpenFolder.Location = new System.Drawing.Point(220, 70);
            this.btn_OpenFolder.Name = "btn_OpenFolder";
            this.btn_OpenFolder.Size = new System.Drawing.Size(75, 23);
            this.btn_OpenFolder.TabIndex = 2;
            this.btn_OpenFolder.Text = "Open &Folder";
            this.btn_OpenFolder.UseVisualStyleBackColor = true;
            this.btn_OpenFolder.Click += new System.EventHandler(this.btn_OpenFolder_Click);
            // 
            // lbl_Update
            // 
            this.lbl_Update.AutoSize = true;
            this.lbl_Update.Location = new System.Drawing.Point(22, 28);
            this.lbl_Update.Name = "lbl_Update";
            this.lbl_Update.Size = new System.Drawing.Size(10, 13);
            this.lbl_Update.TabIndex = 3;
            this.lbl_Update.Text = " ";
            // 
            // TranslateRemoteConfigFiles
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(307, 133);
            this.Controls.Add(this.lbl_Update);
            this.Controls.Add(this.btn_OpenFolder);
            this.Controls.Add(this.btn_OpenFile);
            this.Controls.Add(this.pbr_progress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TranslateRemoteConfigFiles";
            this.Text = "TranslateRemoteConfigFiles";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar pbr_progress;
        private System.Windows.Forms.Button btn_OpenFile;
        private System.Windows.Forms.Button btn_OpenFolder;
        private System.Windows.Forms.Label lbl_Update;
    }
}
