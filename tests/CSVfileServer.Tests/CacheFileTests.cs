using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

// The command-line back end: a column-map .config plus a CSV give SimulationCache.xml, merged
// with a reference XML when one is named.
public class CacheFileTests
{
    static readonly Assembly Tool = Assembly.Load("CSVfileServer");

    static object Call(string type, string method, params object[] args)
    {
        var types = args.Select(a => a.GetType()).ToArray();
        return Tool.GetType("CSVfileServer." + type).GetMethod(method, BindingFlags.Public | BindingFlags.Static, null, types, null).Invoke(null, args);
    }

    // A config made the way the tool writes one: rows 2-3 of the file, ';' delimiter, four columns.
    static string Setup(string dir, int description = 1)
    {
        File.WriteAllText(Path.Combine(dir, "plant.csv"), "Tag;Text;Type;Reading\nTank1;tank one;INT;5\nTank2;tank two;DOUBLE;2.5\nEND;;;\n");
        object reader = Activator.CreateInstance(Tool.GetType("CSVfileServer.CsvFileReader"), Path.Combine(dir, "plant.csv"));
        reader.GetType().GetProperty("Delimiter").SetValue(reader, ";");
        reader.GetType().GetMethod("SetStartPosition").Invoke(reader, new object[] { 2 });
        reader.GetType().GetMethod("SetEndPosition").Invoke(reader, new object[] { 3 });
        var columns = new Dictionary<string, int> { { "ItemID", 0 }, { "Description", description }, { "DataType", 2 }, { "Value", 3 } };
        string config = Path.Combine(dir, "plant.config");
        Call("ConfigurationManager", "WriteConfigFile", config, reader, columns);
        return config;
    }

    static string NewDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "csvfs_" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        Environment.CurrentDirectory = dir;
        return dir;
    }

    [Fact]
    public void ConfigAndInputGiveSimulationCache()
    {
        string dir = NewDir();
        string config = Setup(dir);
        string output = Path.Combine(dir, "cache.xml");

        Call("CacheFileServer", "ProcessOutput", (object)new[] { "ConfigFile:" + config, "InputFile:" + Path.Combine(dir, "plant.csv"), "OutputFile:" + output });

        XElement root = XDocument.Load(output).Root;
        Assert.Equal("SimulationDevice", root.Name.LocalName);
        var items = root.Elements("Item").ToList();
        Assert.Equal(new[] { "Tank1", "Tank2" }, items.Select(i => (string)i.Attribute("ItemID")));
        Assert.Equal("System.Int32", (string)items[0].Attribute("DataType"));
        Assert.Equal("2.5", (string)items[1].Attribute("Value"));
        Assert.Equal("tank two", (string)items[1].Attribute("Description"));
    }

    // A column left unmapped (-1) stays empty in every row instead of ending the file after its header.
    [Fact]
    public void UnmappedColumnKeepsTheRows()
    {
        string dir = NewDir();
        string config = Setup(dir, -1);
        string output = Path.Combine(dir, "cache.xml");

        Call("CacheFileServer", "ProcessOutput", (object)new[] { "ConfigFile:" + config, "InputFile:" + Path.Combine(dir, "plant.csv"), "OutputFile:" + output });

        var items = XDocument.Load(output).Root.Elements("Item").ToList();
        Assert.Equal(new[] { "Tank1", "Tank2" }, items.Select(i => (string)i.Attribute("ItemID")));
        Assert.Equal("2.5", (string)items[1].Attribute("Value"));
    }

    [Fact]
    public void ReferenceItemsJoinGeneratedOnesWhichWin()
    {
        string dir = NewDir();
        string config = Setup(dir);
        string reference = Path.Combine(dir, "reference.xml");
        File.WriteAllText(reference, "<SimulationDevice Name=\"SimulationDevice\"><Item ItemID=\"Tank1\" Name=\"Tank1\" Value=\"old\" /><Item ItemID=\"Pump\" Name=\"Pump\" Value=\"1\" /></SimulationDevice>");
        string output = Path.Combine(dir, "merged.xml");

        Call("CacheFileServer", "ProcessOutput", (object)new[] { "ReferenceFile:" + reference, "ConfigFile:" + config, "InputFile:" + Path.Combine(dir, "plant.csv"), "OutputFile:" + output });

        var items = XDocument.Load(output).Root.Elements("Item").ToList();
        Assert.Equal(new[] { "Tank1", "Tank2", "Pump" }, items.Select(i => (string)i.Attribute("ItemID")));
        Assert.Equal("5", (string)items[0].Attribute("Value"));
    }

    // A .config holding any type but the Configuration the tool writes is refused before it is built.
    [Fact]
    public void ConfigOfAnotherTypeIsRefused()
    {
        string config = Path.Combine(NewDir(), "other.config");
        using (var stream = File.Create(config))
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new Version(1, 2));

        var e = Assert.Throws<TargetInvocationException>(() => Call("ConfigurationManager", "GenerateCacheFile", config));
        Assert.IsType<System.Runtime.Serialization.SerializationException>(e.InnerException);
    }
}
