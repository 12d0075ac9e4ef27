using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Interface.Implimentations;
using PlugIn;
using Xunit;

namespace DataPoolPlugin.Tests
{
    /// <summary>
    /// The Datapool plug-in (011) as the UA plug-in host drives it: settings, Initialize, Connect, then the
    /// management methods under the Virtual branch. The site licence methods stay behind the licence: on a computer
    /// without a site server licence they refuse and say why.
    /// </summary>
    public class DataDeviceTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "datapool-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        private DataDevice Connect()
        {
            Directory.CreateDirectory(m_directory);
            var device = new DataDevice();
            device.ConfigurationSettings["PluginConfigLocation"] = Path.Combine(m_directory, "Expert Configuration.xml");
            device.ConfigurationSettings["LogFolder"] = m_directory;
            device.ConfigurationSettings["LoggingLevel"] = "Error";
            Assert.True(device.Initialize());
            device.Connect();
            return device;
        }

        [Fact]
        public void SiteLicenceRequestIsRefusedWithoutALicence()
        {
            DataDevice device = Connect();
            IDeviceChild virtualbranch = device.Browse().Single(c => c.Name == "Virtual");
            var method = (IDeviceMethod)virtualbranch.Children[virtualbranch.ItemID + ".SiteLicensed"];

            List<object> outputs = method.Call(new List<object> { "OTHERCOMPUTER" });

            List<IDeviceItem> arguments = method.GetOutputArguments();
            int success = arguments.FindIndex(a => a.Name == "Success");
            int message = arguments.FindIndex(a => a.Name == "License Message");
            Assert.Equal(false, outputs[success]);
            Assert.Contains("is not licensed", (string)outputs[message]);
        }

        [Fact]
        public void ReloadCacheReportsItsSuccess()
        {
            DataDevice device = Connect();
            IDeviceChild virtualbranch = device.Browse().Single(c => c.Name == "Virtual");
            var method = (IDeviceMethod)virtualbranch.Children[virtualbranch.ItemID + ".ReloadCache"];

            List<object> outputs = device.CallMethod(method, new List<object>());

            Assert.Equal(true, outputs[method.GetOutputArguments().FindIndex(a => a.Name == "Success")]);
        }
    }
}
