using System;
using System.IO;
using Serilog;
using Serilog.Core;
using PELTENOR.DataHub.OPCUA;

namespace PELTENOR.Logging
{
    /// <summary>
    /// Named logger over Serilog. Templates use named placeholders ("[{name}] Reading {tagPath}"),
    /// filled from the arguments in order. Every logger of the process writes to one daily file in
    /// the logs folder under {CommonAppData}/Lorvilor/QW6DataHub; the category is the type's full
    /// name, or the name given, and a timing logger (see ExecutionTimer) writes under the type's
    /// name plus ".Timing".
    /// </summary>
    public class QWLogger
    {
        #region Private Fields

        private static readonly ILogger _root = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.File(
                Path.Combine(
                    Path.GetDirectoryName(OPCUAConfigurationManager.ConfigurationFilePath),
                    "logs",
                    "PELTENOR.DataHub-.log"),
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {SourceContext}: {Message:lj}{NewLine}{Exception}",
                rollingInterval: RollingInterval.Day,
                shared: true)
            .CreateLogger();

        private readonly ILogger _logger;

        #endregion

        #region Public Constructors

        public QWLogger(Type type) : this(type.FullName)
        {
        }

        public QWLogger(Type type, bool isTimingLogger) : this(isTimingLogger ? type.FullName + ".Timing" : type.FullName)
        {
        }

        public QWLogger(string name)
        {
            _logger = _root.ForContext(Constants.SourceContextPropertyName, name);
        }

        #endregion

        #region Public Methods

        public void LogDebug(string template, params object[] args) => _logger.Debug(template, args);

        public void LogInfo(string template, params object[] args) => _logger.Information(template, args);

        public void LogWarning(string template, params object[] args) => _logger.Warning(template, args);

        public void LogError(string template, params object[] args) => _logger.Error(template, args);

        public void LogError(Exception exception, string template, params object[] args) => _logger.Error(exception, template, args);

        public void LogFatal(string template, params object[] args) => _logger.Fatal(template, args);

        #endregion
    }
}
