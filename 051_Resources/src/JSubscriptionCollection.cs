using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CsvHelper.Configuration.Attributes;
using Opc.Ua.Client;
using Resources;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Resources
{
    /// <summary>
    /// Subscriptions keyed by name.
    /// </summary>
    public class JSubscriptionCollection : Dictionary<string, JSubscription>
    {
        /// <summary>
        /// List equality here is by reference, so only the exact list instance matches, not an
        /// equal set of items.
        /// </summary>
        public bool ContainsItems(List<EItem> items) => Values.Any(i => i.Items.Equals(items));

        public JSubscription GetSubscription(List<EItem> items) => Values.FirstOrDefault(i => i.Items.Equals(items));
    }
}
