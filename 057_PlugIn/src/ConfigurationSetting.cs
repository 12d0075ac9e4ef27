namespace PlugIn
{
    /// <summary>
    /// Names of the appSettings keys that the hosts and plug-ins read (used through ToString or nameof).
    /// </summary>
    public enum ConfigurationSetting
    {
        PluginFolder,
        PluginPath,
        PluginDirectory,
        PluginsFolder,
        LoggingPath,
        LoggingLevel,
        LoggingLevelConfiguration,
        LoggerPath,
        DeviceName,
        ConfigurationFilePath,
        ServiceDirectory,
        LogFilePath,
        LogLevel,
        Separator,
        PathSeparator,
        ReadFromCache,
        ServerAlias
    }
}
