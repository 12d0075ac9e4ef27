using System;
using System.Collections.Generic;

namespace DebuggingTools
{
	partial class DebugWindow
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DebugWindow));
			this.lv_DebugMessages = new System.Windows.Forms.ListView();
			this.c_Level = new System.Windows.Forms.ColumnHeader();
			this.c_Date = new System.Windows.Forms.ColumnHeader();
			this.c_Time = new System.Windows.Forms.ColumnHeader();
			this.c_Thread = new System.Windows.Forms.ColumnHeader();
			this.c_Message = new System.Windows.Forms.ColumnHeader();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.filterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// lv_DebugMessages
			// 
			this.lv_DebugMessages.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.c_Level,
            this.c_Date,
            this.c_Time,
            this.c_Thread,
            this.c_Message});
			this.lv_DebugMessages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lv_DebugMessages.FullRowSelect = true;
			this.lv_DebugMessages.HideSelection = false;
			this.lv_DebugMessages.Location = new System.Drawing.Point(0, 24);
			this.lv_DebugMessages.Name = "lv_DebugMessages";
			this.lv_DebugMessages.Size = new System.Drawing.Size(513, 280);
			this.lv_DebugMessages.TabIndex = 0;
			this.lv_DebugMessages.UseCompatibleStateImageBehavior = false;
			this.lv_DebugMessages.View = System.Windows.Forms.View.Details;
			// 
			// c_Level
			// 
			this.c_Level.Text = "Level";
			// 
			// c_Date
			// 
			this.c_Date.Text = "Date";
			// 
			// c_Time
			// 
			this.c_Time.Text = "Time";
			// 
			// c_Thread
			// 
			this.c_Thread.Text = "Thread";
			// 
			// c_Message
			// 
			this.c_Message.Text = "Message";
			this.c_Message.Width = 328;
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(513, 24);
			this.menuStrip1.TabIndex = 1;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.filterToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			this.fileToolStripMenuItem.Text = "File";
			// 
			// filterToolStripMenuItem
			// 
			this.filterToolStripMenuItem.Name = "filterToolStripMenuItem";
			this.filterToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.filterToolStripMenuItem.Text = "Filter";
			this.filterToolStripMenuItem.Click += new System.EventHandler(this.filterToolStripMenuItem_Click);
			// 
			// DebugWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(513, 304);
			this.Controls.Add(this.lv_DebugMessages);
			this.Controls.Add(this.menuStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "DebugWindow";
			this.Text = "Debug Window";
			this.TopMost = true;
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.ListView lv_DebugMessages;
		private System.Windows.Forms.ColumnHeader c_Level;
		private System.Windows.Forms.ColumnHeader c_Time;
		private System.Windows.Forms.ColumnHeader c_Thread;
		private System.Windows.Forms.ColumnHeader c_Message;
		private System.Windows.Forms.ColumnHeader c_Date;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem filterToolStripMenuItem;
	}
}
