/*
 * A modal WinForms dialog that stands in for the standard message box. Callers use the static
 * CustomShowDialog overloads, which move onto the parent form's UI thread if needed and skip the
 * dialog entirely, logging instead, when the RunningInCommandLine environment variable parses as
 * true. The constructors only record the title, text, buttons, icon or bitmap and pick a size
 * mode. All layout waits for the Load event, which sizes the label and form, lays out the buttons,
 * centres the dialog and sets the icon. For that reason every property must be set before
 * ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Debugging;

namespace CommonInterfaces.Modals
{
    #region Public Classes
    /// <summary>
    /// Layout is computed in the Load handler, not in the constructors, so values assigned in an
    /// object initializer after construction (MaximumWidth, ParentForm, Buttons) still shape the
    /// dialog.
    /// </summary>
    public sealed class CustomMessageBox : Form
    {
        #region Public Constructors
        /// <summary>
        /// Builds the designer controls only; label_text stays unset and the size mode stays
        /// Medium.
        /// </summary>
        public CustomMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads text.Length, so text must not be null. Texts under 120 characters switch to Small;
        /// longer ones keep the default Medium, e.g. 80 characters gives Small and 200 gives
        /// Medium.
        /// </summary>
        public CustomMessageBox(string title, string text) : this() 
        {
            Text = title;
            
            label_text = text;

            // Later replaced by Manual when Load calls CenterToLocation.
            StartPosition = FormStartPosition.CenterParent;

            if (text.Length < 120)
            {
                CustomMessageBoxSize = CustomMessageBoxSize.Small;
            }
        }

        /// <summary>
        /// Chains through the (title, text) constructor, so the size mode is already chosen.
        /// Buttons and MessageIcon take effect only when Load runs SetButtons and AdjustIcons and
        /// picks the label offset.
        /// </summary>
        public CustomMessageBox(string title, string text, MessageBoxButtons buttons, 
            MessageBoxIcon icon) : this(title, text) 
        {
            Buttons = buttons;
            MessageIcon = icon;
        }

        /// <summary>
        /// Does not chain through the (title, text) constructor, so it repeats those assignments
        /// itself.
        /// </summary>
        public CustomMessageBox(string title, string text, Bitmap image) : this() 
        {
            Text = title;
            label_text = text;
            StartPosition = FormStartPosition.CenterParent;
            _bitmap = image;

            // A non-null image forces Image mode whatever the text length; otherwise the same
            // 120-character threshold picks Small or Medium.
            if (_bitmap != null)
            {
                CustomMessageBoxSize = CustomMessageBoxSize.Image;
            }
            else
            {
                CustomMessageBoxSize = text.Length < 120 ? CustomMessageBoxSize.Small : CustomMessageBoxSize.Medium;
            }
        }

        public CustomMessageBox(string title, string text, Bitmap image, Icon icon) : this(title, text, image) 
        {
            // Sets the window's title-bar icon, not the glyph drawn inside the dialog, which comes
            // from MessageIcon.
            Icon = icon;
        }

        #endregion

        #region Private Member Variables

        public int MinimumWidth { get; set; }
        /// <summary>
        /// Caps the label's width in AdjustControlsForLabelSize so longer text wraps onto more
        /// lines instead of widening the form; the main static overload overwrites it with its
        /// maximum_width argument.
        /// </summary>
        public int MaximumWidth { get; set; } = 340;
        public bool VerticalCenterIcon { get; set; } = true;

        /// <summary>
        /// Read only in Load to centre the dialog over this form; when null the dialog centres on
        /// the screen.
        /// </summary>
        public Form ParentForm { get; set; }

        /// <summary>
        /// Any value other than None shifts the label 43 px right to leave room for icon_box.
        /// </summary>
        public MessageBoxIcon MessageIcon { get; set; } = MessageBoxIcon.None;

        private Bitmap _bitmap;
        /// <summary>
        /// Held until Load because the label is only measured and sized there.
        /// </summary>
        private string label_text;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sizes the form to the given width and height. It leaves a 44 px button strip at the
        /// bottom, stretches the label over Panel1 less its margins and right-aligns the OK button
        /// 10 px from the edge.
        /// </summary>
        private void AdjustControls(int width, int height)
        {
            /* Auto Adjust Size */
            this.Size = new System.Drawing.Size(width, height);

            /* Ensure Split Container is docked to remove unsightly edge artifacts. */
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            // SplitterDistance is measured from the top, so Height - 44 leaves Panel2 44 px tall.
            this.splitContainer1.SplitterDistance = this.splitContainer1.Height - 44;

            /* Auto adjust main label. */
            this.lab_main.ClientSize = new Size(this.splitContainer1.Panel1.Width - 24, this.splitContainer1.Panel1.Height - 18);
            this.lab_main.Location = new Point(12, 9);

            /* Auto adjust OK button. */
            this.btn_ok.Location = new Point(this.splitContainer1.Panel2.Width - (this.btn_ok.Width + 10), this.btn_ok.Location.Y);
        }

        /// <summary>
        /// The label auto-sizes between a minimum width set by the button set and MaximumWidth,
        /// with no height limit, so the text wraps and grows downward. The form size is then
        /// derived from the label's measured size, e.g. a 240x50 label with no icon gives 240+30+8
        /// = 278 wide and 50+100 = 150 high.
        /// </summary>
        private void AdjustControlsForLabelSize(string text)
        {
            // Keeps the label, and so the form, at least wide enough for the buttons that
            // SetButtons will line up.
            int minimum_width = GetMinimumSizeBasedOnButtons(Buttons);

            /* Auto Adjust Size */
            if (MessageIcon == MessageBoxIcon.None)
            {
                this.lab_main.AutoSize = true;
                this.lab_main.MaximumSize = new Size(MaximumWidth, 0);
                this.lab_main.MinimumSize = new Size(minimum_width, 50);
                this.lab_main.Text = text;
                this.lab_main.Location = new Point(12, 12);

                // The height adds 100 px (24+24+8+44) to the label height for margins and the
                // button strip.
                this.Size = new Size(this.lab_main.Width + 24 + 6, this.lab_main.Height + 24 + 24 + 8 + 44);
            }
            else
            {
                this.lab_main.AutoSize = true;
                this.lab_main.MaximumSize = new Size(MaximumWidth, 0);
                this.lab_main.MinimumSize = new Size(minimum_width, 50);
                this.lab_main.Text = text;
                // The 43 px offset puts the label at x=55, just past icon_box, which starts at
                // x=15 and is 38 px wide.
                this.lab_main.Location = new Point(12 + 43, 12);
                this.Size = new Size(this.lab_main.Width + 24 + 6 + 43, this.lab_main.Height + 24 + 24 + 8 + 44);
            }

            // Adds 8 px of width in both branches.
            this.Size = new Size(this.Size.Width + 8, this.Size.Height);

            /* Ensure Split Container is docked to remove unsightly edge artifacts. */
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            // Uses 40 here, where the other layouts use 44, giving a slightly shorter button
            // strip.
            this.splitContainer1.SplitterDistance = this.splitContainer1.Height - 40;

            // Must come after the resize, because SetButtons positions the buttons from Panel2's
            // final width.
            SetButtons(Buttons);
        }

        #endregion

        #region Event Handler
        /// <summary>
        /// Chosen by the constructors and read only by the Load handler; defaults to Medium.
        /// </summary>
        private CustomMessageBoxSize CustomMessageBoxSize { get; set; } = CustomMessageBoxSize.Medium;
        public MessageBoxButtons Buttons { get; set; } = MessageBoxButtons.OK;
        /// <summary>
        /// Runs once when the dialog is first shown. Small and Medium both go through label sizing,
        /// differing only in when TextAlign is set. Image stacks the text above the bitmap. After
        /// that, centring and icon selection apply to every mode.
        /// </summary>
        private void CustomMessageBox_Load(object sender, EventArgs e)
        {
            this.lab_main.BringToFront();
            this.btn_ok.BringToFront();

            switch (this.CustomMessageBoxSize)
            {
                case CustomMessageBoxSize.Small:
                    lab_main.TextAlign = ContentAlignment.MiddleLeft;
                    AdjustControlsForLabelSize(label_text);
                    break;

                case CustomMessageBoxSize.Medium:
                    AdjustControlsForLabelSize(label_text);
                    lab_main.TextAlign = ContentAlignment.MiddleLeft;
                    break;

                // Dereferences _bitmap, so this branch relies on the constructor choosing Image
                // only when a bitmap was supplied.
                case CustomMessageBoxSize.Image:
                    /* Have to get bottom line to show up correctly, this aligns us with the top. */
                    this.lab_image.Location = new Point(12, 9);

                    // Sizes the image area exactly to the bitmap.
                    this.lab_image.ClientSize = this._bitmap.Size;

                    this.lab_image.Image = this._bitmap;

                    this.lab_main.AutoSize = true;
                    // Pins the text width to the image width so the caption wraps to match it.
                    this.lab_main.MaximumSize = new Size(lab_image.Width, 0);
                    this.lab_main.MinimumSize = new Size(lab_image.Width, 50);
                    this.lab_main.Text = label_text;

                    /* Auto Adjust Size */
                    this.Size = new Size(this.lab_image.Width + 24 + 12, this.lab_image.Height + 24 + 24 + 8 + 44 + this.lab_main.Height + 6);

                    /* Have to get bottom line to show up correctly. */
                    this.lab_main.Location = new Point(12, 5);
                    // Places the image 12 px below the caption, replacing the temporary position
                    // set at the start of this case.
                    this.lab_image.Location = new Point(12, this.lab_main.Location.Y + this.lab_main.Height + 12);

                    /* Ensure Split Container is docked to remove unsightly edge artifacts. */
                    this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
                    this.splitContainer1.SplitterDistance = this.splitContainer1.Height - 44;
                    this.lab_image.BringToFront();

                    // Runs after the split container is redocked so that Panel2's width is final.
                    SetButtons(Buttons);
                    break;
            }

            // Centring happens after sizing so the offsets use the dialog's final Width and
            // Height.
            CenterToLocation(ParentForm);

            AdjustIcons(MessageIcon);

            /* Minimized windows, do not display for some reason, actually appears to be a bug in .NET Framework that has never been addressed. */
            if (this.WindowState == FormWindowState.Minimized)
                this.WindowState = FormWindowState.Normal; /* For some reason, putting TopMost just makes this fix run... */
            else
            {
                // Briefly making the dialog topmost lifts it above other windows; clearing TopMost
                // afterwards restores normal stacking.
                this.TopMost = true;
                this.Focus();
                this.BringToFront();
                this.TopMost = false;
            }
        }

        /// <summary>
        /// Returns 240 for OK alone and 340 for any multi-button set. With the default MaximumWidth
        /// of 340, a multi-button dialog's label is therefore fixed at exactly 340 px wide.
        /// </summary>
        private int GetMinimumSizeBasedOnButtons(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                default:
                    return 240;

                case MessageBoxButtons.AbortRetryIgnore:
                case MessageBoxButtons.RetryCancel:
                case MessageBoxButtons.OKCancel:
                case MessageBoxButtons.YesNoCancel:
                case MessageBoxButtons.YesNo:
                    return 340;
            }
        }

        /// <summary>
        /// The same three designer buttons serve every set. btn_ok is always the leftmost,
        /// affirmative button, btn_no the middle one and btn_cancel the rightmost. Buttons are
        /// placed right to left from Panel2's width with a 10 px right margin and 6 px gaps. Any
        /// unused button is moved under a visible one and sent to the back, so it is covered.
        /// </summary>
        private void SetButtons(MessageBoxButtons buttons)
        {
            // Clearing the designer's Control back colour and enabling visual styles lets the
            // buttons draw with the current theme.
            this.btn_cancel.BackColor = System.Drawing.Color.Empty;
            this.btn_no.BackColor = System.Drawing.Color.Empty;
            this.btn_ok.BackColor = System.Drawing.Color.Empty;

            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_no.UseVisualStyleBackColor = true;
            this.btn_ok.UseVisualStyleBackColor = true;

            switch (buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    this.btn_cancel.Text = "&Ignore";
                    this.btn_no.Text = "&Retry";
                    this.btn_ok.Text = "&Abort";

                    this.btn_cancel.DialogResult = DialogResult.Ignore;
                    this.btn_no.DialogResult = DialogResult.Retry;
                    this.btn_ok.DialogResult = DialogResult.Abort;

                    /* Also manually adjust sizes. */
                    this.btn_cancel.Location = new Point(splitContainer1.Panel2.Width - (this.btn_no.Width + 10), this.btn_no.Location.Y);
                    // Each button is placed relative to the one on its right, so the order of
                    // these assignments matters.
                    this.btn_no.Location = new Point(this.btn_cancel.Location.X - (this.btn_cancel.Width + 6), this.btn_cancel.Location.Y);
                    this.btn_ok.Location = new Point(this.btn_no.Location.X - (this.btn_no.Width + 6), this.btn_no.Location.Y);
                    this.btn_cancel.BringToFront();
                    this.btn_no.BringToFront();
                    this.btn_ok.BringToFront();
                    break;
                case MessageBoxButtons.RetryCancel:
                    this.btn_ok.Text = "&Retry";
                    this.btn_cancel.Text = "&Cancel";

                    this.btn_ok.DialogResult = DialogResult.Retry;
                    this.btn_cancel.DialogResult = DialogResult.Cancel;

                    this.btn_cancel.Location = new Point(splitContainer1.Panel2.Width - (this.btn_cancel.Width + 10), this.btn_cancel.Location.Y);
                    this.btn_ok.Location = new Point(this.btn_cancel.Location.X - (this.btn_cancel.Width + 6), this.btn_cancel.Location.Y);
                    // The unused No button sits under Cancel and is sent behind it.
                    this.btn_no.Location = this.btn_cancel.Location;
                    this.btn_no.SendToBack();
                    this.btn_cancel.BringToFront();
                    this.btn_ok.BringToFront();
                    break;
                case MessageBoxButtons.OKCancel:
                    this.btn_ok.Text = "&OK";
                    this.btn_cancel.Text = "&Cancel";

                    this.btn_ok.DialogResult = DialogResult.OK;
                    this.btn_cancel.DialogResult = DialogResult.Cancel;

                    this.btn_cancel.Location = new Point(splitContainer1.Panel2.Width - (this.btn_cancel.Width + 10), this.btn_cancel.Location.Y);
                    this.btn_ok.Location = new Point(this.btn_cancel.Location.X - (this.btn_cancel.Width + 6), this.btn_cancel.Location.Y);
                    this.btn_no.Location = this.btn_cancel.Location;
                    this.btn_no.SendToBack();
                    this.btn_cancel.BringToFront();
                    this.btn_ok.BringToFront();
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.btn_ok.Text = "&Yes";
                    this.btn_no.Text = "&No";
                    this.btn_cancel.Text = "&Cancel";

                    this.btn_ok.DialogResult = DialogResult.Yes;
                    this.btn_no.DialogResult = DialogResult.No;
                    this.btn_cancel.DialogResult = DialogResult.Cancel;

                    this.btn_cancel.Location = new Point(splitContainer1.Panel2.Width - (this.btn_no.Width + 10), this.btn_no.Location.Y);
                    this.btn_no.Location = new Point(this.btn_cancel.Location.X - (this.btn_cancel.Width + 6), this.btn_cancel.Location.Y);
                    this.btn_ok.Location = new Point(this.btn_no.Location.X - (this.btn_no.Width + 6), this.btn_no.Location.Y);
                    this.btn_cancel.BringToFront();
                    this.btn_no.BringToFront();
                    this.btn_ok.BringToFront();
                    break;
                case MessageBoxButtons.YesNo:
                    this.btn_ok.Text = "&Yes";
                    this.btn_no.Text = "&No";

                    this.btn_ok.DialogResult = DialogResult.Yes;
                    this.btn_no.DialogResult = DialogResult.No;

                    this.btn_no.Location = new Point(splitContainer1.Panel2.Width - (this.btn_no.Width + 10), this.btn_no.Location.Y);
                    this.btn_ok.Location = new Point(this.btn_no.Location.X - (this.btn_no.Width + 6), this.btn_no.Location.Y);
                    // Here Cancel is the unused button and hides under No.
                    this.btn_cancel.Location = this.btn_no.Location;
                    this.btn_cancel.SendToBack();
                    this.btn_no.BringToFront();
                    this.btn_ok.BringToFront();
                    break;
                case MessageBoxButtons.OK:
                default:
                    this.btn_ok.Text = "&OK";
                    // Example: with Panel2 324 px wide, OK lands at x = 324 - 85 = 239, and the
                    // other two buttons are stacked behind it.
                    this.btn_cancel.Location = new Point(splitContainer1.Panel2.Width - (this.btn_ok.Width + 10), this.btn_ok.Location.Y);
                    this.btn_no.Location = this.btn_cancel.Location;
                    this.btn_ok.Location = this.btn_cancel.Location;
                    this.btn_ok.DialogResult = DialogResult.OK;
                    this.btn_cancel.SendToBack();
                    this.btn_no.SendToBack();
                    this.btn_ok.BringToFront();
                    break;
            }

            /* Move buttons up a smidgeon. */
            this.btn_cancel.Location = new Point(this.btn_cancel.Location.X, this.btn_cancel.Location.Y - 4);
            this.btn_no.Location = new Point(this.btn_no.Location.X, this.btn_no.Location.Y - 4);
            this.btn_ok.Location = new Point(this.btn_ok.Location.X, this.btn_ok.Location.Y - 4);
        }

        /// <summary>
        /// With no form to centre on, falls back to centring on the screen.
        /// </summary>
        private void CenterToLocation(Form form)
        {
            if (form != null)
            {
                CenterToLocation(form.Location, form.Size);
            }
            else
            {
                CenterToScreen();
            }
        }

        /// <summary>
        /// Switching StartPosition to Manual keeps the computed Location from being overridden.
        /// Example: a 300x200 dialog over an 800x600 form at (100,100) lands at (350,300). If the
        /// dialog is larger than the form, the offsets go negative.
        /// </summary>
        public void CenterToLocation(Point point, Size size)
        {
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(point.X + (size.Width - this.Width) / 2,
                point.Y + (size.Height - this.Height) / 2);
        }

        /// <summary>
        /// Only btn_ok has a Click handler. The other buttons close the modal dialog through their
        /// DialogResult property, which WinForms applies to the owning form.
        /// </summary>
        private void btn_ok_Click(object sender, EventArgs e)
        {
            this.DialogResult = btn_ok.DialogResult;
            this.Close();
        }

        /// <summary>
        /// Maps each icon kind to a system icon. Stop and Error share Hand's value, Information
        /// shares Asterisk's and Warning shares Exclamation's, so they take the same cases. None
        /// leaves icon_box empty.
        /// </summary>
        private void AdjustIcons(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Hand:
                    this.icon_box.Image = System.Drawing.SystemIcons.Error.ToBitmap();
                    this.icon_box.SizeMode = PictureBoxSizeMode.CenterImage;
                    break;
                case MessageBoxIcon.Asterisk:
                    this.icon_box.Image = System.Drawing.SystemIcons.Information.ToBitmap();
                    this.icon_box.SizeMode = PictureBoxSizeMode.CenterImage;
                    break;
                case MessageBoxIcon.Exclamation:
                    this.icon_box.Image = System.Drawing.SystemIcons.Warning.ToBitmap();
                    this.icon_box.SizeMode = PictureBoxSizeMode.CenterImage;
                    break;
                case MessageBoxIcon.Question:
                    this.icon_box.Image = System.Drawing.SystemIcons.Question.ToBitmap();
                    this.icon_box.SizeMode = PictureBoxSizeMode.CenterImage;
                    break;
            }
        }

        private void AdjustIconPosition()
        {
        }
        #endregion

        #region Public Modal Methods (MessageBox.Show, Custom*)

        public static DialogResult CustomShowDialog(string message)
        {
            // Fills in a fixed default title.
            return CustomShowDialog(message, "OPC Expert");
        }

        public static DialogResult CustomShowDialog(string message, string title)
        {
            // A null third argument binds to the Form overload, since null cannot convert to the
            // enum parameters of the others.
            return CustomShowDialog(message, title, null);
        }

        public static DialogResult CustomShowDialog(string message, string title, Form form, Bitmap image)
        {
            // Goes to the bitmap path with no window icon.
            return CustomShowDialog(message, title, form, image, null);
        }

        public static DialogResult CustomShowDialog(string message, string title, Form form, Icon icon)
        {
            // Passes a null image, so the constructor picks Small or Medium from the text length.
            return CustomShowDialog(message, title, form, null, icon);
        }

        public static DialogResult CustomShowDialog(string message, string title, Form form)
        {
            // Uses the full overload with OK only, no glyph, and the default width cap.
            return CustomShowDialog(message, title, MessageBoxButtons.OK, MessageBoxIcon.None, form, null);
        }

        public static DialogResult CustomShowDialog(string message, string title, MessageBoxButtons buttons)
        {
            return CustomShowDialog(message, title, buttons, MessageBoxIcon.None, null, null);
        }

        public static DialogResult CustomShowDialog(string message, string title, MessageBoxIcon message_icon)
        {
            return CustomShowDialog(message, title, MessageBoxButtons.OK, message_icon, null, null);
        }

        /// <summary>
        /// The width becomes MaximumWidth, the wrap limit for the label, not a fixed dialog width.
        /// </summary>
        public static DialogResult CustomShowDialog(string message, string title, Form form, int width)
        {
            return CustomShowDialog(message, title, MessageBoxButtons.OK, MessageBoxIcon.None, form, null, width);
        }

        /// <summary>
        /// Serves the bitmap and window-icon variants. When called off the form's UI thread, it
        /// reruns itself on that thread through Invoke and returns the result synchronously.
        /// </summary>
        public static DialogResult CustomShowDialog(string message, string title, Form form, Bitmap image, Icon icon)
        {
            if (form != null && form.InvokeRequired)
            {
                return (DialogResult)form.Invoke(new Func<DialogResult>(() => { return CustomShowDialog(message, title, form, image, icon); }));
            }

            // An unset or unparsable variable counts as false, so the dialog shows. Only a value
            // parsing as true skips it, logs the title and message, and returns None.
            if (bool.TryParse(Environment.GetEnvironmentVariable("RunningInCommandLine"), out bool running_in_cmd) && running_in_cmd)
            {
                LogTrace.WriteImportantInfo($"OPC Expert not running in UserInteractive mode, this is the logging for {typeof(CustomMessageBox).Name} {title} - {message}");
                return DialogResult.None;
            }

            // ParentForm is set in the initializer so the Load handler can centre the dialog over
            // it. This path calls ShowDialog without an owner.
            using (CustomMessageBox message_box = new CustomMessageBox(title, message, image, icon) { ParentForm = form })
            {
                if (icon != null)
                {
                    message_box.Icon = icon;
                }

                // The using block disposes the form once ShowDialog returns.
                DialogResult r = message_box.ShowDialog();
                return r;
            }
        }

        /// <summary>
        /// General entry point. Its maximum_width default of 340 matches the property default, and
        /// omitted arguments give an OK-only dialog with no glyph.
        /// </summary>
        public static DialogResult CustomShowDialog(string message, string title, MessageBoxButtons buttons = MessageBoxButtons.OK,
            MessageBoxIcon message_icon = MessageBoxIcon.None, Form form = null, Icon icon = null, int maximum_width = 340)
        {
            if (form != null && form.InvokeRequired)
            {
                // Marshals onto the form's UI thread with every argument unchanged, so the nested
                // call takes the normal path.
                return (DialogResult)form.Invoke(new Func<DialogResult>(() => { return CustomShowDialog(message, title, buttons, message_icon, form, icon, maximum_width); }));
            }

            if (bool.TryParse(Environment.GetEnvironmentVariable("RunningInCommandLine"), out bool running_in_cmd) && running_in_cmd)
            {
                LogTrace.WriteImportantInfo($"OPC Expert not running in UserInteractive mode, this is the logging for {typeof(CustomMessageBox).Name} {title} - {message}");
                return DialogResult.None;
            }

            // Applies MaximumWidth before display, which matters because label sizing reads it
            // during Load.
            using (CustomMessageBox message_box = new CustomMessageBox(title, message, buttons, message_icon) { ParentForm = form, MaximumWidth = maximum_width, StartPosition = FormStartPosition.CenterParent })
            {
                if (icon != null)
                {
                    message_box.Icon = icon;
                }

                // Passes the form as owner when there is one, so the dialog is modal to that
                // window.
                DialogResult r = (form == null) ? message_box.ShowDialog() : message_box.ShowDialog(form);
                return r;
            }
        }

        #endregion

        #region Dispose Code

        /// <summary>
        /// Holds designer components; disposed together with the form.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Disposes the component container only on explicit disposal, then lets the base form
        /// release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// The three buttons live in Panel2 and are relabelled and repositioned by SetButtons.
        /// lab_image is a Label used only to display the bitmap in Image mode.
        /// </summary>
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.Label lab_main;
        private System.Windows.Forms.Label lab_image;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Button btn_no;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.PictureBox icon_box;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomMessageBox));
            this.btn_ok = new System.Windows.Forms.Button();
            this.lab_main = new System.Windows.Forms.Label();
            this.lab_image = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.icon_box = new System.Windows.Forms.PictureBox();
            this.btn_no = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.icon_box)).BeginInit();
            this.SuspendLayout();
            // 
            // btn_ok
            // 
            this.btn_ok.BackColor = System.Drawing.SystemColors.Control;
            this.btn_ok.Location = new System.Drawing.Point(237, 12);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(75, 23);
            this.btn_ok.TabIndex = 0;
            this.btn_ok.Text = "&OK";
            this.btn_ok.UseVisualStyleBackColor = false;
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // lab_main
            // 
            this.lab_main.Location = new System.Drawing.Point(12, 9);
            this.lab_main.Margin = new System.Windows.Forms.Padding(3, 0, 3, 10);
            this.lab_main.Name = "lab_main";
            this.lab_main.Size = new System.Drawing.Size(300, 94);
            this.lab_main.TabIndex = 1;
            this.lab_main.Text = "lab_main";
            this.lab_main.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lab_image
            // 
            this.lab_image.Location = new System.Drawing.Point(12, 9);
            this.lab_image.Margin = new System.Windows.Forms.Padding(3, 0, 3, 10);
            this.lab_image.Name = "lab_image";
            this.lab_image.Size = new System.Drawing.Size(300, 77);
            this.lab_image.TabIndex = 2;
            this.lab_image.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel1.Controls.Add(this.icon_box);
            this.splitContainer1.Panel1.Controls.Add(this.lab_image);
            this.splitContainer1.Panel1.Controls.Add(this.lab_main);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.ControlLight;
            this.splitContainer1.Panel2.Controls.Add(this.btn_no);
            this.splitContainer1.Panel2.Controls.Add(this.btn_cancel);
            this.splitContainer1.Panel2.Controls.Add(this.btn_ok);
            this.splitContainer1.Size = new System.Drawing.Size(324, 141);
            this.splitContainer1.SplitterDistance = 111;
            this.splitContainer1.SplitterWidth = 1;
            this.splitContainer1.TabIndex = 3;
            // 
            // icon_box
            // 
            this.icon_box.Location = new System.Drawing.Point(15, 17);
            this.icon_box.Name = "icon_box";
            this.icon_box.Size = new System.Drawing.Size(38, 38);
            this.icon_box.TabIndex = 8;
            this.icon_box.TabStop = false;
            // 
            // btn_no
            // 
            this.btn_no.BackColor = System.Drawing.SystemColors.Control;
            this.btn_no.Location = new System.Drawing.Point(75, 12);
            this.btn_no.Name = "btn_no";
            this.btn_no.Size = new System.Drawing.Size(75, 23);
            this.btn_no.TabIndex = 2;
            this.btn_no.Text = "&No";
            this.btn_no.UseVisualStyleBackColor = false;
            // 
            // btn_cancel
            // 
            this.btn_cancel.BackColor = System.Drawing.SystemColors.Control;
            this.btn_cancel.Location = new System.Drawing.Point(156, 12);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_cancel.TabIndex = 1;
            this.btn_cancel.Text = "&Cancel";
            this.btn_cancel.UseVisualStyleBackColor = false;
            // 
            // CustomMessageBox
            // 
            this.AcceptButton = this.btn_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 141);
            this.Controls.Add(this.splitContainer1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomMessageBox";
            this.Text = "CustomMessageBox";
            this.Load += new System.EventHandler(this.CustomMessageBox_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.icon_box)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
    #endregion
}
