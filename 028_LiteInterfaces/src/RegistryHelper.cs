using System;
using System.Reflection;
using Microsoft.Win32;

namespace LiteInterfaces
{
    /// <summary>The current user's registry settings the tray tools read and write.</summary>
    public static class RegistryHelper
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ExplorerAdvancedKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";

        /// <summary>True when the assembly's name has a "start with Windows" entry.</summary>
        public static bool CheckIfStartUp(Assembly assembly)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey, false))
            {
                return key?.GetValue(assembly.GetName().Name) != null;
            }
        }

        /// <summary>Adds (enable) or removes the "start with Windows" entry of name, which starts path.</summary>
        public static void SetStartup(string name, string path, bool enable)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                if (enable)
                    key.SetValue(name, "\"" + path + "\"");
                else
                    key.DeleteValue(name, false);
            }
        }

        /// <summary>Notification balloons show unless EnableBalloonTips is set to 0.</summary>
        public static bool EnabledNotificationIconBalloonToolTip()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ExplorerAdvancedKey, false))
            {
                object value = key?.GetValue("EnableBalloonTips");
                return value == null || Convert.ToInt32(value) != 0;
            }
        }
    }
}
