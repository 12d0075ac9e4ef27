/*
 * Represents one named setting of an OptionsConfiguration as a writable item in the device tree. A
 * write arriving as PlugIn.ItemProperties updates the item's own Properties, parses the value into
 * the configuration field whose name equals this item's Name, then raises OptionsUpdate with that
 * Name. A Resources.ItemProperties write only updates the local Properties. AddValueToQueue routes
 * queued values through the same SetValue path.
 */
using PlugIn;
using Resources;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using ItemProperties = PlugIn.ItemProperties;

namespace Bridge
{
    //This class defines a single option node of the options configuration
    internal class OptionItem : IDeviceItem
    {
        /// <summary>
        /// The configuration object that SetOption writes into; Name selects which of its fields
        /// this item controls.
        /// </summary>
        private OptionsConfiguration m_options;
        public event PropertyChangedEventHandler OptionsUpdate;
        public bool Enabled { get; set; }
        //common variables for all device tree nodes
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public ChildType Type { get { return ChildType.Item; } set { } }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        //constructor
        public OptionItem(string name, string itemid, OptionsConfiguration options, ItemProperties properties)
        {
            // Name must match a case in SetOption for writes to succeed, for example
            // "ReconnectTime".
            Name = name;
            ItemID = itemid;
            m_options = options;
            //copy properties passed to Item
            Properties.Description = properties.Description;
            // Fields are copied into the instance created by the property initializer, so
            // reassigning the caller's fields later does not affect this item; SourceTimestamp and
            // ResultID keep their defaults.
            Properties.DataType = properties.DataType;
            Properties.Value = properties.Value;
            Properties.StatusCode = properties.StatusCode;
            Properties.Writeable = properties.Writeable;
        }

        public int DecreaseRef()
        {
            if (Refs > 0) Refs--;
            return Refs;
        }
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }
        public void SetValue(object value)
        {
            // A Resources.ItemProperties write changes no option and raises no event, and values
            // of any other type are ignored entirely.
            if (value is Resources.ItemProperties)
            {
                Resources.ItemProperties props = value as Resources.ItemProperties;
                Properties.Value = props.Value;
                Properties.StatusCode = props.StatusCode.Code;
                Properties.SourceTimestamp = props.SourceTimestamp;
                Properties.ResultID = props.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else if (value is ItemProperties)
            {
                Properties.Value = (value as ItemProperties).Value;
                Properties.StatusCode = (value as ItemProperties).StatusCode;
                Properties.SourceTimestamp = (value as ItemProperties).SourceTimestamp;
                Properties.ResultID = 0;

                // SetOption runs before the flag and the event, so if parsing throws, Properties
                // already holds the new value and status but no OptionsUpdate is raised.
                SetOption(Properties.Value);
                Properties.PendingPropertyUpdate = true;

                // Subscribers receive the option name as PropertyName, for example
                // "SubscriptionRate", and can read the new value from the configuration.
                OptionsUpdate?.Invoke(this, new PropertyChangedEventArgs(this.Name));
            }
        }

        private void SetOption(object value)
        {
            // Throws InvalidOperationException when the configuration type has no member with this
            // Name, before the switch is reached.
            var propertyName = m_options.GetType().GetMember(this.Name).First();

            // Each value is parsed from its string form: a bool true becomes "True" and parses to
            // true, and "5000" for ReconnectTime gives 5000. Text such as "abc" throws
            // FormatException, and a null value throws NullReferenceException.
            switch (this.Name)
            {
                case "VerifyOnWrite":
                    m_options.VerifyOnWrite = Boolean.Parse(value.ToString());
                    break;
                case "OPCBrowse20":
                    m_options.OPCBrowse20 = Boolean.Parse(value.ToString());
                    break;
                case "VerifyWriteTime":
                    m_options.VerifyWriteTime = int.Parse(value.ToString());
                    break;
                case "ServerRespondRate":
                    m_options.ServerRespondRate = int.Parse(value.ToString());
                    break;
                case "EnableLogging":
                    m_options.EnableLogging = Boolean.Parse(value.ToString());
                    break;
                case "CSVLogging":
                    m_options.CSVLogging = Boolean.Parse(value.ToString());
                    break;
                case "AutoReconnectServer":
                    m_options.AutoReconnectServer = Boolean.Parse(value.ToString());
                    break;
                case "ReconnectTime":
                    m_options.ReconnectTime = int.Parse(value.ToString());
                    break;
                case "ServerCallbackReconnect":
                    m_options.ServerCallbackReconnect = Boolean.Parse(value.ToString());
                    break;
                case "ServerMonitor":
                    m_options.ServerMonitor = Boolean.Parse(value.ToString());
                    break;
                case "PollServer":
                    m_options.PollServer = Boolean.Parse(value.ToString());
                    break;
                case "InitialSyncRead":
                    m_options.InitialSyncRead = Boolean.Parse(value.ToString());
                    break;
                case "GroupEnable":
                    m_options.GroupEnable = Boolean.Parse(value.ToString());
                    break;
                case "NetworkTimeout":
                    m_options.NetworkTimeout = int.Parse(value.ToString());
                    break;
                case "NetworkMonitor":
                    m_options.NetworkMonitor = Boolean.Parse(value.ToString());
                    break;
                case "ServerSleepRate":
                    m_options.ServerSleepRate = int.Parse(value.ToString());
                    break;
                case "NetworkFailures":
                    m_options.NetworkFailures = int.Parse(value.ToString());
                    break;
                case "NetworkCheckRate":
                    m_options.NetworkCheckRate = int.Parse(value.ToString());
                    break;
                case "LoggingChoice":
                    // LoggingChoice is the only option stored as text without parsing.
                    m_options.LoggingChoice = value.ToString();
                    break;
                case "RunStartSequence":
                    m_options.RunStartSequence = Boolean.Parse(value.ToString());
                    break;
                case "GetItemPropertiesOnBrowse":
                    m_options.GetItemPropertiesOnBrowse = Boolean.Parse(value.ToString());
                    break;
                case "SubscriptionRate":
                    m_options.SubscriptionRate = int.Parse(value.ToString());
                    break;
                case "WriteOnlyToWriteable":
                    m_options.WriteOnlyToWriteable = Boolean.Parse(value.ToString());
                    break;
                default:
                    // Names with no case here are rejected, even when the configuration type has a
                    // member with that name.
                    throw new NotImplementedException(this.Name + " is not implemented for writing to!");
            }
        }

        public List<IDeviceChild> Browse()
        {
            // Returns a new list, so adding to it does not change Children.
            return Children.Values.ToList();
        }

        public void AddValueToQueue(object value)
        {
            // Queued values are applied at once through SetValue rather than held.
            SetValue(value);
        }
    }
}
