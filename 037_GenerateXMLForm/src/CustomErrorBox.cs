using System.Drawing;
using System.Windows.Forms;

namespace GenerateXMLForm
{
    /// <summary>
    /// The buttons an error box offers.
    /// </summary>
    public enum ErrorBoxResults
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
    }

    /// <summary>
    /// Modal error box: a picture (the error icon when none is given), the message and the
    /// buttons of its ErrorBoxResults; the button pressed is the DialogResult.
    /// </summary>
    public class CustomErrorBox : Form
    {
        private readonly PictureBox _picture = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(48, 48), Margin = new Padding(12) };
        private readonly Label _message = new Label { AutoSize = true, MaximumSize = new Size(360, 0), Margin = new Padding(6, 18, 12, 12) };
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(6) };

        public CustomErrorBox() : this("", "", null, ErrorBoxResults.OK)
        {
        }

        public CustomErrorBox(string title, string message, Bitmap image) : this(title, message, image, ErrorBoxResults.OK)
        {
        }

        public CustomErrorBox(string title, string message, Bitmap image, ErrorBoxResults results)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            MinimumSize = new Size(280, 0);

            _picture.Image = image ?? SystemIcons.Error.ToBitmap();
            Message = message;

            switch (results)
            {
                case ErrorBoxResults.OKCancel:
                    AddButtons(DialogResult.OK, DialogResult.Cancel);
                    break;
                case ErrorBoxResults.YesNo:
                    AddButtons(DialogResult.Yes, DialogResult.No);
                    break;
                case ErrorBoxResults.YesNoCancel:
                    AddButtons(DialogResult.Yes, DialogResult.No, DialogResult.Cancel);
                    break;
                default:
                    AddButtons(DialogResult.OK);
                    break;
            }

            FlowLayoutPanel body = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
            body.Controls.Add(_picture);
            body.Controls.Add(_message);
            Controls.Add(body);
            Controls.Add(_buttons);
        }

        public string Message
        {
            get { return _message.Text; }
            set { _message.Text = value; }
        }

        private void AddButtons(params DialogResult[] results)
        {
            // Right to left: the last button given sits at the right edge.
            for (int i = results.Length - 1; i >= 0; i--)
            {
                Button button = new Button { Text = results[i].ToString(), DialogResult = results[i] };
                _buttons.Controls.Add(button);
                if (i == 0)
                    AcceptButton = button;
            }
            CancelButton = (IButtonControl)_buttons.Controls[0];
        }
    }
}
