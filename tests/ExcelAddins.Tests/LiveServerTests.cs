using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Expert_Server_Configuration;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using OPCExpert.UaPluginServer;
using Xunit;

namespace ExcelAddins.Tests
{
    /// <summary>
    /// Excel's part against a live UA server: the UA host (045) runs 054's Simulation Server plug-in as 051's
    /// UAServerCreator sets it up, and each add-in reads the server's item Plant.Temperature (21.5).
    /// </summary>
    public class LiveServerTests : IDisposable
    {
        private const string Url = "opc.tcp://localhost:62581/Simulation";
        private const string Item = "Plant.Temperature";
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "excel-" + Guid.NewGuid().ToString("N"));
        private readonly ExpertUAPluginServer m_host;

        public LiveServerTests()
        {
            Directory.CreateDirectory(m_directory);
            string cache = Path.Combine(m_directory, "SimulationCache.xml");
            File.WriteAllText(cache, "<SimulationDevice Name=\"Test Simulation\"><Branch Name=\"Plant\" ItemID=\"Plant\">" +
                "<Item Name=\"Temperature\" ItemID=\"Plant.Temperature\" DataType=\"System.Double\" Writeable=\"True\" Value=\"21.5\" /></Branch></SimulationDevice>");
            var creator = new UAServerCreator("Simulation", Url, m_directory, UAServerCreator.ServerType.Custom, false, Path.Combine(Bin, "SimulationPlugin", "Simulation Server.dll"));
            creator.Arguments["LoggingLevel"] = "Error";
            creator.Arguments["SimulationCache"] = cache;
            Assert.True(creator.Install());
            // The host's start (Program.Main), in this process.
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = creator.ExeConfigurationPath }, ConfigurationUserLevel.None);
            var application = new UAPluginApplicationInstance { ApplicationType = Opc.Ua.ApplicationType.Server, ConfigSectionName = "OPCExpert.UA.PluginServer" };
            application.LoadApplicationConfiguration(configuration.AppSettings.Settings["ConfigurationPath"].Value, false).Wait();
            application.CheckApplicationInstanceCertificate(false, (ushort)Opc.Ua.CertificateFactory.defaultKeySize).Wait();
            m_host = new ExpertUAPluginServer(configuration);
            application.Start(m_host).Wait();
        }

        public void Dispose()
        {
            m_host.Stop();
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        [Fact]
        public void Rtd_ValueCellShowsTheItemsValue()
        {
            var callback = new ExcelHostTests.ExcelCallback();
            IRtdServer rtd = new ExpertRTD.ExpertRTD();
            rtd.ServerStart(callback);
            try
            {
                Array strings = new[] { "localhost", Url, Item, "value", "500" };
                bool newValues = false;
                rtd.ConnectData(1, ref strings, ref newValues);
                object cell = null;
                for (DateTime until = DateTime.Now.AddSeconds(60); !(cell is double) && DateTime.Now < until;)
                {
                    callback.Updated.WaitOne(1000);
                    int count = 0;
                    var data = (object[,])rtd.RefreshData(ref count);
                    for (int i = 0; data != null && i < count; i++)
                        if ((int)data[0, i] == 1) cell = data[1, i];
                }
                Assert.Equal(21.5, cell);
            }
            finally
            {
                rtd.ServerTerminate();
            }
        }

        [Fact]
        public void Udf_ExpertReadReturnsTheItemsValue()
        {
            Assert.Equal(21.5, new ExpertUDF.ExpertFunctions().ExpertRead("localhost", Url, Item));
        }

        /// <summary>
        /// Excel loads the Excel-DNA add-in named by an OPENn value of its options key, written as the client writes it
        /// (MainForm.CheckForAllUsersExpertUDFInstall); the add-in takes its folder from that value.
        /// </summary>
        [Fact]
        public void Xll_OPCReadReturnsTheItemsValue()
        {
            string xll = Path.Combine(Bin, "ExpertUDFXLL-AddIn.xll");
            File.WriteAllText(xll, "");
            using (RegistryKey options = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Excel\Options"))
                options.SetValue("OPEN", "/x \"" + xll + "\"");
            try
            {
                Assert.Equal(21.5, ExpertUDFXLL.ExpertStaticFunctions.OPCRead("localhost", Url, Item));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office");
                File.Delete(xll);
            }
        }
    }
}
