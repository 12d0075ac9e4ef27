/*
 * Shows one Windows service, watched by a ServiceWatcher, as a ListView row. The constructor
 * builds the row's sub-item columns, links the watcher back to the row, and fills the columns from
 * the service's current status. SetColumns handles status changes. It rewrites the status column
 * only when the status differs from the last one seen, and it refreshes the process columns on
 * every call, but it looks up the process by PID again only after a change. ShowDetails inserts
 * child rows under the row, one per module loaded by the service's process, and later removes
 * them. Icons are extracted once per path and stored in the owner ListView's small image list.
 */
using OPC_Expert_Service_Assistant.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using Win32_Process_Data = System.Management.ManagementObject;

namespace OPC_Expert_Service_Assistant
{
    public class ServiceListViewItem : ListViewItem, IDisposable, IDetailsListViewParent
    {

        #region Public Autoproperties

        public ServiceWatcher ServiceWatcher { get; private set; }

        public ListView OwnerListView { get; private set; }

        /// <summary>
        /// CreateDetailRows replaces this list each time details are shown, and ShowDetails(false)
        /// removes whichever rows the list holds at that moment.
        /// </summary>
        public List<DetailsListViewItem> SubRows { get; set; } = new List<DetailsListViewItem>();

        public bool ExpandedRows { get; set; }

        /// <summary>
        /// Only reports the flag set by Dispose, which releases nothing else.
        /// </summary>
        public bool Disposed => m_disposed;

        public MethodInvoker UpdateMethodInvoker = null;

        public ListViewItem.ListViewSubItem IconColumn => m_icon_column;

        #endregion

        #region Constructor

        public ServiceListViewItem(ListView listview, ServiceWatcher watcher) {

            OwnerListView = listview;
            ServiceWatcher = watcher;
            // Back-reference so the watcher can reach the row that displays it.
            ServiceWatcher.ServiceListViewItem = this;

            // Must be false for the per-sub-item ForeColor and BackColor set in
            // SetServiceStatusColumn to show; when it is true, the item's own style is used for
            // every sub-item.
            UseItemStyleForSubItems = false;

            //
            // m_service_name_column
            //

            m_service_name_column = new ListViewSubItem(
                owner: this,
                text: watcher.ServiceName
            );

            //
            // m_service_status_column
            //

            m_service_status_column = new ListViewSubItem(
                owner: this,
                text: string.Empty
            );

            //
            // m_service_startup_type_column
            //

            m_service_startup_type_column = new ListViewSubItem(
                owner: this,
                text: watcher.Controller.StartType.ToString()
            );

            //
            // m_process_id_column
            //

            m_process_id_column = new ListViewSubItem(
                owner: this,
                text: string.Empty
            );

            //
            // m_process_status_column
            //

            m_process_status_column = new ListViewSubItem(
                owner: this,
                text: string.Empty
            );

            //
            // m_process_username_column
            //

            m_process_username_column = new ListViewSubItem(
               owner: this,
               text: string.Empty
            );

            //
            // m_process_cpu_column
            //

            m_process_cpu_column = new ListViewSubItem(
                owner: this,
                text: string.Empty
            );

            //
            // m_process_threads_column
            //

            m_process_threads_column = new ListViewSubItem(
               owner: this,
               text: string.Empty
            );

            //
            // m_process_run_time_column
            //

            m_process_run_time_column = new ListViewSubItem(
                owner: this,
                text: string.Empty
            );

            //
            // m_icon_column
            //

            m_icon_column = new ListViewSubItem();

            //
            // Columns
            //

        
            SubItems.Add(m_service_name_column);
            // These are appended after the item's built-in first column (this.Text), which holds
            // the process executable's file name. The order of the Add calls sets which ListView
            // column each sub-item appears in.
            SubItems.Add(m_service_status_column);
            SubItems.Add(m_service_startup_type_column);
            SubItems.Add(m_process_id_column);
            SubItems.Add(m_process_status_column);
            SubItems.Add(m_process_username_column);
            SubItems.Add(m_process_cpu_column);
            SubItems.Add(m_process_threads_column);
            SubItems.Add(m_process_run_time_column);
            SubItems.Add(m_icon_column);

            //
            // Set Icon Column
            //

            SetIconColumn(watcher.ExecutablePath);

            // m_previous_status starts as ContinuePending, so this first call counts as a change
            // unless the service is in that exact state.
            SetColumns(watcher.ServiceStatus);

            // Wraps the error-handling static update so callers get a parameterless delegate for
            // refreshing the process columns.
            UpdateMethodInvoker = delegate {
                UpdateProcessColumnsSafe(this);
            };
        }

        #endregion

        /// <summary>
        /// Compares against the last status this row saw, not the watcher's previous status. For
        /// example, Running followed by Running gives change = false, so only the variable process
        /// columns are refreshed.
        /// </summary>
        public void SetColumns(ServiceControllerStatus status) {

            bool change = m_previous_status != status;

            if (status == ServiceControllerStatus.Stopped) {
                // Dropping the process reference on Stopped means later updates and the menu's
                // "Not Running" state see no process.
                ServiceWatcher.Process = null;
            }

            if (change) {
                m_previous_status = status;
                SetServiceStatusColumn(status);
            }

            // Runs even when the status is unchanged; the change flag only decides whether the PID
            // is looked up again and the constant columns are rewritten.
            SetProcessColumns(status, change);
        }

        /// <summary>
        /// Reads the watcher's current status itself and never rewrites the constant columns.
        /// Pending or paused states leave all columns untouched.
        /// </summary>
        public void UpdateProcessColumns() {

            if (ServiceWatcher.Controller == null || ServiceWatcher.Disposed)
                return;

            if (this.ServiceWatcher.ServiceStatus == ServiceControllerStatus.Stopped) {
                ClearProcessColumns();
                return;
            }

            if (this.ServiceWatcher.ServiceStatus == ServiceControllerStatus.Running) {
                SetProcessColumns(ServiceWatcher.Process, false);
                return;
            }

        }

        public void UpdateServiceColumns() {
            // Reloads the controller's cached data before reading StartType; otherwise the value
            // from construction time would be shown.
            ServiceWatcher.Controller.Refresh();
            m_service_startup_type_column.Text = ServiceWatcher.Controller.StartType.ToString();
        }

        public async Task UninstallServiceAsync() {
            // Runs the uninstall on a thread-pool thread so the caller's thread is not blocked.
            await Task.Run(() => { UninstallService(); });
        }
        
        public void UninstallService() {
            ServiceWatcher.Uninstall();
        }

        /// <summary>
        /// Inserts at Index + 1 + i, so the sorted detail rows follow the item directly; for
        /// example, an item at index 4 with three modules gets rows at 5, 6 and 7. If there is no
        /// process, SubRows keeps its previous contents, yet ExpandedRows is still set.
        /// </summary>
        public void ShowDetails(bool show) {

            if (show) {

                CreateDetailRows();

                for (int i = 0; i < SubRows.Count; i++) {
                    this.ListView.Items.Insert(this.Index + 1 + i, SubRows[i]);
                }

                ExpandedRows = true;

                return;
            }


            // Remove Sub Rows

            for (int i = SubRows.Count - 1; i >= 0; i--) {
                // Rows are removed by reference, so the shifting indices during removal do not
                // matter.
                this.ListView.Items.Remove(SubRows[i]);
            }

            ExpandedRows = false;
        }

        private void CreateDetailRows() {

            if (ServiceWatcher.Process != null) {

                // Refresh is needed so that Modules reflects the process's current state and not a
                // cached snapshot.
                ServiceWatcher.Process.Refresh();

                SubRows = new List<DetailsListViewItem>();

                foreach (var v in ServiceWatcher.Process.Modules.Cast<System.Diagnostics.ProcessModule>()) {
                    SubRows.Add(item: new DetailsListViewItem(this, v.FileName));
                }

                // Sorted by item text so that the order of the inserted rows is stable.
                SubRows = SubRows.OrderBy(i => i.Text).ToList();

            }

        }

        /// <summary>
        /// Text values for the process status column; which one is used depends on the watcher's
        /// PreviousServiceStatus.
        /// </summary>
        public struct ProcessStatus {
            public const string Running = "Running";
            public const string Suspended = "Suspended";
        }

        #region Column Text

        private void SetServiceStatusColumn(ServiceControllerStatus status) {

            // Colors and display text all come from the watcher, so this row holds no mapping from
            // status to appearance.
            m_service_status_column.ForeColor = ServiceWatcher.GetStatusForeColor(status);
            m_service_status_column.BackColor = ServiceWatcher.GetStatusBackColor(status);
            m_service_status_column.Text = ServiceWatcher.GetUserfriendlyStatus(status);
        }

        /// <summary>
        /// Only Stopped and Running are handled; in any other status the process columns keep their
        /// last values.
        /// </summary>
        private void SetProcessColumns(ServiceControllerStatus status, bool change) { 

            switch (status) {

                case ServiceControllerStatus.Stopped:
                    ClearProcessColumns();
                    break;

                case ServiceControllerStatus.Running:
                    SetProcessRunning(change);
                    break;
            }
        }

        private void SetProcessRunning(bool changed) {

            var change = changed;

            if (changed) {
                // A PID of zero or less means no process is available yet, and the columns are
                // left as they are.
                int pid = ServiceWatcher.GetProcessID();

                if (pid <= 0)
                    return;

                // A status change counts as a new process only if no process is held or the PID
                // differs. For example, going from StartPending to Running with PID 1234 already
                // held keeps the constant columns unchanged.
                change = ServiceWatcher.Process == null || ServiceWatcher.Process.Id != pid;

                if (change) {
                    ServiceWatcher.Process = System.Diagnostics.Process.GetProcessById(pid);
                }
            }

            SetProcessColumns(ServiceWatcher.Process, change);
        }

        /// <summary>
        /// The constant flag controls the columns that stay fixed for the life of a process: ID,
        /// executable name, owner and icon. The remaining columns are recomputed on every call.
        /// </summary>
        private void SetProcessColumns(System.Diagnostics.Process process, bool constant) {

            if (process == null)
                return;

            // Refresh

            process.Refresh();

           // Updated constant columns if necessary

            if (constant) {

                m_process_id_column.Text = process.Id.ToString();
                m_process_id_column.Tag = process.Id;
                this.Text = Path.GetFileName(process.MainModule.FileName);
                m_process_username_column.Text = GetProcessOwner(process.Id);

                // An ImageIndex below 0 means either no icon was set when the row was built or
                // ClearProcessColumns reset it, so the icon is taken from the running executable.
                if (this.ImageIndex < 0) {
                    SetIconColumn(process.MainModule.FileName);
                }
            }

            // Variable Columns

            if (ServiceWatcher.PreviousServiceStatus == ServiceControllerStatus.Running) {
                if (m_process_status_column.Text != ProcessStatus.Running) {
                    m_process_status_column.Text = ProcessStatus.Running;
                }
            }
            else {
                // Any previous status other than Running, including pending states, shows as
                // Suspended.
                m_process_status_column.Text = ProcessStatus.Suspended;
            }

            m_process_cpu_column.Text = ServiceWatcher.ProcessCpuUsage();
            m_process_threads_column.Text = process.Threads.Count.ToString();
            // Formats the elapsed TimeSpan as days:hours:minutes:seconds; for example, 1 day, 2 h,
            // 3 min and 4 s gives "01:02:03:04".
            m_process_run_time_column.Text = string.Format(@"{0:dd\:hh\:mm\:ss}", DateTime.Now - process.StartTime);

        }

        private void ClearProcessColumns() {
            this.Text = string.Empty;
            m_process_id_column.Text = string.Empty;
            m_process_status_column.Text = string.Empty;
            m_process_username_column.Text = string.Empty;
            m_process_cpu_column.Text = string.Empty;
            m_process_threads_column.Text = string.Empty;
            m_process_run_time_column.Text = string.Empty;
            // Resetting ImageIndex lets the next constant update set the icon again.
            this.ImageIndex = -1;
        }

        /// <summary>
        /// A missing or empty path returns after the image list exists but without changing
        /// ImageIndex. Because the cache is per row while the image list is shared, two rows with
        /// the same path each add their own copy of the icon. If extraction fails, the path stays
        /// uncached and is tried again on the next call.
        /// </summary>
        private void SetIconColumn(string path) {

            //
            // Set default image's
            //

            OwnerListView.SmallImageList = OwnerListView.SmallImageList ?? new ImageList() { ColorDepth = ColorDepth.Depth32Bit };
            path = LiteInterfaces.ComServerHelper.TrimMimicExecutablePath(path);

            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return;

            if (!m_icons.ContainsKey(path)) {

                try {
                    // Extract Icon

                    var icon = System.Drawing.Icon.ExtractAssociatedIcon(path);

                    OwnerListView.SmallImageList.Images.Add(icon);
                    // The new image is always last in the list, so its index is Count - 1.
                    m_icons[path] = OwnerListView.SmallImageList.Images.Count - 1;
                    this.ServiceWatcher.Icon = icon;
                }
                catch (Exception) { }
            }

            if (m_icons.TryGetValue(path, out int index)) {
                this.ImageIndex = index;
            }
        }

        #endregion Column Text

        /// <summary>
        /// The value 0 is handled separately because Log(0) is negative infinity. For 1536: i = 1
        /// and 1536/1024 = 1.5, giving "1.5 KB". For 1048000: i = 1 gives 1023.4, which rounds to
        /// 1000 or more, so it moves to MB and gives "1.0 MB".
        /// </summary>
        private static string SizeSuffix(long value, int decimalPlaces = 1) {

            if (value == 0)
                return String.Format("{0:n" + decimalPlaces + "} bytes", 0);

            int i = (int)Math.Log((double)value, 1024);
            decimal dValue = (decimal)value / (1L << (i * 10));
            if (Math.Round(dValue, decimalPlaces) >= 1000) {
                i += 1;
                dValue /= 1024;
            }
            return String.Format("{0:n" + decimalPlaces + "} {1}", dValue, SizeSuffixes[i]);
        }

        /// <summary>
        /// Queries WMI Win32_Process for the PID and calls GetOwner, which returns 0 on success and
        /// writes the user name into element 0 and the domain into element 1. Only the user name is
        /// returned; an empty string means there was no match or the call failed.
        /// </summary>
        private static string GetProcessOwner(int id) {

            using (var q = new System.Management.ManagementObjectSearcher("Select * From Win32_Process Where ProcessID = " + id)) {

                using (var col = q.Get()) {

                    // Iterate Collection

                    foreach (var d in col) {

                        if (d is Win32_Process_Data process) {

                            // Run method
                            string[] argList = new string[] { string.Empty, string.Empty };

                            Win32_Process_Data p = process;
                            string methodName = "GetOwner";
                            object[] methodParams = argList;

                            // InvokeMethod writes the out parameters back into the array that was
                            // passed in, which is why argList is read afterwards.
                            var returnValue = Convert.ToInt32(p.InvokeMethod(methodName, methodParams));

                            if (returnValue == 0) {
                                return argList[0];
                            }

                        }

                    }

                    return string.Empty;
                }

            }

        }

        private static readonly string[] SizeSuffixes
                   = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        /// <summary>
        /// ObjectDisposedException is swallowed silently; any other exception is passed to the
        /// watcher's WriteError and is not rethrown.
        /// </summary>
        static public void UpdateProcessColumnsSafe(ServiceListViewItem item) {
            try {
                item.UpdateProcessColumns();
            }
            catch (ObjectDisposedException) { return; } // Ignore
            catch (Exception e) {
                item.ServiceWatcher.WriteError(e);
            }
        }

        /// <summary>
        /// Only marks the row as disposed; the sub-items, cached icons and watcher link are left
        /// unchanged.
        /// </summary>
        public void Dispose() {
            m_disposed = true;
            GC.SuppressFinalize(this);
        }

        #region Private Members

        /// <summary>
        /// Sentinel starting value that is unlikely to match a real status on the first SetColumns
        /// call.
        /// </summary>
        private ServiceControllerStatus m_previous_status = ServiceControllerStatus.ContinuePending;

        private bool m_disposed = false;

        /// <summary>
        /// Maps an executable path to its image index in the owner ListView's SmallImageList.
        /// </summary>
        private Dictionary<string, int> m_icons = new Dictionary<string, int>();

        private List<ListViewItem> m_sub_lvi = new List<ListViewItem>();

        private ListViewItem.ListViewSubItem m_service_name_column;
        private ListViewItem.ListViewSubItem m_service_status_column;
        private ListViewItem.ListViewSubItem m_service_startup_type_column;
        private ListViewItem.ListViewSubItem m_process_id_column;
        private ListViewItem.ListViewSubItem m_process_status_column;
        private ListViewItem.ListViewSubItem m_process_username_column;
        private ListViewItem.ListViewSubItem m_process_cpu_column;
        private ListViewItem.ListViewSubItem m_process_memory_active_column;
        private ListViewItem.ListViewSubItem m_process_memory_peak_column;
        private ListViewItem.ListViewSubItem m_process_threads_column;
        private ListViewItem.ListViewSubItem m_process_run_time_column;
        private ListViewItem.ListViewSubItem m_icon_column;

        #endregion

    }
}
