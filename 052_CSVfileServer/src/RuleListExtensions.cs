using System.Collections.Generic;
using CsvClassLibrary;

namespace CSVfileServer
{
    /// <summary>
    /// Reordering of a rule list: a copy of the list with the rule one place earlier or later.
    /// </summary>
    static class RuleListExtensions
    {
        public static List<Rule> MoveUp(this List<Rule> rules, Rule rule)
        {
            return Move(rules, rule, -1);
        }

        public static List<Rule> MoveDown(this List<Rule> rules, Rule rule)
        {
            return Move(rules, rule, 1);
        }

        private static List<Rule> Move(List<Rule> rules, Rule rule, int step)
        {
            List<Rule> result = new List<Rule>(rules);
            int index = result.IndexOf(rule);
            int target = index + step;
            // A rule already at the end it moves toward stays where it is.
            if (index < 0 || target < 0 || target >= result.Count)
            {
                return result;
            }
            result[index] = result[target];
            result[target] = rule;
            return result;
        }
    }
}
