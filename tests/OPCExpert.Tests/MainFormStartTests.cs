using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using OPCExpert;
using Resources;
using Xunit;

namespace OPCExpert.Tests
{
    public class MainFormStartTests
    {
        static T Field<T>(object form, string name) where T : class
        {
            return typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(form) as T;
        }

        /// <summary>
        /// The client starts as Main starts it (log, then the main window; "-noprompt" skips the start-up
        /// prompts for this run, as an unattended start does): the source
        /// tree holds the entire network with the local computer beneath it, the message log is filling,
        /// and the unlicensed client says in its title that it runs in demo mode.
        /// </summary>
        [Fact]
        public void MainWindowShowsLocalComputerMessagesAndDemoTitle()
        {
            string folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            Debugging.LogTrace.Initialize(Path.Combine(folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(folder);

            using (MainForm form = new MainForm(new[] { "-noprompt" }))
            {
                form.Show();
                Application.DoEvents();

                TreeView tree = Field<TreeView>(form, "tvLeftTree");
                TreeNode network = tree.Nodes.Cast<TreeNode>().Single(n => n.Tag is ENetwork);
                TreeNode local = network.Nodes.Cast<TreeNode>().Single(n => n.Tag is EComputer);
                Assert.True(((EComputer)local.Tag).IsLocal);
                Assert.StartsWith(Environment.MachineName, local.Text, StringComparison.OrdinalIgnoreCase);

                VelraVo.VelraVo messages = Field<VelraVo.VelraVo>(form, "Messages");
                Assert.NotEmpty(messages.ListView.Items.Cast<ListViewItem>());

                Assert.Contains("[Demo]", form.Text);
                Assert.DoesNotContain("[Licensed]", form.Text);
                form.Close();
            }
        }

        /// <summary>A left double click on the destination tree, in which no node is selected, does nothing.</summary>
        [Fact]
        public void DoubleClickOnATreeWithNoSelectedNodeDoesNothing()
        {
            string folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            Debugging.LogTrace.Initialize(Path.Combine(folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(folder);

            using (MainForm form = new MainForm(new[] { "-noprompt" }))
            {
                form.Show();
                Application.DoEvents();
                TreeView tree = Field<TreeView>(form, "tvRightTree");
                Assert.Null(tree.SelectedNode);
                typeof(TreeView).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 10, 10, 0) });
                Assert.Null(tree.SelectedNode);
                form.Close();
            }
        }

        /// <summary>
        /// The snapshot commands of the program's help given together, after "-noprompt" ("-hosts localhost 127.0.0.1
        /// -baseline -exporthtml"): ProcessArguments takes the snapshot of both hosts, which the user closes, saves it as
        /// the baseline and writes its HTML report. The local computer's last restart is its boot time (/proc/uptime), so a
        /// later -comparexml finds it unchanged.
        /// </summary>
        [Fact]
        public void SnapshotCommandsTogetherWriteTheBaselineAndTheHtml()
        {
            string folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            Debugging.LogTrace.Initialize(Path.Combine(folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(folder);
            string baseline = Path.Combine(folder, Snapshot.DisplaySnapShot.BaselineFileName);
            File.Delete(baseline);
            foreach (string old in Directory.GetFiles(folder, "OPC Snapshot *.html")) File.Delete(old);
            using (var user = new Timer { Interval = 300 })
            {
                user.Tick += (s, e) =>
                {
                    foreach (Form shown in Application.OpenForms.OfType<Snapshot.DisplaySnapShot>().Where(f => f.Visible).ToList())
                        shown.Controls.OfType<Button>().Single(b => b.Text == "Close").PerformClick();
                };
                user.Start();
                new MainForm(new[] { "-noprompt", "-hosts", "localhost", "127.0.0.1", "-baseline", "-exporthtml" }).Dispose();
            }
            Assert.True(File.Exists(baseline), "No baseline was saved.");
            Assert.Contains("127.0.0.1", File.ReadAllText(baseline));
            Assert.Single(Directory.GetFiles(folder, "OPC Snapshot *.html"));
            string restart = Snapshot.DisplaySnapShot.Paths(XDocument.Load(baseline)).Single(p => p.StartsWith("Computer: localhost / Last restart: ")).Substring(36);
            DateTime boot = DateTime.Now.AddSeconds(-double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture));
            Assert.InRange((DateTime.ParseExact(restart, "yyyy-MM-dd HH.mm", CultureInfo.InvariantCulture) - boot).TotalMinutes, -1, 1);
        }

        /// <summary>
        /// Tools &gt; A&amp;C File Converter Test on a JSON file of two alarms, A100 and A200, saved as CSV, then on that CSV,
        /// saved as JSON (each file dialog answered as a user does: the file's path typed in, Open or Save clicked): the
        /// JSON made from the CSV keeps both alarm ids.
        /// </summary>
        [Fact]
        public void ACFileConverterKeepsTheAlarmIdsThroughCsvAndBack()
        {
            string folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            Debugging.LogTrace.Initialize(Path.Combine(folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(folder);
            // Mono's file dialog opens where it was last used, else on the desktop, and refuses any name while that is missing.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            string json = Path.Combine(folder, "Alarms.json"), csv = Path.Combine(folder, "Alarms-converted.csv"), back = Path.Combine(folder, "Alarms-back.json");
            File.Delete(csv);
            File.Delete(back);
            File.WriteAllText(json, "[" + string.Join(",", new[] { ("A100", "80"), ("A200", "90") }.Select(a =>
                "{\"Name\":\"Alarm " + a.Item1 + "\",\"AlarmID\":\"" + a.Item1 + "\",\"ItemID\":\"Plant.Temperature\",\"Severity\":\"High\",\"Mode\":\">\",\"Threshold\":\"" + a.Item2 + "\",\"UpdateRate\":1000,\"DataType\":\"System.Double\"}")) + "]");
            using (MainForm form = new MainForm(new[] { "-noprompt" }))
            {
                form.Show();
                Application.DoEvents();
                var menu = Field<ToolStripMenuItem>(form, "aCFileConverterTestToolStripMenuItem");
                Type dialogForm = typeof(CommonDialog).GetNestedType("DialogForm", BindingFlags.NonPublic);
                foreach (var (open, save) in new[] { (json, csv), (csv, back) })
                {
                    var paths = new System.Collections.Generic.Queue<string>(new[] { open, save });
                    Form answered = null;
                    EventHandler user = (s, e) =>
                    {
                        Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && dialogForm.IsInstanceOfType(f) && f != answered);
                        if (dialog == null || paths.Count == 0) return;
                        answered = dialog;
                        var owner = (FileDialog)dialogForm.GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner)).Text = paths.Dequeue();
                        ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner)).PerformClick();
                    };
                    Application.Idle += user;
                    menu.PerformClick();
                    Application.Idle -= user;
                    Assert.True(File.Exists(save), save + " was not saved.");
                }
                form.Close();
            }
            var alarms = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(back));
            Assert.Equal(new[] { "A100", "A200" }, alarms.Select(a => (string)a["AlarmID"]));
        }

        /// <summary>
        /// The A&amp;C File Converter on a JSON alarm whose data type is "Double", saved as CSV (the save dialog answered as a
        /// user does): the calculation record keeps the type Double.
        /// </summary>
        [Fact]
        public void ACFileConverterKeepsTheAlarmDataType()
        {
            string folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            Directory.SetCurrentDirectory(folder);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            string json = Path.Combine(folder, "Level.json"), csv = Path.Combine(folder, "Level-converted.csv");
            File.Delete(csv);
            File.WriteAllText(json, "[{\"Name\":\"Level high\",\"AlarmID\":\"A300\",\"ItemID\":\"Plant.Level\",\"Severity\":\"High\",\"Mode\":\">\",\"Threshold\":\"5\",\"UpdateRate\":1000,\"DataType\":\"Double\"}]");
            Type dialogForm = typeof(CommonDialog).GetNestedType("DialogForm", BindingFlags.NonPublic);
            bool answered = false;
            EventHandler user = (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && dialogForm.IsInstanceOfType(f));
                if (dialog == null || answered) return;
                answered = true;
                var owner = (FileDialog)dialogForm.GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner)).Text = csv;
                ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner)).PerformClick();
            };
            Application.Idle += user;
            Resources.InterProcess_Resources.ACFileConverter.JSONfileToCSV(json);
            Application.Idle -= user;

            var records = Resources.InterProcess.Excelxml.ParsePluginCalculationCSV(csv, out _, out _);
            Assert.Equal(typeof(double), records.Single().GetDatatype());
        }

        /// <summary>
        /// The A&amp;C File Converter on a CSV alarm whose condition is "&lt;&gt;" (not equal), saved as JSON (the save
        /// dialog answered as a user does): the alarm keeps its mode "&lt;&gt;".
        /// </summary>
        [Fact]
        public void ACFileConverterKeepsANotEqualCondition()
        {
            string folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            Directory.SetCurrentDirectory(folder);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            string csv = Path.Combine(folder, "Pump.csv"), json = Path.Combine(folder, "Pump-converted.json");
            File.Delete(csv);
            File.Delete(json);
            Resources.InterProcess.CsvCalculationFile.WriteToCSV(csv, "Pump stopped", "ifError(ifNull(if(Item(\"Plant.Pump\") <> \"1\", alarmk(\"0\",\"none\"), alarmk(\"A400\", \"High\")), alarmk(-1,\"lastval\")), alarmk(-1,\"lastval\"))", typeof(int), 1000);
            Type dialogForm = typeof(CommonDialog).GetNestedType("DialogForm", BindingFlags.NonPublic);
            bool answered = false;
            EventHandler user = (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && dialogForm.IsInstanceOfType(f));
                if (dialog == null || answered) return;
                answered = true;
                var owner = (FileDialog)dialogForm.GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner)).Text = json;
                ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner)).PerformClick();
            };
            Application.Idle += user;
            Resources.InterProcess_Resources.ACFileConverter.CSVfileToJSON(csv);
            Application.Idle -= user;

            Assert.Equal("<>", (string)Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(json)).Single()["Mode"]);
        }

        /// <summary>
        /// "OPC Expert.exe" of the folder run with the arguments until a log it writes says what is waited for (at most
        /// 120 s), then ended: its log.
        /// </summary>
        static string RunUntilLogged(string folder, string arguments, string waitfor)
        {
            string log = Path.Combine(folder, "Log Files", "OPC Expert Client");
            string[] before = Directory.Exists(log) ? Directory.GetFiles(log) : new string[0];
            string text = "";
            using (Process program = Process.Start(new ProcessStartInfo(Path.Combine(folder, "OPC Expert.exe"), arguments) { UseShellExecute = false, WorkingDirectory = folder }))
            {
                Stopwatch watch = Stopwatch.StartNew();
                while (watch.Elapsed < TimeSpan.FromSeconds(120) && !program.HasExited && !text.Contains(waitfor))
                {
                    System.Threading.Thread.Sleep(500);
                    if (Directory.Exists(log))
                        text = string.Concat(Directory.GetFiles(log, "OPC Expert Client*.txt").Except(before).Select(file =>
                        {
                            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                                return reader.ReadToEnd();
                        }));
                }
                if (!program.HasExited) program.Kill();
                program.WaitForExit();
            }
            return text;
        }

        /// <summary>
        /// "OPC Expert.exe" alone in a folder, as the setup installs it, unpacks the libraries it carries into
        /// "Expert Resources" and opens its main window from them.
        /// </summary>
        [Fact]
        public void ProgramAloneInAFolderUnpacksItsLibrariesAndStarts()
        {
            string folder = Path.Combine(Path.GetTempPath(), "OPCExpertAlone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(typeof(MainForm).Assembly.Location, Path.Combine(folder, "OPC Expert.exe"));
            string text = RunUntilLogged(folder, "-noprompt", "started on");
            bool unpacked = File.Exists(Path.Combine(folder, "Expert Resources", "ResourceClasses.dll"));
            Directory.Delete(folder, true);
            Assert.True(unpacked);
            Assert.Contains("started on " + Environment.MachineName, text);
        }

        /// <summary>An option the client does not know is reported as it was typed ("-nosuchoption").</summary>
        [Fact]
        public void UnknownOptionIsReportedAsTyped()
        {
            string text = RunUntilLogged(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "-nosuchoption", "Could not recognize");
            Assert.Contains("Could not recognize the command: \"-nosuchoption\"", text);
        }

        /// <summary>
        /// A client alone in its folder (its libraries in "Expert Resources") sets up an archive server; started again,
        /// it finds the archive where it looks for it and does not ask whether it was moved (Program.Main of the tests,
        /// the client of AddMimicTests, answers No to any question and says what was asked).
        /// </summary>
        [Fact]
        public void ArchiveSetUpIsNotTakenForAMoveAtTheNextStart()
        {
            string folder = Path.Combine(Path.GetTempPath(), "OPCExpertArchive-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(typeof(MainForm).Assembly.Location, Path.Combine(folder, "OPC Expert.exe"));
            File.Copy(typeof(Program).Assembly.Location, Path.Combine(folder, "OPCExpert.Tests.exe"));
            string Run(string step)
            {
                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "OPCExpert.Tests.exe") + "\" " + step) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = folder };
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process client = Process.Start(start))
                {
                    string output = client.StandardOutput.ReadToEnd();
                    Assert.True(client.WaitForExit(120000), "The client did not end.");
                    return output;
                }
            }
            try
            {
                Assert.Contains("archive=", Run("archive"));
                string restart = Run("restart");
                Assert.Contains("archive=" + Path.Combine(folder, "OPC Expert Archive Server"), restart);
                Assert.DoesNotContain("Did you move", restart);
            }
            finally
            {
                // The archive server's hosts that the clients started (mono-service's lock files hold their ids).
                foreach (string host in Directory.GetFiles(folder, "*.lock", SearchOption.AllDirectories))
                    try { Process.GetProcessById(int.Parse(File.ReadAllText(host).Trim())).Kill(); } catch (Exception) { }
                Directory.Delete(folder, true);
            }
        }
    }
}
