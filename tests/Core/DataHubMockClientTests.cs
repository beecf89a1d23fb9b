using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Mock;
using Xunit;

namespace Tests.Core;

public class DataHubMockClientTests
{
    [Fact]
    public async Task Tags_change_with_the_clock_and_calls_are_logged()
    {
        var mock = new DataHubMockClient(new DataHubEndpoint("Mock", new Uri("mock://local"), "utf-8"));
        var ct = CancellationToken.None;

        var before = await mock.GetTagGroupItemsAsync("boiler", ct);
        var since = before[0].LastUpdatedAt;
        await Task.Delay(1100);
        var updated = await mock.GetUpdatedTagsAsync(since, ct);

        Assert.Equal(["Boiler"], before.Select(t => t.GroupName).Distinct());
        // Temperature changes every second; the hourly Scale tag has not changed since.
        var temperature = Assert.Single(updated, t => t.Alias == "Temperature");
        Assert.NotEqual(before[0].Value, temperature.Value);
        Assert.DoesNotContain(updated, t => t.LastUpdatedAt <= since);
        Assert.Equal(["TAGS", "UPDATED", "ACTIVITY"], (await mock.GetActivityLogAsync(ct)).Select(a => a.Command));
    }
}
