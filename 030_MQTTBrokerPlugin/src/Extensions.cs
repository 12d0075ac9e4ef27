/*
 * Helpers that test byte-array sequences for emptiness and parse Sparkplug B payloads without
 * throwing.
 */
using Google.Protobuf;
using Org.Eclipse.Tahu.Protobuf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MQTT_Broker_Plugin
{
    public static class Extensions
    {
        public static bool Empty(this IEnumerable<byte[]> source)
        {
            // Null counts as empty; Count() may step through the whole sequence.
            return source == null || source.Count() == 0;
        }

        public static bool TryParse(this MessageParser<Payload> parser,
            byte[] stream,
            out Payload payload)
        {
            payload = null;
            try
            {
                // Any parse exception is swallowed, so callers get false with payload null instead
                // of an exception.
                payload = parser.ParseFrom(stream);
            }
            catch (Exception)
            {
            }
            return payload != null;
        }

    }
}
