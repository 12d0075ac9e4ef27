using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Expert_Server_Configuration;
using Opc.Ua;
using Xunit;

namespace ExpertModals.Tests
{
    public class ModularServerConfiguratorTests : IDisposable
    {
        readonly string m_directory = Path.Combine(Path.GetTempPath(), "modular-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        /// <summary>
        /// A server that listens on two base addresses, as the authentication manager can set them up: the dialog
        /// fills its trace grid and saves an edited server setting into the UA configuration file.
        /// </summary>
        [Fact]
        public void TwoBaseAddresses_DialogOpensFullyAndSaves()
        {
            var creator = new UAServerCreator("Simulation", "opc.tcp://localhost:62595/Simulation", m_directory, UAServerCreator.ServerType.Custom);
            Assert.True(creator.Install());
            creator.ApplicationConfiguration.ServerConfiguration.BaseAddresses.Add("https://localhost:62596/Simulation");
            creator.ApplicationConfiguration.SaveToFile(creator.ConfigurationPath);
            creator.Initialize();

            using (var configurator = new ModularServerConfigurator(creator))
            {
                var trace = (DataGridView)typeof(ModularServerConfigurator).GetField("datagrid_Trace", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(configurator);
                Assert.Equal(3, trace.Rows.Count - (trace.AllowUserToAddRows ? 1 : 0));

                var server = (DataGridView)typeof(ModularServerConfigurator).GetField("datagrid_Server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(configurator);
                foreach (DataGridViewRow row in server.Rows)
                    if ((string)row.Cells[0].Value == "MaxSessionCount") row.Cells[1].Value = 42;
                Assert.True(configurator.SaveSettings());
            }

            var saved = ApplicationConfiguration.LoadWithNoValidation(new FileInfo(creator.ConfigurationPath), typeof(ApplicationConfiguration));
            Assert.Equal(42, saved.ServerConfiguration.MaxSessionCount);
            Assert.Equal(2, saved.ServerConfiguration.BaseAddresses.Count);
        }

        /// <summary>
        /// The broker's page given a username and password and saved, then opened and saved again: the broker still
        /// requires them.
        /// </summary>
        [Fact]
        public void MqttBroker_CredentialsSurviveASecondSave()
        {
            string path = Path.Combine(m_directory, "Broker.xml");
            var creator = new UAServerCreator("OPC Expert MQTT UA Broker", "opc.tcp://localhost:62597/Broker", m_directory, UAServerCreator.ServerType.Custom);
            creator.Arguments["PluginConfigLocation"] = path;
            Assert.True(creator.Install());
            for (int save = 0; save < 2; save++)
                using (var configurator = new ModularServerConfigurator(creator))
                {
                    var broker = (MqttBrokerTabControl)((TabControl)typeof(ModularServerConfigurator).GetField("tabControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(configurator)).TabPages[0].Controls[0];
                    if (save == 0) { broker.TcpPort = 1883; broker.Username = "operator"; broker.Password = "secret"; }
                    configurator.SaveSettings();
                }
            Assert.Contains("<PasswordRequired Value=\"True\"", File.ReadAllText(path));
        }

        /// <summary>
        /// A server setting emptied and the dialog's OK clicked: the setting cannot be saved, so the dialog does not
        /// answer OK (which its callers take as saved).
        /// </summary>
        [Fact]
        public void EmptiedSetting_OkDoesNotAnswerOk()
        {
            var creator = new UAServerCreator("Simulation", "opc.tcp://localhost:62595/Simulation", m_directory, UAServerCreator.ServerType.Custom);
            Assert.True(creator.Install());
            creator.Initialize();
            using (var configurator = new ModularServerConfigurator(creator))
            {
                configurator.Show();
                var server = (DataGridView)typeof(ModularServerConfigurator).GetField("datagrid_Server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(configurator);
                foreach (DataGridViewRow row in server.Rows)
                    if ((string)row.Cells[0].Value == "MaxSessionCount") row.Cells[1].Value = null;
                ((Button)typeof(ModularServerConfigurator).GetField("btn_Apply", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(configurator)).PerformClick();
                Assert.NotEqual(DialogResult.OK, configurator.DialogResult);
            }
        }
    }
}
