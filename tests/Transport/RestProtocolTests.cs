using System.Text;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Rest;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;
using Xunit;

namespace Tests.Transport;

/// <summary>
/// The REST client's rules: request paths under the address, camelCase JSON with enum names, and
/// a reply other than 2xx as an error with its text.
/// </summary>
public class RestProtocolTests
{
    private static byte[] Reply(string status, string body) => Encoding.UTF8.GetBytes(
        $"HTTP/1.1 {status}\r\nContent-Type: application/json\r\nContent-Length: {Encoding.UTF8.GetByteCount(body)}\r\n" +
        $"Connection: close\r\n\r\n{body}");

    [Fact]
    public async Task Tags_are_read_from_json_and_other_replies_than_2xx_fail_with_their_text()
    {
        using var server = new ScriptedServer("\r\n\r\n",
            Reply("200 OK", """[{"groupName":"Line 1","alias":"Speed","address":"R1","description":"Speed","value":"12","quality":"Warning","lastUpdatedAt":"2024-05-01T12:30:05","dataHubTagAddress":"Line 1.Speed"}]"""),
            Reply("503 Service Unavailable", "Reloading groups"));
        using var client = (DataHubRestClient)new DataHubRestFactory().Create(
            new DataHubEndpoint("Plant", new Uri($"http://127.0.0.1:{server.Port}/hub"), "utf-8"));

        var tag = Assert.Single(await client.GetTagGroupItemsAsync("Line 1", CancellationToken.None));
        var error = await Assert.ThrowsAnyAsync<Exception>(() => client.GetStatusAsync(CancellationToken.None));

        Assert.StartsWith("GET /hub/api/tags?group=Line%201 HTTP/1.1", Encoding.UTF8.GetString(server.Requests[0]));
        Assert.Equal(("Line 1", "Speed", QualityLevel.Warning, new DateTime(2024, 5, 1, 12, 30, 5), "Line 1.Speed"),
            (tag.GroupName, tag.Alias, tag.Quality, tag.LastUpdatedAt, tag.DataHubTagAddress));
        Assert.StartsWith("GET /hub/api/status ", Encoding.UTF8.GetString(server.Requests[1]));
        Assert.Equal("DataHub 'Plant' answered api/status with 503 Service Unavailable: Reloading groups", error.Message);
    }
}
