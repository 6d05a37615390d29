// A document opened from a chat (DocViewerActivity) - downloaded from Azurite, decrypted, saved and opened -
// and the network rules for the download, through the app on the device stand-in.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json.Linq;
using SOLROTIA.Core.IoC;
using SafeChat.DataAccess.Models;
using SafeChat.DataAccess.Repositories;
using SafeChat.Droid.Services;
using SafeChat.Tests.Server;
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

        /// <summary>Taps the document icon of the seeded PDF message in case M-1002 ("Lease renewal, Unit 4"), or the last one shown.</summary>
        void OpenSeededDocument(string network, string text = "Please read and sign the engagement letter.", bool last = false)
        {
            Assert.True(device.WaitFor("Lease renewal, Unit 4"), device.Screen());
            var names = Regex.Matches(device.Screen(), "caseNameTV TextView \"(.*)\"").Select(m => m.Groups[1].Value).ToList();
            device.Tap("caseListRV#" + names.IndexOf("Lease renewal, Unit 4"));
            // Newer messages already stored fill the first page; pulling down loads the older ones.
            if (!device.WaitFor(text, 5)) device.Tap("swipeRefreshLayout");
            Assert.True(device.WaitFor(text), device.Screen());
            device.Network(network);
            device.Tap("image_message_document#" + (last ? Regex.Matches(device.Screen(), "image_message_document ").Count - 1 : 0));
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

        [Fact]
        public async Task LetterNamedWithoutExtensionWhoseDownloadFailsShowsTheErrorAndSaveOrMailWaits()
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Add("Authorization", "Bearer x.eyJvaWQiOiJoYW5kbGVyLTIifQ.x"); // handler-2
            var form = new MultipartFormDataContent { { new StringContent("Lease plan attached"), "text" }, { new ByteArrayContent(new byte[] { 1 }), "file", "plan.pdf" } };
            var posted = JObject.Parse(await (await http.PostAsync(TestServer.Url + "P_SOLROTIACyneNor/handler/cases/M-1002/messages", form)).Content.ReadAsStringAsync())["Payload"];
            await CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient().GetContainerReference("p-solrotiacynenor")
                .GetBlockBlobReference("M-1002/" + posted["DocVersionId"] + "/plan.pdf").DeleteAsync(); // the firm took the file back
            var messages = DependencyManager.Resolve<IChatMessageRepository>();
            ChatMessage stored = null;
            for (int i = 0; i < 100 && (stored = await messages.GetMessageFromSourceIdAsync((string)posted["SourceId"])) == null; i++) await Task.Delay(100);
            stored.DocumentName = "Lease plan"; // the firm's letter name, which need not end in an extension
            await messages.UpdateMessageAsync(stored);

            OpenSeededDocument("wifi", "Lease plan attached", true);
            for (int open = 0; open < 2; open++) // the second time the path kept by the first is set but holds no file
            {
                Assert.True(device.WaitFor("File can not be downloaded"), device.Screen());
                device.Back();
                foreach (var button in new[] { "emailBtn", "backButton" })
                {
                    device.Tap(button);
                    Assert.Equal("toast: Please wait", device.Events.Last());
                }
                device.Back();
                if (open == 0) device.Tap("image_message_document#" + (Regex.Matches(device.Screen(), "image_message_document ").Count - 1));
            }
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
