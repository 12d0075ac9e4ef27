/*
 * Wraps one or more source items and an optional destination item as a single virtual item that
 * either bridges a source value to the destination or evaluates an RPN expression over its inputs
 * and publishes the result through the base item's properties. The constructors copy or adopt the
 * inputs and destination, set a bad-not-connected starting quality, build the calculator and
 * classify the expression, which then decides which evaluation path applies. Calculate,
 * CalculateNew and BridgeWithoutCalculate do the evaluation, taking oLock where shown and relying
 * on CheckQuality and CheckStatus to derive the final quality, bridge state and bridge status.
 * PopulateItemInformation mirrors source, destination and calculation values into a display
 * snapshot after updates. GetCSV exports one row per item, and ReadXml and WriteXml persist the
 * configuration as attributes of an Item element plus an optional WatchDog child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Opc.Da;
using Opc.Ua;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;
using Expert_Server_Configuration;
using Debugging;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using Resources.InterProcess;
using static Resources.InterProcess.Excelxml;
using Resources.Extensions;
using CommonInterfaces;
using CommonInterfaces.Modals;
using Xi.Contracts.Constants;

namespace Resources
{
    /// <summary>
    /// Implementing IXmlSerializable makes XmlSerializer call ReadXml and WriteXml instead of
    /// serializing the public fields, and XmlRoot names the element Item; ReadXml reads the same
    /// attribute names that WriteXml writes.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Item")]
    public class EVirtualItem : EItem, IXmlSerializable
    {
        /// <summary>
        /// Receives the bridged or calculated value; the expression constructors store a TrendItem
        /// wrapper, the caller's own CSVItem, or a deep copy, while the bridge-only constructor
        /// keeps the instance it was given.
        /// </summary>
        public EItem DestinationItem;
        /// <summary>
        /// The expression text; when null or empty, InitializeCalculator leaves _Calc null and
        /// GetExpressionType classifies the item without parsing.
        /// </summary>
        public string OriginalExpression;

        /// <summary>
        /// ReadXml parses this by name and WriteXml writes the name, so renaming a member breaks
        /// stored configurations while reordering does not; members after Primary number on from 3,
        /// so In is 3 and Egress is 12.
        /// </summary>
        public enum Direction
        {
            NA = 0,
            Secondary = 1,
            Primary = 2, In, Out, InOut, OneWay, Input, Output, Forward, Reverse, Stopped, Egress
        }

        /// <summary>
        /// The first word is the source quality and the second the destination quality, as
        /// CheckStatus assigns them; GoodBad means the inputs are good and the destination is not.
        /// </summary>
        public enum eBridgeStatus
        {
            GoodGood = 0,
            GoodBad = 1,
            BadGood = 2,
            BadBad = 3
        }

        /// <summary>
        /// Connection state of the input and destination servers, chosen by CheckStatus from their
        /// server states.
        /// </summary>
        public enum eBridgeState
        {
            BothConnected = 0,
            SourceDisconnected = 1,
            DestinationDisconnected = 2,
            BothDisconnected = 3
        }

        /// <summary>
        /// Chosen by GetExpressionType; only the string overload ever returns Alarm.
        /// </summary>
        public enum ExpressionType
        {
            BridgeNoCalculation = 0,
            BridgeWithCalculation = 1,
            CalculationWithNoInputs = 2,
            CalculationWithMultipleInputs = 3,
            CalculationWithTimer = 4,
            Alarm = 5
        }
        /// <summary>
        /// True only for BridgeNoCalculation; Calculate and CalculateNew return early on this path
        /// without taking oLock.
        /// </summary>
        public bool bBridgewithoutCalculator
        {
            get { return ItemType == ExpressionType.BridgeNoCalculation; }
        }

        private DAggregate _Aggregate;
        public DAggregate Aggregate
        {
            get
            {
                return _Aggregate;
            }
            set
            {
                _Aggregate = value;
            }
        }

        /// <summary>
        /// CheckStatus and Calculate compare this field before assigning BridgeStatus, so a change
        /// notification is raised only when the status really changes.
        /// </summary>
        private eBridgeStatus _Status;

        /// <summary>
        /// The default enum value is 0, which is BothConnected; every constructor and ReadXml
        /// overwrite it with BothDisconnected.
        /// </summary>
        private eBridgeState _WriteState = new eBridgeState();

        public eBridgeState BridgeState
        {
            get
            {
                return _WriteState;
            }
            set
            {
                _WriteState = value;
                // Raises PropertyChanged on every assignment, even of the same value, which is why
                // CheckStatus compares _WriteState before assigning.
                OnPropertyChanged(this, new PropertyChangedEventArgs("BridgeState"));
            }
        }

        public eBridgeStatus BridgeStatus
        {
            get
            {
                return _Status;
            }
            set
            {
                // Unlike BridgeState, equal assignments are ignored and raise no notification.
                if (value != _Status)
                {
                    _Status = value;
                    OnPropertyChanged(this, new PropertyChangedEventArgs("BridgeStatus"));
                }
            }
        }

        /// <summary>
        /// This default holds only until a constructor or ReadXml recomputes the type with
        /// GetExpressionType.
        /// </summary>
        public ExpressionType ItemType { get; set; } = ExpressionType.BridgeNoCalculation;
        /// <summary>
        /// Display snapshot refreshed by PopulateItemInformation; the backing field is excluded
        /// from binary serialization.
        /// </summary>
        [field: NonSerialized]
        public ItemInformation CurrentItemInformation { get; set; } = new ItemInformation();
        public Direction DataDirection { get; set; } = Direction.NA;
        /// <summary>
        /// Persisted under the attribute name BidrectionalID, exactly as spelled, and written only
        /// when non-empty.
        /// </summary>
        public string BidrectionalID { get; set; } = null;
        /// <summary>
        /// The resources the expression reads; besides EItems it may hold EServer or EComputer
        /// entries, which the quality, timestamp and timer checks treat specially.
        /// </summary>
        public List<Resource> InputItems = new List<Resource>();
        public SafeList<Object> _RawValues = new SafeList<object>();
        /// <summary>
        /// Filled by ReadXml from the Item, Alias and Calc references in the expression;
        /// GetExpressionType counts these only when InputItems is empty.
        /// </summary>
        public List<string> InputAliases = new List<string>();
        /// <summary>
        /// Set from the Output attribute on load; a non-empty value counts as having a destination
        /// in GetExpressionType even before DestinationItem exists.
        /// </summary>
        public string DestinationAlias = null;
        /// <summary>
        /// Changed only through SetPaused or ReadXml.
        /// </summary>
        public bool Paused { get; private set; } = false;
        /// <summary>
        /// When true, the calculation paths run only if every EItem input reports good quality;
        /// when false they run regardless of input quality.
        /// </summary>
        public bool bCheckQuality = true;
        public bool bBridgeServerDisconnection = false;
        /// <summary>
        /// Compared by ToString text in Calculate, so an integer 1 and the string "1" count as the
        /// same written value.
        /// </summary>
        public object oLastWrittenValue = new object();
        public bool bCheckLastWriteValue = true;
        /// <summary>
        /// Backing field for bSetFirstValue; while true, the next successful calculation publishes
        /// StartValue instead of the computed text, then clears the flag.
        /// </summary>
        public bool _bSetFirstValue = false;
        public bool bErrorSent = false;
        public int iAggregateUpdateRate = 0;
        public bool bAggregate = false;
        public bool bSetFirstValue
        {
            get
            {
                return _bSetFirstValue;
            }
            set
            {
                _bSetFirstValue = value;
            }
        }

        /// <summary>
        /// Set by the constructors when the destination is an SQL, CSV or XML item or is published
        /// over MQTT.
        /// </summary>
        public bool Archiving = false;

        public Dictionary<string, EItem> Attributes = new Dictionary<string, EItem>();
        /// <summary>
        /// Kept as text; ReadXml converts it to the item's data type with the type's TypeConverter.
        /// </summary>
        public string StartValue { get; set; }
        /// <summary>
        /// Null whenever OriginalExpression is empty; CalculateNew rebuilds it on demand and
        /// GetEquation requires it.
        /// </summary>
        public RPNCalculator _Calc { get; set; }
        /// <summary>
        /// Replaced only by CalculateNew after a successful evaluation.
        /// </summary>
        [field: NonSerialized]
        public ItemVQT PreviousCalculatedItemVQT { get; private set; }

        public DateTime _timeIntervalStart = default(DateTime);

        [NonSerialized] Random rdn = new Random();

        private readonly object m_previous_lock = new object();

        /// <summary>
        /// Bounds persisted as Max and Min attributes; the Set flags tell an unset bound from a
        /// bound of 0, since both values default to 0.
        /// </summary>
        [Serializable]
        public class WriteLimits
        {
            public bool MaxSet { get; set; } = false;
            public bool MinSet { get; set; } = false;
            public int Max { get; set; } = 0;
            public int Min { get; set; } = 0;
        }

        public WriteLimits WriteLimit = new WriteLimits();

        #region Creation

        /// <summary>
        /// Needed by XmlSerializer, which then calls ReadXml to fill every configured value.
        /// </summary>
        public EVirtualItem() : base(null, null)
        { }

        /// <summary>
        /// Builds a plain bridge: the destination instance and the source resources are used
        /// directly, without copies or Tag links, and quality checking starts disabled.
        /// </summary>
        public EVirtualItem(Resource parent, List<Resource> SourceItems, string sName, Type datatype, EItem _DestinationItem, bool linked) : base(parent, null)
        {
            EnableOnAdd = true;
            bCheckQuality = false;
            bBridgeServerDisconnection = false;
            OriginalExpression = null;

            if (_DestinationItem != null)
            {
                DestinationItem = _DestinationItem;

                // A single source gets the expression Alias("name"), the form GetExpressionType
                // recognises as a bridge without calculation; with several sources the expression
                // stays null and no calculator is built.
                if (SourceItems.Count() == 1)
                {
                    OriginalExpression = "Alias(\"" + SourceItems[0].Alias + "\")";
                }
                else
                {
                }
            }

            // This constructor and the next one detect MQTT through the destination server type,
            // while the third one checks for an MqttItem destination.
            if (((DestinationItem is SQLItem) || (DestinationItem is CSVItem) || (DestinationItem is XMLItem)) ||
                (DestinationItem != null && DestinationItem.Server is MqttServerPublisher))
                Archiving = true;

            //Fill in the info for the item

            bSetFirstValue = false;
            StartValue = null;

            UserFriendlyName = sName;
            Alias = UserFriendlyName;
            // A null type falls back to String so later conversions always have a target type.
            if (datatype == null)
            {
                Properties.DataType = typeof(String);
            }
            else
                this.Properties.DataType = datatype;

            this.Properties.Writeable = false;
            // Starts bad-not-connected so nothing downstream sees a good value before the first
            // update arrives.
            this.Properties.SetQuality((uint)Opc.Da.qualityBits.badNotConnected);
            // BufferedValues is sized from BufferSize, so the size must be set first.
            Properties.BufferSize = int.MaxValue;
            BufferedValues = new SafeQueue<ItemVQT>(Properties.BufferSize);

            // The caller's resources are stored by reference, so their updates are the ones this
            // item sees.
            foreach (Resource i in SourceItems)
            {
                 Resource temp = i;
                 InputItems.Add(temp);
            }

            // Must follow filling InputItems, because the calculator is built with that list.
            InitializeCalculator();

            ItemType = GetExpressionType();

            // The browse path is the parent's path plus one entry for this item, while BrowsePath
            // uses the flat "_Calculations--" prefix plus the name.
            if (parent != null)
                DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), this.UserFriendlyName));
            BrowsePath = "_Calculations--" + this.UserFriendlyName;

            // Writes the backing field, so the State property setter does not run here.
            _State = ItemState.Disconnected;
            this.BridgeState = eBridgeState.BothDisconnected;
            // Because _Status starts at GoodGood, this assignment is a real change and raises
            // BridgeStatus.
            this.BridgeStatus = eBridgeStatus.BadBad;
            // Fills the display snapshot from the fresh state; it reads DestinationItem.Server, so
            // a destination needs a server by now.
            PopulateItemInformation();
        }

        /// <summary>
        /// Builds a bridge or calculation whose inputs and destination are copied and tagged with
        /// this item, so updates on the copies can be traced back to it.
        /// </summary>
        public EVirtualItem(Resource parent, List<Resource> SourceItems, string sName, Type datatype, string Expression, string _sFirstValue, EItem _DestinationItem, bool _bCheckQuality = false, bool _bBridgeServerDisconnection = false) : base(parent, null)
        {
            EnableOnAdd = true;
            bCheckQuality = _bCheckQuality;
            bBridgeServerDisconnection = _bBridgeServerDisconnection;
            OriginalExpression = Expression;

            if (_DestinationItem != null)
            {
                // A TrendItem is re-wrapped with the same FormKey, a CSVItem stays the caller's
                // instance and so is shared, and any other destination is deep-copied.
                if (_DestinationItem is TrendItem)
                {
                    DestinationItem = new TrendItem(_DestinationItem, (_DestinationItem as TrendItem).FormKey);
                    DestinationItem.Tag = this;
                }
                else if (_DestinationItem is CSVItem)
                {
                    DestinationItem = (EItem)_DestinationItem;
                    DestinationItem.Tag = this;
                }
                else
                {
                    DestinationItem = (_DestinationItem).DeepCopy() as EItem;
                    DestinationItem.Tag = this;
                }

                if (SourceItems.Count() == 1)
                {
                    if (Expression == null)
                    {
                        // Fills a missing alias on the caller's source item itself, since the
                        // copies are made only further down.
                        if (SourceItems[0].Alias == null)
                            SourceItems[0].Alias = SourceItems[0].UserFriendlyName;
                        Expression = "\"" + SourceItems[0].Alias + "\"";
                    }
                }
                else
                {

                }
            }
            if (((DestinationItem is SQLItem) || (DestinationItem is CSVItem) || (DestinationItem is XMLItem)) ||
                (DestinationItem != null && DestinationItem.Server is MqttServerPublisher))
                Archiving = true;

            //can I enable first value?
            bSetFirstValue = _sFirstValue != null;
            StartValue = _sFirstValue;

            UserFriendlyName = sName;
            Alias = UserFriendlyName;
            if (datatype == null)
            {
                Properties.DataType = typeof(String);
            }
            else
                this.Properties.DataType = datatype;

            this.Properties.Writeable = false;
            this.Properties.SetQuality((uint)Opc.Da.qualityBits.badNotConnected);
            Properties.BufferSize = int.MaxValue;
            BufferedValues = new SafeQueue<ItemVQT>(Properties.BufferSize);

            // EItem inputs are replaced by copies: HDA items are rebuilt from their name and
            // browse path and keep their three Calculated settings, others are deep-copied;
            // non-EItem resources stay shared and get no Tag.
            foreach (Resource i in SourceItems)
            {
                Resource temp = i;

                if (i is EItem)
                {
                    if (i is HDAItem)
                    {
                        Opc.Hda.BrowseElement newitem = new Opc.Hda.BrowseElement();
                        newitem.Name = i.UserFriendlyName;
                        newitem.ItemName = i.BrowsePath;

                        temp = new HDAItem(i.Parent, newitem);
                        (temp as HDAItem).CalculatedTimespan = (i as HDAItem).CalculatedTimespan;
                        (temp as HDAItem).CalculatedEndAt = (i as HDAItem).CalculatedEndAt;
                        (temp as HDAItem).CalculatedAggregate = (i as HDAItem).CalculatedAggregate;
                    }
                    else
                    {
                        temp = (i as EItem).DeepCopy() as Resource;
                    }
                }
                // Only EItem copies are tagged, so a value arriving on an input can be matched
                // back to this calculation.
                if (i is EItem)
                    temp.Tag = this;
                InputItems.Add(temp);
            }

            InitializeCalculator();

            ItemType = GetExpressionType();

            if (parent != null)
                DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), this.UserFriendlyName));
            BrowsePath = "_Calculations--" + this.UserFriendlyName;

            _State = ItemState.Disconnected;
            BridgeState = eBridgeState.BothDisconnected;
            BridgeStatus = eBridgeStatus.BadBad;
            PopulateItemInformation();
        }

        /// <summary>
        /// Same as the previous constructor but also sets the last-written-value check, does not
        /// fill a missing source alias, and classifies the expression only after the connection
        /// state is set.
        /// </summary>
        public EVirtualItem(Resource parent, List<Resource> SourceItems, string sName, Type datatype, string Expression, string _sFirstValue, EItem _DestinationItem, bool _bCheckQuality, bool _bBridgeServerDisconnection, bool bCheckLastWrittenValue) : base(parent, null)
        {
            EnableOnAdd = true;
            this.bCheckLastWriteValue = bCheckLastWrittenValue;
            bCheckQuality = _bCheckQuality;
            bBridgeServerDisconnection = _bBridgeServerDisconnection;
            OriginalExpression = Expression;

            if (_DestinationItem != null)
            {
                if (_DestinationItem is TrendItem)
                {
                    DestinationItem = new TrendItem(_DestinationItem, (_DestinationItem as TrendItem).FormKey);
                    DestinationItem.Tag = this;
                }
                else if (_DestinationItem is CSVItem)
                {
                    DestinationItem = (EItem)_DestinationItem;
                    DestinationItem.Tag = this;
                }
                else
                {
                    DestinationItem = ((EItem)_DestinationItem).DeepCopy() as EItem;
                    DestinationItem.Tag = this;
                }

                if (SourceItems.Count() == 1)
                {
                    if (Expression == null)
                        Expression = "\"" + SourceItems[0].Alias + "\"";
                }
                else
                {

                }
            }


            // Here an MqttItem destination marks archiving, where the other constructors look at
            // the destination server type.
            if (((DestinationItem is SQLItem) || (DestinationItem is CSVItem) || (DestinationItem is XMLItem)) ||
                (DestinationItem is MqttItem))
                Archiving = true;

            //can I enable first value?
            bSetFirstValue = _sFirstValue != null;
            StartValue = _sFirstValue;

            UserFriendlyName = sName;
            Alias = UserFriendlyName;
            if (datatype == null)
            {
                Properties.DataType = typeof(String);
            }
            else
                this.Properties.DataType = datatype;

            this.Properties.Writeable = false;
            this.Properties.SetQuality((uint)Opc.Da.qualityBits.badNotConnected);
            Properties.BufferSize = int.MaxValue;
            BufferedValues = new SafeQueue<ItemVQT>(Properties.BufferSize);

            foreach (Resource i in SourceItems)
            {
                Resource temp = i;

                if (i is EItem)
                {
                    if (i is HDAItem)
                    {
                        Opc.Hda.BrowseElement newitem = new Opc.Hda.BrowseElement();
                        newitem.Name = i.UserFriendlyName;
                        newitem.ItemName = i.BrowsePath;

                        temp = new HDAItem(i.Parent, newitem);
                        (temp as HDAItem).CalculatedTimespan = (i as HDAItem).CalculatedTimespan;
                        (temp as HDAItem).CalculatedEndAt = (i as HDAItem).CalculatedEndAt;
                        (temp as HDAItem).CalculatedAggregate = (i as HDAItem).CalculatedAggregate;
                    }
                    else
                    {
                        temp = (i as EItem).DeepCopy() as Resource;
                    }
                }
                if (i is EItem)
                    temp.Tag = this;
                InputItems.Add(temp);
            }

            InitializeCalculator();

            if (parent != null)
                DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), this.UserFriendlyName));
            BrowsePath = "_Calculations--" + this.UserFriendlyName;

            _State = ItemState.Disconnected;
            BridgeState = eBridgeState.BothDisconnected;
            BridgeStatus = eBridgeStatus.BadBad;
            ItemType = GetExpressionType();
            PopulateItemInformation();
        }

        /// <summary>
        /// With force true a new calculator is always built; with force false an existing one is
        /// kept. The status-code part can only switch UseStatusCode on, never off.
        /// </summary>
        internal void InitializeCalculator(bool force = true)
        {
            if (!string.IsNullOrEmpty(OriginalExpression))
            {
                _Calc = (force || _Calc == null) ? new RPNCalculator(OriginalExpression, InputItems) : _Calc;
            }
            else
            {
                _Calc = null;
            }
            // Status codes are adopted when the only input is an EItem using them or when the
            // destination uses them; for example, two inputs and a destination without status
            // codes leave the flag false.
            if (Properties != null && !Properties.UseStatusCode)
            {
                bool hasstatuscode;
                if (InputItems.Count() == 1)
                {
                    if ((InputItems.FirstOrDefault() as EItem) != null)
                    {
                        hasstatuscode = (InputItems.FirstOrDefault() as EItem).Properties.UseStatusCode;
                    }
                    else
                        hasstatuscode = false;
                }
                else
                    hasstatuscode = false;
                if (hasstatuscode)
                {
                    Properties.UseStatusCode = true;
                }
                if (DestinationItem != null)
                {
                    if (DestinationItem.Properties.UseStatusCode)
                    {
                        Properties.UseStatusCode = true;
                    }
                }
            }
        }

        #endregion

        #region Math

        public void StopCalculator()
        {

        }
        #endregion
        #region CSV

        /// <summary>
        /// Builds one CSV row by adding a value per requested column, then quoting and joining; the
        /// input count picks one of three column mappings.
        /// </summary>
        public override string GetCSV(List<ExcelColumns.Column> columnstouse)
        {
            List<ExcelColumns.Column> columns = columnstouse;
            Dictionary<ExcelColumns.Column, string> data = new Dictionary<ExcelColumns.Column, string>();
            StringBuilder csvdata = new StringBuilder();

            EItem dest = DestinationItem;

            string delimiter = ",";

            // With exactly one input, the source columns come from that input, read as an EItem.
            if (InputItems.Count == 1)
            {
                EItem input = InputItems.First() as EItem;

                foreach (ExcelColumns.Column col in columns)
                {
                    switch (col)
                    {
                        case ExcelColumns.Column.SourceComputer:
                            data.Add(col, input.Server.Computer.BrowsePath);
                            break;
                        case ExcelColumns.Column.SourceServerAlias:
                            data.Add(col, input.Server.UserFriendlyName);
                            break;
                        case ExcelColumns.Column.SourceProgID:
                            data.Add(col, input.Server.ProgID);
                            break;
                        case ExcelColumns.Column.SourceAppID:
                            // The "B" format writes the GUID in braces; the other two branches
                            // write the destination AppID without braces.
                            data.Add(col, input.Server.AppID.ToString("B"));
                            break;
                        case ExcelColumns.Column.SourceItemName:
                            data.Add(col, input.GetOriginalName);
                            break;
                        case ExcelColumns.Column.SourceItemAlias:
                            data.Add(col, input.Alias);
                            break;
                        case ExcelColumns.Column.SourceItemID:
                            data.Add(col, input.GetItemIdentifier());
                            break;
                        case ExcelColumns.Column.SourceItemLocation:
                            // Joins only OPC, virtual and UA branch names with "->" and strips the
                            // trailing arrow; a path with branches Area1 and Tank gives
                            // "Area1->Tank", and one branch A gives "A->" of length 3, trimmed to
                            // "A".
                            string sourceitemlocation = "";
                            foreach (BrowseObject bo in input.DirectoryPath)
                            {
                                if (bo.ResourceType == typeof(OPCBranch) || bo.ResourceType == typeof(VirtualBranch) || bo.ResourceType == typeof(UABranch))
                                    sourceitemlocation += bo.Name + "->";
                            }
                            if (sourceitemlocation.Length > 2) sourceitemlocation = sourceitemlocation.Remove(sourceitemlocation.Length - 2, 2);
                            data.Add(col, sourceitemlocation);
                            break;
                        case ExcelColumns.Column.SourceDataType:
                            data.Add(col, input.Properties.DataType.Name);
                            break;
                        case ExcelColumns.Column.SourceServerType:
                            data.Add(col, input.GetType().FullName);
                            break;

                        // Calculations are exported with each Alias("x") replaced by
                        // Item("[computer][progid][itemid]") so the row names its inputs without
                        // relying on aliases; bridges keep the expression unchanged.
                        case ExcelColumns.Column.Expression:
                            string expression = OriginalExpression;
                            if (IsBridge)
                            {
                                expression = OriginalExpression;
                            }
                            else
                            {
                                foreach (Resource item in InputItems)
                                    expression = expression.Replace(@"Alias(""" + (item).Alias + @""")", @"Item(""" + CreateUniqueItemID((item as EItem)) + @""")");
                            }
                            data.Add(col, expression);
                            break;
                        case ExcelColumns.Column.UpdateRate:
                            data.Add(col, this.Properties.UpdateRate.ToString());
                            break;
                        case ExcelColumns.Column.DestinationComputer:
                            // With no destination the whole chain yields null, which the quoting
                            // loop writes as an empty quoted field.
                            data.Add(col, dest?.Server.Computer.BrowsePath);
                            break;
                        case ExcelColumns.Column.DestinationServerAlias:
                            data.Add(col, dest?.Server.UserFriendlyName);
                            break;
                        case ExcelColumns.Column.DestinationProgID:
                            data.Add(col, dest?.Server.ProgID);
                            break;
                        case ExcelColumns.Column.DestinationAppID:
                            data.Add(col, dest?.Server.AppID.ToString("B"));
                            break;
                        case ExcelColumns.Column.DestinationItemName:
                            data.Add(col, dest?.GetOriginalName);
                            break;
                        case ExcelColumns.Column.DestinationItemAlias:
                            data.Add(col, dest?.Alias);
                            break;
                        case ExcelColumns.Column.DestinationItemID:
                            data.Add(col, dest?.GetItemIdentifier());
                            break;
                        case ExcelColumns.Column.DestinationItemLocation:
                            string destitemlocation = "";
                            foreach (BrowseObject bo in dest?.DirectoryPath ?? new List<BrowseObject>())
                            {
                                if (bo.ResourceType == typeof(OPCBranch) || bo.ResourceType == typeof(VirtualBranch) || bo.ResourceType == typeof(UABranch))
                                    destitemlocation += bo.Name + "->";
                            }
                            if (destitemlocation.Length > 2) destitemlocation = destitemlocation.Remove(destitemlocation.Length - 2, 2);
                            data.Add(col, destitemlocation);
                            break;
                        case ExcelColumns.Column.DestinationDataType:
                            data.Add(col, dest?.Properties.DataType?.Name);
                            break;
                        case ExcelColumns.Column.DestinationServerType:
                            data.Add(col, dest?.GetType().FullName);
                            break;
                        // Bridges get an empty calculation name, so import can tell them apart
                        // from named calculations.
                        case ExcelColumns.Column.CalculationName:
                            if (IsBridge)
                                data.Add(col, "");
                            else
                                data.Add(col, UserFriendlyName);
                            break;
                        case ExcelColumns.Column.InputAliases:
                            // No value is added for this column, so the row has one field fewer
                            // than the columns requested.
                            break;
                        case ExcelColumns.Column.Value:
                            data.Add(col, this.Properties.Value?.ToString());
                            break;
                        case ExcelColumns.Column.Quality:
                            data.Add(col, this.Properties.GetQuality().ToString());
                            break;
                        case ExcelColumns.Column.Timestamp:
                            data.Add(col, this.Properties.SourceTimestamp.ToString());
                            break;
                        case ExcelColumns.Column.InputItem:
                            data.Add(col, "TRUE");
                            break;
                        case ExcelColumns.Column.EnableOnAdd:
                            data.Add(col, this.EnableOnAdd.ToString());
                            break;
                    }
                }
            }
            else if (InputItems.Count() > 1)
            {
                foreach (ExcelColumns.Column col in columns)
                {
                    switch (col)
                    {
                        case ExcelColumns.Column.SourceComputer:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceServerAlias:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceProgID:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceAppID:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceItemName:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceItemAlias:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceItemID:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceItemLocation:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceServerType:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceDataType:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.Expression:
                            string expression = OriginalExpression;
                            foreach (Resource item in InputItems)
                                expression = expression.Replace(@"Alias(""" + (item).Alias + @""")", @"Item(""" + CreateUniqueItemID((item as EItem)) + @""")");
                            data.Add(col, expression);
                            break;
                        case ExcelColumns.Column.UpdateRate:
                            data.Add(col, this.Properties.UpdateRate.ToString());
                            break;
                        case ExcelColumns.Column.DestinationComputer:
                            data.Add(col, dest?.Server.Computer.BrowsePath);
                            break;
                        case ExcelColumns.Column.DestinationServerAlias:
                            data.Add(col, dest?.Server.UserFriendlyName);
                            break;
                        case ExcelColumns.Column.DestinationProgID:
                            data.Add(col, dest?.Server.ProgID);
                            break;
                        case ExcelColumns.Column.DestinationAppID:
                            data.Add(col, dest?.Server.AppID.ToString());
                            break;
                        case ExcelColumns.Column.DestinationItemName:
                            data.Add(col, dest?.GetOriginalName);
                            break;
                        case ExcelColumns.Column.DestinationItemAlias:
                            data.Add(col, dest?.Alias);
                            break;
                        case ExcelColumns.Column.DestinationItemID:
                            data.Add(col, dest?.GetItemIdentifier());
                            break;
                        case ExcelColumns.Column.DestinationItemLocation:
                            string destitemlocation = "";
                            foreach (BrowseObject bo in dest?.DirectoryPath ?? new List<BrowseObject>())
                            {
                                if (bo.ResourceType == typeof(OPCBranch) || bo.ResourceType == typeof(VirtualBranch) || bo.ResourceType == typeof(UABranch))
                                    destitemlocation += bo.Name + "->";
                            }
                            if (destitemlocation.Length > 2) destitemlocation = destitemlocation.Remove(destitemlocation.Length - 2, 2);
                            data.Add(col, destitemlocation);
                            break;
                        case ExcelColumns.Column.DestinationDataType:
                            data.Add(col, dest?.Properties.DataType.Name);
                            break;
                        case ExcelColumns.Column.DestinationServerType:
                            data.Add(col, dest?.GetType().FullName);
                            break;
                        case ExcelColumns.Column.CalculationName:
                            data.Add(col, UserFriendlyName);
                            break;
                        case ExcelColumns.Column.InputAliases:
                            break;
                        case ExcelColumns.Column.Value:
                            data.Add(col, this.Properties.Value?.ToString());
                            break;
                        case ExcelColumns.Column.Quality:
                            data.Add(col, this.Properties.GetQuality().ToString());
                            break;
                        case ExcelColumns.Column.Timestamp:
                            data.Add(col, this.Properties.SourceTimestamp.ToString());
                            break;
                        case ExcelColumns.Column.InputItem:
                            data.Add(col, "TRUE");
                            break;
                        case ExcelColumns.Column.EnableOnAdd:
                            data.Add(col, this.EnableOnAdd.ToString());
                            break;
                    }
                }

            }
            else
            {
                // With no inputs only destination and calculation columns carry data, and bridges
                // or a missing expression export an empty expression.
                foreach (ExcelColumns.Column col in columns)
                {
                    switch (col)
                    {
                        case ExcelColumns.Column.SourceComputer:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceServerAlias:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceProgID:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceAppID:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceItemName:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceItemAlias:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceItemID:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceItemLocation:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceServerType:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceDataType:
                            data.Add(col, "");
                            break;
                        case ExcelColumns.Column.Expression:
                            // A bridge or a missing expression gives "", so no null reaches the
                            // quoting loop from this column.
                            string expression = (OriginalExpression != null && !IsBridge) ? OriginalExpression : "";
                            data.Add(col, expression);
                            break;
                        case ExcelColumns.Column.UpdateRate:
                            data.Add(col, this.Properties.UpdateRate.ToString());
                            break;
                        case ExcelColumns.Column.CalculationName:
                            data.Add(col, UserFriendlyName);
                            break;
                        case ExcelColumns.Column.DestinationComputer:
                            data.Add(col, dest?.Server.Computer.BrowsePath);
                            break;
                        case ExcelColumns.Column.DestinationServerAlias:
                            data.Add(col, dest?.Server.UserFriendlyName);
                            break;
                        case ExcelColumns.Column.DestinationProgID:
                            data.Add(col, dest?.Server.ProgID);
                            break;
                        case ExcelColumns.Column.DestinationAppID:
                            data.Add(col, dest?.Server.AppID.ToString());
                            break;
                        case ExcelColumns.Column.DestinationItemName:
                            data.Add(col, dest?.GetOriginalName);
                            break;
                        case ExcelColumns.Column.DestinationItemAlias:
                            data.Add(col, dest?.Alias);
                            break;
                        case ExcelColumns.Column.DestinationItemID:
                            data.Add(col, dest?.GetItemIdentifier());
                            break;
                        case ExcelColumns.Column.DestinationItemLocation:
                            string destitemlocation = "";
                            foreach (BrowseObject bo in dest?.DirectoryPath ?? new List<BrowseObject>())
                            {
                                if (bo.ResourceType == typeof(OPCBranch) || bo.ResourceType == typeof(VirtualBranch) || bo.ResourceType == typeof(UABranch))
                                    destitemlocation += bo.Name + "->";
                            }
                            if (destitemlocation.Length > 2) destitemlocation = destitemlocation.Remove(destitemlocation.Length - 2, 2);
                            data.Add(col, destitemlocation);
                            break;
                        case ExcelColumns.Column.DestinationDataType:
                            data.Add(col, dest?.Properties.DataType.Name);
                            break;
                        case ExcelColumns.Column.DestinationServerType:
                            data.Add(col, dest?.GetType().FullName);
                            break;
                        case ExcelColumns.Column.Value:
                            data.Add(col, this.Properties.Value?.ToString());
                            break;
                        case ExcelColumns.Column.Quality:
                            data.Add(col, this.Properties.GetQuality().ToString());
                            break;
                        case ExcelColumns.Column.Timestamp:
                            data.Add(col, this.Properties.SourceTimestamp.ToString());
                            break;
                        case ExcelColumns.Column.InputItem:
                            data.Add(col, "TRUE");
                            break;
                        case ExcelColumns.Column.EnableOnAdd:
                            data.Add(col, this.EnableOnAdd.ToString());
                            break;
                    }
                }
            }
            // Each value is wrapped in quotes with inner quotes doubled and followed by a comma,
            // including the last one: He said "hi" becomes "He said ""hi""",. A column requested
            // twice throws on the second Add.
            foreach (KeyValuePair<ExcelColumns.Column, String> value in data)
            {
                string value1 = value.Value ?? "";
                value1 = '"' + value1.Replace("\"", "\"\"") + '"';
                csvdata.Append(value1 + delimiter);
            }
            return csvdata.ToString();
        }


        /// <summary>
        /// Splits "[PC1][Srv.1][Tag]" on "[" into "PC1]", "Srv.1]", "Tag]" and trims the brackets
        /// to PC1, Srv.1 and Tag; "[Srv.1][Tag]" yields only two parts, so the local machine name
        /// is used as the computer.
        /// </summary>
        public static List<string> SplitUniqueItemID(string uniqueid)
        {
            List<string> ids = new List<string>();

            List<string> temp = uniqueid.Split(new string[] { "[" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Any part containing "[" changes the count, and fewer than two parts makes the
            // indexing below throw.
            if (temp.Count() == 3)
            {
                ids.Add(temp[0].TrimEnd(']'));
                temp.RemoveAt(0);
            }
            else
            {
                ids.Add(Environment.MachineName);
            }
            ids.Add(temp[0].TrimEnd(']'));
            ids.Add(temp[1].TrimEnd(']'));


            return ids;
        }

        /// <summary>
        /// Produces the three-bracket form SplitUniqueItemID reads back; the input needs a server
        /// with a computer.
        /// </summary>
        public static string CreateUniqueItemID(EItem inputitem)
        {
            string ret = null;
            ret = "[" + inputitem.Server.Computer.BrowsePath + "][" + inputitem.Server.GetProgIDIdentifier() + "][" + (inputitem).GetItemIdentifier() + "]";
            return ret;
        }
        #endregion

        #region modifications

        /// <summary>
        /// Returns the cached properties without polling anything, since this item's values are
        /// pushed in by the calculation paths.
        /// </summary>
        public override ItemProperties Read()
        {

            return Properties;
        }

        /// <summary>
        /// Update the item properties for the calculation from an item result
        /// </summary>
        /// <param name="props"></param>
        public void SetProperties(ItemValueResult props)
        {
            //Quality refrence the source item
            EItem InputItem = InputItems.Where(t => t is EItem).First(t => t.BrowsePath == props.ItemName) as EItem;
            // The input is the first EItem whose BrowsePath equals the result's item name; First
            // throws when none matches. Its properties get the result's quality, result ID,
            // timestamp and value and go back through the input's own SetProperties.
            ItemProperties temp = InputItem.Properties;
            temp.SetQuality((uint)props.Quality.QualityBits);
            temp.ResultID = props.ResultID.Code;
            temp.SourceTimestamp = props.Timestamp;
            temp.Value = props.Value;
            InputItem.SetProperties(temp);
        }

        /// <summary>
        /// The snapshot is refreshed before the base applies props, so its calculation fields still
        /// show the previous values; Calculate refreshes it again when it finishes.
        /// </summary>
        public override void SetProperties(ItemProperties props)
        {
            Properties.Validated = true;
            this.PopulateItemInformation();
            base.SetProperties(props);
        }

        /// <summary>
        /// This method checks the exception recieved and handles it according.
        /// </summary>
        /// <param name="e">Exception</param>
        /// <param name="bSendMessage">Do you want to send a message</param>
        /// <returns>The message returned by the exception</returns>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            return base.CheckException(e, bSendMessage);
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            base.OnPropertyChanged(sender, edata);
        }

        /// <summary>
        /// Removes itself from the virtual subscription before the base delete; any exception is
        /// logged, the item is made inactive and base.Delete is skipped.
        /// </summary>
        public override void Delete()
        {
            try
            {
                bool ret = false;

                if (Subscription != null)
                    ret = (Subscription as VirtualSubscription).RemoveItems(new List<EItem>() { this });
            }
            catch (Exception e)
            {
                CheckException(e, false);
                Active = false;
                return;
            }
            // Validated is set before the base delete runs.
            Properties.Validated = true;

            base.Delete();
        }

        /// <summary>
        /// Adds nothing to the base clone; the result is cast to EItem and is null if the base
        /// returns another type.
        /// </summary>
        public override Resource Clone()
        {
            EItem Item = base.Clone() as EItem;
            return Item;
        }
        #endregion
        #region Calculation

        /// <summary>
        /// Returns the current value text when there is no expression and the converted input value
        /// for plain bridges; otherwise it publishes through base.SetProperties under oLock and
        /// returns "" or, for the sentinel result, null.
        /// </summary>
        public object Calculate(object _CV, bool bFromTimer)
        {
            object val = "";

            if (string.IsNullOrEmpty(OriginalExpression))
                val = Properties.GetValueAsString();
            else if (bBridgewithoutCalculator)
            {
                // _CV is expected to be a List<Resource> here; the first entry's value is
                // converted to the destination's type.
                List<Resource> temp = _CV as List<Resource>;
                object value = (temp.FirstOrDefault() as EItem)?.Properties.Value;

                try
                {
                    if (DestinationItem.Properties.DataType != null)
                    {
                        value = Interfaces.ConvertValueToType(DestinationItem.Properties.DataType, value);
                    }
                }
                catch (Exception) //If any of this fails, just use the original value
                {
                    value = (temp.FirstOrDefault() as EItem)?.Properties.Value;
                }
                // Runs before returning so the bridge state and status follow every pass-through.
                CheckStatus();

                return value;
            }
            else
            {
                // Serializes evaluations of this item across threads; CalculateNew takes the same
                // lock.
                lock (oLock)
                {
                    List<Resource> updatedinputitems = new List<Resource>();
                    // A List<Resource> is used as is and a List<EItem> is copied into one;
                    // anything else leaves the list empty, which is handled below as an
                    // initialization call.
                    if (_CV is List<Resource>)
                    {
                        updatedinputitems = _CV as List<Resource>;
                    }
                    else
                    {
                        if (_CV as List<EItem> is List<EItem> temporaryconvertedcollection)
                        {
                            foreach (EItem item in temporaryconvertedcollection)
                            {
                                updatedinputitems.Add(item);
                            }
                        }
                    }

                    if (DestinationItem != null)
                    {
                        //Are we updating a valid InputItem?
                        bool bIsValidInputItem = false, bIsValidDestinationItem = false;
                        List<Resource> validvalues = new List<Resource>();
                        EItem validdestitem = null;
                        // Each update is sorted as one of the inputs, the destination, or
                        // unrelated and skipped; only input updates whose properties equal the
                        // matching input's feed the calculation.
                        foreach (Resource Item in updatedinputitems)
                        {
                            if (InputItems.Contains(Item))
                            {
                                foreach (Resource input in InputItems)
                                {
                                    if (input == Item) //Found a match, so use Item
                                    {
                                        if (Item is EItem && !((Item as EItem).Properties == (input as EItem).Properties))
                                        {
                                            Debugging.LogTrace.WriteError("15010904 Update is different than the item properties. They should be the same.");
                                        }
                                        else
                                        {
                                            bIsValidInputItem = true;
                                            validvalues.Add(Item);
                                        }
                                    }
                                }
                            }
                            else if (DestinationItem == Item)
                            {
                                bIsValidDestinationItem = true;
                                validdestitem = Item as EItem;
                            }
                            else //Neither, unusual
                            {
                                continue;
                            }
                        }

                        //Valid inputitem, OR it's an auto calling initialize
                        ItemProperties temp = new ItemProperties();
                        bool isDataValid = false;
                        uint iFinalQuality = 0;

                        // Calculates when at least one valid input arrived, or when the call
                        // carried no updates at all.
                        if (bIsValidInputItem || updatedinputitems.Count() == 0)
                        {
                            object result = null;

                            // temp starts as a field-by-field copy of the current properties so
                            // values not set below keep their present state.
                            temp.Description = this.Properties.Description;
                            temp.UseStatusCode = this.Properties.UseStatusCode;
                            temp.ResultID = this.Properties.ResultID;
                            temp.UpdateRate = this.Properties.UpdateRate;
                            temp.Writeable = this.Properties.Writeable;
                            temp.Validated = this.Properties.Validated;
                            temp.DataType = this.Properties.DataType;
                            temp.Value = this.Properties.Value;
                            temp.SourceTimestamp = this.Properties.SourceTimestamp;
                            temp.SetQuality(this.Properties.GetQuality());


                            // CheckQuality yields the final quality and whether every input is
                            // good; CheckStatus refreshes the bridge state and status before
                            // evaluation.
                            bool bValidQual = CheckQuality(ref iFinalQuality);
                            CheckStatus();

                            RpnParser.RpnOperand c = null;
                            object overridecalculation = null;

                            // Equivalent to !bCheckQuality || bValidQual: with checking off it
                            // always runs, with checking on only when every input is good.
                            if (!bCheckQuality || bCheckQuality & bValidQual) //need to check to ensure no quality issues
                            {
                                //INCLUDES THE CALCULATION WHEN CALCULATED AN EXPRESSION
                                bool IsCalcDataValid = false;
                                // A single HDA input without an aggregate is treated as already
                                // holding the result, so the calculator is skipped.
                                if (InputItems.Count() == 1 && InputItems[0] is HDAItem && (InputItems[0] as HDAItem).CalculatedAggregate == null)
                                    IsCalcDataValid = true;


                                if (!IsCalcDataValid)
                                {
                                    try
                                    {
                                        if (bBridgewithoutCalculator)
                                        {
                                            overridecalculation = (InputItems[0] as EItem).Properties.Value;
                                        }
                                        else
                                        {
                                            // Timer calculations evaluate only when called from
                                            // the timer; in any other call c stays null and the
                                            // branch below treats it as a failed calculation.
                                            if ((ItemType == ExpressionType.CalculationWithTimer) & bFromTimer) c = _Calc.CalculateRPN();
                                            else if (ItemType != ExpressionType.CalculationWithTimer)
                                            {
                                                c = _Calc.CalculateRPN();
                                            }
                                        }
                                    }
                                    catch (Exception e) //Calculation of source FAILED/ALARM
                                    {
                                        // The exception text becomes the published value, so the
                                        // failure is visible in the item's value.
                                        temp.Value = e.Message;
                                        c = null;
                                    }
                                }
                                isDataValid = true;

                                // No operand and no override means the calculation failed: it is
                                // logged, the item goes to Fail, and temp is published.
                                if (!IsCalcDataValid && c == null && overridecalculation == null)
                                {
                                    Debugging.LogTrace.WriteError("14112606 - Could not calculate " + this.UserFriendlyName + ". The result failed");
                                    iFinalQuality = (uint)Opc.Da.Quality.Bad.QualityBits;
                                    if (_State != ItemState.Fail)
                                        State = ItemState.Fail;

                                    temp.DataType = this.Properties.DataType;
                                    isDataValid = false;
                                    base.SetProperties(temp);
                                }
                                else
                                {
                                    if (overridecalculation == null) //INCLUDES THE CALCULATION CASE - THIS IS NOT A BRIDGE
                                    {
                                        string value = null;

                                        if (!IsCalcDataValid)
                                        {
                                            value = c.StrValue;
                                            // A result text equal to this sentinel ends the call
                                            // with null, publishing nothing and logging nothing.
                                            if (value == "EXPERTCANCELED")
                                            {
                                                return null; //this hides the error in monitor log
                                            }
                                        }
                                        // The start value replaces the computed text only once,
                                        // because the flag is cleared here.
                                        if (bSetFirstValue)
                                        {
                                            value = StartValue;
                                            bSetFirstValue = false; //Go back to the original calculation
                                        }

                                        try
                                        {
                                            // The first update's raw value is passed to the
                                            // conversion alongside the calculated text.
                                            object _show = null;
                                            if (updatedinputitems.Count > 0)
                                                _show = (updatedinputitems[0] as EItem).Properties.Value;

                                            result = Interfaces.ConvertValueToType(this.Properties.DataType.Name, c.StrValue, _show);
                                        }
                                        catch (Exception e)
                                        {
                                            // A failed conversion publishes a readable message
                                            // with bad quality instead of a value.
                                            temp.Value = "[Failed, Couldn't convert to \"" + this.Properties.DataType?.ToString() + "\"]";
                                            Debugging.LogTrace.WriteError("Could not calculate " + this.UserFriendlyName + ". The result failed because " + e.Message + " value: " + value + " datatype: " + this.Properties.DataType.Name);
                                            temp.SetQuality((uint)Opc.Da.Quality.Bad.QualityBits);
                                            temp.DataType = this.Properties.DataType;
                                            isDataValid = false;

                                            base.SetProperties(temp);
                                        }
                                    }
                                    else
                                    {
                                        // In the override case the first valid update's raw value
                                        // is the result.
                                        result = (validvalues[0] as EItem).Properties.Value;
                                    }
                                    try
                                    {
                                        if (isDataValid)
                                        {
                                            // Trend destinations are written directly, stamped
                                            // with the first valid update's time or now, and take
                                            // the destination's data type when there is a result.
                                            if (DestinationItem is TrendItem)
                                            {
                                                if (validvalues.Count() != 0 && validvalues[0] is EItem)
                                                    temp.SourceTimestamp = (validvalues[0] as EItem).Properties.SourceTimestamp;
                                                else temp.SourceTimestamp = DateTime.Now;
                                                if (result != null)
                                                    temp.DataType = DestinationItem.Properties.DataType;
                                                temp.Value = result;
                                                temp.SetQuality(iFinalQuality);
                                                (DestinationItem as TrendItem).Write(temp);
                                            }
                                            else if ((DestinationItem is SQLItem) || (DestinationItem is CSVItem) || (DestinationItem is XMLItem))
                                            {
                                                if (_Status != eBridgeStatus.GoodBad)
                                                    BridgeStatus = eBridgeStatus.GoodBad;
                                            }
                                            else if (!bCheckLastWriteValue || (bCheckLastWriteValue && (oLastWrittenValue?.ToString() != result?.ToString())))
                                            {
                                                if (_Status != eBridgeStatus.GoodBad)
                                                    BridgeStatus = eBridgeStatus.GoodBad;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        if (_Status != eBridgeStatus.GoodBad)
                                            BridgeStatus = eBridgeStatus.GoodBad;
                                    }
                                }
                            }
                            else //?bad quality
                            {
                            }
                        }
                        else //can't update it
                        {
                        }

                        // An update from the destination is copied back into this item, so a
                        // bridge shows what the destination actually holds.
                        if (bIsValidDestinationItem)
                        { //update with the destination values

                            if (DestinationItem != null)
                            {
                                temp.DataType = this.Properties.DataType;
                                temp.SetQuality(DestinationItem.Properties.GetQuality()); // Quality of Destination item is the same as the calculation object. Destination is a bridge
                                temp.ResultID = DestinationItem.Properties.ResultID;
                                temp.SourceTimestamp = DestinationItem.Properties.SourceTimestamp;
                                temp.UpdateRate = DestinationItem.Properties.UpdateRate;
                                temp.Value = DestinationItem.Properties.Value;

                                string value = DestinationItem.Properties.GetValueAsString();
                                CheckStatus();

                                // A non-empty destination text is converted to this item's type,
                                // while an empty text is stored as "" without conversion.
                                if (value != "")
                                {
                                    try
                                    {
                                        temp.Value = Interfaces.ConvertValueToType(this.Properties.DataType.Name, value, DestinationItem.Properties.Value);
                                    }
                                    catch (Exception e)
                                    {
                                        temp.Value = "[Failed, Couldn't convert to \"" + this.Properties.DataType?.ToString() + "\"]";
                                        Debugging.LogTrace.WriteError("14112604 - Could not calculate " + this.UserFriendlyName + ". The result failed because " + e.Message + " value: " + value + " datatype: " + this.Properties.DataType.Name);
                                        iFinalQuality = (uint)Opc.Da.Quality.Bad.QualityBits;
                                        temp.DataType = this.Properties.DataType;
                                        isDataValid = false;
                                    }
                                }
                                else
                                {
                                    temp.Value = value;
                                }
                                base.SetProperties(temp);
                            }
                            else
                            {
                                return "";
                            }
                        }
                        else
                        {
                        }
                    }
                    else
                    {
                        //Are we updating a valid InputItem?
                        bool bIsValidInputItem = false;

                        // Without a destination the valid input updates are gathered in newupate
                        // for the timestamp chosen below.
                        List<Resource> newupate = new List<Resource>();

                        foreach (Resource Item in updatedinputitems)
                        {
                            if (InputItems.Contains(Item))
                            {
                                foreach (Resource input in InputItems)
                                {
                                    if (input == Item) //Found a match, so use Item
                                    {
                                        if (Item is EItem && !((Item as EItem).Properties == (Item as EItem).Properties))
                                        {
                                            Debugging.LogTrace.WriteError("15010904 Update is different than the item properties. They should be the same.");
                                        }
                                        else
                                        {
                                            bIsValidInputItem = true;
                                            newupate.Add(Item);
                                        }
                                    }
                                }
                            }
                            else //Neither, unusual
                            {
                                continue;
                            }
                        }

                        //Valid inputitem, OR it's an auto calling initialize
                        ItemProperties temp = new ItemProperties();

                        if (bIsValidInputItem || updatedinputitems.Count() == 0)
                        {
                            bool isDataValid = false;
                            object result = null;

                            temp.Description = this.Properties.Description;
                            temp.ResultID = this.Properties.ResultID;
                            temp.UpdateRate = this.Properties.UpdateRate;
                            temp.Writeable = this.Properties.Writeable;
                            temp.Validated = this.Properties.Validated;
                            temp.DataType = this.Properties.DataType;
                            temp.Value = this.Properties.Value;
                            temp.SourceTimestamp = this.Properties.SourceTimestamp;
                            temp.SetQuality(this.Properties.GetQuality());

                            uint testquality = 0;
                            uint iFinalQuality = 0;

                            bool IsValidQuality = true;
                            // The loop reads each input's quality into testquality and decides on
                            // that input's quality description. After the loop testquality
                            // holds the last input's quality, or the failing one if it broke
                            // early.
                            foreach (EItem item in InputItems.Where(t => t is EItem))
                            {
                                testquality = item.Properties.GetQuality();
                                if ((uint)item.Properties.GetQualityDescription() != (uint)ItemProperties.QualityDescription.Good)
                                {
                                    IsValidQuality = false;
                                    break;
                                }
                                IsValidQuality = true;
                            }

                            // Picks the published quality: good with no inputs or a server input,
                            // the tested input quality when it differs from the current one, good
                            // for a computer input, else the current quality. Current good with
                            // inputs good and bad: the loop stops at the bad one, so that bad
                            // quality is used.
                            if (InputItems.Count() == 0 || (InputItems.FirstOrDefault() is EServer))
                                iFinalQuality = (uint)Opc.Da.qualityBits.good;
                            else if (testquality != this.Properties.GetQuality() && InputItems[0] is EItem) //when this is done for bad values... REFRESHING
                            {
                                iFinalQuality = testquality;
                            }
                            else if (InputItems[0] is EServer)
                                iFinalQuality = (uint)Opc.Da.qualityBits.good;
                            else if (InputItems[0] is EComputer)
                                iFinalQuality = (uint)Opc.Da.qualityBits.good;
                            else
                            {
                                iFinalQuality = this.Properties.GetQuality();
                            }
                            CheckStatus();

                            RpnParser.RpnOperand c = null;



                            if (!bCheckQuality || bCheckQuality & IsValidQuality) //need to check to ensure no quality issues
                            {
                                //INCLUDES THE CALCULATION WHEN CALCULATED AN EXPRESSION
                                bool IsCalcDataValid = false;
                                if (InputItems.Count() == 1 && InputItems[0] is HDAItem && (InputItems[0] as HDAItem).CalculatedAggregate == null)
                                    IsCalcDataValid = true;


                                if (!IsCalcDataValid)
                                {
                                    try
                                    {
                                        // Same timer rule as in the destination path: outside a
                                        // timer call c stays null and counts as a failure.
                                        if ((ItemType == ExpressionType.CalculationWithTimer) & bFromTimer) c = _Calc.CalculateRPN();
                                        else if (ItemType != ExpressionType.CalculationWithTimer)
                                        {
                                            c = _Calc.CalculateRPN();
                                        }
                                    }
                                    catch (Exception e) //Calculation of source FAILED/ALARM
                                    {
                                        temp.Value = e.Message;
                                        c = null;
                                    }
                                }
                                isDataValid = true;

                                if (!IsCalcDataValid && c == null)
                                {
                                    Debugging.LogTrace.WriteError("14112606 - Could not calculate " + this.UserFriendlyName + ". The result failed");
                                    iFinalQuality = (uint)Opc.Da.Quality.Bad.QualityBits;
                                    if (_State != ItemState.Fail)
                                        State = ItemState.Fail;

                                    temp.DataType = this.Properties.DataType;
                                    isDataValid = false;
                                    base.SetProperties(temp);
                                }
                                else
                                {
                                    string value = null;

                                    if (!IsCalcDataValid)
                                    {
                                        value = c.StrValue;
                                        if (value == "EXPERTCANCELED")
                                        {
                                            return null; //this hides the error in monitor log
                                        }
                                    }
                                    if (bSetFirstValue)
                                    {
                                        value = StartValue;
                                        bSetFirstValue = false; //Go back to the original calculation
                                    }

                                    // Starts at 0 and is set to Good or Bad below before it is
                                    // stored on temp.
                                    StatusCode statuscode = new StatusCode(0x0);
                                    try
                                    {
                                        // Here the third argument is the start value or the
                                        // calculated text, where the destination path passes the
                                        // first update's raw value.
                                        result = Interfaces.ConvertValueToType(this.Properties.DataType.Name, c.StrValue, value);
                                    }
                                    catch (Exception e)
                                    {
                                        result = "[Failed, Couldn't convert to \"" + this.Properties.DataType?.ToString() + "\"]";
                                        Debugging.LogTrace.WriteError("Could not calculate " + this.UserFriendlyName + ". The result failed because " + e.Message + " value: " + value + " datatype: " + this.Properties.DataType.Name);
                                        iFinalQuality = (uint)Opc.Da.Quality.Bad.QualityBits;
                                        temp.DataType = this.Properties.DataType;
                                        isDataValid = false;
                                    }
                                    if (isDataValid)
                                    {
                                        // Server, computer or no inputs stamp the result with the
                                        // current time; otherwise it carries the first valid
                                        // update's source timestamp.
                                        if (InputItems.Count() > 0 && (InputItems[0] is EServer || InputItems[0] is EComputer))
                                            temp.SourceTimestamp = DateTime.Now;
                                        else if (InputItems.Count() == 0)
                                            temp.SourceTimestamp = DateTime.Now;
                                        else
                                            temp.SourceTimestamp = (newupate[0] as EItem).Properties.SourceTimestamp;
                                        temp.Value = result;
                                        // The data type follows the result's runtime type, so
                                        // later consumers see what the conversion produced.
                                        if (result != null)
                                            temp.DataType = temp.Value.GetType();
                                    }
                                    statuscode = (StatusCode)Opc.Ua.StatusCodes.Good;
                                    // Invalid data publishes the final quality with a Bad status
                                    // code; a subscribed destination passes its quality on when it
                                    // differs; otherwise the quality computed from the inputs is
                                    // used.
                                    if (!isDataValid) //We still want to update the calculation object even if we don't send it anywhere
                                    {
                                        temp.SetQuality(iFinalQuality);
                                        statuscode = StatusCodes.Bad;
                                    }
                                    else if (DestinationItem != null && DestinationItem.Subscription != null) // Quality of Calculation Item is DestinationItem
                                    {
                                        if ((int)DestinationItem.Properties.GetQuality() != (int)this.Properties.GetQuality())
                                        {
                                            temp.SetQuality(DestinationItem.Properties.GetQuality());
                                        }
                                    }
                                    else
                                    { // No subscription on the destination, go with the last one the down stream source would have seen
                                        temp.SetQuality(iFinalQuality);
                                    }
                                    // Status codes are always switched on, so consumers read
                                    // StatusCode rather than the classic quality alone.
                                    temp.UseStatusCode = true;
                                    temp.StatusCode = statuscode.Code;
                                    base.SetProperties(temp);
                                }

                            }
                        }
                    }
                }
                // Refreshed after both paths so the display reflects whatever was published.
                PopulateItemInformation();
                val = "";
            }

            return val;
        }

        /// <summary>
        /// The dictionary-based evaluation path: plain bridges return the converted first input
        /// value, and calculations evaluate against a value-quality-time snapshot of all inputs
        /// under oLock.
        /// </summary>
        public object CalculateNew(object input_items)
        {
            string val = "";

            if (string.IsNullOrEmpty(OriginalExpression))
            {
                return  Properties.Value;
            }
            else if (bBridgewithoutCalculator)
            {
                List<Resource> temp = input_items as List<Resource>;

                // An unset or unknown type is taken from the first input, so a bridge adopts its
                // source's type on its first update.
                if(Properties.DataType == null || Properties.DataType == typeof(EItem.UnknownType))
                {
                    EItem tempEItem = temp.FirstOrDefault() as EItem;
                    if (tempEItem.Properties.DataType != null)
                    {
                        Properties.DataType = tempEItem.Properties.DataType;
                    }
                }

                object value = (temp.FirstOrDefault() as EItem)?.Properties.Value;
                try
                {
                    if (DestinationItem.Properties.DataType != null)
                    {
                        object tempvalue = null;
                        if (temp.Count > 0)
                            tempvalue = (temp[0] as EItem).Properties.Value;
                        // Converted to the destination's type when it has one; any conversion
                        // error falls back to the raw input value.
                        value = Interfaces.ConvertValueToType(DestinationItem.Properties.DataType, tempvalue);
                    }
                    else
                        value = (temp.FirstOrDefault() as EItem)?.Properties.Value;
                }
                catch (Exception) //If any of this fails, just use the original value
                {
                    value = (temp.FirstOrDefault() as EItem)?.Properties.Value;
                }
                // Quality and timestamp come from the first input, but the value is only returned,
                // not stored on this item.
                Properties.SetQuality((temp.FirstOrDefault() as EItem).Properties.GetQuality()); 
                Properties.SourceTimestamp = (temp.FirstOrDefault() as EItem).Properties.SourceTimestamp;

                CheckStatus();

                return value;
            }
            else
            {
                lock (oLock)
                {
                    //calculation should always have all the input items
                    List<Resource> updatedinputitems = new List<Resource>();
                    if (input_items is List<Resource>)
                    {
                        updatedinputitems = input_items as List<Resource>;
                    }
                    else
                    {
                        if (input_items as List<EItem> is List<EItem> temporaryconvertedcollection)
                        {
                            foreach (EItem item in temporaryconvertedcollection)
                            {
                                updatedinputitems.Add(item);
                            }
                        }
                    }

                    ItemProperties calculatednewpropertyset = Properties;
                    if (bBridgewithoutCalculator)
                    {
                        calculatednewpropertyset = (InputItems[0] as EItem).Properties;
                    }
                    else
                    {
                        try
                        {
                            // Each EItem input is entered under its BrowsePath and, if set, its
                            // Alias; a name already present keeps the first input's snapshot, so
                            // two inputs sharing alias T resolve T to the first.
                            Dictionary<string, ItemVQT> PreCalculationValuesAndQuality = new Dictionary<string, ItemVQT>();
                            foreach (Resource inputitem in InputItems)
                            {
                                EItem tmp_eitem = inputitem as EItem;
                                if (tmp_eitem != null)
                                {
                                    ItemVQT _iVQT = new ItemVQT(
                                        tmp_eitem.Properties.Value,
                                        tmp_eitem.Properties.GetQuality(),
                                        tmp_eitem.Properties.SourceTimestamp,
                                        tmp_eitem.Properties.ServerTimestamp);
                                    if (!PreCalculationValuesAndQuality.ContainsKey(tmp_eitem.BrowsePath))
                                    {
                                        PreCalculationValuesAndQuality[tmp_eitem.BrowsePath] = _iVQT;
                                    }
                                    if (!string.IsNullOrEmpty(tmp_eitem.Alias) && !PreCalculationValuesAndQuality.ContainsKey(tmp_eitem.Alias))
                                    {
                                        PreCalculationValuesAndQuality[tmp_eitem.Alias] = _iVQT;
                                    }
                                }
                                else
                                {

                                }
                            }
                            calculatednewpropertyset = Properties;

                            // Rebuilds the calculator if it was never created, for example when
                            // the expression was set after construction.
                            if (_Calc == null)
                            {
                                InitializeCalculator();
                            }


                            // On success the value, timestamps and status code are copied from the
                            // result and saved as PreviousCalculatedItemVQT; on failure the error
                            // is logged and the property set is published unchanged.
                            if (_Calc.TryCalculateRPN(PreCalculationValuesAndQuality, Properties.DataType, out ItemVQT newDynamicValue, out Exception exception))
                            {
                                calculatednewpropertyset.Value = newDynamicValue.Value;
                                calculatednewpropertyset.SourceTimestamp = newDynamicValue.SourceTimeStamp;
                                calculatednewpropertyset.ServerTimestamp = newDynamicValue.ServerTimeStamp;
                                calculatednewpropertyset.UseStatusCode = true;
                                calculatednewpropertyset.StatusCode = newDynamicValue.StatusCode;

                                PreviousCalculatedItemVQT = newDynamicValue;

                            }
                            else
                            {
                                LogTrace.WriteError($"There was an error when calculating \"{this.UserFriendlyName}\". Error: {exception}");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError($"23110301 - There was an exception in the calculation \"{this.UserFriendlyName}\" : {ex.Message}");
                        }
                    }
                    // Publishes in both outcomes, so subscribers are notified even after a failed
                    // evaluation.
                    base.SetProperties(calculatednewpropertyset);
                    return calculatednewpropertyset.Value;
                }
            }
        }

        /// <summary>
        /// Converts an operand's text to this item's type, or keeps the text when no type is set,
        /// and stamps it good (192, the OPC DA good quality) with the current time; a failure
        /// stores a message with bad quality.
        /// </summary>
        private ItemProperties ConvertValue(RpnParser.RpnOperand result)
        {
            object value = null;
            ItemProperties temp = this.Properties;
            try
            {
                if (this.Properties.DataType != null)
                {
                    value = Interfaces.ConvertValueToType(this.Properties.DataType, result.StrValue);
                }
                else
                {
                    value = result.StrValue;
                }
                temp.Value = value;
                temp.SetQuality((uint)192);
                temp.SourceTimestamp = DateTime.Now;
            }
            catch (Exception e)
            {
                temp.Value = "[Failed, Couldn't convert to \"" + this.Properties.DataType?.ToString() + "\"]";
                Debugging.LogTrace.WriteError("Could not calculate " + this.UserFriendlyName + ". The result failed because " + e.Message + " value: " + result?.StrValue + " datatype: " + this.Properties.DataType.Name);
                temp.SetQuality((uint)Opc.Da.Quality.Bad.QualityBits);
                temp.DataType = this.Properties.DataType;
            }
            return temp;
        }
        #endregion

        #region Pausing and Hooking
        //For Bridges
        public void SetEnabled(bool enabled)
        {
            // Raises a change notification named Enabled for bindings.
            Enabled = enabled;

            OnPropertyChanged(this, new PropertyChangedEventArgs("Enabled"));
        }

        public void SetPaused(bool pause)
        {
            Paused = pause;

            // The notification is named Pause, not Paused, so handlers matching on the property
            // name must use Pause.
            OnPropertyChanged(this, new PropertyChangedEventArgs("Pause"));
        }

        /// <summary>
        /// Stores the given item itself, without a copy or Tag, and does not reclassify the
        /// expression.
        /// </summary>
        internal void SetDestinationItem(EItem eItem)
        {
            this.DestinationItem = eItem;
            this.PopulateItemInformation();
        }

        /// <summary>
        /// Appends the item by reference; for bridges with a configured watchdog every trigger is
        /// pointed at the new input.
        /// </summary>
        internal void AddInputItem(EItem inputitem)
        {
            this.InputItems.Add(inputitem);

            if (Watchdog != null && Watchdog.Configured)
            {
                if (IsBridge)
                    Watchdog.Triggers.ForEach(t => { t?.SetItem(inputitem  ); });
            }
            this.PopulateItemInformation();
        }
        #endregion

        #region BridgeFunctions

        /// <summary>
        /// Passes the first input's value straight into this item's properties and returns it, or
        /// null when quality checking blocks it or the data is invalid.
        /// </summary>
        public object BridgeWithoutCalculate()
        {
            object temp = null;

            // Works on a shallow copy so the live properties change only through
            // base.SetProperties.
            ItemProperties temp2 = this.Properties.ShallowCopy() as ItemProperties;
            bool isDataValid = false;
            uint iFinalQuality = 0;
            object result = null;

            uint testquality = 0;
            bool IsValidQuality = true;
            // Like CheckQuality, this loop tests each input's own quality; the first non-good
            // input stops it.
            foreach (EItem item in InputItems.Where(t => t is EItem))
            {
                testquality = item.Properties.GetQuality();
                if ((item as EItem).Properties.GetQualityDescription() == ItemProperties.QualityDescription.Good)
                    IsValidQuality = true;
                else
                {
                    IsValidQuality = false;
                    break;
                }
            }

            // Same quality choice as CheckQuality, with no special case for a computer input.
            if (InputItems.Count() == 0 || (InputItems.FirstOrDefault() is EServer))
                iFinalQuality = (uint)Opc.Da.qualityBits.good;
            else if (testquality != this.Properties.GetQuality() && InputItems[0] is EItem) //when this is done for bad values... REFRESHING
            {
                iFinalQuality = testquality;
            }
            else if (InputItems[0] is EServer)
                iFinalQuality = (uint)Opc.Da.qualityBits.good;
            else
            {
                iFinalQuality = this.Properties.GetQuality();
            }
            CheckStatus();

            RpnParser.RpnOperand c = null;

            if (!bCheckQuality || bCheckQuality & IsValidQuality) //need to check to ensure no quality issues
            {
                //INCLUDES THE CALCULATION WHEN CALCULATED AN EXPRESSION
                bool IsCalcDataValid = false;
                if (InputItems.Count() == 1 && InputItems[0] is HDAItem && (InputItems[0] as HDAItem).CalculatedAggregate == null)
                    IsCalcDataValid = true;

                if (!IsCalcDataValid)
                {
                    try
                    {
                        // A null input value leaves both temp and c null, which the check below
                        // treats as a failure.
                        temp = (InputItems[0] as EItem).Properties.Value;
                    }
                    catch (Exception e) //Calculation of source FAILED/ALARM
                    {
                        temp2.Value = e.Message;
                        c = null;
                    }
                }
                isDataValid = true;

                if (!IsCalcDataValid && c == null && temp == null)
                {
                    Debugging.LogTrace.WriteError("14112606 - Could not calculate " + this.UserFriendlyName + ". The result failed");
                    iFinalQuality = (uint)Opc.Da.Quality.Bad.QualityBits;
                    if (_State != ItemState.Fail)
                        State = ItemState.Fail;

                    temp2.DataType = this.Properties.DataType;
                    isDataValid = false;
                    base.SetProperties(temp2);
                }
                else
                {
                    // temp is null here only when the single HDA input without aggregate skipped
                    // reading the value; then the ItemValue-type cases and the default take the
                    // input's raw value.
                    if (temp == null) //INCLUDES THE CALCULATION CASE - THIS IS NOT A BRIDGE
                    {
                        string value = null;

                        if (!IsCalcDataValid)
                        {
                            value = c.StrValue;
                        }
                        if (bSetFirstValue)
                        {
                            value = StartValue;
                            bSetFirstValue = false; //Go back to the original calculation
                        }

                        try
                        {
                            // Dispatches on the lower-cased type name, so typeof(Int32) matches
                            // "int32"; for int32, uint32, int16 and single, "true" and "false"
                            // become 1 and 0.
                            switch (Properties.DataType.Name.ToLower())
                            {
                                case "datetime":
                                    {
                                        // NaN means the operand is text and is parsed as a date;
                                        // otherwise the number is taken as a tick count.
                                        if (double.IsNaN(c.NumValue))
                                            result = DateTime.Parse(c.StrValue);
                                        else
                                            result = new DateTime((long)c.NumValue);

                                        break;
                                    }
                                case "byte":
                                    {
                                        result = Convert.ToByte(c.StrValue);
                                        break;
                                    }
                                case "sbyte":
                                    {
                                        result = Convert.ToSByte(value);
                                        break;
                                    }
                                case "int32":
                                    {
                                        if (value.ToLower() == "true" || value.ToLower() == "false")
                                            result = Convert.ToInt32(Convert.ToBoolean(value));
                                        else
                                            result = Convert.ToInt32(value);
                                        break;
                                    }
                                case "uint32":
                                    {
                                        if (value.ToLower() == "true" || value.ToLower() == "false")
                                            result = Convert.ToUInt32(Convert.ToBoolean(value));
                                        else
                                            result = Convert.ToUInt32(value);
                                        break;
                                    }
                                case "int16":
                                    {
                                        if (value.ToLower() == "true" || value.ToLower() == "false")
                                            result = Convert.ToInt16(Convert.ToBoolean(value));
                                        else
                                        {

                                            result = Convert.ToInt16(value);
                                        }
                                        break;
                                    }
                                case "uint16":
                                    {
                                        result = Convert.ToUInt16(value);
                                        break;
                                    }
                                case "int64":
                                    {
                                        result = Convert.ToInt64(value);
                                        break;
                                    }
                                case "uint64":
                                    {
                                        result = Convert.ToUInt64(value);
                                        break;
                                    }
                                case "single":
                                    {
                                        if (value.ToLower() == "true" || value.ToLower() == "false")
                                            result = Convert.ToSingle(Convert.ToBoolean(value));
                                        else
                                            result = Convert.ToSingle(value);
                                        break;
                                    }
                                case "double":
                                    {
                                        result = Convert.ToDouble(value);
                                        break;
                                    }
                                case "char":
                                    {
                                        result = Convert.ToBoolean(value);
                                        break;
                                    }
                                case "boolean":
                                    {
                                        if (c.IsNumeric)
                                            result = Convert.ToBoolean(c.NumValue);
                                        else
                                            result = Convert.ToBoolean(value);
                                        break;
                                    }
                                case "object":
                                    {
                                        result = Convert.ChangeType(value, typeof(object));
                                        break;
                                    }
                                case "eventnotification":
                                    {
                                        result = value.ToString();
                                        break;
                                    }
                                case "string":
                                    {
                                        result = value.ToString();
                                        break;
                                    }
                                case "decimal":
                                    {
                                        result = Convert.ToDecimal(value);
                                        break;
                                    }
                                case "itemvaluecollection":
                                case "itemvalue":
                                case "itemupdate":
                                    {
                                        if (IsCalcDataValid)
                                            result = (InputItems[0] as EItem).Properties.Value;
                                        break;
                                    }
                                default:
                                    {
                                        // not converting the value changes its type, causing it go back to string
                                        result = (InputItems[0] as EItem).Properties.Value;
                                        break;
                                    }
                            }
                        }
                        catch (Exception e)
                        {
                            temp2.Value = "[Failed, Couldn't convert to \"" + this.Properties.DataType?.ToString() + "\"]";
                            Debugging.LogTrace.WriteError("Could not calculate " + this.UserFriendlyName + ". The result failed because " + e.Message + " value: " + value + " datatype: " + this.Properties.DataType.Name);
                            temp2.SetQuality((uint)Opc.Da.Quality.Bad.QualityBits);
                            temp2.DataType = this.Properties.DataType;
                            isDataValid = false;
                            base.SetProperties(temp2);
                        }
                    }
                    else
                    {
                        result= temp; 
                    }
                    // A valid result is published with the first input's timestamp and update rate
                    // and with the result's runtime type.
                    try
                    {
                        if (isDataValid)
                        {
                            temp = result;
                            temp2.SourceTimestamp = (InputItems[0] as EItem).Properties.SourceTimestamp;

                            if (result != null)
                                temp2.DataType = temp.GetType();
                            temp2.Value = result;
                            temp2.SetQuality(iFinalQuality);
                            temp2.UpdateRate = (InputItems[0] as EItem).Properties.UpdateRate;
                            base.SetProperties(temp2);
                        }
                        else
                            temp= null;
                    }
                    catch (Exception)
                    {
                        if (_Status != eBridgeStatus.GoodBad)
                            BridgeStatus = eBridgeStatus.GoodBad;
                    }
                }
            }
            else //?bad quality
            {
                temp = null;
            }

            return temp;
        }

        /// <summary>
        /// Mirrors the destination's value, quality, result ID, timestamp and update rate into this
        /// item while keeping its own data type; DestinationItem must be set.
        /// </summary>
        public void BridgeDestinationUpdate()
        {
            ItemProperties temp2 = new ItemProperties();

            temp2.DataType = this.Properties.DataType;
            temp2.SetQuality(DestinationItem.Properties.GetQuality());
            temp2.ResultID = DestinationItem.Properties.ResultID;
            temp2.SourceTimestamp = DestinationItem.Properties.SourceTimestamp;
            temp2.UpdateRate = DestinationItem.Properties.UpdateRate;
            temp2.Value = DestinationItem.Properties.Value;

            CheckStatus();

            base.SetProperties(temp2);
        }

        /// <summary>
        /// Works out the quality to publish into iFinalQuality and reports whether the calculation
        /// may run. The loop tests each input's quality, so it returns true with no inputs and
        /// otherwise only when every input is good.
        /// </summary>
        public bool CheckQuality(ref uint iFinalQuality)
        {
            uint testquality = 0;

            bool retbool = true;
            foreach (EItem item in InputItems.Where(t => t is EItem))
            {
                testquality = item.Properties.GetQuality();
                if ((uint)item.Properties.GetQualityDescription() != (uint)ItemProperties.QualityDescription.Good)
                {
                    retbool = false;
                    break;
                }
                retbool = true;
            }

            // No inputs give good; an EItem first input whose tested quality differs from the
            // current one gives that tested quality; a server first input gives good; otherwise
            // the current quality is kept.
            if (InputItems.Count() == 0)
                iFinalQuality = (uint)Opc.Da.qualityBits.good;
            else if (testquality != this.Properties.GetQuality() && InputItems[0] is EItem) //when this is done for bad values... REFRESHING
            {
                iFinalQuality = testquality;
            }
            else if (InputItems[0] is EServer)
                iFinalQuality = (uint)Opc.Da.qualityBits.good;
            else
            {
                iFinalQuality = this.Properties.GetQuality();
            }
            return retbool;
        }

        /// <summary>
        /// Derives BridgeState from server states and BridgeStatus from item qualities when a
        /// destination exists, or the item's own State when none does; returns false only on the
        /// call that moves the state to BothDisconnected.
        /// </summary>
        public bool CheckStatus() //Another source of filling history
        {
            //Check Source Server
            //Check Input Items
            //Check Destination Server
            //Check Destination Item

            bool InputFail = true;
            bool retVal = true;
            bool SourceItemStatus = true, SourceItemQuality = true, DestinationItemQuality = true;

            // Each EItem input can clear the server flag, the item status (inactive, failed or a
            // non-S_OK result) and the quality flag independently.
            foreach (EItem item in InputItems.Where(t => t is EItem))
            {
                if (item.Server.State != EServer.ServerState.Asynchronous && item.Server.State != EServer.ServerState.Synchronous)
                {
                    InputFail = false;
                }
                if (!item.Active || item.State == ItemState.Fail)
                {
                    SourceItemStatus = false;
                }
                else if (item.Properties.ResultID != Opc.ResultID.S_OK)
                {
                    SourceItemStatus = false;
                }
                if ((uint)item.Properties.GetQualityDescription() != (uint)ItemProperties.QualityDescription.Good)
                {
                    SourceItemQuality = false;
                }
            }
            // Without inputs the item's own activity, result and quality stand in for the source.
            if (InputItems.Count() == 0)
            {
                if (!Active || State == ItemState.Fail)
                {
                    SourceItemStatus = false;
                }
                else if (Properties.ResultID != Opc.ResultID.S_OK)
                {
                    SourceItemStatus = false;
                }
                if ((uint)this.Properties.GetQualityDescription() != (uint)ItemProperties.QualityDescription.Good)
                {
                    SourceItemQuality = false;
                }
            }

            if (DestinationItem != null)
            {
                if ((uint)DestinationItem.Properties.GetQualityDescription() != (uint)ItemProperties.QualityDescription.Good)
                {
                    DestinationItemQuality = false;
                }

                bool DestinationServerStatus = true;
                // A destination without a server counts as connected.
                if (DestinationItem.Server != null && DestinationItem.Server.State != EServer.ServerState.Asynchronous && DestinationItem.Server.State != EServer.ServerState.Synchronous) //not asynchronous
                {
                    DestinationServerStatus = false;
                }

                // InputFail true with the destination connected gives BothConnected, false with it
                // connected gives SourceDisconnected, and so on; each assignment is skipped when
                // the state already holds.
                if (InputFail && DestinationServerStatus && _WriteState != eBridgeState.BothConnected)
                    BridgeState = eBridgeState.BothConnected;
                else if (!InputFail && DestinationServerStatus && _WriteState != eBridgeState.SourceDisconnected)
                    BridgeState = eBridgeState.SourceDisconnected;
                else if (InputFail && !DestinationServerStatus && _WriteState != eBridgeState.DestinationDisconnected)
                    BridgeState = eBridgeState.DestinationDisconnected;
                else if (!InputFail && !DestinationServerStatus && _WriteState != eBridgeState.BothDisconnected)
                {
                    BridgeState = eBridgeState.BothDisconnected;
                    retVal = false;
                }

                // The same table for quality: source and destination good gives GoodGood, source
                // good and destination bad gives GoodBad, and so on.
                if (SourceItemQuality && DestinationItemQuality && _Status != eBridgeStatus.GoodGood)
                    BridgeStatus = eBridgeStatus.GoodGood;
                else if (SourceItemQuality && !DestinationItemQuality && _Status != eBridgeStatus.GoodBad)
                    BridgeStatus = eBridgeStatus.GoodBad;
                else if (!SourceItemQuality && DestinationItemQuality && _Status != eBridgeStatus.BadGood)
                {
                    BridgeStatus = eBridgeStatus.BadGood;
                }
                else if (!SourceItemQuality && !DestinationItemQuality && _Status != eBridgeStatus.BadBad)
                    BridgeStatus = eBridgeStatus.BadBad;
            }
            else //No destination item
            {
                // Without a destination the item fails when an input server is down or an input
                // item is bad, and becomes Asynchronous only when both checks pass.
                if (!InputFail && _State != ItemState.Fail)
                    State = ItemState.Fail;
                else if (!SourceItemStatus && _State != ItemState.Fail)
                    State = ItemState.Fail;
                else if (SourceItemStatus && InputFail && _State != ItemState.Asynchronous)
                    State = ItemState.Asynchronous;
            }
            return retVal;
        }

        /// <summary>
        /// Sets the item Disconnected and returns false when servers are not connected; when the
        /// destination has a server, its state alone decides, replacing the result from the inputs.
        /// </summary>
        public bool CheckState()
        {
            bool Status = true, Status2 = true;
            foreach (EItem InItem in InputItems.Where(t => t is EItem))
            {
                if (InItem.Server.State != EServer.ServerState.Asynchronous && InItem.Server.State != EServer.ServerState.Synchronous)
                {
                    Status = false;
                }
            }
            if (DestinationItem?.Server != null)
            {
                if (DestinationItem.Server.State != EServer.ServerState.Asynchronous && DestinationItem.Server.State != EServer.ServerState.Synchronous) //not asynchronous
                    Status = false;
                else
                    Status = true;
            }
            if (!Status)
            {
                Status2 = false;
                State = ItemState.Disconnected;
            }
            else
                Status2 = true;
            return Status2;
        }

        /// <summary>
        /// Wraps each calculator token in parentheses and concatenates them, so three tokens give
        /// "(a)(b)(c)"; requires a built calculator.
        /// </summary>
        public string GetEquation()
        {
            string equation = "";
            foreach (RpnParser.RpnElement token in _Calc.Tokens)
            {
                equation += "(" + token.ToString() + ")";
            }
            return equation;
        }
        /// <summary>
        /// Shared by Calculate and CalculateNew so two evaluations of one item never overlap.
        /// </summary>
        object oLock = new object();
        double[] assignTo = new double[26];

        /// <summary>
        /// Alias always follows the new name, and the browse path changes only when one is given;
        /// DirectoryPath keeps its old last entry.
        /// </summary>
        public void UpdateName(string name, string browsepath = null)
        {
            UserFriendlyName = name;
            Alias = UserFriendlyName;
            if (browsepath != null)
                BrowsePath = browsepath;
        }
        #endregion

        /// <summary>
        /// Splits on commas without trimming and matches case-sensitively, so "A, B" yields "A" and
        /// " B", and " B" is dropped unless that exact text is a known alias.
        /// </summary>
        public static List<string> GetAliasesFromInputItems(string inputitemstring, List<string> knownaliases)
        {
            //inputitems are in the format "Alias, Alias, Alias"
            List<string> aliases = new List<string>();
            string[] templist = inputitemstring.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string alias in templist)
            {
                if (knownaliases.Contains(alias))
                {
                    aliases.Add(alias);
                }
            }

            return aliases;
        }

        /// <summary>
        /// Copies each enabled member whose value changed into the snapshot and returns true if at
        /// least one was updated, so callers can skip redrawing unchanged items.
        /// </summary>
        public bool PopulateItemInformation()
        {
            bool retval = false;
            // Only the first input, and only when it is an EItem, supplies the source columns.
            EItem sourceitem = InputItems.FirstOrDefault() as EItem;

            if (sourceitem != null)
            {
                if (CurrentItemInformation.EnabledMembers.SourceValue && (CurrentItemInformation.SourceValue != sourceitem.Properties.GetValueAsString()))
                {
                    CurrentItemInformation.SourceValue = sourceitem.Properties.GetValueAsString();
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.SourceTimeStamp && (CurrentItemInformation.SourceTimeStamp != (sourceitem.Properties.SourceTimestamp).ToLocalTime().ToLongTimeString()))
                {
                    CurrentItemInformation.SourceTimeStamp = (sourceitem.Properties.SourceTimestamp).ToLocalTime().ToLongTimeString();
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.SourceQuality && (CurrentItemInformation.SourceQuality != sourceitem.Properties.GetQuality().ToString()))
                {
                    CurrentItemInformation.SourceQuality = sourceitem.Properties.UseStatusCode ? sourceitem.Properties.StatusCode.ToString() : CommonInterfaces.Utilities.GetStatusCodeString(sourceitem.Properties.GetQuality().ToString());
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.SourceDatatype && (CurrentItemInformation.SourceDatatype != sourceitem.Properties.DataType?.ToString()))
                {
                    CurrentItemInformation.SourceDatatype = sourceitem.Properties.DataType?.ToString();
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.SourceServerAlias && (CurrentItemInformation.SourceServerAlias != sourceitem.Server.Alias))
                {
                    CurrentItemInformation.SourceServerAlias = sourceitem.Server.Alias;
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.SourceComputer && (CurrentItemInformation.SourceComputer != sourceitem.Server.Computer.BrowsePath))
                {
                    CurrentItemInformation.SourceComputer = sourceitem.Server.Computer.BrowsePath;
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.SourceServer && (CurrentItemInformation.SourceServer != sourceitem.Server.UserFriendlyName))
                {
                    CurrentItemInformation.SourceServer = sourceitem.Server.UserFriendlyName;
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.SourceServerProgID && (CurrentItemInformation.SourceServerProgID != sourceitem.Server.GetProgIDIdentifier()))
                {
                    CurrentItemInformation.SourceServerProgID = sourceitem.Server.GetProgIDIdentifier();
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.SourceName && (CurrentItemInformation.SourceName != sourceitem.GetOriginalName))
                {
                    CurrentItemInformation.SourceName = sourceitem.GetOriginalName;
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.SourceItemID && (CurrentItemInformation.SourceItemID != sourceitem.GetItemIdentifier()))
                {
                    CurrentItemInformation.SourceItemID = sourceitem.GetItemIdentifier();
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.SourceAlias && (CurrentItemInformation.SourceAlias != sourceitem.Alias))
                {
                    CurrentItemInformation.SourceAlias = sourceitem.Alias;
                    retval = true;
                }
            }

            if (DestinationItem != null)
            {
                if (CurrentItemInformation.EnabledMembers.DestinationValue && (CurrentItemInformation.DestinationValue != DestinationItem.Properties.GetValueAsString()))
                {
                    CurrentItemInformation.DestinationValue = DestinationItem.Properties.GetValueAsString();
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.DestinationTimeStamp && (CurrentItemInformation.DestinationTimeStamp != (DestinationItem.Properties.SourceTimestamp).ToLocalTime().ToLongTimeString()))
                {
                    CurrentItemInformation.DestinationTimeStamp = (DestinationItem.Properties.SourceTimestamp).ToLocalTime().ToLongTimeString();
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.DestinationQuality && (CurrentItemInformation.DestinationQuality != DestinationItem.Properties.GetQuality().ToString()))
                {
                    CurrentItemInformation.DestinationQuality = DestinationItem.Properties.UseStatusCode ? DestinationItem.Properties.StatusCode.ToString() : CommonInterfaces.Utilities.GetStatusCodeString(DestinationItem.Properties.GetQuality().ToString());
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.DestinationDatatype && (CurrentItemInformation.DestinationDatatype != DestinationItem.Properties.DataType?.ToString()))
                {
                    CurrentItemInformation.DestinationDatatype = DestinationItem.Properties.DataType?.ToString();
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.DestinationServerAlias && (CurrentItemInformation.DestinationServerAlias != DestinationItem.Server.Alias))
                {
                    CurrentItemInformation.DestinationServerAlias = DestinationItem.Server.Alias;
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.DestinationComputer && (CurrentItemInformation.DestinationComputer != DestinationItem.Server.Computer.BrowsePath))
                {
                    CurrentItemInformation.DestinationComputer = DestinationItem.Server.Computer.BrowsePath;
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.DestinationServer && (CurrentItemInformation.DestinationServer != DestinationItem.Server.GetProgIDIdentifier()))
                {
                    CurrentItemInformation.DestinationServer = DestinationItem.Server.GetProgIDIdentifier();
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.DestinationServerProgID && (CurrentItemInformation.DestinationServerProgID != DestinationItem.Server.GetProgIDIdentifier()))
                {
                    CurrentItemInformation.DestinationServerProgID = DestinationItem.Server.GetProgIDIdentifier();
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.DestinationName && (CurrentItemInformation.DestinationName != DestinationItem.GetOriginalName))
                {
                    CurrentItemInformation.DestinationName = DestinationItem.GetOriginalName;
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.DestinationItemID && (CurrentItemInformation.DestinationItemID != DestinationItem.GetItemIdentifier()))
                {
                    CurrentItemInformation.DestinationItemID = DestinationItem.GetItemIdentifier();
                    retval = true;
                }
                if (CurrentItemInformation.EnabledMembers.DestinationAlias && (CurrentItemInformation.DestinationAlias != DestinationItem.Alias))
                {
                    CurrentItemInformation.DestinationAlias = DestinationItem.Alias;
                    retval = true;
                }
            }

            // Uses the cached enum text so repeated refreshes compare strings without new
            // allocations.
            if (CurrentItemInformation.EnabledMembers.BridgeStatus && (CurrentItemInformation.BridgeStatus != BridgeStatus.ToStringCached()))
            {
                CurrentItemInformation.BridgeStatus = BridgeStatus.ToStringCached();
                retval = true;
            }
            if (CurrentItemInformation.EnabledMembers.BridgeState && (CurrentItemInformation.BridgeState != BridgeState.ToStringCached()))
            {
                CurrentItemInformation.BridgeState = BridgeState.ToStringCached();
                retval = true;
            }
            if (CurrentItemInformation.EnabledMembers.UpdateRate && (CurrentItemInformation.UpdateRate != Properties.UpdateRate))
            {
                CurrentItemInformation.UpdateRate = Properties.UpdateRate;
                retval = true;
            }
            if (CurrentItemInformation.EnabledMembers.CalculationValue && (CurrentItemInformation.CalculationValue != Properties.GetValueAsString()))
            {
                CurrentItemInformation.CalculationValue = Properties.GetValueAsString();
                retval = true;
            }
            if (CurrentItemInformation.EnabledMembers.CalculationDataType && (CurrentItemInformation.CalculationDataType != Properties.Value?.GetType().ToString()))
            {
                CurrentItemInformation.CalculationDataType = Properties.Value?.GetType().ToString();
                retval = true;
            }

            if (CurrentItemInformation.EnabledMembers.CalculationQuality && (CurrentItemInformation.CalculationQuality != this.Properties.GetQuality().ToString()))
            {
                CurrentItemInformation.CalculationQuality = Properties.GetQuality().ToString();
                retval = true;
            }
            if (CurrentItemInformation.EnabledMembers.Enabled && (CurrentItemInformation.Enabled != Enabled))
            {
                CurrentItemInformation.Enabled = Enabled;
                retval = true;
            }
            if (CurrentItemInformation.EnabledMembers.Paused && (CurrentItemInformation.Paused != Paused))
            {
                CurrentItemInformation.Paused = Paused;
                retval = true;
            }
            return retval;
        }


        #region Helpers

        /// <summary>
        /// True for both bridge types; the non-short-circuit | evaluates both comparisons, which is
        /// harmless here.
        /// </summary>
        public bool IsBridge
        {
            get { return this.ItemType == ExpressionType.BridgeNoCalculation | this.ItemType == ExpressionType.BridgeWithCalculation; }
        }


        public ExpressionType GetExpressionType()
        {
            return GetExpressionType(this);
        }
        /// <summary>
        /// Classifies an item: an empty expression is a plain bridge with a destination, otherwise
        /// a calculation without inputs; a parsed expression is checked for Alias, then timer
        /// needs, then input counts.
        /// </summary>
        public static ExpressionType GetExpressionType(EVirtualItem virtualitem)
        {
            // InputItems are counted with duplicates when present; otherwise distinct aliases are
            // counted, so aliases A, A, B give 2.
            int InputItemCount = virtualitem.InputItems.Distinct().Count() > 0 ? virtualitem.InputItems.Count : virtualitem.InputAliases.Distinct().Count();
            bool HasDestination = virtualitem.DestinationItem != null || !string.IsNullOrEmpty(virtualitem.DestinationAlias);

            if (string.IsNullOrEmpty(virtualitem.OriginalExpression))
            {
                if (HasDestination)
                    return ExpressionType.BridgeNoCalculation;
                else
                    return ExpressionType.CalculationWithNoInputs;
            }
            else
            {
                var tokens = RpnParser.Parser.ParseExpression(new RpnParser.MathParser(), virtualitem.OriginalExpression, new List<string>());
                // Two tokens containing an Alias function are the single-reference form the
                // bridge-only constructor builds.
                if (tokens?.Count == 2)
                {
                    var tempfunction = tokens.FirstOrDefault(t => t.ElementType == RpnParser.ElementType.Function) as RpnParser.RpnFunction;
                    if (tempfunction?.Name == "Alias")
                    {
                        return ExpressionType.BridgeNoCalculation;
                    }
                }
                // Several InputItems already require a timer, so CalculationWithMultipleInputs is
                // reached only through alias counts; one input without a destination throws
                // NotImplementedException.
                if (RequiresCalculationTimer(tokens, virtualitem))
                {
                    return ExpressionType.CalculationWithTimer;
                }
                else if (HasDestination && InputItemCount == 1)
                    return ExpressionType.BridgeWithCalculation;
                else if (InputItemCount == 0)
                    return ExpressionType.CalculationWithNoInputs;
                else if (InputItemCount > 1)
                    return ExpressionType.CalculationWithMultipleInputs;
                else
                {
                    Debugging.LogTrace.WriteError("Calculation type not recognized: " + virtualitem.OriginalExpression);
                    throw new NotImplementedException("Calculation type not recognized: " + virtualitem.OriginalExpression);
                }
            }
        }

        /// <summary>
        /// Returns Alarm when any Alarm function appears, and CalculationWithNoInputs for every
        /// other formula.
        /// </summary>
        public static ExpressionType GetExpressionType(string formula)
        {
            var tokens = RpnParser.Parser.ParseExpression(new RpnParser.MathParser(), formula, new List<string>());
            if (tokens.Exists(t => t.ElementType == RpnParser.ElementType.Function && (t as RpnParser.RpnFunction).Name == "Alarm"))
            {
                return ExpressionType.Alarm;
            }
            else
            {
                return ExpressionType.CalculationWithNoInputs;
            }
        }

        /// <summary>
        /// A timer is needed when any input is not an EItem, when there is more than one input, or
        /// when the expression uses a function whose value changes without an input update, matched
        /// case-insensitively.
        /// </summary>
        private static bool RequiresCalculationTimer(List<RpnParser.RpnElement> tokens, EVirtualItem item)
        {
            return
                !item.InputItems.All(r => r is EItem) ||
                item.InputItems.Count > 1 ||
                tokens.Any(
                t =>
                {
                    var funcToken = t as RpnParser.RpnFunction;
                    if (funcToken == null)
                        return false;

                    switch (funcToken.Name.ToLower())
                    {
                        case "valuechanged":
                        case "average":
                        case "time":
                        case "ramp":
                        case "quality":
                        case "user":
                        case "random":
                        case "randomdb":
                            return true;
                        default:
                            return false;
                    }
                });
        }

        /// <summary>
        /// Collects the arguments of Item, Alias and Calc functions, taking the only argument or
        /// the second of two, and removes duplicates; a null expression gives an empty list.
        /// </summary>
        public static List<string> ReturnItemIDsFromExpression(string expression)
        {
            var returnList = new List<string>();

            if (expression == null)
                return returnList;
            var itemsFromMatch = RpnParser.Parser.ParseExpression(new RpnParser.MathParser(), expression, new List<string>())
                .Where(t => t.ElementType == RpnParser.ElementType.Function && (((t as RpnParser.RpnFunction).Name == "Item") || ((t as RpnParser.RpnFunction).Name == "Alias") || ((t as RpnParser.RpnFunction).Name == "Calc")));
            foreach (RpnParser.RpnElement element in itemsFromMatch)
            {
                var function_element = (RpnParser.RpnFunction)element;
                if (function_element.Args.Count == 1)
                {
                    string item = (RpnParser.RpnElement)function_element.Args.FirstOrDefault() is null ? null : ((RpnParser.RpnElement)function_element.Args.FirstOrDefault())?.StrValue;
                    returnList.Add(item);
                }
                else if (function_element.Args.Count == 2)
                {
                    string item = ((RpnParser.RpnElement)function_element.Args[1]).StrValue;
                    returnList.Add(item);
                }
            }
            return returnList.Distinct().ToList();
        }

        /// <summary>
        /// Aliases and item IDs come from the same function arguments, so the two lookups share one
        /// implementation.
        /// </summary>
        public static List<string> ReturnAliasesFromExpression(string expression)
        {
            return ReturnItemIDsFromExpression(expression);
        }
        #endregion
        #region IXmlSerializeable

        /// <summary>
        /// Recursively turns tree nodes into XML elements: Computer nodes carry the text as a Name
        /// attribute, leaves hold their text as content, and any error is shown in a dialog with
        /// the elements built so far returned.
        /// </summary>
        static List<XElement> CreateXmlElement(TreeNodeCollection treeViewNodes)
        {
            List<XElement> elementlist = new List<XElement>();
            try
            {
                foreach (TreeNode tn in treeViewNodes)
                {
                    XElement element;
                    if (tn.Name == "Computer")
                        element = new XElement(tn.Name, new XAttribute("Name", tn.Text));
                    else
                        element = new XElement(tn.Name, tn.Text);

                    if (tn.Nodes.Count == 0)
                        element.Value = tn.Text;
                    else
                        element.Add(CreateXmlElement(tn.Nodes));


                    elementlist.Add(element);
                }
            }
            catch (Exception err)
            {
                CustomMessageBox.CustomShowDialog(err.Message);
            }
            return elementlist;
        }

        /// <summary>
        /// Returning null is the usual IXmlSerializable answer when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Restores the configuration from attributes; Writeable, UpdateRate, Paused and Enabled
        /// must be present, since parsing a missing one throws, and inputs are known only as
        /// aliases until they are resolved.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            UserFriendlyName = reader.GetAttribute("Name");
            if (!string.IsNullOrEmpty(reader.GetAttribute("Alias"))) Alias = reader.GetAttribute("Alias");
            else Alias = UserFriendlyName;

            BrowsePath = reader.GetAttribute("ID");

            Properties = new ItemProperties();

            // Non-throwing, case-insensitive lookup; a name like System.Int32 resolves, while
            // types from other assemblies need the explicit cases below.
            Properties.DataType = Type.GetType(reader.GetAttribute("DataType"), false, true);
            if (Properties.DataType == null)
            {
                String tempcheck = reader.GetAttribute("DataType");
                switch (tempcheck)
                {
                    case "Opc.Ae.EventNotification":
                        Properties.DataType = typeof(Opc.Ae.EventNotification);
                        break;
                    case "Opc.Ua.ConditionState":
                        Properties.DataType = typeof(Opc.Ua.ConditionState);
                        break;
                    default:
                        LogTrace.WriteError("24040201 - Unknown datatype referenced for Calculation Item");
                        // An unresolved data type aborts loading this item with an
                        // ExternalException carrying the logged code.
                        throw new System.Runtime.InteropServices.ExternalException("24040201");
                }
            }

            this.Properties.Writeable = Boolean.Parse(reader.GetAttribute("Writeable"));
            this.Properties.UpdateRate = Int32.Parse(reader.GetAttribute("UpdateRate"));
            DestinationAlias = reader.GetAttribute("Output");

            OriginalExpression = reader.GetAttribute("Input");
            // Input aliases are derived from the expression, because the inputs themselves are not
            // stored.
            List<string> tempa = ReturnAliasesFromExpression(OriginalExpression);
            InputAliases.AddRange(tempa);

            Paused = Boolean.Parse(reader.GetAttribute("Paused"));
            Enabled = Boolean.Parse(reader.GetAttribute("Enabled"));
            if (!string.IsNullOrEmpty(reader.GetAttribute("DataDirection")))
                DataDirection = (Direction)Enum.Parse(DataDirection.GetType(), reader.GetAttribute("DataDirection"));
            else
                DataDirection = Direction.NA;
            if (!string.IsNullOrEmpty(reader.GetAttribute("BidrectionalID")))
                BidrectionalID = reader.GetAttribute("BidrectionalID");
            if (!string.IsNullOrEmpty(reader.GetAttribute("Max")))
            {
                WriteLimit.MaxSet = true;
                WriteLimit.Max = Int32.Parse(reader.GetAttribute("Max"));
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("Min")))
            {
                WriteLimit.MinSet = true;
                WriteLimit.Min = Int32.Parse(reader.GetAttribute("Min"));
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("StartValue")))
            {
                StartValue = reader.GetAttribute("StartValue");
                var tempstartvalue = StartValue;
                // The type's TypeConverter turns the text into a value, so DataType Int32 with
                // StartValue "5" stores 5 with good quality and the current UTC time.
                var datatypeconvert = System.ComponentModel.TypeDescriptor.GetConverter(Properties.DataType);
                try
                {
                    StartValue = tempstartvalue;
                    // This type name as start value skips conversion and leaves the value unset
                    // while StartValue keeps the text.
                    if (tempstartvalue != "Resources.EItem+UnknownType")
                    { 
                        object originalvalue = datatypeconvert.ConvertFromString(tempstartvalue);
                        Properties.Value = originalvalue;
                        Properties.SourceTimestamp = DateTime.UtcNow;
                        Properties.UseStatusCode = true;
                        Properties.SetQuality(StatusCodes.Good);
                    }
                }
                catch (NotSupportedException e)
                {
                    Debugging.LogTrace.WriteError(
                        $"The conversion failed for value: {tempstartvalue} to type {Properties.DataType?.ToString()}.");
                    Debugging.LogTrace.WriteError(
                        $"Error message: {e.Message}.");
                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteError(e);
                }
            }
            else
            {
                try
                {
                    // Without a start value, value types get their default, such as 0 or false,
                    // with StartValue set to its text, and reference types get null; both are
                    // marked good.
                    if (Properties.DataType.IsValueType)
                    {
                        try
                        { 
                            Properties.Value = Activator.CreateInstance(Properties.DataType);
                            StartValue = Properties.GetValueAsString();
                            Properties.SourceTimestamp = DateTime.UtcNow;
                            Properties.UseStatusCode = true;
                            Properties.SetQuality(StatusCodes.Good);
                        }
                        catch (NotSupportedException e)
                        {
                            Debugging.LogTrace.WriteError(
                                $"The conversion failed for value: {StartValue} to type {Properties.DataType?.ToString()}.");
                            Debugging.LogTrace.WriteError(
                                $"Error message: {e.Message}.");
                        }
                    }
                    else //String types
                    {
                        Properties.Value = null;
                        Properties.SourceTimestamp = DateTime.UtcNow;
                        Properties.UseStatusCode = true;
                        Properties.SetQuality(StatusCodes.Good);
                    }
                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteError(e);
                    Properties.Value = null;
                    Properties.SourceTimestamp = DateTime.UtcNow;
                    Properties.UseStatusCode = true;
                    Properties.SetQuality(StatusCodes.Good);
                }
            }

            // Built after OriginalExpression is loaded; InputItems is still empty at this point.
            InitializeCalculator();

            // ReadToDescendant moves into the WatchDog element, the subtree is deserialized, and
            // Read plus MoveToContent then advance the outer reader past it.
            if (reader.ReadToDescendant(typeof(WatchDog).Name))
            {
                XmlReader innerreader = reader.ReadSubtree();
                XmlSerializer serializer = new XmlSerializer(typeof(WatchDog));
                Watchdog = serializer.Deserialize(innerreader) as WatchDog;

                reader.Read();
                reader.MoveToContent();
            }

            // Classified only after the expression and aliases are loaded, since the alias count
            // decides the type.
            ItemType = GetExpressionType();

            EnableOnAdd = true;
            _State = ItemState.Disconnected;
            this.BridgeState = eBridgeState.BothDisconnected;
            this.BridgeStatus = eBridgeStatus.BadBad;
        }

        /// <summary>
        /// Writes the attributes ReadXml expects, including the always-required Writeable,
        /// UpdateRate, Paused and Enabled; the data type is written by full name for Type.GetType
        /// to resolve on load.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", this.GetOriginalName);
            writer.WriteAttributeString("ID", this.BrowsePath);
            writer.WriteAttributeString("DataType", Properties.DataType?.ToString());
            writer.WriteAttributeString("Writeable", Properties.Writeable ? "True" : "False");
            writer.WriteAttributeString("Paused", Paused ? "True" : "False");
            writer.WriteAttributeString("Enabled", Enabled ? "True" : "False");
            writer.WriteAttributeString("DataDirection", DataDirection.ToString());
            if (!string.IsNullOrEmpty(BidrectionalID))
                writer.WriteAttributeString("BidrectionalID", BidrectionalID);
            writer.WriteAttributeString("Input", OriginalExpression);

            // Output is written only when a destination item exists, so a DestinationAlias loaded
            // from a file is not written back until the destination is set.
            if (DestinationItem != null)
                writer.WriteAttributeString("Output", DestinationItem.Alias);

            writer.WriteAttributeString("UpdateRate", this.Properties.UpdateRate.ToString());

            if (!string.IsNullOrEmpty(StartValue)) writer.WriteAttributeString("StartValue", StartValue);
            // Max and Min are each written only when that bound is set.
            if (WriteLimit.MaxSet)
            {
                writer.WriteAttributeString("Max", WriteLimit.Max.ToString());
            }
            if (WriteLimit.MinSet)
            {
                writer.WriteAttributeString("Min", WriteLimit.Min.ToString());
            }

            // Watchdog must not be null here; it is written as a child element only when
            // configured, matching ReadXml's optional WatchDog descendant.
            if (Watchdog.Configured)
            {
                XmlSerializer serializer = new XmlSerializer(Watchdog.GetType());
                serializer.Serialize(writer, Watchdog);
            }
        }
        #endregion
    }
}
