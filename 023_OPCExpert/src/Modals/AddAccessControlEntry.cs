using System;
using System.Drawing;
using System.Windows.Forms;
using Access_Control_Manager;

namespace OPCExpert.Modals
{
	/// <summary>
	/// First step of adding an access control entry: who the entry is for (a certificate, a
	/// Windows user or group, an OPC Expert user account, or a combination). After OK,
	/// SecurityType tells the caller which picker to open.
	/// </summary>
	public class AddAccessControlEntry : Form
	{
		public UserAccessControlManager.SecurityType SecurityType
		{
			get
			{
				if (rb_Certificate.Checked) return UserAccessControlManager.SecurityType.Certificate;
				if (rb_Windows.Checked) return UserAccessControlManager.SecurityType.WindowsUserAccount;
				if (rb_Combination.Checked) return UserAccessControlManager.SecurityType.Combination;
				return UserAccessControlManager.SecurityType.OPCUserAccount;
			}
		}

		private readonly RadioButton rb_Certificate, rb_Windows, rb_Expert, rb_Combination;

		public AddAccessControlEntry()
		{
			Text = "Add Access Control Entry";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(320, 170);
			Icon = OPCExpert.Properties.Resources.OpcExpert;

			var gb = new GroupBox { Text = "Grant access to", Location = new Point(12, 8), Size = new Size(296, 120) };
			rb_Expert = new RadioButton { Text = "An OPC Expert user account", Location = new Point(12, 20), AutoSize = true, Checked = true };
			rb_Windows = new RadioButton { Text = "A Windows user or group", Location = new Point(12, 44), AutoSize = true };
			rb_Certificate = new RadioButton { Text = "A client certificate", Location = new Point(12, 68), AutoSize = true };
			rb_Combination = new RadioButton { Text = "A combination (user and certificate)", Location = new Point(12, 92), AutoSize = true };
			gb.Controls.AddRange(new Control[] { rb_Expert, rb_Windows, rb_Certificate, rb_Combination });
			var btn_Ok = new Button { Text = "OK", Location = new Point(152, 137), Size = new Size(75, 25), DialogResult = DialogResult.OK };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(233, 137), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { gb, btn_Ok, btn_Cancel });
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
		}
	}
}
