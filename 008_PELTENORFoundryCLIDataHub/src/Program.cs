using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PELTENOR.Foundry.CLI.DataHub;
using PELTENOR.Foundry.CLI.DataHub.Commands;
using PELTENOR.Foundry.Core.Bootstrap.Hosting;
using Spectre.Console.Cli;

namespace PELTENOR.Foundry.CLI.DataHub;

/// <summary>
/// Entry point for the PELTENOR DataHub CLI application.
/// Built on Spectre.Console.Cli for Spectre-style command parsing and help,
/// and on the generic host with FoundryHostingSetup.AddFoundry for the underlying Foundry runtime.
/// The Spectre command tree exposes DataHub operations.
/// </summary>
public class Program
{
    public static async Task<int> Main(string[] args)
    {
        var builder = Host.CreateApplicationBuilder(args);
        // The configuration file is registered inside the options callback so it is bound to the
        // same options instance that names the application.
        FoundryHostingSetup.AddFoundry(builder, options =>
        {
            options.Application = "QWDataHubClient";
            FoundryHostingSetup.RegisterConfigurationFile(builder, options, "settings.connections.json");
        });

        // Only the built service provider is kept; the host itself is never started, so hosted
        // services do not run for a CLI invocation.
        var provider = builder.Build().Services;
        var registrar = new TypeRegistrar(provider);
        var app = new CommandApp(registrar);

        app.Configure(config =>
        {
            // The help names the program's own file: under Mono the process is the runtime, so
            // ProcessPath would name mono.
            var appName = System.IO.Path.GetFileName(typeof(Program).Assembly.Location);
            config.SetApplicationName(appName);
            config.AddCommand<ListDataHubsCommand>("list")
                .WithDescription("List all configured DataHub instances");
            config.AddCommand<GetTagsCommand>("get-tags")
                .WithDescription("Get all tags from a DataHub instance");
            config.AddCommand<GetUpdatedTagsCommand>("get-updated-tags")
                .WithDescription("Get tags that have been updated since a specific date");
            config.AddCommand<GetGroupsCommand>("get-groups")
                .WithDescription("Get all tag groups from a DataHub instance");
            config.AddCommand<GetActivityLogCommand>("get-activity-log")
                .WithDescription("Get the activity log from a DataHub instance");
            config.AddCommand<GetLastInfoMessageCommand>("get-last-info-message")
                .WithDescription("Get the last info message from a DataHub instance");
            config.AddCommand<GetStatusCommand>("get-status")
                .WithDescription("Get the status of a DataHub instance");
            config.AddBranch("service", branch =>
            {
                branch.SetDescription("Manage the DataHub Windows service");
                branch.AddCommand<ServiceStateCommand>("state")
                    .WithDescription("Show the DataHub service state");
                branch.AddCommand<ServiceStartCommand>("start")
                    .WithDescription("Start the DataHub service");
                branch.AddCommand<ServiceStopCommand>("stop")
                    .WithDescription("Stop the DataHub service");
                branch.AddCommand<ServiceRestartCommand>("restart")
                    .WithDescription("Restart the DataHub service");
            });
        });

        // The exit code returned by the selected command becomes the process exit code.
        return await app.RunAsync(args);
    }
}

/// <summary>ITypeRegistrar backed by Foundry's ServiceProvider.</summary>
internal sealed class TypeRegistrar : ITypeRegistrar
{
    private readonly IServiceProvider _provider;

    public TypeRegistrar(IServiceProvider provider) => _provider = provider;

    public ITypeResolver Build() => new TypeResolver(_provider);

    /// <summary>
    /// Registrations from Spectre are ignored; all resolution goes through the prebuilt provider or
    /// ActivatorUtilities, so types Spectre registers here are never recorded.
    /// </summary>
    public void Register(Type service, Type implementation) { }
    public void RegisterInstance(Type service, object implementation) { }
    public void RegisterLazy(Type service, Func<object> factory) { }
}

/// <summary>ITypeResolver that resolves registered service types or creates instances dynamically.</summary>
internal sealed class TypeResolver : ITypeResolver
{
    private readonly IServiceProvider _provider;

    public TypeResolver(IServiceProvider provider) => _provider = provider;

    public object? Resolve(Type? type)
    {
        // Spectre may ask for a null type; returning null lets it apply its own default.
        if (type == null) return null;
        // Try service provider first (singletons and transient registrations)
        var svc = _provider.GetService(type);
        // Commands and settings are not registered in the container, so they reach the fallback
        // below and get their constructor dependencies injected from the provider.
        if (svc != null) return svc;
        // Fall back to dynamic instantiation for concrete types (commands, settings)
        return ActivatorUtilities.CreateInstance(_provider, type);
    }
}
