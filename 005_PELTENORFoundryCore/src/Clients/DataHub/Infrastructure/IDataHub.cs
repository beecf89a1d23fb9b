using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;

/// <summary>
/// A client of one DataHub instance.
/// </summary>
public interface IDataHub
{
    Task<IReadOnlyList<DataHubTagDTO>> GetTagsAsync(CancellationToken ct);

    Task<IReadOnlyList<DataHubTagDTO>> GetTagGroupItemsAsync(string groupName, CancellationToken ct);

    /// <summary>
    /// The tags whose value was updated after <paramref name="since"/>.
    /// </summary>
    Task<IReadOnlyList<DataHubTagDTO>> GetUpdatedTagsAsync(DateTime since, CancellationToken ct);

    Task<IReadOnlyList<DataHubGroupDTO>> GetGroupsAsync(CancellationToken ct);

    Task<IReadOnlyList<DataHubActivityLogDTO>> GetActivityLogAsync(CancellationToken ct);

    Task<string?> GetLastInfoMessageAsync(CancellationToken ct);

    Task<DataHubStatus> GetStatusAsync(CancellationToken ct);
}
