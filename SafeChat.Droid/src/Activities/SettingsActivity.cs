/*
 * Settings screen that shows the user's email, the configured endpoint, environment and version,
 * and switches for the passcode and mobile data. Each switch change writes its state to the user
 * settings and saves them. It opens the policy and terms pages. Sign-out first asks for
 * confirmation, then erases local user data, disconnects from the IOT hub, clears the task and
 * restarts at the splash screen.
 */
using Android.App;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System;
using Android.Widget;
using SOLROTIA.Core.IoC;
using SafeChat.Core.Configurations;
using SafeChat.Droid.Services;
using Android.OS;
using SafeChat.Droid.Helpers;
using SafeChat.DataAccess;
using SafeChat.Droid.FCM;
using SafeChat.DataAccess.Managers;
using SafeChat.Services.Network.Service;
using Android.Content;

namespace SafeChat.Droid.Activities
{
    [Activity(Label = "Settings")]
    public class SettingsActivity : BaseActivity
    {
        private Switch passcodeSW;
        private Switch mobileDataSW;
        private AlertDialog alertDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_settings);
            RelativeLayout header = FindViewById<RelativeLayout>(Resource.Id.headerRL);
            header.SetBackgroundColor(ThemeManager.Current.CurrentTheme.PrimaryColor);
            var email = UserSettingsService.Current.UserProfile.EmailAddress;

            // A null email is shown as "Unavailable".
            if (UserSettingsService.Current.UserProfile.EmailAddress == null)
            {
                email = "Unavailable";
            }
            TextView emailTV = FindViewById<TextView>(Resource.Id.emailTV);
            emailTV.Text = email;

            // Configuration values are shown as read-only text.
            var config = DependencyManager.Resolve<IConfigurationManager>().GetCurrent();
            TextView apiEndpoint = FindViewById<TextView>(Resource.Id.apiEndpoint);
            apiEndpoint.Text = config.SELNERIOApiEndpoint;

            TextView environmentTV = FindViewById<TextView>(Resource.Id.environmentTV);
            environmentTV.Text = config.SELNERIOEnvironment;

            TextView versionTV = FindViewById<TextView>(Resource.Id.versionTV);
            versionTV.Text = config.Version;

            passcodeSW = FindViewById<Switch>(Resource.Id.passcodeSW);
            // Checked is set before the handler is attached, so loading the stored value does not
            // trigger a save.
            passcodeSW.Checked = UserSettingsService.Current.UserSettings.PassCodeEnabled;
            passcodeSW.CheckedChange += (e, m) =>
            {
                TogglePassCode();
            };

            mobileDataSW = FindViewById<Switch>(Resource.Id.mobileDataSW);
            mobileDataSW.Checked = UserSettingsService.Current.UserSettings.MobileDataEnabled;
            mobileDataSW.CheckedChange += (e, m) =>
            {
                ToggleMobileData();
            };

            LinearLayout policyLL = FindViewById<LinearLayout>(Resource.Id.policyLL);
            policyLL.Click += (e, m) =>
            {
                Intent intent = new Intent(this, typeof(PolicyActivity));
                this.StartActivity(intent);
            };

            LinearLayout termsLL = FindViewById<LinearLayout>(Resource.Id.termsLL);
            termsLL.Click += (e, m) =>
            {
                Intent intent = new Intent(this, typeof(TermsActivity));
                this.StartActivity(intent);
            };

            LinearLayout signOutLL = FindViewById<LinearLayout>(Resource.Id.signOutLL);
            // "Sign Out" sits on the negative button and "Cancel" on the positive one. The dialog
            // is kept in a field so the Cancel handler can dismiss it.
            signOutLL.Click += (e, m) =>
            {
                AlertDialog.Builder alertDiag = new AlertDialog.Builder(this);
                alertDiag.SetTitle("Warning");
                alertDiag.SetMessage("If you sign out all your user data will be erased. Do you wish to continue?");
                alertDiag.SetNegativeButton("Sign Out", (senderAlert, args) =>
                {
                    SignOut();
                });
                alertDiag.SetPositiveButton("Cancel", (senderAlert, args) =>
                {
                    alertDialog.Dismiss();
                });
                alertDialog = alertDiag.Create();
                alertDialog.Show();
            };
        }

        /// <summary>
        /// Reads the current settings, changes one flag to the switch's state and saves the whole
        /// object; ToggleMobileData does the same for mobile data.
        /// </summary>
        private void TogglePassCode()
        {
            var settings = UserSettingsService.Current.UserSettings;
            settings.PassCodeEnabled = passcodeSW.Checked;
            UserSettingsService.Current.Save(settings);
        }

        private void ToggleMobileData()
        {
            var settings = UserSettingsService.Current.UserSettings;
            settings.MobileDataEnabled = mobileDataSW.Checked;
            UserSettingsService.Current.Save(settings);
        }

        /// <summary>
        /// Deletes the stored data held by the device, crypto, settings and auth services and
        /// resets the theme to Red. It then empties the database, deletes the profile image and the
        /// messaging registration, and disconnects the hub. Only after that does it clear the task
        /// and open SplashActivity.
        /// </summary>
        public void SignOut()
        {
            DeviceInfoService.Current.Delete();
            CryptoService.Current.Delete();
            UserSettingsService.Current.Delete();
            AuthService.Current.Delete();
            ThemeManager.Current.SelectedTheme = (int)PrimaryThemeColor.Red;


            AppDatabase.Current.DropTables();
            // Dropping and then recreating leaves empty tables, so the database is ready for the
            // next sign-in.
            AppDatabase.Current.CreateTables();

            ProfileImageUploadDownloadHelper.Current.DeleteProfileImage();
            SOLROTIAFirebaseMessagingService.Delete();
            // Removes the same handler that BaseActivity.SubscribeToIOTHub adds.
            IOTHubClient.Current.onReceivedMessage -= ChatMessageManager.Current.OnNewMessageReceived;
            // Else the next sign-in stays on this device id, whose messages the new session key cannot read.
            IOTHubClient.Current.Disconnect();
            this.FinishAffinity();
            StartActivity(typeof(SplashActivity));

        }
    }
}
