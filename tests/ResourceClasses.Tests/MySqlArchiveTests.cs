using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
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
