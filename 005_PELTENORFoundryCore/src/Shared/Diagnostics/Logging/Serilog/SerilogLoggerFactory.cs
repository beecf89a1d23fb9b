/*
 * Builds the host's Serilog logger and makes it both the static Log.Logger and the only logging
 * provider. The normal path reads the JSON settings file with %LogFolder% replaced by the log
 * directory, then appends fixed enrichers and two rolling files. Any failure in that path switches
 * to a fallback that writes to stderr and has the same defaults. Both paths create the log
 * directory as a side effect.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PELTENOR.Foundry.Core.Bootstrap.Hosting;
using PELTENOR.Foundry.Core.Shared.Configuration;
using Serilog;
using Serilog.Sinks.SystemConsole.Themes;

namespace PELTENOR.Foundry.Core.Shared.Diagnostics.Logging.Serilog;

/// <summary>
/// Factory for creating Serilog logger instances with shared Foundry configuration.
/// Handles reading configuration from JSON config files and applying consistent enrichments.
/// </summary>
public static class SerilogLoggerFactory
{
    /// <summary>
    /// Only the errors file uses this template; it ends with {Exception}, so stack traces land in
    /// that file.
    /// </summary>
    private const string ERROR_OUTPUT_TEMPLATE =
        "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz}] [{Level:u3}] [{SourceContext}] [{Caller}] {Message:lj}{NewLine}{Exception}";

    /// <summary>
    /// Used for the file that receives everything below Error. It has no {Exception} token, so
    /// exceptions attached to those events are not written there.
    /// </summary>
    private const string TRACING_OUTPUT_TEMPLATE =
        "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz}] [{Level:u3}] [{SourceContext}] [{Caller}] {Message:lj}{NewLine}";

    public static IHostApplicationBuilder AddSerilogLogging(this IHostApplicationBuilder builder,
        FoundryHostOptions options)
    {
        try
        {
            var logger = CreateLoggerFromHostOptions(options);
            // Setting the static logger makes Serilog's static Log calls use the same pipeline as
            // the injected ILogger instances.
            Log.Logger = logger;

            builder.Logging.ClearProviders();
            // ClearProviders first removes the default providers so each message is written once.
            // dispose: true lets the container dispose the logger at shutdown, which flushes its
            // file sinks.
            builder.Services.AddSerilog(logger, dispose: true);
        }
        catch (Exception ex)
        {
            // Reached mainly for a null options, which is thrown before the inner try, or for a
            // registration failure. The exception is rethrown so host startup stops.
            Log.Error(ex, "Failed to add Serilog to the service collection.");
            throw;
        }

        return builder;
    }

    private static global::Serilog.Core.Logger CreateLoggerFromHostOptions(FoundryHostOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        try
        {
            var configurationFilePath = LogPathResolver.ResolveLogConfigurationFilePath(options);
            // Forward slashes keep the path valid once pasted into JSON text, where a backslash
            // would start an escape; for example C:\ProgramData\Co\App\logs becomes
            // C:/ProgramData/Co/App/logs.
            var logDir = LogPathResolver.ResolveLogPath(options.Company, options.Application).Replace("\\", "/");
            var serilogConfig = JsonConfigurationLoader.LoadWithReplacements(configurationFilePath, new Dictionary<string, string>
            {
                ["%LogFolder%"] = logDir
            });

            // The JSON settings are read first and the defaults are added on top, so the enrichers
            // and both rolling files exist whatever the settings file declares.
            var logger = new LoggerConfiguration()
                .ReadFrom.Configuration(serilogConfig)
                .EnsureLoggerHasDefaultConfiguration(options, logDir)
                .CreateLogger();

            logger.Verbose("Serilog logger created successfully");

            return logger;
        }
        catch (Exception ex)
        {
            // Any failure, including a missing settings file, lands here. The settings file is
            // optional, so only another failure is logged, as an error: the fallback logger's
            // general level is Error.
            var fallbackLogger = CreateFallbackLogger(options);
            if (ex is not FileNotFoundException)
                fallbackLogger.Error(ex, "Falling back to default logger due to configuration error.");
            return fallbackLogger;
        }
    }

    private static global::Serilog.Core.Logger CreateFallbackLogger(FoundryHostOptions options)
    {
        // This call has no guard: if resolving or creating the directory throws here, the
        // exception leaves the caller's catch block.
        var logDir = LogPathResolver.ResolveLogPath(options.Company, options.Application).Replace("\\", "/");

        // The general minimum is Error, so the Verbose restriction on the console sink lets
        // through only what the minimum levels admit. It writes to stderr, so stdout holds only the
        // command's output.
        return new LoggerConfiguration()
            .MinimumLevel.Is(global::Serilog.Events.LogEventLevel.Error)
            .MinimumLevel.Override("Microsoft", global::Serilog.Events.LogEventLevel.Warning)
            .MinimumLevel.Override("System", global::Serilog.Events.LogEventLevel.Warning)
            .MinimumLevel.Override("Microsoft.EntityFrameworkCore", global::Serilog.Events.LogEventLevel.Error)
            .MinimumLevel.Override("Microsoft.EntityFrameworkCore.Infrastructure", global::Serilog.Events.LogEventLevel.Error)
            .WriteTo.Console(
                restrictedToMinimumLevel: global::Serilog.Events.LogEventLevel.Verbose,
                outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                standardErrorFromLevel: global::Serilog.Events.LogEventLevel.Verbose)
            .EnsureLoggerHasDefaultConfiguration(options,
                logDir)
            .CreateLogger();
    }

    /// <summary>
    /// Each event reaches one of two sub-loggers: the first drops Error and Fatal through a filter
    /// expression, and the second admits only Error and above. Both roll daily, keep 14 files, cap
    /// each file at 1024*1024*1024 = 1,073,741,824 bytes, and share the file between processes.
    /// Under the fallback's Error minimum, only Microsoft and System warnings reach the first file.
    /// </summary>
    private static LoggerConfiguration EnsureLoggerHasDefaultConfiguration(this LoggerConfiguration configuration,
        FoundryHostOptions options, string? logDir)
    {
        configuration = configuration.Enrich
            .FromLogContext()
            .Enrich.WithThreadId()
            .Enrich.WithThreadName()
            .Enrich.WithMachineName()
            .Enrich.WithProcessId()
            .Enrich.WithProcessName()
            .Enrich.WithUserName()
            .WriteTo.Logger(lc => lc.Filter.ByExcluding("@l in ['Error', 'Fatal']")
                .WriteTo.File(logDir + "/" + options.Application + "-.log",
                    global::Serilog.Events.LogEventLevel.Verbose,
                    TRACING_OUTPUT_TEMPLATE,
                    fileSizeLimitBytes: 1024 * 1024 * 1024,
                    shared: true,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 14))
            .WriteTo.Logger(lc => lc.MinimumLevel.Error()
                .WriteTo.File(logDir + "/" + options.Application + "-errors-.log",
                    global::Serilog.Events.LogEventLevel.Verbose,
                    ERROR_OUTPUT_TEMPLATE,
                    fileSizeLimitBytes: 1024 * 1024 * 1024,
                    shared: true,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 14));
        return configuration;
    }
}
