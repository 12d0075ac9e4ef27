using System;
using System.Drawing;
using System.Windows.Forms;

namespace Resources.Modals.TrendOptions
{
    /// <summary>
    /// The properties dialog of one trend line: colour, update rate, stepped or straight line,
    /// points shown, the vertical axis range (or auto size) and the axis band (percent of the
    /// chart height). The trend window reads the chosen values back after OK.
    /// </summary>
    public class LineProperties : Form
    {
        private readonly Button btn_Color = new Button { Text = "Colour...", Width = 90 };
        private readonly Panel pnl_Color = new Panel { Width = 40, Height = 23, BorderStyle = BorderStyle.FixedSingle };
        private readonly NumericUpDown nud_UpdateRate = new NumericUpDown { Minimum = 1, Maximum = 3600000, Increment = 100, Width = 100 };
        private readonly CheckBox cb_Stepped = new CheckBox { Text = "Stepped line", AutoSize = true };
        private readonly CheckBox cb_ShowPoints = new CheckBox { Text = "Show points", AutoSize = true };
        private readonly CheckBox cb_Autosize = new CheckBox { Text = "Auto size the axis", AutoSize = true };
        private readonly NumericUpDown nud_YMin = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 3, Width = 100 };
        private readonly NumericUpDown nud_YMax = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 3, Width = 100 };
        private readonly NumericUpDown nud_Begin = new NumericUpDown { Minimum = 0, Maximum = 100, DecimalPlaces = 1, Width = 100 };
        private readonly NumericUpDown nud_End = new NumericUpDown { Minimum = 0, Maximum = 100, DecimalPlaces = 1, Width = 100 };

        public Color pColor { get; private set; }
        public int pUpdateRate => (int)nud_UpdateRate.Value;
        public bool pStepped => cb_Stepped.Checked;
        public bool pShowPoints => cb_ShowPoints.Checked;
        public bool pAutosize => cb_Autosize.Checked;
        public decimal pYMin => nud_YMin.Value;
        public decimal pYMax => nud_YMax.Value;
        public decimal pBegin => nud_Begin.Value;
        public decimal pEnd => nud_End.Value;

        public LineProperties()
        {
            Text = "Line Properties";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
            var colour = new FlowLayoutPanel { AutoSize = true };
            colour.Controls.Add(pnl_Color);
            colour.Controls.Add(btn_Color);
            AddRow(layout, "Colour", colour);
            AddRow(layout, "Update rate (ms)", nud_UpdateRate);
            AddRow(layout, "", cb_Stepped);
            AddRow(layout, "", cb_ShowPoints);
            AddRow(layout, "", cb_Autosize);
            AddRow(layout, "Axis minimum", nud_YMin);
            AddRow(layout, "Axis maximum", nud_YMax);
            AddRow(layout, "Axis begin (%)", nud_Begin);
            AddRow(layout, "Axis end (%)", nud_End);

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

            btn_Color.Click += btn_Color_Click;
            cb_Autosize.CheckedChanged += (s, e) => { nud_YMin.Enabled = nud_YMax.Enabled = !cb_Autosize.Checked; };
            ok.Click += ok_Click;
        }

        private static void AddRow(TableLayoutPanel layout, string label, Control control)
        {
            layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            layout.Controls.Add(control);
        }

        /// <summary>
        /// Fills the dialog from the line's current settings.
        /// </summary>
        public void LoadProperties(TrendValue trend)
        {
            pColor = trend.Settings.LineColor;
            pnl_Color.BackColor = pColor;
            if (trend.m_Item != null && trend.m_Item.Properties.UpdateRate > 0)
                nud_UpdateRate.Value = Math.Min(nud_UpdateRate.Maximum, trend.m_Item.Properties.UpdateRate);
            cb_Stepped.Checked = trend.Settings.bStepLine;
            cb_ShowPoints.Checked = trend.Settings.bShowPoints;
            cb_Autosize.Checked = !trend.Settings.bSetAxis;
            nud_YMin.Value = (decimal)trend.Settings.iAxisMin;
            nud_YMax.Value = (decimal)trend.Settings.iAxisMax;
            nud_Begin.Value = (decimal)Math.Max(0f, Math.Min(100f, trend.Settings.AnchorBeginPercent));
            nud_End.Value = (decimal)Math.Max(0f, Math.Min(100f, trend.Settings.AnchorEndPercent));
            nud_YMin.Enabled = nud_YMax.Enabled = !cb_Autosize.Checked;
        }

        private void btn_Color_Click(object sender, EventArgs e)
        {
            using (ColorDialog dialog = new ColorDialog { Color = pColor })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    pColor = dialog.Color;
                    pnl_Color.BackColor = pColor;
                }
            }
        }

        private void ok_Click(object sender, EventArgs e)
        {
            if (!cb_Autosize.Checked && nud_YMin.Value >= nud_YMax.Value)
            {
                MessageBox.Show(this, "The axis minimum must be below the maximum.", Text);
                DialogResult = DialogResult.None;
            }
            else if (nud_Begin.Value > nud_End.Value)
            {
                MessageBox.Show(this, "The axis begin must not be above the axis end.", Text);
                DialogResult = DialogResult.None;
            }
        }
    }
}
