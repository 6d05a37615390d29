/*
 * Shows one matter's chat thread: pages of messages are loaded into a shared list drawn by a
 * RecyclerView adapter, and new messages are sent with an optional attached image or document.
 * Loads are started by OnResume, by the pull-to-refresh gesture and by a one-second debounce on
 * the search box, and they share the page, pageOffset and loadingMessages fields. Sending first
 * stores a pending message locally and shows it, then hands it to MessageSender; its onMessageSent
 * event later swaps the pending item for the sent one. Live messages come in through onNewMessage
 * events, which are subscribed in OnResume and removed in OnPause. A picked or captured file is
 * held in SelectedImageURI and SelectedImagePath until a send or cancel clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SOLROTIA.Core.IoC;
using SafeChat.DataAccess.Managers;
using SafeChat.DataAccess.Models;
using SafeChat.DataAccess.Repositories;
using SafeChat.Droid.Helpers;
using SafeChat.Droid.Services;

namespace SafeChat.Droid.Fragments
{
    /// <summary>
    /// Must be hosted by ChatActivity, because OnCreateView casts its Activity to that type to read
    /// the selected matter.
    /// </summary>
    public class MessasgeFragment : Android.App.Fragment
    {
        private string mMyLoggedID;

        private RecyclerView mRecyclerView;

        private RecyclerView.LayoutManager mLayoutManager;

        /// <summary>
        /// Stays null until a first message is loaded, sent or received; every path that adds to
        /// messages checks for null and creates the adapter when it is missing.
        /// </summary>
        private RecyclerView.Adapter mAdapter;

        private EditText chatInputET;

        /// <summary>
        /// Its Id filters incoming and sent events and is passed to every load; its CaseHandlerId
        /// is the recipient of each send.
        /// </summary>
        private Matter SelectedMatter;

        /// <summary>
        /// loadMessagesAsync replaces this list with a sorted copy, so whichever adapter held the
        /// old object has to be rebuilt over the new one.
        /// </summary>
        List<ChatMessage> messages;

        private Android.App.ProgressDialog progressDialog;

        private Dialog alertDialog;

        private int REQUEST_EXTERNAL_STORAGE = 1;

        private LinearLayout attachedLL;
        private TextView attachedDocNameTV;

        private SearchView messageSearch;

        /// <summary>
        /// Request codes that OnActivityResult compares to tell a gallery or file pick from a
        /// camera capture.
        /// </summary>
        public static readonly int PickImageId = 1000;

        public static readonly int CaptureImageId = 1888;

        /// <summary>
        /// A non-null URI is what marks an attachment as chosen; SendMessage reads
        /// SelectedImagePath only while this is set.
        /// </summary>
        private Android.Net.Uri SelectedImageURI;

        private string SelectedImagePath;

        /// <summary>
        /// Static fields: _dir is created in OnCreate, and a new _CaptureFile is made for each
        /// capture and read back in OnActivityResult.
        /// </summary>
        public static Java.IO.File _CaptureFile;

        public static Java.IO.File _dir;

        /// <summary>
        /// Content URI handed to the camera app; it becomes SelectedImageURI once the capture
        /// returns Ok.
        /// </summary>
        public Android.Net.Uri captureUri;

        private SwipeRefreshLayout swipeRefreshLayout;

        /// <summary>
        /// page is 1-based, pageSize is fixed at 50, and pageOffset is how many items past the
        /// start of that page are already shown; loadingMessages keeps OnResume and refresh from
        /// starting a second load.
        /// </summary>
        private int page = 1;
        private int pageSize = 50;
        private int pageOffset;
        bool loadingMessages = false;

        public override void OnCreate(Bundle savedInstanceState)
        {
            // An empty VM policy turns off every VM check, including the one that flags file URIs
            // leaving the app.
            StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());
            base.OnCreate(savedInstanceState);
            progressDialog = new ProgressDialog(Context);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            String[] PERMISSIONS = { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.Camera };
            // The request is not waited on, so OnActivityResult checks ReadExternalStorage again
            // before using a picked file.
            ActivityCompat.RequestPermissions(Activity, PERMISSIONS, REQUEST_EXTERNAL_STORAGE);
            messages = new List<ChatMessage>();
            // Makes sure _dir exists before the capture option can need it.
            CreateDirectoryForPictures();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.ChatFragment, container, false);
            LinearLayout chatLL = view.FindViewById<LinearLayout>(Resource.Id.chatBottomLL);
            chatLL.SetBackgroundResource(ThemeManager.Current.SendImageForTheme());
            ImageView attach = view.FindViewById<ImageView>(Resource.Id.imageViewAttach);
            attach.Click += (_sender, _e) => attachClick();
            ImageView send = view.FindViewById<ImageView>(Resource.Id.imageViewSend);
            send.Click += (_sender, _e) => SendMessage();
            chatInputET = view.FindViewById<EditText>(Resource.Id.EditTextContent);
            // The back key only drops focus from the input; at 250 or more characters a toast is
            // shown, but the key is not blocked.
            chatInputET.KeyPress += (sender, e) =>
            {//Check if the KeyDown event was for the BackKey
                if (e.KeyCode == Android.Views.Keycode.Back)
                {
                    chatInputET.ClearFocus();
                }

                if (chatInputET.Text.Length >= 250)
                {
                    Toast.MakeText(Activity, "Maximum charector count reached!", ToastLength.Short).Show();
                }
            };
            attachedLL = view.FindViewById<LinearLayout>(Resource.Id.attachedFileLL);
            attachedDocNameTV = view.FindViewById<TextView>(Resource.Id.attachedNameTV);
            Button cancelAttachedButton = view.FindViewById<Button>(Resource.Id.cancelAttachmentButton);
            cancelAttachedButton.Click += (sender, e) => HideAttachedItem();
            mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            mLayoutManager = new LinearLayoutManager(Context);
            mRecyclerView.SetLayoutManager(mLayoutManager);
            SelectedMatter = (Activity as Activities.ChatActivity).SelectedMatter;
            swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            swipeRefreshLayout.SetColorSchemeColors(Android.Graphics.Color.Red, Android.Graphics.Color.Green, Android.Graphics.Color.Blue, Android.Graphics.Color.Yellow);
            swipeRefreshLayout.Refresh += RefreshLayout_Refresh;
            // Debounce: each text change stops and restarts this one-second timer, so a search
            // load runs only once a second has passed without typing.
            System.Timers.Timer searchTimer = new System.Timers.Timer();
            searchTimer.Interval = 1000;
            searchTimer.Elapsed += (sender, e) =>
            {
                // Elapsed fires on a thread-pool thread, so the reset and load are moved onto the
                // UI thread that owns the list and views.
                Activity.RunOnUiThread(() =>
                {
                    // A new query starts again from the first page with an empty list, since
                    // results for the old query no longer apply.
                    page = 1;
                    pageOffset = 0;
                    messages.Clear();
                    loadMessagesAsync(messageSearch.Query);
                });
                // The timer repeats by default, so it is stopped after its first tick; the next
                // text change starts it again.
                searchTimer.Stop();
            };
            messageSearch = view.FindViewById<SearchView>(Resource.Id.messageSearch);
            messageSearch.QueryTextChange += (sender, e) =>
            {
                searchTimer.Stop();
                searchTimer.Start();
            };
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Each resume reloads from page 1 unless a load is already running, so messages stored
            // while paused are picked up.
            if(!loadingMessages)
            {
                page = 1;
                pageOffset = 0;
                messages.Clear();
                loadMessagesAsync(messageSearch.Query);
            }
            // Both managers' new-message events share one handler; OnNewMessage drops the copies
            // by SourceMessageId.
            ChatMessageManager.Current.onNewMessage += OnNewMessage;
            MessageSender.Current.onMessageSent += OnMessageSent;
            DataSyncManager.Current.onNewMessage += OnNewMessage;
        }

        public override void OnPause()
        {
            base.OnPause();
            // The dialog is dismissed so none stays up while the fragment is paused.
            progressDialog.Dismiss();
            ChatMessageManager.Current.onNewMessage -= OnNewMessage;
            MessageSender.Current.onMessageSent -= OnMessageSent;
            DataSyncManager.Current.onNewMessage -= OnNewMessage;
        }

        /// <summary>
        /// Pull-to-refresh loads the next older page rather than reloading the current one.
        /// </summary>
        private void RefreshLayout_Refresh(object sender, EventArgs e)
        {
            if(!loadingMessages)
            {
                // Page and offset together skip exactly what is shown: with 50 loaded page 2 is
                // asked for with offset 0; with 73 loaded, or 52 after two live messages, the
                // page after the full ones with offset 23 or 2.
                pageOffset = messages.Count() % pageSize;
                page = messages.Count() / pageSize + 1;

                // An empty or null query is passed on as an empty string.
                if(string.IsNullOrEmpty(messageSearch.Query))
                {
                    loadMessagesAsync("");
                }
                else
                {
                    loadMessagesAsync(messageSearch.Query);
                }
            }
        }

        private void CreateDirectoryForPictures()
        {
            // A SafeChat folder under the public Pictures directory; Mkdirs also creates missing
            // parent folders.
            _dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), "SafeChat");
            if (!_dir.Exists())
            {
                _dir.Mkdirs();
            }
        }

        private void OnKeyUp(Keycode keycode, KeyEvent keyEvent)
        {
        }

        private void OnNewMessage(object source, NewChatMessageEvent args)
        {
            // The phone vibrates for each event, before the checks below decide whether the
            // message belongs in this chat.
            Vibrator v = (Vibrator)Activity.GetSystemService(Context.VibratorService);
            v.Vibrate(200);
            var message = args.chatMessage;
            // Only messages for this matter from someone else are added; the user's own messages
            // arrive through OnMessageSent.
            if (string.Equals(SelectedMatter.Id, message.MatterId) && !message.MessageSenderId.Equals(UserSettingsService.Current.UserProfile.Id))
            {
                // Either event source may deliver the same message, so one already in the list by
                // SourceMessageId is skipped.
                bool alreadyHaveMessage = messages.Any(m => m.SourceMessageId == message.SourceMessageId);
                if(!alreadyHaveMessage)
                {
                    messages.Add(message);
                    Activity.RunOnUiThread(() =>
                    {
                        if (mAdapter == null)
                        {
                            // A chat that loaded no messages has no adapter yet, as in SendMessage.
                            mAdapter = new MessageListRecyclerAdapter(messages, Activity, UserSettingsService.Current.UserProfile.Id, true);
                            mRecyclerView.SetAdapter(mAdapter);
                        }
                        else
                        {
                            mAdapter.NotifyItemInserted(messages.Count - 1);
                        }
                        mRecyclerView.ScrollToPosition(messages.Count - 1);
                    });
                }
            }
        }

        private void OnMessageSent(object source, ChatMessageSentEvent args)
        {
            // Pending messages of other matters may be sent while this chat is open; they stay out
            // of it.
            if (!string.Equals(SelectedMatter.Id, args.chatMessage.MatterId))
            {
                return;
            }
            // Runs on the UI thread because the list and adapter are changed here.
            Activity.RunOnUiThread(async () =>
            {
                
                IChatMessageRepository repository = DependencyManager.Resolve<IChatMessageRepository>();

                // The sent copy is marked as no longer sending before it replaces the pending one.
                args.chatMessage.MessageSending = false;

                var existingMessage = messages.SingleOrDefault(m => string.Equals(m.SourceMessageId, args.chatMessage.SourceMessageId));
                if (existingMessage != null)
                {
                    var index = messages.IndexOf(existingMessage);

                    if (index >= 0)
                    {
                        var oldMsg = messages[index];
                        oldMsg.MessagePending = false;
                        oldMsg.DocumentPending = false;
                        // Insert then Remove keeps the sent message at the same index: with the
                        // pending copy at 4, the insert puts the sent one at 4 and pushes the
                        // pending one to 5, and removing it restores the length, so a change at 4
                        // is all the adapter needs.
                        messages.Insert(index, args.chatMessage);
                        messages.Remove(oldMsg);
                        mAdapter.NotifyItemChanged(index);
                    }
                    // The local pending record is deleted and the sent version is inserted, so
                    // storage ends up holding one copy per SourceMessageId.
                    await repository.DeleteMessageAsync(existingMessage);
                    await repository.InsertMessageAsync(args.chatMessage);
                }
                else
                {

                    // No pending copy is on screen, for example after a reload dropped it, so the
                    // sent message is appended as a new item. Storage already holds it, as
                    // MessageSender updated it there.
                    messages.Add(args.chatMessage);
                    mAdapter.NotifyItemInserted(messages.Count - 1);
                    mRecyclerView.ScrollToPosition(messages.Count - 1);

                }
                
            });

        }

        /// <summary>
        /// async void, so callers do not wait; loadingMessages stays true from here until the final
        /// line.
        /// </summary>
        private async void loadMessagesAsync(string seachText)
        {
            loadingMessages = true;
            bool refreshing = false;
            // A load started by pull-to-refresh stops that spinner, since the progress dialog
            // takes over, and remembers it so the view is not scrolled to the newest message
            // afterwards.
            if(swipeRefreshLayout.Refreshing)
            {
                swipeRefreshLayout.Refreshing = false;
                refreshing = true;
            }
            progressDialog.SetMessage("Loading Messages...");
            progressDialog.Show();
            try
            {
                mMyLoggedID = UserSettingsService.Current.UserProfile.Id;
                // The last argument is the error text handed to the manager for a failed remote
                // load.
                IList<ChatMessage> list = await ChatMessageManager.Current.LoadMessagesFromMatterIdAsync(SelectedMatter.Id, seachText, page, pageSize, pageOffset, "Failed to load chat messages from remote server.");
                // The fetched page goes in front and the whole list is then sorted by DatePosted;
                // OrderBy is stable, so messages with equal dates keep their order.
                messages.InsertRange(0, list);
                messages = messages.OrderBy(x => x.DatePosted).ToList();

                if (messages.Count > 0 || mAdapter != null)
                {
                    // A new adapter is built over the re-sorted list, because OrderBy/ToList
                    // replaced the list object the previous adapter held, even when nothing was
                    // loaded. Only a chat with no messages and no adapter yet gets none.
                    mAdapter = new MessageListRecyclerAdapter(messages, Activity, UserSettingsService.Current.UserProfile.Id, true);
                    mRecyclerView.SetAdapter(mAdapter);
                }

                // An empty page means nothing older is left, so the refresh gesture is turned off
                // until a later load returns messages.
                if(list.Count() <= 0)
                {
                    Toast.MakeText(Activity, "No More Messages.", ToastLength.Long).Show();
                    swipeRefreshLayout.Enabled = false;
                }
                else
                {
                    swipeRefreshLayout.Enabled = true;
                }
                
            }
            catch (Exception)
            {
                // On any failure the list keeps what it had; the dialog is still hidden and the
                // flag cleared below.
                Toast.MakeText(Activity, "Problem on loading messages.", ToastLength.Long).Show();
            }
            progressDialog.Hide();

            if (!refreshing)
            {
                // Shows the newest message after an OnResume or search load.
                mRecyclerView.ScrollToPosition(messages.Count - 1);
            }
            loadingMessages = false;
        }

        private async void SendMessage()
        {
            // Without a case handler there is no ToUserId to send to, so nothing is stored or
            // sent.
            if (string.IsNullOrEmpty(SelectedMatter.CaseHandlerId))
            {
                Toast.MakeText(Activity, "Handler not defined for the matter. Cannot send the message.", ToastLength.Long).Show();
            }
            else
            {
                string text = chatInputET.Text;
                // Whitespace-only text is refused even when a file is attached.
                if (text.Trim() == "")
                {
                    Toast.MakeText(Activity, "Message cannot be blank.", ToastLength.Long).Show();
                }
                else
                {
                    // Any dialog still up is hidden before its message is changed and it is shown
                    // again.
                    progressDialog.Hide();
                    progressDialog.SetMessage("Sending Message...");
                    progressDialog.Show();

                    String documentName = null;
                    String draftPath = null;
                    String documentFileName = null;
                    if (SelectedImageURI != null)
                    {
                        FileIOService fileIOService = new FileIOService();
                        draftPath = SelectedImagePath;
                        // The extension is kept but the stored name is replaced by a GUID, so
                        // "IMG_01.jpg" becomes "<guid>.jpg" and a name without one just "<guid>".
                        // The original file name is kept separately in DocumentFileName for display.
                        String ext = System.IO.Path.GetExtension(SelectedImagePath);
                        documentName = Guid.NewGuid().ToString() + ext;
                        // The display name is the part after the last '/': "/storage/x/IMG_01.jpg"
                        // gives "IMG_01.jpg", and a path with no slash gives the whole path
                        // because -1 + 1 is 0.
                        documentFileName = SelectedImagePath.Substring(SelectedImagePath.LastIndexOf('/') + 1);
                    }

                    // The fresh SourceMessageId is the key OnMessageSent and OnNewMessage match
                    // on; MessagePending and MessageSending stay true until the sent version comes
                    // back.
                    ChatMessage chatMessage = new ChatMessage
                    {
                        SourceMessageId = Guid.NewGuid().ToString(),
                        Text = text,
                        DatePosted = DateTime.UtcNow,
                        MessageSenderId = UserSettingsService.Current.UserProfile.Id,
                        ToUserId = SelectedMatter.CaseHandlerId,
                        MatterId = SelectedMatter.Id,
                        Deleted = false,
                        MessagePending = true,
                        MessageSending = true
                    };

                    if (SelectedImageURI != null)
                    {
                        chatMessage.DocumentPending = true;
                        chatMessage.DocumentDraftPath = draftPath;
                        chatMessage.DocumentName = documentName;
                        chatMessage.DocumentFileName = documentFileName;
                    }

                    var repository = DependencyManager.Resolve<IChatMessageRepository>();
                    // Stored before it is shown or handed to the sender, so the pending copy is in
                    // local storage whether or not the send works.
                    await repository.InsertMessageAsync(chatMessage);

                    chatInputET.Text = "";

                    messages.Add(chatMessage);

                    // The first message in an empty chat creates the adapter; otherwise only the
                    // new last row is announced.
                    if (mAdapter == null)
                    {
                        mAdapter = new MessageListRecyclerAdapter(messages, Activity, UserSettingsService.Current.UserProfile.Id, true);
                        mRecyclerView.SetAdapter(mAdapter);
                    }
                    else
                    {
                        mAdapter.NotifyItemInserted(messages.Count - 1);
                    }
                    mRecyclerView.ScrollToPosition(messages.Count - 1);
                    try
                    {
                        // The call is not awaited here; the catch covers exceptions thrown by this
                        // call and by the matter update, and the outcome arrives through
                        // onMessageSent.
                        MessageSender.Current.SendMessage(chatMessage);

                        // Stamps the matter with the current UTC time and saves it; the repository
                        // is disposed once the update finishes.
                        using (IMatterRepository matterRepository = DependencyManager.Resolve<IMatterRepository>())
                        {
                            SelectedMatter.LastUpdatedOnServer = DateTime.UtcNow;
                            await matterRepository.UpdateMatterAsync(SelectedMatter);
                        }
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(Activity, "Failed to send message.", ToastLength.Short).Show();
                    }

                    progressDialog.Hide();

                    // Clears the attachment so the next message does not carry the same file.
                    HideAttachedItem();
                }
            }
        }

        private void attachClick()
        {
            Android.App.AlertDialog.Builder alertDialogBuilder = new Android.App.AlertDialog.Builder(Activity);
            alertDialogBuilder.SetTitle("Attach File");

            alertDialogBuilder.SetPositiveButton("Capture Photo", delegate (object senderAlert, DialogClickEventArgs args)
            {

                ImagePickerHelper.CaptureByCameraClicked();
                // CreateTempFile adds random digits between the safechat_<guid> prefix and ".jpg",
                // so each capture gets its own file in _dir.
                _CaptureFile = Java.IO.File.CreateTempFile(
                        string.Format("safechat_{0}", Guid.NewGuid()), ".jpg", _dir);
                // GetUriForFile throws unless this authority matches a FileProvider declared for
                // the app that covers _dir.
                captureUri = FileProvider.GetUriForFile(Context, Context.ApplicationContext.PackageName + ".uk.co.galsalix.SafeChat.provider", _CaptureFile);
                Intent intent = new Intent(MediaStore.ActionImageCapture);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                intent.PutExtra(MediaStore.ExtraOutput, captureUri);
                StartActivityForResult(intent, CaptureImageId);
            });
            alertDialogBuilder.SetNegativeButton("Attach File", delegate (object senderAlert, DialogClickEventArgs args)
            {
                ImagePickerHelper.AttachFromGalleryClicked();
                String[] mimeTypes = {"application/msword","application/vnd.openxmlformats-officedocument.wordprocessingml.document", // .doc & .docx
                                   "application/vnd.ms-excel","application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", // .xls & .xlsx
                                   "image/*", "application/pdf", "application/rtf"};
                Intent galleryIntent = new Intent(Intent.ActionGetContent);
                galleryIntent.PutExtra(Intent.ExtraMimeTypes, mimeTypes);
                galleryIntent.PutExtra(Intent.ExtraAllowMultiple, false);
                galleryIntent.SetType("image/*");
                galleryIntent.AddCategory(Intent.CategoryOpenable);
                StartActivityForResult(Intent.CreateChooser(galleryIntent, "Select File"), PickImageId);
            });
            alertDialogBuilder.SetNeutralButton ("Cancel", delegate (object senderAlert, DialogClickEventArgs args)
            {
                // Cancel closes the dialog stored by the last attachClick.
                alertDialog.Dismiss();
            });

            alertDialog = alertDialogBuilder.Create();
            alertDialog.Show();
        }

        /// <summary>
        /// Shows the strip above the input with the chosen file's name.
        /// </summary>
        private void ShowAttachedItem(string name)
        {
            attachedDocNameTV.Text = name;
            attachedLL.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Clearing the URI is what SendMessage checks, so the path left behind is not used.
        /// </summary>
        private void HideAttachedItem()
        {
            attachedLL.Visibility = ViewStates.Gone;
            SelectedImageURI = null;
        }

        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Cancelled results are ignored, and nothing is attached unless read storage
            // permission is granted at this moment.
            if (resultCode == Result.Ok)
            {

                if (ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted)
                {
                    if (requestCode == PickImageId)
                    {
                        if (data != null)//It's nullable
                        {
                            SelectedImageURI = data.Data;
                            // The helper turns the content URI into a file-system path for the
                            // draft; its result may be null.
                            SelectedImagePath = ImagePickerHelper.GetActualPathForFile(SelectedImageURI, Context);
                        }
                    }
                    else if (requestCode == CaptureImageId)
                    {
                        // The capture writes to _CaptureFile, so its absolute path is used as the
                        // draft path.
                        SelectedImageURI = captureUri;
                        SelectedImagePath = _CaptureFile.AbsolutePath;
                    }

                    // A file the media store does not know gives no path, and nothing is attached.
                    if (SelectedImagePath == null)
                    {
                        HideAttachedItem();
                        return;
                    }
                    // Shows just the file name, taken after the last '/' as in SendMessage.
                    ShowAttachedItem(SelectedImagePath.Substring(SelectedImagePath.LastIndexOf('/') + 1));
                }
            }
        }

        /// <summary>
        /// Forwards to the base class only; a denied permission shows up later when the check in
        /// OnActivityResult fails.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
