/*
 * Manages the trend window's list of plotted items and the subscriptions behind them. The
 * properties dialog restyles a line, switches it between step and plain series, toggles point
 * markers and sets its axis range and anchors. Mouse selection highlights the chosen line.
 * Deleting lines removes all of their series and closes the form when none remain. Subscribing and
 * unsubscribing go through each item's server, and the update rate is negotiated with the user.
 * Zooming out sizes the time window to the plotted data. Grid rows carry a TrendValue in Tag, and
 * MainList[0] holds the chart and the LineDictionary keyed by item. When the update rate changes,
 * CheckItemsForNewUpdateRate runs first, then DeleteItems, then SubscribeItems.
 */
using CommonInterfaces.Modals;
using Debugging;
using EasyModbus;
using Nevron.Chart;
using Nevron.GraphicsCore;
using Opc.Ua;
using Resources.Modals;
using Resources.Modals.TrendOptions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Linq;

namespace Resources.Modals
{
    public partial class TrendClient : Form, System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Opens the line properties dialog for the selected row and applies only the settings that
        /// differ from the current ones, so unchanged settings are left untouched.
        /// </summary>
        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int iVal = -1;
            // The loop does not break, so when several rows are selected the highest index wins:
            // with rows 1 and 3 selected, iVal ends as 3. If no row is selected, iVal stays -1 and
            // nothing happens.
            for (int i = 0; i < ItemDataGridView.Rows.Count; i++)
            {
                if (ItemDataGridView.Rows[i].Selected)
                {
                    iVal = i;
                }
            }
            if (iVal != -1)
            {
                LineProperties LinePropertiesForm = new LineProperties();
                // The row's Tag holds the TrendValue behind the line, and the dialog is pre-filled
                // from it.
                LinePropertiesForm.LoadProperties((TrendValue)ItemDataGridView.Rows[iVal].Tag);
                if (LinePropertiesForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // A colour change is detected by comparing against the colour cell's
                    // background, which is set to the line colour just below, so the cell and the
                    // series must stay in step.
                    if (ItemDataGridView.Rows[iVal].Cells[0].Style.BackColor != LinePropertiesForm.pColor)
                    {
                        (MainList[0].LineDictionary[((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Item].m_Line as NSeries).FillStyle = new NColorFillStyle(LinePropertiesForm.pColor);
                        // Back and fore colours are set the same, so the first cell shows as a
                        // solid swatch with no readable text.
                        DataGridViewCellStyle style = new DataGridViewCellStyle();
                        style.BackColor = LinePropertiesForm.pColor;
                        style.ForeColor = LinePropertiesForm.pColor;
                        ItemDataGridView.Rows[iVal].Cells[0].Style = style;
                        (((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Line as NSeries).FillStyle = new NColorFillStyle(LinePropertiesForm.pColor);
                        (((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Line as NSeries).BorderStyle.Color = LinePropertiesForm.pColor;
                        ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.LineColor = LinePropertiesForm.pColor;
                        (((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_PointMarker as NSeries).FillStyle = new NColorFillStyle(LinePropertiesForm.pColor);
                        (((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_PointMarker as NSeries).BorderStyle.Color = LinePropertiesForm.pColor;

                        // A fresh Y scale is built in the line's colour so its axis can be matched
                        // to the line. It replaces the axis's previous scale configurator
                        // entirely.
                        NLinearScaleConfigurator YAxisScale = new NLinearScaleConfigurator();
                        YAxisScale.RulerStyle.FillStyle = new NColorFillStyle(LinePropertiesForm.pColor);
                        YAxisScale.RulerStyle.BorderStyle.Color = LinePropertiesForm.pColor;
                        // The ruler border is twice the normal line width iSize, the same width
                        // used for a highlighted line.
                        YAxisScale.RulerStyle.BorderStyle.Width = new NLength(iSize * 2);
                        YAxisScale.RulerStyle.Shape = ScaleLevelShape.StepLine;
                        YAxisScale.InnerMajorTickStyle.LineStyle.Color = LinePropertiesForm.pColor;
                        YAxisScale.OuterMajorTickStyle.LineStyle.Color = LinePropertiesForm.pColor;
                        YAxisScale.LabelStyle.TextStyle.FillStyle = new NColorFillStyle(LinePropertiesForm.pColor);
                        YAxisScale.LabelStyle.KeepInsideRuler = true;
                        // Major grid lines stay light gray on the back wall whatever the line
                        // colour is.
                        YAxisScale.MajorGridStyle.SetShowAtWall(ChartWallType.Back, true);
                        YAxisScale.MajorGridStyle.LineStyle.Color = Color.LightGray;
                        (MainList[0].LineDictionary[((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Item].m_Axis as NAxisBase).ScaleConfigurator = YAxisScale;
                    }
                    // A new update rate is applied by resubscribing, but only for an active item.
                    // An inactive item only gets the new rate recorded in iUpdateTimer.
                    if (((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Item.Properties.UpdateRate != LinePropertiesForm.pUpdateRate)
                    {
                        EItem CheckedItem = ((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Item;
                        int iTempRate = LinePropertiesForm.pUpdateRate;
                        if(CheckedItem.Active)
                        {
                            List<EItem> items = new List<EItem>() { CheckedItem };
                            // The negotiation may raise iTempRate to a server-suggested value, or
                            // empty the list if the user declines the suggestion.
                            CheckItemsForNewUpdateRate(ref items, ref iTempRate);
                            // An empty list means the user refused, so the existing subscription
                            // is not deleted.
                            if (items.Count > 0)
                            {
                                DeleteItems(items);
                                SubscribeItems(items, iTempRate);
                            }
                        }
                        // iUpdateTimer receives the rate as it stands after negotiation, not
                        // necessarily the value typed in the dialog.
                        iUpdateTimer = iTempRate;
                        if (DisplayTimer == null)
                        {
                            // The display timer is created only once, with an Infinite period, so
                            // it fires a single time after iFastestUpdateRate milliseconds unless
                            // it is changed later.
                            DisplayTimer = new System.Threading.Timer(new TimerCallback(DisplayTimer_Tick), null, iFastestUpdateRate, Timeout.Infinite);
                        }
                    }

                    // Switching to stepped builds a replacement NStepLineSeries that shares the
                    // old series' Values and XValues collections and copies its name and fill,
                    // instead of changing the existing series.
                    if (LinePropertiesForm.pStepped && !(((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Line is NStepLineSeries))
                    {
                        NLineSeriesBase lineSeries = ((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Line;
                        NStepLineSeries tempLine = new NStepLineSeries();
                        // The dictionary entry is pointed at the new series so later lookups
                        // through LineDictionary reach it.
                        MainList[0].LineDictionary[((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Item].m_Line = tempLine;
                        tempLine.Values = lineSeries.Values;
                        tempLine.XValues = lineSeries.XValues;
                        tempLine.Name = lineSeries.Name;
                        tempLine.LineSegmentShape = LineSegmentShape.Tape;
                        tempLine.LineSize = 2;
                        tempLine.DepthPercent = 50;
                        tempLine.DataLabelStyle.Visible = false;
                        tempLine.UseXValues = true;
                        // Values are formatted with one decimal place.
                        tempLine.Values.ValueFormatter = new NNumericValueFormatter("0.0");
                        tempLine.FillStyle = lineSeries.FillStyle;
                        // The border colour is taken from the copied fill, so the line keeps its
                        // colour.
                        tempLine.BorderStyle.Color = tempLine.FillStyle.GetPrimaryColor().ToColor();
                        tempLine.BorderStyle.Width = new NLength(2, NGraphicsUnit.Pixel);
                        // The new series is inserted at the row index before the old one is
                        // removed.
                        MainList[0].m_Chart.Series.Insert(iVal, tempLine);
                        MainList[0].m_Chart.Series.Remove(lineSeries);
                        // The new series is taken off the primary Y axis and attached to the old
                        // series' own vertical axis, so it keeps its per-line scale.
                        tempLine.DisplayOnAxis(StandardAxis.PrimaryY, false);
                        tempLine.DisplayOnAxis(lineSeries.VerticalAxes[0], true);
                        ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.bStepLine = true;
                    }
                    else if (!LinePropertiesForm.pStepped && ((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Line is NStepLineSeries)
                    {
                        // The reverse conversion builds a plain NLineSeries with the same data and
                        // styling. It also sets MultiLineMode.Series, and its line size is given
                        // explicitly in pixels.
                        NLineSeriesBase lineSeries = ((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Line;
                        NLineSeries tempLine = new NLineSeries();
                        tempLine.Values = lineSeries.Values;
                        tempLine.XValues = lineSeries.XValues;
                        tempLine.Name = lineSeries.Name;
                        tempLine.LineSegmentShape = LineSegmentShape.Tape;
                        tempLine.LineSize = new NLength(2, NGraphicsUnit.Pixel);
                        tempLine.DepthPercent = 50;
                        tempLine.DataLabelStyle.Visible = false;
                        tempLine.UseXValues = true;
                        tempLine.MultiLineMode = MultiLineMode.Series;
                        tempLine.Values.ValueFormatter = new NNumericValueFormatter("0.0");
                        tempLine.FillStyle = lineSeries.FillStyle;
                        tempLine.BorderStyle.Color = tempLine.FillStyle.GetPrimaryColor().ToColor();
                        tempLine.BorderStyle.Width = new NLength(2, NGraphicsUnit.Pixel);
                        MainList[0].m_Chart.Series.Insert(iVal, tempLine);
                        MainList[0].m_Chart.Series.Remove(lineSeries);
                        tempLine.DisplayOnAxis(StandardAxis.PrimaryY, false);
                        tempLine.DisplayOnAxis(lineSeries.VerticalAxes[0], true);
                        // Here the dictionary entry is updated after the chart swap rather than
                        // before it.
                        MainList[0].LineDictionary[((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Item].m_Line = tempLine;
                        ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.bStepLine = false;
                    }
                    // Point markers are shown by copying the line's current values into the marker
                    // series and hidden by clearing them. Each branch acts only when the flag
                    // actually changes, so points are not copied twice.
                    if (LinePropertiesForm.pShowPoints && !((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.bShowPoints)
                    {
                        ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.bShowPoints = true;
                        ((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_PointMarker.Values.AddRange(((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Line.Values);
                        ((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_PointMarker.XValues.AddRange(((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Line.XValues);
                    }
                    else if (!LinePropertiesForm.pShowPoints && ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.bShowPoints)
                    {
                        ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.bShowPoints = false;
                        ((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_PointMarker.Values.Clear();
                        ((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_PointMarker.XValues.Clear();
                    }
                    // Every trend in MainList is visited, but the axis view changes only on the
                    // trend whose chart matches the line's chart.
                    foreach (var _Trend in MainList)
                    {
                        if (((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Chart == _Trend.m_Chart)
                        {
                            // Autosize gives the axis an NContentAxisView fitted to the data.
                            // Otherwise a fixed NRangeAxisView from pYMin to pYMax is used, and
                            // those limits are also stored in the settings as doubles.
                            if (LinePropertiesForm.pAutosize)
                            {
                                ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.bSetAxis = false;
                                _Trend.LineDictionary[((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Item].m_Axis.View = new NContentAxisView();
                            }
                            else
                            {
                                ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.bSetAxis = true;
                                ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.iAxisMin = (double)LinePropertiesForm.pYMin;
                                ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.iAxisMax = (double)LinePropertiesForm.pYMax;
                                _Trend.LineDictionary[((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Item].m_Axis.View = new NRangeAxisView(new NRange1DD((double)LinePropertiesForm.pYMin, (double)LinePropertiesForm.pYMax), true, true);
                            }
                        }

                        // The anchor percents are compared and stored as floats. The loop may
                        // reach these lines once per trend, but after the first write the values
                        // match and nothing further changes.
                        if ((float)LinePropertiesForm.pBegin != ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.AnchorBeginPercent)
                        {
                            ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.AnchorBeginPercent = (float)LinePropertiesForm.pBegin;
                            ((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Axis.Anchor.BeginPercent = (float)LinePropertiesForm.pBegin;
                        }
                        if ((float)LinePropertiesForm.pEnd != ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.AnchorEndPercent)
                        {
                            ((TrendValue)ItemDataGridView.Rows[iVal].Tag).Settings.AnchorEndPercent = (float)LinePropertiesForm.pEnd;
                            ((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Axis.Anchor.EndPercent = (float)LinePropertiesForm.pEnd;
                        }
                    }

                    // Runs after the anchors may have moved, so overlapping axes are handled using
                    // the new positions.
                    AxisIsOverLapping();
                }
            }
        }

        /// <summary>
        /// Mouse down first records the current selection in preselectedrows. A click on an
        /// unselected cell then makes that row the only selection and doubles its line border to
        /// iSize * 2 while resetting every other line to iSize. A click on an already selected row
        /// changes nothing, and a click outside the cells clears the selection.
        /// </summary>
        private void ItemDataGridView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The cursor position is converted into the grid's client coordinates so the grid's
            // own hit test can be used.
            System.Drawing.Point pt = ItemDataGridView.PointToClient(System.Windows.Forms.Control.MousePosition); // get pt (point) from e (mouse event arguments)
            DataGridView.HitTestInfo hit = ItemDataGridView.HitTest(pt.X, pt.Y); // get the hit test object

            // The snapshot is taken before any selection change below.
            preselectedrows.Clear();
            foreach (var item in ItemDataGridView.SelectedRows)
                preselectedrows.Add((DataGridViewRow)item);

            if (hit.Type == DataGridViewHitTestType.Cell)
            {
                if (!ItemDataGridView.Rows[hit.RowIndex].Selected)
                {
                    for (int i = 0; i < ItemDataGridView.Rows.Count; i++)
                    {
                        ItemDataGridView.Rows[i].Selected = false;
                        // The width is set through the line's concrete type, either a step series
                        // or a plain line series.
                        if (((TrendValue)ItemDataGridView.Rows[i].Tag).m_Line is NStepLineSeries)
                            ((NStepLineSeries)((TrendValue)ItemDataGridView.Rows[i].Tag).m_Line).BorderStyle.Width = new NLength(iSize, NGraphicsUnit.Pixel);
                        else
                            ((NLineSeries)((TrendValue)ItemDataGridView.Rows[i].Tag).m_Line).BorderStyle.Width = new NLength(iSize, NGraphicsUnit.Pixel);
                    }
                    ItemDataGridView.Rows[hit.RowIndex].Selected = true;
                    if (((TrendValue)ItemDataGridView.Rows[hit.RowIndex].Tag).m_Line is NStepLineSeries)
                        ((NStepLineSeries)((TrendValue)ItemDataGridView.Rows[hit.RowIndex].Tag).m_Line).BorderStyle.Width = new NLength(iSize * 2, NGraphicsUnit.Pixel);
                    else
                        ((NLineSeries)((TrendValue)ItemDataGridView.Rows[hit.RowIndex].Tag).m_Line).BorderStyle.Width = new NLength(iSize * 2, NGraphicsUnit.Pixel);
                }
            }
            else
            {
                for (int i = 0; i < ItemDataGridView.Rows.Count; i++)
                {
                    ItemDataGridView.Rows[i].Selected = false;
                }
            }
        }
        /// <summary>
        /// Removes one trend line completely. It cancels the item's subscription, removes the line
        /// and its labels, X marker, bad, good and point marker series, drops the dictionary entry
        /// and removes the grid row. When the last row is gone, the form closes.
        /// </summary>
        public void DeleteLine(TrendValue Titem)
        {
            // Calls from other threads are marshalled with Invoke, which is synchronous, so the
            // caller waits until the removal is done.
            if (this.ItemDataGridView.InvokeRequired)
            {
                delvoidTrendValue del = new delvoidTrendValue(DeleteLine);
                this.ItemDataGridView.Invoke(del, new object[] { Titem });
            }
            else
            {
                NLineSeriesBase line = Titem.m_Line;
                DeleteItems(new List<EItem> { Titem.m_Item });
                MainList[0].m_Chart.Series.Remove(Titem.m_Line);
                MainList[0].m_Chart.Series.Remove(Titem.m_Labels);
                MainList[0].m_Chart.Series.Remove(Titem.m_XMarker);
                MainList[0].m_Chart.Series.Remove(Titem.m_BadMarker);
                MainList[0].m_Chart.Series.Remove(Titem.m_GoodMarker);
                MainList[0].m_Chart.Series.Remove(Titem.m_PointMarker);
                MainList[0].LineDictionary.Remove(Titem.m_Item);
                DataGridViewRow foundRow = null;
                foreach (DataGridViewRow r in ItemDataGridView.Rows)
                {
                    if (r.Tag == Titem)
                    {
                        foundRow = r;
                        break;
                    }
                }
                // A missing row is only logged, and execution continues to the removal call.
                if (foundRow == null)
                    LogTrace.WriteError("15010502 - Couldn't find the item in the lines list. This should not happen.");
                ItemDataGridView.Rows.Remove(foundRow);

                // When the last line is gone, the owner is told through delFormDeleted with this
                // form's key before the form closes.
                if (ItemDataGridView.Rows.Count == 0)
                {
                    delFormDeleted(pKey);
                    this.Close();
                }
                // Each remaining axis on every chart gets a new front-left dock anchor, replacing
                // any begin and end percents set through the properties dialog.
                foreach (var chartTrend in MainList)
                {
                    foreach (var _val in chartTrend.LineDictionary)
                    {
                        _val.Value.m_Axis.Anchor = new NDockAxisAnchor(AxisDockZone.FrontLeft, true);
                    }
                }

                // The ItemsAdded key is the item's directory path names joined with no separator:
                // a path of Server, Group, Tag gives "ServerGroupTag".
                string sItemID = "";
                foreach (BrowseObject item in Titem.m_Item.DirectoryPath)
                {
                    sItemID += item.Name;
                }
                ItemsAdded.Remove(sItemID);
                // The charts are rescaled once the line is gone.
                AutoSizeCharts();
            }
        }

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Rows are walked from the bottom up so that deleting a row does not shift the indices
            // still to be visited. The i < Count check covers the count shrinking during the loop.
            for (int i = ItemDataGridView.Rows.Count - 1; i >= 0; i--)
            {
                if (i < ItemDataGridView.Rows.Count && ItemDataGridView.Rows[i].Selected)
                {
                    DeleteLine((TrendValue)ItemDataGridView.Rows[i].Tag);
                }
            }
        }
        /// <summary>
        /// Reads the last selected row's line and truncates its lowest and highest values to int.
        /// </summary>
        private void maxValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int iVal = -1;
            for (int i = 0; i < ItemDataGridView.Rows.Count; i++)
            {
                if (ItemDataGridView.Rows[i].Selected)
                {
                    iVal = i;
                }
            }
            int min = (int)((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Line.Values.FindMinValue();
            int max = (int)((TrendValue)ItemDataGridView.Rows[iVal].Tag).m_Line.Values.FindMaxValue();
        }

        /// <summary>
        /// Subscribes every item through the first item's server, passing the rate by ref so the
        /// server can adjust it. Any item whose Subscription is still null afterwards counts as
        /// failed. A failure closes the progress bar and shows the error panel, with the Continue
        /// button visible only if some item did subscribe.
        /// </summary>
        public void SubscribeItems(List<EItem> Items, int iupdaterate)
        {
            try
            {
                // Items must be non-empty, since both the server and the later connection check
                // are taken from Items[0].
                Items[0].Server.SubscribeToItems(Items, ref iupdaterate);
                bool bGood = false;
                bool bMessage = false;
                string sItems = "";
                foreach (var item in Items)
                {
                    if (item.Subscription == null)
                    {
                        bGood = true;
                        // sItems is overwritten, not appended, so the message names only the last
                        // failed item.
                        sItems = item.UserFriendlyName;
                    }
                    else
                        bMessage = true;
                }
                if (bGood == true)
                {
                    pStartBar.SetMax();
                    // The progress form is closed only once its window handle exists, polling
                    // every 100 ms. bforceClose is set before Close is called.
                    while (!pStartBar.IsHandleCreated)
                        Thread.Sleep(100);
                    pStartBar.bforceClose = true;
                    pStartBar.Close();
                    // Clearing the reference lets the connection check below tell whether the
                    // progress bar is already closed.
                    pStartBar = null;
                    ShowMessage("OPC Expert could not subscribe to item: " + sItems, bMessage);
                }
            }
            catch (Exception ex)
            {
                // Any exception during subscription closes the progress bar the same way and shows
                // the exception text without the Continue button.
                pStartBar.SetMax();
                while (!pStartBar.IsHandleCreated)
                    Thread.Sleep(100);
                pStartBar.bforceClose = true;
                pStartBar.Close();
                pStartBar = null;
                ShowMessage("OPC Expert could not subscribe to item. Exception: " + ex.Message, false);
            }
            // Whichever branch ran, a server that is no longer connected ends with a connection
            // message, which replaces any earlier one on the panel.
            if (Items[0].Server.Connected == false)
            {
                if (pStartBar != null)
                {
                    pStartBar.SetMax();
                    while (!pStartBar.IsHandleCreated)
                        Thread.Sleep(100);
                    pStartBar.bforceClose = true;
                    pStartBar.Close();
                    pStartBar = null;
                }
                ShowMessage("The was a problem connecting to the Expert UA Server.", false);
            }
        }
        /// <summary>
        /// Marshals to the UI thread, sets the Continue button's visibility and message text, and
        /// brings the error panel to the front.
        /// </summary>
        private void ShowMessage(string sMessage, bool bContinue)
        {
            if (this.ItemDataGridView.InvokeRequired)
            {
                delvoidstringboolbool del = new delvoidstringboolbool(ShowMessage);
                this.ItemDataGridView.Invoke(del, new object[] { sMessage, bContinue });
            }
            else
            {
                btn_Continue.Visible = bContinue;
                lb_Message.Text = sMessage;
                this.ErrorPanel.BringToFront();
            }
        }
        /// <summary>
        /// Unsubscribes all items through the first item's server, passing true. Any exception is
        /// swallowed, so a failed unsubscribe is silent.
        /// </summary>
        public void UnsubscribeItems(List<EItem> Items, int iupdaterate)
        {
            try
            {
                Items[0].Server.UnSubscribeToItems(Items, true);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Unsubscribes the last selected row's item on a background thread so the UI does not
        /// block. Because IsBackground is set, the thread does not keep the process alive.
        /// </summary>
        private void unsubscribeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int Index = -1;
            for (int i = 0; i < ItemDataGridView.Rows.Count; i++)
            {
                if (ItemDataGridView.Rows[i].Selected)
                {
                    Index = i;
                }
            }
            if (Index == -1)
                return;
            var newThread = new Thread(() =>
            {
                // The row is read through the captured Index when the thread runs, not when the
                // menu item is clicked.
                UnsubscribeItem((TrendValue)ItemDataGridView.Rows[Index].Tag);
            });

            newThread.IsBackground = true;
            newThread.Start();
        }
        /// <summary>
        /// Unsubscribing is done by deleting the item itself.
        /// </summary>
        public void UnsubscribeItem(TrendValue tItem)
        {
            tItem.m_Item.Delete();
        }
        /// <summary>
        /// Negotiates one update rate for a list of items. iRate is the requested rate in
        /// milliseconds and can be changed along the way. Items whose suggested rate the user
        /// declines are removed from _Items.
        /// </summary>
        private void CheckItemsForNewUpdateRate(ref List<EItem> _Items, ref int iRate)
        {
            #region Check Update Rate

            //Check the update rate of the unknown item.
            List<EItem> RemoveItems = new List<EItem>();
            // The loop runs over a copy made with ToList, so removing from _Items inside it does
            // not disturb the enumeration.
            foreach (var item in _Items.ToList())
            {
                string sServer = item.Server.UserFriendlyName;
                // iOriginalRate starts as the requested rate. A false result from CheckUpdateRate
                // means the server did not accept the rate, and the server's alternative is read
                // back through the ref argument.
                int iOriginalRate = iRate;
                bool bUpdateRateOK = false;
                if (!item.Server.CheckUpdateRate(ref iOriginalRate))
                {
                    #region Virutal Item

                    //Check Virtual Item
                    if (item is EVirtualItem)
                    {
                        foreach (EItem eitem in ((EVirtualItem)item).InputItems)
                        {
                            if (eitem.Server.MaxUpdateRate > iOriginalRate)
                            {
                                sServer = eitem.Server.UserFriendlyName;
                            }
                            if (!eitem.Server.CheckUpdateRate(ref iOriginalRate))
                            {
                                bUpdateRateOK = true;
                            }
                        }
                        if (((EVirtualItem)item).DestinationItem != null)
                        {
                            if (((EVirtualItem)item).DestinationItem != null)
                            {
                                if (((EVirtualItem)item).DestinationItem.Server.MaxUpdateRate > iRate)
                                {
                                    sServer = ((EVirtualItem)item).DestinationItem.Server.UserFriendlyName;
                                }
                                if (!((EVirtualItem)item).DestinationItem.Server.CheckUpdateRate(ref iOriginalRate))
                                {
                                    bUpdateRateOK = true;
                                }
                            }
                        }
                    }
                    else
                        bUpdateRateOK = true;
                    // Yes adopts the suggested rate for this and later items, and No drops the
                    // item. For example, a 50 ms request answered with 100 ms quotes both numbers,
                    // and Yes sets iRate to 100. A virtual item whose servers all pass the
                    // follow-up checks takes iOriginalRate without asking.
                    if (bUpdateRateOK)
                    {
                        string sString = "";
                        // The singular form is used only for a rate of exactly 1.
                        if (iRate != 1)
                            sString = " milliseconds";
                        else
                            sString = " millisecond";
                        string sMessage = "You requested an update rate of " + iRate.ToString() + sString + ". However, \"" + sServer + "\" does not support this update rate.";
                        sMessage += Environment.NewLine + Environment.NewLine;
                        sMessage += "Instead, this OPC server is suggesting an update rate of " + iOriginalRate.ToString() + " milliseconds.";
                        sMessage += Environment.NewLine + Environment.NewLine;
                        sMessage += "Should OPC Expert subscribe at the update rate of " + iOriginalRate.ToString() + " milliseconds?";
                        if (CustomMessageBox.CustomShowDialog(sMessage, "Attention!", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, null, null, 340) == DialogResult.Yes)
                        {
                            iRate = iOriginalRate;
                        }
                        else
                        {
                            _Items.Remove(item);
                        }
                    }
                    else
                    {
                        iRate = iOriginalRate;
                    }
                    #endregion
                }
            }

            #endregion
        }

        private void autoSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AutoSizeCharts();
        }

        /// <summary>
        /// Each tick moves the displayed time window forward.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            SlideWindow();
        }
        /// <summary>
        /// Sizes the time window to span all plotted data. The earliest first X value and the
        /// latest last X value are taken across every line of every chart, with X values held as
        /// OLE Automation dates. A default DateTime means "not yet set".
        /// </summary>
        private void ZoomFullyOut()
        {
            DateTime dtStartTime = new DateTime();
            DateTime dtEndTime = new DateTime();
            TimeSpan tsWindowLength;
            foreach (var chartTrend in MainList)
            {
                List<TrendValue> _Trends = chartTrend.LineDictionary.Values.ToList();
                _Trends.Reverse();
                if (_Trends != null)
                {
                    for (int i = 0; i < _Trends.Count; i++)
                    {
                        if (_Trends[i].m_Line.XValues.Count > 0)
                        {
                            // Each X value is parsed back from its string form to a double and
                            // converted from an OA date. This assumes index 0 holds each line's
                            // earliest time and the last index its latest.
                            DateTime dtTempStart = DateTime.FromOADate(Double.Parse(_Trends[i].m_Line.XValues[0].ToString()));
                            DateTime dtTempEnd = DateTime.FromOADate(Double.Parse(_Trends[i].m_Line.XValues[_Trends[i].m_Line.XValues.Count - 1].ToString()));
                            if (dtStartTime == new DateTime())
                                dtStartTime = dtTempStart;
                            else if (dtTempStart < dtStartTime)
                                dtStartTime = dtTempStart;
                            if (dtEndTime == new DateTime())
                                dtEndTime = dtTempEnd;
                            else if (dtTempEnd > dtEndTime)
                                dtEndTime = dtTempEnd;
                        }
                    }
                }
            }
            // With no data at all, the window is the 30 seconds ending now. With a single instant,
            // the start is pulled back 5 seconds, so one point at time t gives a window from t
            // minus 5 s to t.
            if (dtEndTime == new DateTime())
            {
                dtEndTime = DateTime.Now;
                dtStartTime = dtEndTime.AddSeconds(-30);
            }
            else if (dtEndTime == dtStartTime)
                dtStartTime = dtStartTime.AddSeconds(-5);
            tsWindowLength = dtEndTime - dtStartTime;
            // A negative span leaves the window unchanged.
            if (tsWindowLength.Ticks < 0)
            {
                return;
            }
            // The length is passed in ticks of 100 ns each, so a 30 second window is 300,000,000
            // ticks.
            SetWindowLength(tsWindowLength.Ticks);
        }

    }
}
