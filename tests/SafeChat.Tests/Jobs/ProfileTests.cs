// The profile (ProfileActivity, opened from the case list) - details from the server, the two validation
// rules, and the picture scaled to fit 512 x 512 and uploaded - through the app on the device stand-in.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using SafeChat.Droid.Activities;
using SafeChat.Droid.Helpers;
using SafeChat.Droid.Services;
using SafeChat.Services.Network.Service;
using SkiaSharp;
using Xunit;

namespace SafeChat.Tests.Jobs
{
    using Device = Android.StandIn.Device;

    /// <summary>
    /// Shares the "Device" collection with the other device tests, so xUnit runs them one after
    /// another and never drives the single current device from two tests at once.
    /// </summary>
    [Collection("Device")]
    public class ProfileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test boots and signs in afresh with
        /// "dpssales", which the sign-in tests map to tenant P_SOLROTIACyneNor.
        /// </summary>
        readonly Device device = Walk.SignIn("dpssales");
        /// <summary>
        /// Event checks use Events.Skip(seen), so a toast left by an earlier test can neither
        /// satisfy nor break this test's assertions.
        /// </summary>
        readonly int seen; // the device's events (kept for the whole process) before this test

        public ProfileTests()
        {
            // Counted before the tap, so every event the profile raises falls after the mark.
            seen = device.Events.Count;
            device.Tap("profileBtn");
            Assert.True(device.WaitFor("client1@example.com"), device.Screen());
            // Polls at most 100 times at 0.1 s, about 10 seconds, until the helper stops
            // downloading, so the tests start with no picture download in flight.
            for (int i = 0; i < 100 && ProfileImageUploadDownloadHelper.Current.Downloading; i++) device.Wait(0.1);
        }

        /// <summary>
        /// Runs after every test, pass or fail, so the next test's SignIn finds no stored session.
        /// </summary>
        public void Dispose() => Walk.SignOut();

        /// <summary>
        /// Reads the details straight from the server, blocking on .Result, so assertions compare
        /// the screen with the server rather than with the app's cache.
        /// </summary>
        static UserProfileDTO OnServer() => UserApiService.Current.GetMyDetailsAsync(AuthService.Current, CryptoService.Current,
            UserSettingsService.Current, DeviceInfoService.Current, "x").Result.UserProfile;

        string Text(string id) => device.FindView(id).StandInText;

        /// <summary>
        /// A null checked state counts as off.
        /// </summary>
        bool On(string id) => device.FindView(id).StandInChecked == true;

        [Fact]
        public void ProfileShowsTheServersDetailsAndSavesEdits()
        {
            var before = OnServer();
            var stored = UserSettingsService.Current.UserProfile;
            // Boxing both sides into object arrays compares the five values in order, and a
            // failure prints the whole row.
            Assert.Equal(new object[] { before.FirstName, before.LastName, before.MobileNumber, before.EmailMeDocs, before.TextMeMilestones },
                new object[] { Text("firstName"), Text("lastName"), Text("mobile"), On("emailDocSW"), On("textMilestoneSW") });
            // The copy kept in settings holds the same name and number as the server.
            Assert.Equal((before.FirstName, before.MobileNumber), (stored.FirstName, stored.MobileNumber));
            // The finally block puts the server's original details back even when an assertion
            // fails, because later tests read the same account.
            try
            {
                device.Type("firstName", "Alicia");
                device.Type("lastName", "Clientson");
                device.Type("mobile", "07700900999");
                device.Check("emailDocSW", !before.EmailMeDocs);
                device.Check("textMilestoneSW", !before.TextMeMilestones);
                device.Tap("saveTV");
                // A successful save returns to the case list.
                Assert.True(device.WaitFor("== CaseListActivity =="), device.Screen());
                Assert.Contains("toast: User Saved", device.Events.Skip(seen));
                var after = OnServer();
                Assert.Equal(new object[] { "Alicia", "Clientson", "07700900999", !before.EmailMeDocs, !before.TextMeMilestones },
                    new object[] { after.FirstName, after.LastName, after.MobileNumber, after.EmailMeDocs, after.TextMeMilestones });
            }
            finally
            {
                // Also restores EmailMeMilestones and TextMeDocs, which the test never edits, so
                // the whole record matches what was read.
                UserApiService.Current.UpdateMyDetailsAsync(AuthService.Current, CryptoService.Current, UserSettingsService.Current, DeviceInfoService.Current,
                    new UserViewModel { UserId = "client-1", FirstName = before.FirstName, LastName = before.LastName, MobileNumber = before.MobileNumber,
                        EmailMeDocs = before.EmailMeDocs, EmailMeMilestones = before.EmailMeMilestones, TextMeDocs = before.TextMeDocs, TextMeMilestones = before.TextMeMilestones }, "x").Wait();
            }
        }

        [Theory]
        [InlineData("", "07700900001", "First name cannot be empty.")]
        [InlineData("Alice", "123456", "Telephone number not valid.")]
        public void EmptyFirstNameOrShortMobileIsRefused(string firstName, string mobile, string error)
        {
            // Each case breaks one rule: an empty first name with an 11-digit number, or a name
            // with a 6-digit number.
            device.Type("firstName", firstName);
            device.Type("mobile", mobile);
            device.Tap("saveTV");
            Assert.True(device.WaitFor(error), device.Screen());
            device.Press("Close");
            // After Close the profile page stays open.
            Assert.StartsWith("== ProfileActivity ==", device.Screen());
        }

        /// <summary>A 4000 x 3000 gallery photo, saved by leaving (Save in the dialog); a camera photo tagged
        /// "rotate 90", saved with saveTV.</summary>
        [Theory]
        [InlineData("Select From Gallery", 1, 512, 384)]
        [InlineData("Capture Photo", 6, 384, 512)]
        public async Task PickedPictureIsScaledShownAndUploaded(string source, byte orientation, int width, int height)
        {
            // The test photo is written into the device's data directory before it is picked.
            var photo = Path.Combine(device.DataDir, "photo.jpg");
            File.WriteAllBytes(photo, Jpeg(4000, 3000, orientation));
            device.Tap("imageUploadBtn");
            device.Press(source);
            device.Pick(photo);
            // Worked sizes: 4000 x 3000 fitted to 512 x 512 gives 512 x 384; with orientation 6
            // the picture is turned to 3000 x 4000 first and becomes 384 x 512. The screen shows
            // this size before any upload.
            Assert.Contains($"profileImageIV ImageView \"[image {width}x{height}]\"", device.Screen());
            // The two sources are saved two ways: the camera case with saveTV, the gallery case by
            // leaving the page.
            if (source == "Capture Photo") device.Tap("saveTV");
            else
            {
                device.Back();
                // Leaving with an unsaved picture asks first; the dialog's Save uploads it.
                Assert.True(device.WaitFor("You've not saved the profile image?"), device.Screen());
                device.Press("Save");
            }
            // Waits up to 30 seconds, longer than the default, to cover the upload.
            Assert.True(device.WaitFor("== CaseListActivity ==", 30), device.Screen());
            Assert.Contains("toast: User Saved", device.Events.Skip(seen));

            // The server's copy has the scaled size, so the scaled picture, not the 4000 x 3000
            // original, is what was sent.
            Assert.Equal((width, height), await PictureOnServer());
        }

        [Fact]
        public async Task PictureWhoseUploadFailsStaysToBeSavedAgain()
        {
            var photo = Path.Combine(device.DataDir, "photo.jpg");
            // 1000 x 250 upright fits 512 x 512 as 512 x 128: the factor is 512 / 1000 = 0.512,
            // and 250 x 0.512 = 128.
            File.WriteAllBytes(photo, Jpeg(1000, 250, 1));
            device.Tap("imageUploadBtn");
            device.Press("Select From Gallery");
            device.Pick(photo);
            // The network is cut only after the pick, so just the upload meets the offline state.
            device.Network("none");
            device.Back();
            device.Press("Save");
            Assert.True(device.WaitFor("The Internet Connection Appears to be Offline."), device.Screen());
            device.Press("OK");
            // After OK the profile stays open and no save was reported.
            Assert.StartsWith("== ProfileActivity ==", device.Screen());
            Assert.DoesNotContain("toast: User Saved", device.Events.Skip(seen));

            device.Network("wifi");
            // Leaving again asks again, which shows the picture is still pending; with wifi back
            // the same Save succeeds.
            device.Back();
            device.Press("Save");
            Assert.True(device.WaitFor("== CaseListActivity ==", 30), device.Screen());
            Assert.Equal((512, 128), await PictureOnServer());
        }

        [Fact]
        public void GalleryPickTheMediaStoreDoesNotKnowIsIgnored()
        {
            // A document URI from the downloads provider rather than a media-store item.
            var download = Android.Net.Uri.Parse("content://com.android.providers.downloads.documents/document/raw%3A%2Fsdcard%2FDownload%2Fscan.jpg");
            // OnActivityResult is non-public, so it is invoked by reflection inside device.Run,
            // with the gallery request code and an OK result, as if the gallery had returned this
            // URI.
            device.Run(() => typeof(ProfileActivity).GetMethod("OnActivityResult", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(device.TopActivity, new object[] { ProfileActivity.PickImageId, Android.App.Result.Ok, new Android.Content.Intent { Data = download } }));
            Assert.StartsWith("== ProfileActivity ==", device.Screen());
            // No captured image was set from the URI.
            Assert.Null(ProfileImageUploadDownloadHelper.Current.capturedImage);
        }

        static async Task<(int, int)> PictureOnServer()
        {
            // A plain HttpClient outside the app's own client, carrying the signed-in user's
            // access token as bearer.
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthService.Current.AuthInfo.AccessToken);
                // SkiaSharp decodes the returned bytes only so their width and height can be read.
                var picture = SKBitmap.Decode(await http.GetByteArrayAsync(Server.TestServer.Url + "P_SOLROTIACyneNor/api/User/ProfileImage/client-1"));
                return (picture.Width, picture.Height);
            }
        }

        /// <summary>A JPEG with an EXIF orientation tag (1 upright, 6 turned 90 degrees).</summary>
        static byte[] Jpeg(int width, int height, byte orientation)
        {
            using (var bitmap = new SKBitmap(width, height))
            {
                // A plain fill is enough; only the size and the orientation tag matter.
                bitmap.Erase(SKColors.SteelBlue);
                var jpeg = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 80).ToArray();
                // The segment is fixed except for the orientation byte passed in.
                byte[] exif = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8,
                    0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, orientation, 0, 0, 0, 0, 0, 0 };
                // Spliced in right after the first two bytes of the encoded JPEG, ahead of
                // everything else the encoder wrote.
                return jpeg.Take(2).Concat(exif).Concat(jpeg.Skip(2)).ToArray();
            }
        }
    }
}
