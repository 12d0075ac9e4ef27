using System;
using System.Configuration;
using System.IO;
using Expert_Server_Configuration;
using OPCExpert.UaPluginServer;
using Resources;
using Resources.InterProcess_Resources;
using Xunit;

namespace ResourceClasses.UASettings.Tests
{
    /// <summary>
    /// The server-settings method of the suite's UA servers as the client's menu uses it
    /// (HasServerSettingsMethod, ApplicationSettings), on 045's plug-in host running 054's
    /// Simulation Server plug-in in this process.
    /// </summary>
    public class UAServerSettingsTests : IDisposable
    {
        private const string Url = "opc.tcp://localhost:62583/Simulation";
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "uasettings-" + Guid.NewGuid().ToString("N"));
        private readonly ExpertUAPluginServer m_host;
        private readonly UAServer m_server;

        public UAServerSettingsTests()
        {
            Directory.CreateDirectory(m_directory);
            string cache = Path.Combine(m_directory, "SimulationCache.xml");
            File.WriteAllText(cache, "<SimulationDevice Name=\"Test Simulation\"><Branch Name=\"Plant\" ItemID=\"Plant\" /></SimulationDevice>");
            var creator = new UAServerCreator("Simulation", Url, m_directory, UAServerCreator.ServerType.Custom, false, Path.Combine(Bin, "SimulationPlugin", "Simulation Server.dll"));
            creator.Arguments["LoggingLevel"] = "Error";
            creator.Arguments["SimulationCache"] = cache;
            creator.Arguments["RunAsService"] = "false";
            Assert.True(creator.Install());

            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = creator.ExeConfigurationPath }, ConfigurationUserLevel.None);
            var application = new UAPluginApplicationInstance { ApplicationType = Opc.Ua.ApplicationType.Server, ConfigSectionName = "OPCExpert.UA.PluginServer" };
            application.LoadApplicationConfiguration(configuration.AppSettings.Settings["ConfigurationPath"].Value, false).Wait();
            application.CheckApplicationInstanceCertificate(false, (ushort)Opc.Ua.CertificateFactory.defaultKeySize).Wait();
            m_host = new ExpertUAPluginServer(configuration);
            application.Start(m_host).Wait();

            var computer = new EComputer(null, "localhost");
            m_server = new UAServer(computer, Url);
            computer.Servers.Add(m_server);
        }

        public void Dispose()
        {
            try { m_server.Disconnect(); } catch (Exception) { }
            m_host?.Stop();
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        [Fact]
        public void ConnectedServer_ReportsItsSettingsThroughTheSettingsMethod()
        {
            Assert.False(m_server.HasServerSettingsMethod);
            m_server.Connect();

            Assert.True(m_server.HasServerSettingsMethod);
            Assert.True(m_server.ApplicationSettings.RunningAsServiceValue(out bool runningAsService));
            Assert.False(runningAsService);
            // a server without the datapool's license method is never taken as licensed
            Assert.False(m_server.LicenseInformation.Licensed);
        }
    }
}
