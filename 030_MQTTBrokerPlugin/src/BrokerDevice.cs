using Debugging;
using MqttBroker;
using MQTT = MQTT_Library.MQTT;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.Eclipse.Tahu.Protobuf;
using PlugIn;
using Resources;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Google.Protobuf;
using ItemContainer = PlugIn.ItemContainer;
using ItemProperties = PlugIn.ItemProperties;

namespace MQTT_Broker_Plugin
{
    /// <summary>
    /// The MQTT broker service's device: runs the broker on the TCP port of the plug-in's configuration (the
    /// PluginConfigLocation file the broker tab writes, default 1883) and turns every topic published to it into a
    /// tag with the topic's levels as branches. Sparkplug B metrics become tags below their device's topic (message
    /// type left out), records of a JSON list with an ID become tags below their topic, any other payload is the
    /// value of the topic's own tag. A write to a tag publishes the value on its topic.
    /// </summary>
    public class BrokerDevice : IDevice
    {
        public const int DefaultTcpPort = 1883;

        public Guid UniqueID { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = "MQTT Broker";
        public string NodeID { get; set; }
        public bool Connected { get; set; }
        public Dictionary<string, string> ConfigurationSettings { get; set; } = new Dictionary<string, string>();
        public int TcpPort { get; private set; } = DefaultTcpPort;

        private Broker m_broker;
        private readonly object m_lock = new object();
        private readonly Dictionary<string, IDeviceChild> Children = new Dictionary<string, IDeviceChild>();
        /// <summary>Every node created so far, by ItemID, with the nodes above it.</summary>
        private readonly Dictionary<string, ChildReference> Lookup = new Dictionary<string, ChildReference>();
        private readonly Dictionary<uint, DeviceSubscription> Subscriptions = new Dictionary<uint, DeviceSubscription>();
        /// <summary>Sparkplug B metric names by "device topic#alias", from the birth messages.</summary>
        private readonly Dictionary<string, string> MetricAliases = new Dictionary<string, string>();

        #region Lifecycle

        /// <summary>
        /// Reads the TCP port from the configuration file (MQTTBroker/Configuration/TcpPort, as the broker tab saves
        /// it); without the file or a valid port the default stays.
        /// </summary>
        public bool LoadArguments(NameValueCollection appsettings)
        {
            string path = ConfigurationSettings.TryGetValue("PluginConfigLocation", out string location) ? location : appsettings?["PluginConfigLocation"];
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                string port = XDocument.Load(path).Root?.Element("Configuration")?.Element("TcpPort")?.Attribute("Value")?.Value;
                if (int.TryParse(port, out int value) && value > 0)
                    TcpPort = value;
            }
            return true;
        }

        public bool Initialize()
        {
            m_broker = new Broker(TcpPort);
            m_broker.MessagePublished += Broker_MessagePublished;
            return true;
        }

        public bool Connect()
        {
            try
            {
                m_broker.Start();
                Connected = true;
            }
            catch (SocketException e)
            {
                LogTrace.WriteError(e);
                Connected = false;
            }
            return Connected;
        }

        public void Disconnect()
        {
            m_broker?.Stop();
            Connected = false;
        }

        #endregion

        #region Address space

        public List<IDeviceChild> Browse()
        {
            lock (m_lock)
                return Children.Values.ToList();
        }

        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {
            lock (m_lock)
                return nodetobrowse.Browse();
        }

        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            lock (m_lock)
                return Lookup.TryGetValue(Identifier, out ChildReference reference) ? reference : new ChildReference();
        }

        public void RemoveChildByID(string itemid)
        {
            lock (m_lock)
                Lookup.Remove(itemid);
        }

        /// <summary>
        /// The tag of a topic (or of a record or metric below it), created on first sight with its branches and its
        /// Topic attribute. A branch that stood where the tag belongs becomes the tag, keeping its children.
        /// </summary>
        private BrokerItem GetOrCreateItem(string itemid, string topic)
        {
            lock (m_lock)
            {
                if (Lookup.TryGetValue(itemid, out ChildReference known) && known.TheChild is BrokerItem item)
                    return item;

                string[] levels = MQTT.PublishPacket.Split(itemid);
                Dictionary<string, IDeviceChild> collection = Children;
                var browsepath = new List<IDeviceChild>();
                string id = null;
                for (int i = 0; i < levels.Length; i++)
                {
                    id = id == null ? levels[i] : id + MQTT.TopicSeparator + levels[i];
                    bool last = i == levels.Length - 1;
                    collection.TryGetValue(id, out IDeviceChild child);
                    if (child == null || (last && !(child is BrokerItem)))
                    {
                        if (last)
                        {
                            item = new BrokerItem(id, levels[i]) { Topic = topic };
                            if (child != null)
                                item.Children = child.Children;
                            item.CreateAttributes();
                            var attribute = (BrokerItem)item.Children[$"{id}/Topic"];
                            attribute.Properties.Writeable = false;
                            attribute.SetProperties(topic, 0, DateTime.UtcNow);
                            Lookup[attribute.ItemID] = new ChildReference { TheChild = attribute, BrowsePath = browsepath.Concat(new[] { item }).ToList() };
                            child = item;
                        }
                        else
                        {
                            child = new BrokerBranch(id, levels[i]);
                        }
                        collection[id] = child;
                        Lookup[id] = new ChildReference { TheChild = child, BrowsePath = new List<IDeviceChild>(browsepath) };
                    }
                    browsepath.Add(child);
                    collection = child.Children;
                }
                return (BrokerItem)browsepath.Last();
            }
        }

        #endregion

        #region Published messages

        private void Broker_MessagePublished(string topic, byte[] payload)
        {
            // "$" topics ($SYS, the client's $CMD requests) are the broker's own, not data.
            if (topic.StartsWith("$"))
                return;

            if (MQTT.GetTopicType(topic) == MQTT.TopicType.Spark && Payload.Parser.TryParse(payload, out Payload sparkplug))
                ApplySparkplugB(topic, sparkplug);
            else
                ApplyJson(topic, Encoding.UTF8.GetString(payload));
        }

        /// <summary>
        /// Birth and data messages: each metric is the tag "namespace/group/node[/device]/metric"; a birth sets its
        /// properties whatever their time, a data message only a newer value. A metric sent by alias takes the name
        /// its birth gave.
        /// </summary>
        private void ApplySparkplugB(string topic, Payload payload)
        {
            bool birth = SparkplugB.IsBirthMessageType(topic);
            if (!birth && !SparkplugB.IsDataMessageType(topic))
                return;

            string path = SparkplugB.RemoveMessageLevelTopic(topic);
            foreach (Payload.Types.Metric metric in payload.Metrics)
            {
                string name = metric.Name;
                string alias = $"{path}#{metric.Alias}";
                if (metric.HasAlias && !string.IsNullOrEmpty(name))
                    MetricAliases[alias] = name;
                else if (string.IsNullOrEmpty(name) && (!metric.HasAlias || !MetricAliases.TryGetValue(alias, out name)))
                    continue;

                if (metric.Timestamp == 0)
                    metric.Timestamp = payload.Timestamp;
                GetOrCreateItem(path + MQTT.TopicSeparator + name, topic).SetProperties(metric, birth);
            }
        }

        /// <summary>
        /// A JSON list of records with an ID (the client's JSON VQT list, or its birth list with DataType) sets the
        /// tags "topic/ID"; any other payload, JSON or text, is the value of the topic's tag.
        /// </summary>
        private void ApplyJson(string topic, string text)
        {
            JToken token;
            try
            {
                token = JToken.Parse(text);
            }
            catch (JsonReaderException)
            {
                token = new JValue(text);
            }

            if (token is JArray array && array.Count > 0 && array.All(t => t is JObject record && !string.IsNullOrEmpty((string)record["ID"])))
            {
                foreach (JObject record in array.Cast<JObject>())
                {
                    try
                    {
                        BrokerItem item = GetOrCreateItem(topic + MQTT.TopicSeparator + (string)record["ID"], topic);
                        if (record["DataType"] != null)
                            item.SetProperties(record.ToObject<JItemProperties>());
                        else
                            item.SetProperties(record.ToObject<JItemVQT>());
                    }
                    catch (Exception e)
                    {
                        LogTrace.WriteError(e);
                    }
                }
            }
            else
            {
                GetOrCreateItem(topic, topic).SetProperties(token, DateTime.UtcNow);
            }
        }

        #endregion

        #region Subscriptions

        public bool CheckUpdateRate(ref int rate)
        {
            // Published values are held at once, so any rate will do.
            return true;
        }

        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            lock (Subscriptions)
            {
                if (!Subscriptions.TryGetValue((uint)updateRate, out DeviceSubscription subscription))
                {
                    subscription = new BrokerSubscription(sName, updateRate);
                    Subscriptions.Add((uint)updateRate, subscription);
                }
                if (active)
                    subscription.Enable(true);
                return subscription;
            }
        }

        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            lock (Subscriptions)
            {
                Subscription.Enable(false);
                Subscription.RemoveItems(Subscription.Items.Values.ToList());
                return Subscriptions.Remove((uint)Subscription.UpdateRate);
            }
        }

        #endregion

        #region Data

        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            return items.Select(i => new ItemContainer(i, i.Properties.Value, i.Properties.StatusCode, i.Properties.SourceTimestamp)).ToList();
        }

        /// <summary>
        /// Publishes each value on its tag's topic, as the tag's kind is published: a Sparkplug B metric as a command
        /// (NCMD/DCMD) to its node or device, a record as a JSON VQT list of one, a topic's own tag as JSON. The
        /// broker hands the message back like any other, so a JSON tag takes the value from it.
        /// </summary>
        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            foreach (ItemContainer container in itemcontainers)
            {
                if (!(container.Item is BrokerItem item) || !item.Properties.Writeable || string.IsNullOrEmpty(item.Topic) || m_broker == null)
                {
                    container.StatusCode = 0x80730000;
                    container.Item.Properties.ResultID = unchecked((int)container.StatusCode);
                    continue;
                }

                string topic = item.Topic;
                byte[] payload;
                if (MQTT.GetTopicType(topic) == MQTT.TopicType.Spark)
                {
                    string path = SparkplugB.RemoveMessageLevelTopic(topic);
                    var metric = new Payload.Types.Metric { Name = item.ItemID.Substring(path.Length + 1), Timestamp = SparkplugB.GetTimestamp() };
                    SetMetricValue(metric, container.Value);
                    var command = new Payload { Timestamp = metric.Timestamp };
                    command.Metrics.Add(metric);
                    topic = SparkplugB.ConvertToCommandTypeTopic(topic);
                    payload = command.ToByteArray();
                }
                else if (item.ItemID != topic)
                {
                    DateTime now = DateTime.UtcNow;
                    var vqt = new JItemVQT { ID = item.ItemID.Substring(topic.Length + 1), Value = container.Value, SourceTimestamp = now, ServerTimestamp = now, StatusCode = container.StatusCode };
                    payload = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new[] { vqt }));
                }
                else
                {
                    payload = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(container.Value));
                }

                m_broker.Publish(topic, payload, false);
                container.StatusCode = 0;
                item.Properties.ResultID = 0;
            }
            return itemcontainers;
        }

        /// <summary>The metric's data type and value field for a written value.</summary>
        private static void SetMetricValue(Payload.Types.Metric metric, object value)
        {
            metric.Datatype = SparkplugB.ConvertToSparkplugBType(value.GetType());
            switch (value)
            {
                case bool b: metric.BooleanValue = b; break;
                case float f: metric.FloatValue = f; break;
                case double d: metric.DoubleValue = d; break;
                case string s: metric.StringValue = s; break;
                case long l: metric.LongValue = unchecked((ulong)l); break;
                case ulong ul: metric.LongValue = ul; break;
                case uint ui: metric.IntValue = ui; break;
                case DateTime dt: metric.LongValue = SparkplugB.ConvertTimestamp(dt.ToUniversalTime()); break;
                case sbyte _:
                case byte _:
                case short _:
                case ushort _:
                case int _: metric.IntValue = unchecked((uint)Convert.ToInt32(value)); break;
                default: metric.StringValue = Convert.ToString(value, CultureInfo.InvariantCulture); break;
            }
        }

        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            return items;
        }

        public void AllSessionsClosed()
        {
        }

        #endregion
    }
}
