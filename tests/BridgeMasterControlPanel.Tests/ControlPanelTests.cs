using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalreLor.BridgeMasterControlPanel;
using Microsoft.Win32;
using Xunit;

namespace BridgeMasterControlPanel.Tests
{
    /// <summary>
    /// Runs the control panel in its own application domain, so that it reads a configuration file
    /// made by the test, as the program reads BridgeMasterControlPanel.exe.config.
    /// </summary>
    public class ControlPanelTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "bmcp-" + Guid.NewGuid().ToString("N"));

        static ControlPanelTests()
        {
            // The panel's registry keys (HKLM) go to a store of this test run, not the machine's.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",
                Path.Combine(Path.GetTempPath(), "bmcp-registry-" + System.Diagnostics.Process.GetCurrentProcess().Id));
        }

        public ControlPanelTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>A helper executable that notes its name in started.log, then waits to be stopped.</summary>
        private void MakeHelper(string name)
        {
            string path = Path.Combine(dir, name + ".exe");
            File.WriteAllText(path, "#!/bin/sh\necho " + name + " >> '" + Path.Combine(dir, "started.log") + "'\nexec sleep 600\n");
            System.Diagnostics.Process.Start("chmod", "+x '" + path + "'").WaitForExit();
        }

        private string MakeConfig()
        {
            string config = Path.Combine(dir, "BridgeMasterControlPanel.exe.config");
            File.WriteAllText(config,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings>\n" +
                "<add key=\"Service1\" value=\"BridgeMaster Service\" /><add key=\"Delay1\" value=\"100\" />\n" +
                "<add key=\"Exe1\" value=\"HelperA.exe\" /><add key=\"ExePath1\" value=\"" + dir + "\" /><add key=\"ExeDelay1\" value=\"500\" />\n" +
                "<add key=\"Exe2\" value=\"HelperB.exe\" /><add key=\"ExePath2\" value=\"" + dir + "\" /><add key=\"ExeDelay2\" value=\"500\" />\n" +
                "<add key=\"UpdateRate\" value=\"600000\" /><add key=\"DelayAfterAllStopped\" value=\"1000\" />\n" +
                "<add key=\"ConfigApp\" value=\"BridgeMasterConfigurator.exe\" />\n" +
                "<add key=\"DatabasePath\" value=\"" + dir + "\\\" /><add key=\"ExecutablePath\" value=\"" + dir + "\\\" />\n" +
                "</appSettings></configuration>\n");
            return config;
        }

        private void SetRunAsService(bool on)
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalreLor\BridgeMasterService\Options");
            key.SetValue("RunAsService", on ? 1 : 0);
            key.Close();
        }

        private PanelRunner NewPanel()
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = MakeConfig(),
            };
            AppDomain domain = AppDomain.CreateDomain("ControlPanel", null, setup);
            return (PanelRunner)domain.CreateInstanceAndUnwrap(typeof(PanelRunner).Assembly.FullName, typeof(PanelRunner).FullName);
        }

        private string[] StartedLog()
        {
            string log = Path.Combine(dir, "started.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        [Fact]
        public void ListsTheConfiguredRowsAndStartsAndStopsTheExecutablesInOrder()
        {
            MakeHelper("HelperA");
            MakeHelper("HelperB");
            SetRunAsService(true);
            PanelRunner panel = NewPanel();

            Assert.Equal(new[] { "BridgeMaster Service=Not Installed", "HelperA.exe=Stopped", "HelperB.exe=Stopped" }, panel.Rows());

            panel.Click("StartAllButton");
            Assert.Equal(new[] { "HelperA", "HelperB" }, StartedLog());
            Assert.Equal(new[] { "BridgeMaster Service=Not Installed", "HelperA.exe=Running", "HelperB.exe=Running" }, panel.Rows());
            int[] pids = panel.ExecutableIds();
            Assert.All(pids, pid => Assert.False(System.Diagnostics.Process.GetProcessById(pid).HasExited));

            panel.Click("StopAllButton");
            Assert.Equal("BridgeMaster Services stopped", panel.Text("StatusLabel"));
            Assert.True(panel.ExecutablesExit());
            Assert.False(panel.Enabled("StartAllButton"));
            panel.Close();
        }

        [Fact]
        public void StartsNothingUnlessRunAsServiceIsSet()
        {
            MakeHelper("HelperA");
            MakeHelper("HelperB");
            SetRunAsService(false);
            PanelRunner panel = NewPanel();

            panel.Click("StartAllButton");
            Assert.StartsWith("Not enabled to run as service", panel.Text("StatusLabel"));
            Assert.Empty(StartedLog());
            panel.Close();
        }
    }

    /// <summary>Holds the panel's form inside the test's application domain.</summary>
    public class PanelRunner : MarshalByRefObject
    {
        private readonly Form1 form;

        public PanelRunner()
        {
            form = new Form1();
            form.Show();
        }

        private Control Find(string name)
        {
            return (Control)typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        public string[] Rows()
        {
            var list = (ListView)Find("listView1");
            return list.Items.Cast<ListViewItem>().Select(item => item.Text + "=" + item.SubItems[1].Text).ToArray();
        }

        public void Click(string button) { ((Button)Find(button)).PerformClick(); }

        public string Text(string control) { return Find(control).Text; }

        public bool Enabled(string control) { return Find(control).Enabled; }

        public int[] ExecutableIds()
        {
            var executables = (System.Diagnostics.Process[])typeof(Form1).GetField("TheExecutables", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            return executables.Select(p => p.Id).ToArray();
        }

        public bool ExecutablesExit()
        {
            var executables = (System.Diagnostics.Process[])typeof(Form1).GetField("TheExecutables", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            return executables.All(p => p.WaitForExit(2000));
        }

        public void Close() { form.Close(); }
    }
}
