using Microsoft.Extensions.Logging;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Shared.Primitives;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Operations.Queries;

/// <summary>
/// Queries a DataHub for its last info message; a DataHub without one gives null.
/// </summary>
public class GetLastInfoMessageQuery(IDataHubRouter dataHubRouter, ILogger<GetLastInfoMessageQuery> logger)
{
    public Task<OperationResult<string?>> GetLastInfoMessageAsync(Options options, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(options);
        return DataHubQuery.RunAsync(dataHubRouter, logger, options.DataHubName, "last info message",
            dataHub => dataHub.GetLastInfoMessageAsync(ct));
    }

    /// <param name="DataHubName">The name of the DataHub to query.</param>
    public record Options(string DataHubName);
}
