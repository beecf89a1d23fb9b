/*
 * Prints the DataHub service's current state as colored Spectre markup. The exit code is 0 when
 * the service is missing or its state was read, and 1 when reading fails.
 */
using Spectre.Console;
using Spectre.Console.Cli;
using System.ServiceProcess;

namespace PELTENOR.Foundry.CLI.DataHub.Commands;

public class ServiceStateCommand : Command<ServiceStateCommand.Settings>
{
    public class Settings : CommandSettings
    {
    }

    public override int Execute(CommandContext context, Settings settings)
    {
        if (!ServiceHelper.ServiceExists(ServiceHelper.ServiceName))
        {
            AnsiConsole.MarkupLine($"[yellow]{ServiceHelper.ServiceNotInstalledMessage}[/]");
            return 0;
        }

        try
        {
            using ServiceController controller = new ServiceController(ServiceHelper.ServiceName);
            // A single read with no waiting loop, so a pending state is shown as it is right now.
            string formattedStatus = ServiceHelper.FormatStatus(controller.Status);
            AnsiConsole.MarkupLine($"DataHub service state: {formattedStatus}");
            return 0;
        }
        catch (Exception ex) when (ServiceHelper.IsAccessDenied(ex))
        {
            // Access errors are told apart from other failures so the user gets a privilege hint.
            AnsiConsole.MarkupLine("[red]Insufficient privileges. Please run the CLI as administrator.[/]");
            return 1;
        }
        catch (Exception ex)
        {
            AnsiConsole.MarkupLine($"[red]Error reading service state: {Markup.Escape(ex.Message)}[/]");
            return 1;
        }
    }
}
