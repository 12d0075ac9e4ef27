using System;
using System.Windows.Forms;

namespace CSVfileServer
{
    static class Program
    {
        /// <summary>
        /// Opens the rules editor; a .csv or .config path as first argument is loaded into it.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new CsvFileServerForm(args));
        }
    }
}
