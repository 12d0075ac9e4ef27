using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace ExcelAddins.Tests
{
    /// <summary>
    /// Plays Excel, the host of the three add-ins: it starts the RTD server through IRtdServer with an
    /// IRTDUpdateEvent of its own and refreshes when told to, calls the automation add-in's worksheet functions on
    /// one instance as Excel does, and registers the Excel-DNA functions by their ExcelFunction attribute. The data
    /// source is a UA endpoint on a loopback port where no server listens (LiveServerTests read a running one); no
    /// licence is present, so the demo limits are in force.
    /// </summary>
    public class ExcelHostTests
    {
        /// <summary>Excel's side of an RTD session: UpdateNotify asks for a RefreshData.</summary>
        internal class ExcelCallback : IRTDUpdateEvent
        {
            public readonly AutoResetEvent Updated = new AutoResetEvent(false);
            public bool Disconnected;
            public int HeartbeatInterval { get; set; } = 15000;
            public void UpdateNotify() => Updated.Set();
            public void Disconnect() => Disconnected = true;
        }

        private static string UnusedEndpoint()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "opc.tcp://localhost:" + port + "/OpcExpert";
        }

        private static object Connect(IRtdServer rtd, int topic, params string[] arguments)
        {
            Array strings = arguments;
            bool newValues = false;
            return rtd.ConnectData(topic, ref strings, ref newValues);
        }

        /// <summary>
        /// An Excel session: the server starts, the probe cell answers, a value cell shows the connecting text while
        /// the loader tries the server, and after Excel is told to refresh the connection-status cell reads false;
        /// closing the workbook ends the session.
        /// </summary>
        [Fact]
        public void Rtd_ExcelSession_ConnectsTopicsAndRefreshesThem()
        {
            var callback = new ExcelCallback();
            IRtdServer rtd = new ExpertRTD.ExpertRTD();
            Assert.Equal(1, rtd.ServerStart(callback));
            try
            {
                Assert.Equal(true, Connect(rtd, 1, "RTDCheck"));
                Assert.Equal("Connecting to OPC Server...", Connect(rtd, 2, "localhost", UnusedEndpoint(), "Random.Int1", "value", "1000"));
                Assert.Equal(false, Connect(rtd, 3, "connectionstatus", "localhost"));

                var cells = new Dictionary<int, object>();
                DateTime until = DateTime.Now.AddSeconds(60);
                while (!cells.ContainsKey(3) && DateTime.Now < until)
                {
                    callback.Updated.WaitOne(1000);
                    int count = 0;
                    var data = (object[,])rtd.RefreshData(ref count);
                    for (int i = 0; data != null && i < count; i++)
                        cells[(int)data[0, i]] = data[1, i];
                }

                Assert.True(cells.ContainsKey(3), "Excel was never given the connection-status cell");
                Assert.Equal(false, cells[3]);
                rtd.DisconnectData(2);
                rtd.DisconnectData(3);
            }
            finally
            {
                rtd.ServerTerminate();
            }
            Assert.True(callback.Disconnected);
        }

        /// <summary>A formula with the wrong number of arguments gets the text that says how many are needed.</summary>
        [Fact]
        public void Rtd_WrongArgumentCount_CellShowsTheRule()
        {
            var callback = new ExcelCallback();
            IRtdServer rtd = new ExpertRTD.ExpertRTD();
            rtd.ServerStart(callback);
            try
            {
                Assert.Equal("Exactly 5 parameters are required inlcuding the server. Your expression included 3 parameters.",
                    Connect(rtd, 1, "localhost", UnusedEndpoint(), "Random.Int1"));
            }
            finally
            {
                rtd.ServerTerminate();
            }
        }

        /// <summary>Without a licence the server takes 15 distinct items; the 16th cell shows the demo text.</summary>
        [Fact]
        public void Rtd_Unlicensed_SixteenthItemIsRefused()
        {
            var callback = new ExcelCallback();
            IRtdServer rtd = new ExpertRTD.ExpertRTD();
            rtd.ServerStart(callback);
            try
            {
                string server = UnusedEndpoint();
                for (int i = 1; i <= 15; i++)
                    Assert.Equal("Connecting to OPC Server...", Connect(rtd, i, "localhost", server, "Random.Int" + i, "value", "1000"));
                Assert.Equal("DEMO MODE - 15 item and attribute limit", Connect(rtd, 16, "localhost", server, "Random.Int16", "value", "1000"));
            }
            finally
            {
                rtd.ServerTerminate();
            }
        }

        /// <summary>=ParseTime(...) turns relative time text into a date: now minus two hours, and yesterday 06:00.</summary>
        [Fact]
        public void Udf_ParseTime_RelativeExpressions()
        {
            var functions = new ExpertUDF.ExpertFunctions();
            DateTime before = DateTime.Now.AddHours(-2);
            var twoHoursAgo = (DateTime)functions.ParseTime("*-2h", false);
            Assert.InRange(twoHoursAgo, before, DateTime.Now.AddHours(-2));
            Assert.Equal(DateTime.Today.AddDays(-1).AddHours(6), functions.ParseTime("y+6h", false));
        }

        /// <summary>=ParseTime("yesterday") is midnight yesterday: the t inside the word does not make it today.</summary>
        [Fact]
        public void Udf_ParseTime_YesterdayWord()
        {
            Assert.Equal(DateTime.Today.AddDays(-1), new ExpertUDF.ExpertFunctions().ParseTime("yesterday", false));
        }

        /// <summary>
        /// =ExpertRead(...) on a server that does not answer gives the failure text; without a licence a second read
        /// within a second is refused.
        /// </summary>
        [Fact]
        public void Udf_ExpertRead_UnreachableServerThenUnlicensedThrottle()
        {
            var functions = new ExpertUDF.ExpertFunctions();
            string server = UnusedEndpoint();
            Assert.StartsWith("Connection to OPC Expert failed", (string)functions.ExpertRead("localhost", server, "Random.Int1"));
            Assert.Equal("Too many read requests were made. Use \"ReadItems\" function for multiple items at once.",
                functions.ExpertRead("localhost", server, "Random.Int1"));
        }

        /// <summary>
        /// Registers the Excel-DNA add-in's worksheet functions as the loader does (public static methods carrying
        /// ExcelFunction) and calls =OPCParseTime through that registration.
        /// </summary>
        [Fact]
        public void Xll_FunctionsRegisterByAttribute_AndOPCParseTimeAnswers()
        {
            Dictionary<string, MethodInfo> registered = typeof(ExpertUDFXLL.ExpertStaticFunctions)
                .GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Where(m => m.GetCustomAttribute<ExcelFunctionAttribute>() != null)
                .ToDictionary(m => m.GetCustomAttribute<ExcelFunctionAttribute>().Name ?? m.Name);

            Assert.Contains("OPCRead", registered.Keys);
            Assert.Contains("OPCWriteValues", registered.Keys);
            Assert.Equal("OPC Expert Functions", registered["OPCParseTime"].GetCustomAttribute<ExcelFunctionAttribute>().Category);
            Assert.Equal(DateTime.Today.AddDays(-1).AddHours(6), registered["OPCParseTime"].Invoke(null, new object[] { "y+6h", false }));
        }

        /// <summary>=OPCParseTime("yesterday") is midnight yesterday, not midnight today.</summary>
        [Fact]
        public void Xll_OPCParseTime_YesterdayWord()
        {
            Assert.Equal(DateTime.Today.AddDays(-1), ExpertUDFXLL.ExpertStaticFunctions.OPCParseTime("yesterday", false));
        }
    }
}
