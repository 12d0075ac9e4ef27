/*
 * A small modal dialog that asks for the port to use when monitoring a named computer. It starts
 * with the current port shown and selected. It stores the accepted value in iPortNumber and closes
 * with DialogResult.OK. The NumericUpDown is limited to 0–65535 by its default minimum and its
 * designer maximum.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using CommonInterfaces;
using CommonInterfaces.Modals;

namespace OPCExpert
{
    /// <summary>
    /// Dialog for specifying the port number used to monitor a computer.
    /// </summary>

    public class SpecifyPort : Form
    {
        private Label label1;
        private Button btn_cancel;
        private Button btn_ok;
        private NumericUpDown nud_PortInput;
        private Label lb_Info;
        private Label lbl_ComputerName;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// This members stores what port the user has chosen to monitor.
        /// </summary>
        public int iPortNumber { get; set; }


        /// <summary>
        /// Constrututor.
        /// </summary>
        /// <param name="sComputer"> The computer specified</param>
        /// <param name="iPort"> The current port number for the specified computer</param>
        public SpecifyPort(string sComputer, int iPort)
        {
            // Controls exist only after InitializeComponent, so it must run before any of them are
            // touched.
            InitializeComponent();

            // NumericUpDown.Value throws ArgumentOutOfRangeException for a number outside its
            // 0–65535 range, so iPort must already be within it.
            nud_PortInput.Value = iPort;

            nud_PortInput.Focus();
            // Selecting the whole text lets typing replace the old port instead of appending to
            // it.
            nud_PortInput.Select(0, nud_PortInput.Text.Length);

            // Replaces the designer's label text, so the designer value is never shown.
            lb_Info.Text = "Specify the port (0-65535) to monitor computer";
            lbl_ComputerName.Text = "Computer \"" + sComputer + "\"";  
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a modal form and returns Cancel to ShowDialog.
            DialogResult = DialogResult.Cancel;
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // An out-of-range value is clamped to the nearer bound, a message is shown and focus
            // is returned. DialogResult is not set, so the dialog stays open.
            if (nud_PortInput.Value < 0)
            {
                CustomMessageBox.CustomShowDialog("Port must be between 0 and 65535 (inclusive), please specify a valid port.");
                nud_PortInput.Value = 0;
                nud_PortInput.Focus();
            }

            else if (nud_PortInput.Value > 65535)
            {
                CustomMessageBox.CustomShowDialog("Port must be between 0 and 65535 (inclusive), please specify a valid port.");
                nud_PortInput.Value = 65535;
                nud_PortInput.Focus();
            }
            
            else
            {
                // Value is a decimal no larger than 65535, so the cast to int loses nothing.
                iPortNumber = (int)nud_PortInput.Value;
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SpecifyPort));
            this.label1 = new System.Windows.Forms.Label();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_ok = new System.Windows.Forms.Button();
            this.nud_PortInput = new System.Windows.Forms.NumericUpDown();
            this.lb_Info = new System.Windows.Forms.Label();
            this.lbl_ComputerName = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.nud_PortInput)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 55);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(69, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Port Number:";
            // 
            // btn_cancel
            // 
            this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_cancel.Location = new System.Drawing.Point(252, 50);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(50, 23);
            this.btn_cancel.TabIndex = 2;
            this.btn_cancel.Text = "&Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // btn_ok
            // 
            this.btn_ok.Location = new System.Drawing.Point(196, 50);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(50, 23);
            this.btn_ok.TabIndex = 1;
            this.btn_ok.Text = "&OK";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // nud_PortInput
            // 
            this.nud_PortInput.Location = new System.Drawing.Point(108, 52);
            this.nud_PortInput.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nud_PortInput.Name = "nud_PortInput";
            this.nud_PortInput.Size = new System.Drawing.Size(82, 20);
            this.nud_PortInput.TabIndex = 0;
            // 
            // lb_Info
            // 
            this.lb_Info.AutoSize = true;
            this.lb_Info.Location = new System.Drawing.Point(12, 9);
            this.lb_Info.Name = "lb_Info";
            this.lb_Info.Size = new System.Drawing.Size(178, 13);
            this.lb_Info.TabIndex = 11;
            this.lb_Info.Text = "Specify the port to monitor (0-65535)";
            // 
            // lbl_ComputerName
            // 
            this.lbl_ComputerName.AutoSize = true;
            this.lbl_ComputerName.Location = new System.Drawing.Point(12, 29);
            this.lbl_ComputerName.Name = "lbl_ComputerName";
            this.lbl_ComputerName.Size = new System.Drawing.Size(0, 13);
            this.lbl_ComputerName.TabIndex = 12;
            // 
            // SpecifyPort
            // 
            this.AcceptButton = this.btn_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_cancel;
            this.ClientSize = new System.Drawing.Size(314, 83);
            this.Controls.Add(this.lbl_ComputerName);
            this.Controls.Add(this.lb_Info);
            this.Controls.Add(this.nud_PortInput);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SpecifyPort";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Computer Monitoring";
            ((System.ComponentModel.ISupportInitialize)(this.nud_PortInput)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
