/*
 * Lists the DataHub endpoints held in the application's configured options. It reads them through
 * IOptions and does not contact any instance. A missing or empty Endpoints list prints a notice
 * and exits with 0. Json hands the whole list to the JSON formatter, and every other format, Csv
 * included, renders a rounded Spectre table with one row per endpoint. Any exception prints an
 * escaped message and exits with 1.
 */
using Microsoft.Extensions.Options;
using PELTENOR.Foundry.CLI.DataHub.Output;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using Spectre.Console;
using Spectre.Console.Cli;
using System.ComponentModel;

namespace PELTENOR.Foundry.CLI.DataHub.Commands;

public class ListDataHubsCommand : Command<ListDataHubsCommand.Settings>
{
    /// <summary>
    /// Read only inside Execute, so the endpoint list is taken as it stands when the command runs.
    /// </summary>
    private readonly IOptions<DataHubConnectionOptions> _options;

    public ListDataHubsCommand(IOptions<DataHubConnectionOptions> options)
    {
        _options = options;
    }

    public class Settings : CommandSettings
    {
        [CommandOption("-f|--format")]
        [Description("Output format (json or table)")]
        [DefaultValue(OutputFormat.Table)]
        public OutputFormat Format { get; set; } = OutputFormat.Table;
    }

    public override int Execute(CommandContext context, Settings settings)
    {
        try
        {
            // Endpoints can be null, so the next check treats null and an empty list alike.
            List<DataHubEndpointOptions>? endpoints = _options.Value.Endpoints;

            if (endpoints == null || endpoints.Count == 0)
            {
                AnsiConsole.MarkupLine($"[yellow]No DataHub instances configured.[/]");
                return 0;
            }

            // Only Json has its own branch; Table and Csv both fall to the table below.
            if (settings.Format == OutputFormat.Json)
            {
                JsonOutputFormatter formatter = new JsonOutputFormatter();
                formatter.Write(endpoints);
            }
            else
            {
                Table table = new Table()
                    .Border(TableBorder.Rounded)
                    .AddColumn("[bold]Name[/]")
                    .AddColumn("[bold]Address[/]")
                    .AddColumn("[bold]Encoding[/]");

                // One row per endpoint in list order; a null EncodingName shows as UTF8 (default).
                foreach (var endpoint in endpoints)
                {
                    // Values are escaped, so brackets in a name or address show as text.
                    table.AddRow(
                        Markup.Escape(endpoint.Name),
                        Markup.Escape(endpoint.Address),
                        Markup.Escape(endpoint.EncodingName ?? "UTF8 (default)"));
                }

                AnsiConsole.Write(table);
            }

            return 0;
        }
        catch (Exception ex)
        {
            AnsiConsole.MarkupLine($"[red]Error listing DataHub instances: {Markup.Escape(ex.Message)}[/]");
            return 1;
        }
    }
}
