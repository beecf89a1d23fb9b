using PELTENOR.Foundry.Core.Shared.Primitives;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;

/// <summary>
/// Hands out the DataHub client of a configured endpoint by its name.
/// </summary>
public interface IDataHubRouter : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// The client of the endpoint named <paramref name="endpointName"/> (any case), or a failure
    /// for a blank or unknown name.
    /// </summary>
    OperationResult<IDataHub> For(string endpointName);
}
