using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace ExpertDaServerForm.Tests
{
    /// <summary>
    /// The mimic program (035, "OPC Expert Data Server.exe") started as the README starts it, under mono-service with the
    /// class id of an installed mimic: Main reads the mimic's description from the CLSID key and logs under
    /// Log Files\OPC Expert Da Server\description\user beside its folder, then runs the service, which makes the
    /// class factory and runs on where DCOM cannot register it.
    /// </summary>
    public class DataServerProgramTests : IDisposable
    {
        private const string Clsid = "{AAAAAAAA-BBBB-CCCC-DDDD-141126000001}";
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string m_logs = Path.Combine(Directory.GetParent(Bin.TrimEnd(Path.DirectorySeparatorChar)).FullName, "Log Files", "OPC Expert Da Server", "Program Test Mimic");

        public DataServerProgramTests()
        {
            Registry.ClassesRoot.CreateSubKey("AppID").Dispose();
            // The mimic as the client installs it (051 EComputer.InstallMimicServer).
            var info = new CommonInterfaces.Utilities.ServerInfo { GUID = Clsid, ProgID = "OPC.Expert.Program.Test", Description = "Program Test Mimic" };
            Assert.True(Resources.EComputer.InstallMimicServer(true, info, CommonInterfaces.Utilities.ServerConnectionType.MimicDA, "", "", "opc.tcp://localhost:62572/Test"));
            // Mono's file registry saves a written key a few seconds later; the program reads it at once.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + Clsid)) key.Flush();
        }

        public void Dispose()
        {
            foreach (string key in new[] { @"CLSID\" + Clsid, @"APPID\" + Clsid, "OPC.Expert.Program.Test" })
                try { Registry.ClassesRoot.DeleteSubKeyTree(key); } catch (Exception) { }
            try { Directory.Delete(m_logs, true); } catch (Exception) { }
        }

        [Fact]
        public void ServiceStartsForTheClassIdAndLogsUnderItsDescription()
        {
            string lockfile = Path.Combine(Path.GetTempPath(), "DataServer-" + Guid.NewGuid().ToString("N") + ".lock");
            var start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/mono-service.exe \"-l:" + lockfile + "\" \"OPC Expert Data Server.exe\" " + Clsid)
            {
                WorkingDirectory = Bin,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            {
                try
                {
                    // The service's OnStart makes the class factory, which logs its arguments.
                    string log = "";
                    for (int i = 0; i < 300 && !log.Contains("Started with arguments: 1") && !program.HasExited; i++)
                    {
                        Thread.Sleep(100);
                        if (Directory.Exists(m_logs))
                            foreach (string file in Directory.GetFiles(m_logs, "*.txt", SearchOption.AllDirectories))
                                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) log = reader.ReadToEnd();
                    }
                    Assert.True(log.Contains("Started with arguments: 1"), "The service did not start under the mimic's description: "
                        + (program.HasExited ? program.StandardOutput.ReadToEnd() + program.StandardError.ReadToEnd() : log));
                    Assert.False(program.WaitForExit(2000), "The service ended after its start.");
                }
                finally
                {
                    if (!program.HasExited) program.Kill();
                    File.Delete(lockfile);
                }
            }
        }
    }
}
