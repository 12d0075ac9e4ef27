using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LiteInterfaces
{
    /// <summary>Stops and restarts a control's painting around a long update.</summary>
    public static class ControlHelper
    {
        private const int WM_SETREDRAW = 0x000B;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static void SuspendDrawing(Control control)
        {
            if (IsWindows)
                SendMessage(control.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
            else
                control.SuspendLayout();
        }

        public static void ResumeDrawing(Control control)
        {
            if (IsWindows)
                SendMessage(control.Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
            else
                control.ResumeLayout();
            control.Refresh();
        }
    }
}
