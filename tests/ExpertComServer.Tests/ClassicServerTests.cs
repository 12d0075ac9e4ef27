using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Expert_Server_Configuration;
using Microsoft.Win32;
using Opc;
using Opc.Da;
using OPCExpert.UaPluginServer;
using Xunit;

namespace ExpertComServer.Tests
{
    /// <summary>
    /// The classic server (007) mimicking a UA server: the UA plug-in host (045) runs 054's Simulation Server plug-in
    /// on loopback, the mimic's install values sit under its CLSID key, and a DA client of the OPC .NET API reaches
    /// the classic server by its ProgID URL.
    /// </summary>
    public class ClassicServerTests : IDisposable
    {
        private const string Clsid = "{AAAAAAAA-BBBB-CCCC-DDDD-141126000000}";
        private const string Url = "opc.tcp://localhost:62571/Simulation";
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string PluginDll = Path.Combine(Bin, "SimulationPlugin", "Simulation Server.dll");

        private const string SimulationCache =
@"<SimulationDevice Name=""Test Simulation"">
  <Branch Name=""Plant"" ItemID=""Plant"">
    <Item Name=""Temperature"" ItemID=""Plant.Temperature"" DataType=""System.Double"" Writeable=""True"" Value=""21.5"" />
  </Branch>
</SimulationDevice>";

        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "classic-" + Guid.NewGuid().ToString("N"));
        private ExpertUAPluginServer m_host;

        public ClassicServerTests()
        {
            Directory.CreateDirectory(m_directory);
            string cache = Path.Combine(m_directory, "SimulationCache.xml");
            File.WriteAllText(cache, SimulationCache);
            var creator = new UAServerCreator("Simulation", Url, m_directory, UAServerCreator.ServerType.Custom, false, PluginDll);
            creator.Arguments["LoggingLevel"] = "Error";
            creator.Arguments["SimulationCache"] = cache;
            Assert.True(creator.Install());
            StartHost(creator.ExeConfigurationPath);

            // The mimic as the client installs it (051 EComputer): the Classic Server's CLSID, ProgID and AppID keys,
            // pointing at the UA server's url.
            Assert.True(Resources.EComputer.InstallExpertServer(true, Url));
            // Mono's file registry saves a written key a few seconds later; the client process reads it at once.
            foreach (string key in new[] { @"CLSID\" + Clsid, @"CLSID\" + Clsid + @"\ProgId" })
                using (RegistryKey written = Registry.ClassesRoot.OpenSubKey(key)) written.Flush();

            // The UA client configuration the data source device loads, beside the install folder's Settings.
            string install = Directory.GetParent(ExpertComServer.Cache.ExpertLocation).FullName;
            Directory.CreateDirectory(Path.Combine(install, "Settings"));
            Directory.CreateDirectory(Path.Combine(install, "OPC Expert UA Server"));
            File.Copy(creator.ConfigurationPath, Path.Combine(install, "OPC Expert UA Server", "OPC Expert UA Server.xml"), true);
        }

        private void StartHost(string execonfigpath)
        {
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = execonfigpath }, ConfigurationUserLevel.None);
            var application = new UAPluginApplicationInstance { ApplicationType = Opc.Ua.ApplicationType.Server, ConfigSectionName = "OPCExpert.UA.PluginServer" };
            application.LoadApplicationConfiguration(configuration.AppSettings.Settings["ConfigurationPath"].Value, false).Wait();
            application.CheckApplicationInstanceCertificate(false, (ushort)Opc.Ua.CertificateFactory.defaultKeySize).Wait();
            m_host = new ExpertUAPluginServer(configuration);
            application.Start(m_host).Wait();
        }

        public void Dispose()
        {
            m_host?.Stop();
            foreach (string key in new[] { @"CLSID\" + Clsid, @"APPID\" + Clsid, "OPC.Expert.Classic.Server" })
                try { Registry.ClassesRoot.DeleteSubKeyTree(key); } catch (Exception) { }
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        /// <summary>Runs the DA client program (this assembly's Main) with a scenario and returns its name=value lines.</summary>
        private static Dictionary<string, string> RunClient(string scenario)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "ExpertComServer.Tests.exe") + "\" " + scenario)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process client = Process.Start(start))
            {
                string output = client.StandardOutput.ReadToEnd() + client.StandardError.ReadToEnd();
                Assert.True(client.WaitForExit(60000), "The client did not end.");
                Dictionary<string, string> lines = output.Split('\n').Where(l => l.Contains("="))
                    .Select(l => l.TrimEnd('\r').Split(new[] { '=' }, 2)).GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.Last()[1]);
                Assert.False(lines.ContainsKey("error"), lines.TryGetValue("error", out string error) ? error : null);
                Assert.True(client.ExitCode == 0, output);
                return lines;
            }
        }

        [Fact]
        public void DaClientBrowsesReadsAndWritesTheMimickedServer()
        {
            Dictionary<string, string> client = RunClient("readwrite");
            Assert.Equal("running", client["state"]);
            // The system branch of the classic server and its heartbeat counter.
            Assert.Contains("_ClassicSystemItems", client["root"].Split('|'));
            Assert.Equal("True:Int32", client["heartbeat"]);
            // An item of the UA server, found by browsing, read, written and read back through the classic server.
            Assert.False(string.IsNullOrEmpty(client["temperature"]));
            Assert.Equal("21.5", client["read"]);
            Assert.Equal("True", client["written"]);
            Assert.Equal("42.25", client["readback"]);
            Assert.Equal("-|2:42.25|-", client["mixed"]);
        }

        [Fact]
        public void SubscriptionSendsTheValueAndItsChanges()
        {
            Dictionary<string, string> client = RunClient("subscribe");
            Assert.Equal("True", client["added"]);
            // The group's handle, the item's handle and the value: first the current one, then the written one.
            string[] received = client["received"].Split('|');
            Assert.Equal("7:1:21.5", received.First());
            Assert.Contains("7:1:7.5", received);
        }

        [Fact]
        public void AddingAnUnknownItemWithAKnownOneFailsOnlyTheUnknownOne()
        {
            Dictionary<string, string> client = RunClient("addmixed");
            Assert.Equal("1:False|2:True", client["addmixed"]);
        }
    }
}
