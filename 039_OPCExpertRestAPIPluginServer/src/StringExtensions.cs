/*
 * Returns the string with its first character upper-cased in the current culture and the rest
 * unchanged, e.g. "item" becomes "Item". Null or empty input throws instead.
 */
using System;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string input)
        {
            if (input is null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (input == "")
            {
                throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input));
            }

            // A one-character string yields just that character upper-cased, because the substring
            // length is then zero.
            return input[0].ToString().ToUpper() + input.Substring(1, input.Length - 1);
        }
    }
}
