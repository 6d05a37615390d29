// The FCM token is registered with the Notification Hub, a push shows a notification, sign-out unregisters it
// and a new token comes, so pushes come again after the next sign-in - through the app on the device stand-in.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Core.Config;
using WindowsAzure.Messaging;
using Xunit;

namespace SafeChat.Tests.Jobs
{
    [Collection("Device")]
    public class PushTests : IDisposable
    {
        public void Dispose() => Walk.SignOut();

        static string KeptToken() =>
            Application.Context.GetSharedPreferences("SafeChat_FCM", FileCreationMode.Private).GetString("Token", null);

        [Fact]
        public void TokenIsRegisteredPushIsShownAndSignOutUnregistersItUntilTheNextSignIn()
        {
            var device = Walk.SignIn("acme");
            var token = device.FcmToken;
            Assert.Equal(token, KeptToken());
            Assert.True(NotificationHub.StandInRegistered(token));
            Assert.Contains(new LocalConfigurations().AzureNHName, File.ReadAllText(Path.Combine(device.DataDir, "notification-hubs.json")));

            Assert.True(device.Push("New message", "Your case has an update"));
            Assert.Equal("notification: New message | Your case has an update", device.Events.Last(e => e.StartsWith("notification:")));

            device.Tap("settingsBtn");
            device.Tap("signOutLL");
            device.Press("Sign Out");
            Assert.True(device.WaitFor("LoginBtn"), device.Screen());
            Assert.True(SpinWait.SpinUntil(() => !NotificationHub.StandInRegistered(token), 5000));

            Walk.SignIn(device, "acme");
            device.Home();
            Assert.True(device.Push("New message", "After sign-in again"));
            Assert.Equal("notification: New message | After sign-in again", device.Events.Last(e => e.StartsWith("notification:")));
        }
    }
}
