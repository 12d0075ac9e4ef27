/*
 * Builds a lazily expanded browse tree over Windows performance counters for a plug-in server.
 * Each DBranch node's constructor works out its depth from which of category, instance and counter
 * it was given. Browse then asks the PerformanceCounters helpers for the next level down and adds
 * one new DBranch per result, so browsing a node creates the nodes a client browses next. A
 * counter-level node instead gets a fixed set of aggregate DItem leaves, each with a Description
 * child. Every Browse also copies the node's direct children into the server's shared _Resources
 * dictionary, keyed by item ID.
 */
using PlugIn;
using System;
using System.Collections.Generic;
using System.Linq;
using PerformanceCounters;
using System.Diagnostics;
using System.Runtime.Remoting.Messaging;

namespace PerformanceMonitor
{
    /// <summary>
    /// A node of the tree whose Children dictionary stays empty until Browse fills it, so a node
    /// must be browsed before its children exist.
    /// </summary>
    public class DBranch : IDeviceChild
    {
        public PerformanceCounterCategory _PCC;
        public PerformanceCounter _PC;
        /// <summary>
        /// Instance name; null above instance level and for counters under a category that has no
        /// instances.
        /// </summary>
        private string sInstance;
        string _ItemID;
        string _Name;
        DServer _Server;
        /// <summary>
        /// Placed between a parent's ItemID and a child's name to build the child's ItemID.
        /// </summary>
        string _Seperator;
        private bLevel _Level;
        /// <summary>
        /// When false, Browse skips expansion and only publishes whatever children already exist.
        /// </summary>
        private bool bPerformance;
        public ChildType Type { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        /// <summary>
        /// Depth of a node: First is the root, Second a category, Third an instance and Forth a
        /// counter.
        /// </summary>
        private enum bLevel
        {
            First, Second, Third, Forth,
        }
        public DBranch(DServer serv, string sName, string sItemID, PerformanceCounterCategory pPCC, string _sInstance, PerformanceCounter pPC, string sSeperator, bool _bPerformance)
        {
            _Server = serv;
            _Name = sName;
            _ItemID = sItemID;
            sInstance = _sInstance;
            _PCC = pPCC;
            _PC = pPC;
            _Seperator = sSeperator;
            if (_bPerformance)
            {
                // The tests run in order. A counter under a category without instances has a null
                // instance but still reaches Forth, because the last test ignores the instance. If
                // no test matches, or _bPerformance is false, _Level keeps the enum default First.
                if (pPCC == null && _sInstance == null && pPC == null) _Level = bLevel.First;
                else if (pPCC != null && _sInstance == null && pPC == null) _Level = bLevel.Second;
                else if (pPCC != null && _sInstance != null && pPC == null) _Level = bLevel.Third;
                else if (pPCC != null && pPC != null) _Level = bLevel.Forth;
            }
            bPerformance = _bPerformance;
        }
        /// <summary>
        /// Keyed by each child's ItemID, which Browse also uses as the key in the server's
        /// _Resources.
        /// </summary>
        Dictionary<string, IDeviceChild> m_children = new Dictionary<string, IDeviceChild>();
        public Dictionary<string, IDeviceChild> Children
        {
            // Replacing the dictionary means the next Browse checks and publishes the new one.
            set { m_children = value; }
            get { return m_children; }
        }
        public string ItemID { set { _ItemID = value; } get { return _ItemID; } }
        public string Name { set { _Name = value; } get { return _Name; } }
        public string ServerID { get; set; }
        /// <summary>
        /// Adds six aggregate leaves under a counter node. Average, Minimum, Maximum,
        /// StandardDeviation and Value are typed float and Samples is int. With ItemID
        /// "PM.Processor._Total.% Processor Time" and separator ".", the Average leaf gets
        /// "PM.Processor._Total.% Processor Time.Average". A second call would throw from
        /// Dictionary.Add on duplicate keys, which is why Browse calls it only when the children
        /// dictionary is empty.
        /// </summary>
        private void CreateItem()
        {
            DItem Average_Item = new DItem(this, DAggregate.Average.ToString(), ItemID + _Seperator + DAggregate.Average.ToString(), _PC, _PCC, DAggregate.Average.ToString(), typeof(float), DItem.ItemType.PerfMonitor);
            m_children.Add(Average_Item.ItemID, Average_Item);

            DItem Average_Item_Description = new DItem(Average_Item, DAggregate.Description.ToString(), ItemID + _Seperator + DAggregate.Average.ToString() + _Seperator + DAggregate.Description.ToString(), _PC, _PCC, DAggregate.Description.ToString(), typeof(string), DItem.ItemType.PerfMonitor);
            // Each Description item hangs under its aggregate item rather than under this node, so
            // this node's Browse does not publish it to _Resources.
            Average_Item.Children.Add(Average_Item_Description.ItemID, Average_Item_Description);

            DItem Minimum_Item = new DItem(this, DAggregate.Minimum.ToString(), ItemID + _Seperator + DAggregate.Minimum.ToString(), _PC, _PCC, DAggregate.Minimum.ToString(), typeof(float), DItem.ItemType.PerfMonitor);
            m_children.Add(Minimum_Item.ItemID, Minimum_Item);

            DItem Minimum_Item_Description = new DItem(Minimum_Item, DAggregate.Description.ToString(), ItemID + _Seperator + DAggregate.Minimum.ToString() + _Seperator + DAggregate.Description.ToString(), _PC, _PCC, DAggregate.Description.ToString(), typeof(string), DItem.ItemType.PerfMonitor);
            Minimum_Item.Children.Add(Minimum_Item_Description.ItemID, Minimum_Item_Description);

            DItem Maximum_Item = new DItem(this, DAggregate.Maximum.ToString(), ItemID + _Seperator + DAggregate.Maximum.ToString(), _PC, _PCC, DAggregate.Maximum.ToString(), typeof(float), DItem.ItemType.PerfMonitor);
            m_children.Add(Maximum_Item.ItemID, Maximum_Item);

            DItem Maximum_Item_Description = new DItem(Maximum_Item, DAggregate.Description.ToString(), ItemID + _Seperator + DAggregate.Maximum.ToString() + _Seperator + DAggregate.Description.ToString(), _PC, _PCC, DAggregate.Description.ToString(), typeof(string), DItem.ItemType.PerfMonitor);
            Maximum_Item.Children.Add(Maximum_Item_Description.ItemID, Maximum_Item_Description);

            DItem Samples_Item = new DItem(this, DAggregate.Samples.ToString(), ItemID + _Seperator + DAggregate.Samples.ToString(), _PC, _PCC, DAggregate.Samples.ToString(), typeof(int), DItem.ItemType.PerfMonitor);
            m_children.Add(Samples_Item.ItemID, Samples_Item);

            DItem Samples_Item_Description = new DItem(Samples_Item, DAggregate.Description.ToString(), ItemID + _Seperator + DAggregate.Samples.ToString() + _Seperator + DAggregate.Description.ToString(), _PC, _PCC, DAggregate.Description.ToString(), typeof(string), DItem.ItemType.PerfMonitor);
            Samples_Item.Children.Add(Samples_Item_Description.ItemID, Samples_Item_Description);

            DItem Standard_Deviation_Item = new DItem(this, DAggregate.StandardDeviation.ToString(), ItemID + _Seperator + DAggregate.StandardDeviation.ToString(), _PC, _PCC, DAggregate.StandardDeviation.ToString(), typeof(float), DItem.ItemType.PerfMonitor);
            m_children.Add(Standard_Deviation_Item.ItemID, Standard_Deviation_Item);

            DItem Standard_Deviation_Item_Description = new DItem(Standard_Deviation_Item, DAggregate.Description.ToString(), ItemID + _Seperator + DAggregate.StandardDeviation.ToString() + _Seperator + DAggregate.Description.ToString(), _PC, _PCC, DAggregate.Description.ToString(), typeof(string), DItem.ItemType.PerfMonitor);
            Standard_Deviation_Item.Children.Add(Standard_Deviation_Item_Description.ItemID, Standard_Deviation_Item_Description);

            DItem Value_Item = new DItem(this, DAggregate.Value.ToString(), ItemID + _Seperator + DAggregate.Value.ToString(), _PC, _PCC, DAggregate.Value.ToString(), typeof(float), DItem.ItemType.PerfMonitor);
            m_children.Add(Value_Item.ItemID, Value_Item);

            DItem Value_Item_Description = new DItem(Value_Item, DAggregate.Description.ToString(), ItemID + _Seperator + DAggregate.Value.ToString() + _Seperator + DAggregate.Description.ToString(), _PC, _PCC, DAggregate.Description.ToString(), typeof(string), DItem.ItemType.PerfMonitor);
            Value_Item.Children.Add(Value_Item_Description.ItemID, Value_Item_Description);
        }
        /// <summary>
        /// Packs a type, value, quality, writeable flag and description into one ItemProperties;
        /// Quality goes into StatusCode.
        /// </summary>
        ItemProperties CreateProperties(Type type, Object value, uint Quality, bool bWriteable, string sDescription)
        {
            ItemProperties IP = new ItemProperties();
            IP.DataType = type;
            IP.Value = value;
            IP.StatusCode = Quality;
            IP.Writeable = bWriteable;
            IP.Description = sDescription;
            return IP;
        }
        /// <summary>
        /// Expands one level according to _Level. A child is added only if its ID is not already
        /// present, so repeated calls keep existing nodes and add only new categories, instances or
        /// counters, and nothing is ever removed. It returns the children as a new list.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            if (bPerformance)
            {
                switch (_Level)
                {
                    case bLevel.First:
                        // Root level: one Second-level branch per category, named and keyed by the
                        // category name.
                        List<PerformanceCounterCategory> listPCC = PerformanceCounters.PerformanceCounters.GetPerformanceCounterCategories();
                        foreach (PerformanceCounterCategory pcc in listPCC)
                        {
                            string itemid = ItemID + _Seperator + pcc.CategoryName;
                            if (!m_children.ContainsKey(itemid))
                            {
                                DBranch _branch = new DBranch(_Server, pcc.CategoryName, itemid, pcc, null, null, _Seperator, true);
                                m_children.Add(_branch.ItemID, _branch);
                            }
                            else
                            {
                            }
                        }
                        break;
                    case bLevel.Second:
                        // A category with instances gets one Third-level branch per instance. A
                        // category with none gets its counters directly as Forth-level branches
                        // that have a null instance.
                        string[] instances = PerformanceCounters.PerformanceCounters.GetInstances(_PCC);
                        if (instances.Any())
                        {
                            foreach (string instance in instances)
                            {
                                string itemid = ItemID + _Seperator + instance;
                                if (!m_children.ContainsKey(itemid))
                                {
                                    DBranch _branch = new DBranch(_Server, instance, itemid, _PCC, instance, null, _Seperator, true);
                                    m_children.Add(_branch.ItemID, _branch);
                                }
                                else
                                {
                                }
                            }
                        }
                        else
                        {
                            List<PerformanceCounter> listPC = PerformanceCounters.PerformanceCounters.GetPerformanceCounters(_PCC);
                            foreach (PerformanceCounter pc in listPC)
                            {
                                string itemid = ItemID + _Seperator + pc.CounterName;
                                if (!m_children.ContainsKey(itemid))
                                {
                                    DBranch _branch = new DBranch(_Server, pc.CounterName, itemid, _PCC, null, pc, _Seperator, true);
                                    m_children.Add(_branch.ItemID, _branch);
                                }
                            }
                        }
                        break;
                    case bLevel.Third:
                        // Counters read for this specific instance. Each child carries both the
                        // instance and the counter, so its constructor assigns it Forth.
                        List<PerformanceCounter> _listPC = PerformanceCounters.PerformanceCounters.GetPerformanceCounters(_PCC, sInstance);
                        foreach (PerformanceCounter pc in _listPC)
                        {
                            string itemid = ItemID + _Seperator + pc.CounterName;
                            if (!m_children.ContainsKey(itemid))
                            {
                                DBranch _branch = new DBranch(_Server, pc.CounterName, itemid, _PCC, sInstance, pc, _Seperator, true);
                                m_children.Add(_branch.ItemID, _branch);
                            }
                            else
                            {
                            }
                        }
                        break;
                    case bLevel.Forth:
                        // Counter level creates the aggregate leaves once. An existing, non-empty
                        // children dictionary is left as it is.
                        if (m_children.Count() == 0) CreateItem();
                        break;
                    default:
                        string msg_2 = "There was an error trying to browse";
                        msg_2 += "Exception: NotImplemented";
                        break;
                } // Switch

            }
            // Add items to server
            foreach (KeyValuePair<string, IDeviceChild> aIDeviceChild in m_children)
            {
                // Publishes children to the server's shared lookup by ItemID. An ID that is
                // already registered keeps its first object, so a node rebuilt under an existing
                // ID is not swapped in.
                if (!_Server._Resources.ContainsKey(aIDeviceChild.Key)) _Server._Resources.Add(aIDeviceChild.Key, aIDeviceChild.Value);
            }
            // ToList copies the values into a new list, so a caller changing that list does not
            // change m_children.
            return m_children.Values.ToList();
        }
    }
}
