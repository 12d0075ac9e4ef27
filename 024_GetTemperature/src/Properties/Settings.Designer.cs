namespace GetTemperature.Properties
{
    /// <summary>
    /// The form's fields kept between runs (user scope) and the address of the station feed
    /// (application scope, in GetTemperature.exe.config).
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Temperature1")]
        public string LinkName1
        {
            get { return (string)this["LinkName1"]; }
            set { this["LinkName1"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Temperature2")]
        public string LinkName2
        {
            get { return (string)this["LinkName2"]; }
            set { this["LinkName2"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Connector1")]
        public string Connector
        {
            get { return (string)this["Connector"]; }
            set { this["Connector"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("KCAK")]
        public string Station1
        {
            get { return (string)this["Station1"]; }
            set { this["Station1"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PASC")]
        public string Station2
        {
            get { return (string)this["Station2"]; }
            set { this["Station2"] = value; }
        }

        /// <summary>Address of a station's current observations; {0} is the station ID.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.weather.gov/xml/current_obs/{0}.xml")]
        public string StationUrlFormat
        {
            get { return (string)this["StationUrlFormat"]; }
        }
    }
}
