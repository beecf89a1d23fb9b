/*
 * Starts the DataHub Windows service. It first waits up to 30 seconds for any pending transition
 * to finish. It then chooses its action from the stable state: Running returns at once, Paused is
 * resumed with Continue, and other states call Start. All paths that act then wait up to 30
 * seconds for Running. A missing service returns 0 with a notice; a timeout, an access error or
 * any other exception prints a message and returns 1.
 */
using Spectre.Console;
using Spectre.Console.Cli;
using System.ServiceProcess;

namespace PELTENOR.Foundry.CLI.DataHub.Commands;

public class ServiceStartCommand : Command<ServiceStartCommand.Settings>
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

            // Refresh before the loop so Status is current, not cached.
            controller.Refresh();

            // Checks every 500 ms until the state is no longer pending, giving up with exit code 1
            // after roughly 60 checks.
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

            // Starting an already running service is treated as success.
            if (controller.Status == ServiceControllerStatus.Running)
            {
                AnsiConsole.MarkupLine("[yellow]DataHub service is already running.[/]");
                return 0;
            }

            switch (controller.Status)
            {
                case ServiceControllerStatus.StartPending:
                    AnsiConsole.MarkupLine("DataHub service is already starting. Waiting for it to reach the running state...");
                    break;
                case ServiceControllerStatus.StopPending:
                    try
                    {
                        AnsiConsole.MarkupLine("DataHub service is currently stopping. Waiting for it to stop before starting...");
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        AnsiConsole.MarkupLine("[red]Service did not stop within the expected time. Check service logs for details.[/]");
                        return 1;
                    }

                    AnsiConsole.MarkupLine("Starting DataHub service...");
                    controller.Start();
                    break;
                // Paused needs Continue, not Start, to reach Running.
                case ServiceControllerStatus.Paused:
                    AnsiConsole.MarkupLine("DataHub service is paused. Attempting to continue...");
                    controller.Continue();
                    break;
                // Other stable states, such as Stopped, are started normally.
                default:
                    AnsiConsole.MarkupLine("Starting DataHub service...");
                    controller.Start();
                    break;
            }

            // Shared wait for every branch that reaches here; a timeout goes to the
            // TimeoutException handler and returns 1.
            controller.WaitForStatus(ServiceControllerStatus.Running, timeout);

            AnsiConsole.MarkupLine("[green]DataHub service started successfully.[/]");
            return 0;
        }
        catch (Exception ex) when (ServiceHelper.IsAccessDenied(ex))
        {
            // Chosen before the generic handler whenever IsAccessDenied finds an access error in
            // the chain.
            AnsiConsole.MarkupLine("[red]Insufficient privileges. Please run the CLI as administrator.[/]");
            return 1;
        }
        catch (System.ServiceProcess.TimeoutException)
        {
            AnsiConsole.MarkupLine("[red]Service did not start within the expected time. Check service logs for details.[/]");
            return 1;
        }
        catch (Exception ex)
        {
            AnsiConsole.MarkupLine($"[red]Error starting service: {Markup.Escape(ex.Message)}[/]");
            return 1;
        }
    }
}
