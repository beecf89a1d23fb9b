/*
 * Fetches the last info message from one DataHub and prints it to the console, either as JSON or
 * as a bordered panel. Validate rejects a blank DataHub name before ExecuteAsync runs.
 * ExecuteAsync awaits the query under a spinner and stops with exit code 1 on a reported error. It
 * stops with exit code 0 when the message is blank, and otherwise prints the message. This command
 * takes no output-file option, so all output goes to the console.
 */
using PELTENOR.Foundry.CLI.DataHub.Output;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Queries;
using Spectre.Console;
using Spectre.Console.Cli;
using System.ComponentModel;

namespace PELTENOR.Foundry.CLI.DataHub.Commands;

public class GetLastInfoMessageCommand : AsyncCommand<GetLastInfoMessageCommand.Settings>
{
    private readonly GetLastInfoMessageQuery _query;
    public GetLastInfoMessageCommand(GetLastInfoMessageQuery query)
    {
        _query = query;
    }

    public class Settings : CommandSettings
    {
        [CommandOption("-d|--datahub")]
        [Description("Name of the DataHub instance")]
        public required string DataHub { get; set; }


        /// <summary>
        /// Both the DefaultValue attribute and the initializer give Table; any value other than
        /// Json reaches the else branch below, so Csv also produces the panel.
        /// </summary>
        [CommandOption("-f|--format")]
        [Description("Output format (json or table)")]
        [DefaultValue(OutputFormat.Table)]
        public OutputFormat Format { get; set; } = OutputFormat.Table;
    }

    public override ValidationResult Validate(CommandContext context, Settings settings)
    {
        // Whitespace-only names are rejected as well as null or empty ones.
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
            var options = new GetLastInfoMessageQuery.Options(settings.DataHub);

            // CancellationToken.None means the query cannot be cancelled from this command; the
            // spinner is removed once the lambda returns.
            var result = await AnsiConsole.Status()
                .Spinner(Spinner.Known.Dots)
                .StartAsync($"Retrieving last info message from {settings.DataHub}...", async ctx =>
                {
                    return await _query.GetLastInfoMessageAsync(options, CancellationToken.None);
                });

            if (!result.IsSuccess)
            {
                AnsiConsole.MarkupLine($"[red]Error: {Markup.Escape(result.Error ?? string.Empty)}[/]");
                return 1;
            }

            var lastInfoMessage = result.Value!;

            // A null, empty or whitespace-only message counts as "no message" and ends with exit
            // code 0.
            if (string.IsNullOrWhiteSpace(lastInfoMessage))
            {
                AnsiConsole.MarkupLine("[yellow]No info message available.[/]");
                return 0;
            }

            if (settings.Format == OutputFormat.Json)
            {
                var formatter = new JsonOutputFormatter();
                // Without an output writer, the JSON goes to the console, as an object with a
                // single lastInfoMessage property.
                formatter.Write(new { lastInfoMessage });
            }
            else
            {
                // The parameterless constructor makes the formatter write to the shared console
                // with full styling.
                var formatter = new TableOutputFormatter();
                formatter.WriteInfoMessage(lastInfoMessage);
            }

            return 0;
        }
        catch (Exception ex)
        {
            // Any exception is reported with its message escaped and produces exit code 1.
            AnsiConsole.MarkupLine($"[red]Error retrieving last info message: {Markup.Escape(ex.Message)}[/]");
            return 1;
        }
    }
}
