using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace LiteInterfaces
{
    /// <summary>Facts about the Windows installation this process runs on, and its admin tools.</summary>
    public static partial class Windows
    {
        /// <summary>The Windows tools the tray menus start.</summary>
        public enum Application
        {
            TaskManager,
            Command,
            CommandPrompt,
            ControlPanel,
            DCOM,
            EventViewer,
            LocalUsersAndGroups,
            MMC,
            NotepadPlusPlus,
            PowerShell,
            RegistryEditor,
            ResourceMonitor,
            ServiceManager,
            Services,
            ShowDesktop,
            WindowsDefenderFirewall,
        }

        /// <summary>True on a 64-bit operating system.</summary>
        public static bool Is64BitLocal() => Environment.Is64BitOperatingSystem;

        /// <summary>The menu text of a tool.</summary>
        public static string Description(Application application)
        {
            switch (application)
            {
                case Application.TaskManager: return "Task Manager";
                case Application.Command: return "Command";
                case Application.CommandPrompt: return "Command Prompt";
                case Application.ControlPanel: return "Control Panel";
                case Application.DCOM: return "DCOM Config";
                case Application.EventViewer: return "Event Viewer";
                case Application.LocalUsersAndGroups: return "Local Users and Groups";
                case Application.MMC: return "Microsoft Management Console";
                case Application.NotepadPlusPlus: return "Notepad++";
                case Application.PowerShell: return "PowerShell";
                case Application.RegistryEditor: return "Registry Editor";
                case Application.ResourceMonitor: return "Resource Monitor";
                case Application.ServiceManager: return "Service Manager";
                case Application.Services: return "Services";
                case Application.ShowDesktop: return "Show Desktop";
                case Application.WindowsDefenderFirewall: return "Windows Defender Firewall";
                default: return application.ToString();
            }
        }

        /// <summary>Starts a tool; ShowDesktop toggles the desktop through the shell.</summary>
        public static Process Run(Application application)
        {
            switch (application)
            {
                case Application.TaskManager: return Process.Start("taskmgr.exe");
                case Application.Command: return Process.Start("cmd.exe");
                case Application.CommandPrompt: return Process.Start("cmd.exe");
                case Application.ControlPanel: return Process.Start("control.exe");
                case Application.DCOM: return Process.Start("dcomcnfg.exe");
                case Application.EventViewer: return Process.Start("eventvwr.msc");
                case Application.LocalUsersAndGroups: return Process.Start("lusrmgr.msc");
                case Application.MMC: return Process.Start("mmc.exe");
                case Application.NotepadPlusPlus: return Process.Start("notepad++.exe");
                case Application.PowerShell: return Process.Start("powershell.exe");
                case Application.RegistryEditor: return Process.Start("regedit.exe");
                case Application.ResourceMonitor: return Process.Start("resmon.exe");
                case Application.ServiceManager:
                case Application.Services: return Process.Start("services.msc");
                case Application.WindowsDefenderFirewall: return Process.Start("wf.msc");
                case Application.ShowDesktop:
                    dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application", true));
                    shell.ToggleDesktop();
                    return null;
                default: throw new ArgumentOutOfRangeException(nameof(application));
            }
        }

        /// <summary>True when the Visual Studio just-in-time debugger is installed.</summary>
        public static bool VsJitDebuggerExists()
        {
            return File.Exists(Path.Combine(Environment.SystemDirectory, "vsjitdebugger.exe"));
        }

        private const int WM_MOUSEMOVE = 0x0200;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Removes the icons that ended programs left in the notification area: the taskbar drops
        /// an icon whose owner is gone when the mouse passes over it, so the mouse is moved over
        /// every point of the visible tray and of the overflow window.
        /// </summary>
        public static void RemovePhantomIcons()
        {
            IntPtr tray = FindWindow("Shell_TrayWnd", null);
            IntPtr notify = FindWindowEx(tray, IntPtr.Zero, "TrayNotifyWnd", null);
            IntPtr pager = FindWindowEx(notify, IntPtr.Zero, "SysPager", null);
            SweepMouse(FindWindowEx(pager, IntPtr.Zero, "ToolbarWindow32", null));

            IntPtr overflow = FindWindow("NotifyIconOverflowWindow", null);
            SweepMouse(FindWindowEx(overflow, IntPtr.Zero, "ToolbarWindow32", null));
        }

        private static void SweepMouse(IntPtr toolbar)
        {
            if (toolbar == IntPtr.Zero || !GetClientRect(toolbar, out RECT rect))
                return;
            for (int x = 0; x < rect.Right; x += 5)
                for (int y = 0; y < rect.Bottom; y += 5)
                    SendMessage(toolbar, WM_MOUSEMOVE, IntPtr.Zero, (IntPtr)((y << 16) + x));
        }
    }
}
