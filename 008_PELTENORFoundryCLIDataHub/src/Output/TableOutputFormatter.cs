/*
 * Renders DataHub tags, activity logs, groups, status and the info message as Spectre.Console
 * tables and panels. Each method writes to one IAnsiConsole that is fixed at construction: the
 * shared console, or a plain-text console over a given writer. The list methods build a rounded
 * table with bold headers and add one row per item with text fields escaped. Some cells are
 * colored by state, and after writing the table those methods print a total that equals the input
 * list's Count.
 */
using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;
using Spectre.Console;

namespace PELTENOR.Foundry.CLI.DataHub.Output;

/// <summary>
/// Formats DataHub CLI output as Spectre.Console tables.
/// </summary>
public class TableOutputFormatter
{
    /// <summary>
    /// The target stays the same for the formatter's lifetime, so every Write call on one instance
    /// goes to the same destination.
    /// </summary>
    private readonly IAnsiConsole _console;

    /// <summary>
    /// Writes to the console, or as plain text to <paramref name="writer"/> when one is given.
    /// </summary>
    public TableOutputFormatter(TextWriter? writer = null)
    {
        // With ANSI and colors both turned off, markup such as [green] is still parsed but no
        // escape codes reach the writer, so a file receives readable text.
        _console = writer == null ? AnsiConsole.Console : AnsiConsole.Create(new AnsiConsoleSettings
        {
            Ansi = AnsiSupport.No,
            ColorSystem = ColorSystemSupport.NoColors,
            Out = new AnsiConsoleOutput(writer),
        });
    }

    /// <summary>
    /// Tag rows keep the input order; WriteActivityLog and WriteGroups sort their rows.
    /// </summary>
    public void WriteTags(IReadOnlyList<DataHubTagDTO> tags)
    {
        var table = new Table()
            .Border(TableBorder.Rounded)
            .AddColumn("[bold]Alias[/]")
            .AddColumn("[bold]Group[/]")
            .AddColumn("[bold]Address[/]")
            .AddColumn("[bold]Description[/]")
            .AddColumn("[bold]Value[/]")
            .AddColumn("[bold]Quality[/]")
            .AddColumn("[bold]Last Updated[/]")
            .AddColumn("[bold]DataHub Tag Address[/]");

        foreach (var tag in tags)
        {
            // Any quality value other than the three listed falls to white, so new enum members
            // still render.
            var qualityColor = tag.Quality switch
            {
                QualityLevel.Good => "green",
                QualityLevel.Bad => "red",
                QualityLevel.Uncertain => "yellow",
                _ => "white"
            };

            // Tag fields are escaped, so square brackets in them show as text.
            table.AddRow(
                Markup.Escape(tag.Alias),
                Markup.Escape(tag.GroupName),
                Markup.Escape(tag.Address),
                Markup.Escape(tag.Description),
                Markup.Escape(tag.Value),
                $"[{qualityColor}]{tag.Quality}[/]",
                tag.LastUpdatedAt.ToString("yyyy-MM-dd HH:mm:ss"),
                Markup.Escape(tag.DataHubTagAddress)
            );
        }

        _console.Write(table);
        // The leading \n puts a blank line between the table and the total; the count is taken
        // from the list, so it matches the number of rows.
        _console.MarkupLine($"\n[bold]Total tags:[/] {tags.Count}");
    }

    public void WriteActivityLog(IReadOnlyList<DataHubActivityLogDTO> activityLogs)
    {
        var table = new Table()
            .Border(TableBorder.Rounded)
            .AddColumn("[bold]Time Stamp[/]")
            .AddColumn("[bold]IP Address[/]")
            .AddColumn("[bold]Source[/]")
            .AddColumn("[bold]Command[/]")
            .AddColumn("[bold]Parameter[/]")
            .AddColumn("[bold]Result[/]");

        // Rows are sorted by TimeStamp in ascending order; the input list itself is not changed.
        foreach (var log in activityLogs.OrderBy(a => a.TimeStamp))
        {
            table.AddRow(
                log.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss"),
                Markup.Escape(log.IPAddress),
                Markup.Escape(log.Source),
                Markup.Escape(log.Command),
                Markup.Escape(log.Parameter),
                Markup.Escape(log.Result)
            );
        }

        _console.Write(table);
        _console.MarkupLine($"\n[bold]Total activity logs:[/] {activityLogs.Count}");
    }

    /// <summary>
    /// Writes one green rounded panel under the header Last Info Message; unlike the list methods,
    /// it prints no total.
    /// </summary>
    public void WriteInfoMessage(string message)
    {
        // The message is escaped, so brackets in it show as text.
        _console.Write(new Panel(Markup.Escape(message))
            .Header("[bold]Last Info Message[/]")
            .BorderColor(Color.Green)
            .Border(BoxBorder.Rounded)
        );
    }

    public void WriteStatus(DataHubStatus status)
    {
        // NotInitialized and Uninitialized are separate members: the first shows in yellow and the
        // second in orange1. Any unlisted value shows in white.
        var statusColor = status switch
        {
            DataHubStatus.Running => "green",
            DataHubStatus.Error => "red",
            DataHubStatus.NotConfigured or DataHubStatus.NotInitialized => "yellow",
            DataHubStatus.Uninitialized => "orange1",
            _ => "white"
        };

        var table = new Table()
            .Border(TableBorder.Rounded)
            .AddColumn("[bold]Property[/]")
            .AddColumn("[bold]Value[/]");

        // The table always has exactly one row, whose Value cell is the status name in the chosen
        // color.
        table.AddRow("Status", $"[{statusColor}]{status}[/]");

        _console.Write(table);
    }

    public void WriteGroups(IReadOnlyList<DataHubGroupDTO> groups)
    {
        var table = new Table()
            .Border(TableBorder.Rounded)
            .AddColumn("[bold]Group Name[/]")
            .AddColumn("[bold]Group Type[/]")
            .AddColumn("[bold]Topic Name[/]")
            .AddColumn("[bold]Server[/]")
            .AddColumn("[bold]Count[/]")
            .AddColumn("[bold]Update Rate (ms)[/]")
            .AddColumn("[bold]Enabled[/]");

        // Groups are sorted by GroupName with the default string comparer; Enabled is shown below
        // as a green Yes or a red No.
        foreach (var group in groups.OrderBy(g => g.GroupName))
        {
            var enabledColor = group.Enabled ? "green" : "red";

            table.AddRow(
                Markup.Escape(group.GroupName),
                Markup.Escape(group.GroupType),
                Markup.Escape(group.TopicName),
                Markup.Escape(group.Server),
                group.Count.ToString(),
                group.UpdateRate.ToString(),
                $"[{enabledColor}]{(group.Enabled ? "Yes" : "No")}[/]"
            );
        }

        _console.Write(table);
        // The total is groups.Count, so it counts every group in the input, each of which became
        // one row.
        _console.MarkupLine($"\n[bold]Total groups:[/] {groups.Count}");
    }
}
