using System;
using System.Windows.Forms;

namespace BMConversionTool.My
{
    /// <summary>
    /// Start of the program, as the VB application framework starts it: visual styles on, then the
    /// main form BMConversionTool until it closes.
    /// </summary>
    internal static class MyApplication
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new global::BMConversionTool.BMConversionTool());
        }
    }
}
