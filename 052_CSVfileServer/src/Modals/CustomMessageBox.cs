using System.Drawing;
using System.Windows.Forms;

namespace CSVfileServer.Modals
{
    /// <summary>
    /// The save prompt: the message with Yes, No and Cancel; the button pressed is the
    /// DialogResult.
    /// </summary>
    public class CustomMessageBox : Form
    {
        private readonly Label _message = new Label { AutoSize = true, MaximumSize = new Size(360, 0), Margin = new Padding(12, 18, 12, 12) };

        public CustomMessageBox()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            MinimumSize = new Size(300, 0);

            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(6) };
            Button cancel = new Button { Text = "&Cancel", DialogResult = DialogResult.Cancel };
            Button no = new Button { Text = "&No", DialogResult = DialogResult.No };
            Button yes = new Button { Text = "&Yes", DialogResult = DialogResult.Yes };
            buttons.Controls.AddRange(new Control[] { cancel, no, yes });
            AcceptButton = yes;
            CancelButton = cancel;

            Controls.Add(_message);
            Controls.Add(buttons);
        }

        public string Message
        {
            get { return _message.Text; }
            set { _message.Text = value; }
        }
    }
}
