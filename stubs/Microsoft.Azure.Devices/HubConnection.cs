// Plain stand-in for the connection handling of the Azure IoT Hub SDKs (Azure IoT Hub is a cloud service, not rebuilt
// here). Connection strings are parsed and checked as the SDK does (HostName plus SharedAccessKey, base64); opening a
// connection always fails with IotHubCommunicationException, because no IoT Hub can be reached from this stand-in.
using System;
using System.Collections.Generic;

namespace Microsoft.Azure.Devices
{
    internal static class HubConnection
    {
        public static Dictionary<string, string> Parse(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
                throw new ArgumentNullException(nameof(connectionString));
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = part.Split(new[] { '=' }, 2);
                if (pair.Length != 2)
                    throw new FormatException("Malformed connection string entry \"" + part + "\"");
                values[pair[0].Trim()] = pair[1].Trim();
            }
            if (!values.ContainsKey("HostName"))
                throw new ArgumentException("The connection string has no HostName");
            if (values.TryGetValue("SharedAccessKey", out string key))
                Convert.FromBase64String(key);
            else if (!values.ContainsKey("SharedAccessSignature"))
                throw new ArgumentException("The connection string has no SharedAccessKey or SharedAccessSignature");
            return values;
        }

        public static Exception Unreachable(string hostName)
        {
            return new Common.Exceptions.IotHubCommunicationException("Azure IoT Hub \"" + hostName + "\" cannot be reached: this build uses a stand-in for the Azure IoT SDK");
        }
    }
}
