using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Debugging;
using Resources;
using Resources.InterProcess;

namespace OPCExpert
{
    /// <summary>
    /// Handlers of the main window itself (load, show, close, keys, drag and drop over the form),
    /// its timers and the focus of the two trees.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Form

        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                LogTrace.WriteInfo("Main window is loading");

                // Window size, position and splitters as they were when the window last closed.
                RestoreWindowSizes();
                if (bStartMinimized || RunningasService)
                    WindowState = FormWindowState.Minimized;

                if (ExpertConfiguration.Options.WindowRefreshRate > 0)
                    t_GuiUpdate.Interval = ExpertConfiguration.Options.WindowRefreshRate;

                // Network, local computer, configured servers and the server view filter.
                InitializaMainFormParts();

                ResourceInfo started = new ResourceInfo("N/A", Environment.MachineName);
                started.Source = "OPC Expert";
                started.Date = DateTime.Now;
                started.MessageLevel = ResourceInfo.Level.Information;
                started.ErrorCode = 0x87000000;
                started.Description = "OPC Expert v." + Program.Version + " started on " + Environment.MachineName +
                    (Licensing.LicenseManagerStatic.Licensed ? "." : " in demo mode (unlicensed).");
                SendMessageToListView(started);

                FillRecentFiles();

                // A save file named on the command line, else the last one used (unless -newfile).
                string file_to_open = null;
                if (bLoadingFromFile && !string.IsNullOrEmpty(sSaveFilePath))
                    file_to_open = sSaveFilePath;
                else if (!bForceNewfile && ExpertConfiguration.Options.StartupOpenFile && ExpertConfiguration.Options.AutoOpenProject)
                    file_to_open = GetRecentFiles().FirstOrDefault(File.Exists);
                if (!string.IsNullOrEmpty(file_to_open))
                {
                    // Opened once the window shows: under Mono, a window that a modal progress window disabled before it
                    // showed takes no input after.
                    if (File.Exists(file_to_open))
                        Shown += (s, a) => LoadFile(file_to_open);
                    else
                        WriteEventError("OPC Expert", "The save file \"{0}\" does not exist.", file_to_open);
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError($"An error occurred while loading the main window. Exception: {ex}");
            }
        }

        /// <summary>The window size, position and splitters saved when the window last closed.</summary>
        private void RestoreWindowSizes()
        {
            WindowSizesConfiguration sizes = ExpertConfiguration.WindowSizes;
            if (sizes == null) return;
            try
            {
                if (sizes.FormWidth > 0 && sizes.FormHeight > 0)
                    Size = new Size(sizes.FormWidth, sizes.FormHeight);
                if (sizes.FormLocationX >= 0 && sizes.FormLocationY >= 0 &&
                    Screen.AllScreens.Any(s => s.WorkingArea.Contains(sizes.FormLocationX, sizes.FormLocationY)))
                {
                    StartPosition = FormStartPosition.Manual;
                    Location = new Point(sizes.FormLocationX, sizes.FormLocationY);
                }
                if (sizes.MainSplitter > 0 && sizes.MainSplitter < spMainContainer.Height)
                    spMainContainer.SplitterDistance = sizes.MainSplitter;
                if (sizes.TopSplitter > 0 && sizes.TopSplitter < spTopWindows.Width)
                    spTopWindows.SplitterDistance = sizes.TopSplitter;
                if (sizes.FormState == (int)FormWindowState.Maximized)
                    WindowState = FormWindowState.Maximized;
            }
            catch (Exception ex)
            {
                LogTrace.WriteError($"The saved window sizes could not be applied. Exception: {ex.Message}");
            }
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            // Running as a service or minimized to the tray: the window stays out of sight.
            if (RunningasService || bStartMinimized)
            {
                WindowState = FormWindowState.Minimized;
                if (RunningasService) ShowInTaskbar = false;
            }
            tvLeftTree.Focus();
            LastFocused = eFocused.LeftTree;
            UpdateRowCount();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                LogTrace.WriteInfo("Main window is closing. Reason: " + e.CloseReason);
                t_GuiUpdate.Enabled = false;
                if (tmr_DianosticTimer != null) tmr_DianosticTimer.Enabled = false;
                if (ConfigFileWatcher != null) ConfigFileWatcher.EnableRaisingEvents = false;

                // Remember the window for the next start.
                WindowSizesConfiguration sizes = ExpertConfiguration.WindowSizes;
                if (sizes != null)
                {
                    sizes.FormState = (int)WindowState;
                    Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
                    sizes.FormWidth = bounds.Width;
                    sizes.FormHeight = bounds.Height;
                    sizes.FormLocationX = bounds.X;
                    sizes.FormLocationY = bounds.Y;
                    sizes.MainSplitter = spMainContainer.SplitterDistance;
                    sizes.TopSplitter = spTopWindows.SplitterDistance;
                    sizes.BridgeSplitter = spList_Bridge.SplitterDistance;
                }
                SaveConfigurationFile();

                // Stop every server this client connected to.
                foreach (EServer server in m_ResourceList.OfType<EServer>().ToList())
                {
                    try
                    {
                        server.StopReconnect();
                        server.StopMonitoring();
                        if (server.Connected) server.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        LogTrace.WriteError($"Error disconnecting {server.UserFriendlyName} on close. Exception: {ex.Message}");
                    }
                }
                StopXiServer();
            }
            catch (Exception ex)
            {
                LogTrace.WriteError($"An error occurred while closing the main window. Exception: {ex}");
            }
            SafeShutdown = true;
        }

        /// <summary>Escape ends a deep browse that is running and restores the cursor.</summary>
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape) return;
            this.Cursor = DefaultCursor;
            if (m_currently_deep_browsing)
            {
                m_currently_deep_browsing = false;
                WriteEventLog("OPC Expert", "The deep browse was stopped.");
                e.Handled = true;
            }
        }

        /// <summary>A save file (.csv) dragged from the desktop onto the window is opened.</summary>
        private void MainForm_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                e.Effect = files != null && files.Length == 1 && string.Equals(Path.GetExtension(files[0]), ".csv", StringComparison.OrdinalIgnoreCase)
                    ? DragDropEffects.Copy : DragDropEffects.None;
            }
            else
                e.Effect = DragDropEffects.None;
        }

        private void MainForm_DragDrop(object sender, DragEventArgs e)
        {
            this.Cursor = DefaultCursor;
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null || files.Length != 1) return;
            if (File.Exists(files[0]))
                LoadFile(files[0]);
        }

        private void MainForm_DragLeave(object sender, EventArgs e)
        {
            this.Cursor = DefaultCursor;
        }

        #endregion

        #region Timers

        /// <summary>
        /// Redraws the lists whose items changed since the last tick (ItemUpdateSet is filled by
        /// ResourceFormUpdate) and keeps the row count current.
        /// </summary>
        private void t_GuiUpdate_Tick(object sender, EventArgs e)
        {
            List<ItemUpdate> updates;
            lock (ItemUpdateSet)
            {
                if (ItemUpdateSet.Count == 0) return;
                updates = ItemUpdateSet.ToList();
                ItemUpdateSet.Clear();
            }
            try
            {
                HashSet<EItem> changed = new HashSet<EItem>(updates.Select(u => u.item).Where(i => i != null));
                foreach (KeyValuePair<ListView, List<EItem>> list in m_Listviews)
                {
                    ListView lv = list.Key;
                    if (lv.IsDisposed || !lv.Visible || lv.VirtualListSize == 0) continue;
                    if (list.Value.Any(changed.Contains))
                        lv.Invalidate();
                }
                UpdateRowCount();
            }
            catch (Exception ex)
            {
                LogTrace.WriteError($"An error occurred updating the item lists. Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Every 800 ms: the connected servers report the active items whose last update is older
        /// than their maximum age; those items are read again from the server (on a worker thread).
        /// </summary>
        private void t_DianosticTimer_tick(object sender, EventArgs e)
        {
            try
            {
                if (!ExpertConfiguration.Options.MaximumAgeToggle) return;
                foreach (EServer server in m_ResourceList.OfType<EServer>().Where(s => s.Connected).ToList())
                {
                    List<EItem> expired = server.CheckMaxAge();
                    if (expired.Count == 0) continue;
                    System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try { server.ReadItems(expired); }
                        catch (Exception ex) { LogTrace.WriteError($"Max-age read on {server.UserFriendlyName} failed. Exception: {ex.Message}"); }
                    });
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError($"Diagnostic timer error. Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// The executable's .config file was changed by another program: its UA server entries are
        /// read again on the UI thread.
        /// </summary>
        private void ConfigFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => ConfigFileWatcher_Changed(sender, e)));
                return;
            }
            try
            {
                LogTrace.WriteInfo("Configuration file changed: " + e.FullPath);
                config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                WriteEventLog("OPC Expert", "The configuration file \"{0}\" was changed.", e.Name);
            }
            catch (Exception ex)
            {
                LogTrace.WriteError($"Error reloading configuration file. Exception: {ex.Message}");
            }
        }

        #endregion

        #region Layout and focus

        private void spList_Bridge_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (ExpertConfiguration.WindowSizes != null)
                ExpertConfiguration.WindowSizes.BridgeSplitter = spList_Bridge.SplitterDistance;
        }

        private void tabcrtl_ListviewTabs_Selected(object sender, TabControlEventArgs e)
        {
            if (e.TabPage?.Tag is ListView) LastFocused = eFocused.ItemListView;
            UpdateRowCount();
        }

        private void tvTreeList_Enter(object sender, EventArgs e)
        {
            LastFocused = sender == tvRightTree ? eFocused.RightTree : eFocused.LeftTree;
        }

        private void tvTreeList_Leave(object sender, EventArgs e)
        {
            TreeNodeToolTip.Hide(sender as Control);
        }

        private void tvLeftTree_MouseUp(object sender, MouseEventArgs e)
        {
            LastFocused = eFocused.LeftTree;
            if (e.Button != MouseButtons.Right) return;
            TreeNode node = tvLeftTree.GetNodeAt(e.X, e.Y);
            if (node != null && node.ForeColor != SystemColors.GrayText)
                tvLeftTree.SelectedNode = node;
        }

        #endregion
    }
}
