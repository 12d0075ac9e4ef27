using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Opc.Ua;
using Opc.Ua.Server;
using Resources.Modals;
using Xunit;

namespace ResourceClassesUA.Tests
{
    /// <summary>
    /// The trend window (051's TrendClient) on a UA server with history: a small server on the stand-in's
    /// transport that answers a raw history read with the values it holds for each node.
    /// </summary>
    public class TrendClientTests : IDisposable
    {
        private const string Url = "opc.tcp://localhost:62591/opcexpertarchiveserver";
        private readonly HistoryServer m_host = new HistoryServer();

        public TrendClientTests()
        {
            var configuration = new ApplicationConfiguration
            {
                ApplicationName = "History",
                ApplicationUri = "urn:localhost:History",
                ApplicationType = ApplicationType.Server,
                ServerConfiguration = new ServerConfiguration()
            };
            configuration.ServerConfiguration.BaseAddresses.Add(Url);
            m_host.Start(configuration);
        }

        public void Dispose()
        {
            m_host.Stop();
        }

        /// <summary>Answers a raw history read from the values held per node, oldest first, within the time range.</summary>
        private class HistoryServer : StandardServer
        {
            public readonly List<DataValue> Values = new List<DataValue>();

            public override ResponseHeader HistoryRead(RequestHeader requestHeader, ExtensionObject historyReadDetails, TimestampsToReturn timestampsToReturn, bool releaseContinuationPoints, HistoryReadValueIdCollection nodesToRead, out HistoryReadResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
            {
                var raw = (ReadRawModifiedDetails)historyReadDetails.Body;
                results = new HistoryReadResultCollection();
                foreach (HistoryReadValueId node in nodesToRead)
                {
                    var data = new HistoryData();
                    data.DataValues.AddRange(Values.Where(v => v.SourceTimestamp >= raw.StartTime && v.SourceTimestamp <= raw.EndTime)
                        .Take(raw.NumValuesPerNode == 0 ? int.MaxValue : (int)raw.NumValuesPerNode));
                    results.Add(new HistoryReadResult { StatusCode = StatusCodes.Good, HistoryData = new ExtensionObject(data) });
                }
                diagnosticInfos = new DiagnosticInfoCollection();
                return new ResponseHeader();
            }
        }

        private static object Field(TrendClient trend, string name) =>
            typeof(TrendClient).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(trend);

        /// <summary>
        /// An item added to the trend gets its line; "Request new data" reads the item's history for the
        /// window and plots each value at its time.
        /// </summary>
        [Fact]
        public void RequestNewData_PlotsTheItemsHistory()
        {
            DateTime now = DateTime.UtcNow;
            for (int i = 0; i < 5; i++)
                m_host.Values.Add(new DataValue(new Variant(10.0 + i * 2.5), StatusCodes.Good, now.AddMinutes(-5 + i)));

            var trend = new TrendClient { Width = 900, Height = 600 };
            trend.AddItem("localhost", Url, "Tank.Level");
            TrendValue line = (TrendValue)((DataGridView)Field(trend, "ItemDataGridView")).Rows.Cast<DataGridViewRow>().Single().Tag;

            ((ToolStripMenuItem)Field(trend, "dataToolStripMenuItem")).PerformClick();
            for (int i = 0; i < 100 && line.m_Line.Values.Count < 5; i++) Thread.Sleep(100);

            Assert.Equal(new[] { 10.0, 12.5, 15.0, 17.5, 20.0 }, line.m_Line.Values.Cast<object>().Take(5).Select(Convert.ToDouble));
            Assert.Equal(now.AddMinutes(-5).ToLocalTime().ToOADate(), Convert.ToDouble(line.m_Line.XValues[0]), 6);
        }

        /// <summary>More history than one read returns (1000 values a node) is read page by page, and every page is plotted.</summary>
        [Fact]
        public void RequestNewData_HistoryOfSeveralReads_PlotsEveryPage()
        {
            DateTime now = DateTime.UtcNow;
            for (int i = 0; i < 1500; i++)
                m_host.Values.Add(new DataValue(new Variant((double)i), StatusCodes.Good, now.AddSeconds(-300 + i * 0.1)));

            var trend = new TrendClient();
            trend.AddItem("localhost", Url, "Tank.Level");
            TrendValue line = (TrendValue)((DataGridView)Field(trend, "ItemDataGridView")).Rows[0].Tag;

            ((ToolStripMenuItem)Field(trend, "dataToolStripMenuItem")).PerformClick();
            for (int i = 0; i < 100 && line.m_Line.Values.Count < 1500; i++) Thread.Sleep(100);

            Assert.Equal(Enumerable.Range(0, 1500).Select(i => (double)i), line.m_Line.Values.Cast<object>().Take(1500).Select(Convert.ToDouble));
        }

        /// <summary>"Start Updates" with an item whose server cannot be reached gives up after the server's reconnect time.</summary>
        [Fact]
        public void StartTrending_ServerUnreachable_Returns()
        {
            var thread = new Thread(() =>
            {
                var trend = new TrendClient();
                trend.AddItem("localhost", "opc.tcp://localhost:62599/none", "Tank.Level");
                ((TrendValue)((DataGridView)Field(trend, "ItemDataGridView")).Rows[0].Tag).m_Item.Server.ReconnectTime = 1;
                trend.StartTrending();
            }) { IsBackground = true };
            thread.Start();

            Assert.True(thread.Join(15000));
        }

        /// <summary>
        /// A saved trend (File - Save writes its lines) imported as the client does it (ReadXml, Show,
        /// LoadConfigStart) reads the saved window's history and plots it.
        /// </summary>
        [Fact]
        public void ImportedTrend_PlotsItsSavedWindow()
        {
            DateTime now = DateTime.UtcNow;
            for (int i = 0; i < 3; i++)
                m_host.Values.Add(new DataValue(new Variant(1.0 + i), StatusCodes.Good, now.AddMinutes(-3 + i)));
            var saved = new TrendClient();
            saved.AddItem("localhost", Url, "Tank.Level");
            TrendValue line = (TrendValue)((DataGridView)Field(saved, "ItemDataGridView")).Rows[0].Tag;
            ((ToolStripMenuItem)Field(saved, "dataToolStripMenuItem")).PerformClick();
            for (int i = 0; i < 100 && line.m_Line.Values.Count < 3; i++) Thread.Sleep(100);
            var file = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(file))
                new XmlSerializer(typeof(TrendClient)).Serialize(writer, saved);

            var trend = new TrendClient();
            using (XmlReader reader = XmlReader.Create(new StringReader(file.ToString())))
            {
                reader.MoveToContent();
                trend.ReadXml(reader);
            }
            trend.Show();
            trend.LoadConfigStart();
            // The window's Shown event comes through the message loop, after the client's call.
            for (int i = 0; i < 10; i++) { Application.DoEvents(); Thread.Sleep(50); }
            line = (TrendValue)((DataGridView)Field(trend, "ItemDataGridView")).Rows[0].Tag;

            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, line.m_Line.Values.Cast<object>().Take(3).Select(Convert.ToDouble));
            trend.Close();
        }
    }
}
