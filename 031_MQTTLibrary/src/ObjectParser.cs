using System;

using MQTT_Library;

namespace MQTT_Library
{
    // Simple class with Overloaded Parser functions. Checks suspected string instances and will return a typed object based on wht the string already is.
    public class ObjectParser
    {
        // Object Calling (Requiring a ToString() call)
        public static Object Parser(object obj)
        {
            // Throws NullReferenceException when obj is null.
            return Parser(obj.ToString());
        }
        // String calling
        public static Object Parser(string obj)
        {
            if (bool.TryParse(obj, out bool bool_Value))
            {
                return bool_Value;
            }
            else if (int.TryParse(obj, out int int_Value))
            {
                return int_Value;
            }
            else if (long.TryParse(obj, out long long_value))
            {
                return long_value;
            }
            else if (double.TryParse(obj, out double double_value))
            {
                return double_value;
            }
            else if (DateTime.TryParse(obj, out DateTime dateTime))
            {
                return dateTime;
            }
            else
            {
                return obj;
            }
        }
    }
}
