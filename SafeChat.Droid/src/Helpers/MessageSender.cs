/*
 * Sends chat messages to the server one at a time through one shared instance, first uploading an
 * attached document when one is still waiting. SendMessage records the message's SourceMessageId
 * in a queue and, if no send is running, starts a thread-pool work item for that message. Calls
 * that arrive while a send is running only add their id. When a send ends, its id is dropped and
 * sendNextMessage reloads the first queued id from the chat message repository and hands it back
 * to SendMessage, so the queue drains in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SOLROTIA.Core.IoC;
using Microsoft.WindowsAzure.Storage.Blob;
using SafeChat.Core.Contracts.Common;
using SafeChat.DataAccess.Repositories;
using SafeChat.Droid.Security;
using SafeChat.Droid.Services;
using SafeChat.Services.Network.Service;

namespace SafeChat.Droid.Helpers
{
    public class MessageSender : IInjectable
    {
        private static MessageSender _current;
        /// <summary>
        /// Created on first read and kept afterwards; the constructor is private, so this is the
        /// only way to get an instance.
        /// </summary>
        public static MessageSender Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new MessageSender();
                }
                return _current;
            }
        }

        public event EventHandler<ChatMessageSentEvent> onMessageSent;
        /// <summary>
        /// Holds SourceMessageId values, not messages; the message for a queued id is read again
        /// from the repository when its turn comes.
        /// </summary>
        private List<string> pendingMessages { get; set; }
        private bool active { get; set; }
        public IErrorHandler errorHandler { get; set; }

        private MessageSender()
        {
            pendingMessages = new List<string>();
            active = false;
            Injectable.Inject(this);
        }

        public void SendMessage(SafeChat.DataAccess.Models.ChatMessage message)
        {
            // The queue is keyed by SourceMessageId, so queuing the same message twice sends it
            // once. The UI thread and the finished send's thread both come here, so the queue and
            // the flag change only under the lock.
            lock (pendingMessages)
            {
                if (!pendingMessages.Contains(message.SourceMessageId))
                {
                    pendingMessages.Add(message.SourceMessageId);
                }
                if (active)
                {
                    return;
                }
                active = true;
            }
            // Only the caller that set active reaches this point. The work item uses the object
            // passed to that call, while messages queued meanwhile are sent later from their
            // stored copies.
            ThreadPool.QueueUserWorkItem(async _ =>
            {
                try
                {
                    if (message.DocumentPending)
                    {
                        var documentAccessData = await DocumentApiService.Current.GetFileUploadSasUri(
                                                                    AuthService.Current,
                                                                    CryptoService.Current,
                                                                    UserSettingsService.Current,
                                                                    DeviceInfoService.Current,
                                                                    message.DocumentName,
                                                                    message.MatterId,
                                                                    "Failed to fetch secure file upload URL.",
                                                                    message.DocumentFileName);
                        
                        message.DocVersionId = documentAccessData.DocumentVersionID;
                        message.DocumentAESKey = documentAccessData.AesKey;
                        message.DocumentAESIV = documentAccessData.AesIV;
                        message.DocumentPending = false;

                        var data = new FileIOService().GetFileInDocPath(message.DocumentDraftPath);
                        // The key and IV arrive as Base64 text and are decoded to bytes here; the
                        // draft file is encrypted with them before it leaves the device.
                        var encryptedData = AESCryptoHelper.Encrypt(data, Convert.FromBase64String(documentAccessData.AesKey), Convert.FromBase64String(documentAccessData.AesIV));

                        var blob = new CloudBlockBlob(new Uri(documentAccessData.FileSasUri));
                        // For example, "report.pdf" gives "PDF" in the metadata. A name with no
                        // extension gives no format, since blob metadata may not be empty.
                        var extension = Path.GetExtension(message.DocumentName).Replace(".", "");
                        if (extension != "")
                        {
                            blob.Metadata.Add("SELNERIODocFormat", extension.ToUpper());
                        }
						blob.Metadata.Add("SELNERIOMessageSourceId", message.SourceMessageId);
						blob.Metadata.Add("SELNERIODocVersionId", message.DocVersionId);
						blob.Metadata.Add("SELNERIOMessageSenderId", message.MessageSenderId);
						// A failure here skips the server send and goes to the catch.
						await blob.UploadFromByteArrayAsync(encryptedData, 0, encryptedData.Length);

                        message.DocumentContainer = documentAccessData.Container;
                        // Keeps only the folder part of the server path: "a/b/file.pdf" gives
                        // "a/b". A path with no '/' makes Substring throw, which ends in the catch
                        // like any other failure.
                        message.DocumentPath = documentAccessData.SELNERIODocPath.Substring(0, documentAccessData.SELNERIODocPath.LastIndexOf('/'));
                        message.DocumentAESIV = documentAccessData.AesIV;
                        message.DocumentAESKey = documentAccessData.AesKey;  

                        // The unencrypted bytes are saved locally under container, folder and file
                        // name; for example "c", "a/b" and "x.pdf" give "c/a/b/x.pdf".
                        new FileIOService().SaveFileToDocPath(Path.Combine(documentAccessData.Container, message.DocumentPath, message.DocumentFileName), data);
                    }
                    
                    await ChatMessageApiService.Current.SendMessage(
                                                        AuthService.Current,
                                                        CryptoService.Current,
                                                        UserSettingsService.Current,
                                                        DeviceInfoService.Current,
                                                        message.SourceMessageId,
                                                        message.MatterId,
                                                        message.Text,
                                                        message.DocVersionId,
                                                        message.ToUserId,
                                                        "Failed to send message.");
                                        
                    message.MessagePending = false;

                    await DependencyManager.Resolve<IChatMessageRepository>().UpdateMessageAsync(message);

                    if (onMessageSent != null)
                    {
                        // Raised on the thread-pool thread, so a handler that touches the UI must
                        // switch threads itself.
                        onMessageSent(this, new ChatMessageSentEvent()
                        {
                            chatMessage = message
                        });
                    }
                }
                catch (Exception error)
                {
                    // The failure is reported but not retried here; the finally block still runs
                    // afterwards and moves on to the next queued id.
                    errorHandler.showError(error, "Failed to send message.");
                }
                finally
                {
                    // This runs after both success and failure, so the id leaves the queue either
                    // way. Storage is written only after the server call succeeds, so a failed
                    // message keeps its stored state and is sent again by SendPendingMessages.
                    lock (pendingMessages)
                    {
                        pendingMessages.Remove(message.SourceMessageId);
                        active = false;
                    }
                    // Called outside the lock. If another caller has set active again by now,
                    // sendNextMessage does nothing, and that send's own finally moves the queue
                    // on.
                    sendNextMessage();
                }
            });
        }

        private async void sendNextMessage()
        {
            string next;
            lock (pendingMessages)
            {
                // Ids are appended in SendMessage and removed only when their send ends, so the
                // first entry is the oldest one still waiting.
                next = !active && pendingMessages.Count > 0 ? pendingMessages.First() : null;
            }
            if (next != null)
            {
                using (var chatMessageRepository = DependencyManager.Resolve<IChatMessageRepository>())
                {
                    var message = await chatMessageRepository.GetMessageFromSourceIdAsync(next);
                    // A null result means no stored message has this id; nothing is sent and the
                    // id stays in the queue.
                    if (message != null)
                    {
                        // The id is already queued, so SendMessage does not add it again; it only
                        // sets active and starts the work item.
                        SendMessage(message);
                    }
                }
            }
        }

        public async void SendPendingMessages()
        {
            // Each message goes through SendMessage, so only the first one starts a send and the
            // rest wait in the queue. An exception while resolving the repository or loading the
            // messages ends this call with no error shown.
            try
            {
                var repository = DependencyManager.Resolve<IChatMessageRepository>();
                var messages = await repository.GetPendingMessages();
                foreach(var message in messages)
                {
                    SendMessage(message);
                }
            }
            catch(Exception)
            {
            }
        }
    }
}
