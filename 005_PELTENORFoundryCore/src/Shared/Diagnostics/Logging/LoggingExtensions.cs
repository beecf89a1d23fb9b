/*
 * Every overload takes the same three steps. It returns at once when the logger is not enabled for
 * its level, so filtered-out calls allocate nothing. It opens a scope whose state is a one-entry
 * dictionary keyed "Caller", which the compiler fills with the calling member's name. It then
 * writes one entry through the matching ILogger method, and the using declaration disposes the
 * scope on return. The {Caller} placeholder in the Serilog output templates reads that key.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace PELTENOR.Foundry.Core.Shared.Diagnostics.Logging;

/// <summary>
/// Extension methods for <see cref="ILogger"/> providing Caller-enriched overloads with
/// enabled-level guard clauses that attach the calling method name via <c>BeginScope</c>.
/// </summary>
public static class LoggingExtensions
{
    #region ILogger<T> extensions

    /// <summary>
    /// args is a plain array, not params, so callers build the array themselves. A call with only a
    /// second string binds to the message overload below, and that string fills caller instead.
    /// </summary>
    public static void LogInformationWithCaller<T>(this ILogger<T> logger, string messageTemplate,
        object?[] args, [CallerMemberName] string caller = "")
    {
        // Checked before the dictionary and scope are built, so a disabled level costs only this
        // call.
        if (!logger.IsEnabled(LogLevel.Information)) return;
        // The dictionary form lets providers that read key/value scope state, such as Serilog's,
        // expose Caller as an event property. The scope ends when the method returns, after the
        // entry is written.
        using var scope = logger.BeginScope(new Dictionary<string, object> { ["Caller"] = caller });
        // A null args is replaced with an empty array, so the template is formatted with no
        // arguments instead of receiving null.
        logger.LogInformation(messageTemplate, args ?? Array.Empty<object>());
    }

    public static void LogInformationWithCaller<T>(this ILogger<T> logger, string message,
        [CallerMemberName] string caller = "")
    {
        if (!logger.IsEnabled(LogLevel.Information)) return;
        using var scope = logger.BeginScope(new Dictionary<string, object> { ["Caller"] = caller });
        // The message is passed as the template, so any braces inside it are read as placeholders.
        logger.LogInformation(message);
    }

    public static void LogDebugWithCaller<T>(this ILogger<T> logger, string messageTemplate,
        object?[] args, [CallerMemberName] string caller = "")
    {
        if (!logger.IsEnabled(LogLevel.Debug)) return;
        using var scope = logger.BeginScope(new Dictionary<string, object> { ["Caller"] = caller });
        logger.LogDebug(messageTemplate, args ?? Array.Empty<object>());
    }

    public static void LogDebugWithCaller<T>(this ILogger<T> logger, string message,
        [CallerMemberName] string caller = "")
    {
        if (!logger.IsEnabled(LogLevel.Debug)) return;
        using var scope = logger.BeginScope(new Dictionary<string, object> { ["Caller"] = caller });
        logger.LogDebug(message);
    }

    public static void LogTraceWithCaller<T>(this ILogger<T> logger, string messageTemplate,
        object?[] args, [CallerMemberName] string caller = "")
    {
        if (!logger.IsEnabled(LogLevel.Trace)) return;
        using var scope = logger.BeginScope(new Dictionary<string, object> { ["Caller"] = caller });
        logger.LogTrace(messageTemplate, args ?? Array.Empty<object>());
    }

    public static void LogTraceWithCaller<T>(this ILogger<T> logger, string message,
        [CallerMemberName] string caller = "")
    {
        if (!logger.IsEnabled(LogLevel.Trace)) return;
        using var scope = logger.BeginScope(new Dictionary<string, object> { ["Caller"] = caller });
        logger.LogTrace(message);
    }

    public static void LogWarningWithCaller<T>(this ILogger<T> logger, string messageTemplate,
        object?[] args, [CallerMemberName] string caller = "")
    {
        if (!logger.IsEnabled(LogLevel.Warning)) return;
        using var scope = logger.BeginScope(new Dictionary<string, object> { ["Caller"] = caller });
        logger.LogWarning(messageTemplate, args ?? Array.Empty<object>());
    }

    public static void LogWarningWithCaller<T>(this ILogger<T> logger, string message,
        [CallerMemberName] string caller = "")
    {
        if (!logger.IsEnabled(LogLevel.Warning)) return;
        using var scope = logger.BeginScope(new Dictionary<string, object> { ["Caller"] = caller });
        logger.LogWarning(message);
    }

    /// <summary>
    /// The exception comes before the optional args here, unlike the next overload, where args is
    /// required and no exception is taken.
    /// </summary>
    public static void LogErrorWithCaller<T>(this ILogger<T> logger, string messageTemplate,
        Exception ex, object?[]? args = null, [CallerMemberName] string caller = "")
    {
        if (!logger.IsEnabled(LogLevel.Error)) return;
        using var scope = logger.BeginScope(new Dictionary<string, object> { ["Caller"] = caller });
        logger.LogError(ex, messageTemplate, args ?? Array.Empty<object>());
    }

    public static void LogErrorWithCaller<T>(this ILogger<T> logger, string messageTemplate,
        object?[] args, [CallerMemberName] string caller = "")
    {
        if (!logger.IsEnabled(LogLevel.Error)) return;
        using var scope = logger.BeginScope(new Dictionary<string, object> { ["Caller"] = caller });
        logger.LogError(messageTemplate, args ?? Array.Empty<object>());
    }

    /// <summary>
    /// No arguments are passed with the exception, so the text is used as the template exactly as
    /// given.
    /// </summary>
    public static void LogErrorWithCaller<T>(this ILogger<T> logger, string message,
        Exception ex, [CallerMemberName] string caller = "")
    {
        if (!logger.IsEnabled(LogLevel.Error)) return;
        using var scope = logger.BeginScope(new Dictionary<string, object> { ["Caller"] = caller });
        logger.LogError(ex, message);
    }

    public static void LogErrorWithCaller<T>(this ILogger<T> logger, string message,
        [CallerMemberName] string caller = "")
    {
        if (!logger.IsEnabled(LogLevel.Error)) return;
        using var scope = logger.BeginScope(new Dictionary<string, object> { ["Caller"] = caller });
        logger.LogError(message);
    }

    #endregion
}
