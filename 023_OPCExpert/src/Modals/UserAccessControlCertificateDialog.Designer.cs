namespace OPCExpert.Modals
{
    partial class UserAccessControlCertificateDialog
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
            this.lv_certificates = new System.Windows.Forms.ListView();
            this.btn_browse = new System.Windows.Forms.Button();
            this.btn_view = new System.Windows.Forms.Button();
            this.btn_ok = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_remove = new System.Windows.Forms.Button();
            this.lb_subject = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // lv_certificates
            // 
            this.lv_certificates.AllowDrop = true;
            this.lv_certificates.FullRowSelect = true;
            this.lv_certificates.HideSelection = false;
            this.lv_certificates.Location = new System.Drawing.Point(12, 12);
            this.lv_certificates.Name = "lv_certificates";
            this.lv_certificates.Size = new System.Drawing.Size(295, 147);
            this.lv_certificates.TabIndex = 0;
            this.lv_certificates.UseCompatibleStateImageBehavior = false;
            this.lv_certificates.View = System.Windows.Forms.View.Details;
            this.lv_certificates.SelectedIndexChanged += new System.EventHandler(this.lv_certificates_SelectedIndexChanged);
            this.lv_certificates.DragDrop += new System.Windows.Forms.DragEventHandler(this.lv_certificates_DragDrop);
            this.lv_certificates.DragEnter += new System.Windows.Forms.DragEventHandler(this.lv_certificates_DragEnter);
            this.lv_certificates.DragOver += new System.Windows.Forms.DragEventHandler(this.lv_certificates_DragOver);
            this.lv_certificates.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lv_certificates_MouseDoubleClick);
            // 
            // btn_browse
            // 
            this.btn_browse.Location = new System.Drawing.Point(151, 165);
            this.btn_browse.Name = "btn_browse";
            this.btn_browse.Size = new System.Drawing.Size(75, 23);
            this.btn_browse.TabIndex = 3;
            this.btn_browse.Text = "&Import...";
            this.btn_browse.UseVisualStyleBackColor = true;
            this.btn_browse.Click += new System.EventHandler(this.btn_browse_Click);
            // 
            // btn_view
            // 
            this.btn_view.Location = new System.Drawing.Point(12, 165);
            this.btn_view.Name = "btn_view";
            this.btn_view.Size = new System.Drawing.Size(75, 23);
            this.btn_view.TabIndex = 2;
            this.btn_view.Text = "&View";
            this.btn_view.UseVisualStyleBackColor = true;
            this.btn_view.Click += new System.EventHandler(this.btn_view_Click);
            // 
            // btn_ok
            // 
            this.btn_ok.Location = new System.Drawing.Point(279, 211);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(75, 23);
            this.btn_ok.TabIndex = 5;
            this.btn_ok.Text = "&OK";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // btn_cancel
            // 
            this.btn_cancel.Location = new System.Drawing.Point(360, 211);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_cancel.TabIndex = 6;
            this.btn_cancel.Text = "&Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // btn_remove
            // 
            this.btn_remove.Location = new System.Drawing.Point(232, 165);
            this.btn_remove.Name = "btn_remove";
            this.btn_remove.Size = new System.Drawing.Size(75, 23);
            this.btn_remove.TabIndex = 4;
            this.btn_remove.Text = "&Remove";
            this.btn_remove.UseVisualStyleBackColor = true;
            this.btn_remove.Click += new System.EventHandler(this.btn_remove_Click);
            // 
            // lb_subject
            // 
            this.lb_subject.FormattingEnabled = true;
            this.lb_subject.Location = new System.Drawing.Point(315, 12);
            this.lb_subject.Name = "lb_subject";
            this.lb_subject.Size = new System.Drawing.Size(120, 147);
            this.lb_subject.TabIndex = 1;
            this.lb_subject.SelectedIndexChanged += new System.EventHandler(this.lb_subject_SelectedIndexChanged);
            // 
            // UserAccessControlCertificateDialog
            // 
            this.AcceptButton = this.btn_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(447, 246);
            this.Controls.Add(this.lb_subject);
            this.Controls.Add(this.btn_remove);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_view);
            this.Controls.Add(this.btn_browse);
            this.Controls.Add(this.lv_certificates);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserAccessControlCertificateDialog";
            this.Text = "User Access Control Certificate";
            this.Load += new System.EventHandler(this.UserAccessControlCertificateDialog_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UserAccessControlCertificateDialog_KeyDown);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView lv_certificates;
        private System.Windows.Forms.Button btn_browse;
        private System.Windows.Forms.Button btn_view;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_remove;
        private System.Windows.Forms.ListBox lb_subject;
    }
}
