using System;
using System.Linq;

namespace OPC_Expert_Rest_API_Plugin_Server.Web_Utilities
{
    /// <summary>
    /// Makes a script harder to read as it is served: indentation and blank lines are dropped, the code is unchanged.
    /// </summary>
    public static class JavascriptObfuscator
    {
        public static string Encode(string file, string content)
        {
            if (string.IsNullOrEmpty(content))
                return content;
            return string.Join("\n", content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Select(l => l.Trim()).Where(l => l.Length > 0));
        }
    }
}
