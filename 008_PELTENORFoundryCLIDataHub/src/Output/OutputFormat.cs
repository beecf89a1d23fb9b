/*
 * Formats the listing commands accept for --format; Table is their default.
 */
namespace PELTENOR.Foundry.CLI.DataHub.Output;

public enum OutputFormat
{
    Json,
    Table,
    Csv
}
