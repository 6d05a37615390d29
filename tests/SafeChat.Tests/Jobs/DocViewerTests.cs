// Issue 7: a document opened from a chat (DocViewerActivity) - downloaded from Azurite, decrypted, saved and opened -
// and the network rules for the download, through the app on the device stand-in.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SOLROTIA.Core.IoC;
using SafeChat.DataAccess.Repositories;
using SafeChat.Droid.Services;
using Xunit;

namespace SafeChat.Tests.Jobs
{
    using Device = Android.StandIn.Device;

    [Collection("Device")]
    public class DocViewerTests : IDisposable
    {
        readonly Device device = Walk.SignIn("dpssales");
        readonly int seen = Device.Current.Events.Count; // events (kept for the whole process) before this test

        public void Dispose()
        {
            device.Network("wifi");
            Walk.SignOut();
        }

        /// <summary>Taps the document icon of the seeded PDF message in case M-1002 ("Lease renewal, Unit 4").</summary>
        void OpenSeededDocument(string network)
        {
            Assert.True(device.WaitFor("Lease renewal, Unit 4"), device.Screen());
            var names = Regex.Matches(device.Screen(), "caseNameTV TextView \"(.*)\"").Select(m => m.Groups[1].Value).ToList();
            device.Tap("caseListRV#" + names.IndexOf("Lease renewal, Unit 4"));
            // Newer messages already stored fill the first page; pulling down loads the older ones.
            if (!device.WaitFor("Please read and sign the engagement letter.", 5)) device.Tap("swipeRefreshLayout");
            Assert.True(device.WaitFor("Please read and sign the engagement letter."), device.Screen());
            device.Network(network);
            device.Tap("image_message_document#0");
        }

        [Fact]
        public void SeededPdfIsDecryptedSavedUnderItsContainerAndPathAndOpened()
        {
            OpenSeededDocument("wifi");
            Assert.True(device.WaitFor("Downloaded!", 30), device.Screen());
            Assert.Contains("open file: engagement-letter.pdf", device.Events.Skip(seen));

            var message = DependencyManager.Resolve<IChatMessageRepository>().GetMessagesFromMatterIdAsync("M-1002", null, 1, 500, 0).Result
                .Single(m => m.SourceMessageId == "M-1002-2");
            var saved = new FileIOService().GetFileUriInDocPath(Path.Combine(message.DocumentContainer, message.DocumentPath, message.DocumentFileName));
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "SafeChat.sln"))) root = root.Parent;
            Assert.Equal(File.ReadAllBytes(Path.Combine(root.FullName, "stubs", "Server", "docs", "engagement-letter.pdf")), File.ReadAllBytes(saved));
            device.Tap("emailBtn");
            Assert.Equal("mail: to:  | subject: File shared from SafeChat | File Name: engagement-letter.pdf | attached: engagement-letter.pdf", device.Events.Last());

            // Opened again, offline: the saved file is shown without a download.
            device.Back();
            device.Network("none");
            device.Tap("image_message_document#0");
            Assert.True(device.WaitFor("Downloaded!"), device.Screen());
            Assert.Equal(2, device.Events.Skip(seen).Count(e => e == "open file: engagement-letter.pdf"));
        }

        [Theory]
        [InlineData("cellular", "Not allowed to use mobile data for file download. Please go to settings")]
        [InlineData("none", "No Internet to download")]
        public void DownloadNeedsWifiOrMobileDataAllowedInSettings(string network, string error)
        {
            OpenSeededDocument(network);
            Assert.True(device.WaitFor(error), device.Screen());
            device.Press("OK");
            Assert.StartsWith("== ChatActivity ==", device.Screen());
            Assert.DoesNotContain(device.Events.Skip(seen), e => e.StartsWith("open file:"));
        }
    }
}
