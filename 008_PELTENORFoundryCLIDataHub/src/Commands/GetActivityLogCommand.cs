/*
 * Fetches a DataHub's activity log through the injected query and prints it as JSON, CSV or a
 * table, either to the console or to a file. Spectre.Console.Cli calls Validate first, which
 * rejects a blank DataHub name, and then ExecuteAsync. ExecuteAsync runs the query under a
 * spinner, stops early on failure or an empty log, and then picks a formatter by Format. Exit code
 * 0 means the log was written or was empty. Exit code 1 means the query reported an error or an
 * exception was thrown.
 */
using PELTENOR.Foundry.CLI.DataHub.Output;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Queries;
using Spectre.Console;
using Spectre.Console.Cli;
using System.ComponentModel;

namespace PELTENOR.Foundry.CLI.DataHub.Commands;

public class GetActivityLogCommand : AsyncCommand<GetActivityLogCommand.Settings>
{
    /// <summary>
    /// The command holds the query for its lifetime and calls it once in each ExecuteAsync run.
    /// </summary>
    private readonly GetActivityLogQuery _query;
    public GetActivityLogCommand(GetActivityLogQuery query)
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

    /// <summary>
    /// IsNullOrWhiteSpace also rejects names made only of spaces, so -d " " fails here before any
    /// query runs.
    /// </summary>
    public override ValidationResult Validate(CommandContext context, Settings settings)
    {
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
            var options = new GetActivityLogQuery.Options(settings.DataHub);

            // The spinner stays up only while the query runs, and the lambda's return value
            // becomes result; CancellationToken.None means this command cannot cancel the query.
            var result = await AnsiConsole.Status()
                .Spinner(Spinner.Known.Dots)
                .StartAsync($"Retrieving activity log from {settings.DataHub}...", async ctx => 
                {
                    return await _query.GetActivityLogAsync(options, CancellationToken.None);
                });

            if (!result.IsSuccess)
            {
                // The error text is escaped so that square brackets in it are not parsed as
                // Spectre markup; a null Error prints just "Error: ".
                AnsiConsole.MarkupLine($"[red]Error: {Markup.Escape(result.Error ?? string.Empty)}[/]");
                return 1;
            }

            var activityLogs = result.Value!;

            // A null list and an empty list both count as "nothing to show" and end with exit code
            // 0, not as an error.
            if (activityLogs == null || activityLogs.Count < 1)
            {
                AnsiConsole.MarkupLine("[yellow]No activity log available.[/]");
                return 0;
            }

            if (settings.Format == OutputFormat.Json)
            {
                var formatter = new JsonOutputFormatter();
                using (var outputWriter = OutputWriterFactory.Create(settings.OutputFile))
                {
                    // Wrapping the list in an anonymous object puts the entries under an
                    // activityLogs property rather than writing a bare array.
                    formatter.Write(new { activityLogs }, outputWriter);
                }
            }
            else if (settings.Format == OutputFormat.Csv)
            {
                var formatter = new CsvOutputFormatter();
                using (var outputWriter = OutputWriterFactory.Create(settings.OutputFile))
                {
                    formatter.WriteActivityLog(activityLogs, outputWriter);
                }
            }
            else
            {
                // The table format goes to the console, or as plain text to OutputFile.
                using (var outputWriter = string.IsNullOrWhiteSpace(settings.OutputFile) ? null : OutputWriterFactory.Create(settings.OutputFile))
                {
                    // When outputWriter is null, the formatter writes to the shared console.
                    var formatter = new TableOutputFormatter(outputWriter);
                    formatter.WriteActivityLog(activityLogs);
                }
            }

            // This confirmation prints only when a path was given, and it comes after the using
            // blocks have disposed the writer.
            if (!string.IsNullOrWhiteSpace(settings.OutputFile))
            {
                AnsiConsole.MarkupLine($"[green]Output written to:[/] {settings.OutputFile}");
            }

            return 0;
        }
        catch (Exception ex)
        {
            // Every exception ends here, including exceptions from the formatters or file writing,
            // and produces exit code 1 with an escaped message.
            AnsiConsole.MarkupLine($"[red]Error retrieving activity log: {Markup.Escape(ex.Message)}[/]");
            return 1;
        }
    }
}
