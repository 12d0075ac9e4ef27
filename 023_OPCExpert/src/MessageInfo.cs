/*
 * Shows one entry of ListOfMessages at a time, lets the user step through the list and reports
 * each new position to the owner through delegates. ShowMessage sets the position and displays the
 * form. The four buttons move to the previous, next, first or last entry, and each refreshes the
 * labels with UpdateMessageInfo before calling delUpdateMessageSelection. Closing only hides the
 * form, so the instance is reused, and the final position goes to delUpdateLastMessageSelection.
 * The owner must fill ListOfMessages and set both delegates before the form is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using static CommonInterfaces.Interfaces;
using Resources;
using static Resources.ResourceInfo;

namespace OPCExpert
{
    public partial class MessageInfo : Form
    {
        public MessageInfo()
        {
            InitializeComponent();
            
        }
        public delegate void delvoidInt(int i);
        public delvoidInt delUpdateMessageSelection = null;
        public delvoidInt delUpdateLastMessageSelection = null;
        public delegate void delListsMessageInfo(List<ResourceInfo> ListOfMessages);
        public delListsMessageInfo delUpdateList = null;

        /// <summary>
        /// This is the position in ListOfMessages of the message shown. The button enabling in
        /// UpdateMessageInfo keeps it within 0 to Count - 1 while navigating.
        /// </summary>
        public int iIndex;
        public int iFilteredIndex;
        public List<ResourceInfo> ListOfMessages = new List<ResourceInfo>();
        public List<ResourceInfo> FilteredListOfMessages = new List<ResourceInfo>();
        /// <summary>
        /// The index arrives as object, so it must be a boxed int or the cast throws
        /// InvalidCastException. The owner is notified before the labels are refreshed.
        /// </summary>
        public void ShowMessage(object oIndex)
        {
            iIndex = (int)oIndex;
            
            delUpdateMessageSelection(iIndex);

            UpdateMessageInfo();
            Show();
        }



        /// <summary>
        /// Reads ListOfMessages[iIndex], which throws if the list is empty or the index is out of
        /// range. When DestinationComputerName is null, only one computer label is shown.
        /// </summary>
        private void UpdateMessageInfo()
        {
            if (ListOfMessages[iIndex].DestinationComputerName == null)
            {
                lbDestinationComputerName.Visible = false;
                lbSourceComputerName.Text = "Computer Name: " + ListOfMessages[iIndex].ComputerName;
            }
            else
            {
                lbDestinationComputerName.Visible = true;
                lbSourceComputerName.Text = "Source Computer Name: " + ListOfMessages[iIndex].ComputerName;
                lbDestinationComputerName.Text = "Destination Computer Name: " + ListOfMessages[iIndex].DestinationComputerName;
            }

            lbDate.Text = ListOfMessages[iIndex].Date.ToString();
            textBox1.Text = ListOfMessages[iIndex].Description;
            // Places the caret at the start with nothing selected, so the text isn't shown
            // highlighted.
            textBox1.Select(0, 0);

            // Image indices 0, 1 and 2 match the info, warning and error images in imageList1. X2
            // gives at least two uppercase hex digits, e.g. 10 gives 0x0A and 4096 gives 0x1000.
            // Any other level leaves the previous image and texts.
            switch (ListOfMessages[iIndex].MessageLevel)
            {
                case Level.Information:
                    lbImage.ImageIndex = 0;
                    lbLevel.Text = ListOfMessages[iIndex].MessageLevel.ToString();
                    lb_ErrorCode.Text = "";
                    break;

                case Level.Warning:
                    lbImage.ImageIndex = 1;
                    lbLevel.Text = ListOfMessages[iIndex].MessageLevel.ToString();
                    lb_ErrorCode.Text = "Error code : 0x" + ListOfMessages[iIndex].ErrorCode.ToString("X2");
                    break;

                case Level.Error:
                    lbImage.ImageIndex = 2;
                    lbLevel.Text = ListOfMessages[iIndex].MessageLevel.ToString();
                    lb_ErrorCode.Text = "Error code : 0x" + ListOfMessages[iIndex].ErrorCode.ToString("X2");
                    break;                    
            }

            // With a single message, this check and the next one together disable all four
            // buttons.
            if (iIndex == 0)
            {
                button1.Enabled = false;
                button3.Enabled = false;
            }
            else
            {
                button1.Enabled = true;
                button3.Enabled = true;
            }

            if (iIndex == ListOfMessages.Count() - 1)
            {
                button2.Enabled = false;
                button4.Enabled = false;
            }
            else
            {
                button2.Enabled = true;
                button4.Enabled = true;
            }
          
        }


        private void button1_Click(object sender, EventArgs e)
        {
            iIndex--;
            UpdateMessageInfo();
            delUpdateMessageSelection(iIndex);
         
        }

        private void button2_Click(object sender, EventArgs e)
        {
            iIndex++;
            UpdateMessageInfo();
            delUpdateMessageSelection(iIndex);
        }

        private void MessageInfo_FormClosing(object sender, FormClosingEventArgs e)
        {
            delUpdateLastMessageSelection(iIndex);
            // Cancelling the close and hiding keeps the form and its state for the next
            // ShowMessage call.
            e.Cancel = true;
            this.Hide();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            iIndex = 0;
            UpdateMessageInfo();
            delUpdateMessageSelection(iIndex);
        }

        private void button4_Click(object sender, EventArgs e)
        {
            iIndex = ListOfMessages.Count() - 1;
            UpdateMessageInfo();
            delUpdateMessageSelection(iIndex);
        }
    }
}
