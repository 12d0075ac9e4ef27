using Resources;
using System.Collections.Generic;
using System.Linq;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    public static class ConcreteExtensions
    {
        /// <summary>
        /// Keeps the first occurrence of each string in its original order.
        /// </summary>
        public static List<string> ConcreteDistinct(this List<string> source)
        {
            List<string> list = new List<string>();
            foreach (var item in source)
            {
                if (!list.Contains(item))
                    list.Add(item);
            }
            return list;
        }

        public static List<EItem> ConcreteSelectValuesToList(this IGrouping<EServer, KeyValuePair<string, EItem>> source)
        {
            var list = new List<EItem>();
            foreach (var item in source)
            {
                list.Add(item.Value);
            }
            return list;
        }

        /// <summary>
        /// When two items share a BrowsePath, the later one overwrites the earlier.
        /// </summary>
        public static Dictionary<string, EItem> ConcreteToDictionary(this List<EItem> source)
        {
            var dict = new Dictionary<string, EItem>();
            foreach (var item in source)
            {
                dict[item.BrowsePath] = item;
            }
            return dict;
        }

        public static List<EItem> ConcreteValuesToList(this Dictionary<string, EItem> source)
        {
            var list = new List<EItem>();
            foreach (var item in source)
            {
                list.Add(item.Value);
            }
            return list;
        }

        public static string ToProperComputer(this string computer)
        {
            return computer != "localhost" ? computer.ToUpper() : computer;
        }
    }
}
