/*
 * Gives each log level its own method and forwards the message unchanged, with no filtering, to
 * the ILogWriter passed in; on Android that writer can be AndroidConsoleLogWriter.
 */
using SOLROTIA.Core.Contracts.Logging;

namespace SOLROTIA.Core
{
    /// <summary>
    /// Logs each line at its level through the registered ILogWriter.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly ILogWriter _writer;

        public Logger(ILogWriter writer)
        {
            // The writer is not checked for null; a null writer fails on the first log call.
            _writer = writer;
        }

        public void Trace(string message) => _writer.Write(LogLevel.Trace, message);
        public void Info(string message) => _writer.Write(LogLevel.Info, message);
        public void Debug(string message) => _writer.Write(LogLevel.Debug, message);
        public void Warn(string message) => _writer.Write(LogLevel.Warn, message);
        public void Error(string message) => _writer.Write(LogLevel.Error, message);
    }
}
