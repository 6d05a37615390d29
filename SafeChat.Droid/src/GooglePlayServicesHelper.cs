/*
 * Checks whether Google Play Services can be used on the device and registers the notification
 * channel that push messages are posted to. IsPlayServicesAvailable returns true only on a Success
 * result. On a user-resolvable error it logs the reason and returns false; on any other error it
 * also finishes the passed activity. CreateNotificationChannel does nothing below Android O;
 * otherwise it registers one channel whose ID and display name are both CHANNEL_ID.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;


namespace SafeChat.Droid
{
    public class GooglePlayServicesHelper
    {
        public static bool IsPlayServicesAvailable(Activity act)
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(act);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Log.Debug(TAG, GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                {
                    Log.Debug(TAG, "This device is not supported");
                    // An error the user cannot resolve ends the calling activity, so a caller must
                    // not touch it after a false result in this branch.
                    act.Finish();
                }
                return false;
            }
            else
            {
                Log.Debug(TAG, "Google Play Services is available.");
                return true;
            }
        }

        public const string TAG = "GooglePlayServicesHelper";
        public static readonly string CHANNEL_ID = "safechat_notification_channel";
        
        // Create a notification channel for achieving the display of Push Notifications using FCM
        public static void CreateNotificationChannel(Activity act,string NotificationService)
        {
            // NotificationChannel exists only from API 26 (O), so earlier versions return before
            // the type is touched.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            NotificationChannel channel = new NotificationChannel(CHANNEL_ID, CHANNEL_ID, NotificationImportance.Default)
            {
                Description = string.Empty,
               
            };
               // The caller passes the service name; the cast only succeeds if that name resolves
               // to the notification manager.
               var notificationManager = (NotificationManager)act.GetSystemService(NotificationService);
                
            notificationManager.CreateNotificationChannel(channel);



        }
    }
}
