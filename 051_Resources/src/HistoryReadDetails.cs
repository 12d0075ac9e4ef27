using System;

namespace Resources
{

    public enum DAggregate
    {
        /// <summary>
        /// These numbers are stored as ints in HistoryReadDetails.Aggregate, so the values must
        /// stay fixed.
        /// </summary>
        Value = 0,                  // A nonaggregated value of the item is returned
        Average = 1,                // The average value of the item (integer) or state (discrete item type) is returned
        Maximum = 2,                // The maximum value of the item (integer type) or the most frequent set (discrete item type) is returned
        Minimum = 3,                // The minimum value of the item (integer type) or the least frequent set (discrete item type) is returned
        Samples =4,                 // The number of samples of a particular item is returned
        StandardDeviation = 5,      // The standard deviation of the item is returned
    }

    public struct HistoryReadDetails
    {
        public DateTime StartTime;
        public DateTime EndTime;
        public bool Processed;                  //If true, the item reference in question is indeed processed
        public int Maxvaluestoreturn;
        public bool ReturnBounds;
        /// <summary>
        /// The interval is a decimal so that fractional intervals do not lose precision.
        /// </summary>
        public decimal SampleInterval;
        /// <summary>
        /// This holds a DAggregate value cast to int, for example 1 for Average.
        /// </summary>
        public int Aggregate;                   //Used in conjunction with Sample interval, 0 would represent no interval processing at all
        public Boolean UseSlopedExtrapolation;  //If true, historical values will be calculated by "virtually" sampling the data to maintain extrapolated values
    }

}
