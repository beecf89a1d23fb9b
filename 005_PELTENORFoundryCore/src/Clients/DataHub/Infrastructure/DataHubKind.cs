namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;

/// <summary>
/// The client kind the router picks from an endpoint's address scheme.
/// </summary>
public enum DataHubKind
{
    Rest,
    LegacyTcp,
    Mock
}
