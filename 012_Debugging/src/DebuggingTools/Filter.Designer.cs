using System;

namespace DebuggingTools
{
	partial class Filter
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
			this.tb_FilterMatch = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btn_Okay = new System.Windows.Forms.Button();
			this.btn_Clear = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// tb_FilterMatch
			// 
			this.tb_FilterMatch.Location = new System.Drawing.Point(156, 12);
			this.tb_FilterMatch.Name = "tb_FilterMatch";
			this.tb_FilterMatch.Size = new System.Drawing.Size(100, 20);
			this.tb_FilterMatch.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(141, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Filter messages that contain:";
			// 
			// btn_Okay
			// 
			this.btn_Okay.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btn_Okay.Location = new System.Drawing.Point(225, 42);
			this.btn_Okay.Name = "btn_Okay";
			this.btn_Okay.Size = new System.Drawing.Size(75, 23);
			this.btn_Okay.TabIndex = 2;
			this.btn_Okay.Text = "OK";
			this.btn_Okay.UseVisualStyleBackColor = true;
			this.btn_Okay.Click += new System.EventHandler(this.btn_Okay_Click);
			// 
			// btn_Clear
			// 
			this.btn_Clear.Location = new System.Drawing.Point(259, 10);
			this.btn_Clear.Name = "btn_Clear";
			this.btn_Clear.Size = new System.Drawing.Size(49, 23);
			this.btn_Clear.TabIndex = 3;
			this.btn_Clear.Text = "Clear";
			this.btn_Clear.UseVisualStyleBackColor = true;
			this.btn_Clear.Click += new System.EventHandler(this.btn_Clear_Click);
			// 
			// Filter
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(312, 77);
			this.Controls.Add(this.btn_Clear);
			this.Controls.Add(this.btn_Okay);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.tb_FilterMatch);
			this.Name = "Filter";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Filter";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.TextBox tb_FilterMatch;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btn_Okay;
		private System.Windows.Forms.Button btn_Clear;
	}
}
