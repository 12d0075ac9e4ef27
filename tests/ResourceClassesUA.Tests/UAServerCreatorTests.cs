using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Expert_Server_Configuration;
using Opc.Ua;
using Opc.Ua.Configuration;
using Xunit;

namespace ResourceClassesUA.Tests
{
    public class UAServerCreatorTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "uacreator-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_directory)) Directory.Delete(m_directory, true);
        }

        private UAServerCreator NewCreator() =>
            new UAServerCreator("Test File UA Server", "opc.tcp://localhost:57895/FileServer", m_directory, UAServerCreator.ServerType.Custom, false, "File Server Plugin.dll");

        /// <summary>
        /// The host reads the .exe.config named on its command line: ConfigurationPath names the UA
        /// configuration it loads, PluginPath the plug-in, and the extra arguments reach the plug-in.
        /// </summary>
        [Fact]
        public void Install_WritesTheExeConfigAndUAConfigurationTheHostReads()
        {
            var creator = NewCreator();
            creator.Arguments["NamespaceArray"] = "OpcExpert";

            Assert.True(creator.Install());

            var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(m_directory, "Test File UA Server.exe.config") };
            var settings = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings;
            Assert.Equal(Path.Combine(m_directory, "File Server Plugin.dll"), settings["PluginPath"].Value);
            Assert.Equal("OpcExpert", settings["NamespaceArray"].Value);
            Assert.Equal("Test File UA Server", settings["DeviceName"].Value);

            var application = new ApplicationInstance { ApplicationType = ApplicationType.Server };
            ApplicationConfiguration configuration = application.LoadApplicationConfiguration(settings["ConfigurationPath"].Value, false).Result;
            Assert.Equal("Test File UA Server", configuration.ApplicationName);
            Assert.Contains("opc.tcp://localhost:57895/FileServer", configuration.ServerConfiguration.BaseAddresses);
        }

        /// <summary>Installing again keeps the appSettings other tools added and updates the creator's own.</summary>
        [Fact]
        public void Install_Again_KeepsForeignSettingsAndUpdatesOwn()
        {
            var creator = NewCreator();
            Assert.True(creator.Install());
            var config = creator.LoadCustomOptionConfiguration();
            config.AppSettings.Settings.Add("ACLFileLocation", "AccessControl.xml");
            config.Save(ConfigurationSaveMode.Modified);

            creator.Plugindllname = "Other Plugin.dll";
            Assert.True(creator.Install());

            var settings = creator.LoadCustomOptionConfiguration().AppSettings.Settings;
            Assert.Equal("AccessControl.xml", settings["ACLFileLocation"].Value);
            Assert.Equal(Path.Combine(m_directory, "Other Plugin.dll"), settings["PluginPath"].Value);
        }

        [Fact]
        public void UnInstall_RemovesTheFiles()
        {
            var creator = NewCreator();
            Assert.True(creator.Install());
            Assert.True(creator.Installed);

            Assert.True(creator.UnInstall());
            Assert.False(File.Exists(creator.ExeConfigurationPath));
            Assert.False(creator.Installed);
        }

        /// <summary>
        /// Started outside a service, the manager runs the UA server host with the server's .exe.config
        /// as its argument, and Stop ends it.
        /// </summary>
        [Fact]
        public void Manager_StartRunsTheHostWithTheExeConfig_StopEndsIt()
        {
            string outfile = Path.Combine(m_directory, "host-args.txt");
            Directory.CreateDirectory(m_directory);
            string host = Path.Combine(m_directory, "host.sh");
            File.WriteAllText(host, "#!/bin/sh\necho \"$1\" > \"" + outfile + "\"\nsleep 60\n");
            Process.Start("chmod", "+x \"" + host + "\"").WaitForExit();
            string saved = UAServerCreator.HostExecutableName;
            UAServerCreator.HostExecutableName = host;
            try
            {
                var manager = new UAServerManager(NewCreator());
                Assert.True(manager.Start());
                for (int i = 0; i < 50 && !File.Exists(outfile); i++) Thread.Sleep(100);
                Assert.Equal(manager.ServerCreator.ExeConfigurationPath, File.ReadAllText(outfile).Trim());
                Assert.True(manager.Stop());
                Assert.False(manager.Running);
            }
            finally
            {
                UAServerCreator.HostExecutableName = saved;
            }
        }
    }
}
