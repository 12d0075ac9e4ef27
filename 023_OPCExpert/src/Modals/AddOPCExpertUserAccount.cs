/*
 * A modal dialog collects a username, an optional description and a password typed twice, and
 * closes with OK only once those entries pass its checks. The caller may prefill the properties,
 * shows the dialog, then reads Username, Password and Description back. While the user types, the
 * TextChanged handlers strip spaces from the username and keep the mismatch label current. The OK
 * handler rejects an empty or unconfirmed password and passwords that differ. Outside EditMode it
 * also rejects a username already held by a non-anonymous account from the UserAccountManager
 * given to the constructor.
 */
using Access_Control_Manager;
using CommonInterfaces.Modals;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace OPCExpert.Modals
{
    public class AddOPCExpertUserAccount : Form
    {
        #region Fields
        private TextBox tb_username;
        private TextBox tb_description;
        private TextBox tb_password;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private TextBox tb_confirm_password;
        private Button btn_cancel;
        private Button btn_ok;
        private Label lb_mismatch;
        private ToolTip toolTip1;
        #endregion

        public string Username
        {
            get { return tb_username.Text; }
            set { tb_username.Text = value; }
        }
        public string Password
        {
            get { return tb_password.Text; }
            // Writing the same value into both boxes keeps them equal, so a prefilled password
            // neither shows the mismatch label nor fails the OK check.
            set 
            {
                tb_password.Text = value;
                tb_confirm_password.Text = value;
            }
        }
        public string Description
        {
            get { return tb_description.Text; }
            set { tb_description.Text = value; }
        }
        public string SID { get; set; }
        public bool EnableUsernameTextbox
        {
            get { return tb_username.Enabled; }
            set { tb_username.Enabled = value; }
        }
        /// <summary>
        /// When true, OK skips the duplicate-username check, so an account being edited can keep
        /// its own name.
        /// </summary>
        public bool EditMode { get; set; }
        public UserAccountManager UserAccountManager { get; private set; }

        private IContainer components = null;

        public AddOPCExpertUserAccount(UserAccountManager manager)
        {
            InitializeComponent();
            UserAccountManager = manager;
        }

        /// <summary>
        /// Shows a modal message naming the taken username, then puts focus back in the username
        /// box and points a balloon tip at it.
        /// </summary>
        private void ShowDuplicationUsernameBox()
        {
            CustomMessageBox.CustomShowDialog(string.Format("OPC Expert already contains an account with the username \"{0}\"", tb_username.Text), "Username taken", this);
            tb_username.Select();
            tb_username.Focus();

            ShowBaloonTip(tb_username, "Username already taken");
        }

        private void AddOPCExpertUserAccount_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.OpcExpert;
            CenterToParent();

            lb_mismatch.ForeColor = Color.Red;
        }

        /// <summary>
        /// The balloon sits 30 pixels left of the control's right edge and 32 pixels above its top,
        /// and stays up for 10000 ms.
        /// </summary>
        private void ShowBaloonTip(Control control, string text)
        {
            toolTip1.ShowAlways = true;
            toolTip1.IsBalloon = true;
            toolTip1.Show(text, control, 
                new Point(control.Width - 30, -32), 10000);
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: empty password, empty
        /// confirmation, differing passwords, then a duplicate username. Setting DialogResult
        /// closes the modal dialog, so an empty username closes it as Cancel rather than showing a
        /// tip.
        /// </summary>
        private void btn_ok_Click(object sender, EventArgs e)
        {
            try
            {
                if(!string.IsNullOrEmpty(tb_username.Text))
                {
                    if(string.IsNullOrEmpty(tb_password.Text))
                    {
                        tb_password.Select();
                        ShowBaloonTip(tb_password, "Password field cannot be empty");
                        return;
                    }

                    if (string.IsNullOrEmpty(tb_confirm_password.Text))
                    {
                        tb_confirm_password.Select();
                        ShowBaloonTip(tb_confirm_password, "Must confirm password field");
                        return;
                    }
                    
                    if(tb_password.Text != tb_confirm_password.Text)
                    {
                        tb_confirm_password.Select();
                        ShowBaloonTip(tb_confirm_password, "Password doesn't match");
                        return;
                    }

                    // Anonymous accounts are left out of the search, and string.Equals compares
                    // ordinally with case, so "Admin" does not clash with "admin".
                    if (!EditMode && UserAccountManager.GetUserAccounts().Any(i => !(i is AnonymousUserAccount) && i.Username.Equals(tb_username.Text)))
                    {
                        ShowDuplicationUsernameBox();
                        return;
                    }

                    DialogResult = DialogResult.OK;
                }
                else
                {
                    DialogResult = DialogResult.Cancel;
                }
            }
            catch (Exception)
            {
            }
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void tb_confirm_password_TextChanged(object sender, EventArgs e)
        {
            CheckForMisMatch(sender);
        }

        private void tb_password_TextChanged(object sender, EventArgs e)
        {
            CheckForMisMatch(sender);
        }

        /// <summary>
        /// Runs on every edit of either password box, and the label is cleared whenever the two
        /// texts are equal, including when both are empty.
        /// </summary>
        private void CheckForMisMatch(object sender)
        {
            if (tb_confirm_password.Text.Equals(tb_password.Text))
            {
                lb_mismatch.Text = "";
            }
            else
            {
                lb_mismatch.Text = "Password mismatch";
            }
        }

        /// <summary>
        /// Assigning Text raises this handler again, but the second pass finds no spaces, so it
        /// stops there. The caret is moved to the end because the assignment resets it. For
        /// example, typing "jo hn" leaves "john" with the caret after the n.
        /// </summary>
        private void tb_username_TextChanged(object sender, EventArgs e)
        {
            if (tb_username.Text.Contains(" "))
            {
                tb_username.Text = tb_username.Text.Replace(" ", string.Empty);
                tb_username.Select(tb_username.Text.Length, 0);

                toolTip1.ShowAlways = true;
                toolTip1.IsBalloon = true;
                toolTip1.Show("Username fields cannot contain spaces", this.tb_username, 
                    new Point(this.tb_username.Width - 30, -32), 10000);
            }
        }

        /// <summary>
        /// The components container owns toolTip1, so disposing it also releases the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, this wires the TextChanged, Click and Load handlers and sets btn_ok as
        /// AcceptButton, so Enter runs the same checks as clicking OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.tb_username = new TextBox();
            this.tb_description = new TextBox();
            this.tb_password = new TextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.tb_confirm_password = new TextBox();
            this.btn_cancel = new Button();
            this.btn_ok = new Button();
            this.lb_mismatch = new Label();
            this.toolTip1 = new ToolTip(this.components);
            this.SuspendLayout();

            this.tb_username.Location = new Point(79, 12);
            this.tb_username.Name = "tb_username";
            this.tb_username.Size = new Size(293, 20);
            this.tb_username.TabIndex = 1;
            this.tb_username.TextChanged += new EventHandler(this.tb_username_TextChanged);

            this.tb_description.Location = new Point(79, 38);
            this.tb_description.Name = "tb_description";
            this.tb_description.Size = new Size(293, 20);
            this.tb_description.TabIndex = 3;

            this.tb_password.Location = new Point(110, 85);
            this.tb_password.Name = "tb_password";
            this.tb_password.PasswordChar = '*';
            this.tb_password.Size = new Size(262, 20);
            this.tb_password.TabIndex = 6;
            this.tb_password.TextChanged += new EventHandler(this.tb_password_TextChanged);

            this.label1.BorderStyle = BorderStyle.Fixed3D;
            this.label1.Location = new Point(11, 71);
            this.label1.Name = "label1";
            this.label1.Size = new Size(361, 2);
            this.label1.TabIndex = 4;

            this.label2.AutoSize = true;
            this.label2.Location = new Point(10, 15);
            this.label2.Name = "label2";
            this.label2.Size = new Size(58, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "&Username:";

            this.label3.AutoSize = true;
            this.label3.Location = new Point(10, 41);
            this.label3.Name = "label3";
            this.label3.Size = new Size(63, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "&Description:";

            this.label4.AutoSize = true;
            this.label4.Location = new Point(10, 114);
            this.label4.Name = "label4";
            this.label4.Size = new Size(94, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Co&nfirm Password:";

            this.label5.AutoSize = true;
            this.label5.Location = new Point(10, 88);
            this.label5.Name = "label5";
            this.label5.Size = new Size(56, 13);
            this.label5.TabIndex = 5;
            this.label5.Text = "&Password:";

            this.tb_confirm_password.Location = new Point(110, 111);
            this.tb_confirm_password.Name = "tb_confirm_password";
            this.tb_confirm_password.PasswordChar = '*';
            this.tb_confirm_password.Size = new Size(262, 20);
            this.tb_confirm_password.TabIndex = 8;
            this.tb_confirm_password.TextChanged += new EventHandler(this.tb_confirm_password_TextChanged);

            this.btn_cancel.Location = new Point(297, 151);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new Size(75, 23);
            this.btn_cancel.TabIndex = 10;
            this.btn_cancel.Text = "&Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new EventHandler(this.btn_cancel_Click);

            this.btn_ok.Location = new Point(216, 151);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new Size(75, 23);
            this.btn_ok.TabIndex = 9;
            this.btn_ok.Text = "&OK";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new EventHandler(this.btn_ok_Click);

            this.lb_mismatch.AutoSize = true;
            this.lb_mismatch.Location = new Point(110, 134);
            this.lb_mismatch.Name = "lb_mismatch";
            this.lb_mismatch.Size = new Size(0, 13);
            this.lb_mismatch.TabIndex = 11;

            this.AcceptButton = this.btn_ok;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(384, 186);
            this.Controls.Add(this.lb_mismatch);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tb_confirm_password);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tb_password);
            this.Controls.Add(this.tb_description);
            this.Controls.Add(this.tb_username);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddOPCExpertUserAccount";
            this.Text = "Add OPC Expert User Account";
            this.Load += new EventHandler(this.AddOPCExpertUserAccount_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
