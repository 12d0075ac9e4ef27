using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PlugIn;
using PlugIn.Interfaces;
using Xunit;

namespace ShortcutServerPlugin.Tests
{
    /// <summary>
    /// 053's Shortcut device, loaded by PluginLoader from a folder and configured by the ShortcutConfiguration.xml
    /// the app writes into the service directory. No OPC UA server can be played here (the UA stack is a stand-in
    /// without a wire protocol), so the source stays unreachable and the device must say so.
    /// </summary>
    public class ShortcutDeviceTests
    {
        private static readonly string PluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShortcutPlugin");

        [Fact]
        public void LoadedDeviceReadsItsSourceAndReportsItUnreachable()
        {
            string servicedirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Shortcut Service");
            Directory.CreateDirectory(servicedirectory);
            // The branch path as the client writes it for a Datapool branch (ProgID->Branch).
            File.WriteAllText(Path.Combine(servicedirectory, "ShortcutConfiguration.xml"),
                "<NodeDataSource Name=\"Line 1\" Path=\"Plant->Line 1\" Server=\"opc.tcp://127.0.0.1:1/OpcExpert\" />");

            IDevice device = PluginLoader.LoadPlugins(PluginFolder).Single();
            device.ConfigurationSettings["ServiceDirectory"] = servicedirectory;
            Assert.True(device.LoadArguments(new System.Collections.Specialized.NameValueCollection()));
            Assert.Equal("Line 1", device.Name);
            Assert.True(device.Initialize());

            Assert.False(device.Connect());
            Assert.False(device.Connected);
            Assert.Null(device.GetChildByID("ns=2;s=Plant->Line 1->Speed", ChildType.Item).TheChild);
        }

        [Fact]
        public void WithoutItsConfigurationTheDeviceDoesNotLoad()
        {
            IDevice device = PluginLoader.LoadPlugins(PluginFolder).Single();
            device.ConfigurationSettings["ServiceDirectory"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "No Such Service");
            Assert.False(device.LoadArguments(new System.Collections.Specialized.NameValueCollection()));
            Assert.False(device.Initialize());
        }
    }
}
