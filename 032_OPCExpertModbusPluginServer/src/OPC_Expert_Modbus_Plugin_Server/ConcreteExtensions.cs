/*
 * Hand-written list helpers that stand in for LINQ operators. They cover order-preserving
 * de-duplication, splitting Resource lists by runtime type into EItem or EBranch lists, and
 * predicate filtering. They also convert between EItem lists, BrowsePath-keyed dictionaries and
 * grouped key/value pairs. Each method builds and returns a new collection, except Except, which
 * edits its argument and returns it. Two string helpers normalise a computer name and clean a list
 * of item identifiers.
 */
using Resources;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace OPC_Expert_Modbus_Plugin_Server
{
    public static class ConcreteExtensions
    {
        /// <summary>
        /// Keeps the first occurrence of each string in original order; List.Contains is a linear
        /// scan, so the cost grows with the square of the count.
        /// </summary>
        public static List<string> ConcreteDistinct(this List<string> source)
        {
            List<string> list = new List<string>();
            foreach (var item in source)
            {
                if(!list.Contains(item))
                    list.Add(item);
            }
            return list;
        }
        /// <summary>
        /// Same first-occurrence rule as the string overload, with duplicates judged by EItem's
        /// Equals.
        /// </summary>
        public static List<EItem> ConcreteDistinct(this List<EItem> source)
        {
            List<EItem> list = new List<EItem>();
            foreach (var item in source)
            {
                if (!list.Contains(item))
                    list.Add(item);
            }
            return list;
        }
        /// <summary>
        /// Removes each listed identifier that source contains and returns that same object, not a
        /// copy; identifiers absent from source are ignored.
        /// </summary>
        public static JSubscriptionOLD Except(this JSubscriptionOLD source, List<string> items)
        {
            foreach (var item in items)
            {
                if (source.Contains(item))
                    source.Remove(item);
            }
            return source;
        }
        /// <summary>
        /// Keeps only entries whose runtime type is EItem or derives from it, in their original
        /// order.
        /// </summary>
        public static List<EItem> GetItems(this List<Resource> source)
        {
            List<EItem> item = new List<EItem>();
            foreach (var res in source)
            {
                if (res is EItem eItem)
                    item.Add(eItem);
            }
            return item;
        }
        public static List<EBranch> GetBranches(this List<Resource> source)
        {
            List<EBranch> branch = new List<EBranch>();
            foreach (var res in source)
            {
                if (res is EBranch eBranch)
                    branch.Add(eBranch);
            }
            return branch;
        }
        /// <summary>
        /// Drops each pair's string key and collects the values in the group's order; the group's
        /// EServer key is not used.
        /// </summary>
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
        /// Uses the indexer rather than Add, so items that share a BrowsePath do not throw and the
        /// later one wins; e.g. items A then B both at path X leave only B.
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
        public static List<EItem> ConcreteWhere(this List<EItem> source, Func<EItem, bool> function)
        {
            // A null source is rejected with ArgumentException before iteration; matching items
            // keep their order.
            if (source == null) throw new ArgumentException();
            List<EItem> list = new List<EItem>();
            foreach (var item in source)
            {
                if (function(item))
                    list.Add(item);
            }
            return list;
        }
        public static List<Resource> ConcreteWhere(this List<Resource> source, Func<Resource, bool> function)
        {
            if (source == null) throw new ArgumentException();
            List<Resource> list = new List<Resource>();
            foreach (var item in source)
            {
                if (function(item))
                    list.Add(item);
            }
            return list;
        }
        /// <summary>
        /// Compares ordinally and case-sensitively: "plc01" becomes "PLC01" and "localhost" stays
        /// as is, but "LocalHost" becomes "LOCALHOST".
        /// </summary>
        public static string ToProperComputer(this string computer)
        {
            return computer != "localhost" ? computer.ToUpper() : computer;
        }
        /// <summary>
        /// Drops any identifier no longer than the separator, then de-duplicates; with separator
        /// "." the entries "a" and "" are dropped, while "a.b" is kept once.
        /// </summary>
        public static List<string> FilterItemIdentifiers(this List<string> source, string separtor)
        {
            List<string> filtered = new List<string>();
            foreach (var item in source)
            {
                if (item.Length <= separtor.Length) continue;
                if (!filtered.Contains(item)) 
                    filtered.Add(item);
            }
            return filtered;
        }

    }
}
