using System;
using System.Drawing;
using System.Windows.Forms;

namespace OPCExpert
{
	/// <summary>
	/// A warning with OK and Cancel and a "Show this warning again" box. Show returns the button
	/// pressed; bWarn holds the box's state afterwards (false once the operator turns the warning
	/// off).
	/// </summary>
	public class MessageBoxChecker : Form
	{
		public bool bWarn { get { return cb_Warn.Checked; } }

		private readonly Label lb_Message;
		private readonly PictureBox pb_Icon;
		private readonly CheckBox cb_Warn;

		public MessageBoxChecker()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(440, 170);

			pb_Icon = new PictureBox { Location = new Point(12, 12), Size = new Size(32, 32) };
			lb_Message = new Label { Location = new Point(56, 12), Size = new Size(372, 100) };
			cb_Warn = new CheckBox { Text = "Show this warning again", Location = new Point(12, 138), AutoSize = true, Checked = true };
			var btn_Ok = new Button { Text = "OK", Location = new Point(272, 135), Size = new Size(75, 25), DialogResult = DialogResult.OK };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(353, 135), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { pb_Icon, lb_Message, cb_Warn, btn_Ok, btn_Cancel });
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
		}

		/// <summary>Shows the message and returns OK or Cancel.</summary>
		public DialogResult Show(string message, string caption, MessageBoxIcon icon)
		{
			Text = caption;
			lb_Message.Text = message;
			switch (icon)
			{
				case MessageBoxIcon.Error: pb_Icon.Image = SystemIcons.Error.ToBitmap(); break;
				case MessageBoxIcon.Information: pb_Icon.Image = SystemIcons.Information.ToBitmap(); break;
				case MessageBoxIcon.Question: pb_Icon.Image = SystemIcons.Question.ToBitmap(); break;
				case MessageBoxIcon.None: break;
				default: pb_Icon.Image = SystemIcons.Warning.ToBitmap(); break;
			}
			return ShowDialog();
		}
	}
}
