/*
 * Feeds live item updates into the chart series of a trend form and keeps a grid of items in step
 * with them. LineUpdateValue works under each entry's lock. It first drains queued updates through
 * PushQueue, then applies the item's current properties; both paths append points or insert them
 * out of order, and add markers for bad-quality gaps, shown points and server flags. The current
 * value reaches the grid through SetCurrentValue, which marshals onto the grid's thread.
 * OnValueChanged answers a moved axis cursor, AutoSizeCharts lays out the axes, and GetUniqueID
 * with ReferenceCheck map a computer, server and path to shared objects cached in m_Resources.
 */
using CommonInterfaces;
using Debugging;
using Nevron.Chart;
using Nevron.Chart.WinForm;
using Nevron.GraphicsCore;
using Opc.Ua;
using Resources.Modals.TrendOptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace Resources.Modals
{
    public partial class TrendClient : Form, IXmlSerializable
    {
        /// <summary>
        /// Applies pending and current data for one trend entry to its chart series. Every series
        /// change runs inside entry.olock, so queued updates and the current properties are written
        /// in order. The grid is touched only after the lock is released, using the value captured
        /// in Value. Any exception is swallowed, so a failing update leaves the series as far as it
        /// got.
        /// </summary>
        public void LineUpdateValue(TrendValue entry)
        {
            try
            {
                // Stays null unless a newer sample passes the quality check below; only then is
                // SetCurrentValue called after the lock.
                object Value = null;
                lock (entry.olock)
                {
                    ItemProperties property = entry.m_Item.Properties;
                    // Queued updates are drained oldest first, before the current property is
                    // looked at, so their points land on the line ahead of it. Each goes through
                    // PushQueue, which finds its entry through the queued item's Tag rather than
                    // through this parameter.
                    if (entry.liveupdates.Count > 0)
                    {
                        do
                        {
                            ItemContainer item = entry.liveupdates.Dequeue();
                            PushQueue(item);
                        } while (entry.liveupdates.Count > 0);

                    }
                    if (property.Value != null)
                    {
                        // The source timestamp is overwritten with the local clock before any
                        // comparison, so both the newer-than-LastTime test and the plotted time
                        // below are based on the current time.
                        property.SourceTimestamp = DateTime.Now; //temp add current time
                        if (property.SourceTimestamp > entry.LastTime)
                        {
                            // The value is handed to the grid only when the quality code differs
                            // from 55; the line series still receives the value further down
                            // either way.
                            if (property.GetQuality() != 55u)
                                Value = property.Value;
                            DateTime time = DateTime.Now;
                            // With bUselocaltime set the point is plotted at the local clock,
                            // otherwise at the source timestamp. _Lastknowntime only ever moves
                            // forward and holds the latest time seen across all entries.
                            if (!bUselocaltime)
                                time = property.SourceTimestamp;
                            if (time > _Lastknowntime)
                                _Lastknowntime = time;

                            // On a not-good status the line is broken once per bad run. If the
                            // series is still empty there is no previous value to repeat, so only
                            // the flag is set and nothing is drawn.
                            if (StatusCode.IsNotGood(entry.m_Item.Properties.StatusCode))
                            {
                                if (!entry.bFlaggedQuality && entry.m_Line.Values.Count == 0)
                                {
                                    entry.bFlaggedQuality = true;
                                }
                                if (!entry.bFlaggedQuality)
                                {

                                    // Four additions make a visible gap: the last value is
                                    // repeated at the new time so the line runs flat to it, DBNull
                                    // is added at that same time to cut the line, and a bad marker
                                    // is placed at the received value. Example: last point 5 at
                                    // 10:00 and a bad sample at 10:01 give (10:00,5), (10:01,5),
                                    // (10:01,gap). The empty check above guarantees there is a
                                    // last value to read.
                                    entry.m_Line.Values.Add(entry.m_Line.Values[entry.m_Line.Values.Count - 1]);
                                    entry.m_Line.XValues.Add(time);
                                    entry.m_Line.Values.Add(DBNull.Value);
                                    entry.m_Line.XValues.Add(entry.m_Line.XValues[entry.m_Line.XValues.Count - 1]);
                                    entry.m_BadMarker.Values.Add(property.Value);
                                    entry.m_BadMarker.XValues.Add(time);
                                    // Further bad samples in the same run add nothing until a good
                                    // sample clears the flag.
                                    entry.bFlaggedQuality = true;
                                }

                            }
                            else
                            {

                                // A good sample is appended at the end. When it ends a bad run, a
                                // bad marker is also put on this first good point, so the run is
                                // bracketed by markers on both sides.
                                entry.m_Line.Values.Add(property.Value);
                                entry.m_Line.XValues.Add(time);
                                if (entry.bFlaggedQuality)
                                {
                                    entry.bFlaggedQuality = false;
                                    entry.m_BadMarker.Values.Add(entry.m_Line.Values[entry.m_Line.Values.Count - 1]);
                                    entry.m_BadMarker.XValues.Add(entry.m_Line.XValues[entry.m_Line.XValues.Count - 1]);
                                }
                                // Point markers copy the just-added line point only while
                                // bShowPoints is set; points added while it was off are never
                                // filled in later.
                                if (entry.Settings.bShowPoints)
                                {
                                    entry.m_PointMarker.Values.Add(entry.m_Line.Values[entry.m_Line.Values.Count - 1]);
                                    entry.m_PointMarker.XValues.Add(entry.m_Line.XValues[entry.m_Line.XValues.Count - 1]);
                                }
                            }
                            // LastTime and LastValue move only on this newer-than-LastTime path;
                            // the out-of-order branch below leaves them untouched.
                            entry.LastTime = time;
                            entry.LastValue = property.Value;
                            
                        }
                        else
                        {
                            
                            // Older sample: scans back from the newest X value for the first one
                            // at or before the timestamp. The loop stops before index 0, so when
                            // only the first point is earlier idx stays -1 and nothing is
                            // inserted. X values are read back as OLE Automation dates by parsing
                            // their text.
                            bool foundEqual = false;
                            int idx = -1;
                            for (int i = entry.m_Line.XValues.Count - 1; i > 0; i--)
                            {
                                double timer = double.Parse(entry.m_Line.XValues[i].ToString());
                                DateTime check3 = DateTime.FromOADate(timer);
                                if (check3 <= property.SourceTimestamp)
                                {
                                    if (check3 == property.SourceTimestamp)
                                        foundEqual = true;
                                    idx = i;
                                    break;
                                }

                            }
                            // A sample whose time exactly matches an existing point is not added;
                            // otherwise it is inserted at idx, the position of the point found.
                            if (!foundEqual)
                            {
                                if (idx != -1)
                                {
                                    entry.m_Line.Values.Insert(idx, property.Value);
                                    entry.m_Line.XValues.Insert(idx, property.SourceTimestamp);
                                }
                            }
                            
                        }
                        // While bFlaggedServer is true, the next sample with a value clears it and
                        // puts an X marker on the last point of the line, which after an
                        // out-of-order insert is the newest point rather than the inserted one.
                        if (entry.bFlaggedServer)
                        {
                            entry.bFlaggedServer = false;
                            entry.m_XMarker.Values.Add(entry.m_Line.Values[entry.m_Line.Values.Count - 1]);
                            entry.m_XMarker.XValues.Add(entry.m_Line.XValues[entry.m_Line.XValues.Count - 1]);
                        }
                    }
                }
                // Called after the lock is released, so the possibly blocking Invoke inside
                // SetCurrentValue does not run while entry.olock is held.
                if (Value != null)
                {
                    SetCurrentValue(entry, Value);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies one queued update to the entry found through the item's Tag, following the same
        /// steps as the current-value path of LineUpdateValue. Here the point time is the update's
        /// own timestamp converted to local time, a good sample must pass IsGood, and out-of-order
        /// samples go after the point found. Called only from LineUpdateValue while its entry's
        /// lock is held.
        /// </summary>
        private void PushQueue(ItemContainer ic)
        {
            object _value = ic.Value;
            DateTime _sourceTimeStamp = ic.SourceTimeStamp;
            TrendValue _trendVal = ic.Item.Tag as TrendValue;
            StatusCode _code = ic.StatusCode;
            // A null value skips the whole update, including the server marker.
            if (_value != null)
            {
                // The raw source timestamp is compared here, while LastTime is stored as the
                // local-time value set below.
                if (_sourceTimeStamp > _trendVal.LastTime)
                {
                    DateTime _updateTime = DateTime.Now;
                    // The first assignment is replaced at once, so the plotted time is always the
                    // converted source timestamp, whatever bUselocaltime says.
                    _updateTime = _sourceTimeStamp.ToLocalTime();
                    if (_updateTime > _Lastknowntime)
                        _Lastknowntime = _updateTime;
                    if (StatusCode.IsNotGood(_code))
                    {
                        if (!_trendVal.bFlaggedQuality && _trendVal.m_Line.Values.Count == 0)
                        {
                            _trendVal.bFlaggedQuality = true;
                        }
                        if (!_trendVal.bFlaggedQuality)
                        {

                            // Same gap pattern as in LineUpdateValue: a flat line to the new time,
                            // a DBNull break at that time, and a bad marker at the received value.
                            _trendVal.m_Line.Values.Add(_trendVal.m_Line.Values[_trendVal.m_Line.Values.Count - 1]);
                            _trendVal.m_Line.XValues.Add(_updateTime);
                            _trendVal.m_Line.Values.Add(DBNull.Value);
                            _trendVal.m_Line.XValues.Add(_trendVal.m_Line.XValues[_trendVal.m_Line.XValues.Count - 1]);
                            _trendVal.m_BadMarker.Values.Add(_value);
                            _trendVal.m_BadMarker.XValues.Add(_updateTime);
                            _trendVal.bFlaggedQuality = true;
                        }
                    }
                    else if(StatusCode.IsGood(_code))
                    {
                        // A good update is appended; if it ends a bad run it also gets a closing
                        // bad marker, and it gets a point marker while bShowPoints is set.
                        _trendVal.m_Line.Values.Add(_value);
                        _trendVal.m_Line.XValues.Add(_updateTime);
                        if (_trendVal.bFlaggedQuality)
                        {
                            _trendVal.bFlaggedQuality = false;
                            _trendVal.m_BadMarker.Values.Add(_trendVal.m_Line.Values[_trendVal.m_Line.Values.Count - 1]);
                            _trendVal.m_BadMarker.XValues.Add(_trendVal.m_Line.XValues[_trendVal.m_Line.XValues.Count - 1]);
                        }
                        if (_trendVal.Settings.bShowPoints)
                        {
                            _trendVal.m_PointMarker.Values.Add(_trendVal.m_Line.Values[_trendVal.m_Line.Values.Count - 1]);
                            _trendVal.m_PointMarker.XValues.Add(_trendVal.m_Line.XValues[_trendVal.m_Line.XValues.Count - 1]);
                        }
                    }
                    // Only newer updates advance LastTime and LastValue.
                    _trendVal.LastTime = _updateTime;
                    _trendVal.LastValue = _value;
                }
                else
                {
                    // Older update: scans back from the end, stopping before index 0, for the last
                    // point at or before the source timestamp. An exact time match means the
                    // update is skipped.
                    bool foundEqual = false;
                    int idx = -1;
                    for (int i = _trendVal.m_Line.XValues.Count - 1; i > 0; i--)
                    {
                        double timer = double.Parse(_trendVal.m_Line.XValues[i].ToString());
                        DateTime check3 = DateTime.FromOADate(timer);
                        if (check3 <= _sourceTimeStamp)
                        {
                            if (check3 == _sourceTimeStamp)
                            {
                                foundEqual = true;
                            }
                            idx = i;
                            break;
                        }


                    }
                    if (!foundEqual)
                    {
                        if (idx != -1)
                        {
                            // Inserting at idx + 1 places the sample right after the last point
                            // not later than it. Example: times 10:00, 10:02, 10:04 and a sample
                            // at 10:03; index 2 (10:04) is later, index 1 (10:02) matches, so the
                            // sample lands at index 2.
                            _trendVal.m_Line.Values.Insert(idx + 1, _value);
                            _trendVal.m_Line.XValues.Insert(idx + 1, _sourceTimeStamp);
                        }
                    }
                }
                // A pending server flag is consumed once, marking the newest line point with an X
                // marker.
                if (_trendVal.bFlaggedServer)
                {
                    _trendVal.bFlaggedServer = false;
                    _trendVal.m_XMarker.Values.Add(_trendVal.m_Line.Values[_trendVal.m_Line.Values.Count - 1]);
                    _trendVal.m_XMarker.XValues.Add(_trendVal.m_Line.XValues[_trendVal.m_Line.XValues.Count - 1]);
                }
            }
        }

        /// <summary>
        /// Handles a moved axis cursor. The sender is matched by UniqueId against each entry's
        /// m_Cursor, searching only the first chart's LineDictionary. For a line or step-line
        /// series, the series is intersected at the cursor's X value, an OLE Automation date. The
        /// grid row for that line then gets the value and time, and the entry's label series is
        /// reset to one labelled point at the cursor.
        /// </summary>
        private void OnValueChanged(object sender, EventArgs e)
        {
            NLineAxisMarker lineAxisMarker = (NLineAxisMarker)sender;
            foreach (var kvp in this.MainList[0].LineDictionary)
            {
                if (lineAxisMarker.UniqueId == kvp.Value.m_Cursor.UniqueId)
                {
                    if (kvp.Value.m_Line is NLineSeries)
                    {
                        NLineSeries nLinerySerie = (NLineSeries)kvp.Value.m_Line;
                        List<double> doubles = new List<double>();
                        try
                        {
                            if(nLinerySerie.XValues.Count > 0)
                                doubles = nLinerySerie.IntersectWithXValue(kvp.Value.m_Cursor.Value);
                        }
                        catch (Exception)
                        {
                            LogTrace.WriteError("14091601 - Caught an error trying find the intersection. Value should be next line:");
                            LogTrace.WriteError("14091601 - Value checking is " + kvp.Value.m_Cursor.Value.ToString());
                            // For plain line series, a failed X intersection falls back to
                            // intersecting at the same number as a Y value; the step-line branch
                            // only logs and leaves the list empty.
                            doubles = nLinerySerie.IntersectWithYValue(kvp.Value.m_Cursor.Value);
                        }
                        // No intersection shows "N/A" in the value and time columns, cells 3 and
                        // 4, of the line's row.
                        if (doubles.Count() == 0)
                        {
                            foreach (DataGridViewRow row in ItemDataGridView.Rows)
                            {
                                if (((TrendValue)row.Tag).m_Line == kvp.Value.m_Line)
                                {
                                    row.Cells[3].Value = "N/A";
                                    row.Cells[4].Value = "N/A";
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Each intersection overwrites the same row and the same label, so
                            // when several are found the last one is what stays shown.
                            for (int i = 0; i < doubles.Count; i++)
                            {
                                foreach (DataGridViewRow row in ItemDataGridView.Rows)
                                {
                                    if (((TrendValue)row.Tag).m_Line == kvp.Value.m_Line)
                                    {
                                        row.Cells[3].Value = doubles[i].ToString("N");
                                        // The cursor value is an OLE Automation date; bShowDate
                                        // picks long date plus time, or time only.
                                        DateTime dateTime = DateTime.FromOADate(kvp.Value.m_Cursor.Value);
                                        if (bShowDate)
                                            row.Cells[4].Value = dateTime.ToLongDateString() + " at " + dateTime.ToLongTimeString();
                                        else
                                            row.Cells[4].Value = dateTime.ToLongTimeString();
                                        // Errors from the label updates are ignored, so the grid
                                        // cells written above stay even if this part throws.
                                        // Refresh redraws the chart so the label follows the
                                        // cursor.
                                        try
                                        {
                                            ((NPointSeries)((TrendValue)row.Tag).m_Labels).Values.Clear();
                                            ((NPointSeries)((TrendValue)row.Tag).m_Labels).XValues.Clear();
                                            ((NPointSeries)((TrendValue)row.Tag).m_Labels).Labels.Clear();
                                            ((NPointSeries)((TrendValue)row.Tag).m_Labels).Values.Add(doubles[i]);
                                            ((NPointSeries)((TrendValue)row.Tag).m_Labels).XValues.Add(kvp.Value.m_Cursor.Value);
                                            ((NPointSeries)((TrendValue)row.Tag).m_Labels).Labels.Add(doubles[i].ToString("N"));
                                            this.nChartControl1.Refresh();
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    }
                                }

                            }
                        }

                    }
                    else if (kvp.Value.m_Line is NStepLineSeries)
                    {
                        // Same steps as the line-series branch, applied to a step-line series.
                        NStepLineSeries nLinerySerie = (NStepLineSeries)kvp.Value.m_Line;
                        List<double> doubles = new List<double>();
                        try
                        {
                            if (nLinerySerie.XValues.Count > 0)
                                doubles = nLinerySerie.IntersectWithXValue(kvp.Value.m_Cursor.Value);
                        }
                        catch (Exception)
                        {
                            LogTrace.WriteError("14091601 - Caught an error trying find the intersection. Value should be next line:");
                            LogTrace.WriteError("14091601 - Value checking is " + kvp.Value.m_Cursor.Value.ToString());
                        }
                        if (doubles.Count() == 0)
                        {
                            foreach (DataGridViewRow row in ItemDataGridView.Rows)
                            {
                                if (((TrendValue)row.Tag).m_Line == kvp.Value.m_Line)
                                {
                                    row.Cells[3].Value = "N/A";
                                    row.Cells[4].Value = "N/A";
                                    break;
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < doubles.Count; i++)
                            {
                                foreach (DataGridViewRow row in ItemDataGridView.Rows)
                                {
                                    if (((TrendValue)row.Tag).m_Line == kvp.Value.m_Line)
                                    {
                                        row.Cells[3].Value = doubles[i].ToString("N");
                                        DateTime dateTime = DateTime.FromOADate(kvp.Value.m_Cursor.Value);
                                        if (bShowDate)
                                            row.Cells[4].Value = dateTime.ToLongDateString() + " at " + dateTime.ToLongTimeString();
                                        else
                                            row.Cells[4].Value = dateTime.ToLongTimeString();
                                        try
                                        {
                                            ((NPointSeries)((TrendValue)row.Tag).m_Labels).Values.Clear();
                                            ((NPointSeries)((TrendValue)row.Tag).m_Labels).XValues.Clear();
                                            ((NPointSeries)((TrendValue)row.Tag).m_Labels).Labels.Clear();
                                            ((NPointSeries)((TrendValue)row.Tag).m_Labels).Values.Add(doubles[i]);
                                            ((NPointSeries)((TrendValue)row.Tag).m_Labels).XValues.Add(kvp.Value.m_Cursor.Value);
                                            ((NPointSeries)((TrendValue)row.Tag).m_Labels).Labels.Add(doubles[i].ToString("N"));
                                            this.nChartControl1.Refresh();
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    }
                                }

                            }
                        }

                    }
                    else
                    {

                        // When the cursor's series is any other type, the label series of every
                        // row in the grid is cleared, not just this line's.
                        foreach (DataGridViewRow row in ItemDataGridView.Rows)
                        {
                            try
                            {
                                ((NPointSeries)((TrendValue)row.Tag).m_Labels).Values.Clear();
                                ((NPointSeries)((TrendValue)row.Tag).m_Labels).XValues.Clear();
                                ((NPointSeries)((TrendValue)row.Tag).m_Labels).Labels.Clear();
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Builds text from a three-letter English day name, the unpadded month/day/year, then a
        /// zero-padded time with milliseconds; for example hour 9, minute 5, second 3 and 42 ms
        /// give 09:05:03.042.
        /// </summary>
        private string FormatDateForTextBox(System.DateTime Time)
        {

            return (Time.DayOfWeek.ToString().Remove(3) + " " + Time.Month.ToString() + "/" + Time.Day.ToString() + "/" + Time.Year.ToString() + " " + Time.Hour.ToString("D2") + ":" + Time.Minute.ToString("D2") + ":" + Time.Second.ToString("D2") + "." + Time.Millisecond.ToString("D3"));
        }

        /// <summary>
        /// Writes the value into column 2 of the first grid row whose tag shares this entry's line.
        /// From another thread it calls itself again through Invoke on the grid's thread, which
        /// blocks until the UI thread runs it. Exceptions, such as those from a disposed grid, are
        /// logged rather than thrown.
        /// </summary>
        private void SetCurrentValue(TrendValue tItem, object Value)
        {
            try
            {
                if (ItemDataGridView.InvokeRequired)
                {
                    delvoidTrendValueObject SetCurval = new delvoidTrendValueObject(SetCurrentValue);
                    ItemDataGridView.Invoke(SetCurval, tItem, Value);
                }
                else
                {

                    foreach (DataGridViewRow row in ItemDataGridView.Rows)
                    {
                        if (((TrendValue)row.Tag).m_Line == tItem.m_Line)
                        {
                            row.Cells[2].Value = Value.ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogTrace.WriteError("Caught an error trying to SetCurrentValue in trend. Problem is most likely from closing the forum and the ItemDataView object is disposed. Exception: " + exc.ToString());
            }
        }
        /// <summary>
        /// Lays out the vertical axes of every chart in the left dock zone as percentage ranges.
        /// With more than 15 added items every axis spans the full 0 to 100 range and they overlap;
        /// otherwise the zone is split into bands, one per entry.
        /// </summary>
        private void AutoSizeCharts()
        {
            if (ItemsAdded.Count() > 15)
            {
                foreach (ChartTrend item in this.MainList)
                {

                    // Each entry stores the new anchor and also sets it on its axis, so both
                    // always refer to the same object.
                    List<TrendValue> orderedlist = item.LineDictionary.Values.ToList();
                    if (orderedlist != null)
                    {
                        for (int i = 0; i < orderedlist.Count; i++)
                        {
                            NDockAxisAnchor anchor = new NDockAxisAnchor(AxisDockZone.Left, false, 0, 100);
                            orderedlist[i].m_Anchor = anchor;
                            orderedlist[i].m_Axis.Anchor = anchor;
                        }
                    }
                }

            }
            else
            {
                foreach (ChartTrend item in this.MainList)
                {
                    // Integer division of the series count by six drives the layout. Example: 12
                    // series and Offset 5 give offsetNum (2-1)+2 = 3, offset 15, remainder 85,
                    // band 85/2 = 42.5 and rightside 0 + 42.5 + 5 = 47.5. With fewer than six
                    // series the divisor is zero and the band width comes out infinite.
                    int offsetNum = ((item.m_Chart.Series.Count / 6) - 1) + 2;
                    int offset = Offset * offsetNum;
                    int remainder = 100 - offset;

                    float offsighgrid = (float)((double)remainder / (double)(item.m_Chart.Series.Count / 6));
                    float leftside = 0;

                    float rightside = leftside + offsighgrid + this.Offset;

                    float formaladd = 0f;

                    List<TrendValue> orderedlist = item.LineDictionary.Values.ToList();
                    // Entries are laid out in reverse dictionary order. Each band starts Offset
                    // after the point carried in formaladd, and its end becomes the next
                    // formaladd. Continuing the example, the first band is 5 to 47.5 and the
                    // second 52.5 to 95.
                    orderedlist.Reverse();
                    if (orderedlist != null)
                    {
                        for (int i = 0; i < orderedlist.Count; i++)
                        {
                            float f1 = (leftside + this.Offset + formaladd);
                            float f2 = (rightside + formaladd);
                            // Both ends are rounded to one decimal before they are logged and used
                            // for the anchor.
                            f1 = (float)Math.Round(f1, 1);
                            f2 = (float)Math.Round(f2, 1);
                            LogTrace.WriteInfo("20101401 - " + f1.ToString());
                            LogTrace.WriteInfo("20101402 - " + f2.ToString());
                            NDockAxisAnchor anchor = new NDockAxisAnchor(AxisDockZone.Left, false, f1, f2);
                            orderedlist[i].m_Anchor = anchor;
                            orderedlist[i].m_Axis.Anchor = anchor;
                            formaladd = f2;
                        }
                    }
                }
            }
        }
        #region TRANSLATE
        /// <summary>
        /// Builds an item's lookup key from the computer and server strings followed by the
        /// translated item reference, joined without a separator. The translated server and path
        /// become ReferenceCheck's computer and server arguments, and the translated reference its
        /// item path, so the out parameters return the shared server and item objects.
        /// </summary>
        private String GetUniqueID(string sComputer, string sServer, string sItemPath, out UAServer _UAServ, out UAItem _UAItem)
        {
            string sTempServer;
            string sTempPath;
            bool bItemHadNodeIdAlready;
            string strexpertitemref = Interfaces.TranslatePathToExpert(sComputer, sServer, sItemPath, sUAExpertSeperator, out sTempServer, out sTempPath, out bItemHadNodeIdAlready);
            ReferenceCheck(sTempServer, sTempPath, strexpertitemref, bItemHadNodeIdAlready, out _UAServ, out _UAItem);
            return sComputer + sServer + strexpertitemref;
        }
        /// <summary>
        /// Finds or creates the computer, its server and the item in m_Resources, all under
        /// ReferenceLock so concurrent callers see one set of objects. Computers match on
        /// BrowsePath; servers match on Url plus their computer's BrowsePath.
        /// </summary>
        private void ReferenceCheck(string sComputer, string sServer, string sItemPath, bool bItemHadNodeIdAlready, out UAServer _UAServ, out UAItem _UAItem)
        {
            lock (ReferenceLock)
            {
                string sCompTemp = sComputer;
                EComputer foundComputer = (m_Resources.FirstOrDefault(x => x is EComputer && (x as EComputer).BrowsePath == sCompTemp) as EComputer);
                if (foundComputer == null)
                {
                    foundComputer = new EComputer(null, sComputer);
                    m_Resources.Add(foundComputer);
                }

                string sServerTemp = sServer;
                UAServer tempServ = (m_Resources.FirstOrDefault(x => x is UAServer && (x as EServer).Url == sServerTemp && (x as EServer).Computer.BrowsePath == sCompTemp) as UAServer);
                if (tempServ == null)
                {
                    tempServ = new UAServer(foundComputer, sServer);
                    // Each newly created server gets a PropertyChanged handler.
                    tempServ.PropertyChanged += Tempserv_PropertyChanged;
                    m_Resources.Add(tempServ);
                }
                _UAServ = tempServ;
                // A null item path returns only the server, with a null item.
                if (sItemPath == null)
                {
                    _UAItem = null;
                }
                else
                {
                    ReferenceDescription tempDesc = null;
                    // Without a node id from translation, the path becomes an identifier in
                    // namespace index 2; otherwise it is passed to ExpandedNodeId as the whole
                    // node id text.
                    if (!bItemHadNodeIdAlready)
                    {
                        tempDesc = new ReferenceDescription()
                        {
                            NodeId = new ExpandedNodeId(sItemPath, 2),
                            BrowseName = new QualifiedName(sItemPath),
                            DisplayName = new LocalizedText(sItemPath)
                        };
                    }
                    else
                    {
                        tempDesc = new ReferenceDescription()
                        {
                            NodeId = new ExpandedNodeId(sItemPath),
                            BrowseName = new QualifiedName(sItemPath),
                            DisplayName = new LocalizedText(sItemPath)
                        };
                    }
                    // Items are matched on BrowsePath only; the description built above is used
                    // only when no match exists and a new item is created.
                    string sPathTemp = sItemPath;
                    UAItem tempItem = (m_Resources.FirstOrDefault(x => x is UAItem && (x as UAItem).BrowsePath == sPathTemp) as UAItem);
                    if (tempItem == null)
                    {
                        tempItem = new UAItem(_UAServ, tempDesc);
                        m_Resources.Add(tempItem);
                    }
                    _UAItem = tempItem;
                }

            }

        }
        /// <summary>
        /// Handler attached to each server created in ReferenceCheck; it has an empty body, so
        /// property changes have no effect here.
        /// </summary>
        private void Tempserv_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        #endregion TRANSLATE
    }
}
