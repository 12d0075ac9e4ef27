// Stand-in for the Nevron chart's data series: value lists, series (line, step line, point) and the styles they carry.
// The series keep every value they are given; Nevron.Chart.WinForm.NChartControl draws them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Nevron.GraphicsCore;

namespace Nevron.Chart
{
    public enum SeriesType { Line, StepLine, Point }
    public enum LineSegmentShape { Line, Tape, Tube, Ellipsoid }
    public enum MultiLineMode { Series, Overlapped, Stacked }
    public enum SeriesSamplingMode { None, Enabled, MinMax }
    public enum AxisRangeMode { FullData, ViewRange }
    public enum PointShape { Bar, Dot, Sphere, VerticalLine, HorizontalLine, Cross, LineDiagonalCross, Custom, CustomShape }

    /// <summary>Formats a value with a .NET numeric format string.</summary>
    [Serializable]
    public class NNumericValueFormatter
    {
        public NNumericValueFormatter(string format) { FormatString = format; }
        public string FormatString { get; set; }
        public string FormatValue(double value) { return value.ToString(FormatString); }
    }

    /// <summary>A list of values; added objects become doubles (DateTime as OLE Automation date, null and DBNull
    /// as NaN, which breaks a drawn line).</summary>
    [Serializable]
    public class NDataSeriesDouble : IEnumerable<double>
    {
        private readonly List<double> m_Values = new List<double>();
        public NNumericValueFormatter ValueFormatter { get; set; }
        public int Count { get { return m_Values.Count; } }
        public double this[int index] { get { return m_Values[index]; } set { m_Values[index] = value; } }
        public static double ToDouble(object value)
        {
            if (value == null || value is DBNull) return double.NaN;
            if (value is DateTime) return ((DateTime)value).ToOADate();
            if (value is bool) return (bool)value ? 1 : 0;
            try { return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture); }
            catch (Exception) { return double.NaN; }
        }
        public int Add(object value) { m_Values.Add(ToDouble(value)); return m_Values.Count - 1; }
        public void AddRange(IEnumerable<double> values) { m_Values.AddRange(new List<double>(values)); }
        public void Insert(int index, object value) { m_Values.Insert(index, ToDouble(value)); }
        public void RemoveAt(int index) { m_Values.RemoveAt(index); }
        /// <summary>The index of the smallest value (NaN left out); -1 when there is none.</summary>
        public int FindMinValue() { int at = -1; for (int i = 0; i < m_Values.Count; i++) if (!double.IsNaN(m_Values[i]) && (at < 0 || m_Values[i] < m_Values[at])) at = i; return at; }
        /// <summary>The index of the largest value (NaN left out); -1 when there is none.</summary>
        public int FindMaxValue() { int at = -1; for (int i = 0; i < m_Values.Count; i++) if (!double.IsNaN(m_Values[i]) && (at < 0 || m_Values[i] > m_Values[at])) at = i; return at; }
        public void RemoveRange(int index, int count) { m_Values.RemoveRange(index, count); }
        public void Clear() { m_Values.Clear(); }
        public IEnumerator<double> GetEnumerator() { return m_Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_Values.GetEnumerator(); }
    }

    /// <summary>A list of objects, e.g. the data point labels.</summary>
    [Serializable]
    public class NListDataSeries : IEnumerable
    {
        private readonly ArrayList m_Items = new ArrayList();
        public int Count { get { return m_Items.Count; } }
        public object this[int index] { get { return m_Items[index]; } set { m_Items[index] = value; } }
        public int Add(object value) { return m_Items.Add(value); }
        public void Insert(int index, object value) { m_Items.Insert(index, value); }
        public void RemoveAt(int index) { m_Items.RemoveAt(index); }
        public void Clear() { m_Items.Clear(); }
        public IEnumerator GetEnumerator() { return m_Items.GetEnumerator(); }
    }

    [Serializable]
    public class NDataLabelStyle
    {
        public bool Visible { get; set; } = true;
        /// <summary>"&lt;label&gt;" shows the point's label, "&lt;value&gt;" its value.</summary>
        public string Format { get; set; } = "<value>";
        public NTextStyle TextStyle { get; } = new NTextStyle();
        public VertAlign VertAlign { get; set; } = VertAlign.Top;
    }

    [Serializable]
    public class NMarkerStyle
    {
        public bool Visible { get; set; }
        public PointShape PointShape { get; set; } = PointShape.Bar;
        public NLength Width { get; set; } = new NLength(5);
        public NLength Height { get; set; } = new NLength(5);
        public NFillStyle FillStyle { get; set; } = new NColorFillStyle(Color.Black);
        public NStrokeStyle BorderStyle { get; set; } = new NStrokeStyle();
    }

    /// <summary>A series of values drawn on a chart; by default on the primary X, primary Y and depth axes.</summary>
    [Serializable]
    public class NSeries
    {
        private readonly HashSet<int> m_Axes = new HashSet<int> { (int)StandardAxis.PrimaryX, (int)StandardAxis.PrimaryY, (int)StandardAxis.Depth };
        public string Name { get; set; } = "";
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
        public NDataSeriesDouble Values { get; set; } = new NDataSeriesDouble();
        public NListDataSeries Labels { get; } = new NListDataSeries();
        public NFillStyle FillStyle { get; set; } = new NColorFillStyle(Color.SteelBlue);
        public NStrokeStyle BorderStyle { get; set; } = new NStrokeStyle();
        public NDataLabelStyle DataLabelStyle { get; set; } = new NDataLabelStyle();
        public NMarkerStyle MarkerStyle { get; set; } = new NMarkerStyle();
        public bool InflateMargins { get; set; } = true;
        public AxisRangeMode VerticalAxisRangeMode { get; set; } = AxisRangeMode.FullData;
        public NChart Chart { get; internal set; }

        public void DisplayOnAxis(StandardAxis axis, bool display) { DisplayOnAxis((int)axis, display); }
        public void DisplayOnAxis(int axisId, bool display)
        {
            if (display) m_Axes.Add(axisId); else m_Axes.Remove(axisId);
        }
        public bool IsDisplayedOnAxis(int axisId) { return m_Axes.Contains(axisId); }

        /// <summary>The ids of the vertical axes it is shown on, custom axes first.</summary>
        public int[] VerticalAxes
        {
            get
            {
                List<int> ids = new List<int>();
                foreach (int id in m_Axes)
                    if (id >= NAxisCollection.FirstCustomAxisId) ids.Add(id);
                ids.Sort();
                if (m_Axes.Contains((int)StandardAxis.PrimaryY)) ids.Add((int)StandardAxis.PrimaryY);
                if (m_Axes.Contains((int)StandardAxis.SecondaryY)) ids.Add((int)StandardAxis.SecondaryY);
                return ids.ToArray();
            }
        }

        /// <summary>The axis its values are scaled on: the first of VerticalAxes, else the primary Y axis.</summary>
        internal int VerticalAxisId
        {
            get
            {
                int[] ids = VerticalAxes;
                return ids.Length > 0 ? ids[0] : (int)StandardAxis.PrimaryY;
            }
        }
    }

    /// <summary>A series whose points have X values as well (when UseXValues is set; else the index is X).</summary>
    [Serializable]
    public class NXYScatterSeries : NSeries
    {
        public NDataSeriesDouble XValues { get; set; } = new NDataSeriesDouble();
        public bool UseXValues { get; set; }
        internal double XAt(int i) { return UseXValues && i < XValues.Count ? XValues[i] : i; }
    }

    [Serializable]
    public abstract class NLineSeriesBase : NXYScatterSeries
    {
        public LineSegmentShape LineSegmentShape { get; set; } = LineSegmentShape.Line;
        public float DepthPercent { get; set; } = 50;
        public NLength LineSize { get; set; } = new NLength(1);
        public SeriesSamplingMode SamplingMode { get; set; } = SeriesSamplingMode.None;
        internal abstract bool Stepped { get; }

        /// <summary>The Y values at which the line crosses the vertical x = xValue (one per segment it crosses).</summary>
        public List<double> IntersectWithXValue(double xValue)
        {
            List<double> result = new List<double>();
            int n = Math.Min(Values.Count, UseXValues ? XValues.Count : Values.Count);
            for (int i = 0; i < n; i++)
            {
                double x0 = XAt(i), y0 = Values[i];
                if (double.IsNaN(y0)) continue;
                if (x0 == xValue) { result.Add(y0); continue; }
                if (i + 1 >= n) continue;
                double x1 = XAt(i + 1), y1 = Values[i + 1];
                if (double.IsNaN(y1)) { if (Stepped && x0 < xValue && xValue < x1) result.Add(y0); continue; }
                if (Math.Min(x0, x1) < xValue && xValue < Math.Max(x0, x1))
                    result.Add(Stepped ? y0 : y0 + (y1 - y0) * (xValue - x0) / (x1 - x0));
            }
            return result;
        }

        /// <summary>The X values at which the line reaches y = yValue.</summary>
        public List<double> IntersectWithYValue(double yValue)
        {
            List<double> result = new List<double>();
            int n = Math.Min(Values.Count, UseXValues ? XValues.Count : Values.Count);
            for (int i = 0; i < n; i++)
            {
                double x0 = XAt(i), y0 = Values[i];
                if (double.IsNaN(y0)) continue;
                if (y0 == yValue) { result.Add(x0); continue; }
                if (i + 1 >= n || Stepped) continue;
                double x1 = XAt(i + 1), y1 = Values[i + 1];
                if (double.IsNaN(y1)) continue;
                if (Math.Min(y0, y1) < yValue && yValue < Math.Max(y0, y1))
                    result.Add(x0 + (x1 - x0) * (yValue - y0) / (y1 - y0));
            }
            return result;
        }
    }

    [Serializable]
    public class NLineSeries : NLineSeriesBase
    {
        public MultiLineMode MultiLineMode { get; set; } = MultiLineMode.Series;
        internal override bool Stepped { get { return false; } }
    }

    [Serializable]
    public class NStepLineSeries : NLineSeriesBase
    {
        internal override bool Stepped { get { return true; } }
    }

    [Serializable]
    public class NPointSeries : NXYScatterSeries
    {
        public PointShape PointShape { get; set; } = PointShape.Bar;
        public Nevron.SmartShapes.NSmartShape CustomShape { get; set; }
        public NLength Size { get; set; } = new NLength(2.5f);
    }

    /// <summary>The series of one chart.</summary>
    [Serializable]
    public class NSeriesCollection : IEnumerable<NSeries>
    {
        private readonly List<NSeries> m_Series = new List<NSeries>();
        private readonly NChart m_Chart;
        internal NSeriesCollection(NChart chart) { m_Chart = chart; }
        public int Count { get { return m_Series.Count; } }
        public NSeries this[int index] { get { return m_Series[index]; } }
        public NSeries Add(SeriesType type)
        {
            NSeries series;
            switch (type)
            {
                case SeriesType.StepLine: series = new NStepLineSeries(); break;
                case SeriesType.Point: series = new NPointSeries(); break;
                default: series = new NLineSeries(); break;
            }
            Add(series);
            return series;
        }
        public int Add(NSeries series) { series.Chart = m_Chart; m_Series.Add(series); return m_Series.Count - 1; }
        public void Insert(int index, NSeries series) { series.Chart = m_Chart; m_Series.Insert(index, series); }
        public void Remove(NSeries series) { if (m_Series.Remove(series) && series != null) series.Chart = null; }
        public void RemoveAt(int index) { Remove(m_Series[index]); }
        public void Clear() { m_Series.Clear(); }
        public int IndexOf(NSeries series) { return m_Series.IndexOf(series); }
        public bool Contains(NSeries series) { return m_Series.Contains(series); }
        public IEnumerator<NSeries> GetEnumerator() { return m_Series.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_Series.GetEnumerator(); }
    }
}

namespace Nevron.SmartShapes
{
    using System.Drawing;

    /// <summary>Stand-in for a custom point shape: a box of the given size.</summary>
    [Serializable]
    public class NSmartShape
    {
        public Image BackgroundImage { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }
}
