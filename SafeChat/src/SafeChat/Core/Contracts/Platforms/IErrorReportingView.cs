/*
 * Report outcome, plus the view that offers to report an error using the given completion source.
 */
using SafeChat.Core.DTO;
using System.Threading.Tasks;

namespace SafeChat.Core.Contracts.Platforms
{
    public enum ErrorReportingViewAction { Sent, Canceled}
    public interface IErrorReportingView
    {
        Task<ErrorReportingViewAction> ReportError(ErrorViewModel errorVM, TaskCompletionSource<ErrorReportingViewAction> tcs);
    }
}
