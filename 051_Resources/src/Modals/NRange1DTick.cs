using Nevron.GraphicsCore;
using System;
using System.Xml.Serialization;

namespace Resources.Modals
{
    /// <summary>
    /// A time range held as DateTime ticks instead of OLE Automation doubles, so it keeps full tick
    /// precision.
    /// </summary>
    [Serializable]
    public struct NRange1DTick
    {
        [XmlAttribute()]
        public long Begin;
        [XmlAttribute()]
        public long End;
        #region Constructors
        /// <summary>
        /// A constructor that allows you to specify both end values
        /// </summary>
        public NRange1DTick(long beginValue, long endValue)
        {
            Begin = beginValue;
            End = endValue;
        }

        /// <summary>
        /// A constructor that allows you to specify both values using a DateTime as Ticks
        /// </summary>
        public NRange1DTick(DateTime beginValue, DateTime endValue)
        {
            Begin = beginValue.Ticks;
            End = endValue.Ticks;
        }

        /// <summary>
        /// Converts from the chart's OA-date range; the doubles lose precision below about a
        /// millisecond.
        /// </summary>
        public NRange1DTick(NRange1DD range)
        {
            Begin = DateTime.FromOADate(range.Begin).Ticks;
            End = DateTime.FromOADate(range.End).Ticks;
        }
        #endregion
        #region Public Methods and Properties

        /// <summary>
        /// Determines whether the range is normalized. A range is normalized if the following
        /// expression is true: Begin valueis less or equal to End. Note that any range is
        /// normalizeable, i.o.w. an inverted range can always be normalized by a single call to
        /// the Normalize() member.
        /// </summary>
        public bool IsNormalized
        {
            get
            {
                return Begin <= End;
            }
        }

        /// <summary>
        /// Combines the range with another range. Resulting Begin and End values would be
        /// Min/Max of each pair.
        /// </summary>
        /// <param name="range">The range defines another range to combine with.</param>
        public void Combine(NRange1DTick range)
        {
            // Union of both ranges; assumes both are normalized, otherwise the result mixes
            // orientations.
            Begin = (Begin < range.Begin ? Begin : range.Begin);
            End = (End > range.End ? End : range.End);
        }
        /// <summary>
        /// Inflates the range by 1/2 of the specified value for both Begin and End values. If the specified
        /// value is negative the range will be shrinked.
        /// </summary>
        /// <param name="value">The value to inflate the range boundaries by.</param>
        public void Inflate(long value)
        {
            // Integer division drops odd remainders: inflating by 5 moves each end by 2, growing
            // the length by 4.
            Begin -= value / 2;
            End += value / 2;
        }

        /// <summary>
        /// Gets the length of the range, i.e. the absolute value of the difference between Begin value
        /// and End value.
        /// </summary>
        public long GetLength()
        {
            // The absolute value makes the length the same for inverted ranges.
            return Math.Abs(Begin - End);
        }

        /// <summary>
        ///  Determines whether the range contains the value.
        /// </summary>
        public bool Contains(long value)
        {
            // Both ends inclusive; an inverted range contains nothing.
            return (Begin <= value) && value <= End;
        }

        /// <summary>
        /// Determines whether the range contains the range structure.
        /// </summary>
        public bool Contains(NRange1DTick range)
        {
            // Requires both ends of the other range to lie inside this one, ends inclusive.
            return ((Begin <= range.Begin) &&
                (End >= range.Begin)) && ((Begin <= range.End) && (End >= range.End));
        }

        /// <summary>
        /// Normalizes the range. Normalized range is such a range for which Begin value is always
        /// smaller than or equal to End value.
        /// </summary>
        public void Normalize()
        {
            if (End < Begin)
            {
                long tmp;
                tmp = Begin;
                Begin = End;
                End = tmp;
            }
        }

        /// <summary>
        /// Inverts the range by swapping Begin and End values.
        /// </summary>
        public void Invert()
        {
            long tmp;
            tmp = Begin;
            Begin = End;
            End = tmp;
        }

        /// <summary>
        /// Determines whether the range is inverted, i.e. the following expression is true:
        /// Begin value is larger than End value.
        /// </summary>
        /// <returns>True if the range is inverted, and False otherwise.</returns>
        public bool IsInverted()
        {
            return Begin > End;
        }

        /// <summary>
        /// Converts the range to a NRange1DD of OLE Automation dates
        /// </summary>
        /// <returns>The ToDateTimeRange</returns>
        public NRange1DD ToDateTimeRange()
        {
            // new DateTime throws if a tick value is outside DateTime's range, e.g. after a large
            // Inflate.
            return new NRange1DD(new DateTime(Begin).ToOADate(), new DateTime(End).ToOADate());
        }

        /// <summary>
        /// Determines whether this instance and another specified NRange1DTick object have the same value.
        /// </summary>
        /// <param name="obj">An NRange1DTick object to be compared to this instance.</param>
        /// <returns>true if the value of the value parameter is the same as this instance; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            if (obj is NRange1DTick)
            {
                NRange1DTick rangeObj = (NRange1DTick)obj;
                return (Begin == rangeObj.Begin) && (End == rangeObj.End);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>32 bit signed integer hash code for the current NRange1DTick strcuture.</returns>
        public override int GetHashCode()
        {
            // Uses the default struct hash; Equals compares only Begin and End.
            return base.GetHashCode();
        }
        #endregion
    }
}
