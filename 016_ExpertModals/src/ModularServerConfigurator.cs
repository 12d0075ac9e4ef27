/*
 * Windows Forms dialog that edits the settings held by a UAServerCreator: the OPC UA application
 * configuration in three two-column grids, the DA options, a service-specific page inserted as the
 * first tab, and the Windows service logon account. The constructor fills every tab from the
 * creator, recording each grid setting's row index in a lookup dictionary so the save code can
 * find it again. The OK button calls SaveSettings, which writes the UA settings (and credentials),
 * then the DA options, then the custom page. Along the way it raises the creator's
 * ConfigurationChanged flag and the RequireRestart, GenericOptionsChanged and CredentialsChanged
 * properties for the dialog's owner.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

using ExpertModals.Properties;
using Expert_Server_Configuration;
using CommonInterfaces;
using Opc.Ua;
using Debugging;
using Resources.InterProcess;
using Resources.UserControls;

namespace ExpertModals
{
    public partial class ModularServerConfigurator : Form
    {
        #region Private Members
        /// <summary>
        /// Source and target of every setting. The setup methods read from it while the constructor
        /// runs, and the save methods write back to it and raise its ConfigurationChanged flag.
        /// </summary>
        private UAServerCreator thecreator;
        /// <summary>
        /// Maps a setting key to its row index in datagrid_Client. Only the setup method fills it
        /// and only SaveUASettings reads it, so each key must be added under exactly the string
        /// SaveUASettings looks up.
        /// </summary>
        private Dictionary<string, int> m_clientlookup = new Dictionary<string, int>();
        /// <summary>
        /// Row indexes for datagrid_Server. BaseAddresses points at the first of possibly several
        /// rows, and the server MinSubscriptionLifetime row is stored under a prefixed key.
        /// </summary>
        private Dictionary<string, int> m_serverlookup = new Dictionary<string, int>();
        /// <summary>
        /// Row indexes for datagrid_Trace, filled by SetupTraceGridView and read at the end of
        /// SaveUASettings.
        /// </summary>
        private Dictionary<string, int> m_tracelookup = new Dictionary<string, int>();
        #endregion

        #region public Members
        /// <summary>
        /// Lets a caller relabel the OK button. The DialogResult set in the designer stays OK
        /// whatever the text is, so the closing behaviour does not change.
        /// </summary>
        public string AcceptButtonText
        {
            get { return btn_Apply.Text; }
            set { btn_Apply.Text = value; }
        }

        public bool ServersSetupDialogMode { get; set; } = false;
        #endregion

        #region Private Properties
        /// <summary>
        /// Whether tb_password currently masks its text. It starts true to match the mask character
        /// set in the designer, and btn_showPassword_Click flips it after each toggle.
        /// </summary>
        private bool HidePassword { get; set; } = true;
        /// <summary>
        /// Password used for the service account. SetServiceTabCredentials seeds it from the stored
        /// credentials without putting it into tb_password, and every edit of tb_password replaces
        /// it. An untouched box therefore keeps the stored password, and a box typed into and then
        /// cleared leaves an empty string.
        /// </summary>
        private string ServicePassword { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first because every setup step writes into designer
        /// controls. The four setup steps share one try block. An exception in any of them is
        /// logged and the remaining steps are skipped: for example, a failing DA tab leaves the
        /// custom page unbuilt and the service tab at its designer state.
        /// </summary>
        public ModularServerConfigurator(UAServerCreator creator)
        {
            InitializeComponent();

            // Stored before the setup calls because each of them reads the field rather than the
            // parameter.
            thecreator = creator;
            try
            {
                SetUaOptionsTab();
                SetDaOptionsTab();
                SetCustomOptionsTab();
                SetServiceTabCredentials(creator);
            }
            catch (Exception err) { LogTrace.WriteError(err); }

        }
        #endregion

        #region Methods

        /// <summary>
        /// Fills the client, server and trace grids in turn. Each grid has its own lookup, so the
        /// order among them does not matter, but an exception in one skips those after it.
        /// </summary>
        private void SetUaOptionsTab()
        {
            SetupClientGridView();
            SetupServerGridView();
            SetupTraceGridView();
        }

        /// <summary>
        /// Builds a Setting/Value grid with one row per client setting. Each row shows the current
        /// value and keeps it in Tag as well. The Value cell's ValueType is set to the value's
        /// runtime type, so text the user edits is parsed back to that type, and a parse failure
        /// raises DataError.
        /// </summary>
        private void SetupClientGridView()
        {
            int index = 0;
            //First setting the tab 0 - client
            datagrid_Client.DataError += Datagrid_DataError;
            // Setting ColumnCount creates the two columns. The names given next are what every
            // later Cells["Value"] lookup depends on.
            datagrid_Client.ColumnCount = 2;
            datagrid_Client.Columns[0].Name = "Setting";
            datagrid_Client.Columns[1].Name = "Value";

            object[] myrow = null;


            // If ClientConfiguration is null, the ?. leaves this cell empty, but the Tag line
            // below throws, and the constructor's catch then skips the remaining setup steps.
            myrow = new Object[] { "DefaultSessionTimeout", thecreator.ApplicationConfiguration.ClientConfiguration?.DefaultSessionTimeout };
            datagrid_Client.Rows.Add(myrow);
            // index tracks the row just added. Rows.Add appends to an empty grid here, so the
            // row's position equals the running count.
            datagrid_Client.Rows[index].Tag = thecreator.ApplicationConfiguration.ClientConfiguration.DefaultSessionTimeout;
            datagrid_Client.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ClientConfiguration.DefaultSessionTimeout.GetType();
            m_clientlookup.Add("DefaultSessionTimeout", index);
            index++;

            myrow = new Object[] { "MinSubscriptionLifetime", thecreator.ApplicationConfiguration.ClientConfiguration.MinSubscriptionLifetime };
            datagrid_Client.Rows.Add(myrow);
            datagrid_Client.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ClientConfiguration.MinSubscriptionLifetime.GetType();
            datagrid_Client.Rows[index].Tag = thecreator.ApplicationConfiguration.ClientConfiguration.MinSubscriptionLifetime;
            // Registered under a prefixed key rather than its displayed name; SaveUASettings looks
            // the row up by this exact string.
            m_clientlookup.Add("ClientConfiguration.MinSubscriptionLifetime", index);
        }

        /// <summary>
        /// Same row pattern as the client grid. The base-address rows come first, so every later
        /// row is shifted by their count. With two base addresses, for example,
        /// MinRequestThreadCount lands at row 2 and MaxEventQueueSize at row 24, for 25 rows in
        /// all.
        /// </summary>
        private void SetupServerGridView()
        {
            int index = 0;
            //Second setting the tab 1 - server 
            datagrid_Server.DataError += Datagrid_DataError;
            // Creates the Setting and Value columns that every Cells["Value"] access below relies
            // on.
            datagrid_Server.ColumnCount = 2;
            datagrid_Server.Columns[0].Name = "Setting";
            datagrid_Server.Columns[1].Name = "Value";

            object[] myrow = null;

            // Each base address gets its own row named BaseAddresses. Every one of these rows is
            // tagged with the whole collection, not the single entry. The lookup keeps the first
            // row, the one SaveUASettings reads. After the loop, index equals the number of base
            // address rows, so the next setting row follows them.
            foreach (var i in thecreator.ApplicationConfiguration.ServerConfiguration.BaseAddresses)
            {
                myrow = new Object[] { "BaseAddresses", i };
                datagrid_Server.Rows.Add(myrow);
                datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.BaseAddresses;
                // ValueType comes from each entry's own type, and SaveUASettings later reads the
                // first row back with a string cast.
                datagrid_Server.Rows[index].Cells["Value"].ValueType = i.GetType();
                // With an empty BaseAddresses collection the key is never added. SaveUASettings'
                // lookup of BaseAddresses then throws, so SaveSettings returns false and the
                // dialog stays open.
                if (!m_serverlookup.ContainsKey("BaseAddresses"))
                    m_serverlookup.Add("BaseAddresses", index);
                index++;
            }
            index--;
            index++;

            myrow = new Object[] { "MinRequestThreadCount", thecreator.ApplicationConfiguration.ServerConfiguration.MinRequestThreadCount };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MinRequestThreadCount;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MinRequestThreadCount.GetType();
            m_serverlookup.Add("MinRequestThreadCount", index);
            index++;

            myrow = new Object[] { "MaxRequestThreadCount", thecreator.ApplicationConfiguration.ServerConfiguration.MaxRequestThreadCount };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxRequestThreadCount;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxRequestThreadCount.GetType();
            m_serverlookup.Add("MaxRequestThreadCount", index);
            index++;

            myrow = new Object[] { "MaxQueuedRequestCount", thecreator.ApplicationConfiguration.ServerConfiguration.MaxQueuedRequestCount };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxQueuedRequestCount;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxQueuedRequestCount.GetType();
            m_serverlookup.Add("MaxQueuedRequestCount", index);
            index++;

            myrow = new Object[] { "DiagnosticsEnabled", thecreator.ApplicationConfiguration.ServerConfiguration.DiagnosticsEnabled };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.DiagnosticsEnabled;
            // Replacing the cell with a check-box cell shows the flag as a box and keeps its value
            // a bool, which SaveUASettings reads back with a (bool) cast. No ValueType is set for
            // this row.
            datagrid_Server.Rows[index].Cells["Value"] = new DataGridViewCheckBoxCell() { Value = thecreator.ApplicationConfiguration.ServerConfiguration.DiagnosticsEnabled };
            m_serverlookup.Add("DiagnosticsEnabled", index);
            index++;

            myrow = new Object[] { "MaxSessionCount", thecreator.ApplicationConfiguration.ServerConfiguration.MaxSessionCount };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxSessionCount;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxSessionCount.GetType();
            m_serverlookup.Add("MaxSessionCount", index);
            index++;

            myrow = new Object[] { "MinSessionTimeout", thecreator.ApplicationConfiguration.ServerConfiguration.MinSessionTimeout };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MinSessionTimeout;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MinSessionTimeout.GetType();
            m_serverlookup.Add("MinSessionTimeout", index);
            index++;

            myrow = new Object[] { "MaxSessionTimeout", thecreator.ApplicationConfiguration.ServerConfiguration.MaxSessionTimeout };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxSessionTimeout;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxSessionTimeout.GetType();
            m_serverlookup.Add("MaxSessionTimeout", index);
            index++;

            myrow = new Object[] { "MaxBrowseContinuationPoints", thecreator.ApplicationConfiguration.ServerConfiguration.MaxBrowseContinuationPoints };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxBrowseContinuationPoints;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxBrowseContinuationPoints.GetType();
            m_serverlookup.Add("MaxBrowseContinuationPoints", index);
            index++;

            myrow = new Object[] { "MaxQueryContinuationPoints", thecreator.ApplicationConfiguration.ServerConfiguration.MaxQueryContinuationPoints };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxQueryContinuationPoints;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxQueryContinuationPoints.GetType();
            m_serverlookup.Add("MaxQueryContinuationPoints", index);
            index++;

            myrow = new Object[] { "MaxRequestAge", thecreator.ApplicationConfiguration.ServerConfiguration.MaxRequestAge };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxRequestAge;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxRequestAge.GetType();
            m_serverlookup.Add("MaxRequestAge", index);
            index++;

            myrow = new Object[] { "MinPublishingInterval", thecreator.ApplicationConfiguration.ServerConfiguration.MinPublishingInterval };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MinPublishingInterval;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MinPublishingInterval.GetType();
            m_serverlookup.Add("MinPublishingInterval", index);
            index++;

            myrow = new Object[] { "MaxPublishingInterval", thecreator.ApplicationConfiguration.ServerConfiguration.MaxPublishingInterval };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxPublishingInterval;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxPublishingInterval.GetType();
            m_serverlookup.Add("MaxPublishingInterval", index);
            index++;

            myrow = new Object[] { "PublishingResolution", thecreator.ApplicationConfiguration.ServerConfiguration.PublishingResolution };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.PublishingResolution;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.PublishingResolution.GetType();
            m_serverlookup.Add("PublishingResolution", index);
            index++;

            myrow = new Object[] { "MaxSubscriptionLifetime", thecreator.ApplicationConfiguration.ServerConfiguration.MaxSubscriptionLifetime };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxSubscriptionLifetime;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxSubscriptionLifetime.GetType();
            m_serverlookup.Add("MaxSubscriptionLifetime", index);
            index++;

            myrow = new Object[] { "MaxMessageQueueSize", thecreator.ApplicationConfiguration.ServerConfiguration.MaxMessageQueueSize };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxMessageQueueSize;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxMessageQueueSize.GetType();
            m_serverlookup.Add("MaxMessageQueueSize", index);
            index++;

            myrow = new Object[] { "MaxNotificationQueueSize", thecreator.ApplicationConfiguration.ServerConfiguration.MaxNotificationQueueSize };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxNotificationQueueSize;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxNotificationQueueSize.GetType();
            m_serverlookup.Add("MaxNotificationQueueSize", index);
            index++;

            myrow = new Object[] { "MaxNotificationsPerPublish", thecreator.ApplicationConfiguration.ServerConfiguration.MaxNotificationsPerPublish };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxNotificationsPerPublish;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxNotificationsPerPublish.GetType();
            m_serverlookup.Add("MaxNotificationsPerPublish", index);
            index++;

            myrow = new Object[] { "MinMetadataSamplingInterval", thecreator.ApplicationConfiguration.ServerConfiguration.MinMetadataSamplingInterval };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MinMetadataSamplingInterval;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MinMetadataSamplingInterval.GetType();
            m_serverlookup.Add("MinMetadataSamplingInterval", index);
            index++;

            myrow = new Object[] { "MaxRegistrationInterval", thecreator.ApplicationConfiguration.ServerConfiguration.MaxRegistrationInterval };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxRegistrationInterval;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxRegistrationInterval.GetType();
            m_serverlookup.Add("MaxRegistrationInterval", index);
            index++;

            myrow = new Object[] { "MinSubscriptionLifetime", thecreator.ApplicationConfiguration.ServerConfiguration.MinSubscriptionLifetime };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MinSubscriptionLifetime;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MinSubscriptionLifetime.GetType();
            // The client grid has a setting of the same name, so this row is registered under the
            // prefixed key that SaveUASettings uses for the server value.
            m_serverlookup.Add("ServerConfiguration.MinSubscriptionLifetime", index);
            index++;

            myrow = new Object[] { "MaxPublishRequestCount", thecreator.ApplicationConfiguration.ServerConfiguration.MaxPublishRequestCount };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxPublishRequestCount;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxPublishRequestCount.GetType();
            m_serverlookup.Add("MaxPublishRequestCount", index);
            index++;

            myrow = new Object[] { "MaxSubscriptionCount", thecreator.ApplicationConfiguration.ServerConfiguration.MaxSubscriptionCount };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxSubscriptionCount;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxSubscriptionCount.GetType();
            m_serverlookup.Add("MaxSubscriptionCount", index);
            index++;

            myrow = new Object[] { "MaxEventQueueSize", thecreator.ApplicationConfiguration.ServerConfiguration.MaxEventQueueSize };
            datagrid_Server.Rows.Add(myrow);
            datagrid_Server.Rows[index].Tag = thecreator.ApplicationConfiguration.ServerConfiguration.MaxEventQueueSize;
            datagrid_Server.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.ServerConfiguration.MaxEventQueueSize.GetType();
            // Last server row, so index is not advanced past it.
            m_serverlookup.Add("MaxEventQueueSize", index);

        }

        /// <summary>
        /// Same Setting/Value pattern for the trace settings, with three rows: the output path, the
        /// delete flag and the mask.
        /// </summary>
        private void SetupTraceGridView()
        {
            int index = 0;
            //Third tab 2 - trace

            object[] myrow = null;
            // Shares the handler used by the other two grids, so a bad entry in any grid surfaces
            // as that grid's tooltip.
            datagrid_Trace.DataError += Datagrid_DataError;
            datagrid_Trace.ColumnCount = 2;
            datagrid_Trace.Columns[0].Name = "Setting";
            datagrid_Trace.Columns[1].Name = "Value";

            myrow = new Object[] { "OutputFilePath", thecreator.ApplicationConfiguration.TraceConfiguration.OutputFilePath };
            datagrid_Trace.Rows.Add(myrow);
            datagrid_Trace.Rows[index].Tag = thecreator.ApplicationConfiguration.TraceConfiguration.OutputFilePath;
            // GetType on a null OutputFilePath throws here. That ends the constructor's setup
            // before the DA tab, custom page and service tab are filled.
            datagrid_Trace.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.TraceConfiguration.OutputFilePath.GetType();
            m_tracelookup.Add("OutputFilePath", index);
            index++;

            myrow = new Object[] { "DeleteOnLoad", thecreator.ApplicationConfiguration.TraceConfiguration.DeleteOnLoad };
            datagrid_Trace.Rows.Add(myrow);
            datagrid_Trace.Rows[index].Tag = thecreator.ApplicationConfiguration.TraceConfiguration.DeleteOnLoad;
            // ValueType is set on the text cell that the next line replaces; the check-box cell
            // that follows carries the bool that SaveUASettings casts back.
            datagrid_Trace.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.TraceConfiguration.DeleteOnLoad.GetType();
            datagrid_Trace.Rows[index].Cells["Value"] = new DataGridViewCheckBoxCell() { Value = thecreator.ApplicationConfiguration.TraceConfiguration.DeleteOnLoad };
            m_tracelookup.Add("DeleteOnLoad", index);
            index++;

            myrow = new Object[] { "TraceMasks", thecreator.ApplicationConfiguration.TraceConfiguration.TraceMasks };
            datagrid_Trace.Rows.Add(myrow);
            datagrid_Trace.Rows[index].Tag = thecreator.ApplicationConfiguration.TraceConfiguration.TraceMasks;
            // TraceMasks is read back with an int cast, so the cell's type follows the property's
            // runtime type.
            datagrid_Trace.Rows[index].Cells["Value"].ValueType = thecreator.ApplicationConfiguration.TraceConfiguration.TraceMasks.GetType();
            m_tracelookup.Add("TraceMasks", index);
        }

        /// <summary>
        /// Attached to all three grids. Handling DataError stops the grid from showing its default
        /// error dialog; the message of the parse or format exception becomes the offending grid's
        /// tooltip instead.
        /// </summary>
        private void Datagrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {           
            tt_tippy.SetToolTip(sender as DataGridView, e.Exception.Message);            
        }

        /// <summary>
        /// Copies the DA options onto the DA tab controls. A null result from LoadDaConfiguration
        /// is only logged, so the designer defaults stay on screen. The connection timeout is
        /// stored in milliseconds and shown in minutes: 300000 ms becomes 5. NumericUpDown.Value
        /// throws when the converted value falls outside the control's Minimum and Maximum. In that
        /// case the constructor's catch skips the custom page and service tab.
        /// </summary>
        private void SetDaOptionsTab()
        {
            // First loading tab 3 - DA

            ExpertServerOptionsConfiguration options = LoadDaConfiguration();
            if (options == null)
            {
                LogTrace.WriteError("An error occurred loading the da configuration.");
            }
            else
            {
                // Com monitor server connection
                cb_ComMonitorDataSourceServer.Checked = options.MonitorComDataSourceConnection;
                cb_Throwonenumbrowse.Checked = options.ThrowOnEnumBrowse;
                cb_GetPropertiesFromUAServerOnCall.Checked = options.GetPropertiesFromUAServerOnCall;

                // Binding the enum values as DataSource fills the list first, so SelectedItem can
                // then select the stored level. SaveDASettings casts SelectedItem back to
                // FilterChoices.
                cb_Com_LoggingLevel.DataSource = Enum.GetValues(typeof(FilterChoices));
                cb_Com_LoggingLevel.SelectedItem = options.LoggingLevel;

                //url
                tb_ComConnectionString.Text = thecreator.ServerURL.ToString();
                // treat device read as cache read
                cb_TreatDeviceReadAsCacheRead.Checked = options.TreatDeviceReadAsCacheRead;
                // poll items when adding                
                cb_Pollitemswhenadding.Checked = options.PollItemsOnAdd;
                // connection timeout

                nud_Connectiontimeout.Value = (decimal)TimeSpan.FromMilliseconds(options.LastContactConnectionTimeout).TotalMinutes;


            }
        }

        /// <summary>
        /// Chooses how the service-specific page is built. An empty LoadCustomOptionConfig result
        /// means the service's configuration file is used; otherwise the string is parsed as XML.
        /// Malformed XML makes XDocument.Parse throw to the constructor's catch, and the service
        /// tab is then left unset.
        /// </summary>
        private void SetCustomOptionsTab()
        {
            // Reading Handle forces the native tab control to be created now. TabPages.Insert at a
            // given index on a TabControl whose handle does not exist yet is known not to place
            // the page reliably.
            var handle = tabControl.Handle;
            string customxml = thecreator.LoadCustomOptionConfig();
            if (string.IsNullOrEmpty(customxml))
            {
                System.Configuration.Configuration configfile = thecreator.LoadCustomOptionConfiguration();
                var control = PopulateCustomTab(configfile);
                // Index 0 matters: SaveCustomSettings and the Load handler both read TabPages[0]
                // as the custom page.
                tabControl.TabPages.Insert(0, control);
            }
            else
            {
                XDocument xdoc = XDocument.Parse(customxml);

                var control = PopulateCustomTab(xdoc);
                tabControl.TabPages.Insert(0, control);
            }

            // Opens the dialog on the custom page instead of the UA tab.
            tabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds a page titled with the service name and fills it by matching ServiceName exactly.
        /// Any name not listed falls through to the generic options editor, so a new service gets
        /// the generic page unless it is given its own case here and in SaveCustomSettings.
        /// </summary>
        private TabPage PopulateCustomTab(System.Configuration.Configuration configfile)
        {
            TabPage ft = new TabPage(thecreator.ServiceName);
            switch (thecreator.ServiceName)
            {
                case "OPC Expert UA Server":
                    // The settings file is found beside the service's directory entry. For a
                    // ServiceDirectory of dir\server.exe, GetDirectoryName gives dir, and the file
                    // looked for is dir\Settings\Expert Configuration.xml.
                    var servicedir = Path.GetDirectoryName(thecreator.ServiceDirectory);
                    var configfilepath = Path.Combine(servicedir, "Settings", "Expert Configuration.xml");
                    // When the file is missing the page stays empty, and a later save of this
                    // service then fails on Controls[0].
                    if (File.Exists(configfilepath))
                    {
                        var expertconfig = ExpertConfiguration.LoadExpertServerOptionsConfiguration(configfilepath);
                        GenerateDatapoolTab(expertconfig, ft);
                    }
                    break;
                // This service gets an empty page. Its case in SaveCustomSettings touches no
                // control, so saving the empty page does not throw.
                case "OPC Expert File UA Server":
                    break;
                case "OPC Expert Simulation Server":
                    // Passes the configuration-file object through so the editor can be fed from
                    // its BridgeCache setting.
                    GenerateSimulationTab(configfile, ft);
                    break;
                case "OPC Expert MQTT UA Broker":
                    GenerateMQTTTab(configfile, ft);
                    break;

                case "OPC Expert Modbus Slave UA Server":
                case "OPC Expert Modbus Master UA Server":
                    // Both Modbus names share the same editor and setup path.
                    GenerateModbusTab(configfile, ft);
                    break;

                case "OPC Expert Rest API UA Server":
                case "SelvaRo OPC UA Server":
                default:
                    GenerateGenericTab(configfile, ft);
                    break;
            }
            return ft;
        }

        /// <summary>
        /// This switch has no default, so any service name not listed, including the Rest API and
        /// SelvaRo names, gets an empty page.
        /// </summary>
        private TabPage PopulateCustomTab(XDocument xdoc)
        {
            TabPage ft = new TabPage(thecreator.ServiceName);
            switch (thecreator.ServiceName)
            {
                case "OPC Expert UA Server":
                    // Unlike the configuration-file overload, this case builds the data-pool
                    // editor from the XML alone, with no settings-file check.
                    GenerateDatapoolTab(xdoc, ft);
                    break;
                case "OPC Expert File UA Server":
                    break;
                case "OPC Expert Simulation Server":
                    GenerateSimulationTab(xdoc, ft);
                    break;
                case "OPC Expert MQTT UA Broker":
                    GenerateMQTTTab(xdoc, ft);
                    break;

                case "OPC Expert Modbus Slave UA Server":
                case "OPC Expert Modbus Master UA Server":
                    GenerateModbusTab(xdoc, ft);
                    break;

                case "OPC Expert Rest API UA Server":
                    break;
                case "SelvaRo OPC UA Server":
                    break;               
            }

            return ft;
        }

        /// <summary>
        /// Wraps the configuration in a GenericPluginOptions control docked to fill the page.
        /// SaveCustomSettings later reads it back as Controls[0].
        /// </summary>
        private void GenerateGenericTab(System.Configuration.Configuration configuration, TabPage customoptiontab)
        {
            GenericPluginOptions sources = new GenericPluginOptions(configuration); 
            sources.Dock = DockStyle.Fill;
            customoptiontab.Controls.Add(sources);

        }

        /// <summary>
        /// Builds the data-pool editor from the loaded server options so that, on save, it can
        /// write them back through SaveOptions.
        /// </summary>
        private void GenerateDatapoolTab(ExpertServerOptionsConfiguration config, TabPage customoptiontab)
        {// Finally tab 4 - Datapool (will be custom)
            DataPoolOptions sources = new DataPoolOptions(config);
            sources.Dock = DockStyle.Fill;
            customoptiontab.Controls.Add(sources);
        }

        /// <summary>
        /// Same editor built from the XML document instead of the loaded options file.
        /// </summary>
        private void GenerateDatapoolTab(XDocument xdoc, TabPage customoptiontab)
        {// Finally tab 4 - Datapool (will be custom)
            DataPoolOptions sources = new DataPoolOptions(xdoc);
            sources.Dock = DockStyle.Fill;
            customoptiontab.Controls.Add(sources);
        }

        /// <summary>
        /// Needs a non-empty BridgeCache setting, whose value is handed to the editor. Without it
        /// the page stays empty and the form keeps its designer title and size.
        /// </summary>
        private void GenerateSimulationTab(System.Configuration.Configuration configfile, TabPage customoptiontab)
        {// Finally tab 4 - Simulation (will be custom)

            if (   configfile.AppSettings.Settings["BridgeCache"] == null 
                || string.IsNullOrEmpty(configfile.AppSettings.Settings["BridgeCache"].Value))
            {
                return;
            }
            // The title changes only after the check above has passed.
            Text = "OPC Expert Simulation Server";

            // Parent = this first places the editor on the form; adding it to the tab page below
            // moves it there, since a control has a single parent. File open and save are enabled
            // only for the configuration-file source.
            SimulationTreeEditor simulationdatasource = new SimulationTreeEditor(configfile.AppSettings.Settings["BridgeCache"].Value) 
            {
                UAServerCreator = thecreator,
                EnableOpenFile = true, 
                EnableSaveFile = true,
                Parent = this
            };
 
            simulationdatasource.Dock = DockStyle.Fill;

            customoptiontab.Text = "Configuration";
            customoptiontab.Controls.Add(simulationdatasource);
            // The form takes the editor's own preferred size, replacing the designer's 446 by 341
            // client area.
            this.Width = SimulationTreeEditor.FormSize.Width;
            this.Height = SimulationTreeEditor.FormSize.Height;
        }

        /// <summary>
        /// XML-sourced variant. It has no setting check, and the editor's file open and save are
        /// disabled.
        /// </summary>
        private void GenerateSimulationTab(XDocument xdoc, TabPage customoptiontab)
        {
            Text = "OPC Expert Simulation Server";

            SimulationTreeEditor simulationdatasource = new SimulationTreeEditor(xdoc)
            {
                UAServerCreator = thecreator,
                EnableOpenFile = false,
                EnableSaveFile = false,
                Parent = this
            };

            simulationdatasource.Dock = DockStyle.Fill;

            customoptiontab.Text = "Configuration";
            customoptiontab.Controls.Add(simulationdatasource);
            this.Width = SimulationTreeEditor.FormSize.Width;
            this.Height = SimulationTreeEditor.FormSize.Height;
        }

        /// <summary>
        /// Without a PluginConfigLocation setting the page stays empty, and the form keeps its
        /// designer title and size. Before the file exists (a new setup) the page starts blank and
        /// its save writes the file.
        /// </summary>
        private void GenerateMQTTTab(System.Configuration.Configuration configfile, TabPage customoptiontab)
        {// Finally tab 4 - MQTT 
            if (configfile.AppSettings.Settings["PluginConfigLocation"] == null 
                || string.IsNullOrEmpty(configfile.AppSettings.Settings["PluginConfigLocation"].Value))
            {
                return;
            }  
            string path = configfile.AppSettings.Settings["PluginConfigLocation"].Value;
            MqttBrokerTabControl mqttoptions = File.Exists(path) ? new MqttBrokerTabControl(path) : new MqttBrokerTabControl();
            mqttoptions.Dock = DockStyle.Fill;
            customoptiontab.Text = "Configuration";
            customoptiontab.Controls.Add(mqttoptions);
            // Title and size come from the MQTT control's static values, overriding the designer's
            // title and size.
            Text = MqttBrokerTabControl.FormTitle;
            Width = MqttBrokerTabControl.FormSize.Width;
            Height = MqttBrokerTabControl.FormSize.Height;
        }

        /// <summary>
        /// Builds the MQTT page from the XML document. Saving still writes to the
        /// PluginConfigLocation path read from the service's configuration file.
        /// </summary>
        private void GenerateMQTTTab(XDocument xdoc, TabPage customoptiontab)
        {// Finally tab 4 - MQTT (will be custom)
           
            MqttBrokerTabControl mqttoptions = new MqttBrokerTabControl(xdoc);
            mqttoptions.Dock = DockStyle.Fill;
            customoptiontab.Text = "Configuration";
            customoptiontab.Controls.Add(mqttoptions);
            Text = MqttBrokerTabControl.FormTitle;
            Width = MqttBrokerTabControl.FormSize.Width;
            Height = MqttBrokerTabControl.FormSize.Height;
        }

        /// <summary>
        /// Needs a non-empty ServerCache setting, which TryLoad reads as a CSV slave file. Only a
        /// successful load adds the editor and resizes the form. A failed load leaves an empty page
        /// under the already-changed title, and saving that page then fails on Controls[0].
        /// </summary>
        private void GenerateModbusTab(System.Configuration.Configuration configfile, TabPage customoptiontab)
        {
            List<Resources.InterProcess_Resources.CsvModbusSlaveFile> slavefile;
            if (configfile.AppSettings.Settings["ServerCache"] == null
                || string.IsNullOrEmpty(configfile.AppSettings.Settings["ServerCache"].Value))
            {
                return;
            }

            Text = "OPC Expert Modbus Slave UA Server";

            if (Resources.InterProcess_Resources.CsvModbusSlaveFile.TryLoad(configfile.AppSettings.Settings["ServerCache"].Value, out slavefile))
            {
                SimulationTreeEditor simulationdatasource = new SimulationTreeEditor(slavefile)
                {
                    UAServerCreator = thecreator,
                    EnableOpenFile = false,
                    EnableSaveFile = false,
                    Parent = this
                };

                simulationdatasource.Dock = DockStyle.Fill;

                customoptiontab.Text = "Configuration";
                customoptiontab.Controls.Add(simulationdatasource);
                this.Width = SimulationTreeEditor.FormSize.Width;
                this.Height = SimulationTreeEditor.FormSize.Height;
            }

            
        }

        /// <summary>
        /// XML-sourced Modbus page. It has no file load, and its file open and save are disabled.
        /// </summary>
        private void GenerateModbusTab(XDocument xdoc, TabPage customoptiontab)
        {
            Text = "OPC Expert Modbus Slave UA Server";

            SimulationTreeEditor simulationdatasource = new SimulationTreeEditor(xdoc)
            {
                UAServerCreator = thecreator,
                EnableOpenFile = false,
                EnableSaveFile = false,
                Parent = this
            };

            simulationdatasource.Dock = DockStyle.Fill;

            customoptiontab.Text = "Configuration";
            customoptiontab.Controls.Add(simulationdatasource);
            this.Width = SimulationTreeEditor.FormSize.Width;
            this.Height = SimulationTreeEditor.FormSize.Height;
        }


        /// <summary>
        /// The button's DialogResult closes the dialog after this returns, unless SaveSettings
        /// reports a failure, which keeps the dialog open.
        /// </summary>
        private void btn_Apply_Click(object sender, EventArgs e)
        {
            if (!SaveSettings()) DialogResult = DialogResult.None;
        }

        /// <summary>
        /// Each case expects its editor to be the first control on TabPages[0]. If the page was
        /// left empty, Controls[0] throws, and SaveSettings turns that into a false result.
        /// SaveCustomOptionConfig is called for every service, but only the simulation case sets
        /// newxml.
        /// </summary>
        private void SaveCustomSettings()
        {
            // The custom page is the one the setup methods inserted at index 0.
            TabPage tabpage = tabControl.TabPages[0];

            // Stays empty for every service except the simulation one, and is still handed to
            // SaveCustomOptionConfig at the end.
            string newxml = "";
            switch (thecreator.ServiceName)
            {
                case "OPC Expert UA Server":
                    if (tabpage.Controls[0] is DataPoolOptions dataoptions)
                    {
                        // Passes freshly loaded DA options to the data-pool editor to save. This
                        // value is null when loading fails, since LoadDaConfiguration swallows the
                        // exception.
                        dataoptions.SaveOptions(LoadDaConfiguration());
                    }
                    break;
                case "OPC Expert File UA Server":
                    break;
                case "OPC Expert Simulation Server":
                    if (tabpage.Controls[0] is SimulationTreeEditor simdso)
                    {
                        // ConfigurationChanged is raised here but never cleared, so a change
                        // already flagged by the UA or DA save survives. RequireRestart compares
                        // the editor's current XML with the XML it started with: identical strings
                        // give false.
                        newxml = simdso.XmlDocumentString;
                        if (!thecreator.ConfigurationChanged)
                            thecreator.ConfigurationChanged = !newxml.Equals(simdso.XmlOriginalString);

                        RequireRestart = !newxml.Equals(simdso.XmlOriginalString);

                    }

                    break;
                case "OPC Expert MQTT UA Broker":
                    if (tabpage.Controls[0] is MqttBrokerTabControl mqttoptions)
                    {                       
                        // The XML is read before saving so the comparison below uses the edited
                        // content.
                        string mqttxml = mqttoptions.GetXmlConfiguration();
                        // Saved to the PluginConfigLocation file the page was loaded from, which the broker reads when it
                        // starts; before the change is flagged, since a running broker restarts on the flag.
                        mqttoptions.SaveConfiguration(thecreator.LoadCustomOptionConfiguration().AppSettings.Settings["PluginConfigLocation"].Value);
                        // Only raised, never cleared, for the same reason as in the simulation
                        // case.
                        if (!thecreator.ConfigurationChanged)
                            thecreator.ConfigurationChanged = !mqttxml.Equals(mqttoptions.XmlOriginalString);

                        RequireRestart = !mqttxml.Equals(mqttoptions.XmlOriginalString);
                    }
                    break;

                case "OPC Expert Rest API UA Server":
                    // get current configurationfile information
                    // get provided configuration information
                    // compare settings
                    // if any change, set expertconfigurationchanged true 
                    // save
                    if (tabpage.Controls[0] is GenericPluginOptions genericoptions)
                    {
                        // Walks the keys of the stored configuration, held in newkeys. For each
                        // key that the edited options also hold (currentkeys), it compares the two
                        // values; the first difference raises both flags and stops the loop. When
                        // ConfigurationChanged is already true, no comparison runs and
                        // GenericOptionsChanged keeps its earlier value.
                        var currentconfig = thecreator.LoadCustomOptionConfiguration();
                        var newconfig = genericoptions.GetOptions();
                        var currentkeys = newconfig.AppSettings.Settings.AllKeys;
                        var newkeys = currentconfig.AppSettings.Settings.AllKeys;


                        for (int i = 0; i < newkeys.Length; i++)
                        {
                            string nkey = newkeys[i];
                            if (currentkeys.Contains(nkey))                            
                            {
                                if (!thecreator.ConfigurationChanged)
                                {
                                    if (currentconfig.AppSettings.Settings[nkey]?.Value != newconfig.AppSettings.Settings[nkey]?.Value)
                                    {
                                        GenericOptionsChanged = true;
                                        thecreator.ConfigurationChanged = true;
                                        break;
                                    }
                                }

                            }
                        }
                                                


                        // The page's options are saved whether or not a difference was found.
                        genericoptions.GetOptions().Save();
                    }

                    break;

                case "OPC Expert Modbus Slave UA Server":
                case "OPC Expert Modbus Master UA Server":
                    if (tabpage.Controls[0] is SimulationTreeEditor modbus_simdso)
                    {
                        // With no CSV cache on the editor, nothing is compared, flagged or
                        // written.
                        if (modbus_simdso.CsvModbusCache != null)
                        {
                            var slavefile = modbus_simdso.CsvModbusCache.GetCsvModbusSlaveFile();



                            if (!thecreator.ConfigurationChanged)
                            {
                                 // A change is detected by comparing the cache's original slave
                                 // file with the one rebuilt from the editor.
                                 thecreator.ConfigurationChanged = !modbus_simdso.CsvModbusCache.OriginalCache.Equals(slavefile);
                            }

                            // Follows the shared flag, so a change already flagged by the UA or DA
                            // save also requests a restart here.
                            RequireRestart = thecreator.ConfigurationChanged;

                            var currentconfig = thecreator.LoadCustomOptionConfiguration();

                            if (currentconfig.AppSettings.Settings["ServerCache"] == null
                                || string.IsNullOrEmpty(currentconfig.AppSettings.Settings["ServerCache"].Value))
                            {
                                // This break leaves the switch, not a loop, so
                                // SaveCustomOptionConfig below still runs; only the CSV write is
                                // skipped.
                                break;
                            }

                            if (thecreator.ConfigurationChanged)
                            {
                                    // The CSV file at ServerCache is rewritten only when a change
                                    // was detected.
                                    Resources.InterProcess_Resources.CsvModbusSlaveFile.Write(currentconfig.AppSettings.Settings["ServerCache"].Value, slavefile);
                            }


                            
                        }

                    
                    }

                    break;
                case "SelvaRo OPC UA Server":
                default:
                    // The generic editor's own OptionsChanged decides the flags. With no change,
                    // GenericOptionsChanged is reset to false and ConfigurationChanged is left
                    // untouched. The options are saved either way.
                    if (tabpage.Controls[0] is GenericPluginOptions genericoptions2)
                    {
                        var configurationchanges = genericoptions2.GetOptions();

                        if (genericoptions2.OptionsChanged)
                        {
                            GenericOptionsChanged = true;
                            thecreator.ConfigurationChanged = true;
                        }
                        else
                        {
                            GenericOptionsChanged = false;
                        }
                      
                        configurationchanges.Save();
                    }
                    break;
            }

            thecreator.SaveCustomOptionConfig(newxml);
        }

        /// <summary>
        /// Returns without saving when the options cannot be loaded. Each comparison runs only
        /// while changemade is still false, so it ends true if any control differs from the loaded
        /// options. All values are then copied onto the options regardless, but
        /// ExpertConfiguration.Save and the two flags follow only when something differed.
        /// </summary>
        private void SaveDASettings()
        {
            ExpertServerOptionsConfiguration options = LoadDaConfiguration();

            if (options == null)
            {
                return;
            }

            bool changemade = false;
            changemade = changemade ? changemade : (options.MonitorComDataSourceConnection != cb_ComMonitorDataSourceServer.Checked);
            changemade = changemade ? changemade : (options.ThrowOnEnumBrowse != cb_Throwonenumbrowse.Checked);
            changemade = changemade ? changemade : (options.GetPropertiesFromUAServerOnCall != cb_GetPropertiesFromUAServerOnCall.Checked);
            // Unboxes SelectedItem to the enum, so it relies on the combo box having been bound to
            // FilterChoices values in SetDaOptionsTab.
            changemade = changemade ? changemade : (options.LoggingLevel != (FilterChoices)cb_Com_LoggingLevel.SelectedItem);
            changemade = changemade ? changemade : (options.TreatDeviceReadAsCacheRead != cb_TreatDeviceReadAsCacheRead.Checked);
            changemade = changemade ? changemade : (options.PollItemsOnAdd != cb_Pollitemswhenadding.Checked);
            // The timeout is compared in milliseconds: 5 minutes gives 300000. At the designer
            // maximum of 35791 minutes the product is 2,147,460,000, which still fits the int
            // cast.
            changemade = changemade ? changemade : (options.LastContactConnectionTimeout != (int)TimeSpan.FromMinutes((double)nud_Connectiontimeout.Value).TotalMilliseconds);

            options.MonitorComDataSourceConnection = cb_ComMonitorDataSourceServer.Checked;
            options.ThrowOnEnumBrowse = cb_Throwonenumbrowse.Checked;
            options.GetPropertiesFromUAServerOnCall = cb_GetPropertiesFromUAServerOnCall.Checked;
            options.LoggingLevel = (FilterChoices)cb_Com_LoggingLevel.SelectedItem;
            options.TreatDeviceReadAsCacheRead = cb_TreatDeviceReadAsCacheRead.Checked;
            options.PollItemsOnAdd = cb_Pollitemswhenadding.Checked;
            options.LastContactConnectionTimeout = (int)TimeSpan.FromMinutes((double)nud_Connectiontimeout.Value).TotalMilliseconds;


            if (changemade)
            {
                ExpertConfiguration.Save();
                RequireRestart = true;
                thecreator.ConfigurationChanged = true;
            }
        }        

        /// <summary>
        /// Any exception from reading ExpertConfiguration.ServerOptions is swallowed and reported
        /// as null. SetDaOptionsTab and SaveDASettings treat null as nothing to do, while
        /// SaveCustomSettings passes it on unchecked.
        /// </summary>
        private ExpertServerOptionsConfiguration LoadDaConfiguration()
        {
            ExpertServerOptionsConfiguration retval = null;

            try
            {
                retval = ExpertConfiguration.ServerOptions;
            }
            catch (Exception)
            {

            }
            return retval;
        }

        /// <summary>
        /// Serializes the options with XmlSerializer into an in-memory XDocument and writes it to
        /// the creator's PluginConfigLocation argument when that argument exists; without it
        /// nothing is written. It returns the same options object it was given.
        /// </summary>
        private ExpertServerOptionsConfiguration SaveDaConfiguration(ExpertServerOptionsConfiguration options)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(options.GetType());
            XDocument newoptions = new XDocument();

            // Disposing the writer completes the serialized content in the document before Save
            // runs.
            using (var writer = newoptions.CreateWriter())
                serializer.Serialize(writer, options);


            if (thecreator.Arguments.TryGetValue("PluginConfigLocation", out var serverconfigurationlocation))
            {
                newoptions.Save(serverconfigurationlocation);
            }
            return options;
        }

        /// <summary>
        /// Copies each grid value back by row lookup, with an int, bool or string cast. A cell of
        /// another type, or a missing key, throws out to SaveSettings, which returns false with
        /// earlier properties already assigned. Credentials are applied before the file is written.
        /// A failed file write is only logged, so SaveSettings still reports success.
        /// </summary>
        private void SaveUASettings()
        {
            // This key is missing only when SetupClientGridView failed before adding it; then no
            // UA value, credential or file is saved.
            if (!m_clientlookup.ContainsKey("DefaultSessionTimeout"))
            {
                return;
            }

            int i = m_clientlookup["DefaultSessionTimeout"];
            // The unboxing cast requires the cell to hold a boxed int. That holds when ValueType
            // was set from an int property, so edited text is parsed to int.
            thecreator.ApplicationConfiguration.ClientConfiguration.DefaultSessionTimeout = (int)datagrid_Client.Rows[i].Cells["Value"].Value;

            i = m_clientlookup["ClientConfiguration.MinSubscriptionLifetime"];
            thecreator.ApplicationConfiguration.ClientConfiguration.MinSubscriptionLifetime = (int)datagrid_Client.Rows[i].Cells["Value"].Value;



            // Only the first base-address row is read. If its value is already in the collection,
            // nothing changes. Otherwise the collection is replaced by that single value: with A
            // and B stored and the first row edited to C, the result is just C.
            i = m_serverlookup["BaseAddresses"];
            if (!thecreator.ApplicationConfiguration.ServerConfiguration.BaseAddresses.Contains((string)datagrid_Server.Rows[i].Cells["Value"].Value))
            {
                thecreator.ApplicationConfiguration.ServerConfiguration.BaseAddresses.Clear();
                thecreator.ApplicationConfiguration.ServerConfiguration.BaseAddresses.Add((string)datagrid_Server.Rows[i].Cells["Value"].Value);
            }

            i = m_serverlookup["MinRequestThreadCount"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MinRequestThreadCount = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxRequestThreadCount"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxRequestThreadCount = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxQueuedRequestCount"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxQueuedRequestCount = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["DiagnosticsEnabled"];
            // The check-box cell set up in SetupServerGridView holds a bool, which this cast
            // expects.
            thecreator.ApplicationConfiguration.ServerConfiguration.DiagnosticsEnabled = (bool)(datagrid_Server.Rows[i].Cells["Value"].Value);

            i = m_serverlookup["MaxSessionCount"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxSessionCount = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MinSessionTimeout"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MinSessionTimeout = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxSessionTimeout"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxSessionTimeout = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxBrowseContinuationPoints"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxBrowseContinuationPoints = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxQueryContinuationPoints"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxQueryContinuationPoints = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxRequestAge"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxRequestAge = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MinPublishingInterval"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MinPublishingInterval = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxPublishingInterval"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxPublishingInterval = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["PublishingResolution"];
            thecreator.ApplicationConfiguration.ServerConfiguration.PublishingResolution = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxSubscriptionLifetime"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxSubscriptionLifetime = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxMessageQueueSize"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxMessageQueueSize = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxNotificationQueueSize"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxNotificationQueueSize = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxNotificationsPerPublish"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxNotificationsPerPublish = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MinMetadataSamplingInterval"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MinMetadataSamplingInterval = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxRegistrationInterval"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxRegistrationInterval = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["ServerConfiguration.MinSubscriptionLifetime"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MinSubscriptionLifetime = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxPublishRequestCount"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxPublishRequestCount = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxSubscriptionCount"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxSubscriptionCount = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_serverlookup["MaxEventQueueSize"];
            thecreator.ApplicationConfiguration.ServerConfiguration.MaxEventQueueSize = (int)datagrid_Server.Rows[i].Cells["Value"].Value;

            i = m_tracelookup["OutputFilePath"];
            thecreator.ApplicationConfiguration.TraceConfiguration.OutputFilePath = (string)datagrid_Trace.Rows[i].Cells["Value"].Value;

            i = m_tracelookup["DeleteOnLoad"];
            // Reads the check-box cell that replaced the text cell at setup.
            thecreator.ApplicationConfiguration.TraceConfiguration.DeleteOnLoad = (bool)datagrid_Trace.Rows[i].Cells["Value"].Value;

            i = m_tracelookup["TraceMasks"];
            thecreator.ApplicationConfiguration.TraceConfiguration.TraceMasks = (int)datagrid_Trace.Rows[i].Cells["Value"].Value;


            // Credentials are applied here, inside the UA save, so an exception earlier in this
            // method skips them as well.
            ApplyServiceCredentials();

            try
            {
                // Writes back to the file the configuration was loaded from.
                thecreator.ApplicationConfiguration.SaveToFile(thecreator.ApplicationConfiguration.SourceFilePath);
            }
            catch (System.Exception err)
            {
                LogTrace.WriteError($"An error occurred attempting to save the UA Configuration file: {err.ToString()}");
            }
        }


        #endregion

        /// <summary>
        /// Runs once the form is shown. It clears RequireRestart so each showing starts without a
        /// pending restart.
        /// </summary>
        private void ModularServerConfigurator_Load(object sender, EventArgs e)
        {
            // Resets the flag that the save methods may set later.
            RequireRestart = false;

            // specific stuff per type
            if (tabControl.TabCount > 0 && tabControl.TabPages[0].HasChildren && tabControl.TabPages[0].Controls[0] is SimulationTreeEditor simcontrol)
            {  simcontrol.LoadDocument();}
            // Both password images are loaded here. btn_showPassword_Click swaps between them, and
            // the button starts on show because the password starts masked.
            var newsize = new Size(28, 28);
            imageList1.Images.Add("show", new Bitmap(ExpertModals.Properties.Resources.show_password.ToBitmap(), newsize));
            imageList1.Images.Add("hide", new Bitmap(ExpertModals.Properties.Resources.hide_password.ToBitmap(), newsize));
            btn_showPassword.Image = imageList1.Images["show"];
            btn_showPassword.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
        }

        /// <summary>
        /// Same as the parameterless overload, but the XML comes from the caller instead of
        /// LoadCustomOptionConfig; an empty string still selects the configuration-file path.
        /// </summary>
        private void SetCustomOptionsTab(string customxml)
        {
            // Forces the tab control's handle before the insert, as in the other overload.
            var handle = tabControl.Handle;
            TabPage control;
            if (string.IsNullOrEmpty(customxml))
            {
                System.Configuration.Configuration configfile = thecreator.LoadCustomOptionConfiguration();
                control = PopulateCustomTab(configfile);
                tabControl.TabPages.Insert(0, control);
            }
            else
            {
                XDocument xdoc = XDocument.Parse(customxml);

                control = PopulateCustomTab(xdoc);
                tabControl.TabPages.Insert(0, control);
                
            }
            tabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// Set by the save methods and reset by Load; the owner can read it after the dialog closes
        /// to decide whether the service must restart.
        /// </summary>
        public bool RequireRestart { get; private set; } = false;

        /// <summary>
        /// Set by the generic and Rest API branches of SaveCustomSettings.
        /// </summary>
        public bool GenericOptionsChanged { get; set; } = false;
        /// <summary>
        /// Set by ApplyServiceCredentials whenever it writes an account.
        /// </summary>
        public bool CredentialsChanged { get; set; } = false;

        /// <summary>
        /// Saves in a fixed order: UA, then DA, then custom. The first exception stops the rest and
        /// returns false, but files already written by the earlier steps stay written.
        /// </summary>
        public bool SaveSettings()
        {
            try
            {
                SaveUASettings();
                SaveDASettings();
                SaveCustomSettings();                
            }
            catch (Exception)
            {
                return false;
            }
            

            return true;
        }

        /// <summary>
        /// Opens a directory object picker for one user, group, computer or similar account across
        /// local, domain and workgroup locations. Any failure, including a cancelled or empty
        /// selection that throws, is swallowed and leaves tb_username unchanged.
        /// </summary>
        private void btn_browse_Click(object sender, EventArgs e)
        {
            try
            {
                using (var dialog = new global::Tulpep.ActiveDirectoryObjectPicker.DirectoryObjectPickerDialog())
                {
                    dialog.AllowedObjectTypes = global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.Users | global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.Groups | global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.Computers | global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.Contacts | global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.BuiltInGroups | global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.WellKnownPrincipals | global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.ServiceAccounts;
                    dialog.DefaultObjectTypes = global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.Users | global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.Groups | global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.Computers | global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.Contacts | global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.BuiltInGroups | global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.WellKnownPrincipals | global::Tulpep.ActiveDirectoryObjectPicker.ObjectTypes.ServiceAccounts;
                    dialog.AllowedLocations = global::Tulpep.ActiveDirectoryObjectPicker.Locations.LocalComputer | global::Tulpep.ActiveDirectoryObjectPicker.Locations.JoinedDomain | global::Tulpep.ActiveDirectoryObjectPicker.Locations.EnterpriseDomain | global::Tulpep.ActiveDirectoryObjectPicker.Locations.GlobalCatalog | global::Tulpep.ActiveDirectoryObjectPicker.Locations.ExternalDomain | global::Tulpep.ActiveDirectoryObjectPicker.Locations.Workgroup | global::Tulpep.ActiveDirectoryObjectPicker.Locations.UserEntered;
                    dialog.DefaultLocations = global::Tulpep.ActiveDirectoryObjectPicker.Locations.JoinedDomain;
                    dialog.MultiSelect = false;
                    dialog.ShowAdvancedView = true;
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        var result = dialog.SelectedObject;

                        tb_username.Text = result.Path.Split(new string[] { "WORKGROUP/" }, StringSplitOptions.None).LastOrDefault();
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The two radio buttons share groupBox1, so choosing the system account unchecks
        /// rb_account and fires this handler too, disabling every account field.
        /// </summary>
        private void rb_account_CheckedChanged(object sender, EventArgs e)
        {
            btn_browse.Enabled = rb_account.Checked;
            tb_username.Enabled = rb_account.Checked;
            tb_password.Enabled = rb_account.Checked;
            lb_password.Enabled = rb_account.Checked;
            btn_showPassword.Enabled = rb_account.Checked;
        }

        /// <summary>
        /// Writes the account only when the account option is selected. It compares the stored
        /// credentials with tb_username and ServicePassword, and any empty stored value or any
        /// mismatch triggers a write. If reading the stored credentials throws, the account is
        /// written anyway. Selecting the system account writes nothing here.
        /// </summary>
        private void ApplyServiceCredentials()
        {
            try
            {
                if (!rb_account.Checked)
                {
                    return;
                }
                var servicecreds = thecreator.LoadServiceCredentials();


                // With stored svc and p, an unchanged username and untouched password box match,
                // so nothing is written. Typing q into the password box makes ServicePassword q,
                // which differs, so SetUserAccount(svc, q) runs and CredentialsChanged becomes
                // true.
                if (string.IsNullOrEmpty(servicecreds.Address) ||
                            (servicecreds.Address != tb_username.Text) ||
                            string.IsNullOrEmpty(servicecreds.Password) ||
                            (servicecreds.Password != ServicePassword))
                {
                    CredentialsChanged = true;
                    thecreator.SetUserAccount(tb_username.Text, ServicePassword);
                }

            }
            catch(Exception)
            {
                CredentialsChanged = true;
                thecreator.SetUserAccount(tb_username.Text, ServicePassword);
            }
        }

        /// <summary>
        /// Sets up the service tab from the creator. Any exception is swallowed and leaves the tab
        /// in its designer state: system account selected and account fields disabled.
        /// </summary>
        private void SetServiceTabCredentials(UAServerCreator creator)
        {
            try
            {
                if (!creator.RunAsService)
                {
                    // groupBox1 is the tab's only direct child, and disabling it also disables
                    // everything inside it.
                    foreach (Control c in tab_service.Controls)
                    {
                        c.Enabled = false;
                    }

                    return;
                }

                var servicecreds = creator.LoadServiceCredentials();
                // Either stored value being present selects the account option. Checking
                // rb_account fires CheckedChanged, which enables the account fields.
                if ((!string.IsNullOrEmpty(servicecreds.Address)) || (!string.IsNullOrEmpty(servicecreds.Password)))
                {
                    rb_account.Checked = true;
                    rb_account.Enabled = true;
                    tb_username.Text = servicecreds.Address;
                    ServicePassword = servicecreds.Password;
                }
                else
                {
                    // Suggests the current user as DOMAIN\name, but keeps the system account
                    // selected, so the field stays disabled until the account option is chosen.
                    tb_username.Text = Environment.UserDomainName + "\\" + Environment.UserName;
                    rb_system.Checked = true;
                }
            }
            catch (Exception)
            {
              
            }
        }

        /// <summary>
        /// A PasswordChar of '\0' shows the text in plain form, and the bullet masks it again. The
        /// image swaps to match, and the flag flips afterwards so the next click does the opposite.
        /// </summary>
        private void btn_showPassword_Click(object sender, EventArgs e)
        {
            if (HidePassword)
            {
                tb_password.PasswordChar = '\0';
                btn_showPassword.Image = imageList1.Images["hide"];
                btn_showPassword.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            }
            else
            {
                tb_password.PasswordChar = '•';
                btn_showPassword.Image = imageList1.Images["show"];
                btn_showPassword.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            }
            HidePassword = !HidePassword;
        }

        private void tb_password_TextChanged(object sender, EventArgs e)
        {
            // Keeps ServicePassword in step with the box, so ApplyServiceCredentials compares
            // against what was typed.
            ServicePassword = tb_password.Text;
        }
    }
}
