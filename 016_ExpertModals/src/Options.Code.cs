using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Windows.Forms;
using CommonInterfaces;
using Debugging;
using Expert_Server_Configuration;
using ServerConfiguration = UaServerConfiguration.ServerConfiguration;
using Resources.InterProcess;
using UaServerConfiguration;

namespace ExpertModals
{
    /// <summary>
    /// Code of the Options dialog: loads the pages from the Expert configuration
    /// (ExpertConfiguration.Options, ServerOptions and EmailSettings), writes them back on OK and
    /// Apply, and lists the UA servers of the host in the Expert servers page.
    /// </summary>
    public partial class Options : INotifyPropertyChanged
    {
        // Column positions of uaserversdatagridview, in designer order.
        private const int COLUMN_DESCRIPTION = 0;
        private const int COLUMN_ENABLED = 1;
        private const int COLUMN_SERVICE = 2;
        private const int COLUMN_DA = 3;
        private const int COLUMN_CONFIG = 4;

        // Excel RTD function names offered in comboBox1, with the culture they stand for.
        private static readonly Dictionary<string, int> ExcelCultures = new Dictionary<string, int>
        {
            { "Basque - DENB.ERR.DAT", 1069 },
            { "Catalan - RTDR", 1027 },
            { "Dutch - RTG", 1043 },
            { "English - RTD", 1033 },
            { "Hungarian - VIA", 1038 },
            { "Italian - DATITEMPOREALE", 1040 },
            { "Polish - DANE.CZASU.RZECZ", 1045 },
            { "Russian - ДРВ", 1049 },
            { "Spanish - RDTR", 3082 },
            { "Turkish - GZV", 1055 },
        };

        private bool m_loading = false;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by the "Services &amp; Servers" button; the host opens its servers and services dialog.
        /// </summary>
        public event EventHandler ServerSetupDialogHandler;

        /// <summary>
        /// Extension of the host's save files, used by the save file picker.
        /// </summary>
        public string sOpcExpertSaveExt { get; set; } = "";

        /// <summary>
        /// The UA servers of the host as handed in by SetUaServers, with the changes made in the grid.
        /// </summary>
        public Dictionary<UAServerManager, UAServerCreator> UAServerSettings { get; private set; } = new Dictionary<UAServerManager, UAServerCreator>();

        /// <summary>
        /// The connection method chosen on the .NET client page for new Xi servers.
        /// </summary>
        public Interfaces.EndPointBindings NetConnectionEndpoint
        {
            get
            {
                if (rb_ConnectHTTPS.Checked) return Interfaces.EndPointBindings.WSHttp;
                if (rb_ConnectHTTP.Checked) return Interfaces.EndPointBindings.BasicHttp;
                if (tb_ConnectTCP.Checked) return Interfaces.EndPointBindings.Tcp;
                if (rb_ConnectNetPipe.Checked) return Interfaces.EndPointBindings.Netpipe;
                return Interfaces.EndPointBindings.Auto;
            }
        }

        /// <summary>
        /// Choices of the General page that the host acts on itself; a change raises PropertyChanged
        /// with the property's name.
        /// </summary>
        public bool UserAccountControl => cb_UserAccountControl.Checked;
        public bool ExcelFeatures => cb_EnableRTDServer.Checked;
        public bool EssentialOpcFeatures => cb_OpcEnumdlls.Checked;

        public bool AsyncInstall { get; set; }
        public bool AsyncUninstall { get; set; }
        public bool AsyncSetup { get; set; }
        public bool RestartProgress { get; set; }

        public Options()
        {
            InitializeComponent();
            // Mono keeps its default form size after the designer's ClientSize; set the outer size from it.
            Size = SizeFromClientSize(ClientSize);
            LoadSettings();
            ShowPage(pGeneral);
        }

        #region Settings
        private void LoadSettings()
        {
            m_loading = true;
            try
            {
                OptionsConfiguration o = ExpertConfiguration.Options;
                ExpertServerOptionsConfiguration s = ExpertConfiguration.ServerOptions;
                EmailSettingsConfiguration m = ExpertConfiguration.EmailSettings;

                // General
                cb_StartupFileOpen.Checked = o.StartupOpenFile;
                cb_StartupWarning.Checked = o.StartupWarning;
                cb_UseNewArchiving.Checked = !o.UseNewArchiving;
                cb_UseNewBridging.Checked = !o.UseNewBridging;
                cb_WarnDataTypes.Checked = o.WarnDataTypes;
                cb_CSVLogging.Checked = o.CSVLogging;
                SetValue(nud_PrevProjects, o.PreviousProjects);
                cbShowPrevProjects.Checked = o.ShowPreviousProjects;
                nud_PrevProjects.Enabled = o.ShowPreviousProjects;
                cbAutoOpenProject.Checked = o.AutoOpenProject;
                cb_IsToolBarVisable.Checked = o.IsToolBarVisable;
                cb_UseGuiFriendlyName.Checked = o.UseGuiFriendlyName;

                // Excel
                comboBox1.SelectedItem = ExcelCultures.FirstOrDefault(c => c.Value == o.ExcelCultureChoice).Key;
                tb_Decimal.Text = o.ExcelDecimal;
                tb_Separator.Text = o.ExcelSeparator;
                cb_DismissInterrupts.Checked = o.ExcelDismissInterrupt;
                SetValue(nud_InterruptWaitTime, o.ExcelDismissInterruptWaitTime);
                nud_InterruptWaitTime.Enabled = o.ExcelDismissInterrupt;
                cb_OnlyValuesExcel.Checked = o.ExcelShowDetails;

                // Network
                cbNetworkMonitor.Checked = o.NetworkMonitor;
                SetValue(nud_NetCheckRate, o.NetworkCheckRate);
                SetValue(nud_NetTimeout, o.NetworkTimeout);
                SetValue(nud_NetworkFailures, o.NetworkFailures);
                pNetworkOptions.Enabled = o.NetworkMonitor;

                // OPC client
                cb_InitiateCSVLogging.Checked = o.InitiateCSVLogging;
                cb_UrlHostnameScheme.Text = o.UrlHostScheme;
                cb_WriteOnlyToWriteable.Checked = o.WriteOnlyToWriteable;
                cb_VerifyOnWrite.Checked = o.VerifyOnWrite;
                SetValue(nud_VerifyTime, o.VerifyWriteTime);
                nud_VerifyTime.Enabled = o.VerifyOnWrite;
                cb_NoBadQuality.Checked = s.NoBadQualityOnDisconnect;
                cb_BadQualityReconnectTries.Checked = s.NoBadQualityOnDisconnectRetry;
                SetValue(nud_BadQualityReconnectTries, s.NoBadQualityOnDisconnectRetryCount);
                cb_BadQualityReconnectTries.Enabled = s.NoBadQualityOnDisconnect;
                nud_BadQualityReconnectTries.Enabled = s.NoBadQualityOnDisconnect && s.NoBadQualityOnDisconnectRetry;
                cb_RunStartSequence.Checked = o.RunStartSequence;
                cb_InitialSyncRead.Checked = o.InitialSyncRead;
                ch_GroupEnable.Checked = o.GroupEnable;
                SetValue(mtbSubRate, o.SubscriptionRate);
                cb_AuthenticationLevel.SelectedItem = o.AuthenticationLevel;
                if (cb_AuthenticationLevel.SelectedIndex < 0) cb_AuthenticationLevel.SelectedItem = "Default";
                cb_SubscriptionRead.Checked = o.SubscriptionRead;
                cb_PollServers.Checked = o.PollServer;
                rb_Browse100DaElements.Checked = o.OPCBrowseStrategy;
                rb_BrowseAllDaElements.Checked = !o.OPCBrowseStrategy;
                cb_GetItemPropertiesOnBrowse.Checked = o.GetItemPropertiesOnBrowse;
                cb_OPCBrowse20.Checked = o.OPCBrowse20;
                cb_UAServerUADA.Checked = o.UAServerUADA;
                cb_UAServerUAHA.Checked = o.UAServerUAHA;
                cb_ACAlarm.Checked = o.ACAlarm;
                tb_WavLocation.Text = o.ACAlarmLocation;
                rbtn_CustomWAV.Checked = !string.IsNullOrEmpty(o.ACAlarmLocation);
                rbtn_DefaultWAV.Checked = string.IsNullOrEmpty(o.ACAlarmLocation);
                UpdateAlarmSoundControls();
                cb_ReconnectionCallback.Checked = o.ServerCallbackReconnect;
                SetValue(nud_Reconnectoncallbacktime, o.ServerCallbackReconnectTime);
                nud_Reconnectoncallbacktime.Enabled = o.ServerCallbackReconnect;
                SetValue(nud_ReconnectTime, o.ReconnectTime);
                rbAutoReconnectServer.Checked = o.AutoReconnectServer;
                rbManualReconnectServer.Checked = !o.AutoReconnectServer;
                nud_ReconnectTime.Enabled = o.AutoReconnectServer;
                cbServerMonitor.Checked = o.ServerMonitor;
                // The configuration holds milliseconds; the page shows seconds.
                SetValue(nud_ServerRespondRate, o.ServerRespondRate / 1000);
                SetValue(nud_ServerSleepRate, o.ServerSleepRate / 1000);
                nud_ServerRespondRate.Enabled = nud_ServerSleepRate.Enabled = o.ServerMonitor;
                cb_CheckHealthEnabled.Checked = o.HealthCheckerEnabled;
                cb_CheckHealthItemActiveCheck.Checked = o.HealthCheckerItemActiveCheck;
                cb_CheckHealthItemEnabledCheck.Checked = o.HealthCheckerItemEnabledCheck;
                cb_CheckHealthServerConnectionCheck.Checked = o.HealthCheckerServerConnectionCheck;
                cb_CheckHealthSubscriptionEnabledCheck.Checked = o.HealthCheckerSubscriptionEnabledCheck;
                UpdateHealthCheckControls();
                cbMaxAgeToggle.Checked = o.MaximumAgeToggle;
                TimeSpan maxage = TimeSpan.FromMilliseconds(o.MaximumAge);
                SetValue(nud_MaxAgeDays, maxage.Days);
                SetValue(nud_MaxAgeHours, maxage.Hours);
                SetValue(nud_MaxAgeMinutes, maxage.Minutes);

                // Email
                tb_ServerHost.Text = m.ServerHost;
                mtb_Port.Text = m.EmailPort.ToString();
                tb_To.Text = m.SendTo;
                tb_cc.Text = m.CC;
                tb_Subject.Text = m.Subject;
                if (!string.IsNullOrEmpty(m.MessageBody)) tb_Message.Text = m.MessageBody;
                tb_From.Text = m.SendFrom;
                tb_EmailPassword.Text = m.SendFromPass;
                cb_Credentials.Checked = m.Credentials;
                cb_SSL.Checked = m.SSL;
                tb_EmailPassword.Enabled = m.Credentials;
            }
            finally
            {
                m_loading = false;
            }
        }

        private void SaveSettings()
        {
            OptionsConfiguration o = ExpertConfiguration.Options;
            ExpertServerOptionsConfiguration s = ExpertConfiguration.ServerOptions;
            EmailSettingsConfiguration m = ExpertConfiguration.EmailSettings;

            o.StartupOpenFile = cb_StartupFileOpen.Checked;
            o.StartupWarning = cb_StartupWarning.Checked;
            o.UseNewArchiving = !cb_UseNewArchiving.Checked;
            o.UseNewBridging = !cb_UseNewBridging.Checked;
            o.WarnDataTypes = cb_WarnDataTypes.Checked;
            o.CSVLogging = cb_CSVLogging.Checked;
            o.PreviousProjects = (int)nud_PrevProjects.Value;
            o.ShowPreviousProjects = cbShowPrevProjects.Checked;
            o.AutoOpenProject = cbAutoOpenProject.Checked;
            o.IsToolBarVisable = cb_IsToolBarVisable.Checked;
            o.UseGuiFriendlyName = cb_UseGuiFriendlyName.Checked;

            if (comboBox1.SelectedItem is string culture && ExcelCultures.ContainsKey(culture))
            {
                o.ExcelCultureChoice = ExcelCultures[culture];
                o.ExcelCulture = o.ExcelCultureChoice != 1033;
            }
            o.ExcelDecimal = tb_Decimal.Text;
            o.ExcelSeparator = tb_Separator.Text;
            o.ExcelDismissInterrupt = cb_DismissInterrupts.Checked;
            o.ExcelDismissInterruptWaitTime = (int)nud_InterruptWaitTime.Value;
            o.ExcelShowDetails = cb_OnlyValuesExcel.Checked;

            o.NetworkMonitor = cbNetworkMonitor.Checked;
            o.NetworkCheckRate = (int)nud_NetCheckRate.Value;
            o.NetworkTimeout = (int)nud_NetTimeout.Value;
            o.NetworkFailures = (int)nud_NetworkFailures.Value;

            o.InitiateCSVLogging = cb_InitiateCSVLogging.Checked;
            o.UrlHostScheme = cb_UrlHostnameScheme.Text;
            o.WriteOnlyToWriteable = cb_WriteOnlyToWriteable.Checked;
            o.VerifyOnWrite = cb_VerifyOnWrite.Checked;
            o.VerifyWriteTime = (int)nud_VerifyTime.Value;
            s.NoBadQualityOnDisconnect = cb_NoBadQuality.Checked;
            s.NoBadQualityOnDisconnectRetry = cb_BadQualityReconnectTries.Checked;
            s.NoBadQualityOnDisconnectRetryCount = (int)nud_BadQualityReconnectTries.Value;
            o.RunStartSequence = cb_RunStartSequence.Checked;
            o.InitialSyncRead = cb_InitialSyncRead.Checked;
            o.GroupEnable = ch_GroupEnable.Checked;
            o.SubscriptionRate = (int)mtbSubRate.Value;
            o.AuthenticationLevel = cb_AuthenticationLevel.SelectedItem as string ?? "Default";
            o.SubscriptionRead = cb_SubscriptionRead.Checked;
            o.PollServer = cb_PollServers.Checked;
            o.OPCBrowseStrategy = rb_Browse100DaElements.Checked;
            o.GetItemPropertiesOnBrowse = cb_GetItemPropertiesOnBrowse.Checked;
            o.OPCBrowse20 = cb_OPCBrowse20.Checked;
            o.UAServerUADA = cb_UAServerUADA.Checked;
            o.UAServerUAHA = cb_UAServerUAHA.Checked;
            o.ACAlarm = cb_ACAlarm.Checked;
            o.ACAlarmLocation = rbtn_CustomWAV.Checked ? tb_WavLocation.Text : "";
            o.ServerCallbackReconnect = cb_ReconnectionCallback.Checked;
            o.ServerCallbackReconnectTime = (int)nud_Reconnectoncallbacktime.Value;
            o.ReconnectTime = (int)nud_ReconnectTime.Value;
            o.AutoReconnectServer = rbAutoReconnectServer.Checked;
            o.ServerMonitor = cbServerMonitor.Checked;
            o.ServerRespondRate = (int)nud_ServerRespondRate.Value * 1000;
            o.ServerSleepRate = (int)nud_ServerSleepRate.Value * 1000;
            o.HealthCheckerEnabled = cb_CheckHealthEnabled.Checked;
            o.HealthCheckerItemActiveCheck = cb_CheckHealthItemActiveCheck.Checked;
            o.HealthCheckerItemEnabledCheck = cb_CheckHealthItemEnabledCheck.Checked;
            o.HealthCheckerServerConnectionCheck = cb_CheckHealthServerConnectionCheck.Checked;
            o.HealthCheckerSubscriptionEnabledCheck = cb_CheckHealthSubscriptionEnabledCheck.Checked;
            o.MaximumAgeToggle = cbMaxAgeToggle.Checked;
            o.MaximumAge = (int)new TimeSpan((int)nud_MaxAgeDays.Value, (int)nud_MaxAgeHours.Value, (int)nud_MaxAgeMinutes.Value, 0).TotalMilliseconds;

            m.ServerHost = tb_ServerHost.Text;
            if (int.TryParse(mtb_Port.Text.Trim(), out int port)) m.EmailPort = port;
            m.SendTo = tb_To.Text;
            m.CC = tb_cc.Text;
            m.Subject = tb_Subject.Text;
            m.MessageBody = tb_Message.Text;
            m.SendFrom = tb_From.Text;
            m.SendFromPass = tb_EmailPassword.Text;
            m.Credentials = cb_Credentials.Checked;
            m.Authentication = cb_Credentials.Checked;
            m.SSL = cb_SSL.Checked;

            string path = ExpertConfiguration.Save();
            LogTrace.WriteInfo("Options saved to \"" + path + "\"");
            OnPropertyChanged("Options");
        }

        private static void SetValue(NumericUpDown nud, decimal value)
        {
            nud.Value = Math.Max(nud.Minimum, Math.Min(nud.Maximum, value));
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region Pages
        private void ShowPage(Panel page)
        {
            foreach (Panel p in new[] { pGeneral, pOPCClient, pNetwork, p_Email, pNETServer, pExpertServers })
                p.Visible = p == page;
            page.BringToFront();
        }

        private void Options_Load(object sender, EventArgs e)
        {
            LoadSettings();
        }

        private void btnGeneral_Click(object sender, EventArgs e) => ShowPage(pGeneral);
        private void btnServer_Click(object sender, EventArgs e) => ShowPage(pOPCClient);
        private void btnNetwork_Click(object sender, EventArgs e) => ShowPage(pNetwork);
        private void btn_Email_Click(object sender, EventArgs e) => ShowPage(p_Email);
        private void btn_NETServer_Click(object sender, EventArgs e) => ShowPage(pNETServer);

        private void btn_ExpertServer_Click_1(object sender, EventArgs e)
        {
            ShowPage(pExpertServers);
            ServerSetupDialogHandler?.Invoke(this, e);
        }

        private void gbGeneral_Enter(object sender, EventArgs e)
        {
            // Focus entering the General group needs no action; its boxes are read on OK and Apply.
        }
        #endregion

        #region Buttons
        private void btn_OK_Click(object sender, EventArgs e)
        {
            SaveSettings();
            DialogResult = DialogResult.OK;
            Hide();
        }

        private void btn_Apply_Click(object sender, EventArgs e)
        {
            SaveSettings();
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            // Drops the edits: the pages show the stored configuration next time.
            LoadSettings();
            DialogResult = DialogResult.Cancel;
            Hide();
        }

        private void btn_SaveDefaults_Click(object sender, EventArgs e)
        {
            SaveSettings();
        }

        /// <summary>
        /// Sends a message with the email page's settings to its recipients.
        /// </summary>
        private void btn_Test_Click(object sender, EventArgs e)
        {
            try
            {
                using (var message = new MailMessage())
                using (var client = new SmtpClient(tb_ServerHost.Text, int.Parse(mtb_Port.Text.Trim())))
                {
                    message.From = new MailAddress(tb_From.Text);
                    foreach (string to in tb_To.Text.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                        message.To.Add(to.Trim());
                    foreach (string cc in tb_cc.Text.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                        message.CC.Add(cc.Trim());
                    message.Subject = tb_Subject.Text;
                    message.Body = tb_Message.Text;
                    client.EnableSsl = cb_SSL.Checked;
                    if (cb_Credentials.Checked)
                        client.Credentials = new NetworkCredential(tb_From.Text, tb_EmailPassword.Text);
                    client.Send(message);
                }
                MessageBox.Show(this, "The test email was sent.", "Email", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception error)
            {
                LogTrace.WriteError("Test email failed: " + error);
                MessageBox.Show(this, "The test email could not be sent: " + error.Message, "Email", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btn_WAVFile_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "WAV files (*.wav)|*.wav", Title = "Alarm sound" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    tb_WavLocation.Text = dialog.FileName;
                    rbtn_CustomWAV.Checked = true;
                }
            }
        }

        /// <summary>
        /// Opens the server configuration dialog for the mode named by the button's Tag.
        /// </summary>
        private void btn_ServerConfigure_Click(object sender, EventArgs e)
        {
            var type = (ServerConfiguration.WindowType)Enum.Parse(typeof(ServerConfiguration.WindowType), (sender as Control).Tag.ToString());
            ServerConfiguration dialog;
            if (type == ServerConfiguration.WindowType.UAConfiguration)
            {
                var creator = UAServerSettings.Values.FirstOrDefault(c => c.ServiceName == "OPC Expert UA Server");
                dialog = new ServerConfiguration(type, ExpertConfiguration.ServerOptions, null, creator?.ApplicationConfiguration, tb_Separator.Text, null);
            }
            else
                dialog = new ServerConfiguration(type, ExpertConfiguration.ServerOptions, (System.ServiceModel.Configuration.ServiceModelSectionGroup)null);

            using (dialog)
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    ExpertConfiguration.Save();
                    OnPropertyChanged("ServerOptions");
                }
            }
        }

        private void cb_SaveFile_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_loading || cb_SaveFile.SelectedItem as string != "Browse")
                return;
            using (var dialog = new OpenFileDialog { Filter = "Save files (*" + sOpcExpertSaveExt + ")|*" + sOpcExpertSaveExt })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    cb_SaveFile.Items.Insert(0, dialog.FileName);
                    cb_SaveFile.SelectedIndex = 0;
                }
                else
                    cb_SaveFile.SelectedItem = "None Selected";
            }
        }
        #endregion

        #region Dependent controls
        private void cbShowPrevProjects_CheckedChanged(object sender, EventArgs e) => nud_PrevProjects.Enabled = cbShowPrevProjects.Checked;
        private void cb_DismissInterrupts_CheckedChanged(object sender, EventArgs e) => nud_InterruptWaitTime.Enabled = cb_DismissInterrupts.Checked;
        private void cbNetworkMonitorRate_CheckedChanged(object sender, EventArgs e) => pNetworkOptions.Enabled = cbNetworkMonitor.Checked;
        private void cb_VerifyOnWrite_CheckedChanged(object sender, EventArgs e) => nud_VerifyTime.Enabled = cb_VerifyOnWrite.Checked;
        private void cb_ReconnectionCallback_CheckedChanged(object sender, EventArgs e) => nud_Reconnectoncallbacktime.Enabled = cb_ReconnectionCallback.Checked;
        private void rbAutoReconnectServer_CheckedChanged(object sender, EventArgs e) => nud_ReconnectTime.Enabled = rbAutoReconnectServer.Checked;
        private void rbManualReconnectServer_CheckedChanged(object sender, EventArgs e) => nud_ReconnectTime.Enabled = !rbManualReconnectServer.Checked;
        private void cbServerMonitor_CheckedChanged(object sender, EventArgs e) => nud_ServerRespondRate.Enabled = nud_ServerSleepRate.Enabled = cbServerMonitor.Checked;
        private void cb_CheckHealthEnabled_CheckedChanged(object sender, EventArgs e) => UpdateHealthCheckControls();
        private void cb_ACAlarm_CheckedChanged(object sender, EventArgs e) => UpdateAlarmSoundControls();
        private void rbtn_CustomWAV_CheckedChanged(object sender, EventArgs e) => UpdateAlarmSoundControls();
        private void cb_Credentials_CheckedChanged(object sender, EventArgs e) => tb_EmailPassword.Enabled = cb_Credentials.Checked;
        private void cb_RunAsService_CheckedChanged(object sender, EventArgs e) => gp_UserAccount.Enabled = cb_RunAsService.Checked;

        private void cb_NoBadQuality_CheckedChanged(object sender, EventArgs e)
        {
            cb_BadQualityReconnectTries.Enabled = cb_NoBadQuality.Checked;
            nud_BadQualityReconnectTries.Enabled = cb_NoBadQuality.Checked && cb_BadQualityReconnectTries.Checked;
        }

        private void cb_BadQualityReconnectTries_CheckedChanged(object sender, EventArgs e)
        {
            nud_BadQualityReconnectTries.Enabled = cb_NoBadQuality.Checked && cb_BadQualityReconnectTries.Checked;
        }

        private void UpdateHealthCheckControls()
        {
            foreach (var cb in new[] { cb_CheckHealthItemActiveCheck, cb_CheckHealthItemEnabledCheck, cb_CheckHealthServerConnectionCheck, cb_CheckHealthSubscriptionEnabledCheck })
                cb.Enabled = cb_CheckHealthEnabled.Checked;
        }

        private void UpdateAlarmSoundControls()
        {
            rbtn_CustomWAV.Enabled = rbtn_DefaultWAV.Enabled = cb_ACAlarm.Checked;
            tb_WavLocation.Enabled = btn_WAVFile.Enabled = cb_ACAlarm.Checked && rbtn_CustomWAV.Checked;
        }

        private void cbNetworkMonitor_MouseHover(object sender, EventArgs e)
        {
            tt_ToTip.Show("Pings each computer at the check rate and marks it unavailable after the set number of failures.", cbNetworkMonitor);
        }

        // The settings below are applied by the host, which listens on PropertyChanged.
        private void cb_UserAccountControl_Clicked(object sender, EventArgs e) { if (!m_loading) OnPropertyChanged(nameof(UserAccountControl)); }
        private void cb_EnableRTDServer_CheckedChanged(object sender, EventArgs e) { if (!m_loading) OnPropertyChanged(nameof(ExcelFeatures)); }
        private void cb_OpcEnumdlls_CheckedChanged(object sender, EventArgs e) { if (!m_loading) OnPropertyChanged(nameof(EssentialOpcFeatures)); }
        private void cb_OpcEnumdlls_Click(object sender, EventArgs e) => cb_OpcEnumdlls.Focus();

        // Value and check changes are read on OK and Apply; the handlers keep the save buttons live.
        private void cbAutoOpenProject_CheckedChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void cb_IsToolBarVisable_CheckedChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void cb_InitiateCSVLogging_CheckedChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void cb_WriteOnlyToWriteable_CheckedChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void cb_GetItemPropertiesOnBrowse_CheckedChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void cb_OPCBrowse20_CheckedChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void nud_PrevProjects_ValueChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void nud_NetCheckRate_ValueChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void nud_NetTimeout_ValueChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void nud_NetworkFailures_ValueChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void nud_ReconnectTime_ValueChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void nud_ServerRespondRate_ValueChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void nud_ServerSleepRate_ValueChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;
        private void mtbSubRate_ValueChanged(object sender, EventArgs e) => btn_Apply.Enabled = true;

        // The older server group of the Expert servers page: a server's own options follow its Enable box.
        private void cb_EnableSimulationServer_CheckedChanged(object sender, EventArgs e)
        {
            cb_Enablesimulationopcdaserver.Enabled = cb_SimulationServerRunAsService.Enabled = btn_UAConfigureSimServer.Enabled = cb_EnableSimulationServer.Checked;
        }

        private void cb_perfmonserverenabled_CheckedChanged(object sender, EventArgs e)
        {
            cb_Enableperfmonopcdaserver.Enabled = cb_PerfMonServerRunAsService.Enabled = btn_UAConfigurePerfServer.Enabled = cb_perfmonserverenabled.Checked;
        }

        private void cb_EnableUaServer_CheckedChanged(object sender, EventArgs e)
        {
            cb_EnableExpertcomServer.Enabled = cb_RunUAServerAsService.Enabled = btn_UAConfigureExpertServer.Enabled = btn_COMConfigureExpertServer.Enabled = cb_EnableUaServer.Checked;
        }
        #endregion

        #region UA servers
        /// <summary>
        /// Lists the host's UA servers in the Expert servers page: enabled (running), run as service
        /// and DA mimic, with a configure button for each.
        /// </summary>
        public void SetUaServers(Dictionary<UAServerManager, UAServerCreator> servers)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => SetUaServers(servers)));
                return;
            }
            m_loading = true;
            try
            {
                UAServerSettings = servers ?? new Dictionary<UAServerManager, UAServerCreator>();
                uaserversdatagridview.Rows.Clear();
                foreach (var kvp in UAServerSettings)
                {
                    UpdateProgressBar("Loading " + kvp.Value.ServiceName);
                    bool running = kvp.Value.RunAsService ? kvp.Key.RunningAsService : kvp.Key.Running;
                    int index = uaserversdatagridview.Rows.Add(Utilities.GetServiceUserFriendlyName(kvp.Value.ServiceName), running, kvp.Value.RunAsService, kvp.Value.ComServerInstall || kvp.Value.ComServerInstalled(), "Configure");
                    DataGridViewRow row = uaserversdatagridview.Rows[index];
                    row.Cells[COLUMN_CONFIG].ReadOnly = !running;
                    row.Tag = kvp;
                }
            }
            finally
            {
                m_loading = false;
                StopProgressBar();
            }
        }

        /// <summary>
        /// Shows the load progress of the server list, counting count steps.
        /// </summary>
        public void StartServerLoad(int count)
        {
            StartProgressBar(count);
        }

        private void uaserversdatagridview_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            DataGridViewRow row = uaserversdatagridview.Rows[e.RowIndex];
            if (!(row.Tag is KeyValuePair<UAServerManager, UAServerCreator> kvp) || row.Cells[e.ColumnIndex].ReadOnly)
                return;

            if (row.Cells[e.ColumnIndex] is DataGridViewButtonCell)
            {
                using (var configurator = new ModularServerConfigurator(kvp.Value))
                {
                    if (configurator.ShowDialog(this) == DialogResult.OK && (configurator.CredentialsChanged || configurator.GenericOptionsChanged || configurator.RequireRestart))
                    {
                        kvp.Value.ConfigurationChanged = true;
                        OnPropertyChanged(nameof(UAServerSettings));
                    }
                }
                return;
            }
            // Check boxes commit at once so CellValueChanged sees the new value.
            uaserversdatagridview.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void uaserversdatagridview_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (m_loading || e.RowIndex < 0)
                return;
            DataGridViewRow row = uaserversdatagridview.Rows[e.RowIndex];
            if (!(row.Tag is KeyValuePair<UAServerManager, UAServerCreator> kvp))
                return;

            bool enabled = (bool)row.Cells[COLUMN_ENABLED].Value;
            row.Cells[COLUMN_CONFIG].ReadOnly = !enabled;
            kvp.Value.AutoStart = enabled;
            kvp.Value.RunAsService = enabled && (bool)row.Cells[COLUMN_SERVICE].Value;
            kvp.Value.ComServerInstall = enabled && (bool)row.Cells[COLUMN_DA].Value;
            kvp.Value.ConfigurationChanged = true;
            OnPropertyChanged(nameof(UAServerSettings));
        }
        #endregion

        #region IUpdateProgressBar
        public void StartProgressBar(int max)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => StartProgressBar(max)));
                return;
            }
            _ServersLoadProgress.Maximum = Math.Max(1, max);
            _ServersLoadProgress.Value = 0;
            _ServersLoadProgress.Visible = true;
            uaserversdatagridview.Enabled = false;
        }

        public void UpdateProgressBar(string text = null)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => UpdateProgressBar(text)));
                return;
            }
            if (_ServersLoadProgress.Value < _ServersLoadProgress.Maximum)
                _ServersLoadProgress.Value += 1;
            SetTextLabel(text);
        }

        public void StopProgressBar()
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => StopProgressBar()));
                return;
            }
            _ServersLoadProgress.Visible = false;
            uaserversdatagridview.Enabled = true;
            groupBox6.Text = "OPC Expert Server Settings";
        }

        public void SetTextLabel(string text)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => SetTextLabel(text)));
                return;
            }
            if (text != null)
                groupBox6.Text = string.Format("{0} ({1} of {2}) ...", text, _ServersLoadProgress.Value, _ServersLoadProgress.Maximum);
        }

        public void UpdateProgressMax(int max)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => UpdateProgressMax(max)));
                return;
            }
            _ServersLoadProgress.Maximum = max;
        }

        public int GetProgressMax(bool invoke = true)
        {
            if (invoke && InvokeRequired)
                return (int)Invoke((Func<int>)(() => GetProgressMax(invoke)));
            return _ServersLoadProgress.Maximum;
        }
        #endregion
    }
}
