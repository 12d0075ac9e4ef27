using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace LiteInterfaces
{
    /// <summary>Small process chores of the tray tools.</summary>
    public static class ProcessHelper
    {
        private const int SW_SHOW = 5;
        private const uint SEE_MASK_INVOKEIDLIST = 0x0000000C;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            public string lpVerb;
            public string lpFile;
            public string lpParameters;
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        /// <summary>
        /// Kills the first process named name (without ".exe"). True when one was found and
        /// killed; p is that process, or null.
        /// </summary>
        public static bool TryKillProcess(string name, out Process p)
        {
            p = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name)).FirstOrDefault();
            if (p == null)
                return false;
            try
            {
                p.Kill();
                return p.WaitForExit(5000);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the process still runs and answers (Process.Responding) within the time; a
        /// process that hangs past it counts as not responding.
        /// </summary>
        public static bool RespondingWithinMilliseconds(Process process, int milliseconds)
        {
            var check = Task.Run(() =>
            {
                process.Refresh();
                return !process.HasExited && process.Responding;
            });
            return check.Wait(milliseconds) && check.Result;
        }

        /// <summary>Opens the shell's Properties window of the file.</summary>
        public static void ShowFileProperties(string path)
        {
            var info = new SHELLEXECUTEINFO
            {
                lpVerb = "properties",
                lpFile = path,
                nShow = SW_SHOW,
                fMask = SEE_MASK_INVOKEIDLIST,
            };
            info.cbSize = Marshal.SizeOf(info);
            if (!ShellExecuteEx(ref info))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
