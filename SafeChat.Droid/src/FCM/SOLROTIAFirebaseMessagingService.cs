using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Firebase.Iid;
using Firebase.Messaging;
using SOLROTIA.Core.IoC;
using SafeChat.Core.Configurations;
using SafeChat.Droid.Activities;
using WindowsAzure.Messaging;

namespace SafeChat.Droid.FCM
{
    /// <summary>
    /// Receives Firebase push messages: a new token is registered with the Azure Notification Hub of
    /// the current settings, and each message is shown as a notification that opens the app.
    /// </summary>
    [Service(Name = "safechat.droid.fcm.SOLROTIAFirebaseMessagingService", Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class SOLROTIAFirebaseMessagingService : FirebaseMessagingService
    {
        const string PreferencesName = "SafeChat_FCM";
        const string TokenKey = "Token";

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);

            var editor = Preferences.Edit();
            editor.PutString(TokenKey, token);
            editor.Commit();

            CreateHub(this).Register(token);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            string title = message.GetNotification()?.Title;
            string body = message.GetNotification()?.Body;

            Intent intent = new Intent(this, typeof(SplashActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

            var notificationBuilder = new NotificationCompat.Builder(this, GooglePlayServicesHelper.CHANNEL_ID)
                .SetSmallIcon(Resource.Mipmap.launcher_icon)
                .SetContentTitle(title ?? "SafeChat")
                .SetContentText(body)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.Notify(0, notificationBuilder.Build());
        }

        /// <summary>
        /// On sign-out: the device's registrations are removed from the hub and the instance id is
        /// deleted (off the UI thread, as both go over the network), so Firebase issues a new token
        /// that OnNewToken registers again; the app's copy of the token is forgotten.
        /// </summary>
        public static void Delete()
        {
            string token = Preferences.GetString(TokenKey, null);
            if (token == null)
            {
                return;
            }

            var editor = Preferences.Edit();
            editor.Remove(TokenKey);
            editor.Commit();

            NotificationHub hub = CreateHub(Application.Context);
            Task.Run(() =>
            {
                try
                {
                    hub.UnregisterAll(token);
                    FirebaseInstanceId.Instance.DeleteInstanceId();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Failed to unregister from the notification hub: " + e.Message);
                }
            });
        }

        static NotificationHub CreateHub(Context context)
        {
            var config = DependencyManager.Resolve<IConfigurationManager>().GetCurrent();
            return new NotificationHub(config.AzureNHName, config.AzureNHConnectionString, context);
        }

        static ISharedPreferences Preferences
        {
            get { return Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private); }
        }
    }
}
