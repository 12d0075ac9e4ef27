using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonInterfaces;
using CommonInterfaces.Modals;
using Debugging;
using ExpertModals;
using Resources;
using Resources.InterProcess;

namespace OPCExpert
{
    /// <summary>
    /// The configuration file, the save files (File > Save, Open, Recent), the options and the
    /// progress windows of the main window.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Fields

        /// <summary>The save file named on the command line ("-savefile", "-service", "-customsubscribe").</summary>
        private string sSaveFilePath = null;

        /// <summary>The file name offered when a save file is saved the first time.</summary>
        private string sOpcExpertFileName = "OPC Expert Save File.csv";

        /// <summary>The extension of the OPC Expert save files (without the dot).</summary>
        private string sOpcExpertSaveExt = "oex";

        #endregion

        #region Configuration

        /// <summary>
        /// Writes the configuration (options, settings, saved servers and save files) to the file it was
        /// read from, or to Settings\Expert Configuration.xml beside the executable.
        /// </summary>
        private void SaveConfigurationFile()
        {
            try
            {
                lock (ExpertConfiguration.Settings)
                {
                    string path = ExpertConfiguration.Save();
                    if (string.IsNullOrEmpty(path))
                    {
                        path = ConfigurationFilePath;
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        ExpertConfiguration.Save(path);
                    }
                    LogTrace.WriteInfo("Saved the configuration to \"" + path + "\"");
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("The configuration could not be saved: " + ex);
                WriteEventError("OPC Expert", "The configuration could not be saved. Error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Remembers a save file as the most recent one (File > Recent): the entries of the saved files
        /// have a file and no server URL, the newest last.
        /// </summary>
        private void AddSavedFileToConfig(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return;
            string fullpath = Path.GetFullPath(filename);
            List<FileName> saved = ExpertConfiguration.Settings.SaveFiles ?? (ExpertConfiguration.Settings.SaveFiles = new List<FileName>());
            saved.RemoveAll(f => string.IsNullOrEmpty(f.URL) && string.Equals(f.File, fullpath, StringComparison.OrdinalIgnoreCase));
            saved.Add(new FileName { File = fullpath });

            // Only the number of recent files the options keep is remembered.
            List<FileName> files = saved.Where(f => !string.IsNullOrEmpty(f.File) && string.IsNullOrEmpty(f.URL)).ToList();
            int keep = Math.Max(ExpertConfiguration.Options.PreviousProjects, 1);
            foreach (FileName old in files.Take(Math.Max(files.Count - keep, 0)))
                saved.Remove(old);
            SaveConfigurationFile();
            RunOnWindow(FillRecentFiles);
        }

        #endregion

        #region Save files

        /// <summary>
        /// Saves the items of the real-time list (their computer, server and item, update rate and
        /// alias) as an OPC Expert CSV save file, which LoadFile opens again.
        /// </summary>
        private void SaveFile(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return;
            List<EItem> items;
            lock (m_Listviews[lvRealTimeItems])
                items = m_Listviews[lvRealTimeItems].ToList();

            ResourceInfo info = new ResourceInfo("N/A", Environment.MachineName);
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.ErrorCode = 0x87000000;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
                // Calculations and bridges alone are saved in the bridge layout, anything else in the item layout.
                if (items.Count > 0 && items.TrueForAll(i => i is EVirtualItem))
                    Excelxml.ExportToCSVBridge(Excelxml.ExcelColumns.BridgeItemColumnsDefaultSaveConfig, items, filename, true);
                else
                    Excelxml.ExportToCSV(Excelxml.ExcelColumns.RegularItemColumnsDefaultSaveConfig, items, filename);

                info.MessageLevel = ResourceInfo.Level.Information;
                info.Description = "Saved " + items.Count + " item(s) to \"" + filename + "\".";
                bSaveFileAvailable = true;
                if (sFullSaveFilePath != filename)
                {
                    sFullSaveFilePath = filename;
                    SetTitle(Licensing.LicenseManagerStatic.Licensed, Licensing.LicenseManagerStatic.MaintenanceExpired,
                        Licensing.LicenseManagerStatic.LicensedDateExpired, Path.GetFileName(sFullSaveFilePath));
                }
                AddSavedFileToConfig(filename);
            }
            catch (Exception ex)
            {
                info.MessageLevel = ResourceInfo.Level.Error;
                info.ErrorCode = 0x8700000E;
                info.Description = "OPC Expert could not save \"" + filename + "\". Error: " + ex.Message;
                LogTrace.WriteError(ex);
            }
            SendMessageToListView(info);
        }

        /// <summary>
        /// Opens an OPC Expert CSV save file: its computers and servers join the trees and its items are
        /// subscribed to the real-time list (ParseCSVFile, on a worker thread, with a progress window).
        /// </summary>
        private void LoadFile(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return;
            if (!File.Exists(filename))
            {
                ResourceInfo missing = new ResourceInfo("N/A", Environment.MachineName);
                missing.Source = "OPC Expert";
                missing.MessageLevel = ResourceInfo.Level.Error;
                missing.ErrorCode = 0x8700000E;
                missing.Description = "The save file \"" + filename + "\" does not exist.";
                SendMessageToListView(missing);
                return;
            }

            CustomProgressBar progress = null;
            if (!RunningasService)
            {
                progress = new CustomProgressBar();
                progress.StopVisible(false);
                progress.CancelVisible(false);
                progress.SetLocation(Location.X + (Width / 2), Location.Y + (Height / 2));
                progress.Text = "Opening: " + Path.GetFileName(filename);
                progress.StatusText = "Creating all saved connections...";
                progress.SetStyle(ProgressBarStyle.Marquee);
                Thread dialog = new Thread(() => openThreadProgressBarShowDialog(progress)) { IsBackground = true };
                dialog.Start();
            }

            bLoadingFromFile = true;
            bSaveFileAvailable = true;
            Thread parse = new Thread(() =>
            {
                try
                {
                    ParseCSVFile(filename, progress, false);
                }
                catch (Exception ex)
                {
                    CheckWindowsException(ex, "OPC Expert could not open \"" + filename + "\".", false);
                }
                finally
                {
                    bLoadingFromFile = false;
                    CloseProgressBar(progress);
                }
            }) { IsBackground = true };
            parse.Start();
        }

        /// <summary>
        /// Gives a server from a save file or the clipboard the options of this client (properties on
        /// browse, browse and group settings).
        /// </summary>
        private void SetupOptions(EServer server)
        {
            if (server == null) return;
            OptionsConfiguration options = ExpertConfiguration.Options;
            if (server.Options == null) server.Options = new ServerOptions();
            server.Options.GetPropertiesOnBrowse = options.GetItemPropertiesOnBrowse;
            server.Options.OPCBrowse20 = options.OPCBrowse20;
            server.Options.GroupEnable = options.GroupEnable;
            server.RunStartSequence = server.RunStartSequence || options.RunStartSequence;
        }

        #endregion

        #region Options

        /// <summary>
        /// The Options dialog and the Servers &amp; Services dialog report their changes here: changed
        /// servers are installed, restarted or removed, changed options are saved and applied.
        /// </summary>
        private void OptionsUpdate(object sender, PropertyChangedEventArgs e)
        {
            if (e == null) return;
            try
            {
                switch (e.PropertyName)
                {
                    case "UpdateServers":
                    case "UAServerSettings":
                        OptionsInstallServers(sender, e).LogTraceException();
                        break;
                    case "ExcelFeatures":
                        if (sender is Options excel)
                        {
                            if (excel.ExcelFeatures) InstallRTDServer();
                            else UninstallRTDServer();
                        }
                        break;
                    case "EssentialOpcFeatures":
                        if (sender is Options opc && opc.EssentialOpcFeatures)
                            EComputer.RegisterOPCInterfaces();
                        break;
                    case "Options":
                    case "ServerOptions":
                    case "UserAccountControl":
                        ApplyOptions();
                        SaveConfigurationFile();
                        break;
                    default:
                        LogTrace.WriteInfo("Options changed: " + e.PropertyName);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("The option change \"" + e.PropertyName + "\" could not be applied: " + ex);
            }
        }

        /// <summary>Applies the saved options that the running window uses.</summary>
        private void ApplyOptions()
        {
            OptionsConfiguration options = ExpertConfiguration.Options;
            if (options.WindowRefreshRate > 0) t_GuiUpdate.Interval = options.WindowRefreshRate;
            if (Enum.TryParse(options.LoggingChoice, true, out FilterChoices level))
                LogTrace.ChangeLoggingLevel(level);
            if (!string.IsNullOrEmpty(options.ServerView) &&
                Enum.TryParse(options.ServerView, true, out EComputer.BrowseType view) && view != ServerView)
            {
                ServerView = view;
                ShowServers(ServerView);
            }
            foreach (EServer server in m_ResourceList.OfType<EServer>().ToList())
                SetupOptions(server);
        }

        #endregion

        #region Progress windows

        /// <summary>
        /// Shows a progress window modally on its own (calling) thread, so it stays responsive while the
        /// work runs elsewhere. It ends when the window is closed.
        /// </summary>
        private void openThreadProgressBarShowDialog(CustomProgressBar progress, bool onThisThread = false)
        {
            if (progress == null || progress.IsDisposed) return;
            try
            {
                // Under Mono every window shares one X connection: a second thread's message loop takes the events the
                // main window waits for while its lists scroll, and both hang. There a window for work that runs
                // elsewhere is shown on the main window's thread; ProgressBarThread's callers keep that thread busy (there
                // CustomProgressBar.ShowDialog shows none on this thread).
                // Once it closes, the main window's control that had the keyboard focus takes it again: Mono's X driver
                // hands it back only through a window manager, and without one no window took keys after an open.
                if (!onThisThread && Type.GetType("Mono.Runtime") != null && InvokeRequired)
                    Invoke(new MethodInvoker(() =>
                    {
                        progress.ShowDialog();
                        Control focused = this;
                        while (focused is ContainerControl container && container.ActiveControl != null) focused = container.ActiveControl;
                        focused.Focus();
                    }));
                else
                    progress.ShowDialog();
            }
            catch (Exception ex)
            {
                LogTrace.WriteWarning("The progress window could not be shown: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows a progress window on this thread; when a worker is given, the window closes as soon as
        /// the worker ends, and under Mono it shows on the main window's thread, which the work leaves free
        /// (on a thread of its own its message loop took the X event that the main window waits for as the
        /// work's messages scroll its list, and the client hung in XIfEvent).
        /// </summary>
        private void ProgressBarThread(CustomProgressBar progress, Thread worker = null)
        {
            if (progress == null) return;
            if (worker != null)
            {
                Thread watcher = new Thread(() =>
                {
                    // The worker may not have been started yet.
                    while (worker.ThreadState.HasFlag(ThreadState.Unstarted)) Thread.Sleep(50);
                    worker.Join();
                    CloseProgressBar(progress);
                }) { IsBackground = true };
                watcher.Start();
            }
            openThreadProgressBarShowDialog(progress, worker == null);
        }

        /// <summary>Closes a progress window from any thread; one not shown yet closes as soon as its window exists.</summary>
        private static void CloseProgressBar(CustomProgressBar progress)
        {
            if (progress == null || progress.IsDisposed) return;
            try
            {
                if (!progress.IsHandleCreated)
                {
                    progress.Shown += (s, e) => progress.Close();
                    if (!progress.IsHandleCreated) return;
                }
                if (progress.InvokeRequired)
                {
                    progress.BeginInvoke(new MethodInvoker(progress.Close));
                }
                else
                {
                    progress.Close();
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        #endregion
    }
}
