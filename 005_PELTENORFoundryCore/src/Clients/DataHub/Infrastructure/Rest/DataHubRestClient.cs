using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Rest;

/// <summary>
/// A client of the DataHub's REST interface at an <c>http(s)://</c> endpoint: GET requests under
/// <c>{address}/api/</c> answered with camelCase JSON of the DTOs, enums as names. A reply other
/// than 2xx is an error with its text.
/// </summary>
public sealed class DataHubRestClient : IDataHub, IDisposable
{
    private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// A tag as the JSON names it: <see cref="DataHubTagDTO"/>'s constructor calls the group
    /// <c>group</c>, its property <c>GroupName</c>.
    /// </summary>
    private sealed record TagJson(string GroupName, string Alias, string Address, string Description, string Value,
        QualityLevel Quality, DateTime LastUpdatedAt, string DataHubTagAddress);

    private sealed record StatusJson(DataHubStatus Status);

    private sealed record InfoJson(string? Message);

    private readonly DataHubEndpoint _endpoint;
    private readonly HttpClient _http;

    public DataHubRestClient(DataHubEndpoint endpoint)
    {
        ArgumentNullException.ThrowIfNull(endpoint);
        _endpoint = endpoint;
        // The trailing slash keeps a base path of the address in front of "api/".
        _http = new HttpClient { BaseAddress = new Uri(endpoint.Address.AbsoluteUri.TrimEnd('/') + "/") };
    }

    public Task<IReadOnlyList<DataHubTagDTO>> GetTagsAsync(CancellationToken ct) => GetTagsAsync("api/tags", ct);

    public Task<IReadOnlyList<DataHubTagDTO>> GetTagGroupItemsAsync(string groupName, CancellationToken ct) =>
        GetTagsAsync("api/tags?group=" + Uri.EscapeDataString(groupName), ct);

    public Task<IReadOnlyList<DataHubTagDTO>> GetUpdatedTagsAsync(DateTime since, CancellationToken ct) =>
        GetTagsAsync("api/tags/updated?since=" +
            Uri.EscapeDataString(since.ToString(TimeFormat, CultureInfo.InvariantCulture)), ct);

    public async Task<IReadOnlyList<DataHubGroupDTO>> GetGroupsAsync(CancellationToken ct) =>
        await GetAsync<List<DataHubGroupDTO>>("api/groups", ct).ConfigureAwait(false);

    public async Task<IReadOnlyList<DataHubActivityLogDTO>> GetActivityLogAsync(CancellationToken ct) =>
        await GetAsync<List<DataHubActivityLogDTO>>("api/activity", ct).ConfigureAwait(false);

    public async Task<string?> GetLastInfoMessageAsync(CancellationToken ct) =>
        (await GetAsync<InfoJson>("api/info", ct).ConfigureAwait(false)).Message;

    public async Task<DataHubStatus> GetStatusAsync(CancellationToken ct) =>
        (await GetAsync<StatusJson>("api/status", ct).ConfigureAwait(false)).Status;

    public void Dispose() => _http.Dispose();

    private async Task<IReadOnlyList<DataHubTagDTO>> GetTagsAsync(string path, CancellationToken ct) =>
        (await GetAsync<List<TagJson>>(path, ct).ConfigureAwait(false))
            .Select(t => new DataHubTagDTO(t.GroupName, t.Alias, t.Address, t.Description, t.Value, t.Quality,
                t.LastUpdatedAt, t.DataHubTagAddress))
            .ToList();

    private async Task<T> GetAsync<T>(string path, CancellationToken ct)
    {
        HttpResponseMessage response;
        try
        {
            response = await _http.GetAsync(path, ct).ConfigureAwait(false);
        }
        catch (HttpRequestException ex)
        {
            throw new HttpRequestException(
                $"Cannot reach DataHub '{_endpoint.Name}' at {_endpoint.Address}: {ex.GetBaseException().Message}", ex);
        }

        using (response)
        {
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(
                    $"DataHub '{_endpoint.Name}' answered {path} with {(int)response.StatusCode} {response.ReasonPhrase}: {text}");
            }

            return JsonSerializer.Deserialize<T>(text, JsonOptions)
                ?? throw new JsonException($"DataHub '{_endpoint.Name}' answered {path} with no data.");
        }
    }
}
