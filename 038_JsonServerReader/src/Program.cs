using System;
using System.Windows.Forms;

namespace Json_Server_Reader
{
    static class Program
    {
        /// <summary>
        /// Opens the reader of the Protobuf and IoT servers' JSON archive.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new JsonServerReader());
        }
    }
}
