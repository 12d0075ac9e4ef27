/*
 * Bundles a chart, its name and a map from each item to its TrendValue, and records the given
 * update rate, which the constructor always copies because the field still starts at -1.
 */
using Nevron.Chart;
using System.Collections.Generic;

namespace Resources.Modals
{
    public class ChartTrend
    {
        public NChart m_Chart;
        public string m_Name;
        public Dictionary<EItem, TrendValue> LineDictionary;
        public int iFastestUpdateRate = -1;
        public ChartTrend(NChart chart, Dictionary<EItem, TrendValue> dict, string name, int iUpdateRate)
        {
            m_Chart = chart;
            LineDictionary = dict;
            m_Name = name;
            if (iFastestUpdateRate == -1 || iUpdateRate < iFastestUpdateRate)
                iFastestUpdateRate = iUpdateRate;
        }
    }
}
