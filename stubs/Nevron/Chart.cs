// Stand-in for the Nevron chart model: panels, charts with their series, axes, walls, projection and range
// selections. Nevron.Chart.WinForm.NChartControl draws them.
using System;
using System.Collections.Generic;
using System.Drawing;
using Nevron.GraphicsCore;

namespace Nevron.Chart
{
    public enum ProjectionType { Orthogonal, Perspective }
    public enum PredefinedLightModel { None, ShinyTopLeft, ShinyTopRight, SoftTopLeft, GlitterLeft }
    public enum BoundsMode { None, Fit, Stretch }
    public enum PanelDockMode { None, Top, Bottom, Left, Right, Fill }

    [Serializable]
    public class NProjection
    {
        public ProjectionType Type { get; set; } = ProjectionType.Orthogonal;
        public float Elevation { get; set; }
        public float Rotation { get; set; }
        public float ViewerRotation { get; set; }
        public void SetPredefinedProjection(ProjectionType type) { Type = type; }
    }

    [Serializable]
    public class NLightModel
    {
        public PredefinedLightModel Model { get; private set; }
        public void SetPredefinedLightModel(PredefinedLightModel model) { Model = model; }
    }

    [Serializable]
    public class NChartWall
    {
        public NFillStyle FillStyle { get; set; } = new NColorFillStyle(Color.White);
        public NStrokeStyle BorderStyle { get; set; } = new NStrokeStyle(Color.Gray);
        public bool Visible { get; set; } = true;
    }

    /// <summary>A panel placed in the control: its location and size are in pixels; an empty size fills the control.</summary>
    [Serializable]
    public class NDockPanel
    {
        public NPointL Location { get; set; }
        public NSizeL Size { get; set; }
        public PanelDockMode DockMode { get; set; } = PanelDockMode.None;
        public NMarginsL Padding { get; set; }
        public NMarginsL Margins { get; set; }
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
    }

    [Serializable]
    public class NContentPanel : NDockPanel
    {
        public BoundsMode BoundsMode { get; set; } = BoundsMode.Fit;
        public bool PositionChildPanelsInContentBounds { get; set; }
        /// <summary>Height in pixels (of Size).</summary>
        public float Height { get { return Size.Height.Value; } }
        public float Width { get { return Size.Width.Value; } }
    }

    [Serializable]
    public class NChart : NContentPanel
    {
        private readonly Dictionary<ChartWallType, NChartWall> m_Walls = new Dictionary<ChartWallType, NChartWall>();
        public NChart()
        {
            Series = new NSeriesCollection(this);
            Axes = new NAxisCollection(this);
        }
        public NSeriesCollection Series { get; }
        public NAxisCollection Axes { get; }
        public NAxis Axis(StandardAxis axis) { return Axes.GetAxisById((int)axis); }
        public NAxis Axis(int axisId) { return Axes.GetAxisById(axisId); }
        public NChartWall Wall(ChartWallType wall)
        {
            NChartWall w;
            if (!m_Walls.TryGetValue(wall, out w)) m_Walls[wall] = w = new NChartWall();
            return w;
        }
        public NFillStyle BackgroundFillStyle { get; set; } = new NColorFillStyle(SystemColors.Control);
        public NProjection Projection { get; set; } = new NProjection();
        public NLightModel LightModel { get; } = new NLightModel();
        public bool Enable3D { get; set; }
        public float Depth { get; set; }
        public float Width3D { get; set; } = 100;
        public float Height3D { get; set; } = 100;
        public List<NRangeSelection> RangeSelections { get; } = new List<NRangeSelection>();
    }

    [Serializable]
    public class NCartesianChart : NChart { }

    /// <summary>The charts of a control.</summary>
    [Serializable]
    public class NChartCollection : List<NChart> { }
}
