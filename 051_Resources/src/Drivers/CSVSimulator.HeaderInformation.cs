/*
 * Bundles what the simulator reads from its first update: the server info, the first subscription
 * update, that update's first item update and a caller-supplied item count.
 */
using System;
using System.Linq;
using static CommonInterfaces.Utilities;

namespace Resources.Drivers
{
    [Serializable]
    public partial class CSVSimulator : IDisposable, IQuery
    {
        public partial struct HeaderInformation
        {
            public int NumberOfItems;
            public CSVSubscription.SubscriptionUpdate FirstSubscriptionUpdate;
            public CSVItem.ItemUpdate FirstUpdate;
            public ServerInfo Serverinfo;

            public HeaderInformation(ServerInfo serverinfo, CSVSubscription.SubscriptionUpdate firstupdate, int numberofitems)
            {
                NumberOfItems = numberofitems;
                FirstSubscriptionUpdate = firstupdate;
                // FirstOrDefault gives the type's default when Items is empty, and throws if Items
                // is null.
                FirstUpdate = firstupdate.Items.FirstOrDefault();
                Serverinfo = serverinfo;
            }
        }
    }
}
