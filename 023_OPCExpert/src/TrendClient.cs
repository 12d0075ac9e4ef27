/*
 * Builds and runs a trend window for OPC items: it turns each item into a line on a Nevron
 * Cartesian chart, adds a matching summary row to ItemDataGridView, starts or stops live
 * subscriptions, and writes line settings back out for saving. AddLine records each line in two
 * shared collections: ItemsAdded, keyed by an address string, which drives start, stop and config
 * loading, and MainList, one ChartTrend per chart whose LineDictionary maps an EItem to its
 * TrendValue. Methods that touch controls check ItemDataGridView.InvokeRequired and re-invoke
 * themselves through it, so they can be called from worker threads. A saved layout is restored by
 * calling AddLine for each saved TrendValue and then LoadConfigStart or CheckBeforeSaveFile, which
 * reconnect servers and hand over to StartTrending or to a history request. Save reads back only
 * the first chart in MainList.
 */
using ApplicationSettings;
using Automation;
using CommonInterfaces;
using CommonInterfaces.Appl;
using CommonInterfaces.Configuration;
using CommonInterfaces.Modals;
using CommonInterfaces.Themes;
using Events;
using HistoricalData;
using ItemWindow.Methods;
using License;
using Nevron.Chart;
using Nevron.Chart.Data;
using Nevron.Chart.Dom;
using Nevron.Chart.Windows.TestColorScheme;
using Nevron.Dom;
using Nevron.GraphicsCore;
using Nevron.Maestro;
using Nevron.Presentation.Windows;
using Nevron.Presentation.Windows.Forms;
using Nevron.SmartShapes;
using Nevron.System;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.Winforms.Native;
using OpcClientControls;
using OPCExpert.Modals;
using ItemWindow.Properties;
using OPCExpert.TrendingObjects;
using Opc.Ua;
using OpcNetApi;
using OpcNetApi.Com.Da;
using OpcNetApi.Utility;
using Resources;
using RestService.Models;
using RestService.Modals;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using Utility;
using Xi.Common.Controls;
using Xi.Contracts;
using Xi.Contracts.Constants;
using Xi.Contracts.Form_Event;
using Xi.Contracts.Listener;
using Xi.Contracts.Modals;
using Xi.Controls.SimGauge;
using Xi.Tools.Controls;
using Xi.Tools.Converters;
using Opc.Hda;
using Event;

namespace OPCExpert
{
    public partial class TrendClient : System.Windows.Forms.Form, IXmlSerializable
    {
        #region Add line methods
        /// <summary>
        /// Creates a chart, add a line to the chart, as well
        /// as the size, color, and starting value. This also sets
        /// the interval of the timer that updates the chart.
        /// </summary>
        /// <returns>
        /// true if line is added. False if line already exist
        /// </returns>
        public bool AddLine(EItem _item, NCartesianChart PreMadeChart, TrendValue _SavedItem)
        {

            #region Check for invoke
            // Called off the UI thread, the call is run synchronously on the control's thread and
            // this copy returns true without looking at the result of that call.
            if (ItemDataGridView.InvokeRequired)
            {
                delboolItemChart del = new delboolItemChart(AddLine);
                ItemDataGridView.Invoke(del, new object[] { _item, PreMadeChart, _SavedItem });
                return true;
            }
            #endregion
            #region Server set up
            // The server label is the ProgID, except for CSVServerOLD, which uses its friendly
            // name, and servers with no ProgID, which fall back to their Url; UA items are named
            // by their NodeId text rather than their browse path.
            string computerName = _item.Server.Computer.BrowsePath;
            string ServerName = _item.Server.ProgID;
            if (_item.Server is CSVServerOLD)
            {
                ServerName = _item.Server.UserFriendlyName;
            }
            else if (ServerName == null)
                ServerName = _item.Server.Url;
            string ItemName = _item.BrowsePath;
            if (_item is UAItem)
                ItemName = (_item as UAItem).Item.NodeId.ToString();
            
            #endregion
            #region Tag set up
            #endregion
            #region TrendValue setup
            //This is the unque value that is created using the computer, Server, and ItemStrings.
            // This unque ID, is also what is printed out in the table view

            UAServer server = null;
            UAItem item = null;
            // GetUniqueID also returns, through its out parameters, the UAServer and UAItem that
            // the trend value wraps; from here on the method works with value.m_Item rather than
            // with _item.
            string textKey = GetUniqueID(computerName, ServerName, ItemName, out server, out item);
            TrendValue value = null;
            if (_SavedItem == null)
            {
                value = new TrendValue(item, key);
            }
            else
            {
                // For a reloaded line, the resolved item replaces the stored one, and item.Tag is
                // set so the item leads back to its TrendValue.
                value = _SavedItem;
                value.m_Item = item;
                item.Tag = value;
            }
            //We are setting up the format of the Trend Value saving settings
            //First I have the saves of the from.
            value.Settings.FormLocationX = this.Location.X;
            value.Settings.FormLocationY = this.Location.Y;
            value.Settings.FormWidth = this.Width;
            value.Settings.FormHeight = this.Height;

            #endregion
            #region Check if chart alread contains point
            // The duplicate test runs over every chart, and it runs before any series or grid row
            // exists, so a rejected item leaves the chart and table unchanged.
            for (int i = 0; i < MainList.Count(); i++)
                if (MainList[i].LineDictionary.ContainsKey(value.m_Item))
                    return false;
            #endregion
                #region Creating Chart
            // With no chart given, AddChart makes a new one. A given chart only gets its
            // TrendValue link later if it is found by reference in MainList.
            NCartesianChart chart;
            if (PreMadeChart == null)
                chart = AddChart();
            else
                chart = PreMadeChart;
            #endregion
            #region Line Color and new Style set up
            /// Genorates a random color
            /// the lines color is added to the list
            /// the list is used so we can make sure randome colors are unque.
            /// This method, only do this if ther is no line color.
            Color seriesColor = Color.FromArgb(rdn.Next(1, 200), rdn.Next(1, 200), rdn.Next(1, 200));
            // A colour whose R, G and B are all zero counts as unset. The random colour above uses
            // components from 1 to 199, so it is never black and keeps this test meaningful. For
            // example, a saved (0,0,0) is replaced by a random colour such as (37,150,12), while a
            // saved (200,10,10) is kept and used for the series.
            if (value.Settings.LineColor.R == 0 && value.Settings.LineColor.B == 0 && value.Settings.LineColor.G == 0)
                value.Settings.LineColor = seriesColor;
            else
                seriesColor = value.Settings.LineColor;

            NLineSeriesBase lineSeries;

            // bStepLine chooses between a step series, drawn as tape, and a plain line series.
            // Both use the line colour and the width iSize, and both have UseXValues set, so each
            // point's X value, which Save reads back as an OLE date, places it on the time axis.
            if (value.Settings.bStepLine)
            {
                NStepLineSeries Step = (NStepLineSeries)chart.Series.Add(SeriesType.StepLine);
                Step.Name = value.m_Item.BrowsePath;
                Step.LineSegmentShape = LineSegmentShape.Tape;
                Step.BorderStyle.Color = seriesColor;
                Step.BorderStyle.Width = new NLength(iSize);
                Step.DepthPercent = 50;
                Step.DataLabelStyle.Visible = false;
                Step.UseXValues = true;
                Step.Values.ValueFormatter = new NNumericValueFormatter("0.0");
                KnownColor[] knownColors = (KnownColor[])Enum.GetValues(typeof(KnownColor));
                KnownColor randomColorName = knownColors[rdn.Next(knownColors.Length)];
                Step.FillStyle = new NColorFillStyle(seriesColor);
                // The border colour is read back from the fill just set, so border and fill show
                // the same colour.
                Step.BorderStyle.Color = Step.FillStyle.GetPrimaryColor().ToColor();
                lineSeries = Step;
            }
            else
            {
                NLineSeries Line = (NLineSeries)chart.Series.Add(SeriesType.Line);
                Line.Name = value.m_Item.BrowsePath;
                Line.LineSegmentShape = LineSegmentShape.Line;
                Line.BorderStyle.Color = seriesColor;
                Line.BorderStyle.Width = new NLength(iSize);
                Line.DepthPercent = 50;
                Line.MultiLineMode = MultiLineMode.Series;
                Line.DataLabelStyle.Visible = false;
                Line.UseXValues = true;
                Line.Values.ValueFormatter = new NNumericValueFormatter("0.0");
                // Only the plain line series gets margin inflation turned off and sampling turned
                // on; the step series keeps the library defaults for both.
                Line.Tag = -1;
                Line.InflateMargins = false;
                Line.SamplingMode = SeriesSamplingMode.Enabled;
                KnownColor[] knownColors = (KnownColor[])Enum.GetValues(typeof(KnownColor));
                KnownColor randomColorName = knownColors[rdn.Next(knownColors.Length)];
                Line.FillStyle = new NColorFillStyle(seriesColor);
                Line.BorderStyle.Color = Line.FillStyle.GetPrimaryColor().ToColor();
                lineSeries = Line;
            }

            #endregion
            #region Row Set up for TableView
            // Created the Row setting for the Table View
            DataGridViewRow row = new DataGridViewRow();
            // Five cells in column order: a colour swatch, the friendly name, the latest value,
            // then the minimum and maximum, which stay "N/A" until data arrives.
            object[] rows = new object[5];
            rows[0] = ""; // We are using this to show the color of the line
            //Second is the UserFriendlyName that is defined in the CSVServer, OPCServer, or whatever server type
            rows[1] = value.m_Item.UserFriendlyName;
            //This shows the first value of the data set
            if (value.m_Item.Properties.Value is ItemValueCollection)
            {
                // For a value collection the newest entry is taken as the last element, so a
                // collection holding 5, 7 and 9 shows "9"; an empty collection or a null value
                // shows "N/A".
                if ((value.m_Item.Properties.Value as ItemValueCollection).Count > 0)
                    rows[2] = (value.m_Item.Properties.Value as ItemValueCollection)[(value.m_Item.Properties.Value as ItemValueCollection).Count - 1].Value.ToString();
                else
                    rows[2] = "N/A";
            }
            else
        if (value.m_Item.Properties.Value != null)
                rows[2] = value.m_Item.Properties.Value.ToString();
            else
                rows[2] = "N/A";

            rows[3] = "N/A";            //this is where the min of the data will go, once a value is added
            rows[4] = "N/A";            //this is where the max of the data will go, once a value is added
            row.CreateCells(ItemDataGridView, rows);

            //this is setting the line color for the TableView
            DataGridViewCellStyle style = new DataGridViewCellStyle();
            //Set the line color for the TableView
            style.BackColor = seriesColor;
            //Set the style color to be the same. So nothing looks odd
            style.ForeColor = seriesColor;
            // Back and fore colour are the same and the cell text is empty, so the first cell
            // shows as a solid block of the line's colour.
            row.Cells[0].Style = style;
            //Set the alignment of the cells
            row.Cells[1].Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            row.Cells[2].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            row.Cells[3].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            row.Cells[4].Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            // The row default centres content; the per-cell alignments set above take precedence
            // over it.
            row.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            //This is the TrendValue connected to the row. So if we click on a row. We have the value
            row.Tag = value;
            //We add the row
            ItemDataGridView.Rows.Add(row);
            //we resize the table to make sure we can see the data
            ReSizeListViewPanel();
            #endregion
            #region Chart Axis set up

            // Each line gets its own vertical axis docked front-left, so lines with very different
            // ranges can share one chart.
            NAxis axis = chart.Axes.AddCustomAxis(AxisOrientation.Vertical, AxisDockZone.FrontLeft);
            bool bAxis = false;
            // When the axis is not fixed, the content view lets the axis fit the data. When it is
            // fixed, iAxisMin to iAxisMax is the visible range. In both cases a non-zero stored
            // anchor marks a saved layout through bAxis, which later skips auto-sizing.
            if (!value.Settings.bSetAxis)
            {
                //we are using automatic, so it picks the min and max value
                axis.View = new NContentAxisView();

                lineSeries.VerticalAxisRangeMode = AxisRangeMode.ViewRange;
                axis.Anchor.BeginPercent = value.Settings.AnchorBeginPercent;
                axis.Anchor.EndPercent = value.Settings.AnchorEndPercent;
                if (value.Settings.AnchorBeginPercent != 0 || value.Settings.AnchorEndPercent != 0)
                    bAxis = true;

            }
            else
            {
                //Add the range of the axist
                axis.View = new NRangeAxisView(new NRange1DD(value.Settings.iAxisMin, value.Settings.iAxisMax), true, true);
                axis.Anchor.BeginPercent = value.Settings.AnchorBeginPercent;
                axis.Anchor.EndPercent = value.Settings.AnchorEndPercent;
                if (value.Settings.AnchorBeginPercent != 0 || value.Settings.AnchorEndPercent != 0)
                    bAxis = true;

            }
            AxisIsOverLapping();
            // The series is removed from the primary Y axis so that only its own custom axis
            // scales it.
            lineSeries.DisplayOnAxis(StandardAxis.PrimaryY, false);
            //Show the series on the custom axis
            lineSeries.DisplayOnAxis(axis.AxisId, true);
            axis.ScrollBar.Visible = true;
            //This is the new axis for the vertical
            // Confingure the zooming keybount, mouse action keys,
            // autoscale on mouse button, and gesture zooming
            ConfigureRangeSelections(chart, axis);

            //This receives events when the user changed the axis
            NAxisCursor axisCursor = new NAxisCursor();
            // The cursor covers the custom axis but is placed on the primary X axis; changes to it
            // raise OnValueChanged, and it follows the mouse on Alt+Shift or on scroll.
            axisCursor.BeginEndAxis = axis.AxisId;
            axisCursor.ValueChanged += new EventHandler(OnValueChanged);
            axisCursor.SynchronizeOnMouseAction = Nevron.Chart.Windows.MouseAction.AltShift | Nevron.Chart.Windows.MouseAction.Scroll;
            chart.Axis(StandardAxis.PrimaryX).Cursors.Add(axisCursor);
            // Majorlines set up
            //This is how the line in the middle is set up. Tic marks, bar, size
            NLinearScaleConfigurator MyAx = new NLinearScaleConfigurator();
            MyAx.RulerStyle.BorderStyle.Color = seriesColor;
            MyAx.RulerStyle.BorderStyle.Width = new NLength((float)(iSize * 2));
            MyAx.RulerStyle.Shape = ScaleLevelShape.Bar;
            MyAx.InnerMajorTickStyle.LineStyle.Color = seriesColor;
            MyAx.OuterMajorTickStyle.LineStyle.Color = seriesColor;
            MyAx.LabelStyle.TextStyle.FillStyle = new NColorFillStyle(seriesColor);
            //makes sure the label are ok.
            MyAx.LabelStyle.KeepInsideRuler = true;
            //removes the white line in the middle, only selectes the back to be white.
            MyAx.MajorGridStyle.SetShowAtWall(ChartWallType.Back, true);
            MyAx.MajorGridStyle.LineStyle.Color = Color.LightGray;
            MyAx.MajorGridStyle.LineStyle.Width = new NLength(0.01f);

            //NScaleStripStyle
            NScaleStripStyle strip = new NScaleStripStyle();
            strip.FillStyle = new NColorFillStyle(Color.White);
            strip.SetShowAtWall(ChartWallType.Back, true);
            strip.Interlaced = false;
            strip.Length = 1;
            strip.Interval = 0;
            MyAx.StripStyles.Add(strip);
            axis.ScaleConfigurator = MyAx;
            #endregion
            #region Labels for the points

            // Four helper point series follow, used for labels, a cross-hair, a cross-hair point
            // and an item icon, plus one for the actual data points. Each is bound to the same
            // custom axis and hidden from the primary Y and depth axes, so it lines up with the
            // line series on both axes.
            NPointSeries PointLabel = new NPointSeries();
            PointLabel.UseXValues = true;
            PointLabel.MarkerStyle.Visible = false;
            PointLabel.DataLabelStyle.Format = "<label>";
            PointLabel.BorderStyle.Width = new NLength(0);
            PointLabel.FillStyle.SetTransparencyPercent(100);
            PointLabel.DataLabelStyle.TextStyle.BackplaneStyle.Visible = false;
            PointLabel.DataLabelStyle.TextStyle.StringFormatStyle.HorzAlign = Nevron.HorzAlign.Left;
            PointLabel.DataLabelStyle.TextStyle.StringFormatStyle.VertAlign = VertAlign.Center;
            PointLabel.DataLabelStyle.VertAlign = VertAlign.Bottom;
            // The label series starts with one empty label.
            PointLabel.Labels.Add("");

            chart.Series.Add(PointLabel);
            PointLabel.DisplayOnAxis(StandardAxis.PrimaryY, false);
            PointLabel.DisplayOnAxis(axis.AxisId, true);
            PointLabel.DisplayOnAxis(StandardAxis.Depth, false);
            PointLabel.DisplayOnAxis(axis.AxisId, true);
            #endregion
            #region Cross Hair line
            NPointSeries Cross = new NPointSeries();
            Cross.UseXValues = true;
            Cross.MarkerStyle.Visible = false;
            Cross.PointShape = PointShape.LineDiagonalCross;
            Cross.BorderStyle.Width = new NLength(10);
            Cross.BorderStyle.Color = Color.DarkRed;
            Cross.Size = new NLength(3);
            Cross.DataLabelStyle.Visible = false;
            chart.Series.Add(Cross);
            Cross.DisplayOnAxis(StandardAxis.PrimaryY, false);
            Cross.DisplayOnAxis(axis.AxisId, true);
            Cross.DisplayOnAxis(StandardAxis.Depth, false);
            #endregion
            #region Cross Hair line point
            NPointSeries Cross_Line = new NPointSeries();
            Cross_Line.UseXValues = true;
            Cross_Line.MarkerStyle.Visible = false;
            Cross_Line.PointShape = PointShape.LineDiagonalCross;
            Cross_Line.BorderStyle.Width = new NLength(10);
            Cross_Line.BorderStyle.Color = Color.DarkRed;
            Cross_Line.Size = new NLength(3);
            Cross_Line.DataLabelStyle.Visible = false;
            chart.Series.Add(Cross_Line);
            Cross_Line.DisplayOnAxis(StandardAxis.PrimaryY, false);
            Cross_Line.DisplayOnAxis(axis.AxisId, true);
            Cross_Line.DisplayOnAxis(StandardAxis.Depth, false);
            #endregion
            #region Item Point image
            // The item icon is a 10 by 10 custom shape that uses the OpcItem resource image as its
            // background.
            NPointSeries Item = new NPointSeries();
            Item.UseXValues = true;
            Item.MarkerStyle.Visible = false;
            Item.PointShape = PointShape.Custom;
            NSmartShape item_image = new NSmartShape();
            item_image.BackgroundImage = Properties.Resources.OpcItem.ToBitmap();
            item_image.Height = 10;
            item_image.Width = 10;
            Item.CustomShape = item_image;
            Item.BorderStyle.Width = new NLength(10);
            Item.BorderStyle.Color = Color.DarkRed;
            Item.Size = new NLength(10);
            Item.DataLabelStyle.Visible = false;
            chart.Series.Add(Item);
            Item.DisplayOnAxis(StandardAxis.PrimaryY, false);
            Item.DisplayOnAxis(axis.AxisId, true);
            Item.DisplayOnAxis(StandardAxis.Depth, false);
            #endregion
            #region Actual Points
            NPointSeries points = new NPointSeries()
            {
                UseXValues = true,
                MarkerStyle = { Visible = false },
                PointShape = PointShape.Sphere,
                Size = new NLength(2),
                BorderStyle = { Width = new NLength(5), Color = seriesColor },
                DataLabelStyle = { Visible = false }
            };
            // The data points end up drawn at size 1, not the 2 given in the initializer.
            points.Size = new NLength(1);
            chart.Series.Add(points);
            points.DisplayOnAxis(StandardAxis.PrimaryY, false);
            points.DisplayOnAxis(axis.AxisId, true);
            points.DisplayOnAxis(StandardAxis.Depth, false);
            #endregion

            #region Chart Wall and defualts
            // A new chart gets a new ChartTrend holding a dictionary with this one line, its tag
            // text and the item's update rate. The series, axis and cursor built above are handed
            // to the TrendValue through SetChartValues, which is how later updates reach them.
            if (PreMadeChart == null)
            {
                Dictionary<EItem, TrendValue> ChartDic = new Dictionary<EItem, TrendValue>();
                value.SetChartValues(lineSeries, axis, chart, axisCursor, PointLabel, Cross, Cross_Line, Item, points);
                int iUpdateRate = value.m_Item.Properties.UpdateRate;
                ChartDic.Add(value.m_Item, value);
                MainList.Add(new ChartTrend(chart, ChartDic, chart.Tag.ToString(), iUpdateRate));
                TrendBackColor = SystemColors.Control;
                if (TrendBackColor.R == 0 && TrendBackColor.G == 0 && TrendBackColor.B == 0 && TrendBackColor.A == 0)
                {
                    // The background colour is read from or written to the first chart in
                    // MainList, which is not necessarily the chart just created.
                    NColorFillStyle fill = (NColorFillStyle)MainList[0].m_Chart.BackgroundFillStyle;
                    TrendBackColor = fill.Color;
                }
                else
                {
                    NColorFillStyle fill = (NColorFillStyle)MainList[0].m_Chart.BackgroundFillStyle;
                    fill.Color = TrendBackColor;
                    NChartWall back = MainList[0].m_Chart.Wall(ChartWallType.Back);
                    back.FillStyle = new NColorFillStyle(TrendBackColor);
                }

                NOrdinalScaleConfigurator DepthScaleConfigurator = chart.Axis(StandardAxis.Depth).ScaleConfigurator as NOrdinalScaleConfigurator;
                // The depth axis gets one ordinal label per line, taken from the number of lines
                // already on the chart. The first line is labelled "0", and a third line added to
                // an existing chart gets "2".
                DepthScaleConfigurator.Labels.Add("0");

                // The selection moves to the first chart in the list, not to the one just added.
                CurrentSelectedChart = MainList[0];
            }

            else
            {
                // For a given chart, the TrendValue is linked and stored only if that chart is
                // found in MainList and does not already hold the item.
                for (int i = 0; i < MainList.Count(); i++)
                {
                    if (MainList[i].m_Chart == chart)
                    {
                        if (!MainList[i].LineDictionary.ContainsKey(value.m_Item))
                        {
                            NOrdinalScaleConfigurator DepthScaleConfigurator = MainList[i].m_Chart.Axis(StandardAxis.Depth).ScaleConfigurator as NOrdinalScaleConfigurator;
                            DepthScaleConfigurator.Labels.Add(MainList[i].LineDictionary.Count().ToString());

                            value.SetChartValues(lineSeries, axis, chart, axisCursor, PointLabel, Cross, Cross_Line, Item, points);
                            MainList[i].LineDictionary.Add(value.m_Item, value);
                        }
                    }
                }
            }
            #endregion
            #region resize the control depening of the Item size.
            // With no saved anchors the charts are auto-sized; with saved anchors auto-sizing is
            // skipped and only AxisIsOverLapping runs.
            if (!bAxis)
                AutoSizeCharts();
            else
                AxisIsOverLapping();
            #endregion
            #region Update the timer interval
            // The timer interval only ever goes down to the fastest item rate, and a rate of -1 is
            // ignored. For example, a 1000 ms timer drops to 250 for a 250 ms item, and a later
            // 500 ms item leaves it at 250.
            if (timer1.Interval > value.m_Item.Properties.UpdateRate && value.m_Item.Properties.UpdateRate != -1)
                timer1.Interval = value.m_Item.Properties.UpdateRate;
            #endregion
            // The ItemsAdded key joins the DirectoryPath names with no separator, so "Plant",
            // "Line1" and "Temp" give "PlantLine1Temp". An item with no path uses its friendly
            // name instead.
            string AddressString = "";
            if (value.m_Item.DirectoryPath.Count == 0)
                AddressString = value.m_Item.UserFriendlyName;
            else
            {
                foreach (var address in value.m_Item.DirectoryPath)
                {
                    AddressString += address.Name;
                }
            }
            ItemsAdded.Add(AddressString, value);
            bool AddToQA8 = false;
            AddToQA8 = true;
            SetCursorToDefault();

            return true;

        }
        /// <summary>
        /// Moves the splitter so the grid panel below is tall enough for every row.
        /// </summary>
        private void ReSizeListViewPanel()
        {
            if (ItemDataGridView.Rows.Count > 0)
            {
                // DataGridViewElementStates.None matches all rows, so iWidth holds their total
                // height, not a width.
                int iWidth = ItemDataGridView.Rows.GetRowsHeight(DataGridViewElementStates.None);
                // Example: a 600 px form with three 22 px rows gives 600 - (125 + 66) = 409. A
                // very full grid is clamped to Panel1MinSize so the chart panel never drops below
                // its minimum.
                splitContainer1.SplitterDistance = Math.Max(splitContainer1.Panel1MinSize, this.Height - (125 + iWidth));
            }
        }
        /// <summary>
        ///Shows the progress bar on the form.
        /// </summary>
        /// <param name="pBar"> Progress bar to be shown</param>
        private void ShowProgress(CustomProgressBar pBar)
        {
            if (ItemDataGridView.InvokeRequired)
            {
                delvoidCustomProgressBar del = new delvoidCustomProgressBar(ShowProgress);
                ItemDataGridView.Invoke(del, new object[] { pBar });
            }
            else
            {
                try
                {
                    // ShowDialog blocks the UI thread until the bar is closed through
                    // StopProgress, and any exception it raises is ignored.
                    pBar.ShowDialog();
                }
                catch (Exception e)
                {

                }
            }
        }
        /// <summary>
        /// Closes the progress bar on the form.
        /// </summary>
        /// <param name="pBar"> Progress bar to be closed</param>
        private void StopProgress(CustomProgressBar pBar)
        {
            if (ItemDataGridView.InvokeRequired)
            {
                delvoidCustomProgressBar del = new delvoidCustomProgressBar(StopProgress);
                // Closing is marshalled to the UI thread, the thread that called ShowDialog in
                // ShowProgress.
                ItemDataGridView.Invoke(del, new object[] { pBar });
            }
            else
                pBar.Close();
        }
        /// <summary>
        ///  Used to show message boxes.
        /// </summary>
        /// <param name="s">The string that is to be shown in the messagebox</param>
        private void ShowMessage(string s)
        {
            if (ItemDataGridView.InvokeRequired)
            {
                delvoidstring del = new delvoidstring(ShowMessage);
                // Passing this as owner keeps the message box over the trend form.
                ItemDataGridView.Invoke(del, new object[] { s });
            }
            else
                MessageBox.Show(this, s);
        }
        /// <summary>
        /// This will start the thread to call StartFromSaveFile which
        /// makes sure the servers are connected beforing starting up
        /// </summary>
        public void CheckBeforeSaveFile()
        {
            // A background thread is used because StartFromSaveFile can wait a long time for
            // servers. Marking it as a background thread means it does not keep the process alive
            // on exit.
            Thread mThread = new Thread(StartFromSaveFile);
            mThread.IsBackground = true;
            mThread.Start();
        }
        /// <summary>
        /// Load the config file with the supplieds settings.
        /// </summary>
        public void LoadConfigStart()
        {
            // DateTime's default value (year 1) means "not set yet". The first item seen always
            // replaces it, and after that the earliest start and the latest end win. For example,
            // starts of 08:00 and 07:30 give 07:30.
            DateTime dLiveStart = new DateTime();
            DateTime dLiveEnd = new DateTime();
            bool bLiveStart = false;
            foreach (KeyValuePair<string, TrendValue> value in ItemsAdded)
            {
                DateTime StartDate = value.Value.Settings.dStartTime;
                if (StartDate < dLiveStart || dLiveStart == new DateTime())
                    dLiveStart = StartDate;
                DateTime EndDate = value.Value.Settings.dEndTime;
                if (EndDate > dLiveEnd || dLiveEnd == new DateTime())
                    dLiveEnd = EndDate;
                // bLiveStart is overwritten on each pass, so it ends up holding the bLive flag of
                // the last item enumerated.
                bLiveStart = value.Value.Settings.bLive;
            }
            if (dLiveStart == new DateTime())
            {
                // With no saved start, the window is the last six minutes; at 10:00 that is 09:54
                // to 10:00.
                dLiveStart = DateTime.Now;
                dLiveStart = dLiveStart.Subtract(new TimeSpan(0, 6, 0));
            }
            if (dLiveEnd == new DateTime())
                dLiveEnd = DateTime.Now;

            bool bConnected = true;
            // This loops while the first point's server is not in the Asynchronous state,
            // reconnecting if needed. It exits once that server reports Asynchronous, or when its
            // connect fails. ItemsAdded must not be empty, or First() throws.
            do
            {
                // ItemsAdded.First() is read again on each pass, so the loop keeps watching the
                // first item's server.
                if (!ItemsAdded.First().Value.m_Item.Server.Connected)
                    ItemsAdded.First().Value.m_Item.Server.Connect();
                if (ItemsAdded.First().Value.m_Item.Server.State == EServer.ServerState.Asynchronous)
                {
                    bConnected = false;
                }
                else
                    Thread.Sleep(100);
            } while (bConnected == true && ItemsAdded.First().Value.m_Item.Server.Connected);

            if (bLiveStart)
            {
                foreach (KeyValuePair<string, TrendValue> value in ItemsAdded)
                {
                    // In live mode every line restarts from the earliest saved start time before
                    // subscriptions begin.
                    value.Value.Settings.dStartTime = dLiveStart;
                }
                StartTrending();
            }
            else
            {
                // Saved non-live trends are not subscribed; the menu is set to offer starting, and
                // only the saved time range is requested as history.
                liveToolStripMenuItem.Text = "Start Updates";
                bLive = false;
                CheckforHistory(dLiveStart, dLiveEnd);
            }
        }
        /// <summary>
        /// Attempts to start all item if the servers reconnects.
        /// </summary>
        private void StartFromSaveFile()
        {
            foreach (KeyValuePair<string, TrendValue> value in ItemsAdded)
            {
                EItem item = value.Value.m_Item;

                // For each disconnected server this waits with no time limit, polling every 100
                // ms, so it must run on a worker thread such as the one from CheckBeforeSaveFile.
                if (item.Server.Connected == false)
                {
                    item.Server.StartReconnect(new object[] { 0 });
                    while (item.Server.Connected == false)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            // From the worker thread the method calls itself again on the UI thread. That second
            // pass goes through the wait loop again, and it returns at once only while every
            // server is still connected; only then does StartTrending run.
            if (ItemDataGridView.InvokeRequired)
            {
                delvoidvoid del = new delvoidvoid(StartFromSaveFile);
                ItemDataGridView.Invoke(del);
            }
            else
                StartTrending();
        }
        /// <summary>
        /// Starts Trending the items incoming data.
        /// </summary>
        public void StartTrending()
        {
            if (ItemDataGridView.InvokeRequired)
            {
                delvoidvoid del = new delvoidvoid(StartTrending);
                ItemDataGridView.Invoke(del);
            }
            else
            {
                // Controls are enabled and a marquee bar is shown from its own thread, so the bar
                // can be displayed while this UI thread is busy with reconnects and subscriptions.
                SetEnabled(true);
                this.pStartBar = new CustomProgressBar();
                pStartBar.StatusText = "Subcribing to items...";
                pStartBar.Text = "Starting Trend";
                pStartBar.SetStyle(ProgressBarStyle.Marquee);
                pStartBar.SetLocation(this.Location.X + (this.Width / 2), this.Location.Y + (this.Height / 2));

                Thread progThread = new Thread(() => ShowStartProgress(pStartBar));
                progThread.IsBackground = true;
                progThread.Start();


                foreach (KeyValuePair<string, TrendValue> value in ItemsAdded)
                {

                    EItem item = value.Value.m_Item;
                    // This reconnect wait runs on the UI thread, so it waits at most one reconnect
                    // period per server; a server still down is reported by SubscribeItems.
                    if (item.Server.Connected == false)
                    {
                        item.Server.StartReconnect(new object[] { 0 });
                        // The wait is ReconnectTime times 10 polls of 100 ms each, so a
                        // ReconnectTime of 5 allows 50 polls, about 5 seconds.
                        for (int wait = 0; item.Server.Connected == false && wait < item.Server.ReconnectTime * 10; wait++)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }


                for (int i = 0; i < ItemDataGridView.Rows.Count; i++)
                {
                    // Every row is deselected before trending starts.
                    ItemDataGridView.Rows[i].Selected = false;
                }
                // A single-item trend takes the item's friendly name as the window title and
                // stores it as FormName for saving.
                if (ItemsAdded.Count() == 1)
                {
                    this.Text = ItemsAdded.ElementAt(0).Value.m_Item.UserFriendlyName;
                    ItemsAdded.ElementAt(0).Value.Settings.FormName = this.Text;
                }

                Dictionary<Resources.EServer, List<Resources.EItem>> DictItems = new Dictionary<Resources.EServer, List<Resources.EItem>>();

                // Items are grouped by server under RequestDataTimerLock, the same lock
                // StopTrending takes, so each server can be subscribed with one call.
                lock (RequestDataTimerLock)
                {
                    foreach (KeyValuePair<string, TrendValue> items in ItemsAdded)
                    {
                        //Add the to the dictionary to be requested later
                        if (!DictItems.ContainsKey(items.Value.m_Item.Server))
                        {
                            DictItems.Add(items.Value.m_Item.Server, new List<Resources.EItem>());
                        }
                        DictItems[items.Value.m_Item.Server].Add(items.Value.m_Item);
                    }
                }


                //Enabled the Stop Trending.
                //Mean live updates are happening
                bLive = true;
                liveToolStripMenuItem.Text = "Stop Updates";
                foreach (KeyValuePair<Resources.EServer, List<Resources.EItem>> items in DictItems)
                {
                    // bFirstUpdate is set again before each server's subscription.
                    bFirstUpdate = true;
                    // The whole server group uses the first item's rate. A -1 rate on that first
                    // item is replaced by 1000 ms and written back to the item's properties.
                    if (items.Value[0].Properties.UpdateRate == -1)
                        items.Value[0].Properties.UpdateRate = 1000;
                    SubscribeItems(items.Value, items.Value[0].Properties.UpdateRate);
                }
                if (DisplayTimer == null)
                {
                    // The display timer is created only once. A period of -1 makes it fire a
                    // single time after iFastestUpdateRate ms, so further ticks depend on the
                    // timer being changed again.
                    DisplayTimer = new System.Threading.Timer(DisplayTimer_Tick, null, iFastestUpdateRate, -1);

                }
            }
        }
        private void StopTrending()
        {

            if (ItemDataGridView.InvokeRequired)
            {
                delvoidvoid del = new delvoidvoid(StopTrending);
                ItemDataGridView.Invoke(del);
            }
            else
            {
                // The same single-item title rule as StartTrending is applied, so the title and
                // FormName stay in line when updates stop.
                if (ItemsAdded.Count() == 1)
                {
                    this.Text = ItemsAdded.ElementAt(0).Value.m_Item.UserFriendlyName;
                    ItemsAdded.ElementAt(0).Value.Settings.FormName = this.Text;
                }
                Dictionary<Resources.EServer, List<Resources.EItem>> DictItems = new Dictionary<Resources.EServer, List<Resources.EItem>>();

                // Grouping matches StartTrending, so each server gets one unsubscribe call.
                lock (RequestDataTimerLock)
                {
                    foreach (KeyValuePair<string, TrendValue> pair in ItemsAdded)
                    {

                        if (!DictItems.ContainsKey(pair.Value.m_Item.Server))
                        {
                            DictItems.Add(pair.Value.m_Item.Server, new List<Resources.EItem>());
                        }
                        DictItems[pair.Value.m_Item.Server].Add(pair.Value.m_Item);

                    }
                }
                bLive = false;
                //Changes the Live Update menu item to say start updates
                liveToolStripMenuItem.Text = "Start Updates";
                foreach (KeyValuePair<Resources.EServer, List<Resources.EItem>> items in DictItems)
                {
                    // Each list was created together with its first item, so Value[0] always
                    // exists; its rate is passed for the whole group, as it was when subscribing.
                    UnsubscribeItems(items.Value, items.Value[0].Properties.UpdateRate);
                }
            }
        }

        /// <summary>
        /// Copies the state of each line on the first chart into its settings and returns the
        /// TrendValues to be serialized.
        /// </summary>
        public List<TrendValue> Save()
        {
            List<TrendValue> Items = new List<TrendValue>();
            // Only MainList[0] is read, and every line on it must hold at least one point, because
            // both its first and last X values are read.
            foreach (KeyValuePair<EItem, TrendValue> de in MainList[0].LineDictionary)
            {
                // X values are OLE automation dates, so the first and last points give the saved
                // start and end of the trend.
                de.Value.Settings.dStartTime = DateTime.FromOADate((double)de.Value.m_Line.XValues[0]);
                de.Value.Settings.dEndTime = DateTime.FromOADate((double)de.Value.m_Line.XValues[de.Value.m_Line.XValues.Count - 1]);
                de.Value.Settings.bLive = bLive;
                de.Value.Settings.FormName = this.Text;
                // Both branches store the axis's current anchor percentage. A non-zero value saved
                // here makes AddLine skip auto-sizing when the file is loaded again.
                if (de.Value.m_Axis.Anchor.BeginPercent != 0)
                    de.Value.Settings.AnchorBeginPercent = de.Value.m_Axis.Anchor.BeginPercent;
                else
                    de.Value.Settings.AnchorBeginPercent = 0;
                if (de.Value.m_Axis.Anchor.EndPercent != 0)
                    de.Value.Settings.AnchorEndPercent = de.Value.m_Axis.Anchor.EndPercent;
                else
                    de.Value.Settings.AnchorEndPercent = 0;
                Items.Add(de.Value);
            }
            return Items;
        }

        #endregion
    }
}
