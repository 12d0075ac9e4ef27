/*
 * Pairs an item with a list of value updates recorded for it.
 */
using System.Collections.Generic;

namespace Resources
{
    public struct HistoricalValues
    {
        public EItem Item;
        public List<ItemContainer> Updates;

        /// <summary>
        /// Only this constructor creates the list; a default-constructed value leaves Updates null.
        /// </summary>
        public HistoricalValues(EItem item)
        {
            Item = item;
            Updates = new List<ItemContainer>();
        }
    }
}
