using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using OPCExpert;
using Resources;
using Snapshot;
using Xunit;
using static CommonInterfaces.Interfaces;
using static CommonInterfaces.Utilities;

namespace OPCExpert.Dialogs.Tests
{
    /// <summary>
    /// The client's dialogs as the main window uses them: settings set before ShowDialog, the
    /// operator's OK, and the members read afterwards.
    /// </summary>
    public class DialogTests
    {
        static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var d in All(c)) yield return d;
            }
        }

        static T Find<T>(Form form, Func<T, bool> match) where T : Control => All(form).OfType<T>().First(match);

        static void ClickOk(Form form, string text = "OK") => Find<Button>(form, b => b.Text == text).PerformClick();

        // Archive to MSSQL: the dialog's answer becomes the archive's server, database, table and
        // options, and its settings survive the save/load the archive setup does between runs
        // (XmlSerializer on the dialog), without the password.
        [Fact]
        public void SqlArchive_ChoiceAndSavedSettingsRoundTrip()
        {
            var computer = new EComputer(null, "localhost");
            using (var dlg = new SQLArchive(SQLArchive.SQLTYPE.MSSQL, false))
            {
                dlg._Computers.Add(computer);
                dlg.Show();
                Find<ComboBox>(dlg, c => c.Text == "localhost\\SQLEXPRESS").Text = "localhost\\SQLEXPRESS";
                Find<CheckBox>(dlg, c => c.Text == "Windows authentication").Checked = false;
                var boxes = All(dlg).OfType<TextBox>().Where(t => t.Visible && t.Enabled && !t.ReadOnly).ToList();
                boxes.First(t => t.UseSystemPasswordChar).Text = "secret";
                boxes.First(t => !t.UseSystemPasswordChar && t.Text == "").Text = "operator";
                Find<CheckBox>(dlg, c => c.Text == "Real-time table").Checked = true;
                ClickOk(dlg);

                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                var choice = dlg.m_ChoosenSQLServer;
                Assert.NotNull(choice);
                Assert.Same(computer, choice.Parent);
                Assert.Equal("localhost\\SQLEXPRESS", choice.SQLServerName);
                Assert.Equal("OPCExpert", choice.DatabaseName);
                Assert.Equal("History", choice.TableName);
                Assert.True(choice.bRealTimeTable);
                Assert.Equal(CommonInterfaces.ServerCredentials.CredentialType.UsernamePassword, choice.GetCredentials().Type);
                Assert.Equal("secret", choice.GetCredentials().Password);
                Assert.Null(dlg.m_ChoosenMYSQLServer);
                Assert.Contains("User Id=operator;Password=secret;", dlg.SetConnectionString());
                Assert.Equal("History", dlg.ItemSettings.TableName);

                var xs = new XmlSerializer(typeof(SQLArchive));
                var doc = new XDocument();
                using (var w = doc.CreateWriter()) xs.Serialize(w, dlg);
                Assert.DoesNotContain("secret", doc.ToString());
                SQLArchive loaded;
                using (var r = doc.CreateReader()) loaded = (SQLArchive)xs.Deserialize(r);
                using (loaded)
                {
                    Assert.Equal(SQLArchive.SQLTYPE.MSSQL, loaded.sSQLTYPE);
                    Assert.Equal("OPCExpert", loaded.DatabaseName);
                    Assert.Contains("User Id=operator;", loaded.SetConnectionString());
                }
            }
        }

        // CSV archive: the settings the caller sets come back unchanged through the dialog's OK,
        // and a weekly roll-over is stored as the archive reads it (Sunday = 1).
        [Fact]
        public void CsvArchive_SettingsSurviveOkAndWeekStartsSunday()
        {
            using (var dlg = new CSVArchive())
            {
                dlg.CSVFilename = "History3";
                dlg.bExcelFormat = true;
                dlg.sSeperator = ";";
                dlg.CSVCreateTimeFrameLimit = true;
                dlg.CSVhourdayweekmonth = "week";
                dlg.CSVDayoftheWeekChoice = "Wednesday";
                dlg.CSVHour = 6;
                dlg.ItemTimeChoice = TimeChoice.Seconds;
                dlg.CSVAsynchronous = false;
                dlg.Show();
                ClickOk(dlg);

                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                Assert.Equal("History3", dlg.CSVFilename);
                Assert.True(dlg.bExcelFormat);
                Assert.False(dlg.bXMLFormat || dlg.bJSONFormat);
                Assert.Equal(";", dlg.sSeperator);
                Assert.True(dlg.CSVCreateTimeFrameLimit);
                Assert.False(dlg.CSVCreateNewFile || dlg.CSVCreateMaxSizeLimit || dlg.CSVUsingItemFiles);
                Assert.Equal("week", dlg.CSVhourdayweekmonth);
                Assert.True(dlg.CSVDayofWeekChoice);
                Assert.Equal(4, dlg.CSVStartDay);
                Assert.Equal(6, dlg.CSVHour);
                Assert.Equal(TimeChoice.Seconds, dlg.ItemTimeChoice);
                Assert.False(dlg.CSVAsynchronous);
                Assert.Equal(new List<string> { "Timestamp", "Name", "Value", "Quality", "MessageID" }, dlg.HeaderFormatList);
            }
        }

        // Azure IoT Hub: Test with a hub that can't be reached (the hub's client throws) answers with
        // the dialog's own message instead of letting the exception out of the click.
        [Fact]
        public void AzureTest_UnreachableHubSaysItCouldNotConnect()
        {
            using (var dlg = new AddAzureServer(new EComputer(null, "localhost"), true))
            {
                dlg.Show();
                Find<TextBox>(dlg, t => true).Text = "HostName=hub.azure-devices.net;DeviceId=press1;SharedAccessKey=c2VjcmV0";
                string answer = null;
                using (var timer = new Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != dlg && f.Modal);
                        if (box == null) return;
                        answer = string.Join(" ", All(box).Select(c => c.Text));
                        box.Close();
                    };
                    timer.Start();
                    ClickOk(dlg, "Test");
                }
                Assert.Contains("Could not connect to the IoT hub", answer);
            }
        }

        // Command-line snapshot: the report for a host becomes well-formed XML, a later run
        // compared with it lists what differs, and the baseline and HTML files are written.
        [Fact]
        public void Snapshot_TakesComparesAndExports()
        {
            string folder = Path.Combine(Path.GetTempPath(), "snapshot" + Guid.NewGuid().ToString("N"));
            // The client's working folder holds its Settings (the server cache is kept there).
            Directory.CreateDirectory(Path.Combine(folder, "Settings"));
            string old = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                XDocument baseline;
                using (var first = new DisplaySnapShot(new List<string> { "localhost" }, false, false, "", true, true))
                {
                    baseline = XDocument.Load(Path.Combine(folder, DisplaySnapShot.BaselineFileName));
                    Assert.Contains(DisplaySnapShot.Paths(baseline), p => p == "Computer: localhost");
                    Assert.Contains(DisplaySnapShot.Paths(baseline), p => p.StartsWith("Computer: localhost / Reachable: "));
                }
                // An older snapshot with another computer in it.
                var items = baseline.Root.Element("Items").Elements("Item").Last(i => i.Elements("Item").Any());
                items.Add(new XElement("Item", new XAttribute("Title", "Computer: oldhost")));
                string comparefile = Path.Combine(folder, "old.xml");
                baseline.Save(comparefile);

                using (var second = new DisplaySnapShot(new List<string> { "localhost" }, true, true, comparefile, true, false))
                {
                    Assert.Equal(new[] { "Computer: oldhost" }, second.Missing);
                    Assert.Empty(second.Added);
                    Assert.True(File.Exists(second.HtmlFile));
                    string html = File.ReadAllText(second.HtmlFile);
                    Assert.Contains("Computer: localhost", html);
                    Assert.Contains("Missing: Computer: oldhost", html);
                }
            }
            finally
            {
                Environment.CurrentDirectory = old;
                Directory.Delete(folder, true);
            }
        }

        // Write value: an item whose server is not connected is not reported as written.
        [Fact]
        public void WriteValue_ToAServerNotConnected_SaysItFailed()
        {
            var server = new UAServer(new EComputer(null, "localhost"), "opc.tcp://localhost:48999");
            var item = new UAItem(server, new Opc.Ua.ReferenceDescription { NodeId = new Opc.Ua.NodeId("Tank1.Level", 2), DisplayName = "Tank1.Level" });
            item.Properties.DataType = typeof(double);
            using (var dlg = new WriteValue())
            {
                dlg.SetItemInformation(item);
                dlg.Show();
                Find<TextBox>(dlg, t => true).Text = "5";
                ClickOk(dlg, "Write");
                Assert.Contains("not connected", All(dlg).OfType<Label>().Select(l => l.Text).Last(t => t.StartsWith("The write")));
            }
        }

        // Max age: an item with none opens at the configured default and OK returns the age
        // chosen; unticking returns "not set".
        [Fact]
        public void MaxAge_DefaultUnitsAndUnset()
        {
            using (var dlg = new MaxAgeForm(TimeSpan.MaxValue, 600000, false, "Tag1"))
            {
                dlg.Show();
                Assert.Equal("Minutes", Find<ComboBox>(dlg, c => true).SelectedItem);
                Assert.Equal(10m, Find<NumericUpDown>(dlg, n => true).Value);
                Find<CheckBox>(dlg, c => true).Checked = true;
                ClickOk(dlg);
                Assert.True(dlg.Set);
                Assert.Equal(TimeSpan.FromMinutes(10), dlg.ReturnAge);
            }
            using (var dlg = new MaxAgeForm(TimeSpan.FromSeconds(90), 600000, true))
            {
                dlg.Show();
                Assert.Equal("Seconds", Find<ComboBox>(dlg, c => true).SelectedItem);
                Find<CheckBox>(dlg, c => true).Checked = false;
                ClickOk(dlg);
                Assert.False(dlg.Set);
                Assert.Equal(TimeSpan.MaxValue, dlg.ReturnAge);
            }
        }

        // Add Mimic: a tunneled mimic reads its source through the OPC Expert UA server, starting
        // at the source computer; a direct mimic of a UA server reads that server itself.
        [Fact]
        public void AddServer_MimicInstallInformation()
        {
            var local = new EComputer(null, "localhost");
            var source = new EComputer(null, "plc-host");
            var info = TransformServerToMimicServer(new ServerInfo { ProgID = "Vendor.DA.1", Description = "Vendor DA", Type = ServerType.DA }, "plc-host", true);
            using (var dlg = new AddServer(AddServer.WindowType.Mimic, AddServer.ConnectionType.Tunneled, local, source, info, "Vendor.DA.1", "opc.tcp://localhost:62548/OpcExpert"))
            {
                dlg.Show();
                ClickOk(dlg);
                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                Assert.Equal(local.BrowsePath, dlg.DestinationComputer);
                Assert.Equal(info.ProgID, dlg.ServerInfo.ProgID);
                Assert.Equal(ServerConnectionType.MimicDA, dlg.Addtype);
                Assert.Equal(source.BrowsePath, dlg.InstallInformation.StartID);
                Assert.Equal("ns=2;s=Vendor.DA.1", dlg.InstallInformation.ItemPreID);
                Assert.Equal("opc.tcp://localhost:62548/OpcExpert", dlg.InstallInformation.UAServerUrl);
            }
            using (var dlg = new AddServer(AddServer.WindowType.EditMimic, AddServer.ConnectionType.Direct, local, source, info, "opc.tcp://plc-host:4840", "opc.tcp://localhost:62548/OpcExpert"))
            {
                dlg.Show();
                ClickOk(dlg);
                Assert.Equal("", dlg.InstallInformation.StartID);
                Assert.Equal("", dlg.InstallInformation.ItemPreID);
                Assert.Equal("opc.tcp://plc-host:4840", dlg.InstallInformation.UAServerUrl);
                Assert.Equal("opc.tcp://plc-host:4840", dlg.DataSourceProgIDorPath);
            }
        }

        // Edit Modbus Item: a register read as Int widened to a range becomes one item per
        // register pair in place of the item edited.
        [Fact]
        public void ModbusItemEdit_IntRangeReplacesTheItemWithAnItemPerRegisterPair()
        {
            var server = new ModbusMasterServer(new EComputer(null, "localhost"), "Modbus Master");
            var item = new ModbusMasterItem(server, 10, "Holding Registers", "10.0.0.5:502 Holding Registers 10");
            server.Items.Add(item.BrowsePath, item);
            using (var dlg = new OPCExpert.Modals.AddModbusMasterItem(item))
            {
                dlg.Show();
                Find<ComboBox>(dlg, c => c.Items.Contains("Int")).SelectedItem = "Int";
                Find<NumericUpDown>(dlg, n => n.Name == "nud_StartAddress").Value = 10;
                Find<NumericUpDown>(dlg, n => n.Name == "nud_EndAddress").Value = 13;
                ClickOk(dlg, "&OK");

                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                Assert.Equal(new[] { "10.0.0.5:502 Holding Registers 10-11", "10.0.0.5:502 Holding Registers 12-13" },
                    server.Items.Keys.OrderBy(k => k).ToArray());
            }
        }

        // Import a custom file: the columns are matched by their names, quoted fields keep their
        // delimiters, rows without an item id are skipped, and one server stands for every row.
        [Fact]
        public void CustomFile_RowsBecomeSaveFileRecords()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "Tag;Description;Host", "Line1.Speed;\"Speed; m/s\";plc1", ";empty;plc1", "Line1.Temp;Temp;plc2" });
            try
            {
                using (var dlg = new CustomControl())
                {
                    dlg.Show();
                    var boxes = All(dlg).OfType<TextBox>().ToList();
                    boxes[0].Text = file;
                    boxes[1].Text = ";";
                    boxes.First(t => t.Text == "").Text = "Vendor.DA.1";
                    ClickOk(dlg, "Read");
                    ClickOk(dlg, "Import");
                    Assert.Equal(DialogResult.OK, dlg.DialogResult);
                    Assert.Equal(2, dlg._recordsfound.Count);
                    var first = dlg._recordsfound[0];
                    Assert.Equal("Line1.Speed", first.SourceItemID);
                    Assert.Equal("Speed; m/s", first.SourceItemName);
                    Assert.Equal("plc1", first.SourceComputer);
                    Assert.Equal("Vendor.DA.1", first.SourceProgID);
                    Assert.Equal("plc2", dlg._recordsfound[1].SourceComputer);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        // Add Modbus Master: a range of holding registers read as Int becomes one item per
        // register pair, all of them in the pack's branch of the server the main window makes.
        [Fact]
        public void ModbusMaster_IntRangeGivesAnItemPerRegisterPair()
        {
            using (var dlg = new OPCExpert.Modals.AddModbusMasterServer(new List<string>(), System.Net.IPAddress.Loopback))
            {
                dlg.Show();
                Find<ComboBox>(dlg, c => c.Items.Contains("Int")).SelectedItem = "Int";
                Find<NumericUpDown>(dlg, n => n.Name == "nud_StartAddress").Value = 10;
                Find<NumericUpDown>(dlg, n => n.Name == "nud_EndAddress").Value = 15;
                ClickOk(dlg, "&Add");

                var server = new ModbusMasterServer(new EComputer(null, "localhost"), "Modbus Master");
                dlg.PopulateModbusMasterServer(ref server);
                var branch = server.Branches.Values.Single(b => b.UserFriendlyName == "Holding Register");
                Assert.Equal(new[] { "127.0.0.1:502 Holding Registers 10-11", "127.0.0.1:502 Holding Registers 12-13", "127.0.0.1:502 Holding Registers 14-15" },
                    branch.Items.Keys.OrderBy(k => k).ToArray());
            }
        }

        // CSV Editor: a semicolon file opened and saved again keeps its semicolons.
        [Fact]
        public void CsvEditor_SavesWithTheDelimiterItOpened()
        {
            string input = Path.GetTempFileName(), output = Path.GetTempFileName();
            File.WriteAllText(input, "Name;Value\r\nTank;1\r\n");
            try
            {
                using (var editor = new OPCExpert.Modals.CsvEditorDialog())
                {
                    editor.Show();
                    var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                    var open = (System.Threading.Tasks.Task)editor.GetType().GetMethod("Open", flags, null, new[] { typeof(string) }, null).Invoke(editor, new object[] { input });
                    while (!open.IsCompleted) Application.DoEvents();
                    editor.GetType().GetMethod("Save", flags, null, new[] { typeof(string) }, null).Invoke(editor, new object[] { output });
                }
                Assert.StartsWith("Name;Value", File.ReadAllText(output));
            }
            finally
            {
                File.Delete(input);
                File.Delete(output);
            }
        }

        // Translate Config Files on a UA server's configuration from another computer: its base
        // address becomes localhost and keeps its port and path.
        [Fact]
        public void TranslateConfigFile_BaseAddressKeepsItsPortAndPath()
        {
            string dir = Path.Combine(Path.GetTempPath(), "translate-" + Guid.NewGuid().ToString("N"));
            try
            {
                var creator = new Expert_Server_Configuration.UAServerCreator("OPC Expert Simulation Server", "opc.tcp://OLDPC:62598/Simulation", dir, Expert_Server_Configuration.UAServerCreator.ServerType.Custom);
                Assert.True(creator.Install());
                using (var dlg = new OPCExpert.Modals.TranslateRemoteConfigFiles())
                    Assert.True((bool)dlg.GetType().GetMethod("UpdateXMLFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(dlg, new object[] { creator.ConfigurationPath }));
                var saved = Opc.Ua.ApplicationConfiguration.LoadWithNoValidation(new FileInfo(creator.ConfigurationPath), typeof(Opc.Ua.ApplicationConfiguration));
                Assert.Equal("opc.tcp://localhost:62598/Simulation", saved.ServerConfiguration.BaseAddresses.Single());
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        // Authentication Manager, Certificates tab: a certificate file imported (the file dialog
        // answered) goes into the server's trusted store, as its row says.
        [Fact]
        public void AuthenticationManager_ImportTrustsTheCertificate()
        {
            string dir = Path.Combine(Path.GetTempPath(), "import-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var cert = Opc.Ua.CertificateFactory.CreateCertificate("urn:peer", "Peer", "CN=Peer", null, 2048, 12);
            string file = Path.Combine(dir, "Peer.der");
            File.WriteAllBytes(file, cert.RawData);
            var trusted = new Opc.Ua.CertificateTrustList { StorePath = Path.Combine(dir, "trusted") };
            var creator = new Expert_Server_Configuration.UAServerCreator("Peer Server", "opc.tcp://localhost:62599/Peer", dir, Expert_Server_Configuration.UAServerCreator.ServerType.Custom);
            creator.ApplicationConfiguration = new Opc.Ua.ApplicationConfiguration { SecurityConfiguration = new Opc.Ua.SecurityConfiguration { TrustedPeerCertificates = trusted, RejectedCertificateStore = new Opc.Ua.CertificateStoreIdentifier { StorePath = Path.Combine(dir, "rejected") } } };
            var manager = new Expert_Server_Configuration.UAServerManager(creator);
            Type dialogForm = typeof(CommonDialog).GetNestedType("DialogForm", System.Reflection.BindingFlags.NonPublic);
            EventHandler user = (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && dialogForm.IsInstanceOfType(f));
                if (dialog == null) return;
                var owner = (FileDialog)dialogForm.GetField("owner", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dialog);
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner)).Text = file;
                ((Button)typeof(FileDialog).GetField("openSaveButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner)).PerformClick();
            };
            using (var dlg = new OPCExpert.Modals.AuthenticationManagerDialog(manager.Server, manager, manager.Server, Path.Combine(dir, "Users.xml")))
            {
                dlg.Show();
                Find<TabControl>(dlg, t => true).SelectedTab = Find<TabPage>(dlg, t => t.Name == "tab_certificates");
                Application.Idle += user;
                ClickOk(dlg, "&Import");
                Application.Idle -= user;
                Assert.Contains(Find<ListView>(dlg, l => true).Items.Cast<ListViewItem>(), i => i.SubItems[1].Text == "Trusted");
            }
            using (var store = trusted.OpenStore())
                Assert.Single(store.FindByThumbprint(cert.Thumbprint).Result);
            Directory.Delete(dir, true);
        }
    }
}
