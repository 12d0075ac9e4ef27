using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Resources;
using Resources.Drivers;
using Resources.InterProcess;
using UaServerConfiguration.Modals;
using Xunit;

namespace UaServerConfiguration.Tests
{
    /// <summary>
    /// The playback window 023 opens on a CSV server (MainForm.Handlers.MqttImport.cs), replaying an archive that a CSV
    /// server recorded: its header "Expert CSV Files\&lt;name&gt;\&lt;name&gt;.oea" and its data files in the folder
    /// named as the header without ".oea".
    /// </summary>
    public class PlaybackControlTests : IDisposable
    {
        private readonly string m_name = "Playback" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly DateTime m_recorded = DateTime.Now.AddMinutes(-5);
        private string Folder => Path.Combine(DataPool.ExcecutableDirectory, "Expert CSV Files", m_name);

        public void Dispose()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Records two updates of two items.</summary>
        private void RecordArchive(EComputer computer)
        {
            var archive = new CSVBundleServer(computer, m_name, new CSVSettings { FilePath = Path.Combine(Folder, m_name), FileChoice = FileChoices.AppendFile, NameFormat = ItemNameFormat.Userfriendly });
            computer.Servers.Add(archive);
            var items = new List<EItem>();
            foreach (var name in new[] { "Temperature", "Pressure" })
            {
                items.Add(new CSVItem(archive, name, "localhost.Simulation." + name, new ItemProperties { DataType = typeof(double) }));
            }
            archive.Connect();
            int rate = 1000;
            bool exists = false;
            archive.AddSubscription("Archive", true, ref rate, ref exists).AddItems(items);
            archive.AddItemsToHeader(items);

            DateTime first = m_recorded;
            Assert.True(archive.WriteItemsUpdate(new List<ItemContainer>
            {
                new ItemContainer(items[0], 21.5, 192u, first),
                new ItemContainer(items[1], 1.25, 192u, first)
            }));
            Assert.True(archive.WriteItemsUpdate(new List<ItemContainer>
            {
                new ItemContainer(items[0], 22.0, 192u, first.AddMilliseconds(400)),
                new ItemContainer(items[1], 1.5, 192u, first.AddMilliseconds(400))
            }));
            archive.Disconnect();
        }

        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void PlayReplaysTheArchiveIntoTheServersItems()
        {
            var computer = new EComputer(null, "localhost");
            DateTime recording = DateTime.Now.AddSeconds(-1);
            RecordArchive(computer);

            var playback = new CSVBundleServer(computer, m_name, new CSVSettings { FilePath = Path.Combine(Folder, m_name + ".oea"), Mode = Mode.Playback });
            var window = new PlaybackControl(playback);
            window.Show();
            Assert.Equal("2", Field<Label>(window, "lbl_NumberofItems").Text);
            // The file starts at the time its first update was recorded.
            DateTime start = DateTime.Parse(Field<Label>(window, "lbl_Filestarttime").Text);
            Assert.InRange(start, recording, DateTime.Now);
            Assert.Equal("Play", Field<Button>(window, "btn_PlayStop").Text);

            // The item as the server lists it (a browse of it), read from the header as written.
            EItem temperature = playback.Items.Values.First(i => i.UserFriendlyName == "Temperature");
            Field<Button>(window, "btn_PlayStop").PerformClick();
            Assert.Equal("Stop", Field<Button>(window, "btn_PlayStop").Text);
            Assert.True(playback.Running);

            // Both updates are replayed at their recorded spacing, then the end of the archive stops playback.
            WaitFor(() => !playback.Running);
            Assert.False(playback.Running);
            Assert.Equal(22.0, Convert.ToDouble(temperature.Properties.Value));

            // With the file's own item timestamps chosen and applied, a reset replay stamps each value
            // with its recorded time (written to the second) instead of its update's time.
            // The button keeps showing Stop after the archive ends: Stop, then Play again.
            Field<Button>(window, "btn_PlayStop").PerformClick();
            Assert.Equal("Play", Field<Button>(window, "btn_PlayStop").Text);
            Field<RadioButton>(window, "rb_TimestampFile").Checked = true;
            Field<Button>(window, "btn_Apply").PerformClick();
            Field<Button>(window, "Btn_Reset").PerformClick();
            Field<Button>(window, "btn_PlayStop").PerformClick();
            WaitFor(() => !playback.Running);
            DateTime itemtime = m_recorded.AddMilliseconds(400);
            Assert.Equal(new DateTime(itemtime.Year, itemtime.Month, itemtime.Day, itemtime.Hour, itemtime.Minute, itemtime.Second), temperature.Properties.Timestamp);
            window.Close();
        }

        /// <summary>
        /// A playback server connected while its header was there, whose header is gone when the window opens (the
        /// client offers the window on a connected server): the server fails as on an archive file it can't read, and
        /// the window opens.
        /// </summary>
        [Fact]
        public void AMissingHeaderFailsTheServerAsAnUnreadableFileDoes()
        {
            var computer = new EComputer(null, "localhost");
            RecordArchive(computer);
            string header = Path.Combine(Folder, m_name + ".oea");
            var playback = new CSVBundleServer(computer, m_name, new CSVSettings { FilePath = header, Mode = Mode.Playback });
            playback.Connect();
            File.Delete(header);

            var window = new PlaybackControl(playback);
            Assert.Equal(EServer.ServerState.Fail, playback.State);
            Assert.Equal("0", Field<Label>(window, "lbl_NumberofItems").Text);
            window.Close();
        }
    }
}
