/*
 * Forwards log lines to Android's logcat under one fixed tag, turning each LogLevel into the
 * matching Log call; Logger's level methods end here when this writer is the registered
 * ILogWriter.
 */
using Android.Util;
using SOLROTIA.Core.Contracts.Logging;

namespace SafeChat.Droid.Impl
{
    /// <summary>
    /// Writes log lines to the Android log (logcat) under the SafeChat tag.
    /// </summary>
    public class AndroidConsoleLogWriter : ILogWriter
    {
        const string Tag = "SafeChat";

        public void Write(LogLevel level, string message)
        {
            switch (level)
            {
                case LogLevel.Trace:
                    Log.Verbose(Tag, message);
                    break;
                case LogLevel.Info:
                    Log.Info(Tag, message);
                    break;
                case LogLevel.Debug:
                    Log.Debug(Tag, message);
                    break;
                case LogLevel.Warn:
                    Log.Warn(Tag, message);
                    break;
                // Error and any level not matched above land in Log.Error, so a newly added level
                // reaches logcat as an error.
                default:
                    Log.Error(Tag, message);
                    break;
            }
        }
    }
}
