using System;
using System.Collections.Generic;

namespace PlugIn.Interfaces
{
    /// <summary>
    /// A device that serves the history of its items.
    /// </summary>
    public interface IHistorical
    {
        List<HistoricalValues> HistoryRead(List<IDeviceItem> items, HistoryReadDetails options);
        List<HistoricalValues> HistoryReadProcessed(List<IDeviceItem> items, HistoryReadDetails options);
    }

    /// <summary>
    /// The time range and, for a processed read, the aggregate of a history read.
    /// </summary>
    public struct HistoryReadDetails
    {
        public DateTime StartTime;
        public DateTime EndTime;
        public double ProcessingInterval;
        public int iAggregate;
        public bool UseSlopedExtrapolation;
        public bool ReturnBounds;
    }

    /// <summary>
    /// The history of one item.
    /// </summary>
    public struct HistoricalValues
    {
        public IDeviceItem Item;
        public List<ItemContainer> Updates;

        public HistoricalValues(IDeviceItem item)
        {
            Item = item;
            Updates = new List<ItemContainer>();
        }
    }
}
