/*
 * Handles the live and zoomed data flow of a trend window built on Nevron charts and OPC UA
 * history reads. While bLive is set, RequestDataTimer groups the trended items by server under
 * RequestDataTimerLock, reads UA history in pages from PollStartTime up to now, queues each page
 * into the item's liveupdates and calls LineUpdateValue, then re-arms ReadTimer for one more shot.
 * StopTrending and PerformNewZoom clear bLive and unsubscribe the items, so later timer callbacks
 * read nothing. A zoom drag runs BeginDrag, then EndDrag (clamps the view, fills the grid's cursor
 * readouts, optionally starts zoomingwait), then PerformNewZoom on the UI thread, which clears the
 * series and starts CheckforHistory for the typed time range. UpdateWindow and SetWindowLength
 * share m_WindowLength and m_StickToRightSide with the drag handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Nevron.Chart;
using System.Linq;
using System.Xml.Serialization;
using static CommonInterfaces.Interfaces;
using CommonInterfaces.Modals;
using System.Xml.Linq;
using System.ComponentModel;
using EasyModbus;
using CsvHelper;
using Debugging;
using System.Windows.Forms;
using Nevron.Chart.WinForm;
using Nevron.GraphicsCore;
using Opc.Ua;
using Nevron.Chart.Windows;
using Nevron.Serialization;
using RpnParser.Operators.Library.Unary;
using System.Diagnostics;
using System.Data.SqlClient;

namespace Resources.Modals
{
    public partial class TrendClient : Form, IXmlSerializable
    {
        /// <summary>
        /// Can be called from any thread: off the UI thread it re-invokes itself through
        /// ItemDataGridView.Invoke, so everything in the else branch runs on the UI thread. It
        /// groups the items by server in the same way as RequestDataTimer, clears bLive, and then
        /// unsubscribes each server's group.
        /// </summary>
        private void StopTrending()
        {
            if (ItemDataGridView.InvokeRequired)
            {
                delvoidvoid d = new delvoidvoid(StopTrending);
                ItemDataGridView.Invoke(d);
            }
            else
            {
                _RemoveDataThread.Abort();

                // When exactly one item is trended, both the window title and the saved FormName
                // take that item's UserFriendlyName.
                if (ItemsAdded.Count() == 1)
                {
                    this.Text = ItemsAdded.ElementAt(0).Value.m_Item.UserFriendlyName;
                    ItemsAdded.ElementAt(0).Value.Settings.FormName = this.Text;
                }

                Dictionary<EServer, List<EItem>> sorted = new Dictionary<EServer, List<EItem>>();
                // Holding RequestDataTimerLock makes this grouping wait for a history poll in
                // progress to finish, so ItemsAdded is not walked here while RequestDataTimer
                // walks it inside the same lock.
                lock (RequestDataTimerLock)
                {
                    foreach (KeyValuePair<string, TrendValue> kvp in ItemsAdded)
                    {
                        EItem pItem = kvp.Value.m_Item;
                        if (!sorted.ContainsKey(pItem.Server))
                        {
                            sorted.Add(pItem.Server, new List<EItem>());
                        }
                        sorted[pItem.Server].Add(kvp.Value.m_Item);
                    }
                }

                // bLive is cleared before unsubscribing, so the next RequestDataTimer callback
                // skips reading and does not re-arm ReadTimer.
                bLive = false;
                liveToolStripMenuItem.Text = "Start Updates";

                foreach (KeyValuePair<EServer, List<EItem>> pair in sorted)
                {
                    // A group list is only created when an item is added to it, so pair.Value[0]
                    // always exists; the update rate of that first item is used for the whole
                    // group.
                    UnsubscribeItems(pair.Value, pair.Value[0].Properties.UpdateRate);
                }
            }
        }

        /// <summary>
        /// Writes the current state of every line in the first chart back into its
        /// TrendValue.Settings in place and returns those same TrendValue objects. The start and
        /// end times come from the first and last X values of the line, so each m_Line must be an
        /// NXYScatterSeries with at least one point, or XValues[0] throws.
        /// </summary>
        public List<TrendValue> Save()
        {
            List<TrendValue> lValues = new List<TrendValue>();
            foreach (KeyValuePair<EItem, TrendValue> kvp in MainList[0].LineDictionary)
            {
                // X values are OLE Automation dates, so the whole part is a day count and the
                // fraction is the time of day; for example, a fraction of .5 comes back as 12:00.
                kvp.Value.Settings.dStartTime = DateTime.FromOADate(((NXYScatterSeries)kvp.Value.m_Line).XValues[0]);
                kvp.Value.Settings.dEndTime = DateTime.FromOADate(((NXYScatterSeries)kvp.Value.m_Line).XValues[((NXYScatterSeries)kvp.Value.m_Line).XValues.Count - 1]);
                kvp.Value.Settings.bLive = bLive;
                kvp.Value.Settings.FormName = this.Text;

                // The axis anchor percents store the line's vertical share of the chart, which
                // lets a saved trend rebuild the same stacked layout.
                kvp.Value.Settings.AnchorBeginPercent = kvp.Value.m_Axis.Anchor.BeginPercent;
                kvp.Value.Settings.AnchorEndPercent = kvp.Value.m_Axis.Anchor.EndPercent;
                lValues.Add(kvp.Value);
            }
            return lValues;
        }

        #region UIEventHandlers
        /// <summary>
        /// Callback for the ReadTimer threading timer. It only works while bLive is true, and it
        /// only reads from servers that are UAServer; other servers in the grouping are ignored.
        /// The whole poll runs inside RequestDataTimerLock, including the drawing done by
        /// LineUpdateValue.
        /// </summary>
        private void RequestDataTimer(object state)
        {
            if (bLive)
            {
                lock (RequestDataTimerLock)
                {
                    Dictionary<EServer, List<EItem>> sorted = new Dictionary<EServer, List<EItem>>();

                    foreach (KeyValuePair<string, TrendValue> kvp in ItemsAdded)
                    {
                        EItem pItem = kvp.Value.m_Item;
                        if (!sorted.ContainsKey(pItem.Server))
                        {
                            sorted.Add(pItem.Server, new List<EItem>());
                        }
                        sorted[pItem.Server].Add(kvp.Value.m_Item);
                    }

                    foreach (KeyValuePair<EServer, List<EItem>> pair in sorted)
                    {
                        //Only do this for UAServers
                        if (pair.Key is UAServer)
                        {
                            // The request is built from local times and both ends are converted to
                            // UTC before any read; PollStartTime itself stays in local time (see
                            // ToLocalTime below).
                            ReadRawModifiedDetails pReadRawModifiedDetails = new ReadRawModifiedDetails();

                            DateTime dt = DateTime.Now;
                            DateTime dt1 = PollStartTime;
                            pReadRawModifiedDetails = new ReadRawModifiedDetails()
                            {
                                ReturnBounds = false,
                                IsReadModified = false,
                                StartTime = dt1,
                                EndTime = dt,
                                NumValuesPerNode = 0
                            };
                            pReadRawModifiedDetails.StartTime = pReadRawModifiedDetails.StartTime.ToUniversalTime();
                            pReadRawModifiedDetails.EndTime = pReadRawModifiedDetails.EndTime.ToUniversalTime();

                            bool bFoundMore = false;
                            // newStartTime is where the next page begins; it only differs from
                            // StartTime after a page has reported that more data is available.
                            DateTime newStartTime = pReadRawModifiedDetails.StartTime;

                            //Cycle if there were more values than the max allowable per read
                            do
                            {

                                if (newStartTime != pReadRawModifiedDetails.StartTime)
                                    pReadRawModifiedDetails.StartTime = newStartTime;

                                //Set the number of values to 1000 to get data in batches
                                pReadRawModifiedDetails.NumValuesPerNode = 1000;
                                // EndTime is refreshed on every pass, so a long paging loop also
                                // covers values that arrived while it was running.
                                pReadRawModifiedDetails.EndTime = DateTime.Now.ToUniversalTime();
                                List<EItem> lItems = new List<EItem>();

                                foreach (EItem pItem in pair.Value)
                                {
                                    // History is read for the item itself, or for the first input item
                                    // of a virtual item, and results are mapped back to the trend
                                    // through values.Item.Tag.
                                    EItem PropertyItem = ((pItem as EVirtualItem)?.InputItems[0] as EItem) ?? pItem;
                                    lItems.Add(PropertyItem as UAItem);
                                }

                                // Reset before each read so that a failed read, or a result with
                                // no usable item, ends the do/while loop.
                                bFoundMore = false;

                                List<HistoricalValues> lResults = null;
                                try
                                {
                                    lResults = (pair.Key as UAServer).HistoryRead(lItems, pReadRawModifiedDetails);
                                }
                                catch (Exception ex)
                                {

                                }

                                // A null result means the read threw or returned nothing. The
                                // server name, its latest resource description and all request
                                // parameters are logged, the loop ends, and PollStartTime is not
                                // advanced, so the next timer tick asks for the same range again.
                                if (lResults == null)
                                {
                                    LogTrace.WriteError("An error occurred Requesting data from the UA Server: " + pair.Key.UserFriendlyName);
                                    LogTrace.WriteError("An error occurred Requesting data from the UA Server: " + pair.Key.ResourceInfo.Peek()?.Description);
                                    LogTrace.WriteError("Data was requested with the following parameters: StartTime: " + pReadRawModifiedDetails.StartTime.ToString());
                                    LogTrace.WriteError("Data was requested with the following parameters: EndTime: " + pReadRawModifiedDetails.EndTime.ToString());
                                    LogTrace.WriteError("Data was requested with the following parameters: NumValuesPerNode: " + pReadRawModifiedDetails.NumValuesPerNode.ToString());
                                    LogTrace.WriteError("Data was requested with the following parameters: ReturnBounds: " + pReadRawModifiedDetails.ReturnBounds.ToString());
                                }
                                else
                                {
                                    foreach (HistoricalValues values in lResults)
                                    {
                                        bool bProcessed = false;
                                        // The item's Tag carries the TrendValue that receives the
                                        // data, which is how results from the first input of a
                                        // virtual item reach the virtual item's trend.
                                        TrendValue pTrendValue = values.Item.Tag as TrendValue;

                                        try
                                        {
                                            // First() and Last() throw on an empty Updates list;
                                            // that lands in the catch below, sets bFoundMore to
                                            // false and skips drawing for that item.
                                            DateTime start = ((ItemContainer)values.Updates.First()).SourceTimeStamp;
                                            DateTime end = ((ItemContainer)values.Updates.Last()).SourceTimeStamp;
                                            // PollStartTime is one value shared by every item and
                                            // server, so after the loop it holds the last
                                            // timestamp of whichever result was processed last. It
                                            // is stored in local time because the next request
                                            // converts it to UTC again.
                                            PollStartTime = end.ToLocalTime();
                                            bProcessed = true;

                                            //Determine if more values are available. This is the case where there were more than
                                            //the maximum number of values in the time range.
                                            if (end - pReadRawModifiedDetails.EndTime < TimeSpan.FromSeconds(1))
                                            {
                                                bFoundMore = false;
                                            }
                                            else
                                            {
                                                newStartTime = end.AddSeconds(1);
                                                bFoundMore = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            bFoundMore = false;
                                        }

                                        // Updates are queued onto the item's liveupdates in source
                                        // order, and LineUpdateValue then draws them onto the
                                        // chart series.
                                        if (bProcessed == true)
                                        {
                                            foreach (ItemContainer update in values.Updates)
                                                pTrendValue.liveupdates.Enqueue(update);

                                            LineUpdateValue(pTrendValue);
                                        }
                                    }
                                }
                            }
                            while (bFoundMore == true);

                        }
                    }
                    // The period of -1 makes ReadTimer a one-shot timer that fires once after
                    // iUpdateTimer ms. The next poll is therefore armed only when this one has
                    // finished, and only while bLive is set, because this line lies inside the
                    // bLive check.
                    ReadTimer?.Change(iUpdateTimer, -1);
                }
            }
        }

        /// <summary>
        /// Saves the whole chart control state as custom XML to ChartState.cncx in the
        /// application's startup folder; any failure is only logged with a numeric prefix.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.nChartControl1.Serializer.SaveControlStateToFile(System.IO.Path.Combine(Application.StartupPath, "ChartState.cncx"), PersistencyFormat.CustomXML);
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("14112406" + ex.ToString());
            }
        }
        #endregion UIEventHandlers 

        #region Chart
        /// <summary>
        /// Builds one 2D cartesian chart, adds it to nChartControl1 and returns it; the caller is
        /// responsible for keeping it in MainList. The Y axis gets interlaced beige strips on the
        /// left and back walls. The X axis ends up with a date-time scale without automatic labels
        /// and a slider scrollbar whose range changes call UpdateWindow.
        /// </summary>
        NCartesianChart AddChart()
        {
            NCartesianChart pChart = new NCartesianChart();
            pChart.Enable3D = false;
            pChart.Depth = 45f;
            pChart.Projection.Type = ProjectionType.Orthogonal;
            pChart.Projection.Elevation = 28f;
            pChart.Projection.Rotation = -17f;
            pChart.LightModel.SetPredefinedLightModel(PredefinedLightModel.ShinyTopLeft);

            // configure the scale and its strips on Y
            NScaleStripStyle OuterStripStyle = new NScaleStripStyle(new NColorFillStyle(Color.Beige), null, true, 0, 0, 1, 1);
            OuterStripStyle.SetShowAtWall(ChartWallType.Left, true);
            OuterStripStyle.SetShowAtWall(ChartWallType.Back, true);
            OuterStripStyle.Interlaced = true;

            (pChart.Axis(StandardAxis.PrimaryY).ScaleConfigurator as NStandardScaleConfigurator).StripStyles.Add(OuterStripStyle);

            // configure the grid lines on the X
            NOrdinalScaleConfigurator scaleConfig = (pChart.Axis(StandardAxis.PrimaryX).ScaleConfigurator as NOrdinalScaleConfigurator);
            scaleConfig.MajorGridStyle.SetShowAtWall(ChartWallType.Left, true);
            scaleConfig.MajorGridStyle.SetShowAtWall(ChartWallType.Floor, true);

            // hide the automatic tick labels on all ordinal axes
            (scaleConfig as NStandardScaleConfigurator).AutoLabels = false;
            // The X view starts as an empty 0 to 0 range.
            pChart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, 0), true, true);
            pChart.Axis(StandardAxis.PrimaryY).PagingView = null;
            nChartControl1.Settings.RenderSurface = RenderSurface.Window;

            NOrdinalScaleConfigurator depthScaleConfig = pChart.Axis(StandardAxis.Depth).ScaleConfigurator as NOrdinalScaleConfigurator;
            depthScaleConfig.AutoLabels = false;

            pChart.BoundsMode = BoundsMode.Stretch;
            NMarginsL newMargins = new NMarginsL(PaddingLeft, PaddingTop, PaddingRight, PaddingBottom);
            pChart.Padding = newMargins;
            pChart.Axis(StandardAxis.PrimaryY).ScrollBar.Visible = true;

            // The tag uses the MainList count at the time of the call, so the first chart is
            // tagged "Chart 0".
            pChart.Tag = "Chart " + MainList.Count().ToString();
            NAxis pAxis = pChart.Axis(StandardAxis.PrimaryX);
            NDateTimeScaleConfigurator pDateTimeScaleConfig = new NDateTimeScaleConfigurator();
            pDateTimeScaleConfig.RoundToTickMax = false;
            pDateTimeScaleConfig.RoundToTickMin = false;
            pDateTimeScaleConfig.AutoLabels = false;
            // The date-time configurator replaces the X axis's ordinal configurator, so the X axis
            // reads the OLE Automation dates held in the series XValues.
            pAxis.ScaleConfigurator = pDateTimeScaleConfig;
            pAxis.ScrollBar.Visible = true;
            pAxis.ScrollBar.ShowSliders = true;
            pAxis.ScrollBar.ResetButton.Visible = false;
            // Every scroll or slider move on this axis calls UpdateWindow, which recomputes
            // m_WindowLength and may turn off m_StickToRightSide.
            pAxis.ScrollBar.ViewRangeChanged += ScrollBar_ViewRangeChanged;

            NPointL location = new NPointL();
            NSizeL size = new NSizeL();

            if (MainList.Count == 0)
            {
                location = new NPointL(15, 10);
            }
            else
            {
                // Each new chart is stacked under the last chart in MainList at the same X, with a
                // 70-unit gap; for example, a last chart at Y 10 that is 200 high puts the new
                // chart at Y 280.
                location = new NPointL(MainList[MainList.Count - 1].m_Chart.Location.X.Value, MainList[MainList.Count - 1].m_Chart.Height + MainList[MainList.Count - 1].m_Chart.Location.Y.Value + 70);
            }


            pChart.PositionChildPanelsInContentBounds = true;
            pChart.DockMode = PanelDockMode.Top;

            pChart.Location = location;
            pChart.Size = GetChartSize();

            nChartControl1.Charts.Add(pChart);

            return pChart;
        }

        /// <summary>
        /// While fewer than iDefaultPerPage charts exist, each dimension is 70% of the control's
        /// size divided by the chart count plus one. For example, with a height of 800 and one
        /// existing chart: 800 / 2 = 400, and 400 × 0.7 gives 280.
        /// </summary>
        private Nevron.GraphicsCore.NSizeL GetChartSize()
        {
            int iHeight = 0;
            int iWidth = 0;

            if (MainList.Count() < iDefaultPerPage)
            {
                double totalHeight = this.nChartControl1.Bounds.Height;
                double controlLocation = totalHeight / (MainList.Count() + 1);
                double percent = .7;
                iHeight = (int)(controlLocation * percent);

                //Set Width because it all fits on one window
                double totalWidth = this.nChartControl1.Bounds.Width;
                double controlWidth = totalWidth / (MainList.Count() + 1);
                double width = .7;
                iWidth = (int)(controlWidth * width);
            }
            else
            {
            }
            return new NSizeL(iWidth, iHeight);
        }
        #endregion Chart

        #region MouseHandling
        /// <summary>
        /// Records the X position where the zoom drag starts and sets BZooming; EndDrag compares
        /// this Begin with End to decide whether the drag was a real zoom.
        /// </summary>
        private void m_DataZoomTool_BeginDrag(object sender, EventArgs e)
        {
            BZooming = true;
            NDataZoomTool dataDragHandler = (NDataZoomTool)sender;
            NDragEventArgs dargs = (NDragEventArgs)e;
            Begin = dargs.X;
        }

        /// <summary>
        /// Runs on the background thread that EndDrag starts. It shows a marquee progress bar
        /// centred on the form on a second background thread, waits 2.5 s, then calls
        /// PerformNewZoom, which marshals itself to the UI thread. The sleep blocks only this
        /// worker thread, not the UI.
        /// </summary>
        private void zoomingwait()
        {
            this.pProgressBar = new CommonInterfaces.Modals.CustomProgressBar();
            pProgressBar.Text = "Data Change";
            pProgressBar.StatusText = "Requesting new data";
            pProgressBar.SetStyle(ProgressBarStyle.Marquee);
            pProgressBar.SetLocation(this.Location.X + this.Width / 2, this.Location.Y + this.Height / 2);

            var progressThread = new System.Threading.Thread(() => ShowProgress(pProgressBar, null));
            progressThread.IsBackground = true;
            progressThread.Start();

            System.Threading.Thread.Sleep(2500);

            PerformNewZoom();
        }

        /// <summary>
        /// Off the UI thread it re-invokes itself through tb_EndTime.Invoke. It stops live updates,
        /// empties all six series of every item, unsubscribes each item one by one, parses both
        /// time text boxes and hands the range to CheckforHistory on a background thread.
        /// </summary>
        private void PerformNewZoom()
        {
            if (this.tb_EndTime.InvokeRequired)
            {
                delvoidvoid d = new delvoidvoid(PerformNewZoom);
                this.tb_EndTime.Invoke(d);
            }
            else
            {
                try
                {
                    //Turn off any live updates and update menustrip button text
                    liveToolStripMenuItem.Text = "Start Updates";
                    bLive = false;

                    //Remove all points in line and set variables to default
                    foreach (KeyValuePair<string, TrendValue> kvp in ItemsAdded)
                    {
                        kvp.Value.liveupdates.Clear();

                        kvp.Value.LastTime = new DateTime(1990, 1, 1, 1, 1, 1, DateTimeKind.Local);
                        kvp.Value.LastValue = new Object();

                        (kvp.Value.m_Line as NSeries).Values.Clear();
                        ((NXYScatterSeries)kvp.Value.m_Line).XValues.Clear();

                        (kvp.Value.m_Labels as NSeries).Values.Clear();
                        ((NXYScatterSeries)kvp.Value.m_Labels).XValues.Clear();

                        (kvp.Value.m_XMarker as NSeries).Values.Clear();
                        ((NXYScatterSeries)kvp.Value.m_XMarker).XValues.Clear();

                        (kvp.Value.m_BadMarker as NSeries).Values.Clear();
                        ((NXYScatterSeries)kvp.Value.m_BadMarker).XValues.Clear();

                        (kvp.Value.m_GoodMarker as NSeries).Values.Clear();
                        ((NXYScatterSeries)kvp.Value.m_GoodMarker).XValues.Clear();

                        (kvp.Value.m_PointMarker as NSeries).Values.Clear();
                        ((NXYScatterSeries)kvp.Value.m_PointMarker).XValues.Clear();

                        // After this loop each item has LastTime set to DateTime.MinValue,
                        // LastValue set to null and its settings marked as not live, so the next
                        // data drawn starts from a clean line.
                        kvp.Value.LastTime = new DateTime();
                        kvp.Value.LastValue = null;
                        kvp.Value.Settings.bLive = false;
                    }

                    //Send and UnSub Message To Stop Current Updates
                    foreach (KeyValuePair<string, TrendValue> kvp in ItemsAdded)
                    {
                        kvp.Value.m_Item.Server.UnSubscribeToItems(new List<EItem>() { kvp.Value.m_Item }, false);
                    }

                    // The text is expected to have three space-separated fields; field 0 is
                    // ignored, field 1 is month/day/year and field 2 is
                    // hour:minute:second.millisecond. For example, 13:05:09.250 gives hour 13,
                    // minute 5, second 9 and millisecond 250. A missing field or a non-numeric
                    // part throws into the catch below, which logs the error; by then the series
                    // are already cleared and the items unsubscribed, and no history request
                    // starts.
                    string data = tb_StartTime.Text;
                    string[] values = data.Split(' ');
                    string[] value1 = values[1].Split('/');
                    string[] value2 = values[2].Split(':');
                    string[] value3 = value2[2].Split('.');
                    DateTime _Start = new DateTime(Convert.ToInt32(value1[2]), Convert.ToInt32(value1[0]), Convert.ToInt32(value1[1]), Convert.ToInt32(value2[0]), Convert.ToInt32(value2[1]), Convert.ToInt32(value3[0]), Convert.ToInt32(value3[1]));

                    // The DateTime constructor gives an Unspecified kind, so the time is marked as
                    // Local before it is passed to CheckforHistory.
                    _Start = DateTime.SpecifyKind(_Start, DateTimeKind.Local);

                    string enddata = tb_EndTime.Text;
                    string[] ends = enddata.Split(' ');
                    string[] end1 = ends[1].Split('/');
                    string[] end2 = ends[2].Split(':');
                    string[] end3 = end2[2].Split('.');
                    DateTime _End = new DateTime(Convert.ToInt32(end1[2]), Convert.ToInt32(end1[0]), Convert.ToInt32(end1[1]), Convert.ToInt32(end2[0]), Convert.ToInt32(end2[1]), Convert.ToInt32(end3[0]), Convert.ToInt32(end3[1]));
                    _End = DateTime.SpecifyKind(_End, DateTimeKind.Local);

                    // The history request runs on a background thread, so the UI thread returns as
                    // soon as the thread has started.
                    var aThread = new System.Threading.Thread(() => CheckforHistory(_Start, _End, false));
                    aThread.IsBackground = true;
                    aThread.Start();
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("22032201 There was an unhandled exception performing a zoom. Exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Finishes a zoom drag. It records End, disables the first item's paging view and turns
        /// off right-side sticking for drags wider than 5 units. If the content is shorter than the
        /// saved window length, it widens the view to that length. It then refreshes each line's
        /// cursor readout in the grid and may start a new data request.
        /// </summary>
        private void m_DataZoomTool_EndDrag(object sender, EventArgs e)
        {
            NDragEventArgs dargs = (NDragEventArgs)e;
            End = dargs.X;

            // unlock paging view
            this.ItemsAdded.ElementAt(0).Value.m_Axis.PagingView.Enabled = false;

            // if the drag delta is bigger than 5 unlock sliding after zoom
            if (Math.Abs(End - Begin) > 5)
                m_StickToRightSide = false;

            BZooming = false;

            NAxis pAxis = this.MainList[0].m_Chart.Axis(StandardAxis.PrimaryX);
            NRange1DTick range = new NRange1DTick(pAxis.ContentRange);
            long currentlength = range.GetLength();
            // When the content covers less time than m_WindowLength, the view is set to a full
            // window ending at the content's end. For example, with a 10-minute window and 4
            // minutes of data ending at 12:00, the view becomes 11:50 to 12:00.
            bool bStraightLine = currentlength < m_WindowLength;
            if (bStraightLine)
            {
                pAxis.View = new NRangeAxisView(new NRange1DTick(range.End - m_WindowLength, range.End).ToDateTimeRange(), true, true);
            }

            Point p = this.nChartControl1.PointToClient(Control.MousePosition);

            foreach (var kvp in this.MainList[0].LineDictionary)
            {
                NPointSeries pPointSeries = new NPointSeries();

                if (kvp.Value.m_Line is NLineSeries)
                {
                    NLineSeries dataSeries = (NLineSeries)kvp.Value.m_Line;
                    List<double> lIntersect = new List<double>();

                    //Custom Line Series
                    try
                    {
                        // The cursor value is an X position as an OLE Automation date, and
                        // intersection is only tried when the line has points. If it throws, a
                        // line series falls back to IntersectWithYValue with the same value.
                        if (((NXYScatterSeries)dataSeries).XValues.Count > 0)
                            lIntersect = dataSeries.IntersectWithXValue(kvp.Value.m_Cursor.Value);
                    }
                    catch (Exception ex)
                    {
                        LogTrace.WriteError("14091601 - Caught an error trying find the intersection. Value should be next line:");
                        LogTrace.WriteError("14091601 - Value checking is " + kvp.Value.m_Cursor.Value.ToString());
                        lIntersect = dataSeries.IntersectWithYValue(kvp.Value.m_Cursor.Value);
                    }

                    #region DataPointLabels
                    // No intersection puts "N/A" in the value and time columns of that line's row.
                    // Rows are matched by comparing the TrendValue in the row's Tag with this line
                    // by reference.
                    if (lIntersect.Count() == 0)
                    {
                        foreach (DataGridViewRow pRow in ItemDataGridView.Rows)
                        {
                            if (((TrendValue)pRow.Tag).m_Line == kvp.Value.m_Line)
                            {
                                pRow.Cells[3].Value = "N/A";
                                pRow.Cells[4].Value = "N/A";
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Each intersection overwrites the same matching row and label, so when
                        // the cursor crosses the line several times, the last intersection is the
                        // one left showing.
                        for (int i = 0; i < lIntersect.Count; i++)
                        {
                            foreach (DataGridViewRow pRow in ItemDataGridView.Rows)
                            {
                                if (((TrendValue)pRow.Tag).m_Line == kvp.Value.m_Line)
                                {
                                    pRow.Cells[3].Value = lIntersect[i].ToString("N");
                                    DateTime pDate = DateTime.FromOADate(kvp.Value.m_Cursor.Value);


                                    // bShowDate chooses between the long date plus " at " plus the
                                    // long time, and the long time alone; both use the current
                                    // culture's formats.
                                    if (bShowDate)
                                        pRow.Cells[4].Value = (pDate.ToLongDateString() + " at " + pDate.ToLongTimeString()).ToString();
                                    else
                                        pRow.Cells[4].Value = pDate.ToLongTimeString();
                                    // The label series is reduced to one point at the cursor X and
                                    // the intersected Y, and its text uses format "N", for example
                                    // 1234.5 becomes 1,234.50 under en-US.
                                    try
                                    {
                                        (((TrendValue)pRow.Tag).m_Labels as NSeries).Values.Clear();
                                        ((NXYScatterSeries)((TrendValue)pRow.Tag).m_Labels).XValues.Clear();
                                        (((TrendValue)pRow.Tag).m_Labels as NSeries).Labels.Clear();
                                        (((TrendValue)pRow.Tag).m_Labels as NSeries).Values.Add(lIntersect[i]);
                                        ((NXYScatterSeries)((TrendValue)pRow.Tag).m_Labels).XValues.Add(kvp.Value.m_Cursor.Value);
                                        ((((TrendValue)pRow.Tag).m_Labels as NSeries).Labels as NListDataSeries).Add(lIntersect[i].ToString("N"));
                                        this.nChartControl1.Refresh();
                                    }
                                    catch
                                    {
                                        int j = 0;
                                    }

                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                }
                else if (kvp.Value.m_Line is NStepLineSeries)
                {
                    // Same readout logic as the line branch, except that a failed intersection has
                    // no Y-value fallback: lIntersect stays empty and the row shows "N/A".
                    NStepLineSeries dataSeries = (NStepLineSeries)kvp.Value.m_Line;
                    List<double> lIntersect = new List<double>();

                    //Custom Line Series
                    try
                    {
                        if (((NXYScatterSeries)dataSeries).XValues.Count > 0)
                            lIntersect = dataSeries.IntersectWithXValue(kvp.Value.m_Cursor.Value);
                    }
                    catch (Exception ex)
                    {
                        LogTrace.WriteError("14091601 - Caught an error trying find the intersection. Value should be next line:");
                        LogTrace.WriteError("14091601 - Value checking is " + kvp.Value.m_Cursor.Value.ToString());
                    }

                    #region DataPointLabels
                    if (lIntersect.Count() == 0)
                    {
                        foreach (DataGridViewRow pRow in ItemDataGridView.Rows)
                        {
                            if (((TrendValue)pRow.Tag).m_Line == kvp.Value.m_Line)
                            {
                                pRow.Cells[3].Value = "N/A";
                                pRow.Cells[4].Value = "N/A";
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < lIntersect.Count; i++)
                        {
                            foreach (DataGridViewRow pRow in ItemDataGridView.Rows)
                            {
                                if (((TrendValue)pRow.Tag).m_Line == kvp.Value.m_Line)
                                {
                                    pRow.Cells[3].Value = lIntersect[i].ToString("N");
                                    DateTime pDate = DateTime.FromOADate(kvp.Value.m_Cursor.Value);


                                    if (bShowDate)
                                        pRow.Cells[4].Value = (pDate.ToLongDateString() + " at " + pDate.ToLongTimeString()).ToString();
                                    else
                                        pRow.Cells[4].Value = pDate.ToLongTimeString();
                                    try
                                    {
                                        (((TrendValue)pRow.Tag).m_Labels as NSeries).Values.Clear();
                                        ((NXYScatterSeries)((TrendValue)pRow.Tag).m_Labels).XValues.Clear();
                                        (((TrendValue)pRow.Tag).m_Labels as NSeries).Labels.Clear();
                                        (((TrendValue)pRow.Tag).m_Labels as NSeries).Values.Add(lIntersect[i]);
                                        ((NXYScatterSeries)((TrendValue)pRow.Tag).m_Labels).XValues.Add(kvp.Value.m_Cursor.Value);
                                        ((((TrendValue)pRow.Tag).m_Labels as NSeries).Labels as NListDataSeries).Add(lIntersect[i].ToString("N"));
                                        this.nChartControl1.Refresh();
                                    }
                                    catch
                                    {
                                        int j = 0;
                                    }

                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                }





            }

            // New history is requested only when the user asked for it, historical data was found,
            // and the drag actually moved. zoomingwait runs on a background thread, so this
            // handler returns at once.
            if (bUserRequestNewData == true)
            {
                if (bFoundHistoricalData == true)
                {
                    if (End != Begin)
                    {
                        var bThread = new System.Threading.Thread(zoomingwait);
                        bThread.IsBackground = true;
                        bThread.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a range selection to the chart whose vertical side is tied to the given axis and
        /// snaps to that axis's ruler min and max.
        /// </summary>
        private void ConfigureRangeSelections(NCartesianChart chart, NAxis m_Axis)
        {
            NRangeSelection selection;
            selection = new NRangeSelection();
            selection.VerticalAxisId = m_Axis.AxisId;
            selection.VerticalValueSnapper = new NAxisRulerMinMaxSnapper();
            chart.RangeSelections.Add(selection);
        }
        #endregion MouseHandling

        private void ScrollBar_ViewRangeChanged(object sender, EventArgs e)
        {
            UpdateWindow();
        }

        /// <summary>
        /// Forces the document to calculate and lay out before reading ranges, so the ruler range
        /// reflects the scroll position that has just changed. m_WindowLength becomes the visible
        /// length in ticks. If the visible end is one second (10,000,000 ticks) or more away from
        /// the content end, right-side sticking is turned off; this method never turns it back on.
        /// </summary>
        internal void UpdateWindow()
        {
            this.nChartControl1.Document.Calculate();
            this.nChartControl1.Document.RecalcLayout(this.nChartControl1.View.Context);

            NAxis pAxis = this.MainList[0].m_Chart.Axis(StandardAxis.PrimaryX);
            NRange1DTick range = new NRange1DTick(pAxis.Scale.RulerRange);
            NRange1DTick total = new NRange1DTick(pAxis.ContentRange);

            m_WindowLength = range.GetLength();
            long len = new TimeSpan(0, 0, 1).Ticks;

            // For example, if the content ends at 12:00:00 and the view ends at 11:59:58, the 2 s
            // gap turns sticking off.
            if (Math.Abs(range.End - total.End) >= len)
            {
                m_StickToRightSide = false;
            }
        }

        /// <summary>
        /// Sets the window length and re-enables sticking to the right edge before SlideWindow
        /// moves the view, so the window follows new data again after a manual zoom.
        /// </summary>
        internal void SetWindowLength(long windowLength)
        {
            m_WindowLength = windowLength;
            m_StickToRightSide = true;

            this.SlideWindow();
        }
    }
}
