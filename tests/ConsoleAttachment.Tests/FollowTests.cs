using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ConsoleAttachment.Tests
{
    public class FollowTests
    {
        [Fact]
        public void PrintsTheFileThenTheLinesAnotherWriterAppends()
        {
            string log = Path.Combine(Path.GetTempPath(), "attach-" + Guid.NewGuid().ToString("N") + ".log");
            File.WriteAllText(log, "first line\n");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConsoleAttachment.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + log + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true
            };
            var lines = new BlockingCollection<string>();
            using (var process = Process.Start(start))
            using (var writer = new StreamWriter(new FileStream(log, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true })
            {
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
                process.BeginOutputReadLine();
                Assert.True(lines.TryTake(out string first, 10000));
                Assert.Equal("first line", first);
                writer.WriteLine("appended 1");
                // The watcher starts after the first print: until it has, the file's time is touched again.
                string second = null;
                for (int i = 0; i < 10 && !lines.TryTake(out second, 1000); i++)
                    File.SetLastWriteTimeUtc(log, DateTime.UtcNow);
                Assert.Equal("appended 1", second);
                writer.WriteLine("appended 2");
                Assert.True(lines.TryTake(out string third, 10000));
                Assert.Equal("appended 2", third);

                process.StandardInput.WriteLine();   // any input ends it
                // Main returns at once, but Mono's shutdown can wait for an idle thread-pool worker until its idle
                // wait (up to a minute) runs out: seen in 3 of 60 runs, the process then ended 20 to 45 s later.
                Assert.True(process.WaitForExit(90000));
            }
            File.Delete(log);
        }

        [Fact]
        public void FollowsAFileNamedWithoutItsFolder()
        {
            string log = Path.Combine(Path.GetTempPath(), "attach-" + Guid.NewGuid().ToString("N") + ".log");
            File.WriteAllText(log, "first line\n");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConsoleAttachment.exe");
            // Started in the file's folder with the bare file name.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + Path.GetFileName(log) + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = Path.GetDirectoryName(log)
            };
            var lines = new BlockingCollection<string>();
            using (var process = Process.Start(start))
            using (var writer = new StreamWriter(new FileStream(log, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true })
            {
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
                process.BeginOutputReadLine();
                Assert.True(lines.TryTake(out string first, 10000));
                Assert.Equal("first line", first);
                writer.WriteLine("appended 1");
                string second = null;
                for (int i = 0; i < 10 && !lines.TryTake(out second, 1000); i++)
                    File.SetLastWriteTimeUtc(log, DateTime.UtcNow);
                Assert.Equal("appended 1", second);

                process.StandardInput.WriteLine();
                Assert.True(process.WaitForExit(90000));
            }
            File.Delete(log);
        }
    }
}
