namespace PerformanceMonitor.Properties
{
    /// <summary>
    /// User settings of the plug-in: SampleRate (ms between two samples of a counter) and
    /// DurationPeriod (ms of samples that the aggregates cover).
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("1000")]
        public int SampleRate
        {
            get { return (int)this["SampleRate"]; }
            set { this["SampleRate"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("60000")]
        public int DurationPeriod
        {
            get { return (int)this["DurationPeriod"]; }
            set { this["DurationPeriod"] = value; }
        }
    }
}
