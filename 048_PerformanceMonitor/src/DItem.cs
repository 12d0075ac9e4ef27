/*
 * DItem is one entry in a device tree. It holds an optional performance counter and category, an
 * aggregation mode parsed from text, and an ItemProperties record. The constructor fixes the
 * item's data type, writeability and whether it is a node or a property. SetValue later copies a
 * reported value, status and timestamp into that record and flags it for update. Children sit in a
 * dictionary keyed by string, which Browse returns as a list, and IncreaseRef and DecreaseRef keep
 * a use count.
 */
using Snapshot;
using PlugIn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.Eventing;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace PerformanceMonitor {
    public class DItem : IDeviceItem, IDeviceChild {

        public enum UpdateGroup : int {
            PerItem = 0,
            UserCheck = 1
        }
        public Dictionary<string, IDeviceChild> Children { get; set; }
        public ChildType Type { get; set; } = ChildType.Node;
        public uint TypeDefinition { get; set; } = 0u;
        /// <summary>
        /// Starts as a placeholder object, and the constructor always replaces it with the supplied
        /// parent.
        /// </summary>
        public object Parent = new object();
        public DItem.ItemType ItemConfiguration;
        private PerformanceCounter _PerformanceRequest;
        private PerformanceCounterCategory _PerformanceCategory;
        private DAggregate _Aggregate;
        private bool _Enabled;
        private string _ItemID;
        private string _Name;
        /// <summary>
        /// Changed only through the Refs setter, IncreaseRef and DecreaseRef. None of these clamps
        /// the value, so callers must pair increments with decrements.
        /// </summary>
        private int _Refs = 0;
        public enum ItemType : int
        {
            PerfMonitor = 0,
            SnapShotChanges,
            ListingPorts,
            AppMonitor,
            NetworkDisconnections,
            SampleRate,
            DurationPeriod,
            UserSuccessfulMonitor,
            UserFailedMonitor
        }
       
        public object _RawValuesLock = new object();
        public Queue<float> _RawValues = new Queue<float>();
        public float _RawValue = 0;
        private ItemProperties _Properties;

        public DItem(object _Parent, string sName, string sItemID, PerformanceCounter _perf, PerformanceCounterCategory _Category, string dAggregate, Type _datetype, DItem.ItemType _ItemType)
        {
            this.ItemConfiguration = _ItemType;
            this.Parent = _Parent;
            this.Children = new Dictionary<string, IDeviceChild>();
            this._Name = sName;
            this._ItemID = sItemID;
            this._PerformanceRequest = _perf;
            this._PerformanceCategory = _Category;
            // Each item gets its own properties record, which SetValue later fills in place.
            this._Properties = new ItemProperties();
            this._Properties.DataType = _datetype;
            this._Properties.Writeable = false;
            // Only these two exact, case-sensitive IDs make the item writeable; every other ID
            // leaves Writeable false.
            if (this._ItemID == "Performance Monitor->Sample Rate" || this._ItemID == "Performance Monitor->Duration Period") {
                this._Properties.Writeable = true;
            }
            // This must run before the switch, because the description case below overrides it
            // with Property.
            this.Type = ChildType.Node;

            // Lower-casing makes the match case-insensitive, so "Maximum" and "MAXIMUM" both
            // select Maximum. A null string would throw here. Names must match without spaces, so
            // "standard deviation" falls to the default.
            switch (dAggregate.ToLower())
            {
                case "average":
                    this.Aggregate = DAggregate.Average;
                    break;
                case "maximum":
                    this.Aggregate = DAggregate.Maximum;
                    break;
                case "minimum":
                    this.Aggregate = DAggregate.Minimum;
                    break;
                case "samples":
                    this.Aggregate = DAggregate.Samples;
                    break;
                case "description":
                    this.Aggregate = DAggregate.Description;
                    // Only a description aggregate turns the item into a property; every other
                    // mode keeps it a node.
                    this.Type = ChildType.Property;
                    break;
                case "standarddeviation":
                    this.Aggregate = DAggregate.StandardDeviation;
                    break;
                case "value":
                    this.Aggregate = DAggregate.Value;
                    break;
                default:
                    // Any unrecognized or empty aggregate name falls back to Value, the same as an
                    // explicit "value".
                    this.Aggregate = DAggregate.Value;
                    break;
            }
        }       
        public PerformanceCounter PerformanceRequest
        {
            get
            {
                return this._PerformanceRequest;
            }
            set
            {
                this._PerformanceRequest = value;
            }
        }
        public PerformanceCounterCategory PerformanceCategory
        {
            get
            {
                return this._PerformanceCategory;
            }
            set
            {
                this._PerformanceCategory = value;
            }
        }
        public DAggregate Aggregate
        {
            get
            {
                return this._Aggregate;
            }
            set
            {
                this._Aggregate = value;
            }
        }
        public bool Enabled
        {
            get
            {
                return this._Enabled;
            }
            set
            {
                this._Enabled = value;
            }
        }
        public string ItemID
        {
            get
            {
                return this._ItemID;
            }
            set
            {
                this._ItemID = value;
            }
        }
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this._Name = value;
            }
        }
        public ItemProperties Properties
        {
            get
            {
                return this._Properties;
            }
            set
            {
                this._Properties = value;
            }
        }
        public int Refs
        {
            get
            {
                return this._Refs;
            }
            set
            {
                this._Refs = value;
            }
        }
        public string ServerID { get; set; }

        /// <summary>
        /// Returns the count after the change: a count of 1 returns 0.
        /// </summary>
        public int DecreaseRef()
        {
            this._Refs--;
            return _Refs;
        }
        /// <summary>
        /// Returns the count after the change: a count of 0 returns 1.
        /// </summary>
        public int IncreaseRef()
        {
            this._Refs++;
            return _Refs;
        }
        /// <summary>
        /// An ItemProperties argument has its value, status code and source timestamp copied into
        /// the existing record, and ResultID is reset to 0. Any other argument, including null,
        /// copies nothing.
        /// </summary>
        public void SetValue(object value)
        {
            if (value is ItemProperties)
            {
                var toValue = (ItemProperties)value;                             
                    this.Properties.Value = toValue.Value;
                    this.Properties.StatusCode = toValue.StatusCode;
                    this.Properties.SourceTimestamp = toValue.SourceTimestamp;
                    this.Properties.ResultID = 0;                
            }
            // Set for every call, even when nothing was copied, so a pending update is signalled
            // either way.
            this.Properties.PendingPropertyUpdate = true;            
        }
        /// <summary>
        /// Builds a new list from the dictionary's values on each call, so later changes to
        /// Children do not alter a list already returned. Its order follows dictionary enumeration.
        /// </summary>
        public List<IDeviceChild> Browse() {
            return Children.Values.ToList<IDeviceChild>();
        }
        public void AddValueToQueue(object value) {
           
        }
    }
}
