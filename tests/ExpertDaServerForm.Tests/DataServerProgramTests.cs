using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace ExpertDaServerForm.Tests
{
    /// <summary>
    /// The mimic program (035, "OPC Expert Data Server.exe") started as DCOM would start it, with the class id of an
    /// installed mimic: before anything else it reads the mimic's description from the CLSID key and logs under
    /// Log Files\OPC Expert Da Server\description\user beside its folder. (Under Mono, Environment.UserInteractive is
    /// false, so Main then takes the service branch, which runs under mono-service.)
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
        public void ProgramStartsForTheClassIdAndLogsUnderItsDescription()
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "OPC Expert Data Server.exe") + "\" " + Clsid)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            {
                try
                {
                    for (int i = 0; i < 300 && !Directory.Exists(m_logs) && !program.HasExited; i++) Thread.Sleep(100);
                    Assert.True(Directory.Exists(m_logs), "The program wrote no log folder for the mimic's description: "
                        + (program.HasExited ? program.StandardOutput.ReadToEnd() + program.StandardError.ReadToEnd() : "still running"));
                }
                finally
                {
                    if (!program.HasExited) program.Kill();
                }
            }
        }
    }
}
