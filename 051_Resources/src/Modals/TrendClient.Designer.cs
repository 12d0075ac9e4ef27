using System.ComponentModel;
using System.Windows.Forms;
using Nevron.Chart.WinForm;

namespace Resources.Modals
{
    /// <summary>
    /// The designer field block of the trend window: the controls that InitializeComponent
    /// (TrendClient.Layout.cs) creates and lays out.
    /// </summary>
    public partial class TrendClient
    {
        private IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripMenuItem TSMI_SaveConfig;
        private ToolStripMenuItem settingsToolStripMenuItem1;
        private ToolStripMenuItem dataToolStripMenuItem;
        private ToolStripMenuItem zoomOutToolStripMenuItem;
        private ToolStripMenuItem autoScaleAxisToolStripMenuItem;
        private ToolStripMenuItem liveToolStripMenuItem;
        private TextBox tb_EndTime;
        private TextBox tb_WindowTime;
        private TextBox tb_StartTime;
        private DataGridView ItemDataGridView;
        private DataGridViewTextBoxColumn Col_Color;
        private DataGridViewTextBoxColumn Col_Name;
        private DataGridViewTextBoxColumn Col_RealTime;
        private DataGridViewTextBoxColumn Col_SelectedValue;
        private DataGridViewTextBoxColumn Col_SelectedTime;
        private ContextMenuStrip cms_RightClick;
        private ToolStripMenuItem DeleteToolStripMenuItem1;
        private ToolStripMenuItem PropertiesToolStripMenuItem;
        private ToolStripMenuItem maxValueToolStripMenuItem;
        private ToolStripMenuItem MergeMenuItem;
        private ToolStripMenuItem mergeAxisWithAboveTrendToolStripMenuItem;
        private ToolStripMenuItem moveUpToolStripMenuItem;
        private ToolStripMenuItem moveDownToolStripMenuItem;
        private System.Windows.Forms.Timer timer1;
        private NChartControl nChartControl1;
        private SplitContainer splitContainer1;
        private Panel TrendPanel;
        private Button btn_ZoomIN;
        private Button btn_ZoomOUT;
        private Panel ErrorPanel;
        private GroupBox groupBox1;
        private Button btn_Continue;
        private Button btn_Exit;
        private Label lb_Message;
        private CheckBox cb_RemoveRealTimeValues;

        /// <summary>
        /// Releases the designer's components with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
