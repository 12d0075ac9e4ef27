using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Auto_Update_Dialog
{
    static class Program
    {
        /// <summary>
        /// The setup program: arguments are the source (a path to OPC Expert.exe or a .zip) or the
        /// process id of an earlier setup instance to end.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new AutoUpdateDialog(args));
        }

        /// <summary>
        /// The DotNetZip library embedded in this program, loaded by the unzip step.
        /// </summary>
        public static byte[] GetZipAssemblyRaw() => GetResourceBytes("DotNetZip.dll");

        /// <summary>
        /// The Windows Script Host object model interop assembly embedded in this program, used to
        /// write desktop shortcuts.
        /// </summary>
        public static byte[] GetIWshRuntimeRaw() => GetResourceBytes("Interop.IWshRuntimeLibrary.dll");

        private static byte[] GetResourceBytes(string name)
        {
            Assembly assembly = typeof(Program).Assembly;
            using (Stream stream = assembly.GetManifestResourceStream("Auto_Update_Dialog.Embedded." + name))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
