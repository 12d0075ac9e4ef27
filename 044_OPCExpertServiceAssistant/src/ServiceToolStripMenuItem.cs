/*
 * Builds a menu entry named after one service, with a drop-down of actions on that service. The
 * constructor creates the fixed items and then adds them in order, separated into groups. Plugin
 * servers also get a plugin-directory item, and one specific broker service name also gets a cache
 * cleanup item. Most actions forward to the ServiceWatcher of the linked list row, while Uninstall
 * goes through the dialog. UpdateDropDownItems syncs the enabled states and the process ID text
 * with the watcher; until it runs, the process ID item has no text and every item is enabled.
 */
using OPC_Expert_Service_Assistant.Controls;
using System;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;

namespace OPC_Expert_Service_Assistant
{
    public class ServiceToolStripMenuItem : ToolStripMenuItem
    {

        private ToolStripMenuItem m_proces_id;
        private ToolStripMenuItem m_configuration;
        private ToolStripMenuItem m_open_file_location;
        private ToolStripMenuItem m_mqtt_clean_cache;
        private ToolStripMenuItem m_open_service_directory;
        private ToolStripMenuItem m_start;
        private ToolStripMenuItem m_stop;
        private ToolStripMenuItem m_restart;
        private ToolStripMenuItem m_uninstall;
        private ToolStripMenuItem m_kill;

        public ServiceAssistantDialog ServiceAssistantDialog { get; private set; }

        public ServiceListViewItem ServiceListViewItem { get; private set; }

        public ServiceToolStripMenuItem(ServiceAssistantDialog dialog, ServiceListViewItem item) {

            // Set Text to Service Name

            Text = item.ServiceWatcher.Controller.ServiceName;

            ServiceAssistantDialog = dialog;
            ServiceListViewItem = item;

            // Must run before the Add calls below, which would otherwise add fields that are still
            // null.
            CreateDropDownItems();

            DropDownItems.Add(m_proces_id);
            DropDownItems.Add(m_configuration);
            DropDownItems.Add(m_open_file_location);

            if (this.ServiceListViewItem.ServiceWatcher.IsPluginServer) {

                //
                // Open Service Directory
                // 

                DropDownItems.Add(new ToolStripSeparator());

                m_open_service_directory = new ToolStripMenuItem(text: "Open Plugin Directory");
                m_open_service_directory.Click += (s, e) => OpenServiceDirectory(this);
                DropDownItems.Add(m_open_service_directory);

                //
                // MQTT UA Clean Cache
                //

                if (this.ServiceListViewItem.ServiceWatcher.ServiceName == "OPC Expert MQTT UA Broker") {

                    // Exact match on the service name, so only that one service gets the cleanup
                    // item.
                    m_mqtt_clean_cache = new ToolStripMenuItem(text: "Clean Up Cache") {
                        ToolTipText = "Deletes the cache files and restarts the service"
                    };

                    m_mqtt_clean_cache.Click += CleanUpMqttBrokerCache;
                    m_mqtt_clean_cache.Visible = true;
                    // Tag refers to this menu item; the click handler itself uses
                    // ServiceListViewItem directly.
                    m_mqtt_clean_cache.Tag = this;

                    DropDownItems.Add(m_mqtt_clean_cache);
                }
            }

            DropDownItems.Add(new ToolStripSeparator());

            DropDownItems.Add(m_start);
            DropDownItems.Add(m_stop);
            DropDownItems.Add(m_restart);

            DropDownItems.Add(new ToolStripSeparator());

            DropDownItems.Add(m_uninstall);
            DropDownItems.Add(m_kill);

        }

        private void CreateDropDownItems() {

            //
            // Process ID
            //

            m_proces_id = new ToolStripMenuItem();

            //
            // Configuration
            //

            m_configuration = new ToolStripMenuItem(text: "Configuration");
            m_configuration.Click += (s, e) => ServiceListViewItem.ServiceWatcher.OpenConfiguration();

            //
            // Open File Location
            //

            m_open_file_location = new ToolStripMenuItem(text: "Open File Location");
            m_open_file_location.Click += (s, e) => ServiceListViewItem.ServiceWatcher.OpenFileLocation();

            //
            // Start
            //

            m_start = new ToolStripMenuItem(text: "Start");
            // The returned task is not awaited, so the click handler returns at once; the same
            // applies to Stop, Restart and End Task.
            m_start.Click += (s, e) => ServiceListViewItem.ServiceWatcher.StartAsync();

            //
            // Stop
            //

            m_stop = new ToolStripMenuItem(text: "Stop");
            m_stop.Click += (s, e) => ServiceListViewItem.ServiceWatcher.StopAsync();

            //
            // Restart
            //

            m_restart = new ToolStripMenuItem(text: "Restart");
            m_restart.Click += (s, e) => ServiceListViewItem.ServiceWatcher.RestartAsync();

            //
            // Uninstall
            //

            m_uninstall = new ToolStripMenuItem(text: "Uninstall");
            // Uninstall is routed through the dialog, which receives this menu item, instead of
            // going straight to the watcher.
            m_uninstall.Click += (s, e) => ServiceAssistantDialog.UninstallService(this);

            //
            // End Task
            //

            m_kill = new ToolStripMenuItem(text: "End Task");
            m_kill.Click += (s, e) => ServiceListViewItem.ServiceWatcher.KillAsync();
        }



        /// <summary>
        /// Process.Start on a directory path lets the shell open it as a folder. Failures are
        /// logged and move the program state to Attention.
        /// </summary>
        public static void OpenServiceDirectory(ServiceToolStripMenuItem item) {
            try {
                if (item.ServiceListViewItem.ServiceWatcher.IsPluginServer) {
                    System.Diagnostics.Process.Start(item.ServiceListViewItem.ServiceWatcher.PluginServerContainer.ServiceDirectory);
                }
            } catch (Exception ex) {
                Program.WriteError(ex);
                Program.UpdateState(Program.State.Attention);
            }
        }

        /// <summary>
        /// Runs synchronously. The service is disabled before it is killed and re-enabled only
        /// after the cache is removed, so it cannot be started in the meantime. Success ends the
        /// loading state and sets the state to Good; an exception is logged and sets the state to
        /// Attention.
        /// </summary>
        public void CleanUpMqttBrokerCache(object sender, EventArgs e) {

            try {

                Program.StartLoadingState();

                ServiceListViewItem.ServiceWatcher.DisableService();
                ServiceListViewItem.ServiceWatcher.Kill();
                ServiceListViewItem.ServiceWatcher.CleanUpCache();
                ServiceListViewItem.ServiceWatcher.EnableService();
                ServiceListViewItem.ServiceWatcher.Start();

                Program.StopLoadingState();
                Program.UpdateState(Program.State.Good);
            }
            catch (Exception ex) {
                Program.WriteError(ex);
                Program.UpdateState(Program.State.Attention);
            }
        }

        /// <summary>
        /// Start is enabled only when the watcher's previous status is Stopped, and Stop and
        /// Restart only when it is Running, so pending states disable all three. End Task follows
        /// whether a process is held; Configuration and Uninstall are never disabled here.
        /// </summary>
        public void UpdateDropDownItems() {

            if (ServiceListViewItem.ServiceWatcher.Process == null) {
                m_proces_id.Text = "Not Running";
                m_proces_id.Enabled = false;
                m_kill.Enabled = false;
            }

            else {
                m_proces_id.Text = string.Format(format: "Process ID: {0}", arg0: this.ServiceListViewItem.ServiceWatcher.Process.Id);
                m_proces_id.Enabled = true;
                m_kill.Enabled = true;
            }

            m_start.Enabled = ServiceListViewItem.ServiceWatcher.PreviousServiceStatus == ServiceControllerStatus.Stopped;
            m_stop.Enabled = ServiceListViewItem.ServiceWatcher.PreviousServiceStatus == ServiceControllerStatus.Running;
            m_restart.Enabled = ServiceListViewItem.ServiceWatcher.PreviousServiceStatus == ServiceControllerStatus.Running;

        }

    }
}
