// Error alerts (ErrorHandler, ErrorView) and the e-mail error report (ErrorReportingActivity) - through
// the app on the device stand-in; how the report ends, its empty-field rules and errors shown one at a time.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SOLROTIA.Core.IoC;
using SafeChat.Core.Contracts.Common;
using SafeChat.Core.Contracts.Platforms;
using SafeChat.Core.DTO;
using SafeChat.Droid.Activities;
using SafeChat.Droid.Services;
using SafeChat.Tests.Server;
using Xunit;

namespace SafeChat.Tests.Jobs
{
    using Device = Android.StandIn.Device;

    [Collection("Device")]
    public class ErrorReportTests : IDisposable
    {
        readonly Device device;

        public ErrorReportTests()
        {
            TestServer.Ensure();
            if (Device.Current != null) SignOut();
            device = Device.Boot(typeof(SafeChat.Droid.App).Assembly, Path.Combine(Path.GetTempPath(), "safechat-errors-" + Guid.NewGuid().ToString("N")));
            Assert.True(device.WaitFor("LoginBtn"), device.Screen());
        }

        public void Dispose()
        {
            device.Network("wifi");
            SignOut();
        }

        static void SignOut()
        {
            DeviceInfoService.Current.Delete();
            CryptoService.Current.Delete();
            UserSettingsService.Current.Delete();
            AuthService.Current.Delete();
        }

        static void ShowError(string summary) =>
            DependencyManager.Resolve<IErrorHandler>().showError(new ErrorViewModel { Summary = summary });

        int Mails() => device.Events.Count(e => e.StartsWith("mail:"));

        [Fact]
        public void OfflineSignInShowsTheAlertAndReportIsMailed()
        {
            device.Network("none");
            device.Type("InvitationCode", "acme");
            device.Tap("LoginBtn");
            Assert.True(device.WaitFor("The Internet Connection Appears to be Offline."), device.Screen());
            Assert.Contains("-- dialog: Error --", device.Screen());
            Assert.Contains("[OK] [Report]", device.Screen());

            device.Press("Report");
            Assert.True(device.WaitFor("== ErrorReportingActivity =="), device.Screen());
            Assert.Equal("SafeChat Error Report - P_acme", device.FindView("subjectET").StandInText);
            var screen = device.Screen();
            Assert.Contains("Error Summary: The Internet Connection Appears to be Offline.", screen);
            Assert.Contains("Service Address; http://localhost:5080/", screen);
            Assert.Contains("Tenant: P_acme", screen);
            var ended = ErrorReportingViewAction.Canceled;
            device.Run(() => ((ErrorReportingActivity)device.TopActivity).OnErrorReported += (s, action) => ended = action);
            ShowError("Next error");
            device.Wait(1);
            Assert.DoesNotContain("Next error", device.Screen()); // the handler waits until the report ends

            device.Type("toEmailET", "support@example.com");
            device.Tap("emailBtn");
            Assert.Equal(ErrorReportingViewAction.Sent, ended);
            var mail = device.Events.Last(e => e.StartsWith("mail:"));
            Assert.StartsWith("mail: to: support@example.com | subject: SafeChat Error Report - P_acme | Please tell us what you were doing.", mail);
            Assert.Contains("Error Summary: The Internet Connection Appears to be Offline.", mail);
            Assert.Contains("toast: Thanks for reporting.", device.Events);
            Assert.StartsWith("== SplashActivity ==", device.Screen());
            Assert.True(device.WaitFor("Next error"), device.Screen());
        }

        [Fact]
        public void ReportLeftWithBackEndsCanceled()
        {
            var report = new TaskCompletionSource<ErrorReportingViewAction>();
            DependencyManager.Resolve<IErrorReportingView>().ReportError(new ErrorViewModel { Summary = "Failed" }, report);
            Assert.True(device.WaitFor("== ErrorReportingActivity =="), device.Screen());
            Assert.False(report.Task.IsCompleted);
            device.Back();
            Assert.True(report.Task.Wait(5000));
            Assert.Equal(ErrorReportingViewAction.Canceled, report.Task.Result);
        }

        [Theory]
        [InlineData("", "SafeChat Error Report", "To email address is empty")]
        [InlineData("support@example.com", "  ", "Email subject is empty")]
        public void EmptyToOrSubjectIsRefused(string to, string subject, string toast)
        {
            ShowError("Failed to Sync Data with Remote Server.");
            Assert.True(device.WaitFor("[OK] [Report]"), device.Screen());
            device.Press("Report");
            Assert.True(device.WaitFor("== ErrorReportingActivity =="), device.Screen());
            var mails = Mails();

            device.Type("toEmailET", to);
            device.Type("subjectET", subject);
            device.Tap("emailBtn");
            Assert.Equal("toast: " + toast, device.Events.Last());
            Assert.Equal(mails, Mails());
            Assert.StartsWith("== ErrorReportingActivity ==", device.Screen());
        }

        [Fact]
        public void QueuedErrorsShowOneAtATime()
        {
            ShowError("first error");
            ShowError("second error");
            Assert.True(device.WaitFor("[OK] [Report]"), device.Screen());
            device.Wait(1);
            var screen = device.Screen();
            Assert.Single(screen.Split('\n'), l => l.StartsWith("-- dialog: Error"));
            var first = screen.Contains("first error") ? "first error" : "second error";
            var second = first == "first error" ? "second error" : "first error";
            Assert.DoesNotContain(second, screen);

            device.Press("OK");
            Assert.True(device.WaitFor(second), device.Screen());
            screen = device.Screen();
            Assert.DoesNotContain(first, screen);
            Assert.Single(screen.Split('\n'), l => l.StartsWith("-- dialog: Error"));
        }
    }
}
