using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using PELTENOR.Foundry.Core.Bootstrap.Hosting;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Mock;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Queries;
using Tests.Cli;
using Xunit;

namespace Tests.Core;

public class DataHubRouterTests
{
    /// <summary>Records which factory the router asked, and with which endpoint.</summary>
    private sealed class Factories : IDataHubLegacyFactory, IDataHubRestFactory, IDataHubMockFactory
    {
        public readonly List<(DataHubKind Kind, DataHubEndpoint Endpoint)> Created = [];
        public int FailuresLeft;

        IDataHub IDataHubLegacyFactory.Create(DataHubEndpoint endpoint) => Add(DataHubKind.LegacyTcp, endpoint);
        IDataHub IDataHubRestFactory.Create(DataHubEndpoint endpoint) => Add(DataHubKind.Rest, endpoint);
        IDataHub IDataHubMockFactory.Create(DataHubEndpoint endpoint) => Add(DataHubKind.Mock, endpoint);

        private IDataHub Add(DataHubKind kind, DataHubEndpoint endpoint)
        {
            if (FailuresLeft > 0)
            {
                FailuresLeft--;
                throw new InvalidOperationException("Factory failed.");
            }

            Created.Add((kind, endpoint));
            return new DataHubMockClient(endpoint);
        }
    }

    private static DataHubRouter CreateRouter(Factories factories, params (string Name, string Address)[] endpoints)
    {
        var options = new ServiceCollection()
            .Configure<DataHubConnectionOptions>(o => o.Endpoints.AddRange(endpoints.Select(e =>
                new DataHubEndpointOptions { Name = e.Name, Address = e.Address })))
            .BuildServiceProvider()
            .GetRequiredService<IOptionsMonitor<DataHubConnectionOptions>>();
        return new DataHubRouter(options, factories, factories, factories);
    }

    [Fact]
    public void Blank_unknown_or_invalid_names_fail_and_names_ignore_case()
    {
        using var router = CreateRouter(new Factories(), ("Main", "mock://main"), ("Broken", "not a uri"));

        Assert.False(router.For("").IsSuccess);
        Assert.False(router.For(" ").IsSuccess);
        Assert.Equal("Unknown DataHub endpoint 'Other'.", router.For("Other").Error);
        Assert.False(router.For("Broken").IsSuccess);
        Assert.True(router.For("MAIN").IsSuccess);
    }

    [Fact]
    public async Task Scheme_picks_the_factory_and_the_client_is_created_once()
    {
        var factories = new Factories();
        using var router = CreateRouter(factories, ("Tcp", "tcp://127.0.0.1:6000"), ("Http", "http://localhost:5000"),
            ("Https", "https://localhost:5001"), ("Mock", "mock://local"), ("Ftp", "ftp://localhost"));

        foreach (var name in new[] { "Tcp", "Http", "Https", "Mock", "Mock" })
        {
            await router.For(name).Value!.GetStatusAsync(CancellationToken.None);
        }

        Assert.Equal([DataHubKind.LegacyTcp, DataHubKind.Rest, DataHubKind.Rest, DataHubKind.Mock],
            factories.Created.Select(c => c.Kind));
        // Without an encoding in the settings, the endpoint gets UTF-8 under a name GetEncoding takes.
        Assert.Equal("utf-8", System.Text.Encoding.GetEncoding(factories.Created[0].Endpoint.EncodingName).WebName);

        await Assert.ThrowsAsync<InvalidOperationException>(() => router.For("Ftp").Value!.GetStatusAsync(CancellationToken.None));
    }

    [Fact]
    public async Task A_client_that_failed_to_create_is_created_again_on_the_next_use()
    {
        var factories = new Factories { FailuresLeft = 1 };
        using var router = CreateRouter(factories, ("Mock", "mock://local"));

        await Assert.ThrowsAsync<InvalidOperationException>(() => router.For("Mock").Value!.GetStatusAsync(CancellationToken.None));

        Assert.Equal(DataHubStatus.Running, await router.For("Mock").Value!.GetStatusAsync(CancellationToken.None));
    }

    [Fact]
    public void Duplicate_names_regardless_of_case_are_refused()
    {
        var error = Assert.Throws<ArgumentException>(() =>
            CreateRouter(new Factories(), ("Main", "mock://a"), ("MAIN", "mock://b")));
        Assert.Contains("Duplicate DataHub endpoint name", error.Message);
    }

    [Fact]
    public async Task Query_reports_a_failing_datahub_as_a_failed_result()
    {
        var factories = new Factories();
        using var router = CreateRouter(factories, ("Ftp", "ftp://localhost"));

        var result = await new GetStatusQuery(router, NullLogger<GetStatusQuery>.Instance)
            .GetStatusAsync(new GetStatusQuery.Options("Ftp"), CancellationToken.None);

        Assert.False(result.IsSuccess);
        Assert.StartsWith("Could not determine DataHub kind for 'Ftp'", result.Error);
    }

    [Fact]
    public async Task Router_from_AddFoundry_follows_changes_of_the_settings_file()
    {
        using var settings = new CliRunner("""{"DataHubConnectionOptions":{"Endpoints":[{"Name":"First","Address":"mock://first"}]}}""");
        var builder = Host.CreateApplicationBuilder();
        builder.AddFoundry(options =>
        {
            options.Application = "QWDataHubClient";
            FoundryHostingSetup.RegisterConfigurationFile(builder, options, "settings.connections.json");
        });
        using var router = builder.Build().Services.GetRequiredService<IDataHubRouter>();
        Assert.True(router.For("First").IsSuccess);
        Assert.False(router.For("Second").IsSuccess);

        CliRunner.WriteSettings("""{"DataHubConnectionOptions":{"Endpoints":[{"Name":"Second","Address":"mock://second"}]}}""");
        await WaitUntil(() => router.For("Second").IsSuccess);
        Assert.False(router.For("First").IsSuccess);
        Assert.Equal(DataHubStatus.Running, await router.For("Second").Value!.GetStatusAsync(CancellationToken.None));

        // A file with duplicate names is refused on reload, and the endpoints before it stay.
        CliRunner.WriteSettings("""{"DataHubConnectionOptions":{"Endpoints":[{"Name":"Third","Address":"mock://a"},{"Name":"third","Address":"mock://b"}]}}""");
        await Task.Delay(3000);
        Assert.True(router.For("Second").IsSuccess);
        Assert.False(router.For("Third").IsSuccess);
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(100);
        }

        Assert.True(condition());
    }
}
