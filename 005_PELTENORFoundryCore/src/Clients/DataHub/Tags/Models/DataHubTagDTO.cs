namespace PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;

/// <summary>
/// One tag of a DataHub group with its last value. <see cref="LastUpdatedAt"/> is
/// <c>default</c> when the value was never updated.
/// </summary>
public class DataHubTagDTO(
    string group,
    string alias,
    string address,
    string description,
    string value,
    QualityLevel quality,
    DateTime lastUpdatedAt,
    string dataHubTagAddress)
{
    public string GroupName { get; } = group;

    public string Alias { get; } = alias;

    public string Address { get; } = address;

    public string Description { get; } = description;

    public string Value { get; } = value;

    public QualityLevel Quality { get; } = quality;

    public DateTime LastUpdatedAt { get; } = lastUpdatedAt;

    /// <summary>
    /// The address by which the DataHub itself names the tag.
    /// </summary>
    public string DataHubTagAddress { get; } = dataHubTagAddress;
}
