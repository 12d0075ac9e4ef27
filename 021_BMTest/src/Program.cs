using System;
using System.Windows.Forms;

namespace BMTest
{
    /// <summary>
    /// Starts the program with Form1 as its startup form, as the VB application framework did.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
