/*
 * Shows one entry of ListOfMessages in a form and lets the user step through the list. The caller
 * fills ListOfMessages, assigns the delegates, then calls ShowMessage with a boxed int.
 * UpdateMessageInfo fills the labels from the entry at iIndex, shows the description as HTML or
 * else as plain text, and enables the navigation buttons by position. Each navigation handler
 * moves iIndex, redraws, then reports the new index through delUpdateMessageSelection. Closing
 * only hides the form and reports the last index, so the same instance can be shown again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Resources;

namespace VelraVo
{
    public partial class MessageInfo : Form
    {
        /// <summary>
        /// Position of the displayed entry; every redraw reads ListOfMessages[iIndex], so it must
        /// stay within 0..Count-1.
        /// </summary>
        public int iIndex;
        public delegate void delListsMessageInfo(List<ResourceInfo> m);
        public delegate void delvoidInt(int i);

        /// <summary>
        /// Both callbacks are invoked without a null check, so they must be assigned before
        /// ShowMessage, navigation or closing.
        /// </summary>
        public delvoidInt delUpdateMessageSelection = null;
        public delvoidInt delUpdateLastMessageSelection = null;

        public delListsMessageInfo delUpdateList = null;
        public List<ResourceInfo> ListOfMessages = new List<ResourceInfo>();
        public List<ResourceInfo> FilteredListOfMessages = new List<ResourceInfo>();
        public int iFilteredIndex = 0;
        public MessageInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// oIndex must hold a boxed int or the cast throws; the owner is told the selection before
        /// the labels are filled.
        /// </summary>
        public void ShowMessage(object oIndex)
        {
            iIndex = (int)oIndex;
            delUpdateMessageSelection(iIndex);
            this.UpdateMessageInfo();
            this.Show();
        }

        private void UpdateMessageInfo()
        {
            // With no destination, the second label is hidden and the source label gets the single
            // "Computer Name" caption.
            if (ListOfMessages[iIndex].DestinationComputerName == null ||
                ListOfMessages[iIndex].DestinationComputerName == "")
            {
                lbDestinationComputerName.Visible = false;
                lbSourceComputerName.Text = "Computer Name: "
                                            + ListOfMessages[iIndex].ComputerName;
            }
            else
            {
                lbDestinationComputerName.Visible = true;
                lbSourceComputerName.Text = "Source Computer Name: "
                                            + ListOfMessages[iIndex].ComputerName;

                lbDestinationComputerName.Text = "Destination Computer Name: "
                                            + ListOfMessages[iIndex].DestinationComputerName;
            }  
            lbDate.Text = ListOfMessages[iIndex].Date.ToString();

            // Any FormatException in this block, whether raised by AddToWindow or by the
            // missing-document check, brings the plain text box to the front instead.
            try
            {
                web_HtmlMessage.ResetText();
                web_HtmlMessage.AddToWindow(ListOfMessages[iIndex].Description);
                web_HtmlMessage.BringToFront();
                // Without a browser engine (Mono) there is no document: the text box shows the message.
                if (web_HtmlMessage.Document == null) throw new FormatException();
                // Resets the scroll so a newly shown message starts at its top rather than where
                // the previous one was left.
                web_HtmlMessage.Document.Window.ScrollTo(0, 0);
            }
            catch (FormatException f)
            {
                //Message is not html, so write to a textbox
                textBox1.BringToFront();
                textBox1.Text = ListOfMessages[iIndex].Description;
                textBox1.Select(1, 1);
            }
            // Image indexes follow the key order in imageList1: 0 info, 1 warning, 2 error; a
            // level outside these cases leaves the previous icon and texts.
            switch (ListOfMessages[iIndex].MessageLevel)
            {
                case ResourceInfo.Level.Information:
                    lbImage.ImageIndex = 0;
                    lbLevel.Text = ListOfMessages[iIndex].MessageLevel.ToString();
                    lb_ErrorCode.Text = "";
                    break;
                case ResourceInfo.Level.Warning:
                    lbImage.ImageIndex = 1;
                    lbLevel.Text = ListOfMessages[iIndex].MessageLevel.ToString();
                    // X2 gives at least two uppercase hex digits: code 10 shows "0x0A", 255 shows
                    // "0xFF"; the other branch prints decimal.
                    if (ListOfMessages[iIndex].bShowInHex)
                        lb_ErrorCode.Text = "Error code : " + ListOfMessages[iIndex].ErrorCode.ToString();
                    else
                        lb_ErrorCode.Text = "Error code : 0x" + ListOfMessages[iIndex].ErrorCode.ToString("X2");
                    break;
                case ResourceInfo.Level.Error:
                    lbImage.ImageIndex = 2;
                    lbLevel.Text = ListOfMessages[iIndex].MessageLevel.ToString();

                    if (ListOfMessages[iIndex].bShowInHex)
                        lb_ErrorCode.Text = "Error code : " + ListOfMessages[iIndex].ErrorCode.ToString();
                    else
                        lb_ErrorCode.Text = "Error code : 0x" + ListOfMessages[iIndex].ErrorCode.ToString("X2");
                    break;
            }
            // Disabling the buttons at either end keeps the increment and decrement handlers
            // inside the list; with one message all four are disabled.
            if (iIndex == 0)
            {
                btn_Up1.Enabled = false;
                btn_uptop.Enabled = false;
            }
            else
            {
                btn_Up1.Enabled = true;
                btn_uptop.Enabled = true;
            }
            if (iIndex == ListOfMessages.Count()-1)
            {
                btn_Down1.Enabled = false;
                btn_downbottom.Enabled = false;
            }
            else
            {
                btn_Down1.Enabled = true;
                btn_downbottom.Enabled = true;
            }
        }

        /// <summary>
        /// Wired to btn_Up1: steps one entry back, redraws, then reports the new index.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            iIndex--;
            UpdateMessageInfo();
            delUpdateMessageSelection(iIndex);
        }

        /// <summary>
        /// Wired to btn_Down1: steps one entry forward.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            iIndex++;
            UpdateMessageInfo();
            delUpdateMessageSelection(iIndex);
        }

        /// <summary>
        /// Cancelling the close and hiding keeps the form and its state alive for the next
        /// ShowMessage.
        /// </summary>
        private void MessageInfo_FormClosing(object sender, FormClosingEventArgs e)
        {
            delUpdateLastMessageSelection(iIndex);
            e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// Wired to btn_uptop: jumps to the first entry.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            iIndex = 0;
            UpdateMessageInfo();
            delUpdateMessageSelection(iIndex);
        }

        /// <summary>
        /// Wired to btn_downbottom: jumps to the last entry.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            iIndex = ListOfMessages.Count() - 1;
            UpdateMessageInfo();
            delUpdateMessageSelection(iIndex);
        }
    }
}
