using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Opc;
using Opc.Hda;

namespace ResourceClasses.Drivers.Tests
{
    /// <summary>
    /// A small in-process Historical Data Access server that the classic stand-in finds by its ProgId: one item
    /// "Tank.Level" with a minute-by-minute history. A raw read returns at most MaxReturnValues values and then says
    /// S_MOREDATA, as historians do.
    /// </summary>
    [ProgId(ProgID), Guid(Clsid)]
    public class TestHdaServer : Opc.Hda.IServer, IBrowser
    {
        public const string ProgID = "ResourceClassesTests.HdaServer.1";
        public const string Clsid = "6C1B0C71-2A4E-4C0B-9E0A-7D2C1E5A0D02";
        public const int MaxReturnValues = 2;

        public static readonly DateTime First = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Local);

        /// <summary>The history: 8:00 to 8:04, values 10, 11, 12, 13, 14.</summary>
        public static readonly Dictionary<string, SortedList<DateTime, double>> History = new Dictionary<string, SortedList<DateTime, double>>
        {
            ["Tank.Level"] = new SortedList<DateTime, double>(Enumerable.Range(0, 5).ToDictionary(i => First.AddMinutes(i), i => 10.0 + i))
        };

        public event ServerShutdownEventHandler ServerShutdown;

        public void Dispose() { }
        public string GetLocale() => "en-US";
        public string SetLocale(string locale) => "en-US";
        public string[] GetSupportedLocales() => new[] { "en-US" };
        public string GetErrorText(string locale, ResultID resultID) => resultID.ToString();

        public ServerStatus GetStatus() => new ServerStatus
        {
            ServerState = ServerState.Up, VendorInfo = "Drivers tests", CurrentTime = DateTime.Now, MaxReturnValues = MaxReturnValues
        };

        public Opc.Hda.Attribute[] GetAttributes() => new Opc.Hda.Attribute[0];
        public Aggregate[] GetAggregates() => new Aggregate[0];

        public IBrowser CreateBrowser(BrowseFilter[] filters, out ResultID[] results)
        {
            results = new ResultID[filters?.Length ?? 0];
            return this;
        }

        private static IdentifiedResult Known(ItemIdentifier item)
            => History.ContainsKey(item.ItemName ?? "")
                ? new IdentifiedResult(item, ResultID.S_OK) { ServerHandle = item.ItemName }
                : new IdentifiedResult(item, ResultID.Da.E_UNKNOWN_ITEM_NAME);

        public IdentifiedResult[] CreateItems(ItemIdentifier[] items) => items.Select(Known).ToArray();
        public IdentifiedResult[] ReleaseItems(ItemIdentifier[] items) => items.Select(Known).ToArray();
        public IdentifiedResult[] ValidateItems(ItemIdentifier[] items) => items.Select(Known).ToArray();

        public ItemValueCollection[] ReadRaw(Time startTime, Time endTime, int maxValues, bool includeBounds, ItemIdentifier[] items)
        {
            DateTime start = startTime.ResolveTime(), end = endTime.ResolveTime();
            return items.Select(item =>
            {
                var values = new ItemValueCollection(item) { StartTime = start, EndTime = end };
                if (!History.TryGetValue((item.ServerHandle as string) ?? item.ItemName ?? "", out var history))
                {
                    values.ResultID = ResultID.Da.E_UNKNOWN_ITEM_NAME;
                    return values;
                }
                var inRange = history.Where(p => p.Key >= start && p.Key <= end).ToList();
                int limit = maxValues > 0 ? Math.Min(maxValues, MaxReturnValues) : MaxReturnValues;
                foreach (var p in inRange.Take(limit))
                    values.Add(new Opc.Hda.ItemValue { Timestamp = p.Key, Value = p.Value, Quality = Opc.Da.Quality.Good });
                values.ResultID = inRange.Count > limit ? ResultID.Hda.S_MOREDATA : ResultID.S_OK;
                return values;
            }).ToArray();
        }

        public IdentifiedResult[] AdviseRaw(Time startTime, decimal updateInterval, ItemIdentifier[] items, object requestHandle, DataUpdateEventHandler callback, out IRequest request)
            => Unsupported(items, out request);
        public ItemValueCollection[] ReadProcessed(Time startTime, Time endTime, decimal resampleInterval, Item[] items)
            => items.Select(i => new ItemValueCollection(i) { ResultID = ResultID.E_NOTSUPPORTED }).ToArray();
        public IdentifiedResult[] AdviseProcessed(Time startTime, decimal resampleInterval, int numberOfIntervals, Item[] items, object requestHandle, DataUpdateEventHandler callback, out IRequest request)
            => Unsupported(items, out request);
        public ItemValueCollection[] ReadAtTime(DateTime[] timestamps, ItemIdentifier[] items)
            => items.Select(i => new ItemValueCollection(i) { ResultID = ResultID.E_NOTSUPPORTED }).ToArray();
        public ItemAttributeCollection ReadAttributes(Time startTime, Time endTime, ItemIdentifier item, int[] attributeIDs)
            => new ItemAttributeCollection(item);
        public ResultCollection[] Insert(ItemValueCollection[] items, bool replace)
            => items.Select(i => new ResultCollection(i) { ResultID = ResultID.E_NOTSUPPORTED }).ToArray();
        public void CancelRequest(IRequest request) { }

        private static IdentifiedResult[] Unsupported(ItemIdentifier[] items, out IRequest request)
        {
            request = null;
            return items.Select(i => new IdentifiedResult(i, ResultID.E_NOTSUPPORTED)).ToArray();
        }

        // IBrowser: one flat level holding the items.
        public BrowseFilterCollection Filters { get; } = new BrowseFilterCollection();

        public Opc.Hda.BrowseElement[] Browse(ItemIdentifier itemID)
        {
            if (!string.IsNullOrEmpty(itemID?.ItemName)) return new Opc.Hda.BrowseElement[0];
            return History.Keys.Select(k => new Opc.Hda.BrowseElement { Name = k, ItemName = k, IsItem = true }).ToArray();
        }

        public Opc.Hda.BrowseElement[] Browse(ItemIdentifier itemID, int maxElements, out IBrowsePosition position)
        {
            position = null;
            return Browse(itemID);
        }

        public Opc.Hda.BrowseElement[] BrowseNext(int maxElements, ref IBrowsePosition position)
        {
            position = null;
            return new Opc.Hda.BrowseElement[0];
        }
    }
}
