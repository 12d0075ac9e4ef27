/*
 * Builds a message box whose form grows or shrinks to fit its caption text, with an optional
 * system icon and an optional link line under the caption. Each constructor sets the title, then
 * runs Initialize, AdjustButtons, AdjustIcons when an icon is given, and AdjustCaption, in that
 * order. AdjustCaption reads the link text and the use_icon flag set by the earlier steps. It then
 * sizes the top panel and the form and positions the caption, icon and link. The click handlers
 * turn the button text into the DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Auto_Update_Dialog
{
    public partial class AdjustableMessageBox : Form
    {
        /// <summary>
        /// Initialize and AdjustCaption read this during construction, so only the constructor that
        /// assigns it before those calls shows a link; null or empty hides the link.
        /// </summary>
        public string LinkLabelText { get; set; }

        /// <summary>
        /// Added to the form height in AdjustForm because Form.Size includes the title bar and
        /// borders, not just the client area.
        /// </summary>
        private int control_bar_height = 26;  //Adjust this if you accidentaly cut off controls
        /// <summary>
        /// Set by AdjustIcons and read by AdjustCaption, so icons must be adjusted before the
        /// caption or the icon box is hidden.
        /// </summary>
        private Boolean use_icon = false;
        /// <summary>
        /// Read only by AdjustIconPosition, which runs inside the constructors; an object
        /// initializer runs after the constructor, so it cannot affect the layout of a box built
        /// that way.
        /// </summary>
        public Boolean VerticalCenterIcon { get; set; } = true;

        public AdjustableMessageBox()
        {
            InitializeComponent();
        }

        public AdjustableMessageBox(String title, String text, MessageBoxButtons buttons) : this()
        {
            this.Text = title;
            Initialize();
            AdjustButtons(buttons);
            AdjustCaption(text);
        }

        public AdjustableMessageBox(Control parent, String title, String text, MessageBoxButtons buttons) : this(title, text, buttons)
        {
            // FindForm lets any control inside a form serve as parent; the owner is the form
            // holding it, or none for a null parent.
            this.Owner = parent != null ? parent.FindForm() : null;
            Initialize();
        }

        public AdjustableMessageBox(String title, String text, MessageBoxButtons buttons, MessageBoxIcon icon) : this()
        {
            this.Text = title;
            Initialize();
            AdjustButtons(buttons);
            AdjustIcons(icon);
            AdjustCaption(text);
        }
        public AdjustableMessageBox(String title, String text, String link, MessageBoxButtons buttons, MessageBoxIcon icon) : this()
        {
            // Must be assigned before Initialize and AdjustCaption, which both decide from it
            // whether the link is shown and counted in the height.
            this.LinkLabelText = link;
            this.Text = title;
            Initialize();
            AdjustButtons(buttons);
            AdjustIcons(icon);
            AdjustCaption(text);
        }

        public  AdjustableMessageBox(Control parent, String title, String text, MessageBoxButtons buttons, MessageBoxIcon icon) : this(title, text, buttons, icon)
        {
            this.Text = title;
            AdjustButtons(buttons);
            AdjustIcons(icon);
            AdjustCaption(text);
        }

        private void CustomMessageBox_Load(object sender, EventArgs e)
        {
            CenterToParent();
        }

        private void Initialize()
        {
            try
            {
                if (String.IsNullOrEmpty(LinkLabelText))
                {
                    linkLabel1.Enabled = false;
                    linkLabel1.Visible = false;
                    linkLabel1.SendToBack();
                }
                else
                {
                    linkLabel1.Enabled = true;
                    linkLabel1.Visible = true;
                    linkLabel1.BringToFront();
                    linkLabel1.Text = LinkLabelText;
                }
            }
            catch (Exception){}
        }

        private void AdjustCaption(String caption)
        {
            int link_height = 0;
            int link_width = 0;
            
            if (!String.IsNullOrEmpty(LinkLabelText))
            {
                link_height = linkLabel1.Height;
                link_width = linkLabel1.Width;
            }
                
            caption_label.Text = caption;
            
            // The label is AutoSize, so its Size now reflects the new caption text.
            Size caption_size = caption_label.Size;
            Padding caption_margin = caption_label.Margin;
            Padding border_padding = top_panel.Padding;
            
            //Resize the topbar of the form so that the caption and the link fit inside it
            int required_width = caption_size.Width + caption_margin.Left + caption_margin.Right + border_padding.Left + border_padding.Right;
            // At the designer sizes: a 45x33 label with 10-pixel margins and no panel padding
            // needs 45+10+10 = 65; the 55-wide link does not exceed it, and the 384 panel width
            // wins.
            required_width = link_width > required_width ? link_width : required_width;
            required_width = required_width > top_panel.Width ? required_width : top_panel.Width;

            int required_height = caption_size.Height + caption_margin.Top + caption_margin.Bottom + border_padding.Top + border_padding.Bottom;
            // The same example gives 33+10+10 = 53, plus the 13-pixel link = 66.
            required_height += link_height;

            top_panel.Size = new Size(required_width, required_height);
            // Replaces the width just computed with the caption's right edge plus margin, e.g.
            // 56+45+10 = 111; the form width in AdjustForm uses the same sum.
            top_panel.Width = caption_label.Location.X + caption_label.Width + caption_label.Margin.Right;

            if (use_icon == false)
            {
                icon_box.Hide();
            }
            AdjustForm();
            AdjustCaptionPosition();
            AdjustIconPosition();

            if (!String.IsNullOrEmpty(LinkLabelText))
            {
                Point caption_location = caption_label.Location;
                // Starting 10 pixels above the label's bottom edge overlaps the label's 10-pixel
                // bottom padding, so the link sits right under the text.
                linkLabel1.Location = new Point(caption_location.X, caption_location.Y + caption_label.Height - 10);
            }
        }

        private void AdjustForm()
        {
            // With the example numbers: width 111, height 26+45+66+12 = 149.
            this.Size = new Size(caption_label.Location.X + caption_label.Width + caption_label.Margin.Right, control_bar_height + bottom_panel.Height + top_panel.Height + 12);
        }

        //Vertically center the caption inside the top bar
        private void AdjustCaptionPosition()
        {
            int topbar_center = top_panel.Height / 2;
            int caption_center = caption_label.Height / 2;

            caption_label.Location = new Point(
                caption_label.Location.X,
                Math.Abs( topbar_center - caption_center )
            );
        }

        //Vertically center the icon inside the top bar
        private void AdjustIconPosition()
        {
            int topbar_center = top_panel.Height / 2;
            int icon_center = icon_box.Height / 2;

            int vert_pos = VerticalCenterIcon ? 
            Math.Abs(topbar_center - icon_center) : 
            (caption_label.Location.Y + caption_label.Margin.Top /2);

            icon_box.Location = new Point(icon_box.Location.X, vert_pos);
        }


        //Depending on the buttons provided, change button text and hide the cancel button if not needed.
        private void AdjustButtons(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    // With a single button, OK takes the Cancel button's right-hand slot.
                    btn_ok.Location = btn_cancel.Location;
                    btn_ok.Text = "&OK";
                    btn_cancel.Hide();
                    break;
                case MessageBoxButtons.YesNo:
                    btn_ok.Text = "&Yes";
                    btn_cancel.Text = "&No";
                    break;
                case MessageBoxButtons.OKCancel:
                    btn_ok.Text = "&OK";
                    btn_cancel.Text = "&Cancel";
                    break;
                case MessageBoxButtons.RetryCancel:
                    btn_ok.Text = "&Retry";
                    btn_cancel.Text = "&Cancel";
                    // Other values, such as YesNoCancel, match no case and keep the designer's OK
                    // and Cancel buttons.
                    break;
            }
        }

        //Depending on the icon provided, change the image to the selected one.
        private void AdjustIcons(MessageBoxIcon icon)
        {
             // Set for every value, including ones with no case below, so the icon box stays
             // visible even with no image.
             use_icon = true;
             switch (icon)
             {
                 case MessageBoxIcon.Hand:
                    icon_box.Image = SystemIcons.Error.ToBitmap();
                    icon_box.SizeMode = PictureBoxSizeMode.CenterImage;
                    break;
                 case MessageBoxIcon.Asterisk:
                    icon_box.Image = SystemIcons.Information.ToBitmap();
                    icon_box.SizeMode = PictureBoxSizeMode.CenterImage;
                    break;
                 case MessageBoxIcon.Exclamation:
                    icon_box.Image = SystemIcons.Warning.ToBitmap();
                    icon_box.SizeMode = PictureBoxSizeMode.CenterImage;
                    break;
             }
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // The result follows the label chosen by AdjustButtons: Yes for YesNo, OK for OK,
            // OKCancel and Retry.
            if (btn_ok.Text == "&Yes")
            {
                DialogResult = DialogResult.Yes;
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
            Close();
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            // Overrides the Cancel result assigned to this button in the designer when the button
            // reads No.
            if (btn_cancel.Text == "&No")
            {
                DialogResult = DialogResult.No;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
            Close();
        }

        //Detects if a Control will be Visible when the parent form is shown,
        //i.e. .Visible or not, taking into account the WindowState of the parent form when being opened.
        public static bool WouldBeVisible(Control ctl)
        {
            // Control.Visible reports false while the parent is hidden, so the control's
            // non-public state flag is read instead; if the method cannot be found, Visible is
            // returned.
            System.Reflection.MethodInfo mi = ctl.GetType().GetMethod(
                "GetState",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic
            );
            if (mi == null) return ctl.Visible;
            return (bool)mi.Invoke(ctl, new object[] {2 /* VISIBLE BIT */});
        }
    }
}
