/*
 * Manages the grid of trended items beside the chart: deleting lines, recoloring them, applying
 * the line properties dialog, choosing which context-menu entries appear, highlighting the
 * selected line, changing subscriptions and update rates, and preparing a historical-data request.
 * Each grid row's Tag holds the TrendValue that ties the row to its chart series, its Y axis, its
 * settings and its subscribed EItem. Most edits work on MainList[0]'s chart and its
 * LineDictionary, which is keyed by EItem. The mouse-down handler snapshots the selected rows into
 * preselectedrows before the grid changes the selection, and the selection-changed handler then
 * uses that snapshot. DeleteLine re-invokes itself on the grid's thread, so background code can
 * call it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Threading;
using System.Data.OleDb;
using System.Xml.Linq;

using CommonInterfaces.Modals;

using Debugging;

using Opc.Ua;
using Opc.Ua.Client;

using Nevron.Chart;
using Nevron.Chart.WinForm;
using Nevron.Collections;
using Nevron.Data;
using Nevron.Dom;
using Nevron.GraphicsCore;
using Nevron.System;

using Resources;
using Resources.XMLFileTables;

using SnapshotTab;
using Debugging.Logging;

namespace OPCExpert
{
    public partial class TrendClient : Form, IXmlSerializable
    {
        /// <summary>
        /// Removes one trended item completely: its subscription, its six chart series, its
        /// LineDictionary entry and its grid row. It closes the form when no rows remain, re-docks
        /// the remaining axes, drops the item's ItemsAdded entry and resizes the charts.
        /// </summary>
        public void DeleteLine(TrendValue Titem)
        {
            // When called from a worker thread, the same method is queued synchronously on the
            // grid's UI thread, and the else branch then runs there.
            if (ItemDataGridView.InvokeRequired)
            {
                delvoidTrendValue d = new delvoidTrendValue(DeleteLine);
                ItemDataGridView.Invoke(d, new object[] { Titem });
            }
            else {

                NLineSeriesBase line =  Titem.m_Line;
                // Passes the item to DeleteItems as a one-element list; the properties handler
                // uses the same call before it resubscribes at a new rate.
                DeleteItems(new List<EItem>() { Titem.m_Item });
                // The line and its five companion series (labels, X marker, bad, good and point
                // markers) are removed only from the first chart in MainList.
                MainList[0].m_Chart.Series.Remove(Titem.m_Line);
                MainList[0].m_Chart.Series.Remove(Titem.m_Labels);
                MainList[0].m_Chart.Series.Remove(Titem.m_XMarker);
                MainList[0].m_Chart.Series.Remove(Titem.m_BadMarker);
                MainList[0].m_Chart.Series.Remove(Titem.m_GoodMarker);
                MainList[0].m_Chart.Series.Remove(Titem.m_PointMarker);
                MainList[0].LineDictionary.Remove(Titem.m_Item);
                DataGridViewRow selectedrow = null;
                // The row is found by reference equality between its Tag and the TrendValue passed
                // in.
                foreach (DataGridViewRow row in ItemDataGridView.Rows)
                {
                    if (row.Tag == Titem)
                    {
                        selectedrow = row;
                        break;
                    }
                }
                if (selectedrow == null) LogTrace.WriteError("15010502 - Couldn't find the item in the lines list. This should not happen.");
                ItemDataGridView.Rows.Remove(selectedrow);
                // Removing the last row tells the owner through delFormDeleted with this form's
                // pKey and closes the form; the statements below still run after Close returns.
                if (ItemDataGridView.Rows.Count == 0)
                {
                    delFormDeleted(pKey);
                    this.Close();
                }
                // Gives every remaining axis in every trend a new front-left dock anchor. This
                // replaces the previous anchor objects, including any begin/end percentages that
                // the properties dialog set on them.
                foreach (var m in MainList)
                {
                    foreach (KeyValuePair<EItem, TrendValue> kvp in m.LineDictionary)
                    {
                        kvp.Value.m_Axis.Anchor = new NDockAxisAnchor(AxisDockZone.FrontLeft, true);
                    }
                }
                // Rebuilds the ItemsAdded key by joining the Name of each BrowseObject in the
                // item's directory path with no separator; for example, names "Area", "Pump" and
                // "Speed" give "AreaPumpSpeed".
                string namethatkey = "";
                foreach(BrowseObject bo in Titem.m_Item.DirectoryPath)
                {
                    namethatkey += bo.Name;
                }
                ItemsAdded.Remove(namethatkey);
                AutoSizeCharts();
            }
        }

        /// <summary>
        /// Any row that was selected when the mouse went down and is still selected after the grid
        /// changes the selection is deselected here, using the snapshot taken in
        /// ItemDataGridView_MouseDown.
        /// </summary>
        private void ItemDataGridView_SelectionChanged(object sender, EventArgs e)
        {
            foreach(DataGridViewRow row in ItemDataGridView.SelectedRows)
            {
                if (preselectedrows.Contains(row) && row.Selected) row.Selected = false;
            }
        }

        /// <summary>
        /// Column 0 is the color swatch column, and a RowIndex of -1 means a header click, so only
        /// body cells in that column open the color picker.
        /// </summary>
        private void ItemDataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0 && e.RowIndex >= 0)
            {
                ColorDialog FDialog = new ColorDialog();
                if (FDialog.ShowDialog() == DialogResult.OK)
                {
                    // Back and fore colors are set the same so the swatch cell shows as one solid
                    // color.
                    DataGridViewCellStyle st = new DataGridViewCellStyle();
                    st.BackColor = FDialog.Color;
                    st.ForeColor = FDialog.Color;

                    // This gray is used only for the back-wall grid lines; the ruler, ticks and
                    // labels take the picked color.
                    Color axiscolor = Color.LightGray;

                    ItemDataGridView.Rows[e.RowIndex].Cells[0].Style = st;
                    ((TrendValue)ItemDataGridView.Rows[e.RowIndex].Tag).m_Line.FillStyle = new NColorFillStyle(FDialog.Color);

                    ((TrendValue)ItemDataGridView.Rows[e.RowIndex].Tag).m_Line.BorderStyle.Color = FDialog.Color;
                    ((TrendValue)ItemDataGridView.Rows[e.RowIndex].Tag).Settings.LineColor = FDialog.Color;

                    // Builds a new scale configurator rather than editing the existing one, so the
                    // whole Y-axis style is replaced; the ruler bar border is twice iSize wide.
                    NLinearScaleConfigurator LinearScaleConfigurator1 = new NLinearScaleConfigurator();
                    LinearScaleConfigurator1.RulerStyle.FillStyle = new NColorFillStyle(FDialog.Color);
                    LinearScaleConfigurator1.RulerStyle.BorderStyle.Color = FDialog.Color;
                    LinearScaleConfigurator1.RulerStyle.BorderStyle.Width = new NLength(iSize * 2);
                    LinearScaleConfigurator1.RulerStyle.Shape = ScaleLevelShape.Bar;
                    LinearScaleConfigurator1.InnerMajorTickStyle.LineStyle.Color = FDialog.Color;
                    LinearScaleConfigurator1.OuterMajorTickStyle.LineStyle.Color = FDialog.Color;
                    LinearScaleConfigurator1.LabelStyle.TextStyle.FillStyle = new NColorFillStyle(FDialog.Color);
                    LinearScaleConfigurator1.LabelStyle.KeepInsideRuler = true;
                    LinearScaleConfigurator1.MajorGridStyle.SetShowAtWall(ChartWallType.Back, true);
                    LinearScaleConfigurator1.MajorGridStyle.LineStyle.Color = axiscolor;

                    // Looks up the row's TrendValue through MainList[0].LineDictionary by its
                    // EItem and assigns the new configurator to that line's axis.
                    MainList[0].LineDictionary[((TrendValue)ItemDataGridView.Rows[e.RowIndex].Tag).m_Item].m_Axis.ScaleConfigurator = LinearScaleConfigurator1;
                }
            }
        }

        /// <summary>
        /// Cancels the menu when nothing is selected. With several rows selected, only Merge is
        /// offered. With one row, delete, properties, min/max and move are offered, but move up and
        /// merge-with-above are hidden on the first row and move down on the last.
        /// </summary>
        private void cms_RightClick_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(ItemDataGridView.SelectedRows.Count == 0)
            {
                e.Cancel = true;
            }
            else
            {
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
                    if(ItemDataGridView.SelectedRows[0].Index == 0)
                    {
                        moveUpToolStripMenuItem.Visible = false;
                        mergeAxisWithAboveTrendToolStripMenuItem.Visible = false;
                    }
                    else
                    {
                        mergeAxisWithAboveTrendToolStripMenuItem.Visible = true;
                    }
                    if(ItemDataGridView.SelectedRows[0].Index == ItemDataGridView.Rows.Count-1)
                    {
                        moveDownToolStripMenuItem.Visible = false;
                    }
                }

                // Scans every row a second time and cancels the menu if none is marked Selected.
                bool blnselect = false;
                for (int i = 0; i < ItemDataGridView.Rows.Count; i++)
                {
                    if (ItemDataGridView.Rows[i].Selected) {
                        blnselect = true;
                    }
                }
                if (!blnselect) e.Cancel = true;
            }
        }

        /// <summary>
        /// When several rows are selected, the row with the highest index is used, because each
        /// selected row overwrites iIndex. Every region below compares the dialog's result with the
        /// current state and changes only what differs.
        /// </summary>
        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int iIndex = -1; for (int i = 0; i < ItemDataGridView.Rows.Count; i++) { if (ItemDataGridView.Rows[i].Selected) iIndex = i; }
            if (iIndex == -1) return;
            LineProperties pLine = new LineProperties();
            pLine.LoadProperties((TrendValue)ItemDataGridView.Rows[iIndex].Tag);
            if (pLine.ShowDialog() == DialogResult.OK)
            {
                #region Check for changed color

                // The swatch cell's BackColor is the reference for the current color, so this
                // region runs only when the dialog returns a different color. It then recolors the
                // line fill, line border, saved settings, point markers and axis scale.
                if (ItemDataGridView.Rows[iIndex].Cells[0].Style.BackColor != pLine.pColor)
                {
                    MainList[0].LineDictionary[((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Item].m_Line.FillStyle = new NColorFillStyle(pLine.pColor);
                    DataGridViewCellStyle st = new DataGridViewCellStyle();
                    st.BackColor = pLine.pColor;
                    st.ForeColor = pLine.pColor;
                    ItemDataGridView.Rows[iIndex].Cells[0].Style = st;
                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Line.FillStyle = new NColorFillStyle(pLine.pColor);

                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Line.BorderStyle.Color = pLine.pColor;
                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.LineColor = pLine.pColor;
                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_PointMarker.FillStyle = new NColorFillStyle(pLine.pColor);
                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_PointMarker.BorderStyle.Color = pLine.pColor;

                    // Same axis styling as in the swatch click handler, with LightGray grid lines.
                    NLinearScaleConfigurator LinearScaleConfigurator1 = new NLinearScaleConfigurator();
                    LinearScaleConfigurator1.RulerStyle.FillStyle = new NColorFillStyle(pLine.pColor);
                    LinearScaleConfigurator1.RulerStyle.BorderStyle.Color = pLine.pColor;
                    LinearScaleConfigurator1.RulerStyle.BorderStyle.Width = new NLength(iSize * 2);
                    LinearScaleConfigurator1.RulerStyle.Shape = ScaleLevelShape.Bar;
                    LinearScaleConfigurator1.InnerMajorTickStyle.LineStyle.Color = pLine.pColor;
                    LinearScaleConfigurator1.OuterMajorTickStyle.LineStyle.Color = pLine.pColor;
                    LinearScaleConfigurator1.LabelStyle.TextStyle.FillStyle = new NColorFillStyle(pLine.pColor);
                    LinearScaleConfigurator1.LabelStyle.KeepInsideRuler = true;
                    LinearScaleConfigurator1.MajorGridStyle.SetShowAtWall(ChartWallType.Back, true);
                    LinearScaleConfigurator1.MajorGridStyle.LineStyle.Color = Color.LightGray;

                    MainList[0].LineDictionary[((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Item].m_Axis.ScaleConfigurator = LinearScaleConfigurator1;
                }

                #endregion

                #region Check for changed Update Rate
                // Runs only when the requested update rate differs from the item's current one.
                if (((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Item.Properties.UpdateRate != pLine.pUpdateRate)
                {
                    EItem tItem = ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Item;
                    int pUpdaterate = pLine.pUpdateRate;
                    // Only an active item is resubscribed. CheckItemsForNewUpdateRate may raise
                    // the rate or drop the item after asking the user, so the list is checked for
                    // emptiness before the item is deleted and subscribed again at the agreed
                    // rate.
                    if (tItem.Active)
                    {
                        List<EItem> TempList = new List<EItem>() { tItem };
                        CheckItemsForNewUpdateRate(ref TempList, ref pUpdaterate);
                        if (TempList.Count > 0)
                        {
                            DeleteItems(TempList);
                            SubscribeItems(TempList, pUpdaterate);
                        }
                    }

                    // iUpdateTimer takes the possibly adjusted rate even when the item is inactive
                    // or was dropped from the list.
                    iUpdateTimer = pUpdaterate;
                    // The display timer is created only once. With a Timeout.Infinite period it
                    // fires a single time after iFastestUpdateRate milliseconds and does not
                    // repeat on its own.
                    if (DisplayTimer == null)
                    {
                        DisplayTimer = new System.Threading.Timer(DisplayTimer_Tick, null, iFastestUpdateRate, System.Threading.Timeout.Infinite);
                    }
                }
                #endregion

                #region Check for Stepped Line Changed

                // A series cannot change between plain and stepped in place, so a new series of
                // the other type is built. Values, X values, name and fill are copied into it, it
                // is inserted at the row's index, the old series is removed, and the new one is
                // moved off the primary Y axis onto the old series' first vertical axis.
                if (pLine.pStepped && !(((TrendValue)(ItemDataGridView.Rows[iIndex].Tag)).m_Line is NStepLineSeries))
                {
                    NLineSeriesBase Old = ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Line;
                    NStepLineSeries NewStep = new NStepLineSeries();
                    MainList[0].LineDictionary[((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Item].m_Line = NewStep;
                    
                    NewStep.Values = Old.Values;
                    NewStep.XValues = Old.XValues;
                    NewStep.Name = Old.Name;
                    NewStep.LineSegmentShape = LineSegmentShape.Tape;
                    NewStep.LineSize = 2;
                    NewStep.DepthPercent = 50;
                    NewStep.DataLabelStyle.Visible = false;
                    NewStep.UseXValues = true;
                    NewStep.Values.ValueFormatter = new NNumericValueFormatter("0.0");
                    NewStep.FillStyle = Old.FillStyle;
                    // The border color is taken from the copied fill's primary color, so the
                    // outline matches the line color.
                    NewStep.BorderStyle.Color = NewStep.FillStyle.GetPrimaryColor().ToColor();
                    NewStep.BorderStyle.Width = new NLength(2, NGraphicsUnit.Pixel);

                    MainList[0].m_Chart.Series.Insert(iIndex, NewStep);
                    MainList[0].m_Chart.Series.Remove(Old);
                    NewStep.DisplayOnAxis(StandardAxis.PrimaryY, false);
                    NewStep.DisplayOnAxis(Old.VerticalAxes[0], true);
                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.bStepLine = true;
                }
                else if (!pLine.pStepped && ((TrendValue)(ItemDataGridView.Rows[iIndex].Tag)).m_Line is NStepLineSeries)
                {
                    NLineSeriesBase Old = ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Line;
                    NLineSeries NewStep = new NLineSeries();
                    NewStep.Values = Old.Values;
                    NewStep.XValues = Old.XValues;
                    NewStep.Name = Old.Name;
                    NewStep.LineSegmentShape = LineSegmentShape.Tape;
                    NewStep.LineSize = new NLength(2, NGraphicsUnit.Pixel);
                    NewStep.DepthPercent = 50;
                    NewStep.DataLabelStyle.Visible = false;
                    NewStep.UseXValues = true;
                    NewStep.MultiLineMode = MultiLineMode.Series;
                    NewStep.Values.ValueFormatter = new NNumericValueFormatter("0.0");
                    NewStep.FillStyle = Old.FillStyle;
                    NewStep.BorderStyle.Color = NewStep.FillStyle.GetPrimaryColor().ToColor();
                    NewStep.BorderStyle.Width = new NLength(2, NGraphicsUnit.Pixel);

                    MainList[0].m_Chart.Series.Insert(iIndex, NewStep);
                    MainList[0].m_Chart.Series.Remove(Old);
                    NewStep.DisplayOnAxis(StandardAxis.PrimaryY, false);
                    NewStep.DisplayOnAxis(Old.VerticalAxes[0], true);
                    MainList[0].LineDictionary[((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Item].m_Line = NewStep;
                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.bStepLine = false;
                }
                #endregion

                #region Check for Show Points Change
                // Turning point markers on copies all of the line's current values and X values
                // into the marker series; turning them off clears that series. No change is made
                // when the setting is unchanged.
                if (pLine.pShowPoints && !((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.bShowPoints)
                {
                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.bShowPoints = true;
                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_PointMarker.Values.AddRange(((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Line.Values);
                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_PointMarker.XValues.AddRange(((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Line.XValues);
                }
                else if(!pLine.pShowPoints && ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.bShowPoints)
                {
                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.bShowPoints = false;
                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_PointMarker.Values.Clear();
                    ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_PointMarker.XValues.Clear();
                }
                #endregion

                #region Check for Axis Changed

                // Only the trend whose chart matches the row's chart gets the new axis view.
                // Autosize uses a content view that fits the data, and otherwise a fixed range
                // from pYMin to pYMax is used and stored in the settings.
                foreach (ChartTrend Trend in MainList)
                {
                    if (((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Chart == Trend.m_Chart)
                    {
                        if (pLine.pAutosize)
                        {
                            ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.bSetAxis = false;
                            Trend.LineDictionary[((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Item].m_Axis.View = new NContentAxisView();
                        }
                        else
                        {
                            ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.bSetAxis = true;
                            ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.iAxisMin = pLine.pYMin;
                            ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.iAxisMax = pLine.pYMax;
                            Trend.LineDictionary[((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Item].m_Axis.View = new NRangeAxisView(new NRange1DD(pLine.pYMin, pLine.pYMax), true, true);
                        }
                    }
                    // The anchor percentages are checked on every pass of the loop, but they take
                    // effect only on the first pass: once Settings holds pBegin and pEnd, later
                    // comparisons are equal.
                    if (pLine.pBegin != ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.AnchorBeginPercent)
                    {
                        ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.AnchorBeginPercent = pLine.pBegin;
                        ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Axis.Anchor.BeginPercent = pLine.pBegin;
                    }
                    if (pLine.pEnd != ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.AnchorEndPercent)
                    {
                        ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).Settings.AnchorEndPercent = pLine.pEnd;
                        ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Axis.Anchor.EndPercent = pLine.pEnd;
                    }
                }
                // Called once after all axis edits, so it sees the final ranges and anchors.
                AxisIsOverLapping();
                #endregion
            }
        }

        private void ItemDataGridView_MouseDown(object sender, MouseEventArgs e)
        {
            // Uses the current cursor position converted to grid coordinates rather than the
            // event's own coordinates.
            Point p = ItemDataGridView.PointToClient(Control.MousePosition);

            // Hit test objects
            DataGridView.HitTestInfo hit = ItemDataGridView.HitTest(p.X, p.Y);
            // Snapshots the selection before the grid handles the click, for use by
            // ItemDataGridView_SelectionChanged.
            preselectedrows.Clear();
            foreach (DataGridViewRow row in ItemDataGridView.SelectedRows) preselectedrows.Add(row);

            // Clicking an already selected row keeps the current selection, so a right-click can
            // act on several rows. Clicking an unselected cell resets every line to width iSize
            // and then selects the clicked row and doubles its line width to highlight it.
            if (hit.Type == DataGridViewHitTestType.Cell)
            {
                if (ItemDataGridView.Rows[hit.RowIndex].Selected)
                {
                    //Do nothing...
                } else
                {
                    for (int i = 0; i < ItemDataGridView.Rows.Count; i++)
                    {
                        ItemDataGridView.Rows[i].Selected = false;
                        // A line that is not an NStepLineSeries is cast to NLineSeries, so these
                        // are the only two series types expected in m_Line.
                        if (((TrendValue)ItemDataGridView.Rows[i].Tag).m_Line is NStepLineSeries) ((NStepLineSeries)((TrendValue)ItemDataGridView.Rows[i].Tag).m_Line).BorderStyle.Width = new NLength(iSize, NGraphicsUnit.Pixel);
                        else ((NLineSeries)((TrendValue)ItemDataGridView.Rows[i].Tag).m_Line).BorderStyle.Width = new NLength(iSize, NGraphicsUnit.Pixel);
                    }
                    ItemDataGridView.Rows[hit.RowIndex].Selected = true;
                    if (((TrendValue)ItemDataGridView.Rows[hit.RowIndex].Tag).m_Line is NStepLineSeries) ((NStepLineSeries)((TrendValue)ItemDataGridView.Rows[hit.RowIndex].Tag).m_Line).BorderStyle.Width = new NLength((iSize * 2), NGraphicsUnit.Pixel);
                    else ((NLineSeries)((TrendValue)ItemDataGridView.Rows[hit.RowIndex].Tag).m_Line).BorderStyle.Width = new NLength((iSize * 2), NGraphicsUnit.Pixel);
                }
            } else
            {
                // A click outside the cells, such as on a header or empty space, deselects all
                // rows but leaves the line widths unchanged.
                for (int i = 0; i < ItemDataGridView.Rows.Count; i++)
                {
                    ItemDataGridView.Rows[i].Selected = false;
                }
            }
        }

        /// <summary>
        /// The delete entry is visible only when exactly one row is selected, so this loop normally
        /// passes a single TrendValue to DeleteLine.
        /// </summary>
        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < ItemDataGridView.Rows.Count; i++)
            {
                if (ItemDataGridView.Rows[i].Selected)
                    DeleteLine((TrendValue)ItemDataGridView.Rows[i].Tag);
            }
        }

        /// <summary>
        /// Shown only for a single selection. FindMinValue and FindMaxValue return indexes into
        /// Values; for values 3, 7 and 1 the indexes are 2 and 1, and the message reads "Min: 1.
        /// Max: 7".
        /// </summary>
        private void maxValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int iIndex = -1; for (int i = 0; i < ItemDataGridView.Rows.Count; i++) { if (ItemDataGridView.Rows[i].Selected) iIndex = i; }

            int minindex = ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Line.Values.FindMinValue();
            int maxindex = ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Line.Values.FindMaxValue();

            MessageBox.Show("Min: " + ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Line.Values[minindex] + ". Max: " + ((TrendValue)ItemDataGridView.Rows[iIndex].Tag).m_Line.Values[maxindex], "Min-Max Value", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Subscribes every item through the first item's server, so all items in the list are
        /// expected to share one server. The rate is passed by ref, and any change the server makes
        /// is not returned to the caller.
        /// </summary>
        public void SubscribeItems(List<Resources.EItem> Items, int iupdaterate)
        {
            try
            {
                Items[0].Server.SubscribeToItems(Items, ref iupdaterate);
            }
            catch (Exception tExp)
            {
                // On failure, the start-up progress bar is filled, the code waits in 100 ms steps
                // until its handle exists so Close can act on it, and then it is force-closed and
                // released before the error is shown and the form shuts down.
                pStartBar.SetMax();
                while (!pStartBar.IsHandleCreated) Thread.Sleep(100);
                pStartBar.bforceClose = true;
                pStartBar.Close();

                pStartBar = null;
                MessageBox.Show("The was a problem subscribing to the item. Exception: " + tExp.Message);
                shutdown();
                return;
            }
            // A server that did not throw but is not connected gets the same teardown and
            // shutdown.
            if (!Items[0].Server.Connected)
            {
                pStartBar.SetMax();
                while (!pStartBar.IsHandleCreated) Thread.Sleep(100);
                pStartBar.bforceClose = true;
                pStartBar.Close();

                pStartBar = null;
                MessageBox.Show("The was a problem connecting to the Expert UA Server.");
                shutdown();
            }
        }
        /// <summary>
        /// Unsubscribes through the first item's server; any exception is discarded, so the caller
        /// gets no failure signal.
        /// </summary>
        public void UnsubscribeItems(List<Resources.EItem> Items, int iupdaterate)
        {
            try
            {
                Items[0].Server.UnSubscribeToItems(Items, true);
            }
            catch(Exception)
            {

            }
        }
        /// <summary>
        /// Acts on the selected row with the highest index and runs the unsubscribe on a background
        /// thread so the UI stays responsive while the item is deleted.
        /// </summary>
        private void unsubscribeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int Index = -1;
            for (int i = 0; i < ItemDataGridView.Rows.Count; i++)
            {
                if (ItemDataGridView.Rows[i].Selected) Index = i;
            }
            if (Index == -1) return;
            Thread pThread = new Thread(delegate () { UnsubscribeItem((TrendValue)ItemDataGridView.Rows[Index].Tag); });
            pThread.IsBackground = true;
            pThread.Start();
        }
        public void UnsubscribeItem(TrendValue tItem)
        {
            tItem.m_Item.Delete();
        }

        /// <summary>
        /// Agrees on one update rate for a list of items. It walks a copy of the list so items can
        /// be removed from _Items during the loop. MaxUpdateRate starts at the requested rate, and
        /// CheckUpdateRate returns false and writes back a proposed rate when a server rejects it.
        /// For example, a request of 100 rejected with a proposal of 250 prompts the user, and
        /// "Yes" sets iRate to 250. Because iRate is shared, later items are checked against the
        /// rate accepted for earlier ones.
        /// </summary>
        private void CheckItemsForNewUpdateRate(ref List<Resources.EItem> _Items, ref int iRate)
        {
            foreach (EItem _item in _Items.ToList())
            {
                string ServerName = _item.Server.UserFriendlyName;
                int MaxUpdateRate = iRate;
                bool Changed = false;
                if (!_item.Server.CheckUpdateRate(ref MaxUpdateRate))
                {
                    // For a virtual item, every input server and the destination server are
                    // checked as well, and the proposal is carried through each check in turn.
                    // Changed marks a rejection by any of them, and ServerName names the server
                    // reported in the prompt.
                    if (_item is EVirtualItem)
                    {
                        foreach (EItem input in ((EVirtualItem)_item).InputItems)
                        {
                            if (input.Server.MaxUpdateRate > MaxUpdateRate)
                            {
                                ServerName = input.Server.UserFriendlyName;
                            }
                            if (!input.Server.CheckUpdateRate(ref MaxUpdateRate))
                            {
                                Changed = true;
                            }
                        }
                        if (((EVirtualItem)_item).DestinationItem != null)
                        {
                            EItem output = ((EVirtualItem)_item).DestinationItem;
                            if (output != null)
                            {
                                if (((EVirtualItem)_item).DestinationItem.Server.MaxUpdateRate > iRate)
                                {
                                    ServerName = ((EVirtualItem)_item).DestinationItem.Server.UserFriendlyName;
                                }
                                if (!((EVirtualItem)_item).DestinationItem.Server.CheckUpdateRate(ref MaxUpdateRate))
                                {
                                    Changed = true;
                                }
                            }
                        }
                    }
                    else Changed = true;
                    if (Changed)
                    {
                        // "millisecond" is singular only when the requested rate is 1; the
                        // suggested rate is always worded in "milliseconds".
                        string UpdateString = ""; if (iRate != 1) UpdateString = " milliseconds"; else UpdateString = " millisecond";
                        string tMessage = "You requested an update rate of " + iRate + UpdateString + ". However, \"" + ServerName + "\" does not support this update rate.";
                        tMessage += Environment.NewLine + Environment.NewLine;
                        tMessage += "Instead, this OPC server is suggesting an update rate of " + MaxUpdateRate + " milliseconds.";
                        tMessage += Environment.NewLine + Environment.NewLine;
                        tMessage += "Should OPC Expert subscribe at the update rate of " + MaxUpdateRate + " milliseconds?";
                        if (MessageBox.Show(tMessage, "Attention!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            iRate = MaxUpdateRate;
                        }
                        else
                        {
                            // Declining the proposal removes the item from the caller's list, so
                            // the caller subscribes only the items that remain.
                            _Items.Remove(_item);
                        }
                    }
                    else
                    {
                        // If a virtual item's own server rejected the rate but all its inputs and
                        // its destination accepted the proposal, the proposal is adopted without
                        // asking the user.
                        iRate = MaxUpdateRate;
                    }
                }
            }
        }

        private void autoSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AutoSizeCharts();
        }

        /// <summary>
        /// Moves the visible time window forward on each timer tick.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            SlideWindow();
        }

        /// <summary>
        /// Reads the X axis's current content range as OLE Automation dates and makes that span the
        /// window length. For example, 10:00 to 10:05 is five minutes, or 3,000,000,000 ticks.
        /// </summary>
        private void zoomOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            NRange1DD setrange = MainList[0].m_Chart.Axis(StandardAxis.PrimaryX).ContentRange;
            DateTime from = DateTime.FromOADate(setrange.Begin);
            DateTime to = DateTime.FromOADate(setrange.End);
            TimeSpan Span = to - from;
            SetWindowLength(Span.Ticks);
        }

        /// <summary>
        /// Keeps bMouseOverChart true while the pointer is inside the chart control; the MouseLeave
        /// handler clears it.
        /// </summary>
        private void nChartControl1_MouseEnter(object sender, EventArgs e)
        {
            bMouseOverChart = true;
        }

        private void nChartControl1_MouseLeave(object sender, EventArgs e)
        {
            bMouseOverChart = false;
        }

        

        /// <summary>
        /// Copies the new form position into every line's settings, so each saved line carries the
        /// window location; errors are logged and not thrown.
        /// </summary>
        private void Trend_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < MainList.Count(); i++)
                {
                    foreach (KeyValuePair<EItem, TrendValue> kvp in MainList[i].LineDictionary)
                    {
                        kvp.Value.Settings.FormLocationX = this.Location.X;
                        kvp.Value.Settings.FormLocationY = this.Location.Y;
                    }
                }
            } catch(Exception exp)
            {
                LogTrace.WriteError("Caught an error trying to save the trend form location changed. Exception: " + exp.Message);
            }
        }

        private void Trend_Shown(object sender, EventArgs e)
        {
            try
            {
                // A negative Y would place the title bar above the screen, so the form is moved
                // down to the top edge before its position and size are recorded.
                if (this.Location.Y < 0) this.SetDesktopLocation(this.Location.X, 0);
                for (int i = 0; i < MainList.Count(); i++)
                {
                    foreach (KeyValuePair<EItem, TrendValue> kvp in MainList[i].LineDictionary)
                    {
                        kvp.Value.Settings.FormLocationX = this.Location.X;
                        kvp.Value.Settings.FormLocationY = this.Location.Y;
                        kvp.Value.Settings.FormWidth = this.Width;
                        kvp.Value.Settings.FormHeight = this.Height;
                    }
                }
            } catch(Exception exp)
            {
                LogTrace.WriteError("Caught an error trying to save the trend form shown. Exception: " + exp.Message);
            }
        }

        private void tb_WindowTime_KeyUp(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the window-time box moves focus to the chart; SuppressKeyPress is
            // set for every key released in the box.
            if (e.KeyCode == Keys.Return)
            {
                nChartControl1.Focus();
            }
            e.SuppressKeyPress = true;

        }

        /// <summary>
        /// Clears the most recent timestamp and returns at once when no items are trended.
        /// </summary>
        private void requestNewDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _MostRecentTimeStampFound = new DateTime();

            if (ItemsAdded.Count() == 0) return;

            // Passes every trended item to the export dialog.
            List<EItem> ItemsCompleted = new List<EItem>();
            foreach (KeyValuePair<string, TrendValue> keyvDGVI in ItemsAdded) {
                ItemsCompleted.Add(keyvDGVI.Value.m_Item);
            }
            ExportHistoricalData pSnapshotOptions = new ExportHistoricalData(ItemsCompleted);

            DateTime from = new DateTime();
            DateTime to = new DateTime();

            // Finds the span covering all lines that have more than two points, using each line's
            // first and last X values. For example, lines spanning 10:00–10:20 and 10:05–10:30
            // give 10:00 to 10:30. The default DateTime value means "not set yet".
            foreach (KeyValuePair<string, TrendValue> lp in ItemsAdded)
            {
                if (lp.Value.m_Line.XValues.Count > 2)
                {
                    DateTime dt1 = DateTime.FromOADate((double)lp.Value.m_Line.XValues[0]);
                    if (dt1 < from || from == new DateTime()) from = dt1;

                    DateTime dt2 = DateTime.FromOADate((double)lp.Value.m_Line.XValues[lp.Value.m_Line.XValues.Count - 1]);
                    if (dt2 > to || to == new DateTime()) to = dt2;
                }
            }
            // With no line qualifying, the range falls back to the last six minutes up to now.
            if (from == new DateTime())
            {
                from = DateTime.Now.Subtract(new TimeSpan(0, 6, 0));
            }
            if (to == new DateTime()) to = DateTime.Now;

            pSnapshotOptions.dFromDate = from;
            pSnapshotOptions.dFromDateTime = from;
            pSnapshotOptions.bFromNow = true;
            pSnapshotOptions.bToNow = false;
            pSnapshotOptions.dToDate = to;
            pSnapshotOptions.dToDateTime = to;

            // The request runs only when the dialog is confirmed, and the dialog's final settings
            // are passed to RequestClickThread.
            if (pSnapshotOptions.ShowDialog() == DialogResult.OK)
            {
                RequestClickThread(pSnapshotOptions);
            }
        }
    }
}
