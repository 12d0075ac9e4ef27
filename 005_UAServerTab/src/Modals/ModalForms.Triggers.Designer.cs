using System.ComponentModel;
using System.Windows.Forms;

namespace Modals
{
    public partial class TriggerForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes all resources and child controls owned by this form instance.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TriggerForm));
            this.gb_Trigger = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rb_ValueSpecific = new System.Windows.Forms.RadioButton();
            this.rb_NoChange = new System.Windows.Forms.RadioButton();
            this.nud_ChangeTime1 = new System.Windows.Forms.NumericUpDown();
            this.lbl_Seconds = new System.Windows.Forms.Label();
            this.gb_ValueSpecific = new System.Windows.Forms.GroupBox();
            this.cmb_OperandsRelationship = new System.Windows.Forms.ComboBox();
            this.cb_SecondOperand = new System.Windows.Forms.CheckBox();
            this.tb_EqualToOperandTwo = new System.Windows.Forms.TextBox();
            this.cmb_OperandsTwo = new System.Windows.Forms.ComboBox();
            this.cmb_OperandsOne = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tb_EqualToOperandOne = new System.Windows.Forms.TextBox();
            this.cb_ValueTrigger = new System.Windows.Forms.CheckBox();
            this.rb_valuechanges1 = new System.Windows.Forms.RadioButton();
            this.cb_Disconnected = new System.Windows.Forms.CheckBox();
            this.cb_Uncertainquality = new System.Windows.Forms.CheckBox();
            this.cb_Badquality = new System.Windows.Forms.CheckBox();
            this.gb_Action = new System.Windows.Forms.GroupBox();
            this.cmb_CSVArchives = new System.Windows.Forms.ComboBox();
            this.cb_SyncCSV = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.nud_CSVWaitTimeAfterTrigger = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.cb_ReconnectServer = new System.Windows.Forms.CheckBox();
            this.cb_SendEmail = new System.Windows.Forms.CheckBox();
            this.cb_PlaySound = new System.Windows.Forms.CheckBox();
            this.cb_ExecuteFile = new System.Windows.Forms.CheckBox();
            this.btn_Browse = new System.Windows.Forms.Button();
            this.tb_File = new System.Windows.Forms.TextBox();
            this.btn_ConfigureEmail = new System.Windows.Forms.Button();
            this.cb_RedundantSwitchover = new System.Windows.Forms.CheckBox();
            this.cb_CSVSnapShot = new System.Windows.Forms.CheckBox();
            this.btn_Ok = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.cb_WaitTime = new System.Windows.Forms.CheckBox();
            this.nud_WaitTime = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.gb_Option = new System.Windows.Forms.GroupBox();
            this.tt_Watchdog = new System.Windows.Forms.ToolTip(this.components);
            this.label6 = new System.Windows.Forms.Label();
            this.cb_FlipConnection = new System.Windows.Forms.CheckBox();
            this.cmb_AlternateServer = new System.Windows.Forms.ComboBox();
            this.p_Regular = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cb_CheckForGoodStatus = new System.Windows.Forms.CheckBox();
            this.Triggers = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.cb_OutputItem = new System.Windows.Forms.CheckBox();
            this.tb_WriteValue = new System.Windows.Forms.TextBox();
            this.tb_OutputItem = new System.Windows.Forms.TextBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.cb_DontFireWhenNull = new System.Windows.Forms.CheckBox();
            this.Triggerstabpage = new System.Windows.Forms.TabPage();
            this.flowLayoutPaneltriggers = new System.Windows.Forms.FlowLayoutPanel();
            this.actionstabpage = new System.Windows.Forms.TabPage();
            this.flowLayoutPanelactions = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ChangeTime1)).BeginInit();
            this.gb_ValueSpecific.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_CSVWaitTimeAfterTrigger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_WaitTime)).BeginInit();
            this.gb_Option.SuspendLayout();
            this.p_Regular.SuspendLayout();
            this.Triggers.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.Triggerstabpage.SuspendLayout();
            this.actionstabpage.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb_Trigger
            // 
            this.gb_Trigger.Location = new System.Drawing.Point(14, 3);
            this.gb_Trigger.Name = "gb_Trigger";
            this.gb_Trigger.Size = new System.Drawing.Size(345, 254);
            this.gb_Trigger.TabIndex = 0;
            this.gb_Trigger.TabStop = false;
            this.gb_Trigger.Text = "Trigger (start) event";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rb_ValueSpecific);
            this.groupBox2.Controls.Add(this.rb_NoChange);
            this.groupBox2.Controls.Add(this.nud_ChangeTime1);
            this.groupBox2.Controls.Add(this.lbl_Seconds);
            this.groupBox2.Controls.Add(this.gb_ValueSpecific);
            this.groupBox2.Controls.Add(this.cb_ValueTrigger);
            this.groupBox2.Controls.Add(this.rb_valuechanges1);
            this.groupBox2.Location = new System.Drawing.Point(2, 78);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(341, 164);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            // 
            // rb_ValueSpecific
            // 
            this.rb_ValueSpecific.AutoSize = true;
            this.rb_ValueSpecific.Location = new System.Drawing.Point(29, 57);
            this.rb_ValueSpecific.Name = "rb_ValueSpecific";
            this.rb_ValueSpecific.Size = new System.Drawing.Size(91, 17);
            this.rb_ValueSpecific.TabIndex = 3;
            this.rb_ValueSpecific.Text = "Value specific";
            this.tt_Watchdog.SetToolTip(this.rb_ValueSpecific, "Trigger briefly activates when the value changes and deactivates immediately ther" +
        "eafter.  \r\nOPC Expert will only take an associated action once.  This occurs ev" +
        "ery time the value changes.");
            this.rb_ValueSpecific.UseVisualStyleBackColor = true;
            this.rb_ValueSpecific.CheckedChanged += new System.EventHandler(this.rb_ValueSpecific_CheckedChanged);
            // 
            // rb_NoChange
            // 
            this.rb_NoChange.AutoSize = true;
            this.rb_NoChange.Location = new System.Drawing.Point(29, 36);
            this.rb_NoChange.Name = "rb_NoChange";
            this.rb_NoChange.Size = new System.Drawing.Size(146, 17);
            this.rb_NoChange.TabIndex = 17;
            this.rb_NoChange.Text = "Value does not change in";
            this.tt_Watchdog.SetToolTip(this.rb_NoChange, "Trigger briefly activates when the value changes and deactivates immediately ther" +
        "eafter.  \r\nOPC Expert will only take an associated action once.  This occurs ev" +
        "ery time the value changes.");
            this.rb_NoChange.UseVisualStyleBackColor = true;
            this.rb_NoChange.CheckedChanged += new System.EventHandler(this.rb_NoChange_CheckedChanged);
            // 
            // nud_ChangeTime1
            // 
            this.nud_ChangeTime1.Enabled = false;
            this.nud_ChangeTime1.Location = new System.Drawing.Point(175, 33);
            this.nud_ChangeTime1.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.nud_ChangeTime1.Name = "nud_ChangeTime1";
            this.nud_ChangeTime1.Size = new System.Drawing.Size(79, 20);
            this.nud_ChangeTime1.TabIndex = 15;
            this.nud_ChangeTime1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_ChangeTime1.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // lbl_Seconds
            // 
            this.lbl_Seconds.AutoSize = true;
            this.lbl_Seconds.Enabled = false;
            this.lbl_Seconds.Location = new System.Drawing.Point(260, 38);
            this.lbl_Seconds.Name = "lbl_Seconds";
            this.lbl_Seconds.Size = new System.Drawing.Size(47, 13);
            this.lbl_Seconds.TabIndex = 16;
            this.lbl_Seconds.Text = "seconds";
            // 
            // gb_ValueSpecific
            // 
            this.gb_ValueSpecific.Controls.Add(this.cmb_OperandsRelationship);
            this.gb_ValueSpecific.Controls.Add(this.cb_SecondOperand);
            this.gb_ValueSpecific.Controls.Add(this.tb_EqualToOperandTwo);
            this.gb_ValueSpecific.Controls.Add(this.cmb_OperandsTwo);
            this.gb_ValueSpecific.Controls.Add(this.cmb_OperandsOne);
            this.gb_ValueSpecific.Controls.Add(this.label5);
            this.gb_ValueSpecific.Controls.Add(this.tb_EqualToOperandOne);
            this.gb_ValueSpecific.Location = new System.Drawing.Point(18, 57);
            this.gb_ValueSpecific.Name = "gb_ValueSpecific";
            this.gb_ValueSpecific.Size = new System.Drawing.Size(317, 103);
            this.gb_ValueSpecific.TabIndex = 13;
            this.gb_ValueSpecific.TabStop = false;
            // 
            // cmb_OperandsRelationship
            // 
            this.cmb_OperandsRelationship.Enabled = false;
            this.cmb_OperandsRelationship.FormattingEnabled = true;
            this.cmb_OperandsRelationship.Items.AddRange(new object[] {
            "AND",
            "OR"});
            this.cmb_OperandsRelationship.Location = new System.Drawing.Point(183, 49);
            this.cmb_OperandsRelationship.Name = "cmb_OperandsRelationship";
            this.cmb_OperandsRelationship.Size = new System.Drawing.Size(67, 21);
            this.cmb_OperandsRelationship.TabIndex = 6;
            this.cmb_OperandsRelationship.SelectedIndexChanged += new System.EventHandler(this.cmb_OperandsRelationship_SelectedIndexChanged);
            // 
            // cb_SecondOperand
            // 
            this.cb_SecondOperand.AutoSize = true;
            this.cb_SecondOperand.Enabled = false;
            this.cb_SecondOperand.Location = new System.Drawing.Point(89, 51);
            this.cb_SecondOperand.Name = "cb_SecondOperand";
            this.cb_SecondOperand.Size = new System.Drawing.Size(88, 17);
            this.cb_SecondOperand.TabIndex = 5;
            this.cb_SecondOperand.Text = "2nd Operand";
            this.cb_SecondOperand.UseVisualStyleBackColor = true;
            this.cb_SecondOperand.CheckedChanged += new System.EventHandler(this.cb_SecondOperand_CheckedChanged);
            // 
            // tb_EqualToOperandTwo
            // 
            this.tb_EqualToOperandTwo.Enabled = false;
            this.tb_EqualToOperandTwo.Location = new System.Drawing.Point(183, 74);
            this.tb_EqualToOperandTwo.Name = "tb_EqualToOperandTwo";
            this.tb_EqualToOperandTwo.Size = new System.Drawing.Size(67, 20);
            this.tb_EqualToOperandTwo.TabIndex = 8;
            this.tb_EqualToOperandTwo.TextChanged += new System.EventHandler(this.tb_EqualToOperandTwo_TextChanged);
            // 
            // cmb_OperandsTwo
            // 
            this.cmb_OperandsTwo.Enabled = false;
            this.cmb_OperandsTwo.FormattingEnabled = true;
            this.cmb_OperandsTwo.Items.AddRange(new object[] {
            "==",
            "!=",
            "<",
            ">",
            "<=",
            ">="});
            this.cmb_OperandsTwo.Location = new System.Drawing.Point(89, 74);
            this.cmb_OperandsTwo.Name = "cmb_OperandsTwo";
            this.cmb_OperandsTwo.Size = new System.Drawing.Size(36, 21);
            this.cmb_OperandsTwo.TabIndex = 7;
            this.cmb_OperandsTwo.SelectedIndexChanged += new System.EventHandler(this.cmb_OperandsTwo_SelectedIndexChanged);
            // 
            // cmb_OperandsOne
            // 
            this.cmb_OperandsOne.Enabled = false;
            this.cmb_OperandsOne.FormattingEnabled = true;
            this.cmb_OperandsOne.Items.AddRange(new object[] {
            "==",
            "!=",
            "<",
            ">",
            "<=",
            ">="});
            this.cmb_OperandsOne.Location = new System.Drawing.Point(89, 24);
            this.cmb_OperandsOne.Name = "cmb_OperandsOne";
            this.cmb_OperandsOne.Size = new System.Drawing.Size(36, 21);
            this.cmb_OperandsOne.TabIndex = 3;
            this.cmb_OperandsOne.SelectedIndexChanged += new System.EventHandler(this.cmb_OperandsOne_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Enabled = false;
            this.label5.Location = new System.Drawing.Point(33, 27);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(44, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Value is";
            // 
            // tb_EqualToOperandOne
            // 
            this.tb_EqualToOperandOne.Enabled = false;
            this.tb_EqualToOperandOne.Location = new System.Drawing.Point(183, 24);
            this.tb_EqualToOperandOne.Name = "tb_EqualToOperandOne";
            this.tb_EqualToOperandOne.Size = new System.Drawing.Size(67, 20);
            this.tb_EqualToOperandOne.TabIndex = 4;
            this.tb_EqualToOperandOne.TextChanged += new System.EventHandler(this.tb_EqualTo_TextChanged);
            // 
            // cb_ValueTrigger
            // 
            this.cb_ValueTrigger.AutoSize = true;
            this.cb_ValueTrigger.Checked = true;
            this.cb_ValueTrigger.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_ValueTrigger.Location = new System.Drawing.Point(7, -1);
            this.cb_ValueTrigger.Name = "cb_ValueTrigger";
            this.cb_ValueTrigger.Size = new System.Drawing.Size(53, 17);
            this.cb_ValueTrigger.TabIndex = 0;
            this.cb_ValueTrigger.Text = "Value";
            this.cb_ValueTrigger.UseVisualStyleBackColor = true;
            this.cb_ValueTrigger.CheckedChanged += new System.EventHandler(this.cb_ValueTrigger_CheckedChanged);
            // 
            // rb_valuechanges1
            // 
            this.rb_valuechanges1.AutoSize = true;
            this.rb_valuechanges1.Checked = true;
            this.rb_valuechanges1.Location = new System.Drawing.Point(29, 17);
            this.rb_valuechanges1.Name = "rb_valuechanges1";
            this.rb_valuechanges1.Size = new System.Drawing.Size(96, 17);
            this.rb_valuechanges1.TabIndex = 1;
            this.rb_valuechanges1.TabStop = true;
            this.rb_valuechanges1.Text = "Value changes";
            this.tt_Watchdog.SetToolTip(this.rb_valuechanges1, "Trigger briefly activates when the value changes and deactivates immediately ther" +
        "eafter.  \r\nOPC Expert will only take an associated action once.  This occurs ev" +
        "ery time the value changes.");
            this.rb_valuechanges1.UseVisualStyleBackColor = true;
            this.rb_valuechanges1.CheckedChanged += new System.EventHandler(this.rb_valuechanges1_CheckedChanged);
            // 
            // cb_Disconnected
            // 
            this.cb_Disconnected.AutoSize = true;
            this.cb_Disconnected.Location = new System.Drawing.Point(9, 55);
            this.cb_Disconnected.Name = "cb_Disconnected";
            this.cb_Disconnected.Size = new System.Drawing.Size(172, 17);
            this.cb_Disconnected.TabIndex = 2;
            this.cb_Disconnected.Text = "Disconnected from OPC server";
            this.cb_Disconnected.UseVisualStyleBackColor = true;
            this.cb_Disconnected.Visible = false;
            this.cb_Disconnected.CheckedChanged += new System.EventHandler(this.cb_Disconnected_CheckedChanged);
            // 
            // cb_Uncertainquality
            // 
            this.cb_Uncertainquality.AutoSize = true;
            this.cb_Uncertainquality.Location = new System.Drawing.Point(9, 33);
            this.cb_Uncertainquality.Name = "cb_Uncertainquality";
            this.cb_Uncertainquality.Size = new System.Drawing.Size(117, 17);
            this.cb_Uncertainquality.TabIndex = 1;
            this.cb_Uncertainquality.Text = "Quality is Uncertain";
            this.cb_Uncertainquality.UseVisualStyleBackColor = true;
            this.cb_Uncertainquality.CheckedChanged += new System.EventHandler(this.cb_Uncertainquality_CheckedChanged);
            // 
            // cb_Badquality
            // 
            this.cb_Badquality.AutoSize = true;
            this.cb_Badquality.Location = new System.Drawing.Point(9, 11);
            this.cb_Badquality.Name = "cb_Badquality";
            this.cb_Badquality.Size = new System.Drawing.Size(90, 17);
            this.cb_Badquality.TabIndex = 0;
            this.cb_Badquality.Text = "Quality is Bad";
            this.cb_Badquality.UseVisualStyleBackColor = true;
            this.cb_Badquality.CheckedChanged += new System.EventHandler(this.cb_Badquality_CheckedChanged);
            // 
            // gb_Action
            // 
            this.gb_Action.Location = new System.Drawing.Point(14, 261);
            this.gb_Action.Name = "gb_Action";
            this.gb_Action.Size = new System.Drawing.Size(345, 209);
            this.gb_Action.TabIndex = 0;
            this.gb_Action.TabStop = false;
            this.gb_Action.Text = "Trigger Action";
            // 
            // cmb_CSVArchives
            // 
            this.cmb_CSVArchives.FormattingEnabled = true;
            this.cmb_CSVArchives.Location = new System.Drawing.Point(211, 193);
            this.cmb_CSVArchives.Name = "cmb_CSVArchives";
            this.cmb_CSVArchives.Size = new System.Drawing.Size(125, 21);
            this.cmb_CSVArchives.TabIndex = 13;
            this.tt_Watchdog.SetToolTip(this.cmb_CSVArchives, "This feature enables users to define custom (bespoke) events to capture data inst" +
        "ead of time-based event (i.e. normal OPC subscriptions).");
            this.cmb_CSVArchives.TextChanged += new System.EventHandler(this.cmb_CSVArchives_TextChanged);
            // 
            // cb_SyncCSV
            // 
            this.cb_SyncCSV.AutoSize = true;
            this.cb_SyncCSV.Location = new System.Drawing.Point(20, 195);
            this.cb_SyncCSV.Name = "cb_SyncCSV";
            this.cb_SyncCSV.Size = new System.Drawing.Size(189, 17);
            this.cb_SyncCSV.TabIndex = 12;
            this.cb_SyncCSV.Text = "Poll OPC servers and capture data";
            this.tt_Watchdog.SetToolTip(this.cb_SyncCSV, "This feature enables users to define custom (bespoke) events to capture data inst" +
        "ead of time-based event (i.e. normal OPC subscriptions).");
            this.cb_SyncCSV.UseVisualStyleBackColor = true;
            this.cb_SyncCSV.CheckedChanged += new System.EventHandler(this.cb_SyncCSV_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(52, 147);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(102, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Once triggered wait ";
            this.tt_Watchdog.SetToolTip(this.label4, "Option enables OPC Expert to capture abnormal events with high fidelity without " +
        "using unnecessary drive space. Consider using for high-speed events for rotating" +
        " epuipment or reactors.");
            // 
            // nud_CSVWaitTimeAfterTrigger
            // 
            this.nud_CSVWaitTimeAfterTrigger.Enabled = false;
            this.nud_CSVWaitTimeAfterTrigger.Location = new System.Drawing.Point(155, 145);
            this.nud_CSVWaitTimeAfterTrigger.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.nud_CSVWaitTimeAfterTrigger.Name = "nud_CSVWaitTimeAfterTrigger";
            this.nud_CSVWaitTimeAfterTrigger.Size = new System.Drawing.Size(51, 20);
            this.nud_CSVWaitTimeAfterTrigger.TabIndex = 10;
            this.tt_Watchdog.SetToolTip(this.nud_CSVWaitTimeAfterTrigger, "Option enables OPC Expert to capture abnormal events with high fidelity without " +
        "using unnecessary drive space. Consider using for high-speed events for rotating" +
        " epuipment or reactors.");
            this.nud_CSVWaitTimeAfterTrigger.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(208, 147);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(128, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "minutes to finish snapshot";
            this.tt_Watchdog.SetToolTip(this.label3, "Option enables OPC Expert to capture abnormal events with high fidelity without " +
        "using unnecessary drive space. Consider using for high-speed events for rotating" +
        " epuipment or reactors.");
            // 
            // cb_ReconnectServer
            // 
            this.cb_ReconnectServer.AutoSize = true;
            this.cb_ReconnectServer.Location = new System.Drawing.Point(20, 85);
            this.cb_ReconnectServer.Name = "cb_ReconnectServer";
            this.cb_ReconnectServer.Size = new System.Drawing.Size(166, 17);
            this.cb_ReconnectServer.TabIndex = 6;
            this.cb_ReconnectServer.Text = "Reconnect to the OPC server";
            this.tt_Watchdog.SetToolTip(this.cb_ReconnectServer, "When a trigger occurs, initiate reconnect to the server");
            this.cb_ReconnectServer.UseVisualStyleBackColor = true;
            this.cb_ReconnectServer.CheckedChanged += new System.EventHandler(this.cb_ReconnectServer_CheckedChanged);
            // 
            // cb_SendEmail
            // 
            this.cb_SendEmail.AutoSize = true;
            this.cb_SendEmail.Location = new System.Drawing.Point(20, 64);
            this.cb_SendEmail.Name = "cb_SendEmail";
            this.cb_SendEmail.Size = new System.Drawing.Size(132, 17);
            this.cb_SendEmail.TabIndex = 4;
            this.cb_SendEmail.Text = "Send email notification";
            this.cb_SendEmail.UseVisualStyleBackColor = true;
            this.cb_SendEmail.CheckedChanged += new System.EventHandler(this.cb_SendEmail_CheckedChanged);
            // 
            // cb_PlaySound
            // 
            this.cb_PlaySound.AutoSize = true;
            this.cb_PlaySound.Checked = true;
            this.cb_PlaySound.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_PlaySound.Location = new System.Drawing.Point(20, 43);
            this.cb_PlaySound.Name = "cb_PlaySound";
            this.cb_PlaySound.Size = new System.Drawing.Size(164, 17);
            this.cb_PlaySound.TabIndex = 3;
            this.cb_PlaySound.Text = "Provide feedback with sound";
            this.cb_PlaySound.UseVisualStyleBackColor = true;
            this.cb_PlaySound.CheckedChanged += new System.EventHandler(this.cb_PlaySound_CheckedChanged);
            // 
            // cb_ExecuteFile
            // 
            this.cb_ExecuteFile.AutoSize = true;
            this.cb_ExecuteFile.Location = new System.Drawing.Point(20, 22);
            this.cb_ExecuteFile.Name = "cb_ExecuteFile";
            this.cb_ExecuteFile.Size = new System.Drawing.Size(118, 17);
            this.cb_ExecuteFile.TabIndex = 0;
            this.cb_ExecuteFile.Text = "Execute File called:";
            this.cb_ExecuteFile.UseVisualStyleBackColor = true;
            this.cb_ExecuteFile.CheckedChanged += new System.EventHandler(this.cb_ExecuteFile_CheckedChanged);
            // 
            // btn_Browse
            // 
            this.btn_Browse.Enabled = false;
            this.btn_Browse.Location = new System.Drawing.Point(248, 18);
            this.btn_Browse.Name = "btn_Browse";
            this.btn_Browse.Size = new System.Drawing.Size(57, 23);
            this.btn_Browse.TabIndex = 2;
            this.btn_Browse.Text = "Browse...";
            this.btn_Browse.UseVisualStyleBackColor = true;
            this.btn_Browse.Click += new System.EventHandler(this.btn_Browse_Click);
            // 
            // tb_File
            // 
            this.tb_File.Enabled = false;
            this.tb_File.Location = new System.Drawing.Point(143, 20);
            this.tb_File.Name = "tb_File";
            this.tb_File.Size = new System.Drawing.Size(100, 20);
            this.tb_File.TabIndex = 1;
            this.tb_File.Text = "<Browse for file>";
            this.tb_File.TextChanged += new System.EventHandler(this.tb_File_TextChanged);
            // 
            // btn_ConfigureEmail
            // 
            this.btn_ConfigureEmail.Enabled = false;
            this.btn_ConfigureEmail.Location = new System.Drawing.Point(155, 61);
            this.btn_ConfigureEmail.Name = "btn_ConfigureEmail";
            this.btn_ConfigureEmail.Size = new System.Drawing.Size(75, 22);
            this.btn_ConfigureEmail.TabIndex = 5;
            this.btn_ConfigureEmail.Text = "Configure...";
            this.btn_ConfigureEmail.UseVisualStyleBackColor = true;
            this.btn_ConfigureEmail.Click += new System.EventHandler(this.btn_ConfigureEmail_Click);
            // 
            // cb_RedundantSwitchover
            // 
            this.cb_RedundantSwitchover.AutoSize = true;
            this.cb_RedundantSwitchover.Enabled = false;
            this.cb_RedundantSwitchover.Location = new System.Drawing.Point(20, 106);
            this.cb_RedundantSwitchover.Name = "cb_RedundantSwitchover";
            this.cb_RedundantSwitchover.Size = new System.Drawing.Size(149, 17);
            this.cb_RedundantSwitchover.TabIndex = 7;
            this.cb_RedundantSwitchover.Text = "Fail over to backup server";
            this.tt_Watchdog.SetToolTip(this.cb_RedundantSwitchover, "When a trigger occurs, initiate the Redundant Server to fail over to the backup " +
        "server");
            this.cb_RedundantSwitchover.UseVisualStyleBackColor = true;
            this.cb_RedundantSwitchover.CheckedChanged += new System.EventHandler(this.cb_RedundantSwitchover_CheckedChanged);
            // 
            // cb_CSVSnapShot
            // 
            this.cb_CSVSnapShot.AutoSize = true;
            this.cb_CSVSnapShot.Enabled = false;
            this.cb_CSVSnapShot.Location = new System.Drawing.Point(20, 127);
            this.cb_CSVSnapShot.Name = "cb_CSVSnapShot";
            this.cb_CSVSnapShot.Size = new System.Drawing.Size(230, 17);
            this.cb_CSVSnapShot.TabIndex = 8;
            this.cb_CSVSnapShot.Text = "Move data within archive to separate folder";
            this.tt_Watchdog.SetToolTip(this.cb_CSVSnapShot, "Option enables OPC Expert to capture abnormal events with high fidelity without " +
        "using unnecessary drive space. Consider using for high-speed events for rotating" +
        " epuipment or reactors.");
            this.cb_CSVSnapShot.UseVisualStyleBackColor = true;
            this.cb_CSVSnapShot.CheckedChanged += new System.EventHandler(this.cb_CSVSnapShot_CheckedChanged);
            // 
            // btn_Ok
            // 
            this.btn_Ok.Location = new System.Drawing.Point(278, 286);
            this.btn_Ok.Name = "btn_Ok";
            this.btn_Ok.Size = new System.Drawing.Size(75, 23);
            this.btn_Ok.TabIndex = 2;
            this.btn_Ok.Text = "&OK";
            this.btn_Ok.UseVisualStyleBackColor = true;
            this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(197, 286);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 1;
            this.btn_Cancel.Text = "&Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // cb_WaitTime
            // 
            this.cb_WaitTime.AutoSize = true;
            this.cb_WaitTime.Location = new System.Drawing.Point(13, 15);
            this.cb_WaitTime.Name = "cb_WaitTime";
            this.cb_WaitTime.Size = new System.Drawing.Size(101, 17);
            this.cb_WaitTime.TabIndex = 0;
            this.cb_WaitTime.Text = "Wait to respond";
            this.cb_WaitTime.UseVisualStyleBackColor = true;
            this.cb_WaitTime.CheckedChanged += new System.EventHandler(this.cb_WaitTime_CheckedChanged);
            // 
            // nud_WaitTime
            // 
            this.nud_WaitTime.Enabled = false;
            this.nud_WaitTime.Location = new System.Drawing.Point(13, 33);
            this.nud_WaitTime.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nud_WaitTime.Name = "nud_WaitTime";
            this.nud_WaitTime.Size = new System.Drawing.Size(45, 20);
            this.nud_WaitTime.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(64, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "seconds";
            // 
            // gb_Option
            // 
            this.gb_Option.Controls.Add(this.cb_WaitTime);
            this.gb_Option.Controls.Add(this.label2);
            this.gb_Option.Controls.Add(this.nud_WaitTime);
            this.gb_Option.Enabled = false;
            this.gb_Option.Location = new System.Drawing.Point(678, 436);
            this.gb_Option.Name = "gb_Option";
            this.gb_Option.Size = new System.Drawing.Size(140, 57);
            this.gb_Option.TabIndex = 1;
            this.gb_Option.TabStop = false;
            this.gb_Option.Text = "Option";
            this.gb_Option.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(189, 221);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(16, 13);
            this.label6.TabIndex = 19;
            this.label6.Text = "to";
            this.tt_Watchdog.SetToolTip(this.label6, "Option enables OPC Expert to capture abnormal events with high fidelity without " +
        "using unnecessary drive space. Consider using for high-speed events for rotating" +
        " epuipment or reactors.");
            // 
            // cb_FlipConnection
            // 
            this.cb_FlipConnection.AutoSize = true;
            this.cb_FlipConnection.Location = new System.Drawing.Point(20, 170);
            this.cb_FlipConnection.Name = "cb_FlipConnection";
            this.cb_FlipConnection.Size = new System.Drawing.Size(183, 17);
            this.cb_FlipConnection.TabIndex = 20;
            this.cb_FlipConnection.Text = "Alternate OPC Server connection";
            this.tt_Watchdog.SetToolTip(this.cb_FlipConnection, "When a trigger occurs, initiate reconnect to the server");
            this.cb_FlipConnection.UseVisualStyleBackColor = true;
            this.cb_FlipConnection.CheckedChanged += new System.EventHandler(this.cb_FlipConnection_CheckedChanged);
            // 
            // cmb_AlternateServer
            // 
            this.cmb_AlternateServer.FormattingEnabled = true;
            this.cmb_AlternateServer.Location = new System.Drawing.Point(211, 168);
            this.cmb_AlternateServer.Name = "cmb_AlternateServer";
            this.cmb_AlternateServer.Size = new System.Drawing.Size(125, 21);
            this.cmb_AlternateServer.TabIndex = 21;
            this.tt_Watchdog.SetToolTip(this.cmb_AlternateServer, "This feature enables users to define custom (bespoke) events to capture data inst" +
        "ead of time-based event (i.e. normal OPC subscriptions).");
            // 
            // p_Regular
            // 
            this.p_Regular.Controls.Add(this.groupBox1);
            this.p_Regular.Controls.Add(this.gb_Trigger);
            this.p_Regular.Controls.Add(this.gb_Action);
            this.p_Regular.Location = new System.Drawing.Point(841, 23);
            this.p_Regular.Name = "p_Regular";
            this.p_Regular.Size = new System.Drawing.Size(372, 521);
            this.p_Regular.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(13, 476);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(346, 41);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "After first trigger";
            // 
            // cb_CheckForGoodStatus
            // 
            this.cb_CheckForGoodStatus.AutoSize = true;
            this.cb_CheckForGoodStatus.Checked = true;
            this.cb_CheckForGoodStatus.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_CheckForGoodStatus.Location = new System.Drawing.Point(42, 24);
            this.cb_CheckForGoodStatus.Name = "cb_CheckForGoodStatus";
            this.cb_CheckForGoodStatus.Size = new System.Drawing.Size(259, 17);
            this.cb_CheckForGoodStatus.TabIndex = 0;
            this.cb_CheckForGoodStatus.Text = "Wait until trigger event is good before firing again ";
            this.cb_CheckForGoodStatus.UseVisualStyleBackColor = true;
            this.cb_CheckForGoodStatus.CheckedChanged += new System.EventHandler(this.cb_CheckForGoodStatus_CheckedChanged);
            // 
            // Triggers
            // 
            this.Triggers.Controls.Add(this.tabPage1);
            this.Triggers.Controls.Add(this.tabPage2);
            this.Triggers.Controls.Add(this.tabPage3);
            this.Triggers.Controls.Add(this.Triggerstabpage);
            this.Triggers.Controls.Add(this.actionstabpage);
            this.Triggers.Location = new System.Drawing.Point(12, 12);
            this.Triggers.Name = "Triggers";
            this.Triggers.SelectedIndex = 0;
            this.Triggers.Size = new System.Drawing.Size(354, 272);
            this.Triggers.TabIndex = 3;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.cb_Badquality);
            this.tabPage1.Controls.Add(this.cb_Disconnected);
            this.tabPage1.Controls.Add(this.cb_Uncertainquality);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(346, 246);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Trigger Event";
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage2.Controls.Add(this.cmb_AlternateServer);
            this.tabPage2.Controls.Add(this.cb_FlipConnection);
            this.tabPage2.Controls.Add(this.label6);
            this.tabPage2.Controls.Add(this.cb_OutputItem);
            this.tabPage2.Controls.Add(this.cmb_CSVArchives);
            this.tabPage2.Controls.Add(this.cb_ExecuteFile);
            this.tabPage2.Controls.Add(this.tb_WriteValue);
            this.tabPage2.Controls.Add(this.cb_SyncCSV);
            this.tabPage2.Controls.Add(this.tb_OutputItem);
            this.tabPage2.Controls.Add(this.cb_CSVSnapShot);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.cb_RedundantSwitchover);
            this.tabPage2.Controls.Add(this.nud_CSVWaitTimeAfterTrigger);
            this.tabPage2.Controls.Add(this.btn_ConfigureEmail);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.tb_File);
            this.tabPage2.Controls.Add(this.cb_ReconnectServer);
            this.tabPage2.Controls.Add(this.btn_Browse);
            this.tabPage2.Controls.Add(this.cb_SendEmail);
            this.tabPage2.Controls.Add(this.cb_PlaySound);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(346, 246);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Action";
            // 
            // cb_OutputItem
            // 
            this.cb_OutputItem.AllowDrop = true;
            this.cb_OutputItem.AutoSize = true;
            this.cb_OutputItem.Location = new System.Drawing.Point(20, 220);
            this.cb_OutputItem.Name = "cb_OutputItem";
            this.cb_OutputItem.Size = new System.Drawing.Size(51, 17);
            this.cb_OutputItem.TabIndex = 15;
            this.cb_OutputItem.Text = "&Write";
            this.cb_OutputItem.UseVisualStyleBackColor = true;
            this.cb_OutputItem.CheckedChanged += new System.EventHandler(this.cb_OutputItem_CheckedChanged);
            // 
            // tb_WriteValue
            // 
            this.tb_WriteValue.Enabled = false;
            this.tb_WriteValue.Location = new System.Drawing.Point(77, 218);
            this.tb_WriteValue.Name = "tb_WriteValue";
            this.tb_WriteValue.Size = new System.Drawing.Size(106, 20);
            this.tb_WriteValue.TabIndex = 18;
            this.tb_WriteValue.TextChanged += new System.EventHandler(this.tb_WriteValue_TextChanged);
            // 
            // tb_OutputItem
            // 
            this.tb_OutputItem.AllowDrop = true;
            this.tb_OutputItem.Location = new System.Drawing.Point(211, 218);
            this.tb_OutputItem.Name = "tb_OutputItem";
            this.tb_OutputItem.ReadOnly = true;
            this.tb_OutputItem.Size = new System.Drawing.Size(125, 20);
            this.tb_OutputItem.TabIndex = 16;
            this.tb_OutputItem.Text = "<Drag output item here>";
            this.tb_OutputItem.DragDrop += new System.Windows.Forms.DragEventHandler(this.tb_OutputItem_DragDrop);
            this.tb_OutputItem.DragOver += new System.Windows.Forms.DragEventHandler(this.tb_OutputItem_DragOver);
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage3.Controls.Add(this.cb_DontFireWhenNull);
            this.tabPage3.Controls.Add(this.cb_CheckForGoodStatus);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(346, 246);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Options";
            // 
            // cb_DontFireWhenNull
            // 
            this.cb_DontFireWhenNull.AutoSize = true;
            this.cb_DontFireWhenNull.Checked = true;
            this.cb_DontFireWhenNull.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_DontFireWhenNull.Location = new System.Drawing.Point(42, 47);
            this.cb_DontFireWhenNull.Name = "cb_DontFireWhenNull";
            this.cb_DontFireWhenNull.Size = new System.Drawing.Size(189, 17);
            this.cb_DontFireWhenNull.TabIndex = 1;
            this.cb_DontFireWhenNull.Text = "Do not trigger when value is NULL";
            this.cb_DontFireWhenNull.UseVisualStyleBackColor = true;
            // 
            // Triggerstabpage
            // 
            this.Triggerstabpage.Controls.Add(this.flowLayoutPaneltriggers);
            this.Triggerstabpage.Location = new System.Drawing.Point(4, 22);
            this.Triggerstabpage.Name = "Triggerstabpage";
            this.Triggerstabpage.Padding = new System.Windows.Forms.Padding(3);
            this.Triggerstabpage.Size = new System.Drawing.Size(346, 246);
            this.Triggerstabpage.TabIndex = 4;
            this.Triggerstabpage.Text = "Triggers";
            this.Triggerstabpage.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPaneltriggers
            // 
            this.flowLayoutPaneltriggers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPaneltriggers.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPaneltriggers.Name = "flowLayoutPaneltriggers";
            this.flowLayoutPaneltriggers.Size = new System.Drawing.Size(340, 240);
            this.flowLayoutPaneltriggers.TabIndex = 0;
            // 
            // actionstabpage
            // 
            this.actionstabpage.Controls.Add(this.flowLayoutPanelactions);
            this.actionstabpage.Location = new System.Drawing.Point(4, 22);
            this.actionstabpage.Name = "actionstabpage";
            this.actionstabpage.Size = new System.Drawing.Size(346, 246);
            this.actionstabpage.TabIndex = 3;
            this.actionstabpage.Text = "Actions";
            this.actionstabpage.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanelactions
            // 
            this.flowLayoutPanelactions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelactions.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelactions.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanelactions.Name = "flowLayoutPanelactions";
            this.flowLayoutPanelactions.Size = new System.Drawing.Size(346, 246);
            this.flowLayoutPanelactions.TabIndex = 1;
            // 
            // TriggerForm
            // 
            this.AcceptButton = this.btn_Ok;
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(375, 314);
            this.Controls.Add(this.gb_Option);
            this.Controls.Add(this.Triggers);
            this.Controls.Add(this.p_Regular);
            this.Controls.Add(this.btn_Ok);
            this.Controls.Add(this.btn_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "TriggerForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Watchdog Trigger";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ItemWatchDogSetup_FormClosing);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ChangeTime1)).EndInit();
            this.gb_ValueSpecific.ResumeLayout(false);
            this.gb_ValueSpecific.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_CSVWaitTimeAfterTrigger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_WaitTime)).EndInit();
            this.gb_Option.ResumeLayout(false);
            this.gb_Option.PerformLayout();
            this.p_Regular.ResumeLayout(false);
            this.Triggers.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.Triggerstabpage.ResumeLayout(false);
            this.actionstabpage.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        private GroupBox gb_Trigger;
        private GroupBox gb_Action;
        private Button btn_ConfigureEmail;
        private Button btn_Browse;
        private TextBox tb_File;
        private Button btn_Ok;
        private Button btn_Cancel;
        private CheckBox cb_WaitTime;
        private NumericUpDown nud_WaitTime;
        private Label label2;
        private GroupBox gb_Option;
        private CheckBox cb_Badquality;
        private CheckBox cb_Uncertainquality;
        private CheckBox cb_Disconnected;
        private CheckBox cb_ExecuteFile;
        private CheckBox cb_SendEmail;
        private CheckBox cb_PlaySound;
        private ToolTip tt_Watchdog;
        private Panel p_Regular;

        public event EmailEventHandler DefaultEmailClick;
        public event EmailEventHandler OKClick;
        public event EmailEventHandler CancelClick;

        public delegate void EmailEventHandler(object sender, System.EventArgs e);
        private CheckBox cb_ValueTrigger;
        private RadioButton rb_valuechanges1;
        private TextBox tb_EqualToOperandOne;
        private CheckBox cb_RedundantSwitchover;
        private CheckBox cb_ReconnectServer;
        private GroupBox groupBox1;
        private CheckBox cb_CheckForGoodStatus;
        private GroupBox groupBox2;
        private GroupBox gb_ValueSpecific;
        private RadioButton rb_ValueSpecific;
        private CheckBox cb_CSVSnapShot;
        private Label label4;
        private NumericUpDown nud_CSVWaitTimeAfterTrigger;
        private Label label3;
        private CheckBox cb_SyncCSV;
        private ComboBox cmb_CSVArchives;
        private Label label5;
        private ComboBox cmb_OperandsRelationship;
        private CheckBox cb_SecondOperand;
        private TextBox tb_EqualToOperandTwo;
        private ComboBox cmb_OperandsTwo;
        private ComboBox cmb_OperandsOne;
        private TabControl Triggers;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private Label label6;
        private CheckBox cb_OutputItem;
        private TextBox tb_WriteValue;
        private TextBox tb_OutputItem;
        private CheckBox cb_DontFireWhenNull;
        private CheckBox cb_FlipConnection;
        private ComboBox cmb_AlternateServer;
        private TabPage actionstabpage;
        private FlowLayoutPanel flowLayoutPanelactions;
        private TabPage Triggerstabpage;
        private FlowLayoutPanel flowLayoutPaneltriggers;
        private RadioButton rb_NoChange;
        private NumericUpDown nud_ChangeTime1;
        private Label lbl_Seconds;
    }
}
