using System;
using System.Threading.Tasks;
using SafeChat.Core.DTO;
using SafeChat.Core.Exceptions;
using SafeChat.Core.Helpers;
using Xunit;

namespace SafeChat.Tests.Core
{
    public class ErrorHandlerTests
    {
        static async Task<ErrorViewModel> Shown(Exception ex, string summary)
        {
            var view = new ErrorViewDouble();
            // showError is not awaited, so the test waits on the view being shown instead of on
            // the call.
            new ErrorHandler(view, null).showError(ex, summary);
            var done = await Task.WhenAny(view.Shown.Task, Task.Delay(5000));
            // If the 5 second delay finishes first, the view was never shown. The test then fails
            // instead of hanging.
            Assert.Same(view.Shown.Task, done);
            // Result does not block here, because Shown has already completed.
            return view.Shown.Task.Result;
        }

        [Fact]
        public async Task ApiExceptionShowsItsOwnSummaryAndLogId()
        {
            var shown = await Shown(new ApiException { Summary = "Failed to send message.", Details = "HTTP 500", LogId = "log-7" }, "caller's summary");

            Assert.Equal("Failed to send message.", shown.Summary);
            Assert.Equal("HTTP 500", shown.Details);
            Assert.Equal("log-7", shown.ErrorCode);
        }

        [Fact]
        public async Task PlainExceptionKeepsCallerSummaryAndTraces()
        {
            Exception thrown;
            // The exception is thrown and caught so that its stack trace is filled in. An
            // exception that was never thrown has no trace.
            try { throw new InvalidOperationException("outer", new Exception("inner")); }
            catch (Exception e) { thrown = e; }

            var shown = await Shown(thrown, "Failed to Validate Company Identifier");

            Assert.Equal("Failed to Validate Company Identifier", shown.Summary);
            Assert.StartsWith("outer\n\nStack Trace: ", shown.Details);
            Assert.Contains("\n\nInner Stack Trace: ", shown.Details);
            Assert.Null(shown.ErrorCode);
        }
    }
}
