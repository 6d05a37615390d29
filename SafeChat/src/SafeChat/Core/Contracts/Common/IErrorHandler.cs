using SafeChat.Core.DTO;
using System;

namespace SafeChat.Core.Contracts.Common
{
    /// <summary>
    /// Interface for Error handling all error reporting, catching should be done by this class.
    /// </summary>
    public interface IErrorHandler
    {
        /// <summary>
        /// Queues the error for display; the call returns before it is shown.
        /// </summary>
        void showError (ErrorViewModel errorVM);
        void showError (Exception ex, string summary);
    }
}
