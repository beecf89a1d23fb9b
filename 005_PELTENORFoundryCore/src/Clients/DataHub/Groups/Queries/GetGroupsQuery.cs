using Microsoft.Extensions.Logging;
using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Shared.Primitives;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Groups.Queries;

/// <summary>
/// Queries a DataHub for its tag groups.
/// </summary>
public class GetGroupsQuery(IDataHubRouter dataHubRouter, ILogger<GetGroupsQuery> logger)
{
    public Task<OperationResult<IReadOnlyList<DataHubGroupDTO>>> GetGroupsAsync(Options options, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(options);
        return DataHubQuery.RunAsync(dataHubRouter, logger, options.DataHubName, "groups",
            dataHub => dataHub.GetGroupsAsync(ct));
    }

    /// <param name="DataHubName">The name of the DataHub to query.</param>
    public record Options(string DataHubName);
}
