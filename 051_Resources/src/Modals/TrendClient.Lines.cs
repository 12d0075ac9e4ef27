/*
 * Adds OPC items to the trend form as chart lines and starts or restores their updates. AddLine's
 * body runs on the UI thread. It turns an item into a TrendValue and builds its series, its own
 * vertical axis, cursor, colored scale and five helper point series on a new or given chart. It
 * then adds a matching row to ItemDataGridView and records the line both in MainList, per chart,
 * and in ItemsAdded, by name. StartTrending reads ItemsAdded, reconnects servers, subscribes each
 * server's items and starts the display timer and a data-removal thread, so lines must be added
 * before it runs. LoadConfigStart and CheckBeforeSaveFile prepare a loaded configuration by
 * waiting for connections and choosing a time window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Schema;
using OpcRcw.Da;
using OpcRcw.Comn;
using CommonInterfaces.Modals;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using Opc.Ua.Server;
using Nevron.Chart;
using Nevron.GraphicsCore;
using Nevron.SmartShapes;

namespace Resources.Modals
{
    public partial class TrendClient: System.Windows.Forms.Form , IXmlSerializable
    {
        #region Data Members

        /// <summary>
        /// Returns false, before anything is created, when the item is already a key in any chart's
        /// LineDictionary; otherwise it builds the line and returns true. A null PreMadeChart makes
        /// a new chart and a new ChartTrend in MainList, while a given chart gets the line added to
        /// its existing MainList entry. A non-null _SavedItem is reused with its saved settings
        /// instead of a fresh TrendValue.
        /// </summary>
        public bool AddLine(EItem _item, NCartesianChart PreMadeChart, TrendValue _SavedItem)
        {

            // Grid and chart changes must happen on the UI thread. Invoke blocks until the
            // marshalled call has finished, and this call then returns true.
            if (ItemDataGridView.InvokeRequired)
            {
                delboolItemChart delv = new delboolItemChart(AddLine);
                ItemDataGridView.Invoke(delv, new object[] {  _item, PreMadeChart, _SavedItem });
                return true;
            }
      
            // The server's display name is its ProgID, replaced by UserFriendlyName for a
            // CSVBundleServer and by the Url when the ProgID is null. With the computer browse
            // path and the item name, it goes to GetUniqueID, whose out values supply the server
            // and UAItem used from here on.
            string ServerstrName = _item.Server.Computer.BrowsePath;

            string strServerName = _item.Server.ProgID;
            if (_item.Server is CSVBundleServer)
            {
                strServerName = _item.Server.UserFriendlyName;
            }
            else if (strServerName == null)
                strServerName = _item.Server.Url;

            // UA items are identified by their NodeId text rather than their browse path.
            string itemName = _item.BrowsePath;
            if (_item is UAItem)
                itemName = (_item as UAItem).Item.NodeId.ToString();

            UAServer opcSever;
            UAItem UaItem;

            string uniqueID = GetUniqueID(ServerstrName, strServerName, itemName, out opcSever, out UaItem);

            TrendValue trendValue = null;
            // A saved TrendValue keeps its settings but is rebound to the resolved item, and the
            // item's Tag is pointed back at it, linking the two both ways.
            if (_SavedItem == null)
            {

                trendValue = new TrendValue(UaItem, pKey);
            }
            else
            {
                trendValue = _SavedItem;
                trendValue.m_Item = UaItem;
                UaItem.Tag = trendValue;
            }
            // The form's current position and size are copied into the line's settings on every
            // add.
            trendValue.Settings.FormLocationX = Location.X;
            trendValue.Settings.FormLocationY = Location.Y;
            trendValue.Settings.FormWidth = Width;
            trendValue.Settings.FormHeight = Height;



            // The duplicate check runs before any series exists, so a rejected item leaves the
            // chart and grid untouched.
            for (int ii = 0; ii < MainList.Count(); ii++)
            {
                if (MainList[ii].LineDictionary.ContainsKey(trendValue.m_Item))
                {
                    return false;
                }
           
            }
            NCartesianChart PreAddChart = PreMadeChart;
            if (PreAddChart == null)
                PreAddChart = AddChart();
            else
                PreAddChart = PreMadeChart;

            #region Create lin
            // Random.Next(1, 200) yields 1 to 199 per channel, so a random color is never black. A
            // saved color whose R, G and B are all 0 (alpha ignored) counts as no color and is
            // replaced and stored; any other saved color is reused.
            Color added = Color.FromArgb(rdn.Next(1, 200), rdn.Next(1, 200), rdn.Next(1, 200));
            if (trendValue.Settings.LineColor.R == 0 && trendValue.Settings.LineColor.B == 0 && trendValue.Settings.LineColor.G == 0)
                trendValue.Settings.LineColor = added;
            else
                added = trendValue.Settings.LineColor;
            NLineSeriesBase nSeriesSection = null;
            // bStepLine selects a step-line series drawn with tape segments; otherwise a plain
            // line series is used. Both plot by X value at half depth with a 0.0 number format.
            if (trendValue.Settings.bStepLine)
            {
                NStepLineSeries nStepLineSeries = PreAddChart.Series.Add(SeriesType.StepLine) as NStepLineSeries;
                nStepLineSeries.Name = trendValue.m_Item.BrowsePath;
                nStepLineSeries.LineSegmentShape = LineSegmentShape.Tape;
                nStepLineSeries.BorderStyle.Color = added;
                nStepLineSeries.BorderStyle.Width = new Nevron.GraphicsCore.NLength(iSize);
                nStepLineSeries.DepthPercent = 50;
                nStepLineSeries.DataLabelStyle.Visible = false;
                nStepLineSeries.UseXValues = true;
                nStepLineSeries.Values.ValueFormatter = new NNumericValueFormatter("0.0");

                System.Drawing.KnownColor[] PreRandomColors = (KnownColor[])KnownColor.GetValues(typeof(KnownColor));
                KnownColor mixColor = PreRandomColors[rdn.Next(PreRandomColors.Length)];


                nStepLineSeries.FillStyle = new NColorFillStyle(added);
                // The border color is read back from the fill, so fill and border both carry the
                // chosen line color.
                nStepLineSeries.BorderStyle.Color = nStepLineSeries.FillStyle.GetPrimaryColor().ToColor();
                nSeriesSection = nStepLineSeries;
            }
            else
            {
                ///Need to add a line series instead
                NLineSeries LinePreAddChart = PreAddChart.Series.Add(SeriesType.Line) as NLineSeries;
                LinePreAddChart.Name = trendValue.m_Item.BrowsePath;
                LinePreAddChart.LineSegmentShape = LineSegmentShape.Line;
                LinePreAddChart.BorderStyle.Color = added;
                LinePreAddChart.BorderStyle.Width = new Nevron.GraphicsCore.NLength(iSize);
                LinePreAddChart.DepthPercent = 50;
                LinePreAddChart.MultiLineMode = MultiLineMode.Series;
                LinePreAddChart.DataLabelStyle.Visible = false;
                LinePreAddChart.UseXValues = true;
                LinePreAddChart.Values.ValueFormatter = new NNumericValueFormatter("0.0");
                // MinMax sampling, Tag -1 and non-inflated margins are set only on the plain line
                // series, not in the step-line branch.
                LinePreAddChart.Tag = -1;
                LinePreAddChart.InflateMargins = false;
                LinePreAddChart.SamplingMode = SeriesSamplingMode.MinMax;
                

                System.Drawing.KnownColor[] RandomColors = (KnownColor[])KnownColor.GetValues(typeof(KnownColor));
                KnownColor mixColor = RandomColors[rdn.Next(RandomColors.Length)];

                LinePreAddChart.FillStyle = new NColorFillStyle(added);
                LinePreAddChart.BorderStyle.Color = LinePreAddChart.FillStyle.GetPrimaryColor().ToColor();
                nSeriesSection = LinePreAddChart;
            }
#endregion
            #region Create New ITem for Viewer
            // Grid row layout: column 0 is an empty color swatch, column 1 the name, column 2 the
            // current value, and columns 3 and 4 start as N/A.
            DataGridViewRow NewRow = new DataGridViewRow();
            Object[] myobject = new Object[] { "", "", "", "", "" };
            string ValueName = trendValue.m_Item.UserFriendlyName;
            // Any exception in this name lookup, such as a failed read or text without the
            // expected '=' or quotes, is swallowed by the empty catch, and ValueName keeps its
            // last value, normally the friendly name.
            try
            {
                // Splitting with a char array breaks on '-' or '>' alone, and the last piece is
                // kept: 'Plant->Tank1' splits into 'Plant', '' and 'Tank1', giving 'Tank1'.
                if (ValueName.Contains("->"))
                {
                    string[] sep = ValueName.Split(("->").ToCharArray());
                    ValueName = sep[sep.Count() - 1];
                }
                else
                {
                    // Without an arrow, the name comes from reading a node whose id is the item's
                    // NodeId text plus '.ItemInformation'. The server is connected first if
                    // needed, and the read is synchronous on the UI thread.
                    string NodeIDString = (trendValue.m_Item as UAItem).Item.NodeId?.ToString() + ".ItemInformation";

                    ReferenceDescription reference = new ReferenceDescription()
                    {
                        NodeId = new ExpandedNodeId(NodeIDString),
                        BrowseName = new QualifiedName(NodeIDString),
                        DisplayName = new LocalizedText(NodeIDString)
                    };

                    UAItem ItemInformation = new UAItem((Resource)trendValue.m_Item.Server, reference);

                    if (!trendValue.m_Item.Server.Connected)
                        trendValue.m_Item.Server.Connect();
                    trendValue.m_Item.Server.ReadItems(new List<EItem> { ItemInformation });
                    string Info = ItemInformation.Properties.GetValueAsString();
                    // Takes the text between the first pair of double quotes after the first '='
                    // that follows 'SourceName'. For example, 'SourceName="Pump 3"' gives '="Pump
                    // 3"', then '"Pump 3"', then 'Pump 3'.
                    if (Info.Contains("SourceName"))
                    {
                        string[] split = Info.Split(new string[] { "SourceName" }, StringSplitOptions.None);
                        string[] split2 = split[1].Split("=".ToCharArray());
                        string[] split3 = split2[1].Split("\"".ToCharArray());
                        ValueName = split3[1];
                    }
                }
              
            }
            catch(Exception er)
            {

            }
            myobject[1] = ValueName;
            // For HDA history, the shown value is the last sample's value. An empty collection or
            // a null sample value shows N/A, and any other non-null value is shown through
            // ToString.
            if (trendValue.m_Item.Properties.Value is Opc.Hda.ItemValueCollection)
            {
                if ((trendValue.m_Item.Properties.Value as Opc.Hda.ItemValueCollection).Count > 0)
                    myobject[2] = ((trendValue.m_Item.Properties.Value as Opc.Hda.ItemValueCollection)[(trendValue.m_Item.Properties.Value as Opc.Hda.ItemValueCollection).Count - 1].Value as object)?.ToString() ?? "N/A"; 
                else
                    myobject[2] = "N/A";

            }
            else if(trendValue.m_Item.Properties.Value != null)
                myobject[2] = trendValue.m_Item.Properties.Value.ToString(); 
            else
                myobject[2] = "N/A";

            myobject[3] = "N/A";

            myobject[4] = "N/A";
            NewRow.CreateCells(ItemDataGridView, myobject);

            // Setting both back and fore colors to the line color makes cell 0 a plain swatch that
            // matches the series.
            DataGridViewCellStyle DataGridCell = new DataGridViewCellStyle();
            DataGridCell.BackColor = added;
            DataGridCell.ForeColor = added;
            NewRow.Cells[0].Style = DataGridCell;
            NewRow.Cells[1].Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            NewRow.Cells[2].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            NewRow.Cells[3].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            NewRow.Cells[4].Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            NewRow.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            // The row's Tag holds the TrendValue, linking the grid row to its line.
            NewRow.Tag = trendValue;
            ItemDataGridView.Rows.Add(NewRow);
          
            ReSizeListViewPanel();
            #endregion
            #region set Axis

            // Each line gets its own vertical axis in the center dock zone, so lines with very
            // different ranges are scaled independently.
            NAxis nAxis = PreAddChart.Axes.AddCustomAxis(AxisOrientation.Vertical, AxisDockZone.PrimaryCenter);
            bool bNeedtoSetAxis = false;
            // When bSetAxis is false, the axis fits the data through a content view and full-data
            // range. When it is true, the range is fixed from iAxisMin to iAxisMax. Any non-zero
            // saved anchor percent sets bNeedtoSetAxis, and the saved layout is then kept by
            // calling AxisIsOverLapping instead of AutoSizeCharts.
            if (trendValue.Settings.bSetAxis == false)
            {
                nAxis.View = new NContentAxisView();
                nSeriesSection.VerticalAxisRangeMode = AxisRangeMode.FullData;
                nAxis.Anchor.BeginPercent = trendValue.Settings.AnchorBeginPercent;
                nAxis.Anchor.EndPercent = trendValue.Settings.AnchorEndPercent;
                if (trendValue.Settings.AnchorBeginPercent != 0.0f || trendValue.Settings.AnchorEndPercent != 0.0f)
                    bNeedtoSetAxis = true;
            }
            else
            {
                nAxis.View = new NRangeAxisView(new Nevron.GraphicsCore.NRange1DD(trendValue.Settings.iAxisMin, trendValue.Settings.iAxisMax), true, true);
                nAxis.Anchor.BeginPercent = trendValue.Settings.AnchorBeginPercent;
                nAxis.Anchor.EndPercent = trendValue.Settings.AnchorEndPercent;
                if (trendValue.Settings.AnchorBeginPercent != 0.0f || trendValue.Settings.AnchorEndPercent != 0.0f)
                    bNeedtoSetAxis = true;
            }

            AxisIsOverLapping();

            // The series is taken off the shared primary Y axis and shown only on its own axis.
            nSeriesSection.DisplayOnAxis(StandardAxis.PrimaryY, false);

            nSeriesSection.DisplayOnAxis(nAxis.AxisId, true);
            nAxis.ScrollBar.Visible = true;

            #region NAxisCursor
            ConfigureRangeSelections(PreAddChart, nAxis);

            // The cursor spans this line's axis, raises OnValueChanged when moved, and follows
            // mouse moves and left-button release. It is attached to the chart's SecondaryY cursor
            // collection.
            NAxisCursor nAxisCursor = new NAxisCursor();
            nAxisCursor.BeginEndAxis = nAxis.AxisId;
            nAxisCursor.ValueChanged += OnValueChanged;
            nAxisCursor.SynchronizeOnMouseAction = Nevron.Chart.Windows.MouseAction.MoveUpdate | Nevron.Chart.Windows.MouseAction.LeftUp;
       
            PreAddChart.Axis(StandardAxis.SecondaryY).Cursors.Add(nAxisCursor);

            #endregion
            #region Axis Scales

            // Ruler, ticks and labels take the line color, with the ruler twice the series width,
            // so each axis can be matched to its line. Grid lines are thin light grey on the left
            // wall, over a white strip.
            NLinearScaleConfigurator linearScaleConfigurator = new NLinearScaleConfigurator();
  
            linearScaleConfigurator.RulerStyle.BorderStyle.Color = added;
            linearScaleConfigurator.RulerStyle.BorderStyle.Width = new Nevron.GraphicsCore.NLength(iSize*2);
            linearScaleConfigurator.RulerStyle.Shape = ScaleLevelShape.Rectangular;

            linearScaleConfigurator.InnerMajorTickStyle.LineStyle.Color = added;
            linearScaleConfigurator.OuterMajorTickStyle.LineStyle.Color = added;
            linearScaleConfigurator.LabelStyle.TextStyle.FillStyle = new NColorFillStyle(added);
 
            linearScaleConfigurator.LabelStyle.KeepInsideRuler = true;
        

            linearScaleConfigurator.MajorGridStyle.SetShowAtWall(ChartWallType.Left, true);
            linearScaleConfigurator.MajorGridStyle.LineStyle.Color = Color.LightGray;
            linearScaleConfigurator.MajorGridStyle.LineStyle.Width = new Nevron.GraphicsCore.NLength(.01f);

            NScaleStripStyle scaleStripStyle = new NScaleStripStyle();
            scaleStripStyle.FillStyle = new NColorFillStyle(Color.White);
            scaleStripStyle.SetShowAtWall(ChartWallType.Left, true);
            scaleStripStyle.Interlaced = false;
            scaleStripStyle.Length = 1;
            scaleStripStyle.Interval = 0;
            linearScaleConfigurator.StripStyles.Add(scaleStripStyle);
            nAxis.ScaleConfigurator = linearScaleConfigurator;
            #endregion
            #endregion
            #region Expand/Collapse Points
            // Five point series follow, each hidden from PrimaryY and Depth and plotted on this
            // line's axis, and all are handed to the TrendValue through SetChartValues. This one
            // has no marker and a fully transparent fill, shows only centered text labels, and
            // starts with one empty label.
            NPointSeries smallPoint = new NPointSeries();
            smallPoint.UseXValues = true;
            smallPoint.MarkerStyle.Visible = false;
            smallPoint.DataLabelStyle.Format = "<label>";
            smallPoint.BorderStyle.Width = new Nevron.GraphicsCore.NLength(0);
            smallPoint.FillStyle.SetTransparencyPercent(100);
            smallPoint.DataLabelStyle.TextStyle.BackplaneStyle.Visible = false;
            smallPoint.DataLabelStyle.TextStyle.StringFormatStyle.HorzAlign = Nevron.HorzAlign.Center;
            smallPoint.DataLabelStyle.TextStyle.StringFormatStyle.VertAlign = Nevron.VertAlign.Top;
            smallPoint.DataLabelStyle.VertAlign = Nevron.VertAlign.Bottom;
            smallPoint.Labels.Add("");
            PreAddChart.Series.Add(smallPoint);
            smallPoint.DisplayOnAxis(StandardAxis.PrimaryY, false);
            smallPoint.DisplayOnAxis(nAxis.AxisId, true);
            smallPoint.DisplayOnAxis(StandardAxis.Depth, false);
            smallPoint.DisplayOnAxis(nAxis.AxisId, true);

            // The two vertical-line series are configured identically: dark red with a border
            // width of 10.
            NPointSeries ShowLinePointExpand = new NPointSeries();
            ShowLinePointExpand.UseXValues = true;
            ShowLinePointExpand.MarkerStyle.Visible = false;
            ShowLinePointExpand.PointShape = PointShape.VerticalLine;
            ShowLinePointExpand.BorderStyle.Width = new Nevron.GraphicsCore.NLength(10);
            ShowLinePointExpand.BorderStyle.Color = Color.DarkRed;
            ShowLinePointExpand.Size = new Nevron.GraphicsCore.NLength(3);
            ShowLinePointExpand.DataLabelStyle.Visible = false;
            PreAddChart.Series.Add(ShowLinePointExpand);
            ShowLinePointExpand.DisplayOnAxis(StandardAxis.PrimaryY, false);
            ShowLinePointExpand.DisplayOnAxis(nAxis.AxisId, true);
            ShowLinePointExpand.DisplayOnAxis(StandardAxis.Depth, false);

            NPointSeries ShowLinePointContract = new NPointSeries();
            ShowLinePointContract.UseXValues = true;
            ShowLinePointContract.MarkerStyle.Visible = false;
            ShowLinePointContract.PointShape = PointShape.VerticalLine;
            ShowLinePointContract.BorderStyle.Width = new Nevron.GraphicsCore.NLength(10);
            ShowLinePointContract.BorderStyle.Color = Color.DarkRed;
            ShowLinePointContract.Size = new Nevron.GraphicsCore.NLength(3);
            ShowLinePointContract.DataLabelStyle.Visible = false;
            PreAddChart.Series.Add(ShowLinePointContract);
            ShowLinePointContract.DisplayOnAxis(StandardAxis.PrimaryY, false);
            ShowLinePointContract.DisplayOnAxis(nAxis.AxisId, true);
            ShowLinePointContract.DisplayOnAxis(StandardAxis.Depth, false);


            // Draws a custom 10 by 10 smart shape in dark red.
            NPointSeries ShowDotPoint = new NPointSeries();
            ShowDotPoint.UseXValues = true;
            ShowDotPoint.MarkerStyle.Visible = false;
            ShowDotPoint.PointShape = PointShape.CustomShape;
            NSmartShape nSmartShape = new NSmartShape();
            nSmartShape.Height = 10;
            nSmartShape.Width = 10;
            ShowDotPoint.CustomShape = nSmartShape;
            ShowDotPoint.BorderStyle.Width = new Nevron.GraphicsCore.NLength(10);
            ShowDotPoint.BorderStyle.Color = Color.DarkRed;
            ShowDotPoint.Size = new Nevron.GraphicsCore.NLength(10);
            ShowDotPoint.DataLabelStyle.Visible = false;
            PreAddChart.Series.Add(ShowDotPoint);
            ShowDotPoint.DisplayOnAxis(StandardAxis.PrimaryY, false);
            ShowDotPoint.DisplayOnAxis(nAxis.AxisId, true);
            ShowDotPoint.DisplayOnAxis(StandardAxis.Depth, false);

            // A small dot in the line color. Size is set twice, and the later value of 1 is the
            // one that stays.
            NPointSeries ShowLinePoint = new NPointSeries();
            ShowLinePoint.UseXValues = true;
            ShowLinePoint.MarkerStyle.Visible = false;
            ShowLinePoint.PointShape = PointShape.Dot;
            ShowLinePoint.Size = new Nevron.GraphicsCore.NLength(2);
            ShowLinePoint.BorderStyle.Width = new Nevron.GraphicsCore.NLength(5);
            ShowLinePoint.BorderStyle.Color = added;
            ShowLinePoint.Size = new Nevron.GraphicsCore.NLength(1);
            ShowLinePoint.DataLabelStyle.Visible = false;
            PreAddChart.Series.Add(ShowLinePoint);
            ShowLinePoint.DisplayOnAxis(StandardAxis.PrimaryY, false);
            ShowLinePoint.DisplayOnAxis(nAxis.AxisId, true);
            ShowLinePoint.DisplayOnAxis(StandardAxis.Depth, false);

            #endregion
            #region Add Line to Dictionary or new Chart and Chart info to MainList

            // For a new chart, the line starts a fresh dictionary and a ChartTrend named by the
            // chart's Tag text, using the item's update rate. Tag must be non-null, because
            // ToString is called on it.
            if (PreMadeChart == null)
            {
                Dictionary<EItem, TrendValue> NewItem = new Dictionary<EItem, TrendValue>();

                trendValue.SetChartValues(nSeriesSection, nAxis, PreAddChart, nAxisCursor, smallPoint, ShowLinePointExpand, ShowLinePointContract, ShowDotPoint, ShowLinePoint);
                int retimer = trendValue.m_Item.Properties.UpdateRate;
                NewItem.Add(trendValue.m_Item, trendValue);
                MainList.Add(new ChartTrend(PreAddChart, NewItem,PreAddChart.Tag.ToString(),retimer));

                // Color.FromName returns ARGB zero for an unknown name. In that case the first
                // chart's background is read into TrendBackColor; otherwise TrendBackColor is
                // painted onto the first chart's background and left wall. Both branches cast the
                // background fill to NColorFillStyle and work on MainList[0].
                TrendBackColor = Color.FromName("Control");

                if (TrendBackColor.R == 0 && TrendBackColor.G == 0 && TrendBackColor.B == 0 && TrendBackColor.A == 0)
                {
                    NColorFillStyle color = (NColorFillStyle)MainList[0].m_Chart.BackgroundFillStyle;
                    TrendBackColor = color.Color;
                }
                else
                {
                    NColorFillStyle color = (NColorFillStyle)MainList[0].m_Chart.BackgroundFillStyle;
                    color.Color = TrendBackColor;
                    NChartWall wall = MainList[0].m_Chart.Wall(ChartWallType.Left);
                    wall.FillStyle = new NColorFillStyle(TrendBackColor);
                }

          
                // Depth-axis ordinal labels count the lines, so the first line on a chart gets
                // '0'.
                NOrdinalScaleConfigurator OrdinalScaleConfigurator = (PreAddChart.Axis(StandardAxis.Depth).ScaleConfigurator as NOrdinalScaleConfigurator);

                OrdinalScaleConfigurator.Labels.Add("0");
                CurrentSelectedChart = MainList[0];
            }
            else
            {
                // For an existing chart, the loop finds its MainList entry. The next depth label
                // is the current line count, so a chart already holding two lines labels its third
                // line '2'.
                for (int iij = 0; iij < MainList.Count(); iij++)
                {
                    if (MainList[iij].m_Chart == PreAddChart)
                    {
                        if (!MainList[iij].LineDictionary.ContainsKey(trendValue.m_Item))
                        {
                            NOrdinalScaleConfigurator OrdinalScaleConfigurator = (MainList[iij].m_Chart.Axis(StandardAxis.Depth).ScaleConfigurator as NOrdinalScaleConfigurator);
                            OrdinalScaleConfigurator.Labels.Add(MainList[iij].LineDictionary.Count().ToString());
                            trendValue.SetChartValues(nSeriesSection, nAxis, PreAddChart, nAxisCursor, smallPoint, ShowLinePointExpand, ShowLinePointContract, ShowDotPoint, ShowLinePoint);
                            MainList[iij].LineDictionary.Add(trendValue.m_Item, trendValue);
                        }
                    }
                }
            }
            #endregion

            // Without saved anchors the charts are auto-sized; with them the saved anchors stay
            // and the overlap handling runs again.
            if (bNeedtoSetAxis == false)
            {
                AutoSizeCharts();
            }
            else
                AxisIsOverLapping();
             



            // timer1 can only speed up here. An interval of 1000 and an item rate of 250 give 250,
            // and a rate of -1 is skipped.
            if (timer1.Interval > trendValue.m_Item.Properties.UpdateRate && trendValue.m_Item.Properties.UpdateRate != -1)
                timer1.Interval = trendValue.m_Item.Properties.UpdateRate;

            // The ItemsAdded key is the friendly name when there is no directory path. Otherwise
            // it is the path names joined with no separator, so Plant and Tank1 give 'PlantTank1'.
            string FriendlyName = "";
            if (trendValue.m_Item.DirectoryPath.Count == 0)
                FriendlyName = trendValue.m_Item.UserFriendlyName;
            else
            {
                foreach (BrowseObject bo in trendValue.m_Item.DirectoryPath)
                {
                    FriendlyName += bo.Name;
                }
            }

            ItemsAdded.Add(FriendlyName, trendValue);
            SetCursorToDefault();
            return true ;
        }

        /// <summary>
        /// Sizes the grid panel to fit all rows by setting the splitter to the form height minus
        /// the total row height minus 125. A height of 600 with three 22-pixel rows gives 600 - 191
        /// = 409. A non-positive result or an exception leaves the splitter where it was.
        /// </summary>
        private void ReSizeListViewPanel()
        {
            try
            {
                if (ItemDataGridView.Rows.Count > 0)
                {
                    int ir = ItemDataGridView.Rows.GetRowsHeight(DataGridViewElementStates.None);
                    int diff1 = 125 + ir;
                    int finalvalue = this.Height - diff1;
                    if (finalvalue > 0)
                        splitContainer1.SplitterDistance = finalvalue;
                }
            }
            catch (Exception er)
            {

            }
        }
        
        



        /// <summary>
        /// Runs StartFromSaveFile on a background thread, so its connect waits, which have no time
        /// limit, do not block the UI.
        /// </summary>
        public void CheckBeforeSaveFile()
        {
            Thread NewThread = new Thread(StartFromSaveFile);
            NewThread.IsBackground = true;
            NewThread.Start();
        }

        /// <summary>
        /// Prepares trending after a saved configuration is loaded. It picks a time window from the
        /// saved settings and waits on the first item's server. It then either rewinds every live
        /// item to the window start, or switches to stopped mode and requests history for the
        /// window.
        /// </summary>
        public void LoadConfigStart()
        {
            DateTime Max = new DateTime();
            DateTime Min = new DateTime();
            bool bSavedLive = false;

            // Despite the names, Max ends as the earliest saved start and Min as the latest saved
            // end. Starts of 08:00 and 09:00 give Max 08:00; ends of 10:00 and 11:00 give Min
            // 11:00. bSavedLive keeps the flag of the last item enumerated.
            foreach (KeyValuePair<string, TrendValue> value in ItemsAdded)
            {
                DateTime TempMax = value.Value.Settings.dStartTime;
                if (TempMax < Max || Max == new DateTime())

                    Max = TempMax;

                DateTime TempMin = value.Value.Settings.dEndTime;
                if (TempMin > Min || Min == new DateTime())
                    Min = TempMin;
                bSavedLive = value.Value.Settings.bLive;
            }
            // default(DateTime) serves as unset, so a missing start becomes ten minutes before now
            // and a missing end becomes now.
            if (Max == new DateTime())
            {
                Max = DateTime.Now;
                Max = Max.Subtract(new TimeSpan(0, 10, 0));
            }
            if (Min == new DateTime())
                Min = DateTime.Now;

            // Spins with no delay until the first item's server reaches the Asynchronous state,
            // or stops when its connect fails. It throws if ItemsAdded is empty.
            bool bTimeout = true;
            do
            {
                if (ItemsAdded.First().Value.m_Item.Server.Connected == false)
                    ItemsAdded.First().Value.m_Item.Server.Connect();

                if (ItemsAdded.First().Value.m_Item.Server.State == EServer.ServerState.Asynchronous)
                {
                    bTimeout = false;
                }
            } while (bTimeout && ItemsAdded.First().Value.m_Item.Server.Connected);
            ///We now have our max and min start
            if (bSavedLive)
            {
                // In live mode, every item restarts from the earliest saved start.
                foreach (KeyValuePair<string, TrendValue> value in ItemsAdded)
                {
                  
                    value.Value.Settings.dStartTime = Max;
                }
            }
            else
            {
                // When not live, updates are marked stopped and CheckforHistory receives the
                // earliest start and the latest end.
                liveToolStripMenuItem.Text = "Start Updates";
                bLive = false;
                CheckforHistory(Max, Min, false);
            }
        }

        /// <summary>
        /// On a worker thread, it starts a reconnect for each unconnected server and polls every
        /// 100 ms until that server connects. It then re-invokes itself on the UI thread, where the
        /// loop runs again, and the method ends because InvokeRequired is false.
        /// </summary>
        private void StartFromSaveFile()
        {

            foreach (KeyValuePair<string, TrendValue> value in ItemsAdded)
            {
                EItem item = value.Value.m_Item;
                if (item.Server.Connected == false)
                {
                    item.Server.StartReconnect(new object[] { 0 });
                    while (item.Server.Connected == false)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }

            if (ItemDataGridView.InvokeRequired)
            {
                delvoidvoid delv = new delvoidvoid(StartFromSaveFile);
                ItemDataGridView.Invoke(delv);
            }
        }

        public void StartTrending()
        {
            // Marshals to the UI thread and returns; all the code below runs there.
            if (ItemDataGridView.InvokeRequired)
            {
                delvoidvoid delv = new delvoidvoid(StartTrending);
                ItemDataGridView.Invoke(delv); ;
                return; 
            }
            SetEnabled(true);
            #region Create Star Bar
            // A marquee progress bar is placed at the form's center point and shown from its own
            // background thread, so it stays visible while this thread waits on reconnects.
            pStartBar = new CustomProgressBar();
            pStartBar.StatusText = "Subcribing to items...";
            pStartBar.Text = "Starting Trend";
            pStartBar.SetStyle(ProgressBarStyle.Marquee);
            pStartBar.SetLocation(Location.X + Width / 2, Location.Y + Height / 2);
            Thread thr = new Thread(() => ShowStartProgress(pStartBar));
            thr.IsBackground = true;
            thr.Start();
            #endregion
            foreach (KeyValuePair<string, TrendValue> value in ItemsAdded)
            {
                EItem item = value.Value.m_Item;
                if (item.Server.Connected == false)
                {
                    item.Server.StartReconnect(new object[] { 0 });
                    // This wait runs on the UI thread, so it waits at most one reconnect period per
                    // server; a server still down is reported by SubscribeItems.
                    for (int wait = 0; item.Server.Connected == false && wait < item.Server.ReconnectTime * 10; wait++)
                    {
                        // With a ReconnectTime of 5, this allows up to 50 sleeps of 100 ms, about
                        // five seconds.
                        System.Threading.Thread.Sleep(100);
                    }
                }

            }


            // Clears any row selection in the grid.
            for (int ij = 0; ij < ItemDataGridView.Rows.Count; ij++)
            {
                ItemDataGridView.Rows[ij].Selected = false;
            }
            // With a single item, the form title and the saved FormName become that item's name.
            if (ItemsAdded.Count() == 1)
            {
                Text = ItemsAdded.ElementAt(0).Value.m_Item.UserFriendlyName;
                ItemsAdded.ElementAt(0).Value.Settings.FormName = Text;
            }

            // Items are grouped by server while RequestDataTimerLock is held, so this read of
            // ItemsAdded does not overlap other code holding that lock.
            Dictionary<EServer, List<EItem>> newList = new Dictionary<EServer, List<EItem>>();
            lock (RequestDataTimerLock)
            {

                foreach (KeyValuePair<string, TrendValue> value in ItemsAdded)
                {
                    EItem _item = value.Value.m_Item;
                    if (!newList.ContainsKey(_item.Server))
                    {
                        newList.Add(_item.Server, new List<EItem>());
                    }
                    newList[_item.Server].Add(value.Value.m_Item);
                }
            }


            // bLive and the menu text are updated before any subscription is made.
            bLive = true;
            liveToolStripMenuItem.Text = "Stop Updates";
            foreach (KeyValuePair<EServer, List<EItem>> serverValue in newList)
            {
                // All items of one server subscribe at the first item's rate, and -1 is replaced
                // by 1000 and written back to that item. Items at -1 and 250, with the -1 item
                // first, subscribe at 1000. bFirstUpdate is set to true again before each server's
                // subscription.
                bFirstUpdate = true;
                if (serverValue.Value[0].Properties.UpdateRate == -1)
                    serverValue.Value[0].Properties.UpdateRate = 1000;
                SubscribeItems(serverValue.Value, serverValue.Value[0].Properties.UpdateRate);
            }

            // The timer is created only once. It is due after iFastestUpdateRate ms with a period
            // of -1, so it fires a single time per creation.
            if (DisplayTimer == null)
            {
                DisplayTimer = new System.Threading.Timer(DisplayTimer_Tick, null, iFastestUpdateRate, -1);
            }

            // Each call starts a new background thread running RemoveDataThread, and as a
            // background thread it does not keep the process alive.
            _RemoveDataThread = new Thread(RemoveDataThread);
            _RemoveDataThread.IsBackground = true;
            _RemoveDataThread.Start();
        }
        #endregion
    }
}
