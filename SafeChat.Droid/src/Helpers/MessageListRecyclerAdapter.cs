/*
 * Binds a list of chat messages to a RecyclerView, choosing a sender or receiver row and a
 * document variant for each message. GetItemViewType classifies a message by comparing its sender
 * ID with the logged-in ID, ignoring case, and by its document name and status. OnCreateViewHolder
 * inflates the matching layout and caches its child views in a MyView holder. OnBindViewHolder
 * fills those views, looks up the sender's email asynchronously, loads the avatar and wires the
 * document tap to DocViewerActivity. Binding an unread message also starts markMessageAsRead. With
 * isRealData false, repository lookups and the document click handler are skipped.
 */
#region References

using System.Collections.Generic;
using System;
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Views;
using SafeChat.DataAccess.Models;
using SafeChat.DataAccess.Repositories;
using SafeChat.Droid.Activities;
using SafeChat.Droid.Services;
using SafeChat.Services.Network.Service;
using SafeChat.Services;
using System.Globalization;
using Android.Graphics;
using System.Threading.Tasks;
#endregion

namespace SafeChat.Droid.Helpers {
    public class MessageListRecyclerAdapter : RecyclerView.Adapter {
        /// <summary>
        /// Positions index straight into this list, so it must stay in step with the notifications
        /// the adapter receives; ItemCount reads its Count.
        /// </summary>
        List<ChatMessage> mChatMessages;
        Activity mActivity;
        string mMyLoggedID;
        /// <summary>
        /// False shows a fixed "Email" label instead of a repository lookup and leaves document
        /// taps unwired.
        /// </summary>
        bool isRealData;

        public MessageListRecyclerAdapter(List<ChatMessage> chatMessages, Activity activity, string myLoggedID, bool relaData=true) {
            mChatMessages = chatMessages;
            mActivity = activity;
            mMyLoggedID = myLoggedID;
            isRealData = relaData;
        }

        /// <summary>
        /// Example: logged in as "abc", a message from "ABC" whose DocumentName is set and whose
        /// DocumentStatus is " Save " is trimmed to "Save" and yields DocSenderEditable. If
        /// DocumentName is null, the message is Sender whatever its status.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var message = mChatMessages[position];
            string docStatus = "";

            // A null or empty status becomes "", which never matches an editable status below.
            if (!string.IsNullOrEmpty(message.DocumentStatus))
            {
                docStatus = message.DocumentStatus.Trim(' ');
            }
            else
            {
                docStatus = "";
            }


            // Both IDs are lowered before comparing, so neither MessageSenderId nor the logged-in
            // ID may be null.
            if (message.MessageSenderId.ToLower().Equals(mMyLoggedID.ToLower())) //Please assure this check is case insensitive.
            {
                // Only null marks a plain text message; an empty document name still counts as a
                // document.
                if (message.DocumentName == null)
                {
                    return MessageType.Sender;
                }

                // Only these three statuses are editable, after trimming spaces only. Any other
                // value, including "", gives the read-only document type.
                if (docStatus == "Submitted" || docStatus == "Editable" || docStatus == "Save")
                {
                    return MessageType.DocSenderEditable;
                }
                else
                    return MessageType.DocSender;
            }
            else {
                if (message.DocumentName == null)
                {
                    return MessageType.Receiver;
                }

                if (docStatus == "Submitted" || docStatus == "Editable" || docStatus == "Save")
                {
                    return MessageType.DocReceiverEditable;
                }
                else
                    return MessageType.DocReceiver;
            }
        }
        
        /// <summary>
        /// All sender-side types share one layout and all receiver-side types share another. Only
        /// the receiver layout supplies a new-message indicator, so newMsgIndView stays null for
        /// every other type. Unknown types get the placeholder layout.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            View view;
            LinearLayout newMsgIndView = null;
            if (viewType == MessageType.Sender || viewType == MessageType.DocSender || viewType == MessageType.DocSenderPending || viewType== MessageType.DocSenderEditable) {
                view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_message_sender, parent, false);
            }
            else if (viewType == MessageType.Receiver||viewType== MessageType.DocReceiver||viewType == MessageType.DocReceiverPending||viewType== MessageType.DocReceiverEditable) {
                view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_message_receiver, parent, false);
                newMsgIndView = view.FindViewById<LinearLayout>(Resource.Id.listItemMessageReceiverNewMsgIndLL);
            }
            else if (viewType == MessageType.SenderPending) {
                view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_message_pending, parent, false);
            }
            else {
                view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_message_placeholder, parent, false);
            }
            // For plain text rows, listItemMessageColumnLL gets 0×0 layout params so it takes no
            // space. Document rows keep the size from the layout.
            if (viewType == MessageType.Sender || viewType == MessageType.Receiver) {
                var msgView=  view.FindViewById<LinearLayout>(Resource.Id.listItemMessageColumnLL);
                LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(0, 0);
                msgView.LayoutParameters = param;
            }
            // FindViewById returns null when the inflated layout lacks an ID; OnBindViewHolder
            // null-checks some of these fields before use.
            TextView textView = view.FindViewById<TextView>(Resource.Id.text_message_body);
            TextView senderEmailView = view.FindViewById<TextView>(Resource.Id.text_message_name);
            TextView sentDateView = view.FindViewById<TextView>(Resource.Id.sentDateTime);
            ImageViewAsync senderPictureView = view.FindViewById<ImageViewAsync>(Resource.Id.image_message_profile);
            ImageView imgDoc = view.FindViewById<ImageView>(Resource.Id.image_message_document);
            TextView docStatusView = view.FindViewById<TextView>(Resource.Id.text_message_docstatus);
            var myView = new MyView(view) { mMessageText = textView, mSenderEmailTV = senderEmailView, mSentTimeTV= sentDateView, mProfilePicIV = senderPictureView,
                mDocItemIV=imgDoc, mNewMsgIndLL = newMsgIndView,
                mDocStatusTV= docStatusView };

            return myView;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            MyView myViewHolder = holder as MyView;
            // The message is read by the holder's current adapter position rather than by the
            // position argument.
            ChatMessage m = mChatMessages[holder.AdapterPosition];
            if (myViewHolder.mMessageText != null)
            {
                myViewHolder.mMessageText.Text = m.Text;
            }
            if (myViewHolder.mNewMsgIndLL != null)
            {
                // Invisible rather than Gone keeps the indicator's space, so read and unread rows
                // keep the same layout.
                if(m.NewMessage)
                    myViewHolder.mNewMsgIndLL.Visibility = ViewStates.Visible;
                else
                    myViewHolder.mNewMsgIndLL.Visibility = ViewStates.Invisible;
            }
            // The read-marking runs on every bind of an unread message. NewMessage is cleared only
            // after markMessageAsRead's delay and repository calls, so a rebind before then starts
            // it again.
            if(m.NewMessage)
            {
                markMessageAsRead(m);
            }
            if (myViewHolder.mSentTimeTV != null)
            {
                // Prints day/month/year and 12-hour time with an AM/PM marker from the invariant
                // culture. A null DatePosted leaves the text null.
                myViewHolder.mSentTimeTV.Text = m.DatePosted?.ToLocalTime().ToString("dd/MM/yyyy hh:mm tt", CultureInfo.InvariantCulture);
            }
            if (myViewHolder.mSenderEmailTV != null)
            {
                if (isRealData)
                {
                    using (IChatUserRepository repo = 
                        SOLROTIA.Core.IoC.DependencyManager.Resolve<IChatUserRepository>())
                    {
                        // OnBindViewHolder is synchronous, so the lookup result is applied through
                        // a continuation instead of an await.
                        repo.GetChatUserAsync(m.MessageSenderId)
                            .ContinueWith((task) => {                                
                                // Runs on the captured UI context so the TextView is set on the
                                // main thread; a failed lookup, or a holder recycled for another
                                // message by then, leaves the text alone.
                                if (task.Status == TaskStatus.RanToCompletion && myViewHolder.AdapterPosition == mChatMessages.IndexOf(m))
                                    myViewHolder.mSenderEmailTV.Text = task.Result?.EmailAddress;
                            }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }
                else
                {
                    myViewHolder.mSenderEmailTV.Text = "Email";
                }
            }
            string docStatus = "";

            if (!string.IsNullOrEmpty(m.DocumentStatus))
            {
                docStatus = m.DocumentStatus.Trim(' ');
            }
            else
            {
                docStatus = "";
            }

            // These are the same trim and status set as GetItemViewType, so the label shows
            // exactly on editable document rows. mDocStatusTV is used without a null check, so
            // every inflated layout must contain text_message_docstatus.
            if (docStatus== "Submitted" || docStatus == "Editable" || docStatus == "Save")
            {
                myViewHolder.mDocStatusTV.Text = docStatus;
                myViewHolder.mDocStatusTV.Visibility = ViewStates.Visible;
            }
            else
                myViewHolder.mDocStatusTV.Visibility = ViewStates.Gone;

            // The avatar URL is built from the sender ID. FFImageLoading caches the image for ten
            // minutes and crops it to a circle.
            string url = UserApiService.Current.GetUserImageUrl(UserSettingsService.Current, m.MessageSenderId);
            FFImageLoading.ImageService.Instance.LoadUrl(url, TimeSpan.FromMinutes(10)).Transform(new CircleTransformation()).Into(myViewHolder.mProfilePicIV);
            // HasOnClickListeners stops a recycled holder from gaining another handler on each
            // rebind. mDocItemIV is used without a null check here, like mDocStatusTV.
            if (isRealData && !myViewHolder.mDocItemIV.HasOnClickListeners)
            {
                myViewHolder.mDocItemIV.Click += (object sender, EventArgs e) => {
                    // The position is read when the tap happens, so the handler opens whatever
                    // message the recycled holder shows at that moment.
                    ChatMessage chatMessage = mChatMessages[holder.AdapterPosition];
                    if (!chatMessage.MessageSending)
                    {
                        openDocViewer(chatMessage);
                    }
                    else
                    {
                        Toast.MakeText(mActivity, "File is processing. Please wait", ToastLength.Long).Show();
                    }
                };
            }

            
        }

        /// <summary>
        /// The caller does not wait for this method. It pauses one second, stamps the message's
        /// matter with the current UTC time and saves it, then saves the message with NewMessage
        /// cleared. If the matter steps throw, the message stays unread.
        /// </summary>
        private async void markMessageAsRead(ChatMessage message)
        {
            await Task.Delay(1000);
            using (IMatterRepository matterRepository = SOLROTIA.Core.IoC.DependencyManager.Resolve<IMatterRepository>()){                
                using (IChatMessageRepository chatRepository = SOLROTIA.Core.IoC.DependencyManager.Resolve<IChatMessageRepository>())
                {
                    var matter = await matterRepository.GetMatterFromMatterIdAsync(message.MatterId);
                    matter.LastUpdatedOnServer = DateTime.UtcNow;
                    await matterRepository.UpdateMatterAsync(matter);
                    message.NewMessage = false;
                    await chatRepository.UpdateMessageAsync(message);
                }
            }
        }

        public override int ItemCount {
            get {
                return mChatMessages.Count;
            }
        }

        /// <summary>
        /// Copies each message field into its own intent extra so DocViewerActivity can rebuild the
        /// message. Nullable fields are added only when they have a value, and dates are passed as
        /// their default ToString text.
        /// </summary>
        void openDocViewer(ChatMessage message) {
            Intent intent = new Intent(mActivity, typeof(DocViewerActivity));
            intent.PutExtra("Id", message.Id);
            intent.PutExtra("SourceMessageId", message.SourceMessageId);
            if (message.MessageId.HasValue) {
                intent.PutExtra("MessageId", message.MessageId.Value);
            }            
            intent.PutExtra("Text", message.Text);
            intent.PutExtra("MessageSenderId", message.MessageSenderId);
            intent.PutExtra("ToUserId", message.ToUserId);
            intent.PutExtra("MatterId", message.MatterId);
            if (message.DateViewed.HasValue) {
                intent.PutExtra("DateViewed", message.DateViewed.Value.ToString());
            }
            if (message.DatePosted.HasValue) {
                intent.PutExtra("DatePosted", message.DatePosted.Value.ToString());
            }            
            intent.PutExtra("NewMessage", message.NewMessage);
            intent.PutExtra("Deleted", message.Deleted);
            intent.PutExtra("DocVersionId", message.DocVersionId);
            if (message.DocVersion.HasValue) {
                intent.PutExtra("DocVersion", message.DocVersion.Value);
            }
            intent.PutExtra("DocumentNote", message.DocumentNote);
            if (message.DocumentOnDate.HasValue) {
                intent.PutExtra("DocumentOnDate", message.DocumentOnDate.Value.ToString());
            }
            intent.PutExtra("DocumentName", message.DocumentName);
            intent.PutExtra("DocumentFileName", message.DocumentFileName);
            if (message.DocumentLastAccessed.HasValue) {
                intent.PutExtra("DocumentLastAccessed", message.DocumentLastAccessed.Value.ToString());
            }
            intent.PutExtra("DocumentContainer", message.DocumentContainer);
            intent.PutExtra("DocumentAESKey", message.DocumentAESKey);
            intent.PutExtra("DocumentAESIV", message.DocumentAESIV);
            intent.PutExtra("DocumentPath", message.DocumentPath);
            intent.PutExtra("DocumentDraftPath", message.DocumentDraftPath);
            intent.PutExtra("DocumentPending", message.DocumentPending);
            intent.PutExtra("MessagePending", message.MessagePending);
            // IsMilestone carries the milestone flag; DocumentAESIV goes under its own key above.
            intent.PutExtra("IsMilestone", message.IsMilestone);
            intent.PutExtra("DocumentStatus", message.DocumentStatus);
            
            mActivity.StartActivity(intent);
        }

        // Inner Class
        public class MyView : RecyclerView.ViewHolder {
            public View mMainView { get; set; }
            /// <summary>
            /// Any of these may be null when the inflated layout lacks the ID; mNewMsgIndLL is set
            /// only for receiver layouts.
            /// </summary>
            public TextView mMessageText;
            public TextView mSenderEmailTV;
            public TextView mSentTimeTV;
            public ImageViewAsync mProfilePicIV;
            public ImageView mDocItemIV;
            public LinearLayout mNewMsgIndLL;
            public TextView mDocStatusTV;

            public MyView(View view) : base(view) {
                mMainView = view;
            }
        }
    }
}
