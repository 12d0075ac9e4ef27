using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Licensing;
using Resources;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PlugIn;
using PlugIn.Interfaces;
using Xunit;

namespace RestApiPlugin.Tests
{
    /// <summary>
    /// 039's Rest API device, loaded by PluginLoader from a folder as the UA plug-in server loads it, given the
    /// host's settings, initialized, and asked over HTTP on a loopback port. No OPC Expert UA Server (Datapool)
    /// runs here, so browse answers that it cannot be reached and a read gives the item with a bad status.
    /// </summary>
    // One Rest API device answers per process (RestApiController.RestDevice): the two classes run one after the other.
    [Collection("RestDevice")]
    public class RestDeviceTests : IDisposable
    {
        private static readonly string PluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RestApiPlugin");
        private readonly string ServiceDirectory = Path.Combine(Path.GetTempPath(), "RestApiPlugin.Tests", Guid.NewGuid().ToString("N"));
        private IDevice Device;

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private int StartDevice(bool acceptCertificatesByDefault = true)
        {
            Directory.CreateDirectory(ServiceDirectory);
            int port = FreePort();
            Device = PluginLoader.LoadPlugins(PluginFolder).Single();
            Device.ConfigurationSettings["ServiceDirectory"] = ServiceDirectory;
            Device.ConfigurationSettings["HttpPort"] = port.ToString();
            Device.ConfigurationSettings["HttpsPort"] = "-1";
            Device.ConfigurationSettings["AcceptCertificatesByDefault"] = acceptCertificatesByDefault.ToString();
            Assert.True(Device.LoadArguments(new NameValueCollection()));
            Assert.True(Device.Initialize());
            return port;
        }

        private static JObject Get(int port, string query)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Accept] = "application/json";
                return JObject.Parse(client.DownloadString("http://localhost:" + port + "/" + query));
            }
        }

        public void Dispose()
        {
            Device?.Disconnect();
            try { Directory.Delete(ServiceDirectory, true); } catch (Exception) { }
        }

        [Fact]
        public void LoadedDeviceAnswersBrowseAndReadOverHttp()
        {
            int port = StartDevice();

            JObject browse = Get(port, "browse");
            Assert.Equal(Environment.MachineName, (string)browse["meta"]["Computer"]);
            Assert.Equal("API Server Error: Unable to reach OPC Expert UA Server", (string)browse["data"]);

            JObject read = Get(port, "read?item=Plant.Line1.Speed");
            Assert.Equal("Plant.Line1.Speed", (string)read["meta"]["Parameters"]["item"]);
            Assert.Equal("Bad", ((string)read["data"][0]["Properties"]["StatusCodeDescription"]).Split(' ')[0]);

            JObject licensing = Get(port, "license/information");
            Assert.Equal(Environment.MachineName, (string)licensing["data"]["ComputerName"]);
            Assert.True(File.Exists(Path.Combine(ServiceDirectory, "Documentation", "Rest API.txt")));

            using (WebClient client = new WebClient())
                Assert.Contains("OPC Expert HMI", client.DownloadString("http://localhost:" + port + "/hmi/index.html"));
        }

        [Fact]
        public void AnItemReadUnderTwoComputersResolvesOnTheComputerAskedFor()
        {
            int port = StartDevice();
            string query = "read?item=Tag1&server=" + Uri.EscapeDataString("opc.tcp://localhost:4841/other") + "&computer=";
            Get(port, query + "planta");
            Get(port, query + "plantb");
            Assert.StartsWith("PLANTA->", (string)Get(port, query + "planta")["data"][0]["BrowsePath"]);
        }

        [Fact]
        public void CrossOriginRequestsGetTheCorsHeader()
        {
            int port = StartDevice();
            using (WebClient client = new WebClient())
            {
                client.Headers["Origin"] = "http://other.example";
                client.DownloadString("http://localhost:" + port + "/browse");
                Assert.Equal("http://other.example", client.ResponseHeaders["Access-Control-Allow-Origin"]);
            }
        }

        [Fact]
        public void ResourceClassesRestClientReadsAnItemFromTheDevice()
        {
            int port = StartDevice();
            string url = "http://localhost:" + port;
            Assert.True(RestApiServer.IsRestApiUrl(url));

            RestApiServer server = new RestApiServer(null, url, (string)null);
            RestApiItem item = new RestApiItem(server, "Plant.Line1.Speed", new Resources.ItemProperties());
            Resources.ItemContainer result = server.ReadItems(new List<EItem> { item }).Single();

            // The API answered for the item, with the bad status of a source it cannot reach.
            Assert.True(Opc.Ua.StatusCode.IsGood(result.StatusCode));
            Assert.True(Opc.Ua.StatusCode.IsBad(item.Properties.StatusCode));
        }

        [Fact]
        public void LicenceRelayKeepsARequestAndPassesItOnWithoutMakingAKey()
        {
            using (RefusingListener upstream = new RefusingListener())
            {
                int port = StartDevice();
                Assert.True((bool)Get(port, "license/client?endpoint=http://localhost:" + upstream.Port)["data"]);

                LicenseManagerStatic.Information = new LicenseManager.InformationPack()
                {
                    Name = "Ann Lee",
                    RestApiServer = "http://localhost:" + port,
                    LicenseType = LicenseManager.eLicenseType.RestApiSiteServer,
                    PurchaseCode = "P-1",
                };
                Assert.False(LicenseManagerStatic.CheckOnlineLicense(null, "EAF-1"));
                Assert.False(LicenseManagerStatic.Licensed);

                LicenseContainer kept = LicensingRestApi.ReadLicenseContainer("http://localhost:" + port, "EAF-1");
                Assert.Equal("EAF-1", kept.EAF);
                Assert.True(string.IsNullOrEmpty(kept.ActivationCode));

                for (int i = 0; i < 100 && upstream.Connections == 0; i++)
                    Thread.Sleep(100);
                Assert.True(upstream.Connections > 0, "the request was not passed on to the upstream licence server");
            }
        }

        [Fact]
        public void HmiFilesAreSavedReadAndKeptInsideTheirFolder()
        {
            int port = StartDevice();
            File.WriteAllText(Path.Combine(ServiceDirectory, "secret.txt"), "secret");

            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                JObject saved = JObject.Parse(client.UploadString("http://localhost:" + port + "/file?name=line1.json", "{\"speed\":12}"));
                Assert.Equal("line1.json", (string)saved["data"]["FileName"]);
            }

            Assert.Equal(12, (int)JObject.Parse((string)Get(port, "file?name=line1.json")["data"])["speed"]);
            Assert.Contains(Get(port, "file/browse")["data"], f => ((string)f["Name"]) == "line1.json");

            string outside = (string)Get(port, "file?name=" + Uri.EscapeDataString("../../../secret.txt"))["data"];
            Assert.NotEqual("secret", outside);
        }

        [Fact]
        public void CalculateEvaluatesAFormulaOverConstantsAndTagsAndAnswersAMalformedOne()
        {
            int port = StartDevice();

            Assert.Equal("12", (string)Get(port, "calculate?formula=" + Uri.EscapeDataString("20 - 2 * (3 + 1)"))["data"]);
            Assert.Equal("1", (string)Get(port, "calculate?expression=" + Uri.EscapeDataString("2 > 1 && !(3 < 3)"))["data"]);
            // The tag is read through the Datapool, which does not run here: it is handed in with no value, which the
            // evaluator counts as 0. A tag left out of the variables would be taken as text ("Plant.Line1.Speed1").
            Assert.Equal("1", (string)Get(port, "calculate?formula=" + Uri.EscapeDataString("Item(\"Plant.Line1.Speed\") + 1"))["data"]);
            Assert.Equal("Expression failed, ensure that the datatype and expression are both correct",
                (string)Get(port, "calculate?formula=" + Uri.EscapeDataString("2 3"))["data"]);
        }

        [Fact]
        public void ClientsWithoutCertificateAreRefusedWhenCertificatesAreNotAcceptedByDefault()
        {
            int port = StartDevice(false);

            Assert.Equal("API Request Rejected: Client Certificate Authentication Failed", (string)Get(port, "browse")["data"]);
        }

        /// <summary>
        /// An upstream licence server that can't be had: a stand-in on this machine that takes each connection and
        /// closes it.
        /// </summary>
        private sealed class RefusingListener : IDisposable
        {
            private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
            private int m_connections;
            public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;
            public int Connections => m_connections;

            public RefusingListener()
            {
                m_listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            using (TcpClient client = m_listener.AcceptTcpClient())
                                Interlocked.Increment(ref m_connections);
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => m_listener.Stop();
        }
    }
}
