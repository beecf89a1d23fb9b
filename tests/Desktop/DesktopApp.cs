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
            _host = UiThread.Invoke(() => Program.CreateHost([]));
            Form = UiThread.Invoke(() =>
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

    public T Ui<T>(Func<T> call) => UiThread.Invoke(call);

    public void Ui(Action call) => Ui(() => { call(); return 0; });

    /// <summary>Starts a call that opens a modal dialog and returns at once.</summary>
    public void Begin(Action call) => Form.BeginInvoke(call);

    public T Field<T>(string name) => Get<T>(Form, name);

    public static T Get<T>(object target, string name)
        => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(target)!;

    public static object? Prop(object target, string name) => target.GetType().GetProperty(name)!.GetValue(target);

    public static object? Call(object target, string name, params object[] args)
        => target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, args);

    /// <summary>Waits for the condition; a time-out fails the test with the client log.</summary>
    public void WaitFor(Func<bool> condition, int seconds = 20) => UiThread.WaitUntil(condition,
        () => "timed out; client log: " + Ui(() => string.Join(" | ", Field<System.Collections.IEnumerable>("_statusLog").Cast<object>().Select(o => Prop(o, "Message")))), seconds);

    public void Dispose()
    {
        try
        {
            Ui(Form.Close);
            // The host disposes the form a second time, as Mono does on exit.
            UiThread.Invoke(() => { _host.Dispose(); return 0; });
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
