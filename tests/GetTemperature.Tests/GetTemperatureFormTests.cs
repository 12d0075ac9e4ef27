using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BRIDGEMASTERSERVICELib;
using Xunit;

namespace GetTemperature.Tests
{
    public class GetTemperatureFormTests
    {
        /// <summary>Serves the station files of Stations/ on a loopback port, one request at a time.</summary>
        private sealed class StationServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly string UrlFormat;

            public StationServer()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                UrlFormat = "http://127.0.0.1:" + port + "/{0}.xml";
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Stations");
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch { return; }
                    string file = Path.Combine(dir, Path.GetFileName(context.Request.Url.AbsolutePath));
                    if (File.Exists(file))
                    {
                        byte[] body = File.ReadAllBytes(file);
                        context.Response.ContentType = "text/xml";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }

            public void Dispose() { listener.Close(); }
        }

        private static T Field<T>(Form1 form, string name) where T : class
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static void UseStationServer(StationServer server)
        {
            var settings = (ApplicationSettingsBase)typeof(Form1).Assembly.GetType("GetTemperature.Properties.Settings")
                .GetProperty("Default", BindingFlags.Static | BindingFlags.Public).GetValue(null);
            settings["StationUrlFormat"] = server.UrlFormat;
            settings["Station1"] = "KCAK";
            settings["Station2"] = "PASC";
            settings["Connector"] = "Connector1";
            settings["LinkName1"] = "Temp.Akron";
            settings["LinkName2"] = "Temp.Deadhorse";
        }

        [Fact]
        public void FetchesBothStationsAndWritesTheirTemperaturesToTheLinks()
        {
            using (var server = new StationServer())
            {
                UseStationServer(server);
                using (var form = new Form1())
                {
                    form.Show();
                    Assert.Equal("Get Current Temp in Akron Fulton International Airport, OH", Field<Button>(form, "button1").Text);

                    Field<CheckBox>(form, "ckUseNOAATimestamps").Checked = true;
                    Field<Button>(form, "button1").PerformClick();
                    Field<Button>(form, "button2").PerformClick();
                    Assert.Equal((-2.0f).ToString(), Field<TextBox>(form, "Temperature").Text);
                    Assert.Equal((-45.0f).ToString(), Field<TextBox>(form, "Temperature2").Text);
                    Assert.Equal("Temp Difference is 43 degrees F! Brrrr...", Field<Label>(form, "label1").Text);
                    var observed1 = new DateTimeOffset(2014, 1, 6, 9, 51, 0, TimeSpan.FromHours(-5)).LocalDateTime;
                    Assert.Equal(observed1.ToString(CultureInfo.InvariantCulture), Field<TextBox>(form, "txtTimestamp").Text);

                    Field<Button>(form, "btnConnect").PerformClick();
                    // Connecting reads both links back at once; nothing has been written to them yet.
                    Assert.StartsWith("Link <Temp.Deadhorse> Not Found", Field<TextBox>(form, "Status").Text);
                    Assert.True(Field<Button>(form, "btnSendTemp1").Enabled);

                    // Station 1 goes with its NOAA timestamp, station 2 without.
                    Field<CheckBox>(form, "ckSendTS").Checked = true;
                    Field<Button>(form, "btnSendTemp1").PerformClick();
                    Assert.Equal("Write was successful!", Field<TextBox>(form, "Status").Text);
                    Field<CheckBox>(form, "ckSendTS").Checked = false;
                    Field<Button>(form, "btnSendTemp2").PerformClick();
                    Assert.Equal("Write was successful!", Field<TextBox>(form, "Status").Text);

                    Field<TextBox>(form, "txtValue2").Text = "";
                    Field<Button>(form, "btnRead2").PerformClick();
                    Assert.Equal((-45.0f).ToString(), Field<TextBox>(form, "txtValue2").Text);
                    Assert.Equal("GOOD", Field<TextBox>(form, "txtQuality2").Text);

                    // A second session on the service sees what the form wrote.
                    OPCClientLink client = new OPCClientLink();
                    OPCDataLink data = null;
                    Assert.Equal(0, client.Open("User", "pwd", "Other", ref data));
                    data.Connect();
                    object value = null;
                    int quality = 0;
                    Assert.Equal(0, data.ReadValue("Temp.Akron", true, ref value, ref quality));
                    Assert.Equal(-2.0f, value);
                    Assert.Equal(0xC0, quality);
                    Assert.Equal(unchecked((int)0xC0040011), data.ReadValue("Temp.Akron", false, ref value, ref quality));
                }
            }
        }

        /// <summary>On a machine whose decimal mark is a comma, the feed's "-2.0" is still -2 degrees, not -20.</summary>
        [Fact]
        public void AFeedValueWithADecimalPointReadsTheSameOnACommaDecimalMachine()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var server = new StationServer())
                {
                    UseStationServer(server);
                    using (var form = new Form1())
                    {
                        form.Show();
                        Field<Button>(form, "button1").PerformClick();
                        Field<Button>(form, "button2").PerformClick();
                        Assert.Equal((-2.0f).ToString(), Field<TextBox>(form, "Temperature").Text);
                        Assert.Equal((-45.0f).ToString(), Field<TextBox>(form, "Temperature2").Text);
                    }
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnUnreachableStationLeavesTheTemperatureEmptyAndSaysSo()
        {
            using (var server = new StationServer())
            {
                UseStationServer(server);
                using (var form = new Form1())
                {
                    form.Show();
                    Field<TextBox>(form, "Station1").Text = "KXXX";
                    Field<Button>(form, "button1").PerformClick();
                    Assert.Equal("", Field<TextBox>(form, "Temperature").Text);
                    Assert.StartsWith("Cannot get temperature at Station ID1!", Field<TextBox>(form, "Status").Text);
                    Assert.False(Field<Button>(form, "btnSendTemp1").Enabled);
                }
            }
        }
    }
}
