using System;
using System.IO;
using Debugging;
using DebuggingTools;
using Xunit;
using System.Windows.Forms;

namespace Debugging.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LogTrackerWritesLeveledLinesToItsOwnFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "logtracker-" + Guid.NewGuid().ToString("N"));
            var log = new LogTracker();
            log.Initialize(dir, "Device1");
            Assert.True(log.Initialized);
            log.WriteInfo("value changed to 42");
            log.ChangeLoggingLevel(FilterChoices.Error);
            log.WriteInfo("filtered out");
            log.WriteError("connection lost");
            log.WriteImportantInfo("component started");
            NLog.LogManager.Flush();
            string text = File.ReadAllText(log.sMainFilePath);
            Assert.Contains("|INFO|", text);
            Assert.Contains("|value changed to 42" + Environment.NewLine, text);
            Assert.DoesNotContain("filtered out", text);
            Assert.Contains("|ERROR|", text);
            Assert.Contains("|connection lost" + Environment.NewLine, text);
            Assert.Contains("|component started" + Environment.NewLine, text);
        }

        [Fact]
        public void DebugWindowShowsTraceLinesAndLoadsItsIcon()
        {
            using (var window = new DebugWindow())
            {
                Assert.NotNull(window.Icon);
                var item = new ListViewItem(new[] { "1", "t", "0001", "INFO", "first trace line" });
                Assert.True(window.AddItem(item));
                Assert.Single(window.Listview.Items);
            }
        }
    }
}
