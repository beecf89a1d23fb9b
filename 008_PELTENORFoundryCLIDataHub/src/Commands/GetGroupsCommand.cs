/*
 * Fetches the groups of one DataHub through the injected query and prints them as JSON, CSV or a
 * table, to the console or to a file. Validate rejects a blank DataHub name before ExecuteAsync
 * runs. ExecuteAsync awaits the query under a spinner, checks the result for failure and then for
 * an empty list, and chooses a formatter by Format. An empty group list ends with exit code 0. A
 * reported error or a thrown exception ends with exit code 1.
 */
using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Queries;
using PELTENOR.Foundry.Core.Shared.Primitives;
using PELTENOR.Foundry.CLI.DataHub.Output;
using Spectre.Console;
using Spectre.Console.Cli;
using System.ComponentModel;

namespace PELTENOR.Foundry.CLI.DataHub.Commands;

public class GetGroupsCommand : AsyncCommand<GetGroupsCommand.Settings>
{
    /// <summary>
    /// The command holds the query for its lifetime and calls it once in each ExecuteAsync run.
    /// </summary>
    private readonly GetGroupsQuery _query;

    public GetGroupsCommand(GetGroupsQuery query)
    {
        _query = query;
    }

    public class Settings : CommandSettings
    {
        [CommandOption("-d|--datahub")]
        [Description("Name of the DataHub instance")]
        public required string DataHub { get; set; }


        [CommandOption("-o|--output")]
        [Description("Output file path. When specified, results are written to this file instead of the console.")]
        public string? OutputFile { get; set; }

        /// <summary>
        /// Both the DefaultValue attribute and the initializer give Table, so leaving out -f
        /// produces table output.
        /// </summary>
        [CommandOption("-f|--format")]
        [Description("Output format (json, table, or csv)")]
        [DefaultValue(OutputFormat.Table)]
        public OutputFormat Format { get; set; } = OutputFormat.Table;
    }

    public override ValidationResult Validate(CommandContext context, Settings settings)
    {
        // IsNullOrWhiteSpace also rejects names made only of spaces, so these fail before any
        // query runs.
        if (string.IsNullOrWhiteSpace(settings.DataHub))
        {
            return ValidationResult.Error("DataHub name is required.");
        }

        return ValidationResult.Success();
    }

    public override async Task<int> ExecuteAsync(CommandContext context, Settings settings)
    {
        try
        {
            var options = new GetGroupsQuery.Options(settings.DataHub);

            // The spinner shows while GetGroupsAsync runs, and its return value becomes result;
            // CancellationToken.None means this command cannot cancel the query.
            var result = await AnsiConsole.Status()
                .Spinner(Spinner.Known.Dots)
                .StartAsync($"Retrieving groups from {settings.DataHub}...", async ctx => 
                {
                    return await _query.GetGroupsAsync(options, CancellationToken.None);
                });

            if (!result.IsSuccess)
            {
                // The error text is escaped so that brackets in it are not read as markup; a null
                // Error prints "Error: " with nothing after it.
                AnsiConsole.MarkupLine($"[red]Error: {Markup.Escape(result.Error ?? string.Empty)}[/]");
                return 1;
            }

            // The null-forgiving operator assumes that a successful result carries a list; Count
            // is read on it directly below.
            var groups = result.Value!;

            if (groups.Count == 0)
            {
                AnsiConsole.MarkupLine("[yellow]No groups found.[/]");
                return 0;
            }

            if (settings.Format == OutputFormat.Json)
            {
                var formatter = new JsonOutputFormatter();
                using (var outputWriter = OutputWriterFactory.Create(settings.OutputFile))
                {
                    // Unlike the activity log command, the list is written as is, so the JSON is a
                    // bare array with no wrapping property.
                    formatter.Write(groups, outputWriter);
                }
            }
            else if (settings.Format == OutputFormat.Csv)
            {
                var formatter = new CsvOutputFormatter();
                using (var outputWriter = OutputWriterFactory.Create(settings.OutputFile))
                {
                    formatter.WriteGroups(groups, outputWriter);
                }
            }
            else
            {
                // The table format goes to the console, or as plain text to OutputFile.
                using (var outputWriter = string.IsNullOrWhiteSpace(settings.OutputFile) ? null : OutputWriterFactory.Create(settings.OutputFile))
                {
                    // A null outputWriter makes the formatter fall back to the shared console.
                    var formatter = new TableOutputFormatter(outputWriter);
                    formatter.WriteGroups(groups);
                }
            }

            // The file path is echoed only when one was given, after the using blocks have
            // disposed the writer.
            if (!string.IsNullOrWhiteSpace(settings.OutputFile))
            {
                AnsiConsole.MarkupLine($"[green]Output written to:[/] {settings.OutputFile}");
            }

            return 0;
        }
        catch (Exception ex)
        {
            // Any exception, including one thrown while writing the file, is printed escaped and
            // gives exit code 1.
            AnsiConsole.MarkupLine($"[red]Error retrieving groups: {Markup.Escape(ex.Message)}[/]");
            return 1;
        }
    }
}
