/*
 * Runs a dialog that edits the watchdog of one item. It sets which conditions fire the watchdog:
 * bad or uncertain quality, disconnection, any value change, a value that stays unchanged, or a
 * value meeting one or two comparisons. It also sets what the watchdog then does, such as running
 * a file, playing a sound, sending email, reconnecting, failing over, moving or polling CSV
 * archive data, switching server or writing a value to an output item. The main constructor fills
 * the controls from the item's stored ExpertTrigger and first action, prepares the shared
 * Email_Configuration dialog, and adjusts options by item type. Most control changes call
 * OkEnabled, which enables OK only once at least one trigger and one action are complete; OK
 * builds a fresh trigger and action, replaces the item's watchdog, raises OKClick and closes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using CommonInterfaces;
using ConfigurationClasses;
using Resources;
using Resources.Modals;
using Action = Resources.Action;

#endregion

namespace OPCExpert.Modals
{
	public partial class ItemWatchDogSetup : Form
    {
        #region Private Members
            /// <summary>
            /// The item being configured. The constructor assigns it only at its very end, after
            /// all controls are loaded; OK builds the new trigger for it and replaces its watchdog.
            /// </summary>
            private EItem triggeritem;
            private UAServer theserver;
            /// <summary>
            /// Items stored on an existing ExpertAction. They are handed to the email dialog; when
            /// none are stored, the trigger item alone is handed over instead.
            /// </summary>
            private List<EItem> ActionItems = new List<EItem>();
            private System.Windows.Forms.ErrorProvider m_error = new ErrorProvider();
            /// <summary>
            /// Email dialog kept for the life of this form. Its OK, Cancel and default events are
            /// wired in the constructor, and btn_Ok_Click reads its fields when email is enabled.
            /// </summary>
            private Email_Configuration Emailer = new Email_Configuration();
            /// <summary>
            /// The resource list whose names fill cmb_CSVArchives and cmb_AlternateServer, in the
            /// same order. OK maps a selected name back to a resource by name, and the first
            /// resource with that name wins.
            /// </summary>
            private List<Resource> m_CSVServers =  null;
            /// <summary>
            /// Copy of the actions the caller allows. OK walks the whole list, and the last
            /// ExpertAction or RedundancyAction in it decides the action that is saved.
            /// </summary>
            public List<Action> supportedactions = new List<Action>();

            //Configuration Information
            private EmailSettingsConfiguration Options;
        #endregion
        /// <summary>
        /// Raised through SetEmailDefaults when the email dialog asks for default settings.
        /// </summary>
        public event EmailEventHandler DefaultEmailClick;
        /// <summary>
        /// Raised after the watchdog has been rebuilt, with the trigger item as sender.
        /// </summary>
        public event EmailEventHandler OKClick;
        /// <summary>
        /// Raised by the Cancel button and also by FormClosing, with the trigger item as sender.
        /// </summary>
        public event EmailEventHandler CancelClick;
        #region Properties
        public EItem TriggerItem { get { return triggeritem; } }
	    #endregion

 		#region Member Data
	/// <summary>
	/// Fills the form in a fixed order. It first applies allowed actions, then lists the CSV
	/// servers, then loads any configured watchdog into the controls, then initialises the email
	/// dialog, and last adjusts the layout by item type. The control handlers wired in
	/// InitializeComponent already run during this loading, so each Checked assignment here can
	/// change other controls.
	/// </summary>
	public ItemWatchDogSetup(EItem item, EmailSettingsConfiguration options, List<Resource> _CSVServers, List<Action> supportedactions)
    {
        InitializeComponent();
        // Defaults that are replaced either by values from the stored action or by
        // SetUpEmailInformation; message collects To and CC addresses only when a stored message
        // is reused.
        Email theEmail = new Email();
        MailMessage message = new MailMessage();

        this.Options = options;
        WatchDog _WatchDog;
        foreach (Action action in supportedactions)
        {
            this.supportedactions.Add(action);

            // A supported RedundancyAction switches the form to fail-over mode: reconnect and
            // alternate-server options are disabled.
            if ((action) is RedundancyAction)
            {
                RedundancyAction redundancyaction = (action) as RedundancyAction;
                cb_RedundantSwitchover.Checked = redundancyaction.InitiateSwitchOver;

                p_Regular.BringToFront();
                cb_RedundantSwitchover.Enabled = true;
                // Overrides the InitiateSwitchOver value set just above. Checking the box also
                // unchecks cb_CheckForGoodStatus through cb_RedundantSwitchover_CheckedChanged.
                cb_RedundantSwitchover.Checked = true;
                cb_ReconnectServer.Enabled = false;
                cb_FlipConnection.Enabled = false;
                this.Text = "Trigger on \"" + item.UserFriendlyName + "\" item";

                SetFormSize(true);
            }

        }
        m_CSVServers = _CSVServers;
        // Both combo boxes receive the same names in list order, which btn_Ok_Click relies on when
        // it looks a name up again.
        foreach (Resource server in _CSVServers)
        {
            cmb_CSVArchives.Items.Add(server.UserFriendlyName);
            cmb_AlternateServer.Items.Add(server.UserFriendlyName);
        }
        _WatchDog = null;
        // Both sides are lowercased, so a Url ending in "/redundancy", "/Redundancy" or
        // "/REDUNDANCY" matches; such items have their RemoteWatchdog edited instead of their own
        // Watchdog.
        if (item != null && item.Server.Url.ToLower().EndsWith("/Redundancy".ToLower()))
        {
            _WatchDog = (item as UAItem).RemoteWatchdog;
        }
        else
            _WatchDog = item.Watchdog;

        // Stored settings are loaded only when a watchdog exists and reports Configured; otherwise
        // the email defaults come from the global options below.
        if (item != null && _WatchDog != null && _WatchDog.Configured)
        {

            // Only the first ExpertTrigger among the watchdog's triggers is shown.
            ExpertTrigger trigger = _WatchDog.Triggers.FirstOrDefault(t => t is ExpertTrigger) as ExpertTrigger;
           
            cb_Disconnected.Checked = trigger.Disconnected;
            cb_Badquality.Checked = trigger.QualityBad;
            cb_Uncertainquality.Checked = trigger.QualityUncertain;

            cb_ValueTrigger.Checked = trigger.ValueChange.Enabled;
            // Selecting the value-specific radio button clears rb_valuechanges1, because both
            // share groupBox2; when neither sub-condition is enabled, the designer default of
            // "Value changes" stays selected.
            if (trigger.ValueChange.ValNoChange.Enabled || trigger.ValueChange.ValueOperandOne.Enabled)
                rb_ValueSpecific.Checked = true;
            if (trigger.ValueChange.ValNoChange.Enabled)
            {
                cb_NoChange1.Checked = true;
                // NumericUpDown rejects values outside its range, so the stored seconds must lie
                // within the designer's 0 to 1,000,000.
                nud_ChangeTime1.Value = trigger.ValueChange.ValNoChange.Seconds;
            }

            if (trigger.ValueChange.ValueOperandOne.Enabled)
            {
                cb_SecondOperand.Enabled = true;
                int op = 0;
                // Operands are stored as the combo index in text form, the way btn_Ok_Click writes
                // them. For example, "3" selects ">". A failed parse leaves op at 0, which selects
                // "==", and "-1" (nothing selected at save time) leaves the combo empty.
                Int32.TryParse(trigger.ValueChange.ValueOperandOne.Operand, out op);
                if (op != -1)
                    cmb_OperandsOne.SelectedIndex = op;
                tb_EqualToOperandOne.Text = trigger.ValueChange.ValueOperandOne.Value.ToString();

                if (trigger.ValueChange.bOperandTwo)
                {
                    cb_SecondOperand.Checked = true;
                    op = 0;
                    Int32.TryParse(trigger.ValueChange.ValueOperandTwo.Operand, out op);
                    if(op != -1)
                        cmb_OperandsTwo.SelectedIndex = op;
                    tb_EqualToOperandTwo.Text = trigger.ValueChange.ValueOperandTwo.Value.ToString();

                    op = 0;
                    // The relationship is stored the same way: 0 selects AND and 1 selects OR.
                    Int32.TryParse(trigger.ValueChange.sOperandRelationship, out op);
                    if(op != -1)
                        cmb_OperandsRelationship.SelectedIndex = op;
                }
            }
            cb_CheckForGoodStatus.Checked = trigger.WaitForGoodStatus;
            cb_DontFireWhenNull.Checked = trigger.DontTriggerWhenNull;

            // Only the watchdog's first action is read back into the controls.
            if (_WatchDog.Actions.FirstOrDefault() is ExpertAction)
            {
                ExpertAction EA = _WatchDog.Actions.FirstOrDefault() as ExpertAction;
                cb_ExecuteFile.Checked = EA.ExecuteFile;
                tb_File.Text = EA.FileName;
                cb_PlaySound.Checked = EA.PlaySound;
                cb_SendEmail.Checked = EA.SendEmail;
                cb_ReconnectServer.Checked = EA.ReconnectServer;
                cb_FlipConnection.Checked = EA.AlternateServerConnection;
                cb_CSVSnapShot.Checked = EA.CSVSnapshot;
                cb_SyncCSV.Checked = EA.CSVSync;
                cb_OutputItem.Checked = EA.WriteOutput;
                if (EA.WriteValue != null)
                    tb_WriteValue.Text = EA.WriteValue;
                // The output item is restored only when writing is enabled; its Tag holds the
                // EItem that OK and OkEnabled read.
                if (cb_OutputItem.Checked)
                {
                    if (EA.OutputItem != null)
                    {
                        tb_OutputItem.Text = EA.OutputItem.UserFriendlyName;
                        tb_OutputItem.Tag = EA.OutputItem;
                    }
                }
                ActionItems = EA.items;
                
                // The wait value must fit the control's 0 to 1,000,000 range.
                if (EA.CSVSnapshot)
                    nud_CSVWaitTimeAfterTrigger.Value = EA.iCSVSnapshotWaitAfter;
                if(EA.CSVSync)
                    cmb_CSVArchives.SelectedItem = EA.CSVServer.UserFriendlyName;
                if(EA.AlternateServerConnection)
                    cmb_AlternateServer.SelectedItem = EA.CSVServer.UserFriendlyName;
                if (EA.SendEmail)
                    theEmail = EA.MailInfo;

                // When the stored MessageToSend or its To list is null, the email is rebuilt from
                // the global options; otherwise it is rebuilt from the server, port, credentials,
                // subject and body saved on the action.
                if (EA != null && 
                    (EA.MessageToSend == null || (EA.MessageToSend != null && (EA.MessageToSend.To == null || EA.MessageToSend.To == null))))
                {
                    theEmail = SetUpEmailInformation(options);
                }
                else
                {
                    theEmail.SSL = EA.UseSSl;
                    theEmail.Authentication = EA.UseCredentials;
                    theEmail.Body = EA.OriginalBody;
                    theEmail.Client = new SmtpClient();
                    theEmail.Client.Host = EA.EmailServer;
                    theEmail.Client.Port = EA.PortNumber;
                    theEmail.From = EA.MailInfo.From;
                    theEmail.From.Password = EA.MailInfo.From.Password;
                    theEmail.subject = EA.OriginalSubject;
                    // Recipients go into message, which Emailer.Initialize receives together with
                    // theEmail.
                    foreach (MailAddress to in EA.MessageToSend.To)
                    {
                        message.To.Add(to);
                    }
                    foreach (MailAddress to in EA.MessageToSend.CC)
                    {
                        message.CC.Add(to);
                    }
                }
            }
            else if (_WatchDog.Actions.FirstOrDefault() is RedundancyAction)
            {
                // A stored redundancy action restores the switch-over choice and puts the form
                // into fail-over mode.
                RedundancyAction RA = _WatchDog.Actions.FirstOrDefault() as RedundancyAction;
                cb_RedundantSwitchover.Checked = RA.InitiateSwitchOver;

                //disable unsupported options
                p_Regular.BringToFront();
                cb_RedundantSwitchover.Enabled = true;
                cb_ReconnectServer.Enabled = false;
                cb_FlipConnection.Enabled = false;
                this.Text = "Trigger on \"" + item.UserFriendlyName + "\" item";

                SetFormSize(true);
            }
            else if (_WatchDog.Actions.FirstOrDefault() is ArchiveAction)
            {
                throw new NotImplementedException();
            }
            else
                throw new NotImplementedException(_WatchDog.Actions.GetType().Name);

        }
        else
        {
            //Do initial setup
            theEmail = SetUpEmailInformation(options);
        }

        // These handlers let the email dialog report back. OK checks cb_SendEmail and Cancel
        // unchecks it, and both show this form again.
        Emailer.DefaultClick += SetEmailDefaults;
        Emailer.OKClick += Emailer_OKClick;
        Emailer.CancelClick += Emailer_CancelClick;
        Emailer.Initialize(theEmail, message);
        // The email dialog works on the stored action items, or on the trigger item alone when
        // none were stored.
        if (ActionItems.Count == 0)
            Emailer.AddItems(new List<EItem>() { item });
        else
            Emailer.AddItems(ActionItems);

        // Layout by item type. An XMLItem hides p_Regular and enables OK at once; because
        // btn_Ok_Click fills the ExpertAction only when p_Regular is visible, such an item saves
        // an action with default settings.
        if (item is XMLItem)
        {
            //starting out with this, don't want to limit it
            btn_Ok.Enabled = true;
            p_Regular.Enabled = false;
            p_Regular.Visible = false;
            this.Text = "Archive on \"" + item.UserFriendlyName + "\" item";
            SetFormSize(false);
           
        }
        else if (item is RedundantItem)
        {
            p_Regular.BringToFront();
            cb_RedundantSwitchover.Enabled = true;
            cb_ReconnectServer.Enabled = false;
            cb_FlipConnection.Enabled = false;
            this.Text = "Trigger on \"" + item.UserFriendlyName + "\" item";

            SetFormSize(true);
        }
        else if (item is DiagnosticItem && item.Server is RedundantServer)
        {
            p_Regular.BringToFront();
            cb_RedundantSwitchover.Enabled = true;
            cb_ReconnectServer.Enabled = true;
            cb_FlipConnection.Enabled = false;
            this.Text = "Trigger on \"" + item.UserFriendlyName + "\" item";

            SetFormSize(true);
        }
        else if (item is EVirtualItem)
        {
            p_Regular.BringToFront();
            this.Text = "Trigger on \"" + item.UserFriendlyName + "\" item";
            SetFormSize(true);
            // TrueForAll returns true for an empty list, so a virtual item with no inputs also
            // gets fail-over mode.
            if ((item as EVirtualItem).InputItems.TrueForAll(i => i is RedundantItem))
            {
                cb_RedundantSwitchover.Enabled = true;
                cb_ReconnectServer.Enabled = false;
                cb_FlipConnection.Enabled = false;
            }
            else if ((item as EVirtualItem).DestinationItem is CSVItem)
            {
                cb_CSVSnapShot.Enabled = true;
                nud_CSVWaitTimeAfterTrigger.Enabled = true;
            }
            
        }
        else
        {
            p_Regular.BringToFront();
            this.Text = "Trigger on \"" + item.UserFriendlyName + "\" item";

            SetFormSize(true);

        }
        // Set only after loading, so handlers that ran during loading saw a null TriggerItem;
        // cb_CheckForGoodStatus_CheckedChanged uses ?. for that reason.
        triggeritem = item;
        foreach (CheckBox triggeroption in gb_Trigger.Controls.OfType<CheckBox>())
        {
            triggeroption.CheckedChanged += Checkbox_CheckedChanged;
        }
        foreach (CheckBox actionoption in gb_Action.Controls.OfType<CheckBox>())
        {
            actionoption.CheckedChanged += Checkbox_CheckedChanged;
        }
    }
    public ItemWatchDogSetup(UAServer theserver, UAItem theitem, EmailSettingsConfiguration options)
    {
        this.triggeritem = theitem;
        this.theserver = theserver;
    }
    /// <summary>
    /// The form was hidden by btn_ConfigureEmail_Click, so it is shown again here and kept on top
    /// of the email dialog.
    /// </summary>
    private void Emailer_OKClick(object sender, EventArgs e)
    {
        cb_SendEmail.Checked = true;
        base.Show();
        TopMost = true;
    }
    /// <summary>
    /// Cancelling the email setup turns the email action off again; this can disable OK through
    /// cb_SendEmail_CheckedChanged.
    /// </summary>
    private void Emailer_CancelClick(object sender, EventArgs e)
    {
        cb_SendEmail.Checked = false;
        base.Show();
        TopMost = true;
    }

    private void Checkbox_CheckedChanged(object sender, EventArgs e)
    {
    }
    
    private void SetFormSize(bool regular)
    {

    }
    /// <summary>
    /// Forwards the email dialog's default request to this form's subscribers.
    /// </summary>
    private void SetEmailDefaults(object sender, EventArgs e)
    {
        DefaultEmailClick.Invoke(sender, e);
    }
    private CommonInterfaces.Email SetUpEmailInformation(EmailSettingsConfiguration options)
    {
        Email theEmail = new Email();

        theEmail.Client = new SmtpClient();
        if (options.ServerHost != "")
            theEmail.Client.Host = options.ServerHost;
        theEmail.Client.Port = options.EmailPort;
        theEmail.From = new ServerCredentials(options.SendFrom, options.SendFromPass, false);
        theEmail.Body = options.MessageBody;
        theEmail.subject = options.Subject;
        theEmail.Authentication = options.Authentication;
        theEmail.SSL = options.SSL;
        theEmail.To = new List<MailAddress>();
        // Addresses here are split on commas, while btn_Ok_Click splits the dialog's address lists
        // on semicolons.
        string[] recipient = options.SendTo.Split(new char[] { ',' });
        foreach (var email in recipient)
        {
            if(email != "")
                theEmail.To.Add(new MailAddress(email));
        }
        recipient = options.CC.Split(new char[] { ',' });
        theEmail.CC = new List<MailAddress>();
        foreach (var email in recipient)
        {
            if(email != "")
                theEmail.CC.Add(new MailAddress(email));
        }
        return theEmail;
    }
    /// <summary>
    /// Hides this form and centres the email dialog over it, clamping to 0. For example, a form at
    /// X=100 with width 391 and a 500-wide dialog gives cX = 100 + (-109)/2 = 46.
    /// </summary>
    private void btn_ConfigureEmail_Click(object sender, EventArgs e)
    {
        this.Hide();

        Emailer.Show();
        int cX = Location.X + (Width - Emailer.Width) / 2;
        int cY = Location.Y + (Height - Emailer.Height) / 2;
        Emailer.Location = new System.Drawing.Point(Math.Max(cX, 0), Math.Max(cY, 0));
    }
    private void btn_Browse_Click(object sender, EventArgs e)
    {
        OpenFileDialog openfile = new OpenFileDialog();
        // Cancelling the file dialog leaves the current path unchanged.
        if (openfile.ShowDialog() == DialogResult.OK)
        {
            tb_File.Text = openfile.FileName;
        }
    }
    /// <summary>
    /// Turns the controls into a new ExpertTrigger and one action, disposes any active watchdog,
    /// creates the new one on the trigger item, then hides the email dialog, raises OKClick and
    /// closes. Returning early on an email error leaves the form open and the old watchdog in
    /// place.
    /// </summary>
    private void btn_Ok_Click(object sender, EventArgs e)
    {
        CommonInterfaces.Sounds sounds = new Sounds(); 
        sounds.Bad = Properties.Resources.OhOh;
        sounds.Good = Properties.Resources.Yay;
        ExpertTrigger trigger = new ExpertTrigger(triggeritem);
        Action newAction = null;
        
        trigger.ValueChange.Enabled = cb_ValueTrigger.Checked;
        if (cb_ValueTrigger.Checked)
        {
            trigger.ValueChange.ValueChanges.Enabled = rb_valuechanges1.Checked;
            // "Value changes" clears every value-specific condition, so only one value mode is
            // ever saved.
            if (trigger.ValueChange.ValueChanges.Enabled)
            {
                trigger.ValueChange.ValNoChange.Enabled = false;
                trigger.ValueChange.ValueOperandTwo.Enabled = false;
                trigger.ValueChange.ValueOperandOne.Enabled = false;
            }
            else
            {
                trigger.ValueChange.ValNoChange.Enabled = cb_NoChange1.Checked;
                if (trigger.ValueChange.ValNoChange.Enabled)
                {
                    trigger.ValueChange.ValNoChange.Seconds = (int)nud_ChangeTime1.Value;
                    trigger.WaitToTrigger = 0;
                }
                // Operand one is saved whenever its text is non-blank. With no operator selected,
                // Operand becomes "-1", which the constructor later skips.
                if (tb_EqualToOperandOne.Text.Trim() != "")
                {
                    trigger.ValueChange.ValueOperandOne.Enabled = true;
                    trigger.ValueChange.ValueOperandOne.Operand = cmb_OperandsOne.SelectedIndex.ToString();
                    trigger.ValueChange.ValueOperandOne.Value = tb_EqualToOperandOne.Text.Trim();
                }
                // The second operand counts only when its box is checked, a relationship is chosen
                // and its value is non-blank.
                if (cb_SecondOperand.Checked && cmb_OperandsRelationship.SelectedIndex != -1 && tb_EqualToOperandTwo.Text.Trim() != "")
                {
                    trigger.ValueChange.bOperandTwo = true;
                    trigger.ValueChange.sOperandRelationship = cmb_OperandsRelationship.SelectedIndex.ToString();
                    trigger.ValueChange.ValueOperandTwo.Enabled = true;
                    trigger.ValueChange.ValueOperandTwo.Operand = cmb_OperandsTwo.SelectedIndex.ToString();
                    trigger.ValueChange.ValueOperandTwo.Value = tb_EqualToOperandTwo.Text.Trim();
                }
            }      
        }
        
        trigger.QualityBad = cb_Badquality.Checked;
        trigger.QualityUncertain = cb_Uncertainquality.Checked;
        trigger.Disconnected = cb_Disconnected.Checked;
        trigger.WaitForGoodStatus = cb_CheckForGoodStatus.Checked;
        trigger.DontTriggerWhenNull = cb_DontFireWhenNull.Checked;
        // The trigger's start events reach the actions, and so does its return to good.
        trigger.TriggerTrue = trigger.TriggerFalse = true;
        // cb_WaitTime starts unchecked, so WaitToTrigger is 0 unless that box is checked.
        if (cb_WaitTime.Checked)
            trigger.WaitToTrigger = (int)nud_WaitTime.Value;
        else
            trigger.WaitToTrigger = 0;

        // Each matching entry replaces newAction, so a list holding both kinds keeps the later
        // one. When it holds neither kind, newAction stays null and a null action is passed to
        // CreateWatchdog.
        foreach (Action accept in supportedactions)
        {
            if (accept is ExpertAction)
            {
                ExpertAction EA;
                // Only an action that sends email carries the dialog's item list; otherwise it
                // gets an empty list.
                if (cb_SendEmail.Checked)
                    EA = new ExpertAction(Emailer.ItemInputs, sounds);
                else
                    EA = new ExpertAction(new List<EItem>(), sounds);
                if (p_Regular.Visible)
                {
                    EA.SendEmail = cb_SendEmail.Checked;
                    if (EA.SendEmail)
                    {
                        try
                        {
                            // Every listed email field must be non-blank. If any is blank, the
                            // user is told and OK stops without saving.
                            if (Emailer.EmailFrom.Trim() == "" ||
                                Emailer.EmailServer.Trim() == "" ||
                                Emailer.EmailTo.Trim() == "" ||
                                Emailer.EmailSubject.Trim() == "" ||
                                Emailer.MessageBody.Trim() == "")
                            {
                                MessageBox.Show("The email was not configured correctly. Please try again and send a test email to confirm that everything was set up correctly.");
                                return;
                            }
                            EA.MailInfo.From = new ServerCredentials(Emailer.EmailFrom, Emailer.EmailFromPass, false);
                            EA.EmailServer = Emailer.EmailServer;
                            EA.PortNumber = Emailer.PortNumber;
                            EA.FromPassword = Emailer.EmailFromPass;
                            EA.UseCredentials = Emailer.Credentials;
                            EA.UseSSl = Emailer.SSL;
                            EA.MessageToSend = new MailMessage();
                            EA.Recipient = Emailer.EmailTo;
                            EA.CC = Emailer.EmailCC;
                            foreach (var recipient in Emailer.EmailTo.Split(';'))
                            {
                                if (recipient.Trim() != "")
                                {
                                    EA.MessageToSend.To.Add(recipient);
                                    
                                }
                            }
                            if (Emailer.EmailCC.Trim() != "")
                            {
                                foreach (var cc in Emailer.EmailCC.Split(';'))
                                {
                                    if (cc.Trim() != "")
                                        EA.MessageToSend.CC.Add(cc);
                                }
                            }
                            EA.OriginalSubject = Emailer.EmailSubject;
                            EA.OriginalBody = Emailer.MessageBody;
                            
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("OPC Expert caught an error in the email setup.\r\n\r\nThe Windows error is:" + Environment.NewLine + ex.Message);
                            return;
                        }
                    }

                    EA.PlaySound = cb_PlaySound.Checked;
                    EA.ExecuteFile = cb_ExecuteFile.Checked;
                    if(EA.ExecuteFile)
                        EA.FileName = tb_File.Text;
                    EA.ReconnectServer = cb_ReconnectServer.Checked;
                    EA.AlternateServerConnection = cb_FlipConnection.Checked;
                    EA.CSVSnapshot = cb_CSVSnapShot.Checked;
                    if (EA.CSVSnapshot)
                        EA.iCSVSnapshotWaitAfter = (int)nud_CSVWaitTimeAfterTrigger.Value;
                    
                    EA.CSVSync = cb_SyncCSV.Checked;
                    if (EA.CSVSync)
                    {
                        // With no selection, ?. compares against null, which matches no name;
                        // index -1 then leaves CSVServer unset. A match that is not an EServer
                        // sets it to null.
                        var index = m_CSVServers.FindIndex(t => t.UserFriendlyName == cmb_CSVArchives.SelectedItem?.ToString());
                        if (index >= 0)
                        {
                            EA.CSVServer = m_CSVServers[index] as EServer;
                        }
                    }
                    if (EA.AlternateServerConnection)
                    {
                        // The alternate server is stored in the same CSVServer property, so when
                        // both options are checked this later lookup wins.
                        var index = m_CSVServers.FindIndex(t => t.UserFriendlyName == cmb_AlternateServer.SelectedItem?.ToString());
                        if (index >= 0)
                        {
                            EA.CSVServer = m_CSVServers[index] as EServer;
                        }
                    }
                    EA.WriteOutput = cb_OutputItem.Checked;
                    if (EA.WriteOutput)
                    {
                        EA.WriteValue = tb_WriteValue.Text;
                        // Tag was set by a drop or by the constructor, and it is null when no item
                        // was dropped.
                        EA.OutputItem = tb_OutputItem.Tag as EItem;
                    }
                }
                newAction = EA;
                
            }
            else if (accept is RedundancyAction)
            {                
                newAction = new RedundancyAction();
                (newAction as RedundancyAction).InitiateSwitchOver = cb_RedundantSwitchover.Checked;
            }
            else if (newAction is ArchiveAction)
            {
                throw new NotImplementedException();
            }
            else if (newAction is SynchronizeAction)
                throw new NotImplementedException();

            
        }
        // The active watchdog is disposed before a replacement is created, so the item never runs
        // two at once.
        if (TriggerItem.Watchdog != null && TriggerItem.Watchdog.Active)
        {
            TriggerItem.Watchdog.Dispose();
        }

        TriggerItem.CreateWatchdog(new List<Trigger>() { trigger }, new List<Action>() { newAction });
        Emailer.Hide();
        OKClick.Invoke(triggeritem, e);
        Close();
    }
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
    private void btn_Cancel_Click(object sender, EventArgs e)
    {
        // The form closes after this call, and FormClosing raises CancelClick a second time.
        CancelClick.Invoke(triggeritem, e);
        Close();
    }
    private void cb_WaitTime_CheckedChanged(object sender, EventArgs e)
    {
        // The numeric box is usable only while waiting is chosen.
        nud_WaitTime.Enabled = cb_WaitTime.Checked;
    }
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
    /// The value-specific group follows whether its radio button is enabled, not whether it is
    /// selected; rb_ValueSpecific_CheckedChanged then enables the controls inside it.
    /// </summary>
    private void cb_ValueTrigger_CheckedChanged(object sender, EventArgs e)
    {
        rb_valuechanges1.Enabled = cb_ValueTrigger.Checked;
        rb_ValueSpecific.Enabled = cb_ValueTrigger.Checked;
        gb_ValueSpecific.Enabled = rb_ValueSpecific.Enabled;
        OkEnabled();
    }
    /// <summary>
    /// OK needs one complete trigger and one complete action. A value-specific trigger counts when
    /// "does not change" is checked, or when operand one has an operator and a value, plus the full
    /// second operand when that box is checked. For example, Value, Value specific, "&gt;" and "10"
    /// with the default sound action enables OK. cb_PlaySound starts checked, so by default the
    /// action side is already met.
    /// </summary>
    private void OkEnabled()
    {
        btn_Ok.Enabled = (cb_Disconnected.Checked || cb_Uncertainquality.Checked || cb_Badquality.Checked ||
                          (cb_ValueTrigger.Checked && rb_valuechanges1.Checked) ||
                          (cb_ValueTrigger.Checked && rb_ValueSpecific.Checked &&
                            (cb_NoChange1.Checked ||
                            ((cmb_OperandsOne.SelectedIndex != -1 && tb_EqualToOperandOne.Text.Trim() != "" && !cb_SecondOperand.Checked) ||
                             (cmb_OperandsOne.SelectedIndex != -1 && tb_EqualToOperandOne.Text.Trim() != "" && cb_SecondOperand.Checked && cmb_OperandsTwo.SelectedIndex != -1 && tb_EqualToOperandTwo.Text.Trim() != "" && cmb_OperandsRelationship.SelectedIndex != -1))))) &&
                          ((cb_ExecuteFile.Checked && tb_File.Text != "") ||
                                cb_PlaySound.Checked ||
                                cb_SendEmail.Checked ||
                                cb_RedundantSwitchover.Checked ||
                                cb_ReconnectServer.Checked ||
                                (cb_FlipConnection.Checked && cmb_CSVArchives.Text != "") ||
                                cb_CSVSnapShot.Checked ||
                                (cb_SyncCSV.Checked && cmb_CSVArchives.Text != "") ||
                                (tb_OutputItem.Tag != null && tb_WriteValue.Text.Trim() != "" && cb_OutputItem.Checked ));
    }

    private void cb_PlaySound_CheckedChanged(object sender, EventArgs e)
    {
        OkEnabled();
    }

    /// <summary>
    /// Fail-over and waiting for good status are kept opposite. Setting a box to its current value
    /// raises no CheckedChanged, so the two handlers stop after one round.
    /// </summary>
    private void cb_RedundantSwitchover_CheckedChanged(object sender, EventArgs e)
    {
        cb_CheckForGoodStatus.Checked = !cb_RedundantSwitchover.Checked;
    }

    private void cb_CheckForGoodStatus_CheckedChanged(object sender, EventArgs e)
    {
        // The reverse coupling applies only on a redundant server. TriggerItem is null while the
        // constructor is loading, so nothing happens then.
        if (TriggerItem?.Server is RedundantServer)
            cb_RedundantSwitchover.Checked = !cb_CheckForGoodStatus.Checked;
    }

    private void cb_ReconnectServer_CheckedChanged(object sender, EventArgs e)
    {
        OkEnabled();
    }

    private void cb_NoChange1_CheckedChanged(object sender, EventArgs e)
    {
        OkEnabled();
        // The seconds box and its label follow the "does not change" box.
        nud_ChangeTime1.Enabled = cb_NoChange1.Checked;
        lbl_Seconds.Enabled = nud_ChangeTime1.Enabled;
    }

    /// <summary>
    /// Each operand control is enabled only while value-specific is selected. The second-operand
    /// controls also need the second-operand box checked, so leaving value-specific disables all of
    /// them without clearing their values.
    /// </summary>
    private void rb_ValueSpecific_CheckedChanged(object sender, EventArgs e)
    {
        gb_ValueSpecific.Enabled = rb_ValueSpecific.Enabled;
        cmb_OperandsOne.Enabled = rb_ValueSpecific.Checked;
        cb_NoChange1.Enabled = rb_ValueSpecific.Checked;
        if (rb_ValueSpecific.Checked)
            tb_EqualToOperandOne.Enabled = cmb_OperandsOne.Enabled;
        else
            tb_EqualToOperandOne.Enabled = rb_ValueSpecific.Checked;
        if (rb_ValueSpecific.Checked)
            nud_ChangeTime1.Enabled = cb_NoChange1.Checked;
        else
            nud_ChangeTime1.Enabled = rb_ValueSpecific.Checked;
        lbl_Seconds.Enabled = nud_ChangeTime1.Enabled;

        cb_SecondOperand.Enabled = rb_ValueSpecific.Checked;
        bool bEnableSecondOperand = false;
        if (rb_ValueSpecific.Checked && cb_SecondOperand.Checked)
            bEnableSecondOperand = true;
        cmb_OperandsTwo.Enabled = bEnableSecondOperand;
        tb_EqualToOperandTwo.Enabled = bEnableSecondOperand;
        cmb_OperandsRelationship.Enabled = bEnableSecondOperand;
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
        // The archive list is usable only while polling is chosen; its text also gates OK.
        cmb_CSVArchives.Enabled = cb_SyncCSV.Checked;
        OkEnabled();
    }

    private void cb_SecondOperand_CheckedChanged(object sender, EventArgs e)
    {
        // The operator, value and relationship of the second operand are enabled together.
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
        // This also runs when OK closes the form, so OKClick is then followed by CancelClick.
        CancelClick.Invoke(triggeritem, e);
    }

    private void cb_OutputItem_CheckedChanged(object sender, EventArgs e)
    {
        // Only the value box is toggled here; the output item box stays read-only and is filled by
        // dragging.
        tb_WriteValue.Enabled = cb_OutputItem.Checked;
        OkEnabled();
    }

    /// <summary>
    /// Sets the drag effect for three data formats: a tree node whose Tag is a Resource, a single
    /// EItem, or a List&lt;EItem&gt;. A writeable item that is not virtual gives Copy with a hand
    /// cursor, and anything else gives None with a No cursor.
    /// </summary>
    private void tb_OutputItem_DragOver(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
        {
            TreeNode node = new TreeNode();
            Resource resource;
            try
            {
                node = (TreeNode)e.Data.GetData(typeof(TreeNode));
            }
            catch (Exception)
            {
            }
            // Only tree nodes tagged with an EItem change the effect; other tags leave it
            // untouched.
            resource = (Resource)node.Tag;
            if (resource is EItem)
            {
                if (resource is EVirtualItem || !(resource as EItem).Properties.Writeable)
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
            {
            }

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
            {
            }

            if (items.Count() == 1)
            {
                if (items[0] is EVirtualItem || !items[0].Properties.Writeable)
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
            //use this for testing multiple tags over regular drop events
            Cursor = Cursors.No;
            e.Effect = DragDropEffects.None;
        }
    }

    /// <summary>
    /// Stores a dropped item's name in Text and the item itself in Tag; Tag is what OkEnabled
    /// checks and OK saves. A drop arrives only when DragOver has allowed it, which has already
    /// limited items to writeable, non-virtual ones.
    /// </summary>
    private void tb_OutputItem_DragDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
        {
            TreeNode node = new TreeNode();
            Resource resource;
            try
            {
                node = (TreeNode)e.Data.GetData(typeof(TreeNode));
            }
            catch (Exception)
            {
            }
            resource = (Resource)node.Tag;
            if (resource is EItem)
            {
                tb_OutputItem.Text = (resource as EItem).UserFriendlyName;
                tb_OutputItem.Tag = resource;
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
            {

            }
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
            {

            }
            // A list counts only when it holds exactly one writeable, non-virtual item; any other
            // list leaves the current output item in place.
            if (items.Count() == 1)
            {
                if (items[0] is EVirtualItem || !items[0].Properties.Writeable)
                { }
                else
                {
                    tb_OutputItem.Text = items[0].UserFriendlyName;
                    tb_OutputItem.Tag = items[0];
                }
            }
        }
        // Restores the cursor that DragOver changed, then rechecks OK because Tag may have
        // changed.
        Cursor = Cursors.Default;
        OkEnabled();
    }

    private void tb_WriteValue_TextChanged(object sender, EventArgs e)
    {
        OkEnabled();
    }

    private void ItemWatchDogSetup_Load(object sender, EventArgs e)
    {

    }

    private void cb_FlipConnection_CheckedChanged(object sender, EventArgs e)
    {
        // The server list is usable only while the alternate connection is chosen.
        cmb_AlternateServer.Enabled = cb_FlipConnection.Checked;
        OkEnabled();
    }
    #endregion
    /// <summary>
    /// Signature shared by the DefaultEmailClick, OKClick and CancelClick events.
    /// </summary>
    public delegate void EmailEventHandler(object sender, EventArgs e);
    }
}
