/*
 * Static helpers walk the local performance counter hierarchy from System.Diagnostics: list the
 * categories, then a category's instance names, then the counters for one instance or for the
 * whole category. Each method copies the array returned by PerformanceCounterCategory into a new
 * List. No state is shared, so calls can run in any order, though a category from the first method
 * is usually passed to the others.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PerformanceCounters
{
    public class PerformanceCounters
    {
        public PerformanceCounters()
        {
        }

        /// <summary>
        /// Gets a list of the performance counter categories on the system
        /// </summary>
        public static List<PerformanceCounterCategory> GetPerformanceCounterCategories()
        {
            // Created before the try so the caller gets an empty list, not null, when enumeration
            // fails.
            List<PerformanceCounterCategory> pcs = new List<PerformanceCounterCategory>();

            try
            {
                PerformanceCounterCategory[] theCategories = PerformanceCounterCategory.GetCategories();
                foreach (PerformanceCounterCategory p in theCategories)
                {
                    pcs.Add(p);
                }
            }
            catch (System.Exception)
            {
                // Any exception is swallowed here: a message is printed and the list is still
                // returned, empty if GetCategories threw.
                System.Console.WriteLine("18082101 - There was an error trying to get the counter categories");
            }
            return pcs;
        }

        /// <summary>
        /// Returns the instance or instances of a Category
        /// </summary>
        public static string[] GetInstances(PerformanceCounterCategory category)
        {
            // A null category throws NullReferenceException, since it is used without a check.
            return category.GetInstanceNames();
        }

        public static List<PerformanceCounter> GetPerformanceCounters(PerformanceCounterCategory category, string _instance)
        {
            List<PerformanceCounter> counters = new List<PerformanceCounter>();
            // An instance name the category lacks yields an empty list instead of a GetCounters
            // call with that name.
            if (category.InstanceExists(_instance))
            {
                PerformanceCounter[] performancecounters = category.GetCounters(_instance);
                foreach (PerformanceCounter p in performancecounters)
                {
                    counters.Add(p);
                }
            }
            return counters;
        }

        public static List<PerformanceCounter> GetPerformanceCounters(PerformanceCounterCategory category)
        {
            List<PerformanceCounter> counters = new List<PerformanceCounter>();
            // Uses the no-argument overload, so no instance is named.
            PerformanceCounter[] theCounters = category.GetCounters();
            foreach (PerformanceCounter pc in theCounters)
                counters.Add(pc);
            return counters;
        }

        /// <summary>
        /// Builds its list the same way as the overload above, copying the GetCounters() results
        /// one by one.
        /// </summary>
        public static List<PerformanceCounter> GetPerformanceCountersOLD(PerformanceCounterCategory pcc)
        {
            List<PerformanceCounter> pscs = new List<PerformanceCounter>();
            PerformanceCounter[] thecounters = pcc.GetCounters();
            foreach (PerformanceCounter myc in thecounters)
            {
                pscs.Add(myc);
            }
            return pscs;
        }
    }
}
