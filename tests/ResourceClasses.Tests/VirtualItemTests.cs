using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Resources;
using Resources.Drivers;
using Resources.Extensions;
using Xunit;

namespace ResourceClasses.Tests
{
    /// <summary>
    /// A virtual item of the DataTransferEngine calculating from two input items of a CSV server and
    /// writing the result to its destination, a CSV archive item, as the Bridge and Archive servers do.
    /// </summary>
    public class VirtualItemTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "virtualitem-" + Guid.NewGuid().ToString("N"));
        private readonly EComputer m_computer = new EComputer(null, "localhost");

        public VirtualItemTests()
        {
            Directory.CreateDirectory(m_directory);
        }

        public void Dispose()
        {
            if (Directory.Exists(m_directory)) Directory.Delete(m_directory, true);
        }

        private static CSVItem NewItem(EServer server, string name, string alias)
        {
            var item = new CSVItem(server, name, "localhost.Simulation." + name, new ItemProperties { DataType = typeof(double) }) { Alias = alias };
            server.Items[item.GetItemIdentifier()] = item;
            return item;
        }

        private static void WaitFor(Func<bool> condition, string what)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition(), "Timed out waiting for " + what);
        }

        [Fact]
        public void Calculation_OfTwoInputs_IsWrittenToItsDestination()
        {
            var source = new CSVBundleServer(m_computer, "Source", new CSVSettings { FilePath = Path.Combine(m_directory, "Source"), FileChoice = FileChoices.AppendFile });
            var archive = new CSVSArchiveServer(m_computer, "Archive", new CSVSettings { FilePath = Path.Combine(m_directory, "Archive"), FileChoice = FileChoices.AppendFile });
            m_computer.Servers.Add(source);
            m_computer.Servers.Add(archive);
            CSVItem flow1 = NewItem(source, "Flow 1", "F1");
            CSVItem flow2 = NewItem(source, "Flow 2", "F2");
            CSVItem total = NewItem(archive, "Total Flow", "TOTAL");
            var lines = new ConcurrentQueue<string>();
            archive.LiveLineUpdate += (sender, update) => update.ForEach(lines.Enqueue);

            var engine = new DataTransferEngine(m_computer, "Calculations");
            var calculation = new EVirtualItem(engine, new List<Resource> { flow1, flow2 }, "Total Flow", typeof(double),
                "Alias(\"F1\") + Alias(\"F2\")", null, total);
            calculation.SetEnabled(true);
            engine.Connect();
            int rate = 100;
            Assert.True(engine.SubscribeToItems(new List<EItem> { calculation }, ref rate));
            // The calculation holds its own copies of the inputs; the source server subscribes those.
            var input1 = (EItem)calculation.InputItems[0];
            var input2 = (EItem)calculation.InputItems[1];
            WaitFor(() => input1.Subscription != null && input2.Subscription != null && calculation.DestinationItem.Subscription != null && archive.Connected, "the input and archive servers");

            // The source's subscription delivers new values for both inputs, as a playback does.
            input1.Properties.Value = 2.5;
            input1.Properties.SetQuality(192u);
            input2.Properties.Value = 4.0;
            input2.Properties.SetQuality(192u);
            (input1.Subscription as CSVSubscription).ForceDataChange(null, new List<EItem> { input1, input2 });

            WaitFor(() => lines.Any(l => !l.StartsWith("*")), "the archived result");
            string[] line = lines.First(l => !l.StartsWith("*")).Split(',');
            Assert.Equal(5, line.Length);
            Assert.Equal("TOTAL", line[0]);
            Assert.Equal(6.5, double.Parse(line[1], System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>A bridge of the bridge server added with EnableOnAdd off forwards its input once the user enables it.</summary>
        [Fact]
        public void BridgeAddedDisabled_OnceEnabled_ForwardsItsInput()
        {
            var source = new CSVBundleServer(m_computer, "Source", new CSVSettings { FilePath = Path.Combine(m_directory, "Source"), FileChoice = FileChoices.AppendFile });
            var archive = new CSVSArchiveServer(m_computer, "Archive", new CSVSettings { FilePath = Path.Combine(m_directory, "Archive"), FileChoice = FileChoices.AppendFile });
            var lines = new ConcurrentQueue<string>();
            archive.LiveLineUpdate += (sender, update) => update.ForEach(lines.Enqueue);
            var bridgeserver = new EVirtualServer(m_computer, "Bridge Server");
            var bridge = new EVirtualItem(bridgeserver, new List<Resource> { NewItem(source, "Flow 1", "F1") }, "Flow bridge", typeof(double), null, null, NewItem(archive, "Flow copy", "COPY")) { EnableOnAdd = false };
            bridgeserver.Connect();
            int rate = 100;
            bridgeserver.SubscribeToItems(new List<EItem> { bridge }, ref rate);

            bridge.Subscription.EnableItems(new List<EItem> { bridge }, true);
            var input = (EItem)bridge.InputItems[0];
            WaitFor(() => input.Subscription != null && archive.Connected, "the input and archive servers");
            input.Properties.Value = 2.5;
            input.Properties.SetQuality(192u);
            (input.Subscription as CSVSubscription).ForceDataChange(null, new List<EItem> { input });

            WaitFor(() => lines.Any(l => l.StartsWith("COPY,")), "the bridged value");
        }

        [Fact]
        public void TimedCalculation_OfInputsWithValues_IsCalculated()
        {
            var source = new CSVBundleServer(m_computer, "Source", new CSVSettings { FilePath = Path.Combine(m_directory, "Source"), FileChoice = FileChoices.AppendFile });
            var engine = new DataTransferEngine(m_computer, "Calculations");
            var calculation = new EVirtualItem(engine, new List<Resource> { NewItem(source, "Flow 1", "F1"), NewItem(source, "Flow 2", "F2") }, "Total Flow", typeof(double),
                "Alias(\"F1\") + Alias(\"F2\")", null, null);
            Assert.Equal(EVirtualItem.ExpressionType.CalculationWithTimer, calculation.ItemType);
            ((EItem)calculation.InputItems[0]).Properties.Value = 2.5;
            ((EItem)calculation.InputItems[1]).Properties.Value = 4.0;

            Assert.True(engine.EVirtualItemCalculate(calculation));
            Assert.Equal(6.5, Convert.ToDouble(calculation.Properties.Value));
        }

        [Fact]
        public void QualityCheckedCalculation_OfGoodInputs_MayRun()
        {
            var source = new CSVBundleServer(m_computer, "Source", new CSVSettings { FilePath = Path.Combine(m_directory, "Source"), FileChoice = FileChoices.AppendFile });
            var calculation = new EVirtualItem(new DataTransferEngine(m_computer, "Calculations"), new List<Resource> { NewItem(source, "Flow 1", "F1"), NewItem(source, "Flow 2", "F2") },
                "Total Flow", typeof(double), "Alias(\"F1\") + Alias(\"F2\")", null, null, true);
            foreach (EItem input in calculation.InputItems) input.Properties.SetQuality(192u);

            uint quality = 0;
            Assert.True(calculation.CheckQuality(ref quality));
        }
    }
}
