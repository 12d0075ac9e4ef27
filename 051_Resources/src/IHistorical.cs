/*
 * Declares raw and processed history reads, each taking items plus one shared set of read details.
 */
using System.Collections.Generic;

namespace Resources
{
    public interface IHistorical
    {
        List<HistoricalValues> HistoryReadRaw(List<EItem> Items, HistoryReadDetails details);
        List<HistoricalValues> HistoryReadProcessed(List<EItem> Items, HistoryReadDetails details);
    }
}
