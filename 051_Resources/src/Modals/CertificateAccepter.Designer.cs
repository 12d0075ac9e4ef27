namespace Resources.Modals
{
    partial class CertificateAccepter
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
            this.lbl_Certinfo = new System.Windows.Forms.Label();
            this.btn_Accept = new System.Windows.Forms.Button();
            this.btn_RejectCert = new System.Windows.Forms.Button();
            this.cb_AlwaysTrustCertificate = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lbl_Certinfo
            // 
            this.lbl_Certinfo.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.lbl_Certinfo.Location = new System.Drawing.Point(12, 9);
            this.lbl_Certinfo.Name = "lbl_Certinfo";
            this.lbl_Certinfo.Size = new System.Drawing.Size(360, 278);
            this.lbl_Certinfo.TabIndex = 0;
            this.lbl_Certinfo.Text = "label1";
            // 
            // btn_Accept
            // 
            this.btn_Accept.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_Accept.Location = new System.Drawing.Point(216, 326);
            this.btn_Accept.Name = "btn_Accept";
            this.btn_Accept.Size = new System.Drawing.Size(75, 23);
            this.btn_Accept.TabIndex = 2;
            this.btn_Accept.Text = "Accept";
            this.btn_Accept.UseVisualStyleBackColor = true;
            this.btn_Accept.Click += new System.EventHandler(this.btn_Accept_Click);
            // 
            // btn_RejectCert
            // 
            this.btn_RejectCert.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_RejectCert.Location = new System.Drawing.Point(297, 326);
            this.btn_RejectCert.Name = "btn_RejectCert";
            this.btn_RejectCert.Size = new System.Drawing.Size(75, 23);
            this.btn_RejectCert.TabIndex = 3;
            this.btn_RejectCert.Text = "Reject";
            this.btn_RejectCert.UseVisualStyleBackColor = true;
            this.btn_RejectCert.Click += new System.EventHandler(this.btn_RejectCert_Click);
            // 
            // cb_AlwaysTrustCertificate
            // 
            this.cb_AlwaysTrustCertificate.AutoSize = true;
            this.cb_AlwaysTrustCertificate.Checked = true;
            this.cb_AlwaysTrustCertificate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_AlwaysTrustCertificate.Location = new System.Drawing.Point(222, 290);
            this.cb_AlwaysTrustCertificate.Name = "cb_AlwaysTrustCertificate";
            this.cb_AlwaysTrustCertificate.Size = new System.Drawing.Size(150, 17);
            this.cb_AlwaysTrustCertificate.TabIndex = 1;
            this.cb_AlwaysTrustCertificate.Text = "Always trust this certificate";
            this.cb_AlwaysTrustCertificate.UseVisualStyleBackColor = true;
            // 
            // CertificateAccepter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 361);
            this.Controls.Add(this.cb_AlwaysTrustCertificate);
            this.Controls.Add(this.btn_RejectCert);
            this.Controls.Add(this.btn_Accept);
            this.Controls.Add(this.lbl_Certinfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CertificateAccepter";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "CertificateAccepter";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lbl_Certinfo;
        private System.Windows.Forms.Button btn_Accept;
        private System.Windows.Forms.Button btn_RejectCert;
        private System.Windows.Forms.CheckBox cb_AlwaysTrustCertificate;
    }
}
