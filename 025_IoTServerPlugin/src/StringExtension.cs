/*
 * Extension methods read named values from a semicolon-separated connection string through one
 * shared lookup, which returns the value of the first matching key or null.
 */
namespace IoT_Server_Plugin
{
    using System;

    public static class StringExtension
    {
        public static string GetHostName(this string connection_string)
        {
            return GetLineFromString(connection_string, "HostName");
        }

        public static string GetDeviceID(this string connection_string)
        {
            return GetLineFromString(connection_string, "DeviceId");
        }

        public static string GetShareAccessKey(this string connection_string)
        {
            return GetLineFromString(connection_string, "SharedAccessKey");
        }

        public static string GetSharedAccessKeyName(this string connection_string)
        {
            return GetLineFromString(connection_string, "SharedAccessKeyName");
        }

        private static string GetLineFromString(this string source,string search)
        {
            string[] lines = source.Split(';');
            foreach (var line in lines)
            {
                // Splitting at most once keeps any later '=' in the value, so
                // "SharedAccessKey=abc=" gives "abc=".
                var words = line.Split(new char[] { '=' }, 2);
                // The match is exact and case-sensitive, so "SharedAccessKey" does not pick up a
                // "SharedAccessKeyName" part.
                if (words[0].Equals(search))
                {
                    return words[1];
                }
            }
            // Null results when no part has the key, including for an empty connection string.
            return null;
        }
    }
}
