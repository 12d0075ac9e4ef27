/*
 * Collects the account to run as: either the local system account or a user name plus password, in
 * a modal dialog closed with OK or Cancel. Choosing the user-account radio button enables the name
 * box, password box and reveal button. Typed password text is copied into ServicePassword, which
 * also holds any password passed to the constructor. On OK, missing credentials keep the dialog
 * open, and a bare user name gets a local-machine prefix. Load builds the show and hide images
 * that the reveal button switches between.
 */
using System;
using System.Windows.Forms;
using ExpertModals.Properties;
using System.Drawing;

namespace ExpertModals
{
    public partial class UserAccountPicker : Form
    {
        /// <summary>
        /// True while the password is masked; each reveal click flips it.
        /// </summary>
        private bool HidePasword { get; set; } = true;

        public UserAccountPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When local is true, the name box is filled as domain, backslash, user from the current
        /// environment, e.g. domain "WORK" and user "ann" give "WORK\ann".
        /// </summary>
        public UserAccountPicker(bool local = true) : this()
        {
            if (local)
            {
                UserName = Environment.UserDomainName + "\\" + Environment.UserName;
            }
            else
            {
                UserName = "";
            }

        }

        /// <summary>
        /// The password goes only to ServicePassword, not into the text box, so OK validation can
        /// pass while the box is empty.
        /// </summary>
        public UserAccountPicker(string username, string password) : this()
        {
            UserName = username;
            Password = password;
        }

        private string ServicePassword { get; set; }

        public bool LocalSystem
        {
            get
            {
                return rb_LocalSystem.Checked;
            }
            set
            {
                rb_LocalSystem.Checked = value;
            }
        }

        /// <summary>
        /// Reads and writes the stored password, not the text box; typing in the box reaches it
        /// through tb_Password_TextChanged.
        /// </summary>
        public string Password
        {
            get
            {
                return ServicePassword;
            }
            set
            {
                ServicePassword = value;
            }
        }

        public string UserName
        {
            get
            {
                return tb_Username.Text;
            }
            set
            {
                tb_Username.Text = value;
            }
        }

        private void rb_UserAccount_CheckedChanged(object sender, EventArgs e)
        {
            tb_Username.Enabled = rb_UserAccount.Checked;
            tb_Password.Enabled = rb_UserAccount.Checked;
            lb_password.Enabled = rb_UserAccount.Checked;
            btn_showPassword.Enabled = rb_UserAccount.Checked;

            if (rb_UserAccount.Checked)
                tb_Password.Focus();
        }

        private void btn_okay_Click(object sender, EventArgs e)
        {
            if (rb_UserAccount.Checked)
            {
                // Accepted when a name exists and a password is present in either the box or the
                // stored value.
                if (string.IsNullOrEmpty(tb_Username.Text) || (string.IsNullOrEmpty(tb_Password.Text) && string.IsNullOrEmpty(ServicePassword)))
                {
                    tt_tippy.SetToolTip(tb_Password, "Must enter a user name and password");
                    // Missing name or password keeps the dialog open instead of returning OK.
                    DialogResult = DialogResult.None;
                }
                else if (!(UserName.StartsWith(".\\")) && !(UserName.Contains("\\")))
                {
                    // Runs only for names without any backslash, so "bob" becomes ".\bob" while
                    // "WORK\bob" is left as typed.
                    UserName = UserName.StartsWith("\\") ? "." + UserName : ".\\" + UserName;
                }
            }
        }

        private void btn_showPassword_Click(object sender, EventArgs e)
        {
            if (HidePasword)
            {
                // A null PasswordChar shows the text plainly, and the button then offers the hide
                // image.
                tb_Password.PasswordChar = '\0';
                btn_showPassword.Image = imageList1.Images["hide"];
                btn_showPassword.ImageAlign = ContentAlignment.MiddleCenter;
            }
            else
            {
                tb_Password.PasswordChar = '•';
                btn_showPassword.Image = imageList1.Images["show"];
                btn_showPassword.ImageAlign = ContentAlignment.MiddleCenter;
            }
            HidePasword = !HidePasword;
        }

        private void UserAccountPicker_Load(object sender, EventArgs e)
        {
            Size scaledSize = new Size(28, 28);

            // The keys "show" and "hide" are the ones btn_showPassword_Click looks up, so they
            // must be added here before any click.
            imageList1.Images.Add("show", new Bitmap(Properties.Resources.show_password.ToBitmap(), scaledSize));
            imageList1.Images.Add("hide", new Bitmap(Properties.Resources.hide_password.ToBitmap(), scaledSize));

            btn_showPassword.Image = imageList1.Images["show"];
            btn_showPassword.ImageAlign = ContentAlignment.MiddleCenter;
        }

        private void tb_Password_TextChanged(object sender, EventArgs e)
        {
            // Keeps the stored password matched to the box and overwrites any constructor value
            // once the user types.
            ServicePassword = tb_Password.Text;
        }
    }
}
