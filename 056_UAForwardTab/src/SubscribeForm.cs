using System.Windows.Forms;

namespace UAForwardTab
{
    /// <summary>Asks for the maximum data update rate of items in milliseconds, starting at their current rate.</summary>
    public class SubscribeForm : Form
    {
        private readonly NumericUpDown nud_Value = new NumericUpDown { Minimum = 0, Maximum = int.MaxValue, Width = 120 };

        public int Result => (int)nud_Value.Value;

        public SubscribeForm(string title, string prompt, int updaterate)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            nud_Value.Value = updaterate < 0 ? 0 : updaterate;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            AcceptButton = ok;
            CancelButton = cancel;
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            var buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            layout.Controls.AddRange(new Control[] { new Label { Text = prompt, AutoSize = true }, nud_Value, buttons });
            Controls.Add(layout);
        }
    }
}
