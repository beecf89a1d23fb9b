namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;

/// <summary>
/// The configured DataHub endpoints, bound from the section <see cref="SectionName"/> of
/// settings.connections.json.
/// </summary>
public class DataHubConnectionOptions
{
    public const string SectionName = "DataHubConnectionOptions";

    public List<DataHubEndpointOptions> Endpoints { get; set; } = new();
}
