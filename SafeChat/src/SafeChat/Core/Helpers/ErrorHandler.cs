/*
 * Serializes error display. Callers queue view models, and one background loop shows them one at a
 * time, awaiting each answer before taking the next. Exceptions are first turned into view models.
 * A five-minute timer answers Cancel for an alert left open, which releases the loop. Report
 * passes the error to the reporting view, and Retry queues it again after six seconds.
 */
using System;
using SafeChat.Core.Contracts.Platforms;
using SafeChat.Core.Exceptions;
using SafeChat.Core.DTO;
using SafeChat.Core.Contracts.Common;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Threading;

namespace SafeChat.Core.Helpers
{
    public class ErrorHandler : IErrorHandler
    {
        BlockingCollection<ErrorViewModel> _errorQueue { get; set; }
        IErrorView _errorView { get; set; }
        IErrorReportingView _errorReportingView { get; set; }
        Timer _alertTimeOutTimer { get; set; }

        public ErrorHandler(IErrorView errorView, IErrorReportingView errorReportingView)
        {
            _errorQueue = new BlockingCollection<ErrorViewModel>();
            _errorView = errorView;
            _errorReportingView = errorReportingView;
            // The queue and views are assigned first, so the consumer started here finds them set.
            initConsumer();
        }

        public void showError(Exception ex, string summary)
        {
            // For an ApiException the summary argument is ignored; LogId becomes ErrorCode. A null
            // ex goes to the else branch and throws at ex.Message.
            if (ex is ApiException e)
            {
                showError(new ErrorViewModel() { ErrorCode = e.LogId, Summary = e.Summary, Details = e.Details });
            }
            else
            {
                // For example, message "x" gives "x\n\nStack Trace: …", with the inner stack trace
                // appended only when an inner exception exists.
                string details = ex.Message;
                details += "\n\nStack Trace: " + ex.StackTrace;
                if (ex.InnerException != null)
                {
                    details += "\n\nInner Stack Trace: " + ex.InnerException.StackTrace;
                }

                showError(new ErrorViewModel() { Summary = summary, Details = details });
            }
        }

        public void showError(ErrorViewModel errorVM)
        {
            // The add runs on a task, so the caller returns at once.
            Task.Factory.StartNew(() =>
            {
                _errorQueue.Add(errorVM);
            });
        }

        private void initConsumer()
        {
            Task.Factory.StartNew(async () =>
            {
                // Blocks while the queue is empty. The loop never ends, because this class never
                // calls CompleteAdding on its private queue.
                foreach (var errorVM in _errorQueue.GetConsumingEnumerable())
                {
                    TaskCompletionSource<ErrorViewAction> tcs_error = new TaskCompletionSource<ErrorViewAction>();
                    scheduleAlertTimeOut(tcs_error);
                    ErrorViewAction action = await _errorView.showError(errorVM, tcs_error);
                    switch (action)
                    {
                        case ErrorViewAction.Report:
                            TaskCompletionSource<ErrorReportingViewAction> tcs_report = new TaskCompletionSource<ErrorReportingViewAction>();
                            // Both Sent and Canceled lead on to the next error; the result is not
                            // used.
                            await _errorReportingView.ReportError(errorVM, tcs_report);
                            break;
                        case ErrorViewAction.Retry:
                            // Blocks the consumer for six seconds, then puts the error at the back
                            // of the queue behind any that arrived meanwhile.
                            Task.Delay(6000).Wait();
                            _errorQueue.Add(errorVM);
                            break;
                        case ErrorViewAction.Cancel:
                    	case ErrorViewAction.Ok:
                        default:
                            break;
                    }
                }
            });
        }
        
        /// <summary>
        /// Only the newest alert keeps a pending timeout; the earlier alert's wait has already
        /// finished, because the loop awaited it.
        /// </summary>
        private void scheduleAlertTimeOut(TaskCompletionSource<ErrorViewAction> errorViewtcs)
        {
            if (_alertTimeOutTimer != null)
            {
                _alertTimeOutTimer.Dispose();
            }

            // Fires once after 300000 ms, which is five minutes, since the period is
            // Timeout.Infinite. It completes the same source the view was handed.
            _alertTimeOutTimer = new Timer((state) =>
                {
                    // TrySetResult, so an answer that lands just before the timer does not make
                    // it throw.
                    if (!errorViewtcs.Task.IsCompleted)
                    {
                        errorViewtcs.TrySetResult(ErrorViewAction.Cancel);
                    }

                    _alertTimeOutTimer = null;
                },
            null, 300000, Timeout.Infinite);
        }
    }
}
