using System.Reflection;
using System.Windows.Forms;
using Resources.InterProcess;
using Xunit;

namespace UaServerConfiguration.Tests
{
    public class ServerConfigurationTests
    {
        /// <summary>
        /// The UA configuration window opened with the UA server's settings alone shows the client's server options
        /// and, on OK, takes the server's address from its first base address into them.
        /// </summary>
        [Fact]
        public void UaWindowFromUaSettings_ShowsAndSavesTheServerOptions()
        {
            ExpertConfiguration.ServerOptions = new ExpertServerOptionsConfiguration { RunUAServerStartSequence = true, Port = 1 };
            var settings = new Opc.Ua.ApplicationConfiguration { ServerConfiguration = new Opc.Ua.ServerConfiguration() };
            settings.ServerConfiguration.BaseAddresses.Add("opc.tcp://localhost:57888/OpcExpert");

            using (var dialog = new ServerConfiguration(ServerConfiguration.WindowType.UAConfiguration, settings))
            {
                Assert.True(dialog.RunUAServerStartSequence);
                dialog.Show();
                ((Button)typeof(ServerConfiguration).GetField("btn_OK", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
            }
            Assert.Equal(57888, ExpertConfiguration.ServerOptions.Port);
        }

        /// <summary>The window as the Options dialog opens it, with no handler on its PropertyChanged: OK saves and closes.</summary>
        [Fact]
        public void UaWindowAsOptionsOpensIt_OkSaves()
        {
            var options = new ExpertServerOptionsConfiguration { Port = 1 };
            var settings = new Opc.Ua.ApplicationConfiguration { ServerConfiguration = new Opc.Ua.ServerConfiguration() };
            settings.ServerConfiguration.BaseAddresses.Add("opc.tcp://localhost:57888/OpcExpert");

            using (var dialog = new ServerConfiguration(ServerConfiguration.WindowType.UAConfiguration, options, null, settings, "->", null))
            {
                dialog.Show();
                ((Button)typeof(ServerConfiguration).GetField("btn_OK", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            Assert.Equal(57888, options.Port);
        }
    }
}
