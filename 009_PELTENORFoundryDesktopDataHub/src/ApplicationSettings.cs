using System.Text.Json;
using System.Text.Json.Nodes;
using PELTENOR.Foundry.Core.Bootstrap.Hosting;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Shared.Primitives;

namespace PELTENOR.Foundry.Desktop.DataHub;

/// <summary>
/// Saves the server connections to settings.connections.json, the file whose
/// DataHubConnectionOptions section the host binds (the router reloads it when it changes) and the
/// CLI reads. Names are compared regardless of case, as the router compares them.
/// </summary>
public static class ApplicationSettings
{
    internal const string ApplicationName = "QWDataHubClient";

    internal const string ConnectionsFileName = "settings.connections.json";

    internal static string ConnectionsFilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        new FoundryHostOptions().Company,
        ApplicationName,
        ConnectionsFileName);

    /// <summary>
    /// Replaces the entry named <paramref name="originalName"/> (a rename when the names differ), or
    /// without it the entry of the endpoint's own name; with no such entry the endpoint is added. A
    /// name that another entry already has is refused.
    /// </summary>
    public static OperationResult SaveToAppSettings(DataHubEndpointOptions endpoint, string? originalName = null)
    {
        ArgumentNullException.ThrowIfNull(endpoint);
        return UpdateEndpoints(endpoints =>
        {
            int index = IndexOf(endpoints, originalName ?? endpoint.Name);
            int sameName = IndexOf(endpoints, endpoint.Name);
            if (sameName >= 0 && sameName != index)
            {
                return $"A DataHub named '{endpoint.Name}' already exists.";
            }

            var entry = new JsonObject
            {
                ["Name"] = endpoint.Name,
                ["Address"] = endpoint.Address,
                ["EncodingName"] = endpoint.EncodingName,
            };
            if (index >= 0)
            {
                endpoints[index] = entry;
            }
            else
            {
                endpoints.Add(entry);
            }

            return null;
        });
    }

    public static OperationResult RemoveEndpointFromSettings(string name) => UpdateEndpoints(endpoints =>
    {
        int index = IndexOf(endpoints, name);
        if (index < 0)
        {
            return $"No DataHub named '{name}' in {ConnectionsFileName}.";
        }

        endpoints.RemoveAt(index);
        return null;
    });

    /// <summary>
    /// Hands the file's endpoint list (empty when there is no file yet) to <paramref name="change"/>
    /// and writes the file back, keeping its other content, unless the change returns an error.
    /// </summary>
    private static OperationResult UpdateEndpoints(Func<JsonArray, string?> change)
    {
        try
        {
            var path = ConnectionsFilePath;
            var root = File.Exists(path)
                ? JsonNode.Parse(File.ReadAllText(path), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }) as JsonObject ?? []
                : [];
            if (root[DataHubConnectionOptions.SectionName] is not JsonObject section)
            {
                root[DataHubConnectionOptions.SectionName] = section = [];
            }

            if (section["Endpoints"] is not JsonArray endpoints)
            {
                section["Endpoints"] = endpoints = [];
            }

            if (change(endpoints) is { } error)
            {
                return OperationResult.Failure(error);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            return OperationResult.Success();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or InvalidOperationException)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    private static int IndexOf(JsonArray endpoints, string name)
        => endpoints.ToList().FindIndex(entry => string.Equals((string?)entry?["Name"], name, StringComparison.OrdinalIgnoreCase));
}
