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
        /// A subscription matches when it holds the same items in the same order.
        /// </summary>
        public bool ContainsItems(List<EItem> items) => Values.Any(i => i.Items.Values.SequenceEqual(items));

        public JSubscription GetSubscription(List<EItem> items) => Values.FirstOrDefault(i => i.Items.Values.SequenceEqual(items));
    }
}
