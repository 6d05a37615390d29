using System.Threading.Tasks;
using Android.App;
using Android.Content;
using SafeChat.Core.Contracts.Platforms;
using SafeChat.Core.DTO;
using SafeChat.Droid.Activities;

namespace SafeChat.Droid.Impl
{
    /// <summary>
    /// Opens ErrorReportingActivity with the error, where the user writes and sends the report mail.
    /// </summary>
    public class ErrorReportingView : IErrorReportingView
    {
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
            context.StartActivity(intent);

            tcs.TrySetResult(ErrorReportingViewAction.Sent);
            return tcs.Task;
        }
    }
}
