using System;
using System.Configuration;

namespace CalreLor.BridgeMasterControlPanel
{
    /// <summary>
    /// Reads and writes the appSettings of the application's configuration file.
    /// </summary>
    public static class ConfigFileManager
    {
        /// <summary>
        /// The value of the key, or null when the file has no such key.
        /// </summary>
        public static string ReadSetting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Sets the key (adding it if missing), saves the file and reloads appSettings so the next
        /// ReadSetting sees the new value.
        /// </summary>
        public static void WriteSetting(string key, string value)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            if (config.AppSettings.Settings[key] == null)
                config.AppSettings.Settings.Add(key, value);
            else
                config.AppSettings.Settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
