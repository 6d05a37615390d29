/*
 * Loads and stores chat messages for a matter. Pages of messages and attachments are read from the
 * local repository. Messages fetched from the API service are merged into that repository, and
 * messages that arrive in real time are stored and announced through onNewMessage. Repositories
 * are resolved from the IoC container on each call. The four services given to Initialize are kept
 * only to pass on to the API service, so Initialize has to run before any API-backed load, or null
 * services are passed along. Messages from the API are stored with NewMessage false and live ones
 * with true, and in both paths the message sender is inserted or updated as a chat user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SafeChat.DataAccess.Models;
using SafeChat.Services;
using SafeChat.Services.Util;
using SafeChat.DataAccess.Repositories;
using SafeChat.Services.Network.Service;
using IoC = SOLROTIA.Core.IoC;

namespace SafeChat.DataAccess.Managers
{
    public class ChatMessageManager : IChatMessageManager
    {
        /// <summary>
        /// Lazily creates one shared instance on first access and returns it afterwards. The public
        /// constructor still allows separate instances, each with its own services and its own
        /// onNewMessage subscribers.
        /// </summary>
        public static ChatMessageManager Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new ChatMessageManager();
                }
                return _current;
            }
        }

        public ChatMessageManager() { }

        // Fields
        static ChatMessageManager _current;
        /// <summary>
        /// These stay null until Initialize sets them; only LoadMessagesFromApiAsync reads them.
        /// </summary>
        IAuthenticationService authenticationService { get; set; }
        ICryptoService cryptoService { get; set; }
        IUserSettingsService userSettingsService { get; set; }
        IDeviceInfoService deviceInfoService { get; set; }

        // Delegates
        public event EventHandler<NewChatMessageEvent> onNewMessage;

        /// <summary>
        /// Stores the references as given; calling it again replaces all four.
        /// </summary>
        public void Initialize(IAuthenticationService authenticationService, ICryptoService cryptoService, IUserSettingsService userSettingsService, IDeviceInfoService deviceInfoService)
        {
            this.authenticationService = authenticationService;
            this.cryptoService = cryptoService;
            this.userSettingsService = userSettingsService;
            this.deviceInfoService = deviceInfoService;
        }

        // Load Messages from local storage
        public async Task<List<ChatMessage>> LoadMessagesFromMatterIdAsync(string matterId, string searchText, int nextPage, int pageSize, int offset, string errorSummary)
        {
            // Fetch from Local Storage
            var chatMessages = await IoC.DependencyManager.Resolve<IChatMessageRepository>().GetMessagesFromMatterIdAsync(matterId, searchText, nextPage, pageSize, offset);
            // Storage comes first: any non-empty local page is returned without contacting the
            // API. Only an empty page falls through to the API.
            if (chatMessages.Count > 0)
            {
                return chatMessages;
            }

            // The API path returns only the messages that were newly inserted, and it ignores
            // offset. For example, if the API returns 20 messages and 5 are already stored, the
            // caller gets the other 15.
            return await LoadMessagesFromApiAsync(matterId, searchText, nextPage, pageSize, errorSummary);
        }

        // Load Messages from api, then from local storage
        public async Task<List<ChatMessage>> LoadMessagesFromMatterIdAPIAsync(string matterId, string searchText, int nextPage, int pageSize, int offset, string errorSummary)
        {
            // Fetch from API
            await LoadMessagesFromApiAsync(matterId, searchText, nextPage, pageSize, errorSummary);

            // Fetch from Local Storage
            var chatMessages = await IoC.DependencyManager.Resolve<IChatMessageRepository>().GetMessagesFromMatterIdAsync(matterId, searchText, nextPage, pageSize, offset);

            // The API result is discarded. The page is then read from storage after the merge, so
            // it contains both inserted and updated messages and respects offset.
            return chatMessages;
        }

        // Load Attachments from local storage
        public async Task<List<ChatMessage>> LoadAttachmentsFromMatterIdAsync(string matterId, int nextPage, int pageSize, int offset, string errorSummary)
        {
            // Reads only local storage and never contacts the API.
            return await IoC.DependencyManager.Resolve<IChatMessageRepository>().GetAttachmentsFromMatterIdAsync(matterId, nextPage, pageSize, offset);
        }

        // Message Callback From Azure
        public async void OnNewMessageReceived(object source, ChatMessageEventArgs args)
        {
            // This handler is async void, so nothing can reach the caller. Any exception ends the
            // handler and is shown through the error handler; the steps after the failing one,
            // including the event, do not run.
            try
            {
                // The DTO comes straight from the event args, and its fields are trimmed below
                // before storing.
                ChatMessageDTO newMessage = args.RTChatMessage;
                var repository = IoC.DependencyManager.Resolve<IChatMessageRepository>();
                // Existence is keyed on the pair of source id and message id. A message already
                // stored is skipped completely: no insert, no sender update and no event.
                bool messageExist = await repository.IsMessageExistAsync(newMessage.SourceId, newMessage.Id);
                // Stays null unless the message is new; it is the object later handed to event
                // subscribers.
                ChatMessage newChatMessage = null;
                if (messageExist == false)
                {
                    // Add New Message 
                    newChatMessage = new ChatMessage
                    {
                        SourceMessageId = newMessage.SourceId?.Trim(),
                        MessageId = newMessage?.Id,
                        Text = newMessage.Text?.Trim(),
                        MessageSenderId = newMessage.MessageSender?.Id?.Trim(),
                        DateViewed = newMessage.DateViewed?.Trim().ToUTCDateTimeFromUTCString(),
                        DocVersionId = newMessage.DocVersionId?.Trim(),
                        MatterId = newMessage.MatterID?.Trim(),
                        DatePosted = newMessage.DatePosted?.Trim().ToUTCDateTimeFromUTCString(),
                        NewMessage = true,
                        Deleted = false,
                        DocVersion = newMessage.DocumentDetails?.Version,
                        DocumentNote = newMessage.DocumentDetails?.Note?.Trim(),
                        DocumentName = newMessage.DocumentDetails?.Lettername?.Trim(),
                        DocumentFileName = newMessage.DocumentDetails?.FileName?.Trim(),
                        DocumentLastAccessed = newMessage.DocumentDetails?.LastAccessed?.Trim().ToUTCDateTimeFromUTCString(),
                        DocumentOnDate = newMessage.DocumentDetails?.OnDate?.Trim().ToUTCDateTimeFromUTCString(),
                        DocumentAESKey = newMessage.DocumentDetails?.AESKey?.Trim(),
                        DocumentAESIV = newMessage.DocumentDetails?.AESIV?.Trim(),
                        IsMilestone = newMessage.IsMilestone,
                        DocumentStatus = newMessage.DocumentDetails?.Status
                    };

                    // The message is stored before the sender and matter steps. A failure in those
                    // later steps therefore still leaves the message saved.
                    await repository.InsertMessageAsync(newChatMessage);

                    // Check if users exist else Add New Message sender into chat user collection
                    if (newMessage.MessageSender != null)
                    {
                        // The sender is converted with MatterManager's mapping and stamped with
                        // the current UTC time before the upsert.
                        ChatUser chatUser = MatterManager.Current.ChatUserDTOToModel(newMessage.MessageSender);
                        chatUser.LastModified = DateTime.UtcNow;
                        // The user repository is disposed when this block ends, whether the upsert
                        // succeeds or throws.
                        using (var chatUserRepository = IoC.DependencyManager.Resolve<IChatUserRepository>())
                        {
                            var chatUserExist = await chatUserRepository.IsChatUserExistAsync(chatUser);
                            if (chatUserExist)
                            {
                                // Update contact
                                await chatUserRepository.UpdateChatUserAsync(chatUser);
                            }
                            else
                            {
                                // Insert New Contact
                                await chatUserRepository.InsertChatUserAsync(chatUser);
                            }
                        }
                    }

                    // Update Matter Info
                    using (var repo = IoC.DependencyManager.Resolve<IMatterRepository>())
                    {
                        // If the message's matter is unknown locally, recent matters are synced
                        // (up to 100). The matter is not checked again afterwards.
                        bool isMatterExist = await repo.isMatterExistAsync(newChatMessage.MatterId);
                        if (isMatterExist == false)
                        {
                            // Fetch from API to get matter info and local storage
                            await MatterManager.Current.SyncRecentMattersAsync(100, "Failed to fetch matter for the message.");
                        }
                    }

                    // Publish Event With Message
                    if (onNewMessage != null)
                    {
                        // Handlers run inline, inside the try, so an exception from a handler is
                        // shown too.
                        onNewMessage(this, new NewChatMessageEvent { chatMessage = newChatMessage });
                    }
                }
            } catch (Exception ex)
            {
                // The error handler is resolved only when a failure occurs.
                IoC.DependencyManager.Resolve<SafeChat.Core.Contracts.Common.IErrorHandler>().showError(ex, "Failed to process a new message.");
            }
        }

        // API
        async Task<List<ChatMessage>> LoadMessagesFromApiAsync(string matterId, string searchText, int nextPage, int pageSize, string errorSummary)
        {
            // Call API
            var chatMessagesInfo = await ChatMessageApiService.Current.GetChatMessagesByMatterAsync(authenticationService, cryptoService, userSettingsService, deviceInfoService,
                errorSummary, matterId, searchText, nextPage, pageSize);

            // Insert into Local Storage
            var repository = IoC.DependencyManager.Resolve<IChatMessageRepository>();
            // Messages are split into new ones, inserted in one batch, and already-stored ones,
            // whose status is updated one by one. Users are split the same way.
            List<ChatMessage> newChatMessages = new List<ChatMessage>();
            List<ChatMessage> oldChatMessages = new List<ChatMessage>();
			DateTime messageModificationStartTime = DateTime.UtcNow; //So that all messages have same receivedOn or updatedOn timestamp to distinguish them from each other
            List<ChatUser> newChatUsers = new List<ChatUser>();
            List<ChatUser> oldChatUsers = new List<ChatUser>();
            // The user repository stays open for the whole loop and for the writes after it, and
            // is disposed at the end.
            using (var chatUserRepo = IoC.DependencyManager.Resolve<IChatUserRepository>())
            {
                foreach (var chatMessageDTO in chatMessagesInfo)
                {
                    // This check looks only at storage, not at earlier items in this batch, so a
                    // message repeated within one response is classed as new each time.
                    bool chatMessageExist = await repository.IsMessageExistAsync(chatMessageDTO.SourceId, chatMessageDTO.Id);

                    // Built the same way as a live message, except NewMessage is false, so synced
                    // messages are not marked like real-time arrivals.
                    var chatMessage = new ChatMessage
                    {
                        SourceMessageId = chatMessageDTO.SourceId?.Trim(),
                        MessageId = chatMessageDTO?.Id,
                        Text = chatMessageDTO.Text?.Trim(),
                        MessageSenderId = chatMessageDTO.MessageSender?.Id?.Trim(),
                        DateViewed = chatMessageDTO.DateViewed?.Trim().ToUTCDateTimeFromUTCString(),
                        DocVersionId = chatMessageDTO.DocVersionId?.Trim(),
                        MatterId = chatMessageDTO.MatterID?.Trim(),
                        DatePosted = chatMessageDTO.DatePosted?.Trim().ToUTCDateTimeFromUTCString(),
                        NewMessage = false,
                        Deleted = false,
                        DocVersion = chatMessageDTO.DocumentDetails?.Version,
                        DocumentNote = chatMessageDTO.DocumentDetails?.Note?.Trim(),
                        DocumentName = chatMessageDTO.DocumentDetails?.Lettername?.Trim(),
                        DocumentFileName = chatMessageDTO.DocumentDetails?.FileName?.Trim(),
                        DocumentLastAccessed = chatMessageDTO.DocumentDetails?.LastAccessed?.Trim().ToUTCDateTimeFromUTCString(),
                        DocumentOnDate = chatMessageDTO.DocumentDetails?.OnDate?.Trim().ToUTCDateTimeFromUTCString(),
                        DocumentAESKey = chatMessageDTO.DocumentDetails?.AESKey?.Trim(),
                        DocumentAESIV = chatMessageDTO.DocumentDetails?.AESIV?.Trim(),
                        IsMilestone = chatMessageDTO.IsMilestone,
                        DocumentStatus = chatMessageDTO.DocumentDetails?.Status
                    };

                    // Both branches keep the freshly mapped object. Existing messages are
                    // therefore updated from the API's current data.
                    if (!chatMessageExist)
                    {
                        newChatMessages.Add(chatMessage);
                    }
                    else
                    {
                        oldChatMessages.Add(chatMessage);
                    }

                    var messageSender = chatMessageDTO.MessageSender;


                    if (messageSender != null)
                    {
                        // Update or Insert Contact
                        var chatUser = MatterManager.Current.ChatUserDTOToModel(messageSender);
                        // Every user touched by this sync gets the same LastModified, taken from
                        // the time captured before the loop.
                        chatUser.LastModified = messageModificationStartTime;

                        bool chatUserExist = await chatUserRepo.IsChatUserExistAsync(chatUser);
                        // Users already in storage go to the update list without a duplicate
                        // check, so one sender may be updated several times in a single batch.
                        if (chatUserExist)
                        {
                            oldChatUsers.Add(chatUser);
                        }
                        else if (newChatUsers.Any(item => string.Equals(item.Id.Trim(), chatUser.Id.Trim())) == false)
                        {
                            // Ignore potential duplicates
                            newChatUsers.Add(chatUser);
                        }
                    }
                }

                // Insert New Chat Messages
                if (newChatMessages.Count > 0)
                    await repository.InsertMessagesAsync(newChatMessages);

                // Update Existing Chat Messages
                if (oldChatMessages.Count > 0)
                {
                    // Updates run one at a time and in response order; a failure stops the
                    // remaining updates and the user writes that follow.
                    foreach (var chatMessage in oldChatMessages)
                    {
                        await repository.UpdateMessageStatusAsync(chatMessage);
                    }
                }

                // Insert New Chat Users
                if (newChatUsers.Count > 0)
                    await chatUserRepo.InsertChatUsersAsync(newChatUsers);

                // Update Existing Chat Users
                if (oldChatUsers.Count() > 0)
                {
                    // Users are written after all messages, so a failure here leaves the messages
                    // already stored.
                    await chatUserRepo.UpdateChatUsersAsync(oldChatUsers);
                }
            }

            // Only inserted messages are returned, never the updated ones.
            return newChatMessages;
        }

		/// <summary>
		/// Returns the repository's task directly without awaiting it, so any exception surfaces to
		/// the caller's await.
		/// </summary>
		public Task<int> GetNewMessageCountInMatterAsync(string matterId)
		{
			return IoC.DependencyManager.Resolve<IChatMessageRepository>().GetNewMessageCountInMatterAsync(matterId);
		}
    }
}
