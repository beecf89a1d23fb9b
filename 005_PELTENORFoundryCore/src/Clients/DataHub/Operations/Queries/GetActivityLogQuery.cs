using Microsoft.Extensions.Logging;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;
using PELTENOR.Foundry.Core.Shared.Primitives;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Operations.Queries;

/// <summary>
/// Queries a DataHub for its activity log.
/// </summary>
public class GetActivityLogQuery(IDataHubRouter dataHubRouter, ILogger<GetActivityLogQuery> logger)
{
    public Task<OperationResult<IReadOnlyList<DataHubActivityLogDTO>>> GetActivityLogAsync(Options options, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(options);
        return DataHubQuery.RunAsync(dataHubRouter, logger, options.DataHubName, "activity log",
            dataHub => dataHub.GetActivityLogAsync(ct));
    }

    /// <param name="DataHubName">The name of the DataHub to query.</param>
    public record Options(string DataHubName);
}
