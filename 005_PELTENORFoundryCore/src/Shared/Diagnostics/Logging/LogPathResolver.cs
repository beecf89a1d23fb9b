using PELTENOR.Foundry.Core.Bootstrap.Hosting;

namespace PELTENOR.Foundry.Core.Shared.Diagnostics.Logging;

/// <summary>
/// Operational path helpers for Foundry logging.
///
/// Provides:
/// - <see cref="ResolveLogConfigurationFilePath"/> — full path to `%CommonAppData%/Company/App/{LoggingConfigFile}`
/// - <see cref="ResolveLogPath"/> — full path to `%CommonAppData%/Company/App/logs`
///
/// Use <see cref="ResolveLogPath"/> for **writable log output directories**.
/// </summary>
public static class LogPathResolver
{
    /// <summary>
    /// Returns the full path to the Foundry logging configuration file.
    /// Located at <c>%CommonAppData%/Company/App/{LoggingConfigFile}</c>.
    /// </summary>
    /// <param name="options">Host options containing Company, Application and LoggingConfigFile.</param>
    /// <returns>Full path to the Serilog configuration file.</returns>
    public static string ResolveLogConfigurationFilePath(FoundryHostOptions options)
    {
        // The file name comes from LoggingConfigFile. The file has to sit beside the "logs" folder
        // that ResolveLogPath returns.
        ArgumentNullException.ThrowIfNull(options);
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            options.Company,
            options.Application,
            options.LoggingConfigFile);
    }

    /// <summary>
    /// Returns the full path to the log output directory: <c>%CommonAppData%/Company/App/logs</c>.
    /// The directory is created if it does not exist.
    /// </summary>
    /// <param name="company">Company name.</param>
    /// <param name="application">Application name.</param>
    /// <returns>Full path to the log directory.</returns>
    public static string ResolveLogPath(string? company, string? application)
    {
        // A null company or application is passed on unchecked. Directory creation happens on
        // every call, so callers always get a folder that exists, and if access is denied this
        // throws.
        var path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            company!, application!, "logs");
        Directory.CreateDirectory(path);
        return path;
    }
}
