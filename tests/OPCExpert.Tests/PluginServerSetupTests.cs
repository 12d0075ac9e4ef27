using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Expert_Server_Configuration;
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
    }
}
