// Plain stand-in for Microsoft.Azure.Devices.Shared's device twin types (Azure IoT Hub is a cloud service, not
// rebuilt here): a twin with its desired and reported property collections.
using System.Collections.Generic;

namespace Microsoft.Azure.Devices.Shared
{
    public class TwinCollection
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return values[propertyName]; }
            set { values[propertyName] = value; }
        }

        public bool Contains(string propertyName) => values.ContainsKey(propertyName);
    }

    public class TwinProperties
    {
        public TwinCollection Desired { get; set; } = new TwinCollection();
        public TwinCollection Reported { get; set; } = new TwinCollection();
    }

    public class Twin
    {
        public Twin()
        {
        }

        public Twin(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; set; }
        public string ETag { get; set; }
        public TwinProperties Properties { get; set; } = new TwinProperties();
    }
}
