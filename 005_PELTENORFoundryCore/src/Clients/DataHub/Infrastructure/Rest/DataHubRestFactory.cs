namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Rest;

/// <summary>
/// Creates the REST DataHub client of an <c>http(s)://</c> endpoint.
/// </summary>
public sealed class DataHubRestFactory : IDataHubRestFactory
{
    public IDataHub Create(DataHubEndpoint endpoint) => new DataHubRestClient(endpoint);
}
