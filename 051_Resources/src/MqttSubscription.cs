/*
 * Keeps the MQTT items of one server connection and turns changes to them into broker actions,
 * based on whether Server is an MqttServerPublisher or an MqttServerSubscriber and on its
 * ServiceType. AddItems attaches new items and sends SparkplugB birth certificates for items that
 * have not published one. EnableItems rebuilds the DistinctTopics set, sets the subscription's
 * Enabled flag, refreshes the poll snapshot, subscribes to the matching topics and finally starts
 * the timer. Each timer tick runs PollingThreadAsync, which asks the subscriber to poll that
 * snapshot and raises DataChanged with any results. RemoveItems detaches items, marks their
 * quality bad, then either unsubscribes topics no subscription still uses or publishes a device
 * death or a disconnected-quality republish.
 */
using static MQTT_Library.MQTT;
using Opc.Ua;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using DebuggingTools;
using Org.Eclipse.Tahu.Protobuf;

namespace Resources
{
    /// <summary>
    /// The Timer and NetworkStream backing fields are excluded from serialization, so after
    /// deserialization Timer is null and StartPollingThread builds a new one.
    /// </summary>
    [Serializable]
    public class MqttSubscription : ISubscription
    {
        /// <summary>
        /// Used in milliseconds as the System.Timers.Timer interval, and copied into
        /// Properties.UpdateRate of every newly added item; Modify does not change it.
        /// </summary>
        public int UpdateRate { get; set; }

        public EServer Server { get; set; }

        public String Name { get; set; }

        /// <summary>
        /// Snapshot of the enabled items handed to PollServerItemsAsync on each tick.
        /// UpdateSubscriptionPollingList replaces it with a new list rather than clearing it, so a
        /// poll already running keeps the list it was given.
        /// </summary>
        private List<EItem> subscription_poll_items = new List<EItem>();

        /// <summary>
        /// AddItems replaces this with an empty SafeList if it is null; the other methods use it
        /// without that check.
        /// </summary>
        public SafeList<EItem> Items { get; set; } = new SafeList<EItem>();

        public bool Enabled { get; set; }

        public object Clienthandle { get; set; }

        public string Alias { get; set; }

        /// <summary>
        /// One entry per topic string; no count per topic is kept, so removing or disabling any
        /// item drops its topic from the set even if other items here share it.
        /// </summary>
        private HashSet<string> DistinctTopics { get; set; } = new HashSet<string>();

        [field: NonSerialized()]
        public System.Timers.Timer Timer { get; set; }

        [field: NonSerialized()]
        public MqttNetworkStream NetworkStream { get; set; }

        /// <summary>
        /// Items and DistinctTopics come from their field initializers; no timer exists until
        /// StartPollingThread runs.
        /// </summary>
        public MqttSubscription(EServer server, string name, int rate)
        {
            Server = server;
            Name = name;
            UpdateRate = rate;
        }

        /// <summary>
        /// Raised only from PollingThreadAsync, and only with a non-empty list of polled items.
        /// </summary>
        public event DataChange DataChanged;

        /// <summary>
        /// Always returns true. Membership is tested with SafeList.Contains, so an item already
        /// stored is skipped and keeps its existing Subscription, UpdateRate and Active values.
        /// </summary>
        public bool AddItems(List<EItem> items)
        {
            Items = Items ?? new SafeList<EItem>();
            List<EItem> additional_items = new List<EItem>();
            bool new_item_added = false;

            items.ForEach(it =>
            {
                if (!Items.Contains(it))
                {
                    additional_items.Add(it);
                    new_item_added = true;
                }

                // Topics are registered for every MqttItem passed in, including ones already
                // stored, so calling AddItems again restores a topic that was dropped from
                // DistinctTopics.
                if (it is MqttItem mitem)
                {
                    if (!DistinctTopics.Contains(mitem.Topic))
                    {
                        DistinctTopics.Add(mitem.Topic);
                    }
                }
            });

            // Only items that were not already stored are bound to this subscription, given its
            // rate and made active.
            foreach (EItem add_this_item in additional_items)
            {
                add_this_item.Subscription = this;
                add_this_item.Properties.UpdateRate = UpdateRate;
                add_this_item.Active = true;
            }

            Items.AddRange(additional_items);

            // For a publisher the foreach loop uses MqttItem as its loop type, which casts each
            // element, so any non-MqttItem in items throws InvalidCastException here.
            if (Server is MqttServerPublisher publisher)
            {
                List<MqttItem> not_initial = new List<MqttItem>();
                foreach (MqttItem item in items)
                {
                    if (!item.PublishedBirthCertificate)
                    {
                        not_initial.Add(item);
                    }
                }

                // Birth certificates go out once per distinct topic and only for SparkplugB. For
                // example, items A1 and A2 on topic A without a birth certificate and B1 on topic
                // B with one give a single SendBirthCertificateByTopic call for A.
                if (not_initial.Any() && publisher.ServiceType == ServiceType.SparkplugB)
                {
                    foreach (string topic in not_initial.Select(i => i.Topic).Distinct())
                    {
                        publisher.SendBirthCertificateByTopic(topic);
                    }
                }
            }

            // Refreshes the server's active-item diagnostic once the item list has changed.
            Server.UpdateActiveItemDiagnostic();
            return true;
        }

        /// <summary>
        /// Returns false only when nothing is stored; every later path returns true, including the
        /// ones that log a caught exception.
        /// </summary>
        public bool RemoveItems(List<EItem> items)
        {
            bool successful = false;

            if (Items == null || Items.Count == 0)
            {
                return successful;
            }

            // As in AddItems, the MqttItem loop type casts each element, so every entry in items
            // must be an MqttItem.
            foreach (MqttItem item in items)
            {
                if (DistinctTopics.Contains(item.Topic))
                {
                    DistinctTopics.Remove(item.Topic);
                }

                if (Items.Contains(item))
                {
                    Items.Remove(item);
                }
                // Each item passed in is detached and disabled, whether or not it was found in
                // Items.
                item.Subscription = null;
                item.Active = false;
                item.State = EItem.ItemState.Disconnected;
                item.Enabled = false;

                // The publisher also indexes items by BrowsePath, so the entry is removed there as
                // well to stop it being published.
                if (Server is MqttServerPublisher pub)
                {
                    if (pub.Items.ContainsKey(item.BrowsePath))
                    {
                        pub.Items.Remove(item.BrowsePath);
                    }
                }

                // Items using OPC UA status codes get StatusCodes.Bad; the others get the numeric
                // quality passed to SetQuality. The publisher branch below republishes items with
                // this quality.
                if (item.Properties.UseStatusCode)
                {
                    item.Properties.StatusCode = StatusCodes.Bad;
                }
                else
                {
                    item.Properties.SetQuality(8u);
                }
            }

            // A subscriber stops its timer as soon as no items remain stored, whether or not they
            // were enabled.
            if (Server is MqttServerSubscriber)
            {
                if (!Items.Any())
                {
                    StopPollingThread();
                }
            }

            if (Server is MqttServerSubscriber subscriber)
            {
                try
                {
                    // With a subscribe-to-everything connection no topic was subscribed for these
                    // items, so none is released.
                    if (subscriber.SubscribeToEverything)
                    {
                        // Don't need to do anything
                        return true;
                    }

                    // Non-MQTT items are dropped, and each group holds the removed items of one
                    // ServiceType so that the right topic form is unsubscribed.
                    IEnumerable<IGrouping<ServiceType, MqttItem>> server_types = GroupMqttItemsByServerType(items);

                    foreach (IGrouping<ServiceType, MqttItem> st in server_types)
                    {
                        switch (st.Key)
                        {
                            case ServiceType.SparkplugB:
                                {
                                    // SparkplugB items are subscribed through their wildcard
                                    // topic, so both the check and the unsubscribe use the
                                    // wildcard form. A topic is released only if no subscription
                                    // on this subscriber, this one included, still has an item
                                    // matching it. The removed items are already gone from Items,
                                    // so they are not counted.
                                    foreach (string topic in st.GetDisticTopics())
                                    {
                                        string wild_topic = SparkplugB.ConvertToWildCardTopic(topic);
                                        if (subscriber.SubscribedTopics.Contains(wild_topic))
                                        {
                                            // Scans every item of every subscription on the server
                                            // for each topic, so the cost grows with both counts.
                                            bool used_by_another = subscriber.Subscriptions.Values.Where(s => s.Items.Where(i => i is MqttItem m && m.MatchTopic(wild_topic)).Any()).Any();

                                            if (!used_by_another)
                                            {
                                                subscriber.WriteEventLog("Attempting to unsubscribe from topic \"{0}\"", wild_topic);
                                                subscriber.UnsubscribeFromTopic(wild_topic);
                                                subscriber.UnsubscribeFromNDEATH(wild_topic);
                                            }
                                        }
                                    }

                                    break;
                                }

                            case ServiceType.WEBSOCKET_MQTT_TAHU_SUBSCRIBER:
                            case ServiceType.WEBSOCKET_MQTT_JSON_SUBSCRIBER:
                                {
                                    // These service types match, check and unsubscribe the item's
                                    // own topic, and release its JSON NDEATH subscription instead
                                    // of the SparkplugB one.
                                    foreach (string topic in st.GetDisticTopics())
                                    {
                                        string wild_topic = SparkplugB.ConvertToWildCardTopic(topic);
                                        if (subscriber.SubscribedTopics.Contains(topic))
                                        {
                                            bool used_by_another = subscriber.Subscriptions.Values.Where(s => s.Items.Where(i => i is MqttItem m && m.MatchTopic(topic)).Any()).Any();

                                            if (!used_by_another)
                                            {
                                                subscriber.WriteEventLog("Attempting to unsubscribe from topic \"{0}\"", topic);
                                                subscriber.UnsubscribeFromTopic(topic);
                                                subscriber.UnsubscribeFromJsonNDEATH(topic);
                                            }
                                        }
                                    }

                                    break;
                                }

                            default:
                                {
                                    // Other service types skip the SubscribedTopics check and
                                    // unsubscribe any topic that no remaining item matches.
                                    foreach (string topic in st.GetDisticTopics())
                                    {
                                        bool used_by_another = subscriber.Subscriptions.Values.Where(s => s.Items.Where(i => i is MqttItem m && m.MatchTopic(topic)).Any()).Any();

                                        if (!used_by_another)
                                        {
                                            subscriber.WriteEventLog("Attempting to unsubscribe from topic \"{0}\"", topic);
                                            subscriber.UnsubscribeFromTopic(topic);
                                        }
                                    }

                                    break;
                                }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and do not stop the diagnostic update and the true
                    // result below.
                    subscriber.WriteLog(ex);
                }
            }
            else if (Server is MqttServerPublisher publisher)
            {
                try
                {
                    // Each distinct topic among the removed items is handled once; the `as` cast
                    // yields null for a non-MqttItem, and reading Topic then throws into the catch
                    // below.
                    foreach (string topic in items.Select(i => (i as MqttItem).Topic).Distinct())
                    {
                        if (publisher.ServiceType == ServiceType.SparkplugB)
                        {
                            // If there are no active items remaining for this topic, send a Device Death message else republish with "disconnected" quality
                            if (!publisher.Subscriptions.Values.Where(s => s.Items.Where(i => i is MqttItem m && m.MatchDeviceLevel(topic)).Any()).Any())
                            {
                                // The death-type topic is derived from the item topic, and the
                                // payload comes from SparkplugB.InProcEncodeDDeathPayload.
                                string birth_topic = SparkplugB.ConvertToDeathCommandTypeTopic(topic);
                                Payload dbirth_payload = SparkplugB.InProcEncodeDDeathPayload();

                                if (publisher.Publish(birth_topic, dbirth_payload))
                                {
                                    publisher.WriteLog(true, "Published Device Death Certificate to topic \"{0}\"", birth_topic);
                                }
                                else
                                {
                                    publisher.WriteLog(true, "Could not successfully publish Device Death Certificate to topic \"{0}\"", birth_topic);
                                }
                            }
                            else
                            {
                                // Only the removed items at this device level are republished,
                                // carrying the bad quality or status set above. The query is lazy
                                // and is evaluated again by Count for the log line.
                                var republish = items.Where(p => p is MqttItem m && m.MatchDeviceLevel(topic));
                                if (publisher.PublishEItems(topic, republish))
                                {
                                    publisher.WriteLog(true, "Published {0} item(s) with disconnected quality", republish.Count());
                                }
                            }
                        }
                        else if (publisher.ServiceType == ServiceType.WEBSOCKET_MQTT_TAHU_SUBSCRIBER)
                        {
                            // Same decision as the SparkplugB branch, but the death topic comes
                            // from MqttJson and the payload is a plain string.
                            if (!publisher.Subscriptions.Values.Where(s => s.Items.Where(i => i is MqttItem m && m.MatchDeviceLevel(topic)).Any()).Any())
                            {
                                string death_topic = MqttJson.ConvertToDeathCommandTypeTopic(topic);

                                if (publisher.Publish(death_topic, "Connection Timeout"))
                                {
                                    publisher.WriteLog(true, "Published Device Death Certificate to topic \"{0}\"", death_topic);
                                }
                                else
                                {
                                    publisher.WriteLog(true, "Could not successfully publish Device Death Certificate to topic \"{0}\"", death_topic);
                                }
                            }
                            else
                            {
                                var republish = items.Where(p => p is MqttItem m && m.MatchDeviceLevel(topic));
                                if (publisher.PublishEItems(topic, republish))
                                {
                                    publisher.WriteLog(true, "Published {0} item(s) with disconnected quality", republish.Count());
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    publisher.WriteLog(ex);
                }
            }

            Server.UpdateActiveItemDiagnostic();
            return true;

        }

        /// <summary>
        /// Refresh does nothing.
        /// </summary>
        public void Refresh() { }

        /// <summary>
        /// Returns true without changing UpdateRate or the timer interval.
        /// </summary>
        public bool Modify(int updaterrate)
        {
            return true;
        }

        /// <summary>
        /// Runs in a fixed order: item flags and topics first, then the subscription's Enabled
        /// flag, the poll snapshot, the broker subscriptions and the timer, and finally the
        /// diagnostic. Returns the same list instance it was given.
        /// </summary>
        public List<EItem> EnableItems(List<EItem> items, bool enable)
        {
            foreach (MqttItem item in items)
            {
                item.Enabled = enable;
                // State becomes Asynchronous for both enabling and disabling.
                item.State = EItem.ItemState.Asynchronous;
                // When the stored entry is found by reference, its Enabled flag is set as well.
                if (Items.Contains(item) && Items.Find(i => i == item) != null)
                {
                    Items.Find(i => i == item).Enabled = enable;
                }

                if (enable)
                {
                    // An incoming item without a topic that is not itself stored takes Topic and
                    // PublishName from the stored item with the same BrowsePath. For example, an
                    // item with BrowsePath P and no topic picks up topic T from the stored item at
                    // P.
                    if (item.Topic == null && !Items.Contains(item))
                    {
                        // We will always know about this item by now.
                        if (Items.FirstOrDefault(x => x.BrowsePath == item.BrowsePath) is MqttItem sitem)
                        {
                            item.Topic = sitem.Topic;
                            item.PublishName = sitem.PublishName;
                        }
                    }

                    // Items still without a topic stay enabled but add nothing to DistinctTopics,
                    // so no broker subscription is made for them.
                    if (item.Topic == null)
                    {
                        continue;
                    }

                    if (!DistinctTopics.Contains(item.Topic))
                    {
                        DistinctTopics.Add(item.Topic);
                    }
                }
                else
                {
                    // Disabling drops the item's topic from the set, so the subscribe loops below
                    // no longer cover it.
                    if (DistinctTopics.Contains(item.Topic))
                    {
                        DistinctTopics.Remove(item.Topic);
                    }
                }
            }

            // Any enable call turns the subscription on, but it is turned off only when no stored
            // item is enabled. For example, with two stored items, disabling one leaves Enabled
            // true.
            if (!enable)
            {
                if (!Items.Where(i => i.Enabled).Any())
                {
                    Enabled = enable;
                }
            }
            else
            {
                Enabled = enable;
            }

            // Rebuilt after the flags change so the next tick polls exactly the items that are now
            // enabled.
            UpdateSubscriptionPollingList();

            // This block also runs after a disable call that leaves Enabled true, and then
            // subscribes to every remaining topic.
            if (Enabled)
            {
                if (Server is MqttServerPublisher publisher)
                {
                    if (publisher.ServiceType == ServiceType.SparkplugB)
                    {
                        try
                        {
                            // Initial subscribe
                            foreach (string topic in DistinctTopics)
                            {
                                // Only topics in the SparkplugB namespace get command
                                // subscriptions; any other topic is skipped.
                                if (!topic.StartsWith(SparkplugB.Namespace))
                                {
                                    continue;
                                }

                                // The publisher subscribes to the node (NCMD) and device (DCMD)
                                // command topics derived from each data topic so it can receive
                                // commands. The SubscribedTopics check avoids subscribing twice.
                                string ncmd_topic = SparkplugB.ConvertToNCMDTopic(topic);
                                if (!publisher.SubscribedTopics.Contains(ncmd_topic))
                                {
                                    publisher.SubscribeToTopic(ncmd_topic);
                                }

                                string dcmd_topic = SparkplugB.ConvertToDCMDTopic(topic);
                                if (!publisher.SubscribedTopics.Contains(dcmd_topic))
                                {
                                    publisher.SubscribeToTopic(dcmd_topic);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLog(ex);
                        }
                    }
                    else if (publisher.ServiceType == ServiceType.EVOSCADA_MQTT_TAHU_SUBSCRIBER)
                    {
                        try
                        {
                        }
                        catch (Exception ex)
                        {
                            WriteLog(ex);
                        }
                    }
                }
                else if (Server is MqttServerSubscriber subscriber)
                {
                    // The "#" multi-level wildcard subscription is released before the specific
                    // topics below are subscribed.
                    subscriber.ManualUnsubscribeFromTopic("#");

                    switch (subscriber.ServiceType)
                    {
                        case (ServiceType.SparkplugB):
                            {
                                try
                                {
                                    // Every topic is passed the whole items list, so
                                    // PendingRebirth is set again and a rebirth request is sent
                                    // once per topic.
                                    foreach (string topic in DistinctTopics)
                                    {
                                        SparkplugBSubscribe(subscriber, topic, items);
                                    }

                                    subscriber.WriteLog("Enabled {0} items in MqttServerSubscriber subscription", items.Count);
                                }
                                catch (Exception ex)
                                {
                                    subscriber.WriteLog(ex);
                                }

                                break;
                            }

                        case (ServiceType.EVOSCADA_MQTT_TAHU_SUBSCRIBER):
                            {
                                try
                                {
                                    // This service type subscribes to the exact topic, with no
                                    // wildcard form and no NDEATH subscription.
                                    foreach (string topic in DistinctTopics)
                                    {
                                        subscriber.WriteEventLog("Attempting to subscribe to topic \"{0}\"", topic);
                                        if (!subscriber.SubscribedTopics.Contains(topic))
                                        {
                                            if (!subscriber.SubscribeToTopic(topic))
                                            {
                                                subscriber.WriteEventLog("Could not subscribe to topic \"{0}\"", topic);
                                            }
                                        }
                                        else
                                        {
                                            subscriber.WriteEventLog("\"{0}\" already subscribed to topic \"{1}\"", subscriber.UserFriendlyName, topic);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    subscriber.WriteLog(ex);
                                }

                                break;
                            }

                        case ServiceType.WEBSOCKET_MQTT_TAHU_SUBSCRIBER:
                        case ServiceType.MQTT_JSON_SUBSCRIBER:
                        case ServiceType.WEBSOCKET_MQTT_JSON_SUBSCRIBER:
                            {
                                try
                                {
                                    // Null or empty topics are skipped. Topics in the SparkplugB
                                    // namespace take the SparkplugB path, and SubscribeToNDEATH is
                                    // also called here whatever the value of
                                    // SubscribeToEverything. Any other topic takes the JSON path.
                                    foreach (string topic in DistinctTopics)
                                    {
                                        if (string.IsNullOrEmpty(topic))
                                        {
                                            continue;
                                        }
                                        else if (topic.StartsWith(SparkplugB.Namespace))
                                        {
                                            SparkplugBSubscribe(subscriber, topic, items);
                                            subscriber.SubscribeToNDEATH(topic);
                                        }
                                        else
                                        {
                                            // For MqttJson-namespace topics the rebirth request is
                                            // sent even when SubscribeToEverything is set; only
                                            // the exact subscription and the JSON NDEATH
                                            // subscription depend on it.
                                            if (topic.StartsWith(MqttJson.Namespace))
                                            {
                                                // Request a rebirth.
                                                subscriber.SendRebirthRequest(topic);
                                            }

                                            if (!subscriber.SubscribeToEverything)
                                            {
                                                subscriber.WriteEventLog("Attempting to subscribe to topic \"{0}\"", topic);
                                                if (!subscriber.SubscribedTopics.Contains(topic))
                                                {
                                                    if (!subscriber.SubscribeToTopic(topic))
                                                    {
                                                        subscriber.WriteEventLog("Could not subscribe to topic \"{0}\"", topic);
                                                    }
                                                }
                                                else
                                                {
                                                    subscriber.WriteEventLog("\"{0}\" already subscribed to topic \"{1}\"", subscriber.UserFriendlyName, topic);
                                                }

                                                subscriber.SubscribeToJsonNDEATH(topic);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    subscriber.WriteLog(ex);
                                }

                                break;
                            }
                    }
                }
            }

            // The timer is started on any enable call and stopped on a disable call only when no
            // stored item is enabled, matching the Enabled rule above.
            if (Server is MqttServerSubscriber subs)
            {

                try
                {
                    if (enable)
                    {
                        StartPollingThread();
                    }
                    else if (!Items.Any() || !Items.Where(i => i.Enabled).Any())
                    {
                        StopPollingThread();
                    }
                }
                catch (Exception ex)
                {
                    subs.WriteLog(ex);
                }

            }

            Server.UpdateActiveItemDiagnostic();

            return items;
        }

        /// <summary>
        /// Only sets Enabled on every stored item and returns them in a new list. It changes no
        /// topics, no broker subscriptions, no timer and no diagnostics.
        /// </summary>
        public List<EItem> EnableItems(bool enable)
        {
            List<EItem> items = new List<EItem>();

            foreach (EItem item in Items)
            {
                item.Enabled = enable;
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Returns the list passed in unchanged; nothing is read.
        /// </summary>
        public List<EItem> ReadItems(List<EItem> items)
        {
            return items;
        }

        /// <summary>
        /// Writes nothing and always returns true.
        /// </summary>
        public bool Write(List<ItemContainer> ItemValues)
        {

            return true;
        }

        public void Enable(bool enable)
        {      //sets the enablement for the subscription for polling
            // The timer keeps running; PollingThreadAsync checks Enabled on each tick, so ticks do
            // nothing while it is false.
            Enabled = enable;
            Server.UpdateActiveItemDiagnostic();
        }

        //------------------------------------------------------------
        // Polling Thread Functions
        //------------------------------------------------------------
        public void StartPollingThread()
        {
            // The Elapsed handler is attached only when the timer is not already running. Because
            // StopPollingThread discards the timer, each restart builds a new one instead of
            // adding a second handler to the old one. The log line is written even when the timer
            // was already running.
            Timer = Timer ?? new System.Timers.Timer();
            if (!Timer.Enabled)
            {
                Timer.Enabled = true;
                Timer.Interval = UpdateRate;
                Timer.Elapsed += PollingThreadAsync;
                Timer.Start();
            }

            WriteLog("\"{0}\" started polling thread", Name);
        }

        public void StopPollingThread()
        {
            try
            {
                // Setting Timer to null makes the next StartPollingThread create a fresh timer
                // with the current UpdateRate.
                if (Timer != null && Timer.Enabled)
                {
                    Timer.Enabled = false;
                    Timer.Stop();
                }
                Timer = null;
                WriteLog("\"{0}\" stopped polling thread", Name);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Unless the connection subscribes to everything, this subscribes to the wildcard form of
        /// the topic and its NDEATH. In every case it then flags the matching items as pending
        /// rebirth and asks the node to republish its birth.
        /// </summary>
        private void SparkplugBSubscribe(MqttServerSubscriber subscriber, string topic, List<EItem> items)
        {
            if (!subscriber.SubscribeToEverything)
            {
                string spb_tpc = SparkplugB.ConvertToWildCardTopic(topic);
                subscriber.WriteEventLog("Attempting to subscribe to topic \"{0}\"", spb_tpc);
                if (!subscriber.SubscribedTopics.Contains(spb_tpc))
                {
                    if (!subscriber.SubscribeToTopic(spb_tpc))
                    {
                        subscriber.WriteEventLog("Could not subscribe to topic \"{0}\"", spb_tpc);
                    }
                }
                else
                {
                    subscriber.WriteEventLog("\"{0}\" already subscribed to topic \"{1}\"", subscriber.UserFriendlyName, spb_tpc);
                }

                subscriber.SubscribeToNDEATH(topic);
            }

            foreach (MqttItem item in items)
            {
                // Items whose BrowsePath is not in the subscriber's PropertiesDictionary are
                // skipped; the MqttItem loop type casts every element.
                if (subscriber.PropertiesDictionary.ContainsKey(item.BrowsePath))
                {
                    subscriber.PropertiesDictionary[item.BrowsePath].PendingRebirth = true;
                }
            }

            // Now send the rebirth request.
            // First find the node part of the topic, then write up a topic by the rebirth command "NCMD".

            string node_wild_card = SparkplugB.ConvertToNodeWildCardTopic(topic);
            // The rebirth command is addressed to the node, so the topic is first reduced to its
            // node-level wildcard and then rewritten as the rebirth command topic.
            string rebirth_topic = SparkplugB.WriteRebirthTopic(node_wild_card);

            if (subscriber.SendRebirthRequest(rebirth_topic))
            {
                subscriber.WriteLog("Successfully sent Rebirth Request Command to \"" + rebirth_topic + "\"");
            }
            else
            {
                subscriber.WriteLog("Could not successfully send Rebirth Request Command to \"" + rebirth_topic + "\"");
            }
        }

        /// <summary>
        /// This async void Elapsed handler has no caller that can observe a thrown exception, so
        /// this try/catch is the only place poll failures are logged. System.Timers.Timer does not
        /// wait for a handler to finish, so a poll that lasts longer than UpdateRate overlaps the
        /// next tick.
        /// </summary>
        private async void PollingThreadAsync(object sender, ElapsedEventArgs e)
        {
            MqttServerSubscriber subscriber;
            try
            {
                if (Enabled && Server is MqttServerSubscriber)
                {
                    // We may have to poll the Enterprise to check if we have certain properties.

                    subscriber = Server as MqttServerSubscriber;

                    // Passes the snapshot built by UpdateSubscriptionPollingList; a rebuild during
                    // the await does not change the list this call already holds.
                    List<EItem> server_poll_items = await subscriber.PollServerItemsAsync(subscription_poll_items);

                    // A null or empty poll result raises no event.
                    if (server_poll_items != null && server_poll_items.Any())
                    {
                        DataChanged(this, server_poll_items);
                    }
                }
            }
            catch (Exception error)
            {
                WriteLog(error);
            }
        }

        private void UpdateSubscriptionPollingList()
        {
            // Only items whose Enabled flag is set at this moment are polled until the next
            // rebuild.
            subscription_poll_items = new List<EItem>();

            foreach (EItem item in Items)
            {
                if (item.Enabled)
                {
                    subscription_poll_items.Add(item);
                }
            }
        }

        /// <summary>
        /// Exceptions go to the log of whichever server type this is; for any other server type
        /// they are not logged.
        /// </summary>
        private void WriteLog(Exception error)
        {
            if (Server is MqttServerSubscriber subscriber)
            {
                subscriber.WriteLog(error);
            }
            else if (Server is MqttServerPublisher publisher)
            {
                publisher.WriteLog(error);
            }
        }

        private void WriteLog(string format, params object[] args)
        {
            // Messages are prefixed with the class name, for example "MqttSubscription - ..."
            // before formatting.
            format = typeof(MqttSubscription).Name + " - " + format;

            if (Server is MqttServerSubscriber subscriber)
            {
                subscriber.WriteLog(format, args);
            }
            else if (Server is MqttServerPublisher publisher)
            {
                publisher.WriteLog(format, args);
            }
        }

        /// <summary>
        /// Keeps only MqttItem entries and groups them by ServiceType, so RemoveItems can apply
        /// each service type's unsubscribe rules.
        /// </summary>
        private static IEnumerable<IGrouping<ServiceType, MqttItem>> GroupMqttItemsByServerType(List<EItem> items)
        {
            List<MqttItem> mqttItems = new List<MqttItem>();

            foreach (EItem item in items)
            {
                if (item is MqttItem mqttItem)
                {
                    mqttItems.Add(mqttItem);
                }
            }

            return mqttItems.GroupByServiceType();
        }
    }
}
