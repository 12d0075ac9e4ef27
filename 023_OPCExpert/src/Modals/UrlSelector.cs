/*
 * Edits an absolute URL and its port together. The port box and the text box update each other
 * through one UriBuilder, which TheExpertUaUrl exposes after OK.
 */
using System;
using System.Windows.Forms;

using Opc.Ua;

using CommonInterfaces;


namespace OPCExpert.Modals
{
    public partial class UrlSelector : Form
    {
       UriBuilder theuri;
        public UriBuilder TheExpertUaUrl
        {
            get
            {
                return theuri;
            }
        }

        public UrlSelector(string url)
        {
            InitializeComponent();


            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                throw new FormatException("The Url is not formatted correctly.");
            }

            theuri = new UriBuilder(url);

            tb_url.Text = url;
            // A port of -1 (none known) would fall below the box's minimum of 1. Setting the box
            // also fires nud_port_ValueChanged, which rewrites the text in UriBuilder's form.
            if (theuri.Port > 0)
            {
                nud_port.Value = theuri.Port;
            }
        }

        private void btn_Okay_Click(object sender, EventArgs e)
        {
            if (!Uri.IsWellFormedUriString(tb_url.Text, UriKind.Absolute))
            {
                this.tt_message.Show("The url is not in the proper format. ex. opc.tcp://localhost:57888/OpcExpert", this.tb_url, 5000);
                // Setting None overrides the OK button's DialogResult, so the dialog stays open.
                DialogResult = DialogResult.None;
            }
            else
            {
                theuri = new UriBuilder(tb_url.Text);
                if (theuri.Port > 0)
                {
                    nud_port.Value = theuri.Port;
                }
            }

        }

        private void nud_port_ValueChanged(object sender, EventArgs e)
        {
             theuri.Port = (int)nud_port.Value;
            tb_url.Text = theuri.ToString();
        }

        private void tb_url_Validated(object sender, EventArgs e)
        {
        }
    }
}
