/*
 * Walks a parsed JSON tree depth-first, swaps each bracket-delimited string for its parsed and
 * further expanded token, and prints the result indented.
 */
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Json_Server_Reader
{
    public static class Functions
    {
        /// <summary>
        /// Indented JSON in which string values that hold JSON themselves (objects or arrays, as payloads often
        /// carry) are expanded in place, at any depth.
        /// </summary>
        public static string FullConvert(string json)
        {
            return Expand(JToken.Parse(json)).ToString(Newtonsoft.Json.Formatting.Indented);
        }

        private static JToken Expand(JToken token)
        {
            if (token is JValue value && value.Type == JTokenType.String)
            {
                string text = ((string)value).Trim();
                // The bracket check skips parsing plain text, so a string like {"a":1} becomes an
                // object, while {oops fails to parse below and stays a string.
                if ((text.StartsWith("{") && text.EndsWith("}")) || (text.StartsWith("[") && text.EndsWith("]")))
                {
                    try
                    {
                        return Expand(JToken.Parse(text));
                    }
                    catch (Newtonsoft.Json.JsonReaderException)
                    {
                    }
                }
                return token;
            }
            // ToList copies the children first, because Replace changes the collection being
            // enumerated.
            foreach (JToken child in token.Children().ToList())
            {
                JToken target = child is JProperty property ? property.Value : child;
                JToken expanded = Expand(target);
                // Containers come back as the same instance after in-place edits, so only new
                // tokens from expanded strings trigger Replace.
                if (!ReferenceEquals(expanded, target))
                    target.Replace(expanded);
            }
            return token;
        }
    }
}
