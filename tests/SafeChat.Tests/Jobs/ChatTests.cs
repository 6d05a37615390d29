// The chat of a case - through the app on the device stand-in against the server stand-in, signed in as
// client-2 (case M-2001 has 55 messages, M-2002 no handler); and the core library's own IoT hub client.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLROTIA.Core.IoC;
using SafeChat.DataAccess.Models;
using SafeChat.DataAccess.Repositories;
using SafeChat.Droid.Activities;
using SafeChat.Droid.Services;
using SafeChat.Services;
using SafeChat.Services.Network.Service;
using SafeChat.Tests.Server;
using Xunit;

namespace SafeChat.Tests.Jobs
{
    using Device = Android.StandIn.Device;
    using CoreIot = SafeChat.Core.Networking.IoT;

    /// <summary>client-2 signed in through the login page, theme and passcode, on the case list.</summary>
    public class ChatApp : IDisposable
    {
        readonly string user = Environment.GetEnvironmentVariable("SAFECHAT_B2C_USER");

        public ChatApp()
        {
            TestServer.Ensure();
            Environment.SetEnvironmentVariable("SAFECHAT_B2C_USER", "client-2");
            if (Device.Current != null) SignedInApp.SignOut();
            var device = Device.Boot(typeof(SafeChat.Droid.App).Assembly, Path.Combine(Path.GetTempPath(), "safechat-chat-" + Guid.NewGuid().ToString("N")));
            Assert.True(device.WaitFor("LoginBtn"), device.Screen());
            device.Type("InvitationCode", "dpssales");
            device.Tap("LoginBtn");
            Assert.True(device.WaitFor("== ThemeActivity =="), device.Screen());
            // A first sync looks back 5 minutes: what an earlier run left on a running server is not news.
            DeviceInfoService.Current.UpdateLastSyncTime(DateTime.Now);
            device.Tap("theme3_btn");
            device.Tap("selectBtn");
            foreach (var digit in "12341234") device.Tap("button" + digit);
            Assert.True(device.WaitFor("Employment contract review"), device.Screen());
        }

        public void Dispose()
        {
            SignedInApp.SignOut();
            Environment.SetEnvironmentVariable("SAFECHAT_B2C_USER", user);
        }
    }

    [Collection("Device")]
    public class ChatTests : IClassFixture<ChatApp>, IDisposable
    {
        static IChatMessageRepository Messages => DependencyManager.Resolve<IChatMessageRepository>();
        static Device Phone => Device.Current;
        static readonly string Run = " #" + Guid.NewGuid().ToString("N").Substring(0, 4); // the server may outlive a run

        public ChatTests(ChatApp app) { }

        public void Dispose()
        {
            Phone.Network("wifi");
            for (int i = 0; i < 3 && !Phone.Screen().StartsWith("== CaseListActivity =="); i++) Phone.Back();
        }

        static string[] Bodies() => Regex.Matches(Phone.Screen(), "text_message_body TextView \"(.*)\"").Select(m => m.Groups[1].Value).ToArray();

        static void Open(string caseName, int rows = 50)
        {
            var names = Regex.Matches(Phone.Screen(), "caseNameTV TextView \"(.*)\"").Select(m => m.Groups[1].Value).ToList();
            Phone.Tap("caseListRV#" + names.IndexOf(caseName));
            Assert.True(Phone.WaitFor("== ChatActivity ==") && Until(() => Bodies().Length >= rows), Phone.Screen());
        }

        static bool Until(Func<bool> done, double seconds = 20)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); !done(); Phone.Wait(0.2))
                if (DateTime.Now > end) return false;
            return true;
        }

        static async Task<string[]> ServerTextsAsync() =>
            (await SignedInApp.HandlerViewAsync("handler-1", "M-2001")).OrderBy(m => (DateTime)m["DatePosted"]).Select(m => (string)m["Text"]).ToArray();

        static async Task<JToken> OnServerAsync(string text)
        {
            for (int i = 0; i < 100; i++, await Task.Delay(200))
            {
                var found = (await SignedInApp.HandlerViewAsync("handler-1", "M-2001")).FirstOrDefault(m => (string)m["Text"] == text);
                if (found != null) return found;
            }
            throw new TimeoutException(text + " did not reach the server");
        }

        static async Task<string> SendAsync(string text, string attach = null, string file = null)
        {
            if (attach != null)
            {
                Phone.Tap("imageViewAttach");
                Phone.Press(attach);
                Phone.Pick(file);
                Assert.EndsWith(attach == "Attach File" ? Path.GetFileName(file) : ".jpg", Phone.FindView("attachedNameTV").StandInText);
            }
            Phone.Type("EditTextContent", text);
            Phone.Tap("imageViewSend");
            var sent = await OnServerAsync(text);
            Assert.Equal("client-2", (string)sent["SenderId"]);
            Assert.Equal("handler-1", (string)sent["ToUserId"]);
            Assert.True(Until(() => Messages.GetMessageFromSourceIdAsync((string)sent["SourceId"]).Result?.MessagePending == false)); Phone.WaitIdle();
            return (string)sent["SourceId"];
        }

        /// <summary>The uploaded blob: metadata as MessageSender sets them, content AES-encrypted with the upload's key.</summary>
        static async Task AssertUploadedAsync(string sourceId, byte[] content, string format)
        {
            var message = await Messages.GetMessageFromSourceIdAsync(sourceId);
            var blob = CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient().GetContainerReference(message.DocumentContainer)
                .GetBlockBlobReference(message.DocumentPath + "/" + message.DocumentFileName);
            await blob.FetchAttributesAsync();
            Assert.Equal(format, blob.Metadata["SELNERIODocFormat"]);
            Assert.Equal(sourceId, blob.Metadata["SELNERIOMessageSourceId"]);
            Assert.Equal(message.DocVersionId, blob.Metadata["SELNERIODocVersionId"]);
            Assert.Equal("client-2", blob.Metadata["SELNERIOMessageSenderId"]);
            var encrypted = new byte[blob.Properties.Length];
            await blob.DownloadToByteArrayAsync(encrypted, 0);
            Assert.NotEqual(content, encrypted);
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = Convert.FromBase64String(message.DocumentAESKey);
                Assert.Equal(content, aes.DecryptCbc(encrypted, Convert.FromBase64String(message.DocumentAESIV)));
            }
        }

        [Fact]
        public async Task ChatLoadsPagesSendsAttachesAndReceivesInRealTime()
        {
            Open("Employment contract review");
            var server = await ServerTextsAsync();
            Assert.Equal(server.Skip(server.Length - 50), Bodies());
            Assert.Matches("image_message_profile ImageViewAsync \"\\[image 16x16\\]\"\\s+text_message_name TextView \"handler1@example.com\"\\s+"
                + "text_message_body TextView \".*\"\\s+sentDateTime TextView \"\\d\\d/\\d\\d/\\d{4} \\d\\d:\\d\\d [AP]M\"", Phone.Screen());
            Phone.Tap("swipeRefreshLayout");
            Assert.True(Until(() => Bodies().Length > 50), Phone.Screen());
            Assert.Equal(server.Skip(server.Length - Bodies().Length), Bodies());

            await SendAsync("Clause 9 is fine now" + Run);
            var pdf = Path.Combine(TestServer.Root, "stubs", "Server", "docs", "engagement-letter.pdf");
            await AssertUploadedAsync(await SendAsync("Signed letter" + Run, "Attach File", pdf), File.ReadAllBytes(pdf), "PDF");
            var notes = Path.Combine(Phone.DataDir, "notes");
            File.WriteAllText(notes, "Call the surveyor");
            await SendAsync("Notes without an extension" + Run, "Attach File", notes);
            var photo = Path.Combine(Phone.DataDir, "photo.jpg");
            using (var bitmap = new SkiaSharp.SKBitmap(8, 8))
                File.WriteAllBytes(photo, SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 80).ToArray());
            await AssertUploadedAsync(await SendAsync("Photo of the signature page" + Run, "Capture Photo", photo), File.ReadAllBytes(photo), "JPG");

            var vibrations = Phone.Events.Count(e => e.StartsWith("vibrate"));
            var posted = await SignedInApp.HandlerPostAsync("handler-1", "M-2001", "Signed copy received" + Run);
            Assert.True(Phone.WaitFor("Signed copy received" + Run, 10), Phone.Screen());
            Assert.Matches("NewMsgIndLL LinearLayout\n\\s+image_message_profile.*\n.*\n\\s+text_message_body TextView \"Signed copy received" + Run + "\"", Phone.Screen());
            Assert.True(Phone.Events.Count(e => e.StartsWith("vibrate")) > vibrations);
            Assert.True(Until(() => Messages.GetMessageFromSourceIdAsync((string)posted["SourceId"]).Result?.NewMessage == false, 5));

            Phone.Back();
            await SignedInApp.HandlerPostAsync("handler-1", "M-2001", "Completion statement to follow" + Run);
            Assert.True(Phone.WaitFor("newMessageCountTV TextView \"1\"", 10), Phone.Screen());

            Phone.Home();
            await SignedInApp.HandlerPostAsync("handler-1", "M-2001", "Exchange date agreed" + Run);
            Phone.Wait(2);
            Phone.Open();
            Assert.True(Phone.WaitFor("newMessageCountTV TextView \"2\"", 10), Phone.Screen());
        }

        [Fact]
        public async Task AMilestoneDocumentOpensInTheViewerAsAMilestone()
        {
            Open("Employment contract review");
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Add("Authorization", "Bearer x.eyJvaWQiOiJoYW5kbGVyLTEifQ.x"); // handler-1
                var pdf = new ByteArrayContent(File.ReadAllBytes(Path.Combine(TestServer.Root, "stubs", "Server", "docs", "engagement-letter.pdf")));
                (await http.PostAsync(TestServer.Url + "P_SOLROTIACyneNor/handler/cases/M-2001/messages", new MultipartFormDataContent {
                    { new StringContent("Completion statement" + Run), "text" }, { new StringContent("true"), "milestone" }, { pdf, "file", "completion.pdf" } })).EnsureSuccessStatusCode();
            }
            Assert.True(Phone.WaitFor("Completion statement" + Run, 10), Phone.Screen());
            Phone.Tap("image_message_document#" + (Regex.Matches(Phone.Screen(), "image_message_document").Count - 1));
            Assert.True(Phone.WaitFor("== DocViewerActivity ==") && Phone.TopActivity.Intent.GetBooleanExtra("IsMilestone", false), Phone.Screen());
        }

        static int NoMore() => Phone.Events.Count(e => e == "toast: No More Messages.");

        [Fact]
        public async Task PullingAddsOlderPagesByPageAndOffsetUntilNoMore()
        {
            Open("Employment contract review");
            // a live message first, so the shown count is no whole number of pages
            await SignedInApp.HandlerPostAsync("handler-1", "M-2001", "Arrived before the pull" + Run);
            Assert.True(Phone.WaitFor("Arrived before the pull" + Run, 10), Phone.Screen());
            var server = await ServerTextsAsync();
            var toasts = NoMore();
            for (int pulls = 0; pulls < 5 && NoMore() == toasts; pulls++)
            {
                var shown = Bodies().Length;
                Phone.Tap("swipeRefreshLayout");
                Until(() => Bodies().Length > shown || NoMore() > toasts, 10);
            }
            Assert.Equal(server, Bodies());
            Assert.False(Phone.FindView("swipeRefreshLayout").Enabled);
            var pageTwoAfterThree = await Messages.GetMessagesFromMatterIdAsync("M-2001", "", 2, 50, 3);
            Assert.Equal(server.Reverse().Skip(53).Take(50), pageTwoAfterThree.Select(m => m.Text));
        }

        [Fact]
        public async Task SearchFiltersAfterASecondOfQuietAndShowsWhatIsSentMeanwhile()
        {
            Open("Employment contract review");
            Phone.Type("messageSearch", "bonus");
            Assert.Equal(50, Bodies().Length);
            Assert.True(Until(() => Bodies().Length < 50, 3), Phone.Screen());
            Assert.NotEmpty(Bodies());
            Assert.All(Bodies(), text => Assert.Contains("bonus", text));

            Phone.Type("messageSearch", "nothing like this" + Run);
            Assert.True(Until(() => Bodies().Length == 0, 3), Phone.Screen());
            await SendAsync("Sent while searching" + Run);
            Assert.Equal(new[] { "Sent while searching" + Run }, Bodies());
        }

        [Fact]
        public async Task MessageSentOfflineStaysPendingAndIsSentWhenTheAppStartsAgain()
        {
            Open("Employment contract review");
            Phone.Network("none");
            Phone.Type("EditTextContent", "Written on the train" + Run);
            Phone.Tap("imageViewSend");
            Assert.True(Until(() => Messages.GetPendingMessages().Result.Any(m => m.Text == "Written on the train" + Run)));
            Assert.True(Phone.WaitFor("-- dialog: Error --\n  The Internet Connection Appears to be Offline."), Phone.Screen());
            Phone.Press("OK");
            Phone.Wait(1);
            Assert.DoesNotContain(await SignedInApp.HandlerViewAsync("handler-1", "M-2001"), m => (string)m["Text"] == "Written on the train" + Run);

            Phone.Network("wifi");
            BaseActivity.lastActiveTime = DateTime.Now.Ticks;
            Device.Boot(typeof(SafeChat.Droid.App).Assembly, Phone.DataDir);
            var sent = await OnServerAsync("Written on the train" + Run);
            Assert.True(Until(() => Messages.GetMessageFromSourceIdAsync((string)sent["SourceId"]).Result?.MessagePending == false)); Phone.WaitIdle();
        }

        [Fact]
        public async Task AMessageSentLaterStaysInItsOwnChatOnce()
        {
            var seen = Phone.Events.Count;
            Action<string> writeOffline = text =>
            {
                Phone.Network("none");
                Phone.Type("EditTextContent", text + Run);
                Phone.Tap("imageViewSend");
                Assert.True(Phone.WaitFor("-- dialog: Error --"), Phone.Screen());
                Phone.Press("OK");
            };
            // sent when the chat comes back while a search hides it
            Open("Employment contract review");
            writeOffline("Sent from the tunnel");
            Phone.Network("wifi");
            Phone.Type("messageSearch", "nothing like this" + Run);
            Assert.True(Until(() => Bodies().Length == 0, 3), Phone.Screen());
            Phone.Home();
            Phone.Open();
            await OnServerAsync("Sent from the tunnel" + Run);
            // sent while the chat of another case is open
            writeOffline("Sent from the lift");
            Phone.Back();
            Assert.True(Phone.WaitFor("-- dialog: Error --"), Phone.Screen());
            Phone.Press("OK");
            Phone.Network("wifi");
            Open("Settlement agreement", 0);
            await OnServerAsync("Sent from the lift" + Run);
            Phone.Wait(1);
            Assert.Empty(Bodies());
            Phone.Back();
            Open("Employment contract review");
            Assert.Single(Bodies(), text => text == "Sent from the tunnel" + Run);
            Assert.Single(Bodies(), text => text == "Sent from the lift" + Run);
            Assert.DoesNotContain(Phone.Events.Skip(seen), e => e.StartsWith("crash"));
        }

        [Fact]
        public void GalleryPickTheMediaStoreDoesNotKnowIsNotAttached()
        {
            Open("Employment contract review");
            var host = typeof(Android.App.FragmentManager).GetProperty("Host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Phone.TopActivity.FragmentManager);
            var fragment = ((System.Collections.IEnumerable)host.GetType().GetField("fragments", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host)).OfType<SafeChat.Droid.Fragments.MessasgeFragment>().Single();
            var download = Android.Net.Uri.Parse("content://com.android.providers.downloads.documents/document/raw%3A%2Fsdcard%2FDownload%2Fscan.pdf");
            Phone.Run(() => fragment.OnActivityResult(SafeChat.Droid.Fragments.MessasgeFragment.PickImageId, Android.App.Result.Ok, new Android.Content.Intent { Data = download }));
            Assert.StartsWith("== ChatActivity ==", Phone.Screen());
            Assert.Null(Phone.FindView("attachedNameTV")); // shown only with an attachment
        }

        [Fact]
        public void BlankTextAndACaseWithoutHandlerAreRefused()
        {
            Open("Employment contract review");
            Phone.Type("EditTextContent", "   ");
            Phone.Tap("imageViewSend");
            Assert.Contains("toast: Message cannot be blank.", Phone.Events);
            Phone.Back();

            Open("Settlement agreement", 0);
            Phone.Type("EditTextContent", "Who is my solicitor?");
            Phone.Tap("imageViewSend");
            Assert.Contains("toast: Handler not defined for the matter. Cannot send the message.", Phone.Events);
        }
    }

    /// <summary>The core's IOTHubClient with the identity of a device the app's services registered.</summary>
    [Collection("Device")]
    public class CoreIotClientTests : IClassFixture<SignedInApp>
    {
        [Fact]
        public async Task CoreClientSendsAndReceivesAndDropsATamperedMessage()
        {
            await SignedInApp.EnsureRegisteredAsync();
            var me = await UserApiService.Current.GetMyDetailsAsync(AuthService.Current, CryptoService.Current, UserSettingsService.Current, DeviceInfoService.Current, "x");
            UserSettingsService.Current.Save(UserProfile.ConvertFromUserProfileDTO(me.UserProfile));
            var hub = CoreIot.IOTHubClient.Current;
            var received = new System.Collections.Concurrent.BlockingCollection<ChatMessageDTO>();
            EventHandler<ChatMessageEventArgs> onMessage = (s, e) => received.Add(e.RTChatMessage);
            hub.onReceivedMessage += onMessage;
            try
            {
                Assert.True(hub.Conntect(AuthService.Current, DeviceInfoService.Current, CryptoService.Current));
                await SignedInApp.HandlerPostAsync("handler-1", "M-1001", "Searches are back");
                Assert.True(received.TryTake(out var message, 30000));
                Assert.Equal("Searches are back", message.Text);
                Assert.Equal("handler-1", message.MessageSender.Id);

                var source = Guid.NewGuid().ToString();
                hub.SendMessage(source, "M-1001", "Sent over the hub", null);
                for (int i = 0; i < 100 && !(await SignedInApp.HandlerViewAsync("handler-1", "M-1001")).Any(m => (string)m["SourceId"] == source); i++) await Task.Delay(100);
                Assert.Contains(await SignedInApp.HandlerViewAsync("handler-1", "M-1001"), m => (string)m["SourceId"] == source && (string)m["SenderId"] == "client-1");

                var forged = CryptoService.Current.EncryptPayload(JsonConvert.SerializeObject(new { Id = 1, SourceId = "forged", Text = "Forged" }));
                var arrive = typeof(CoreIot.IOTHubClient).GetMethod("OnMessageReceived", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (var hmac in new[] { CryptoService.Current.GenerateHMAC(forged.Reverse().ToArray()), CryptoService.Current.GenerateHMAC(forged) })
                {
                    var envelope = new CoreIot.IOTMessageDTO { Payload = Convert.ToBase64String(forged), MetaData = new CoreIot.ChatMessageMetaDataDTO { HMAC = hmac } };
                    arrive.Invoke(hub, new object[] { null, new global::Core.Network.IoTHub.IOTMessageEventArgs { Message = JsonConvert.SerializeObject(envelope) } });
                }
                Assert.True(received.TryTake(out message, 0));
                Assert.Equal("Forged", message.Text);
                Assert.Equal(0, received.Count);
            }
            finally
            {
                hub.onReceivedMessage -= onMessage;
                hub.Disconnect();
            }
        }
    }
}
