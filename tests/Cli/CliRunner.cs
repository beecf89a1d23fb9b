using System.Diagnostics;

namespace Tests.Cli;

/// <summary>
/// Runs QWDataHub.CLI.exe as a user does (under Mono where that is the runtime) and owns its
/// settings file in the real place, {CommonAppData}/Lorvilor/QWDataHubClient/, putting back
/// whatever was there when disposed.
/// </summary>
internal sealed class CliRunner : IDisposable
{
    public static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "Lorvilor", "QWDataHubClient", "settings.connections.json");

    public const string MockSettings =
        """{"DataHubConnectionOptions":{"Endpoints":[{"Name":"Mock1","Address":"mock://local"},{"Name":"Other","Address":"mock://other","EncodingName":"windows-1252"}]}}""";

    private readonly string? _saved = File.Exists(SettingsPath) ? File.ReadAllText(SettingsPath) : null;

    public CliRunner(string? settings)
    {
        WriteSettings(settings);
    }

    public static void WriteSettings(string? settings)
    {
        if (settings == null)
        {
            File.Delete(SettingsPath);
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        File.WriteAllText(SettingsPath, settings);
    }

    /// <summary>
    /// The standard output alone of the last run.
    /// </summary>
    public string StandardOutput { get; private set; } = "";

    public (int ExitCode, string Output) Run(params string[] args)
    {
        var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QWDataHub.CLI.exe");
        var onMono = Type.GetType("Mono.Runtime") != null;
        var quoted = string.Join(" ", args.Select(a => "\"" + a + "\""));
        var start = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? $"\"{exe}\" {quoted}" : quoted)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.EnvironmentVariables["NO_COLOR"] = "1";
        start.EnvironmentVariables["TERM"] = "dumb";
        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = StandardOutput = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output + error.Result);
    }

    public void Dispose() => WriteSettings(_saved);
}
