namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;

/// <summary>
/// Creates the mock (<c>mock://</c>) DataHub client of an endpoint.
/// </summary>
public interface IDataHubMockFactory
{
    IDataHub Create(DataHubEndpoint endpoint);
}
