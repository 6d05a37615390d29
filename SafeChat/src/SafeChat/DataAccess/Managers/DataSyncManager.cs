/*
 * Pulls recently changed cases and their chat messages from the server, page by page, starting
 * from the last recorded sync time, and stores them in the local repositories. Rows already stored
 * are updated and new rows are inserted. Initialize must supply the services before
 * SyncRecentMessages runs, because each fetch passes them on to ChatMessageApiService. Each page
 * goes to saveRecentCases, which saves every case's messages through saveRecentMessages and then
 * writes the cases in batches. Newly inserted messages raise onNewMessage, and a flag stops
 * overlapping syncs from running together.
 */
using SOLROTIA.Core.IoC;
using SafeChat.DataAccess.Repositories;
using SafeChat.Services;
using SafeChat.Services.Network.Service;
using SafeChat.Services.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Models = SafeChat.DataAccess.Models;

namespace SafeChat.DataAccess.Managers
{
    public class DataSyncManager
    {
        /// <summary>
        /// Created on first access through Current and then shared, so the injected services and
        /// the event subscribers live on this one object.
        /// </summary>
        private static DataSyncManager _current;
        public static DataSyncManager Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new DataSyncManager();
                }

                return _current;
            }
        }

        /// <summary>
        /// Raised once for each newly inserted message, after its whole batch has been written.
        /// </summary>
        public event EventHandler<NewChatMessageEvent> onNewMessage;
        /// <summary>
        /// Raised once per saveRecentMessages call that inserted at least one message, after that
        /// call's onNewMessage events.
        /// </summary>
        public event EventHandler<EventArgs> onMessageCountChanged;

        /// <summary>
        /// Makes a second SyncRecentMessages call return at once while one is running; every exit
        /// path sets it back to false.
        /// </summary>
        private bool syncingRecentMessages = false;

        private IAuthenticationService authenticationService { get; set; }
        private ICryptoService cryptoService { get; set; }
        private IUserSettingsService userSettingsService { get; set; }
        private IDeviceInfoService deviceInfoService { get; set; }

        /// <summary>
        /// Must run before SyncRecentMessages, since each fetch passes these stored references on
        /// to ChatMessageApiService.
        /// </summary>
        public void Initialize(IAuthenticationService authenticationService, ICryptoService cryptoService, IUserSettingsService userSettingsService,
             IDeviceInfoService deviceInfoService)
        {
            this.authenticationService = authenticationService;
            this.cryptoService = cryptoService;
            this.userSettingsService = userSettingsService;
            this.deviceInfoService = deviceInfoService;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or see its failures. An exception
        /// lands in the catch, and the last sync time does not move, so the same window is fetched
        /// again on the next sync.
        /// </summary>
        public async void SyncRecentMessages()
        {
            try
            {
                if (syncingRecentMessages)
                {
                    return;
                }

                syncingRecentMessages = true;

                // Taken before the first page is asked for, so what changes while the pages are
                // fetched and saved is fetched again by the next sync.
                var syncStartTime = DateTime.Now;
                var lastSyncTime = deviceInfoService.LastSyncTime;
                // With no previous sync recorded, only the last five minutes are requested. For
                // example, a first sync at 10:00 local time asks for changes since 09:55,
                // converted to a UTC string.
                if (lastSyncTime == null)
                {
                    lastSyncTime = syncStartTime.AddMinutes(-5);
                }
                var lastSyncTimeUTCStr = lastSyncTime?.ToUTCStringFromLocalTime();

                // Pages are numbered from 1 and hold 10 cases each.
                var currentPage = 1;
                var pageSize = 10;

                while (true)
                {
                    var recentData = await fetchRecentDataAsync(lastSyncTimeUTCStr, currentPage, pageSize, "Failed to fetch recent messages.");

                    // A null result ends the sync without moving the last sync time, though pages
                    // already saved stay saved.
                    if (recentData == null)
                    {
                        syncingRecentMessages = false;
                        return;
                    }

                    await saveRecentCases(recentData.Data.CaseList);

                    // A short page is treated as the last one. Pages of 10, 10 and 4 cases stop
                    // after page 3. A final page of exactly 10 leads to one more request, which
                    // returns fewer.
                    if (recentData.Data.CaseList.Count != pageSize)
                    {
                        break;
                    }

                    currentPage = currentPage + 1;
                }

                // Reached only when every page was fetched and saved.
                deviceInfoService.UpdateLastSyncTime(syncStartTime);

                syncingRecentMessages = false;
            }
            catch
            {
                syncingRecentMessages = false;
            }
        }

        private async Task<RecentDataDTO> fetchRecentDataAsync(string lastSyncTime, int nextPage, int pageSize, string errorSummary)
        {
            return await ChatMessageApiService.Current.GetRecentMessageCasesAsync(authenticationService, cryptoService, userSettingsService, deviceInfoService,
                lastSyncTime, nextPage, pageSize, errorSummary);
        }

        /// <summary>
        /// Sorts cases into inserts and updates by checking one id at a time, saving each case's
        /// messages along the way. Both batches are stamped and then written through the one
        /// repository.
        /// </summary>
        private async Task saveRecentCases(List<RecentCaseDTO> recentCases)
        {
            var casesToInsert = new List<Models.Matter>();
            var casesToUpdate = new List<Models.Matter>();

            using (var matterRepository = DependencyManager.Resolve<IMatterRepository>())
            {
                foreach (var recentCase in recentCases)
                {
                    if (await matterRepository.isMatterExistAsync(recentCase.Id))
                    {
                        casesToUpdate.Add(MatterManager.Current.MatterDTOToModel(recentCase));
                    }
                    else
                    {
                        casesToInsert.Add(MatterManager.Current.MatterDTOToModel(recentCase));
                    }

                    // A case's messages are saved before the case row itself is inserted or
                    // updated.
                    await saveRecentMessages(recentCase.ChatMessages);
                }

                // Stamped like MatterManager's batch, so a fetch running at the same time does not delete them.
                casesToInsert.Concat(casesToUpdate).ToList().ForEach(matter => matter.LastModified = DateTime.UtcNow);

                if (casesToInsert.Count > 0)
                {
                    await matterRepository.InsertMattersAsync(casesToInsert);
                }

                if (casesToUpdate.Count > 0)
                {
                    await matterRepository.UpdateMattersAsync(casesToUpdate);
                }
            }
        }

        /// <summary>
        /// Maps each DTO to a local message, inserts those not yet stored and updates the rest,
        /// then raises the events for the inserted ones.
        /// </summary>
        private async Task saveRecentMessages(List<ChatMessageDTO> recentMessages)
        {
            var messagesToInsert = new List<Models.ChatMessage>();
            var messagesToUpdate = new List<Models.ChatMessage>();

            using (var messageRepository = DependencyManager.Resolve<IChatMessageRepository>())
            {
                foreach (var recentMessage in recentMessages)
                {
                    // Each string is trimmed and each date string is parsed as UTC. Missing
                    // document details leave the document fields null, and Deleted is set to false
                    // for every message returned.
                    var messageToBeSaved = new Models.ChatMessage
                    {
                        MessageId = recentMessage?.Id,
                        Text = recentMessage.Text?.Trim(),
                        MessageSenderId = recentMessage.MessageSender.Id?.Trim(),
                        DateViewed = recentMessage.DateViewed?.Trim().ToUTCDateTimeFromUTCString(),
                        DocVersionId = recentMessage.DocVersionId?.Trim(),
                        MatterId = recentMessage.MatterID?.Trim(),
                        DatePosted = recentMessage.DatePosted?.Trim().ToUTCDateTimeFromUTCString(),
                        SourceMessageId = recentMessage.SourceId?.Trim(),
                        Deleted = false,
                        DocVersion = recentMessage.DocumentDetails?.Version,
                        DocumentNote = recentMessage.DocumentDetails?.Note?.Trim(),
                        DocumentName = recentMessage.DocumentDetails?.Lettername?.Trim(),
                        DocumentFileName = recentMessage.DocumentDetails?.FileName?.Trim(),
                        DocumentLastAccessed = recentMessage.DocumentDetails?.LastAccessed?.Trim().ToUTCDateTimeFromUTCString(),
                        DocumentOnDate = recentMessage.DocumentDetails?.OnDate?.Trim().ToUTCDateTimeFromUTCString(),
                        DocumentAESKey = recentMessage.DocumentDetails?.AESKey?.Trim(),
                        DocumentAESIV = recentMessage.DocumentDetails?.AESIV?.Trim(),
                        IsMilestone = recentMessage.IsMilestone,
                        DocumentStatus = recentMessage.DocumentDetails?.Status
                    };

                    // Only messages the repository does not already hold are flagged NewMessage.
                    if (!await messageRepository.IsMessageExistAsync(messageToBeSaved))
                    { 
                        messageToBeSaved.NewMessage = true;

                        messagesToInsert.Add(messageToBeSaved);
                    }
                    else
                    {
                        messagesToUpdate.Add(messageToBeSaved);
                    }
                }

                //Insert all records which are being fetched first time
                await messageRepository.InsertMessagesAsync(messagesToInsert);

                //Update all status of already fetched records
                if (messagesToUpdate.Count > 0)
                {
                    // Updates are written one message at a time through UpdateMessageStatusAsync,
                    // not as a batch.
                    foreach (var messageToUpdate in messagesToUpdate)
                    {
                        await messageRepository.UpdateMessageStatusAsync(messageToUpdate);
                    }
                }

                //Perform event for recently inserted messages
                if (onNewMessage != null)
                {

                    // Handlers run only after the insert has been awaited, so the message is
                    // already stored when they see it.
                    foreach (var message in messagesToInsert)
                    {
                        onNewMessage(this, new NewChatMessageEvent
                        {
                            chatMessage = message
                        });
                    }
                }

                //Indicate that new message count is changed
                if (onMessageCountChanged != null && messagesToInsert.Count > 0)
                {
                    onMessageCountChanged(this, new EventArgs());
                }
            }
        }
    }
}
