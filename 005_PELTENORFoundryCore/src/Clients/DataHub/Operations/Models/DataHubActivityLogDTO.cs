namespace PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;

/// <summary>
/// One request a DataHub served: when, from which address and source, the command with its
/// parameter, and its result.
/// </summary>
public record DataHubActivityLogDTO(
    DateTime TimeStamp,
    string IPAddress,
    string Source,
    string Command,
    string Parameter,
    string Result
);
