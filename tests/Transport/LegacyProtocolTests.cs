using System.Text;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Legacy;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;
using Xunit;

namespace Tests.Transport;

/// <summary>
/// The legacy TCP client's rules: request lines, the end of a reply, record fields, ERROR replies
/// and the endpoint's encoding.
/// </summary>
public class LegacyProtocolTests
{
    private static readonly Encoding Windows1252 = Encoding.GetEncoding("windows-1252");
    private static readonly CancellationToken None = CancellationToken.None;

    private static IDataHub Client(ScriptedServer server, string encodingName) =>
        new DataHubLegacyFactory().Create(
            new DataHubEndpoint("Plant", new Uri($"tcp://127.0.0.1:{server.Port}"), encodingName));

    [Fact]
    public async Task Records_are_parsed_field_by_field()
    {
        using var server = new ScriptedServer("\r\n",
            Windows1252.GetBytes("OK\r\nBoiler\tMode\tR3\tMode\tAuto\tWarning\t\tBoiler.Mode\r\n" +
                "Boiler\tT\tR1\tTemp\t71.5\tGood\t2024-05-01T12:30:05\tBoiler.T\r\n.\r\n"),
            Windows1252.GetBytes("OK\r\nBoiler\tDDE\tBOILER\tPLC1\t3\t5\t1000\t0\r\n.\r\n"),
            Windows1252.GetBytes("OK\r\n2024-05-01T12:30:06\t10.0.0.7\tTCP\tTAGS\tBoiler\tOK (2)\r\n.\r\n"),
            Windows1252.GetBytes("OK\r\nStopping\r\n.\r\n"));
        var client = Client(server, "windows-1252");

        var tags = await client.GetUpdatedTagsAsync(new DateTime(2024, 5, 1, 12, 0, 0), None);
        var group = Assert.Single(await client.GetGroupsAsync(None));
        var activity = Assert.Single(await client.GetActivityLogAsync(None));
        var status = await client.GetStatusAsync(None);

        Assert.Equal("UPDATED\t2024-05-01T12:00:00\r\n", Windows1252.GetString(server.Requests[0]));
        Assert.Equal(("Boiler", "Mode", "R3", "Auto", QualityLevel.Warning, default(DateTime), "Boiler.Mode"),
            (tags[0].GroupName, tags[0].Alias, tags[0].Address, tags[0].Value, tags[0].Quality, tags[0].LastUpdatedAt,
                tags[0].DataHubTagAddress));
        Assert.Equal(new DateTime(2024, 5, 1, 12, 30, 5), tags[1].LastUpdatedAt);
        Assert.Equal(("PLC1", 3, 5, 1000, false), (group.Server, group.Count, group.DeadBand, group.UpdateRate, group.Enabled));
        Assert.Equal(("10.0.0.7", "TAGS", "Boiler", "OK (2)"), (activity.IPAddress, activity.Command, activity.Parameter, activity.Result));
        Assert.Equal(DataHubStatus.Stopping, status);
    }

    [Fact]
    public async Task Error_replies_and_short_records_fail_with_their_message()
    {
        using var server = new ScriptedServer("\r\n",
            Windows1252.GetBytes("ERROR\tUnknown group 'Oven'.\r\n.\r\n"),
            Windows1252.GetBytes("OK\r\nBoiler\tT\tR1\r\n.\r\n"));
        var client = Client(server, "windows-1252");

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => client.GetTagGroupItemsAsync("Oven", None));
        var format = await Assert.ThrowsAsync<FormatException>(() => client.GetTagsAsync(None));

        Assert.Equal("DataHub 'Plant' answered TAGS with an error: Unknown group 'Oven'.", error.Message);
        Assert.Contains("tag record of 3 fields instead of 8", format.Message);
    }

    [Fact]
    public async Task Request_and_reply_use_the_endpoints_encoding()
    {
        const string reply = "OK\r\nKessel°\tT\tR1\tTemperatur [°C]\t71\tGood\t\tKessel°.T\r\n.\r\n";
        using var server = new ScriptedServer("\r\n", Windows1252.GetBytes(reply), Encoding.UTF8.GetBytes(reply));

        var ansi = Assert.Single(await Client(server, "windows-1252").GetTagGroupItemsAsync("Kessel°", None));
        // The two bytes of each UTF-8 "°" arrive in separate reads.
        var utf8 = Assert.Single(await Client(server, "utf-8").GetTagGroupItemsAsync("Kessel°", None));

        Assert.Equal(Windows1252.GetBytes("TAGS\tKessel°\r\n"), server.Requests[0]);
        Assert.Equal(Encoding.UTF8.GetBytes("TAGS\tKessel°\r\n"), server.Requests[1]);
        Assert.Equal("Temperatur [°C]", ansi.Description);
        Assert.Equal("Temperatur [°C]", utf8.Description);
    }
}
