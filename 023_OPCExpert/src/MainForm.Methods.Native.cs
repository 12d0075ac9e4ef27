using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Debugging;
using Microsoft.Win32;

namespace OPCExpert
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>The Tools &gt; Port Scan window while it is open.</summary>
        private Form PortScanModule = null;

        /// <summary>
        /// The list of known OPC servers (vendor, ProgID, GUID and the interfaces each supports) that
        /// ships inside this executable.
        /// </summary>
        public static string GetKnownServers()
        {
            string known = null;
            try
            {
                known = Properties.Resources.OPC_Server_GUIDs;
            }
            catch (Exception ex)
            {
                LogTrace.WriteWarning("The list of known servers could not be read: " + ex.Message);
            }
            return string.IsNullOrEmpty(known) ? CommonInterfaces.Utilities.GetKnownServers() : known;
        }

        [DllImport("user32.dll")]
        private static extern int GetScrollPos(IntPtr hWnd, int nBar);

        [DllImport("user32.dll")]
        private static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);
    }

    /// <summary>Constants of the Windows common controls that the window uses.</summary>
    internal static class ComCtl32
    {
        /// <summary>The scroll bar of a window that GetScrollPos and SetScrollPos address.</summary>
        public enum ScrollBarDirection
        {
            SB_HORZ = 0,
            SB_VERT = 1,
            SB_CTL = 2,
            SB_BOTH = 3
        }
    }

    /// <summary>Calls into Windows that the trees need while an item is dragged over them.</summary>
    internal static class NativeMethods
    {
        private const int WM_VSCROLL = 0x0115;
        private const int SB_LINEUP = 0;
        private const int SB_LINEDOWN = 1;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Scrolls a tree one line up or down while the mouse is dragged near its top or bottom edge, so
        /// that a drop target out of sight can be reached.
        /// </summary>
        public static void Scroll(TreeView tree)
        {
            if (tree == null || !tree.IsHandleCreated) return;
            Point point = tree.PointToClient(Control.MousePosition);
            int margin = Math.Max(tree.ItemHeight, 8);
            try
            {
                if (point.Y < margin)
                    SendMessage(tree.Handle, WM_VSCROLL, (IntPtr)SB_LINEUP, IntPtr.Zero);
                else if (point.Y > tree.ClientSize.Height - margin)
                    SendMessage(tree.Handle, WM_VSCROLL, (IntPtr)SB_LINEDOWN, IntPtr.Zero);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // No user32 (Mono on Linux): the visible node nearest the edge is brought into view instead.
                TreeNode edge = tree.GetNodeAt(point);
                if (point.Y < margin) edge?.PrevVisibleNode?.EnsureVisible();
                else if (point.Y > tree.ClientSize.Height - margin) edge?.NextVisibleNode?.EnsureVisible();
            }
        }
    }

    /// <summary>Starts the Windows administration tools of the Tools &gt; Windows menu.</summary>
    internal static class WindowsApplications
    {
        public enum Application
        {
            ControlPanel,
            DCOMConfig,
            FirewallSettings,
            LocalUsersAndGroups,
            RegistryEditor,
            ResourceMonitor,
            Run,
            Services,
            ShowDesktop,
            TaskManager
        }

        /// <summary>The program and arguments that open each tool.</summary>
        private static readonly Dictionary<Application, KeyValuePair<string, string>> Commands = new Dictionary<Application, KeyValuePair<string, string>>
        {
            { Application.ControlPanel, new KeyValuePair<string, string>("control.exe", "") },
            { Application.DCOMConfig, new KeyValuePair<string, string>("dcomcnfg.exe", "") },
            { Application.FirewallSettings, new KeyValuePair<string, string>("control.exe", "firewall.cpl") },
            { Application.LocalUsersAndGroups, new KeyValuePair<string, string>("mmc.exe", "lusrmgr.msc") },
            { Application.RegistryEditor, new KeyValuePair<string, string>("regedit.exe", "") },
            { Application.ResourceMonitor, new KeyValuePair<string, string>("resmon.exe", "") },
            { Application.Run, new KeyValuePair<string, string>("explorer.exe", "shell:::{2559a1f3-21d7-11d4-bdaf-00c04f60b9f0}") },
            { Application.Services, new KeyValuePair<string, string>("mmc.exe", "services.msc") },
            { Application.ShowDesktop, new KeyValuePair<string, string>("explorer.exe", "shell:::{3080F90D-D7AD-11D9-BD98-0000947B0257}") },
            { Application.TaskManager, new KeyValuePair<string, string>("taskmgr.exe", "") },
        };

        /// <summary>Starts the tool; returns false (and logs why) when it can't be started here.</summary>
        public static bool Run(Application application)
        {
            KeyValuePair<string, string> command = Commands[application];
            try
            {
                ProcessStartInfo start = new ProcessStartInfo(command.Key, command.Value) { UseShellExecute = true };
                Process.Start(start);
                LogTrace.WriteInfo("Started " + application + " (" + command.Key + " " + command.Value + ")");
                return true;
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("Could not start " + application + " (" + command.Key + "): " + ex.Message);
                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Could not start " + application + ": " + ex.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// Finds the web browsers of this computer, to open OPC Expert's HMI pages in one that shows them.
    /// </summary>
    internal static class InternetBrowserInterfaces
    {
        /// <summary>The browsers that show the HMI pages (the program's file name, without the extension).</summary>
        private static readonly string[] Acceptable = { "chrome", "msedge", "firefox", "opera", "brave", "vivaldi", "chromium", "iexplore" };

        /// <summary>The program of the default browser for http links (from the user's URL association).</summary>
        public static string GetSystemDefaultBrowser()
        {
            try
            {
                string progid;
                using (RegistryKey choice = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
                    progid = choice?.GetValue("ProgId") as string;
                string command = null;
                if (!string.IsNullOrEmpty(progid))
                    using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progid + @"\shell\open\command"))
                        command = key?.GetValue(null) as string;
                if (command == null)
                    using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command"))
                        command = key?.GetValue(null) as string;
                return ProgramOfCommand(command);
            }
            catch (Exception ex)
            {
                LogTrace.WriteWarning("The default browser could not be found: " + ex.Message);
                return null;
            }
        }

        /// <summary>True when the program is one of the browsers that show the HMI pages.</summary>
        public static bool AcceptableBrowser(string browserpath)
        {
            if (string.IsNullOrEmpty(browserpath)) return false;
            string name = Path.GetFileNameWithoutExtension(browserpath.Trim('"')).ToLowerInvariant();
            return Acceptable.Contains(name);
        }

        /// <summary>The programs Windows offers to open files with this extension (its "Open with" list).</summary>
        public static List<string> RecommendedPrograms(string extension)
        {
            var programs = new List<string>();
            try
            {
                using (RegistryKey list = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\" + extension + @"\OpenWithList"))
                {
                    if (list != null)
                    {
                        string order = list.GetValue("MRUList") as string ?? "";
                        foreach (char entry in order)
                        {
                            string exe = list.GetValue(entry.ToString()) as string;
                            string path = exe == null ? null : FindApplication(exe);
                            if (path != null && !programs.Contains(path)) programs.Add(path);
                        }
                    }
                }
                using (RegistryKey progids = Registry.ClassesRoot.OpenSubKey(extension + @"\OpenWithProgids"))
                {
                    if (progids != null)
                    {
                        foreach (string progid in progids.GetValueNames())
                        {
                            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progid + @"\shell\open\command"))
                            {
                                string path = ProgramOfCommand(key?.GetValue(null) as string);
                                if (path != null && !programs.Contains(path)) programs.Add(path);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteWarning("The programs for " + extension + " could not be read: " + ex.Message);
            }
            return programs;
        }

        /// <summary>The full path of a registered application (App Paths), or null.</summary>
        private static string FindApplication(string exe)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exe))
                return ProgramOfCommand(key?.GetValue(null) as string);
        }

        /// <summary>The program of a command line ("C:\x\y.exe" -args → C:\x\y.exe).</summary>
        private static string ProgramOfCommand(string command)
        {
            if (string.IsNullOrWhiteSpace(command)) return null;
            command = command.Trim();
            if (command.StartsWith("\""))
            {
                int end = command.IndexOf('"', 1);
                return end > 1 ? command.Substring(1, end - 1) : command.Trim('"');
            }
            int exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exe >= 0 ? command.Substring(0, exe + 4) : command.Split(' ')[0];
        }
    }

    /// <summary>Words of the resources' own browse paths.</summary>
    internal static class ResourcesLanguage
    {
        public static class Language
        {
            /// <summary>The name (lower case) that stands for the top of a server's address space.</summary>
            public const string ROOT = "root";
        }
    }
}
