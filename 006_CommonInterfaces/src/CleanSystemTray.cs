using System;
using System.Runtime.InteropServices;

namespace CommonInterfaces
{
    /// <summary>
    /// Removes the icons left in the notification area by processes that ended without removing them: the
    /// taskbar drops such an icon when the mouse passes over it, so a mouse move is sent over every icon of
    /// the notification area's toolbars.
    /// </summary>
    public static class CleanSystemTray
    {
        private const uint WM_MOUSEMOVE = 0x0200;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>Sweeps the visible notification area and its overflow window. Returns false where there is no taskbar.</summary>
        public static bool RemovePhantomIcons()
        {
            try
            {
                IntPtr tray = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_TrayWnd", null);
                IntPtr notify = FindWindowEx(tray, IntPtr.Zero, "TrayNotifyWnd", null);
                IntPtr pager = FindWindowEx(notify, IntPtr.Zero, "SysPager", null);
                bool swept = Sweep(FindWindowEx(pager, IntPtr.Zero, "ToolbarWindow32", null));

                IntPtr overflow = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "NotifyIconOverflowWindow", null);
                swept |= Sweep(FindWindowEx(overflow, IntPtr.Zero, "ToolbarWindow32", null));
                return swept;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Debugging.LogTrace.WriteWarning("The notification area can't be cleaned on this system: " + ex.Message);
                return false;
            }
        }

        private static bool Sweep(IntPtr toolbar)
        {
            if (toolbar == IntPtr.Zero || !GetClientRect(toolbar, out RECT rect))
                return false;
            // Icons are at most 16 pixels apart; a move every 5 pixels touches each of them.
            for (int x = 0; x < rect.Right; x += 5)
                for (int y = 0; y < rect.Bottom; y += 5)
                    SendMessage(toolbar, WM_MOUSEMOVE, IntPtr.Zero, (IntPtr)((y << 16) + x));
            return true;
        }
    }
}
