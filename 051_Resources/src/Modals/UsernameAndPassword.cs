using System;
using System.Drawing;
using System.Windows.Forms;

namespace Resources.Modals
{
    /// <summary>
    /// Asks for the user name and password a UA server wants, and whether to save them.
    /// </summary>
    public class UsernameAndPassword : Form
    {
        private TextBox tb_UserName;
        private TextBox tb_Password;
        private CheckBox cb_SaveCredentials;

        public UsernameAndPassword(string username, string password)
        {
            InitializeComponent();
            tb_UserName.Text = username ?? "";
            tb_Password.Text = password ?? "";
        }

        public string UserName => tb_UserName.Text;
        public string Password => tb_Password.Text;
        public bool SaveCredentials => cb_SaveCredentials.Checked;

        private void InitializeComponent()
        {
            Text = "User Identity";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(320, 140);

            var lbl_UserName = new Label { Text = "User name:", Location = new Point(12, 15), AutoSize = true };
            tb_UserName = new TextBox { Location = new Point(100, 12), Width = 205 };
            var lbl_Password = new Label { Text = "Password:", Location = new Point(12, 45), AutoSize = true };
            tb_Password = new TextBox { Location = new Point(100, 42), Width = 205, UseSystemPasswordChar = true };
            cb_SaveCredentials = new CheckBox { Text = "Save credentials", Location = new Point(100, 70), AutoSize = true };
            var btn_OK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(149, 105) };
            var btn_Cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(230, 105) };

            Controls.AddRange(new Control[] { lbl_UserName, tb_UserName, lbl_Password, tb_Password, cb_SaveCredentials, btn_OK, btn_Cancel });
            AcceptButton = btn_OK;
            CancelButton = btn_Cancel;
        }
    }
}
