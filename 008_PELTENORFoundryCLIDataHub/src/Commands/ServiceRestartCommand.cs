/*
 * Restarts the DataHub Windows service in four ordered steps. First it waits out any pending
 * transition. It stops the service if it is running or paused, waits again until the service is
 * stable, and starts it only if it ended up Stopped. Each wait allows 30 seconds, and the second
 * wait gets a fresh deadline so a slow stop does not shorten it. A missing service returns 0 with
 * a notice; timeouts, a wrong final state, access errors and other exceptions each print their own
 * message and return 1.
 */
using Spectre.Console;
using Spectre.Console.Cli;
using System.ServiceProcess;

namespace PELTENOR.Foundry.CLI.DataHub.Commands;

public class ServiceRestartCommand : Command<ServiceRestartCommand.Settings>
{
    public class Settings : CommandSettings
    {
    }

    public override int Execute(CommandContext context, Settings settings)
    {
        // A service that isn't installed is reported as a notice with exit code 0, not as an
        // error.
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

            // Refresh makes Status reflect the service's current state before the first check.
            controller.Refresh();

            // Polls every 500 ms, so the 30-second deadline allows about 60 checks before
            // returning 1.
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

            // A Paused service is stopped directly; a Stopped service skips this step.
            if (controller.Status is ServiceControllerStatus.Running or ServiceControllerStatus.Paused)
            {
                AnsiConsole.MarkupLine("Stopping DataHub service...");
                try
                {
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    AnsiConsole.MarkupLine("[red]Service did not stop within the expected time. The service may be busy or unresponsive.[/]");
                    return 1;
                }

                // Refresh so the loop and state check below see the state after the stop.
                controller.Refresh();
            }

            deadline = DateTime.UtcNow + timeout;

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

            // Only a Stopped service is started; any other state is reported by its raw enum name.
            if (controller.Status != ServiceControllerStatus.Stopped)
            {
                AnsiConsole.MarkupLine($"[red]Cannot start service because it is in state: {controller.Status}[/]");
                return 1;
            }

            AnsiConsole.MarkupLine("Starting DataHub service...");
            try
            {
                // WaitForStatus throws TimeoutException after 30 seconds, which the handler just
                // below turns into exit code 1.
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                AnsiConsole.MarkupLine("[red]Service did not start within the expected time. Check service logs for details.[/]");
                return 1;
            }

            AnsiConsole.MarkupLine("[green]DataHub service restarted successfully.[/]");
            return 0;
        }
        catch (Exception ex) when (ServiceHelper.IsAccessDenied(ex))
        {
            // The filter is tested first, so access-denied errors, nested ones included, get this
            // message instead of the generic one.
            AnsiConsole.MarkupLine("[red]Insufficient privileges. Please run the CLI as administrator.[/]");
            return 1;
        }
        catch (System.ServiceProcess.TimeoutException)
        {
            // Handles timeouts that the inner handlers around Stop and Start do not catch.
            AnsiConsole.MarkupLine("[red]Service did not restart within the expected time. The service may be busy or unresponsive.[/]");
            return 1;
        }
        catch (Exception ex)
        {
            AnsiConsole.MarkupLine($"[red]Error restarting service: {Markup.Escape(ex.Message)}[/]");
            return 1;
        }
    }
}
