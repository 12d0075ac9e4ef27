using System;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using ConfigurationClasses;
using Expert_Service;
using Microsoft.CSharp;
using Xunit;

public class ExpertServiceTests
{
    static readonly string ConfigPath = typeof(ExpertService).Assembly.Location + ".config";

    // A stand-in client named like the one the service watches ("OPC Expert"): it appends its pid and
    // arguments to a file and waits. Under Mono a managed program is listed as "mono-sgen", so it is
    // bundled into a native executable of that name.
    static string BuildClient(string dir, string log)
    {
        string exe = Path.Combine(dir, "OPC Expert.exe");
        var source = "class P { static void Main(string[] a) { System.IO.File.AppendAllText(@\"" + log + "\", " +
            "System.Diagnostics.Process.GetCurrentProcess().Id + \"|\" + string.Join(\"|\", a) + \"\\n\"); System.Threading.Thread.Sleep(30000); } }";
        var result = new CSharpCodeProvider().CompileAssemblyFromSource(
            new CompilerParameters(new[] { "System.dll" }) { GenerateExecutable = true, OutputAssembly = exe }, source);
        Assert.Empty(result.Errors);
        string native = Path.Combine(dir, "OPC Expert");
        var bundle = Process.Start(new ProcessStartInfo("mkbundle", "--simple -o \"" + native + "\" \"" + exe +
            "\" --config /etc/mono/config --machine-config /etc/mono/4.5/machine.config") { UseShellExecute = false });
        bundle.WaitForExit();
        Assert.True(File.Exists(native));
        return native;
    }

    static string[] WaitForLines(string log, int count, int seconds)
    {
        for (int i = 0; i < seconds * 10; i++, Thread.Sleep(100))
            if (File.Exists(log) && File.ReadAllLines(log).Length >= count) break;
        return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
    }

    static void Start(ExpertService service, string[] args) =>
        typeof(ExpertService).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { args });

    // Written in place, as an editor saves it, so the service's watcher sees a LastWrite change.
    static void SetSection(string attributes)
    {
        string text = File.ReadAllText(ConfigPath);
        File.WriteAllText(ConfigPath, Regex.Replace(text, "<ServiceConfiguration [^>]*/>", "<ServiceConfiguration " + attributes + " />"));
    }

    static void SetRestartTime(int seconds)
    {
        string text = File.ReadAllText(ConfigPath);
        File.WriteAllText(ConfigPath, Regex.Replace(text, "RestartTime=\"\\d+\"", "RestartTime=\"" + seconds + "\""));
    }

    [Fact]
    public void ServiceStartsClientWithSaveFileAndRestartsItAfterTheReloadedRestartTime()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ExpertServiceTest" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(dir);
        string log = Path.Combine(dir, "client.log"), save = Path.Combine(dir, "my save.oxp");
        File.WriteAllText(save, "");
        string client = BuildClient(dir, log);

        // The section as the installer (/ExpertPath= /SaveFile= /RestartTime=) leaves it; Mono's installutil
        // passes no parameters, so on Linux it is written by hand.
        SetSection("ExpertPath=\"" + client + "\" SaveFile=\"" + save + "\" RestartExpert=\"true\" RestartTime=\"60\"");

        Start(new ExpertService(null), new string[0]);
        string[] lines = WaitForLines(log, 1, 10);
        Assert.Single(lines);
        Assert.Equal("-service|" + save, lines[0].Substring(lines[0].IndexOf('|') + 1));

        // A new restart time written to the .config is picked up while the service runs.
        SetRestartTime(1);
        Thread.Sleep(1000);
        Process.GetProcessById(int.Parse(lines[0].Split('|')[0])).Kill();
        lines = WaitForLines(log, 2, 8);
        Assert.Equal(2, lines.Length);
        Assert.Equal("-service|" + save, lines[1].Substring(lines[1].IndexOf('|') + 1));

        SetRestartTime(3600);
        Thread.Sleep(1000);
        Process.GetProcessById(int.Parse(lines[1].Split('|')[0])).Kill();
        Directory.Delete(dir, true);
    }

    [Fact]
    public void StartParametersAreWrittenToTheConfiguration()
    {
        Start(new ExpertService(null), new[] { "/nonexistent/OPC Expert", "/nonexistent/save.oxp", "7" });

        var config = ConfigurationManager.OpenExeConfiguration(typeof(ExpertService).Assembly.Location);
        var section = (ServiceConfiguration)config.GetSection("ServiceConfiguration");
        Assert.Equal("/nonexistent/OPC Expert", section.ExpertPath);
        Assert.Equal("/nonexistent/save.oxp", section.SaveFile);
        Assert.Equal(7, section.RestartTime);
    }
}
