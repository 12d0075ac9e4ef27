/*
 * Menu entries for one watched service, built around its ServiceWatcher. The collection starts
 * empty, and the constructor creates the menu items in fields, wiring each Click to a watcher
 * action. UpdateDropDownItems then sets the process label and which actions are enabled from the
 * watcher's process and last service status, so it must run after construction.
 * OpenServiceDirectory and CleanUpMqttBrokerCache catch their exceptions and report them through
 * Program.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows.Forms;
using OPC_Expert_Service_Assistant.Controls;

namespace OPC_Expert_Service_Assistant.Controls
{
    public class ServiceDropDownItems : ToolStripItemCollection
    {
        public ServiceWatcher ServiceWatcher { get; }
        private ToolStripMenuItem m_proces_id;
        private ToolStripMenuItem m_proces_debug;
        private ToolStripMenuItem m_configuration;
        private ToolStripMenuItem m_open_file_location;
        private ToolStripMenuItem m_mqtt_clean_cache;
        private ToolStripMenuItem m_open_service_directory;
        private ToolStripMenuItem m_start;
        private ToolStripMenuItem m_stop;
        private ToolStripMenuItem m_restart;
        private ToolStripMenuItem m_uninstall;
        private ToolStripMenuItem m_service_disable;
        private ToolStripMenuItem m_kill;

        public ServiceDropDownItems(ToolStrip tool, ServiceWatcher watcher) : base(tool, new ToolStripItem[0])
        {
            ServiceWatcher = watcher;
            Populate();
        }
        private void Populate()
        {
            CreateDropDownItems();
        }
        private void CreateDropDownItems()
        {
            m_proces_id = new();
            m_configuration = new("Configuration");
            // Each handler reads ServiceWatcher at click time.
            m_configuration.Click += (s, e) => ServiceWatcher.OpenConfiguration();
            m_open_file_location = new("Open File Location");
            m_open_file_location.Click += (s, e) => ServiceWatcher.OpenFileLocation();
            m_start = new("Start");
            // The async calls are not awaited, so the click returns at once and the returned task
            // is not observed here.
            m_start.Click += (s, e) => ServiceWatcher.StartAsync();
            m_stop = new("Stop");
            m_stop.Click += (s, e) => ServiceWatcher.StopAsync();
            m_restart = new("Restart");
            m_restart.Click += (s, e) => ServiceWatcher.RestartAsync();
            m_uninstall = new("Uninstall");
            m_uninstall.Click += (s, e) => { };
            m_kill = new("End Task");
            m_kill.Click += (s, e) => ServiceWatcher.KillAsync();
        }
        /// <summary>
        /// Opens the directory only for plugin servers and does nothing otherwise. Any exception
        /// goes to Program.WriteError and the program state becomes Attention.
        /// </summary>
        public static void OpenServiceDirectory(ServiceToolStripMenuItem item)
        {
            try
            {
                if (item.ServiceListViewItem.ServiceWatcher.IsPluginServer)
                {
                    Process.Start(item.ServiceListViewItem.ServiceWatcher.PluginServerContainer.ServiceDirectory);
                }
            }
            catch (Exception ex)
            {
                Program.WriteError(ex);
                Program.UpdateState(Program.State.Attention);
            }
        }
        /// <summary>
        /// The signature matches EventHandler, so it can serve as a Click handler. It cleans the
        /// cache and restarts the service synchronously while the loading state is shown, then
        /// reports Good. An exception goes to Program.WriteError and the state becomes Attention.
        /// </summary>
        public void CleanUpMqttBrokerCache(object? sender, EventArgs e)
        {
            try
            {
                Program.StartLoadingState();
                ServiceWatcher.CleanUpCache();
                ServiceWatcher.Restart();
                Program.StopLoadingState();
                Program.UpdateState(Program.State.Good);
            }
            catch (Exception ex)
            {
                Program.WriteError(ex);
                Program.UpdateState(Program.State.Attention);
            }
        }
        public void UpdateDropDownItems()
        {
            // Without a process, the ID item reads Not Running and End Task is disabled.
            if (ServiceWatcher.Process == null)
            {
                m_proces_id.Text = "Not Running";
                m_proces_id.Enabled = false;
                m_kill.Enabled = false;
            }
            else
            {
                m_proces_id.Text = $"Process ID: {ServiceWatcher.Process.Id}";
                m_proces_id.Enabled = true;
                m_kill.Enabled = true;
            }

            // Uses the last recorded status: Start only when Stopped, Stop and Restart only when
            // Running. A pending status such as StartPending disables all three.
            m_start.Enabled = ServiceWatcher.PreviousServiceStatus == ServiceControllerStatus.Stopped;
            m_stop.Enabled = ServiceWatcher.PreviousServiceStatus == ServiceControllerStatus.Running;
            m_restart.Enabled = ServiceWatcher.PreviousServiceStatus == ServiceControllerStatus.Running;
        }
    }
}
