using System.Text.Json;
using Xunit;

namespace Tests.Cli;

public class ListCommandTests
{
    [Fact]
    public void Help_names_the_cli_and_all_commands()
    {
        using var cli = new CliRunner(null);

        var (exitCode, output) = cli.Run("--help");

        Assert.Equal(0, exitCode);
        Assert.Contains("QWDataHub.CLI.exe [OPTIONS] <COMMAND>", output);
        foreach (var command in new[] { "list", "get-tags", "get-updated-tags", "get-groups", "get-activity-log",
                     "get-last-info-message", "get-status", "service" })
        {
            Assert.Contains(command, output);
        }
    }

    [Fact]
    public void List_without_settings_file_prints_notice()
    {
        using var cli = new CliRunner(null);

        var (exitCode, output) = cli.Run("list");

        Assert.Equal(0, exitCode);
        Assert.Contains("No DataHub instances configured.", output);
        // The Serilog settings file is optional: without it the program logs no fallback.
        Assert.DoesNotContain("Falling back", output);
    }

    [Fact]
    public void A_malformed_serilog_file_is_reported_and_the_command_still_runs()
    {
        using var cli = new CliRunner(CliRunner.MockSettings);
        var serilog = Path.Combine(Path.GetDirectoryName(CliRunner.SettingsPath)!, "serilog.json");
        File.WriteAllText(serilog, "{ not json");
        try
        {
            var (exitCode, output) = cli.Run("list");

            Assert.Equal(0, exitCode);
            Assert.Contains("Mock1", output);
            Assert.Contains("Falling back to default logger due to configuration error.", output);
        }
        finally
        {
            File.Delete(serilog);
        }
    }

    [Fact]
    public void List_shows_the_configured_endpoints_as_table_and_json()
    {
        using var cli = new CliRunner(CliRunner.MockSettings);

        var (exitCode, table) = cli.Run("list");
        Assert.Equal(0, exitCode);
        Assert.Contains("Mock1", table);
        Assert.Contains("mock://other", table);
        Assert.Contains("UTF8 (default)", table);

        (exitCode, var json) = cli.Run("list", "-f", "json");
        Assert.Equal(0, exitCode);
        var endpoints = JsonDocument.Parse(json).RootElement;
        Assert.Equal(["Mock1", "Other"], endpoints.EnumerateArray().Select(e => e.GetProperty("name").GetString()));
        Assert.Equal("windows-1252", endpoints[1].GetProperty("encodingName").GetString());
    }
}
