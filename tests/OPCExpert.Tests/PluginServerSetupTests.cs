using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Expert_Server_Configuration;
using ExpertModals;
using OPCExpert;
using Resources;
using Xunit;

namespace OPCExpert.Tests
{
    public class PluginServerSetupTests
    {
        static object Call(MainForm form, string method, Type[] types, params object[] args)
        {
            return typeof(MainForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, types, null).Invoke(form, args);
        }

        /// <summary>
        /// "-installplugin mqtt false false" (InstallPlugin) sets up the MQTT broker plug-in server from the client's own
        /// embedded parts: the UA server host, its libraries and the broker library the plug-in needs are written beside
        /// ResourceClasses, the plug-in into the server's folder, and the host runs the plug-in; a UA client then browses
        /// the broker's device on the server's URL.
        /// </summary>
        [Fact]
        public void InstallPluginStartsTheMqttBrokerServerFromTheShippedParts()
        {
            string folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            Debugging.LogTrace.Initialize(Path.Combine(folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(folder);
            // A fresh setup: nothing of the host or of the server is on disk yet.
            foreach (string part in new[] { "OPC Expert UA Server.exe", "DeviceWrapper.dll", "PlugIn.dll", "MqttBroker.dll" })
                File.Delete(Path.Combine(folder, part));
            string service = Path.Combine(folder, LiteInterfaces.ExpertMqttBrokerServer.Directory);
            if (Directory.Exists(service)) Directory.Delete(service, true);
            // The broker's MQTT port (read from its PluginConfigLocation file) is one no other test uses.
            Directory.CreateDirectory(service);
            File.WriteAllText(Path.Combine(service, "MQTT Broker Configuration.xml"),
                "<MQTTBroker><Configuration><TcpPort Value=\"58941\" /><TLS Value=\"False\" /></Configuration><ExpertConfiguration /></MQTTBroker>");

            using (MainForm form = new MainForm(new[] { "-noprompt" }))
            {
                // Shown, as the program shows it, so that the setup's window updates reach the window's thread.
                form.Show();
                Application.DoEvents();
                Call(form, "InstallPlugin", new[] { typeof(string), typeof(bool), typeof(bool), typeof(string), typeof(string) }, "mqtt", false, false, "", "");
                var (manager, creator) = ((UAServerManager, UAServerCreator))Call(form, "GetServerOptionsSpecific", new[] { typeof(string), typeof(bool) }, "mqtt", false);
                try
                {
                    Assert.Equal(Path.Combine(folder, "OPC Expert UA Server.exe"), creator.HostExecutablePath);
                    Assert.True(File.Exists(Path.Combine(folder, "DeviceWrapper.dll")));
                    Assert.True(File.Exists(Path.Combine(service, "MQTT Broker Plugin.dll")));
                    Assert.True(File.Exists(Path.Combine(folder, "MqttBroker.dll")));
                    Assert.True(manager.Running);

                    var computer = new EComputer(null, "localhost");
                    var server = new UAServer(computer, "opc.tcp://localhost:" + LiteInterfaces.ExpertMqttBrokerServer.Port + "/" + LiteInterfaces.ExpertMqttBrokerServer.EndPathURL);
                    computer.Servers.Add(server);
                    Stopwatch watch = Stopwatch.StartNew();
                    while (!server.Connected && watch.Elapsed < TimeSpan.FromSeconds(60))
                    {
                        try { server.Connect(); } catch (Exception) { }
                        if (!server.Connected) Thread.Sleep(500);
                    }
                    Assert.True(server.Connected, "The host did not serve the plug-in on " + creator.ServerURL);
                    List<Resource> top = server.Browse(server);
                    Assert.Contains(top, r => r.UserFriendlyName == LiteInterfaces.ExpertMqttBrokerServer.UserFriendlyName);
                    server.Disconnect();
                }
                finally
                {
                    Call(form, "DeleteUAServiceSetup", new[] { typeof(UAServerManager), typeof(UAServerCreator) }, manager, creator);
                }
                Assert.False(manager.Running);
                form.Close();
            }
        }

        static bool Listening(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; }
        }

        static void WaitFor(Func<bool> condition)
        {
            for (Stopwatch watch = Stopwatch.StartNew(); !condition() && watch.Elapsed < TimeSpan.FromSeconds(60); Thread.Sleep(100))
                Application.DoEvents();
        }

        /// <summary>
        /// Servers &amp; Services opens the broker's page (ModularServerConfigurator with MqttBrokerTabControl) on the TCP
        /// port of the broker's PluginConfigLocation file; a new port and OK, then OK on Servers &amp; Services, save it to
        /// that file and restart the broker, which then listens on the new port.
        /// </summary>
        [Fact]
        public void BrokerPageSavesItsPortWhereTheBrokerReadsIt()
        {
            string folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            Debugging.LogTrace.Initialize(Path.Combine(folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(folder);
            string service = Path.Combine(folder, LiteInterfaces.ExpertMqttBrokerServer.Directory);
            if (Directory.Exists(service)) Directory.Delete(service, true);
            Directory.CreateDirectory(service);
            string configuration = Path.Combine(service, "MQTT Broker Configuration.xml");
            File.WriteAllText(configuration, "<MQTTBroker><Configuration><TcpPort Value=\"58942\" /><TlsPort Value=\"8883\" /></Configuration><ExpertConfiguration /></MQTTBroker>");

            using (MainForm form = new MainForm(new[] { "-noprompt" }))
            {
                form.Show();
                Application.DoEvents();
                Call(form, "InstallPlugin", new[] { typeof(string), typeof(bool), typeof(bool), typeof(string), typeof(string) }, "mqtt", false, false, "", "");
                var (manager, creator) = ((UAServerManager, UAServerCreator))Call(form, "GetServerOptionsSpecific", new[] { typeof(string), typeof(bool) }, "mqtt", false);
                try
                {
                    WaitFor(() => Listening(58942));
                    Assert.True(Listening(58942));
                    using (var setup = new ServersSetupDialog(new Dictionary<UAServerManager, UAServerCreator> { [manager] = creator }))
                    {
                        setup.PropertyChanged += (System.ComponentModel.PropertyChangedEventHandler)Delegate.CreateDelegate(typeof(System.ComponentModel.PropertyChangedEventHandler), form, "OptionsUpdate");
                        setup.Show();
                        int shown = 0;
                        var timer = new System.Windows.Forms.Timer { Interval = 200 };
                        timer.Tick += (s, e) =>
                        {
                            var page = Application.OpenForms.OfType<ModularServerConfigurator>().FirstOrDefault();
                            if (page == null) return;
                            timer.Stop();
                            var broker = (MqttBrokerTabControl)((TabControl)page.Controls.Find("tabControl", true).Single()).TabPages[0].Controls[0];
                            shown = broker.TcpPort;
                            broker.TcpPort = 58943;
                            ((Button)page.Controls.Find("btn_Apply", true).Single()).PerformClick();
                        };
                        timer.Start();
                        setup.ShowModularServerConfigurator(new KeyValuePair<UAServerManager, UAServerCreator>(manager, creator));
                        Assert.Equal(58942, shown);
                        ((Button)setup.Controls.Find("btn_OK", true).Single()).PerformClick();
                        WaitFor(() => Listening(58943));
                    }
                    Assert.Equal("58943", System.Xml.Linq.XDocument.Load(configuration).Root.Element("Configuration").Element("TcpPort").Attribute("Value").Value);
                    Assert.True(Listening(58943));
                    Assert.False(Listening(58942));
                }
                finally
                {
                    Call(form, "DeleteUAServiceSetup", new[] { typeof(UAServerManager), typeof(UAServerCreator) }, manager, creator);
                }
                form.Close();
            }
        }
    }
}
