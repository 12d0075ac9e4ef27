/*
 * Converts two exported CSV files into one CSV. ButtonConvert_Click checks the three path text
 * boxes and opens a log file. It then runs ImportIFIXOPCToolDB (only when CheckBoxUsePowerTool is
 * checked), ImportIFIXDatabase and ExportBridgeMasterCSV in that order, all against one
 * BMConfiguration passed by ref. The first import fills connectors, group maps and items from a
 * sectioned OPC tool export; the second adds one tag map per database block, reusing or creating
 * connectors and groups as the three device-type check boxes allow. Every step writes to the
 * shared logger field, so the log must be opened before any import runs.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace BMConversionTool
{
	/// <summary>
	/// Hosts the conversion form: the layout in InitializeComponent, control properties that wire
	/// event handlers, and the parsing and export routines behind the Convert button.
	/// </summary>
	[DesignerGenerated()]
	public class iFIXCSVControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// InitializeComponent assigns every control through its property, and the Button and
		/// CheckBoxUsePowerTool setters attach the Click and CheckedChanged handlers at that
		/// moment, so no separate wiring step follows.
		/// </summary>
		public iFIXCSVControl()
		{

			//This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}


		//UserControl overrides dispose to clean up the component list.
		[DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			// Managed cleanup runs only when disposing is true; base.Dispose runs in both cases
			// and disposes the child controls added to Controls in InitializeComponent.
			if (disposing)
			{
				if ((components != null))
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Backing fields for the controls. AccessedThroughProperty links each one to its property,
		/// and assignments must go through the property, as InitializeComponent does, so that
		/// setters with event wiring run.
		/// </summary>
		[AccessedThroughProperty("LabelStep2")]
		private System.Windows.Forms.Label _LabelStep2;
		[AccessedThroughProperty("TextBoxOPCCSV")]
		private System.Windows.Forms.TextBox _TextBoxOPCCSV;
		[AccessedThroughProperty("btnBrowseOPC_CSVFile")]
		private System.Windows.Forms.Button _btnBrowseOPC_CSVFile;
		[AccessedThroughProperty("Label2")]
		private System.Windows.Forms.Label _Label2;
		[AccessedThroughProperty("btnBrowseiFIX_CSVFile")]
		private System.Windows.Forms.Button _btnBrowseiFIX_CSVFile;
		[AccessedThroughProperty("TextBoxIFIXCSV")]
		private System.Windows.Forms.TextBox _TextBoxIFIXCSV;
		[AccessedThroughProperty("TextBoxBMFile")]
		private System.Windows.Forms.TextBox _TextBoxBMFile;
		[AccessedThroughProperty("Label3")]
		private System.Windows.Forms.Label _Label3;
		[AccessedThroughProperty("btnBrowseBM_CSVFile")]
		private System.Windows.Forms.Button _btnBrowseBM_CSVFile;
		[AccessedThroughProperty("ButtonConvert")]
		private System.Windows.Forms.Button _ButtonConvert;
		[AccessedThroughProperty("GroupBox1")]
		private System.Windows.Forms.GroupBox _GroupBox1;
		[AccessedThroughProperty("Label4")]
		private System.Windows.Forms.Label _Label4;
		[AccessedThroughProperty("Label6")]
		private System.Windows.Forms.Label _Label6;
		[AccessedThroughProperty("LabelStep1")]
		private System.Windows.Forms.Label _LabelStep1;
		[AccessedThroughProperty("CheckBoxUsePowerTool")]
		private System.Windows.Forms.CheckBox _CheckBoxUsePowerTool;
		[AccessedThroughProperty("GroupBox2")]
		private System.Windows.Forms.GroupBox _GroupBox2;
		[AccessedThroughProperty("CheckBoxAnyIODev")]
		private System.Windows.Forms.CheckBox _CheckBoxAnyIODev;
		[AccessedThroughProperty("CheckBoxSIM")]
		private System.Windows.Forms.CheckBox _CheckBoxSIM;
		[AccessedThroughProperty("CheckBoxOPC")]
		private System.Windows.Forms.CheckBox _CheckBoxOPC;
		[AccessedThroughProperty("Label1")]
		private System.Windows.Forms.Label _Label1;

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.LabelStep2 = new System.Windows.Forms.Label();
			this.TextBoxOPCCSV = new System.Windows.Forms.TextBox();
			this.btnBrowseOPC_CSVFile = new System.Windows.Forms.Button();
			this.Label2 = new System.Windows.Forms.Label();
			this.btnBrowseiFIX_CSVFile = new System.Windows.Forms.Button();
			this.TextBoxIFIXCSV = new System.Windows.Forms.TextBox();
			this.TextBoxBMFile = new System.Windows.Forms.TextBox();
			this.Label3 = new System.Windows.Forms.Label();
			this.btnBrowseBM_CSVFile = new System.Windows.Forms.Button();
			this.ButtonConvert = new System.Windows.Forms.Button();
			this.GroupBox1 = new System.Windows.Forms.GroupBox();
			this.GroupBox2 = new System.Windows.Forms.GroupBox();
			this.CheckBoxAnyIODev = new System.Windows.Forms.CheckBox();
			this.CheckBoxSIM = new System.Windows.Forms.CheckBox();
			this.CheckBoxOPC = new System.Windows.Forms.CheckBox();
			this.CheckBoxUsePowerTool = new System.Windows.Forms.CheckBox();
			this.Label6 = new System.Windows.Forms.Label();
			this.LabelStep1 = new System.Windows.Forms.Label();
			this.Label4 = new System.Windows.Forms.Label();
			this.Label1 = new System.Windows.Forms.Label();
			this.GroupBox1.SuspendLayout();
			this.GroupBox2.SuspendLayout();
			this.SuspendLayout();
			//
			//LabelStep2
			//
			this.LabelStep2.AllowDrop = true;
			this.LabelStep2.AutoSize = true;
			this.LabelStep2.Location = new System.Drawing.Point(27, 77);
			this.LabelStep2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.LabelStep2.Name = "LabelStep2";
			this.LabelStep2.Size = new System.Drawing.Size(315, 13);
			this.LabelStep2.TabIndex = 0;
			this.LabelStep2.Text = "(2) Select the CSV File exported from iFIX OPC Client Power Tool:";
			//
			//TextBoxOPCCSV
			//
			this.TextBoxOPCCSV.Location = new System.Drawing.Point(29, 94);
			this.TextBoxOPCCSV.Margin = new System.Windows.Forms.Padding(2);
			this.TextBoxOPCCSV.Name = "TextBoxOPCCSV";
			this.TextBoxOPCCSV.Size = new System.Drawing.Size(420, 20);
			this.TextBoxOPCCSV.TabIndex = 1;
			//
			//btnBrowseOPC_CSVFile
			//
			this.btnBrowseOPC_CSVFile.Location = new System.Drawing.Point(453, 90);
			this.btnBrowseOPC_CSVFile.Margin = new System.Windows.Forms.Padding(2);
			this.btnBrowseOPC_CSVFile.Name = "btnBrowseOPC_CSVFile";
			this.btnBrowseOPC_CSVFile.Size = new System.Drawing.Size(72, 26);
			this.btnBrowseOPC_CSVFile.TabIndex = 2;
			this.btnBrowseOPC_CSVFile.Text = "Browse...";
			this.btnBrowseOPC_CSVFile.UseVisualStyleBackColor = true;
			//
			//Label2
			//
			this.Label2.AllowDrop = true;
			this.Label2.AutoSize = true;
			this.Label2.Location = new System.Drawing.Point(26, 153);
			this.Label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(292, 13);
			this.Label2.TabIndex = 3;
			this.Label2.Text = "(4) Select the CSV File exported from  IFIX Database Builder:";
			//
			//btnBrowseiFIX_CSVFile
			//
			this.btnBrowseiFIX_CSVFile.Location = new System.Drawing.Point(453, 169);
			this.btnBrowseiFIX_CSVFile.Margin = new System.Windows.Forms.Padding(2);
			this.btnBrowseiFIX_CSVFile.Name = "btnBrowseiFIX_CSVFile";
			this.btnBrowseiFIX_CSVFile.Size = new System.Drawing.Size(72, 26);
			this.btnBrowseiFIX_CSVFile.TabIndex = 5;
			this.btnBrowseiFIX_CSVFile.Text = "Browse...";
			this.btnBrowseiFIX_CSVFile.UseVisualStyleBackColor = true;
			//
			//TextBoxIFIXCSV
			//
			this.TextBoxIFIXCSV.Location = new System.Drawing.Point(30, 173);
			this.TextBoxIFIXCSV.Margin = new System.Windows.Forms.Padding(2);
			this.TextBoxIFIXCSV.Name = "TextBoxIFIXCSV";
			this.TextBoxIFIXCSV.Size = new System.Drawing.Size(420, 20);
			this.TextBoxIFIXCSV.TabIndex = 4;
			//
			//TextBoxBMFile
			//
			this.TextBoxBMFile.Location = new System.Drawing.Point(30, 276);
			this.TextBoxBMFile.Margin = new System.Windows.Forms.Padding(2);
			this.TextBoxBMFile.Name = "TextBoxBMFile";
			this.TextBoxBMFile.Size = new System.Drawing.Size(420, 20);
			this.TextBoxBMFile.TabIndex = 7;
			//
			//Label3
			//
			this.Label3.AllowDrop = true;
			this.Label3.AutoSize = true;
			this.Label3.Location = new System.Drawing.Point(28, 257);
			this.Label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.Label3.Name = "Label3";
			this.Label3.Size = new System.Drawing.Size(354, 13);
			this.Label3.TabIndex = 6;
			this.Label3.Text = "(5) Enter the CSV Filename of the NEW BridgeMaster CSV Formatted File:";
			//
			//btnBrowseBM_CSVFile
			//
			this.btnBrowseBM_CSVFile.Location = new System.Drawing.Point(453, 272);
			this.btnBrowseBM_CSVFile.Margin = new System.Windows.Forms.Padding(2);
			this.btnBrowseBM_CSVFile.Name = "btnBrowseBM_CSVFile";
			this.btnBrowseBM_CSVFile.Size = new System.Drawing.Size(72, 26);
			this.btnBrowseBM_CSVFile.TabIndex = 8;
			this.btnBrowseBM_CSVFile.Text = "Browse...";
			this.btnBrowseBM_CSVFile.UseVisualStyleBackColor = true;
			//
			//ButtonConvert
			//
			this.ButtonConvert.BackColor = System.Drawing.Color.FromArgb(128, 255, 128);
			this.ButtonConvert.Location = new System.Drawing.Point(158, 301);
			this.ButtonConvert.Margin = new System.Windows.Forms.Padding(2);
			this.ButtonConvert.Name = "ButtonConvert";
			this.ButtonConvert.Size = new System.Drawing.Size(205, 23);
			this.ButtonConvert.TabIndex = 9;
			this.ButtonConvert.Text = "(6) Convert iFIX-->BridgeMaster CSV";
			this.ButtonConvert.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ButtonConvert.UseVisualStyleBackColor = false;
			//
			//GroupBox1
			//
			this.GroupBox1.Controls.Add(this.Label1);
			this.GroupBox1.Controls.Add(this.GroupBox2);
			this.GroupBox1.Controls.Add(this.CheckBoxUsePowerTool);
			this.GroupBox1.Controls.Add(this.Label6);
			this.GroupBox1.Controls.Add(this.LabelStep1);
			this.GroupBox1.Controls.Add(this.Label4);
			this.GroupBox1.Controls.Add(this.ButtonConvert);
			this.GroupBox1.Location = new System.Drawing.Point(22, 2);
			this.GroupBox1.Margin = new System.Windows.Forms.Padding(2);
			this.GroupBox1.Name = "GroupBox1";
			this.GroupBox1.Padding = new System.Windows.Forms.Padding(2);
			this.GroupBox1.Size = new System.Drawing.Size(520, 390);
			this.GroupBox1.TabIndex = 10;
			this.GroupBox1.TabStop = false;
			this.GroupBox1.Text = "Convert iFIX Database with OPC Power Tool to BridgeMaster CSV Format";
			//
			//GroupBox2
			//
			this.GroupBox2.Controls.Add(this.CheckBoxAnyIODev);
			this.GroupBox2.Controls.Add(this.CheckBoxSIM);
			this.GroupBox2.Controls.Add(this.CheckBoxOPC);
			this.GroupBox2.Location = new System.Drawing.Point(8, 202);
			this.GroupBox2.Margin = new System.Windows.Forms.Padding(2);
			this.GroupBox2.Name = "GroupBox2";
			this.GroupBox2.Padding = new System.Windows.Forms.Padding(2);
			this.GroupBox2.Size = new System.Drawing.Size(457, 42);
			this.GroupBox2.TabIndex = 16;
			this.GroupBox2.TabStop = false;
			this.GroupBox2.Text = "Create a Link/TagMap for each iFIX Block found with the following I/O Device Type" + "(s):";
			//
			//CheckBoxAnyIODev
			//
			this.CheckBoxAnyIODev.AutoSize = true;
			this.CheckBoxAnyIODev.Location = new System.Drawing.Point(238, 20);
			this.CheckBoxAnyIODev.Margin = new System.Windows.Forms.Padding(2);
			this.CheckBoxAnyIODev.Name = "CheckBoxAnyIODev";
			this.CheckBoxAnyIODev.Size = new System.Drawing.Size(156, 17);
			this.CheckBoxAnyIODev.TabIndex = 2;
			this.CheckBoxAnyIODev.Text = "Any Other I/O Device Type";
			this.CheckBoxAnyIODev.UseVisualStyleBackColor = true;
			//
			//CheckBoxSIM
			//
			this.CheckBoxSIM.AutoSize = true;
			this.CheckBoxSIM.Location = new System.Drawing.Point(118, 20);
			this.CheckBoxSIM.Margin = new System.Windows.Forms.Padding(2);
			this.CheckBoxSIM.Name = "CheckBoxSIM";
			this.CheckBoxSIM.Size = new System.Drawing.Size(82, 17);
			this.CheckBoxSIM.TabIndex = 1;
			this.CheckBoxSIM.Text = "SM2 or SIM";
			this.CheckBoxSIM.UseVisualStyleBackColor = true;
			//
			//CheckBoxOPC
			//
			this.CheckBoxOPC.AutoSize = true;
			this.CheckBoxOPC.Checked = true;
			this.CheckBoxOPC.CheckState = System.Windows.Forms.CheckState.Checked;
			this.CheckBoxOPC.Location = new System.Drawing.Point(40, 20);
			this.CheckBoxOPC.Margin = new System.Windows.Forms.Padding(2);
			this.CheckBoxOPC.Name = "CheckBoxOPC";
			this.CheckBoxOPC.Size = new System.Drawing.Size(48, 17);
			this.CheckBoxOPC.TabIndex = 0;
			this.CheckBoxOPC.Text = "OPC";
			this.CheckBoxOPC.UseVisualStyleBackColor = true;
			//
			//CheckBoxUsePowerTool
			//
			this.CheckBoxUsePowerTool.AutoSize = true;
			this.CheckBoxUsePowerTool.Checked = true;
			this.CheckBoxUsePowerTool.CheckState = System.Windows.Forms.CheckState.Checked;
			this.CheckBoxUsePowerTool.Location = new System.Drawing.Point(7, 28);
			this.CheckBoxUsePowerTool.Margin = new System.Windows.Forms.Padding(2);
			this.CheckBoxUsePowerTool.Name = "CheckBoxUsePowerTool";
			this.CheckBoxUsePowerTool.Size = new System.Drawing.Size(475, 17);
			this.CheckBoxUsePowerTool.TabIndex = 13;
			this.CheckBoxUsePowerTool.Text = "Use OPC Settings from OPC Client Power Tool CSV File for Connectors/Groups in Brid" + "geMaster";
			this.CheckBoxUsePowerTool.UseVisualStyleBackColor = true;
			//
			//Label6
			//
			this.Label6.AllowDrop = true;
			this.Label6.AutoSize = true;
			this.Label6.Location = new System.Drawing.Point(4, 129);
			this.Label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.Label6.Name = "Label6";
			this.Label6.Size = new System.Drawing.Size(354, 13);
			this.Label6.TabIndex = 12;
			this.Label6.Text = "(3) Open the iFIX Database Manager and export the database to CSV File";
			//
			//LabelStep1
			//
			this.LabelStep1.AllowDrop = true;
			this.LabelStep1.AutoSize = true;
			this.LabelStep1.Location = new System.Drawing.Point(4, 55);
			this.LabelStep1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.LabelStep1.Name = "LabelStep1";
			this.LabelStep1.Size = new System.Drawing.Size(500, 13);
			this.LabelStep1.TabIndex = 11;
			this.LabelStep1.Text = "(1) Open the iFIX OPC Client Power Tool and export the configuration to CSV File b" + "y Save As... CSV File.";
			//
			//Label4
			//
			this.Label4.AllowDrop = true;
			this.Label4.AutoSize = true;
			this.Label4.Location = new System.Drawing.Point(7, 331);
			this.Label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.Label4.Name = "Label4";
			this.Label4.Size = new System.Drawing.Size(457, 13);
			this.Label4.TabIndex = 11;
			this.Label4.Text = "(7) Open BridgeMaster Configurator and Select File | Import and select the New CS" + "V File above.";
			//
			//Label1
			//
			this.Label1.AllowDrop = true;
			this.Label1.AutoSize = true;
			this.Label1.Location = new System.Drawing.Point(6, 353);
			this.Label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.Label1.Name = "Label1";
			this.Label1.Size = new System.Drawing.Size(480, 26);
			this.Label1.TabIndex = 17;
			this.Label1.Text = "(8) In iFIX DatabaseManager, change the I/O Device Type of all iFIX tags from OPC" + " to SIM or SM2, \r\nsince you dont need the iFIX OPC Client PowerTool anymore!";
			//
			//iFIXCSVControl
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnBrowseBM_CSVFile);
			this.Controls.Add(this.TextBoxBMFile);
			this.Controls.Add(this.Label3);
			this.Controls.Add(this.btnBrowseiFIX_CSVFile);
			this.Controls.Add(this.TextBoxIFIXCSV);
			this.Controls.Add(this.Label2);
			this.Controls.Add(this.btnBrowseOPC_CSVFile);
			this.Controls.Add(this.TextBoxOPCCSV);
			this.Controls.Add(this.LabelStep2);
			this.Controls.Add(this.GroupBox1);
			this.Margin = new System.Windows.Forms.Padding(2);
			this.Name = "iFIXCSVControl";
			this.Size = new System.Drawing.Size(564, 412);
			this.GroupBox1.ResumeLayout(false);
			this.GroupBox1.PerformLayout();
			this.GroupBox2.ResumeLayout(false);
			this.GroupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		internal virtual System.Windows.Forms.Label LabelStep2 {
			get { return _LabelStep2; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _LabelStep2 = value; }
		}

		internal virtual System.Windows.Forms.TextBox TextBoxOPCCSV {
			get { return _TextBoxOPCCSV; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _TextBoxOPCCSV = value; }
		}

		/// <summary>
		/// The setter moves the Click handler from the old button to the new one: it detaches from
		/// the previous instance, stores the value, then attaches. Reassigning the property
		/// therefore never leaves a handler on a replaced button or attaches it twice, and
		/// assigning null just unhooks it. Synchronized locks on this instance during the swap, and
		/// the other button setters follow the same pattern.
		/// </summary>
		internal virtual System.Windows.Forms.Button btnBrowseOPC_CSVFile {
			get { return _btnBrowseOPC_CSVFile; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				System.EventHandler obj1 = btnBrowseOPC_CSVFile_Click;
				Button tempbtnBrowseOPC_CSVFile = _btnBrowseOPC_CSVFile;
				if (tempbtnBrowseOPC_CSVFile != null) {
					tempbtnBrowseOPC_CSVFile.Click -= obj1;
				}
				_btnBrowseOPC_CSVFile = value;
				tempbtnBrowseOPC_CSVFile = _btnBrowseOPC_CSVFile;
				if (tempbtnBrowseOPC_CSVFile != null) {
					tempbtnBrowseOPC_CSVFile.Click += obj1;
				}
			}
		}

		internal virtual System.Windows.Forms.Label Label2 {
			get { return _Label2; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _Label2 = value; }
		}

		internal virtual System.Windows.Forms.Button btnBrowseiFIX_CSVFile {
			get { return _btnBrowseiFIX_CSVFile; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				System.EventHandler obj1 = btnBrowseiFIX_CSVFile_Click;
				Button tempbtnBrowseiFIX_CSVFile = _btnBrowseiFIX_CSVFile;
				if (tempbtnBrowseiFIX_CSVFile != null) {
					tempbtnBrowseiFIX_CSVFile.Click -= obj1;
				}
				_btnBrowseiFIX_CSVFile = value;
				tempbtnBrowseiFIX_CSVFile = _btnBrowseiFIX_CSVFile;
				if (tempbtnBrowseiFIX_CSVFile != null) {
					tempbtnBrowseiFIX_CSVFile.Click += obj1;
				}
			}
		}

		internal virtual System.Windows.Forms.TextBox TextBoxIFIXCSV {
			get { return _TextBoxIFIXCSV; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _TextBoxIFIXCSV = value; }
		}

		internal virtual System.Windows.Forms.TextBox TextBoxBMFile {
			get { return _TextBoxBMFile; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _TextBoxBMFile = value; }
		}

		internal virtual System.Windows.Forms.Label Label3 {
			get { return _Label3; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _Label3 = value; }
		}

		internal virtual System.Windows.Forms.Button btnBrowseBM_CSVFile {
			get { return _btnBrowseBM_CSVFile; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				System.EventHandler obj1 = btnBrowseBM_CSVFile_Click;
				Button tempbtnBrowseBM_CSVFile = _btnBrowseBM_CSVFile;
				if (tempbtnBrowseBM_CSVFile != null) {
					tempbtnBrowseBM_CSVFile.Click -= obj1;
				}
				_btnBrowseBM_CSVFile = value;
				tempbtnBrowseBM_CSVFile = _btnBrowseBM_CSVFile;
				if (tempbtnBrowseBM_CSVFile != null) {
					tempbtnBrowseBM_CSVFile.Click += obj1;
				}
			}
		}

		internal virtual System.Windows.Forms.Button ButtonConvert {
			get { return _ButtonConvert; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				System.EventHandler obj1 = ButtonConvert_Click;
				Button tempButtonConvert = _ButtonConvert;
				if (tempButtonConvert != null) {
					tempButtonConvert.Click -= obj1;
				}
				_ButtonConvert = value;
				tempButtonConvert = _ButtonConvert;
				if (tempButtonConvert != null) {
					tempButtonConvert.Click += obj1;
				}
			}
		}

		internal virtual System.Windows.Forms.GroupBox GroupBox1 {
			get { return _GroupBox1; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _GroupBox1 = value; }
		}

		internal virtual System.Windows.Forms.Label Label4 {
			get { return _Label4; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _Label4 = value; }
		}

		internal virtual System.Windows.Forms.Label Label6 {
			get { return _Label6; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _Label6 = value; }
		}

		internal virtual System.Windows.Forms.Label LabelStep1 {
			get { return _LabelStep1; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _LabelStep1 = value; }
		}

		/// <summary>
		/// Same swap as the button setters, but for CheckedChanged. Checked is set to true later in
		/// InitializeComponent, so the handler already runs during construction; by then every
		/// control it touches has been constructed.
		/// </summary>
		internal virtual System.Windows.Forms.CheckBox CheckBoxUsePowerTool {
			get { return _CheckBoxUsePowerTool; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				System.EventHandler obj1 = CheckBoxUsePowerTool_CheckedChanged;
				CheckBox tempCheckBoxUsePowerTool = _CheckBoxUsePowerTool;
				if (tempCheckBoxUsePowerTool != null) {
					tempCheckBoxUsePowerTool.CheckedChanged -= obj1;
				}
				_CheckBoxUsePowerTool = value;
				tempCheckBoxUsePowerTool = _CheckBoxUsePowerTool;
				if (tempCheckBoxUsePowerTool != null) {
					tempCheckBoxUsePowerTool.CheckedChanged += obj1;
				}
			}
		}

		internal virtual System.Windows.Forms.GroupBox GroupBox2 {
			get { return _GroupBox2; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _GroupBox2 = value; }
		}

		internal virtual System.Windows.Forms.CheckBox CheckBoxAnyIODev {
			get { return _CheckBoxAnyIODev; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _CheckBoxAnyIODev = value; }
		}

		internal virtual System.Windows.Forms.CheckBox CheckBoxSIM {
			get { return _CheckBoxSIM; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _CheckBoxSIM = value; }
		}

		internal virtual System.Windows.Forms.CheckBox CheckBoxOPC {
			get { return _CheckBoxOPC; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _CheckBoxOPC = value; }
		}

		internal virtual System.Windows.Forms.Label Label1 {
			get { return _Label1; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set { _Label1 = value; }
		}

		/// <summary>
		/// Log shared by all conversion steps. ButtonConvert_Click creates logfs and logger before
		/// calling any import or export method, those methods write to logger directly, and
		/// ButtonConvert_Click closes it at the end. LogName keeps the path for the Notepad viewer.
		/// </summary>
		public FileStream logfs;
		public StreamWriter logger;
		public string LogName;

		/// <summary>
		/// Parser states for the line-oriented readers. ImportIFIXOPCToolDB steps None, IsDevice,
		/// IsGroup, IsItem as section markers appear; ImportIFIXDatabase uses None only before its
		/// first line and IsItem afterwards.
		/// </summary>
		public enum eLineType
		{
			None = 0,
			IsDevice = 1,
			IsGroup = 2,
			IsItem = 3
		}
		/// <summary>
		/// Runs the whole conversion. Each step runs only when the previous one succeeded, and
		/// resStr keeps the message of the first failure. That message is logged and shown, and the
		/// log-viewer prompt follows whatever the outcome.
		/// </summary>
		private void ButtonConvert_Click(System.Object sender, System.EventArgs e)
		{
			string resStr = "";
			// The OPC tool path is required only while CheckBoxUsePowerTool is checked. All three
			// checks compare trimmed text, so a path made only of spaces counts as empty.
			if (CheckBoxUsePowerTool.Checked == true && Operators.CompareString(TextBoxOPCCSV.Text.Trim(), "", false) == 0) {
				Interaction.MsgBox("Please Enter the filename of the CSV File from the exported OPC Power Tool Database");
				return;
			}
			if (Operators.CompareString(TextBoxIFIXCSV.Text.Trim(), "", false) == 0) {
				Interaction.MsgBox("Please Enter a filename for the CSV File from the exported IFIX Database to convert");
				return;
			}
			if (Operators.CompareString(TextBoxBMFile.Text.Trim(), "", false) == 0) {
				Interaction.MsgBox("Please Enter a filename for the new CSV File to be created from the conversion of the above iFIX Files!");
				return;
			}

			this.Cursor = Cursors.WaitCursor;


			// A new BMConfiguration is built on every click, so connectors and groups from an
			// earlier conversion never carry over. Both imports fill this same instance by ref,
			// and the export reads it.
			BMConfiguration bm = new BMConfiguration();


			// The log path is derived from the output path: 'out.csv' and 'out.CSV' become
			// 'out.log', 'out.txt' becomes 'out.txt.log', and 'out' becomes 'out.log'. Replace
			// changes every occurrence of the extension text anywhere in the path, and mixed case
			// such as 'out.Csv' falls through to appending, giving 'out.Csv.log'.
			LogName = TextBoxBMFile.Text.Trim();
			if (Strings.InStr(LogName, ".", Microsoft.VisualBasic.CompareMethod.Binary) > 0) {
				if (Strings.InStr(LogName, ".csv", Microsoft.VisualBasic.CompareMethod.Binary) > 0) {
					LogName = LogName.Replace(".csv", ".log");
				} else if (Strings.InStr(LogName, ".CSV", Microsoft.VisualBasic.CompareMethod.Binary) > 0) {
					LogName = LogName.Replace(".CSV", ".log");
				} else {
					LogName = LogName + ".log";
				}
			} else {
				LogName = LogName + ".log";
			}
			// FileMode.Create overwrites any log left by an earlier run with the same output name.
			logfs = File.Open(LogName, FileMode.Create, FileAccess.Write);
			logger = new StreamWriter(logfs);

			// Stays true when the OPC tool import is skipped, so the database import then starts
			// from an empty configuration.
			bool powerToolOK = true;

			if (CheckBoxUsePowerTool.Checked == true) {
				logger.WriteLine("Starting Import iFIX OPC Power Tool Database...");
				if (ImportIFIXOPCToolDB(TextBoxOPCCSV.Text.Trim(), ref bm) == false) {
					resStr = "Failed to Import iFIX OPC Power Tool CSV File, conversion failed!";
					powerToolOK = false;
				} else {
					logger.WriteLine("Finished Import iFIX OPC Power Tool Database...success");
				}
			} else {
				logger.WriteLine("Skipped Import iFIX OPC Power Tool Database...");
			}

			if (powerToolOK) {
				logger.WriteLine("Starting Import iFIX Database...");

				if (ImportIFIXDatabase(TextBoxIFIXCSV.Text.Trim(), ref bm) == false) {
					resStr = "Could not import iFIX Database CSV File, conversion failed!";
				} else {
					logger.WriteLine("Finished Import iFIX Database...success");
					logger.WriteLine("Starting Export to BridgeMaster CSV File...");
					if (ExportBridgeMasterCSV(TextBoxBMFile.Text.Trim(), ref bm) == false) {
						resStr = "Could not export BridgeMaster CSV File, conversion failed!";
					} else {
						resStr = "Successfully exported BridgeMaster CSV File, use BridgeMaster Configurator to import CSV file!";
					}
				}
			}

			this.Cursor = Cursors.Arrow;
			logger.WriteLine(resStr);
			Interaction.MsgBox(resStr);

			logger.WriteLine("Finished Export...any errors/warnings will be above this line!");

			// Closing the writer flushes buffered lines and closes logfs. This must happen before
			// Notepad opens the file, or the viewer could show an incomplete log.
			logger.Close();

			// The prompt appears after success and failure alike, because every step's errors and
			// the final result are written to the log.
			if (Interaction.MsgBox("Would you like to view results Log file?", MsgBoxStyle.YesNo) == MsgBoxResult.Yes) {
				Process.Start("notepad.exe", LogName);
			}
		}


		/// <summary>
		/// Each browse handler fills its text box only when the dialog returns OK; cancelling
		/// leaves the current text unchanged. File existence is checked later, when the imports
		/// run.
		/// </summary>
		private void btnBrowseOPC_CSVFile_Click(System.Object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = ".csv";
			dlg.Filter = "CSV File|*.csv";
			dlg.Title = "Please select the CSV File from the exported OPC Power Tool Database";
			if (dlg.ShowDialog() == DialogResult.OK) {
				TextBoxOPCCSV.Text = dlg.FileName;
			}
		}
		private void btnBrowseiFIX_CSVFile_Click(System.Object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = ".csv";
			dlg.Filter = "CSV File|*.csv";
			dlg.Title = "Please select the CSV File from the exported iFIX Database to convert";
			if (dlg.ShowDialog() == DialogResult.OK) {
				TextBoxIFIXCSV.Text = dlg.FileName;
			}
		}
		/// <summary>
		/// A SaveFileDialog lets the user name a file that does not exist yet.
		/// ExportBridgeMasterCSV deletes any existing file of that name before writing.
		/// </summary>
		private void btnBrowseBM_CSVFile_Click(System.Object sender, System.EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.DefaultExt = ".csv";
			dlg.Filter = "CSV File|*.csv";
			dlg.Title = "Please enter a new CSV Filename to be created from the conversion of the above iFIX Files";
			if (dlg.ShowDialog() == DialogResult.OK) {
				TextBoxBMFile.Text = dlg.FileName;
			}
		}

		private bool ImportIFIXOPCToolDB(string CSVFileName, ref BMConfiguration bm)
		{
			bool FirstLine = true;
			string strTemp = "";
			BMConnector connector;

			OPCGroupMap group = null;
			iFIXItem item;

			// Number of columns in the '#Device' header; every item row must split into exactly
			// this many fields.
			int iFIXItemCount = 0;

			// Column positions found in the item header, or -1 when a column is absent.
			// UpdateRate_idx records the position of the ITEMID column.
			int Device_idx = -1;
			int Name_idx = -1;
			int Description_idx = -1;
			int Enabled_idx = -1;
			int UpdateRate_idx = -1;

			string tmpStr;

			eLineType LastLineType = eLineType.None;

			int LineNumber = 0;

			if (File.Exists(CSVFileName) == false) {
				logger.WriteLine("Could not open iFIX OPC Client Power Tool CSV File, Please verify file exists!");
				Interaction.MsgBox("Could not open iFIX OPC Client Power Tool CSV File, Please verify file exists!");
				return false;
			}

			FileStream myFile = null;
			try {
				myFile = File.Open(CSVFileName, FileMode.OpenOrCreate, FileAccess.Read);
			} catch (Exception exc) {
				strTemp = "Error opening iFIX OPCTool CSV File, Exception=" + exc.Message;
				logger.WriteLine(strTemp);
				Interaction.MsgBox(strTemp);
				return false;
			}
			try {
				StreamReader sr = new StreamReader(myFile);
				string strRow;
				// Blank lines are skipped before any state check, so they never end a section.
				while (sr.EndOfStream == false) {
					strRow = sr.ReadLine();
					LineNumber += 1;
					strRow = strRow.Trim();
					if (Operators.CompareString(strRow, "", false) == 0) {
						continue;
					}
					// Before the '!' marker, only two kinds of line matter. The first non-blank
					// line must start with '[OPC I/O Driver' or the file is rejected; after that,
					// lines are ignored until one starts with '!'.
					if (LastLineType == eLineType.None) {
						if (FirstLine) {
							tmpStr = "[OPC I/O Driver";
							// InStr is 1-based, so a result of 1 means the row starts with the
							// marker and 0 means the marker is absent.
							if (Strings.InStr(strRow, tmpStr, Microsoft.VisualBasic.CompareMethod.Binary) == 1) {
								FirstLine = false;
								continue;
							}
							logger.WriteLine("Wrong CSV File Type for IFIX OPC Client Power Tool CSV File!");
							Interaction.MsgBox("Wrong CSV File Type for IFIX OPC Client Power Tool CSV File!");
							return false;
						}
						tmpStr = "!";
						if (Strings.InStr(strRow, tmpStr, Microsoft.VisualBasic.CompareMethod.Binary) == 1) {
							LastLineType = eLineType.IsDevice;
							continue;
						}
					}
					// Connector section: each row with at least nine comma-split fields becomes a
					// BMConnector, until a row containing '@Channel' switches to group rows. Plain
					// Split is used here, so a quoted field that contains a comma shifts all later
					// columns.
					if (LastLineType == eLineType.IsDevice) {
						tmpStr = "@Channel";
						if (Strings.InStr(strRow, tmpStr, Microsoft.VisualBasic.CompareMethod.Binary) != 0) {
							LastLineType = eLineType.IsGroup;
							continue;
						} else {
							string[] strFld = strRow.Split(',');
							if ((strFld.Length >= 9)) {
								//Also could be extra placeholder ,,,,part of last line, so if more than 9 fields, we know...10 fields ok, with empty last field!
								//10 Fields needed Channel, Description, Enabled, Provider, DeviceName, IPAddr, Redundant, HostBName, IPAddrB
								connector = new BMConnector(Strings.Trim(strFld[0]));
								connector.Description = strFld[1];
								// Conversions.ToBoolean throws on text it cannot read as a
								// boolean, and the outer catch then ends the import.
								connector.Enabled = Conversions.ToBoolean(strFld[2]);
								// ServerA always gets the fixed ProgID shown; ServerB takes the
								// exported provider from field 3.
								connector.ServerA.ProgramID = "Intellution.OPCiFIX.1";
								connector.ServerB.ProgramID = Strings.Trim(strFld[3]);
								// If field 4 contains 'Local' anywhere (case-sensitive), localHost
								// is used; otherwise field 5 supplies the host.
								if (Strings.InStr(Strings.Trim(strFld[4]), "Local", Microsoft.VisualBasic.CompareMethod.Binary) != 0) {
									//local OPC Server, use localHost
									connector.ServerB.NodePrimary = "localHost";
								} else {
									//remote OPC Server, use DNSname or IP Address
									connector.ServerB.NodePrimary = Strings.Trim(strFld[5]);
								}
								// When the untrimmed field 6 is exactly 'None', the primary node
								// is copied into NodeSecondary; any other value, including ' None'
								// with a space, takes field 7 instead.
								if ((Operators.CompareString(strFld[6], "None", false) == 0)) {
									//redundant not enabled, so lets use Primary for secondary...
									connector.ServerB.NodeSecondary = connector.ServerB.NodePrimary;
								} else {
									//redundant enabled (should be CacheFlow), but maybe user assigned a redundant Server Name
									connector.ServerB.NodeSecondary = Strings.Trim(strFld[7]);
								}
								// The trimmed connector name from field 0 is the key that group
								// rows use to find their connector.
								bm.Connectors.Add(connector.ConnectorName, connector);
							}
						}
					}
					// Group section: the row containing '#Device' is the item column header. Other
					// rows with at least eleven fields become OPCGroupMap entries on the connector
					// named in field 0.
					if (LastLineType == eLineType.IsGroup) {
						string[] strFld = strRow.Split(',');
						tmpStr = "#Device";
						if (Strings.InStr(strRow, tmpStr, Microsoft.VisualBasic.CompareMethod.Binary) != 0) {
							LastLineType = eLineType.IsItem;
							// Later item rows are checked against this field count. The header is
							// split with plain Split while item rows go through ParseLine, so both
							// must yield the same number of fields.
							iFIXItemCount = strFld.Length;

							Device_idx = -1;
							Name_idx = -1;
							Description_idx = -1;
							Enabled_idx = -1;
							UpdateRate_idx = -1;

							if (iFIXItemCount >= 1) {
								// Mid from position 2 drops the leading '#', so the first column
								// compares as 'DEVICE'. Matching upper-cases each header field but
								// does not trim it, so ' NAME' would not match.
								strFld[0] = Strings.Mid(strFld[0], 2);
								//(get rid of first pound sign)
								for (int i = 0; i <= iFIXItemCount - 1; i++) {
									if (Operators.CompareString(Strings.UCase(strFld[i]), "DEVICE", false) == 0) {
										Device_idx = i;
									}
									if (Operators.CompareString(Strings.UCase(strFld[i]), "NAME", false) == 0) {
										Name_idx = i;
									}
									if (Operators.CompareString(Strings.UCase(strFld[i]), "DESCRIPTION", false) == 0) {
										Description_idx = i;
									}
									if (Operators.CompareString(Strings.UCase(strFld[i]), "ENABLED", false) == 0) {
										Enabled_idx = i;
									}
									if (Operators.CompareString(Strings.UCase(strFld[i]), "ITEMID", false) == 0) {
										UpdateRate_idx = i;
									}
								}
							}
						} else {
							if (strFld.Length >= 11) {
								//was 9 fields without Last.... placeholder "", "" last field, exported from power tool
								//11 fields needed! GroupType, GroupName, Description, Enabled, Deadband, Mode(Async/Polling), UpdateRateInMS, LocalUpdateInMS, LastCacheRefreshTime, LastPollTime, LastCacheEvaluationTime
								string Device = strFld[0];
								Device = Device.Trim();
								// When the connector name is unknown, answering Yes skips this
								// group row and No aborts the import with false.
								if (bm.Connectors.ContainsKey(Device)) {
									connector = (BMConnector)(bm.Connectors[Device]);
								} else {
									strTemp = "Error parsing Group Data could not find connector for group, Line #" + Convert.ToString(LineNumber) + " in IFIX OPC CSV File";
									logger.WriteLine(strTemp);
									if (Interaction.MsgBox("Error parsing Group Data could not find connector for group, check IFIX OPC CSV file, do you wish to continue?", MsgBoxStyle.YesNo) != MsgBoxResult.No) {
										continue;
									} else {
										return false;
									}
								}
								group = new OPCGroupMap(Strings.Trim(strFld[1]));
								group.Description = strFld[2];
								group.Active = Conversions.ToBoolean(strFld[3]);
								// Convert.ToSingle uses the current culture's number format. A
								// value it cannot read throws into the outer catch.
								group.GroupA.Deadband = Convert.ToSingle(strFld[4]);
								tmpStr = "Asynchronous";
								// When field 5 contains 'Asynchronous', both groups use the field
								// 8 rate. Otherwise GroupA polls at the field 7 rate and GroupB
								// takes field 8. All rates pass through GetTotalMilliseconds.
								if (Strings.InStr(strFld[5], tmpStr, Microsoft.VisualBasic.CompareMethod.Binary) != 0) {
									//Group is Asynchronous update, so set to CAG local update rate
									group.GroupA.UpdateRate = GetTotalMilliseconds(strFld[8]);
									group.GroupB.UpdateRate = group.GroupA.UpdateRate;
									group.GroupA.DoPolling = false;
								} else {
									//Group is Polling, so set to CAG polled rate
									group.GroupA.UpdateRate = GetTotalMilliseconds(strFld[7]);
									group.GroupB.UpdateRate = GetTotalMilliseconds(strFld[8]);
									group.GroupA.DoPolling = true;
								}
								//we don't care about LastCacheRefreshTime, LastPollTime, or LastCacheEvaluationTime for now
								connector.GroupMaps.Add(group.GroupName, group);
							}
						}

					} else if (LastLineType == eLineType.IsItem) {
						// ParseLine takes its argument by ref and may strip a leading quote from
						// it, so a copy is passed.
						string wholeline = strRow;
						string[] strFld = ParseLine(ref wholeline);
						// A row whose field count differs from the header is logged and skipped
						// without asking the user.
						if (iFIXItemCount != strFld.Length) {
							strTemp = "Error parsing Line #" + Convert.ToString(LineNumber) + " in IFIX OPC CSV File";
							logger.WriteLine(strTemp);
						} else {
							if (strFld.Length >= 11) {
								//11 fields needed! GroupName, ItemID, Description, Active, UpdateRateInMS, Deadband, AccessPath, OPCQuality, OPCTimestamp, Value, and Device

								bool found;
								string GroupName;
								// The Device column holds the group name, not the connector name.
								// Without that column no row can be placed, so each row is logged
								// and skipped.
								if (Device_idx != -1) {
									GroupName = strFld[Device_idx].Trim();
								} else {
									//Can't find Power Device Index
									strTemp = "Error parsing Line #" + Convert.ToString(LineNumber) + " in IFIX OPC CSV File";
									logger.WriteLine(strTemp);
									continue;
								}
								found = false;
								// Every connector's group maps are searched and the first one
								// holding the name is taken. A group name shared by two connectors
								// therefore resolves to whichever connector the Values enumeration
								// yields first.
								foreach (BMConnector conn in bm.Connectors.Values) {
									if (conn.GroupMaps.ContainsKey(GroupName)) {
										group = (OPCGroupMap)(conn.GroupMaps[GroupName]);
										found = true;
										break; 
									}
								}
								if (found == false) {
									string tmpStr2 = "Error parsing Item Data could not find group <";
									tmpStr2 = tmpStr2 + GroupName;
									tmpStr2 = tmpStr2 + "> for item <";
									tmpStr2 = tmpStr2 + strFld[1];
									tmpStr2 = tmpStr2 + ">, check IFIX OPC CSV file";
									logger.WriteLine(tmpStr2);
									tmpStr2 = tmpStr2 + " do you wish to continue?";
									strTemp = "Error parsing Line #" + Convert.ToString(LineNumber) + " in IFIX OPC CSV File";
									logger.WriteLine(strTemp);
									if (Interaction.MsgBox(tmpStr2, MsgBoxStyle.YesNo) != MsgBoxResult.No) {
										continue;
									} else {
										return false;
									}
								}
								// Without a NAME column the item is dropped silently. DESCRIPTION
								// and ENABLED are optional and default to empty and active.
								if (Name_idx != -1) {
									item = new iFIXItem(Strings.Trim(strFld[Name_idx]), "");
									if (Description_idx != -1) {
										item.Description = strFld[Description_idx];
									} else {
										item.Description = "";
									}
									if (Enabled_idx != -1) {
										item.Active = Conversions.ToBoolean(strFld[Enabled_idx]);
									} else {
										item.Active = true;
									}
									if (UpdateRate_idx != -1) {
										item.TagB.ItemID = Strings.Trim(strFld[UpdateRate_idx]);
									}
									// Items are keyed by TagB.ItemID, the value read from the
									// ITEMID column. ImportIFIXDatabase looks items up by the item
									// ID in the OPC address to count how many blocks link to each
									// one.
									group.Items.Add(item.TagB.ItemID, item);
								}
							}
						}
					}
				}
			} catch (Exception exc) {
				// Any exception while parsing, including the conversion failures above, is
				// reported with the current line number and fails the whole import.
				strTemp = "Exception <" + exc.Message + "> occurred parsing line#" + Convert.ToString(LineNumber) + " in IFIX OPC CSV File";
				logger.WriteLine(strTemp);
				Interaction.MsgBox(strTemp);
				return false;
			} finally {
				// The file is closed on every exit path, including the early false returns inside
				// the loop.
				if (myFile != null) {
					myFile.Close();
				}
			}

			return true;
		}

		/// <summary>
		/// Converts duration text to milliseconds. Any text after the first '.' is read as a whole
		/// number of milliseconds, and the rest splits on ':' as s, m:s, h:m:s or d:h:m:s. Example:
		/// '00:01:30.500' gives MS=500 and the parts 00, 01, 30, so 1 min 30 s 500 ms = 90500.
		/// Because the fraction is read as an integer count, '2.5' yields 2005.
		/// </summary>
		private int GetTotalMilliseconds(string strField)
		{
			string tmpStr = strField;
			int MS = 0;
			int idx;
			// InStr is 1-based here, so Mid from idx + 1 takes the text after the dot and Left
			// with idx - 1 takes the text before it.
			idx = Strings.InStr(1, strField, ".", Microsoft.VisualBasic.CompareMethod.Text);
			if (idx != 0) {
				MS = Convert.ToInt32(Strings.Trim(Strings.Mid(strField, idx + 1)));
				tmpStr = Strings.Left(tmpStr, idx - 1);
			}
			string[] strFld = tmpStr.Split(':');
			TimeSpan total;
			if (strFld.Length == 1) {
				total = new TimeSpan(0, 0, 0, Conversions.ToInteger(strFld[0]), MS);
			} else if (strFld.Length == 2) {
				total = new TimeSpan(0, 0, Conversions.ToInteger(strFld[0]), Conversions.ToInteger(strFld[1]), MS);
			} else if (strFld.Length == 3) {
				total = new TimeSpan(0, Conversions.ToInteger(strFld[0]), Conversions.ToInteger(strFld[1]), Conversions.ToInteger(strFld[2]), MS);
			} else if (strFld.Length == 4) {
				total = new TimeSpan(Conversions.ToInteger(strFld[0]), Conversions.ToInteger(strFld[1]), Conversions.ToInteger(strFld[2]), Conversions.ToInteger(strFld[3]), MS);
			} else {
				total = new TimeSpan(0, 0, 0, Convert.ToInt32(tmpStr), MS);
			}
			// Durations above 167 hours (7*24-1) are capped at 6 d 23:59:59.009, which is
			// 604799009 ms and fits in an int.
			if (total.TotalHours > 7 * 24 - 1) {
				total = new TimeSpan(6, 23, 59, 59, 9);
			}
			return Convert.ToInt32(total.TotalMilliseconds);
		}

		/// <summary>
		/// Splits one CSV row into fields, handling double quotes in one of two modes chosen by the
		/// first character. Callers pass a copy because the quoted mode rewrites strRow.
		/// </summary>
		private string[] ParseLine(ref string strRow)
		{
			string[] result;

			int i;
			int pos;
			int endpos;

			int firstquote = -1;
			int secondquote = -1;

			int ExtraCommasCounter = 0;

			// Quoted mode treats every field as quoted. The leading quote is dropped and the row
			// splits on the three characters quote-comma-quote, so "A","B,C","D" first yields A,
			// B,C and D" before the trailing quote is removed.
			if (Operators.CompareString(Strings.Mid(strRow, 1, 1), "\"", false) == 0) {
				//Starts with a Quote, so we have Quotes and Commos to deal with!
				strRow = Strings.Mid(strRow, 2);
				//remove first quote
				string[] newfld = Strings.Split(strRow, "\",\"", -1, Microsoft.VisualBasic.CompareMethod.Binary);
				int lastPos = newfld.Length - 1;
				// The trailing quote is removed only when the split produced at least two fields,
				// so a single quoted field keeps its closing quote.
				if (lastPos > 0) {
					endpos = newfld[lastPos].Length;
					if (endpos > 0) {
						if (Operators.CompareString(Conversions.ToString(newfld[lastPos][endpos - 1]), "\"", false) == 0) {
							//remove last quote
							newfld[lastPos] = Strings.Left(newfld[lastPos], newfld[lastPos].Length - 1);
						}
					}
				}
				result = newfld;
			} else {
				//doesn't start with a Quote, so we have Only Commas to deal with!
				string[] oldfld = Strings.Split(strRow, ",", -1, Microsoft.VisualBasic.CompareMethod.Binary);
				int lastPos = oldfld.Length - 1;
				//now lets watch for Commas inside of quotes that only start only closing in second Element!
				for (i = 0; i <= lastPos; i++) {
					oldfld[i] = Strings.Trim(oldfld[i]);
					if (Operators.CompareString(oldfld[i], "", false) == 0) {
						//empty field, skip it...we just want to see if quotes in it or not...if not we skip it...
						continue;
					}
					// An opening quote is stripped, and its index is remembered as the start of a
					// quoted run.
					if (Operators.CompareString(Conversions.ToString(oldfld[i][0]), "\"", false) == 0) {
						oldfld[i] = Strings.Mid(oldfld[i], 2);
						firstquote = i;
						//Save index where this started!
					}
					endpos = oldfld[i].Length;
					if (endpos > 0) {
						if (Operators.CompareString(Conversions.ToString(oldfld[i][endpos - 1]), "\"", false) == 0) {
							//remove last quote
							oldfld[i] = Strings.Left(oldfld[i], oldfld[i].Length - 1);
							if ((firstquote != -1)) {
								//this means we found two quotes...we are merging lines!
								secondquote = i;
								// A piece that opens and closes its own quotes needs no merging,
								// so the state is reset and the scan moves on.
								if (firstquote == secondquote) {
									firstquote = -1;
									secondquote = -1;
									continue;
								}
								//(if we have quotes starting and ending inside another element, just skip it)
								//This is the end, so we'll merge the rows to get one complete row!
								pos = secondquote;
								// Folds pieces from secondquote down to firstquote+1 into their
								// left neighbour, shifting later pieces left each time. Example:
								// AI, "x, y", z splits into four pieces. Piece 1 opens a quote and
								// piece 2 closes it, so piece 1 becomes x,y (trimming removed the
								// space). ' z' then shifts to index 2, lastPos falls from 3 to 2,
								// and the final resize leaves AI, x,y and z.
								while (pos >= firstquote + 1) {
									//Element 1 - 2
									oldfld[pos - 1] = oldfld[pos - 1] + "," + oldfld[pos];
									for (int k = pos; k <= lastPos - 1; k++) {
										//so if we start eval at Item (index 3) of 10 we have to copy Items 4 thru 9 = 10 - 3 +1 = 8
										oldfld[k] = oldfld[k + 1];
										//Therefore, to copy Element 4 - 9
									}
									//shift everything up, since we moved 2 fields to 1
									ExtraCommasCounter += 1;
									lastPos -= 1;
									pos -= 1;
								}
								// Restarting from firstquote lets the loop's i++ resume at the
								// piece that shifted into firstquote+1, which has not been trimmed
								// or checked yet.
								i = firstquote;
							}
							firstquote = -1;
							secondquote = -1;
						}
					}
				}
				//Need to kick out ExtraCounterCommatsCounter...
				if (ExtraCommasCounter > 0) {
					// Each merge leaves a stale copy in the last slot of the array; cutting
					// ExtraCommasCounter slots removes exactly those copies.
					Array.Resize(ref oldfld, oldfld.Length - ExtraCommasCounter);
				}

				result = oldfld;
				//finished
			}

			return result;
		}

		/// <summary>
		/// Reads the database export and adds one BMTagMap per block to bm. The first line must
		/// start with '[NodeName :'. After that, lines starting '[' are column headers; '#', '!',
		/// ';' and blank lines are skipped; all other lines are data rows parsed with ParseLine.
		/// Each row's I/O DEVICE value picks one of three branches (OPC, SM2/SIM, anything else),
		/// which runs only when its check box is ticked and an I/O ADDRESS column exists.
		/// </summary>
		private bool ImportIFIXDatabase(string CSVFileName, ref BMConfiguration bm)
		{
			bool FirstLine = true;
			BMConnector connector;

			OPCGroupMap group;
			BMTagMap tagmap;
			iFIXItem item;

			// Node prefix placed before every TagA item ID, such as 'N1.'. It stays empty if the
			// first line has no comma.
			string NodeName = "";
			string strLine = "";
			// Limits the explanatory note after duplicate-ItemID warnings to once per import; the
			// warning line itself is logged every time.
			bool ShowOnce = true;
			eLineType LastLineType = eLineType.None;

			int LineNumber = 0;

			int index = 0;
			int pos = -1;
			string[] strFld;

			int Block_Type_idx = -1;
			int BlockIdx = -1;
			int IODevIdx = -1;
			int IOAddressIdx = -1;
			int DescIdx = -1;

			// Incremented at each column header with two or more fields, so every header section
			// gets its own SM2GroupN or <device>GroupN group.
			int SM2GroupCounter = 0;

			if (File.Exists(CSVFileName) == false) {
				strLine = "Could not open iFIX Database CSV File, Please verify file exists!";
				logger.WriteLine(strLine);
				Interaction.MsgBox(strLine);
				return false;
			}

			FileStream myFile = null;
			try {
				myFile = File.Open(CSVFileName, FileMode.OpenOrCreate, FileAccess.Read);
			} catch (Exception exc) {
				strLine = "Error opening iFIX CSV File, Exception=" + exc.Message;
				logger.WriteLine(strLine);
				Interaction.MsgBox(strLine);
				return false;
			}
			try {
				StreamReader sr = new StreamReader(myFile);
				string strRow;
				while (sr.EndOfStream == false) {
					strRow = sr.ReadLine();
					LineNumber += 1;
					strRow = strRow.Trim();
					// Rows starting '!' or ';' are skipped like blank ones. Mid on a blank row
					// returns an empty string, so these tests need no length check.
					if ((Operators.CompareString(strRow, "", false) == 0 | Operators.CompareString(Strings.Mid(strRow, 1, 1), "!", false) == 0 | Operators.CompareString(Strings.Mid(strRow, 1, 1), ";", false) == 0)) {
						continue;
						//empty string ignore it;
					}
					if ((LastLineType == eLineType.None)) {
						if (FirstLine) {
							strLine = "[NodeName :";
							// Example: for '[NodeName : N1, ...' the 11-character marker is cut
							// off, leaving ' N1, ...'. The text before the first comma is trimmed
							// to 'N1' and a dot is appended, giving 'N1.'.
							pos = Strings.InStr(strRow, strLine, Microsoft.VisualBasic.CompareMethod.Binary);
							if (pos == 1) {
								FirstLine = false;
								//first line holds the node name, up to the first comma
								index = strLine.Length;

								strRow = Strings.Mid(strRow, index + 1, strRow.Length - index);
								strLine = ",";
								pos = Strings.InStr(strRow, strLine, Microsoft.VisualBasic.CompareMethod.Binary);
								if (pos > 0) {
									NodeName = Strings.Mid(strRow, 1, pos - 1);
									NodeName = NodeName.Trim();
									NodeName = NodeName + ".";
								}
								// After the switch to IsItem, the None branch, and with it the
								// first-line check, is never entered again.
								LastLineType = eLineType.IsItem;
								continue;
							} else {
								strLine = "Wrong CSV File Type for IFIX Database CSV File!";
								logger.WriteLine(strLine);
								Interaction.MsgBox(strLine);
								return false;
							}
						}
					}
					// A '[' row is a column header. All column positions are cleared first, so a
					// header lacking a column cannot reuse a position from the previous section. A
					// header with fewer than two fields leaves every position at -1, and the data
					// rows under it are then skipped.
					if ((Operators.CompareString(Strings.Mid(strRow, 1, 1), "[", false) == 0)) {
						//This is our column title line
						string[] strFlds = strRow.Split(',');

						//clear columns values
						Block_Type_idx = -1;
						BlockIdx = -1;
						IODevIdx = -1;
						IOAddressIdx = -1;
						DescIdx = -1;

						if (strFlds.Length >= 2) {
							strFlds[0] = Strings.Mid(strFlds[0], 2);
							//(get rid of first square bracket)
							int lastfld = strFlds.Length - 1;
							if (strFlds[lastfld].Length > 1) {
								strFlds[lastfld] = Strings.Left(strFlds[lastfld], strFlds[lastfld].Length - 1);
								//(get rid of last square bracket)
							}
							// Column names must match exactly, including case and spacing, once
							// the brackets are removed. The last field loses its final character
							// only when it is longer than one character.
							for (int i = 0; i <= lastfld; i++) {
								if (Operators.CompareString(strFlds[i], "BLOCK TYPE", false) == 0) {
									Block_Type_idx = i;
								}
								if (Operators.CompareString(strFlds[i], "TAG", false) == 0) {
									BlockIdx = i;
								}
								if (Operators.CompareString(strFlds[i], "I/O DEVICE", false) == 0) {
									IODevIdx = i;
								}
								if (Operators.CompareString(strFlds[i], "I/O ADDRESS", false) == 0) {
									IOAddressIdx = i;
								}
								if (Operators.CompareString(strFlds[i], "DESCRIPTION", false) == 0) {
									DescIdx = i;
								}
							}

							SM2GroupCounter += 1;
						}
						continue;
					} else if ((Operators.CompareString(Strings.Mid(strRow, 1, 1), "#", false) == 0)) {
						continue;
					} else {
						//This is a table row of data
						string wholeline = strRow;
						// A copy is parsed because ParseLine may rewrite its ref argument.
						strFld = ParseLine(ref wholeline);
						int lastFld = strFld.Length - 1;
						// Data rows rely on an I/O DEVICE column in the current header, because
						// strFld[IODevIdx] is read for every row with three or more fields; rows
						// under a header without it are skipped.
						if (lastFld < 2 || IODevIdx == -1) {
							//we need at least 3 entries...lets say Block Type, Block Name, and I/O Device Type
							strLine = "Skipping Invalid Line #" + Convert.ToString(LineNumber) + " in IFIX DB CSV File";
							logger.WriteLine(strLine);
						} else if (Operators.CompareString(strFld[IODevIdx], "OPC", false) == 0) {
							//OPC Style setup for each group, so parse IOAddress column to get Server Info and group Name
							if (CheckBoxOPC.Checked && IOAddressIdx != -1) {
								// The OPC address splits on ';' into connector;group;item
								// ID[;access path]. For 'C1;G1;Ch.Dev.Tag;No Access Path' the
								// access path becomes empty.
								string tmpstr = strFld[IOAddressIdx];
								string[] wards = tmpstr.Split(';');
								if (wards.Length < 3) {
									//Skip since we don't have a valid address to use
									strLine = "Cannot parse I/O Address Field, we need at least 3 fields, skipping Line #" + Convert.ToString(LineNumber) + " in IFIX DB CSV File";
									logger.WriteLine(strLine);
									continue;
								}
								string ConnName = Strings.Trim(wards[0]);
								string GroupName = Strings.Trim(wards[1]);
								string ItemID = Strings.Trim(wards[2]);
								string AccessPath;
								if (wards.Length > 3) {
									AccessPath = Strings.Trim(wards[3]);
									if (Operators.CompareString(AccessPath, "No Access Path", false) == 0) {
										AccessPath = "";
									}
								} else {
									AccessPath = "";
								}

								// Connectors and groups already loaded from the OPC tool export
								// are reused. Otherwise minimal ones are created: ServerB's
								// program ID and nodes are left empty, and new groups default to
								// 3000 ms asynchronous updates.
								if (bm.Connectors.ContainsKey(ConnName)) {
									connector = (BMConnector)(bm.Connectors[ConnName]);
								} else {
									//create connector
									connector = new BMConnector(ConnName);
									connector.Description = "";
									connector.Enabled = true;
									connector.ServerA.ProgramID = "Intellution.OPCiFIX.1";
									connector.ServerB.ProgramID = "";
									connector.ServerB.NodePrimary = "";
									connector.ServerB.NodeSecondary = "";
									bm.Connectors.Add(connector.ConnectorName, connector);
								}
								if (connector.GroupMaps.ContainsKey(GroupName)) {
									group = (OPCGroupMap)(connector.GroupMaps[GroupName]);
								} else {
									//create group
									group = new OPCGroupMap(GroupName);
									group.Description = "";
									group.Active = true;
									group.GroupA.Deadband = 0f;
									group.GroupB.Deadband = 0f;
									group.GroupA.UpdateRate = 3000;
									//'default to 3 seconds for now
									group.GroupA.DoPolling = false;
									group.GroupB.UpdateRate = 3000;
									group.GroupB.DoPolling = false;
									connector.GroupMaps.Add(group.GroupName, group);
								}
								//Now we can create a tagmap/link and assign to group!
								if ((((Block_Type_idx != -1) & (BlockIdx != -1)))) {
									// group.Items is filled only by ImportIFIXOPCToolDB. NumLinks
									// counts how many blocks refer to one item, and a warning is
									// logged from the second such block on.
									if (group.Items.ContainsKey(ItemID)) {
										item = (iFIXItem)(group.Items[ItemID]);
										//Since we already have a link with this item, warn user that there's more than one link for the same tag
										if (item.NumLinks > 0) {
											strLine = "Warning>iFIX Tag=<" + strFld[BlockIdx] + ">";
											strLine = strLine + " links to duplicate ItemID used also by another iFIX Tag, where ItemID=<";
											strLine = strLine + ItemID + "> found at Line#" + Convert.ToString(LineNumber) + " in IFIX DB CSV File";
											logger.WriteLine(strLine);
											if (ShowOnce) {
												ShowOnce = false;
												strLine = "This is just a warning, the user can have many iFIX tags that point to the same OPC ITEM ID but it is not recommended! This message will be hereafter suppressed!";
												logger.WriteLine(strLine);
											}
										}
										//We'll increment the link counter to be able to track if >1
										item.NumLinks += 1;
									}
									// Block names must be unique within one group: a repeat is
									// logged and skipped. The same block name may still appear
									// under a different group.
									if (group.Links.ContainsKey(strFld[BlockIdx])) {
										strLine = "Error>Duplicate existing Tag found, skipping Block " + strFld[BlockIdx] + " at Line #" + Convert.ToString(LineNumber) + " in IFIX DB CSV File";
										logger.WriteLine(strLine);
										continue;
									}
									// TagB holds the OPC side, with the item ID and access path
									// taken from the address. TagA is built from NodeName and the
									// block name.
									tagmap = new BMTagMap(strFld[BlockIdx], "", "");
									tagmap.Active = true;
									tagmap.TagB.ItemID = ItemID;
									tagmap.TagB.AccessPath = AccessPath;
									group.Links.Add(strFld[BlockIdx], tagmap);
									//need Block Type
									switch (Strings.Trim(strFld[Block_Type_idx])) {
										// Only TX blocks map to the .A_CV field; AR, AI, DI and
										// every other type use .F_CV. So block 'T1' of type TX on
										// node 'N1.' becomes 'N1.T1.A_CV'.
										case "AR":
										case "AI":
										case "DI":
											tagmap.TagA.ItemID = NodeName + strFld[BlockIdx] + ".F_CV";
											break;
										case "TX":
											tagmap.TagA.ItemID = NodeName + strFld[BlockIdx] + ".A_CV";
											break;
										default:
											tagmap.TagA.ItemID = NodeName + strFld[BlockIdx] + ".F_CV";
											break;
									}
									tagmap.TagA.AccessPath = "";
									// The description comes from the DESCRIPTION column when the
									// current header has one; otherwise it is empty.
									if (DescIdx != -1) {
										tagmap.Description = strFld[DescIdx];
									} else {
										tagmap.Description = "";
									}
								} else {
									// In this branch, rows under a header that lacks the BLOCK
									// TYPE or TAG column are logged; the other two branches drop
									// such rows without a log entry.
									strLine = "Block or Tag Index not found, skipping Line #" + Convert.ToString(LineNumber) + " in IFIX DB CSV File";
									logger.WriteLine(strLine);
								}
							}
						} else if (Operators.CompareString(strFld[IODevIdx], "SM2", false) == 0 | Operators.CompareString(strFld[IODevIdx], "SIM", false) == 0) {
							//SIM type, so create Connector and Group for each SM2/SIM Device type line, just set ItemID to Loop!IOADDRESS
							if (CheckBoxSIM.Checked && IOAddressIdx != -1) {
								// All SM2 and SIM rows go to one connector named 'SM2', with one
								// group per header section, such as 'SM2Group2' for the second
								// header. The raw I/O address becomes the ServerB item ID, and
								// there is no access path.
								string GroupName = "SM2Group" + Convert.ToString(SM2GroupCounter);
								string ConnName = "SM2";
								string ItemID = strFld[IOAddressIdx];
								string AccessPath = "";
								// A newly created SM2 connector points ServerB at localHost on
								// both nodes, and new groups default to 5000 ms asynchronous
								// updates.
								if (bm.Connectors.ContainsKey(ConnName)) {
									connector = (BMConnector)(bm.Connectors[ConnName]);
								} else {
									//create connector
									connector = new BMConnector(ConnName);
									connector.Description = "SM2 Connector";
									connector.Enabled = true;
									connector.ServerA.ProgramID = "Intellution.OPCiFIX.1";
									connector.ServerB.ProgramID = "<FILL IN PROGID HERE>";
									connector.ServerB.NodePrimary = "localHost";
									connector.ServerB.NodeSecondary = "localHost";
									bm.Connectors.Add(connector.ConnectorName, connector);
								}
								if (connector.GroupMaps.ContainsKey(GroupName)) {
									group = (OPCGroupMap)(connector.GroupMaps[GroupName]);
								} else {
									//create group
									group = new OPCGroupMap(GroupName);
									group.Description = "SM2 Group";
									group.Active = true;
									group.GroupA.Deadband = 0f;
									group.GroupB.Deadband = 0f;
									group.GroupA.UpdateRate = 5000;
									//'default to 5 seconds for now SM2/SIM
									group.GroupA.DoPolling = false;
									group.GroupB.UpdateRate = 5000;
									group.GroupB.DoPolling = false;
									connector.GroupMaps.Add(group.GroupName, group);
								}
								//Now we can create a tagmap/link and assign to group!
								if ((((Block_Type_idx != -1) & (BlockIdx != -1)))) {
									// Duplicate block names within the group are skipped and
									// logged, as in the OPC branch.
									if (group.Links.ContainsKey(strFld[BlockIdx])) {
										strLine = "Duplicate existing Tag found, skipping Block " + strFld[BlockIdx] + " at Line #" + Convert.ToString(LineNumber) + " in IFIX DB CSV File";
										logger.WriteLine(strLine);
										continue;
									}
									tagmap = new BMTagMap(strFld[BlockIdx], "", "");
									tagmap.Active = true;
									tagmap.TagB.ItemID = ItemID;
									tagmap.TagB.AccessPath = AccessPath;
									group.Links.Add(strFld[BlockIdx], tagmap);
									//need Block Type
									switch (Strings.Trim(strFld[Block_Type_idx])) {
										case "AR":
										case "AI":
										case "DI":
											tagmap.TagA.ItemID = NodeName + strFld[BlockIdx] + ".F_CV";
											break;
										case "TX":
											tagmap.TagA.ItemID = NodeName + strFld[BlockIdx] + ".A_CV";
											break;
										default:
											tagmap.TagA.ItemID = NodeName + strFld[BlockIdx] + ".F_CV";
											break;
									}
									tagmap.TagA.AccessPath = "";
									if (DescIdx != -1) {
										tagmap.Description = strFld[DescIdx];
									} else {
										tagmap.Description = "";
									}
								}
							}
						} else {
							//Any other device type
							if (CheckBoxAnyIODev.Checked && IOAddressIdx != -1) {
								// For any other device, the untrimmed device name becomes the
								// connector name and, together with the header counter, the group
								// name. For example, device 'ABC' in the third section goes to
								// connector 'ABC', group 'ABCGroup3'. The I/O address is copied
								// unparsed as the item ID.
								string ItemID = strFld[IOAddressIdx];
								//ItemID/Address
								string ConnName = strFld[IODevIdx];
								//IODev
								string GroupName = strFld[IODevIdx] + "Group" + Convert.ToString(SM2GroupCounter);
								//IODev+Group+Count
								string AccessPath = "";
								if (bm.Connectors.ContainsKey(ConnName)) {
									connector = (BMConnector)(bm.Connectors[ConnName]);
								} else {
									//create connector
									connector = new BMConnector(ConnName);
									// New connectors and groups take their descriptions from the
									// device name and use the same localHost and 5000 ms defaults
									// as the SM2 branch.
									connector.Description = strFld[IODevIdx] + " Connector";
									connector.Enabled = true;
									connector.ServerA.ProgramID = "Intellution.OPCiFIX.1";
									connector.ServerB.ProgramID = "<FILL IN PROGID HERE>";
									connector.ServerB.NodePrimary = "localHost";
									connector.ServerB.NodeSecondary = "localHost";
									bm.Connectors.Add(connector.ConnectorName, connector);
								}
								if (connector.GroupMaps.ContainsKey(GroupName)) {
									group = (OPCGroupMap)(connector.GroupMaps[GroupName]);
								} else {
									//create group
									group = new OPCGroupMap(GroupName);
									group.Description = strFld[IODevIdx] + " Group";
									group.Active = true;
									group.GroupA.Deadband = 0f;
									group.GroupB.Deadband = 0f;
									group.GroupA.UpdateRate = 5000;
									//'default to 5 seconds for now
									group.GroupA.DoPolling = false;
									group.GroupB.UpdateRate = 5000;
									group.GroupB.DoPolling = false;
									connector.GroupMaps.Add(group.GroupName, group);
								}
								//Now we can create a tagmap/link and assign to group!
								if ((((Block_Type_idx != -1) & (BlockIdx != -1)))) {
									// Same duplicate rule and TagA naming as the other two
									// branches.
									if (group.Links.ContainsKey(strFld[BlockIdx])) {
										strLine = "Duplicate existing Tag found, skipping Block " + strFld[BlockIdx] + " at Line #" + Convert.ToString(LineNumber) + " in IFIX DB CSV File";
										logger.WriteLine(strLine);
										continue;
									}
									tagmap = new BMTagMap(strFld[BlockIdx], "", "");
									tagmap.Active = true;
									tagmap.TagB.ItemID = ItemID;
									tagmap.TagB.AccessPath = AccessPath;
									group.Links.Add(strFld[BlockIdx], tagmap);
									//need Block Type
									switch (Strings.Trim(strFld[Block_Type_idx])) {
										case "AR":
										case "AI":
										case "DI":
											tagmap.TagA.ItemID = NodeName + strFld[BlockIdx] + ".F_CV";
											break;
										case "TX":
											tagmap.TagA.ItemID = NodeName + strFld[BlockIdx] + ".A_CV";
											break;
										default:
											tagmap.TagA.ItemID = NodeName + strFld[BlockIdx] + ".F_CV";
											break;
									}
									tagmap.TagA.AccessPath = "";
									if (DescIdx != -1) {
										tagmap.Description = strFld[DescIdx];
									} else {
										tagmap.Description = "";
									}
								}
							}
						}
					}
				}
			} catch (Exception exc) {
				// Any exception is logged with its line number. Rows already added stay in bm, but
				// the false return makes ButtonConvert_Click skip the export.
				strLine = "Exception=<" + exc.Message + "> reading Line #" + Convert.ToString(LineNumber) + " in IFIX DB CSV File";
				logger.WriteLine(strLine);
				return false;
			} finally {
				if (myFile != null) {
					myFile.Close();
				}
			}
			return true;
		}
		/// <summary>
		/// Writes bm to a fresh text file. Any existing file is deleted first, then File.CreateText
		/// opens the file and bm.Export writes the rows. Each stage logs its own exception and
		/// returns false.
		/// </summary>
		private bool ExportBridgeMasterCSV(string CSVFileName, ref BMConfiguration bm)
		{
			string strLine = "";

			//Step1: Delete CSV File...
			try {
				if (File.Exists(CSVFileName)) {
					File.Delete(CSVFileName);
				}
			} catch (Exception exc) {
				strLine = "Exception=<" + exc.Message + "> Error deleting BridgeMaster CSV text file";
				logger.WriteLine(strLine);
				return false;
			}

			//Step2: Create CSV File...
			StreamWriter sw;
			try {
				sw = File.CreateText(CSVFileName);
			} catch (Exception exc) {
				strLine = "Exception=<" + exc.Message + "> Error creating BridgeMaster CSV text file";
				logger.WriteLine(strLine);
				return false;
			}
			try {
				// bm.Export writes through the writer passed by ref. Both the success path and the
				// failure path close the writer, so the file is released either way.
				bm.Export(ref sw);
				sw.Close();
			} catch (Exception exc) {
				strLine = "Exception=<" + exc.Message + "> Error generating BridgeMaster CSV text file";
				logger.WriteLine(strLine);
				sw.Close();
				return false;
			}
			return true;
		}
		/// <summary>
		/// Greys out steps 1 and 2, with their text box and browse button, while the OPC tool
		/// import is off. ButtonConvert_Click reads the same check box to decide whether to require
		/// and import that file.
		/// </summary>
		private void CheckBoxUsePowerTool_CheckedChanged(object sender, System.EventArgs e)
		{
			if (CheckBoxUsePowerTool.Checked) {
				LabelStep1.Enabled = true;
				LabelStep2.Enabled = true;
				TextBoxOPCCSV.Enabled = true;
				btnBrowseOPC_CSVFile.Enabled = true;
			} else {
				LabelStep1.Enabled = false;
				LabelStep2.Enabled = false;
				TextBoxOPCCSV.Enabled = false;
				btnBrowseOPC_CSVFile.Enabled = false;
			}
		}
	}
}
