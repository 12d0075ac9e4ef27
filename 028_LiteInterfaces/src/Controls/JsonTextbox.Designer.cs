namespace LiteInterfaces.Controls {
  partial class JsonTextbox {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.rtb = new System.Windows.Forms.RichTextBox();
      this.SuspendLayout();
      // 
      // rtb
      // 
      this.rtb.Dock = System.Windows.Forms.DockStyle.Fill;
      this.rtb.Location = new System.Drawing.Point(0, 0);
      this.rtb.Name = "rtb";
      this.rtb.Size = new System.Drawing.Size(361, 244);
      this.rtb.TabIndex = 0;
      this.rtb.Text = "";
      // 
      // JsonTextbox
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.rtb);
      this.Name = "JsonTextbox";
      this.Size = new System.Drawing.Size(361, 244);
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.RichTextBox rtb;
  }
}
