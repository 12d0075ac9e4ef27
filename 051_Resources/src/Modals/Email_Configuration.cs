using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using CommonInterfaces;

namespace Resources
{
    /// <summary>
    /// The e-mail dialog of the trigger forms: the mail server, sender, recipients (separated by
    /// ';'), subject and body of the message an EmailAction sends, and the items it reports on.
    /// OK builds Action from the fields; OK and Cancel hide the dialog and tell the owner, which
    /// shows itself again.
    /// </summary>
    public class Email_Configuration : Form
    {
        public delegate void EmailEventHandler(object sender, EventArgs e);

        public event EmailEventHandler DefaultClick;
        public event EmailEventHandler OKClick;
        public event EmailEventHandler CancelClick;

        private readonly TextBox tb_Server = new TextBox();
        private readonly NumericUpDown nud_Port = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 25 };
        private readonly TextBox tb_From = new TextBox();
        private readonly TextBox tb_FromPass = new TextBox { UseSystemPasswordChar = true };
        private readonly CheckBox cb_Credentials = new CheckBox { Text = "Use credentials" };
        private readonly CheckBox cb_SSL = new CheckBox { Text = "Use SSL" };
        private readonly TextBox tb_To = new TextBox();
        private readonly TextBox tb_CC = new TextBox();
        private readonly TextBox tb_Subject = new TextBox();
        private readonly TextBox tb_Body = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical };
        private readonly ListBox lb_Items = new ListBox();

        public List<EItem> ItemInputs { get; } = new List<EItem>();
        public EmailAction Action { get; private set; }
        public bool bActionSet { get; private set; }

        public string EmailServer => tb_Server.Text;
        public int PortNumber => (int)nud_Port.Value;
        public string EmailFrom => tb_From.Text;
        public string EmailFromPass => tb_FromPass.Text;
        public bool Credentials => cb_Credentials.Checked;
        public bool SSL => cb_SSL.Checked;
        public string EmailTo => tb_To.Text;
        public string EmailCC => tb_CC.Text;
        public string EmailSubject => tb_Subject.Text;
        public string MessageBody => tb_Body.Text;

        public Email_Configuration()
        {
            Text = "E-mail Configuration";
            ClientSize = new Size(460, 470);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;

            int y = 12;
            AddRow("Mail server", tb_Server, ref y);
            AddRow("Port", nud_Port, ref y);
            AddRow("From", tb_From, ref y);
            AddRow("Password", tb_FromPass, ref y);
            cb_Credentials.Location = new Point(110, y);
            cb_SSL.Location = new Point(260, y);
            Controls.Add(cb_Credentials);
            Controls.Add(cb_SSL);
            y += 28;
            AddRow("To", tb_To, ref y);
            AddRow("CC", tb_CC, ref y);
            AddRow("Subject", tb_Subject, ref y);
            tb_Body.Height = 110;
            AddRow("Message", tb_Body, ref y);
            lb_Items.Height = 80;
            AddRow("Items", lb_Items, ref y);

            var btn_Defaults = new Button { Text = "Defaults", Location = new Point(12, y + 4) };
            var btn_OK = new Button { Text = "OK", Location = new Point(280, y + 4) };
            var btn_Cancel = new Button { Text = "Cancel", Location = new Point(365, y + 4) };
            btn_Defaults.Click += (s, e) => DefaultClick?.Invoke(this, e);
            btn_OK.Click += OK_Click;
            btn_Cancel.Click += Cancel_Click;
            Controls.AddRange(new Control[] { btn_Defaults, btn_OK, btn_Cancel });
            AcceptButton = btn_OK;
            FormClosing += Email_Configuration_FormClosing;
        }

        /// <summary>
        /// Opens on the settings of an existing e-mail action.
        /// </summary>
        public Email_Configuration(EmailAction action) : this()
        {
            if (action == null) return;
            tb_Server.Text = action.EmailServer;
            if (action.PortNumber > 0) nud_Port.Value = action.PortNumber;
            tb_From.Text = action.FromEmailAccount?.Address;
            tb_FromPass.Text = action.FromEmailAccount?.Password;
            cb_Credentials.Checked = action.UseCredentials;
            cb_SSL.Checked = action.UseSSl;
            tb_To.Text = action.Recipients;
            tb_CC.Text = action.CC;
            tb_Subject.Text = action.OriginalSubject;
            tb_Body.Text = action.OriginalBody;
            Action = action;
            bActionSet = true;
        }

        private void AddRow(string label, Control control, ref int y)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
            control.Location = new Point(110, y);
            control.Width = 335;
            Controls.Add(control);
            y += control.Height + 8;
        }

        /// <summary>
        /// Fills the fields from the mail settings and the message.
        /// </summary>
        public void Initialize(Email email, MailMessage message)
        {
            tb_Server.Text = email.Client?.Host ?? "";
            if (email.Client != null && email.Client.Port > 0) nud_Port.Value = email.Client.Port;
            tb_From.Text = email.From?.Address ?? message?.From?.Address ?? "";
            tb_FromPass.Text = email.From?.Password ?? "";
            cb_Credentials.Checked = email.Authentication;
            cb_SSL.Checked = email.SSL;
            IEnumerable<MailAddress> to = email.To ?? message?.To?.ToList() ?? new List<MailAddress>();
            IEnumerable<MailAddress> cc = email.CC ?? message?.CC?.ToList() ?? new List<MailAddress>();
            tb_To.Text = string.Join(";", to.Select(a => a.Address));
            tb_CC.Text = string.Join(";", cc.Select(a => a.Address));
            tb_Subject.Text = email.subject ?? message?.Subject ?? "";
            tb_Body.Text = email.Body ?? message?.Body ?? "";
        }

        /// <summary>
        /// Adds the items the message reports on; an item already listed is skipped.
        /// </summary>
        public void AddItems(List<EItem> items)
        {
            foreach (EItem item in items.Where(i => i != null && !ItemInputs.Contains(i)))
            {
                ItemInputs.Add(item);
                lb_Items.Items.Add(item.BrowsePath);
            }
        }

        private void OK_Click(object sender, EventArgs e)
        {
            var from = new ServerCredentials { Address = EmailFrom, Password = EmailFromPass };
            var email = new Email
            {
                From = from,
                Client = new SmtpClient { Port = PortNumber, EnableSsl = SSL },
                To = Split(EmailTo),
                CC = Split(EmailCC),
                subject = EmailSubject,
                Body = MessageBody,
                SSL = SSL,
                Authentication = Credentials
            };
            if (!string.IsNullOrWhiteSpace(EmailServer)) email.Client.Host = EmailServer;
            Action = new EmailAction
            {
                MailInfo = email,
                FromEmailAccount = from,
                EmailServer = EmailServer,
                PortNumber = PortNumber,
                UseCredentials = Credentials,
                UseSSl = SSL,
                Recipients = EmailTo,
                CC = EmailCC,
                OriginalSubject = EmailSubject,
                OriginalBody = MessageBody
            };
            bActionSet = true;
            Hide();
            OKClick?.Invoke(this, e);
        }

        private static List<MailAddress> Split(string addresses)
        {
            return addresses.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(a => a.Trim() != "").Select(a => new MailAddress(a.Trim())).ToList();
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            Hide();
            CancelClick?.Invoke(this, e);
        }

        /// <summary>
        /// Closing the window by hand counts as Cancel and keeps the dialog for the next use; the
        /// owner closes it for good.
        /// </summary>
        private void Email_Configuration_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.UserClosing || !Visible) return;
            e.Cancel = true;
            Cancel_Click(sender, e);
        }
    }
}
