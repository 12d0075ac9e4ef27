using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Resources;
using Resources.InterProcess;
using Xunit;

namespace ResourceClasses.Core.Tests
{
    /// <summary>
    /// The computer's port check (network monitor, PingPort calculation) and the calculation
    /// engine, called the way 023 and the UA plug-in server (045) call them.
    /// </summary>
    public class CoreModelTests
    {
        [Fact]
        public void PingPortCalculation_TellsAnOpenPortFromARefusedOne()
        {
            var listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string formula = "PingPort(\"localhost\", " + port + ")";

            ItemVQT open = new CalculationEngine().Calculate(new Dictionary<string, ItemVQT>(), formula, typeof(double), false);
            listener.Stop();
            ItemVQT refused = new CalculationEngine().Calculate(new Dictionary<string, ItemVQT>(), formula, typeof(double), false);

            Assert.Equal(1.0, open.Value);      // connected: CheckPort's 0, plus one
            Assert.Equal(0.0, refused.Value);   // the computer answered, nothing listens
        }

        [Fact]
        public void UnreachableIPv6Computer_IsNotDiagnosedByIPv4Ranges()
        {
            string message = new EComputer(null, "::1").CheckSocketException(new SocketException((int)SocketError.HostUnreachable), 4840);

            Assert.DoesNotContain("reserved IP address", message);   // ::1 read as the IPv4 octets 0.0
        }

        [Theory]
        [InlineData("2 ** 3", 8)]
        [InlineData("3 * 2 ** 2", 12)]      // ** binds before *
        public void Calculation_PowerOperatorRaisesToThePower(string formula, double expected)
        {
            ItemVQT result = new CalculationEngine().Calculate(new Dictionary<string, ItemVQT>(), formula, typeof(double), false);

            Assert.Equal(0u, result.StatusCode);
            Assert.Equal(expected, result.Value);
        }

        [Fact]
        public void MonitorAndPingCalculations_AreSlowCalculations()
        {
            var computer = new EComputer(null, "localhost");
            var engine = new CalculationEngine();
            engine.ItemFormulasLookup["monitor"] = new List<string> { CsvCalculationFile.GetMonitorFormula(computer) };
            engine.ItemFormulasLookup["ping"] = new List<string> { CsvCalculationFile.GetPingFormula(computer) };
            engine.ItemFormulasLookup["sum"] = new List<string> { "1 + 2" };

            Assert.True(engine.IsSlowCalculate("monitor"));
            Assert.True(engine.IsSlowCalculate("ping"));
            Assert.False(engine.IsSlowCalculate("sum"));
        }

        [Fact]
        public void WatchDog_WrittenWithoutIndentation_ReadsBackEveryAction()
        {
            var watchdog = new WatchDog(new List<Trigger> { new QualityTrigger() }, new List<Action> { new PlaySoundAction(), new ReconnectAction() });
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml))
                new XmlSerializer(typeof(WatchDog)).Serialize(writer, watchdog);

            WatchDog read = WatchDog.DeserializeWatchDog(xml.ToString());

            Assert.Single(read.Triggers);
            Assert.Equal(2, read.Actions.Count);
        }

        [Fact]
        public void StartFileAction_ProgramThatFails_IsStartedOnce()
        {
            var trigger = new QualityTrigger();
            var watchdog = new WatchDog(new List<Trigger> { trigger }, new List<Action> { new StartFileAction("/bin/false") });
            var run = System.Threading.Tasks.Task.Run(() => watchdog.Trigger_PropertyChanged(trigger, new System.ComponentModel.PropertyChangedEventArgs("BadQuality")));

            Assert.True(run.Wait(10000), "the action started the failing program again and again");
        }

        [Fact]
        public void Trigger_LatchedByBadQuality_StaysLatchedWhileTheServerIsConnected()
        {
            var server = new CSVReadServer(new EComputer(null, "localhost"), "Source.csv", new Resources.Drivers.CSVSettings { FilePath = "Source.csv" }) { Connected = true, State = EServer.ServerState.Asynchronous };
            var item = new CSVItem(server, "Flow", "Flow", new ItemProperties { DataType = typeof(double), Validated = true });
            item.Properties.SetQuality(0);   // Bad
            var trigger = new ExpertTrigger(item) { QualityBad = true, Disconnected = true };

            new WatchDog(new List<Trigger> { trigger }, new List<Action>()).Check(false);   // an item state change

            Assert.True(trigger.Triggered);   // the quality is still Bad
        }

        // The pipe reader reads back the messages ServerClient writes and refuses a message carrying any other type.
        [Fact]
        public void ProcessMessage_ReadsBackWhatIsWrittenAndRefusesOtherTypes()
        {
            var stream = new MemoryStream();
            var pipe = new StreamString(stream);
            pipe.WriteObject(new ProcessMessage(7, Message.PipeDisconnect));
            pipe.WriteObject(new ProcessMessage(8, Message.Read, "tag", 5));
            pipe.WriteObject(new ProcessMessage(9, Message.Read, new System.Version(1, 2)));
            stream.Position = 0;

            ProcessMessage disconnect = pipe.ReadObject();
            ProcessMessage read = pipe.ReadObject();

            Assert.Equal(7u, disconnect.ClientHandle);
            Assert.Equal(Message.PipeDisconnect, disconnect.Message);
            Assert.Equal("tag", read.Tag);
            Assert.Equal(5, read.Parameters);
            Assert.Null(pipe.ReadObject());
        }
    }
}
