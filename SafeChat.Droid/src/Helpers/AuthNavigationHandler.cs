using Android.App;
using Android.Content;
using SafeChat.Auth;
using SafeChat.Droid.Activities;

namespace SafeChat.Droid.Helpers
{
    /// <summary>
    /// Takes the signed-in user from the Forms login page on to device registration.
    /// </summary>
    public class AuthNavigationHandler : IAuthNavigationHandler
    {
        private Application application;

        public AuthNavigationHandler(Application application)
        {
            this.application = application;
        }

        public void MoveToSetupView()
        {
            // Started from the application context, so the activity needs a task of its own.
            Intent intent = new Intent(application, typeof(SetupActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            application.StartActivity(intent);
        }
    }
}
