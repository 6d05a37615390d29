// The settings page (account, passcode switch) and sign-out, through the app on the device stand-in.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SafeChat.DataAccess.Managers;
using SafeChat.Droid;
using SafeChat.Droid.Activities;
using SafeChat.Droid.Helpers;
using SafeChat.Droid.Services;
using SafeChat.Tests.Server;
using Xunit;

namespace SafeChat.Tests.Jobs
{
    using Device = Android.StandIn.Device;

    /// <summary>
    /// Same "Device" collection, so these tests never overlap with the other tests that drive the
    /// device.
    /// </summary>
    [Collection("Device")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Runs after each test, pass or fail, so the next sign-in starts clean.
        /// </summary>
        public void Dispose() => Walk.SignOut();

        [Fact]
        public async Task SettingsShowTheAccountAndSignOutLeavesNothingOfTheUser()
        {
            var device = Walk.SignIn("acme");
            device.Tap("settingsBtn");
            // The four views are read in one Select, so a mismatch shows all four: the signed-in
            // account, the local server's address, the environment name and the app version.
            Assert.Equal(new[] { "client1@example.com", "http://localhost:5080/", "Local", "2.7.1" },
                new[] { "emailTV", "apiEndpoint", "environmentTV", "versionTV" }.Select(id => device.FindView(id).StandInText));
            // Each entry opens a web view whose text must contain that page's title; Back returns
            // to settings before the next entry is tapped.
            foreach (var (entry, page) in new[] { ("policyLL", "SafeChat Privacy Policy"), ("termsLL", "SafeChat Terms and Conditions") })
            {
                device.Tap(entry);
                Assert.Contains(page, device.FindView("webView").StandInText);
                device.Back();
            }
            // A one-byte file is enough, since the check at the end only asks whether sign-out
            // deleted it.
            var picture = new FileIOService().GetFileUriInDocPath("profile.jpg");
            File.WriteAllBytes(picture, new byte[] { 1 });

            device.Tap("signOutLL");
            // Cancel is tried first to show the warning dialog can be left without signing out.
            Assert.Contains("-- dialog: Warning --", device.Screen());
            device.Press("Cancel");
            Assert.DoesNotContain("dialog", device.Screen());
            device.Tap("signOutLL");
            device.Press("Sign Out");
            Assert.True(device.WaitFor("LoginBtn"), device.Screen());
            // Sign-out lands on the splash screen with the login button.
            Assert.StartsWith("== SplashActivity ==", device.Screen());

            // Every service the app keeps across activities must be emptied: hub connection,
            // token, device SCID, tenant, theme back to 0 and no cached cases.
            Assert.False(IOTHubClient.Current.IsConnected);
            Assert.Null(AuthService.Current.AuthInfo);
            Assert.Null(DeviceInfoService.Current.DeviceInfo.SCID);
            Assert.Null(UserSettingsService.Current.UserSettings.TenantId);
            Assert.Equal(0, ThemeManager.Current.SelectedTheme);
            Assert.Empty(await MatterManager.Current.LoadMatters());
            Assert.False(File.Exists(picture));
            // No shared-preferences file may still mention "client", the prefix of the signed-in
            // user's id.
            foreach (var file in Directory.GetFiles(Path.Combine(device.DataDir, "shared_prefs")))
                Assert.DoesNotContain("client", File.ReadAllText(file));
        }

        [Fact]
        public void PasscodeSwitchDecidesWhetherComingBackAsksForThePasscode()
        {
            var device = Walk.SignIn("acme");
            device.Tap("settingsBtn");
            // The mobile data switch is stored at once, without a save button.
            device.Check("mobileDataSW", true);
            Assert.True(UserSettingsService.Current.UserSettings.MobileDataEnabled);

            device.Check("passcodeSW", false);
            Assert.False(UserSettingsService.Current.UserSettings.PassCodeEnabled);
            // With the passcode off, coming back after 31 seconds away returns straight to the
            // settings page.
            Walk.AwayFor31Seconds(device);
            Assert.StartsWith("== SettingsActivity ==", device.Screen());

            device.Check("passcodeSW", true);
            Walk.AwayFor31Seconds(device);
            // With it on, the same absence asks for the passcode.
            Assert.Equal("Enter Passcode", device.FindView("titleTV").StandInText);
        }
    }

    /// <summary>The README's first sign-in on a new install, and a sign-out between tests (the services' Current outlive a reboot).</summary>
    static class Walk
    {
        /// <summary>
        /// Signs out first, because the services' Current instances survive the previous device's
        /// reboot within this process.
        /// </summary>
        public static Device SignIn(string code)
        {
            TestServer.Ensure();
            if (Device.Current != null) SignOut();
            // A new GUID-named data directory under the temp folder, so no file from another test
            // is visible.
            var device = Device.Boot(typeof(App).Assembly, Path.Combine(Path.GetTempPath(), "safechat-h4-" + Guid.NewGuid().ToString("N")));
            Assert.True(device.WaitFor("LoginBtn"), device.Screen());
            return SignIn(device, code);
        }

        /// <summary>
        /// Also used on its own to sign in again on a device that is already booted.
        /// </summary>
        public static Device SignIn(Device device, string code)
        {
            device.Type("InvitationCode", code);
            device.Tap("LoginBtn");
            // theme3_btn chooses the third theme, which ThemeManager stores as index 2.
            Assert.True(device.WaitFor("theme3_btn"), device.Screen());
            device.Tap("theme3_btn");
            device.Tap("selectBtn");
            // Eight digits: 1234 to set up the passcode, then 1234 again to confirm it.
            foreach (var digit in "12341234") device.Tap("button" + digit);
            // companyBtn shows the case list has been reached.
            Assert.True(device.WaitFor("companyBtn"), device.Screen());
            return device;
        }

        /// <summary>The time the app went to the background is put back instead of waiting.</summary>
        public static void AwayFor31Seconds(Device device)
        {
            device.Home();
            // lastActiveTime holds DateTime ticks; moving it 31 seconds back makes reopening look
            // like a return after 31 seconds away, without waiting.
            BaseActivity.lastActiveTime = DateTime.Now.AddSeconds(-31).Ticks;
            device.Open();
        }

        public static void SignOut()
        {
            // The hub is disconnected before the stored device, key, settings and auth data are
            // deleted.
            IOTHubClient.Current.Disconnect();
            DeviceInfoService.Current.Delete();
            CryptoService.Current.Delete();
            UserSettingsService.Current.Delete();
            AuthService.Current.Delete();
        }
    }
}
