/*
 * Marker subtype: the base UpdateItem tests for it to build NetworkActivityListViewItem rows.
 */
using OPC_Expert_Service_Assistant;

namespace OPC_Expert_Service_Assistant.Controls
{
    public class NetworkActivityListViewItemCollection : ListViewItemCollectionBase
    {
        public NetworkActivityListViewItemCollection(ServiceWatcher watcher) : base(watcher)
        {
        }
    }
}
