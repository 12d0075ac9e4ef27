// Stand-in for the OPC Classic .NET API (OpcNetApi.dll), namespace Opc.Da: the Data Access data types (quality,
// items, values, results, properties, browse elements and filters, server status, subscription state) with only the
// members the project calls. Values are real and compare as the callers expect.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Opc.Da
{
    /// <summary>The quality bits of a value (OPC DA quality codes).</summary>
    public enum qualityBits
    {
        good = 0x000000C0,
        goodLocalOverride = 0x000000D8,
        bad = 0x00000000,
        badConfigurationError = 0x00000004,
        badNotConnected = 0x00000008,
        badDeviceFailure = 0x0000000c,
        badSensorFailure = 0x00000010,
        badLastKnownValue = 0x00000014,
        badCommFailure = 0x00000018,
        badOutOfService = 0x0000001C,
        badWaitingForInitialData = 0x00000020,
        uncertain = 0x00000040,
        uncertainLastUsableValue = 0x00000044,
        uncertainSensorNotAccurate = 0x00000050,
        uncertainEUExceeded = 0x00000054,
        uncertainSubNormal = 0x00000058
    }

    /// <summary>The limit bits of a value.</summary>
    public enum limitBits { none = 0x0, low = 0x1, high = 0x2, constant = 0x3 }

    /// <summary>The quality of a value: quality bits, limit bits and vendor bits packed as in a 16 bit OPC quality.</summary>
    [Serializable]
    public struct Quality
    {
        private qualityBits m_qualityBits;
        private limitBits m_limitBits;
        private byte m_vendorBits;

        public Quality(qualityBits quality) { m_qualityBits = quality; m_limitBits = limitBits.none; m_vendorBits = 0; }
        public Quality(short code) { m_qualityBits = 0; m_limitBits = 0; m_vendorBits = 0; SetCode(code); }

        public qualityBits QualityBits { get => m_qualityBits; set => m_qualityBits = value; }
        public limitBits LimitBits { get => m_limitBits; set => m_limitBits = value; }
        public byte VendorBits { get => m_vendorBits; set => m_vendorBits = value; }

        public short GetCode() => (short)(((int)m_qualityBits & 0xFC) | ((int)m_limitBits & 0x03) | (m_vendorBits << 8));

        public void SetCode(short code)
        {
            m_qualityBits = (qualityBits)(code & 0x00FC);
            m_limitBits = (limitBits)(code & 0x0003);
            m_vendorBits = (byte)((code & 0xFF00) >> 8);
        }

        public static readonly Quality Good = new Quality(qualityBits.good);
        public static readonly Quality Bad = new Quality(qualityBits.bad);

        public static bool operator ==(Quality a, Quality b) => a.Equals(b);
        public static bool operator !=(Quality a, Quality b) => !a.Equals(b);
        public override bool Equals(object target) => target is Quality q && q.GetCode() == GetCode();
        public override int GetHashCode() => GetCode();

        public override string ToString()
        {
            string text = m_qualityBits.ToString();
            if (m_limitBits != limitBits.none) text += "[" + m_limitBits + "]";
            if (m_vendorBits != 0) text += ":" + m_vendorBits;
            return text;
        }
    }

    /// <summary>Read and write access of an item.</summary>
    public enum accessRights { readable = 0x01, writable = 0x02, readWritable = 0x03 }

    /// <summary>The kind of engineering units of an item.</summary>
    public enum euType { noEnum = 1, analog = 2, enumerated = 3 }

    /// <summary>What a browse returns.</summary>
    public enum browseFilter { all, branch, item }

    /// <summary>The state of a server.</summary>
    public enum serverState { unknown, running, failed, noConfig, suspended, test, commFault }

    /// <summary>Which parts of a subscription state or item a modify call changes.</summary>
    [Flags]
    public enum StateMask
    {
        ItemName = 0x0001, ItemPath = 0x0002, ClientHandle = 0x0004, ServerHandle = 0x0008, Locale = 0x0010,
        KeepAlive = 0x0020, ReqType = 0x0040, MaxAge = 0x0080, UpdateRate = 0x0100, Active = 0x0200,
        Deadband = 0x0400, SamplingRate = 0x0800, EnableBuffering = 0x1000, Name = 0x2000, All = 0xFFFF
    }

    /// <summary>An item of a read or subscription, with its requested settings.</summary>
    [Serializable]
    public class Item : ItemIdentifier
    {
        public Item() { }
        public Item(ItemIdentifier item) : base(item) { }
        public Item(Item item) : base(item)
        {
            if (item != null)
            {
                ReqType = item.ReqType; MaxAge = item.MaxAge; MaxAgeSpecified = item.MaxAgeSpecified;
                Active = item.Active; ActiveSpecified = item.ActiveSpecified; Deadband = item.Deadband;
                DeadbandSpecified = item.DeadbandSpecified; SamplingRate = item.SamplingRate;
                SamplingRateSpecified = item.SamplingRateSpecified; EnableBuffering = item.EnableBuffering;
                EnableBufferingSpecified = item.EnableBufferingSpecified;
            }
        }

        public Type ReqType { get; set; }
        public int MaxAge { get; set; }
        public bool MaxAgeSpecified { get; set; }
        public bool Active { get; set; } = true;
        public bool ActiveSpecified { get; set; }
        public float Deadband { get; set; }
        public bool DeadbandSpecified { get; set; }
        public int SamplingRate { get; set; }
        public bool SamplingRateSpecified { get; set; }
        public bool EnableBuffering { get; set; }
        public bool EnableBufferingSpecified { get; set; }
    }

    /// <summary>An item added to a subscription with the result of adding it.</summary>
    [Serializable]
    public class ItemResult : Item, IResult
    {
        public ItemResult() { }
        public ItemResult(ItemIdentifier item) : base(item) { }
        public ItemResult(Item item) : base(item) { }
        public ItemResult(Item item, ResultID resultID) : base(item) { ResultID = resultID; }

        public ResultID ResultID { get; set; } = ResultID.S_OK;
        public string DiagnosticInfo { get; set; }
    }

    /// <summary>A value of an item with quality and timestamp.</summary>
    [Serializable]
    public class ItemValue : ItemIdentifier
    {
        public ItemValue() { }
        public ItemValue(string itemName) : base(itemName) { }
        public ItemValue(string itemPath, string itemName) : base(itemPath, itemName) { }
        public ItemValue(ItemIdentifier item) : base(item) { }
        public ItemValue(ItemValue item) : base(item)
        {
            if (item != null)
            {
                Value = item.Value; Quality = item.Quality; QualitySpecified = item.QualitySpecified;
                Timestamp = item.Timestamp; TimestampSpecified = item.TimestampSpecified;
            }
        }

        public object Value { get; set; }
        public Quality Quality { get; set; } = Quality.Bad;
        public bool QualitySpecified { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.MinValue;
        public bool TimestampSpecified { get; set; }
    }

    /// <summary>A value read from a server with the result code.</summary>
    [Serializable]
    public class ItemValueResult : ItemValue, IResult
    {
        public ItemValueResult() { }
        public ItemValueResult(ItemIdentifier item) : base(item) { }
        public ItemValueResult(ItemValue item) : base(item) { }
        public ItemValueResult(ItemValueResult item) : base(item) { if (item != null) { ResultID = item.ResultID; DiagnosticInfo = item.DiagnosticInfo; } }
        public ItemValueResult(string itemName, ResultID resultID) : base(itemName) { ResultID = resultID; }
        public ItemValueResult(string itemName, ResultID resultID, string diagnosticInfo) : base(itemName) { ResultID = resultID; DiagnosticInfo = diagnosticInfo; }
        public ItemValueResult(ItemIdentifier item, ResultID resultID) : base(item) { ResultID = resultID; }

        public ResultID ResultID { get; set; } = ResultID.S_OK;
        public string DiagnosticInfo { get; set; }
    }

    /// <summary>Identifies an item property by qualified name and numeric code.</summary>
    [Serializable]
    public struct PropertyID
    {
        public PropertyID(XmlQualifiedName name) { Name = name; Code = 0; }
        public PropertyID(int code) { Name = null; Code = code; }
        public PropertyID(string name, int code, string ns) { Name = new XmlQualifiedName(name, ns); Code = code; }

        public XmlQualifiedName Name { get; private set; }
        public int Code { get; private set; }

        public static bool operator ==(PropertyID a, PropertyID b) => a.Equals(b);
        public static bool operator !=(PropertyID a, PropertyID b) => !a.Equals(b);

        public override bool Equals(object target)
        {
            if (!(target is PropertyID other)) return false;
            if (other.Code != 0 && Code != 0) return other.Code == Code;
            if (other.Name != null && Name != null) return other.Name == Name;
            return other.Code == Code && other.Name == Name;
        }

        public override int GetHashCode() => Code != 0 ? Code : (Name != null ? Name.GetHashCode() : 0);
        public override string ToString() => Name != null && !string.IsNullOrEmpty(Name.Name) ? Name.Name : Code.ToString();
    }

    /// <summary>The well known item properties (OPC DA property codes).</summary>
    public class Property
    {
        private const string NS = Namespace.OPC_DATA_ACCESS;
        public static readonly PropertyID DATATYPE = new PropertyID("dataType", 1, NS);
        public static readonly PropertyID VALUE = new PropertyID("value", 2, NS);
        public static readonly PropertyID QUALITY = new PropertyID("quality", 3, NS);
        public static readonly PropertyID TIMESTAMP = new PropertyID("timestamp", 4, NS);
        public static readonly PropertyID ACCESSRIGHTS = new PropertyID("accessRights", 5, NS);
        public static readonly PropertyID SCANRATE = new PropertyID("scanRate", 6, NS);
        public static readonly PropertyID EUTYPE = new PropertyID("euType", 7, NS);
        public static readonly PropertyID EUINFO = new PropertyID("euInfo", 8, NS);
        public static readonly PropertyID ENGINEERINGUINTS = new PropertyID("engineeringUnits", 100, NS);
        public static readonly PropertyID DESCRIPTION = new PropertyID("description", 101, NS);
        public static readonly PropertyID HIGHEU = new PropertyID("highEU", 102, NS);
        public static readonly PropertyID LOWEU = new PropertyID("lowEU", 103, NS);
        public static readonly PropertyID HIGHIR = new PropertyID("highIR", 104, NS);
        public static readonly PropertyID LOWIR = new PropertyID("lowIR", 105, NS);
        public static readonly PropertyID CLOSELABEL = new PropertyID("closeLabel", 106, NS);
        public static readonly PropertyID OPENLABEL = new PropertyID("openLabel", 107, NS);
        public static readonly PropertyID TIMEZONE = new PropertyID("timeZone", 108, NS);
        public static readonly PropertyID MINIMUM_VALUE = new PropertyID("minimumValue", 109, NS);
        public static readonly PropertyID MAXIMUM_VALUE = new PropertyID("maximumValue", 110, NS);
        public static readonly PropertyID VALUE_PRECISION = new PropertyID("valuePrecision", 111, NS);
    }

    /// <summary>The name and data type of a well known item property.</summary>
    [Serializable]
    public class PropertyDescription
    {
        public PropertyDescription(PropertyID id, Type type, string name) { ID = id; Type = type; Name = name; }

        public PropertyID ID { get; }
        public Type Type { get; }
        public string Name { get; }

        private static readonly PropertyDescription[] s_all =
        {
            new PropertyDescription(Property.DATATYPE, typeof(Type), "Item Canonical DataType"),
            new PropertyDescription(Property.VALUE, typeof(object), "Item Value"),
            new PropertyDescription(Property.QUALITY, typeof(Quality), "Item Quality"),
            new PropertyDescription(Property.TIMESTAMP, typeof(DateTime), "Item Timestamp"),
            new PropertyDescription(Property.ACCESSRIGHTS, typeof(int), "Item Access Rights"),
            new PropertyDescription(Property.SCANRATE, typeof(float), "Server Scan Rate"),
            new PropertyDescription(Property.EUTYPE, typeof(int), "Item EU Type"),
            new PropertyDescription(Property.EUINFO, typeof(string[]), "Item EU Info"),
            new PropertyDescription(Property.ENGINEERINGUINTS, typeof(string), "EU Units"),
            new PropertyDescription(Property.DESCRIPTION, typeof(string), "Item Description"),
            new PropertyDescription(Property.HIGHEU, typeof(double), "High EU"),
            new PropertyDescription(Property.LOWEU, typeof(double), "Low EU"),
            new PropertyDescription(Property.HIGHIR, typeof(double), "High Instrument Range"),
            new PropertyDescription(Property.LOWIR, typeof(double), "Low Instrument Range"),
            new PropertyDescription(Property.CLOSELABEL, typeof(string), "Contact Close Label"),
            new PropertyDescription(Property.OPENLABEL, typeof(string), "Contact Open Label"),
            new PropertyDescription(Property.TIMEZONE, typeof(int), "Item Timezone"),
            new PropertyDescription(Property.MINIMUM_VALUE, typeof(object), "Minimum Value"),
            new PropertyDescription(Property.MAXIMUM_VALUE, typeof(object), "Maximum Value"),
            new PropertyDescription(Property.VALUE_PRECISION, typeof(object), "Value Precision"),
        };

        /// <summary>The description of a well known property, or null for any other id.</summary>
        public static PropertyDescription Find(PropertyID id)
        {
            foreach (PropertyDescription description in s_all)
                if (description.ID == id) return description;
            return null;
        }
    }

    /// <summary>A property of an item with its value and result.</summary>
    [Serializable]
    public class ItemProperty : ICloneable, IResult
    {
        public PropertyID ID { get; set; }
        public string Description { get; set; }
        public Type DataType { get; set; }
        public object Value { get; set; }
        public string ItemName { get; set; }
        public string ItemPath { get; set; }
        public ResultID ResultID { get; set; } = ResultID.S_OK;
        public string DiagnosticInfo { get; set; }

        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The properties of one item, with the result of reading them.</summary>
    [Serializable]
    public class ItemPropertyCollection : ArrayList, IResult
    {
        public ItemPropertyCollection() { }
        public ItemPropertyCollection(ItemIdentifier itemID) { if (itemID != null) { ItemName = itemID.ItemName; ItemPath = itemID.ItemPath; } }
        public ItemPropertyCollection(ItemIdentifier itemID, ResultID resultID) : this(itemID) { ResultID = resultID; }

        public string ItemName { get; set; }
        public string ItemPath { get; set; }
        public ResultID ResultID { get; set; } = ResultID.S_OK;
        public string DiagnosticInfo { get; set; }

        public new ItemProperty this[int index] { get => (ItemProperty)base[index]; set => base[index] = value; }

        public int Add(ItemProperty value) => base.Add(value);
        public void Insert(int index, ItemProperty value) => base.Insert(index, value);
        public void Remove(ItemProperty value) => base.Remove(value);
        public bool Contains(ItemProperty value) => base.Contains(value);
        public int IndexOf(ItemProperty value) => base.IndexOf(value);
        public void CopyTo(ItemProperty[] array, int index) => base.CopyTo(array, index);
    }

    /// <summary>An element of the address space found by a browse.</summary>
    [Serializable]
    public class BrowseElement : ICloneable
    {
        public string Name { get; set; }
        public string ItemName { get; set; }
        public string ItemPath { get; set; }
        public bool IsItem { get; set; }
        public bool HasChildren { get; set; }
        public ItemProperty[] Properties { get; set; } = new ItemProperty[0];

        public virtual object Clone()
        {
            BrowseElement clone = (BrowseElement)MemberwiseClone();
            clone.Properties = Properties == null ? null : (ItemProperty[])Properties.Clone();
            return clone;
        }

        public override string ToString() => Name ?? ItemName ?? string.Empty;
    }

    /// <summary>What a browse returns and how much of it.</summary>
    [Serializable]
    public class BrowseFilters : ICloneable
    {
        public int MaxElementsReturned { get; set; }
        public browseFilter BrowseFilter { get; set; } = browseFilter.all;
        public string ElementNameFilter { get; set; }
        public string VendorFilter { get; set; }
        public bool ReturnAllProperties { get; set; }
        public PropertyID[] PropertyIDs { get; set; }
        public bool ReturnPropertyValues { get; set; }

        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>Where a browse that returned too many elements continues.</summary>
    [Serializable]
    public class BrowsePosition : IBrowsePosition
    {
        public BrowsePosition(ItemIdentifier itemID, BrowseFilters filters)
        {
            ItemID = itemID == null ? null : (ItemIdentifier)itemID.Clone();
            Filters = filters == null ? null : (BrowseFilters)filters.Clone();
        }

        public ItemIdentifier ItemID { get; }
        public BrowseFilters Filters { get; }
        public int MaxElementsReturned { get => Filters?.MaxElementsReturned ?? 0; set { if (Filters != null) Filters.MaxElementsReturned = value; } }

        public virtual void Dispose() { }
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The status a server reports.</summary>
    [Serializable]
    public class ServerStatus : ICloneable
    {
        public string VendorInfo { get; set; }
        public string ProductVersion { get; set; }
        public serverState ServerState { get; set; } = serverState.unknown;
        public string StatusInfo { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public DateTime CurrentTime { get; set; }

        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The settings of a subscription.</summary>
    [Serializable]
    public class SubscriptionState : ICloneable
    {
        public string Name { get; set; }
        public object ClientHandle { get; set; }
        public object ServerHandle { get; set; }
        public string Locale { get; set; }
        public bool Active { get; set; } = true;
        public int UpdateRate { get; set; }
        public int KeepAlive { get; set; }
        public float Deadband { get; set; }

        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>Which results a subscription returns with its data changes.</summary>
    [Flags]
    public enum ResultFilter { ItemName = 0x01, ItemPath = 0x02, ClientHandle = 0x04, ItemTime = 0x08, ErrorText = 0x10, DiagnosticInfo = 0x20, Minimal = ItemName | ClientHandle, All = 0x3F }

    public delegate void DataChangedEventHandler(object subscriptionHandle, object requestHandle, ItemValueResult[] values);
    public delegate void ReadCompleteEventHandler(object requestHandle, ItemValueResult[] results);
    public delegate void WriteCompleteEventHandler(object requestHandle, IdentifiedResult[] results);
    public delegate void CancelCompleteEventHandler(object requestHandle);
}
