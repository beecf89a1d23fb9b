/*
 * Implements a command that fetches tags from one named DataHub instance and prints them as a
 * table, JSON or CSV. Tags can be limited to one tag group. Spectre.Console.Cli runs Validate
 * before ExecuteAsync, so ExecuteAsync can rely on a non-blank DataHub name. The injected query is
 * awaited behind a console spinner, and its result decides the path: a failure prints the error,
 * an empty list prints a notice, and otherwise a formatter writes the tags to the console or to
 * OutputFile. The exit code is 0 on success, including when no tags exist, and 1 for any failure
 * or thrown exception.
 */
using PELTENOR.Foundry.CLI.DataHub.Output;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Queries;
using Spectre.Console;
using Spectre.Console.Cli;
using System.ComponentModel;

namespace PELTENOR.Foundry.CLI.DataHub.Commands;

public class GetTagsCommand : AsyncCommand<GetTagsCommand.Settings>
{
    /// <summary>
    /// Set once in the constructor; each execution uses it to fetch tags.
    /// </summary>
    private readonly GetTagsQuery _query;

    public GetTagsCommand(GetTagsQuery query)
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

        [CommandOption("-g|--group")]
        [Description("Name of the tag group. If not set, all tags will be retrieved.")]
        public string Group { get; set; } = string.Empty;

        [CommandOption("-f|--format")]
        [Description("Output format (json, table, or csv)")]
        [DefaultValue(OutputFormat.Table)]
        public OutputFormat Format { get; set; } = OutputFormat.Table;
    }

    /// <summary>
    /// Rejects a missing or whitespace-only --datahub before ExecuteAsync runs.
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
            GetTagsQuery.Options options = new GetTagsQuery.Options(
                settings.DataHub,
                settings.Group);

            // StartAsync keeps the spinner on screen while the delegate runs and returns the
            // delegate's result; CancellationToken.None means the query cannot be cancelled from
            // here.
            var result = await AnsiConsole.Status()
                .Spinner(Spinner.Known.Dots)
                .StartAsync($"Retrieving tags from {settings.DataHub}...", async ctx =>
                {
                    return await _query.GetTagsAsync(options, CancellationToken.None);
                });

            if (!result.IsSuccess)
            {
                // The error text is escaped so square brackets in it print literally instead of
                // being parsed as Spectre markup; a null error prints an empty message.
                AnsiConsole.MarkupLine($"[red]Error: {Markup.Escape(result.Error ?? string.Empty)}[/]");
                return 1;
            }

            IReadOnlyList<Core.Clients.DataHub.Tags.Models.DataHubTagDTO> tags = result.Value;

            // An empty result is not an error: a notice is printed, no output writer is created,
            // and the exit code is 0.
            if (tags.Count == 0)
            {
                AnsiConsole.MarkupLine($"[yellow]No tags found.[/]");
                return 0;
            }

            switch (settings.Format)
            {
                case OutputFormat.Json:
                {
                    JsonOutputFormatter formatter = new JsonOutputFormatter();
                    // The using declaration disposes the writer when this case block ends, before
                    // the confirmation message below is printed.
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
                    // A null writer is passed when no output path is given; the same whitespace
                    // check later decides whether the confirmation line prints.
                    using var writer = string.IsNullOrWhiteSpace(settings.OutputFile) ? null : OutputWriterFactory.Create(settings.OutputFile);
                    TableOutputFormatter formatter = new TableOutputFormatter(writer);
                    formatter.WriteTags(tags);
                    break;
                }
            }

            // Printed for every format once a non-blank output path was given.
            if (!string.IsNullOrWhiteSpace(settings.OutputFile))
            {
                AnsiConsole.MarkupLine($"[green]Output written to:[/] {settings.OutputFile}");
            }

            return 0;
        }
        catch (Exception ex)
        {
            // Any exception from the query or a formatter lands here; its message is escaped for
            // markup and the exit code is 1.
            AnsiConsole.MarkupLine($"[red]Error retrieving tags: {Markup.Escape(ex.Message)}[/]");
            return 1;
        }
    }
}
