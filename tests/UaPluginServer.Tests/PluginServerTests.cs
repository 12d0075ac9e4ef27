using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Expert_Server_Configuration;
using Opc.Ua;
using OPCExpert.UaPluginServer;
using Xunit;

namespace UaPluginServer.Tests
{
    /// <summary>
    /// The UA plug-in server host (045) with its DeviceWrapper (013), running 054's Simulation Server plug-in from a
    /// folder. Each server is configured as the client configures it: UAServerCreator (051) writes the .exe.config
    /// (ConfigurationPath, PluginPath, LoggingPath, DeviceName and extra arguments) and the UA configuration.
    /// </summary>
    public class PluginServerTests : IDisposable
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string PluginDll = Path.Combine(Bin, "SimulationPlugin", "Simulation Server.dll");
        private const string Url = "opc.tcp://localhost:62541/Simulation";
        private const ushort ItemNamespace = 2;

        private const string Cache =
@"<SimulationDevice Name=""Test Simulation"">
  <Branch Name=""Plant"" ItemID=""Plant"">
    <Item Name=""Temperature"" ItemID=""Plant.Temperature"" DataType=""System.Double"" Writeable=""True"" Value=""21.5"" />
    <Branch Name=""Line1"" ItemID=""Plant.Line1"">
      <Item Name=""Running"" ItemID=""Plant.Line1.Running"" DataType=""System.Boolean"" Writeable=""False"" Value=""True"" />
    </Branch>
  </Branch>
  <Item Name=""Label"" ItemID=""Label"" DataType=""System.String"" Writeable=""True"" Value=""hello"" />
</SimulationDevice>";

        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "uaplugin-" + Guid.NewGuid().ToString("N"));
        private ExpertUAPluginServer m_server;

        public void Dispose()
        {
            m_server?.Stop();
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        private UAServerCreator Install(Dictionary<string, string> arguments = null, string name = "Simulation", string url = Url)
        {
            Directory.CreateDirectory(m_directory);
            string cache = Path.Combine(m_directory, name + "Cache.xml");
            File.WriteAllText(cache, Cache.Replace("hello", name));
            var creator = new UAServerCreator(name, url, m_directory, UAServerCreator.ServerType.Custom, false, PluginDll);
            creator.Arguments["LoggingLevel"] = "Error";
            creator.Arguments["SimulationCache"] = cache;
            foreach (KeyValuePair<string, string> argument in arguments ?? new Dictionary<string, string>()) creator.Arguments[argument.Key] = argument.Value;
            Assert.True(creator.Install());
            return creator;
        }

        /// <summary>Program.Main's start of the host (its interactive branch), in this process.</summary>
        private ExpertUAPluginServer Start(string execonfigpath)
        {
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = execonfigpath }, ConfigurationUserLevel.None);
            var application = new UAPluginApplicationInstance { ApplicationType = ApplicationType.Server, ConfigSectionName = "OPCExpert.UA.PluginServer" };
            application.LoadApplicationConfiguration(configuration.AppSettings.Settings["ConfigurationPath"].Value, false).Wait();
            application.CheckApplicationInstanceCertificate(false, (ushort)CertificateFactory.defaultKeySize).Wait();
            m_server = new ExpertUAPluginServer(configuration);
            application.Start(m_server).Wait();
            return m_server;
        }

        private static RequestHeader OpenSession(ExpertUAPluginServer server)
        {
            server.CreateSession(new RequestHeader(), new ApplicationDescription { ApplicationName = "test client" }, null, Url, "test session", null, null, 60000, 0,
                out NodeId sessionid, out NodeId token, out double timeout, out byte[] nonce, out byte[] certificate, out EndpointDescriptionCollection endpoints,
                out SignedSoftwareCertificateCollection softwarecertificates, out SignatureData signature, out uint maxsize);
            var header = new RequestHeader { AuthenticationToken = token };
            server.ActivateSession(header, new SignatureData(), new SignedSoftwareCertificateCollection(), new StringCollection(), new ExtensionObject(new AnonymousIdentityToken()), new SignatureData(),
                out byte[] servernonce, out StatusCodeCollection results, out DiagnosticInfoCollection diagnostics);
            return header;
        }

        private static Dictionary<string, NodeId> Browse(ExpertUAPluginServer server, RequestHeader header, NodeId node)
        {
            var description = new BrowseDescription { NodeId = node, BrowseDirection = BrowseDirection.Forward, ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences, IncludeSubtypes = true, ResultMask = (uint)BrowseResultMask.All };
            server.Browse(header, null, 0, new BrowseDescriptionCollection { description }, out BrowseResultCollection results, out DiagnosticInfoCollection diagnostics);
            return results[0].References.ToDictionary(r => r.DisplayName.Text, r => ExpandedNodeId.ToNodeId(r.NodeId, server.CurrentInstance.NamespaceUris));
        }

        private static DataValue Read(ExpertUAPluginServer server, RequestHeader header, NodeId node)
        {
            server.Read(header, 0, TimestampsToReturn.Both, new ReadValueIdCollection { new ReadValueId { NodeId = node, AttributeId = Attributes.Value } }, out DataValueCollection values, out DiagnosticInfoCollection diagnostics);
            return values[0];
        }

        [Fact]
        public void HostLoadsThePluginFromItsFolderAndServesBrowseReadAndWrite()
        {
            UAServerCreator creator = Install();
            ExpertUAPluginServer server = Start(creator.ExeConfigurationPath);
            RequestHeader header = OpenSession(server);

            // Browse: the device under Objects (named by the plug-in), then its tree on demand.
            Dictionary<string, NodeId> objects = Browse(server, header, ObjectIds.ObjectsFolder);
            Assert.Contains("_Calculations", objects.Keys);
            NodeId device = objects["Test Simulation"];
            Dictionary<string, NodeId> top = Browse(server, header, device);
            Assert.Equal(new[] { "Label", "Plant" }, top.Keys.OrderBy(k => k));
            Dictionary<string, NodeId> plant = Browse(server, header, top["Plant"]);
            Assert.Equal(new[] { "Line1", "Temperature" }, plant.Keys.OrderBy(k => k));
            Assert.Equal(new NodeId("Plant.Temperature", ItemNamespace), plant["Temperature"]);
            NodeId running = Browse(server, header, plant["Line1"])["Running"];

            // Read goes to the plug-in.
            DataValue temperature = Read(server, header, plant["Temperature"]);
            Assert.True(StatusCode.IsGood(temperature.StatusCode));
            Assert.Equal(21.5, temperature.Value);

            // Write: a writeable item takes the value; a read-only one is refused with the plug-in's result.
            var writes = new WriteValueCollection
            {
                new WriteValue { NodeId = plant["Temperature"], AttributeId = Attributes.Value, Value = new DataValue(new Variant(42.25)) },
                new WriteValue { NodeId = running, AttributeId = Attributes.Value, Value = new DataValue(new Variant(false)) },
            };
            server.Write(header, writes, out StatusCodeCollection results, out DiagnosticInfoCollection diagnostics);
            Assert.True(StatusCode.IsGood(results[0]));
            Assert.Equal(0x80730000u, results[1].Code);
            Assert.Equal(42.25, Read(server, header, plant["Temperature"]).Value);
            Assert.Equal(true, Read(server, header, running).Value);
        }

        /// <summary>The host's Add Calculation method called as the client calls it (UAServerCalculationManager.TryAddCalculation).</summary>
        private static CallMethodResult AddCalculation(ExpertUAPluginServer server, RequestHeader header, string name, string formula)
        {
            var request = new CallMethodRequest { ObjectId = new NodeId("_Calculations", ItemNamespace), MethodId = new NodeId("_Calculations.Add Calculation", ItemNamespace),
                InputArguments = new VariantCollection { new Variant(Resources.InterProcess.CsvCalculationFile.Create(name, formula, typeof(double), 500).SerializeToXml()) } };
            server.Call(header, new CallMethodRequestCollection { request }, out CallMethodResultCollection results, out DiagnosticInfoCollection diagnostics);
            return results[0];
        }

        /// <summary>
        /// The host's Add Calculation method: a formula that does not parse is refused and leaves no row, and a
        /// calculation added after it runs (its node reads the formula of the item's value).
        /// </summary>
        [Fact]
        public void AddCalculationRefusesABadFormulaAndAddsTheNextOne()
        {
            string csv = Resources.InterProcess.CsvCalculationFile.GetCSVPath("Simulation Calculations");
            File.Delete(csv);
            ExpertUAPluginServer server = Start(Install().ExeConfigurationPath);
            RequestHeader header = OpenSession(server);
            Func<string, string, CallMethodResult> add = (name, formula) => AddCalculation(server, header, name, formula);

            CallMethodResult bad = add("Bad", "Item(\"Plant.Temperature\"");
            Assert.Equal(false, bad.OutputArguments.Last().Value);
            Assert.False(File.Exists(csv) && File.ReadAllText(csv).Contains("Bad"));

            CallMethodResult good = add("Twice", "Item(\"Plant.Temperature\")*2");
            Assert.True(StatusCode.IsGood(good.StatusCode));
            Assert.Equal(true, good.OutputArguments.Last().Value);
            Dictionary<string, NodeId> calculations = Browse(server, header, new NodeId("_Calculations", ItemNamespace));
            Assert.Contains("Twice", calculations.Keys);
            File.Delete(csv);
        }

        /// <summary>The host with Tripled and Doubled added on Plant.Temperature through its Add Calculation, and 5 written to the input.</summary>
        private ExpertUAPluginServer StartWithTwoCalculations(string csv, out RequestHeader header)
        {
            File.Delete(csv);
            ExpertUAPluginServer server = Start(Install().ExeConfigurationPath);
            header = OpenSession(server);
            AddCalculation(server, header, "Tripled", "Item(\"Plant.Temperature\")*3");
            AddCalculation(server, header, "Doubled", "Item(\"Plant.Temperature\")*2");
            var write = new WriteValue { NodeId = new NodeId("Plant.Temperature", ItemNamespace), AttributeId = Attributes.Value, Value = new DataValue(new Variant(5.0)) };
            server.Write(header, new WriteValueCollection { write }, out StatusCodeCollection results, out DiagnosticInfoCollection diagnostics);
            return server;
        }

        /// <summary>Two calculations added on one input: once the input is written, a read of the second one gives its value.</summary>
        [Fact]
        public void SecondCalculationOfAnInputReadsItsValue()
        {
            string csv = Resources.InterProcess.CsvCalculationFile.GetCSVPath("Simulation Calculations");
            ExpertUAPluginServer server = StartWithTwoCalculations(csv, out RequestHeader header);

            DataValue doubled = Read(server, header, Browse(server, header, new NodeId("_Calculations", ItemNamespace))["Doubled"]);
            File.Delete(csv);
            Assert.True(StatusCode.IsGood(doubled.StatusCode));
            Assert.Equal(10.0, doubled.Value);
        }

        /// <summary>One read of the input and two calculations on it answers every position with its own value.</summary>
        [Fact]
        public void InputAndItsCalculationsReadInOneRequest()
        {
            string csv = Resources.InterProcess.CsvCalculationFile.GetCSVPath("Simulation Calculations");
            ExpertUAPluginServer server = StartWithTwoCalculations(csv, out RequestHeader header);

            Dictionary<string, NodeId> calculations = Browse(server, header, new NodeId("_Calculations", ItemNamespace));
            var nodes = new ReadValueIdCollection(new[] { new NodeId("Plant.Temperature", ItemNamespace), calculations["Tripled"], calculations["Doubled"] }
                .Select(node => new ReadValueId { NodeId = node, AttributeId = Attributes.Value }));
            server.Read(header, 0, TimestampsToReturn.Both, nodes, out DataValueCollection values, out DiagnosticInfoCollection diagnostics);
            File.Delete(csv);
            Assert.Equal(new object[] { 5.0, 15.0, 10.0 }, values.Select(value => value.Value));
        }

        /// <summary>
        /// The Shortcut plug-in (053) mirroring a branch of a freshly started server, which nobody browsed: the
        /// host resolves the branch through its plug-in, and the mirror shows the branch's children.
        /// </summary>
        [Fact]
        public void ShortcutMirrorsABranchOfAFreshServer()
        {
            File.Delete(Resources.InterProcess.CsvCalculationFile.GetCSVPath("Simulation Calculations"));
            Start(Install().ExeConfigurationPath);
            string service = Path.Combine(m_directory, "Shortcut");
            Directory.CreateDirectory(service);
            File.WriteAllText(Path.Combine(service, "ShortcutConfiguration.xml"), "<NodeDataSource Name=\"Plant mirror\" Path=\"Plant\" Server=\"" + Url + "\" />");
            PlugIn.IDevice mirror = PlugIn.Interfaces.PluginLoader.LoadPlugins(Path.Combine(Bin, "ShortcutPlugin", "Shortcut Server Plugin.dll")).Single();
            mirror.ConfigurationSettings["ServiceDirectory"] = service;
            Assert.True(mirror.LoadArguments(new System.Collections.Specialized.NameValueCollection()));
            Assert.True(mirror.Initialize());
            for (int i = 0; i < 100 && !mirror.Connect(); i++) Thread.Sleep(100);
            try
            {
                Assert.Equal(new[] { "Line1", "Temperature" }, mirror.Browse().Select(c => c.Name).OrderBy(n => n));
            }
            finally
            {
                mirror.Disconnect();
            }
        }

        private const string DataPoolUrl = "opc.tcp://localhost:62542/DataPool";

        /// <summary>
        /// The Datapool server set up as the client sets it up (its configuration names the data pool's cache file) and its
        /// host started under mono-service as README starts it, from this test's folder as working folder (mono-service
        /// makes it the base folder of the host's domain); a UA client connected to it.
        /// </summary>
        private Process StartDataPoolHost(string cachefile, out Resources.UAServer server)
        {
            string configuration = DataPoolConfiguration(cachefile);
            var creator = new UAServerCreator("DataPool", DataPoolUrl, m_directory, UAServerCreator.ServerType.DataPool, false, Path.Combine(Bin, "DataPoolPlugin", "DataPool.dll"));
            creator.Arguments["LoggingLevel"] = "Error";
            creator.Arguments["LogFolder"] = m_directory;
            creator.Arguments["PluginConfigLocation"] = configuration;
            Assert.True(creator.Install());
            Process host = StartHost(creator);
            server = Connect(DataPoolUrl, host);
            return host;
        }

        /// <summary>The product's settings file as the client writes it, naming the data pool's cache file.</summary>
        private string DataPoolConfiguration(string cachefile)
        {
            Directory.CreateDirectory(Path.Combine(m_directory, "Settings"));
            string configuration = Path.Combine(m_directory, "Settings", "Expert Configuration.xml");
            File.WriteAllText(configuration, "<ExpertConfiguration><ServerOptions><DataPoolCacheFileName>" + cachefile + "</DataPoolCacheFileName></ServerOptions></ExpertConfiguration>");
            return configuration;
        }

        /// <summary>The host program of the server under mono-service, as README starts it, from this test's folder.</summary>
        private Process StartHost(UAServerCreator creator)
        {
            return Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/mono-service.exe \"-l:" + Path.Combine(m_directory, creator.ServiceName + ".lock") + "\" \"" +
                Path.Combine(Bin, "OPC Expert UA Server.exe") + "\" \"" + creator.ExeConfigurationPath + "\"") { UseShellExecute = false, WorkingDirectory = m_directory });
        }

        /// <summary>A UA client connected to the URL once the host serves it (or has ended).</summary>
        private static Resources.UAServer Connect(string url, Process host)
        {
            var computer = new Resources.EComputer(null, "localhost");
            var server = new Resources.UAServer(computer, url);
            computer.Servers.Add(server);
            for (int i = 0; i < 60 && !server.Connected && !host.HasExited; i++)
            {
                try { server.Connect(); } catch (Exception) { }
                if (!server.Connected) Thread.Sleep(500);
            }
            return server;
        }

        /// <summary>The Datapool's branch of this computer.</summary>
        private static Resources.UABranch DataPoolComputer(Resources.UAServer server)
        {
            var datapool = (Resources.UABranch)server.Browse(server).Single(r => r.UserFriendlyName == "Datapool");
            return (Resources.UABranch)datapool.Browse().Single(r => string.Equals(r.UserFriendlyName, Environment.MachineName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The host started elsewhere serves the Datapool, whose computer branch lists the servers of this computer.</summary>
        [Fact]
        public void DataPoolHostStartedElsewhereBrowsesItsComputer()
        {
            using (Process host = StartDataPoolHost(Path.Combine(m_directory, "Settings", "Server Cache.xml"), out Resources.UAServer server))
            {
                try
                {
                    Assert.True(server.Connected, "The host did not serve the Datapool.");
                    Assert.NotEmpty(DataPoolComputer(server).Browse());
                    server.Disconnect();
                }
                finally
                {
                    if (!host.HasExited) host.Kill();
                }
            }
        }

        /// <summary>
        /// A data pool cache file that cannot be made in the working folder: the computer browse ends the host, which logs
        /// why (a service shows no window, nor opens one off a UI thread).
        /// </summary>
        [Fact]
        public void DataPoolCacheThatCannotBeMadeEndsTheHostWithItsReason()
        {
            using (Process host = StartDataPoolHost(Path.Combine("Missing", "Server Cache.xml"), out Resources.UAServer server))
            {
                try
                {
                    Assert.True(server.Connected, "The host did not serve the Datapool.");
                    System.Threading.Tasks.Task.Run(() => DataPoolComputer(server).Browse());
                    Assert.True(host.WaitForExit(60000), "The host did not end.");
                    string log = string.Concat(Directory.GetFiles(m_directory, "Datapool Client*").Select(File.ReadAllText));
                    Assert.Contains("could not create \"" + Path.Combine("Missing", "Server Cache.xml") + "\" and must close now", log);
                }
                finally
                {
                    if (!host.HasExited) host.Kill();
                }
            }
        }

        /// <summary>
        /// Requests that come together at a fresh Datapool plug-in, whose data pool cache names a running Simulation server
        /// the pool has not browsed yet, each for another item of that server (a thread a request, as the host asks the
        /// plug-in for an item a client reads or subscribes): every request finds its item and the pool logs no failed
        /// browse. Repeated on fresh plug-ins, as the requests do not collide every time.
        /// </summary>
        [Fact]
        public void DataPoolFindsTheItemsOfRequestsThatComeTogether()
        {
            Start(Install().ExeConfigurationPath);
            var computer = new Resources.EComputer(null, "localhost");
            computer.Servers.Add(new Resources.UAServer(computer, Url));
            string cache = Path.Combine(m_directory, "Server Cache.xml"), configuration = DataPoolConfiguration(cache);
            global::Cache.CacheFileManager.SerializeCacheResources(cache, computer.Servers.Cast<Resources.Resource>().ToList(), false);
            string[] items = { "Label", "Plant.Temperature", "Plant.Line1.Running" };
            for (int round = 0; round < 10; round++)
            {
                var device = new Interface.Implimentations.DataDevice();
                device.ConfigurationSettings["PluginConfigLocation"] = configuration;
                device.ConfigurationSettings["LogFolder"] = m_directory;
                device.ConfigurationSettings["LoggingLevel"] = "Error";
                Assert.True(device.Initialize());
                device.Connect();
                var together = new ManualResetEventSlim();
                var requests = items.Select(item => System.Threading.Tasks.Task.Run(() => { together.Wait(); return device.GetChildByID(Url + "->ns=2;s=" + item, PlugIn.ChildType.Item); })).ToList();
                together.Set();
                Assert.All(requests, request => Assert.NotNull(request.Result.TheChild));
            }
            Assert.DoesNotContain("could not browse", File.ReadAllText(Debugging.LogTrace.sMainFilePath));
        }

        /// <summary>
        /// A Redundancy server whose server cache holds no redundant server: the host reports that the plug-in could not
        /// be initialized and ends its start, as for a plug-in it cannot connect.
        /// </summary>
        [Fact]
        public void RedundancyOnACacheWithoutItsServerIsReportedAndEndsTheStart()
        {
            Directory.CreateDirectory(m_directory);
            var creator = new UAServerCreator("Redundancy", "opc.tcp://localhost:62543/Redundancy", m_directory, UAServerCreator.ServerType.Redundancy, false, Path.Combine(Bin, "RedundancyPlugin", "Redundancy.dll"));
            creator.Arguments["LoggingLevel"] = "Error";
            creator.Arguments["LoggingPath"] = m_directory;
            File.WriteAllText(creator.ServerCachePath, "<Root />");
            Assert.True(creator.Install());

            Exception failure = Assert.ThrowsAny<Exception>(() => Start(creator.ExeConfigurationPath));
            Assert.Equal(StatusCodes.BadNotConnected, ((ServiceResultException)failure.GetBaseException()).StatusCode);
            string log = string.Concat(Directory.GetFiles(m_directory, "*UA Plugin Logging*").Select(File.ReadAllText));
            Assert.Contains("The plugin Redundancy could not be initialized", log);
            Assert.DoesNotContain("NullReferenceException", log);
        }

        /// <summary>
        /// A Redundancy server over two Simulation servers, each host started as README starts it, with the redundant
        /// server the client saves (Redundancy window defaults: hot failover, promote to primary): reads give the primary's
        /// value; once the primary stops, the secondary's after the failover wait (10 s); once neither answers, a failure.
        /// </summary>
        [Fact]
        public void RedundancyFailsOverWhenThePrimaryStopsAndReportsAReadNobodyAnswers()
        {
            UAServerCreator primary = Install(null, "Primary"), secondary = Install(null, "Secondary", "opc.tcp://127.0.0.1:62544/Simulation");
            var computer = new Resources.EComputer(null, "localhost");
            var servers = new List<Resources.EServer> { new Resources.UAServer(new Resources.EComputer(null, "localhost"), Url), new Resources.UAServer(new Resources.EComputer(null, "127.0.0.1"), secondary.ServerURL.ToString()) };
            computer.Servers.Add(new Resources.RedundantServer(computer, "Redundant", servers, new Resources.RedundantServer.RedundantServerOptions()));
            var creator = new UAServerCreator("Redundancy", "opc.tcp://localhost:62543/Redundancy", m_directory, UAServerCreator.ServerType.Redundancy, false, Path.Combine(Bin, "RedundancyPlugin", "Redundancy.dll"));
            Assert.True(creator.Install());
            creator.AddCachedResource(computer.Servers.Cast<Resources.Resource>().ToList());
            var hosts = new List<Process> { StartHost(primary), StartHost(secondary) };
            try
            {
                Assert.True(Connect(Url, hosts[0]).Connected && Connect(secondary.ServerURL.ToString(), hosts[1]).Connected);
                hosts.Add(StartHost(creator));
                Resources.UAServer server = Connect(creator.ServerURL.ToString(), hosts[2]);
                var device = server.Browse(server).OfType<Resources.UABranch>().Single(b => b.UserFriendlyName == "Redundant");
                var label = (Resources.EItem)device.Browse().OfType<Resources.UABranch>().Single(b => b.UserFriendlyName == "Test Simulation").Browse().Single(r => r.UserFriendlyName == "Label");
                // A read's value, or "Bad" when the read reports a failure.
                Func<string> read = () => StatusCode.IsGood(server.ReadItems(new List<Resources.EItem> { label }).Single().StatusCode) ? (string)label.Properties.Value : "Bad";
                Func<string, int, bool> readsWithin = (value, seconds) =>
                {
                    for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < seconds; Thread.Sleep(500))
                        if (read() == value) return true;
                    return false;
                };
                Assert.Equal("Primary", read());
                hosts[0].Kill();
                Assert.True(readsWithin("Secondary", 30), "The secondary's value was not read after the primary stopped.");
                hosts[1].Kill();
                Assert.True(readsWithin("Bad", 5), "A read that neither server answered was reported good.");
            }
            finally
            {
                foreach (Process host in hosts.Where(h => !h.HasExited)) host.Kill();
            }
        }

        [Fact]
        public void AccessControlFileRefusesAnAnonymousSession()
        {
            Directory.CreateDirectory(m_directory);
            string acl = Path.Combine(m_directory, "AccessControl.xml");
            // Access control on, nothing allowed by default, no entry for the device.
            File.WriteAllText(acl, "<UserAccessControl><UserAccountFilePath>" + Path.Combine(m_directory, "UserAccounts.xml") + "</UserAccountFilePath>" +
                "<Options Enabled=\"true\" AllowAll=\"false\" /><RootResource><Server ID=\"Test Simulation\" /></RootResource></UserAccessControl>");
            UAServerCreator creator = Install(new Dictionary<string, string> { ["ACLFileLocation"] = acl });
            ExpertUAPluginServer server = Start(creator.ExeConfigurationPath);

            ServiceResultException refused = Assert.Throws<ServiceResultException>(() => OpenSession(server));
            Assert.Equal(StatusCodes.BadUserAccessDenied, refused.StatusCode);
        }

        /// <summary>
        /// The program itself under mono-service: Main reads the .exe.config named by its last argument and runs the
        /// server as a service, which loads the plug-in (DeviceWrapper.Initialize writes the Item ID Map beside the UA
        /// configuration).
        /// </summary>
        [Fact]
        public void HostProgramStartsAsAServiceWithItsExeConfig()
        {
            UAServerCreator creator = Install();
            string lockfile = Path.Combine(m_directory, "host.lock");
            var start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/mono-service.exe \"-l:" + lockfile + "\" \"-d:" + Bin + "\" \"" + Path.Combine(Bin, "OPC Expert UA Server.exe") + "\" \"" + creator.ExeConfigurationPath + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process host = Process.Start(start))
            {
                try
                {
                    string map = Path.Combine(m_directory, "Simulation Item ID Map.csv");
                    for (int i = 0; i < 300 && !File.Exists(map) && !host.HasExited; i++) Thread.Sleep(100);
                    Assert.True(File.Exists(map), "The host did not load the plug-in.");
                    Assert.False(host.HasExited);
                    Assert.NotEmpty(Directory.GetFiles(Path.Combine(m_directory, "pki", "own", "certs")));
                }
                finally
                {
                    if (!host.HasExited) host.Kill();
                }
            }
        }
    }
}
