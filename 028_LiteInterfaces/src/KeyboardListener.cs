using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace LiteInterfaces
{
    /// <summary>
    /// A global (low-level) keyboard hook: raises KeyDown and KeyUp for every key pressed in any
    /// program while it lives. The hook runs on the thread that creates the listener, which needs
    /// a message loop. Only Windows has such a hook; elsewhere the listener raises nothing.
    /// </summary>
    public class KeyboardListener : IDisposable
    {
        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSKEYUP = 0x0105;

        private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        public event RawKeyEventHandler KeyDown;
        public event RawKeyEventHandler KeyUp;

        // Kept in a field so the collector leaves the callback alive while the hook is set.
        private readonly LowLevelKeyboardProc m_proc;
        private IntPtr m_hook = IntPtr.Zero;

        public KeyboardListener()
        {
            m_proc = HookCallback;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;
            using (ProcessModule module = Process.GetCurrentProcess().MainModule)
            {
                m_hook = SetWindowsHookEx(WH_KEYBOARD_LL, m_proc, GetModuleHandle(module.ModuleName), 0);
            }
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                int message = wParam.ToInt32();
                int vkcode = Marshal.ReadInt32(lParam);
                if (message == WM_KEYDOWN || message == WM_SYSKEYDOWN)
                    KeyDown?.Invoke(this, new RawKeyEventArgs(vkcode, message == WM_SYSKEYDOWN));
                else if (message == WM_KEYUP || message == WM_SYSKEYUP)
                    KeyUp?.Invoke(this, new RawKeyEventArgs(vkcode, message == WM_SYSKEYUP));
            }
            return CallNextHookEx(m_hook, nCode, wParam, lParam);
        }

        public void Dispose()
        {
            if (m_hook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(m_hook);
                m_hook = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        ~KeyboardListener()
        {
            Dispose();
        }
    }
}
