/*
 * Small helpers over MqttItem lists and MqttItemProperties dictionaries for grouping, topic
 * collection and filtering.
 */
using static MQTT_Library.MQTT;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resources
{
	public static class MQTTExtensionClass
	{
		public static IEnumerable<IGrouping<MQTT_Library.MQTT.ServiceType, MqttItem>> GroupByServiceType(this List<MqttItem> source)
		{
			return source.GroupBy(i => i.ServiceType);
		}
		/// <summary>
		/// Keeps first-seen order with a linear Contains check, so topics a, b, a yield [a, b].
		/// </summary>
		public static List<string> GetDisticTopics(this IEnumerable<MqttItem> source)
		{
			List<string> disticts = new List<string>();
			foreach (var item in source)
			{
				if (!disticts.Contains(item.Topic))
					disticts.Add(item.Topic);
			}
			return disticts;
		}

		/// <summary>
		/// True as soon as any item's own MatchTopic accepts the topic; an empty source gives
		/// false.
		/// </summary>
		public static bool MatchTopic(this IEnumerable<MqttItem> source, string topic)
		{
			foreach (var v in source)
			{
				if (v.MatchTopic(topic))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Unlike Where, this fills a new dictionary at once; a null source throws
		/// ArgumentException, while a null function throws on the first entry.
		/// </summary>
		public static Dictionary<string, MqttItemProperties> ConcreteWhere(this Dictionary<string, MqttItemProperties> source, Func<KeyValuePair<string, MqttItemProperties>, bool> function)
		{
			if (source == null)
				throw new ArgumentException();

			Dictionary<string, MqttItemProperties> dic = new Dictionary<string, MqttItemProperties>();
			foreach (var v in source)
			{
				if (function(v))
					dic[v.Key] = v.Value;
			}

			return dic;
		}

	}
}
