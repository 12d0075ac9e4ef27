using System;
using System.Drawing;
using System.Windows.Forms;

namespace OPCExpert.Modals
{
	/// <summary>
	/// Asked by Activation's "Remove" when a key is typed in: remove only the key in the box, or
	/// remove the licence from this computer. After OK, RemoveAll tells which.
	/// </summary>
	public class ActivationLicenseDialog : Form
	{
		public bool RemoveAll { get { return rb_All.Checked; } }

		private readonly RadioButton rb_Key, rb_All;

		public ActivationLicenseDialog()
		{
			Text = "Remove License";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(380, 140);
			Icon = OPCExpert.Properties.Resources.OpcExpert;

			var lb = new Label { Text = "What do you want to remove?", Location = new Point(12, 12), AutoSize = true };
			rb_Key = new RadioButton { Text = "Only the activation key typed in the box", Location = new Point(24, 38), AutoSize = true, Checked = true };
			rb_All = new RadioButton { Text = "The OPC Expert license on this computer", Location = new Point(24, 62), AutoSize = true };
			var btn_Ok = new Button { Text = "OK", Location = new Point(212, 105), Size = new Size(75, 25), DialogResult = DialogResult.OK };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(293, 105), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { lb, rb_Key, rb_All, btn_Ok, btn_Cancel });
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
		}
	}
}
