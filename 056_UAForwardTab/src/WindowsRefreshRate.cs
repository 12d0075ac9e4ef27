using System.Windows.Forms;

namespace UAForwardTab
{
    /// <summary>Asks for the refresh interval of the window in milliseconds, with a help text on what it changes.</summary>
    public class WindowsRefreshRate : Form
    {
        private readonly NumericUpDown nud_Value = new NumericUpDown { Minimum = 100, Maximum = int.MaxValue, Increment = 100, Width = 120 };

        public int Result => (int)nud_Value.Value;

        public WindowsRefreshRate(string title, string helptext, int interval)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            nud_Value.Value = interval < nud_Value.Minimum ? nud_Value.Minimum : interval;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            AcceptButton = ok;
            CancelButton = cancel;
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            var buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            layout.Controls.AddRange(new Control[] { new Label { Text = helptext, AutoSize = true }, new Label { Text = "Refresh rate (ms)", AutoSize = true }, nud_Value, buttons });
            Controls.Add(layout);
        }
    }
}
