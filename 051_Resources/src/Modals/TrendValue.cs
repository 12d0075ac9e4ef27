/*
 * Holds one item's trend state: its last value and time, the chart objects that draw it, and a
 * nested settings object for line style, axis limits, time window and window placement. Both
 * classes persist through IXmlSerializable. TrendValue writes the computer, server and item path
 * as attributes, then nests the settings as a TrendValueSettings element, and ReadXml reads them
 * back in that order. The item constructor links the item back to this instance through its Tag,
 * and SetChartValues attaches the chart objects afterwards.
 */
using CommonInterfaces;
using Nevron.Chart;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Resources.Modals
{
    /// <summary>
    /// XmlRoot supplies the element name "TrendValue" when an XmlSerializer writes this type at the
    /// top level.
    /// </summary>
    [Serializable()]
    [XmlRoot(ElementName = "TrendValue")]
    
    public class TrendValue : IXmlSerializable
    {

        public object LastValue;
        public DateTime LastTime { get; set; }

        /// <summary>
        /// Every value here is stored as an attribute of its element, looked up by name, so the
        /// attribute order in WriteXml need not match ReadXml.
        /// </summary>
        [Serializable()]
        [XmlRoot(ElementName = "TrendValueSettings")]
        public class TrendValueSettings : IXmlSerializable
        {
            public Color LineColor { get; set; }
            public int FormKey { get; set; }
            public int FormWidth { get; set; }
            public int FormHeight { get; set; }
            public int FormLocationX { get; set; }
            public int FormLocationY { get; set; }
            public string FormName { get; set; }
            public int FormSplitter { get; set; }
            public bool bLive = true;
            public float AnchorBeginPercent = 0;
            public float AnchorEndPercent = 0;
            public bool bStepLine = true;
            /// <summary>
            /// Neither ReadXml nor WriteXml touches bShowPoints, so after loading it keeps this
            /// default.
            /// </summary>
            public bool bShowPoints = false;
            public bool bSetAxis = false;
            public double iAxisMin = 0;
            public double iAxisMax = 100;
            /// <summary>
            /// iRawMax is not persisted either, so after loading it keeps 10000.
            /// </summary>
            public int iRawMax = 10000;

            /// <summary>
            /// Both times are written with DateTime.ToString() and read with DateTime.Parse under
            /// the current culture. That format carries whole seconds, so any fraction of a second
            /// is lost on a round trip.
            /// </summary>
            public DateTime dStartTime;
            public DateTime dEndTime;
            public bool bProcessed = true;
            public uint iAggregate = 2341;
            public int iMaxValues = 1000;
            public TrendValueSettings()
            {
            }

            #region IXmlSerializable

            public XmlSchema GetSchema()
            {
                return null;
            }

            /// <summary>
            /// Reads only attributes of the current element and does not move the reader. If an
            /// attribute is missing, GetAttribute returns null, and then ToString throws
            /// NullReferenceException or Parse throws ArgumentNullException.
            /// </summary>
            public void ReadXml(XmlReader reader)
            {


                string dStart = reader.GetAttribute("StartTime").ToString();
                string dEnd = reader.GetAttribute("EndTime").ToString();
                dStartTime = DateTime.Parse(dStart);
                dEndTime = DateTime.Parse(dEnd);
                bProcessed = bool.Parse(reader.GetAttribute("Processed"));
                iAggregate = uint.Parse(reader.GetAttribute("Aggregate"));
                iMaxValues = int.Parse(reader.GetAttribute("MaxValues"));
                bLive = bool.Parse(reader.GetAttribute("Live"));
                // The color is kept as a signed ARGB integer. For example, opaque red, 0xFFFF0000,
                // is stored as -65536.
                int iColorArgb = int.Parse(reader.GetAttribute("LineColor").ToString());
                LineColor = Color.FromArgb(iColorArgb);
                FormKey = int.Parse(reader.GetAttribute("FormKey"));
                FormWidth = int.Parse(reader.GetAttribute("FormWidth"));
                FormHeight = int.Parse(reader.GetAttribute("FormHeight"));
                FormLocationX = int.Parse(reader.GetAttribute("FormLocationX"));
                FormLocationY = int.Parse(reader.GetAttribute("FormLocationY"));
                FormName = reader.GetAttribute("FormName").ToString();
                bStepLine = bool.Parse(reader.GetAttribute("StepLine"));
                AnchorBeginPercent = float.Parse(reader.GetAttribute("AnchorBeginPercent"));
                AnchorEndPercent = float.Parse(reader.GetAttribute("AnchorEndPercent"));
                bSetAxis = bool.Parse(reader.GetAttribute("bSetAxis"));
                iAxisMin = double.Parse(reader.GetAttribute("iAxisMin"));
                iAxisMax = double.Parse(reader.GetAttribute("iAxisMax"));



            }

            //Define TrendValueSettings serialization.
            public void WriteXml(XmlWriter writer)
            {
                writer.WriteAttributeString("StartTime", dStartTime.ToString());
                writer.WriteAttributeString("EndTime", dEndTime.ToString());
                writer.WriteAttributeString("Live", bLive.ToString());
                writer.WriteAttributeString("LineColor", LineColor.ToArgb().ToString());
                writer.WriteAttributeString("FormKey", FormKey.ToString());
                writer.WriteAttributeString("FormWidth", FormWidth.ToString());
                writer.WriteAttributeString("FormHeight", FormHeight.ToString());
                writer.WriteAttributeString("FormLocationX", FormLocationX.ToString());
                writer.WriteAttributeString("FormLocationY", FormLocationY.ToString());
                writer.WriteAttributeString("FormName", FormName);
                writer.WriteAttributeString("StepLine", bStepLine.ToString());
                writer.WriteAttributeString("bSetAxis", bSetAxis.ToString());
                writer.WriteAttributeString("iAxisMin", iAxisMin.ToString());
                writer.WriteAttributeString("iAxisMax", iAxisMax.ToString());
                writer.WriteAttributeString("AnchorBeginPercent", AnchorBeginPercent.ToString());
                writer.WriteAttributeString("AnchorEndPercent", AnchorEndPercent.ToString());
                writer.WriteAttributeString("Processed", bProcessed.ToString());
                writer.WriteAttributeString("Aggregate", iAggregate.ToString());
                writer.WriteAttributeString("MaxValues", iMaxValues.ToString());
            }

            #endregion
        }

        /// <summary>
        /// ReadXml replaces this whole object when it finds a TrendValueSettings child. Otherwise
        /// the defaults set above stay.
        /// </summary>
        public TrendValueSettings Settings = new TrendValueSettings();

        #region Class Members
     
        public bool bFlaggedServer = false;
        public bool bFlaggedQuality = false;
        public object olock = new object();
        /// <summary>
        /// NonSerialized applies only to runtime serialization of this [Serializable] class. The
        /// XML form comes only from ReadXml and WriteXml, which write none of the chart objects.
        /// </summary>
        [NonSerialized]
        public SafeQueue<ItemContainer> liveupdates = new SafeQueue<ItemContainer>();
        public int ZoneLevel = 0;
        public bool bLostConnection = false;
        public NAxis m_Axis;
        [NonSerialized()]
        public NDockAxisAnchor m_Anchor;
        [NonSerialized()]
        public NLineSeriesBase m_Line;
        //for automatic reading storing
        public string _Computer;
        public string _Server;
        public string _ItemPath;
        public EItem m_Item;
        [NonSerialized()]
        public NChart m_Chart;
        public NAxisCursor m_Cursor;
        [NonSerialized()]
        public NPointSeries m_Labels;
        [NonSerialized()]
        public NPointSeries m_XMarker;
        [NonSerialized()]
        public NPointSeries m_BadMarker;
        [NonSerialized()]
        public NPointSeries m_GoodMarker;
        [NonSerialized()]
        public NPointSeries m_PointMarker;

        #endregion

        #region Constructors and Destructor
        /// <summary>
        /// Sets the item's Tag to this instance, so code holding the item can reach its trend.
        /// LastTime starts at a fixed 1990 local time.
        /// </summary>
        public TrendValue(EItem _item, int _key)
        {
            m_Item = _item;
            m_Item.Tag = this;
            Settings.FormKey = _key;
            LastTime = new DateTime(1990, 1, 1, 1, 1, 1, 0, DateTimeKind.Local);
        }

        /// <summary>
        /// Used when deserializing. FormKey -1 and a null m_Item stay that way until a caller sets
        /// them, because ReadXml fills only the string fields and Settings.
        /// </summary>
        public TrendValue()
        {
            m_Item = null;
            Settings.FormKey = -1;

            LastTime = new DateTime(1990, 1, 1, 1, 1, 1, 0, DateTimeKind.Local);
        }

        /// <summary>
        /// Stores all nine references exactly as given, nulls included. It replaces any earlier
        /// set.
        /// </summary>
        public void SetChartValues(NLineSeriesBase line, NAxis axis, NChart chart, NAxisCursor cursor, NPointSeries Label, NPointSeries XMarker, NPointSeries BadMarker, NPointSeries GoodMarker, NPointSeries PointMarker)
        {
            m_Axis = axis;
            if (line == null)
                m_Line = line;
            m_Line = line;
            m_Chart = chart;
            m_Cursor = cursor;
            m_Labels = Label;
            m_XMarker = XMarker;
            m_BadMarker = BadMarker;
            m_GoodMarker = GoodMarker;
            m_PointMarker = PointMarker;
        }



        #endregion
        /// <summary>
        /// Signature for handlers that receive the sender and the list of items whose values
        /// changed.
        /// </summary>
        public delegate void DataChange(object sender, List<EItem> ChangedItems);
        #region IXmlSerializable
        //Define the schema of the element that i will serialize
        public XmlSchema GetSchema()
        {
            return null;
        }

        //Define TrendValue deserialization.
        public void ReadXml(XmlReader reader)
        {

            // These reads sit outside the try block, so a missing attribute throws to the caller
            // instead of being logged.
            _Computer = reader.GetAttribute("Computer").ToString();
            _Server = reader.GetAttribute("Server").ToString();
            _ItemPath = reader.GetAttribute("Item").ToString();

            try
            {
                // A self-closing <TrendValue/> has no end tag for ReadEndElement to match. Read
                // steps past it and returns, leaving Settings at its defaults.
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                    return;
                }

                // IsStartElement skips whitespace and stops the loop at the first node that is not
                // a start tag, normally the closing TrendValue tag.
                while (reader.Read() && reader.IsStartElement())
                {
                    if (reader.Name == "TrendValueSettings")
                    {
                        
                        // ReadSubtree limits reading to the settings element. Deserialize then
                        // builds a TrendValueSettings with its parameterless constructor and calls
                        // its ReadXml. Closing subReader leaves the outer reader on the settings
                        // end tag, so the next Read in the loop condition moves past it.
                        XmlReader subReader = reader.ReadSubtree();
                        subReader.Read();
                        XmlSerializer _TVSSerializer = new XmlSerializer(typeof(TrendValueSettings));
                        var setting = _TVSSerializer.Deserialize(subReader) as TrendValueSettings;
                        subReader.Close();
                        Settings = setting;
                    }

                }

                // Consumes the closing TrendValue tag, so the caller's reader ends up just after
                // this element.
                reader.ReadEndElement();
                return;
            }
            catch (Exception ex)
            {
                // On any failure inside the try block, Settings keeps whatever was assigned before
                // the error. The reader is left at the failure point.
                Debugging.LogTrace.WriteError("20100501 - There was a problem trying to read the trend configuration. Exception: " + ex.Message);

            }

        }


        public void WriteXml(XmlWriter writer)
        {
            // Needs m_Item, its Server and that server's Computer to be non-null. An instance
            // built by the parameterless constructor and loaded by ReadXml has a null m_Item.
            writer.WriteAttributeString("Computer", m_Item.Server.Computer.BrowsePath);
            writer.WriteAttributeString("Server", m_Item.Server.Url);
            writer.WriteAttributeString("Item", m_Item.BrowsePath);

            // This writes a nested TrendValueSettings element, named by its XmlRoot, with
            // attributes from TrendValueSettings.WriteXml. ReadXml looks for the element by that
            // name.
            XmlSerializer _TVSerializer = new XmlSerializer(Settings.GetType());

            _TVSerializer.Serialize(writer, Settings);
        }

        #endregion

    }
}
