// Stand-in for the OPC Classic .NET API (OpcNetApi.dll), namespace Opc.Hda: the Historical Data Access types (times,
// items, values, aggregates, attributes, browse elements, trends), the server interface and the client-side Server
// class that passes each call on to the object the factory made for the URL. Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Hda
{
    /// <summary>An absolute time, or a time relative to now ("NOW-1H").</summary>
    [Serializable]
    public class Time : ICloneable
    {
        public Time() { }
        public Time(DateTime time) { AbsoluteTime = time; }
        public Time(string time) { Time parsed = Parse(time); AbsoluteTime = parsed.AbsoluteTime; RelativeTime = parsed.RelativeTime; IsRelative = parsed.IsRelative; }

        public bool IsRelative { get; set; }
        public DateTime AbsoluteTime { get; set; } = DateTime.MinValue;
        public string RelativeTime { get; set; }

        /// <summary>The absolute time: for a relative time, now shifted by the offsets ("NOW-1H+30M", units S M H D W MO Y).</summary>
        public DateTime ResolveTime()
        {
            if (!IsRelative) return AbsoluteTime;
            DateTime t = DateTime.Now;
            string text = (RelativeTime ?? "NOW").Trim().ToUpperInvariant();
            if (text.StartsWith("NOW")) text = text.Substring(3);
            int i = 0;
            while (i < text.Length)
            {
                int sign = text[i] == '-' ? -1 : 1;
                if (text[i] == '+' || text[i] == '-') i++;
                int start = i;
                while (i < text.Length && char.IsDigit(text[i])) i++;
                int n = start == i ? 0 : int.Parse(text.Substring(start, i - start)) * sign;
                int ustart = i;
                while (i < text.Length && char.IsLetter(text[i])) i++;
                switch (text.Substring(ustart, i - ustart))
                {
                    case "S": t = t.AddSeconds(n); break;
                    case "M": t = t.AddMinutes(n); break;
                    case "H": t = t.AddHours(n); break;
                    case "D": t = t.AddDays(n); break;
                    case "W": t = t.AddDays(7 * n); break;
                    case "MO": t = t.AddMonths(n); break;
                    case "Y": t = t.AddYears(n); break;
                    default: if (i == ustart) i++; break;
                }
            }
            return t;
        }

        public static Time Parse(string text)
        {
            if (text != null && text.Trim().ToUpperInvariant().StartsWith("NOW")) return new Time { IsRelative = true, RelativeTime = text.Trim() };
            return new Time(DateTime.Parse(text));
        }

        public override string ToString() => IsRelative ? RelativeTime : AbsoluteTime.ToString();
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The standard aggregates (OPC HDA aggregate ids).</summary>
    public class AggregateID
    {
        public const int NOAGGREGATE = 0;
        public const int INTERPOLATIVE = 1;
        public const int TOTAL = 2;
        public const int AVERAGE = 3;
        public const int TIMEAVERAGE = 4;
        public const int COUNT = 5;
        public const int STDEV = 6;
        public const int MINIMUMACTUALTIME = 7;
        public const int MINIMUM = 8;
        public const int MAXIMUMACTUALTIME = 9;
        public const int MAXIMUM = 10;
        public const int START = 11;
        public const int END = 12;
        public const int DELTA = 13;
        public const int REGSLOPE = 14;
        public const int REGCONST = 15;
        public const int REGDEV = 16;
        public const int VARIANCE = 17;
        public const int RANGE = 18;
        public const int DURATIONGOOD = 19;
        public const int DURATIONBAD = 20;
        public const int PERCENTGOOD = 21;
        public const int PERCENTBAD = 22;
        public const int WORSTQUALITY = 23;
        public const int ANNOTATIONS = 24;
    }

    /// <summary>An aggregate a server supports.</summary>
    [Serializable]
    public class Aggregate : ICloneable
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public override string ToString() => Name;
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>An item attribute a server supports.</summary>
    [Serializable]
    public class Attribute : ICloneable
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Type DataType { get; set; }
        public override string ToString() => Name;
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The state of a historical server.</summary>
    public enum ServerState { Up = 1, Down, Indeterminate }

    /// <summary>The status a historical server reports.</summary>
    [Serializable]
    public class ServerStatus : ICloneable
    {
        public string VendorInfo { get; set; }
        public string ProductVersion { get; set; }
        public DateTime CurrentTime { get; set; }
        public DateTime StartTime { get; set; }
        public ServerState ServerState { get; set; } = ServerState.Indeterminate;
        public string StatusInfo { get; set; }
        public int MaxReturnValues { get; set; }
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>A historical item with its server handle and the aggregate to read it with.</summary>
    [Serializable]
    public class Item : ItemIdentifier
    {
        public Item() { }
        public Item(ItemIdentifier item) : base(item) { }
        public Item(Item item) : base(item) { if (item != null) AggregateID = item.AggregateID; }
        public int AggregateID { get; set; } = Opc.Hda.AggregateID.NOAGGREGATE;
    }

    /// <summary>A historical value.</summary>
    [Serializable]
    public class ItemValue : ICloneable
    {
        public object Value { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.MinValue;
        public Opc.Da.Quality Quality { get; set; } = Opc.Da.Quality.Bad;
        public int HistorianQuality { get; set; }
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The values of one item with the result of reading them.</summary>
    [Serializable]
    public class ItemValueCollection : Item, IResult, ICollection, IList
    {
        private readonly ArrayList m_values = new ArrayList();

        public ItemValueCollection() { }
        public ItemValueCollection(ItemIdentifier item) : base(item) { }
        public ItemValueCollection(Item item) : base(item) { }
        public ItemValueCollection(ItemValueCollection item) : base(item)
        {
            if (item != null) { foreach (ItemValue v in item) m_values.Add(v.Clone()); StartTime = item.StartTime; EndTime = item.EndTime; ResultID = item.ResultID; }
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public ResultID ResultID { get; set; } = ResultID.S_OK;
        public string DiagnosticInfo { get; set; }

        public ItemValue this[int index] { get => (ItemValue)m_values[index]; set => m_values[index] = value; }
        object IList.this[int index] { get => m_values[index]; set => m_values[index] = (ItemValue)value; }
        public int Count => m_values.Count;
        public bool IsSynchronized => false;
        public object SyncRoot => this;
        public bool IsReadOnly => false;
        public bool IsFixedSize => false;
        public void CopyTo(Array array, int index) => m_values.CopyTo(array, index);
        public IEnumerator GetEnumerator() => m_values.GetEnumerator();
        public int Add(ItemValue value) => m_values.Add(value);
        int IList.Add(object value) => m_values.Add((ItemValue)value);
        public void AddRange(ICollection collection) { foreach (object v in collection) m_values.Add((ItemValue)v); }
        public void Clear() => m_values.Clear();
        public bool Contains(object value) => m_values.Contains(value);
        public int IndexOf(object value) => m_values.IndexOf(value);
        public void Insert(int index, object value) => m_values.Insert(index, (ItemValue)value);
        public void Remove(object value) => m_values.Remove(value);
        public void RemoveAt(int index) => m_values.RemoveAt(index);
        public override object Clone() => new ItemValueCollection(this);
    }

    /// <summary>A value with the time and kind of its modification.</summary>
    [Serializable]
    public class ModifiedValue : ItemValue
    {
        public DateTime ModificationTime { get; set; }
        public string User { get; set; }
    }

    /// <summary>The modified values of one item.</summary>
    [Serializable]
    public class ModifiedValueCollection : ItemValueCollection
    {
        public ModifiedValueCollection() { }
        public ModifiedValueCollection(ItemIdentifier item) : base(item) { }
    }

    /// <summary>An annotation of a value.</summary>
    [Serializable]
    public class AnnotationValue : ICloneable
    {
        public DateTime Timestamp { get; set; }
        public string Annotation { get; set; }
        public DateTime CreationTime { get; set; }
        public string User { get; set; }
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The annotations of one item.</summary>
    [Serializable]
    public class AnnotationValueCollection : Item, IResult
    {
        private readonly List<AnnotationValue> m_values = new List<AnnotationValue>();
        public AnnotationValueCollection() { }
        public AnnotationValueCollection(ItemIdentifier item) : base(item) { }
        public ResultID ResultID { get; set; } = ResultID.S_OK;
        public string DiagnosticInfo { get; set; }
        public AnnotationValue this[int index] => m_values[index];
        public int Count => m_values.Count;
        public int Add(AnnotationValue value) { m_values.Add(value); return m_values.Count - 1; }
        public IEnumerator<AnnotationValue> GetEnumerator() => m_values.GetEnumerator();
    }

    /// <summary>The values of one attribute of an item.</summary>
    [Serializable]
    public class AttributeValueCollection : IResult
    {
        private readonly List<ItemValue> m_values = new List<ItemValue>();
        public int AttributeID { get; set; }
        public ResultID ResultID { get; set; } = ResultID.S_OK;
        public string DiagnosticInfo { get; set; }
        public ItemValue this[int index] => m_values[index];
        public int Count => m_values.Count;
        public int Add(ItemValue value) { m_values.Add(value); return m_values.Count - 1; }
        public IEnumerator<ItemValue> GetEnumerator() => m_values.GetEnumerator();
    }

    /// <summary>The attribute values of one item.</summary>
    [Serializable]
    public class ItemAttributeCollection : ItemIdentifier, IResult
    {
        private readonly List<AttributeValueCollection> m_attributes = new List<AttributeValueCollection>();
        public ItemAttributeCollection() { }
        public ItemAttributeCollection(ItemIdentifier item) : base(item) { }
        public ResultID ResultID { get; set; } = ResultID.S_OK;
        public string DiagnosticInfo { get; set; }
        public AttributeValueCollection this[int index] => m_attributes[index];
        public int Count => m_attributes.Count;
        public int Add(AttributeValueCollection value) { m_attributes.Add(value); return m_attributes.Count - 1; }
        public IEnumerator<AttributeValueCollection> GetEnumerator() => m_attributes.GetEnumerator();
    }

    /// <summary>The timestamps of one item.</summary>
    [Serializable]
    public class ItemTimeCollection : ItemIdentifier
    {
        private readonly List<DateTime> m_times = new List<DateTime>();
        public ItemTimeCollection() { }
        public ItemTimeCollection(ItemIdentifier item) : base(item) { }
        public DateTime this[int index] => m_times[index];
        public int Count => m_times.Count;
        public int Add(DateTime value) { m_times.Add(value); return m_times.Count - 1; }
        public IEnumerator<DateTime> GetEnumerator() => m_times.GetEnumerator();
    }

    /// <summary>Results of one item of an update.</summary>
    [Serializable]
    public class ResultCollection : ItemIdentifier
    {
        private readonly List<Result> m_results = new List<Result>();
        public ResultCollection() { }
        public ResultCollection(ItemIdentifier item) : base(item) { }
        public ResultID ResultID { get; set; } = ResultID.S_OK;
        public Result this[int index] => m_results[index];
        public int Count => m_results.Count;
        public int Add(Result value) { m_results.Add(value); return m_results.Count - 1; }
        public IEnumerator<Result> GetEnumerator() => m_results.GetEnumerator();
    }

    /// <summary>The result of one value of an update.</summary>
    [Serializable]
    public class Result : IResult
    {
        public Result() { }
        public Result(ResultID resultID) { ResultID = resultID; }
        public ResultID ResultID { get; set; } = ResultID.S_OK;
        public string DiagnosticInfo { get; set; }
    }

    /// <summary>An element of the historical address space.</summary>
    [Serializable]
    public class BrowseElement : ItemIdentifier
    {
        public string Name { get; set; }
        public bool IsItem { get; set; }
        public bool HasChildren { get; set; }
        public AttributeValueCollection[] Attributes { get; set; } = new AttributeValueCollection[0];
        public override string ToString() => Name ?? ItemName;
    }

    public enum Operator { EQUAL = 1, LESS, LESSEQUAL, GREATER, GREATEREQUAL, NOTEQUAL }

    /// <summary>A condition on an attribute used to filter a browse.</summary>
    [Serializable]
    public class BrowseFilter : ICloneable
    {
        public int AttributeID { get; set; }
        public Operator Operator { get; set; } = Operator.EQUAL;
        public object FilterValue { get; set; }
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The browse filters of a browser.</summary>
    [Serializable]
    public class BrowseFilterCollection : ItemIdentifier, ICollection
    {
        private readonly List<BrowseFilter> m_filters = new List<BrowseFilter>();
        public BrowseFilterCollection() { }
        public BrowseFilterCollection(ICollection collection) { if (collection != null) foreach (BrowseFilter f in collection) m_filters.Add(f); }
        public BrowseFilter this[int index] => m_filters[index];
        public int Count => m_filters.Count;
        public bool IsSynchronized => false;
        public object SyncRoot => this;
        public void CopyTo(Array array, int index) => ((ICollection)m_filters).CopyTo(array, index);
        public IEnumerator GetEnumerator() => m_filters.GetEnumerator();
        public int Add(BrowseFilter filter) { m_filters.Add(filter); return m_filters.Count - 1; }
        public BrowseFilter[] ToArray() => m_filters.ToArray();
    }

    /// <summary>Browses the historical address space.</summary>
    public interface IBrowser : IDisposable
    {
        BrowseFilterCollection Filters { get; }
        BrowseElement[] Browse(ItemIdentifier itemID);
        BrowseElement[] Browse(ItemIdentifier itemID, int maxElements, out IBrowsePosition position);
        BrowseElement[] BrowseNext(int maxElements, ref IBrowsePosition position);
    }

    public delegate void ReadValuesEventHandler(IRequest request, ItemValueCollection[] results);
    public delegate void DataUpdateEventHandler(IRequest request, ItemValueCollection[] results);
    public delegate void ReadAttributesEventHandler(IRequest request, ItemAttributeCollection results);
    public delegate void ReadAnnotationsEventHandler(IRequest request, AnnotationValueCollection[] results);
    public delegate void UpdateCompleteEventHandler(IRequest request, ResultCollection[] results);
    public delegate void CancelCompleteEventHandler(IRequest request);

    /// <summary>A Historical Data Access server.</summary>
    public interface IServer : Opc.IServer
    {
        ServerStatus GetStatus();
        Attribute[] GetAttributes();
        Aggregate[] GetAggregates();
        IBrowser CreateBrowser(BrowseFilter[] filters, out ResultID[] results);
        IdentifiedResult[] CreateItems(ItemIdentifier[] items);
        IdentifiedResult[] ReleaseItems(ItemIdentifier[] items);
        IdentifiedResult[] ValidateItems(ItemIdentifier[] items);
        ItemValueCollection[] ReadRaw(Time startTime, Time endTime, int maxValues, bool includeBounds, ItemIdentifier[] items);
        IdentifiedResult[] AdviseRaw(Time startTime, decimal updateInterval, ItemIdentifier[] items, object requestHandle, DataUpdateEventHandler callback, out IRequest request);
        ItemValueCollection[] ReadProcessed(Time startTime, Time endTime, decimal resampleInterval, Item[] items);
        IdentifiedResult[] AdviseProcessed(Time startTime, decimal resampleInterval, int numberOfIntervals, Item[] items, object requestHandle, DataUpdateEventHandler callback, out IRequest request);
        ItemValueCollection[] ReadAtTime(DateTime[] timestamps, ItemIdentifier[] items);
        ItemAttributeCollection ReadAttributes(Time startTime, Time endTime, ItemIdentifier item, int[] attributeIDs);
        ResultCollection[] Insert(ItemValueCollection[] items, bool replace);
        void CancelRequest(IRequest request);
    }

    /// <summary>A Historical Data Access server reached by URL.</summary>
    [Serializable]
    public class Server : Opc.Server, IServer
    {
        private readonly Dictionary<string, ItemIdentifier> m_items = new Dictionary<string, ItemIdentifier>();
        private Attribute[] m_attributes = new Attribute[0];
        private Aggregate[] m_aggregates = new Aggregate[0];

        public Server(IFactory factory, URL url) : base(factory, url) { }

        public Attribute[] Attributes => m_attributes;
        public Aggregate[] Aggregates => m_aggregates;
        public ItemIdentifier[] Items => m_items.Values.ToArray();
        public TrendCollection Trends { get; } = new TrendCollection();

        private IServer Hda => m_server == null ? throw new NotConnectedException() : (IServer)m_server;

        public override void Connect(URL url, ConnectData connectData)
        {
            base.Connect(url, connectData);
            GetAttributes();
            GetAggregates();
        }

        public override void Disconnect()
        {
            m_items.Clear();
            base.Disconnect();
        }

        internal void AddTrend(Trend trend) { if (!Trends.Contains(trend)) Trends.Add(trend); }
        internal void RemoveTrend(Trend trend) => Trends.Remove(trend);

        public ServerStatus GetStatus() => Hda.GetStatus();
        public Attribute[] GetAttributes() { m_attributes = Hda.GetAttributes() ?? new Attribute[0]; return m_attributes; }
        public Aggregate[] GetAggregates() { m_aggregates = Hda.GetAggregates() ?? new Aggregate[0]; return m_aggregates; }
        public IBrowser CreateBrowser(BrowseFilter[] filters, out ResultID[] results) => Hda.CreateBrowser(filters, out results);

        public IdentifiedResult[] CreateItems(ItemIdentifier[] items)
        {
            IdentifiedResult[] results = Hda.CreateItems(items);
            if (results != null)
                foreach (IdentifiedResult r in results)
                    if (r.ResultID.Succeeded()) m_items[r.Key] = new ItemIdentifier(r);
            return results;
        }

        public IdentifiedResult[] ReleaseItems(ItemIdentifier[] items)
        {
            IdentifiedResult[] results = Hda.ReleaseItems(items);
            if (results != null)
                foreach (IdentifiedResult r in results)
                    if (r.ResultID.Succeeded()) m_items.Remove(r.Key);
            return results;
        }

        public IdentifiedResult[] ValidateItems(ItemIdentifier[] items) => Hda.ValidateItems(items);
        public ItemValueCollection[] ReadRaw(Time startTime, Time endTime, int maxValues, bool includeBounds, ItemIdentifier[] items)
            => Hda.ReadRaw(startTime, endTime, maxValues, includeBounds, ServerItems(items));
        public IdentifiedResult[] AdviseRaw(Time startTime, decimal updateInterval, ItemIdentifier[] items, object requestHandle, DataUpdateEventHandler callback, out IRequest request)
            => Hda.AdviseRaw(startTime, updateInterval, ServerItems(items), requestHandle, callback, out request);
        public ItemValueCollection[] ReadProcessed(Time startTime, Time endTime, decimal resampleInterval, Item[] items)
            => Hda.ReadProcessed(startTime, endTime, resampleInterval, items);
        public IdentifiedResult[] AdviseProcessed(Time startTime, decimal resampleInterval, int numberOfIntervals, Item[] items, object requestHandle, DataUpdateEventHandler callback, out IRequest request)
            => Hda.AdviseProcessed(startTime, resampleInterval, numberOfIntervals, items, requestHandle, callback, out request);
        public ItemValueCollection[] ReadAtTime(DateTime[] timestamps, ItemIdentifier[] items) => Hda.ReadAtTime(timestamps, ServerItems(items));
        public ItemAttributeCollection ReadAttributes(Time startTime, Time endTime, ItemIdentifier item, int[] attributeIDs)
            => Hda.ReadAttributes(startTime, endTime, item, attributeIDs);
        public ResultCollection[] Insert(ItemValueCollection[] items, bool replace) => Hda.Insert(items, replace);
        public void CancelRequest(IRequest request) => Hda.CancelRequest(request);

        /// <summary>The items with the server handles of the created items filled in.</summary>
        private ItemIdentifier[] ServerItems(ItemIdentifier[] items)
        {
            if (items == null) return null;
            return items.Select(i =>
            {
                if (i != null && i.ServerHandle == null && m_items.TryGetValue(i.Key, out ItemIdentifier created))
                    return new ItemIdentifier(i) { ServerHandle = created.ServerHandle };
                return i;
            }).ToArray();
        }
    }

    /// <summary>A set of items read together over a time span, raw or with an aggregate, or subscribed to.</summary>
    [Serializable]
    public class Trend : ICloneable
    {
        private readonly List<Item> m_items = new List<Item>();
        private IRequest m_subscription;
        private IRequest m_playback;

        public Trend(Server server)
        {
            Server = server ?? throw new ArgumentNullException(nameof(server));
            Name = "Trend" + server.Trends.Count;
        }

        public Server Server { get; }
        public string Name { get; set; }
        public int AggregateID { get; set; } = Opc.Hda.AggregateID.NOAGGREGATE;
        public Time StartTime { get; set; }
        public Time EndTime { get; set; }
        public int MaxValues { get; set; }
        public bool IncludeBounds { get; set; }
        public decimal ResampleInterval { get; set; }
        public decimal UpdateInterval { get; set; }
        public decimal PlaybackInterval { get; set; }
        public decimal PlaybackDuration { get; set; }
        /// <summary>A copy of the items, so callers may remove items while going through it.</summary>
        public ItemCollection Items => new ItemCollection(m_items);
        /// <summary>The times ReadAtTime reads the items at.</summary>
        public List<DateTime> Timestamps { get; } = new List<DateTime>();
        public bool SubscriptionActive => m_subscription != null;
        public bool PlaybackActive => m_playback != null;

        public Item AddItem(ItemIdentifier itemID)
        {
            if (itemID == null) throw new ArgumentNullException(nameof(itemID));
            Item item = new Item(itemID) { AggregateID = AggregateID };
            if (item.ServerHandle == null)
            {
                IdentifiedResult[] results = Server.CreateItems(new ItemIdentifier[] { itemID });
                if (results == null || results.Length != 1 || results[0].ResultID.Failed())
                    throw new ResultIDException(results != null && results.Length == 1 ? results[0].ResultID : ResultID.E_FAIL, "Could not add item to trend.");
                item.ServerHandle = results[0].ServerHandle;
            }
            m_items.Add(item);
            return item;
        }

        public void RemoveItem(Item item) => m_items.Remove(item);
        public void ClearItems() => m_items.Clear();

        public ItemValueCollection[] ReadRaw() => Server.ReadRaw(StartTime, EndTime, MaxValues, IncludeBounds, m_items.ToArray());
        public ItemValueCollection[] ReadRaw(ItemIdentifier[] items) => Server.ReadRaw(StartTime, EndTime, MaxValues, IncludeBounds, items);

        public ItemValueCollection[] ReadProcessed() => ReadProcessed(m_items.ToArray());
        public ItemValueCollection[] ReadProcessed(ItemIdentifier[] items)
            => Server.ReadProcessed(StartTime, EndTime, ResampleInterval, items.Select(i => i is Item it ? it : new Item(i) { AggregateID = AggregateID }).ToArray());

        /// <summary>Asks the server to send new values of the items every update interval to the callback.</summary>
        public void Subscribe(object subscriptionHandle, DataUpdateEventHandler callback)
        {
            IdentifiedResult[] results = AggregateID == Opc.Hda.AggregateID.NOAGGREGATE
                ? Server.AdviseRaw(StartTime, UpdateInterval, m_items.ToArray(), subscriptionHandle, callback, out m_subscription)
                : Server.AdviseProcessed(StartTime, ResampleInterval, (int)(UpdateInterval == 0 ? 1 : UpdateInterval), m_items.ToArray(), subscriptionHandle, callback, out m_subscription);
            Server.AddTrend(this);
        }

        public void SubscribeCancel()
        {
            if (m_subscription != null) Server.CancelRequest(m_subscription);
            m_subscription = null;
            Server.RemoveTrend(this);
        }

        public void PlaybackCancel()
        {
            if (m_playback != null) Server.CancelRequest(m_playback);
            m_playback = null;
        }

        public ItemValueCollection[] ReadAtTime() => Server.ReadAtTime(Timestamps.ToArray(), m_items.ToArray());

        public ResultCollection[] Insert(ItemValueCollection[] items, bool replace) => Server.Insert(items, replace);

        /// <summary>Cancels the trend's requests, releases its items on the server and removes it from the server.</summary>
        public void Delete()
        {
            SubscribeCancel();
            PlaybackCancel();
            if (m_items.Count > 0) Server.ReleaseItems(m_items.ToArray());
            m_items.Clear();
            Server.Trends.Remove(this);
        }

        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The items of a trend.</summary>
    [Serializable]
    public class ItemCollection : List<Item>
    {
        public ItemCollection() { }
        public ItemCollection(IEnumerable<Item> items) : base(items) { }
    }

    /// <summary>The trends of a server; going through it works on a copy, so a trend may remove itself meanwhile.</summary>
    [Serializable]
    public class TrendCollection : IEnumerable<Trend>
    {
        private readonly List<Trend> m_trends = new List<Trend>();
        public Trend this[int index] => m_trends[index];
        public int Count => m_trends.Count;
        public void Add(Trend trend) => m_trends.Add(trend);
        public bool Contains(Trend trend) => m_trends.Contains(trend);
        public bool Remove(Trend trend) => m_trends.Remove(trend);
        public void Clear() => m_trends.Clear();
        public Trend[] ToArray() => m_trends.ToArray();
        public IEnumerator<Trend> GetEnumerator() => ((IEnumerable<Trend>)m_trends.ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
