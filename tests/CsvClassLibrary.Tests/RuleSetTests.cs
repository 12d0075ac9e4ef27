using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using CsvClassLibrary;
using CsvClassLibrary.Rules;
using Xunit;

public class RuleSetTests
{
    private static string WriteCsv(string text)
    {
        string dir = Path.Combine(Path.GetTempPath(), "csvrules_" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, "tanks.csv");
        File.WriteAllText(path, text);
        return path;
    }

    // The rule set goes through its XML form, as the servers store it (ActiveRules.xml).
    private static List<Rule> RoundTrip(List<Rule> rules)
    {
        var serializer = new XmlSerializer(typeof(List<Rule>));
        var writer = new StringWriter();
        serializer.Serialize(writer, rules);
        return (List<Rule>)serializer.Deserialize(new StringReader(writer.ToString()));
    }

    [Fact]
    public void RuleSetTurnsCsvFileIntoRows()
    {
        string path = WriteCsv("name;value\nTank1;10\nTank2;20\nPump;30\nTOTAL;60\n");
        var rules = RoundTrip(new List<Rule>
        {
            new OpenSourceRule(path),
            new SetDelimiterRule(";"),
            new SetHeaderRowRule(1),
            new FilterDataRule(Axis.Row, new Range { From = 1, To = 0 }, true, true),
            new SearchAndReplaceRule(Axis.Column, new Range { From = 1, To = 1 }, "Tank2", "T-2", true),
            new LineNumberColumnRule(Axis.Column),
        });

        List<List<string>> rows = CsvRuleManager.ApplyRuleCollection(rules);

        Assert.Equal(new[] { "", "name", "value" }, rows[0]);
        Assert.Equal(4, rows.Count);
        Assert.Equal(new[] { "1", "Tank1", "10" }, rows[1]);
        Assert.Equal(new[] { "2", "T-2", "20" }, rows[2]);
        Assert.Equal(new[] { "3", "Pump", "30" }, rows[3]);
    }

    [Fact]
    public void ColumnSearchAndReplaceKeepsTheHeaderWhenARowIsShort()
    {
        string path = WriteCsv("name,value\nTank1,10\nTank2\n");
        var rules = new List<Rule> { new OpenSourceRule(path), new SetDelimiterRule(","), new SetHeaderRowRule(1), new SearchAndReplaceRule(Axis.Column, new Range { From = 1, To = 2 }, "Tank2", "T-2", true) };

        List<List<string>> rows = CsvRuleManager.ApplyRuleCollection(rules);

        Assert.Equal(3, rows.Count);
        Assert.Equal(new[] { "name", "value" }, rows[0]);
        Assert.Equal(new[] { "Tank1", "10" }, rows[1]);
        Assert.Equal("T-2", rows[2][0]);
    }

    [Fact]
    public void NewestMatchingFileOfFolderIsOpened()
    {
        string path = WriteCsv("a,b\n1,2\n");
        string dir = Path.GetDirectoryName(path);
        File.WriteAllText(Path.Combine(dir, "other.txt"), "x\n");
        var open = new OpenSourceRule(dir, true, OpenSourceRule.FilterType.StartsWith) { FilterString = "tan", Extension = ".csv" };

        var rows = CsvRuleManager.ApplyRuleCollection(open, new List<Rule> { new SetDelimiterRule(","), new SetHeaderRowRule(1) });

        Assert.Equal(new[] { "a", "b" }, rows[0]);
        Assert.Equal(new[] { "1", "2" }, rows[1]);
    }

    [Fact]
    public void ExcelFormatTakesTimestampFromItsColumn()
    {
        string path = WriteCsv("Time,TagA,TagB\n2024-01-02 03:04:05,1.5,7\n,9,9\n");
        var excel = new SetExcelFormatRule { TimeType = SetExcelFormatRule.Timestamp.Column, Range = new Range { From = 1, To = 1 } };

        var rows = CsvRuleManager.ApplyRuleCollection(new OpenSourceRule(path), new List<Rule> { new SetDelimiterRule(","), new SetHeaderRowRule(1), excel });

        Assert.Equal(new[] { AttributeTypes.Timestamp, AttributeTypes.Name, AttributeTypes.Value }, rows[0]);
        Assert.Equal(3, rows.Count);
        Assert.Equal(new[] { "2024-01-02 03:04:05", "TagA", "1.5" }, rows[1]);
        Assert.Equal(new[] { "2024-01-02 03:04:05", "TagB", "7" }, rows[2]);
    }
}
