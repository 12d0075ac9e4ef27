/*
 * Small modal that shows a caller-given prompt and returns the typed string through sUserInput.
 */
using System;
using System.Windows.Forms;


namespace OPCExpert.Modals
{
    public partial class RequestStringInput : Form
    {
        /// <summary>
        /// Set only by OK; after Cancel it keeps its previous value, null for a new dialog.
        /// </summary>
        public string sUserInput { get; set; }
        public RequestStringInput(string informationlabel)
        {
            InitializeComponent();
            // Replaces the designer's default prompt text.
            lblInfo.Text = informationlabel;
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            sUserInput = tb_UserInput.Text;
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;

        }

    }
}
