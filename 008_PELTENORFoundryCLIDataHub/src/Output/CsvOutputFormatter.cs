/*
 * Turns tag, activity-log and group DTO lists into CSV on a writer the caller supplies. Each
 * method maps every DTO to a private record. CsvHelper writes one header row from that record's
 * property names, then one row per item, so the record declarations set both column names and
 * column order. An empty list still produces the header row.
 */
using System.Globalization;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Models;
using CsvHelper;
using CsvHelper.Configuration;


namespace PELTENOR.Foundry.CLI.DataHub.Output;

public class CsvOutputFormatter
{
    /// <summary>
    /// Invariant culture keeps numbers the same on every machine. All three methods share this one
    /// configuration.
    /// </summary>
    private static readonly CsvConfiguration DefaultConfig = new(CultureInfo.InvariantCulture)
    {
        HasHeaderRecord = true,
        NewLine = Environment.NewLine,
    };

    public void WriteTags(IReadOnlyList<DataHubTagDTO> tags, TextWriter writer)
    {
        // Disposing the CsvWriter flushes pending rows, and leaveOpen keeps the caller's writer
        // open, so the caller still owns and closes it.
        using var csv = new CsvWriter(writer, DefaultConfig, leaveOpen: true);

        csv.WriteHeader<DataHubTagCsvRecord>();
        // NextRecord ends the header line; without it, the first data row would run onto the
        // header.
        csv.NextRecord();

        foreach (var tag in tags)
        {
            // Tags keep their input order. Timestamps become 24-hour text with seconds but no
            // fraction or offset.
            var row = new DataHubTagCsvRecord(
                tag.Alias,
                tag.GroupName,
                tag.Address,
                tag.Description,
                tag.Value,
                tag.Quality.ToString(),
                tag.LastUpdatedAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                tag.DataHubTagAddress);
            csv.WriteRecord(row);
            csv.NextRecord();
        }
    }

    public void WriteActivityLog(IReadOnlyList<DataHubActivityLogDTO> activityLogs, TextWriter writer)
    {
        using var csv = new CsvWriter(writer, DefaultConfig, leaveOpen: true);

        csv.WriteHeader<DataHubActivityLogCsvRecord>();
        csv.NextRecord();

        // OrderBy is stable, so entries with equal timestamps keep their input order.
        foreach (var log in activityLogs.OrderBy(a => a.TimeStamp))
        {
            var row = new DataHubActivityLogCsvRecord(
                log.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                log.IPAddress,
                log.Source,
                log.Command,
                log.Parameter,
                log.Result);
            csv.WriteRecord(row);
            csv.NextRecord();
        }
    }

    public void WriteGroups(IReadOnlyList<DataHubGroupDTO> groups, TextWriter writer)
    {
        using var csv = new CsvWriter(writer, DefaultConfig, leaveOpen: true);

        csv.WriteHeader<DataHubGroupCsvRecord>();
        csv.NextRecord();

        foreach (var g in groups.OrderBy(g => g.GroupName))
        {
            var row = new DataHubGroupCsvRecord(g.GroupName, g.GroupType, g.TopicName, g.Server, g.Count, g.UpdateRate, g.Enabled);
            csv.WriteRecord(row);
            csv.NextRecord();
        }
    }

    /// <summary>Explicit CSV row representing a tag — columns are in declaration order.</summary>
    private sealed record DataHubTagCsvRecord(
        string Alias,
        string Group,
        string Address,
        string Description,
        string Value,
        string Quality,
        string LastUpdated,
        string DataHubTagAddress);

    private sealed record DataHubActivityLogCsvRecord(
        string TimeStamp,
        string IPAddress,
        string Source,
        string Command,
        string Parameter,
        string Result);

    /// <summary>
    /// Column headers follow these property names, so the UpdateRate value appears under
    /// "UpdateRateMs".
    /// </summary>
    private sealed record DataHubGroupCsvRecord(
        string GroupName,
        string GroupType,
        string TopicName,
        string Server,
        int Count,
        int UpdateRateMs,
        bool Enabled);
}
