using System;
using System.Linq;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Xml;
using System.Threading;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Diagnostics;
using Debugging;
using Newtonsoft.Json;
using Resources.Extensions;

namespace Resources
{
    /// <summary>
    /// Nested branches are written as "Branch" elements, and ReadXml finds child branches by that
    /// element name.
    /// </summary>
    [XmlRoot(ElementName = "Branch")]
    [Serializable]
    public class MqttBranch : EBranch, IXmlSerializable
    {
        public string Topic { get; set; }
        public bool HasTopicBrowsePath { get { return !string.IsNullOrEmpty(TopicBrowsePath); } }
        public string TopicBrowsePath { get; set; }

        public bool BrowsingState { get; set; } = false;
        public short BrowsingPacketID { get; set; } = -1;

        private bool _first_browse = true;
        public readonly object m_lock = new object();
        private bool m_done_override_subbranch = false;

        /// <summary>
        /// BrowsePath drops the server's own path and separator. For publish/subscribe servers the
        /// directory separator becomes the topic separator, so the path reads as a topic below the
        /// server.
        /// </summary>
        public MqttBranch(Resource parent, string name)
            : base(parent, name)
        {
            // remove server name from browsepath
            this.BrowsePath = this.BrowsePath.Replace($"{Server.BrowsePath}{this.DirectoryPathSeparator}", "");
            if (this.Server is MqttServerSubscriber || this.Server is MqttServerPublisher)
            {
                this.BrowsePath = this.BrowsePath.Replace(this.DirectoryPathSeparator,MQTT_Library.MQTT.TopicSeparator);
            }
        }

        /// <summary>
        /// Used by XmlSerializer. Parent is assigned after deserialization by the reading branch.
        /// </summary>
        internal MqttBranch() : base(null, null) { }

        public override List<Resource> Browse()
        {
            try
            {
                // Runs before browsing so the wildcard node already registered on the subscriber
                // is replaced by this branch, with its children, before more are collected.
                if (!m_done_override_subbranch && this.Server is MqttServerSubscriber sub)
                {
                    OverrideExistingSubranch(sub);
                }

                if (this.Server is MqttServerSubscriber mqttserver)
                {
                    // brokers that already deliver everything, and the public test broker, are not browsed
                    if (!mqttserver.SubscribeToEverything && !mqttserver.Url.ToLower().Contains("test.mosquitto.org"))
                    {
                        // Expert browsing is used only when the broker reports both browsing
                        // support and expert mode; every other broker falls back to
                        // subscribe-and-wait.
                        if (mqttserver.BrokerSupportsBrowsing && mqttserver.BrokerIsExpert)
                        {
                            mqttserver.ExpertBrowsing(this, this.Topic);
                        }
                        else
                        {
                            switch (mqttserver.ServiceType)
                            {
                                case MQTT_Library.MQTT.ServiceType.SparkplugB:
                                    MqttBrowseSparkplugB(mqttserver);
                                    break;
                                // CUSTOM_V1 and any unlisted service type try plain topics first
                                // and then birth discovery, so both can add children to this
                                // branch.
                                case MQTT_Library.MQTT.ServiceType.CUSTOM_V1:
                                default:
                                    MqttBrowseJson(mqttserver);
                                    MqttBrowseSparkplugB(mqttserver); break;
                            }
                        }
                    }
                }
               
            }
            catch (Exception e)
            {
                // A failure only prints the message; the children gathered so far are still
                // returned.
                Console.WriteLine(e.Message);
            }
            
            List<Resource> returnlist = new List<Resource>();
            returnlist.AddRange(this.Branches.Values.Cast<Resource>().ToList());
            returnlist.AddRange(this.Items.Values.Cast<Resource>().ToList());
            // HasItems is only ever set to true here, never cleared.
            if (this.Items.Count > 0 && this.HasItems != true) this.HasItems = true;
            return returnlist;
        }

        #region XmlSerializer
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            string type = reader.GetAttribute("Type");
            this.Alias = reader.GetAttribute("Alias");
            this.UserFriendlyName = reader.GetAttribute("Name");
            this.BrowsePath = reader.GetAttribute("ID");
            this.Topic = reader.GetAttribute("Topic");

            var ser = new XmlSerializer(typeof(CSVBranch));

            if (reader.IsEmptyElement)
                return;

            while (reader.Read() && reader.IsStartElement())
            {
                if (reader.Name == "Branch")
                {
                    var newReader = reader.ReadSubtree();
                    newReader.Read();
                    MqttBranch b = new MqttBranch();
                    ser = new XmlSerializer(typeof(MqttBranch));
                    b = ser.Deserialize(newReader) as MqttBranch;
                    b.Parent = this;
                    // Dictionary.Add throws on a duplicate identifier, and ReadXml does not catch
                    // it, so a file with repeated branch ids fails to load.
                    this.Branches.Add(b.GetIdentifier(), b);
                }
                if (reader.Name == "Item")
                {
                    MqttItem i = new MqttItem();
                    ser = new XmlSerializer(typeof(MqttItem));
                    i = ser.Deserialize(reader) as MqttItem;
                    i.Parent = this;
                    this.Items.Add(i.GetItemIdentifier(), i);
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", this.GetType().Name); // need to set the Type property so when the file is deserialized we know what to deserialize the data as
            writer.WriteAttributeString("Alias", this.Alias);
            writer.WriteAttributeString("Name", this.UserFriendlyName);
            writer.WriteAttributeString("ID", this.BrowsePath);
            writer.WriteAttributeString("Topic", this.Topic);

            // need to write all sub-branches and items
            foreach (var branch in this.Branches)
            {
                // Serializing with the runtime type writes any subclass's own fields rather than
                // only the declared base type's.
                var ser = new XmlSerializer(branch.Value.GetType());
                ser.Serialize(writer, branch.Value);
            }

            foreach (var item in this.Items)
            {
                var ser = new XmlSerializer(item.Value.GetType());
                ser.Serialize(writer, item.Value);
            }
        }
        #endregion
        public void AddItem(string key, MqttItem item)
        {
            // Items is guarded by m_lock here and in OverrideExistingSubranch. Add throws if the
            // key is already present.
            lock(this.m_lock)
            {
                this.Items.Add(key, item);
            }
        }

        /// <summary>
        /// Swaps this branch in for the subscriber's registered wildcard branch: the registry
        /// entry, the parent's child slot, topic and children all move to this instance.
        /// </summary>
        private void OverrideExistingSubranch(MqttServerSubscriber subscriber)
        {
            if (this.m_done_override_subbranch) return; // only touch subscribed wildcard nodes once

            // The namespace root itself is never replaced, only paths below it.
            if (this.BrowsePath.StartsWith(SparkplugB.Namespace) && this.BrowsePath != SparkplugB.Namespace)
            {
                string existingsubscribedpath = SparkplugB.AddMessageLevelWildcard(this.BrowsePath);
                if (subscriber.ExistingBranches.ContainsKey(existingsubscribedpath))
                {
                    MqttBranch existing_branch = (MqttBranch)subscriber.ExistingBranches[existingsubscribedpath];
                    if (existing_branch != null && existing_branch != this)
                    {
                        lock(m_lock)
                        {
                            // make sure the replacement height branch gets pointed to
                            subscriber.ExistingBranches[existingsubscribedpath] = this;
                            var parent = existing_branch.Parent as MqttBranch;
                            if (parent != null)
                            {
                                foreach (var branch in parent.Branches.ToList())
                                {
                                    if (branch.Value == existing_branch)
                                    {
                                        parent.Branches[branch.Key] = this;
                                    }
                                }
                            }

                            // update this branch's topic and browsepath
                            this.Topic = existing_branch.Topic;
                            this.TopicBrowsePath = existing_branch.TopicBrowsePath;

                            // update the existing branch's subbranches and items to this node
                            this.Branches = new Dictionary<string, EBranch>(existing_branch.Branches);
                            // Branches and Items are shallow copies. The child objects are shared,
                            // but adding to one branch's dictionary does not change the other's.
                            this.Items = new Dictionary<string, EItem>(existing_branch.Items);

                            // The flag is set only after a real swap. Otherwise the check repeats
                            // on every browse.
                            this.m_done_override_subbranch = true;
                        }
                    }
                }
            }
        }

        // browse a non Sparkplug-B topic
        private void MqttBrowseJson(MqttServerSubscriber server,double browse_timeout = 4000)
        {
            try
            {
                // "#" is the multi-level wildcard, so everything below Topic is subscribed.
                string topic = this.Topic + MQTT_Library.MQTT.TopicSeparator + "#";
                server.SubscribeToTopic(topic);

                server.BrowsingState = true;
                server.BrowsingPacketID = server.GetPacketID();

                Stopwatch sw = new Stopwatch();
                sw.Start();
                // Ends when the server clears BrowsingState or after browse_timeout. With 1000 ms
                // sleeps and the 4000 ms default that is about four passes, each unsubscribing
                // with the browsing packet id.
                while (server.BrowsingState && sw.Elapsed < TimeSpan.FromMilliseconds(browse_timeout)) // wait until we're done receiving data
                {
                    Thread.Sleep(1000);
                    server.UnsubscribeFromTopic(topic,server.BrowsingPacketID);
                }
            }
            catch (Exception e)
            {
                server.WriteLog(e);
            }
        }

        private void MqttBrowseSparkplugB(MqttServerSubscriber server)
        {
            try
            {
                // are we a sparkplug-b subtopic?
                if (this.Topic.StartsWith(SparkplugB.Namespace) && this.Topic.Split('/').Count() > 2) // 3 or more topic components (including "spBv1_0")?
                {
                    // BirthRequestOnNodeLevel picks a node-level wildcard topic instead of the
                    // general one.
                    string subtopic = server.BirthRequestOnNodeLevel ? SparkplugB.ConvertToNodeWildCardTopic(this.Topic) : SparkplugB.ConvertToWildCardTopic(this.Topic);

                    // larger time for brokers overseas so more messages have time to make back here
                    int sleep_ms = server.Url == "203.0.113.6" ? 5000 : 2000;

                    // otherwise subscribe and wait for birth responses
                    server.SubscribeToTopic(subtopic);

                    // send birth requests so we can discover the hierarchy more quickly
                    if (server.ServiceType == MQTT_Library.MQTT.ServiceType.SparkplugB || server.ServiceType == MQTT_Library.MQTT.ServiceType.CUSTOM_V1)
                    {
                        // Rebirth requests go out only for SPARKPLUG_B and CUSTOM_V1. Other
                        // service types reach here from the default case and just wait for births.
                        server.SendRebirthRequestSynchronously(subtopic);
                    }

                    server.BrowsingState = true;
                    server.BrowsingPacketID = server.GetPacketID();

                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    // Polls every 500 ms for at most 8000 ms, about 16 checks, unless
                    // BrowsingState is cleared first.
                    double browse_timeout = 8000;
                    while (server.BrowsingState && sw.Elapsed < TimeSpan.FromMilliseconds(browse_timeout)) // wait until we're done receiving birth data for this topic
                    {
                        Thread.Sleep(500);
                    }
                }

            }
            catch (Exception e)
            {
                server.WriteLog(e);
            }
        }

    }
}
