using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Queries;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Legacy;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Mock;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Rest;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Queries;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Queries;
using PELTENOR.Foundry.Core.Shared.Diagnostics.Logging.Serilog;

namespace PELTENOR.Foundry.Core.Bootstrap.Hosting;

/// <summary>
/// Adds the Foundry runtime to a host: logging, the DataHub connection settings, the DataHub
/// router with its client factories, and the DataHub queries.
/// </summary>
public static class FoundryHostingSetup
{
    /// <summary>
    /// The callback runs at once, before anything is registered, so it can add configuration
    /// files that name the same application.
    /// </summary>
    public static IHostApplicationBuilder AddFoundry(this IHostApplicationBuilder builder,
        Action<FoundryHostOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(configure);

        var options = new FoundryHostOptions();
        configure(options);

        builder.AddSerilogLogging(options);

        // Bound through the configuration section, so the options follow file reloads.
        builder.Services.Configure<DataHubConnectionOptions>(
            builder.Configuration.GetSection(DataHubConnectionOptions.SectionName));

        // One client factory per DataHub kind; the router picks one by the address scheme.
        builder.Services.AddSingleton<IDataHubMockFactory, DataHubMockFactory>();
        builder.Services.AddSingleton<IDataHubLegacyFactory, DataHubLegacyFactory>();
        builder.Services.AddSingleton<IDataHubRestFactory, DataHubRestFactory>();
        builder.Services.AddSingleton<IDataHubRouter, DataHubRouter>();

        builder.Services.AddTransient<GetTagsQuery>();
        builder.Services.AddTransient<GetUpdatedTagsQuery>();
        builder.Services.AddTransient<GetGroupsQuery>();
        builder.Services.AddTransient<GetActivityLogQuery>();
        builder.Services.AddTransient<GetLastInfoMessageQuery>();
        builder.Services.AddTransient<GetStatusQuery>();

        return builder;
    }

    /// <summary>
    /// Adds the JSON file <c>%CommonAppData%/{Company}/{Application}/{fileName}</c> to the
    /// configuration. It may be missing, and changes to it are reloaded.
    /// </summary>
    public static IHostApplicationBuilder RegisterConfigurationFile(IHostApplicationBuilder builder,
        FoundryHostOptions options, string fileName)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(options);

        var path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            options.Company,
            options.Application,
            fileName);
        builder.Configuration.AddJsonFile(path, optional: true, reloadOnChange: true);
        return builder;
    }
}
