/*
 * Builds the Options dialog: left-side section buttons, plus six panels sharing one position and
 * size, so the chosen section's panel sits over the others.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using UaServerConfiguration;
using CommonInterfaces;
using Debugging;
using Microsoft.Win32;
using Opc.Ua.Server;
using System.IO;

namespace ExpertModals
{
    /// <summary>
    /// Options Dialog
    /// </summary>
    public partial class Options : Form, IUpdateProgressBar
    {
        /// <summary>
        /// Layout stays suspended and numeric boxes stay in BeginInit until the end, so layout and
        /// Minimum/Maximum/Value checks run once all properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Options));
            this.btnGeneral = new System.Windows.Forms.Button();
            this.btnServer = new System.Windows.Forms.Button();
            this.btnNetwork = new System.Windows.Forms.Button();
            this.pGeneral = new System.Windows.Forms.Panel();
            this.gbGeneral = new System.Windows.Forms.GroupBox();
            this.cb_StartupFileOpen = new System.Windows.Forms.CheckBox();
            this.cb_StartupWarning = new System.Windows.Forms.CheckBox();
            this.cb_UseNewArchiving = new System.Windows.Forms.CheckBox();
            this.cb_UserAccountControl = new System.Windows.Forms.CheckBox();
            this.cb_UseNewBridging = new System.Windows.Forms.CheckBox();
            this.cb_WarnDataTypes = new System.Windows.Forms.CheckBox();
            this.cb_OpcEnumdlls = new System.Windows.Forms.CheckBox();
            this.cb_CSVLogging = new System.Windows.Forms.CheckBox();
            this.nud_PrevProjects = new System.Windows.Forms.NumericUpDown();
            this.cbOpenAutoRecFile = new System.Windows.Forms.CheckBox();
            this.cbAutoOpenProject = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cbShowPrevProjects = new System.Windows.Forms.CheckBox();
            this.cb_IsToolBarVisable = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label30 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label29 = new System.Windows.Forms.Label();
            this.tb_Decimal = new System.Windows.Forms.TextBox();
            this.label28 = new System.Windows.Forms.Label();
            this.nud_InterruptWaitTime = new System.Windows.Forms.NumericUpDown();
            this.cb_DismissInterrupts = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tb_Separator = new System.Windows.Forms.TextBox();
            this.cb_EnableRTDServer = new System.Windows.Forms.CheckBox();
            this.cb_OnlyValuesExcel = new System.Windows.Forms.CheckBox();
            this.cb_UseGuiFriendlyName = new System.Windows.Forms.CheckBox();
            this.btn_OK = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_Apply = new System.Windows.Forms.Button();
            this.pNetwork = new System.Windows.Forms.Panel();
            this.gbNetwork = new System.Windows.Forms.GroupBox();
            this.gpNetworkOptions = new System.Windows.Forms.GroupBox();
            this.pNetworkOptions = new System.Windows.Forms.Panel();
            this.nud_NetworkFailures = new System.Windows.Forms.NumericUpDown();
            this.nud_NetTimeout = new System.Windows.Forms.NumericUpDown();
            this.nud_NetCheckRate = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblnetavail = new System.Windows.Forms.Label();
            this.cbNetworkMonitor = new System.Windows.Forms.CheckBox();
            this.pOPCClient = new System.Windows.Forms.Panel();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.cb_InitiateCSVLogging = new System.Windows.Forms.CheckBox();
            this.label27 = new System.Windows.Forms.Label();
            this.cb_UrlHostnameScheme = new System.Windows.Forms.ComboBox();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.label24 = new System.Windows.Forms.Label();
            this.cb_WriteOnlyToWriteable = new System.Windows.Forms.CheckBox();
            this.cb_VerifyOnWrite = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.nud_VerifyTime = new System.Windows.Forms.NumericUpDown();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.nud_BadQualityReconnectTries = new System.Windows.Forms.NumericUpDown();
            this.cb_RunStartSequence = new System.Windows.Forms.CheckBox();
            this.cb_InitialSyncRead = new System.Windows.Forms.CheckBox();
            this.cb_NoBadQuality = new System.Windows.Forms.CheckBox();
            this.cb_BadQualityReconnectTries = new System.Windows.Forms.CheckBox();
            this.ch_GroupEnable = new System.Windows.Forms.CheckBox();
            this.mtbSubRate = new System.Windows.Forms.NumericUpDown();
            this.lblMilli = new System.Windows.Forms.Label();
            this.lblDefaultrate = new System.Windows.Forms.Label();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.cb_AuthenticationLevel = new System.Windows.Forms.ComboBox();
            this.label26 = new System.Windows.Forms.Label();
            this.cb_SubscriptionRead = new System.Windows.Forms.CheckBox();
            this.cb_PollServers = new System.Windows.Forms.CheckBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.rb_Browse100DaElements = new System.Windows.Forms.RadioButton();
            this.rb_BrowseAllDaElements = new System.Windows.Forms.RadioButton();
            this.cb_GetItemPropertiesOnBrowse = new System.Windows.Forms.CheckBox();
            this.cb_OPCBrowse20 = new System.Windows.Forms.CheckBox();
            this.gbTrending = new System.Windows.Forms.GroupBox();
            this.cb_UAServerUADA = new System.Windows.Forms.CheckBox();
            this.cb_UAServerUAHA = new System.Windows.Forms.CheckBox();
            this.cb_RunAsService = new System.Windows.Forms.CheckBox();
            this.gpRunWindowsService = new System.Windows.Forms.GroupBox();
            this.lbl_SaveFileText = new System.Windows.Forms.Label();
            this.cb_SaveFile = new System.Windows.Forms.ComboBox();
            this.nud_ExpertChecksInSeconds = new System.Windows.Forms.NumericUpDown();
            this.label16 = new System.Windows.Forms.Label();
            this.gp_UserAccount = new System.Windows.Forms.GroupBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblStat = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.tb_Password = new System.Windows.Forms.TextBox();
            this.tb_AccountName = new System.Windows.Forms.TextBox();
            this.rbtn_ThisAccount = new System.Windows.Forms.RadioButton();
            this.rbtn_System = new System.Windows.Forms.RadioButton();
            this.cb_RestartOpcExpertService = new System.Windows.Forms.CheckBox();
            this.gb_StartUp = new System.Windows.Forms.GroupBox();
            this.cb_StartServiceNow = new System.Windows.Forms.CheckBox();
            this.cb_StartsOnReboot = new System.Windows.Forms.CheckBox();
            this.cb_ACAlarm = new System.Windows.Forms.CheckBox();
            this.ACGroupbox = new System.Windows.Forms.GroupBox();
            this.tb_WavLocation = new System.Windows.Forms.TextBox();
            this.rbtn_CustomWAV = new System.Windows.Forms.RadioButton();
            this.rbtn_DefaultWAV = new System.Windows.Forms.RadioButton();
            this.btn_WAVFile = new System.Windows.Forms.Button();
            this.cb_ReconnectionCallback = new System.Windows.Forms.CheckBox();
            this.gb_ReconnectionCallback = new System.Windows.Forms.GroupBox();
            this.nud_Reconnectoncallbacktime = new System.Windows.Forms.NumericUpDown();
            this.label25 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.nud_ReconnectTime = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.rbManualReconnectServer = new System.Windows.Forms.RadioButton();
            this.rbAutoReconnectServer = new System.Windows.Forms.RadioButton();
            this.cbServerMonitor = new System.Windows.Forms.CheckBox();
            this.gb_ServerMonitor = new System.Windows.Forms.GroupBox();
            this.cb_CheckHealthEnabled = new System.Windows.Forms.CheckBox();
            this.nud_ServerRespondRate = new System.Windows.Forms.NumericUpDown();
            this.label15 = new System.Windows.Forms.Label();
            this.nud_ServerSleepRate = new System.Windows.Forms.NumericUpDown();
            this.label14 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.gbx_CheckHealth = new System.Windows.Forms.GroupBox();
            this.cb_CheckHealthSubscriptionEnabledCheck = new System.Windows.Forms.CheckBox();
            this.cb_CheckHealthServerConnectionCheck = new System.Windows.Forms.CheckBox();
            this.cb_CheckHealthItemEnabledCheck = new System.Windows.Forms.CheckBox();
            this.cb_CheckHealthItemActiveCheck = new System.Windows.Forms.CheckBox();
            this.btn_Email = new System.Windows.Forms.Button();
            this.p_Email = new System.Windows.Forms.Panel();
            this.btn_SaveDefaults = new System.Windows.Forms.Button();
            this.cb_Credentials = new System.Windows.Forms.CheckBox();
            this.cb_SSL = new System.Windows.Forms.CheckBox();
            this.tb_EmailPassword = new System.Windows.Forms.TextBox();
            this.label23 = new System.Windows.Forms.Label();
            this.tb_From = new System.Windows.Forms.TextBox();
            this.label22 = new System.Windows.Forms.Label();
            this.btn_Test = new System.Windows.Forms.Button();
            this.tb_cc = new System.Windows.Forms.TextBox();
            this.tb_To = new System.Windows.Forms.TextBox();
            this.mtb_Port = new System.Windows.Forms.MaskedTextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.tb_ServerHost = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.tb_Message = new System.Windows.Forms.TextBox();
            this.tb_Subject = new System.Windows.Forms.TextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.tt_ToTip = new System.Windows.Forms.ToolTip(this.components);
            this.btn_NETServer = new System.Windows.Forms.Button();
            this.pNETServer = new System.Windows.Forms.Panel();
            this.gb_NetServer = new System.Windows.Forms.GroupBox();
            this.gb_ConnectMethod = new System.Windows.Forms.GroupBox();
            this.rb_ConnectHTTPS = new System.Windows.Forms.RadioButton();
            this.rb_ConnectHTTP = new System.Windows.Forms.RadioButton();
            this.tb_ConnectTCP = new System.Windows.Forms.RadioButton();
            this.rb_ConnectNetPipe = new System.Windows.Forms.RadioButton();
            this.rb_ConnectAutomatic = new System.Windows.Forms.RadioButton();
            this.cb_RunAsServer = new System.Windows.Forms.CheckBox();
            this.pExpertServers = new System.Windows.Forms.Panel();
            this.p_NewServerwindow = new System.Windows.Forms.Panel();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.uaserversdatagridview = new System.Windows.Forms.DataGridView();
            this.descriptioncolumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.enabledcolumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Servicecolumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.DAservercolumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.configurecolumn = new System.Windows.Forms.DataGridViewButtonColumn();
            this._ServersLoadProgress = new System.Windows.Forms.ProgressBar();
            this.gb_ExpertServers = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.cb_EnableSimulationServer = new System.Windows.Forms.CheckBox();
            this.cb_Enablesimulationopcdaserver = new System.Windows.Forms.CheckBox();
            this.cb_SimulationServerRunAsService = new System.Windows.Forms.CheckBox();
            this.btn_COMConfigureSimServer = new System.Windows.Forms.Button();
            this.btn_UAConfigureSimServer = new System.Windows.Forms.Button();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.btn_COMConfigurePerfServer = new System.Windows.Forms.Button();
            this.cb_Enableperfmonopcdaserver = new System.Windows.Forms.CheckBox();
            this.cb_PerfMonServerRunAsService = new System.Windows.Forms.CheckBox();
            this.cb_perfmonserverenabled = new System.Windows.Forms.CheckBox();
            this.btn_UAConfigurePerfServer = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.cb_EnableExpertcomServer = new System.Windows.Forms.CheckBox();
            this.cb_RunUAServerAsService = new System.Windows.Forms.CheckBox();
            this.btn_UAConfigureExpertServer = new System.Windows.Forms.Button();
            this.cb_EnableUaServer = new System.Windows.Forms.CheckBox();
            this.btn_COMConfigureExpertServer = new System.Windows.Forms.Button();
            this.btn_ExpertServer = new System.Windows.Forms.Button();
            this.filterChoicesBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.nud_MaxAgeMinutes = new System.Windows.Forms.NumericUpDown();
            this.nud_MaxAgeHours = new System.Windows.Forms.NumericUpDown();
            this.nud_MaxAgeDays = new System.Windows.Forms.NumericUpDown();
            this.lblMaxAgeText = new System.Windows.Forms.Label();
            this.cbMaxAgeToggle = new System.Windows.Forms.CheckBox();
            this.pGeneral.SuspendLayout();
            this.gbGeneral.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_PrevProjects)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_InterruptWaitTime)).BeginInit();
            this.pNetwork.SuspendLayout();
            this.gbNetwork.SuspendLayout();
            this.gpNetworkOptions.SuspendLayout();
            this.pNetworkOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_NetworkFailures)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_NetTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_NetCheckRate)).BeginInit();
            this.pOPCClient.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.groupBox10.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_VerifyTime)).BeginInit();
            this.groupBox9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_BadQualityReconnectTries)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mtbSubRate)).BeginInit();
            this.groupBox8.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox12.SuspendLayout();
            this.gbTrending.SuspendLayout();
            this.gpRunWindowsService.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ExpertChecksInSeconds)).BeginInit();
            this.gp_UserAccount.SuspendLayout();
            this.gb_StartUp.SuspendLayout();
            this.ACGroupbox.SuspendLayout();
            this.gb_ReconnectionCallback.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Reconnectoncallbacktime)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ReconnectTime)).BeginInit();
            this.gb_ServerMonitor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ServerRespondRate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ServerSleepRate)).BeginInit();
            this.gbx_CheckHealth.SuspendLayout();
            this.p_Email.SuspendLayout();
            this.pNETServer.SuspendLayout();
            this.gb_NetServer.SuspendLayout();
            this.gb_ConnectMethod.SuspendLayout();
            this.pExpertServers.SuspendLayout();
            this.p_NewServerwindow.SuspendLayout();
            this.groupBox6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.uaserversdatagridview)).BeginInit();
            this.gb_ExpertServers.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.filterChoicesBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_MaxAgeMinutes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_MaxAgeHours)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_MaxAgeDays)).BeginInit();
            this.SuspendLayout();
            // 
            // btnGeneral
            // 
            this.btnGeneral.BackColor = System.Drawing.SystemColors.Control;
            this.btnGeneral.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnGeneral.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.btnGeneral.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btnGeneral.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnGeneral.Location = new System.Drawing.Point(9, 10);
            this.btnGeneral.Name = "btnGeneral";
            this.btnGeneral.Size = new System.Drawing.Size(119, 23);
            this.btnGeneral.TabIndex = 0;
            this.btnGeneral.Tag = "General";
            this.btnGeneral.Text = "&General";
            this.btnGeneral.UseVisualStyleBackColor = false;
            this.btnGeneral.Click += new System.EventHandler(this.btnGeneral_Click);
            // 
            // btnServer
            // 
            this.btnServer.BackColor = System.Drawing.SystemColors.Control;
            this.btnServer.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnServer.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btnServer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnServer.Location = new System.Drawing.Point(10, 49);
            this.btnServer.Name = "btnServer";
            this.btnServer.Size = new System.Drawing.Size(118, 23);
            this.btnServer.TabIndex = 1;
            this.btnServer.Tag = "Server";
            this.btnServer.Text = "&OPC Client";
            this.btnServer.UseVisualStyleBackColor = false;
            this.btnServer.Click += new System.EventHandler(this.btnServer_Click);
            // 
            // btnNetwork
            // 
            this.btnNetwork.BackColor = System.Drawing.SystemColors.Control;
            this.btnNetwork.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnNetwork.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btnNetwork.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNetwork.Location = new System.Drawing.Point(9, 165);
            this.btnNetwork.Name = "btnNetwork";
            this.btnNetwork.Size = new System.Drawing.Size(119, 23);
            this.btnNetwork.TabIndex = 4;
            this.btnNetwork.Tag = "Network";
            this.btnNetwork.Text = "&Network";
            this.btnNetwork.UseVisualStyleBackColor = false;
            this.btnNetwork.Visible = false;
            this.btnNetwork.Click += new System.EventHandler(this.btnNetwork_Click);
            // 
            // pGeneral
            // 
            this.pGeneral.AutoScroll = true;
            this.pGeneral.BackColor = System.Drawing.Color.White;
            this.pGeneral.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pGeneral.Controls.Add(this.gbGeneral);
            this.pGeneral.Controls.Add(this.groupBox2);
            this.pGeneral.Location = new System.Drawing.Point(127, 10);
            this.pGeneral.Name = "pGeneral";
            this.pGeneral.Size = new System.Drawing.Size(360, 260);
            this.pGeneral.TabIndex = 6;
            // 
            // gbGeneral
            // 
            this.gbGeneral.BackColor = System.Drawing.Color.White;
            this.gbGeneral.Controls.Add(this.cb_StartupFileOpen);
            this.gbGeneral.Controls.Add(this.cb_StartupWarning);
            this.gbGeneral.Controls.Add(this.cb_UseNewArchiving);
            this.gbGeneral.Controls.Add(this.cb_UserAccountControl);
            this.gbGeneral.Controls.Add(this.cb_UseNewBridging);
            this.gbGeneral.Controls.Add(this.cb_WarnDataTypes);
            this.gbGeneral.Controls.Add(this.cb_OpcEnumdlls);
            this.gbGeneral.Controls.Add(this.cb_CSVLogging);
            this.gbGeneral.Controls.Add(this.nud_PrevProjects);
            this.gbGeneral.Controls.Add(this.cbOpenAutoRecFile);
            this.gbGeneral.Controls.Add(this.cbAutoOpenProject);
            this.gbGeneral.Controls.Add(this.label6);
            this.gbGeneral.Controls.Add(this.cbShowPrevProjects);
            this.gbGeneral.Controls.Add(this.cb_IsToolBarVisable);
            this.gbGeneral.Location = new System.Drawing.Point(4, 4);
            this.gbGeneral.Name = "gbGeneral";
            this.gbGeneral.Size = new System.Drawing.Size(341, 118);
            this.gbGeneral.TabIndex = 0;
            this.gbGeneral.TabStop = false;
            this.gbGeneral.Text = "General options";
            this.gbGeneral.Enter += new System.EventHandler(this.gbGeneral_Enter);
            // 
            // cb_StartupFileOpen
            // 
            this.cb_StartupFileOpen.AutoSize = true;
            this.cb_StartupFileOpen.Checked = true;
            this.cb_StartupFileOpen.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_StartupFileOpen.Location = new System.Drawing.Point(6, 57);
            this.cb_StartupFileOpen.Name = "cb_StartupFileOpen";
            this.cb_StartupFileOpen.Size = new System.Drawing.Size(179, 17);
            this.cb_StartupFileOpen.TabIndex = 19;
            this.cb_StartupFileOpen.Text = "Open last &save file when starting";
            this.cb_StartupFileOpen.UseVisualStyleBackColor = true;
            // 
            // cb_StartupWarning
            // 
            this.cb_StartupWarning.AutoSize = true;
            this.cb_StartupWarning.Checked = true;
            this.cb_StartupWarning.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_StartupWarning.Location = new System.Drawing.Point(6, 76);
            this.cb_StartupWarning.Name = "cb_StartupWarning";
            this.cb_StartupWarning.Size = new System.Drawing.Size(222, 17);
            this.cb_StartupWarning.TabIndex = 20;
            this.cb_StartupWarning.Text = "Show &warnings when starting OPC Expert";
            this.tt_ToTip.SetToolTip(this.cb_StartupWarning, "OPC Expert shows applicable warnings on startup. \r\n\r\nUncheck this option only when users are \r\naware of warnings but do not want to see them.\r\nShortcut is \"Ctrl + W\"");
            this.cb_StartupWarning.UseVisualStyleBackColor = true;
            // 
            // cb_UseNewArchiving
            // 
            this.cb_UseNewArchiving.AutoSize = true;
            this.cb_UseNewArchiving.Location = new System.Drawing.Point(158, 144);
            this.cb_UseNewArchiving.Name = "cb_UseNewArchiving";
            this.cb_UseNewArchiving.Size = new System.Drawing.Size(148, 17);
            this.cb_UseNewArchiving.TabIndex = 25;
            this.cb_UseNewArchiving.TabStop = false;
            this.cb_UseNewArchiving.Text = "Use legacy (old) archiving";
            this.cb_UseNewArchiving.UseVisualStyleBackColor = true;
            // 
            // cb_UserAccountControl
            // 
            this.cb_UserAccountControl.AutoCheck = false;
            this.cb_UserAccountControl.AutoSize = true;
            this.cb_UserAccountControl.Location = new System.Drawing.Point(6, 38);
            this.cb_UserAccountControl.Name = "cb_UserAccountControl";
            this.cb_UserAccountControl.Size = new System.Drawing.Size(163, 17);
            this.cb_UserAccountControl.TabIndex = 18;
            this.cb_UserAccountControl.Text = "&Enable User Account Control";
            this.tt_ToTip.SetToolTip(this.cb_UserAccountControl, "Enable OPC features (interfaces) required by every OPC application\r\n\r\nNote: OPC applications cannot function properly without this capability\r\n");
            this.cb_UserAccountControl.UseVisualStyleBackColor = true;
            this.cb_UserAccountControl.Click += new System.EventHandler(this.cb_UserAccountControl_Clicked);
            // 
            // cb_UseNewBridging
            // 
            this.cb_UseNewBridging.AutoSize = true;
            this.cb_UseNewBridging.Location = new System.Drawing.Point(6, 145);
            this.cb_UseNewBridging.Name = "cb_UseNewBridging";
            this.cb_UseNewBridging.Size = new System.Drawing.Size(142, 17);
            this.cb_UseNewBridging.TabIndex = 27;
            this.cb_UseNewBridging.TabStop = false;
            this.cb_UseNewBridging.Text = "Use legacy (old) bridging";
            this.cb_UseNewBridging.UseVisualStyleBackColor = true;
            // 
            // cb_WarnDataTypes
            // 
            this.cb_WarnDataTypes.AutoSize = true;
            this.cb_WarnDataTypes.Location = new System.Drawing.Point(6, 95);
            this.cb_WarnDataTypes.Name = "cb_WarnDataTypes";
            this.cb_WarnDataTypes.Size = new System.Drawing.Size(256, 17);
            this.cb_WarnDataTypes.TabIndex = 21;
            this.cb_WarnDataTypes.Text = "Warn when &bridging items of dissimilar data types";
            this.cb_WarnDataTypes.UseVisualStyleBackColor = true;
            // 
            // cb_OpcEnumdlls
            // 
            this.cb_OpcEnumdlls.AutoCheck = false;
            this.cb_OpcEnumdlls.AutoSize = true;
            this.cb_OpcEnumdlls.Location = new System.Drawing.Point(6, 18);
            this.cb_OpcEnumdlls.Name = "cb_OpcEnumdlls";
            this.cb_OpcEnumdlls.Size = new System.Drawing.Size(169, 17);
            this.cb_OpcEnumdlls.TabIndex = 17;
            this.cb_OpcEnumdlls.Text = "Enable essential OPC features";
            this.tt_ToTip.SetToolTip(this.cb_OpcEnumdlls, "Enable OPC features (interfaces) required by every OPC application\r\n\r\nNote: OPC applications cannot function properly without this capability\r\n");
            this.cb_OpcEnumdlls.UseVisualStyleBackColor = true;
            this.cb_OpcEnumdlls.CheckedChanged += new System.EventHandler(this.cb_OpcEnumdlls_CheckedChanged);
            this.cb_OpcEnumdlls.Click += new System.EventHandler(this.cb_OpcEnumdlls_Click);
            // 
            // cb_CSVLogging
            // 
            this.cb_CSVLogging.AutoSize = true;
            this.cb_CSVLogging.Checked = true;
            this.cb_CSVLogging.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_CSVLogging.Location = new System.Drawing.Point(6, 228);
            this.cb_CSVLogging.Name = "cb_CSVLogging";
            this.cb_CSVLogging.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cb_CSVLogging.Size = new System.Drawing.Size(178, 17);
            this.cb_CSVLogging.TabIndex = 15;
            this.cb_CSVLogging.TabStop = false;
            this.cb_CSVLogging.Text = "Enable OPC Expert CSV logging";
            this.cb_CSVLogging.UseVisualStyleBackColor = true;
            this.cb_CSVLogging.Visible = false;
            // 
            // nud_PrevProjects
            // 
            this.nud_PrevProjects.Location = new System.Drawing.Point(116, 166);
            this.nud_PrevProjects.Maximum = new decimal(new int[] { 9, 0, 0, 0 });
            this.nud_PrevProjects.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nud_PrevProjects.Name = "nud_PrevProjects";
            this.nud_PrevProjects.Size = new System.Drawing.Size(59, 20);
            this.nud_PrevProjects.TabIndex = 12;
            this.nud_PrevProjects.TabStop = false;
            this.nud_PrevProjects.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_PrevProjects.Value = new decimal(new int[] { 9, 0, 0, 0 });
            this.nud_PrevProjects.ValueChanged += new System.EventHandler(this.nud_PrevProjects_ValueChanged);
            // 
            // cbOpenAutoRecFile
            // 
            this.cbOpenAutoRecFile.AutoSize = true;
            this.cbOpenAutoRecFile.Enabled = false;
            this.cbOpenAutoRecFile.Location = new System.Drawing.Point(202, 226);
            this.cbOpenAutoRecFile.Name = "cbOpenAutoRecFile";
            this.cbOpenAutoRecFile.Size = new System.Drawing.Size(186, 17);
            this.cbOpenAutoRecFile.TabIndex = 10;
            this.cbOpenAutoRecFile.TabStop = false;
            this.cbOpenAutoRecFile.Text = "Open auto-recovery file on startup";
            this.cbOpenAutoRecFile.UseVisualStyleBackColor = true;
            this.cbOpenAutoRecFile.Visible = false;
            // 
            // cbAutoOpenProject
            // 
            this.cbAutoOpenProject.AutoSize = true;
            this.cbAutoOpenProject.Checked = true;
            this.cbAutoOpenProject.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbAutoOpenProject.Location = new System.Drawing.Point(5, 188);
            this.cbAutoOpenProject.Name = "cbAutoOpenProject";
            this.cbAutoOpenProject.Size = new System.Drawing.Size(326, 17);
            this.cbAutoOpenProject.TabIndex = 5;
            this.cbAutoOpenProject.TabStop = false;
            this.cbAutoOpenProject.Text = "Automatically open last used project file when OPC Expert starts";
            this.cbAutoOpenProject.UseVisualStyleBackColor = true;
            this.cbAutoOpenProject.CheckedChanged += new System.EventHandler(this.cbAutoOpenProject_CheckedChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(179, 191);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(131, 13);
            this.label6.TabIndex = 4;
            this.label6.Text = "projects in the \"File\" menu";
            // 
            // cbShowPrevProjects
            // 
            this.cbShowPrevProjects.AutoSize = true;
            this.cbShowPrevProjects.Checked = true;
            this.cbShowPrevProjects.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbShowPrevProjects.Location = new System.Drawing.Point(5, 168);
            this.cbShowPrevProjects.Name = "cbShowPrevProjects";
            this.cbShowPrevProjects.Size = new System.Drawing.Size(114, 17);
            this.cbShowPrevProjects.TabIndex = 2;
            this.cbShowPrevProjects.TabStop = false;
            this.cbShowPrevProjects.Text = "Show the previous";
            this.cbShowPrevProjects.UseVisualStyleBackColor = true;
            this.cbShowPrevProjects.CheckedChanged += new System.EventHandler(this.cbShowPrevProjects_CheckedChanged);
            // 
            // cb_IsToolBarVisable
            // 
            this.cb_IsToolBarVisable.AutoSize = true;
            this.cb_IsToolBarVisable.Checked = true;
            this.cb_IsToolBarVisable.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_IsToolBarVisable.Location = new System.Drawing.Point(6, 208);
            this.cb_IsToolBarVisable.Name = "cb_IsToolBarVisable";
            this.cb_IsToolBarVisable.Size = new System.Drawing.Size(161, 17);
            this.cb_IsToolBarVisable.TabIndex = 0;
            this.cb_IsToolBarVisable.TabStop = false;
            this.cb_IsToolBarVisable.Text = "Show Quick Access Toolbar";
            this.cb_IsToolBarVisable.UseVisualStyleBackColor = true;
            this.cb_IsToolBarVisable.Visible = false;
            this.cb_IsToolBarVisable.CheckedChanged += new System.EventHandler(this.cb_IsToolBarVisable_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label30);
            this.groupBox2.Controls.Add(this.comboBox1);
            this.groupBox2.Controls.Add(this.label29);
            this.groupBox2.Controls.Add(this.tb_Decimal);
            this.groupBox2.Controls.Add(this.label28);
            this.groupBox2.Controls.Add(this.nud_InterruptWaitTime);
            this.groupBox2.Controls.Add(this.cb_DismissInterrupts);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.tb_Separator);
            this.groupBox2.Controls.Add(this.cb_EnableRTDServer);
            this.groupBox2.Controls.Add(this.cb_OnlyValuesExcel);
            this.groupBox2.Location = new System.Drawing.Point(4, 123);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(341, 127);
            this.groupBox2.TabIndex = 24;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Microsoft Excel connectivity";
            // 
            // label30
            // 
            this.label30.AutoSize = true;
            this.label30.Location = new System.Drawing.Point(30, 89);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(55, 13);
            this.label30.TabIndex = 32;
            this.label30.Text = "Language";
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "Basque - DENB.ERR.DAT",
            "Catalan - RTDR",
            "Dutch - RTG",
            "English - RTD",
            "Hungarian - VIA",
            "Italian - DATITEMPOREALE",
            "Polish - DANE.CZASU.RZECZ",
            "Russian - ДРВ",
            "Spanish - RDTR",
            "Turkish - GZV"});
            this.comboBox1.Location = new System.Drawing.Point(91, 85);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(200, 21);
            this.comboBox1.Sorted = true;
            this.comboBox1.TabIndex = 28;
            // 
            // label29
            // 
            this.label29.AutoSize = true;
            this.label29.Location = new System.Drawing.Point(287, 22);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(45, 13);
            this.label29.TabIndex = 30;
            this.label29.Text = "Decimal";
            // 
            // tb_Decimal
            // 
            this.tb_Decimal.Location = new System.Drawing.Point(262, 20);
            this.tb_Decimal.Name = "tb_Decimal";
            this.tb_Decimal.Size = new System.Drawing.Size(25, 20);
            this.tb_Decimal.TabIndex = 24;
            // 
            // label28
            // 
            this.label28.AutoSize = true;
            this.label28.Location = new System.Drawing.Point(289, 64);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(43, 13);
            this.label28.TabIndex = 28;
            this.label28.Text = "minutes";
            // 
            // nud_InterruptWaitTime
            // 
            this.nud_InterruptWaitTime.Enabled = false;
            this.nud_InterruptWaitTime.Location = new System.Drawing.Point(230, 60);
            this.nud_InterruptWaitTime.Maximum = new decimal(new int[] { 9999999, 0, 0, 0 });
            this.nud_InterruptWaitTime.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nud_InterruptWaitTime.Name = "nud_InterruptWaitTime";
            this.nud_InterruptWaitTime.Size = new System.Drawing.Size(59, 20);
            this.nud_InterruptWaitTime.TabIndex = 27;
            this.nud_InterruptWaitTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_InterruptWaitTime.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // cb_DismissInterrupts
            // 
            this.cb_DismissInterrupts.AutoSize = true;
            this.cb_DismissInterrupts.Location = new System.Drawing.Point(14, 63);
            this.cb_DismissInterrupts.Name = "cb_DismissInterrupts";
            this.cb_DismissInterrupts.Size = new System.Drawing.Size(220, 17);
            this.cb_DismissInterrupts.TabIndex = 26;
            this.cb_DismissInterrupts.Text = "Dismiss data interrupts unless longer than";
            this.cb_DismissInterrupts.UseVisualStyleBackColor = true;
            this.cb_DismissInterrupts.CheckedChanged += new System.EventHandler(this.cb_DismissInterrupts_CheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(192, 22);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(53, 13);
            this.label7.TabIndex = 25;
            this.label7.Text = "Separator";
            // 
            // tb_Separator
            // 
            this.tb_Separator.Location = new System.Drawing.Point(165, 20);
            this.tb_Separator.Name = "tb_Separator";
            this.tb_Separator.Size = new System.Drawing.Size(25, 20);
            this.tb_Separator.TabIndex = 23;
            // 
            // cb_EnableRTDServer
            // 
            this.cb_EnableRTDServer.AutoSize = true;
            this.cb_EnableRTDServer.Location = new System.Drawing.Point(14, 21);
            this.cb_EnableRTDServer.Name = "cb_EnableRTDServer";
            this.cb_EnableRTDServer.Size = new System.Drawing.Size(129, 17);
            this.cb_EnableRTDServer.TabIndex = 22;
            this.cb_EnableRTDServer.Text = "Enable Excel features";
            this.cb_EnableRTDServer.UseVisualStyleBackColor = true;
            this.cb_EnableRTDServer.CheckedChanged += new System.EventHandler(this.cb_EnableRTDServer_CheckedChanged);
            // 
            // cb_OnlyValuesExcel
            // 
            this.cb_OnlyValuesExcel.AutoSize = true;
            this.cb_OnlyValuesExcel.Location = new System.Drawing.Point(14, 42);
            this.cb_OnlyValuesExcel.Name = "cb_OnlyValuesExcel";
            this.cb_OnlyValuesExcel.Size = new System.Drawing.Size(236, 17);
            this.cb_OnlyValuesExcel.TabIndex = 25;
            this.cb_OnlyValuesExcel.Text = "Show connection status when disconnected";
            this.cb_OnlyValuesExcel.UseVisualStyleBackColor = true;
            // 
            // cb_UseGuiFriendlyName
            // 
            this.cb_UseGuiFriendlyName.AutoSize = true;
            this.cb_UseGuiFriendlyName.Location = new System.Drawing.Point(7, 59);
            this.cb_UseGuiFriendlyName.Name = "cb_UseGuiFriendlyName";
            this.cb_UseGuiFriendlyName.Size = new System.Drawing.Size(247, 17);
            this.cb_UseGuiFriendlyName.TabIndex = 23;
            this.cb_UseGuiFriendlyName.Text = "Display description before identifier on treeview";
            this.tt_ToTip.SetToolTip(this.cb_UseGuiFriendlyName, "OPC Expert will switch the display of server discription and server identifier (ProgID, Url, etc.)\r\n\r\nUnchecked = Identifier (Description)\r\nChecked = Description (Identifier)\r\n");
            this.cb_UseGuiFriendlyName.UseVisualStyleBackColor = true;
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(238, 280);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 9;
            this.btn_OK.Text = "&OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Location = new System.Drawing.Point(326, 280);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 11;
            this.btn_Cancel.Text = "&Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // btn_Apply
            // 
            this.btn_Apply.Enabled = false;
            this.btn_Apply.Location = new System.Drawing.Point(412, 280);
            this.btn_Apply.Name = "btn_Apply";
            this.btn_Apply.Size = new System.Drawing.Size(75, 23);
            this.btn_Apply.TabIndex = 10;
            this.btn_Apply.Text = "&Apply";
            this.btn_Apply.UseVisualStyleBackColor = true;
            this.btn_Apply.Click += new System.EventHandler(this.btn_Apply_Click);
            // 
            // pNetwork
            // 
            this.pNetwork.BackColor = System.Drawing.Color.White;
            this.pNetwork.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pNetwork.Controls.Add(this.gbNetwork);
            this.pNetwork.Location = new System.Drawing.Point(127, 10);
            this.pNetwork.Name = "pNetwork";
            this.pNetwork.Size = new System.Drawing.Size(360, 260);
            this.pNetwork.TabIndex = 6;
            // 
            // gbNetwork
            // 
            this.gbNetwork.Controls.Add(this.gpNetworkOptions);
            this.gbNetwork.Location = new System.Drawing.Point(3, 3);
            this.gbNetwork.Name = "gbNetwork";
            this.gbNetwork.Size = new System.Drawing.Size(354, 227);
            this.gbNetwork.TabIndex = 7;
            this.gbNetwork.TabStop = false;
            this.gbNetwork.Text = "Network connectivity";
            // 
            // gpNetworkOptions
            // 
            this.gpNetworkOptions.Controls.Add(this.pNetworkOptions);
            this.gpNetworkOptions.Controls.Add(this.cbNetworkMonitor);
            this.gpNetworkOptions.Location = new System.Drawing.Point(6, 21);
            this.gpNetworkOptions.Name = "gpNetworkOptions";
            this.gpNetworkOptions.Size = new System.Drawing.Size(339, 121);
            this.gpNetworkOptions.TabIndex = 9;
            this.gpNetworkOptions.TabStop = false;
            // 
            // pNetworkOptions
            // 
            this.pNetworkOptions.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pNetworkOptions.Controls.Add(this.nud_NetworkFailures);
            this.pNetworkOptions.Controls.Add(this.nud_NetTimeout);
            this.pNetworkOptions.Controls.Add(this.nud_NetCheckRate);
            this.pNetworkOptions.Controls.Add(this.label5);
            this.pNetworkOptions.Controls.Add(this.label4);
            this.pNetworkOptions.Controls.Add(this.label3);
            this.pNetworkOptions.Controls.Add(this.label2);
            this.pNetworkOptions.Controls.Add(this.label1);
            this.pNetworkOptions.Controls.Add(this.lblnetavail);
            this.pNetworkOptions.Location = new System.Drawing.Point(11, 17);
            this.pNetworkOptions.Name = "pNetworkOptions";
            this.pNetworkOptions.Size = new System.Drawing.Size(318, 94);
            this.pNetworkOptions.TabIndex = 6;
            // 
            // nud_NetworkFailures
            // 
            this.nud_NetworkFailures.Location = new System.Drawing.Point(167, 63);
            this.nud_NetworkFailures.Name = "nud_NetworkFailures";
            this.nud_NetworkFailures.Size = new System.Drawing.Size(68, 20);
            this.nud_NetworkFailures.TabIndex = 11;
            this.nud_NetworkFailures.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_NetworkFailures.ValueChanged += new System.EventHandler(this.nud_NetworkFailures_ValueChanged);
            // 
            // nud_NetTimeout
            // 
            this.nud_NetTimeout.Location = new System.Drawing.Point(66, 36);
            this.nud_NetTimeout.Maximum = new decimal(new int[] { 600000, 0, 0, 0 });
            this.nud_NetTimeout.Minimum = new decimal(new int[] { 100, 0, 0, 0 });
            this.nud_NetTimeout.Name = "nud_NetTimeout";
            this.nud_NetTimeout.Size = new System.Drawing.Size(69, 20);
            this.nud_NetTimeout.TabIndex = 10;
            this.nud_NetTimeout.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_NetTimeout.Value = new decimal(new int[] { 100, 0, 0, 0 });
            this.nud_NetTimeout.ValueChanged += new System.EventHandler(this.nud_NetTimeout_ValueChanged);
            // 
            // nud_NetCheckRate
            // 
            this.nud_NetCheckRate.Location = new System.Drawing.Point(178, 11);
            this.nud_NetCheckRate.Maximum = new decimal(new int[] { 600000, 0, 0, 0 });
            this.nud_NetCheckRate.Minimum = new decimal(new int[] { 100, 0, 0, 0 });
            this.nud_NetCheckRate.Name = "nud_NetCheckRate";
            this.nud_NetCheckRate.Size = new System.Drawing.Size(74, 20);
            this.nud_NetCheckRate.TabIndex = 9;
            this.nud_NetCheckRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_NetCheckRate.Value = new decimal(new int[] { 100, 0, 0, 0 });
            this.nud_NetCheckRate.ValueChanged += new System.EventHandler(this.nud_NetCheckRate_ValueChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(241, 65);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(40, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "failures";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(10, 65);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(152, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Declare a lost connection after";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(137, 38);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(178, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "milliseconds for computer to respond";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(10, 38);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Wait up to\r\n";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(252, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "milliseconds";
            // 
            // lblnetavail
            // 
            this.lblnetavail.AutoSize = true;
            this.lblnetavail.Location = new System.Drawing.Point(10, 13);
            this.lblnetavail.Name = "lblnetavail";
            this.lblnetavail.Size = new System.Drawing.Size(162, 13);
            this.lblnetavail.TabIndex = 0;
            this.lblnetavail.Text = "Check network availability every ";
            // 
            // cbNetworkMonitor
            // 
            this.cbNetworkMonitor.AutoSize = true;
            this.cbNetworkMonitor.Checked = true;
            this.cbNetworkMonitor.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbNetworkMonitor.Location = new System.Drawing.Point(15, -1);
            this.cbNetworkMonitor.Name = "cbNetworkMonitor";
            this.cbNetworkMonitor.Size = new System.Drawing.Size(204, 17);
            this.cbNetworkMonitor.TabIndex = 8;
            this.cbNetworkMonitor.Text = "Check network availability periodically";
            this.cbNetworkMonitor.UseVisualStyleBackColor = true;
            this.cbNetworkMonitor.CheckedChanged += new System.EventHandler(this.cbNetworkMonitorRate_CheckedChanged);
            this.cbNetworkMonitor.MouseHover += new System.EventHandler(this.cbNetworkMonitor_MouseHover);
            // 
            // pOPCClient
            // 
            this.pOPCClient.AutoScroll = true;
            this.pOPCClient.BackColor = System.Drawing.Color.White;
            this.pOPCClient.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pOPCClient.Controls.Add(this.groupBox11);
            this.pOPCClient.Controls.Add(this.cb_UrlHostnameScheme);
            this.pOPCClient.Controls.Add(this.groupBox10);
            this.pOPCClient.Controls.Add(this.groupBox9);
            this.pOPCClient.Controls.Add(this.groupBox8);
            this.pOPCClient.Controls.Add(this.groupBox7);
            this.pOPCClient.Controls.Add(this.gbTrending);
            this.pOPCClient.Controls.Add(this.cb_RunAsService);
            this.pOPCClient.Controls.Add(this.gpRunWindowsService);
            this.pOPCClient.Controls.Add(this.cb_ACAlarm);
            this.pOPCClient.Controls.Add(this.ACGroupbox);
            this.pOPCClient.Controls.Add(this.cb_ReconnectionCallback);
            this.pOPCClient.Controls.Add(this.gb_ReconnectionCallback);
            this.pOPCClient.Controls.Add(this.groupBox1);
            this.pOPCClient.Controls.Add(this.cbServerMonitor);
            this.pOPCClient.Controls.Add(this.gb_ServerMonitor);
            this.pOPCClient.Location = new System.Drawing.Point(127, 10);
            this.pOPCClient.Name = "pOPCClient";
            this.pOPCClient.Size = new System.Drawing.Size(360, 260);
            this.pOPCClient.TabIndex = 6;
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.cb_InitiateCSVLogging);
            this.groupBox11.Location = new System.Drawing.Point(6, 311);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(330, 40);
            this.groupBox11.TabIndex = 16;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "Logging";
            // 
            // cb_InitiateCSVLogging
            // 
            this.cb_InitiateCSVLogging.AutoSize = true;
            this.cb_InitiateCSVLogging.Location = new System.Drawing.Point(9, 16);
            this.cb_InitiateCSVLogging.Name = "cb_InitiateCSVLogging";
            this.cb_InitiateCSVLogging.Size = new System.Drawing.Size(163, 17);
            this.cb_InitiateCSVLogging.TabIndex = 17;
            this.cb_InitiateCSVLogging.Text = "Log server monitoring to CSV";
            this.cb_InitiateCSVLogging.UseVisualStyleBackColor = true;
            this.cb_InitiateCSVLogging.CheckedChanged += new System.EventHandler(this.cb_InitiateCSVLogging_CheckedChanged);
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new System.Drawing.Point(15, 146);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(84, 13);
            this.label27.TabIndex = 25;
            this.label27.Text = "URL host name:";
            // 
            // cb_UrlHostnameScheme
            // 
            this.cb_UrlHostnameScheme.FormattingEnabled = true;
            this.cb_UrlHostnameScheme.Location = new System.Drawing.Point(108, 594);
            this.cb_UrlHostnameScheme.Name = "cb_UrlHostnameScheme";
            this.cb_UrlHostnameScheme.Size = new System.Drawing.Size(169, 21);
            this.cb_UrlHostnameScheme.TabIndex = 20;
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.label24);
            this.groupBox10.Controls.Add(this.cb_WriteOnlyToWriteable);
            this.groupBox10.Controls.Add(this.cb_VerifyOnWrite);
            this.groupBox10.Controls.Add(this.label8);
            this.groupBox10.Controls.Add(this.nud_VerifyTime);
            this.groupBox10.Location = new System.Drawing.Point(6, 358);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(330, 88);
            this.groupBox10.TabIndex = 17;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "Writing";
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Enabled = false;
            this.label24.Location = new System.Drawing.Point(110, 67);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(140, 13);
            this.label24.TabIndex = 40;
            this.label24.Text = "seconds before reading item";
            this.tt_ToTip.SetToolTip(this.label24, resources.GetString("label24.ToolTip"));
            // 
            // cb_WriteOnlyToWriteable
            // 
            this.cb_WriteOnlyToWriteable.AutoSize = true;
            this.cb_WriteOnlyToWriteable.Location = new System.Drawing.Point(6, 18);
            this.cb_WriteOnlyToWriteable.Name = "cb_WriteOnlyToWriteable";
            this.cb_WriteOnlyToWriteable.Size = new System.Drawing.Size(232, 30);
            this.cb_WriteOnlyToWriteable.TabIndex = 18;
            this.cb_WriteOnlyToWriteable.Text = "Only allow writing to writable items \r\n                    (do not write to read-only items)";
            this.cb_WriteOnlyToWriteable.UseVisualStyleBackColor = true;
            this.cb_WriteOnlyToWriteable.CheckedChanged += new System.EventHandler(this.cb_WriteOnlyToWriteable_CheckedChanged);
            // 
            // cb_VerifyOnWrite
            // 
            this.cb_VerifyOnWrite.AutoSize = true;
            this.cb_VerifyOnWrite.Location = new System.Drawing.Point(6, 47);
            this.cb_VerifyOnWrite.Name = "cb_VerifyOnWrite";
            this.cb_VerifyOnWrite.Size = new System.Drawing.Size(283, 17);
            this.cb_VerifyOnWrite.TabIndex = 19;
            this.cb_VerifyOnWrite.Text = "Verify write was successful by immediately reading item";
            this.tt_ToTip.SetToolTip(this.cb_VerifyOnWrite, resources.GetString("cb_VerifyOnWrite.ToolTip"));
            this.cb_VerifyOnWrite.UseVisualStyleBackColor = true;
            this.cb_VerifyOnWrite.CheckedChanged += new System.EventHandler(this.cb_VerifyOnWrite_CheckedChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Enabled = false;
            this.label8.Location = new System.Drawing.Point(24, 68);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(32, 13);
            this.label8.TabIndex = 39;
            this.label8.Text = "Wait ";
            this.tt_ToTip.SetToolTip(this.label8, resources.GetString("label8.ToolTip"));
            // 
            // nud_VerifyTime
            // 
            this.nud_VerifyTime.Enabled = false;
            this.nud_VerifyTime.Location = new System.Drawing.Point(56, 64);
            this.nud_VerifyTime.Name = "nud_VerifyTime";
            this.nud_VerifyTime.Size = new System.Drawing.Size(50, 20);
            this.nud_VerifyTime.TabIndex = 20;
            this.nud_VerifyTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tt_ToTip.SetToolTip(this.nud_VerifyTime, resources.GetString("nud_VerifyTime.ToolTip"));
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.nud_BadQualityReconnectTries);
            this.groupBox9.Controls.Add(this.cb_RunStartSequence);
            this.groupBox9.Controls.Add(this.cb_InitialSyncRead);
            this.groupBox9.Controls.Add(this.cb_NoBadQuality);
            this.groupBox9.Controls.Add(this.cb_BadQualityReconnectTries);
            this.groupBox9.Controls.Add(this.ch_GroupEnable);
            this.groupBox9.Controls.Add(this.mtbSubRate);
            this.groupBox9.Controls.Add(this.lblMilli);
            this.groupBox9.Controls.Add(this.lblDefaultrate);
            this.groupBox9.Location = new System.Drawing.Point(7, 717);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(330, 136);
            this.groupBox9.TabIndex = 20;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Items";
            // 
            // nud_BadQualityReconnectTries
            // 
            this.nud_BadQualityReconnectTries.Enabled = false;
            this.nud_BadQualityReconnectTries.Location = new System.Drawing.Point(151, 89);
            this.nud_BadQualityReconnectTries.Name = "nud_BadQualityReconnectTries";
            this.nud_BadQualityReconnectTries.Size = new System.Drawing.Size(39, 20);
            this.nud_BadQualityReconnectTries.TabIndex = 33;
            this.nud_BadQualityReconnectTries.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tt_ToTip.SetToolTip(this.nud_BadQualityReconnectTries, resources.GetString("nud_BadQualityReconnectTries.ToolTip"));
            this.nud_BadQualityReconnectTries.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // cb_RunStartSequence
            // 
            this.cb_RunStartSequence.AutoSize = true;
            this.cb_RunStartSequence.Location = new System.Drawing.Point(6, 17);
            this.cb_RunStartSequence.Name = "cb_RunStartSequence";
            this.cb_RunStartSequence.Size = new System.Drawing.Size(141, 17);
            this.cb_RunStartSequence.TabIndex = 28;
            this.cb_RunStartSequence.Text = "Retry adding failed items";
            this.tt_ToTip.SetToolTip(this.cb_RunStartSequence, resources.GetString("cb_RunStartSequence.ToolTip"));
            this.cb_RunStartSequence.UseVisualStyleBackColor = true;
            // 
            // cb_InitialSyncRead
            // 
            this.cb_InitialSyncRead.AutoSize = true;
            this.cb_InitialSyncRead.Location = new System.Drawing.Point(6, 112);
            this.cb_InitialSyncRead.Name = "cb_InitialSyncRead";
            this.cb_InitialSyncRead.Size = new System.Drawing.Size(315, 17);
            this.cb_InitialSyncRead.TabIndex = 34;
            this.cb_InitialSyncRead.Text = "Perform an initial synchronous read on items when subscribed";
            this.tt_ToTip.SetToolTip(this.cb_InitialSyncRead, resources.GetString("cb_InitialSyncRead.ToolTip"));
            this.cb_InitialSyncRead.UseVisualStyleBackColor = true;
            // 
            // cb_NoBadQuality
            // 
            this.cb_NoBadQuality.AutoSize = true;
            this.cb_NoBadQuality.Location = new System.Drawing.Point(6, 72);
            this.cb_NoBadQuality.Name = "cb_NoBadQuality";
            this.cb_NoBadQuality.Size = new System.Drawing.Size(229, 17);
            this.cb_NoBadQuality.TabIndex = 31;
            this.cb_NoBadQuality.Text = "Do not set items to bad when reconnecting";
            this.tt_ToTip.SetToolTip(this.cb_NoBadQuality, resources.GetString("cb_NoBadQuality.ToolTip"));
            this.cb_NoBadQuality.UseVisualStyleBackColor = true;
            this.cb_NoBadQuality.CheckedChanged += new System.EventHandler(this.cb_NoBadQuality_CheckedChanged);
            // 
            // cb_BadQualityReconnectTries
            // 
            this.cb_BadQualityReconnectTries.AutoSize = true;
            this.cb_BadQualityReconnectTries.Enabled = false;
            this.cb_BadQualityReconnectTries.Location = new System.Drawing.Point(22, 92);
            this.cb_BadQualityReconnectTries.Name = "cb_BadQualityReconnectTries";
            this.cb_BadQualityReconnectTries.Size = new System.Drawing.Size(286, 17);
            this.cb_BadQualityReconnectTries.TabIndex = 32;
            this.cb_BadQualityReconnectTries.Text = "Show bad quality after                reconnect attempts fail";
            this.tt_ToTip.SetToolTip(this.cb_BadQualityReconnectTries, resources.GetString("cb_BadQualityReconnectTries.ToolTip"));
            this.cb_BadQualityReconnectTries.UseVisualStyleBackColor = true;
            this.cb_BadQualityReconnectTries.CheckedChanged += new System.EventHandler(this.cb_BadQualityReconnectTries_CheckedChanged);
            // 
            // ch_GroupEnable
            // 
            this.ch_GroupEnable.AutoSize = true;
            this.ch_GroupEnable.Location = new System.Drawing.Point(6, 36);
            this.ch_GroupEnable.Name = "ch_GroupEnable";
            this.ch_GroupEnable.Size = new System.Drawing.Size(140, 17);
            this.ch_GroupEnable.TabIndex = 29;
            this.ch_GroupEnable.Text = "Process items as groups";
            this.ch_GroupEnable.UseVisualStyleBackColor = true;
            // 
            // mtbSubRate
            // 
            this.mtbSubRate.Location = new System.Drawing.Point(182, 51);
            this.mtbSubRate.Maximum = new decimal(new int[] { 90000000, 0, 0, 0 });
            this.mtbSubRate.Name = "mtbSubRate";
            this.mtbSubRate.Size = new System.Drawing.Size(57, 20);
            this.mtbSubRate.TabIndex = 30;
            this.mtbSubRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.mtbSubRate.ValueChanged += new System.EventHandler(this.mtbSubRate_ValueChanged);
            // 
            // lblMilli
            // 
            this.lblMilli.AutoSize = true;
            this.lblMilli.Location = new System.Drawing.Point(245, 53);
            this.lblMilli.Name = "lblMilli";
            this.lblMilli.Size = new System.Drawing.Size(63, 13);
            this.lblMilli.TabIndex = 30;
            this.lblMilli.Text = "milliseconds";
            // 
            // lblDefaultrate
            // 
            this.lblDefaultrate.AccessibleName = "";
            this.lblDefaultrate.AutoSize = true;
            this.lblDefaultrate.Location = new System.Drawing.Point(29, 53);
            this.lblDefaultrate.Name = "lblDefaultrate";
            this.lblDefaultrate.Size = new System.Drawing.Size(157, 13);
            this.lblDefaultrate.TabIndex = 28;
            this.lblDefaultrate.Text = "Default group subscription rate: ";
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.cb_AuthenticationLevel);
            this.groupBox8.Controls.Add(this.label26);
            this.groupBox8.Controls.Add(this.cb_SubscriptionRead);
            this.groupBox8.Controls.Add(this.cb_PollServers);
            this.groupBox8.Location = new System.Drawing.Point(6, 629);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(331, 81);
            this.groupBox8.TabIndex = 19;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Connection";
            // 
            // cb_AuthenticationLevel
            // 
            this.cb_AuthenticationLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_AuthenticationLevel.FormattingEnabled = true;
            this.cb_AuthenticationLevel.Items.AddRange(new object[] {
            "Default",
            "None",
            "Connect",
            "Call",
            "Packet",
            "Packet Integrity",
            "Packet Privacy"});
            this.cb_AuthenticationLevel.Location = new System.Drawing.Point(152, 54);
            this.cb_AuthenticationLevel.Name = "cb_AuthenticationLevel";
            this.cb_AuthenticationLevel.Size = new System.Drawing.Size(115, 21);
            this.cb_AuthenticationLevel.TabIndex = 27;
            this.tt_ToTip.SetToolTip(this.cb_AuthenticationLevel, resources.GetString("cb_AuthenticationLevel.ToolTip"));
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(8, 58);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(145, 13);
            this.label26.TabIndex = 33;
            this.label26.Text = "DCOM Authentication Level: ";
            this.tt_ToTip.SetToolTip(this.label26, resources.GetString("label26.ToolTip"));
            // 
            // cb_SubscriptionRead
            // 
            this.cb_SubscriptionRead.AutoSize = true;
            this.cb_SubscriptionRead.Location = new System.Drawing.Point(8, 17);
            this.cb_SubscriptionRead.Name = "cb_SubscriptionRead";
            this.cb_SubscriptionRead.Size = new System.Drawing.Size(123, 17);
            this.cb_SubscriptionRead.TabIndex = 25;
            this.cb_SubscriptionRead.Text = "Optimize polling calls";
            this.tt_ToTip.SetToolTip(this.cb_SubscriptionRead, resources.GetString("cb_SubscriptionRead.ToolTip"));
            this.cb_SubscriptionRead.UseVisualStyleBackColor = true;
            // 
            // cb_PollServers
            // 
            this.cb_PollServers.AutoSize = true;
            this.cb_PollServers.Location = new System.Drawing.Point(8, 36);
            this.cb_PollServers.Name = "cb_PollServers";
            this.cb_PollServers.Size = new System.Drawing.Size(180, 17);
            this.cb_PollServers.TabIndex = 26;
            this.cb_PollServers.Text = "Poll all servers (do not subscribe)";
            this.tt_ToTip.SetToolTip(this.cb_PollServers, resources.GetString("cb_PollServers.ToolTip"));
            this.cb_PollServers.UseVisualStyleBackColor = true;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.groupBox12);
            this.groupBox7.Controls.Add(this.label27);
            this.groupBox7.Controls.Add(this.cb_UseGuiFriendlyName);
            this.groupBox7.Controls.Add(this.cb_GetItemPropertiesOnBrowse);
            this.groupBox7.Controls.Add(this.cb_OPCBrowse20);
            this.groupBox7.Location = new System.Drawing.Point(6, 451);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(331, 172);
            this.groupBox7.TabIndex = 18;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Browsing";
            // 
            // groupBox12
            // 
            this.groupBox12.Controls.Add(this.rb_Browse100DaElements);
            this.groupBox12.Controls.Add(this.rb_BrowseAllDaElements);
            this.groupBox12.Location = new System.Drawing.Point(6, 79);
            this.groupBox12.Name = "groupBox12";
            this.groupBox12.Size = new System.Drawing.Size(319, 59);
            this.groupBox12.TabIndex = 19;
            this.groupBox12.TabStop = false;
            this.groupBox12.Text = "Browse strategy";
            // 
            // rb_Browse100DaElements
            // 
            this.rb_Browse100DaElements.AutoSize = true;
            this.rb_Browse100DaElements.Checked = true;
            this.rb_Browse100DaElements.Location = new System.Drawing.Point(8, 19);
            this.rb_Browse100DaElements.Name = "rb_Browse100DaElements";
            this.rb_Browse100DaElements.Size = new System.Drawing.Size(157, 17);
            this.rb_Browse100DaElements.TabIndex = 1;
            this.rb_Browse100DaElements.TabStop = true;
            this.rb_Browse100DaElements.Text = " Find 100 elements at a time";
            this.rb_Browse100DaElements.UseVisualStyleBackColor = true;
            // 
            // rb_BrowseAllDaElements
            // 
            this.rb_BrowseAllDaElements.AutoSize = true;
            this.rb_BrowseAllDaElements.Location = new System.Drawing.Point(8, 37);
            this.rb_BrowseAllDaElements.Name = "rb_BrowseAllDaElements";
            this.rb_BrowseAllDaElements.Size = new System.Drawing.Size(145, 17);
            this.rb_BrowseAllDaElements.TabIndex = 2;
            this.rb_BrowseAllDaElements.TabStop = true;
            this.rb_BrowseAllDaElements.Text = " Find all elements at once";
            this.rb_BrowseAllDaElements.UseVisualStyleBackColor = true;
            // 
            // cb_GetItemPropertiesOnBrowse
            // 
            this.cb_GetItemPropertiesOnBrowse.AutoSize = true;
            this.cb_GetItemPropertiesOnBrowse.Location = new System.Drawing.Point(7, 39);
            this.cb_GetItemPropertiesOnBrowse.Name = "cb_GetItemPropertiesOnBrowse";
            this.cb_GetItemPropertiesOnBrowse.Size = new System.Drawing.Size(166, 17);
            this.cb_GetItemPropertiesOnBrowse.TabIndex = 22;
            this.cb_GetItemPropertiesOnBrowse.Text = "Get item properties on browse";
            this.cb_GetItemPropertiesOnBrowse.UseVisualStyleBackColor = true;
            this.cb_GetItemPropertiesOnBrowse.CheckedChanged += new System.EventHandler(this.cb_GetItemPropertiesOnBrowse_CheckedChanged);
            // 
            // cb_OPCBrowse20
            // 
            this.cb_OPCBrowse20.AutoSize = true;
            this.cb_OPCBrowse20.Location = new System.Drawing.Point(7, 20);
            this.cb_OPCBrowse20.Name = "cb_OPCBrowse20";
            this.cb_OPCBrowse20.Size = new System.Drawing.Size(126, 17);
            this.cb_OPCBrowse20.TabIndex = 21;
            this.cb_OPCBrowse20.Text = "Use OPC 2.0 Browse";
            this.cb_OPCBrowse20.UseVisualStyleBackColor = true;
            this.cb_OPCBrowse20.CheckedChanged += new System.EventHandler(this.cb_OPCBrowse20_CheckedChanged);
            // 
            // gbTrending
            // 
            this.gbTrending.Controls.Add(this.cb_UAServerUADA);
            this.gbTrending.Controls.Add(this.cb_UAServerUAHA);
            this.gbTrending.Location = new System.Drawing.Point(5, 861);
            this.gbTrending.Name = "gbTrending";
            this.gbTrending.Size = new System.Drawing.Size(332, 63);
            this.gbTrending.TabIndex = 21;
            this.gbTrending.TabStop = false;
            this.gbTrending.Text = "Trending";
            // 
            // cb_UAServerUADA
            // 
            this.cb_UAServerUADA.AutoSize = true;
            this.cb_UAServerUADA.Location = new System.Drawing.Point(7, 19);
            this.cb_UAServerUADA.Name = "cb_UAServerUADA";
            this.cb_UAServerUADA.Size = new System.Drawing.Size(200, 17);
            this.cb_UAServerUADA.TabIndex = 39;
            this.cb_UAServerUADA.Text = "Use OPC UA DA calls when required";
            this.tt_ToTip.SetToolTip(this.cb_UAServerUADA, resources.GetString("cb_UAServerUADA.ToolTip"));
            this.cb_UAServerUADA.UseVisualStyleBackColor = true;
            // 
            // cb_UAServerUAHA
            // 
            this.cb_UAServerUAHA.AutoSize = true;
            this.cb_UAServerUAHA.Location = new System.Drawing.Point(7, 40);
            this.cb_UAServerUAHA.Name = "cb_UAServerUAHA";
            this.cb_UAServerUAHA.Size = new System.Drawing.Size(200, 17);
            this.cb_UAServerUAHA.TabIndex = 40;
            this.cb_UAServerUAHA.Text = "Use OPC UA HA calls when required";
            this.tt_ToTip.SetToolTip(this.cb_UAServerUAHA, resources.GetString("cb_UAServerUAHA.ToolTip"));
            this.cb_UAServerUAHA.UseVisualStyleBackColor = true;
            // 
            // cb_RunAsService
            // 
            this.cb_RunAsService.AutoSize = true;
            this.cb_RunAsService.Location = new System.Drawing.Point(8, 1014);
            this.cb_RunAsService.Name = "cb_RunAsService";
            this.cb_RunAsService.Size = new System.Drawing.Size(211, 17);
            this.cb_RunAsService.TabIndex = 46;
            this.cb_RunAsService.Text = "&Run OPC Expert as a Windows service";
            this.cb_RunAsService.UseVisualStyleBackColor = true;
            this.cb_RunAsService.Visible = false;
            this.cb_RunAsService.CheckedChanged += new System.EventHandler(this.cb_RunAsService_CheckedChanged);
            // 
            // gpRunWindowsService
            // 
            this.gpRunWindowsService.Controls.Add(this.lbl_SaveFileText);
            this.gpRunWindowsService.Controls.Add(this.cb_SaveFile);
            this.gpRunWindowsService.Controls.Add(this.nud_ExpertChecksInSeconds);
            this.gpRunWindowsService.Controls.Add(this.label16);
            this.gpRunWindowsService.Controls.Add(this.gp_UserAccount);
            this.gpRunWindowsService.Controls.Add(this.cb_RestartOpcExpertService);
            this.gpRunWindowsService.Controls.Add(this.gb_StartUp);
            this.gpRunWindowsService.Enabled = false;
            this.gpRunWindowsService.Location = new System.Drawing.Point(5, 1015);
            this.gpRunWindowsService.Name = "gpRunWindowsService";
            this.gpRunWindowsService.Size = new System.Drawing.Size(332, 255);
            this.gpRunWindowsService.TabIndex = 23;
            this.gpRunWindowsService.TabStop = false;
            this.gpRunWindowsService.Visible = false;
            // 
            // lbl_SaveFileText
            // 
            this.lbl_SaveFileText.AutoSize = true;
            this.lbl_SaveFileText.Location = new System.Drawing.Point(8, 226);
            this.lbl_SaveFileText.Name = "lbl_SaveFileText";
            this.lbl_SaveFileText.Size = new System.Drawing.Size(83, 13);
            this.lbl_SaveFileText.TabIndex = 8;
            this.lbl_SaveFileText.Text = "Save file to use:";
            // 
            // cb_SaveFile
            // 
            this.cb_SaveFile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_SaveFile.FormattingEnabled = true;
            this.cb_SaveFile.Items.AddRange(new object[] {
            "None Selected",
            "Browse"});
            this.cb_SaveFile.Location = new System.Drawing.Point(96, 222);
            this.cb_SaveFile.MaxDropDownItems = 11;
            this.cb_SaveFile.Name = "cb_SaveFile";
            this.cb_SaveFile.Size = new System.Drawing.Size(223, 21);
            this.cb_SaveFile.TabIndex = 51;
            this.cb_SaveFile.TabStop = false;
            this.cb_SaveFile.SelectedIndexChanged += new System.EventHandler(this.cb_SaveFile_SelectedIndexChanged);
            // 
            // nud_ExpertChecksInSeconds
            // 
            this.nud_ExpertChecksInSeconds.Location = new System.Drawing.Point(122, 198);
            this.nud_ExpertChecksInSeconds.Maximum = new decimal(new int[] { 600, 0, 0, 0 });
            this.nud_ExpertChecksInSeconds.Name = "nud_ExpertChecksInSeconds";
            this.nud_ExpertChecksInSeconds.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.nud_ExpertChecksInSeconds.Size = new System.Drawing.Size(48, 20);
            this.nud_ExpertChecksInSeconds.TabIndex = 50;
            this.nud_ExpertChecksInSeconds.TabStop = false;
            this.nud_ExpertChecksInSeconds.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_ExpertChecksInSeconds.Value = new decimal(new int[] { 10, 0, 0, 0 });
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(173, 202);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(158, 13);
            this.label16.TabIndex = 5;
            this.label16.Text = "seconds after detecting a failure";
            // 
            // gp_UserAccount
            // 
            this.gp_UserAccount.Controls.Add(this.lblStatus);
            this.gp_UserAccount.Controls.Add(this.lblStat);
            this.gp_UserAccount.Controls.Add(this.label11);
            this.gp_UserAccount.Controls.Add(this.tb_Password);
            this.gp_UserAccount.Controls.Add(this.tb_AccountName);
            this.gp_UserAccount.Controls.Add(this.rbtn_ThisAccount);
            this.gp_UserAccount.Controls.Add(this.rbtn_System);
            this.gp_UserAccount.Location = new System.Drawing.Point(11, 26);
            this.gp_UserAccount.Name = "gp_UserAccount";
            this.gp_UserAccount.Size = new System.Drawing.Size(308, 94);
            this.gp_UserAccount.TabIndex = 43;
            this.gp_UserAccount.TabStop = false;
            this.gp_UserAccount.Text = "User Account";
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(160, 22);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(67, 13);
            this.lblStatus.TabIndex = 6;
            this.lblStatus.Text = "Not Running";
            // 
            // lblStat
            // 
            this.lblStat.AutoSize = true;
            this.lblStat.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStat.Location = new System.Drawing.Point(113, 22);
            this.lblStat.Name = "lblStat";
            this.lblStat.Size = new System.Drawing.Size(47, 13);
            this.lblStat.TabIndex = 5;
            this.lblStat.Text = "Status:";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(45, 71);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(53, 13);
            this.label11.TabIndex = 3;
            this.label11.Text = "&Password";
            // 
            // tb_Password
            // 
            this.tb_Password.Enabled = false;
            this.tb_Password.Location = new System.Drawing.Point(110, 68);
            this.tb_Password.Name = "tb_Password";
            this.tb_Password.Size = new System.Drawing.Size(140, 20);
            this.tb_Password.TabIndex = 50;
            this.tb_Password.TabStop = false;
            this.tb_Password.UseSystemPasswordChar = true;
            // 
            // tb_AccountName
            // 
            this.tb_AccountName.Enabled = false;
            this.tb_AccountName.Location = new System.Drawing.Point(110, 41);
            this.tb_AccountName.Name = "tb_AccountName";
            this.tb_AccountName.Size = new System.Drawing.Size(140, 20);
            this.tb_AccountName.TabIndex = 49;
            this.tb_AccountName.TabStop = false;
            this.tt_ToTip.SetToolTip(this.tb_AccountName, "If the user is not located on the local computer,\r\n make sure to specify the computer name (or domain)\r\n before the user name \r\n\r\nex:  computer2\\user1\r\nex: domain\\user1\r\n");
            // 
            // rbtn_ThisAccount
            // 
            this.rbtn_ThisAccount.AutoSize = true;
            this.rbtn_ThisAccount.Location = new System.Drawing.Point(19, 41);
            this.rbtn_ThisAccount.Name = "rbtn_ThisAccount";
            this.rbtn_ThisAccount.Size = new System.Drawing.Size(88, 17);
            this.rbtn_ThisAccount.TabIndex = 48;
            this.rbtn_ThisAccount.Text = "&This Account";
            this.rbtn_ThisAccount.UseVisualStyleBackColor = true;
            // 
            // rbtn_System
            // 
            this.rbtn_System.AutoSize = true;
            this.rbtn_System.Checked = true;
            this.rbtn_System.Location = new System.Drawing.Point(19, 20);
            this.rbtn_System.Name = "rbtn_System";
            this.rbtn_System.Size = new System.Drawing.Size(59, 17);
            this.rbtn_System.TabIndex = 47;
            this.rbtn_System.TabStop = true;
            this.rbtn_System.Text = "S&ystem";
            this.rbtn_System.UseVisualStyleBackColor = true;
            // 
            // cb_RestartOpcExpertService
            // 
            this.cb_RestartOpcExpertService.AutoSize = true;
            this.cb_RestartOpcExpertService.Checked = true;
            this.cb_RestartOpcExpertService.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_RestartOpcExpertService.Location = new System.Drawing.Point(7, 201);
            this.cb_RestartOpcExpertService.Name = "cb_RestartOpcExpertService";
            this.cb_RestartOpcExpertService.Size = new System.Drawing.Size(118, 17);
            this.cb_RestartOpcExpertService.TabIndex = 49;
            this.cb_RestartOpcExpertService.TabStop = false;
            this.cb_RestartOpcExpertService.Text = "Restart OPC E&xpert";
            this.cb_RestartOpcExpertService.UseVisualStyleBackColor = true;
            // 
            // gb_StartUp
            // 
            this.gb_StartUp.Controls.Add(this.cb_StartServiceNow);
            this.gb_StartUp.Controls.Add(this.cb_StartsOnReboot);
            this.gb_StartUp.Location = new System.Drawing.Point(11, 123);
            this.gb_StartUp.Name = "gb_StartUp";
            this.gb_StartUp.Size = new System.Drawing.Size(308, 63);
            this.gb_StartUp.TabIndex = 44;
            this.gb_StartUp.TabStop = false;
            this.gb_StartUp.Text = "Startup";
            // 
            // cb_StartServiceNow
            // 
            this.cb_StartServiceNow.AutoSize = true;
            this.cb_StartServiceNow.Location = new System.Drawing.Point(19, 39);
            this.cb_StartServiceNow.Name = "cb_StartServiceNow";
            this.cb_StartServiceNow.Size = new System.Drawing.Size(223, 17);
            this.cb_StartServiceNow.TabIndex = 52;
            this.cb_StartServiceNow.TabStop = false;
            this.cb_StartServiceNow.Text = "Start ser&vice immediately after clicking OK";
            this.cb_StartServiceNow.UseVisualStyleBackColor = true;
            // 
            // cb_StartsOnReboot
            // 
            this.cb_StartsOnReboot.AutoSize = true;
            this.cb_StartsOnReboot.Checked = true;
            this.cb_StartsOnReboot.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_StartsOnReboot.Location = new System.Drawing.Point(19, 18);
            this.cb_StartsOnReboot.Name = "cb_StartsOnReboot";
            this.cb_StartsOnReboot.Size = new System.Drawing.Size(277, 17);
            this.cb_StartsOnReboot.TabIndex = 51;
            this.cb_StartsOnReboot.TabStop = false;
            this.cb_StartsOnReboot.Text = "Start OPC Expert s&ervice whenever Windows restarts";
            this.cb_StartsOnReboot.UseVisualStyleBackColor = true;
            // 
            // cb_ACAlarm
            // 
            this.cb_ACAlarm.AutoSize = true;
            this.cb_ACAlarm.Location = new System.Drawing.Point(8, 931);
            this.cb_ACAlarm.Name = "cb_ACAlarm";
            this.cb_ACAlarm.Size = new System.Drawing.Size(242, 17);
            this.cb_ACAlarm.TabIndex = 41;
            this.cb_ACAlarm.Text = "Use sound for OPC UA Alarms and Conditions";
            this.cb_ACAlarm.UseVisualStyleBackColor = true;
            this.cb_ACAlarm.CheckedChanged += new System.EventHandler(this.cb_ACAlarm_CheckedChanged);
            // 
            // ACGroupbox
            // 
            this.ACGroupbox.Controls.Add(this.tb_WavLocation);
            this.ACGroupbox.Controls.Add(this.rbtn_CustomWAV);
            this.ACGroupbox.Controls.Add(this.rbtn_DefaultWAV);
            this.ACGroupbox.Controls.Add(this.btn_WAVFile);
            this.ACGroupbox.Enabled = false;
            this.ACGroupbox.Location = new System.Drawing.Point(5, 932);
            this.ACGroupbox.Name = "ACGroupbox";
            this.ACGroupbox.Size = new System.Drawing.Size(333, 73);
            this.ACGroupbox.TabIndex = 22;
            this.ACGroupbox.TabStop = false;
            // 
            // tb_WavLocation
            // 
            this.tb_WavLocation.Location = new System.Drawing.Point(113, 42);
            this.tb_WavLocation.Name = "tb_WavLocation";
            this.tb_WavLocation.Size = new System.Drawing.Size(135, 20);
            this.tb_WavLocation.TabIndex = 44;
            // 
            // rbtn_CustomWAV
            // 
            this.rbtn_CustomWAV.AutoSize = true;
            this.rbtn_CustomWAV.Location = new System.Drawing.Point(23, 46);
            this.rbtn_CustomWAV.Name = "rbtn_CustomWAV";
            this.rbtn_CustomWAV.Size = new System.Drawing.Size(88, 17);
            this.rbtn_CustomWAV.TabIndex = 43;
            this.rbtn_CustomWAV.TabStop = true;
            this.rbtn_CustomWAV.Text = "Custom WAV";
            this.rbtn_CustomWAV.UseVisualStyleBackColor = true;
            this.rbtn_CustomWAV.CheckedChanged += new System.EventHandler(this.rbtn_CustomWAV_CheckedChanged);
            // 
            // rbtn_DefaultWAV
            // 
            this.rbtn_DefaultWAV.AutoSize = true;
            this.rbtn_DefaultWAV.Checked = true;
            this.rbtn_DefaultWAV.Location = new System.Drawing.Point(23, 22);
            this.rbtn_DefaultWAV.Name = "rbtn_DefaultWAV";
            this.rbtn_DefaultWAV.Size = new System.Drawing.Size(91, 17);
            this.rbtn_DefaultWAV.TabIndex = 42;
            this.rbtn_DefaultWAV.TabStop = true;
            this.rbtn_DefaultWAV.Text = "Default sound";
            this.rbtn_DefaultWAV.UseVisualStyleBackColor = true;
            // 
            // btn_WAVFile
            // 
            this.btn_WAVFile.Location = new System.Drawing.Point(253, 41);
            this.btn_WAVFile.Name = "btn_WAVFile";
            this.btn_WAVFile.Size = new System.Drawing.Size(75, 23);
            this.btn_WAVFile.TabIndex = 45;
            this.btn_WAVFile.Text = "Wav File";
            this.btn_WAVFile.UseVisualStyleBackColor = true;
            this.btn_WAVFile.Click += new System.EventHandler(this.btn_WAVFile_Click);
            // 
            // cb_ReconnectionCallback
            // 
            this.cb_ReconnectionCallback.AutoSize = true;
            this.cb_ReconnectionCallback.Checked = true;
            this.cb_ReconnectionCallback.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_ReconnectionCallback.Location = new System.Drawing.Point(15, 255);
            this.cb_ReconnectionCallback.Name = "cb_ReconnectionCallback";
            this.cb_ReconnectionCallback.Size = new System.Drawing.Size(291, 17);
            this.cb_ReconnectionCallback.TabIndex = 15;
            this.cb_ReconnectionCallback.Text = "Reconnect when OPC Expert does not receive callback";
            this.cb_ReconnectionCallback.UseVisualStyleBackColor = true;
            this.cb_ReconnectionCallback.CheckedChanged += new System.EventHandler(this.cb_ReconnectionCallback_CheckedChanged);
            // 
            // gb_ReconnectionCallback
            // 
            this.gb_ReconnectionCallback.Controls.Add(this.nud_Reconnectoncallbacktime);
            this.gb_ReconnectionCallback.Controls.Add(this.label25);
            this.gb_ReconnectionCallback.Location = new System.Drawing.Point(9, 258);
            this.gb_ReconnectionCallback.Name = "gb_ReconnectionCallback";
            this.gb_ReconnectionCallback.Size = new System.Drawing.Size(327, 43);
            this.gb_ReconnectionCallback.TabIndex = 15;
            this.gb_ReconnectionCallback.TabStop = false;
            // 
            // nud_Reconnectoncallbacktime
            // 
            this.nud_Reconnectoncallbacktime.Location = new System.Drawing.Point(206, 19);
            this.nud_Reconnectoncallbacktime.Maximum = new decimal(new int[] { 900000, 0, 0, 0 });
            this.nud_Reconnectoncallbacktime.Name = "nud_Reconnectoncallbacktime";
            this.nud_Reconnectoncallbacktime.Size = new System.Drawing.Size(45, 20);
            this.nud_Reconnectoncallbacktime.TabIndex = 16;
            this.nud_Reconnectoncallbacktime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_Reconnectoncallbacktime.Value = new decimal(new int[] { 2, 0, 0, 0 });
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(23, 23);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(281, 13);
            this.label25.TabIndex = 2;
            this.label25.Text = "Reconnect if no callback received in:                   seconds";
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Controls.Add(this.nud_ReconnectTime);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.rbManualReconnectServer);
            this.groupBox1.Controls.Add(this.rbAutoReconnectServer);
            this.groupBox1.Location = new System.Drawing.Point(8, 197);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(327, 53);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "When OPC connections fail";
            // 
            // nud_ReconnectTime
            // 
            this.nud_ReconnectTime.Location = new System.Drawing.Point(55, 13);
            this.nud_ReconnectTime.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
            this.nud_ReconnectTime.Name = "nud_ReconnectTime";
            this.nud_ReconnectTime.Size = new System.Drawing.Size(50, 20);
            this.nud_ReconnectTime.TabIndex = 16;
            this.nud_ReconnectTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_ReconnectTime.ValueChanged += new System.EventHandler(this.nud_ReconnectTime_ValueChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(108, 15);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(191, 13);
            this.label9.TabIndex = 2;
            this.label9.Text = "seconds before trying to connect again";
            // 
            // rbManualReconnectServer
            // 
            this.rbManualReconnectServer.AutoSize = true;
            this.rbManualReconnectServer.Checked = true;
            this.rbManualReconnectServer.Location = new System.Drawing.Point(11, 33);
            this.rbManualReconnectServer.Name = "rbManualReconnectServer";
            this.rbManualReconnectServer.Size = new System.Drawing.Size(230, 17);
            this.rbManualReconnectServer.TabIndex = 17;
            this.rbManualReconnectServer.TabStop = true;
            this.rbManualReconnectServer.Text = "Wait for the user to manually connect again";
            this.rbManualReconnectServer.UseVisualStyleBackColor = true;
            this.rbManualReconnectServer.CheckedChanged += new System.EventHandler(this.rbManualReconnectServer_CheckedChanged);
            // 
            // rbAutoReconnectServer
            // 
            this.rbAutoReconnectServer.AutoSize = true;
            this.rbAutoReconnectServer.Location = new System.Drawing.Point(11, 14);
            this.rbAutoReconnectServer.Name = "rbAutoReconnectServer";
            this.rbAutoReconnectServer.Size = new System.Drawing.Size(47, 17);
            this.rbAutoReconnectServer.TabIndex = 15;
            this.rbAutoReconnectServer.Text = "Wait";
            this.rbAutoReconnectServer.UseVisualStyleBackColor = true;
            this.rbAutoReconnectServer.CheckedChanged += new System.EventHandler(this.rbAutoReconnectServer_CheckedChanged);
            // 
            // cbServerMonitor
            // 
            this.cbServerMonitor.AutoSize = true;
            this.cbServerMonitor.Checked = true;
            this.cbServerMonitor.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbServerMonitor.Location = new System.Drawing.Point(17, 7);
            this.cbServerMonitor.Name = "cbServerMonitor";
            this.cbServerMonitor.Size = new System.Drawing.Size(220, 17);
            this.cbServerMonitor.TabIndex = 12;
            this.cbServerMonitor.Text = "Check OPC server availability periodically";
            this.cbServerMonitor.UseVisualStyleBackColor = true;
            this.cbServerMonitor.CheckedChanged += new System.EventHandler(this.cbServerMonitor_CheckedChanged);
            // 
            // gb_ServerMonitor
            // 
            this.gb_ServerMonitor.Controls.Add(this.cb_CheckHealthEnabled);
            this.gb_ServerMonitor.Controls.Add(this.nud_ServerRespondRate);
            this.gb_ServerMonitor.Controls.Add(this.label15);
            this.gb_ServerMonitor.Controls.Add(this.nud_ServerSleepRate);
            this.gb_ServerMonitor.Controls.Add(this.label14);
            this.gb_ServerMonitor.Controls.Add(this.label12);
            this.gb_ServerMonitor.Controls.Add(this.label13);
            this.gb_ServerMonitor.Controls.Add(this.gbx_CheckHealth);
            this.gb_ServerMonitor.Location = new System.Drawing.Point(9, 9);
            this.gb_ServerMonitor.Name = "gb_ServerMonitor";
            this.gb_ServerMonitor.Size = new System.Drawing.Size(326, 180);
            this.gb_ServerMonitor.TabIndex = 13;
            this.gb_ServerMonitor.TabStop = false;
            this.gb_ServerMonitor.Text = "groupBox6";
            // 
            // cb_CheckHealthEnabled
            // 
            this.cb_CheckHealthEnabled.AutoSize = true;
            this.cb_CheckHealthEnabled.Location = new System.Drawing.Point(16, 61);
            this.cb_CheckHealthEnabled.Name = "cb_CheckHealthEnabled";
            this.cb_CheckHealthEnabled.Size = new System.Drawing.Size(260, 17);
            this.cb_CheckHealthEnabled.TabIndex = 15;
            this.cb_CheckHealthEnabled.Text = "Enable periodic health check on subscribed items";
            this.cb_CheckHealthEnabled.UseVisualStyleBackColor = true;
            this.cb_CheckHealthEnabled.CheckedChanged += new System.EventHandler(this.cb_CheckHealthEnabled_CheckedChanged);
            // 
            // nud_ServerRespondRate
            // 
            this.nud_ServerRespondRate.Location = new System.Drawing.Point(72, 36);
            this.nud_ServerRespondRate.Maximum = new decimal(new int[] { 600, 0, 0, 0 });
            this.nud_ServerRespondRate.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nud_ServerRespondRate.Name = "nud_ServerRespondRate";
            this.nud_ServerRespondRate.Size = new System.Drawing.Size(69, 20);
            this.nud_ServerRespondRate.TabIndex = 14;
            this.nud_ServerRespondRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_ServerRespondRate.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.nud_ServerRespondRate.ValueChanged += new System.EventHandler(this.nud_ServerRespondRate_ValueChanged);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(15, 17);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(153, 13);
            this.label15.TabIndex = 0;
            this.label15.Text = "Check server availability every ";
            // 
            // nud_ServerSleepRate
            // 
            this.nud_ServerSleepRate.Location = new System.Drawing.Point(169, 15);
            this.nud_ServerSleepRate.Maximum = new decimal(new int[] { 600, 0, 0, 0 });
            this.nud_ServerSleepRate.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nud_ServerSleepRate.Name = "nud_ServerSleepRate";
            this.nud_ServerSleepRate.Size = new System.Drawing.Size(70, 20);
            this.nud_ServerSleepRate.TabIndex = 13;
            this.nud_ServerSleepRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_ServerSleepRate.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.nud_ServerSleepRate.ValueChanged += new System.EventHandler(this.nud_ServerSleepRate_ValueChanged);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(241, 18);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(47, 13);
            this.label14.TabIndex = 2;
            this.label14.Text = "seconds";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(142, 40);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(147, 13);
            this.label12.TabIndex = 5;
            this.label12.Text = "seconds for server to respond";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.BackColor = System.Drawing.Color.White;
            this.label13.Location = new System.Drawing.Point(15, 38);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(56, 13);
            this.label13.TabIndex = 3;
            this.label13.Text = "Wait up to\r\n";
            // 
            // gbx_CheckHealth
            // 
            this.gbx_CheckHealth.Controls.Add(this.nud_MaxAgeMinutes);
            this.gbx_CheckHealth.Controls.Add(this.nud_MaxAgeHours);
            this.gbx_CheckHealth.Controls.Add(this.nud_MaxAgeDays);
            this.gbx_CheckHealth.Controls.Add(this.lblMaxAgeText);
            this.gbx_CheckHealth.Controls.Add(this.cbMaxAgeToggle);
            this.gbx_CheckHealth.Controls.Add(this.cb_CheckHealthSubscriptionEnabledCheck);
            this.gbx_CheckHealth.Controls.Add(this.cb_CheckHealthServerConnectionCheck);
            this.gbx_CheckHealth.Controls.Add(this.cb_CheckHealthItemEnabledCheck);
            this.gbx_CheckHealth.Controls.Add(this.cb_CheckHealthItemActiveCheck);
            this.gbx_CheckHealth.Enabled = false;
            this.gbx_CheckHealth.Location = new System.Drawing.Point(9, 61);
            this.gbx_CheckHealth.Name = "gbx_CheckHealth";
            this.gbx_CheckHealth.Size = new System.Drawing.Size(306, 109);
            this.gbx_CheckHealth.TabIndex = 16;
            this.gbx_CheckHealth.TabStop = false;
            // 
            // cb_CheckHealthSubscriptionEnabledCheck
            // 
            this.cb_CheckHealthSubscriptionEnabledCheck.AutoSize = true;
            this.cb_CheckHealthSubscriptionEnabledCheck.Checked = true;
            this.cb_CheckHealthSubscriptionEnabledCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_CheckHealthSubscriptionEnabledCheck.Location = new System.Drawing.Point(15, 21);
            this.cb_CheckHealthSubscriptionEnabledCheck.Name = "cb_CheckHealthSubscriptionEnabledCheck";
            this.cb_CheckHealthSubscriptionEnabledCheck.Size = new System.Drawing.Size(160, 17);
            this.cb_CheckHealthSubscriptionEnabledCheck.TabIndex = 0;
            this.cb_CheckHealthSubscriptionEnabledCheck.Text = "Subscription Enabled Check";
            this.cb_CheckHealthSubscriptionEnabledCheck.UseVisualStyleBackColor = true;
            // 
            // cb_CheckHealthServerConnectionCheck
            // 
            this.cb_CheckHealthServerConnectionCheck.AutoSize = true;
            this.cb_CheckHealthServerConnectionCheck.Checked = true;
            this.cb_CheckHealthServerConnectionCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_CheckHealthServerConnectionCheck.Location = new System.Drawing.Point(14, 44);
            this.cb_CheckHealthServerConnectionCheck.Name = "cb_CheckHealthServerConnectionCheck";
            this.cb_CheckHealthServerConnectionCheck.Size = new System.Drawing.Size(148, 17);
            this.cb_CheckHealthServerConnectionCheck.TabIndex = 2;
            this.cb_CheckHealthServerConnectionCheck.Tag = "";
            this.cb_CheckHealthServerConnectionCheck.Text = "Server Connection Check";
            this.cb_CheckHealthServerConnectionCheck.UseVisualStyleBackColor = true;
            // 
            // cb_CheckHealthItemEnabledCheck
            // 
            this.cb_CheckHealthItemEnabledCheck.AutoSize = true;
            this.cb_CheckHealthItemEnabledCheck.Checked = true;
            this.cb_CheckHealthItemEnabledCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_CheckHealthItemEnabledCheck.Location = new System.Drawing.Point(169, 43);
            this.cb_CheckHealthItemEnabledCheck.Name = "cb_CheckHealthItemEnabledCheck";
            this.cb_CheckHealthItemEnabledCheck.Size = new System.Drawing.Size(122, 17);
            this.cb_CheckHealthItemEnabledCheck.TabIndex = 3;
            this.cb_CheckHealthItemEnabledCheck.Text = "Item Enabled Check";
            this.cb_CheckHealthItemEnabledCheck.UseVisualStyleBackColor = true;
            // 
            // cb_CheckHealthItemActiveCheck
            // 
            this.cb_CheckHealthItemActiveCheck.AutoSize = true;
            this.cb_CheckHealthItemActiveCheck.Checked = true;
            this.cb_CheckHealthItemActiveCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_CheckHealthItemActiveCheck.Location = new System.Drawing.Point(175, 21);
            this.cb_CheckHealthItemActiveCheck.Name = "cb_CheckHealthItemActiveCheck";
            this.cb_CheckHealthItemActiveCheck.Size = new System.Drawing.Size(113, 17);
            this.cb_CheckHealthItemActiveCheck.TabIndex = 1;
            this.cb_CheckHealthItemActiveCheck.Text = "Item Active Check";
            this.cb_CheckHealthItemActiveCheck.UseVisualStyleBackColor = true;
            // 
            // btn_Email
            // 
            this.btn_Email.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Email.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btn_Email.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btn_Email.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Email.Location = new System.Drawing.Point(9, 88);
            this.btn_Email.Name = "btn_Email";
            this.btn_Email.Size = new System.Drawing.Size(119, 23);
            this.btn_Email.TabIndex = 2;
            this.btn_Email.Tag = "Email";
            this.btn_Email.Text = "&Email";
            this.btn_Email.UseVisualStyleBackColor = false;
            this.btn_Email.Click += new System.EventHandler(this.btn_Email_Click);
            // 
            // p_Email
            // 
            this.p_Email.BackColor = System.Drawing.Color.White;
            this.p_Email.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.p_Email.Controls.Add(this.btn_SaveDefaults);
            this.p_Email.Controls.Add(this.cb_Credentials);
            this.p_Email.Controls.Add(this.cb_SSL);
            this.p_Email.Controls.Add(this.tb_EmailPassword);
            this.p_Email.Controls.Add(this.label23);
            this.p_Email.Controls.Add(this.tb_From);
            this.p_Email.Controls.Add(this.label22);
            this.p_Email.Controls.Add(this.btn_Test);
            this.p_Email.Controls.Add(this.tb_cc);
            this.p_Email.Controls.Add(this.tb_To);
            this.p_Email.Controls.Add(this.mtb_Port);
            this.p_Email.Controls.Add(this.label10);
            this.p_Email.Controls.Add(this.label17);
            this.p_Email.Controls.Add(this.tb_ServerHost);
            this.p_Email.Controls.Add(this.label18);
            this.p_Email.Controls.Add(this.label19);
            this.p_Email.Controls.Add(this.tb_Message);
            this.p_Email.Controls.Add(this.tb_Subject);
            this.p_Email.Controls.Add(this.label20);
            this.p_Email.Controls.Add(this.label21);
            this.p_Email.Location = new System.Drawing.Point(127, 10);
            this.p_Email.Name = "p_Email";
            this.p_Email.Size = new System.Drawing.Size(360, 260);
            this.p_Email.TabIndex = 6;
            // 
            // btn_SaveDefaults
            // 
            this.btn_SaveDefaults.Location = new System.Drawing.Point(276, 64);
            this.btn_SaveDefaults.Name = "btn_SaveDefaults";
            this.btn_SaveDefaults.Size = new System.Drawing.Size(71, 23);
            this.btn_SaveDefaults.TabIndex = 34;
            this.btn_SaveDefaults.Text = "Sa&ve";
            this.btn_SaveDefaults.UseVisualStyleBackColor = true;
            this.btn_SaveDefaults.Visible = false;
            this.btn_SaveDefaults.Click += new System.EventHandler(this.btn_SaveDefaults_Click);
            // 
            // cb_Credentials
            // 
            this.cb_Credentials.AutoSize = true;
            this.cb_Credentials.Location = new System.Drawing.Point(200, 40);
            this.cb_Credentials.Name = "cb_Credentials";
            this.cb_Credentials.Size = new System.Drawing.Size(116, 17);
            this.cb_Credentials.TabIndex = 31;
            this.cb_Credentials.Text = "Use Authentication";
            this.cb_Credentials.UseVisualStyleBackColor = true;
            this.cb_Credentials.CheckedChanged += new System.EventHandler(this.cb_Credentials_CheckedChanged);
            // 
            // cb_SSL
            // 
            this.cb_SSL.AutoSize = true;
            this.cb_SSL.Checked = true;
            this.cb_SSL.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_SSL.Location = new System.Drawing.Point(292, 11);
            this.cb_SSL.Name = "cb_SSL";
            this.cb_SSL.Size = new System.Drawing.Size(68, 17);
            this.cb_SSL.TabIndex = 30;
            this.cb_SSL.Text = "Use SSL";
            this.cb_SSL.UseVisualStyleBackColor = true;
            // 
            // tb_EmailPassword
            // 
            this.tb_EmailPassword.Location = new System.Drawing.Point(247, 95);
            this.tb_EmailPassword.Name = "tb_EmailPassword";
            this.tb_EmailPassword.Size = new System.Drawing.Size(100, 20);
            this.tb_EmailPassword.TabIndex = 32;
            this.tb_EmailPassword.UseSystemPasswordChar = true;
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(195, 100);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(53, 13);
            this.label23.TabIndex = 37;
            this.label23.Text = "Password";
            // 
            // tb_From
            // 
            this.tb_From.Location = new System.Drawing.Point(83, 95);
            this.tb_From.Name = "tb_From";
            this.tb_From.Size = new System.Drawing.Size(100, 20);
            this.tb_From.TabIndex = 27;
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(11, 99);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(30, 13);
            this.label22.TabIndex = 35;
            this.label22.Text = "From";
            // 
            // btn_Test
            // 
            this.btn_Test.Location = new System.Drawing.Point(198, 64);
            this.btn_Test.Name = "btn_Test";
            this.btn_Test.Size = new System.Drawing.Size(74, 23);
            this.btn_Test.TabIndex = 33;
            this.btn_Test.Text = "Send &Test ";
            this.btn_Test.UseVisualStyleBackColor = true;
            this.btn_Test.Click += new System.EventHandler(this.btn_Test_Click);
            // 
            // tb_cc
            // 
            this.tb_cc.Location = new System.Drawing.Point(83, 65);
            this.tb_cc.Name = "tb_cc";
            this.tb_cc.Size = new System.Drawing.Size(100, 20);
            this.tb_cc.TabIndex = 26;
            // 
            // tb_To
            // 
            this.tb_To.Location = new System.Drawing.Point(83, 37);
            this.tb_To.Name = "tb_To";
            this.tb_To.Size = new System.Drawing.Size(100, 20);
            this.tb_To.TabIndex = 25;
            // 
            // mtb_Port
            // 
            this.mtb_Port.Location = new System.Drawing.Point(231, 10);
            this.mtb_Port.Mask = "99999";
            this.mtb_Port.Name = "mtb_Port";
            this.mtb_Port.PromptChar = ' ';
            this.mtb_Port.Size = new System.Drawing.Size(55, 20);
            this.mtb_Port.TabIndex = 29;
            this.mtb_Port.Text = "587";
            this.tt_ToTip.SetToolTip(this.mtb_Port, "Common ports are 25, 465, 587, 995");
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(197, 13);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(26, 13);
            this.label10.TabIndex = 30;
            this.label10.Text = "Port";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(11, 69);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(22, 13);
            this.label17.TabIndex = 27;
            this.label17.Text = "cc:";
            // 
            // tb_ServerHost
            // 
            this.tb_ServerHost.Location = new System.Drawing.Point(83, 10);
            this.tb_ServerHost.Name = "tb_ServerHost";
            this.tb_ServerHost.Size = new System.Drawing.Size(100, 20);
            this.tb_ServerHost.TabIndex = 24;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(10, 38);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(23, 13);
            this.label18.TabIndex = 23;
            this.label18.Text = "To:";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(10, 11);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(66, 13);
            this.label19.TabIndex = 22;
            this.label19.Text = "Email Server";
            // 
            // tb_Message
            // 
            this.tb_Message.Location = new System.Drawing.Point(83, 158);
            this.tb_Message.Multiline = true;
            this.tb_Message.Name = "tb_Message";
            this.tb_Message.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tb_Message.Size = new System.Drawing.Size(271, 77);
            this.tb_Message.TabIndex = 32;
            this.tb_Message.Text = resources.GetString("tb_Message.Text");
            // 
            // tb_Subject
            // 
            this.tb_Subject.Location = new System.Drawing.Point(83, 123);
            this.tb_Subject.Name = "tb_Subject";
            this.tb_Subject.Size = new System.Drawing.Size(259, 20);
            this.tb_Subject.TabIndex = 28;
            this.tb_Subject.Text = "<Item Name> notification from OPC Expert";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(7, 158);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(74, 13);
            this.label20.TabIndex = 17;
            this.label20.Text = "MessageBody";
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(7, 126);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(43, 13);
            this.label21.TabIndex = 16;
            this.label21.Text = "Subject";
            // 
            // tt_ToTip
            // 
            this.tt_ToTip.IsBalloon = true;
            // 
            // btn_NETServer
            // 
            this.btn_NETServer.BackColor = System.Drawing.SystemColors.Control;
            this.btn_NETServer.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btn_NETServer.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btn_NETServer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_NETServer.Location = new System.Drawing.Point(8, 205);
            this.btn_NETServer.Name = "btn_NETServer";
            this.btn_NETServer.Size = new System.Drawing.Size(119, 23);
            this.btn_NETServer.TabIndex = 5;
            this.btn_NETServer.Tag = "ExpertServer";
            this.btn_NETServer.Text = "&.NET Client";
            this.btn_NETServer.UseVisualStyleBackColor = false;
            this.btn_NETServer.Visible = false;
            this.btn_NETServer.Click += new System.EventHandler(this.btn_NETServer_Click);
            // 
            // pNETServer
            // 
            this.pNETServer.BackColor = System.Drawing.Color.White;
            this.pNETServer.Controls.Add(this.gb_NetServer);
            this.pNETServer.Location = new System.Drawing.Point(127, 10);
            this.pNETServer.Name = "pNETServer";
            this.pNETServer.Size = new System.Drawing.Size(360, 260);
            this.pNETServer.TabIndex = 6;
            // 
            // gb_NetServer
            // 
            this.gb_NetServer.Controls.Add(this.gb_ConnectMethod);
            this.gb_NetServer.Controls.Add(this.cb_RunAsServer);
            this.gb_NetServer.Location = new System.Drawing.Point(8, 8);
            this.gb_NetServer.Name = "gb_NetServer";
            this.gb_NetServer.Size = new System.Drawing.Size(344, 228);
            this.gb_NetServer.TabIndex = 13;
            this.gb_NetServer.TabStop = false;
            this.gb_NetServer.Text = "OPC .NET connectivity options";
            // 
            // gb_ConnectMethod
            // 
            this.gb_ConnectMethod.Controls.Add(this.rb_ConnectHTTPS);
            this.gb_ConnectMethod.Controls.Add(this.rb_ConnectHTTP);
            this.gb_ConnectMethod.Controls.Add(this.tb_ConnectTCP);
            this.gb_ConnectMethod.Controls.Add(this.rb_ConnectNetPipe);
            this.gb_ConnectMethod.Controls.Add(this.rb_ConnectAutomatic);
            this.gb_ConnectMethod.Location = new System.Drawing.Point(11, 45);
            this.gb_ConnectMethod.Name = "gb_ConnectMethod";
            this.gb_ConnectMethod.Size = new System.Drawing.Size(324, 151);
            this.gb_ConnectMethod.TabIndex = 1;
            this.gb_ConnectMethod.TabStop = false;
            this.gb_ConnectMethod.Text = "Connection Method";
            // 
            // rb_ConnectHTTPS
            // 
            this.rb_ConnectHTTPS.AutoSize = true;
            this.rb_ConnectHTTPS.Location = new System.Drawing.Point(15, 121);
            this.rb_ConnectHTTPS.Name = "rb_ConnectHTTPS";
            this.rb_ConnectHTTPS.Size = new System.Drawing.Size(160, 17);
            this.rb_ConnectHTTPS.TabIndex = 19;
            this.rb_ConnectHTTPS.Text = "HTTPS (HTTP with security)";
            this.rb_ConnectHTTPS.UseVisualStyleBackColor = true;
            // 
            // rb_ConnectHTTP
            // 
            this.rb_ConnectHTTP.AutoSize = true;
            this.rb_ConnectHTTP.Location = new System.Drawing.Point(15, 98);
            this.rb_ConnectHTTP.Name = "rb_ConnectHTTP";
            this.rb_ConnectHTTP.Size = new System.Drawing.Size(239, 17);
            this.rb_ConnectHTTP.TabIndex = 18;
            this.rb_ConnectHTTP.Text = "HTTP (Slowest, but penetrates most firewalls)";
            this.rb_ConnectHTTP.UseVisualStyleBackColor = true;
            // 
            // tb_ConnectTCP
            // 
            this.tb_ConnectTCP.AutoSize = true;
            this.tb_ConnectTCP.Location = new System.Drawing.Point(15, 74);
            this.tb_ConnectTCP.Name = "tb_ConnectTCP";
            this.tb_ConnectTCP.Size = new System.Drawing.Size(180, 17);
            this.tb_ConnectTCP.TabIndex = 17;
            this.tb_ConnectTCP.Text = "TCP (Fastest remote connection)";
            this.tb_ConnectTCP.UseVisualStyleBackColor = true;
            // 
            // rb_ConnectNetPipe
            // 
            this.rb_ConnectNetPipe.AutoSize = true;
            this.rb_ConnectNetPipe.Location = new System.Drawing.Point(15, 47);
            this.rb_ConnectNetPipe.Name = "rb_ConnectNetPipe";
            this.rb_ConnectNetPipe.Size = new System.Drawing.Size(294, 17);
            this.rb_ConnectNetPipe.TabIndex = 16;
            this.rb_ConnectNetPipe.Text = "Net.pipe (Fastest local connection - only available locally)";
            this.rb_ConnectNetPipe.UseVisualStyleBackColor = true;
            // 
            // rb_ConnectAutomatic
            // 
            this.rb_ConnectAutomatic.AutoSize = true;
            this.rb_ConnectAutomatic.Checked = true;
            this.rb_ConnectAutomatic.Location = new System.Drawing.Point(15, 22);
            this.rb_ConnectAutomatic.Name = "rb_ConnectAutomatic";
            this.rb_ConnectAutomatic.Size = new System.Drawing.Size(274, 17);
            this.rb_ConnectAutomatic.TabIndex = 15;
            this.rb_ConnectAutomatic.TabStop = true;
            this.rb_ConnectAutomatic.Text = "Automatic (Use OPC Server's recommended method)";
            this.rb_ConnectAutomatic.UseVisualStyleBackColor = true;
            // 
            // cb_RunAsServer
            // 
            this.cb_RunAsServer.AutoSize = true;
            this.cb_RunAsServer.Location = new System.Drawing.Point(13, 20);
            this.cb_RunAsServer.Name = "cb_RunAsServer";
            this.cb_RunAsServer.Size = new System.Drawing.Size(192, 17);
            this.cb_RunAsServer.TabIndex = 14;
            this.cb_RunAsServer.Text = "Run OPC Expert as an OPC Server";
            this.cb_RunAsServer.UseVisualStyleBackColor = true;
            this.cb_RunAsServer.Visible = false;
            // 
            // pExpertServers
            // 
            this.pExpertServers.BackColor = System.Drawing.Color.White;
            this.pExpertServers.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pExpertServers.Controls.Add(this.p_NewServerwindow);
            this.pExpertServers.Controls.Add(this.gb_ExpertServers);
            this.pExpertServers.Location = new System.Drawing.Point(127, 10);
            this.pExpertServers.Name = "pExpertServers";
            this.pExpertServers.Size = new System.Drawing.Size(360, 260);
            this.pExpertServers.TabIndex = 6;
            // 
            // p_NewServerwindow
            // 
            this.p_NewServerwindow.BackColor = System.Drawing.Color.White;
            this.p_NewServerwindow.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.p_NewServerwindow.Controls.Add(this.groupBox6);
            this.p_NewServerwindow.Location = new System.Drawing.Point(-1, -1);
            this.p_NewServerwindow.Name = "p_NewServerwindow";
            this.p_NewServerwindow.Size = new System.Drawing.Size(360, 260);
            this.p_NewServerwindow.TabIndex = 6;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.uaserversdatagridview);
            this.groupBox6.Controls.Add(this._ServersLoadProgress);
            this.groupBox6.Location = new System.Drawing.Point(6, 4);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(348, 251);
            this.groupBox6.TabIndex = 6;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "OPC Expert Server Settings";
            // 
            // uaserversdatagridview
            // 
            this.uaserversdatagridview.AllowUserToAddRows = false;
            this.uaserversdatagridview.AllowUserToDeleteRows = false;
            this.uaserversdatagridview.AllowUserToResizeColumns = false;
            this.uaserversdatagridview.AllowUserToResizeRows = false;
            this.uaserversdatagridview.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.uaserversdatagridview.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.descriptioncolumn,
            this.enabledcolumn,
            this.Servicecolumn,
            this.DAservercolumn,
            this.configurecolumn});
            this.uaserversdatagridview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uaserversdatagridview.Location = new System.Drawing.Point(3, 16);
            this.uaserversdatagridview.Name = "uaserversdatagridview";
            this.uaserversdatagridview.RowHeadersVisible = false;
            this.uaserversdatagridview.Size = new System.Drawing.Size(342, 232);
            this.uaserversdatagridview.TabIndex = 6;
            this.uaserversdatagridview.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.uaserversdatagridview_CellContentClick);
            this.uaserversdatagridview.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.uaserversdatagridview_CellValueChanged);
            // 
            // descriptioncolumn
            // 
            this.descriptioncolumn.HeaderText = "Description";
            this.descriptioncolumn.Name = "descriptioncolumn";
            this.descriptioncolumn.ReadOnly = true;
            this.descriptioncolumn.Width = 140;
            // 
            // enabledcolumn
            // 
            this.enabledcolumn.HeaderText = "Enabled";
            this.enabledcolumn.Name = "enabledcolumn";
            this.enabledcolumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.enabledcolumn.Width = 50;
            // 
            // Servicecolumn
            // 
            this.Servicecolumn.HeaderText = "Service";
            this.Servicecolumn.Name = "Servicecolumn";
            this.Servicecolumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Servicecolumn.Width = 50;
            // 
            // DAservercolumn
            // 
            this.DAservercolumn.HeaderText = "DA";
            this.DAservercolumn.Name = "DAservercolumn";
            this.DAservercolumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.DAservercolumn.Width = 40;
            // 
            // configurecolumn
            // 
            this.configurecolumn.HeaderText = "Configure";
            this.configurecolumn.Name = "configurecolumn";
            this.configurecolumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.configurecolumn.Text = "Configure";
            this.configurecolumn.UseColumnTextForButtonValue = true;
            this.configurecolumn.Width = 60;
            // 
            // _ServersLoadProgress
            // 
            this._ServersLoadProgress.Location = new System.Drawing.Point(77, 122);
            this._ServersLoadProgress.Name = "_ServersLoadProgress";
            this._ServersLoadProgress.Size = new System.Drawing.Size(198, 23);
            this._ServersLoadProgress.TabIndex = 1;
            // 
            // gb_ExpertServers
            // 
            this.gb_ExpertServers.Controls.Add(this.groupBox4);
            this.gb_ExpertServers.Controls.Add(this.groupBox5);
            this.gb_ExpertServers.Controls.Add(this.groupBox3);
            this.gb_ExpertServers.Location = new System.Drawing.Point(6, 4);
            this.gb_ExpertServers.Name = "gb_ExpertServers";
            this.gb_ExpertServers.Size = new System.Drawing.Size(348, 251);
            this.gb_ExpertServers.TabIndex = 0;
            this.gb_ExpertServers.TabStop = false;
            this.gb_ExpertServers.Text = "OPC Expert Server Settings";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.cb_EnableSimulationServer);
            this.groupBox4.Controls.Add(this.cb_Enablesimulationopcdaserver);
            this.groupBox4.Controls.Add(this.cb_SimulationServerRunAsService);
            this.groupBox4.Controls.Add(this.btn_COMConfigureSimServer);
            this.groupBox4.Controls.Add(this.btn_UAConfigureSimServer);
            this.groupBox4.Location = new System.Drawing.Point(6, 93);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(297, 72);
            this.groupBox4.TabIndex = 44;
            this.groupBox4.TabStop = false;
            // 
            // cb_EnableSimulationServer
            // 
            this.cb_EnableSimulationServer.AutoSize = true;
            this.cb_EnableSimulationServer.Location = new System.Drawing.Point(3, 10);
            this.cb_EnableSimulationServer.Name = "cb_EnableSimulationServer";
            this.cb_EnableSimulationServer.Size = new System.Drawing.Size(112, 17);
            this.cb_EnableSimulationServer.TabIndex = 33;
            this.cb_EnableSimulationServer.Text = "Enable File Server";
            this.cb_EnableSimulationServer.UseVisualStyleBackColor = true;
            this.cb_EnableSimulationServer.CheckedChanged += new System.EventHandler(this.cb_EnableSimulationServer_CheckedChanged);
            // 
            // cb_Enablesimulationopcdaserver
            // 
            this.cb_Enablesimulationopcdaserver.AutoSize = true;
            this.cb_Enablesimulationopcdaserver.Enabled = false;
            this.cb_Enablesimulationopcdaserver.Location = new System.Drawing.Point(29, 53);
            this.cb_Enablesimulationopcdaserver.Name = "cb_Enablesimulationopcdaserver";
            this.cb_Enablesimulationopcdaserver.Size = new System.Drawing.Size(134, 17);
            this.cb_Enablesimulationopcdaserver.TabIndex = 35;
            this.cb_Enablesimulationopcdaserver.Text = "Enable OPC DA server";
            this.cb_Enablesimulationopcdaserver.UseVisualStyleBackColor = true;
            // 
            // cb_SimulationServerRunAsService
            // 
            this.cb_SimulationServerRunAsService.AutoSize = true;
            this.cb_SimulationServerRunAsService.Enabled = false;
            this.cb_SimulationServerRunAsService.Location = new System.Drawing.Point(29, 31);
            this.cb_SimulationServerRunAsService.Name = "cb_SimulationServerRunAsService";
            this.cb_SimulationServerRunAsService.Size = new System.Drawing.Size(97, 17);
            this.cb_SimulationServerRunAsService.TabIndex = 34;
            this.cb_SimulationServerRunAsService.Text = "Run as service";
            this.cb_SimulationServerRunAsService.UseVisualStyleBackColor = true;
            // 
            // btn_COMConfigureSimServer
            // 
            this.btn_COMConfigureSimServer.Location = new System.Drawing.Point(177, 47);
            this.btn_COMConfigureSimServer.Name = "btn_COMConfigureSimServer";
            this.btn_COMConfigureSimServer.Size = new System.Drawing.Size(92, 23);
            this.btn_COMConfigureSimServer.TabIndex = 39;
            this.btn_COMConfigureSimServer.Tag = ServerConfiguration.WindowType.ComConfiguration;
            this.btn_COMConfigureSimServer.Text = "Configure COM";
            this.btn_COMConfigureSimServer.UseVisualStyleBackColor = true;
            this.btn_COMConfigureSimServer.Visible = false;
            // 
            // btn_UAConfigureSimServer
            // 
            this.btn_UAConfigureSimServer.Location = new System.Drawing.Point(177, 19);
            this.btn_UAConfigureSimServer.Name = "btn_UAConfigureSimServer";
            this.btn_UAConfigureSimServer.Size = new System.Drawing.Size(92, 23);
            this.btn_UAConfigureSimServer.TabIndex = 40;
            this.btn_UAConfigureSimServer.Tag = "UAConfiguration";
            this.btn_UAConfigureSimServer.Text = "Configure UA";
            this.btn_UAConfigureSimServer.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.btn_COMConfigurePerfServer);
            this.groupBox5.Controls.Add(this.cb_Enableperfmonopcdaserver);
            this.groupBox5.Controls.Add(this.cb_PerfMonServerRunAsService);
            this.groupBox5.Controls.Add(this.cb_perfmonserverenabled);
            this.groupBox5.Controls.Add(this.btn_UAConfigurePerfServer);
            this.groupBox5.Location = new System.Drawing.Point(6, 169);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(294, 74);
            this.groupBox5.TabIndex = 44;
            this.groupBox5.TabStop = false;
            // 
            // btn_COMConfigurePerfServer
            // 
            this.btn_COMConfigurePerfServer.Location = new System.Drawing.Point(177, 48);
            this.btn_COMConfigurePerfServer.Name = "btn_COMConfigurePerfServer";
            this.btn_COMConfigurePerfServer.Size = new System.Drawing.Size(92, 23);
            this.btn_COMConfigurePerfServer.TabIndex = 41;
            this.btn_COMConfigurePerfServer.Tag = ServerConfiguration.WindowType.ComConfiguration;
            this.btn_COMConfigurePerfServer.Text = "Configure COM";
            this.btn_COMConfigurePerfServer.UseVisualStyleBackColor = true;
            this.btn_COMConfigurePerfServer.Visible = false;
            // 
            // cb_Enableperfmonopcdaserver
            // 
            this.cb_Enableperfmonopcdaserver.AutoSize = true;
            this.cb_Enableperfmonopcdaserver.Enabled = false;
            this.cb_Enableperfmonopcdaserver.Location = new System.Drawing.Point(27, 51);
            this.cb_Enableperfmonopcdaserver.Name = "cb_Enableperfmonopcdaserver";
            this.cb_Enableperfmonopcdaserver.Size = new System.Drawing.Size(134, 17);
            this.cb_Enableperfmonopcdaserver.TabIndex = 38;
            this.cb_Enableperfmonopcdaserver.Text = "Enable OPC DA server";
            this.cb_Enableperfmonopcdaserver.UseVisualStyleBackColor = true;
            // 
            // cb_PerfMonServerRunAsService
            // 
            this.cb_PerfMonServerRunAsService.AutoSize = true;
            this.cb_PerfMonServerRunAsService.Enabled = false;
            this.cb_PerfMonServerRunAsService.Location = new System.Drawing.Point(27, 29);
            this.cb_PerfMonServerRunAsService.Name = "cb_PerfMonServerRunAsService";
            this.cb_PerfMonServerRunAsService.Size = new System.Drawing.Size(97, 17);
            this.cb_PerfMonServerRunAsService.TabIndex = 37;
            this.cb_PerfMonServerRunAsService.Text = "Run as service";
            this.cb_PerfMonServerRunAsService.UseVisualStyleBackColor = true;
            // 
            // cb_perfmonserverenabled
            // 
            this.cb_perfmonserverenabled.AutoSize = true;
            this.cb_perfmonserverenabled.Location = new System.Drawing.Point(7, 12);
            this.cb_perfmonserverenabled.Name = "cb_perfmonserverenabled";
            this.cb_perfmonserverenabled.Size = new System.Drawing.Size(136, 17);
            this.cb_perfmonserverenabled.TabIndex = 36;
            this.cb_perfmonserverenabled.Text = "Enable PerfMon Server";
            this.cb_perfmonserverenabled.UseVisualStyleBackColor = true;
            this.cb_perfmonserverenabled.CheckedChanged += new System.EventHandler(this.cb_perfmonserverenabled_CheckedChanged);
            // 
            // btn_UAConfigurePerfServer
            // 
            this.btn_UAConfigurePerfServer.Location = new System.Drawing.Point(177, 19);
            this.btn_UAConfigurePerfServer.Name = "btn_UAConfigurePerfServer";
            this.btn_UAConfigurePerfServer.Size = new System.Drawing.Size(92, 23);
            this.btn_UAConfigurePerfServer.TabIndex = 42;
            this.btn_UAConfigurePerfServer.Tag = "UAConfiguration";
            this.btn_UAConfigurePerfServer.Text = "Configure UA";
            this.btn_UAConfigurePerfServer.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.cb_EnableExpertcomServer);
            this.groupBox3.Controls.Add(this.cb_RunUAServerAsService);
            this.groupBox3.Controls.Add(this.btn_UAConfigureExpertServer);
            this.groupBox3.Controls.Add(this.cb_EnableUaServer);
            this.groupBox3.Controls.Add(this.btn_COMConfigureExpertServer);
            this.groupBox3.Location = new System.Drawing.Point(6, 18);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(294, 75);
            this.groupBox3.TabIndex = 43;
            this.groupBox3.TabStop = false;
            // 
            // cb_EnableExpertcomServer
            // 
            this.cb_EnableExpertcomServer.AutoSize = true;
            this.cb_EnableExpertcomServer.Location = new System.Drawing.Point(24, 53);
            this.cb_EnableExpertcomServer.Name = "cb_EnableExpertcomServer";
            this.cb_EnableExpertcomServer.Size = new System.Drawing.Size(134, 17);
            this.cb_EnableExpertcomServer.TabIndex = 27;
            this.cb_EnableExpertcomServer.Text = "Enable OPC DA server";
            this.cb_EnableExpertcomServer.UseVisualStyleBackColor = true;
            // 
            // cb_RunUAServerAsService
            // 
            this.cb_RunUAServerAsService.AutoSize = true;
            this.cb_RunUAServerAsService.Location = new System.Drawing.Point(24, 34);
            this.cb_RunUAServerAsService.Name = "cb_RunUAServerAsService";
            this.cb_RunUAServerAsService.Size = new System.Drawing.Size(97, 17);
            this.cb_RunUAServerAsService.TabIndex = 32;
            this.cb_RunUAServerAsService.Text = "Run as service";
            this.cb_RunUAServerAsService.UseVisualStyleBackColor = true;
            // 
            // btn_UAConfigureExpertServer
            // 
            this.btn_UAConfigureExpertServer.Location = new System.Drawing.Point(177, 16);
            this.btn_UAConfigureExpertServer.Name = "btn_UAConfigureExpertServer";
            this.btn_UAConfigureExpertServer.Size = new System.Drawing.Size(92, 23);
            this.btn_UAConfigureExpertServer.TabIndex = 31;
            this.btn_UAConfigureExpertServer.Tag = "UAConfiguration";
            this.btn_UAConfigureExpertServer.Text = "Configure UA";
            this.btn_UAConfigureExpertServer.UseVisualStyleBackColor = true;
            this.btn_UAConfigureExpertServer.Click += new System.EventHandler(this.btn_ServerConfigure_Click);
            // 
            // cb_EnableUaServer
            // 
            this.cb_EnableUaServer.AutoSize = true;
            this.cb_EnableUaServer.Location = new System.Drawing.Point(8, 14);
            this.cb_EnableUaServer.Name = "cb_EnableUaServer";
            this.cb_EnableUaServer.Size = new System.Drawing.Size(134, 17);
            this.cb_EnableUaServer.TabIndex = 30;
            this.cb_EnableUaServer.Text = "Enable OPC UA server";
            this.cb_EnableUaServer.UseVisualStyleBackColor = true;
            this.cb_EnableUaServer.CheckedChanged += new System.EventHandler(this.cb_EnableUaServer_CheckedChanged);
            // 
            // btn_COMConfigureExpertServer
            // 
            this.btn_COMConfigureExpertServer.Location = new System.Drawing.Point(177, 49);
            this.btn_COMConfigureExpertServer.Name = "btn_COMConfigureExpertServer";
            this.btn_COMConfigureExpertServer.Size = new System.Drawing.Size(92, 23);
            this.btn_COMConfigureExpertServer.TabIndex = 29;
            this.btn_COMConfigureExpertServer.Tag = ServerConfiguration.WindowType.ComConfiguration;
            this.btn_COMConfigureExpertServer.Text = "Configure COM";
            this.btn_COMConfigureExpertServer.UseVisualStyleBackColor = true;
            this.btn_COMConfigureExpertServer.Click += new System.EventHandler(this.btn_ServerConfigure_Click);
            // 
            // btn_ExpertServer
            // 
            this.btn_ExpertServer.BackColor = System.Drawing.SystemColors.Control;
            this.btn_ExpertServer.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btn_ExpertServer.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btn_ExpertServer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_ExpertServer.Location = new System.Drawing.Point(9, 127);
            this.btn_ExpertServer.Name = "btn_ExpertServer";
            this.btn_ExpertServer.Size = new System.Drawing.Size(119, 23);
            this.btn_ExpertServer.TabIndex = 3;
            this.btn_ExpertServer.Tag = "ExpertServer";
            this.btn_ExpertServer.Text = "&Services && Servers";
            this.btn_ExpertServer.UseVisualStyleBackColor = false;
            this.btn_ExpertServer.Click += new System.EventHandler(this.btn_ExpertServer_Click_1);
            // 
            // filterChoicesBindingSource
            // 
            this.filterChoicesBindingSource.DataSource = typeof(Debugging.FilterChoices);
            // 
            // nud_MaxAgeMinutes
            // 
            this.nud_MaxAgeMinutes.Location = new System.Drawing.Point(214, 82);
            this.nud_MaxAgeMinutes.Maximum = new decimal(new int[] { 59, 0, 0, 0 });
            this.nud_MaxAgeMinutes.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nud_MaxAgeMinutes.Name = "nud_MaxAgeMinutes";
            this.nud_MaxAgeMinutes.Size = new System.Drawing.Size(38, 20);
            this.nud_MaxAgeMinutes.TabIndex = 43;
            this.nud_MaxAgeMinutes.Value = new decimal(new int[] { 59, 0, 0, 0 });
            // 
            // nud_MaxAgeHours
            // 
            this.nud_MaxAgeHours.Location = new System.Drawing.Point(144, 81);
            this.nud_MaxAgeHours.Maximum = new decimal(new int[] { 23, 0, 0, 0 });
            this.nud_MaxAgeHours.Name = "nud_MaxAgeHours";
            this.nud_MaxAgeHours.Size = new System.Drawing.Size(39, 20);
            this.nud_MaxAgeHours.TabIndex = 42;
            this.nud_MaxAgeHours.Value = new decimal(new int[] { 23, 0, 0, 0 });
            // 
            // nud_MaxAgeDays
            // 
            this.nud_MaxAgeDays.Location = new System.Drawing.Point(65, 81);
            this.nud_MaxAgeDays.Maximum = new decimal(new int[] { 15, 0, 0, 0 });
            this.nud_MaxAgeDays.Name = "nud_MaxAgeDays";
            this.nud_MaxAgeDays.Size = new System.Drawing.Size(52, 20);
            this.nud_MaxAgeDays.TabIndex = 40;
            this.nud_MaxAgeDays.Value = new decimal(new int[] { 15, 0, 0, 0 });
            // 
            // lblMaxAgeText
            // 
            this.lblMaxAgeText.AutoSize = true;
            this.lblMaxAgeText.Location = new System.Drawing.Point(20, 85);
            this.lblMaxAgeText.Name = "lblMaxAgeText";
            this.lblMaxAgeText.Size = new System.Drawing.Size(274, 13);
            this.lblMaxAgeText.TabIndex = 41;
            this.lblMaxAgeText.Text = "Poll after XXXXXXX Days XXXXX Hours XXXXX Minutes";
            // 
            // cbMaxAgeToggle
            // 
            this.cbMaxAgeToggle.AutoSize = true;
            this.cbMaxAgeToggle.Checked = true;
            this.cbMaxAgeToggle.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbMaxAgeToggle.Location = new System.Drawing.Point(13, 65);
            this.cbMaxAgeToggle.Name = "cbMaxAgeToggle";
            this.cbMaxAgeToggle.Size = new System.Drawing.Size(245, 17);
            this.cbMaxAgeToggle.TabIndex = 39;
            this.cbMaxAgeToggle.Text = "Enable max age check on non-updating items ";
            this.cbMaxAgeToggle.UseVisualStyleBackColor = true;
            // 
            // Options
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(492, 310);
            this.Controls.Add(this.pOPCClient);
            this.Controls.Add(this.pGeneral);
            this.Controls.Add(this.pExpertServers);
            this.Controls.Add(this.pNETServer);
            this.Controls.Add(this.p_Email);
            this.Controls.Add(this.pNetwork);
            this.Controls.Add(this.btnServer);
            this.Controls.Add(this.btn_ExpertServer);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.btn_NETServer);
            this.Controls.Add(this.btn_Apply);
            this.Controls.Add(this.btn_Email);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btnNetwork);
            this.Controls.Add(this.btnGeneral);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Options";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Options_Load);
            this.pGeneral.ResumeLayout(false);
            this.gbGeneral.ResumeLayout(false);
            this.gbGeneral.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_PrevProjects)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_InterruptWaitTime)).EndInit();
            this.pNetwork.ResumeLayout(false);
            this.gbNetwork.ResumeLayout(false);
            this.gpNetworkOptions.ResumeLayout(false);
            this.gpNetworkOptions.PerformLayout();
            this.pNetworkOptions.ResumeLayout(false);
            this.pNetworkOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_NetworkFailures)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_NetTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_NetCheckRate)).EndInit();
            this.pOPCClient.ResumeLayout(false);
            this.pOPCClient.PerformLayout();
            this.groupBox11.ResumeLayout(false);
            this.groupBox11.PerformLayout();
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_VerifyTime)).EndInit();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_BadQualityReconnectTries)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mtbSubRate)).EndInit();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox12.ResumeLayout(false);
            this.groupBox12.PerformLayout();
            this.gbTrending.ResumeLayout(false);
            this.gbTrending.PerformLayout();
            this.gpRunWindowsService.ResumeLayout(false);
            this.gpRunWindowsService.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ExpertChecksInSeconds)).EndInit();
            this.gp_UserAccount.ResumeLayout(false);
            this.gp_UserAccount.PerformLayout();
            this.gb_StartUp.ResumeLayout(false);
            this.gb_StartUp.PerformLayout();
            this.ACGroupbox.ResumeLayout(false);
            this.ACGroupbox.PerformLayout();
            this.gb_ReconnectionCallback.ResumeLayout(false);
            this.gb_ReconnectionCallback.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Reconnectoncallbacktime)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ReconnectTime)).EndInit();
            this.gb_ServerMonitor.ResumeLayout(false);
            this.gb_ServerMonitor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ServerRespondRate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ServerSleepRate)).EndInit();
            this.gbx_CheckHealth.ResumeLayout(false);
            this.gbx_CheckHealth.PerformLayout();
            this.p_Email.ResumeLayout(false);
            this.p_Email.PerformLayout();
            this.pNETServer.ResumeLayout(false);
            this.gb_NetServer.ResumeLayout(false);
            this.gb_NetServer.PerformLayout();
            this.gb_ConnectMethod.ResumeLayout(false);
            this.gb_ConnectMethod.PerformLayout();
            this.pExpertServers.ResumeLayout(false);
            this.p_NewServerwindow.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.uaserversdatagridview)).EndInit();
            this.gb_ExpertServers.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.filterChoicesBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_MaxAgeMinutes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_MaxAgeHours)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_MaxAgeDays)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
