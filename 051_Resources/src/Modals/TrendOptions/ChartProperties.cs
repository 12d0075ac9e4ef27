using System.Windows.Forms;
using Nevron.Chart;

namespace Resources.Modals.TrendOptions
{
    /// <summary>
    /// The properties dialog of one chart of the trend window: its name and whether it is drawn
    /// in 3D. The trend window reads the name back after OK.
    /// </summary>
    public class ChartProperties : Form
    {
        private readonly TextBox tb_Name = new TextBox { Width = 200 };
        private readonly CheckBox cb_3D = new CheckBox { Text = "3D view", AutoSize = true };
        private NChart m_Chart;

        public string pName => tb_Name.Text;

        public ChartProperties()
        {
            Text = "Chart Properties";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
            layout.Controls.Add(new Label { Text = "Name", AutoSize = true, Anchor = AnchorStyles.Left });
            layout.Controls.Add(tb_Name);
            layout.Controls.Add(new Label());
            layout.Controls.Add(cb_3D);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            layout.Controls.Add(buttons);
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = cancel;
            ok.Click += (s, e) => { if (m_Chart != null) m_Chart.Enable3D = cb_3D.Checked; };
        }

        /// <summary>
        /// Fills the dialog from the chart; its Tag holds the chart's name.
        /// </summary>
        public void LoadChart(NChart chart)
        {
            m_Chart = chart;
            tb_Name.Text = chart?.Tag?.ToString() ?? "";
            cb_3D.Checked = chart != null && chart.Enable3D;
        }
    }
}
