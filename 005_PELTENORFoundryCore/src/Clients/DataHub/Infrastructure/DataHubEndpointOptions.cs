namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;

/// <summary>
/// One configured DataHub: its name, its address (<c>tcp://</c>, <c>http(s)://</c> or
/// <c>mock://</c>) and, for the legacy TCP protocol, the text encoding (UTF-8 when empty).
/// </summary>
public class DataHubEndpointOptions
{
    public string Name { get; set; } = string.Empty;

    public string Address { get; set; } = string.Empty;

    public string? EncodingName { get; set; }
}
