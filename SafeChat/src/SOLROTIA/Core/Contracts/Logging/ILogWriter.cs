/*
 * Receives one message at a time together with its level.
 */
namespace SOLROTIA.Core.Contracts.Logging
{
    public interface ILogWriter
    {
        void Write(LogLevel level, string message);
    }
}
