namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Legacy;

/// <summary>
/// Creates the legacy TCP DataHub client of a <c>tcp://</c> endpoint.
/// </summary>
public sealed class DataHubLegacyFactory : IDataHubLegacyFactory
{
    public IDataHub Create(DataHubEndpoint endpoint) => new DataHubLegacyClient(endpoint);
}
