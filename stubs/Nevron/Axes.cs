// Stand-in for the Nevron chart's axes: standard and custom axes, their anchors, views (content or fixed range),
// scale configurators, scroll bars, cursors and range selections. Ranges are worked out from the series shown on
// each axis; Nevron.Chart.WinForm.NChartControl draws them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Nevron.GraphicsCore;

namespace Nevron.Chart
{
    public enum StandardAxis { PrimaryY = 0, PrimaryX = 1, SecondaryY = 2, SecondaryX = 3, Depth = 4 }
    public enum AxisOrientation { Horizontal, Vertical, Depth }
    public enum AxisDockZone { Left, Right, Top, Bottom, PrimaryCenter, FrontLeft, FrontRight, FrontBottom, FrontTop, BackLeft, BackRight, Depth }
    public enum ScaleLevelShape { Line, Bar, Rectangular, StepLine }
    public enum ChartWallType { Left, Right, Back, Front, Floor, Top }

    /// <summary>Where along its dock zone an axis is drawn, in percent of the zone (0 to 100).</summary>
    [Serializable]
    public class NAxisAnchor
    {
        public float BeginPercent { get; set; }
        public float EndPercent { get; set; } = 100;
        public AxisDockZone DockZone { get; set; }
    }

    [Serializable]
    public class NDockAxisAnchor : NAxisAnchor
    {
        public NDockAxisAnchor() { }
        public NDockAxisAnchor(AxisDockZone zone) { DockZone = zone; }
        public NDockAxisAnchor(AxisDockZone zone, bool beforeOtherAxes) { DockZone = zone; BeforeOtherAxes = beforeOtherAxes; }
        public NDockAxisAnchor(AxisDockZone zone, bool beforeOtherAxes, float beginPercent, float endPercent)
        {
            DockZone = zone; BeforeOtherAxes = beforeOtherAxes; BeginPercent = beginPercent; EndPercent = endPercent;
        }
        public bool BeforeOtherAxes { get; set; }
    }

    /// <summary>What range of the axis is shown.</summary>
    [Serializable]
    public abstract class NAxisView { }

    /// <summary>Shows the range of the data.</summary>
    [Serializable]
    public class NContentAxisView : NAxisView { }

    /// <summary>Shows a fixed range; an empty range shows the data's.</summary>
    [Serializable]
    public class NRangeAxisView : NAxisView
    {
        public NRangeAxisView(NRange1DD range) : this(range, true, true) { }
        public NRangeAxisView(NRange1DD range, bool fixedBegin, bool fixedEnd) { Range = range; FixedBegin = fixedBegin; FixedEnd = fixedEnd; }
        public NRange1DD Range { get; set; }
        public bool FixedBegin { get; set; }
        public bool FixedEnd { get; set; }
    }

    /// <summary>A zoomed window on the axis; while enabled it overrides the view.</summary>
    [Serializable]
    public class NPagingView
    {
        public bool Enabled { get; set; }
        public NRange1DD Range { get; set; }
        public void ZoomIn(NRange1DD range, double minLength)
        {
            if (range.GetLength() < minLength) range = new NRange1DD(range.Begin, range.Begin + minLength);
            Range = range;
            Enabled = true;
        }
        public void ZoomOut() { Enabled = false; }
    }

    [Serializable]
    public class NScrollBarButton
    {
        public bool Visible { get; set; } = true;
    }

    [Serializable]
    public class NAxisScrollBar
    {
        public bool Visible { get; set; }
        public bool ShowSliders { get; set; }
        public NScrollBarButton ResetButton { get; } = new NScrollBarButton();
        [field: NonSerialized]
        public event EventHandler ViewRangeChanged;
        internal void OnViewRangeChanged(object axis) { ViewRangeChanged?.Invoke(axis, EventArgs.Empty); }
    }

    [Serializable]
    public class NScaleGridStyle
    {
        private readonly HashSet<ChartWallType> m_Walls = new HashSet<ChartWallType>();
        public NStrokeStyle LineStyle { get; set; } = new NStrokeStyle(Color.LightGray);
        public void SetShowAtWall(ChartWallType wall, bool show) { if (show) m_Walls.Add(wall); else m_Walls.Remove(wall); }
        public bool GetShowAtWall(ChartWallType wall) { return m_Walls.Contains(wall); }
    }

    [Serializable]
    public class NScaleStripStyle : NScaleGridStyle
    {
        public NScaleStripStyle() { }
        public NScaleStripStyle(NFillStyle fillStyle, NStrokeStyle strokeStyle, bool infinite, double begin, double end, int length, int interval)
        {
            FillStyle = fillStyle; StrokeStyle = strokeStyle; Infinite = infinite; Begin = begin; End = end; Length = length; Interval = interval;
        }
        public NFillStyle FillStyle { get; set; } = new NColorFillStyle(Color.White);
        public NStrokeStyle StrokeStyle { get; set; }
        public bool Infinite { get; set; } = true;
        public double Begin { get; set; }
        public double End { get; set; }
        public int Length { get; set; } = 1;
        public int Interval { get; set; } = 1;
        public bool Interlaced { get; set; }
    }

    [Serializable]
    public class NScaleRulerStyle
    {
        public NStrokeStyle BorderStyle { get; set; } = new NStrokeStyle();
        public NFillStyle FillStyle { get; set; } = new NColorFillStyle(Color.White);
        public ScaleLevelShape Shape { get; set; } = ScaleLevelShape.Line;
    }

    [Serializable]
    public class NScaleLabelStyle
    {
        public NTextStyle TextStyle { get; set; } = new NTextStyle();
        public bool KeepInsideRuler { get; set; }
    }

    [Serializable]
    public class NScaleTickStyle
    {
        public NStrokeStyle LineStyle { get; set; } = new NStrokeStyle();
        public bool Visible { get; set; } = true;
    }

    /// <summary>How an axis lays out its scale.</summary>
    [Serializable]
    public abstract class NScaleConfigurator { }

    [Serializable]
    public class NStandardScaleConfigurator : NScaleConfigurator
    {
        public List<NScaleStripStyle> StripStyles { get; } = new List<NScaleStripStyle>();
        public bool AutoLabels { get; set; } = true;
        public NScaleGridStyle MajorGridStyle { get; set; } = new NScaleGridStyle();
        public NScaleRulerStyle RulerStyle { get; set; } = new NScaleRulerStyle();
        public NScaleLabelStyle LabelStyle { get; set; } = new NScaleLabelStyle();
        public NScaleTickStyle InnerMajorTickStyle { get; set; } = new NScaleTickStyle();
        public NScaleTickStyle OuterMajorTickStyle { get; set; } = new NScaleTickStyle();
        public bool RoundToTickMin { get; set; } = true;
        public bool RoundToTickMax { get; set; } = true;
        internal virtual string FormatValue(double value) { return value.ToString("0.##"); }
    }

    [Serializable]
    public class NLinearScaleConfigurator : NStandardScaleConfigurator { }

    [Serializable]
    public class NOrdinalScaleConfigurator : NStandardScaleConfigurator
    {
        public List<string> Labels { get; } = new List<string>();
    }

    /// <summary>Values are OLE Automation dates, labelled as times.</summary>
    [Serializable]
    public class NDateTimeScaleConfigurator : NStandardScaleConfigurator
    {
        internal override string FormatValue(double value)
        {
            try { return DateTime.FromOADate(value).ToString("HH:mm:ss"); }
            catch (ArgumentException) { return value.ToString(); }
        }
    }

    /// <summary>The ranges the axis showed at the last layout.</summary>
    [Serializable]
    public class NAxisScale
    {
        public NRange1DD RulerRange { get; internal set; }
    }

    /// <summary>A vertical line at a value of the X axis, moved by the data cursor tool.</summary>
    [Serializable]
    public class NLineAxisMarker
    {
        private double m_Value;
        public Guid UniqueId { get; } = Guid.NewGuid();
        public NStrokeStyle StrokeStyle { get; set; } = new NStrokeStyle(Color.Red);
        public bool Visible { get; set; } = true;
        public double Value
        {
            get { return m_Value; }
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        [field: NonSerialized]
        public event EventHandler ValueChanged;
    }

    [Serializable]
    public class NAxisCursor : NLineAxisMarker
    {
        /// <summary>The axis whose range the cursor line spans.</summary>
        public int BeginEndAxis { get; set; } = -1;
        public Nevron.Chart.Windows.MouseAction SynchronizeOnMouseAction { get; set; } = Nevron.Chart.Windows.MouseAction.None;
    }

    [Serializable]
    public class NAxisBase
    {
        public NScaleConfigurator ScaleConfigurator { get; set; } = new NLinearScaleConfigurator();
    }

    [Serializable]
    public class NAxis : NAxisBase
    {
        private NAxisView m_View = new NContentAxisView();
        internal NAxis(NChart chart, int axisId, AxisOrientation orientation, AxisDockZone zone)
        {
            Chart = chart; AxisId = axisId; Orientation = orientation; Anchor = new NDockAxisAnchor(zone, false, 0, 100);
        }
        public int AxisId { get; }
        public AxisOrientation Orientation { get; }
        public NChart Chart { get; }
        public bool Visible { get; set; } = true;
        public NAxisAnchor Anchor { get; set; }
        public NAxisView View
        {
            get { return m_View; }
            set { m_View = value ?? new NContentAxisView(); }
        }
        public NPagingView PagingView { get; set; } = new NPagingView();
        public NAxisScrollBar ScrollBar { get; } = new NAxisScrollBar();
        public NAxisScale Scale { get; } = new NAxisScale();
        public List<NAxisCursor> Cursors { get; } = new List<NAxisCursor>();
        public List<NLineAxisMarker> ConstLines { get; } = new List<NLineAxisMarker>();

        /// <summary>The range of the data of the series shown on this axis (X values for a horizontal axis).</summary>
        public NRange1DD ContentRange
        {
            get
            {
                double min = double.MaxValue, max = double.MinValue;
                foreach (NSeries s in Chart.Series)
                {
                    bool horizontal = Orientation == AxisOrientation.Horizontal;
                    if (horizontal ? !s.IsDisplayedOnAxis(AxisId) : s.VerticalAxisId != AxisId) continue;
                    NXYScatterSeries xy = s as NXYScatterSeries;
                    int n = s.Values.Count;
                    for (int i = 0; i < n; i++)
                    {
                        double v = horizontal ? (xy != null ? xy.XAt(i) : i) : s.Values[i];
                        if (double.IsNaN(v) || double.IsInfinity(v)) continue;
                        if (v < min) min = v;
                        if (v > max) max = v;
                    }
                }
                return min > max ? new NRange1DD(0, 0) : new NRange1DD(min, max);
            }
        }

        /// <summary>The range shown: the paging window, else a fixed view range, else the data's.</summary>
        internal NRange1DD ShownRange()
        {
            NRange1DD range = ContentRange;
            NRangeAxisView fixedView = View as NRangeAxisView;
            if (PagingView != null && PagingView.Enabled && PagingView.Range.GetLength() > 0) range = PagingView.Range;
            else if (fixedView != null && fixedView.Range.GetLength() > 0) range = fixedView.Range;
            if (range.GetLength() == 0)
            {
                double pad = range.Begin == 0 ? 1 : Math.Abs(range.Begin) * 0.1;
                range = new NRange1DD(range.Begin - pad, range.End + pad);
            }
            Scale.RulerRange = range;
            return range;
        }
    }

    /// <summary>The axes of one chart: the five standard ones and any custom ones.</summary>
    [Serializable]
    public class NAxisCollection : IEnumerable<NAxis>
    {
        internal const int FirstCustomAxisId = 5;
        private readonly List<NAxis> m_Axes = new List<NAxis>();
        private readonly NChart m_Chart;
        private int m_NextId = FirstCustomAxisId;
        internal NAxisCollection(NChart chart)
        {
            m_Chart = chart;
            m_Axes.Add(new NAxis(chart, (int)StandardAxis.PrimaryY, AxisOrientation.Vertical, AxisDockZone.FrontLeft));
            m_Axes.Add(new NAxis(chart, (int)StandardAxis.PrimaryX, AxisOrientation.Horizontal, AxisDockZone.FrontBottom) { ScaleConfigurator = new NOrdinalScaleConfigurator() });
            m_Axes.Add(new NAxis(chart, (int)StandardAxis.SecondaryY, AxisOrientation.Vertical, AxisDockZone.FrontRight) { Visible = false });
            m_Axes.Add(new NAxis(chart, (int)StandardAxis.SecondaryX, AxisOrientation.Horizontal, AxisDockZone.FrontTop) { Visible = false });
            m_Axes.Add(new NAxis(chart, (int)StandardAxis.Depth, AxisOrientation.Depth, AxisDockZone.Depth) { ScaleConfigurator = new NOrdinalScaleConfigurator() });
        }
        public int Count { get { return m_Axes.Count; } }
        public NAxis this[int index] { get { return m_Axes[index]; } }
        public NAxis GetAxisById(int axisId) { return m_Axes.Find(a => a.AxisId == axisId); }
        public NAxis AddCustomAxis(AxisOrientation orientation, AxisDockZone zone)
        {
            NAxis axis = new NAxis(m_Chart, m_NextId++, orientation, zone);
            m_Axes.Add(axis);
            return axis;
        }
        public void RemoveCustomAxis(int axisId)
        {
            if (axisId >= FirstCustomAxisId) m_Axes.RemoveAll(a => a.AxisId == axisId);
        }
        /// <summary>Puts an axis (back) into the chart.</summary>
        public void AddChild(NAxis axis) { if (!m_Axes.Contains(axis)) m_Axes.Add(axis); }
        public IEnumerator<NAxis> GetEnumerator() { return m_Axes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_Axes.GetEnumerator(); }
    }

    /// <summary>Snaps a range selection to the ruler's min and max.</summary>
    [Serializable]
    public class NAxisRulerMinMaxSnapper { }

    [Serializable]
    public class NRangeSelection
    {
        public int VerticalAxisId { get; set; } = (int)StandardAxis.PrimaryY;
        public int HorizontalAxisId { get; set; } = (int)StandardAxis.PrimaryX;
        public NAxisRulerMinMaxSnapper VerticalValueSnapper { get; set; }
        public NAxisRulerMinMaxSnapper HorizontalValueSnapper { get; set; }
    }
}
