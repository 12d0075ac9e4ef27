// Stand-in for the Nevron graphics core: lengths, points, sizes, ranges and the fill, stroke and text styles that the
// stand-in chart control (Nevron.Chart.WinForm.NChartControl) draws with.
using System;
using System.Drawing;

namespace Nevron.GraphicsCore
{
    public enum RenderSurface { Window, Bitmap }

    public enum NGraphicsUnit { Point, Pixel, Millimeter, Inch, Percent }

    /// <summary>A length in a unit; points and pixels are drawn alike.</summary>
    [Serializable]
    public struct NLength
    {
        public float Value;
        public NGraphicsUnit MeasurementUnit;
        public NLength(float value) : this(value, NGraphicsUnit.Point) { }
        public NLength(float value, NGraphicsUnit unit) { Value = value; MeasurementUnit = unit; }
        public static implicit operator NLength(float value) { return new NLength(value); }
        public override string ToString() { return Value + " " + MeasurementUnit; }
    }

    [Serializable]
    public struct NPointL
    {
        public NLength X;
        public NLength Y;
        public NPointL(float x, float y) { X = new NLength(x, NGraphicsUnit.Pixel); Y = new NLength(y, NGraphicsUnit.Pixel); }
    }

    [Serializable]
    public struct NSizeL
    {
        public NLength Width;
        public NLength Height;
        public NSizeL(float width, float height) { Width = new NLength(width, NGraphicsUnit.Pixel); Height = new NLength(height, NGraphicsUnit.Pixel); }
    }

    [Serializable]
    public struct NMarginsL
    {
        public NLength Left, Top, Right, Bottom;
        public NMarginsL(float left, float top, float right, float bottom)
        {
            Left = new NLength(left, NGraphicsUnit.Pixel); Top = new NLength(top, NGraphicsUnit.Pixel);
            Right = new NLength(right, NGraphicsUnit.Pixel); Bottom = new NLength(bottom, NGraphicsUnit.Pixel);
        }
    }

    /// <summary>A range of doubles (for time axes: OLE Automation dates).</summary>
    [Serializable]
    public struct NRange1DD
    {
        public double Begin;
        public double End;
        public NRange1DD(double begin, double end) { Begin = begin; End = end; }
        public double GetLength() { return Math.Abs(End - Begin); }
        public bool Contains(double value) { return Begin <= value && value <= End; }
        public override string ToString() { return "[" + Begin + ", " + End + "]"; }
    }

    [Serializable]
    public struct NColor
    {
        private readonly int argb;
        public NColor(Color color) { argb = color.ToArgb(); }
        public Color ToColor() { return Color.FromArgb(argb); }
    }

    [Serializable]
    public abstract class NFillStyle
    {
        /// <summary>0 is opaque, 100 fully transparent.</summary>
        public float TransparencyPercent { get; set; }
        public void SetTransparencyPercent(float percent) { TransparencyPercent = Math.Max(0, Math.Min(100, percent)); }
        public abstract NColor GetPrimaryColor();
        internal Color DrawColor
        {
            get
            {
                Color c = GetPrimaryColor().ToColor();
                return Color.FromArgb((int)(c.A * (100 - TransparencyPercent) / 100), c);
            }
        }
    }

    [Serializable]
    public class NColorFillStyle : NFillStyle
    {
        public NColorFillStyle() : this(Color.White) { }
        public NColorFillStyle(Color color) { Color = color; }
        public Color Color { get; set; }
        public override NColor GetPrimaryColor() { return new NColor(Color); }
    }

    [Serializable]
    public class NStrokeStyle
    {
        public NStrokeStyle() { }
        public NStrokeStyle(Color color) { Color = color; }
        public NStrokeStyle(float width, Color color) { Width = new NLength(width); Color = color; }
        public Color Color { get; set; } = Color.Black;
        public NLength Width { get; set; } = new NLength(1);
        public bool Visible { get; set; } = true;
    }

    [Serializable]
    public class NBackplaneStyle
    {
        public bool Visible { get; set; } = true;
    }

    [Serializable]
    public class NStringFormatStyle
    {
        public HorzAlign HorzAlign { get; set; } = HorzAlign.Center;
        public VertAlign VertAlign { get; set; } = VertAlign.Center;
    }

    [Serializable]
    public class NTextStyle
    {
        public NFillStyle FillStyle { get; set; } = new NColorFillStyle(Color.Black);
        public NBackplaneStyle BackplaneStyle { get; } = new NBackplaneStyle();
        public NStringFormatStyle StringFormatStyle { get; } = new NStringFormatStyle();
        public Font Font { get; set; } = SystemFonts.DefaultFont;
    }
}
