using System.Windows.Forms;

namespace Modals
{
    /// <summary>Asks for one whole number, such as an update rate, starting at a default value.</summary>
    public class TextBoxForm : Form
    {
        private readonly NumericUpDown nud_Value = new NumericUpDown { Minimum = 0, Maximum = int.MaxValue, Width = 120 };

        public int Result => (int)nud_Value.Value;

        public TextBoxForm(string title, string prompt, int defaultvalue)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            nud_Value.Value = defaultvalue;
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
