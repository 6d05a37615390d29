/*
 * Log levels and a logger with one method per level.
 */
namespace SOLROTIA.Core.Contracts.Logging
{
    /// <summary>
    /// Numbered by declaration from Trace=0 to Error=4, so Debug=2 sits above Info=1.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Info,
        Debug,
        Warn,
        Error
    }

    public interface ILogger
    {
        void Trace(string message);
        void Info(string message);
        void Debug(string message);
        void Warn(string message);
        void Error(string message);
    }
}
