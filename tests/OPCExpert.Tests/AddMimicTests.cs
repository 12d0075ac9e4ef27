using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using CommonInterfaces;
using Microsoft.Win32;
using Xunit;

namespace OPCExpert.Tests
{
    public class AddMimicTests
    {
        private const string Clsid = "{AAAAAAAA-BBBB-CCCC-DDDD-141126000002}";

        /// <summary>
        /// Add Mimic in a client of its own (Program.Main below; a test host keeps running past a thread's unhandled
        /// exception, a program does not): the mimic's CLSID key is written, and where there is no "sc" to set the
        /// service's description on its own thread, the client lives on.
        /// </summary>
        [Fact]
        public void AddMimicWritesTheMimicAndTheClientLivesOn()
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OPCExpert.Tests.exe") + "\" " + Clsid)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            try
            {
                using (Process client = Process.Start(start))
                {
                    string output = client.StandardOutput.ReadToEnd() + client.StandardError.ReadToEnd();
                    Assert.True(client.WaitForExit(60000), "The client did not end.");
                    Assert.True(output.Contains("mimic=Add Mimic Test") && output.Contains("alive"), output);
                }
            }
            finally
            {
                foreach (string key in new[] { @"CLSID\" + Clsid, @"APPID\" + Clsid, "OPC.Expert.AddMimic.Test" })
                    try { Registry.ClassesRoot.DeleteSubKeyTree(key); } catch (Exception) { }
            }
        }
    }

    /// <summary>
    /// The client that adds a mimic (MainForm.InstallMimicServer, after the mimic dialog) and says whether it still runs;
    /// or, beside a lone "OPC Expert.exe", the client that sets up an archive server ("archive") or starts again
    /// ("restart") and says what it asked and where its archive is.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args[0] == "archive" || args[0] == "restart")
            {
                // As the program starts: Program unpacks the libraries into "Expert Resources" and finds them there.
                RuntimeHelpers.RunClassConstructor(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OPC Expert.exe")).GetType("OPCExpert.Program").TypeHandle);
                StartWithArchive(args[0] == "archive");
            }
            else
                AddMimic(args);
        }

        static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        static void StartWithArchive(bool setup)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Debugging.LogTrace.Initialize(Path.Combine(folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(folder);
            var user = new System.Windows.Forms.Timer { Interval = 300 };
            user.Tick += (s, e) =>
            {
                foreach (Form asked in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
                {
                    Console.WriteLine("asked: " + string.Join(" ", All(asked).Select(c => c.Text)));
                    asked.DialogResult = DialogResult.No;
                }
            };
            user.Start();
            MainForm form = new MainForm(new[] { "-noprompt" });
            form.Show();
            Application.DoEvents();
            if (setup)
                typeof(MainForm).GetMethod("CreateArchiveControl", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
            foreach (var saved in Resources.InterProcess.ExpertConfiguration.Settings.SaveFiles.Where(f => f.ServerType == "Archive"))
                Console.WriteLine("archive=" + saved.ServiceDirectory);
            Environment.Exit(0);
        }

        static void AddMimic(string[] args)
        {
            string folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            Debugging.LogTrace.Initialize(Path.Combine(folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(folder);
            var info = new Utilities.ServerInfo { GUID = args[0], ProgID = "OPC.Expert.AddMimic.Test", Description = "Add Mimic Test" };
            MainForm form = new MainForm(new[] { "-noprompt" });
            form.Show();
            Application.DoEvents();
            typeof(MainForm).GetMethod("InstallMimicServer", BindingFlags.Instance | BindingFlags.NonPublic, null,
                new[] { typeof(string), typeof(Utilities.ServerInfo), typeof(Utilities.ServerConnectionType), typeof(string), typeof(string), typeof(string) }, null)
                .Invoke(form, new object[] { "localhost", info, Utilities.ServerConnectionType.MimicDA, "", "", "opc.tcp://localhost:62573/Test" });
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + args[0]))
            {
                Console.WriteLine("mimic=" + key?.GetValue(""));
                key?.Flush();
            }
            // The description step fails at once where sc is missing.
            for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(100); }
            Console.WriteLine("alive");
            Environment.Exit(0);
        }
    }
}
