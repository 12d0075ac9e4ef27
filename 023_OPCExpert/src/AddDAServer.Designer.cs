namespace OPCExpert
{
	partial class AddDAServer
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddDAServer));
			this.gb_ServerInformation = new System.Windows.Forms.GroupBox();
			this.cmb_Descriptions = new System.Windows.Forms.ComboBox();
			this.lb_URL = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.lb_ProgID = new System.Windows.Forms.Label();
			this.cmb_ProgID = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cmb_ClassID = new System.Windows.Forms.ComboBox();
			this.cmb_Vendor = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.btn_Cancel = new System.Windows.Forms.Button();
			this.btn_Ok = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.btn_clear = new System.Windows.Forms.Button();
			this.gb_ServerInformation.SuspendLayout();
			this.SuspendLayout();
			// 
			// gb_ServerInformation
			// 
			this.gb_ServerInformation.Controls.Add(this.cmb_Descriptions);
			this.gb_ServerInformation.Controls.Add(this.lb_URL);
			this.gb_ServerInformation.Controls.Add(this.label6);
			this.gb_ServerInformation.Controls.Add(this.lb_ProgID);
			this.gb_ServerInformation.Controls.Add(this.cmb_ProgID);
			this.gb_ServerInformation.Controls.Add(this.label1);
			this.gb_ServerInformation.Controls.Add(this.cmb_ClassID);
			this.gb_ServerInformation.Controls.Add(this.cmb_Vendor);
			this.gb_ServerInformation.Location = new System.Drawing.Point(12, 32);
			this.gb_ServerInformation.Name = "gb_ServerInformation";
			this.gb_ServerInformation.Size = new System.Drawing.Size(440, 137);
			this.gb_ServerInformation.TabIndex = 1;
			this.gb_ServerInformation.TabStop = false;
			this.gb_ServerInformation.Text = "Server appears as:";
			// 
			// cmb_Descriptions
			// 
			this.cmb_Descriptions.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.cmb_Descriptions.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cmb_Descriptions.FormattingEnabled = true;
			this.cmb_Descriptions.Items.AddRange(new object[] {
            "<Use Default>"});
			this.cmb_Descriptions.Location = new System.Drawing.Point(115, 48);
			this.cmb_Descriptions.Name = "cmb_Descriptions";
			this.cmb_Descriptions.Size = new System.Drawing.Size(319, 21);
			this.cmb_Descriptions.Sorted = true;
			this.cmb_Descriptions.TabIndex = 2;
			this.cmb_Descriptions.Text = "<Use Default>";
			this.cmb_Descriptions.SelectedIndexChanged += new System.EventHandler(this.cmb_Descriptions_SelectedIndexChanged);
			this.cmb_Descriptions.TextChanged += new System.EventHandler(this.cmb_Descriptions_TextChanged);
			// 
			// lb_URL
			// 
			this.lb_URL.AutoSize = true;
			this.lb_URL.Location = new System.Drawing.Point(4, 105);
			this.lb_URL.Name = "lb_URL";
			this.lb_URL.Size = new System.Drawing.Size(40, 13);
			this.lb_URL.TabIndex = 4;
			this.lb_URL.Text = "&AppID:";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(4, 51);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(95, 13);
			this.label6.TabIndex = 2;
			this.label6.Text = "Server d&escription:";
			// 
			// lb_ProgID
			// 
			this.lb_ProgID.AutoSize = true;
			this.lb_ProgID.Location = new System.Drawing.Point(4, 78);
			this.lb_ProgID.Name = "lb_ProgID";
			this.lb_ProgID.Size = new System.Drawing.Size(105, 13);
			this.lb_ProgID.TabIndex = 6;
			this.lb_ProgID.Text = "&Program ID (ProgID):";
			// 
			// cmb_ProgID
			// 
			this.cmb_ProgID.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.cmb_ProgID.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cmb_ProgID.FormattingEnabled = true;
			this.cmb_ProgID.Location = new System.Drawing.Point(115, 75);
			this.cmb_ProgID.Name = "cmb_ProgID";
			this.cmb_ProgID.Size = new System.Drawing.Size(319, 21);
			this.cmb_ProgID.Sorted = true;
			this.cmb_ProgID.TabIndex = 3;
			this.cmb_ProgID.SelectedIndexChanged += new System.EventHandler(this.cmb_ProgID_SelectedIndexChanged);
			this.cmb_ProgID.TextChanged += new System.EventHandler(this.cmb_ProgID_TextChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(44, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Vendor:";
			// 
			// cmb_ClassID
			// 
			this.cmb_ClassID.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.cmb_ClassID.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cmb_ClassID.FormattingEnabled = true;
			this.cmb_ClassID.Location = new System.Drawing.Point(115, 102);
			this.cmb_ClassID.Name = "cmb_ClassID";
			this.cmb_ClassID.Size = new System.Drawing.Size(319, 21);
			this.cmb_ClassID.Sorted = true;
			this.cmb_ClassID.TabIndex = 4;
			this.cmb_ClassID.SelectedIndexChanged += new System.EventHandler(this.cmb_ClassID_SelectedIndexChanged);
			this.cmb_ClassID.TextChanged += new System.EventHandler(this.cmb_ClassID_TextChanged);
			// 
			// cmb_Vendor
			// 
			this.cmb_Vendor.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.cmb_Vendor.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cmb_Vendor.FormattingEnabled = true;
			this.cmb_Vendor.Location = new System.Drawing.Point(115, 21);
			this.cmb_Vendor.Name = "cmb_Vendor";
			this.cmb_Vendor.Size = new System.Drawing.Size(319, 21);
			this.cmb_Vendor.Sorted = true;
			this.cmb_Vendor.TabIndex = 1;
			this.cmb_Vendor.SelectedIndexChanged += new System.EventHandler(this.cmb_Vendor_SelectedIndexChanged);
			this.cmb_Vendor.TextChanged += new System.EventHandler(this.cmb_Vendor_TextChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(12, 9);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(412, 20);
			this.label4.TabIndex = 0;
			this.label4.Text = "Enter the OPC server\'s information. Hover over options for more information.";
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btn_Cancel.Location = new System.Drawing.Point(377, 196);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
			this.btn_Cancel.TabIndex = 8;
			this.btn_Cancel.Text = "&Cancel";
			this.btn_Cancel.UseVisualStyleBackColor = true;
			this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
			// 
			// btn_Ok
			// 
			this.btn_Ok.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btn_Ok.Location = new System.Drawing.Point(215, 196);
			this.btn_Ok.Name = "btn_Ok";
			this.btn_Ok.Size = new System.Drawing.Size(75, 23);
			this.btn_Ok.TabIndex = 6;
			this.btn_Ok.Text = "&OK";
			this.btn_Ok.UseVisualStyleBackColor = true;
			this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
			// 
			// button1
			// 
			this.button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.button1.Location = new System.Drawing.Point(296, 196);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 7;
			this.button1.Text = "&Back";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// btn_clear
			// 
			this.btn_clear.Location = new System.Drawing.Point(134, 196);
			this.btn_clear.Name = "btn_clear";
			this.btn_clear.Size = new System.Drawing.Size(75, 23);
			this.btn_clear.TabIndex = 5;
			this.btn_clear.Text = "Clea&r";
			this.btn_clear.UseVisualStyleBackColor = true;
			this.btn_clear.Click += new System.EventHandler(this.btn_clear_Click);
			// 
			// AddDAServer
			// 
			this.AcceptButton = this.btn_Ok;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(464, 231);
			this.Controls.Add(this.btn_clear);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.btn_Cancel);
			this.Controls.Add(this.btn_Ok);
			this.Controls.Add(this.gb_ServerInformation);
			this.Controls.Add(this.label4);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddDAServer";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add OPC DA Server";
			this.Load += new System.EventHandler(this.AddDAServer_Load);
			this.gb_ServerInformation.ResumeLayout(false);
			this.gb_ServerInformation.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.GroupBox gb_ServerInformation;
		private System.Windows.Forms.ComboBox cmb_Descriptions;
		private System.Windows.Forms.Label lb_URL;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label lb_ProgID;
		private System.Windows.Forms.ComboBox cmb_ClassID;
		private System.Windows.Forms.ComboBox cmb_ProgID;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmb_Vendor;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button btn_Cancel;
		private System.Windows.Forms.Button btn_Ok;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button btn_clear;
	}
}
