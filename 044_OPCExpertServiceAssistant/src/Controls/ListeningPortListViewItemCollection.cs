/*
 * Collection of listening-port rows that also records its watcher in the shared port registry.
 */
using static LiteInterfaces.NetworkStatistics;

namespace OPC_Expert_Service_Assistant.Controls
{
    public class ListeningPortListViewItemCollection : ListViewItemCollectionBase
    {
        public ListeningPortListViewItemCollection(ServiceWatcher watcher) : base(watcher)
        {
        }
        public override void UpdateItem(NetworkConnectionWrapper connection)
        {
            // Registers the watcher under the listener's local port and address before the row is
            // created or updated; later calls overwrite the same slot.
            ListeningPortServices.Instances[connection] = ServiceWatcher;

            base.UpdateItem(connection);
        }
    }
}
