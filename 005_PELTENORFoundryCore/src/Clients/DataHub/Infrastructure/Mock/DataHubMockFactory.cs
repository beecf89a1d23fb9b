namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Mock;

/// <summary>
/// Creates the in-memory DataHub of a <c>mock://</c> endpoint.
/// </summary>
public sealed class DataHubMockFactory : IDataHubMockFactory
{
    public IDataHub Create(DataHubEndpoint endpoint) => new DataHubMockClient(endpoint);
}
