using Microsoft.Extensions.Logging;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;
using PELTENOR.Foundry.Core.Shared.Primitives;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Tags.Queries;

/// <summary>
/// Queries a DataHub for the tags updated after a point in time.
/// </summary>
public class GetUpdatedTagsQuery(IDataHubRouter dataHubRouter, ILogger<GetUpdatedTagsQuery> logger)
{
    public Task<OperationResult<IReadOnlyList<DataHubTagDTO>>> GetTagsAsync(Options options, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(options);
        return DataHubQuery.RunAsync(dataHubRouter, logger, options.DataHubName, "updated tags",
            dataHub => dataHub.GetUpdatedTagsAsync(options.Since, ct));
    }

    /// <param name="DataHubName">The name of the DataHub to query.</param>
    /// <param name="Since">Tags updated after this time are returned.</param>
    public record Options(string DataHubName, DateTime Since);
}
