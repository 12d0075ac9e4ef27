namespace Resources
{
	public partial class VirtualItemProperties : System.Windows.Forms.Form
	{
		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VirtualItemProperties));
			this.lb_TypeDescription = new System.Windows.Forms.Label();
			this.nup_Rate = new System.Windows.Forms.NumericUpDown();
			this.cmb_Type = new System.Windows.Forms.ComboBox();
			this.btn_Details = new System.Windows.Forms.Button();
			this.dgv_Items = new System.Windows.Forms.DataGridView();
			this.Path = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column_Computer = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column_Server = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column_Name = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.cmsVirtualRightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.TSMI_ItemValue = new System.Windows.Forms.ToolStripMenuItem();
			this.TSMI_ItemQuality = new System.Windows.Forms.ToolStripMenuItem();
			this.TSMI_ItemTimestamp = new System.Windows.Forms.ToolStripMenuItem();
			this.TSMI_ItemValueChanged = new System.Windows.Forms.ToolStripMenuItem();
			this.label4 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tb_Name = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btn_Validate = new System.Windows.Forms.Button();
			this.btn_Apply = new System.Windows.Forms.Button();
			this.tb_Expression = new System.Windows.Forms.TextBox();
			this.tb_SetInitialValue = new System.Windows.Forms.TextBox();
			this.cb_SetInitialValue = new System.Windows.Forms.CheckBox();
			this.cmb_TimeFrameChoice = new System.Windows.Forms.ComboBox();
			this.tb_OutputItem = new System.Windows.Forms.TextBox();
			this.cb_OutputItem = new System.Windows.Forms.CheckBox();
			this.gb_Quality = new System.Windows.Forms.GroupBox();
			this.rbtn_DoCalculate = new System.Windows.Forms.RadioButton();
			this.rbtn_DoNotCalculate = new System.Windows.Forms.RadioButton();
			this.gb_Category = new System.Windows.Forms.GroupBox();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.gb_Functions = new System.Windows.Forms.GroupBox();
			this.listBox2 = new System.Windows.Forms.ListBox();
			this.nup_Delay = new System.Windows.Forms.NumericUpDown();
			this.cb_DelayFirstCalculation = new System.Windows.Forms.CheckBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.label7 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.cmb_Functions = new System.Windows.Forms.ComboBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.cb_TimeInput = new System.Windows.Forms.CheckBox();
			this.rbtn_TimePeriod = new System.Windows.Forms.RadioButton();
			this.tb_TimeInput = new System.Windows.Forms.TextBox();
			this.rbtn_ChangeAmount = new System.Windows.Forms.RadioButton();
			this.cb_ChangeInput = new System.Windows.Forms.CheckBox();
			this.nud_ChangeAmount = new System.Windows.Forms.NumericUpDown();
			this.tb_ChangeInput = new System.Windows.Forms.TextBox();
			this.nud_TimePeriod = new System.Windows.Forms.NumericUpDown();
			this.cb_ScanInput = new System.Windows.Forms.CheckBox();
			this.nud_To = new System.Windows.Forms.NumericUpDown();
			this.tb_FromInput = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.nud_ScanRate = new System.Windows.Forms.NumericUpDown();
			this.tb_ToInput = new System.Windows.Forms.TextBox();
			this.nud_From = new System.Windows.Forms.NumericUpDown();
			this.tb_ScanInput = new System.Windows.Forms.TextBox();
			this.cb_FromInput = new System.Windows.Forms.CheckBox();
			this.cb_ToInput = new System.Windows.Forms.CheckBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.label8 = new System.Windows.Forms.Label();
			this.lb_Example = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.lb_Explanation = new System.Windows.Forms.Label();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.lb_HelpDragDrop = new System.Windows.Forms.Label();
			this.lb_HelpEquation = new System.Windows.Forms.Label();
			this.cb_CheckLastWrittenValue = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.btn_ok = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.nup_Rate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgv_Items)).BeginInit();
			this.cmsVirtualRightClick.SuspendLayout();
			this.gb_Quality.SuspendLayout();
			this.gb_Category.SuspendLayout();
			this.gb_Functions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nup_Delay)).BeginInit();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_ChangeAmount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_TimePeriod)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_To)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_ScanRate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_From)).BeginInit();
			this.tabPage2.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// lb_TypeDescription
			// 
			this.lb_TypeDescription.Location = new System.Drawing.Point(183, 71);
			this.lb_TypeDescription.Name = "lb_TypeDescription";
			this.lb_TypeDescription.Size = new System.Drawing.Size(251, 46);
			this.lb_TypeDescription.TabIndex = 7;
			this.lb_TypeDescription.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.lb_TypeDescription.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			// 
			// nup_Rate
			// 
			this.nup_Rate.AllowDrop = true;
			this.nup_Rate.Location = new System.Drawing.Point(58, 45);
			this.nup_Rate.Maximum = new decimal(new int[] { 90000000, 0, 0, 0 });
			this.nup_Rate.Name = "nup_Rate";
			this.nup_Rate.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.nup_Rate.Size = new System.Drawing.Size(120, 20);
			this.nup_Rate.TabIndex = 3;
			this.nup_Rate.Value = new decimal(new int[] { 1000, 0, 0, 0 });
			this.nup_Rate.ValueChanged += new System.EventHandler(this.nup_Rate_ValueChanged);
			this.nup_Rate.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.nup_Rate.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.nup_Rate.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nup_Rate_KeyDown);
			this.nup_Rate.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// cmb_Type
			// 
			this.cmb_Type.AllowDrop = true;
			this.cmb_Type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmb_Type.FormattingEnabled = true;
			this.cmb_Type.Items.AddRange(new object[] {
			"Boolean",
			"Byte",
			"Char",
			"DateTime",
			"Decimal",
			"Double",
			"Int16",
			"Int32",
			"Int64",
			"SByte",
			"Single",
			"String",
			"UInt16",
			"UInt32",
			"UInt64"});
			this.cmb_Type.Location = new System.Drawing.Point(58, 71);
			this.cmb_Type.Name = "cmb_Type";
			this.cmb_Type.Size = new System.Drawing.Size(119, 21);
			this.cmb_Type.Sorted = true;
			this.cmb_Type.TabIndex = 6;
			this.cmb_Type.SelectedIndexChanged += new System.EventHandler(this.cmb_Type_SelectedIndexChanged);
			this.cmb_Type.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.cmb_Type.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.cmb_Type.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// btn_Details
			// 
			this.btn_Details.AllowDrop = true;
			this.btn_Details.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_Details.Location = new System.Drawing.Point(149, 321);
			this.btn_Details.Name = "btn_Details";
			this.btn_Details.Size = new System.Drawing.Size(75, 23);
			this.btn_Details.TabIndex = 5;
			this.btn_Details.Text = "&More";
			this.btn_Details.UseVisualStyleBackColor = true;
			this.btn_Details.Click += new System.EventHandler(this.btn_Details_Click);
			this.btn_Details.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.btn_Details.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.btn_Details.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// dgv_Items
			// 
			this.dgv_Items.AllowDrop = true;
			this.dgv_Items.AllowUserToAddRows = false;
			this.dgv_Items.AllowUserToDeleteRows = false;
			this.dgv_Items.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.dgv_Items.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dgv_Items.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.dgv_Items.BackgroundColor = System.Drawing.Color.White;
			this.dgv_Items.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			this.dgv_Items.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgv_Items.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.Path,
			this.Column_Computer,
			this.Column_Server,
			this.Column_Name});
			this.dgv_Items.ContextMenuStrip = this.cmsVirtualRightClick;
			this.dgv_Items.Location = new System.Drawing.Point(12, 213);
			this.dgv_Items.MultiSelect = false;
			this.dgv_Items.Name = "dgv_Items";
			this.dgv_Items.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
			this.dgv_Items.RowHeadersVisible = false;
			this.dgv_Items.RowHeadersWidth = 20;
			this.dgv_Items.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.dgv_Items.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dgv_Items.Size = new System.Drawing.Size(440, 102);
			this.dgv_Items.TabIndex = 3;
			this.dgv_Items.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgv_Items_CellMouseDoubleClick);
			this.dgv_Items.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.dgv_Items_CellParsing);
			this.dgv_Items.DragDrop += new System.Windows.Forms.DragEventHandler(this.dgv_Items_DragDrop);
			this.dgv_Items.DragOver += new System.Windows.Forms.DragEventHandler(this.dgv_Items_DragOver);
			this.dgv_Items.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgv_Items_KeyDown);
			this.dgv_Items.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			this.dgv_Items.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dgv_Items_MouseDown);
			this.dgv_Items.MouseEnter += new System.EventHandler(this.dgv_Items_MouseEnter);
			// 
			// Path
			// 
			this.Path.HeaderText = "Path";
			this.Path.Name = "Path";
			this.Path.ReadOnly = true;
			// 
			// Column_Computer
			// 
			this.Column_Computer.HeaderText = "Computer";
			this.Column_Computer.Name = "Column_Computer";
			this.Column_Computer.ReadOnly = true;
			// 
			// Column_Server
			// 
			this.Column_Server.HeaderText = "Server";
			this.Column_Server.Name = "Column_Server";
			this.Column_Server.ReadOnly = true;
			// 
			// Column_Name
			// 
			this.Column_Name.HeaderText = "Name";
			this.Column_Name.Name = "Column_Name";
			this.Column_Name.ReadOnly = true;
			// 
			// cmsVirtualRightClick
			// 
			this.cmsVirtualRightClick.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.TSMI_ItemValue,
			this.TSMI_ItemQuality,
			this.TSMI_ItemTimestamp,
			this.TSMI_ItemValueChanged});
			this.cmsVirtualRightClick.Name = "cmsVirtualRightClick";
			this.cmsVirtualRightClick.ShowImageMargin = false;
			this.cmsVirtualRightClick.Size = new System.Drawing.Size(129, 92);
			this.cmsVirtualRightClick.Opening += new System.ComponentModel.CancelEventHandler(this.cmsVirtualRightClick_Opening);
			// 
			// TSMI_ItemValue
			// 
			this.TSMI_ItemValue.Name = "TSMI_ItemValue";
			this.TSMI_ItemValue.Size = new System.Drawing.Size(128, 22);
			this.TSMI_ItemValue.Text = "Item Value";
			this.TSMI_ItemValue.Click += new System.EventHandler(this.itemValueToolStripMenuItem_Click);
			// 
			// TSMI_ItemQuality
			// 
			this.TSMI_ItemQuality.Name = "TSMI_ItemQuality";
			this.TSMI_ItemQuality.Size = new System.Drawing.Size(128, 22);
			this.TSMI_ItemQuality.Text = "Quality";
			this.TSMI_ItemQuality.Click += new System.EventHandler(this.qualityToolStripMenuItem_Click);
			// 
			// TSMI_ItemTimestamp
			// 
			this.TSMI_ItemTimestamp.Name = "TSMI_ItemTimestamp";
			this.TSMI_ItemTimestamp.Size = new System.Drawing.Size(128, 22);
			this.TSMI_ItemTimestamp.Text = "Timestamp";
			this.TSMI_ItemTimestamp.Click += new System.EventHandler(this.TSMI_ItemTimestamp_Click);
			// 
			// TSMI_ItemValueChanged
			// 
			this.TSMI_ItemValueChanged.Name = "TSMI_ItemValueChanged";
			this.TSMI_ItemValueChanged.Size = new System.Drawing.Size(128, 22);
			this.TSMI_ItemValueChanged.Text = "Value Changed";
			this.TSMI_ItemValueChanged.Click += new System.EventHandler(this.valueChangedToolStripMenuItem_Click);
			// 
			// label4
			// 
			this.label4.AllowDrop = true;
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 75);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(34, 13);
			this.label4.TabIndex = 5;
			this.label4.Text = "Type:";
			this.label4.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.label4.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			// 
			// label2
			// 
			this.label2.AllowDrop = true;
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 49);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(33, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Rate:";
			this.label2.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.label2.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			// 
			// tb_Name
			// 
			this.tb_Name.AllowDrop = true;
			this.tb_Name.Location = new System.Drawing.Point(58, 19);
			this.tb_Name.Name = "tb_Name";
			this.tb_Name.Size = new System.Drawing.Size(376, 20);
			this.tb_Name.TabIndex = 1;
			this.tb_Name.Text = "System Item";
			this.tb_Name.TextChanged += new System.EventHandler(this.tb_Name_TextChanged);
			this.tb_Name.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.tb_Name.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.tb_Name.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// label1
			// 
			this.label1.AllowDrop = true;
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(38, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Name:";
			this.label1.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.label1.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			// 
			// btn_Validate
			// 
			this.btn_Validate.AllowDrop = true;
			this.btn_Validate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_Validate.Location = new System.Drawing.Point(225, 321);
			this.btn_Validate.Name = "btn_Validate";
			this.btn_Validate.Size = new System.Drawing.Size(75, 23);
			this.btn_Validate.TabIndex = 6;
			this.btn_Validate.Text = "&Calculate";
			this.btn_Validate.UseVisualStyleBackColor = true;
			this.btn_Validate.Click += new System.EventHandler(this.btn_Validate_Click);
			this.btn_Validate.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.btn_Validate.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.btn_Validate.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// btn_Apply
			// 
			this.btn_Apply.AllowDrop = true;
			this.btn_Apply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_Apply.Location = new System.Drawing.Point(377, 321);
			this.btn_Apply.Name = "btn_Apply";
			this.btn_Apply.Size = new System.Drawing.Size(75, 23);
			this.btn_Apply.TabIndex = 8;
			this.btn_Apply.Text = "&Apply";
			this.btn_Apply.UseVisualStyleBackColor = true;
			this.btn_Apply.Click += new System.EventHandler(this.btn_Apply_Click);
			this.btn_Apply.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.btn_Apply.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.btn_Apply.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// tb_Expression
			// 
			this.tb_Expression.AllowDrop = true;
			this.tb_Expression.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tb_Expression.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.tb_Expression.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.tb_Expression.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tb_Expression.Location = new System.Drawing.Point(12, 133);
			this.tb_Expression.Multiline = true;
			this.tb_Expression.Name = "tb_Expression";
			this.tb_Expression.Size = new System.Drawing.Size(440, 83);
			this.tb_Expression.TabIndex = 1;
			this.tb_Expression.TextChanged += new System.EventHandler(this.tb_Expression_TextChanged);
			this.tb_Expression.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.tb_Expression.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.tb_Expression.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tb_Expression_KeyDown);
			this.tb_Expression.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// tb_SetInitialValue
			// 
			this.tb_SetInitialValue.AllowDrop = true;
			this.tb_SetInitialValue.Enabled = false;
			this.tb_SetInitialValue.Location = new System.Drawing.Point(199, 104);
			this.tb_SetInitialValue.Name = "tb_SetInitialValue";
			this.tb_SetInitialValue.Size = new System.Drawing.Size(123, 20);
			this.tb_SetInitialValue.TabIndex = 10;
			this.tb_SetInitialValue.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.tb_SetInitialValue.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.tb_SetInitialValue.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// cb_SetInitialValue
			// 
			this.cb_SetInitialValue.AllowDrop = true;
			this.cb_SetInitialValue.AutoSize = true;
			this.cb_SetInitialValue.Location = new System.Drawing.Point(70, 106);
			this.cb_SetInitialValue.Name = "cb_SetInitialValue";
			this.cb_SetInitialValue.Size = new System.Drawing.Size(109, 17);
			this.cb_SetInitialValue.TabIndex = 9;
			this.cb_SetInitialValue.Text = "Set initial value to";
			this.cb_SetInitialValue.UseVisualStyleBackColor = true;
			this.cb_SetInitialValue.CheckedChanged += new System.EventHandler(this.cb_SetInitialValue_CheckedChanged);
			this.cb_SetInitialValue.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.cb_SetInitialValue.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.cb_SetInitialValue.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// cmb_TimeFrameChoice
			// 
			this.cmb_TimeFrameChoice.AllowDrop = true;
			this.cmb_TimeFrameChoice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmb_TimeFrameChoice.FormattingEnabled = true;
			this.cmb_TimeFrameChoice.Items.AddRange(new object[] {
			"Milliseconds",
			"Seconds",
			"Minutes",
			"Hours"});
			this.cmb_TimeFrameChoice.Location = new System.Drawing.Point(184, 45);
			this.cmb_TimeFrameChoice.Name = "cmb_TimeFrameChoice";
			this.cmb_TimeFrameChoice.Size = new System.Drawing.Size(120, 21);
			this.cmb_TimeFrameChoice.TabIndex = 4;
			this.cmb_TimeFrameChoice.SelectedIndexChanged += new System.EventHandler(this.cmb_TimeFrameChoice_SelectedIndexChanged);
			this.cmb_TimeFrameChoice.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.cmb_TimeFrameChoice.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.cmb_TimeFrameChoice.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// tb_OutputItem
			// 
			this.tb_OutputItem.AllowDrop = true;
			this.tb_OutputItem.Location = new System.Drawing.Point(104, 141);
			this.tb_OutputItem.Name = "tb_OutputItem";
			this.tb_OutputItem.ReadOnly = true;
			this.tb_OutputItem.Size = new System.Drawing.Size(120, 20);
			this.tb_OutputItem.TabIndex = 9;
			this.tb_OutputItem.Text = "<Drag output item here>";
			this.tb_OutputItem.Visible = false;
			this.tb_OutputItem.TextChanged += new System.EventHandler(this.tb_OutputItem_TextChanged);
			this.tb_OutputItem.DragDrop += new System.Windows.Forms.DragEventHandler(this.tb_OutputItem_DragDrop);
			this.tb_OutputItem.DragOver += new System.Windows.Forms.DragEventHandler(this.tb_OutputItem_DragOver);
			this.tb_OutputItem.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// cb_OutputItem
			// 
			this.cb_OutputItem.AllowDrop = true;
			this.cb_OutputItem.AutoSize = true;
			this.cb_OutputItem.Location = new System.Drawing.Point(3, 138);
			this.cb_OutputItem.Name = "cb_OutputItem";
			this.cb_OutputItem.Size = new System.Drawing.Size(84, 17);
			this.cb_OutputItem.TabIndex = 8;
			this.cb_OutputItem.Text = "Item Output:";
			this.cb_OutputItem.UseVisualStyleBackColor = true;
			this.cb_OutputItem.Visible = false;
			this.cb_OutputItem.CheckedChanged += new System.EventHandler(this.cb_OutputItem_CheckedChanged);
			this.cb_OutputItem.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.cb_OutputItem.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.cb_OutputItem.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// gb_Quality
			// 
			this.gb_Quality.Controls.Add(this.rbtn_DoCalculate);
			this.gb_Quality.Controls.Add(this.rbtn_DoNotCalculate);
			this.gb_Quality.Location = new System.Drawing.Point(70, 56);
			this.gb_Quality.Name = "gb_Quality";
			this.gb_Quality.Size = new System.Drawing.Size(262, 34);
			this.gb_Quality.TabIndex = 1;
			this.gb_Quality.TabStop = false;
			this.gb_Quality.Text = "When input is bad";
			this.gb_Quality.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.gb_Quality.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			// 
			// rbtn_DoCalculate
			// 
			this.rbtn_DoCalculate.AllowDrop = true;
			this.rbtn_DoCalculate.AutoSize = true;
			this.rbtn_DoCalculate.Location = new System.Drawing.Point(126, 14);
			this.rbtn_DoCalculate.Name = "rbtn_DoCalculate";
			this.rbtn_DoCalculate.Size = new System.Drawing.Size(125, 17);
			this.rbtn_DoCalculate.TabIndex = 1;
			this.rbtn_DoCalculate.Text = "Continue to calculate";
			this.rbtn_DoCalculate.UseVisualStyleBackColor = true;
			this.rbtn_DoCalculate.CheckedChanged += new System.EventHandler(this.rbtn_DoCalculate_CheckedChanged);
			this.rbtn_DoCalculate.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.rbtn_DoCalculate.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.rbtn_DoCalculate.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// rbtn_DoNotCalculate
			// 
			this.rbtn_DoNotCalculate.AllowDrop = true;
			this.rbtn_DoNotCalculate.AutoSize = true;
			this.rbtn_DoNotCalculate.Checked = true;
			this.rbtn_DoNotCalculate.Location = new System.Drawing.Point(16, 14);
			this.rbtn_DoNotCalculate.Name = "rbtn_DoNotCalculate";
			this.rbtn_DoNotCalculate.Size = new System.Drawing.Size(103, 17);
			this.rbtn_DoNotCalculate.TabIndex = 0;
			this.rbtn_DoNotCalculate.TabStop = true;
			this.rbtn_DoNotCalculate.Text = "Do not calculate";
			this.rbtn_DoNotCalculate.UseVisualStyleBackColor = true;
			this.rbtn_DoNotCalculate.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.rbtn_DoNotCalculate.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.rbtn_DoNotCalculate.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// gb_Category
			// 
			this.gb_Category.Controls.Add(this.listBox1);
			this.gb_Category.Location = new System.Drawing.Point(75, 15);
			this.gb_Category.Name = "gb_Category";
			this.gb_Category.Size = new System.Drawing.Size(120, 134);
			this.gb_Category.TabIndex = 1;
			this.gb_Category.TabStop = false;
			this.gb_Category.Text = "Category";
			// 
			// listBox1
			// 
			this.listBox1.FormattingEnabled = true;
			this.listBox1.Items.AddRange(new object[] {
			"Bitwise",
			"Comparison",
			"Item Output",
			"Logical",
			"Math & Trig",
			"Miscellaneous",
			"State Check"});
			this.listBox1.Location = new System.Drawing.Point(6, 19);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(108, 108);
			this.listBox1.Sorted = true;
			this.listBox1.TabIndex = 8;
			this.listBox1.Click += new System.EventHandler(this.listBox1_Click);
			this.listBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBox1_KeyDown);
			this.listBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// gb_Functions
			// 
			this.gb_Functions.Controls.Add(this.listBox2);
			this.gb_Functions.Location = new System.Drawing.Point(201, 15);
			this.gb_Functions.Name = "gb_Functions";
			this.gb_Functions.Size = new System.Drawing.Size(124, 134);
			this.gb_Functions.TabIndex = 2;
			this.gb_Functions.TabStop = false;
			this.gb_Functions.Text = "Functions";
			// 
			// listBox2
			// 
			this.listBox2.FormattingEnabled = true;
			this.listBox2.Items.AddRange(new object[] {
			"ABS",
			"Ceiling",
			"Cos",
			"Degrees",
			"Exp",
			"Floor",
			"Int",
			"Ln",
			"Log",
			"Log10",
			"MOD",
			"PI",
			"Power",
			"Quotient",
			"Radians",
			"RoundDown",
			"RoundUp",
			"Sign",
			"Sin",
			"Sqrt",
			"Tan",
			"Trunc"});
			this.listBox2.Location = new System.Drawing.Point(6, 19);
			this.listBox2.Name = "listBox2";
			this.listBox2.Size = new System.Drawing.Size(112, 108);
			this.listBox2.Sorted = true;
			this.listBox2.TabIndex = 9;
			this.listBox2.SelectedIndexChanged += new System.EventHandler(this.listBox2_SelectedIndexChanged);
			this.listBox2.DoubleClick += new System.EventHandler(this.listBox2_DoubleClick);
			this.listBox2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBox2_KeyDown);
			this.listBox2.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// nup_Delay
			// 
			this.nup_Delay.AllowDrop = true;
			this.nup_Delay.Enabled = false;
			this.nup_Delay.Location = new System.Drawing.Point(199, 138);
			this.nup_Delay.Maximum = new decimal(new int[] { 90000000, 0, 0, 0 });
			this.nup_Delay.Name = "nup_Delay";
			this.nup_Delay.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.nup_Delay.Size = new System.Drawing.Size(123, 20);
			this.nup_Delay.TabIndex = 12;
			this.nup_Delay.Value = new decimal(new int[] { 1000, 0, 0, 0 });
			this.nup_Delay.ValueChanged += new System.EventHandler(this.nup_Delay_ValueChanged);
			this.nup_Delay.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.nup_Delay.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.nup_Delay.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nup_Delay_KeyDown);
			this.nup_Delay.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// cb_DelayFirstCalculation
			// 
			this.cb_DelayFirstCalculation.AllowDrop = true;
			this.cb_DelayFirstCalculation.AutoSize = true;
			this.cb_DelayFirstCalculation.Location = new System.Drawing.Point(70, 141);
			this.cb_DelayFirstCalculation.Name = "cb_DelayFirstCalculation";
			this.cb_DelayFirstCalculation.Size = new System.Drawing.Size(126, 17);
			this.cb_DelayFirstCalculation.TabIndex = 11;
			this.cb_DelayFirstCalculation.Text = "Delay first calculation";
			this.cb_DelayFirstCalculation.UseVisualStyleBackColor = true;
			this.cb_DelayFirstCalculation.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.cb_DelayFirstCalculation.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.cb_DelayFirstCalculation.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Location = new System.Drawing.Point(12, 359);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(440, 249);
			this.tabControl1.TabIndex = 9;
			this.tabControl1.Visible = false;
			// 
			// tabPage1
			// 
			this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
			this.tabPage1.Controls.Add(this.label7);
			this.tabPage1.Controls.Add(this.label3);
			this.tabPage1.Controls.Add(this.cmb_Functions);
			this.tabPage1.Controls.Add(this.groupBox1);
			this.tabPage1.Controls.Add(this.cb_ScanInput);
			this.tabPage1.Controls.Add(this.nud_To);
			this.tabPage1.Controls.Add(this.tb_FromInput);
			this.tabPage1.Controls.Add(this.label5);
			this.tabPage1.Controls.Add(this.nud_ScanRate);
			this.tabPage1.Controls.Add(this.tb_ToInput);
			this.tabPage1.Controls.Add(this.nud_From);
			this.tabPage1.Controls.Add(this.tb_ScanInput);
			this.tabPage1.Controls.Add(this.cb_FromInput);
			this.tabPage1.Controls.Add(this.cb_ToInput);
			this.tabPage1.Controls.Add(this.label6);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(432, 223);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Basic";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(22, 70);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(23, 13);
			this.label7.TabIndex = 6;
			this.label7.Text = "To:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(22, 18);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(51, 13);
			this.label3.TabIndex = 0;
			this.label3.Text = "Function:";
			// 
			// cmb_Functions
			// 
			this.cmb_Functions.FormattingEnabled = true;
			this.cmb_Functions.Location = new System.Drawing.Point(132, 15);
			this.cmb_Functions.Name = "cmb_Functions";
			this.cmb_Functions.Size = new System.Drawing.Size(173, 21);
			this.cmb_Functions.TabIndex = 1;
			this.cmb_Functions.SelectedValueChanged += new System.EventHandler(this.Cmb_Functions_SelectedIndexChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.cb_TimeInput);
			this.groupBox1.Controls.Add(this.rbtn_TimePeriod);
			this.groupBox1.Controls.Add(this.tb_TimeInput);
			this.groupBox1.Controls.Add(this.rbtn_ChangeAmount);
			this.groupBox1.Controls.Add(this.cb_ChangeInput);
			this.groupBox1.Controls.Add(this.nud_ChangeAmount);
			this.groupBox1.Controls.Add(this.tb_ChangeInput);
			this.groupBox1.Controls.Add(this.nud_TimePeriod);
			this.groupBox1.Location = new System.Drawing.Point(16, 122);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(376, 91);
			this.groupBox1.TabIndex = 14;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Modification";
			// 
			// cb_TimeInput
			// 
			this.cb_TimeInput.AutoSize = true;
			this.cb_TimeInput.Enabled = false;
			this.cb_TimeInput.Location = new System.Drawing.Point(300, 56);
			this.cb_TimeInput.Name = "cb_TimeInput";
			this.cb_TimeInput.Size = new System.Drawing.Size(73, 17);
			this.cb_TimeInput.TabIndex = 7;
			this.cb_TimeInput.Text = "Item Input";
			this.cb_TimeInput.UseVisualStyleBackColor = true;
			this.cb_TimeInput.CheckedChanged += new System.EventHandler(this.Cb_TimeInput_CheckedChanged);
			// 
			// rbtn_TimePeriod
			// 
			this.rbtn_TimePeriod.AutoSize = true;
			this.rbtn_TimePeriod.Location = new System.Drawing.Point(9, 54);
			this.rbtn_TimePeriod.Name = "rbtn_TimePeriod";
			this.rbtn_TimePeriod.Size = new System.Drawing.Size(81, 17);
			this.rbtn_TimePeriod.TabIndex = 4;
			this.rbtn_TimePeriod.Text = "Time Period";
			this.rbtn_TimePeriod.UseVisualStyleBackColor = true;
			// 
			// tb_TimeInput
			// 
			this.tb_TimeInput.AllowDrop = true;
			this.tb_TimeInput.Location = new System.Drawing.Point(197, 54);
			this.tb_TimeInput.Name = "tb_TimeInput";
			this.tb_TimeInput.ReadOnly = true;
			this.tb_TimeInput.Size = new System.Drawing.Size(92, 20);
			this.tb_TimeInput.TabIndex = 6;
			this.tb_TimeInput.Text = "<Drag Item here>";
			this.tb_TimeInput.DragDrop += new System.Windows.Forms.DragEventHandler(this.Tb_TimeInput_DragDrop);
			this.tb_TimeInput.DragOver += new System.Windows.Forms.DragEventHandler(this.Tb_FromInput_DragOver);
			// 
			// rbtn_ChangeAmount
			// 
			this.rbtn_ChangeAmount.AutoSize = true;
			this.rbtn_ChangeAmount.Checked = true;
			this.rbtn_ChangeAmount.Location = new System.Drawing.Point(9, 23);
			this.rbtn_ChangeAmount.Name = "rbtn_ChangeAmount";
			this.rbtn_ChangeAmount.Size = new System.Drawing.Size(101, 17);
			this.rbtn_ChangeAmount.TabIndex = 0;
			this.rbtn_ChangeAmount.TabStop = true;
			this.rbtn_ChangeAmount.Text = "Change Amount";
			this.rbtn_ChangeAmount.UseVisualStyleBackColor = true;
			// 
			// cb_ChangeInput
			// 
			this.cb_ChangeInput.AutoSize = true;
			this.cb_ChangeInput.Enabled = false;
			this.cb_ChangeInput.Location = new System.Drawing.Point(300, 25);
			this.cb_ChangeInput.Name = "cb_ChangeInput";
			this.cb_ChangeInput.Size = new System.Drawing.Size(73, 17);
			this.cb_ChangeInput.TabIndex = 3;
			this.cb_ChangeInput.Text = "Item Input";
			this.cb_ChangeInput.UseVisualStyleBackColor = true;
			this.cb_ChangeInput.CheckedChanged += new System.EventHandler(this.Cb_ChangeInput_CheckedChanged);
			// 
			// nud_ChangeAmount
			// 
			this.nud_ChangeAmount.Location = new System.Drawing.Point(116, 23);
			this.nud_ChangeAmount.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
			this.nud_ChangeAmount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.nud_ChangeAmount.Name = "nud_ChangeAmount";
			this.nud_ChangeAmount.Size = new System.Drawing.Size(72, 20);
			this.nud_ChangeAmount.TabIndex = 1;
			this.nud_ChangeAmount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_ChangeAmount.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.nud_ChangeAmount.ValueChanged += new System.EventHandler(this.Nud_ChangeAmount_ValueChanged);
			// 
			// tb_ChangeInput
			// 
			this.tb_ChangeInput.AllowDrop = true;
			this.tb_ChangeInput.Location = new System.Drawing.Point(197, 23);
			this.tb_ChangeInput.Name = "tb_ChangeInput";
			this.tb_ChangeInput.ReadOnly = true;
			this.tb_ChangeInput.Size = new System.Drawing.Size(92, 20);
			this.tb_ChangeInput.TabIndex = 2;
			this.tb_ChangeInput.Text = "<Drag Item here>";
			this.tb_ChangeInput.DragDrop += new System.Windows.Forms.DragEventHandler(this.Tb_ChangeInput_DragDrop);
			this.tb_ChangeInput.DragOver += new System.Windows.Forms.DragEventHandler(this.Tb_FromInput_DragOver);
			// 
			// nud_TimePeriod
			// 
			this.nud_TimePeriod.Location = new System.Drawing.Point(116, 54);
			this.nud_TimePeriod.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
			this.nud_TimePeriod.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.nud_TimePeriod.Name = "nud_TimePeriod";
			this.nud_TimePeriod.Size = new System.Drawing.Size(72, 20);
			this.nud_TimePeriod.TabIndex = 5;
			this.nud_TimePeriod.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_TimePeriod.Value = new decimal(new int[] { 30000, 0, 0, 0 });
			this.nud_TimePeriod.ValueChanged += new System.EventHandler(this.Nud_TimePeriod_ValueChanged);
			// 
			// cb_ScanInput
			// 
			this.cb_ScanInput.AutoSize = true;
			this.cb_ScanInput.Enabled = false;
			this.cb_ScanInput.Location = new System.Drawing.Point(316, 96);
			this.cb_ScanInput.Name = "cb_ScanInput";
			this.cb_ScanInput.Size = new System.Drawing.Size(73, 17);
			this.cb_ScanInput.TabIndex = 13;
			this.cb_ScanInput.Text = "Item Input";
			this.cb_ScanInput.UseVisualStyleBackColor = true;
			this.cb_ScanInput.CheckedChanged += new System.EventHandler(this.Cb_ScanInput_CheckedChanged);
			// 
			// nud_To
			// 
			this.nud_To.Location = new System.Drawing.Point(132, 68);
			this.nud_To.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
			this.nud_To.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.nud_To.Name = "nud_To";
			this.nud_To.Size = new System.Drawing.Size(72, 20);
			this.nud_To.TabIndex = 7;
			this.nud_To.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_To.Value = new decimal(new int[] { 500, 0, 0, 0 });
			this.nud_To.ValueChanged += new System.EventHandler(this.Nud_To_ValueChanged);
			// 
			// tb_FromInput
			// 
			this.tb_FromInput.AllowDrop = true;
			this.tb_FromInput.Location = new System.Drawing.Point(213, 42);
			this.tb_FromInput.Name = "tb_FromInput";
			this.tb_FromInput.ReadOnly = true;
			this.tb_FromInput.Size = new System.Drawing.Size(92, 20);
			this.tb_FromInput.TabIndex = 4;
			this.tb_FromInput.Text = "<Drag Item here>";
			this.tb_FromInput.DragDrop += new System.Windows.Forms.DragEventHandler(this.Tb_FromInput_DragDrop);
			this.tb_FromInput.DragOver += new System.Windows.Forms.DragEventHandler(this.Tb_FromInput_DragOver);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(22, 44);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(33, 13);
			this.label5.TabIndex = 2;
			this.label5.Text = "From:";
			// 
			// nud_ScanRate
			// 
			this.nud_ScanRate.Location = new System.Drawing.Point(132, 94);
			this.nud_ScanRate.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
			this.nud_ScanRate.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.nud_ScanRate.Name = "nud_ScanRate";
			this.nud_ScanRate.Size = new System.Drawing.Size(72, 20);
			this.nud_ScanRate.TabIndex = 11;
			this.nud_ScanRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_ScanRate.Value = new decimal(new int[] { 100, 0, 0, 0 });
			this.nud_ScanRate.ValueChanged += new System.EventHandler(this.Nud_ScanRate_ValueChanged);
			// 
			// tb_ToInput
			// 
			this.tb_ToInput.AllowDrop = true;
			this.tb_ToInput.Location = new System.Drawing.Point(213, 68);
			this.tb_ToInput.Name = "tb_ToInput";
			this.tb_ToInput.ReadOnly = true;
			this.tb_ToInput.Size = new System.Drawing.Size(92, 20);
			this.tb_ToInput.TabIndex = 8;
			this.tb_ToInput.Text = "<Drag Item here>";
			this.tb_ToInput.DragDrop += new System.Windows.Forms.DragEventHandler(this.Tb_ToInput_DragDrop);
			this.tb_ToInput.DragOver += new System.Windows.Forms.DragEventHandler(this.Tb_FromInput_DragOver);
			// 
			// nud_From
			// 
			this.nud_From.Location = new System.Drawing.Point(132, 42);
			this.nud_From.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
			this.nud_From.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.nud_From.Name = "nud_From";
			this.nud_From.Size = new System.Drawing.Size(72, 20);
			this.nud_From.TabIndex = 3;
			this.nud_From.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nud_From.Value = new decimal(new int[] { 40, 0, 0, 0 });
			this.nud_From.ValueChanged += new System.EventHandler(this.Nud_From_ValueChanged);
			// 
			// tb_ScanInput
			// 
			this.tb_ScanInput.AllowDrop = true;
			this.tb_ScanInput.Location = new System.Drawing.Point(213, 94);
			this.tb_ScanInput.Name = "tb_ScanInput";
			this.tb_ScanInput.ReadOnly = true;
			this.tb_ScanInput.Size = new System.Drawing.Size(92, 20);
			this.tb_ScanInput.TabIndex = 12;
			this.tb_ScanInput.Text = "<Drag Item here>";
			this.tb_ScanInput.DragDrop += new System.Windows.Forms.DragEventHandler(this.Tb_ScanInput_DragDrop);
			this.tb_ScanInput.DragOver += new System.Windows.Forms.DragEventHandler(this.Tb_FromInput_DragOver);
			// 
			// cb_FromInput
			// 
			this.cb_FromInput.AutoSize = true;
			this.cb_FromInput.Enabled = false;
			this.cb_FromInput.Location = new System.Drawing.Point(316, 44);
			this.cb_FromInput.Name = "cb_FromInput";
			this.cb_FromInput.Size = new System.Drawing.Size(73, 17);
			this.cb_FromInput.TabIndex = 5;
			this.cb_FromInput.Text = "Item Input";
			this.cb_FromInput.UseVisualStyleBackColor = true;
			this.cb_FromInput.CheckedChanged += new System.EventHandler(this.Cb_FromInput_CheckedChanged);
			// 
			// cb_ToInput
			// 
			this.cb_ToInput.AutoSize = true;
			this.cb_ToInput.Enabled = false;
			this.cb_ToInput.Location = new System.Drawing.Point(316, 70);
			this.cb_ToInput.Name = "cb_ToInput";
			this.cb_ToInput.Size = new System.Drawing.Size(73, 17);
			this.cb_ToInput.TabIndex = 9;
			this.cb_ToInput.Text = "Item Input";
			this.cb_ToInput.UseVisualStyleBackColor = true;
			this.cb_ToInput.CheckedChanged += new System.EventHandler(this.Cb_ToInput_CheckedChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(22, 96);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(61, 13);
			this.label6.TabIndex = 10;
			this.label6.Text = "Scan Rate:";
			// 
			// tabPage2
			// 
			this.tabPage2.BackColor = System.Drawing.SystemColors.Control;
			this.tabPage2.Controls.Add(this.label8);
			this.tabPage2.Controls.Add(this.lb_Example);
			this.tabPage2.Controls.Add(this.label9);
			this.tabPage2.Controls.Add(this.lb_Explanation);
			this.tabPage2.Controls.Add(this.gb_Category);
			this.tabPage2.Controls.Add(this.gb_Functions);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(432, 223);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Advanced ";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(9, 192);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(50, 13);
			this.label8.TabIndex = 103;
			this.label8.Text = "Example:";
			// 
			// lb_Example
			// 
			this.lb_Example.AutoSize = true;
			this.lb_Example.Location = new System.Drawing.Point(75, 192);
			this.lb_Example.Name = "lb_Example";
			this.lb_Example.Size = new System.Drawing.Size(0, 13);
			this.lb_Example.TabIndex = 102;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(9, 156);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(63, 13);
			this.label9.TabIndex = 101;
			this.label9.Text = "Description:";
			// 
			// lb_Explanation
			// 
			this.lb_Explanation.Location = new System.Drawing.Point(75, 156);
			this.lb_Explanation.Name = "lb_Explanation";
			this.lb_Explanation.Size = new System.Drawing.Size(312, 30);
			this.lb_Explanation.TabIndex = 100;
			// 
			// tabPage3
			// 
			this.tabPage3.BackColor = System.Drawing.SystemColors.Control;
			this.tabPage3.Controls.Add(this.gb_Quality);
			this.tabPage3.Controls.Add(this.cb_DelayFirstCalculation);
			this.tabPage3.Controls.Add(this.nup_Delay);
			this.tabPage3.Controls.Add(this.cb_SetInitialValue);
			this.tabPage3.Controls.Add(this.tb_SetInitialValue);
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(432, 223);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Options";
			// 
			// lb_HelpDragDrop
			// 
			this.lb_HelpDragDrop.AllowDrop = true;
			this.lb_HelpDragDrop.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lb_HelpDragDrop.BackColor = System.Drawing.Color.White;
			this.lb_HelpDragDrop.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lb_HelpDragDrop.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lb_HelpDragDrop.Location = new System.Drawing.Point(13, 265);
			this.lb_HelpDragDrop.Name = "lb_HelpDragDrop";
			this.lb_HelpDragDrop.Size = new System.Drawing.Size(438, 18);
			this.lb_HelpDragDrop.TabIndex = 4;
			this.lb_HelpDragDrop.Text = "<Drag and Drop Real-time Items here>";
			this.lb_HelpDragDrop.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lb_HelpDragDrop.DragDrop += new System.Windows.Forms.DragEventHandler(this.dgv_Items_DragDrop);
			this.lb_HelpDragDrop.DragOver += new System.Windows.Forms.DragEventHandler(this.dgv_Items_DragOver);
			// 
			// lb_HelpEquation
			// 
			this.lb_HelpEquation.AllowDrop = true;
			this.lb_HelpEquation.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lb_HelpEquation.BackColor = System.Drawing.Color.White;
			this.lb_HelpEquation.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lb_HelpEquation.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lb_HelpEquation.Location = new System.Drawing.Point(13, 165);
			this.lb_HelpEquation.Name = "lb_HelpEquation";
			this.lb_HelpEquation.Size = new System.Drawing.Size(438, 18);
			this.lb_HelpEquation.TabIndex = 2;
			this.lb_HelpEquation.Text = "<Enter Calculation here>";
			this.lb_HelpEquation.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lb_HelpEquation.Click += new System.EventHandler(this.lb_HelpEquation_Click);
			// 
			// cb_CheckLastWrittenValue
			// 
			this.cb_CheckLastWrittenValue.AllowDrop = true;
			this.cb_CheckLastWrittenValue.AutoSize = true;
			this.cb_CheckLastWrittenValue.Checked = true;
			this.cb_CheckLastWrittenValue.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_CheckLastWrittenValue.Enabled = false;
			this.cb_CheckLastWrittenValue.Location = new System.Drawing.Point(230, 139);
			this.cb_CheckLastWrittenValue.Name = "cb_CheckLastWrittenValue";
			this.cb_CheckLastWrittenValue.Size = new System.Drawing.Size(155, 17);
			this.cb_CheckLastWrittenValue.TabIndex = 10;
			this.cb_CheckLastWrittenValue.Text = "Only write on value change";
			this.cb_CheckLastWrittenValue.UseVisualStyleBackColor = true;
			this.cb_CheckLastWrittenValue.Visible = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.cb_CheckLastWrittenValue);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.cmb_TimeFrameChoice);
			this.groupBox2.Controls.Add(this.tb_Name);
			this.groupBox2.Controls.Add(this.cmb_Type);
			this.groupBox2.Controls.Add(this.nup_Rate);
			this.groupBox2.Controls.Add(this.lb_TypeDescription);
			this.groupBox2.Controls.Add(this.tb_OutputItem);
			this.groupBox2.Controls.Add(this.cb_OutputItem);
			this.groupBox2.Location = new System.Drawing.Point(12, 7);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(440, 120);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Calculation Item:";
			// 
			// btn_ok
			// 
			this.btn_ok.AllowDrop = true;
			this.btn_ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_ok.Location = new System.Drawing.Point(301, 321);
			this.btn_ok.Name = "btn_ok";
			this.btn_ok.Size = new System.Drawing.Size(75, 23);
			this.btn_ok.TabIndex = 7;
			this.btn_ok.Text = "&OK";
			this.btn_ok.UseVisualStyleBackColor = true;
			this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
			// 
			// VirtualItemProperties
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(464, 357);
			this.Controls.Add(this.btn_ok);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.btn_Validate);
			this.Controls.Add(this.btn_Apply);
			this.Controls.Add(this.lb_HelpEquation);
			this.Controls.Add(this.lb_HelpDragDrop);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.btn_Details);
			this.Controls.Add(this.dgv_Items);
			this.Controls.Add(this.tb_Expression);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(4096, 4096);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(480, 396);
			this.Name = "VirtualItemProperties";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Properties";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.VirtualItemProperties_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragDrop);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.lb_TypeDescription_DragOver);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualItemProperties_KeyUp);
			this.MouseLeave += new System.EventHandler(this.VirtualItemProperties_MouseLeave);
			((System.ComponentModel.ISupportInitialize)(this.nup_Rate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgv_Items)).EndInit();
			this.cmsVirtualRightClick.ResumeLayout(false);
			this.gb_Quality.ResumeLayout(false);
			this.gb_Quality.PerformLayout();
			this.gb_Category.ResumeLayout(false);
			this.gb_Functions.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nup_Delay)).EndInit();
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_ChangeAmount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_TimePeriod)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_To)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_ScanRate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_From)).EndInit();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.tabPage3.ResumeLayout(false);
			this.tabPage3.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label lb_TypeDescription;
		private System.Windows.Forms.NumericUpDown nup_Rate;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tb_Name;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmb_Type;
		private System.Windows.Forms.Button btn_Validate;
		private System.Windows.Forms.Button btn_Apply;
		private System.Windows.Forms.TextBox tb_Expression;
		private System.Windows.Forms.Button btn_Details;
		private System.Windows.Forms.TextBox tb_SetInitialValue;
		private System.Windows.Forms.CheckBox cb_SetInitialValue;
		private System.Windows.Forms.DataGridView dgv_Items;
		private System.Windows.Forms.ComboBox cmb_TimeFrameChoice;
		private System.Windows.Forms.TextBox tb_OutputItem;
		private System.Windows.Forms.CheckBox cb_OutputItem;
		private System.Windows.Forms.GroupBox gb_Quality;
		private System.Windows.Forms.RadioButton rbtn_DoCalculate;
		private System.Windows.Forms.RadioButton rbtn_DoNotCalculate;
		private System.Windows.Forms.GroupBox gb_Category;
		private System.Windows.Forms.GroupBox gb_Functions;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.ListBox listBox2;
		private System.Windows.Forms.NumericUpDown nup_Delay;
		private System.Windows.Forms.CheckBox cb_DelayFirstCalculation;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cmb_Functions;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox tb_TimeInput;
		private System.Windows.Forms.RadioButton rbtn_ChangeAmount;
		private System.Windows.Forms.CheckBox cb_ChangeInput;
		private System.Windows.Forms.NumericUpDown nud_ChangeAmount;
		private System.Windows.Forms.TextBox tb_ChangeInput;
		private System.Windows.Forms.NumericUpDown nud_TimePeriod;
		private System.Windows.Forms.CheckBox cb_TimeInput;
		private System.Windows.Forms.RadioButton rbtn_TimePeriod;
		private System.Windows.Forms.CheckBox cb_ScanInput;
		private System.Windows.Forms.NumericUpDown nud_To;
		private System.Windows.Forms.TextBox tb_FromInput;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown nud_ScanRate;
		private System.Windows.Forms.TextBox tb_ToInput;
		private System.Windows.Forms.NumericUpDown nud_From;
		private System.Windows.Forms.TextBox tb_ScanInput;
		private System.Windows.Forms.CheckBox cb_FromInput;
		private System.Windows.Forms.CheckBox cb_ToInput;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.Label lb_HelpDragDrop;
		private System.Windows.Forms.Label lb_HelpEquation;
		private System.Windows.Forms.CheckBox cb_CheckLastWrittenValue;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.DataGridViewTextBoxColumn Path;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column_Computer;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column_Server;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column_Name;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label lb_Example;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label lb_Explanation;
		private System.Windows.Forms.ContextMenuStrip cmsVirtualRightClick;
		private System.Windows.Forms.ToolStripMenuItem TSMI_ItemValue;
		private System.Windows.Forms.ToolStripMenuItem TSMI_ItemQuality;
		private System.Windows.Forms.ToolStripMenuItem TSMI_ItemTimestamp;
		private System.Windows.Forms.ToolStripMenuItem TSMI_ItemValueChanged;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button btn_ok;
	}
}
