/*
 * Shows a connection-test status picture chosen from a caller-supplied image list. Each image is
 * found by comparing its Tag text with one of the static name strings: the constructor shows the
 * local initial-setup image, and SetGif switches to another image by name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

namespace UaServerConfiguration.Modals
{
    public partial class ConnectionTest : Form
    {
        //strings to hold the "defualt" gif names used to get the appropriate index into the image list
        static string Local_initial = "Tunnel_Status___Local_Initial_Setup";
        static string Local_checking_opc = "Tunnel_Status___Local_Checking_OPC";
        static string Local_checking_xi = "Tunnel_Status___Local_Checking_Xi_Connection";
        static string Local_checking_expert = "Tunnel_Status___Local_Checking_Expert";
        static string Local_all_ok = "Tunnel_Status___Local_All_OK";
        static string Local_failed_opc = "Tunnel_Status___Local_Failed_OPC";
        static string Local_failed_xi = "Tunnel_Status___Local_Failed_Xi_Connection";
        static string Local_failed_expert = "Tunnel_Status___Local_Failed_Expert";

        static string Remote_initial = "Tunnel_Status___Remote_Initial_Setup";
        static string Remote_checking_local = "Tunnel_Status___Checking_Local";
        static string Remote_checking_network = "Tunnel_Status___Checking_Network";
        static string Remote_checking_xi = "Tunnel_Status___Checking_Remote";
        static string Remote_all_ok = "Tunnel_Status___Remote_All_OK";
        static string Remote_failed_local = "Tunnel_Status___Remote_Failed_Local";
        static string Remote_failed_network = "Tunnel_Status___Remote_Failed_Network";
        static string Remote_failed_xi = "Tunnel_Status___Remote_Failed_Remote";

        /// <summary>
        /// Holds the caller's list as given; the constructor and SetGif both search it by Tag.
        /// </summary>
        List<Image> Gifs = null;

        public ConnectionTest(List<Image> gifs)
        {
            InitializeComponent();
            Gifs = gifs;

            //start with the local form
            pb_Status.Image = Gifs.First(i => i.Tag.ToString() == Local_initial);
        }

        /// <summary>
        /// Takes the "nickname" for the gif and sets the picturebox image to it
        /// </summary>
        /// <param name="sgifname"></param>
        private void SetGif(string sgifname)
        {
            // Looks up an image only when the name differs from the shown image's Tag, so
            // repeating the current name leaves the picture alone; an unmatched name makes First
            // throw.
            if (pb_Status.Image.Tag.ToString() != sgifname)
                pb_Status.Image = Gifs.First(i => (string)i.Tag == sgifname);
        }

        private void ConnectionTest_FormClosing(object sender, FormClosingEventArgs e)
        {
        }
    }
}
