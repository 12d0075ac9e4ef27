namespace UaServerConfiguration.Modals
{
    partial class ConnectionTest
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

        private void InitializeComponent()
        {
            this.gb_Status = new System.Windows.Forms.GroupBox();
            this.pb_Status = new System.Windows.Forms.PictureBox();
            this.gb_Status.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_Status)).BeginInit();
            this.SuspendLayout();
            // 
            // gb_Status
            // 
            this.gb_Status.Controls.Add(this.pb_Status);
            this.gb_Status.Location = new System.Drawing.Point(15, 39);
            this.gb_Status.Name = "gb_Status";
            this.gb_Status.Size = new System.Drawing.Size(186, 225);
            this.gb_Status.TabIndex = 2;
            this.gb_Status.TabStop = false;
            this.gb_Status.Text = "Status:";
            this.gb_Status.Visible = false;
            // 
            // pb_Status
            // 
            this.pb_Status.Location = new System.Drawing.Point(6, 19);
            this.pb_Status.Name = "pb_Status";
            this.pb_Status.Size = new System.Drawing.Size(180, 200);
            this.pb_Status.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pb_Status.TabIndex = 7;
            this.pb_Status.TabStop = false;
            // 
            // ConnectionTest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(250, 276);
            this.Controls.Add(this.gb_Status);
            this.Name = "ConnectionTest";
            this.Text = "ConnectionTest";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConnectionTest_FormClosing);
            this.gb_Status.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb_Status)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox gb_Status;
        private System.Windows.Forms.PictureBox pb_Status;
    }
}
