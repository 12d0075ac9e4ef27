namespace OPCExpert.Modals
{
    partial class AddModbusMasterServer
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddModbusMasterServer));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbl_Length = new System.Windows.Forms.Label();
            this.nud_Length = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.cb_DataFormat = new System.Windows.Forms.ComboBox();
            this.nud_EndAddress = new System.Windows.Forms.NumericUpDown();
            this.nud_StartAddress = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.rbn_InputRegister = new System.Windows.Forms.RadioButton();
            this.rbn_HoldingRegister = new System.Windows.Forms.RadioButton();
            this.rbn_DiscreteInput = new System.Windows.Forms.RadioButton();
            this.rbn_Coils = new System.Windows.Forms.RadioButton();
            this.btn_OK = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tbx_IPAddress = new System.Windows.Forms.TextBox();
            this.nud_Port = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tbx_BranchName = new System.Windows.Forms.TextBox();
            this.tbx_ServerName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btn_Add = new System.Windows.Forms.Button();
            this.btn_Remove = new System.Windows.Forms.Button();
            this.lv_ItemsOverview = new System.Windows.Forms.ListView();
            this.ch_IPPortKey = new System.Windows.Forms.ColumnHeader();
            this.ch_BranchGroup = new System.Windows.Forms.ColumnHeader();
            this.ch_AddressRange = new System.Windows.Forms.ColumnHeader();
            this.ch_BackendInterface = new System.Windows.Forms.ColumnHeader();
            this.ch_DataType = new System.Windows.Forms.ColumnHeader();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rbn_TCP = new System.Windows.Forms.RadioButton();
            this.gux_TCP = new System.Windows.Forms.GroupBox();
            this.rbn_RTU = new System.Windows.Forms.RadioButton();
            this.gux_RTU = new System.Windows.Forms.GroupBox();
            this.cbx_Stopbit = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.cbx_Parity = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.tbx_BaudRate = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.nud_SlaveID = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.cbx_ComPort = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.btn_Test = new System.Windows.Forms.Button();
            this.tt_Tips = new System.Windows.Forms.ToolTip(this.components);
            this.lbl_TestResult = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Length)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_EndAddress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_StartAddress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Port)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.gux_TCP.SuspendLayout();
            this.gux_RTU.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_SlaveID)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lbl_Length);
            this.groupBox1.Controls.Add(this.nud_Length);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.cb_DataFormat);
            this.groupBox1.Controls.Add(this.nud_EndAddress);
            this.groupBox1.Controls.Add(this.nud_StartAddress);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.rbn_InputRegister);
            this.groupBox1.Controls.Add(this.rbn_HoldingRegister);
            this.groupBox1.Controls.Add(this.rbn_DiscreteInput);
            this.groupBox1.Controls.Add(this.rbn_Coils);
            this.groupBox1.Location = new System.Drawing.Point(590, 9);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(189, 195);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Backend Interface";
            // 
            // lbl_Length
            // 
            this.lbl_Length.AutoSize = true;
            this.lbl_Length.Location = new System.Drawing.Point(9, 134);
            this.lbl_Length.Name = "lbl_Length";
            this.lbl_Length.Size = new System.Drawing.Size(43, 13);
            this.lbl_Length.TabIndex = 22;
            this.lbl_Length.Text = "Length:";
            // 
            // nud_Length
            // 
            this.nud_Length.Location = new System.Drawing.Point(92, 134);
            this.nud_Length.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nud_Length.Name = "nud_Length";
            this.nud_Length.Size = new System.Drawing.Size(57, 20);
            this.nud_Length.TabIndex = 23;
            this.nud_Length.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nud_Length.ValueChanged += new System.EventHandler(this.nud_Length_ValueChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(9, 114);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(68, 13);
            this.label7.TabIndex = 23;
            this.label7.Text = "Data Format:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(80, 170);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(10, 13);
            this.label6.TabIndex = 21;
            this.label6.Text = "-";
            // 
            // cb_DataFormat
            // 
            this.cb_DataFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_DataFormat.FormattingEnabled = true;
            this.cb_DataFormat.Location = new System.Drawing.Point(83, 109);
            this.cb_DataFormat.Name = "cb_DataFormat";
            this.cb_DataFormat.Size = new System.Drawing.Size(88, 21);
            this.cb_DataFormat.TabIndex = 9;
            this.tt_Tips.SetToolTip(this.cb_DataFormat, "The Data type that OPC Expert will try to display the given items with ");
            this.cb_DataFormat.SelectedIndexChanged += new System.EventHandler(this.cb_DataFormat_SelectedIndexChanged);
            // 
            // nud_EndAddress
            // 
            this.nud_EndAddress.Location = new System.Drawing.Point(92, 167);
            this.nud_EndAddress.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nud_EndAddress.Name = "nud_EndAddress";
            this.nud_EndAddress.Size = new System.Drawing.Size(57, 20);
            this.nud_EndAddress.TabIndex = 8;
            this.nud_EndAddress.ValueChanged += new System.EventHandler(this.nud_EndAddress_ValueChanged);
            // 
            // nud_StartAddress
            // 
            this.nud_StartAddress.Location = new System.Drawing.Point(16, 167);
            this.nud_StartAddress.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nud_StartAddress.Name = "nud_StartAddress";
            this.nud_StartAddress.Size = new System.Drawing.Size(60, 20);
            this.nud_StartAddress.TabIndex = 7;
            this.nud_StartAddress.ValueChanged += new System.EventHandler(this.nud_StartAddress_ValueChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(9, 152);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(83, 13);
            this.label5.TabIndex = 18;
            this.label5.Text = "Address Range:";
            // 
            // rbn_InputRegister
            // 
            this.rbn_InputRegister.AutoSize = true;
            this.rbn_InputRegister.Location = new System.Drawing.Point(12, 84);
            this.rbn_InputRegister.Name = "rbn_InputRegister";
            this.rbn_InputRegister.Size = new System.Drawing.Size(96, 17);
            this.rbn_InputRegister.TabIndex = 3;
            this.rbn_InputRegister.Text = "&Input Registers";
            this.tt_Tips.SetToolTip(this.rbn_InputRegister, "Input Register is a Read-Only 16-bit (2 byte) register for \r\nnon-Boolean data (int" +
        "eger, float, single, double, string, etc)");
            this.rbn_InputRegister.UseVisualStyleBackColor = true;
            this.rbn_InputRegister.CheckedChanged += new System.EventHandler(this.rbn_InputRegister_CheckedChanged);
            // 
            // rbn_HoldingRegister
            // 
            this.rbn_HoldingRegister.AutoSize = true;
            this.rbn_HoldingRegister.Location = new System.Drawing.Point(12, 62);
            this.rbn_HoldingRegister.Name = "rbn_HoldingRegister";
            this.rbn_HoldingRegister.Size = new System.Drawing.Size(108, 17);
            this.rbn_HoldingRegister.TabIndex = 2;
            this.rbn_HoldingRegister.Text = "&Holding Registers";
            this.tt_Tips.SetToolTip(this.rbn_HoldingRegister, "Holder Register is a Read/Write 16-bit (2 byte) register for \r\nnon-Boolean data (i" +
        "nteger, float, single, double, string, etc)");
            this.rbn_HoldingRegister.UseVisualStyleBackColor = true;
            this.rbn_HoldingRegister.CheckedChanged += new System.EventHandler(this.rbn_HoldingRegister_CheckedChanged);
            // 
            // rbn_DiscreteInput
            // 
            this.rbn_DiscreteInput.AutoSize = true;
            this.rbn_DiscreteInput.Location = new System.Drawing.Point(12, 39);
            this.rbn_DiscreteInput.Name = "rbn_DiscreteInput";
            this.rbn_DiscreteInput.Size = new System.Drawing.Size(90, 17);
            this.rbn_DiscreteInput.TabIndex = 1;
            this.rbn_DiscreteInput.Text = "&Discrete input";
            this.tt_Tips.SetToolTip(this.rbn_DiscreteInput, "Discrete Input is a Read-Only 1-bit register for Boolean (on/off) data");
            this.rbn_DiscreteInput.UseVisualStyleBackColor = true;
            this.rbn_DiscreteInput.CheckedChanged += new System.EventHandler(this.rbn_DescreteInput_CheckedChanged);
            // 
            // rbn_Coils
            // 
            this.rbn_Coils.AutoSize = true;
            this.rbn_Coils.Checked = true;
            this.rbn_Coils.Location = new System.Drawing.Point(12, 19);
            this.rbn_Coils.Name = "rbn_Coils";
            this.rbn_Coils.Size = new System.Drawing.Size(47, 17);
            this.rbn_Coils.TabIndex = 6;
            this.rbn_Coils.TabStop = true;
            this.rbn_Coils.Text = "&Coils";
            this.tt_Tips.SetToolTip(this.rbn_Coils, "Coil (also known as Discrete Output) is a Read/Write\r\n 1-bit register for Boolean" +
        " (on/off) data");
            this.rbn_Coils.UseVisualStyleBackColor = true;
            this.rbn_Coils.CheckedChanged += new System.EventHandler(this.rbn_Coils_CheckedChanged);
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(623, 384);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 14;
            this.btn_OK.Text = "&OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Location = new System.Drawing.Point(704, 384);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 15;
            this.btn_Cancel.Text = "Ca&ncel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(61, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "IP Address:";
            // 
            // tbx_IPAddress
            // 
            this.tbx_IPAddress.Location = new System.Drawing.Point(83, 19);
            this.tbx_IPAddress.Name = "tbx_IPAddress";
            this.tbx_IPAddress.Size = new System.Drawing.Size(111, 20);
            this.tbx_IPAddress.TabIndex = 6;
            this.tbx_IPAddress.Text = "127.0.0.1";
            // 
            // nud_Port
            // 
            this.nud_Port.Location = new System.Drawing.Point(83, 44);
            this.nud_Port.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.nud_Port.Name = "nud_Port";
            this.nud_Port.Size = new System.Drawing.Size(111, 20);
            this.nud_Port.TabIndex = 7;
            this.nud_Port.Value = new decimal(new int[] {
            502,
            0,
            0,
            0});
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(45, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Port:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 47);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(76, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Branch Group:";
            // 
            // tbx_BranchName
            // 
            this.tbx_BranchName.Location = new System.Drawing.Point(100, 47);
            this.tbx_BranchName.Name = "tbx_BranchName";
            this.tbx_BranchName.Size = new System.Drawing.Size(111, 20);
            this.tbx_BranchName.TabIndex = 2;
            this.tbx_BranchName.TextChanged += new System.EventHandler(this.tbx_BranchName_TextChanged);
            // 
            // tbx_ServerName
            // 
            this.tbx_ServerName.Location = new System.Drawing.Point(100, 21);
            this.tbx_ServerName.Name = "tbx_ServerName";
            this.tbx_ServerName.Size = new System.Drawing.Size(111, 20);
            this.tbx_ServerName.TabIndex = 1;
            this.tbx_ServerName.Text = "Modbus Master";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(19, 24);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(72, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "Server Name:";
            // 
            // btn_Add
            // 
            this.btn_Add.Location = new System.Drawing.Point(623, 223);
            this.btn_Add.Name = "btn_Add";
            this.btn_Add.Size = new System.Drawing.Size(75, 23);
            this.btn_Add.TabIndex = 11;
            this.btn_Add.Text = "&Add";
            this.btn_Add.UseVisualStyleBackColor = true;
            this.btn_Add.Click += new System.EventHandler(this.btn_add_Click);
            // 
            // btn_Remove
            // 
            this.btn_Remove.Location = new System.Drawing.Point(704, 223);
            this.btn_Remove.Name = "btn_Remove";
            this.btn_Remove.Size = new System.Drawing.Size(75, 23);
            this.btn_Remove.TabIndex = 13;
            this.btn_Remove.Text = "R&emove";
            this.btn_Remove.UseVisualStyleBackColor = true;
            this.btn_Remove.Click += new System.EventHandler(this.btn_Remove_Click);
            // 
            // lv_ItemsOverview
            // 
            this.lv_ItemsOverview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ch_IPPortKey,
            this.ch_BranchGroup,
            this.ch_AddressRange,
            this.ch_BackendInterface,
            this.ch_DataType});
            this.lv_ItemsOverview.FullRowSelect = true;
            this.lv_ItemsOverview.HideSelection = false;
            this.lv_ItemsOverview.Location = new System.Drawing.Point(12, 251);
            this.lv_ItemsOverview.Name = "lv_ItemsOverview";
            this.lv_ItemsOverview.Size = new System.Drawing.Size(767, 127);
            this.lv_ItemsOverview.TabIndex = 12;
            this.lv_ItemsOverview.UseCompatibleStateImageBehavior = false;
            this.lv_ItemsOverview.View = System.Windows.Forms.View.Details;
            this.lv_ItemsOverview.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lv_ItemsOverview_KeyDown);
            // 
            // ch_IPPortKey
            // 
            this.ch_IPPortKey.Text = "IP Address:Port";
            this.ch_IPPortKey.Width = 110;
            // 
            // ch_BranchGroup
            // 
            this.ch_BranchGroup.Text = "Group";
            this.ch_BranchGroup.Width = 83;
            // 
            // ch_AddressRange
            // 
            this.ch_AddressRange.DisplayIndex = 3;
            this.ch_AddressRange.Text = "Address Range";
            this.ch_AddressRange.Width = 100;
            // 
            // ch_BackendInterface
            // 
            this.ch_BackendInterface.DisplayIndex = 2;
            this.ch_BackendInterface.Text = "BackendInterface";
            this.ch_BackendInterface.Width = 112;
            // 
            // ch_DataType
            // 
            this.ch_DataType.Text = "Data Type";
            this.ch_DataType.Width = 89;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rbn_TCP);
            this.groupBox2.Controls.Add(this.gux_TCP);
            this.groupBox2.Controls.Add(this.rbn_RTU);
            this.groupBox2.Controls.Add(this.gux_RTU);
            this.groupBox2.Controls.Add(this.btn_Test);
            this.groupBox2.Controls.Add(this.tbx_BranchName);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.tbx_ServerName);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Location = new System.Drawing.Point(12, 9);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(567, 195);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Server Settings";
            // 
            // rbn_TCP
            // 
            this.rbn_TCP.AutoSize = true;
            this.rbn_TCP.Checked = true;
            this.rbn_TCP.Location = new System.Drawing.Point(16, 71);
            this.rbn_TCP.Name = "rbn_TCP";
            this.rbn_TCP.Size = new System.Drawing.Size(61, 17);
            this.rbn_TCP.TabIndex = 3;
            this.rbn_TCP.TabStop = true;
            this.rbn_TCP.Text = "&TCP/IP";
            this.rbn_TCP.UseVisualStyleBackColor = true;
            this.rbn_TCP.CheckedChanged += new System.EventHandler(this.rbn_TCP_CheckedChanged);
            // 
            // gux_TCP
            // 
            this.gux_TCP.Controls.Add(this.tbx_IPAddress);
            this.gux_TCP.Controls.Add(this.label1);
            this.gux_TCP.Controls.Add(this.nud_Port);
            this.gux_TCP.Controls.Add(this.label2);
            this.gux_TCP.Location = new System.Drawing.Point(7, 73);
            this.gux_TCP.Name = "gux_TCP";
            this.gux_TCP.Size = new System.Drawing.Size(210, 83);
            this.gux_TCP.TabIndex = 4;
            this.gux_TCP.TabStop = false;
            // 
            // rbn_RTU
            // 
            this.rbn_RTU.AutoSize = true;
            this.rbn_RTU.Location = new System.Drawing.Point(236, 72);
            this.rbn_RTU.Name = "rbn_RTU";
            this.rbn_RTU.Size = new System.Drawing.Size(48, 17);
            this.rbn_RTU.TabIndex = 14;
            this.rbn_RTU.Text = "&RTU";
            this.rbn_RTU.UseVisualStyleBackColor = true;
            // 
            // gux_RTU
            // 
            this.gux_RTU.Controls.Add(this.cbx_Stopbit);
            this.gux_RTU.Controls.Add(this.label12);
            this.gux_RTU.Controls.Add(this.cbx_Parity);
            this.gux_RTU.Controls.Add(this.label11);
            this.gux_RTU.Controls.Add(this.tbx_BaudRate);
            this.gux_RTU.Controls.Add(this.label10);
            this.gux_RTU.Controls.Add(this.nud_SlaveID);
            this.gux_RTU.Controls.Add(this.label9);
            this.gux_RTU.Controls.Add(this.cbx_ComPort);
            this.gux_RTU.Controls.Add(this.label8);
            this.gux_RTU.Enabled = false;
            this.gux_RTU.Location = new System.Drawing.Point(228, 74);
            this.gux_RTU.Name = "gux_RTU";
            this.gux_RTU.Size = new System.Drawing.Size(327, 82);
            this.gux_RTU.TabIndex = 5;
            this.gux_RTU.TabStop = false;
            // 
            // cbx_Stopbit
            // 
            this.cbx_Stopbit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbx_Stopbit.FormattingEnabled = true;
            this.cbx_Stopbit.Items.AddRange(new object[] {
            "1",
            "1.5",
            "2"});
            this.cbx_Stopbit.Location = new System.Drawing.Point(275, 48);
            this.cbx_Stopbit.Name = "cbx_Stopbit";
            this.cbx_Stopbit.Size = new System.Drawing.Size(38, 21);
            this.cbx_Stopbit.TabIndex = 10;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(229, 52);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(48, 13);
            this.label12.TabIndex = 8;
            this.label12.Text = "Stopbits:";
            // 
            // cbx_Parity
            // 
            this.cbx_Parity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbx_Parity.FormattingEnabled = true;
            this.cbx_Parity.Items.AddRange(new object[] {
            "None",
            "Even",
            "Odd",
            "Mark",
            "Space"});
            this.cbx_Parity.Location = new System.Drawing.Point(166, 48);
            this.cbx_Parity.Name = "cbx_Parity";
            this.cbx_Parity.Size = new System.Drawing.Size(57, 21);
            this.cbx_Parity.TabIndex = 9;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(131, 52);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(36, 13);
            this.label11.TabIndex = 6;
            this.label11.Text = "Parity:";
            // 
            // tbx_BaudRate
            // 
            this.tbx_BaudRate.Location = new System.Drawing.Point(70, 49);
            this.tbx_BaudRate.Name = "tbx_BaudRate";
            this.tbx_BaudRate.ShortcutsEnabled = false;
            this.tbx_BaudRate.Size = new System.Drawing.Size(55, 20);
            this.tbx_BaudRate.TabIndex = 8;
            this.tbx_BaudRate.Text = "9600";
            this.tbx_BaudRate.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(5, 52);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(61, 13);
            this.label10.TabIndex = 4;
            this.label10.Text = "Baud Rate:";
            // 
            // nud_SlaveID
            // 
            this.nud_SlaveID.Location = new System.Drawing.Point(210, 20);
            this.nud_SlaveID.Maximum = new decimal(new int[] {
            247,
            0,
            0,
            0});
            this.nud_SlaveID.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nud_SlaveID.Name = "nud_SlaveID";
            this.nud_SlaveID.Size = new System.Drawing.Size(45, 20);
            this.nud_SlaveID.TabIndex = 7;
            this.nud_SlaveID.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(153, 22);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(51, 13);
            this.label9.TabIndex = 2;
            this.label9.Text = "Slave ID:";
            // 
            // cbx_ComPort
            // 
            this.cbx_ComPort.FormattingEnabled = true;
            this.cbx_ComPort.Location = new System.Drawing.Point(60, 18);
            this.cbx_ComPort.Name = "cbx_ComPort";
            this.cbx_ComPort.Size = new System.Drawing.Size(87, 21);
            this.cbx_ComPort.TabIndex = 6;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(5, 22);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(53, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "Com Port:";
            // 
            // btn_Test
            // 
            this.btn_Test.Location = new System.Drawing.Point(480, 162);
            this.btn_Test.Name = "btn_Test";
            this.btn_Test.Size = new System.Drawing.Size(75, 23);
            this.btn_Test.TabIndex = 11;
            this.btn_Test.Text = "Te&st";
            this.btn_Test.UseVisualStyleBackColor = true;
            this.btn_Test.Click += new System.EventHandler(this.btn_Test_Click);
            // 
            // tt_Tips
            // 
            this.tt_Tips.IsBalloon = true;
            // 
            // lbl_TestResult
            // 
            this.lbl_TestResult.AutoSize = true;
            this.lbl_TestResult.Location = new System.Drawing.Point(12, 223);
            this.lbl_TestResult.Name = "lbl_TestResult";
            this.lbl_TestResult.Size = new System.Drawing.Size(24, 13);
            this.lbl_TestResult.TabIndex = 21;
            this.lbl_TestResult.Text = "test";
            // 
            // AddModbusMasterServer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(791, 415);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.lv_ItemsOverview);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.lbl_TestResult);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.btn_Remove);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btn_Add);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AddModbusMasterServer";
            this.Text = "Add Modbus Master";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Length)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_EndAddress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_StartAddress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Port)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.gux_TCP.ResumeLayout(false);
            this.gux_TCP.PerformLayout();
            this.gux_RTU.ResumeLayout(false);
            this.gux_RTU.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_SlaveID)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbn_InputRegister;
        private System.Windows.Forms.RadioButton rbn_HoldingRegister;
        private System.Windows.Forms.RadioButton rbn_DiscreteInput;
        private System.Windows.Forms.RadioButton rbn_Coils;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbx_IPAddress;
        private System.Windows.Forms.NumericUpDown nud_Port;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbx_BranchName;
        private System.Windows.Forms.TextBox tbx_ServerName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btn_Add;
        private System.Windows.Forms.Button btn_Remove;
        private System.Windows.Forms.ListView lv_ItemsOverview;
        private System.Windows.Forms.ColumnHeader ch_IPPortKey;
        private System.Windows.Forms.ColumnHeader ch_BranchGroup;
        private System.Windows.Forms.ColumnHeader ch_AddressRange;
        private System.Windows.Forms.ColumnHeader ch_BackendInterface;
        private System.Windows.Forms.ColumnHeader ch_DataType;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox cb_DataFormat;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown nud_EndAddress;
        private System.Windows.Forms.NumericUpDown nud_StartAddress;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btn_Test;
        private System.Windows.Forms.ToolTip tt_Tips;
        private System.Windows.Forms.Label lbl_TestResult;
        private System.Windows.Forms.GroupBox gux_RTU;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.GroupBox gux_TCP;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.RadioButton rbn_TCP;
        private System.Windows.Forms.RadioButton rbn_RTU;
        private System.Windows.Forms.ComboBox cbx_ComPort;
        private System.Windows.Forms.NumericUpDown nud_SlaveID;
        private System.Windows.Forms.TextBox tbx_BaudRate;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox cbx_Stopbit;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ComboBox cbx_Parity;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label lbl_Length;
        private System.Windows.Forms.NumericUpDown nud_Length;
    }
}
