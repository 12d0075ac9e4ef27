/*
 * Caches the string form of each value of two enums in thread-safe dictionaries, so repeated calls
 * reuse one stored string.
 */
using System.Collections.Concurrent;

namespace Bridge
{
    public static class Extensions
    {
        private static readonly ConcurrentDictionary<BridgeAttribute.AttributeItems, string> _BridgeAttribute_AttributeItemscache = new ConcurrentDictionary<BridgeAttribute.AttributeItems, string>();
        /// <summary>
        /// Under a race GetOrAdd may run the factory twice, but it returns the stored string.
        /// </summary>
        public static string ToStringCached(this BridgeAttribute.AttributeItems value) => _BridgeAttribute_AttributeItemscache.GetOrAdd(value, v => v.ToString());

        private static readonly ConcurrentDictionary<BridgeDevice.SystemItems, string> _BridgeDevice_SystemItemscache = new ConcurrentDictionary<BridgeDevice.SystemItems, string>();
        public static string ToStringCached(this BridgeDevice.SystemItems value) => _BridgeDevice_SystemItemscache.GetOrAdd(value, v => v.ToString());
    }
}
