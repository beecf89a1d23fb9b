namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Legacy;

/// <summary>
/// Creates the legacy TCP DataHub client of a <c>tcp://</c> endpoint.
/// </summary>
public sealed class DataHubLegacyFactory : IDataHubLegacyFactory
{
    public IDataHub Create(DataHubEndpoint endpoint) =>
        throw new NotSupportedException($"The legacy TCP DataHub client is not available for '{endpoint.Name}'.");
}
