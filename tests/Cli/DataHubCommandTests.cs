using System.Text.Json;
using Xunit;

namespace Tests.Cli;

/// <summary>
/// The get-* commands against the mock DataHub of a mock:// endpoint.
/// </summary>
public sealed class DataHubCommandTests : IDisposable
{
    private readonly CliRunner _cli = new(CliRunner.MockSettings);
    private readonly string _outputFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "out.csv");

    public void Dispose()
    {
        _cli.Dispose();
        if (File.Exists(_outputFile)) Directory.Delete(Path.GetDirectoryName(_outputFile)!, true);
    }

    [Fact]
    public void Get_tags_prints_all_tags_and_writes_a_group_to_a_file()
    {
        // The descriptions hold square brackets, which the table must show as text.
        var (exitCode, output) = _cli.Run("get-tags", "-d", "mock1");
        Assert.Equal(0, exitCode);
        Assert.Contains("Total tags: 6", output);

        // The default table goes to the file too.
        Assert.Equal(0, _cli.Run("get-tags", "-d", "Mock1", "-g", "line1", "-o", _outputFile).ExitCode);
        Assert.Contains("Total tags: 3", File.ReadAllText(_outputFile));

        (exitCode, output) = _cli.Run("get-tags", "-d", "Mock1", "-g", "line1", "-f", "csv", "-o", _outputFile);
        Assert.Equal(0, exitCode);
        Assert.Contains("Output written to:", output);
        var lines = File.ReadAllLines(_outputFile);
        Assert.Equal("Alias,Group,Address,Description,Value,Quality,LastUpdated,DataHubTagAddress", lines[0].TrimStart('\uFEFF'));
        Assert.Equal(["Speed", "Counter", "Scale"], lines.Skip(1).Select(l => l.Split(',')[0]));
    }

    [Fact]
    public void Get_updated_tags_returns_only_tags_changed_since()
    {
        var since = DateTime.Now.AddSeconds(-30).ToString("yyyy-MM-ddTHH:mm:ss");
        var (exitCode, output) = _cli.Run("get-updated-tags", "-d", "Mock1", "-s", since, "-f", "json");
        Assert.Equal(0, exitCode);
        var tags = JsonDocument.Parse(output.Substring(output.IndexOf('['))).RootElement;
        // The hourly tag has not changed within the last 30 seconds (unless the hour just turned).
        Assert.Contains(tags.EnumerateArray(), t => t.GetProperty("alias").GetString() == "Counter");
        Assert.InRange(tags.GetArrayLength(), 5, 6);

        (exitCode, output) = _cli.Run("get-updated-tags", "-d", "Mock1", "-s", "2099-01-01T00:00:00");
        Assert.Equal(0, exitCode);
        Assert.Contains("No updated tags found.", output);

        Assert.Equal(0, _cli.Run("get-updated-tags", "-d", "Mock1", "-s", since, "-o", _outputFile).ExitCode);
        Assert.Contains("Total tags:", File.ReadAllText(_outputFile));
    }

    [Fact]
    public void Get_groups_writes_table_and_csv_files()
    {
        Assert.Equal(0, _cli.Run("get-groups", "-d", "Mock1", "-o", _outputFile).ExitCode);
        Assert.Contains("Total groups: 2", File.ReadAllText(_outputFile));

        var (exitCode, _) = _cli.Run("get-groups", "-d", "Mock1", "-f", "csv", "-o", _outputFile);

        Assert.Equal(0, exitCode);
        Assert.Equal(
            ["GroupName,GroupType,TopicName,Server,Count,UpdateRateMs,Enabled", "Boiler,Mock,Boiler,local,3,1000,True", "Line1,Mock,Line1,local,3,1000,True"],
            File.ReadAllLines(_outputFile).Select(l => l.TrimStart('\uFEFF')));
    }

    [Fact]
    public void Get_activity_log_prints_json_and_writes_a_table_file()
    {
        var (exitCode, output) = _cli.Run("get-activity-log", "-d", "Mock1", "-f", "json");

        Assert.Equal(0, exitCode);
        var log = JsonDocument.Parse(output.Substring(output.IndexOf('{'))).RootElement.GetProperty("activityLogs");
        Assert.Equal("ACTIVITY", log[0].GetProperty("command").GetString());

        Assert.Equal(0, _cli.Run("get-activity-log", "-d", "Mock1", "-o", _outputFile).ExitCode);
        Assert.Contains("Total activity logs:", File.ReadAllText(_outputFile));
    }

    [Fact]
    public void Get_last_info_message_prints_panel()
    {
        var (exitCode, output) = _cli.Run("get-last-info-message", "-d", "Other");

        Assert.Equal(0, exitCode);
        Assert.Contains("Last Info Message", output);
        Assert.Contains("Mock DataHub 'Other' running since", output);
    }

    [Fact]
    public void Get_status_prints_running()
    {
        var (exitCode, output) = _cli.Run("get-status", "-d", "Mock1");

        Assert.Equal(0, exitCode);
        Assert.Contains("Running", output);
    }

    [Fact]
    public void Blank_or_unknown_datahub_name_is_refused()
    {
        var (exitCode, output) = _cli.Run("get-groups", "-d", " ");
        Assert.NotEqual(0, exitCode);
        Assert.Contains("DataHub name is required.", output);

        (exitCode, output) = _cli.Run("get-status", "-d", "Nope");
        Assert.Equal(1, exitCode);
        Assert.Contains("Unknown DataHub endpoint 'Nope'.", output);
    }
}
