using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PELTENOR.Logging
{
    /// <summary>
    /// Times an operation from construction to Dispose and logs the elapsed time to the timing
    /// logger: <c>using (new ExecutionTimer(_timingLogger, nameof(ReadValue))) { ... }</c>. Without
    /// a name, the calling member's name is used.
    /// </summary>
    public sealed class ExecutionTimer : IDisposable
    {
        private readonly QWLogger _timingLogger;
        private readonly string _operation;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public ExecutionTimer(QWLogger timingLogger, [CallerMemberName] string operation = null)
        {
            _timingLogger = timingLogger;
            _operation = operation;
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            _timingLogger.LogInfo("[{name}] took {elapsedMilliseconds} ms", _operation, _stopwatch.ElapsedMilliseconds);
        }
    }
}
