namespace LiteInterfaces.Controls
{
    partial class PropertyValueDialog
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
          this.listview = new System.Windows.Forms.ListView();
          this.PropertyHeader = new System.Windows.Forms.ColumnHeader();
          this.ValueHeader = new System.Windows.Forms.ColumnHeader();
          this.btn_ok = new System.Windows.Forms.Button();
          this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
          this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
          this.contextMenuStrip1.SuspendLayout();
          this.SuspendLayout();
          // 
          // listview
          // 
          this.listview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
          this.listview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.PropertyHeader,
            this.ValueHeader});
          this.listview.FullRowSelect = true;
          this.listview.GridLines = true;
          this.listview.HideSelection = false;
          this.listview.Location = new System.Drawing.Point(12, 12);
          this.listview.MultiSelect = false;
          this.listview.Name = "listview";
          this.listview.Size = new System.Drawing.Size(504, 214);
          this.listview.TabIndex = 0;
          this.listview.UseCompatibleStateImageBehavior = false;
          this.listview.View = System.Windows.Forms.View.Details;
          this.listview.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listview_MouseDown);
          // 
          // PropertyHeader
          // 
          this.PropertyHeader.Text = "Property";
          this.PropertyHeader.Width = 133;
          // 
          // ValueHeader
          // 
          this.ValueHeader.Text = "Value";
          this.ValueHeader.Width = 298;
          // 
          // btn_ok
          // 
          this.btn_ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
          this.btn_ok.Location = new System.Drawing.Point(441, 232);
          this.btn_ok.Name = "btn_ok";
          this.btn_ok.Size = new System.Drawing.Size(75, 23);
          this.btn_ok.TabIndex = 1;
          this.btn_ok.Text = "&OK";
          this.btn_ok.UseVisualStyleBackColor = true;
          this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
          // 
          // contextMenuStrip1
          // 
          this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem});
          this.contextMenuStrip1.Name = "contextMenuStrip1";
          this.contextMenuStrip1.Size = new System.Drawing.Size(103, 26);
          // 
          // copyToolStripMenuItem
          // 
          this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
          this.copyToolStripMenuItem.Size = new System.Drawing.Size(102, 22);
          this.copyToolStripMenuItem.Text = "&Copy";
          this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
          // 
          // PropertyValueDialog
          // 
          this.AcceptButton = this.btn_ok;
          this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.ClientSize = new System.Drawing.Size(528, 267);
          this.Controls.Add(this.btn_ok);
          this.Controls.Add(this.listview);
          this.MaximizeBox = false;
          this.MinimizeBox = false;
          this.Name = "PropertyValueDialog";
          this.ShowIcon = false;
          this.Text = "NameValueDialog";
          this.Load += new System.EventHandler(this.NameValueDialog_Load);
          this.contextMenuStrip1.ResumeLayout(false);
          this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView listview;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.ColumnHeader PropertyHeader;
        private System.Windows.Forms.ColumnHeader ValueHeader;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
    }
}
