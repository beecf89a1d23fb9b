/*
 * Holds the helpers shared by the service start, stop, restart and state commands. They cover the
 * Windows service name those commands control, a check that the service is installed, Spectre
 * markup for each service status, and a test for access-denied failures. No member keeps state.
 */
using Spectre.Console;
using System.ServiceProcess;

namespace PELTENOR.Foundry.CLI.DataHub.Commands;

internal static class ServiceHelper
{
    /// <summary>
    /// Every service command passes this name to ServiceController; ServiceExists matches it
    /// without regard to case.
    /// </summary>
    internal const string ServiceName = "QW6DataHub";
    internal const string ServiceNotInstalledMessage = "DataHub service not installed";

    internal static bool ServiceExists(string serviceName)
    {
        // GetServices returns one controller per installed service; the finally block disposes all
        // of them, even on the early return once a match is found.
        ServiceController[] services = ServiceController.GetServices();
        try
        {
            foreach (ServiceController controller in services)
            {
                if (string.Equals(controller.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
        finally
        {
            foreach (ServiceController controller in services)
            {
                controller.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns Spectre markup, so callers must print it with MarkupLine; any unlisted status shows
    /// its enum name in grey.
    /// </summary>
    internal static string FormatStatus(ServiceControllerStatus status) => status switch
    {
        ServiceControllerStatus.Running => "[green]Running[/]",
        ServiceControllerStatus.Stopped => "[yellow]Stopped[/]",
        ServiceControllerStatus.StartPending => "[blue]Starting[/]",
        ServiceControllerStatus.StopPending => "[blue]Stopping[/]",
        ServiceControllerStatus.PausePending => "[blue]Pausing[/]",
        ServiceControllerStatus.Paused => "[yellow]Paused[/]",
        ServiceControllerStatus.ContinuePending => "[blue]Continuing[/]",
        _ => $"[grey]{status}[/]"
    };

    /// <summary>
    /// Walks the whole InnerException chain, so an access error wrapped in another exception still
    /// counts; Win32 code 5 is the Windows access-denied error.
    /// </summary>
    internal static bool IsAccessDenied(Exception ex)
    {
        for (Exception? current = ex; current != null; current = current.InnerException)
        {
            if (current is UnauthorizedAccessException)
            {
                return true;
            }

            if (current is System.ComponentModel.Win32Exception win32 && win32.NativeErrorCode == 5)
            {
                return true;
            }
        }

        return false;
    }
}
