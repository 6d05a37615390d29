/*
 * Two Android activities handle app start. SplashActivity is the launcher: it starts
 * Xamarin.Forms, then either goes straight to CaseListActivity when the user counts as logged in,
 * or creates the database tables and shows a Forms LoginPage as a fragment. SetupActivity makes
 * and saves a session key, then registers the device on each resume, moving on to ThemeActivity
 * once registration returns true.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using SafeChat.Auth;
using SafeChat.Droid.Helpers;
using SafeChat.Droid.Services;
using SOLROTIA.Core.Contracts.Logging;
using SOLROTIA.Core.IoC;

using SafeChat.Services.Network.Service;
using SafeChat.Services.Network;
using SafeChat.DataAccess;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using Newtonsoft.Json;
using Android.Support.V4.App;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace SafeChat.Droid.Activities
{
    [Activity(Label = "SetupActivity")]
    public class SetupActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState) 
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_splash);

            // Android runs OnCreate before the first OnResume, so the key is created and saved
            // before registration reads CryptoService.Current.
            CryptoService.Current.GenerateSessionKey();
            CryptoService.Current.SaveKeys();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // This runs on each resume, not only the first, so returning to this screen after a
            // failed registration attempts it again.
            registerDevice();
        }

        /// <summary>
        /// Failures inside the awaited call land in the catch and show a toast. A false result only
        /// logs and leaves the user on this screen.
        /// </summary>
        async void registerDevice()
        {
            try
            {
                if (
                        await DeviceApiService.Current.RegisterDevice(
                            AuthService.Current,
                            CryptoService.Current,
                            UserSettingsService.Current,
                            DeviceInfoService.Current
                            , "Failed to register device. Secure session initialization failed."))
                {
                    Console.WriteLine("Register Device Completed");
                    var setup = new Intent(this, typeof(ThemeActivity));
                    StartActivity(setup);
                    // Finishing removes this screen from the back stack, so Back from
                    // ThemeActivity does not register the device again.
                    Finish();
                }
                else
                    Console.WriteLine("Failed to register device");
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to Register Device with Remote Services");
                Toast.MakeText(this, "Failed to register device. Secure session initialization failed.", ToastLength.Long).Show();
            }
        }
    }

    [Activity(Label = "SOLROTIA SafeChat", MainLauncher = true, Icon = "@mipmap/launcher_icon")]
	public class SplashActivity : AppCompatActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{

			base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_splash);
			// Forms.Init must run before any Forms page is built, so it comes ahead of the
			// LoginPage.
			Xamarin.Forms.Forms.Init(this, savedInstanceState);
			var loginPage = new LoginPage(UserSettingsService.Current, AuthService.Current, new AuthNavigationHandler(this.Application), DependencyManager.Resolve<ILogger>())
			{
				ParentActivityOrWindow = this,
			};


            if(UserSettingsService.Current.isLoggedIn(DeviceInfoService.Current,
                AuthService.Current,
                CryptoService.Current))
            {
                var casesPage = new Intent(this, typeof(CaseListActivity));
                StartActivity(casesPage);
                // Finish keeps Back from returning to the splash screen.
                Finish();
            }
            else
            {
                // Tables are created only on the login path.
                AppDatabase.Current.CreateTables();
                // The fragment goes into content_frame, so the layout set above must contain that
                // view.
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, loginPage.CreateSupportFragment(this)).Commit();
            }
		}

        protected override void OnResume()
        {
            base.OnResume();
        }

		protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Android.App.Result resultCode, Android.Content.Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// MSAL's interactive sign-in returns here, and passing the result on completes the
			// pending token request.
			Microsoft.Identity.Client.AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
		}
	}
}
