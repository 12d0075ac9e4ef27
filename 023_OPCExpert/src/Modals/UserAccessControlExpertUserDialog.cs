using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Access_Control_Manager;

namespace OPCExpert.Modals
{
	/// <summary>
	/// Picks OPC Expert user accounts (Settings\UserAccounts.xml) to give access to; "New..."
	/// adds an account to the file. After OK, GetSelectedUserAccounts returns the ticked accounts.
	/// </summary>
	public class UserAccessControlExpertUserDialog : Form
	{
		private readonly UserAccountManager m_manager;
		private readonly CheckedListBox clb_Accounts;

		public UserAccessControlExpertUserDialog(UserAccountManager manager)
		{
			m_manager = manager;
			Text = "OPC Expert User Accounts";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(360, 300);
			Icon = OPCExpert.Properties.Resources.OpcExpert;

			clb_Accounts = new CheckedListBox { Location = new Point(12, 12), Size = new Size(336, 240), CheckOnClick = true, DisplayMember = "Username" };
			var btn_New = new Button { Text = "New...", Location = new Point(12, 265), Size = new Size(75, 25) };
			var btn_Ok = new Button { Text = "OK", Location = new Point(192, 265), Size = new Size(75, 25), DialogResult = DialogResult.OK };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(273, 265), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_New.Click += btn_New_Click;
			Controls.AddRange(new Control[] { clb_Accounts, btn_New, btn_Ok, btn_Cancel });
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;

			foreach (var account in m_manager?.GetUserAccounts() ?? new List<UserAccount>())
				clb_Accounts.Items.Add(account);
		}

		public List<UserAccount> GetSelectedUserAccounts()
		{
			return clb_Accounts.CheckedItems.Cast<UserAccount>().ToList();
		}

		private void btn_New_Click(object sender, EventArgs e)
		{
			if (m_manager == null)
				return;
			using (var dlg = new AddOPCExpertUserAccount(m_manager))
			{
				if (dlg.ShowDialog(this) == DialogResult.OK && !String.IsNullOrEmpty(dlg.Username) && !String.IsNullOrEmpty(dlg.Password))
				{
					var account = m_manager.AddAccount(dlg.Username, dlg.Password, dlg.Description);
					m_manager.Save();
					clb_Accounts.Items.Add(account, true);
				}
			}
		}
	}
}
