/*
 * Shows a document attached to a chat message. OnCreate rebuilds a ChatMessage from intent extras,
 * forces its document names to a .pdf extension, and looks for a cached copy under the container
 * and document path the message carries. If that file exists it is displayed at once; otherwise
 * downloadFile checks connectivity, fetches a read SAS URI, saves the returned location on the
 * message, downloads the blob, decrypts it when an AES key is present, writes it to the document
 * folder and calls displayFileAtPath. The filePath and fileName fields are shared with the save
 * and email handlers, which only show a "Please wait" toast until filePath names an existing file.
 * Pressing OK on any popup closes the activity.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Android.Runtime;
using Android.Views;
using Android.Net;
using Android.Net.Http;
using System.IO;
using SafeChat.Services;
using SafeChat.Droid.Services;
using SOLROTIA.Core.IoC;
using SafeChat.Services.Network.Service;
using SafeChat.DataAccess.Repositories;
using System.Net.Http;
using SafeChat.DataAccess.Models;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Blob;
using SafeChat.Core.Contracts.Platforms;
using SafeChat.Core.DTO;
using SafeChat.Droid.Security;
using Xamarin.Essentials;
using SafeChat.Core.Configurations;

namespace SafeChat.Droid.Activities
{
    [Activity(Label = "DocViewerActivity")]
    public class DocViewerActivity : BaseActivity
    {
        WebView webView;
        ChatMessage chatMessage;
        ProgressDialog progressDialog;
        AlertDialog alertDialog;
        TextView messageTV;
        Button openBtn;
        LinearLayout downloadLL;
        /// <summary>
        /// Name used for the local copy and in the save and email messages; it is set from
        /// DocumentFileName once a cached or downloaded file is known.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Full local path of the document; it stays null until a cached file is found or a
        /// download is saved, and it goes back to null when an empty file is rejected, which is the
        /// "not ready" test in the save and email handlers.
        /// </summary>
        private string filePath;
        /// <summary>
        /// Set once displayFileAtPath has shown the file or handed it to another app, so OnResume
        /// can hide the spinner when the user comes back from an external viewer.
        /// </summary>
        private Boolean fileLoaded = false;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.docViewerLayout);

            webView = FindViewById<WebView>(Resource.Id.webView);
            messageTV = FindViewById<TextView>(Resource.Id.downloadMessage);
            openBtn = FindViewById<Button>(Resource.Id.openBtn);
            downloadLL = FindViewById<LinearLayout>(Resource.Id.downloadLayout);
            downloadLL.Visibility = ViewStates.Visible;
            webView.Visibility = ViewStates.Gone;

            chatMessage = new ChatMessage();
            // When an extra is absent, numeric extras default to 0, boolean extras to false, and
            // string extras come back null.
            chatMessage.Id = Intent.GetIntExtra("Id", 0);
            chatMessage.SourceMessageId = Intent.GetStringExtra("SourceMessageId");
            chatMessage.MessageId = Intent.GetIntExtra("MessageId", 0);
            chatMessage.Text = Intent.GetStringExtra("Text");
            chatMessage.MessageSenderId = Intent.GetStringExtra("MessageSenderId");
            chatMessage.ToUserId = Intent.GetStringExtra("ToUserId");
            chatMessage.MatterId = Intent.GetStringExtra("MatterId");
            // Dates arrive as strings, so each one is parsed only when its extra is present;
            // otherwise the model's default value stays.
            if (Intent.HasExtra("DateViewed"))
            {
                chatMessage.DateViewed = DateTime.Parse(Intent.GetStringExtra("DateViewed"));
            }
            if (Intent.HasExtra("DatePosted"))
            {
                chatMessage.DatePosted = DateTime.Parse(Intent.GetStringExtra("DatePosted"));
            }

            chatMessage.NewMessage = Intent.GetBooleanExtra("NewMessage", false);
            chatMessage.Deleted = Intent.GetBooleanExtra("Deleted", false);
            chatMessage.DocVersionId = Intent.GetStringExtra("DocVersionId");
            chatMessage.DocVersion = Intent.GetIntExtra("DocVersion", 0);
            chatMessage.DocumentNote = Intent.GetStringExtra("DocumentNote");

            if (Intent.HasExtra("DocumentOnDate"))
            {
                chatMessage.DocumentOnDate = DateTime.Parse(Intent.GetStringExtra("DocumentOnDate"));
            }
            chatMessage.DocumentName = Intent.GetStringExtra("DocumentName");
            //Changing extension to PDF for chatMessage.documentName
            String docFileExtension = System.IO.Path.GetExtension(chatMessage.DocumentName);
            // The lower-cased comparison keeps "a.PDF" unchanged; "report.docx" becomes
            // "report.pdf", and a name with no extension, such as "report", gets ".pdf" appended
            // by ChangeExtension.
            if (!docFileExtension.ToLower().Equals(".pdf"))
            {
                chatMessage.DocumentName = System.IO.Path.ChangeExtension(chatMessage.DocumentName, ".pdf");
            }
            chatMessage.DocumentFileName = Intent.GetStringExtra("DocumentFileName");
            // With no separate file name passed, the display name is used; it has already been
            // normalised above.
            if (String.IsNullOrEmpty(chatMessage.DocumentFileName))
            {
                chatMessage.DocumentFileName = chatMessage.DocumentName;
            }
            // This name is normalised the same way because it is the last segment of the cache
            // path probed below and the name downloadFile saves under.
            String docFileNameExtension = System.IO.Path.GetExtension(chatMessage.DocumentFileName);
            if (!docFileNameExtension.ToLower().Equals(".pdf"))
            {
                chatMessage.DocumentFileName = System.IO.Path.ChangeExtension(chatMessage.DocumentFileName, ".pdf");
            }



            if (Intent.HasExtra("DocumentLastAccessed"))
            {
                chatMessage.DocumentLastAccessed = DateTime.Parse(Intent.GetStringExtra("DocumentLastAccessed"));
            }
            chatMessage.DocumentContainer = Intent.GetStringExtra("DocumentContainer");
            // The key and IV are base64 strings that downloadFile decodes; a null or empty key
            // means the blob is saved exactly as downloaded.
            chatMessage.DocumentAESKey = Intent.GetStringExtra("DocumentAESKey");
            chatMessage.DocumentAESIV = Intent.GetStringExtra("DocumentAESIV");
            chatMessage.DocumentPath = Intent.GetStringExtra("DocumentPath");
            chatMessage.DocumentDraftPath = Intent.GetStringExtra("DocumentDraftPath");
            chatMessage.DocumentPending = Intent.GetBooleanExtra("DocumentPending", false);
            chatMessage.MessagePending = Intent.GetBooleanExtra("MessagePending", false);
            chatMessage.IsMilestone = Intent.GetBooleanExtra("IsMilestone", false);
            chatMessage.DocumentStatus = Intent.GetStringExtra("DocumentStatus");

            // One dialog serves both the download and the decrypt phases; only its message changes
            // between them.
            progressDialog = new ProgressDialog(this);
            //Progress dialog type (Spinner or Horizontal):
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);

            ImageView backButton = FindViewById<ImageView>(Resource.Id.backButton);
            // Tapping this view copies the local document into the public Downloads folder under
            // fileName and never overwrites a file of the same name there; both outcomes are
            // reported in a popup whose OK button closes the activity.
            backButton.Click += (sender, e) =>
            {
                if (filePath != null && File.Exists(filePath))
                {
                    string myPath = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, fileName);
                    if (File.Exists(myPath))
                    {
                        ShowSimpleErrorPopup("Exists", "File: " + fileName + " is already exist in Download folder.");
                    }
                    else
                    {
                        File.Copy(filePath, myPath);
                        ShowSimpleErrorPopup("Saved", "File: " + fileName + " saved to the Download folder.");
                    }
                }
                else
                {
                    Toast.MakeText(this, "Please wait", ToastLength.Short).Show();
                }
            };

            // ExperimentalFeatures.Enable switches on Xamarin.Essentials features gated as
            // experimental; the email handler's attachment depends on the first of these being
            // enabled before the handler runs.
            ExperimentalFeatures.Enable("EmailAttachments_Experimental");
            ExperimentalFeatures.Enable("ShareFileRequest_Experimental");

            ImageView emailBtn = FindViewById<ImageView>(Resource.Id.emailBtn);
            // Opens the system email composer with the local file attached and its name in the
            // body.
            emailBtn.Click += async (sender, e) =>
            {
                if (filePath == null || !File.Exists(filePath))
                {
                    Toast.MakeText(this, "Please wait", ToastLength.Short).Show();
                    return;
                }
                var message = new EmailMessage
                {
                    Subject = "File shared from SafeChat",
                    Body = "File Name: " + fileName
                };
                message.Attachments.Add(new EmailAttachment(filePath));

                await Email.ComposeAsync(message);
            };

            // Any failure to hand the file to an external viewer, including a null or missing
            // path, becomes a popup that closes the activity.
            openBtn.Click += async (sender, e) =>
            {
                try
                {
                    await OpenPDFAsync();
                }
                catch (Exception)
                {
                    ShowSimpleErrorPopup("Error", "File can not be opened");
                }
            };

            // downloadFile stores both location parts on the message and persists them, so a
            // message downloaded earlier can be found here under
            // Container/DocumentPath/DocumentFileName, the same layout downloadFile writes.
            if (chatMessage.DocumentContainer != null && chatMessage.DocumentPath != null)
            {
                var fileIoService = new FileIOService();
                filePath = fileIoService.GetFileUriInDocPath(Path.Combine(chatMessage.DocumentContainer, chatMessage.DocumentPath, chatMessage.DocumentFileName));
                // When the file is already cached, the early return skips downloadFile and the
                // network.
                if (File.Exists(filePath))
                {
                    fileName = chatMessage.DocumentFileName;
                    displayFileAtPath();
                    return;
                }
            }

            downloadFile();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The spinner is hidden here only after a file has been handled, for example when the
            // user returns from the external PDF app.
            if (fileLoaded)
            {
                progressDialog.Hide();
            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();

            Finish();
        }

        #region Events/Commands
        /// <summary>
        /// Started from OnCreate without being awaited. It will not start without internet access,
        /// or when no WiFi profile is present and the user setting forbids mobile data.
        /// </summary>
        async void downloadFile()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var profiles = Connectivity.ConnectionProfiles;
                // For example, a phone on cellular only with MobileDataEnabled false gets the
                // settings popup, while the same phone on WiFi goes ahead whatever the setting.
                if (!profiles.Contains(ConnectionProfile.WiFi) && !(UserSettingsService.Current.UserSettings.MobileDataEnabled))
                {
                    // no wifi available and mobile data is not allowed to use
                    ShowSimpleErrorPopup("Error", "Not allowed to use mobile data for file download. Please go to settings");
                    return;
                }
            }
            else
            {
                ShowSimpleErrorPopup("Error", "No Internet to download");
                return;
            }

            // Hide, SetMessage, Show changes the text on the single shared dialog; the decrypt
            // phase repeats the same sequence.
            progressDialog.Hide();
            progressDialog.SetMessage("Downloading File...");
            progressDialog.Show();

            try
            {
                FileSASUriDTO dto = await DocumentApiService.Current.GetFileReadSASUriAsync(AuthService.Current, CryptoService.Current,
                    UserSettingsService.Current, DeviceInfoService.Current, chatMessage.DocVersionId, "Failed to fetch secure file download URL.");

                // A null result is the only failure checked here; exceptions from the call fall
                // through to the catch blocks below.
                if (dto == null)
                {
                    ShowSimpleErrorPopup("Error", "Can not fetch file download URL");
                    return;
                }

                fileName = chatMessage.DocumentFileName;
                //Changing extension to PDF for chatMessage.documentName
                String docFileExtension = System.IO.Path.GetExtension(fileName);
                if (!docFileExtension.ToLower().Equals(".pdf"))
                {
                    fileName = fileName.Replace(docFileExtension, ".pdf");
                }

                // The server's container, path and version id replace the values from the intent
                // and are saved through the repository, so the next OnCreate for this message
                // finds the cached copy without downloading again.
                chatMessage.DocumentContainer = dto.Container;
                chatMessage.DocumentPath = dto.SELNERIODocPath;
                chatMessage.DocVersionId = dto.DocumentVersionID;

                //save container and doc path
                IChatMessageRepository chatMessageRepo = DependencyManager.Resolve<IChatMessageRepository>();
                await chatMessageRepo.UpdateMessageAsync(chatMessage);

                //Create subfolder
                var docCachePath = dto.SELNERIODocPath + "/" + fileName;

                // Get the URL for the blob to re-download
                CloudBlockBlob blockBlobToDownload = new CloudBlockBlob(new System.Uri(dto.FileSasUri));
                // The whole blob is buffered in memory because decryption works on a complete byte
                // array.
                using (MemoryStream stream = new MemoryStream())
                {
                    await blockBlobToDownload.DownloadToStreamAsync(stream);
                    var data = stream.ToArray();

                    // Only the key decides whether to decrypt: with a non-empty DocumentAESKey,
                    // both the key and DocumentAESIV are base64-decoded and the data is decrypted
                    // before it is saved.
                    if (!String.IsNullOrEmpty(chatMessage.DocumentAESKey))
                    {
                        progressDialog.Hide();
                        progressDialog.SetMessage("Decrypting File...");
                        progressDialog.Show();
                        data = AESCryptoHelper.Decrypt(data, Convert.FromBase64String(chatMessage.DocumentAESKey), Convert.FromBase64String(chatMessage.DocumentAESIV));
                    }

                    FileIOService fio = new FileIOService();
                    filePath = fio.SaveFileToDocPath(System.IO.Path.Combine(dto.Container, docCachePath), data);
                    displayFileAtPath();

                }
            }
            catch (System.Security.Cryptography.CryptographicException ce)
            {
                ShowSimpleErrorPopup("Error", "File can not be decrypted");
            }
            catch (Exception e)
            {
                ShowSimpleErrorPopup("Error", "File can not be downloaded");
            }
            // Reached after a completed download or after either caught exception; it closes the
            // spinner.
            progressDialog.Dismiss();
        }

        /// <summary>
        /// Chooses how to present the file at filePath: a web viewer page for documents whose
        /// status is Editable or Save, an external app for PDFs, an error popup for unsupported
        /// types, and an error for empty files.
        /// </summary>
        async void displayFileAtPath()
        {
            try
            {
                FileInfo fInfo = new FileInfo(filePath);
                // A zero-length file counts as a failed download. It is deleted and filePath is
                // cleared, so the save and email handlers go back to "Please wait" and the next
                // OnCreate downloads it again.
                if (fInfo.Length > 0)
                {
                    // JavaScript and DOM storage are enabled for the viewer page, pages opened
                    // from file URLs get no access to other file or cross-origin content, and
                    // Mywebclient cancels any load that hits an SSL error.
                    webView.SetWebViewClient(new Mywebclient());
                    WebSettings webSettings = webView.Settings;
                    webSettings.JavaScriptEnabled = true;
                    webSettings.AllowFileAccessFromFileURLs = false;
                    webSettings.AllowUniversalAccessFromFileURLs = false;
                    webSettings.BuiltInZoomControls = true;
                    webSettings.DomStorageEnabled = true;

                    string ext = System.IO.Path.GetExtension(filePath);

                    string docStatus = "";
                    // Surrounding spaces are trimmed so that " Editable " still matches; a null or
                    // empty status skips the viewer branch.
                    if (!String.IsNullOrEmpty(chatMessage.DocumentStatus))
                    {
                        docStatus = chatMessage.DocumentStatus.Trim(' ');
                    }
                    else
                    {
                        docStatus = "";
                    }

                    if (!String.IsNullOrEmpty(docStatus))
                    {
                        // Editable or saved documents open in a web viewer page rather than from
                        // the local copy; the document version, API endpoint, matter id and
                        // current user id are passed as query parameters.
                        if (docStatus == "Editable" || docStatus == "Save")
                        {
                            global::Core.Config.IConfigurations configurations = DependencyManager.Resolve<IConfigurationManager>().GetCurrent();
                            string selnerioUrl = "https://pdfviewer.example/selnerio?docVersionID=" + chatMessage.DocVersionId + "&selnerioURL=" + configurations.SELNERIOApiEndpoint + "&matterID=" + chatMessage.MatterId + "&curUserID=" + UserSettingsService.Current.UserProfile.Id;

                            downloadLL.Visibility = ViewStates.Gone;
                            webView.Visibility = ViewStates.Visible;
                            webView.LoadUrl(selnerioUrl);
                            Toast.MakeText(this, "Wait! It is Downloading...", ToastLength.Long).Show();
                            // Marked as loaded before the early return, because returning skips
                            // the assignment at the end of the try block.
                            fileLoaded = true;
                            return;
                        }
                    }

                    // A PDF goes straight to an external app, and the open button stays visible so
                    // the user can open it again after coming back.
                    if (ext.ToLower().Equals(".pdf"))
                    {
                        messageTV.Text = "Downloaded!";
                        downloadLL.Visibility = ViewStates.Visible;
                        webView.Visibility = ViewStates.Gone;
                        openBtn.Visibility = ViewStates.Visible;
                        await OpenPDFAsync();
                    }
                    else if (ext.ToLower().Equals(".jpg") || ext.ToLower().Equals(".jpeg") || ext.ToLower().Equals(".png") || ext.ToLower().Equals(".tiff"))
                    {
                        //It is an image
                        downloadLL.Visibility = ViewStates.Gone;
                        webView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        //Invalid file => error
                        ShowSimpleErrorPopup("Error", "File type not supported");
                    }
                }
                else
                {
                    //Invalid file => error
                    ShowSimpleErrorPopup("Error", "File can not be dispaly at this moment");
                    File.Delete(filePath);
                    filePath = null;

                }
                // Set on every path that does not throw, including the unsupported-type and
                // empty-file popups, so OnResume will hide the spinner.
                fileLoaded = true;
            }
            catch (Exception ex)
            {
                ShowSimpleErrorPopup("Error", "File can not be opened");
            }
        }

        /// <summary>
        /// Only the most recent popup is kept in the alertDialog field. Pressing OK always finishes
        /// the activity, so the save confirmations close the viewer just as errors do.
        /// </summary>
        private void ShowSimpleErrorPopup(string title, string message)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetPositiveButton("OK", (senderAlert, args) =>
            {
                alertDialog.Dismiss();
                Finish();
            });
            alertDialog = alert.Create();
            alertDialog.Show();
        }

        async Task OpenPDFAsync()
        {
            // Opening a file is an experimental Xamarin.Essentials feature, so it is enabled just
            // before each use.
            ExperimentalFeatures.Enable("OpenFileRequest_Experimental");

            // Hands the local file to whichever installed app the system picks. Exceptions
            // propagate to the caller; both callers catch them and show a popup.
            await Launcher.OpenAsync(new OpenFileRequest()
            {
                File = new ReadOnlyFile(filePath)
            });
        }
        #endregion
    }

    /// <summary>
    /// Returning false from ShouldOverrideUrlLoading keeps every navigation inside the WebView, and
    /// a load that hits an SSL certificate error is cancelled rather than continued.
    /// </summary>
    class Mywebclient : WebViewClient
    {
        public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
        }
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
            handler.Cancel();
        }
    }
}
