/*
 * Strips the xml namespace root from topics in the same way as the JSON helper. Convert removes
 * the first occurrence of Root only when the topic begins with Namespace and leaves all other
 * topics unchanged.
 */
using System.Text.RegularExpressions;
using MQTT_Library;

namespace Resources
{
    public class MqttXml : MQTT_Library.MQTT
    {
        public static string Namespace { get; } = "ns=xml";
        public static string Root { get; } = $"{Namespace}{TopicSeparator}";
        public static string RootWildCard { get; } = $"{Root}#";

        private static Regex json_regex = new Regex(Regex.Escape(Root));
        public static string Convert(string topic)
        {
            if (topic.StartsWith(Namespace))
            {
                // Xml only handles rooted or absolute Namespace topics
                topic = json_regex.Replace(topic, string.Empty, 1);
            }
            return topic;
        }
    }
}
