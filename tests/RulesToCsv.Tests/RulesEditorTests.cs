using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using CsvClassLibrary;
using CsvClassLibrary.Rules;
using CSVfileServer;
using Xunit;

// The rules editor as the program runs it: a data file given on the command line, rules added,
// edited and reordered, saved as the active configuration, and the simulation preview.
public class RulesEditorTests
{
    static string NewCsv()
    {
        string dir = Path.Combine(Path.GetTempPath(), "rules_" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, "plant.csv");
        File.WriteAllText(path, "Tag;Text;Value;Area\nT1;first;1;North\nT2;second;2;South\nT3;third;3;North\n");
        return path;
    }

    static object Call(object form, string method, params object[] args)
    {
        return form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(form, args);
    }

    static T Field<T>(object form, string name)
    {
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    static CsvFileServerForm Open(string path)
    {
        var form = new CsvFileServerForm(new[] { path });
        form.Show();
        Application.DoEvents();
        return form;
    }

    // Opened CSV plus delimiter, header row and column rules: the view shows the shaped table.
    static CsvFileServerForm OpenShaped(string csv)
    {
        var form = Open(csv);
        Call(form, "AddNewRule", new SetDelimiterRule(";"));
        Call(form, "AddNewRule", new SetHeaderRowRule(1));
        Call(form, "AddNewRule", new SetColumnRule(new CsvClassLibrary.Range { From = 0, To = 0 }, "ItemID"));
        Call(form, "AddNewRule", new SetColumnRule(new CsvClassLibrary.Range { From = 3, To = 3 }, "Path"));
        return form;
    }

    static ListView View(Form form) => (ListView)form.Controls.Find("dataListView", true).Single();

    [Fact]
    public void CsvArgumentOpensAndRulesShapeThePreview()
    {
        using (var form = OpenShaped(NewCsv()))
        {
            ListView view = View(form);
            Assert.Equal(new[] { "", "ItemID", "Text", "Value", "Path" }, view.Columns.Cast<ColumnHeader>().Select(c => c.Text));
            Assert.Equal(3, view.Items.Count);
            Assert.Equal("T2", view.Items[1].SubItems[1].Text);
        }
    }

    [Fact]
    public void SavedConfigBecomesActiveWithItsReferenceXmlAndReopens()
    {
        string csv = NewCsv();
        string config = Path.Combine(Path.GetDirectoryName(csv), "plant.config");
        using (var form = OpenShaped(csv))
        {
            form.GetType().GetField("SavedPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, config);
            Call(form, "Save");
        }

        CsvConfiguration active = CsvConfigurationManager.ReadConfigFile(CsvConfigurationManager.ActiveConfigurationPath());
        Assert.Equal(5, active.Rules.Count);
        XElement root = XDocument.Load(active.ReferenceFile).Root;
        XElement north = root.Elements("Branch").Single(b => (string)b.Attribute("Name") == "North");
        Assert.Equal(new[] { "T1", "T3" }, north.Elements("Item").Select(i => (string)i.Attribute("ItemID")));
        Assert.Equal("2", (string)root.Descendants("Item").Single(i => (string)i.Attribute("ItemID") == "T2").Attribute("Value"));

        using (var reopened = Open(config))
        {
            ListBox rules = (ListBox)reopened.Controls.Find("listBoxRules", true).Single();
            Assert.Equal(new[] { "OpenSourceRule", "SetDelimiterRule", "SetHeaderRowRule", "SetColumnRule", "SetColumnRule" },
                rules.Items.Cast<Rule>().Select(r => r.Type));
        }
    }

    // Drives the rule dialog: sets the Search field, then presses OK or Cancel.
    static void AnswerRuleDialog(string text, bool ok)
    {
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            var dialog = Application.OpenForms.OfType<RuleDialog>().FirstOrDefault();
            if (dialog == null) return;
            timer.Stop();
            dialog.Controls.Find("Search", true).Single().Text = text;
            ((Button)(ok ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
        };
        timer.Start();
    }

    [Fact]
    public void EditedRuleChangesThePreviewAndCancelLeavesIt()
    {
        using (var form = OpenShaped(NewCsv()))
        {
            var rules = Field<List<Rule>>(form, "_rules");
            Call(form, "AddNewRule", new SearchAndReplaceRule(Axis.Column, new CsvClassLibrary.Range { From = 2, To = 2 }, "first", "one", true));

            AnswerRuleDialog("second", true);
            Call(form, "EditRule", rules.Last());
            Assert.Equal("second", ((SearchAndReplaceRule)Field<List<Rule>>(form, "_rules").Last()).Search);

            AnswerRuleDialog("third", false);
            Call(form, "EditRule", Field<List<Rule>>(form, "_rules").Last());
            Assert.Equal("second", ((SearchAndReplaceRule)Field<List<Rule>>(form, "_rules").Last()).Search);

            ListBox box = (ListBox)form.Controls.Find("listBoxRules", true).Single();
            box.SelectedIndex = box.Items.Count - 1;
            Application.DoEvents();
            Assert.Equal("one", View(form).Items[1].SubItems[2].Text);
        }
    }

    [Fact]
    public void MovingARuleReordersTheRuleSet()
    {
        using (var form = OpenShaped(NewCsv()))
        {
            Call(form, "MoveUpRule", 2);
            Assert.Equal(new[] { "OpenSourceRule", "SetHeaderRowRule", "SetDelimiterRule", "SetColumnRule", "SetColumnRule" },
                Field<List<Rule>>(form, "_rules").Select(r => r.Type));
            Call(form, "MoveDownRule", 4);
            Assert.Equal("SetColumnRule", Field<List<Rule>>(form, "_rules").Last().Type);
        }
    }

    [Fact]
    public void MoveButtonsAreDisabledOnceTheLastRuleIsDeleted()
    {
        using (var form = Open(NewCsv()))
        {
            ListBox box = (ListBox)form.Controls.Find("listBoxRules", true).Single();
            while (box.Items.Count > 0) Call(form, "RemoveRule", box.Items[0]);
            Assert.False(form.Controls.Find("btnMoveUp", true).Single().Enabled);
            Assert.False(form.Controls.Find("btnMoveDown", true).Single().Enabled);
        }
    }

    [Fact]
    public void TreeViewShowsBranchesAndItems()
    {
        using (var form = OpenShaped(NewCsv()))
        {
            form.GetType().GetMethod("openTreeViewToolStripMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            Form preview = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Simulation");
            TreeView tree = preview.Controls.OfType<TreeView>().Single();
            TreeNode root = tree.Nodes[0];
            Assert.Equal(new[] { "North", "South" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "T1", "T3" }, root.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            preview.Dispose();
        }
    }
}
