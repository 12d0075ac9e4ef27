using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Resources;
using Xunit;

namespace ResourceClasses.Tests
{
    /// <summary>
    /// The MySQL archive's SQL text for a value, on a computer whose culture writes numbers with a comma;
    /// the small MySQL helper against a MariaDB server of the test's own.
    /// </summary>
    public class MySqlArchiveTests
    {
        [Fact]
        public void BareNumber_IsWrittenWithAPoint()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("42.25", new MYSQLArchiveServer().GetValueAsString(42.25, false));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [DllImport("libc")]
        static extern int syscall(int number);

        /// <summary>The history catch-up, while the archive is not connected, waits between its checks instead of spinning.</summary>
        [Fact]
        public void CatchUp_WaitsWhileDisconnected()
        {
            var server = new MYSQLArchiveServer();
            string stat = null;
            new Thread(() =>
            {
                stat = $"/proc/self/task/{syscall(186)}/stat"; // gettid
                typeof(MYSQLArchiveServer).GetMethod("CatchUpHistory", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { 0 });
            }) { IsBackground = true }.Start();
            Thread.Sleep(500);
            // utime + stime of the catch-up's thread, in clock ticks (1/100 s).
            long Ticks() { string[] f = File.ReadAllText(stat).Split(')')[1].Split(' '); return long.Parse(f[12]) + long.Parse(f[13]); }
            long before = Ticks();
            Thread.Sleep(1000);
            long used = Ticks() - before;
            // Connected, the catch-up's first history request parks it for good.
            server.SetRequestMethods((a, b, c, d) => { Thread.Sleep(Timeout.Infinite); return null; }, null, null, null);
            server.Connected = true;
            Assert.True(used < 30, "The catch-up used " + used + " ticks of CPU in one second");
        }

        [Fact]
        public void MySqlHelper_ConnectsToItsHost_AndMakesItsTable()
        {
            string folder = Path.Combine(Path.GetTempPath(), "mariadb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Debian's mariadb-server on a socket of its own; the socket's path is the host name the helper gets.
            Process.Start(new ProcessStartInfo("mariadb-install-db", $"--no-defaults --datadir=\"{folder}/data\" --user=root --skip-test-db") { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit(60000);
            Process mariadb = Process.Start(new ProcessStartInfo("/usr/sbin/mariadbd", $"--no-defaults --datadir=\"{folder}/data\" --skip-networking " +
                $"--socket=\"{folder}/socket\" --pid-file=\"{folder}/pid\" --user=root") { UseShellExecute = false, RedirectStandardError = true });
            mariadb.BeginErrorReadLine();
            string Query(string sql)
            {
                using (Process query = Process.Start(new ProcessStartInfo("mariadb", $"--socket=\"{folder}/socket\" -uroot -N -e \"{sql}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
                {
                    string output = query.StandardOutput.ReadToEnd() + query.StandardError.ReadToEnd();
                    query.WaitForExit();
                    return output;
                }
            }
            try
            {
                for (int i = 0; i < 60 && Query("select 1").Trim() != "1"; i++) Thread.Sleep(500);
                Query("create database plant; create user 'helper'@'localhost' identified by 'helper-pw'; grant all on plant.* to 'helper'@'localhost'");

                Activator.CreateInstance(typeof(MYSQLArchiveServer).Assembly.GetType("Resources.MySQL"), folder + "/socket", "plant", "helper", "helper-pw");

                Assert.Equal("test", Query("select table_name from information_schema.tables where table_schema = 'plant'").Trim());
            }
            finally
            {
                mariadb.Kill();
                mariadb.WaitForExit(10000);
                Directory.Delete(folder, true);
            }
        }
    }
}
