using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using CommonInterfaces.Modals;
using Debugging;
using Nevron.Chart;
using Nevron.Chart.WinForm;
using Nevron.Chart.Windows;

namespace Resources.Modals
{
    /// <summary>
    /// The core of the trend window: its constructor, adding items, reading history for a time
    /// window, the handlers of its menus, buttons and text boxes, and its XML persistence (the
    /// trend lines with their settings).
    /// </summary>
    [XmlRoot(ElementName = "TrendClient")]
    public partial class TrendClient
    {
        #region Constructor

        public TrendClient()
        {
            InitializeComponent();
            m_DataZoomTool = new NDataZoomTool();
            m_DataZoomTool.BeginDrag += m_DataZoomTool_BeginDrag;
            m_DataZoomTool.EndDrag += m_DataZoomTool_EndDrag;
            m_AxisScrollTool = new NAxisScrollTool();
            SetCursorToDefault();
            LastSize = nChartControl1.Size;
            m_WindowLength = new TimeSpan(0, 10, 0).Ticks;
            ReadTimer = new System.Threading.Timer(RequestDataTimer, null, Timeout.Infinite, Timeout.Infinite);
            TrendPanel.BringToFront();
        }

        #endregion

        #region Items and history

        /// <summary>
        /// Adds the item at this computer, server and item path as a new line in the first chart.
        /// </summary>
        public void AddItem(string sComputer, string sServer, string sItemPath)
        {
            UAServer server;
            UAItem item;
            GetUniqueID(sComputer, sServer, sItemPath, out server, out item);
            if (item == null)
                return;
            if (!InputItems.ContainsKey(item.BrowsePath))
                InputItems.Add(item.BrowsePath, item);
            NCartesianChart chart = MainList.Count > 0 ? MainList[0].m_Chart as NCartesianChart : null;
            AddLine(item, chart, null);
        }

        /// <summary>
        /// Reads the raw history of every line between start and end from its UA server and plots
        /// it; with bStartLive the live updates start afterwards.
        /// </summary>
        private void CheckforHistory(DateTime start, DateTime end, bool bStartLive)
        {
            bFoundHistoricalData = false;
            try
            {
                Dictionary<EServer, List<EItem>> sorted = new Dictionary<EServer, List<EItem>>();
                lock (RequestDataTimerLock)
                {
                    foreach (KeyValuePair<string, TrendValue> kvp in ItemsAdded)
                    {
                        EItem pItem = kvp.Value.m_Item;
                        if (!sorted.ContainsKey(pItem.Server))
                            sorted.Add(pItem.Server, new List<EItem>());
                        sorted[pItem.Server].Add(pItem);
                    }
                }
                foreach (KeyValuePair<EServer, List<EItem>> pair in sorted)
                {
                    UAServer server = pair.Key as UAServer;
                    if (server == null)
                        continue;
                    DateTime from = start.ToUniversalTime();
                    bool bFoundMore;
                    do
                    {
                        bFoundMore = false;
                        var details = new Opc.Ua.ReadRawModifiedDetails()
                        {
                            ReturnBounds = false,
                            IsReadModified = false,
                            StartTime = from,
                            EndTime = end.ToUniversalTime(),
                            NumValuesPerNode = 1000
                        };
                        List<HistoricalValues> results = null;
                        try
                        {
                            results = server.HistoryRead(pair.Value, details);
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("22032202 - Reading the trend history from " + server.UserFriendlyName + " failed. Exception: " + ex.Message);
                        }
                        if (results == null)
                            break;
                        foreach (HistoricalValues values in results)
                        {
                            TrendValue trend = values.Item.Tag as TrendValue;
                            if (trend == null || values.Updates == null || values.Updates.Count == 0)
                                continue;
                            bFoundHistoricalData = true;
                            DateTime last = (values.Updates.Last() as ItemContainer)?.SourceTimeStamp ?? end.ToUniversalTime();
                            if (values.Updates.Count >= details.NumValuesPerNode && last < details.EndTime)
                            {
                                from = last.AddTicks(1);
                                bFoundMore = true;
                            }
                            foreach (ItemContainer update in values.Updates)
                                trend.liveupdates.Enqueue(update);
                            LineUpdateValue(trend);
                        }
                    } while (bFoundMore);
                }
                SetWindow(start, end);
                if (bStartLive)
                {
                    bLive = true;
                    PollStartTime = end;
                    ReadTimer?.Change(iUpdateTimer, Timeout.Infinite);
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("22032203 - There was an exception reading the trend history. Exception: " + ex.Message);
            }
            finally
            {
                // The zoom shows pProgressBar on its own thread while the history is read.
                if (pProgressBar != null && pProgressBar.IsHandleCreated)
                {
                    pProgressBar.bforceClose = true;
                    pProgressBar.StopProgressBar();
                }
            }
            if (!bFoundHistoricalData)
                ShowMessage("No historical data was found between " + start + " and " + end + ".", true);
        }

        /// <summary>
        /// Drops the points before the window start when "Remove data past start time" is ticked.
        /// </summary>
        private void RemoveExtraData()
        {
            if (MainList.Count == 0 || m_StartTime == new DateTime())
                return;
            bool bRemove = false;
            MethodInvoker check = () => bRemove = cb_RemoveRealTimeValues.Checked;
            if (cb_RemoveRealTimeValues.InvokeRequired)
                cb_RemoveRealTimeValues.Invoke(check);
            else
                check();
            if (!bRemove)
                return;
            double start = m_StartTime.ToOADate();
            foreach (ChartTrend chart in MainList)
            {
                foreach (TrendValue trend in chart.LineDictionary.Values)
                {
                    lock (trend.olock)
                    {
                        // The last point before the start stays, so the line still enters the window.
                        while (trend.m_Line.XValues.Count > 1 && Convert.ToDouble(trend.m_Line.XValues[1]) < start)
                        {
                            trend.m_Line.XValues.RemoveAt(0);
                            trend.m_Line.Values.RemoveAt(0);
                        }
                    }
                }
            }
        }

        #endregion

        #region Progress and state

        /// <summary>
        /// Shows the progress bar on the calling (background) thread with an optional status
        /// text; it blocks until the bar is closed.
        /// </summary>
        private void ShowProgress(CustomProgressBar pBar, string sStatus)
        {
            if (pBar == null)
                return;
            try
            {
                if (sStatus != null)
                    pBar.StatusText = sStatus;
                pBar.ShowDialog();
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("22032206 - The trend progress bar could not be shown. Exception: " + ex.Message);
            }
        }

        private void ShowStartProgress(CustomProgressBar pBar)
        {
            ShowProgress(pBar, null);
        }

        /// <summary>
        /// Enables or disables the window's controls while trending starts or stops.
        /// </summary>
        private void SetEnabled(bool bEnabled)
        {
            if (menuStrip1.InvokeRequired)
            {
                menuStrip1.Invoke(new delvoidbool(SetEnabled), bEnabled);
                return;
            }
            menuStrip1.Enabled = bEnabled;
            ItemDataGridView.Enabled = bEnabled;
            btn_ZoomIN.Enabled = bEnabled;
            btn_ZoomOUT.Enabled = bEnabled;
            tb_WindowTime.Enabled = bEnabled;
        }

        /// <summary>
        /// Redraws every line with the updates that arrived since the last tick, then re-arms
        /// itself at the fastest update rate while updates are live.
        /// </summary>
        private void DisplayTimer_Tick(object state)
        {
            try
            {
                foreach (KeyValuePair<string, TrendValue> kvp in ItemsAdded.ToList())
                    LineUpdateValue(kvp.Value);
                if (nChartControl1.InvokeRequired)
                    nChartControl1.BeginInvoke(new delvoidvoid(SlideWindow));
                else
                    SlideWindow();
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("22032204 - There was an exception updating the trend display. Exception: " + ex.Message);
            }
            if (bLive)
                DisplayTimer?.Change(iFastestUpdateRate, Timeout.Infinite);
        }

        #endregion

        #region Line order

        /// <summary>
        /// Puts the lines of the first chart in the order of the grid rows and lays the axes out
        /// again.
        /// </summary>
        private void ReOrderListView()
        {
            if (MainList.Count == 0)
                return;
            Dictionary<EItem, TrendValue> ordered = new Dictionary<EItem, TrendValue>();
            foreach (DataGridViewRow row in ItemDataGridView.Rows)
            {
                TrendValue trend = row.Tag as TrendValue;
                if (trend != null && MainList[0].LineDictionary.ContainsKey(trend.m_Item))
                    ordered[trend.m_Item] = trend;
            }
            foreach (var kvp in MainList[0].LineDictionary)
                if (!ordered.ContainsKey(kvp.Key))
                    ordered.Add(kvp.Key, kvp.Value);
            MainList[0].LineDictionary = ordered;
            AutoSizeCharts();
            nChartControl1.Refresh();
        }

        private void MoveSelectedRow(int iDirection)
        {
            if (ItemDataGridView.SelectedRows.Count != 1)
                return;
            DataGridViewRow row = ItemDataGridView.SelectedRows[0];
            int index = row.Index + iDirection;
            if (index < 0 || index >= ItemDataGridView.Rows.Count)
                return;
            ItemDataGridView.Rows.Remove(row);
            ItemDataGridView.Rows.Insert(index, row);
            row.Selected = true;
            ReOrderListView();
        }

        /// <summary>
        /// Shows the selected lines on the vertical axis of the first of them.
        /// </summary>
        private void MergeLines(List<TrendValue> trends)
        {
            if (trends.Count < 2)
                return;
            NAxis axis = trends[0].m_Axis;
            foreach (TrendValue trend in trends.Skip(1))
            {
                foreach (NSeries series in new NSeries[] { trend.m_Line, trend.m_Labels, trend.m_XMarker, trend.m_BadMarker, trend.m_GoodMarker, trend.m_PointMarker })
                {
                    if (series == null)
                        continue;
                    series.DisplayOnAxis(trend.m_Axis.AxisId, false);
                    series.DisplayOnAxis(axis.AxisId, true);
                }
                trend.m_Axis.Visible = false;
                trend.m_Axis = axis;
            }
            nChartControl1.Refresh();
        }

        private List<TrendValue> SelectedTrends()
        {
            return ItemDataGridView.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(r => r.Tag as TrendValue).Where(t => t != null).ToList();
        }

        #endregion

        #region Event handlers

        private void Trend_Shown(object sender, EventArgs e)
        {
            LastSize = nChartControl1.Size;
        }

        private void Trend_LocationChanged(object sender, EventArgs e)
        {
            foreach (TrendValue trend in ItemsAdded.Values)
            {
                trend.Settings.FormLocationX = Location.X;
                trend.Settings.FormLocationY = Location.Y;
            }
        }

        private void btn_Exit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btn_Continue_Click(object sender, EventArgs e)
        {
            TrendPanel.BringToFront();
        }

        private void btn_ZoomIN_Click(object sender, EventArgs e)
        {
            SetWindowLength(Math.Max(m_WindowLength / 2, TimeSpan.TicksPerSecond));
        }

        private void btn_ZoomOUT_Click(object sender, EventArgs e)
        {
            SetWindowLength(m_WindowLength * 2);
        }

        private void zoomOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ZoomFullyOut();
        }

        private void autoScaleAxisToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AutoSizeCharts();
            nChartControl1.Refresh();
        }

        private void liveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (bLive)
            {
                StopTrending();
                bLive = false;
                liveToolStripMenuItem.Text = "Start Updates";
            }
            else
                StartTrending();
        }

        private void requestNewDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bUserRequestNewData = true;
            DateTime start = m_StartTime == new DateTime() ? DateTime.Now.Subtract(new TimeSpan(m_WindowLength)) : m_StartTime;
            DateTime end = m_EndTime == new DateTime() ? DateTime.Now : m_EndTime;
            Thread thread = new Thread(() => CheckforHistory(start, end, false)) { IsBackground = true };
            thread.Start();
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            editToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// File - Save: writes the trend lines and their settings to an XML file.
        /// </summary>
        private void toolStripMenuItem1_Click_1(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Trend files (*.xml)|*.xml", FileName = Text + ".xml" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    using (XmlWriter writer = XmlWriter.Create(dialog.FileName, new XmlWriterSettings { Indent = true }))
                        new XmlSerializer(typeof(TrendClient)).Serialize(writer, this);
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("22032205 - The trend could not be saved. Exception: " + ex.Message);
                    CustomMessageBox.CustomShowDialog("The trend could not be saved: " + ex.Message);
                }
            }
        }

        private void MergeMenuItem_Click(object sender, EventArgs e)
        {
            MergeLines(SelectedTrends());
        }

        private void mergeAxisWithAboveTrendToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ItemDataGridView.SelectedRows.Count != 1 || ItemDataGridView.SelectedRows[0].Index == 0)
                return;
            int index = ItemDataGridView.SelectedRows[0].Index;
            MergeLines(new List<TrendValue> { ItemDataGridView.Rows[index - 1].Tag as TrendValue, ItemDataGridView.Rows[index].Tag as TrendValue }.Where(t => t != null).ToList());
        }

        private void moveUpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MoveSelectedRow(-1);
        }

        private void moveDownToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MoveSelectedRow(1);
        }

        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            ReSizeListViewPanel();
        }

        /// <summary>
        /// A window length typed in full (hh:mm:ss.fff) is applied at once.
        /// </summary>
        private void tb_WindowTime_TextChanged(object sender, EventArgs e)
        {
            if (tb_WindowTime.Focused && boxNumberRegex.IsMatch(tb_WindowTime.Text))
                tb_WindowTime_Leave(sender, e);
        }

        private void tb_WindowTime_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                tb_WindowTime_Leave(sender, e);
        }

        private void ItemDataGridView_CellLeave(object sender, DataGridViewCellEventArgs e)
        {
            ItemDataGridView.EndEdit();
        }

        #endregion

        #region XML

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the saved lines (TrendValue elements) and adds each one with its settings;
        /// LoadConfigStart then restores their time window.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;
            reader.ReadStartElement();
            reader.MoveToContent();
            XmlSerializer serializer = new XmlSerializer(typeof(TrendValue));
            while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "TrendValue")
            {
                TrendValue saved = serializer.Deserialize(reader.ReadSubtree()) as TrendValue;
                reader.Skip();
                if (saved == null)
                    continue;
                UAServer server;
                UAItem item;
                GetUniqueID(saved._Computer, saved._Server, saved._ItemPath, out server, out item);
                if (item == null)
                    continue;
                if (!string.IsNullOrEmpty(saved.Settings.FormName))
                    Text = saved.Settings.FormName;
                if (!InputItems.ContainsKey(item.BrowsePath))
                    InputItems.Add(item.BrowsePath, item);
                AddLine(item, MainList.Count > 0 ? MainList[0].m_Chart as NCartesianChart : null, saved);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TrendValue));
            foreach (TrendValue value in (MainList.Count > 0 ? Save() : new List<TrendValue>()))
                serializer.Serialize(writer, value);
        }

        #endregion
    }
}
