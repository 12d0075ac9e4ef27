/*
 * A settings panel that shows an ExpertServerOptionsConfiguration as checkboxes and number boxes
 * and writes the edits back. Both constructors first obtain the configuration object, then build
 * the controls, then run SetupForm; SetupForm needs that order because it writes into controls
 * that InitializeComponent creates. SaveOptions copies the controls back into the same object,
 * carries over the options this panel does not show, and saves the global configuration. Browse
 * types travel as a comma-separated list of enum names.
 */
using System;

using System.Windows.Forms;

using Resources.InterProcess;

namespace Resources.UserControls
{
    public partial class DataPoolOptions : UserControl
    {
        /// <summary>
        /// The instance this panel edits; SaveOptions writes into it, not into the object passed to
        /// SaveOptions.
        /// </summary>
        private ExpertServerOptionsConfiguration serveroptions;

        /// <summary>
        /// Keeps the caller's object itself, so SaveOptions later changes that same instance.
        /// </summary>
        public DataPoolOptions(ExpertServerOptionsConfiguration configuration)
        {
            serveroptions = configuration;
            InitializeComponent();
            SetupForm();
        }

        /// <summary>
        /// The catch only rethrows, so a deserialization error reaches the caller before any
        /// controls are created.
        /// </summary>
        public DataPoolOptions(System.Xml.Linq.XDocument xdoc)
        {
            System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(ExpertServerOptionsConfiguration));
            try
            {
                using (System.Xml.XmlReader reader = xdoc.CreateReader())
                {
                    serveroptions = s.Deserialize(reader) as ExpertServerOptionsConfiguration;
                }
            }
            catch (Exception)
            {
                throw;
            }
            InitializeComponent();
            SetupForm();
        }

        private void SetupForm()
        {
            // Parsed as enum names; an unknown name throws here, before any other option is
            // loaded.
            LoadBrowseTypes(serveroptions.DatapoolComputerBrowseType);

            cb_usestaticcache.Checked = serveroptions.UseStaticCache;
            cb_ConnectOnStart.Checked = serveroptions.ConnectOnStart;
            // Assigning NumericUpDown.Value outside Minimum..Maximum throws; this box and the
            // retry-count box keep the default range of 0 to 100.
            nud_ConnectOnStartDelayTime.Value = serveroptions.ConnectOnStartDelayTime;
            cb_savecalculations.Checked = serveroptions.SaveCalculations;
            cb_RunUAServerStartSequence.Checked = serveroptions.RunUAServerStartSequence;
            cb_GetPropertiesOnUknownBrowse.Checked = serveroptions.GetPropertiesOnUknownBrowse;
            cb_killprocessbeforeconnect.Checked = serveroptions.KillProcessBeforeConnect;
            cb_killprocessondisconnect.Checked = serveroptions.KillProcessOnDisconnect;
            cb_fullyqualifiedpaths.Checked = serveroptions.UseFullyQualifiedPath;
            cb_NoBadQuality.Checked = serveroptions.NoBadQualityOnDisconnect;
            cb_BadQualityReconnectTries.Checked = serveroptions.NoBadQualityOnDisconnectRetry;
            nud_BadQualityReconnectTries.Value = serveroptions.NoBadQualityOnDisconnectRetryCount;
            cb_UseRateForSubName.Checked = serveroptions.UseUpdateRateAsSubscriptionName;
            // Zero means no limit: the box stays unchecked and the number box keeps its designer
            // value of 1000. A non-zero limit checks the box, which raises CheckedChanged and
            // forces the retry and rate-name boxes on, overriding the values loaded just above.
            if (serveroptions.SubscriptionItemLimit == 0)
            {
                cb_SubscriptionLimit.Checked = false;
            }
            else
            {
                cb_SubscriptionLimit.Checked = true;
                // Must lie within the designer range of 1 to 100000, or the assignment throws.
                nud_SubItemLimit.Value = serveroptions.SubscriptionItemLimit;
            }
        }

        private string GetBrowseTypes()
        {
            // Example: DA and UA checked gives "DA, UA, ", and removing from the last ", " leaves
            // "DA, UA", which LoadBrowseTypes can parse back. Nothing checked returns "".
            string types = "";
            if (cb_XiBrowseDA.Checked == true) types += EComputer.BrowseType.DA.ToString() + ", ";
            if (cb_XiBrowseHDA.Checked == true) types += EComputer.BrowseType.HDA.ToString() + ", ";
            if (cb_XiBrowseAandE.Checked == true) types += EComputer.BrowseType.AE.ToString() + ", ";
            if (cb_XiBrowseUA.Checked == true) types += EComputer.BrowseType.UA.ToString() + ", ";
            if (cb_XiBrowseMQTT.Checked == true) types += EComputer.BrowseType.MQTT.ToString() + ", ";
            if (cb_XiBrowseSQL.Checked == true) types += EComputer.BrowseType.SQL.ToString() + ", ";
            // String concatenation converts the enum to its name, the same text ToString gives.
            if (cb_BrowseXi.Checked == true) types += EComputer.BrowseType.Xi + ", ";
            if (types != "") types = types.Remove(types.LastIndexOf(", "));

            return types;
        }

        private void LoadBrowseTypes(string sbrowsetypes)
        {
            // A null or empty string clears every box, the hidden Xi box included.
            if (string.IsNullOrEmpty(sbrowsetypes) == true)
            {
                cb_XiBrowseDA.Checked = false;
                cb_XiBrowseHDA.Checked = false;
                cb_XiBrowseAandE.Checked = false;
                cb_BrowseXi.Checked = false;
                cb_XiBrowseUA.Checked = false;
                cb_XiBrowseSQL.Checked = false;
                cb_XiBrowseMQTT.Checked = false;
            }
            else
            {
                // Enum.Parse ignores case and combines comma-separated names by bitwise OR. Each
                // box is checked when all bits of its value are set.
                EComputer.BrowseType browsetypes = (EComputer.BrowseType)Enum.Parse(typeof(EComputer.BrowseType), sbrowsetypes, true);
                cb_XiBrowseDA.Checked = (browsetypes & EComputer.BrowseType.DA) == EComputer.BrowseType.DA;
                cb_XiBrowseHDA.Checked = (browsetypes & EComputer.BrowseType.HDA) == EComputer.BrowseType.HDA;
                cb_XiBrowseAandE.Checked = (browsetypes & EComputer.BrowseType.AE) == EComputer.BrowseType.AE;
                cb_BrowseXi.Checked  = (browsetypes & EComputer.BrowseType.Xi) == EComputer.BrowseType.Xi;
                cb_XiBrowseUA.Checked = (browsetypes & EComputer.BrowseType.UA) == EComputer.BrowseType.UA;
                cb_XiBrowseMQTT.Checked = (browsetypes & EComputer.BrowseType.MQTT) == EComputer.BrowseType.MQTT;
                cb_XiBrowseSQL.Checked = (browsetypes & EComputer.BrowseType.SQL) == EComputer.BrowseType.SQL;
            }
        }

        /// <summary>
        /// setOptions only supplies the eight options that this panel does not show.
        /// </summary>
        public void SaveOptions(ExpertServerOptionsConfiguration setOptions)
        {
            serveroptions.DatapoolComputerBrowseType = GetBrowseTypes();
            serveroptions.UseStaticCache = cb_usestaticcache.Checked;
            serveroptions.ConnectOnStart = cb_ConnectOnStart.Checked;
            serveroptions.ConnectOnStartDelayTime = (int)nud_ConnectOnStartDelayTime.Value;
            serveroptions.SaveCalculations = cb_savecalculations.Checked;
            serveroptions.RunUAServerStartSequence = cb_RunUAServerStartSequence.Checked;
            serveroptions.GetPropertiesOnUknownBrowse = cb_GetPropertiesOnUknownBrowse.Checked;
            serveroptions.KillProcessBeforeConnect = cb_killprocessbeforeconnect.Checked;
            serveroptions.KillProcessOnDisconnect = cb_killprocessondisconnect.Checked;
            serveroptions.UseFullyQualifiedPath = cb_fullyqualifiedpaths.Checked;
            serveroptions.NoBadQualityOnDisconnect = cb_NoBadQuality.Checked;
            serveroptions.NoBadQualityOnDisconnectRetry = cb_BadQualityReconnectTries.Checked;
            serveroptions.NoBadQualityOnDisconnectRetryCount = (int)nud_BadQualityReconnectTries.Value;
            serveroptions.UseUpdateRateAsSubscriptionName = cb_UseRateForSubName.Checked;
            // Unchecked stores 0, which SetupForm reads back as no limit.
            if (cb_SubscriptionLimit.Checked) serveroptions.SubscriptionItemLimit = (int)nud_SubItemLimit.Value; else serveroptions.SubscriptionItemLimit = 0;

            //Unchanged options
            serveroptions.MonitorComDataSourceConnection = setOptions.MonitorComDataSourceConnection;
            serveroptions.ThrowOnEnumBrowse = setOptions.ThrowOnEnumBrowse;
            serveroptions.GetPropertiesFromUAServerOnCall = setOptions.GetPropertiesFromUAServerOnCall;
            serveroptions.LoggingLevel = setOptions.LoggingLevel;
            serveroptions.TreatDeviceReadAsCacheRead = setOptions.TreatDeviceReadAsCacheRead;
            serveroptions.PollItemsOnAdd = setOptions.PollItemsOnAdd;
            serveroptions.DisconnectWhenCallbackFail = setOptions.DisconnectWhenCallbackFail;
            serveroptions.LastContactConnectionTimeout = setOptions.LastContactConnectionTimeout;

            // Installs the edited object only when it is a different instance; Save runs in both
            // cases.
            if (!ReferenceEquals(ExpertConfiguration.ServerOptions, serveroptions))
            {
                ExpertConfiguration.ServerOptions = serveroptions;
            }
            ExpertConfiguration.Save();
        }

        /// <summary>
        /// Turning the limit on also checks retrying of failed items and the rate subscription
        /// name, and locks the rate name. Turning it off unchecks both and unlocks the rate name,
        /// so earlier choices in those boxes are lost.
        /// </summary>
        private void cb_SubscriptionLimit_CheckedChanged(object sender, EventArgs e)
        {
            nud_SubItemLimit.Enabled = cb_SubscriptionLimit.Checked;
            cb_RunUAServerStartSequence.Checked = cb_SubscriptionLimit.Checked;
            cb_UseRateForSubName.Checked = cb_SubscriptionLimit.Checked;
            cb_UseRateForSubName.Enabled = !cb_SubscriptionLimit.Checked;
        }
    }
}
