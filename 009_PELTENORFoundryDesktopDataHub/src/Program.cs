using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PELTENOR.Foundry.Core.Bootstrap.Hosting;
using PELTENOR.Foundry.Core.Windows;
using PELTENOR.Foundry.Desktop.DataHub.Forms;

namespace PELTENOR.Foundry.Desktop.DataHub;

/// <summary>
/// Entry point of the PELTENOR DataHub desktop program: the Foundry host as the CLI builds it, under
/// the same application name so that both use one settings.connections.json, and the main form.
/// </summary>
internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        SyncfusionHelper.RegisterLicense();
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        using var host = CreateHost(args);
        Application.Run(host.Services.GetRequiredService<MainForm>());
    }

    internal static IHost CreateHost(string[] args)
    {
        var builder = Host.CreateApplicationBuilder(args);
        builder.AddFoundry(options =>
        {
            options.Application = ApplicationSettings.ApplicationName;
            FoundryHostingSetup.RegisterConfigurationFile(builder, options, ApplicationSettings.ConnectionsFileName);
        });
        builder.Services.AddTransient<MainForm>();
        return builder.Build();
    }
}
