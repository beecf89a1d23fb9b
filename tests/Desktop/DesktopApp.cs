using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PELTENOR.Foundry.Desktop.DataHub;
using PELTENOR.Foundry.Desktop.DataHub.Forms;
using Stubs.DataHubServer;
using Tests.Cli;
using Xunit;

namespace Tests.Desktop;

/// <summary>
/// Runs the desktop's MainForm as Program builds it, on the tests' UI thread, with the given
/// settings.connections.json (and, when given, the local DataHub's settings file); both files are
/// put back as they were when disposed. Needs an X display (xvfb-run).
/// </summary>
internal sealed class DesktopApp : IDisposable
{
    public static readonly string LocalDataHubConfigPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lorvilor", "QW6DataHub", "QW6DataHub.config.json");

    private readonly CliRunner _settings;
    private readonly string? _savedLocalConfig = File.Exists(LocalDataHubConfigPath) ? File.ReadAllText(LocalDataHubConfigPath) : null;
    private readonly IHost _host;
    private readonly DataHubServer? _standIn;

    /// <summary>
    /// The first server, "Plant 1", is the DataHub stand-in over legacy TCP; "Mock1" the mock DataHub.
    /// </summary>
    public static DesktopApp OnStandIn()
    {
        var ports = new[] { new TcpListener(IPAddress.Loopback, 0), new TcpListener(IPAddress.Loopback, 0) };
        Array.ForEach(ports, p => p.Start());
        var (tcpPort, restPort) = (((IPEndPoint)ports[0].LocalEndpoint).Port, ((IPEndPoint)ports[1].LocalEndpoint).Port);
        Array.ForEach(ports, p => p.Stop());
        var standIn = new DataHubServer(new IPEndPoint(IPAddress.Loopback, tcpPort), restPort);
        return new DesktopApp($$$"""
            {"DataHubConnectionOptions":{"Endpoints":[
              {"Name":"Plant 1","Address":"tcp://127.0.0.1:{{{tcpPort}}}","EncodingName":"windows-1252"},
              {"Name":"Mock1","Address":"mock://local"}]}}
            """, standIn: standIn);
    }

    public DesktopApp(string settings, string? localDataHubConfig = null, DataHubServer? standIn = null)
    {
        _standIn = standIn;
        _settings = new CliRunner(settings);
        try
        {
            WriteFile(LocalDataHubConfigPath, localDataHubConfig);
            _host = OnUiThread(UiThread.Control, () => Program.CreateHost([]));
            Form = OnUiThread(UiThread.Control, () =>
            {
                var form = _host.Services.GetRequiredService<MainForm>();
                form.Show();
                return form;
            });
            WaitFor(() => Status.StartsWith("Loaded") || Status.StartsWith("Error"));
        }
        catch
        {
            Restore();
            throw;
        }
    }

    public MainForm Form { get; private set; } = null!;

    public string Status => Ui(() => Field<ToolStripStatusLabel>("_tsslStatus").Text);

    public T Ui<T>(Func<T> call) => OnUiThread(Form, call);

    /// <summary>Runs the call on the UI thread; a UI thread that does not answer fails the test.</summary>
    private static T OnUiThread<T>(Control control, Func<T> call)
    {
        var result = control.BeginInvoke(call);
        Assert.True(result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)), "the UI thread does not answer");
        return (T)control.EndInvoke(result)!;
    }

    public void Ui(Action call) => Ui(() => { call(); return 0; });

    /// <summary>Starts a call that opens a modal dialog and returns at once.</summary>
    public void Begin(Action call) => Form.BeginInvoke(call);

    /// <summary>Clicks the button once it takes clicks again (a closing dialog gives its owner back late).</summary>
    public void Click(Button button)
    {
        WaitFor(() => Ui(() => button.CanSelect));
        Begin(button.PerformClick);
    }

    public T Field<T>(string name) => Get<T>(Form, name);

    public static T Get<T>(object target, string name)
        => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(target)!;

    public static object? Prop(object target, string name) => target.GetType().GetProperty(name)!.GetValue(target);

    public static object? Call(object target, string name, params object[] args)
        => target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, args);

    public void WaitFor(Func<bool> condition, int seconds = 20)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out; client log: " + Ui(() => string.Join(" | ", Field<System.Collections.IEnumerable>("_statusLog").Cast<object>().Select(o => Prop(o, "Message")))));
            Thread.Sleep(100);
        }
    }

    /// <summary>Waits for a dialog of type <typeparamref name="T"/> (a message box: any other form) to open.</summary>
    public T WaitForDialog<T>(Func<T, bool>? match = null) where T : Form
    {
        T? dialog = null;
        WaitFor(() => (dialog = Ui(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f != Form && f.Visible && (match?.Invoke(f) ?? true)))) != null);
        return dialog!;
    }

    /// <summary>Answers the open message box with the button of that text and returns the box's message.</summary>
    public string AnswerMessageBox(string button = "OK")
    {
        var box = WaitForDialog<Form>(f => f.GetType().Name.Contains("MessageBox"));
        var text = Ui(() =>
        {
            All(box).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            return Get<string>(box, "msgbox_text");
        });
        // Modal until MessageBox.Show has returned (it hides first), so a click that follows does not
        // land inside the call.
        WaitFor(() => Ui(() => !box.Modal));
        return text;
    }

    public static IEnumerable<Control> All(Control parent)
        => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    public void Dispose()
    {
        try
        {
            Ui(Form.Close);
            // The host disposes the form a second time, as Mono does on exit.
            OnUiThread(UiThread.Control, () => { _host.Dispose(); return 0; });
        }
        finally
        {
            Restore();
        }
    }

    private void Restore()
    {
        _standIn?.Dispose();
        _settings.Dispose();
        WriteFile(LocalDataHubConfigPath, _savedLocalConfig);
    }

    private static void WriteFile(string path, string? content)
    {
        if (content == null)
        {
            File.Delete(path);
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
    }
}
