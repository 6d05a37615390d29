using System.Threading.Tasks;
using Android.App;
using Android.Content;
using SafeChat.Core.Contracts.Platforms;
using SafeChat.Core.DTO;
using SafeChat.Droid.Activities;

namespace SafeChat.Droid.Impl
{
    /// <summary>
    /// Opens ErrorReportingActivity with the error, where the user writes and sends the report mail;
    /// the activity's OnErrorReported (sent, or left without sending) completes the given source.
    /// </summary>
    public class ErrorReportingView : IErrorReportingView
    {
        static TaskCompletionSource<ErrorReportingViewAction> pending;

        /// <summary>ErrorReportingActivity hands itself on when it is created.</summary>
        internal static void Attach(ErrorReportingActivity activity)
        {
            var tcs = pending;
            activity.OnErrorReported += (sender, action) => tcs?.TrySetResult(action);
        }

        public Task<ErrorReportingViewAction> ReportError(ErrorViewModel errorVM, TaskCompletionSource<ErrorReportingViewAction> tcs)
        {
            Context context = ((App)Application.Context).getCurrentActivity() ?? Application.Context;
            Intent intent = new Intent(context, typeof(ErrorReportingActivity));
            intent.PutExtra("ErrorCode", errorVM.ErrorCode);
            intent.PutExtra("Summary", errorVM.Summary);
            intent.PutExtra("Details", errorVM.Details);
            if (!(context is Activity))
            {
                intent.AddFlags(ActivityFlags.NewTask);
            }
            pending = tcs;
            context.StartActivity(intent);
            return tcs.Task;
        }
    }
}
