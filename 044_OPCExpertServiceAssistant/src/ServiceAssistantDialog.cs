/*
 * Shows a window listing service entries that pass ServiceWatcher.CheckProcessPath, keyed by
 * service name in m_items, above two network panes filled from the same watchers. Entries come
 * from LoadListView at startup or from the public AddService, AddProcess and ServiceModification
 * callbacks, which use Invoke to reach the UI thread before touching controls. Removal comes back
 * through the ServiceDeleted callbacks. A caller drives RefreshValues through
 * RefreshValuesInvoker, or RefreshValuesThreadWorkers, to update process columns, network rows and
 * firewall labels. Context-menu handlers act on the items stored in the menu's Tag, and closing
 * the window only hides it and restores the layout saved on first load.
 */
using LiteInterfaces.Interfaces;
using static LiteInterfaces.NetworkStatistics;
using static LiteInterfaces.PInvoke;

using OPC_Expert_Service_Assistant.Controls;
using OPC_Expert_Service_Assistant.Properties;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace OPC_Expert_Service_Assistant
{
    public partial class ServiceAssistantDialog : Form, ILogger
    {
        #region Fields

        /// <summary>
        /// WndProc compares incoming messages against this Windows system-command message code.
        /// </summary>
        const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// The system command WndProc swallows while DockMode is on, so a docked window cannot be
        /// dragged.
        /// </summary>
        const int SC_MOVE = 0xF010;
        const int SC_MINIMIZE = 0xF020;

        /// <summary>
        /// The locks below are plain monitor objects, each meant for one shared structure.
        /// </summary>
        readonly object m_helper_lock = new object();

        /// <summary>
        /// Held by ServiceDeleted while it removes an entry's row from listview_services.
        /// </summary>
        readonly object m_listview_lock = new object();
        readonly object m_listview_network_lock = new object();
        readonly object m_listview_connection_lock = new object();

        /// <summary>
        /// Guards m_items together with listview_services.Items in AddService,
        /// ClearServicesListView and ServiceDeleted, so the dictionary and the list change in step.
        /// </summary>
        readonly object m_item_lock = new object();

        Stopwatch m_stopwatch = new Stopwatch();
        /// <summary>
        /// One entry per service, keyed by ServiceController.ServiceName. AddService refuses a
        /// second entry with the same key, and ServiceModification looks entries up by the same
        /// key.
        /// </summary>
        readonly Dictionary<string, ServiceListViewItem> m_items = new Dictionary<string, ServiceListViewItem>();
        /// <summary>
        /// One column sorter per list view, filled by SetListViewSorter. listview_ColumnClick uses
        /// the sender as the key to find the sorter to update.
        /// </summary>
        readonly Dictionary<ListView, AssistantListViewColumnSorter> m_listview_sorters = new Dictionary<ListView, AssistantListViewColumnSorter>();

        /// <summary>
        /// Declared for default column widths.
        /// </summary>
        int[] m_default_widths;
        /// <summary>
        /// Network table source handed to PopulateNetworkListViews, either directly from
        /// RefreshValues or as a BackgroundWorker argument.
        /// </summary>
        IPHelperWrapper m_iphelper = new IPHelperWrapper();
        /// <summary>
        /// Queried for the overall firewall state. Enabled() returns a nullable bool, and
        /// UpdateFirewallStatus treats null as unknown.
        /// </summary>
        LiteInterfaces.FirewallSettings m_firewall_settings = new LiteInterfaces.FirewallSettings();
        /// <summary>
        /// Read by RefreshValues to get one settings record per firewall profile.
        /// </summary>
        LiteInterfaces.FirewallProfiles m_firewall_profiles = new LiteInterfaces.FirewallProfiles();
        /// <summary>
        /// One status-strip label per firewall profile, created the first time
        /// UpdateFirewallStatusLabels sees that profile and reused afterwards.
        /// </summary>
        Dictionary<LiteInterfaces.FirewallProfiles.Settings.ProfileType, ToolStripStatusLabel> m_firewall_status_labels = new Dictionary<LiteInterfaces.FirewallProfiles.Settings.ProfileType, ToolStripStatusLabel>();
        /// <summary>
        /// Backing field of ConsoleProcess; the setter wires the Exited handler.
        /// </summary>
        Process m_console;
        HandlerRoutine m_console_handler;
        /// <summary>
        /// The m_default_* fields hold the snapshot SaveDefaults takes once after PreLoad, which
        /// SetDefaults restores each time the window is closed.
        /// </summary>
        Size m_default_size;
        Point m_default_location;
        DockLocation m_default_dock_location;
        bool m_default_dock_mode;
        string m_default_text;
        /// <summary>
        /// Set by PreLoad on its first run so later calls skip the whole setup.
        /// </summary>
        public bool Loaded
        {
            get;
            set;
        }

        /// <summary>
        /// True while the checked Dock menu item is checked. WndProc reads it to block moving, and
        /// the Fit Columns handler reads it to re-place the window.
        /// </summary>
        public bool DockMode
        {
            get;
            set;
        }

        /// <summary>
        /// Corner last chosen through SetDock. MoveToLocation uses it to re-place the window after
        /// a width change.
        /// </summary>
        public DockLocation DockModeLocation
        {
            get;
            set;
        }

        /// <summary>
        /// Prebuilt delegate so callers on other threads can pass RefreshValues straight to Invoke
        /// or BeginInvoke.
        /// </summary>
        public MethodInvoker RefreshValuesInvoker;

        /// <summary>
        /// Invoked by AddService with each newly created watcher, after its row has been added.
        /// </summary>
        public ServiceWatcher.ServiceWatcherInstanceCreation ServiceCreated;

        #endregion Fields

        #region Construction

        public ServiceAssistantDialog()
        {
            InitializeComponent();

            // Built once here so every refresh reuses the same delegate instance.
            RefreshValuesInvoker = new MethodInvoker(RefreshValues);
        }

        #endregion Construction

        #region WriteLog

        /// <summary>
        /// Warnings are dropped. Only errors and log lines are forwarded to Program.
        /// </summary>
        public void WriteWarning(object value)
        {
        }

        public void WriteWarning(string format, params object[] args)
        {
        }

        public void WriteError(object value)
        {
            Program.WriteError(value);
        }

        /// <summary>
        /// Formats first, so ("Stopped {0}", "svc") reaches Program.WriteError as "Stopped svc".
        /// </summary>
        public void WriteError(string format, params object[] args)
        {
            Program.WriteError(string.Format(format, args));
        }

        public void WriteError(Exception value)
        {
            Program.WriteError(value);
        }

        public void WriteLog(object value)
        {
            Program.WriteLog(value);
        }

        public void WriteLog(string format, params object[] args)
        {
            Program.WriteLog(string.Format(format, args));
        }
    #endregion WriteLog

    #region Methods

    /// <summary>
    /// Captures dock state, position, size and caption. It is called from the Load handler after
    /// PreLoad has fitted and placed the window, so the snapshot is that fitted top-right layout.
    /// </summary>
    void SaveDefaults()
    {
        m_default_dock_location = DockModeLocation;
        m_default_dock_mode = DockMode;
        m_default_location = Location;
        m_default_size = Size;
        m_default_text = Text;
    }

    /// <summary>
    /// Undoes any docking, moving or caption change made since load. The close handler calls it
    /// before hiding, so the next show starts from the loaded layout.
    /// </summary>
    void SetDefaults()
    {
        DockModeLocation = m_default_dock_location;
        DockMode = m_default_dock_mode;
        Location = m_default_location;
        Size = m_default_size;
        Text = m_default_text;
    }

    /// <summary>
    /// Creates the watcher and row for one service. Calls from another thread are re-run
    /// synchronously on the UI thread through Invoke and return afterwards, so control access below
    /// happens only on the UI thread.
    /// </summary>
    void AddService(ServiceController controller)
    {
        if (InvokeRequired)
        {
            Invoke(new MethodInvoker(delegate
            {
                AddService(controller);
            }));
            return;
        }

        try
        {
            lock (m_item_lock)
            {
                // Duplicate service names return here without a second watcher. This lets
                // LoadListView and the external callbacks report the same service more than once.
                if (m_items.ContainsKey(controller.ServiceName))
                {
                    return;
                }

                WriteLog("Creating ServiceWatcher for \"" + controller.ServiceName + "\"");
                var watcher = new ServiceWatcher(controller);
                // Status changes, a missing service and deletion all route back into this form,
                // which updates or removes the row.
                watcher.StatusChanged += ServiceStatusUpdated;
                watcher.ServiceNotFound += ServiceMarkedForDeletion;
                watcher.ServiceDeleted += ServiceDeleted;

                // Every watcher shares the same two network list views instead of owning its own.
                watcher.SetTcpConnectionListView(listview_tcp_connections);
                watcher.SetListeningPortListView(listview_listening_ports);

                var item = new ServiceListViewItem(listview_services, watcher);
                // The dictionary entry and the list row are added under the same lock.
                // ClearServicesListView and ServiceDeleted rely on the two staying matched.
                m_items[controller.ServiceName] = item;
                listview_services.Items.Add(item);
                // Raised only after the row exists, so a handler can already find the item in the
                // list.
                ServiceCreated?.Invoke(watcher);
                WriteLog("ServiceWatcher created for \"" + watcher.ServiceName + "\"");
            }
        }
        catch (Exception e)
        {
            // Failures are logged and not rethrown, so one bad service does not stop
            // LoadListView's loop.
            WriteError(e);
        }
    }

    /// <summary>
    /// DoubleBuffered is a protected Control property, so it is reached through reflection with
    /// NonPublic and Instance binding. This cuts flicker on the owner-drawn list views that refresh
    /// often.
    /// </summary>
    void EnableDoubleBuffering()
    {
        var property = typeof(ListView).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        property.SetValue(listview_services, true, null);
        property.SetValue(listview_tcp_connections, true, null);
        property.SetValue(listview_listening_ports, true, null);
    }

    /// <summary>
    /// Scans every installed service and adds the ones whose install path passes CheckProcessPath.
    /// Returns true once any service has been handed to AddService, even if AddService then logged
    /// an error. Services already in m_items are skipped, so the Load menu item can rerun it.
    /// </summary>
    bool LoadListView()
    {
        var inserted_items = false;
        ServiceController[] services;
        try
        {
            services = ServiceController.GetServices();
        }
        catch (Exception e)
        {
            // No service control manager to ask (Mono outside Windows): the list stays empty.
            WriteError(e);
            return inserted_items;
        }
        foreach (var service in services)
        {
            if (!m_items.ContainsKey(service.ServiceName))
            {
                var path = LiteInterfaces.ServiceHelper.GetServiceInstallPath(service.ServiceName);
                if (ServiceWatcher.CheckProcessPath(path))
                {
                    AddService(service);
                    inserted_items = true;
                }
                else
                {
                    // A rejected controller is disposed right away because nothing else keeps a
                    // reference to it.
                    service.Dispose();
                }
            }
        }

        return inserted_items;
    }

    /// <summary>
    /// Fits all three list views. Only the services view also changes the form width.
    /// </summary>
    void FitListViewColumns()
    {
        FitListViewColumnsMain(listview_services);
        FitListViewColumns(listview_tcp_connections);
        FitListViewColumns(listview_listening_ports);
    }

    /// <summary>
    /// Runs two passes. It first sizes columns to content and sets the form width to their sum plus
    /// 16. It then sizes them to header text and sets the width again to that sum plus 20, so the
    /// header pass decides the result. Example: headers summing to 700 give a form width of 720.
    /// </summary>
    void FitListViewColumnsMain(ListView listview)
    {
        var width = 0;
        var columns = listview.Columns.Count;
        listview.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        for (var i = 0; i < columns; i++)
        {
            width += listview.Columns[i].Width;
        }

        Width = width + 16;
        listview.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
        width = 0;
        for (var i = 0; i < columns; i++)
        {
            width += listview.Columns[i].Width;
        }

        Width = width + 20;
    }

    /// <summary>
    /// Applies the same content-then-header resizing as FitListViewColumnsMain, but leaves the form
    /// width alone. The columns end up as the header pass sized them.
    /// </summary>
    void FitListViewColumns(ListView listview)
    {
        var width = 0;
        var columns = listview.Columns.Count;
        listview.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        for (var i = 0; i < columns; i++)
        {
            width += listview.Columns[i].Width;
        }

        listview.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
        width = 0;
        for (var i = 0; i < columns; i++)
        {
            width += listview.Columns[i].Width;
        }
    }

    /// <summary>
    /// Called by the Dock submenu handlers. CheckOnClick has already toggled the item, so its
    /// Checked state tells whether docking turns on or off.
    /// </summary>
    void SetDock(ToolStripMenuItem item, DockLocation location)
    {
        DockMode = item.Checked;
        DockModeLocation = location;
        // Unchecks the other Dock entries so at most one position shows as checked. The foreach
        // cast holds because the Dock submenu contains only menu items.
        var parent = item.OwnerItem as ToolStripMenuItem;
        if (parent != null)
        {
            foreach (ToolStripMenuItem menu_item in parent.DropDownItems)
            {
                if (menu_item != item)
                {
                    menu_item.Checked = false;
                }
            }
        }

        // Undocking strips the caption suffix and drops TopMost, but leaves the window where it
        // is.
        if (!DockMode)
        {
            Text = Text.Replace(" [Docked]", string.Empty);
            TopMost = false;
            return;
        }

        // The Contains check keeps a second dock choice from appending the suffix twice.
        if (!Text.Contains("Docked"))
        {
            Text += " [Docked]";
        }

        TopMost = true;
        switch (location)
        {
            // Current Location keeps the window where it is; docking then only means TopMost and
            // the move block in WndProc.
            case DockLocation.OnTheSpot:
                DockMode = item.Checked;
                return;
            case DockLocation.TopLeft:
                Location = new Point(0, 0);
                return;
            case DockLocation.TopRight:
                // Right-aligned corners subtract the window size from the working area. Example: a
                // working-area right edge of 1920 and a width of 878 give x = 1042.
                Location = new Point(Screen.GetWorkingArea(this).Right - this.Size.Width, 0);
                return;
            case DockLocation.BottomRight:
                Location = new Point(Screen.GetWorkingArea(this).Right - this.Size.Width, Screen.GetWorkingArea(this).Bottom - this.Size.Height);
                return;
            case DockLocation.BottomLeft:
                Location = new Point(0, Screen.GetWorkingArea(this).Bottom - this.Size.Height);
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Places the window at a corner without changing DockMode, TopMost or the caption. PreLoad
    /// uses it, and so does the Fit Columns handler after a width change.
    /// </summary>
    void MoveToLocation(DockLocation location)
    {
        switch (location)
        {
            case DockLocation.OnTheSpot:
                return;
            case DockLocation.TopLeft:
                Location = new Point(0, 0);
                return;
            case DockLocation.TopRight:
                Location = new Point(Screen.GetWorkingArea(this).Right - this.Size.Width, 0);
                return;
            case DockLocation.BottomRight:
                Location = new Point(Screen.GetWorkingArea(this).Right - this.Size.Width, Screen.GetWorkingArea(this).Bottom - this.Size.Height);
                return;
            case DockLocation.BottomLeft:
                Location = new Point(0, Screen.GetWorkingArea(this).Bottom - this.Size.Height);
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Installs a fresh sorter and sorts by column index 1 ascending. In the Columns collection
    /// that index is Service Name for the services view and PID for the two network views.
    /// </summary>
    void SetListViewSorter(ListView listview)
    {
        var sorter = new AssistantListViewColumnSorter(listview);
        m_listview_sorters[listview] = sorter;
        listview.ListViewItemSorter = m_listview_sorters[listview];
        // Removing before adding keeps repeated calls from stacking handlers. Two handlers would
        // flip the sort order twice per click and cancel each other out.
        listview.ColumnClick -= listview_ColumnClick;
        listview.ColumnClick += listview_ColumnClick;
        sorter.SortColumn = 1;
        sorter.Order = SortOrder.Ascending;
        listview.Sort();
    }

    /// <summary>
    /// Deletes every file and every subdirectory, recursively, under the current user's temp path.
    /// It runs from Task.Run in the menu handler so the UI stays responsive.
    /// </summary>
    void CleanUpTempFolder()
    {
        try
        {
            var directory = new DirectoryInfo(Path.GetTempPath());
            foreach (var file in directory.GetFiles())
            {
                // Each delete has its own catch, so a locked or protected entry is skipped and the
                // rest are still removed. Only a failure to list the folder is logged.
                try
                {
                    file.Delete();
                }
                catch (Exception)
                {
                }
            }

            foreach (var sub_directory in directory.GetDirectories())
            {
                try
                {
                    sub_directory.Delete(true);
                }
                catch (Exception)
                {
                }
            }
        }
        catch (Exception e)
        {
            WriteError(e);
        }
    }

    /// <summary>
    /// Empties the dictionary and the list together under the item lock so neither holds entries
    /// the other lacks.
    /// </summary>
    void ClearServicesListView()
    {
        try
        {
            lock (m_item_lock)
            {
                m_items.Clear();
                listview_services.Items.Clear();
            }
        }
        catch (Exception e)
        {
            WriteError(e);
        }
    }

    /// <summary>
    /// Clears the connection rows of every watcher still in m_items. With an empty m_items it does
    /// nothing.
    /// </summary>
    void ClearTcpConnectionsListView()
    {
        foreach (var item in m_items)
        {
            item.Value.ServiceWatcher.TcpConnectionCollection.ClearItems();
        }
    }

    void ClearListenersListView()
    {
        foreach (var item in m_items)
        {
            item.Value.ServiceWatcher.ListeningPortCollection.ClearItems();
        }
    }

    /// <summary>
    /// The network collections are cleared first while m_items still holds their watchers. The
    /// finally then empties the service list even if the network clearing threw.
    /// </summary>
    void Clear()
    {
        try
        {
            ClearTcpConnectionsListView();
            ClearListenersListView();
        }
        catch (Exception e)
        {
            WriteError(e);
        }
        finally
        {
            ClearServicesListView();
        }
    }

    /// <summary>
    /// Uninstalls the given items one after another, awaiting each, with the progress bar in
    /// marquee mode. Items not marked Uninstallable are skipped. A failing item is logged and sets
    /// the Attention state, and the loop goes on to the next one.
    /// </summary>
    private async Task UninstallServices(IEnumerable<ServiceListViewItem> items)
    {
        try
        {
            StartMarqueeProgress();
            Program.StartLoadingState();
            foreach (var item in items)
            {
                if (item.ServiceWatcher.Uninstallable)
                {
                    try
                    {
                        WriteLog("Attempting to uninstall service \"" + item.ServiceWatcher.ServiceName + "\"");
                        await item.UninstallServiceAsync();
                    }
                    catch (Exception e)
                    {
                        WriteError(e);
                        Program.UpdateState(Program.State.Attention);
                    }
                    finally
                    {
                        WriteLog("Finished uninstalling service \"" + item.ServiceWatcher.ServiceName + "\"");
                    }
                }
            }

            // If any of the items was a COM server, the watcher stored in ServiceWatcher.OpcEnum
            // is killed; the log line calls this a restart. Any enumerates items a second time, so
            // callers pass materialized lists.
            if (items.Any(i => i.ServiceWatcher.IsComserver)
                && ServiceWatcher.OpcEnum != null)
            {
                WriteLog("Restarting service \"" + ServiceWatcher.OpcEnum.ServiceName + "\"");
                ServiceWatcher.OpcEnum.Kill();
            }
        }
        catch (Exception e)
        {
            WriteError(e);
            Program.UpdateState(Program.State.Attention);
        }
        finally
        {
            // Good is set only when nothing has switched the program to Attention. A state that
            // was already Attention before the call stays that way.
            Program.StopLoadingState();
            StopProgress();
            if (Program.CurrentState != Program.State.Attention)
            {
                Program.UpdateState(Program.State.Good);
            }
        }
    }

    /// <summary>
    /// Marquee style animates with no known total. StopProgress switches back to block style.
    /// </summary>
    private void StartMarqueeProgress()
    {
        progress_bar.Style = ProgressBarStyle.Marquee;
        progress_bar.MarqueeAnimationSpeed = 30;
        progress_bar.Enabled = true;
    }

    /// <summary>
    /// Advances the bar one step; the message is not shown.
    /// </summary>
    private void UpdateProgress(string message)
    {
        progress_bar.Increment(1);
    }

    private void StopProgress()
    {
        progress_bar.Style = ProgressBarStyle.Blocks;
        progress_bar.MarqueeAnimationSpeed = 30;
        progress_bar.Value = 0;
        progress_bar.Enabled = false;
    }

    public async Task UninstallAllServices()
    {
        // ToList takes a snapshot first. ServiceDeleted can remove rows from listview_services
        // between awaits, which would break a live enumeration.
        var items = listview_services.Items.Cast<ServiceListViewItem>().ToList();
        await UninstallServices(items);
    }

    public async Task UninstallService(ServiceToolStripMenuItem item)
    {
        await UninstallServices(new List<ServiceListViewItem> { item.ServiceListViewItem });
    }

    /// <summary>
    /// Looks up the broker entry by its fixed service name, clears its cache, then kills every
    /// listed service, not only the broker. The state is set to Good even when the entry is absent.
    /// </summary>
    public void CleanDataDiode()
    {
        try
        {
            Program.StartLoadingState();
            if (m_items.TryGetValue("OPC Expert MQTT UA Broker", out var item))
            {
                item.ServiceWatcher.CleanUpCache();
                KillAllServices();
            }

            Program.UpdateState(Program.State.Good);
        }
        catch (Exception e)
        {
            WriteError(e);
            Program.UpdateState(Program.State.Attention);
        }
    }

    /// <summary>
    /// Returns true only when the broker entry exists, is a plugin server, has a container with a
    /// non-empty ServiceDirectory, and that directory holds a "Packets" subfolder. For example,
    /// ServiceDirectory "D:\Svc" makes it test "D:\Svc\Packets".
    /// </summary>
    public bool HasDataDiode()
    {
        if (m_items.TryGetValue("OPC Expert MQTT UA Broker", out var item)
            && item.ServiceWatcher.IsPluginServer)
        {
            if (item.ServiceWatcher.PluginServerContainer == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(item.ServiceWatcher.PluginServerContainer.ServiceDirectory))
            {
                return false;
            }

            var expected_directory = Path.Combine(item.ServiceWatcher.PluginServerContainer.ServiceDirectory, "Packets");
            return Directory.Exists(expected_directory);
        }

        return false;
    }

    public void KillAllServices()
    {
        try
        {
            // KillAsync is started for each row and not awaited, so the kills run side by side.
            // The catch sees only exceptions thrown before each call returns its task.
            foreach (var item in listview_services.Items)
            {
                ((ServiceListViewItem)item).ServiceWatcher.KillAsync();
            }
        }
        catch (Exception e)
        {
            WriteError(e);
        }
    }

    /// <summary>
    /// Runs the one-time setup, guarded by Loaded, and is called from the Load handler.
    /// </summary>
    public void PreLoad()
    {
        if (!Loaded)
        {
            Loaded = true;

            // These two bulk-removal entries are hidden, so the Tools menu shows only the
            // Uninstall All Services path.
            uninstallAllServices48ToolStripMenuItem.Visible = false;
            removeAllServicesToolStripMenuItem.Visible = false;

            listview_services.SmallImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
            statusStrip1.ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
            // The image keys are the strings "True" and "False", matching the bool.ToString keys
            // UpdateFirewallStatus assigns: green for on, red for off.
            statusStrip1.ImageList.Images.Add(true.ToString(), Program.GreenCircle);
            statusStrip1.ImageList.Images.Add(false.ToString(), Program.RedCircle);
            // Image index 0 is the collapsed chevron and index 1 the expanded one.
            // listview_services_DrawSubItem picks between them from ExpandedRows.
            listview_services.SmallImageList.Images.Add(Resources.icons8_chevron_right_26);
            listview_services.SmallImageList.Images.Add(Resources.icons8_chevron_down_26);
            // The icon column is found by DisplayIndex 0 because the designer puts it last in
            // Columns but first on screen. Its width is set to the chevron image width.
            for (var i = 0; i < listview_services.Columns.Count; i++)
            {
                if (listview_services.Columns[i].DisplayIndex == 0)
                {
                    listview_services.Columns[i].Width = listview_services.SmallImageList.Images[0].Width;
                }
            }

            EnableDoubleBuffering();
            LoadListView();
            // Fitting before MoveToLocation matters: the top-right x position is computed from the
            // width the fit has just set.
            FitListViewColumnsMain(listview_services);
            SetListViewSorter(listview_services);
            SetListViewSorter(listview_tcp_connections);
            SetListViewSorter(listview_listening_ports);
            MoveToLocation(DockLocation.TopRight);
            // The network pane starts collapsed. The Network Activity menu item opens it and grows
            // the form.
            splitContainer1.Panel2Collapsed = true;
            UpdateFirewallStatus(m_firewall_settings.Enabled());
        }
    }

    /// <summary>
    /// Expects to run on the UI thread, since it writes to controls directly. Network tables are
    /// queried only while the pane is visible and Network Activity is checked.
    /// </summary>
    public void RefreshValues()
    {
        if (listview_listening_ports.Visible && networkActivityToolStripMenuItem.Checked)
        {
            {
                PopulateNetworkListViews(m_iphelper);
            }
        }

        foreach (var pair in m_items)
        {
            var item = pair.Value;
            // Rows that are disposed, whose watcher is disposed, or whose service is being
            // uninstalled are skipped, so a refresh never touches a row on its way out.
            if (item == null
                || item.Disposed
                || item.ServiceWatcher.Disposed
                || item.ServiceWatcher.Uninstalling)
            {
                continue;
            }

            ServiceListViewItem.UpdateProcessColumnsSafe(item);
        }

        // Each profile's settings update or create its status label. See
        // UpdateFirewallStatusLabels.
        var settings = m_firewall_profiles.ReadSettings();

        foreach (var pair in settings)
        {
            UpdateFirewallStatusLabels(pair.Value);
        }
    }

    /// <summary>
    /// Runs the same refresh as RefreshValues, split into BackgroundWorkers.
    /// Background_worker_DoWork picks the work from the argument's type, and each worker disposes
    /// itself on completion.
    /// </summary>
    public void RefreshValuesThreadWorkers()
    {
        if (listview_listening_ports.Visible && networkActivityToolStripMenuItem.Checked)
        {
            var background_worker = new BackgroundWorker();
            background_worker.DoWork += Background_worker_DoWork;
            background_worker.RunWorkerCompleted += Background_worker_RunWorkerCompleted;
            background_worker.RunWorkerAsync(m_iphelper);
        }

        var background_worker_0 = new BackgroundWorker();
        background_worker_0.DoWork += Background_worker_DoWork;
        background_worker_0.RunWorkerCompleted += Background_worker_RunWorkerCompleted;
        background_worker_0.RunWorkerAsync(m_firewall_settings);
        {
            // One worker per service row. Each worker then Invokes that row's own update delegate
            // back on the UI thread.
            foreach (var pair in m_items)
            {
                var background_worker = new BackgroundWorker();
                background_worker.DoWork += Background_worker_DoWork;
                background_worker.RunWorkerCompleted += Background_worker_RunWorkerCompleted;
                background_worker.RunWorkerAsync(pair.Value);
            }
        }
    }

    /// <summary>
    /// Null means the firewall state could not be determined, so both firewall labels are hidden.
    /// Otherwise the image key becomes "True" or "False", matching the keys PreLoad registered;
    /// true shows the green circle and "Firewall ON".
    /// </summary>
    void UpdateFirewallStatus(bool? enabled)
    {
        if (enabled == null)
        {
            toolStripStatusLabel2.Visible = false;
            toolStripStatusLabel2.ImageKey = null;
            tssl_firewall.Visible = false;
        }
        else
        {
            toolStripStatusLabel2.ImageKey = enabled.ToString();
            tssl_firewall.Text = enabled.Value ? "Firewall ON" : "Firewall OFF";
        }
    }

    /// <summary>
    /// The first time a profile appears, it gets a new left-aligned label showing its name, with
    /// the settings object in Tag and "inbound | outbound" policy as the tooltip. Later calls
    /// rewrite icon, Tag and tooltip only when State differs from the stored settings, so a policy
    /// change without a state change keeps the old tooltip.
    /// </summary>
    void UpdateFirewallStatusLabels(LiteInterfaces.FirewallProfiles.Settings setting)
    {
        if (!m_firewall_status_labels.ContainsKey(setting.Profile))
        {
            tssl_firewall.Visible = true;
            m_firewall_status_labels[setting.Profile] = new ToolStripStatusLabel(setting.UserFriendlyName)
            {
                Tag = setting,
                ImageKey = setting.State.ToString(),
                Alignment = ToolStripItemAlignment.Left,
                ToolTipText = string.Format("{0} | {1}", setting.InboundFirewallPolicy, setting.OutboundFirewallPolicy)
            };

            statusStrip1.Items.Add(m_firewall_status_labels[setting.Profile]);
        }

        var old = m_firewall_status_labels[setting.Profile];
        if (old.Tag is LiteInterfaces.FirewallProfiles.Settings current)
        {
            if (current.State != setting.State)
            {
                old.ImageKey = setting.State.ToString();
                old.Tag = setting;
                old.ToolTipText = string.Format("{0} | {1}", setting.InboundFirewallPolicy, setting.OutboundFirewallPolicy);
            }
        }
    }

    /// <summary>
    /// Runs on a worker thread and dispatches on the argument's type. The first match returns, so
    /// each worker does exactly one kind of work.
    /// </summary>
    private void Background_worker_DoWork(object sender, DoWorkEventArgs e)
    {
        var item = e.Argument as ServiceListViewItem;
        if (item != null)
        {
            if (item.Disposed
                || item.ServiceWatcher.Disposed
                || item.ServiceWatcher.Uninstalling)
            {
                return;
            }

            // Invoke blocks this worker until the row update has run on the UI thread.
            Invoke(item.UpdateMethodInvoker);
            return;
        }

        // The whole population runs inside Invoke on the UI thread, because it updates the list
        // views.
        var helper = e.Argument as IPHelperWrapper;
        if (helper != null)
        {
            Invoke(new MethodInvoker(() =>
            {
                PopulateNetworkListViews(helper);
            }));
            return;
        }

        var firewall = e.Argument as LiteInterfaces.FirewallSettings;
        if (firewall != null)
        {
            // The firewall query runs on the worker thread; only the label update is sent to the
            // UI thread.
            var enabled = firewall.Enabled();
            Invoke(new MethodInvoker(() =>
            {
                UpdateFirewallStatus(enabled);
            }));
            return;
        }

        var profiles = e.Argument as LiteInterfaces.FirewallProfiles;
        if (profiles != null)
        {
            var settings = profiles.ReadSettings();

            foreach (var pair in settings)
            {
                UpdateFirewallStatusLabels(pair.Value);
            }
            return;
        }
    }

    /// <summary>
    /// Disposes the finished worker. Exceptions during disposal are ignored.
    /// </summary>
    private void Background_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        try
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            if (bw != null)
            {
                bw?.Dispose();
                bw = null;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Sorts each connection or listener into a watcher's collections. If the owning PID belongs to
    /// a watched process, that watcher takes the entry. Otherwise an entry matching
    /// ListeningPortServices.Instances is passed to that listener's watcher as a client. Afterwards
    /// every collection is refreshed. An exception is logged and ends the pass, so the remaining
    /// items wait for the next refresh.
    /// </summary>
    private void PopulateNetworkListViews(IPHelperWrapper helper)
    {
        try
        {
            foreach (var item in helper.GetAllModules())
            {
                if (ServiceWatcher.ProcessInstances.TryGetValue((int)item.ProcessID, out var watcher))
                {
                    switch (item.ConnectionType)
                    {
                        // A plain TCP connection that matches an entry in
                        // ListeningPortServices.Instances is relabelled as outgoing before it is
                        // stored.
                        case INetworkConnectionType.TcpConnection:
                            if (ListeningPortServices.Instances.TryGetValue(item, out var inner_watcher))
                            {
                                item.SetConnectionType(INetworkConnectionType.TcpOutgoingConnection);
                            }

                            watcher.TcpConnectionCollection.UpdateItem(item);
                            break;
                        case INetworkConnectionType.TcpOutgoingConnection:
                        case INetworkConnectionType.TcpIncomingConnection:
                            watcher.TcpConnectionCollection.UpdateItem(item);
                            break;
                        // Any other type, Unknown included, is treated as a listening port.
                        default:
                        case INetworkConnectionType.Unknown:
                            watcher.ListeningPortCollection.UpdateItem(item);
                            break;
                    }

                    continue;
                }

                // Connections owned by unwatched processes reach a watcher only when they match a
                // listener entry. Unmatched entries and listener types are dropped.
                switch (item.ConnectionType)
                {
                    case INetworkConnectionType.TcpOutgoingConnection:
                    case INetworkConnectionType.TcpIncomingConnection:
                        if (ListeningPortServices.Instances.TryGetValue(item, out ServiceWatcher inner_watcher))
                        {
                            inner_watcher.TcpConnectionCollection.UpdateClient(item);
                        }
                        break;
                    case INetworkConnectionType.TcpConnection:
                        if (ListeningPortServices.Instances.TryGetValue(item, out ServiceWatcher inner_watcher_0))
                        {
                            item.SetConnectionType(INetworkConnectionType.TcpOutgoingConnection);
                            inner_watcher_0.TcpConnectionCollection.UpdateClient(item);
                        }
                        break;
                }
            }

            UpdateTcpConnectionListView();
            UpdatePortListenerListView();
        }
        catch (Exception e)
        {
            WriteError(e);
        }
    }
    #endregion Methods

    #region Service Watcher Delegates

    /// <summary>
    /// Called with a bare service name. If the name is known, it passes on to the watcher overload,
    /// which does the actual removal; otherwise it only logs.
    /// </summary>
    public void ServiceDeleted(string name)
    {
        if (m_items.ContainsKey(name))
        {
            WriteLog("Removing service \"" + name + "\" from collection");
            ServiceDeleted(m_items[name].ServiceWatcher);
        }
        else
        {
            WriteLog("Service \"" + name + "\" already removed");
        }
    }

    #endregion

    #region Global Delegates

    /// <summary>
    /// Entry point for services found outside this form. A controller whose executable path fails
    /// CheckProcessPath is ignored.
    /// </summary>
    public void AddService(ServiceController controller, string executable_path)
    {
        if (ServiceWatcher.CheckProcessPath(executable_path))
        {
            AddService(controller);
        }
    }

    /// <summary>
    /// Called when a process starts. It adds a service only when the path passes CheckProcessPath,
    /// the process is not this program, and the process name is also a service name.
    /// </summary>
    public void AddProcess(int id, string executable_path)
    {
        if (!ServiceWatcher.CheckProcessPath(executable_path))
        {
            return;
        }

        var process = Process.GetProcessById(id);
        if (process == null || Program.CurrentProcess.Id == id)
        {
            return;
        }

        WriteLog("Process created: " + executable_path);
        var controller = new ServiceController(process.ProcessName);
        if (controller == null)
        {
            return;
        }

        // ServiceController does not check the name at construction. Reading ServiceName throws
        // when no such service exists, which ends the call here.
        try
        {
            var name = controller.ServiceName;
        }
        catch (Exception)
        {
            return;
        }

        Invoke(new MethodInvoker(delegate
        {
            AddService(controller);
        }));
    }

    /// <summary>
    /// Scans all processes, disposing each through using. The match is checked by the Process
    /// overload before its instance is disposed. Returns false when no process has the id or when
    /// enumeration fails.
    /// </summary>
    public bool CheckIfChildProcessOfService(int id)
    {
        try
        {
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    if (process.Id == id)
                    {
                        return CheckIfChildProcessOfService(process);
                    }
                }
            }
        }
        catch (Exception e)
        {
            WriteError(e);
        }

        return false;
    }

    /// <summary>
    /// True when the process id is a key of ServiceWatcher.ProcessInstances. This program's own
    /// process and null always give false.
    /// </summary>
    public bool CheckIfChildProcessOfService(Process process)
    {
        if (process == null || Program.CurrentProcess.Id == process.Id)
        {
            return false;
        }

        return ServiceWatcher.ProcessInstances.ContainsKey(process.Id);
    }

    /// <summary>
    /// The enumerated instance is disposed when its using block ends, so a separate instance from
    /// GetProcessById is passed on and kept.
    /// </summary>
    public void AddChildProcess(int id)
    {
        try
        {
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    if (process.Id == id)
                    {
                        AddChildProcess(Process.GetProcessById(process.Id));
                    }
                }
            }
        }
        catch (Exception e)
        {
            WriteError(e);
        }
    }

    /// <summary>
    /// Records the process in its watcher's ChildProcesses under its id, only when that id is
    /// already a key of ServiceWatcher.ProcessInstances. A repeated id replaces the stored
    /// instance.
    /// </summary>
    public void AddChildProcess(Process process)
    {
        if (ServiceWatcher.ProcessInstances.TryGetValue(process.Id, out ServiceWatcher watcher))
        {
            if (process == null)
            {
                return;
            }

            watcher.ChildProcesses[process.Id] = process;
        }
    }

    /// <summary>
    /// Attaches a newly started console process to its parent. A child of this program becomes
    /// ConsoleProcess. A child of a watched service process becomes that watcher's Console, but
    /// only if the watcher has none yet, so the first console wins.
    /// </summary>
    public void CheckConsoleApplication(int parent, int id)
    {
        if (InvokeRequired)
        {
            Invoke(new MethodInvoker(delegate
            {
                CheckConsoleApplication(parent, id);
            }));
            return;
        }

        try
        {
            if (Program.CurrentProcess.Id == parent)
            {
                ConsoleProcess = Process.GetProcessById(id);
            }
            else if (ServiceWatcher.ProcessInstances.TryGetValue(parent, out ServiceWatcher watcher))
            {
                if (watcher.Console == null)
                {
                    watcher.Console = Process.GetProcessById(id);
                }
            }
        }
        catch (Exception e)
        {
            WriteError(e);
        }
    }

    /// <summary>
    /// Handles a service change reported as a management object. The lookup key is the first
    /// non-empty value of Name, DisplayName and Description. For example, an empty Name with
    /// DisplayName "X" looks up "X". A name missing from m_items is ignored.
    /// </summary>
    public void ServiceModification(ManagementBaseObject instance)
    {
        var name = instance.Properties["Name"].Value?.ToString();
        if (string.IsNullOrEmpty(name))
        {
            name = instance.Properties["DisplayName"].Value?.ToString();
        }

        if (string.IsNullOrEmpty(name))
        {
            name = instance.Properties["Description"].Value?.ToString();
        }

        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        if (m_items.TryGetValue(name, out ServiceListViewItem watcher))
        {
            // Column updates touch the list view, so they run on the UI thread through Invoke.
            Invoke(new MethodInvoker(delegate
            {
                watcher.UpdateServiceColumns();
            }));
        }
    }

    #endregion Global Delegates

    #region Events

    protected override void WndProc(ref Message message)
    {
        if (message.Msg == WM_SYSCOMMAND)
        {
            // Windows uses the low four bits of the WM_SYSCOMMAND parameter internally, so they
            // are masked off before comparing with SC_MOVE.
            var command = message.WParam.ToInt32() & 0xFFF0;
            if (DockMode && command == SC_MOVE)
            {
                return;
            }
        }

        base.WndProc(ref message);
    }

    /// <summary>
    /// PreLoad has to run before SaveDefaults, so the saved defaults are the fitted, top-right
    /// placed layout.
    /// </summary>
    private void ServiceAssistantDialog_Load(object sender, EventArgs e)
    {
        PreLoad();
        SaveDefaults();
    }

    /// <summary>
    /// Cancels closing when the reason is an item click, so the drop-down stays open for further
    /// choices.
    /// </summary>
    private void DropDown_Closing(object sender, ToolStripDropDownClosingEventArgs e)
    {
        if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Marshals to the UI thread, updates the row's columns, and on Stopped marks the service's
    /// connections and listeners for deletion and refreshes the panes.
    /// </summary>
    private void ServiceStatusUpdated(ServiceWatcher service, ServiceControllerStatus status)
    {
        if (InvokeRequired)
        {
            Invoke(new MethodInvoker(delegate
            {
                ServiceStatusUpdated(service, status);
            }));
            return;
        }

        WriteLog(string.Format("Service \"{0}\" status changed: {1}", service, status));
        service.ServiceListViewItem.SetColumns(status);
        if (status == ServiceControllerStatus.Stopped)
        {
            RemoveTcpConnectionListView(service);
            RemovePortListenerListView(service);
        }
    }

    /// <summary>
    /// A minimized window is hidden as well, so it leaves the taskbar until it is shown again.
    /// </summary>
    private void ServiceAssistantDialog_Resize(object sender, EventArgs e)
    {
        if (WindowState == FormWindowState.Minimized)
        {
            Hide();
        }
    }

    /// <summary>
    /// Closing is cancelled. The window is minimized, hidden and reset to its saved defaults, so
    /// the same instance and its watchers stay alive to be shown again.
    /// </summary>
    private void ServiceAssistantDialog_FormClosing(object sender, FormClosingEventArgs e)
    {
        WindowState = FormWindowState.Minimized;
        Hide();
        SetDefaults();
        e.Cancel = true;
    }

    private void ServiceAssistantDialog_FormClosed(object sender, FormClosedEventArgs e)
    {
    }

    /// <summary>
    /// Recomputed each time the menu opens. Kill All shows only with at least one entry, and
    /// Uninstall All only when some entry is Uninstallable.
    /// </summary>
    private void toolsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
    {
        killAllServicesToolStripMenuItem1.Visible = m_items.Count != 0;
        uninstallAllServicesToolStripMenuItem.Visible = m_items.Values.Any(i => i.ServiceWatcher.Uninstallable);
    }

    private void cleanUpSystemTrayToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // TryCatch returns false and hands back the exception instead of throwing, so a failure is
        // only logged.
        if (!LiteInterfaces.ExceptionCatcher.TryCatch(new Action(
                () =>
                {
                    LiteInterfaces.Windows.RemovePhantomIcons();
                }), out var ex))
        {
            WriteError(ex);
        }
    }

    private void loadToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Rescans installed services. Entries already listed are skipped by LoadListView.
        LoadListView();
    }

    private void tsmi_webclient_Click_1(object sender, EventArgs e)
    {
        try
        {
            // Each click opens a new non-modal dialog. Errors while creating or showing it are
            // ignored.
            var dialog = new WebApiClientDialog();
            dialog.Icon = Resources.OPCExpertEdit;
            dialog.Show();
        }
        catch (Exception)
        {
        }
    }

    private void endTaskToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // The Tag holds the list that listview_MouseClick stored when the menu was opened. Each
        // context handler below works on that list. Each kill has its own catch, so one failure
        // does not stop the others.
        if (servicesContextMenuStrip1.Tag is IEnumerable<ServiceListViewItem> items)
        {
            foreach (var item in items)
            {
                try
                {
                    if (item.ServiceWatcher.Process != null)
                    {
                        item.ServiceWatcher.Process.Kill();
                    }
                }
                catch (Exception ex)
                {
                    WriteError(ex);
                }
            }
        }
    }

    private void consoleToolStripMenuItem_Click_1(object sender, EventArgs e)
    {
        try
        {
            if (servicesContextMenuStrip1.Tag is IEnumerable<ServiceListViewItem> items)
            {
                foreach (var item in items)
                {
                    item.ServiceWatcher.OpenConsole();
                }
            }
        }
        catch (Exception ex)
        {
            WriteError(ex);
        }
    }

    private void debugToolStripMenuItem_Click(object sender, EventArgs e)
    {
        try
        {
            if (servicesContextMenuStrip1.Tag is IEnumerable<ServiceListViewItem> items)
            {
                foreach (var item in items)
                {
                    item.ServiceWatcher.OpenDebugger();
                }
            }
        }
        catch (Exception ex)
        {
            WriteError(ex);
        }
    }

    /// <summary>
    /// The menu text, set in listview_MouseClick from the service's start type, decides the
    /// direction. Disable then stop, or enable then start, with each call awaited and each item
    /// handled in turn.
    /// </summary>
    private async void disableToolStripMenuItem_Click(object sender, EventArgs e)
    {
        try
        {
            if (servicesContextMenuStrip1.Tag is IEnumerable<ServiceListViewItem> items)
            {
                if (disableToolStripMenuItem.Text == "&Disable")
                {
                    foreach (var item in items)
                    {
                        await item.ServiceWatcher.DisableServiceAsync();
                        await item.ServiceWatcher.StopAsync();
                    }
                }
                else
                {
                    foreach (var item in items)
                    {
                        await item.ServiceWatcher.EnableServiceAsync();
                        await item.ServiceWatcher.StartAsync();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            WriteError(ex);
        }
    }

    private void openFileLocationToolStripMenuItem_Click(object sender, EventArgs e)
    {
        try
        {
            if (servicesContextMenuStrip1.Tag is IEnumerable<ServiceListViewItem> items)
            {
                foreach (var item in items)
                {
                    item.ServiceWatcher.OpenFileLocation();
                }
            }
        }
        catch (Exception ex)
        {
            WriteError(ex);
        }
    }

    /// <summary>
    /// StartAsync, like StopAsync and RestartAsync below, is started and not awaited. The catch
    /// sees only exceptions thrown before the task is returned.
    /// </summary>
    private void startToolStripMenuItem_Click(object sender, EventArgs e)
    {
        try
        {
            if (servicesContextMenuStrip1.Tag is IEnumerable<ServiceListViewItem> items)
            {
                foreach (var item in items)
                {
                    item.ServiceWatcher.StartAsync();
                }
            }
        }
        catch (Exception ex)
        {
            WriteError(ex);
        }
    }

    private void stopToolStripMenuItem_Click(object sender, EventArgs e)
    {
        try
        {
            if (servicesContextMenuStrip1.Tag is IEnumerable<ServiceListViewItem> items)
            {
                foreach (var item in items)
                {
                    item.ServiceWatcher.StopAsync();
                }
            }
        }
        catch (Exception ex)
        {
            WriteError(ex);
        }
    }

    private void restartToolStripMenuItem_Click(object sender, EventArgs e)
    {
        if (servicesContextMenuStrip1.Tag is IEnumerable<ServiceListViewItem> items)
        {
            foreach (var item in items)
            {
                item.ServiceWatcher.RestartAsync();
            }
        }
    }

    private async void uninstallServiceToolStripMenuItem_Click(object sender, EventArgs e)
    {
        if (servicesContextMenuStrip1.Tag is IEnumerable<ServiceListViewItem> items)
        {
            await UninstallServices(items);
        }
    }

    private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
    {
        try
        {
            if (servicesContextMenuStrip1.Tag is IEnumerable<ServiceListViewItem> items)
            {
                foreach (var item in items)
                {
                    // Rows without a running process are skipped, since the properties come from
                    // the process's main module file.
                    if (item.ServiceWatcher.Process != null)
                    {
                        LiteInterfaces.ProcessHelper.ShowFileProperties(item.ServiceWatcher.Process.MainModule.FileName);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            WriteError(ex);
        }
    }

    private void modulesToolStripMenuItem_Click_1(object sender, EventArgs e)
    {
        try
        {
            // The text decides the action: "Show &Modules" expands the rows and "Hide &Modules"
            // collapses them. listview_MouseClick sets the text from ExpandedRows.
            var expand = modulesToolStripMenuItem.Text.Contains("Show");
            if (servicesContextMenuStrip1.Tag is IEnumerable<ServiceListViewItem> items)
            {
                foreach (var item in items)
                {
                    item.ShowDetails(expand);
                }
            }
        }
        catch (Exception ex)
        {
            WriteError(ex);
        }
    }

    private void credentialsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        try
        {
            if (servicesContextMenuStrip1.Tag is IEnumerable<ServiceListViewItem> items)
            {
            }
        }
        catch (Exception ex)
        {
            WriteError(ex);
        }
    }

    private void killAllServicesToolStripMenuItem_Click(object sender, EventArgs e)
    {
        KillAllServices();
    }

    private void killAllServicesToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        KillAllServices();
    }

    private async void uninstallAllServicesToolStripMenuItem_Click(object sender, EventArgs e)
    {
        await UninstallAllServices();
    }

    /// <summary>
    /// Removes each Uninstallable service with ServiceHelper.RemoveService on the thread pool, one
    /// at a time. Unlike UninstallServices, it shows no progress and does not change the program
    /// state. Per-item failures are logged and the loop continues.
    /// </summary>
    private async void uninstallAllServicesToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        try
        {
            var items = listview_services.Items.Cast<ServiceListViewItem>().ToList();
            foreach (var item in items)
            {
                if (item.ServiceWatcher.Uninstallable)
                {
                    try
                    {
                        await Task.Run(() =>
                            {
                                LiteInterfaces.ServiceHelper.RemoveService(item.ServiceWatcher.ServiceName, 5000);
                            });
                    }
                    catch (Exception ex)
                    {
                        WriteError(ex);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Handler for the Remove All Services entry, which PreLoad hides. It shares the bulk removal
    /// above.
    /// </summary>
    private void removeAllServicesToolStripMenuItem_Click(object sender, EventArgs e)
    {
        uninstallAllServicesToolStripMenuItem1_Click(sender, e);
    }

    /// <summary>
    /// Same loop as the removal above, but calls UninstallService48 with a null second argument.
    /// Its menu entry is also hidden by PreLoad.
    /// </summary>
    private async void uninstallAllServices48ToolStripMenuItem_Click(object sender, EventArgs e)
    {
        try
        {
            var items = listview_services.Items.Cast<ServiceListViewItem>().ToList();
            foreach (var item in items)
            {
                if (item.ServiceWatcher.Uninstallable)
                {
                    try
                    {
                        await Task.Run(() =>
                            {
                                LiteInterfaces.ServiceHelper.UninstallService48(item.ServiceWatcher.ServiceName, null);
                            });
                    }
                    catch (Exception ex)
                    {
                        WriteError(ex);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Only one log console is allowed. The entry turns off while ConsoleProcess is set and turns
    /// back on after M_console_Exited clears it.
    /// </summary>
    private void viewToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
    {
        consoleToolStripMenuItem1.Enabled = ConsoleProcess == null;
    }

    private void consoleToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        if (ConsoleProcess == null)
        {
            // The log path is wrapped in quotes so a path with spaces reaches the console as one
            // argument.
            ConsoleProcess = Process.Start(Program.ExtractConsole(), $"\"{Program.LogPath}\"");
            WriteLog($"Console process [ID: {ConsoleProcess.Id}] started");
        }
    }

    /// <summary>
    /// The setter subscribes to Exited only when the new process differs from the current one.
    /// EnableRaisingEvents has to be true, or Exited never fires. Remove-then-add avoids a
    /// duplicate handler.
    /// </summary>
    public Process ConsoleProcess
    {
        get
        {
            return m_console;
        }
        set
        {
            if (value != null
                && m_console != value)
            {
                value.Exited -= M_console_Exited;
                value.Exited += M_console_Exited;
                value.EnableRaisingEvents = true;
            }

            m_console = value;
        }
    }

    /// <summary>
    /// The finally clears ConsoleProcess even if logging or disposal throws, so the View menu can
    /// start a new console.
    /// </summary>
    private void M_console_Exited(object sender, EventArgs e)
    {
        try
        {
            WriteLog($"Console process [ID: {ConsoleProcess.Id}] exited");
            ConsoleProcess.Dispose();
        }
        catch (Exception ex)
        {
            WriteError(ex);
        }
        finally
        {
            ConsoleProcess = null;
        }
    }

    /// <summary>
    /// Reports every console control signal as handled.
    /// </summary>
    private bool M_console_HandlerRoutine(uint i)
    {
        return true;
    }

    private void dockToolStripMenuItem1_Click(object sender, EventArgs e)
    {
    }

    private void currentLocationToolStripMenuItem_Click(object sender, EventArgs e)
    {
        SetDock(sender as ToolStripMenuItem, DockLocation.OnTheSpot);
    }

    private void bottomRightToolStripMenuItem_Click(object sender, EventArgs e)
    {
        SetDock(sender as ToolStripMenuItem, DockLocation.BottomRight);
    }

    private void topLeftToolStripMenuItem_Click(object sender, EventArgs e)
    {
        SetDock(sender as ToolStripMenuItem, DockLocation.TopLeft);
    }

    private void topRightToolStripMenuItem_Click(object sender, EventArgs e)
    {
        SetDock(sender as ToolStripMenuItem, DockLocation.TopRight);
    }

    private void bottomLeftToolStripMenuItem_Click(object sender, EventArgs e)
    {
        SetDock(sender as ToolStripMenuItem, DockLocation.BottomLeft);
    }

    private void cleanUpTempFolderToolStripMenuItem_Click(object sender, EventArgs e)
    {
        Task.Run(new Action(() =>
        {
            CleanUpTempFolder();
        })
        );
    }

    private void currentLocationToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        SetDock(sender as ToolStripMenuItem, DockLocation.OnTheSpot);
    }

    private void topLeftToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        SetDock(sender as ToolStripMenuItem, DockLocation.TopLeft);
    }

    private void topRightToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        SetDock(sender as ToolStripMenuItem, DockLocation.TopRight);
    }

    private void bottomLeftToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        SetDock(sender as ToolStripMenuItem, DockLocation.BottomLeft);
    }

    private void bottomRightToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        SetDock(sender as ToolStripMenuItem, DockLocation.BottomRight);
    }

    /// <summary>
    /// The designer wires these _Click_1 handlers, and the Top Left entry's
    /// testToolStripMenuItem1_Click. Each forwards to the matching *1_Click handler, which calls
    /// SetDock with the corner for that entry.
    /// </summary>
    private void currentLocationToolStripMenuItem1_Click_1(object sender, EventArgs e)
    {
        currentLocationToolStripMenuItem1_Click(sender, e);
    }

    private void testToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        topLeftToolStripMenuItem1_Click(sender, e);
    }

    private void topRightToolStripMenuItem_Click_1(object sender, EventArgs e)
    {
        topRightToolStripMenuItem1_Click(sender, e);
    }

    private void bottomLeftToolStripMenuItem_Click_1(object sender, EventArgs e)
    {
        bottomLeftToolStripMenuItem1_Click(sender, e);
    }

    private void bottomRightToolStripMenuItem_Click_1(object sender, EventArgs e)
    {
        bottomRightToolStripMenuItem1_Click(sender, e);
    }

    /// <summary>
    /// Each Windows menu entry launches one system tool through LiteInterfaces.Windows.Run, chosen
    /// by an Application value.
    /// </summary>
    private void controlPanelToolStripMenuItem_Click(object sender, EventArgs e)
    {
        LiteInterfaces.Windows.Run(LiteInterfaces.Windows.Application.ControlPanel);
    }

    private void commandPromptToolStripMenuItem_Click(object sender, EventArgs e)
    {
        LiteInterfaces.Windows.Run(LiteInterfaces.Windows.Application.CommandPrompt);
    }

    private void dCOMConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
    {
        LiteInterfaces.Windows.Run(LiteInterfaces.Windows.Application.DCOM);
    }

    private void localUsersAndGroupsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        LiteInterfaces.Windows.Run(LiteInterfaces.Windows.Application.LocalUsersAndGroups);
    }

    private void registryEditorToolStripMenuItem_Click(object sender, EventArgs e)
    {
        LiteInterfaces.Windows.Run(LiteInterfaces.Windows.Application.RegistryEditor);
    }

    private void servicesToolStripMenuItem_Click(object sender, EventArgs e)
    {
        LiteInterfaces.Windows.Run(LiteInterfaces.Windows.Application.Services);
    }

    private void showDesktopToolStripMenuItem_Click(object sender, EventArgs e)
    {
        LiteInterfaces.Windows.Run(LiteInterfaces.Windows.Application.ShowDesktop);
    }

    private void taskManagerToolStripMenuItem_Click(object sender, EventArgs e)
    {
        LiteInterfaces.Windows.Run(LiteInterfaces.Windows.Application.TaskManager);
    }

    private void windowsDefenderFirewallToolStripMenuItem_Click(object sender, EventArgs e)
    {
        LiteInterfaces.Windows.Run(LiteInterfaces.Windows.Application.WindowsDefenderFirewall);
    }

    private void fitColumnsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        FitListViewColumns();
    }

    /// <summary>
    /// Fitting changes the form width, so a docked window is placed again at its corner. For
    /// example, docked top-right on a 1920 working area, a width change from 878 to 1000 moves x
    /// from 1042 to 920.
    /// </summary>
    private void fitColumnsToolStripMenuItem_Click_1(object sender, EventArgs e)
    {
        FitListViewColumns();
        if (DockMode)
        {
            MoveToLocation(DockModeLocation);
        }
    }

    private void clearToolStripMenuItem_Click(object sender, EventArgs e)
    {
        Clear();
    }

    private void testToolStripMenuItem_Click(object sender, EventArgs e)
    {
        Program.PopUpMessage("MesessageMessageMessageMessageMessageMessage");
    }

    #endregion Events

    #region Service Watcher Events

    /// <summary>
    /// Only moves the call onto the UI thread. On the UI thread nothing further happens.
    /// </summary>
    private void ServiceMarkedForDeletion(ServiceWatcher service)
    {
        if (InvokeRequired)
        {
            Invoke(new MethodInvoker(delegate
            {
                ServiceMarkedForDeletion(service);
            }));
        }
    }

    /// <summary>
    /// Removes a deleted service: clears its network collections, takes it out of m_items under the
    /// item lock, then removes its row under the list lock. A null watcher is ignored, and errors
    /// are logged.
    /// </summary>
    private void ServiceDeleted(ServiceWatcher service)
    {
        if (InvokeRequired)
        {
            Invoke(new MethodInvoker(delegate
            {
                ServiceDeleted(service);
            }));
            return;
        }

        try
        {
            if (service == null)
            {
                return;
            }

            service.ListeningPortCollection.Clear();
            service.TcpConnectionCollection.Clear();

            lock (m_item_lock)
            {
                if (m_items.ContainsKey(service.ServiceName))
                {
                    m_items.Remove(service.ServiceName);
                    WriteLog("Removed " + typeof(ServiceWatcher).Name + " \"" + service.ServiceName + "\" from global collection");
                }
            }

            lock (m_listview_lock)
            {
                if (service.ServiceListViewItem != null)
                {
                    listview_services.Items.Remove(service.ServiceListViewItem);
                    WriteLog("Removed ListViewItem \"" + service.ServiceName + "\" from global collection");
                }
            }
        }
        catch (Exception e)
        {
            WriteError(e);
        }
    }

    #endregion

    #region ListView

    private void listview_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
            WriteError(ex);
        }
    }

    /// <summary>
    /// A double-click on a single selected service row toggles its detail rows. A detail row is not
    /// a ServiceListViewItem and is ignored.
    /// </summary>
    private void listview_services_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (listview_services.SelectedItems.Count == 1)
        {
            var item = listview_services.FocusedItem as ServiceListViewItem;
            if (item != null)
            {
                item.ShowDetails(!item.ExpandedRows);
            }
        }
    }

    private void listview_MouseClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            if (listview_services.SelectedItems.Count == 1)
            {
                var item = listview_services.FocusedItem as ServiceListViewItem;
                if (item != null)
                {
                    // On a left click, only a click inside the icon column's bounds toggles the
                    // detail rows, so clicks elsewhere on the row just select it.
                    if (item.IconColumn.Bounds.Contains(e.Location))
                    {
                        item.ShowDetails(!item.ExpandedRows);
                        return;
                    }
                }
            }
        }
        else if (e.Button == MouseButtons.Right
            && listview_services.SelectedItems.Count == 1)
        {
            var service_item = listview_services.FocusedItem as ServiceListViewItem;
            if (service_item != null)
            {
                // Everything is shown and enabled first and then narrowed for this service. Values
                // from the previous opening therefore do not carry over.
                servicesContextMenuStrip1.ShowAllItems(true);
                servicesContextMenuStrip1.EnableAllItems(true);
                var has_process = service_item.ServiceWatcher.Process != null;
                endTaskToolStripMenuItem.Enabled = has_process;
                consoleToolStripMenuItem.Enabled = consoleToolStripMenuItem.Visible = service_item.ServiceWatcher.IsPluginServer;
                // Debug shows only when the service has a process and the just-in-time debugger
                // exists.
                debugToolStripMenuItem.Enabled = debugToolStripMenuItem.Visible = has_process && ServiceWatcher.VsJitDebuggerExists();
                openFileLocationToolStripMenuItem.Enabled = has_process;
                propertiesToolStripMenuItem.Enabled = has_process;
                // Start is enabled for any status other than Running. Stop and Restart are enabled
                // only while Running.
                startToolStripMenuItem.Enabled = service_item.ServiceWatcher.ServiceStatus != ServiceControllerStatus.Running;
                stopToolStripMenuItem.Enabled = service_item.ServiceWatcher.ServiceStatus == ServiceControllerStatus.Running;
                restartToolStripMenuItem.Enabled = service_item.ServiceWatcher.ServiceStatus == ServiceControllerStatus.Running;
                servicesContextMenuStrip1.Tag = new List<ServiceListViewItem> { service_item };
                disableToolStripMenuItem.Text = service_item.ServiceWatcher.Controller.StartType == ServiceStartMode.Disabled ? "&Enable" : "&Disable";

                if (has_process)
                {
                    modulesToolStripMenuItem.Enabled = true;
                    modulesToolStripMenuItem.Visible = true;
                    modulesToolStripMenuItem.Text = service_item.ExpandedRows ? "Hide &Modules" : "Show &Modules";
                }
                else
                {
                    modulesToolStripMenuItem.Enabled = false;
                    modulesToolStripMenuItem.Visible = false;
                }

                // The menu opens only when the click falls inside the row, so right-clicking empty
                // space shows nothing.
                if (service_item.Bounds.Contains(e.Location))
                {
                    servicesContextMenuStrip1.Show(Cursor.Position);
                }

                return;
            }

            // A detail row offers only Hide Modules. The Tag holds its parent service item, so the
            // modules handler collapses the parent.
            var details_item = listview_services.FocusedItem as DetailsListViewItem;
            if (details_item != null)
            {
                servicesContextMenuStrip1.ShowAllItems(false);
                servicesContextMenuStrip1.EnableAllItems(false);
                modulesToolStripMenuItem.Enabled = true;
                modulesToolStripMenuItem.Visible = true;
                modulesToolStripMenuItem.Text = "Hide &Modules";
                servicesContextMenuStrip1.Tag = new List<ServiceListViewItem> { (ServiceListViewItem)details_item.Parent };
                if (details_item.Bounds.Contains(e.Location))
                {
                    servicesContextMenuStrip1.Show(Cursor.Position);
                }
            }
        }
    }

    /// <summary>
    /// Clicking the current sort column flips the order, and clicking another column sorts it
    /// ascending. Example: sorted by 1 ascending, a click on 1 gives descending, then a click on 3
    /// gives column 3 ascending.
    /// </summary>
    private void listview_ColumnClick(object sender, ColumnClickEventArgs e)
    {
        var listview = sender as ListView;
        if (listview != null
            && m_listview_sorters.TryGetValue(listview, out AssistantListViewColumnSorter sorter))
        {
            if (e.Column == sorter.SortColumn)
            {
                if (sorter.Order == SortOrder.Ascending)
                {
                    sorter.Order = SortOrder.Descending;
                }
                else
                {
                    sorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                sorter.SortColumn = e.Column;
                sorter.Order = SortOrder.Ascending;
            }

            listview.Sort();
        }
    }

    private void listview_SelectedIndexChanged(object sender, EventArgs e)
    {

    }

    private void listview_MouseUp(object sender, MouseEventArgs e)
    {

    }

    /// <summary>
    /// The icon column (display index 0) cannot be resized. The change is cancelled and its width
    /// kept.
    /// </summary>
    private void listview_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
    {
        var listview = sender as ListView;
        if (listview != null
            && listview.Columns[e.ColumnIndex].DisplayIndex == 0)
        {
            e.Cancel = true;
            e.NewWidth = listview.Columns[e.ColumnIndex].Width;
        }
    }

    /// <summary>
    /// Custom header painting applies only when GridLines is on; otherwise default drawing is used.
    /// The three header handlers differ only in fill brush: MenuBar here, Menu and Control in the
    /// network views.
    /// </summary>
    private void listview_services_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
    {
        var listview = sender as ListView;
        if (listview != null
            && listview.GridLines)
        {
            e.Graphics.FillRectangle(SystemBrushes.MenuBar, e.Bounds);
            e.Graphics.DrawRectangle(SystemPens.GradientInactiveCaption, new Rectangle(e.Bounds.X, 0, e.Bounds.Width, e.Bounds.Height));
            var text = listview.Columns[e.ColumnIndex].Text;
            TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            TextRenderer.DrawText(e.Graphics, text, listview.Font, e.Bounds, Color.Black, flags);
        }
        else
        {
            e.DrawDefault = true;
        }
    }

    /// <summary>
    /// Detail rows are drawn by hand as one band across the item's width with the text. A rule is
    /// drawn above the first sub-row and below the last one, framing the group. With a single
    /// sub-row only the top rule is drawn, because the first test matches first.
    /// </summary>
    private void listview_services_DrawItem(object sender, DrawListViewItemEventArgs e)
    {
        var sub_item = e.Item as DetailsListViewItem;
        if (sub_item != null)
        {
            var rect = new Rectangle();
            rect.X = e.Item.Bounds.X;
            rect.Y = e.Bounds.Y;
            rect.Height = e.Bounds.Height;
            // The rectangle starts at width 0, so += simply sets it to the item's width.
            rect.Width += e.Item.Bounds.Width;
            e.Graphics.FillRectangle(SystemBrushes.MenuBar, rect);
            TextFormatFlags flags = TextFormatFlags.VerticalCenter;
            TextRenderer.DrawText(e.Graphics, e.Item.Text, e.Item.ListView.Font, rect, Color.Black, flags);
            if (sub_item.Parent.SubRows[0] == sub_item)
            {
                e.Graphics.DrawLine(SystemPens.ControlDark, new Point(e.Bounds.X, e.Bounds.Y), new Point(e.Bounds.X + e.Bounds.Width, e.Bounds.Y));
            }
            else if (sub_item.Parent.SubRows.Last() == sub_item)
            {
                e.Graphics.DrawLine(SystemPens.ControlDark, new Point(e.Bounds.X, e.Bounds.Y + e.Bounds.Height), new Point(e.Bounds.X + e.Bounds.Width, e.Bounds.Y + e.Bounds.Height));
            }
        }
        else
        {
            e.DrawDefault = true;
        }
    }

    private void listview_services_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
    {
        var sub_item = e.Item as DetailsListViewItem;
        if (sub_item != null)
        {
            // Detail rows skip sub-item drawing, because DrawItem has already painted the whole
            // band.
            e.DrawDefault = false;
            return;
        }

        var service_item = e.Item as ServiceListViewItem;
        if (service_item != null)
        {
            // Only service rows with a process get a chevron in the icon column: right when
            // collapsed, down when expanded, over a highlight fill when focused. All other cells
            // use default drawing.
            if (service_item.ServiceWatcher.Process != null
            && e.Item.ListView.Columns[e.ColumnIndex].DisplayIndex == 0)
            {
                if (e.Item.ListView.SelectedItems.Count > 0
                    && e.ItemState.HasFlag(ListViewItemStates.Focused))
                {
                    e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
                }

                var image = e.Item.ListView.SmallImageList.Images[service_item.ExpandedRows ? 1 : 0];
                e.Graphics.DrawImage(image, new Rectangle(e.Bounds.Location, e.Item.ListView.SmallImageList.ImageSize));
            }
            else
            {
                e.DrawDefault = true;
            }
        }
        else
        {
            e.DrawDefault = true;
        }
    }

    /// <summary>
    /// Opening the pane grows the form by the pane's height, so the service list keeps its size.
    /// Closing subtracts the height first, because it has to be read while the pane is still shown.
    /// </summary>
    private void networkActivityToolStripMenuItem_Click(object sender, EventArgs e)
    {
        if (splitContainer1.Panel2Collapsed)
        {
            splitContainer1.Panel2Collapsed = !splitContainer1.Panel2Collapsed;
            var width_new = splitContainer1.Panel2.Height;
            Height += width_new;
        }
        else
        {
            var width_new = splitContainer1.Panel2.Height;
            Height -= width_new;
            splitContainer1.Panel2Collapsed = !splitContainer1.Panel2Collapsed;
        }
    }

    private void listview_tcp_connections_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
    {
        var listview = sender as ListView;
        if (listview != null
            && listview.GridLines)
        {
            e.Graphics.FillRectangle(SystemBrushes.Menu, e.Bounds);
            e.Graphics.DrawRectangle(SystemPens.GradientInactiveCaption, new Rectangle(e.Bounds.X, 0, e.Bounds.Width, e.Bounds.Height));
            var text = listview.Columns[e.ColumnIndex].Text;
            TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            TextRenderer.DrawText(e.Graphics, text, listview.Font, e.Bounds, Color.Black, flags);
        }
        else
        {
            e.DrawDefault = true;
        }
    }

    private void listview_tcp_connections_DrawItem(object sender, DrawListViewItemEventArgs e)
    {
        e.DrawDefault = true;
    }

    private void listview_tcp_connections_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
    {
        e.DrawDefault = true;
    }

    /// <summary>
    /// Right-clicking anywhere in the view opens its Clear menu, whether or not a row is under the
    /// cursor.
    /// </summary>
    private void listview_tcp_connections_MouseClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            connectionsContextMenuStrip1.Show(Cursor.Position);
        }
    }

    private void clearToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        ClearTcpConnectionsListView();
    }

    /// <summary>
    /// Marks every connection of the stopped service for deletion, then refreshes all watchers'
    /// collections so they can act on the marks.
    /// </summary>
    void RemoveTcpConnectionListView(ServiceWatcher service)
    {
        foreach (var pair in service.ListeningPortCollection.ServiceWatcher.TcpConnectionCollection)
        {
            pair.Value.MarkedForDeletion = true;
        }

        UpdateTcpConnectionListView();
    }

    /// <summary>
    /// Refreshes every watcher's connection collection. Errors go to the log, not the error output.
    /// </summary>
    void UpdateTcpConnectionListView()
    {
        try
        {
            foreach (var pair in m_items)
            {
                pair.Value.ServiceWatcher.TcpConnectionCollection.RefreshItems();
            }
        }
        catch (Exception e)
        {
            WriteLog(e);
        }
    }

    private void listview_listening_ports_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
    {
        var listview = sender as ListView;
        if (listview != null
            && listview.GridLines)
        {
            e.Graphics.FillRectangle(SystemBrushes.Control, e.Bounds);
            e.Graphics.DrawRectangle(SystemPens.GradientInactiveCaption, new Rectangle(e.Bounds.X, 0, e.Bounds.Width, e.Bounds.Height));
            var text = listview.Columns[e.ColumnIndex].Text;
            TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            TextRenderer.DrawText(e.Graphics, text, listview.Font, e.Bounds, Color.Black, flags);
        }
        else
        {
            e.DrawDefault = true;
        }
    }

    private void listview_listening_ports_DrawItem(object sender, DrawListViewItemEventArgs e)
    {
        e.DrawDefault = true;
    }

    private void listview_listening_ports_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
    {
        e.DrawDefault = true;
    }

    private void listview_listening_ports_MouseClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            listeningContextMenuStrip1.Show(Cursor.Position);
        }
    }

    private void clearToolStripMenuItem2_Click(object sender, EventArgs e)
    {
        ClearListenersListView();
    }

    /// <summary>
    /// Marks every listening port of the stopped service for deletion, then refreshes all listener
    /// collections.
    /// </summary>
    void RemovePortListenerListView(ServiceWatcher service)
    {
        foreach (var pair in service.ListeningPortCollection.ServiceWatcher.ListeningPortCollection)
        {
            pair.Value.MarkedForDeletion = true;
        }

        UpdatePortListenerListView();
    }

    void UpdatePortListenerListView()
    {
        try
        {
            foreach (var pair in m_items)
            {
                pair.Value.ServiceWatcher.ListeningPortCollection.RefreshItems();
            }
        }
        catch (Exception e)
        {
            WriteLog(e);
        }
    }
    #endregion ListView

    #region Delegates

    /// <summary>
    /// Returns the live dictionary the form itself changes, not a copy, so callers see later
    /// additions and removals.
    /// </summary>
    public Dictionary<string, ServiceListViewItem> ServiceItems
    {
        get
        {
            return m_items;
        }
    }
    #endregion

    /// <summary>
    /// Corner choices for SetDock and MoveToLocation. OnTheSpot keeps the current position.
    /// </summary>
    public enum DockLocation
    {
        OnTheSpot = 0,
        TopRight = 1,
        BottomRight = 2,
        TopLeft = 3,
        BottomLeft = 4,
    }
}
}
