/*
 * Handles the trend window's chart and grid events: it slides and sizes the time window, tears
 * trends down on close, takes dropped items, drives mouse tools, repacks overlapping axes and
 * reacts to resizes and grid edits. SlideWindow reads the first chart's primary X axis and reports
 * the resulting range through SetWindow, which keeps the start, end and window-length text boxes
 * in step with m_StartTime and m_EndTime. m_WindowLength, in ticks, is shared: the mouse wheel
 * grows or shrinks it, and SlideWindow uses it to place the visible range. A background loop trims
 * data once a second; wheel scrolling pauses it through bScrolling, and closing the form aborts it
 * before the series and items are removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;

using Debugging;
using Nevron.Chart;
using Nevron.Chart.Windows;
using Nevron.GraphicsCore;
using Resources.Extensions;
using Resources.Modals.TrendOptions;

namespace Resources.Modals
{
    public partial class TrendClient : Form, IXmlSerializable
    {
        /// <summary>
        /// Moves the visible X range of the first chart so it covers the last m_WindowLength ticks
        /// of data, ending at the newest point.
        /// </summary>
        internal void SlideWindow()
        {
            // Nothing moves while the user is zooming, and there is nothing to read when no chart
            // exists.
            if (BZooming) return;
            if (MainList.Count == 0) return;

            // The window only slides once the first chart has something to show: a line with at
            // least two values, or any bad-value or X marker.
            bool bData = false;
            foreach (KeyValuePair<EItem, TrendValue> item in MainList[0].LineDictionary)
            {
                if (item.Value.m_Line.Values.Count > 1 || item.Value.m_BadMarker.Values.Count > 0 || item.Value.m_XMarker.Values.Count > 0)
                {
                    bData = true;
                    break;
                }
            }
            if (!bData) return;
            // The document is calculated and laid out first so the axis ruler and content ranges
            // read below match the current data.
            nChartControl1.Document.Calculate();
            nChartControl1.Document.RecalcLayout(nChartControl1.View.Context);
            NAxis axis = MainList[0].m_Chart.Axis(StandardAxis.PrimaryX);
            // Ruler range ends are OLE automation dates, so they are converted before being shown
            // in the text boxes.
            this.SetWindow(DateTime.FromOADate(axis.Scale.RulerRange.Begin), DateTime.FromOADate(axis.Scale.RulerRange.End));
            // The content length, in ticks, is compared with m_WindowLength, which is also in
            // ticks.
            NRange1DTick dRange = new NRange1DTick(axis.ContentRange);
            long nContentLength = dRange.GetLength();
            bool bScrollout = nContentLength < m_WindowLength;
            DateTime dtWindowLength = new DateTime(m_WindowLength);
            DateTime dtNContentLength = new DateTime(nContentLength);
            TimeSpan tsWindowLength = new TimeSpan(m_WindowLength);
            TimeSpan tsNContentLength = new TimeSpan(nContentLength);
            if(bScrollout)
            {
                // Example: if content ends at 10:30:00 and the window is 10 minutes, the view
                // becomes 10:20:00 to 10:30:00.
                axis.View = new NRangeAxisView(new NRange1DTick(dRange.End - m_WindowLength, dRange.End).ToDateTimeRange(), true, true);
            }
            else
            {
                axis.View = new NRangeAxisView(new NRange1DTick(dRange.End - m_WindowLength, dRange.End).ToDateTimeRange(), true, true);
            }
            // When sticking to the right side, the paging view is also zoomed to the same range so
            // later data keeps it pinned to the newest end.
            if (m_StickToRightSide)
            {            
                axis.PagingView.ZoomIn(new NRange1DTick(dRange.End - m_WindowLength, dRange.End).ToDateTimeRange(), 0.0000001);
            }
            this.nChartControl1.Refresh();
        }
        /// <summary>
        /// Shows a begin/end pair in the text boxes and stores it as the current window; it may be
        /// called from any thread.
        /// </summary>
        public void SetWindow(DateTime begTime, DateTime endTime)
        {
            try
            {
                // Calls from a worker thread are re-sent to the UI thread through Invoke with the
                // same arguments, and this call returns at once.
                if (tb_EndTime.InvokeRequired)
                {
                    delvoidDateTimeDateTime outdel = new delvoidDateTimeDateTime(SetWindow);
                    this.tb_EndTime.Invoke(outdel, new object[] { begTime, endTime });
                    return;
                }
                // The span is shown as total hours, minutes, seconds and milliseconds: 1 day, 2 h,
                // 3 min and 4.5 s gives "26:03:04.500", since days are folded into hours.
                long ticks = (endTime - begTime).Ticks;
                TimeSpan span = TimeSpan.FromTicks(ticks);
                // The length box is left alone while it has focus so the text the user is typing
                // is not overwritten.
                if (!tb_WindowTime.Focused)
                {
                    string sText = (span.Days * 24 + span.Hours).ToString("D2") + ":" + span.Minutes.ToString("D2") + ":" + span.Seconds.ToString("D2") + "." + span.Milliseconds.ToString("D3");
                    if (tb_WindowTime.Text != sText)
                        tb_WindowTime.Text = sText;
                }
                tb_StartTime.Text = FormatDateForTextBox(begTime);
                tb_EndTime.Text = FormatDateForTextBox(endTime);
                m_StartTime = begTime;
                m_EndTime = endTime;
                SetEndTime = endTime;
            }
            catch(Exception ex)
            {
                LogTrace.WriteError("Caught error in Trend UpdateWindow Method. Exception: " + ex.ToString());
            }
        }
        #region FormSerialization Functions
        /// <summary>
        /// Cleans up before the form closes: the close is held back while trends are removed, then
        /// allowed.
        /// </summary>
        private void Trend_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel stays true through the cleanup; bLive is cleared so live updates stop.
            e.Cancel = true;
            bLive = false;
            try
            {
                List<EItem> RemoveList = new List<EItem>();

                // The trimming thread is stopped first; its loop catches the abort and ends
                // quietly.
                _RemoveDataThread.Abort();
                foreach (System.Windows.Forms.DataGridViewRow row in ItemDataGridView.Rows)
                {
                    TrendValue trend = (TrendValue)row.Tag;
                    NLineSeriesBase pLine = trend.m_Line;
                    //Trend item is not always attached to an item(i.e. -ScaleItem)
                    if (trend.m_Item != null)
                    {
                        RemoveList.Add(trend.m_Item);
                    }
                    // Every row's line series is taken off the first chart, including scale-only
                    // rows that have no item.
                    this.MainList[0].m_Chart.Series.Remove(pLine);
                }
                // Items are released from their subscriptions or servers, then the owner is told
                // through delFormDeleted with this form's key.
                DeleteItems(RemoveList);
                if (delFormDeleted != null) delFormDeleted(pKey);
            }
            catch(Exception err)
            {
            }
            // Any error during cleanup is swallowed, so the form still closes.
            e.Cancel = false;
        }

        /// <summary>
        /// Releases trended items: items are grouped by subscription so each subscription gets one
        /// RemoveItems call with its whole list.
        /// </summary>
        private void DeleteItems(List<EItem> ItemList)
        {
            List<EItem> Removelist = new List<EItem>();
            ResourceInfo pinfo = new ResourceInfo("N/A", "N/A");
            pinfo.Source = "OPC Expert";
            Dictionary<ISubscription, List<EItem>> SubDct = new Dictionary<ISubscription, List<EItem>>();
            List<EItem> RawOpcItemList = new List<EItem>();

            // Duplicate items in the input are added to a subscription's list only once; items
            // with no subscription are kept apart as raw server items.
            foreach (EItem itm in ItemList)
            {
                if (itm.Subscription != null)
                {
                    if (!SubDct.ContainsKey(itm.Subscription)) SubDct.Add(itm.Subscription, new List<EItem>());

                    if (!SubDct[itm.Subscription].Contains(itm)) SubDct[itm.Subscription].Add(itm);

                }
                else RawOpcItemList.Add(itm);
            }
            // A failure in one subscription is logged and the others are still processed.
            foreach (KeyValuePair<ISubscription, List<EItem>> dctPair in SubDct)
            {
                try
                {

                    dctPair.Key.RemoveItems(dctPair.Value);
                }
                catch (Exception err)
                {
                    LogTrace.WriteError("15082101 - There was an error trying to remove the subscription: " + dctPair.Key.ToString());
                }

            }
            // Raw items are removed from their server's active list only when present there.
            foreach (EItem RawItem in RawOpcItemList)
            {
                if (RawItem.Server.ActiveItems.Contains(RawItem)) RawItem.Server.ActiveItems.Remove(RawItem);
            }
            // Every item except DiagnosticItem has its watchdog deleted, including items that were
            // in a failed subscription.
            foreach (EItem itm in ItemList)
            {
                //DiagnosticItem won't have a valid watchdog
                if (!(itm is DiagnosticItem)) itm.Watchdog.Delete();

            }
        }

        #endregion
        #region Drop Function

        /// <summary>
        /// Decides the drag effect for the three payloads checked in order: a tree node, a single
        /// EItem or a List&lt;EItem&gt;.
        /// </summary>
        private void nChartControl1_DragOver(object sender, DragEventArgs e)
        {
            // A tree node is accepted when its tag is a non-virtual EItem or an EBranch; virtual
            // items are refused.
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode tagNode = new TreeNode();
                try
                {
                    tagNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception err)
                {
                    ;
                }
                Resource pResource = (Resource)tagNode.Tag;
                if (pResource is EItem)
                {
                    if (pResource is EVirtualItem)
                    {
                        e.Effect = System.Windows.Forms.DragDropEffects.None;
                    }

                    else
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                }
                else if (pResource is EBranch)
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem item = null;
                try
                {
                    item = (EItem)e.Data.GetData(typeof(EItem));
                }
                catch (Exception err)
                {
                    return;
                }

                // A single virtual item is refused; any other EItem is accepted as a copy.
                if (item is EVirtualItem)
                {
                    e.Effect = System.Windows.Forms.DragDropEffects.None;
                }

                else
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> items = null;
                try
                {
                    items = (List<EItem>)e.Data.GetData(typeof(List<EItem>).ToString());
                }
                catch (Exception err)
                {
                    return;
                }
                if (items != null)
                {
                    // Each item overwrites the effect, so the one left is set by the last item in
                    // the list; an empty list leaves the effect unchanged.
                    foreach (EItem item in items)
                    {
                        if (item is EVirtualItem)
                        {
                            e.Effect = System.Windows.Forms.DragDropEffects.None;
                        }
                        else
                        {
                            e.Effect = DragDropEffects.Copy;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds dropped items to the trend; only the List&lt;EItem&gt; payload adds anything.
        /// </summary>
        private void nChartControl1_DragDrop(object sender, DragEventArgs e)
        {
            Point mousePos = this.nChartControl1.PointToClient(new Point(e.X, e.Y));
            NHitTestResult hitTest = nChartControl1.HitTest(mousePos.X, mousePos.Y);
            NCartesianChart pChart = (NCartesianChart)MainList[0].m_Chart;

            //Drag is a tree node
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode tagNode = new TreeNode();
                try
                {
                    tagNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception err)
                {
                    ;
                }
                Resource pResource = (Resource)tagNode.Tag;
                List<EItem> ItemList = new List<EItem>();
                if (pResource is EItem)
                {
                }

            }
            //Drag is EItem
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem item = null;
                try
                {
                    item = (EItem)e.Data.GetData(typeof(EItem));
                }
                catch (Exception err)
                {

                }
            }
            //Drag is List<EItem>
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> ItemList = null;
                try
                {
                    ItemList = (List<EItem>)e.Data.GetData(typeof(List<EItem>).ToString());
                }
                catch (Exception err)
                {

                }
                // bPathFound is set when at least one dropped item's browse path is not yet in
                // InputItems.
                if (ItemList != null && ItemList.Count > 0)
                {
                    bool bPathFound = false;
                    foreach (EItem item in ItemList)
                    {
                        if (!InputItems.ContainsKey(item.BrowsePath))
                        {
                            bPathFound = true;
                        }
                    }
                    // Trending is stopped once and restarted once around the whole batch, and
                    // skipped entirely if every item is already trended.
                    if (bPathFound)
                    {
                        StopTrending();
                        foreach (EItem item in ItemList)
                        {
                            if (!InputItems.ContainsKey(item.BrowsePath))
                            {
                                // Each new item is added by its computer browse path, server
                                // ProgID identifier and item identifier.
                                AddItem(item.Server.Computer.BrowsePath, Resources.Extensions.Extensions.GetProgIDIdentifier(item.Server), Resources.Extensions.Extensions.GetItemIdentifier(item));
                            }
                        }
                        StartTrending();
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Opens the chart properties dialog loaded with the selected chart; on OK only the name is
        /// copied back here.
        /// </summary>
        private void editToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChartProperties pMenu = new ChartProperties();
            pMenu.LoadChart(CurrentSelectedChart.m_Chart);
            if (pMenu.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CurrentSelectedChart.m_Name = pMenu.pName;
            }
        }

        /// <summary>
        /// Toggles 3D on the selected chart; when 3D is switched off, button state is cleared and
        /// the default tools are restored.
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
        /// On a left press, records the pressed state and hit-tests the point.
        /// </summary>
        private void nChartControl1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left) return;

            bMouseDown = true;
            NHitTestResult result = nChartControl1.HitTest(e.X, e.Y);
            // For the resize, cross and hand cursors, the chart tools are cleared, the trend whose
            // axis was hit becomes CurrentSelectedTrend (the last match wins), and a drag starts.
            if (Cursor == System.Windows.Forms.Cursors.SizeNS)
            {
                this.nChartControl1.Controller.Tools.Clear();
                foreach (ChartTrend chrt in MainList)
                {
                    if ((object)chrt.m_Chart == (object)result.Chart)
                    {
                        foreach (KeyValuePair<EItem, TrendValue> kp in chrt.LineDictionary)
                        {
                            if ((object)result.Axis == (object)kp.Value.m_Axis) CurrentSelectedTrend = kp.Value;
                        }
                    }
                }
                startDrag = true;
            }
            else if (Cursor == System.Windows.Forms.Cursors.Cross)
            {
                this.nChartControl1.Controller.Tools.Clear();
                foreach (ChartTrend chrt in MainList)
                {
                    if ((object)chrt.m_Chart == (object)result.Chart)
                    {
                        foreach (KeyValuePair<EItem, TrendValue> kp in chrt.LineDictionary)
                        {
                            if ((object)result.Axis == (object)kp.Value.m_Axis) CurrentSelectedTrend = kp.Value;
                        }
                    }
                }
                startDrag = true;
            }
            else if (Cursor == System.Windows.Forms.Cursors.Hand)
            {
                this.nChartControl1.Controller.Tools.Clear();
                foreach (ChartTrend chrt in MainList)
                {
                    if ((object)chrt.m_Chart == (object)result.Chart)
                    {
                        foreach (KeyValuePair<EItem, TrendValue> kp in chrt.LineDictionary)
                        {
                            if ((object)result.Axis == (object)kp.Value.m_Axis) CurrentSelectedTrend = kp.Value;
                        }
                    }
                }
                startDrag = true;
            }
            // If a chart was hit, its NChart is stored into the current selected chart's m_Chart
            // field.
            if ((object)result.Chart != null)
            {
                CurrentSelectedChart.m_Chart = result.Chart;
            }
        }

        /// <summary>
        /// Rebuilds the tool list in this order; the axis-scroll and data-zoom tools are reused
        /// instances, so their settings carry over.
        /// </summary>
        private void SetCursorToDefault()
        {
            this.nChartControl1.Controller.Tools.Clear();
            this.nChartControl1.Controller.Tools.Add(new NSelectorTool());
            this.nChartControl1.Controller.Tools.Add(new NDataCursorTool());
            this.nChartControl1.Controller.Tools.Add(m_AxisScrollTool);
            this.nChartControl1.Controller.Tools.Add(m_DataZoomTool);
        }
        private void nChartControl1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
            {
            }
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

            this.nChartControl1.Refresh();
        }

        /// <summary>
        /// Ends a left-button drag; the cursor and default tools are restored only for the resize
        /// and hand cursors, while the cross cursor is kept.
        /// </summary>
        private void nChartControl1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left) return;

            bMouseDown = false;
            if (Cursor == System.Windows.Forms.Cursors.SizeNS || Cursor == System.Windows.Forms.Cursors.Hand)
            {
                Cursor = System.Windows.Forms.Cursors.Default;
                SetCursorToDefault();
            }
            startDrag = false;
        }

        /// <summary>
        /// Scales the window length by the wheel delta and flags scrolling so the trimming loop
        /// pauses.
        /// </summary>
        private void NChartControl1_MouseWheel(object sender, MouseEventArgs e)
        {
            bScrolling = true;
            if (e.Delta > 0)            //Zoom In (Positive Scroll)
            {
                // Example: with a 10-minute window and delta 120, the change is 12 percent, so the
                // window shrinks to 8.8 minutes; delta -120 grows it to 11.2 minutes.
                double dChange = m_WindowLength * ((e.Delta * 0.001));
                m_WindowLength -= (long)dChange;
            }
            else                        //Zoom Out (Negative Scroll)
            {
                double dChange = m_WindowLength * Math.Abs((e.Delta * .001));
                m_WindowLength += (long)dChange;
            }
        }

        /// <summary>
        /// Runs until aborted: once a second it trims extra data unless the user has just scrolled.
        /// </summary>
        private void RemoveDataThread()
        {
            try
            {
                while (true)
                {
                    // After a scroll, trimming is held off for five seconds; bScrollSleeping makes
                    // sure only one such wait runs at a time before bScrolling is cleared.
                    if (!bScrolling) RemoveExtraData();
                    else //The User just scrolled - see if they are still scrolling
                    {
                        if (!bScrollSleeping)
                        {
                            bScrollSleeping = true;
                            Thread.Sleep(5000);
                            bScrolling = false;
                            bScrollSleeping = false;
                        }
                    }
                    Thread.Sleep(1000);
                }
            }
            catch(ThreadAbortException err)
            {

            }
            catch (Exception ex)
            {
                LogTrace.WriteError("22061301 - There was an exception in RemoveDataThread. Exception: " + ex.Message);
            }
        }
        private void nChartControl1_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Packs the selected chart's Y axes into zone levels so axes whose anchor ranges overlap
        /// are docked side by side instead of on top of each other.
        /// </summary>
        private void AxisIsOverLapping()
        {
            if (CurrentSelectedChart.LineDictionary == null) return;
            // Every axis starts at level 0.
            foreach (KeyValuePair<EItem, TrendValue> item in CurrentSelectedChart.LineDictionary)
            {
                item.Value.ZoneLevel = 0;
            }

            int nCount = 0;
            bool bMatch = true;
            // Each pass checks level nCount: an axis whose range holds the begin or end of another
            // axis on the same level moves up one level, and passes repeat until one moves
            // nothing.
            while (bMatch)
            {
                bMatch = false;
                TrendValue valX = null;
                foreach (KeyValuePair<EItem, TrendValue> itemY in CurrentSelectedChart.LineDictionary)
                {
                    if (itemY.Value.ZoneLevel != nCount) continue;



                    // Example: A spans 0–50 percent and B spans 40–100 percent; if A comes first,
                    // it holds B's begin of 40 and goes to level 1, the next pass finds A alone,
                    // and nCount ends at 2.
                    foreach (KeyValuePair<EItem, TrendValue> item in CurrentSelectedChart.LineDictionary)
                    {
                        if ((itemY.Value.ZoneLevel != item.Value.ZoneLevel) || (itemY.Value == item.Value)) continue;

                        //Begin of the other axis lies within this axis
                        if (itemY.Value.m_Axis.Anchor.BeginPercent <= item.Value.m_Axis.Anchor.BeginPercent &&
                            itemY.Value.m_Axis.Anchor.EndPercent >= item.Value.m_Axis.Anchor.BeginPercent)
                        {
                            itemY.Value.ZoneLevel = nCount + 1;

                            bMatch = true;
                            continue;
                        }
                        //End of the other axis lies within this axis
                        if (itemY.Value.m_Axis.Anchor.BeginPercent <= item.Value.m_Axis.Anchor.EndPercent &&
                            itemY.Value.m_Axis.Anchor.EndPercent >= item.Value.m_Axis.Anchor.EndPercent)
                        {
                            itemY.Value.ZoneLevel = nCount + 1;
                            bMatch = true;
                            continue;
                        }

                    }
                }
                nCount++;
            }
            // All custom axes are removed and then added back level by level, so the order they
            // are added follows their zone level.
            foreach (KeyValuePair<EItem, TrendValue> item in CurrentSelectedChart.LineDictionary)
            {
                item.Value.m_Chart.Axes.RemoveCustomAxis(item.Value.m_Axis.AxisId);
            }
            // Within each level, only the first axis gets true for the anchor's boolean; every
            // anchor is docked front-left and keeps its begin and end percentages.
            for (int i = 0; i < nCount; i++)
            {

                bool bFirst = true;
                foreach (KeyValuePair<EItem, TrendValue> item in CurrentSelectedChart.LineDictionary)
                {
                    if (item.Value.ZoneLevel != i) continue;


                    item.Value.m_Chart.Axes.AddChild(item.Value.m_Axis);
                    // The new anchor is stored both on the trend and on its axis so the two stay
                    // the same.
                    NDockAxisAnchor Anchor = new NDockAxisAnchor(AxisDockZone.FrontLeft,
                        bFirst, item.Value.m_Axis.Anchor.BeginPercent, item.Value.m_Axis.Anchor.EndPercent);
                    item.Value.m_Anchor = Anchor;
                    item.Value.m_Axis.Anchor = Anchor;
                    bFirst = false;
                }
            }
            ReOrderListView();
        }

        #region Misc Events
        /// <summary>
        /// Rescales every chart panel's location and size by the chart control's size change, then
        /// records the form size in each trend's settings.
        /// </summary>
        private void Trend_Resize(object sender, EventArgs e)
        {
            // Minimizing is ignored so the charts are not scaled by the minimized size.
            if (WindowState == FormWindowState.Minimized) return;
            // Example: when the control goes from 800 to 1000 pixels wide, scaleX is 1.25, so a
            // 400-wide chart at X 100 becomes 500 wide at X 125.
            float scaleX = (float)nChartControl1.Width / (float)LastSize.Width;
            float scaleY = (float)nChartControl1.Height / (float)LastSize.Height;
            for (int i = 0; i < MainList.Count; i++)
            {
                NChart chart = MainList[i].m_Chart;
                float newWidth = ((NContentPanel)chart).Size.Width.Value * scaleX;
                float newHeight = ((NContentPanel)chart).Size.Height.Value * scaleY;

                float newX = ((NDockPanel)chart).Location.X.Value * scaleX;
                float newY = ((NDockPanel)chart).Location.Y.Value * scaleY;

                ((NDockPanel)chart).Location = new NPointL(newX, newY);
                ((NContentPanel)chart).Size = new NSizeL(newWidth, newHeight);
            }
            LastSize = this.nChartControl1.Size;
            // LastSize is updated before this step so the next resize scales from the current
            // size.
            try
            {
                for (int i = 0; i < MainList.Count(); i++)
                {
                    foreach (KeyValuePair<EItem, TrendValue> item in MainList[i].LineDictionary)
                    {
                        item.Value.Settings.FormHeight = this.Height;
                        item.Value.Settings.FormWidth = this.Width;
                    }
                }
            }
            catch (Exception err)
            {
                LogTrace.WriteError("Caught an error trying to save the trend form location changed. Exception: " + err.Message);
            }
            ReSizeListViewPanel();
        }

        /// <summary>
        /// Parses the window-length box when it loses focus and applies it as the new window
        /// length.
        /// </summary>
        private void tb_WindowTime_Leave(object sender, EventArgs e)
        {

            try
            {
                // The text must have three colon-separated parts, the last split once on a dot;
                // any other shape throws and lands in the catch.
                string[] WholeSplit = tb_WindowTime.Text.Split(':');
                if (WholeSplit.Count() != 3) throw new Exception();
                string[] ChildSplit = WholeSplit[2].Split('.');
                if (ChildSplit.Count() != 2) throw new Exception();

                int days = int.Parse(WholeSplit[0]);
                int hours = int.Parse(WholeSplit[1]);
                int minutes = int.Parse(ChildSplit[0]);
                int seconds = int.Parse(ChildSplit[1]);
                bUserEdit = true;
                bRequestNewData = true;
                // The parsed fields fill hours, minutes, seconds and milliseconds, with days set
                // to 0, so "01:30:15.250" becomes 1 h 30 min 15 s 250 ms, matching the text
                // SetWindow writes.
                SetWindowLength(new TimeSpan(0, days, hours, minutes, seconds).Ticks);
            }
            catch (Exception err)
            {
                // Any bad input puts focus back in the box so the user must correct it.
                tb_WindowTime.Focus();
            }
        }

        /// <summary>
        /// Rows listed in preselectedrows are deselected as soon as they become selected.
        /// </summary>
        private void ItemDataGridView_SelectionChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in ItemDataGridView.SelectedRows)
            {
                if (preselectedrows.Contains(row) && row.Selected) row.Selected = false;
            }
        }

        /// <summary>
        /// A click on the first column's colour swatch lets the user pick a new colour for that
        /// trend.
        /// </summary>
        private void ItemDataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0 && e.RowIndex >= 0)
            {
                ColorDialog colorPalette = new ColorDialog();
                if (colorPalette.ShowDialog() == DialogResult.OK)
                {
                    // Back and fore colours are the same, so the swatch shows only the colour.
                    DataGridViewCellStyle Style = new DataGridViewCellStyle();
                    Style.BackColor = colorPalette.Color;
                    Style.ForeColor = colorPalette.Color;
                    Color Selected = Color.LightGray;
                    ItemDataGridView.Rows[e.RowIndex].Cells[0].Style = Style;
                    ((NSeries)((TrendValue)ItemDataGridView.Rows[e.RowIndex].Tag).m_Line).FillStyle =
                        new NColorFillStyle(colorPalette.Color);
                    ((NSeries)((TrendValue)ItemDataGridView.Rows[e.RowIndex].Tag).m_Line).BorderStyle.Color = colorPalette.Color;
                    ((TrendValue)ItemDataGridView.Rows[e.RowIndex].Tag).Settings.LineColor = colorPalette.Color;

                    // A new scale is built in the same colour for the trend's axis, with a ruler
                    // twice iSize wide and light grey grid lines on the back wall.
                    NLinearScaleConfigurator scale = new NLinearScaleConfigurator();
                    scale.RulerStyle.FillStyle = new NColorFillStyle(colorPalette.Color);
                    scale.RulerStyle.BorderStyle.Color = colorPalette.Color;
                    scale.RulerStyle.BorderStyle.Width = new NLength(iSize * 2);
                    scale.RulerStyle.Shape = ScaleLevelShape.Line;

                    scale.InnerMajorTickStyle.LineStyle.Color = colorPalette.Color;
                    scale.OuterMajorTickStyle.LineStyle.Color = colorPalette.Color;

                    scale.LabelStyle.TextStyle.FillStyle = new NColorFillStyle(colorPalette.Color);
                    scale.LabelStyle.KeepInsideRuler = true;

                    scale.MajorGridStyle.SetShowAtWall(ChartWallType.Back, true);
                    scale.MajorGridStyle.LineStyle.Color = Color.LightGray;
                    // Rows without an item, such as scale-only trends, keep their current axis
                    // scale.
                    if (((TrendValue)ItemDataGridView.Rows[e.RowIndex].Tag).m_Item != null)
                        ((NAxisBase)MainList[0].LineDictionary[((TrendValue)ItemDataGridView.Rows[e.RowIndex].Tag).m_Item].m_Axis).ScaleConfigurator = scale;
                }
            }
        }

        /// <summary>
        /// Sets which context menu entries appear for the grid selection, or cancels the menu.
        /// </summary>
        private void cms_RightClick_Opening(object sender, CancelEventArgs e)
        {
            if (ItemDataGridView.SelectedRows.Count == 0)
            {
                e.Cancel = true;
            }
            else
            {
                // With several rows selected, only Merge is offered.
                if (ItemDataGridView.SelectedRows.Count > 1)
                {
                    MergeMenuItem.Visible = true;
                    DeleteToolStripMenuItem1.Visible = false;
                    PropertiesToolStripMenuItem.Visible = false;
                    maxValueToolStripMenuItem.Visible = false;
                    mergeAxisWithAboveTrendToolStripMenuItem.Visible = false;
                    moveUpToolStripMenuItem.Visible = false;
                    moveDownToolStripMenuItem.Visible = false;
                }
                else
                {
                    MergeMenuItem.Visible = false;
                    DeleteToolStripMenuItem1.Visible = true;
                    PropertiesToolStripMenuItem.Visible = true;
                    maxValueToolStripMenuItem.Visible = true;
                    moveUpToolStripMenuItem.Visible = true;
                    moveDownToolStripMenuItem.Visible = true;

                    // The first row cannot move up or merge with the row above, and the last row
                    // cannot move down.
                    if (ItemDataGridView.SelectedRows[0].Index == 0)
                    {
                        moveUpToolStripMenuItem.Visible = false;
                        mergeAxisWithAboveTrendToolStripMenuItem.Visible = false;
                    }
                    else
                    {
                        mergeAxisWithAboveTrendToolStripMenuItem.Visible = true;
                    }
                    if (ItemDataGridView.SelectedRows[0].Index == ItemDataGridView.Rows.Count - 1)
                    {
                        moveDownToolStripMenuItem.Visible = false;
                    }
                }
                //Determine at least one row is selected
                bool bSelected = false;
                // The menu is also cancelled if no row turns out to be selected.
                for (int i = 0; i < ItemDataGridView.Rows.Count; i++)
                {
                    if (ItemDataGridView.Rows[i].Selected)
                    {
                        bSelected = true;
                    }
                }
                if (!bSelected) e.Cancel = true;

            }
        }
        #endregion
    }
}
