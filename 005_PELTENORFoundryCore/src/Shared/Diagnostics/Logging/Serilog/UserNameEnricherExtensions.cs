using Serilog;
using Serilog.Configuration;

namespace PELTENOR.Foundry.Core.Shared.Diagnostics.Logging.Serilog;

public static class UserNameEnricherExtensions
{
    /// <summary>
    /// Adds the property UserName: the name of the user running the process.
    /// </summary>
    public static LoggerConfiguration WithUserName(this LoggerEnrichmentConfiguration enrich)
    {
        ArgumentNullException.ThrowIfNull(enrich);
        return enrich.WithProperty("UserName", Environment.UserName);
    }
}
