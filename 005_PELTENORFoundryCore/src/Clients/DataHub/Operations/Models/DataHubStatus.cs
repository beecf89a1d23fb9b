namespace PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;

/// <summary>
/// The state a DataHub reports; <see cref="Unknown"/> until one is known.
/// </summary>
public enum DataHubStatus
{
    Unknown,
    Starting,
    Running,
    Stopping,
    Stopped,
    DataHubNotAvailable,
    Error,
    NotConfigured,
    NotInitialized,
    Uninitialized
}
