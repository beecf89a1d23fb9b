/*
 * Stops the DataHub Windows service. It first waits up to 30 seconds, polling every 500 ms, for
 * any pending transition to finish. An already stopped service returns 0. Otherwise it calls Stop
 * and waits up to 30 seconds for Stopped. A missing service returns 0 with a notice; timeouts,
 * access errors and other exceptions print a message and return 1.
 */
using Spectre.Console;
using Spectre.Console.Cli;
using System.ServiceProcess;

namespace PELTENOR.Foundry.CLI.DataHub.Commands;

public class ServiceStopCommand : Command<ServiceStopCommand.Settings>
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
            TimeSpan timeout = TimeSpan.FromSeconds(30);
            DateTime deadline = DateTime.UtcNow + timeout;

            // Refresh so the first state check uses the current status.
            controller.Refresh();

            while (controller.Status is ServiceControllerStatus.StartPending
                   or ServiceControllerStatus.StopPending
                   or ServiceControllerStatus.ContinuePending
                   or ServiceControllerStatus.PausePending)
            {
                if (DateTime.UtcNow >= deadline)
                {
                    AnsiConsole.MarkupLine("[red]Service did not reach a stable state within the expected time.[/]");
                    return 1;
                }

                Thread.Sleep(500);
                controller.Refresh();
            }

            // A service already Stopped after the wait needs no action and counts as success.
            if (controller.Status == ServiceControllerStatus.Stopped)
            {
                AnsiConsole.MarkupLine("[yellow]DataHub service is already stopped.[/]");
                return 0;
            }

            AnsiConsole.MarkupLine("Stopping DataHub service...");

            // Running and Paused both reach Stop; WaitForStatus throws TimeoutException after 30
            // seconds, handled below.
            controller.Stop();
            controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

            AnsiConsole.MarkupLine("[green]DataHub service stopped successfully.[/]");
            return 0;
        }
        catch (Exception ex) when (ServiceHelper.IsAccessDenied(ex))
        {
            AnsiConsole.MarkupLine("[red]Insufficient privileges. Please run the CLI as administrator.[/]");
            return 1;
        }
        catch (System.ServiceProcess.TimeoutException)
        {
            // Covers both the stability wait's sibling case and the WaitForStatus timeout from the
            // stop itself.
            AnsiConsole.MarkupLine("[red]Service did not stop within the expected time. The service may be busy or unresponsive.[/]");
            return 1;
        }
        catch (Exception ex)
        {
            AnsiConsole.MarkupLine($"[red]Error stopping service: {Markup.Escape(ex.Message)}[/]");
            return 1;
        }
    }
}
