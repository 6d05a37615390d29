/*
 * Shared lifecycle base for the app's screens. On create it registers itself as the app's current
 * activity and runs dependency injection. On start it connects to the IOT hub, adds the chat
 * message handler, syncs recent messages and sends pending ones; on stop it removes the handler.
 * Pause stamps a static time that resume checks: with the passcode enabled and more than 30
 * seconds gone, it opens PasscodeActivity in VALIDATE mode.
 */
using System;
using Android.App;
using Android.OS;
using SOLROTIA.Core.IoC;
using SafeChat.Core.Contracts.Common;
using SafeChat.DataAccess;
using SafeChat.DataAccess.Managers;
using SafeChat.Droid.FCM;
using SafeChat.Droid.Helpers;
using SafeChat.Droid.Services;
using SafeChat.Services.Network.Service;
using Android.Content;

namespace SafeChat.Droid.Activities
{
    [Activity(Label = "BaseActivity")]
    public class BaseActivity : Activity, IInjectable
    {
        public IErrorHandler errorHandler { get; set; }
        protected App mApp;
        /// <summary>
        /// Static, so one value is shared by every subclass; 0 means no pause has been stamped
        /// since the last reset, which skips the lock check.
        /// </summary>
        public static long lastActiveTime;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            mApp = (App)this.ApplicationContext;
            mApp.setCurrentActivity(this);
            // errorHandler is only read by syncData, which runs later in OnStart.
            Injectable.Inject(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            UnsubscribeFromIOTHub();
        }

        protected override void OnStart()
        {
            base.OnStart();
            SubscribeToIOTHub();
            syncData();
            MessageSender.Current.SendPendingMessages();
        }

        protected override void OnResume()
        {
            base.OnResume();
            mApp.setCurrentActivity(this);

            if (lastActiveTime > 0 && UserSettingsService.Current.UserSettings.PassCodeEnabled)
            {
                var ticksBetween = DateTime.Now.Ticks - lastActiveTime;
                TimeSpan difference = new TimeSpan(ticksBetween);

                // Example: pause, then resume 45 seconds later gives 45 > 30, so the passcode
                // screen opens; exactly 30 seconds does not.
                if (difference.TotalSeconds > 30)
                {
                    Intent intent = new Intent(this, typeof(PasscodeActivity));
                    intent.PutExtra("Mode", "VALIDATE");
                    this.StartActivity(intent);
                }
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            clearReferences();
            lastActiveTime = DateTime.Now.Ticks;
        }

        private void clearReferences()
        {
            Activity currActivity = mApp.getCurrentActivity();
            // Clears the reference only when it still points at this activity, so one set by
            // another activity stays.
            if(this.Equals(currActivity))
            {
                mApp.setCurrentActivity(null);
            }
        }

        public void SubscribeToIOTHub()
        {
            IOTHubClient.Current.Conntect(AuthService.Current, DeviceInfoService.Current, CryptoService.Current);
            // Added on every OnStart and removed in OnStop, which keeps one handler per start/stop
            // pair.
            IOTHubClient.Current.onReceivedMessage += ChatMessageManager.Current.OnNewMessageReceived;
        }

        public void UnsubscribeFromIOTHub()
        {
            IOTHubClient.Current.onReceivedMessage -= ChatMessageManager.Current.OnNewMessageReceived;

        }

        private void syncData()
        {
            try
            {
                DataSyncManager.Current.SyncRecentMessages();
            }
            catch (Exception error)
            {
                errorHandler.showError(error, "Failed to Sync Data with Remote Server.");
            }
        }
    }
}
