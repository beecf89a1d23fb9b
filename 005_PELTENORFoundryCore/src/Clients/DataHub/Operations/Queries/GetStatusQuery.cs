using Microsoft.Extensions.Logging;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;
using PELTENOR.Foundry.Core.Shared.Primitives;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Operations.Queries;

/// <summary>
/// Queries a DataHub for its status.
/// </summary>
public class GetStatusQuery(IDataHubRouter dataHubRouter, ILogger<GetStatusQuery> logger)
{
    public Task<OperationResult<DataHubStatus>> GetStatusAsync(Options options, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(options);
        return DataHubQuery.RunAsync(dataHubRouter, logger, options.DataHubName, "status",
            dataHub => dataHub.GetStatusAsync(ct));
    }

    /// <param name="DataHubName">The name of the DataHub to query.</param>
    public record Options(string DataHubName);
}
