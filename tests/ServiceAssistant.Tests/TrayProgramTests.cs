using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LiteInterfaces.WCF;
using Xunit;

/// <summary>
/// Runs the tray program's exe (its own Main, on an STA thread as Windows starts it) in a
/// separate application domain, so it is the entry assembly there, and looks at what it set up
/// through callbacks that run inside that domain.
/// </summary>
public class TrayProgramFixture : IDisposable
{
    public AppDomain Domain { get; }
    public string Exe { get; } = Path.Combine(AppContext.BaseDirectory, "OPC Expert System Tray.exe");

    public TrayProgramFixture()
    {
        Domain = AppDomain.CreateDomain("tray", null, new AppDomainSetup { ApplicationBase = AppContext.BaseDirectory, ConfigurationFile = Exe + ".config" });
        var thread = new Thread(() => Domain.ExecuteAssembly(Exe)) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // Main ends its start-up with the WCF server, then runs the message loop.
        var end = DateTime.Now.AddSeconds(60);
        do
        {
            Thread.Sleep(250);
            Domain.DoCallBack(InTray.CheckStarted);
        }
        while (!(bool)Domain.GetData("started") && DateTime.Now < end);
    }

    public void Dispose()
    {
        Domain.DoCallBack(InTray.CloseWcf);
    }
}

/// <summary>Callbacks that run inside the tray program's domain.</summary>
public static class InTray
{
    private static Type Program => Assembly.Load("OPC Expert System Tray").GetType("OPC_Expert_Service_Assistant.Program");

    private static T Get<T>(string name)
    {
        const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        return (T)(Program.GetProperty(name, flags)?.GetValue(null) ?? Program.GetField(name, flags)?.GetValue(null));
    }

    /// <summary>
    /// Runs on the program's UI thread. The hidden dialog has no window yet; the tray icon's own
    /// window (Mono's NotifyIcon keeps it in "window") belongs to that thread and takes its clicks.
    /// </summary>
    private static void OnUiThread(Action action)
    {
        var tray = (Control)typeof(NotifyIcon).GetField("window", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Get<NotifyIcon>("NotificationIcon"));
        tray.Invoke(new MethodInvoker(action));
    }

    public static void CheckStarted()
    {
        AppDomain.CurrentDomain.SetData("started", Get<AssistantWcfServer>("m_wcf_client") != null);
    }

    public static void CloseWcf()
    {
        Get<AssistantWcfServer>("m_wcf_client")?.Close();
    }

    public static void LogPath()
    {
        AppDomain.CurrentDomain.SetData("log", Get<string>("LogPath"));
    }

    /// <summary>Clicks View > Console in the assistant window (shown through the tray menu first).</summary>
    public static void OpenConsole()
    {
        var assistant = Get<Form>("Assistant");
        var item = (ToolStripMenuItem)assistant.GetType().GetField("consoleToolStripMenuItem1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(assistant);
        OnUiThread(() => item.PerformClick());
        var console = (System.Diagnostics.Process)assistant.GetType().GetProperty("ConsoleProcess").GetValue(assistant);
        AppDomain.CurrentDomain.SetData("console", console?.Id ?? 0);
        AppDomain.CurrentDomain.SetData("commandline", console?.StartInfo.FileName + " " + console?.StartInfo.Arguments);
        try
        {
            // It waits for a key; under a test run it may already be gone.
            console?.Kill();
        }
        catch (Exception)
        {
        }
        AppDomain.CurrentDomain.SetData("log", Get<string>("LogPath"));
    }

    /// <summary>Loads an assembly that is not beside the program by name, as a reference would.</summary>
    public static void LoadByName()
    {
        var assembly = Assembly.Load((string)AppDomain.CurrentDomain.GetData("name"));
        AppDomain.CurrentDomain.SetData("loaded", assembly.GetName().Name + "|" + assembly.Location);
    }

    /// <summary>Tools > Web API Client: asks the address in "url" and hands back what the dialog shows.</summary>
    public static void AskWebApi()
    {
        var assistant = Get<Form>("Assistant");
        var item = (ToolStripMenuItem)assistant.GetType().GetField("tsmi_webclient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(assistant);
        Form dialog = null;
        Func<string, object> field = name => dialog.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
        OnUiThread(() =>
        {
            item.PerformClick();
            dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().Single(f => f.Text == "Web API Client");
            ((TextBox)field("m_url")).Text = (string)AppDomain.CurrentDomain.GetData("url");
            ((Button)field("m_send")).PerformClick();
        });
        string shown = "";
        var end = DateTime.Now.AddSeconds(20);
        while (shown == "" && DateTime.Now < end)
        {
            Thread.Sleep(200);
            OnUiThread(() => shown = ((LiteInterfaces.Controls.JsonTextbox)field("m_response")).RichTextBox.Text);
        }
        OnUiThread(() => dialog.Close());
        AppDomain.CurrentDomain.SetData("shown", shown);
    }

    /// <summary>Opens the tray icon's menu, clicks its "Service Assistant" item and captures both.</summary>
    public static void OpenMenuAndAssistant()
    {
        var icon = Get<NotifyIcon>("NotificationIcon");
        var assistant = Get<Form>("Assistant");
        string shots = (string)AppDomain.CurrentDomain.GetData("shots");
        AppDomain.CurrentDomain.SetData("hidden", !assistant.Visible);
        OnUiThread(() =>
        {
            var menu = icon.ContextMenuStrip;
            menu.Show(new Point(400, 300));
            AppDomain.CurrentDomain.SetData("items", string.Join("|", menu.Items.Cast<ToolStripItem>().Where(i => i.Visible).Select(i => i.Text)));
            using (var shot = new Bitmap(menu.Width, menu.Height))
            {
                menu.DrawToBitmap(shot, new Rectangle(Point.Empty, menu.Size));
                shot.Save(Path.Combine(shots, "tray-menu.png"));
            }
            var item = menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Service Assistant");
            menu.Close();
            item.PerformClick();
        });
        Thread.Sleep(1000);
        assistant.Invoke(new MethodInvoker(() =>
        {
            AppDomain.CurrentDomain.SetData("visible", assistant.Visible);
            AppDomain.CurrentDomain.SetData("title", assistant.Text);
        }));
    }
}

public class TrayProgramTests : IClassFixture<TrayProgramFixture>
{
    private readonly TrayProgramFixture m_tray;

    public TrayProgramTests(TrayProgramFixture tray)
    {
        m_tray = tray;
    }

    [Fact]
    public void TrayMenuOpensAndItsServiceAssistantItemShowsTheWindow()
    {
        string shots = Path.Combine(Path.GetTempPath(), "ServiceAssistant.Tests");
        Directory.CreateDirectory(shots);
        m_tray.Domain.SetData("shots", shots);

        m_tray.Domain.DoCallBack(InTray.OpenMenuAndAssistant);

        try
        {
            // A picture of the screen to look at (ImageMagick's import, where installed).
            System.Diagnostics.Process.Start("import", $"-window root \"{Path.Combine(shots, "screen.png")}\"")?.WaitForExit(10000);
        }
        catch (Exception)
        {
        }

        string[] items = ((string)m_tray.Domain.GetData("items")).Split('|');
        Assert.Contains("Service Assistant", items);
        Assert.Contains("Exit", items);
        Assert.True((bool)m_tray.Domain.GetData("hidden"));
        Assert.True((bool)m_tray.Domain.GetData("visible"));
        Assert.Contains("Assistant", (string)m_tray.Domain.GetData("title"));
    }

    [Fact]
    public void ConsoleItemStartsTheEmbeddedConsoleAttachmentOnTheLog()
    {
        File.Delete("ConsoleAttachment.exe");
        m_tray.Domain.DoCallBack(InTray.OpenConsole);

        Assert.NotEqual(0, (int)m_tray.Domain.GetData("console"));
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "../../../../009_ConsoleAttachment/bin/Debug/ConsoleAttachment.exe")), File.ReadAllBytes("ConsoleAttachment.exe"));
        Assert.Equal($"ConsoleAttachment.exe \"{m_tray.Domain.GetData("log")}\"", (string)m_tray.Domain.GetData("commandline"));
    }

    [Fact]
    public void WebApiClientShowsTheJsonAnswerOfAnAddress()
    {
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = new System.Net.HttpListener();
        server.Prefixes.Add($"http://localhost:{port}/");
        server.Start();
        string path = null;
        var answer = System.Threading.Tasks.Task.Run(() =>
        {
            var context = server.GetContext();
            path = context.Request.Url.AbsolutePath;
            byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"status\":\"running\",\"items\":3}");
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        });
        try
        {
            m_tray.Domain.SetData("url", $"http://localhost:{port}/api/status");
            m_tray.Domain.DoCallBack(InTray.AskWebApi);

            answer.Wait(5000);
            Assert.Equal("/api/status", path);
            string shown = (string)m_tray.Domain.GetData("shown");
            Assert.Contains("status", shown);
            Assert.Contains("running", shown);
            Assert.Contains("3", shown);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void AssemblyMissingBesideTheProgramResolvesFromItsResources()
    {
        // ConsoleAttachment is embedded; with no file of that name beside the exe the resolve
        // handler extracts it from Properties.Resources.
        File.Delete(Path.Combine(AppContext.BaseDirectory, "ConsoleAttachment.exe"));
        m_tray.Domain.SetData("name", "ConsoleAttachment");

        m_tray.Domain.DoCallBack(InTray.LoadByName);

        Assert.Equal("ConsoleAttachment|", (string)m_tray.Domain.GetData("loaded"));
    }

    [Fact]
    public void WcfCommandOnPort49810IsAnsweredAndLogged()
    {
        var client = AssistantWcfServer.CreateClient("localhost", 49810);
        object answer = client.Command("run", "arg1", DateTime.Now);

        Assert.Null(answer);
        m_tray.Domain.DoCallBack(InTray.LogPath);
        string text;
        using (var stream = new FileStream((string)m_tray.Domain.GetData("log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        using (var reader = new StreamReader(stream))
            text = reader.ReadToEnd();
        Assert.Contains("|Info|run args: 2", text);
    }
}
