using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Debugging;
using Licensing;
using Resources;
using Resources.InterProcess;

namespace OPCExpert
{
    /// <summary>
    /// The licensing events of the main window (demo time-out, expired licence, changed key), the
    /// shutdown of the client and the Excel RTD server registration.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Licensing

        /// <summary>
        /// How long an unlicensed client runs, in milliseconds, before the demo expires
        /// (LicenseManagerStatic.Initialize starts this timer).
        /// </summary>
        private int m_iDemoTimeOut = (int)TimeSpan.FromHours(2).TotalMilliseconds;

        /// <summary>
        /// The demo time of an unlicensed client is over: the user is told so and the client shuts down.
        /// The sender is the licence check's own text.
        /// </summary>
        private void DemoTimer_Expired(object sender, EventArgs e)
        {
            string detail = sender as string;
            string message = "The OPC Expert demo period of " + TimeSpan.FromMilliseconds(m_iDemoTimeOut).TotalHours +
                " hour(s) has expired and OPC Expert will now close." + Environment.NewLine +
                "Select Help > Activation to license OPC Expert." +
                (string.IsNullOrEmpty(detail) ? "" : Environment.NewLine + Environment.NewLine + detail);

            ResourceInfo info = new ResourceInfo("N/A", Environment.MachineName);
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.MessageLevel = ResourceInfo.Level.Error;
            info.ErrorCode = 0x87000000;
            info.Description = "The demo period has expired.";
            SendMessageToListView(info);
            LogTrace.WriteImportantInfo("The demo period has expired; OPC Expert is shutting down.");

            if (!RunningasService && System.Environment.UserInteractive && IsHandleCreated && !IsDisposed)
            {
                // The timer runs on a pool thread: the notice is shown by the window, then the client ends.
                BeginInvoke(new MethodInvoker(() =>
                {
                    try
                    {
                        CustomMessageBox.CustomShowDialog(message, "OPC Expert demo expired", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    finally
                    {
                        ShutdownThread();
                    }
                }));
            }
            else
            {
                ShutdownThread();
            }
        }

        /// <summary>
        /// The time-limited licence has run out: the title says so and the user is told that the licence
        /// check closes OPC Expert in a minute.
        /// </summary>
        private void MonthsTimer_Expired(object sender, EventArgs e)
        {
            SetTitle(false, LicenseManagerStatic.MaintenanceExpired, true, string.IsNullOrEmpty(sFullSaveFilePath) ? "" : Path.GetFileName(sFullSaveFilePath));

            ResourceInfo info = new ResourceInfo("N/A", Environment.MachineName);
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.MessageLevel = ResourceInfo.Level.Error;
            info.ErrorCode = 0x87000000;
            info.Description = "The OPC Expert licence has expired. OPC Expert closes in one minute; select Help > Activation to renew the licence.";
            SendMessageToListView(info);
            LogTrace.WriteImportantInfo("The licence has expired (" + sender + ").");
            SafeShutdown = true;

            if (!RunningasService && System.Environment.UserInteractive && IsHandleCreated && !IsDisposed)
                BeginInvoke(new MethodInvoker(() => CustomMessageBox.CustomShowDialog(info.Description, "OPC Expert licence expired", MessageBoxButtons.OK, MessageBoxIcon.Exclamation)));
        }

        /// <summary>
        /// A licence key was activated or removed: the licensing information is kept in the configuration
        /// and the title shows the new state.
        /// </summary>
        private void LicenseKey_ChangedStatic(object sender, LicenseManager.InformationPack newkey)
        {
            CriticalSettingsConfiguration settings = ExpertConfiguration.Settings;
            settings.LicenceKey = newkey.LicenseKey ?? "";
            settings.Company = newkey.Company ?? "";
            settings.Email = newkey.Email ?? "";
            settings.Phone = newkey.Phone ?? "";
            settings.Name = newkey.Name ?? "";
            settings.OPCEx = newkey.OPCEx ?? "";
            settings.OPCExLocation = newkey.OPCExLocation ?? "";
            SaveConfigurationFile();

            SetTitle(LicenseManagerStatic.Licensed, LicenseManagerStatic.MaintenanceExpired, LicenseManagerStatic.LicensedDateExpired,
                string.IsNullOrEmpty(sFullSaveFilePath) ? "" : Path.GetFileName(sFullSaveFilePath));

            ResourceInfo info = new ResourceInfo("N/A", Environment.MachineName);
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.MessageLevel = ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = LicenseManagerStatic.Licensed
                ? "The licence key changed; OPC Expert is licensed (" + LicenseManagerStatic.LicenseType + ")."
                : "The licence key changed; OPC Expert is not licensed and runs in demo mode.";
            SendMessageToListView(info);
        }

        #endregion

        #region Shutdown

        [DllImport("ole32.dll")]
        private static extern int CoRevokeClassObject(uint dwRegister);

        /// <summary>
        /// Ends the client: the Xi server and the COM class object are withdrawn, the log is closed and
        /// the process exits. SafeShutdown keeps late UI-thread exceptions from being reported.
        /// </summary>
        private void ShutdownThread()
        {
            SafeShutdown = true;
            LogTrace.WriteImportantInfo("OPC Expert is shutting down.");
            try
            {
                StopXiServer();
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("The Xi server could not be stopped: " + ex.Message);
            }
            if (_cookie != 0)
            {
                try
                {
                    CoRevokeClassObject(_cookie);
                }
                catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                {
                }
                _cookie = 0;
            }
            LogTrace.UnInitialize();
            Environment.Exit(0);
        }

        #endregion

        #region Excel RTD server

        /// <summary>The path of the .NET Framework's assembly registration tool (64-bit where there is one).</summary>
        private static string RegAsmPath
        {
            get
            {
                string framework = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Microsoft.NET",
                    Environment.Is64BitOperatingSystem ? "Framework64" : "Framework", "v4.0.30319", "RegAsm.exe");
                return framework;
            }
        }

        /// <summary>
        /// Registers the Excel RTD server (ExpertRTD.dll, extracted beside the other parts) for COM, so
        /// that Excel's RTD function reaches OPC Expert's items.
        /// </summary>
        private bool InstallRTDServer()
        {
            return RunRegAsm("/codebase", "Installed the Excel RTD server", "The Excel RTD server could not be installed");
        }

        /// <summary>Removes the COM registration of the Excel RTD server.</summary>
        private bool UninstallRTDServer()
        {
            return RunRegAsm("/unregister", "Uninstalled the Excel RTD server", "The Excel RTD server could not be uninstalled");
        }

        private bool RunRegAsm(string option, string success, string failure)
        {
            string rtd = Path.Combine(Program.ResourceFolder, "ExpertRTD.dll");
            ResourceInfo info = new ResourceInfo("N/A", Environment.MachineName);
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.ErrorCode = 0x87000000;
            bool ok = false;
            try
            {
                if (!File.Exists(rtd))
                    throw new FileNotFoundException("\"" + rtd + "\" does not exist.");
                if (!File.Exists(RegAsmPath))
                    throw new FileNotFoundException("The registration tool \"" + RegAsmPath + "\" does not exist.");
                ProcessStartInfo start = new ProcessStartInfo(RegAsmPath, "\"" + rtd + "\" " + option)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                using (Process regasm = Process.Start(start))
                {
                    string output = regasm.StandardOutput.ReadToEnd() + regasm.StandardError.ReadToEnd();
                    regasm.WaitForExit();
                    ok = regasm.ExitCode == 0;
                    LogTrace.WriteInfo("RegAsm " + option + ": " + output);
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(failure + ": " + ex.Message);
                info.Description = failure + ". " + ex.Message;
            }
            info.MessageLevel = ok ? ResourceInfo.Level.Information : ResourceInfo.Level.Error;
            if (ok) info.Description = success + " (\"" + rtd + "\").";
            else if (info.Description == null) info.Description = failure + ".";
            SendMessageToListView(info);
            return ok;
        }

        #endregion
    }
}
