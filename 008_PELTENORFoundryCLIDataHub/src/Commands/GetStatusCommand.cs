/*
 * Fetches the current status of one DataHub and prints it to the console, either as JSON or as a
 * one-row colored table. Validate rejects a blank DataHub name first. ExecuteAsync awaits the
 * query under a spinner, returns exit code 1 on a reported error, and otherwise prints the value.
 * Unlike the other commands, it has no "nothing found" branch, because a status value is printed
 * whatever it is.
 */
using PELTENOR.Foundry.CLI.DataHub.Output;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Queries;
using Spectre.Console;
using Spectre.Console.Cli;
using System.ComponentModel;

namespace PELTENOR.Foundry.CLI.DataHub.Commands;

public class GetStatusCommand : AsyncCommand<GetStatusCommand.Settings>
{
    private readonly GetStatusQuery _query;
    public GetStatusCommand(GetStatusQuery query)
    {
        _query = query;
    }

    public class Settings : CommandSettings
    {
        [CommandOption("-d|--datahub")]
        [Description("Name of the DataHub instance")]
        public required string DataHub { get; set; }


        /// <summary>
        /// Both the DefaultValue attribute and the initializer give Table; any format other than
        /// Json, Csv included, produces the table.
        /// </summary>
        [CommandOption("-f|--format")]
        [Description("Output format (json or table)")]
        [DefaultValue(OutputFormat.Table)]
        public OutputFormat Format { get; set; } = OutputFormat.Table;
    }

    public override ValidationResult Validate(CommandContext context, Settings settings)
    {
        // Names made only of whitespace are rejected along with null and empty ones.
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
            var options = new GetStatusQuery.Options(settings.DataHub);

            // CancellationToken.None means this command cannot cancel the query; the spinner is
            // shown only while the query runs.
            var result = await AnsiConsole.Status()
                .Spinner(Spinner.Known.Dots)
                .StartAsync($"Retrieving status from {settings.DataHub}...", async ctx =>
                {
                    return await _query.GetStatusAsync(options, CancellationToken.None);
                });

            if (!result.IsSuccess)
            {
                AnsiConsole.MarkupLine($"[red]Error: {Markup.Escape(result.Error ?? string.Empty)}[/]");
                return 1;
            }

            // The value is passed straight on, without an emptiness check.
            var status = result.Value;

            if (settings.Format == OutputFormat.Json)
            {
                var formatter = new JsonOutputFormatter();
                // The anonymous object puts the value under a status property instead of writing
                // it bare.
                formatter.Write(new { status });
            }
            else
            {
                var formatter = new TableOutputFormatter();
                // WriteStatus chooses the color of the status cell from the value; for example,
                // Running is shown in green.
                formatter.WriteStatus(status);
            }

            return 0;
        }
        catch (Exception ex)
        {
            // Any exception is printed escaped and produces exit code 1.
            AnsiConsole.MarkupLine($"[red]Error retrieving status: {Markup.Escape(ex.Message)}[/]");
            return 1;
        }
    }
}
