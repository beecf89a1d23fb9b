/*
 * Fetches the tags of one DataHub instance that changed after a given point in time and prints
 * them as a table, JSON or CSV. Validate requires a non-blank DataHub name and a non-default Since
 * value before ExecuteAsync runs. ExecuteAsync builds the query options from both settings, awaits
 * the query behind a spinner, and stops early on a failed result or an empty list. Otherwise the
 * chosen formatter writes the tags to the console or to OutputFile. The exit code is 0 for output
 * or no matches, and 1 for a failed query or any exception.
 */
using PELTENOR.Foundry.CLI.DataHub.Output;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Queries;
using Spectre.Console;
using Spectre.Console.Cli;
using System.ComponentModel;

namespace PELTENOR.Foundry.CLI.DataHub.Commands;

public class GetUpdatedTagsCommand : AsyncCommand<GetUpdatedTagsCommand.Settings>
{
    /// <summary>
    /// Set once in the constructor; each execution uses it for one tag request.
    /// </summary>
    private readonly GetUpdatedTagsQuery _query;

    public GetUpdatedTagsCommand(GetUpdatedTagsQuery query)
    {
        _query = query;
    }

    public class Settings : CommandSettings
    {
        [CommandOption("-d|--datahub")]
        [Description("Name of the DataHub instance")]
        public required string DataHub { get; set; }

        /// <summary>
        /// Spectre.Console.Cli converts the option text to a DateTime; Validate below rejects the
        /// unset default value.
        /// </summary>
        [CommandOption("-s|--since")]
        [Description("Get tags updated since this date/time (ISO 8601 format, e.g., 2024-01-01T00:00:00)")]
        public required DateTime Since { get; set; }

        [CommandOption("-o|--output")]
        [Description("Output file path. When specified, results are written to this file instead of the console.")]
        public string? OutputFile { get; set; }

        [CommandOption("-f|--format")]
        [Description("Output format (json, table, or csv)")]
        [DefaultValue(OutputFormat.Table)]
        public OutputFormat Format { get; set; } = OutputFormat.Table;
    }

    /// <summary>
    /// Both checks return on the first failure, so only one error message shows at a time.
    /// </summary>
    public override ValidationResult Validate(CommandContext context, Settings settings)
    {
        if (string.IsNullOrWhiteSpace(settings.DataHub))
        {
            return ValidationResult.Error("DataHub name is required.");
        }

        // An omitted --since leaves the default date, which would select every tag.
        if (settings.Since == default)
        {
            return ValidationResult.Error("Since date/time is required.");
        }

        return ValidationResult.Success();
    }

    public override async Task<int> ExecuteAsync(CommandContext context, Settings settings)
    {
        try
        {
            // The options carry Since unchanged; no time-zone conversion happens here, so the
            // query gets whatever DateTime.Kind the parsed value has.
            GetUpdatedTagsQuery.Options options = new GetUpdatedTagsQuery.Options(
                settings.DataHub,
                settings.Since);

            var result = await AnsiConsole.Status()
                .Spinner(Spinner.Known.Dots)
                .StartAsync($"Retrieving updated tags from {settings.DataHub} since {settings.Since:yyyy-MM-dd HH:mm:ss}...", async ctx =>
                {
                    return await _query.GetTagsAsync(options, CancellationToken.None);
                });

            if (!result.IsSuccess)
            {
                // The query's error text is escaped so brackets print as text; a null error yields
                // an empty message.
                AnsiConsole.MarkupLine($"[red]Error: {Markup.Escape(result.Error ?? string.Empty)}[/]");
                return 1;
            }

            IReadOnlyList<Core.Clients.DataHub.Tags.Models.DataHubTagDTO> tags = result.Value;

            // No matches counts as success: a notice prints, no file is opened, and the exit code
            // is 0.
            if (tags.Count == 0)
            {
                AnsiConsole.MarkupLine("[yellow]No updated tags found.[/]");
                return 0;
            }

            switch (settings.Format)
            {
                case OutputFormat.Json:
                {
                    JsonOutputFormatter formatter = new JsonOutputFormatter();
                    // Disposed at the end of this case block, before the confirmation message.
                    using var writer = OutputWriterFactory.Create(settings.OutputFile);
                    formatter.Write(tags, writer);
                    break;
                }
                case OutputFormat.Csv:
                {
                    CsvOutputFormatter formatter = new CsvOutputFormatter();
                    using var writer = OutputWriterFactory.Create(settings.OutputFile);
                    formatter.WriteTags(tags, writer);
                    break;
                }
                // Table output goes to the console, or as plain text to OutputFile.
                default:
                {
                    // A null writer is passed when no output path is set.
                    using var writer = string.IsNullOrWhiteSpace(settings.OutputFile) ? null : OutputWriterFactory.Create(settings.OutputFile);
                    TableOutputFormatter formatter = new TableOutputFormatter(writer);
                    formatter.WriteTags(tags);
                    break;
                }
            }

            // Shown for any format whenever a non-blank output path was given.
            if (!string.IsNullOrWhiteSpace(settings.OutputFile))
            {
                AnsiConsole.MarkupLine($"[green]Output written to:[/] {settings.OutputFile}");
            }

            return 0;
        }
        catch (Exception ex)
        {
            // Catches failures from the query and from the formatters alike, prints the escaped
            // message and returns 1.
            AnsiConsole.MarkupLine($"[red]Error retrieving updated tags: {Markup.Escape(ex.Message)}[/]");
            return 1;
        }
    }
}
