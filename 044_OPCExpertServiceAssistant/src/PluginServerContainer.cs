using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using LiteInterfaces;

namespace OPC_Expert_Service_Assistant
{
    /// <summary>
    /// A service that hosts one plug-in in the UA server host: its command line names the
    /// host's exe.config, whose appSettings hold the plug-in's ServiceDirectory and LogFolder.
    /// The constructor throws for any other service.
    /// </summary>
    public class PluginServerContainer
    {
        public string ServiceName { get; }
        public string ConfigurationFile { get; }
        public string ServiceDirectory { get; }
        public string LogFolder { get; }

        public PluginServerContainer(ServiceController controller)
        {
            ServiceName = controller.ServiceName;
            string arguments = ServiceHelper.GetArguments(ServiceName);
            ConfigurationFile = arguments.Split('"').Select(a => a.Trim())
                .FirstOrDefault(a => a.EndsWith(".config", StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(ConfigurationFile) || !File.Exists(ConfigurationFile))
                throw new ArgumentException($"\"{ServiceName}\" names no plug-in server configuration file.");

            var configuration = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = ConfigurationFile }, ConfigurationUserLevel.None);
            var settings = configuration.AppSettings.Settings;
            if (settings["ServiceDirectory"] == null)
                throw new ArgumentException($"\"{ConfigurationFile}\" has no ServiceDirectory setting.");
            ServiceDirectory = settings["ServiceDirectory"].Value;
            LogFolder = settings["LogFolder"]?.Value;
        }

        /// <summary>The newest log file of the plug-in server, or null when there is none.</summary>
        public string GetLogCurrentPath()
        {
            if (string.IsNullOrEmpty(LogFolder) || !Directory.Exists(LogFolder))
                return null;
            return new DirectoryInfo(LogFolder).GetFiles()
                .OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()?.FullName;
        }

        /// <summary>Stops and removes the plug-in server's service.</summary>
        public bool Uninstall()
        {
            return ServiceHelper.UninstallService(ServiceName, 60);
        }
    }
}
