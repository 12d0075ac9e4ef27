/*
 * Declares what a driver query provides: reading history for many items or one item, and seeking
 * an item to a given time.
 */
using System;
using System.Collections.Generic;
namespace Resources.Drivers
{
    public interface IQuery
    {
        List<HistoricalValues> HistoryFileRead(List<EItem> Items, HistoryReadDetails details, bool processed);

        HistoricalValues HistoryFileRead(EItem Item, HistoryReadDetails details);

        /// <summary>
        /// The previous update is passed by ref, so an implementation can replace the caller's
        /// value.
        /// </summary>
        CSVItem.ItemUpdate SeekToItemTime(DateTime time, EItem item, ref CSVItem.ItemUpdate Previtemupdate);
    }
}
