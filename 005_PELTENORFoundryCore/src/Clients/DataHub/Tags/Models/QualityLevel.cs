namespace PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;

/// <summary>
/// The quality of a tag's value; <see cref="Unknown"/> until the DataHub reports one.
/// </summary>
public enum QualityLevel
{
    Unknown,
    Good,
    Uncertain,
    Warning,
    Bad
}
