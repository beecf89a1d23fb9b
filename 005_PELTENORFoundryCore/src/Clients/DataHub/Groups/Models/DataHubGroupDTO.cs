/*
 * Positional record holding one group's settings, where equality compares all eight values.
 */
namespace PELTENOR.Foundry.Core.Clients.DataHub.Groups.Models;

public record DataHubGroupDTO(
    string GroupName,
    string GroupType,
    string TopicName,
    string Server,
    int Count,
    int DeadBand,
    int UpdateRate,
    bool Enabled
);
