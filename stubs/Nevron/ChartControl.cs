// Stand-in for the Nevron chart WinForms control and its interactivity tools: a plain Control that keeps the charts
// it is given and draws them with System.Drawing (walls, strips, per-axis bands, lines, step lines, points, labels,
// cursors); the data cursor tool moves cursors with the mouse and the data zoom tool zooms the X axis by dragging.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Nevron.Chart.Windows;
using Nevron.GraphicsCore;
using Nevron.Serialization;

namespace Nevron.Chart.WinForm
{
    /// <summary>A saved control state (kept as given; the stand-in control does not restore it).</summary>
    [Serializable]
    public class NState { }

    public class NChartSettings
    {
        public RenderSurface RenderSurface { get; set; } = RenderSurface.Window;
    }

    public class NViewContext { }

    public class NChartView
    {
        public NViewContext Context { get; } = new NViewContext();
    }

    /// <summary>Works out the axis ranges of every chart of the control.</summary>
    public class NChartDocument
    {
        private readonly NChartControl m_Control;
        internal NChartDocument(NChartControl control) { m_Control = control; }
        public void Calculate()
        {
            foreach (NChart chart in m_Control.Charts)
                foreach (NAxis axis in chart.Axes) axis.ShownRange();
        }
        public void RecalcLayout(NViewContext context) { Calculate(); }
    }

    public class NController
    {
        public List<NTool> Tools { get; } = new List<NTool>();
    }

    /// <summary>Saves the charts, series and values of a control as XML.</summary>
    public class NChartSerializer
    {
        private readonly NChartControl m_Control;
        internal NChartSerializer(NChartControl control) { m_Control = control; }
        public void SaveControlStateToFile(string fileName, PersistencyFormat format) { SaveControlStateToFile(fileName, format, null); }

        /// <summary>The filter (which parts to save) is not used: everything is saved.</summary>
        public void SaveControlStateToFile(string fileName, PersistencyFormat format, object filter)
        {
            using (XmlWriter w = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true }))
            {
                w.WriteStartElement("ChartControlState");
                foreach (NChart chart in m_Control.Charts)
                {
                    w.WriteStartElement("Chart");
                    w.WriteAttributeString("Tag", Convert.ToString(chart.Tag));
                    foreach (NSeries s in chart.Series)
                    {
                        w.WriteStartElement("Series");
                        w.WriteAttributeString("Type", s.GetType().Name);
                        w.WriteAttributeString("Name", s.Name);
                        NXYScatterSeries xy = s as NXYScatterSeries;
                        for (int i = 0; i < s.Values.Count; i++)
                        {
                            w.WriteStartElement("Point");
                            if (xy != null) w.WriteAttributeString("X", xy.XAt(i).ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                            w.WriteAttributeString("Y", s.Values[i].ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
        }
    }

    public class NChartControl : Control
    {
        private const int AxisWidth = 48, BottomMargin = 22;
        private int m_DragStartX = -1;

        public NChartControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            Document = new NChartDocument(this);
            Serializer = new NChartSerializer(this);
        }

        public NChartCollection Charts { get; } = new NChartCollection();
        public NChartDocument Document { get; }
        public NChartView View { get; } = new NChartView();
        public NController Controller { get; } = new NController();
        public NChartSettings Settings { get; } = new NChartSettings();
        public NChartSerializer Serializer { get; }
        public NState State { get; set; }
        public bool AutoRefresh { get; set; }
        public Keys[] InputKeys { get; set; } = new Keys[0];

        /// <summary>The chart bounds in pixels: its Location and Size, or the whole control when the size is empty.</summary>
        private Rectangle ChartBounds(NChart chart)
        {
            int x = (int)chart.Location.X.Value, y = (int)chart.Location.Y.Value;
            int w = (int)chart.Size.Width.Value, h = (int)chart.Size.Height.Value;
            if (w <= 0 || h <= 0 || chart.BoundsMode == BoundsMode.Stretch && Charts.Count == 1)
            {
                x = 0; y = 0; w = ClientSize.Width; h = ClientSize.Height;
            }
            return new Rectangle(x, y, Math.Max(w, 1), Math.Max(h, 1));
        }

        private List<NAxis> VerticalAxes(NChart chart)
        {
            // Custom axes are drawn always; a standard one when a series is scaled on it, or the primary Y axis
            // when there is nothing else.
            List<NAxis> axes = new List<NAxis>();
            NAxis primaryY = null;
            foreach (NAxis axis in chart.Axes)
            {
                if (axis.Orientation != AxisOrientation.Vertical || !axis.Visible) continue;
                bool used = axis.AxisId >= 5;
                foreach (NSeries s in chart.Series) if (s.VerticalAxisId == axis.AxisId) used = true;
                if (used) axes.Add(axis);
                else if (axis.AxisId == (int)StandardAxis.PrimaryY) primaryY = axis;
            }
            if (axes.Count == 0 && primaryY != null) axes.Add(primaryY);
            return axes;
        }

        /// <summary>The plot area of a chart: its bounds less its padding, the axis column and the time labels.</summary>
        private Rectangle PlotArea(NChart chart)
        {
            Rectangle b = ChartBounds(chart);
            int left = b.Left + (int)chart.Padding.Left.Value + AxisWidth;
            int top = b.Top + (int)chart.Padding.Top.Value + 6;
            int right = b.Right - (int)chart.Padding.Right.Value - 8;
            int bottom = b.Bottom - (int)chart.Padding.Bottom.Value - BottomMargin;
            return Rectangle.FromLTRB(left, top, Math.Max(right, left + 1), Math.Max(bottom, top + 1));
        }

        /// <summary>The vertical band of an axis inside the plot area, from its anchor (percent from the bottom).</summary>
        private static RectangleF AxisBand(NAxis axis, Rectangle plot)
        {
            float begin = axis.Anchor.BeginPercent, end = axis.Anchor.EndPercent;
            if (end <= begin) { begin = 0; end = 100; }
            float y0 = plot.Bottom - plot.Height * end / 100f, y1 = plot.Bottom - plot.Height * begin / 100f;
            return RectangleF.FromLTRB(plot.Left, y0, plot.Right, y1);
        }

        private static float Map(double v, NRange1DD range, float p0, float p1)
        {
            return (float)(p0 + (v - range.Begin) / (range.End - range.Begin) * (p1 - p0));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (NChart chart in Charts)
            {
                if (!chart.Visible) continue;
                // Values may be changed by another thread while drawing; that chart waits for the next paint.
                try { DrawChart(g, chart); }
                catch (ArgumentOutOfRangeException) { }
                catch (InvalidOperationException) { }
            }
        }

        private void DrawChart(Graphics g, NChart chart)
        {
            Rectangle bounds = ChartBounds(chart), plot = PlotArea(chart);
            using (Brush b = new SolidBrush(chart.BackgroundFillStyle.DrawColor)) g.FillRectangle(b, bounds);
            using (Brush b = new SolidBrush(chart.Wall(ChartWallType.Left).FillStyle.DrawColor)) g.FillRectangle(b, plot);

            NAxis xAxis = chart.Axis(StandardAxis.PrimaryX);
            NRange1DD xRange = xAxis.ShownRange();
            List<NAxis> yAxes = VerticalAxes(chart);
            Dictionary<int, NRange1DD> yRanges = new Dictionary<int, NRange1DD>();
            int column = 0;
            foreach (NAxis axis in yAxes)
            {
                NRange1DD range = axis.ShownRange();
                yRanges[axis.AxisId] = range;
                RectangleF band = AxisBand(axis, plot);
                NStandardScaleConfigurator scale = axis.ScaleConfigurator as NStandardScaleConfigurator;
                Color color = scale != null ? scale.RulerStyle.BorderStyle.Color : Color.Black;
                if (scale != null)
                    foreach (NScaleStripStyle strip in scale.StripStyles)
                        if (strip.GetShowAtWall(ChartWallType.Left) && !strip.Interlaced)
                            using (Brush b = new SolidBrush(strip.FillStyle.DrawColor)) g.FillRectangle(b, band);
                if (scale != null && scale.MajorGridStyle.GetShowAtWall(ChartWallType.Left))
                    using (Pen p = new Pen(scale.MajorGridStyle.LineStyle.Color))
                        for (int i = 0; i <= 4; i++) { float y = band.Bottom - band.Height * i / 4; g.DrawLine(p, plot.Left, y, plot.Right, y); }
                // Axes that share a band are drawn side by side to the left of the plot.
                float ax = plot.Left - 2 - (column++ % 2) * 3;
                using (Pen p = new Pen(color, 2)) g.DrawLine(p, ax, band.Top, ax, band.Bottom);
                using (Brush b = new SolidBrush(color))
                {
                    string top = scale != null ? scale.FormatValue(range.End) : range.End.ToString("0.##");
                    string bottom = scale != null ? scale.FormatValue(range.Begin) : range.Begin.ToString("0.##");
                    g.DrawString(top, Font, b, new RectangleF(plot.Left - AxisWidth, band.Top, AxisWidth - 4, Font.Height), new StringFormat { Alignment = StringAlignment.Far });
                    g.DrawString(bottom, Font, b, new RectangleF(plot.Left - AxisWidth, band.Bottom - Font.Height, AxisWidth - 4, Font.Height), new StringFormat { Alignment = StringAlignment.Far });
                }
            }
            using (Pen p = new Pen(Color.Gray)) g.DrawRectangle(p, plot);
            NStandardScaleConfigurator xScale = xAxis.ScaleConfigurator as NStandardScaleConfigurator;
            for (int i = 0; i <= 4; i++)
            {
                double v = xRange.Begin + (xRange.End - xRange.Begin) * i / 4;
                string text = xScale != null ? xScale.FormatValue(v) : v.ToString("0.##");
                float x = Map(v, xRange, plot.Left, plot.Right);
                SizeF size = g.MeasureString(text, Font);
                g.DrawString(text, Font, Brushes.Black, Math.Max(plot.Left - size.Width / 2, Math.Min(x - size.Width / 2, plot.Right - size.Width)), plot.Bottom + 3);
            }

            Region clip = g.Clip;
            g.SetClip(plot);
            foreach (NSeries series in chart.Series)
            {
                if (!series.Visible) continue;
                NAxis yAxis = chart.Axis(series.VerticalAxisId);
                NRange1DD yRange;
                if (yAxis == null || !yRanges.TryGetValue(yAxis.AxisId, out yRange)) continue;
                RectangleF band = AxisBand(yAxis, plot);
                DrawSeries(g, series, xRange, yRange, plot, band);
            }
            foreach (NAxis axis in chart.Axes)
                foreach (NAxisCursor cursor in axis.Cursors)
                {
                    if (!cursor.Visible || !xRange.Contains(cursor.Value)) continue;
                    float x = Map(cursor.Value, xRange, plot.Left, plot.Right);
                    using (Pen p = new Pen(cursor.StrokeStyle.Color)) g.DrawLine(p, x, plot.Top, x, plot.Bottom);
                }
            g.Clip = clip;
        }

        private void DrawSeries(Graphics g, NSeries series, NRange1DD xRange, NRange1DD yRange, Rectangle plot, RectangleF band)
        {
            NXYScatterSeries xy = series as NXYScatterSeries;
            int n = series.Values.Count;
            Func<int, PointF> at = i => new PointF(Map(xy != null ? xy.XAt(i) : i, xRange, plot.Left, plot.Right), Map(series.Values[i], yRange, band.Bottom, band.Top));
            float width = Math.Max(1f, series.BorderStyle.Width.Value);
            NLineSeriesBase line = series as NLineSeriesBase;
            if (line != null)
            {
                bool stepped = line is NStepLineSeries;
                using (Pen pen = new Pen(series.BorderStyle.Color, width))
                {
                    List<PointF> run = new List<PointF>();
                    for (int i = 0; i <= n; i++)
                    {
                        if (i == n || double.IsNaN(series.Values[i]))
                        {
                            if (run.Count > 1) g.DrawLines(pen, run.ToArray());
                            else if (run.Count == 1) g.DrawEllipse(pen, run[0].X - 1, run[0].Y - 1, 2, 2);
                            run.Clear();
                            continue;
                        }
                        PointF p = at(i);
                        if (stepped && run.Count > 0) run.Add(new PointF(p.X, run[run.Count - 1].Y));
                        run.Add(p);
                    }
                }
                return;
            }
            NPointSeries points = series as NPointSeries;
            if (points == null) return;
            float size = Math.Max(1f, points.Size.Value);
            using (Pen pen = new Pen(series.BorderStyle.Color, Math.Min(width, 3)))
            using (Brush brush = new SolidBrush(series.FillStyle.DrawColor))
            using (Brush text = new SolidBrush(series.DataLabelStyle.TextStyle.FillStyle.DrawColor))
                for (int i = 0; i < n; i++)
                {
                    if (double.IsNaN(series.Values[i])) continue;
                    PointF p = at(i);
                    switch (points.PointShape)
                    {
                        case PointShape.VerticalLine: g.DrawLine(pen, p.X, band.Top, p.X, band.Bottom); break;
                        case PointShape.Custom:
                        case PointShape.CustomShape:
                            float w = points.CustomShape != null ? points.CustomShape.Width : size, h = points.CustomShape != null ? points.CustomShape.Height : size;
                            if (points.CustomShape != null && points.CustomShape.BackgroundImage != null) g.DrawImage(points.CustomShape.BackgroundImage, p.X - w / 2, p.Y - h / 2, w, h);
                            else g.DrawEllipse(pen, p.X - w / 2, p.Y - h / 2, w, h);
                            break;
                        case PointShape.Cross:
                            g.DrawLine(pen, p.X - size, p.Y, p.X + size, p.Y); g.DrawLine(pen, p.X, p.Y - size, p.X, p.Y + size); break;
                        case PointShape.LineDiagonalCross:
                            g.DrawLine(pen, p.X - size, p.Y - size, p.X + size, p.Y + size); g.DrawLine(pen, p.X - size, p.Y + size, p.X + size, p.Y - size); break;
                        default:
                            if (series.FillStyle.TransparencyPercent < 100 || series.BorderStyle.Width.Value > 0)
                                g.FillEllipse(brush, p.X - size, p.Y - size, size * 2, size * 2);
                            break;
                    }
                    if (series.DataLabelStyle.Visible && i < series.Labels.Count)
                    {
                        string label = series.DataLabelStyle.Format.Replace("<label>", Convert.ToString(series.Labels[i])).Replace("<value>", series.Values[i].ToString("0.##"));
                        SizeF s = g.MeasureString(label, Font);
                        g.DrawString(label, Font, text, p.X - s.Width / 2, p.Y - s.Height - 2);
                    }
                }
        }

        /// <summary>The chart and the vertical axis (by band) under a point; empty when none.</summary>
        public NHitTestResult HitTest(int x, int y)
        {
            for (int c = Charts.Count - 1; c >= 0; c--)
            {
                NChart chart = Charts[c];
                if (!ChartBounds(chart).Contains(x, y)) continue;
                Rectangle plot = PlotArea(chart);
                NAxis hitAxis = null;
                if (x < plot.Left + 4)
                    foreach (NAxis axis in VerticalAxes(chart))
                    {
                        RectangleF band = AxisBand(axis, plot);
                        if (y >= band.Top && y <= band.Bottom) hitAxis = axis;
                    }
                return new NHitTestResult(chart, hitAxis);
            }
            return new NHitTestResult(null, null);
        }

        private NChart ChartAt(int x, int y, out Rectangle plot)
        {
            plot = Rectangle.Empty;
            for (int c = Charts.Count - 1; c >= 0; c--)
            {
                plot = PlotArea(Charts[c]);
                if (plot.Contains(x, y)) return Charts[c];
            }
            return null;
        }

        private T FindTool<T>() where T : NTool
        {
            foreach (NTool tool in Controller.Tools) if (tool is T && tool.Enabled) return (T)tool;
            return null;
        }

        /// <summary>The data cursor tool moves the chart's cursors to the X value under the mouse.</summary>
        private void MoveCursors(MouseEventArgs e, MouseAction action)
        {
            if (FindTool<NDataCursorTool>() == null) return;
            Rectangle plot;
            NChart chart = ChartAt(e.X, e.Y, out plot);
            if (chart == null) return;
            NRange1DD xRange = chart.Axis(StandardAxis.PrimaryX).ShownRange();
            double value = xRange.Begin + (e.X - plot.Left) * (xRange.End - xRange.Begin) / plot.Width;
            bool moved = false;
            foreach (NAxis axis in chart.Axes)
                foreach (NAxisCursor cursor in axis.Cursors)
                    if ((cursor.SynchronizeOnMouseAction & action) != 0) { cursor.Value = value; moved = true; }
            if (moved) Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            MoveCursors(e, MouseAction.LeftDown);
            NDataZoomTool zoom = FindTool<NDataZoomTool>();
            if (zoom != null) { m_DragStartX = e.X; zoom.OnBeginDrag(this, new NDragEventArgs(e.X, e.Y)); }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            MoveCursors(e, e.Button == MouseButtons.Left ? MouseAction.MoveDrag : MouseAction.MoveUpdate);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left) return;
            MoveCursors(e, MouseAction.LeftUp);
            NDataZoomTool zoom = FindTool<NDataZoomTool>();
            if (zoom == null || m_DragStartX < 0) return;
            Rectangle plot;
            NChart chart = ChartAt(m_DragStartX, e.Y, out plot) ?? ChartAt(e.X, e.Y, out plot);
            if (chart != null && Math.Abs(e.X - m_DragStartX) > 2)
            {
                NAxis xAxis = chart.Axis(StandardAxis.PrimaryX);
                NRange1DD r = xAxis.ShownRange();
                double a = r.Begin + (Math.Min(e.X, m_DragStartX) - plot.Left) * (r.End - r.Begin) / plot.Width;
                double b = r.Begin + (Math.Max(e.X, m_DragStartX) - plot.Left) * (r.End - r.Begin) / plot.Width;
                xAxis.View = new NRangeAxisView(new NRange1DD(a, b), true, true);
                xAxis.ScrollBar.OnViewRangeChanged(xAxis);
            }
            m_DragStartX = -1;
            zoom.OnEndDrag(this, new NDragEventArgs(e.X, e.Y));
            Invalidate();
        }
    }
}

namespace Nevron.Chart.Windows
{
    [Flags]
    public enum MouseAction { None = 0, LeftDown = 1, LeftUp = 2, MoveUpdate = 4, MoveDrag = 8, Scroll = 16, AltShift = 32 }

    public class NDragEventArgs : EventArgs
    {
        public NDragEventArgs(int x, int y) { X = x; Y = y; }
        public int X { get; }
        public int Y { get; }
    }

    public class NHitTestResult
    {
        public NHitTestResult(NChart chart, NAxis axis) { Chart = chart; Axis = axis; }
        public NChart Chart { get; }
        public NAxis Axis { get; }
    }

    /// <summary>An interactivity tool of the chart control.</summary>
    public class NTool
    {
        public bool Enabled { get; set; } = true;
    }

    public class NSelectorTool : NTool { }
    public class NDataCursorTool : NTool { }
    public class NAxisScrollTool : NTool { }

    public class NDataZoomTool : NTool
    {
        public event EventHandler BeginDrag;
        public event EventHandler EndDrag;
        internal void OnBeginDrag(object control, NDragEventArgs e) { BeginDrag?.Invoke(this, e); }
        internal void OnEndDrag(object control, NDragEventArgs e) { EndDrag?.Invoke(this, e); }
    }
}

namespace Nevron.Serialization
{
    public enum PersistencyFormat { Binary, XML, CustomXML, SOAP }
}
