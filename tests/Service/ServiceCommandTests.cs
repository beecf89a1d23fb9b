using Tests.Cli;
using Xunit;

namespace Tests.Service;

/// <summary>
/// The service commands through QWDataHub.CLI.exe on the service control stand-in. Its state file
/// lives in the temp folder, so the CLI runs with TMPDIR pointing at a folder of the test's own.
/// </summary>
public sealed class ServiceCommandTests : IDisposable
{
    private readonly string? _savedTempDir = Environment.GetEnvironmentVariable("TMPDIR");
    private readonly string _tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly CliRunner _cli = new(null);

    public ServiceCommandTests()
    {
        Directory.CreateDirectory(_tempDir);
        Environment.SetEnvironmentVariable("TMPDIR", _tempDir);
    }

    public void Dispose()
    {
        _cli.Dispose();
        Environment.SetEnvironmentVariable("TMPDIR", _savedTempDir);
        Directory.Delete(_tempDir, true);
    }

    private void Install(string state) =>
        File.WriteAllText(Path.Combine(_tempDir, "ServiceProcess.txt"), "Other Running\nQW6DataHub " + state + "\n");

    private string Run(string command)
    {
        var (exitCode, output) = _cli.Run("service", command);
        Assert.Equal(0, exitCode);
        return output;
    }

    private void AssertState(string state) => Assert.Contains("DataHub service state: " + state, Run("state"));

    [Fact]
    public void Commands_without_the_service_say_it_is_not_installed()
    {
        foreach (var command in new[] { "state", "start", "stop", "restart" })
        {
            Assert.Contains("DataHub service not installed", Run(command));
        }
    }

    [Fact]
    public void State_shows_the_service_state()
    {
        Install("Paused");

        AssertState("Paused");
    }

    [Fact]
    public void Start_starts_a_stopped_service_and_leaves_a_running_one()
    {
        Install("Stopped");

        Assert.Contains("DataHub service started successfully.", Run("start"));
        AssertState("Running");
        Assert.Contains("DataHub service is already running.", Run("start"));
    }

    [Fact]
    public void Start_continues_a_paused_service()
    {
        Install("Paused");

        var output = Run("start");

        Assert.Contains("DataHub service is paused. Attempting to continue...", output);
        Assert.Contains("DataHub service started successfully.", output);
        AssertState("Running");
    }

    [Fact]
    public void Stop_stops_a_running_service_and_leaves_a_stopped_one()
    {
        Install("Running");

        Assert.Contains("DataHub service stopped successfully.", Run("stop"));
        AssertState("Stopped");
        Assert.Contains("DataHub service is already stopped.", Run("stop"));
    }

    [Fact]
    public void Restart_stops_and_starts_the_service()
    {
        Install("Running");

        var output = Run("restart");

        Assert.Contains("Stopping DataHub service...", output);
        Assert.Contains("DataHub service restarted successfully.", output);
        AssertState("Running");
    }

    [Fact]
    public void Commands_wait_out_a_pending_state_before_acting()
    {
        var stopped = DateTime.UtcNow.AddSeconds(3);
        Install("StopPending " + stopped.ToString("o"));
        AssertState("Stopping");

        Assert.Contains("DataHub service started successfully.", Run("start"));
        Assert.True(DateTime.UtcNow >= stopped);

        Install("StartPending " + DateTime.UtcNow.AddSeconds(2).ToString("o"));
        Assert.Contains("DataHub service stopped successfully.", Run("stop"));
        AssertState("Stopped");
    }
}
