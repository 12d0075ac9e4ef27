/*
 * Holds one plotted series of a trend chart as an EItem: its latest reading in Properties, the
 * chart objects that draw it, and the layout and axis settings of its window. It is built from an
 * existing EItem or from a bare name, then wired to chart series through SetChartValues. The
 * SetProperties overloads turn OPC DA results, Xi data objects or other item properties into its
 * own ItemProperties. Write replaces them and notifies the owning virtual subscription, and
 * ClearTrend empties the plotted points and resets the last-sample markers.
 */
using Nevron.Chart;
using Nevron.GraphicsCore;
using Opc;
using Opc.Da;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Xi.Common.Support;
using Xi.Contracts.Constants;

namespace Resources
{
    [Serializable]
    public class TrendItem : EItem
    {
        /// <summary>
        /// Returns the cached properties; no read goes to a server.
        /// </summary>
        public override ItemProperties Read() { return Properties; }
        public object LastValue = null;
        /// <summary>
        /// Chart objects marked NonSerialized are dropped on serialization and must be attached
        /// again through SetChartValues.
        /// </summary>
        [NonSerialized]
        public NDockAxisAnchor m_Anchor = null;
        public NAxis m_Axis = null;
        [NonSerialized]
        public NLineSeriesBase m_Line = null;
        [NonSerialized]
        public NChart m_Chart = null;
        [NonSerialized]
        public NPointSeries m_Labels = null;
        [NonSerialized]
        public NPointSeries m_XMarker = null;
        [NonSerialized]
        public NPointSeries m_BadMarker = null;
        [NonSerialized]
        public NPointSeries m_GoodMarker = null;
        [NonSerialized]
        public NPointSeries m_PointMarker = null;
        public bool bFlaggedServer = false;
        public bool bFlaggedQuality = false;
        public bool bFirstUpdate = false;
        public float AnchorBeginPercent = 0.0f;
        public float AnchorEndPercent = 0.0f;
        public bool bStepLine = true;
        public bool bShowPoints = false;
        public bool bSetAxis = false;
        public double iAxisMin = 0.0;
        public double iAxisMax = 100.0;
        public Color LineColor { get; set; }
        public int FormKey { get; set; }
        public int FormWidth { get; set; }
        public int FormHeight { get; set; }
        public int FormLocationX { get; set; }
        public int FormLocationY { get; set; }
        public string FormName { get; set; }
        public int FormSplitter { get; set; }
        public DateTime dStartTime;
        public DateTime dEndTime;
        public NAxisCursor m_Cursor = null;
        public Color cLineColor = default(Color);
        /// <summary>
        /// Sentinel earlier than any live sample time; ClearTrend restores the same value.
        /// </summary>
        public DateTime LastTime = new DateTime(1990, 1, 1, 1, 1, 1, 0, DateTimeKind.Local);
        public object olock = new object();
        public int ZoneLevel = 0;
        public bool bLive = true;
        public bool bLostConnection = false;

        public delegate void DataChange(object sender, List<EItem> ChangedItems);

        /// <summary>
        /// Copies type, description, quality, result, timestamp, update rate and validation from
        /// the source item, but not its value. Writeable is forced true, and the source's directory
        /// path is appended to this item's own list.
        /// </summary>
        public TrendItem(EItem item, int Key)
            : base(null, null)
        {
            FormKey = Key;
            Properties = new ItemProperties();
            Properties.DataType = item.Properties.DataType;
            Properties.Description = item.Properties.Description;
            Properties.SetQuality(item.Properties.StatusCode);
            Properties.ResultID = item.Properties.ResultID;
            Properties.SourceTimestamp = item.Properties.SourceTimestamp;
            Properties.UpdateRate = item.Properties.UpdateRate;
            Properties.Validated = item.Properties.Validated;
            Properties.Writeable = true;
            UserFriendlyName = item.UserFriendlyName;
            Alias = item.Alias;
            BrowsePath = item.BrowsePath;
            DirectoryPath.AddRange(item.DirectoryPath);
        }
        /// <summary>
        /// Uses the one string as alias, friendly name and browse path, with fresh properties.
        /// </summary>
        public TrendItem(string item, int Key)
            : base(null, null)
        {
            FormKey = Key;
            Properties = new ItemProperties();
            UserFriendlyName = item;
            Alias = item;
            BrowsePath = item;
        }
        public void SetChartValues(NLineSeriesBase line, NAxis axis, NChart chart, NAxisCursor cursor, NPointSeries Label, NPointSeries XMarker, NPointSeries BadMarker, NPointSeries GoodMarker, NPointSeries PointMarker)
        {
            m_Axis = axis;
            if (line != null) m_Line = line;
            m_Line = line;
            m_Chart = chart;
            m_Cursor = cursor;
            m_Labels = Label;
            m_XMarker = XMarker;
            m_BadMarker = BadMarker;
            m_GoodMarker = GoodMarker;
            m_PointMarker = PointMarker;
        }
        /// <summary>
        /// Empties the value and X lists of each attached series, leaving the chart objects in
        /// place. It then resets LastTime to its sentinel and LastValue to a new plain object that
        /// matches no earlier value.
        /// </summary>
        public void ClearTrend()
        {
            if (m_Line != null)
            {
                m_Line.Values.Clear();
                m_Line.XValues.Clear();
            }
            if (m_Labels != null)
            {
                m_Labels.Values.Clear();
                m_Labels.XValues.Clear();
            }
            if (m_XMarker != null)
            {
                m_XMarker.Values.Clear();
                m_XMarker.XValues.Clear();
            }
            if (m_BadMarker != null)
            {
                m_BadMarker.Values.Clear();
                m_BadMarker.XValues.Clear();
            }
            if (m_GoodMarker != null)
            {
                m_GoodMarker.Values.Clear();
                m_GoodMarker.XValues.Clear();
            }
            LastTime = new DateTime(1990, 1, 1, 1, 1, 1, 0, DateTimeKind.Local);
            LastValue = new object();
        }
        /// <summary>
        /// Replaces Properties outright, then reads Tag as an EVirtualItem and, when it has a
        /// subscription, tells that VirtualSubscription the trend changed.
        /// </summary>
        public ItemProperties Write(ItemProperties newProperties)
        {
            Properties = newProperties;
            if ((Tag as EVirtualItem).Subscription != null)
                ((Tag as EVirtualItem).Subscription as VirtualSubscription).TrendChanged(null, this);
            return Properties;
        }

        /// <summary>
        /// Builds a fresh ItemProperties from an OPC DA read result; data type, description and
        /// update rate are not carried over.
        /// </summary>
        public void SetProperties(ItemValueResult props)
        {
            ItemProperties Props = new ItemProperties();
            Props.SetQuality(((uint)(int)props.Quality.QualityBits));
            Props.ResultID = props.ResultID.Code;
            Props.SourceTimestamp = props.Timestamp;
            Props.Value = props.Value;
            this.Properties = Props;
        }
        private void m_Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetProperties((sender as EItem).Properties);
        }

        /// <summary>
        /// Updates the existing Properties in place: the Xi status code is decoded to an OPC DA
        /// quality, the result is forced to S_OK, and the reading is marked validated.
        /// </summary>
        internal void SetProperties(Xi.Client.Base.XiDataObject props)
        {
            ItemProperties Props = this.Properties;
            Props.SetQuality(((uint)((XiStatusCodeDecoder)new XiStatusCodeDecoder(props.DataValue.StatusCode)).OpcDaQuality));
            Props.ResultID = Opc.ResultID.S_OK.Code;
            Props.SourceTimestamp = props.DataValue.TimeStamp;
            Props.Value = props.DataValue.Value;
            this.Properties = Props;
            this.Properties.Validated = true;
        }


        /// <summary>
        /// Reports only itself as a resource.
        /// </summary>
        public override List<Resource> EnumerateResources()
        {
            return new List<Resource>() { this };
        }

        /// <summary>
        /// Copies type, quality, result, timestamp, value and update rate into a new object for the
        /// base implementation; Validated is set on the current Properties, not on that copy.
        /// </summary>
        public override void SetProperties(ItemProperties props)
        {
            ItemProperties Props = new ItemProperties();
            Props.DataType = props.DataType;
            Props.SetQuality(props.GetQuality());
            Props.ResultID = props.ResultID;
            Props.SourceTimestamp = props.SourceTimestamp;
            Props.Value = props.Value;
            Props.UpdateRate = props.UpdateRate;
            this.Properties.Validated = true;
            base.SetProperties(Props);
        }

        /// <summary>
        /// Marks the item inactive before the base deletion runs.
        /// </summary>
        public override void Delete()
        {
            Active = false;
            base.Delete();
        }
    }
}
