/*
 * Runs a live trend window that keeps charts fed with history data and keeps the visible time
 * range in step with the newest samples. A one-shot timer callback groups the trended items by
 * server and pages raw history from each UA server. It hands the returned updates to the chart
 * lines and then rearms itself. UpdateWindow, SetWindowLength and SlideWindow share m_WindowLength
 * and m_StickToRightSide to decide how wide the time axis view is and whether it follows the right
 * edge. SetWindow copies the shown range into the text boxes. The form also builds and sizes
 * charts, switches mouse tools, stacks overlapping value axes, checks dragged payloads and
 * releases items on close.
 */
namespace OPCExpert
{
    #region Usings

    using Opc.Ua;
    using OpcDataAccess;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Threading;
    using Language;
    using Nevron.Chart;
    using Nevron.Chart.Windows;
    using Nevron.Serialization;
    using Nevron.System;
    using OPCExpert.Reports;
    using Opc.Ua.Client;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using Nevron.GraphicsCore;
    using CommonInterfaces;
    using Debugging;
    using Resources;
    using Nevron.Dom;


    #endregion

    public partial class TrendClient : System.Windows.Forms.Form, IXmlSerializable
    {
        #region Live Trend Timer.

        /// <summary>
        /// Timer callback that runs only while bLive is set. It rearms the timer only at the end of
        /// a live tick, so once bLive is cleared polling stops and ticks never overlap.
        /// </summary>
        private void RequestDataTimer(Object state)
        {
            if (bLive)
            {
                // Holds RequestDataTimerLock for the whole tick, so a tick cannot run at the same
                // time as other code that takes the same lock.
                lock (RequestDataTimerLock)
                {
                    // Items are grouped by their server so each server gets one history request
                    // that covers all of its nodes.
                    Dictionary<EServer, List<EItem>> resourceToUpdate = new Dictionary<EServer, List<EItem>>();
                    // Last sample time read for each node during this tick.
                    Dictionary<object, DateTime> nodeEnds = new Dictionary<object, DateTime>();

                    // Several trended items on the same server share one list entry, keyed by that
                    // server instance.
                    foreach (KeyValuePair<string, TrendValue> item in this.ItemsAdded)
                    {
                        EItem iTem = item.Value.m_Item;
                        if (!resourceToUpdate.ContainsKey(iTem.Server))
                            resourceToUpdate.Add(iTem.Server, new List<EItem>());
                        resourceToUpdate[iTem.Server].Add(item.Value.m_Item);
                    }

                    foreach (var resource in resourceToUpdate)
                    {
                        // Only UA servers are polled here; items on any other server type are
                        // grouped but never read.
                        if (resource.Key is UAServer)
                        {
                            Opc.Ua.ReadRawModifiedDetails myModifedDetails = new Opc.Ua.ReadRawModifiedDetails();

                            // The requested span runs from PollStartTime, which is kept in local
                            // time, up to the current time.
                            DateTime dtNow = DateTime.Now;
                            DateTime dtLast = PollStartTime;

                            myModifedDetails = new Opc.Ua.ReadRawModifiedDetails()
                            {
                                ReturnBounds = false,
                                IsReadModified = false,
                                StartTime = dtLast,
                                EndTime = dtNow,
                                NumValuesPerNode = 0
                            };
                            // The request times are sent in UTC, so both ends are converted here.
                            // PollStartTime is turned back to local time at the end of the tick.
                            myModifedDetails.StartTime = myModifedDetails.StartTime.ToUniversalTime();
                            myModifedDetails.EndTime = myModifedDetails.EndTime.ToUniversalTime();

                            // detailsStart holds the start of the next page. It moves past the
                            // last sample received whenever a page stops short of the end time.
                            DateTime detailsStart = myModifedDetails.StartTime;

                            bool moreData = false;
                            // Each pass reads all nodes of this server from detailsStart up to a
                            // fresh current time, with at most 1000 values per node. The loop
                            // repeats while more data is flagged.
                            do
                            {
                                if (detailsStart != myModifedDetails.StartTime)
                                    myModifedDetails.StartTime = detailsStart;
                                myModifedDetails.NumValuesPerNode = 1000;
                                myModifedDetails.EndTime = DateTime.Now.ToUniversalTime();

                                var nodeToRead = new List<EItem>();
                                foreach (var i in resource.Value)
                                {
                                    // The node actually read is the first input item of each
                                    // trended virtual item, not the trended item itself.
                                    var IO = (i as EVirtualItem).InputItems[0] as EItem;
                                    nodeToRead.Add((IO as UAItem)); // This could possible cause issues with the EItem being cast to UAItem
                                }
                                moreData = false;
                                List<HistoricalValues> results = null;
                                try
                                {
                                    results = (resource.Key as UAServer).HistoryRead(nodeToRead, myModifedDetails);
                                }
                                catch (Exception ex) { }

                                // A null result means the read threw or returned nothing. Because
                                // moreData was already cleared, the continue jumps to the while
                                // test and leaves the paging loop for this server.
                                if (results == null)
                                {
                                    LogTrace.WriteError("An error occurred Requesting data from the UA Server: " + resource.Key.UserFriendlyName);
                                    LogTrace.WriteError("An error occurred Requesting data from the UA Server: " + resource.Key.ResourceInfo.Peek()?.Description);
                                    LogTrace.WriteError("Data was requested with the following parameters: StartTime: " + myModifedDetails.StartTime.ToString());
                                    LogTrace.WriteError("Data was requested with the following parameters: EndTime: " + myModifedDetails.EndTime.ToString());
                                    LogTrace.WriteError("Data was requested with the following parameters: NumValuesPerNode: " + myModifedDetails.NumValuesPerNode.ToString());
                                    LogTrace.WriteError("Data was requested with the following parameters: ReturnBounds: " + myModifedDetails.ReturnBounds.ToString());
                                    continue;
                                }


                                // Each result holds one node's updates. Its Item.Tag carries the
                                // TrendValue that owns the chart line.
                                foreach (HistoricalValues data in results)
                                {
                                    bool updated = false;
                                    TrendValue myTag = data.Item.Tag as TrendValue;

                                    
                                    try
                                    {
                                        // If Updates is empty, First throws and the catch clears
                                        // moreData. updated stays false, so that line is left
                                        // untouched.
                                        DateTime first = ((data.Updates.First().Value as Opc.Ua.DataValue).SourceTimestamp);
                                        DateTime end = ((data.Updates.Last().Value as Opc.Ua.DataValue).SourceTimestamp);
                                        // The last sample of each node is recorded. The next
                                        // tick starts from the earliest of these.
                                        nodeEnds[data.Item] = end;
                                        updated = true;
                                        // Example: with EndTime 12:00:10 and a last sample at
                                        // 12:00:09.5, the gap is under a second, so paging stops.
                                        // With a last sample at 12:00:05, the next page starts at
                                        // 12:00:06. The flag is overwritten per node, so the node
                                        // handled last decides.
                                        if ((myModifedDetails.EndTime) - end < TimeSpan.FromSeconds(1))
                                            moreData = false;
                                        else
                                        {
                                            detailsStart = end.AddSeconds(1);
                                            moreData = true;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        moreData = false;
                                    }


                                    if (updated)
                                    {                                        
                                        // The whole batch of updates is placed on the item's value
                                        // before LineUpdateValue draws it into the line.
                                        myTag.m_Item.Properties.Value = data.Updates;
                                        LineUpdateValue(myTag);
                                    }
                                }
                            } while (moreData);
                        }
                    }
                    // The next tick starts at the earliest last sample over all nodes, so no node
                    // misses data. Example: nodes ending at 10:00:05 and 10:00:08 give a start of
                    // 10:00:05. If no node returned data, PollStartTime is kept and the same span
                    // is asked for again.
                    if (nodeEnds.Count > 0)
                        PollStartTime = nodeEnds.Values.Min().ToLocalTime();
                    // A due time of iUpdateTimer with an infinite period fires the callback once.
                    // The next tick is scheduled only after this one has finished.
                    ReadTimer?.Change(iUpdateTimer, Timeout.Infinite);
                }
            }
        }

        #endregion

        #region Member Functions


        /// <summary>
        /// Writes the chart control state as custom XML to ChartState.cncx in the application
        /// startup folder. Any failure is logged and not shown to the user.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {

                nChartControl1.Serializer.SaveControlStateToFile(System.IO.Path.Combine(Application.StartupPath, "ChartState.cncx"),
                    PersistencyFormat.CustomXML, null);
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("14112406" + ex.ToString());
            }
        }

        /// <summary>
        /// Builds a 2D Cartesian chart and adds it to the chart control. The perspective and light
        /// settings are set up front, so toggling Enable3D later shows a ready-made 3D view.
        /// </summary>
        private NCartesianChart AddChart()
        {
            NCartesianChart chart = new NCartesianChart();
            chart.Enable3D = false;
            chart.Depth = 45;
            chart.Projection.Type = ProjectionType.Perspective;
            chart.Projection.Elevation = 28;
            chart.Projection.Rotation = -17;
            chart.LightModel.SetPredefinedLightModel(PredefinedLightModel.GlitterLeft);

            // Beige interlaced strips on the back and left walls give the primary Y axis
            // alternating bands.
            NScaleStripStyle style = new NScaleStripStyle(
                new NColorFillStyle(Color.Beige),
                null,
                true,
                0, 0, 1, 1);

            style.SetShowAtWall(ChartWallType.Back, true);
            style.SetShowAtWall(ChartWallType.Left, true);
            style.Interlaced = true;

            (chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator as NStandardScaleConfigurator).StripStyles.Add(style);

            NOrdinalScaleConfigurator scaleConfiguratorH =
                chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator as NOrdinalScaleConfigurator;

            scaleConfiguratorH.MajorGridStyle.SetShowAtWall(ChartWallType.Back, true);
            scaleConfiguratorH.MajorGridStyle.SetShowAtWall(ChartWallType.Floor, true);

            scaleConfiguratorH.AutoLabels = false;
            // The X axis starts with an empty 0 to 0 range view until SlideWindow sets a real
            // view.
            chart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, 0), true, true);
            chart.Axis(StandardAxis.PrimaryY).PagingView = null;
            nChartControl1.Settings.RenderSurface = RenderSurface.Bitmap;

            NOrdinalScaleConfigurator scaleConfiguratorV =
                chart.Axis(StandardAxis.Depth).ScaleConfigurator as NOrdinalScaleConfigurator;

            scaleConfiguratorV.AutoLabels = false;
            chart.BoundsMode = BoundsMode.Stretch;
            NMarginsL marg = new NMarginsL(PaddingLeft, PaddingTop, PaddingRight, PaddingBottom);
            chart.Padding = marg;
            chart.Axis(StandardAxis.PrimaryY).ScrollBar.Visible = true;

            // The tag number is the count of MainList entries when this chart is built, so the
            // first chart is tagged "Chart 0".
            chart.Tag = "Chart " + MainList.Count.ToString();
            //adding scroll
            NAxis xAxis = chart.Axis(StandardAxis.PrimaryX);
            // The X axis gets a date-time scale with no rounding to ticks, so the view ends
            // exactly at the data. Its scrollbar sliders raise ViewRangeChanged, which runs
            // UpdateWindow.
            NDateTimeScaleConfigurator dateX = new NDateTimeScaleConfigurator();
            dateX.RoundToTickMax = false;
            dateX.RoundToTickMin = false;
            dateX.AutoLabels = false;
            xAxis.ScaleConfigurator = dateX;
            xAxis.ScrollBar.Visible = true;
            xAxis.ScrollBar.ShowSliders = true;
            xAxis.ScrollBar.ResetButton.Visible = false;
            xAxis.ScrollBar.ViewRangeChanged += new EventHandler(ScrollBar_ViewRangeChanged);

            NPointL pointL = new NPointL();
            NSizeL newSize = new NSizeL();

            // The first chart sits at (15, 10). Each later chart takes the last chart's X and is
            // placed 70 below its bottom edge. Example: a previous chart at Y 10 with height 200
            // puts the new one at Y 280.
            if (MainList.Count == 0)
            {
                pointL = new NPointL(15, 10);
            }
            else
            {
                pointL = new NPointL(MainList[MainList.Count - 1].m_Chart.Location.X.Value, MainList[MainList.Count - 1].m_Chart.Height + MainList[MainList.Count - 1].m_Chart.Location.Y.Value + 70);

            }

            chart.PositionChildPanelsInContentBounds = true;

            chart.DockMode = PanelDockMode.Fill;
            chart.Location = pointL;
            chart.Size = GetChartSize();


            nChartControl1.Charts.Add(chart);
            return chart;
        }


        /// <summary>
        /// Shares the control's bounds among the existing charts plus the new one and uses 70
        /// percent of each share. Example: a 600 pixel high control with two charts gives 600 / 3 *
        /// 0.7 = 140. Once MainList reaches iDefaultPerPage, both sizes stay 0.
        /// </summary>
        private NSizeL GetChartSize()
        {
            int pixelHeight = 0;
            int pixelWidth = 0;


            if (MainList.Count() < iDefaultPerPage)
            {
                double NChartControlHeight = (double)nChartControl1.Bounds.Height;
                double bubbleHeight = NChartControlHeight / (double)(MainList.Count() + 1);
                double scale = (double)0.7;
                pixelHeight = (int)(bubbleHeight * scale);

                double NChartControlWidth = (double)nChartControl1.Bounds.Width;
                double bubbleWidth = NChartControlWidth / (double)(MainList.Count() + 1);
                double scalew = (double)0.7;
                pixelWidth = (int)(bubbleWidth * scalew);
            }



            return new NSizeL(pixelWidth, pixelHeight);
        }

        /// <summary>
        /// Setting BZooming makes SlideWindow return early, so a live update cannot move the view
        /// while the user drags a zoom box. The drag's start X is kept for EndDrag.
        /// </summary>
        private void m_DataZoomTool_BeginDrag(object sender, EventArgs e)
        {
            BZooming = true;
            NDataZoomTool tool = (NDataZoomTool)sender;

            NDragEventArgs args = (NDragEventArgs)e;
            Begin = args.X;
        }

        /// <summary>
        /// Paging is turned off on the axis of the first added item. A drag wider than 5 units
        /// stops the view from following the newest data, so the zoomed area stays in place; a tiny
        /// drag leaves that setting as it was.
        /// </summary>
        private void m_DataZoomTool_EndDrag(object sender, EventArgs e)
        {
            NDragEventArgs args = (NDragEventArgs)e;
            End = args.X;
            this.ItemsAdded.ElementAt(0).Value.m_Axis.PagingView.Enabled = false;
            if (Math.Abs(End - Begin) > 5)
                m_StickToRightSide = false;

            BZooming = false;
        }

        /// <summary>
        /// Adds a range selection bound to the given value axis. Its vertical edges snap to that
        /// axis ruler's minimum and maximum.
        /// </summary>
        private void ConfigureRangeSelections(NCartesianChart chart, NAxis m_Axis)
        {
            NRangeSelection rangeSelection1 = new NRangeSelection();
            rangeSelection1.VerticalAxisId = m_Axis.AxisId;
            rangeSelection1.VerticalValueSnapper = new NAxisRulerMinMaxSnapper();
            chart.RangeSelections.Add(rangeSelection1);
        }

        /// <summary>
        /// Moving the X scrollbar goes through UpdateWindow, so the window length and stick state
        /// follow what the user scrolled to.
        /// </summary>
        private void ScrollBar_ViewRangeChanged(object sender, EventArgs e)
        {
            UpdateWindow();
        }


        /// <summary>
        /// Recalculates the document first, so the ruler and content ranges read below reflect the
        /// current data and layout.
        /// </summary>
        internal void UpdateWindow()
        {
            nChartControl1.Document.Calculate();
            nChartControl1.Document.RecalcLayout(nChartControl1.View.Context);

            NAxis timeAxis = MainList[0].m_Chart.Axis(StandardAxis.PrimaryX);


            NRange1DTick dataRange = new NRange1DTick(timeAxis.Scale.RulerRange);

            NRange1DTick contentRange = new NRange1DTick (timeAxis.ContentRange);
            // The new window length is the length of the visible ruler range, so a scroll or zoom
            // changes how much time later slides show.
            m_WindowLength = dataRange.GetLength();

            // Determine the stick time.
            long lag = new TimeSpan(0, 0, 1).Ticks;

            // update the pager
            if (Math.Abs(dataRange.End - contentRange.End) < lag)
            {
                m_StickToRightSide = true;

            }
            else
            {
                m_StickToRightSide = false;

            }

            SlideWindow();
        }

        /// <summary>
        /// Setting an explicit length also snaps the view to the newest data, so the new window is
        /// shown ending at the latest sample.
        /// </summary>
        internal void SetWindowLength(long windowLength)
        {
            m_WindowLength = windowLength;
            m_StickToRightSide = true;
            SlideWindow();
        }


        /// <summary>
        /// Returns without change during a zoom drag or when there are no charts. The first chart's
        /// time axis drives the view for the whole window.
        /// </summary>
        internal void SlideWindow()
        {
            if (BZooming || MainList.Count == 0)
                return;
            bool hasData = false;
            foreach (var item in MainList[0].LineDictionary)
            {
                // A line needs at least two points, or any bad or X marker, before there is a
                // range worth sliding to.
                if (item.Value.m_Line.Values.Count > 1|| item.Value.m_BadMarker.Values.Count > 0 || item.Value.m_XMarker.Values.Count > 0)
                {
                    hasData = true;
                    break;
                }
            }

            if (!hasData)
                return;

            nChartControl1.Document.Calculate();
            nChartControl1.Document.RecalcLayout(nChartControl1.View.Context);

            NAxis timeAxis = MainList[0].m_Chart.Axis(StandardAxis.PrimaryX);
            // Axis values are OLE automation dates, so they are turned back into DateTime for the
            // text boxes.
            DateTime begTime = DateTime.FromOADate(timeAxis.Scale.RulerRange.Begin);
            DateTime endTime = DateTime.FromOADate(timeAxis.Scale.RulerRange.End);
            SetWindow(begTime, endTime);

            NRange1DTick contentRange = new NRange1DTick(timeAxis.ContentRange);

            long contentRangeLength = contentRange.GetLength();
            // When all data is shorter than the window, a fixed range of the window's length
            // ending at the last sample is shown. Example: 30 minutes of data in a 1 hour window
            // fills only the right half. Otherwise the view switches to the content view, and only
            // when it is not already one.
            bool bScrollWindowTooLong = contentRangeLength < m_WindowLength;
            if (bScrollWindowTooLong)
            {
                timeAxis.View = (new NRangeAxisView(new NRange1DTick(contentRange.End - m_WindowLength,
                 contentRange.End).ToDateTimeRange(), true, true));
            }
            else
            {
                if (!(timeAxis.View is NContentAxisView))
                {
                    timeAxis.View = new NContentAxisView();
                }

            }

            // While sticking, the paging view is zoomed to the last window-length slice of the
            // content, so the newest data stays on the right edge.
            if (m_StickToRightSide)
            {

                timeAxis.PagingView.ZoomIn(
                    new NRange1DTick(contentRange.End - m_WindowLength,
                       contentRange.End).ToDateTimeRange(), 0.0000001);
            }

            nChartControl1.Refresh();

        }

        /// <summary>
        /// Can be reached from the timer thread through SlideWindow. Calls from other threads are
        /// re-sent to the UI thread, and this call returns at once.
        /// </summary>
        public void SetWindow(DateTime begTime, DateTime endTime)
        {
            try
            {
                if (tb_EndTime.InvokeRequired)
                {
                    delvoidDateTimeDateTime Delegate = new delvoidDateTimeDateTime(SetWindow);
                    tb_EndTime.Invoke(Delegate, new object[] { begTime, endTime });
                    return;
                }

                // Example: a range of 1 day 2 h 3 m 4.005 s is shown as "26:03:04.005", because
                // whole days are folded into the hours. tb_WindowTime_Leave parses the same
                // format.
                long lengthTicks = (endTime - begTime).Ticks;
                TimeSpan lengthTimeSpan = TimeSpan.FromTicks(lengthTicks);
                // The length box is not overwritten while it has focus, so a live update cannot
                // replace text the user is typing.
                if (!tb_WindowTime.Focused)
                    tb_WindowTime.Text = (lengthTimeSpan.Days * 24 + lengthTimeSpan.Hours).ToString("D2") +
                                         ":" +
                                         lengthTimeSpan.Minutes.ToString("D2") +
                                         ":" +
                                         lengthTimeSpan.Seconds.ToString("D2") + "." +
                                         lengthTimeSpan.Milliseconds.ToString("D3");

                tb_StartTime.Text = FormatDateForTextBox(begTime);
                tb_EndTime.Text = FormatDateForTextBox(endTime);

                m_StartTime = begTime;
                m_EndTime = endTime;
                SetEndTime = endTime;
            }
            catch (Exception er)
            {
                LogTrace.WriteError("Caught error in Trend UpdateWindow Method. Exception: " + er.ToString());
            }
        }


        #region Remove Item/Tag/Line

        /// <summary>
        /// Closing is held back while cleanup runs, then allowed again at the end. The form still
        /// closes even if cleanup throws, because the exception is swallowed first. Clearing bLive
        /// stops the next timer tick from polling.
        /// </summary>
        private void Trend_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
            bLive = false;
            try
            {

                List<EItem> toDel = new List<EItem>();
                foreach (DataGridViewRow row in ItemDataGridView.Rows)
                {


                    // Each grid row's Tag holds the TrendValue for one trended line. Its line is
                    // taken off the first chart, and its item is gathered for release.
                    TrendValue track = (TrendValue)row.Tag;

                    NLineSeriesBase line = track.m_Line;


                    if (track.m_Item != null)
                    {
                        toDel.Add(track.m_Item);
                    }

                    MainList[0].m_Chart.Series.Remove(line);
                }
                DeleteItems(toDel);
                // Tells the owner, through delFormDeleted with this form's key, that the form is
                // going away.
                delFormDeleted(this.pKey);
            }
            catch (Exception)
            {
            }
            e.Cancel = false;
        }

        /// <summary>
        /// Releases the given items from their data sources. Subscribed items are removed in one
        /// call per subscription. The others are taken out of their server's active list, and every
        /// non-diagnostic item's watchdog is deleted.
        /// </summary>
        private void DeleteItems(List<EItem> ItemList)
        {
            ResourceInfo res = new ResourceInfo("N/A", "N/A");
            res.Source = "OPC Expert";

            Dictionary<ISubscription, List<EItem>> itemSubscriptions = new Dictionary<ISubscription, List<EItem>>();
            List<EItem> itemsWithoutSubscriptions = new List<EItem>();

            foreach (EItem item in ItemList)
            {
                // Remove item from subscriptions, if any.
                if (item.Subscription != null)
                {
                    if (!itemSubscriptions.ContainsKey(item.Subscription))
                        itemSubscriptions.Add(item.Subscription, new List<EItem>());

                    // The same item listed twice is queued only once per subscription.
                    if (!itemSubscriptions[item.Subscription].Contains(item))
                        itemSubscriptions[item.Subscription].Add(item);
                }
                else
                {
                    itemsWithoutSubscriptions.Add(item);
                }
            }

            foreach (var item in itemSubscriptions)
            {
                try
                {
                    // A failed removal is logged and the loop goes on, so one bad subscription
                    // does not stop the others from being released.
                    item.Key.RemoveItems(item.Value);
                }
                catch (Exception er)
                {
                    LogTrace.WriteError("15082101 - There was an error trying to remove the subscription: " + item.Key.ToString());
                }
            }

            foreach (EItem item in itemsWithoutSubscriptions)
            {
                if (item.Server.ActiveItems.Contains(item))
                    item.Server.ActiveItems.Remove(item);
            }

            foreach (var dItem in ItemList)
            {
                if (!(dItem is DiagnosticItem))
                    dItem.Watchdog.Delete();
            }
        }



        #endregion

        #region Drag-Drop

        /// <summary>
        /// Accepts three payloads: a tree node whose Tag is a Resource, a single item, or a list of
        /// items. Virtual items are refused and plain items or branches get Copy. A tree node of
        /// any other resource type leaves the effect as it was.
        /// </summary>
        private void nChartControl1_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode myNode = new TreeNode();

                try
                {
                    myNode = (TreeNode)e.Data.GetData(typeof(System.Windows.Forms.TreeNode));
                }
                catch { }


                Resource myResource = (Resource)myNode.Tag;

                if (myResource is EItem)
                {
                    if (myResource is EVirtualItem)
                    {
                        e.Effect = DragDropEffects.None;
                    }
                    else
                    {
                        e.Effect = DragDropEffects.Copy;
                    }

                }
                else if (myResource is EBranch)
                    {
                        e.Effect = DragDropEffects.Copy;
                }
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem newItem = null;
                try
                {
                    newItem = (EItem)e.Data.GetData(typeof(EItem));
                }
                catch { return; }
                if (newItem is EVirtualItem)
                {
                    e.Effect = DragDropEffects.None;
                }
                else
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> newItems = null;
                try
                {
                    newItems = (List<EItem>)e.Data.GetData(typeof(List<EItem>));
                }
                catch { return; }
                // Each element overwrites the effect, so the type of the final element in the list
                // decides the result.
                foreach (EItem eI in newItems)
                {
                    if (eI is EVirtualItem)
                    {
                        e.Effect = DragDropEffects.None;
                    }
                    else
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                }
            }

        }

        private void nChartControl1_DragDrop(object sender, DragEventArgs e)
        {
            // The drop position arrives in screen coordinates and must be converted to client
            // coordinates before hit testing the chart.
            System.Drawing.Point point = nChartControl1.PointToClient(new System.Drawing.Point(e.X, e.Y));

            NHitTestResult hitTest = nChartControl1.HitTest(point.X, point.Y);

            NCartesianChart ncartesian = (NCartesianChart)this.MainList[0].m_Chart;

            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode myNode = new TreeNode();

                try
                {
                    myNode = (TreeNode)e.Data.GetData(typeof(System.Windows.Forms.TreeNode));
                }
                catch { }


                Resource myResource = (Resource)myNode.Tag;
                List<EItem> itemsToAdd = new List<EItem>();
                if (myResource is EItem)
                {
                }
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem newItem = null;
                try
                {
                    newItem = (EItem)e.Data.GetData(typeof(EItem));
                }
                catch { }
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> newItems = null;
                try
                {
                    newItems = (List<EItem>)e.Data.GetData(typeof(List<EItem>));
                }
                catch { }


                foreach (EItem eI in newItems)
                {
                }
            }
        }


        #endregion

        #region Mouse, Check, Select and Cursor

        /// <summary>
        /// Edits the selected chart through the properties dialog. Only the name is copied back,
        /// and only when the dialog closes with OK.
        /// </summary>
        private void editToolStripMenuItem_Click(object sender, EventArgs e)
        {

            ChartProperties p = new ChartProperties();

            p.LoadChart(CurrentSelectedChart.m_Chart);
            if (p.ShowDialog() == DialogResult.OK)
            {
                CurrentSelectedChart.m_Name = p.pName;
            }
        }

        /// <summary>
        /// Leaving 3D mode clears any selected mode buttons and restores the default tool set.
        /// </summary>
        private void flipViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CurrentSelectedChart.m_Chart.Enable3D = !CurrentSelectedChart.m_Chart.Enable3D;
            if (CurrentSelectedChart.m_Chart.Enable3D)
            {

            }
            else
            {
                ClearSeletedButtons();
                SetCursorToDefault();
            }

            nChartControl1.Refresh();
        }

        /// <summary>
        /// Acts on left-button presses only. For the resize, cross and hand cursors, the tools are
        /// cleared and the line whose value axis was hit becomes CurrentSelectedTrend before
        /// dragging starts. Any hit chart then becomes the selected chart.
        /// </summary>
        private void nChartControl1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;
            bMouseDown = true;
            NHitTestResult hitTest = nChartControl1.HitTest(e.X, e.Y);


            if (this.Cursor == Cursors.SizeNS)
            {
                nChartControl1.Controller.Tools.Clear();
                foreach (ChartTrend item in MainList)
                {
                    if (item.m_Chart == hitTest.Chart)
                    {
                        foreach (KeyValuePair<EItem, TrendValue> line in item.LineDictionary)
                        {
                            if (hitTest.Axis == line.Value.m_Axis)
                                CurrentSelectedTrend = line.Value;
                        }
                    }
                }

                startDrag = true;
            }
            else if (this.Cursor == Cursors.Cross)
            {
                nChartControl1.Controller.Tools.Clear();
                foreach (ChartTrend item in MainList)
                {
                    if (item.m_Chart == hitTest.Chart)
                    {
                        foreach (KeyValuePair<EItem, TrendValue> line in item.LineDictionary)
                        {
                            if (hitTest.Axis == line.Value.m_Axis)
                                CurrentSelectedTrend = line.Value;
                        }
                    }
                }

                startDrag = true;
            }

            else if (this.Cursor == Cursors.Hand)
            {
                nChartControl1.Controller.Tools.Clear();
                foreach (ChartTrend item in MainList)
                {
                    if (item.m_Chart == hitTest.Chart)
                    {
                        foreach (KeyValuePair<EItem, TrendValue> line in item.LineDictionary)
                        {
                            if (hitTest.Axis == line.Value.m_Axis)
                                CurrentSelectedTrend = line.Value;
                        }
                    }
                }

                startDrag = true;
            }

            if (hitTest.Chart != null)
            {
                CurrentSelectedChart.m_Chart = hitTest.Chart;
            }


        }


        /// <summary>
        /// Rebuilds the tool list from scratch: selector, data cursor, the shared axis scroll tool
        /// and the data zoom tool, so the zoom drag handlers are active again.
        /// </summary>
        private void SetCursorToDefault()
        {
            nChartControl1.Controller.Tools.Clear();
            NSelectorTool selector = new NSelectorTool();
            nChartControl1.Controller.Tools.Add(selector);
            NDataCursorTool dataCursorTool = new NDataCursorTool();
            nChartControl1.Controller.Tools.Add(dataCursorTool);
            nChartControl1.Controller.Tools.Add(m_AxisScrollTool);
            nChartControl1.Controller.Tools.Add(m_DataZoomTool);
        }

        private void nChartControl1_MouseClick(object sender, MouseEventArgs e)
        {

            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

        }

        private void ClearSeletedButtons()
        {

        }

        private void rotateToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void OnViewChange(object sender, EventArgs eventArgs)
        {
            NProjection projection = CurrentSelectedChart.m_Chart.Projection;
            CurrentSelectedChart.m_Chart.Projection = projection;
            nChartControl1.Refresh();
        }


        /// <summary>
        /// Only the resize and hand cursors are reset here and get the default tools back; the
        /// cross cursor stays in effect after the button is released.
        /// </summary>
        private void nChartControl1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;
            bMouseDown = false;
            if (this.Cursor == Cursors.SizeNS || this.Cursor == Cursors.Hand)
            {
                this.Cursor = Cursors.Default;

                SetCursorToDefault();
            }

            startDrag = false;

        }


        private void nChartControl1_MouseMove(object sender, MouseEventArgs e)
        {


        }


        #endregion

        /// <summary>
        /// Gives each value axis of the selected chart a zone so axes whose percent spans overlap
        /// sit side by side. Example, in enumeration order A 0-50, B 40-100, C 60-100: zone 0 keeps
        /// C, B moves to zone 1, and A moves on to zone 2.
        /// </summary>
        private void AxisIsOverLapping()
        {
            if (CurrentSelectedChart.LineDictionary == null)
                return;
            foreach (var item in CurrentSelectedChart.LineDictionary)
            {

                item.Value.ZoneLevel = 0;
            }

            int finalZone = 0;

            bool go = true;
            while (go)
            {
                go = false;
                foreach (var item in CurrentSelectedChart.LineDictionary)
                {
                    if (item.Value.ZoneLevel == finalZone)
                    {

                        foreach (var item2 in CurrentSelectedChart.LineDictionary)
                        {
                            if (item.Value.ZoneLevel == item2.Value.ZoneLevel && item.Value != item2.Value)
                            {
                                // Overlap is checked from the side of the axis that covers the
                                // other's begin or end. An axis lying wholly inside another is
                                // caught when the outer one is tested.
                                if (item.Value.m_Axis.Anchor.BeginPercent <= item2.Value.m_Axis.Anchor.BeginPercent
                                     && item.Value.m_Axis.Anchor.EndPercent >= item2.Value.m_Axis.Anchor.BeginPercent)
                                {
                                    item.Value.ZoneLevel = finalZone + 1;
                                    go = true;
                                }
                                else if (item.Value.m_Axis.Anchor.BeginPercent <= item2.Value.m_Axis.Anchor.EndPercent
                                    && item.Value.m_Axis.Anchor.EndPercent >= item2.Value.m_Axis.Anchor.EndPercent)
                                {
                                    item.Value.ZoneLevel = finalZone + 1;
                                    go = true;
                                }
                            }
                        }
                    }
                }
                // After the pass with no moves, finalZone equals the number of zones in use, which
                // gives 3 in the example above.
                finalZone += 1;
            }
            // Remove all axis from the axis collection:
            foreach (var item in CurrentSelectedChart.LineDictionary)
            {
                item.Value.m_Chart.Axes.RemoveCustomAxis(item.Value.m_Axis.AxisId);
            }

            
            // Axes are removed first and then re-added zone by zone, so docking order follows zone
            // order. Each keeps its percent span, and only the first axis added in a zone shows
            // labels.
            for (int i = 0; i < finalZone; i++)
            {
                bool showLabels = true;
                foreach (var item in CurrentSelectedChart.LineDictionary)
                {

                    if (item.Value.ZoneLevel == i)
                    {


                        item.Value.m_Chart.Axes.AddChild(item.Value.m_Axis);


                        NDockAxisAnchor anch = new NDockAxisAnchor(AxisDockZone.FrontLeft, showLabels,
                            item.Value.m_Axis.Anchor.BeginPercent, item.Value.m_Axis.Anchor.EndPercent);


                        item.Value.m_Anchor = anch;
                        item.Value.m_Axis.Anchor = anch;


                        showLabels = false;
                    }
                }
            }



            ReOrderListView();


        }



        /// <summary>
        /// Minimized windows are skipped, because their near-zero size would scale every chart down
        /// to nothing.
        /// </summary>
        private void Trend_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
                return;

            // Each chart's position and size are scaled by how much the control grew or shrank
            // since the last resize. Example: a width going from 800 to 1000 scales X and width by
            // 1.25.
            float widthPer = (float)nChartControl1.Width / (float)LastSize.Width;
            float heightPer = (float)nChartControl1.Height / (float)LastSize.Height;

            for (int i = 0; i < MainList.Count; i++)
            {
                NChart chart;
                chart = MainList[i].m_Chart;
                float pixelWidth = chart.Size.Width.Value * widthPer;
                float pixelHeight = chart.Size.Height.Value * heightPer;
                float x = chart.Location.X.Value * widthPer;
                float y = chart.Location.Y.Value * heightPer;
                chart.Location = new NPointL(x, y);
                chart.Size = new NSizeL(pixelWidth, pixelHeight);
            }

            LastSize = nChartControl1.Size;

            try
            {
            for (int i = 0; i < MainList.Count(); i++)
            {
                foreach (var item in MainList[i].LineDictionary)
                {
                    // Store the current form size in each trend's settings.
                    item.Value.Settings.FormHeight = Height;
                    item.Value.Settings.FormWidth = Width;
                }
            }

        }
            catch (Exception er)
            {
                LogTrace.WriteError("Caught an error trying to save the trend form location changed. Exception: " + er.Message);
            }
            ReSizeListViewPanel();
        }

        /// <summary>
        /// Handles changing the length of the window
        /// </summary>
        private void tb_WindowTime_Leave(object sender, EventArgs e)
        {
            try
            {
                // Expects hours:minutes:seconds.milliseconds, and the hours may pass 23. Example:
                // "26:03:04.005" gives 26 h 3 m 4 s 5 ms. The milliseconds are parsed as a whole
                // number, so ".5" means 5 ms. Any malformed text puts focus back on the box.
                string[] pos = tb_WindowTime.Text.Split(new char[] { ':' });
                if (pos.Count() != 3)
                    throw new Exception();

                string[] milli = pos[2].Split(new char[] { '.' });
                if (milli.Count() != 2)
                    throw new Exception();

                int hour = Int32.Parse(pos[0]);
                int min = Int32.Parse(pos[1]);
                int sec = Int32.Parse(milli[0]);
                int m_sec = Int32.Parse(milli[1]);

                SetWindowLength(new TimeSpan(0, hour, min, sec, m_sec).Ticks);
            }
            catch (Exception)
            {
                tb_WindowTime.Focus();
            }
        }
        #endregion
    }
}
