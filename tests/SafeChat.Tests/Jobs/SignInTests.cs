// Sign in, register the device, choose a theme, set a passcode, reach the case list - through the app
// on the device stand-in against the server stand-in; and the company identifier and passcode set-up rules.
using System;
using System.IO;
using System.Linq;
using Android.Content;
using SafeChat.Droid.Activities;
using SafeChat.Droid.Helpers;
using SafeChat.Droid.Services;
using SafeChat.Tests.Server;
using Xunit;

namespace SafeChat.Tests.Jobs
{
    using Device = Android.StandIn.Device;

    /// <summary>
    /// Not disposable: each test signs out itself, in a finally block or on its last line.
    /// </summary>
    [Collection("Device")]
    public class SignInTests
    {
        /// <summary>
        /// The app's assembly, booted either on a new data directory or again on an existing one.
        /// </summary>
        static readonly System.Reflection.Assembly App = typeof(SafeChat.Droid.App).Assembly;

        /// <summary>A new install; signed out first, since the app's services outlive a reboot in this process.</summary>
        static Device FreshInstall()
        {
            TestServer.Ensure();
            if (Device.Current != null) Walk.SignOut();
            var device = Device.Boot(App, Path.Combine(Path.GetTempPath(), "safechat-signin-" + Guid.NewGuid().ToString("N")));
            Assert.True(device.WaitFor("LoginBtn"), device.Screen());
            return device;
        }

        static void Login(Device device, string identifier)
        {
            device.Type("InvitationCode", identifier);
            device.Tap("LoginBtn");
        }

        static void Passcode(Device device, string digits)
        {
            foreach (var d in digits) device.Tap("button" + d);
        }

        /// <summary>
        /// Events accumulate for the whole process, so callers compare counts before and after
        /// rather than absolute values.
        /// </summary>
        static int Vibrations(Device device) => device.Events.Count(e => e.StartsWith("vibrate"));

        [Fact]
        public void SignInSetsUpTheDeviceAndReachesTheCaseListThenRestartsStraightThere()
        {
            var device = FreshInstall();
            try
            {
                Login(device, "acme");
                Assert.True(device.WaitFor("== ThemeActivity =="), device.Screen());
                // Login alone registers the device: user id, the prefixed tenant "P_acme", an SCID
                // and an IOT hub key are all stored once the theme screen opens.
                Assert.Equal("client-1", AuthService.Current.AuthInfo.UserObjId);
                Assert.Equal("P_acme", UserSettingsService.Current.UserSettings.TenantId);
                var info = DeviceInfoService.Current.DeviceInfo;
                Assert.False(string.IsNullOrEmpty(info.SCID));
                Assert.False(string.IsNullOrEmpty(info.IOTHubInfo.IOTHubKey));

                device.Tap("theme3_btn");
                device.Tap("selectBtn");
                // The third button is stored as index 2.
                Assert.Equal(2, ThemeManager.Current.SelectedTheme);
                // The passcode screen asks twice, changing its title between the entries.
                Assert.Equal("Setup Passcode", device.FindView("titleTV").StandInText);
                Passcode(device, "1234");
                Assert.Equal("Re-Enter Passcode", device.FindView("titleTV").StandInText);
                Passcode(device, "1234");
                Assert.True(device.WaitFor("Boundary dispute"), device.Screen());
                Assert.StartsWith("== CaseListActivity ==", device.Screen());
                var settings = UserSettingsService.Current.UserSettings;
                Assert.Equal("1234", settings.Passcode);
                Assert.True(settings.PassCodeEnabled);
                Assert.Equal("client1@example.com", UserSettingsService.Current.UserProfile.EmailAddress);
                device.Back(); // the set-up screens are gone: back leaves the app
                Assert.StartsWith("== (home screen: the app is not running) ==", device.Screen());

                // Booting again on the same data directory keeps the stored session, so the app
                // opens on the case list without asking for the passcode.
                device = Device.Boot(App, device.DataDir);
                Assert.StartsWith("== CaseListActivity ==", device.Screen());

                Walk.AwayFor31Seconds(device);
                Assert.Equal("Enter Passcode", device.FindView("titleTV").StandInText);
                // A wrong passcode vibrates exactly once and leaves the first indicator dot on its
                // empty drawable.
                var vibrations = Vibrations(device);
                Passcode(device, "9999");
                Assert.Equal(vibrations + 1, Vibrations(device));
                Assert.Contains("buttat1 LinearLayout [@drawable/bullat_rounded_empty_cyan]", device.Screen());
                Passcode(device, "1234");
                Assert.StartsWith("== CaseListActivity ==", device.Screen());
                device.Back(); // nor does the splash screen stay below the case list after a restart
                Assert.StartsWith("== (home screen: the app is not running) ==", device.Screen());
            }
            finally { Walk.SignOut(); }
        }

        /// <summary>
        /// Worked cases: " p_acme " is trimmed and kept without a second prefix, environment
        /// Production; "dpssales" and "DPSOffice" both map to P_SOLROTIACyneNor, with environments
        /// Sales and Office.
        /// </summary>
        [Theory]
        [InlineData(" p_acme ", "p_acme", "Production")]
        [InlineData("dpssales", "P_SOLROTIACyneNor", "Sales")]
        [InlineData("DPSOffice", "P_SOLROTIACyneNor", "Office")]
        public void IdentifierIsPrefixedOrMappedToItsTenant(string typed, string tenant, string environment)
        {
            var device = FreshInstall();
            try
            {
                Login(device, typed);
                Assert.True(device.WaitFor("== ThemeActivity =="), device.Screen());
                var settings = UserSettingsService.Current.UserSettings;
                Assert.Equal(tenant, settings.TenantId);
                Assert.Equal(environment, settings.Environment);
                device.Back(); // back from the theme screen goes to the login page, not to a second registration
                Assert.StartsWith("== SplashActivity ==", device.Screen());
            }
            finally { Walk.SignOut(); }
        }

        [Fact]
        public void EmptyOrUnknownIdentifierIsRefusedAndLoginIsOfferedAgain()
        {
            var device = FreshInstall();
            // An empty field is refused with a dialog.
            device.Tap("LoginBtn");
            Assert.Contains("Please enter a valid Company Identifier", device.Screen());
            device.Press("OK");

            Login(device, "nosuch");
            Assert.True(device.WaitFor("Invalid Company Identifier"), device.Screen());
            // The refused identifier is still left stored, prefixed, as the tenant.
            Assert.Equal("P_nosuch", UserSettingsService.Current.UserSettings.TenantId);
            device.Press("OK");
            // After OK the login page is usable again.
            Assert.Contains("LoginBtn ButtonView \"Login\"", device.Screen());
            Assert.StartsWith("== SplashActivity ==", device.Screen());
            // Not in a finally block; if an assertion above fails, the next FreshInstall's own
            // sign-out clears the leftover state.
            Walk.SignOut();
        }

        [Fact]
        public void ReEnteredPasscodeThatDiffersVibratesAndStartsTheSetUpAgain()
        {
            var device = FreshInstall();
            // PasscodeActivity is started directly in SETUP mode from the splash screen through
            // device.Run, skipping sign-in; WaitIdle lets it come up before any digit is tapped.
            device.Run(() =>
            {
                var intent = new Intent(device.TopActivity, typeof(PasscodeActivity));
                intent.PutExtra("Mode", "SETUP");
                device.TopActivity.StartActivity(intent);
            });
            device.WaitIdle();
            var vibrations = Vibrations(device);
            Passcode(device, "1234");
            Passcode(device, "4321");
            // Worked case: 1234 then 4321 do not match, so the device vibrates once and the screen
            // returns to its first step.
            Assert.Equal(vibrations + 1, Vibrations(device));
            Assert.Equal("Setup Passcode", device.FindView("titleTV").StandInText);
            // The mismatch enables no passcode.
            Assert.False(UserSettingsService.Current.UserSettings.PassCodeEnabled);
            Assert.StartsWith("== PasscodeActivity ==", device.Screen());
        }
    }
}
