namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;

/// <summary>
/// Creates the REST (<c>http(s)://</c>) DataHub client of an endpoint.
/// </summary>
public interface IDataHubRestFactory
{
    IDataHub Create(DataHubEndpoint endpoint);
}
