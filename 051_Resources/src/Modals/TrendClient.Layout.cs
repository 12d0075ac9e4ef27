/*
 * Builds the trend window: a menu strip and a split container, with the chart above and time
 * boxes, zoom buttons and an item grid below. An error panel with Continue and Exit buttons fills
 * the same area. InitializeComponent hooks each control's events to handlers in the class and
 * holds layout until every control is added.
 */
using CommonInterfaces.Modals;
using Nevron.Chart;
using Nevron.Chart.WinForm;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Resources.Modals
{
  /// <inheritdoc />
  /// <summary>
  /// Trend.
  /// </summary>
  public partial class TrendClient : Form, IXmlSerializable
    {
    /// <summary>
    /// Needs exactly three two-digit groups, then any one character and three digits, so the window
    /// box's default "00:00:00:000" matches.
    /// </summary>
    private static readonly Regex boxNumberRegex = new Regex("^[0-9][0-9]:[0-9][0-9]:[0-9][0-9].[0-9][0-9][0-9]$");

    #region Definitions

    public delegate bool delboolItemChart(EItem titem, NCartesianChart PreMadeChart, TrendValue savedvalue);

    public delegate void delvoidCustomProgressBar(CustomProgressBar o);

    public delegate void delvoidCustomProgressBarstring(CustomProgressBar o, string sValue);

    public delegate void delvoidDateTime(DateTime o);

    public delegate void delvoidDateTimeDateTime(DateTime s, DateTime e);

    public delegate void delvoidTrendValue(TrendValue t);

    public delegate void delvoidTrendValueObject(TrendValue t, object o);

    public delegate void delvoidbool(bool b);

    public delegate void delvoidint(int key);

    public delegate void delvoidstring(string s);

    public delegate void delvoidstringboolbool(string sMessage, bool bContinue);

    public delegate void delvoidvoid();

    #endregion

    /// <summary>
    /// timer1 starts enabled, so its Tick handler can run as soon as the form is built.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      var resources = new ComponentResourceManager(typeof(TrendClient));
      menuStrip1 = new MenuStrip();
      settingsToolStripMenuItem = new ToolStripMenuItem();
      TSMI_SaveConfig = new ToolStripMenuItem();
      settingsToolStripMenuItem1 = new ToolStripMenuItem();
      dataToolStripMenuItem = new ToolStripMenuItem();
      zoomOutToolStripMenuItem = new ToolStripMenuItem();
      autoScaleAxisToolStripMenuItem = new ToolStripMenuItem();
      liveToolStripMenuItem = new ToolStripMenuItem();
      tb_EndTime = new TextBox();
      tb_WindowTime = new TextBox();
      tb_StartTime = new TextBox();
      ItemDataGridView = new DataGridView();
      Col_Color = new DataGridViewTextBoxColumn();
      Col_Name = new DataGridViewTextBoxColumn();
      Col_RealTime = new DataGridViewTextBoxColumn();
      Col_SelectedValue = new DataGridViewTextBoxColumn();
      Col_SelectedTime = new DataGridViewTextBoxColumn();
      cms_RightClick = new ContextMenuStrip(components);
      DeleteToolStripMenuItem1 = new ToolStripMenuItem();
      PropertiesToolStripMenuItem = new ToolStripMenuItem();
      maxValueToolStripMenuItem = new ToolStripMenuItem();
      MergeMenuItem = new ToolStripMenuItem();
      mergeAxisWithAboveTrendToolStripMenuItem = new ToolStripMenuItem();
      moveUpToolStripMenuItem = new ToolStripMenuItem();
      moveDownToolStripMenuItem = new ToolStripMenuItem();
      timer1 = new Timer(components);
      nChartControl1 = new NChartControl();
      splitContainer1 = new SplitContainer();
      TrendPanel = new Panel();
      btn_ZoomIN = new Button();
      btn_ZoomOUT = new Button();
      ErrorPanel = new Panel();
      groupBox1 = new GroupBox();
      btn_Continue = new Button();
      btn_Exit = new Button();
      lb_Message = new Label();
      cb_RemoveRealTimeValues = new CheckBox();
      menuStrip1.SuspendLayout();
      ((ISupportInitialize)ItemDataGridView).BeginInit();
      cms_RightClick.SuspendLayout();
      splitContainer1.Panel1.SuspendLayout();
      splitContainer1.Panel2.SuspendLayout();
      splitContainer1.SuspendLayout();
      TrendPanel.SuspendLayout();
      ErrorPanel.SuspendLayout();
      groupBox1.SuspendLayout();
      SuspendLayout();
      // 
      // menuStrip1
      // 
      menuStrip1.Items.AddRange(new ToolStripItem[]
      {
        settingsToolStripMenuItem, autoScaleAxisToolStripMenuItem, dataToolStripMenuItem, zoomOutToolStripMenuItem, liveToolStripMenuItem
      });
      menuStrip1.Location = new Point(0, 0);
      menuStrip1.Name = "menuStrip1";
      menuStrip1.Size = new Size(853, 24);
      menuStrip1.TabIndex = 0;
      menuStrip1.Text = "menuStrip1";
      // 
      // settingsToolStripMenuItem
      // 
      settingsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { TSMI_SaveConfig, settingsToolStripMenuItem1 });
      settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
      settingsToolStripMenuItem.Size = new Size(37, 20);
      settingsToolStripMenuItem.Text = "File";
      // 
      // TSMI_SaveConfig
      // 
      TSMI_SaveConfig.Name = "TSMI_SaveConfig";
      TSMI_SaveConfig.Size = new Size(116, 22);
      TSMI_SaveConfig.Text = "&Save";
      TSMI_SaveConfig.Click += toolStripMenuItem1_Click_1;
      // 
      // settingsToolStripMenuItem1
      // 
      settingsToolStripMenuItem1.Name = "settingsToolStripMenuItem1";
      settingsToolStripMenuItem1.Size = new Size(116, 22);
      settingsToolStripMenuItem1.Text = "S&ettings";
      settingsToolStripMenuItem1.Click += settingsToolStripMenuItem_Click;
      // 
      // dataToolStripMenuItem
      // 
      dataToolStripMenuItem.Name = "dataToolStripMenuItem";
      dataToolStripMenuItem.Size = new Size(88, 20);
      dataToolStripMenuItem.Text = "&Request Data";
      dataToolStripMenuItem.Visible = false;
      dataToolStripMenuItem.Click += requestNewDataToolStripMenuItem_Click;
      // 
      // zoomOutToolStripMenuItem
      // 
      zoomOutToolStripMenuItem.Name = "zoomOutToolStripMenuItem";
      zoomOutToolStripMenuItem.Size = new Size(72, 20);
      zoomOutToolStripMenuItem.Text = "Zoom out";
      zoomOutToolStripMenuItem.Visible = false;
      zoomOutToolStripMenuItem.Click += zoomOutToolStripMenuItem_Click;
      // 
      // autoScaleAxisToolStripMenuItem
      // 
      autoScaleAxisToolStripMenuItem.Name = "autoScaleAxisToolStripMenuItem";
      autoScaleAxisToolStripMenuItem.Size = new Size(97, 20);
      autoScaleAxisToolStripMenuItem.Text = "Auto scale axis";
      autoScaleAxisToolStripMenuItem.Click += autoScaleAxisToolStripMenuItem_Click;
      // 
      // liveToolStripMenuItem
      // 
      liveToolStripMenuItem.Checked = true;
      liveToolStripMenuItem.CheckOnClick = true;
      liveToolStripMenuItem.CheckState = CheckState.Checked;
      liveToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
      liveToolStripMenuItem.Name = "liveToolStripMenuItem";
      liveToolStripMenuItem.Size = new Size(89, 20);
      liveToolStripMenuItem.Text = "Start Updates";
      liveToolStripMenuItem.Click += liveToolStripMenuItem_Click;
      // 
      // tb_EndTime
      // 
      tb_EndTime.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      tb_EndTime.Enabled = false;
      tb_EndTime.Location = new Point(690, 5);
      tb_EndTime.Name = "tb_EndTime";
      tb_EndTime.Size = new Size(154, 20);
      tb_EndTime.TabIndex = 4;
      tb_EndTime.Text = "00:00:00:00";
      // 
      // tb_WindowTime
      // 
      tb_WindowTime.Anchor = AnchorStyles.Top;
      tb_WindowTime.Location = new Point(392, 5);
      tb_WindowTime.Name = "tb_WindowTime";
      tb_WindowTime.Size = new Size(71, 20);
      tb_WindowTime.TabIndex = 3;
      tb_WindowTime.Text = "00:00:00:000";
      tb_WindowTime.TextChanged += tb_WindowTime_TextChanged;
      tb_WindowTime.KeyUp += tb_WindowTime_KeyUp;
      tb_WindowTime.Leave += tb_WindowTime_Leave;
      // 
      // tb_StartTime
      // 
      tb_StartTime.Enabled = false;
      tb_StartTime.Location = new Point(3, 5);
      tb_StartTime.Name = "tb_StartTime";
      tb_StartTime.Size = new Size(154, 20);
      tb_StartTime.TabIndex = 2;
      tb_StartTime.Text = "00:00:00:00";
      // 
      // ItemDataGridView
      // 
      ItemDataGridView.AllowUserToAddRows = false;
      ItemDataGridView.AllowUserToDeleteRows = false;
      ItemDataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      ItemDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
      ItemDataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
      ItemDataGridView.BackgroundColor = Color.White;
      ItemDataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
      ItemDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      ItemDataGridView.Columns.AddRange(new DataGridViewColumn[]
      {
        Col_Color, Col_Name, Col_RealTime, Col_SelectedValue, Col_SelectedTime
      });
      ItemDataGridView.ContextMenuStrip = cms_RightClick;
      ItemDataGridView.Location = new Point(0, 31);
      ItemDataGridView.Name = "ItemDataGridView";
      ItemDataGridView.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
      ItemDataGridView.RowHeadersWidth = 4;
      ItemDataGridView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
      ItemDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      ItemDataGridView.Size = new Size(853, 39);
      ItemDataGridView.TabIndex = 1;
      ItemDataGridView.CellClick += ItemDataGridView_CellClick;
      ItemDataGridView.CellLeave += ItemDataGridView_CellLeave;
      ItemDataGridView.SelectionChanged += ItemDataGridView_SelectionChanged;
      ItemDataGridView.MouseDown += ItemDataGridView_MouseDown;
      // 
      // Col_Color
      // 
      Col_Color.FillWeight = 30F;
      Col_Color.HeaderText = "Color";
      Col_Color.Name = "Col_Color";
      Col_Color.ReadOnly = true;
      Col_Color.Resizable = DataGridViewTriState.False;
      Col_Color.SortMode = DataGridViewColumnSortMode.NotSortable;
      // 
      // Col_Name
      // 
      Col_Name.HeaderText = "Item Name";
      Col_Name.Name = "Col_Name";
      Col_Name.ReadOnly = true;
      // 
      // Col_RealTime
      // 
      Col_RealTime.HeaderText = "Real-time value";
      Col_RealTime.Name = "Col_RealTime";
      Col_RealTime.ReadOnly = true;
      // 
      // Col_SelectedValue
      // 
      Col_SelectedValue.HeaderText = "Cursor Value";
      Col_SelectedValue.Name = "Col_SelectedValue";
      Col_SelectedValue.ReadOnly = true;
      // 
      // Col_SelectedTime
      // 
      Col_SelectedTime.HeaderText = "Cursor Time";
      Col_SelectedTime.Name = "Col_SelectedTime";
      Col_SelectedTime.ReadOnly = true;
      // 
      // cms_RightClick
      // 
      cms_RightClick.Items.AddRange(new ToolStripItem[]
      {
        DeleteToolStripMenuItem1, PropertiesToolStripMenuItem, maxValueToolStripMenuItem, MergeMenuItem,
        mergeAxisWithAboveTrendToolStripMenuItem, moveUpToolStripMenuItem, moveDownToolStripMenuItem
      });
      cms_RightClick.Name = "cms_RightClick";
      cms_RightClick.Size = new Size(224, 158);
      cms_RightClick.Opening += cms_RightClick_Opening;
      // 
      // DeleteToolStripMenuItem1
      // 
      DeleteToolStripMenuItem1.Name = "DeleteToolStripMenuItem1";
      DeleteToolStripMenuItem1.Size = new Size(223, 22);
      DeleteToolStripMenuItem1.Text = "&Delete";
      DeleteToolStripMenuItem1.Click += toolStripMenuItem1_Click;
      // 
      // PropertiesToolStripMenuItem
      // 
      PropertiesToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
      PropertiesToolStripMenuItem.Name = "PropertiesToolStripMenuItem";
      PropertiesToolStripMenuItem.Size = new Size(223, 22);
      PropertiesToolStripMenuItem.Text = "&Properties";
      PropertiesToolStripMenuItem.Click += propertiesToolStripMenuItem_Click;
      // 
      // maxValueToolStripMenuItem
      // 
      maxValueToolStripMenuItem.Name = "maxValueToolStripMenuItem";
      maxValueToolStripMenuItem.Size = new Size(223, 22);
      maxValueToolStripMenuItem.Text = "&Minimum - Maximum";
      maxValueToolStripMenuItem.Click += maxValueToolStripMenuItem_Click;
      // 
      // MergeMenuItem
      // 
      MergeMenuItem.Name = "MergeMenuItem";
      MergeMenuItem.Size = new Size(223, 22);
      MergeMenuItem.Text = "Merge trends";
      MergeMenuItem.Click += MergeMenuItem_Click;
      // 
      // mergeAxisWithAboveTrendToolStripMenuItem
      // 
      mergeAxisWithAboveTrendToolStripMenuItem.Name = "mergeAxisWithAboveTrendToolStripMenuItem";
      mergeAxisWithAboveTrendToolStripMenuItem.Size = new Size(223, 22);
      mergeAxisWithAboveTrendToolStripMenuItem.Text = "Merge axis with above trend";
      mergeAxisWithAboveTrendToolStripMenuItem.Click += mergeAxisWithAboveTrendToolStripMenuItem_Click;
      // 
      // moveUpToolStripMenuItem
      // 
      moveUpToolStripMenuItem.Name = "moveUpToolStripMenuItem";
      moveUpToolStripMenuItem.Size = new Size(223, 22);
      moveUpToolStripMenuItem.Text = "Move Up";
      moveUpToolStripMenuItem.Click += moveUpToolStripMenuItem_Click;
      // 
      // moveDownToolStripMenuItem
      // 
      moveDownToolStripMenuItem.Name = "moveDownToolStripMenuItem";
      moveDownToolStripMenuItem.Size = new Size(223, 22);
      moveDownToolStripMenuItem.Text = "Move Down";
      moveDownToolStripMenuItem.Click += moveDownToolStripMenuItem_Click;
      // 
      // timer1
      // 
      timer1.Enabled = true;
      timer1.Tick += timer1_Tick;
      // 
      // nChartControl1
      // 
      nChartControl1.AllowDrop = true;
      nChartControl1.AutoRefresh = false;
      nChartControl1.BackColor = SystemColors.Control;
      nChartControl1.Dock = DockStyle.Fill;
      nChartControl1.InputKeys = new Keys[0];
      nChartControl1.Location = new Point(0, 0);
      nChartControl1.Name = "nChartControl1";
      nChartControl1.Size = new Size(853, 349);
      nChartControl1.State = (NState)resources.GetObject("nChartControl1.State");
      nChartControl1.TabIndex = 0;
      nChartControl1.Text = "nChartControl2";
      nChartControl1.DragDrop += nChartControl1_DragDrop;
      nChartControl1.DragOver += nChartControl1_DragOver;
      nChartControl1.MouseClick += nChartControl1_MouseClick;
      nChartControl1.MouseDown += nChartControl1_MouseDown;
      nChartControl1.MouseMove += nChartControl1_MouseMove;
      nChartControl1.MouseUp += nChartControl1_MouseUp;
      nChartControl1.MouseWheel += NChartControl1_MouseWheel;
      // 
      // splitContainer1
      // 
      splitContainer1.Dock = DockStyle.Fill;
      splitContainer1.Location = new Point(0, 24);
      splitContainer1.Name = "splitContainer1";
      splitContainer1.Orientation = Orientation.Horizontal;
      splitContainer1.Panel1.Controls.Add(TrendPanel);
      splitContainer1.Panel1.Resize += Trend_Resize;
      splitContainer1.Panel2.Controls.Add(btn_ZoomIN);
      splitContainer1.Panel2.Controls.Add(btn_ZoomOUT);
      splitContainer1.Panel2.Controls.Add(tb_WindowTime);
      splitContainer1.Panel2.Controls.Add(ItemDataGridView);
      splitContainer1.Panel2.Controls.Add(tb_EndTime);
      splitContainer1.Panel2.Controls.Add(tb_StartTime);
      splitContainer1.Size = new Size(853, 426);
      splitContainer1.SplitterDistance = 349;
      splitContainer1.TabIndex = 5;
      splitContainer1.SplitterMoved += splitContainer1_SplitterMoved;
      // 
      // TrendPanel
      // 
      TrendPanel.Controls.Add(nChartControl1);
      TrendPanel.Dock = DockStyle.Fill;
      TrendPanel.Location = new Point(0, 0);
      TrendPanel.Name = "TrendPanel";
      TrendPanel.Size = new Size(853, 349);
      TrendPanel.TabIndex = 1;
      // 
      // btn_ZoomIN
      // 
      btn_ZoomIN.Anchor = AnchorStyles.Top;
      btn_ZoomIN.Location = new Point(469, 4);
      btn_ZoomIN.Name = "btn_ZoomIN";
      btn_ZoomIN.Size = new Size(75, 23);
      btn_ZoomIN.TabIndex = 6;
      btn_ZoomIN.Text = "Zoom IN";
      btn_ZoomIN.UseVisualStyleBackColor = true;
      btn_ZoomIN.Visible = false;
      btn_ZoomIN.Click += btn_ZoomIN_Click;
      // 
      // btn_ZoomOUT
      // 
      btn_ZoomOUT.Anchor = AnchorStyles.Top;
      btn_ZoomOUT.Location = new Point(311, 4);
      btn_ZoomOUT.Name = "btn_ZoomOUT";
      btn_ZoomOUT.Size = new Size(75, 23);
      btn_ZoomOUT.TabIndex = 5;
      btn_ZoomOUT.Text = "Zoom &OUT";
      btn_ZoomOUT.UseVisualStyleBackColor = true;
      btn_ZoomOUT.Visible = false;
      btn_ZoomOUT.Click += btn_ZoomOUT_Click;
      // 
      // ErrorPanel
      // 
      ErrorPanel.Controls.Add(groupBox1);
      ErrorPanel.Dock = DockStyle.Fill;
      ErrorPanel.Location = new Point(0, 24);
      ErrorPanel.Name = "ErrorPanel";
      ErrorPanel.Size = new Size(853, 426);
      ErrorPanel.TabIndex = 1;
      // 
      // groupBox1
      // 
      groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      groupBox1.Controls.Add(btn_Continue);
      groupBox1.Controls.Add(btn_Exit);
      groupBox1.Controls.Add(lb_Message);
      groupBox1.Location = new Point(169, 144);
      groupBox1.Name = "groupBox1";
      groupBox1.Size = new Size(531, 165);
      groupBox1.TabIndex = 0;
      groupBox1.TabStop = false;
      groupBox1.Text = "Error";
      // 
      // btn_Continue
      // 
      btn_Continue.Location = new Point(340, 118);
      btn_Continue.Name = "btn_Continue";
      btn_Continue.Size = new Size(75, 23);
      btn_Continue.TabIndex = 2;
      btn_Continue.Text = "&Continue";
      btn_Continue.UseVisualStyleBackColor = true;
      btn_Continue.Click += btn_Continue_Click;
      // 
      // btn_Exit
      // 
      btn_Exit.Location = new Point(428, 118);
      btn_Exit.Name = "btn_Exit";
      btn_Exit.Size = new Size(75, 23);
      btn_Exit.TabIndex = 1;
      btn_Exit.Text = "&Exit";
      btn_Exit.UseVisualStyleBackColor = true;
      btn_Exit.Click += btn_Exit_Click;
      // 
      // lb_Message
      // 
      lb_Message.Location = new Point(41, 44);
      lb_Message.Name = "lb_Message";
      lb_Message.Size = new Size(452, 71);
      lb_Message.TabIndex = 0;
      // 
      // cb_RemoveRealTimeValues
      // 
      cb_RemoveRealTimeValues.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      cb_RemoveRealTimeValues.AutoSize = true;
      cb_RemoveRealTimeValues.Checked = true;
      cb_RemoveRealTimeValues.CheckState = CheckState.Checked;
      cb_RemoveRealTimeValues.Location = new Point(691, 3);
      cb_RemoveRealTimeValues.Name = "cb_RemoveRealTimeValues";
      cb_RemoveRealTimeValues.Size = new Size(158, 17);
      cb_RemoveRealTimeValues.TabIndex = 6;
      cb_RemoveRealTimeValues.Text = "Remove data past start time";
      cb_RemoveRealTimeValues.UseVisualStyleBackColor = true;
      // 
      // TrendClient
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(853, 450);
      Controls.Add(cb_RemoveRealTimeValues);
      Controls.Add(splitContainer1);
      Controls.Add(ErrorPanel);
      Controls.Add(menuStrip1);
      Icon = (Icon)resources.GetObject("$this.Icon");
      MainMenuStrip = menuStrip1;
      Name = "TrendClient";
      StartPosition = FormStartPosition.CenterScreen;
      Text = "Trend";
      FormClosing += Trend_FormClosing;
      Shown += Trend_Shown;
      LocationChanged += Trend_LocationChanged;
      Resize += Trend_Resize;
      menuStrip1.ResumeLayout(false);
      menuStrip1.PerformLayout();
      ((ISupportInitialize)ItemDataGridView).EndInit();
      cms_RightClick.ResumeLayout(false);
      splitContainer1.Panel1.ResumeLayout(false);
      splitContainer1.Panel2.ResumeLayout(false);
      splitContainer1.Panel2.PerformLayout();
      splitContainer1.ResumeLayout(false);
      TrendPanel.ResumeLayout(false);
      ErrorPanel.ResumeLayout(false);
      groupBox1.ResumeLayout(false);
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
