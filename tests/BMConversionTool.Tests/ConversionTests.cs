using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BMConversionTool.Tests
{
    public class ConversionTests
    {
        const string PowerToolCsv =
@"[OPC I/O Driver Configuration,Version 7.x]
!Channel,Description,Enabled,Server ProgID,Machine,IP Address,Redundancy,Backup Machine,Backup IP Address,
OPC1,Line one PLC,True,Kepware.KEPServerEX.V6,Local Machine,,None,,,
OPC2,Packaging,False,Matrikon.OPC.Simulation.1,Remote,plc-pack.local,CacheFlow,plc-pack-b.local,,
@Channel,Group Name,Description,Enabled,Deadband,Mode,Update Rate,Poll Time,Local Time,Last Poll,Last Eval
OPC1,Fast,Fast scan,True,0.5,Asynchronous,00:00:01.000,00:00:02.000,00:00:00.500,,
OPC2,Slow,Slow scan,True,1,Polled,00:00:05.000,00:01:00.000,00:00:10.000,,
#Device,Name,Description,Enabled,ItemID,Access Path,Update Rate,Deadband,Quality,Timestamp,Value
Fast,FIC101,""Flow, line 1"",True,Channel1.Dev1.FIC101,,1000,0,Good,,1
Slow,TT200,Temp 200,True,Sim.Random.Real4,,5000,0,Good,,2
";

        const string DatabaseCsv =
@"[NodeName : SCADA1, Database : PDB]
! iFIX database export
[BLOCK TYPE,TAG,DESCRIPTION,I/O DEVICE,I/O ADDRESS]
AI,FIC101,Flow line 1,OPC,OPC1;Fast;Channel1.Dev1.FIC101;No Access Path
TX,MSG1,Operator message,OPC,OPC1;Fast;Channel1.Dev1.MSG1
AI,TT200,Temp 200,OPC,OPC2;Slow;Sim.Random.Real4;
AI,TT201,Temp 201,OPC,OPC2;Slow;Sim.Random.Real4;
DI,PUMP1,Pump 1 running,SIM,SIM1:5
AI,FIC101,Flow again,OPC,OPC1;Fast;Channel1.Dev1.FIC101
";

        /// <summary>Fills steps 2, 4 and 5 of the main window, presses Convert and answers every message box with its last button (OK, or No to opening the log).</summary>
        static string Convert(string dir, bool usePowerTool)
        {
            File.WriteAllText(Path.Combine(dir, "powertool.csv"), PowerToolCsv);
            File.WriteAllText(Path.Combine(dir, "ifixdb.csv"), DatabaseCsv);
            string output = Path.Combine(dir, "bridgemaster.csv");
            using (var form = new global::BMConversionTool.BMConversionTool())
            {
                form.Show();
                Control Find(string name) => form.Controls.Find(name, true).Single();
                ((CheckBox)Find("CheckBoxUsePowerTool")).Checked = usePowerTool;
                Find("TextBoxOPCCSV").Text = Path.Combine(dir, "powertool.csv");
                Find("TextBoxIFIXCSV").Text = Path.Combine(dir, "ifixdb.csv");
                Find("TextBoxBMFile").Text = output;
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                        box.Controls.OfType<Button>().OrderBy(b => b.Left).Last().PerformClick();
                };
                timer.Start();
                ((Button)Find("ButtonConvert")).PerformClick();
                timer.Stop();
            }
            return output;
        }

        [Fact]
        public void ConvertsPowerToolAndDatabaseExportsIntoBridgeMasterCsv()
        {
            string dir = Path.Combine(Path.GetTempPath(), "bmconv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string output = Convert(dir, true);

            string csv = File.ReadAllText(output);
            Assert.Contains("CONNECTOR,OPC1,\"Line one PLC\",1,1,1,0,0,localHost,Intellution.OPCiFIX.1,localHost,Intellution.OPCiFIX.1,5000,localHost,Kepware.KEPServerEX.V6,localHost,Kepware.KEPServerEX.V6,5000", csv);
            Assert.Contains(",plc-pack.local,Matrikon.OPC.Simulation.1,plc-pack-b.local,", csv);
            Assert.Contains("GROUPMAP,Fast,\"Fast scan\",1,1,0.500000,500,", csv);            // asynchronous: local update time
            Assert.Contains("GROUPMAP,Slow,\"Slow scan\",1,1,1.000000,60000,", csv);          // polled: poll time
            Assert.Contains("TAGMAP,FIC101,\"Flow line 1\",\"SCADA1.FIC101.F_CV\",\"\",0,0.000000,\"Channel1.Dev1.FIC101\"", csv);
            Assert.Contains("TAGMAP,MSG1,\"Operator message\",\"SCADA1.MSG1.A_CV\"", csv);
            Assert.Contains("TAGMAP,TT201,\"Temp 201\",\"SCADA1.TT201.F_CV\",\"\",0,0.000000,\"Sim.Random.Real4\"", csv);
            Assert.DoesNotContain("PUMP1", csv);                                                // SIM blocks are not ticked
            Assert.Equal(2, csv.Split('\n').Count(l => l.StartsWith("BEGIN_CONNECTOR")));

            string log = File.ReadAllText(Path.Combine(dir, "bridgemaster.log"));
            Assert.Contains("Finished Import iFIX OPC Power Tool Database...success", log);
            Assert.Contains("Warning>iFIX Tag=<TT201> links to duplicate ItemID", log);
            Assert.Contains("Error>Duplicate existing Tag found, skipping Block FIC101 at Line #9", log);
            Assert.Contains("Successfully exported BridgeMaster CSV File", log);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WithoutThePowerToolConnectorsAndGroupsGetDefaults()
        {
            string dir = Path.Combine(Path.GetTempPath(), "bmconv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string output = Convert(dir, false);

            string csv = File.ReadAllText(output);
            Assert.Contains("CONNECTOR,OPC1,\"\",1,", csv);
            Assert.Contains("GROUPMAP,Fast,\"\",1,1,0.000000,3000,", csv);
            Assert.Contains("Skipped Import iFIX OPC Power Tool Database...", File.ReadAllText(Path.Combine(dir, "bridgemaster.log")));
            Directory.Delete(dir, true);
        }

        /// <summary>On a machine whose decimal mark is a comma, deadbands are still written with a point, so the record keeps its fields.</summary>
        [Fact]
        public void DeadbandsKeepAPointOnACommaDecimalMachine()
        {
            string dir = Path.Combine(Path.GetTempPath(), "bmconv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                string csv = File.ReadAllText(Convert(dir, false));
                Assert.Contains("GROUPMAP,Fast,\"\",1,1,0.000000,3000,", csv);
                Assert.Contains("TAGMAP,FIC101,\"Flow line 1\",\"SCADA1.FIC101.F_CV\",\"\",0,0.000000,\"Channel1.Dev1.FIC101\"", csv);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Directory.Delete(dir, true);
        }
    }
}
