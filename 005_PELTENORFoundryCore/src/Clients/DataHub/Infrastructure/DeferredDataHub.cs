using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;

/// <summary>
/// A DataHub that gets its client from <c>create</c> on each use, so a client is built only when
/// it is first used, and one that the router dropped on a settings reload is not used again.
/// </summary>
public sealed class DeferredDataHub(Func<Task<IDataHub>> create) : IDataHub
{
    public async Task<IReadOnlyList<DataHubTagDTO>> GetTagsAsync(CancellationToken ct) =>
        await (await create().ConfigureAwait(false)).GetTagsAsync(ct).ConfigureAwait(false);

    public async Task<IReadOnlyList<DataHubTagDTO>> GetTagGroupItemsAsync(string groupName, CancellationToken ct) =>
        await (await create().ConfigureAwait(false)).GetTagGroupItemsAsync(groupName, ct).ConfigureAwait(false);

    public async Task<IReadOnlyList<DataHubTagDTO>> GetUpdatedTagsAsync(DateTime since, CancellationToken ct) =>
        await (await create().ConfigureAwait(false)).GetUpdatedTagsAsync(since, ct).ConfigureAwait(false);

    public async Task<IReadOnlyList<DataHubGroupDTO>> GetGroupsAsync(CancellationToken ct) =>
        await (await create().ConfigureAwait(false)).GetGroupsAsync(ct).ConfigureAwait(false);

    public async Task<IReadOnlyList<DataHubActivityLogDTO>> GetActivityLogAsync(CancellationToken ct) =>
        await (await create().ConfigureAwait(false)).GetActivityLogAsync(ct).ConfigureAwait(false);

    public async Task<string?> GetLastInfoMessageAsync(CancellationToken ct) =>
        await (await create().ConfigureAwait(false)).GetLastInfoMessageAsync(ct).ConfigureAwait(false);

    public async Task<DataHubStatus> GetStatusAsync(CancellationToken ct) =>
        await (await create().ConfigureAwait(false)).GetStatusAsync(ct).ConfigureAwait(false);
}
