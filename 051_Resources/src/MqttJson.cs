/*
 * Rewrites MQTT topic strings in the json namespace and defines the rebirth request sent to
 * publishers. Each topic helper first checks that the topic starts with Namespace and otherwise
 * returns it untouched. Inside the namespace it splits the topic and rebuilds it from its leading
 * segments, adding COMMAND/REBIRTH or NDEATH. The death-topic helpers catch any exception, log it
 * through SparkplugB and return the input topic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MQTT_Library;
using Newtonsoft.Json;
using CsvHelper.Configuration.Attributes;
using System.Text.RegularExpressions;

namespace Resources
{
    public class MqttJson : MQTT_Library.MQTT
    {
        public const string _Properties = "_Properties";

        public struct Command
        {
            public const string REBIRTH = "REBIRTH";
            public const string POLL = "POLL";
        }

        public static string Namespace { get; } = "ns=json";
        public static string Root { get; } = $"{Namespace}{TopicSeparator}";
        public static string RootWildCard { get; } = $"{Root}#";

        private static Regex json_regex = new Regex(Regex.Escape(Root));
        public class RebirthRequest
        {
            [Optional]
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Computer { get; set; }
            [Optional]
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Client { get; set; }
            [Optional]
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public DateTime Timestamp { get; set; }
            [Optional]
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<string> Items { get; set; } = new List<string>();
            /// <summary>
            /// Computer is left unset here. Passing null items keeps the empty list from the
            /// initializer, so Items is not null after construction.
            /// </summary>
            public RebirthRequest(string client,DateTime timestamp, List<string> items = null)
            {
                Client = client;
                Timestamp = timestamp;
                if (items != null) Items = items;
            }
        }
        public static string Convert(string topic)
        {
            if (topic.StartsWith(Namespace))
            {
                // Json only handles rooted or absolute Namespace topics
                topic = json_regex.Replace(topic, string.Empty, 1);
            }
            return topic;
        }
        public static string GetCommand(string topic)
        {
            string[] split = topic.Split(new string[] { TopicSeparator }, StringSplitOptions.None);

            // At least four segments are required, and the command is taken as the final segment
            // whatever lies between.
            if (split.Length < 4)
            {
                throw new ArgumentException($"Topic \"{topic}\" does not contain a command");
            }
            return split[split.Length - 1];
        }
        public static string RebirthTopic(string topic)
        {
            if (topic.StartsWith(Namespace))
            {
                // Json only handles absolute Namespace topics
                string[] split = topic.Split(new string[] { TopicSeparator }, StringSplitOptions.None);
                // A topic with segments ns=json, pc1, DATA and x is rebuilt from ns=json and pc1
                // only, then /COMMAND/REBIRTH is appended. A topic of one or two segments gets the
                // suffix appended as is.
                if (split.Length > 2)
                {
                    topic = string.Join(TopicSeparator, split.Take(2));
                }
                topic = $"{topic}/COMMAND/REBIRTH";
            }
            return topic;
        }

        public static string ConvertToDeathCommandTypeTopic(string topic)
        {
            try
            {
                if (!topic.StartsWith(Namespace))
                {
                    return topic;
                }
                // Whatever the number of '/'-separated segments, every namespace topic is handed
                // to SparkplugB.ReplaceMessageType with NDEATH.
                int split_count = topic.Split(new char[] { '/' }).Count();
                if (split_count == 2 || split_count == 3)
                {
                    return SparkplugB.ReplaceMessageType(topic, "NDEATH");
                }
                if (split_count == 4)
                {
                    return SparkplugB.ReplaceMessageType(topic, "NDEATH");
                }
                return SparkplugB.ReplaceMessageType(topic, "NDEATH");
            }
            catch (Exception e)
            {
                SparkplugB.WriteLog(e);
            }
            return topic;
        }


        /// <summary>
        /// Trims called topic to be in original JSON Mqtt format
        /// </summary>
        public static string TrimToNodeDeathTopic(string topic)
        {
            try
            {
                if (!topic.StartsWith(Namespace))
                {
                    return topic;
                }
                string[] parts = topic.Split(new char[] { '/' });
                // "ns=json/pc1" becomes "ns=json/pc1/NDEATH", and "ns=json/pc1/DATA/tag" becomes
                // "ns=json/pc1/NDEATH/tag", keeping the fourth segment. A three-segment topic has
                // no parts[3], so the exception is logged and the topic is returned unchanged. A
                // single segment falls through to the same return.
                if (parts.Count() == 2)
                {
                    return $"{parts[0]}/{parts[1]}/{"NDEATH"}";
                }
                else if (parts.Count() > 2)
                {
                    return $"{parts[0]}/{parts[1]}/{"NDEATH"}/{parts[3]}";
                }
            }
            catch (Exception e)
            {
                SparkplugB.WriteLog(e);
            }
            return topic;
        }

        public static string TrimGroupNodeDeath(string topic)
        {
            try
            {
                if (!topic.StartsWith(Namespace))
                {
                    return topic;
                }
                string[] parts = topic.Split(new char[] { '/' });
                // Everything after the second segment is dropped, so "ns=json/pc1/DATA/tag"
                // becomes "ns=json/pc1/NDEATH".
                if (parts.Count() > 1)
                {
                    return $"{parts[0]}/{parts[1]}/{"NDEATH"}";
                }
            }
            catch (Exception e)
            {
                SparkplugB.WriteLog(e);
            }
            return topic;
        }
        public static string JSONComputerTopicID(string topic)
        {
            try
            {
                if (!topic.StartsWith(Namespace))
                {
                    return topic;
                }
                string[] parts = topic.Split(new char[] { '/' });
                // Keeps the namespace and the next segment with a trailing slash, so
                // "ns=json/pc1/DATA" gives "ns=json/pc1/". A topic with no '/' is returned as is.
                if (parts.Count() > 1)
                {
                    return $"{parts[0]}/{parts[1]}/";
                }
            }
            catch (Exception e)
            {
                SparkplugB.WriteLog(e);
            }
            return topic;
        }

        public static string InProcEncodeNDeathPayload()
        {
            // DateTime.Now is formatted with the current culture, so the text depends on the
            // machine's locale and time zone.
            return "Publisher Disconnected at " + DateTime.Now.ToString();
        }
    }
}
