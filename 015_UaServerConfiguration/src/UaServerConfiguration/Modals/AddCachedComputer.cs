using System;
using System.Windows.Forms;

using CommonInterfaces;

namespace UaServerConfiguration.Modals
{
    /// <summary>
    /// A modal form allowing an end user to select a cached computer, or enter their own.
    /// </summary>
    public partial class AddCachedComputer : Form
    {
        public string Computer
        {
            get
            {
                return tb_Computer.Text;
            }
        }

        /// <summary>
        /// int.Parse throws FormatException on non-numeric text, so read this only after the dialog
        /// returned OK, which happens only once ValidateArguments passes.
        /// </summary>
        public int Port
        {
            get
            {
                return int.Parse(mtb_Port.Text);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AddCachedComputer()
        {
            InitializeComponent();

            // With ValidatingType set, the masked box tries to parse its text as an int when it
            // validates.
            mtb_Port.ValidatingType = typeof(int);
        }

        /// <summary>
        /// Closes the form if the input is OK.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Add_Click(object sender, EventArgs e)
        {
            // btn_Add carries DialogResult.OK, so clicking it would close the modal; resetting to
            // None on failure keeps it open for correction.
            if (ValidateArguments()) 
                Close();
            else
                DialogResult = DialogResult.None;
        }

        /// <summary>
        /// Checks to make sure the text inputs are of a valid format.
        /// </summary>
        /// <returns></returns>
        private bool ValidateArguments()
        {
            if (!Utilities.ValidateComputerorIP(tb_Computer.Text))
            {
                MessageBox.Show("Computer name or IP address is not valid." + Environment.NewLine + Environment.NewLine +
                    "Please enter a valid computer name.  Or, if entering an IP Address, it must be in the form of 192.168.1.1");
                return false;
            }

            int port;
            // 65535 is the largest TCP port number.
            if (!int.TryParse(mtb_Port.Text, out port) || port < 0 || port > 65535)
            {
                MessageBox.Show("Port number is out of range." + Environment.NewLine + Environment.NewLine +
                    "Please enter a value between 1 to 65535.");
                return false;
            }

            // if we made it this far, the computer is valid
            return true;
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
