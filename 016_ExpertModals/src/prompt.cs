/*
 * Shows a modal dialog for entering one line of text. The ShowDialog overloads chain down to the
 * five-argument one, which builds the form and its controls. It returns the entered text when OK
 * closes the dialog, and an empty string otherwise. The text box is kept in a static field, so
 * Text reads the box from the most recent dialog and returns null before any dialog has been
 * shown.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ExpertModals
{
    /// <summary>
    /// A modal dialog with larger-than-necessary text box (Windows API)
    /// </summary>
    public static class Prompt
    {
        static TextBox textBox;
        
        public static string Text
        {
            get
            {
                return textBox?.Text;
            }
            set
            {
            }
        }

        /// <summary>
        /// Centers the child on the parent. For example, a parent at (100,100) sized 800x600 and a
        /// 760x126 child give X = 100+400-380 = 120 and Y = 100+300-63 = 337.
        /// </summary>
        private static Point GetCenterPoint(Form parent, Form child)
        {
            var screenLocation = parent.Location;
            var targetSize = child.Size;

            int iCenterX = screenLocation.X + parent.Width / 2 - targetSize.Width / 2;
            int iCenterY = screenLocation.Y + parent.Height / 2 - targetSize.Height / 2;

            Point toret = new Point(iCenterX, iCenterY);
            return toret;
        }

        public static string ShowDialog(Form parent, string text, string caption)
        {
            return ShowDialog(parent, text, caption, string.Empty);
        }

        public static string ShowDialog(Form parent, string text, string caption, string value)
        {
            return ShowDialog(parent, text, caption, value, true);
        }

        public static string ShowDialog(Form parent, string text, string caption, string value, bool dynamic_length)
        {
            // Positions below are offset by prompt.Width - 448, which is 312 at this width. That
            // makes the text box 408+312 = 720 wide and places the button at 345+312 = 657, so
            // both right edges line up at 732.
            Form prompt = new Form()
            {
                Height = 126,
                Width = 760,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = caption,
                StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false,
                MaximizeBox = false
            };
            try
            {
                textBox = new TextBox();
                Label textLabel = new Label();
                Button confirmation = new Button();
                

                textBox = textBox ?? new TextBox();
                textBox.Location = new Point(12, 26);
                textBox.Name = "textBox1";
                textBox.Size = new Size((408 + (prompt.Width - 448)), 20);
                textBox.TabIndex = 0;
                textBox.Text = value;

                // 
                // label1
                // 
                textLabel.AutoSize = true;
                textLabel.Location = new Point(12, 9);
                textLabel.Name = "label1";
                textLabel.Size = new Size(35, 13);
                textLabel.TabIndex = 1;
                textLabel.Text = text;
                // 
                // button1
                // 
                confirmation.Location = new Point(345 + (prompt.Width - 448), 52);
                confirmation.Name = "button1";
                confirmation.Size = new Size(75, 23);
                confirmation.TabIndex = 2;
                confirmation.Text = "&OK";
                confirmation.UseVisualStyleBackColor = true;
                // Clicking the button sets the result to OK and closes the form. Setting
                // AcceptButton lets Enter do the same.
                confirmation.DialogResult = DialogResult.OK;
                confirmation.Click += (sender, e) => { prompt.Close(); };

                prompt.Controls.Add(textBox);
                prompt.Controls.Add(confirmation);
                prompt.Controls.Add(textLabel);
                prompt.AcceptButton = confirmation;

                // Closing through the title bar gives a result other than OK, so the method
                // returns an empty string.
                return prompt.ShowDialog() == DialogResult.OK ? textBox.Text : "";
            }
            finally
            {
                // Disposing the form also disposes its controls, on every path, including when
                // building them throws.
                if (prompt != null) prompt.Dispose();
            }
        }
    }
}
