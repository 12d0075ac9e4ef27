using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Debugging;
using Expert_Server_Configuration;
using Microsoft.Win32;
using Resources;

namespace OPCExpert
{
    /// <summary>Tools &gt; Recommended Setup and the Excel functions add-in.</summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Tools &gt; Recommended Setup: installs and starts the servers ticked in the menu (OPC Expert UA
        /// Server, Simulation Server, MQTT Broker, PerfMon Server) and puts the System Tray among the
        /// programs that start with Windows. Runs on a worker thread; the progress window follows it.
        /// </summary>
        private void RecommendedSetupThread(CustomProgressBar progress)
        {
            var chosen = new List<string>();
            if (TSMI_install_ua_server.Checked) chosen.Add("OPC Expert UA Server");
            if (TSMI_install_simulation_server.Checked) chosen.Add("OPC Expert Simulation Server");
            if (TSMI_install_mqtt_broker.Checked) chosen.Add("OPC Expert MQTT UA Broker");
            if (TSMI_install_perfmon_server.Checked) chosen.Add("OPC Expert PerfMon Server");

            var installs = new Dictionary<UAServerManager, UAServerCreator>();
            foreach (string name in chosen)
            {
                try
                {
                    progress?.SetLabel("Preparing \"" + name + "\"...");
                    (UAServerManager manager, UAServerCreator creator) = GetServerOptionsSpecific(name, true);
                    if (manager == null || creator == null) continue;
                    creator.AutoStart = true;
                    creator.ConfigurationChanged = true;
                    installs[manager] = creator;
                }
                catch (Exception ex)
                {
                    WriteEventLog(ResourceInfo.Level.Error, "Setup Manager", "\"{0}\" could not be prepared. Error: {1}", name, ex.Message);
                }
            }

            if (installs.Count > 0)
            {
                progress?.SetLabel("Installing " + installs.Count + " server(s)...");
                InstallUAServer(installs, progress);
            }

            if (TSMI_install_system_tray.Checked)
            {
                string tray = Path.Combine(Program.ResourceFolder, "OPC Expert System Tray.exe");
                try
                {
                    using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                        run?.SetValue("OPC Expert System Tray", "\"" + tray + "\"");
                    WriteEventLog("Setup Manager", "\"OPC Expert System Tray\" starts with Windows");
                }
                catch (Exception ex)
                {
                    WriteEventLog(ResourceInfo.Level.Error, "Setup Manager", "The System Tray could not be set to start with Windows. Error: {0}", ex.Message);
                }
            }

            WriteEventLog("Setup Manager", "Recommended setup finished ({0} server(s))", installs.Count);
            if (m_localcomputer?.Tag is CommonInterfaces.Interfaces.Nodes nodes && nodes.tnLeftTree != null)
                RefreshNode(nodes.tnLeftTree);
        }

        /// <summary>
        /// Registers the Excel functions add-in (ExpertUDFXLL-AddIn, 32 or 64-bit as Excel is) with every
        /// Excel version of this user that has not got it yet, so that the functions are there when Excel
        /// starts; with bForce an existing registration is written again with the current path.
        /// </summary>
        private void CheckForAllUsersExpertUDFInstall(bool bForce)
        {
            using (RegistryKey office = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office"))
            {
                if (office == null) return;
                foreach (string version in office.GetSubKeyNames().Where(v => double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)))
                {
                    using (RegistryKey options = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\" + version + @"\Excel\Options", true))
                    {
                        if (options == null) continue;
                        bool x64 = (options.GetValue("Bitness") as string ?? (Environment.Is64BitOperatingSystem ? "x64" : "x86")) == "x64";
                        string addin = Path.Combine(Program.ResourceFolder, x64 ? "ExpertUDFXLL-AddIn64.xll" : "ExpertUDFXLL-AddIn.xll");
                        if (!File.Exists(addin)) continue;

                        string[] opens = options.GetValueNames().Where(n => n.StartsWith("OPEN", StringComparison.OrdinalIgnoreCase)).ToArray();
                        string existing = opens.FirstOrDefault(n => (options.GetValue(n) as string ?? "").IndexOf("ExpertUDFXLL", StringComparison.OrdinalIgnoreCase) >= 0);
                        if (existing != null && !bForce) continue;

                        string name = existing;
                        if (name == null)
                        {
                            int index = 0;
                            while (opens.Contains(index == 0 ? "OPEN" : "OPEN" + index, StringComparer.OrdinalIgnoreCase)) index++;
                            name = index == 0 ? "OPEN" : "OPEN" + index;
                        }
                        options.SetValue(name, "/x \"" + addin + "\"");
                        LogTrace.WriteInfo("Registered the Excel functions add-in for Excel " + version + " (" + name + ")");
                    }
                }
            }
        }
    }
}
