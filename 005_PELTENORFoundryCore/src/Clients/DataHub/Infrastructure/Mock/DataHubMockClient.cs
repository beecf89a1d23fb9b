using System.Globalization;
using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Mock;

/// <summary>
/// An in-memory DataHub for <c>mock://</c> endpoints, to try the programs without a DataHub
/// server. It is always running and holds two groups of tags whose values follow the clock: a tag
/// with an update period of N seconds takes a new value every N seconds, so the updated-tags call
/// finds the ones that changed. Its activity log records the calls made on it.
/// </summary>
public sealed class DataHubMockClient : IDataHub
{
    private sealed record MockTag(string Group, string Alias, string Address, string Description,
        int PeriodSeconds, QualityLevel Quality);

    private static readonly MockTag[] Tags =
    [
        new("Boiler", "Temperature", "40001", "Temperature [C]", 1, QualityLevel.Good),
        new("Boiler", "Pressure", "40002", "Pressure [bar]", 2, QualityLevel.Good),
        new("Boiler", "Level", "40003", "Water level [%]", 10, QualityLevel.Uncertain),
        new("Line1", "Speed", "40101", "Conveyor speed [m/min]", 5, QualityLevel.Good),
        new("Line1", "Counter", "40102", "Parts produced", 1, QualityLevel.Good),
        new("Line1", "Scale", "40103", "Scale weight [kg]", 3600, QualityLevel.Bad),
    ];

    private readonly DataHubEndpoint _endpoint;
    private readonly DateTime _startedAt = DateTime.Now;
    private readonly List<DataHubActivityLogDTO> _activityLog = [];

    public DataHubMockClient(DataHubEndpoint endpoint)
    {
        ArgumentNullException.ThrowIfNull(endpoint);
        _endpoint = endpoint;
    }

    public Task<IReadOnlyList<DataHubTagDTO>> GetTagsAsync(CancellationToken ct) =>
        Reply("TAGS", string.Empty, ct, ReadTags(_ => true));

    public Task<IReadOnlyList<DataHubTagDTO>> GetTagGroupItemsAsync(string groupName, CancellationToken ct) =>
        Reply("TAGS", groupName, ct,
            ReadTags(t => string.Equals(t.GroupName, groupName, StringComparison.OrdinalIgnoreCase)));

    public Task<IReadOnlyList<DataHubTagDTO>> GetUpdatedTagsAsync(DateTime since, CancellationToken ct) =>
        Reply("UPDATED", since.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), ct,
            ReadTags(t => t.LastUpdatedAt > since));

    public Task<IReadOnlyList<DataHubGroupDTO>> GetGroupsAsync(CancellationToken ct) =>
        Reply("GROUPS", string.Empty, ct, (IReadOnlyList<DataHubGroupDTO>)Tags
            .GroupBy(t => t.Group)
            .Select(g => new DataHubGroupDTO(g.Key, "Mock", g.Key, _endpoint.Address.Host, g.Count(), 0,
                g.Min(t => t.PeriodSeconds) * 1000, true))
            .ToList());

    public Task<IReadOnlyList<DataHubActivityLogDTO>> GetActivityLogAsync(CancellationToken ct)
    {
        // The call is recorded first, so the log it returns already holds it.
        Reply("ACTIVITY", string.Empty, ct, 0);
        lock (_activityLog)
        {
            return Task.FromResult<IReadOnlyList<DataHubActivityLogDTO>>(_activityLog.ToList());
        }
    }

    public Task<string?> GetLastInfoMessageAsync(CancellationToken ct) =>
        Reply("INFO", string.Empty, ct,
            (string?)$"Mock DataHub '{_endpoint.Name}' running since {_startedAt:yyyy-MM-dd HH:mm:ss}.");

    public Task<DataHubStatus> GetStatusAsync(CancellationToken ct) =>
        Reply("STATUS", string.Empty, ct, DataHubStatus.Running);

    private IReadOnlyList<DataHubTagDTO> ReadTags(Func<DataHubTagDTO, bool> filter)
    {
        var now = DateTimeOffset.Now.ToUnixTimeSeconds();
        return Tags
            .Select(t =>
            {
                // The value counts the periods since 1970, so it changes once a period.
                var step = now / t.PeriodSeconds;
                var updatedAt = DateTimeOffset.FromUnixTimeSeconds(step * t.PeriodSeconds).LocalDateTime;
                return new DataHubTagDTO(t.Group, t.Alias, t.Address, t.Description,
                    (step % 1000).ToString(CultureInfo.InvariantCulture), t.Quality, updatedAt,
                    $"{t.Group}.{t.Alias}");
            })
            .Where(filter)
            .ToList();
    }

    private Task<T> Reply<T>(string command, string parameter, CancellationToken ct, T result)
    {
        ct.ThrowIfCancellationRequested();
        lock (_activityLog)
        {
            _activityLog.Add(new DataHubActivityLogDTO(DateTime.Now, "127.0.0.1", "Mock", command, parameter,
                result is System.Collections.ICollection items ? $"OK ({items.Count})" : "OK"));
        }

        return Task.FromResult(result);
    }
}
