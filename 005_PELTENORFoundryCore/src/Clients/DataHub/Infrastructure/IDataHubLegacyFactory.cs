namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;

/// <summary>
/// Creates the legacy TCP (<c>tcp://</c>) DataHub client of an endpoint.
/// </summary>
public interface IDataHubLegacyFactory
{
    IDataHub Create(DataHubEndpoint endpoint);
}
