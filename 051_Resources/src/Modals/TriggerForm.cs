/*
 * Edits one item's watchdog: it reads the item's existing triggers and actions into checkboxes,
 * radio buttons and operand fields, lets the user change them, and on OK builds new lists of
 * Trigger and Action objects that replace the item's watchdog. Both constructors end in SetupForm,
 * which fills the controls and records the item in triggeritem; btn_Ok_Click and the drag handlers
 * depend on that. Most control handlers enable dependent inputs and then call OkEnabled, which
 * recomputes whether OK can be pressed. Email settings are edited in a separate
 * Email_Configuration form held in Emailer. Its OK, Cancel and default events feed back into this
 * form and into its own DefaultEmailClick, OKClick and CancelClick events.
 */
namespace Resources.Modals
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Net.Mail;
    using System.Windows.Forms;

    using Resources;
    using CommonInterfaces;
    using Resources.InterProcess;
    using Action = Resources.Action;

    public partial class TriggerForm : Form
    {
        /// <summary>
        /// The item whose watchdog is edited. SetupForm sets it, and the second constructor sets it
        /// earlier; TriggerItem exposes it.
        /// </summary>
        private EItem triggeritem;
        private UAServer theserver;
        /// <summary>
        /// While this list is empty, SetupForm gives the email form only the trigger item instead
        /// of the list.
        /// </summary>
        List<EItem> ActionItems = new List<EItem>();
        /// <summary>
        /// SetupForm replaces this instance for each supported EmailAction, so the handlers
        /// attached after that loop belong to the last instance created.
        /// </summary>
        private Email_Configuration Emailer = new Email_Configuration();
        private ErrorProvider m_error = new ErrorProvider();
        private List<Resource> m_CSVServers = null;

        /// <summary>
        /// SetupForm fills this with every action passed in; btn_Ok_Click takes its
        /// RedundancyAction and PlaySoundAction entries from here.
        /// </summary>
        public List<Action> supportedactions = new List<Action>();
        public List<Trigger> supportedtriggers = new List<Trigger>();
        EmailSettingsConfiguration Options;

        /// <summary>
        /// A plain sender/EventArgs signature shared by the three events below; OKClick and
        /// CancelClick are raised with the edited item as sender.
        /// </summary>
        public delegate void EmailEventHandler(object sender, EventArgs e);

        public event EmailEventHandler DefaultEmailClick;
        public event EmailEventHandler OKClick;
        public event EmailEventHandler CancelClick;

        public EItem TriggerItem
        {
            get
            {
                return triggeritem;
            }
        }
        /// <summary>
        /// Builds the form from the caller's list of supported actions; SetupForm reads whatever
        /// triggers and actions the item's watchdog already has.
        /// </summary>
        public TriggerForm(EItem item, EmailSettingsConfiguration options, List<Resource> _CSVServers, List<Trigger> supportedtriggers, List<Action> supportedactions)
        {
            InitializeComponent();

            Options = options;
            m_CSVServers = _CSVServers;

            SetupForm(item, options, supportedtriggers, supportedactions);

        }

        /// <summary>
        /// Builds the form for an item that already has a watchdog, so its triggers and actions
        /// become the starting lists.
        /// </summary>
        public TriggerForm(EItem existingtriggeritem, List<Action> supportedactions, EmailSettingsConfiguration options)
        {
            InitializeComponent();

            triggeritem = existingtriggeritem;
            //prepare the set of possible action types
            List<Action> actiontypes = new List<Action>();
            // Existing action instances go in first, so later lookups find them before any fresh
            // supported instance. Example: existing {EmailAction} plus supported {EmailAction,
            // PlaySoundAction} gives {existing EmailAction, PlaySoundAction}.
            actiontypes.AddRange(existingtriggeritem.Watchdog.Actions);
            foreach (Action possible in supportedactions)
            {
                // Runtime types are compared exactly, so an instance of a subclass does not count
                // as its base action type.
                if (!actiontypes.Exists(a => a.GetType() == possible.GetType()))
                    actiontypes.Add(possible);
            }

            SetupForm(triggeritem, options, existingtriggeritem.Watchdog.Triggers, actiontypes);
        }
        /// <summary>
        /// Puts the combos on their first entries, chooses which watchdog to read, and builds the
        /// email settings. It then sets the checkboxes from the watchdog, wires up the email form
        /// and adapts the title and panels to the item's type; triggeritem is assigned only near
        /// the end.
        /// </summary>
        private void SetupForm(EItem item, EmailSettingsConfiguration options, List<Trigger> supportedtriggers, List<Action> supportedactions)
        {
            Email email = new Email();
            System.Net.Mail.MailMessage mai = new System.Net.Mail.MailMessage();

            // Index 0 is AND for the relationship combo and == for both operand combos, so a new
            // comparison starts from these choices.
            this.cmb_OperandsRelationship.SelectedIndex = 0;
            cmb_OperandsOne.SelectedIndex = 0;
            cmb_OperandsTwo.SelectedIndex = 0;
            //we need to add the supported actions to the actions list for when the user
            //does not set an action but they do set a trigger
            WatchDog currentwatchdog = null;
            // If the server URL ends in /Redundancy (compared case-insensitively), the item is
            // read through the UAItem's RemoteWatchdog instead of its own watchdog.
            if (item != null && item.Server.Url.ToLower().EndsWith("/Redundancy".ToLower()))
            {
                currentwatchdog = (item as UAItem).RemoteWatchdog;
            }
            else
                currentwatchdog = item.Watchdog;

            // Copies each supported action into the public list and reveals the checkboxes for the
            // three action kinds that the designer hides.
            foreach (Action supporteditem in supportedactions)
            {
                this.supportedactions.Add(supporteditem);
                if (supporteditem is RedundancyAction)
                {
                    cb_RedundancyAction.Visible = true;
                }
                else if (supporteditem is ArchiveAction)
                {
                    cb_ArchiveAction.Visible = true;
                }
                else if (supporteditem is SynchronizeAction)
                {
                    cb_SyncArchive.Visible = true;
                }
                else if (supporteditem is PlaySoundAction)
                {
                }
                else if (supporteditem is EmailAction)
                {
                    CheckBox cbEmail = new CheckBox();
                    cbEmail.Text = "Send Email";

                    // Whether the watchdog has any EmailAction decides both this checkbox and
                    // which settings source the branches below use.
                    cbEmail.Checked = currentwatchdog?.Actions?.OfType<EmailAction>().Any() ?? false;
                    if (currentwatchdog?.Actions?.OfType<EmailAction>().Any() ?? false)
                    {
                        // The first EmailAction supplies server, port, sender, subject, body and
                        // recipients. Recipients and CC are split on commas and blank pieces are
                        // skipped before MailAddress parses them: "A,B," gives three pieces, and
                        // only the empty third one is dropped.
                        EmailAction ea = currentwatchdog.Actions?.OfType<EmailAction>().First();
                        Emailer = new Email_Configuration(ea);
                        email.SSL = ea.UseSSl;
                        email.Authentication = ea.UseCredentials;
                        email.Body = ea.OriginalBody;

                        email.Client = new System.Net.Mail.SmtpClient();
                        email.Client.Host = ea.EmailServer;
                        email.Client.Port = ea.PortNumber;
                        email.From = ea.MailInfo.From;
                        email.From.Password = ea.MailInfo.From.Password;
                        email.subject = ea.OriginalSubject;
                        email.To = new List<System.Net.Mail.MailAddress>();
                        string[] emailaddresses = ea.Recipients.Split(',');
                        foreach (string emailaddress in emailaddresses) { if (emailaddress.Trim() != "") email.To.Add(new MailAddress(emailaddress)); }
                        email.CC = new List<System.Net.Mail.MailAddress>();
                        emailaddresses = ea.CC.Split(',');
                        foreach (string emailaddress in emailaddresses) { if (emailaddress.Trim() != "") email.CC.Add(new MailAddress(emailaddress)); }
                    }
                    else
                    {
                        // With no existing EmailAction, the site defaults in options are used, and
                        // blank comma-separated recipients are skipped in the same way.
                        Emailer = new Email_Configuration(supporteditem as EmailAction);
                        email.SSL = options.SSL;
                        email.Authentication = options.Credentials;
                        email.Body = options.MessageBody;
                        email.Client = new System.Net.Mail.SmtpClient();
                        email.Client.Host = options.ServerHost;
                        email.Client.Port = options.EmailPort;
                        email.From = new ServerCredentials(options.SendFrom, options.SendFromPass, false);
                        email.subject = options.Subject;
                        email.To = new List<System.Net.Mail.MailAddress>();
                        string[] emailaddresses = options.SendTo.Split(',');
                        foreach (string emailaddress in emailaddresses) { if (emailaddress.Trim() != "") email.To.Add(new MailAddress(emailaddress)); }
                        email.CC = new List<System.Net.Mail.MailAddress>();
                        emailaddresses = options.CC.Split(',');
                        foreach (string emailaddress in emailaddresses) { if (emailaddress.Trim() != "") email.CC.Add(new MailAddress(emailaddress)); }

                    }
                }
            }

            if (item != null)
            {
                // The designer defaults are overridden only for a watchdog marked Configured.
                if (currentwatchdog != null && currentwatchdog.Configured)
                {
                    // Cleared first, so the sound box ends up checked only if the loop below finds
                    // a PlaySoundAction.
                    cb_PlaySound.Checked = false; // Default Site Level Setting

                    // If a quality trigger exists, its bad and uncertain flags are copied; if not,
                    // both boxes are cleared.
                    QualityTrigger t1 = (
                      currentwatchdog.Triggers.FirstOrDefault(t => t is QualityTrigger)) as QualityTrigger;

                    if (t1 != null)
                    {
                      cb_Badquality.Checked = t1.QualityBad;
                      cb_Uncertainquality.Checked = t1.QualityUncertain;
                    }
                    else
                    {
                      cb_Badquality.Checked = false;
                      cb_Uncertainquality.Checked = false;
                    }

                    DisconnectedFromServerTrigger t2 = (
                      currentwatchdog.Triggers.FirstOrDefault(t => t is DisconnectedFromServerTrigger)) as DisconnectedFromServerTrigger;
                    cb_Disconnected.Checked = t2 != null;

                    ValueChangesTrigger t3 = (
                      currentwatchdog.Triggers.FirstOrDefault(t => t is ValueChangesTrigger)) as ValueChangesTrigger;
                    if (t3 != null)
                    {
                        cb_ValueTrigger.Checked = true;
                        rb_valuechanges1.Checked = true;
                    }
                    // The three value radio buttons share groupBox2, so checking rb_NoChange
                    // unchecks rb_ValueSpecific. Checking rb_ValueSpecific first still runs its
                    // CheckedChanged handler, which sets the enabled state of the operand
                    // controls.
                    ValueNoChangeTrigger t4 = (
                      currentwatchdog.Triggers.FirstOrDefault(t => t is ValueNoChangeTrigger)) as ValueNoChangeTrigger;
                    if (t4 != null)
                    {
                        cb_ValueTrigger.Checked = true;
                        rb_ValueSpecific.Checked = true;
                        rb_NoChange.Checked = true;
                        nud_ChangeTime1.Enabled = true;
                    }

                    // This is read after the no-change trigger, so if both triggers are stored the
                    // form ends on rb_ValueSpecific.
                    ValueComparisonTrigger t5 = (
                      currentwatchdog.Triggers.FirstOrDefault(t => t is ValueComparisonTrigger)) as ValueComparisonTrigger;

                    if (t5 != null)
                    {
                        cb_ValueTrigger.Checked = true;
                        rb_ValueSpecific.Checked = true;
                        rb_NoChange.Checked = false;
                        if (t5.ValueOperandOne.Enabled)
                        {
                            // Operands are stored as combo indices in text. "3" selects > from ==,
                            // !=, <, >, <=, >=, and a relationship of "1" selects OR.
                            cmb_OperandsOne.SelectedIndex = int.Parse(t5.ValueOperandOne.Operand);
                            tb_EqualToOperandOne.Text = t5.ValueOperandOne.Value?.ToString();
                        }
                        if (t5.ValueOperandTwo.Enabled)
                        {
                            cmb_OperandsTwo.SelectedIndex = int.Parse(t5.ValueOperandTwo.Operand);
                            tb_EqualToOperandTwo.Text = t5.ValueOperandTwo.Value?.ToString();
                            cmb_OperandsRelationship.SelectedIndex = int.Parse(t5.OperandRelationship);
                            cb_SecondOperand.Checked = true;
                        }
                        nud_ChangeTime1.Enabled = true;
                    }
                    
                    // Checked only when every trigger has the flag; TrueForAll returns true for an
                    // empty list.
                    cb_DontFireWhenNull.Checked = currentwatchdog.Triggers.TrueForAll(t => t.DontTriggerWhenNull == true);

                    // The first trigger alone decides the radio button. TriggerTrue and
                    // TriggerFalse both set gives On Change, only TriggerTrue gives True, and
                    // anything else gives False. The list must hold at least one trigger here.
                    if (currentwatchdog.Triggers[0].TriggerTrue && currentwatchdog.Triggers[0].TriggerFalse)
                        rbtn_OnChange.Checked = true;
                    else if (currentwatchdog.Triggers[0].TriggerTrue)
                        rbtn_True.Checked = true;
                    else
                        rbtn_False.Checked = true;
                    cb_CheckForGoodStatus.Checked = currentwatchdog.Triggers.TrueForAll(t => t.WaitForGoodStatus == true);

                    // Each stored action ticks its checkbox. RedundancyAction has no checkbox to
                    // tick, and any other unlisted type throws NotImplementedException.
                    foreach (Action a in currentwatchdog.Actions)
                    {
                        if (a is RedundancyAction)
                        {
                        }
                        else if (a is ArchiveAction)
                        {
                            cb_ArchiveAction.Checked = true;
                        }
                        else if (a is SynchronizeAction)
                        {
                            cb_SyncArchive.Checked = true;
                        }
                        else if (a is PlaySoundAction)
                        {
                            cb_PlaySound.Checked = true;
                        }
                        else if (a is StartFileAction)
                        {
                            cb_ExecuteFile.Checked = true;
                            tb_File.Text = (a as StartFileAction).FileLocation;
                        }
                        else if (a is EmailAction)
                        {
                            cb_SendEmail.Checked = true;
                        }
                        else if (a is WriteValueAction)
                        {
                            cb_OutputItem.Checked = true;
                            tb_WriteValue.Text = (a as WriteValueAction)._Value;
                            // An action saved before an output item was dropped has no item;
                            // the output box then keeps its prompt.
                            if ((a as WriteValueAction)._Item != null)
                            {
                                tb_OutputItem.Text = (a as WriteValueAction)._Item.UserFriendlyName;
                                tb_OutputItem.Tag = (a as WriteValueAction)._Item;
                            }
                        }
                        else
                            throw new NotImplementedException(a.GetType().Name);
                    }
                }


            }

            // Attached after the loop so the handlers reach the Email_Configuration instance that
            // was kept.
            Emailer.DefaultClick += new Email_Configuration.EmailEventHandler(SetEmailDefaults);
            Emailer.OKClick += new Email_Configuration.EmailEventHandler(Emailer_OKClick);
            Emailer.CancelClick += new Email_Configuration.EmailEventHandler(Emailer_CancelClick);

            // Gives the email form the assembled settings together with an empty MailMessage.
            Emailer.Initialize(email, mai);

            if (ActionItems.Count == 0) Emailer.AddItems(new List<EItem>() { item });
            else Emailer.AddItems(ActionItems);


            // XMLItem gets the archive title and hides p_Regular. The other branches bring
            // p_Regular to the front and differ only in the reconnect box: disabled for
            // RedundantItem, enabled for a DiagnosticItem on a RedundantServer, and left alone
            // otherwise.
            if (item is XMLItem)
            {
                btn_Ok.Enabled = true;
                p_Regular.Enabled = false;
                p_Regular.Visible = false;

                this.Text = "Archive on \"" + item.UserFriendlyName + "\" item";

                SetFormSize(false);
            }
            else if (item is RedundantItem)
            {
                p_Regular.BringToFront();
                cb_ReconnectServer.Enabled = false;

                this.Text = "Trigger on \"" + item.UserFriendlyName + "\" item";

                SetFormSize(true);
            }
            else if (item is DiagnosticItem && item.Server is RedundantServer)
            {
                p_Regular.BringToFront();
                cb_ReconnectServer.Enabled = true;

                this.Text = "Trigger on \"" + item.UserFriendlyName + "\" item";

                SetFormSize(true);
            }
            else if (item is EVirtualItem)
            {
                p_Regular.BringToFront();

                this.Text = "Trigger on \"" + item.UserFriendlyName + "\" item";
                SetFormSize(true);
            }
            else
            {
                p_Regular.BringToFront();

                this.Text = "Trigger on \"" + item.UserFriendlyName + "\" item";

                SetFormSize(true);
            }

            // Set last, so with the first constructor TriggerItem is still null during all the
            // steps above.
            triggeritem = item;

            // Attaches the shared handler to any checkbox placed directly in these two group
            // boxes.
            foreach (CheckBox cb in gb_Trigger.Controls.OfType<CheckBox>())
            {
                cb.CheckedChanged += Checkbox_CheckedChanged;
            }
            foreach (CheckBox cb in gb_Action.Controls.OfType<CheckBox>())
            {
                cb.CheckedChanged += Checkbox_CheckedChanged;
            }
        }

        /// <summary>
        /// Shows the email form modally and reads its resulting action once it closes.
        /// </summary>
        private void Emailconfigure_Click(object sender, EventArgs e)
        {
            EmailAction ea = supportedactions.FirstOrDefault(a => a is EmailAction) as EmailAction;

            Emailer.ShowDialog();
            ea = Emailer.Action;
        }
        /// <summary>
        /// Runs when the email form confirms. It marks email as chosen and brings back this form,
        /// which btn_ConfigureEmail_Click hid, on top.
        /// </summary>
        private void Emailer_OKClick(object sender, EventArgs e)
        {
            cb_SendEmail.Checked = true;
            this.Show();
            this.TopMost = true;
        }
        /// <summary>
        /// Cancelling the email form unchecks email, and through cb_SendEmail_CheckedChanged that
        /// also disables the Configure button.
        /// </summary>
        private void Emailer_CancelClick(object sender, EventArgs e)
        {
            cb_SendEmail.Checked = false;
            this.Show();
            this.TopMost = true;
        }

        private void Checkbox_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void SetFormSize(bool regular)
        {
        }
        /// <summary>
        /// Passes the email form's default request on to DefaultEmailClick. There is no null check,
        /// so a subscriber must be attached before that button is used.
        /// </summary>
        private void SetEmailDefaults(object sender, EventArgs e)
        {
            DefaultEmailClick(sender, e);

        }
        /// <summary>
        /// Builds email settings from the site options, keeping the SmtpClient's default host when
        /// ServerHost is empty. Unlike SetupForm it does not drop blank recipients, so each
        /// comma-separated piece of SendTo must parse as an address or MailAddress throws.
        /// </summary>
        private Email SetUpEmailInformation(EmailSettingsConfiguration options)
        {
            Email settings = new Email();

            settings.Client = new System.Net.Mail.SmtpClient();
            if (options.ServerHost != "") settings.Client.Host = options.ServerHost;

            settings.Client.Port = options.EmailPort;
            settings.From = new ServerCredentials(options.SendFrom, options.SendFromPass, false);
            settings.Body = options.MessageBody;
            settings.subject = options.Subject;

            settings.Authentication = options.Authentication;
            settings.SSL = options.SSL;

            settings.To = new List<System.Net.Mail.MailAddress>();
            string[] recipiants = options.SendTo.Split(',');
            foreach (string recip in recipiants)
                settings.To.Add(new System.Net.Mail.MailAddress(recip));

            return settings;
        }
        /// <summary>
        /// Hides this form and shows the email form without blocking, then centres the email form
        /// over this one, clamped at zero. Example: Location.X 100, Width 375 and Emailer.Width 400
        /// give 100 + (-25)/2 = 100 - 12 = 88, because integer division truncates toward zero.
        /// </summary>
        private void btn_ConfigureEmail_Click(object sender, EventArgs e)
        {
            Hide();
            Emailer.Show();

            int x = Location.X + (Width - Emailer.Width) / 2;
            int y = Location.Y + (Height - Emailer.Height) / 2;
            Emailer.Location = new Point(Math.Max(x, 0), Math.Max(y, 0));
        }
        /// <summary>
        /// Only a confirmed dialog replaces the path. The TextChanged that follows refreshes the OK
        /// state.
        /// </summary>
        private void btn_Browse_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                tb_File.Text = ofd.FileName;
            }
        }
        /// <summary>
        /// Fills an ExpertTrigger with the form's settings while building the Trigger and Action
        /// lists. Those lists then replace the item's watchdog, and the form closes with
        /// DialogResult.OK.
        /// </summary>
        private void btn_Ok_Click(object sender, EventArgs e)
        {
            Sounds mysound = new Sounds();

            ExpertTrigger trigger = new ExpertTrigger(TriggerItem);
            List<Trigger> triggers = new List<Trigger>();
            List<Action> actions = new List<Action>();

            // Each of these ifs stores the control state in the ExpertTrigger and then branches on
            // that same value.
            if (trigger.ValueChange.Enabled = cb_ValueTrigger.Checked)
            {

                // Value changes rules out the other value modes, so their ExpertTrigger parts are
                // switched off.
                if (trigger.ValueChange.ValueChanges.Enabled = rb_valuechanges1.Checked)
                {
                    Trigger t1 = new ValueChangesTrigger();
                    triggers.Add(t1);
                    trigger.ValueChange.ValNoChange.Enabled = false;
                    trigger.ValueChange.ValueOperandTwo.Enabled = false;
                    trigger.ValueChange.ValueOperandOne.Enabled = false;
                }
                else
                {
                    // Reached for both No change and Value specific. The duration is cast to int,
                    // and the designer caps it at 1000000 seconds.
                    if (trigger.ValueChange.ValNoChange.Enabled = rb_NoChange.Checked)
                    {
                        Trigger t2 = new ValueNoChangeTrigger();
                        (t2 as ValueNoChangeTrigger).Seconds = (int)nud_ChangeTime1.Value;
                        triggers.Add(t2);
                        trigger.ValueChange.ValNoChange.Seconds = (int)nud_ChangeTime1.Value;
                        trigger.WaitToTrigger = 0;
                    }

                    // The comparison trigger is built in either mode whenever operand one has
                    // non-blank text, so a No change setup that still has operand text saves both
                    // triggers.
                    ValueComparisonTrigger t1 = null;

                    if (tb_EqualToOperandOne.Text.Trim() != "")
                    {
                        t1 = new ValueComparisonTrigger();
                        t1.ValueOperandOne.Enabled = true;
                        t1.ValueOperandOne.Operand = cmb_OperandsOne.SelectedIndex.ToString();
                        t1.ValueOperandOne.Value = tb_EqualToOperandOne.Text.Trim();

						trigger.ValueChange.ValueOperandOne.Enabled = true;
                        trigger.ValueChange.ValueOperandOne.Operand = cmb_OperandsOne.SelectedIndex.ToString();
                        trigger.ValueChange.ValueOperandOne.Value = tb_EqualToOperandOne.Text.Trim();
                    }
                    // The second operand is kept only when its box is ticked, a relationship is
                    // selected and its text is non-blank; otherwise the comparison uses operand
                    // one alone.
                    if ((t1 != null) &&
                                     (cb_SecondOperand.Checked == true) &&
                                     (cmb_OperandsRelationship.SelectedIndex != -1) &&
                                      (tb_EqualToOperandTwo.Text.Trim() != ""))
                    {
                        t1.ValueOperandTwo.Enabled = true;
                        t1.ValueOperandTwo.Operand = cmb_OperandsTwo.SelectedIndex.ToString();
                        t1.ValueOperandTwo.Value = tb_EqualToOperandTwo.Text.Trim();
                        t1.OperandRelationship = cmb_OperandsRelationship.SelectedIndex.ToString();
                        trigger.ValueChange.bOperandTwo = true;
                        trigger.ValueChange.sOperandRelationship = cmb_OperandsRelationship.SelectedIndex.ToString();
                        trigger.ValueChange.ValueOperandTwo.Enabled = true;
                        trigger.ValueChange.ValueOperandTwo.Operand = cmb_OperandsTwo.SelectedIndex.ToString();
                        trigger.ValueChange.ValueOperandTwo.Value = tb_EqualToOperandTwo.Text.Trim();
                    }
                    if(t1 != null)
                        triggers.Add(t1);
                }

            }

            // One QualityTrigger carries both flags, and none is added when both boxes are clear.
            if ((cb_Badquality.Checked == true) || (cb_Uncertainquality.Checked == true))
            {
                Trigger t1 = new QualityTrigger();
                (t1 as QualityTrigger).QualityBad = cb_Badquality.Checked;
                (t1 as QualityTrigger).QualityUncertain = cb_Uncertainquality.Checked;
                triggers.Add(t1);
            }

            trigger.QualityBad = cb_Badquality.Checked;
            trigger.QualityUncertain = cb_Uncertainquality.Checked;
            trigger.Disconnected = cb_Disconnected.Checked;
            trigger.WaitForGoodStatus = cb_CheckForGoodStatus.Checked;
            trigger.DontTriggerWhenNull = cb_DontFireWhenNull.Checked;
            // The Trigger when radio buttons map to two flags: On Change sets both, True sets only
            // TriggerTrue, and False sets only TriggerFalse. SetupForm reverses this mapping using
            // the first trigger.
            if (rbtn_OnChange.Checked)
            {
                trigger.TriggerFalse = true;
                trigger.TriggerTrue = true;
            }
            else if (rbtn_True.Checked)
            {
                trigger.TriggerFalse = false;
                trigger.TriggerTrue = true;
            }
            else
            {
                trigger.TriggerFalse = true;
                trigger.TriggerTrue = false;
            }
            // Replaces the zero set earlier for the no-change case.
            if (cb_WaitTime.Checked)
               trigger.WaitToTrigger = (int)nud_WaitTime.Value;
            else
                trigger.WaitToTrigger = 0;

            triggers.ForEach(t => t.WaitForGoodStatus = cb_CheckForGoodStatus.Checked);
            triggers.ForEach(t => t.DontTriggerWhenNull = cb_DontFireWhenNull.Checked);

            // Every trigger built above gets the same options and true/false flags, so SetupForm
            // can read them back from the first trigger or check them across all of them.
            foreach (Trigger t in triggers)
            {
                t.WaitForGoodStatus = cb_CheckForGoodStatus.Checked;
                t.DontTriggerWhenNull = cb_DontFireWhenNull.Checked;
                if (rbtn_OnChange.Checked)
                {
                    t.TriggerFalse = true;
                    t.TriggerTrue = true;
                }
                else if (rbtn_True.Checked)
                {
                    t.TriggerFalse = false;
                    t.TriggerTrue = true;
                }
                else
                {
                    t.TriggerFalse = true;
                    t.TriggerTrue = false;
                }
            }

            // A new RedundancyAction is added for each one in supportedactions, and no checkbox is
            // consulted.
            foreach (Action a in supportedactions)
            {
                Action newaction = null;

                if (a is RedundancyAction)
                {
                    newaction = new RedundancyAction();
                }
                else
                    continue;
                actions.Add(newaction);
            }

            if (cb_PlaySound.Checked)
            {
                // Reuses the first supported PlaySoundAction instance. The list must contain one
                // whenever the box is checked, and the designer checks it by default, or the index
                // throws.
                List<Action> listofaction = supportedactions.Where(t => t is PlaySoundAction).ToList();

                actions.Add(listofaction[0]);
            }

            if (cb_ExecuteFile.Checked && tb_File.Text != "")
            {
                StartFileAction sfa = new StartFileAction(tb_File.Text);
                actions.Add(sfa);
            }
            // tb_OutputItem starts with non-empty prompt text, so this action can be built with a
            // null item when nothing was dropped; SetupForm handles that case on reload.
            if (cb_OutputItem.Checked && tb_OutputItem.Text != "" && tb_WriteValue.Text != "")
            {
                EItem item = tb_OutputItem.Tag as EItem;
                WriteValueAction sfa = new WriteValueAction(item, tb_WriteValue.Text);
                actions.Add(sfa);
            }
            if (cb_ArchiveAction.Checked)
            {
                ArchiveAction aa = new ArchiveAction();
                actions.Add(aa);
            }
            if (cb_SyncArchive.Checked)
            {
                SynchronizeAction aa = new SynchronizeAction();
                actions.Add(aa);
            }

            // Email is added only after the email form reports an action through bActionSet.
            if (cb_SendEmail.Checked && Emailer.bActionSet)
            {
                EmailAction ea = Emailer.Action;

                actions.Add(ea);
            }


            // An active watchdog is disposed before CreateWatchdog replaces it.
            if (TriggerItem.Watchdog != null && TriggerItem.Watchdog.Active)
                TriggerItem.Watchdog.Dispose();
            TriggerItem.CreateWatchdog(triggers, actions);

            Emailer.Close();


            // OKClick is raised after DialogResult is set. Close then runs
            // ItemWatchDogSetup_FormClosing, which raises CancelClick as well, so subscribers get
            // both events on OK.
            this.DialogResult = DialogResult.OK;

           
            if (OKClick != null)
                OKClick(triggeritem, e);


            this.Close();
        }
        /// <summary>
        /// Each quality and connection box only refreshes the OK state.
        /// </summary>
        private void cb_Badquality_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        private void cb_Uncertainquality_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        private void cb_Disconnected_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        /// <summary>
        /// CancelClick is raised here and again by the FormClosing handler when Close runs.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
          
            if (CancelClick != null)
                CancelClick(triggeritem, e);


            this.Close();
        }
        private void cb_WaitTime_CheckedChanged(object sender, EventArgs e)
        {
            nud_WaitTime.Enabled = cb_WaitTime.Checked;
        }
        /// <summary>
        /// The path box and Browse button follow the checkbox. OK is rechecked because a ticked box
        /// with a path counts as an action.
        /// </summary>
        private void cb_ExecuteFile_CheckedChanged(object sender, EventArgs e)
        {
            btn_Browse.Enabled = cb_ExecuteFile.Checked;
            tb_File.Enabled = cb_ExecuteFile.Checked;

            OkEnabled();
        }
        /// <summary>
        /// The Configure button can be used only while email is ticked.
        /// </summary>
        private void cb_SendEmail_CheckedChanged(object sender, EventArgs e)
        {
            btn_ConfigureEmail.Enabled = cb_SendEmail.Checked;
            OkEnabled();
        }
        /// <summary>
        /// Turning Value off disables all three value radio buttons and the comparison group
        /// together.
        /// </summary>
        private void cb_ValueTrigger_CheckedChanged(object sender, EventArgs e)
        {
            rb_valuechanges1.Enabled = cb_ValueTrigger.Checked;
            rb_ValueSpecific.Enabled = cb_ValueTrigger.Checked;
            rb_NoChange.Enabled = cb_ValueTrigger.Checked;
            gb_ValueSpecific.Enabled = cb_ValueTrigger.Checked;
            OkEnabled();
        }
        /// <summary>
        /// OK is enabled when at least one of Disconnected, Uncertain, Bad or Value is ticked and
        /// at least one action is chosen (execute with a non-empty path, sound, sync, archive,
        /// email or reconnect). It is also enabled, independently, when a write action is complete:
        /// item dropped, non-blank value and Write ticked. &amp;&amp; binds tighter than ||, so the
        /// nested operand tests sit behind cb_ValueTrigger.Checked == false and do not change the
        /// result. Example: Bad quality with no action boxes ticked gives disabled.
        /// </summary>
        private void OkEnabled()
        {
            btn_Ok.Enabled = !(
                        (cb_Disconnected.Checked == false &&
                        cb_Uncertainquality.Checked == false &&
                        cb_Badquality.Checked == false &&
                        cb_ValueTrigger.Checked == false &&
                         (cb_ValueTrigger.Checked == false ||
                          rb_ValueSpecific.Checked == false ||
                          rb_NoChange.Checked == false &&
                           (cmb_OperandsOne.SelectedIndex == -1 ||
                            tb_EqualToOperandOne.Text.Trim() == "" ||
                            cb_SecondOperand.Checked == true) &&
                           (cmb_OperandsOne.SelectedIndex == -1 ||
                            tb_EqualToOperandOne.Text.Trim() == "" ||
                            cb_SecondOperand.Checked == false ||
                            cmb_OperandsTwo.SelectedIndex == -1 ||
                            tb_EqualToOperandTwo.Text.Trim() == "" ||
                            cmb_OperandsRelationship.SelectedIndex == -1)))
                        ||
                        (cb_ExecuteFile.Checked == false || tb_File.Text == "")
                        &&
                        (cb_PlaySound.Checked == false &&
                        cb_SyncArchive.Checked == false &&
                        cb_ArchiveAction.Checked == false &&
                        cb_SendEmail.Checked == false && cb_ReconnectServer.Checked == false)
                    )
                        ||
                        (tb_OutputItem.Tag != null &&
                        tb_WriteValue.Text.Trim() != "" && cb_OutputItem.Checked == true);
        }
        private void cb_PlaySound_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        private void cb_RedundantSwitchover_CheckedChanged(object sender, EventArgs e)
        {
        }
        private void cb_CheckForGoodStatus_CheckedChanged(object sender, EventArgs e)
        {

        }
        private void cb_ReconnectServer_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        /// <summary>
        /// Enables the same box as rb_NoChange_CheckedChanged, plus the seconds label, and
        /// refreshes the OK state.
        /// </summary>
        private void cb_NoChange1_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
            nud_ChangeTime1.Enabled = rb_NoChange.Checked;
            lbl_Seconds.Enabled = nud_ChangeTime1.Enabled;
        }
        /// <summary>
        /// The comparison group follows this radio button's Enabled state, which the Value checkbox
        /// sets, while operand one follows its Checked state. The second operand's controls need
        /// both this radio button and cb_SecondOperand, and both branches for tb_EqualToOperandOne
        /// come down to this radio button's Checked state.
        /// </summary>
        private void rb_ValueSpecific_CheckedChanged(object sender, EventArgs e)
        {
            gb_ValueSpecific.Enabled = rb_ValueSpecific.Enabled;
            cmb_OperandsOne.Enabled = rb_ValueSpecific.Checked;
            cb_SecondOperand.Enabled = rb_ValueSpecific.Checked;
            bool b2operand = false;
            if (rb_ValueSpecific.Checked)
                if (cb_SecondOperand.Checked == true)
                    b2operand = true;
            cmb_OperandsTwo.Enabled = b2operand;
            tb_EqualToOperandTwo.Enabled = b2operand;
            cmb_OperandsRelationship.Enabled = b2operand;
            if (rb_ValueSpecific.Checked)
                tb_EqualToOperandOne.Enabled = cmb_OperandsOne.Enabled;
            else
                tb_EqualToOperandOne.Enabled = rb_ValueSpecific.Checked;
            // The duration box follows rb_NoChange, and the seconds label follows the box.
            if (rb_ValueSpecific.Checked == true)
                nud_ChangeTime1.Enabled = rb_NoChange.Checked;
            else
                nud_ChangeTime1.Enabled = rb_ValueSpecific.Checked;

            lbl_Seconds.Enabled = nud_ChangeTime1.Enabled;
            OkEnabled();
        }
        private void rb_valuechanges1_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        private void tb_EqualTo_TextChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        private void cb_SyncCSV_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        /// <summary>
        /// Toggles only the second operand's controls; rb_ValueSpecific_CheckedChanged recomputes
        /// them from both conditions.
        /// </summary>
        private void cb_SecondOperand_CheckedChanged(object sender, EventArgs e)
        {
            cmb_OperandsTwo.Enabled = cb_SecondOperand.Checked;
            tb_EqualToOperandTwo.Enabled = cb_SecondOperand.Checked;
            cmb_OperandsRelationship.Enabled = cb_SecondOperand.Checked;

            OkEnabled();
        }
        private void tb_EqualToOperandTwo_TextChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        private void cmb_OperandsRelationship_SelectedIndexChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        private void cmb_OperandsOne_SelectedIndexChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        private void cmb_OperandsTwo_SelectedIndexChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        private void cb_CSVSnapShot_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        private void cmb_CSVArchives_TextChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        private void tb_File_TextChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        /// <summary>
        /// Runs on every close, including after OK, and raises CancelClick with the edited item as
        /// sender.
        /// </summary>
        private void ItemWatchDogSetup_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(CancelClick != null)
                CancelClick(triggeritem, e);
        }
        /// <summary>
        /// The value box follows the Write checkbox. tb_OutputItem is read-only and is filled only
        /// by dropping an item on it.
        /// </summary>
        private void cb_OutputItem_CheckedChanged(object sender, EventArgs e)
        {
            tb_WriteValue.Enabled = cb_OutputItem.Checked;
            OkEnabled();
        }
        /// <summary>
        /// Accepts three payloads, tested without format conversion: a TreeNode whose Tag is an
        /// EItem, a single EItem, or a List&lt;EItem&gt;. Virtual and non-writable items get the No
        /// cursor and no effect, and a list is accepted only if it has exactly one element.
        /// </summary>
        private void tb_OutputItem_DragOver(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode Node = new TreeNode();
                try
                {
                    // If extraction fails, the empty node is kept; its null Tag is not an EItem,
                    // so the effect stays unchanged.
                    Node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception)
                { }

                Resource r = (Resource)Node.Tag;

                if (r is EItem)
                {
                    if (r is EVirtualItem || r as EItem != null && !(r as EItem).Properties.Writeable)
                    {
                        Cursor = Cursors.No;
                        e.Effect = DragDropEffects.None;
                    }
                    else
                    {
                        Cursor = Cursors.Hand;
                        e.Effect = DragDropEffects.Copy;
                    }
                }
                
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem item = null;

                try
                {
                    item = (EItem)e.Data.GetData(typeof(EItem));
                }
                catch (Exception)
                { }

                if (item is EVirtualItem || !item.Properties.Writeable)
                {
                    Cursor = Cursors.No;
                    e.Effect = DragDropEffects.None;
                }
                else
                {
                    Cursor = Cursors.Hand;
                    e.Effect = DragDropEffects.Copy;
                }
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> items = null;

                try
                {
                    items = (List<EItem>)e.Data.GetData(typeof(List<EItem>).ToString());
                }
                catch (Exception)
                { }
                // Two or more items are refused because the write action targets a single item.
                if (items.Count() == 1)
                {
                    if (items[0] is EVirtualItem ||  !items[0].Properties.Writeable)
                    {
                        Cursor = Cursors.No;
                        e.Effect = DragDropEffects.None;
                    }
                    else
                    {
                        Cursor = Cursors.Hand;
                        e.Effect = DragDropEffects.Copy;
                    }
                }
                else
                {
                    Cursor = Cursors.No;
                    e.Effect = DragDropEffects.None;
                }
            }
        }
        /// <summary>
        /// Stores the dropped item in the box's Tag, which btn_Ok_Click and OkEnabled read, and
        /// shows the item's friendly name.
        /// </summary>
        private void tb_OutputItem_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode Node = new TreeNode();
                try
                {
                    Node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception)
                { }

                Resource r = (Resource)Node.Tag;
                List<EItem> items = new List<EItem>();
                // This path relies on DragOver having refused virtual and non-writable items, and
                // checks only the type here.
                if (r is EItem)
                {
                    tb_OutputItem.Text = (r as EItem).UserFriendlyName;
                    tb_OutputItem.Tag = r;
                }

            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem item = null;

                try
                {
                    item = (EItem)e.Data.GetData(typeof(EItem));
                }
                catch (Exception)
                { }
                if (item.Properties.Writeable)
                {
                    tb_OutputItem.Text = item.UserFriendlyName;
                    tb_OutputItem.Tag = item;
                }
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> items = null;

                try
                {
                    items = (List<EItem>)e.Data.GetData(typeof(List<EItem>).ToString());
                }
                catch (Exception)
                { }
                if (items.Count() == 1)
                {
                    if (items[0] is EVirtualItem ||  !items[0].Properties.Writeable)
                    {
                        //parameter return type is not permissable
                    }
                    else
                    {
                        tb_OutputItem.Text = items[0].UserFriendlyName;
                        tb_OutputItem.Tag = items[0];
                    }
                }
            }
            // Restores the cursor that DragOver changed and refreshes OK, since a complete write
            // action can enable it on its own.
            this.Cursor = Cursors.Default;
            OkEnabled();
        }
        private void tb_WriteValue_TextChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }

        private void cb_FlipConnection_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }

        /// <summary>
        /// Unlike cb_NoChange1_CheckedChanged, this leaves lbl_Seconds and the OK state unchanged.
        /// </summary>
        private void rb_NoChange_CheckedChanged(object sender, EventArgs e)
        {
            nud_ChangeTime1.Enabled = rb_NoChange.Checked;
        }

        /// <summary>
        /// The designer wires the Sync, Flip servers and Archive checkboxes to this handler, and it
        /// only refreshes the OK state.
        /// </summary>
        private void cb_SyncArchive_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
    }
}
