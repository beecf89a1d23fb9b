/*
 * Gives COM clients a logging facade over QWLogger. A caller first passes a logger name to
 * InitializeLogger, which builds the QWLogger that all later calls forward to. Each level offers
 * overloads taking a message plus zero to three string parameters, handed unchanged to the
 * matching QWLogger method. Until a logger exists, every Log call does nothing.
 */
using PELTENOR.Logging;
using System;
using System.Runtime.InteropServices;

namespace PELTENOR.DataHub.Interop.Logging
{
    /// <summary>
    /// COM contract for the logging client. The Guid fixes the identity COM clients bind to, and
    /// the member order sets the interface layout, so reordering or changing signatures alters what
    /// existing clients see.
    /// </summary>
    [Guid("504A1706-AD4D-4C04-AF2A-021AA9EF4279")]
    [ComVisible(true)]
    public interface IQWLoggingClient
    {
        void InitializeLogger(string loggerName);
        void LogDebug(string message);
        void LogDebug(string message, string param1);
        void LogDebug(string message, string param1, string param2);
        void LogDebug(string message, string param1, string param2, string param3);
        void LogError(string message);
        void LogError(string message, string param1);
        void LogError(string message, string param1, string param2);
        void LogError(string message, string param1, string param2, string param3);
        void LogFatal(string message);
        void LogFatal(string message, string param1);
        void LogFatal(string message, string param1, string param2);
        void LogFatal(string message, string param1, string param2, string param3);
        void LogInfo(string message);
        void LogInfo(string message, string param1);
        void LogInfo(string message, string param1, string param2);
        void LogInfo(string message, string param1, string param2, string param3);
        void LogWarning(string message);
        void LogWarning(string message, string param1);
        void LogWarning(string message, string param1, string param2);
        void LogWarning(string message, string param1, string param2, string param3);
    }

    /// <summary>
    /// ClassInterfaceType.None means COM clients reach this class only through IQWLoggingClient,
    /// not through a generated class interface.
    /// </summary>
    [Guid("CFCE815D-ED96-41B7-966E-79487FFC9C4D")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class QWLoggingClient : IQWLoggingClient
    {
        /// <summary>
        /// Stays null until InitializeLogger runs. Every Log method uses the null-conditional
        /// operator on it, so logging before initialization is silently dropped rather than
        /// throwing.
        /// </summary>
        private QWLogger _Logger;
        /// <summary>
        /// Each call replaces the current logger with a new one, so the most recent name applies to
        /// all later Log calls.
        /// </summary>
        public void InitializeLogger(string loggerName)
        {
            _Logger = new QWLogger(loggerName);
        }

        /// <summary>
        /// The parameter count picks the matching QWLogger overload. Message and parameters pass
        /// through untouched.
        /// </summary>
        public void LogDebug(string message) { _Logger?.LogDebug(message); }
        public void LogDebug(string message, string param1) { _Logger?.LogDebug(message, param1); }
        public void LogDebug(string message, string param1, string param2) { _Logger?.LogDebug(message, param1, param2); }
        public void LogDebug(string message, string param1, string param2, string param3) { _Logger?.LogDebug(message, param1, param2, param3); }


        /// <summary>
        /// The Info, Warning, Error and Fatal groups follow the same pattern: one overload per
        /// parameter count, each a no-op while _Logger is null.
        /// </summary>
        public void LogInfo(string message) { _Logger?.LogInfo(message); }
        public void LogInfo(string message, string param1) { _Logger?.LogInfo(message, param1); }
        public void LogInfo(string message, string param1, string param2) { _Logger?.LogInfo(message, param1, param2); }
        public void LogInfo(string message, string param1, string param2, string param3) { _Logger?.LogInfo(message, param1, param2, param3); }

        public void LogWarning(string message) { _Logger?.LogWarning(message); }
        public void LogWarning(string message, string param1) { _Logger?.LogWarning(message, param1); }
        public void LogWarning(string message, string param1, string param2) { _Logger?.LogWarning(message, param1, param2); }
        public void LogWarning(string message, string param1, string param2, string param3) { _Logger?.LogWarning(message, param1, param2, param3); }

        public void LogError(string message) { _Logger?.LogError(message); }
        public void LogError(string message, string param1) { _Logger?.LogError(message, param1); }
        public void LogError(string message, string param1, string param2) { _Logger?.LogError(message, param1, param2); }
        public void LogError(string message, string param1, string param2, string param3) { _Logger?.LogError(message, param1, param2, param3); }

        public void LogFatal(string message) { _Logger?.LogFatal(message); }
        public void LogFatal(string message, string param1) { _Logger?.LogFatal(message, param1); }
        public void LogFatal(string message, string param1, string param2) { _Logger?.LogFatal(message, param1, param2); }
        public void LogFatal(string message, string param1, string param2, string param3) { _Logger?.LogFatal(message, param1, param2, param3); }
    }
}
