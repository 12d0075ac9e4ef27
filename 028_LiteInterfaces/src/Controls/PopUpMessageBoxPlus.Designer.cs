namespace LiteInterfaces.Controls {
  partial class PopUpMessageBox {
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
            label1 = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("MS Reference Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            label1.Location = new System.Drawing.Point(12, 9);
            label1.Name = "label1";
            label1.Padding = new System.Windows.Forms.Padding(12, 20, 12, 20);
            label1.Size = new System.Drawing.Size(69, 56);
            label1.TabIndex = 0;
            label1.Text = "label1";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PopUpMessageBox
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(299, 88);
            Controls.Add(label1);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PopUpMessageBox";
            Text = "PopUpMessageBox";
            FormClosing += PopUpMessageBox_FormClosing;
            Load += PopUpMessageBox_Load;
            KeyDown += PopUpMessageBox_KeyDown;
            MouseClick += PopUpMessageBox_MouseClick;
            ResumeLayout(false);
            PerformLayout();
        }

    #endregion

    private System.Windows.Forms.Label label1;
  }
}
