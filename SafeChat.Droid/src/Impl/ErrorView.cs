using System.Threading.Tasks;
using Android.App;
using SafeChat.Core.Contracts.Platforms;
using SafeChat.Core.DTO;

namespace SafeChat.Droid.Impl
{
    /// <summary>
    /// Shows an error as an alert on the activity in front; the user's answer (or Cancel when no
    /// activity is in front) completes the given task source.
    /// </summary>
    public class ErrorView : IErrorView
    {
        public Task<ErrorViewAction> showError(ErrorViewModel errorVM, TaskCompletionSource<ErrorViewAction> tcs)
        {
            // Only BaseActivity sets the current activity; the login screen is the Forms host, and
            // is finished once the case list is reached.
            Activity activity = ((App)Application.Context).getCurrentActivity() ?? Xamarin.Forms.Forms.Context as Activity;
            if (activity == null || activity.IsFinishing)
            {
                tcs.TrySetResult(ErrorViewAction.Cancel);
                return tcs.Task;
            }

            activity.RunOnUiThread(() =>
            {
                AlertDialog.Builder alertDiag = new AlertDialog.Builder(activity);
                alertDiag.SetTitle("Error");
                alertDiag.SetMessage(errorVM.Summary);
                alertDiag.SetCancelable(false);
                alertDiag.SetPositiveButton("OK", (senderAlert, args) =>
                {
                    tcs.TrySetResult(ErrorViewAction.Ok);
                });
                alertDiag.SetNegativeButton("Report", (senderAlert, args) =>
                {
                    tcs.TrySetResult(ErrorViewAction.Report);
                });
                alertDiag.Create().Show();
            });

            return tcs.Task;
        }
    }
}
