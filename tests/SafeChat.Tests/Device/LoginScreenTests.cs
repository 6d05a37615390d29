// Boots the app on the Android device stand-in and finds the login page on its screen (issue 3 item 6).
using System;
using System.IO;
using Xunit;

namespace SafeChat.Tests.Device
{
    [Collection("Device")]
    public class LoginScreenTests
    {
        [Fact]
        public void FreshInstallShowsCompanyIdentifierEntryAndLoginButton()
        {
            var data = Path.Combine(Path.GetTempPath(), "safechat-device-" + Guid.NewGuid().ToString("N"));
            var device = Android.StandIn.Device.Boot(typeof(SafeChat.Droid.App).Assembly, data);

            Assert.True(device.WaitFor("LoginBtn", 20), device.Screen());
            Assert.StartsWith("== SplashActivity ==", device.Screen());
            Assert.Equal("(Company Identifier)", device.FindView("InvitationCode").StandInText);
            Assert.Equal("Login", device.FindView("LoginBtn").StandInText);
        }
    }
}
