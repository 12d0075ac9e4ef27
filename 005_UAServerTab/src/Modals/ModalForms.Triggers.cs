/*
 * Runs the watchdog trigger dialog for one item. SetupForm fills the tabs from the item's existing
 * watchdog, or from its remote watchdog for items on a redundancy server. It also uses the
 * supported actions to add one row each for archive, synchronize, sound and email actions to the
 * Actions tab. Most check boxes and text fields call OkEnabled, which keeps OK disabled until a
 * trigger source and a usable action are chosen. Email settings live in a separate
 * Email_Configuration dialog held in Emailer; this form hides itself while that dialog is open and
 * is shown again by the dialog's OK or Cancel events. On OK, btn_Ok_Click turns the controls into
 * Trigger and Action lists, disposes the item's watchdog if it is active, calls CreateWatchdog and
 * closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Timers;
using System.Net.Mail;

using Resources;
using CommonInterfaces;
using ConfigurationClasses;
using Modals;
using Action = Resources.Action;

namespace Modals
{
    /// <summary>
    /// Modal form that configures the actions taken when a trigger event occurs
    /// and defines the parameters of the trigger event (e.g. value comparisons, bad and uncertain quality)
    /// </summary>
    public partial class TriggerForm : Form
    {
        #region private data members
        
        // description of item for which watchdog actions are configured
        private EItem triggeritem;
        private UAServer theserver;

        /// <summary>
        /// Items handed to the email dialog through AddItems. It starts empty and is replaced by a
        /// saved ExpertAction's item list; when it is still empty at that point, the edited item
        /// alone is passed instead.
        /// </summary>
        private List<EItem> ActionItems = new List<EItem>();
        /// <summary>
        /// Email settings dialog used by SetupForm and both email buttons. Emailconfigure_Click
        /// swaps in a new instance, and btn_Ok_Click reads recipients and server details from
        /// whichever instance is held at that moment, then closes it.
        /// </summary>
        private Email_Configuration Emailer = new Email_Configuration();
        private ErrorProvider m_error = new ErrorProvider();
        /// <summary>
        /// Servers whose UserFriendlyName fills both the archive and alternate-server combo boxes,
        /// in list order. btn_Ok_Click maps the chosen name back to an entry with FindIndex, so
        /// with duplicate names the first match wins. Stays null when the form is built with the
        /// three-argument constructor.
        /// </summary>
        private List<Resources.Resource> m_CSVServers = null;

        /// <summary>
        /// Email defaults from the five-argument constructor; SetupForm receives the same object as
        /// a parameter and uses the parameter.
        /// </summary>
        private EmailSettingsConfiguration Options = null;


        #endregion
        #region public data members

        /// <summary>
        /// Base items and actions that the form can configure. Delivered to or from Main Forms.
        /// Items may have additional or more specific actions attached to them.
        /// </summary>
        public List<Action> supportedactions = new List<Action>();
        public List<Trigger> supportedtriggers = new List<Trigger>();

        #endregion
        /// <summary>
        /// returns the item for which watchdog actions are being configured
        /// </summary>
        public EItem TriggerItem
        {
            get { return triggeritem; }
        }

        /// <summary>
        /// Used for a new trigger. InitializeComponent must run first because SetupForm writes to
        /// the designer controls, and m_CSVServers must be set before SetupForm because that is
        /// where the combo boxes are filled.
        /// </summary>
        public TriggerForm(EItem item, ConfigurationClasses.EmailSettingsConfiguration options, List<Resources.Resource> _CSVServers, List<Trigger> supportedtriggers,List<Action>supportedactions)
        {
            InitializeComponent();
            Options = options;
            m_CSVServers = _CSVServers;

            SetupForm(item, options, supportedtriggers, supportedactions);
        }

        /// <summary>
        /// Used to edit an item that already has a watchdog. It takes no server list, so
        /// m_CSVServers stays null and the archive and alternate-server combo boxes stay empty.
        /// </summary>
        public TriggerForm(EItem existingtriggeritem, List<Action> supportedactions, ConfigurationClasses.EmailSettingsConfiguration options)
        {

            InitializeComponent();
            triggeritem = existingtriggeritem;

            // Merges saved actions with supported ones. Saved actions come first, and a supported
            // action is added only when no entry of the same runtime type is present. Example:
            // saved [ExpertAction] and supported [ExpertAction, EmailAction] give [saved
            // ExpertAction, supported EmailAction], so the saved settings win.
            List<Action> tempactions = new List<Action>();
            tempactions.AddRange(existingtriggeritem.Watchdog.Actions);
            foreach (Action action in supportedactions)
            {
                if (!tempactions.Exists(delegate(Action a) { return (a.GetType() == action.GetType()); }))
                {
                    tempactions.Add(action);
                }
            }
            SetupForm(triggeritem, options, triggeritem.Watchdog.Triggers, tempactions);
        }

        /// <summary>
        /// Shared set-up path for both constructors. It picks the watchdog to read, builds the
        /// Actions tab rows, fills the controls from a configured watchdog, prepares the email
        /// dialog and finally adjusts which controls are enabled by item type. That last step runs
        /// after the action loops and can override their Enabled settings.
        /// </summary>
        void SetupForm(EItem item, EmailSettingsConfiguration options, List<Trigger> supportedtriggers, List<Action> supportedactions)
        {

            // Email settings, plus a message for recipients, handed to Emailer.Initialize further
            // down. Both stay as empty defaults unless a saved ExpertAction supplies values.
            CommonInterfaces.Email MessageConfiguration = new CommonInterfaces.Email();
            System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();
           

            // Selects the first entry of each combo box (AND and ==) so the comparison fields
            // never start without an operator. Each assignment also raises SelectedIndexChanged,
            // which recomputes the OK button.
            cmb_OperandsRelationship.SelectedIndex = 0;
            cmb_OperandsOne.SelectedIndex = 0;
            cmb_OperandsTwo.SelectedIndex = 0;
            // setup the initial parameters
            WatchDog triggers = null;
            // Items on a server whose Url ends with /Redundancy, compared case-insensitively, are
            // edited through the RemoteWatchdog of the item viewed as a UAItem. All other items
            // use their own Watchdog.
            if (item != null && item.Server.Url.ToLower().EndsWith(("/Redundancy").ToLower()))
            {
                triggers = ((item as UAItem).RemoteWatchdog);
            }
            else triggers = item.Watchdog;
            // The Triggers tab page is removed for every item, so Trigger Event, Action, Options
            // and Actions are the tabs that remain.
            Triggers.TabPages.Remove(Triggerstabpage);
            // configure the settings on the form
            //if this is a redundant item and it has a redundant action already then show that information on the main page
            foreach (Action action in supportedactions)
            {
                // Every supported action is copied into the public supportedactions list, which
                // btn_Ok_Click iterates to build the saved actions.
                this.supportedactions.Add(action);
                if (action  is RedundancyAction)
                {
                    RedundancyAction reaction = action  as RedundancyAction;
                    cb_RedundantSwitchover.Checked = reaction.InitiateSwitchOver;
                    p_Regular.BringToFront();
                    cb_RedundantSwitchover.Enabled = true;
                    // Checked was just set from InitiateSwitchOver and is now forced to true, so
                    // the box always ends checked here. Its CheckedChanged handler then clears
                    // cb_CheckForGoodStatus. A saved RedundancyAction read later in the Configured
                    // block can set it back to its stored value.
                    cb_RedundantSwitchover.Checked = true;
                    cb_ReconnectServer.Enabled = false;
                    cb_FlipConnection.Enabled = false;
                    Text = "Trigger on \"" + item.UserFriendlyName + "\" item";

                    SetFormSize(true);
                }
                else if (action  is ArchiveAction)
                {

                    // An archive action removes the Action tab page, so the rows on the Actions
                    // tab are where actions are set for this item.
                    Triggers.TabPages.Remove(tabPage2);

                    // add the acton
                    FlowLayoutPanel p = new FlowLayoutPanel();

                    p.AutoSize = true;
                    // Each row keeps its Action in Tag. btn_Ok_Click adds the Tag of every row
                    // whose first check box is checked.
                    p.Tag = action;
                    p.FlowDirection = FlowDirection.LeftToRight;
                    p.Text = "Archive";
                    CheckBox c = new CheckBox();
                    c.Text = "Archive when TRUE and pause when FALSE";
                    c.AutoSize = true;
                    // Pre-checked when the chosen watchdog already holds an ArchiveAction. The
                    // null-conditional chain turns a missing watchdog or action list into false.
                    c.Checked = triggers?.Actions?.OfType<ArchiveAction>().Any() == true;
                    c.Tag = action;
                    p.Controls.Add(c);
                    flowLayoutPanelactions.Controls.Add(p);

                }
                else if (action  is SynchronizeAction)
                {

                    FlowLayoutPanel p = new FlowLayoutPanel();

                    p.AutoSize = true;
                    p.Tag = action;
                    p.FlowDirection = FlowDirection.LeftToRight;
                    p.Text = "Archive";
                    CheckBox c = new CheckBox();
                    c.Text = "Archive items once when trigger occurs";
                    // The synchronize row always starts unchecked, and its Specify Items button is
                    // handled by ArchiveConfigure_Click.
                    c.Checked = false;
                    p.Controls.Add(c);

                    Button b = new Button();
                    b.Text = "Specify Items";
                    b.Click += ArchiveConfigure_Click;
                    p.Controls.Add(b);
                    p.Tag = action;
                    flowLayoutPanelactions.Controls.Add(p);
                }
                else if (action  is PlaySoundAction)
                {

                    FlowLayoutPanel p = new FlowLayoutPanel();

                    p.AutoSize = true;
                    p.Tag = action;
                    p.FlowDirection = FlowDirection.LeftToRight;
                    p.Text = "Archive";
                    CheckBox c = new CheckBox();
                    c.Text = "Play sound";
                    // Pre-checked only when the watchdog already holds a PlaySoundAction, using
                    // the same null-safe test as the archive row.
                    c.Checked = triggers?.Actions?.OfType<PlaySoundAction>().Any() == true;
                    c.Tag = action;
                    p.Controls.Add(c);
                    flowLayoutPanelactions.Controls.Add(p);

                }
                else if (action  is EmailAction)
                {
                    FlowLayoutPanel p = new FlowLayoutPanel();

                    p.AutoSize = true;
                    p.Tag = action;
                    p.FlowDirection = FlowDirection.LeftToRight;
                    p.Text = "Send Email";
                    CheckBox c = new CheckBox();
                    c.Text = "Send Email";
                    // The email row always starts unchecked. Its Configure button opens a modal
                    // email dialog through Emailconfigure_Click.
                    c.Checked = false;
                    p.Controls.Add(c);

                    Button b = new Button();
                    b.Text = "Configure";
                    b.Click += Emailconfigure_Click;
                    p.Controls.Add(b);
                    p.Tag = action;
                    flowLayoutPanelactions.Controls.Add(p);
                }
            }
            // Both combo boxes get the same names in the same order. Nothing is added when no
            // server list was given.
            if (m_CSVServers != null)
            {
                foreach (Resources.Resource res in m_CSVServers)
                {
                    cmb_CSVArchives.Items.Add(res.UserFriendlyName);
                    cmb_AlternateServer.Items.Add(res.UserFriendlyName);
                }
            }
            #region items
            // Saved settings are loaded only when the watchdog exists and reports Configured.
            // Otherwise the designer defaults stay, such as Value changes and sound feedback
            // checked.
            if ((item!=null)&&(triggers!=null) && triggers.Configured)
            {
                // Only the first QualityTrigger is read. Without one, both quality boxes are
                // cleared.
                QualityTrigger qualtrig = triggers.Triggers.FirstOrDefault(t => t is QualityTrigger) as QualityTrigger;
                if (qualtrig != null)
                {
                    cb_Badquality.Checked = qualtrig.QualityBad;
                    cb_Uncertainquality.Checked = qualtrig.QualityUncertain;
                }
                else
                {
                    cb_Badquality.Checked = false;
                    cb_Uncertainquality.Checked = false;
                }
                DisconnectedFromServerTrigger sttrig = triggers.Triggers.FirstOrDefault(t => t is DisconnectedFromServerTrigger) as DisconnectedFromServerTrigger;
                // This check box is hidden in the designer, but its state still feeds btn_Ok_Click
                // and OkEnabled.
                cb_Disconnected.Checked = (sttrig == null) ? false : true;

                ValueChangesTrigger vchangestrig = triggers.Triggers.FirstOrDefault(t => t is ValueChangesTrigger) as ValueChangesTrigger;
                if (vchangestrig != null)
                {
                    cb_ValueTrigger.Checked = true;
                    rb_valuechanges1.Checked = true;
                }
                ValueNoChangeTrigger valnotr = triggers.Triggers.FirstOrDefault(t => t is ValueNoChangeTrigger) as ValueNoChangeTrigger;
                if (valnotr != null)
                {
                    cb_ValueTrigger.Checked = true;
                    // rb_ValueSpecific, rb_NoChange and rb_valuechanges1 sit directly in the same
                    // group box, so checking one clears the others. After these two lines,
                    // rb_NoChange is the one selected.
                    rb_ValueSpecific.Checked = true;
                    rb_NoChange.Checked = true;
                    nud_ChangeTime1.Enabled = true;

                }

                // TrueForAll returns true for an empty list, so a watchdog with no triggers checks
                // both boxes. Otherwise a single trigger with the flag false clears the box; for
                // example, flags [true, false] leave it unchecked.
                cb_DontFireWhenNull.Checked = triggers.Triggers.TrueForAll(t => t.DontTriggerWhenNull);
                cb_CheckForGoodStatus.Checked = triggers.Triggers.TrueForAll(t => t.WaitForGoodStatus);


                // Restores controls from the saved actions. If the list holds several
                // ExpertActions, the last one read decides the controls.
                foreach (Action action in triggers.Actions)
                {
                    if (action is ExpertAction)
                    {
                        ExpertAction tempexpert = action as ExpertAction;

                        cb_ExecuteFile.Checked = tempexpert.ExecuteFile;
                        tb_File.Text = tempexpert.FileName;
                        cb_PlaySound.Checked = tempexpert.PlaySound;
                        cb_SendEmail.Checked = tempexpert.SendEmail;
                        cb_ReconnectServer.Checked = tempexpert.ReconnectServer;
                        cb_FlipConnection.Checked = tempexpert.AlternateServerConnection;
                        cb_CSVSnapShot.Checked=tempexpert.CSVSnapshot;
                        cb_SyncCSV.Checked=tempexpert.CSVSync;
                        cb_OutputItem.Checked = tempexpert.WriteOutput;

                        if(tempexpert.WriteValue!=null)tb_WriteValue.Text = (tempexpert.WriteValue);

                        // The output item is restored only while writing is enabled. Its Tag holds
                        // the item that btn_Ok_Click later stores as OutputItem.
                        if (cb_OutputItem.Checked && tempexpert.OutputItem != null)
                        {
                            tb_OutputItem.Text = tempexpert.OutputItem.UserFriendlyName;
                            tb_OutputItem.Tag = tempexpert.OutputItem;
                        }

                        // Keeps a reference to the saved item list, which is passed to the email
                        // dialog below.
                        ActionItems = tempexpert.items;

                        // The designer limits this box to 0 through 1,000,000, and NumericUpDown
                        // throws when a stored wait time falls outside that range.
                        if (tempexpert.CSVSnapshot) nud_CSVWaitTimeAfterTrigger.Value=((decimal)tempexpert.iCSVSnapshotWaitAfter);
                        if (tempexpert.CSVSync) cmb_CSVArchives.SelectedItem = tempexpert.CSVServer.UserFriendlyName;

                        // btn_Ok_Click saves the alternate server in CSVServer as well, so both
                        // combo boxes read back from that one field.
                        if (tempexpert.AlternateServerConnection) cmb_AlternateServer.SelectedItem = tempexpert.CSVServer.UserFriendlyName;

                        // When email was enabled, MessageConfiguration becomes the saved MailInfo
                        // object itself, so the field assignments below write into that object.
                        if (tempexpert.SendEmail) MessageConfiguration = tempexpert.MailInfo;
                        
                        // With no saved message or no To list, the email settings are rebuilt from
                        // the global options. Otherwise the saved server, credentials, subject and
                        // body are copied, and the saved To and CC addresses go into the local
                        // message passed to Emailer.
                        if (tempexpert == null || tempexpert.MessageToSend == null || (tempexpert.MessageToSend.To == null)||tempexpert.MessageToSend.To==null)
                            MessageConfiguration = SetUpEmailInformation(options);
                        else
                        {
                            MessageConfiguration.SSL = tempexpert.UseSSl;
                            MessageConfiguration.Authentication = tempexpert.UseCredentials;
                            MessageConfiguration.Body = tempexpert.OriginalBody;
                            // A fresh SmtpClient carries only the host and port taken from the
                            // action.
                            MessageConfiguration.Client = new SmtpClient();
                            MessageConfiguration.Client.Host = tempexpert.EmailServer;
                            MessageConfiguration.Client.Port = tempexpert.PortNumber;
                            MessageConfiguration.From = tempexpert.MailInfo.From;
                            MessageConfiguration.From.Password = tempexpert.MailInfo.From.Password;
                            MessageConfiguration.subject = tempexpert.OriginalSubject;

                            foreach (MailAddress add in tempexpert.MessageToSend.To)
                            {
                                message.To.Add(add);
                            }
                            foreach (MailAddress add in tempexpert.MessageToSend.CC)
                            {
                                message.CC.Add(add);
                            }
                        }
                    }
                    else if (action is RedundancyAction)
                    {
                        RedundancyAction tempredund = action as RedundancyAction;
                        // This loop runs after the supported-actions loop, so a saved
                        // RedundancyAction replaces the forced check made there with its stored
                        // InitiateSwitchOver.
                        cb_RedundantSwitchover.Checked = tempredund.InitiateSwitchOver;
                        p_Regular.BringToFront();
                        cb_RedundantSwitchover.Enabled = true;
                        cb_ReconnectServer.Enabled = false;
                        cb_FlipConnection.Enabled = false;
                        Text = "Trigger on \"" + item.UserFriendlyName + "\" item";
                        SetFormSize(true);
                    }
                    else if (action is ArchiveAction)
                    {
                        // handled when setting the aactions
                    }
                    else if (action is SynchronizeAction)
                    {
                        // handled when setting the aactions
                    }
                    else if (action is PlaySoundAction)
                    {
                        // handled when setting the aactions
                    }
                    else if (action is EmailAction)
                    {
                        // handled when setting the aactions
                    }
                }
            }
            #endregion

            // pass the data and set-up info for the Email_Action form
            Emailer.DefaultClick += SetEmailDefaults;
            // These handlers are attached once per form; Emailconfigure_Click attaches the same
            // three to any replacement dialog.
            Emailer.OKClick += Emailer_OKClick;
            Emailer.CancelClick += Emailer_CancelClick;

            // Emailer receives the settings, and the message with any restored To and CC
            // addresses, before it is ever shown.
            Emailer.Initialize(MessageConfiguration, message);

            // Without saved action items, the edited item alone is offered to the email dialog.
            if (ActionItems.Count == 0)
                Emailer.AddItems(new List<EItem>() { item });
            else
                Emailer.AddItems(ActionItems);


            // This type-based step runs last, so it can re-enable controls the action loops
            // disabled. For example, a diagnostic item on a redundant server gets reconnect
            // enabled again even after a RedundancyAction disabled it.
            if (item is XMLItem)
            {
                // XML items hide the regular panel and turn OK on directly, without going through
                // OkEnabled. The title switches to Archive.
                btn_Ok.Enabled = true;
                p_Regular.Enabled = false;
                p_Regular.Visible = false;
                Text = "Archive on \"" + item.UserFriendlyName + "\" item";
                SetFormSize(false);
            }
            else if (item is RedundantItem)
            {
                p_Regular.BringToFront();
                cb_RedundantSwitchover.Enabled = true;
                cb_ReconnectServer.Enabled = false;
                cb_FlipConnection.Enabled = false;
                Text = "Trigger on \"" + item.UserFriendlyName + "\" item";
                SetFormSize(true);
            }
            else if (item is DiagnosticItem && item.Server is RedundantServer)
            {
                p_Regular.BringToFront();
                cb_RedundantSwitchover.Enabled = true;
                cb_ReconnectServer.Enabled = true;
                cb_FlipConnection.Enabled = false;
                Text = "Trigger on \"" + item.UserFriendlyName + "\" item";
                SetFormSize(true);
            }
            else if (item is EVirtualItem)
            {
                p_Regular.BringToFront();
                Text = "Trigger on \"" + item.UserFriendlyName + "\" item";
                SetFormSize(true);
                // TrueForAll is also true for an item with no inputs, which therefore takes the
                // redundancy branch. CSV snapshot controls are enabled only when not every input
                // is redundant and the destination is a CSVItem.
                if ((item as EVirtualItem).InputItems.TrueForAll(i => i is RedundantItem))
                {
                    cb_RedundantSwitchover.Enabled = true;
                    cb_ReconnectServer.Enabled = false;
                    cb_FlipConnection.Enabled = false;
                }
                else if (((item as EVirtualItem).DestinationItem) is CSVItem)
                {
                    cb_CSVSnapShot.Enabled = true;
                    nud_CSVWaitTimeAfterTrigger.Enabled = true;
                }
            }
            else
            {
                p_Regular.BringToFront();
                Text = "Trigger on \"" + item.UserFriendlyName + "\" item";
                SetFormSize(true);
            }

            // Set here, as well as in the editing constructor, because btn_Ok_Click and
            // TriggerItem rely on this field. The new-trigger constructor leaves it null until
            // this line.
            triggeritem = item;


            // OfType looks at direct children only, so check boxes nested deeper inside these
            // group boxes get no handler.
            foreach (CheckBox c in gb_Trigger.Controls.OfType< CheckBox>())
            {
                c.CheckedChanged += Checkbox_CheckedChanged;
            }
            foreach (CheckBox c in gb_Action.Controls.OfType<CheckBox>())
            {
                c.CheckedChanged += Checkbox_CheckedChanged;
            }

        }




        #region functions

        /// <summary>
        /// This replaces the Emailer built in SetupForm with a new instance. The new one gets the
        /// same DefaultClick, OKClick and CancelClick handlers but not the items added there. btn_Ok
        /// reads the email fields from whichever instance Emailer holds when OK is pressed.
        /// </summary>
        private void Emailconfigure_Click(object sender, EventArgs e)
        {
            // The first EmailAction among the supported actions, or null when there is none,
            // becomes the starting data of the new dialog.
            EmailAction errr = supportedactions.FirstOrDefault(d => d is EmailAction) as EmailAction;
            Emailer = new Email_Configuration(errr);
            Emailer.DefaultClick += SetEmailDefaults;
            Emailer.OKClick += Emailer_OKClick;
            Emailer.CancelClick += Emailer_CancelClick;
            // ShowDialog blocks until the email dialog closes, unlike btn_ConfigureEmail_Click,
            // which uses a non-modal Show.
            Emailer.ShowDialog();
            errr = Emailer.Action;

        }
        /// <summary>
        /// Raised by the email dialog's OK. Checking Send email also enables the Configure button
        /// and re-evaluates OK. This form, hidden by btn_ConfigureEmail_Click, is then shown again
        /// above other windows.
        /// </summary>
        void Emailer_OKClick(Object sender, EventArgs e)
        {
            cb_SendEmail.Checked = true;
            Show();
            TopMost = true;
        }

        /// <summary>
        /// Cancel in the email dialog unchecks Send email. That disables Configure and can disable
        /// OK if no other action is left.
        /// </summary>
        void Emailer_CancelClick(Object sender, EventArgs e)
        {
            cb_SendEmail.Checked = false;
            Show();
            TopMost = true;
        }
        private void Checkbox_CheckedChanged(object sender, EventArgs e)
        {
        }

        
        private void SetFormSize(bool regular)
        {
        }

        /// <summary>
        /// Forwards the email dialog's default request to the owner of this form. DefaultEmailClick
        /// is invoked without a null check, so a subscriber must be attached before that button is
        /// used.
        /// </summary>
        void SetEmailDefaults(object sender, EventArgs e)
        {

            DefaultEmailClick(sender, e);
        }
        private CommonInterfaces.Email SetUpEmailInformation(EmailSettingsConfiguration options)
        {
            CommonInterfaces.Email MessageConfiguration  = new CommonInterfaces.Email();

            MessageConfiguration.Client = new SmtpClient();

            if (options.ServerHost != "")
                MessageConfiguration.Client.Host = options.ServerHost;
            MessageConfiguration.Client.Port = options.EmailPort;

            MessageConfiguration.From = new ServerCredentials(options.SendFrom, options.SendFromPass, false);
            MessageConfiguration.Body = options.MessageBody;
            MessageConfiguration.subject = options.Subject;
            MessageConfiguration.Authentication = options.Authentication;
            MessageConfiguration.SSL = options.SSL;

            MessageConfiguration.To = new List<MailAddress>();
            string[] recipients = options.SendTo.Split(new char[] { ',' });

            foreach (string recipient in recipients) if (recipient.Trim() != "") MessageConfiguration.To.Add(new MailAddress(recipient));
            return MessageConfiguration;
        }

        /// <summary>
        /// shows and initializes the settings for the EMAIL send option
        /// </summary>
        private void btn_ConfigureEmail_Click(object sender, EventArgs e)
        {
            // This form is hidden while the non-modal email dialog is open; Emailer_OKClick and
            // Emailer_CancelClick show it again.
            Hide();
            Emailer.Show();
            // Centers the dialog over this form and clamps each coordinate at 0. Example: X=100,
            // Width=391 and a dialog width of 500 give 100 + (-109 / 2) = 100 - 54 = 46, since
            // integer division truncates toward zero.
            int newlocx = this.Location.X + ((this.Width - Emailer.Width) / 2);
            int newlocy = this.Location.Y + ((this.Height - Emailer.Height) / 2);
            Emailer.Location = new System.Drawing.Point(Math.Max(newlocx, 0), Math.Max(newlocy, 0));
        }

        private void btn_Browse_Click(object sender, EventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();
            // The path text changes only when the user confirms the file dialog, and that change
            // refreshes OK through tb_File_TextChanged.
            if (fd.ShowDialog() == DialogResult.OK)
            {
                tb_File.Text = fd.FileName;
            }
        }

        /// <summary>
        /// Turns the controls into a new watchdog. Triggers and actions are gathered into lists
        /// while an ExpertTrigger mirrors the same choices. An email validation failure or
        /// exception returns early, leaving the form open with nothing saved. The item's active
        /// watchdog is disposed and CreateWatchdog called only after every action is built.
        /// </summary>
        private void btn_Ok_Click(object sender, EventArgs e)
        {

            CommonInterfaces.Sounds s = new CommonInterfaces.Sounds();

            // themainwatchdog mirrors the choices made here. In this method it is only filled in;
            // CreateWatchdog below receives just the triggers and actions lists.
            ExpertTrigger themainwatchdog = new ExpertTrigger(triggeritem);

            List<Trigger> triggers = new List<Trigger>();
            List<Action> actions = new List<Action>();
      
            // The assignment stores the check state in Enabled, and the if tests the stored value;
            // the radio-button tests below follow the same pattern.
            if (themainwatchdog.ValueChange.Enabled = cb_ValueTrigger.Checked)
            {
                // Value changes excludes the other value options, so only a ValueChangesTrigger is
                // added and the mirrored no-change and operand settings are switched off.
                if (themainwatchdog.ValueChange.ValueChanges.Enabled = rb_valuechanges1.Checked)
                {
                    Trigger trig = new ValueChangesTrigger();
                    triggers.Add(trig);
                    themainwatchdog.ValueChange.ValNoChange.Enabled = false;
                    themainwatchdog.ValueChange.ValueOperandTwo.Enabled = false;
                    themainwatchdog.ValueChange.ValueOperandOne.Enabled = false;
                }
                else
                {
                    // With Value specific or No change selected, a no-change trigger is added for
                    // rb_NoChange, and a comparison trigger is still added whenever the first
                    // operand text is non-blank.
                    if ((themainwatchdog.ValueChange.ValNoChange.Enabled) = rb_NoChange.Checked)
                    {
                        
                        
                        Trigger ntrig = new ValueNoChangeTrigger();
                        (ntrig as ValueNoChangeTrigger).Seconds = (int)nud_ChangeTime1.Value;
                        triggers.Add(ntrig);
                        themainwatchdog.ValueChange.ValNoChange.Seconds = (int)nud_ChangeTime1.Value;
                        themainwatchdog.WaitToTrigger = 0;
                    }
                    ValueComparisonTrigger vctrigg = null;
                    // A blank first operand means no comparison trigger at all, and the second
                    // operand is then ignored too.
                    if (tb_EqualToOperandOne.Text.Trim() != "")
                    {
                        vctrigg = new ValueComparisonTrigger();
                        vctrigg.ValueOperandOne.Enabled = true;
                        // Operators are stored as the combo index, not the symbol: "==" is "0",
                        // "!=" "1", "<" "2", ">" "3", "<=" "4", ">=" "5". Example: choosing < with
                        // 10 stores Operand "2" and Value "10".
                        vctrigg.ValueOperandOne.Operand=cmb_OperandsOne.SelectedIndex.ToString();
                        vctrigg.ValueOperandOne.Value = tb_EqualToOperandOne.Text.Trim();

                        themainwatchdog.ValueChange.ValueOperandOne.Enabled = true;
                        themainwatchdog.ValueChange.ValueOperandOne.Operand = cmb_OperandsOne.SelectedIndex.ToString();
                        themainwatchdog.ValueChange.ValueOperandOne.Value = tb_EqualToOperandOne.Text.Trim();

                    }
                    // The second operand needs its check box, a relationship and non-blank text.
                    // The relationship is stored as an index too: "0" for AND and "1" for OR.
                    if (vctrigg != null && cb_SecondOperand.Checked && cmb_OperandsRelationship.SelectedIndex != -1 && tb_EqualToOperandTwo.Text.Trim() != "")
                    {
                        vctrigg.ValueOperandTwo.Enabled = true;
                        vctrigg.ValueOperandTwo.Operand = cmb_OperandsTwo.SelectedIndex.ToString();
                        vctrigg.ValueOperandTwo.Value = tb_EqualToOperandTwo.Text.Trim();
                        vctrigg.OperandRelationship = cmb_OperandsRelationship.SelectedIndex.ToString();

                        themainwatchdog.ValueChange.bOperandTwo=true;
                        themainwatchdog.ValueChange.sOperandRelationship=cmb_OperandsRelationship.SelectedIndex.ToString();
                        themainwatchdog.ValueChange.ValueOperandTwo.Enabled = true;
                        themainwatchdog.ValueChange.ValueOperandTwo.Operand = cmb_OperandsTwo.SelectedIndex.ToString();
                        themainwatchdog.ValueChange.ValueOperandTwo.Value = tb_EqualToOperandTwo.Text.Trim();

                    }
                    
                    if (vctrigg != null) triggers.Add(vctrigg);
                }
            }

            // One QualityTrigger covers both quality flags and is added only when at least one of
            // them is checked.
            if (cb_Badquality.Checked || cb_Uncertainquality.Checked)
            {
                Trigger qtrigg = new QualityTrigger();
                (qtrigg as QualityTrigger).QualityBad = cb_Badquality.Checked;
                (qtrigg as QualityTrigger).QualityUncertain = cb_Uncertainquality.Checked;
                triggers.Add(qtrigg);
            }

            themainwatchdog.QualityBad = cb_Badquality.Checked;
            themainwatchdog.QualityUncertain = cb_Uncertainquality.Checked;
            themainwatchdog.Disconnected = cb_Disconnected.Checked;


            themainwatchdog.WaitForGoodStatus = cb_CheckForGoodStatus.Checked;
            themainwatchdog.DontTriggerWhenNull = cb_DontFireWhenNull.Checked;
            
            // nud_WaitTime allows 0 to 1000. This line overwrites the 0 written in the no-change
            // branch above.
            if (cb_WaitTime.Checked) themainwatchdog.WaitToTrigger= (int)nud_WaitTime.Value;
            else themainwatchdog.WaitToTrigger = 0;

            // Both option flags are copied onto every trigger built above, matching how SetupForm
            // reads them back with TrueForAll.
            triggers.ForEach(t => t.WaitForGoodStatus = cb_CheckForGoodStatus.Checked);
            triggers.ForEach(t => t.DontTriggerWhenNull= cb_DontFireWhenNull.Checked);
            
            //process all of the supported actions
            foreach (Action action in supportedactions)
            {
                Action ac = null;
                // Only ExpertAction and RedundancyAction are rebuilt as new objects in this loop.
                if (action is ExpertAction)
                {
                    ExpertAction ex;
                    // The ExpertAction gets the email dialog's item inputs only when Send email is
                    // checked.
                    if (cb_SendEmail.Checked) ex = new ExpertAction(Emailer.ItemInputs,s);
                    else ex = new ExpertAction(new List<EItem>(),s);
                    ac = ex;

                    // When the regular panel is hidden, as for XML items, the ExpertAction keeps
                    // its constructor defaults and no email check is made.
                    if (p_Regular.Visible)
                    {

                        // The assignment both stores and tests Send email.
                        if (ex.SendEmail = cb_SendEmail.Checked)
                        {

                            try
                            {
                                // Every required email field must be non-blank. Otherwise the user
                                // is told, and the method returns with the form still open.
                                if (Emailer.EmailFrom.Trim() == "" || Emailer.EmailServer.Trim() == "" || Emailer.EmailTo.Trim() == "" ||
                                    Emailer.EmailSubject.Trim() == "" || Emailer.MessageBody.Trim() == "")
                                {
                                    MessageBox.Show("The email was not configured correctly. Please try again and send a test email to confirm that everything was set up correctly.");

                                    return;
                                }
                                ex.MailInfo.From = new ServerCredentials(Emailer.EmailFrom, Emailer.EmailFromPass, false);
                                ex.EmailServer = Emailer.EmailServer;
                                ex.PortNumber = Emailer.PortNumber;
                                ex.FromPassword = Emailer.EmailFromPass;
                                ex.UseCredentials = Emailer.Credentials;
                                ex.UseSSl = Emailer.SSL;
                                ex.MessageToSend = new System.Net.Mail.MailMessage();
                                ex.Recipient = Emailer.EmailTo;
                                ex.CC = Emailer.EmailCC;

                                foreach (string recipient in Emailer.EmailTo.Split(new char[] { ';' }))
                                {
                                    if (recipient.Trim() != "")
                                    {
                                        ex.MessageToSend.To.Add(recipient);
                                    }

                                }
                                if (Emailer.EmailCC.Trim() != "")
                                {
                                    foreach (string recipient in Emailer.EmailCC.Split(new char[] { ';' }))
                                    {
                                        if (recipient.Trim() != "")
                                            ex.MessageToSend.CC.Add(recipient);
                                    }
                                }

                                ex.OriginalSubject = Emailer.EmailSubject;
                                ex.OriginalBody = Emailer.MessageBody;
                            }
                            catch (Exception crex)
                            {
                                // Any exception in the email block is shown with its message, and
                                // the method returns without saving.
                                MessageBox.Show("OPC Expert caught an error in the email setup." + Environment.NewLine + Environment.NewLine + "The Windows error is:" + Environment.NewLine + crex.Message);
                                return;
                            }
                        }
                        ex.PlaySound = cb_PlaySound.Checked;
                        // The file name is copied only when Execute file is checked.
                        if (ex.ExecuteFile = cb_ExecuteFile.Checked)
                            ex.FileName = tb_File.Text;

                        ex.ReconnectServer = cb_ReconnectServer.Checked;
                        ex.AlternateServerConnection = cb_FlipConnection.Checked;

                        ex.CSVSnapshot = cb_CSVSnapShot.Checked;
                        if (ex.CSVSnapshot)
                            ex.iCSVSnapshotWaitAfter = (int)nud_CSVWaitTimeAfterTrigger.Value;

                        ex.CSVSync = cb_SyncCSV.Checked;
                        if (ex.CSVSync)
                        {
                            // The selected archive name is looked up in m_CSVServers. With no
                            // selection or no match, n is -1 and CSVServer is left unset.
                            int n = m_CSVServers.FindIndex(t => t.UserFriendlyName == cmb_CSVArchives.SelectedItem?.ToString());
                            if (n >= 0)
                            {
                                ex.CSVServer = m_CSVServers[n] as EServer;
                            }
                        }
                        if (ex.AlternateServerConnection)
                        {
                            // This also writes CSVServer, so when archive sync and alternate
                            // connection are both checked, the alternate server is the one stored.
                            int n = m_CSVServers.FindIndex(t => t.UserFriendlyName == cmb_AlternateServer.SelectedItem?.ToString());
                            if (n >= 0)
                            {
                                ex.CSVServer = m_CSVServers[n] as EServer;
                            }

                        }

                        ex.WriteOutput = cb_OutputItem.Checked;

                        if (ex.WriteOutput)
                        {
                            ex.WriteValue = tb_WriteValue.Text;
                            // OutputItem is whatever item was dropped on the read-only text box,
                            // or null if nothing was dropped.
                            ex.OutputItem = tb_OutputItem.Tag as EItem;

                        }

                    }
                }
                else if (action is RedundancyAction)
                {
                    // A new RedundancyAction carries only the switchover flag.
                    ac = new RedundancyAction();
                    (ac as RedundancyAction).InitiateSwitchOver = cb_RedundantSwitchover.Checked;
                }
                else continue; // handled below in archive list of actions
                actions.Add(ac);
            }
            // now add all checked archive actions
            foreach(Control c in actionstabpage.Controls.OfType<FlowLayoutPanel>().FirstOrDefault().Controls)
            {
                // The Actions tab panel holds one FlowLayoutPanel row per action. A row counts
                // when its first check box is checked, and it contributes the same Action object
                // stored in its Tag. A check box placed directly in the panel is handled by this
                // first branch instead.
                if(c is CheckBox &&((c as CheckBox).Checked))
                {
                    if (c.Tag is Action)
                    {
                        actions.Add(c.Tag as Action);
                        if (c.Tag is ArchiveAction)
                        {
                            (c.Tag as ArchiveAction).EnableArchiving = ((c as CheckBox).Checked);
                        }
                    }
                }
                else if(c is FlowLayoutPanel && (c as FlowLayoutPanel).Controls.OfType<CheckBox >().FirstOrDefault().Checked) {
                    actions.Add(c.Tag as Action);
                }
            }
            // An active existing watchdog is disposed before CreateWatchdog receives the new
            // trigger and action lists.
            if (TriggerItem.Watchdog != null  && TriggerItem.Watchdog.Active) TriggerItem.Watchdog.Dispose();
            TriggerItem.CreateWatchdog(triggers, actions);
         
            // The email dialog is closed along with this form. DialogResult is set explicitly
            // because btn_Ok has none in the designer.
            Emailer.Close();

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The quality and disconnect boxes only change which trigger sources exist, so their
        /// handlers just recompute OK.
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
        /// Raises CancelClick with the edited item as sender if anyone subscribed, then closes.
        /// btn_Cancel's designer DialogResult makes the result Cancel.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            CancelClick?.Invoke(triggeritem, e);

            Close();
        }

        private void cb_WaitTime_CheckedChanged(object sender, EventArgs e)
        {
            nud_WaitTime.Enabled = cb_WaitTime.Checked;
        }

        /// <summary>
        /// The file path and the Browse button are editable only while Execute file is checked.
        /// </summary>
        private void cb_ExecuteFile_CheckedChanged(object sender, EventArgs e)
        {
            btn_Browse.Enabled = cb_ExecuteFile.Checked;
            tb_File.Enabled = cb_ExecuteFile.Checked;
            OkEnabled();
        }

        private void cb_SendEmail_CheckedChanged(object sender, EventArgs e)
        {
            btn_ConfigureEmail.Enabled = cb_SendEmail.Checked;
            OkEnabled();
        }
        /// <summary>
        /// Unchecking Value disables all three value radio buttons and the comparison group. OK is
        /// recomputed because a trigger source may have gone.
        /// </summary>
        private void cb_ValueTrigger_CheckedChanged(object sender, EventArgs e)
        {

            rb_valuechanges1.Enabled = cb_ValueTrigger.Checked;
            rb_ValueSpecific.Enabled = cb_ValueTrigger.Checked;
            rb_NoChange.Enabled = cb_ValueTrigger.Checked;
            gb_ValueSpecific.Enabled = cb_ValueTrigger.Checked;
            OkEnabled();

        }


        // enable or disable OK button

        private void OkEnabled()
        {
            // OK needs a trigger source and a usable action. Any checked quality, disconnect or
            // Value box satisfies the first half. For the second half, sound, email, switchover,
            // reconnect or snapshot are enough on their own. Execute file needs non-empty path
            // text, and the placeholder counts. Alternate connection and archive sync need combo
            // text, and Write needs a dropped item and a non-blank value. Example: the designer
            // defaults, with Value and sound checked, enable OK.
            btn_Ok.Enabled = ((cb_Disconnected.Checked || cb_Uncertainquality.Checked || cb_Badquality.Checked ||
                  cb_ValueTrigger.Checked ||
             (cb_ValueTrigger.Checked && rb_ValueSpecific.Checked &&
             (rb_NoChange.Checked ||
             (cmb_OperandsOne.SelectedIndex != -1 && tb_EqualToOperandOne.Text.Trim() != "" && cb_SecondOperand.Checked == false) ||
             (cmb_OperandsOne.SelectedIndex != -1 && tb_EqualToOperandOne.Text.Trim() != "" && cb_SecondOperand.Checked &&
             cmb_OperandsTwo.SelectedIndex != -1 && tb_EqualToOperandTwo.Text.Trim() != "" &&
             cmb_OperandsRelationship.SelectedIndex != -1)))) &&
             ((cb_ExecuteFile.Checked && tb_File.Text != "") ||
             cb_PlaySound.Checked || cb_SendEmail.Checked || cb_RedundantSwitchover.Checked || cb_ReconnectServer.Checked ||
             (cb_FlipConnection.Checked && cmb_AlternateServer.Text != "") ||
             cb_CSVSnapShot.Checked || (cb_SyncCSV.Checked && cmb_CSVArchives.Text != "") || (tb_OutputItem.Tag != null && tb_WriteValue.Text.Trim() != "" && cb_OutputItem.Checked)));
        }

        private void cb_PlaySound_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }


        /// <summary>
        /// Switchover and good-status waiting are kept opposite, so checking switchover clears
        /// good-status waiting. The reverse update applies only to RedundantServer items. Setting
        /// Checked to its current value raises no event, so the pair settles after one round.
        /// </summary>
        private void cb_RedundantSwitchover_CheckedChanged(object sender, EventArgs e)
        {
            cb_CheckForGoodStatus.Checked = !cb_RedundantSwitchover.Checked;
        }

        private void cb_CheckForGoodStatus_CheckedChanged(object sender, EventArgs e)
        {
            // TriggerItem is null while the new-trigger constructor runs SetupForm, so no reverse
            // update happens during that setup.
            if (TriggerItem?.Server is RedundantServer)
                cb_RedundantSwitchover.Checked = !cb_CheckForGoodStatus.Checked;
        }


        private void cb_ReconnectServer_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }
        /// <summary>
        /// Enables the seconds box and its label only while rb_NoChange is selected.
        /// </summary>
        private void cb_NoChange1_CheckedChanged(object sender, EventArgs e)
        {
            OkEnabled();
            nud_ChangeTime1.Enabled = rb_NoChange.Checked;
            lbl_Seconds.Enabled = nud_ChangeTime1.Enabled;
        }

        /// <summary>
        /// The comparison group follows whether the radio button is usable, while the fields inside
        /// follow whether it is selected. The second-operand fields also need the 2nd Operand box.
        /// When the button is unselected, every field, the seconds box and its label are disabled.
        /// </summary>
        private void rb_ValueSpecific_CheckedChanged(object sender, EventArgs e)
        {
            gb_ValueSpecific.Enabled = rb_ValueSpecific.Enabled;
            

            cmb_OperandsOne.Enabled = rb_ValueSpecific.Checked;

            cb_SecondOperand.Enabled = rb_ValueSpecific.Checked;
            bool enable = false;
            if (rb_ValueSpecific.Checked && cb_SecondOperand.Checked) enable = true;
            cmb_OperandsTwo.Enabled = enable;
            tb_EqualToOperandTwo.Enabled = enable;
            cmb_OperandsRelationship.Enabled = enable;
            if (rb_ValueSpecific.Checked) tb_EqualToOperandOne.Enabled = cmb_OperandsOne.Enabled;
            else tb_EqualToOperandOne.Enabled = rb_ValueSpecific.Checked;
            if (rb_ValueSpecific.Checked) nud_ChangeTime1.Enabled = rb_NoChange.Checked;
            else nud_ChangeTime1.Enabled = rb_ValueSpecific.Checked;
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

        /// <summary>
        /// The archive list is usable only while archive sync is checked.
        /// </summary>
        private void cb_SyncCSV_CheckedChanged(object sender, EventArgs e)
        {
            cmb_CSVArchives.Enabled = cb_SyncCSV.Checked;
            OkEnabled();
        }

        /// <summary>
        /// The operator, value and relationship of the second operand follow the 2nd Operand box.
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

        private void ItemWatchDogSetup_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        /// <summary>
        /// The write value box follows the Write check box. The target item can be set only by
        /// dropping onto the read-only output box.
        /// </summary>
        private void cb_OutputItem_CheckedChanged(object sender, EventArgs e)
        {
            tb_WriteValue.Enabled = cb_OutputItem.Checked;
            OkEnabled();
        }

        /// <summary>
        /// Accepts a single writeable, non-virtual item arriving as a TreeNode with an EItem Tag,
        /// as an EItem, or as a one-element List&lt;EItem&gt;, and shows a hand or a no-entry
        /// cursor. Formats are checked by type-name string without conversion. A TreeNode whose Tag
        /// is not an EItem leaves the effect unchanged, and a list of two or more items is refused.
        /// </summary>
        private void tb_OutputItem_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode node = new TreeNode();
                try
                {
                    // A failed read is swallowed, leaving the empty TreeNode created above, whose
                    // Tag is null.
                    node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception) { }

                Resource _theitem = (Resource)node.Tag;
                if (_theitem is EItem)
                {
                    if (_theitem is EVirtualItem || (_theitem as EItem).Properties.Writeable == false)
                    {
                        this.Cursor = Cursors.No;
                        e.Effect = DragDropEffects.None;
                    }
                    else
                    {
                        this.Cursor = Cursors.Hand;
                        e.Effect = DragDropEffects.Copy;
                    }
                }
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {

                EItem _theitem = null;
                try { _theitem = (EItem)e.Data.GetData(typeof(EItem)); }
                catch (Exception) { }
                if ((_theitem is EVirtualItem) || _theitem.Properties.Writeable != true)
                {
                    this.Cursor = Cursors.No;
                    e.Effect = DragDropEffects.None;
                }
                else
                {
                    this.Cursor = Cursors.Hand;
                    e.Effect = DragDropEffects.Copy;
                }
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {

                List<EItem> _theitems = null;
                try { _theitems = (List<EItem>)e.Data.GetData(typeof(List<EItem>).ToString()); }
                catch (Exception) { }
                if (_theitems.Count() == 1)
                {
                    if (_theitems[0] is EVirtualItem || _theitems[0].Properties.Writeable != true)
                    {
                        this.Cursor = Cursors.No;
                        e.Effect = DragDropEffects.None;
                    }
                    else
                    {
                        this.Cursor = Cursors.Hand;
                        e.Effect = DragDropEffects.Copy;
                    }
                }
                else
                {
                    this.Cursor = Cursors.No;
                    e.Effect = DragDropEffects.None;
                }
            }
        }

        /// <summary>
        /// Stores the dropped item's name as the text and the item itself in Tag, which OkEnabled
        /// and btn_Ok_Click read. For a tree node, any EItem in the Tag is taken; the EItem and
        /// list branches repeat the writeable test, and a refused item leaves the box as it was.
        /// </summary>
        private void tb_OutputItem_DragDrop(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode node = new TreeNode();
                try
                {
                    node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception) { }
                Resource _theitem = (Resource)node.Tag;

                List<EItem> _theitems = new List<EItem>();

                if (_theitem is EItem)
                {

                    tb_OutputItem.Text = (_theitem as EItem).UserFriendlyName;
                    tb_OutputItem.Tag = _theitem;
                }
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem _theitem = null;
                try
                {
                    _theitem = (EItem)e.Data.GetData(typeof(EItem));
                }
                catch (Exception) { }

                if (_theitem.Properties.Writeable == true)
                {
                    tb_OutputItem.Text = _theitem.UserFriendlyName;
                    tb_OutputItem.Tag = _theitem;
                }
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {

                List<EItem> _theitems = null;
                try { _theitems = (List<EItem>)e.Data.GetData(typeof(List<EItem>).ToString()); }
                catch (Exception) { }
                if (_theitems.Count() == 1)
                {
                    if (_theitems[0] is EVirtualItem || _theitems[0].Properties.Writeable != true)
                    {
                    }
                    else
                    {
                        tb_OutputItem.Text = _theitems[0].UserFriendlyName;
                        tb_OutputItem.Tag = _theitems[0];
                    }
                }
            }
            // Restores the cursor changed in DragOver and recomputes OK, since Tag may now be set.
            this.Cursor = Cursors.Default;
            OkEnabled();
        }

        private void tb_WriteValue_TextChanged(object sender, EventArgs e)
        {
            OkEnabled();
        }

        /// <summary>
        /// The alternate server list is usable only while the alternate connection box is checked.
        /// </summary>
        private void cb_FlipConnection_CheckedChanged(object sender, EventArgs e)
        {
            cmb_AlternateServer.Enabled = cb_FlipConnection.Checked;
            OkEnabled();
        }

        /// <summary>
        /// Only the seconds box follows rb_NoChange here; lbl_Seconds is updated by
        /// rb_ValueSpecific_CheckedChanged.
        /// </summary>
        private void rb_NoChange_CheckedChanged(object sender, EventArgs e)
        {
            nud_ChangeTime1.Enabled = rb_NoChange.Checked;
        }
        #endregion
    }

   
}
